/*
 * Serializable settings for the ad system: global switches, per-format limits and timeouts for
 * banners, interstitials, one-time crosspromo and videos, and the waterfall provider lists. Header
 * attributes group the fields in Unity's Inspector. The constructor makes every collection field
 * non-null, so code that reads a config built with new needs no null checks on them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BRIBEVEL.Modules
{
	[System.Serializable]
	public class AdsConfig
	{
		public bool enable = true;
		public int providerBlacklistTimeout = 600;

		[Header("Banner")]
		public bool bannersEnable = true;

		public bool bannersShowForPayingUser;

		public bool bannersAllowFirstSession;

		public long bannersCacheTimeout = 5L;

		public long bannersReloadWait = 30L;

		[Header("Interstitials")]
		public bool intersitialsEnable = true;

		public bool intersitialsShowForPayingUser;

		public bool intersitialsAllowFirstSession = true;

		public int interstitialsMinIntervalSec = 2;

		public int interstitialsMaxImpressionsPerSession = 5;

		public long interstitialsCacheTimeout = 3L;

		[Header("One Time Crosspromo")]
		public bool crossPromoOpeningOneTimeAdEnable;

		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		public string crossPromoOpeningOneTimeAdCurrentCampaign = string.Empty;

		[Header("Video")]
		public bool videosEnable = true;

		public bool videosShowForPayingUser;

		public bool videosAllowFirstSession = true;

		public long videosCacheTimeout = 5L;

		public int videosMaxImpressionsPerSession;

		[Header("Waterfall")]
		public ProviderPriorities providers;

		public ProviderPriorities crosspromoProviders;

		/// <summary>
		/// Nested string-to-string maps, starting empty.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> providersSetup;

		public NetworkProviders networks;

		public NetworkProviders crossPromoNetworks;

		public AdsConfig()
		{
			crosspromoProviders = new ProviderPriorities();
			providers = new ProviderPriorities();
			providersSetup = new Dictionary<string, Dictionary<string, string>>();
			networks = new NetworkProviders();
			crossPromoNetworks = new NetworkProviders();
		}
	}
}
