/*
 * Holds one day of conference availability: the date and its time slots as strings.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ConferenceAvailabilityStruct
    {
        public DateTime Date { get; set; }
        public List<String> TimeSlots { get; set; }
    }
}
