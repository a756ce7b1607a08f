/*
 * Carries one payment transaction, its reservation and the invoices it may go to; copies of the
 * struct share the same Invoices list.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct AllocatePaymentToInvoiceStruct
    {
        public DateTime DateCreated { get; set; }
        public int ReservationID { get; set; }
        public List<Invoice> Invoices { get; set; }
        public int TransactionID { get; set; }
        public decimal Balance { get; set; }
        public decimal AmountToAllocate { get; set; }
    }
}
