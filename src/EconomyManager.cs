/*
 * Keeps the coin balance as a PlayerPrefs integer plus an in-memory coinsForTransition bonus. Each
 * write through SetCoinsAmount, including AddCoins and DecreaseCoins, adds the pending bonus to
 * the stored value and clears it, so amounts queued by SetWonCoinsByPlace land on the next balance
 * change.
 */
using UnityEngine;

public class EconomyManager : MonoBehaviour
{
    public AdsManager AdsManager { get => adsManager; }

    [Header("Coins System"), SerializeField] private int[] coinsWon;

    [Space, Header("Ads"), SerializeField] private AdsManager adsManager;
    private int coinsForTransition = 0;

    private readonly string CoinsKey = "COIN$";

    #region Public Methods

    private void Awake()
    {
        adsManager.Init();
    }

    public int GetCoinsAmount()
    {
        int amount = PlayerPrefs.GetInt(CoinsKey);
        return amount;
    }

    public void AddCoins(int amount)
    {
        SetCoinsAmount(amount + GetCoinsAmount());
    }

    public void DecreaseCoins(int amount)
    {
       int coinsAmount = GetCoinsAmount();
        // A decrease that would go below zero is dropped silently, and any pending bonus stays
        // queued.
        if ((coinsAmount - amount) < 0)
        {
            return;
        }

        SetCoinsAmount(coinsAmount - amount);
    }

    public void SetCoinsAmount(int amount)
    {
        PlayerPrefs.SetInt(CoinsKey, (amount + coinsForTransition));
        PlayerPrefs.Save();

        coinsForTransition = 0;
    }

    public int GetWonCoinsByPlace(int place)
    {
        // With five entries, places 7 and 0 both read index 4, and place 2 reads index 1.
        if(place > coinsWon.Length)
        {
            place = coinsWon.Length;
        }
        if (place == 0) place = coinsWon.Length;

        int placeIndex = place - 1;
        return coinsWon[placeIndex];
    }

    public void SetWonCoinsByPlace(int place)
    {
        if (place > coinsWon.Length)
        {
            place = coinsWon.Length;
        }
        if (place == 0) place = coinsWon.Length;

        int placeIndex = place - 1;
        AddCoinsForTransition(coinsWon[placeIndex]);
    }

    public void AddCoinsForTransition(int coins)
    {
        coinsForTransition += coins;
    }

    public int GetCoinsForTransition()
    {
        int amout = coinsForTransition;
        return amout;
    }

    public void ShowAd()
    {
        adsManager.Show("rewardedVideo");
    }

    #endregion
}
