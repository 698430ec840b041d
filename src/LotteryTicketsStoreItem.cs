/*
 * Store item that, when applied, adds _amount lottery tickets to App.User for each unit bought and
 * always reports success.
 */
using UnityEngine;

public class LotteryTicketsStoreItem : StoreItem
{
    [SerializeField] int _amount = 1;
    public int Amount { get { return _amount; } }

    /// <summary>
    /// Adds _amount tickets per unit.
    /// </summary>
    public override bool Apply(int quantity)
    {
        Debug.Log("quantity = " + quantity + "      _amount = " + _amount);
        App.User.LotteryTickets += _amount * quantity;
        return true;
    }
}
