using UnityEngine;

namespace BRIBEVEL.Modules.IAPModule {
    /// <summary>
    /// IAP module data for uniBill
    /// </summary>
    public class IapData : ModuleData {
        /// <summary>
        /// Android public key.
        /// </summary>
        public string AndroidPublicKey;

        /// <summary>
        /// The android public key for Xiaomi.
        /// </summary>
        public string XiaomiAppId;
        public string XiaomiAndroidPublicKey;
        public string CafeBazaarAndroidPublicKey;

        #region Debug
        [Header("Debug")]
        public string ItemId;
        public string SubscriptionId;
        public string SubscriptionIdUpgrade;
        #endregion Debug

        private static IapData m_data;
        public static IapData Data {
            get {
                if(m_data == null){
                    m_data = ModuleData.Load<IapData>();
                }
                return m_data;
            }
        }

        /// <summary>
        /// Editor-only validation: strips pasted whitespace from the key. Throws if the key is
        /// null.
        /// </summary>
        private void OnValidate() {
            AndroidPublicKey = AndroidPublicKey.Trim();
        }
    }
}
