/*
 * Runs one level scene. It waits for two additive scene loads plus one frame, finds the scene's
 * controllers, and spawns the selected airplane at a mission spot or at the mission's spawn point,
 * then wires the HUD, pause, fail and complete screens to it. Free flight is chosen only by
 * whether a FreeFlightController was found. Mission events and airplane state changes end in
 * MissionCompleted or Fail. Both set _finished, and while it is set Fail does nothing and Update
 * stops, until Retry clears it. Each frame Update feeds the HUD and runs the out-of-bounds and
 * maximum-altitude countdowns, which fail the flight when they reach zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The level scene's controller: spawns the selected airplane, starts the scene's mission (or free
/// flight), joins the HUD, pause, fail and complete screens to the airplane and the mission, and
/// records the result in the profile.
/// </summary>
public class LevelController : MonoBehaviour
{
    [SerializeField]
    private HudScreen _hud;
    [SerializeField]
    private PauseScreen _pauseScreen;
    [SerializeField]
    private MissionFailScreen _failScreen;
    [SerializeField]
    private MissionCompleteScreen _completeScreen;
    [SerializeField]
    private FreeFlightMissionScreen _freeFlightScreen;
    [SerializeField]
    private WarningOutOfBounds _warningOutOfBounds;
    [SerializeField]
    private WarningMaxAltitude _warningMaxAltitude;
    [SerializeField]
    private List<VisibleOnRadar> _visibleOnRadar;
    /// <summary>
    /// Seconds that an out-of-bounds or altitude warning counts down before the flight fails.
    /// </summary>
    [SerializeField]
    private float _warningSeconds = 10f;
    /// <summary>
    /// Soft currency that Retry takes; it is also passed to the fail screen.
    /// </summary>
    [SerializeField]
    private int _retryPrice = 100;
    [SerializeField]
    private float _cutsceneSeconds = 5f;
    /// <summary>
    /// Passed to Airplane.DropObject on each press of the drop button, together with _dropInterval.
    /// </summary>
    [SerializeField]
    private int _dropObjects = 1;
    [SerializeField]
    private float _dropInterval = 0.2f;
    /// <summary>
    /// First number of the race countdown; the HUD counts from it down to 1.
    /// </summary>
    [SerializeField]
    private uint _raceCountdownFrom = 3;

    private MissionController _missionController;
    private FreeFlightController _freeFlightController;
    private CheckpointController _checkpoint;
    private MapBounds _mapBounds;
    private EnviromentEffectsController _environment;
    private AirplaneSpawner _spawner;
    private Airplane _airplane;
    private AirplaneController _controller;
    private MissionObjective _objective;
    private MissionData _mission;
    /// <summary>
    /// Incremented by SceneLoaded for each additive load; Start waits until it reaches two.
    /// </summary>
    private int _scenesLoaded;
    private int _starsCollected;
    /// <summary>
    /// Mission time left when the last checkpoint was saved; Retry puts it back on timed missions.
    /// </summary>
    private float _checkpointTime;
    /// <summary>
    /// Seconds left on the out-of-bounds warning, where -1 means no warning is running. MapBounds
    /// events set it, and Update counts it down.
    /// </summary>
    private float _outOfBoundsTime = -1f;
    /// <summary>
    /// Same scheme for the altitude warning, but Update itself starts and cancels it.
    /// </summary>
    private float _maxAltitudeTime = -1f;
    private bool _paused;
    /// <summary>
    /// Set on completion or failure, and cleared only by Retry.
    /// </summary>
    private bool _finished;
    /// <summary>
    /// Running radio coroutine, kept so that a new objective's messages replace the old ones.
    /// </summary>
    private Coroutine _radio;

    private bool FreeFlight
    {
        // Stays false until Start has found a FreeFlightController, so until then every level
        // reads as a mission.
        get { return _freeFlightController != null; }
    }

    private void Awake()
    {
        // Subscribed in Awake, which runs before Start, so additive loads that finish before Start
        // starts waiting are still counted.
        SceneManager.sceneLoaded += SceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
        // Fail and TogglePause pause GameTime, so leaving the scene in either state would
        // otherwise leave it paused.
        GameTime.Resume();
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Only additive loads count; a single-mode scene load is ignored.
        if (mode == LoadSceneMode.Additive)
            _scenesLoaded++;
    }

    private IEnumerator Start()
    {
        // A race raises its opening position as soon as its scenes are in: the HUD listens from here.
        _missionController = FindObjectOfType<MissionController>();
        if (_missionController != null)
            _missionController.EventChangedRacePosition += _hud.ChangePosition;
        // The mission or free-flight controller loads the light map and the base scene, then
        // readies its objectives on the next frame.
        while (_scenesLoaded < 2)
            yield return null;
        yield return null;

        _freeFlightController = FindObjectOfType<FreeFlightController>();
        _mapBounds = FindObjectOfType<MapBounds>();
        _environment = FindObjectOfType<EnviromentEffectsController>();
        _spawner = FindObjectOfType<AirplaneSpawner>();
        // The cast gives null when the selected level is not a MissionData; Fail tests for that.
        _mission = App.User.Regions.SelectedLevel as MissionData;
        _checkpoint = FindObjectOfType<CheckpointController>();
        // A scene without its own CheckpointController gets one on this object, so Fail and Retry
        // can query it.
        if (_checkpoint == null)
            _checkpoint = gameObject.AddComponent<CheckpointController>();

        var radar = new List<VisibleOnRadar>(_visibleOnRadar);
        List<PassengersObjectiveSave> saved = FreeFlight ? App.SavedObjectives : null;
        MissionSpot spot = null;
        if (FreeFlight)
        {
            // With saved objectives the airplane starts at the spot the first one came from;
            // otherwise it starts at a random spot.
            spot = saved != null && saved.Count > 0 ? _freeFlightController.GetMissionSpot(saved[0]._from) : _freeFlightController.RandomMissionSpot;
            _airplane = _spawner.SpawnAirplane(App.User.SelectedAirplane, spot.AirplaneSpawnPoint);
        }
        else
        {
            _airplane = _spawner.SpawnAirplane(App.User.SelectedAirplane, _missionController.AirplaneSpawnPoint);
            // A saved airplane state from the mission controller puts the airplane back the way it
            // was.
            if (_missionController.AirplaneState != null)
                _airplane.RestoreSnapshot(_missionController.AirplaneState.AirplaneSnapshot);
        }
        // Arcade in the profile selects the keyboard controller; otherwise the simulation
        // controller is used.
        SetControlType(App.User.ControlTypeArcade);
        SubscribeAirplane();
        SubscribeScreens();

        // The radar keeps the list it is given and clears it in place, so it gets copies.
        _hud.Setup(FreeFlight ? new List<MissionObjective>() : new List<MissionObjective>(_missionController.Objectives), radar, FreeFlight ? 1 : _missionController.RadarViewScale);
        // Free flight passes 0, and Update only checks altitude when the limit is above 0.
        _hud.SetMaxRelativeAltitude(FreeFlight ? 0f : _missionController.MaxAllowedAltitude);
        _hud.SetupPowerup(App.User.SelectedAirplane.PowerupData);
        _hud.SetLandingGearButtonActive(!App.User.SelectedAirplane.FixedLandingGear);
        _hud.SetThrottleState(!App.User.SelectedAirplane.IsGlider);
        _hud.Show();

        if (_mapBounds != null)
        {
            _mapBounds.SetTarget(_airplane.transform);
            // Each exit from the bounds restarts the warning at _warningSeconds; coming back
            // cancels it to -1.
            _mapBounds.EventOutOfBounds += () => _outOfBoundsTime = _warningSeconds;
            _mapBounds.EventBackToBounds += () => _outOfBoundsTime = -1f;
        }

        // The level's thermals, when it has any, are spread over the map.
        var currents = FindObjectOfType<PushUpAirCurrents>();
        if (currents != null)
        {
            currents.PlaceCurrentsRandom();
            foreach (var current in currents.GetComponentsInChildren<PushUpAirTrigger>())
            {
                current.EventEnterAirCurrent += () => _hud.SetGliderWindState(true);
                current.EventExitAirCurrent += () => _hud.SetGliderWindState(false);
            }
        }

        if (FreeFlight)
            StartFreeFlight(spot, saved, radar);
        else
            StartMission();
    }

    //--------------------------------------------------------------------------
    // Mission
    //--------------------------------------------------------------------------

    private void StartMission()
    {
        var mc = _missionController;
        // Handlers are attached before Init and StartMission, so any event those calls raise
        // reaches them.
        mc.EventObjectiveStarted += ObjectiveStarted;
        mc.EventObjectiveCompleted += ObjectiveCompleted;
        mc.EventMissionCompleted += MissionCompleted;
        // Each failure event passes its own localization key, which Fail turns into the fail
        // screen's cause text.
        mc.EventMissionTimeOut += () => Fail("MissionFailTimeOut");
        mc.EventObjectiveTimeOut += (o) => Fail("MissionFailTimeOut");
        mc.EventObjectiveFailRace += (p) => Fail("MissionFailRace");
        mc.EventObjectiveFailWing += () => Fail("MissionFailWing");
        // This count decides stars two and three in MissionCompleted.
        mc.EventStarCollected += (s) => { _starsCollected++; _hud.ShowCollectStar(); };

        if (_environment != null && mc.LoudWindSound)
            _environment.ShowWind();
        _hud.SetTargetTimeVisible(mc.IsTimedMission);
        _hud.SetWingAngleState(mc.IsWingWalking, mc.MaxWingAngle);

        mc.Init(_airplane);
        mc.StartMission();
        if (mc.IsRace)
            _hud.StartRaceCountdown(_raceCountdownFrom, 1);
    }

    private void ObjectiveStarted(MissionObjective objective)
    {
        _objective = objective;
        _hud.SetTargetTimeVisible(_missionController.IsTimedMission || objective.IsTimedObjective);
        _hud.SetMissionProgressVisible(objective.IsProgressMission);
        _hud.SetEngineFailLabelState(objective.IsEngineFail);
        _hud.SetTargetFocusState(objective.Type != MissionObjective.ObjectiveType.Hidden);
        _hud.SetTargetDistanceVisible(objective is FollowTargetMissionObjective);
        // Starting a new radio stops any messages still playing for the previous objective.
        PlayRadio(objective.RadioMessages, Localization.Get(objective.Description));
    }

    private void ObjectiveCompleted(MissionObjective completed, MissionObjective next)
    {
        // When next is null the last objective is done, and no checkpoint is saved.
        if (next == null)
            return;
        _checkpoint.SaveCheckPoint();
        // Mission clock at this checkpoint, restored by Retry on timed missions.
        _checkpointTime = _missionController.RemaningTime;
        _hud.ShowCheckPoint();
    }

    /// <summary>
    /// The first star is the mission itself, each star picked up on the way adds one. Stars not
    /// earned before pay their reward, the fixed reward and fixed XP always, the mission XP once.
    /// A bonus video watched in the briefing adds its percentage of that reward, once.
    /// </summary>
    private void MissionCompleted()
    {
        _finished = true;
        var mc = _missionController;
        _airplane.StartCutseneState(mc.EndCutseneStartPosition, mc.EndCutseneEndPosition, _cutsceneSeconds);

        // Example: two stars collected gives {true, true, true}, one gives {true, true, false},
        // and none gives only the first star.
        var stars = new[] { true, _starsCollected >= 1, _starsCollected >= 2 };
        var had = new[] { _mission.Star1IsCompleted, _mission.Star2IsCompleted, _mission.Star3IsCompleted };
        // reward totals the fixed reward plus ApplyRewardForStar's return for each star earned for
        // the first time. The video bonus and the complete screen use this total, while only the
        // fixed reward is added to currency here.
        int reward = _mission.FixedReward;
        App.User.SoftCurrency += _mission.FixedReward;
        for (int i = 0; i < stars.Length; i++)
        {
            if (stars[i] && !had[i])
                reward += _mission.ApplyRewardForStar(i);
        }
        // Example: FixedXpReward 10 and XpReward 50 give 60 while xpAwarded is false, and 10
        // otherwise.
        int xp = _mission.FixedXpReward + (_mission.xpAwarded ? 0 : _mission.XpReward);
        int previousXP = App.User.XP;
        App.User.XP += xp;
        // Example: a reward of 300 at a VideoBonusPercentage of 0.5 adds 150; the int cast drops
        // any fraction.
        int videoReward = App.User.VideoRewardAvailable ? (int)(reward * App.Ads.VideoBonusPercentage) : 0;
        App.User.SoftCurrency += videoReward;
        // Cleared whether or not it was used, so one bonus covers at most one completion.
        App.User.VideoRewardAvailable = false;

        _mission.Win(stars[0], stars[1], stars[2]);
        App.User.HasCompletedMission = true;
        if (App.LastPlayedLevel != null)
            App.LastPlayedLevel.State = App.LevelResult.Won;
        // Save happens before the complete screen shows, so the result is stored even if the
        // player leaves during the cutscene.
        App.SaveGame();

        StartCoroutine(ShowComplete(stars, reward, videoReward, previousXP, xp));
    }

    private IEnumerator ShowComplete(bool[] stars, int reward, int videoReward, int previousXP, int xp)
    {
        // Waits the same _cutsceneSeconds that the airplane's end cutscene was given.
        yield return new WaitForSeconds(_cutsceneSeconds);
        _hud.Hide();
        _completeScreen.Show(stars[0], stars[1], stars[2], reward, videoReward, previousXP, xp);
    }

    /// <summary>
    /// Called by TriggerAngleMissionObjective when the airplane passes its gate at the wrong roll.
    /// </summary>
    public void ShowMissionFailAngle()
    {
        Fail("MissionFailAngle");
    }

    private void Fail(string cause)
    {
        // Only the first failure after a start or a retry acts, and a completed mission ignores
        // later failures.
        if (_finished)
            return;
        _finished = true;
        // GameTime stays paused until Retry, Restart, Exit or OnDestroy resumes it.
        GameTime.Pause();
        _airplane.Pause();
        // Free flight records no mission failure.
        if (_mission != null && !FreeFlight)
            _mission.Fail();
        if (App.LastPlayedLevel != null)
            App.LastPlayedLevel.State = App.LevelResult.Lost;
        _hud.Hide();
        _failScreen.Show(_retryPrice, _checkpoint.HasCheckPoint, Localization.Get(cause));
    }

    /// <summary>
    /// Pays the retry price and flies on from the last checkpoint, with the running objective and
    /// the mission timer started again from there.
    /// </summary>
    private void Retry()
    {
        // Without a checkpoint, or with too little currency, nothing happens and the fail screen
        // stays.
        if (!_checkpoint.HasCheckPoint || App.User.SoftCurrency < _retryPrice)
            return;
        App.User.SoftCurrency -= _retryPrice;
        // The payment is saved before the flight resumes.
        App.SaveGame();
        _failScreen.Hide();
        _hud.Show();
        GameTime.Resume();
        _checkpoint.RestoreCheckPoint();
        // Both warnings restart hidden, so a countdown running at the moment of failure does not
        // carry over.
        _outOfBoundsTime = _maxAltitudeTime = -1f;
        _finished = false;
        if (!FreeFlight)
        {
            // The running objective is started again unless it was already completed.
            if (_objective != null && !_objective.Completed)
                _objective.Activate();
            if (_missionController.IsTimedMission)
                _missionController.RemaningTime = _checkpointTime;
        }
    }

    //--------------------------------------------------------------------------
    // Free flight
    //--------------------------------------------------------------------------

    private void StartFreeFlight(MissionSpot spot, List<PassengersObjectiveSave> saved, List<VisibleOnRadar> radar)
    {
        var ffc = _freeFlightController;
        // All handlers go on before ffc.Init, so any spots or progress it reports are caught.
        ffc.EventSpotsLoaded += (spots) =>
        {
            foreach (var s in spots)
            {
                s.LandedSpotEvent += SpotLanded;
                s.LeaveSpotEvent += SpotLeft;
                if (s.VisibleOnRadar != null)
                    radar.Add(s.VisibleOnRadar);
            }
        };
        ffc.EventObjectiveProgressPrepare += (n) =>
        {
            _hud.SetPassengerCounterState(true);
            _hud.UpdatePassengerCounter(0, n);
            _hud.ShowPassengerFlux(n, true);
        };
        ffc.EventObjectiveProgress += (partial, total) =>
        {
            _hud.UpdatePassengerCounter(partial, total);
            _hud.ShowPassengerFlux(partial, false);
            // Example: 3 of 4 passengers gives 0.75, and a total of 0 shows 0 instead of dividing
            // by zero.
            _hud.SetMissionProgress(total > 0 ? (float)partial / total : 0f);
        };
        ffc.EventObjectiveCompleted += FreeFlightObjectiveCompleted;
        _freeFlightScreen.EventMissionSelected += FreeFlightObjectiveSelected;
        _hud.SetTargetTimeVisible(false);
        _hud.SetTargetFocusState(false);
        ffc.Init(_airplane);

        if (saved != null && saved.Count > 0)
        {
            // Cleared once used, so a later start of free flight restores nothing unless
            // objectives are saved again.
            App.SavedObjectives = null;
            _freeFlightScreen.SetUpList(spot.RestoreObjectives(saved, ffc));
            _freeFlightScreen.ShowWindow();
        }
    }

    private void SpotLanded(MissionSpot spot)
    {
        // An open menu (the objectives restored after a hangar trip, say) is kept.
        if (_freeFlightController.IsObjectiveActive() || _freeFlightScreen.IsActive())
            return;
        _freeFlightScreen.SetUpList(spot.GetObjectives());
        _freeFlightScreen.ShowWindow();
    }

    private void SpotLeft(MissionSpot spot)
    {
        if (_freeFlightScreen.IsActive())
            _freeFlightScreen.HideWindow();
    }

    private void FreeFlightObjectiveSelected(FreeFlightObjective objective)
    {
        _freeFlightScreen.HideWindow();
        // Earlier objectives are removed from the radar before the chosen one is added.
        _hud.ClearRadarObjectives();
        _freeFlightController.StartObjective(objective);
        _hud.AddFreeFlightObjective(objective);
        _hud.SetTargetFocusState(true);
        _hud.SetMissionProgressVisible(objective.IsProgressMission);
        PlayRadio(objective.RadioMessages(), objective.GetDescription());
    }

    private void FreeFlightObjectiveCompleted(FreeFlightObjective objective)
    {
        // Example: an objective reward of 200 plus a flight-time reward of 40 credits 240, saved
        // right away.
        int reward = objective.GetReward() + _freeFlightController.GetRewardFlightTime();
        App.User.SoftCurrency += reward;
        App.SaveGame();
        _hud.ShowMissionCompleted(reward, 0);
        _hud.ClearRadarObjectives();
        _hud.SetTargetFocusState(false);
        _hud.SetPassengerCounterState(false);
        _hud.SetMissionProgressVisible(false);
    }

    //--------------------------------------------------------------------------
    // Airplane, HUD and screens
    //--------------------------------------------------------------------------

    private void SetControlType(bool arcade)
    {
        // Replaces _controller on the airplane; the HUD and pause handlers read the field at each
        // call, so they follow the switch.
        if (arcade)
            _controller = _spawner.SetControlType<KeyboardAirplaneController>(_airplane);
        else
            _controller = _spawner.SetControlType<SimulationAirplaneController>(_airplane);
        // The simulation controller steers the rudder from the bank itself.
        _hud.ShowRudder(arcade);
    }

    private void SubscribeAirplane()
    {
        _airplane.EventEnterDropZone += () => _hud.SetDropButtonActive(true);
        _airplane.EventExitDropZone += () => _hud.SetDropButtonActive(false);
        _airplane.EventStateChanged += (airplane, from, to) =>
        {
            // A crash fails the flight, while a glider that lands is offered the fly-again button
            // instead.
            if (to == Airplane.State.Crashed)
                Fail("MissionFailCrash");
            else if (to == Airplane.State.Landed && App.User.SelectedAirplane.IsGlider)
                _hud.GliderFlyAgainState(true);
        };
    }

    private void SubscribeScreens()
    {
        _hud.EventToggleEngines += (on) => { if (on) _controller.StartEngines(); else _controller.StopEngines(); };
        _hud.EventToggleBrakes += (on) => { if (on) _controller.ActivateWheelsBrake(); else _controller.ReleaseWheelsBrake(); };
        _hud.EventToggleLandingGear += (open) => { if (open) _controller.OpenLandingGear(); else _controller.CloseLandingGear(); };
        _hud.EventThrottleChanged += (v) => _controller.SetThrottle(v);
        _hud.EventRudderChanged += (v) => _controller.SetRudder(v);
        _hud.EventTogglePause += TogglePause;
        // Switches between normal and double speed; Exit and Restart set it back to 1.
        _hud.EventToggleTimeScale += () => Time.timeScale = Time.timeScale > 1f ? 1f : 2f;
        _hud.EventDropPressed += () => _airplane.DropObject(_dropObjects, _dropInterval);
        _hud.EventPowerUpButtonPressed += () => _controller.TogglePowerUp();
        _hud.EventGliderFlyAgainPressed += () =>
        {
            // In free flight the glider is reset by the controller; in a mission the mission's
            // saved airplane state is restored.
            if (FreeFlight)
                _freeFlightController.ResetGlider();
            else
                _airplane.RestoreSnapshot(_missionController.AirplaneState.AirplaneSnapshot);
        };

        // The HUD and the pause screen share TogglePause, so either one can pause and the other
        // can resume.
        _pauseScreen.EventTogglePause += TogglePause;
        _pauseScreen.EventCalibrate += () => _controller.Calibrate();
        _pauseScreen.EventSetControlArcade += () => SetControlType(true);
        _pauseScreen.EventSetControlSimulation += () => SetControlType(false);
        _pauseScreen.EventExitMission += Exit;
        _pauseScreen.EventRestartMission += Restart;

        // Continue on either end screen leaves to mode select, and restart reloads the level.
        _failScreen.EventContinue += Exit;
        _failScreen.EventRestartMission += Restart;
        _failScreen.EventRetryMission += Retry;
        _completeScreen.EventContinue += Exit;
    }

    private void TogglePause()
    {
        // Pausing stops GameTime, the airplane and the controller together, and resuming undoes
        // all three.
        _paused = !_paused;
        if (_paused)
        {
            GameTime.Pause();
            _airplane.Pause();
            _controller.Pause();
            _pauseScreen.Show(FreeFlight);
        }
        else
        {
            GameTime.Resume();
            _airplane.Resume();
            _controller.Resume();
            _pauseScreen.Hide();
        }
    }

    private void Exit()
    {
        GameTime.Resume();
        // Time.timeScale is global in Unity, so the HUD's double speed would otherwise outlive the
        // level.
        Time.timeScale = 1f;
        App.GotoModeSelect(App.User.Regions.Selected);
    }

    private void Restart()
    {
        GameTime.Resume();
        Time.timeScale = 1f;
        // Free flight restarts the region's free-flight mission; otherwise the same mission is
        // replayed.
        App.PlayLevel(FreeFlight ? App.User.Regions.Selected.FreeFlight.Mission : _mission);
    }

    /// <summary>
    /// Shows the messages one after another for their seconds, then the objective's description.
    /// </summary>
    private void PlayRadio(List<RadioMsg> messages, string description)
    {
        // Stopping the old coroutine keeps two objectives' messages from overwriting each other.
        if (_radio != null)
            StopCoroutine(_radio);
        _radio = StartCoroutine(Radio(messages, description));
    }

    private IEnumerator Radio(List<RadioMsg> messages, string description)
    {
        // With no messages only the description shows, and it shows at once.
        if (messages != null)
        {
            foreach (var msg in messages)
            {
                // Each message stays up for its own Seconds before the next one replaces it.
                _hud.SetCurrentObjectiveDescription(msg.Text, msg.RadarAlert);
                yield return new WaitForSeconds(msg.Seconds);
            }
        }
        _hud.SetCurrentObjectiveDescription(description, false);
    }

    //--------------------------------------------------------------------------
    // Every frame
    //--------------------------------------------------------------------------

    private void Update()
    {
        // Nothing updates before the airplane is spawned, while paused, or after the flight ends,
        // and this also freezes both warnings.
        if (_airplane == null || _paused || _finished)
            return;

        float altitude = _airplane.GetRelativeAltitude();
        // Vertical speed in metres per second, times MetersToFeet and times 60, gives feet per
        // minute.
        _hud.SetHudInfo(_airplane.Aircraft.GetAirspeedKnots(), altitude, _airplane.Rigidbody.velocity.y * Conversions.MetersToFeet * 60f);
        _hud.UpdateRadar(new Vector2(_airplane.Position.x, _airplane.Position.z), _airplane.transform.eulerAngles.y);
        // Alerts for brakes left on while the engines run, and for the gear up during landing.
        _hud.SetBreakAlertState(_airplane.BrakesEnabled && _airplane.EnginesEnabled);
        _hud.SetLandingGearAlertState(!_airplane.LandingGearEnabled && _airplane.GetCurrentState() == Airplane.State.Landing);

        if (FreeFlight)
        {
            var objective = _freeFlightController.GetObjective();
            if (objective != null)
                _hud.UpdateTargetFocus(objective.MapPosition());
        }
        else if (_objective != null)
        {
            _hud.UpdateTargetFocus(_objective.MapPosition());
            // An objective's own timer takes precedence over the mission timer.
            if (_objective.IsTimedObjective)
                _hud.SetTargetTime(_objective.RemaningTime);
            else if (_missionController.IsTimedMission)
                _hud.SetTargetTime(_missionController.RemaningTime);
            if (_objective.IsProgressMission)
                _hud.SetMissionProgress(_objective.GetProgress());
            if (_missionController.IsWingWalking)
                _hud.UpdateWingAngle(Mathf.DeltaAngle(_airplane.transform.eulerAngles.z, 0));
            var follow = _objective as FollowTargetMissionObjective;
            if (follow != null)
            {
                float distance = Vector3.Distance(_airplane.Position, follow.Target.position);
                // Flags whether the airplane is closer than MinDistance or farther than
                // MaxDistance from the target.
                _hud.SetTargetDistance(distance, distance < follow.MinDistance, distance > follow.MaxDistance);
            }
        }

        _outOfBoundsTime = CountDown(_outOfBoundsTime, _warningOutOfBounds, _warningOutOfBounds.SetCountDownValue, "MissionFailOutOfBounds");
        // A limit of 0 or less means no limit. Passing the limit starts the warning only if none
        // is running, and dropping back below cancels it at once.
        if (!FreeFlight && _missionController.MaxAllowedAltitude > 0f && altitude > _missionController.MaxAllowedAltitude)
        {
            if (_maxAltitudeTime < 0f)
                _maxAltitudeTime = _warningSeconds;
        }
        else
        {
            _maxAltitudeTime = -1f;
        }
        _maxAltitudeTime = CountDown(_maxAltitudeTime, _warningMaxAltitude, _warningMaxAltitude.SetCountDownValue, "MissionFailMaxAltitude");
    }

    /// <summary>
    /// A warning runs while its time is 0 or more; at 0 the flight fails. -1 hides it.
    /// </summary>
    private float CountDown(float time, UIScreen warning, System.Action<int> setValue, string cause)
    {
        if (time < 0f)
        {
            if (warning.gameObject.activeSelf)
                warning.Hide();
            return time;
        }
        if (!warning.gameObject.activeSelf)
            warning.Show();
        // Example: with _warningSeconds 10 the label shows 10 down to 1, the ceiling of the time
        // left; on the frame time hits 0 it shows 0, hides and fails.
        time = Mathf.Max(0f, time - GameTime.DeltaTime);
        setValue(Mathf.CeilToInt(time));
        if (time <= 0f)
        {
            warning.Hide();
            Fail(cause);
            // Returning -1 ends the countdown. Update has stopped anyway by then, since either
            // this Fail or an earlier ending set _finished.
            return -1f;
        }
        return time;
    }
}
