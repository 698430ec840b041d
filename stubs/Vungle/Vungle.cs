// Stand-in for the Vungle SDK's Unity class (the ad network is not rebuilt): a placement loads one frame after
// loadAd (adPlayableEvent true, or false when StandIns.AdNetworks.NoFill has "Vungle"); a played ad reports
// start, then finish (completed view) a frame later. Uses the project's own AdFinishedEventArgs.
using System;
using System.Collections.Generic;
using StandIns;
using UnityEngine;

public static class Vungle
{
    public enum Consent { Undefined, Accepted, Denied }

    public static event Action<string> onLogEvent;
    public static event Action<string> onAdStartedEvent;
    public static event Action<string, bool> adPlayableEvent;
    public static event Action<string, AdFinishedEventArgs> onAdFinishedEvent;

    private static readonly HashSet<string> loaded = new HashSet<string>();
    private static bool logEnabled;

    static Vungle()
    {
        AdNetworks.OnReset(() => { onLogEvent = null; onAdStartedEvent = null; adPlayableEvent = null; onAdFinishedEvent = null; loaded.Clear(); });
    }

    public static void setLogEnable(bool enable) { logEnabled = enable; }

    public static void updateConsentStatus(Consent consent, string version)
    {
        Log("consent " + consent + " (" + version + ")");
    }

    public static void init(string appId) { Log("init " + appId); }

    public static void loadAd(string placementId)
    {
        Runner.Post(() =>
        {
            bool fill = AdNetworks.Fills("Vungle");
            if (fill) loaded.Add(placementId);
            adPlayableEvent?.Invoke(placementId, fill);
        });
    }

    public static bool isAdvertAvailable(string placementId) { return loaded.Contains(placementId); }

    public static void playAd(string placementId)
    {
        if (!loaded.Remove(placementId)) { onLogEvent?.Invoke("no ad loaded for " + placementId); return; }
        Runner.Post(() =>
        {
            onAdStartedEvent?.Invoke(placementId);
            Runner.Post(() => onAdFinishedEvent?.Invoke(placementId, new AdFinishedEventArgs { IsCompletedView = true }));
        });
    }

    private static void Log(string message)
    {
        if (logEnabled) Debug.Log("[Vungle] " + message);
    }
}
