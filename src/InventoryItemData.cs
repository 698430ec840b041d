using UnityEngine;

/// <summary>
/// An item the inventory counts, up to MaxQuantity. With Notify set, getting it shows as new.
/// </summary>
public abstract class InventoryItemData : ItemData
{
    [SerializeField]
    private int _maxQuantity = 999;

    [SerializeField]
    private bool _notify;

    public virtual int MaxQuantity { get { return _maxQuantity; } }

    public bool Notify { get { return _notify; } }
}
