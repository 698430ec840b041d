/*
 * Grows the parachute model linearly from zero to _scaleFactor over _scaleDelay seconds. When it
 * is fully open, this runs once: drag is raised, the character is set upright, the body gets a
 * random sideways velocity, and it gets a random spin about the vertical axis.
 */
using UnityEngine;

public class Parachute : MonoBehaviour
{
	[SerializeField]
	private GameObject _parachute;

	[SerializeField]
	private float _scaleFactor;
	[SerializeField]
	private float _scaleDelay;
	[SerializeField]
	private Transform _character;

	private bool _isScaled;
	private float _delayTimer;

	Rigidbody rigidbody;
	private void Start()
	{
		_delayTimer = 0;
		_isScaled = false;
		rigidbody = GetComponent<Rigidbody> ();
	}

	private void Update()
	{
		if(!_isScaled)
		{
			_delayTimer += Time.deltaTime;

			// Mathf.Lerp clamps its factor, so the scale never goes past _scaleFactor.
			float scale =  Mathf.Lerp(0,_scaleFactor, _delayTimer/_scaleDelay);
			_parachute.transform.localScale = new Vector3(scale, scale, scale);

			if(_delayTimer >= _scaleDelay)
			{
				_parachute.transform.localScale = new Vector3(_scaleFactor, _scaleFactor, _scaleFactor);
				_isScaled = true;
				rigidbody.drag = 0.9f;
				_character.transform.eulerAngles = new Vector3 (0, 0, 0);
				// VelocityChange ignores mass, adding up to 100 units per second on x and z.
				rigidbody.AddForce (new Vector3 (Random.Range (-100f, 100f), 0, Random.Range (-100f, 100f)), ForceMode.VelocityChange);
				rigidbody.angularVelocity = new Vector3 (0, Random.Range(-2.0f, 2.0f), 0);
			}
		}
	}
}
