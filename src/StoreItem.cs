using UnityEngine;

/// <summary>
/// What the store sells for an item: its in-app purchase id, or its price in coins, and what buying
/// it does (Apply).
/// </summary>
public abstract class StoreItem : ScriptableObject
{
    [SerializeField]
    private ItemData _item;

    [SerializeField]
    private IapId _iapId;

    [SerializeField]
    private int _softCurrencyCost;

    public ItemData Item { get { return _item; } }

    /// <summary>
    /// Null for items bought with coins, that is when no product id is set.
    /// </summary>
    public IapId IapId { get { return _iapId != null && _iapId.HasValue ? _iapId : null; } }

    public virtual int SoftCurrencyCost { get { return _softCurrencyCost; } }

    /// <summary>
    /// Gives the bought quantity to the player; false when it could not be given.
    /// </summary>
    public virtual bool Apply(int quantity)
    {
        return false;
    }
}
