/*
 * Marks a scene object for the mission radar, holding its shape, state, and whether it shows
 * outside the radar view.
 */
using UnityEngine;

public class VisibleOnRadar : MonoBehaviour
{
	[SerializeField]
	private MissionRadar.ItemShape _shape;
	[SerializeField]
	private MissionRadar.ItemState _state;
	[SerializeField]
	private bool _visibleOutOfRadarView;

	public int Id { get; private set; }

	public MissionRadar.ItemShape Shape
	{
		get
		{
			return _shape;
		}
	}

	public MissionRadar.ItemState State { get; set; }

	public bool VisibleOutOfRadarView
	{
		get
		{
			return _visibleOutOfRadarView;
		}
	}

	private void Awake()
	{
		// Derives the id from the distance to the world origin at Awake. Example: a distance of
		// 25.7 gives 1025, so objects at the same whole distance share an id.
		Id = 1000 + (int)transform.position.magnitude;
		// Copies the inspector state once; after that, State changes only through its setter.
		State = _state;
	}

	public Vector3 MapPosition()
	{
		return transform.position;
	}
}
