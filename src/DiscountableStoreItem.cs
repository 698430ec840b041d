using UnityEngine;

/// <summary>
/// A store item that can be put on offer: while IsOffer is set it costs OriginalPrice less the
/// SoftCurrencyDiscount fraction, so 10000 with 0.25 costs 7500.
/// </summary>
public abstract class DiscountableStoreItem : StoreItem
{
    [SerializeField]
    private float _softCurrencyDiscount;

    public float SoftCurrencyDiscount { get { return _softCurrencyDiscount; } }

    public int OriginalPrice { get { return base.SoftCurrencyCost; } }

    public bool IsOffer { get; set; }

    public override int SoftCurrencyCost
    {
        get { return IsOffer ? Mathf.RoundToInt(OriginalPrice * (1f - _softCurrencyDiscount)) : OriginalPrice; }
    }
}
