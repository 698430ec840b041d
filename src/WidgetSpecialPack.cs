using System;
using UnityEngine;

public class WidgetSpecialPack : MonoBehaviour
{
    [SerializeField]
    private UILabel specialPackTimeLabel;

    private bool hasExpired;

    public bool Visible
    {
        set
        {
            NGUITools.SetActive(gameObject, value);

            if (value)
            {
                SetupSpecialPack();
            }
        }
    }

    /// <summary>
    /// True only while a user exists, Regions.Top.Number is above zero, the saved bought flag is
    /// still 0 and the countdown has not run out.
    /// </summary>
    public bool CanDisplayStarterPack
    {
        get
        {
            if (!App.IsValid || App.User == null)
            {
                return false;
            }

            return App.User.Regions.Top.Number > 0 &&
              PlayerPrefs.GetInt(NotificationsWrapper.SpecialPackBoughtSaveKey, 0) == 0 &&
              !this.hasExpired;
        }
    }

    private DateTime specialPackInitialTime;
    private DateTime specialPackEndTime;

    public event Action onExpired;

    public void UpdateTimeLabel()
    {
        TimeSpan remainingTime;
        if (SpecialPackElapsedTime(out remainingTime))
        {
            SetSpecialPackRemainingTime(remainingTime);
        }

        else
        {
            // hasExpired makes onExpired fire at most once, even though UpdateTimeLabel keeps
            // being called after expiry.
            if (!this.hasExpired)
            {
                this.hasExpired = true;

                if (onExpired != null)
                {
                    onExpired();
                }
            }
        }
    }

    /// <summary>
    /// Gets the time in which the special pack was first shown, then adds the special pack duration to it, saving
    /// the DateTime object in specialPackEndTime variable.
    /// </summary>
    public void SetupSpecialPack()
    {
        // The first display time is written only once, so restarts or showing the widget again do
        // not reset the countdown.
        if (!PlayerPrefs.HasKey(NotificationsWrapper.FirstDisplayDateTimeSaveKey))
        {
            // Saved as culture-formatted short date and time, which drops seconds; TryParse reads
            // it back using the current culture.
            PlayerPrefs.SetString(
              NotificationsWrapper.FirstDisplayDateTimeSaveKey,
              DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            PlayerPrefs.Save();
        }

        DateTime time;
        if (DateTime.TryParse(PlayerPrefs.GetString(NotificationsWrapper.FirstDisplayDateTimeSaveKey, string.Empty), out time))
        {
            specialPackEndTime = time.AddHours(NotificationsWrapper.SpecialPackDurationHours);
        }

        else
        {
            // An unreadable saved value sets the end to MinValue, so the offer counts as expired
            // at once.
            specialPackEndTime = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Uses the saved special pack end time to calculate the remaining time
    /// of the special pack offer. If offer has not expired, timeSpan has the remaining time.
    /// </summary>
    /// <returns><c>true</c> if the special pack is still valid.</returns>
    /// <param name="timeSpan">Time span.</param>
    private bool SpecialPackElapsedTime(out TimeSpan timeSpan)
    {
        timeSpan = TimeSpan.Zero;
        if (DateTime.Now > specialPackEndTime)
        {
            return false;
        }

        timeSpan = specialPackEndTime - DateTime.Now;
        return true;
    }

    private void SetSpecialPackRemainingTime(TimeSpan timeSpan)
    {
        // Three or more days show whole days only; below that hours are not wrapped at 24, e.g.
        // 93784 s gives "26:03:04".
        if (timeSpan.Days > 2)
        {
            specialPackTimeLabel.text = timeSpan.Days + " days";
        }

        else
        {
            float seconds = (float)timeSpan.TotalSeconds;
            specialPackTimeLabel.text = string.Format(
              "{0:00}:{1:00}:{2:00}",
              Mathf.FloorToInt(seconds/3600),
              Mathf.FloorToInt(seconds/60)%60,
              Mathf.FloorToInt(seconds)%60);
        }
    }
}
