/*
 * Watches a target against a fixed world-space box, firing EventOutOfBounds once when it leaves
 * and EventBackToBounds once when it returns; nothing is checked until SetTarget is called.
 */
using UnityEngine;

public class MapBounds : MonoBehaviour
{
    [SerializeField] Bounds _mapBounds;
    Transform _airplaneTransform;
    bool _insideTriggered, _outsideTriggered;

    public System.Action EventOutOfBounds, EventBackToBounds;

    public void SetTarget(Transform target)
    {
        _airplaneTransform = target;
    }

    void Update()
    {
        if (_airplaneTransform == null)
            return;

        if (_mapBounds.Contains(_airplaneTransform.position))
        {
            if (_outsideTriggered)
            {
                _outsideTriggered = false;
                if (EventBackToBounds != null)
                    EventBackToBounds();
            }
        }
        else
        {
            // The flag makes each event fire only on the transition; a target that starts inside
            // fires nothing.
            if (!_outsideTriggered)
            {
                _outsideTriggered = true;
                if (EventOutOfBounds != null)
                    EventOutOfBounds();
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(_mapBounds.center, _mapBounds.size);
    }
}
