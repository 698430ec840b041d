/*
 * Shows flight readings, mission objectives, the radar and short feedback animations on an NGUI
 * screen, and passes HUD button presses to outside listeners through public Action fields. Outside
 * code pushes data in through the Set, Show and Update methods. Setup must run before UpdateRadar
 * draws anything and before the distance labels have format strings, because it builds the
 * MissionRadar and loads the localized templates. Each frame, Update eases the rudder back to
 * centre after a drag ends and fades instruments by the altitude last passed to SetHudInfo. Many
 * button and display methods act only while SingleData<UnityCallSDK>.Instance.isPause is true. The
 * brake and landing-gear toggles keep their own on/off flags, and those flags decide the value
 * sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HudScreen : UIScreen {
    //--------------------------------------------------------------------------
    // INSPECTOR VARIABLES
    //--------------------------------------------------------------------------

    [SerializeField] private UILabel _speed;
    [SerializeField] private UILabel _altitude;
    [SerializeField] private UILabel _rateofClimb;
    [SerializeField] private UILabel _currentObjective;
    [SerializeField] private UITweener _radioSpeaker;
    [SerializeField] private UILabel _objectiveTime;
    [SerializeField] private UILabel _targetDistance;

    [SerializeField] private UIProgressBar _throttleBar;
    [SerializeField] private UIProgressBar _rudderBar;
    /// <summary>
    /// Used in Update as the Lerp fraction per second. At 0.1 and 60 fps each frame closes about
    /// 0.17% of the gap to centre (0.1 × 1/60).
    /// </summary>
    [SerializeField] private float _rudderResetFactor = 0.1f;

    [SerializeField] private UIButton _dropButton;
    [SerializeField] private GameObject _landingGearGroup;
    [SerializeField] private UILabel _timeScaleLabel;

    [SerializeField] private HudInstrumentNeedle _airSpeedKnotsNeedle;
    [SerializeField] private HudInstrumentNeedle _altitudeFeedsNeedle;

    [SerializeField] private RadarUIController _radarUIController;
    [SerializeField] private AltitudeUIController _altitudeUIController;
    [SerializeField] private RelativeAltitudeUIController _relativeAltitudeUIController;
    /// <summary>
    /// Played forward when the altitude rises above _altitudeToHideInstruments, and backward once
    /// it drops more than 10 below that value.
    /// </summary>
    [SerializeField] private UITweener[] _fadeAfterAltitude;
    [SerializeField] private float _altitudeToHideInstruments;

    [SerializeField] private UITweener _checkpointFeedback;
    [SerializeField] private UITweener _tryAgainFeedback;
    [SerializeField] private UITweener _missionCompletedFeedback;
    [SerializeField] private UILabel _missionCompletedPrizeLabel;
    [SerializeField] private UILabel _missionCompletedXpLabel;

    [SerializeField] private UITweener _passengerFluxFeedback;
    [SerializeField] private UILabel _passengerFluxLabel;
    [SerializeField] private UILabel _passengerFluxBoardLabel;

    [SerializeField] private UISprite _targetFocus;
    [SerializeField] private UIRoot _UIRoot;

    [SerializeField]
    private GameObject _breakAlert;
    [SerializeField]
    private GameObject _landingGearAlert;

    [SerializeField]
    private UISprite _breaksButton;

    [SerializeField]
    private GameObject _breaksGroup;

    [SerializeField]
    private UISprite _landingGeardButton;

    /// <summary>
    /// Only the texture's name is read. It becomes the spriteName of the brake and landing-gear
    /// buttons, so a sprite with the same name must exist in the buttons' atlas.
    /// </summary>
    [SerializeField]
    private Texture _deactivatedButton;
    [SerializeField]
    private Texture _activatedButton;

    [SerializeField]
    private UILabel _passengerCounterLabel;

    [SerializeField]
    private GameObject _cashGained;

    [SerializeField]
    private UILabel _cashGainedLabel;

    [SerializeField]
    private TweenPosition _cashGainedTweenPos;
    
    [SerializeField]
    private TweenAlpha _cashGainedTweenAlpha;

    [SerializeField]
    private GameObject _xpGained;

    [SerializeField]
    private UILabel _xpGainedLabel;

    [SerializeField]
    private TweenPosition _xpGainedTweenPos;

    [SerializeField]
    private TweenAlpha _xpGainedTweenAlpha;

    [SerializeField]
    private GameObject _missionSpot;

    [SerializeField]
    private UILabel _racePositionLabel;

    [SerializeField]
    private UITweener _collectStarFeedback;

    [SerializeField]
    private GameObject _missionProgress;

    [SerializeField]
    private UIProgressBar _progressBar;

    [SerializeField]
    private UILabel _percentageLabel;

    [SerializeField]
    private UILabel _engineFailLabel;

    [SerializeField]
    private GameObject _wingAngle;
    [SerializeField]
    private UISprite _greenLabel;
    [SerializeField]
    private UISprite _yellowLabel;
    [SerializeField]
    private UISprite _redLabel;
    [SerializeField]
    private UISprite _wingNeedle;

    [SerializeField]
    private GameObject _gliderWind;

    [SerializeField]
    private GameObject _gliderFlyAgain;

    [SerializeField]
    private GameObject _raceCountdown;

    [SerializeField]
    private GameObject _powerUpButton;

    /// <summary>
    /// Divided by the current view range to give the world-to-radar scale passed to GetRadarItems.
    /// </summary>
    [SerializeField]
    private float _radarSize = 80f;
    /// <summary>
    /// Divided by the radar scale step (1 to 3) to give the world range. The default 4000 at step 2
    /// gives 2000.
    /// </summary>
    [SerializeField]
    private float _viewDistance = 4000f;

    //----------------------------------------------------------------------
    // PUBLIC
    //--------------------------------------------------------------------------

    public Action<bool> EventToggleEngines;
    /// <summary>
    /// Each raiser checks for null first, so an event with no listener is skipped and nothing else
    /// happens.
    /// </summary>
    public Action<bool> EventToggleBrakes;
    public Action<bool> EventToggleLandingGear;
    public Action<float> EventThrottleChanged;
    public Action<float> EventRudderChanged;
    public Action EventTogglePause;
    public Action EventDropPressed;
    public Action EventToggleTimeScale;

    public Action EventGliderFlyAgainPressed;

    public Action EventPowerUpButtonPressed;

    //------------------
    // PRIVATE
    //------------------
    private bool _resetRudder = false;
    private MissionRadar _missionRadar;
    /// <summary>
    /// Remembers whether the fade tweens were last played forward, so each altitude crossing plays
    /// them only once.
    /// </summary>
    private bool _InstrumentsFaded;
    /// <summary>
    /// Last altitude given to SetHudInfo. Update reads it to decide the instrument fade.
    /// </summary>
    private float _relativeAltitude;
    /// <summary>
    /// Cycles through 1, 2 and 3 in ChangeRadarSize. A higher step narrows the radar range.
    /// </summary>
    private int   _currentRadarViewScale = 1;
    
    private UIRoot _mRoot;
    /// <summary>
    /// Starts true, so the first landing-gear press sends false and shows the deactivated sprite.
    /// _breaking starts false, so the first brake press sends true.
    /// </summary>
    private bool _landing = true;
    /// <summary>
    /// Set in Start to convert screen pixels into UIRoot units for placing the target focus sprite.
    /// </summary>
    private float _ratio;
    private float _width;
    private float _height;
    private bool _breaking = false;
    private Transform _targetFocusTransform;
    private bool _showProgress;

    /// <summary>
    /// Loaded in Setup. SetTargetDistance fills the floored distance into {0} of one of these.
    /// </summary>
    private string _distanceTextClose;
    private string _distanceTextFar;
    private string _distanceTextGood;

    private bool _useRelativeAltitude;
    private float _maxAltitude;
    public void SetMaxRelativeAltitude(float altitude)
    {
        // A positive maximum switches to the relative altitude display. Zero or a negative value
        // shows the absolute display instead.
        _useRelativeAltitude = altitude > 0f;
        _maxAltitude = altitude;
        _altitudeUIController.gameObject.SetActive(!_useRelativeAltitude);
        _relativeAltitudeUIController.gameObject.SetActive(_useRelativeAltitude);
    }

    //----------------------------------------------------------------------------
    void Start() 
    {
        // 0.5 is the bar's centre, which RudderChanged maps to a rudder of 0.
        _rudderBar.value = 0.5f;
        SetDropButtonActive(false);
        _mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        // Example: activeHeight 720 on a 1080-pixel screen gives a ratio of 0.667, so a 1920-pixel
        // width becomes 1280 UI units.
        _ratio = (float)_mRoot.activeHeight / Screen.height;
        _width = Mathf.Ceil(Screen.width * _ratio);
        _height = Mathf.Ceil(Screen.height * _ratio);
        _targetFocusTransform = _targetFocus.transform;
        // Stays hidden until ShowCollectStar runs.
        _collectStarFeedback.gameObject.SetActive(false);
    }

    //----------------------------------------------------------------------------
    public void Setup(List<MissionObjective> objectives, List<VisibleOnRadar> visibleOnRadar, int initialRadarScale)
    {
        // Replaces any earlier radar, so objectives added through AddFreeFlightObjective before
        // this call are dropped.
        _missionRadar = new MissionRadar(objectives, visibleOnRadar);
        _currentRadarViewScale = initialRadarScale;
        _radarUIController.UpdateScaleLabel(_currentRadarViewScale);
        // The needles are optional. Every use of them checks for null.
        if (_airSpeedKnotsNeedle != null)
        {
            _airSpeedKnotsNeedle.Init();
        }
        if (_altitudeFeedsNeedle != null)
        {
            _altitudeFeedsNeedle.Init();
        }
        _distanceTextClose = Localization.Get("HudDistanceTargetClose");
        _distanceTextFar = Localization.Get("HudDistanceTargetFar");
        _distanceTextGood = Localization.Get("HudDistanceTargetGood");
    }

    //----------------------------------------------------------------------------
    public void AddFreeFlightObjective(FreeFlightObjective objective)
    {
        _missionRadar.AddFreeFlightObjective(objective);
    }

    //----------------------------------------------------------------------------
    public void ClearRadarObjectives()
    {
        _missionRadar.ClearObjectives();
    }

    //----------------------------------------------------------------------------
    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so enabling the screen again does not add a second
        // handler.
        _rudderBar.onDragFinished += RudderDragFinished;
    }

    //----------------------------------------------------------------------------
    private void OnDisable()
    {
        _rudderBar.onDragFinished -= RudderDragFinished;
    }

    //----------------------------------------------------------------------------
    public void SetHudInfo(float speed, float altitude, float rateofClimb)
    {
        if (_airSpeedKnotsNeedle != null)
        {
            // The speed needle receives the altitude as its second argument, just as the altitude
            // needle does.
            _airSpeedKnotsNeedle.SetNeedleValue(speed, altitude);
        }
        if (_altitudeFeedsNeedle != null)
        {
            // Altitude is passed in thousands: 3500 becomes 3.5.
            _altitudeFeedsNeedle.SetNeedleValue(altitude/1000f, altitude);
        }
        _relativeAltitude = altitude;
        // Zero-padded to four digits after flooring: 87.9 shows "0087".
        _speed.text = string.Format("{0:0000}", Mathf.FloorToInt(speed));
        if (_useRelativeAltitude) {
            _relativeAltitudeUIController.SetInfo(altitude, _maxAltitude);
        } else {
            // The absolute altitude display is given twice the altitude it receives.
            _altitudeUIController.SetInfo(altitude*2f);
        }

        if (_rateofClimb != null)
        {
            _rateofClimb.text = string.Format("{0:0000}", Mathf.FloorToInt(rateofClimb));
        }
    }

    //----------------------------------------------------------------------------
    public void ShowCheckPoint()
    {
        _checkpointFeedback.ResetToBeginning();
        _checkpointFeedback.PlayForward();
    }

    public void ShowMissionCompleted(int prize, int xp)
    {
        _missionCompletedFeedback.ResetToBeginning();
        _missionCompletedFeedback.PlayForward();
        // N0 adds group separators with no decimals: 12500 shows "12,500" in an English culture.
        _missionCompletedPrizeLabel.text = string.Format("{0:N0}", prize);
        // An XP of zero or below hides the XP line completely.
        if (xp > 0 )
        {
            _missionCompletedXpLabel.text = "+ " + xp + "[2CAAD4]XP[-]";
            _missionCompletedXpLabel.gameObject.SetActive(true);
        } else {
            _missionCompletedXpLabel.gameObject.SetActive(false);
        }
    }

    //----------------------------------------------------------------------------
    public void ShowPassengerFlux(int passenger, bool boarding)
    {
        if (boarding) {
            _passengerFluxBoardLabel.text = Localization.Get("HudPasengersOnBoard");
        } else {
            _passengerFluxBoardLabel.text = Localization.Get("HudPasengersDelivered");
        }
        _passengerFluxFeedback.ResetToBeginning();
        _passengerFluxFeedback.PlayForward();
        _passengerFluxLabel.text = string.Format("{0:N0}", passenger);
    }

    //----------------------------------------------------------------------------
    public void ShowCollectStar() {
        _collectStarFeedback.gameObject.SetActive(true);
        // The callback is removed before it is added, so repeated stars leave exactly one handler.
        // That handler hides the star when the tween ends.
        EventDelegate.Remove(_collectStarFeedback.onFinished, CollectStarTweenFinished);
        _collectStarFeedback.ResetToBeginning();
        _collectStarFeedback.PlayForward();
        EventDelegate.Add(_collectStarFeedback.onFinished, CollectStarTweenFinished);
    }

    //----------------------------------------------------------------------------
    public void CollectStarTweenFinished() {
        _collectStarFeedback.gameObject.SetActive(false);
    }

    public void ShowTryAgain()
    {
        _tryAgainFeedback.ResetToBeginning();
        _tryAgainFeedback.PlayForward();
    }

    //----------------------------------------------------------------------------
    public void SetDropButtonActive(bool active)
    {
        _dropButton.gameObject.SetActive(active);
    }

    //----------------------------------------------------------------------------
    public void SetLandingGearButtonActive(bool active)
    {
        _landingGearGroup.SetActive(active);
    }

    //----------------------------------------------------------------------------
    public void SetCurrentObjectiveDescription(string description, bool radarAlert)
    {
        // The text is measured with free resizing first. Only if it is wider than 580 does the
        // label switch to a fixed width that wraps and grows in height, with its left anchor at
        // 60.
        _currentObjective.overflowMethod = UILabel.Overflow.ResizeFreely;
        _currentObjective.text = description;
        _currentObjective.CalculateBounds();
        if (_currentObjective.width > 580)
        {
            _currentObjective.overflowMethod = UILabel.Overflow.ResizeHeight;
            _currentObjective.width = 580;
            _currentObjective.leftAnchor.absolute = 60;
        }
        _radioSpeaker.ResetToBeginning();
        _radioSpeaker.PlayForward();
        // The radio speaker animation restarts on every new description. The radar alert plays
        // only when asked.
        if (radarAlert)
        {
            _radarUIController.PlayRadarAlert();
        }
    }

    //----------------------------------------------------------------------------
    public void SetTargetDistanceVisible(bool visible)
    {
        // SetActive is called only when the state actually changes.
        if (visible && !_targetDistance.gameObject.activeSelf)
        {
            _targetDistance.gameObject.SetActive(true);
        }

        if (!visible && _targetDistance.gameObject.activeSelf)
        {
            _targetDistance.gameObject.SetActive(false);
        }
    }

    //----------------------------------------------------------------------------
    public void SetTargetDistance(float distance, bool tooClose, bool tooFar)
    {
        // tooClose is checked first, so it wins when both flags are set. Example: 152.7 gives 152
        // in the close template.
        if (tooClose)
        {
            _targetDistance.text = string.Format(_distanceTextClose, Mathf.FloorToInt(distance));
            return;
        }

        if (tooFar)
        {
            _targetDistance.text = string.Format(_distanceTextFar, Mathf.FloorToInt(distance));
            return;
        }

        _targetDistance.text = string.Format(_distanceTextGood, Mathf.FloorToInt(distance));
    }

    //----------------------------------------------------------------------------
    public void SetMissionProgressVisible(bool visible)
    {
        if (visible && !_missionProgress.gameObject.activeSelf)
        {
            _missionProgress.gameObject.SetActive(true);
        }

        if (!visible && _missionProgress.gameObject.activeSelf)
        {
            _missionProgress.gameObject.SetActive(false);
        }
    }

    //----------------------------------------------------------------------------
    public void SetMissionProgress(float progress)
    {
        _progressBar.value = progress;
        // 0.456 shows "46%". Mathf.RoundToInt rounds halves to even, so 0.125 shows "12%".
        _percentageLabel.text = Mathf.RoundToInt(progress * 100).ToString() + "%";
    }

    //----------------------------------------------------------------------------
    public void SetTargetTimeVisible(bool visible)
    {
        _objectiveTime.gameObject.SetActive(visible);
    }

    //----------------------------------------------------------------------------
    public void SetTargetTime(float time)
    {
        TimeSpan t = TimeSpan.FromSeconds(time);
        // Below 11 seconds the hurry template is used. The templates receive the Minutes and
        // Seconds parts: 75.4 gives 1 and 15. Whole hours drop out, so 3661 gives 1 and 1.
        if (time < 11)
        {
            _objectiveTime.text = string.Format(Localization.Get("HudRemaningTimeHurry"), t.Minutes, t.Seconds);
        } else {
            _objectiveTime.text = string.Format(Localization.Get("HudRemaningTime"), t.Minutes, t.Seconds);
        }
    }
    
    //----------------------------------------------------------------------------
    public void SetThrottle(float value)
    {
        _throttleBar.value = value;
    }

    //----------------------------------------------------------------------------
    public void SetThrottleState(bool state)
    {
        _throttleBar.gameObject.SetActive(state);
    }

    //----------------------------------------------------------------------------
    public void EnableThrottle(bool state)
    {
        // Turns off every BoxCollider2D under the bar so it cannot be dragged, and shows the bar
        // at half alpha while locked.
        BoxCollider2D[] throttleColliders = _throttleBar.gameObject.GetComponentsInChildren<BoxCollider2D>();
        foreach (BoxCollider2D collider in throttleColliders) {
            collider.enabled = state;
        }
        _throttleBar.gameObject.GetComponent<UISprite>().alpha = state ? 1f : 0.5f;
    }

    //----------------------------------------------------------------------------
    public void ShowRudder(bool visible)
    {
        _rudderBar.gameObject.SetActive(visible);
    }

    //----------------------------------------------------------------------------
    public void ToggleEngines()
    {
        if (EventToggleEngines != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            // Reads the toggle that raised the current NGUI callback, so this must be called from
            // a UIToggle's change handler.
            EventToggleEngines(UIToggle.current.value);
        }
    }

    //----------------------------------------------------------------------------
    public void ToggleBrakes()
    {
        if (EventToggleBrakes != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            // Sends the opposite of the stored state, then flips the flag and the button sprite.
            // If the event is null or isPause is false, neither changes.
            EventToggleBrakes(!_breaking);
            if (!_breaking)
            {
                _breaksButton.spriteName = _activatedButton.name;
                _breaking = true;
            } else {
                _breaksButton.spriteName = _deactivatedButton.name;
                _breaking = false;
            }
        }
    }

    //----------------------------------------------------------------------------
    public void ToggleLandingGear()
    {
        if (EventToggleLandingGear != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            // Same flip as the brakes. Because _landing starts true, the first press sends false.
            EventToggleLandingGear(!_landing);
            if (!_landing)
            {
                _landingGeardButton.spriteName = _activatedButton.name;
                _landing = true;
            } else {
                _landingGeardButton.spriteName = _deactivatedButton.name;
                _landing = false;
            }
        }
    }

    //----------------------------------------------------------------------------
    public void SetupPowerup(PowerupData powerupData)
    {
        // A null or still locked power-up hides the button.
        if (powerupData != null && powerupData.HasUnlocked)
        {
            _powerUpButton.GetComponent<UITexture>().mainTexture = powerupData.Thumbnail;
            _powerUpButton.SetActive(true);
        } else {
            _powerUpButton.SetActive(false);
        }
     }

    //----------------------------------------------------------------------------
    public void PowerUpButtonPressed()
    {     
        if (EventPowerUpButtonPressed != null)
        {
            EventPowerUpButtonPressed();
        }
     }

    //----------------------------------------------------------------------------
    public void ThrottleChanged()
    {
        if (EventThrottleChanged != null)
        {
            EventThrottleChanged(_throttleBar.value);
        }
    }

    //----------------------------------------------------------------------------
    public void RudderChanged()
    {
        if (EventRudderChanged != null)
        {
            // Maps the bar's 0..1 to a rudder of -1..1: 0.25 gives -0.5.
            EventRudderChanged(_rudderBar.value * 2f - 1f);
        }
    }

    //----------------------------------------------------------------------------
    public void RudderDragStarted()
    {
        _resetRudder = false;
    }

    //----------------------------------------------------------------------------
    public void RudderDragFinished()
    {
        _resetRudder = true;
    }

    //----------------------------------------------------------------------------
    public void TogglePause()
    {
        if (EventTogglePause != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            EventTogglePause();
        }
    }

    //----------------------------------------------------------------------------
    public void ToggleTimeScale()
    {
        if (EventToggleTimeScale != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            EventToggleTimeScale();
            // Read after the event, so the label shows the new time scale, truncated: 2.5 shows
            // "x2".
            _timeScaleLabel.text = "x" + (int)Time.timeScale;
        }
    }

    //----------------------------------------------------------------------------
    public void Drop()
    {
        if (EventDropPressed != null && SingleData<UnityCallSDK>.Instance.isPause)
        {
            EventDropPressed();
        }
    }

    //----------------------------------------------------------------------------
    public void UpdateRadar(Vector2 radarCenter, float headingDegrees)
    {
        if (_missionRadar != null)
        {
            // Range is _viewDistance / step and scale is _radarSize / range. At the defaults and
            // step 2 that gives 2000 and 0.04. Nothing is drawn before Setup has created the
            // radar.
            _radarUIController.UpdateRadar(_missionRadar.GetRadarItems(radarCenter, _viewDistance/_currentRadarViewScale, _radarSize/(_viewDistance/_currentRadarViewScale)), headingDegrees);
        }
    }

    //----------------------------------------------------------------------------
    public void ChangeRadarSize()
    {
        // Pre-increment cycles 1, 2, 3, 1. Any starting step of 3 or more goes back to 1 on the
        // next press.
        if (++_currentRadarViewScale>3) {
            _currentRadarViewScale = 1;
        }
        _radarUIController.UpdateScaleLabel(_currentRadarViewScale);
    }

    //----------------------------------------------------------------------------
    void Update()
    {
        if (_resetRudder)
        {
            // Lerp only approaches 0.5 and never reaches it, so the bar snaps to exact centre once
            // it is within 0.005 and resetting stops.
            _rudderBar.value = Mathf.Lerp(_rudderBar.value, 0.5f, Time.deltaTime * _rudderResetFactor);
            if ((_rudderBar.value < (0.5f+0.005f)) && (_rudderBar.value > (0.5f-0.005f)))
            {
                _rudderBar.value = 0.5f;
                _resetRudder = false;
            }
        }

        // A 10-unit gap keeps the fade from flickering. With a threshold of 500, instruments fade
        // above 500, come back below 490, and nothing changes in between.
        if (_relativeAltitude > _altitudeToHideInstruments)
        {
            if (!_InstrumentsFaded)
            {
                _InstrumentsFaded = true;
                foreach (UITweener fadeTween in _fadeAfterAltitude)
                {
                    fadeTween.Play(true);
                }
            }
        } else if ((_relativeAltitude < (_altitudeToHideInstruments - 10f)) && _InstrumentsFaded)
            {
                _InstrumentsFaded = false;
                foreach (UITweener fadeTween in _fadeAfterAltitude)
                {
                    fadeTween.Play(false);
                }
            }

    }

    //------------------------------------------------------------------------------
    public void UpdateTargetFocus(Vector3 targetPos)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        if (_targetFocus.gameObject.activeSelf)
        {
            if(_targetFocusTransform)
            {
                Vector3 newPos = Camera.main.WorldToScreenPoint(targetPos);
                // Converts pixel coordinates to UI units centred on the screen. With a ratio of
                // 0.667 on a 1920×1080 screen, the pixel (960, 540) maps to (0, 0).
                newPos.y = newPos.y * _ratio - _height * 0.5f;
                newPos.x = newPos.x * _ratio - _width * 0.5f;
                // WorldToScreenPoint gives a negative z for points behind the camera. The sprite
                // is hidden there but keeps following the target.
                if (newPos.z < 0) {
                    _targetFocus.enabled = false;
                } else {
                    _targetFocus.enabled = true;
                }
                newPos.z = 1;
                // Each call moves 80% of the way to the new point, which smooths the motion.
                _targetFocusTransform.localPosition = Vector3.Lerp(_targetFocusTransform.localPosition, newPos, 0.8f);
            }
        }
    }

    //----------------------------------------------------------------------------
    public void SetTargetFocusState(bool active)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        _targetFocus.gameObject.SetActive(active);
    }

    //----------------------------------------------------------------------------
    public void SetBreakAlertState(bool state)
    {
        // The change check comes first, so a request that matches the current state returns before
        // the isPause flag is read.
        if (_breakAlert.activeSelf != state)
        {
            if (!SingleData<UnityCallSDK>.Instance.isPause) return;

            _breakAlert.SetActive(state);
        }
    }

    //----------------------------------------------------------------------------
    public void SetLandingGearAlertState(bool state)
    {
        if (_landingGearAlert.activeSelf != state)
        {
            if (!SingleData<UnityCallSDK>.Instance.isPause) return;

            _landingGearAlert.SetActive(state);
        }
    }

    //----------------------------------------------------------------------------
    public void SetPassengerCounterState(bool state)
    {
        if (_passengerCounterLabel.gameObject.activeSelf != state)
        {
            if (!SingleData<UnityCallSDK>.Instance.isPause) return;

            _passengerCounterLabel.gameObject.SetActive(state);
        }
    }

    //----------------------------------------------------------------------------
    public void UpdatePassengerCounter(int partial, int total)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        // Only the total is shown on the label.
        _passengerCounterLabel.text = total.ToString();
    }

    //----------------------------------------------------------------------------
    public void SetEngineFailLabelState(bool state)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        _engineFailLabel.gameObject.SetActive(state);
    }

    //----------------------------------------------------------------------------
    public void SetWingAngleState(bool state, float maxAngle = 0)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        _wingAngle.gameObject.SetActive(state);

        // Fill amounts are fractions of 180 degrees. A maxAngle of 70 gives green 0.2, yellow 0.3
        // and red 0.5.
        _greenLabel.fillAmount = (maxAngle-34)/180;
        _yellowLabel.fillAmount = (maxAngle-16)/180;
        _redLabel.fillAmount = 0.5f;
    }

    //----------------------------------------------------------------------------
    public void SetGliderWindState(bool state)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        _gliderWind.SetActive(state);
    }

    //----------------------------------------------------------------------------
    public void UpdateWingAngle(float angle)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        // Sets the needle's world rotation about z directly to the given angle.
        _wingNeedle.transform.eulerAngles = new Vector3(0, 0, angle);
    }

    //----------------------------------------------------------------------------
    public void GainedCash(float cashGained)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        _cashGained.SetActive(true);
        // The float is formatted with default conversion: 12.5 shows "+12.5".
        _cashGainedLabel.text = "+"+cashGained;
        // Both tweens are reset before playing, so a new gain restarts the animation even if the
        // last one is still running.
        _cashGainedTweenAlpha.ResetToBeginning();
        _cashGainedTweenPos.ResetToBeginning();
        _cashGainedTweenAlpha.PlayForward();
        _cashGainedTweenPos.PlayForward();
    }

    public void FinishedGainedCash()
    {
        _cashGained.SetActive(false);        
    }

    public void GainedXp(int xpGained)
    {
        _xpGained.SetActive(true);
        _xpGainedLabel.text = "+"+xpGained+" [2CAAD4]XP[-]";
        _xpGainedTweenAlpha.ResetToBeginning();
        _xpGainedTweenPos.ResetToBeginning();
        _xpGainedTweenAlpha.PlayForward();
        _xpGainedTweenPos.PlayForward();
    }

    public void FinishedGainedXp()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        _xpGained.SetActive(false);        
    }

    //----------------------------------------------------------------------------
    public void CreateHudIcon(Transform target)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        // Clones the hidden template for each call. Icons created here are not destroyed by this
        // class.
        GameObject icon = Instantiate(_missionSpot);
        icon.SetActive(true);
        icon.transform.parent = transform;
        // Local position and scale are reset after parenting under the HUD. The WorldToScreenIcon
        // component then follows the given target.
        icon.transform.localPosition = Vector3.zero;
        icon.transform.localScale = Vector3.one;
        icon.GetComponent<WorldToScreenIcon>().SetTarget(target);
    }

    //----------------------------------------------------------------------------
    public void ChangePosition(int pos)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        if (!_racePositionLabel.gameObject.activeSelf)
        {
            _racePositionLabel.gameObject.SetActive(true);
        }
        // Positions 4 and above, and any value of 0 or less, use the fourth-place key.
        switch (pos) {
            case 1:
                _racePositionLabel.text = Localization.Get("HudRaceAbreviationFirst");
                break;
            case 2:
                _racePositionLabel.text = Localization.Get("HudRaceAbreviationSecond");
                break;
            case 3:
                _racePositionLabel.text = Localization.Get("HudRaceAbreviationThird");
                break;
            default: 
                _racePositionLabel.text = Localization.Get("HudRaceAbreviationForth");
                break;
        }
    }

    //----------------------------------------------------------------------------
    public void GliderFlyAgainState(bool state) 
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        _gliderFlyAgain.SetActive(state);

        if (state)
        {
            // Both tweens restart each time the prompt is shown.
            _gliderFlyAgain.GetComponent<TweenAlpha>().ResetToBeginning();
            _gliderFlyAgain.GetComponent<TweenScale>().ResetToBeginning();

            _gliderFlyAgain.GetComponent<TweenAlpha>().PlayForward();
            _gliderFlyAgain.GetComponent<TweenScale>().PlayForward();
        }
    }

    //----------------------------------------------------------------------------
    public void GliderFlyAgainPressed()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        if (EventGliderFlyAgainPressed != null)
        {
            EventGliderFlyAgainPressed();
        }

        // The event fires before the prompt is hidden.
        GliderFlyAgainState(false);
    }

    public void SetBreaksGroupState(bool state)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        _breaksGroup.SetActive(state);
    }
    
    public void StartRaceCountdown(uint from, uint to)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;
        
        // The throttle stays locked until EndRaceCountDown runs.
        EnableThrottle(false);

        _raceCountdown.SetActive(true);
        _raceCountdown.GetComponent<RaceCountdown>().StartCountdown(from, to);
        // EndRaceCountDown removes itself when called, so each countdown gets a single handler.
        _raceCountdown.GetComponent<RaceCountdown>().CountdownEnded += EndRaceCountDown;
    }

    private void EndRaceCountDown()
    {
        // The countdown's end is no input: the throttle comes back and the handler goes even while
        // the SDK holds input; only the tip is left out then.
        // The combined number is 10 × region number + level number, and the accelerate tip shows
        // only when it equals 2. For example, region 0 and level 2 give 2.
        if (SingleData<UnityCallSDK>.Instance.isPause && 10 * App.User.Regions.Selected.Number + App.User.Regions.SelectedLevel.Number == 2)
        {
            TipSystemManager.ShowTip("Accelerate", 0);
            // Listens on the HUD's own throttle event, so the tip waits for the player to push the
            // throttle.
            EventThrottleChanged += ThrottleChange;
        }

        // The throttle is unlocked whether or not the tip was shown.
        EnableThrottle(true);
        _raceCountdown.GetComponent<RaceCountdown>().CountdownEnded -= EndRaceCountDown;
    }

    private void ThrottleChange(float value)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause) return;

        // Once the throttle reaches 0.8, the tip is hidden and this handler removes itself, so the
        // tip is hidden only once.
        if (value >= 0.8)
        {
            TipSystemManager.Hide("Accelerate", 0);
            EventThrottleChanged -= ThrottleChange;
        }
    }
}
