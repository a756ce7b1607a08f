using System;

namespace BelraBex
{
    /// <summary>
    /// SDL Time extensions class
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// End of the day with relevant seconds
        /// </summary>
        /// <param name="pDateTime">DateTime</param>
        /// <returns>DateTime</returns>
        public static DateTime ToEndOfDay(this DateTime pDateTime)
        {
            return pDateTime.Date.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// Gets the last day in the month
        /// </summary>
        /// <param name="pDateTime">DateTime</param>
        /// <returns>DateTime</returns>
        public static DateTime ToEndOfMonth(this DateTime pDateTime)
        {
            pDateTime = new DateTime(pDateTime.Year, pDateTime.Month, DateTime.DaysInMonth(pDateTime.Year, pDateTime.Month));
            return ToEndOfDay(pDateTime);
        }
    }
}
