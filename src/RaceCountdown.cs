using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the numbers from one value down to another, one a second, then hides itself and raises
/// CountdownEnded.
/// </summary>
public class RaceCountdown : MonoBehaviour
{
	[SerializeField]
	private UILabel _label;

	[SerializeField]
	private UITweener _tick;

	public Action CountdownEnded;

	public void StartCountdown(uint from, uint to)
	{
		StopAllCoroutines();
		StartCoroutine(Countdown(from, to));
	}

	private IEnumerator Countdown(uint from, uint to)
	{
		for (long i = from; i >= to; i--)
		{
			_label.text = i.ToString();
			_tick.ResetToBeginning();
			_tick.PlayForward();
			yield return new WaitForSeconds(1f);
		}
		if (CountdownEnded != null)
			CountdownEnded();
		gameObject.SetActive(false);
	}
}
