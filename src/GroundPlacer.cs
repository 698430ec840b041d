using UnityEngine;

/// <summary>
/// Utility to place an object over the ground below it.
/// </summary>
public class GroundPlacer : MonoBehaviour {
  #region Private

  /// <summary>
  /// Distance to maintain from the ground when place it.
  /// </summary>
  [SerializeField]
  private float _groundDistance = 1f;

  /// <summary>
  /// raycasts this object against any collider below.
  /// </summary>
  [ContextMenu("Place")]
  public void Place() {
    // Only the y coordinate changes. If nothing is hit below, the object stays where it is.
    RaycastHit hit = new RaycastHit();

    //raycast
    if (Physics.Raycast(transform.position, Vector3.down, out hit, Mathf.Infinity)) {

      //move only y axis
      transform.position = new Vector3(
          transform.position.x,
          hit.point.y + _groundDistance,
          transform.position.z
      );
    }
  }

  #endregion Private
}
