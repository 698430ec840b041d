// Stand-in for UnityEngine's legacy Animation, AnimationClip and AnimationState (the engine is not rebuilt here):
// a playing state's time runs with Time.time at its speed; nothing is sampled and no event fires.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		// Blank placeholder; an asset may give its length in seconds.
		public float m_Length = 1f;
		public WrapMode wrapMode;
		public float length => m_Length;
	}

	public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public float speed = 1f, weight;
		public WrapMode wrapMode;
		bool _enabled;
		float _time, _stamp;

		internal AnimationState(AnimationClip clip, string name, WrapMode wrapMode) { this.clip = clip; this.name = name; this.wrapMode = wrapMode; }

		public float length => clip != null ? clip.length : 0f;

		// Brings time up to Time.time; a Once/Clamp/Default state stops and rewinds when it runs off either end.
		void Advance()
		{
			float now = Time.time;
			if (_enabled)
			{
				_time += (now - _stamp) * speed;
				WrapMode m = wrapMode == WrapMode.Default && clip != null ? clip.wrapMode : wrapMode;
				if ((m == WrapMode.Default || m == WrapMode.Once) && (speed > 0f && _time >= length || speed < 0f && _time <= 0f))
				{
					_enabled = false;
					_time = 0f;
				}
			}
			_stamp = now;
		}

		public bool enabled { get { Advance(); return _enabled; } set { Advance(); _enabled = value; } }
		public float time { get { Advance(); return _time; } set { Advance(); _time = value; } }
		public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public AnimationClip[] m_Animations;
		public WrapMode wrapMode;
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				if (name == null) return null;
				if (states.TryGetValue(name, out var s)) return s;
				AnimationClip c = clip != null && clip.name == name ? clip : null;
				if (c == null && m_Animations != null)
					foreach (var a in m_Animations) if (a != null && a.name == name) { c = a; break; }
				return c == null ? null : states[name] = new AnimationState(c, name, wrapMode);
			}
		}

		public bool isPlaying { get { foreach (var s in states.Values) if (s.enabled) return true; return false; } }

		public bool Play() => clip != null && Play(clip.name);
		// Stops the other states and runs this one from its current time.
		public bool Play(string name)
		{
			var st = this[name];
			if (st == null) return false;
			foreach (var s in states.Values) if (s != st) { s.enabled = false; s.time = 0f; }
			st.enabled = true;
			st.weight = 1f;
			return true;
		}

		public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
	}
}
