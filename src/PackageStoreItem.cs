/*
 * Delivers a purchased package. Each item is added if the inventory accepts it, and coin packs
 * also apply their own store item once.
 */
using UnityEngine;

public class PackageStoreItem : StoreItem
{
	public override bool Apply(int quantity)
	{
		foreach (ItemPackData.PackItem pi in ((PackageData)Item).Items)
		{
			if (App.User.Inventory.CanAdd(pi.Item))
			{
				App.User.Inventory.Add(pi.Item);

				if(pi.Item is InventoryCoinsPackData)
				{
					((pi.Item) as InventoryCoinsPackData).StoreItem.Apply(1);
				}
			}

			// Outside the CanAdd check, so an airplane in the pack becomes the selected one even
			// when it could not be added.
			if(pi.Item is AirplaneData)
			{
				App.User.SelectedAirplane = pi.Item as AirplaneData;
			}
		}

		return true;
	}
}
