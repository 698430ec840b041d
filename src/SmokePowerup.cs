using UnityEngine;

public class SmokePowerup : Powerup
{

    public override string Name
    {
        get { return "Smoke Powerup"; }
    }

    /// <summary>
    /// Starts only from INACTIVE while flying. From ACTIVE it switches to STOPPING at once (to
    /// INACTIVE while its object is inactive), so toggling during the stop does nothing.
    /// </summary>
    public override void Toggle(Airplane.State currentAirplaneState)
    {
        if (_state == State.INACTIVE && currentAirplaneState == Airplane.State.Flying)
        {
            Activate();
        }
        else if (_state == State.ACTIVE)
        {
            if(!gameObject.activeInHierarchy)
            {
               // An inactive object runs no coroutine, so it ends at once as Stop would.
               Debug.Log("attempt to stop while inactive"); 
               Reset();
               return;
            }
            _state = State.STOPPING;

            StartCoroutine(Stop(0,0.5f,State.INACTIVE));
        }
    }
}
