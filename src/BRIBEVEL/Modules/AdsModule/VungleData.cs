/*
 * Per-platform Vungle settings. Config caches the loaded asset and passes AppId by ref to
 * LoadProviderConfig under "vungle"/"appId".
 */
using System;
using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule {

    public class VungleData : ProviderData {

        #region Config
        [Serializable]
        public class VungleConfig {
            public string AppId;
        }

        public VungleConfig iOSConfig;
        public VungleConfig AndroidConfig;

        private static VungleData m_data;
        public static VungleConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<VungleData> ();
				}
                // The Android entry serves every platform, and writes through the ref land in the
                // cached object.
                VungleConfig config = m_data.AndroidConfig;
                LoadProviderConfig("vungle", "appId", ref config.AppId);
				return config;
			}
		}
        #endregion Config
    }
}
