// Stand-in for NGUI's scrolling (NGUI is not rebuilt here): UIScrollView moves its panel,
// UICenterOnChild springs a child to the panel's centre, SpringPanel eases an object to a position.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;
	public bool disableDragIfFits;
	public UIProgressBar horizontalScrollBar;
	[System.NonSerialized] bool mStarted;
	[System.NonSerialized] Vector3 mStartPos;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	/// True when the children's widgets span wider than the panel's clip area.
	public bool shouldMoveHorizontally
	{
		get
		{
			UIPanel p = panel;
			if (movement == Movement.Vertical || p == null || p.baseClipRegion.z <= 0f) return false;
			float min = float.MaxValue, max = float.MinValue;
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
			{
				float x = transform.InverseTransformPoint(w.transform.position).x;
				min = Mathf.Min(min, x - w.width * 0.5f);
				max = Mathf.Max(max, x + w.width * 0.5f);
			}
			return max - min > p.baseClipRegion.z;
		}
	}

	void Awake() { Remember(); }

	void Remember()
	{
		if (mStarted) return;
		mStarted = true;
		mStartPos = transform.localPosition;
	}

	/// Moves the panel's content by the offset; the clip area stays where it is on screen.
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset -= new Vector2(relative.x, relative.y);
	}

	/// Back to the position the view started at, scroll bar at 0.
	public void ResetPosition()
	{
		Remember();
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
		MoveRelative(mStartPos - transform.localPosition);
		if (horizontalScrollBar != null) horizontalScrollBar.value = 0f;
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	[System.NonSerialized] GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	/// Springs the scroll view (this object or a parent) so the target sits at the panel's centre.
	public void CenterOn(Transform target)
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (sv == null || target == null) return;
		Transform pt = sv.transform;
		UIPanel p = sv.panel;
		Vector3 centre = p != null ? new Vector3(p.clipOffset.x + p.baseClipRegion.x, p.clipOffset.y + p.baseClipRegion.y, 0f) : Vector3.zero;
		Vector3 offset = pt.InverseTransformPoint(target.position) - centre;
		if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
		else if (sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
		offset.z = 0f;
		mCenteredObject = target.gameObject;
		SpringPanel.Begin(pt.gameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
	}
}

/// Eases its object's local position to target (real time), shifting a panel's clip offset back
/// so the clip area stays put; runs onFinished on arrival.
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target;
	public float strength = 10f;
	public OnFinished onFinished;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * RealTime.deltaTime));
		bool done = (target - after).sqrMagnitude < 0.25f;
		if (done) after = target;
		transform.localPosition = after;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) p.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
		if (!done) return;
		enabled = false;
		if (onFinished != null) onFinished();
	}
}
