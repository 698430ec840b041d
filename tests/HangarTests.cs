/*
 * Drives the hangar and airplane select flow through the frame loop. AirplaneSelectScene boots the
 * scene, wires its UI hierarchy by hand under a UI root, activates it and runs one frame; the
 * tests then tap list buttons, wait on asset bundles with Runner.RunUntil and check the spawned
 * HangarAirplane models, the buy and equip buttons and the scene changes. Tests that check saved
 * state save or change scene, then call CloseScene and Restart, so the next boot reads the same
 * data folder.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>The airplane select scene for the selected level: top bar, the list screen and the store screens.</summary>
	internal sealed class AirplaneSelectScene
	{
		/// <summary>
		/// The list controller that the tests tap through and read private widgets from; Screens is
		/// the parent that opens the store and popup screens.
		/// </summary>
		public readonly AirplaneSelectUIController Select;
		public readonly ScreenController Screens;

		public AirplaneSelectScene(string levelId)
		{
			Scenes.Boot("AirplaneSelect");
			// As the mission select screen leaves them before it opens this scene.
			App.SavedObjectives = null;
			// FindLevel takes the lower-case level id; the tests pass region1mission1, or
			// region2mission1 where the sea plane is on sale.
			App.User.Regions.SelectedLevel = App.User.Regions.FindLevel(levelId);
			var root = Scenes.Root("AirplaneSelect");
			var ui = Scenes.Add<UIRoot>(root);
			Scenes.Add<TopBarController>(ui);
			Screens = Scenes.Add<ScreenController>(ui);
			Select = Scenes.Add<AirplaneSelectUIController>(Screens);
			// The list item is added inactive and handed to the controller as its template through
			// _listItem. Its collider, lottery icon button and power-up thumbnail widgets are
			// added here before the controller sees it.
			var item = Scenes.Add<AirplaneButton>(Select, false);
			item.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(200f, 100f);
			item.Get<GameObject>("_lotteryIcon").AddComponent<UIButton>();
			item.Get<GameObject>("_powerupThumbnail").AddComponent<UITexture>();
			item.Get<GameObject>("_powerupThumbnail").AddComponent<UIButton>();
			Select.Set("_listItem", item.gameObject);
			Select.Get<UIScrollView>("_listAnchor").horizontalScrollBar = Scenes.Add<UIScrollBar>(Select);
			// The store and popup screens start inactive; CoinsPopUp is the one the buy test
			// expects to see open.
			Scenes.Add<StoreBoxScreen>(Screens, false);
			Scenes.Add<InfoPopupScreen>(Screens, false);
			Scenes.Add<CoinsPopUp>(Screens, false);
			// The root is activated only after every field is wired, and one frame then runs
			// before the tests use the scene.
			root.gameObject.SetActive(true);
			Runner.Frame();
		}

		/// <summary>Taps the plane's button in the list.</summary>
		public void Tap(AirplaneData airplane)
		{
			// Single throws unless exactly one list button holds this plane, so a missing or
			// duplicated entry fails here; OnClick is sent as a message, as a tap does.
			Select.Get<UIScrollView>("_listAnchor").GetComponentsInChildren<AirplaneButton>()
				.Single(b => b.Get<AirplaneData>("_airplane") == airplane).SendMessage("OnClick");
		}

		/// <summary>Taps the plane and waits until its bundle is in.</summary>
		public void Choose(AirplaneData airplane)
		{
			Tap(airplane);
			// Waits up to 2 s of frame time for the bundle, then runs one more frame so the UI
			// reacts to the plane being ready.
			Assert.True(Runner.RunUntil(() => airplane.IsReady, 2f));
			Runner.Frame();
		}
	}

	public class HangarTests : UiTest
	{
		static AirplaneData Plane(string name)
		{
			return Resources.Load<AirplaneData>("Data/Airplanes/" + name);
		}

		static HangarAirplane Model(string name)
		{
			// Hangar models are found by the name prefix, for example JetPlaneHangar;
			// SingleOrDefault gives null while none has spawned and throws if two exist.
			return Object.FindObjectsOfType<HangarAirplane>().SingleOrDefault(h => h.name.StartsWith(name + "Hangar"));
		}

		static bool InScene(string scene)
		{
			// Scene loads are given up to 5 s of frame time.
			return Runner.RunUntil(() => SceneManager.GetActiveScene().name == scene, 5f);
		}

		[Fact]
		public void HomeScreenSpawnsTheSelectedPlanesHangarModel()
		{
			Scenes.Boot("Home");
			// The choice is saved on the Home scene and the game restarted, so the check below
			// runs on the loaded selection.
			App.User.Inventory.Add(Plane("JetPlane"));
			App.User.SelectedAirplane = Plane("JetPlane");
			App.SaveGame();
			CloseScene();
			Restart();

			var home = new HomeScene();
			Assert.True(Runner.RunUntil(() => Model("JetPlane") != null, 2f));
			// The model is placed at the Home UI's spawn point and the hangar camera takes its
			// maximum distance from the model.
			Assert.Equal(home.Ui.Get<Transform>("_spawnPoint").position, Model("JetPlane").transform.position);
			Assert.Equal(Model("JetPlane").CameraDistanceMax, home.Ui.Get<HangarCamera>("_hangarCamera").DistanceMax);
			Assert.True(home.Screen<HangarScreen>().gameObject.activeSelf);
		}

		[Fact]
		public void PlayStartsTheFirstMissionUntilItIsDoneThenGoesToModeSelect()
		{
			var home = new HomeScene();
			// On a fresh user no mission is won yet, so Play goes straight to the first mission
			// with the land plane.
			home.Ui.MissionSelect();
			Assert.True(InScene("Region1Mission1"));
			Assert.Same(Plane("LandPlane"), App.User.SelectedAirplane);

			CloseScene();
			Restart();
			home = new HomeScene();
			// Once the first level is won, Play leads to RegionSelect instead.
			App.User.Regions[0].Levels[0].Win(true, false, false);
			home.Ui.MissionSelect();
			Assert.True(InScene("RegionSelect"));
		}

		[Fact]
		public void ChoosingAPlaneNotReadyRequestsItAndSpawnsItWhenItArrives()
		{
			var scene = new AirplaneSelectScene("region1mission1");
			var jet = Plane("JetPlane");
			Assert.False(jet.IsReady);
			scene.Tap(jet);
			// While the bundle is not in, the download status shows and no model exists.
			Assert.True(scene.Select.Get<AirplaneDownloadStatus>("_airplaneDownloadStatus").Get<GameObject>("_root").activeSelf);
			Assert.Null(Model("JetPlane"));

			Assert.True(Runner.RunUntil(() => Model("JetPlane") != null, 2f));
			Assert.True(scene.Select.Get<GameObject>("_infoWindow").activeSelf);
			Assert.Equal(Model("JetPlane").CameraDistanceMax, scene.Select.Get<HangarCamera>("_hangarCamera").DistanceMax);
		}

		[Fact]
		public void LeavingBeforeTheBundleArrivesSpawnsNothing()
		{
			var scene = new AirplaneSelectScene("region1mission1");
			// The scene is closed right after the tap; the bundle still arrives later, and the
			// assertions check that its arrival spawns nothing and logs no error.
			scene.Tap(Plane("JetPlane"));
			CloseScene();
			Assert.True(Runner.RunUntil(() => Plane("JetPlane").IsReady, 2f));
			Runner.Frame();
			Assert.Null(Model("JetPlane"));
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void BuyingAPlaneTakesItsCoinsOrOpensTheCoinsPopup()
		{
			var scene = new AirplaneSelectScene("region2mission1");
			var sea = Plane("SeaPlane");
			scene.Choose(sea);
			var buy = scene.Select.Get<BuyButton>("_buyButton");
			Assert.True(buy.gameObject.activeSelf);
			int cost = sea.StoreItem.SoftCurrencyCost;

			// One coin short: the coins popup opens and nothing is added.
			App.User.SoftCurrency = cost - 1;
			buy.ButtonPress();
			Assert.True(scene.Screens.GetScreen<CoinsPopUp>().gameObject.activeSelf);
			Assert.Equal(0, App.User.Inventory[sea].Amount);

			// Exactly the cost: the plane is bought, selected and the balance drops to 0.
			App.User.SoftCurrency = cost;
			buy.ButtonPress();
			Assert.Equal(1, App.User.Inventory[sea].Amount);
			Assert.Same(sea, App.User.SelectedAirplane);
			Assert.Equal(0, App.User.SoftCurrency);
			Assert.True(scene.Select.Get<GameObject>("_equipButton").activeSelf);
		}

		[Fact]
		public void EquippingSavesTheSelectionAndFliesIt()
		{
			var scene = new AirplaneSelectScene("region2mission1");
			var sea = Plane("SeaPlane");
			App.User.Inventory.Add(sea);
			scene.Choose(sea);
			Assert.True(scene.Select.Get<GameObject>("_equipButton").activeSelf);

			// Equipping loads the mission scene; after a restart, Home reads the saved selection.
			scene.Select.EquipAirplane();
			Assert.True(InScene("Region2Mission1"));
			CloseScene();
			Restart();
			Scenes.Boot("Home");
			Assert.Equal("seaplane", App.User.SelectedAirplane.UniqueId);
		}
	}
}
