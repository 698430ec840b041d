/*
 * The creator builds DropObjectives from serialized lists of areas and drop prefabs. One overload
 * picks both at random and records their indices. The other rebuilds an objective from indices
 * stored earlier.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropObjectiveCreator : MonoBehaviour
{
  [SerializeField]
  private Texture2D _icon;
  [SerializeField]
  private List<DropObject> _dropObjects;
  [SerializeField]
  private List<MissionArea> _areas;

  public DropObjective Create(MissionSpot currentSpot, MissionArea a1, MissionArea a2)
  {
    int index = Random.Range(0, _areas.Count);
    MissionArea area = _areas[index];
    // Redraws until the area differs from both excluded areas. At least one other area must exist,
    // or the loop keeps drawing.
    while (area == a1 || area == a2)
    {
      index = Random.Range(0, _areas.Count);
      area = _areas[index];
    }
    int dropIndex = Random.Range(0, _dropObjects.Count);
    DropObject dropObject = _dropObjects[dropIndex];
    return new DropObjective(currentSpot, _icon, area, dropObject, index, dropIndex);
  }

  /// <summary>
  /// Indices must lie within the lists, or indexing throws.
  /// </summary>
  public DropObjective Create(MissionSpot currentSpot, int arean, int dropn)
  {
    MissionArea area = _areas[arean];
    DropObject dropObject = _dropObjects[dropn];
    return new DropObjective(currentSpot, _icon, area, dropObject, arean, dropn);
  }
}
