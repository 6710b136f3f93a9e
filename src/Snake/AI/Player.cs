using Snake.AI;
using Snake.Managers;
using Snake.Multiplayer;
using UnityEngine;

namespace SnakeAI_Galdenex
{
    /// <summary>
    /// Drives an AI snake. Only the master client steers it: it heads for random points inside the
    /// storm, picking a new one when it gets there or when the shrinking storm leaves the point
    /// outside, so near the edge it always turns back inward. Running and portal shots come from
    /// AIGameplayMechanics. Other clients only move its body after the synced head.
    /// </summary>
    public class Player : MonoBehaviour, ISnake
    {
        [SerializeField] private SnakeController snakeController;
        [SerializeField] private AIGameplayMechanics mechanics;
        [SerializeField] private PortalGun portalGun;

        /// <summary>
        /// Targets are drawn within this share of the storm's current radius.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField] private float safeRadiusFactor = 0.8f;

        [SerializeField] private float targetReachDistance = 3f;

        private OnlineAISnakeManager onlineManager;
        private StormManager storm;
        private Vector3 target;
        private bool isInited;
        private bool isMaster;
        private bool isInStorm;
        private float stormTime;

        public void Init(PhotonView view, string id, int index, string skinID, bool isRemote, bool isBoosted)
        {
            onlineManager = view.GetComponent<OnlineAISnakeManager>();
            GameplayConfigs configs = GameManager.Instance.Configs;
            snakeController.Setup(configs.snakeSpeed, configs.snakeRotationSensitivityAI, configs.runMultiplier);

            // A kill is sent by the owner to every client as OnDie.
            snakeController.OnGameOverKiller += (killer, reason) => onlineManager.OnAIDie();
            snakeController.OnDamage += () => isInStorm = true;
            snakeController.OnRecover += () => { isInStorm = false; stormTime = 0; };

            snakeController.Init(view, id, GameManager.Instance.SkinManager.GetSkinById(skinID), isBoosted);
            mechanics.Init(id, skinID);
            isInited = true;

            if (PhotonNetwork.isMasterClient)
                ActivateAI();
        }

        /// <summary>
        /// Hands the steering to this client, when it is or becomes the master.
        /// </summary>
        public void ActivateAI()
        {
            isMaster = true;
            target = transform.position;
        }

        private void Update()
        {
            if (!isInited)
                return;

            if (isMaster && !snakeController.IsDead)
            {
                steer();
                snakeController.MoveForward();
                checkStorm();
            }

            snakeController.UpdateBodyParts();
        }

        private void steer()
        {
            if (storm == null)
                storm = FindObjectOfType<StormManager>();

            float radius = storm != null && storm.CurrentRadius > 0 ? storm.CurrentRadius : GameManager.Instance.Configs.stormRadiusMax;
            float safeRadius = radius * safeRadiusFactor;
            Vector3 position = transform.position;
            position.y = 0;

            if ((target - position).magnitude < targetReachDistance || target.magnitude > safeRadius)
            {
                Vector2 point = Random.insideUnitCircle * safeRadius;
                target = new Vector3(point.x, 0, point.y);
            }

            snakeController.Rotate(target);
        }

        private void checkStorm()
        {
            if (!isInStorm)
                return;

            stormTime += Time.deltaTime;
            if (stormTime >= GameManager.Instance.Configs.inStormTime)
            {
                isInStorm = false;
                onlineManager.OnAIDie();
            }
        }

        public void OnDie()
        {
            if (snakeController.IsDead)
                return;

            snakeController.OnDie();
            portalGun.AnimateHelmetOnDie();
        }

        public void OnTrigger(string colTag, int orbFactor = 0)
        {
            snakeController.OnTrigger(colTag, orbFactor);
        }

        public void ChangeMovementState(SnakeController.MovementState state)
        {
            snakeController.SetMovementState(state);
        }
    }
}
