/*
 * Value type for one product line in a goods-received table: units received and returned, unit
 * prices with and without tax, totals, discounts, tax rate and display flags.
 */
namespace Infrastructure.Common.Structs
{
    public struct GoodsTableDisplayDetails
    {
        public int GoodsID { get; set; }

        public int ProductID { get; set; }

        public string ProductName { get; set; }

        public string ProductDescription { get; set; }

        public string MeasurementType { get; set; }

        public string Measurement { get; set; }

        /// <summary>
        /// TaxPerc and the amounts here are double, while LastCostPrice is decimal, so converting
        /// between them can lose precision.
        /// </summary>
        public double TaxPerc { get; set; }

        public double UnitsReceived { get; set; }

        public double UnitsReturned { get; set; }

        public double UnitsToReturn { get; set; }

        public string ReturnReason { get; set; }

        public double UnitPriceExcl { get; set; }

        public double UnitPriceIncl { get; set; }

        public double TotalUnits { get; set; }

        public double TotalExcl { get; set; }

        public double TotalIncl { get; set; }

        public double TaxAmount { get; set; }

        public double DiscountIncl { get; set; }

        public double DiscountExcl { get; set; }

        /// <summary>
        /// String form of the units received, kept apart from the numeric UnitsReceived; nothing
        /// here keeps the two in step.
        /// </summary>
        public string TotalUnitsReceived { get; set; }

        public bool ExclVat { get; set; }

        public bool Visible { get; set; }

        public decimal LastCostPrice { get; set; }

        public int ProductTypeID { get; set; }

        public int SubCategoryID { get; set; }

        public int Index { get; set; }

        public string ESDClassCode { get; set; }

        public string ESDGoodsCode { get; set; }
    }
}
