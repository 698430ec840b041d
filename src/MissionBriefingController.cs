/*
 * Mission briefing screen. Setup fills the title, summary, star objectives, remaining rewards,
 * star checks, image and XP line. It also stores the mission name in UnityCallSDK.missionName,
 * which MissionCompleteScreen later uses in its progress keys. For a mission that is not ready,
 * the play button stays hidden and the screen subscribes to the download status's ready event.
 * OnDownloadFinished reveals the play button when the finished mission is the selected one, and
 * Hide removes the subscription. Accpet moves on to airplane selection only while isPause is true.
 */
using UnityEngine;


public class MissionBriefingController : UIScreen
{
    [SerializeField]
    private UILabel _titleLabel;

    [SerializeField]
    private UILabel _descriptionLabel;

    [SerializeField]
    private UILabel _star1DescriptionLabel;

    [SerializeField]
    private UILabel _star2DescriptionLabel;

    [SerializeField]
    private UILabel _star3DescriptionLabel;

    [SerializeField]
    private UILabel _reward1Label;

    [SerializeField]
    private UILabel _reward2Label;

    [SerializeField]
    private UILabel _reward3Label;

    [SerializeField]
    private UISprite _star1Check;

    [SerializeField]
    private UISprite _star2Check;

    [SerializeField]
    private UISprite _star3Check;

    [SerializeField]
    private UITexture _texture;

    [SerializeField]
    private UILabel _xpReward;

    [SerializeField]
    private MissionDownloadStatus _downloadStatus;

    [SerializeField]
    private GameObject _playButton;

    private MissionData _selectedMission;

    public void Setup(MissionData mission)
    {
        _selectedMission = mission;
        // A ready mission clears the download status's selected mission and shows play at once.
        if (mission.IsReady)
        {
            _downloadStatus.SelectedMission = null;
            _playButton.SetActive(true);
        }
        else
        {
            _playButton.SetActive(false);
            // This subscription is removed either by Hide or when the selected mission finishes
            // downloading.
            _downloadStatus.EventMissionIsReady += OnDownloadFinished;
            _downloadStatus.SelectedMission = mission;
        }

        _titleLabel.text = mission.Name;
        _descriptionLabel.text = mission.Summary;
        UnityCallSDK.missionName = mission.Name;
        _star1DescriptionLabel.text = Localization.Get("MissionSelectObjectiveStar1");
        _star2DescriptionLabel.text = Localization.Get("MissionSelectObjectiveStar2");
        _star3DescriptionLabel.text = Localization.Get("MissionSelectObjectiveStar3");

        // These flags are true when the star is still to be earned; completed stars show a reward
        // of 0.
        bool star1Open = !mission.Star1IsCompleted;
        bool star2Open = !mission.Star2IsCompleted;
        bool star3Open = !mission.Star3IsCompleted;

        // The fixed reward is always added on the first label. With Star1Reward 100 and
        // FixedReward 50, it shows "150" while star 1 is open and "50" once it is earned. N0 adds
        // group separators.
        _reward1Label.text = string.Format("{0:N0}", (star1Open ? mission.Star1Reward : 0) + mission.FixedReward);
        _reward2Label.text = string.Format("{0:N0}", star2Open ? mission.Star2Reward : 0);
        _reward3Label.text = string.Format("{0:N0}", star3Open ? mission.Star3Reward : 0);

        _star1Check.gameObject.SetActive(mission.Star1IsCompleted);
        _star2Check.gameObject.SetActive(mission.Star2IsCompleted);
        _star3Check.gameObject.SetActive(mission.Star3IsCompleted);

        _texture.mainTexture = mission.Image;

        // Once xpAwarded is set, only the fixed XP is offered. With XpReward 200 and FixedXpReward
        // 20, the line shows +220 the first time and +20 afterwards.
        int xp = mission.xpAwarded ? mission.FixedXpReward : mission.XpReward + mission.FixedXpReward;
        if (xp > 0)
        {
            _xpReward.gameObject.SetActive(true);
            _xpReward.text = "+" + xp + " XP";
        }
        else
        {
            _xpReward.gameObject.SetActive(false);
        }
    }

    public override void Hide()
    {
        _downloadStatus.EventMissionIsReady -= OnDownloadFinished;
        base.Hide();
    }

    private void OnDownloadFinished(MissionData mission)
    {
        // When another mission finishes, the subscription stays so the selected one can still
        // enable play.
        if (mission == _selectedMission)
        {
            _playButton.SetActive(true);
            _downloadStatus.EventMissionIsReady -= OnDownloadFinished;
        }
        else
        {
            Debug.Log("[AssetsDownlo  ad] Downloaded mission is not the currently selected one");
        }
    }

    private bool CanShowVideoTab()
    {
        // The age flag is fixed at true, so the result reduces to HasAskedForRating or
        // VideoRewardAvailable.
        bool isPlayerOfTheRequiredAge = true;
        bool hasAskedForRating = App.HasAskedForRating;
        bool videoRewardAvailable = App.User.VideoRewardAvailable;
        return (isPlayerOfTheRequiredAge && hasAskedForRating) || videoRewardAvailable;
    }
    public void Accpet()
    {
        // While isPause is false, the press is ignored.
        if (SingleData<UnityCallSDK>.Instance.isPause)
        {
            App.GotoAirplaneSelect();
        }
    }
}
