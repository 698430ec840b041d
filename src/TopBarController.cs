/*
 * Drives the top bar. It fills the stars, coins, level, XP, rank, badge and lottery ticket labels
 * from App.User, and refreshes them on the user's currency, XP and ticket events. Buttons raise
 * public Action events; screens attach handlers through Register and Unregister pairs that count
 * callers, and the back and lottery buttons are shown or hidden from those counts. The left side
 * shows the special pack button or the free coins button. UpdateLeftButtonsVisibility chooses
 * between them from the current screen's flags, the pack's availability and the flag given to
 * RegisterSpecialPack. OnDestroy removes the subscriptions made in Awake and Start.
 */
using UnityEngine;

public class TopBarController : MonoBehaviour
{
	[SerializeField]
	private GameObject _back;

	[Header("Player Progression")]
	[SerializeField]
	private GameObject _xpLevel;
	[SerializeField]
	private UILabel _levelLabel;
	[SerializeField]
	private UIProgressBar _xpBar;
	[SerializeField]
	private UITexture _levelBadge;
	[SerializeField]
	private UILabel _levelRank;

	[Space]
	[SerializeField]
	private UILabel _starsLabel;

	[Header("Currency")]
	[SerializeField]
	private UILabel _coinsLabel;
	[SerializeField]
	private GameObject _coinsParent;

	[Header("Left Buttons")]
    [SerializeField]
    private WidgetFreeCoins freeCoinsButton;
    [SerializeField]
	private WidgetSpecialPack specialPackButton;
	
	[Header("Right Buttons")]
	[SerializeField]
	private GameObject _lotteryButton;
	[SerializeField]
	private GameObject _lotteryNotifier;
	[SerializeField]
	private UILabel _lotteryNotifierLabel;

	public System.Action EventSpecialPackPressed;
	public System.Action EventBackPressed;
	public System.Action EventMoreCoinsPressed;
    public System.Action EventLotteryButtonPressed;

    /// <summary>
    /// Counts of handlers currently registered for each button, kept so a shared button hides only
    /// when its last user unregisters.
    /// </summary>
    int backRegisters;
	int specialPackRegisters;
	int lotteryRegisters;

    bool canShowLeftButtons;
    bool showSpecialPack;
    /// <summary>
    /// Set by the latest RegisterSpecialPack call; true until one happens.
    /// </summary>
    private bool _canShowStarterPackScreen = true;

    ScreenController screenController;

    private void Awake()
    {
        // Fills the labels at once instead of waiting for the first user event. This needs
        // App.User and the serialized labels to be there already.
        UpdateValues();
        App.User.EventSoftCurrencyChanged += SoftCurrencyChanged;
        App.User.EventXPChanged += XpChanged;
        App.User.EventLotteryTickesChanged += LotteryTicketsChanged;
	}

    private void Start()
    {
        canShowLeftButtons = true;
        showSpecialPack = false;

        specialPackButton.onExpired += UpdateLeftButtonsVisibility;

        // If no ScreenController is found, the flags set above stay as they are and are used every
        // time visibility is worked out again.
        screenController = FindObjectOfType<ScreenController>();
        if (screenController != null)
        {
            screenController.OnScreenChanged += OnScreenChanged;
        }
    }

    void OnScreenChanged(UIScreen currentScreen)
    {
        canShowLeftButtons = currentScreen.ShowTopBarLeftButtons;
        showSpecialPack = currentScreen.ShowSpecialPack;
        UpdateLeftButtonsVisibility();
    }

    private void Update()
    {
        if (specialPackButton.CanDisplayStarterPack && specialPackButton.gameObject.activeInHierarchy)
        {
            specialPackButton.UpdateTimeLabel();
        }
    }

    private void OnDestroy()
    {
        specialPackButton.onExpired -= UpdateLeftButtonsVisibility;

        if (screenController != null)
        {
            screenController.OnScreenChanged -= OnScreenChanged;
        }

        // App.User can already be gone during teardown, which is why it is checked here and not in
        // Awake.
        if (App.User != null)
        {
            App.User.EventSoftCurrencyChanged -= SoftCurrencyChanged;
            App.User.EventXPChanged -= XpChanged;
            App.User.EventLotteryTickesChanged -= LotteryTicketsChanged;
        }

    }

	void SoftCurrencyChanged(int total, int added)
	{
		UpdateValues();
	}

	void XpChanged(int total, int added)
	{
		UpdateValues();
	}

	void LotteryTicketsChanged(int total)
	{
		UpdateValues();
	}

