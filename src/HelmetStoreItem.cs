/*
 * Binds one helmet config to a store tile and turns the base tile's parameterless select and buy
 * events into typed ones: selecting passes this item and buying passes the helmet id.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class HelmetStoreItem : StoreItem {
	[SerializeField]
	private GameObject pricePanel;
	[SerializeField]
	private Text nameText;

	public Action<string> BuyAction;
	public Action<HelmetStoreItem> ItemSelectAction;

	public HelmetStoreConfig.HelmetConfig HelmetConfig { get; private set; }
	public string ID { get; private set; }

	private int coinsAmount;

	public void Setup(HelmetStoreConfig.HelmetConfig config) {
		HelmetConfig = config;
		ID = config.id;
		coinsAmount = config.coins;
		nameText.text = config.name;
		// A zero coin price hides the price panel, but the formatted "0" is still written to the
		// price text below.
		if (coinsAmount == 0) {
			pricePanel.SetActive(false);
		}
		Setup(HelmetConfig.helmetSprite, coinsAmount.ToString("N0"));
		
		SelectAction += OnSelect;
		base.BuyAction += OnBuyItem;
	}

	private void OnSelect() {
		if (ItemSelectAction == null) {
			return;
		}
		ItemSelectAction?.Invoke(this);
	}

	private void OnBuyItem() {
		if (BuyAction == null) {
			return;
		}
		BuyAction?.Invoke(ID);
	}
}
