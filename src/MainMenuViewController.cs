using Snake.Managers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main menu: the purse, the last match, the daily chest (a ChestController under it) and the
/// buttons that start a match.
/// </summary>
public class MainMenuViewController : MonoBehaviour, IView
{
    [SerializeField] private GameUIManager uiManager;
    [SerializeField] private Text coinsText;

    [Header("Last match")]
    [SerializeField] private GameObject highScorePanel;
    [SerializeField] private Text scoreText;
    [SerializeField] private Text rankText;
    [SerializeField] private GameObject winnerBadge;

    [Header("Rate us")]
    [SerializeField] private int rateUsAfterGames = 3;
    [SerializeField] private string rateUsLink = "market://details?id=com.snakegame";

    public void Open()
    {
        gameObject.SetActive(true);
        CheckCoins();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves the coins waiting for transition (match rewards, the daily chest) into the purse and
    /// shows it.
    /// </summary>
    public void CheckCoins()
    {
        EconomyManager economy = GameManager.Instance.EconomyManager;
        economy.AddCoins(0);
        coinsText.text = economy.GetCoinsAmount().ToString("N0");
    }

    /// <summary>
    /// Shows the finished match and, once enough matches are played, asks once for a rating.
    /// </summary>
    public void SetupLastmatchInfo(int scoresAmount, int runk, bool isWinner)
    {
        highScorePanel.SetActive(true);
        scoreText.text = "SCORE: " + scoresAmount;
        rankText.text = "RANK: #" + runk;
        winnerBadge.SetActive(isWinner);

        SaveGameManager.SaveData data = GameManager.Instance.GameData;
        data.playedGamesCount++;
        if (!data.isRatedUs && data.playedGamesCount >= rateUsAfterGames)
        {
            RateUsPopUp.ShowRateUs("RATE US", "Enjoying the snakes? Please rate the game!", rateUsLink);
            data.isRatedUs = true;
        }
        GameManager.Instance.SetGameData(data);
    }

    public void DisableHighScore()
    {
        highScorePanel.SetActive(false);
    }

    public void PlayOffline()
    {
        GameManager.Instance.AudioManager.PlayClickSound();
        uiManager.StartPlayOnline(true);
    }

    public void PlayOnline()
    {
        GameManager.Instance.AudioManager.PlayClickSound();
        uiManager.StartPlayOnline(false);
    }
}
