/*
 * Decides when to ask the player for a store review, then either shows a custom popup or goes
 * straight to the store page. Init must run first: it sets the store ids, rebuilds Config.Default
 * and stores the analytics and remote-config hooks that GetConfig and the popup paths call.
 * AskForReview checks the remote-adjusted config, connectivity, the per-session and lifetime
 * display limits, rating state and an optional game condition. It then shows the popup and bumps a
 * display counter kept in PlayerPrefs. The custom popup's yes/no callbacks are registered while it
 * is shown and removed once either is chosen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BRIBEVEL.Modules
{
	public class AppRater : AutoCreateSingleton<AppRater>
	{
		/// <summary>
		/// PlayerPrefs keys for the persisted display counter and rated flag.
		/// </summary>
		private class SaveTag
		{
			public static readonly string PopupDisplayCounter = "AppRaterPopupDisplayCounter";

			public static readonly string HasRated = "AppRaterHasRated";
		}

		public class Config
		{
			/// <summary>
			/// Built at type load with empty ids, so its store URLs end in an empty id until Init
			/// replaces it.
			/// </summary>
			private static Config _default = new Config();

			private static string iosAppId = string.Empty;

			private static string androidBundle = string.Empty;

			public bool Enabled = true;

			public int MaxPopupDisplay = 1;

			public bool ShowCustomPopup = true;

			/// <summary>
			/// This runs when each Config is built and reads the static app ids. That is why Init
			/// rebuilds the default after setting the ids.
			/// </summary>
			public Dictionary<string, string> Url = buildUrlDictionary();

			public static Config Default => _default;

			public static void Init(string iosAppId, string androidBundle)
			{
				Config.iosAppId = iosAppId;
				Config.androidBundle = androidBundle;
				_default = new Config();
			}

			private static Dictionary<string, string> buildUrlDictionary()
			{
				return new Dictionary<string, string>
				{
					{ "iOS", "itms-apps://itunes.apple.com/app/id" + iosAppId },
					{ "*", "market://details?id=" + androidBundle }
				};
			}

			/// <summary>
			/// Returns the first entry whose key occurs in SystemInfo.operatingSystem; an OS string
			/// containing "iOS" picks the iOS URL. Contains("*") matches only a literal asterisk,
			/// so other systems get the "*" URL through the fallback below.
			/// </summary>
			public string GetOSUrl()
			{
				if (Url == null)
				{
					return null;
				}
				string operatingSystem = SystemInfo.operatingSystem;
				foreach (KeyValuePair<string, string> item in Url)
				{
					if (operatingSystem.Contains(item.Key))
					{
						return item.Value;
					}
				}
				if (Url.ContainsKey("*"))
				{
					return Url["*"];
				}
				return null;
			}
		}

		/// <summary>
		/// Static, so it lasts only for the running app; it allows one popup per session whatever
		/// the stored counter says.
		/// </summary>
		private static bool hasDisplayedPopupInCurrentSession;

		private IAppRaterPopup _customPopup;

		private static IAppRaterAnalytics analytics;

		private static IAppRaterRemoteConfig remoteConfig;

		/// <summary>
		/// GetInt returns 0 when the key has never been set.
		/// </summary>
		public static int PopupDisplayCounter => PlayerPrefs.GetInt(SaveTag.PopupDisplayCounter);

		public static bool HasRated => PlayerPrefs.GetInt(SaveTag.HasRated) != 0;

		public static bool CanShowPopup()
		{
			if (hasDisplayedPopupInCurrentSession)
			{
				return false;
			}
			Config config = GetConfig();
			// -1 means no lifetime limit. Otherwise, for example, MaxPopupDisplay 1 allows a show
			// only while the counter is 0.
			if (config.MaxPopupDisplay == -1)
			{
				return true;
			}
			return PopupDisplayCounter < config.MaxPopupDisplay;
		}

		public static Config GetConfig()
		{
			Debug.Log("Config.Default = " + Config.Default);
			// remoteConfig must already be set by Init; it receives the local default and returns
			// the config to use.
			return remoteConfig.GetAppRaterConfig(Config.Default);
		}

		public static void Init(IAppRaterAnalytics analytics, IAppRaterRemoteConfig remoteConfig)
		{
			// Uses the app identifier as both the iOS id and the Android bundle.
			Init(Application.identifier, Application.identifier, analytics, remoteConfig);
		}

		public static void Init(string iosAppId, string androidBundle, IAppRaterAnalytics analytics, IAppRaterRemoteConfig remoteConfig)
		{
			Config.Init(iosAppId, androidBundle);
			AppRater.analytics = analytics;
			AppRater.remoteConfig = remoteConfig;
		}

		public static bool AskForReview(IAppRaterPopup customPopup, Func<bool> meetGameRequirements = null)
		{
			Config config = GetConfig();
			if (!config.Enabled)
			{
				return false;
			}
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				return false;
			}
			if (!CanShowPopup() || HasRated)
			{
				return false;
			}
			if (meetGameRequirements != null && !meetGameRequirements())
			{
				return false;
			}
			// The counter is incremented and saved on both the custom and the native path, before
			// the player answers.
			Instance.ShowRatingPopup(customPopup, config);
			hasDisplayedPopupInCurrentSession = true;
			PlayerPrefs.SetInt(SaveTag.PopupDisplayCounter, PopupDisplayCounter + 1);
			PlayerPrefs.Save();
			return true;
		}

		/// <summary>
		/// Analytics is told whether the custom popup or the direct store path was used.
		/// </summary>
		private void ShowRatingPopup(IAppRaterPopup customPopup, Config config)
		{
			if (config.ShowCustomPopup)
			{
				ShowCustomPopup(customPopup);
			}
			else
			{
				ShowNativePopup();
			}
			analytics.OnReviewPopupShown(config.ShowCustomPopup);
		}

		private void ShowCustomPopup(IAppRaterPopup customPopup)
		{
			RegisterCallbacks(customPopup);
			customPopup.SetupReviewLayout();
			customPopup.Show();
		}

		/// <summary>
		/// Both answer handlers hide the popup and unregister both callbacks, so each popup is
		/// answered once.
		/// </summary>
		private void PopupOnCancel()
		{
			analytics.OnReviewOptionSelected("cancel");
			HideCustomPopup(_customPopup);
			UnregisterCallbacks();
		}

		private void PopupOnAccept()
		{
			analytics.OnReviewOptionSelected("review");
			ShowNativePopup(fromCustomPopup: true);
			HideCustomPopup(_customPopup);
			UnregisterCallbacks();
		}

		private void RegisterCallbacks(IAppRaterPopup customPopup)
		{
			_customPopup = customPopup;
			_customPopup.RegisterNoCallback(PopupOnCancel);
			_customPopup.RegisterYesCallback(PopupOnAccept);
		}

		private void UnregisterCallbacks()
		{
			if (_customPopup != null)
			{
				_customPopup.UnregisterNoCallback(PopupOnCancel);
				_customPopup.UnregisterYesCallback(PopupOnAccept);
				_customPopup = null;
			}
		}

		/// <summary>
		/// Marks the player as rated before opening the store, so HasRated blocks later prompts
		/// even if no review is left; on the direct path, the PlayerPrefs.Save in AskForReview runs
		/// after this and persists the flag.
		/// </summary>
		private void ShowNativePopup(bool fromCustomPopup = false)
		{
			PlayerPrefs.SetInt(SaveTag.HasRated, 1);
			Application.OpenURL(GetConfig().GetOSUrl());
		}

		/// <summary>
		/// Hides the remembered popup; the argument is not used.
		/// </summary>
		private void HideCustomPopup(IAppRaterPopup customPopup)
		{
			if (_customPopup != null)
			{
				_customPopup.Hide();
			}
		}
	}
}
