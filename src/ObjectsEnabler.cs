using UnityEngine;

/// <summary>
/// Switches a fixed list of objects together; a null entry throws.
/// </summary>
public class ObjectsEnabler : MonoBehaviour
{
	[SerializeField]
	private GameObject[] _objects;

	public void Enable()
	{
		GameObject[] objects = _objects;
		foreach (GameObject gameObject in objects)
		{
			gameObject.SetActive(true);
		}
	}

	public void Disable()
	{
		GameObject[] objects = _objects;
		foreach (GameObject gameObject in objects)
		{
			gameObject.SetActive(false);
		}
	}
}
