/*
 * Links a product type, by ID and name, to a storage area.
 */
namespace Infrastructure.Common.Models
{
    public class SelectedOnlineOrderCategoriesModel
    {
        public int ProductTypeID { get; set; }
        public string Name { get; set; }
        public int StorageAreaID { get; set; }
    }
}
