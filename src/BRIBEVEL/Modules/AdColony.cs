/*
 * Adapts the AdColony SDK to the ad manager as a video-only provider. A static hook creates one
 * instance when the runtime loads and registers it with Ads under the id "adcolony". Ads then
 * initializes it with the placements configured for that id, of which only the "regular_videos"
 * list is used, as zone ids. After that, Ads calls CacheVideo, HasVideoAvailable and Show with one
 * waterfall entry at a time. SDK events arrive keyed by zone id and are mapped back through three
 * placement-keyed dictionaries before being reported to Ads: the entry recorded by CacheVideo, the
 * analytics location recorded by Show, and the loaded ad.
 */
using System.Collections.Generic;
using System.Linq;
using AdColony;
using BRIBEVEL.Modules.AdsModule;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    public class AdColony : IVideo, IProvider
    {
        /// <summary>
        /// Holds the analytics location last passed to Show for each placement. Events for a
        /// placement that was never shown report an empty string.
        /// </summary>
        private Dictionary<string, string> videoAnalyticsLocation = new Dictionary<string, string>();
        /// <summary>
        /// Holds the loaded ad for each zone id; each later load of the same zone overwrites it.
        /// Entries are never removed here, so availability is judged by Expired.
        /// </summary>
        private Dictionary<string, InterstitialAd> videoAvailable = new Dictionary<string, InterstitialAd>();
        /// <summary>
        /// Holds the waterfall entry for each placement, recorded by CacheVideo. SDK callbacks look
        /// it up by the zone id they report, so a placement only resolves if it equals that zone
        /// id.
        /// </summary>
        private Dictionary<string, AttributedProvider> providerPerPlacement = new Dictionary<string, AttributedProvider>();
        /// <summary>
        /// Builds a fresh options object on every read, allowing every orientation and turning SDK
        /// logging off.
        /// </summary>
        private AppOptions options
        {
            get
            {
                AppOptions options = new AppOptions();
                options.AdOrientation = AdOrientationType.AdColonyOrientationAll;
                options.DisableLogging = true;

                return options;
            }
        }

        private string[] _zoneIds;

        private static AdColony thisInstance;

        public string Id { get { return "adcolony"; } }
        public bool Initialized { get; set; }

        /// <summary>
        /// Runs once when the runtime loads. Ads.RegisterProvider drops the registration if ads are
        /// disabled in config at that moment.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void Register()
        {
            thisInstance = new AdColony();
            Ads.RegisterProvider(thisInstance);
        }

        /// <summary>
        /// Reads the "regular_videos" key, which GetAllPlacementsForProvider always sets, though
        /// its list may be empty. If the app id or the zone list is empty, it warns and returns
        /// with Initialized still false, so Ads.InitializeProvider calls this again on the next
        /// cache request for this provider.
        /// </summary>
        public void Initialize(Dictionary<string, List<string>> allPlacements)
        {
            _zoneIds = allPlacements["regular_videos"].ToArray();
            string appId = AdColonyData.Config.AppId;

            if (string.IsNullOrEmpty(appId) || _zoneIds.Length == 0)
            {
                AdsLogger.LogWarningFormat("AdColony Error: AppId or zone ids not defined, please verify your AdColonyData config and/or remote config");
                return;
            }

            AddCallbacks();
            global::AdColony.Ads.Configure(appId, options, _zoneIds);
            this.Initialized = true;
        }

        /// <summary>
        /// Each handler is removed before it is added, so calling this more than once still leaves
        /// one subscription per event.
        /// </summary>
        private void AddCallbacks()
        {
            global::AdColony.Ads.OnRewardGranted -= OnRewardGranted;
            global::AdColony.Ads.OnClosed -= OnClosed;
            global::AdColony.Ads.OnOpened -= OnOpened;
            global::AdColony.Ads.OnRequestInterstitialFailedWithZone -= OnRequestInterstitialFailedWithZone;
            global::AdColony.Ads.OnRequestInterstitial -= OnRequestInterstitial;
            global::AdColony.Ads.OnClicked -= OnClick;
            global::AdColony.Ads.OnRewardGranted += OnRewardGranted;
            global::AdColony.Ads.OnClosed += OnClosed;
            global::AdColony.Ads.OnOpened += OnOpened;
            global::AdColony.Ads.OnRequestInterstitialFailedWithZone += OnRequestInterstitialFailedWithZone;
            global::AdColony.Ads.OnRequestInterstitial += OnRequestInterstitial;
            global::AdColony.Ads.OnClicked += OnClick;
        }

        /// <summary>
        /// The analytics location is recorded before the lookup, so the later opened, closed, click
        /// and reward events for this placement report it. If no ad has been loaded for the
        /// placement, nothing is shown and this call raises no event.
        /// </summary>
        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            string placement = attrProvider.Placement;
            videoAnalyticsLocation[attrProvider.Placement] = analyticsLocation;
            InterstitialAd ad = GetInterstitialAd(placement);
            if (ad != null)
            {
                AdsLogger.Log("[AdColony] Showing video with placement=" + ad.ZoneId);
                global::AdColony.Ads.ShowAd(ad);
            }
        }

        /// <summary>
        /// Always false in the editor. Otherwise it is true only when a loaded ad exists for the
        /// placement and has not expired.
        /// </summary>
        bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
        {
            string placement = attrProvider.Placement;
            InterstitialAd ad = GetInterstitialAd(placement);
            if (Application.isEditor || ad == null)
            {
                return false;
            }
            return !ad.Expired;
        }

        /// <summary>
        /// Does nothing in the editor, so no load callback ever arrives there. The entry is stored
        /// before the request so that the load callbacks can find it.
        /// </summary>
        void IVideo.CacheVideo(AttributedProvider attrProvider)
        {
            if (!Application.isEditor)
            {
                string placement = attrProvider.Placement;
                providerPerPlacement[placement] = attrProvider;
                global::AdColony.Ads.RequestInterstitialAd(placement, null);
            }
        }

        /// <summary>
        /// Ads is told about the load first and the ad is stored afterwards. From then on,
        /// HasVideoAvailable and Show find the ad under its zone id.
        /// </summary>
        private void OnRequestInterstitial(InterstitialAd interstitialAd)
        {
            AttributedProvider attrProvider = GetAttrProvider(interstitialAd.ZoneId);
            Ads.DidCacheSuccess(Ads.Ad.Video, attrProvider);

            videoAvailable[interstitialAd.ZoneId] = interstitialAd;
        }

        /// <summary>
        /// Ads passes the failure to the video controller, together with the cache time and timeout
        /// executor it kept for the entry.
        /// </summary>
        private void OnRequestInterstitialFailedWithZone(string zoneId)
        {
            AttributedProvider attrProvider = GetAttrProvider(zoneId);
            Ads.DidCacheFail(Ads.Ad.Video, attrProvider);
        }

        /// <summary>
        /// The opened, closed and click handlers all resolve the entry and location by zone id and
        /// forward them to Ads. For an unknown zone, a null entry is forwarded after a warning.
        /// </summary>
        private void OnOpened(InterstitialAd interstitialAd)
        {
            string analyticsLocation = GetAnalyticsLocation(interstitialAd.ZoneId);
            AttributedProvider attrProvider = GetAttrProvider(interstitialAd.ZoneId);
            Ads.DidViewStart(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        private void OnClosed(InterstitialAd interstitialAd)
        {
            string analyticsLocation = GetAnalyticsLocation(interstitialAd.ZoneId);
            AttributedProvider attrProvider = GetAttrProvider(interstitialAd.ZoneId);
            Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        /// <summary>
        /// The success flag alone chooses between the reward and no-reward reports; name and amount
        /// are unused. Either report completes the stored video action, so a later close for the
        /// same entry has nothing left to complete.
        /// </summary>
        private void OnRewardGranted(string zoneId, bool success, string name, int amount)
        {
            string analyticsLocation = GetAnalyticsLocation(zoneId);
            AttributedProvider attrProvider = GetAttrProvider(zoneId);

            if (success)
            {
                Ads.DidViewReward(Ads.Ad.Video, attrProvider, analyticsLocation);
            }
            else
            {
                Ads.DidViewNoReward(Ads.Ad.Video, attrProvider, analyticsLocation);
            }
        }

        private void OnClick(InterstitialAd interstitialAd)
        {
            string analyticsLocation = GetAnalyticsLocation(interstitialAd.ZoneId);
            AttributedProvider attrProvider = GetAttrProvider(interstitialAd.ZoneId);
            Ads.DidViewClick(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        /// <summary>
        /// These three lookups return null or an empty string for an unknown placement instead of
        /// throwing. GetAttrProvider also logs a warning.
        /// </summary>
        private InterstitialAd GetInterstitialAd(string placement)
        {
            if (videoAvailable.ContainsKey(placement))
            {
                return videoAvailable[placement];
            }
            return null;
        }

        private string GetAnalyticsLocation(string placement)
        {
            if (videoAnalyticsLocation.ContainsKey(placement))
            {
                return videoAnalyticsLocation[placement];
            }
            return string.Empty;
        }

        private AttributedProvider GetAttrProvider(string placement)
        {
            if (providerPerPlacement.ContainsKey(placement))
            {
                return providerPerPlacement[placement];
            }
            AdsLogger.LogWarningFormat("[AdColony] could not find provider for {0}", placement);
            return null;
        }

    }
}
