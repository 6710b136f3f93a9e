using System.Collections;
using Snake.Managers;
using UnityEngine;

namespace Snake
{
    /// <summary>
    /// Drives the player's snake. The owner steers it from the joystick or the horizontal keys,
    /// runs with the run button, aims and places portals, and is shown its length, rank and place
    /// overlays; a copy of another client's snake only moves its body after the synced head.
    /// </summary>
    public class SnakePlayer : MonoBehaviour, ISnake
    {
        [SerializeField] private SnakeManager snakeManager;
        [SerializeField] private SnakeController snakeController;
        [SerializeField] private PortalGun portalGun;
        [SerializeField] private InputManager inputManager;
        [SerializeField] private float rankUpdateTime = 0.5f;

        private bool isInited;
        private bool isRemote;
        private bool isInStorm;
        private float stormTime;
        private int snakesCount;

        public void Init(PhotonView view, string id, int index, string skinID, bool isRemote, bool isBoosted)
        {
            this.isRemote = isRemote;
            GameplayConfigs configs = GameManager.Instance.Configs;
            snakeController.Setup(configs.snakeSpeed, configs.snakeRotationSensitivity, configs.runMultiplier);

            // Joined before Init, which reports the start length.
            snakeController.OnGameOverKiller += snakeManager.OnSnakeDie;
            snakeController.OnDamage += () => SetInStorm(true);
            snakeController.OnRecover += () => SetInStorm(false);
            if (!isRemote)
            {
                snakeController.OnAddBodyPart += snakeManager.SnakeUIManager.SetSnakeLength;
                inputManager.OnPortalDown += OnPortalDown;
                inputManager.OnPortalUp += OnPortalUp;
            }

            snakeController.Init(view, id, GameManager.Instance.SkinManager.GetSkinById(skinID), isBoosted);
            portalGun.Init(id, skinID, isBoosted);
            isInited = true;

            if (!isRemote)
                snakeManager.StartCoroutine(updateRank());
        }

        private void Update()
        {
            if (!isInited)
                return;

            if (!isRemote && !snakeController.IsDead)
            {
                Vector2 direction = inputManager.Joystick.Direction;
                if (direction != Vector2.zero)
                    snakeController.RotateDirection(new Vector3(direction.x, 0, direction.y));
                else
                    snakeController.MoveRotation(inputManager);

                snakeController.SetMovementState(inputManager.MovementState);
                snakeController.MoveForward();
                checkStorm();
            }

            snakeController.UpdateBodyParts();
        }

        /// <summary>
        /// After inStormTime in the storm the owner dies as a storm kill, through the same RPCs as a
        /// collision.
        /// </summary>
        private void checkStorm()
        {
            if (!isInStorm)
                return;

            stormTime += Time.deltaTime;
            if (stormTime < GameManager.Instance.Configs.inStormTime)
                return;

            isInStorm = false;
            snakeManager.OnSnakeDie(null, "CAUGHT BY THE STORM");
            snakeManager.OnCollisionHelper("Wall");
        }

        private void SetInStorm(bool inStorm)
        {
            // OnDamage comes every physics step, so only the first one starts the count.
            if (inStorm && isInStorm)
                return;

            isInStorm = inStorm;
            stormTime = 0;
            portalGun.SetInStorm(inStorm);
            snakeManager.BleedBehavior.SetBleeding(inStorm);
        }

        private void OnPortalDown()
        {
            if (!portalGun.IsCanShot)
                return;

            portalGun.OnPressOneShotButton();
            portalGun.SetIsDraw();
        }

        /// <summary>
        /// A release after dragging off the button cancels the shot and hides the target marker.
        /// </summary>
        private void OnPortalUp()
        {
            if (!portalGun.IsCanShot)
                return;

            portalGun.SetIsDraw(false);
            if (inputManager.IsCanclePortal)
                portalGun.DisablePortalTarget();
            else
                portalGun.SetPortalsOnPoints();
        }

        /// <summary>
        /// Refreshes the ranks and shows the player's rank and the snakes left; while the player is
        /// alive, the top-three and top-two overlays play when the count drops to them, and the
        /// last snake alive wins.
        /// </summary>
        private IEnumerator updateRank()
        {
            while (true)
            {
                Gameplay.MatchInfo matchInfo = GameManager.Instance.MatchInfo;
                // Before its match is created this snake is in no MatchInfo, and its rank is 0.
                if (matchInfo != null && matchInfo.GetSnakeRunk(snakeController) > 0)
                {
                    int count = matchInfo.GetAliveSnakesCount();
                    SnakeUIManager ui = snakeManager.SnakeUIManager;
                    // A dead snake keeps its last rank.
                    ui.SetPlayerRank(snakeController.SnakeInfo.runk, count);

                    if (!snakeController.IsDead && snakesCount > 0 && count < snakesCount)
                    {
                        if (count == 3)
                            ui.ShowTopThreeAnimation();
                        else if (count == 2)
                            ui.ShowTopTwoAnimation();
                        else if (count == 1)
                        {
                            ui.SetWinner();
                            ui.ShowWinnerAnimation();
                        }
                    }
                    snakesCount = count;
                }
                yield return Yielders.Get(rankUpdateTime);
            }
        }

        public void OnDie()
        {
            if (snakeController.IsDead)
                return;

            snakeController.OnDie();
            portalGun.OnDie();
            SetInStorm(false);
        }

        public void Replay()
        {
            snakeController.Replay();
            portalGun.Replay();
            SetInStorm(false);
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
