/*
 * Gathers the header data of a goods-received record in one mutable object. It holds currency and
 * foreign rate, invoice and order numbers, tax, discount and delivery settings with their
 * include-tax flags, supplier contact details, invoice totals and a Saved flag. No member computes
 * or checks anything.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class GoodsReceivedHeaderModel
    {
        public int CurrencyNumber { get; set; }
        public decimal ForeignRate { get; set; }
        /// <summary>
        /// ESDDatePosted, DeliveryDate and DateCreated are DateTime values, so each reads as
        /// DateTime.MinValue until it is assigned.
        /// </summary>
        public DateTime ESDDatePosted { get; set; }
        public bool DeliveryIncludeTax{ get; set; }
        public decimal DeliveryTaxAmount{ get; set; }
        public string OrderNumber { get; set; }
        public string InvoiceNumber { get; set; }
        public double TaxPercentage { get; set; }
        public double SupplierDiscount { get; set; }
        public string VenueAccountNumber { get; set; }
        public SdlAccountModel Supplier { get; set; }
        public int StorageAreaID { get; set; }
        public int UserID { get; set; }
        public bool DiscountInclTax { get; set; }
        public decimal DeliveryCost{ get; set; }
        public bool InvoiceInclTax { get; set; }
        public DateTime DeliveryDate { get; set; }
        public int SupplierContactID { get; set; }
        public string ContactTel { get; set; }
        public string ContactCell { get; set; }
        public decimal InvoiceTotalIncl { get; set; }
        public decimal InvoiceTaxTotal { get; set; }
        public bool Saved { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
