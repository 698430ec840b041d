/*
 * Manages a video-reward panel. A PlayerPrefs counter decides when the panel shows: each completed
 * mission decrements it, and when it reaches zero the panel appears and the counter resets to the
 * ads mission interval. When a watched video finishes, the user's reward flag is set. On enable,
 * the panel shows either its checked, played look or a playable button with a tween.
 */
using UnityEngine;

public class VideoPlayer : MonoBehaviour
{
	[SerializeField]
	private GameObject _playButton;
	[SerializeField]
	private UILabel _percentageLabel;
	[SerializeField]
	private UISprite _spriteIconSurvey;
	[SerializeField]
	private UISprite _spriteIconVideoAd;
	[SerializeField]
	private UITweener _whiteBoxTween;
	[SerializeField]
	private UISprite _checkMark;
	private int _videoCounter;
	private const string _kCounter = "kVideoCounter";

	private void OnEnable()
	{
		// Reads 0 when the key was never saved, so the first check shows the panel.
		_videoCounter = PlayerPrefs.GetInt(_kCounter);
		Debug.Log("_videoCounter = " + _videoCounter);
		// Example: a bonus of 0.25 displays "+25%".
		_percentageLabel.text = "+" + Mathf.RoundToInt(App.Ads.VideoBonusPercentage * 100f) + "%";
		Debug.Log("App.User.VideoRewardAvailable = " + App.User.VideoRewardAvailable);
		if (App.User.VideoRewardAvailable)
		{
			// Reward already earned: the button is disabled and hidden, and labels turn white.
			SetState(false);
			_checkMark.alpha = 1f;
		}
		else
		{
			SetState(true);
			_whiteBoxTween.ResetToBeginning();
			_whiteBoxTween.PlayForward();
			_checkMark.alpha = 0f;
		}
	}

	public void Play()
	{
		SingleData<UnityCallSDK>.Instance.Resurgence(delegate
		{
			videoHasFinished(true);
		});
	}

	private void SetState(bool state)
	{
		_playButton.GetComponent<UIButton>().enabled = state;
		// Hides the button with alpha instead of deactivating it, so the object stays in the
		// hierarchy.
		_playButton.GetComponent<UISprite>().alpha = state ? 1f : 0f;
		float shade = state ? 0f : 1f;
		Color color = new Color(shade, shade, shade);
		foreach (UILabel label in gameObject.GetComponentsInChildren<UILabel>())
		{
			label.color = color;
		}
	}

	public bool canShow()
	{
		bool result = false;
		// Returns true only when the counter is spent; it does not reset the counter, which Show
		// does.
		if (_videoCounter <= 0)
		{
			result = true;
		}
		else if (App.User.HasCompletedMission)
		{
			// Clears the flag so one completed mission lowers the counter once, even if Show runs
			// after this.
			App.User.HasCompletedMission = false;
			_videoCounter--;
			SaveVideoCounter();
		}
		return result;
	}

	public void Show()
	{
		if (_videoCounter <= 0)
		{
			gameObject.SetActive(true);
			// Example: with an interval of 3, three later completed missions bring the counter
			// back to 0 and the panel shows again.
			_videoCounter = App.Ads.MissionsInterval;
			Debug.Log("_videoCounter = " + _videoCounter);
			SaveVideoCounter();
		}
		else if (App.User.HasCompletedMission)
		{
			App.User.HasCompletedMission = false;
			_videoCounter--;
			SaveVideoCounter();
		}
	}

	private void SaveVideoCounter()
	{
		PlayerPrefs.SetInt(_kCounter, _videoCounter);
		PlayerPrefs.Save();
	}

	private void videoHasFinished(bool hasWatched)
	{
		// Only true ever reaches this method from Play, and false leaves the state unchanged.
		if (hasWatched)
		{
			App.User.VideoRewardAvailable = true;
			_checkMark.alpha = 1f;
		}
	}
}
