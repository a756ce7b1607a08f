/*
 * Declares four value types for issuing stock. StockIssueListData splits IssueStockStruct items
 * into stock and no-stock lists, with a message for each. StockIssueValidate holds units available
 * and units to issue for one product, storage area and recipe. StockIssueProductDetails describes
 * a product with parallel main-unit and smaller-unit fields. StockIssueSummary records who issued
 * and received stock, where, and why.
 */
using Infrastructure.Common.Enums;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct StockIssueListData
    {
        public List<IssueStockStruct> Stock { get; set; }

        public List<IssueStockStruct> NoStock { get; set; }

        public string StockMessage { get; set; }

        public string NoStockMessage { get; set; }
    }

    public struct StockIssueValidate
    {
        public int ProductID { get; set; }

        public int StorageAreaID { get; set; }

        public decimal UnitsAvailable { get; set; }

        /// <summary>
        /// UnitsToIssue and SmallerUnitsToIssue are separate decimals; nothing here converts one
        /// into the other.
        /// </summary>
        public decimal UnitsToIssue { get; set; }

        public decimal SmallerUnitsToIssue { get; set; }

        public int RecipeID { get; set; }
    }

    public struct StockIssueProductDetails
    {
        public int ProductID { get; set; }

        public string ProductName { get; set; }

        public string ProductDescription { get; set; }

        public int SmallUnitsProductID { get; set; }

        public decimal UnitsAvailable { get; set; }

        public string Measurement { get; set; }

        public decimal UnitsToIssue { get; set; }

        public MeasurementTypes MeasurementTypeID { get; set; }

        public decimal SalesQuantity { get; set; }

        public bool NeverIssue { get; set; }

        /// <summary>
        /// The Smaller fields repeat the available, measurement, to-issue, type, sales-quantity and
        /// never-issue fields for a smaller unit.
        /// </summary>
        public decimal SmallerUnitsAvailable { get; set; }

        public string SmallerUnitsMeasurement { get; set; }

        public decimal SmallerUnitsToIssue { get; set; }

        public MeasurementTypes SmallerMeasurementTypeID { get; set; }

        public decimal SmallerSalesQuantity { get; set; }

        public bool SmallerUnitNeverIssue { get; set; }

        public bool IsBulkProduct { get; set; }

        public int StorageAreaID { get; set; }

        public string StorageAreaName { get; set; }

        public int CategoryID { get; set; }

        public int SubCategoryID { get; set; }
    }

    public struct StockIssueSummary
    {
        /// <summary>
        /// Issuer and receiver appear both as display names and as user IDs.
        /// </summary>
        public System.DateTime IssuedDate { get; set; }

        public string IssuedBy { get; set; }

        public int IssuedByID { get; set; }

        public string ReceivedBy { get; set; }

        public int ReceivedByID { get; set; }

        public string StorageArea { get; set; }

        public string IssueReason { get; set; }
    }
}
