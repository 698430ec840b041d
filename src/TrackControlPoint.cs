/*
 * Holds a track point's banking angle in degrees and its speed factor, which defaults to 1.
 */
using UnityEngine;

public class TrackControlPoint : MonoBehaviour
{
    [SerializeField]
    private float _angle;
    [SerializeField]
    private float _speedFactor = 1;
    public float Angle { get { return _angle; } }
    public float SpeedFactor { get { return _speedFactor; } }
}
