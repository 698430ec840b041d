using System;
using System.Globalization;
using UnityEngine;

namespace BRIBEVEL
{
    /// <summary>
    /// Provee información relacionada a la región. Regiones son la combinación de nacionalidad e idioma.
    /// </summary>
    public class Region : AutoCreateSingleton<Region>
    {
        private string timeZone;
        private string id;
        private string locale;

        /// <summary>
        /// Locale del dispositivo
        /// </summary>
        public static string Locale => Instance.locale;

        /// <summary>
        /// ID de la región. Generalmente es un País seguido de _ y la abreviatura del idioma.
        /// </summary>
        public static string Id => Instance.id;

        /// <summary>
        /// Zona horaria.
        /// </summary>
        public static string TimeZone => Instance.timeZone;

        /// <summary>
        /// Reads on Awake and again on every pause and resume, so the values follow device setting
        /// changes.
        /// </summary>
        private void Awake()
        {
            UpdateInfo();
        }

       
        private void OnApplicationPause(bool pausing)
        {
            UpdateInfo();
        }

        private void UpdateInfo()
        {
            var culture = CultureInfo.CurrentCulture;
            locale = culture.Name;
            id = RegionInfo.CurrentRegion.TwoLetterISORegionName + "_" + culture.TwoLetterISOLanguageName;
            timeZone = TimeZoneInfo.Local.Id;
        }
    }
}
