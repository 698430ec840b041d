/*
 * Mission-failed screen that shows the cause of failure and the retry price, opens an airplane
 * offer, and turns button presses into the Continue, Restart and Retry events.
 */
using System;
using UnityEngine;

public class MissionFailScreen : UIScreen
{
	[SerializeField]
	private UILabel   _retryPriceLabel;
    [SerializeField]
    private UIButton  _retryButton;
    [SerializeField]
    private UILabel   _causeLabel;
    [SerializeField]
    private AirplaneOffer _offerScreen;
    [SerializeField]
    private GameObject   _retryGroup;
    [SerializeField]
    private GameObject   _noRetryGroup;

	public Action       EventContinue;
	public Action       EventRestartMission;
    public Action       EventRetryMission;

	public void Show(int restartPrice, bool retry, string cause)
	{
		if(_retryPriceLabel != null)
			_retryPriceLabel.text = restartPrice.ToString();
        // The retry and no-retry groups are switched only when a retry button is assigned.
        if(_retryButton != null)
        {
            _retryGroup.gameObject.SetActive(retry);
            _noRetryGroup.gameObject.SetActive(!retry);
        }
        
        _causeLabel.text = cause;
        base.Show();

        _offerScreen.ShowOffer();
        // Buying from the offer restarts the mission; Hide removes this handler again.
        _offerScreen.EventBought += RestartMission;
	}

    public override void Hide()
    {
        _offerScreen.EventBought -= RestartMission;
        base.Hide();
    }

    public void Continue()
	{
		// Each action fires only while someone listens and the SDK singleton reports a pause.
		if(EventContinue != null && SingleData<UnityCallSDK>.Instance.isPause)
			EventContinue();
	}
	
	public void RestartMission()
	{
		if(EventRestartMission != null && SingleData<UnityCallSDK>.Instance.isPause)
			EventRestartMission();
	}

	public void RetryMission()
	{
		if(EventRetryMission != null && SingleData<UnityCallSDK>.Instance.isPause)
			EventRetryMission();
	}

	private void Awake()
	{
		// Escape is bound on this object, and OnClick sends a click on it to Continue.
		UIKeyBinding keyBinding = gameObject.AddComponent<UIKeyBinding>();
		if (keyBinding != null)
		{
			keyBinding.keyCode = KeyCode.Escape;
		}
	}

	private void OnClick()
	{
        Continue();
	}
}
