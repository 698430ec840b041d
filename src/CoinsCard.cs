using UnityEngine;

/// <summary>
/// One coin pack on the store's coins page: its amount and price, bought through App.Store.
/// </summary>
public class CoinsCard : MonoBehaviour
{
	[SerializeField]
	private SoftCurrencyStoreItem _storeItem;

	[SerializeField]
	private UILabel _amount;

	[SerializeField]
	private UILabel _price;

	private void OnEnable()
	{
		_amount.text = string.Format("{0:N0}", _storeItem.Amount);
		// Coin packs are in-app purchases; without the app store's product info a localized text
		// stands in for the price.
		ProductInfo p = App.Store.ProductInfo(_storeItem, 1);
		_price.text = p != null ? p.Price : Localization.Get("PopupButtonGetIt");
	}

	public void Buy()
	{
		if (SingleData<UnityCallSDK>.Instance.isPause)
		{
			App.Store.Buy(_storeItem, result => { });
		}
	}
}
