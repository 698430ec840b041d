using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws MissionRadar's items: one marker per item, coloured by state and shaped by shape, on a
/// disc turned with the heading; an item out of view that stays visible becomes an edge arrow.
/// </summary>
public class RadarUIController : MonoBehaviour
{
	[SerializeField]
	private UILabel _scaleLabel;
	[SerializeField]
	private UITweener _radarAlert;
	[SerializeField]
	private Transform _markersRoot;
	[SerializeField]
	private UISprite _marker;
	[SerializeField]
	private string _arrowSprite;
	[SerializeField]
	private string[] _shapeSprites;
	[SerializeField]
	private Color[] _stateColors;

	private readonly Dictionary<int, UISprite> _markers = new Dictionary<int, UISprite>();

	public void UpdateScaleLabel(int scale)
	{
		_scaleLabel.text = "x" + scale;
	}

	public void PlayRadarAlert()
	{
		_radarAlert.ResetToBeginning();
		_radarAlert.PlayForward();
	}

	public void UpdateRadar(ICollection<MissionRadar.RadarItem> items, float headingDegrees)
	{
		// Turning the disc by the heading keeps the airplane's course pointing up.
		_markersRoot.localEulerAngles = new Vector3(0, 0, headingDegrees);
		foreach (var marker in _markers.Values)
			marker.gameObject.SetActive(false);

		foreach (var item in items)
		{
			UISprite marker;
			if (!_markers.TryGetValue(item.Number, out marker))
			{
				marker = Instantiate(_marker.gameObject).GetComponent<UISprite>();
				marker.transform.parent = _markersRoot;
				marker.transform.localScale = Vector3.one;
				_markers[item.Number] = marker;
			}
			bool arrow = item.OutOfView && item.VisibleOutOfView;
			if (item.Shape == MissionRadar.ItemShape.None || (item.OutOfView && !arrow))
				continue;

			marker.gameObject.SetActive(true);
			marker.spriteName = arrow ? _arrowSprite : Pick(_shapeSprites, (int)item.Shape, marker.spriteName);
			marker.color = Pick(_stateColors, (int)item.State, Color.white);
			marker.transform.localPosition = new Vector3(item.Position.x, item.Position.y, 0);
			// Angle is clockwise from up, in radians.
			marker.transform.localEulerAngles = new Vector3(0, 0, arrow ? -item.Angle * Mathf.Rad2Deg : 0);
		}
	}

	private static T Pick<T>(T[] values, int index, T otherwise)
	{
		return index < values.Length ? values[index] : otherwise;
	}
}
