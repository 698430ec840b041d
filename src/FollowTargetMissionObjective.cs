/*
 * Mission objective that holds follow-distance settings for a target and completes either when a
 * collider sharing the target's tag enters its trigger or when its countdown runs out.
 */
using UnityEngine;


public class FollowTargetMissionObjective : MissionObjective
{
    [SerializeField]
    private Transform _target;
    [SerializeField]
    private float _minDistance;
    [SerializeField]
    private float _maxDistance;
    [SerializeField]
    private float _toleranceNear;
    [SerializeField]
    private float _toleranceFar;

    #region Properties (5) 

    public Transform Target
    {
        get
        {
            return _target;
        }
    }

    public float MinDistance
    {
        get
        {
            return _minDistance;
        }
    }

    public float MaxDistance
    {
        get
        {
            return _maxDistance;
        }
    }

    public float ToleranceNear
    {
        get
        {
            return _toleranceNear;
        }
    }

    public float ToleranceFar
    {
        get
        {
            return _toleranceFar;
        }
    }

    #endregion Properties 

    #region Methods (2) 

    // Private Methods (1) 

    void OnTriggerEnter(Collider collider)
    {
        // Compares tags, so any object tagged like the target completes the objective, not just
        // the target itself.
        if (Active && !Completed && 
            collider.tag == _target.tag)
        {
            NotifyCompleted(0.0f);
        }
    }

    // Protected Methods (1) 

    protected override void Update()
    {
        if (Active && !Completed && _countDown)
        {
            // Clamping to zero and clearing _countDown make the completion fire once; base Update
            // is not called.
            if ((_remaningTime -= GameTime.DeltaTime) <= 0.0f)
            {
                _remaningTime = 0.0f;
                _countDown = false;
                NotifyCompleted(0.0f);
            }
        }
    }

    #endregion Methods 
}
