/*
 * Builds an "Issued Stock" spreadsheet from GarletorIssuedStock rows and converts it into a
 * ReportModel. Two entry points build the WHERE clause: one matches a single issue moment by the
 * issuing user, the other a date range optionally limited to a receiving user. Both then call
 * setupExcel for the headings and printReport for the rows. printReport looks up the user,
 * product, recipe and storage-area names per record, splits quantities into main and smaller
 * units, and prices each row towards a grand total. setupExcel creates the sheet and cursor that
 * printReport writes through, so it must run first.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using static BelraBex.DBUtils;
using static BelraBex.SdlCache;
using static BelraBex.SdlUser;
using static BelraBex.StorageArea;

namespace TorteBex.POS_And_Stock
{
    public class IssuedStock
    {
        /// <summary>
        /// row is the next sheet row to write: setupExcel leaves it at 2, and printReport advances
        /// it once per record.
        /// </summary>
        private ClosedXML excelView;
        private int row, col;
        private List<string> mDescriptions = new List<string>();
        private string mHead = "Issued Stock";

        #region Report
        /// <summary>
        /// Matches records whose DateIssued, cut to whole seconds by the style-120 VARCHAR(19)
        /// conversion, equals pIssueDate exactly and whose UserIDIssued matches. The result is one
        /// issue batch by one user, reported with the same date as start and end.
        /// </summary>
        public async Task<ReportModel> SelectedIssuedStockReport(DateTime pIssueDate, int pIssueUserID)
        {
            string stockSelectStr = getSelectStr() + " WHERE CONVERT(DATETIME, CONVERT(VARCHAR(19), stock.DateIssued, 120)) = @IssueDate AND stock.UserIDIssued = @UserIDIssued";
            string mTableName = GetSharedTableName("SdAccounts");
            DataTable dt;
            DBParam param;
            List<DBParam> parameters = new List<DBParam>();

            setupExcel();
            param = new DBParam { Name = "@IssueDate", DBType = DbType.DateTime, Value = pIssueDate };
            parameters.Add(param);
            param = new DBParam { Name = "@UserIDIssued", DBType = DbType.Int32, Value = pIssueUserID };
            parameters.Add(param);
            dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(stockSelectStr, parameters));
            return printReport(dt, pIssueDate, pIssueDate);
        }
        /// <summary>
        /// Lists stock issued in the range. A positive pEmployee limits rows to that
        /// ReceivingUserID; zero or less includes every user.
        /// </summary>
        public async Task<ReportModel> IssuedStockReport(DateTime pStartDate, DateTime pEndDate, int pEmployee)
        {
            string stockSelectStr;
            DataTable dt;
            DBParam param;
            List<DBParam> parameters = new List<DBParam>();

            pEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            mDescriptions.Add("This report displays a list of all stock issued within the user specified time period.");
            mDescriptions.Add("Option exists to display stock issued only by a certain employee or all employees.");
            string mTableName = GetSharedTableName("SdAccounts");

            setupExcel();
            stockSelectStr = getSelectStr() + " WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate";
            if (pEmployee > 0)
            {
                stockSelectStr += " AND ReceivingUserID=@EmployeeID";
                parameters.Add(new DBParam { Name = "@EmployeeID", DBType = DbType.Int32, Value = pEmployee });
            }
            // Start is midnight of the start date.
            param = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date };
            parameters.Add(param);
            param = new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
            parameters.Add(param);
            dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(stockSelectStr, parameters));
            return printReport(dt, pStartDate, pEndDate);
        }

        /// <summary>
        /// The column order here fixes the indexes printReport reads, from 0 ReceivingUserID to 9
        /// RecipeID.
        /// </summary>
        private string getSelectStr()
        {
            return "SELECT stock.ReceivingUserID,stock.ProductID,stock.Quantity,stock.StorageAreaID,stock.DateIssued,stock.ProductName,stock.Measurement,stock.CostPrice,stock.Reason,stock.RecipeID " +
                    "FROM GarletorIssuedStock stock WITH (NOLOCK)";
        }

        /// <summary>
        /// Creates a fresh sheet with nine headings on row 1 in 8-point font, then moves row to 2.
        /// The heading columns must match the fixed column numbers printReport writes to.
        /// </summary>
        private void setupExcel()
        {
            excelView = new ClosedXML("Issued Stock");
            row = 1;
            col = 1;
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Receiving User");
            col++;
            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;
            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col++;
            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Master Quantity Issued");
            col++;
            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Smaller Quantity Issued");
            col++;
            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area");
            col++;
            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(col, "dd/MM/yyyy HH:mm:ss");
            excelView.setCellValue(row, col, "Date Issued");
            col++;
            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Price");
            col++;
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Issue Reason");
            row++;
        }

        /// <summary>
        /// Writes one row per record in query order, then leaves two blank rows and writes a bold
        /// grand total in columns 7 and 8.
        /// </summary>
        private ReportModel printReport(DataTable pDatatable, DateTime pStartDate, DateTime pEndDate)
        {
            decimal total = 0;
            decimal grandtotal = 0;
            // The loop variable shadows the row field, which is why the sheet cursor is written as
            // this.row.
            foreach (DataRow row in pDatatable.Rows)
            {
                string UserName = UserDisplayName(SQLObjectGetId(row[0]));
                SdhProductModel product = SdhProduct.GetProduct(SQLObjectGetId(row[1]));
                decimal qty = Convert.ToDecimal(row[2]);
                int storageId = SQLObjectGetId(row[3]);
                string productName = SQLObjectGetString(row[5]);
                decimal costPrice = SQLObjectGetDecimal(row[7]);
                string issueReason = SQLObjectGetString(row[8]);
                int recipeID = SQLObjectGetId(row[9]);
                SdhProductModel recipe = null;
                // A positive RecipeID adds the recipe's name in brackets after the product
                // description in column 3.
                if (recipeID > 0)
                {
                    recipe = SdhProduct.GetProduct(recipeID);
                }
                decimal smaller_qty = 0;
                SdhProductModel smaller_unit = null;
                excelView.setCellValue(this.row, 1, UserName);
                // A product name stored on the record takes precedence over the product's current
                // name.
                excelView.setCellValue(this.row, 2, string.IsNullOrEmpty(productName) ? product.Name : productName);
                excelView.setCellValue(this.row, 3, product.Description + (recipe != null ? " (" + recipe.Name + ")" : ""));
                if (product.IsBulkProduct)
                {
                    if (product.MeasurementTypeID == 1)
                    {
                        qty = qty / 1000;  //checkin in mlit so divide by 1000 to get litres
                    }
                    else if (product.MeasurementTypeID == 2)
                    {
                        qty = qty / 1000000;  //checkin in mgr so divide by 1000000 to get kilograms
                    }
                }
                // The helper takes qty, smaller_qty and smaller_unit by ref. Column 4 shows qty as
                // it stands after the call, and column 5 shows smaller_qty.
                SdhProduct.doStockProductFractionUnits(product, ref qty, ref smaller_qty, ref smaller_unit);
                // With no smaller unit returned, the product's SmallUnitsProductID is looked up so
                // the cost and label code below can use it.
                if (smaller_unit == null)
                {
                    smaller_unit = SdhProduct.GetProduct(product.SmallUnitsProductID);
                }
                // For MeasurementTypeID 0 the quantity is truncated to a whole number before
                // display.
                excelView.setCellValue(this.row, 4, (product.MeasurementTypeID == 0 ? Math.Truncate(qty) : qty) + " x " + SdhProduct.GetProductMeasurementString(product));
                excelView.setCellValue(this.row, 6, GetStorageAreaName(storageId));
                excelView.setCellValue(this.row, 7, SQLObjectGetDateTime(row[4]).ToString("dd/MM/yyyy HH:mm:ss"));
                // Base cost is the record's CostPrice when positive, otherwise the product's
                // current CostPrice, multiplied by the main-unit quantity.
                decimal cost = (costPrice > 0) ? (costPrice * qty) : (product.CostPrice * qty);
                // The smaller-unit remainder adds cost only when the record's CostPrice is
                // positive. For bulk products, the smaller unit's SalesQuantity is scaled by the
                // same 1000 or 1000000 factor as the quantity.
                if (product.IsBulkProduct && smaller_unit != null)
                {
                    decimal smaller_unit_mult = 0;
                    if (product.MeasurementTypeID == 1)
                    {
                        smaller_unit_mult = smaller_unit.SalesQuantity / 1000; //see explanation above why division was done
                    }
                    else if (product.MeasurementTypeID == 2)
                    {
                        smaller_unit_mult = smaller_unit.SalesQuantity / 1000000; //see explanation above why division was done
                    }
                    cost += (costPrice > 0 && smaller_unit != null) ? (costPrice * (smaller_unit_mult * smaller_qty)) : 0;
                }
                else
                {
                    // For non-bulk products, the remainder is priced as a fraction of a main unit.
                    // Example: CostPrice 10, qty 2, product SalesQuantity 12, smaller-unit
                    // SalesQuantity 1 and smaller_qty 3 give 20 + 10 × 3 / 12 = 22.5.
                    cost += (costPrice > 0 && smaller_unit != null) ? (costPrice * ((smaller_unit.SalesQuantity * smaller_qty) / product.SalesQuantity)) : 0;
                }
                // total and grandtotal accumulate the same per-row cost.
                total = total + cost;
                grandtotal = grandtotal + cost;
                excelView.setCellValue(this.row, 8, cost);
                excelView.setCellValue(this.row, 9, issueReason);
                // Column 5 stays empty when there is no remainder; otherwise it shows up to four
                // decimals plus the smaller unit's measurement label.
                excelView.setCellValue(this.row, 5, smaller_qty > 0 ? smaller_qty.ToString("0.####") + (smaller_unit != null ? (" x " + SdhProduct.GetProductMeasurementString(smaller_unit)) : "") : "");
                this.row++;
            }
            // The two increments leave two blank rows between the last record and the grand total.
            this.row++;
            this.row++;
            // The grand total is written as text with two decimals rather than as a number.
            excelView.setRowFontBold(this.row); excelView.setCellValue(this.row, 7, "Grand Total :"); excelView.setCellValue(this.row, 8, grandtotal.ToString("0.00"));
            return Converter.ConvertFromExcel(excelView, mHead, mDescriptions, pStartDate, pEndDate);
        }
        #endregion
    }
}
