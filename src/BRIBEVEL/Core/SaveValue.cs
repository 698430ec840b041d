/*
 * Provides the base for save values, with conversions between them and basic types. Converting a
 * basic type into a SaveValue creates the matching concrete subclass. Converting back tests the
 * type with as and returns a default (empty string, 0 or false) on a mismatch or null instead of
 * throwing. Instantiate maps a type code read from a stream to an empty instance that ReadBinary
 * then fills.
 */
using System;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// An abstract type which exposes various implicit and explicit conversions
    /// from basic types. This object is mostly meant for serialization and
    /// deserialization of save data.
    /// </summary>
    public abstract class SaveValue
    {
        public abstract SaveValueType GetSaveValueType();

        public static implicit operator SaveValue(string val)
        {
            return new SaveString(val);
        }

        /// <summary>
        /// A null value, such as a missing key read through the SaveObject string indexer, yields
        /// string.Empty.
        /// </summary>
        public static implicit operator string(SaveValue val)
        {
            var saveString = val as SaveString;
            if (saveString == null)
            {
                return string.Empty;
            }

            return saveString.Value;
        }

        public static implicit operator SaveValue(float val)
        {
            return new SaveNumber(val);
        }

        public static implicit operator float(SaveValue val)
        {
            var saveNumber = val as SaveNumber;
            if (saveNumber == null)
            {
                return 0;
            }

            // Delegates to SaveNumber's explicit narrowing cast.
            return (float)saveNumber;
        }

        public static implicit operator SaveValue(int val)
        {
            return new SaveNumber(val);
        }

        public static implicit operator int(SaveValue val)
        {
            var saveNumber = val as SaveNumber;
            if (saveNumber == null)
            {
                return 0;
            }

            // Truncates toward zero, e.g. a stored 3.7 gives 3.
            return (int)saveNumber;
        }

        public static implicit operator SaveValue(long val)
        {
            return new SaveNumber(val);
        }

        /// <summary>
        /// Unlike int and float, reading a long requires an explicit cast.
        /// </summary>
        public static explicit operator long(SaveValue val)
        {
            var saveNumber = val as SaveNumber;
            if (saveNumber == null)
            {
                return 0;
            }

            return (long)saveNumber;
        }

        public static implicit operator SaveValue(bool val)
        {
            return new SaveBool(val);
        }

        public static implicit operator bool(SaveValue val)
        {
            var saveBool = val as SaveBool;
            if (saveBool == null)
            {
                return false;
            }

            return (bool)saveBool;
        }

        /// <summary>
        /// The code is the byte that SaveObject.WriteBinary writes before each value, widened to
        /// int by the caller.
        /// </summary>
        public static SaveValue Instantiate(int type)
        {
            switch (type)
            {
                case (int)SaveValueType.Object:
                    return new SaveObject();
                case (int)SaveValueType.Array:
                    return new SaveArray();
                case (int)SaveValueType.String:
                    return new SaveString();
                case (int)SaveValueType.Number:
                    return new SaveNumber();
                case (int)SaveValueType.Bool:
                    return new SaveBool();
                // Unknown codes give null, which SaveObject.ReadBinary does not store.
                default:
                    return null;
            }
        }
    }
}
