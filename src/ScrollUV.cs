/*
 * Scrolls the main texture offset of this object's renderer at a constant rate while the renderer
 * is enabled.
 */
using UnityEngine;

public class ScrollUV : MonoBehaviour {

	[SerializeField]
	private float scrollSpeedX = 0.5f;

	[SerializeField]
	private float scrollSpeedY = 0.5f;

	private Vector2 _uvOffset = Vector2.zero;
	
	private Renderer _renderer;

	void OnEnable()
	{
		_renderer = GetComponent<Renderer>();
	}

	void LateUpdate()
	{
		if(_renderer.enabled)
		{
			// The offset is derived from Time.time rather than accumulated; for example, speed 0.5
			// at 4 seconds gives an offset of 2.
			_uvOffset.Set(Time.time * scrollSpeedX, Time.time * scrollSpeedY);
			// Renderer.material gives this renderer its own material instance, so the shared
			// material is left unchanged.
			_renderer.material.mainTextureOffset = _uvOffset;
		}
	}

}
