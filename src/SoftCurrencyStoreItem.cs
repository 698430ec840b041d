/*
 * A store item that adds _amount soft currency per unit bought, so 1000 × 3 gives 3000, and always
 * reports success.
 */
using UnityEngine;

public class SoftCurrencyStoreItem : StoreItem
{
    [SerializeField]
    private int _amount = 1000;

    public int Amount
    {
        get { return _amount; }
    }

    public override bool Apply(int quantity)
    {
        App.User.SoftCurrency += _amount * quantity;

        return true;
    }
}
