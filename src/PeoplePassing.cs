/*
 * Once StartCrossing is set, moves a person from this object's position to one unit above End over
 * about one second of game time, then raises EventFinishedCrossing and parents the person to End.
 */
using UnityEngine;
using System;

public class PeoplePassing : MonoBehaviour {

    [SerializeField]
    private Transform _person;

    private Transform _end;

    private bool _startCrossing;
    private float _timer;

    public Action EventFinishedCrossing;

    public Transform End
    {
        get { return _end; }
        set { _end = value; }
    }
    public bool StartCrossing
    {
        get { return _startCrossing; }
        set { _startCrossing = value; }
    }

    void Update()
    {
        if(!_startCrossing)
            return;

        // End must be assigned before crossing starts. The Lerp factor is the accumulated time, so
        // at 60 frames per second it reaches 1 after about 60 frames.
        var position = Vector3.Lerp( this.transform.position, this._end.position + Vector3.up, _timer += GameTime.DeltaTime );
        
        _person.position = position;

        if(_timer >= 1.0f)
        {
            _startCrossing = false;
            _timer = 0.0f;

            if( EventFinishedCrossing != null)
            {
                EventFinishedCrossing();
            }

            _person.transform.parent = _end;
        }
    }

}
