/*
 * Popup that offers free coins for watching a video or for a cross reward. Start fills the fixed
 * localized texts. Show refreshes the costs, enables or dims each offer by whether it is
 * available, and writes the wait time for the cross reward before it shows the screen. PlayVideoAd
 * passes a completion callback to the SDK, and that callback adds coinsPerVideo to the user's soft
 * currency. The success and failure helpers reuse the shared info popup from the ScreenController.
 */
using UnityEngine;

public class FreeCoinsPopUp : UIScreen {
    [SerializeField]
    UILabel _title;

    [SerializeField, Header("Headers")]
    UISprite _videoAdSprite, _crossRewardSprite;

    [SerializeField]
    Color _spriteColorIfEnabled, _spriteColorIfDisabled;

    [SerializeField]
    UILabel _videoAdLabel, _crossRewardLabel;

    [SerializeField, Header("Costs")]
    UILabel _videoAdCost, _crossRewardCost;

    [SerializeField]
    UISprite _videoAdDarken, _crossRewardDarken;

    [SerializeField, Header("Buttons")]
    UIButton _videoAdBtn;

    [SerializeField]
    UIButton _crossRewardBtn;

    [SerializeField]
    UILabel _videoAdBtnText, _crossRewardBtnText;

    private void Start() {
        _title.text = Localization.Get("ButtonFreeCoinsFree") + " " + Localization.Get("ButtonFreeCoinsCoins");

        _videoAdBtnText.text = Localization.Get("RewardWatchVideo");
        _crossRewardBtnText.text = Localization.Get("RewardPlayWarMachines");
    }

    public override void Show() {
        // n0 adds group separators and no decimals, so 5000 shows as 5,000 under an English
        // culture.
        _videoAdCost.text = string.Format("{0:n0}", FreeCoinsConfig.coinsPerVideo);
        _crossRewardCost.text = string.Format("{0:n0}", FreeCoinsConfig.coinsPerCrossReward);

        // The video offer is always treated as available; only the cross reward is checked.
        bool isVideoAdEnabled = true;
        bool isCrossRewardEnabled = CrossRewards.IsAvailable();

        _videoAdBtn.isEnabled = isVideoAdEnabled;
        _crossRewardBtn.isEnabled = isCrossRewardEnabled;

        _videoAdSprite.color = isVideoAdEnabled ? _spriteColorIfEnabled : _spriteColorIfDisabled;
        _crossRewardSprite.color = isCrossRewardEnabled ? _spriteColorIfEnabled : _spriteColorIfDisabled;

        _videoAdLabel.text = isVideoAdEnabled ? Localization.Get("RewardAvailable") : Localization.Get("RewardNotAvailable");

        // An unavailable offer gets a half-transparent darkening overlay.
        _videoAdDarken.alpha = isVideoAdEnabled ? 0 : 0.5f;
        _crossRewardDarken.alpha = isCrossRewardEnabled ? 0 : 0.5f; 
        if(isCrossRewardEnabled) {
            _crossRewardLabel.text = Localization.Get("RewardAvailable");
        } else {
            // Hours are rounded up: 1.2 hours left shows 2 with the plural text, and 0.5 hours
            // shows 1 with the singular text.
            int hoursLeft = Mathf.CeilToInt((float) CrossRewards.TimeUntilAvailable().TotalHours);
            if(hoursLeft <= 1)
                _crossRewardLabel.text = string.Format(Localization.Get("RewardAvailableLaterSingular"), hoursLeft);
            else
                _crossRewardLabel.text = string.Format(Localization.Get("RewardAvailableLaterPlural"), hoursLeft);
        }

        // Base Show runs last, after every label and state has been set.
        base.Show();
    }

    public void PlayWarMachines() {
    }

    public void PlayVideoAd() {
        // The callback always reports the video as watched.
        SingleData<UnityCallSDK>.Instance.Diamon_Free(() => { OnVideoAdFinished( true); });
    }

    void OnVideoAdFinished(bool hasWatched) {
        if(hasWatched) {
            App.User.SoftCurrency += FreeCoinsConfig.coinsPerVideo;
            DialogMgr._Instance.ShowDialog("获得500金币");
            return;
        }

        PopupVideoFailed();
    }

    void ClearInfoPopupActions() {
        // Removes the PlayVideoAd handler that PopupVideoWatched added, so a later use of the
        // shared popup does not start another video.
        FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>().EventButtonPressed -= this.PlayVideoAd;
    }

    void PopupVideoFailed() {
        InfoPopupScreen popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        // The popup is shown first, and Setup then fills its texts.
        popup.Show();
        popup.Setup(Localization.Get("PopupFreeCoinsFailureTitle"), Localization.Get("PopupFreeCoinsFailureMessage"), Localization.Get("PopupButtonOK"));
    }

    void PopupVideoWatched() {
        InfoPopupScreen popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        popup.Show();
        string message = string.Format(Localization.Get("PopupFreeCoinsSuccessMessage"), FreeCoinsConfig.coinsPerVideo);
        popup.Setup(Localization.Get("PopupFreeCoinsSuccessTitle"), message, Localization.Get("PopupButtonOK"), Localization.Get("PopupFreeCoinsSuccessWatchOneMore"));
        // The second button plays another video, and both buttons also run ClearInfoPopupActions.
        popup.EventButtonPressed += this.PlayVideoAd;
        popup.EventButtonPressed += this.ClearInfoPopupActions;
        popup.EventCancelPressed += this.ClearInfoPopupActions;
    }

    void OnClick() {
        Hide();
    }
}
