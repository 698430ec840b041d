/*
 * Trigger volume that lifts the airplane while it is inside and reports entering and leaving
 * through events. The trigger callbacks only latch a change, and Update raises the matching event
 * on the next frame. PlaceRandom drops the volume onto terrain or water at a random spot.
 */
using UnityEngine;
using System;

public class PushUpAirTrigger : MonoBehaviour {

    public enum TriggerState
    {
        None,
        Enter,
        Exit
    }

    [SerializeField]
    private int _id;
    [SerializeField]
    private float _force;

    private TriggerState _state;
    private float _changedStateTimer;
    private bool _changed;

    private GameObject _parent;

    public int Id { get { return _id; } }

    private readonly string AirplanecolliderTag = "AirplaneBody";

    public Action EventEnterAirCurrent;
    public Action EventExitAirCurrent;

    int _layerMask;

    void Awake()
    {
        _layerMask = LayerMask.GetMask("Terrain", "Water");
    }

    void Start()
    {
        _state = TriggerState.None;
    }
    
    void OnTriggerStay(Collider collider)
    {
        if(collider.tag == AirplanecolliderTag)
        {
            if(_parent == null)
            {
                // Cached from the first airplane collider seen, so later contacts move that same
                // object.
                _parent = FindParentWithRigidBody(collider.gameObject);
            }
            // Translate uses local space by default, so the lift follows the object's own up axis
            // at _force units per second.
            _parent.transform.Translate(Vector3.up * _force * Time.deltaTime);
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        // While a change is waiting for Update, further enters or exits are ignored, so only the
        // first change is reported.
        if(!_changed)
        {
            if(AirplanecolliderTag == collider.tag)
            {
                _changed = true;
                _state = TriggerState.Enter;
            }
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (!_changed)
        {
            if (AirplanecolliderTag == collider.tag)
            {
                _changed = true;
                _state = TriggerState.Exit;
            }
        }
    }

    void Update()
    {
        if(_changed && _changedStateTimer < 0.5f)
        {
            _changedStateTimer += GameTime.DeltaTime;
            // The timer is zero when this starts, so after adding one frame's delta it is at least
            // that delta, and the event fires on the first Update after the change.
            if(_changedStateTimer >= GameTime.DeltaTime)
            {
                _changed = false;
                _changedStateTimer = 0;
                if(_state == TriggerState.Enter)
                {
                    if(EventEnterAirCurrent != null)
                    {
                        EventEnterAirCurrent();
                    }
                    
                }
                else if(_state == TriggerState.Exit)
                {
                    if(EventExitAirCurrent != null)
                    {
                        EventExitAirCurrent();
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Returns the nearest ancestor with a Rigidbody, searching from the collider's parent upward,
    /// or null.
    /// </summary>
    GameObject FindParentWithRigidBody(GameObject gameObject)
    {
        Transform parent = gameObject.transform.parent;

        while(parent != null)
        {
            if (parent.GetComponent<Rigidbody>())
                return parent.gameObject;

            parent = parent.parent;
        }

        return null;
    }

    public void PlaceRandom()
    {
        var x = UnityEngine.Random.Range(-15000, 15000);
        var z = UnityEngine.Random.Range(-15000, 15000);

        RaycastHit hit = new RaycastHit();
        // Casts straight down from a height of 10000 at an x and z between -15000 and 14999; if
        // nothing is hit, the volume keeps its old position.
        if(Physics.Raycast(new Ray(new Vector3(x, 10000.0f, z), -Vector3.up), out hit, Mathf.Infinity, _layerMask))
        {
            var position = hit.point;

            // Raises the volume between 50 and 400 units above the hit point.
            position.y += UnityEngine.Random.Range(50f, 400f);
            this.transform.position = position;
        }
    }
}
