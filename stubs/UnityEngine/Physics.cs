// Stand-in for UnityEngine's Physics, RaycastHit, LayerMask, Collision and ContactPoint (the engine is not rebuilt
// here): rays and overlaps against collider world AABBs; Simulate runs one fixed step: wheels, integration,
// push-out of bodies from static solids, and the collision and trigger messages.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
	}

	public struct ContactPoint
	{
		public Vector3 point, normal;
		public Collider thisCollider, otherCollider;
	}

	public class Collision
	{
		public Vector3 relativeVelocity;
		public Collider collider;
		public ContactPoint[] contacts = new ContactPoint[0];
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	public struct LayerMask
	{
		/// <summary>
		/// Only these built-in names are known, so a layer named in the project's settings gives -1
		/// here, unlike Unity, which reads those settings.
		/// </summary>
		static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "Terrain" };
		[SerializeField] int m_Mask;
		public static implicit operator int(LayerMask m) { return m.m_Mask; }
		public static implicit operator LayerMask(int v) { return new LayerMask { m_Mask = v }; }
		public static int NameToLayer(string name) { int i = System.Array.IndexOf(Names, name); return string.IsNullOrEmpty(name) ? -1 : i; }
		public static int GetMask(params string[] names)
		{
			int m = 0;
			foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		sealed class RefEq : IEqualityComparer<(Collider, Collider)>
		{
			public bool Equals((Collider, Collider) a, (Collider, Collider) b) { return ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2); }
			public int GetHashCode((Collider, Collider) p) { return RuntimeHelpers.GetHashCode(p.Item1) * 31 + RuntimeHelpers.GetHashCode(p.Item2); }
		}
		static HashSet<(Collider, Collider)> _triggers = new HashSet<(Collider, Collider)>(new RefEq());
		static Dictionary<(Collider, Collider), Collision> _contacts = new Dictionary<(Collider, Collider), Collision>(new RefEq());
		static List<Collider> _snapshot;

		/// <summary>Forgets the current touching pairs and restores gravity (for a fresh run).</summary>
		public static void Reset() { _triggers.Clear(); _contacts.Clear(); gravity = new Vector3(0f, -9.81f, 0f); }

		static List<Collider> Live()
		{
			if (_snapshot != null) return _snapshot;
			var l = new List<Collider>();
			foreach (var c in Object.FindObjectsOfType<Collider>())
				if (c != null && c.enabled && c.gameObject.activeInHierarchy) l.Add(c);
			return l;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, out hitInfo, maxDistance, layerMask, null, true);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, null, true);
		}

		// Nearest hit of a ray on collider AABBs (slab test); rays starting inside a box do not hit it. Wheel colliders
		// are not hit; colliders of `skip` (a body) are left out.
		internal static bool Cast(Vector3 o, Vector3 d, out RaycastHit hit, float max, int mask, Rigidbody skip, bool triggers)
		{
			hit = default(RaycastHit);
			d = d.normalized;
			float best = max;
			bool found = false;
			float[] O = { o.x, o.y, o.z }, D = { d.x, d.y, d.z };
			foreach (var c in Live())
			{
				if (c is WheelCollider || (!triggers && c.isTrigger) || (mask & (1 << c.gameObject.layer)) == 0) continue;
				if (skip != null && c.attachedRigidbody == skip) continue;
				// Every collider is tested as its world-aligned box, so spheres, capsules and
				// rotated boxes can be hit where Unity, which tests the real shape, would miss
				// them.
				Bounds b = c.bounds;
				float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
				float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
				int axis = -1;
				bool miss = false;
				for (int k = 0; k < 3 && !miss; k++)
				{
					if (Mathf.Abs(D[k]) < 1e-9f) { miss = O[k] < lo[k] || O[k] > hi[k]; continue; }
					float a = (lo[k] - O[k]) / D[k], e = (hi[k] - O[k]) / D[k];
					if (a > e) { float s = a; a = e; e = s; }
					if (a > t0) { t0 = a; axis = k; }
					if (e < t1) t1 = e;
					miss = t0 > t1;
				}
				if (miss || axis < 0 || t0 < 0f || t0 > best) continue;
				best = t0; found = true;
				Vector3 n = Vector3.zero;
				float sgn = D[axis] > 0 ? -1f : 1f;
				if (axis == 0) n.x = sgn; else if (axis == 1) n.y = sgn; else n.z = sgn;
				hit = new RaycastHit { point = o + d * t0, normal = n, distance = t0, collider = c };
			}
			return found;
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y && a.min.z <= b.max.z && a.max.z >= b.min.z;
		}

		/// <summary>One physics step: wheels, then bodies, then contacts and their messages.</summary>
		public static void Simulate(float step)
		{
			var all = Live();
			_snapshot = all;
			try
			{
				foreach (var c in all) { var w = c as WheelCollider; if (w != null) w.Step(step); }
				foreach (var rb in Object.FindObjectsOfType<Rigidbody>())
					if (rb != null && rb.gameObject.activeInHierarchy) rb.Integrate(step);
				Contacts(all);
			}
			finally { _snapshot = null; }
		}

		static void Contacts(List<Collider> all)
		{
			int n = all.Count;
			var rbs = new Rigidbody[n];
			var bs = new Bounds[n];
			for (int i = 0; i < n; i++) { rbs[i] = all[i].attachedRigidbody; bs[i] = all[i].bounds; }
			var trig = new HashSet<(Collider, Collider)>(new RefEq());
			var coll = new Dictionary<(Collider, Collider), Collision>(new RefEq());
			for (int i = 0; i < n; i++)
				for (int j = i + 1; j < n; j++)
				{
					Rigidbody ri = rbs[i], rj = rbs[j];
					if ((ri == null && rj == null) || ReferenceEquals(ri, rj) || !Overlap(bs[i], bs[j])) continue;
					Collider a = all[i], b = all[j];
					if (a.isTrigger || b.isTrigger)
					{
						if (!(a is WheelCollider) && !(b is WheelCollider)) trig.Add((a, b));
						continue;
					}
					if (ri == null || ri.isKinematic) { var t = a; a = b; b = t; var r = ri; ri = rj; rj = r; }
					// Pairs of two non-kinematic bodies are skipped, so they neither push apart
					// nor get collision messages, unlike Unity, which resolves and reports them.
					if (ri == null || ri.isKinematic || (rj != null && !rj.isKinematic) || b is WheelCollider) continue;
					Bounds ba = a.bounds, bb = b.bounds;
					if (!Overlap(ba, bb)) continue;
					float[] pen = { ba.max.x - bb.min.x, bb.max.x - ba.min.x, ba.max.y - bb.min.y, bb.max.y - ba.min.y, ba.max.z - bb.min.z, bb.max.z - ba.min.z };
					int k = 0;
					for (int q = 1; q < 6; q++) if (pen[q] < pen[k]) k = q;
					Vector3 nrm = Vector3.zero;
					float s = k % 2 == 0 ? -1f : 1f;
					if (k < 2) nrm.x = s; else if (k < 4) nrm.y = s; else nrm.z = s;
					Vector3 v = ri.velocity;
					if (!(a is WheelCollider))
					{
						ri.transform.position += nrm * pen[k];
						float vn = Vector3.Dot(v, nrm);
						// The velocity into the surface is dropped and 95% of the rest is kept, so
						// (3, -4, 0) against normal (0, 1, 0) becomes (2.85, 0, 0), and spin is
						// cut by 10%; no friction or bounce from physic materials is applied,
						// unlike Unity's solver.
						if (vn < 0f) ri.velocity = (v - nrm * vn) * 0.95f;
						ri.angularVelocity *= 0.9f;
					}
					Vector3 lo = Vector3.Max(ba.min, bb.min), hi = Vector3.Min(ba.max, bb.max);
					coll[(a, b)] = new Collision
					{
						relativeVelocity = v, collider = b,
						contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = nrm, thisCollider = a, otherCollider = b } }
					};
				}
			var msgs = new List<(Component, string, object)>();
			foreach (var p in trig)
			{
				string m = _triggers.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
				msgs.Add((p.Item1, m, p.Item2)); msgs.Add((p.Item2, m, p.Item1));
			}
			foreach (var p in _triggers)
				if (!trig.Contains(p) && p.Item1 != null && p.Item2 != null) { msgs.Add((p.Item1, "OnTriggerExit", p.Item2)); msgs.Add((p.Item2, "OnTriggerExit", p.Item1)); }
			foreach (var kv in coll)
			{
				string m = _contacts.ContainsKey(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter";
				msgs.Add((kv.Key.Item1, m, kv.Value)); msgs.Add((kv.Key.Item2, m, Mirror(kv.Value, kv.Key.Item1)));
			}
			foreach (var kv in _contacts)
				if (!coll.ContainsKey(kv.Key) && kv.Key.Item1 != null && kv.Key.Item2 != null)
				{
					msgs.Add((kv.Key.Item1, "OnCollisionExit", new Collision { collider = kv.Key.Item2, relativeVelocity = kv.Value.relativeVelocity }));
					msgs.Add((kv.Key.Item2, "OnCollisionExit", new Collision { collider = kv.Key.Item1, relativeVelocity = -kv.Value.relativeVelocity }));
				}
			_triggers = trig; _contacts = coll;
			foreach (var m in msgs) Send(m.Item1, m.Item2, m.Item3);
		}

		static Collision Mirror(Collision c, Collider other)
		{
			var cp = c.contacts[0];
			return new Collision
			{
				relativeVelocity = -c.relativeVelocity, collider = other,
				contacts = new[] { new ContactPoint { point = cp.point, normal = -cp.normal, thisCollider = cp.otherCollider, otherCollider = cp.thisCollider } }
			};
		}

		// Unity sends these to the collider's object and to its rigidbody's object.
		static void Send(Component c, string msg, object arg)
		{
			if (c == null) return;
			GameObject g = c.gameObject;
			if (g.activeInHierarchy) g.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
			var rb = ((Collider)c).attachedRigidbody;
			if (rb != null && rb.gameObject != g && rb.gameObject.activeInHierarchy) rb.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
