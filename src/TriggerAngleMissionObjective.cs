/*
 * Completes a mission objective when the airplane enters this trigger with its roll lined up with
 * the trigger's own z rotation, and colours an arc to show whether it is lined up. Each frame,
 * setShadow makes a shadow copy the airplane's roll, and isGreen compares that shadow with the
 * trigger: green inside the tolerance, red outside. Activate must run first, because it shows the
 * shadow and sets the starting colour and green flag that Update only flips on a change. On entry,
 * a matching collider in an allowed airplane state either completes the objective or reports an
 * angle failure.
 */
using UnityEngine;

public class TriggerAngleMissionObjective : MissionObjective
{
    [SerializeField] private Airplane.State[] _airplaneStates;
    [SerializeField] private TriggerState _triggerState;
    [SerializeField] private string _colliderTag;
    [SerializeField] private string _airplaneTag;

    [SerializeField] private GameObject _shadow;
    [SerializeField] private Material _matGreen;
    [SerializeField] private Material _matRed;
    [SerializeField] private GameObject _arc;

    /// <summary>
    /// Tolerance in degrees for both the arc colour and the entry check; both comparisons are
    /// strict, so a difference of exactly 10 counts as outside.
    /// </summary>
    private float _maxAngleDifference = 10f;

    private string _tag;

    private readonly string AirplanecolliderTag = "AirplaneBody";

    /// <summary>
    /// Last airplane roll seen by setShadow; starting at 0 matches the shadow being zeroed in
    /// Awake.
    /// </summary>
    private float planeZrotation;

    private bool green = true;

    public enum TriggerState
    {
        Enter,
        Stay,
        Exit
    }

    public override void Activate()
    {
        base.Activate();
        _shadow.SetActive(true);
        setShadow();
        if (!isGreen())
        {
            _arc.GetComponent<Renderer>().material.color = new Color(0.9f, 0, 0, 0.7f);
            green = false;
            return;
        }

        _arc.GetComponent<Renderer>().material.color = new Color(0, 0.9f, 0, 0.7f);
        green = true;
    }

    private void Awake()
    {
        _tag = !string.IsNullOrEmpty(_colliderTag) ? _colliderTag : AirplanecolliderTag;
        // Zeroes the shadow's z, so its later rotation is exactly the sum of the deltas that
        // setShadow applies.
        _shadow.transform.Rotate(Vector3.forward, -_shadow.transform.rotation.eulerAngles.z);
        _shadow.SetActive(false);
    }
    
    private void OnTriggerEnter(Collider collider)
    {
        // The roll is negated as the shadow turns, so the gate is judged as its arc shows, e.g.
        // a plane at 30 meets a gate at 330 with a difference of 0.
        var airplaneRotation = -collider.transform.eulerAngles.z;
        var triggerRotation = transform.eulerAngles.z;
        var angle = Mathf.DeltaAngle(airplaneRotation, triggerRotation);
        CheckCompleted(TriggerState.Enter, collider, angle);
    }

    private void OnTriggerExit(Collider collider)
    {
    }

    private void OnTriggerStay(Collider collider)
    {
    }

    private void CheckCompleted(TriggerState triggerState, Collider collider)
    {
        if (
            Active &&
            !Completed &&
            collider.CompareTag(_tag) &&
            _airplane != null &&
            triggerState == _triggerState &&
            AirplaneStateValid(_airplane))
        {
            NotifyCompleted();
        }
    }
    private void CheckCompleted(TriggerState triggerState, Collider collider, float angle)
    {
        if (
            Active &&
            !Completed &&
            collider.CompareTag(_tag) &&
            _airplane != null &&
            triggerState == _triggerState &&
            AirplaneStateValid(_airplane))
        {
            // DeltaAngle gives the shortest signed difference, so values of -5 and 5 differ by 10
            // and fail.
            if (Mathf.Abs(angle) < _maxAngleDifference)
            {
                NotifyCompleted();
            }
            else
            {
                FindObjectOfType<LevelController>().ShowMissionFailAngle();
            }
            
        }
    }

    private bool AirplaneStateValid(Airplane airplane)
    {
        foreach (var state in _airplaneStates)
        {
            if (state == airplane.GetCurrentState())
            {
                return true;
            }
        }

        return false;
    }

    private void setShadow()
    {
        // Rotating by the old roll minus the new keeps the shadow at the negated roll: a plane at
        // 30 turns it to 330, and a later 35 turns it a further -5 to 325.
        var z = planeZrotation - _airplane.transform.rotation.eulerAngles.z;
        planeZrotation = _airplane.transform.rotation.eulerAngles.z;
        _shadow.transform.Rotate(Vector3.forward, z);
    }

    private bool isGreen()
    {
        float shadow = _shadow.transform.eulerAngles.z;
        float trigger = transform.eulerAngles.z;
        return Mathf.Abs(Mathf.DeltaAngle(shadow, trigger)) < _maxAngleDifference;
    }

    protected override void Update()
    {
        base.Update();
        if (_shadow != null)
        {
            if(_airplane != null){
                setShadow();
            // The material colour is only rewritten when the state flips, not every frame.
            if (green && !isGreen())
            {
                _arc.GetComponent<Renderer>().material.color = new Color(0.9f, 0, 0, 0.7f);
                green = false;
            }
            else if (!green && isGreen())
            {
                _arc.GetComponent<Renderer>().material.color = new Color(0, 0.9f, 0, 0.7f);
                green = true;
            }
            }
            
        }
    }
   
}
