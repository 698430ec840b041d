// Stand-in for UnityEngine.SceneManagement (the engine is not rebuilt here): scenes hold no objects; loads switch the name, raise sceneLoaded and clear non-DontDestroyOnLoad objects.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal string _name;
		public string name { get { return _name; } }
		/// <summary>
		/// Scenes compare by name here; Unity compares scene handles, so an unloaded scene and a
		/// reload of the same name are equal here but not in Unity.
		/// </summary>
		public static bool operator ==(Scene a, Scene b) { return a._name == b._name; }
		public static bool operator !=(Scene a, Scene b) { return a._name != b._name; }
		public override bool Equals(object o) { return o is Scene s && s._name == _name; }
		public override int GetHashCode() { return _name?.GetHashCode() ?? 0; }
	}

	public static class SceneManager
	{
		internal static Scene active = new Scene { _name = "" };
		internal static readonly List<string> loaded = new List<string> { "" };
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;

		public static Scene GetActiveScene() { return active; }
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Runner.Later(() => Load(sceneName, mode)); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation { onFinish = () => Load(sceneName, mode) };
			Runner.Later(op.Ready);
			return op;
		}

		internal static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var s in loaded.ToArray()) Unload(s, false);
				foreach (var g in Runner.Objects.ToArray()) if (g.transform.parent == null && !g.dontDestroy) Runner.DestroyNow(g);
				loaded.Clear();
				Time.levelD = Time.timeD;
			}
			if (!loaded.Contains(name)) loaded.Add(name);
			var sc = new Scene { _name = name };
			if (mode == LoadSceneMode.Single) active = sc;
			sceneLoaded?.Invoke(sc, mode);
		}
		static void Unload(string name, bool destroy = true)
		{
			if (!loaded.Remove(name)) return;
			if (destroy) foreach (var g in Runner.Objects.ToArray()) if (g.transform.parent == null && g.scene == name && !g.dontDestroy) Runner.DestroyNow(g);
			if (active._name == name) active = new Scene { _name = loaded.FirstOrDefault() };
			sceneUnloaded?.Invoke(new Scene { _name = name });
		}
		internal static void Reset() { active = new Scene { _name = "" }; loaded.Clear(); loaded.Add(""); }
	}
}
