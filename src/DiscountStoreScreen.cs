using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Opened by the roulette: sells the coin planes the player does not own at the discount the wheel
/// stopped on, 40% or the lower one. Next shows the following plane.
/// </summary>
public class DiscountStoreScreen : UIScreen
{
	[SerializeField]
	private float _lowDiscount = 0.2f;

	[SerializeField]
	private UILabel _name;

	[SerializeField]
	private UITexture _image;

	[SerializeField]
	private UILabel _price;

	[SerializeField]
	private UILabel _originalPrice;

	[SerializeField]
	private UILabel _percentage;

	private float _discount;

	private List<AirplaneStoreItem> _planes = new List<AirplaneStoreItem>();

	private int _current;

	/// <summary>
	/// Planes bought with coins that the player does not own yet.
	/// </summary>
	private List<AirplaneStoreItem> Planes()
	{
		return App.Store.GetItems<AirplaneStoreItem>().Where(x => x.IapId == null && !App.User.Inventory.Contains(x.Item as AirplaneData)).ToList();
	}

	public bool PlanesAvailable()
	{
		return Planes().Count > 0;
	}

	public void setDiscount(bool fortyPercent)
	{
		_discount = fortyPercent ? 0.4f : _lowDiscount;
		_planes = Planes();
		_current = 0;
		UpdateUI();
	}

	/// <summary>
	/// Price of the shown plane; cost 5000 at 0.4 gives 3000.
	/// </summary>
	private int Price
	{
		get { return Mathf.RoundToInt(_planes[_current].OriginalPrice * (1f - _discount)); }
	}

	public void Next()
	{
		if (_planes.Count > 0)
		{
			_current = (_current + 1) % _planes.Count;
			UpdateUI();
		}
	}

	private void UpdateUI()
	{
		if (_planes.Count == 0)
		{
			Close();
			return;
		}
		AirplaneStoreItem item = _planes[_current];
		_name.text = item.Item.Name;
		_image.mainTexture = item.Item.Thumbnail2D;
		_price.text = $"{Price:N0}";
		_originalPrice.text = $"{item.OriginalPrice:N0}";
		_percentage.text = ((int)Mathf.Round(_discount * 100f)).ToString() + "%";
	}

	/// <summary>
	/// Too few coins opens the coins popup; otherwise the plane is given, paid and saved.
	/// </summary>
	public void Buy()
	{
		if (_planes.Count == 0)
		{
			return;
		}
		int price = Price;
		if (App.User.SoftCurrency < price)
		{
			GetComponentInParent<ScreenController>().GetScreen<CoinsPopUp>().Show();
		}
		else if (_planes[_current].Apply(1))
		{
			App.User.SoftCurrency -= price;
			App.SaveGame();
			Close();
		}
	}

	public void Close()
	{
		FindObjectOfType<TopBarController>().ShowCoins(true);
		Hide();
	}
}
