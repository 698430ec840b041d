/*
 * Drives a level-up popup: Show fills the labels from App.User, plays a sound and hides the badge,
 * then AnimationEnded either schedules the opening effects or, after Close, hides the popup and
 * raises EventPopUpClosed. The isClosing flag is what lets one end-of-animation callback serve
 * both the opening and the closing tween. The badge and glow callbacks then chain the remaining
 * effects in order.
 */
using System;
using UnityEngine;

public class LevelUpPopup : MonoBehaviour
{
    [SerializeField]
    GameObject _badge;

    [SerializeField]
    UILabel _rankLabel;

    [SerializeField]
    UILabel _levelLabel;

    [SerializeField]
    TweenScale _glow1Tween;

    [SerializeField]
    UILabel _lotteryRewardLabel;

    [SerializeField]
    TweenScale _glow2Tween;

    [SerializeField]
    UILabel _goldRewardLabel;

    [SerializeField]
    GameObject _particleFlare;

    [SerializeField]
    GameObject _particleRing;

    [SerializeField] 
    GameObject _badgeParticles;

    [SerializeField]
    AudioClip _levelUpSound;

    [SerializeField]
    AudioClip _badgeSound;

    AudioSource _audio;

	public Action EventPopUpClosed;
    bool isClosing;
    public void Show()
    {
        // The AudioSource is fetched here, so BadgeAnimationEnded relies on Show having run first.
        _audio = GetComponent<AudioSource>();

        _badge.GetComponent<UITexture>().mainTexture = App.User.BigBadge;
        _rankLabel.text = App.User.Rank;

        // The [FFCC00] and [-] pair is NGUI colour markup that tints only the level number.
        _levelLabel.text = Localization.Get("LevelUpPopUpLevelLabel") + " [FFCC00]" + App.User.Level + "[-]";
        _lotteryRewardLabel.text = "+ " + App.User.LotteryTicketsReward;
        _goldRewardLabel.text = "+ " + App.User.GoldReward;

        isClosing = false;
        gameObject.SetActive(true);

        _audio.PlayOneShot(_levelUpSound);

        _badge.SetActive(false);
    }

    public void Close()
    {
        isClosing = true;
        // Reverses the TweenAlpha; when it finishes, AnimationEnded sees isClosing and hides the
        // popup.
        gameObject.GetComponent<TweenAlpha>().PlayReverse();
    }

    public void AnimationEnded()
    {
        if(isClosing)
        {
            gameObject.SetActive(false);
            if(EventPopUpClosed != null)
            {
                EventPopUpClosed();
            }
        }
        else
        {
            // Invoke looks methods up by name, so renaming any of them breaks this schedule
            // without a compile error: flare at 0.5s, ring and badge at 1s, particles off at 3s.
            Invoke("ShowParticleFlare", 0.5f);
            Invoke("ShowParticleRing", 1f);
            Invoke("ShowBadge", 1f);
            Invoke("DisableParticles", 3f);
        }
    }

    void DisableParticles()
    {
        _particleRing.SetActive(false);
        _particleFlare.SetActive(false);
        _badgeParticles.SetActive(false);
    }

    void ShowParticleFlare()
    {
        _particleFlare.SetActive(true);
    }

    void ShowParticleRing()
    {
        _particleRing.SetActive(true);
    }

    void ShowBadge()
    {
        _badge.SetActive(true);
        _badgeParticles.SetActive(true);
    }

    public void BadgeAnimationEnded()
    {
        _audio.PlayOneShot(_badgeSound);

        _glow1Tween.ResetToBeginning();
        _glow1Tween.PlayForward();
    }

    public void Glow1AnimationEnded()
    {
        _glow2Tween.ResetToBeginning();
        _glow2Tween.PlayForward();
    }
}
