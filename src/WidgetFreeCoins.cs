/*
 * Shows a free-coins reward popup when the app starts, regains focus or resumes, if
 * `CrossRewards.IsAvailable()` is true. Each trigger restarts one delayed coroutine. After a
 * second it waits for the shared info popup to be free, fills it with localized text and hooks
 * `CollectReward` to its button. `CollectReward` then grants the coins, moves the next
 * availability to the following midnight and unhooks itself.
 */
using System;
using UnityEngine;
using System.Collections;
using BRIBEVEL;


public class WidgetFreeCoins : MonoBehaviour
{
    public bool Visible
    {
        set
        {
            NGUITools.SetActive(gameObject, value);
        }
    }
    private void Start()
    {
        PopupShowRewards();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus == true)
        {
            PopupShowRewards();
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused == false)
        {
            PopupShowRewards();
        }
    }

    public void PopupChooseMethod()
    {
        FindObjectOfType<ScreenController>().GetScreen<FreeCoinsPopUp>().Show();
    }

    void PopupShowRewards()
    {
        if (CrossRewards.IsAvailable())
        {
            // A resume sends both focus and unpause: the popup is set up once.
            StopAllCoroutines();
            StartCoroutine(DoPopupShowRewardsDelayed());
        }
    }

    /// <summary>
    /// Waits one second and until the info popup holds no other question, then shows it with the
    /// coin amount formatted into the localized message.
    /// </summary>
    IEnumerator DoPopupShowRewardsDelayed()
    {

        yield return new WaitForSeconds(1);

        InfoPopupScreen screen = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        // Polls once per frame until no other message occupies the shared popup, so this message
        // never overwrites one already shown.
        while (screen.IsActive())
        {
            yield return null;
        }
        screen.Show();

        string message = string.Format(Localization.Get("PopupFreeCoinsSuccessMessage"), FreeCoinsConfig.coinsPerCrossReward);

        screen.Setup(Localization.Get("PopupFreeCoinsSuccessTitle")
            , message
            , Localization.Get("PopupButtonOK"));

        // The handler is attached only after setup, so stopping the coroutine earlier leaves no
        // pending reward.
        screen.EventButtonPressed += CollectReward;
    }

    void CollectReward()
    {
        DateTime now = AppDateTime.UtcNow;

        // Drops the time of day, e.g. 14:30 on the 5th gives 00:00 on the 6th.
        CrossRewards.NextDateCrossRewardIsAvailable = new DateTime(now.Year, now.Month, now.Day).AddDays(1);

        App.User.SoftCurrency += FreeCoinsConfig.coinsPerCrossReward;

        InfoPopupScreen screen = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();

        // Removes the handler added in the coroutine, so later presses on that popup do not credit
        // coins again.
        screen.EventButtonPressed -= CollectReward;
    }
}
