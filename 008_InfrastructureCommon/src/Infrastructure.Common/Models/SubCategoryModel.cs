/*
 * Describes a product subcategory under a product type. IDs default to -1 and text to empty
 * strings, and a new instance is active with display index 0.
 */
#region


#endregion

namespace Infrastructure.Common.Models
{
	public class SubCategoryModel
	{
		public int SubCategoryID { get; set; } = -1;
		public string Name { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;
		public int ProductTypeID { get; set; } = -1;
		public bool IsActive { get; set; } = true;
		public bool Saved { get; set; }
		public int OnlineOrderingDisplayIndex { get; set; }
	}
}
