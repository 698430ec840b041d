using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// A save object. Objects wrap many save values, identified by keys (strings).
    ///
    /// This object implements a dictionary structure of string SaveValues, so that
    /// Objects can be searched by their keys. There are also convenience methods to
    /// search using enum values, since we will mostly want an enum as a key to wrap
    /// different types of saved data.
    /// </summary>
    public class SaveObject : SaveValue, IEnumerable<KeyValuePair<string, SaveValue>>, IBinarizable
    {
        /// <summary>
        /// Keys use the default comparer, so they are case-sensitive, and a null key throws.
        /// </summary>
        private Dictionary<string, SaveValue> _items;

        public SaveObject()
        {
            _items = new Dictionary<string, SaveValue>();
        }

        /// <summary>
        /// Serializes the save object into a base64 string.
        /// </summary>
        /// <returns>The base64 string of this save object.</returns>
        public string ToBase64String()
        {
            // A fresh KeyStore per call. FromBase64String must also start from an empty one for
            // the keys to map back.
            var stream = new MemoryStream();

            using (var writer = new BinaryWriter(stream))
            {
                WriteBinary(writer, new KeyStore());
                stream.Flush();

                return System.Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Deserialize a save object from the given base64 string.
        /// </summary>
        /// <returns>The save object deserialized from base64.</returns>
        /// <param name="base64String">The serialized string.</param>
        public static SaveObject FromBase64String(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
            {
                // This is null for a reference type. An empty or null string therefore yields no
                // object, whereas SaveDocument.FromRawBytes yields an empty document.
                return default(SaveObject);
            }

            var saveObject = new SaveObject();

            var bytes = System.Convert.FromBase64String(base64String);
            var stream = new MemoryStream(bytes);

            using (var reader = new BinaryReader(stream))
            {
                saveObject.ReadBinary(reader, new KeyStore());

                return saveObject;
            }
        }

        /// <summary>
        /// Gets a save value from the saveObject
        /// </summary>
        /// <value>The val.</value>
        public SaveValue this[System.Enum e]
        {
            // Enum keys are stored by member name, so renaming an enum member makes values saved
            // under the old name unreachable.
            get { return this[e.ToString()]; }
            set { this[e.ToString()] = value; }
        }

        /// <summary>
        /// Sets the val.
        /// </summary>
        /// <value>The val.</value>
        public SaveValue this[System.Enum e, string comment]
        {
            set
            {
                // The comment argument is ignored. The value is stored exactly as with the one-key
                // indexer.
                this[e.ToString(), comment] = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="BRIBEVEL.Core.SaveObject"/> with the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>The save value or null.</returns>
        public SaveValue this[string key]
        {
            get
            {
                SaveValue item;

                // A missing key and a key stored with a null value both return null. Use Has to
                // tell them apart.
                if (_items.TryGetValue(key, out item))
                {
                    return item;
                }

                return null;
            }
            set
            {
                // Replaces any existing value. Add therefore never throws on a duplicate key,
                // unlike Dictionary.Add.
                _items[key] = value;
            }
        }

        /// <summary>
        /// Sets the <see cref="BRIBEVEL.Core.SaveObject"/> with the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>The save value with a comment for deserialization.</returns>
        public SaveValue this[string key, string comment]
        {
            set
            {
                _items[key] = value;
            }
        }

        public void Add(Enum key, SaveValue value)
        {
            this[key] = value;
        }

        public void Add(string key, SaveValue value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Returns the save value type.
        /// </summary>
        /// <returns>Save value type.</returns>
        public override SaveValueType GetSaveValueType()
        {
            return SaveValueType.Object;
        }

        /// <summary>
        /// Retrieves the object associated with the specified key. If no object
        /// is associated with the key, returns the provided default value.
        /// </summary>
        /// <returns>The value associated with the key, or the provided default value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        public SaveValue Get(string key, SaveValue defaultValue)
		{
			SaveValue item;

            if (_items.TryGetValue(key, out item))
            {
				return item;
			}

            return defaultValue;
		}

        /// <summary>
        /// Retrieves the object associated with the specified key. If no object
        /// is associated with the key, returns the provided default value.
        /// </summary>
        /// <returns>The value associated with the key, or the provided default value.</returns>
        /// <param name="e">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        public SaveValue Get(Enum e, SaveValue defaultValue)
        {
            return Get(e.ToString(), defaultValue);
        }

        /// <summary>
        /// Verifies if the object has a key/pair value with given key.
        /// </summary>
        /// <param name="e">The enum.</param>
        public bool Has(Enum e)
        {
            return Has(e.ToString());
        }

        /// <summary>
        /// Verifies if the object has a key/pair value with given key.
        /// </summary>
        /// <param name="key">Key.</param>
        public bool Has(string key)
        {
            return _items.ContainsKey(key);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the items. Ideal for
        /// serializing / deserializing.
        /// </summary>
        /// <returns> The enumerator.</returns>
        public IEnumerator<KeyValuePair<string, SaveValue>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through items.
        /// </summary>
        /// <returns>The enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void WriteBinary(BinaryWriter writer, KeyStore keyStore)
        {
            // Counts only the values that the loop below writes. Null values and types that are
            // not IBinarizable are skipped, so the count the reader sees matches the entries
            // written.
            writer.Write(_items.Count(kvp => kvp.Value is IBinarizable));

            foreach (var kvp in _items)
            {
                var binarizable = kvp.Value as IBinarizable;
                if (binarizable != null)
                {
                    // With a KeyStore, the string written is whatever Add returns, and ReadBinary
                    // maps it back through Get. Both sides must therefore use a KeyStore, or both
                    // must pass null.
                    writer.Write(keyStore == null ? kvp.Key : keyStore.Add(kvp.Key));
                    // The type byte comes before the value so the reader can create the right
                    // instance through SaveValue.Instantiate.
                    writer.Write((byte)kvp.Value.GetSaveValueType());

                    binarizable.WriteBinary(writer, keyStore);
                }
            }
        }

        public void ReadBinary(BinaryReader reader, KeyStore keyStore)
        {
            var itemCount = reader.ReadInt32();

            for (var i = 0; i < itemCount; i++)
            {
                var key = reader.ReadString();
                if (keyStore != null) key = keyStore.Get(key);
                var valueType = reader.ReadByte();

                // An unknown type byte yields null, and nothing is stored for that key.
                var value = SaveValue.Instantiate(valueType);
                var binarizable = value as IBinarizable;
                if (binarizable != null)
                {
                    binarizable.ReadBinary(reader, keyStore);
                    // Reading into an object that already has entries overwrites matching keys and
                    // keeps the rest.
                    _items[key] = value;
                }
            }
        }
    }
}
