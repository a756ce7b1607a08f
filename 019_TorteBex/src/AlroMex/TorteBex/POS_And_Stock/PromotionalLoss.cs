/*
 * Builds a spreadsheet report of promotional losses for a date range and converts it to a
 * ReportModel; the range can be narrowed to one category or one product. One SQL batch returns two
 * result tables. The first holds sales discounted by a rule on a specific product, and the second
 * holds rule-based discounts with no product, listed by the rule's category. Each table becomes a
 * titled section of rows with its own total, and a grand total over both sections ends the sheet.
 * PromotionalLossReport resets the worksheet and the row and column cursor fields at the start of
 * every call.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;
using TorteBex.ReportConverter;
using BelraBex;
using System;

using System.Collections.Generic;
using System.Data;

using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class PromotionalLoss
    {
        /// <summary>
        /// Worksheet builder, created again on each report call and passed to the converter at the
        /// end.
        /// </summary>
        private ClosedXML excelView;

        //Local vars to keep track of what row and col the report is on
        private int mCol;

        /// <summary>
        /// Both cursors are 1-based: mRow is the row being written and mCol the next column in it.
        /// </summary>
        private int mRow;

        /// <summary>
        /// The date range includes both ends, and a category or product ID of zero or less adds no
        /// filter. The product filter applies only to the first section. The category filter
        /// matches the transaction's category in the first section and the rule's category in the
        /// second.
        /// </summary>
        public async Task<ReportModel> PromotionalLossReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pProductID)
        {
            List<string> description = new List<string>();
            List<string> subHeader = new List<string>();
            string header = "Promotional Loss";

            description.Add("This report displays a list of each recipe with the Cost Price, Selling Price and GP%. \nAlong with any products linked to that recipe.");
            subHeader.Add("Generated for " + pStartDate.ToString("dd/MM/yyyy HH:mm ") + "to " + pEndDate.ToString("dd/MM/yyyy HH:mm"));

            excelView = new ClosedXML("Promotional Loss");
            mCol = 1;
            mRow = 1;
            // Row 1 is the column header row, and the seven columns set up below match the seven
            // cells written for each data row.
            excelView.addRowToColumnHeadersRange(mRow);

            // Formating and Positioning
            excelView.setRowFontBold(mRow);

            excelView.setCellValue(mRow, mCol, "Effective Date");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Only the date column gets a date-time display format here.
            excelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            excelView.setColWidth(mCol, 15); mCol++;

            excelView.setCellValue(mRow, mCol, "Product Code");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColWidth(mCol, 15); mCol++;

            excelView.setCellValue(mRow, mCol, "Description");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColWidth(mCol, 15); mCol++;

            excelView.setCellValue(mRow, mCol, "Category");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColWidth(mCol, 15); mCol++;

            excelView.setCellValue(mRow, mCol, "Terminal");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColWidth(mCol, 15); mCol++;

            excelView.setCellValue(mRow, mCol, "Quantity");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            excelView.setColWidth(mCol, 15); mCol++;

            excelView.setCellValue(mRow, mCol, "Promotional Value");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // This column starts as text format, and each data row sets the currency format on it
            // before writing its value.
            excelView.setColFormat(mCol, "@");
            excelView.setColWidth(mCol, 15); mCol++;

            // SQL query to get the promotional sales
            // First Select: Product Based Discount Sales - If POSRateRuleLinkID is not null get the value of ReplaceValue2 from SxPOSRateRules
            // If POSRateRuleLinkID is null then assign 1 to the value.

            // Second Select: Category Based Discount Sales - We can't fetch the Product Name, Description and set the value of ReplaceValue2 from SxPOSRateRules
            // If POSRateRuleLinkID is null then assign 1 to the value.
            string sql = @"SELECT T.DateEffective,P.Name,P.Description,(SELECT PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID = T.CategoryID) AS Category,T.POSTerminalIDs,
                            ISNULL((SELECT SXP.ReplaceValue2 FROM SxPOSRateRules SXP WITH (NOLOCK) WHERE SXP.LinkID = T.POSRateRuleLinkID), 1) AS ReplaceValue2,T.Amount,T.PromotionalValue,T.Quantity
                            FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID WHERE T.POSRateRuleID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND DateEffective>= @StartDate AND DateEffective <= @EndDate";
            // Filters are appended before ORDER BY, so they must come at this point; the same
            // @CategoryID parameter serves both statements.
            if (pCategoryID > 0)
            {
                sql += " AND T.CategoryID=@CategoryID";
            }
            if (pProductID > 0)
            {
                sql += " AND T.ProductID=@ProductID";
            }
            // Ordering by product name first keeps repeated sales of one product together in the
            // first section.
            sql += " ORDER BY P.Name,T.PosRuleCategoryID DESC,T.CategoryID,T.DateEffective,POSTerminalIDs,T.PromotionalValue,ReplaceValue2,T.Amount,T.Quantity";

            // Second statement of the batch: it has no product join, so name and description come
            // back NULL. The amount is a constant 0 and the quantity a constant 1, which keeps the
            // same nine-column shape as the first statement.
            sql += @" SELECT T.DateEffective,NULL AS ProductName,NULL AS ProductDescription,(SELECT PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID = T.PosRuleCategoryID) AS Category,T.POSTerminalIDs,
                            ISNULL((SELECT SXP.ReplaceValue2 FROM SxPOSRateRules SXP WITH (NOLOCK) WHERE SXP.LinkID = T.POSRateRuleLinkID), 1) AS ReplaceValue2,0,T.PromotionalValue,1
                            FROM SdTransactions T WITH (NOLOCK) WHERE T.POSRateRuleID IS NOT NULL AND T.ProductID IS NULL AND T.Cancel_TransactionID IS NULL AND DateEffective>= @StartDate AND DateEffective <= @EndDate";
            if (pCategoryID > 0)
            {
                sql += " AND T.PosRuleCategoryID=@CategoryID";
            }
            sql += " ORDER BY T.PosRuleCategoryID DESC,T.DateEffective,POSTerminalIDs,T.PromotionalValue,ReplaceValue2,T.Amount";

            List<DBParam> lstPar = new List<DBParam>();
            lstPar.Add(new DBParam() { Name = "@StartDate", DBType = System.Data.DbType.DateTime, Value = pStartDate });
            lstPar.Add(new DBParam() { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = pEndDate });
            if (pCategoryID > 0)
            {
                lstPar.Add(new DBParam() { Name = "@CategoryID", DBType = System.Data.DbType.Int32, Value = pCategoryID });
            }

            if (pProductID > 0)
            {
                lstPar.Add(new DBParam() { Name = "@ProductID", DBType = System.Data.DbType.Int32, Value = pProductID });
            }


            // The two statements yield ds.Tables[0] (by product) and ds.Tables[1] (general
            // discount), and the loop below relies on this order for section titles and quantity
            // handling.
            DataSet ds = await HelperClass.GetDataSet2(sql, lstPar);

            decimal totalOverall = 0;
            decimal totalByGroup = 0;

            this.mCol = 1;
            // With no result set only the header row is written, and the converter still receives
            // the sheet.
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
            {
                // Leaves row 2 blank, and each section then starts with its own title row.
                mRow++;
                for (int idx = 0; idx < ds.Tables.Count; idx++)
                {
                    totalByGroup = 0;
                    DataTable dt = ds.Tables[idx];
                    this.mCol = 1;
                    mRow++;
                    excelView.setCellFontBold(mRow, mCol);
                    excelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                    excelView.setCellValue(mRow, mCol, idx == 0 ? "Promotional Loss By Product" : "Promotional Loss By General Discount"); ;
                    mRow++;
                    foreach (DataRow dr in dt.Rows)
                    {
                        this.mCol = 1;
                        // Only date, name, description, category and terminals are written here;
                        // dr[5] (ReplaceValue2) and dr[6] (Amount) are read by the query but never
                        // placed in the sheet.
                        excelView.setCellValue(mRow, this.mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[0]));
                        excelView.setCellValue(mRow, this.mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                        excelView.setCellValue(mRow, this.mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                        excelView.setCellValue(mRow, this.mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[3]));
                        excelView.setCellValue(mRow, this.mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[4]));
                        decimal quantity = 0;
                        // Only the product section shows a quantity. The general-discount section
                        // leaves the cell blank and keeps quantity at 0.
                        if (idx == 0)
                        {
                            quantity = BelraBex.DBUtils.SQLObjectGetDecimal(dr[8]);
                            excelView.setCellValue(mRow, this.mCol++, quantity);
                        }
                        else
                        {
                            excelView.setCellValue(mRow, this.mCol++, "");
                        }

                        // The loss is quantity times promotional value when quantity is positive,
                        // otherwise the promotional value alone. Example: quantity 3 with value
                        // 2.50 gives 7.50. In the second section quantity stays 0, so a value of
                        // 2.50 is taken as is.
                        decimal totalPromotionLoss = quantity > 0 ? quantity * DBUtils.SQLObjectGetDecimal(dr[7]) : DBUtils.SQLObjectGetDecimal(dr[7]);
                        excelView.setColFormat(this.mCol, excelView.getCurrencyFormat()); excelView.setCellValue(mRow, this.mCol++, totalPromotionLoss);
                        totalOverall += totalPromotionLoss;
                        totalByGroup += totalPromotionLoss;
                        mRow++;
                    }

                    // Section totals go in columns 6 and 7, so the label sits under Quantity and
                    // the amount under Promotional Value.
                    this.mCol = 6;
                    excelView.setRowFontBold(mRow);
                    excelView.setCellValue(mRow, this.mCol++, "Total:");
                    excelView.setCellValue(mRow, this.mCol++, totalByGroup);
                    mRow++;
                }
                // One blank row separates the last section total from the grand total, which sums
                // every loss from both sections.
                mRow++;
                this.mCol = 6;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, this.mCol++, "Grand Totals:");
                excelView.setCellValue(mRow, this.mCol++, totalOverall);
                mRow++;

            }

            // The date range reaches the output only through the subheader text; both date
            // arguments here are the current date.
            return Converter.ConvertFromExcel(excelView, header, subHeader, description, Methods.GetCurrentDate(), Methods.GetCurrentDate(), true);
        }
    }
}
