/*
 * Adapts an InfoPopupScreen to the app rater's popup interface. SetupReviewLayout fills in
 * localized title, message and No/Yes labels, and Show displays the popup. The Yes and No
 * callbacks are added to or removed from the popup's button-pressed and cancel-pressed events.
 */
using System;
using BRIBEVEL;
using BRIBEVEL.Modules;
using UnityEngine.Events;

public class AppRatingPopup : IAppRaterPopup
{
	private InfoPopupScreen _popup;

	public AppRatingPopup (InfoPopupScreen popup)
	{
		_popup = popup;
	}

	/// <summary>
	/// Has no body, so the popup is not closed through this interface.
	/// </summary>
	public void Hide()
	{
		//not implemented
	}

	public void SetupReviewLayout ()
	{
		_popup.Setup(
            Localization.Get("AppRateTitle"),
            Localization.Get("AppRateMessage"),
            Localization.Get("PopupButtonNo"),
            Localization.Get("PopupButtonYes")
        );
	}

	public void Show ()
	{
		_popup.Show();
	}

	public void RegisterYesCallback (System.Action yesAction)
	{
		_popup.EventButtonPressed += yesAction;
	}

	public void RegisterNoCallback (System.Action noAction)
	{
		_popup.EventCancelPressed += noAction;
	}

	public void UnregisterYesCallback (System.Action yesAction)
	{
		_popup.EventButtonPressed -= yesAction;
	}

	public void UnregisterNoCallback (System.Action noAction)
	{
		_popup.EventCancelPressed -= noAction;
	}
}
