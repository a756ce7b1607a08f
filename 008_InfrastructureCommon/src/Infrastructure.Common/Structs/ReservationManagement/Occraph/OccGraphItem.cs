/*
 * One date with its occupancy percentage, stored as a double.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct OccGraphItem
    {
        public DateTime Date { get; set; }
        public double OccupancyPercentage { get; set; }
    }
}
