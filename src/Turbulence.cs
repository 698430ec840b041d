/*
 * Holds a turbulence intensity, limited to 0–1 by the Inspector slider.
 */
using UnityEngine;

public class Turbulence : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField] private float _intensity;

    public float Intensity
    {
        get { return _intensity; }
    }
}
