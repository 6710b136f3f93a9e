/*
 * Binds one skin config to a store tile showing an animated snake preview, and relays the base
 * tile's select and buy events as typed ones carrying this item or the skin id.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class SkinStoreItem : StoreItem
{
	[SerializeField]
	private AnimatedSnake snake;
    [SerializeField]
    private GameObject pricePanel;
	[SerializeField]
	private Text nameText;

	public Action<string> BuyAction;
	public Action<SkinStoreItem> ItemSelectAction;

	public SkinStoreConfig.SkinConfig SkinConfig { get; private set; }
	public string ID { get; private set; }

	private int coinsAmount;

	public void Setup(SkinStoreConfig.SkinConfig skinConfig, Sprite helmet)
	{
		SkinConfig = skinConfig;
		ID = skinConfig.id;
		coinsAmount = skinConfig.coins;
		nameText.text = skinConfig.name;

		// The preview combines the skin's body with the helmet sprite passed in, so the tile shows
		// the skin wearing that helmet.
		snake.Setup(SkinConfig.bodyConfig, helmet);
        if (coinsAmount == 0) {
            pricePanel.SetActive(false);
        }
		Setup(coinsAmount.ToString("N0"));
		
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
