// Stand-in for Unity's player loop and Time (the engine is not rebuilt here): one call of Runner.Frame() is one frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Time
	{
		internal static double timeD, realD, fixedD, unscaledD, levelD;
		internal static bool inFixed;
		static float dt;
		public static float time { get { return (float)(inFixed ? fixedD : timeD); } }
		/// <summary>
		/// Advances by FrameTime on each Frame call instead of by wall-clock time, so it stands
		/// still between frames and never measures real elapsed time as Unity's does.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)realD; } }
		public static float timeSinceLevelLoad { get { return (float)(timeD - levelD); } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : dt; } internal set { dt = value; } }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		internal static void Reset()
		{
			timeD = realD = fixedD = unscaledD = levelD = 0; inFixed = false; dt = 0; unscaledDeltaTime = 0;
			fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f; timeScale = 1f; frameCount = 0;
		}
	}

	public static class Runner
	{
		/// Length of one frame in seconds (unscaled).
		public static float FrameTime = 1f / 60f;
		/// Exceptions thrown by game code inside messages, coroutines and invokes (each is also logged).
		public static readonly List<Exception> Errors = new List<Exception>();
		/// Raised by Reset, for stand-ins that hold static state.
		public static event Action Resetting;
		public static bool HasQuit { get; private set; }

		internal class Inv { public MonoBehaviour mb; public string name; public double at; public float rate; }
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<ScriptableObject> Scriptables = new List<ScriptableObject>();
		internal static readonly List<Object> PendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		internal static readonly List<Inv> Invokes = new List<Inv>();
		internal static int FixedSteps;
		static readonly List<(double at, Action a)> timers = new List<(double, Action)>();
		static readonly List<(int frame, Action a)> later = new List<(int, Action)>();
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		static bool inFrame;

		/// Queues an action for the next frame (thread-safe).
		public static void Post(Action action) { posted.Enqueue(action); }
		internal static void Later(Action a) { later.Add((Time.frameCount + 1, a)); }
		internal static void At(double time, Action a) { timers.Add((time, a)); }
		internal static void Fail(Exception e) { Errors.Add(e); Debug.LogException(e); }

		/// The player's own load of the first scene at launch: at once, before any frame.
		public static void LoadFirstScene(string name) { SceneManager.Load(name, LoadSceneMode.Single); }

		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
		public static void RunSeconds(float s) { Frames(Math.Max(1, (int)Math.Ceiling(s / FrameTime - 1e-4))); }
		public static bool RunUntil(Func<bool> cond, float maxSeconds)
		{
			double end = Time.unscaledD + maxSeconds;
			while (!cond()) { if (Time.unscaledD >= end - 1e-9) return false; Frame(); }
			return true;
		}

		public static void Frame()
		{
			if (inFrame) throw new InvalidOperationException("Runner.Frame called inside a frame");
			inFrame = true;
			try
			{
				Time.frameCount++;
				for (int n = posted.Count; n > 0 && posted.TryDequeue(out var p); n--) Msg.Safe(p);
				foreach (var l in later.ToArray()) if (l.frame <= Time.frameCount) { later.Remove(l); Msg.Safe(l.a); }
				// Every frame lasts exactly FrameTime, so only maximumDeltaTime and timeScale can
				// change deltaTime; Unity measures each frame's real length.
				float udt = FrameTime, dt = Math.Min(udt, Time.maximumDeltaTime) * Time.timeScale;
				Time.unscaledDeltaTime = udt; Time.deltaTime = dt;
				Time.timeD += dt; Time.unscaledD += udt; Time.realD += udt;
				StartPass();
				while (Time.fixedDeltaTime > 0 && Time.fixedD + Time.fixedDeltaTime <= Time.timeD + 1e-7)
				{
					Time.fixedD += Time.fixedDeltaTime;
					Time.inFixed = true;
					try
					{
						SendAll("FixedUpdate");
						Physics.Simulate(Time.fixedDeltaTime);
						FixedSteps++;
						Resume(1);
					}
					finally { Time.inFixed = false; }
				}
				StartPass();
				SendAll("Update");
				foreach (var t in timers.ToArray()) if (t.at <= Time.timeD + 1e-9) { timers.Remove(t); Msg.Safe(t.a); }
				foreach (var i in Invokes.ToArray())
				{
					if (i.at > Time.timeD + 1e-9 || !Invokes.Contains(i)) continue;
					if (i.mb == null) { Invokes.Remove(i); continue; }
					if (i.rate > 0) i.at += i.rate; else Invokes.Remove(i);
					var m = Msg.Pick(Msg.Find(i.mb.GetType(), i.name), null);
					if (m == null) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
					else Msg.Call(m, i.mb, null);
				}
				Resume(0);
				SendAll("LateUpdate");
				Resume(2);
				Input.NextFrame();
				while (PendingDestroy.Count > 0)
				{
					var d = PendingDestroy.ToArray(); PendingDestroy.Clear();
					foreach (var o in d) DestroyNow(o);
				}
			}
			finally { inFrame = false; }
		}

		static void StartPass()
		{
			foreach (var mb in Behaviours.ToArray())
			{
				if (mb.started || mb.destroyed || !mb.awoken || !mb._enabled || !mb.go.activeInHierarchy) continue;
				mb.started = true;
				var m = Msg.Pick(Msg.Find(mb.GetType(), "Start"), null);
				if (m != null && Msg.Call(m, mb, null) is IEnumerator e) mb.StartCoroutine(e);
			}
		}
		static void SendAll(string msg)
		{
			foreach (var mb in Behaviours.ToArray())
			{
				if (!mb.started || mb.destroyed || !mb._enabled || !mb.go.activeInHierarchy) continue;
				var m = Msg.Find(mb.GetType(), msg);
				if (m.Length > 0) Msg.Call(m[0], mb, null);
			}
		}
		static void Resume(int phase)
		{
			foreach (var c in Coroutines.ToArray()) if (!c.done && c.Ready(phase)) c.Step();
			Coroutines.RemoveAll(c => c.done);
		}

		/// Sends a message to every live, active MonoBehaviour (e.g. "OnApplicationPause", true).
		public static void Broadcast(string message, object arg = null)
		{
			foreach (var mb in Behaviours.ToArray()) if (!mb.destroyed && mb.awoken && mb.go.activeInHierarchy) Msg.Send(mb, message, arg);
		}

		/// <summary>
		/// Only raises OnApplicationQuit, saves prefs and sets HasQuit; later Frame calls still
		/// run, whereas Unity's player stops after the frame in which Quit was called.
		/// </summary>
		public static void Quit()
		{
			Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
			HasQuit = true;
		}

		public static void Reset()
		{
			// Objects made by OnDestroy/OnDisable handlers (an auto-loaded singleton, say) go too.
			for (int pass = 0; pass < 5 && (Objects.Count > 0 || Scriptables.Count > 0); pass++)
			{
				foreach (var go in Objects.ToArray()) if (go.transform._parent == null) DestroyNow(go);
				foreach (var so in Scriptables.ToArray()) DestroyNow(so);
			}
			Resources.Clear();
			Objects.Clear(); Behaviours.Clear(); Scriptables.Clear(); PendingDestroy.Clear();
			Coroutines.Clear(); Invokes.Clear(); timers.Clear(); later.Clear();
			while (posted.TryDequeue(out _)) { }
			Time.Reset(); SceneManager.Reset(); PlayerPrefs.Clear(); Input.Reset(); Physics.Reset();
			FixedSteps = 0; HasQuit = false; Errors.Clear();
			Resetting?.Invoke();
		}

		/// Makes a freshly built (not yet live) hierarchy live: registers it and wakes it when active.
		internal static void Register(GameObject root)
		{
			foreach (var go in Tree(root))
			{
				go.live = true; go.scene = SceneManager.active.name;
				Objects.Add(go);
				foreach (var c in go.comps) if (c is MonoBehaviour mb) Behaviours.Add(mb);
			}
			if (root.activeInHierarchy) Activate(root, true);
		}
		static IEnumerable<GameObject> Tree(GameObject go)
		{
			yield return go;
			foreach (var k in go.transform.kids.ToArray()) foreach (var g in Tree(k.go)) yield return g;
		}

		/// Messages for a hierarchy whose activeInHierarchy just became `on`.
		internal static void Activate(GameObject go, bool on)
		{
			foreach (var c in go.comps.ToArray())
			{
				if (c.destroyed) continue;
				if (on) Wake(c);
				else if (c is Behaviour b && b.enabledCalled)
				{
					b.enabledCalled = false;
					Msg.Send(b, "OnDisable");
				}
				if (!on) foreach (var co in Coroutines) if (co.owner == (object)c) co.done = true;
			}
			foreach (var k in go.transform.kids.ToArray()) if (k.go._activeSelf && !k.go.destroyed) Activate(k.go, on);
		}
		internal static void Wake(Component c)
		{
			bool first = !c.awoken;
			if (first) { c.awoken = true; if (c is Behaviour) Msg.Send(c, "Awake"); }
			if (c is Behaviour b && b._enabled && !b.enabledCalled && !c.destroyed && c.go.activeInHierarchy) { b.enabledCalled = true; Msg.Send(b, "OnEnable"); }
			// As Unity does, every MonoBehaviour hears OnApplicationPause(false) while it initializes.
			if (first && c is MonoBehaviour && !c.destroyed) Msg.Send(c, "OnApplicationPause", false);
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.destroyed) return;
			if (o is GameObject go)
			{
				if (go.activeInHierarchy) Activate(go, false);
				foreach (var g in Tree(go).ToArray())
				{
					foreach (var c in g.comps.ToArray()) Kill(c);
					g.destroyed = true;
					Objects.Remove(g);
				}
				go.transform._parent?.kids.Remove(go.transform);
			}
			else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
			else if (o is Component c)
			{
				if (c is Behaviour b && b.enabledCalled) { b.enabledCalled = false; Msg.Send(b, "OnDisable"); }
				Kill(c);
				c.go.comps.Remove(c);
			}
			else if (o is ScriptableObject so)
			{
				o.destroyed = true;
				Scriptables.Remove(so);
				Msg.Send(so, "OnDisable");
				Msg.Send(so, "OnDestroy");
			}
			else o.destroyed = true;
		}
		static void Kill(Component c)
		{
			if (c.destroyed) return;
			if (c.awoken && c is Behaviour) Msg.Send(c, "OnDestroy");
			c.destroyed = true;
			if (c is MonoBehaviour mb)
			{
				Behaviours.Remove(mb);
				foreach (var co in Coroutines) if (co.owner == (object)mb) co.done = true;
				Invokes.RemoveAll(i => i.mb == (object)mb);
			}
		}
	}
}
