/*
 * Holds a product name, a description and a category ID for adding a product.
 */
namespace Infrastructure.Common.Structs
{
    public struct OnlineOrderingProductsAdd
    {
        public string ProductName { get; set; }

        public int CategoryID { get; set; }

        public string ProductDescription { get; set; }
    }
}
