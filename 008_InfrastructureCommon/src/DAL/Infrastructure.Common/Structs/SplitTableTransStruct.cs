/*
 * Carries one transaction being split: its quantity, the quantity split off, the unit price and
 * the amount.
 */
namespace Infrastructure.Common.Structs
{
    public struct SplitTableTransStruct
    {
        public int TransactionID { get; set; }

        public decimal Quantity { get; set; }

        public decimal SplitQty { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Amount { get; set; }
    }
}
