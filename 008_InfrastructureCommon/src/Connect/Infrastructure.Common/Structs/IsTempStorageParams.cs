/*
 * Inputs for checking temporary storage for one product over arrival and departure dates, with
 * start and end times as strings.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct IsTempStorageParams
    {
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int ProductID { get; set; }
    }
}
