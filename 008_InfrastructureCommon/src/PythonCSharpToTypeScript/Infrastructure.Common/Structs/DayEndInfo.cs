/*
 * Pairs a day-end ID with its date, which defaults to DateTime.MinValue.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct DayEndInfo
    {
        public int DayEndID { get; set; }
        public DateTime Date { get; set; }
    }
}
