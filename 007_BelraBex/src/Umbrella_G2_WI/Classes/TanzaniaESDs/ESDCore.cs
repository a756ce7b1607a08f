/*
 * Plain data structs with public mutable fields for expense discount details and product category
 * descriptions.
 */
namespace BelraBex.Interfaces
{
	public struct ExpenseInfo
	{
		public string ExpenseType;
		public string DiscountDescription;
		public string DiscountReason;
	}

	public struct ProductInfo
	{
		public string ProductDescription;
		public string ProductCategory;
		public string ProductSubCategory;
	}
}
