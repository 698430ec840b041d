/*
 * Gathers the air-current triggers below this object so they can be scattered or deactivated
 * together.
 */
using System.Collections.Generic;
using UnityEngine;

public class PushUpAirCurrents : MonoBehaviour {

    private List<PushUpAirTrigger> _currents;
    public System.Action EventBalloonAquired;

    void Start () {
        // The list is built once at Start, and GetComponentsInChildren skips inactive children by
        // default, so those are left out of both operations.
        _currents = new List<PushUpAirTrigger>(GetComponentsInChildren<PushUpAirTrigger>());
    }

    public void PlaceCurrentsRandom()
    {
        for( int i=0 ; i<_currents.Count ; i++ )
        {
            _currents[i].PlaceRandom();
        }
    }

    public void DeactivateAllCurrents()
    {
        for(int i=0; i<_currents.Count; ++i)
        {
            _currents[i].gameObject.SetActive(false);
        }
    }
}
