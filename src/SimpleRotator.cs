/*
 * Rotates the object about a local axis at _rotationSpeed degrees per second between Start and
 * Stop, and Stop restores the rotation it had before.
 */
using UnityEngine;

public class SimpleRotator : MonoBehaviour
{
    [SerializeField]
    private float _rotationSpeed;
    [SerializeField]
    private Vector3 _axis;

    private bool _running = false;
    private Quaternion _orignalRotation;

    /// <summary>
    /// Unity calls Start once, and later calls while running are ignored, so the stored rotation is
    /// the one from when turning began.
    /// </summary>
    public void Start()
    {
        if (!_running)
        {
            _running = true;
            _orignalRotation = transform.localRotation;
        }
    }

    public void Stop()
    {
        if (_running)
        {
            _running = false;
            transform.localRotation = _orignalRotation;
        }
    }

    void Update ()
    {
        if (_running)
        {
            // Multiplying on the right turns the object about _axis in its own frame.
            transform.localRotation *= Quaternion.AngleAxis(_rotationSpeed * Time.deltaTime, _axis);
        }
    }
}
