/*
 * Stretches this object's local z scale toward a target while attached, and flattens it to zero
 * length otherwise.
 */
using UnityEngine;

public class FuelCable : MonoBehaviour {

  #region Public

  public Transform Target {
    get => _target;
    set => _target = value;
  }

  public bool Attach {
    get => _attach;
    set => _attach = value;
  }

  #endregion

  #region Private

  [SerializeField] private float _scale;

  private Transform _target;
  private bool _attach;

  private void Update() {
    if (Target == null) {
      return;
    }

    //Animate endpoint from plane dock
    if (!_attach) {
      transform.localScale = new Vector3(_scale, _scale, 0);
      return;
    }

    //Calculate rotation
    Vector3 dest = (_target.position - (transform.position - Vector3.up * 3));
    transform.rotation = Quaternion.LookRotation(dest);
    transform.localScale = new Vector3(_scale, _scale, dest.magnitude);
  }

  #endregion
}
