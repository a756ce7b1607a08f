/*
 * One transaction line for a custom or proforma invoice: ids tying it to a reservation, account,
 * product, payment, expense or levy type, plus date, amount, Tax1, code and description.
 */
using Infrastructure.Common.Utilities;
using System;

namespace Infrastructure.Common.Structs
{
    public struct CustomInvoiceProformaTransaction
    {
        public int TransactionID { get; set; }
        public int ReservationID { get; set; }
        public int AccountID { get; set; }
        public int ProductID { get; set; }
        public int PaymentTypeID { get; set; }
        public int ExpenseTypeID { get; set; }
        public int LevyID { get; set; }
        public DateTime DateEffective { get; set; }
        public decimal Amount { get; set; }
        public decimal Tax1 { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        
    }
}
