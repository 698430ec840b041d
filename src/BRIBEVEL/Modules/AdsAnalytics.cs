/*
 * Turns ad lifecycle events into analytics events with a flat parameter dictionary and passes them
 * to one shared IAnalyticsLogger. Most Log* methods read the ad type from the AttributedProvider,
 * build the parameters specific to the event (durations, waterfall position and size, configured
 * timeout) and call LogEvent. LogEvent then appends the shared provider, placement, location, ad
 * type and country fields and turns the enum into a hyphenated event name. Provider and ad type
 * become short codes through switches that throw on any value they don't list, so an unknown
 * provider id or ad type ends the logging call with an exception.
 */
using System;
using System.Collections.Generic;
using BRIBEVEL.Modules.AnalyticsModule;

namespace BRIBEVEL.Modules
{
	public class AdsAnalytics
	{
		const string REQUEST_DURATION_KEY = "requestDuration";
		const string VIEW_DURATION_KEY = "viewDuration";
		const string WATERFALL_POSITION_KEY = "waterfallPosition";
		const string WATERFALL_SIZE_KEY = "waterfallSize";
		const string PROVIDER_KEY = "provider";
		const string PROVIDER_PLACEMENT_KEY = "provider_placement";
		const string IN_GAME_LOCATION_KEY = "in_game_location";
		const string TYPE_KEY = "type";
		const string COUNTRY_KEY = "country";
		const string CONFIGURED_TIMEOUT_KEY = "configuredTimeout";

		/// <summary>
		/// One instance, created with the class's static state, receives every event that LogEvent
		/// emits.
		/// </summary>
		private static readonly IAnalyticsLogger logger = new ConsoleAnalyticsLogger();

		/// <summary>
		/// Internal event kinds; EventCode maps each one to the string name sent to the logger.
		/// </summary>
		enum AdEvent
		{
			CacheRequest,
			CacheSuccess,
			CacheFail,
			Timeout,
			ViewOpportunity,
			ViewRequest,
			ViewError,
			ViewStart,
			ViewClick,
			ViewClose,
			ViewReward,
			ViewNoReward
		}

		/// <summary>
		/// attrProvider must be non-null because its ProviderInfo is read directly; with no custom
		/// parameters, LogEvent adds only the shared fields.
		/// </summary>
		internal static void LogCacheRequest(AttributedProvider attrProvider)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			LogEvent(AdEvent.CacheRequest, adType, attrProvider, null, null);
		}

