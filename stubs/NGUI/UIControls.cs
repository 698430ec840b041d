// Stand-in for NGUI's controls and input glue (NGUI is not rebuilt here): buttons, toggles, popup
// lists, progress/scroll bars, key bindings, event listeners, UICamera and drag and drop. A test
// "clicks" with go.SendMessage("OnClick"), presses with ("OnPress", bool), drags with ("OnDrag", Vector2).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	[SerializeField] bool mIsEnabled = true;

	public bool isEnabled { get { return enabled && mIsEnabled; } set { mIsEnabled = value; } }

	void OnClick()
	{
		if (!isEnabled) return;
		UIButton prev = current;
		current = this;
		try { EventDelegate.Execute(onClick); } finally { current = prev; }
	}
}

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;
	public bool startsActive;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[System.NonSerialized] bool mSet;
	[System.NonSerialized] bool mIsActive;

	/// Changing the value runs onChange with current set to this toggle.
	public bool value
	{
		get { return mSet ? mIsActive : startsActive; }
		set
		{
			bool was = this.value;
			mSet = true;
			mIsActive = value;
			if (was == value) return;
			UIToggle prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); } finally { current = prev; }
		}
	}

	void OnClick() { if (enabled) value = !value; }
}

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			UIPopupList prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); } finally { current = prev; }
		}
	}

}

public class UIProgressBar : MonoBehaviour
{
	public delegate void OnDragFinished();
	public static UIProgressBar current;

	public OnDragFinished onDragFinished;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected UIWidget mFG;
	[SerializeField] protected float mValue = 1f;
	[SerializeField] int mSteps;

	public int numberOfSteps { get { return mSteps; } set { mSteps = value; this.value = mValue; } }

	/// 0..1, snapped to numberOfSteps when there are more than one; a change runs onChange.
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mSteps > 1) v = Mathf.Round(v * (mSteps - 1)) / (mSteps - 1);
			if (v == mValue) return;
			mValue = v;
			UIProgressBar prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); } finally { current = prev; }
		}
	}

	void Start() { OnStart(); }
	protected virtual void OnStart() { }

	void OnPress(bool isPressed) { OnPressForeground(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { OnDragForeground(gameObject, delta); }

	protected void OnPressForeground(GameObject go, bool isPressed)
	{
		if (!isPressed && onDragFinished != null) onDragFinished();
	}

	/// A drag across the bar's whole length (its widget's longer side) moves the value by 1.
	protected void OnDragForeground(GameObject go, Vector2 delta)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w == null) w = mFG;
		if (w == null) return;
		bool horizontal = w.width >= w.height;
		value = mValue + (horizontal ? delta.x / w.width : delta.y / w.height);
	}
}

public class UIScrollBar : UIProgressBar
{
}

/// Turns a key press into a click on its object.
public class UIKeyBinding : MonoBehaviour
{
	public KeyCode keyCode;

	void Update()
	{
		if (keyCode != 0 && Input.GetKeyDown(keyCode))
			SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener l = go.GetComponent<UIEventListener>();
		return l != null ? l : go.AddComponent<UIEventListener>();
	}
}

/// Nothing is rendered, so nothing is ever under the pointer; a test may set hoveredObject/lastHit.
public class UICamera : MonoBehaviour
{
	public static RaycastHit lastHit;
	public static GameObject hoveredObject;

	static UICamera() { Runner.Resetting += () => { lastHit = default(RaycastHit); hoveredObject = null; }; }

	public static bool Raycast(Vector3 inPos) { return false; }
}

/// Drag and drop: OnDragStart, OnDrag (moves the item), OnDragEnd releases it over UICamera.hoveredObject.
public class UIDragDropItem : MonoBehaviour
{
	[System.NonSerialized] Transform mParent;
	[System.NonSerialized] Vector3 mStartPos;
	[System.NonSerialized] bool mDragging;

	void OnDragStart() { StartDragging(); }
	void OnDrag(Vector2 delta) { if (mDragging) transform.localPosition += new Vector3(delta.x, delta.y, 0f); }
	void OnDragEnd() { if (!mDragging) return; mDragging = false; OnDragDropRelease(UICamera.hoveredObject); }

	protected virtual void StartDragging()
	{
		mDragging = true;
		mParent = transform.parent;
		mStartPos = transform.localPosition;
	}

	/// Puts the item back where the drag started.
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		transform.parent = mParent;
		transform.localPosition = mStartPos;
	}
}
