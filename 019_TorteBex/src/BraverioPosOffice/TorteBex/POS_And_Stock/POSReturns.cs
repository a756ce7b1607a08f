/*
 * Produces the POS returns report: every transaction with a returned date in the given range, one
 * sheet row each, for viewing or download. The constructor fixes the date range and builds the
 * whole sheet synchronously, so GetViewer and GetBytes work as soon as construction finishes.
 * Building runs generateReport, then printColHeaders, then printReturns, which calls
 * getReportData; mRow and mCol are shared across these methods as the writing position. Each
 * returned transaction is first read into a ReturnsTransStruct, with product and user IDs turned
 * into names, before any row is written.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class POSReturns
    {
        #region VARIABLES

        private ClosedXML mExcelView;
        private DateTime mStartDate;
        private DateTime mEndDate;
        private int mCol = 1;
        private int mRow = 1;
        private string mReportName;

        /// <summary>
        /// One returned transaction, already turned into display values (names rather than IDs) so
        /// printReturns only has to write them.
        /// </summary>
        private struct ReturnsTransStruct
        {
            public DateTime ReturnedDate;
            public string Product;
            public decimal Amount;
            public string TableName;
            public string ReturnedUser;
            public bool StockUpdated;
            public string ReturnedReason;
        }

        #endregion VARIABLES

        #region CONSTRUCTOR

        /// <summary>
        /// Wait() blocks until generateReport completes, so the sheet is fully built before the
        /// constructor returns, and any failure while building is raised here.
        /// </summary>
        public POSReturns(DateTime pStartDate, DateTime pEndDate)
        {
            // Date drops the time of day, so the range starts at midnight of the start day.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.ToEndOfDay();
            mReportName = "POS Returns";
            generateReport().Wait();
        }

        #endregion CONSTRUCTOR

        #region REPORT GENERATION

        private async Task generateReport()
        {
            mExcelView = new ClosedXML(mReportName);
            //change the name of the preview tabpage
            mExcelView.setActiveSheetName("POS Returns");
            //create headings and labels
            getReportInfo(out List<string> vSubHeader, out List<string> vLabelText);
            //format the headings
            for (int i = 1; i < mRow; i++)
            {
                mExcelView.setRowFontBold(i);
                mExcelView.setRowFontSize(i, 10);
            }
            // mRow starts at 1, so this increment puts the column headers on row 2 and the first
            // data row on row 3.
            mRow++;
            //print report column headers
            printColHeaders();
            //print transacions
            await printReturns();
        }

        /// <summary>
        /// Also called by GetViewer, which passes the sub-heading with the formatted date range and
        /// the description line to the report converter.
        /// </summary>
        private void getReportInfo(out List<string> pSubHeading, out List<string> pDescription)
        {
            pSubHeading = new List<string>();
            pDescription = new List<string>();
            //add Date Generated for 
            pSubHeading.Add($"Generated for {mStartDate:dd/MM/yyyy} to {mEndDate:dd/MM/yyyy}");
            pDescription.Add("This report displays a list of all items returned within the user specified time period.");
        }

        /// <summary>
        /// mCol is reset to 1 on each call, and each mCol++ writes a header and then moves on,
        /// giving seven columns in the order printReturns writes its values.
        /// </summary>
        public void printColHeaders()
        {
            mCol = 1;
            //ADD COLUMN HEADERS
            mExcelView.addRowToColumnHeadersRange(mRow);
            //format the heading elements
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Column 1 gets a date-time format and column 3 a currency format, matching the
            // ReturnedDate and Amount values written into them.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setCellValue(mRow, mCol++, "Date Returned");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Table Name");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Stock Returned");

            mExcelView.setColWidth(mCol, 35);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Reason");

            mRow++;
        }

        private async Task printReturns()
        {
            List<ReturnsTransStruct> vReturnsTrans = await getReportData();
            // An empty result writes no rows, so the sheet holds only the headers.
            if (vReturnsTrans != null && vReturnsTrans.Count > 0)
            {
                foreach (ReturnsTransStruct vTrans in vReturnsTrans)
                {
                    mCol = 1;

                    mExcelView.setCellValue(mRow, mCol++, vTrans.ReturnedDate);
                    mExcelView.setCellValue(mRow, mCol++, vTrans.Product);
                    mExcelView.setCellValue(mRow, mCol++, vTrans.Amount);
                    mExcelView.setCellValue(mRow, mCol++, vTrans.TableName);
                    mExcelView.setCellValue(mRow, mCol++, vTrans.ReturnedUser);
                    // The reason is shown only when stock was updated, so a return with
                    // StockUpdated false shows "No" and an empty reason cell.
                    mExcelView.setCellValue(mRow, mCol++, vTrans.StockUpdated == true ? "Yes" : "No");
                    mExcelView.setCellValue(mRow, mCol++, vTrans.StockUpdated == true ? vTrans.ReturnedReason : "");
                    mRow++;
                }
            }
        }

        private async Task<List<ReturnsTransStruct>> getReportData()
        {
            //initialize list to keep all the transaction data pulled from the database
            List<ReturnsTransStruct> vReturnsTrans = new List<ReturnsTransStruct>();
            //database connection                      0           1           2       3           4           5           6               7
            string vSQL = "SELECT T.ReturnedDate,T.ProductID,T.Amount,T.PosTabID,T.UserID,T.StockUpdated,T.ReturnedReason,ISNULL(tab.Name, '') " +
                            "FROM SdTransactions T WITH (NOLOCK) " +
                            "LEFT JOIN SdPosTabs tab WITH (NOLOCK) ON tab.PosTabID = T.PosTabID " +
                            "WHERE T.ReturnedDate IS NOT NULL AND T.ReturnedDate >= @StartDate AND T.ReturnedDate <= @EndDate AND T.PosTabID IS NOT NULL " +
                            "AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NULL";
            // The using blocks dispose of the reader and then the database handler once all rows
            // are read.
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(string.Empty))
            {
                //execute query
                DB.CreateCommand(vSQL, null);
                DB.AddParameter("@StartDate", System.Data.DbType.DateTime, mStartDate, System.Data.ParameterDirection.Input);
                DB.AddParameter("@EndDate", System.Data.DbType.DateTime, mEndDate, System.Data.ParameterDirection.Input);
                //get transactions
                using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    // With no rows the loop is skipped and an empty list is returned, never null.
                    if (SQLdta.HasRows)
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ReturnsTransStruct vTrans = new ReturnsTransStruct();

                            vTrans.ReturnedDate = await DB.SQLGetDateTime(SQLdta, 0);

                            int vProductID = await DB.SQLGetId(SQLdta, 1);
                            vTrans.Product = SdhProduct.GetProductName(vProductID);

                            vTrans.Amount = await DB.SQLGetDecimal(SQLdta, 2);

                            // Column 7 is the joined tab name, already replaced with an empty
                            // string by the query when missing.
                            string vTableName = await DB.SQLGetString(SQLdta, 7);
                            vTrans.TableName = vTableName;

                            //User ID
                            int vReturnedUser = await DB.SQLGetId(SQLdta, 4);
                            vTrans.ReturnedUser = SdlUser.GetUserFirstLastName(vReturnedUser);

                            //StockUpdated
                            vTrans.StockUpdated = await DB.SQLGetBoolean(SQLdta, 5);

                            //Update Reason
                            string vReason = await DB.SQLGetString(SQLdta, 6);
                            vTrans.ReturnedReason = vReason;

                            //add the structure holding all the records to the list
                            vReturnsTrans.Add(vTrans);
                            vTrans = default(ReturnsTransStruct);
                        }
                    }
                }
            }
            return vReturnsTrans;
        }

        #endregion REPORT GENERATION

        #region RETURN REPORT OBJECTS

        /// <summary>
        /// Builds a viewer model from the sheet made in the constructor, together with the report
        /// name, the sub-heading, the description and the stored dates.
        /// </summary>
        public ReportModel GetViewer()
        {
            getReportInfo(out List<string> vSubHeading, out List<string> vLabelText);
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, mReportName, vSubHeading, vLabelText, mStartDate, mEndDate, true);
        }

        /// <summary>
        /// Returns the sheet built in the constructor as bytes, for example for a download.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }

        #endregion RETURN REPORT OBJECTS
    }
}
