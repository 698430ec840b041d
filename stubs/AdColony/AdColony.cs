// Stand-in for the AdColony SDK (namespace AdColony; the ad network is not rebuilt): an interstitial/video loads one
// frame after it is requested (or fails when StandIns.AdNetworks.NoFill has "AdColony"); a shown ad reports
// open, then reward and close a frame later, through the SDK's static events.
using System;
using System.Collections.Generic;
using StandIns;
using UnityEngine;

namespace AdColony
{
    public enum AdOrientationType { AdColonyOrientationAll }

    public class AppOptions
    {
        public AdOrientationType AdOrientation;
        public bool DisableLogging;
    }

    public class AdOptions { }

    public class InterstitialAd
    {
        public string ZoneId { get; private set; }
        /// <summary>A shown ad is used up.</summary>
        public bool Expired { get; internal set; }

        internal InterstitialAd(string zoneId) { ZoneId = zoneId; }
    }

    public static class Ads
    {
        public static event Action<InterstitialAd> OnRequestInterstitial;
        public static event Action<string> OnRequestInterstitialFailedWithZone;
        public static event Action<InterstitialAd> OnOpened;
        public static event Action<InterstitialAd> OnClosed;
        public static event Action<InterstitialAd> OnClicked;
        public static event Action<string, bool, string, int> OnRewardGranted;

        private static readonly HashSet<string> zones = new HashSet<string>();

        static Ads()
        {
            AdNetworks.OnReset(() =>
            {
                OnRequestInterstitial = null; OnRequestInterstitialFailedWithZone = null; OnOpened = null;
                OnClosed = null; OnClicked = null; OnRewardGranted = null; zones.Clear();
            });
        }

        public static void Configure(string appId, AppOptions options, params string[] zoneIds)
        {
            zones.Clear();
            zones.UnionWith(zoneIds);
            Debug.Log("[AdColony] configured " + appId + " zones: " + string.Join(",", zoneIds));
        }

        public static void RequestInterstitialAd(string zoneId, AdOptions options)
        {
            Runner.Post(() =>
            {
                if (zones.Contains(zoneId) && AdNetworks.Fills("AdColony")) OnRequestInterstitial?.Invoke(new InterstitialAd(zoneId));
                else OnRequestInterstitialFailedWithZone?.Invoke(zoneId);
            });
        }

        public static void ShowAd(InterstitialAd ad)
        {
            if (ad.Expired) { Debug.Log("[AdColony] ad expired: " + ad.ZoneId); return; }
            ad.Expired = true;
            Runner.Post(() =>
            {
                OnOpened?.Invoke(ad);
                Runner.Post(() =>
                {
                    // This stub raises a fixed reward for every shown ad: success true, name
                    // "reward", amount 1. The AdColony SDK takes the reward from the zone's
                    // settings and grants one only in rewarded zones.
                    OnRewardGranted?.Invoke(ad.ZoneId, true, "reward", 1);
                    OnClosed?.Invoke(ad);
                });
            });
        }
    }
}
