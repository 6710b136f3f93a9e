/*
 * Builds one store item per configured skin and helmet on the first open, then on each open and
 * after each purchase or selection refreshes ownership, the coin count and the current selection
 * from GameData. Purchases and selections both read GameData, change it and hand it back with
 * SetGameData before Refresh reads it again.
 */
using System.Collections.Generic;
using Snake.Managers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Skins and helmets from SkinManager's configs: free ones are owned, the others are bought with
/// coins; an owned item can be selected for the next match.
/// </summary>
public class StoreViewController : MonoBehaviour, IView
{
	[SerializeField] private GameUIManager uiManager;
	[SerializeField] private Text coinsText;
	[SerializeField] private Text currentText;
	[SerializeField] private SkinStoreItem skinItemPrefab;
	[SerializeField] private Transform skinsParent;
	[SerializeField] private HelmetStoreItem helmetItemPrefab;
	[SerializeField] private Transform helmetsParent;

	/// <summary>
	/// Null until the first Open; Open uses that to build the items only once.
	/// </summary>
	private List<SkinStoreItem> skins;
	private List<HelmetStoreItem> helmets;

	private SkinManager SkinManager => GameManager.Instance.SkinManager;

	public void Open()
	{
		gameObject.SetActive(true);
		if (skins == null) CreateItems();
		Refresh();
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	private void CreateItems()
	{
		skins = new List<SkinStoreItem>();
		foreach (SkinStoreConfig.SkinConfig config in SkinManager.Skins.SkinConfigs)
		{
			SkinStoreItem item = Instantiate(skinItemPrefab, skinsParent);
			item.Setup(config, SkinManager.GetCurrentHelmetSprite());
			// foreach gives each lambda its own config and item, so each button charges its own
			// price. A successful or needless purchase also selects the item.
			item.BuyAction += id => { if (Buy(id, config.coins, false)) item.OnItemSelect(); };
			item.ItemSelectAction += SelectSkin;
			skins.Add(item);
		}

		helmets = new List<HelmetStoreItem>();
		foreach (HelmetStoreConfig.HelmetConfig config in SkinManager.Helmets.HelmetConfigs)
		{
			HelmetStoreItem item = Instantiate(helmetItemPrefab, helmetsParent);
			item.Setup(config);
			item.BuyAction += id => { if (Buy(id, config.coins, true)) item.OnItemSelect(); };
			item.ItemSelectAction += SelectHelmet;
			helmets.Add(item);
		}
	}

	private void Refresh()
	{
		SaveGameManager.SaveData data = GameManager.Instance.GameData;
		// Ownership is decided fresh from the saved id lists each time, not kept in the items.
		foreach (SkinStoreItem item in skins) item.SetAvailable(IsOwned(data.availableSkinsID, item.ID, item.SkinConfig.coins));
		foreach (HelmetStoreItem item in helmets) item.SetAvailable(IsOwned(data.availableHelmetsID, item.ID, item.HelmetConfig.coins));

		coinsText.text = GameManager.Instance.EconomyManager.GetCoinsAmount().ToString("N0");
		// Falls back to the default helmet's name when the found helmet has no name.
		string helmet = SkinManager.GetHelmetByID(data.currentHelmetID).name ?? SkinManager.DefaultHelmet.name;
		currentText.text = string.Format("SKIN: {0}  HELMET: {1}", SkinManager.GetSkinById(data.currentSkinID).name, helmet);
	}

	private static bool IsOwned(List<string> owned, string id, int coins)
	{
		// A price of 0 counts as owned even when the id is not listed. Example: coins 0 gives
		// true; coins 500 with a null list gives false.
		return coins == 0 || (owned != null && owned.Contains(id));
	}

	/// <summary>
	/// Takes the price from the purse and keeps the id as owned; refused when the purse is short.
	/// An owned item costs nothing again.
	/// </summary>
	private bool Buy(string id, int price, bool isHelmet)
	{
		SaveGameManager.SaveData data = GameManager.Instance.GameData;
		// A missing list is replaced with an empty one, which is written back only when a purchase
		// goes through.
		List<string> owned = (isHelmet ? data.availableHelmetsID : data.availableSkinsID) ?? new List<string>();
		if (IsOwned(owned, id, price)) return true;

		EconomyManager economy = GameManager.Instance.EconomyManager;
		// Example: a purse of 300 and a price of 500 shows the popup offering the coins store and
		// returns false, so the item is not selected.
		if (economy.GetCoinsAmount() < price)
		{
			uiManager.ShowPopUp("NOT ENOUGH COINS", "You need " + price.ToString("N0") + " coins.", "GET COINS", "CLOSE", uiManager.OpenCoinsStore, null);
			return false;
		}

		// Coins are taken before the id is added and saved.
		economy.DecreaseCoins(price);
		owned.Add(id);
		if (isHelmet) data.availableHelmetsID = owned;
		else data.availableSkinsID = owned;
		GameManager.Instance.SetGameData(data);
		Refresh();
		return true;
	}

	private void SelectSkin(SkinStoreItem selected)
	{
		SaveGameManager.SaveData data = GameManager.Instance.GameData;
		// A refused selection saves nothing; Select clears the clicked item's highlight.
		if (!Select(skins, selected, IsOwned(data.availableSkinsID, selected.ID, selected.SkinConfig.coins))) return;
		data.currentSkinID = selected.ID;
		GameManager.Instance.SetGameData(data);
		Refresh();
	}

	private void SelectHelmet(HelmetStoreItem selected)
	{
		SaveGameManager.SaveData data = GameManager.Instance.GameData;
		if (!Select(helmets, selected, IsOwned(data.availableHelmetsID, selected.ID, selected.HelmetConfig.coins))) return;
		data.currentHelmetID = selected.ID;
		GameManager.Instance.SetGameData(data);
		Refresh();
	}

	/// <summary>
	/// Keeps the highlight on the selected item only; an item not owned can't be selected.
	/// </summary>
	private static bool Select<T>(List<T> items, T selected, bool isOwned) where T : StoreItem
	{
		if (!isOwned)
		{
			selected.DeselectItem();
			return false;
		}
		// Only the other items are cleared here; the chosen item's own highlight is left as it is.
		foreach (T item in items) if (item != selected) item.DeselectItem();
		return true;
	}
}
