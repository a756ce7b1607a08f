/*
 * One clock-in and clock-out pair for a user; an unset clock-out is DateTime.MinValue.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct TimeAndAttendanceHistoryData
    {
        public int TimeAndAttendanceID { get; set; }
        public string UserName { get; set; }
        public DateTime DateClockIn { get; set; }
        public DateTime DateClockOut { get; set; }
    }
}
