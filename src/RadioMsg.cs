using UnityEngine;

/// <summary>
/// One radio message of an objective: a localization key (or text already localized) shown on the
/// HUD for a number of seconds.
/// </summary>
public class RadioMsg : ScriptableObject
{
    [SerializeField]
    private string _text;
    [SerializeField]
    private float _seconds;
    [SerializeField]
    private bool _pilot;
    [SerializeField]
    private bool _radarAlert;
    [SerializeField]
    private bool _objective;
    [SerializeField]
    private bool _localized;

    /// <summary>
    /// The last flag says the text is already localized (PassengersObjective formats it itself).
    /// </summary>
    public void Init(string text, float seconds, bool pilot, bool radarAlert, bool objective, bool localized)
    {
        _text = text;
        _seconds = seconds;
        _pilot = pilot;
        _radarAlert = radarAlert;
        _objective = objective;
        _localized = localized;
    }

    public string Text
    {
        get { return _localized ? _text : Localization.Get(_text); }
    }

    public float Seconds
    {
        get { return _seconds; }
    }

    public bool RadarAlert
    {
        get { return _radarAlert; }
    }
}
