/*
 * Streams a snake's position, rotation and movement state from the owning client. Remote copies
 * extrapolate that position forward by latency, move toward it, and jump when far off. Once
 * movement has started, Update passes the movement state to the ISnake each frame; for remote
 * copies, movement starts when the first packet arrives.
 */
using UnityEngine;

namespace Snake.Multiplayer
{
    [RequireComponent(typeof(PhotonView))]
    public class SyncPosition : Photon.MonoBehaviour, IPunObservable
    {
        [SerializeField] private GameObject snakeObject = null;
        [SerializeField] private float syncSmoothness = 5;
        [SerializeField] private int sendRate = 20;
        [SerializeField] private int sendRateOnSerialize = 20;
        private Vector3 position;
        private Quaternion rotation;

        private double lastNetworkDataReceivedTime;
        private SnakeController.MovementState movementState;
        private ISnake snake;
        private bool isStartedMovement;

        public void Awake()
        {
            snake = snakeObject.GetComponent<ISnake>();
        }

        private void Start()
        {
            // These are global PhotonNetwork settings, so whichever component assigns them last
            // sets the rate for the whole client.
            PhotonNetwork.sendRate = sendRate;
            PhotonNetwork.sendRateOnSerialize = sendRateOnSerialize;
        }

        private void Update()
        {
            if (!gameObject.activeInHierarchy || !isStartedMovement) return;
            snake.ChangeMovementState(movementState);
            SmoothMovement();
        }

        private void SmoothMovement()
        {
            // The owner's transform is moved locally, so nothing is applied here.
            if (photonView.isMine)
            {
            }
            else
            {
                UpdateNetworkPosition();
                UpdateNetworkRotation();
            }
        }

        private void UpdateNetworkPosition()
        {
            // Ping arrives in milliseconds. With 100 ms ping and a packet 0.05 s old, timing is
            // 0.15, and with syncSmoothness 5 the target lies 0.75 units ahead along forward. The
            // snake moves up to 5 units per second toward it, or jumps there when the squared gap
            // exceeds 8, about 2.83 units. Height is kept.
            float ping = PhotonNetwork.GetPing() * 0.001f;
            float dtime = (float)(PhotonNetwork.time - lastNetworkDataReceivedTime);
            float timing = ping + dtime;

            Vector3 newPos = position + snakeObject.transform.forward * syncSmoothness * timing;
            Vector3 longDistPos = Vector3.MoveTowards(snakeObject.transform.position, newPos, syncSmoothness * Time.deltaTime);
            if ((snakeObject.transform.position - newPos).sqrMagnitude > 8)
                longDistPos = newPos;
            longDistPos.y = snakeObject.transform.position.y;
            snakeObject.transform.position = longDistPos;
        }

        private void UpdateNetworkRotation()
        {
            // At the default smoothness the factor is 900 times deltaTime, or 15 at 60 fps. Lerp
            // clamps it to 1, so the received rotation is taken over directly.
            Quaternion newRot = Quaternion.Lerp(snakeObject.transform.rotation, rotation, Time.deltaTime * 180 * syncSmoothness);
            snakeObject.transform.rotation = newRot;
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (!gameObject.activeInHierarchy) return;

            // Writes and reads must stay in the same order: position, rotation, then state.
            if (stream.isWriting)
            {
                stream.SendNext(snakeObject.transform.position);
                stream.SendNext(snakeObject.transform.rotation);
                stream.SendNext(movementState);
            }
            else
            {
                position = (Vector3)stream.ReceiveNext();
                rotation = (Quaternion)stream.ReceiveNext();
                movementState = (SnakeController.MovementState)stream.ReceiveNext();

                lastNetworkDataReceivedTime = info.timestamp;
                isStartedMovement = true;
            }
        }

        public void ChangeMovementState(SnakeController.MovementState state)
        {
            movementState = state;
            // The owner receives no data, so its own change is what starts Update applying it.
            if (photonView.isMine)
                isStartedMovement = true;
        }
    }
}
