/*
 * Slide-out screen that lists free-flight objectives beside the selected airplane's picture and
 * stats. SetUpList replaces the list entries and subscribes to each button, then passes accepted
 * missions on through EventMissionSelected. The window opens and closes by playing two tweens
 * forward or in reverse, and HideWindow waits for the closing tween to finish before it hides the
 * screen. HangarButton stores the current objectives as save records and then switches to airplane
 * selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FreeFlightMissionScreen : UIScreen {
	[SerializeField]
	GameObject _listItem;

    [SerializeField]
    UIScrollView _listAnchor;

    [SerializeField]
    UISprite _triangleSprite;

    [SerializeField]
    TweenPosition _tweener;

    [SerializeField]
    TweenAlpha _bgTweener;

    [SerializeField]
    UITexture _planePicture;

    [SerializeField]
    UIProgressBar _maxSpeedBar;

    [SerializeField]
    UIProgressBar _handlingBar;

    [SerializeField]
    UIProgressBar _weightBar;

    [SerializeField]
    UILabel _planeName;

    [SerializeField]
    UILabel _seatsLabel;

	List<FreeFlightObjective> _objectivesList;
    bool _showing;

    public Action<FreeFlightObjective> EventMissionSelected;

    private void Start() 
    {
        AirplaneData plane = App.User.SelectedAirplane;
        _planePicture.mainTexture = plane.Thumbnail2D;
        _maxSpeedBar.value = plane.AirplaneHangar.GetComponent<HangarAirplane>().MaxSpeed;
        _handlingBar.value = plane.AirplaneHangar.GetComponent<HangarAirplane>().Handling;
        _weightBar.value = plane.AirplaneHangar.GetComponent<HangarAirplane>().Weight;
        _planeName.text = plane.Name;
        _seatsLabel.text = plane.PassengersCapacity.ToString();
    }

    GameObject InstantiateListItem(ref float pos, GameObject item, Transform parent) 
    {
    	GameObject newItem = Instantiate(item);
    	newItem.SetActive(true);
    	newItem.transform.parent = parent;
    	newItem.transform.localPosition = Vector3.zero;
        newItem.transform.localScale = Vector3.one;

    	// Scale was reset to one above, so the final height equals the BoxCollider2D height; items
    	// 100 high land at 0, -100 and -200, and pos ends at 300.
    	float itemHeight = newItem.GetComponent<BoxCollider2D>().size.y;
    	Vector3 itemScale = newItem.transform.localScale;
    	float itemFinalHeight = itemHeight * itemScale.y;

    	newItem.transform.localPosition += new Vector3(0, -pos, 0);
    	pos += itemFinalHeight;

    	return newItem;
    }

    public void SetUpList(List<FreeFlightObjective> objectives)
    {
        // The old entries are destroyed before the new list is built.
        foreach(Transform child in _listAnchor.transform)
            Destroy(child.gameObject);
        _objectivesList = objectives;
        float pos = 0;
        BuildVerticalList(ref pos);
        // The scroll view goes back to its start after the rebuild.
        _listAnchor.ResetPosition();
    }

    void BuildVerticalList(ref float pos) {
    	for(int i = 0; i < _objectivesList.Count; i++) {
            GameObject newItem = InstantiateListItem(ref pos, _listItem, _listAnchor.transform);
    		FreeFlightMissionButton button = newItem.GetComponent<FreeFlightMissionButton>();
    		button.SetUp(_objectivesList, i);
            button.EventAcceptedMission += this.MissionSelected;
    	}
    }

    void MissionSelected(FreeFlightObjective objective)
    {
        if (EventMissionSelected != null)
            EventMissionSelected(objective);
    }

    void TabClicked() {
        if(_showing)
            CloseWindow();
        else
            OpenWindow();
    }

    void ToggleTriangle(bool toDown) {
        if(toDown)
            _triangleSprite.transform.localEulerAngles = new Vector3(0, 0, 90f);
        else
            _triangleSprite.transform.localEulerAngles = new Vector3(0, 0, -90f);
    }

    void OpenWindow() {
        _showing = true;

        _tweener.PlayForward();
        _bgTweener.PlayForward();

        ToggleTriangle(false);
    }

    void CloseWindow() {
        // Delays are set to zero so the close starts at once, even after a delayed ShowWindow set
        // them to 0.5.
        _tweener.delay = 0;
        _bgTweener.delay = 0;

        _showing = false;

        _tweener.PlayReverse();
        _bgTweener.PlayReverse();

        ToggleTriangle(true);
    }

    public void HideWindow() {
        if(!_showing) {
            Hide();
        } else {
            CloseWindow();
            // Hide runs when the reverse tween finishes, once the window has slid out.
            EventDelegate.Add(_tweener.onFinished, Hide);
        }
    }

    public void ShowWindow(bool isDelayed = true) {
        // Removes the Hide callback that HideWindow may have left; otherwise it would also fire
        // when the opening tween finishes.
        EventDelegate.Remove(_tweener.onFinished, Hide);
        // Without a delay, the tweens keep the delay they last had, which is 0 after any close.
        if(isDelayed) {
            _tweener.delay = 0.5f;
            _bgTweener.delay = 0.5f;
        }

        Show();
        OpenWindow();
    }

    public override void Hide() {
        // List entries are destroyed on every hide, so the next SetUpList starts from an empty
        // list.
        foreach(Transform child in _listAnchor.transform)
            Destroy(child.gameObject);

        base.Hide();
    }

    public void HangarButton()
    {
        // With no list there is nothing to save, so it goes straight to airplane selection.
        if(_objectivesList == null)
        {
            App.GotoAirplaneSelect();
            return;
        }
        List<PassengersObjectiveSave> saves = new List<PassengersObjectiveSave>();
        foreach (FreeFlightObjective objective in _objectivesList)
        {
            // Each objective type has its own form of save record; objectives of other types are
            // left out.
            if (objective is PassengersObjective)
            {
                PassengersObjectiveSave save = new PassengersObjectiveSave();
                save.CreateP(((PassengersObjective)objective)._from.SpotName, ((PassengersObjective)objective)._to.SpotName, ((PassengersObjective)objective).ProgressTotal);
                saves.Add(save);
            }
            else if (objective is RescueObjective)
            {
                PassengersObjectiveSave save = new PassengersObjectiveSave();
                save.CreateR(((RescueObjective)objective)._areanumber, objective.MissionSpot.SpotName);
                saves.Add(save);
            }
            else if (objective is DropObjective)
            {
                PassengersObjectiveSave save = new PassengersObjectiveSave();
                save.CreateD(((DropObjective)objective)._areanumber, ((DropObjective)objective)._dropnumber, objective.MissionSpot.SpotName);
                saves.Add(save);
            }
        }
        App.SavedObjectives = saves;
        App.GotoAirplaneSelect();
    }
}
