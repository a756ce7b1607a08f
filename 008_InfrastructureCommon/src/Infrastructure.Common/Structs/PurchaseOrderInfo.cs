/*
 * Header details for a purchase order: references, delivery date, supplier and contact, the
 * employee, storage area and user id.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct PurchaseOrderInfo
    {
        public string SupplierRef { get; set; }
        public string InternalRef { get; set; }
        public DateTime DeliveryDate { get; set; }
        /// <summary>
        /// TaxPercentage is held as a string, while the discount and delivery charges are decimals,
        /// each with its own inclusive-of-tax flag below.
        /// </summary>
        public string TaxPercentage { get; set; }
        public decimal SupplierDiscount { get; set; }
        public decimal DeliveryCharges { get; set; }
        public string VenueAccount { get; set; }
        public int SupplierID { get; set; }
        public int SupplierContactID { get; set; }
        public string ContactTel { get; set; }
        public string ContactCell { get; set; }
        public string Employee { get; set; }
        public bool DiscountInclusiveTax { get; set; }
        public bool DeliveryInclusiveTax { get; set; }
        public int StorageAreaID { get; set; }
        public int UserID { get; set; }
    }
}
