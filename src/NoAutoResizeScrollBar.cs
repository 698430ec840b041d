using System;
using UnityEngine;

public class NoAutoResizeScrollBar : UIScrollBar
{
	protected override void OnStart()
	{
		base.OnStart();
		// Hooks the foreground only when it has its own collider and is a separate object, so
		// presses on the handle drive the bar.
		if (mFG != null && mFG.GetComponent<Collider>() != null && mFG.gameObject != gameObject)
		{
			UIEventListener uIEventListener = UIEventListener.Get(mFG.gameObject);
			uIEventListener.onPress = (UIEventListener.BoolDelegate)Delegate.Combine(uIEventListener.onPress, new UIEventListener.BoolDelegate(OnPressForeground));
			uIEventListener.onDrag = (UIEventListener.VectorDelegate)Delegate.Combine(uIEventListener.onDrag, new UIEventListener.VectorDelegate(OnDragForeground));
			// Keeps NGUI from resizing the handle's collider to match the foreground sprite.
			mFG.autoResizeBoxCollider = false;
		}
	}
}
