/*
 * HUD screen that shows a countdown in a localized format string.
 */
using UnityEngine;

public class WarningOutOfBounds : UIScreen
{
	[SerializeField]
	private UILabel _countDown;
	private string _countDownFormat;

	private void Awake()
	{
		_countDownFormat = Localization.Get("HudOutOfBoundsTime");
	}

	public void SetCountDownValue(int value)
	{
		// Uses the format loaded in Awake, so it must be called after Awake.
		_countDown.text = string.Format(_countDownFormat, value);
	}
}
