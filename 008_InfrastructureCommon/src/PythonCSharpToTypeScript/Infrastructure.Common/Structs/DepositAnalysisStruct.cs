/*
 * One deposit line for analysis: reservation and payment type IDs, guest and company names, a
 * decimal amount and a currency string.
 */
namespace Infrastructure.Common.Structs
{
    public struct DepositAnalysisStruct
    {
        public int ReservationID { get; set; }
        public int PaymentTypeID { get; set; }
        public string Guest { get; set; }
        public string Company { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
    }
}
