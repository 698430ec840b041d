/*
 * Keeps a static registry of Tip components and sends show, hide, reset and done queries to them
 * by NameId. _listeners holds every registered tip and _active the ones being shown. A tip joins
 * _active in ShowTipInternal and leaves it when it is hidden, hidden with the others or
 * unregistered. The static wrappers forward to the Manager Instance, but registering and
 * unregistering do nothing while Instance is null, so a tip that wakes before the manager exists
 * never gets into the registry.
 */
using System.Collections.Generic;
using UnityEngine;
using BRIBEVEL;

public class TipSystemManager : Manager<TipSystemManager>
{
    /// <summary>
    /// Static, so the registry is shared by every instance of the manager.
    /// </summary>
    static List<Tip> _listeners = new List<Tip>();
    static List<Tip> _active = new List<Tip>();

    public static bool Enabled { get; set; }

    public static void RegisterListener(Tip listener)
    {
        if (TipSystemManager.Instance != null)
        {
            TipSystemManager.Instance.RegisterListenerInternal(listener);
        }
    }

    public static void UnRegisterListener(Tip listener)
    {
        if (TipSystemManager.Instance != null)
        {
            TipSystemManager.Instance.UnRegisterListenerInternal(listener);
        }
    }

    public static void ShowTip(string nameId, float time = 0f)
    {
        // Enabled starts as false, so no tip is shown until it is set to true.
        if(Enabled)
            TipSystemManager.Instance.ShowTipInternal(nameId, time);
    }

    public static bool IsTipDone(string nameId)
    {
        return TipSystemManager.Instance.IsTipDoneInternal(nameId);
    }

    public static void Hide(string nameId, float time = 0f)
    {
        TipSystemManager.Instance.HideInternal(nameId, time);
    }

    public static void Reset(string nameId)
    {
        TipSystemManager.Instance.ResetInternal(nameId);
    }

    public static void HideAll()
    {
        TipSystemManager.Instance.HideAllInternal();
    }

	public static Tip GetTip(string nameId)
	{
		return TipSystemManager.Instance.GetTipInternal(nameId);
	}

    void RegisterListenerInternal(Tip listener)
    {
		_listeners.Add(listener);
    }

    void UnRegisterListenerInternal(Tip listener)
    {
		if (_active.Contains(listener))
		{
			_active.Remove(listener);
		}

		_listeners.Remove(listener);
    }

    void ShowTipInternal(string nameId, float time = 0f)
    {
        foreach (var tip in _listeners)
        {
            if (tip.NameId == nameId)
            {
                // The break ends the search, so only the first registered tip with this NameId is
                // ever looked at; a done or already-active tip means nothing is shown.
                if (tip.IsTipDone() || _active.Contains(tip))
                {
                    break;
                }

                _active.Add(tip);
                // Delays of 0.001 s or less count as immediate.
                if (time > 0.001f)
                {
                    tip.ShowTip(time);
                }
                else
                {
                    tip.ShowTip();
                }
                return;
            }
        }
    }

    void HideInternal(string nameId, float time = 0f)
    {
        foreach (var tip in _active)
        {
            if (tip.NameId == nameId && _active.Contains(tip))
            {
                // Leaves the loop right after removing, so the foreach never continues over the
                // changed list.
                _active.Remove(tip);
                // A delayed hide goes through Tip.HideTip(time), which later calls TipDone to mark
                // the tip done and hide it. The immediate branch hides the tip and then calls
                // TipDone, which hides it a second time.
                if (time > 0.001f)
                {
                    tip.HideTip(time);
                }
                else
                {
                    tip.HideTip();
                    tip.TipDone();
                }
                break;
            }
        }

        // Writes PlayerPrefs so a _once tip's done flag outlasts the session. In the delayed
        // branch the flag is only set when TipDone runs later, after this Save.
        PlayerPrefs.Save();
    }

    void ResetInternal(string nameId)
    {
        foreach (var tip in _listeners)
        {
            // Resets every tip with a matching NameId. Reset clears only the in-memory flag, so a
            // _once tip stays done through PlayerPrefs.
            if (tip.NameId == nameId)
            {
                tip.Reset();
            }
        }
    }

    private bool IsTipDoneInternal(string nameId)
    {
        foreach (var tip in _listeners)
        {
            if (tip.NameId == nameId)
            {
                return tip.IsTipDone();
            }
        }
        // An unknown NameId counts as done, so callers treat a tip that is not registered as
        // finished.
        return true;
    }

    private void HideAllInternal()
    {
        // Loops over a copy so the tips can be removed from _active inside the loop. TipDone is
        // not called here, so these tips can be shown again.
        foreach (var tip in _active.ToArray())
        {
            _active.Remove(tip);
            tip.HideTip();
        }
    }

	private Tip GetTipInternal(string nameId)
	{
		foreach (var tip in _listeners)
		{
			if(tip.NameId == nameId)
				return tip;
		}
		return null;
	}
}
