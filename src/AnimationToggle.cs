/*
 * Plays one serialized clip forward or backward on the object's Animation component. Awake sets
 * the clip to ClampForever so it holds its end pose, and Update stops it once its normalized time
 * leaves 0..1. ToggleAnim reverses direction on each call. PlayForward and PlayBackward each set a
 * direction and make the next toggle play the other way.
 */
using UnityEngine;

public class AnimationToggle : MonoBehaviour
{
    [SerializeField]
    private AnimationClip _clip;

    private Animation _animation;
    private bool _forward = true;

    private void Awake()
    {
        _animation = GetComponent<Animation>();
        _animation[_clip.name].wrapMode = WrapMode.ClampForever;
    }

    public void ToggleAnim()
    {
        if (_animation)
        {
            _animation[_clip.name].speed = _forward ? 1 : -1;
            // A stopped clip is rewound to 0, so a backward play starts from its end.
            if (!_animation.isPlaying)
            {
                _animation[_clip.name].normalizedTime = _forward ? 0 : 1;
            }
            _animation.Play(_clip.name);
            _forward = !_forward;
        }
    }

    public void PlayForward()
    {
        if (_animation)
        {
            _animation[_clip.name].speed = 1;
            // This makes the next ToggleAnim play backward. If the clip is already running, only
            // its speed flips, so it reverses from its current point.
            _forward = false;
            if (!_animation.isPlaying)
            {
                _animation[_clip.name].normalizedTime = 0;
                _animation.Play(_clip.name);
            }
        }
    }

    public void PlayBackward()
    {
        if (_animation)
        {
            _animation[_clip.name].speed = -1;
            _forward = true;
            if (!_animation.isPlaying)
            {
                _animation[_clip.name].normalizedTime = 1;
                _animation.Play(_clip.name);
            }
        }
    }

    void Update()
    {
        if (_animation)
        {
            if (_animation[_clip.name].normalizedTime < 0 || _animation[_clip.name].normalizedTime > 1)
            {
                _animation.Stop(_clip.name);
            }
        }
    }
}
