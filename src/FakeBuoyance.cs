/*
 * Bobs and rocks an object while playing, and eases it back to its starting local pose when
 * stopped. Start records that pose and picks a random frequency; ShouldPlay switches between the
 * two modes.
 */
using UnityEngine;

public class FakeBuoyance : MonoBehaviour
{
    [SerializeField]
    private Vector3 _flowDirection;
    [SerializeField]
    private float _rotationMagnitude = 1.25f;
    [SerializeField]
    private bool _startPlaying = true;
    [SerializeField]
    private float frequencyMin = 1f;
    [SerializeField]
    private float frequencyMax = 2f;

    private float magnitude = 0.0025f;
    private float randomFrequency;

    private Quaternion _startStateRot;
    private Vector3 _startStatePos;

    private bool _play;
    private bool _fullStop;

    private float _timer;

    void Start()
    {
        _startStateRot = transform.localRotation;
        _startStatePos = transform.localPosition;
        randomFrequency = Random.Range(frequencyMin, frequencyMax);
        _flowDirection.Normalize();
        _play = _startPlaying;
        _fullStop = !_startPlaying;
    }

    void Update()
    {
        if (_fullStop)
            return;

        if(_play == true)
        {
            // Adds a cosine step every frame rather than setting an offset, so the motion
            // accumulates; at Time.time 0 the object rises 0.0025 units per frame.
            transform.position += new Vector3(0.0f, Mathf.Cos(Time.time * randomFrequency) * magnitude, 0.0f);
            transform.eulerAngles += Mathf.Cos(Time.time * randomFrequency) * _rotationMagnitude * _flowDirection; 
        }
        else
        {
            _timer += GameTime.DeltaTime;

            // _timer is the lerp factor and Lerp clamps it at 1, so the pose lands exactly on the
            // start state once a second of game time has built up.
            transform.localRotation = Quaternion.Lerp(transform.localRotation, _startStateRot, _timer);
            transform.localPosition = Vector3.Lerp(transform.localPosition, _startStatePos, _timer);

            if (_timer >= 1.0f)
            {
                _fullStop = true;
                _timer = 0.0f;
            }
        }
    }

    public void ShouldPlay(bool should)
    {
        _play = should;
        _fullStop = false;
    }
}
