using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Models
{
    public partial class SdhTransactionModel
    {
        // what the admin application asks of the transaction it sends, and the note it wants written with it
        public eTransactionAction Action { get; set; }
        public bool NoteSave { get; set; }
        public string Remarks { get; set; }
        public bool RecalculateCommission { get; set; }

        // the same fields under the names the admin application reads them by
        public int ID { get { return TransactionID; } }
        public int PaymentID { get { return PaymentTypeID; } }
        // a quote's transaction keeps its quote in ReservationID (SdQuoteTransactions.QuoteID)
        public int QuoteID { get { return IsQoute ? ReservationID : -1; } }
        // a save's result: the ID it gave the transaction, or why it was not saved
        public int RowsAffected { get { return TransactionID; } }
        public string Error { get { return Saved ? null : "The transaction was not saved"; } }
    }
}
