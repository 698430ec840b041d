/*
 * Builds the data for a radar display from three sources: mission objectives, free-flight
 * objectives and `VisibleOnRadar` components. `GetRadarItems` turns each source's map position
 * into a point relative to the radar center. Points beyond the view radius are pinned to its edge.
 * Every point is then multiplied by a display scale. The results go into one `RadarItem` per
 * number or id, cached in a dictionary that persists between calls and is emptied only by the two
 * clear methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionRadar
{
	/// <summary>
	/// The objective and visible lists are the caller's own instances held by reference, so
	/// clearing them here also empties them for the caller.
	/// </summary>
	private List<MissionObjective> _objectives;
	private List<VisibleOnRadar> _visbleOnRadar;
	private List<FreeFlightObjective> _freeFlightObjectives;
	/// <summary>
	/// Objective `Number` and `VisibleOnRadar` `Id` share one key space. If two sources use the
	/// same number, they share one item, and whichever loop runs later in `GetRadarItems`
	/// overwrites its values.
	/// </summary>
	private Dictionary<int, RadarItem> _items;
	public enum ItemShape
	{
		Circle,
		Square,
		Cross,
		None,
	}

	public enum ItemState
	{
		Active,
		Deactive,
		Completed,
		Passengers,
		Rescue,
		Drop,
		Coin,
	}

	/// <summary>
	/// `Position` is relative to the radar center and already scaled. `Angle` is in radians,
	/// clockwise from up, and is non-zero only when the item was pinned to the edge.
	/// </summary>
	public class RadarItem
	{
		public int Number;
		public Vector2 Position;
		public ItemState State;
		public ItemShape Shape;
		public bool OutOfView;
		public bool VisibleOutOfView;
		public float Angle;
	}

	public MissionRadar(List<MissionObjective> objectives,List<VisibleOnRadar> visbleOnRadar)
	{
		_objectives = objectives;
		_visbleOnRadar = visbleOnRadar;
		_items = new Dictionary<int, RadarItem>();
		_freeFlightObjectives = new List<FreeFlightObjective>();
	}

	public void AddFreeFlightObjective(FreeFlightObjective objective){
		_freeFlightObjectives.Add(objective);
	}

	public void ClearAll(){
		if (_objectives != null) {
			_objectives.Clear ();
		}
		if (_visbleOnRadar != null) {
			_visbleOnRadar.Clear ();
		}
		_items.Clear ();
	}

	public void ClearObjectives(){
		if (_objectives != null) {
			_objectives.Clear ();
		}
		if (_freeFlightObjectives != null) {
			_freeFlightObjectives.Clear ();
		}
		_items.Clear ();
	}
	
	/// <summary>
	/// Refreshes the cached items in a fixed order: mission objectives, then free-flight
	/// objectives, then visible-on-radar objects. Only the map's x and z become the radar's x and
	/// y.
	/// </summary>
	public ICollection<RadarItem> GetRadarItems(Vector2 radarCenter,float viewRatio,float scale)
	{
		if (_objectives != null) {
			foreach (MissionObjective mo in _objectives) {
				RadarItem radarItem = null;
				if (!_items.TryGetValue (mo.Number, out radarItem)) {
					radarItem = new RadarItem ();
					_items [mo.Number] = radarItem;
					radarItem.Number = mo.Number;
					// `VisibleOutOfView` is set only when the item is first created, so later
					// calls never change it.
					radarItem.VisibleOutOfView = true;
				}
				float angle = 0f;
				Vector2 position = new Vector2 (mo.MapPosition ().x, mo.MapPosition ().z);
				bool limited = LimitPosition (radarCenter, ref position, viewRatio, out angle);
				ConvertScale (ref position, scale);
				radarItem.OutOfView = limited;
				radarItem.Position = position;
				radarItem.State = ConvertState (mo);
				radarItem.Angle = angle;
				radarItem.Shape = ConvertShape (mo.Type);
			}
		}
		if(_freeFlightObjectives != null){
			foreach (FreeFlightObjective ffo in _freeFlightObjectives) {
				RadarItem radarItem = null;
				if (!_items.TryGetValue (ffo.Number, out radarItem)) {
					radarItem = new RadarItem ();
					_items [ffo.Number] = radarItem;
					radarItem.Number = ffo.Number;
					radarItem.VisibleOutOfView = true;
				}
				float angle = 0f;
				Vector2 position = new Vector2 (ffo.MapPosition ().x, ffo.MapPosition ().z);
				bool limited = LimitPosition (radarCenter, ref position, viewRatio, out angle);
				ConvertScale (ref position, scale);
				radarItem.OutOfView = limited;
				radarItem.Position = position;
				// Free-flight objectives always show as active circles, whatever their own state.
				radarItem.State = MissionRadar.ItemState.Active;
				radarItem.Angle = angle;
				radarItem.Shape = MissionRadar.ItemShape.Circle;
			}
		}
		if (_visbleOnRadar != null) {
			foreach (VisibleOnRadar vor in _visbleOnRadar) {
				RadarItem radarItem = null;
				if (!_items.TryGetValue (vor.Id, out radarItem)) {
					radarItem = new RadarItem ();
					_items [vor.Id] = radarItem;
					radarItem.Number = vor.Id;
					radarItem.VisibleOutOfView = vor.VisibleOutOfRadarView;
				}
				float angle = 0f;
				Vector2 position = new Vector2 (vor.MapPosition ().x, vor.MapPosition ().z);
				bool limited = LimitPosition (radarCenter, ref position, viewRatio, out angle);
				ConvertScale (ref position, scale);
				radarItem.OutOfView = limited;
				radarItem.Position = position;
				radarItem.State = vor.State;
				radarItem.Angle = angle;
				// An inactive game object or a disabled component still keeps its item, but with
				// shape `None`.
				radarItem.Shape = vor.gameObject.activeInHierarchy && vor.enabled ? vor.Shape : ItemShape.None;
			}
		}
		// This is the dictionary's live `Values` view. Items whose source has left the lists keep
		// their last values until a clear method runs.
		return _items.Values;
	}

	/// <summary>
	/// Makes `position` relative to `radarCenter`. Returns true and moves it onto the circle of
	/// radius `viewRatio` when it lies farther out. Example: center (0,0), position (30,40),
	/// `viewRatio` 10 gives distance 50. Normalized, that is (0.6,0.8), so the angle is about
	/// 36.87° or 0.6435 rad. The result is (10·sin, 10·cos) = (6,8).
	/// </summary>
	private bool LimitPosition(Vector2 radarCenter,ref Vector2 position,float viewRatio,out float angle){
		position = position - radarCenter;
		float distance = position.magnitude;
		angle = 0f;
		if (distance > viewRatio) {
			position.Normalize ();
			// `Vector2.Angle` is unsigned, so the sign of the x component makes left-side points
			// negative. `Mathf.Sign(0)` is 1, so a point straight below gets π and lands at
			// (0,-`viewRatio`).
			angle = Vector2.Angle (position, Vector2.up) * Mathf.Sign (Vector2.Dot (position, Vector2.right)) * Mathf.Deg2Rad;
			position.x = viewRatio * Mathf.Sin (angle);
			position.y = viewRatio * Mathf.Cos (angle);
			return true;
		}
		return false;
	}

	private void ConvertScale(ref Vector2 pos,float scale){
		pos.x *= scale;
		pos.y *= scale;
	}

	private ItemState ConvertState(MissionObjective mo){
		// `Active` wins over `Completed` when an objective has both flags set.
		if (mo.Active) {
			return ItemState.Active;
		} else if (mo.Completed) {
			return ItemState.Completed;
		} else {
			return ItemState.Deactive;
		}
	}

	private ItemShape ConvertShape(MissionObjective.ObjectiveType ot){
		switch(ot){
		case MissionObjective.ObjectiveType.Airport:
			return ItemShape.Square;
		case MissionObjective.ObjectiveType.Moving:
			return ItemShape.Cross;
		case MissionObjective.ObjectiveType.Hidden:
			return ItemShape.None;
		default:
			return ItemShape.Circle;
		}
	}
}
