/*
 * The objective fails the airplane's engines once, then completes. In timed mode it stops the
 * engines after 5 s of game time. Otherwise it triggers on the distance between the airplane and
 * this objective, at or beyond the threshold when _greater is set, or below it when it is not.
 */
using UnityEngine;

public class EngineFailMissionObjective : MissionObjective
{
  [SerializeField]
  private float _airplaneDistanceTrigger = 1000f;
  [SerializeField]
  private bool _greater;
  [SerializeField]
  private bool _timed;
  [SerializeField]
  private string _airplaneTag;
  private float _timer;

  public override void Activate()
  {
    base.Activate();

  }

  protected override void Update()
  {
    base.Update();

    // Checking Completed stops the trigger from firing again.
    if (!Active || Completed || _airplane == null)
      return;

    if (_timed)
    {
      // The timer stops growing at 5 s, so the engines stop only once.
      if (_timer < 5.0f)
      {
        _timer += GameTime.DeltaTime;

        if (_timer >= 5.0f)
        {
          _airplane.StopEngines();

          NotifyCompleted(0f);
        }
      }

      return;
    }

    // Distance is measured to this objective's own transform.
    var distance = Vector3.Distance(_airplane.transform.position, transform.position);

    if (_greater)
    {
      if (distance >= _airplaneDistanceTrigger)
      {
        _airplane.EngineFail();

        NotifyCompleted(0f);
      }
    }
    else if (distance < _airplaneDistanceTrigger)
    {
      _airplane.EngineFail();

      NotifyCompleted(0f);

    }
  }
}
