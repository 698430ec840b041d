/*
 * Water powerup that stops itself by coroutine after activating.
 */
using UnityEngine;

public class WaterPowerup : Powerup
{
	public override string Name
	{
		get
		{
			return "Water Powerup";
		}
	}

	protected override void Activate()
	{
		base.Activate();
		// Hands the base class's Stop coroutine these two values and State.INACTIVE.
		StartCoroutine(Stop(4f, 1.5f, State.INACTIVE));
	}
}
