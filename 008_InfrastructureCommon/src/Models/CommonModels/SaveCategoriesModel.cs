/*
 * Pairs a product type with its display index.
 */
namespace Infrastructure.Common.Models
{
    public class SaveCategoriesModel
    {
        public int ProductTypeID { get; set; }
        public int DisplayIndex { get; set; }
    }
}
