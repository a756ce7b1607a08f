/*
 * Builds a spreadsheet of stock-controlled sales that were never deducted from stock between two
 * stock closes, and returns it as a ReportModel or as raw bytes. The constructor first normalises
 * the close range in doValidationProcess, which turns close IDs into dates through getCloseDate.
 * It then writes the optional report headings and the column header in setupExcel, and finally
 * writes one row per grouped query result in generateReport. The three steps run synchronously in
 * that order and share mStockCloseDetails and the mRow/mCol cursor; GetViewer and GetBytes only
 * read the finished sheet.
 */
using System;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Utilities;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data;

namespace TorteBex.POS_And_Stock
{
    public class UnProcessedSales
    {
        private readonly ClosedXML mExcelView;
        private int mRow, mCol;
        /// <summary>
        /// Close range for the report. The IDs pick the closes, and the dates bound the transaction
        /// query, with the start excluded and the end included.
        /// </summary>
        public struct CloseDetails
        {
            public int FirstStockCloseID;
            public int LastStockCloseID;
            public DateTime FirstStockCloseDate;
            public DateTime LastStockCloseDate;
        }
        /// <summary>
        /// Copy of the caller's struct. doValidationProcess rewrites its fields in place, and
        /// setupExcel, generateReport and the headings read the rewritten values.
        /// </summary>
        CloseDetails mStockCloseDetails;
        private readonly string mReportName;
        /// <summary>
        /// When true, the sheet itself carries the title, subheading and description above the
        /// table; GetViewer passes them to the converter either way.
        /// </summary>
        private readonly bool mPrintHeaders;

        public UnProcessedSales(CloseDetails pDetails, bool pPrintHeaders = false)
        {
            mStockCloseDetails = pDetails;
            mPrintHeaders = pPrintHeaders;
            mReportName = "Sales & Stock Analysis - Unprocessed Sales";
            mExcelView = new ClosedXML(mReportName);
            mRow = 1; mCol = 1;

            // Validation runs only when both IDs are set; if either is -1, the dates passed in are
            // used unchanged.
            if (pDetails.FirstStockCloseID != -1 && pDetails.LastStockCloseID != -1)
                doValidationProcess().Wait();

            setupExcel();
            generateReport().Wait();
        }

        async System.Threading.Tasks.Task doValidationProcess()
        {
            // Swaps a reversed range so First is never above Last; for example, 7 and 3 become 3
            // and 7.
            if (mStockCloseDetails.FirstStockCloseID > mStockCloseDetails.LastStockCloseID)
            {
                int lTemp = mStockCloseDetails.FirstStockCloseID;
                mStockCloseDetails.FirstStockCloseID = mStockCloseDetails.LastStockCloseID;
                mStockCloseDetails.LastStockCloseID = lTemp;
            }

            // IDs of zero or below skip the lookup and get SqlDateTime.MinValue, the same value
            // getCloseDate returns when it finds no close.
            mStockCloseDetails.FirstStockCloseDate
                = mStockCloseDetails.FirstStockCloseID <= 0
                ? SqlDateTime.MinValue.Value
                : await getCloseDate(mStockCloseDetails.FirstStockCloseID);

            mStockCloseDetails.LastStockCloseDate = await getCloseDate(mStockCloseDetails.LastStockCloseID);

            // Replaces a first date that is still at the minimum. With Last ID 5 it becomes close
            // 4's date; with Last ID 1 or less it becomes one month before the last close's date.
            if (mStockCloseDetails.FirstStockCloseDate == SqlDateTime.MinValue.Value)
            {
                if (mStockCloseDetails.LastStockCloseID <= 1)
                {
                    mStockCloseDetails.FirstStockCloseDate = mStockCloseDetails.LastStockCloseDate.AddMonths(-1);
                }
                else
                {
                    mStockCloseDetails.FirstStockCloseDate = await getCloseDate(mStockCloseDetails.LastStockCloseID - 1);
                }
            }
        }

