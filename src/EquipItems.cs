/*
 * At start, the component equips each listed item ID with a random quality and level, then removes
 * itself. It adds an InvEquipment if none exists, and logs IDs missing from the database.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
  public int[] itemIDs;

  void Start()
  {
    if (itemIDs != null && itemIDs.Length != 0)
    {
      var eq = GetComponent<InvEquipment>();
      if (eq == null) eq = gameObject.AddComponent<InvEquipment>();

      // Range with integers excludes the maximum, so quality is 0 to 11.
      int qualityLevels = 12;

      for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
      {
        int id = itemIDs[i];
        var baseItem = InvDatabase.FindByID(id);

        if (baseItem != null)
        {
          var item = new InvGameItem(id, baseItem);
          item.quality = (InvGameItem.Quality)Random.Range(0, qualityLevels);
          item.itemLevel = NGUITools.RandomRange(baseItem.minItemLevel, baseItem.maxItemLevel);
          eq.Equip(item);
        }
        else Debug.LogWarning("Can't resolve the item ID of " + id);
      }
    }
    // The component removes itself even when no IDs are set.
    Destroy(this);
  }
}
