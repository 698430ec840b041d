/*
 * Asset holding one airplane snapshot that can be set in the Inspector or from code.
 */
using UnityEngine;

public class AirplaneStartState : ScriptableObject
{
	[SerializeField]
	private Airplane.AirplaneSnapshot _airplaneSnapshot;

	public Airplane.AirplaneSnapshot AirplaneSnapshot
	{
		get
		{
			return _airplaneSnapshot;
		}
		set
		{
			_airplaneSnapshot = value;
		}
	}
}
