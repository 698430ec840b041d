// Stand-in for UnityEngine's Application, Debug, SystemInfo, PlayerPrefs and UnityException (the engine is not rebuilt here).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
		Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
		Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	public static class Application
	{
		static string _persistentDataPath;
		/// Settable here (the start or a test points it at a folder).
		public static string persistentDataPath { get { return _persistentDataPath ??= Path.Combine(AppContext.BaseDirectory, "PersistentData"); } set { _persistentDataPath = value; } }
		/// <summary>
		/// Settable fixed defaults; in Unity these are read-only and reflect the running app and
		/// device.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static string version { get; set; } = "1.0";
		public static string identifier { get; set; } = "";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>
		/// Always true and always false here; Unity reports the real play mode and editor.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Only logs the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Settable and fixed here; Unity's is read-only and names the real operating system.
		/// </summary>
		public static string operatingSystem { get; set; } = "Android OS";
	}

	public static class Debug
	{
		/// <summary>
		/// Writes to standard output with a level tag, not to Unity's console or log.
		/// </summary>
		static void Write(string level, object message) { Console.WriteLine("[" + level + "] " + message); }
		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogException(Exception exception) { Write("Exception", exception); }
		public static void LogFormat(string format, params object[] args) { Write("Log", string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { Write("Warning", string.Format(format, args)); }
		/// <summary>
		/// Draws nothing; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
	}

	/// Kept in PlayerPrefs.json under persistentDataPath, loaded lazily, written by Save (and at quit).
	public static class PlayerPrefs
	{
		static Dictionary<string, object> _values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, object> Values
		{
			get
			{
				if (_values != null) return _values;
				_values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
						_values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value : p.Value.Type == JTokenType.Float ? (object)(float)p.Value : (string)p.Value;
				return _values;
			}
		}
		internal static void Clear() { _values = null; }
		static T Get<T>(string key, T def) { return Values.TryGetValue(key, out var v) && v is T t ? t : def; }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void Save()
		{
			if (_values == null) return;
			var o = new JObject();
			foreach (var kv in _values) o[kv.Key] = kv.Value is float f ? new JValue((double)f) : JToken.FromObject(kv.Value);
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, o.ToString());
		}
	}
}
