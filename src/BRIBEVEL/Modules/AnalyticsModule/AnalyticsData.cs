using System;
using System.Collections.Generic;
using UnityEngine;

namespace BRIBEVEL.Modules.AnalyticsModule {
    /// <summary>
    /// Analytics data.
    /// </summary>
    public class AnalyticsData : ModuleData {
        /// <summary>
        /// Gets or sets the GSN key.
        /// </summary>
        /// <value>The GSN key.</value>
        public string AndroidKey;

        /// <summary>
        /// Gets or sets the GSN iOS key.
        /// </summary>
        /// <value>The GSN i OS key.</value>
        public string iOSKey;

        /// <summary>
        /// Level of log only for debugging issues
        /// 0: no log 5: very verbose log available
        /// </summary>
        /// <value>The log level for iOS.</value>
        [Range(0,5), Header("0 = no log; 5 = verbose")]
        public int iOSLogLevel = 3;

        /// <summary>
        /// Each entry pairs a logger name with an on/off switch; the name is a plain string and is
        /// not checked here.
        /// </summary>
        public List<AnalyticsLogger> AvailableAnalyticsLoggers;

        private static AnalyticsData m_data;
        public static AnalyticsData Data {
            get {
                if(m_data == null){
                    m_data = ModuleData.Load<AnalyticsData>();
                }
                return m_data;
            }
        }

        /// <summary>
        /// Always returns the Android key, on every platform.
        /// </summary>
        public static string Key {
            get {
                return Data.AndroidKey;
            }
        }

        [Serializable]
        public class AnalyticsLogger {
            public string Logger;
            public bool Enable;
        }
    }
}
