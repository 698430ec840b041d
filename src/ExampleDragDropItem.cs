/*
 * Dragged item that, when dropped on an object carrying ExampleDragDropSurface, spawns its prefab
 * under that surface at the UICamera.lastHit point and destroys itself; any other drop uses the
 * base release.
 */
using UnityEngine;

/// <summary>
/// Drag and dropped widget example. Spawns a widget when dropped onto a surface.
/// </summary>

[AddComponentMenu("NGUI/Examples/Drag and Drop Item (Example)")]
public class ExampleDragDropItem : UIDragDropItem
{
	public GameObject prefab;

	protected override void OnDragDropRelease (GameObject surface)
	{
		if (surface != null)
		{
			ExampleDragDropSurface dds = surface.GetComponent<ExampleDragDropSurface>();

			if (dds != null)
			{
				Transform t = NGUITools.AddChild(dds.gameObject, prefab).transform;
				t.position = UICamera.lastHit.point;

				if (dds.rotatePlacedObject)
				{
					// The extra 90 degree X turn makes the spawned object's up axis, not its
					// forward axis, face along the hit normal.
					t.rotation = Quaternion.LookRotation(UICamera.lastHit.normal) * Quaternion.Euler(90f, 0f, 0f);
				}

				NGUITools.Destroy(gameObject);
			}
			else base.OnDragDropRelease(surface);
		}
		else base.OnDragDropRelease(surface);
	}
}
