/*
 * Fills one daily-chest row with a "DAY n" label and coin amount, shows the checkbox only for an
 * active day, and colours both texts by that same flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyChestItem : MonoBehaviour
{
    [SerializeField] private Text day;
    [SerializeField] private Text coins;
    [SerializeField] private Color activeColor;
    [SerializeField] private Color inactiveColor;
    [SerializeField] private GameObject checkBox;

    public void Setup(int day, int coins, bool isActive)
    {
        this.day.text = "DAY " + day;
        this.coins.text = coins.ToString();
        checkBox.SetActive(isActive);
        if (isActive)
        {
            this.day.color = activeColor;
            this.coins.color = activeColor;
        }
        else
        {
            this.day.color = inactiveColor;
            this.coins.color = inactiveColor;
        }
    }
}
