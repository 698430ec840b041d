/*
 * Inspector settings for a crosswind, an intensity from 0 to 1 and a direction, exposed read-only.
 */
using UnityEngine;

public class Crosswind : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField] private float _intensity;

    [SerializeField] private Vector3 _direction = Vector3.right;

    public float Intensity
    {
        get { return _intensity; }
    }

    public Vector3 Direction
    {
        get { return _direction; }
    }
}
