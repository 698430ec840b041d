/*
 * Spins this object about a local axis by _rotationSpeed times GameTime.DeltaTime degrees each
 * frame, optionally from a random starting angle.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    [SerializeField]
    private float _rotationSpeed;
    [SerializeField]
    private Vector3 _rotationAxis;
    [SerializeField]
    private bool _randomInitialAngle;

    private void Awake () 
    {
        if(_randomInitialAngle)
        {
            // The integer Range excludes its upper bound, so the starting angle is 0 to 358
            // degrees.
            transform.Rotate(_rotationAxis, Random.Range(0, 359));
        }
    }

    private void Update () 
    {
        transform.Rotate (_rotationAxis, _rotationSpeed * GameTime.DeltaTime);
    }
}
