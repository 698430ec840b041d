using System;
using UnityEngine;

namespace BRIBEVEL
{
    /// <summary>
    /// Detecta si el reloj del dispositivo cambió o si el dispositivo se reinició desde la última validación.
    /// The device's boot moment (UTC clock minus time since boot) stays fixed until either happens.
    /// </summary>
    public class DateChangedDetector
    {
        private const string bootTimeKey = "DateChangedDetector_BootTime";

        /// <summary>
        /// Seconds of drift allowed between the device clock and the time since boot.
        /// </summary>
        private const double tolerance = 60d;

        private static DateTime BootTime => DateTime.UtcNow - TimeSpan.FromMilliseconds(Environment.TickCount64);

        public bool IsDateSameSinceLastValidation()
        {
            return long.TryParse(PlayerPrefs.GetString(bootTimeKey), out var ticks)
                && Math.Abs((BootTime - new DateTime(ticks, DateTimeKind.Utc)).TotalSeconds) < tolerance;
        }

        /// <summary>
        /// Marks the current device clock and boot as validated.
        /// </summary>
        public void ValidateDate()
        {
            PlayerPrefs.SetString(bootTimeKey, BootTime.Ticks.ToString());
        }
    }
}
