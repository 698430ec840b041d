// Stand-in for UnityEngine's AnimationCurve and Keyframe (the engine is not rebuilt here): cubic Hermite curve
// through keys with in/out tangents. Assets give `{"keys":[{"time":0,"value":0,"inTangent":0,"outTangent":0}]}`.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		/// <summary>
		/// Unlike Unity's Keyframe, there are no tangent weights or weighted mode, so Evaluate uses
		/// plain unweighted Hermite segments.
		/// </summary>
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{ this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	[Serializable]
	public class AnimationCurve
	{
		/// <summary>
		/// A live public array here; Unity's keys property copies on get and set, so editing a
		/// fetched array there leaves the curve unchanged.
		/// </summary>
		public Keyframe[] keys = new Keyframe[0];
		public WrapMode preWrapMode, postWrapMode;

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = (Keyframe[])keys.Clone(); Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }

		public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) =>
			new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));

		public int length => keys.Length;
		public Keyframe this[int i] => keys[i];

		// Inserts in time order with smooth tangents (slope between the neighbours, flat at either end); -1 when a key
		// already sits at that time.
		public int AddKey(float time, float value)
		{
			int i = 0;
			while (i < keys.Length && keys[i].time < time) i++;
			if (i < keys.Length && keys[i].time == time) return -1;
			float tan = i > 0 && i < keys.Length ? (keys[i].value - keys[i - 1].value) / (keys[i].time - keys[i - 1].time) : 0f;
			return AddKey(new Keyframe(time, value, tan, tan));
		}
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < keys.Length && keys[i].time < key.time) i++;
			if (i < keys.Length && keys[i].time == key.time) return -1;
			var k = new Keyframe[keys.Length + 1];
			Array.Copy(keys, 0, k, 0, i);
			k[i] = key;
			Array.Copy(keys, i, k, i + 1, keys.Length - i);
			keys = k;
			return i;
		}

		public float Evaluate(float t)
		{
			if (keys == null || keys.Length == 0) return 0f;
			float t0 = keys[0].time, t1 = keys[keys.Length - 1].time, len = t1 - t0;
			if (len > 0f && (t < t0 || t > t1))
			{
				WrapMode m = t < t0 ? preWrapMode : postWrapMode;
				if (m == WrapMode.Loop) t = t0 + Mathf.Repeat(t - t0, len);
				else if (m == WrapMode.PingPong) t = t0 + Mathf.PingPong(t - t0, len);
			}
			if (t <= t0) return keys[0].value;
			if (t >= t1) return keys[keys.Length - 1].value;
			int i = 1;
			while (keys[i].time < t) i++;
			Keyframe a = keys[i - 1], b = keys[i];
			float dt = b.time - a.time;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}
}
