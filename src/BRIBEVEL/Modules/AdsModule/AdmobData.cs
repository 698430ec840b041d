/*
 * Lazily loads and caches the AdMob data asset and exposes its Android entry as Config, letting
 * LoadProviderConfig overwrite AppId on every access.
 */
using System;
using UnityEngine;
using BRIBEVEL.Modules.AnalyticsModule;

namespace BRIBEVEL.Modules.AdsModule {

    public class AdMobData : ProviderData {

        #region Config
        [Serializable]
        public class AdmobConfig {
            public string AppId;
        }

        public AdmobConfig iOSConfig;
        public AdmobConfig AndroidConfig;

        private static AdMobData m_data;
        public static AdmobConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<AdMobData> ();
				}
                // AdmobConfig is a class, so a write through ref lands in the cached asset's own
                // object.
                AdmobConfig config = m_data.AndroidConfig;
                LoadProviderConfig("admob", "appId", ref config.AppId);
				return config;
			}
		}
        #endregion Config
    }
}
