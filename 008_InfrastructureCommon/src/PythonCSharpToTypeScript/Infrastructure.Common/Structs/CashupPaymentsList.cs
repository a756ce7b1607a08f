/*
 * One payment amount within a cash-up, keyed by cash-up, payment type and user, with the type's
 * name and a refund flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct CashupPaymentsList
    {
        public int CashupID { get; set; }
        public int PaymentTypeID { get; set; }
        public int UserID { get; set; }
        public string PaymentTypeName { get; set; }
        public bool ShowRefund { get; set; }
        public decimal Amount { get; set; }
    }
}
