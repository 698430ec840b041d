using UnityEngine;

/// <summary>
/// This script demonstrates how to apply a random item from the database onto the equipment.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
  public InvEquipment equipment;

  void OnClick()
  {
    if (equipment != null)
    {
      // Get a random item
      var items = InvDatabase.list[0].items;
      if (items.Count == 0) return;

      int qualityLevels = 12;

      int index = Random.Range(0, items.Count);
      var item = items[index];

      // The list index is passed as the item ID here.
      var gameItem = new InvGameItem(index, item);
      // Qualities 0 to 11; the int max is exclusive.
      gameItem.quality = (InvGameItem.Quality)Random.Range(0, qualityLevels);
      gameItem.itemLevel = NGUITools.RandomRange(item.minItemLevel, item.maxItemLevel);

      equipment.Equip(gameItem);
    }
  }
}
