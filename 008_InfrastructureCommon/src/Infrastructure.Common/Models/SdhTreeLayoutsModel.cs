/*
 * Holds a described tree layout stored as one string, with ID -1 and empty strings by default.
 */
#region


#endregion

namespace Infrastructure.Common.Models
{
	public class SdhTreeLayoutsModel
	{
		public int TreeLayoutID { get; set; } = -1;
		public string Description { get; set; } = string.Empty;
		public string LayoutString { get; set; } = string.Empty;
		public bool Saved { get; set; }
	}
}
