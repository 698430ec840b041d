using UnityEngine;

public class LotteryTicketsStoreItem : StoreItem
{
    [SerializeField] int _amount = 1;
    public int Amount { get { return _amount; } }

    /// <summary>
    /// Adds quantity tickets. _amount is only logged and does not change the total.
    /// </summary>
    public override bool Apply(int quantity)
    {
        Debug.Log("quantity = " + quantity + "      _amount = " + _amount);
        App.User.LotteryTickets += quantity;
        return true;
    }
}