        /// <summary>
        /// Writes the optional title block, the "Unprocessed Sales : " label, a blank row and an
        /// eight-column bold header. The header order matches the columns generateReport writes,
        /// and mRow is left on the first data row.
        /// </summary>
        private void setupExcel()
        {
            if (mPrintHeaders)
            {
                // setHeader returns a row number, and writing continues one row above it.
                mRow = mExcelView.setHeader("Sales & Stock Analysis - Unprocessed Sales");
                mRow--;
                mCol = 1;

                List<string> lSubHeading, lDescription;

                getHeaderAndDescription(out lSubHeading, out lDescription);

                // Each subheading goes on its own bold row, followed by a blank row, the
                // description lines and another blank row.
                foreach (String lSub in lSubHeading)
                {
                    mExcelView.setCellValue(mRow, mCol, lSub);
                    mExcelView.setRowFontBold(mRow++);
                }

                mRow++;

                foreach (string lDesc in lDescription)
                {
                    mExcelView.setCellValue(mRow++, mCol, lDesc);
                }

                mRow++;
            }

            mCol = 1;
            mExcelView.setCellValue(mRow, mCol, "Unprocessed Sales : ");
            mExcelView.setRowFontBold(mRow++);
            mRow ++;

            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio No.");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account No.");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Sales Category");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Avg. Unit Amount");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Quantity");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Total Amount");

            mRow++;
        }

        /// <summary>
        /// Queries transactions that are not cancelled, not yet marked stock-updated, have a
        /// product and are outside mini-bar categories, where the product belongs to a conference
        /// product type. Results are grouped per reservation, account, product and category, and
        /// each group becomes one row.
        /// </summary>
        private async System.Threading.Tasks.Task generateReport()
        {
            // The CASE yields true for small products and recipes and otherwise the product's
            // StockItem flag, so only stock-controlled products remain. Because DateCreated must
            // be after the start and at or before the end, a sale stamped exactly at a close time
            // belongs to the range that ends at that close.
            string lSelectStatement = "SELECT T.ReservationID,T.AccountID,P.Name,P.Description,"
                + "ISNULL((SELECT GarletorProductTypes.Name FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeID=T.CategoryID), " 
                + "'Reservations/Conference') AS Category,"
                + "AVG(T.UnitPrice) AS AvgUnitAmount,SUM(T.Quantity) AS Quantity,SUM(T.Amount) "
                + "FROM SdTransactions T LEFT JOIN GarletorProducts P ON T.ProductID = P.ProductID "
                + "WHERE T.StockUpdated=" + DatabaseHandler.SQLBoolean(false)
                + " AND T.ProductID IS NOT NULL AND "
                + "(SELECT GarletorProductTypes.IsMiniBar "
                + "FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeID=T.CategoryID)="
                + DatabaseHandler.SQLBoolean(false)
                + " AND T.DateCreated > @StartDate "
                + "AND T.DateCreated <= @EndDate "
                + "AND T.Cancel_TransactionID IS NULL "
                + "AND P.ProductTypeID IN "
                + "(SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType="
                + (int)Infrastructure.Common.Enums.ProductTypeTypes.Conference + ") "
                + "AND CAST((CASE WHEN P.IsSmallProduct=" + DatabaseHandler.SQLBoolean(true)
                + " THEN " + DatabaseHandler.SQLBoolean(true)
                + " ELSE CASE WHEN P.IsRecipe=" + DatabaseHandler.SQLBoolean(true)
                + " THEN " + DatabaseHandler.SQLBoolean(true)
                + " ELSE P.StockItem END END) AS INT)=" + DatabaseHandler.SQLBoolean(true)
                + " GROUP BY T.ReservationID,T.AccountID,P.Name,P.Description,T.CategoryID "
                + "ORDER BY T.ReservationID,T.AccountID,Category,P.Name";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(lSelectStatement);

                // Without a first date above the minimum, the start falls back to the date
                // returned by BelraBex.StockClose.GetLastStockCloseDate.
                DateTime lStartDate = mStockCloseDetails.FirstStockCloseDate > SqlDateTime.MinValue.Value ? mStockCloseDetails.FirstStockCloseDate
                    : await BelraBex.StockClose.GetLastStockCloseDate();

                // The end date is used as held; when validation was skipped, it is whatever the
                // caller put in the struct.
                DateTime lEndDate = mStockCloseDetails.LastStockCloseDate;

                DB.AddParameter("@StartDate", DbType.DateTime, lStartDate, System.Data.ParameterDirection.Input);
                DB.AddParameter("@EndDate", DbType.DateTime, lEndDate, System.Data.ParameterDirection.Input);

                using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        mCol = 1;

                        int lID = DBUtils.SQLObjectGetId(SQLdta[0]);
                        // A reservation ID of zero or below gives an empty Folio No. cell.
                        mExcelView.setCellValue(mRow, mCol++, lID > 0 ? lID.ToString() : "");

                        lID = DBUtils.SQLObjectGetId(SQLdta[1]);
                        // The account column shows the account's name, looked up for each row, not
                        // its ID.
                        mExcelView.setCellValue(mRow, mCol++, lID > 0 ? GarletorAccount.GetAccountName(lID) : "");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(SQLdta[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(SQLdta[3]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(SQLdta[4]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(SQLdta[5]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(SQLdta[6]));
                        // Column 7 is SUM(T.Amount), which has no alias in the query; like the
                        // other columns, it is read by position.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(SQLdta[7]));

                        mRow++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the CloseDate of the given close list, or SqlDateTime.MinValue when no row
        /// matches or the date is NULL. doValidationProcess tests for that minimum value.
        /// </summary>
        async System.Threading.Tasks.Task<DateTime> getCloseDate(int pClosingStockListID)
        {
            const string SELECT_STATEMENT = "SELECT CloseDate FROM SdClosingStockList WITH (NOLOCK) WHERE ClosingStockListID = @ClosingStockListID";

            DateTime lRetVal = SqlDateTime.MinValue.Value;

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SELECT_STATEMENT);

                DB.AddParameter("@ClosingStockListID", DbType.Int32, pClosingStockListID, System.Data.ParameterDirection.Input);

                using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync() && (!await SQLdta.IsDBNullAsync(0)))
                    {
                        lRetVal = DBUtils.SQLObjectGetDateTime(SQLdta[0]);
                    }
                }
            }

            return lRetVal;
        }

        private void getHeaderAndDescription(out List<string> subHeadings, out List<string> description)
        {
            description = new List<string>();
            subHeadings = new List<string>();

            // Reflects the validated range: IDs 3 and 7 give "Stock Close : 3 - 7", and equal IDs
            // give "Stock Close : 3".
            subHeadings.Add("Stock Close : " + mStockCloseDetails.FirstStockCloseID.ToString()
                + (mStockCloseDetails.LastStockCloseID != mStockCloseDetails.FirstStockCloseID
                ? " - " + mStockCloseDetails.LastStockCloseID.ToString()
                : ""));

            description.Add("This report gives a list of all sales where the product being sold is stock controlled but the sale was not deducted from stock on hand (e.g. products sold from the reservation or conference systems)");
        }

        /// <summary>
        /// Uses the same headings as the optional title block; both dates passed are the current
        /// date at the time of the call.
        /// </summary>
        public ReportModel GetViewer()
        {
            List<string> lSubHeading, lDescription;

            getHeaderAndDescription(out lSubHeading, out lDescription);

            return
                Converter.ConvertFromExcel(mExcelView, mReportName, lSubHeading
                , lDescription, Methods.GetCurrentDate(), Methods.GetCurrentDate()
                , true
                );
        }

        /// <summary>
        /// Returns the bytes of the sheet the constructor built.
        /// </summary>
        public Byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
