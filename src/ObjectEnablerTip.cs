/*
 * A Tip that, after the base show or hide logic, also activates or deactivates the inspector-set
 * _tipObject.
 */
using UnityEngine;

public class ObjectEnablerTip : Tip
{
	[SerializeField]
	private GameObject _tipObject;

	public GameObject TipObject => _tipObject;

	public override void ShowTip()
	{
		base.ShowTip();
		_tipObject.SetActive(true);
	}

	public override void HideTip()
	{
		base.HideTip();
		_tipObject.SetActive(false);
	}
}
