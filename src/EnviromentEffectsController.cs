/*
 * The controller toggles a wind effect and plays a sky animation. It also blends the fog colour
 * toward a target along a curve, one transition at a time.
 */
using UnityEngine;

public class EnviromentEffectsController : MonoBehaviour
{
  [SerializeField]
  private Animation _skyAnim;
  [SerializeField]
  private AnimationCurve _fogAnimCurve;
  [SerializeField]
  private Color _forTargetColor;
  [SerializeField]
  private GameObject _windEffect;
  private Color _fogOriginalColor;
  private float _curveTime;
  private bool _changeFogColor;

  public void ShowWind()
  {
    _windEffect.SetActive(true);
  }

  public void HideWind()
  {
    _windEffect.SetActive(false);
  }

  public void ChangeSkyColor()
  {
    // Calls during a running transition are ignored.
    if (!_changeFogColor)
    {
      _skyAnim.Play();
      _curveTime = 0.0f;
      _changeFogColor = true;
      _fogOriginalColor = RenderSettings.fogColor;
    }
  }

  void Update()
  {
    if (_changeFogColor)
    {
      // The curve advances at half of Time.deltaTime, so a curve spanning 3 s takes 6 s.
      _curveTime += Time.deltaTime / 2.0f;
      // The curve needs at least one key; its last key marks the end.
      float endAnimTime = _fogAnimCurve[_fogAnimCurve.length - 1].time;

      if (_curveTime > endAnimTime)
      {
        _changeFogColor = false;
        // Clamping lets the final frame evaluate the exact end value before the blend stops.
        _curveTime = endAnimTime;
      }

      float t = _fogAnimCurve.Evaluate(_curveTime);
      RenderSettings.fogColor = Color.Lerp(_fogOriginalColor, _forTargetColor, t);
    }
  }
}
