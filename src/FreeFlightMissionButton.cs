/*
 * List entry for one free-flight objective. SetUp keeps the whole objective list and this entry's
 * objective, then fills in the description, reward, distance indicators, icon and time limit.
 * Accept raises EventAcceptedMission. If the airplane cannot take the mission, Accept instead
 * opens the shared info popup, which offers a switch to airplane selection and saves the passenger
 * objectives first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FreeFlightMissionButton : MonoBehaviour {
	[SerializeField]
	UITexture _missionIcon;

    [SerializeField]
    UILabel _descriptionLabel, _rewardLabel;

    [SerializeField]
    GameObject[] _distanceRangesObjects;

    [SerializeField]
    float[] _distanceRangesValues;

    [SerializeField]
    UILabel _timeLabel;

    [SerializeField]
    GameObject _timeObject;

    List<FreeFlightObjective> _objectives;
    FreeFlightObjective _objective;
    
    public Action<FreeFlightObjective> EventAcceptedMission;

    public void SetUp(List<FreeFlightObjective> objectives, int index) {
    	_objectives = objectives;
    	_objective = objectives[index];

        _descriptionLabel.text = _objective.GetDescription();

        _rewardLabel.text = string.Format("{0:N0}", _objective.GetReward());

    	float distance = _objective.GetTravelDistance();
    	// Each indicator lights up when the distance is greater than its own threshold, so
    	// _distanceRangesValues needs at least as many entries as _distanceRangesObjects.
    	for(int i = 0; i < _distanceRangesObjects.Length; i++) {
    		if(distance > _distanceRangesValues[i])
    			_distanceRangesObjects[i].SetActive(true);
    		else
    			_distanceRangesObjects[i].SetActive(false);
    	}
    	
    	_missionIcon.mainTexture = _objective.Icon;

        float time = _objective.ObjectiveTime;
        if(time > 0) {
            TimeSpan timeSpan = TimeSpan.FromSeconds(time);
            // Uses only the minutes and seconds components: 95 s shows 01:35, and whole hours are
            // left out.
            _timeLabel.text = string.Format("{0:d2}:{1:d2}", timeSpan.Minutes, timeSpan.Seconds);
        } else {
            // When there is no time limit, the time display is hidden.
            _timeObject.SetActive(false);
        }
    }

	public void Accept() {
        if(_objective.IsAirplaneAble())
        {
            if (EventAcceptedMission != null)
                EventAcceptedMission(_objective);
        }
        else
        {
            InfoPopupScreen infoPopup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
            infoPopup.Show();
            infoPopup.Setup(
                Localization.Get("PopupTitleAlert"),
                Localization.Get("FreeFlightMoreSeatsAirplane"),
                InfoPopupScreen.PopupButtonNo,
                InfoPopupScreen.PopupButtonYes
            );

            // Yes leads to SwitchAirplane and cancel leads to CancelPopup; each of them removes
            // both handlers from the shared popup.
            infoPopup.EventButtonPressed += this.SwitchAirplane;
            infoPopup.EventCancelPressed += this.CancelPopup;
        }
    }

    void SwitchAirplane()
    {
        InfoPopupScreen infoPopup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        infoPopup.EventButtonPressed -= this.SwitchAirplane;
        infoPopup.EventCancelPressed -= this.CancelPopup;
        // The type of the first objective decides for the whole list, and each entry is then cast
        // to PassengersObjective, so the list must hold only that type.
        if(_objectives[0] is PassengersObjective)
        {
            List<PassengersObjectiveSave> saves = new List<PassengersObjectiveSave>();
            foreach(FreeFlightObjective objective in _objectives)
            {
                PassengersObjectiveSave save = new PassengersObjectiveSave();
                save.CreateP(((PassengersObjective)objective)._from.SpotName, ((PassengersObjective)objective)._to.SpotName, ((PassengersObjective)objective).ProgressTotal);
                saves.Add(save);
            }
            App.SavedObjectives = saves;
        }
        App.GotoAirplaneSelect();
    }

    void CancelPopup()
    {
        InfoPopupScreen infoPopup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        infoPopup.EventButtonPressed -= this.SwitchAirplane;
        infoPopup.EventCancelPressed -= this.CancelPopup;
    }
}
