/*
 * Result screen for a won mission. Show first reports progress through UnityCallSDK, tracking each
 * mission name's first win in PlayerPrefs. It then plays audio, reveals stars with staggered
 * sounds, starts delayed reward counters and animates the XP bar from the previous total to the
 * new one with floating gain labels. When the XP animation ends, either the level-up popup opens
 * or the continue button appears. If the popup opens, the button appears only after the popup
 * closes. DoubleReward, Continue and OnClick act only while isPause is true, and DoubleReward
 * reuses the reward saved by Show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;


public class MissionCompleteScreen : UIScreen
{
    [SerializeField]
    private AnimatedNumericalText _reward;

    [SerializeField]
    private UIWidget _star1;

    [SerializeField]
    private UIWidget _star2;

    [SerializeField]
    private UIWidget _star3;

    [SerializeField]
    private GameObject _videoReward;

    [SerializeField]
    private AnimatedNumericalText _videoRewardLabel;

    [SerializeField]
    private UITexture _smallBadge;

    [SerializeField]
    private GameObject _badgeHighlight;

    [SerializeField]
    private UILabel _rankLabel;

    [SerializeField]
    private UIProgressBar _xpBar;

    [SerializeField]
    private GameObject _xpGainedLabel;

    [SerializeField]
    private GameObject _blockingPanel;

    [SerializeField]
    private LevelUpPopup _levelUpPopup;

    [SerializeField]
    private GameObject _continueButton;

    [SerializeField]
    private GameObject _xpBackgroundBar;

    [SerializeField]
    private List<XpGainedLabel> _xpGainedLabels;

    private int _xpLabelIndex;

	private int _currentLevel;

	private float _xpBarWidth;

	private Transform _rootTransform;

    [SerializeField]
    private AudioClip _victorySound;

    private AudioSource _audio;

    public System.Action EventContinue;

    public GameObject btn;

    private int videoRewardAmount;
    private int xp;
    private int oldXP;
    private int reward_Double;

    private void Start()
    {
        // Caches the root transform and bar width so ShowXpLabel can place labels in root units.
        _rootTransform = NGUITools.FindInParents<UIRoot>(transform).transform;
        Vector2 localSize = _xpBackgroundBar.GetComponent<UIWidget>().localSize;
        _xpBarWidth = localSize.x;
    }
    public void Show(bool star1, bool star2, bool star3, int reward, int videoReward, int previousXP, int xpReward)
    {
        base.Show();
        // Zero means this mission name has no first-win report yet. "WinGamePlayerNum" is
        // therefore sent once per name, while "WinGameOverNum" is sent on every win.
        if (PlayerPrefs.GetInt("WinGamePlayer_Num"+UnityCallSDK.missionName)==0)
        {
            PlayerPrefs.SetInt("WinGamePlayer_Num" + UnityCallSDK.missionName, 1);
            UnityCallSDK.U3dCallSDKGameProgress("WinGamePlayerNum", App.User.Regions.SelectedLevel.Region.Title+UnityCallSDK.missionName);
        }
        UnityCallSDK.U3dCallSDKGameProgress("WinGameOverNum", App.User.Regions.SelectedLevel.Region.Title+"_"+ UnityCallSDK.missionName);
        _audio = GetComponent<AudioSource>();
        _audio.Play();

        // The bools add up as 0 or 1 each. Star1 and star3 true gives 2, which lights the first
        // two widgets. A total of zero matches no case and leaves the widgets as they were.
        switch (System.Convert.ToInt32(star1) + System.Convert.ToInt32(star2) + System.Convert.ToInt32(star3))
        {
            case 1:
                _star1.gameObject.SetActive(true);
                _star1.GetComponent<AudioSource>().PlayDelayed(0.2f);//音效
                _star2.gameObject.SetActive(false);
                _star3.gameObject.SetActive(false);
                break;

            case 2:
                _star1.gameObject.SetActive(true);
                _star1.GetComponent<AudioSource>().PlayDelayed(0.2f);
                _star2.gameObject.SetActive(true);
                _star2.GetComponent<AudioSource>().PlayDelayed(0.3f);
                _star3.gameObject.SetActive(false);
                break;

            case 3:
                _star1.gameObject.SetActive(true);
                _star1.GetComponent<AudioSource>().PlayDelayed(0.2f);
                _star2.gameObject.SetActive(true);
                _star2.GetComponent<AudioSource>().PlayDelayed(0.3f);
                _star3.gameObject.SetActive(true);
                _star3.GetComponent<AudioSource>().PlayDelayed(0.4f);
                break;
        }

        oldXP = previousXP;
        xp = xpReward;
        videoRewardAmount = videoReward;
        reward_Double = reward;
        Debug.Log("oldXP = "+oldXP+"        videoRewardAmount = "+videoRewardAmount+"\t\t\treward = "+reward_Double);

            // Both counters reset to 0 and stay hidden until their coroutines reveal them.
            _reward.SetNonAnimatedValue(0);
            _reward.gameObject.SetActive(false);
            StartCoroutine(Animate(reward));
            if (videoReward > 0)
            {
                _videoReward.SetActive(true);
                _videoRewardLabel.SetNonAnimatedValue(0);
                _videoRewardLabel.gameObject.SetActive(false);
                StartCoroutine(AnimateVideoReward(videoReward));
            }
            else
            {
                _videoReward.SetActive(false);
            }

        _blockingPanel.SetActive(false);
		_continueButton.SetActive(false);
		// Resetting _currentLevel to 0 makes the next SetupXPValues refresh the rank and badge
		// without turning on the highlight.
		_currentLevel = 0;
		SetupXPValues(previousXP);
		StartCoroutine(StartXPAnimation(previousXP, xpReward));
	}

    public void DoubleReward()
    {
        if (SingleData<UnityCallSDK>.Instance.isPause)
        {
            // Inside the callback, the reward is credited again, the counter is animated to twice
            // the reward, and btn is hidden.
            SingleData<UnityCallSDK>.Instance.Resurgence(delegate
            {
                App.User.SoftCurrency += reward_Double;
                StartCoroutine(Animate(reward_Double + reward_Double));
                btn.SetActive(false);
            });
        }
    }

    public void DisableBadgeHighlight()
    {
        _badgeHighlight.SetActive(false);
    }

	private float SetupXPValues(float xp)
	{
		// The rank text and badge change only when the level computed from XP differs from the
		// cached one. The highlight appears only on changes after the first.
		int level = App.User.LevelFromXP((int)xp);
		if (level != _currentLevel)
		{
            _rankLabel.text = Localization.Get(App.User.RankForXP((int)xp)) + " [FFCC00]" + Localization.Get("LevelUpPopUpLevelLabel") + " " + App.User.LevelFromXP((int)xp)+"[-]";
            _smallBadge.mainTexture = App.User.SmallBadgeForXP((int)xp);
			if (_currentLevel != 0)
			{
				_badgeHighlight.SetActive(true);
			}
			_currentLevel = level;
		}
		// The returned fill fraction lets callers place XP labels at the bar's edge.
		float value = App.User.ProgressForXP(xp);
		_xpBar.value = value;
		return value;
	}

	private IEnumerator StartXPAnimation(int previousXP, int xpReward)
	{
		yield return new WaitForSeconds(1f);
        
        _xpLabelIndex = 0;
		// Each step targets 1/60 s, with an increment of xpReward/60. For 120 XP this gives 2 per
		// step, spreading the gain over about 60 steps, or at least about a second.
		float timeInterval = 0.016666668f;
		float increment = xpReward * timeInterval;
		StartCoroutine(UpdateXpProgress(increment, timeInterval, previousXP, previousXP + xpReward));
    }

	private XpGainedLabel GetLabel()
	{
		int count = _xpGainedLabels.Count;
		if (count == 0)
		{
			return null;
		}
		// Labels are reused round-robin; _xpLabelIndex restarts at 0 for each animation.
		return _xpGainedLabels[_xpLabelIndex++ % count];
	}

	private void ShowXpLabel(float xpGiven, float percentage)
	{
		XpGainedLabel label = GetLabel();
		if (label != null)
		{
			float barX = _xpBackgroundBar.transform.position.x;
			float rootScale = _rootTransform.localScale.x;
			// The label goes 10 units past the filled end. With barStart -200, width 400 and a
			// fraction of 0.5, that puts it at 10.
			float barStart = barX / rootScale;
			float fillWidth = _xpBarWidth * percentage;
			float labelX = barStart + fillWidth + 10f;
			label.Show(Mathf.RoundToInt(xpGiven), labelX);
		}
	}

	private IEnumerator UpdateXpProgress(float increment, float timeInterval, float currentXp, float finalXP)
	{
		float xpGiven = 0f;
		float value = 0f;
        // A label appears after each tenth of the total gain, rounded up. For 95 XP that is every
        // 10 XP.
        float valueToShow = Mathf.Ceil((finalXP - currentXp) / 10f);
        // Stops within 0.1 below the target or past it; since increment is reward/60, the float
        // sum ends near it after 60 steps. A zero reward never enters the loop.
        while (finalXP - currentXp > 0.1f)
		{
			currentXp += increment;
			value = SetupXPValues(currentXp);
			xpGiven += increment;
			if (xpGiven >= valueToShow)
			{
				ShowXpLabel(xpGiven, value);
				xpGiven = 0f;
			}
			yield return new WaitForSeconds(timeInterval);
		}
		// Any leftover gain after the loop gets one more label if it rounds to at least 1.
		if (Mathf.RoundToInt(xpGiven) > 0)
		{
			ShowXpLabel(xpGiven, value);
		}
		OnXPAnimationEnd();
	}

	private void OnXPAnimationEnd()
	{
		if (App.User.LeveledUp)
		{
			_levelUpPopup.EventPopUpClosed += LevelUpPopupClosed;
			_levelUpPopup.Show();
			// The flag is cleared once the popup is shown, so a later screen does not show it
			// again.
			App.User.LeveledUp = false;
		}
		else
		{
			_continueButton.SetActive(true);
		}
	}

    private void LevelUpPopupClosed()
	{
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }
        // When isPause is false, the handler stays subscribed and the continue button stays
        // hidden.
        _levelUpPopup.EventPopUpClosed -= LevelUpPopupClosed;
		_continueButton.SetActive(true);
	}

    private IEnumerator Animate(int reward)
    {
        // The reward counter appears only after 2 seconds, matching the video reward counter's
        // delay.
        yield return new WaitForSeconds(2f);
        _reward.gameObject.SetActive(true);
        Debug.Log("奖金："+reward);
        _reward.SetValue(reward, 1f);
    }

    private IEnumerator AnimateVideoReward(int reward)
    {
        yield return new WaitForSeconds(2f);
        _videoRewardLabel.gameObject.SetActive(true);
        _videoRewardLabel.SetValue(reward, 1f);
    }
    public void Continue()
	{
        if (EventContinue != null)
        {
            if (!SingleData<UnityCallSDK>.Instance.isPause)
            {
                return;
            }
            EventContinue();
        }
	}

    private void Awake()
    {
        // The key binding lets Escape act as a click on this screen, which reaches OnClick.
        UIKeyBinding keyBinding = gameObject.AddComponent<UIKeyBinding>();
        if (keyBinding != null)
        {
            keyBinding.keyCode = KeyCode.Escape;
        }
    }

    private void OnClick()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }
        // An open level-up popup is closed first; only the next click continues.
        if (_levelUpPopup.gameObject.activeInHierarchy)
        {
            _levelUpPopup.Close(); return;
        }
        Continue();
    }
}
