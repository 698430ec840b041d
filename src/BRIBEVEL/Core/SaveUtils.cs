using UnityEngine;
using System;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// Static class used for a few conversions of unity type to savevalues.
    /// </summary>
    public static class SaveUtils
    {
        /// <summary>
        /// Saves the vector3 into a SaveArray.
        /// </summary>
        /// <returns>The save.</returns>
        /// <param name="vector">The vector we will save.</param>
        public static SaveArray SaveVector3(Vector3 vector)
        {
            // The labels are for readability only. LoadVector3 reads the elements by position, so
            // the order X, Y, Z must stay fixed.
            return new SaveArray {
                {vector.x, "X"},{vector.y, "Y"},{vector.z, "Z"}
            };
        }

        /// <summary>
        /// Loads the vector3 from a save value.
        /// </summary>
        /// <returns>The Vector3 loaded.</returns>
        /// <param name="saveValue">Save value from which we'll load the Vector3.</param>
        public static Vector3 LoadVector3(SaveValue saveValue)
        {
            var saveArray = saveValue as SaveArray;
            // Null or any other value type loads as Vector3.zero instead of throwing.
            if (saveArray == null)
            {
                return Vector3.zero;
            }

            return new Vector3((float)saveArray[0], (float)saveArray[1], (float)saveArray[2]);
        }

        /// <summary>
        /// Converts an enum value to a SaveValue.
        /// </summary>
        /// <returns>The enum's associated SaveValue.</returns>
        /// <param name="enumValue">Enum value.</param>
        /// <typeparam name="T">Parameter type for the enum. (inferred)</typeparam>
        public static SaveString SaveEnum<T>(T enumValue)
        {
            // Stored by member name, so renaming a member breaks loading: Enum.Parse throws
            // ArgumentException for a name it does not know.
            return new SaveString(enumValue.ToString());
        }

        /// <summary>
        /// Loads the enum which was saved with SaveEnum.
        /// </summary>
        /// <returns>The loaded enum.</returns>
        /// <param name="saveValue">Save value.</param>
        /// <typeparam name="T">The enum type.</typeparam>
        public static T LoadEnum<T>(SaveValue saveValue)
        {
            var saveString = saveValue as SaveString;
            if (saveString == null)
            {
                // A missing or non-string value gives the enum's zero value.
                return default(T);
            }

            return (T)Enum.Parse(typeof(T), saveString);
        }

        /// <summary>
        /// Saves the date time.
        /// </summary>
        /// <returns>The date time.</returns>
        /// <param name="dateTime">Date time to save.</param>
        public static SaveArray SaveDateTime(DateTime dateTime)
        {
            // Only UTC is accepted, so LoadDateTime can tag the fields it reads back as UTC.
            if (dateTime.Kind != DateTimeKind.Utc)
            {
                throw new System.InvalidTimeZoneException("DateTime should be UTC");
            }

            // Seven fields in fixed order, matching the indices in LoadDateTime. Ticks below one
            // millisecond are dropped: 12:00:00.1234567 comes back as 12:00:00.123.
            return new SaveArray {
                {dateTime.Year, "Year"},{dateTime.Month, "Month"},{dateTime.Day, "Day"},
                {dateTime.Hour, "Hour"},{dateTime.Minute, "Minute"},{dateTime.Second, "Second"},
                {dateTime.Millisecond, "Millisecond"}
            };
        }

        /// <summary>
        /// Loads the date time.
        /// </summary>
        /// <returns>The date time.</returns>
        /// <param name="saveValue">Save value.</param>
        /// <param name="defaultDate">Default date. If the SaveValue fails to be turned into a DateTime.</param>
        public static DateTime LoadDateTime(SaveValue saveValue, DateTime defaultDate=default(DateTime))
        {
            if (saveValue is SaveNumber)
            {
                // A plain number is read as ticks, in units of 100 ns.
                return new DateTime((long)saveValue, DateTimeKind.Utc);
            }
            var saveArray = saveValue as SaveArray;
            if (saveArray != null)
            {
                return new DateTime((int)saveArray[0], (int)saveArray[1], (int)saveArray[2],
                    (int)saveArray[3], (int)saveArray[4], (int)saveArray[5], (int)saveArray[6], DateTimeKind.Utc);
            }

            return defaultDate;
        }

        /// <summary>
        /// Saves the time span.
        /// </summary>
        /// <returns>The time span.</returns>
        /// <param name="timeSpan">Timespan to save.</param>
        public static SaveValue SaveTimeSpan(TimeSpan timeSpan)
        {
            // Five fields in fixed order, matching LoadTimeSpan. Sub-millisecond ticks are
            // dropped, and every field of a negative span is negative.
            return new SaveArray {
                {timeSpan.Days, "Days"},{timeSpan.Hours, "Hours"},{timeSpan.Minutes, "Minutes"},
                {timeSpan.Seconds, "Seconds"},{timeSpan.Milliseconds, "Milliseconds"}
            };
        }

        /// <summary>
        /// Loads the time span.
        /// </summary>
        /// <returns>The time span.</returns>
        /// <param name="saveValue">Save value to load.</param>
        public static TimeSpan LoadTimeSpan(SaveValue saveValue)
        {
            if (saveValue is SaveNumber)
            {
                // A plain number is read as ticks.
                return new TimeSpan((long)saveValue);
            }
            var saveArray = saveValue as SaveArray;
            if (saveArray != null)
            {
                return new TimeSpan((int)saveArray[0], (int)saveArray[1], (int)saveArray[2], (int)saveArray[3], (int)saveArray[4]);
            }

            return TimeSpan.Zero;
        }
    }
}
