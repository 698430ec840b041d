// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider and BoxCollider2D
// (the engine is not rebuilt here): shapes reduced to their world axis-aligned bounds, which Physics uses for every
// test; the 2D box only holds its size (no 2D physics runs).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true, isTrigger;

		public virtual Bounds bounds { get { return Box(Vector3.zero, Vector3.one * 0.5f); } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					var rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		// World AABB of a local box (centre, half extents) under this transform.
		protected Bounds Box(Vector3 c, Vector3 e)
		{
			Vector3 min = Vector3.one * float.MaxValue, max = -min;
			for (int k = 0; k < 8; k++)
			{
				Vector3 p = transform.TransformPoint(c + new Vector3((k & 1) == 0 ? -e.x : e.x, (k & 2) == 0 ? -e.y : e.y, (k & 4) == 0 ? -e.z : e.z));
				min = Vector3.Min(min, p); max = Vector3.Max(max, p);
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
		protected float MaxScale { get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds { get { return Box(center, size * 0.5f); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * MaxScale)); } }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		public int direction = 1;
		public override Bounds bounds
		{
			get
			{
				float r = radius, h = Mathf.Max(height * 0.5f, radius);
				return Box(center, direction == 0 ? new Vector3(h, r, r) : direction == 2 ? new Vector3(r, r, h) : new Vector3(r, h, r));
			}
		}
	}

	public class BoxCollider2D : Behaviour
	{
		public Vector2 size = Vector2.one;
	}
}
