using System;
using System.Globalization;
using BRIBEVEL;
using UnityEngine;

/// <summary>
/// The daily cross reward: the date from which it can be collected again, kept in PlayerPrefs and
/// compared with AppDateTime. Never collected means available.
/// </summary>
public static class CrossRewards
{
	private const string NextDateKey = "NextDateCrossRewardIsAvailable";

	public static DateTime NextDateCrossRewardIsAvailable
	{
		get
		{
			DateTime date;
			return DateTime.TryParse(PlayerPrefs.GetString(NextDateKey, string.Empty), null, DateTimeStyles.RoundtripKind, out date) ? date : DateTime.MinValue;
		}
		set
		{
			PlayerPrefs.SetString(NextDateKey, value.ToString("o"));
			PlayerPrefs.Save();
		}
	}

	public static bool IsAvailable()
	{
		return AppDateTime.UtcNow >= NextDateCrossRewardIsAvailable;
	}

	/// <summary>
	/// Zero once available.
	/// </summary>
	public static TimeSpan TimeUntilAvailable()
	{
		TimeSpan left = NextDateCrossRewardIsAvailable - AppDateTime.UtcNow;
		return left > TimeSpan.Zero ? left : TimeSpan.Zero;
	}
}
