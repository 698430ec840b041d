/*
 * Keeps the camera's horizontal view fixed across aspect ratios. It stores a horizontal field of
 * view or orthographic half-width, and LateUpdate converts that to the vertical value the Camera
 * uses. It recomputes only when the aspect or the stored value changes. Start fills any zero
 * setting from the camera's current vertical values.
 */
using System;
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(Camera))]
public class CameraHorizontal : MonoBehaviour
{
	[SerializeField, Range(1f, 179f)] private float _fieldOfView;
	[SerializeField] private float _orthographicSize;

	private float _computedAspect;
	private float _computedFieldOfView;
	private float _computedOrtographicSize;
	private Camera camera;

	public float FieldOfView {
		get { return _fieldOfView; }
		set { _fieldOfView = value; }
	}

	public float OrthographicSize {
		get { return _orthographicSize; }
		set { _orthographicSize = value; }
	}

	void Start()
	{
		camera = GetComponent<Camera>();
		if(_orthographicSize == 0f)
			_orthographicSize = camera.orthographicSize*camera.aspect;
		if(_fieldOfView == 0f)
		{
			var verticalInRadians = camera.fieldOfView/2*Mathf.Deg2Rad;
			// The horizontal half-angle is atan(tan(vertical half) × aspect). For example, 60°
			// vertical at aspect 16/9 gives about 91.5° horizontal.
			var newHorizontalInRadians = 2*Mathf.Atan(Mathf.Tan(verticalInRadians)*camera.aspect);
			_fieldOfView = newHorizontalInRadians*Mathf.Rad2Deg;
		}
	}

	void LateUpdate()
	{
		if(camera.orthographic)
		{
			if(camera.aspect == _computedAspect && _computedOrtographicSize == _orthographicSize)
				return;
			camera.orthographicSize = _orthographicSize/camera.aspect;
			_computedOrtographicSize = _orthographicSize;
		}
		else
		{
			if(camera.aspect == _computedAspect && _computedFieldOfView == _fieldOfView)
				return;
			var horizontalInRadians = _fieldOfView/2*Mathf.Deg2Rad;
			var newVerticalInRadians = 2*Mathf.Atan(Mathf.Tan(horizontalInRadians)/camera.aspect);
			camera.fieldOfView = newVerticalInRadians*Mathf.Rad2Deg;
			_computedFieldOfView = _fieldOfView;
		}
		_computedAspect = camera.aspect;
	}
}
