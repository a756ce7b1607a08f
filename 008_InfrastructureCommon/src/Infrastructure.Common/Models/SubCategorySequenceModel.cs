/*
 * Holds one subcategory's display position within a category on one terminal. Every number,
 * DisplayIndex included, starts at -1.
 */
#region


#endregion

namespace Infrastructure.Common.Models
{
	public class SubCategorySequenceModel
	{
		public int DisplaySequenceSubCategoryID { get; set; } = -1;
		public int TerminalID { get; set; } = -1;
		public int CategoryID { get; set; } = -1;
		public int SubCategoryID { get; set; } = -1;
		public int DisplayIndex { get; set; } = -1;
		public bool Saved { get; set; }
	}
}
