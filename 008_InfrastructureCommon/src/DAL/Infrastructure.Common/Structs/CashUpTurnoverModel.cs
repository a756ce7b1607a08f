/*
 * Groups six decimal turnover totals for a cash-up. A default instance has every amount at zero.
 */
namespace Infrastructure.Common.Structs
{
    public struct CashUpTurnoverModel
    {
        public decimal Cash { get; set; }

        public decimal CreditCard { get; set; }

        public decimal Payout { get; set; }

        public decimal OtherPayments { get; set; }

        public decimal ClosedToRes { get; set; }

        public decimal ClosedToAcc { get; set; }
    }
}
