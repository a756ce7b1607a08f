/*
 * A class holding the day-end switches IncludeAccom, doDayEnd and DoClosingStock, together with
 * the day-end date.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public class outputModel
    {
        public bool IncludeAccom { get; set; }
        public bool doDayEnd { get; set; }
        public bool DoClosingStock { get; set; }
        public DateTime DayEndDate { get; set; }
    }
}
