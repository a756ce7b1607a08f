/*
 * Class naming an invoice by ID and the new issue date to give it.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public class UpdateInvoiceDateStruct
    {
        public int InvoiceID { get; set; }
        public DateTime NewIssueDate { get; set; }
    }
}
