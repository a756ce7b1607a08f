/*
 * Links a product type to a tax through a link ID, with a main-category flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct ProductTypeTaxInfo
    {
        public int LinkID { get; set; }
        public int ProductTypeID { get; set; }
        public int TaxID { get; set; }
        public bool IsMainCategory { get; set; }
    }
}
