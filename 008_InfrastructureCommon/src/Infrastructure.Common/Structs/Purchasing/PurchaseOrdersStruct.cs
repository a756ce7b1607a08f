/*
 * One purchase order in a list, with reference, capture date, supplier, employee and two separate
 * amounts.
 */
namespace Infrastructure.Common.Structs
{
    using Infrastructure.Common.Enums;
    using System;

    public struct PurchaseOrdersStruct
    {
        public string Reference { get; set; }
        public DateTime CaptureDate { get; set; }
        public string SupplierName { get; set; }
        public int SupplierID { get; set; }
        public string InternalReference { get; set; }
        public decimal Amount { get; set; }
        public string Employee { get; set; }
        /// <summary>
        /// Holds the PurchaseOrderIndicator value numbered 0 when the struct is left unset.
        /// </summary>
        public PurchaseOrderIndicator OrderIndicator { get; set; }
        public decimal TotalOrderAmount { get; set; }
    }
}
