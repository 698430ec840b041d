/*
 * Runs one landing spot in free flight. It holds a mission type, shows that type through an icon
 * and a radar state, builds or restores objectives for it, and reports when the airplane lands in
 * or leaves its trigger. Init stores the airplane and rolls the first type. After that, Update
 * counts game time while no objective runs, and when the rolled interval passes it rerolls the
 * type, but only if the spot is behind the airplane. ObjectiveStarted freezes that timer and hides
 * the icon, and ObjectiveStopped resets the timer and starts it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionSpot : MonoBehaviour
{
    public Transform AirplaneSpawnPoint
    {
        get { return _airplaneSpawnPoint; }
    }

    public string SpotName
    {
        get { return Localization.Get(_spotName); }
    }

    public VisibleOnRadar VisibleOnRadar
    {
        get { return _visibleOnRadar; }
    }

    public float MaxWingSpan
    {
        get { return _maxWingSpan; }
    }

    public SpotPlaceType SpotType
    {
        get { return _spotType; }
    }

    public MissionType CurrentType
    {
        get { return _currentType; }
    }

    public enum MissionType
    {
        None,
        Passenger,
        Rescue,
        Drop,
        Coin,
        PassengerWater
    }

    public enum SpotPlaceType
    {
        Ground,
        Water
    }

    /// <summary>
    /// Init draws the reroll interval between these two bounds with Random.Range, for example 120
    /// seconds from 60 and 180, and keeps it until Init runs again.
    /// </summary>
    [SerializeField] private float _timeSecondsToChangeTypeMin = 60f;
    [SerializeField] private float _timeSecondsToChangeTypeMax = 180f;

    [SerializeField] private float _maxWingSpan = 10000f;

    [SerializeField] private MissionSpotIcon _icon;

    [SerializeField] private SpotPlaceType _spotType;
    [SerializeField] private string _spotName;
    [SerializeField] private Transform _airplaneSpawnPoint;

    public Action<MissionSpot> LandedSpotEvent;
    public Action<MissionSpot> LeaveSpotEvent;

    private readonly string AirplanecolliderTag = "AirplaneBody";

    /// <summary>
    /// True between ObjectiveStarted and ObjectiveStopped; while it is set, Update does not advance
    /// the reroll timer.
    /// </summary>
    private bool _obectiveStarted;

    /// <summary>
    /// Set on the first trigger frame in which the airplane is in the Landed state and cleared on
    /// exit, so LandedSpotEvent fires once per landing.
    /// </summary>
    private bool _landed;

    private Airplane _airplane;

    private MissionType _currentType;
    private float _elapsedTime;
    private float _timeSecondsToChangeType;

    private PassengersObjectiveCreator _passengersObjectiveCreator;
    private RescueObjectiveCreator _rescueObjectiveCreator;
    private DropObjectiveCreator _dropObjectiveCreator;
    private VisibleOnRadar _visibleOnRadar;

    private void Awake()
    {
        // The creators are read from the parent object, so this spot must sit under an object that
        // carries them; GetObjectives and RestoreObjectives call them directly.
        _passengersObjectiveCreator = transform.parent.GetComponent<PassengersObjectiveCreator>();
        _rescueObjectiveCreator = transform.parent.GetComponent<RescueObjectiveCreator>();
        _dropObjectiveCreator = transform.parent.GetComponent<DropObjectiveCreator>();
        _visibleOnRadar = GetComponent<VisibleOnRadar>();
    }

    /// <summary>
    /// Builds a fresh list of three objectives for the current type; Coin and None add nothing and
    /// return an empty list. For Rescue and Drop, each later objective receives the areas of the
    /// ones made before it: the second gets the first's area, the third gets both.
    /// </summary>
    public List<FreeFlightObjective> GetObjectives()
    {
        var results = new List<FreeFlightObjective>();
        switch (_currentType)
        {
            case MissionType.Passenger:
                results.Add(_passengersObjectiveCreator.Create(this, 3, 6, true));
                results.Add(_passengersObjectiveCreator.Create(this, 10, 20, true));
                results.Add(_passengersObjectiveCreator.Create(this, 100, 300, true));
                break;
            case MissionType.PassengerWater:
                results.Add(_passengersObjectiveCreator.Create(this, 3, 6, true));
                results.Add(_passengersObjectiveCreator.Create(this, 10, 20, true));
                results.Add(_passengersObjectiveCreator.Create(this, 40, 50, true));
                break;
            case MissionType.Rescue:
                {
                    var objective = _rescueObjectiveCreator.Create(this, null, null);
                    results.Add(objective);
                    var objective2 = _rescueObjectiveCreator.Create(this, objective.GetArea(), null);
                    results.Add(objective2);
                    var objective3 = _rescueObjectiveCreator.Create(this, objective.GetArea(), objective2.GetArea());
                    results.Add(objective3);
                }
                break;
            case MissionType.Drop:
                {
                    var objective = _dropObjectiveCreator.Create(this, null, null);
                    results.Add(objective);
                    var objective2 = _dropObjectiveCreator.Create(this, objective.GetArea(), null);
                    results.Add(objective2);
                    var objective3 = _dropObjectiveCreator.Create(this, objective.GetArea(), objective2.GetArea());
                    results.Add(objective3);
                }
                break;
        }
        return results;
    }

    /// <summary>
    /// Rebuilds objectives from saved entries by _savetype: 0 is passengers, 1 rescue, 2 drop, and
    /// any other value is skipped. The spots come from the controller via the saved _from and _to
    /// values, not from this spot.
    /// </summary>
    public List<FreeFlightObjective> RestoreObjectives(List<PassengersObjectiveSave> saved,
        FreeFlightController controller)
    {
        var results = new List<FreeFlightObjective>();
        foreach (var item in saved)
        {
            switch (item._savetype)
            {
                case 0:
                    results.Add(_passengersObjectiveCreator.Create(controller.GetMissionSpot(item._from),
                        controller.GetMissionSpot(item._to), item._passengers));
                    break;
                case 1:
                    results.Add(_rescueObjectiveCreator.Create(controller.GetMissionSpot(item._from), item._area));
                    break;
                case 2:
                    results.Add(
                        _dropObjectiveCreator.Create(controller.GetMissionSpot(item._from), item._area, item._dropobject));
                    break;
            }
        }
        return results;
    }

    /// <summary>
    /// Until this runs, _airplane is null, so rerolls and landing checks do nothing and the reroll
    /// interval is still zero.
    /// </summary>
    public void Init(Airplane airplane)
    {
        _airplane = airplane;
        _elapsedTime = 0f;
        _timeSecondsToChangeType = UnityEngine.Random.Range(_timeSecondsToChangeTypeMin, _timeSecondsToChangeTypeMax);
    

        RandomMissionType();
    }

    /// <summary>
    /// Hides the icon but leaves _currentType and the radar state unchanged.
    /// </summary>
    public void ObjectiveStarted()
    {
        _obectiveStarted = true;
        _icon.SetMissionType(MissionType.None);
    }

    public void ObjectiveStopped()
    {
        _elapsedTime = 0f;    
        _obectiveStarted = false;
    }

    public void ClearMission()
    {
        SetMissionType(MissionType.None);
    }

    /// <summary>
    /// Builds the allowed types from the spot surface and the selected airplane, checked in this
    /// order, then picks one uniformly. None is in every list, so a spot can roll no mission; a
    /// plain airplane has four choices, each with a one-in-four chance. The int overload of
    /// Random.Range excludes its upper bound, so the index stays inside the list.
    /// </summary>
    private void RandomMissionType()
    {
        var available = new List<int>();

        // A water spot for an airplane that cannot land on water, or a ground spot for a water
        // airplane, only ever gets None.
        if (SpotType == SpotPlaceType.Water && App.User.SelectedAirplane.LandOnWater == false)
        {
            available.AddRange(new[] {(int) MissionType.None});
        }
        else if (SpotType == SpotPlaceType.Ground && App.User.SelectedAirplane.IsWater)
        {
            available.AddRange(new[] {(int) MissionType.None});
        }
        else if (App.User.SelectedAirplane.IsGlider)
        {
            available.AddRange(new[] {(int) MissionType.None, (int) MissionType.Coin});
        }
        else if (App.User.SelectedAirplane.IsWater)
        {
            available.AddRange(new[]
            {(int) MissionType.None, (int) MissionType.Rescue, (int) MissionType.Drop, (int) MissionType.Coin, (int) MissionType.PassengerWater});
        }
        else if (App.User.SelectedAirplane.IsAmphibius)
        {
            available.AddRange(new[]
            {(int) MissionType.None, (int) MissionType.Rescue, (int) MissionType.Drop, (int)MissionType.PassengerWater});
        }
        else
        {
            available.AddRange(new[]
            {(int) MissionType.None, (int) MissionType.Passenger, (int) MissionType.Rescue, (int) MissionType.Drop});
        }


        SetMissionType((MissionType) available[UnityEngine.Random.Range(0, available.Count)]);
    }

    /// <summary>
    /// Keeps the stored type, the icon and the radar state in step; both passenger types share one
    /// radar state, and None falls to the default Completed state.
    /// </summary>
    private void SetMissionType(MissionType type)
    {
        _currentType = type;

        _icon.SetMissionType(type);

        switch (type)
        {
            case MissionType.Passenger:
                VisibleOnRadar.State = MissionRadar.ItemState.Passengers;
                break;
            case MissionType.PassengerWater:
                VisibleOnRadar.State = MissionRadar.ItemState.Passengers;
                break;
            case MissionType.Rescue:
                VisibleOnRadar.State = MissionRadar.ItemState.Rescue;
                break;
            case MissionType.Drop:
                VisibleOnRadar.State = MissionRadar.ItemState.Drop;
                break;
            case MissionType.Coin:
                VisibleOnRadar.State = MissionRadar.ItemState.Coin;
                break;

            default:
                VisibleOnRadar.State = MissionRadar.ItemState.Completed;
                break;
        }
    }

    private void ChangeMissionTypeInvisible()
    {
        // The dot product of the airplane's forward vector with the direction to the spot is at
        // most zero only when the spot is beside or behind it, so the type never changes in front
        // of the pilot. If this check fails, Update has already reset the timer, so the next try
        // waits a full interval.
        if (_airplane != null && _landed == false && Vector3.Dot(_airplane.transform.forward, transform.position - _airplane.Position) <= 0)
        {
            RandomMissionType();
        }
    }

    private void Update()
    {
        if (!_obectiveStarted)
        {
            _elapsedTime += GameTime.DeltaTime;
            if (_elapsedTime > _timeSecondsToChangeType)
            {
                _elapsedTime = 0f;
                ChangeMissionTypeInvisible();
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.tag != AirplanecolliderTag)
        {
            return;
        }

        // An airplane that passes through without a reported landing raises nothing on exit.
        if (_landed)
        {
            _landed = false;
            if (LeaveSpotEvent != null)
            {
                LeaveSpotEvent(this);
            }
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if (collider.tag != AirplanecolliderTag)
        {
            return;
        }

        // Checked on every frame the collider stays inside, because the airplane can be inside the
        // trigger before its state becomes Landed.
        if (_landed == false && _airplane != null)
        {
            if (_airplane.GetCurrentState() == Airplane.State.Landed)
            {
                _landed = true;
                if (LandedSpotEvent != null)
                {
                    LandedSpotEvent(this);
                }
            }
        }
    }
}
