using System;
using BRIBEVEL.Core;

/// <summary>
/// Compares the cloud copy of the save with the local game. When the cloud copy is further on
/// (a higher level) the player is asked whether to restore it; otherwise the local game is
/// uploaded.
/// </summary>
public static class CloudSaveUI
{
    /// <summary>
    /// Shows the question in its InfoPopupScreen. While it is unset the cloud copy is not offered
    /// and nothing is uploaded.
    /// </summary>
    public static ScreenController PopupScreenController { private get; set; }

    public static void CheckCloudProgress()
    {
        var cloud = App.CloudSave;
        if (!cloud || App.User == null)
        {
            return;
        }
        int cloudLevel = cloud.StoredLevel;
        if (cloudLevel <= App.User.Level)
        {
            App.UploadLocalData();
            return;
        }
        if (!PopupScreenController)
        {
            return;
        }

        string cloudSave = cloud.StoredSave;
        var popup = PopupScreenController.GetScreen<InfoPopupScreen>();
        Action restore = null, keepLocal = null;
        restore = () =>
        {
            popup.EventButtonPressed -= restore;
            popup.EventCancelPressed -= keepLocal;
            App.RestoreGame(SaveObject.FromBase64String(cloudSave));
        };
        keepLocal = () =>
        {
            popup.EventButtonPressed -= restore;
            popup.EventCancelPressed -= keepLocal;
            App.UploadLocalData(true);
        };
        popup.Show();
        popup.Setup(Localization.Get("PopupTitleCloudSave"), string.Format(Localization.Get("PopupCloudSaveNewer"), cloudLevel), InfoPopupScreen.PopupButtonNo, InfoPopupScreen.PopupButtonYes);
        popup.EventButtonPressed += restore;
        popup.EventCancelPressed += keepLocal;
    }
}
