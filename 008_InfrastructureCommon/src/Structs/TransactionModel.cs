/*
 * One transaction line with product, description, a text quantity, a decimal amount and its
 * tranType. Qty is a string, so it needs parsing before arithmetic.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct TransactionModel
    {
        public int Tag { get; set; }
        public string Product { get; set; }
        public string Description { get; set; }
        public string Qty { get; set; }
        public decimal Amount { get; set; }
        public bool CodeReturned { get; set; }
        public string UserLabel { get; set; }
        public tranType TransTypeID { get; set; }
    }
}
