/*
 * Keeps its transform orbiting a target and facing it. SetTarget stores the target and a rotation
 * offset, then snaps to the initial angle. SetRotation with ref arguments clamps pitch and sets
 * the target angles. LateUpdate eases the current angles toward those targets at rate _speed, maps
 * pitch to distance when zoom is on, and places the transform. The float SetRotation reads
 * _target, so it needs SetTarget first.
 */
using UnityEngine;

public abstract class Orbitable : MonoBehaviour
{
	[SerializeField]
	private float _distanceMin = 1f;

	[SerializeField]
	private float _distanceMax = 5f;

	[SerializeField]
	private float _yMinLimit = 10f;

	[SerializeField]
	private float _yMaxLimit = 45f;

	[SerializeField]
	private float _speed = 4f;

	[SerializeField]
	private bool _zoom = true;

	private Transform _target;

	private float _distance;

	private float _targetRotationX;

	private float _targetRotationY;

	private float _currentRotationX;

	private float _currentRotationY;

	private Vector3 _rotationOffset;

	private float _currentDistanceMin;

	private float _currentDistanceMax;

	/// <summary>
	/// Copied from the serialized fields in Awake and changeable at runtime; SetDistance, zoom and
	/// the clamp all use these.
	/// </summary>
	public float DistanceMin
	{
		get;
		set;
	}

	public float DistanceMax
	{
		get;
		set;
	}

	/// <summary>
	/// Yaw 0 with pitch at its lower limit.
	/// </summary>
	public Vector2 InitialRotation => new Vector2(0f, _yMinLimit);

	public virtual void Awake()
	{
		DistanceMin = _distanceMin;
		DistanceMax = _distanceMax;
	}

	public void SetTarget(Transform target)
	{
		SetTarget(target, Vector3.zero);
	}

	public void SetTarget(Transform target, Vector3 offset)
	{
		_target = target;
		_rotationOffset = offset;
		Init();
	}

	public void SetRotation(ref float x, ref float y)
	{
		// The y argument is the pitch and goes into _targetRotationX, the Euler x angle; x becomes
		// the yaw in _targetRotationY.
		y = ClampAngle(y, _yMinLimit, _yMaxLimit);
		_targetRotationX = y;
		_targetRotationY = x;
	}

	public void SetDistance(float distanceFactor)
	{
		// A factor of 0 gives DistanceMin and 1 gives DistanceMax; with zoom on, LateUpdate
		// overrides this.
		_distance = Mathf.Lerp(DistanceMin, DistanceMax, distanceFactor);
	}

	public void EnableOrbit()
	{
		enabled = true;
	}

	public void DisableOrbit()
	{
		enabled = false;
	}

	private void Init()
	{
		_distance = DistanceMin;
		_targetRotationY = _yMinLimit;
		float x = InitialRotation.x;
		float y = InitialRotation.y;
		SetRotation(ref x, ref y);
		// Current angles are snapped to the targets so the first frame does not ease in from zero.
		_currentRotationX = _targetRotationX;
		_currentRotationY = _targetRotationY;
		SetRotation(_currentRotationX, _currentRotationY, _distance);
	}

	private void LateUpdate()
	{
		if (_target != null)
		{
			// Frame-rate based easing: at 60 fps with speed 4, about 6.7% of the remaining gap
			// closes each frame.
			_currentRotationX = Mathf.Lerp(_currentRotationX, _targetRotationX, Time.deltaTime * _speed);
			_currentRotationY = Mathf.Lerp(_currentRotationY, _targetRotationY, Time.deltaTime * _speed);
			if (_zoom)
			{
				// Pitch 27.5 with limits 10 and 45 gives t 0.5, so a distance of 3 with the
				// default range 1 to 5.
				float t = (_currentRotationX - _yMinLimit) / (_yMaxLimit - _yMinLimit);
				_distance = Mathf.Lerp(DistanceMin, DistanceMax, t);
			}
			_distance = Mathf.Clamp(_distance, DistanceMin, DistanceMax);
			SetRotation(_currentRotationX, _currentRotationY, _distance);
		}
	}

	public void SetRotation(float x, float y, float distance)
	{
		Quaternion rotation = Quaternion.Euler(x, y, 0f);
		// The position is distance units back along the rotated -Z from the target, so the
		// transform's forward points at the target.
		Vector3 localOffset = new Vector3(0f, 0f, 0f - distance);
		Vector3 position = rotation * localOffset + _target.position;
		transform.rotation = rotation;
		transform.position = position;
		// The offset is applied after placement, so it turns the view without moving the position.
		transform.Rotate(_rotationOffset);
	}

	private float ClampAngle(float angle, float min, float max)
	{
		// Only one ±360 wrap is applied before the clamp; 370 becomes 10.
		if (angle < -360f)
		{
			angle += 360f;
		}
		if (angle > 360f)
		{
			angle -= 360f;
		}
		return Mathf.Clamp(angle, min, max);
	}
}
