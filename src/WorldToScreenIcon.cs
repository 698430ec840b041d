/*
 * Places a UI icon over a world-space target each `LateUpdate`. It converts the main camera's
 * screen position into `UIRoot` virtual pixels centred on the screen. The visual is hidden when
 * the target is behind the camera, and the icon shrinks with distance. `Start` caches the screen
 * conversion, and nothing moves until `SetTarget` supplies a target.
 */
using UnityEngine;

public class WorldToScreenIcon : MonoBehaviour {

    [SerializeField]
    private GameObject _visual;

    [SerializeField]
    private float _minScale = 0.1f;
    [SerializeField]
    private float _maxScale = 1f;

    [SerializeField]
    private float _maxDistance = 1000f;
    [SerializeField]
    private float _minDistance = 10f;

    float _ratio;
    float _halfWidth;
    float _halfHeight;
    Vector3 _scaleMin;
    Vector3 _scaleMax;


    private Transform _target;

    private void Start()
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(this.gameObject);
        // For example, `activeHeight` 720 on a 1080-pixel screen gives a ratio of about 0.667.
        _ratio = (float)root.activeHeight / Screen.height;
        _halfWidth = Mathf.Ceil(Screen.width * _ratio) * 0.5f;
        _halfHeight = Mathf.Ceil(Screen.height * _ratio) * 0.5f;

        _scaleMin = new Vector3(_minScale, _minScale, _minScale);
        _scaleMax = new Vector3(_maxScale, _maxScale, _maxScale);
    }

    public void SetTarget(Transform target)
    {
        _target = target;
    }

    void LateUpdate()
    {
        if (_target == null)
            return;

        // Compute viewport position

        Vector3 viewportPoint = Camera.main.WorldToScreenPoint(_target.position);
        viewportPoint.y = viewportPoint.y * _ratio - _halfHeight;
        // With those numbers and a width of 1920, `_halfWidth` is 640, so a screen x of 960 maps
        // to 0, the centre.
        viewportPoint.x = viewportPoint.x * _ratio - _halfWidth;

        // Negative z means the target is behind the camera.
        _visual.SetActive(viewportPoint.z > 0);

        float delta = Mathf.Clamp(viewportPoint.z, _minDistance, _maxDistance) - _minDistance;
        // For example, z = 505 gives delta 0.495 and a lerp factor of 0.505, so the scale is about
        // 0.55.
        delta/= _maxDistance;

        Vector3 scale = Vector3.Lerp(_scaleMin, _scaleMax, 1 - delta);

        // A fixed depth keeps camera distance out of the icon's UI position.
        viewportPoint.z = 1;

        transform.localPosition = viewportPoint;
        transform.localScale = scale;
    }
}
