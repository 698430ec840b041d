// Stand-in for UnityEngine's WheelCollider, WheelHit and JointSpring (the engine is not rebuilt here): a raycast
// wheel; each fixed step it casts down, pushes its rigidbody off the ground (along the hit normal) with a spring-damper and applies tyre friction.
namespace UnityEngine
{
	public struct JointSpring { public float spring, damper; }

	public struct WheelHit
	{
		public float force;
		public Collider collider;
	}

	public class WheelCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, suspensionDistance = 0.3f, brakeTorque;
		public JointSpring suspensionSpring = new JointSpring { spring = 35000f, damper = 4500f };
		WheelHit _hit;
		bool _grounded;

		public bool isGrounded { get { return _grounded && enabled && gameObject.activeInHierarchy; } }
		public bool GetGroundHit(out WheelHit hit) { hit = _hit; return isGrounded; }
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * MaxScale)); } }

		internal void Step(float dt)
		{
			_grounded = false;
			var rb = attachedRigidbody;
			if (rb == null || rb.isKinematic) return;
			Vector3 up = transform.up, c = transform.TransformPoint(center);
			float reach = suspensionDistance + radius;
			RaycastHit h;
			// Cast from one radius above the centre so a fully compressed wheel still finds the ground.
			if (!Physics.Cast(c + up * radius, -up, out h, reach + radius, Physics.DefaultRaycastLayers, rb, false)) return;
			Vector3 p = h.point, v = rb.GetPointVelocity(p);
			float compression = reach + radius - h.distance;
			float fn = suspensionSpring.spring * compression - suspensionSpring.damper * Vector3.Dot(v, h.normal);
			// Bottomed out: the stop takes the point's speed into the ground (a quarter of the body per step).
			if (compression > suspensionDistance) fn += Mathf.Max(0f, -Vector3.Dot(v, h.normal)) * rb.mass * 0.25f / dt;
			fn = Mathf.Max(0f, fn);
			Vector3 fwd = transform.forward;
			fwd = (fwd - h.normal * Vector3.Dot(fwd, h.normal)).normalized;
			Vector3 side = Vector3.Cross(h.normal, fwd);
			float vf = Vector3.Dot(v, fwd), vs = Vector3.Dot(v, side);
			float share = fn / Mathf.Max(Physics.gravity.magnitude, 1f) / dt * 0.5f;
			float roll = Mathf.Clamp(-vf * share, -(0.02f * fn + brakeTorque / radius), 0.02f * fn + brakeTorque / radius);
			roll = Mathf.Clamp(roll, -0.9f * fn, 0.9f * fn);
			float lat = Mathf.Clamp(-vs * share, -fn, fn);
			rb.AddForceAtPosition(h.normal * fn + fwd * roll + side * lat, p);
			_grounded = true;
			_hit = new WheelHit { force = fn, collider = h.collider };
		}
	}
}
