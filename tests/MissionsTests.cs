/*
 * Plays missions through the frame loop. Each test places its objective objects, then Level wires
 * a MissionController, the HUD, pause, fail and complete screens and a LevelController through
 * named private fields, activates them and runs frames until the first objective is active. Tests
 * then act through the HUD (throttle, gear, pause, drop) or the screens, run game time with
 * Runner, and assert on objective state, screens, labels and saved user data. Screen fills each
 * screen's widgets and gives every tweener field left null a TweenAlpha. _opponents has to be set
 * before Level to make the mission a race, and every test checks that Runner.Errors stayed empty.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Tests.MissionSelectTests;

namespace Tests
{
	/// <summary>
	/// A mission played through the frame loop, with the level scene's objects built as the scene
	/// holds them: ground and camera, the spawner with its controllers, the MissionController with
	/// its trigger objectives, the HUD and screens under a UI root, and the LevelController; the
	/// airplane and the mission come from src/Resources.
	/// </summary>
	public class MissionsTests : GameTest
	{
		/// <summary>
		/// The controller and screens below are set by Level and read by the tests afterwards.
		/// </summary>
		MissionController _mc;
		HudScreen _hud;
		PauseScreen _pause;
		MissionFailScreen _fail;
		MissionCompleteScreen _complete;
		MissionData _mission;
		Airplane _plane;
		/// <summary>
		/// Stays empty unless a test fills it before calling Level; its length decides _isRace.
		/// </summary>
		Transform[] _opponents = new Transform[0];

		public MissionsTests()
		{
			// Each test starts on a booted App with one frame already run.
			BootApp();
			Runner.Frame();
		}

		/// <summary>The pause screen goes first: its OnDestroy reads App.User, which would load a new App during the reset.</summary>
		public override void Dispose()
		{
			// Unity's object check is false both when Level never ran and when the screen is
			// already destroyed.
			if (_pause)
				Object.DestroyImmediate(_pause.gameObject);
			base.Dispose();
		}

		static Transform Point(float z)
		{
			// Points sit 60 m up, on the same line as the airplane's start, so only z matters.
			var t = new GameObject("Point").transform;
			t.position = new Vector3(0f, 60f, z);
			return t;
		}

		/// <summary>A gate 300 m wide and high across the flight path at z, completed by flying through it.</summary>
		static TriggerMissionObjective Gate(float z, float seconds = 0f)
		{
			var gate = Make<TriggerMissionObjective>(null, "Gate" + z);
			gate.transform.position = new Vector3(0f, 60f, z);
			var box = gate.gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(300f, 300f, 20f);
			// Passing the gate counts only in these airplane states.
			Set(gate, "_airplaneStates", new[] { Airplane.State.Flying, Airplane.State.GainAltitude, Airplane.State.Landing });
			Set(gate, "_description", "Gate" + z);
			// Tests leave this at 0 except for the timed gate in the retry test.
			Set(gate, "_timeSeconds", seconds);
			gate.gameObject.SetActive(true);
			return gate;
		}

		/// <summary>An angled gate at z, its arc turning red or green with the airplane's roll.</summary>
		static TriggerAngleMissionObjective AngledGate(float z, float seconds)
		{
			var gate = Make<TriggerAngleMissionObjective>(null, "AngledGate" + z);
			gate.transform.position = new Vector3(0f, 60f, z);
			// The box keeps its default size; the gate is only ever placed at 5000 m, which the
			// airplane cannot reach within its seconds (2 s at 45 m/s is 90 m).
			gate.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			Set(gate, "_airplaneStates", new[] { Airplane.State.Flying });
			Set(gate, "_timeSeconds", seconds);
			// The arc has a MeshRenderer so the gate has something to colour.
			Set(gate, "_shadow", new GameObject("Shadow"));
			var arc = new GameObject("Arc");
			arc.AddComponent<MeshRenderer>();
			Set(gate, "_arc", arc);
			gate.gameObject.SetActive(true);
			return gate;
		}

		/// <summary>A screen under the UI root, its widgets filled in, the tweens (abstract, left by Fill) as TweenAlpha.</summary>
		internal static T Screen<T>(Transform ui) where T : Component
		{
			var screen = Fill(Make<T>(ui));
			// Inactive children are included, so widgets on hidden parts of the screen are patched
			// too.
			foreach (var c in screen.GetComponentsInChildren<MonoBehaviour>(true))
				for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.FieldType == typeof(UITweener) && f.GetValue(c) == null)
						{
							var child = new GameObject(f.Name);
							// The tween lives on a child named after the field, parented without
							// keeping world position.
							child.transform.SetParent(c.transform, false);
							f.SetValue(c, child.AddComponent<TweenAlpha>());
						}
			return screen;
		}

		/// <summary>The level scene for Region1Mission1 with these objectives; the plane starts 60 m up at 45 m/s heading +z.</summary>
		void Level(float missionSeconds, params MissionObjective[] objectives)
		{
			App.User.ControlTypeArcade = true;
			App.User.SelectedAirplane = Resources.Load<AirplaneData>("Data/Airplanes/LandPlane");
			// Region 0, level 0 is cast to MissionData; the same object is checked later for
			// completion and stars.
			_mission = (MissionData)App.User.Regions[0].Levels[0];
			App.User.Regions.SelectedLevel = _mission;

			FlightTests.FlightScene(20000f);

			_mc = Make<MissionController>(null);
			var start = ScriptableObject.CreateInstance<AirplaneStartState>();
			// At 45 m/s the gate at 250 m is reached in about 5.6 s, well within the tests' 15 s
			// wait.
			start.AirplaneSnapshot = new Airplane.AirplaneSnapshot(new Vector3(0f, 60f, 0f), Vector3.zero, new Vector3(0f, 0f, 45f), Vector3.zero, Airplane.State.Flying, 60f);
			Set(_mc, "_airplaneState", start);
			Set(_mc, "_airplaneSpawnPoint", Point(0f));
			Set(_mc, "_endCutsceneStartPosition", Point(2000f));
			Set(_mc, "_endCutsceneEndPosition", Point(2500f));
			Set(_mc, "_mapLightSceneName", "Region1");
			Set(_mc, "_baseSceneName", "Region1Mission1Pickups");
			Set(_mc, "_timeSeconds", missionSeconds);
			Set(_mc, "_objectives", new List<MissionObjective>(objectives));
			// Any opponent makes the mission a race, which turns on the HUD's race position and
			// countdown.
			Set(_mc, "_isRace", _opponents.Length > 0);
			Set(_mc, "_opponents", _opponents);
			_mc.gameObject.SetActive(true);

			var ui = new GameObject("UI");
			// The UI stays inactive while screens are built and fields set, and is switched on
			// only once the LevelController is wired.
			ui.SetActive(false);
			ui.AddComponent<UIRoot>();
			_hud = Screen<HudScreen>(ui.transform);
			Set(_hud, "_activatedButton", new Texture2D(1, 1) { name = "On" });
			Set(_hud, "_deactivatedButton", new Texture2D(1, 1) { name = "Off" });
			var countdown = Fill(Get<GameObject>(_hud, "_raceCountdown").AddComponent<RaceCountdown>());
			Set(countdown, "_tick", countdown.gameObject.AddComponent<TweenAlpha>());
			// The countdown test reads the throttle bar's sprite alpha, so the bar needs a
			// UISprite.
			Get<UIProgressBar>(_hud, "_throttleBar").gameObject.AddComponent<UISprite>();
			_pause = Screen<PauseScreen>(ui.transform);
			_fail = Screen<MissionFailScreen>(ui.transform);
			_complete = Screen<MissionCompleteScreen>(ui.transform);
			// The complete screen and its star widgets get AudioSources to play on.
			_complete.gameObject.AddComponent<AudioSource>();
			foreach (var star in new[] { "_star1", "_star2", "_star3" })
				Get<UIWidget>(_complete, star).gameObject.AddComponent<AudioSource>();
			Get<GameObject>(_complete, "_xpBackgroundBar").AddComponent<UIWidget>();
			// The animated counters get a UILabel and a plain {0} format, so their text is the
			// bare number the tests compare, such as 300.
			foreach (var counter in new[] { "_reward", "_videoRewardLabel" })
			{
				var text = Get<AnimatedNumericalText>(_complete, counter);
				text.gameObject.AddComponent<UILabel>();
				Set(text, "_stringFormat", "{0}");
			}

			var level = Make<LevelController>(null);
			Set(level, "_hud", _hud);
			Set(level, "_pauseScreen", _pause);
			Set(level, "_failScreen", _fail);
			Set(level, "_completeScreen", _complete);
			Set(level, "_warningOutOfBounds", Screen<WarningOutOfBounds>(ui.transform));
			Set(level, "_warningMaxAltitude", Screen<WarningMaxAltitude>(ui.transform));
			ui.SetActive(true);
			level.gameObject.SetActive(true);

			// Waits up to 2 s for the first objective; on failure the logged errors are shown as
			// the message.
			Assert.True(Runner.RunUntil(() => objectives[0].Active, 2f), string.Join("\n", Runner.Errors));
			// The airplane exists only after the controller has spawned it.
			_plane = Object.FindObjectOfType<Airplane>();
			Assert.True(_hud.gameObject.activeSelf);
		}

		void Throttle(float value)
		{
			// The bar's value is set first and then the HUD's change handler is called, as the
			// bar's callback would.
			Get<UIProgressBar>(_hud, "_throttleBar").value = value;
			_hud.ThrottleChanged();
		}

		[Fact]
		public void FlyingThroughTheGatesInOrderCompletesTheMissionAndSavesItsReward()
		{
			// A star with a 40 m radius at z 120, on the path before the first gate, so flying to
			// the gate picks it up.
			var star = new GameObject("Star");
			star.transform.position = new Vector3(0f, 60f, 120f);
			star.AddComponent<SphereCollider>().isTrigger = true;
			star.GetComponent<SphereCollider>().radius = 40f;
			star.AddComponent<CollectableStar>();
			var first = Gate(250f);
			var second = Gate(500f);
			Level(0f, first, second);
			Throttle(0.7f);
			// Baselines for the reward checks, read after Level so only this mission's rewards
			// count.
			int coins = App.User.SoftCurrency, xp = App.User.XP;
			// The bonus video was watched in the briefing.
			App.User.VideoRewardAvailable = true;

			Assert.True(Runner.RunUntil(() => first.Completed, 15f));
			Assert.False(star.activeSelf);
			Assert.True(second.Active);
			Assert.True(Runner.RunUntil(() => _complete.gameObject.activeSelf, 30f));
			Assert.True(second.Completed);
			Assert.False(_fail.gameObject.activeSelf);
			// The mission's star and the one picked up: the fixed reward 50, the stars' 100 and 150;
			// the video's bonus, half of those 300; fixed XP 20 and the mission's 40.
			Assert.True(_mission.IsCompleted && _mission.Star1IsCompleted && _mission.Star2IsCompleted && !_mission.Star3IsCompleted);
			Assert.Equal(coins + 450, App.User.SoftCurrency);
			Assert.Equal(xp + 60, App.User.XP);
			Assert.False(App.User.VideoRewardAvailable);
			// 3.5 s lets the animated counters finish before their text is read.
			Runner.RunSeconds(3.5f);
			Assert.Equal("300", Get<AnimatedNumericalText>(_complete, "_reward").GetComponent<UILabel>().text);
			Assert.Equal("150", Get<AnimatedNumericalText>(_complete, "_videoRewardLabel").GetComponent<UILabel>().text);
			Assert.Empty(Runner.Errors);

			// A restart with a new boot shows that stars, coins, XP and the used video bonus were
			// saved.
			Restart();
			BootApp();
			Assert.True(App.User.Regions[0].Levels[0].Star2IsCompleted);
			Assert.Equal(coins + 450, App.User.SoftCurrency);
			Assert.Equal(xp + 60, App.User.XP);
			Assert.False(App.User.VideoRewardAvailable);
		}

		[Fact]
		public void FlyingIntoAThermalShowsTheHudIndicatorAndLeavingHidesIt()
		{
			// The thermal is a child of PushUpAirCurrents, with a box 100 m deep centred at z 300.
			var currents = new GameObject("AirCurrents").AddComponent<PushUpAirCurrents>();
			var thermal = new GameObject("Thermal");
			thermal.transform.SetParent(currents.transform, false);
			thermal.transform.position = new Vector3(0f, 60f, 300f);
			thermal.AddComponent<BoxCollider>().isTrigger = true;
			thermal.GetComponent<BoxCollider>().size = new Vector3(200f, 200f, 100f);
			thermal.AddComponent<PushUpAirTrigger>();
			// A gate at 5000 m keeps the mission running while the airplane crosses the thermal.
			Level(0f, Gate(5000f));
			// Hidden at the start, as the HUD prefab holds it.
			var wind = Get<GameObject>(_hud, "_gliderWind");
			wind.SetActive(false);

			Assert.True(Runner.RunUntil(() => wind.activeSelf, 10f));
			// The box spans z 250 to 350; the range allows some travel past the face before the
			// check (45 m/s is under a metre per frame at common rates).
			Assert.InRange(_plane.Position.z, 240f, 360f);
			Assert.True(Runner.RunUntil(() => !wind.activeSelf, 10f));
			// The indicator clears after the far face at 350.
			Assert.InRange(_plane.Position.z, 340f, 420f);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void ARaceShowsItsOpeningPositionOnTheHud()
		{
			// The one opponent is nearer the finish and stays ahead: the player opens second.
			_opponents = new[] { Point(4000f) };
			Level(0f, Gate(5000f));
			// The label is compared with the localized text for the key, not a fixed string.
			Assert.Equal(Localization.Get("HudRaceAbreviationSecond"), Get<UILabel>(_hud, "_racePositionLabel").text);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void ATimedObjectiveThatRunsOutFailsTheMission()
		{
			var gate = AngledGate(5000f, 2f);
			Level(0f, gate);
			// After 1 s of the gate's 2 s nothing has failed; after 2.5 s in all, the time is up.
			Runner.RunSeconds(1f);
			Assert.False(_fail.gameObject.activeSelf);

			Runner.RunSeconds(1.5f);
			Assert.True(_fail.gameObject.activeSelf);
			Assert.Equal("Time is up.", Get<UILabel>(_fail, "_causeLabel").text);
			Assert.False(_hud.gameObject.activeSelf);
			Assert.False(_mission.IsCompleted);
			// A delta time of 0 shows that game time stops once the fail screen is up.
			Assert.Equal(0f, GameTime.DeltaTime);
			Assert.False(gate.Completed);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void TheHudShowsTheMissionsRemainingTimeInMinutesAndSeconds()
		{
			// 90.5 s shows as 01:30, the half second dropped; the check below also keeps the raw
			// localization key out of the text.
			Level(90.5f, Gate(5000f));
			// Two frames let the HUD write the label.
			Runner.Frames(2);
			var time = Get<UILabel>(_hud, "_objectiveTime");
			Assert.True(time.gameObject.activeSelf);
			Assert.Contains("01:30", time.text);
			Assert.DoesNotContain("HudRemaningTime", time.text);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void RetryAfterAFailPaysAndFliesOnFromTheLastCheckpoint()
		{
			var first = Gate(250f);
			// The late gate is timed at 3 s and too far away to reach, so it fails after the first
			// gate.
			var late = Gate(5000f, 3f);
			Level(0f, first, late);
			// 1000 coins, so the retry's cost shows as the drop to 900.
			App.User.SoftCurrency = 1000;
			Assert.True(Runner.RunUntil(() => first.Completed, 15f));
			Assert.True(Runner.RunUntil(() => _fail.gameObject.activeSelf, 5f));
			Assert.True(Get<GameObject>(_fail, "_retryGroup").activeSelf);
			// The late gate starts around z 250; 3 s at 45 m/s adds about 135 m, so the fail comes
			// past z 350.
			Assert.True(_plane.transform.position.z > 350f);

			_fail.RetryMission();
			Assert.False(_fail.gameObject.activeSelf);
			Assert.Equal(900, App.User.SoftCurrency);
			// Retry puts the airplane back near the last completed gate at z 250, and the late
			// gate's timer back to its full 3 s.
			Assert.True(_plane.transform.position.z < 280f);
			Assert.True(late.Active);
			Assert.Equal(3f, late.RemaningTime);
			Runner.RunSeconds(1f);
			// After 1 s the timer is under 2.1, allowing a frame of slack, and the airplane is
			// moving again.
			Assert.True(late.RemaningTime < 2.1f);
			Assert.True(_plane.transform.position.z > 280f);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void TheHudDropButtonDropsTheCargoInTheZoneAndCompletesTheDropObjective()
		{
			var cargo = new GameObject("Cargo");
			// The cargo starts 500 m below the start point, away from the flight line.
			cargo.transform.position = new Vector3(0f, -500f, 0f);
			cargo.AddComponent<DropObject>();
			var zone = Make<DropMissionObjective>(null, "Zone");
			zone.transform.position = new Vector3(0f, 60f, 300f);
			// A capsule of radius 100 m around z 300, so the airplane enters it near z 200.
			var capsule = zone.gameObject.AddComponent<CapsuleCollider>();
			capsule.isTrigger = true;
			capsule.radius = 100f;
			capsule.height = 300f;
			Set(zone, "_dropObject", cargo.GetComponent<DropObject>());
			zone.gameObject.SetActive(true);
			Level(0f, zone);
			var drop = Get<UIButton>(_hud, "_dropButton").gameObject;
			Runner.Frame();
			// The drop button stays hidden until the airplane is inside the zone.
			Assert.False(drop.activeSelf);

			Assert.True(Runner.RunUntil(() => drop.activeSelf, 10f));
			Assert.True(_plane.IsInsideDropZone);
			// Half a second inside the zone without pressing Drop does not complete the objective.
			Runner.RunSeconds(0.5f);
			Assert.False(zone.Completed);
			_hud.Drop();
			Assert.True(Runner.RunUntil(() => zone.Completed, 1f));
			// Two DropObjects after the drop: the original cargo and one more.
			Assert.Equal(2, Object.FindObjectsOfType<DropObject>().Length);
			Assert.False(_plane.IsInsideDropZone);
			Assert.True(_mission.IsCompleted);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void TheHudThrottleAndGearButtonsReachTheAirplane()
		{
			Level(0f, Gate(5000f));
			var engine = _plane.GetComponentInChildren<Engine>();
			Throttle(0.8f);
			// The engine's throttle axis reads the bar's value exactly.
			Assert.Equal(0.8f, engine.ThrottleController.GetAxisInput());
			Throttle(0.2f);
			Assert.Equal(0.2f, engine.ThrottleController.GetAxisInput());

			Assert.True(_plane.LandingGearEnabled);
			_hud.ToggleLandingGear();
			// Five frames let the gear change finish before its state is read.
			Runner.Frames(5);
			Assert.False(_plane.LandingGearEnabled);
			Assert.True(_plane.GetComponent<LandingGear>().Retracted);
			_hud.ToggleLandingGear();
			Runner.Frames(5);
			Assert.True(_plane.LandingGearEnabled);
			Assert.False(_plane.GetComponent<LandingGear>().Retracted);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void PauseStopsTimeAndResumeRestartsIt()
		{
			Level(60f, Gate(5000f));
			Runner.RunSeconds(1f);
			_hud.TogglePause();
			Assert.True(_pause.gameObject.activeSelf);
			// Remaining time and position are taken after pausing; 2 s of paused frames must leave
			// both unchanged.
			float left = _mc.RemaningTime;
			var at = _plane.transform.position;
			Runner.RunSeconds(2f);
			Assert.Equal(left, _mc.RemaningTime);
			Assert.Equal(at, _plane.transform.position);

			_pause.TogglePause();
			Assert.False(_pause.gameObject.activeSelf);
			Runner.RunSeconds(1f);
			// After 1 s resumed, time must drop by more than 0.9 s and the airplane, at 45 m/s,
			// move more than 20 m.
			Assert.True(_mc.RemaningTime < left - 0.9f);
			Assert.True(_plane.transform.position.z > at.z + 20f);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void TheXpBarEndsOnALargePreviousXp()
		{
			App.User.Regions.SelectedLevel = App.User.Regions[0].Levels[0];
			// A complete screen on its own, with only the widgets that Show needs; the selected
			// level has to be set first.
			var complete = Screen<MissionCompleteScreen>(new GameObject("UI").AddComponent<UIRoot>().transform);
			complete.gameObject.AddComponent<AudioSource>();
			Get<GameObject>(complete, "_xpBackgroundBar").AddComponent<UIWidget>();
			Get<UIWidget>(complete, "_star1").gameObject.AddComponent<AudioSource>();
			var reward = Get<AnimatedNumericalText>(complete, "_reward");
			reward.gameObject.AddComponent<UILabel>();
			Set(reward, "_stringFormat", "{0}");
			// The test passes when the continue button appears within 5 s and no error is logged.
			complete.Show(true, false, false, 50, 0, 100000, 20);
			Assert.True(Runner.RunUntil(() => Get<GameObject>(complete, "_continueButton").activeSelf, 5f));
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void ARaceCountdownEndingWhileTheSdkHoldsInputStillGivesBackTheThrottle()
		{
			_opponents = new[] { Point(4000f) };
			Level(0f, Gate(5000f));
			var countdown = Get<GameObject>(_hud, "_raceCountdown").GetComponent<RaceCountdown>();
			// With the SDK's isPause false the countdown runs for 4 s; it is then set true, and
			// the countdown must still be hidden, its callback cleared and the throttle bar back
			// at full alpha.
			SingleData<UnityCallSDK>.Instance.isPause = false;
			Runner.RunSeconds(4f);
			SingleData<UnityCallSDK>.Instance.isPause = true;
			Assert.False(countdown.gameObject.activeSelf);
			Assert.Null(countdown.CountdownEnded);
			Assert.Equal(1f, Get<UIProgressBar>(_hud, "_throttleBar").GetComponent<UISprite>().alpha);
			Assert.Empty(Runner.Errors);
		}
	}
}
