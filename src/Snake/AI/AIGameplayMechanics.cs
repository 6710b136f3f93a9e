/*
 * Drives two random behaviours of a bot snake: firing a portal gun at another snake straight
 * ahead, and bursts of running when the path is clear. Start launches one polling coroutine for
 * each. Both wait until Init has given the bot its id, gun setup and Player component. Each check
 * rolls a percentage chance. A running burst ends after a random time, or sooner when an obstacle
 * comes close, and the snake then returns to walking.
 */
#region


using System.Collections;
using SnakeAI_Galdenex;
using UnityEngine;

#endregion

namespace Snake.AI
{
    public class AIGameplayMechanics : MonoBehaviour
    {
        #region Variables

        [Header("Portal Shooting")]
        [SerializeField]
        private PortalGun gun;

        [SerializeField]
        private int hitDistance = 4;

        [Range(0f, 100f)]
        [SerializeField]
        private float shootingChance = 10f;

        [SerializeField]
        private int shotCount = 1;

        [SerializeField]
        private LayerMask snakeLayers;

        [SerializeField]
        private LayerMask obstacles;

        [Range(0.2f, 2f)]
        [SerializeField]
        private float shootingUpdateTime = 1f;

        [Header("Snake Run")]
        private Player snake;

        [SerializeField]
        private int runDistance = 20;

        [Range(0f, 100f)]
        [SerializeField]
        private float runningChance = 35f;

        [SerializeField]
        private float runningTimeMin = 1f;

        [SerializeField]
        private float runningTimeMax = 3f;

        [Range(1f, 10f)]
        [SerializeField]
        private float runningUpdateTime = 3f;

        [SerializeField]
        private LayerMask runningObstacles;

        [Space]
        [Header("Animations")]
        [SerializeField]
        private SnakeAnimationBehaviour snakeAnimation;

        /// <summary>
        /// Portals fired so far, compared against shotCount.
        /// </summary>
        private int shotsFired;
        private RaycastHit hit;
        private bool inited;
        private bool isRunning;
        private SnakeController snakeController;
        private SnakeBody body;
        private string snakeID;

        #endregion

        private void Start()
        {
            StartCoroutine(checkForShooting(shootingUpdateTime));
            StartCoroutine(checkForRunning(runningUpdateTime));
        }

        public void Init(string snakeID, string skinID)
        {
            this.snakeID = snakeID;
            gun.Init(snakeID, transform.parent, skinID);
            inited = true;
            snake = GetComponent<Player>();
        }

        private void ShotPortal()
        {
            // shotsFired is never reset here, so each bot fires at most shotCount portals in its
            // lifetime.
            if (shotsFired >= shotCount || !gun.IsCanShot) return;

            // Looks for a snake within hitDistance straight ahead. The owner id comes from a
            // SnakeBody segment or, failing that, a SnakeController. A hit on neither, or on this
            // bot's own snake, stops the shot.
            if (Physics.Raycast(transform.position, transform.forward, out hit, hitDistance, snakeLayers))
            {
                body = hit.transform.GetComponent<SnakeBody>();

                string enemyID;

                if (body == null)
                {
                    snakeController = hit.transform.GetComponent<SnakeController>();
                    if (snakeController == null) return;

                    enemyID = snakeController.SnakeID;
                }
                else
                {
                    enemyID = body.SnakeID;
                }
                if (enemyID == snakeID) return;

                // With shootingChance 10, Random.value must be at most 0.1, so about one check in
                // ten goes on.
                if (Random.value <= shootingChance / 100f)
                {
                // A second ray starts 1.5 units past the hit point and must find no obstacle
                // within the gun's range. It reuses hit, overwriting the first result.
                if (!Physics.Raycast(hit.transform.position + transform.forward*1.5f, transform.forward, out hit, gun.HitDistance, obstacles))
                {
                    shotsFired++;
                    snakeAnimation.PlayShotAnimation(false);
                    gun.SetPortalsOnPointsForAI();
                }
                }
            }
        }

        private void Run()
        {
            if (isRunning) return;

            // Running needs a clear path of runDistance ahead, then a roll against runningChance.
            if (!Physics.Raycast(transform.position, transform.forward, out hit, runDistance, runningObstacles))
            {
                if (Random.value <= runningChance / 100f)
                {
                    snake.ChangeMovementState(SnakeController.MovementState.Running);

                    var time = Random.Range(runningTimeMin, runningTimeMax);
                    // isRunning blocks new runs until startRun finishes.
                    isRunning = true;
                    StartCoroutine(startRun(time));
                }
            }
        }

        #region Iumerators

        private IEnumerator checkForShooting(float updateTime)
        {
            yield return new WaitUntil(() => inited);

            // Polling ends once the object is no longer active in the hierarchy.
            while (gameObject.activeInHierarchy)
            {
                ShotPortal();

                yield return Yielders.Get(updateTime);
            }
        }

        private IEnumerator checkForRunning(float updateTime)
        {
            yield return new WaitUntil(() => inited);

            while (gameObject.activeInHierarchy)
            {
                Run();

                yield return Yielders.Get(updateTime);
            }
        }

        private IEnumerator startRun(float runningTime)
        {
            var time = 0f;
            // Time advances by the fixed step per loop, so a 2 s burst with a 0.02 s step lasts
            // about 100 physics steps unless cut short.
            while (time <= runningTime)
            {
                time += Time.fixedDeltaTime;

                // runDistance / 2 is integer division, so the default 20 stops the run at an
                // obstacle within 10 units.
                if (Physics.Raycast(transform.position, transform.forward, out hit, runDistance / 2, runningObstacles))
                {
                    break;
                }

                yield return Yielders.FixedUpdate;
            }

            snake.ChangeMovementState(SnakeController.MovementState.Walking);
            isRunning = false;
        }

        #endregion
    }
}
