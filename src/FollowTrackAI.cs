/*
 * Moves a rigidbody along a track's path points: a target point slides along the path at a speed
 * set by the track's control points, and the body is steered toward that target every frame. Init,
 * run by Start or called from outside, loads the path and places the start node, and a delayed
 * Invoke then lets Update begin. Update advances the target, smooths the heading, sets velocity
 * and facing, and blends roll angle and speed between the surrounding control points. Pause and
 * Resume make the body kinematic and later give back its saved motion.
 */
using UnityEngine;

public class FollowTrackAI : MonoBehaviour
{
    [SerializeField] private float _moveSpeed = 10f;
    [SerializeField] private float _headingDamping = 0.1f;
    [SerializeField] private float _moveDamping = 1f;
	[SerializeField] private bool _loop;
    [SerializeField] private bool _currentPositionAsInitial;
    [SerializeField] private Track _track;
    [SerializeField] private float _startDelayInput = 0f;
    /// <summary>
    /// Path points per control point, which is the track's BetweenNodeCount plus one; Update uses
    /// it to map a path point back to its node.
    /// </summary>
    private int _betweenNodeCount;
    private Vector3[] _pathPoints;
    private int _currentPathPoint = 0;
    /// <summary>
    /// Progress from 0 to 1 along the segment that starts at _currentPathPoint.
    /// </summary>
    private float _currentPathPointFactor = 0f;
    private float _currentSpeed = 0f;
    private bool _readyToStart;
    private TrackControlPoint[] _controlPoints;
    private Vector3 _currentHeading;
    private Vector3 _currentTargetPosition;
    private Vector3 _savedVelocity;
    private Vector3 _savedAngularVelocity;
    private bool _paused;
    /// <summary>
    /// Set by Init, so Start does not run Init again over an earlier external call.
    /// </summary>
    private bool _inited;
    private Rigidbody _rigidbody;

    private void Start()
    {
        if(_track != null && !_inited)
            Init(_track, _loop, _currentPositionAsInitial, _startDelayInput);
        _rigidbody = GetComponent<Rigidbody>();
    }

    public void Init(Track track, bool loop, bool currentPositionAsInitial, float startDelay, int initialNode = 0)
    {
        _inited = true;
        _track = track;
        _loop = loop;
        _currentPositionAsInitial = currentPositionAsInitial;
        _pathPoints = _track.GetPath();
        _controlPoints = _track.ControlPoints;
        _betweenNodeCount = _track.BetweenNodeCount+1;
		// Each control point begins a run of BetweenNodeCount+1 path points, so node 2 with 4
		// between nodes starts at path point 10.
		_currentPathPoint = initialNode * _betweenNodeCount;
        if (!_currentPositionAsInitial)
            transform.position = _pathPoints[_currentPathPoint];
        _currentSpeed = _moveSpeed * _controlPoints[initialNode].SpeedFactor;
        _readyToStart = false;
        // Update stays idle until StartMovement runs, startDelay seconds from now.
        Invoke("StartMovement", startDelay);
    }

    private void StartMovement()
    {
        _readyToStart = true;
    }

    private void Update()
    {
            if (_paused || _track == null || !_readyToStart)
                return;
            // Speed is read once here; the control-point blend at the end of Update sets the speed
            // used on the next frame.
            float currentSpeed = _currentSpeed;
            if(_currentPathPoint < _pathPoints.Length-1)
            {
                float distance = Vector3.Distance(_pathPoints[_currentPathPoint], _pathPoints[_currentPathPoint + 1]);
                // Distance moved this frame as a fraction of the segment length: speed 10, delta
                // 0.05 and a 4-unit segment give 0.125.
                float displacement = currentSpeed * GameTime.DeltaTime / distance;
                _currentPathPointFactor += displacement;
                // Positive once the factor passes 1, and then it is the overshoot in world units:
                // factor 1.025 on a 4-unit segment leaves 0.1.
                float leftDistance = distance * (_currentPathPointFactor - 1f);
                if(leftDistance > 0f)
                {
                    if(_currentPathPoint+1 < _pathPoints.Length-1)
                    {
                        _currentPathPoint++;
                    }
                    else if(_loop)
                    {
                        _currentPathPoint = 0;
                        _currentPathPointFactor = 0f;
                    }
                    else
                    {
                        // Without looping the target parks at the final point: the whole last
                        // segment gives a factor of 1 below.
                        leftDistance = distance;
                    }
                    // The overshoot carries into the new segment as a fraction of that segment's
                    // length, so 0.1 on a 2-unit segment starts it at 0.05.
                    displacement = (_currentPathPointFactor = leftDistance / Vector3.Distance(_pathPoints[_currentPathPoint], _pathPoints[_currentPathPoint + 1]));
                }
                _currentTargetPosition = Vector3.Lerp(_pathPoints[_currentPathPoint], _pathPoints[_currentPathPoint + 1], _currentPathPointFactor);
            }
            Vector3 heading = _currentTargetPosition - transform.position;
            // heading is the whole offset to the target, so the smoothed heading, and with it the
            // velocity below, grows with the distance to the target.
            _currentHeading = Vector3.Lerp(_currentHeading, heading, _headingDamping * GameTime.DeltaTime);
            _rigidbody.velocity = _currentHeading * currentSpeed * _moveDamping;
            transform.LookAt(transform.position + _currentHeading);
            // Node index and the fraction of the way to the next node: with 5 points per node,
            // point 7 at factor 0.5 gives node 1 and (0.5 + 2) / 5 = 0.5.
            int currentTrackNode = Mathf.FloorToInt((float)_currentPathPoint / _betweenNodeCount);
            float pathPointControlFactor = (_currentPathPointFactor + (_currentPathPoint % _betweenNodeCount)) / _betweenNodeCount;
            // Roll and speed blend only while a next control point exists; on the last node both
            // keep their last values.
            if(currentTrackNode < _controlPoints.Length-1)
            {
                var eulerAngles = transform.localEulerAngles;
                eulerAngles.z = Mathf.LerpAngle(_controlPoints[currentTrackNode].Angle, _controlPoints[currentTrackNode + 1].Angle, pathPointControlFactor);
                transform.localEulerAngles = eulerAngles;
                _currentSpeed = _moveSpeed * Mathf.Lerp(_controlPoints[currentTrackNode].SpeedFactor, _controlPoints[currentTrackNode + 1].SpeedFactor, pathPointControlFactor);
            }
    }

    public void Pause()
    {
        _savedVelocity = _rigidbody.velocity;
        _savedAngularVelocity = _rigidbody.angularVelocity;
        // While kinematic, physics no longer moves the body, and Update returns early because of
        // _paused.
        _rigidbody.isKinematic = true;
        _paused = true;
    }

    public void Resume()
    {
        _rigidbody.isKinematic = false;
        // The saved motion is given back as impulses once the body is dynamic again.
        _rigidbody.AddForce(_savedVelocity, ForceMode.Impulse);
        _rigidbody.AddTorque(_savedAngularVelocity, ForceMode.Impulse);
        _paused = false;
    }

    public void OnDrawGizmos()
    {
        Gizmos.DrawSphere(_currentTargetPosition, 0.5f);
    }

}
