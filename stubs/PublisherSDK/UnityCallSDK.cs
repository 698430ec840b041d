// Stand-in for the publisher's SDK bridge UnityCallSDK (the channel SDK is not rebuilt): isPause starts true (the
// game takes input only while it is true); rewarded videos report watched on the next frame; a purchase (Cloth)
// answers unpaid unless a test set StandInPaid; progress calls write to the log.
using System;
using UnityEngine;

public class UnityCallSDK
{
    public static string missionName;

    /// <summary>For tests only: Cloth purchases succeed while true.</summary>
    public static bool StandInPaid;

    public bool isPause = true;

    public void Resurgence(Action onWatched)
    {
        Debug.Log("[UnityCallSDK] Resurgence video watched");
        Runner.Post(onWatched);
    }

    public void Diamon_Free(Action onWatched)
    {
        Debug.Log("[UnityCallSDK] Diamon_Free video watched");
        Runner.Post(onWatched);
    }

    public void Cloth(Action onPaid)
    {
        Debug.Log("[UnityCallSDK] Cloth purchase " + (StandInPaid ? "paid" : "unpaid"));
        if (StandInPaid) Runner.Post(onPaid);
    }

    public static void U3dCallSDK(string code)
    {
        Debug.Log("[UnityCallSDK] U3dCallSDK " + code);
    }

    public static void U3dCallSDKGameProgress(string eventName, string value = null)
    {
        Debug.Log("[UnityCallSDK] U3dCallSDKGameProgress " + eventName + (value == null ? "" : " " + value));
    }
}
