/*
 * Request to issue a decimal, and so possibly fractional, quantity of a product from a storage
 * area, with measurement text and a recipe ID.
 */
namespace Infrastructure.Common.Structs
{
    public struct IssueStockStruct
    {
        public int ProductID { get; set; }
        public decimal Quantity { get; set; }
        public int StorageAreaID { get; set; }
        public string Measurement { get; set; }
        public int RecipeID { get; set; }
    }
}
