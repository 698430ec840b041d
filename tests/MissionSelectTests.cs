using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BRIBEVEL;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Mission select, briefing and mode select, with the region-select scene's objects built as the
	/// scene holds them and the regions and missions of src/Resources.
	/// </summary>
	public class MissionSelectTests : GameTest
	{
		/// <summary>
		/// DeclaredOnly makes GetField see only one type's own fields, so Set and Get walk the base
		/// types themselves to reach private fields declared on a base class.
		/// </summary>
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>The launch: the App prefab in the main scene, which goes to the map; then the region select scene.</summary>
		internal static void BootApp()
		{
			Program.Launch();
			var app = UnityEngine.Object.FindObjectOfType<App>();
			// Launch ends on the map; the wait also requires that no scene change is still
			// running, and fails after five seconds of game time.
			Assert.True(Runner.RunUntil(() => !app.ChangingScene && App.State == App.AppState.Map, 5f));
			App.GotoModeSelect();
			Assert.True(Runner.RunUntil(() => !app.ChangingScene, 5f));
			Assert.Equal("RegionSelect", SceneManager.GetActiveScene().name);
		}

		/// <summary>A new inactive object (holding T) under parent: its fields are set before it wakes.</summary>
		internal static T Make<T>(Transform parent, string name = null) where T : Component
		{
			return (T)Make(typeof(T), parent, name);
		}

		internal static Component Make(Type type, Transform parent, string name = null)
		{
			var go = new GameObject(name ?? type.Name);
			go.SetActive(false);
			// With worldPositionStays false the object keeps its local position under the parent;
			// a null parent leaves it at the root.
			go.transform.SetParent(parent, false);
			return go.AddComponent(type);
		}

		internal static void Set(object o, string field, object value)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, Fields);
				if (f != null)
				{
					f.SetValue(o, value);
					return;
				}
			}
			// The exception names the runtime type even when the search went through its bases, so
			// a renamed field fails loudly instead of leaving a default value.
			throw new MissingFieldException(o.GetType().Name, field);
		}

		internal static T Get<T>(object o, string field)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, Fields);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, field);
		}

		/// <summary>
		/// Gives each empty serialized field that holds a scene object (a GameObject or a concrete
		/// component) a child object holding it, as the screen's prefab does; the game's own
		/// components found so are filled the same way.
		/// </summary>
		internal static T Fill<T>(T c, int depth = 2) where T : Component
		{
			// The walk stops at MonoBehaviour, so fields of engine base classes are never filled.
			for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
				{
					var ft = f.FieldType;
					// The implicit bool of a Unity object is false once it has been destroyed, so
					// a field holding a destroyed object counts as empty and is filled again;
					// fields set earlier with Set are kept.
					if (f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || (f.GetValue(c) is UnityEngine.Object v && v))
						continue;
					// Only GameObject and concrete Component fields get a child; abstract types,
					// such as an abstract widget base, cannot be added.
					if (ft != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract))
						continue;
					var child = new GameObject(f.Name);
					child.transform.SetParent(c.transform, false);
					// A Transform cannot be added as a component, so the child's own transform is
					// used.
					object value = ft == typeof(GameObject) ? child : ft == typeof(Transform) ? child.transform : (object)child.AddComponent(ft);
					f.SetValue(c, value);
					// Recursion covers only the game's scripts (MonoBehaviours). The default depth
					// of 2 fills three levels in all; depth 0 fills only c itself.
					if (depth > 0 && value is MonoBehaviour)
						Fill((Component)value, depth - 1);
				}
			return c;
		}

		static GameObject Active(Component c)
		{
			c.gameObject.SetActive(true);
			return c.gameObject;
		}

		/// <summary>
		/// The top bar and the tutorial tips (done in an earlier session), then the screens under a
		/// ScreenController; each screen is active or not as listed.
		/// </summary>
		internal static ScreenController Screens(params (Type type, bool active)[] screens)
		{
			Active(Fill(Make<TopBarController>(null)));
			// The tips wake after their manager and go before it.
			var tips = new GameObject("Tips");
			// The tips are left under an inactive parent while each one is activated, so none of
			// them wakes before TipSystemManager.
			tips.SetActive(false);
			foreach (var id in new[] { "StartMission", "FirstSpecialMission", "LandMission" })
			{
				var tip = Make<ObjectEnablerTip>(tips.transform, id);
				Set(tip, "_nameId", id);
				Set(tip, "_once", true);
				// The PlayerPrefs key is the tip id set to 1, which marks that tip as already
				// seen.
				PlayerPrefs.SetInt(id, 1);
				Active(Fill(tip));
			}
			Active(Make<TipSystemManager>(null));
			// Activating the parent last wakes every tip at once, after the manager has woken.
			tips.SetActive(true);
			var ui = new GameObject("UI");
			// The UI root stays inactive until every screen is built, so the ScreenController and
			// all screens wake together at the end with their fields set.
			ui.SetActive(false);
			var sc = ui.AddComponent<ScreenController>();
			var all = screens.Concat(new[] { typeof(InfoPopupScreen), typeof(StoreBoxScreen), typeof(CoinsPopUp), typeof(LotteryScreen), typeof(StarterPackScreen), typeof(MissionBriefingController), typeof(DiscountStoreScreen), typeof(RouletteScreen) }.Select(t => (t, false)));
			// Grouping by type and keeping the first entry lets a type the caller lists keep the
			// caller's active flag rather than the default inactive one; listing
			// MissionBriefingController as active is one example.
			foreach (var (type, active) in all.GroupBy(s => s.Item1).Select(g => g.First()))
			{
				var screen = Make(type, ui.transform);
				if (screen is MissionSelectController)
					MissionList((MissionSelectController)screen);
				if (screen is LotteryScreen)
					Lottery((LotteryScreen)screen);
				if (screen is RouletteScreen)
				{
					// This finds DiscountStoreScreen only if it was created earlier; the default
					// list puts it before RouletteScreen.
					Set(screen, "_rouletteDiscountStore", ui.GetComponentInChildren<DiscountStoreScreen>(true));
					Set(screen, "_roulettet", Enumerable.Range(0, 4).Select(i => Make<UITexture>(screen.transform, "Slot" + i)).ToArray());
				}
				// Fill runs after the special setup, so the fields set by hand are not replaced
				// with blank children.
				Fill(screen);
				screen.gameObject.SetActive(active);
			}
			ui.SetActive(true);
			return sc;
		}

		/// <summary>The region list: a centred scroll view with its scroll bar, and the region card prefab with three mission buttons.</summary>
		static void MissionList(MissionSelectController ms)
		{
			var anchor = Make<UIScrollView>(ms.transform, "List");
			anchor.gameObject.AddComponent<UICenterOnChild>();
			// The scroll bar object is left inactive; only the list itself is activated.
			anchor.horizontalScrollBar = Make<UIProgressBar>(ms.transform, "Bar");
			Active(anchor);
			Set(ms, "_listAnchor", anchor);
			var card = Make<MissionButtonsListItem>(ms.transform, "RegionCard");
			// The card and its buttons stay inactive under the controller as a prefab template;
			// the buttons are set active so that copies of the card show them.
			card.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(400, 300);
			Set(card, "_buttons", Enumerable.Range(0, 3).Select(i => Fill(Make<MissionButton>(card.transform, "Mission" + i))).ToArray());
			foreach (var b in card.GetComponentsInChildren<MissionButton>(true))
				Active(b);
			Set(ms, "_listItem", Fill(card).gameObject);
			Set(ms, "_ComingSoonlistItem", Make<BoxCollider2D>(ms.transform, "ComingSoonCard").gameObject);
		}

		/// <summary>The lottery's reel cell and result cell prefabs, its spin button and sound.</summary>
		static void Lottery(LotteryScreen lottery)
		{
			lottery.gameObject.AddComponent<AudioSource>();
			foreach (var name in new[] { "_baseCell", "_baseResultCell" })
			{
				var cell = Make<UIWidget>(lottery.transform, name);
				Fill(cell.gameObject.AddComponent<LotteryCell>());
				Set(lottery, name, cell.gameObject);
			}
			Set(lottery, "_spinButton", Active(Make<UIButton>(lottery.transform, "Spin")));
			Set(lottery, "_rewardLabel", Active(Make<UILabel>(lottery.transform, "Reward")));
			Set(lottery, "_spinSpeed", 0.5f);
		}

		static MissionSelectController MissionSelect()
		{
			return Screens((typeof(MissionSelectController), true)).GetScreen<MissionSelectController>();
		}

		static void WinStars(int region, int level, bool s2, bool s3)
		{
			App.User.Regions[region].Levels[level].Win(true, s2, s3);
		}

		[Fact]
		public void EnoughStarsUnlockTheNextRegionAndSaveIt()
		{
			BootApp();
			Assert.False(App.User.Regions[1].IsUnlocked);
			// Winning two missions with two stars each reaches the four stars that region 1 needs;
			// the mode-select test reads the same 4 on its label.
			WinStars(0, 0, true, false);
			WinStars(0, 1, true, false);
			App.SaveGame();

			var ms = MissionSelect();
			// The unlock happens in this frame, as the controller wakes, not during WinStars.
			Runner.Frame();

			Assert.True(App.User.Regions[1].IsUnlocked);
			Assert.Same(App.User.Regions[1], App.User.Regions.Top);
			var cards = ms.GetComponentsInChildren<MissionButtonsListItem>();
			Assert.Equal(2, cards.Length);
			Assert.False(Get<GameObject>(cards[1], "_lockedGroup").activeSelf);
			var button = ms.GetComponentsInChildren<MissionButton>().Single(b => b.MissionData == App.User.Regions[1].Levels[0]);
			Assert.Same(cards[1], button.GetComponentInParent<MissionButtonsListItem>());

			Restart();
			BootApp();
			Assert.True(App.User.Regions[1].IsUnlocked);
		}

		[Fact]
		public void ThreeStarsLeaveTheRegionLocked()
		{
			BootApp();
			// A single mission with three stars falls one star short of the four needed.
			WinStars(0, 0, true, true);
			var ms = MissionSelect();
			Runner.Frame();
			Assert.False(App.User.Regions[1].IsUnlocked);
			Assert.True(Get<GameObject>(ms.GetComponentsInChildren<MissionButtonsListItem>()[1], "_lockedGroup").activeSelf);
		}

		[Fact]
		public void BriefingWaitsForTheAirplaneDownloadThenEnablesPlay()
		{
			BootApp();
			WinStars(0, 0, true, true);
			WinStars(0, 1, true, false);
			var ms = MissionSelect();
			Runner.Frame();
			var mission = App.User.Regions[1].Levels[0];
			Assert.False(mission.IsReady);

			// SendMessage calls OnClick just as a click on the button would.
			ms.GetComponentsInChildren<MissionButton>().Single(b => b.MissionData == mission).SendMessage("OnClick");
			var briefing = ms.GetComponentInParent<ScreenController>().GetScreen<MissionBriefingController>();
			var play = Get<GameObject>(briefing, "_playButton");
			var status = Get<MissionDownloadStatus>(briefing, "_downloadStatus");
			Assert.True(briefing.gameObject.activeSelf);
			Assert.Equal(mission.Name, Get<UILabel>(briefing, "_titleLabel").text);
			Assert.False(play.activeSelf);
			Assert.True(Get<GameObject>(status, "_root").activeSelf);

			// The download finishes within game time and only then is the play button shown; the
			// status panel is hidden one frame later.
			Assert.True(Runner.RunUntil(() => play.activeSelf, 5f));
			Assert.True(mission.IsReady);
			Runner.Frame();
			Assert.False(Get<GameObject>(status, "_root").activeSelf);
		}

		/// <summary>A validated clock as AppDateTime keeps it across launches: the saved server offset on an unchanged device clock.</summary>
		static void ValidatedClock()
		{
			new DateChangedDetector().ValidateDate();
			// A zero offset is saved so that the next launch reads the clock as validated, so this
			// runs after Restart and before BootApp.
			PlayerPrefs.SetString("AppDateTimeServerOffset", TimeSpan.Zero.ToString());
		}

		[Fact]
		public void DailyTicketIsGivenOnceADayOnAValidatedClockOnly()
		{
			BootApp();
			var ms = MissionSelect();
			Runner.Frame();
			Assert.False(AppDateTime.Validated);
			Assert.Equal(0, App.User.LotteryTickets);

			Restart();
			// On the first launch the clock is unvalidated and no ticket is given.
			ValidatedClock();
			BootApp();
			Assert.True(AppDateTime.Validated);
			ms = MissionSelect();
			Runner.Frame();
			Assert.Equal(1, App.User.LotteryTickets);
			// Enabling the screen again on the same day gives no second ticket.
			ms.gameObject.SetActive(false);
			ms.gameObject.SetActive(true);
			Assert.Equal(1, App.User.LotteryTickets);

			// A day later the next one is due.
			App.User.LotteryRewardDate = AppDateTime.UtcNow.AddMinutes(-1);
			// With the reward date a minute in the past, enabling the screen again makes the next
			// ticket due.
			ms.gameObject.SetActive(false);
			ms.gameObject.SetActive(true);
			Assert.Equal(2, App.User.LotteryTickets);

			Restart();
			BootApp();
			Assert.Equal(2, App.User.LotteryTickets);
			// The next reward date is about a day ahead and is saved across the restart.
			Assert.True(App.User.LotteryRewardDate > DateTime.UtcNow.AddHours(23));
		}

		[Fact]
		public void OnANewDeviceTheFreeCoinsWaitForTheCloudQuestion()
		{
			// Another device uploaded a game further on; the new device has only that cloud save.
			BootApp();
			App.User.Level = 3;
			App.UploadLocalData();
			Restart();
			// Restart keeps the data folder, so its files are deleted here to leave only the cloud
			// save.
			foreach (var file in Directory.GetFiles(DataPath))
				File.Delete(file);
			BootApp();
			int level = App.User.Level, coins = App.User.SoftCurrency;
			var info = MissionSelect().GetComponentInParent<ScreenController>().GetScreen<InfoPopupScreen>();
			// Two seconds of play give the popup time to ask whether to load the cloud game.
			Runner.RunSeconds(2);

			// No keeps the local game and uploads it.
			info.CancelPressed();
			Assert.Equal(level, App.User.Level);
			Assert.Equal(level, App.CloudSave.StoredLevel);
			// After the answer the popup opens again for the free coins, which add 5000 when
			// taken.
			Assert.True(Runner.RunUntil(() => info.gameObject.activeSelf, 2));
			info.ButtonPressed();
			Assert.Equal(level, App.User.Level);
			Assert.Equal(coins + 5000, App.User.SoftCurrency);
		}

		[Fact]
		public void ModeSelectOpensFreeFlightOnlyWithEnoughStars()
		{
			BootApp();
			var sc = Screens((typeof(ModeSelectController), true), (typeof(MissionSelectController), false));
			var mode = sc.GetScreen<ModeSelectController>();
			// The field is set before the frames run, so the screen shows region 1's free-flight
			// lock.
			Set(mode, "_freeflightMission", App.User.Regions[1].FreeFlight.Mission);
			Runner.Frames(2);
			Assert.True(Get<GameObject>(mode, "_lockedGroup").activeSelf);
			Assert.Equal("4", Get<UILabel>(mode, "_starsNeededlabel").text);

			mode.OnFreeflightSelected();
			Runner.RunSeconds(2);
			// While the mode is locked, selecting free flight does not leave the region select
			// scene.
			Assert.Equal("RegionSelect", SceneManager.GetActiveScene().name);

			WinStars(0, 0, true, true);
			WinStars(0, 1, true, true);
			// Two missions with three stars each give six stars; switching to mission select and
			// running a frame lets it unlock region 1.
			mode.OnMissionsSelected();
			Runner.Frame();
			Assert.True(App.User.Regions[1].IsUnlocked);
			sc.ShowScreen<ModeSelectController>();
			mode.OnFreeflightSelected();
			Assert.True(Runner.RunUntil(() => SceneManager.GetActiveScene().name == "AirplaneSelect", 5f));
			// The selected level becomes the region's free-flight mission, which the airplane
			// select scene then loads.
			Assert.Same(App.User.Regions[1].FreeFlight.Mission, App.User.Regions.SelectedLevel);
		}
	}
}
