using System;

namespace SharedCode.Utilities
{
    /// <summary>
    /// Conversions between date times and seconds since the unix epoch (1 Jan 1970 UTC).
    /// </summary>
    public class Epoch
    {
        // Returns the number of seconds we are into the epoch from gmt
        public static long EpochForNow()
        {
            // Fractional seconds are truncated toward zero.
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
        }

        //returns the utc date time for a number of seconds since the epoch
        public static DateTime DateTimeWithEpoch(long secsSinceEpoch)
        {
            // AddSeconds throws if the result falls outside the DateTime range.
            DateTime nonZonedDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secsSinceEpoch);
            return nonZonedDateTime;
        }

        // Returns the epoch for a certain date time
        public static long EpochForDateTime(DateTime dateTime)
        {
            // Subtraction ignores Kind, so a Local or Unspecified input is treated as if it were
            // UTC.
            return ((long)(dateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
        }

        /// <summary>
        /// Epochs the start of day.
        /// </summary>
        /// <returns>The start of day.</returns>
        /// <param name="year">Year.</param>
        /// <param name="month">Month.</param>
        /// <param name="day">Day.</param>
        public static long EpochStartOfDay(int year, int month, int day)
        {
            // The DateTime is built with Unspecified kind, so this is midnight UTC of that date,
            // not local midnight.
            return EpochForDateTime(new DateTime(year, month, day, 0, 0, 0));
        }

        /// <summary>
        /// Epochs the end of day.
        /// </summary>
        /// <returns>The end of day.</returns>
        /// <param name="year">Year.</param>
        /// <param name="month">Month.</param>
        /// <param name="day">Day.</param>
        public static long EpochEndOfDay(int year, int month, int day)
        {
            // The end is the last whole second of the day, 86399 seconds after the start of day.
            return EpochForDateTime(new DateTime(year, month, day, 23, 59, 59));
        }
    }
}
