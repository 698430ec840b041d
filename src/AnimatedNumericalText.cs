/*
 * Counts a label's number toward a target over a set time, using unscaled time so Time.timeScale
 * does not slow it. SetValue starts the animation from _currentValue, and Update shows rounded
 * intermediate values until it reaches the exact goal.
 */
using UnityEngine;

public class AnimatedNumericalText : MonoBehaviour
{
	[SerializeField]
	private string _stringFormat;

	private UILabel _myLabel;

	private float _currentValue;

	private float _goalValue;

	private float _animationTime;

	private float _currentAnimationTime;

	private bool _animating;

	private void Awake()
	{
		_myLabel = GetComponent<UILabel>();
		_animating = false;
		_currentValue = 0f;
	}

	private void Update()
	{
		if (_animating)
		{
			_currentAnimationTime += Time.unscaledDeltaTime;
			if (_currentAnimationTime < _animationTime)
			{
				// For example, going from 0 to 100 over 1 second, the label shows 25 at 0.25
				// seconds.
				int shownValue = Mathf.RoundToInt(Mathf.Lerp(_currentValue, _goalValue, _currentAnimationTime / _animationTime));
				_myLabel.text = string.Format(_stringFormat, shownValue);
			}
			else
			{
				_currentValue = _goalValue;
				_myLabel.text = string.Format(_stringFormat, _currentValue);
				_animating = false;
			}
		}
	}

	public void SetNonAnimatedValue(int setValue)
	{
		_currentValue = setValue;
		_myLabel.text = string.Format(_stringFormat, _currentValue);
	}

	/// <summary>
	/// A call during an animation starts again from _currentValue, the last finished value, not the
	/// number on screen; an animationTime of 0 jumps to the goal on the next frame.
	/// </summary>
	public void SetValue(float setValue, float animationTime = 1f)
	{
		_animating = true;
		_currentAnimationTime = 0f;
		_animationTime = animationTime;
		_goalValue = setValue;
	}
}
