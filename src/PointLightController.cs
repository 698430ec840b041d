/*
 * Scales the child lights under two parent transforms and turns them toward the main camera while
 * this renderer is visible, making them larger as the camera moves farther away.
 */
using UnityEngine;
using System.Collections.Generic;

public class PointLightController : MonoBehaviour
{ 
    [SerializeField]
    private Transform _lightsLeftParent;
    [SerializeField]
    private Transform _lightsRightParent;
    [SerializeField]
    private float _minScale = 1.0f; 
    [SerializeField]
    private float _maxScale = 20.0f;
    [SerializeField]
    private float _maxDistance = 1000.0f;
    [SerializeField]
    private float _minDistance = 10.0f;

    private List<Transform> _lights;

    private Vector3 _scaleMin;
    private Vector3 _scaleMax;

    private Transform _cameraTransform;

    private bool _visible = false;

    private void Start()
    {
        _scaleMin = new Vector3(_minScale, _minScale, _minScale);
        _scaleMax = new Vector3(_maxScale, _maxScale, _maxScale);

        _lights = new List<Transform>();
        
        foreach (Transform light in _lightsLeftParent)
        {
            _lights.Add(light);
        }
        
        foreach (Transform light in _lightsRightParent)
        {
            _lights.Add(light);
        }

        // Stays null if no camera is tagged MainCamera when Start runs.
        _cameraTransform = (Camera.main ? Camera.main.transform : null);
    }

    private void OnBecameVisible()
    {
        _visible = true;
    }

    private void OnBecameInvisible()
    {
        _visible = false;
    }

    private void Update()
    {
        // The visibility callbacks set this flag, so the lights are updated only while some camera
        // renders this object.
        if (_visible)
        {
            FaceLightsToCamera();
        }
    }

    private void FaceLightsToCamera()
    {
        var distance = Vector3.Distance(transform.position, _cameraTransform.position);
        // With the default settings, a camera 505 units away gives (505 - 10) / 1000 = 0.495, and
        // Lerp from 1 to 20 then gives a uniform scale of about 10.4.
        distance = Mathf.Clamp(distance, _minDistance, _maxDistance);
        distance -= _minDistance;
        distance /= _maxDistance;
        var scale = Vector3.Lerp(_scaleMin, _scaleMax, distance);

        for (int i = 0; i < _lights.Count; i++)
        {
            var lightObj = _lights[i]; 

            lightObj.localScale = scale;
            // LookAt points each light's forward axis at the camera, which keeps it facing the
            // viewer.
            lightObj.LookAt(_cameraTransform.position);
        }
    }
}
