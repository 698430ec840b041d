using System.Collections.Generic;
using UnityEngine;

public class RescueObjectiveCreator : MonoBehaviour
{
  [SerializeField]
  private Texture2D _icon;
  [SerializeField]
  private List<MissionArea> _areas;

  /// <summary>
  /// Rerolls until the pick is neither a1 nor a2; the list needs at least one other area.
  /// </summary>
  public RescueObjective Create(MissionSpot currentSpot, MissionArea a1, MissionArea a2)
  {
    int index = Random.Range(0, _areas.Count);
    while (_areas[index] == a1 || _areas[index] == a2)
      index = Random.Range(0, _areas.Count);
    return new RescueObjective(currentSpot, _icon, _areas[index], index);
  }

  /// <summary>
  /// Rebuilds an objective from its saved area index.
  /// </summary>
  public RescueObjective Create(MissionSpot currentSpot, int arean)
  {
    return new RescueObjective(currentSpot, _icon, _areas[arean], arean);
  }
}
