/*
 * Base for a single mission goal that the mission controller activates in turn. Each objective
 * switches between three optional visuals for its idle, active and completed states. It may run
 * its own countdown, and it reports back through EventCompleted and EventTimeOut. Subclasses
 * decide when the goal is met and call NotifyCompleted, and they can call PositionCameras to move
 * the end cutscene markers to follow the airplane's flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class MissionObjective : MonoBehaviour
{
    public enum ObjectiveType
    {
        Static = 0,
        Moving,
        Airport,
        Hidden,
    }
        
    [SerializeField]
    private string                  _description;
    [SerializeField]
    private List<RadioMsg>          _radioMessages;
    [SerializeField]
    private float                   _timeSeconds;
    [SerializeField]
    private GameObject              _default;
    [SerializeField]
    private GameObject              _active;
    [SerializeField]
    private GameObject              _completed;
    [SerializeField]
    private ObjectiveType           _objectiveType = ObjectiveType.Static;
    [SerializeField]
    private bool                    _isProgressMission;
    [SerializeField]
    private bool _isEngineFail;
    [SerializeField]
    private bool                    _shouldRepositionCutscene;
    /// <summary>
    /// Raised with six values by PositionCameras; the controller subscribes to it while this
    /// objective runs.
    /// </summary>
    public Action<List<Vector3>> EventPositionCutscene;

    protected Airplane              _airplane;
    public Action                   EventCompleted;
    public Action<MissionObjective> EventTimeOut;

    /// <summary>
    /// Set to the configured time in Awake, and counts down only after a timed objective has been
    /// activated.
    /// </summary>
    protected float                 _remaningTime;
    protected bool                  _countDown;

    public string Description
	{
		get { return _description; }
	}

    public List<RadioMsg> RadioMessages
    {
        get { return _radioMessages; }
    }

    public bool IsTimedObjective
    {
        // Zero seconds means there is no time limit.
        get { return (Mathf.Approximately(_timeSeconds, 0.0f) == false); }
    }

    public float TimeSeconds
	{
		get { return _timeSeconds; }
	}

    public float RemaningTime
    {
        get { return _remaningTime;  }
        set { _remaningTime = value; }
    }

	public bool Active
	{
		get; private set;
	}

	public bool Completed
	{
		get; private set;
	}

	public int Number
	{
		// Set by the controller to this objective's position in its list, starting at 0.
		get; set;
	}

    public bool IsProgressMission
    {
        get { return _isProgressMission; }
    }

    public bool IsEngineFail
    {
        get { return _isEngineFail; }
    }

    public ObjectiveType Type
    {
        get { return _objectiveType; }
    }

    void Awake()
    {
        _remaningTime = _timeSeconds;
    }

    public virtual void Activate()
    {
        // Stored here for subclasses and for PositionCameras, which reads the airplane's
        // transform.
        _airplane = FindObjectOfType<Airplane>();

        SetGameObjectActive(_default, false);
        SetGameObjectActive(_completed, false);
        SetGameObjectActive(_active, true);
        
		Active = true;
        // Completed is cleared so the objective can run again after a restart.
        Completed = false;

        if(IsTimedObjective)
        {
            // Each activation restarts the objective's own clock from the full time.
            StartCountDown(_timeSeconds);
        }
    }

    public virtual void Deactivate()
    {
        SetGameObjectActive(_active, false);
        SetGameObjectActive(_completed, false);
        SetGameObjectActive(_default, true);

		Active = false;
        Completed = false;
    }

    /// <summary>
    /// Any of the three visuals may be left unassigned.
    /// </summary>
    private void SetGameObjectActive(GameObject gameObject, bool active)
    {
        if(gameObject!=null)
            gameObject.SetActive(active);
    }

    IEnumerator SetGameObjectActiveDelay(GameObject gameObject, bool active, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (gameObject != null)
            gameObject.SetActive(active);
    }
    protected void NotifyCompleted(float visualDelay = 0.0f)
    {
        // Only an active objective that is not yet completed reports, so a second call does
        // nothing.
        if(Active && !Completed)
        {
            Active   = false;
            Completed = true;
            // With a delay the visuals switch later, but the state and EventCompleted change now,
            // so the controller may move on before the visuals update.
            if(visualDelay > 0.0001f)
            {
                StartCoroutine(SetGameObjectActiveDelay(_active, false, visualDelay));
                StartCoroutine(SetGameObjectActiveDelay(_default, false, visualDelay));
                StartCoroutine(SetGameObjectActiveDelay(_completed, true, visualDelay));
            }else
            {
                SetGameObjectActive(_active, false);
                SetGameObjectActive(_default, false);
                SetGameObjectActive(_completed, true);
            }
			if(EventCompleted != null)
                EventCompleted();
        }
    }

    void StartCountDown(float time)
    {
        _countDown = true;
        _remaningTime = time;
    }
    
    public virtual Vector3 MapPosition()
    {
        return transform.position;
    }

    protected virtual void Update()
    {
        // The clock stops at zero, so EventTimeOut fires once; completing the objective also stops
        // the countdown.
        if(Active && !Completed && _countDown)
        {
            _remaningTime -= GameTime.DeltaTime;
            if(_remaningTime <= 0.0f)
            {
                _remaningTime = 0.0f;
                _countDown = false;

                if(EventTimeOut!=null)
                {
                    EventTimeOut(this);
                }
            }
        }

    }

    /// <summary>
    /// The base objective reports no progress; subclasses may override this to return their own
    /// value.
    /// </summary>
    public virtual float GetProgress()
    {
        return 0.0f;
    }

    protected void PositionCameras()
    {
        // Only objectives with this flag set move the cutscene markers, and the list order must
        // match what RepositionCutscene reads.
        if(_shouldRepositionCutscene)
        {
            Vector3 start = _airplane.transform.position;
            Vector3 startEulerAngles = _airplane.transform.eulerAngles;
            // The end point is 700 units ahead along the airplane's heading and 50 below it, and
            // the camera sits halfway between, facing back toward the start. Example: an airplane
            // at the origin heading along +Z gives an end of (0, -50, 700) and a camera at (0,
            // -25, 350).
            Vector3 end = _airplane.transform.position + _airplane.transform.forward * 700.0f + Vector3.up * -50;
            Vector3 endEulerAngles = startEulerAngles;
            Vector3 cameraPos = (end + start) / 2.0f;
            Vector3 cameraForward = (start - end).normalized;

            List<Vector3> positions = new List<Vector3>();
            positions.Add(start);
            positions.Add(startEulerAngles);
            positions.Add(end);
            positions.Add(endEulerAngles);
            positions.Add(cameraPos);
            positions.Add(cameraForward);

            if(EventPositionCutscene!=null)
            {
                EventPositionCutscene(positions);
            }
        }
    }
}
