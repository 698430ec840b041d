/*
 * The settings screen. On enable it syncs the audio and music toggles with App's flags, shows the
 * version and registers the back handler. While audio is off, the music toggle is disabled and
 * shows off. Switching between arcade and simulation control updates four indicator objects and
 * saves the choice. Back and restore-purchases presses are forwarded to public Action fields.
 */
using System;
using BRIBEVEL;
using BRIBEVEL.Core;
using UnityEngine;

public class OptionsScreen : UIScreen
{
	public Action EventBackPressed;

	public Action EventRestorePurchasesPressed;

	[SerializeField]
	private UIToggle _audioToggle;

	[SerializeField]
	private UIToggle _musicToggle;

	[SerializeField]
	private UISprite _musicDisabledSprite;

	[SerializeField]
	private UILabel _version;

	[SerializeField]
	private GameObject _controlArcadeOn;

	[SerializeField]
	private GameObject _controlArcadeOff;

	[SerializeField]
	private GameObject _controlSimulationOn;

	[SerializeField]
	private GameObject _controlSimulationOff;

	[SerializeField]
	private UILabel _googlePlayLabel;

	[SerializeField]
	private GameObject _googlePlayLogged;

	[SerializeField]
	private GameObject _gameCenterButton;

	[SerializeField]
	private UILabel _gameCenterLabel;

	[SerializeField]
	private GameObject _gameCenterLogged;

	private TopBarController _topBar;

	private void Awake()
	{
		_topBar = UnityEngine.Object.FindObjectOfType<TopBarController>();
		// The control indicators are set once here from the saved setting; afterwards only
		// SetControlArcade and SetControlSimulation change them.
		SetControlType(App.User.ControlTypeArcade);
		_gameCenterButton.SetActive(value: false);
	}

	private void OnEnable()
	{
		_audioToggle.value = App.AudioEnabled;
		_musicToggle.value = App.MusicEnabled;
		UpdateMusicToggle();
		// The version label is filled only when the App singleton is valid.
		if (Singleton<App>.IsValid)
		{
			_version.text = "V" + BuildInfo.AppVersion + "(" + BuildInfo.BuildNumber + ")";
		}
		// Paired with the removal in OnDisable.
		_topBar.RegisterBack(BackPressed);
		UpdateUI();
	}

	private void OnDisable()
	{
		_topBar.UnregisterBack(BackPressed);
	}

	private void UpdateUI()
	{
	}

	public void SocialButtonPress()
	{
		UpdateUI();
	}

	private void SetControlType(bool arcade)
	{
		// Each mode has an on and an off object; arcade true shows ArcadeOn and SimulationOff.
		_controlArcadeOn.SetActive(arcade);
		_controlArcadeOff.SetActive(!arcade);
		_controlSimulationOn.SetActive(!arcade);
		_controlSimulationOff.SetActive(arcade);
	}

	public void SetControlArcade()
	{
		SetControlType(arcade: true);
		App.User.ControlTypeArcade = true;
		App.SaveGame();
	}

	public void SetControlSimulation()
	{
		SetControlType(arcade: false);
		App.User.ControlTypeArcade = false;
		App.SaveGame();
	}

	private void UpdateMusicToggle()
	{
		_musicToggle.enabled = App.AudioEnabled;
		// Shows music as off while audio is off, without changing the stored MusicEnabled value.
		_musicToggle.value = App.MusicEnabled && App.AudioEnabled;
		_musicDisabledSprite.gameObject.SetActive(!App.AudioEnabled);
	}

	public void BackPressed()
	{
		// Public delegate fields stay null until a listener assigns one, hence the check.
		if (EventBackPressed != null)
		{
			EventBackPressed();
		}
	}

	public void RestorePurchasesPressed()
	{
		if (EventRestorePurchasesPressed != null)
		{
			EventRestorePurchasesPressed();
		}
	}

	public void AudioPressed()
	{
		// UIToggle.current is the toggle that raised this callback. App is updated first so
		// UpdateMusicToggle reads the new value.
		App.AudioEnabled = UIToggle.current.value;
		UpdateMusicToggle();
	}

	public void MusicPressed()
	{
		App.MusicEnabled = UIToggle.current.value;
	}
}
