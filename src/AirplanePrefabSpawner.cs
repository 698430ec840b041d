/*
 * Spawns an AI airplane prefab at this object's position and rotation, then changes the hierarchy
 * so that this spawner rides along as a child of the airplane. Start spawns once; if the bundle is
 * not ready, SpawnInstance only requests the download and returns, and Start does not try again.
 * For objectives, the airplane's radar item is made active and then deactivated when the sibling
 * MissionObjective completes. OnDestroy destroys the spawned instance.
 */
using System;
using UnityEngine;

public class AirplanePrefabSpawner : MonoBehaviour
{
    [SerializeField]
    private Track _track;

    [SerializeField]
    private bool _loop;

    [SerializeField]
    private int _initialNode;

    [SerializeField]
    private bool _isObjective;

    [SerializeField]
    private bool _currentPositionAsInitial;

    [SerializeField]
    private float _startDelay;

    [SerializeField]
    private AirplaneData _airplaneData;
	
    [SerializeField]
    private GameObject _smokePowerUp;
	
    [SerializeField]
    private Color _smokeColor;

    protected GameObject _instance;

    private void Start()
    {
        if (!_instance)
        {
            SpawnInstance();
        }
    }

    private void OnDestroy()
    {
        DestroyInstance();
    }

    private void DestroyInstance()
    {
        if (_instance)
        {
            Destroy(_instance);
        }

        _instance = null;
    }

    protected void SpawnInstance()
    {
        if (_airplaneData == null)
        {
            // A missing AirplaneData stops spawning with an exception instead of a silent skip.
            throw new ArgumentNullException("AirplaneData not set for AirplanePrefabSpawn");
        }

        if (!_airplaneData.IsReady)
        {
            _airplaneData.Request();
            return;
        }
		var instance = Instantiate(_airplaneData.AirplaneAI, this.transform.position, this.transform.rotation);
		instance.name = _airplaneData.AirplaneAI.name;
		instance.transform.parent = gameObject.transform;
		instance.transform.localScale = _airplaneData.AirplaneAI.transform.localScale;
		
        _instance = instance;

		// Swaps the hierarchy: the airplane takes the spawner's former parent and the spawner
		// becomes its child, so this component and the MissionObjective on it move with the
		// airplane.
		_instance.transform.parent = transform.parent;
        transform.parent = _instance.transform;

        var followTrackAI = _instance.GetComponent<FollowTrackAI>();
        if (_isObjective)
        {
            // An objective's prefab must carry VisibleOnRadar, or this line throws.
            _instance.GetComponent<VisibleOnRadar>().State = MissionRadar.ItemState.Active;
            var missionObjective = GetComponent<MissionObjective>();
            if (missionObjective != null)
            {
                // The handler unsubscribes itself, so completion is handled only once.
                missionObjective.EventCompleted += ObjectiveCompleted;
            }
        }

        if (followTrackAI != null)
        {
            // Prefabs without FollowTrackAI spawn but get no track settings.
            followTrackAI.Init(_track, _loop, _currentPositionAsInitial, _startDelay, _initialNode);
        }
		
        if(_smokePowerUp != null)
        {
			var instanceSmoke = Instantiate(_smokePowerUp);
			var particles = instanceSmoke.GetComponent<ParticleSystem>();
            particles.startColor = new Color(_smokeColor.r,_smokeColor.g,_smokeColor.b,_smokeColor.a);
			instanceSmoke.transform.SetParent(_instance.transform);
			// The smoke sits at the airplane's origin and, as its child, follows it.
			instanceSmoke.transform.localPosition = Vector3.zero;
        }
    }

    private void ObjectiveCompleted()
    {
        _instance.GetComponent<VisibleOnRadar>().State = MissionRadar.ItemState.Deactive;
        var missionObjective = GetComponent<MissionObjective>();
        if (missionObjective != null)
        {
            missionObjective.EventCompleted -= ObjectiveCompleted;
        }
    }
}
