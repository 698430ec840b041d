/*
 * Instantiates a flyable airplane prefab at a spawn transform and switches which
 * AirplaneController on this GameObject drives it. SetControlType turns off every controller here,
 * then assigns, enables and calibrates only the requested one, which must already be attached.
 */
using UnityEngine;

public class AirplaneSpawner : MonoBehaviour
{
	public Airplane SpawnAirplane(AirplaneData airplaneData, Transform spawnPoint)
	{
		return Instantiate(airplaneData.Airplane, spawnPoint.position, spawnPoint.rotation).GetComponent<Airplane>();
	}

	public T SetControlType<T>(Airplane airplane) where T : AirplaneController
	{
		T controller = GetComponent<T>();
		DisableAllControlTypes();
		controller.Airplane = airplane;
		controller.enabled = true;
		controller.Calibrate();
		return controller;
	}

	private void DisableAllControlTypes()
	{
		AirplaneController[] controllers = GetComponents<AirplaneController>();
		foreach (AirplaneController airplaneController in controllers)
		{
			airplaneController.enabled = false;
		}
	}
}
