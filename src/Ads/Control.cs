using UnityEngine;

namespace Ads
{
    /// <summary>
    /// The game's ad settings and placements (App.Ads); showing is left to BRIBEVEL.Modules.Ads.
    /// </summary>
    public class Control : MonoBehaviour
    {
        /// <summary>
        /// Extra reward for watching a video, as a fraction: 0.5 is +50%.
        /// </summary>
        [SerializeField]
        private float _videoBonusPercentage = 0.5f;

        /// <summary>
        /// Completed missions between two offers of the video bonus.
        /// </summary>
        [SerializeField]
        private int _missionsInterval = 3;

        public float VideoBonusPercentage
        {
            get { return _videoBonusPercentage; }
        }

        public int MissionsInterval
        {
            get { return _missionsInterval; }
        }

        public void ShowInterstitial(string location)
        {
            BRIBEVEL.Modules.Ads.Show(BRIBEVEL.Modules.Ads.Ad.Interstitial, location);
        }
    }
}
