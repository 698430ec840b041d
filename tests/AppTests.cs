/*
 * Checks the App across launches. One test runs the built start twice as a child dotnet process on
 * the same data path. The others launch in this process and call Restart between launches to check
 * that coins, audio settings and the session event come back, and that navigation requests are
 * dropped while a scene change is under way.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	/// <summary>Boot from the start, saves across launches, settings and scene navigation (App).</summary>
	public class AppTests : GameTest
	{
		/// <summary>The launch path in this process: the start's own launch, then its first frames.</summary>
		public static void Launch()
		{
			Program.Launch();
			Runner.Frames(3);
		}

		/// <summary>
		/// Runs Start.dll with the data path and returns its standard output. Stdout is read
		/// asynchronously while stderr is drained, so neither pipe can fill and stall the child.
		/// The test fails if the process takes over two minutes or exits non-zero.
		/// </summary>
		string RunStart()
		{
			var start = Path.Combine(AppContext.BaseDirectory, "Start.dll");
			var info = new ProcessStartInfo("dotnet", $"\"{start}\" \"{DataPath}\" 3")
			{
				RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
			};
			using var process = Process.Start(info);
			var output = process.StandardOutput.ReadToEndAsync();
			process.StandardError.ReadToEnd();
			Assert.True(process.WaitForExit(120000));
			Assert.Equal(0, process.ExitCode);
			return output.Result;
		}

		[Fact]
		public void StartTwiceMakesNewGameThenLoadsIt()
		{
			// The first run finds zero saved documents and writes savegame.bin. The second run
			// loads it, and the same User Id in both logs shows that the user came from the save.
			var first = RunStart();
			Assert.Contains("LoadGame: non-null docs: 0", first);
			// The start's loopback servers answer: the remote config is downloaded and the server time validated.
			Assert.Contains("statusCode: 200", first);
			Assert.Contains("Server time validated", first);
			Assert.True(File.Exists(Path.Combine(DataPath, "savegame.bin")));
			var second = RunStart();
			Assert.DoesNotContain("LoadGame: non-null docs: 0", second);
			// A log without the line gives an empty id, hence the NotEmpty before the two ids are
			// compared.
			string UserId(string log) => Regex.Match(log, @"User Id: (\S+)").Groups[1].Value;
			Assert.NotEmpty(UserId(first));
			Assert.Equal(UserId(first), UserId(second));
		}

		[Fact]
		public void SavedCoinsComeBackOnNextLaunch()
		{
			Launch();
			int coins = App.User.SoftCurrency + 1234;
			App.User.SoftCurrency = coins;
			Assert.True(App.SaveGame());
			Restart();
			Launch();
			Assert.Equal(coins, App.User.SoftCurrency);
		}

		[Fact]
		public void LaunchRaisesSessionStarted()
		{
			int started = 0;
			Action onStarted = () => started++;
			App.SessionStarted += onStarted;
			Launch();
			App.SessionStarted -= onStarted;
			Assert.Equal(1, started);
		}

		[Fact]
		public void SettingsSurviveRestart()
		{
			Launch();
			App.MusicEnabled = false;
			App.AudioEnabled = false;
			Assert.True(Framework.Music.Mute);
			Assert.True(AudioListener.pause);
			Restart();
			// A new process starts unmuted.
			Framework.Music.Mute = false;
			AudioListener.pause = false;
			Launch();
			Assert.False(App.MusicEnabled);
			Assert.False(App.AudioEnabled);
			Assert.True(Framework.Music.Mute);
			Assert.True(AudioListener.pause);
		}

		[Fact]
		public void NavigationIgnoredWhileSceneChanges()
		{
			Launch();
			// First waits out the launch's own scene change to reach the map. GotoModeSelect then
			// starts a change, and a PlayLevel during it is dropped: LastPlayedLevel stays null
			// and the scene ends on RegionSelect. Only a second PlayLevel, made after the change,
			// reaches the level.
			Runner.RunUntil(() => !UnityEngine.Object.FindObjectOfType<App>().ChangingScene, 5);
			Assert.Equal(App.AppState.Map, App.State);
			App.GotoModeSelect();
			Assert.True(UnityEngine.Object.FindObjectOfType<App>().ChangingScene);
			App.PlayLevel(App.User.AllLevels.First());
			Assert.True(Runner.RunUntil(() => !UnityEngine.Object.FindObjectOfType<App>().ChangingScene, 5));
			Assert.Equal("RegionSelect", SceneManager.GetActiveScene().name);
			Assert.Null(App.LastPlayedLevel);
			App.PlayLevel(App.User.AllLevels.First());
			Assert.True(Runner.RunUntil(() => App.LastPlayedLevel != null, 5));
			Assert.Equal(App.AppState.Level, App.State);
		}
	}
}
