/*
 * A scroll bar that, after the base start-up, hooks press and drag handlers onto mFG's separate
 * collider object and turns off its collider auto-resizing.
 */
using System;
using UnityEngine;

public class NoAutoResizeScrollBar : UIScrollBar
{
	protected override void OnStart()
	{
		base.OnStart();
		if (mFG != null && mFG.GetComponent<Collider>() != null && mFG.gameObject != gameObject)
		{
			UIEventListener listener = UIEventListener.Get(mFG.gameObject);
			listener.onPress += OnPressForeground;
			listener.onDrag += OnDragForeground;
			mFG.autoResizeBoxCollider = false;
		}
	}
}
