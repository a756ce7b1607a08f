using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// AllocInvoiceTransDetail, DateTime saved as one struct. Used as a parameter for uspCore_AllocInvoiceTransDateUpdate.
    /// </summary>
    public class UpdateInvoiceTransactionDate
    {
        public AllocInvoiceTransDetail Invoice { get; set; }
        public DateTime Date { get; set; }
    }
}
