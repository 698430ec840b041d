using UnityEngine;

/// <summary>
/// Twin of AltitudeUIController for missions with a height limit: the bar fills up to that limit.
/// </summary>
public class RelativeAltitudeUIController : MonoBehaviour
{
	[SerializeField]
	private UIProgressBar _altitudeBar;

	[SerializeField]
	private UILabel _altitudeLabel;

	public void SetInfo(float altitude, float maxAltitude)
	{
		_altitudeLabel.text = $"{Mathf.FloorToInt(altitude * Conversions.MetersToFeet):00000}ft";
		_altitudeBar.value = altitude / maxAltitude;
	}
}
