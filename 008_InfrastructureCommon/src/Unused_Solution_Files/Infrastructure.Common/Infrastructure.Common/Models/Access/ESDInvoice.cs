/*
 * Invoice data shaped for an external invoice submission. A pack holds a verification code and a
 * list of invoices. Each invoice holds a billed-to contact, line items, tax-excluded, tax-included
 * and tax amounts, and a discount.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class LIRSInvoicePack
    {
        public string VerificationCode { get; set; }
        public List<LIRSInvoiceModel> Invoices { get; set; }
    }

    public class LIRSInvoiceModel
    {
        /// <summary>
        /// The constructor does nothing, so BilledTo and Items start null, and callers must assign
        /// them before use.
        /// </summary>
        public LIRSInvoiceModel()
        {
            
        }

        /// <summary>
        /// InvoiceNumber starts at -1. The amounts are independent decimals, and nothing here
        /// derives one from another.
        /// </summary>
        public int InvoiceNumber { get; set; } = -1;
        public DateTime CreatedAt { get; set; }
        public LIRSContact BilledTo { get; set; }
        public List<LIRSItem> Items { get; set; }
        public decimal AmountTaxExcluded { get; set; }
        public decimal AmountTaxIncluded { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal Discount { get; set; }
    }

    public class LIRSContact
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
    }

    public class LIRSItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TaxAmount { get; set; }
    }
}
