/*
 * Free-flight entry button that is locked until the user has enough stars; it shows the balloon
 * count and passes its MissionData through EventSelected.
 */
using System;
using UnityEngine;

public class FreeflightButton : MonoBehaviour {
    [SerializeField]
    private UILabel _starsNeededlabel;

    [SerializeField]
    private UILabel _ballonCountlabel;

    [SerializeField]
    private GameObject _lockedGroup;

    [SerializeField]
    private MissionData _freeFlightMission;

    public Action<MissionData> EventSelected;

    public void Setup( int starsNeeded)
    {
        _starsNeededlabel.text = starsNeeded.ToString();
        // Stays locked while the user's total stars are below the requirement.
        _lockedGroup.SetActive(App.User.TotalStars() < starsNeeded);
        int currentLoons = App.User.TotalLoons;
        _ballonCountlabel.text = currentLoons.ToString();
    }

    public void OnClick() {
        // activeInHierarchy is also false when a parent is inactive, and in that case the click
        // goes through as if the button were unlocked.
        if(!_lockedGroup.activeInHierarchy && EventSelected != null) {
            EventSelected(_freeFlightMission);
        }
    }
}
