/*
 * Holds inspector-set prefabs, layer mask, spread and density, with no behaviour.
 */
using UnityEngine;

public class ObjectPlaceParameterHolder : MonoBehaviour
{
	public GameObject[] prefabs;

	public LayerMask layerMask;

	public float spread;

	public int density;
}
