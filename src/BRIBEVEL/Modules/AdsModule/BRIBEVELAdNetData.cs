/*
 * Per-platform ad network settings. Config loads the asset once into a static and hands GameId by
 * ref to LoadProviderConfig under "adspot"/"gameId".
 */
using System;
using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule {

    public class BRIBEVELAdNetData : ProviderData {

        #region Config
        [Serializable]
        public class BRIBEVELAdNetConfig {
            public string GameId;
        }

        public BRIBEVELAdNetConfig iOSConfig;
        public BRIBEVELAdNetConfig AndroidConfig;

        private static BRIBEVELAdNetData m_data;
        public static BRIBEVELAdNetConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<BRIBEVELAdNetData> ();
				}
                // The Android entry is used on every platform, and it is the cached object itself,
                // so any write through the ref persists.
                BRIBEVELAdNetConfig config = m_data.AndroidConfig;
                LoadProviderConfig("adspot", "gameId", ref config.GameId);
				return config;
			}
		}
        #endregion Config
    }
}
