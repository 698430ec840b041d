/*
 * Fills a store card for a package with the names of its first two items, a thumbnail, the pack
 * name, and either a price or an owned label. Buy picks one of three paths. If every item is
 * owned, an info popup is shown. If only some are owned, a conflict popup's buy button calls
 * RealBuy and its cancel button calls Unregister. If none are owned, RealBuy runs at once. RealBuy
 * removes the popup handlers and starts the store purchase. Its callback raises EventBoughtItem
 * and marks the card as owned once every item is in the inventory.
 */
using UnityEngine;

public class PackageCard : MonoBehaviour
{
	[SerializeField]
	private PackageData _packagePack;
	[SerializeField]
	private UILabel  _realPrices;
	[SerializeField]
	private UILabel _aiplane1;
	[SerializeField]
	private UILabel _aiplane2;
	[SerializeField]
	private UITexture _textures;
	[SerializeField]
	private UILabel _packName;

	public System.Action EventBoughtItem;

	private bool _owned;

	private void OnEnable()
	{
		// Expects Items to have at least one entry.
		_aiplane1.text = _packagePack.Items[0].Item.Name;
		if(_packagePack.Items.Count > 1)
		{
			_aiplane2.text = _packagePack.Items[1].Item.Name;
		}
		else
		{
			_aiplane2.text = string.Empty;
		}
		_textures.mainTexture = _packagePack.Thumbnail2D;
		_packName.text = _packagePack.Name;
		ProductInfo productInfo = App.Store.ProductInfo((PackageStoreItem)_packagePack.StoreItem, 1);
		if(productInfo != null)
		{
			_realPrices.text = string.Empty + productInfo.Price;
		}
		else
		{
			// With no product info, the price label shows the "get it" text instead.
			_realPrices.text = Localization.Get("PopupButtonGetIt");
		}

		_owned = CheckIfOwned();
		if(_owned)
		{
			_realPrices.text = Localization.Get("AirplaneSelectOwned");
		}
	}

	/// <summary>
	/// Counts the items already in the inventory and is true only when all of them are, which
	/// includes an empty Items list, because 0 equals 0.
	/// </summary>
	public bool CheckIfOwned()
	{
		int i = 0;
		foreach (ItemPackData.PackItem pi in _packagePack.Items)
		{
			if(App.User.Inventory.Contains(pi.Item))
			{
				++i;
			}
		}
		return i == _packagePack.Items.Count;
	}

	public void Buy()
	{
		if(_owned)
		{
			InfoPopupScreen infoScreen = GameObject.FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
			infoScreen.Show();
			infoScreen.Setup(Localization.Get("PopupTitleOwned"), Localization.Get("PopupAllPackItensOwned"), InfoPopupScreen.PopupButtonOK);
		}
		else
		{
			bool conflict = false;
			string itemName = string.Empty;
			// Stops at the first owned item, so the conflict message names that one alone.
			foreach (ItemPackData.PackItem pi in _packagePack.Items)
			{
				if(App.User.Inventory.Contains(pi.Item))
				{
					conflict = true;
					itemName = pi.Item.Name;
					break;
				}
			}
			if(conflict)
			{
				InfoPopupScreen infoScreen = GameObject.FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
				infoScreen.Show();
				infoScreen.Setup(Localization.Get("PopupTitleConflict"), string.Format(Localization.Get("PopupOneItemPackOwned"), itemName), InfoPopupScreen.PopupButtonCancel, InfoPopupScreen.PopupButtonBuy);
				// The handlers are attached to the shared popup screen. Both RealBuy and
				// Unregister detach both of them, so whichever button is pressed, none stay behind
				// for the next Buy.
				infoScreen.EventButtonPressed += RealBuy;
				infoScreen.EventCancelPressed += Unregister;
			}
			else
			{
				RealBuy();
			}
		}
	}

	private void RealBuy()
	{
		float currSoftAmount = App.User.SoftCurrency;
		Unregister();

		App.Store.Buy(_packagePack.StoreItem, (Store.BuyResult result) =>
	   {		   
			// Unity's overloaded equality makes a destroyed card compare equal to null, so a
			// callback that arrives after the card is gone does nothing.
			if(this == null)
			{
				return;
			}
			if(result == Store.BuyResult.Succeeded)
			{
				if(EventBoughtItem != null)
				{
					EventBoughtItem();
				}

				int i = 0;
				foreach (ItemPackData.PackItem pi in _packagePack.Items)
				{
					if(App.User.Inventory.Contains(pi.Item))
					{
						++i;
					}
				}
				// Counts the inventory again after the purchase. _owned is only ever set to true
				// here, never cleared.
				if(i == _packagePack.Items.Count)
				{
					_owned = true;
				}
				if(_owned)
				{
					_realPrices.text = Localization.Get("AirplaneSelectOwned");
				}
			}
	   });
	}

	private void Unregister()
	{
		InfoPopupScreen infoScreen = GameObject.FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
		infoScreen.EventButtonPressed -= RealBuy;
		infoScreen.EventCancelPressed -= Unregister;
	}
}
