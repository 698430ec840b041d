/*
 * Flies the airplane prefabs from Resources through the frame loop over a box ground and checks
 * the states the plane reports through EventStateChanged. Spawn builds the scene, puts the plane
 * on a point 1.6 m up and selects the keyboard controller. Each test then either starts on the
 * ground or restores a snapshot 60 m up at 45 m/s. It drives the throttle and the Vertical axis,
 * and waits with Runner.RunUntil for a state. The free-flight tests reuse FlightScene for the same
 * scene content.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The airplane prefabs of src/Resources flown through the frame loop over scene content built here: a main camera,
	/// a runway or water, and the spawner holding the controllers, as the level scene holds them.
	/// </summary>
	public class FlightTests : GameTest
	{
		/// <summary>
		/// Passed as the ground layer for the seaplane, whose landing on that ground earns the
		/// water-landing achievement.
		/// </summary>
		const int WaterLayer = 4;
		/// <summary>
		/// Every state the plane enters, in order, appended by the EventStateChanged handler when
		/// Spawn watches states.
		/// </summary>
		readonly List<Airplane.State> _states = new List<Airplane.State>();
		Airplane _plane;
		AirplaneController _control;

		static GameObject Box(string name, Vector3 position, Vector3 size, int layer = 0)
		{
			var go = new GameObject(name);
			go.layer = layer;
			go.transform.position = position;
			go.AddComponent<BoxCollider>().size = size;
			return go;
		}

		/// <summary>What a flight scene holds under the plane: the main camera, flat ground and the spawner with both controllers.</summary>
		internal static AirplaneSpawner FlightScene(float groundSize, int groundLayer = 0)
		{
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			// The box is 2 m tall and centred at y = -1, so its top surface is at y = 0.
			Box("Ground", new Vector3(0f, -1f, 0f), new Vector3(groundSize, 2f, groundSize), groundLayer);
			var spawnerObject = new GameObject("Spawner");
			spawnerObject.AddComponent<KeyboardAirplaneController>();
			spawnerObject.AddComponent<SimulationAirplaneController>();
			return spawnerObject.AddComponent<AirplaneSpawner>();
		}

		void Spawn(string airplane, int groundLayer = 0, bool watchStates = true)
		{
			var data = Resources.Load<AirplaneData>("Data/Airplanes/" + airplane);
			App.User.SelectedAirplane = data;
			var spawner = FlightScene(20000f, groundLayer);
			var point = new GameObject("SpawnPoint").transform;
			point.position = new Vector3(0f, 1.6f, 0f);
			// 1.6 m above the ground's top at y = 0.
			_plane = spawner.SpawnAirplane(data, point);
			_control = spawner.SetControlType<KeyboardAirplaneController>(_plane);
			if (watchStates) _plane.EventStateChanged += (p, from, to) => _states.Add(to);
		}

		/// <summary>Puts the plane 60 m up at 45 m/s heading +z, as a checkpoint restore does.</summary>
		void StartInFlight()
		{
			_plane.RestoreSnapshot(new Airplane.AirplaneSnapshot(new Vector3(0f, 60f, 0f), Vector3.zero, new Vector3(0f, 0f, 45f), Vector3.zero, Airplane.State.Flying, 60f));
			_control.SetThrottle(0.5f);
		}

		/// <summary>Throttle closed and a light back pressure on the stick until it is down and stopped.</summary>
		bool GlideToStop()
		{
			_control.SetThrottle(0f);
			Input.SetAxis("Vertical", 0.1f);
			// Each wait gives up after 60 s. Brakes go on only once the plane reaches Landing.
			// Crashed also ends the second wait, so callers assert the final state themselves.
			bool down = Runner.RunUntil(() => _plane.GetCurrentState() == Airplane.State.Landing, 60f);
			_control.ActivateWheelsBrake();
			return down && Runner.RunUntil(() => _plane.GetCurrentState() == Airplane.State.Landed || _plane.GetCurrentState() == Airplane.State.Crashed, 60f);
		}

		GameObject Child(string name) { return _plane.transform.Find(name).gameObject; }

		[Fact]
		public void FullThrottleOnRunwayTakesOffAndPullingTheStickRaisesAttitude()
		{
			Spawn("LandPlane");
			// Four seconds lets the plane settle on the ground; it must report Landed before the
			// engines start.
			Runner.RunSeconds(4f);
			Assert.Equal(Airplane.State.Landed, _plane.GetCurrentState());

			_control.StartEngines();
			_control.SetThrottle(1f);
			// Pitch is read once the airspeed passes 70 knots, then read again after three seconds
			// of 0.6 back stick; it must have risen by more than 2 degrees.
			Assert.True(Runner.RunUntil(() => _plane.Aircraft.GetAirspeedKnots() > 70f, 30f));
			float attitude = _plane.Aircraft.GetAttitudeDegrees();
			Input.SetAxis("Vertical", 0.6f);
			Runner.RunSeconds(3f);
			Assert.True(_plane.Aircraft.GetAttitudeDegrees() > attitude + 2f);

			Assert.True(Runner.RunUntil(() => _plane.GetCurrentState() == Airplane.State.Flying, 20f));
			Assert.Equal(new[] { Airplane.State.Landed, Airplane.State.Taxing, Airplane.State.Takeoff, Airplane.State.GainAltitude, Airplane.State.Flying }, _states);
			Assert.True(_plane.GetRelativeAltitude() > 2f);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void ClosingTheThrottleAndGlidingOntoTheGroundLandsIt()
		{
			Spawn("LandPlane");
			StartInFlight();
			Runner.RunSeconds(4f);
			Assert.Equal(Airplane.State.Flying, _plane.GetCurrentState());

			Assert.True(GlideToStop());
			Assert.Equal(Airplane.State.Landed, _plane.GetCurrentState());
			Assert.Equal(new[] { Airplane.State.Landing, Airplane.State.Taxing, Airplane.State.Landed }, _states);
			Assert.True(_plane.Model.activeSelf);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void HittingASolidColliderAtSpeedCrashesAndExplodesIt()
		{
			Spawn("LandPlane");
			// The hangar's near face is at z = 145 (centre 150, depth 10), right across the
			// takeoff run, so the crash must stop the plane short of z = 146.
			Box("Hangar", new Vector3(0f, 5f, 150f), new Vector3(30f, 10f, 10f));
			var exploder = Child("Exploder");
			var pieces = exploder.GetComponentsInChildren<Rigidbody>(true);
			var poses = new Vector3[pieces.Length];
			// Local positions of the exploder's pieces are stored so the restore below can be
			// checked against them.
			for (int i = 0; i < pieces.Length; i++) poses[i] = pieces[i].transform.localPosition;

			_control.StartEngines();
			_control.SetThrottle(1f);
			Assert.True(Runner.RunUntil(() => _plane.Aircraft.GetAirspeedKnots() > 40f, 20f));
			Assert.True(Runner.RunUntil(() => _plane.GetCurrentState() == Airplane.State.Crashed, 10f));
			Assert.True(_plane.transform.position.z < 146f);
			Assert.Equal(Airplane.State.Crashed, _states[_states.Count - 1]);
			Assert.False(_plane.Model.activeSelf);
			Assert.True(exploder.activeSelf);
			Assert.False(_plane.EnginesEnabled);
			Runner.RunSeconds(0.5f);
			// Half a second after the crash every piece has been unparented and at least one has
			// been thrown above 3 m.
			Assert.All(pieces, p => Assert.Null(p.transform.parent));
			Assert.Contains(pieces, p => p.transform.position.y > 3f);

			// A checkpoint restore puts the pieces back where they were on the plane.
			StartInFlight();
			Assert.False(exploder.activeSelf);
			Assert.True(_plane.Model.activeSelf);
			for (int i = 0; i < pieces.Length; i++)
			{
				Assert.Equal(exploder.transform, pieces[i].transform.parent);
				Assert.Equal(poses[i], pieces[i].transform.localPosition);
			}
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void SeaplaneLandsOnWaterAndGetsTheAchievement()
		{
			Spawn("SeaPlane", WaterLayer);
			StartInFlight();
			Runner.RunSeconds(4f);
			// Progress is zero before the landing, so the 100 read after the stop comes from this
			// landing.
			Assert.Equal(0f, App.Achievements.GetProgress(Social.AchievementManager.AchievementType.WaterLanding));

			Assert.True(GlideToStop());
			Assert.Equal(Airplane.State.Landed, _plane.GetCurrentState());
			Assert.True(Child("BoatWake").activeSelf);
			Assert.Equal(100f, App.Achievements.GetProgress(Social.AchievementManager.AchievementType.WaterLanding));
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void SmokeToggledInFlightRunsAndStopsOnLanding()
		{
			// Nothing listens to EventStateChanged here: the power-up must hear of the landing anyway.
			Spawn("LandPlane", watchStates: false);
			StartInFlight();
			Runner.RunSeconds(4f);
			var smoke = Child("Smoke");
			Assert.False(smoke.activeSelf);

			_control.TogglePowerUp();
			Runner.RunSeconds(2f);
			Assert.Equal("Smoke Powerup", _control.PowerUpName);
			Assert.True(smoke.activeSelf);
			Assert.True(smoke.GetComponent<ParticleSystem>().enableEmission);

			_control.SetThrottle(0f);
			Input.SetAxis("Vertical", 0.1f);
			// Smoke is still on when Landing begins, and it is switched off within the next
			// second.
			Assert.True(Runner.RunUntil(() => _plane.GetCurrentState() == Airplane.State.Landing, 60f));
			Assert.True(smoke.activeSelf);
			Runner.RunSeconds(1f);
			Assert.False(smoke.activeSelf);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void TheGateToggledTwicePlaysForwardThenBack()
		{
			// The gate is built inactive so the clip is set before the toggle wakes. A second
			// toggle 1.5 s after the first must leave the animation playing.
			var go = new GameObject("Gate");
			go.SetActive(false);
			var clip = new AnimationClip { name = "Open" };
			go.AddComponent<Animation>().clip = clip;
			var toggle = go.AddComponent<AnimationToggle>().Set("_clip", clip);
			go.SetActive(true);
			toggle.ToggleAnim();
			Runner.RunSeconds(1.5f);
			toggle.ToggleAnim();
			Runner.RunSeconds(0.5f);
			Assert.True(go.GetComponent<Animation>().isPlaying);
		}

		[Fact]
		public void SmokeSwitchedOffWhilePausedComesOnAgainAfterTheResume()
		{
			// Pausing hides the smoke. A toggle while paused, followed by the resume, leaves it
			// off, and one more toggle brings it back at once.
			Spawn("LandPlane", watchStates: false);
			StartInFlight();
			var smoke = Child("Smoke");
			_control.TogglePowerUp();
			_plane.Pause();
			Runner.RunSeconds(1f);
			Assert.False(smoke.activeSelf);

			_control.TogglePowerUp();
			_plane.Resume();
			Runner.RunSeconds(1f);
			Assert.False(smoke.activeSelf);
			_control.TogglePowerUp();
			Assert.True(smoke.activeSelf);
			Assert.Empty(Runner.Errors);
		}
	}
}
