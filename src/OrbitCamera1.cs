/*
 * Orbits the main camera around the root transform of this object as the mouse is dragged, and
 * after a pause eases it back behind the target's heading and toward the starting pitch.
 * LateUpdate turns mouse input into yaw and pitch, makes the camera follow the target's roll, adds
 * any active shake and hands the result to ApplyToCamera. ApplyToCamera writes the pose to
 * Camera.main and copies the field of view and clip planes from this object's own Camera. Shake
 * builds random keyframe curves, and UpdateShake samples them each frame into a shared offset.
 * OnEnable has to run before LateUpdate or Reset, because it sets target, originalPos,
 * _restoreCurve and _camera.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class OrbitCamera1 : AircraftCamera
{
	/// <summary>
	/// Seconds of game time without dragging before the camera starts easing back.
	/// </summary>
	[SerializeField] private float _restoreCameraTime = 2;
	[SerializeField] private float _targetYOffset = 2;
	public float distance = 15.0f;
	public float xSpeed = 1.0f;
	public float ySpeed = 1.0f;
	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;

	public float distanceMin = 15.0f;
	public float distanceMax = 20.0f;

	private AnimationCurve _shakeAnimX;
	private AnimationCurve _shakeAnimY;

	private bool _shakeActive;
	private bool _shakeLoop;
	private Vector3 _shakeOffset;
	private float _intensity;
	private float _force;
	private float _density;

	private Vector3 delta;
	private Vector3 MouseStart;

	private bool FirstClick = false;
	private Transform target;
	private float x = 0.0f;
	private float y = 0.0f;
	private float _currentBank;
	private Vector2 originalPos;

	/// <summary>
	/// Time since the last drag. It is compared against _restoreCameraTime, and both timers are
	/// zeroed on every dragging frame and by Reset.
	/// </summary>
	private float _restoreCameraDelayTime;
	/// <summary>
	/// Input to _restoreCurve. It only advances once the delay has passed.
	/// </summary>
	private float _restoreCameraCurrentTime;

	/// <summary>
	/// Captures the starting yaw and pitch. originalPos.y is the pitch that a restore returns to.
	/// </summary>
	void OnEnable()
	{
		Vector3 angles = transform.localEulerAngles;
		x = angles.y;
		y = angles.x;

		target = transform.root;

		originalPos = new Vector2(x,y); 

		// The curve rises from 0 to 1 over 2 units. The input grows by 0.1 × DeltaTime per frame,
		// so full weight comes after about 20 seconds of restoring.
		_restoreCurve = AnimationCurve.EaseInOut(0, 0, 2, 1);

		_currentBank = transform.localEulerAngles.z;

		_camera = gameObject.GetComponent<Camera>();
	}

	private bool ClickUI = false;
	private AnimationCurve _restoreCurve;

	/// <summary>
	/// Shake is applied after the base pose. The same offset is used as Euler degrees and as a
	/// local translation.
	/// </summary>
	private void ApplyToCamera(Vector3 position, Quaternion rotation)
	{
		Camera.main.transform.position = position;
		Camera.main.transform.rotation = rotation;
		
		Camera.main.transform.Rotate(_shakeOffset);
		Camera.main.transform.Translate(_shakeOffset);

		Camera.main.fieldOfView         = _camera.fieldOfView;
		Camera.main.nearClipPlane       = _camera.nearClipPlane;
		Camera.main.farClipPlane        = _camera.farClipPlane;
	}

	private Camera _camera;

	void LateUpdate()
	{
		if (target == null) {
			return;
		}

		// On the first frame of a press the start point is recorded and the UI is checked. On
		// later frames delta is the total offset from that point, not the per-frame motion, so
		// holding the mouse away from the start keeps the camera turning.
		if (Input.GetMouseButton (0)) {

			if (FirstClick) {
				// A press that begins over UI sets ClickUI, which blocks orbiting until release
				// and lets the restore keep running.
				if (UICamera.Raycast (new Vector3(Input.mousePosition.x, Input.mousePosition.y)) == true)
				{
					ClickUI = true;
				}
				MouseStart = Input.mousePosition;
				FirstClick=false;
				delta= Vector3.zero;
			} else {
				if(ClickUI == false)
				{
					_restoreCameraDelayTime = 0;
					_restoreCameraCurrentTime = 0;
					delta = Input.mousePosition - MouseStart;
				}
			}
		} else {
			ClickUI = false;
			FirstClick=true;
			delta=Vector3.zero;
		}

		// Yaw speed grows with distance. For example, delta.x 10, xSpeed 1 and distance 15 add 3
		// degrees per frame.
		x += delta.x * xSpeed * distance * 0.02f;
		y -= delta.y * ySpeed * 0.02f;
		
		y = ClampAngle (y, yMinLimit, yMaxLimit);

		Vector3 targetAngles = target.transform.rotation.eulerAngles;
		// Restoring happens when the button is up or the press started on UI. When
		// GameTime.DeltaTime is zero, the timers and angles stay frozen.
		if ((FirstClick == true) || (ClickUI == true)) 
		{		
			if (GameTime.DeltaTime > 0) {
				_restoreCameraDelayTime += GameTime.DeltaTime;
				if (_restoreCameraDelayTime > _restoreCameraTime) {
					// The weight keeps growing and is applied again every frame, so the camera
					// converges on the target's yaw.
					float weight = _restoreCurve.Evaluate (_restoreCameraCurrentTime+= GameTime.DeltaTime*0.1f);

					x = Mathf.LerpAngle (x, targetAngles.y, weight);
					y = Mathf.LerpAngle (y, originalPos.y, weight);
				}
			}
		}

		// Roll chases the target's bank at a rate of 3 × DeltaTime per frame, instead of snapping
		// to it.
		_currentBank = Mathf.LerpAngle (_currentBank, targetAngles.z, GameTime.DeltaTime * 3f);
		Quaternion rotation = Quaternion.Euler(y, x, _currentBank);
		distance = Mathf.Clamp(distance, distanceMin, distanceMax);

		// Places the camera distance units back along the rotated view and lifts it by
		// _targetYOffset above the target.
		Vector3 position = rotation * Vector3.back * distance + target.position + Vector3.up * _targetYOffset;
		UpdateShake();
		ApplyToCamera(position, rotation);
	}
	
	/// <summary>
	/// Snaps straight to the restored pose with no delay or easing. It needs target to be set by
	/// OnEnable first.
	/// </summary>
	public override void Reset()
	{
		_restoreCameraDelayTime = 0;
		_restoreCameraCurrentTime = 0;
		ClickUI = false;

		FirstClick = true;
		delta = Vector3.zero;

		Vector3 targetAngles = target.transform.rotation.eulerAngles;
		
		x = targetAngles.y;
		y = originalPos.y;
		_currentBank = targetAngles.z;
		Quaternion rotation = Quaternion.Euler(y, x, _currentBank);
		distance = Mathf.Clamp(distance, distanceMin, distanceMax);
		
		Vector3 position = rotation * Vector3.back * distance + target.position + Vector3.up * _targetYOffset;
		ApplyToCamera(position, rotation);
	}
	
	/// <summary>
	/// Wraps the angle by 360 at most once and then clamps it. For example, 370 becomes 10 and then
	/// falls within -20 to 80.
	/// </summary>
	public static float ClampAngle (float angle, float min, float max)
	{
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp (angle, min, max);
	}
	
	/// <summary>
	/// Samples the curves by Time.time, not GameTime. It stops only when Time.time is past the last
	/// key of both curves, and if looping it builds a new random shake.
	/// </summary>
	private void UpdateShake()
	{
		if (!_shakeActive)
			return;

		float x = _shakeAnimX.Evaluate(Time.time);
		float y = _shakeAnimY.Evaluate(Time.time);

		_shakeOffset.x = x;
		_shakeOffset.y = y;

		if(Time.time > _shakeAnimX[_shakeAnimX.length - 1].time)
			if (Time.time > _shakeAnimY[_shakeAnimY.length - 1].time)
			{
				_shakeActive = false;
				_shakeOffset = Vector3.zero;

				if (_shakeLoop)
					Shake(_intensity, _force, _density, true);
			}
	}

	/// <summary>
	/// Only clears the loop flag, so the shake that is running finishes first.
	/// </summary>
	public override void StopShake() 
	{ 
		_shakeLoop = false;
	}

	/// <summary>
	/// Keys begin at zero at Time.time, followed by one random key per density step, spaced by
	/// intensity seconds and lying within a circle of radius force, and end at zero. For example,
	/// intensity 0.05 and density 4 give keys at +0.05 to +0.2 and a return to zero at +0.25.
	/// </summary>
	public override void Shake(float intensity, float force, float density, bool loop = false)
	{
		_shakeLoop = loop;
		_intensity = intensity;
		_force = force;
		_density = density;
		
		_shakeAnimX = new AnimationCurve();
		_shakeAnimY = new AnimationCurve();
		
		float time = Time.time;
		_shakeAnimX.AddKey(time, 0);
		_shakeAnimY.AddKey(time, 0);
		for (int i = 0; i < density; i++)
		{
			time += intensity;
			Vector2 shakeValue = Random.insideUnitCircle * force;
			_shakeAnimX.AddKey(time, shakeValue.x);
			_shakeAnimY.AddKey(time, shakeValue.y);
		}
		
		time += intensity;
		_shakeAnimX.AddKey(time, 0);
		_shakeAnimY.AddKey(time, 0);

		_shakeActive = true;
	}
}
