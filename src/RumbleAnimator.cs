/*
 * Jitters the object around its starting local position each frame, using a random offset in [-1,
 * 1] per axis scaled by _amplitudeVector and the Amplitude multiplier.
 */
using UnityEngine;

public class RumbleAnimator : MonoBehaviour
{
	[SerializeField]
	private Vector3 _amplitudeVector;

	[SerializeField]
	private float _amplitude;

	private Vector3 _startPosition;

	public float Amplitude
	{
		get { return _amplitude; }
		set { _amplitude = value; }
	}

	void Start()
	{
		_startPosition = this.transform.localPosition;
	}

	void Update () 
	{
		// Offsets are not accumulated, so Amplitude 0 holds the object at its start.
		this.transform.localPosition =  _startPosition + new Vector3(_amplitudeVector.x * Random.Range(-1f, 1f), _amplitudeVector.y * Random.Range(-1f, 1f), _amplitudeVector.z * Random.Range(-1f, 1f)) * _amplitude;
	}
}
