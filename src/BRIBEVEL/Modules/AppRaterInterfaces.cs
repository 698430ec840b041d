using System;

namespace BRIBEVEL.Modules
{
    /// <summary>
    /// The game's own rating popup, shown by AppRater instead of the native one.
    /// </summary>
    public interface IAppRaterPopup
    {
        void Show();
        void Hide();
        void SetupReviewLayout();
        void RegisterYesCallback(Action yesAction);
        void RegisterNoCallback(Action noAction);
        void UnregisterYesCallback(Action yesAction);
        void UnregisterNoCallback(Action noAction);
    }

    public interface IAppRaterAnalytics
    {
        void OnReviewPopupShown(bool showCustomPopup);
        void OnReviewOptionSelected(string option);
    }

    public interface IAppRaterRemoteConfig
    {
        AppRater.Config GetAppRaterConfig(AppRater.Config defaultConfig);
    }
}
