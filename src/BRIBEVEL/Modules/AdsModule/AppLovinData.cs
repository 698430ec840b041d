/*
 * Lazily loads and caches the AppLovin data asset and exposes its Android entry as Config, letting
 * LoadProviderConfig overwrite AppKey on every access.
 */
using System;
using UnityEngine;
using BRIBEVEL.Modules.AnalyticsModule;

namespace BRIBEVEL.Modules.AdsModule {

    public class AppLovinData : ProviderData {

        #region Config
        [Serializable]
        public class AppLovinConfig {
            public string AppKey;
        }

        public AppLovinConfig iOSConfig;
        public AppLovinConfig AndroidConfig;

        private static AppLovinData m_data;
        public static AppLovinConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<AppLovinData> ();
				}
                // AppLovinConfig is a class, so a write through ref lands in the cached asset's
                // own object.
                AppLovinConfig config = m_data.AndroidConfig;
                LoadProviderConfig("applovin", "key", ref config.AppKey);
				return config;
			}
		}
        #endregion Config
    }
}
