/*
 * One product line on a purchase order grid, with ids, text for product, description and
 * measurement, and decimal quantities and prices.
 */
namespace Infrastructure.Common.Structs
{
    public struct PurchaseOrderTableInfo
    {
        public int GoodsID { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public int SubCategoryID { get; set; }
        public string Product { get; set; }
        public string Description { get; set; }
        public string MeasurementType { get; set; }
        public string Measurement { get; set; }
        public decimal UnitsOrdered { get; set; }
        /// <summary>
        /// Incl and excl unit prices, the totals and TaxAmount are stored separately and not
        /// derived from one another here, so any change must keep them consistent.
        /// </summary>
        public decimal UnitPriceIncl { get; set; }
        public decimal UnitPriceExcl { get; set; }
        public decimal TotalIncl { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TotalExcl { get; set; }
        public string Remarks { get; set; }
        public decimal UnitsRecieved { get; set; }
        public decimal UnitsOutstanding { get; set; }
        public bool ExclVat { get; set; }
        public bool Visible { get; set; }
    }
}
