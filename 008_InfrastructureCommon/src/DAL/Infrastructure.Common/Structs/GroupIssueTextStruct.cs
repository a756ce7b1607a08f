/*
 * Holds a product ID, name, stock amount, quantity, a no-stock flag, and two SdhProductModel
 * values, Product and SmallProduct.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
	public struct GroupIssueTextStruct
	{
		public int ProductID { get; set; }

		public string Name { get; set; }

		public decimal StockAmount { get; set; }

		public decimal Quantity { get; set; }

		public bool NoStock { get; set; }

		public SdhProductModel Product { get; set; }

		public SdhProductModel SmallProduct { get; set; }
	}
}
