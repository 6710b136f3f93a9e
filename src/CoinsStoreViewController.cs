using System.Collections.Generic;
using Snake.Managers;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Coin packs: one CoinsStoreItem per product the store lists, and a restore purchases button.
/// </summary>
public class CoinsStoreViewController : MonoBehaviour, IView
{
	[SerializeField] private IAPController iap;
	[SerializeField] private Text coinsText;
	[SerializeField] private CoinsStoreItem itemPrefab;
	[SerializeField] private Transform itemsParent;

	private readonly List<CoinsStoreItem> items = new List<CoinsStoreItem>();

	public void Open()
	{
		gameObject.SetActive(true);
		ShowCoins(GameManager.Instance.EconomyManager.GetCoinsAmount());

		// The store answers its initialisation later, so the items are made on the first open after it.
		if (items.Count > 0 || iap.Controller == null) return;
		foreach (Product product in iap.Controller.products.all)
		{
			CoinsStoreItem item = Instantiate(itemPrefab, itemsParent);
			item.Init(product, iap);
			items.Add(item);
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	public void RestorePurchases()
	{
		GameManager.Instance.AudioManager.PlayClickSound();
		iap.RestorePurchases();
	}

	private void OnEnable()
	{
		iap.OnCoinsUpdate += ShowCoins;
	}

	private void OnDisable()
	{
		iap.OnCoinsUpdate -= ShowCoins;
	}

	private void ShowCoins(int coins)
	{
		coinsText.text = coins.ToString("N0");
	}
}
