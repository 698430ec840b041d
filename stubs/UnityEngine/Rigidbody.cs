// Stand-in for UnityEngine's Rigidbody (the engine is not rebuilt here): a rigid body moved by Physics.Simulate
// each fixed step (gravity, drag, semi-implicit Euler for position and rotation about the centre of mass).

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public class Rigidbody : Component
	{
		public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f;
		public bool useGravity = true, isKinematic;
		public Vector3 velocity, angularVelocity;
		[SerializeField] Vector3 _centerOfMass, _inertiaTensor;
		bool _comSet, _inertiaSet;
		Vector3 _force, _torque, _unitInertia, _shapeCenter;

		public Vector3 centerOfMass { get { return _comSet ? _centerOfMass : ShapeCenter(); } set { _centerOfMass = value; _comSet = true; } }
		public Vector3 worldCenterOfMass { get { return transform.position + transform.rotation * centerOfMass; } }
		public Vector3 inertiaTensor
		{
			get { return _inertiaSet || _inertiaTensor != Vector3.zero ? _inertiaTensor : Vector3.Scale(UnitInertia(), Vector3.one * mass); }
			set { _inertiaTensor = value; _inertiaSet = true; }
		}
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void MoveRotation(Quaternion r) { transform.rotation = r; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.Force: _force += force; break;
				case ForceMode.Acceleration: _force += force * mass; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.Force: _torque += torque; break;
				case ForceMode.Acceleration: _torque += ApplyInertia(torque, false); break;
				case ForceMode.Impulse: angularVelocity += ApplyInertia(torque, true); break;
				default: angularVelocity += torque; break;
			}
		}

		public void AddForceAtPosition(Vector3 force, Vector3 point, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(point - worldCenterOfMass, force), mode);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass); }

		// World-space torque to angular acceleration (inverse = true) or the reverse, via the body-axis inertia.
		Vector3 ApplyInertia(Vector3 v, bool inverse)
		{
			// Principal axes are taken as the body's own axes here; Unity also turns the inertia
			// tensor by inertiaTensorRotation, which this stub does not have.
			Quaternion r = transform.rotation;
			Vector3 l = Quaternion.Inverse(r) * v, i = inertiaTensor;
			l = inverse ? new Vector3(l.x / Mathf.Max(i.x, 1e-6f), l.y / Mathf.Max(i.y, 1e-6f), l.z / Mathf.Max(i.z, 1e-6f)) : Vector3.Scale(l, i);
			return r * l;
		}

		// The body's colliders as a local box: its centre, and the box inertia per kg.
		void LocalBox(out Vector3 min, out Vector3 max)
		{
			min = Vector3.one * float.MaxValue; max = -min;
			foreach (var c in GetComponentsInChildren<Collider>())
			{
				if (c.attachedRigidbody != this || c.isTrigger || c is WheelCollider) continue;
				Bounds b = c.bounds;
				for (int k = 0; k < 8; k++)
				{
					Vector3 p = transform.InverseTransformPoint(new Vector3((k & 1) == 0 ? b.min.x : b.max.x, (k & 2) == 0 ? b.min.y : b.max.y, (k & 4) == 0 ? b.min.z : b.max.z));
					min = Vector3.Min(min, p); max = Vector3.Max(max, p);
				}
			}
			if (min.x > max.x) { min = -Vector3.one * 0.5f; max = Vector3.one * 0.5f; }
		}
		Vector3 ShapeCenter() { Shape(); return _shapeCenter; }
		Vector3 UnitInertia() { Shape(); return _unitInertia; }
		void Shape()
		{
			// The collider box is measured once and cached, so colliders added, removed or resized
			// later never change the default centre of mass or inertia; Unity recomputes them when
			// colliders change unless they were set by hand.
			if (_unitInertia != Vector3.zero) return;
			Vector3 a, b; LocalBox(out a, out b);
			Vector3 s = b - a;
			_shapeCenter = (a + b) * 0.5f;
			_unitInertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) / 12f;
		}

		internal void Integrate(float dt)
		{
			if (isKinematic) { _force = _torque = Vector3.zero; return; }
			Vector3 com = worldCenterOfMass, localCom = centerOfMass;
			if (useGravity) velocity += Physics.gravity * dt;
			velocity += _force / mass * dt;
			velocity *= 1f / (1f + drag * dt);
			angularVelocity += ApplyInertia(_torque, true) * dt;
			angularVelocity *= 1f / (1f + angularDrag * dt);
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			_force = _torque = Vector3.zero;
			com += velocity * dt;
			Quaternion r = transform.rotation;
			float w = angularVelocity.magnitude;
			if (w > 1e-7f) r = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * r;
			float n = Mathf.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
			r = new Quaternion(r.x / n, r.y / n, r.z / n, r.w / n);
			transform.rotation = r;
			transform.position = com - r * localCom;
		}
	}
}
