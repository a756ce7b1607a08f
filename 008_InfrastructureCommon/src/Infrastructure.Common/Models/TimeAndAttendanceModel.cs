/*
 * Records one clock-in and clock-out for a user, with a rate, the user who clocked out, who
 * changed each time and when, and the original times. IDs default to -1. Clock-in dates default to
 * DateTime.MinValue and clock-out dates to DateTime.MaxValue, so an unset clock-out compares later
 * than any real time.
 */
#region

using System;

#endregion

namespace Infrastructure.Common.Models
{
	public class TimeAndAttendanceModel
	{
		public int TimeAndAttendanceID { get; set; } = -1;
		public int UserID { get; set; } = -1;
		public DateTime DateTimeClockin { get; set; } = DateTime.MinValue;
		public DateTime DateTimeClockout { get; set; } = DateTime.MaxValue;
		public int ClockOutUserID { get; set; } = -1;
		public decimal Rate { get; set; }
		public int ChangedClockInUserID { get; set; } = -1;
		public int ChangedClockOutUserID { get; set; } = -1;
		public DateTime ClockinChangedDate { get; set; } = DateTime.MinValue;
		public DateTime ClockoutChangedDate { get; set; } = DateTime.MaxValue;
		public DateTime OriginalClockInDate { get; set; } = DateTime.MinValue;
		public DateTime OriginalClockOutDate { get; set; } = DateTime.MaxValue;

		public bool Saved { get; set; }
	}
}
