/*
 * Completes a mission objective when a collider with the chosen tag triggers this object in the
 * configured phase while the airplane is in an allowed state. All three trigger callbacks feed one
 * check. In angle mode, it first reports points that shrink as the airplane's roll moves away from
 * this object's roll.
 */
using System;
using UnityEngine;

public class AcrobaticMissionObjective : MissionObjective
{
    private readonly string AirplanecolliderTag = "AirplaneBody";

    [SerializeField] private Airplane.State[] _airplaneStates;
    [SerializeField] private TriggerState _triggerState;
    [SerializeField] private string _colliderTag;
    [SerializeField] private string _airplaneTag;
    private string _tag;

    [SerializeField] private bool _isAngle;
    [SerializeField] private float _maxDelta;

    public Action<float> EventPointsGained;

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
        // Falls back to the airplane body tag when no collider tag is set in the Inspector.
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
        // The state check must stay after the null test because it calls into the airplane.
        if (!Active || Completed || !collider.CompareTag(_tag) || _airplane == null || triggerState != _triggerState || !AirplaneStateValid(_airplane)) 
            return;
        
        if (_isAngle)
        {
            var angle = Mathf.Min(_maxDelta, Mathf.Abs(CheckAngle()));
            // Example: a max delta of 10 and a roll gap of -4 give 50 * (10 - 4) = 300 points, and
            // any gap of 10 or more gives 0.
            var points = 50f * (_maxDelta - angle);
            
            EventPointsGained?.Invoke(points);
        }

        NotifyCompleted(0);
    }

    private float CheckAngle()
    {
        float roll = transform.eulerAngles.z;
        float airplaneRoll = _airplane.transform.eulerAngles.z;

        // This is the signed shortest difference, so rolls of 350 and 10 degrees differ by 20, not
        // 340.
        return Mathf.DeltaAngle(roll, airplaneRoll);
    }

    private bool AirplaneStateValid(Airplane airplane)
    {
        foreach (var state in _airplaneStates)
        {
            if (state == airplane.GetCurrentState())
                return true;
        }

        return false;
    }
}
