// Stand-in for NGUI's tweens (NGUI is not rebuilt here): UITweener advances its factor in Update
// with the frame loop's time and runs onFinished at the end, forward or reverse; TweenAlpha,
// TweenPosition and TweenScale apply the value to their object.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[System.NonSerialized] float mFactor;
	[System.NonSerialized] float mSign = 1f;
	[System.NonSerialized] bool mStarted;
	[System.NonSerialized] float mDelayLeft;

	public float amountPerDelta { get { return mSign * (duration > 0f ? 1f / duration : 1000f); } }

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!mStarted) { mStarted = true; mDelayLeft = delay; }
		if (mDelayLeft > 0f) { mDelayLeft -= delta; return; }
		mFactor += amountPerDelta * delta;
		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
			else if (mFactor < 0f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mSign = -mSign; }
			else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mSign = -mSign; }
		}
		if (style == Style.Once && (duration <= 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = duration <= 0f ? (mSign > 0f ? 1f : 0f) : Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			mStarted = false;
			UITweener prev = current;
			current = this;
			try { EventDelegate.Execute(onFinished); } finally { current = prev; }
		}
		else Sample(mFactor, false);
	}

	public void Sample(float factor, bool isFinished)
	{
		float v = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn: v = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - v)); break;
			case Method.EaseOut: v = Mathf.Sin(0.5f * Mathf.PI * v); break;
			// EaseInOut here is 0.5 - 0.5·cos(πv), unlike NGUI, which uses v - sin(2πv)/(2π). Both
			// run from 0 to 1, but the curve between differs: at v = 0.25 this gives about 0.146,
			// while NGUI gives about 0.091.
			case Method.EaseInOut: v = 0.5f - 0.5f * Mathf.Cos(Mathf.PI * v); break;
		}
		// The eased value goes straight to OnUpdate, unlike NGUI's Sample, which first passes it
		// through the tween's animationCurve; this stub has no such curve.
		OnUpdate(v, isFinished);
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	/// Sets the direction and enables the tween; it moves on from its current factor.
	public void Play(bool forward)
	{
		mSign = forward ? 1f : -1f;
		// Enabling is all Play does here, unlike NGUI, whose Play also runs Update at once; in
		// this stub the first step and its Sample wait for the next frame's Update.
		enabled = true;
	}

	/// Back to the start of the current direction (factor 0 forward, 1 reverse), delay again.
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mSign < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value
	{
		get { UIRect r = GetComponent<UIRect>(); return r != null ? r.alpha : 1f; }
		set { UIRect r = GetComponent<UIRect>(); if (r != null) r.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}
