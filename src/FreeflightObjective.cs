/*
 * Base for objectives whose subclasses supply the description, reward, travel distance, map
 * position and radio messages. This class holds the shared state: a random Number, a time, an
 * icon, a mission spot, a started flag and optional counted progress. Subclasses report progress
 * through SetProgress, which raises ProgressEvent. Once the partial count reaches the total,
 * SetProgress calls NotifyCompleted, which raises CompletedEvent at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class FreeFlightObjective {
  #region Public

  public System.Action CompletedEvent;
  public System.Action<int, int> ProgressEvent;
  public System.Action<int> ProgressPrepareEvent;

  public int Number { get; private set; }

  public abstract string GetDescription();
  public abstract int GetReward();
  public abstract float GetTravelDistance();

  public abstract Vector3 MapPosition();
  public abstract List<RadioMsg> RadioMessages();

  public float ObjectiveTime => _time;
  public int ProgressTotal => _progressTotal;
  public int ProgressPartial => _progressParcial;

  /// <summary>
  /// Only objectives built with the three-argument constructor and a positive total count as
  /// progress missions; the two-argument constructor leaves the total at 0.
  /// </summary>
  public bool IsProgressMission => _progressTotal > 0;
  public Texture2D Icon => _icon;

  public MissionSpot MissionSpot => _currentMissionSpot;

  #endregion

  #region Protected

  protected bool Started => _started;

  protected MissionSpot _currentMissionSpot;

  public FreeFlightObjective(MissionSpot missionSpot, int progressTotal, Texture2D icon) {
    _currentMissionSpot = missionSpot;
    _progressTotal = progressTotal;
    _icon = icon;

    Number = UnityEngine.Random.Range(0, Int32.MaxValue);

    _completed = false;
  }

  public FreeFlightObjective(MissionSpot missionSpot, Texture2D icon) {
    _currentMissionSpot = missionSpot;
    _icon = icon;

    Number = UnityEngine.Random.Range(0, Int32.MaxValue);
  }

  public void SetTime(float time) {
    _time = time;
  }

  public virtual void Start() {
    _started = true;
  }

  public virtual void Stop() {
    _started = false;
  }

  /// <summary>
  /// Conditions to be performed to considerer this objective succeeded
  /// </summary>
  public virtual bool IsAirplaneAble() {
    return true;
  }

  protected void NotifyCompleted() {
    // If no listener is subscribed nothing is marked, so a later call can still fire the event.
    if (CompletedEvent != null && !_completed) {
      CompletedEvent?.Invoke();
      _completed = true;
    }
  }

  protected void SetProgress(int parcial) {
    _progressParcial = parcial;

    ProgressEvent?.Invoke(_progressParcial, _progressTotal);

    // With total 3, SetProgress(3) reports (3, 3) and then completes; with total 0 any
    // non-negative value completes at once.
    if (_progressParcial >= _progressTotal) {
      NotifyCompleted();
    }
  }

  protected void ProgressPrepare(int amount) {
    ProgressPrepareEvent?.Invoke(amount);
  }

  #endregion

  #region Private

  private float _time;
  private int _progressTotal;
  private int _progressParcial;

  private int _requiredStars;
  private bool _started;

  private Texture2D _icon;

  private bool _completed;

  #endregion
}
