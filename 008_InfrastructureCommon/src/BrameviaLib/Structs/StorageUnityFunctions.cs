/*
 * Stock line values: DetailsStruct for received goods lines with units, prices, tax and expiry,
 * GoodsReturnDetailsStruct for returned lines with a storage area and reason, and
 * ProductGoodsOnHand for a product's unit price and available balance.
 */
using System;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct DetailsStruct
    {
        public string OrderNumber { get; set; }
        public int ProductID { get; set; }
        public int CategoryID { get; set; }
        public int SubCategoryID { get; set; }
        public decimal UnitsReceived { get; set; }
        public decimal UnitsReturned { get; set; }
        public decimal UnitPrice { get; set; }
        /// <summary>
        /// UnitPrice and UnitPriceIncl are stored separately, and nothing here derives one from the
        /// other. TaxPercentage is a double while the prices are decimal.
        /// </summary>
        public decimal UnitPriceIncl { get; set; }
        public double TaxPercentage { get; set; }
        public int MeasurementID { get; set; }
        public decimal TotalUnits { get; set; }
        public decimal TotalGoodsOnHand { get; set; }
        /// <summary>
        /// This is nullable, so an unset value is null rather than 0, whereas
        /// GoodsReturnDetailsStruct.GoodsID is a plain int.
        /// </summary>
        public int? GoodsID { get; set; }
        public decimal Discount { get; set; }
        public bool IsGeneralExpense { get; set; }
        public DateTime ExpireDate { get; set; }
        public DateTime ESDDatePosted { get; set; }
    }

    public struct GoodsReturnDetailsStruct
    {
        public int GoodsID { get; set; }
        public string OrderNumber { get; set; }
        public int ProductID { get; set; }
        public decimal UnitsReturned { get; set; }
        public decimal UnitPrice { get; set; }
        public double TaxPercentage { get; set; }
        public int MeasurementID { get; set; }
        public decimal TotalGoodsOnHand { get; set; }
        public int StorageAreaID { get; set; }
        public string ReturnReason { get; set; }
    }

    public struct ProductGoodsOnHand
    {
        public int ProductID { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal BalanceAvail { get; set; }
    }
}
