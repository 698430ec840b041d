/*
 * Schedules local device notifications from two sources: delegates registered by game code, and
 * retention reminders taken from remote config or a custom provider. The singleton is created
 * before the first scene loads, and it destroys its own object when the config disables
 * notifications. Start, pause, resume and quit each cancel all pending local notifications and
 * then rebuild them. Game-provided ones are added only when the app pauses or quits, while
 * retention ones are added on every change, so their dates always count from the latest change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static BRIBEVEL.Modules.NotificationsModule.NotificationsData;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    public class Notifications : AutoCreateManager<Notifications>
    {
        [System.Serializable]
        public class GameNotification
        {
            public string Message;
            public string Title;

            public string AnalyticsId;
            /// <summary>
            /// Not serialized, so schedulers must set it in code; a date left at its default lies
            /// in the past, and ScheduleNotifications drops it.
            /// </summary>
            [NonSerialized]
            public DateTime FireUtcDate;

            public string PictureTitle;
            public string PictureText;

            public string PictureUrl;
            public string PictureName;
            public string PictureExtension;

            public string BackgroundImage;
            public string BackgroundIcon;
            public string NotificationIcon;

            public string TitleColor;
            public string DescriptionColor;
        }

        private IList<Func<IEnumerable<GameNotification>>> _schedulers;
        /// <summary>
        /// Created on first access; each delegate returns the notifications to schedule when the
        /// app pauses or quits.
        /// </summary>
        public IList<Func<IEnumerable<GameNotification>>> Schedulers
        {
            get
            {
                if (_schedulers == null)
                {
                    _schedulers = new List<Func<IEnumerable<GameNotification>>>();
                }

                return _schedulers;
            }
        }

        private Func<GameNotification[]> _customRetentionMessages;

        /// <summary>
        /// Read through RemoteConfig on every access, falling back to Data.Config when the stored
        /// remote data gives no usable BRIBEVELNotifications root.
        /// </summary>
        private static NotificationsConfig Config => RemoteConfig.Get("BRIBEVELNotifications", Data.Config);


        public static IEnumerable<string> PushOptOuts
        {
            set => UpdateOptOuts(value);
        }

        /// <summary>
        /// Duplicates are skipped by delegate equality, so registering the same method on the same
        /// target twice still runs it only once per scheduling pass.
        /// </summary>
        public static void RegisterLocalScheduler(Func<IEnumerable<GameNotification>> scheduler)
        {
            if (!Instance.Schedulers.Contains(scheduler))
            {
                Instance.Schedulers.Add(scheduler);
            }
        }


        /// <summary>
        /// Replaces any earlier provider; while one is set, it is used instead of the configured
        /// retention messages.
        /// </summary>
        public static void RegisterCustomRetentionMessages(Func<GameNotification[]> customRetentionMessages)
        {
            Instance._customRetentionMessages = customRetentionMessages;
        }

        public static void SendRemoteNotificationToUser(string receiverId, string senderName, string message, IDictionary<string, string> parameters)
        {

        }


        public static void AskForPermission()
        {

        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitializeOnLoadMethod()
        {
            Initialize();
        }

        private static void Initialize()
        {
            // Triggers singleton initialization.
            Create();
        }



        private void Awake()
        {
            base.Awake();

            PlayerProfile.PlayerIdChanged += UpdatePlayerId;

            if (!Config.Enable)
            {
                Destroy(gameObject);
                return;
            }

            // Trigger initialization of remote config.
            RemoteConfig.Initialize();
            UpdatePlayerId();
        }


        private static void UpdatePlayerId()
        {

        }

        private static void UpdateOptOuts(IEnumerable<string> optOuts)
        {

        }



        private void Start()
        {
            // On launch the pending set is cleared and only retention reminders are rebuilt.
            HandleApplicationStateChange(scheduleNotifications: false);
        }



        private void OnApplicationQuit()
        {
            HandleApplicationStateChange(scheduleNotifications: true);

            base.OnApplicationQuit();
        }

        private void OnApplicationPause(bool paused)
        {
            // Pausing schedules both game and retention notifications; resuming cancels them all
            // and adds back only the retention ones.
            HandleApplicationStateChange(scheduleNotifications: paused);
        }



        private void HandleApplicationStateChange(bool scheduleNotifications)
        {
            // Everything pending is cancelled first, so each call rebuilds the full set from
            // scratch.
            CancelAllLocalNotifications();

            // Schedule local notifications.
            if (scheduleNotifications)
            {
                ScheduleNotifications();
            }

            ScheduleRetentionNotifications();
        }



        private static void CancelAllLocalNotifications()
        {
            StandIns.LocalNotifications.CancelAll();
        }

        private static void ScheduleLocalNotification(GameNotification notification)
        {
            if (!Config.LocalEnable)
            {
                return;
            }

            StandIns.LocalNotifications.Schedule(notification.AnalyticsId, notification.Title, notification.Message, notification.FireUtcDate);
        }

        private static void ScheduleNotifications()
        {
            // Register all scheduled notifications.
            foreach (var notificationScheduler in Instance.Schedulers)
            {
                var scheduledNotifications = notificationScheduler();
                foreach (var notification in scheduledNotifications)
                {
                    // Only dates strictly later than now are kept; a date equal to now or earlier
                    // is skipped.
                    if (DateTime.Compare(notification.FireUtcDate, AppDateTime.UtcNow) > 0)
                    {
                        ScheduleLocalNotification(notification);
                    }
                }
            }
        }

        private void ScheduleRetentionNotifications()
        {
            if (!Config.RetentionEnable)
            {
                return;
            }

            // Get retention messages.
            GameNotification[] messages = _customRetentionMessages != null ? _customRetentionMessages() : Config.RetentionNotifications;
            if (messages == null || messages.Length == 0)
            {
                return;
            }

            // Schedule retention notifications.
            foreach (var day in Config.RetentionDays)
            {
                // Random.Range with int bounds excludes the upper bound, so the index is always
                // valid; the same message can be picked for several days.
                GameNotification message = messages[UnityEngine.Random.Range(0, messages.Length)];
                // The picked element is modified in place and scheduled before the next overwrite,
                // so a message picked for days 1 and 3 ends up holding retention3. Example:
                // RetentionDays {1,3} at Monday 10:00 UTC schedules Tuesday 10:00 and Thursday
                // 10:00.
                message.AnalyticsId = $"retention{day}";
                message.FireUtcDate = AppDateTime.UtcNow.AddDays(day);

                ScheduleLocalNotification(message);
            }
        }

        public class UserData
        {
            public string userId;
            public IEnumerable<string> optOuts;

            public UserData(string userId, IEnumerable<string> optOuts)
            {
                this.userId = userId;
                // A null opt-out list becomes an empty one, so optOuts is never null after
                // construction.
                this.optOuts = optOuts ?? new List<string>();
            }
        }
    }
}
