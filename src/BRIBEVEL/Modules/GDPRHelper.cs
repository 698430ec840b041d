using UnityEngine;

// ReSharper disable once CheckNamespace
namespace BRIBEVEL.Modules {
    public class GDPRHelper : AutoCreateManager<GDPRHelper> {
        public static bool Initialized { get; private set; }

        public enum GDPRConsentStatus {
            ConsentUnknown,
            ConsentNotApplicable,
            ConsentGranted,
            ConsentNotGranted
        }

        // ReSharper disable once UnusedMember.Local
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InitializeOnLoadMethod() {
            Initialize();
        }

        /// <summary>
        /// Initializes the GDPR Helper.
        /// </summary>
        public static void Initialize() {
            // Create runs only once, even if Initialize is called from several places.
            if (!Initialized) {
                Create();
                Initialized = true;
            }
        }
        
#pragma warning disable 0414 //GDPRStatus is not used, but we know that.
        public static event System.Action<GDPRConsentStatus> OnConsentResolvedAction;
#pragma warning restore 0414

        public static event System.Action<bool> OnShouldAskForConsentUpdatedAction;

        /// <summary>
        /// Allows to trigger user consent fetch manually
        /// </summary>
        public static void GrantConsent() {
        }

        /// <summary>
        /// Indicates if effective user location is in amongst European Union, Switzerland, Iceland, Liechtenstein and Norway where we should show GDPR consent
        /// Use this method to enable optin controls
        /// </summary>
        public static bool UserIsInGDPRCountry() {
            // Always reports true, so callers treat every user as inside the consent region.
            return true;
        }
    }
}
