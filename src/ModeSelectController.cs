/*
 * Runs the mode choice screen. It shows pilot and balloon stats, sends the player to the mission
 * list or to free flight, and handles the top bar's back and coin buttons while enabled. Start
 * skips straight to the missions screen when App.InitialRegion is set.
 */
using UnityEngine;

public class ModeSelectController : UIScreen
{
	public static readonly string ModeFirstTime = "ModeFirstTime";

    [SerializeField]
    private MissionData _freeflightMission;

	[SerializeField]
	private UILabel _pilotLicence;
	[SerializeField]
	private UILabel _collectedBallons;

    [SerializeField]
    private GameObject _lockedGroup;
    [SerializeField]
    private UILabel _starsNeededlabel;

	private TopBarController _topbar;

	private void Awake()
	{
		_topbar = FindObjectOfType<TopBarController>();
		TipSystemManager.Enabled = true;
	}

	private void OnEnable()
	{
		// Awake has already found _topbar, and OnDisable removes these handlers, so they are
		// attached only while the screen is enabled.
		_topbar.RegisterBack (TopBarBackPressed);
		_topbar.EventMoreCoinsPressed += MoreCoinsPressed;
        // The bracket tag colors the value and [-] ends the color.
        _pilotLicence.text = "Pilot Licence: [dca500]" + App.User.Regions.Top.Title + "[-]";
		_collectedBallons.text = "Collected balloons: [dca500]" + App.User.TotalLoons + "[-]";
	}

	private void OnDisable()
	{
		_topbar.UnregisterBack (TopBarBackPressed);
		_topbar.EventMoreCoinsPressed -= MoreCoinsPressed;
	}

	private void Start()
	{

		GetComponentInParent<ScreenController>().ShowScreen<ModeSelectController>();
        TipSystemManager.ShowTip("StartRegion", 0.2f);

        if (App.InitialRegion != null)
        {
            OnMissionsSelected();
        }
        _lockedGroup.SetActive(!_freeflightMission.Region.IsUnlocked);
        _starsNeededlabel.text = _freeflightMission.Region.StarsNeeded.ToString();
        MusicContainer.PlayMusic();
    }

    public void OnMissionsSelected()
    {
		GetComponentInParent<ScreenController>().ShowScreen<MissionSelectController>();

		// Records under the ModeFirstTime key that the player has opened the mission list.
		PlayerPrefs.SetInt(ModeFirstTime, 1);
        TipSystemManager.Hide("StartRegion", 0f);
    }

    public void OnFreeflightSelected()
    {
        // Does nothing while the free-flight region is locked; Start shows the lock group in that
        // case.
        if (_freeflightMission.Region.IsUnlocked)
        {
            App.User.Regions.Selected = _freeflightMission.Region;
            App.User.Regions.SelectedLevel = _freeflightMission;
            App.GotoAirplaneSelect();
        }
    }

	private void TopBarBackPressed()
	{
		// While this screen is visible, back goes home; otherwise the screen controller steps
		// back.
		if (gameObject.activeInHierarchy) {
			App.GotoHome ();
		} else {
			GetComponentInParent<ScreenController> ().Back ();
		}
	}

	private void MoreCoinsPressed()
	{
		var screen = GetComponentInParent<ScreenController> ().GetScreen<StoreBoxScreen> ();
		// Opens the store on its coin section only if the store is not already showing.
		if (!screen.IsActive ()) {
			GetComponentInParent<ScreenController> ().ShowScreen<StoreBoxScreen> ();
			screen.ShowCoins ();
		}
	}
}
