/*
 * Holds four daily dashboard figures, each as a value and a percentage.
 */
namespace Infrastructure.Common.Models
{
    public class DashStatsModel
    {
        public struct DailyStatsItem
        {
            public decimal Value { get; set; }
            public decimal Percentage { get; set; }
        }
        
        /// <summary>
        /// DailyStatsItem is a struct, so each getter returns a copy. Assigning TotalRevenue.Value
        /// directly does not compile, so replace the whole item instead.
        /// </summary>
        public DailyStatsItem TotalRevenue { get; set; }
        public DailyStatsItem MoneyRecieved { get; set; }
        public DailyStatsItem CheckIn { get; set; }
        public DailyStatsItem ManagementAlerts { get; set; }
    }
}
