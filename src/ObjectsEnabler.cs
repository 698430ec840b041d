/*
 * Activates or deactivates every object in the inspector-set array in a single call.
 */
using UnityEngine;

public class ObjectsEnabler : MonoBehaviour
{
	[SerializeField]
	private GameObject[] _objects;

	public void Enable()
	{
		foreach (GameObject target in _objects)
		{
			target.SetActive(true);
		}
	}

	public void Disable()
	{
		foreach (GameObject target in _objects)
		{
			target.SetActive(false);
		}
	}
}
