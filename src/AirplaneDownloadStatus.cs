/*
 * Shows download progress or an error for the bundle of one selected airplane. Setting
 * SelectedAirplane to a new value refreshes at once, and Update refreshes every frame after that.
 * When the airplane becomes ready, OnDownloadFinishEvent fires, the panel hides and the selection
 * is cleared, so later frames just keep it hidden until another airplane is set. Until then, the
 * App.Bundles state chooses between a progress bar with a byte label and one of two error labels.
 */
using System;
using UnityEngine;

public class AirplaneDownloadStatus : MonoBehaviour
{
    [SerializeField]
    private GameObject _root;

    [SerializeField]
    private GameObject _progressRoot;

    [SerializeField]
    private UIProgressBar _progressBar;

    [SerializeField]
    private UILabel _progressLabel;

    [SerializeField]
    private GameObject _errorRoot;

    [SerializeField]
    private UILabel _errorNoConnectionLabel;

    [SerializeField]
    private UILabel _errorDownloadLabel;

    private AirplaneData _selectedAirplane;

    public AirplaneData SelectedAirplane
    {
        get { return _selectedAirplane; }
        set
        {
            // Assigning the same airplane again does nothing; once completion has cleared the
            // field, assigning that airplane again counts as a change.
            if (_selectedAirplane != value)
            {
                _selectedAirplane = value;
                UpdateUI();
            }
        }
    }

    public event Action OnDownloadFinishEvent;

    private void Update()
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (_selectedAirplane == null)
        {
            _root.gameObject.SetActive(false);
        }
        else if (_selectedAirplane.IsReady)
        {
            // This can run from the setter as well as from Update; clearing _selectedAirplane just
            // after makes it fire once per selection.
            if (OnDownloadFinishEvent != null)
            {
                OnDownloadFinishEvent();
            }

            _root.gameObject.SetActive(false);
            // Writes the field directly, bypassing the setter and its refresh.
            _selectedAirplane = null;
        }
        else
        {
            var bundleState = App.Bundles.GetAirplaneState(_selectedAirplane);
            // Non-negative statuses count as in progress; negative ones are errors, and only the
            // no-internet status gets its own label.
            if (bundleState.CurrentStatus >= 0)
            {
                _progressBar.value = bundleState.Progress;
                _progressLabel.text = FormatBytes(bundleState.ReadySize, bundleState.TotalSize);

                _progressRoot.gameObject.SetActive(true);
                _errorRoot.gameObject.SetActive(false);
            }
            else
            {
                _progressRoot.gameObject.SetActive(false);
                _errorRoot.gameObject.SetActive(true);

                if (bundleState.CurrentStatus == Bundles.AirplaneBundleState.Status.ErrorNoInternetConnection)
                {
                    _errorNoConnectionLabel.gameObject.SetActive(true);
                    _errorDownloadLabel.gameObject.SetActive(false);
                }
                else
                {
                    _errorNoConnectionLabel.gameObject.SetActive(false);
                    _errorDownloadLabel.gameObject.SetActive(true);
                }
            }

            // The root is shown for both the progress view and the error view.
            _root.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// ready is the downloaded size and total the total size, both in bytes. The unit is picked
    /// from the total. A negative size gives an empty string.
    /// </summary>
    private string FormatBytes(long ready, long total)
    {
        if (ready < 0 || total < 0)
        {
            return string.Empty;
        }

        // Each unit is chosen once the total reaches 512 of the unit below, so a shown total never
        // drops under 0.5 of its unit.
        if (total < 512)
        {
            return string.Format("{0} / {1} B", ready, total);
        }

        if (total < 512 * 1024)
        {
            // For example, ready = 1536 and total = 10240 gives "1.50 / 10.0 KB".
            return string.Format("{0:0.00} / {1:0.0} KB", (double)ready / 1024, (double)total / 1024);
        }

        // From here on the sizes are cut to whole KB by integer division: ready 3,000,000 and
        // total 5,242,880 become 2929 and 5120, which gives "2.86 / 5.0 MB".
        ready /= 1024;
        total /= 1024;
        if (total < 512 * 1024)
        {
            return string.Format("{0:0.00} / {1:0.0} MB", (double)ready / 1024, (double)total / 1024);
        }

        ready /= 1024;
        total /= 1024;
        // GB is the largest unit, used for any total from 512 MB up.
        return string.Format("{0:0.00} / {1:0.00} GB", (double)ready / 1024, (double)total / 1024);
    }
}
