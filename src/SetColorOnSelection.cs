/*
 * Colors the attached widget from the selected value of the current popup list.
 */
using UnityEngine;

/// <summary>
/// Tie into a UIPopupList's selection to set a widget's color.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
[AddComponentMenu("NGUI/Examples/Set Color on Selection")]
public class SetColorOnSelection : MonoBehaviour
{
	UIWidget mWidget;

	public void SetSpriteBySelection ()
	{
		// Without a current popup list there is no value to read, so the method returns.
		if (UIPopupList.current == null)
			return;
		
		// The widget is looked up on first use and then reused.
		if (mWidget == null)
			mWidget = GetComponent<UIWidget>();

		// Values other than these seven names leave the color unchanged.
		switch (UIPopupList.current.value)
		{
			case "White": mWidget.color = Color.white; break;
			case "Red": mWidget.color = Color.red; break;
			case "Green": mWidget.color = Color.green; break;
			case "Blue": mWidget.color = Color.blue; break;
			case "Yellow": mWidget.color = Color.yellow; break;
			case "Cyan": mWidget.color = Color.cyan; break;
			case "Magenta": mWidget.color = Color.magenta; break;
		}
	}
}
