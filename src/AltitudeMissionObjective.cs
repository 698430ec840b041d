/*
 * Completes a mission objective when the airplane's world y position reaches _targetAltitude.
 */
using UnityEngine;

public class AltitudeMissionObjective : MissionObjective
{
	[SerializeField]
	private float _targetAltitude;

	[SerializeField]
	private string _airplaneTag;

	public override void Activate()
	{
		base.Activate();
	}

	protected override void Update()
	{
		base.Update();
		if (Active && !Completed && _airplane != null && _airplane.transform.position.y >= _targetAltitude)
		{
            NotifyCompleted(0f);
		}
	}
}
