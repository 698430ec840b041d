/*
 * Wraps one bool as a save value. BinaryWriter.Write(bool) stores it as a single byte, which
 * ReadBoolean reads back.
 */
using System.IO;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// Stores a bool, inside a Save Object.
    /// </summary>
    public class SaveBool : SaveValue, IBinarizable
    {
        public bool Value { get; set; }

        public SaveBool()
        {
        }

        public SaveBool(bool val)
        {
            Value = val;
        }

        public override SaveValueType GetSaveValueType()
        {
            return SaveValueType.Bool;
        }

        /// <summary>
        /// Lets a SaveBool stand where a bool is expected; converting a null SaveBool throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator bool(SaveBool val)
        {
            return val.Value;
        }

        public void WriteBinary(BinaryWriter writer, KeyStore keyStore)
        {
            writer.Write(Value);
        }

        public void ReadBinary(BinaryReader reader, KeyStore keyStore)
        {
            Value = reader.ReadBoolean();
        }
    }
}
