/*
 * Carries a batch of stock variances: the schedule, storage area and user apply to every item in
 * Items.
 */
namespace Infrastructure.Common.Structs
{
    using System.Collections.Generic;

    public struct UpdateStockVairanceData
    {
        public int ScheduleID { get; set; }
        public int StorageAreaID { get; set; }
        public int ActiveUserID { get; set; }
        public List<UpdateStockVairanceItem> Items { get; set; }
    }

    /// <summary>
    /// One product's variance line, with a second SmallVariance value, a new cost price and a
    /// reason.
    /// </summary>
    public struct UpdateStockVairanceItem
    {
        public int ProductID { get; set; }
        public decimal Variance { get; set; }
        public decimal SmallVariance { get; set; }
        public decimal NewCostPrice { get; set; }
        public string Reason { get; set; }

    }
}
