// Stand-in for UnityEngine's Object (the engine is not rebuilt here): names, ids, destroyed-equals-null, Destroy, Instantiate (deep clone), Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int ids;
		readonly int id = ++ids;
		internal bool destroyed;
		string _name = "";
		public HideFlags hideFlags { get; set; }
		public string name
		{
			get { var g = this as GameObject ?? (this as Component)?.go; return g != null ? g._name : _name; }
			set { var g = this as GameObject ?? (this as Component)?.go; if (g != null) g._name = value; else _name = value; }
		}
		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return o is Object b ? this == b : o == null && destroyed; }
		public override int GetHashCode() { return id; }
		static bool Dead(Object o) { return o is null || o.destroyed; }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (Dead(obj)) return;
			if (t > 0) Runner.At(Time.timeD + t, () => Destroy(obj));
			else if (!Runner.PendingDestroy.Contains(obj)) Runner.PendingDestroy.Add(obj);
		}
		public static void DestroyImmediate(Object obj) { Runner.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets argument is ignored here, unlike Unity, which refuses to
		/// destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Runner.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.go;
			if (go != null) go.transform.root.go.dontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return Live(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Live(typeof(T)).Cast<T>().ToArray(); }
		static IEnumerable<Object> Live(Type type)
		{
			foreach (var so in Runner.Scriptables.ToArray()) if (type.IsInstanceOfType(so) && !so.destroyed) yield return so;
			foreach (var go in Runner.Objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (var c in go.comps) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			}
		}

		public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, true, position, rotation); }

		static Object Clone(Object orig, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (Dead(orig)) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var srcGo = orig as GameObject ?? (orig as Component)?.go;
			if (srcGo == null)
			{
				var copy = (Object)Ser.New(orig.GetType());
				map[orig] = copy;
				Ser.CopyFields(orig, copy, map);
				copy.name = orig.name + "(Clone)";
				if (copy is ScriptableObject so) so.Init();
				return copy;
			}
			var root = CloneTree(srcGo, map);
			foreach (var k in map.Keys) if (k is ISerializationCallbackReceiver r0) Msg.Safe(r0.OnBeforeSerialize);
			foreach (var kv in map.ToArray())
				if (kv.Key is Component c && !(c is Transform)) Ser.CopyFields(c, kv.Value, map);
			root._name = srcGo._name + "(Clone)";
			var t = root.transform; var st = srcGo.transform;
			t.localScale = st.localScale;
			if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
			else if (parent == null || worldStays) { t.position = st.position; t.rotation = st.rotation; }
			else { t.localPosition = st.localPosition; t.localRotation = st.localRotation; }
			if (parent != null) t.SetParentRaw(parent, pos.HasValue || worldStays);
			foreach (var o in map.Values) if (o is ISerializationCallbackReceiver r) Msg.Safe(r.OnAfterDeserialize);
			Runner.Register(root);
			return (Object)map[orig];
		}
		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src._name, false) { tag = src.tag, layer = src.layer, _activeSelf = src._activeSelf, hideFlags = src.hideFlags };
			map[src] = go;
			var st = src.transform; var t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (var c in src.comps)
			{
				if (c is Transform) continue;
				var n = (Component)Ser.New(c.GetType());
				n.go = go; go.comps.Add(n); map[c] = n;
				if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
			}
			foreach (var ch in st.kids) CloneTree(ch.go, map).transform.SetParentRaw(t, false);
			return go;
		}
	}

	/// Message dispatch by name, most-derived declaration only.
	internal static class Msg
	{
		const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
		internal static MethodInfo[] Find(Type t, string name)
		{
			lock (cache)
			{
				if (cache.TryGetValue((t, name), out var r)) return r;
				r = Array.Empty<MethodInfo>();
				for (var x = t; x != null && x != typeof(Object); x = x.BaseType)
				{
					var ms = x.GetMethods(BF).Where(m => m.Name == name && !m.IsGenericMethodDefinition).ToArray();
					if (ms.Length > 0) { r = ms; break; }
				}
				return cache[(t, name)] = r;
			}
		}
		internal static MethodInfo Pick(MethodInfo[] ms, object arg)
		{
			MethodInfo zero = null, one = null;
			foreach (var m in ms)
			{
				var ps = m.GetParameters();
				if (ps.Length == 0) zero = m;
				else if (ps.Length == 1 || ps.Skip(1).All(p => p.IsOptional))
				{
					var pt = ps[0].ParameterType;
					if (arg == null ? !pt.IsValueType || ps[0].IsOptional : pt.IsInstanceOfType(arg)) one ??= m;
				}
			}
			return arg != null ? one ?? zero : zero ?? one;
		}
		internal static object Call(MethodInfo m, object target, object arg)
		{
			var ps = m.GetParameters();
			var a = new object[ps.Length];
			for (int i = 0; i < a.Length; i++) a[i] = i == 0 && (arg != null || !ps[0].IsOptional) ? arg : ps[i].DefaultValue;
			try { return m.Invoke(target, a); }
			catch (TargetInvocationException e) { Runner.Fail(e.InnerException); return null; }
		}
		/// Sends a message; true when the target has a method of that name.
		internal static bool Send(object target, string name, object arg = null)
		{
			var m = Pick(Find(target.GetType(), name), arg);
			if (m == null) return false;
			Call(m, target, arg);
			return true;
		}
		internal static void Safe(Action a) { try { a(); } catch (Exception e) { Runner.Fail(e); } }
	}
}
