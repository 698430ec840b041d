/*
 * Base for UI screens that activate and can animate in and out using UITweener components on the
 * screen object and its active direct children. Show activates the object and plays each tweener
 * forward, while Hide plays them in reverse; both count the started tweeners in activeTweeners.
 * TweenFinished lowers that count and, at zero, raises EventAllAnimationsFinished and deactivates
 * the object if a hide is in progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIScreen : UnityEngine.MonoBehaviour {
	public bool ShowTopBarLeftButtons { get { return canShowTopBarButtons; } } // We don't need a full screen every time we want the Shop or Settings buttons.

	public bool ShowSpecialPack { get { return showSpecialPack; } }

	[SerializeField] private bool animate;
	[SerializeField] bool canShowTopBarButtons = true;
	[SerializeField] private bool showSpecialPack;

	bool dismissing;
	int activeTweeners;

	public System.Action<UIScreen> EventAllAnimationsFinished;

	public bool Dismissing { get { return dismissing; } }

	/// <summary>
	/// Yields the root's tweener first, then one per direct child active in the hierarchy;
	/// grandchildren are not searched.
	/// </summary>
	IEnumerable<UITweener> Tweeners
	{
		get
		{
			var t = GetComponent<UITweener>();
			if (t != null)
			{
				yield return t;
			}

			foreach (Transform child in transform)
			{
				if (!child.gameObject.activeInHierarchy)
					continue;

				t = child.GetComponent<UITweener>();
				if (t != null)
				{
					yield return t;
				}
			}
		}
	}

	public virtual void Show()
	{
		gameObject.SetActive(true);
		if (animate)
		{
			dismissing = false;
			activeTweeners = 0;
			foreach (var t in Tweeners)
			{
				// Removing before adding keeps a single TweenFinished callback per tweener when
				// Show or Hide repeats.
				EventDelegate.Remove(t.onFinished, TweenFinished);
				t.PlayForward();
				t.ResetToBeginning();
				EventDelegate.Add(t.onFinished, TweenFinished);
				activeTweeners++;
				t.PlayForward();
			}
		}
	}

	public bool IsActive()
	{
		// Counts a screen that is still animating out as active.
		return gameObject.activeInHierarchy || dismissing;
	}

	public virtual void Hide()
	{
		dismissing = true;
		activeTweeners = 0;
		if (animate && gameObject.activeInHierarchy)
		{
			foreach (var t in Tweeners)
			{
				EventDelegate.Remove(t.onFinished, TweenFinished);
				t.PlayReverse();
				t.ResetToBeginning();
				EventDelegate.Add(t.onFinished, TweenFinished);
				activeTweeners++;
				t.PlayReverse();
			}
		}
		// With animation off, or no tweeners found, the screen deactivates and raises the event at
		// once.
		if (activeTweeners == 0)
		{
			dismissing = false;
			gameObject.SetActive(false);
			if (EventAllAnimationsFinished != null)
			{
				EventAllAnimationsFinished(this);
			}
		}

	}

	void TweenFinished()
	{
		// With three tweeners, only the third finish brings the count to zero and fires the event.
		if (--activeTweeners == 0)
		{
			if (EventAllAnimationsFinished != null)
			{
				EventAllAnimationsFinished(this);
			}
			if (dismissing)
			{
				dismissing = false;
				gameObject.SetActive(false);
			}
		}
	}
}
