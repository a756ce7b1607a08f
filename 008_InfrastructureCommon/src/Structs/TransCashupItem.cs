/*
 * One row of a cash-up transaction list: dates, references, product and comments, amounts with
 * forex, user names, payment type and flags, plus font and colour strings.
 */
namespace Infrastructure.Common.Structs
{
    public partial struct TransCashupItem
    {
        /// <summary>
        /// The three dates and ReservationID are strings, so sorting compares text: for example,
        /// "10" orders before "9".
        /// </summary>
        public string CaptDate { get; set; }
        public string EffDate { get; set; }
        public string BankDate { get; set; }
        public string ReservationID { get; set; }
        public int AccountID { get; set; }
        public string Table { get; set; }
        public string ProductName { get; set; }
        public string DescriptionComments { get; set; }
        public decimal Amount { get; set; }
        public string ForexCurrSymbol { get; set; }
        /// <summary>
        /// ForexAmount is independent of Amount, and an unset ForexCurrSymbol is null.
        /// </summary>
        public decimal ForexAmount { get; set; }
        public string Guest { get; set; }
        public string UserName { get; set; }
        public string OriginalUser { get; set; }
        public string Invoice { get; set; }
        public int TransactionID { get; set; }
        public string Font { get; set; }
        public string ForeColor { get; set; }
        public TransTagStruct Tag { get; set; }
        public string Category { get; set; }
        public int PaymentTypeID { get; set; }
        public string PaymentTypeName { get; set; }
        public string PaymentTypeDescription { get; set; }
        public bool ShowAsRefund { get; set; }
        public bool IsReversal { get; set; }
        public int ModifierTransactionID { get; set; }
    }
}
