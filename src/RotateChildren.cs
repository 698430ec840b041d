/*
 * Eases every child's rotation between two angles about one axis. Awake stores each child's
 * starting local rotation, the Rotate setter sets a target factor, and Update moves the current
 * factor toward that target and reapplies the angle on top of each stored rotation.
 */
using UnityEngine;

public class RotateChildren : MonoBehaviour
{
    [SerializeField]
    private float _speed = 1, _angleMin, _angleMax;
    [SerializeField]
    private Vector3 _axis;

    private Quaternion[] _rotation;

    private float _currentFactor, _targetFactor;

    public float Rotate {
        set { 
            // The value is clamped to 0..1, so 1.5 sets the target to 1.
            _targetFactor = Mathf.Clamp01(value);
        }
    }

    private void Awake()
    {
        _rotation = new Quaternion[transform.childCount];

        int i = 0;
        foreach (Transform child in transform) {
            _rotation[i++] = child.localRotation;
        }
    }

    private void Update()
    {
        int i = 0;
        _currentFactor = Mathf.Lerp(_currentFactor, _targetFactor, GameTime.DeltaTime * _speed);

        // Index i walks the children in the same order as in Awake, so the set of children must
        // not change after Awake.
        foreach (Transform child in transform) {

            child.localRotation = _rotation[i++] * Quaternion.AngleAxis(Mathf.LerpAngle(_angleMin, _angleMax, _currentFactor), _axis);
        }
    }
}
