/*
 * Holds any number as a double. Constructors and implicit operators widen int, float and long into
 * it, and explicit casts narrow it back using C# casting rules. The binary form is the bare 8-byte
 * double; keyStore is ignored in both directions.
 */
using System;
using System.IO;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// Stores a number, inside a Save Object. Supports conversion implicit
    /// and explicit conversions to/from: double, float, int, long.
    /// </summary>
    public class SaveNumber : SaveValue, IBinarizable
    {
        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>The number.</value>
        public double Value { get; set; }

        /// <summary>
        /// Needed by SaveValue.Instantiate, which creates an empty number before ReadBinary fills
        /// it.
        /// </summary>
        public SaveNumber()
        {
        }

        public SaveNumber(double val)
        {
            Value = val;
        }

        public SaveNumber(int val)
        {
            Value = val;
        }

        public SaveNumber(float val)
        {
            Value = val;
        }

        public SaveNumber(long val)
        {
            // Longs above 2^53 lose precision, e.g. 9007199254740993 is stored as
            // 9007199254740992.
            Value = val;
        }

        /// <summary>
        /// Returns the save value type.
        /// </summary>
        /// <returns>Save value type.</returns>
        public override SaveValueType GetSaveValueType()
        {
            return SaveValueType.Number;
        }

        public static implicit operator SaveNumber(double val)
        {
            return new SaveNumber(val);
        }

        public static explicit operator double(SaveNumber val)
        {
            return val.Value;
        }

        public static implicit operator SaveNumber(int val)
        {
            return new SaveNumber(val);
        }

        public static explicit operator int(SaveNumber val)
        {
            // Truncates toward zero: 2.9 gives 2, and -2.9 gives -2.
            return (int)val.Value;
        }

        public static implicit operator SaveNumber(float val)
        {
            return new SaveNumber(val);
        }

        public static explicit operator float(SaveNumber val)
        {
            return (float)val.Value;
        }

        public static implicit operator SaveNumber(long val)
        {
            return new SaveNumber(val);
        }

        public static explicit operator long(SaveNumber val)
        {
            return (long)val.Value;
        }

        public void WriteBinary(BinaryWriter writer, KeyStore keyStore)
        {
            // Writes exactly 8 bytes, and ReadBinary must consume the same 8 to keep the stream
            // aligned.
            writer.Write(Value);
        }

        public void ReadBinary(BinaryReader reader, KeyStore keyStore)
        {
            Value = reader.ReadDouble();
        }
    }
}
