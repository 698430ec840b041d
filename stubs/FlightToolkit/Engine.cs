// Stand-in for the UnityFS toolkit's Engine (an outside toolkit, not in src/; written from the callers in src/):
// started by EngineStartController, it spools toward the throttle and pushes its rigidbody along its forward axis.
using UnityEngine;

public class Engine : AircraftAttachment
{
	/// <summary>Thrust at full throttle, N.</summary>
	public float MaxThrust = 4000f;
	/// <summary>Seconds to spool from stopped to full power.</summary>
	public float SpoolSeconds = 2f;
	[HideInInspector]
	public InputController EngineStartController = new InputController();
	[HideInInspector]
	public InputController ThrottleController = new InputController();
	float _power;
	bool _reverse;

	/// <summary>A reversed engine pushes backwards (engine failure).</summary>
	public void Reverse(bool reverse) { _reverse = reverse; }

	public void Stop(bool immediate)
	{
		if (immediate) _power = 0f;
	}

	void FixedUpdate()
	{
		float target = EngineStartController.GetButton() ? Mathf.Clamp01(ThrottleController.GetAxisInput()) : 0f;
		_power = Mathf.MoveTowards(_power, target, Time.fixedDeltaTime / Mathf.Max(SpoolSeconds, 0.01f));
		var rb = Aircraft.BodyOf(this);
		if (rb != null && _power > 0f) rb.AddForceAtPosition(transform.forward * (MaxThrust * _power * (_reverse ? -1f : 1f)), transform.position);
	}
}
