// Stand-in for UnityEngine's GameObject (the engine is not rebuilt here): components, activation with messages, lookups, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal string _name;
		internal readonly List<Component> comps = new List<Component>();
		internal bool _activeSelf = true, live, dontDestroy;
		internal string scene;
		/// <summary>
		/// Any string is accepted as a tag here, unlike Unity, which throws for a tag that is not
		/// defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { Runner.Register(this); }
		public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }
		internal GameObject(string name, bool unused) { _name = name; var t = new Transform(); t.go = this; comps.Add(t); }

		public Transform transform { get { return (Transform)comps[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _activeSelf; } }
		internal bool ActiveTree { get { return _activeSelf && (transform._parent == null || transform._parent.go.ActiveTree); } }
		public bool activeInHierarchy { get { return live && !destroyed && ActiveTree; } }

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy) Runner.Activate(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			// Only the first type named by each RequireComponent is added here, while Unity adds
			// all three types the attribute can name.
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && rc.m_Type0 != typeof(Transform) && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			var c = (Component)Ser.New(type);
			c.go = this;
			comps.Add(c);
			Ser.Defaults(c, 0);
			if (live)
			{
				if (c is MonoBehaviour mb) Runner.Behaviours.Add(mb);
				if (activeInHierarchy) Runner.Wake(c);
			}
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T>() { return comps.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return InChildren(type, includeInactive).Cast<Component>().ToArray(); }
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			// Inactive objects in the parent chain are searched too, unlike Unity's overload
			// without includeInactive, which skips inactive objects.
			for (var t = transform; t != null; t = t._parent) { var c = t.go.GetComponent(type); if (c != null) return c; }
			return null;
		}
		IEnumerable<object> InChildren(Type type, bool inactive)
		{
			if (!inactive && !ActiveTree) yield break;
			foreach (var c in comps) if (type.IsInstanceOfType(c)) yield return c;
			foreach (var k in transform.kids.ToArray())
				if (inactive || k.go._activeSelf)
					foreach (var c in k.go.InChildren(type, inactive)) yield return c;
		}

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			if (activeInHierarchy) foreach (var c in comps.ToArray()) if (c is MonoBehaviour && !c.destroyed) any |= Msg.Send(c, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored here, so nothing is logged when no component
			// receives the message, unlike Unity under RequireReceiver.
			foreach (var mb in InChildren(typeof(MonoBehaviour), false).Cast<MonoBehaviour>().ToArray()) if (!mb.destroyed) Msg.Send(mb, methodName, parameter);
		}

	}
}
