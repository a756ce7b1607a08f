/*
 * Holds a sales sub-category and the IDs of its sales product type and storage area, both -1 until
 * assigned, together with a name, a description, an active flag and an online-ordering display
 * index.
 */
namespace Infrastructure.Common.Models
{
    public class SalesSubCategoryModel
    {
        public int SalesSubCategoryID { get; set; } = -1;

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public int SalesProductTypeID { get; set; } = -1;

        public bool IsActive { get; set; } = true;

        public int StorageAreaID { get; set; } = -1;

        // -----------------------------------

        public int OnlineOrderingDisplayIndex { get; set; }

        public bool Saved { get; set; }
    }
}
