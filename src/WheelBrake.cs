/*
 * Applies a fixed brake torque to the attached WheelCollider while the controller's button is
 * held.
 */
using UnityEngine;

[RequireComponent(typeof(WheelCollider))]
[AddComponentMenu("UnityFS/External/Wheel Brake")]
public class WheelBrake : MonoBehaviour
{
	public float BrakeTorque = 10000f;
	[HideInInspector]
	public InputController Controller = new InputController();
	private WheelCollider Wheel;

	private void Start()
	{
		Wheel = GetComponent<WheelCollider>();
	}

	private void Update()
	{
		// Skips the frame if no WheelCollider was found in Start.
		if (null != Wheel)
		{
			if (Controller.GetButton())
			{
				Wheel.brakeTorque = BrakeTorque;
			}
			else
			{
				// Sets the torque back to zero on every frame without input, so the brake releases
				// as soon as the button is let go.
				Wheel.brakeTorque = 0f;
			}
		}
	}
}
