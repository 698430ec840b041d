// Stand-in for UnityEngine's Resources, TextAsset and JsonUtility (the engine is not rebuilt here): assets are JSON files under Resources.Root.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset() : this("") { }
		public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] b) { bytes = b; }
		public byte[] bytes { get; }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			var o = Asset(path, systemTypeInstance == typeof(TextAsset));
			if (o is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			// The asset is loaded at once, before the request is returned, while Unity loads it in
			// the background over later frames.
			var r = new ResourceRequest { loadedAsset = Load(path, type) };
			Runner.Later(r.Ready);
			return r;
		}
		/// <summary>
		/// Does nothing in this stub, so the cached object stays in use; in Unity the asset's
		/// memory is freed and a later load reads it from disk again.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		internal static void Clear()
		{
			foreach (var o in cache.Values) if (o != null) { if (o is GameObject g) Runner.DestroyNow(g); else o.destroyed = true; }
			cache.Clear();
		}

		static Object Asset(string path, bool text)
		{
			if (string.IsNullOrEmpty(path)) return null;
			var key = (text ? "t:" : "a:") + path;
			if (cache.TryGetValue(key, out var o) && o != null) return o;
			o = null;
			var full = Path.Combine(Root, path);
			if (!text && File.Exists(full + ".json"))
			{
				var j = JObject.Parse(File.ReadAllText(full + ".json"));
				var t = Ser.TypeByName((string)j["type"]);
				if (t != null)
				{
					o = t == typeof(GameObject) ? Ser.Prefab(j, Path.GetFileName(path)) : Ser.LoadAsset(j, t, Path.GetFileName(path), x => cache[key] = x);
					cache[key] = o;
					return o;
				}
			}
			var dir = Path.GetDirectoryName(full);
			// A path that includes the file's extension still finds the file here, while Unity
			// needs the path without its extension and gives null otherwise.
			var file = Directory.Exists(dir) ? Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full) || Path.GetFileName(f) == Path.GetFileName(full)).OrderBy(f => f).FirstOrDefault() : null;
			if (file != null) cache[key] = o = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			return o;
		}
	}

	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			return obj == null ? "" : Ser.ToJ(obj, 0).ToString(prettyPrint ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
		}
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			// Any type is created here, including MonoBehaviour and ScriptableObject subclasses,
			// which Unity's FromJson refuses with an ArgumentException.
			var o = Ser.New(type);
			FromJsonOverwrite(json, o);
			return o;
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			Ser.Fill(objectToOverwrite, JObject.Parse(json), null, true);
			if (objectToOverwrite is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
		}
	}

	/// Serialized-field rules shared by AddComponent, Instantiate, Resources and JsonUtility.
	internal static class Ser
	{
		const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
		static readonly Type[] core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(GameObject) };
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static object New(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
		}
		internal static bool Serialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
		}
		static bool Engine(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }
		internal static bool UserClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsSerializable && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
		}
		// Unity's serializer keeps a collection only of elements it can serialize.
		static bool Element(Type e) { return e.IsValueType || e == typeof(string) || typeof(Object).IsAssignableFrom(e) || UserClass(e); }
		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
		internal static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (var x = t; x != null && x != typeof(object) && !core.Contains(x); x = x.BaseType)
				foreach (var f in x.GetFields(BF)) if (!f.IsStatic) yield return f;
		}

		/// Serialized defaults: empty arrays/lists and new [Serializable] instances for nulls; in an asset, "" for strings.
		internal static void Defaults(object o, int depth, bool asset = false)
		{
			// Nesting stops once depth passes 6, a shallower limit than the 10 levels Unity's
			// serializer allows.
			if (depth > 6) return;
			foreach (var f in Fields(o.GetType()))
			{
				if (!Serialized(f) || f.GetValue(o) != null) continue;
				var t = f.FieldType;
				if (t == typeof(string)) { if (asset) f.SetValue(o, ""); }
				else if (t.IsArray && t.GetArrayRank() == 1) { if (Element(t.GetElementType())) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0)); }
				else if (IsList(t)) { if (Element(t.GetGenericArguments()[0])) f.SetValue(o, Activator.CreateInstance(t)); }
				else if (UserClass(t) && !t.IsGenericType) { var v = New(t); Defaults(v, depth + 1, asset); f.SetValue(o, v); }
			}
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (var f in Fields(src.GetType()))
				if (Serialized(f) || Engine(f.DeclaringType)) f.SetValue(dst, Copy(f.GetValue(src), map, 0));
		}
		static object Copy(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			var t = v.GetType();
			if (t.IsValueType || v is string || depth > 6) return v;
			if (v is Array a && t.GetArrayRank() == 1)
			{
				var r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (IsList(t)) { var l = (IList)Activator.CreateInstance(t); foreach (var x in (IList)v) l.Add(Copy(x, map, depth + 1)); return l; }
			if (UserClass(t))
			{
				var c = New(t);
				foreach (var f in Fields(t)) if (Serialized(f)) f.SetValue(c, Copy(f.GetValue(v), map, depth + 1));
				return c;
			}
			return v;
		}

		internal static Type TypeByName(string name)
		{
			if (name == null) return null;
			lock (types)
			{
				if (types.TryGetValue(name, out var t)) return t;
				var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } });
				var cands = all.Where(x => x.FullName == name || x.Name == name).ToList();
				t = cands.FirstOrDefault(x => x.FullName == name && typeof(Object).IsAssignableFrom(x)) ?? cands.FirstOrDefault(x => typeof(Object).IsAssignableFrom(x)) ?? cands.FirstOrDefault();
				return types[name] = t;
			}
		}

		// ---- assets ----
		internal class Ctx { public GameObject root; public List<(object o, JObject j)> fill = new List<(object, JObject)>(); }

		internal static Object LoadAsset(JObject j, Type t, string name, Action<Object> created = null)
		{
			var o = (Object)New(t);
			o.name = name;
			// Cached before its fields are read, so assets that refer to each other load once.
			created?.Invoke(o);
			if (o is ScriptableObject) Defaults(o, 0, true);
			Fill(o, j, null, false);
			if (o is ISerializationCallbackReceiver r) Msg.Safe(r.OnAfterDeserialize);
			if (o is ScriptableObject so) so.Init();
			return o;
		}
		internal static GameObject Prefab(JObject j, string name)
		{
			var ctx = new Ctx();
			var go = Build(j, null, ctx);
			if (j["name"] == null) go._name = name;
			ctx.root = go;
			foreach (var (o, jo) in ctx.fill) Fill(o, jo, ctx, false);
			foreach (var (o, _) in ctx.fill) if (o is ISerializationCallbackReceiver r) Msg.Safe(r.OnAfterDeserialize);
			return go;
		}
		static GameObject Build(JObject j, Transform parent, Ctx ctx)
		{
			var go = new GameObject((string)j["name"] ?? "GameObject", false);
			if (j["active"] != null) go._activeSelf = (bool)j["active"];
			if (j["tag"] != null) go.tag = (string)j["tag"];
			if (j["layer"] != null) go.layer = (int)j["layer"];
			var t = go.transform;
			if (parent != null) t.SetParentRaw(parent, false);
			if (j["position"] is JObject p) t.localPosition = (Vector3)Val(p, typeof(Vector3), null, false);
			if (j["rotation"] is JObject rr) t.localEulerAngles = (Vector3)Val(rr, typeof(Vector3), null, false);
			if (j["scale"] is JObject s) t.localScale = (Vector3)Val(s, typeof(Vector3), null, false);
			if (j["components"] is JArray cs)
				foreach (JObject cj in cs)
				{
					var ct = TypeByName((string)cj["type"]);
					if (ct == null) { Debug.LogError("Unknown component type " + cj["type"]); continue; }
					Component c = t;
					if (ct != typeof(Transform)) { c = (Component)New(ct); c.go = go; go.comps.Add(c); Defaults(c, 0, true); }
					ctx.fill.Add((c, cj));
				}
			if (j["children"] is JArray ch) foreach (JObject cj in ch) Build(cj, t, ctx);
			return go;
		}

		internal static void Fill(object o, JObject j, Ctx ctx, bool serializedOnly)
		{
			var t = o.GetType();
			foreach (var p in j.Properties())
			{
				if (p.Name == "type" && o is Object) continue;
				var f = Fields(t).FirstOrDefault(x => x.Name == p.Name);
				if (f != null) { if (!serializedOnly || Serialized(f)) f.SetValue(o, Val(p.Value, f.FieldType, ctx, serializedOnly)); continue; }
				var pr = t.GetProperty(p.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (pr != null && pr.CanWrite && !serializedOnly) pr.SetValue(o, Val(p.Value, pr.PropertyType, ctx, false));
			}
		}
		static object Val(JToken v, Type t, Ctx ctx, bool serializedOnly)
		{
			if (v == null || v.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.Type == JTokenType.String ? (string)v : v.ToString();
			if (t.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(t, (string)v, true) : Enum.ToObject(t, (long)v);
			if (t.IsPrimitive || t == typeof(decimal)) return v.ToObject(t);
			if (typeof(Object).IsAssignableFrom(t))
			{
				if (!(v is JObject jo)) return null;
				if (jo["asset"] != null) return Resources.Load((string)jo["asset"], t);
				if (jo["ref"] != null && ctx != null)
				{
					var path = (string)jo["ref"];
					var tr = path == "" ? ctx.root.transform : ctx.root.transform.Find(path);
					if (tr == null) return null;
					var rt = TypeByName((string)jo["type"]) ?? t;
					return rt == typeof(GameObject) ? tr.go : typeof(Component).IsAssignableFrom(rt) ? tr.go.GetComponent(rt) : null;
				}
				return null;
			}
			if (t.IsArray && v is JArray ja)
			{
				var a = Array.CreateInstance(t.GetElementType(), ja.Count);
				for (int i = 0; i < ja.Count; i++) a.SetValue(Val(ja[i], t.GetElementType(), ctx, serializedOnly), i);
				return a;
			}
			if (IsList(t) && v is JArray jl)
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (var x in jl) l.Add(Val(x, t.GetGenericArguments()[0], ctx, serializedOnly));
				return l;
			}
			if (v is JObject obj && !t.IsInterface && !t.IsAbstract && (t.IsValueType || UserClass(t)))
			{
				var o = New(t);
				if (!t.IsValueType) Defaults(o, 0, !serializedOnly);
				Fill(o, obj, ctx, serializedOnly);
				if (o is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
				return o;
			}
			try { return v.ToObject(t); } catch (Exception) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
		}

		internal static JToken ToJ(object o, int depth)
		{
			if (o is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
			var j = new JObject();
			foreach (var f in Fields(o.GetType()))
				if (Serialized(f)) { var v = Out(f.GetValue(o), f.FieldType, depth); if (v != null) j[f.Name] = v; }
			return j;
		}
		static JToken Out(object v, Type t, int depth)
		{
			if (t == typeof(string)) return new JValue((string)v ?? "");
			if (t.IsEnum) return new JValue(Convert.ToInt64(v));
			if (t.IsPrimitive) return new JValue(v);
			if (typeof(Object).IsAssignableFrom(t)) return new JObject { ["instanceID"] = v is Object ob && ob ? ob.GetInstanceID() : 0 };
			if (depth > 6) return null;
			Type e = t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
			if (e != null) { var a = new JArray(); if (v != null) foreach (var x in (IEnumerable)v) { var xv = Out(x, e, depth + 1); if (xv != null) a.Add(xv); } return a; }
			if (t.IsValueType && !t.IsGenericType || UserClass(t)) return ToJ(v ?? New(t), depth + 1);
			return null;
		}
	}
}
