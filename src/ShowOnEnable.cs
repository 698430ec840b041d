using UnityEngine;

public class ShowOnEnable : MonoBehaviour 
{
	void OnEnable () 
	{
		UITweener _tw = GetComponent<UITweener>();
		// Replays the tween from its beginning on every enable.
		_tw.PlayForward();
		_tw.ResetToBeginning();
	}
}
