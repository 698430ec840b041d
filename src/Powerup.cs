/*
 * Base for a powerup effect on the airplane, driven by a three-state machine. Activate shows the
 * object and turns on particle emission. The Stop coroutine turns emission off, waits for the
 * particles to fade, then hides the object and sets the requested final state. Pausing stops the
 * effect but leaves the state ACTIVE so that resuming can start it again. Leaving Flying stops it
 * as INACTIVE, and a crash resets it at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Powerup : MonoBehaviour
{
    public enum State
    {
        ACTIVE,
        STOPPING,
        INACTIVE,
    }
    protected State _state = State.INACTIVE;

    public virtual string Name 
    {
        // Subclasses have to override this, because the base getter throws.
        get { throw new System.NotImplementedException(); }
    }

    public virtual void Reset()
    {
        _state = State.INACTIVE;
        gameObject.SetActive(false);
    }

    public void OnPause()
    {
        if (_state == State.ACTIVE)
        {
            StartCoroutine(Stop(0f, 0.5f, State.ACTIVE));
        }
    }

    public void OnResume()
    {
        if (_state == State.ACTIVE)
        {
            Activate();
        }
    }

    public virtual void Toggle(Airplane.State currentAirplaneState)
    {
        // Starts the powerup only from INACTIVE while flying; this base version never turns it
        // off.
        if (_state == State.INACTIVE && currentAirplaneState == Airplane.State.Flying)
        {
            Activate();
        }
    }

    public void OnAirplaneStateChange(Airplane.State previous, Airplane.State current)
    {
        if (_state == State.ACTIVE && current != Airplane.State.Flying)
        {
            StartCoroutine(Stop(0f, 0.5f, State.INACTIVE));
        }

        if (current == Airplane.State.Crashed)
        {
            // Reset deactivates the game object, and that also halts the Stop coroutine started
            // just above.
            Reset();
        }
    }

    protected virtual void Activate()
    {
        _state = State.ACTIVE;
        gameObject.SetActive(true);
        var particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in particleSystems)
        {
            particleSystem.enableEmission = true;
        }
    }

    protected IEnumerator Stop(float waitTime, float particleFadeTime, State finalState)
    {
        if (waitTime > 0f)
            yield return new WaitForSeconds(waitTime);

        var particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in particleSystems)
        {
            particleSystem.enableEmission = false;
        }

        yield return new WaitForSeconds(particleFadeTime);

        gameObject.SetActive(false);
        _state = finalState;
    }
}
