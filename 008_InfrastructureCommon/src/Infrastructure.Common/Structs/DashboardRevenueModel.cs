/*
 * DashboardRevenueModel holds one room type's revenue figures in three month slots plus a totals
 * slot. Each slot is a RevenueMonthData with occupancy, availability, revenue, average rate and
 * discount values and a heading.
 */
namespace Infrastructure.Common.Structs
{
    #region using
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Utilities;
    #endregion using

    public class DashboardRevenueModel
    {
        #region fields

        public string RoomTypeName { get; set; }
        public RevenueMonthData FirstMonth { get; set; }
        public RevenueMonthData SecondMonth { get; set; }
        public RevenueMonthData ThirdMonth { get; set; }
        public RevenueMonthData Totals { get; set; }

        #endregion fields
    }

    public class RevenueMonthData
    {
        #region fields
        public string Headding { get; set; }
        /// <summary>
        /// Stored as set; nothing here derives the percentage or averages from the counts and
        /// revenue.
        /// </summary>
        public decimal OccupancyPercentage { get; set; }
        public int Available { get; set; }
        public int Occupied { get; set; }
        public int OutOfService { get; set; }
        public decimal TotalAccomRevenue { get; set; }
        public decimal RevenuePerAvailable { get; set; }
        public decimal AverageNightRate { get; set; }
        public decimal Revenue { get; set; }
        public decimal TradeDiscount { get; set; }
        public decimal GeneralDiscount { get; set; }
        /// <summary>
        /// Every RevenueMonthData carries all three month date strings, whichever slot it fills.
        /// </summary>
        public string FirstMonthDate { get; set; }
        public string SecondMonthDate { get; set; }
        public string ThirdMonthDate { get; set; }
        #endregion fields
    }
}
