/*
 * Groups several kinds of stock movement into one object: sales, stock-take variances, issues,
 * transfers in and out, losses, goods received and returns. Each kind is a list of small value
 * structs carrying the product, a quantity, a date and a cost price. All the lists and the
 * Transfers holder are created empty on construction, so callers can add items without null
 * checks. The two lists inside TransfersClass, however, have no initializer and start null.
 */
#region

using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

#endregion

namespace Infrastructure.Common.Models
{
	public class StockMovementModel
	{
		/// <summary>
		/// These are structs, so an item read from a list is a copy. Writing list[i].Units does not
		/// compile; to change an item, read it, change the copy and store it back at the same
		/// index.
		/// </summary>
		public struct SalesStruct
		{
			public int TransactionID { get; set; }
			public int ProductID { get; set; }
			public string Comments { get; set; }
			public DateTime DateCreated { get; set; }
			public decimal Units { get; set; }
			public decimal CostPrice { get; set; }
			public decimal SalesPrice { get; set; }
		}

		public struct VarianceStruct
		{
			public int ScheduleID { get; set; }
			public int ProductID { get; set; }
			public DateTime DateCreated { get; set; }
			public decimal Variance { get; set; }
			public string Reason { get; set; }
			public decimal CostPrice { get; set; }
		}
		public struct IssuedStruct
		{
			public int IssueID { get; set; }
			public int ProductID { get; set; }
			public DateTime DateIssued { get; set; }
			public decimal Quantitiy { get; set; }
			public string Reason { get; set; }
			public decimal CostPrice { get; set; }
		}

		public class TransfersClass
		{
			/// <summary>
			/// In and Out have no initializer, so both are null even after Transfers is created.
			/// Assign lists before adding to them.
			/// </summary>
			public List<TransferedStruct> In { get; set; }
			public List<TransferedStruct> Out { get; set; }
		}
		/// <summary>
		/// Each record holds both the source and the destination storage area, so the same transfer
		/// can appear in either the In list or the Out list.
		/// </summary>
		public struct TransferedStruct
		{
			public int StockTransferID { get; set; }
			public int ProductID { get; set; }
			public int ToStorageAreaID { get; set; }
			public int FromStorageAreaID { get; set; }
			public DateTime TransferDate { get; set; }
			public decimal Quantitiy { get; set; }
			public decimal CostPrice { get; set; }
		}

		public struct LossStruct
		{
			public int StockLossID { get; set; }
			public int TransactionID { get; set; }
			public int ProductID { get; set; }
			public int StorageAreaID { get; set; }
			public DateTime DateCreated { get; set; }
			public string Reason { get; set; }
			public decimal Quantitiy { get; set; }
			public decimal CostPrice { get; set; }
		}


        public struct GoodsRecievedStruct
        {
            public int GoodsID { get; set; }
            public string OrderNumber { get; set; }
            public DateTime DateRecieved { get; set; }

            public int ProductID { get; set; }
            public int StorageAreaID { get; set; }
            public int SupplierID { get; set; }
            public decimal Quantitiy { get; set; }
			public decimal CostPrice { get; set; }
        }

		/// <summary>
		/// StockReturned is a separate flag from the return itself, so a return can be recorded
		/// whether or not the units went back into stock.
		/// </summary>
		public struct ReturnsStruct
		{
			public int TransactionID { get; set; }
			public int ProductID { get; set; }
			public decimal Units { get; set; }
			public decimal CostPrice { get; set; }
			public decimal SalesPrice { get; set; }
			public string Comments { get; set; }
			public DateTime ReturnedDate { get; set; }
			public string ReturnedReason { get; set; }
			public ReturnedTypes ReturnedType { get; set; }
			public bool StockReturned { get; set; }
		}

		public List<SalesStruct> Sales { get; set; } = new List<SalesStruct>();
		public List<VarianceStruct> Variances { get; set; } = new List<VarianceStruct>();
		public List<IssuedStruct> Issues { get; set; } = new List<IssuedStruct>();
		public TransfersClass Transfers { get; set; } = new TransfersClass();
		public List<LossStruct> Losses { get; set; } = new List<LossStruct>();
		public List<GoodsRecievedStruct> GoodsRecieved { get; set; } = new List<GoodsRecievedStruct>();
		public List<ReturnsStruct> Returns { get; set; } = new List<ReturnsStruct>();
	}
}
