/*
 * Mutable class describing one transaction against an invoice, with its reservation ID, account ID
 * and creation date held as strings.
 */
namespace Infrastructure.Common.Structs
{
    public class AllocInvoiceTransDetail
    {
        public decimal Amount { get; set; }

        public int TransactionID { get; set; }

        public string ReservationID { get; set; }

        public string DateCreated { get; set; }

        public string Description { get; set; }

        public string accountID { get; set; }

        //expense, payment, charge
        public bool Expense { get; set; }

        public bool Payment { get; set; }

        /// <summary>
        /// Nothing here keeps the Expense, Payment and Charge flags exclusive, so more than one, or
        /// none, may be true.
        /// </summary>
        public bool Charge { get; set; }

        public int InvoiceID { get; set; }
    }
}
