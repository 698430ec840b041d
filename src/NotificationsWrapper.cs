/*
 * Sets up local notifications when the component starts. It first asks for notification
 * permission, once per install, tracked by a PlayerPrefs flag. It then registers three things with
 * Notifications: a callback that builds localized come-back messages, a starter-pack reminder, and
 * a lottery-reward notice. The reminder and the notice are each scheduled only when their saved
 * data allows. A shared _currentId counter is reset in Start and bumped for each notification
 * built, and the analytics ids take it as a suffix.
 */
using System;
using System.Collections.Generic;
using BRIBEVEL;
using BRIBEVEL.Core;
using BRIBEVEL.Modules;
using UnityEngine;

public class NotificationsWrapper : MonoBehaviour
{
	public static readonly string AskedForPermissionKey = "AskedForNotificationPermisson";

	public static readonly string SpecialPackBoughtSaveKey = "SpecialPackBoughtSaveKey";

	public static readonly string FirstDisplayDateTimeSaveKey = "FirstDisplayDateTime";

	/// <summary>
	/// The starter-pack window length in hours; the reminder fires two hours before the window
	/// ends.
	/// </summary>
	public static readonly int SpecialPackDurationHours = 48;

	[SerializeField]
	private List<string> _comeBackMessages;

	/// <summary>
	/// Reset to 1 in Start, so the first notification built in a session gets the suffix 2.
	/// </summary>
	private int _currentId;

	public static bool AskedForPermission
	{
		get
		{
			// GetInt returns 0 for a missing key, so a fresh install reads as never asked.
			return PlayerPrefs.GetInt(AskedForPermissionKey) != 0;
		}
		set
		{
			PlayerPrefs.SetInt(AskedForPermissionKey, value ? 1 : 0);
		}
	}

	private void Start()
	{
		_currentId = 1;
		AskForPermission();
		RegisterComebackNotifications();
		RegisterStarterPackNotifications();
		RegisterLotteryRewardNotifications();
	}

	private void AskForPermission()
	{
		if (!AskedForPermission)
		{
			Notifications.AskForPermission();
			AskedForPermission = true;
		}
	}

	private void RegisterComebackNotifications()
	{
		// The delegate runs whenever Notifications asks for messages, not at registration, so each
		// message key is localized at that moment and _currentId grows again on every call.
		Notifications.RegisterCustomRetentionMessages(delegate
		{
			List<Notifications.GameNotification> notifications = new List<Notifications.GameNotification>();
			foreach (string messageKey in _comeBackMessages)
			{
				string message = Localization.Get(messageKey);
				_currentId++;
				Notifications.GameNotification notification = new Notifications.GameNotification
				{
					Message = message
				};
				notifications.Add(notification);
			}
			return notifications.ToArray();
		});
	}

	private void RegisterStarterPackNotifications()
	{
		// With no stored first display time, no reminder is scheduled.
		if (!PlayerPrefs.HasKey(FirstDisplayDateTimeSaveKey))
		{
			return;
		}
		DateTime firstDisplay;
		// A stored value that fails to parse also skips the reminder, without error.
		if (DateTime.TryParse(PlayerPrefs.GetString(FirstDisplayDateTimeSaveKey, string.Empty), out firstDisplay))
		{
			// A first display at hour 0 gives a fire time at hour 46.
			DateTime fireDate = firstDisplay.AddHours(SpecialPackDurationHours - 2);
			// If that moment has already passed, nothing is scheduled.
			if (fireDate > DateTime.Now)
			{
				_currentId++;
				Notifications.GameNotification notification = new Notifications.GameNotification
				{
					Message = "Pilot, this is your last chance to get the starter pack",
					FireUtcDate = fireDate.ToUniversalTime(),
					AnalyticsId = "sp" + _currentId
				};
				// The lambda captures this one notification and returns it in a new one-item list
				// on each call.
				Notifications.RegisterLocalScheduler(() => new List<Notifications.GameNotification> { notification });
			}
		}
	}

	private void RegisterLotteryRewardNotifications()
	{
		// Needs validated app time and a set reward date; DateTime.MinValue stands for no date,
		// and the date is passed on as FireUtcDate unchanged.
		if (AppDateTime.Validated && App.User.LotteryRewardDate != DateTime.MinValue)
		{
			_currentId++;
			Notifications.GameNotification notification = new Notifications.GameNotification
			{
				Message = Localization.Get("LotteryTicketNotificationMessage"),
				FireUtcDate = App.User.LotteryRewardDate,
				AnalyticsId = "lot" + _currentId
			};
			Notifications.RegisterLocalScheduler(() => new List<Notifications.GameNotification> { notification });
		}
	}
}
