/*
 * Sets up an AI snake shared over Photon. The owner picks the name and a random helmet and
 * broadcasts InitAI, so every client reparents the object and initialises its ISnake. Death and
 * collision RPCs are forwarded to that ISnake, which only InitAI assigns, so they rely on InitAI
 * arriving first. Position sync and serialization are delegated to the SnakeController.
 */
namespace Snake.Multiplayer
{
    using Snake.Managers;
    using UnityEngine;
    using System;

    public class OnlineAISnakeManager : Photon.MonoBehaviour
    {
        [SerializeField] private GameObject snakeObject = null;
        [SerializeField] private SnakeController snakeController = null;
        [SerializeField] private SyncPortals syncPortals = null;
        private ISnake snake;
        /// <summary>
        /// Set only on the owner by SetupID. On other clients, InitAI passes the ID to the snake
        /// but leaves this field at "0".
        /// </summary>
        private string snakeID = "0";
        public string SnakeID => snakeID;

        public void SetupID(int id, string skinID, bool isBoosted)
        {
            if (photonView.isMine)
            {
                snakeID = GetAIName(id);
                transform.name = snakeID;
                HelmetStoreConfig.HelmetConfig[] helmets = GameManager.Instance.SkinManager.Helmets.HelmetConfigs;
                // The integer Random.Range excludes its upper bound, so any helmet index from 0 to
                // Length - 1 can be picked.
                string helmetID = helmets[UnityEngine.Random.Range(0, helmets.Length)].id;
                photonView.RPC("InitAI", PhotonTargets.AllBuffered, snakeID, id, skinID, helmetID, isBoosted);
            }
            // Runs on every client, owner or not.
            snakeController.SetupSyncRate();
        }

        private void Update()
        {
            snakeController.UpdatePositionSync();
        }

        private string GetAIName(int i)
        {
            string name = GameManager.Instance.AINames[i];

            // A null or empty entry falls back to a numbered name; for example, index 3 gives AI
            // Snake3.
            if (String.IsNullOrEmpty(name))
                return "AI Snake" + i;
            else
                return name;
        }

        [PunRPC]
        private void InitAI(string id, int index, string skinID, string helmetID, bool isBoosted)
        {
            // Each client builds its own container under the AIManager and moves this object into
            // it.
            GameObject go = new GameObject("AI Snake");
            go.transform.SetParent(FindObjectOfType<AIManager>().transform);
            transform.SetParent(go.transform);

            snake = snakeObject.GetComponent<ISnake>();
            snake.Init(photonView, id, index, skinID, false, isBoosted);
            syncPortals.SetHelmet(helmetID);
        }

        public void OnAIDie()
        {
            if (photonView.isMine)
                photonView.RPC("OnDie", PhotonTargets.AllBuffered);
        }

        [PunRPC]
        private void OnDie()
        {
            snake.OnDie();
        }

        [PunRPC]
        private void OnCollision(string colTag)
        {
            snake.OnTrigger(colTag);
        }

        [PunRPC]
        private void OnCollision(string colTag, int orbFactor)
        {
            snake.OnTrigger(colTag, orbFactor);
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            snakeController.OnPhotonSerializeView(stream, info);
        }
    }
}
