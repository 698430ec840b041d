/*
 * Orbit camera for the hangar that starts at a fixed rotation around its target, turns with touch
 * drags and drifts on its own after five idle seconds. Both input and drift act only while the
 * SDK's isPause flag is true.
 */
using UnityEngine;

public class HangarCamera : Orbitable {
    [SerializeField] private TouchController _touchController;
    [SerializeField] private Transform _cameraTarget;
    private float _camRotationX;
    private float _camRotationY;

    private float _idleTimer;

    private void Start() {
      _idleTimer = 0;
      SetTarget(_cameraTarget);

      _touchController.EventTouchMoved += ToucheMoved;

      // Keep it in the final active hangar rotation
      Vector2 rot = InitialRotation;
      _camRotationX = rot.x;
      _camRotationY = rot.y;

      _camRotationX = 166;
      _camRotationY = 8.6f;

      SetRotation(ref _camRotationX, ref _camRotationY);
    }

    private void ToucheMoved(Vector2 delta) {
       if (!SingleData<UnityCallSDK>.Instance.isPause)
      {
        return;
      }
      // Horizontal drags count double and vertical ones are inverted; each drag restarts the idle
      // countdown.
      _camRotationX += delta.x * 2;
      _camRotationY -= delta.y;
      SetRotation(ref _camRotationX, ref _camRotationY);
      _idleTimer = 0;
    }

    private void Update() {
      _idleTimer += Time.deltaTime;
      if (_idleTimer>5) {
       if (!SingleData<UnityCallSDK>.Instance.isPause)
      {
        return;
      }
        _camRotationX += Time.deltaTime;
        SetRotation(ref _camRotationX, ref _camRotationY);
      }
    }
  }
