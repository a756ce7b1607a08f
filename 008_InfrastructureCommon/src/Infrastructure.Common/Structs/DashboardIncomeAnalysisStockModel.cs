/*
 * DashboardIncomeAnalysisStockModel holds dashboard income figures. It carries payment amounts
 * split by method (cash, credit card, forex, bank transfer, other and change) and other sales and
 * expenses. It also has TotalSales and TotalPayments fields and a per-category sales breakdown.
 * The totals are plain settable values, and nothing here computes them from their parts.
 */
namespace Infrastructure.Common.Structs
{
    #region using
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Utilities;
    using System.Collections.Generic;
    #endregion using

    public class DashboardIncomeAnalysisStockModel
    {
        #region fields

        #region Payment Fields
        public decimal OtherSales { get; set; }
        public decimal TotalSales { get; set; }
        public decimal Expenses { get; set; }
        public decimal Cash { get; set; }
        public decimal CreditCard { get; set; }
        public decimal Forex { get; set; }
        public decimal Change { get; set; }
        public decimal OtherPayments { get; set; }
        public decimal BankTransfer { get; set; }
        public decimal TotalPayments { get; set; }
        #endregion
        #region Sales Fields
        /// <summary>
        /// Null until assigned. Each entry pairs a category name with its sales total.
        /// </summary>
        public List<IncomeAnalysisCategoryData> CategoryDetail { get; set; }
        #endregion

        #endregion fields
    }

    public class IncomeAnalysisCategoryData
    {
        #region fields
        public string Name { get; set; }
        public decimal TotalSales { get; set; }
        #endregion fields
    }
}
