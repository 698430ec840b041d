/*
 * One region row in mission selection. Setup fills the mission buttons from the region's levels
 * and subscribes MissionSelected to each filled button. It also shows lock requirements and the
 * free-flight lock and total flight time when those optional groups are assigned. MissionSelected
 * stores the chosen region and level, then either starts the first mission directly during the
 * first-region tutorial or opens the briefing screen. FreeFlightSelected raises
 * EventFreeFlightSelected when the region is unlocked and the user has enough stars. Both handlers
 * do nothing while isPause is false.
 */
using System;
using UnityEngine;


public class MissionButtonsListItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _title;

    [SerializeField]
    private MissionButton[] _buttons;

    [SerializeField]
    private GameObject _lockedGroup;

    [SerializeField]
    private GameObject _unlockFeedback;

    [SerializeField]
    private UILabel _starsNeededlabel;

    [SerializeField]
    private UILabel _freeFlightStarsNeededLabel;

    [SerializeField]
    private UILabel _freeFlightFlightTimeLabel;

    [SerializeField]
    private GameObject _freeFlightLockedGroup;

    public System.Action<MissionData> EventFreeFlightSelected;

    private RegionData _region;

    public void Setup(RegionData region)
    {
        _region = region;
        _title.text = region.Title;
        int missionsCount = 0;
        foreach (MissionData level in region.Levels)
        {
            // The free-flight mission is skipped and levels beyond the button count are dropped.
            // With 7 levels including free flight and 5 buttons, the first 5 other levels get
            // buttons.
            if (level != region.FreeFlight.Mission && missionsCount < _buttons.Length)
            {
                _buttons[missionsCount].SetInfo(level);
                _buttons[missionsCount].EventMissionSelected += MissionSelected;
                missionsCount++;
            }
        }

        // Lock display is optional; a row without a locked group skips both labels.
        if (_lockedGroup != null)
        {
            _lockedGroup.SetActive(!region.IsUnlocked);
            // A required level takes precedence over the star requirement in the label text.
            if (region.LevelRequiredToUnlock != null)
            {
                _starsNeededlabel.text = string.Format(Localization.Get("MissionSelectLevelLockRequirement"), region.LevelRequiredToUnlock.Region.Title);
            }
            else
            {
                _starsNeededlabel.text = string.Format(Localization.Get("MissionSelectStarsLockRequirement"), region.StarsNeeded.ToString());
            }
        }

        if (_freeFlightLockedGroup != null)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(App.User.TotalFlightTime);
            // Whole hours in total, days included, so 90000 seconds shows 25 hours.
            _freeFlightFlightTimeLabel.text = string.Format(Localization.Get("MissionSelectFreeFlightTotalTime"), (int)timeSpan.TotalHours, timeSpan.Minutes);
            Debug.Log("App.User.TotalStars() < _region.FreeFlight.StarsNeeded && region.IsUnlocked = " + (App.User.TotalStars() < _region.FreeFlight.StarsNeeded && region.IsUnlocked));
            // The overlay shows only when the region itself is unlocked but total stars fall
            // short. For example, 12 stars against 15 needed shows it, while a locked region never
            // shows it.
            _freeFlightLockedGroup.SetActive(App.User.TotalStars() < _region.FreeFlight.StarsNeeded && region.IsUnlocked);
            _freeFlightStarsNeededLabel.text = _region.FreeFlight.StarsNeeded.ToString();
        }
    }

    public void MissionSelected(MissionData missionData)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }
        // For a locked region the selection is not stored.
        if (!missionData.Region.IsUnlocked)
            return;

        App.User.Regions.Selected = missionData.Region;
        App.User.Regions.SelectedLevel = missionData;

        // This branch applies while the top region's Number is 1 and the "LandMission" tip is not
        // done. Outside it, selection opens the briefing.
        if (App.User.Regions.Top.Number==1&&!TipSystemManager.IsTipDone("LandMission"))
        {
            // Region 1, level 1 gives 10 + 1 = 11, so that mission starts directly; other missions
            // do nothing in this branch.
            if (10 * App.User.Regions.Selected.Number + App.User.Regions.SelectedLevel.Number==11)
            {
                TipSystemManager.Hide("LandMission");
                MusicContainer.StopMusic();
                // The mission's first airplane is used, skipping both the briefing and airplane
                // selection.
                App.User.SelectedAirplane = missionData.MissionAirplanes[0];
                App.PlayLevel(App.User.Regions.SelectedLevel);
            }
        }
        else
        {
            MissionBriefingController missionBriefingScreen = GetComponentInParent<ScreenController>().GetScreen<MissionBriefingController>();
            // Show runs before Setup.
            missionBriefingScreen.Show();
            missionBriefingScreen.Setup(missionData);
            TipSystemManager.Hide("StartMission");
            TipSystemManager.Hide("FirstSpecialMission");
        }
    }

    public void FreeFlightSelected()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }
        // While the selected region is number 1 and "LandMission" is not done, free flight is
        // ignored.
        if (App.User.Regions.Selected.Number != 1 || TipSystemManager.IsTipDone("LandMission"))
        {
            if (_region.IsUnlocked && App.User.TotalStars() >= _region.FreeFlight.StarsNeeded && EventFreeFlightSelected != null)
            {
                EventFreeFlightSelected(_region.FreeFlight.Mission);
                
            }
        }
    }

    public void ShowUnlockFeedback()
    {
        _unlockFeedback.SetActive(true);
    }

    public void HideUnlockFeedback()
    {
        _unlockFeedback.SetActive(false);
    }
}
