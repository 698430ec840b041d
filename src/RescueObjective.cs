using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fly to the area and land inside it to pick up the people in need. Landing (coming to a stop)
/// anywhere inside the area completes the objective. Reward by distance, like the drop objective.
/// </summary>
public class RescueObjective : FreeFlightObjective
{
  MissionArea _currentArea;
  Airplane _airplane;

  public int _areanumber;

  public RescueObjective(MissionSpot currentSpot, Texture2D icon, MissionArea area, int areanumber) : base(currentSpot, icon)
  {
    _currentArea = area;
    _areanumber = areanumber;
  }

  public override void Start()
  {
    base.Start();

    _currentArea.Activate();
    _currentArea.EnterAreaEvent += EnterArea;
    _currentArea.ExitAreaEvent += ExitArea;
  }

  public override void Stop()
  {
    base.Stop();

    _currentArea.Deactivate();
    _currentArea.EnterAreaEvent -= EnterArea;
    _currentArea.ExitAreaEvent -= ExitArea;
    if (_airplane != null)
      ExitArea(_currentArea, _airplane.gameObject);
  }

  private void EnterArea(MissionArea area, GameObject go)
  {
    // The handler is attached only while the plane is inside the area, so only a landing there
    // counts. A plane already stopped when it enters (taxiing in) counts too.
    _airplane = NGUITools.FindInParents<Airplane>(go);
    _airplane.EventStateChanged += StateChanged;
    if (_airplane.GetCurrentState() == Airplane.State.Landed)
      NotifyCompleted();
  }

  private void ExitArea(MissionArea area, GameObject go)
  {
    if (_airplane == null)
      return;
    _airplane.EventStateChanged -= StateChanged;
    _airplane = null;
  }

  private void StateChanged(Airplane airplane, Airplane.State from, Airplane.State to)
  {
    if (to == Airplane.State.Landed)
      NotifyCompleted();
  }

  public override string GetDescription()
  {
    return _currentArea.SituationDescription;
  }

  public override List<RadioMsg> RadioMessages()
  {
    var messages = new List<RadioMsg>();

    RadioMsg msg = ScriptableObject.CreateInstance<RadioMsg>();
    msg.Init("FreeFlightRescueRadioMessage1_1", 5f, false, false, false, false);
    messages.Add(msg);

    msg = ScriptableObject.CreateInstance<RadioMsg>();
    msg.Init("FreeFlightRescueRadioMessage1_2", 5f, false, true, false, false);
    messages.Add(msg);

    msg = ScriptableObject.CreateInstance<RadioMsg>();
    msg.Init("FreeFlightRescueRadioMessage1_3", 60f, false, true, true, false);
    messages.Add(msg);

    return messages;
  }

  public MissionArea GetArea()
  {
    return _currentArea;
  }

  public override int GetReward()
  {
    return (int)(GetTravelDistance() * 0.1f * App.User.Regions.Selected.FreeFlight.MissionsRewardMultiplier);
  }

  public override float GetTravelDistance()
  {
    return Vector3.Distance(_currentMissionSpot.transform.position, _currentArea.transform.position);
  }

  public override Vector3 MapPosition()
  {
    return _currentArea.transform.position;
  }
}
