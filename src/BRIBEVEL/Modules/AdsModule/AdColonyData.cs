/*
 * Lazily loads and caches the AdColony data asset and exposes its Android entry as Config, letting
 * LoadProviderConfig overwrite AppId on every access.
 */
using System;
using UnityEngine;
using BRIBEVEL.Modules.AnalyticsModule;

namespace BRIBEVEL.Modules.AdsModule {

    public class AdColonyData : ProviderData {

        #region Config
        [Serializable]
        public class AdColonyConfig {
            public string AppId;
        }

        public AdColonyConfig iOSConfig;
        public AdColonyConfig AndroidConfig;

        private static AdColonyData m_data;
        public static AdColonyConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<AdColonyData> ();
				}
                // AdColonyConfig is a class, so a write through ref lands in the cached asset's
                // own object.
                AdColonyConfig config = m_data.AndroidConfig;
                LoadProviderConfig("adcolony", "appId", ref config.AppId);
				return config;
			}
		}
        #endregion Config
    }
}
