using System;
using BRIBEVEL.Core.Ntp;
using UnityEngine;

namespace BRIBEVEL
{
    /// <summary>
    /// Sistema que centraliza la validación, obtención y modficiación de la hora y fecha en la aplicación.
    /// </summary>
    public class AppDateTime : AutoCreateManager<AppDateTime>
    {
        /// <summary>
        /// Offset added to the device's UTC clock to get server time; it is persisted so a restart
        /// on the same date can reuse it without a new sync.
        /// </summary>
        private TimeSpan serverOffset = TimeSpan.Zero;
        private NtpClock ntpClock;
        private HTTPClock httpClock;
        private DateChangedDetector dateChangedDetector;
        private bool waitingClock = false;
        private bool validatedCache;
        
        private const string appDateTimeServerOffset = "AppDateTimeServerOffset";
        private const string latestValidTimeKey = "AppDateTime_LatestValidTime";
        /// <summary>
        /// Minutes of validated time after which the last valid time is saved again from Update.
        /// </summary>
        private const double lastValidTimeThreshold = 10d;
        
        private DateTime? latestValidTimeCache = null;

        public static event Action<bool> OnValidationChanged;

        /// <summary>
        /// Hora y fecha UTC validada.
        /// </summary>
        public static DateTime UtcNow => Instance == null ? DateTime.UtcNow : Instance.GetUtcNow();
        
       /// <summary>
       /// <see cref="Validated"/> exclusiva
       /// </summary>
        public static bool Invalid => !Validated;

        /// <summary>
        /// Si la fecha y hora es COMPLETAMENTE válida.
        /// </summary>
        public static bool Validated => Instance._validated || !IsEnabled;

        /// <summary>
        /// Si el sistema esta activado actualmente.
        /// </summary>
        public static bool IsEnabled { get => true; set => Instance.IsEnabledInternal = value; }

        /// <summary>
        /// Si la fecha y hora es válida. Si se activa lanza el evento <see cref="OnValidationChanged"/>
        /// </summary>
        private bool _validated
        {
            get => validatedCache;
            set
            {
                if (value != validatedCache) 
                {
                    OnValidationChanged?.Invoke(value);
                }
                
                validatedCache = value;
            }
        }

        /// <summary>
        /// Fallback clock used while not validated, so time cannot move forward by changing the
        /// device clock. With nothing stored it starts at the current device UTC time.
        /// </summary>
        private DateTime LastValidTime
        {
            get
            {
                if (latestValidTimeCache.HasValue)
                {
                    return latestValidTimeCache.Value;
                }

                if (DateTime.TryParse(PlayerPrefs.GetString(latestValidTimeKey), out var result))
                {
                    // ToLocalTime then ToUniversalTime turns a parsed value of any kind into UTC.
                    latestValidTimeCache = result.ToLocalTime().ToUniversalTime();
                }
                else
                {
                    latestValidTimeCache = DateTime.UtcNow;
                }

                return latestValidTimeCache.Value;
            }
            set
            {
                // Round-trip "O" format keeps the kind and full precision for the parse above.
                PlayerPrefs.SetString(latestValidTimeKey, value.ToString("O"));
                latestValidTimeCache = value;
            }
        }

        public static HTTPClock HttpClock => Instance.httpClock;

        public static NtpClock NtpClock => Instance.ntpClock;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            // Crear el singleton
            Create();
        }
        
        protected override void Awake()
        {
            base.Awake();
            
            dateChangedDetector = new DateChangedDetector();
            
            ntpClock = new NtpClock();
            httpClock = new HTTPClock();

            var hasOffsetKey = TimeSpan.TryParse(PlayerPrefs.GetString(appDateTimeServerOffset), out var offset);

            // The cached offset is trusted only if the stored offset parses and the date detector
            // reports no change since the last validation.
            if (dateChangedDetector.IsDateSameSinceLastValidation() && hasOffsetKey)
            {
                // Gracias a la caché y el DateChangedDetector, esto se puede considerar válido.
                serverOffset = offset;
                _validated = true;

                SaveLastValidTime();
            }
        }

        private void Start()
        {
            // CheckTime runs first so a stale validation is dropped before a new sync starts.
            CheckTime();
            SyncClock();
        }

        private void OnApplicationPause(bool pausing)
        {
            if (!pausing)
            {
                // CheckTime runs first so a date changed in the background starts a new sync.
                CheckTime();

                if (!_validated)
                {
                    // Volvimos a la app pero no estamos validados.
                    SyncClock();
                }
            }

            // Runs on both pause and resume; on pause it keeps the last good time in case the app
            // is killed in the background.
            SaveLastValidTime();
        }

        private void SyncClock()
        {
            // Inicia la validación con el reloj NTP.
            waitingClock = true;
            ntpClock.Sync();
            
            // Validación con el server a traves de HTTP
            StartCoroutine(httpClock.Sync());
        }

        private void Update()
        {
            // Si volvemos de fondo o iniciamos la app y esperamos respuesta del server de tiempo.
            if (waitingClock)
            {
                // Si alguno de los dos está lista, la usamos. NTP tiene prioridad
                if (ntpClock.Ready || httpClock.Ready)
                {
                    // A estas alturas ya sabemos si es HTTP o NTP quien l ogró obterner un resultado.
                    var serverTime = ntpClock.Ready ? ntpClock.ServerTime : httpClock.ServerTime;
                    // Read right after choosing the server time so the offset covers as little
                    // elapsed time as possible.
                    var utcNow = DateTime.UtcNow;

                    // El offset entre el tiempo del server y la hora del sistema en UTC.
                    serverOffset = serverTime - utcNow;
                    waitingClock = false;

                    _validated = true;

                    // Marks the current date as validated, so a later restart can reuse the saved
                    // offset.
                    dateChangedDetector.ValidateDate();

                    PlayerPrefs.SetString(appDateTimeServerOffset, serverOffset.ToString());
                    PlayerPrefs.Save();

                    SaveLastValidTime();
                }
            }

            // Refreshes the saved fallback time every 10 minutes while validated, so an
            // unvalidated restart does not fall back far.
            if (_validated && (GetUtcNow() - LastValidTime) > TimeSpan.FromMinutes(lastValidTimeThreshold))
            {
                SaveLastValidTime();
            }
        }
        
        private void CheckTime()
        {
            if (_validated && !dateChangedDetector.IsDateSameSinceLastValidation())
            {
                _validated = false;
            }
        }
        
        private DateTime GetUtcNow()
        {
            if (!IsEnabled)
            {
                return DateTime.UtcNow;
            }

            if (_validated)
            {
                return DateTime.UtcNow + serverOffset;
            }

            // While unvalidated the returned time is frozen at the last saved value and does not
            // advance.
            return LastValidTime;
        }

        private void SaveLastValidTime()
        {
            if (_validated)
            {
                // Only validated time is saved, so device clock changes never move the fallback
                // forward.
                LastValidTime = GetUtcNow();
            }
        }

#region Test related

        private const string _validationIsEnableKey = "AppDateTime_IsEnabled";
        
        private bool? _isEnabledInternal;

        private bool IsEnabledInternal 
        {
            get
            {
                if (!_isEnabledInternal.HasValue)
                {
                    // A missing key reads as 0, so this defaults to false.
                    _isEnabledInternal = PlayerPrefs.GetInt(_validationIsEnableKey) != 0;
                }
                
                return _isEnabledInternal.Value;
            }

            set
            {
                _isEnabledInternal = value;
                PlayerPrefs.SetInt(_validationIsEnableKey, value ? 1 : 0);
            }
        }
#endregion
    }
}
