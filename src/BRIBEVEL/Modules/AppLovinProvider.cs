/*
 * Adapts the AppLovin SDK to the ad system's interstitial and video provider interfaces. One
 * instance registers itself with Ads at load, and Initialize (skipped in the editor) creates a
 * callback receiver object and subscribes to its events. Cache and Show calls remember the
 * AttributedProvider and analytics location they were made for. CallbackHandler uses those
 * remembered values to report SDK events back to Ads as cache success or failure and as view
 * start, reward, close and click. Only one provider and one location are kept per format, so a
 * later Cache or Show for that format replaces what later callbacks report.
 */
using System;
using System.Collections.Generic;
using BRIBEVEL.Modules.AdsModule;
using UnityEngine;

namespace BRIBEVEL.Modules
{
	public class AppLovinProvider : IInterstitial, IProvider, IVideo
	{
		private static AppLovinProvider thisInstance;

		private AttributedProvider interstitialProvider;

		private AttributedProvider videoProvider;

		private string interstitialAnalyticsLocation;

		private string videoAnalyticsLocation;

		/// <summary>
		/// Shared by both formats, so a click is attributed to whichever format was shown most
		/// recently.
		/// </summary>
		private AttributedProvider lastProviderUsed;

		private string lastAnalyticsLocation;

		public string Id => "applovin";

		public bool Initialized { get; set; }

		/// <summary>
		/// Runs automatically after the first scene loads, so Ads knows this provider without any
		/// scene setup.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void Register()
		{
			thisInstance = new AppLovinProvider();
			Ads.RegisterProvider(thisInstance);
		}

		void IProvider.Initialize(Dictionary<string, List<string>> allPlacements)
		{
			// In the editor nothing is set up and Initialized stays false.
			if (!Application.isEditor)
			{
				new GameObject().AddComponent<AppLovinCallbackReceiver>();
				// Clearing the static event first drops handlers left by an earlier Initialize, so
				// CallbackHandler is subscribed once.
				AppLovinCallbackReceiver.EventReceived = null;
				AppLovinCallbackReceiver.EventReceived += CallbackHandler;
				// Trim removes whitespace around the configured key.
				AppLovin.SetSdkKey(AppLovinData.Config.AppKey.Trim());
				Initialized = true;
			}
		}

		/// <summary>
		/// Records the provider and location so the later displayed and hidden callbacks, and any
		/// click, are reported against this placement.
		/// </summary>
		void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation)
		{
			AppLovin.ShowInterstitial(attrProvider.Placement);
			interstitialProvider = attrProvider;
			interstitialAnalyticsLocation = analyticsLocation;
			lastAnalyticsLocation = analyticsLocation;
			lastProviderUsed = attrProvider;
		}

		/// <summary>
		/// Asks the SDK whether any interstitial is loaded; the attributed provider and its
		/// placement are not consulted.
		/// </summary>
		bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider)
		{
			return AppLovin.HasInterstitial();
		}

		/// <summary>
		/// The provider is stored before caching so the load callback reports success or failure
		/// for it.
		/// </summary>
		void IInterstitial.CacheInterstitial(AttributedProvider attrProvider)
		{
			interstitialProvider = attrProvider;
			AppLovin.CacheInterstitial();
		}

		void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
		{
			AppLovin.ShowRewarded(attrProvider.Placement);
			videoProvider = attrProvider;
			videoAnalyticsLocation = analyticsLocation;
			lastAnalyticsLocation = analyticsLocation;
			lastProviderUsed = attrProvider;
		}

		bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
		{
			return AppLovin.HasRewarded();
		}

		void IVideo.CacheVideo(AttributedProvider attrProvider)
		{
			videoProvider = attrProvider;
			AppLovin.CacheRewarded();
		}

		/// <summary>
		/// Maps SDK event ids to Ads notifications and ignores any id not listed; reward approval
		/// and rejection exist only for video.
		/// </summary>
		private void CallbackHandler(AppLovinCallbackReceiver.AppLovinEventId eventId)
		{
			switch (eventId)
			{
				case AppLovinCallbackReceiver.AppLovinEventId.LOADEDREWARDED:
					Ads.DidCacheSuccess(Ads.Ad.Video, videoProvider);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.LOADREWARDEDFAILED:
					Ads.DidCacheFail(Ads.Ad.Video, videoProvider);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.DISPLAYEDREWARDED:
					Ads.DidViewStart(Ads.Ad.Video, videoProvider, videoAnalyticsLocation);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.REWARDAPPROVED:
					Ads.DidViewReward(Ads.Ad.Video, videoProvider, videoAnalyticsLocation);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.REWARDREJECTED:
					Ads.DidViewNoReward(Ads.Ad.Video, videoProvider, videoAnalyticsLocation);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.HIDDENREWARDED:
					Ads.DidViewClose(Ads.Ad.Video, videoProvider, videoAnalyticsLocation);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.LOADEDINTER:
					Ads.DidCacheSuccess(Ads.Ad.Interstitial, interstitialProvider);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.LOADINTERFAILED:
					Ads.DidCacheFail(Ads.Ad.Interstitial, interstitialProvider);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.DISPLAYEDINTER:
					Ads.DidViewStart(Ads.Ad.Interstitial, interstitialProvider, interstitialAnalyticsLocation);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.HIDDENINTER:
					Ads.DidViewClose(Ads.Ad.Interstitial, interstitialProvider, interstitialAnalyticsLocation);
					break;
				case AppLovinCallbackReceiver.AppLovinEventId.CLICKED:
					// The ad type comes from the last shown provider, so the click is reported for
					// the format shown most recently.
					Ads.DidViewClick(lastProviderUsed.ProviderInfo.AdType, lastProviderUsed, lastAnalyticsLocation);
					break;
			}
		}
	}
}
