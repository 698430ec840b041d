/*
 * Central ad manager: one auto-created instance keeps a registry of providers by id and builds
 * ordered waterfalls of provider, placement and ad type entries from the ads config. It drives
 * caching and showing through one controller per kind: interstitial, video, their crosspromo
 * variants, and banner. Caching walks a waterfall one entry at a time, with a delayed executor per
 * entry that moves on if the provider does not answer in time. Providers report back through the
 * static Did methods, which route to the controller for the reported type, attach stopwatch
 * timings and complete the action stored for the shown entry. Paying users are switched to
 * crosspromo interstitials and videos for showing, caching and blacklist clearing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BRIBEVEL.Modules.AdsModule;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BRIBEVEL.Modules
{
    public class Ads : AutoCreateManager<Ads>
    {
        /// <summary>
        /// Banner is served only through LoadBanner. Show answers false for it, and caching finds
        /// no waterfall entry for it, so the walk ends at once.
        /// </summary>
        public enum Ad
        {
            Interstitial,
            Video,
            InterstitialCrosspromo,
            VideoCrosspromo,
            Banner,
        }

        public enum BannerAdPosition
        {
            TopLeft,
            TopCenter,
            TopRight,
            Centered,
            BottomLeft,
            BottomCenter,
            BottomRight
        }

        /// <summary>
        /// Result of a controller's Cache call, which decides how the caching coroutine continues:
        /// wait for a callback, move to the next entry, or stop the timeout.
        /// </summary>
        public enum CacheState
        {
            CacheInProgress,
            InvalidProvider,
            AlreadyHasCache
        }

        /// <summary>
        /// Optional override for Config. When set through Initialize, it replaces the remote config
        /// lookup.
        /// </summary>
        public delegate AdsConfig ConfigDelegate();

        /// <summary>
        /// Optional source for firstSession. Without one, firstSession is always true.
        /// </summary>
        public delegate bool FirstSessionDelegate();

        /// <summary>
        /// Holds the timeout executor of the latest cache request for each entry. A new request for
        /// the same entry stops the old one, and the cache callbacks hand it to the controller.
        /// </summary>
        private Dictionary<AttributedProvider, OneTimeExecutor> providerExecutors = new Dictionary<AttributedProvider, OneTimeExecutor>();

        /// <summary>
        /// Records when each entry's cache request started. DidCacheSuccess or DidCacheFail reads
        /// it once.
        /// </summary>
        private Dictionary<AttributedProvider, Stopwatch> cacheRequestTimers = new Dictionary<AttributedProvider, Stopwatch>();
        /// <summary>
        /// Filled through SetViewRequestTimer and read once by DidViewStart or DidViewError.
        /// </summary>
        private Dictionary<AttributedProvider, Stopwatch> viewRequestTimers = new Dictionary<AttributedProvider, Stopwatch>();
        /// <summary>
        /// Started by DidViewStart and read once by DidViewClose as the view duration.
        /// </summary>
        private Dictionary<AttributedProvider, Stopwatch> viewStartTimers = new Dictionary<AttributedProvider, Stopwatch>();

        /// <summary>
        /// Keyed by provider id. The first provider registered under an id is kept, and later ones
        /// with that id are ignored.
        /// </summary>
        private Dictionary<string, IProvider> m_registeredProviders = new Dictionary<string, IProvider>();

        /// <summary>
        /// Holds the completion action for each entry, stored through AddVideoAction or
        /// AddInterstitialAction. CompleteAction removes it after running it.
        /// </summary>
        private Dictionary<AttributedProvider, Action<bool>> videoActions = new Dictionary<AttributedProvider, Action<bool>>();
        private Dictionary<AttributedProvider, Action<bool>> interstitialActions = new Dictionary<AttributedProvider, Action<bool>>();

        /// <summary>
        /// Static, so it is shared across every read. Show sets it and the wrapped completion
        /// clears it; while it is true, resume and config-change caching are skipped.
        /// </summary>
        private static bool displayingAd;
        /// <summary>
        /// Counted only for shows the controller accepted. Both counts are reset on every pause and
        /// every resume; lastInterstitialShowTime is not reset.
        /// </summary>
        internal int numInterstitialsShownInSession;
        internal int numVideoShownInSession;
        internal float lastInterstitialShowTime;

        private bool oneTimeEnable = true;
        /// <summary>
        /// Checked only by CacheAd. Waterfall steps started by a timeout or an invalid entry go on
        /// regardless of this setting.
        /// </summary>
        private bool autoCacheEnabled = true;
        private ConfigDelegate config;
        private FirstSessionDelegate firstSessionDelegate;

        private BannerController bannerController;
        private InterstitialController interstitialController;
        private VideoController videoController;

        private InterstitialController interstitialCrosspromoController;
        private VideoController videoCrosspromoController;

        #region Properties
        /// <summary>
        /// Builds a new list from the registry on every read, in the dictionary's enumeration
        /// order.
        /// </summary>
        public static List<IProvider> RegisteredProviders
        {
            get { return Instance.m_registeredProviders.Values.ToList(); }
        }

        public static bool DisplayingAd
        {
            get { return displayingAd; }
            set { displayingAd = value; }
        }

        internal static bool PayingUser
        {
            get { return Iap.IsPayingUser; }
        }

        /// <summary>
        /// A delegate given to Initialize wins. Otherwise the remote value under "BRIBEVELAds" is
        /// used, with AdsData.Config as the default. Nothing is cached, so each access sees the
        /// current remote config.
        /// </summary>
        public static AdsConfig Config
        {
            get
            {
                if (Instance.config != null)
                {
                    return Instance.config();
                }

                return RemoteConfig.Get<AdsConfig>("BRIBEVELAds", AdsData.Config);
            }
        }

        /// <summary>
        /// True when no delegate is set; otherwise it is whatever the delegate returns.
        /// </summary>
        internal bool firstSession
        {
            get { return firstSessionDelegate == null || firstSessionDelegate(); }
        }

        /// <summary>
        /// The controller properties create their instance on first read, so any path, including
        /// the Did callbacks, gets one even before SetupProvidersConfigs has run.
        /// </summary>
        private InterstitialController InterstitialController
        {
            get
            {
                if (interstitialController == null)
                {
                    interstitialController = new InterstitialController(this, true, true);
                }
                return interstitialController;
            }
            set
            {
                interstitialController = value;
            }
        }

        private InterstitialController InterstitialCrosspromoController
        {
            get
            {
                if (interstitialCrosspromoController == null)
                {
                    interstitialCrosspromoController = new InterstitialController(this, false, true);
                }
                return interstitialCrosspromoController;
            }
            set
            {
                interstitialCrosspromoController = value;
            }
        }

        private VideoController VideoController
        {
            get
            {
                if (videoController == null)
                {
                    videoController = new VideoController(this, true, true);
                }
                return videoController;
            }
            set
            {
                videoController = value;
            }
        }

        private VideoController VideoCrosspromoController
        {
            get
            {
                if (videoCrosspromoController == null)
                {
                    videoCrosspromoController = new VideoController(this, false, true);
                }
                return videoCrosspromoController;
            }
            set
            {
                videoCrosspromoController = value;
            }
        }

        /// <summary>
        /// Created on first read; unlike the other controllers it has no setter.
        /// </summary>
        private BannerController BannerController
        {
            get
            {
                if (bannerController == null)
                {
                    bannerController = new BannerController(this);
                }
                return bannerController;
            }
        }
        #endregion

        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnLoadMethod()
        {
        }

        /// <summary>
        /// The handlers are added in this order so that, when the config changes, the waterfalls
        /// are rebuilt before CacheAds walks them. Providers are then set up and the first caching
        /// pass starts.
        /// </summary>
        private void Start()
        {
            RemoteConfig.Changed += OnRemoteConfigChanged;
            RemoteConfig.Changed += CacheAds;
            InitializeProviders();
            CacheAds();
        }

        /// <summary>
        /// Once the waterfalls are built, each ad kind is cached as a resume does, unless an ad is showing.
        /// </summary>
        private void CacheAds()
        {
            if (!DisplayingAd)
            {
                CacheAd(Ad.Interstitial);
                CacheAd(Ad.Video);
            }
        }

        /// <summary>
        /// Removing both handlers keeps a destroyed manager from being called by later config
        /// changes.
        /// </summary>
        protected override void OnDestroy()
        {
            RemoteConfig.Changed -= OnRemoteConfigChanged;
            RemoteConfig.Changed -= CacheAds;
            base.OnDestroy();
        }

        /// <summary>
        /// Runs on both pause and resume. The session counts and the interstitial and video
        /// blacklists are cleared either way. Only a resume re-caches, and only when no ad is
        /// showing.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            this.numInterstitialsShownInSession = 0;
            this.numVideoShownInSession = 0;
            this.ClearBlacklist(Ad.Interstitial);
            this.ClearBlacklist(Ad.Video);

            if (!paused)
            {
                if (!DisplayingAd)
                {
                    AdsLogger.Log("Caching ads when coming back from background");
                    CacheAd(Ad.Interstitial);
                    CacheAd(Ad.Video);
                }
                TriggerOneTimeAd();
            }
        }
        #region Public API Calls
        /// <summary>
        /// Passing either delegate first resets the instance. Both fields are then overwritten, so
        /// a null argument clears a delegate set by an earlier call.
        /// </summary>
        public static void Initialize(ConfigDelegate config = null, FirstSessionDelegate firstSessionDelegate = null)
        {
            if (config != null || firstSessionDelegate != null)
            {
                Instance.Reset();
            }

            Instance.config = config;
            Instance.firstSessionDelegate = firstSessionDelegate;
            Create();
        }

        /// <summary>
        /// DisplayingAd is set before the enable check and cleared by the wrapped completion action
        /// on every path.
        /// </summary>
        public static void Show(Ad adType, string analyticsLocation, Action<bool> completed = null)
        {
            DisplayingAd = true;

            // The caller's callback runs before the flag is cleared, so code inside it still sees
            // DisplayingAd as true.
            Action<bool> action = success => {
                if (completed != null)
                {
                    completed(success);
                }
                DisplayingAd = false;
            };

            // With ads disabled, the caller gets false and no controller is touched.
            if (!Config.enable)
            {
                Instance.TriggerCompletedAction(action, false);
                return;
            }

            // Banners are not shown through Show (see LoadBanner); the caller is told false.
            switch (Instance.FixAdTypeForPayingUser(adType))
            {
                // For a paying user, Video and Interstitial arrive here already switched to their
                // crosspromo kinds.
                case Ad.Video:
                    Instance.TryToShowVideo(Ad.Video, Instance.VideoController, analyticsLocation, action);
                    break;
                case Ad.VideoCrosspromo:
                    Instance.TryToShowVideo(Ad.VideoCrosspromo, Instance.VideoCrosspromoController, analyticsLocation, action);
                    break;
                case Ad.Interstitial:
                    Instance.TryToShowInterstitial(Ad.Interstitial, Instance.InterstitialController, analyticsLocation, action);
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.TryToShowInterstitial(Ad.InterstitialCrosspromo, Instance.InterstitialCrosspromoController, analyticsLocation, action);
                    break;
                default:
                    Instance.TriggerCompletedAction(action, false);
                    break;
            }
        }

        /// <summary>
        /// Only paying users are remapped, and only Interstitial and Video. For example, a paying
        /// user's Video becomes VideoCrosspromo, while Banner or a crosspromo type comes back
        /// unchanged.
        /// </summary>
        private Ad FixAdTypeForPayingUser(Ad adType)
        {
            if (!PayingUser)
            {
                return adType;
            }
            Ad result = adType;
            switch (adType)
            {
                case Ad.Interstitial:
                    result = Ad.InterstitialCrosspromo;
                    break;
                case Ad.Video:
                    result = Ad.VideoCrosspromo;
                    break;
            }
            return result;
        }

        /// <summary>
        /// The provider is dropped when ads are disabled in config at registration time or when it
        /// is null. A second provider with an Id already registered is ignored rather than
        /// replacing the first.
        /// </summary>
        public static void RegisterProvider(IProvider provider)
        {
            if (!Config.enable)
            {
                return;
            }

            if (provider == null)
            {
                return;
            }

            if (!Instance.m_registeredProviders.ContainsKey(provider.Id))
            {
                AdsLogger.Log("Registering " + provider.Id);
                Instance.m_registeredProviders[provider.Id] = provider;
            }
        }

        public static void SetAutoCache(bool enable)
        {
            Instance.autoCacheEnabled = enable;
            AdsLogger.Log("Auto cache is " + (Instance.autoCacheEnabled ? "enabled" : "disabled"));
        }

        public static void SetActiveOneTimeAd(bool enable)
        {
            Instance.oneTimeEnable = enable;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds every waterfall from the current config. TriggerOneTimeAd returns false and does
        /// nothing else.
        /// </summary>
        internal static void InitializeProviders()
        {
            Instance.SetupProvidersConfigs();
            Instance.TriggerOneTimeAd();
        }
        #endregion

        #region Tracking

        /// <summary>
        /// Provider callbacks go to the controller of the reported ad type, with the timing and the
        /// waterfall step (timeout executor) kept for that entry.
        /// </summary>
        internal static void DidCacheSuccess(Ad adType, AttributedProvider attrProvider)
        {
            Ads ads = Instance;
            // Reading the cache timer removes it, so a second report for the same request gets -1
            // and a warning.
            long elapsedTime = ads.GetCacheRequestElapsedTime(attrProvider);
            OneTimeExecutor executor;
            // The executor stays null when no cache request was started for the entry.
            ads.providerExecutors.TryGetValue(attrProvider, out executor);
            // An ad type maps to at most one of the two controllers, so only one of these calls
            // runs; for Banner, neither runs.
            ads.InterstitialControllerFor(adType)?.DidCacheSuccess(attrProvider, elapsedTime, executor);
            ads.VideoControllerFor(adType)?.DidCacheSuccess(attrProvider, elapsedTime, executor);
        }

        internal static void DidCacheFail(Ad adType, AttributedProvider attrProvider)
        {
            Ads ads = Instance;
            long elapsedTime = ads.GetCacheRequestElapsedTime(attrProvider);
            OneTimeExecutor executor;
            ads.providerExecutors.TryGetValue(attrProvider, out executor);
            ads.InterstitialControllerFor(adType)?.DidCacheFail(attrProvider, elapsedTime, executor);
            ads.VideoControllerFor(adType)?.DidCacheFail(attrProvider, elapsedTime, executor);
        }

        internal static void DidViewError(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads ads = Instance;
            // Banner errors go only to the banner controller and complete no action.
            if (adType == Ad.Banner)
            {
                ads.BannerController.DidViewError(attrProvider, analyticsLocation);
                return;
            }
            long elapsedTime = ads.GetViewRequestElapsedTime(attrProvider);
            ads.InterstitialControllerFor(adType)?.DidViewError(attrProvider, analyticsLocation, elapsedTime);
            ads.VideoControllerFor(adType)?.DidViewError(attrProvider, analyticsLocation, elapsedTime);
            ads.CompleteAction(adType, attrProvider, false);
        }

        internal static void DidViewStart(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads ads = Instance;
            // Started before the banner check, so banners also get a view start timer.
            ads.viewStartTimers[attrProvider] = Stopwatch.StartNew();
            if (adType == Ad.Banner)
            {
                ads.BannerController.DidViewStart(attrProvider, analyticsLocation);
                return;
            }
            long elapsedTime = ads.GetViewRequestElapsedTime(attrProvider);
            ads.InterstitialControllerFor(adType)?.DidViewStart(attrProvider, analyticsLocation, elapsedTime);
            ads.VideoControllerFor(adType)?.DidViewStart(attrProvider, analyticsLocation, elapsedTime);
        }

        internal static void DidViewClick(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads ads = Instance;
            if (adType == Ad.Banner)
            {
                ads.BannerController.DidViewClick(attrProvider, analyticsLocation);
            }
            // After the banner branch, both lookups return null for Banner, so a click is never
            // reported twice.
            ads.InterstitialControllerFor(adType)?.DidViewClick(attrProvider, analyticsLocation);
            ads.VideoControllerFor(adType)?.DidViewClick(attrProvider, analyticsLocation);
        }

        /// <summary>
        /// A closed interstitial completes with true; a closed video that reported no reward
        /// either way completes with false.
        /// </summary>
        internal static void DidViewClose(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads ads = Instance;
            // Consumes the timer started by DidViewStart; the value is -1 if the start was never
            // reported.
            long viewDuration = ads.GetViewStartElapsedTime(attrProvider);
            ads.InterstitialControllerFor(adType)?.DidViewClose(attrProvider, analyticsLocation, viewDuration);
            ads.VideoControllerFor(adType)?.DidViewClose(attrProvider, analyticsLocation, viewDuration);
            // For a video, DidViewReward or DidViewNoReward normally removes the action first, so
            // this branch finds nothing and the earlier result stands. If the close comes first,
            // the caller gets false here, and the later reward finds no action, logs a warning and
            // completes nothing.
            if (ads.InterstitialControllerFor(adType) != null)
            {
                ads.CompleteAction(adType, attrProvider, true);
            }
            else if (ads.videoActions.ContainsKey(attrProvider))
            {
                ads.CompleteAction(adType, attrProvider, false);
            }
        }

        internal static void DidViewReward(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads ads = Instance;
            ads.VideoControllerFor(adType)?.DidViewReward(attrProvider, analyticsLocation);
            ads.CompleteAction(adType, attrProvider, true);
        }

        internal static void DidViewNoReward(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads ads = Instance;
            ads.VideoControllerFor(adType)?.DidViewNoReward(attrProvider, analyticsLocation);
            ads.CompleteAction(adType, attrProvider, false);
        }

        /// <summary>
        /// Together with VideoControllerFor, maps each ad type to at most one controller; Banner
        /// maps to neither. Callers use ?. on the result to skip the other kind.
        /// </summary>
        private InterstitialController InterstitialControllerFor(Ad adType)
        {
            switch (adType)
            {
                case Ad.Interstitial:
                    return InterstitialController;
                case Ad.InterstitialCrosspromo:
                    return InterstitialCrosspromoController;
            }
            return null;
        }

        private VideoController VideoControllerFor(Ad adType)
        {
            switch (adType)
            {
                case Ad.Video:
                    return VideoController;
                case Ad.VideoCrosspromo:
                    return VideoCrosspromoController;
            }
            return null;
        }

        /// <summary>
        /// Runs the completion action stored by the controller's Show once, then forgets it.
        /// </summary>
        private void CompleteAction(Ad adType, AttributedProvider attrProvider, bool success)
        {
            // Ad types without a video controller, Banner included, use the interstitial map. A
            // missing action logs a warning, and the dispatched call then does nothing.
            bool video = VideoControllerFor(adType) != null;
            TriggerCompletedAction(video ? GetVideoAction(attrProvider) : GetInterstitialAction(attrProvider), success);
            (video ? videoActions : interstitialActions).Remove(attrProvider);
        }
        #endregion

        #region Banner
        /// <summary>
        /// The default size is 320 by 50. Loading and the banner waterfall are handled by the
        /// banner controller.
        /// </summary>
        public static void LoadBanner(string analyticsLocation, int width = 320, int height = 50)
        {
            Instance.BannerController.LoadBanner(analyticsLocation, width, height);
        }

        public static void StopLoadingBanner()
        {
            Instance.BannerController.StopLoadingBanners();
        }
        #endregion

        #region One Time Ads
        /// <summary>
        /// Returns the result of TriggerOneTimeAd, which is always false in this class.
        /// </summary>
        public static bool ShowOneTimeAd()
        {
            return Instance.TriggerOneTimeAd();
        }

        public static void LogAdOpportunityEvent(Ad adType, string analyticsLocation)
        {
            AdsAnalytics.LogViewOpportunity(adType, analyticsLocation);
        }
        #endregion

        #region Caching
        internal static void CacheAd(Ad adType)
        {
            // This is the only place the auto-cache switch is checked.
            if (!Instance.autoCacheEnabled)
            {
                AdsLogger.Log("Auto cache is disabled. Use Ads.SetAutoCache(true) to enable auto cache.");
                return;
            }

            // Caching uses the same paying-user remap as showing, so a paying user's Video request
            // resets and walks the VideoCrosspromo waterfall.
            Ad realAdType = Instance.FixAdTypeForPayingUser(adType);
            switch (realAdType)
            {
                case Ad.Interstitial:
                    Instance.InterstitialController.ResetWaterfall();
                    break;
                case Ad.Video:
                    Instance.VideoController.ResetWaterfall();
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.InterstitialCrosspromoController.ResetWaterfall();
                    break;
                case Ad.VideoCrosspromo:
                    Instance.VideoCrosspromoController.ResetWaterfall();
                    break;
            }

            TryToCacheNextAd(realAdType);
        }
        #endregion

        #region Showing Logic
        internal void TryToShowVideo(Ad adType, VideoController controller, string analyticsLocation, Action<bool> completed)
        {
            AdsLogger.Log(adType, "Ads: Trying to show Video");
            // As for interstitials: a show counts towards the session cap only when the controller
            // accepts it; on failure the caller is told false and a new cache is started.
            if (controller.Show(analyticsLocation, completed))
            {
                numVideoShownInSession++;
            }
            else
            {
                // completed is the wrapper built by Show, so calling it here also clears
                // DisplayingAd.
                TriggerCompletedAction(completed, false);

                AdsLogger.Log(adType, "No video was displayed, caching one video.");
                CacheAd(adType);
            }
        }

        internal bool TryToShowInterstitial(Ad adType, InterstitialController controller, string analyticsLocation, Action<bool> completed)
        {
            AdsLogger.Log(adType, "Ads: Trying to show Interstitial");
            if (controller.Show(analyticsLocation, completed))
            {
                // Time.realtimeSinceStartup is not affected by Time.timeScale, so the recorded
                // time is real time since startup.
                lastInterstitialShowTime = Time.realtimeSinceStartup;
                numInterstitialsShownInSession++;
                return true;
            }
            else
            {
                TriggerCompletedAction(completed, false);

                AdsLogger.Log(adType, "No interstitial was displayed, caching one interstitial.");
                CacheAd(adType);
                return false;
            }
        }
        #endregion

        #region Interstitial/Video Initialization
        /// <summary>
        /// Builds the waterfalls from config. Regular controllers fall back to the crosspromo
        /// networks under their own ad type; the crosspromo controllers use only those.
        /// </summary>
        internal void SetupProvidersConfigs()
        {
            InterstitialController.SetWaterfall(SetupAttributedProviders(Config.networks.interstitials, Ad.Interstitial));
            InterstitialController.SetCrosspromoWaterfall(SetupAttributedProviders(Config.crossPromoNetworks.interstitials, Ad.Interstitial));
            InterstitialCrosspromoController.SetCrosspromoWaterfall(SetupAttributedProviders(Config.crossPromoNetworks.interstitials, Ad.InterstitialCrosspromo));
            VideoController.SetWaterfall(SetupAttributedProviders(Config.networks.videos, Ad.Video));
            VideoController.SetCrosspromoWaterfall(SetupAttributedProviders(Config.crossPromoNetworks.videos, Ad.Video));
            VideoCrosspromoController.SetCrosspromoWaterfall(SetupAttributedProviders(Config.crossPromoNetworks.videos, Ad.VideoCrosspromo));
            // Banners use only the regular network list. Every list is resolved against the
            // providers registered so far, so a provider registered later appears only after the
            // next rebuild.
            BannerController.SetupBannersWaterfall(SetupAttributedProviders(Config.networks.banners, Ad.Banner));
        }

        /// <summary>
        /// Always returns all five keys, each with a possibly empty list, so a provider can index
        /// any of them.
        /// </summary>
        internal Dictionary<string, List<string>> GetAllPlacementsForProvider(string providerId)
        {
            Dictionary<string, List<string>> allPlacements = new Dictionary<string, List<string>>();

            allPlacements["regular_banners"] = GetPlacementsForProvider(providerId, Config.networks.banners);
            allPlacements["regular_interstitials"] = GetPlacementsForProvider(providerId, Config.networks.interstitials);
            allPlacements["regular_videos"] = GetPlacementsForProvider(providerId, Config.networks.videos);

            allPlacements["crosspromo_interstitials"] = GetPlacementsForProvider(providerId, Config.crossPromoNetworks.interstitials);
            allPlacements["crosspromo_videos"] = GetPlacementsForProvider(providerId, Config.crossPromoNetworks.videos);

            return allPlacements;
        }

        /// <summary>
        /// Only the first key of each entry counts as its provider id, and empty placements are
        /// skipped. Example: for entries {"adcolony": "z1"}, {"other": "p"} and {"adcolony": ""}
        /// with providerId "adcolony", the result is ["z1"]. An entry with no keys makes First
        /// throw.
        /// </summary>
        internal List<string> GetPlacementsForProvider(string providerId, List<Dictionary<string, string>> providersConfigs)
        {
            List<string> placements = new List<string>();

            foreach (var entry in providersConfigs)
            {
                if (entry.Keys.First() != providerId)
                {
                    continue;
                }
                if (entry.ContainsKey(providerId))
                {
                    string placement = entry[providerId];

                    if (!string.IsNullOrEmpty(placement))
                    {
                        placements.Add(placement);
                    }
                }
            }

            return placements;
        }
        #endregion

        #region Caching Waterfall

        /// <summary>
        /// StartCoroutine runs the body up to its first yield straight away. The body yields only
        /// to end, so the whole waterfall step happens inside this call.
        /// </summary>
        internal static void TryToCacheNextAd(Ad adType)
        {
            Instance.StartCoroutine(Instance.TryToCacheNextAdCoroutine(adType));
        }

        private IEnumerator TryToCacheNextAdCoroutine(Ad adType)
        {
            AttributedProvider attrProvider = null;
            long timeout = 0;

            // Get next provider in waterfall
            switch (adType)
            {
                case Ad.Interstitial:
                    attrProvider = Instance.InterstitialController.GetNextInterstitial();
                    timeout = Config.interstitialsCacheTimeout;
                    break;
                case Ad.Video:
                    attrProvider = Instance.VideoController.GetNextVideo();
                    timeout = Config.videosCacheTimeout;
                    break;
                case Ad.InterstitialCrosspromo:
                    attrProvider = Instance.InterstitialCrosspromoController.GetNextInterstitial();
                    timeout = Config.interstitialsCacheTimeout;
                    break;
                case Ad.VideoCrosspromo:
                    attrProvider = Instance.VideoCrosspromoController.GetNextVideo();
                    timeout = Config.videosCacheTimeout;
                    break;
            }

            // A null entry means the controller has none left; no timer or executor is created.
            if (attrProvider == null)
            {
                AdsLogger.Log(adType, "Waterfall ended.");
                yield break;
            }

            // A provider is initialized on the first cache request that reaches it.
            Instance.InitializeProvider(attrProvider);

            Stopwatch watch = new Stopwatch();
            watch.Start();
            // Overwrites any earlier cache timer for the same entry.
            Instance.cacheRequestTimers[attrProvider] = watch;

            // If nothing stops it in time, this logs, records the timeout and moves to the next
            // entry of the same ad type.
            OneTimeExecutor executor = new OneTimeExecutor(Instance).ExecuteWithDelay(() => {
                AdsLogger.LogFormat(adType, "Ads: {0} timeout for {1}", adType, attrProvider);
                AdsAnalytics.LogTimeout(attrProvider, timeout);
                TryToCacheNextAd(adType);
            }, timeout);
            // An earlier request for this entry still waiting on its timeout is stopped, so only
            // this one can move the waterfall on.
            if (Instance.providerExecutors.TryGetValue(attrProvider, out OneTimeExecutor previous)) previous.Stop();
            Instance.providerExecutors[attrProvider] = executor;

            CacheState cacheState = CacheState.InvalidProvider;

            switch (adType)
            {
                case Ad.Interstitial:
                    cacheState = Instance.InterstitialController.Cache(attrProvider);
                    break;
                case Ad.Video:
                    cacheState = Instance.VideoController.Cache(attrProvider);
                    break;
                case Ad.InterstitialCrosspromo:
                    cacheState = Instance.InterstitialCrosspromoController.Cache(attrProvider);
                    break;
                case Ad.VideoCrosspromo:
                    cacheState = Instance.VideoCrosspromoController.Cache(attrProvider);
                    break;
            }

            // CacheInProgress leaves the timeout armed until a cache callback arrives.
            // InvalidProvider moves on to the next entry through the same executor instead of
            // waiting. AlreadyHasCache stops the timeout, so the waterfall does not advance.
            switch (cacheState)
            {
                case CacheState.CacheInProgress:
                    break;
                case CacheState.InvalidProvider:
                    executor.Execute(() => { TryToCacheNextAd(adType); });
                    break;
                case CacheState.AlreadyHasCache:
                    executor.Stop();
                    break;
            }

            yield break;
        }

        /// <summary>
        /// Only providers that are not yet initialized are set up. A provider whose Initialize
        /// leaves Initialized false is tried again on its next cache request. Crosspromo providers
        /// also get a cache handler that calls TriggerOneTimeAd.
        /// </summary>
        internal void InitializeProvider(AttributedProvider attrProvider)
        {
            IProvider provider = attrProvider.Provider;

            if (!provider.Initialized)
            {
                AdsLogger.LogFormat("Initializing provider {0}", provider.Id);
                var allPlacements = GetAllPlacementsForProvider(provider.Id);

                provider.Initialize(allPlacements);

                if (provider is ICrosspromo)
                {
                    (provider as ICrosspromo).SetCacheEventHandler(CrosspromoCacheHandler);
                }
            }
        }
        #endregion

        /// <summary>
        /// Accepts a null action, and runs the call through MainThreadDispatcher.Dispatch rather
        /// than invoking the action directly.
        /// </summary>
        private void TriggerCompletedAction(Action<bool> completed, bool completedParameter)
        {
            MainThreadDispatcher.Dispatch(() => {
                if (completed != null)
                {
                    completed(completedParameter);
                }
            });
        }

        /// <summary>
        /// Keeps config order, which becomes the waterfall order, and drops entries that name an
        /// unregistered provider. Example: entries {"a": "p1"}, {"x": "p2"} and {"b": "p3"}, with
        /// only a and b registered, give (a, p1) and (b, p3), each tagged with adType. Duplicates
        /// are filtered through List.Contains, which relies on AttributedProvider's equality.
        /// </summary>
        private List<AttributedProvider> SetupAttributedProviders(List<Dictionary<string, string>> providersConfigs, Ad adType)
        {
            List<AttributedProvider> attributedProviders = new List<AttributedProvider>();

            foreach (var entry in providersConfigs)
            {
                string entryKey = entry.Keys.First();
                string entryValue = entry[entryKey];

                foreach (var provider in RegisteredProviders)
                {
                    if (provider.Id == entryKey)
                    {
                        AttributedProvider attrProvider = new AttributedProvider(
                                provider, entryValue, adType);

                        if (!attributedProviders.Contains(attrProvider))
                        {
                            attributedProviders.Add(attrProvider);
                        }
                    }
                }

            }
            return attributedProviders;
        }

        /// <summary>
        /// Returns false and has no other effect, so ShowOneTimeAd, the crosspromo cache handler
        /// and the other callers do nothing through it.
        /// </summary>
        private bool TriggerOneTimeAd()
        {
            return false;
        }

        private void CrosspromoCacheHandler()
        {
            TriggerOneTimeAd();
        }

        #region Event Handlers
        /// <summary>
        /// Because of the subscription order in Start, this runs before CacheAds on a config
        /// change.
        /// </summary>
        private void OnRemoteConfigChanged()
        {
            AdsLogger.Log("RemoteConfig changed: initializing providers");
            SetupProvidersConfigs();
            TriggerOneTimeAd();
        }

        #endregion

        #region Stopwatch Management

        /// <summary>
        /// The three timer readers share one pattern. Each reads the elapsed milliseconds, then
        /// stops and removes the watch so it is read only once. If there is no watch, it logs a
        /// warning and returns -1.
        /// </summary>
        private long GetCacheRequestElapsedTime(AttributedProvider attrProvider)
        {
            long elapsedTime = -1;

            if (Instance.cacheRequestTimers.ContainsKey(attrProvider))
            {
                Stopwatch watch = Instance.cacheRequestTimers[attrProvider];
                elapsedTime = watch.ElapsedMilliseconds;
                watch.Stop();
                Instance.cacheRequestTimers.Remove(attrProvider);
            }
            else
            {
                AdsLogger.LogWarningFormat("Could not find cache request timer for {0}", attrProvider);
            }
            return elapsedTime;
        }

        private long GetViewRequestElapsedTime(AttributedProvider attrProvider)
        {
            long elapsedTime = -1;

            if (Instance.viewRequestTimers.ContainsKey(attrProvider))
            {
                Stopwatch watch = Instance.viewRequestTimers[attrProvider];
                elapsedTime = watch.ElapsedMilliseconds;
                watch.Stop();
                Instance.viewRequestTimers.Remove(attrProvider);
            }
            else
            {
                AdsLogger.LogWarningFormat("Could not find view request timer for {0}", attrProvider);
            }
            return elapsedTime;
        }

        internal long GetViewStartElapsedTime(AttributedProvider attrProvider)
        {
            long elapsedTime = -1;

            if (Instance.viewStartTimers.ContainsKey(attrProvider))
            {
                Stopwatch watch = Instance.viewStartTimers[attrProvider];
                elapsedTime = watch.ElapsedMilliseconds;
                watch.Stop();
                Instance.viewStartTimers.Remove(attrProvider);
            }
            else
            {
                AdsLogger.LogWarningFormat("Could not find view start timer for {0}", attrProvider);
            }
            return elapsedTime;
        }

        /// <summary>
        /// Replaces any earlier view request timer for the entry.
        /// </summary>
        internal void SetViewRequestTimer(AttributedProvider attrProvider, Stopwatch stopwatch)
        {
            viewRequestTimers[attrProvider] = stopwatch;
        }

        /// <summary>
        /// Showing the same entry again before the first show completes replaces the stored action,
        /// and the first action is then never called.
        /// </summary>
        internal static void AddVideoAction(AttributedProvider attrProvider, Action<bool> completed)
        {
            Instance.videoActions[attrProvider] = completed;
        }

        internal static void AddInterstitialAction(AttributedProvider attrProvider, Action<bool> completed)
        {
            Instance.interstitialActions[attrProvider] = completed;
        }

        /// <summary>
        /// Warns when no action is stored, as happens when both a close and a reward try to
        /// complete the same show.
        /// </summary>
        private Action<bool> GetVideoAction(AttributedProvider attrProvider)
        {
            if (videoActions.ContainsKey(attrProvider))
            {
                return videoActions[attrProvider];
            }
            AdsLogger.LogWarningFormat("Cannot find video action for {0}", attrProvider);
            return null;
        }

        private Action<bool> GetInterstitialAction(AttributedProvider attrProvider)
        {
            if (interstitialActions.ContainsKey(attrProvider))
            {
                return interstitialActions[attrProvider];
            }
            AdsLogger.LogWarningFormat("Cannot find interstitial action for {0}", attrProvider);
            return null;
        }
        #endregion

        /// <summary>
        /// Applies the paying-user remap, so for a paying user only the crosspromo controllers'
        /// blacklists are cleared.
        /// </summary>
        private void ClearBlacklist(Ad adType)
        {
            adType = FixAdTypeForPayingUser(adType);
            InterstitialControllerFor(adType)?.ClearBlacklist();
            VideoControllerFor(adType)?.ClearBlacklist();
        }
    }
}
