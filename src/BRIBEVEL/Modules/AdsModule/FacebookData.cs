/*
 * Lazily loads and caches the Facebook data asset and returns its Android entry as Config; the
 * config class has no fields, so nothing is overridden here.
 */
using System;
using UnityEngine;
using BRIBEVEL.Modules.AnalyticsModule;

namespace BRIBEVEL.Modules.AdsModule {

    public class FacebookData : ProviderData {

        #region Config
        [Serializable]
        public class FacebookConfig {
        }

        public FacebookConfig iOSConfig;
        public FacebookConfig AndroidConfig;

        private static FacebookData m_data;
        public static FacebookConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<FacebookData> ();
				}
				return m_data.AndroidConfig;
			}
		}
        #endregion Config
    }
}
