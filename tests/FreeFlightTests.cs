using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Tests.MissionSelectTests;

namespace Tests
{
	/// <summary>
	/// Free flight through the frame loop, with the free-flight scene's objects built as the scene holds them: ground
	/// and camera, the spawner, the FreeFlightController, the spots under the object holding the objective creators,
	/// the mission areas, the HUD and screens with the spot menu under a UI root, and the LevelController; the
	/// airplane and the region from src/Resources.
	/// </summary>
	public class FreeFlightTests : GameTest
	{
		FreeFlightController _ffc;
		FreeFlightMissionScreen _menu;
		HudScreen _hud;
		MissionSpot _start, _other;
		Airplane _plane;

		public FreeFlightTests()
		{
			BootApp();
			Runner.Frame();
		}

		/// <summary>A spot or an area, on the Ignore Raycast layer so the altitude ray passes through it.</summary>
		static T Trigger<T>(Transform parent, string name, Vector3 position) where T : Component
		{
			var c = Fill(Make<T>(parent, name), 0);
			c.gameObject.layer = 2;
			c.transform.position = position;
			return c;
		}

		/// <summary>A landing spot at z, its trigger 3 km long; the plane is put down 1.6 m above its ground.</summary>
		static MissionSpot Spot(Transform spots, string name, float z)
		{
			var spot = Trigger<MissionSpot>(spots, name, new Vector3(0f, 0f, z));
			spot.gameObject.AddComponent<VisibleOnRadar>();
			var box = spot.gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(200f, 20f, 3000f);
			Set(spot, "_spotName", name);
			Set(Get<MissionSpotIcon>(spot, "_icon"), "_icons", new List<MissionSpotIcon.TypeIcon>());
			Get<Transform>(spot, "_airplaneSpawnPoint").localPosition = new Vector3(0f, 1.6f, 0f);
			spot.gameObject.SetActive(true);
			return spot;
		}

		/// <summary>The free-flight scene of the first region, flown with this airplane.</summary>
		void Level(string airplane = "LandPlane")
		{
			App.User.ControlTypeArcade = true;
			App.User.SelectedAirplane = Resources.Load<AirplaneData>("Data/Airplanes/" + airplane);
			App.User.Regions.Selected = App.User.Regions[0];

			FlightTests.FlightScene(40000f);

			// The spots sit under the object holding the three creators, which list the areas and the cargo.
			var spots = new GameObject("Spots");
			spots.SetActive(false);
			var spotA = Spot(spots.transform, "A", 0f);
			var spotB = Spot(spots.transform, "B", 5000f);
			var areas = new List<MissionArea>();
			foreach (var x in new[] { -3000f, 3000f, 6000f })
			{
				var area = Trigger<MissionArea>(null, "Area" + x, new Vector3(x, 0f, 2000f));
				var capsule = area.GetComponent<CapsuleCollider>();
				capsule.isTrigger = true;
				capsule.radius = 200f;
				capsule.height = 600f;
				Set(area, "_situationDescription", "Area" + x);
				area.gameObject.SetActive(true);
				areas.Add(area);
			}
			var cargo = new GameObject("Cargo").AddComponent<DropObject>();
			cargo.transform.position = new Vector3(0f, -100f, -9000f);
			spots.AddComponent<PassengersObjectiveCreator>();
			Set(spots.AddComponent<DropObjectiveCreator>(), "_areas", areas);
			Set(spots.GetComponent<DropObjectiveCreator>(), "_dropObjects", new List<DropObject> { cargo });
			Set(spots.AddComponent<RescueObjectiveCreator>(), "_areas", areas);
			spots.SetActive(true);

			_ffc = Make<FreeFlightController>(null);
			Set(_ffc, "_mapsLightSceneName", new[] { "Region1" });
			Set(_ffc, "_baseSceneName", "Region1FreeFlightPickups");
			Set(_ffc, "_snapshotInterval", 5f);
			Set(_ffc, "_missionSpots", new List<MissionSpot> { spotA, spotB });
			_ffc.gameObject.SetActive(true);

			var ui = new GameObject("UI");
			ui.SetActive(false);
			ui.AddComponent<UIRoot>();
			_hud = MissionsTests.Screen<HudScreen>(ui.transform);
			Set(_hud, "_activatedButton", new Texture2D(1, 1) { name = "On" });
			Set(_hud, "_deactivatedButton", new Texture2D(1, 1) { name = "Off" });
			_menu = MissionsTests.Screen<FreeFlightMissionScreen>(ui.transform);
			var item = Fill(Make<FreeFlightMissionButton>(null, "MissionItem"));
			item.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(400f, 100f);
			Set(item, "_distanceRangesObjects", new GameObject[0]);
			Set(item, "_distanceRangesValues", new float[0]);
			Set(_menu, "_listItem", item.gameObject);
			_menu.gameObject.SetActive(false);

			var level = Make<LevelController>(null);
			Set(level, "_hud", _hud);
			Set(level, "_pauseScreen", MissionsTests.Screen<PauseScreen>(ui.transform));
			Set(level, "_failScreen", MissionsTests.Screen<MissionFailScreen>(ui.transform));
			Set(level, "_completeScreen", MissionsTests.Screen<MissionCompleteScreen>(ui.transform));
			Set(level, "_freeFlightScreen", _menu);
			Set(level, "_warningOutOfBounds", MissionsTests.Screen<WarningOutOfBounds>(ui.transform));
			Set(level, "_warningMaxAltitude", MissionsTests.Screen<WarningMaxAltitude>(ui.transform));
			ui.SetActive(true);
			level.gameObject.SetActive(true);

			Assert.True(Runner.RunUntil(() => (_plane = Object.FindObjectOfType<Airplane>()) != null, 2f), string.Join("\n", Runner.Errors));
			// The plane starts on a spot picked at random.
			_start = _plane.Position.z < 100f ? spotA : spotB;
			_other = _start == spotA ? spotB : spotA;
		}

