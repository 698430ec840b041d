using UnityEngine;
using System;

public class BuyButton : MonoBehaviour
{
	[SerializeField] private UILabel _price;
	[SerializeField] private UILabel _priceIap; // text attached to the button			
	[SerializeField] private GameObject _iapBG; // object of the button shown for in-app purchases
	[SerializeField] private GameObject _softBG; // object of the button shows the price 
	[SerializeField] private GameObject _Offer; // object of the button shown when the item is on offer
	[SerializeField] private UILabel _percentage; // discount percentage of the offer
	[SerializeField] private UILabel _originalPrice; // price before the discount

	public Action EventButtonPressed;	

	/// <summary> Use to set the storeItem and it's information to the button
	/// </summary>
	public void Setup(StoreItem storeItem)
	{
		// A non-null IapId makes this an in-app purchase. The coin and offer parts are hidden for
		// it.
		if (storeItem.IapId != null)
		{
			_iapBG.SetActive(true);
			_softBG.SetActive(false);
			_Offer.SetActive(false);
			var productInfo = App.Store.ProductInfo(storeItem, 1);
			if (productInfo != null)
			{
				_priceIap.text = productInfo.Price;
			}
			else
			{
				// Without store product info, localized text is shown instead of a price.
				_priceIap.text = Localization.Get("PopupButtonGetIt");
			}
		}
		else
		{
			_iapBG.SetActive(false);
			_softBG.SetActive(true);

			// The offer part is hidden before each lookup so a reused button does not keep an
			// earlier offer.
			_Offer.SetActive(false);
			AirplaneStoreItem airplaneStoreItem = App.Offers.OffersList.Find(x => x.Item.UniqueId == storeItem.Item.UniqueId);
			if(airplaneStoreItem != null)
			{
				_Offer.SetActive(true);
				// N0 gives whole numbers with group separators, for example 12500 -> "12,500" in
				// English cultures.
				_price.text = string.Format("{0:N0}", storeItem.SoftCurrencyCost);
				// The discount fraction is truncated to a whole percent: 0.335 -> "33%".
				_percentage.text = ((int)(airplaneStoreItem.SoftCurrencyDiscount * 100)).ToString() + "%";
				_originalPrice.text = string.Format("{0:N0}", airplaneStoreItem.OriginalPrice);
			}
            else
			{
				_price.text = string.Format("{0:N0}", storeItem.SoftCurrencyCost);
			}
		}
	}

	/// <summary> Function called by the button to trigger the event
	/// </summary>
	public void ButtonPress()
	{
		// The event fires only when a handler is set and isPause is true.
		if (EventButtonPressed != null && SingleData<UnityCallSDK>.Instance.isPause)
		{
			EventButtonPressed();
		}
	}
}
