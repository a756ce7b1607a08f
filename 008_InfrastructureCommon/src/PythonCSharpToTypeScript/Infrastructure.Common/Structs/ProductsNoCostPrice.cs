/*
 * Names and describes a product with its category and subcategory for listing.
 */
namespace Infrastructure.Common.Structs
{
    public struct ProductsNoCostPrice
    {
        public string ProductName { get; set; }
        public string ProductDescription { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }
}
