using System;
using UnityEngine;

namespace BRIBEVEL.Modules.NotificationsModule {
    /// <summary>
    /// Notifications data.
    /// </summary>
    public class NotificationsData : ModuleData {
        /// <summary>
        /// The config.
        /// </summary>
        public NotificationsConfig Config;

        #region Push Module
        /// <summary>
        /// Gets or sets the push notification project identifier.
        /// For ios games, use the first 4 chars of App id.
        /// For android games, use the project id of the GCM
        /// </summary>
        /// <value>The push notification project identifier.</value>
        [Header("Push notification")]
		public string ProjectId;

		/// <summary>
		/// Gets or sets the app id of the Google cloud manager.
		/// </summary>
		/// <value>The google cloud manager app identifier.</value>
		public string GoogleCloudManagerAppId;

        /// <summary>
        /// Gets or sets the push notification auth user.
        /// </summary>
        /// <value>The push auth user.</value>
        public string PushAuthUser;

        /// <summary>
        /// Gets or sets the push notification auth pass.
        /// </summary>
        /// <value>The push auth pass.</value>
        public string PushAuthPass;
        #endregion Push Module

        /// <summary>
        /// Lazily loaded on first access and cached for the app's lifetime.
        /// </summary>
        private static NotificationsData _mData;
        /// <summary>
        /// Exposes Config so remote config can overwrite the defaults below.
        /// </summary>
        protected override object configObject { get { return Config; } }    // Config for remote config

        public static NotificationsData Data {
            get {
                // If Load returns null, every access retries the load.
                if(_mData == null) {
                    _mData = ModuleData.Load<NotificationsData>();
                }
                return _mData;
            }
        }

        /// <summary>
        /// Config class for the defaults.
        /// This config is going to be overwrite with the remote config module
        /// </summary>
        [Serializable]
        public class NotificationsConfig {
            public bool Enable = true;
            public bool PushEnable = true;
            public bool LocalEnable = true;
            public bool RetentionEnable = true;
            /// <summary>
            /// One entry per retention day; the array's length and order are kept as the inspector
            /// default.
            /// </summary>
            public int[] RetentionDays = new int[]{1, 2, 3, 4, 5, 6, 7, 8};
            public Notifications.GameNotification[] RetentionNotifications;
        }
    }
}
