/*
 * Adapts the Vungle SDK to the Ads module's video and interstitial interfaces. Register adds an
 * instance before the first scene loads, and Initialize stores the placement lists, hooks SDK
 * events and starts the SDK. Show and Cache calls record the AttributedProvider and analytics
 * location for each placement id. The SDK callbacks look these up by the same id, use the
 * placement lists to tell videos from interstitials, and forward start, cache, click, reward and
 * close results to Ads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BRIBEVEL.Modules {
    /// <summary>
    /// Vungle.
    /// A mobile advertising platform that enables developers to increase the monetization potential of their apps.
    /// </summary>
    public class VungleProvider : IVideo, IProvider, IInterstitial {
        /// <summary>
        /// Set by IVideo.Show and cleared by the first finish event for a video, so reward or
        /// no-reward is reported once per show; it is one flag for all video placements.
        /// </summary>
        private bool displayingVideo;
        private bool displayingInterstitial;
        /// <summary>
        /// Filled by Initialize before the app id check, so they exist even when initialization
        /// stops early; the callbacks use them to classify placement ids, checking videos first.
        /// </summary>
        private string[] videoPlacements;
        private string[] interstitialPlacements;

        /// <summary>
        /// Keyed by placement id; each Show or Cache overwrites the entry, so the callbacks see the
        /// most recent provider and location for that placement.
        /// </summary>
        private Dictionary<string, string> videoAnalyticsLocations = new Dictionary<string, string>();
        private Dictionary<string, string> interstitialAnalyticsLocations = new Dictionary<string, string>();
        private Dictionary<string, AttributedProvider> videoProviders = new Dictionary<string, AttributedProvider>();
        private Dictionary<string, AttributedProvider> interstitialProviders = new Dictionary<string, AttributedProvider>();

        public string Id { get { return "vungle"; } }

        public bool Initialized { get; set; }

        
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Register() {
            Ads.RegisterProvider(new VungleProvider());
        }

        /// <summary>
        /// Needs both "regular_interstitials" and "regular_videos" keys, because a missing key
        /// makes the Dictionary indexer throw KeyNotFoundException. With no app id it logs an error
        /// and returns, leaving Initialized false and no callbacks attached.
        /// </summary>
        void IProvider.Initialize(Dictionary<string, List<string>> allPlacements) {
            interstitialPlacements = allPlacements["regular_interstitials"].ToArray();
            videoPlacements = allPlacements["regular_videos"].ToArray();

            if (string.IsNullOrEmpty(AdsModule.VungleData.Config.AppId)) {
                Debug.LogError ("[Vungle] appId not defined!");
                return;
            }

            AddCallbacks ();

            // Removing before adding keeps a repeated Initialize from attaching the handler twice.
            Vungle.onLogEvent -= OnLogEvent;
            Vungle.onLogEvent += OnLogEvent;
            Vungle.setLogEnable (true);
            // Consent is sent before init, and vungleConsent always returns Accepted.
            Vungle.updateConsentStatus (vungleConsent(), "1.0");
            Vungle.init (AdsModule.VungleData.Config.AppId);

            Initialized = true;
        }

        /// <summary>
        /// Uses the same remove-then-add pattern, so each handler is attached once however often
        /// this runs.
        /// </summary>
        private void AddCallbacks() {
            Vungle.onAdStartedEvent -= OnAdStartedEvent;
            Vungle.adPlayableEvent -= OnAdPlayableEvent;
            Vungle.onAdFinishedEvent -= OnAdFinishedEvent;

            Vungle.onAdStartedEvent += OnAdStartedEvent;
            Vungle.adPlayableEvent += OnAdPlayableEvent;
            Vungle.onAdFinishedEvent += OnAdFinishedEvent;
        }

        public Vungle.Consent vungleConsent() {
            return Vungle.Consent.Accepted;
        }

        #region IInterstitial
        /// <summary>
        /// Stores the provider before loadAd so that OnAdPlayableEvent can find it when the load
        /// result arrives.
        /// </summary>
        void IInterstitial.CacheInterstitial(AttributedProvider attrProvider) {
            interstitialProviders [attrProvider.Placement] = attrProvider;
            Vungle.loadAd (attrProvider.Placement);
        }

        void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation){
            AdsLogger.Log("[Vungle] Showing interstitial with placement: " + attrProvider.Placement);
            interstitialProviders[attrProvider.Placement] = attrProvider;
            displayingInterstitial = true;
            interstitialAnalyticsLocations[attrProvider.Placement] = analyticsLocation;
            Vungle.playAd(attrProvider.Placement);
        }

        /// <summary>
        /// Availability asks the SDK by placement only, and the interstitial and video checks are
        /// identical.
        /// </summary>
        bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider){
            return Vungle.isAdvertAvailable (attrProvider.Placement);
        }
        #endregion IInterstitial
        #region IVideo
        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation){
            AdsLogger.Log("[Vungle] Showing video with placement: " + attrProvider.Placement);
            // Provider and location are recorded before playAd because the start and finish
            // callbacks read them by placement id.
            videoProviders[attrProvider.Placement] = attrProvider;
            displayingVideo = true;
            videoAnalyticsLocations[attrProvider.Placement] = analyticsLocation;
            Vungle.playAd(attrProvider.Placement);
        }

        void IVideo.CacheVideo(AttributedProvider attrProvider){
            Vungle.loadAd(attrProvider.Placement);
            videoProviders[attrProvider.Placement] = attrProvider;
        }

        bool IVideo.HasVideoAvailable(AttributedProvider attrProvider){
            return Vungle.isAdvertAvailable (attrProvider.Placement);
        }
        #endregion IVideo


        /// <summary>
        /// A placement listed in both arrays is treated as a video. The location stays null if no
        /// Show recorded one for that placement.
        /// </summary>
        private void OnAdStartedEvent(string placementId) {
            AdsLogger.Log("Vungle.onAdStartedEvent placement: " + placementId);
            string analyticsLocation = null;
            if(videoPlacements.Contains(placementId)){
                if(videoAnalyticsLocations.ContainsKey(placementId)){
                    analyticsLocation = videoAnalyticsLocations[placementId];
                }
                Ads.DidViewStart(Ads.Ad.Video, videoProviders[placementId], analyticsLocation);
            } else if(interstitialPlacements.Contains(placementId)){
                if(interstitialAnalyticsLocations.ContainsKey(placementId)){
                    analyticsLocation = interstitialAnalyticsLocations[placementId];
                }
                Ads.DidViewStart(Ads.Ad.Interstitial, interstitialProviders[placementId], analyticsLocation);
            }
        }

        private void OnAdPlayableEvent(string placementId, bool playable) {
            AdsLogger.Log("Vungle.adPlayableEvent placement: " + placementId + " playable: " + playable.ToString());

            // Video is only a default; an attrProvider left null is what marks an unknown
            // placement.
            Ads.Ad adType = Ads.Ad.Video;
            AttributedProvider attrProvider = null;

            // A match needs both list membership and a stored provider. For example, a video
            // placement cached through CacheVideo and reported playable ends in
            // DidCacheSuccess(Video, provider).
            if (videoPlacements.Contains (placementId) && videoProviders.ContainsKey(placementId)) {
                adType = Ads.Ad.Video;
                attrProvider = videoProviders [placementId];
            } else if (interstitialPlacements.Contains (placementId) && interstitialProviders.ContainsKey(placementId)) {
                adType = Ads.Ad.Interstitial;
                attrProvider = interstitialProviders [placementId];
            }

            if (attrProvider == null) {
                AdsLogger.Log ("Vungle AttributedProvider not found: " + placementId);
                return;
            }

            if(playable){
                Ads.DidCacheSuccess (adType, attrProvider);     
            } else {
                Ads.DidCacheFail(adType, attrProvider);
            }
        }

        private void OnAdFinishedEvent (string placementId, AdFinishedEventArgs finishedEvents) {
            AdsLogger.Log (
                "Vungle.onAdFinishedEvent placement: " + placementId + " | " +
                "completed: " + finishedEvents.IsCompletedView + " | " +
                "click " + finishedEvents.WasCallToActionClicked);

            // Reports go in this order: click if the call to action was tapped, then reward or
            // no-reward for a video still marked as displaying, then close, which is always sent.
            if (videoPlacements.Contains(placementId)) {
                Ads.Ad adType = Ads.Ad.Video;
                string analyticsLocation = videoAnalyticsLocations[placementId];
                AttributedProvider attrProvider = videoProviders[placementId];

                if (finishedEvents.WasCallToActionClicked) {
                    Ads.DidViewClick(adType, attrProvider, analyticsLocation);
                }

                // Clearing the flag before reporting means a second finish event for the same show
                // gets no reward decision, only click and close.
                if(displayingVideo) {
                    displayingVideo = false;
                    if (finishedEvents.IsCompletedView) {
                        Ads.DidViewReward(adType, attrProvider, analyticsLocation);
                    } else {
                        Ads.DidViewNoReward(adType, attrProvider, analyticsLocation);
                    }
                }
                Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
            } else if(interstitialPlacements.Contains(placementId)){
                // Interstitials get click and close but no reward outcome.
                Ads.Ad adType = Ads.Ad.Interstitial;
                string analyticsLocation = interstitialAnalyticsLocations[placementId];
                AttributedProvider attrProvider = interstitialProviders[placementId];

                if (finishedEvents.WasCallToActionClicked) {
                    Ads.DidViewClick(adType, attrProvider, analyticsLocation);
                }

                if(displayingInterstitial){
                    displayingInterstitial = false;
                }
                Ads.DidViewClose(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
            }
        }

        /// <summary>
        /// Every SDK log message is forwarded to AdsLogger, prefixed as an error.
        /// </summary>
        private void OnLogEvent(string logMessage) {
            AdsLogger.Log("Vungle error: " + logMessage);
        }
    }
}
