/*
 * One storage area's stock for a product, with two separate decimal on-hand values.
 */
namespace Infrastructure.Common.Structs
{
    public struct StockPlannerStorageAreaInfo
    {
        public int StorageAreaID { get; set; }
        public string StorageAreaName { get; set; }
        public decimal StockOnHand { get; set; }
        public decimal StockOnHandDB { get; set; }
    }
}
