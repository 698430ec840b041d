/*
 * Drives the hangar screen where the player picks an airplane for the selected mission. Start
 * orders the mission's or the inventory's airplanes into a horizontal list of buttons, spawns a 3D
 * preview of one, and sets the action button. Choosing a list button calls SpawnAirplane, which
 * either instantiates the hangar model at once or requests its bundle and waits for
 * InstantiatePlane. SetupBuyButton decides which action button shows, and purchases, product-list
 * updates and plane packs re-run it through RefreshItems. LateUpdate ping-pongs the list's scroll
 * bar until the player presses a button, and many methods return at once unless the SDK
 * singleton's isPause flag is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AirplaneSelectUIController : UIScreen
{
	/// <summary>
	/// PlayerPrefs key for the auto-scroll flag: it is read with default 1, which means scroll, and
	/// is set to 0 by DisableAutoScroll.
	/// </summary>
	public static readonly string StartAutoScrollSaveKey = "StartAutoScrollSaveKey";
	/// <summary>
	/// Remote-config payload read in Start, where Enabled picks whether IAP or non-IAP required
	/// airplanes go to the front; Default, with Enabled true, is the value Start passes to
	/// RemoteConfigWrapper.
	/// </summary>
	protected class Config
	{
		public bool Enabled = true;

		public static readonly Config Default = new Config();
	}

	[SerializeField]
	private HangarCamera _hangarCamera;

	[SerializeField]
	private Transform _spawnPoint;

	[SerializeField]
	private BuyButton _buyButton;

	[SerializeField]
	private GameObject _equipButton;

	[SerializeField]
	private GameObject _equippedButton;

	[SerializeField]
	private GameObject _specificMissionsButton;

	[SerializeField]
	private GameObject _lotteryPrizeButton;

	[SerializeField]
	private GameObject _infoWindow;

	[SerializeField]
	private UIProgressBar _maxSpeedBar;

	[SerializeField]
	private UIProgressBar _handlingBar;

	[SerializeField]
	private UIProgressBar _weightBar;

	[SerializeField]
	private UILabel _seatsLabel;

	[SerializeField]
	private GameObject _listItem;

	[SerializeField]
	private UIScrollView _listAnchor;

	[SerializeField]
	private GameObject _requiredLabel;

	[SerializeField]
	private ParticleSystem _buyParticle;

	[SerializeField]
	private AirplaneDownloadStatus _airplaneDownloadStatus;

	/// <summary>
	/// Airplane shown in the hangar and targeted by the buy and equip actions; only SpawnAirplane
	/// sets it.
	/// </summary>
	private AirplaneData _selected;

	/// <summary>
	/// Current hangar model, destroyed on each SpawnAirplane before a new one is made.
	/// </summary>
	private GameObject _instance;

	private TopBarController _topbar;

	private ScreenController _screenController;

	private MissionData _mission;

	/// <summary>
	/// First mission airplane, whose list button is set up as recommended; stays null when the
	/// mission lists none.
	/// </summary>
	private AirplaneData _recommended;

	private bool _autoScroll;

	/// <summary>
	/// Runs from 0 to 1 while the bar moves from _autoScrollInitial to _autoScrollTarget, and the
	/// two ends swap each time it reaches 1.
	/// </summary>
	private float _autoScrollTime;

	private float _autoScrollTarget;

	private float _autoScrollInitial;

	/// <summary>
	/// Subscriptions made here are undone in OnDestroy; the bundle handler is added and removed
	/// separately by SpawnAirplane and InstantiatePlane.
	/// </summary>
	private void Awake()
	{
		_topbar = FindObjectOfType<TopBarController>();
		_topbar.RegisterBack(TopBarBackPressed);
		_topbar.EventMoreCoinsPressed += MoreCoinsPressed;
		_screenController = FindObjectOfType<ScreenController>();
		_buyButton.EventButtonPressed += BuyAirplane;
        App.Store.ProductListReceived += OnProductListReceived;
	}

	private void Start()
	{
		_screenController.ShowScreen<AirplaneSelectUIController>();
		float pos = 0f;
		_mission = (MissionData)App.User.Regions.Selected.SelectedLevel;
		if (_mission.MissionAirplanes.Count() > 0)
		{
			_recommended = _mission.MissionAirplanes[0];
		}
		// Required missions list only their own airplanes; otherwise every inventory airplane is
		// listed.
		List<AirplaneData> airplanes = _mission.AirplanesRequired ? new List<AirplaneData>(_mission.MissionAirplanes) : new List<AirplaneData>(App.User.Inventory.GetItemsData<AirplaneData>());
		bool iapPlanesFirst = RemoteConfigWrapper.GetIapPlanesFirstConfig(Config.Default).Enabled;
		// Each mission airplane is moved to the front, or added if absent, so they end up first in
		// reverse order; Remove(null) just returns false when Find has no match.
		foreach (AirplaneData airplane in _mission.MissionAirplanes)
		{
			airplanes.Remove(airplanes.Find((AirplaneData x) => x.UniqueId == airplane.UniqueId));
			airplanes.Insert(0, airplane);
		}
		// Example: required [A, B, C] with only B an IAP and iapPlanesFirst true gives [C, B, A]
		// after the loop above, then [B, C, A] here.
		if (_mission.AirplanesRequired)
		{
			if (iapPlanesFirst)
			{
				foreach (AirplaneData airplane in _mission.MissionAirplanes)
				{
					if (airplane.IsIAP)
					{
						airplanes.Remove(airplanes.Find((AirplaneData x) => x.UniqueId == airplane.UniqueId));
						airplanes.Insert(0, airplane);
					}
				}
			}
			else
			{
				foreach (AirplaneData airplane in _mission.MissionAirplanes)
				{
					if (!airplane.IsIAP)
					{
						airplanes.Remove(airplanes.Find((AirplaneData x) => x.UniqueId == airplane.UniqueId));
						airplanes.Insert(0, airplane);
					}
				}
			}
		}
		// The currently equipped airplane goes before everything else, so it is always the first
		// item when it is in the list.
		AirplaneData airplaneData = airplanes.Find((AirplaneData x) => x.UniqueId == App.User.SelectedAirplane.UniqueId);
		if (airplaneData)
		{
			airplanes.Remove(airplaneData);
			airplanes.Insert(0, airplaneData);
		}
		BuildHorizontalList(airplanes, ref pos);
		// The list starts at its left end.
		_listAnchor.ResetPosition();
		if (_listAnchor.shouldMoveHorizontally)
		{
			_listAnchor.horizontalScrollBar.value = 0f;
		}
		_requiredLabel.SetActive(_mission.AirplanesRequired);
		// Preview the first mission airplane the player owns; if none is owned, index 0, which is
		// the equipped airplane when it was found.
		int spawnIndex = 0;
		foreach (AirplaneData missionAirplane in _mission.MissionAirplanes)
		{
			if (App.User.Inventory[missionAirplane].Amount > 0)
			{
				spawnIndex = airplanes.IndexOf(missionAirplane);
				break;
			}
		}
		SpawnAirplane(airplanes[spawnIndex]);
		// Buying a plane pack in the store refreshes the list and the action button; this is
		// unsubscribed in OnDestroy.
		_screenController.GetScreen<StoreBoxScreen>().EventBoughtPlanePack += RefreshItems;
		MusicContainer.PlayMusic();
		StartAutoScroll();
	}

    void OnDestroy()
    {
        App.Store.ProductListReceived -= OnProductListReceived;
        App.Bundles.EventFinishedRequest -= InstantiatePlane;
        _topbar.UnregisterBack(TopBarBackPressed);
        _topbar.EventMoreCoinsPressed -= MoreCoinsPressed;
        _screenController.GetScreen<StoreBoxScreen>().EventBoughtPlanePack -= RefreshItems;
    }

	/// <summary>
	/// Ignored while the info or coins popup is open; an open store is closed first, and only
	/// otherwise does the screen leave for mode select, passing no region when the selected one is
	/// hidden.
	/// </summary>
	private void TopBarBackPressed()
	{
		if (!_screenController.GetScreen<InfoPopupScreen>().IsActive() && !_screenController.GetScreen<CoinsPopUp>().IsActive())
		{
			if (_screenController.GetScreen<StoreBoxScreen>().IsActive())
			{
				_screenController.Back();
			}
			else if (App.User.Regions.Selected.Hidden)
			{
				App.GotoModeSelect(null);
			}
			else
			{
				App.GotoModeSelect(App.User.Regions.Selected);
			}
		}
	}

	/// <summary>
	/// Opens the store on its coins page; a press while the store is already open does nothing.
	/// </summary>
	private void MoreCoinsPressed()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        StoreBoxScreen screen = _screenController.GetScreen<StoreBoxScreen>();
		if (!screen.IsActive())
		{
			_screenController.ShowScreen<StoreBoxScreen>();
			screen.ShowCoins();
		}
	}

    /// <summary>
    /// New product data can change prices, so the list buttons and the action button are refreshed.
    /// </summary>
    private void OnProductListReceived ()
    {
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        RefreshItems ();
    }

	private void SpawnAirplane(AirplaneData airplane)
	{
		UnityEngine.Object.Destroy(_instance);
		_selected = airplane;
		_airplaneDownloadStatus.SelectedAirplane = null;
		HighlightSelected();
		SetupBuyButton(airplane);
		// Removed before any re-add so the handler is never registered twice, and a pending
		// download for a previously chosen plane no longer spawns anything.
		App.Bundles.EventFinishedRequest -= InstantiatePlane;
		// A ready plane is shown at once, and its stats and camera limits come from the spawned
		// HangarAirplane.
		if (airplane.IsReady)
		{
			_instance = UnityEngine.Object.Instantiate(airplane.AirplaneHangar, _spawnPoint.position, _spawnPoint.rotation);
			HangarAirplane hangarAirplane = _instance.GetComponent<HangarAirplane>();
			_hangarCamera.DistanceMax = hangarAirplane.CameraDistanceMax;
			_hangarCamera.DistanceMin = hangarAirplane.CameraDistanceMin;
			_maxSpeedBar.value = hangarAirplane.MaxSpeed;
			_handlingBar.value = hangarAirplane.Handling;
			_weightBar.value = hangarAirplane.Weight;
			_seatsLabel.text = airplane.PassengersCapacity.ToString();
			_infoWindow.SetActive(true);
		}
		else
		{
			// Not ready: hide the stats, request the bundle, show download progress for this plane
			// and wait for InstantiatePlane.
			_infoWindow.SetActive(false);
			airplane.Request();
            _airplaneDownloadStatus.SelectedAirplane = airplane;
			App.Bundles.EventFinishedRequest += InstantiatePlane;
		}
	}

    /// <summary>
    /// Equal names match; otherwise it returns false when trimming only one name makes it equal to
    /// the other raw name, such as "planeIap" against "plane", and else compares both trimmed
    /// names.
    /// </summary>
    bool DoBundleNamesMatch(string bundle1, string bundle2)
    {
        //Check if the bundles match without their modifiers
        if (bundle1 == bundle2)
        {
            return true;
        }

        string b1 = TrimString(bundle1);
        string b2 = TrimString(bundle2);
        
        if (b1 == bundle2 || b2 == bundle1)
        {
            return false;
        }
        if (TrimString(bundle1) == TrimString(bundle2))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Removes every occurrence, not only a trailing one, so "airplaneFighterStealthIap_1" becomes
    /// "airplaneFighterStealth".
    /// </summary>
    string TrimString(string s)
    {
        // We need to remove "_1" aswell, because sometimes the plane Bundle uses that:
        // "airplaneFighterStealthIap_1" and "airplaneFighterStealthIap"
        s = s.Replace("Iap", string.Empty);
        s = s.Replace("_1", string.Empty);
        return s;
    }

	/// <summary>
	/// Called for every finished bundle request while subscribed; it ignores bundles for other
	/// planes and keeps waiting while the selected plane is not ready, and otherwise spawns it and
	/// unsubscribes.
	/// </summary>
	private void InstantiatePlane(string bundleName)
	{
		if (!DoBundleNamesMatch(bundleName, _selected.name))
		{
			Debug.Log($"[BundleTest] Bundle names did not match: {bundleName} and {_selected.name}");
			return;
		}

		if (!_selected.IsReady)
		{
			Debug.Log($"[BundleTest] Bundle received is not ready");
			return;
		}

		Debug.Log($"[BundleTest] Instantiating bundle: {bundleName}");
		// SpawnAirplane hid every action button while the plane was not ready, so they are set
		// again now.
		SetupBuyButton(_selected);
		App.Bundles.EventFinishedRequest -= InstantiatePlane;
		_instance = UnityEngine.Object.Instantiate(_selected.AirplaneHangar, _spawnPoint.position, _spawnPoint.rotation);
		HangarAirplane hangarAirplane = _instance.GetComponent<HangarAirplane>();
		_hangarCamera.DistanceMax = hangarAirplane.CameraDistanceMax;
		_hangarCamera.DistanceMin = hangarAirplane.CameraDistanceMin;
		_maxSpeedBar.value = hangarAirplane.MaxSpeed;
		_handlingBar.value = hangarAirplane.Handling;
		_weightBar.value = hangarAirplane.Weight;
		_seatsLabel.text = _selected.PassengersCapacity.ToString();
		_infoWindow.SetActive(true);
	}

	/// <summary>
	/// Shows at most one action button, checked in this order: not downloaded shows none, then
	/// restricted, owned shows equip, lottery-only, and otherwise buy.
	/// </summary>
	private void SetupBuyButton(AirplaneData airplane)
	{
		// specificMissionOnly means the airplane is limited to specific missions and this mission
		// does not require a list; typeNotSupported means the airplane type is not supported by
		// the mission.
		bool specificMissionOnly = !_mission.AirplanesRequired && airplane.SpecificMissionOnly;
		// Example: a glider on a mission with SupportsGlider false is unsupported; the sea and
		// amphibious flags work the same way for water and amphibious planes.
		bool typeNotSupported = !(_mission.SupportsGlider || !airplane.IsGlider) || !(_mission.SupportsSeaAirplanes || !airplane.IsWater) || (!_mission.SupportsAmphibiusAirplanes && airplane.IsAmphibius);
		if (!airplane.IsReady)
		{
			_specificMissionsButton.SetActive(value: false);
			_equippedButton.SetActive(value: false);
			_equipButton.SetActive(value: false);
			_buyButton.gameObject.SetActive(value: false);
			_lotteryPrizeButton.SetActive(value: false);
		}
		else if (specificMissionOnly || typeNotSupported)
		{
			_specificMissionsButton.SetActive(value: true);
			_equippedButton.SetActive(value: false);
			_equipButton.SetActive(value: false);
			_buyButton.gameObject.SetActive(value: false);
			_lotteryPrizeButton.SetActive(value: false);
			// Mission-only planes keep the button's current label; only a type mismatch rewrites
			// it.
			if (!typeNotSupported)
			{
				return;
			}
			// Names the first region whose mission at index 4 accepts one of this plane's types;
			// if no region does, the label stays unchanged.
			foreach (RegionData current in App.User.Regions)
			{
				MissionData missionData = current[4] as MissionData;
				if ((!airplane.IsGlider || !missionData.SupportsGlider) && ((!airplane.IsWater || !missionData.SupportsSeaAirplanes) && (!airplane.IsAmphibius || !missionData.SupportsAmphibiusAirplanes)))
				{
					continue;
				}
				UILabel label = _specificMissionsButton.GetComponentInChildren<UILabel>();
				if (label == null)
				{
					break;
				}
				label.text = string.Format(Localization.Get("AirplaneSelectUnlocksOn"), current.Title);
				break;
			}
		}
		else if (App.User.Inventory[airplane].Amount > 0)
		{
			_specificMissionsButton.SetActive(value: false);
			_equippedButton.SetActive(value: false);
			_equipButton.SetActive(value: true);
			_buyButton.gameObject.SetActive(value: false);
			_lotteryPrizeButton.SetActive(value: false);
		}
		else if (airplane.LotteryReward && !airplane.CanBuyWithSoftCurrency)
		{
			_specificMissionsButton.SetActive(value: false);
			_equippedButton.SetActive(value: false);
			_equipButton.SetActive(value: false);
			_buyButton.gameObject.SetActive(value: false);
			_lotteryPrizeButton.SetActive(value: true);
		}
		else
		{
			_specificMissionsButton.SetActive(value: false);
			_equippedButton.SetActive(value: false);
			_equipButton.SetActive(value: false);
			_buyButton.gameObject.SetActive(value: true);
			StoreItem storeItem = airplane.StoreItem;
			// The buy button is given the store item to display.
			_buyButton.Setup(storeItem);
			_lotteryPrizeButton.SetActive(value: false);
		}
	}

	public void EquipAirplane()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        EquipAndPlay(_selected);
	}

	public void BuyAirplane()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        App.Store.Buy(_selected.StoreItem, delegate (Store.BuyResult result)
		{
			// Unity's overloaded comparison treats a destroyed screen as null, which matters
			// because the store callback can arrive after this screen is gone.
			if (this != null)
			{
				switch (result)
				{
				case Store.BuyResult.Succeeded:
					_buyParticle.Play();
					RefreshItems();
					break;
				case Store.BuyResult.FailedNotEnoughCurrency:
				{
					CoinsPopUp screen = _screenController.GetScreen<CoinsPopUp>();
					screen.Show();
					// Added on each failed purchase; DeclinedCoinsOffer removes it again when the
					// popup is cancelled.
					screen.EventCancelled += DeclinedCoinsOffer;
					RefreshItems();
					break;
				}
				// These failures only refresh the buttons; any result not listed here does
				// nothing.
				case Store.BuyResult.FailedCantBuyApply:
				case Store.BuyResult.FailedIap:
					RefreshItems();
					break;
				}
			}
		});
	}

	private void DeclinedCoinsOffer()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        _screenController.GetScreen<CoinsPopUp>().EventCancelled -= DeclinedCoinsOffer;
		// Invoke finds the method by name, so renaming NoCoinstTip silently stops the tip.
		Invoke("NoCoinstTip", 0.3f);
	}

	private void NoCoinsRegisters()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
		screen.EventButtonPressed -= MoreCoinsPressed;
		screen.EventCancelPressed -= NoCoinsRegisters;
		Invoke("NoCoinstTip", 0.3f);
	}

	private void NoCoinstTip()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        // The counter is saved across sessions, so the tip shows at most twice: counts 0 and 1
        // show it and move it to 1 and 2, and from 2 on it stays hidden.
        int tipCount = PlayerPrefs.GetInt("NoCoinsTipCount", 0);
		if (tipCount < 2)
		{
			PlayerPrefs.SetInt("NoCoinsTipCount", tipCount + 1);
			PlayerPrefs.Save();
			InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
			screen.Setup(Localization.Get("PopupTitleInfo"), Localization.Get("PopupEarnCoins"), InfoPopupScreen.PopupButtonGotIt);
			screen.Show();
		}
	}

	private void OnAirplaneSelected(AirplaneData airplane)
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        SpawnAirplane(airplane);
	}

	/// <summary>
	/// Any press on a list button stops auto-scroll now and may turn it off for later visits.
	/// </summary>
	private void OnPress()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        StopAutoScroll();
		DisableAutoScroll();
	}

	private void LateUpdate()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        if (_autoScroll)
		{
			_listAnchor.horizontalScrollBar.value = Mathf.Lerp(_autoScrollInitial, _autoScrollTarget, _autoScrollTime);
			// With this step one sweep takes 100 units of accumulated DeltaTime; at the end the
			// endpoints swap, so the bar moves 0 to 1, then 1 to 0, and so on.
			_autoScrollTime += GameTime.DeltaTime * 0.01f;
			if (_autoScrollTime >= 1f)
			{
				_autoScrollTime = 0f;
				float autoScrollInitial = _autoScrollInitial;
				_autoScrollInitial = _autoScrollTarget;
				_autoScrollTarget = autoScrollInitial;
			}
		}
	}

	public void StartAutoScroll()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        // Runs only while the saved flag is 1, which is also the value when it is unset, and the
        // list is wider than its view; the first sweep goes left to right.
        if (PlayerPrefs.GetInt(StartAutoScrollSaveKey, 1) == 1 && _listAnchor.shouldMoveHorizontally)
		{
			_autoScrollTime = 0f;
			_autoScrollInitial = 0f;
			_autoScrollTarget = 1f;
			_autoScroll = true;
		}
	}

	public void StopAutoScroll()
	{
		_autoScroll = false;
	}

	public void DisableAutoScroll()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        // The opt-out is saved only once Regions.Top.Number is above 0; before that a press stops
        // scrolling for this visit, but it starts again the next time.
        if (PlayerPrefs.GetInt(StartAutoScrollSaveKey, 1) == 1 && App.User.Regions.Top.Number > 0)
		{
			PlayerPrefs.SetInt(StartAutoScrollSaveKey, 0);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// pos carries the x offset of the next button, and water airplanes are skipped whenever
	/// App.SavedObjectives is set.
	/// </summary>
	private void BuildHorizontalList(IEnumerable<AirplaneData> items, ref float pos)
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        foreach (AirplaneData item in items)
		{
			if (App.SavedObjectives != null && item.IsWater)
			{
				continue;
			}
			AirplaneButton button = InstantiateListItem(ref pos, _listItem, _listAnchor.transform).GetComponent<AirplaneButton>();
			if (item == _recommended)
			{
				button.Setup(item, true);
			}
			else
			{
				button.Setup(item, false);
			}
			button.EventAirplaneSelected += OnAirplaneSelected;
			// Assigned rather than added, so each button has exactly one press handler.
			button.EventPress = OnPress;
		}
	}

	/// <summary>
	/// Places the copy at x = pos under parent and advances pos by its collider width; widths of
	/// 200 give offsets 0, 200 and 400.
	/// </summary>
	private GameObject InstantiateListItem(ref float pos, GameObject item, Transform parent)
	{
		GameObject instance = UnityEngine.Object.Instantiate(item);
		instance.SetActive(value: true);
		instance.transform.parent = parent;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = Vector3.one;
		// Scale was just set to one, so the width equals the BoxCollider2D size.x.
		float width = instance.GetComponent<BoxCollider2D>().size.x * instance.transform.localScale.x;
		instance.transform.localPosition += new Vector3(pos, 0f, 0f);
		pos += width;
		return instance;
	}

	private void RefreshItems()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        // Each list button reloads its own state, and then the action button is worked out again
        // for the selected plane.
        foreach (AirplaneButton airplaneButton in _listAnchor.GetComponentsInChildren<AirplaneButton>())
		{
			airplaneButton.Refresh();
		}
		SetupBuyButton(_selected);
	}

	private void HighlightSelected()
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        // Each button compares itself with _selected to set its highlight.
        foreach (AirplaneButton airplaneButton in _listAnchor.GetComponentsInChildren<AirplaneButton>())
		{
			airplaneButton.SetSelected(_selected);
		}
	}

	public void EquipAndPlay(AirplaneData airplane)
	{
        if (SingleData<UnityCallSDK>.Instance.isPause == false)
        {
            return;
        }
        
        // The selection is saved before the level loads, so it is still there on the next visit.
        MusicContainer.StopMusic();
		App.User.SelectedAirplane = airplane;
		App.SaveGame(null);
		App.PlayLevel(App.User.Regions.SelectedLevel);
	}
}
