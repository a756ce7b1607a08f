/*
 * One stock-on-hand row per storage area and product: names and description, unit counts as
 * display strings, total value and average cost, negative-stock and reordered flags, and the full
 * master balance as a decimal.
 */
namespace Infrastructure.Common.Structs
{
    public struct StockOnHandListItem
    {
        public string StorageArea { get; set; }
        public int ProductID { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public string FullMasterUnits { get; set; }
        public string SmallerUnits { get; set; }
        public string TotalSmallerUnits { get; set; }
        public decimal TotalValue { get; set; }
        public decimal AverageCost { get; set; }
        public bool NegativeStock { get; set; }
        public bool ReOrderedStock { get; set; }
        public decimal FullMasterBalance { get; set; }
    }
}
