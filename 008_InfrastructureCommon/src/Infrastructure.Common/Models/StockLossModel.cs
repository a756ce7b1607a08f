/*
 * Records one stock loss: product, storage area, sales department and POS tab, the owning
 * transaction, quantity lost, reason and creation time. Nothing has an initializer.
 */
#region

using System;

#endregion

namespace Infrastructure.Common.Models
{
	public class StockLossModel
	{
		public int StockLossID { get; set; }
		public int TransactionID { get; set; }
		public int ProductID { get; set; }
		public int StorageAreaID { get; set; }
		public int SalesDepartmentID { get; set; }
		public int PosTabID { get; set; }
		public decimal Quantity { get; set; }
		public string Reason { get; set; }
		public DateTime DateCreated { get; set; }
		public bool Saved { get; set; }
	}
}
