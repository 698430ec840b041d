/*
 * Mission objective that completes once the referenced airplane's airspeed in knots reaches
 * _targetSpeed.
 */
using UnityEngine;

public class SpeedMissionObjective : MissionObjective
{
    [SerializeField]
    private float _targetSpeed;
    [SerializeField]
    private string _airplaneTag;
    public override void Activate()
    {
        base.Activate();
    }

    protected override void Update()
    {
        base.Update();
        // Checked every frame after the base update, but only while the objective is active, not
        // completed, and has an airplane.
        if(Active && !Completed && _airplane != null && _airplane.Aircraft.GetAirspeedKnots() >= _targetSpeed)
        {
            NotifyCompleted(0);
        }
    }
}
