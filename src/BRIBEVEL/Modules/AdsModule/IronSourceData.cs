/*
 * Lazily loads and caches the IronSource data asset and exposes its Android entry as Config. On
 * every access, LoadProviderConfig receives AppId and SegmentId by reference, writing into the
 * cached asset's object.
 */
using System;
using UnityEngine;
using BRIBEVEL.Modules.AnalyticsModule;

namespace BRIBEVEL.Modules.AdsModule {

    public class IronSourceData : ProviderData {

        #region Config
        /**
         * iOS and Android RemoteConfig will be overwrite with RemoteConfig value
         * Use this values as a fallback
         */
        [Serializable]
        public class IronSourceRemoteConfig {
            public string AppId;
            public string SegmentId;
        }

        public IronSourceRemoteConfig iOSConfig;
        public IronSourceRemoteConfig AndroidConfig;

        private static IronSourceData m_data;
        public static IronSourceRemoteConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<IronSourceData> ();
				}
                IronSourceRemoteConfig config = m_data.AndroidConfig;
                LoadProviderConfig("ironsource", "appId", ref config.AppId);
                // Each field is passed separately, so either can be replaced alone; whatever
                // LoadProviderConfig leaves unchanged stays at the serialized value.
                LoadProviderConfig("ironsource", "segmentId", ref config.SegmentId);
				return config;
			}
		}
        #endregion Config
    }
}
