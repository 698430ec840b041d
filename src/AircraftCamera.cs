/*
 * Base camera component with overridable hooks, where SetCameraActive fires the enable or disable
 * hook only when the active state actually changes.
 */
using UnityEngine;

[AddComponentMenu("UnityFS/Base/AircraftCamera")]
public class AircraftCamera : MonoBehaviour
{
	protected bool CameraActive;

	public void SetCameraActive(bool active)
	{
		// Calls with the current value are ignored, so each hook runs once per transition.
		if (CameraActive != active)
		{
			CameraActive = active;

			if (CameraActive)
			{
				OnCameraEnabled();
			}
			else
			{
				OnCameraDisabled();
			}
		}
	}

	protected virtual void OnCameraEnabled()
	{
	}

	protected virtual void OnCameraDisabled()
	{
	}

	public virtual void Shake(float intensity, float force, float density, bool loop = false)
	{
	}

	public virtual void StopShake()
	{
	}

	public virtual void Reset()
	{
	}
}
