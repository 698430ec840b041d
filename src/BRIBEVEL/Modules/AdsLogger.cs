/*
 * Thin wrappers over Unity's Debug logging. The overloads that take an Ads.Ad prefix the message
 * or format string with a bracketed controller tag for that format, so output from different ad
 * formats can be told apart. Ad types without a tag get no prefix.
 */
using UnityEngine;

namespace BRIBEVEL.Modules
{
	public class AdsLogger
	{
		public static void Log(object message)
		{
			Debug.Log(message);
		}

		public static void Log(Ads.Ad adType, object message)
		{
			Debug.Log(GetLogType(adType) + message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Debug.LogFormat(format, args);
		}

		public static void LogFormat(Ads.Ad adType, string format, params object[] args)
		{
			Debug.LogFormat(GetLogType(adType) + format, args);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Debug.LogWarningFormat(format, args);
		}

		public static void LogWarningFormat(Ads.Ad adType, string format, params object[] args)
		{
			Debug.LogWarningFormat(GetLogType(adType) + format, args);
		}

		/// <summary>
		/// The tag is prepended to the format string itself, so a brace in a tag would be read as a
		/// placeholder; none of the tags here contain one.
		/// </summary>
		private static string GetLogType(Ads.Ad adType)
		{
			switch (adType)
			{
				case Ads.Ad.Banner:
					return "[BannerController] ";
				case Ads.Ad.Interstitial:
					return "[InterstitialController] ";
				case Ads.Ad.Video:
					return "[VideoController] ";
				case Ads.Ad.InterstitialCrosspromo:
					return "[InterstitialCrosspromoController] ";
				case Ads.Ad.VideoCrosspromo:
					return "[VideoCrosspromoController] ";
			}
			return string.Empty;
		}
	}
}
