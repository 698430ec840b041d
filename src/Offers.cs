/*
 * Chooses up to two discounted airplane offers and keeps them for six hours across sessions
 * through PlayerPrefs. Awake creates the lists, and CheckUpdateOffers runs on Start and on every
 * resume. That method loads the stored start time, coin baseline and ids, and builds a new set
 * when none is stored or six hours have passed. It then resolves the ids to store items, flags
 * them IsOffer and fills OffersList. A plane is a candidate only when it comes from a top-region
 * level with at most one star, is unowned, and its discounted price lies within the configured
 * distance above the baseline coins.
 */
using System.Collections.Generic;
using UnityEngine;

public class Offers : MonoBehaviour
{
	private List<AirplaneStoreItem> _possibleOffersList;

	[SerializeField]
	private int _maxOfferDelta;

	[SerializeField]
	private int _minOfferDelta;

	private string _Offer1 = string.Empty;

	private string _Offer2 = string.Empty;

	private List<AirplaneStoreItem> _offersList;

	private int _coinsAtStart;

	private System.DateTime _timeAtStart;

	/// <summary>
	/// Left at its previous value, zero at first, when no start time is stored; that case is caught
	/// by the empty-string check instead.
	/// </summary>
	private System.TimeSpan _timeSpan;

	private const string OfferStartTime = "OfferStartTime";

	private const string OfferStartCoins = "OfferStartCoins";

	private const string Offer1 = "Offer1";

	private const string Offer2 = "Offer2";

	public List<AirplaneStoreItem> OffersList => _offersList;

	private void CheckUpdateOffers()
	{
		string startTime = PlayerPrefs.GetString(OfferStartTime, string.Empty);
		_coinsAtStart = PlayerPrefs.GetInt(OfferStartCoins, 0);
		_Offer1 = PlayerPrefs.GetString(Offer1, string.Empty);
		_Offer2 = PlayerPrefs.GetString(Offer2, string.Empty);
		if (startTime != string.Empty)
		{
			// NewOfferSet writes the time with the "o" format, and RoundtripKind keeps its UTC
			// kind, so the subtraction from UtcNow is consistent.
			_timeAtStart = System.DateTime.Parse(startTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
			_timeSpan = System.DateTime.UtcNow - _timeAtStart;
		}
		// Planes of the earlier set lose their flag, so a new set is priced and drawn at full cost.
		foreach (AirplaneStoreItem offer in _offersList)
		{
			offer.IsOffer = false;
		}
		// For example, a set started 7 hours ago gives TotalHours 7, so a new set is drawn.
		if (_timeSpan.TotalHours >= 6 || startTime == string.Empty)
		{
			NewOfferSet();
		}
		// Stored ids with no matching store item are dropped, so OffersList ends with 0, 1 or 2
		// entries.
		List<AirplaneStoreItem> storeItems = new List<AirplaneStoreItem>(App.Store.GetItems<AirplaneStoreItem>());
		AirplaneStoreItem item = storeItems.Find((AirplaneStoreItem x) => x.Item.UniqueId == _Offer1);
		_offersList.Clear();
		if (item != null)
		{
			_offersList.Add(item);
			item.IsOffer = true;
		}
		item = storeItems.Find((AirplaneStoreItem x) => x.Item.UniqueId == _Offer2);
		if (item != null)
		{
			item.IsOffer = true;
			_offersList.Add(item);
		}
	}

	private void Awake()
	{
		_offersList = new List<AirplaneStoreItem>();
		_possibleOffersList = new List<AirplaneStoreItem>();
	}

	private void Start()
	{
		CheckUpdateOffers();
	}

	private void OnApplicationPause(bool paused)
	{
		if (!paused)
		{
			CheckUpdateOffers();
		}
	}

	private void NewOfferSet()
	{
		// The coin balance at creation is the baseline for the price window, and it is saved so
		// later sessions use the same baseline.
		_coinsAtStart = App.User.SoftCurrency;
		_timeAtStart = System.DateTime.UtcNow;
		_Offer1 = string.Empty;
		_Offer2 = string.Empty;
		PlayerPrefs.SetInt(OfferStartCoins, _coinsAtStart);
		PlayerPrefs.SetString(OfferStartTime, _timeAtStart.ToString("o"));
		_possibleOffersList.Clear();
		CreateOffers();
		// The chosen ids are saved only after CreateOffers, so the same pair is reloaded until six
		// hours pass.
		PlayerPrefs.SetString(Offer1, _Offer1);
		PlayerPrefs.SetString(Offer2, _Offer2);
	}

	private void CreateOffers()
	{
		RegionData top = App.User.Regions.Top;
		for (int i = 0; i < top.Levels.Count; i++)
		{
			// Only levels with zero or one star supply candidates.
			if (top.Levels[i].NumberOfStars > 1)
			{
				continue;
			}
			MissionData mission = top.Levels[i];
			for (int j = 0; j < mission.MissionAirplanes.Length; j++)
			{
				// A plane already taken as a candidate from an earlier level is not added twice.
				if (_possibleOffersList.Find((AirplaneStoreItem x) => x.Item.UniqueId == mission.MissionAirplanes[j].UniqueId) != null)
				{
					continue;
				}
				AirplaneStoreItem airplaneStoreItem = new List<AirplaneStoreItem>(App.Store.GetItems<AirplaneStoreItem>()).Find((AirplaneStoreItem x) => x.Item.UniqueId == mission.MissionAirplanes[j].UniqueId);
				// Skips planes missing from the store and planes the player already owns.
				if (airplaneStoreItem == null || App.User.Inventory[(AirplaneData)airplaneStoreItem.Item].Amount > 0)
				{
					continue;
				}
				// Discounted price; e.g. cost 10000 with discount 0.2 gives 8000.
				int price = (int)(airplaneStoreItem.SoftCurrencyCost * (1f - airplaneStoreItem.SoftCurrencyDiscount));
				// For example, baseline 5000 and price 8000 give 3000, which is kept when it lies
				// between _minOfferDelta and _maxOfferDelta inclusive.
				if (price - _coinsAtStart >= _minOfferDelta && price - _coinsAtStart <= _maxOfferDelta)
				{
					_possibleOffersList.Add(airplaneStoreItem);
				}
			}
		}
		if (_possibleOffersList.Count < 1)
		{
			return;
		}
		// Drawing from an index list and removing the first pick keeps the second offer distinct.
		List<int> indices = new List<int>();
		for (int k = 0; k < _possibleOffersList.Count; k++)
		{
			indices.Add(k);
		}
		// Random.Range with int arguments excludes its maximum, so this yields 0 to Count-1.
		int index = indices[UnityEngine.Random.Range(0, indices.Count)];
		_Offer1 = _possibleOffersList[index].Item.UniqueId;
		indices.Remove(index);
		// With a single candidate, _Offer2 stays empty.
		if (_possibleOffersList.Count >= 2)
		{
			int index2 = indices[UnityEngine.Random.Range(0, indices.Count)];
			_Offer2 = _possibleOffersList[index2].Item.UniqueId;
		}
	}
}
