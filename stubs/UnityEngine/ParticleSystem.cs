// Stand-in for UnityEngine's ParticleSystem (the engine is not rebuilt here): holds its settings and its play
// state over Time.time; no particle is simulated or drawn. A Behaviour here (a Component in Unity) so that
// play-on-awake runs from the engine stand-in's OnEnable message.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Behaviour
	{
		public float startSpeed = 5f, startLifetime = 5f, emissionRate = 10f, duration = 5f;
		public Color startColor = Color.white;
		public bool loop = true, playOnAwake = true;
		bool _emission = true, _playing;
		float _start, _stopAt = float.NegativeInfinity, _emissionOffAt, _clearedAt = float.NegativeInfinity;

		static float Now => Time.time;

		public bool enableEmission
		{
			get => _emission;
			set { if (_emission && !value) _emissionOffAt = Now; _emission = value; }
		}

		public bool isPlaying => _playing && (loop || Now - _start < duration);

		// When particles were last being emitted (now while still emitting).
		float EmitEnd
		{
			get
			{
				if (!_playing) return _stopAt;
				float end = loop ? Now : Math.Min(Now, _start + duration);
				return _emission ? end : Math.Max(_start, Math.Min(end, _emissionOffAt));
			}
		}
		bool SelfAlive
		{
			get { float e = EmitEnd; return e > _clearedAt && (Now < e + startLifetime || _playing && _emission && isPlaying); }
		}

		void OnEnable() { if (playOnAwake) Play(false); }

		public void Play() => Play(true);
		public void Play(bool withChildren)
		{
			if (!_playing) { _playing = true; _start = Now; }
			if (withChildren) foreach (var p in Children()) p.Play(false);
		}
		public void Stop() => Stop(true);
		public void Stop(bool withChildren)
		{
			if (_playing) { _stopAt = EmitEnd; _playing = false; }
			if (withChildren) foreach (var p in Children()) p.Stop(false);
		}
		public void Clear(bool withChildren)
		{
			_clearedAt = Now;
			if (withChildren) foreach (var p in Children()) p.Clear(false);
		}
		public bool IsAlive(bool withChildren)
		{
			if (SelfAlive) return true;
			if (withChildren) foreach (var p in Children()) if (p.SelfAlive) return true;
			return false;
		}

		ParticleSystem[] Children() => Array.FindAll(GetComponentsInChildren<ParticleSystem>(true), p => p != this);
	}
}
