/*
 * Chooses and tracks video ad providers for the Ads layer across a regular and a crosspromo
 * waterfall. Caching walks each waterfall with its own cursor through GetNextVideo, regular first,
 * skipping providers the blacklist reports. Cache blacklists a provider by id while its request
 * runs. The cache success and fail callbacks lift that entry, then either stop the executor or let
 * it try the next ad. Show ignores the cursors, checks the config gates and displays the first
 * provider in the combined list that has a video ready. View callbacks log analytics with the
 * provider's position and the enabled waterfall size, and a view error or close starts a new
 * cache.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;

namespace BRIBEVEL.Modules
{
	
internal class VideoController
{
	private Ads adsInstance;
	private ProviderBlacklist blacklist;

	// Regular ads waterfall controller
	private int iteratorRegular;
	private List<AttributedProvider> waterfallRegular;

	// Crosspromo ads waterfall controller
	private int iteratorCrosspromo;
	private List<AttributedProvider> waterfallCrosspromo;

	private bool enableRegular;
	private bool enableCrosspromo;

	/// <summary>
	/// Counts only enabled lists. Example: 3 regular and 2 crosspromo providers with crosspromo
	/// disabled give 3.
	/// </summary>
	private int WaterfallSize
	{
		get
		{
			var size = 0;
			if (enableRegular) size += waterfallRegular.Count;
			if (enableCrosspromo) size += waterfallCrosspromo.Count;
			return size;
		}
	}

	internal VideoController(Ads adsInstance, bool enableRegular, bool enableCrosspromo)
	{
		this.enableRegular = enableRegular;
		this.enableCrosspromo = enableCrosspromo;
		this.iteratorRegular = 0;
		this.iteratorCrosspromo = 0;
		waterfallRegular = new List<AttributedProvider> ();
		waterfallCrosspromo = new List<AttributedProvider> ();
		blacklist = new ProviderBlacklist ();
		this.adsInstance = adsInstance;
	}

	internal void SetWaterfall(List<AttributedProvider> waterfall)
	{
		// Replaces the list without touching iteratorRegular, so the cursor keeps its old index
		// over the new list until ResetWaterfall.
		waterfallRegular = waterfall;
	}

	internal void SetCrosspromoWaterfall(List<AttributedProvider> waterfall)
	{
		waterfallCrosspromo = waterfall;
	}

	internal Ads.CacheState Cache(AttributedProvider attrProvider)
	{
		if (!attrProvider.Valid()) return Ads.CacheState.InvalidProvider;
		// The support check comes before the as cast below, so provider is not null there.
		if (!HasVideoSupport (attrProvider))return Ads.CacheState.InvalidProvider;

		var provider = attrProvider.Provider as IVideo;
		// A provider that reports a ready video gets no new request and no blacklist entry.
		if (provider.HasVideoAvailable (attrProvider)) {
			AdsLogger.LogFormat ("Provider already has cache. {0}", attrProvider);
			return Ads.CacheState.AlreadyHasCache;
		}

		AdsLogger.LogFormat (attrProvider.AdType, "Caching {0}", attrProvider);
		AdsAnalytics.LogCacheRequest (attrProvider);
		// Blacklisting by provider id makes GetNextVideo skip every placement of that provider
		// until a cache callback removes the entry.
		blacklist.Add (attrProvider.Provider.Id, Ads.Config.providerBlacklistTimeout);
		provider.CacheVideo (attrProvider);
		return Ads.CacheState.CacheInProgress;
	}

	internal bool Show(string analyticsLocation, Action<bool> completed)
	{
		if (!CanShowVideo()) {
			AdsLogger.Log (Ads.Ad.Video, "Cannot show video");
			return false;
		}

		// A fresh list is built on each call, regular first, so Show neither moves the caching
		// cursors nor consults the blacklist.
		var waterfall = new List<AttributedProvider> ();
		if (enableRegular) {
			AdsLogger.Log (Ads.Ad.Video, "Using regular providers");
			waterfall.AddRange (waterfallRegular);
		}
		if (enableCrosspromo)  {
			AdsLogger.Log (Ads.Ad.Video, "Using crosspromo providers");
			waterfall.AddRange (waterfallCrosspromo);
		}

		foreach (var attrProvider in waterfall) {
			if (!HasVideoSupport (attrProvider)) {
				AdsLogger.LogFormat ("Does not have video support {0}. Skipping", attrProvider);
				continue;
			}

			var provider = attrProvider.Provider as IVideo;
			if (provider != null && provider.HasVideoAvailable (attrProvider)) {

				AdsLogger.Log (attrProvider.AdType, "Ads: showing video with provider " + provider.Id);
				AdsAnalytics.LogViewRequest (attrProvider, analyticsLocation);
				var viewRequestTimer = new Stopwatch ();
				viewRequestTimer.Start ();
				// The timer and the completion action are stored before provider.Show, so they are
				// in place before the provider can raise any event.
				adsInstance.SetViewRequestTimer (attrProvider, viewRequestTimer);

				Ads.AddVideoAction (attrProvider, completed);
				provider.Show (attrProvider, analyticsLocation);
				return true;
			}
		}

		// Reached when no enabled provider has a video ready; completed is not stored in that
		// case.
		return false;
	}

	internal AttributedProvider GetNextVideo ()
	{
		// Crosspromo is consulted only after the regular list yields nothing. Example: with
		// regular [A, B] and B blacklisted, the first call returns A and moves the cursor to 1.
		// The next call finds only B, returns null with the cursor still at 1, and falls through
		// to crosspromo.
		var nextVideo = TryGetNextProvider (enableRegular, waterfallRegular, ref iteratorRegular);
		if (nextVideo == null) {
			nextVideo = TryGetNextProvider (enableCrosspromo, waterfallCrosspromo, ref iteratorCrosspromo);
		}
		return nextVideo;
	}

	internal void ResetWaterfall ()
	{
		iteratorRegular = 0;
		iteratorCrosspromo = 0;
	}

	internal void ClearBlacklist ()
	{
		blacklist.Clear ();
	}

	private AttributedProvider TryGetNextProvider(bool isListEnabled, List<AttributedProvider> waterfall, ref int iterator)
	{
		// A disabled or exhausted list yields null without scanning.
		if (iterator < 0 || iterator >= waterfall.Count || !isListEnabled)
			return null;

		for (int i = iterator; i < waterfall.Count; i++) {
			var attrProvider = waterfall [i];
			if (!blacklist.IsBlacklisted (attrProvider.Provider.Id, Ads.Config.providerBlacklistTimeout)) {
				// The cursor moves just past the returned entry, so blacklisted entries before it
				// are passed over for good. A tail that is entirely blacklisted leaves the cursor
				// in place, to be checked again on the next call.
				iterator = i + 1;
				return attrProvider;
			} else {
				AdsLogger.LogFormat ("Provider [{0}] is blacklisted. {1}", attrProvider.Provider.Id, attrProvider);
			}
		}

		return null;
	}

	internal void DidCacheSuccess(AttributedProvider attrProvider, long elapsedTime, OneTimeExecutor executor)
	{
		var order = GetWaterfallOrder(attrProvider);
		AdsAnalytics.LogCacheSuccess(attrProvider, elapsedTime, order, WaterfallSize);
		blacklist.Remove (attrProvider.Provider.Id, Ads.Config.providerBlacklistTimeout);

		// With no executor, success only logs analytics and clears the blacklist entry; otherwise
		// it also stops the waterfall run.
		if (executor != null) {
			AdsLogger.LogFormat (attrProvider.AdType, "Stopping waterfall.");
			executor.Stop ();
		}
	}

	internal void DidCacheFail(AttributedProvider attrProvider, long elapsedTime, OneTimeExecutor executor)
	{
		var order = GetWaterfallOrder(attrProvider);
		AdsAnalytics.LogCacheFail(attrProvider, elapsedTime, order, WaterfallSize);
		blacklist.Remove (attrProvider.Provider.Id, Ads.Config.providerBlacklistTimeout);

		if (executor != null) {
			// On failure, the next attempt is handed to the executor, which runs TryToCacheNextAd
			// for the same ad type.
			executor.Execute (delegate {
				Ads.TryToCacheNextAd (attrProvider.AdType);
			});
		}
	}

	internal void DidViewError(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
	{
		var order = GetWaterfallOrder(attrProvider);
		AdsAnalytics.LogViewError (attrProvider, analyticsLocation, viewDuration, order, WaterfallSize);
		// A failed view starts a new cache for the same ad type, and so does a close.
		Ads.CacheAd (attrProvider.AdType);
	}

	internal void DidViewStart(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
	{
		var order = GetWaterfallOrder(attrProvider);
		AdsAnalytics.LogViewStart (attrProvider, analyticsLocation, viewDuration, order, WaterfallSize);
	}

	internal void DidViewClick(AttributedProvider attrProvider, string analyticsLocation)
	{
		var order = GetWaterfallOrder(attrProvider);
		AdsAnalytics.LogViewClick (attrProvider, analyticsLocation, order, WaterfallSize);
	}

	internal void DidViewClose(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
	{
		var order = GetWaterfallOrder(attrProvider);
		AdsAnalytics.LogViewClose (attrProvider, analyticsLocation, viewDuration, order, WaterfallSize);
		Ads.CacheAd (attrProvider.AdType);
	}

	internal void DidViewReward(AttributedProvider attrProvider, string analyticsLocation)
	{
		var order = GetWaterfallOrder(attrProvider);
		AdsAnalytics.LogViewReward (attrProvider, analyticsLocation, order, WaterfallSize);
	}

	internal void DidViewNoReward(AttributedProvider attrProvider, string analyticsLocation)
	{
		var order = GetWaterfallOrder(attrProvider);
		AdsAnalytics.LogViewNoReward (attrProvider, analyticsLocation, order, WaterfallSize);
	}

	private bool HasVideoSupport(AttributedProvider attrProvider)
	{
		if (!(attrProvider.Provider is IVideo)) {
			AdsLogger.Log (attrProvider.AdType, "This provider does not support video ads");
			return false;
		}
		return true;
	}

	private bool CanShowVideo()
	{
		// The gates are checked in order, and only the first failing one is logged.
		if (!Ads.Config.enable) {
			AdsLogger.Log (Ads.Ad.Video, "Ads: Cant show video: ads disable");
			return false;
		}
		if (!Ads.Config.videosEnable) {
			AdsLogger.Log (Ads.Ad.Video, "Ads: Cant show video: videos disable");
			return false;
		}
		if (!Ads.Config.videosAllowFirstSession && adsInstance.firstSession) {
			AdsLogger.Log (Ads.Ad.Video, "Ads: Cant show video: ads disable for the first session");
			return false;
		}
			
		// A limit of 0 or less turns the per-session cap off. Example: with a limit of 3, a fourth
		// video is blocked once 3 have been shown.
		if (Ads.Config.videosMaxImpressionsPerSession > 0 && adsInstance.numVideoShownInSession >= Ads.Config.videosMaxImpressionsPerSession) {
			AdsLogger.Log (Ads.Ad.Video, "Ads: Cant show video: maximum impressions per session limit reached: " + adsInstance.numVideoShownInSession);
			return false;
		}
		if (!Ads.Config.videosShowForPayingUser && Ads.PayingUser) {
			AdsLogger.Log (Ads.Ad.Video, "Ads: Cant show video for paying user");
			return false;
		}
	
		return true;
	}

	private int GetWaterfallOrder(AttributedProvider attrProvider)
	{
		// The index is counted within its own list, so the second crosspromo entry reports 1, just
		// like the second regular one. A provider in neither list gives -1.
		var order = waterfallRegular.IndexOf (attrProvider);
		if (order == -1) {
			order = waterfallCrosspromo.IndexOf (attrProvider);
		}
		return order;
	}
}

}
