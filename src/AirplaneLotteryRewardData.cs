/*
 * Lottery reward that grants one copy of a set airplane, takes its name and thumbnail from it, and
 * is available only while the user owns none.
 */
using UnityEngine;

public class AirplaneLotteryRewardData : LotteryRewardData
{
    [SerializeField]
    private AirplaneData _airplane;

    public override string Name
    {
        get { return _airplane.Name; }
    }

    public override Texture2D Thumbnail
    {
        get { return _airplane.Thumbnail2D; }
    }

    public override bool IsAvailable()
    {
        return App.User.Inventory[_airplane].Amount <= 0;
    }

    public override void Award()
    {
        App.User.Inventory.Add(_airplane, 1);
    }
}
