using System;

namespace BRIBEVEL
{
    public static class DateTimeExtensions
    {
        public static long ToEpoch(this DateTime p_date)
        {
            // Integer division truncates toward zero, so for dates before 1970 a fractional second
            // rounds up, not down.
            return p_date.ToMillis() / 1000;
        }

        public static long ToMillis(this DateTime p_date)
        {
            // A local time is turned to UTC first; any other kind is read as UTC, from midnight 1970.
            var epoch = new DateTime(1970, 01, 01, 00, 00, 00, p_date.Kind);
            var timeSpan = (p_date.Kind == DateTimeKind.Local ? p_date.ToUniversalTime() : p_date) - epoch;

            return (long) timeSpan.TotalMilliseconds;
        }
        
        /// <summary>
        /// Get datetime in UTC from an epoch timestamp (UTC)
        /// </summary>
        public static DateTime FromEpoch(long timestamp)
        {
            // Example: 86400 gives 1970-01-02 00:00 UTC.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp);
        }
    }
}
