/*
 * Holds fixed caption texts for the cashup lines and slip and for the reports, grouped in two
 * static classes. Because every member is a const, its value is copied into any code that reads
 * it, so an edited text reaches other assemblies only once they are rebuilt.
 */
namespace Infrastructure.Common.Messages
{
    /// <summary>
    /// Texts of the cashup: category/type names of the cashup lines and the captions of the cashup slip
    /// </summary>
    public static class CashUpMessages
    {
        public const string Dept1 = "Dept 1";
        public const string Dept2 = "Dept 2";
        /// <summary>
        /// Same text as ReportMessages.RevenueText, but the two are separate constants, so editing
        /// one leaves the other unchanged.
        /// </summary>
        public const string Revenue = "Revenue";
        public const string Communications = "Communications";
        public const string MakeChange = "Make Change";
        public const string OfferCash = "Offer Cash";
        public const string ClosedAccount = "Closed to Account";
        public const string ClosedReservation = "Closed to Reservation";
        public const string CashDenominations = "Cash Denominations";
        public const string POSCashupTotal = "POS Cashup Total";
        public const string TIHCashupTotal = "TIH Cashup Total";
        public const string UserCashAmount = "User Cash Amount";
        public const string UserPayoutAmount = "User Payout Amount";
        public const string UserRefundCashAmount = "User Refund Cash Amount";
        public const string UserTIHTotals = "User TIH Totals";
    }

    /// <summary>
    /// Texts used by the reports
    /// </summary>
    public static class ReportMessages
    {
        public const string PaymentsText = "Payments";
        public const string RefundsText = "Refunds";
        public const string RevenueText = "Revenue";
        public const string CommunicationRevenueText = "Communication Revenue";
        public const string FormatPrintReport = "Report";
    }
}