		/// <summary>Sets the spot's rolled mission type (the roll is random) before the plane comes to rest on it.</summary>
		static void Roll(MissionSpot spot, MissionSpot.MissionType type)
		{
			typeof(MissionSpot).GetMethod("SetMissionType", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(spot, new object[] { type });
		}

		List<FreeFlightObjective> Offers()
		{
			return Get<List<FreeFlightObjective>>(_menu, "_objectivesList");
		}

		List<FreeFlightMissionButton> Items()
		{
			var items = new List<FreeFlightMissionButton>();
			foreach (Transform child in Get<UIScrollView>(_menu, "_listAnchor").transform)
				items.Add(child.GetComponent<FreeFlightMissionButton>());
			return items;
		}

		void Throttle(float value)
		{
			Get<UIProgressBar>(_hud, "_throttleBar").value = value;
			_hud.ThrottleChanged();
		}

		/// <summary>Puts the plane 60 m up at 45 m/s heading +z, as a checkpoint restore does, at z before the target.</summary>
		void FlyTo(Vector3 target, float z)
		{
			_plane.RestoreSnapshot(new Airplane.AirplaneSnapshot(new Vector3(target.x, 60f, target.z - z), Vector3.zero, new Vector3(0f, 0f, 45f), Vector3.zero, Airplane.State.Flying, 60f));
		}

		/// <summary>Glides from 60 m to a stop on the target (the glide runs about 1020 m).</summary>
		bool LandOn(Vector3 target)
		{
			FlyTo(target, 1020f);
			Throttle(0f);
			Input.SetAxis("Vertical", 0.1f);
			bool down = Runner.RunUntil(() => _plane.GetCurrentState() == Airplane.State.Landing, 90f);
			_hud.ToggleBrakes();
			return down && Runner.RunUntil(() => _plane.GetCurrentState() == Airplane.State.Landed, 60f);
		}

		[Fact]
		public void LandingInASpotOffersThreeObjectives()
		{
			Level();
			Roll(_start, MissionSpot.MissionType.Passenger);
			Roll(_other, MissionSpot.MissionType.Drop);
			Assert.True(Runner.RunUntil(() => _menu.IsActive(), 6f), string.Join("\n", Runner.Errors));
			Assert.Equal(Airplane.State.Landed, _plane.GetCurrentState());
			Assert.Equal(3, Items().Count);
			Assert.All(Offers(), o => Assert.Same(_other, ((PassengersObjective)o)._to));

			Assert.True(LandOn(_other.transform.position), _plane.Position + " " + _plane.GetCurrentState());
			Assert.True(Runner.RunUntil(() => _menu.IsActive(), 2f));
			Assert.Equal(3, Items().Count);
			var offers = Offers();
			Assert.All(offers, o => Assert.Same(_other, o.MissionSpot));
			Assert.Equal(3, new HashSet<MissionArea> { ((DropObjective)offers[0]).GetArea(), ((DropObjective)offers[1]).GetArea(), ((DropObjective)offers[2]).GetArea() }.Count);
			Assert.Equal(offers[1].GetDescription(), Get<UILabel>(Items()[1], "_descriptionLabel").text);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void APassengerObjectiveAcceptedBoardedAndDeliveredPaysItsReward()
		{
			Level("JetPlane");
			Roll(_start, MissionSpot.MissionType.Passenger);
			Assert.True(Runner.RunUntil(() => _menu.IsActive(), 6f), string.Join("\n", Runner.Errors));
			var objective = (PassengersObjective)Offers()[0];
			int coins = App.User.SoftCurrency, reward = objective.GetReward();
			Items()[0].Accept();
			Assert.True(Runner.RunUntil(() => !_menu.IsActive(), 2f));
			Assert.Same(objective, _ffc.GetObjective());
			Assert.Equal(objective.ProgressTotal, objective.GetPassengersOnBoard());

			Assert.True(LandOn(_other.transform.position), _plane.Position + " " + _plane.GetCurrentState());
			Assert.True(Runner.RunUntil(() => _ffc.GetObjective() == null, 1f));
			Assert.Equal(objective.ProgressTotal, objective.ProgressPartial);
			Assert.Equal(0, objective.GetPassengersOnBoard());
			// The objective's reward and 10 coins a second of flight.
			Assert.InRange(App.User.SoftCurrency - coins - reward, 10 * (int)Time.time - 20, 10 * (int)Time.time + 10);

			int paid = App.User.SoftCurrency;
			Assert.Empty(Runner.Errors);
			Restart();
			BootApp();
			Assert.Equal(paid, App.User.SoftCurrency);
		}

		[Fact]
		public void ADropObjectiveCompletesWhenTheCargoIsDroppedInItsArea()
		{
			Level();
			Roll(_start, MissionSpot.MissionType.Drop);
			Assert.True(Runner.RunUntil(() => _menu.IsActive(), 6f), string.Join("\n", Runner.Errors));
			var objective = (DropObjective)Offers()[0];
			var area = objective.GetArea();
			int coins = App.User.SoftCurrency;
			Items()[0].Accept();
			Assert.True(Get<GameObject>(area, "_visual").activeSelf);

			// A drop before the area drops nothing and leaves the objective running.
			FlyTo(area.transform.position, 900f);
			Throttle(0.7f);
			Runner.RunSeconds(1f);
			_hud.Drop();
			Runner.RunSeconds(1f);
			Assert.Same(objective, _ffc.GetObjective());

			Assert.True(Runner.RunUntil(() => _plane.IsInsideDropZone, 30f), _plane.Position + " " + _plane.GetCurrentState());
			_hud.Drop();
			Assert.True(Runner.RunUntil(() => _ffc.GetObjective() == null, 2f));
			var dropped = System.Array.Find(Object.FindObjectsOfType<DropObject>(), d => d.name != "Cargo");
			var offset = dropped.transform.position - area.transform.position;
			// Dropped on entering the area (radius 200): at its edge at most.
			Assert.True(new Vector2(offset.x, offset.z).magnitude < 210f);
			Assert.True(App.User.SoftCurrency > coins + objective.GetReward());
			Assert.False(Get<GameObject>(area, "_visual").activeSelf);
			Assert.False(_plane.IsInsideDropZone);
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void ObjectivesKeptForAHangarTripComeBackOnReturn()
		{
			Level();
			Roll(_start, MissionSpot.MissionType.Rescue);
			Assert.True(Runner.RunUntil(() => _menu.IsActive(), 6f), string.Join("\n", Runner.Errors));
			var areas = Offers().ConvertAll(o => ((RescueObjective)o)._areanumber);
			string spot = _start.SpotName;
			_menu.HangarButton();
			Assert.True(Runner.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "AirplaneSelect", 5f));
			Assert.Null(Object.FindObjectOfType<Airplane>());

			Level();
			Assert.Equal(spot, _start.SpotName);
			Runner.RunSeconds(5f);
			Assert.True(_menu.IsActive());
			Assert.Equal(areas, Offers().ConvertAll(o => ((RescueObjective)o)._areanumber));
			Assert.Null(App.SavedObjectives);

			// A restored rescue is flown: landing in its area completes it.
			var objective = (RescueObjective)Offers()[0];
			int coins = App.User.SoftCurrency;
			Items()[0].Accept();
			Assert.True(LandOn(objective.GetArea().transform.position), _plane.Position + " " + _plane.GetCurrentState());
			Assert.True(Runner.RunUntil(() => _ffc.GetObjective() == null, 1f));
			Assert.True(App.User.SoftCurrency > coins + objective.GetReward());
			Assert.Empty(Runner.Errors);
		}
	}
}
