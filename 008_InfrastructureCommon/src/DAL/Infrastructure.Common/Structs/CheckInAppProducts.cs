/*
 * Value type describing a product offered at check-in, with its quantities, price, daily-charge
 * flag, total, and the IDs and names of its sales category and subcategory.
 */
namespace Infrastructure.Common.Structs
{
    public struct CheckInAppProducts
    {
        public int ProductID { get; set; }

        public string ProductName { get; set; }

        public string ProductDescription { get; set; }

        public int Qty { get; set; }

        public int SelectedQty { get; set; }

        public decimal Price { get; set; }

        public bool ChargeDaily { get; set; }

        /// <summary>
        /// Total is a stored value; nothing here derives it from Price and the quantities.
        /// </summary>
        public decimal Total { get; set; }

        public int SalesCategoryID { get; set; }

        public string SalesCategoryName { get; set; }

        public int SalesSubCategoryID { get; set; }

        public string SalesSubCategoryName { get; set; }
    }
}
