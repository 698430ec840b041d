/*
 * Breaks an object apart when enabled and rebuilds it for pooling. OnEnable records each child
 * Rigidbody's local pose, then sends the body along with the parent's velocity, hides it, or gives
 * it a random impulse and spin, and detaches it. An optional particle effect is detached, laid on
 * the ground and restarted. RestoreBodies puts everything back from the recorded poses and
 * deactivates the object; PoolReset runs it when the pool reclaims it.
 */
using Framework;
using BRIBEVEL.Core;
using UnityEngine;

public class Exploder : MonoBehaviour, GameObjectPool.IPoolable
{
    [SerializeField]
    private Vector3 _explosionDirection;
    [SerializeField]
    private Vector3 _directionRandomness;
    [SerializeField]
    private float _duration;
    [SerializeField]
    private Vector3 _rotationRandomness;
    /// <summary>
    /// Chance that a body is launched rather than hidden; with 0.7, a Random.value roll above 0.7
    /// (about 30% of bodies) hides the body.
    /// </summary>
    [SerializeField, Range(0,1)]
    private float _showChance;
    [SerializeField]
    private bool _toFollowAirplaneDirection;
    [SerializeField]
    private Rigidbody _planeBody;

    private Rigidbody[] _bodies;
    /// <summary>
    /// One slot per body plus a last slot holding the effect transform's local pose.
    /// </summary>
    private Vector3[] _bodiesInitialPosition;
    private Quaternion[] _bodiesInitialRotation;

    private GameObjectPool _pool;

    [SerializeField]
    private Transform _effectTransform;

    private IUnityObjectManager ObjectManager => _pool ?? UnityObjectManager.Default;
    public GameObjectPool Pool { set { _pool = value; } }

    private void OnEnable()
    {
        // Requires a parent transform; its Rigidbody is only read when following the airplane, so
        // it may be absent otherwise.
        Rigidbody parentRigidbody = transform.parent.GetComponent<Rigidbody>();
        // Only active children are returned, which is why RestoreBodies reactivates hidden bodies
        // before the next enable.
        _bodies = GetComponentsInChildren<Rigidbody>();
        _bodiesInitialPosition = new Vector3[_bodies.Length + 1];
        _bodiesInitialRotation = new Quaternion[_bodies.Length + 1];

        Vector3 randomDir = new Vector3();
        Vector3 rotationDirection = new Vector3();
        
        for (int i = 0; i < _bodies.Length; i++)
        {
            //Saving the initial state of the object part
            _bodiesInitialPosition[i] = _bodies[i].transform.localPosition;
            _bodiesInitialRotation[i] = _bodies[i].transform.localRotation;

            if (_toFollowAirplaneDirection)
            {
                //setting the initial velocity
                _bodies[i].velocity = parentRigidbody.velocity;
                _bodies[i].transform.parent = null;
            }
            else if (Random.value > _showChance)
            {
                _bodies[i].gameObject.SetActive(false);
            }
            else{
                Rigidbody body = _bodies[i];

                //Adding force to the object so it flys
                //Random direction
                if (!_toFollowAirplaneDirection)
                     randomDir = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                 else
                     randomDir = new Vector3(Random.Range(-0.1f, 0.1f) + _planeBody.velocity.x, Random.Range(-0.1f, 0.1f) + _planeBody.velocity.y, Random.Range(-0.1f, 0.1f) + _planeBody.velocity.z);

                // Adds per-axis scaled noise to the base direction; e.g. _explosionDirection
                // (0,5,0), _directionRandomness (2,0,2) and randomDir (0.5,-0.3,-1) give (1,5,-2),
                // which TransformDirection turns from local into world space.
                Vector3 direction = _explosionDirection + new Vector3(randomDir.x * _directionRandomness.x, randomDir.y * _directionRandomness.y, randomDir.z * _directionRandomness.z); 
                body.AddForce(transform.TransformDirection(direction), ForceMode.Impulse);

                //Random rotation direction
                if (!_toFollowAirplaneDirection)
                    rotationDirection = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                else
                    rotationDirection = new Vector3(Random.Range(-0.1f, 0.1f)  + _planeBody.angularVelocity.x, Random.Range(-0.1f, 0.1f) + _planeBody.angularVelocity.y, Random.Range(-0.1f, 0.1f) + _planeBody.angularVelocity.z);
                // Torque is applied in world axes, each random component scaled by the matching
                // _rotationRandomness axis.
                body.AddTorque(new Vector3(rotationDirection.x * _rotationRandomness.x, rotationDirection.y * _rotationRandomness.y, rotationDirection.z * _rotationRandomness.z), ForceMode.Impulse);

                //Removing from the plane transform so it's no longer rotatin along with the plane
                body.transform.parent = null;
            }
        }

        if (_effectTransform)
        {
            _bodiesInitialPosition[_bodiesInitialPosition.Length - 1] = _effectTransform.localPosition;
            _bodiesInitialRotation[_bodiesInitialRotation.Length - 1] = _effectTransform.localRotation;
            _effectTransform.parent = null;

            _effectTransform.eulerAngles = new Vector3(-90,0,0);
            _effectTransform.position = new Vector3(_effectTransform.position.x, 0.01f, _effectTransform.position.z);
            // Clearing and stopping before Play restarts the particles from empty on every enable,
            // including reuse from a pool.
            _effectTransform.GetComponent<ParticleSystem>().Clear(true);
            _effectTransform.GetComponent<ParticleSystem>().Stop(true);
            _effectTransform.GetComponent<ParticleSystem>().Play(true);
        }
    }

    public void RestoreBodies()
    {
        // Null until OnEnable has run once, so an object that never exploded is left untouched.
        if (_bodies != null)
        {
            for (int i = 0; i < _bodies.Length; i++)
            {
                Rigidbody body = _bodies[i];
                body.velocity = Vector3.zero;
                body.transform.parent = transform;
                body.transform.localPosition = _bodiesInitialPosition[i];
                body.transform.localRotation = _bodiesInitialRotation[i];
                body.gameObject.SetActive(true);
            }

            if(_effectTransform)
            {
                _effectTransform.parent = transform;
                _effectTransform.localPosition = _bodiesInitialPosition[_bodiesInitialPosition.Length - 1];
                _effectTransform.localRotation = _bodiesInitialRotation[_bodiesInitialRotation.Length - 1];
            }

            // Deactivating last lets the next SetActive(true) rerun OnEnable and explode the
            // object again.
            gameObject.SetActive(false);
        }
    }

    public void PoolReset(GameObject original)
    {
        if (_bodies != null)
        {
            CancelInvoke();
            RestoreBodies();
        }
    }
}
