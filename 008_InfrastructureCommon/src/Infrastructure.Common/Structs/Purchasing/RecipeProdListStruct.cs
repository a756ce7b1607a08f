/*
 * A product id and name pair for a recipe product list.
 */
namespace Infrastructure.Common.Structs
{
    public struct RecipeProdListStruct
    {
        public int ProductID { get; set; }
        public string Product { get; set; }
    }
}
