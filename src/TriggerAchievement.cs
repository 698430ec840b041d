/*
 * Registers the configured achievement with value 100 the first time any collider leaves this
 * trigger; this instance ignores all later exits.
 */
using UnityEngine;
using Social;

public class TriggerAchievement : MonoBehaviour 
{
    [SerializeField]
    AchievementManager.AchievementType _achievement;

    bool _registered;

    void OnTriggerExit(Collider other)
    {
        if(!_registered)
        {
            _registered = true;
            App.Achievements.RegisterAchievement(_achievement, 100f);
        }
    }
}
