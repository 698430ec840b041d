/*
 * A tenth of a second after start, resets the scroll view, moves any horizontal scroll bar to its
 * start, and stops dragging when the content fits.
 */
using UnityEngine;

public class CenterScrollView : MonoBehaviour
{
	void Start()
	{
		Invoke("SetUpScrollView", 0.1f);
	}

	private void SetUpScrollView()
	{
		var scrollView = gameObject.GetComponent<UIScrollView>();
		scrollView.ResetPosition();
		if(scrollView.shouldMoveHorizontally)
			scrollView.horizontalScrollBar.value = 0;
		scrollView.disableDragIfFits = true;
	}
}
