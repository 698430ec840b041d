// Stand-in for the native bridge of the company's own ad network, BRIBEVELAdNet (not rebuilt): keeps per-placement
// listeners; a placement loads one frame after its ready listener is added and again after each show (no load
// while StandIns.AdNetworks.NoFill has "BRIBEVELAdNet"). Show(placement) raises start, then finish a frame later,
// or a ShowError when nothing is loaded.
using System;
using System.Collections.Generic;
using StandIns;
using UnityEngine;

public static class BRIBEVELAdNetMessageReceiver
{
    public enum BRIBEVELAdNetErrorCode { ShowError }

    public static event Action<BRIBEVELAdNetErrorCode, string> OnErrorEvent;

    private static readonly Dictionary<string, List<Action<int>>> finishListeners = new Dictionary<string, List<Action<int>>>();
    private static readonly Dictionary<string, List<Action>> readyListeners = new Dictionary<string, List<Action>>();
    private static readonly Dictionary<string, List<Action>> startListeners = new Dictionary<string, List<Action>>();
    private static readonly HashSet<string> ready = new HashSet<string>();

    static BRIBEVELAdNetMessageReceiver()
    {
        AdNetworks.OnReset(() => { OnErrorEvent = null; finishListeners.Clear(); readyListeners.Clear(); startListeners.Clear(); ready.Clear(); });
    }

    public static void AddOnFinishEventListener(string placement, Action<int> listener) { Add(finishListeners, placement, listener); }
    public static void AddOnStartEvent(string placement, Action listener) { Add(startListeners, placement, listener); }

    public static void AddOnReadyListener(string placement, Action listener)
    {
        Add(readyListeners, placement, listener);
        Load(placement);
    }

    public static void Show(string placement)
    {
        Runner.Post(() =>
        {
            if (!ready.Remove(placement))
            {
                OnErrorEvent?.Invoke(BRIBEVELAdNetErrorCode.ShowError, "no ad loaded for " + placement);
                Load(placement);
                return;
            }
            Raise("start", startListeners, placement, l => l());
            Runner.Post(() =>
            {
                Raise("finish", finishListeners, placement, l => l(1));
                Load(placement);
            });
        });
    }

    private static void Load(string placement)
    {
        Runner.Post(() =>
        {
            if (!AdNetworks.Fills("BRIBEVELAdNet") || !ready.Add(placement)) return;
            Raise("ready", readyListeners, placement, l => l());
        });
    }

    private static void Add<T>(Dictionary<string, List<T>> map, string placement, T listener)
    {
        if (!map.TryGetValue(placement, out var list)) map[placement] = list = new List<T>();
        list.Add(listener);
    }

    private static void Raise<T>(string what, Dictionary<string, List<T>> map, string placement, Action<T> call)
    {
        Debug.Log("[BRIBEVELAdNet] " + what + " " + placement);
        if (map.TryGetValue(placement, out var list)) foreach (var l in list.ToArray()) call(l);
    }
}
