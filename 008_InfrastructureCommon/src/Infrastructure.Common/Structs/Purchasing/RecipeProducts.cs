/*
 * One recipe product with its measurement text and decimal cost price.
 */
namespace Infrastructure.Common.Structs
{
    public struct RecipeProducts
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Measurement { get; set; }
        public decimal CostPrice { get; set; }
    }
}
