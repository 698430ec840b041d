using UnityEngine;

public class AirplaneSpawner : MonoBehaviour
{
	public Airplane SpawnAirplane(AirplaneData airplaneData, Transform spawnPoint)
	{
		return UnityEngine.Object.Instantiate(airplaneData.Airplane, spawnPoint.position, spawnPoint.rotation).GetComponent<Airplane>();
	}

	/// <summary>
	/// Only the requested controller stays enabled; T must be on this same object, since
	/// GetComponent returns null otherwise.
	/// </summary>
	public T SetControlType<T>(Airplane airplane) where T : AirplaneController
	{
		T component = GetComponent<T>();
		DisableAllControlTypes();
		component.Airplane = airplane;
		component.enabled = true;
		component.Calibrate();
		return component;
	}

	private void DisableAllControlTypes()
	{
		AirplaneController[] components = GetComponents<AirplaneController>();
		foreach (AirplaneController airplaneController in components)
		{
			airplaneController.enabled = false;
		}
	}
}
