/*
 * A transaction and amount with its charged products and applied discounts. The counts are stored
 * separately, and nothing keeps them equal to the list sizes.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct PosRulesTabDetails
    {
        public int TransactionID { get; set; }
        public decimal Amount { get; set; }
        public int CountChargedProducts { get; set; }
        public int CountDiscounts { get; set; }
        public List<POSRulesTransDetails> ChargedProducts { get; set; }
        public List<POSRulesTransDetails> DiscountsApplied { get; set; }
    }
}
