// Stand-in for UnityEngine's coroutines and yield instructions (the engine is not rebuilt here): run on Runner's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal Action onFinish;
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress gets no gradual values here: it changes only when Ready or Finish runs, unlike
		/// Unity, which reports intermediate progress while an operation loads.
		/// </summary>
		public float progress { get; private set; }
		internal void Ready() { progress = 0.9f; Finish(); }
		internal void Finish()
		{
			if (isDone) return;
			onFinish?.Invoke();
			progress = 1f; isDone = true;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object loadedAsset;
		public Object asset { get { return loadedAsset; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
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
				var current = top.Current;
				if (current is IEnumerator ie) { stack.Push(ie); continue; }
				wait = current; frame = Time.frameCount; step = Runner.FixedSteps;
				if (current is WaitForSeconds ws) until = Time.timeD + ws.seconds;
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
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}
	}
}
