/*
 * Flashes a global shader brightness like lightning: after a random delay it sets _Brightness to
 * _lightIntensity for a random blink time, then resets it to 0 and picks new times, e.g. a 1.2s
 * delay followed by a 0.07s flash.
 */
using UnityEngine;

public class LightningAnim : MonoBehaviour {
	
	[SerializeField]
	float _minDelay = 0.5f;
	
	[SerializeField]
	float _maxDelay = 3f;
	
	[SerializeField]
	float _minBlink = 0.05f;
	
	[SerializeField]
	float _maxBlink = 0.1f;
	
	[SerializeField]
	float _lightIntensity = 0.5f;
	
	float _currentTime;
	float _delay;
	float _blink;
	
	void Start () {
		CalculateDelay();
	}
	
	void CalculateDelay()
	{
		_delay = Random.Range(_minDelay, _maxDelay);
		_blink = Random.Range (_minBlink, _maxBlink);
		_currentTime = 0f;
	}
	
	void Update () {
		_currentTime += Time.deltaTime;
		if(_currentTime > _delay) {
			Shader.SetGlobalFloat ("_Brightness", _lightIntensity);
			_blink -= Time.deltaTime;
			if( _blink <= 0f)
			{
				Shader.SetGlobalFloat ("_Brightness", 0f);
				CalculateDelay();
			}
		}
	}
}
