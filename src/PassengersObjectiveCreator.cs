/*
 * Collects the child MissionSpots once in Awake and filters them by airplane type. Water planes
 * keep only water spots, gliders and non-amphibians keep only ground spots, and other amphibians
 * keep them all. Create picks a departure, then scans the list from a random index and wraps
 * around to find the first other spot whose MaxWingSpan fits the selected airplane.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassengersObjectiveCreator : MonoBehaviour
{
	[SerializeField]
	private Texture2D _icon;
	
	private List<MissionSpot> _missionSpots;
	
	private void Awake()
	{
		_missionSpots = new List<MissionSpot>(GetComponentsInChildren<MissionSpot>());

		if(App.User.SelectedAirplane.IsWater)
		{
			_missionSpots = _missionSpots.FindAll(ms => ms.SpotType == MissionSpot.SpotPlaceType.Water);
		}
		else if(App.User.SelectedAirplane.IsGlider || !App.User.SelectedAirplane.IsAmphibius)
		{
			_missionSpots = _missionSpots.FindAll(ms => ms.SpotType == MissionSpot.SpotPlaceType.Ground);
		}
	}
	
	public PassengersObjective Create(MissionSpot current, int minPassengers, int maxPassengers, bool currentIsFrom = true)
	{
		int missionSpotsCount = _missionSpots.Count;
		
		int first = Random.Range(0, missionSpotsCount);
		int last = first + missionSpotsCount;
		
		// These defaults need at least two spots. If no spot fits, the destination stays the first
		// one.
		MissionSpot destination = _missionSpots[0];
		MissionSpot departure = _missionSpots[1];

		departure = currentIsFrom ? current : _missionSpots[Random.Range(0, missionSpotsCount)];

		float wingSpan = App.User.SelectedAirplane.Airplane.GetComponent<Airplane>().GetWingSpan();
				
		for (int i = first; i < last; i++)
		{
			int index = i % missionSpotsCount;
			if (_missionSpots[index] != departure && _missionSpots[index].MaxWingSpan >= wingSpan)
			{
				destination = _missionSpots[index];
				break;
			}
		}
			
		// Unity's integer Random.Range excludes its upper bound, so maxPassengers itself is never
		// chosen.
		return new PassengersObjective(current, departure, destination, Random.Range(minPassengers, maxPassengers), _icon);
	}

	/// <summary>
	/// Passes from as the current spot, so Start boards passengers at once.
	/// </summary>
	public PassengersObjective Create(MissionSpot from, MissionSpot to, int passengers)
	{
		return new PassengersObjective(from, from, to, passengers, _icon);
	}
}
