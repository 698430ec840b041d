/*
 * Free-flight mission to carry ProgressTotal passengers from the _from spot to the _to spot, over
 * several trips if the airplane holds fewer. Landing at _from boards as many as the airplane can
 * take of those still waiting. Landing at _to adds the passengers on board to progress. Start
 * subscribes to the landing events of both spots and Stop unsubscribes, so the two calls must come
 * in pairs.
 */
using UnityEngine;

public class PassengersObjective : FreeFlightObjective
{
	public MissionSpot _from;
	public MissionSpot _to;
	private int _passengersOnBoard = 0;

	public PassengersObjective(MissionSpot current, MissionSpot from, MissionSpot to, int progressTotal, Texture2D icon) : base(current, progressTotal, icon)
	{
		_from = from;
		_to = to;
	}

	public int GetPassengersOnBoard()
	{
		return _passengersOnBoard;
	}

	public override void Start()
	{
		base.Start();
		
		_from.LandedSpotEvent += OnLandedFrom;
		_to.LandedSpotEvent += OnLandedTo;
		_from.ObjectiveStarted();
		_to.ObjectiveStarted();
		
		// When the mission starts while the plane is already at the departure spot, passengers
		// board without a landing.
		if (_currentMissionSpot == _from)
		{
			OnLandedFrom(_from);
		}		
	}
	
	public override void Stop()
	{
		base.Stop();
		
		_from.LandedSpotEvent -= OnLandedFrom;
		_to.LandedSpotEvent -= OnLandedTo;		
		_from.ObjectiveStopped();
		_to.ObjectiveStopped();
	}

	public override bool IsAirplaneAble()
	{
		// The airplane qualifies only if one trip could carry everyone, even though boarding also
		// allows partial loads.
		return App.User.SelectedAirplane.PassengersCapacity >= ProgressTotal;
	}
	
	private void OnLandedFrom(MissionSpot spot)
	{
		int passengerCapacity = App.User.SelectedAirplane.PassengersCapacity;
		// For example, with 12 in total, 8 delivered and capacity 6, 4 passengers board.
		_passengersOnBoard = Mathf.Min(passengerCapacity, (ProgressTotal - ProgressPartial));
		
		ProgressPrepare(_passengersOnBoard);
	}
	
	private void OnLandedTo(MissionSpot spot)
	{	
		// Landing at _to without having boarded adds zero.
		SetProgress(ProgressPartial + _passengersOnBoard);
		_passengersOnBoard = 0;
	}
	
	public override int GetReward()
	{
		// For example, 10 passengers give 800, which falls within the 80 to 2000 range. A distance
		// of 3000 adds 150, and the sum of 950 is multiplied by the region's multiplier and
		// truncated.
		return (int)((Mathf.Clamp(ProgressTotal * 80, 80, 2000) + ((int)(Vector3.Distance(_from.transform.position, _to.transform.position) * 0.05f))) * App.User.Regions.Selected.FreeFlight.MissionsRewardMultiplier);
	}

	public override string GetDescription()
	{
		return string.Format(Localization.Get("FreeFlightPassengersMissionDesc"), ProgressTotal, _from.SpotName, _to.SpotName);
	}

	public override System.Collections.Generic.List<RadioMsg> RadioMessages()
	{
		System.Collections.Generic.List<RadioMsg> messages = new System.Collections.Generic.List<RadioMsg>();

		RadioMsg msgInit0 =  ScriptableObject.CreateInstance<RadioMsg>();
		msgInit0.Init("FreeFlightPassengersRadioMessage1_1", 5.0f, false, false, false, false);
		messages.Add(msgInit0);

		RadioMsg msgInit =  ScriptableObject.CreateInstance<RadioMsg>();
		msgInit.Init("FreeFlightPassengersRadioMessage1_2", 5.0f, false, true, false, false);
		messages.Add(msgInit);

		RadioMsg msgInit2 =  ScriptableObject.CreateInstance<RadioMsg>();
		msgInit2.Init(string.Format(Localization.Get("FreeFlightPassengersRadioMessage1_3"), ProgressTotal, _to.SpotName), 60.0f, false, true, true, true);
		messages.Add(msgInit2);
				
		return messages;
	}

	public override float GetTravelDistance()
	{
		return Vector3.Distance(_from.transform.position, _to.transform.position);
	}

	public override Vector3 MapPosition()
	{
		return _to.transform.position;
	}
}
