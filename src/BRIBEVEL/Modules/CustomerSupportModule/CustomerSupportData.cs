using System;
using UnityEngine;
using BRIBEVEL;

namespace BRIBEVEL.Modules.CustomerSupportModule {
    /// <summary>
    /// Customer support module data for Helpshift.
    /// </summary>
    public class CustomerSupportData : ModuleData {
        /// <summary>
        /// The API key coming from Helpshift dashboard.
        /// </summary>
        public string HelpshiftApiKey;

        /// <summary>
        /// The App identifier coming from Helpshift dashboard.
        /// </summary>
        public string HelpshiftAppId;

        /// <summary>
        /// The come of the app coming from Helpshift dashboard.
        /// </summary>
        public string HelpshiftAppName;

        /// <summary>
        /// Level of log only for debugging issues
        /// 0: no log 5: very verbose log available
        /// </summary>
        /// <value>The log level for iOS.</value>
        [Range(0,5), Header("0 = no log; 5 = verbose")]
        public int iOSLogLevel = 3;

        /// <summary>
        /// Loaded once on first access and reused; the Range keeps the log level within 0 to 5.
        /// </summary>
        private static CustomerSupportData m_data;
        public static CustomerSupportData Data {
            get {
                if(m_data == null){
                    m_data = ModuleData.Load<CustomerSupportData>();
                }
                return m_data;
            }
        }
    }
}
