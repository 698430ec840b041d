/*
 * Converts Screen.safeArea from pixels into 0..1 viewport units and keeps the first result for
 * every later call, with no way to refresh it. HasSafeArea reports whether that rect differs from
 * the full screen.
 */
using UnityEngine;

public static class SafeAreaImporter 
{
	private static Rect? cachedSafeAreaRect;

	public static Rect GetRect()
	{
		if(cachedSafeAreaRect != null)
			return cachedSafeAreaRect.Value;

		Rect rawSafeArea = Screen.safeArea;

		// Example: (0, 34, 1125, 2330) on a 1125 by 2436 screen gives about (0, 0.014, 1, 0.957).
		return (cachedSafeAreaRect = NormalizeSafeArea(rawSafeArea)).Value;
	}

	public static bool HasSafeArea()
	{
		var safeArea = GetRect();

		// True when any edge differs from (0, 0, 1, 1) by more than 0.01.
		return Mathf.Abs(safeArea.x) > 0.01f || Mathf.Abs(safeArea.y) > 0.01f
			|| Mathf.Abs(1-safeArea.width) > 0.01f || Mathf.Abs(1-safeArea.height) > 0.01f;
	}

	private static Rect NormalizeSafeArea(this Rect refRect)
	{
		if(Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
		{
			refRect.x = refRect.x / Screen.width;
			refRect.y = refRect.y / Screen.height;
		} else
		{
			refRect.x = refRect.x / Screen.width;
			refRect.y = refRect.y / Screen.height;
		}
		refRect.width = refRect.width / Screen.width;
		refRect.height = refRect.height / Screen.height;
		return refRect;
	}
}
