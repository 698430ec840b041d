// Stand-in for NGUI's example inventory (NGUI is not rebuilt here): item databases, items and an
// equipment component with one item per slot.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class InvBaseItem
{
	public enum Slot { None, Weapon, Shield, Head, Body, Hands, Feet, Trinket }

	public int id16;
	public Slot slot = Slot.None;
	public int minItemLevel = 1;
	public int maxItemLevel = 50;
}

public class InvGameItem
{
	/// Twelve grades, worst first.
	public enum Quality { Ruined, Broken, Worn, Plain, Sound, Fine, Good, Superior, Rare, Exquisite, Epic, Legendary }

	int mBaseItemID;
	public Quality quality = Quality.Sound;
	public int itemLevel = 1;
	[NonSerialized] InvBaseItem mBaseItem;

	public InvGameItem(int id, InvBaseItem bi) { mBaseItemID = id; mBaseItem = bi; }

	public InvBaseItem baseItem { get { return mBaseItem ?? (mBaseItem = InvDatabase.FindByID(mBaseItemID)); } }
}

/// An item database; an item's full ID is (databaseID << 16) | id16.
public class InvDatabase : MonoBehaviour
{
	static readonly List<InvDatabase> mList = new List<InvDatabase>();

	public int databaseID;
	public List<InvBaseItem> items = new List<InvBaseItem>();

	/// The enabled databases.
	public static InvDatabase[] list { get { mList.RemoveAll(d => d == null); return mList.ToArray(); } }

	void OnEnable() { mList.Add(this); }
	void OnDisable() { mList.Remove(this); }

	public static InvBaseItem FindByID(int id32)
	{
		int dbID = id32 >> 16, id16 = id32 & 0xFFFF;
		foreach (InvDatabase db in list)
			if (db.databaseID == dbID)
				foreach (InvBaseItem item in db.items)
					if (item.id16 == id16) return item;
		return null;
	}
}

/// Equipped items, one per slot of InvBaseItem.Slot (index slot - 1).
public class InvEquipment : MonoBehaviour
{
	[NonSerialized] InvGameItem[] mItems = new InvGameItem[Enum.GetValues(typeof(InvBaseItem.Slot)).Length - 1];

	/// Puts the item in its base item's slot and returns the item that was there; an item with no
	/// slot is returned as it is.
	public InvGameItem Equip(InvGameItem item)
	{
		if (item == null || item.baseItem == null || item.baseItem.slot == InvBaseItem.Slot.None) return item;
		int i = (int)item.baseItem.slot - 1;
		InvGameItem prev = mItems[i];
		mItems[i] = item;
		return prev;
	}
}
