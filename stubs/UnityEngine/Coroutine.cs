// Stand-in for UnityEngine's coroutines and yield instructions (the engine is not rebuilt here): run on Runner's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float s; public WaitForSeconds(float seconds) { s = seconds; } }
	public sealed class WaitForSecondsRealtime : YieldInstruction { public float waitTime { get; set; } public WaitForSecondsRealtime(float time) { waitTime = time; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		bool allow = true;
		Action<AsyncOperation> done;
		internal Action onFinish;
		public bool isDone { get; internal set; }
		public float progress { get; private set; }
		public int priority { get; set; }
		public bool allowSceneActivation
		{
			get { return allow; }
			set { allow = value; if (value && progress >= 0.9f && !isDone) Runner.Later(Finish); }
		}
		public event Action<AsyncOperation> completed { add { if (isDone) value(this); else done += value; } remove { done -= value; } }
		internal void Ready() { progress = 0.9f; if (allow) Finish(); }
		internal void Finish()
		{
			if (isDone) return;
			onFinish?.Invoke();
			progress = 1f; isDone = true;
			done?.Invoke(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object a;
		public Object asset { get { return a; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object wait;
		internal double until;
		internal int frame, step;

		/// Runs the body up to its next yield and records what it waits for.
		internal void Step()
		{
			while (!done && stack.Count > 0)
			{
				var top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Runner.Fail(e); done = true; return; }
				if (!moved) { stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator ie) { stack.Push(ie); continue; }
				wait = y; frame = Time.frameCount; step = Runner.FixedSteps;
				if (y is WaitForSeconds ws) until = Time.timeD + ws.s;
				else if (y is WaitForSecondsRealtime wr) until = Time.realD + wr.waitTime;
				return;
			}
			done = true;
		}

		/// phase: 0 after Update, 1 after a fixed step, 2 end of frame.
		internal bool Ready(int phase)
		{
			if (owner == null || !owner.go.activeInHierarchy) { done = true; return false; }
			switch (wait)
			{
				case WaitForFixedUpdate _: return phase == 1 && step < Runner.FixedSteps;
				case WaitForEndOfFrame _: return phase == 2;
			}
			if (phase != 0 || frame >= Time.frameCount) return false;
			switch (wait)
			{
				case WaitForSeconds _: return Time.timeD >= until - 1e-9;
				case WaitForSecondsRealtime _: return Time.realD >= until - 1e-9;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}
	}
}
