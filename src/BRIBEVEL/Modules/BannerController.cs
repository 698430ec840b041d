/*
 * Runs a banner waterfall. Each LoadBanner call records the placement and size, closes whatever is
 * shown and walks the list from the top, asking one entry at a time to show a bottom-centre
 * banner. Each request gets a stopwatch and a one-shot timeout. The provider's answer arrives
 * through DidViewStart or DidViewError in DidLoadFinish, which keeps the banner, settles a clash
 * with an already shown one by waterfall position, or moves on. Three per-provider dictionaries
 * share the request state: bannersState, executors (the pending timeout, or null once answered)
 * and timers. A kept banner starts a reloader that restarts the waterfall after bannersReloadWait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BRIBEVEL.Modules {
    /// <summary>
    ///     This class must be able to manage loading banners without conflicts.
    /// 
    /// The waterfall restarts everytime the user loads banners.
    /// Only one banner provider is allowed to show banners
    /// If the banner provider doesn't display the banner within bannersCacheTimeout, the next one in the waterfall is loaded
    /// </summary>
    class BannerController {
        /// <summary>
        /// Per-provider request state. Loading lasts from the show call until its callback.
        /// Invalidated is set when a stop or a new waterfall arrives during that time, so the late
        /// callback closes its banner instead of keeping it. Idle means the provider has answered
        /// and may be asked again.
        /// </summary>
        enum BannerProviderState {
            Idle,
            Loading,
            Invalidated
        }

        // this module requires access to ads to initialize providers
        private readonly Ads ads;

        /// <summary>
        /// Ordered by priority: when two banners end up displayed, the lower index wins, and the
        /// index is also what GetWaterfallOrder reports to analytics.
        /// </summary>
        private List<AttributedProvider> bannersWaterfall;
        /// <summary>
        /// The banner currently kept on screen, or null; CloseCurrentBanner closes it and clears
        /// this field.
        /// </summary>
        private AttributedProvider currentBannerAttrProvider;

        /// <summary>
        /// Cleared by StopLoadingBanners and set again by LoadBanner; each loop step and each
        /// callback checks it, so a stop in mid-flight closes banners rather than showing them.
        /// </summary>
        private bool isAllowedLoadingBanner;
        /// <summary>
        /// Index of the next entry GetNextBannerProvider hands out; it only grows until
        /// RestartWaterfall sets it back to 0.
        /// </summary>
        private int bannerWaterfallIndex;

        /// <summary>
        /// A provider absent from this map counts as Idle in LoadAvailableBanner, but a callback
        /// for an absent provider is closed as inconsistent.
        /// </summary>
        private Dictionary<IProvider, BannerProviderState> bannersState;
        /// <summary>
        /// A non-null entry means a request is still waiting for its callback, and
        /// LoadAvailableBanner skips that provider. Only DidLoadFinish sets the entry back to null,
        /// so a timed-out or stopped executor keeps blocking its provider until the callback comes.
        /// </summary>
        private Dictionary<IProvider, OneTimeExecutor>     executors;
        /// <summary>
        /// Started when a request is sent; DidLoadFinish reads it to report the time from request
        /// to callback.
        /// </summary>
        private Dictionary<IProvider, Stopwatch>           timers;

        /// <summary>
        /// Pending reload scheduled after a banner is kept; null when none is scheduled.
        /// </summary>
        private OneTimeExecutor bannerReloader;

        /// <summary>
        /// Placement and size from the last LoadBanner, reused by every request the walk makes and
        /// by the close analytics.
        /// </summary>
        private string currentAnalyticsLocation;
        private int    currentWidth;
        private int    currentHeight;

        internal BannerController(Ads ads) {
            this.ads = ads;
            this.bannersState = new Dictionary<IProvider, BannerProviderState>();
            this.executors    = new Dictionary<IProvider, OneTimeExecutor>();
            this.timers       = new Dictionary<IProvider, Stopwatch>();
            this.bannersWaterfall = new List<AttributedProvider>();
        }

        /// <summary>
        /// Marks in-flight requests invalidated and resets the index before swapping the list, so
        /// late callbacks from the old list close their banners; a banner already on screen stays
        /// open.
        /// </summary>
        internal void SetupBannersWaterfall(List<AttributedProvider> waterfall) {
            this.InvalidateLoadingProviders();
            this.RestartWaterfall();
            this.bannersWaterfall = waterfall;
        }

        private void InvalidateLoadingProviders() {
            // The keys are copied first because the loop assigns to the dictionary while iterating
            // over it.
            var providers = new List<IProvider>(this.bannersState.Keys);
            foreach (var provider in providers) {
                if (this.bannersState[provider] == BannerProviderState.Loading) {
                    this.bannersState[provider] = BannerProviderState.Invalidated;
                }
            }
            // Stopping the timeouts keeps them from advancing the waterfall; the entries stay
            // non-null, so these providers are skipped until their callbacks arrive.
            foreach (var executor in this.executors.Values) {
                executor?.Stop();
            }
        }

        private void StopReloader() {
            if (this.bannerReloader != null) {
                this.bannerReloader.Stop();
                this.bannerReloader = null;
            }
        }

        /// <summary>
        /// Order matters here: the stop clears the flag and closes the shown banner, and only
        /// afterwards is loading allowed again and the walk restarted from index 0.
        /// </summary>
        internal void LoadBanner(string analyticsLocation, int width, int height) {
            this.currentAnalyticsLocation = analyticsLocation;
            this.currentWidth = width;
            this.currentHeight = height;
            
            this.StopLoadingBanners();

            this.isAllowedLoadingBanner = true;
            this.RestartWaterfall();
            this.TryToLoadNextBanner();
        }

        /// <summary>
        /// The flag is cleared first so any callback or loop step that follows closes instead of
        /// showing; invalidation makes late callbacks close their banners.
        /// </summary>
        internal void StopLoadingBanners() {
            AdsLogger.Log(Ads.Ad.Banner, "Closing currently opened banner");
            this.isAllowedLoadingBanner = false;
            this.InvalidateLoadingProviders();
            this.StopReloader();
            this.CloseCurrentBanner();
        }

        private void RestartWaterfall() {
            this.bannerWaterfallIndex = 0;
        }

        /// <summary>
        /// Closes the shown banner before each attempt, so a timeout, a failure or a reload
        /// replaces what is on screen instead of adding to it. The gates run on every step, so a
        /// config change or a stop halts the walk in the middle of the list.
        /// </summary>
        private void TryToLoadNextBanner() {
            this.CloseCurrentBanner();
            AdsLogger.Log(Ads.Ad.Banner, "Try to load next banner");
            if (!this.CanLoadBanner()) {
                AdsLogger.Log(Ads.Ad.Banner, "cant load banner");
                return;
            }

            // were asked to close, should not exhibit banners or trigger any reloader
            if (!this.isAllowedLoadingBanner) {
                AdsLogger.Log(Ads.Ad.Banner, "failed to load banner, closed by client");
                return;
            }

            AdsLogger.Log(Ads.Ad.Banner, "will try to load next Banner");

            this.LoadAvailableBanner();
        }

        private void CloseCurrentBanner() {
            this.CloseBanner(this.currentBannerAttrProvider);
            this.currentBannerAttrProvider = null;
        }

        /// <summary>
        /// Ignores null and non-banner entries. The close is reported with the view start time from
        /// Ads and the entry's waterfall index, which is -1 if the list was replaced in the
        /// meantime.
        /// </summary>
        private void CloseBanner(AttributedProvider attrProvider) {
            if (attrProvider != null && attrProvider.Provider is IBanner) {
                AdsLogger.Log(Ads.Ad.Banner, "Closing banner " + attrProvider.Placement);
                ((IBanner)attrProvider.Provider).Close(attrProvider);
                long viewStartedElapseTime = this.ads.GetViewStartElapsedTime(attrProvider);
                int order = this.GetWaterfallOrder(attrProvider);
                AdsAnalytics.LogViewClose(attrProvider, currentAnalyticsLocation, viewStartedElapseTime, order, this.bannersWaterfall.Count);
            }
        }

        /// <summary>
        /// Replaces any earlier reloader. When it fires it restarts from the top, and
        /// TryToLoadNextBanner closes the current banner first, so the highest-priority entry that
        /// answers in time is shown next.
        /// </summary>
        private void SetupBannerReloader() {
            this.StopReloader();
            this.bannerReloader = new OneTimeExecutor(this.ads).ExecuteWithDelay(() => {
                AdsLogger.Log(Ads.Ad.Banner, "Triggering reload");
                this.RestartWaterfall();
                this.TryToLoadNextBanner();
            }, Ads.Config.bannersReloadWait);
        }

        /// <summary>
        /// Checks four gates in order: ads enabled, banners enabled, first session allowed, and
        /// paying users allowed. Any failing gate ends the walk without touching the index.
        /// </summary>
        private bool CanLoadBanner() {
            if (!Ads.Config.enable) {
                AdsLogger.Log(Ads.Ad.Banner, "Cant load Banner: ads disable");
                return false;
            }
            if (!Ads.Config.bannersEnable) {
                AdsLogger.Log(Ads.Ad.Banner, "Cant load banner: banner disable");
                return false;
            }
            if (this.ads.firstSession && !Ads.Config.bannersAllowFirstSession) {
                AdsLogger.Log(Ads.Ad.Banner, "Cant load banner in first session");
                return false;
            }
            if (!Ads.Config.bannersShowForPayingUser && Ads.PayingUser) {
                AdsLogger.Log(Ads.Ad.Banner, "Cant load banner for paying user");
                return false;
            }
            AdsLogger.Log(Ads.Ad.Banner, "banners can be loaded");
            return true;
        }

        /// <summary>
        /// Returns the entry at the index and advances the index, or returns null once past the
        /// end; an empty list yields null on the first call.
        /// </summary>
        private AttributedProvider GetNextBannerProvider() {
            AttributedProvider attrProvider = null;
            if (this.bannerWaterfallIndex < this.bannersWaterfall.Count) {
                attrProvider = this.bannersWaterfall[this.bannerWaterfallIndex];
                this.bannerWaterfallIndex += 1;
            }
            return attrProvider;
        }

        /// <summary>
        /// Each skip recurses through TryToLoadNextBanner, which uses up one entry per step, so the
        /// recursion depth is bounded by the list length. Example with [A, B, C] where A still has
        /// a pending executor: A is skipped, B is requested, and C waits for B's timeout or
        /// failure.
        /// </summary>
        private void LoadAvailableBanner() {
            AdsLogger.Log(Ads.Ad.Banner, "available providers " + this.bannersWaterfall.Count);
            AttributedProvider attrProvider = this.GetNextBannerProvider();
            if (attrProvider == null) {
                AdsLogger.Log(Ads.Ad.Banner, "Failed to show banner: waterfall reached its end");
                return;
            }
            // An executor entry that is set but not yet answered means an earlier request by this
            // provider is still open.
            if (this.executors.ContainsKey(attrProvider.Provider) && this.executors[attrProvider.Provider] != null) {
                AdsLogger.LogFormat(Ads.Ad.Banner, "Skipping for [{0}]: provider has a pending request", attrProvider);
                this.TryToLoadNextBanner();
                return;
            }
            // A provider is only asked again once its state is back to Idle.
            if (this.bannersState.ContainsKey(attrProvider.Provider) && this.bannersState[attrProvider.Provider] != BannerProviderState.Idle) {
                AdsLogger.LogFormat(Ads.Ad.Banner, "Skipping for [{0}]: provider has a pending request", attrProvider);
                this.TryToLoadNextBanner();
                return;
            }
            if (!(attrProvider.Provider is IBanner)) {
                AdsLogger.LogFormat(Ads.Ad.Banner, "Provider {0} does not support banner ads", attrProvider.Provider.Id);
                this.TryToLoadNextBanner();
                return;
            }

            // if the user closed banners in the middle of the loop, stop here
            if (!this.isAllowedLoadingBanner) {
                AdsLogger.Log(Ads.Ad.Banner, "Failed to show banner: closed (dropping banner loop)");
                this.InvalidateLoadingProviders();
                return;
            }

            // The stopwatch and the timeout are registered before the request, so a callback fired
            // synchronously inside Show still finds its timer and executor.
            var timer = new Stopwatch();
            timer.Start();
            this.timers[attrProvider.Provider] = timer;
            // The timeout passes the configured timeout as the elapsed time, not a measured one,
            // and then moves on to the next entry.
            this.executors[attrProvider.Provider] = new OneTimeExecutor(ads).ExecuteWithDelay(
                () => this.DidLoadTimeout(attrProvider, Ads.Config.bannersCacheTimeout),
                Ads.Config.bannersCacheTimeout);
            this.LoadBannerWithAttrProvider(attrProvider);
        }

        /// <summary>
        /// Marks the provider Loading before calling Show: a synchronous callback would otherwise
        /// find no Loading state and close the banner.
        /// </summary>
        private void LoadBannerWithAttrProvider(AttributedProvider attrProvider) {
            IBanner bannerProvider = attrProvider.Provider as IBanner;

            this.ads.InitializeProvider(attrProvider);

            AdsLogger.LogFormat(Ads.Ad.Banner, "loading banner for {0}", attrProvider);
            AdsAnalytics.LogViewRequest(attrProvider, currentAnalyticsLocation);

            // banner is still loading
            bannersState[attrProvider.Provider] = BannerProviderState.Loading;

            bannerProvider.Show(attrProvider, currentAnalyticsLocation, Ads.BannerAdPosition.BottomCenter, this.currentWidth, this.currentHeight);
        }

        /// <summary>
        /// Shared end of every request. It records analytics, then frees the provider (executor
        /// entry set to null, state set to Idle) and decides the outcome. Invalidated, already
        /// answered or stopped requests close their banner. A shown banner is kept if nothing is
        /// shown yet or if it ranks above the current one. A failure advances the waterfall.
        /// </summary>
        internal void DidLoadFinish(AttributedProvider thisProvider, string analyticsLocation, bool displayed) {
            AdsLogger.LogFormat(Ads.Ad.Banner, "Received callback for {0} with {1} show status", thisProvider, displayed ? "success" : "failure");

            // get elapsed time since we triggered request
            long viewRequestElapsedTime = -1;
            // The time stays -1 when no timer was registered, and analytics receives that value as
            // is.
            if (timers.ContainsKey(thisProvider.Provider)) {
                viewRequestElapsedTime = timers[thisProvider.Provider].ElapsedMilliseconds;
            } else {
                AdsLogger.LogFormat("Could not find timer for {0}", thisProvider);
            }

            int order = this.GetWaterfallOrder(thisProvider);
            if (displayed) {
                AdsAnalytics.LogViewStart(thisProvider, analyticsLocation, viewRequestElapsedTime, order, this.bannersWaterfall.Count);
            } else {
                AdsAnalytics.LogViewError(thisProvider, analyticsLocation, viewRequestElapsedTime, order, this.bannersWaterfall.Count);
            }

            // check integrity, for some reason the dictionary may not have the provider
            // but we managed to get a callback
            if (!bannersState.ContainsKey(thisProvider.Provider)) {
                AdsLogger.LogWarningFormat(Ads.Ad.Banner, "Invalid bannersState; this should not happen: close for safety");
                this.CloseBanner(thisProvider);
                return;
            }
            // Here the state exists but no request was ever registered, so the provider is also
            // reset to Idle.
            if (!executors.ContainsKey(thisProvider.Provider)) {
                AdsLogger.LogWarningFormat(Ads.Ad.Banner, "Invalid executor; this should not happen: close for safety");
                this.CloseBanner(thisProvider);
                this.bannersState[thisProvider.Provider] = BannerProviderState.Idle;
                return;
            }

            var executor = executors[thisProvider.Provider];
            // this executor is not valid anymore, even if null
            executors[thisProvider.Provider] = null;

            // provider has been invalidated, close banner if displayed
            if (bannersState[thisProvider.Provider] != BannerProviderState.Loading) {
                // A state other than Loading means a stop or a new waterfall came after the
                // request, so the banner is closed and the stale timeout stopped.
                AdsLogger.LogWarningFormat(Ads.Ad.Banner, "Provider is invalidated: close banner");
                this.CloseBanner(thisProvider);
                this.bannersState[thisProvider.Provider] = BannerProviderState.Idle;
                executor?.Stop();
                return;
            }

            // this provider already showed/failed to show banner, we can safely mark it as available for other requests
            this.bannersState[thisProvider.Provider] = BannerProviderState.Idle;

            // executor has been finalized, but we got a callback
            if (executor == null) {
                AdsLogger.Log(Ads.Ad.Banner, "Banner executor was finalized: this banner shouldn't appear; closing");
                this.CloseBanner(thisProvider);
                return;
            }
            // were asked to close before the banner was displayed, close it
            if (!this.isAllowedLoadingBanner) {
                AdsLogger.Log(Ads.Ad.Banner, "Banner closed: should cancel this banner and not try next attributedProvider");
                this.CloseBanner(thisProvider);
                executor.Stop();
                return;
            }


            if (displayed) {
                // we really want to stop, this banner was displayed
                // despite being stopped, onload may still be triggered 
                executor.Stop();
                // a later entry's pending timeout must not close this banner and load the next one
                foreach (var pending in this.executors.Values) {
                    pending?.Stop();
                }

                // we never showed a banner: show this
                if (this.currentBannerAttrProvider == null) {
                    AdsLogger.Log(Ads.Ad.Banner, "Banner displayed with success: " + thisProvider);
                    this.currentBannerAttrProvider = thisProvider;
                    // The reloader starts only once a banner is kept, so the reload interval
                    // counts from the latest display.
                    this.SetupBannerReloader();
                    return;
                }
            
                // we already have a banner, choose which one to close, since this one was displayed
                foreach(var attrProvider in this.bannersWaterfall) {
                    // ther banner that triggered the callback has higher priority
                    if (thisProvider.Equals(attrProvider)) {
                        // Walking the list in order, whichever of the two appears first wins.
                        // Example: list [A, B, C] with B shown, and A's callback reports success;
                        // A is met first, so B is closed and A is kept with a fresh reloader.
                        AdsLogger.Log(Ads.Ad.Banner, "Already showing banner: closing old banner with less priority with " + this.currentBannerAttrProvider);
                        this.CloseCurrentBanner();
                        this.currentBannerAttrProvider = thisProvider;
                        this.SetupBannerReloader();
                        return;
                    }
                    // the current banner has higher priority
                    if (currentBannerAttrProvider.Equals(attrProvider)) {
                        AdsLogger.Log(Ads.Ad.Banner, "Already showing banner: closing new banner with less priority with " + thisProvider);
                        this.CloseBanner(thisProvider);
                        return;
                    }
                }
                // banner is shown, but is not in waterfall anymore
                AdsLogger.Log(Ads.Ad.Banner, "Shown banner is not in waterfall anymore: close it");
                this.CloseBanner(thisProvider);
            } else {
                AdsLogger.Log(Ads.Ad.Banner, "Banner failed displaying: go to next");
                // The index already points past this entry, so the next step asks the following
                // one.
                executor.Execute(TryToLoadNextBanner);
            }
        }

        /// <summary>
        /// Runs when a provider has not answered within bannersCacheTimeout. Its state stays
        /// Loading and its executor entry stays non-null, so a later callback is still handled by
        /// DidLoadFinish and may displace a lower-priority banner shown in the meantime.
        /// </summary>
        private void DidLoadTimeout(AttributedProvider attrProvider, long elapsedTime) {
            AdsLogger.Log(Ads.Ad.Banner, "Banner timeout for " + attrProvider);
            AdsAnalytics.LogTimeout(attrProvider, elapsedTime);

            // This also closes any banner currently shown before trying the next entry.
            TryToLoadNextBanner();
        }

        /// <summary>
        ///     Called by ads/.
        /// </summary>
        /// <param name="attrProvider">Attribute provider.</param>
        /// <param name="analyticsLocation">The analytics location that caused this event (placement).</param>
        internal void DidViewError(AttributedProvider attrProvider, string analyticsLocation) {
            this.DidLoadFinish(attrProvider, analyticsLocation, false);
        }

        /// <summary>
        ///     Called by ads/.
        /// </summary>
        /// <param name="attrProvider">Attribute provider.</param>
        /// <param name="analyticsLocation">The analytics location that caused this event (placement).</param>
        internal void DidViewStart(AttributedProvider attrProvider, string analyticsLocation) {
            this.DidLoadFinish(attrProvider, analyticsLocation, true);
        }

        /// <summary>
        ///     Called by ads/.
        /// </summary>
        /// <param name="attrProvider">Attribute provider.</param>
        /// <param name="analyticsLocation">The analytics location that caused this event (placement).</param>
        internal void DidViewClick(AttributedProvider attrProvider, string analyticsLocation) {
            // The order is -1 for an entry that is not in the current list.
            int order = this.GetWaterfallOrder(attrProvider);
            AdsAnalytics.LogViewClick(attrProvider, analyticsLocation, order, this.bannersWaterfall.Count);
        }

        /// <summary>
        /// Relies on the entry's equality through IndexOf and returns -1 when the entry is absent.
        /// </summary>
        private int GetWaterfallOrder(AttributedProvider attrProvider) {
            return this.bannersWaterfall.IndexOf(attrProvider);
        }
    }
}
