/*
 * Menu-side flow for starting, joining and leaving online matches. StartPlayOnline sets the
 * player's name and skin, then connects. The network's room-joined event opens the waiting view,
 * whose timer calls JoinGame. The game-joined event then hides the menu camera and canvas and has
 * GameManager start a match. Each handler unsubscribes itself after firing, and OnGameOver brings
 * the menu back, disconnects and resets the match.
 */
using Snake.Multiplayer;
using System;
using UnityEngine;

namespace Snake.Managers
{
    public class GameUIManager : MonoBehaviour
    {
        [SerializeField] private Camera gameUiCamera = null;
        [SerializeField] private GameObject gameUICanvas = null;

        [Space]
        [Header("Managers")]
        [SerializeField] private NetworkManager network = null;
        [SerializeField] private ViewsManager viewsManager = null;
        [SerializeField] private AIManager aiManager = null;
        private string skinID;

        private void Start()
        {
            CheckForFirstPlay();
        }

        public void StartPlayOnline(bool isOffline = true, bool isBoosted = false)
        {
            GameManager.Instance.GenerateNamesForAI();

            network.SetOffline(isOffline);

            // Removing before adding leaves one subscription each when a player starts again after
            // cancelling.
            network.OnGameJoined -= OnGameStarted;
            network.OnRoomJoined -= OpenWaitingView;

            network.OnGameJoined += OnGameStarted;
            network.OnRoomJoined += OpenWaitingView;

            // The skin is the currently selected body id, read fresh on every start.
            SetSkinID(GameManager.Instance.SkinManager.GetCurrentBodyID());

            string name = GameManager.Instance.GameData.userName;

            // A null, empty or blank saved name is sent as Snake.
            if(string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name))
            {
                name = "Snake";
            }

            network.SetupSnakeInfo(name, skinID, isBoosted);

            // Connect comes last, so the handlers and snake info are in place before the events it
            // leads to.
            network.Connect();
        }

        public void CancelOnlineGame()
        {
            Debug.Log("Cancle Online game.");

            network.Disconnect();

            network.OnGameJoined -= OnGameStarted;
        }

        public void OnGameOver()
        {
            gameUiCamera.gameObject.SetActive(true);
            gameUICanvas.SetActive(true);
            viewsManager.OpenMainMenuView();
            network.Disconnect();
            // Replay resets orbs, AIs, storm and guns after the menu is back and the connection is
            // closed.
            GameManager.Instance.Replay();
        }

        public void OnLeaveGame()
        {
            viewsManager.MainMenu.DisableHighScore();
        }

        public void SetLastMatchInfo(int scoresAmount, int runk, bool isWinner)
        {
            viewsManager.MainMenu.SetupLastmatchInfo(scoresAmount, runk, isWinner);
        }

        public void SetSkinID(string id)
        {
            skinID = id;
        }

        public int ConnectedPlayersCount()
        {
            return network.GetConnectedPlayersCount();
        }

        public int AIsCount()
        {
            return aiManager.AICount;
        }

        public void OnConnectionLose()
        {
            CancelOnlineGame();
        }

        public void OpenStore()
        {
            viewsManager.OpenStoreView();
        }

        public void OpenCoinsStore()
        {
            viewsManager.OpenCoinsStoreView();
        }

        public void BackToPreviousView()
        {
            viewsManager.OpenPreviousView();
        }

        public void OpenMainMenu()
        {
            viewsManager.OpenDefaultView();
        }

        public void OpenSettingsView()
        {
            viewsManager.OpenSettingsView();
        }

        public void OpenUserNameView()
        {
            viewsManager.OpenUserNameView();
        }

        public void ShowPopUp(string title, string message, string confirmBtnText, string cancelBtnText,Action confirmAction, Action cancelAction)
        {
            viewsManager.PopUp.Show(title, message, confirmBtnText, cancelBtnText, confirmAction, cancelAction);
        }

        private void OpenWaitingView()
        {
            viewsManager.OpenWaitingView();
            viewsManager.WaitingView.InitPositions(30);
            viewsManager.WaitingView.StartWaiting();

            // Unsubscribes itself so a later room join doesn't reopen the view; StartPlayOnline
            // subscribes it again.
            network.OnRoomJoined -= OpenWaitingView;

            // Removing first keeps a single JoinGame subscription on the timer.
            viewsManager.WaitingView.OnTimerCompelete -= JoinGame;
            viewsManager.WaitingView.OnTimerCompelete += JoinGame;
        }
        private void JoinGame()
        {
            network.JoinGame();
            viewsManager.WaitingView.OnTimerCompelete -= JoinGame;
        }

        private void OnGameStarted()
        {
            gameUiCamera.gameObject.SetActive(false);
            gameUICanvas.SetActive(false);
            // Play clears the game-over flag before CreateMatch starts watching for every snake to
            // die.
            GameManager.Instance.Play();
            viewsManager.CloseCurrentView();
            // Waiting-view snakes are cleared before CreateMatch gathers the SnakeControllers in
            // the scene.
            DestroySnakes();
            GameManager.Instance.CreateMatch();

            network.OnGameJoined -= OnGameStarted;
        }

        /// <summary>
        /// A saved non-empty name means one was set before, so saved settings are applied and the
        /// main menu opens; otherwise the user-name view opens.
        /// </summary>
        private void CheckForFirstPlay()
        {
            string name = GameManager.Instance.GameData.userName;

            if (! string.IsNullOrEmpty(name))
            {
                viewsManager.SettingsView.SetupSavedSettings();
                OpenMainMenu();
                return;
            }

            OpenUserNameView();
        }

        private void DestroySnakes()
        {
            viewsManager.WaitingView.ClearSnakes();
        }
    }
}
