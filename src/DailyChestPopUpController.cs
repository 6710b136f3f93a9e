/*
 * Creates one DailyChestItem row per chest under the parent. Days up to activeDaysCount are marked
 * active. The claim button grants any pending transition coins, asks the ChestController to update
 * coins, and hides the popup. Hiding runs OnDisable, which destroys the rows and resets the
 * pending coins, so Setup must run again before each showing.
 */
using System.Collections.Generic;
using Snake.Managers;
using UnityEngine;
using UnityEngine.UI;
using static ChestController;

public class DailyChestPopUpController : MonoBehaviour
{
    [SerializeField] private DailyChestItem chestItemPrefab;
    [SerializeField] private Transform chestItemParent;
    [SerializeField] private Button claimButton;

    private ChestController controller;
    
    private List<DailyChestItem> items;
    private int coinsForTransition = 0;

    private void Start()
    {
        claimButton.onClick.AddListener(OnClaimButton);
    }

    public void Setup(DailyChest[] chests, ChestController controller, int activeDaysCount, int coinsForTransition = 0)
    {
        items = new List<DailyChestItem>();
        for (int i = 0; i < chests.Length; i++)
        {
            var instatiated = Instantiate(chestItemPrefab, chestItemParent);
            var day = i + 1;
            // Days count from 1, so with activeDaysCount 2 the rows for i 0 and 1 are active and
            // the rest are inactive.
            instatiated.Setup(day, chests[i].Coins, day <= activeDaysCount);
            items.Add(instatiated);
        }

        // A zero or negative amount leaves the stored value as it was.
        if (coinsForTransition > 0)
        {
            this.coinsForTransition = coinsForTransition;
        }
        
        this.controller = controller;
    }
    
    private void OnClaimButton()
    {
        GameManager.Instance.AudioManager.PlayClickSound();
        if (coinsForTransition > 0)
        {
            GameManager.Instance.EconomyManager.AddCoinsForTransition(coinsForTransition);
        }
        controller.UpdateCoins();
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        coinsForTransition = 0;
        for (int i = 0; i < items.Count; i++)
        {
            Destroy(items[i].gameObject);
        }
        items.Clear();
    }
}
