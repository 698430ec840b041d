/*
 * Sets the attached camera's viewport to the normalized safe area each time this component is
 * enabled.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SafeAreaAdapter : MonoBehaviour {

	private Camera targetCamera;

	void Awake()
	{
		targetCamera = GetComponent<Camera>();
	}

	void OnEnable()
	{
		targetCamera.rect = SafeAreaImporter.GetRect();
	}
}
