/*
 * Configures a popup as either a single-button notice or a two-button choice, passes presses on to
 * the subscriber callbacks, and hides itself. Each Setup overload resets both auto-hide flags to
 * true, so LeftButtonAutoHide or RightButtonAutoHide must be set after Setup to keep the popup
 * open on a press. All handlers act only while UnityCallSDK's isPause is true.
 */
using System;
using UnityEngine;
/// <summary>
/// Info popup needs to be used for dialog or popup
/// </summary>
public class InfoPopupScreen : UIScreen
{
    [SerializeField]
    private UILabel _title;
    [SerializeField]
    private UILabel _description;

    [SerializeField]
    private GameObject _buttonMiddle;
    [SerializeField]
    private GameObject _buttonLeft;
    [SerializeField]
    private GameObject _buttonRight;

    [SerializeField]
    private UILabel _middleButtonLabel;
    [SerializeField]
    private UILabel _leftButtonLabel;
    [SerializeField]
    private UILabel _rightButtonLabel;

    public Action EventButtonPressed;   //only called when pressing middle button or right button.
    public Action EventCancelPressed;   

    /// <summary>
    /// Auto-hide flags: when true, the matching handler hides the popup after invoking its
    /// callback; when false, it leaves the popup open.
    /// </summary>
    private bool _btnLeftHide = true;
    private bool _btnRightHide = true;

    /// <summary>
    /// Localized button captions, looked up on every read rather than cached.
    /// </summary>
    public static string PopupButtonOK { get { return Localization.Get("PopupButtonOK"); } }
    public static string PopupButtonCancel { get { return Localization.Get("PopupButtonCancel"); } }
    public static string PopupButtonYes { get { return Localization.Get("PopupButtonYes"); } }
    public static string PopupButtonQuit { get { return Localization.Get("PopupButtonQuit"); } }
    public static string PopupButtonReturn { get { return Localization.Get("PopupButtonReturn"); } }
    public static string PopupButtonNo { get { return Localization.Get("PopupButtonNo"); } }
    public static string PopupButtonGetIt { get { return Localization.Get("PopupButtonGetIt"); } }
    public static string PopupButtonGetCoins { get { return Localization.Get("PopupButtonGetCoins"); } }
    public static string PopupButtonGotIt { get { return Localization.Get("PopupButtonGotIt"); } }
    public static string PopupButtonStay { get { return Localization.Get("PopupButtonStay"); } }
    public static string PopupButtonLeave { get { return Localization.Get("PopupButtonLeave"); } }
    public static string PopupButtonBuy { get { return Localization.Get("PopupButtonBuy"); } }

    public bool LeftButtonAutoHide { set { _btnLeftHide = value; } }

    public bool RightButtonAutoHide { set { _btnRightHide = value; } }

    /// <summary>
    /// A null buttonText falls back to the localized OK caption; the middle button is shown and the
    /// side buttons are hidden.
    /// </summary>
    public void Setup(string title, string description, string buttonText = null)
    {
        if (buttonText == null)
            buttonText = PopupButtonOK;

        _title.text = title;
        _description.text = description;

        _buttonMiddle.SetActive(true);
        _buttonLeft.SetActive(false);
        _buttonRight.SetActive(false);
        Debug.Log("buttonText = " + buttonText);
        // Case-sensitive: only the exact text "Ok" is replaced with a fixed caption; any other
        // text is used as given.
        if (buttonText == "Ok")
        {
            buttonText = "确定";
        }

        _middleButtonLabel.text = buttonText;

        _btnLeftHide = true;
        _btnRightHide = true;
    }

    /// <summary>
    /// Shows the left and right buttons and hides the middle one; leftButtonText is matched against
    /// "OK" and rightButtonText against "Cancel" before they are assigned.
    /// </summary>
    public void Setup(string title, string description, string leftButtonText, string rightButtonText)
    {
        Debug.Log("leftButtonText = " + leftButtonText);
        Debug.Log("rightButtonText = " + rightButtonText);
        _title.text = title;
        _description.text = description;

        _buttonMiddle.SetActive(false);
        _buttonLeft.SetActive(true);
        _buttonRight.SetActive(true);
        if ("OK" == leftButtonText)
        {
            leftButtonText = "确定";
        }

        if ("Cancel" == rightButtonText)
        {
            rightButtonText = "取消";  
        }
            _leftButtonLabel.text = leftButtonText;
        _rightButtonLabel.text = rightButtonText;

        _btnLeftHide = true;
        _btnRightHide = true;
    }

    /// <summary>
    /// Ignored unless isPause is true; otherwise hides without touching the auto-hide flags.
    /// </summary>
    void OnClick()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }
        this.Hide();
    }

    /// <summary>
    /// Restores both auto-hide flags before hiding, so a popup shown again without Setup hides on
    /// either press.
    /// </summary>
    public void ForceHide()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }
        _btnLeftHide = true;
        _btnRightHide = true;
        this.Hide();
    }

    public void ButtonPressed()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }
        // The callback runs before the hide check; hiding follows the right-button flag even in
        // the one-button layout.
        if (EventButtonPressed != null)
            EventButtonPressed();

        if (_btnRightHide)
            this.Hide();
    }

    public void CancelPressed()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
        {
            return;
        }
        if (EventCancelPressed != null)
            EventCancelPressed();

        // Whether cancel hides the popup depends on the left-button flag.
        if (_btnLeftHide)
            this.Hide();
    }
}
