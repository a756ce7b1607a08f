/*
 * One payment-type total for a slip: ID, name, decimal amount and a show-as-refund flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct CashupPaymentsAndRefundsSlipStruct
    {
        public int PaymentTypeID { get; set; }
        public bool ShowAsRefund { get; set; }
        public string PaymentTypeName { get; set; }
        public decimal TotalAmount { get; set; }
    }
}
