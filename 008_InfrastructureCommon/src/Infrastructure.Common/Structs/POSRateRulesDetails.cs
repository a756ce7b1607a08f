/*
 * POSRateRulesDetails holds one details struct for each rate rule, Rule1 to Rule8, each shaped to
 * its rule. Rule 1 has an Apply flag, rule 3 a table balance and discount transaction ID, rule 4 a
 * charges list with a total and a discount flag, and rules 2 and 5 to 8 a plain charges list.
 * PosRateRuleRechargeStruct separately names a product, transaction, quantity and amount. Every
 * list is null until assigned, and copying any of these structs shares the lists.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct POSRateRulesDetails
    {
        public RateRule1Details Rule1 { get; set; }
        public RateRule2Details Rule2 { get; set; }
        public RateRule3Details Rule3 { get; set; }
        public RateRule4Details Rule4 { get; set; }
        public RateRule5Details Rule5 { get; set; }
        public RateRule6Details Rule6 { get; set; }
        public RateRule7Details Rule7 { get; set; }
        public RateRule8Details Rule8 { get; set; }
    }

    public struct RateRule1Details
    {
        public bool Apply { get; set; }
    }

    public struct RateRule2Details
    {
        public List<POSRulesTransDetails> Charges { get; set; }
    }

    public struct RateRule3Details
    {
        public decimal TableBalance { get; set; }
        public int DiscountTransactionID { get; set; }
    }

    public struct RateRule4Details
    {
        public List<POSRulesTransDetails> Charges { get; set; }
        /// <summary>
        /// Stored beside Charges, not summed from it.
        /// </summary>
        public decimal ChargesTotal { get; set; }
        public bool HasDiscount { get; set; }
    }

    public struct RateRule5Details
    {
        public List<POSRulesTransDetails> Charges { get; set; }
    }

    public struct RateRule6Details
    {
        public List<POSRulesTransDetails> Charges { get; set; }
    }

    public struct RateRule7Details
    {
        public List<POSRulesTransDetails> Charges { get; set; }
    }

    public struct RateRule8Details
    {
        public List<POSRulesTransDetails> Charges { get; set; }
    }

    public struct PosRateRuleRechargeStruct
    {
        public int ProductID { get; set; }
        public int TransactionID { get; set; }
        public int Qty { get; set; }
        public decimal Amount { get; set; }
    }
}
