/*
 * Lazily loads and caches the InMobi data asset and exposes its Android entry as Config, letting
 * LoadProviderConfig overwrite AccountId on every access.
 */
using System;
using UnityEngine;
using BRIBEVEL.Modules.AnalyticsModule;

namespace BRIBEVEL.Modules.AdsModule {

    public class InMobiData : ProviderData {

        #region Config
        [Serializable]
        public class InMobiConfig {
            public string AccountId;
        }

        public InMobiConfig iOSConfig;
        public InMobiConfig AndroidConfig;

        private static InMobiData m_data;
        public static InMobiConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<InMobiData> ();
				}
                // InMobiConfig is a class, so a write through ref lands in the cached asset's own
                // object.
                InMobiConfig config = m_data.AndroidConfig;
                LoadProviderConfig("inmobi", "accountId", ref config.AccountId);
				return config;
			}
		}
        #endregion Config
    }
}
