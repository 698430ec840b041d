/*
 * Checks the core helpers against the test frame loop. Each test advances frames or seconds
 * through Runner and then reads the helper's state, so the chosen durations decide what is
 * asserted: 0.25 s falls inside a 0.5 s wait, and 0.48 s of timer time covers four 100 ms repeats.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL;
using BRIBEVEL.Modules;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Singletons, BRIBEVEL.Coroutine, GameTime and TimerScheduler on the frame loop.</summary>
	public class CoreTests : GameTest
	{
		class Owner : MonoBehaviour { }

		/// <summary>
		/// Yields a 0.5 s wait, then two strings. The typed coroutine keeps the first string, so
		/// "never" must not replace "done".
		/// </summary>
		static IEnumerator Answer()
		{
			yield return new WaitForSeconds(0.5f);
			yield return "done";
			yield return "never";
		}

		/// <summary>
		/// Throws on its second step, one frame in, so the error is raised inside the running
		/// coroutine and must come back out of Value.
		/// </summary>
		static IEnumerator Fails()
		{
			yield return null;
			throw new System.InvalidOperationException("inner");
		}

		[Fact]
		public void SecondManagerThrowsDuplicatedManager()
		{
			GDPRHelper.Create();
			Assert.NotNull(Object.FindObjectOfType<GDPRHelper>());
			new GameObject("second").AddComponent<GDPRHelper>();
			Assert.Contains(Runner.Errors, e => e is UnityException && e.Message == "Duplicated manager");
		}

		[Fact]
		public void CoroutineGivesTheFirstValueOfItsType()
		{
			var owner = new GameObject("owner").AddComponent<Owner>();
			int finished = 0;
			var routine = owner.StartCoroutine<string>(Answer());
			routine.Finished += () => finished++;
			// At 0.25 s the wait is still running, so there is no value. After another 0.5 s (0.75
			// s in all) the value is set and Finished has fired exactly once.
			Runner.RunSeconds(0.25f);
			Assert.False(routine.HasValue);
			Runner.RunSeconds(0.5f);
			Assert.True(routine.HasValue);
			Assert.Equal("done", routine.Value);
			Assert.Equal(1, finished);
			// A cancel after a normal finish changes nothing.
			routine.Cancel();
			Assert.False(routine.IsCancelled);
			Assert.Equal("done", routine.Value);
		}

		[Fact]
		public void CoroutineRethrowsInnerErrorAndCancel()
		{
			var owner = new GameObject("owner").AddComponent<Owner>();
			var failing = owner.StartCoroutine<string>(Fails());
			Runner.Frames(3);
			Assert.Equal("inner", Assert.Throws<System.InvalidOperationException>(() => failing.Value).Message);

			var cancelled = owner.StartCoroutine<string>(Answer());
			cancelled.Cancel();
			Runner.RunSeconds(1f);
			Assert.True(cancelled.IsCancelled);
			Assert.False(cancelled.HasValue);
		}

		[Fact]
		public void SaveWithNullValueReadsBack()
		{
			// The null entry must not stop the document from being written and read back; the
			// coins entry beside it must survive the round trip.
			var document = new BRIBEVEL.Core.SaveDocument();
			document.Root["empty"] = null;
			document.Root["coins"] = 5;
			var read = BRIBEVEL.Core.SaveDocument.FromRawBytes(document.ToRawBytes());
			Assert.Equal(5, (int)read.Root["coins"]);
		}

		[Fact]
		public void GameTimeIsZeroWhilePaused()
		{
			GameTime.Pause();
			Runner.Frame();
			Assert.Equal(0f, GameTime.DeltaTime);
			GameTime.Resume();
			Runner.Frame();
			Assert.Equal(Time.deltaTime, GameTime.DeltaTime);
			Assert.True(GameTime.DeltaTime > 0);
		}

		[Fact]
		public void TimersFireInOrderRepeatAndStop()
		{
			// Reset clears timers left by earlier tests. At 80 ms only the 50 ms one-shot has
			// fired. By 480 ms the 100 ms repeater is due at 100, 200, 300 and 400, and a single
			// Tick runs all four. After RemoveTimer, the total stays at five: once1 plus four
			// repeats.
			TimerScheduler.Reset();
			var fired = new List<string>();
			uint repeating = TimerScheduler.AddTimer(100, 100, () => fired.Add("repeat"));
			TimerScheduler.AddTimer<string, int>(50, 0, (s, n) => fired.Add(s + n), "once", 1);
			Runner.RunSeconds(0.08f);
			TimerScheduler.Tick();
			Assert.Equal(new[] { "once1" }, fired);
			// A late tick catches up every missed repeat.
			Runner.RunSeconds(0.4f);
			TimerScheduler.Tick();
			Assert.Equal(4, fired.Count(f => f == "repeat"));
			TimerScheduler.RemoveTimer(repeating);
			Runner.RunSeconds(0.5f);
			TimerScheduler.Tick();
			Assert.Equal(5, fired.Count);
		}
	}
}
