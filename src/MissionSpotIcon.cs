/*
 * Shows the icon object for a spot's mission type. Once a main camera exists, it also scales the
 * icon with camera distance each frame and turns it to the camera's yaw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionSpotIcon : MonoBehaviour
{
    [System.Serializable]
    public class TypeIcon
    {
        public MissionSpot.MissionType Type
        {
            get { return _type; }
        }

        public GameObject Icon
        {
            get { return _icon; }
        }

        [SerializeField] private MissionSpot.MissionType _type;
        [SerializeField] private GameObject _icon;
    }

    [SerializeField] private float _minScale = 100f;
    [SerializeField] private float _maxScale = 200f;
    [SerializeField] private float _minDistance = 10f;
    [SerializeField] private float _maxDistance = 6000f;

    [SerializeField] private List<TypeIcon> _icons;

    private Transform _cameraTransform;
    private Vector3 _scaleMin;
    private Vector3 _scaleMax;
    private bool _started;

    private void Awake()
    {
        _scaleMin = new Vector3(_minScale, _minScale, _minScale);
        _scaleMax = new Vector3(_maxScale, _maxScale, _maxScale);
        SetMissionType(MissionSpot.MissionType.None);
    }

    /// <summary>
    /// Activates each entry whose type matches and deactivates the rest, so None shows nothing
    /// unless an entry is listed for None.
    /// </summary>
    public void SetMissionType(MissionSpot.MissionType missionType)
    {
        foreach (var typeIcon in _icons)
        {
            typeIcon.Icon.SetActive(typeIcon.Type == missionType);
        }
    }

    private void LateUpdate()
    {
        if (_started)
        {
            // t is the clamped distance minus _minDistance, divided by _maxDistance; at 3010 units
            // t is 3000/6000 = 0.5 and the scale is 150, and at 10 units or less the scale is 100.
            var t = (Mathf.Clamp(Vector3.Distance(transform.position, _cameraTransform.position), _minDistance, _maxDistance) -
                     _minDistance)/_maxDistance;
            transform.localScale = Vector3.Lerp(_scaleMin, _scaleMax, t);
            transform.localRotation = Quaternion.Euler(0f, _cameraTransform.localRotation.eulerAngles.y, 0);
        }
        else
        {
            // Camera.main can be null, so the lookup repeats each frame until it succeeds.
            if (Camera.main != null)
            {
                _cameraTransform = Camera.main.transform;
                _started = true;
            }
        }
    }
}
