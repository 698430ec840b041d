/*
 * Rotates a needle away from its starting local rotation by an angle interpolated linearly across
 * the value range. Init must run before SetNeedleValue, because it captures that starting rotation
 * and normalizes the axis. When cruise speed markers are assigned, Init also places them, and
 * SetNeedleValue can then flash an alert.
 */
using UnityEngine;

public class HudInstrumentNeedle : MonoBehaviour
{
    [SerializeField]
    private float _minValue;
    [SerializeField]
    private float _maxValue = 1F;
    [SerializeField]
    private float _minAngleDegrees;
    [SerializeField]
    private float _maxAngleDegrees = 360F;
    [SerializeField]
    private Vector3 _rotationAxis = new Vector3(0, 0, 1);
    [SerializeField]
    private SpeedHelper _cruiseSpeed;
    [SerializeField]
    private SpeedHelper _dangerSpeed;
    [SerializeField]
    private TweenAlpha _alertTween;

    private Quaternion _initialRotation = Quaternion.identity;

    public void Init()
    {
        _rotationAxis.Normalize();
        _initialRotation = this.gameObject.transform.localRotation;

        // Add the danger and cruise speed positions (only the airspeed needle has them)
        if (_cruiseSpeed == null) return;
        _cruiseSpeed.SetValues(App.User.SelectedAirplane, true, _maxValue, _minValue, _minAngleDegrees, _maxAngleDegrees);
        _dangerSpeed.SetValues(App.User.SelectedAirplane, false, _maxValue, _minValue, _minAngleDegrees, _maxAngleDegrees);
    }

    public void SetNeedleValue(float instrumentValue, float altitude)
    {
        var cruiseSpeed = App.User.SelectedAirplane.CruiseSpeedStart;
        // The alert plays while the value is below the plane's cruise start speed and the altitude
        // is above 10; otherwise it is rewound and disabled.
        if (_cruiseSpeed != null && instrumentValue < cruiseSpeed && altitude > 10f)
        {
            if (!_alertTween.enabled) _alertTween.PlayForward();
        }
        else if (_cruiseSpeed != null && _alertTween.enabled)
        {
            _alertTween.ResetToBeginning();
            _alertTween.enabled = false;
        }

        instrumentValue = Mathf.Clamp(instrumentValue, _minValue, _maxValue);
        var valueFraction = (instrumentValue - _minValue) / (_maxValue - _minValue);
        valueFraction = Mathf.Clamp(valueFraction, 0, 1);
        // With range 0 to 1 and angles 0 to 360, a value of 0.25 gives a fraction of 0.25 and 90
        // degrees.
        var angleDegrees = _minAngleDegrees + (_maxAngleDegrees - _minAngleDegrees) * valueFraction;

        // Resetting first makes the rotation absolute rather than adding to the previous angle.
        this.gameObject.transform.localRotation = _initialRotation;
        this.gameObject.transform.Rotate(_rotationAxis, angleDegrees);
    }
}
