/*
 * Holds a list of invoice layouts, created empty, and a Saved flag.
 */
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhInvoiceLayoutModel
    {
        public bool Saved { get; set; }
        public List<InvoiceLayoutInfo> InvoiceLayouts { get; set; } = new List<InvoiceLayoutInfo>();
    }
}