		/// <summary>
		/// The three values are stored as boxed long/int, and LogEvent adds the shared fields to
		/// this same dictionary.
		/// </summary>
		internal static void LogCacheSuccess(AttributedProvider attrProvider, long requestDuration, int waterfallPosition, int waterfallSize)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			Dictionary<string, object> customParams = new Dictionary<string, object>
			{
				{ REQUEST_DURATION_KEY, requestDuration },
				{ WATERFALL_POSITION_KEY, waterfallPosition },
				{ WATERFALL_SIZE_KEY, waterfallSize }
			};
			LogEvent(AdEvent.CacheSuccess, adType, attrProvider, null, customParams);
		}

		internal static void LogCacheFail(AttributedProvider attrProvider, long requestDuration, int waterfallPosition, int waterfallSize)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			Dictionary<string, object> customParams = new Dictionary<string, object>
			{
				{ REQUEST_DURATION_KEY, requestDuration },
				{ WATERFALL_POSITION_KEY, waterfallPosition },
				{ WATERFALL_SIZE_KEY, waterfallSize }
			};
			LogEvent(AdEvent.CacheFail, adType, attrProvider, null, customParams);
		}

		/// <summary>
		/// A null provider logs nothing. An invalid one (null Provider or info, or empty placement)
		/// gets a warning and no event, so it never reaches LogEvent's provider lookups.
		/// </summary>
		internal static void LogTimeout(AttributedProvider attrProvider, long configuredTimeout)
		{
			if (attrProvider != null)
			{
				if (!attrProvider.Valid())
				{
					AdsLogger.LogWarningFormat("AttributedProvider is not valid");
					return;
				}
				Ads.Ad adType = attrProvider.ProviderInfo.AdType;
				Dictionary<string, object> customParams = new Dictionary<string, object>();
				customParams.Add(CONFIGURED_TIMEOUT_KEY, configuredTimeout);
				LogEvent(AdEvent.Timeout, adType, attrProvider, null, customParams);
			}
		}

		/// <summary>
		/// This is the only event without a provider, so LogEvent adds no provider or placement
		/// fields; a null or empty location is left out.
		/// </summary>
		internal static void LogViewOpportunity(Ads.Ad adType, string analyticsLocation)
		{
			LogEvent(AdEvent.ViewOpportunity, adType, null, analyticsLocation, null);
		}

		internal static void LogViewRequest(AttributedProvider attrProvider, string analyticsLocation)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			LogEvent(AdEvent.ViewRequest, adType, attrProvider, analyticsLocation, null);
		}

		/// <summary>
		/// Requires a non-null attrProvider; the location is passed through so LogEvent can add it
		/// when non-empty.
		/// </summary>
		internal static void LogViewError(AttributedProvider attrProvider, string analyticsLocation, long viewDuration, int waterfallPosition, int waterfallSize)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			Dictionary<string, object> customParams = new Dictionary<string, object>
			{
				{ REQUEST_DURATION_KEY, viewDuration },
				{ WATERFALL_POSITION_KEY, waterfallPosition },
				{ WATERFALL_SIZE_KEY, waterfallSize }
			};
			LogEvent(AdEvent.ViewError, adType, attrProvider, analyticsLocation, customParams);
		}

		internal static void LogViewStart(AttributedProvider attrProvider, string analyticsLocation, long viewDuration, int waterfallPosition, int waterfallSize)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			Dictionary<string, object> customParams = new Dictionary<string, object>
			{
				{ REQUEST_DURATION_KEY, viewDuration },
				{ WATERFALL_POSITION_KEY, waterfallPosition },
				{ WATERFALL_SIZE_KEY, waterfallSize }
			};
			LogEvent(AdEvent.ViewStart, adType, attrProvider, analyticsLocation, customParams);
		}

		/// <summary>
		/// Click, reward and no-reward events carry no duration, only the waterfall position and
		/// size.
		/// </summary>
		internal static void LogViewClick(AttributedProvider attrProvider, string analyticsLocation, int waterfallPosition, int waterfallSize)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			var customParams = new Dictionary<string, object>
			{
				{ WATERFALL_POSITION_KEY, waterfallPosition },
				{ WATERFALL_SIZE_KEY, waterfallSize }
			};
			LogEvent(AdEvent.ViewClick, adType, attrProvider, analyticsLocation, customParams);
		}

		internal static void LogViewClose(AttributedProvider attrProvider, string analyticsLocation, long viewDuration, int waterfallPosition, int waterfallSize)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			Dictionary<string, object> customParams = new Dictionary<string, object>
			{
				{ VIEW_DURATION_KEY, viewDuration },
				{ WATERFALL_POSITION_KEY, waterfallPosition },
				{ WATERFALL_SIZE_KEY, waterfallSize }
			};
			LogEvent(AdEvent.ViewClose, adType, attrProvider, analyticsLocation, customParams);
		}

		internal static void LogViewReward(AttributedProvider attrProvider, string analyticsLocation, int waterfallPosition, int waterfallSize)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			var customParams = new Dictionary<string, object>
			{
				{ WATERFALL_POSITION_KEY, waterfallPosition },
				{ WATERFALL_SIZE_KEY, waterfallSize }
			};
			LogEvent(AdEvent.ViewReward, adType, attrProvider, analyticsLocation, customParams);
		}

		internal static void LogViewNoReward(AttributedProvider attrProvider, string analyticsLocation, int waterfallPosition, int waterfallSize)
		{
			Ads.Ad adType = attrProvider.ProviderInfo.AdType;
			var customParams = new Dictionary<string, object>
			{
				{ WATERFALL_POSITION_KEY, waterfallPosition },
				{ WATERFALL_SIZE_KEY, waterfallSize }
			};
			LogEvent(AdEvent.ViewNoReward, adType, attrProvider, analyticsLocation, customParams);
		}

		/// <summary>
		/// Fills the caller's dictionary in place using Dictionary.Add, which throws
		/// ArgumentException on a key already present, so callers must not pre-fill the provider,
		/// placement, location, type or country keys; a null dictionary is replaced with a new one.
		/// </summary>
		private static void LogEvent(AdEvent adEvent, Ads.Ad adType, AttributedProvider attrProvider, string analyticsLocation, Dictionary<string, object> customParams)
		{
			if (customParams == null)
			{
				customParams = new Dictionary<string, object>();
			}
			if (attrProvider != null)
			{
				// Example: Provider.Id "AppLovin" lower-cases to "applovin" and is logged as "al";
				// an id that ProviderCode does not list throws before any event is sent.
				customParams.Add(PROVIDER_KEY, ProviderCode(attrProvider.Provider.Id));
				customParams.Add(PROVIDER_PLACEMENT_KEY, attrProvider.Placement);
			}
			// A null or empty location is left out instead of being logged as an empty string.
			if (!string.IsNullOrEmpty(analyticsLocation))
			{
				customParams.Add(IN_GAME_LOCATION_KEY, analyticsLocation);
			}
			customParams.Add(TYPE_KEY, AdTypeCode(adType));
			// Country is read from the static Region.Id at the moment of logging.
			customParams.Add(COUNTRY_KEY, Region.Id);
			// Example: ViewNoReward is sent as "view-no-reward".
			logger.LogEvent(EventCode(adEvent), customParams);
		}

		private static string EventCode(AdEvent adEvent)
		{
			switch (adEvent)
			{
				case AdEvent.CacheRequest:
					return "cache-request";
				case AdEvent.CacheSuccess:
					return "cache-success";
				case AdEvent.CacheFail:
					return "cache-fail";
				case AdEvent.Timeout:
					return "timeout";
				case AdEvent.ViewOpportunity:
					return "view-opportunity";
				case AdEvent.ViewRequest:
					return "view-request";
				case AdEvent.ViewError:
					return "view-error";
				case AdEvent.ViewStart:
					return "view-start";
				case AdEvent.ViewClick:
					return "view-click";
				case AdEvent.ViewClose:
					return "view-close";
				case AdEvent.ViewReward:
					return "view-reward";
				case AdEvent.ViewNoReward:
					return "view-no-reward";
			}
			// Reached only for AdEvent values not listed above, such as an int cast outside the
			// enum.
			return "u";
		}

		/// <summary>
		/// Matching ignores case because of ToLower. A null id throws NullReferenceException, and
		/// an unlisted id throws Exception, which propagates out of the calling Log* method.
		/// </summary>
		private static string ProviderCode(string provider)
		{
			switch (provider.ToLower())
			{
				case "ironsource":
					return "ss";
				case "chartboost":
					return "cb";
				case "admob":
					return "am";
				case "adcolony":
					return "ac";
				case "applovin":
					return "al";
				case "vungle":
					return "vu";
				case "unityads":
					return "un";
				case "inmobi":
					return "im";
				case "facebook":
					return "fb";
				case "mopub":
					return "mp";
				case "xp":
					return "xp";
				case "adspot":
					return "tfgadnet";
				case "test":
					return "test";
			}
			throw new Exception("Provider not found");
		}

		/// <summary>
		/// Crosspromo variants share the code of their base format, so the type field alone cannot
		/// tell them apart; any other Ads.Ad value throws.
		/// </summary>
		private static string AdTypeCode(Ads.Ad adType)
		{
			switch (adType)
			{
				case Ads.Ad.Banner:
					return "banner";
				case Ads.Ad.Interstitial:
				case Ads.Ad.InterstitialCrosspromo:
					return "interstitial";
				case Ads.Ad.Video:
				case Ads.Ad.VideoCrosspromo:
					return "rewardedVideo";
			}
			throw new Exception("Ad type not found");
		}
	}
}
