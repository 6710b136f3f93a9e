/*
 * Central match controller, reached through the static Instance. It exposes the shared managers
 * and configs, tracks the game-over flag, and orders match start, end and reset. CreateMatch
 * collects the scene's snakes into a new MatchInfo and starts a check that raises OnAllSnakesDie
 * once no snake is alive. GameOver and LeaveGame end that check through the shared
 * CompositeDisposable, and Replay resets orbs, AIs, storm and guns.
 */
using System.Collections;
using Snake.Managers;
using UniRx;
using UnityEngine;

namespace Snake.Managers
{
    public class GameManager : MonoBehaviour, IGameplay
    {
        public delegate void AllSnakesDieHandler();
        public AllSnakesDieHandler OnAllSnakesDie;

        public Pooling.PoolManager PoolManager { get => poolManager; }
        public bool isGameOver { get; private set; } = false;
        public GameplayConfigs Configs { get => configs; }
        public static GameManager Instance { get; private set; }
        public OrbsNetworkManager OrbManager { get => orbNetworkGenerator; }
        public SkinManager SkinManager { get => skinManager; }
        public EconomyManager EconomyManager { get => economyManager; }
        public AudioManager AudioManager { get => audioManager; }
        public Gameplay.MatchInfo MatchInfo { get; set; }
        public string[] AINames { get; private set; }
        public SaveGameManager.SaveData GameData { get; private set; }

        [SerializeField] private OrbsNetworkManager orbNetworkGenerator = null;
        [SerializeField] private GamePlay.Portal.PortalGunsGenerator gunsGenerator = null;
        [SerializeField] private AIManager aIManager;
        [SerializeField] private StormManager stormManager;
        [SerializeField] private GameUIManager gameUI;
        [SerializeField] private SpawnManager spawnManager;
        [SerializeField] private Pooling.PoolManager poolManager;

        [SerializeField] private EconomyManager economyManager = null;
        [SerializeField] private AudioManager audioManager = null;
        [SerializeField] private SkinManager skinManager = null;

        [Space]
        [Header("Configs")]
        [SerializeField] private GameplayConfigs configs = null;

        private CompositeDisposable disposables = new CompositeDisposable();
        private void Awake()
        {
            // Instance takes whichever GameManager Unity finds first, and falls back to this one
            // only if none is found.
            Instance = FindObjectOfType<GameManager>();

            if (Instance == null)
            {
                Instance = this;
            }

            // The object survives scene loads, so the managers it references stay reachable
            // through Instance.
            DontDestroyOnLoad(this);

            // Saved data is read once here and written back when the app is paused or quits.
            GameData = SaveGameManager.GetGameSavedData();
        }

        public void GenerateNamesForAI()
        {
            AINames = new RandomNamesJsonReader(30).Names;
        }

        public void SetLastMatchInfo(int amount, int runk, bool isWinner)
        {
            gameUI.SetLastMatchInfo(amount, runk, isWinner);
        }

        public void CreateMatch()
        {
            MatchInfo = new Gameplay.MatchInfo();
            var snakes = FindObjectsOfType<SnakeController>();
            for (int i = 0; i < snakes.Length; i++)
            {
                // Snakes and their infos are added in pairs, one of each per SnakeController found
                // at this moment.
                MatchInfo.AddSnakes(snakes[i]);
                MatchInfo.AddInfos(snakes[i].SnakeInfo);
            }

            // Tied to disposables, which GameOver and LeaveGame clear, so each match gets its own
            // check.
            Observable.FromCoroutine(checkSnakes).Subscribe().AddTo(disposables);
        }

        public void SetGameData(SaveGameManager.SaveData data)
        {
            GameData = data;
        }

        public void Play()
        {
            isGameOver = false;
        }

        public void Replay()
        {
            orbNetworkGenerator.Replay();
            aIManager.Replay();
            stormManager.Raplay();
            gunsGenerator.OnGameOver();
        }

        public void GameOver()
        {
            // GameUIManager.OnGameOver also disconnects and calls Replay, so orbs, AIs, storm and
            // guns are reset before the flag is set.
            gameUI.OnGameOver();
            isGameOver = true;
            // Spawn points marked taken during the match are freed for the next one.
            spawnManager.ResetPoints();
            disposables.Clear();
        }

        /// <summary>
        /// Like GameOver, this stops the snake check of the match that is left.
        /// </summary>
        public void LeaveGame()
        {
            gameUI.OnGameOver();
            isGameOver = true;
            spawnManager.ResetPoints();
            disposables.Clear();
            gameUI.OnLeaveGame();
        }

        /// <summary>
        /// Has the same effect as Play; AIManager calls it before spawning AIs.
        /// </summary>
        public void RestartGame()
        {
            isGameOver = false;
        }

        IEnumerator checkSnakes()
        {
            // The wait ends only when GetAliveSnakes returns null.
            yield return new WaitUntil(() => MatchInfo.GetAliveSnakes() == null);
            // With no subscriber, the end of all snakes passes without any call.
            if (OnAllSnakesDie == null) yield break;
            OnAllSnakesDie.Invoke();
        }

        private void OnApplicationQuit()
        {
            SaveGameManager.SaveGameData(GameData);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Saves only when the app goes into pause, not when it resumes.
            if (pauseStatus) SaveGameManager.SaveGameData(GameData);
        }
    }
}
