// Stand-in for the UnityFS toolkit's Aircraft, LandingGear and SteerableNosewheel (an outside toolkit, not in
// src/; written from the callers in src/): flight readings of the rigidbody and control of the attachments.
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Aircraft : MonoBehaviour
{
	AircraftCamera _camera;

	public AircraftCamera AircraftCamera
	{
		get
		{
			if (_camera == null) _camera = GetComponentInChildren<AircraftCamera>(true) ?? FindObjectOfType<AircraftCamera>();
			return _camera;
		}
	}

	Vector3 Velocity { get { var rb = GetComponent<Rigidbody>(); return rb != null ? rb.velocity : Vector3.zero; } }

	void Start() { EnableControl(true); }

	public float GetAirspeedKnots() { return Velocity.magnitude * Conversions.MetersPerSecondToKnots; }
	public bool GetStopped() { return Velocity.magnitude < 0.2f; }
	/// <summary>Pitch, nose up positive.</summary>
	public float GetAttitudeDegrees() { return Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f)) * Mathf.Rad2Deg; }
	/// <summary>Roll, right wing down positive.</summary>
	public float GetBankDegrees() { return Mathf.Atan2(-transform.right.y, transform.up.y) * Mathf.Rad2Deg; }

	public void EnableControl(bool enable)
	{
		foreach (var a in GetComponentsInChildren<AircraftAttachment>(true)) a.SetControllable(enable);
	}

	internal static Rigidbody BodyOf(Component c)
	{
		for (Transform t = c.transform; t != null; t = t.parent)
		{
			var rb = t.GetComponent<Rigidbody>();
			if (rb != null) return rb;
		}
		return null;
	}
}

/// <summary>Each press of LandingGearController raises or lowers the gear: the wheel colliders below it switch.</summary>
public class LandingGear : AircraftAttachment
{
	[HideInInspector]
	public InputController LandingGearController = new InputController();
	public bool Retracted;

	void Update()
	{
		if (!LandingGearController.GetButtonPressed()) return;
		Retracted = !Retracted;
		foreach (var w in GetComponentsInChildren<WheelCollider>(true)) w.enabled = !Retracted;
	}
}

/// <summary>Turns its transform (and a wheel collider on it) about its up axis by input × MaxDeflectionDegrees.</summary>
public class SteerableNosewheel : AircraftAttachment
{
	public float MaxDeflectionDegrees = 30f;
	[HideInInspector]
	public InputController Controller = new InputController();
	Quaternion _rest;

	void Start() { _rest = transform.localRotation; }

	void Update()
	{
		float deflection = Controllable ? Controller.GetAxisInput() * MaxDeflectionDegrees : 0f;
		transform.localRotation = _rest * Quaternion.Euler(0f, deflection, 0f);
	}
}
