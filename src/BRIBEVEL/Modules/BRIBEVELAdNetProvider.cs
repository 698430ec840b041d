/*
 * Connects the shared ad layer to a native ad network for video and interstitial placements, both
 * regular and crosspromo. Register creates one instance after the first scene loads and hands it
 * to Ads. Initialize reads four placement lists and subscribes start, ready and finish listeners
 * for each placement on the message receiver. Show records the placement's analytics location and
 * asks the receiver to display it. The native callbacks then look that location up and forward
 * start, reward, close and error events to Ads. Every event is credited to _lastAttrProvider, the
 * provider most recently passed to a Show or cache call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BRIBEVEL.Modules;
using System.Linq;

[assembly: OptionalDependency("BRIBEVELAdNet.BRIBEVELAdNetProvider", "BRIBEVELAdNetProvider")]

namespace BRIBEVEL.Modules
{

/// <summary>
/// Regular and crosspromo placements share the same event handlers; events report the ad type of
/// the attributed provider they are credited to.
/// </summary>
public class BRIBEVELAdNetProvider : IVideo, IInterstitial, IVideoCrosspromo, IInterstitialCrosspromo
{
	private static BRIBEVELAdNetProvider thisInstance;
	/// <summary>
	/// Static, so a single handler serves every instance. SetCacheEventHandler replaces it, and
	/// only the interstitial ready listeners invoke it.
	/// </summary>
	protected internal static Action cacheEventHandler;

	/// <summary>
	/// Both maps go from placement to analytics location. Each is written only by the matching Show
	/// and read by the listeners, so a placement keeps its last location until it is shown again.
	/// </summary>
	private Dictionary<string, string> interstitialAnalyticsLocations = new Dictionary<string, string> ();
	private Dictionary<string, string> videoAnalyticsLocations = new Dictionary<string, string> ();
	/// <summary>
	/// Set by every Show and cache call and read by all listeners and the error handler. Events are
	/// reported against this provider whichever placement raised them, so a second Show before the
	/// first finishes moves the credit.
	/// </summary>
	AttributedProvider _lastAttrProvider;

	private string[] interstitialPlacements;
	private string[] videoPlacements;
	private string[] crosspromoInterstitialPlacements;
	private string[] crosspromoVideoPlacements;

	public string Id { get { return "adspot"; } }
	public bool Initialized { get; set; }

	/// <summary>
	/// Unity calls this after the first scene has loaded, and it is not called from anywhere else
	/// in this class.
	/// </summary>
	[RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.AfterSceneLoad)]
	public static void Register ()
	{
		thisInstance = new BRIBEVELAdNetProvider ();
		Ads.RegisterProvider (thisInstance);
	}

	void IProvider.Initialize (Dictionary<string, List<string>> allPlacements)
	{
		AdNetLog(string.Format ("BRIBEVELAdNet.Initialize: {0} game id: {1}", this, BRIBEVEL.Modules.AdsModule.BRIBEVELAdNetData.Config.GameId));
		// All four keys must be present. A missing key makes the dictionary indexer throw before
		// any listener is registered or Initialized is set.
		interstitialPlacements = allPlacements ["regular_interstitials"].ToArray ();
		videoPlacements = allPlacements ["regular_videos"].ToArray ();
		crosspromoInterstitialPlacements = allPlacements ["crosspromo_interstitials"].ToArray ();
		crosspromoVideoPlacements = allPlacements ["crosspromo_videos"].ToArray ();

		// Listeners are added on every call, and each closure captures its own placement string
		// for the location lookups.
		foreach (var placement in interstitialPlacements) RegisterInterstitialEventHandlers (placement);
		foreach (var placement in videoPlacements) RegisterVideoEventHandlers (placement);
		foreach (var placement in crosspromoInterstitialPlacements) RegisterInterstitialEventHandlers (placement);
		foreach (var placement in crosspromoVideoPlacements) RegisterVideoEventHandlers (placement);

		// Removing before adding keeps a single subscription if Initialize runs more than once.
		BRIBEVELAdNetMessageReceiver.OnErrorEvent -= OnErrorEvent;
		BRIBEVELAdNetMessageReceiver.OnErrorEvent += OnErrorEvent;

		Initialized = true;
	}

	private void OnErrorEvent(BRIBEVELAdNetMessageReceiver.BRIBEVELAdNetErrorCode code, string message)
	{
		// An error that arrives before any Show or cache call has no provider to credit, so it is
		// dropped.
		if (_lastAttrProvider == null)
			return;

		AdNetLog ("OnErrorEvent message: " + message + " placement: " + _lastAttrProvider.Placement);
		// Only show failures are forwarded to Ads; other codes are only logged.
		if (code == BRIBEVELAdNetMessageReceiver.BRIBEVELAdNetErrorCode.ShowError) {
			// A placement listed as both kinds is treated as an interstitial, because that check
			// wins. A placement in neither list reports nothing.
			bool isInterstitial = interstitialPlacements.Contains (_lastAttrProvider.Placement)
				|| crosspromoInterstitialPlacements.Contains (_lastAttrProvider.Placement);
			bool isVideo = videoPlacements.Contains (_lastAttrProvider.Placement)
				|| crosspromoVideoPlacements.Contains (_lastAttrProvider.Placement);

			// A placement cached but never shown has no location yet (the maps are filled only by
			// Show), so it is reported with an empty one.
			if (isInterstitial)
				Ads.DidViewError (_lastAttrProvider.AdType, _lastAttrProvider, GetInterstitialAnalyticsLocation (_lastAttrProvider.Placement));
			else if (isVideo)
				Ads.DidViewError (_lastAttrProvider.AdType, _lastAttrProvider, GetVideoAnalyticsLocation (_lastAttrProvider.Placement));
		}
	}

	void IVideo.Show (AttributedProvider attrProvider, string analyticsLocation)
	{
		var placement = attrProvider.Placement;
		// Recorded before the native call so the error handler can credit this provider if the
		// show fails.
		_lastAttrProvider = attrProvider;
		// The native side raises the start and finish events for this placement.
		videoAnalyticsLocations [placement] = analyticsLocation;
		BRIBEVELAdNetMessageReceiver.Show (placement);
	}

	bool IVideo.HasVideoAvailable (AttributedProvider attrProvider)
	{
		// Always reports a video as ready. The video controller therefore treats a cache request
		// as already satisfied, and Show picks this provider whenever the waterfall reaches it.
		return true;
	}

	void IVideo.CacheVideo (AttributedProvider attrProvider)
	{
		// No native request is made here; the call only moves event credit to this provider.
		_lastAttrProvider = attrProvider;
		AdNetLog ("This provider automatically caches video ads");
	}

	void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation)
	{
		var placement = attrProvider.Placement;
		_lastAttrProvider = attrProvider;
		// Stored before the native Show so the start and finish listeners can find the location.
		interstitialAnalyticsLocations [placement] = analyticsLocation;
		BRIBEVELAdNetMessageReceiver.Show (placement);
	}

	bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider)
	{
		return true;
	}

	void IInterstitial.CacheInterstitial(AttributedProvider attrProvider)
	{
		_lastAttrProvider = attrProvider;
		AdNetLog ("This provider automatically caches interstitial ads");
	}

	void ICrosspromo.SetCacheEventHandler (Action handler)
	{
		// Replaces any earlier handler. A null handler silences the ready notification, because
		// the listener checks for null.
		cacheEventHandler = handler;
	}

	private void RegisterInterstitialEventHandlers (string placement)
	{
		// The finish state is only logged, so every finish counts as a close.
		BRIBEVELAdNetMessageReceiver.AddOnFinishEventListener (placement, (int state) =>
		{
			string analyticsLocation = GetInterstitialAnalyticsLocation (placement);
			AdNetLog (string.Format ("OnFinishEvent: {0}, placement: {1}, state: {2}", this, placement, state));
			Ads.DidViewClose (_lastAttrProvider.AdType, _lastAttrProvider, analyticsLocation);
		});

		BRIBEVELAdNetMessageReceiver.AddOnReadyListener (placement, () =>
		{
			AdNetLog (string.Format ("OnReady: {0}, placement: {1}", this, placement));
			// Only interstitial placements notify the cache handler; video ready events are only
			// logged.
			if (cacheEventHandler != null) cacheEventHandler ();
		});

		BRIBEVELAdNetMessageReceiver.AddOnStartEvent (placement, () =>
		{
			string analyticsLocation = GetInterstitialAnalyticsLocation (placement);
			AdNetLog (string.Format ("OnStart: {0}, placement: {1}", this, placement));
			Ads.DidViewStart (_lastAttrProvider.AdType, _lastAttrProvider, analyticsLocation);
		});
	}

	private void RegisterVideoEventHandlers (string placement)
	{
		BRIBEVELAdNetMessageReceiver.AddOnFinishEventListener (placement, (int state) =>
		{
			string analyticsLocation = GetVideoAnalyticsLocation (placement);
			// Reward is reported before close on every finish, whatever the state value is.
			Ads.DidViewReward(_lastAttrProvider.AdType, _lastAttrProvider, analyticsLocation);
			AdNetLog (string.Format ("OnFinishEvent: {0}, placement: {1}, state: {2}", this, placement, state));
			Ads.DidViewClose (_lastAttrProvider.AdType, _lastAttrProvider, analyticsLocation);
		});

		BRIBEVELAdNetMessageReceiver.AddOnReadyListener (placement, () =>
		{
			AdNetLog (string.Format ("OnReady: {0}, placement: {1}", this, placement));
		});

		BRIBEVELAdNetMessageReceiver.AddOnStartEvent (placement, () =>
		{
			string analyticsLocation = GetVideoAnalyticsLocation (placement);
			AdNetLog (string.Format ("OnStart: {0}, placement: {1}", this, placement));
			Ads.DidViewStart (_lastAttrProvider.AdType, _lastAttrProvider, analyticsLocation);
		});
	}

	private static void AdNetLog (object message)
	{
		// Every message gets the network prefix before it goes to AdsLogger.
		AdsLogger.Log ("[BRIBEVELAdNet] " + message);
	}

	private string GetVideoAnalyticsLocation (string placement)
	{
		if (videoAnalyticsLocations.ContainsKey (placement))
			return videoAnalyticsLocations [placement];

		AdsLogger.LogFormat ("Could not find video analytics location for {0}", placement);
		// Reached for a placement never shown as a video; callers get an empty location after the
		// log line.
		return string.Empty;
	}

	private string GetInterstitialAnalyticsLocation (string placement)
	{
		if (interstitialAnalyticsLocations.ContainsKey (placement))
			return interstitialAnalyticsLocations [placement];

		AdsLogger.LogFormat ("Could not find interstitial analytics location for {0}", placement);
		// Reached for a placement never shown as an interstitial, so events from a cache-only
		// placement carry an empty location.
		return string.Empty;
	}
}

}
