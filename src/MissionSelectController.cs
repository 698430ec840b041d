/*
 * Runs the mission-select screen. `Awake` unlocks regions, builds a horizontal list of one button
 * per visible region plus an optional coming-soon item, and schedules auto-scrolling and the
 * app-rate step by method name. When centering finishes, `ScrollFinished` shows tutorial tips and
 * a one-time unlock effect. `OnEnable` grants a daily lottery ticket and registers top-bar
 * handlers, which `OnDisable` removes. Starter-pack, roulette and offer popups wait while the
 * lottery screen is open by subscribing to its close event. Most entry points return at once
 * unless the `UnityCallSDK` singleton's `isPause` flag is set.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using BRIBEVEL;

public class MissionSelectController : UIScreen {
	
	#region MEMBERS	
	
	/// <summary>
	/// Prefab cloned once per non-hidden region.
	/// </summary>
	[SerializeField] GameObject _listItem;
	/// <summary>
	/// Optional prefab added after all regions; it adds one scroll step and gets no map entry.
	/// </summary>
	[SerializeField] GameObject _ComingSoonlistItem;
	/// <summary>
	/// Parent of all list items; its `UICenterOnChild` drives the centering used by every scroll
	/// method.
	/// </summary>
	[SerializeField] UIScrollView _listAnchor;
	
	private TopBarController topBar;
	private bool started = false;
    /// <summary>
    /// Set to 1 by `AutoShowStarterPack` so the starter pack pops up automatically only once per
    /// device.
    /// </summary>
    public static readonly string StarterPackDisplayedSaveKey = "StarterPackDisplayed";
    public static readonly string RouletteDisplayedSaveKey1 = "Roulette1Displayed";
    public static readonly string RouletteDisplayedSaveKey2 = "Roulette2Displayed";
	
	#endregion
	
	#region MONODEVELOP FUNCTIONS
	
	/// <summary>
	/// `CheckRegionUnlocked` runs before `BuildList`, so regions unlocked here are already unlocked
	/// when their buttons are set up. `Invoke` calls methods by their string name, so renaming
	/// `ShowAppRate` or `AutoScroll` breaks these calls silently.
	/// </summary>
	void Awake () {
		topBar = FindObjectOfType<TopBarController>();
		
		CheckRegionUnlocked();
		
		TipSystemManager.Enabled = true;
		Invoke("ShowAppRate",1f);
		
		BuildList();

        // Subscribed before the `AutoScroll` call runs 0.1 s later, so the centering that call
        // starts reports back to `ScrollFinished`.
        _listAnchor.GetComponent<UICenterOnChild>().onFinished += ScrollFinished;		
		Invoke("AutoScroll", 0.1f);

        App.SavedObjectives = null;
    }

    private void Start()
    {
        var screenController = this.GetComponentInParent<ScreenController>();
        screenController.ShowScreen<MissionSelectController>();

        MusicContainer.PlayMusic();

        // Re-enables the scroll view that `BuildList` disabled while items were being placed.
        _listAnchor.enabled = true;

        CloudSaveUI.PopupScreenController = screenController;
        CloudSaveUI.CheckCloudProgress();

        // A positive x would put the list's left end right of the origin, so the view is pulled
        // back to zero.
        if(_listAnchor.transform.position.x > 0)
        {
            _listAnchor.transform.position = Vector3.zero;
        }
    }

    #endregion
	
	#region EVENTS
    public void OnFreeflightSelected(MissionData freeflightMission)
    {
        var region = freeflightMission.Region;
        // Free flight opens only if the region is unlocked and the player's total stars reach that
        // region's free-flight requirement; otherwise nothing happens.
        if (region.IsUnlocked && App.User.TotalStars() >= freeflightMission.Region.FreeFlight.StarsNeeded)
        {
            App.User.Regions.Selected = region;
            App.User.Regions.SelectedLevel = freeflightMission;

            App.GotoAirplaneSelect();
        }
    }
    #endregion

	#region PUBLIC METHODS
    /// <summary>
    /// Maps each region to its instantiated button. It is filled by `BuildHorizontalList` and read
    /// by `ScrollToRegion` and `ScrollFinished`; hidden regions have no entry.
    /// </summary>
    private Dictionary<RegionData, Transform> regions;
	private void BuildList() {
        regions = new Dictionary<RegionData, Transform>();
		_listAnchor.enabled = false;
		float pos = 0;
		BuildHorizontalList (App.User.Regions, ref pos);
		// One step per listed region plus the coming-soon item. Example: 5 visible regions and a
		// coming-soon prefab give 6 steps.
		_listAnchor.horizontalScrollBar.numberOfSteps = regions.Count + (_ComingSoonlistItem != null? 1 : 0);

        if (_listAnchor.transform.position.x > 0)
        {
            _listAnchor.transform.position = Vector3.zero;
        }
    }	

	/// <summary>
	/// Returns false when the region has no button, such as a hidden region. In instant mode it
	/// first shifts the panel by the button's negated local x times its scale, for example
	/// (-1200,0,0) for a button at x 1200 with scale 1. It then centers on the button so the spring
	/// lands on it.
	/// </summary>
	private bool ScrollToRegion(RegionData region,bool instant = false)
	{
        Transform regionTransform;
        if(!regions.TryGetValue(region, out regionTransform))
        {
            return false;
        }

        if (instant)
        {
            Vector3 position = regionTransform.localPosition;
            position.x = -position.x * regionTransform.localScale.x;
            position.y = position.z = 0;
            _listAnchor.MoveRelative(position);

            _listAnchor.GetComponent<UICenterOnChild>().CenterOn(regionTransform);
        }
        else
        {
            _listAnchor.GetComponent<UICenterOnChild>().CenterOn(regionTransform);
        }

        return true;
	}

	private void ScrollFinished(){
		RegionData region = App.User.Regions.Top;
		// Reads the PlayerPrefs key "regionUnlocked" plus the region number, for example
		// "regionUnlocked2". The value is still 0 until the unlock effect has been shown for that
		// region.
		bool showUnlockFeedback = PlayerPrefs.GetInt ("regionUnlocked" + region.Number, 0) == 0;

		if(App.User.Regions.Top.Number == 0){
			TipSystemManager.ShowTip("StartMission",0.2f);
			if(App.User.Regions.Top.Levels.GetCompletedCount() >= 3){
				TipSystemManager.ShowTip("FirstSpecialMission",0.2f);				
			}
		}
		
		// Completing region 1's level 1 marks the land-mission tip done, so the check below no
		// longer shows it.
		if(App.User.Regions[1][1].IsCompleted){
			ITutorialTip landMissionTip = TipSystemManager.GetTip ("LandMission");
			landMissionTip.TipDone ();
		}

		if(App.User.Regions.Top.Number == 1 && !TipSystemManager.IsTipDone("LandMission")){
			ScrollActive(false);
			// The delay is 2.5 s when the unlock effect also plays, and 0.2 s otherwise. Scrolling
			// stays disabled through `ScrollActive(false)`.
			TipSystemManager.ShowTip("LandMission",showUnlockFeedback?2.5f:0.2f);
		}

		// The key is set before the effect plays, so each region above 0 shows its unlock effect
		// at most once.
		if (region.Number > 0 && region.IsUnlocked && showUnlockFeedback) {
			PlayerPrefs.SetInt ("regionUnlocked" + region.Number, 1);
            Transform regionTransform;
            if(regions.TryGetValue(region, out regionTransform))
            {
                regionTransform.GetComponent<MissionButtonsListItem>().ShowUnlockFeedback();
            }
		}
    }

    public void Next()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        ScrollRegion(true);
    }

    public void Previous()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        ScrollRegion(false);
    }

    /// <summary>
    /// Moves one button forward or back from the currently centered one and does not wrap at either
    /// end. If the centered object is not a `MissionButtonsListItem`, the search runs off the end
    /// and nothing moves.
    /// </summary>
    private void ScrollRegion(bool next)
    {
        if (scrollDisabled)
        {
            return;
        }

        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        UICenterOnChild CenterOnChild = this._listAnchor.GetComponent<UICenterOnChild>();
        MissionButtonsListItem[] allregions = _listAnchor.GetComponentsInChildren<MissionButtonsListItem>();

        int index = 0;
        for (; index < allregions.Length; ++index)
        {
            if (allregions[index].gameObject == CenterOnChild.centeredObject)
            {
                break;
            }
        }

        if (index >= allregions.Length)
        {
            return;
        }


        if (next)
        {
            if (index < allregions.Length - 1)
            {
                CenterOnChild.CenterOn(allregions[index + 1].transform);
            }
        }
        else
        {
            if (index > 0)
            {
                CenterOnChild.CenterOn(allregions[index - 1].transform);
            }
        }
    }

    /// <summary>
    /// `scrollDisabled` blocks the Next/Previous buttons, and disabling the scroll view stops
    /// dragging.
    /// </summary>
    private void ScrollActive(bool active)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        scrollDisabled = !active;
        _listAnchor.enabled = active;
    }

    /// <summary>
    /// A region with a required level unlocks only when that level is completed, whatever the
    /// stars. Other regions unlock on stars alone: 12 total stars unlock every locked region
    /// needing 12 or fewer. The game is saved only if at least one region was unlocked.
    /// </summary>
    private void CheckRegionUnlocked(){
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        int stars = App.User.TotalStars();

        bool granted = false;
		var regions = App.User.Regions;
        foreach(var region in regions)
        {
            if(region.LevelRequiredToUnlock != null)
            {
                if (!region.IsUnlocked && region.LevelRequiredToUnlock.IsCompleted)
                {
					region.Unlock ();
                    granted = true;
                }
            }
            else if(stars >= region.StarsNeeded && !region.IsUnlocked)
            {
                region.Unlock();
                granted = true;
            }
        }

        if(granted)
        {
            App.SaveGame();
        }
    }

    /// <summary>
    /// Undoes each registration made at the end of `OnEnable`.
    /// </summary>
    private void OnDisable(){
		if(topBar != null){
			topBar.UnregisterBack(TopBarBackPressed);
			topBar.EventMoreCoinsPressed -= MoreCoinsPressed;
            topBar.UnregisterLottery(ShowLottery);
            topBar.UnregisterSpecialPack(ShowStarterPackScreen);
		}
    }

    private void AutoScroll()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        // Prefers `App.InitialRegion`, but falls back to the top region when that region has no
        // button in the list.
        if (App.InitialRegion != null)
        {
            if(!ScrollToRegion(App.InitialRegion, true))
            {
                ScrollToRegion(App.User.Regions.Top, true);
            }
        }
        else
        {
            ScrollToRegion(App.User.Regions.Top, true);
        }
    }

    private void TopBarBackPressed(){
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

		// Back is ignored while the info popup, briefing or lottery screen is open. It returns
		// home only when this screen's object is active.
		ScreenController sc = this.GetComponentInParent<ScreenController>();
		if(sc.GetScreen<InfoPopupScreen>().IsActive())
			return;
		
		MissionBriefingController mbc = sc.GetScreen<MissionBriefingController>();
		if(mbc!=null && mbc.IsActive()){
			return;
		}

        LotteryScreen lotteryScreen = sc.GetScreen<LotteryScreen>();
        if (lotteryScreen != null && lotteryScreen.IsActive())
            return;

        if (this.gameObject.activeInHierarchy)
        {
            App.GotoHome();
        }
    }

    private void MoreCoinsPressed()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        StoreBoxScreen store = GetComponentInParent<ScreenController>().GetScreen<StoreBoxScreen>();
        // The store opens on its coins section only when it is not already showing.
        if (!store.IsActive())
        {
            GetComponentInParent<ScreenController>().ShowScreen<StoreBoxScreen>();
            store.ShowCoins();
        }
    }

    private void OnEnable(){
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        // The daily ticket is granted only when `AppDateTime` is validated. The next reward time
        // is 24 hours after now, not after the old time. Example: opening the screen 2 hours past
        // the reward time adds one ticket and pushes the next reward time 24 hours ahead of the
        // current time.
        if(BRIBEVEL.AppDateTime.Validated){
            DateTime now = BRIBEVEL.AppDateTime.UtcNow;
            DateTime lotteryDate = App.User.LotteryRewardDate;
            if(now >= lotteryDate){
                App.User.LotteryTickets ++;
                lotteryDate = now.AddDays(1);
                App.User.LotteryRewardDate = lotteryDate;
                App.SaveGame ();
            }
        }

		// `topBar` is already set here, because Unity runs `Awake` before `OnEnable` on the same
		// object.
		topBar.RegisterBack(TopBarBackPressed);
		topBar.EventMoreCoinsPressed += MoreCoinsPressed;
        topBar.RegisterLottery(ShowLottery);
        topBar.RegisterSpecialPack(ShowStarterPackScreen, CanShowStarterPackScreen());
    }
	#endregion
	
	#region PRIVATE METHODS
	
    /// <summary>
    /// Places buttons left to right, advancing `pos` through `InstantiateListItem`.
    /// `Dictionary.Add` throws if the same region appears twice.
    /// </summary>
    private void BuildHorizontalList(User.RegionList items,ref float pos)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        foreach (var region in items)
        {
            if (region.Hidden)
            {
                continue;
            }
            
            GameObject item = InstantiateListItem(ref pos,_listItem,_listAnchor.transform);
			MissionButtonsListItem mbi = item.GetComponent<MissionButtonsListItem> ();
			mbi.Setup (region);
        	mbi.EventFreeFlightSelected += OnFreeflightSelected;

            regions.Add(region, item.transform);

			// The tutorial tip objects are reparented onto the region 0 and region 1 buttons so
			// they move with the list. The special-mission tip is offset to (269,-230) within its
			// button.
			if(region.Number == 0){
				GameObject go = ((ObjectEnablerTip)TipSystemManager.GetTip ("StartMission")).TipObject;
				go.transform.parent = item.transform;
				go.transform.localPosition = Vector3.zero;

				GameObject go2 = ((ObjectEnablerTip)TipSystemManager.GetTip ("FirstSpecialMission")).TipObject;
				go2.transform.parent = item.transform;
				go2.transform.localPosition = new Vector3(269,-230,0);
			}else if(region.Number == 1){
			 	GameObject go = ((ObjectEnablerTip)TipSystemManager.GetTip("LandMission")).TipObject;
				go.transform.parent = item.transform;
				go.transform.localPosition = Vector3.zero;
			}
        }

        if (_ComingSoonlistItem != null)
        {
            InstantiateListItem(ref pos, _ComingSoonlistItem, _listAnchor.transform);
        }
    }
    
	/// <summary>
	/// Puts the clone at x = `pos` under `parent`, then advances `pos` by the clone's
	/// `BoxCollider2D` width. Scale is reset to one first, so the width equals the collider width:
	/// with 800-wide items, buttons land at 0, 800 and 1600.
	/// </summary>
	private GameObject InstantiateListItem(ref float pos,GameObject item, Transform parent){
		GameObject go = Instantiate(item);
		go.SetActive(true);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        float width = go.GetComponent<BoxCollider2D>().size.x * go.transform.localScale.x;
		go.transform.localPosition += new Vector3(pos,0,0);
        pos += width;
		return go;
	}
    
    private void ShowAppRate()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        // Combines region and level into one number. Example: region 2, level 3 gives 23.
        int topLevel = App.User.Regions.Top.Number * 10 + App.User.Regions.Top.Levels.Top.Number;
        var screenController = this.GetComponentInParent<ScreenController>();
        if (screenController.GetScreen<LotteryScreen>().IsActive())
        {
            return;
        }

        // Passed to `AskForReview`; it compares the combined level and total stars against the
        // remote app-rater thresholds.
        Func<bool> alternativeToShow = () =>
        {
            AppRaterConfig config = RemoteConfigWrapper.GetAppRaterConfig<AppRaterConfig>(AppRaterConfig.Default);
            Debug.Log("--> Req: lvl: " + topLevel+" / "+ config.MinimumLevel + "; star: " + App.User.TotalStars()+" / "+ config.MinimumStars);
            return
            topLevel >= config.MinimumLevel &&
            App.User.TotalStars() >= config.MinimumStars;
        };


        AppRatingPopup appRaterPopup = new AppRatingPopup(screenController.GetScreen<InfoPopupScreen>());
        if (!BRIBEVEL.Modules.AppRater.AskForReview(appRaterPopup, alternativeToShow))
        {
            // Evaluation stops at the first popup that reports true, so the later popups' counters
            // do not advance on that call.
            if (AutoShowStarterPack() || AutoShowRoulette() || AutoShowOneTimeOffer())
                return;

            // When ads are off, this call only turns them on, so the interstitial can show on a
            // later pass.
            if (App.ShowAds)
                App.Ads.ShowInterstitial("MissionSelect");
            else
                App.ShowAds = true;
        }        
    }

    /// <summary>
    /// Counts calls in PlayerPrefs once the top region is above 0. Example: with `RouletteCount` 3,
    /// calls one to three store 1 to 3, and call four stores 4, which is more than 3. That call
    /// resets the count and shows the roulette, so it appears on every fourth call.
    /// </summary>
    public bool AutoShowRoulette()
    {
        if (!GetComponentInParent<ScreenController>().GetScreen<DiscountStoreScreen>().PlanesAvailable())
            return false;

        if (App.User.Regions.Top.Number > 0)
        {
            int timesShown = PlayerPrefs.GetInt("RouletteCount", 0) + 1;
            PlayerPrefs.SetInt("RouletteCount", timesShown);
            if (timesShown > App.RouletteManager.RouletteCount)
            {
                PlayerPrefs.SetInt("RouletteCount", 0);
                Invoke("ShowRouletteScreen", 0);
                return true;
            }
        }

        return false;
    }

    public bool AutoShowOneTimeOffer()
    {
        if (App.User.Regions.Top.Number > 0)
        {
            int timesShown = PlayerPrefs.GetInt("OneTimeOfferCount", 0) + 1;
            PlayerPrefs.SetInt("OneTimeOfferCount", timesShown);
            // Same counting as the roulette, but an available offer is also required. Without one,
            // the counter keeps rising until an offer appears.
            if (timesShown > App.OneTimeOfferManager.OneTimeOfferCount && GetComponentInParent<ScreenController>().GetScreen<OneTimeOfferScreen>().FindOffer())
            {
                PlayerPrefs.SetInt("OneTimeOfferCount", 0);
                Invoke("ShowOntTimeOfferScreen", 0);
                return true;
            }
        }

        return false;
    }

    private bool AutoShowStarterPack()
    {
        // Fires once ever, once the player has passed region 0, and opens the pack 1.5 s later.
        if (App.User.Regions.Top.Number > 0 && PlayerPrefs.GetInt(StarterPackDisplayedSaveKey, 0) != 1)
        {
            PlayerPrefs.SetInt(StarterPackDisplayedSaveKey, 1);
            Invoke("ShowStarterPackScreen", 1.5f);
            return true;
        }

        return false;
    }

    private void ShowOntTimeOfferScreen()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        LotteryScreen lotteryScreen = GetComponentInParent<ScreenController>().GetScreen<LotteryScreen>();
        // While the lottery is open, this method subscribes itself to the lottery's close event
        // and retries when that fires. On the retry it unsubscribes so it runs only once.
        if (lotteryScreen.IsActive())
        {
            lotteryScreen.EventLotteryClosed += ShowOntTimeOfferScreen;
        }
        else
        {
            if (GetComponentInParent<ScreenController>().GetScreen<OneTimeOfferScreen>().FindOffer())
                GetComponentInParent<ScreenController>().ShowScreen<OneTimeOfferScreen>();
            lotteryScreen.EventLotteryClosed -= ShowOntTimeOfferScreen;
        }
    }

    private void ShowRouletteScreen()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        LotteryScreen lotteryScreen = GetComponentInParent<ScreenController>().GetScreen<LotteryScreen>();
        if (lotteryScreen.IsActive())
        {
            lotteryScreen.EventLotteryClosed += ShowRouletteScreen;
        }
        else
        {
            if (GetComponentInParent<ScreenController>().GetScreen<DiscountStoreScreen>().PlanesAvailable())
                GetComponentInParent<ScreenController>().GetScreen<RouletteScreen>().Show();
            lotteryScreen.EventLotteryClosed -= ShowRouletteScreen;
        }
    }

    private void ShowStarterPackScreen()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        LotteryScreen lotteryScreen = GetComponentInParent<ScreenController>().GetScreen<LotteryScreen>();
        if (lotteryScreen.IsActive())
        {
            lotteryScreen.EventLotteryClosed += ShowStarterPackScreen;
        }
        else
        {
            if (CanShowStarterPackScreen())
            {
                StarterPackScreen starterPackScreen = findStarterPackScreen();
                starterPackScreen.Show();
                // Removing the handler before adding it keeps exactly one `SpecialPackBought`
                // subscription, however many times the pack is shown. Here the lottery-close
                // unsubscription happens only when the pack can be shown.
                starterPackScreen.EventBoughtPack -= SpecialPackBought;
                starterPackScreen.EventBoughtPack += SpecialPackBought;
                lotteryScreen.EventLotteryClosed -= ShowStarterPackScreen;
            }
        }
    }

    private void ShowLottery()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        this.GetComponentInParent<ScreenController>().GetScreen<LotteryScreen>().Show();
    }

    /// <summary>
    /// Set by `ScrollActive` and checked by `ScrollRegion`.
    /// </summary>
    private bool scrollDisabled = false;
    private void SpecialPackBought()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }

        topBar.RegisterBoughtStarterPack();
    }

    StarterPackScreen _starterPackScreen;
    bool CanShowStarterPackScreen()
    {
        StarterPackScreen starterPackScreen = findStarterPackScreen();
        return (starterPackScreen != null && starterPackScreen.CanShow);
    }

    /// <summary>
    /// Looks up the starter-pack screen on first use and reuses the cached result afterwards.
    /// </summary>
    StarterPackScreen findStarterPackScreen()
    {
        if (_starterPackScreen == null)
        {
            _starterPackScreen = GetComponentInParent<ScreenController>().GetScreen<StarterPackScreen>();
        }

        return _starterPackScreen;
    }

    private class AppRaterConfig
    {
        public static readonly AppRaterConfig Default = new AppRaterConfig();

        public int MinimumLevel = 0;
        /// <summary>
        /// When this default is the config used, any level qualifies and at least 6 total stars are
        /// needed.
        /// </summary>
        public int MinimumStars = 6;
    }

	#endregion
}
