/*
 * Applies one of three inspector-set fog presets to the global RenderSettings. Density and start
 * and end distances are all written each time; Unity uses the density for exponential fog modes
 * and the distances for linear fog.
 */
using UnityEngine;

public class FogController : MonoBehaviour
{
    public enum FogLevel {Normal, Moderate, Intense}

    [SerializeField]
    private float _normalFogDensity;
    [SerializeField]
    private float _normalFogStartDistance;
    [SerializeField]
    private float _normalFgEndDistance;

    [SerializeField]
    private float _moderateFogDensity;
    [SerializeField]
    private float _moderateFogStartDistance;
    [SerializeField]
    private float _moderateFgEndDistance;

    [SerializeField]
    private float _intenseFogDensity;
    [SerializeField]
    private float _intenseFogStartDistance;
    [SerializeField]
    private float _intenseFgEndDistance;

    public void SetFogSettings(FogLevel fogLevel)
    {
        switch(fogLevel)
        {
            case FogLevel.Normal:
                RenderSettings.fogDensity = _normalFogDensity;
                RenderSettings.fogStartDistance = _normalFogStartDistance;
                RenderSettings.fogEndDistance = _normalFgEndDistance;
            break;
            case FogLevel.Moderate:
                RenderSettings.fogDensity = _moderateFogDensity;
                RenderSettings.fogStartDistance = _moderateFogStartDistance;
                RenderSettings.fogEndDistance = _moderateFgEndDistance;
            break;
            // Catches Intense and also any FogLevel value cast from an integer outside the named
            // members.
            default:
                RenderSettings.fogDensity = _intenseFogDensity;
                RenderSettings.fogStartDistance = _intenseFogStartDistance;
                RenderSettings.fogEndDistance = _intenseFgEndDistance;
            break;
        }
    }
}
