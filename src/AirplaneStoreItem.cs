/*
 * A purchase adds one airplane to the inventory and equips it; quantity is ignored.
 */
using UnityEngine;

public class AirplaneStoreItem : DiscountableStoreItem
{
	public override bool Apply(int quantity)
	{
		App.User.Inventory.Add(Item);
		App.User.SelectedAirplane = Item as AirplaneData;
		return true;
	}
}
