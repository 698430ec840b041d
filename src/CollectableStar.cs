using System;
using UnityEngine;

/// <summary>
/// A star pickup of the mission's base scene: the airplane's body flying through it collects it
/// once and hides it.
/// </summary>
public class CollectableStar : MonoBehaviour
{
    private readonly string AirplanecolliderTag = "AirplaneBody";

    public Action<CollectableStar> OnStarCollected;

    private void OnTriggerEnter(Collider collider)
    {
        if (!collider.CompareTag(AirplanecolliderTag))
            return;

        gameObject.SetActive(false);
        if (OnStarCollected != null)
            OnStarCollected(this);
    }
}
