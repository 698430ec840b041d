using UnityEngine;

namespace Social
{
    /// <summary>
    /// Achievement progress, 0 to 100 per achievement, kept in PlayerPrefs. Progress only grows.
    /// </summary>
    public class AchievementManager : MonoBehaviour
    {
        public enum AchievementType
        {
            WaterLanding,
            Transport
        }

        private const string PrefsKey = "Social.AchievementManager.";

        /// <summary>
        /// Objective progress (passengers or cargo carried) that completes the Transport
        /// achievement.
        /// </summary>
        [SerializeField]
        private int _transportGoal = 10;

        public float GetProgress(AchievementType achievement)
        {
            return PlayerPrefs.GetFloat(PrefsKey + achievement, 0f);
        }

        public void RegisterAchievement(AchievementType achievement, float progress)
        {
            float old = GetProgress(achievement);
            progress = Mathf.Clamp(progress, 0f, 100f);
            if (progress <= old)
            {
                return;
            }
            PlayerPrefs.SetFloat(PrefsKey + achievement, progress);
            PlayerPrefs.Save();
        }

        public void UpdateTransport(int transported)
        {
            RegisterAchievement(AchievementType.Transport, _transportGoal > 0 ? transported * 100f / _transportGoal : 100f);
        }
    }
}
