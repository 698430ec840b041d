/*
 * Runs a free-flight session. Start loads one randomly picked light map scene and the base scene
 * additively, then finds the checkpoint controller. Once Init supplies the airplane, Update saves
 * checkpoints at a fixed interval while the plane flies high enough, and it adds up flight time.
 * StartObjective wires up one objective at a time and forwards its completion, progress and
 * preparation callbacks to the public events. The class also picks mission spots that suit the
 * selected airplane, picks random start states, and turns mission flight time into a reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FreeFlightController : MonoBehaviour {
	[SerializeField, HideInInspector]
	string _mapSceneName, _baseSceneName;

	[SerializeField, HideInInspector]
	string[] _mapsLightSceneName;

	[SerializeField]
	Transform _overviewCameraPosition;

	[SerializeField]
	float _snapshotInterval;

	[SerializeField]
	List<MissionSpot> _missionSpots;

    [SerializeField]
    AirplaneStartState[] _startStates;

	CheckpointController _checkpointController;

	float _checkpointTimer;

	float _flightTime, _missionFlightTimer;
    public Action<FreeFlightObjective> EventObjectiveCompleted;
    public Action<FreeFlightObjective> EventObjectiveStarted;
    public Action<FreeFlightObjective> EventObjectiveTimeOut;
    public Action<int, int> EventObjectiveProgress;
    public Action<int> EventObjectiveProgressPrepare;
    public Action<List<MissionSpot>> EventSpotsLoaded;

	public Transform OverviewCameraPosition { get { return _overviewCameraPosition; } }
	/// <summary>
	/// Picks a spot of a type the selected airplane can use: water spots for water planes, water or
	/// ground spots for amphibians, and ground spots otherwise. From a random start it walks the
	/// list in a circle and returns the first spot whose MaxWingSpan fits the wingspan; 4 spots
	/// with start 2 are checked in the order 2, 3, 0, 1. If none fits, the spot at the random start
	/// is returned. At least one spot of the chosen type must exist, or the indexing throws.
	/// </summary>
	public MissionSpot RandomMissionSpot {
		get {
            float wingSpan = App.User.SelectedAirplane.Airplane.GetComponent<Airplane>().GetWingSpan();
            List<MissionSpot> spots = _missionSpots.FindAll(ms => ms.SpotType == MissionSpot.SpotPlaceType.Ground);
            if (App.User.SelectedAirplane.IsWater)
            {
                spots = _missionSpots.FindAll(ms => ms.SpotType == MissionSpot.SpotPlaceType.Water);
            }
            else if (App.User.SelectedAirplane.IsAmphibius)
            {
                spots = _missionSpots.FindAll(ms => ms.SpotType == MissionSpot.SpotPlaceType.Water || ms.SpotType == MissionSpot.SpotPlaceType.Ground);
            }
            int random = UnityEngine.Random.Range(0, spots.Count);
            for (int i = random, len = random + spots.Count; i < len; i++)
            {
                int index = i % spots.Count;
                if (spots[index].MaxWingSpan >= wingSpan)
                    return spots[index];
            }
            return spots[random];
		}
	}
    /// <summary>
    /// Each read picks a new random start state.
    /// </summary>
    public AirplaneStartState AirplaneStart { get { return _startStates[UnityEngine.Random.Range(0, _startStates.Length)]; } }
    public MissionSpot GetMissionSpot(string spotName)
    {
        return _missionSpots.Find(spot => spot.SpotName == spotName);
    }
    public MissionSpot GetMissionSpot(int index)
    {
        return _missionSpots[index];
    }
	IEnumerator Start() {
		yield return Framework.AppBase<App>.LoadSceneAdditiveAsync("Map" + _mapsLightSceneName[UnityEngine.Random.Range(0, _mapsLightSceneName.Length)], null);
		yield return Framework.AppBase<App>.LoadSceneAdditiveAsync(_baseSceneName, null);
		_checkpointController = FindObjectOfType<CheckpointController>();
		_flightTime = 0f;
		_missionFlightTimer = 0f;
	}

	void Update() {
		// Nothing is timed until the checkpoint controller, found after the scenes load, and the
		// airplane, set by Init, both exist.
		if(_checkpointController && _airplane && _airplane.GetCurrentState() != Airplane.State.Crashed) {
			_checkpointTimer += GameTime.DeltaTime;
			if(_checkpointTimer >= _snapshotInterval) {
				_checkpointTimer = 0f;
				// When the interval ends below 10 units of relative altitude, the timer resets
				// without saving.
				if(_airplane.GetRelativeAltitude() > 10f)
					_checkpointController.SaveCheckPoint();
			}
		}

		if(_airplane && _airplane.GetCurrentState() != Airplane.State.Crashed) {
			// Total flight time counts real time, which time scale does not affect, and is added
			// to the user's total in chunks of just over 20 seconds; the mission timer counts game
			// time.
			_flightTime += Time.unscaledDeltaTime;
			_missionFlightTimer += GameTime.DeltaTime;
			if(_flightTime > 20f) {
				App.User.TotalFlightTime += _flightTime;
				_flightTime = 0f;
			}
		}

	}

    Airplane _airplane;
    public void Init(Airplane airplane)
    {
        _airplane = airplane;
        foreach (var spot in _missionSpots)
        {
            spot.Init(airplane);
        }
        if (EventSpotsLoaded != null)
            EventSpotsLoaded(_missionSpots);
    }

    FreeFlightObjective _currentObjective;
    public void StartObjective(FreeFlightObjective objective) {
        // Cancelling first stops the previous objective and unsubscribes from it, so only one
        // objective's events reach this controller.
        CancelObjective();
        _currentObjective = objective;
        _currentObjective.CompletedEvent += ObjectiveCompleted;
        _currentObjective.ProgressEvent += ObjectiveProgress;
        _currentObjective.ProgressPrepareEvent += ObjectiveProgressPrepare;
        _currentObjective.Start();
        if (EventObjectiveStarted != null)
            EventObjectiveStarted(_currentObjective);
    }

    public void CancelObjective()
    {
        if (_currentObjective != null)
        {
            _currentObjective.Stop();
            _currentObjective.CompletedEvent -= ObjectiveCompleted;
            _currentObjective.ProgressEvent -= ObjectiveProgress;
            _currentObjective.ProgressPrepareEvent -= ObjectiveProgressPrepare;
            _currentObjective = null;
        }
    }

    public bool IsObjectiveActive()
    {
        return _currentObjective != null;
    }

	public FreeFlightObjective GetObjective() {
		return _currentObjective;
	}

    void ObjectiveCompleted() {
    	// The event fires before CancelObjective clears _currentObjective, so listeners still
    	// receive the completed objective.
    	if(EventObjectiveCompleted!=null)
    	    EventObjectiveCompleted(_currentObjective);
        CancelObjective();
    }

    void ObjectiveProgress(int parcial, int total) {
        App.Achievements.UpdateTransport(parcial);
        if (EventObjectiveProgress != null)
            EventObjectiveProgress(parcial, total);
    }

    void ObjectiveProgressPrepare(int parcial) {
        if (EventObjectiveProgressPrepare != null)
            EventObjectiveProgressPrepare(parcial);
    }

    public void ResetGlider() {
        _airplane.RestoreSnapshot(AirplaneStart.AirplaneSnapshot);
    }

    public int GetRewardFlightTime() {
    	// Ten points per second of mission flight, scaled by the region multiplier and truncated:
    	// 30 s at 1.5 gives 450. The timer then resets, so the same time is not rewarded twice.
    	int reward = (int) (_missionFlightTimer * 10f * App.User.Regions.Selected.FreeFlight.MissionsRewardMultiplier);
    	_missionFlightTimer = 0f;
    	return reward;
    }

    public virtual void OnAfterDeserialize() {
    }
}
