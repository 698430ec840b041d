using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule {
    /// <summary>
    /// AdsData contain all available ad providers.
    /// </summary>
    public class AdsData : ModuleData {

		[SerializeField]
        private AdsConfig adsConfig;

        ///<Summary>
        /// Config JSON for remote config
        ///</Summary>
        protected override object configObject { get { return Config; } }

        private static AdsData m_data;

        /// <summary>
        /// Gets the data.
        /// It's used as static, e.g.:
        ///   `AdsData.Config.ProviderConfig`
        /// </summary>
        /// <value>The config.</value>
		public static AdsConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<AdsData> ();
				}
				// Returns the serialized config object; callers share and may mutate this one
				// instance.
				return m_data.adsConfig;
			}
		}
    }
}
