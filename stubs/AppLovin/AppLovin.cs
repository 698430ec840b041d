// Stand-in for AppLovin's native bridge (the ad network is not rebuilt): an interstitial or rewarded video loads one
// frame after it is asked (or fails when StandIns.AdNetworks.NoFill has "AppLovin"); a shown ad reports displayed,
// then (reward and) hidden a frame later. Events go, as the native side sends them, as the string message
// "onAppLovinEventReceived" to the GameObject named "AppLovinCallbackReceiver".
using StandIns;
using UnityEngine;

public static class AppLovin
{
    private const string Listener = "AppLovinCallbackReceiver";
    private static bool interstitialReady, rewardedReady;

    static AppLovin() { AdNetworks.OnReset(() => interstitialReady = rewardedReady = false); }

    public static void SetSdkKey(string key) { Debug.Log("[AppLovin] sdk key " + key); }

    public static bool HasInterstitial() { return interstitialReady; }
    public static bool HasRewarded() { return rewardedReady; }

    public static void CacheInterstitial()
    {
        Runner.Post(() => { interstitialReady = AdNetworks.Fills("AppLovin"); Send(interstitialReady ? "LOADEDINTER" : "LOADINTERFAILED"); });
    }

    public static void CacheRewarded()
    {
        Runner.Post(() => { rewardedReady = AdNetworks.Fills("AppLovin"); Send(rewardedReady ? "LOADEDREWARDED" : "LOADREWARDEDFAILED"); });
    }

    public static void ShowInterstitial(string placement)
    {
        if (!interstitialReady) { Debug.Log("[AppLovin] no interstitial loaded for " + placement); return; }
        interstitialReady = false;
        Runner.Post(() => { Send("DISPLAYEDINTER"); Runner.Post(() => Send("HIDDENINTER")); });
    }

    public static void ShowRewarded(string placement)
    {
        if (!rewardedReady) { Debug.Log("[AppLovin] no rewarded video loaded for " + placement); return; }
        rewardedReady = false;
        Runner.Post(() =>
        {
            Send("DISPLAYEDREWARDED");
            Send("VIDEOBEGAN");
            Runner.Post(() => { Send("VIDEOSTOPPED"); Send("REWARDAPPROVED"); Send("HIDDENREWARDED"); });
        });
    }

    private static void Send(string ev)
    {
        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (behaviour.gameObject.name == Listener) { behaviour.gameObject.SendMessage("onAppLovinEventReceived", ev); return; }
        }
    }
}
