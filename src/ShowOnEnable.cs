/*
 * Restarts the UITweener on this object from its beginning every time the object is enabled.
 */
using UnityEngine;

public class ShowOnEnable : MonoBehaviour 
{
	void OnEnable () 
	{
		UITweener tween = GetComponent<UITweener>();
		tween.PlayForward();
		tween.ResetToBeginning();
	}
}
