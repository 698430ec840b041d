/*
 * Tracks per-item amounts for a fixed set of inventory item definitions, exposed as a read-only
 * list in the order of the InventoryData item list. The constructor builds one ItemType per
 * definition, seeds its amount from a matching initial entry, and subscribes to its amount
 * changes. Each later change is forwarded through ItemAmountChanged, and a rise from zero on a
 * flagged item records it in the notify set and raises NotifyChanged. Add, Remove and CanAdd route
 * a definition to its ItemType, which clamps amounts to the range zero through MaxQuantity. Save
 * and Load persist amounts and the notify set, keyed by each definition's UniqueId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Core;
using UnityEngine;

namespace User
{
    public class Inventory : ISaveable, IList<Inventory.ItemType>
    {
        /// <summary>
        /// Serialized configuration: the list of item definitions, which fixes the inventory's
        /// membership and order, plus optional starting amounts.
        /// </summary>
        [Serializable]
        public class InventoryData
        {
            [SerializeField]
            private List<InitialItem> _initialItems;

            [SerializeField]
            private List<InventoryItemData> _items;

            public List<InitialItem> InitialItems { get { return _initialItems; } }
            public List<InventoryItemData> Items { get { return _items; } }

            /// <summary>
            /// Filters by runtime type, so subtypes of T are included; results keep the item list's
            /// order.
            /// </summary>
            public IEnumerable<T> GetItems<T>() where T : InventoryItemData
            {
                return _items.OfType<T>();
            }

            /// <summary>
            /// Returns the first definition with a matching UniqueId, or null when none matches;
            /// Load relies on that null to skip saved ids that no longer exist.
            /// </summary>
            public InventoryItemData FindItem(string id)
            {
                return _items.Find(d => d.UniqueId == id);
            }

            [Serializable]
            public class InitialItem
            {
                [SerializeField]
                private InventoryItemData _item;

                [SerializeField]
                private int _amount;

                public InventoryItemData Item { get { return _item; } }
                public int Amount { get { return _amount; } }
            }
        }

        /// <summary>
        /// Raised after each amount change of any tracked item, with the item and its amount before
        /// the change.
        /// </summary>
        public event Action<ItemType, int> ItemAmountChanged;
        public event Action NotifyChanged;

        /// <summary>
        /// Throws KeyNotFoundException for a definition not listed in the data, as the dictionary
        /// indexer does.
        /// </summary>
        public ItemType this[InventoryItemData data] { get { return _items[data]; } }

        /// <summary>
        /// Counts the definitions list, which equals the dictionary size because the constructor
        /// rejects duplicates.
        /// </summary>
        public int Count { get { return _data.Items.Count; } }
        public bool IsReadOnly { get { return true; } }

        /// <summary>
        /// One ItemType per definition, keyed by the definition object itself rather than by its
        /// id.
        /// </summary>
        private Dictionary<InventoryItemData, ItemType> _items;
        /// <summary>
        /// Flagged definitions whose amount rose from zero; entries stay until ClearNotify removes
        /// them by type.
        /// </summary>
        private HashSet<InventoryItemData> _notify;
        private InventoryData _data;

        public ItemType this[int index]
        {
            get { return _items[_data.Items[index]]; }
            set { throw new NotSupportedException(); }
        }

        public HashSet<InventoryItemData> Notify { get { return _notify; } }

        /// <summary>
        /// Each definition may appear only once in the list, because Dictionary.Add throws on a
        /// duplicate. Initial amounts are assigned before the handler is attached, so seeding
        /// raises no events and adds nothing to the notify set.
        /// </summary>
        public Inventory(InventoryData data)
        {
            _data = data;
            _items = new Dictionary<InventoryItemData, ItemType>();
            _notify = new HashSet<InventoryItemData>();

            foreach(var itemData in _data.Items)
            {
                var item = new ItemType(itemData);

                // Matches by reference; if several initial entries name the same definition, only
                // the first is used.
                var initialItem = _data.InitialItems.Find(initial => initial.Item == item.Data);
                if(initialItem != null)
                {
                    item.Amount = initialItem.Amount;
                }

                _items.Add(itemData, item);

                // The closure captures this item, so each handler reports its own ItemType.
                item.AmountChanged += (oldAmount) =>
                {
                    // Example: an item at 0 that gains 2 is recorded; a later rise from 2 to 5 is
                    // not, since oldAmount is no longer 0.
                    if (item.Data.Notify && oldAmount == 0 && item.Amount > 0)
                    {
                        _notify.Add(item.Data);
                        if(NotifyChanged != null)
                        {
                            NotifyChanged();
                        }
                    }

                    if (ItemAmountChanged != null)
                    {
                        ItemAmountChanged(item, oldAmount);
                    }
                };
            }
        }

        /// <summary>
        /// Maps each definition of type T to its ItemType in list order; evaluation is lazy, so
        /// amounts are read when the result is enumerated.
        /// </summary>
        public IEnumerable<ItemType> GetItems<T>() where T : InventoryItemData
        {
            return _data.GetItems<T>().Select(data => _items[data]);
        }

        public IEnumerable<T> GetItemsData<T>() where T : InventoryItemData
        {
            return _data.GetItems<T>();
        }

        /// <summary>
        /// Sums amounts across all items of type T; for example, amounts 2 and 3 give 5.
        /// </summary>
        public int GetItemsAmount<T>() where T : InventoryItemData
        {
            int total = 0;
            foreach(var item in GetItems<T>())
            {
                total += item.Amount;
            }

            return total;
        }

        #region Interface

        /// <summary>
        /// Holds the amount of one definition and reports changes through AmountChanged, passing
        /// the previous value.
        /// </summary>
        public class ItemType : ISaveable
        {
            public event Action<int> AmountChanged;

            public InventoryItemData Data { get { return _data; } }
            public int Amount
            {
                get { return _amount; }
                set
                {
                    // Clamps into 0..MaxQuantity: with MaxQuantity 5, setting 7 stores 5 and
                    // setting -2 stores 0. The event fires only when the clamped value differs, so
                    // adding to a full stack raises nothing.
                    var newValue = Mathf.Max(Mathf.Min(value, _data.MaxQuantity), 0);

                    if (_amount != newValue)
                    {
                        var oldValue = _amount;
                        _amount = newValue;

                        if(AmountChanged != null)
                        {
                            AmountChanged(oldValue);
                        }
                    }
                }
            }

            public bool IsMaxedOut { get { return _amount >= _data.MaxQuantity; } }

            private InventoryItemData _data;
            private int _amount;

            public ItemType(InventoryItemData data)
            {
                _data = data;
            }

            public bool CanAdd(int amount)
            {
                int exceeded;
                return CanAdd(amount, out exceeded);
            }

            /// <summary>
            /// exceeded is how far the total would pass MaxQuantity: at amount 3 with MaxQuantity
            /// 5, adding 4 gives exceeded 2 and returns false.
            /// </summary>
            public bool CanAdd(int amount, out int exceeded)
            {
                exceeded = Mathf.Max(_amount + amount - _data.MaxQuantity, 0);
                return exceeded == 0;
            }

            /// <summary>
            /// Clamps like Amount but writes the field directly, so no AmountChanged event and no
            /// notify bookkeeping happen.
            /// </summary>
            public void SetAmount(int amount)
            {
                _amount = Mathf.Max(Mathf.Min(amount, _data.MaxQuantity), 0);
            }

            #region Save

            private enum SaveTag
            {
                Amount
            }

            public SaveValue Save(SaveDocument document)
            {
                return new SaveObject() { { SaveTag.Amount, Amount } };
            }

            /// <summary>
            /// Writes the field directly, so the loaded value is neither clamped nor announced
            /// through AmountChanged; input that is not a SaveObject leaves the amount unchanged.
            /// </summary>
            public void Load(SaveValue saveValue, SaveDocument document)
            {
                var save = saveValue as SaveObject;
                if (save != null)
                {
                    _amount = save[SaveTag.Amount];
                }
            }

            #endregion
        }

        /// <summary>
        /// Enumerates in the definitions' list order rather than dictionary order.
        /// </summary>
        public IEnumerator<ItemType> GetEnumerator()
        {
            return _data.Items.Select(data => _items[data]).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Looks up by the item's definition; returns -1 when that definition is not listed.
        /// </summary>
        public int IndexOf(ItemType item)
        {
            return _data.Items.IndexOf(item.Data);
        }

        public void Insert(int index, ItemType item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Add(ItemType item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reference check against the tracked ItemType objects, so an ItemType built elsewhere for
        /// the same definition is not found.
        /// </summary>
        public bool Contains(ItemType item)
        {
            return _items.ContainsValue(item);
        }

        public void CopyTo(ItemType[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public bool Remove(ItemType item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// True when any item of type T currently has a positive amount.
        /// </summary>
        public bool ContainsAny<T>() where T : InventoryItemData
        {
            return _data.GetItems<T>().Any(data => Contains(data));
        }

        /// <summary>
        /// Means "held at least once", not "is a tracked definition"; an unknown definition throws.
        /// </summary>
        public bool Contains(InventoryItemData data)
        {
            return _items[data].Amount > 0;
        }

        /// <summary>
        /// Goes through the Amount setter, so the result is clamped and events fire; a negative
        /// amount removes items.
        /// </summary>
        public void Add(InventoryItemData data, int amount)
        {
            _items[data].Amount += amount;
        }

        public void Add(InventoryItemData data)
        {
            Add(data, 1);
        }

        public void Add(ItemData data)
        {
            Add(data, 1);
        }

        /// <summary>
        /// Dispatches on runtime type: an inventory item is added directly, a pack adds its
        /// contents once per unit, and other item data adds nothing to the inventory itself.
        /// </summary>
        public void Add(ItemData data, int amount)
        {
            var itemData = data as InventoryItemData;
            if (itemData != null)
            {
                Add(itemData, amount);
            }
            else
            {
                var itemPackData = data as ItemPackData;
                if (itemPackData != null)
                {
                    // For amount 2 with pack entries {A, 0} and {B, 3}, A gains 1 twice and B
                    // gains 3 twice; an entry amount of 0 counts as one.
                    while (amount-- > 0)
                    {
                        foreach (var item in itemPackData.Items)
                        {
                            if (item.Amount == 0)
                            {
                                Add(item.Item, 1);
                            }
                            else
                            {
                                Add(item.Item, item.Amount);
                            }
                        }
                    }
                }

                // Runs for packs and any other non-inventory item data; the store item's Amount is
                // added once per call, whatever amount is.
                if (data != null)
                {
                    var softCurrencyItem = data.StoreItem as SoftCurrencyStoreItem;
                    if (softCurrencyItem != null)
                    {
                        App.User.SoftCurrency += softCurrencyItem.Amount;
                    }
                }
            }
        }

        /// <summary>
        /// An unknown definition throws through the dictionary indexer.
        /// </summary>
        public bool CanAdd(InventoryItemData data, int amount)
        {
            return _items[data].CanAdd(amount);
        }

        public bool CanAdd(InventoryItemData data, int amount, out int exceeded)
        {
            return _items[data].CanAdd(amount, out exceeded);
        }

        public bool CanAdd(ItemData data)
        {
            return CanAdd(data, 1);
        }

        public bool CanAdd(ItemData data, out int exceeded)
        {
            return CanAdd(data, 1, out exceeded);
        }

        public bool CanAdd(ItemData data, int amount)
        {
            int exceeded;
            return CanAdd(data, amount, out exceeded);
        }

        /// <summary>
        /// Mirrors Add's dispatch. For a pack, the first entry that would overflow stops the check,
        /// and its exceeded value is returned. A pack with a non-positive amount is accepted with
        /// exceeded 0, and other item data is reported as not addable.
        /// </summary>
        public bool CanAdd(ItemData data, int amount, out int exceeded)
        {
            var itemData = data as InventoryItemData;
            if (itemData != null)
            {
                return CanAdd(itemData, amount, out exceeded);
            }
            else
            {
                var itemPackData = data as ItemPackData;
                if (itemPackData != null)
                {
                    if (amount > 0)
                    {
                        foreach (var item in itemPackData.Items)
                        {
                            // Each entry is checked for what Add grants for all units of the
                            // pack: its Amount, or one for an entry with Amount 0, per unit.
                            if (!CanAdd(item.Item, amount * (item.Amount == 0 ? 1 : item.Amount), out exceeded))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    exceeded = 0;
                    return false;
                }
            }

            exceeded = 0;
            return true;
        }

        /// <summary>
        /// Sets each item of type T to zero through the setter, so ItemAmountChanged fires for
        /// every item that was above zero.
        /// </summary>
        public void RemoveAll<T>() where T : InventoryItemData
        {
            foreach(var data in _data.GetItems<T>())
            {
                _items[data].Amount = 0;
            }
        }

        public void Remove(InventoryItemData data)
        {
            Remove(data, 1);
        }

        /// <summary>
        /// Clamped at zero: removing 10 from 3 leaves 0 and reports an old amount of 3.
        /// </summary>
        public void Remove(InventoryItemData data, int amount)
        {
            _items[data].Amount -= amount;
        }

        public IList<T> GetNotify<T>() where T : InventoryItemData
        {
            // Includes subtypes of T and copies into a new list, so the set can change while the
            // caller holds the result.
            return _notify.OfType<T>().ToList();
        }

        public void ClearNotify<T>() where T : InventoryItemData
        {
            // Matches the exact runtime type only, so entries of subtypes of T remain, although
            // GetNotify returns them.
            _notify.RemoveWhere(i => i.GetType() == typeof(T));
        }

        #endregion

        #region Save

        private enum SaveTag
        {
            Items,
            Notify
        }

        /// <summary>
        /// Writes one entry per item keyed by UniqueId, including items at zero, followed by the
        /// notify ids as an array.
        /// </summary>
        public SaveValue Save(SaveDocument document)
        {
            var save = new SaveObject();
            {
                var items = new SaveObject();
                foreach (var item in _items)
                {
                    items[item.Key.UniqueId] = item.Value.Save(document);
                }
                save[SaveTag.Items] = items;
            }
            {
                var notify = new SaveArray();
                foreach (var item in _notify)
                {
                    notify.Add(item.UniqueId);
                }
                save[SaveTag.Notify] = notify;
            }

            return save;
        }

        /// <summary>
        /// Saved ids that match no definition are skipped. Notify ids are added to the current set
        /// without clearing it first, and loading raises no change events.
        /// </summary>
        public void Load(SaveValue saveValue, SaveDocument document)
        {
            var save = saveValue as SaveObject;
            if (save != null)
            {
                {
                    var items = save[SaveTag.Items] as SaveObject;
                    if (items != null)
                    {
                        foreach (var item in items)
                        {
                            var data = _data.FindItem(item.Key);
                            ItemType itemType;
                            if (data != null && _items.TryGetValue(data, out itemType))
                            {
                                itemType.Load(item.Value, document);
                            }
                        }
                    }
                }

                {
                    var notify = save[SaveTag.Notify] as SaveArray;
                    if (notify != null)
                    {
                        foreach (var item in notify)
                        {
                            var data = _data.FindItem((string)item);
                            if (data != null)
                            {
                                _notify.Add(data);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
