/*
 * A product's average and total cost prices, keyed by ProductID.
 */
namespace Infrastructure.Common.Structs
{
    public struct ProductCostPrices
    {
        public int ProductID { get; set; }
        public decimal AverageCostPrice { get; set; }
        public decimal TotalCostPrice { get; set; }
    }
}
