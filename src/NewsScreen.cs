/*
 * Displays the news text from remote config, or a localized placeholder when that text is empty,
 * and stores the shown text in PlayerPrefs as read. While enabled it registers BackPressed with
 * the scene's top bar, and raises EventBackPressed when that handler runs.
 */
using System;
using UnityEngine;

public class NewsScreen : UIScreen
{
    public Action EventBackPressed;

    public static bool HasUnreadNews
    {
        get 
        {
            var config = GetConfig();
            if (String.IsNullOrEmpty(config.Text))
                return false;

            // Any stored text that differs from a non-empty config text counts as unread, for
            // example on first run when nothing has been stored yet.
            return LastReadText != config.Text;
        }
    }

    public void BackPressed()
    {
        if (EventBackPressed != null)
            EventBackPressed();
    }

    void Awake()
    {
        _topBar = GameObject.FindObjectOfType<TopBarController>();
    }

    void OnEnable()
    {
        UpdateUI();
        
        _topBar.RegisterBack(BackPressed);
    }

    void OnDisable()
    {
        _topBar.UnregisterBack(BackPressed);
    }

    void OnRemoteConfigChanged()
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        var config = GetConfig();
        if (!String.IsNullOrEmpty(config.Text))
        {
            _newsLabel.text = config.Text;
            // Displaying the text marks it read, so HasUnreadNews turns false until the config
            // text changes.
            LastReadText = config.Text;
        }
        else
        {
            _newsLabel.text = Localization.Get(_emptyText);
            LastReadText = String.Empty;
        }
    }

    static string LastReadText
    {
        get { return PlayerPrefs.GetString("NewsLastReadText", String.Empty); }
        set
        {
            PlayerPrefs.SetString("NewsLastReadText", value);
            PlayerPrefs.Save();
        }
    }

    static Config GetConfig()
    {
        return RemoteConfigWrapper.GetNewsConfig(Config.Default);
    }

    [SerializeField] UILabel _newsLabel;
    [SerializeField] string _emptyText;

    TopBarController _topBar;

    class Config
    {
        public readonly static Config Default = new Config();

        public bool Enabled = false;
        public string Text = String.Empty;
    }
}
