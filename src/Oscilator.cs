/*
 * Moves this transform's local rotation, position and scale along a sine wave. Each of the three
 * is driven only when its vector is non-zero. Stop puts back the transform saved in Start and
 * halts the motion.
 */
using UnityEngine;

public class Oscilator : MonoBehaviour
{
	[SerializeField]
	private Vector3 rotationAxis;
	[SerializeField]
	private Vector3 positionVector;
	[SerializeField]
	private Vector3 scaleVector;
	[SerializeField]
	private float frequency;
	[SerializeField]
	private float phase;
	[SerializeField]
	private float amplitude;
	[SerializeField]
	private float offset;

	private float _angle;
	private Vector3 _startPosition;
	private Vector3 _startScale;
	private bool _running;

	private Quaternion _orignalRotation;

	private void Start()
	{
		// The guard makes the start pose get captured only once.
		if(!_running)
		{
			_angle = phase;
			_startPosition = this.transform.localPosition;
			_orignalRotation = this.transform.localRotation;
			_startScale = this.transform.localScale;

			_running = true;
		}
	}

	public void Stop()
	{
		if(_running)
		{
			_running = false;
			this.transform.localRotation = _orignalRotation;
			this.transform.localPosition = _startPosition;
			this.transform.localScale = _startScale;
		}
	}

	private void Update()
	{
		if(_running)
		{
			if(rotationAxis != Vector3.zero)
			{
				// Sets an absolute angle in degrees around the axis, replacing the saved rotation.
				// Position and scale instead add to their saved values.
				this.transform.localRotation = Quaternion.AngleAxis((Mathf.Sin(_angle) * amplitude) + offset, rotationAxis);
			}
			if(positionVector != Vector3.zero)
			{
				this.transform.localPosition = _startPosition + positionVector * ((Mathf.Sin(_angle) * amplitude) + offset);
			}
			if(scaleVector != Vector3.zero)
			{
				this.transform.localScale = _startScale + scaleVector * ((Mathf.Sin(_angle) * amplitude) + offset);
			}

			// _angle is in radians, so a frequency of 2π gives one cycle per second.
			_angle += frequency * Time.deltaTime;
		}
	}
}
