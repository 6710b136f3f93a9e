/*
 * Reports what the local snake's trigger touched to every client through buffered Photon RPCs
 * named OnCollision. It also handles the snake-ID form of that RPC by finding the matching alive
 * snake.
 */
namespace Snake.Multiplayer
{
    using Snake.Managers;
    using System.Collections.Generic;
    using UnityEngine;

    public class NetworkCollision : Photon.MonoBehaviour
    {
        [SerializeField] private GameObject snakeObject = null;
        private ISnake snake;

        private void Start()
        {
            snake = snakeObject.GetComponent<ISnake>();
        }

        /// <summary>
        /// Scans the alive snakes and passes the tag to the first one whose SnakeID matches; an
        /// unknown ID does nothing.
        /// </summary>
        [PunRPC]
        private void OnCollision(string snakeID, string colTag)
        {
            List<SnakeController> snakes = GameManager.Instance.MatchInfo.GetAliveSnakes();

            for (int i = 0; i < snakes.Count; i++)
            {
                if (snakes[i].SnakeID == snakeID)
                {
                    snakes[i].OnTrigger(colTag);
                    break;
                }
            }
        }

        /// <summary>
        /// Empty bodies: calls with these signatures find a match here but do nothing in this
        /// component.
        /// </summary>
        [PunRPC]
        private void OnCollision(string colTag) { }

        [PunRPC]
        private void OnCollision(string colTag, int orbFactor) { }

        public void OnEnterTrigger(Collider col)
        {
            // Only the owning view sends, and AllBuffered replays the call to clients who join
            // later; orbs also carry their factor.
            if (!PhotonNetwork.connected || !gameObject.activeInHierarchy) return;

            if (col.CompareTag("Orb"))
            {
                OrbController orbController = col.GetComponent<OrbController>();

                if (photonView.isMine)
                    photonView.RPC("OnCollision", PhotonTargets.AllBuffered, col.tag, orbController.Factor);
            }
            else
            {
                if (photonView.isMine)
                    photonView.RPC("OnCollision", PhotonTargets.AllBuffered, col.tag);
            }
        }
    }
}
