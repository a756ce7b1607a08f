/*
 * Holds a stock-take schedule for one storage area: who made the stock list and who took the
 * stock, with names beside the IDs. It also keeps stage dates and active, completed and
 * transaction-created flags. The four IDs default to -1.
 */
#region

using System;

#endregion

namespace Infrastructure.Common.Models
{
	public class StockTakeScheduleModel
	{
		public int ScheduleID { get; set; } = -1;
		public int StorageAreaID { get; set; } = -1;
		public int StockListUserID { get; set; } = -1;
		public int StockTakenUserID { get; set; } = -1;

		public bool TransCreated { get; set; }
		public string StockTakeEmployee { get; set; }
		public string StockListEmployee { get; set; }
		public string StorageArea { get; set; }

		public DateTime DateStockUpdated { get; set; }

		public bool IsActive { get; set; }
		public bool IsCompleted { get; set; }
		public DateTime ScheduleDate { get; set; }
		public DateTime StockListCreatedDate { get; set; }
		public DateTime StockTakenDate { get; set; }
		public bool Saved { get; set; }
	}
}
