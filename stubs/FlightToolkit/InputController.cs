// Stand-in for the UnityFS toolkit's InputController and Conversions (an outside toolkit, not in src/; written
// from the callers in src/): a control input fed manually (axis -1..1 and a button with a latched press).
using System;
using UnityEngine;

[Serializable]
public class InputController
{
	float _axis;
	bool _button, _pressed;

	public void SetManualInputMinusOneToOne(float value) { _axis = Mathf.Clamp(value, -1f, 1f); }
	public void SetManualInputButtonPressed(bool pressed)
	{
		if (pressed && !_button) _pressed = true;
		_button = pressed;
	}
	public float GetAxisInput() { return _axis; }
	public bool GetButton() { return _button; }
	/// <summary>True once per press, even if the button was released again before the reader looked.</summary>
	public bool GetButtonPressed()
	{
		bool pressed = _pressed;
		_pressed = false;
		return pressed;
	}
}

public static class Conversions
{
	public const float MetersPerSecondToKnots = 1.94f;
	public const float MetersToFeet = 3.28f;
}
