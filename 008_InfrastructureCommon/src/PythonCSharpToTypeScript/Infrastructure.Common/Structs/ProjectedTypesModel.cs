/*
 * Holds a projected type with its GL code and category, plus exclusive, tax and inclusive amounts;
 * nothing here keeps those three amounts consistent.
 */
namespace Infrastructure.Common.Structs
{
    public struct ProjectedTypesModel
    {
        public string ProjectedTypes { get; set; }
        public string GlCode { get; set; }
        public string GlCategory { get; set; }
        public decimal AmountExcl { get; set; }
        public decimal Tax { get; set; }
        public decimal AmountIncl { get; set; }
    }
}
