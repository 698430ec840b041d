/*
 * Builds the home scene in code and checks screen switching, the coin label, the kept music
 * toggle, one-time tips, news alerts and an alpha animator. Scenes.Add puts a component on a new
 * object and fills each unset serialized reference declared in the game's assembly with a new
 * child object, recursing a few levels, so the scene's widgets exist without a prefab. HomeScene
 * boots App, assembles the hierarchy under an inactive root, sets private fields by reflection,
 * and only then activates the root so all components wake with their references in place. UiTest
 * closes the scene after every test.
 */
using System;
using System.Reflection;
using BRIBEVEL;
using BRIBEVEL.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// Builds scene objects as a scene holds them: under an inactive root while their references are
	/// set, then woken together. Every unset serialized reference of a game component gets a new child
	/// object of its type (the scene's widgets).
	/// </summary>
	internal static class Scenes
	{
		/// <summary>
		/// With DeclaredOnly each type reports only its own fields, so Add and Field walk the base
		/// types themselves.
		/// </summary>
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>Opens the scene and loads App from Resources "App", as the start does, until its fade-in ends.</summary>
		public static void Boot(string scene)
		{
			SceneManager.LoadScene(scene);
			Runner.Frame();
			AutoLoadSingleton<App>.Create();
			// One second of game time lets App's fade-in end before the scene is built.
			Runner.RunSeconds(1f);
		}

		public static Transform Root(string name)
		{
			var go = new GameObject(name);
			// An inactive root keeps the components under it from waking until all their fields
			// are set.
			go.SetActive(false);
			return go.transform;
		}

		public static T Add<T>(Component parent, bool active = true) where T : Component
		{
			return (T)Add(typeof(T), parent.transform, typeof(T).Name, active, 0);
		}

		static Component Add(Type type, Transform parent, string name, bool active, int depth)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.SetActive(active);
			// A Transform cannot be added as a component, so a bare object's own transform stands
			// for a GameObject field.
			Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
			// Only types from the game's assembly are walked, so fields declared in engine base
			// classes are left as they are.
			for (var t = type; t != null && t.Assembly == typeof(App).Assembly; t = t.BaseType)
				foreach (var f in t.GetFields(All))
				{
					// Skips non-serialized fields, private ones without SerializeField and ones
					// already set; the depth limit stops the filling: the top component is depth
					// 0, its widgets depth 1, theirs depth 2, and objects at depth 3 get no
					// children.
					if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) as Object != null || depth > 2)
						continue;
					if (f.FieldType == typeof(GameObject))
						f.SetValue(c, Add(typeof(Transform), go.transform, f.Name, true, depth + 1).gameObject);
					else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
						f.SetValue(c, Add(f.FieldType, go.transform, f.Name, true, depth + 1));
				}
			return c;
		}

		public static T Set<T>(this T o, string field, object value)
		{
			Field(o.GetType(), field).SetValue(o, value);
			return o;
		}

		public static V Get<V>(this object o, string field)
		{
			return (V)Field(o.GetType(), field).GetValue(o);
		}

		/// <summary>
		/// Searches base classes because DeclaredOnly hides inherited fields; an unknown name
		/// throws, so a wrong field name fails the test.
		/// </summary>
		static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
			{
				var f = t.GetField(name, All);
				if (f != null) return f;
			}
			throw new MissingFieldException(name);
		}
	}

	/// <summary>The home scene: top bar, the screens, the hangar controller and the tip manager.</summary>
	internal sealed class HomeScene
	{
		public readonly TopBarController TopBar;
		public readonly ScreenController Screens;
		public readonly HomeUIController Ui;
		public readonly ObjectEnablerTip Tip;
		public readonly NewsAlert NewsAlert;

		public HomeScene()
		{
			Scenes.Boot("Home");
			// The tip manager lives on its own object outside the root and exists before the tip
			// under the hangar wakes.
			new GameObject("Tips").AddComponent<TipSystemManager>();
			var root = Scenes.Root("Home");
			var ui = Scenes.Add<UIRoot>(root);
			TopBar = Scenes.Add<TopBarController>(ui);
			Screens = Scenes.Add<ScreenController>(ui);
			var hangar = Scenes.Add<HangarScreen>(Screens);
			// _once makes this a one-time tip, which the restart test relies on.
			Tip = Scenes.Add<ObjectEnablerTip>(hangar).Set("_nameId", "TapToPlayAndroid").Set("_once", true);
			// Hidden at build time, so its being visible after waking comes from the tip's own
			// code.
			Tip.TipObject.SetActive(false);
			NewsAlert = Scenes.Add<NewsAlert>(hangar);
			// The other screens start inactive, leaving the hangar as the screen shown.
			var options = Scenes.Add<OptionsScreen>(Screens, false);
			// The toggles' onChange has to call the screen's handlers for a click to take effect.
			EventDelegate.Add(options.Get<UIToggle>("_musicToggle").onChange, options.MusicPressed);
			EventDelegate.Add(options.Get<UIToggle>("_audioToggle").onChange, options.AudioPressed);
			Scenes.Add<NewsScreen>(Screens, false).Set("_emptyText", "NewsEmpty");
			Scenes.Add<StoreBoxScreen>(Screens, false);
			Scenes.Add<InfoPopupScreen>(Screens, false);
			Scenes.Add<CoinsPopUp>(Screens, false);
			Ui = Scenes.Add<HomeUIController>(root).Set("_startPlane", Resources.Load<AirplaneData>("Data/Airplanes/LandPlane"));
			// Activating the root last wakes the whole hierarchy at once with every reference set.
			root.gameObject.SetActive(true);
			Runner.Frame();
		}

		public T Screen<T>() where T : UIScreen
		{
			return Screens.GetScreen<T>();
		}
	}

	public abstract class UiTest : GameTest
	{
		/// <summary>
		/// Leaves the scene as the game does: its objects go (tips leave the tip manager, handlers
		/// leave App) while App and the managers kept across scenes live on.
		/// </summary>
		protected static void CloseScene()
		{
			// Loading another scene removes this scene's objects; the frame lets their teardown
			// run.
			SceneManager.LoadScene("Closed");
			Runner.Frame();
		}

		public override void Dispose()
		{
			// Every UI test closes its scene before the base cleanup.
			CloseScene();
			base.Dispose();
		}
	}

	public class ScreensTests : UiTest
	{
		[Fact]
		public void ShowingAScreenHidesTheCurrentOneAfterItsTweensAndBackReturnsToIt()
		{
			var home = new HomeScene();
			var hangar = home.Screen<HangarScreen>();
			var store = home.Screen<StoreBoxScreen>();
			hangar.Set("animate", true);
			// With animate set and a half-second TweenAlpha, hiding the hangar waits for its
			// tween; the first 0.6 seconds let the opening tween end.
			hangar.gameObject.AddComponent<TweenAlpha>().duration = 0.5f;
			Runner.RunSeconds(0.6f);

			home.Ui.AirplaneSelect();
			Runner.Frames(3);
			// Three frames in, the hangar is still shown while it fades and the store is not yet
			// active.
			Assert.True(hangar.gameObject.activeSelf && !store.gameObject.activeSelf);
			Runner.RunSeconds(0.6f);
			Assert.False(hangar.gameObject.activeSelf);
			Assert.True(store.gameObject.activeSelf && store.Get<GameObject>("_packagesPage").activeSelf);

			home.TopBar.BackPressed();
			Runner.Frame();
			Assert.True(hangar.gameObject.activeSelf);
			Assert.False(store.gameObject.activeSelf);
		}

		[Fact]
		public void CoinsChangedInTheProfileReachTheTopBar()
		{
			var home = new HomeScene();
			App.User.SoftCurrency += 12345;
			// The label follows the change at once, formatted with group separators of the current
			// culture.
			Assert.Equal(string.Format("{0:N0}", App.User.SoftCurrency), home.TopBar.Get<UILabel>("_coinsLabel").text);
		}

		[Fact]
		public void MusicToggleInOptionsIsKeptAcrossARestart()
		{
			var home = new HomeScene();
			home.Ui.Options();
			Runner.Frame();
			var toggle = home.Screen<OptionsScreen>().Get<UIToggle>("_musicToggle");
			Assert.True(toggle.value);

			// Sending OnClick must turn music off in App, mute the music and store 0 in
			// PlayerPrefs.
			toggle.SendMessage("OnClick");
			Assert.False(App.MusicEnabled);
			Assert.True(Framework.Music.Mute);
			Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled", 1));

			CloseScene();
			Restart();
			home = new HomeScene();
			Assert.False(App.MusicEnabled);
			home.Ui.Options();
			Runner.Frame();
			Assert.False(home.Screen<OptionsScreen>().Get<UIToggle>("_musicToggle").value);
		}

		[Fact]
		public void OneTimeTipDoneIsNotShownAgainAfterARestart()
		{
			var home = new HomeScene();
			Assert.True(home.Tip.TipObject.activeSelf);
			// Hiding the tip marks it done, which is then kept across the restart.
			TipSystemManager.Hide("TapToPlayAndroid");
			Assert.False(home.Tip.TipObject.activeSelf);

			CloseScene();
			Restart();
			home = new HomeScene();
			Assert.True(TipSystemManager.IsTipDone("TapToPlayAndroid"));
			Assert.False(home.Tip.TipObject.activeSelf);
		}

		[Fact]
		public void NewsIsMarkedReadOnceShown()
		{
			var home = new HomeScene();
			Assert.False(home.NewsAlert.Get<UIWidget>("_alert").gameObject.activeSelf);
			// Applying a local config with news enabled marks the news unread and shows the alert
			// without any download.
			RemoteConfig.UpdateLocalConfig("{\"News\":{\"Enabled\":true,\"Text\":\"New planes!\"}}");
			Assert.True(NewsScreen.HasUnreadNews);
			Assert.True(home.NewsAlert.Get<UIWidget>("_alert").gameObject.activeSelf);

			home.Ui.News();
			Runner.Frame();
			Assert.Equal("New planes!", home.Screen<NewsScreen>().Get<UILabel>("_newsLabel").text);
			Assert.False(NewsScreen.HasUnreadNews);

			home.TopBar.BackPressed();
			Runner.Frame();
			Assert.False(home.NewsAlert.Get<UIWidget>("_alert").gameObject.activeSelf);
		}

		[Fact]
		public void AnAlphaAnimatorWithNoFadeInOrLoopLeavesFullAlpha()
		{
			var go = new GameObject("Glow");
			go.SetActive(false);
			var renderer = go.AddComponent<MeshRenderer>();
			// Only the shader color name is set, with no fade-in or loop; the material must keep
			// full alpha and nothing may be logged as an error.
			go.AddComponent<AlphaAnimator>().Set("shaderColorParamName", "_Color");
			go.SetActive(true);
			Runner.Frames(3);
			Assert.Equal(1f, renderer.material.color.a);
			Assert.Empty(Runner.Errors);
		}
	}
}
