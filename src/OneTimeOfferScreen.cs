/*
 * A screen that offers one unowned airplane at a discount. FindOffer must run before Show: it
 * tries an 80% and then a 50% discount and keeps the result in _selected and _discount. Show and
 * ButtonPressed read those two fields, so the price shown and the price charged match. Show fills
 * the labels, spawns the hangar model under the spawn point and reveals it after a short delay.
 * Buying, running short of coins and pressing back each go through the shared InfoPopupScreen.
 * Each popup handler unsubscribes both handlers of its pair when called, and Exit returns to
 * mission select.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OneTimeOfferScreen : UIScreen
{
	[Serializable]
	public class Offer
	{
		[SerializeField]
		private StoreItem _storeItem;

		[SerializeField]
		private float _modelScale;

		public StoreItem StoreItem => _storeItem;

		public float ModelScale => _modelScale;
	}

	[SerializeField]
	private Transform _spawnPoint;

	/// <summary>
	/// The exclusive upper limit on how far the discounted price may exceed the player's coins.
	/// </summary>
	[SerializeField]
	private int _maxDiff = 45000;

	[SerializeField]
	private List<Offer> _possibleOffers;

	[SerializeField]
	private UILabel _name;

	[SerializeField]
	private UILabel _price;

	[SerializeField]
	private UILabel _percentage;

	[SerializeField]
	private UILabel _originalPrice;

	private Offer _selected;

	private float _discount;

	private ScreenController _screenController;

	private TopBarController _topBarController;

	private void Awake()
	{
		_screenController = UnityEngine.Object.FindObjectOfType<ScreenController>();
		_topBarController = UnityEngine.Object.FindObjectOfType<TopBarController>();
	}

	private void OnEnable()
	{
		// Paired with the removals in OnDisable, so the handlers are attached only while the
		// screen is enabled.
		_topBarController.RegisterBack(BackPressed);
		_topBarController.EventMoreCoinsPressed += MoreCoinsPressed;
		UITweener tweener = _spawnPoint.GetComponent<UITweener>();
		if (tweener != null)
		{
			// Replays the spawn-point tween from its start each time the screen opens.
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
	}

	private void OnDisable()
	{
		_topBarController.UnregisterBack(BackPressed);
		_topBarController.EventMoreCoinsPressed -= MoreCoinsPressed;
	}

	public bool FindOffer()
	{
		// A discount of 0.8 leaves 20% of the cost; a cost of 100000 becomes 20000.
		_discount = 0.8f;
		_selected = FindOffer(_discount);
		if (_selected == null)
		{
			_discount = 0.5f;
			_selected = FindOffer(_discount);
		}
		if (_selected != null)
		{
			if (_selected.StoreItem == null || _selected.StoreItem.Item == null)
			{
				return false;
			}
			AirplaneData airplane = _selected.StoreItem.Item as AirplaneData;
			// If the plane's data is not ready, it is requested and false is returned, so a later
			// call can succeed.
			if (!airplane.IsReady)
			{
				airplane.Request();
				return false;
			}
		}
		return _selected != null;
	}

	public override void Show()
	{
		if (_selected != null)
		{
			AirplaneData airplane = _selected.StoreItem.Item as AirplaneData;
			if (!airplane.IsReady)
			{
				airplane.Request();
				Exit();
				return;
			}
			// Uses the same rounding formula as ButtonPressed, so the label and the charge agree.
			int price = Mathf.RoundToInt(_selected.StoreItem.SoftCurrencyCost * (1f - _discount));
			_name.text = _selected.StoreItem.Item.Name;
			_price.text = $"{price:N0}";
			// For example, 0.8 becomes "80%".
			_percentage.text = ((int)(_discount * 100f)).ToString() + "%";
			_originalPrice.text = $"{_selected.StoreItem.SoftCurrencyCost:N0}";
			// The model of an earlier Show is removed first.
			foreach (Transform child in _spawnPoint)
			{
				Destroy(child.gameObject);
			}
			GameObject model = UnityEngine.Object.Instantiate(airplane.AirplaneHangar);
			if (model == null)
			{
				Exit();
				return;
			}
			model.transform.parent = _spawnPoint;
			model.transform.localPosition = Vector3.zero;
			model.transform.localScale = Vector3.one;
			model.transform.localRotation = Quaternion.identity;
			// The offer's scale goes on the spawn point, while the model itself keeps unit scale
			// under it.
			_spawnPoint.transform.localScale = new Vector3(_selected.ModelScale, _selected.ModelScale, _selected.ModelScale);
			// Hiding first makes ShowItem's delayed activation reveal the new model.
			HideItem();
			ShowItem();
			base.Show();
		}
		else
		{
			Exit();
		}
	}

	private void ShowItem()
	{
		// Invoke finds the method by its string name, so renaming ShowItemDelay silently stops the
		// reveal.
		Invoke("ShowItemDelay", 0.2f);
	}

	private void ShowItemDelay()
	{
		_spawnPoint.gameObject.SetActive(value: true);
	}

	private void HideItem()
	{
		_spawnPoint.gameObject.SetActive(value: false);
	}

	private Offer FindOffer(float discount)
	{
		int softCurrency = App.User.SoftCurrency;
		Offer result = null;
		int bestDiff = int.MaxValue;
		foreach (Offer possibleOffer in _possibleOffers)
		{
			// Planes already in the inventory are never offered.
			if (!App.User.Inventory.Contains(possibleOffer.StoreItem.Item as AirplaneData))
			{
				// For example, a cost of 100000 at 0.8 gives 20000, and with 15000 coins the diff
				// is 5000. The offer is kept if that is the smallest positive diff so far and
				// below _maxDiff, so planes the player can already afford are excluded.
				int diff = Mathf.RoundToInt(possibleOffer.StoreItem.SoftCurrencyCost * (1f - discount)) - softCurrency;
				if (diff > 0 && diff < _maxDiff && diff < bestDiff)
				{
					bestDiff = diff;
					result = possibleOffer;
				}
			}
		}
		return result;
	}

	public void ButtonPressed()
	{
		if (_selected == null)
		{
			return;
		}
		// The model stays hidden while a popup is up; NoCoinsRegisters brings it back.
		HideItem();
		int price = Mathf.RoundToInt(_selected.StoreItem.SoftCurrencyCost * (1f - _discount));
		if (App.User.SoftCurrency < price)
		{
			InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
			screen.Show();
			screen.Setup(Localization.Get("PopupTitleMoreCoins"), Localization.Get("PopupMoreCoinsNeeded"), InfoPopupScreen.PopupButtonNo, InfoPopupScreen.PopupButtonGetCoins);
			// Subscribed on each press; both handlers remove the pair, so subscriptions don't pile
			// up across presses.
			screen.EventButtonPressed += GetMoreCoinsPressed;
			screen.EventCancelPressed += NoCoinsRegisters;
		}
		else if (_selected.StoreItem.Apply(1))
		{
			App.User.SoftCurrency -= price;
			App.SaveGame();
			Exit();
		}
	}

	private void GetMoreCoinsPressed()
	{
		InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
		screen.EventButtonPressed -= GetMoreCoinsPressed;
		screen.EventCancelPressed -= NoCoinsRegisters;
		// Opens the coin store with the model still hidden.
		MoreCoinsPressed();
	}

	private void NoCoinsRegisters()
	{
		ShowItem();
		InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
		screen.EventButtonPressed -= GetMoreCoinsPressed;
		screen.EventCancelPressed -= NoCoinsRegisters;
	}

	public void BackPressed()
	{
		// Ignored while a popup is already open, so repeated back presses don't add duplicate
		// handlers.
		if (!_screenController.GetScreen<InfoPopupScreen>().IsActive())
		{
			HideItem();
			InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
			// BackOffer keeps the player on the offer and ExitAnyway leaves it; each removes both
			// subscriptions.
			screen.EventButtonPressed += BackOffer;
			screen.EventCancelPressed += ExitAnyway;
			screen.Setup(Localization.Get("PopupTitleWarning"), Localization.Get("PopupQuitOneTimeOffer"), InfoPopupScreen.PopupButtonLeave, InfoPopupScreen.PopupButtonStay);
			screen.Show();
		}
	}

	private void ExitAnyway()
	{
		InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
		screen.EventButtonPressed -= BackOffer;
		screen.EventCancelPressed -= ExitAnyway;
		Exit();
	}

	private void BackOffer()
	{
		ShowItem();
		InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
		screen.EventButtonPressed -= BackOffer;
		screen.EventCancelPressed -= ExitAnyway;
	}

	private void Exit()
	{
		_screenController.ShowScreen<MissionSelectController>();
	}

	private void MoreCoinsPressed()
	{
		StoreBoxScreen screen = _screenController.GetScreen<StoreBoxScreen>();
		// Opens the store only if it is not already showing, then switches it to its coins view.
		if (!screen.IsActive())
		{
			_screenController.ShowScreen<StoreBoxScreen>();
			screen.ShowCoins();
		}
	}
}
