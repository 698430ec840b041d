/*
 * Drives the ads mediation through the frame loop. Each test launches the game, sometimes after
 * seeding a cached config in PlayerPrefs or marking a network as no fill. It then advances frames
 * or seconds so the networks can load, calls Show and checks the boolean it hands back, along with
 * DisplayingAd, the registered providers or captured console output. Fill and cached config must
 * be set before Launch, because providers are registered and the config is first read during the
 * launch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BRIBEVEL.Modules;
using Mediation = BRIBEVEL.Modules.Ads;
using Receiver = BRIBEVEL.Modules.AdsModule.AppLovinCallbackReceiver;
using StandIns;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Ads mediation on the ad network stand-ins: registration at load, the waterfalls from remote config,
	/// caps and intervals, and the video bonus panel.
	/// </summary>
	public class AdsTests : GameTest
	{
		/// <summary>The ads section of the remote config, as the server sends it: waterfalls, caps and interval.</summary>
		const string RemoteAds = @"{""BRIBEVELAds"": {""interstitialsMinIntervalSec"": 30, ""videosMaxImpressionsPerSession"": 1,
			""networks"": {""videos"": [{""vungle"": ""VIDEO1""}, {""adcolony"": ""ZONE1""}], ""interstitials"": [{""applovin"": ""INTER1""}]}}}";

		/// <summary>The start's launch, then its first frame.</summary>
		static void Launch()
		{
			// One frame after Program.Launch is enough for every provider to be registered, as
			// NetworksRegisterAtLoad checks straight after this.
			Program.Launch();
			Runner.Frame();
		}

		/// <summary>Launches, receives the remote config, and comes to the foreground, which caches ads.</summary>
		static void LaunchWithRemoteConfig()
		{
			Launch();
			// The config arrives after launch, as a download would. The OnApplicationPause(false)
			// broadcast plays the return to the foreground, and three frames let the networks
			// answer their loads (the first video network posts its fill result one frame after
			// loadAd).
			RemoteConfig.UpdateLocalConfig(RemoteAds);
			Runner.Broadcast("OnApplicationPause", false);
			Runner.Frames(3);
		}

		/// <summary>
		/// Runs frames until the mediation's callback sets the result, for at most 5 seconds. If no
		/// answer comes, the assert fails the test, so callers only ever see a finished show and
		/// can assert on DisplayingAd straight away.
		/// </summary>
		static bool Show(Mediation.Ad ad)
		{
			bool? result = null;
			Mediation.Show(ad, "Test", r => result = r);
			Assert.True(Runner.RunUntil(() => result != null, 5));
			return result.Value;
		}

		[Fact]
		public void NetworksRegisterAtLoad()
		{
			Launch();
			// Sorted so the check does not depend on the order the providers registered in.
			Assert.Equal(new[] { "adcolony", "adspot", "applovin", "vungle" }, Mediation.RegisteredProviders.Select(p => p.Id).OrderBy(id => id));
		}

		[Fact]
		public void RegistrationIsRefusedWhenTheConfigDisablesAds()
		{
			// Written before launch so the startup reads it from the cache. With enable false, no
			// provider registers, and a show is answered false without DisplayingAd going up.
			PlayerPrefs.SetString("RemoteConfig.CacheData", @"{""BRIBEVELAds"": {""enable"": false}}");
			Launch();
			Assert.Empty(Mediation.RegisteredProviders);
			Assert.False(Show(Mediation.Ad.Video));
			Assert.False(Mediation.DisplayingAd);
		}

		[Fact]
		public void VideoCompletesWithTrueAndCountsTowardsTheCap()
		{
			LaunchWithRemoteConfig();
			// RemoteAds caps videos at one per session, so the second show, three frames after the
			// first has finished, must be refused.
			Assert.True(Show(Mediation.Ad.Video));
			Assert.False(Mediation.DisplayingAd);
			Runner.Frames(3);
			Assert.False(Show(Mediation.Ad.Video));
			// A new session resets the count; the video cached after the first one is there.
			Runner.Broadcast("OnApplicationPause", true);
			Runner.Broadcast("OnApplicationPause", false);
			Assert.True(Show(Mediation.Ad.Video));
		}

		[Fact]
		public void WaterfallFallsThroughToTheNextNetworkAfterNoFill()
		{
			// Added before launch so the first video network answers its load with no fill. The
			// test then waits one second past videosCacheTimeout, and the opened zone ZONE1 proves
			// the second entry of the waterfall played.
			AdNetworks.NoFill.Add("Vungle");
			string opened = null;
			// Subscribed before launch so the zone opened by the second video network is recorded
			// whenever it happens.
			global::AdColony.Ads.OnOpened += ad => opened = ad.ZoneId;
			LaunchWithRemoteConfig();
			Runner.RunSeconds(Mediation.Config.videosCacheTimeout + 1);
			Assert.True(Show(Mediation.Ad.Video));
			Assert.Equal("ZONE1", opened);
		}

		[Fact]
		public void APayingUsersVideoIsRedirectedToCrossPromotion()
		{
			// The cache a paid purchase writes (Iap.MarkAsPayingUser).
			PlayerPrefs.SetInt("BRIBEVEL.Iap.IsPayingUserCache", 1);
			Launch();
			// The Replace inserts videosShowForPayingUser and a cross-promotion video waterfall
			// just ahead of networks, leaving the rest of RemoteAds unchanged.
			RemoteConfig.UpdateLocalConfig(RemoteAds.Replace(@"""networks"": {", @"""videosShowForPayingUser"": true, ""crossPromoNetworks"": {""videos"": [{""adspot"": ""XPROMO1""}]}, ""networks"": {"));
			Runner.Broadcast("OnApplicationPause", false);
			Runner.Frames(3);
			// Console output is captured only around the show and restored in finally, so a
			// failing assert still gives the real console back. The log must name the XPROMO1
			// finish and hold no line with the first video network's prefix.
			var log = new System.IO.StringWriter();
			var console = System.Console.Out;
			System.Console.SetOut(log);
			try { Assert.True(Show(Mediation.Ad.Video)); }
			finally { System.Console.SetOut(console); }
			Assert.Contains("[BRIBEVELAdNet] finish XPROMO1", log.ToString());
			Assert.DoesNotContain("[Vungle]", log.ToString());
		}

		[Fact]
		public void AppLovinsRewardApprovedInfoIsForwardedAsApproved()
		{
			// The receiver is built directly, without a launch. SendMessage delivers the raw
			// REWARDAPPROVEDINFO string, which must reach EventReceived as REWARDAPPROVED. The
			// hook is cleared before the assert so it is unset whether or not the assert passes.
			var receiver = new GameObject().AddComponent<Receiver>();
			var received = new List<Receiver.AppLovinEventId>();
			Receiver.EventReceived = received.Add;
			receiver.SendMessage("onAppLovinEventReceived", "REWARDAPPROVEDINFO");
			Receiver.EventReceived = null;
			Assert.Equal(new[] { Receiver.AppLovinEventId.REWARDAPPROVED }, received);
		}

		[Fact]
		public void RelaunchWithTheSameConfigKeepsEveryNetworkInTheWaterfalls()
		{
			// PlayerPrefs.Save keeps the config received in the first run, so after Restart the
			// second launch starts from the cache. With the first video network now refusing fill,
			// both a video and an interstitial must still be shown.
			LaunchWithRemoteConfig();
			PlayerPrefs.Save();
			Restart();
			AdNetworks.NoFill.Add("Vungle");
			Launch();
			// Thirty seconds past the video timeout also covers the 30-second interstitial
			// interval, which the interval test shows applies before the first interstitial too.
			Runner.RunSeconds(Mediation.Config.videosCacheTimeout + 30);
			Assert.True(Show(Mediation.Ad.Video));
			Assert.True(Show(Mediation.Ad.Interstitial));
		}

		[Fact]
		public void FirstInterstitialAfterLaunchStartsAndCloses()
		{
			// The company network alone in the cached config's interstitial waterfall: it reports an ad available whatever its state.
			PlayerPrefs.SetString("RemoteConfig.CacheData", @"{""BRIBEVELAds"": {""networks"": {""interstitials"": [{""adspot"": ""INTER1""}]}}}");
			Launch();
			Runner.RunSeconds(3);
			Assert.True(Show(Mediation.Ad.Interstitial));
			Assert.False(Mediation.DisplayingAd);
		}

		[Fact]
		public void AShowErrorAfterOnlyACacheOfTheCompanyNetworkIsHandled()
		{
			// The only interstitial network is set to no fill, and the test caches INTER1 on the
			// provider directly. The native side then reports a show of a placement with nothing
			// loaded, and the frame that handles it must log no error.
			PlayerPrefs.SetString("RemoteConfig.CacheData", @"{""BRIBEVELAds"": {""networks"": {""interstitials"": [{""adspot"": ""INTER1""}]}}}");
			AdNetworks.NoFill.Add("BRIBEVELAdNet");
			Launch();
			Runner.Frames(3);
			var adspot = (IInterstitial)Mediation.RegisteredProviders.Single(p => p.Id == "adspot");
			adspot.CacheInterstitial(new AttributedProvider(adspot, "INTER1", Mediation.Ad.Interstitial));
			// The native side answers a show of the placement with nothing loaded.
			BRIBEVELAdNetMessageReceiver.Show("INTER1");
			Runner.Frame();
			Assert.Empty(Runner.Errors);
		}

		/// <summary>
		/// Minimal banner provider: it records the last placement it was asked to show and whether
		/// Close was called, which is all the timeout test inspects.
		/// </summary>
		class Banner : IBanner
		{
			public string Id { get; set; }
			public bool Initialized => true;
			public AttributedProvider Shown;
			public bool Closed;
			public void Initialize(Dictionary<string, List<string>> allPlacements) { }
			public void Show(AttributedProvider attrProvider, string analyticsLocation, Mediation.BannerAdPosition position, int width, int height) => Shown = attrProvider;
			public void Close(AttributedProvider attrProvider) => Closed = true;
		}

		[Fact]
		public void ABannerDisplayedAfterItsTimeoutStaysUpWhenTheNextOneTimesOut()
		{
			// Two banner providers in waterfall order, B1 then B2. After the first timeout the
			// second has been shown. DidViewStart is private, so reflection reports the first
			// banner as started after its timeout; the next timeout must then leave that displayed
			// banner open.
			Launch();
			Banner first = new Banner { Id = "admob" }, second = new Banner { Id = "facebook" };
			Mediation.RegisterProvider(first);
			Mediation.RegisterProvider(second);
			RemoteConfig.UpdateLocalConfig(@"{""BRIBEVELAds"": {""bannersAllowFirstSession"": true, ""networks"": {""banners"": [{""admob"": ""B1""}, {""facebook"": ""B2""}]}}}");
			Mediation.LoadBanner("Test");
			Runner.RunSeconds(Mediation.Config.bannersCacheTimeout + 1);
			Assert.NotNull(second.Shown);
			typeof(Mediation).GetMethod("DidViewStart", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Mediation.Ad.Banner, first.Shown, "Test" });
			Runner.RunSeconds(Mediation.Config.bannersCacheTimeout + 1);
			Assert.False(first.Closed);
		}

		[Fact]
		public void InterstitialIsRefusedInsideItsInterval()
		{
			// The first interstitial comes only after waiting out RemoteAds' 30-second interval. A
			// second one three frames later falls inside the interval and is refused, and another
			// 30 seconds allows the third.
			LaunchWithRemoteConfig();
			Runner.RunSeconds(30);
			Assert.True(Show(Mediation.Ad.Interstitial));
			Runner.Frames(3);
			Assert.False(Show(Mediation.Ad.Interstitial));
			Runner.RunSeconds(30);
			Assert.True(Show(Mediation.Ad.Interstitial));
		}

		[Fact]
		public void VideoPanelGrantsTheBonusAfterTheVideo()
		{
			// The panel is built inactive so its private fields can be set by reflection before it
			// wakes. Activating it shows the +50% label. Play followed by one frame must make the
			// video reward available and show the check mark at full alpha.
			BRIBEVEL.AutoLoadSingleton<App>.Create();
			var panel = new GameObject("VideoPlayer");
			panel.SetActive(false);
			var player = panel.AddComponent<VideoPlayer>();
			var button = new GameObject("Play");
			button.AddComponent<UIButton>();
			button.AddComponent<UISprite>();
			button.transform.parent = panel.transform;
			var fields = new Dictionary<string, object>
			{
				["_playButton"] = button, ["_percentageLabel"] = panel.AddComponent<UILabel>(), ["_checkMark"] = panel.AddComponent<UISprite>(),
				["_whiteBoxTween"] = panel.AddComponent<TweenAlpha>(),
			};
			foreach (var f in fields) typeof(VideoPlayer).GetField(f.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, f.Value);
			panel.SetActive(true);
			Assert.Equal("+50%", ((UILabel)fields["_percentageLabel"]).text);
			Assert.False(App.User.VideoRewardAvailable);

			player.Play();
			Runner.Frame();
			Assert.True(App.User.VideoRewardAvailable);
			Assert.Equal(1f, ((UISprite)fields["_checkMark"]).alpha);
		}
	}
}
