/*
 * Decimal total for one payment type, with the type's name and a show-as-refund flag.
 */
namespace Infrastructure.Common.Structs
{
    public partial struct CashupFinalTotalPaymentAndExpensesModel
    {
        public int PaymentTypeID { get; set; }
        public string PaymentTypeName { get; set; }
        public bool ShowAsRefund { get; set; }
        public decimal TotalAmount { get; set; }
    }
}
