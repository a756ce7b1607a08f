/*
 * Carries a product's name and description with its main category and sales product type IDs.
 */
namespace Infrastructure.Common.Models
{
    public class OnlineOrderingProdModel
    {
        public string ProductName { get; set; }
        public string ProductDescription { get; set; }
        public int MainCategoryID { get; set; }
        public int SalesProductTypeID { get; set; }
    }
}
