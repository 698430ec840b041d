/*
 * Pause menu that shows the player's coin total, marks the chosen control scheme with paired
 * on/off objects, and passes button presses on to subscribers of its Action fields. Awake reads
 * App.User and subscribes to currency changes, and OnDestroy undoes the subscription. Picking a
 * control scheme updates the indicators, stores the choice on App.User and saves the game. Most
 * button handlers raise their event only when it has a subscriber and
 * SingleData<UnityCallSDK>.Instance.isPause is true.
 */
using UnityEngine;
using System;

public class PauseScreen : UIScreen
{
    [SerializeField]
    private UILabel _coinsLabel;
    [SerializeField]
    private GameObject _controlArcadeOn;
    [SerializeField]
    private GameObject _controlArcadeOff;
    [SerializeField]
    private GameObject _controlSimulationOn;
    [SerializeField]
    private GameObject _controlSimulationOff;
    [SerializeField]
    private GameObject _calibrateFeedback;
    [SerializeField]
    private GameObject _freeflightGroup;
    [SerializeField]
    private GameObject _missionsGroup;

    public Action EventCalibrate;
    public Action EventExitMission;
    public Action EventRestartMission;
    public Action EventTogglePause;
    public Action EventSetControlArcade;
    public Action EventSetControlSimulation;

    /// <summary>
    /// Sets which button group is visible before the base Show runs: true shows the free-flight
    /// group and hides the missions group, and false does the reverse.
    /// </summary>
    public void Show(bool freeflight)
    {
        _freeflightGroup.SetActive(freeflight);
        _missionsGroup.SetActive(!freeflight);

        Show();
    }

    private void Awake()
    {
        UpdateValues();

        SetControlType(App.User.ControlTypeArcade);

        App.User.EventSoftCurrencyChanged += SoftCurrencyChanged;
    }

    private void OnDestroy()
    {
        if( App.User != null )
        {
            App.User.EventSoftCurrencyChanged -= SoftCurrencyChanged;
        }
    }

    private void OnEnable()
    {
        _calibrateFeedback.SetActive(false);
    }

    private void SoftCurrencyChanged( int total, int added )
    {
        UpdateValues();
    }

    private void UpdateValues()
    {
        // N0 adds group separators and drops decimals according to the current culture, so 12345
        // becomes 12,345 in an English culture.
        _coinsLabel.text = string.Format( "{0:N0}", App.User.SoftCurrency );
    }

    private void SetControlType( bool arcade )
    {
        _controlArcadeOn.SetActive( arcade );
        _controlArcadeOff.SetActive( !arcade );
        _controlSimulationOn.SetActive( !arcade );
        _controlSimulationOff.SetActive( arcade );    
    }

    [ContextMenu("Arcade Control")]
    public void SetControlArcade()
    {
        SetControlType(true);

        if(EventSetControlArcade != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            EventSetControlArcade();
        }

        App.User.ControlTypeArcade = true;
        App.SaveGame();
    }

    [ContextMenu("Simulation Control")]
    public void SetControlSimulation()
    {
        SetControlType(false);

        if(EventSetControlSimulation != null)
        {
            EventSetControlSimulation();
        }

        App.User.ControlTypeArcade = false;
        App.SaveGame();
    }

    public void Calibrate()
    {
        _calibrateFeedback.SetActive(false);
        // Turning the object off first means it gets enabled again, which restarts its feedback
        // even if an earlier press is still showing.
        _calibrateFeedback.SetActive(true);

        if(EventCalibrate != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            EventCalibrate();
        }
    }

    public void ExitMission()
    {
        if(EventExitMission != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            EventExitMission();
        }
    }

    public void RestartMission()
    {
        if(EventRestartMission != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            EventRestartMission();
        }
    }

    public void TogglePause()
    {
        if(EventTogglePause != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            EventTogglePause();
        }
    }

}
