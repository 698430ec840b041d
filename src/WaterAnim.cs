/*
 * Drives a global shader time value that climbs from 0 to 1 and then wraps.
 */
using UnityEngine;

public class WaterAnim : MonoBehaviour
{
	[SerializeField]
	private float _speed = 0.002f;
	private float _currentTime;

	private void Update()
	{
		_currentTime += Time.deltaTime * _speed;
		// With the default speed of 0.002, the value wraps about every 500 seconds.
		if (_currentTime > 1f)
		{
			_currentTime = 0f;
		}
		Shader.SetGlobalFloat("_TimeInput", _currentTime);
	}
}
