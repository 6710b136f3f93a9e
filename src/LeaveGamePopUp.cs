using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// End-of-match popup with the reason, rank, eliminations and coins won. Watching the rewarded
/// video doubles the coins, once per match; the extra is paid with the rest when the match is
/// left.
/// </summary>
public class LeaveGamePopUp : MonoBehaviour
{
    [SerializeField] private Text reasonText;
    [SerializeField] private Text rankText;
    [SerializeField] private Text eliminationsText;
    [SerializeField] private Text coinsText;
    [SerializeField] private Button doubleCoinsButton;

    private EconomyManager economy;
    private int wonCoins;

    private void Awake()
    {
        doubleCoinsButton.onClick.AddListener(DoubleCoins);
    }

    public void Setup(EconomyManager economy, string reason, int rank, int eliminations, int wonCoins)
    {
        this.economy = economy;
        this.wonCoins = wonCoins;
        reasonText.text = reason;
        rankText.text = "RANK #" + rank;
        eliminationsText.text = "ELIMINATIONS " + eliminations;
        coinsText.text = "+" + wonCoins;
    }

    private void DoubleCoins()
    {
        economy.ShowAd();
        economy.AddCoinsForTransition(wonCoins);
        coinsText.text = "+" + wonCoins * 2;
        doubleCoinsButton.gameObject.SetActive(false);
    }
}
