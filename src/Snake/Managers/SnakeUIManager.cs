/*
 * Drives the in-match HUD for the local snake: length and snake count text, the minimap texture,
 * control layout for left- or right-handed play, rank overlays, the connection-failed popup and
 * the leave-game popup. A death flows from ShowDieAnimation's tween chain into OnSnakeDie and then
 * OpenLeaveGamePopUp, and the winner and game-over paths reuse that popup with the reason WINNER.
 * The rank stored by SetPlayerRank decides the coin amount that is shown and later credited when
 * leaving. The network failure event is subscribed in Start, dropped on disable and re-added on
 * enable.
 */
namespace Snake.Managers
{
    using DG.Tweening;
    using Spine;
    using Spine.Unity;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class SnakeUIManager : MonoBehaviour
    {
        [SerializeField] private GameTimer timer = null;
        [SerializeField] private GameObject buttonsPanel = null;
        [SerializeField] private Transform deadReasonPanel = null;
        [SerializeField] private Text deadReasonText = null;
        [SerializeField] private Text killerNameText = null;
        [SerializeField] private RawImage miniMapImage = null;
        [SerializeField] private SnakeManager snakeManager = null;

        [Space]
        [Header("Snake Info")]
        [SerializeField] private Text lengthText = null;
        [SerializeField] private Text playerRank = null;
        /// <summary>
        /// Last rank from SetPlayerRank, 0 until it is first called. It picks the coin amount in
        /// OpenLeaveGamePopUp, LeavGame and GoToMainMenu.
        /// </summary>
        private int currentRunk = 0;

        [Space]
        [Header("Connection Failed PopUp")]
        [SerializeField] private GameObject connectionFailedPopup = null;
        [SerializeField] private Button reconnectButton = null;
        [SerializeField] private Button continueOfflineButton = null;
        [SerializeField] private Button exitButton = null;

        [Space]
        [Header("Leave Game PopUp")]
        [SerializeField] private LeaveGamePopUp leaveGamePopUp = null;

        private NetworkManager networkManager = null;
        private int currentLength = 0;

        [Space]
        [Header("Text Overlays")]
        [SerializeField] private GameObject winnerGameObject = null;
        [SerializeField] private SkeletonGraphic winnerAnimation = null;
        [SerializeField, SpineAnimation] private string winner = null;
        [SerializeField] private GameObject topTwoGameObject = null;
        [SerializeField] private SkeletonGraphic topTwoAnimation = null;
        [SerializeField, SpineAnimation] private string topTwo = null;
        [SerializeField] private GameObject topThreeGameObject = null;
        [SerializeField] private SkeletonGraphic topThreeAnimation = null;
        [SerializeField, SpineAnimation] private string topThree = null;
        [SerializeField] private Transform leftSideHolder = null;
        [SerializeField] private Transform rightSideHolder = null;

        public SnakeManager SnakeManager => snakeManager;
        public GameTimer Timer => timer;

        private void Start()
        {
            reconnectButton.onClick.AddListener(Reconnect);
            continueOfflineButton.onClick.AddListener(ContinueOffline);
            exitButton.onClick.AddListener(Exit);
            networkManager = FindObjectOfType<NetworkManager>();
            networkManager.OnConnectionFailed += OpenConnectionFailedPopup;

            SetupInputMode();
        }

        /// <summary>
        /// Swapping sibling order puts one holder before the other in the hierarchy; any other mode
        /// keeps the authored order.
        /// </summary>
        private void SetupInputMode()
        {
            switch (GameManager.Instance.GameData.mode)
            {
                case SaveGameManager.SaveData.PlayMode.RIGHT_HANDED:
                    leftSideHolder.SetAsFirstSibling();
                    rightSideHolder.SetAsLastSibling();
                    break;
                case SaveGameManager.SaveData.PlayMode.LEFT_HANDED:
                    leftSideHolder.SetAsLastSibling();
                    rightSideHolder.SetAsFirstSibling();
                    break;
            }
        }

        public void SetupMMImage(RenderTexture texture)
        {
            miniMapImage.texture = texture;
        }

        public void OnSnakeDie(string deadReason)
        {
            buttonsPanel.SetActive(false);
            // A snake flagged by SetWinner shows WINNER whatever reason was passed.
            if (snakeManager.IsWinner) deadReason = "WINNER";
            OpenLeaveGamePopUp(deadReason);
        }

        /// <summary>
        /// Pops the reason panel from 0 to 1.2 in 0.5 s, down to 0.9 and back to 1 over 0.3 s each,
        /// then after a 0.5 s delay shrinks it to 0 in 0.4 s. Two seconds pass in total before
        /// OnSnakeDie opens the leave popup with the original, not upper-cased, text.
        /// </summary>
        public void ShowDieAnimation(string info)
        {
            deadReasonPanel.gameObject.SetActive(true);
            deadReasonText.text = info.ToUpper();
            deadReasonPanel.localScale = Vector3.zero;

            deadReasonPanel.DOScale(1.2f, 0.5f).OnComplete(() =>
            {
                deadReasonPanel.DOScale(0.9f, 0.3f).OnComplete(() =>
                {
                    deadReasonPanel.DOScale(1, 0.3f).OnComplete(() =>
                    {
                        deadReasonPanel.DOScale(0, 0.4f).SetDelay(0.5f).OnComplete(() =>
                        {
                            OnSnakeDie(info);
                            deadReasonPanel.gameObject.SetActive(false);
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Plays the state once on track 0. The handler on its track entry runs the callback and
        /// then hides the object when the animation completes.
        /// </summary>
        private void ShowAnimation(GameObject obj, SkeletonGraphic animation, string stateName, Action onComplete)
        {
            obj.SetActive(true);
            animation.AnimationState.SetAnimation(0, stateName, false).Complete += delegate
            {
                onComplete?.Invoke();
                obj.SetActive(false);
            };
        }

        public void SetWinner()
        {
            GameManager.Instance.AudioManager.PlayWinnerSound();
            // Setting the flag first makes a later OnSnakeDie report WINNER.
            snakeManager.SetIsWinner(true);
            ShowAnimation(winnerGameObject, winnerAnimation, winner, null);
        }

        /// <summary>
        /// Opens the popup with WINNER and then ends the player snake through its OnDie.
        /// </summary>
        public void ShowWinnerAnimation()
        {
            OpenLeaveGamePopUp("WINNER");
            snakeManager.SnakePlayer.OnDie();
        }

        public void ShowTopTwoAnimation()
        {
            ShowAnimation(topTwoGameObject, topTwoAnimation, topTwo, null);
        }

        public void ShowTopThreeAnimation()
        {
            ShowAnimation(topThreeGameObject, topThreeAnimation, topThree, null);
        }

        public void SetupDieInfo(string info)
        {
            killerNameText.gameObject.SetActive(true);
            killerNameText.text = info;
        }

        public void OnGameOver()
        {
            OpenLeaveGamePopUp("WINNER");
        }

        private void OpenConnectionFailedPopup()
        {
            // The check keeps repeated failure events from re-activating a popup that is already
            // visible.
            if (!connectionFailedPopup.activeInHierarchy)
                connectionFailedPopup.SetActive(true);
        }

        private void Reconnect()
        {
            networkManager.Reconnect();
            connectionFailedPopup.SetActive(false);
        }

        private void ContinueOffline()
        {
            networkManager.PlayOffline();
            connectionFailedPopup.SetActive(false);
        }

        /// <summary>
        /// Only hides the popup; no network call is made.
        /// </summary>
        private void Exit()
        {
            connectionFailedPopup.SetActive(false);
        }

        public void SetSnakeLength(int length)
        {
            currentLength = length;
            lengthText.text = length.ToString();
        }

        public void SetPlayerRank(int rank, int snakesAmount)
        {
            // The label shows only the snake count; the rank is kept for coin lookups.
            playerRank.text = string.Format("SNAKES: {0}", snakesAmount);
            currentRunk = rank;
        }

        public void LeavGame()
        {
            // Coins are credited for the stored rank before the snake manager leaves the game.
            GameManager.Instance.EconomyManager.SetWonCoinsByPlace(currentRunk);
            snakeManager.LeaveGame();
        }

        public void CloseExitPopUp()
        {
            leaveGamePopUp.gameObject.SetActive(false);
        }

        public void GoToMainMenu()
        {
            GameManager.Instance.EconomyManager.SetWonCoinsByPlace(currentRunk);
            snakeManager.GameOver();
            leaveGamePopUp.gameObject.SetActive(false);
        }

        private void OpenLeaveGamePopUp(string deadReason)
        {
            leaveGamePopUp.gameObject.SetActive(true);
            int wonCoins = GameManager.Instance.EconomyManager.GetWonCoinsByPlace(currentRunk);
            // The coin amount comes from currentRunk while the displayed rank comes from
            // snakeManager.Info, so the two are read from separate sources.
            leaveGamePopUp.Setup(GameManager.Instance.EconomyManager, deadReason, snakeManager.Info.runk, snakeManager.Info.eliminationsCount, wonCoins);
        }

        /// <summary>
        /// Unsubscribes to match the subscription made in Start, so the network event no longer
        /// calls into this component once it is disabled; OnEnable subscribes again.
        /// </summary>
        private void OnDisable()
        {
            networkManager.OnConnectionFailed -= OpenConnectionFailedPopup;
        }

        private void OnEnable()
        {
            // On the first enable, OnEnable runs before Start, so networkManager is still null and
            // Start makes the first subscription. Later enables re-add what OnDisable removed.
            if (networkManager != null) networkManager.OnConnectionFailed += OpenConnectionFailedPopup;
        }
    }
}
