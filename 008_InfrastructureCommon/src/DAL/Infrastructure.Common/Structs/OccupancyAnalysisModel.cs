/*
 * One day's occupancy analysis: arrivals, departures and occupancy, with the occupancy one month
 * and one year earlier.
 */
namespace Infrastructure.Common.Structs
{
    public struct OccupancyAnalysisModel
    {
        public System.DateTime Date { get; set; }
 
        public int Arrivals { get; set; }
 
        public int Departures { get; set; }
 
        public int Occupancy { get; set; }
 
        public int OccupancyMonthAgo { get; set; }
 
        public int OccupancyYearAgo { get; set; }
    }
}
