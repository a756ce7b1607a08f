/*
 * Builds a one-sheet spreadsheet report of point-of-sale transactions charged to accounts, then
 * converts it into a ReportModel. It first writes a formatted header row, then runs a single SQL
 * query for the chosen period and an optional user. Each result row becomes one sheet row, and a
 * bold total of the amounts is written underneath. The row and column fields act as a shared write
 * cursor across the header, the data rows and the total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Transactions posted to an account.
    /// </summary>
    public class PostedToAccounts
    {
        /// <summary>
        /// Both cursors are 1-based and start at 1 only when the instance is created; the method
        /// never resets mRow, so the layout assumes a new instance for each report.
        /// </summary>
        int mCol = 1;
        int mRow = 1;
        /// <summary>
        /// Replaced at the start of each call, filled cell by cell, and then handed to the
        /// converter.
        /// </summary>
        ClosedXML mExcelView;
        public async Task<ReportModel> GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            mExcelView = new ClosedXML("Posted to Accounts");
            var description = new List<string> { "Transactions posted to Accounts for a user defined period." };
            // The start becomes midnight of its own day, and the end goes through ToEndOfDay. The
            // query compares both bounds inclusively, and the same adjusted values are passed to
            // the converter as the report period.
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.ToEndOfDay();
            // Row 1 is registered as the header row before it is filled. Each heading is written
            // after its column's format, width and alignment are set, and mCol++ then moves on, so
            // the nine headings fill columns 1 to 9 and leave mCol at 10.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, "Created");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, "Closed");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Terminal");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Account Name");
            mExcelView.setColWidth(mCol, 30);
            mExcelView.setCellValue(mRow, mCol++, "Product");
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Qty");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mExcelView.setColWidth(mCol, 26);
            mExcelView.setCellValue(mRow, mCol++, "User");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColWidth(mCol, 26);
            mExcelView.setCellValue(mRow, mCol++, "Table Number");
            mExcelView.setRowFontBold(mRow);
            // Result indexes: 0 created, 1 the tab's close date (or the creation date when no tab
            // matches), 2 terminals, 3 account name, 4 comments shown as Product, 5 quantity, 6
            // amount, 7 user name from Originator_UserID or else UserID, 8 the tab name or else
            // the POS receipt. A row qualifies when it is not cancelled and either has an account,
            // no reservation and a receipt or tab, or its tab has an external account and no
            // external reservation.
            var query = @"SELECT T.DateCreated
				,ISNULL((SELECT P.Closed_Date FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID = T.POSTabID),T.DateCreated)
				,T.POSTerminalIds
				,(SELECT A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" A WITH (NOLOCK) WHERE A.AccountID = T.AccountID)
				,T.Comments
				,T.Quantity
				,T.Amount
				,(SELECT ISNULL(U.FirstName,'') + ' ' + ISNULL(U.LastName,'') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = ISNULL(T.Originator_UserID, T.UserID))
				,ISNULL((SELECT P.Name FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID = T.POSTabID),T.POSReceipt)
				FROM SdTransactions T WITH (NOLOCK)
				WHERE T.Cancel_TransactionID IS NULL AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL)) OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))
				AND T.DateCreated >= @StartDate AND T.DateCreated <= @EndDate";
            // A user ID of 0 or less drops the user filter. The @UserID parameter is added under
            // the same test below, so the two checks must change together.
            if (pUserID > 0)
            {
                query += " AND ISNULL(T.Originator_UserID, T.UserID) = @UserID";
            }
            // Appended last so that it follows any user filter.
            query += " ORDER BY T.DateCreated";
            List<DBParam> parameters = new List<DBParam>();
            DBParam param = new DBParam { DBType = DbType.DateTime, Name = "@StartDate", Value = pStartDate };
            parameters.Add(param);
            param = new DBParam { DBType = DbType.DateTime, Name = "@EndDate", Value = pEndDate };
            parameters.Add(param);
            if (pUserID > 0)
            {
                param = new DBParam { DBType = DbType.Int32, Name = "@UserID", Value = pUserID };
                parameters.Add(param);
            }
            DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, parameters));
            decimal total = 0;
            // Data starts at row 2, and each row resets mCol to 1 to fill the nine columns in
            // header order.
            foreach (DataRow dr in table.Rows)
            {
                mRow++;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[0]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[2]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[5]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[6]));
                // A running sum of the Amount column, written on the closing row.
                total = total + DBUtils.SQLObjectGetDecimal(dr[6]);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8]));
            }
            // mCol is 10 here whether or not any rows were read. 10 - 3 puts the total in column 7
            // (Amount) and the label in column 6 (Qty), on the row below the last data row, which
            // is row 2 for an empty result.
            mCol -= 3;
            mRow++;
            mExcelView.setCellValue(mRow, mCol, total);
            mExcelView.setCellValue(mRow, (mCol - 1), "Total :");
            mExcelView.setRowFontBold(mRow);

            return Converter.ConvertFromExcel(
                   mExcelView,
                   "Posted to Accounts",
                   description,
                   pStartDate,
                   pEndDate);
        }
    }
}
