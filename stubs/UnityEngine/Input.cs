// Stand-in for UnityEngine's Input, KeyCode, Touch and TouchPhase (the engine is not rebuilt here): no device;
// keys, axes, mouse, touches and acceleration hold what the start or a test sets. Runner calls NextFrame at the
// end of each frame, so GetKeyDown is true in the first frame a key is held.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Escape = 27, Space = 32 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
		static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _prevKeys = new HashSet<KeyCode>();
		static readonly bool[] _mouse = new bool[3];
		static Touch[] _touches = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; }
		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		public static int touchCount { get { return _touches.Length; } }

		public static float GetAxis(string axisName) { float v; return _axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetKeyDown(KeyCode key) { return _keys.Contains(key) && !_prevKeys.Contains(key); }
		public static bool GetMouseButton(int button) { return button >= 0 && button < _mouse.Length && _mouse[button]; }
		public static void ResetInputAxes() { _axes.Clear(); }

		// Setters for the start and tests.
		public static void SetAxis(string axisName, float value) { _axes[axisName] = Mathf.Clamp(value, -1f, 1f); }

		/// <summary>End of frame: what is held now is what was held last frame.</summary>
		public static void NextFrame() { _prevKeys.Clear(); _prevKeys.UnionWith(_keys); }

		public static void Reset()
		{
			_axes.Clear(); _keys.Clear(); _prevKeys.Clear(); System.Array.Clear(_mouse, 0, 3);
			_touches = new Touch[0]; mousePosition = Vector3.zero; acceleration = Vector3.zero;
		}
	}
}
