using System;
using UnityEngine;

/// <summary>
/// Shown over a screen when a purchase lacks coins: leads to the store's coins page, or is closed
/// with EventCancelled.
/// </summary>
public class CoinsPopUp : UIScreen
{
	public Action EventCancelled;

	public void GetCoinsPressed()
	{
		if (!SingleData<UnityCallSDK>.Instance.isPause)
		{
			return;
		}
		GetComponentInParent<ScreenController>().ShowScreen<StoreBoxScreen>().ShowCoins();
	}

	public void CancelPressed()
	{
		if (!SingleData<UnityCallSDK>.Instance.isPause)
		{
			return;
		}
		Hide();
		if (EventCancelled != null)
		{
			EventCancelled();
		}
	}
}
