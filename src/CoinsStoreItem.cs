/*
 * Fills a store tile for a purchasable coin pack: the coin payout and sprite come from the product
 * config matching the store product's id, and the price comes from the store's metadata.
 */
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine;

public class CoinsStoreItem : StoreItem {
	[SerializeField]
	private Text coinsCount;
	private string productId;
	private string price;
	private IAPController iap;

	public void Init(Product product, IAPController iap) {
		this.iap = iap;
		this.productId = product.definition.id;
		// Already formatted by the store, so the N0 format in the Setup call below leaves it unchanged.
		this.price = product.metadata.localizedPriceString;

		var productConfig = this.iap.IAPManager.IAPProductsConfig.GetProductById(this.productId);
		this.coinsCount.text = string.Format("{0} COINS", productConfig.payoutCoins.ToString("N0"));
		this.Setup(productConfig.sprite, string.Format("{0:N0}", this.price), true);
		// The base tile's buy button ends up calling OnBuyProduct, which asks the IAP controller
		// to buy this product id.
		BuyAction += this.OnBuyProduct;
	}

	private void OnBuyProduct() {
		iap.BuyProduct(productId);
	}

	private void OnDisable() {
		this.SelectAction -= this.OnBuyProduct;
	}
}
