using System;
using System.IO;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// Stores a string, inside a Save Object. Supports conversion implicit
    /// and explicit conversions to/from strings, by using the Value property.
    /// </summary>
    public class SaveString : SaveValue, IBinarizable
    {
        /// <summary>
        /// Gets or sets the string.
        /// </summary>
        /// <value>The string.</value>
        public string Value { get; set; }

        public SaveString()
        {
            // Starts empty rather than null.
            Value = string.Empty;
        }

        public SaveString(string val)
        {
            Value = val;
        }

        /// <summary>
        /// Returns the save value type.
        /// </summary>
        /// <returns>Save value type.</returns>
        public override SaveValueType GetSaveValueType()
        {
            return SaveValueType.String;
        }

        public static implicit operator SaveString(string val)
        {
            return new SaveString(val);
        }

        public static implicit operator string(SaveString val)
        {
            // A null SaveString throws here. The conversion from SaveValue returns an empty string
            // instead.
            return val.Value;
        }

        public void WriteBinary(BinaryWriter writer, KeyStore keyStore)
        {
            // Can't serialize nulls for some reason
            writer.Write(Value == null ? string.Empty : Value);
        }

        public void ReadBinary(BinaryReader reader, KeyStore keyStore)
        {
            // Reads the length-prefixed string that BinaryWriter.Write produced.
            Value = reader.ReadString();
        }
    }
}
