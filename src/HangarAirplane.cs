using UnityEngine;

public class HangarAirplane : MonoBehaviour {
  #region Public

  /// <summary>
  /// HomeUIController copies these into the hangar camera's distance limits when the plane spawns.
  /// </summary>
  public float CameraDistanceMin => _cameraDistanceMin;
  public float CameraDistanceMax => _cameraDistanceMax;
  public float MaxSpeed => _maxSpeed;
  public float Handling => _handling;
  public float Weight => _weight;

  #endregion Public

  #region Private

  [SerializeField] private float _cameraDistanceMin = 10f;
  [SerializeField] private float _cameraDistanceMax = 20f;
  /// <summary>
  /// Normalized value from 0 to 1
  /// </summary>
  [SerializeField] private float _maxSpeed;
  /// <summary>
  /// Normalized value from 0 to 1
  /// </summary>
  [SerializeField] private float _handling;
  /// <summary>
  /// Normalized value from 0 to 1
  /// </summary>
  [SerializeField] private float _weight;

  #endregion Private
}
