// Stand-in for the UnityFS toolkit's Wing and ControlSurface (an outside toolkit, not in src/; written from the
// callers in src/ and Aerofoil.cs): a lifting surface (chord along forward, span along right, lift along up) that
// applies lift, drag and pitching moment at its position each fixed step from the local airflow.
using UnityEngine;

public class Wing : AircraftAttachment
{
	const float AirDensity = 1.225f;
	/// <summary>Coefficient curves over angle of attack in degrees; without one (or with empty curves) a thin-aerofoil model with a 15° stall is used.</summary>
	public Aerofoil Aerofoil;
	/// <summary>Planform area, m².</summary>
	public float Area = 8f;
	public float AspectRatio = 7f;
	public float IncidenceDegrees = 2f;

	public float AngleOfAttack { get; private set; }

	void FixedUpdate()
	{
		var rb = Aircraft.BodyOf(this);
		if (rb == null) return;
		Vector3 right = transform.right, v = rb.GetPointVelocity(transform.position);
		v -= right * Vector3.Dot(v, right);
		float speed = v.magnitude;
		if (speed < 0.1f) return;
		float aoa = Mathf.Atan2(-Vector3.Dot(v, transform.up), Vector3.Dot(v, transform.forward)) * Mathf.Rad2Deg + IncidenceDegrees;
		foreach (var s in GetComponentsInChildren<ControlSurface>()) aoa += s.AngleOfAttackChange;
		aoa = Mathf.Repeat(aoa + 180f, 360f) - 180f;
		AngleOfAttack = aoa;
		float cl, cd, cm = 0f;
		var foil = Aerofoil != null ? Aerofoil : GetComponent<Aerofoil>();
		if (foil != null && foil.CL != null && foil.CL.length > 0)
		{
			cl = foil.CL.Evaluate(aoa);
			cd = foil.CD != null && foil.CD.length > 0 ? foil.CD.Evaluate(aoa) : Induced(cl);
			if (foil.CM != null && foil.CM.length > 0) cm = foil.CM.Evaluate(aoa);
		}
		else
		{
			float radians = aoa * Mathf.Deg2Rad, sin = Mathf.Sin(radians);
			cl = Mathf.Abs(aoa) <= 15f || Mathf.Abs(aoa) >= 165f ? 2f * Mathf.PI * AspectRatio / (AspectRatio + 2f) * Mathf.Sin(radians) * Mathf.Sign(Mathf.Cos(radians)) : 0.9f * Mathf.Sin(2f * radians);
			cd = Induced(cl) + (Mathf.Abs(aoa) > 15f ? 1.2f * sin * sin : 0f);
		}
		float q = 0.5f * AirDensity * speed * speed * Area;
		Vector3 dir = v / speed;
		rb.AddForceAtPosition(Vector3.Cross(dir, right) * (cl * q) - dir * (cd * q), transform.position);
		if (cm != 0f) rb.AddTorque(-right * (cm * q * Mathf.Sqrt(Area / AspectRatio)));
	}

	float Induced(float cl) { return 0.025f + cl * cl / (Mathf.PI * AspectRatio * 0.8f); }
}

/// <summary>
/// A movable surface on its wing's object or a child of it: input × MaxDeflectionDegrees (sign chosen per surface;
/// positive raises lift) × Effectiveness is added to the wing's angle of attack while the aircraft is controllable.
/// </summary>
public class ControlSurface : AircraftAttachment
{
	public float MaxDeflectionDegrees = 20f;
	public float Effectiveness = 0.5f;
	[HideInInspector]
	public InputController Controller = new InputController();
	Quaternion _rest;

	public float DeflectionDegrees { get { return Controllable ? Controller.GetAxisInput() * MaxDeflectionDegrees : 0f; } }
	public float AngleOfAttackChange { get { return DeflectionDegrees * Effectiveness; } }

	void Start() { _rest = transform.localRotation; }

	void Update()
	{
		if (GetComponent<Wing>() == null) transform.localRotation = _rest * Quaternion.Euler(-DeflectionDegrees, 0f, 0f);
	}
}
