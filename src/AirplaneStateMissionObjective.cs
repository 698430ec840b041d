/*
 * Completes a mission objective once the airplane's current state is one of the listed states and,
 * when _checkBySpeed is set, its airspeed is also below _maxSpeed knots.
 */
using UnityEngine;

public class AirplaneStateMissionObjective : MissionObjective
{
	[SerializeField]
	private float _maxSpeed = 20f;

	[SerializeField]
	private Airplane.State[] _airplaneStates;

	[SerializeField]
	private string _airplaneTag;

	[SerializeField]
	private bool _checkBySpeed;

	public override void Activate()
	{
		base.Activate();
	}

	protected override void Update()
	{
		base.Update();
		if (Active && !Completed)
		{
			if (_checkBySpeed)
			{
				if (_airplane != null && AirplaneStateValid(_airplane) && _airplane.Aircraft.GetAirspeedKnots() < _maxSpeed)
				{
					NotifyCompleted(0f);
				}
			}
			else if (_airplane != null && AirplaneStateValid(_airplane))
			{
				NotifyCompleted(0f);
			}
		}
	}

	/// <summary>
	/// A linear scan where any single match is enough; an empty list means the objective never
	/// completes.
	/// </summary>
	private bool AirplaneStateValid(Airplane airplane)
	{
		foreach (Airplane.State state in _airplaneStates)
		{
			if (state == airplane.GetCurrentState())
			{
				return true;
			}
		}
		return false;
	}
}
