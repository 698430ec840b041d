// Stand-in for UnityEngine.SceneManagement (the engine is not rebuilt here): scenes hold no objects; loads switch the name, raise sceneLoaded and clear non-DontDestroyOnLoad objects.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal string n;
		public string name { get { return n; } }
		public int buildIndex { get { return n == null ? -1 : System.Array.IndexOf(SceneManager.scenesInBuild, n); } }
		public bool isLoaded { get { return n != null && SceneManager.loaded.Contains(n); } }
		public bool IsValid() { return n != null; }
		public GameObject[] GetRootGameObjects() { var s = n; return Runner.Objects.Where(g => g.transform.parent == null && g.scene == s).ToArray(); }
		public static bool operator ==(Scene a, Scene b) { return a.n == b.n; }
		public static bool operator !=(Scene a, Scene b) { return a.n != b.n; }
		public override bool Equals(object o) { return o is Scene s && s.n == n; }
		public override int GetHashCode() { return n?.GetHashCode() ?? 0; }
	}

	public static class SceneManager
	{
		/// Stand-in setting: the scene names in build order (for buildIndex and LoadScene(int)).
		public static string[] scenesInBuild = new string[0];
		internal static Scene active = new Scene { n = "" };
		internal static readonly List<string> loaded = new List<string> { "" };
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static int sceneCount { get { return loaded.Count; } }

		public static Scene GetActiveScene() { return active; }
		public static Scene GetSceneByName(string name) { return loaded.Contains(name) ? new Scene { n = name } : default(Scene); }
		public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; active = scene; return true; }
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Runner.Later(() => Load(sceneName, mode)); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { LoadScene(scenesInBuild[sceneBuildIndex], mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation { onFinish = () => Load(sceneName, mode) };
			Runner.Later(op.Ready);
			return op;
		}
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return LoadSceneAsync(scenesInBuild[sceneBuildIndex], mode); }
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation { onFinish = () => Unload(sceneName) };
			Runner.Later(op.Ready);
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene.name); }

		static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var s in loaded.ToArray()) Unload(s, false);
				foreach (var g in Runner.Objects.ToArray()) if (g.transform.parent == null && !g.dontDestroy) Runner.DestroyNow(g);
				loaded.Clear();
				Time.levelD = Time.timeD;
			}
			if (!loaded.Contains(name)) loaded.Add(name);
			var sc = new Scene { n = name };
			if (mode == LoadSceneMode.Single) active = sc;
			sceneLoaded?.Invoke(sc, mode);
		}
		static void Unload(string name, bool destroy = true)
		{
			if (!loaded.Remove(name)) return;
			if (destroy) foreach (var g in Runner.Objects.ToArray()) if (g.transform.parent == null && g.scene == name && !g.dontDestroy) Runner.DestroyNow(g);
			if (active.n == name) active = new Scene { n = loaded.FirstOrDefault() };
			sceneUnloaded?.Invoke(new Scene { n = name });
		}
		internal static void Reset() { active = new Scene { n = "" }; loaded.Clear(); loaded.Add(""); }
	}
}
