/*
 * Classifies the distance between a chaser and a target into bands set by a minimum, a maximum and
 * an inner tolerance at each end.
 */
using UnityEngine;

public class FollowAirplaneTracker
{
    public enum State { TooFar, TooClose, Good, Fail };

    private Transform _chaser;
    private Transform _target;
    private float _minDistance;
    private float _maxDistance;
    private float _toleranceNear;
    private float _toleranceFar;

    public FollowAirplaneTracker(Transform chaser, Transform target,
        float minDistance, float maxDistance,
        float toleranceNear, float toleranceFar)
    {
        _chaser = chaser;
        _target = target;
        _minDistance = minDistance;
        _maxDistance = maxDistance;
        _toleranceNear = toleranceNear;
        _toleranceFar = toleranceFar;
    }

    public State Calculate(out float distance)
    {
        distance = Vector3.Distance(_chaser.position, _target.position);

        State ret = State.Good;
        // With min 10, max 50, near 2 and far 5: 47 gives TooFar, 52 Fail, 11 TooClose, 9 Fail and
        // 30 Good; the far test runs first, so it wins where the bands overlap.
        if (distance > _maxDistance - _toleranceFar)
        {
            ret = distance > _maxDistance
                ? State.Fail
                : State.TooFar;
        }
        else if (distance < _minDistance + _toleranceNear)
        {
            ret = distance < _minDistance
                ? State.Fail
                : State.TooClose;
        }

        return ret;
    }

    public Vector3 GetTargetPosition()
    {
        return _target.position;
    }

    public Transform GetTarget()
    {
        return _target;
    }
}
