/*
 * Button for a single mission. SetInfo stores the mission, colors earned stars white and the rest
 * black, and sets the image, title and remaining reward. It also highlights the button when its
 * mission is the user's selected level. OnClick raises EventMissionSelected with the stored
 * mission, but only when a listener exists and isPause is true.
 */
using System;
using UnityEngine;


public class MissionButton : MonoBehaviour
{
    [SerializeField]
    private UIWidget _buttonBG;

    [SerializeField]
    private UITexture _image;

    [SerializeField]
    private UISprite _star1;

    [SerializeField]
    private UISprite _star2;

    [SerializeField]
    private UISprite _star3;

    [SerializeField]
    private UILabel _title;

    [SerializeField]
    private UILabel _reward;

    public System.Action<MissionData> EventMissionSelected;

    public MissionData MissionData { get; private set; }

    public void SetInfo(MissionData missionData)
    {
        MissionData = missionData;

        // With NumberOfStars 2, the first two stars are white and the third is black; 0 or any
        // value outside 1–3 makes all three black.
        switch (missionData.NumberOfStars)
        {
            case 1:
                _star1.color = Color.white;
                _star2.color = Color.black;
                _star3.color = Color.black;
                break;

            case 2:
                _star1.color = Color.white;
                _star2.color = Color.white;
                _star3.color = Color.black;
                break;

            case 3:
                _star1.color = Color.white;
                _star2.color = Color.white;
                _star3.color = Color.white;
                break;

            default:
                _star1.color = Color.black;
                _star2.color = Color.black;
                _star3.color = Color.black;
                break;
        }

        _image.mainTexture = missionData.Image;
        _title.text = missionData.Name;
        // 12500 shows as "+12,500" under a culture that uses commas as group separators.
        _reward.text = "+" + string.Format("{0:N0}", missionData.RemaningReward);
        Selected(App.User.Regions.SelectedLevel.UniqueId == missionData.UniqueId);
    }

    public void Selected(bool selected)
    {
        // The selected tint is RGB 155,255,86 scaled to 0–1. Passing false resets to white, which
        // clears an earlier highlight.
        _buttonBG.color = selected ? new Color(155f / 255f, 1f, 86f / 255f) : Color.white;
    }

    protected virtual void OnClick()
    {
        if (EventMissionSelected != null)
        {
            if (!SingleData<UnityCallSDK>.Instance.isPause)
            {
                return;
            }
            EventMissionSelected(MissionData);
        }
    }
}
