/*
 * Activating the powerup opens the drop gate and spawns one random drop prefab at the anchor after
 * 0.5 s. The gate closes 2.5 s later, and the powerup goes inactive after another 0.5 s, so one
 * drop takes 3.5 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DropPowerup : Powerup
{
  [SerializeField]
  private AnimationToggle _dropGateToggle;
  [SerializeField]
  private Transform _dropAnchor;
  [SerializeField]
  private Rigidbody _airplaneRigidBody;
  [SerializeField]
  private List<DropObject> _dropObjects;

  public override string Name => "Drop Powerup";

  protected override void Activate()
  {
    // State is ACTIVE for the whole coroutine and set back only at its end.
    _state = Powerup.State.ACTIVE;
    gameObject.SetActive(true);
    StartCoroutine(DropAction());
  }

  private IEnumerator DropAction()
  {
    if (_dropGateToggle != null)
      _dropGateToggle.PlayForward();

    yield return new WaitForSeconds(0.5f);
    DropObject();

    yield return new WaitForSeconds(2.5f);

    if (_dropGateToggle != null)
      _dropGateToggle.PlayBackward();

    yield return new WaitForSeconds(0.5f);

    gameObject.SetActive(false);
    _state = Powerup.State.INACTIVE;
  }

  private void DropObject()
  {
    DropObject drop = getRandomDropObject();

    if (drop == null)
      return;

    // The copy uses the anchor's position but the prefab's own rotation.
    GameObject dropGO = Instantiate(drop.gameObject, _dropAnchor.position, drop.transform.rotation);

    // Parenting makes the drop follow the plane.
    if (drop.KeepAttached)
      dropGO.transform.parent = _dropAnchor;

    // The prefab needs a Rigidbody, which takes the plane's current velocity.
    if (drop.KeepVelocity)
      dropGO.GetComponent<Rigidbody>().velocity = _airplaneRigidBody.velocity;
  }

  private DropObject getRandomDropObject()
  {
    // An empty or missing list skips the drop, but the gate animation still runs.
    if (_dropObjects == null || _dropObjects.Count == 0)
      return null;

    return _dropObjects[Random.Range(0, _dropObjects.Count)];
  }
}
