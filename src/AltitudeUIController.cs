/*
 * Shows an altitude in meters as a feet readout and fills a bar with its share of _maxAltitude,
 * which must not be zero.
 */
using UnityEngine;

public class AltitudeUIController : MonoBehaviour
{
	[SerializeField]
	private UIProgressBar _altitudeBar;

	[SerializeField]
	private UILabel _altitudeLabel;

	[SerializeField]
	private float _maxAltitude;

	public void SetInfo(float altitude)
	{
		// Floored and zero-padded to five digits, so 328.9 feet shows as 00328ft.
		_altitudeLabel.text = $"{Mathf.FloorToInt(altitude * Conversions.MetersToFeet):00000}ft";
		_altitudeBar.value = altitude / _maxAltitude;
	}
}
