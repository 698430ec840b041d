// Stand-in for NGUI's EventDelegate (NGUI is not rebuilt here): a callback, either a delegate or a
// serialized target + method name (fields "mTarget", "mMethodName" in assets), run by Execute.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	public bool oneShot;
	[NonSerialized] Callback mCallback;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }

	public string methodName { get { return mCallback != null ? mCallback.Method.Name : mMethodName; } }

	void Set(Callback call)
	{
		mCallback = call;
		mTarget = call != null ? call.Target as MonoBehaviour : null;
		mMethodName = call != null ? call.Method.Name : null;
	}

	bool Matches(Callback call)
	{
		if (call == null) return false;
		if (mCallback != null) return mCallback == call;
		return ReferenceEquals(mTarget, call.Target) && mMethodName == call.Method.Name;
	}

	/// Runs the callback; a target+method pair is bound by reflection (parameterless, any access).
	public bool Execute()
	{
		if (mCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			for (Type t = mTarget.GetType(); t != null && mCallback == null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, m);
			}
		}
		if (mCallback == null || (!ReferenceEquals(mTarget, null) && mTarget == null)) return false;
		mCallback();
		return true;
	}

	public override string ToString() { return mTarget != null ? mTarget.GetType().Name + "/" + methodName : methodName; }

	/// Runs every delegate of the list once; those added meanwhile wait for the next call, removed
	/// ones are skipped, oneShot ones are removed after running.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray())
		{
			if (d == null || !list.Contains(d)) continue;
			d.Execute();
			if (d.oneShot) list.Remove(d);
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	/// Adds the callback unless the list already holds one with the same target and method.
	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null || callback == null) return null;
		foreach (EventDelegate d in list) if (d != null && d.Matches(callback)) return d;
		EventDelegate ed = new EventDelegate(callback);
		ed.oneShot = oneShot;
		list.Add(ed);
		return ed;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Matches(callback)) { list.RemoveAt(i); return true; }
		}
		return false;
	}
}
