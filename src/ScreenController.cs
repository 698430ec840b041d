/*
 * Switches between the UIScreen children found at Awake, with one target screen at a time.
 * ShowScreen marks the matching screen as the target, subscribes to every other screen's
 * animations-finished event and hides those screens. CheckAllFinished then shows the target once
 * the last one reports. While that count is nonzero, new requests change nothing but still raise
 * OnScreenChanged, and Back re-shows the screen that was the target before the current one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScreenController : MonoBehaviour
{
    public event Action<UIScreen> OnScreenChanged;

    private List<UIScreen> _screenList = new List<UIScreen>();
    private UIScreen _uiToShow;
    private int _activeScreens = 0;
    private Type _previousScreen;

    void Awake()
    {
        // Passing true includes inactive children, so hidden screens can be shown later.
        _screenList.AddRange(GetComponentsInChildren<UIScreen>(true));
    }

    public T ShowScreen<T>() where T : UIScreen
    {
        return ShowScreen(typeof(T)) as T;
    }

    public UIScreen ShowScreen(Type screenType)
    {
        if (_activeScreens == 0) // If any screens is transitioning Show/Hide nothing should happen
        {
            foreach (UIScreen screen in _screenList) // Hide current active screen, if any, and show the new
            {
                if (screen.GetComponent(screenType) != null)
                {
					// The outgoing target is remembered for Back. Back from B to A records B, so a
					// second Back shows B again.
					if(_uiToShow != null)
						_previousScreen = _uiToShow.GetType();
                    _uiToShow = screen;
                }
                else
                {
                    // Every nonmatching screen is counted, visible or not, and each must later
                    // raise EventAllAnimationsFinished before the target appears.
                    ++_activeScreens;
                    screen.EventAllAnimationsFinished += CheckAllFinished;
                }
            }

            if (_activeScreens == 0) // _activeScreens == 0 if no hide animation every was played
            {
                _uiToShow.Show();
            }
            else
            {
                foreach (UIScreen screen in _screenList)
                {
                    if (screen.GetComponent(screenType) == null)
                    {
                        screen.Hide();
                    }
                }
            }
        }

        if (OnScreenChanged != null)
        {
            OnScreenChanged(_uiToShow);
        }

        // Returns the matching component, looked up again by type, even when the request was
        // ignored.
        return GetScreen(screenType);
    }

    /// <summary>
    /// Called when all the animations are played for all active screens. Prepares to change to next screen.
    /// </summary>
    private void CheckAllFinished(UIScreen screen)
    {
        // Unsubscribing counts each screen once per switch, and the clamp keeps extra events from
        // pushing the count below zero.
        screen.EventAllAnimationsFinished -= CheckAllFinished;
        _activeScreens = Mathf.Clamp(--_activeScreens, 0, System.Int32.MaxValue);
        if (_activeScreens == 0)
        {
            _uiToShow.Show();
        }
    }

	public void Back ()
	{
		if (_previousScreen != null) {
			ShowScreen (_previousScreen);
		
		} else 
		{
			// With no earlier screen, Back hides the current target instead.
			_uiToShow.Hide();
		}
	}

    public T GetScreen<T>() where T : UIScreen
    {
        return GetScreen(typeof(T)) as T;
    }

    public UIScreen GetScreen(Type screenType)
    {
        foreach (UIScreen screen in _screenList)
        {
            // Returns the first screen whose GameObject has a component of this type, or null if
            // none does.
            UIScreen component = screen.GetComponent(screenType) as UIScreen;
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }
}
