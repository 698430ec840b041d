/*
 * Chooses which provider caches and shows an interstitial from two ordered lists, a regular
 * waterfall and a cross-promotion one, each used only when its flag was set at construction.
 * Caching goes entry by entry through GetNextInterstitial, which keeps a separate cursor per list
 * and skips blacklisted providers. Cache adds a provider to the blacklist while its request is
 * open, and the cache callbacks remove it. Show takes the first enabled entry with a ready ad,
 * regular before crosspromo, and the Did* callbacks report analytics and re-cache after a view
 * ends or fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace BRIBEVEL.Modules {
    class InterstitialController {
        private Ads adsInstance;
        private ProviderBlacklist blacklist;
        /// <summary>
        /// Next index to try in each list; ResetWaterfall puts both back to 0.
        /// </summary>
        private int iteratorRegular;
        private int iteratorCrosspromo;

        private List<AttributedProvider> waterfallRegular;
        private List<AttributedProvider> waterfallCrosspromo;

        private bool enableRegular;
        private bool enableCrosspromo;

        /// <summary>
        /// Total length of the enabled lists only, sent as the waterfall size with analytics.
        /// </summary>
        private int WaterfallSize {
            get {
                int size = 0;
                
                if (this.enableRegular) {
                    size += this.waterfallRegular.Count;
                }
                if (this.enableCrosspromo) {
                    size += this.waterfallCrosspromo.Count;
                }
                
                return size;
            }
        }

        internal InterstitialController(Ads adsInstance, bool enableRegular, bool enableCrosspromo) {
            this.enableRegular = enableRegular;
            this.enableCrosspromo = enableCrosspromo;

            iteratorRegular = 0;
            iteratorCrosspromo = 0;
            waterfallRegular = new List<AttributedProvider>();
            waterfallCrosspromo = new List<AttributedProvider>();
            blacklist = new ProviderBlacklist();
            this.adsInstance  = adsInstance;
        }

        /// <summary>
        /// Replaces the list without resetting the cursor, so a shorter new list can leave the
        /// cursor at or past its end until ResetWaterfall.
        /// </summary>
        internal void SetWaterfall(List<AttributedProvider> waterfall) {
            this.waterfallRegular = waterfall;
        }

        internal void SetCrosspromoWaterfall(List<AttributedProvider> waterfall) {
            this.waterfallCrosspromo = waterfall;
        }

        /// <summary>
        /// Returns InvalidProvider for invalid or non-interstitial entries and AlreadyHasCache when
        /// an ad is ready. Otherwise it blacklists the provider for providerBlacklistTimeout and
        /// starts caching.
        /// </summary>
        internal Ads.CacheState Cache(AttributedProvider attrProvider) {
            if (!attrProvider.Valid()) {
                return Ads.CacheState.InvalidProvider;
            }
            if (!this.HasInterstitialSupport(attrProvider)) {
                return Ads.CacheState.InvalidProvider;
            }

            IInterstitial interstitialProvider = (IInterstitial)attrProvider.Provider;
            if (interstitialProvider.HasInterstitialAvailable(attrProvider)) {
                AdsLogger.LogFormat("Provider already has cache. {0}", attrProvider);
                return Ads.CacheState.AlreadyHasCache;
            }

            AdsLogger.LogFormat(attrProvider.AdType, "Caching {0}", attrProvider);
            AdsAnalytics.LogCacheRequest(attrProvider);

            // Blacklisting before the request keeps GetNextInterstitial from picking the same
            // provider again while this request is open.
            this.blacklist.Add(attrProvider.Provider.Id, Ads.Config.providerBlacklistTimeout);
            interstitialProvider.CacheInterstitial(attrProvider);
            return Ads.CacheState.CacheInProgress;
        }

        /// <summary>
        /// Returns true once a provider is asked to show, with completed registered in Ads for that
        /// provider. Returns false, without calling completed, when a gate blocks or no enabled
        /// entry has an ad ready.
        /// </summary>
        internal bool Show(string analyticsLocation, Action<bool> completed) {
            if (!this.CanShowInterstitial()) {
                AdsLogger.Log(Ads.Ad.Interstitial, "Cannot show interstitial");
                return false;
            }

            // this is being created to support showing two different waterfalls
            var attrProviders = new List<AttributedProvider>();
            
            if (this.enableRegular) {
                AdsLogger.Log(Ads.Ad.Interstitial, "Using regular providers");
                attrProviders.AddRange(this.waterfallRegular);
            }
            if (this.enableCrosspromo) {
                AdsLogger.Log(Ads.Ad.Interstitial, "Using crosspromo providers");
                attrProviders.AddRange(this.waterfallCrosspromo);
            }

            foreach (var attrProvider in attrProviders) {
                if (this.HasInterstitialSupport(attrProvider)) {
                    IInterstitial provider = (IInterstitial)attrProvider.Provider;
                    if (provider != null && provider.HasInterstitialAvailable(attrProvider)) {
                        AdsLogger.Log(attrProvider.AdType, "Ads: showing interstitial with provider " + provider.Id);

                        AdsAnalytics.LogViewRequest(attrProvider, analyticsLocation);

                        // Started just before Show and stored in Ads for this entry.
                        var viewRequestTimer = new Stopwatch();
                        viewRequestTimer.Start();
                        this.adsInstance.SetViewRequestTimer(attrProvider, viewRequestTimer);

                        Ads.AddInterstitialAction(attrProvider, completed);
                        provider.Show(attrProvider, analyticsLocation);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The regular list comes first; crosspromo is tried only when the regular list is
        /// disabled, exhausted, or blacklisted from its cursor to its end.
        /// </summary>
        internal AttributedProvider GetNextInterstitial() {
            AttributedProvider attrProvider = this.TryGetNextProvider(enableRegular, waterfallRegular, ref iteratorRegular);
            if (attrProvider == null) {
                attrProvider = this.TryGetNextProvider(enableCrosspromo, waterfallCrosspromo, ref iteratorCrosspromo);
            }

            return attrProvider;
        }

        internal void ResetWaterfall() {
            this.iteratorRegular = 0;
            this.iteratorCrosspromo = 0;
        }

        internal void ClearBlacklist() {
            this.blacklist.Clear();
        }

        /// <summary>
        /// Returns the first non-blacklisted entry at or after the cursor and moves the cursor just
        /// past it. Example: [A, B, C] with cursor 0 and A blacklisted returns B and sets the
        /// cursor to 2. If every remaining entry is blacklisted, it returns null and leaves the
        /// cursor, so they are tried again later.
        /// </summary>
        private AttributedProvider TryGetNextProvider(bool isListEnabled, List<AttributedProvider> waterfall, ref int iterator) {
            if (iterator < 0 || iterator >= waterfall.Count || !isListEnabled) {
                return null;
            }

            for (int i = iterator; i < waterfall.Count; ++i) {
                AttributedProvider attrProvider = waterfall[i];
                if (!this.blacklist.IsBlacklisted(attrProvider.Provider.Id, Ads.Config.providerBlacklistTimeout)) {
                    iterator = i + 1;
                    return attrProvider;
                }
                AdsLogger.LogFormat("Provider [{0}] is blacklisted. {1}", attrProvider.Provider.Id, attrProvider);
            }

            return null;
        }

        private bool HasInterstitialSupport(AttributedProvider attrProvider) {
            if (!(attrProvider.Provider is IInterstitial)) {
                AdsLogger.Log(attrProvider.AdType, "This provider does not support interstitial ads");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the gates in order; a maximum impressions value of 0 or below means no
        /// per-session limit.
        /// </summary>
        private bool CanShowInterstitial() {
            if (!Ads.Config.enable) {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cannot show Interstitial: ads disabled");
                return false;
            }
            if (!Ads.Config.intersitialsEnable) {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cannot show interstitial: interstitial ads disabled");
                return false;
            }

            if (this.adsInstance.firstSession && !Ads.Config.intersitialsAllowFirstSession) {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cannot show interstitial in first session");
                return false;
            }

            if (Ads.Config.interstitialsMaxImpressionsPerSession > 0 &&
                this.adsInstance.numInterstitialsShownInSession >= Ads.Config.interstitialsMaxImpressionsPerSession) {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cannot show interstitial: maximum impressions per session limit reached: " + this.adsInstance.numInterstitialsShownInSession);
                return false;
            }

            if (!Ads.Config.intersitialsShowForPayingUser && Ads.PayingUser) {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cant show interstitial for paying user");
                return false;
            }

            // Example: last show at 100 s, minimum 30 s, now 120 s; 20 is less than 30, so the
            // show is refused.
            if ((Time.realtimeSinceStartup - this.adsInstance.lastInterstitialShowTime) < Ads.Config.interstitialsMinIntervalSec) {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cant show interstitial: interstitialsMinIntervalSec not yet reached");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removing the provider from the blacklist makes it eligible again, and stopping the
        /// executor ends the caching waterfall because an ad is ready.
        /// </summary>
        internal void DidCacheSuccess(AttributedProvider attrProvider, long elapsedTime, OneTimeExecutor executor) {
            int order = this.GetWaterfallOrder(attrProvider);
            AdsAnalytics.LogCacheSuccess(attrProvider, elapsedTime, order, this.WaterfallSize);

            this.blacklist.Remove(attrProvider.Provider.Id, Ads.Config.providerBlacklistTimeout);
            if (executor != null) {
                AdsLogger.LogFormat(attrProvider.AdType, "Stopping waterfall.");
                executor.Stop();
            }
        }

        internal void DidCacheFail(AttributedProvider attrProvider, long elapsedTime, OneTimeExecutor executor) {
            int order = this.GetWaterfallOrder(attrProvider);
            AdsAnalytics.LogCacheFail(attrProvider, elapsedTime, order, this.WaterfallSize);

            this.blacklist.Remove(attrProvider.Provider.Id, Ads.Config.providerBlacklistTimeout);
            // On failure the executor, if present, moves caching on to the next entry of the same
            // ad type.
            executor?.Execute(() => Ads.TryToCacheNextAd(attrProvider.AdType));
        }

        internal void DidViewError(AttributedProvider attrProvider, string analyticsLocation, long viewDuration) {
            int order = this.GetWaterfallOrder(attrProvider);
            AdsAnalytics.LogViewError(attrProvider, analyticsLocation, viewDuration, order, this.WaterfallSize);
            // A failed view starts a new cache for this ad type.
            Ads.CacheAd(attrProvider.AdType);
        }

        internal void DidViewStart(AttributedProvider attrProvider, string analyticsLocation, long viewDuration) {
            int order = this.GetWaterfallOrder(attrProvider);
            AdsAnalytics.LogViewStart(attrProvider, analyticsLocation, viewDuration, order, this.WaterfallSize);
        }

        internal void DidViewClick(AttributedProvider attrProvider, string analyticsLocation) {
            int order = this.GetWaterfallOrder(attrProvider);
            AdsAnalytics.LogViewClick(attrProvider, analyticsLocation, order, this.WaterfallSize);
        }

        internal void DidViewClose(AttributedProvider attrProvider, string analyticsLocation, long viewDuration) {
            int order = this.GetWaterfallOrder(attrProvider);
            AdsAnalytics.LogViewClose(attrProvider, analyticsLocation, viewDuration, order, this.WaterfallSize);
            // A closed view starts caching the next ad of this type.
            Ads.CacheAd(attrProvider.AdType);
        }

        /// <summary>
        /// Gives the position within the entry's own list, so a crosspromo entry gets its index
        /// there, not offset by the regular list's length; returns -1 if the entry is in neither
        /// list.
        /// </summary>
        private int GetWaterfallOrder(AttributedProvider attrProvider) {
            int order = this.waterfallRegular.IndexOf(attrProvider);
            if (order == -1) {
                order = this.waterfallCrosspromo.IndexOf(attrProvider);
            }
            return order;
        }
    }
}
