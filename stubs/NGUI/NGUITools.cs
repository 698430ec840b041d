// Stand-in for NGUI's NGUITools and RealTime helpers (NGUI is not rebuilt here).
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }

	/// A copy of prefab under parent, at the parent's origin with no rotation and unit scale.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		Attach(parent, go);
		return go;
	}

	static void Attach(GameObject parent, GameObject go)
	{
		if (parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	/// Random integer from min to max, both included.
	public static int RandomRange(int min, int max)
	{
		if (min >= max) return min;
		return Random.Range(min, max + 1);
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go != null ? FindInParents<T>(go.transform) : null;
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// The camera for a layer: the first enabled camera whose object is on that layer (UI cameras
	/// sit on their UI's layer), else the main camera.
	public static Camera FindCameraForLayer(int layer)
	{
		foreach (Camera c in Object.FindObjectsOfType<Camera>())
			if (c.enabled && c.gameObject.layer == layer) return c;
		return Camera.main;
	}
}

/// Time that ignores the time scale, following the frame loop.
public static class RealTime
{
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