	void UpdateValues()
	{
		_starsLabel.text = App.User.TotalStars().ToString();

        Debug.Log($"{App.User.SoftCurrency:N0}" + App.User.SoftCurrency);
        // N0 groups thousands by the current culture; for example, 12345 becomes "12,345" under an
        // English culture.
        _coinsLabel.text = string.Format("{0:N0}", App.User.SoftCurrency);

        _levelLabel.text = Localization.Get("LevelUpPopUpLevelLabel") + " " + App.User.Level.ToString();
		_xpBar.value = App.User.XpProgress();
		_levelRank.text = App.User.Rank;
		_levelBadge.mainTexture = App.User.SmallBadge;

		if(App.User.LotteryTickets > 0)
		{
			// Shows at most 9; for example, 14 tickets shows "9". Inside this branch the count is
			// always above 0, so the lower bound never applies.
			int shownTickets = Mathf.Clamp(App.User.LotteryTickets, 0, 9);
			_lotteryNotifierLabel.text = shownTickets.ToString();
			_lotteryNotifier.SetActive(true);
		}
		else
		{
			_lotteryNotifier.SetActive(false);
		}
	}
	
	public void ShowCoins(bool show)
	{
		_coinsParent.SetActive(show);
    }
	
	public void BackPressed()
	{
		// A null check is needed because the event is null while no handler is attached.
		if(EventBackPressed != null)
			EventBackPressed();
	}

	public void MoreCoinsPressed()
	{
		if(EventMoreCoinsPressed != null)
			EventMoreCoinsPressed();
	}

	public void SpecialPackPressed()
	{
		if(EventSpecialPackPressed != null)
			EventSpecialPackPressed();
	}

	public void LotteryButtonPressed()
	{
		if(EventLotteryButtonPressed != null)
			EventLotteryButtonPressed();
	}

	public void RegisterLottery(System.Action method)
	{
		lotteryRegisters ++;
		EventLotteryButtonPressed += method;
		// Once one of these holds, the PlayerPrefs flag is set, so later registrations show the
		// button even with zero tickets. When none holds, the button is left as it was.
		if(App.User.LotteryTickets > 0 || PlayerPrefs.GetInt("gotAtleastOneTicket") == 1 || App.HasAskedForRating)
		{
			PlayerPrefs.SetInt("gotAtleastOneTicket", 1);
			_lotteryButton.SetActive(true);
		}
	}

	public void UnregisterLottery(System.Action method)
	{
		// Extra unregister calls are ignored, so the count never goes below zero.
		if(lotteryRegisters > 0)
		{
			lotteryRegisters --;
			EventLotteryButtonPressed -= method;

			if(lotteryRegisters == 0)
				_lotteryButton.SetActive(false);
		}
	}

	public bool IsBackRegistered()
	{
		return backRegisters > 0;
	}

	public void RegisterBack(System.Action method)
	{
		backRegisters ++;

		EventBackPressed += method;
		_back.SetActive(true);
	}

	public void UnregisterBack(System.Action method)
	{
		// The back button is hidden only when the count comes back to exactly zero.
		backRegisters --;
		EventBackPressed -= method;
		if(backRegisters == 0)
		{
			_back.SetActive(false);
		}
	}

    public void RegisterSpecialPack(System.Action method, bool canShowStarterPackScreen)
    {
		specialPackRegisters ++;

		EventSpecialPackPressed += method;

        // The latest caller's flag replaces any earlier one.
        _canShowStarterPackScreen = canShowStarterPackScreen;
        UpdateLeftButtonsVisibility();
	}

	public void UnregisterSpecialPack(System.Action method)
	{
		if(specialPackRegisters > 0)
		{
			specialPackRegisters --;
			EventSpecialPackPressed -= method;
			// The count only decides when visibility is worked out again; it is not itself one of
			// the conditions in UpdateLeftButtonsVisibility.
			if(specialPackRegisters == 0)
			{
                UpdateLeftButtonsVisibility();
			}
		}
    }

	public void RegisterBoughtStarterPack()
	{		
		// Saves the purchase flag at once, then works out visibility again for the left buttons.
		PlayerPrefs.SetInt(NotificationsWrapper.SpecialPackBoughtSaveKey, 1);
		PlayerPrefs.Save();

        UpdateLeftButtonsVisibility();
    }
    
    void UpdateLeftButtonsVisibility()
    {
        // The special pack is chosen only when the registered flag, the pack's own availability
        // and the current screen's ShowSpecialPack are all true.
        bool starterPackScreenShowing = _canShowStarterPackScreen && specialPackButton.CanDisplayStarterPack && showSpecialPack;


        // When canShowLeftButtons is true, exactly one of the two buttons is visible; when it is
        // false, neither is.
        specialPackButton.Visible = starterPackScreenShowing && canShowLeftButtons;
		freeCoinsButton.Visible = !starterPackScreenShowing && canShowLeftButtons;
    }
}
