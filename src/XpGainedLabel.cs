/*
 * Shows a "+ xp" label at a given x, replays every tween on the object from its start, and hides
 * itself on `OnAnimationEnd`.
 */
using UnityEngine;

public class XpGainedLabel : MonoBehaviour
{
	[SerializeField]
	private TweenPosition _tweenPosition;
	
	public void Show(int xp, float x)
	{
		// Non-finite x is rejected before the label changes.
		if(float.IsNaN(x) || float.IsInfinity(x))
			return;
		
		gameObject.GetComponent<UILabel>().text = "+ " + xp.ToString();
		gameObject.SetActive(true);

		_tweenPosition.from.x = x;
		// Equal from/to x keeps the tween's motion to the other axes.
		_tweenPosition.to.x = x;

		foreach (UITweener t in gameObject.GetComponents<UITweener>())
		{
			t.ResetToBeginning();
			t.PlayForward();
		}
	}
	
	public void OnAnimationEnd()
	{
		gameObject.SetActive(false);
	}
}
