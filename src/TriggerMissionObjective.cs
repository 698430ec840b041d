/*
 * Completes a mission objective when a collider with the chosen tag raises the configured trigger
 * event while the objective is active and unfinished and the airplane is in one of the listed
 * states. The tag falls back to the airplane body tag when none is set. Stay is checked on every
 * physics step of the overlap, so that mode completes on the first step where the airplane's state
 * matches.
 */
using UnityEngine;

public class TriggerMissionObjective : MissionObjective
{
    [SerializeField] private Airplane.State[] _airplaneStates;
    [SerializeField] private TriggerState _triggerState;
    [SerializeField] private string _colliderTag;
    [SerializeField] private string _airplaneTag;

    private string _tag;

    private readonly string AirplanecolliderTag = "AirplaneBody";

    public enum TriggerState
    {
        Enter,
        Stay,
        Exit
    }

    public override void Activate()
    {
        base.Activate();
    }
    
    private void Awake()
    {
        _tag = !string.IsNullOrEmpty(_colliderTag) ? _colliderTag : AirplanecolliderTag;
    }

    private void OnTriggerEnter(Collider collider)
    {
        CheckCompleted(TriggerState.Enter, collider);
    }

    private void OnTriggerExit(Collider collider)
    {
        CheckCompleted(TriggerState.Exit, collider);
    }

    private void OnTriggerStay(Collider collider)
    {
        CheckCompleted(TriggerState.Stay, collider);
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

    private bool AirplaneStateValid(Airplane airplane)
    {
        // An empty state list means the objective can never complete.
        foreach (var state in _airplaneStates)
        {
            if (state == airplane.GetCurrentState())
            {
                return true;
            }
        }

        return false;
    }
}
