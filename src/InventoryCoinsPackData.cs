/// <summary>
/// A pack entry worth coins; its store item gives them.
/// </summary>
public class InventoryCoinsPackData : InventoryItemData
{
}
