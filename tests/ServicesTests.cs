/*
 * Exercises local notifications, the app rating popup, the ANR watchdog, the performance report
 * and the analytics of a failed config download, using the game's App prefab and module data.
 * Console output is captured in a StringWriter for each test, since the URLs opened, state changes
 * and analytics events checked here are read from that output; LogOf returns only what one action
 * writes. Launch runs the game's own start until the Home scene is active. Make, Fill, Set and Get
 * are used through the static import of MissionSelectTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BRIBEVEL.Modules;
using StandIns;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.MissionSelectTests;

namespace Tests
{
	/// <summary>
	/// Local notifications, the rating prompt, the ANR watchdog and module monitors, on the App
	/// prefab and the module data of src/Resources.
	/// </summary>
	public class ServicesTests : GameTest
	{
		readonly StringWriter _log = new StringWriter();
		/// <summary>
		/// Kept so Dispose can give the console back its original writer.
		/// </summary>
		readonly TextWriter _console = Console.Out;

		public ServicesTests()
		{
			Console.SetOut(_log);
		}

		public override void Dispose()
		{
			Console.SetOut(_console);
			base.Dispose();
		}

		/// <summary>The player's launch, through the start's own code.</summary>
		static void Launch()
		{
			Program.Launch();
			// The main scene hands over to the map.
			Assert.True(Runner.RunUntil(() => SceneManager.GetActiveScene().name == "Home", 10));
			Runner.Frames(2);
		}

		static void Pause(bool paused)
		{
			Runner.Broadcast("OnApplicationPause", paused);
		}

		[Fact]
		public void LeavingSchedulesRetentionAndStarterPackAndReturningCancelsThem()
		{
			Launch();
			// With the first display time set to now, the starter pack reminder is expected
			// between 45.9 and 46 hours after the pause.
			PlayerPrefs.SetString("FirstDisplayDateTime", DateTime.Now.ToString());
			// The scene's wrapper, with its come-back message keys.
			var wrapper = Make<NotificationsWrapper>(null);
			Set(wrapper, "_comeBackMessages", new List<string> { "ComeBack1", "ComeBack2" });
			wrapper.gameObject.SetActive(true);
			Runner.Frame();

			Pause(true);
			var now = DateTime.UtcNow;
			var retention = LocalNotifications.Scheduled.Where(n => n.Id.StartsWith("retention")).ToList();
			Assert.Equal(Enumerable.Range(1, 8).Select(d => "retention" + d), retention.Select(n => n.Id));
			// Each retentionN must fire N days after the pause within 0.01 day, about 14 minutes;
			// Substring(9) drops the "retention" prefix to read N.
			Assert.All(retention, n => Assert.InRange((n.FireUtc - now).TotalDays - int.Parse(n.Id.Substring(9)), -0.01, 0.01));
			Assert.All(retention, n => Assert.Contains(n.Message, new[] { "ComeBack1", "ComeBack2" }));
			var pack = Assert.Single(LocalNotifications.Scheduled, n => n.Id.StartsWith("sp"));
			Assert.InRange((pack.FireUtc - now).TotalHours, 45.9, 46);

			// Resuming must cancel the starter pack reminder and leave exactly the eight retention
			// ones.
			Pause(false);
			Assert.DoesNotContain(LocalNotifications.Scheduled, n => n.Id.StartsWith("sp"));
			// Only the retention ones come back, each once.
			Assert.Equal(8, LocalNotifications.Scheduled.Count);
		}

		/// <summary>A new process: the once-per-session flag starts cleared.</summary>
		static void NewSession()
		{
			// The popup is allowed once per session through a static flag, and tests share one
			// process, so it is cleared here.
			typeof(AppRater).GetField("hasDisplayedPopupInCurrentSession", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}

		/// <summary>The popup screen as its prefab holds it, closed.</summary>
		static InfoPopupScreen Popup()
		{
			return Fill(Make<InfoPopupScreen>(null));
		}

		[Fact]
		public void AskForReviewShowsThePopupAndYesOpensTheStorePage()
		{
			Launch();
			var popup = Popup();
			NewSession();

			Assert.True(AppRater.AskForReview(new AppRatingPopup(popup)));
			Assert.True(popup.gameObject.activeSelf);
			Assert.Equal(Localization.Get("AppRateTitle"), Get<UILabel>(popup, "_title").text);
			Assert.Equal(Localization.Get("PopupButtonYes"), Get<UILabel>(popup, "_rightButtonLabel").text);

			popup.ButtonPressed();
			Assert.True(AppRater.HasRated);
			Assert.Contains("Application.OpenURL: market://details?id=com.bribevel.flight", _log.ToString());
			// One display has been counted by the time Yes is pressed.
			Assert.Equal(1, AppRater.PopupDisplayCounter);
		}

		[Fact]
		public void YesOnIOSOpensTheAppStorePage()
		{
			SystemInfo.operatingSystem = "iOS 14.4";
			try
			{
				Launch();
				var popup = Popup();
				NewSession();
				Assert.True(AppRater.AskForReview(new AppRatingPopup(popup)));
				popup.ButtonPressed();
				Assert.Contains("Application.OpenURL: itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID", _log.ToString());
			}
			finally { SystemInfo.operatingSystem = "Android OS"; }
		}

		[Fact]
		public void NoIsCountedAndAnAskPastMaxPopupDisplayShowsNothing()
		{
			Launch();
			var popup = Popup();
			NewSession();
			Assert.True(AppRater.AskForReview(new AppRatingPopup(popup)));
			popup.CancelPressed();
			Assert.False(popup.gameObject.activeSelf);
			Assert.False(AppRater.HasRated);

			// With one display already counted, the next ask after a restart must be refused,
			// leave the popup closed and open no URL.
			Restart();
			Launch();
			popup = Popup();
			NewSession();
			Assert.False(AppRater.AskForReview(new AppRatingPopup(popup)));
			Assert.False(popup.gameObject.activeSelf);
			Assert.DoesNotContain("Application.OpenURL", _log.ToString());
		}

		/// <summary>What is logged while the action runs.</summary>
		string LogOf(Action action)
		{
			// Marks the current log length so only output written by the action is returned.
			int mark = _log.ToString().Length;
			action();
			return _log.ToString().Substring(mark);
		}

		[Fact]
		public void PausingStopsTheWatchdogAndResumingStartsIt()
		{
			Assert.Contains("Initializing ANR Manager", LogOf(() => { BootApp(); Runner.Frame(); }));
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<AnrManager>().GetComponent<AnrSupervisor>());

			var paused = LogOf(() => Pause(true));
			Assert.Contains("HandleApplicationStateChange: True", paused);
			// Pausing must report only the paused state, not a resume as well.
			Assert.DoesNotContain("HandleApplicationStateChange: False", paused);
			Assert.Contains("HandleApplicationStateChange: False", LogOf(() => Pause(false)));
		}

		[Fact]
		public void ThePerformanceReportReachesTheLogOnceTheGameIsReady()
		{
			// Once per process, as the game runs once: cleared for this test's launch.
			typeof(GameMonitor).GetField("_gameInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			Launch();
			// Runs just past two minutes of game time, by which the report must have been logged.
			var log = LogOf(() => Runner.RunSeconds(121));
			Assert.Contains("Event: performanceReport", log);
			Assert.Contains("fps: ", log);
		}

		[Fact]
		public void AFailedConfigDownloadReachesTheAnalyticsLog()
		{
			// The download delegate fails at once with the response "offline", so no network is
			// involved.
			RemoteConfig.Initialize((url, path, login, password, callback, query) => callback(false, "offline"));
			Runner.Frames(2);
			var log = _log.ToString();
			Assert.Contains("Event: download - Timed: False\nParams: ", log);
			Assert.Contains("success: False", log);
			Assert.Contains("response: offline", log);
		}
	}
}
