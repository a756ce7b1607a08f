/*
 * Carries one product's stock-take result: balance available and units recorded, each for the
 * product and for its smaller unit, plus variance units, prices and variance costs. No member
 * computes anything, so the variance and cost fields hold whatever the caller set.
 */
#region

using System;

#endregion

namespace Infrastructure.Common.Models
{
	public class StockTakeVarianceProductModel
	{
		public int ProductID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public DateTime StockTakeDateTime { get; set; }
		public DateTime ESDDatePosted { get; set; }


		public decimal BalanceAvailable { get; set; }
		public decimal SmallerUnitBalanceAvailable { get; set; }
		public decimal UnitsRecorded { get; set; }
		public decimal SmallerUnitsRecorded { get; set; }

		public decimal VarianceUnits { get; set; }
		public decimal SmallerVarianceUnits { get; set; }

		public string Reason { get; set; }

		public decimal SellingPrice { get; set; }
		public decimal LastCostPrice { get; set; }
		/// <summary>
		/// PercentageProfit is a float while the prices beside it are decimal, so combining them
		/// needs an explicit cast.
		/// </summary>
		public float PercentageProfit { get; set; }

		public decimal CostPrice { get; set; }
		public decimal NewCostPrice { get; set; }

		public decimal VarianceCost { get; set; }
		public decimal TotalVarianceCost { get; set; }

		public bool IsTransCreated { get; set; }

		public string ProductMeasurement { get; set; }

		public string SmallerProductMeasurement { get; set; }
		public int SmallerProductID { get; set; }
		public bool IsBulkProduct { get; set; }

		public int MeasurementTypeID { get; set; }

		/// <summary>
		/// This cost is held as a string, unlike the other cost values.
		/// </summary>
		public string BalanceAvailCost { get; set; }
	}
}
