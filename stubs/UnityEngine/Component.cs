// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour and ScriptableObject (the engine is not rebuilt here).
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go?.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		/// <summary>
		/// Plain string comparison: an undefined tag just gives false here, while Unity reports
		/// that the tag is not defined.
		/// </summary>
		public bool CompareTag(string t) { return go.tag == t; }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return go.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(methodName, parameter, options); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true, enabledCalled, started;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (go == null || !go.activeInHierarchy || !awoken) return;
				if (value && !enabledCalled) { enabledCalled = true; Msg.Send(this, "OnEnable"); }
				else if (!value && enabledCalled) { enabledCalled = false; Msg.Send(this, "OnDisable"); }
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{

		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Msg.Pick(Msg.Find(GetType(), methodName), value);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return StartCoroutine(Msg.Call(m, this, value) as IEnumerator, methodName);
		}
		Coroutine StartCoroutine(IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (go == null || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = this, routine = routine };
			c.stack.Push(routine);
			Runner.Coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (var c in Runner.Coroutines) if (c.owner == (object)this && c.routine == routine) c.done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == (object)this) routine.done = true; }
		public void StopAllCoroutines() { foreach (var c in Runner.Coroutines) if (c.owner == (object)this) c.done = true; }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Runner.Invokes.Add(new Runner.Inv { mb = this, name = methodName, at = Time.timeD + time, rate = repeatRate });
		}
		public void CancelInvoke() { Runner.Invokes.RemoveAll(i => i.mb == (object)this); }
		public void CancelInvoke(string methodName) { Runner.Invokes.RemoveAll(i => i.mb == (object)this && i.name == methodName); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Ser.New(type);
			Ser.Defaults(so, 0);
			so.Init();
			return so;
		}
		internal void Init()
		{
			Runner.Scriptables.Add(this);
			Msg.Send(this, "Awake");
			Msg.Send(this, "OnEnable");
		}
	}
}
