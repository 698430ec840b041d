/*
 * Shows the download state of the selected mission's required airplanes and tells listeners when
 * the mission becomes playable. Selecting a mission requests each airplane that is not ready yet.
 * UpdateUI then runs every frame and adds up byte counts from App.Bundles into a progress bar, or
 * switches to an error panel when a download has failed. Once the mission reports ready, it raises
 * EventMissionIsReady and clears the selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionDownloadStatus : MonoBehaviour
{
    [SerializeField]
    private GameObject          _root;
    [SerializeField]
    private GameObject          _progressRoot;
    [SerializeField]
    private UIProgressBar       _progressBar;
    [SerializeField]
    private UILabel             _progressLabel;
    [SerializeField]            
    private GameObject          _errorRoot;
    [SerializeField]
    private GameObject          _errorNoConnectionLabel;
    [SerializeField]
    private GameObject          _errorDownloadLabel;
 
    [NonSerialized]
    private MissionData             _selectedMission;
    private List<AirplaneData>      _downloadingPlanes = new List<AirplaneData>();
    
    public MissionData SelectedMission
	{
		get { return _selectedMission; }
		set
		{ 
            // Assigning the mission that is already selected does nothing, so its downloads are
            // not requested again.
            if(_selectedMission != value)
            {
                _selectedMission = value; 
				Setup();
                UpdateUI();
            }
        }
	}

	public event Action<MissionData> EventMissionIsReady;


	void Setup()
	{
        _downloadingPlanes.Clear();

        if(_selectedMission == null)
        {
            return;
        }

		// A mission that is already ready goes straight to listeners and is deselected, so the
		// following UpdateUI hides the panel.
		if(_selectedMission.IsReady)
		{
			if(EventMissionIsReady != null)
				EventMissionIsReady(_selectedMission);
			
			_selectedMission = null;
			return;
		}
		
		foreach(var asset in _selectedMission.RequiredAssets)
		{
			// Contains keeps an airplane listed twice in RequiredAssets from being requested
			// twice.
			if(!asset.IsReady && !_downloadingPlanes.Contains(asset))
			{
                asset.Request();
				_downloadingPlanes.Add(asset);
			}
		}
	}

	void Update()
    {
        UpdateUI();
        
    }

    void UpdateUI()
    {
        if(_selectedMission == null)
        {
            _root.SetActive(false);
            return;
        }

		// Checked every frame, so listeners learn of readiness as soon as the last download
		// finishes; clearing the selection means the event is raised once per selection.
		if(_selectedMission.IsReady)
		{
			if(EventMissionIsReady != null)
				EventMissionIsReady(_selectedMission);
			
			_selectedMission = null;
			return;
		}

        long totalBytes = 0;
        long readyBytes = 0;
        bool ok = true;
		foreach(var asset in _downloadingPlanes)
		{
            var state = App.Bundles.GetAirplaneState(asset);


            // A negative status is an error: the first one found replaces the progress view, and a
            // missing connection gets its own message.
            if(state.CurrentStatus < 0)
            {
                _progressRoot.SetActive(false);
                _errorRoot.SetActive(true);
                if(state.CurrentStatus == Bundles.AirplaneBundleState.Status.ErrorNoInternetConnection)
                {
                    _errorNoConnectionLabel.SetActive(true);
                    _errorDownloadLabel.SetActive(false);
                }else
                {
                    _errorNoConnectionLabel.SetActive(false);
                    _errorDownloadLabel.SetActive(true);
                }
                ok = false;
                break;
            }

            readyBytes += state.ReadySize;
            totalBytes += state.TotalSize;
		}

        if(ok)
        {
            // A zero total counts as complete, so the bar shows full instead of dividing by zero.
            _progressBar.value = totalBytes != 0 ? (float)readyBytes / totalBytes : 1.0f;
            _progressLabel.text = FormatBytes(readyBytes, totalBytes);
            _progressRoot.SetActive(true);
            _errorRoot.SetActive(false);
        }else
        {
            _progressRoot.SetActive(false);
        }

		_root.SetActive(true);
    }
    
	/// <summary>
	/// Picks the unit from the total. Example: total = 1,048,576 becomes 1024 KB after the first
	/// division and then shows as 1.0 MB.
	/// </summary>
	private string FormatBytes(long ready, long total)
	{
		if (ready < 0L || total < 0L)
			return string.Empty;

		// Example: a total of 300 is printed in bytes as it is, and a total of 2048 prints as 2.0
		// KB.
		if (total < 512L)
			return string.Format("{0} / {1} B", ready, total);
		
		if (total < 524288L)
			return string.Format("{0:0.00} / {1:0.0} KB", (double) ready / 1024.0, (double) total / 1024.0);
		
		// Dividing before the next check drops the remainder, so the MB and GB figures are built
		// from whole kilobytes and whole megabytes.
		ready /= 1024L;
		total /= 1024L;

		if (total < 524288L)
			return string.Format("{0:0.00} / {1:0.0} MB", (double) ready / 1024.0, (double) total / 1024.0);

		ready /= 1024L;
		total /= 1024L;

		return string.Format("{0:0.00} / {1:0.00} GB", (double) ready / 1024.0, (double) total / 1024.0);
	}

}
