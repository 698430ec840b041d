/*
 * Runs one mission scene: after loading its extra scenes it walks the serialized objective list in
 * order, activating one objective at a time and turning each objective's completion and time-out
 * into the public events the game listens to. Once StartMission has run, _currentMissionIndex
 * points one past the running objective, so index - 1 is the objective whose handlers are
 * attached. Init must supply the player airplane before the wing-walking check and the race
 * ranking in Update can run. StartMission then starts the optional mission clock and the first
 * objective. The mission clock and race position live here, while each objective keeps its own
 * timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

public class MissionController : MonoBehaviour, ISerializationCallbackReceiver
{
	[SerializeField]
    [ReadOnly]
	private string _mapLightSceneName;

    [SerializeField]
    [ReadOnly]
	private string _mapSceneName;

    [SerializeField]
    [ReadOnly]
	private string _baseSceneName;

    [SerializeField]
	private float _timeSeconds;

	[SerializeField]
	private Transform _airplaneSpawnPoint;

	[SerializeField]
	private Transform _overviewCameraPosition;

	[SerializeField]
	private Transform _endCutsceneCameraPosition;

    [SerializeField]
    private Transform _endCutsceneStartPosition;

    [SerializeField]
    private Transform _endCutsceneEndPosition;

	[SerializeField]
	private AirplaneStartState _airplaneState;

	[SerializeField]
	private List<MissionObjective> _objectives;

	[SerializeField]
	private List<GameObject> _deactivateObjectsCutscene;

	[SerializeField]
	private List<GameObject> _activateObjectsCutscene;

    [SerializeField]
    private bool _isRace;

    [SerializeField]
    private Transform[] _opponents;

	[SerializeField]
	private int _radarViewScale = 1;

    [SerializeField]
    private bool _isPoint;

    [SerializeField]
    private float _requiredPoints;

    [SerializeField]
    private bool _isWingWalking;

    [SerializeField]
    private float _maxWingAngle;

    [SerializeField]
    private Turbulence _turbulence;

    [SerializeField]
    private Crosswind _crosswind;

    [SerializeField]
    private bool _loudWindSound;

    [Range(0, 10000)]
    [SerializeField]
    private float _maxAllowedAltitude;

    // Actions
    public Action                                     EventMissionCompleted;
    public Action<MissionObjective, MissionObjective> EventObjectiveCompleted;
    public Action<MissionObjective>                   EventObjectiveStarted;
    public Action                                     EventMissionTimeOut;
    public Action<MissionObjective>                   EventObjectiveTimeOut;
    public Action<CollectableStar>                    EventStarCollected;
    public Action<int>                                EventChangedRacePosition;
    public Action<int>                                EventObjectiveFailRace;
    public Action                                     EventObjectiveFailWing;

    /// <summary>
    /// Index of the next objective to start: 0 before StartMission, and equal to the list count
    /// once the last objective has started.
    /// </summary>
    private int                   _currentMissionIndex;
    private float                 _remaningTime;
    private bool                  _countDown;
    private CollectableStar[]     _missionStars;
    /// <summary>
    /// Place of the player among the player and all opponents, counting from 1; 1 means leading.
    /// </summary>
    private int                   _currentPosition;
    private Transform             _player;
    /// <summary>
    /// Transform of the running objective, which race ranking measures distances to; while it is
    /// null, Update skips the ranking.
    /// </summary>
    private Transform             _currentObjectiveTransform;
    private float                 _currentPoints;
    
    public bool IsTimedMission
    {
        // Zero seconds marks an untimed mission; Approximately keeps a tiny value such as
        // 0.0000001 from counting as a time limit.
        get { return (Mathf.Approximately(_timeSeconds, 0.0f) == false); }
    }

    public bool LoudWindSound
    {
        get { return _loudWindSound; }
    }

    public float TimeSeconds
	{
		get { return _timeSeconds; }
	}

	public int RadarViewScale
	{
		get { return _radarViewScale; }
	}

    public float RemaningTime
    {
        get { return _remaningTime; }
        // Writing the time also restarts the mission countdown, so Update counts down from this
        // value even for an untimed mission.
        set { _remaningTime = value; _countDown = true; }
    }
    
    public List<MissionObjective> Objectives
    {
        get { return _objectives; }
    }
    
	public Transform AirplaneSpawnPoint
	{
		get { return _airplaneSpawnPoint; }
	}
	
	public Transform OverviewCameraPosition
	{
		get { return _overviewCameraPosition; }
	}
	
	public Transform EndCutseneCameraPosition
	{
		get { return _endCutsceneCameraPosition; }
	}
	
	public Transform EndCutseneStartPosition
    {
        get { return _endCutsceneStartPosition; }
    }

    public Transform EndCutseneEndPosition
    {
        get { return _endCutsceneEndPosition; }
    }

    public bool IsRace
    {
        get { return _isRace; }
    }

    public bool IsWingWalking
    {
        get { return _isWingWalking; }
    }

    public float MaxWingAngle
    {
        get { return _maxWingAngle; }
    }
    
    public Crosswind Crosswind
    {
        get { return _crosswind; }
    }

    public Turbulence Turbulence
    {
        get { return _turbulence; }
    }
    
    public float MaxAllowedAltitude
    {
        get 
        {
            // Values up to 100 are reported as 0; for example 80 gives 0 and 500 gives 500.
            if(_maxAllowedAltitude>100.0f)
                return _maxAllowedAltitude; 
            else
                return 0.0f;
        }
    }

    public AirplaneStartState AirplaneState
    {
        get { return _airplaneState; }
    }

    /// <summary>
    /// Runs as a coroutine, so each additive load finishes before the next begins and the stars
    /// from the base scene exist by the time they are searched.
    /// </summary>
    private IEnumerator Start()
    {
        // Load Light map
        yield return AppBase<App>.LoadSceneAdditiveAsync("Map" + _mapLightSceneName);

        // Load Pickups 
        yield return AppBase<App>.LoadSceneAdditiveAsync(_baseSceneName);

        // Find all pickups in the map
        _missionStars = FindObjectsOfType<CollectableStar>();
        // Each star's collection is passed on through EventStarCollected, so listeners subscribe
        // only to this controller rather than to every star.
        foreach(var star in _missionStars)
        {
            star.OnStarCollected += (s)=> {
                if(EventStarCollected!=null)
                    EventStarCollected(s); 
            };
        }

        // Puts every objective into its idle state and numbers it before anything can start.
        Restart();

        // Race missions put the player in last place: with three opponents the position is 4, and
        // it is reported at once through EventChangedRacePosition.
        if(_isRace)
        {
            // init opponents positioning
            _currentPosition = _opponents.Length + 1;
            ChangedRacePosition();
        }
    }

    /// <summary>
    /// Must be called with the player airplane, because Update skips the wing and race checks while
    /// _player is null; it also resets the remaining time to the configured mission length.
    /// </summary>
    public void Init(Airplane airplane)
    {
        _player = airplane.transform;
        _remaningTime = _timeSeconds;
        
    }

	public void OnBeforeSerialize()
	{}

	public void OnAfterDeserialize()
	{}

    public void Restart()
    {
		// A running objective loses these handlers first, so its later completion or time-out no
		// longer reaches this controller after the reset.
		if(_currentMissionIndex>0)
		{
			_objectives[_currentMissionIndex-1].EventCompleted -= ObjectiveCompleted;
			_objectives[_currentMissionIndex-1].EventTimeOut   -= ObjectiveTimeOut;
		}
		_currentMissionIndex = 0;
		_countDown = false;

		int id = 0;
		foreach(MissionObjective objective in _objectives)
		{
			// Numbers follow list order, starting at 0.
			objective.Number = id++;
			objective.Deactivate();
		}
    }

    void StartCountDown(float time)
    {
        _countDown = true;
        _remaningTime = time;
    }

    /// <summary>
    /// Called after Restart: starts the mission clock only for timed missions, then activates the
    /// first objective.
    /// </summary>
    public void StartMission()
    {
        if(IsTimedMission)
        {
            StartCountDown(_timeSeconds);
        }

        NextObjective();
    }

    void NextObjective()
    {
        // Reached when the last objective completes: it swaps the scene objects for the end
        // cutscene and raises EventMissionCompleted instead of activating anything.
        if(IsMissionDone())
        {
            foreach(var go in _deactivateObjectsCutscene)
                go.SetActive(false);

            foreach(var go in _activateObjectsCutscene)
                go.SetActive(true);

            if(EventMissionCompleted!=null)
                EventMissionCompleted();

            return;
        }
        // The index has already moved past the running objective, so index - 1 is the previous
        // one, whose cutscene handler goes before the next objective's is added.
        if(_currentMissionIndex>0)
        {
            _objectives[_currentMissionIndex-1].EventPositionCutscene -= RepositionCutscene;
        }
        // While it runs, this objective can move the end cutscene markers through
        // RepositionCutscene.
        _objectives[_currentMissionIndex].EventPositionCutscene += RepositionCutscene;
        _objectives[_currentMissionIndex].EventCompleted += ObjectiveCompleted;
        _objectives[_currentMissionIndex].EventTimeOut   += ObjectiveTimeOut;
        _objectives[_currentMissionIndex].Activate();
        if(EventObjectiveStarted!=null)
        {
            EventObjectiveStarted(_objectives[_currentMissionIndex]);
        }
        // Race ranking in Update measures distances to this transform.
        _currentObjectiveTransform = _objectives[_currentMissionIndex].transform;
        _currentMissionIndex++;
    }
    private void ObjectiveCompleted()
    {
        // With no listener on EventObjectiveCompleted the handler returns at once, so the handlers
        // stay attached and the mission stays on this objective.
        if(EventObjectiveCompleted == null)
            return;
        // Detach from the objective that just completed, which is the one at index - 1.
        _objectives[_currentMissionIndex-1].EventCompleted -= ObjectiveCompleted;
        _objectives[_currentMissionIndex-1].EventTimeOut   -= ObjectiveTimeOut;
        if(!IsRace)
        {
            // The second argument is the next objective, or null when the completed one was the
            // last, because the index then equals the count.
            EventObjectiveCompleted(_objectives[_currentMissionIndex-1], IsMissionDone() ? null:_objectives[_currentMissionIndex]);
            NextObjective();
        }else
        {
            // In a race only the final objective checks the standing: finishing first completes
            // it, while any other place raises EventObjectiveFailRace with that place and the
            // mission does not advance.
            if(_currentMissionIndex == _objectives.Count)
            {
                if(_currentPosition==1)
                {
                    EventObjectiveCompleted(_objectives[_currentMissionIndex-1], IsMissionDone() ? null:_objectives[_currentMissionIndex]);
                    NextObjective();
                }else
                {
                    if(EventObjectiveFailRace!=null)
                    {
                        EventObjectiveFailRace(_currentPosition);
                    }
                }
            }else
            {
                EventObjectiveCompleted(_objectives[_currentMissionIndex-1], IsMissionDone() ? null:_objectives[_currentMissionIndex]);
                NextObjective();
            }
        }

    }

    private void ObjectiveTimeOut(MissionObjective objective)
    {
        if(EventObjectiveTimeOut != null)
            EventObjectiveTimeOut(objective);
    }

    public bool IsMissionDone()
    {
        // True once every objective has been started, meaning the index has reached the count;
        // with an empty list it is true from the start.
        return _currentMissionIndex == _objectives.Count;
    }

    public MissionObjective GetLastObjective()
    {
        // This and GetFirstObjective assume the list is not empty.
        return _objectives[_objectives.Count-1];
    }

    public MissionObjective GetFirstObjective()
    {
        return _objectives[0];
    }

    void Update()
    {
        if(_countDown)
        {
            // The clock runs on GameTime.DeltaTime and stops at zero, so EventMissionTimeOut is
            // raised only once.
            _remaningTime -= GameTime.DeltaTime;
            if(_remaningTime <= 0.0f)
            {
                _remaningTime = 0.0f;
                _countDown = false;

                if(EventMissionTimeOut!=null)
                {
                    EventMissionTimeOut();
                }

            }
        }
        // While wing walking, the fail event is raised on every frame that the roll stays outside
        // the allowed angle.
        if(_isWingWalking && _player)
        {
            if(!CheckUpNormal(_player,_maxWingAngle) && EventObjectiveFailWing!=null)
            {
                EventObjectiveFailWing();
            }
        }

        if(_isRace == false || _currentObjectiveTransform == null || _player == null)
            return;

        // Start from last place and move up one place for each opponent that is farther from the
        // objective than the player. Example: two opponents at 50 and 20 and the player at 30 give
        // 3 - 1 = 2.
        int newRacePosition = _opponents.Length + 1; // include player
        float distToObjective = (_currentObjectiveTransform.position - _player.position).magnitude;

        Vector3 opponentVector    = Vector3.zero;
        Vector3 localizationMyPos = Vector3.zero;

        for(int i = 0;i!=_opponents.Length;++i)
        {
            opponentVector = _currentObjectiveTransform.position - _opponents[i].position;
            Vector3 normOpponentV = opponentVector.normalized;
            float r = 1.0f;
                
            // An opponent whose direction to the objective points against the objective's forward
            // axis has already passed it, so its distance counts as negative and it stays ahead of
            // the player.
            if(Vector3.Dot(normOpponentV,_currentObjectiveTransform.forward)<0.0f)
            {
                r = -1.0f;   
            }

            // Ties go to the player: an equal distance moves the player up.
            if(opponentVector.magnitude*r >= distToObjective)
            {
                newRacePosition--;
            }
         }

        // Listeners hear only real changes of position.
        if(_currentPosition != newRacePosition)
        {
            _currentPosition = newRacePosition;
            ChangedRacePosition();
        }
    }

    private bool CheckUpNormal(Transform player, float maxAngle)
    {
        // DeltaAngle maps the roll to the range -180..180, so z = 350 becomes 10 and z = 200
        // becomes 160; with a limit of 30 the first passes and the second fails.
        float roll = Mathf.DeltaAngle(player.eulerAngles.z, 0);
        if (roll > maxAngle || roll < -maxAngle)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    private void ChangedRacePosition()
    {
        if(EventChangedRacePosition!=null)
        {
            EventChangedRacePosition(_currentPosition);
        }
    }

    /// <summary>
    /// Editor markers for the end cutscene: spheres at the start and end points and a camera icon.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        if(_endCutsceneStartPosition)
        {
            Gizmos.DrawSphere(_endCutsceneStartPosition.position, 1.1f);
        }

        if(_endCutsceneEndPosition)
        {
            Gizmos.DrawSphere(_endCutsceneEndPosition.position, 1.1f);
        }

        if(_endCutsceneCameraPosition)
        {
            Gizmos.DrawIcon(_endCutsceneCameraPosition.position, "Camera");
        }
    }

    /// <summary>
    /// Expects the six-entry list built by MissionObjective.PositionCameras, in this order: start
    /// position, start rotation, end position, end rotation, camera position and camera forward.
    /// </summary>
    private void RepositionCutscene(List<Vector3> positions)
    {
        _endCutsceneStartPosition.position = positions[0];
        _endCutsceneStartPosition.eulerAngles = positions[1];
        _endCutsceneEndPosition.position = positions[2];
        _endCutsceneEndPosition.eulerAngles = positions[3];
        _endCutsceneCameraPosition.position = positions[4];
        _endCutsceneCameraPosition.forward = positions[5];
    }
}
