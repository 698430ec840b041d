/*
 * Holds save values in insertion order and writes them as an Int32 count followed, for each item,
 * by its SaveValueType as one byte and then the item's own binary form. ReadBinary rebuilds each
 * item from that byte through SaveValue.Instantiate, so nested arrays recurse the same way. Every
 * item must implement IBinarizable, or the cast throws InvalidCastException.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// An ordered list of save values. The comment given with Add only documents the entry.
    /// </summary>
    public class SaveArray : SaveValue, IEnumerable<SaveValue>, IBinarizable
    {
        private List<SaveValue> _items = new List<SaveValue>();

        public SaveValue this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        public int Count { get { return _items.Count; } }

        public void Add(SaveValue value)
        {
            _items.Add(value);
        }

        public void Add(SaveValue value, string comment)
        {
            _items.Add(value);
        }

        public override SaveValueType GetSaveValueType()
        {
            return SaveValueType.Array;
        }

        public IEnumerator<SaveValue> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void WriteBinary(BinaryWriter writer, KeyStore keyStore)
        {
            // The count goes first so that ReadBinary knows how many type-tagged items follow.
            writer.Write(_items.Count);

            foreach (var item in _items)
            {
                // The type byte comes before the item's data so that the reader can create the
                // matching subclass before reading into it.
                writer.Write((byte)item.GetSaveValueType());
                ((IBinarizable)item).WriteBinary(writer, keyStore);
            }
        }

        public void ReadBinary(BinaryReader reader, KeyStore keyStore)
        {
            var itemCount = reader.ReadInt32();

            // Items are appended to any already present, so a fresh array is expected; an array
            // holding 2 items that reads 3 ends with 5.
            for (var i = 0; i < itemCount; i++)
            {
                var value = SaveValue.Instantiate(reader.ReadByte());
                ((IBinarizable)value).ReadBinary(reader, keyStore);
                _items.Add(value);
            }
        }
    }
}
