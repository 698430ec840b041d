/*
 * Base class for input sources that fly an Airplane. Its public methods forward engine, brake,
 * gear, throttle and powerup commands to the assigned Airplane, and each does nothing while none
 * is assigned. On every physics step, unless paused, FixedUpdate asks the subclass for aileron,
 * elevator and rudder values and passes them to Airplane.SetAerofoils. Pause and Resume only gate
 * that per-step surface update; the forwarded commands still work while paused. Subclasses supply
 * Calibrate, SetRudder and the surface calculation.
 */
using System;
using UnityEngine;

public abstract class AirplaneController : MonoBehaviour
{
    /// <summary>
    /// Inspector-set tuning values exposed as read-only properties; nothing in this class reads
    /// them, so their meaning lies in the subclasses that do.
    /// </summary>
    [Serializable]
    public class ControllerConfig
    {
        public float AileronSmooth
        {
            get { return _aileronSmooth; }
        }
        public float ElevatorSmooth
        {
            get { return _elevatorSmooth; }
        }
        public float RudderSmooth
        {
            get { return _rudderSmooth; }
        }
        public float RudderFactor
        {
            get { return _rudderFactor; }
        }
        public float RollMultiplier
        {
            get { return _rollMultiplier; }
        }
        public float PitchMultiplier
        {
            get { return _pitchMultiplier; }
        }

        [SerializeField]
        private float _aileronSmooth = 0.1f;

        [SerializeField]
        private float _elevatorSmooth = 0.1f;

        [SerializeField]
        private float _rudderSmooth = 0.1f;

        [SerializeField]
        private float _rudderFactor = 0.2f;

        [SerializeField]
        private float _rollMultiplier = 1.6f;

        [SerializeField]
        private float _pitchMultiplier = 2.0f;

    }

    public Airplane Airplane { get; set; }

    /// <summary>
    /// Unlike the command methods this has no null guard, so reading it before Airplane is assigned
    /// throws.
    /// </summary>
    public string PowerUpName
    {
        get
        {
            return Airplane.PowerUpName;
        }
    }

    public void StartEngines()
    {
        if (Airplane != null)
        {
            Airplane.StartEngines();
        }
    }

    public void StopEngines()
    {
        if (Airplane != null)
        {
            Airplane.StopEngines();
        }
    }

    public void TogglePowerUp()
    {
        if (Airplane != null)
        {
            Airplane.TogglePowerUp();
        }
    }

    public void ActivateWheelsBrake()
    {
        if (Airplane != null)
        {
            Airplane.ActivateWheelsBrake();
        }
    }

    public void ReleaseWheelsBrake()
    {
        if (Airplane != null)
        {
            Airplane.ReleaseWheelsBrake();
        }
    }

    public void OpenLandingGear()
    {
        if (Airplane != null)
        {
            Airplane.OpenLandingGear();
        }
    }

    public void CloseLandingGear()
    {
        if (Airplane != null)
        {
            Airplane.CloseLandingGear();
        }
    }

    public void SetThrottle(float value)
    {
        if (Airplane != null)
        {
            Airplane.SetThrottle(value);
        }
    }

    public abstract void Calibrate();

    public abstract void SetRudder(float value);

    private bool _paused = false;

    public void Pause()
    {
        _paused = true;
    }

    public void Resume()
    {
        _paused = false;
    }

    /// <summary>
    /// Called once per physics step; implementations return the three control-surface values
    /// through the out parameters.
    /// </summary>
    protected abstract void CalulateAerofoils(out float aileron, out float elevator, out float rudder);

    private void FixedUpdate()
    {
        // While paused, no new values reach SetAerofoils.
        if (_paused) return;
        
        if (Airplane != null)
        {
            float aileron, elevator, rudder;  
            CalulateAerofoils(out aileron, out elevator, out rudder);
            Airplane.SetAerofoils(aileron, elevator, rudder);
        }
    }
}
