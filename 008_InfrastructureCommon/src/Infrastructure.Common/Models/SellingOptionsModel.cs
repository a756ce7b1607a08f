/*
 * Describes a selling option for a product and group, with price, quantity, active flag and online
 * modifier text. Strings start null and numbers at zero.
 */
#region


#endregion

namespace Infrastructure.Common.Models
{
	public class SellingOptionsModel
	{
		public int CommentID { get; set; }
		public string Comment { get; set; }
		public bool IsActive { get; set; }
		public decimal Price { get; set; }
		public decimal Quantity { get; set; }
		public int GroupID { get; set; }
		public int ProductID { get; set; }
		public string OnlineModifierDescription { get; set; }
		public bool Saved { get; set; }
	}
}
