/*
 * Keyboard steering for the airplane. Each CalulateAerofoils call eases the stored surfaces toward
 * their targets using configured smoothing factors, and Calibrate clears the input axes and the
 * stored state.
 */
using UnityEngine;

public class KeyboardAirplaneController : AirplaneController
{
	private float _aileron;

	private float _rudder;

	private float _elevator;

	private float _rudderTilt;

	public override void SetRudder(float value)
	{
		_rudderTilt = value;
	}

	public override void Calibrate()
	{
		Input.ResetInputAxes();
		_aileron = 0f;
		_rudder = 0f;
		_elevator = 0f;
		_rudderTilt = 0f;
	}

	protected override void CalulateAerofoils(out float aileron, out float elevator, out float rudder)
	{
		float horizontal = Input.GetAxis("Horizontal");
		float vertical = Input.GetAxis("Vertical");
		float attitudeSine = Mathf.Sin(Airplane.Aircraft.GetAttitudeDegrees() * Mathf.Deg2Rad);
		// Subtracting the sine of attitude pulls the nose toward level; at 30 degrees with no
		// input, the target is -0.5.
		float elevatorTarget = vertical - attitudeSine;
		_aileron = Mathf.Lerp(_aileron, horizontal, Airplane.Config.AileronSmooth);
		_elevator = Mathf.Lerp(_elevator, elevatorTarget, Airplane.Config.ElevatorSmooth);
		// The rudder follows the last SetRudder value, not a key axis.
		_rudder = Mathf.Lerp(_rudder, _rudderTilt, Airplane.Config.RudderSmooth);
		aileron = _aileron;
		elevator = _elevator;
		rudder = _rudder;
		Airplane.Steer(aileron);
	}
}
