/*
 * Base store tile: a Setup overload writes the price, clears the selection highlight and hooks the
 * buy button. Clicks and selections are then raised through the public BuyAction and SelectAction
 * delegates, which subclasses subscribe to.
 */
using DG.Tweening;
using Snake.Managers;
using System;
using UnityEngine;
using UnityEngine.UI;

public class StoreItem : MonoBehaviour {

	public Action BuyAction;
	public Action SelectAction;

	[Header("Item Info")]
	[SerializeField]
	private Image itemImage;
	[SerializeField]
	private GameObject selectedImage;
	[SerializeField]
	private Button buyButton;
	[SerializeField]
	private Image nameImage;
	[SerializeField]
	private Text priceText;

	private bool isAvailable;

	public void Setup(string price) {
		priceText.text = price;
		selectedImage.SetActive(false);
		// Listeners accumulate, so each further Setup call makes one click raise BuyAction one
		// more time.
		buyButton.onClick.AddListener(OnBuyItem);
	}
    
    public void Setup(Sprite itemSprite, string price, bool isResize = false) {
		itemImage.sprite = itemSprite;
		if (isResize) {
			itemImage.SetNativeSize();
		}
		priceText.text = price;
		selectedImage.SetActive(false);
		buyButton.onClick.AddListener(OnBuyItem);
	}

	public void DeselectItem() {
		selectedImage.SetActive(false);
	}

	/// <summary>
	/// Only the unavailable case changes anything visible: the name image turns gray, while true
	/// leaves its current colour as it is.
	/// </summary>
	public void SetAvailable(bool isAvailable) {
		this.isAvailable = isAvailable;
		if (isAvailable) {
			return;
		}
		nameImage.color = Color.gray;
	}

	public void OnItemSelect() {
		GameManager.Instance.AudioManager.PlaySelectSkinSound();
		selectedImage.SetActive(true);
		if (SelectAction == null) {
			return;
		}
		SelectAction?.Invoke();
	}

	private void OnBuyItem() {
		if (BuyAction == null) {
			return;
		}
		BuyAction?.Invoke();
	}
}
