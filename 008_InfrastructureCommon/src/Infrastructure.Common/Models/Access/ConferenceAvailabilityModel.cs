/*
 * Two plain data holders for conference availability. One pairs a date with its list of time-slot
 * strings. The other holds an arrival and departure date pair, with start and end times kept as
 * strings that start empty.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class ConferenceAvailabilityModel
    {
        public DateTime Date { get; set; }

        public List<string> TimeSlots { get; set; } = new List<string>();
    }

    public class ConferenceAvailabilityRowModel
    {
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public string StartTime { get; set; } = string.Empty;
        public string EndTime { get; set; } = string.Empty;
    }
}
