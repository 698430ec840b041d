/*
 * Item asset that lists inventory items with amounts. TotalAmount sums every entry's amount,
 * AmountOfType sums only entries whose item is of a given type, and IsPackOf tests whether any
 * ItemData is a pack containing that type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemPackData : ItemData
{
	[Serializable]
	public class PackItem
	{
		[SerializeField]
		private InventoryItemData _item;

		[SerializeField]
		private int _amount;

		public InventoryItemData Item => _item;

		public int Amount => _amount;
	}

	[SerializeField]
	private List<PackItem> _items;

	public List<PackItem> Items => _items;

	public int TotalAmount
	{
		get
		{
			int total = 0;
			foreach (PackItem item in _items)
			{
				total += item.Amount;
			}
			return total;
		}
	}

	public int AmountOfType<T>() where T : InventoryItemData
	{
		int total = 0;
		foreach (PackItem item in _items)
		{
			// Subclasses of T count too, and a null item fails the is-test and is skipped.
			if (item.Item is T)
			{
				total += item.Amount;
			}
		}
		return total;
	}

	public static bool IsPackOf<T>(ItemData item) where T : InventoryItemData
	{
		// Any item that is not a pack returns false before AmountOfType is called.
		return item is ItemPackData && ((ItemPackData)item).AmountOfType<T>() > 0;
	}
}
