/*
 * DropObject lets a spawned drop item destroy itself after a set time and tells the airplane
 * whether to keep it attached and moving with the plane. DropObjective is a free-flight objective
 * that activates one mission area and derives a circular drop zone from that area's capsule
 * collider. While an airplane is inside the area, the objective listens for the airplane's drop
 * event, and the first drop completes the objective. Start must run before Stop, because Stop
 * removes the handlers that Start added.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropObject : MonoBehaviour
{
  [SerializeField]
  private float _autoDestroyTimeSec;
  [SerializeField]
  private bool _autoDestroy;
  [SerializeField]
  private bool _keepAttached;
  [SerializeField]
  private bool _keepVelocity;
  private float _elapsedTime;

  public bool KeepAttached => _keepAttached;
  public bool KeepVelocity => _keepVelocity;

  private void Update()
  {
    if (_autoDestroy)
    {
      // Time counts up only while _autoDestroy is set. With _autoDestroyTimeSec at 0, the object
      // is destroyed on its first Update.
      _elapsedTime += GameTime.DeltaTime;

      if (_elapsedTime >= _autoDestroyTimeSec)
        Destroy(gameObject);
    }
  }
}

public class DropObjective : FreeFlightObjective
{
  /// <summary>
  /// Fraction of the area radius used for the inner drop zone: an area radius of 50 gives a drop
  /// zone radius of 10.
  /// </summary>
  float _tolerance = 0.2f;
  MissionArea _currentArea;
  DropObject _dropObject;
  DropMissionObjective.DropZone _dropZone;

  public int _areanumber;
  public int _dropnumber;

  public DropObjective(MissionSpot currentSpot, Texture2D icon, MissionArea area, DropObject dropObject, int areanumber, int dropnumber) : base(currentSpot, icon)
  {
    _currentArea = area;
    _dropObject = dropObject;
    _areanumber = areanumber;
    _dropnumber = dropnumber;
  }

  public override void Start()
  {
    base.Start();

    _currentArea.Activate();
    _currentArea.EnterAreaEvent += EnterArea;
    _currentArea.ExitAreaEvent += ExitArea;

    // The area must carry a CapsuleCollider. Its radius is the outer area, and the scaled radius
    // is the inner drop zone.
    var col = _currentArea.GetComponent<CapsuleCollider>();

    float areaRadius = col.radius;
    float dropZoneRadius = col.radius * _tolerance;
    // The centre adds the collider's local center to the transform position and ignores rotation
    // and scale. A center of (2,0,3) at position (100,50,200) gives (102,203).
    float centerX = col.center.x + col.transform.position.x;
    float centerZ = col.center.z + col.transform.position.z;

    _dropZone = new DropMissionObjective.DropZone(dropZoneRadius, areaRadius, new Vector2(centerX, centerZ));
  }

  public override void Stop()
  {
    base.Stop();

    _currentArea.Deactivate();
    _currentArea.EnterAreaEvent -= EnterArea;
    _currentArea.ExitAreaEvent -= ExitArea;
    Airplane airplane = Object.FindObjectOfType<Airplane>();
    // Area events were just unsubscribed, so an airplane still inside is exited by hand. This
    // leaves drop mode and removes the ObjectDropped handler.
    if (airplane != null && airplane.IsInsideDropZone)
      ExitArea(_currentArea, airplane.gameObject);
  }
  
  private void EnterArea(MissionArea area, GameObject go)
  {
    // The colliding object may be a child of the airplane, so the lookup searches its parents. The
    // code expects an Airplane to be found.
    Airplane airplane = NGUITools.FindInParents<Airplane>(go);

    airplane.EventObjectDropped += ObjectDropped;
    airplane.EnterDropZone(_dropObject, _dropZone);
  }

  /// <summary>
  /// Any dropped object completes the objective; the argument is not checked.
  /// </summary>
  public void ObjectDropped(DropObject dropObject)
  {
    NotifyCompleted();
  }

  private void ExitArea(MissionArea area, GameObject go)
  {
    Airplane airplane = NGUITools.FindInParents<Airplane>(go);
    airplane.EventObjectDropped -= ObjectDropped;
    airplane.ExitDropZone();
  }

  public override string GetDescription()
  {
    return _currentArea.SituationDescription;
  }

  public override List<RadioMsg> RadioMessages()
  {
    var messages = new List<RadioMsg>();
    
    RadioMsg msg = ScriptableObject.CreateInstance<RadioMsg>();
    // Three messages are returned in fixed order, lasting 5, 5 and 60 seconds.
    msg.Init("FreeFlightDropRadioMessage1_1", 5f, false, false, false, false);
    messages.Add(msg);

    msg = ScriptableObject.CreateInstance<RadioMsg>();
    msg.Init("FreeFlightDropRadioMessage1_2", 5f, false, true, false, false);
    messages.Add(msg);

    msg = ScriptableObject.CreateInstance<RadioMsg>();
    msg.Init("FreeFlightDropRadioMessage1_3", 60f, false, true, true, false);
    messages.Add(msg);

    return messages;
  }

  public MissionArea GetArea()
  {
    return _currentArea;
  }

  public override int GetReward()
  {
    // Distance times 0.1 times the region multiplier, truncated. For example, 2500 with a
    // multiplier of 1.5 gives 375.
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
