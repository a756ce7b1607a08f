/*
 * Builds a transaction log spreadsheet for a date range, optionally limited to one account, and
 * hands it to the report converter. GetTransactionLogReport writes a bold header row and runs one
 * SQL query whose subselects resolve names and GL accounts. It then writes one row per transaction
 * and turns red any row that carries a cancel link. While writing, it records the amount column's
 * last row and every forex cell's format, which applyAmountColumnFormats uses afterwards to set
 * column formats without losing the per-currency formats. A bold totals row of tax, amount and
 * forex sums closes the sheet, and the workbook and cursors live in fields that both methods share
 * and that each report resets.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Keeps per-report state in fields rather than locals, so overlapping calls on one instance
    /// would share one workbook and one pair of cursors.
    /// </summary>
    public class TransactionsLog
    {
        /// <summary>
        /// Workbook wrapper for the report being built, replaced on every call to
        /// GetTransactionLogReport.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// 1-based sheet cursors: mRow is the row being written and mCol the next cell, advanced
        /// with mCol++ after each write.
        /// </summary>
        private int mCol = 1, mRow = 1;

        /// <summary>
        /// Inclusive bounds of the report period, used as query parameters and passed on to the
        /// converter.
        /// </summary>
        private DateTime mStart, mEnd;

        /// <summary>
        /// Returns the converted report. pEndDate covers its whole day, and a pAccountID of zero or
        /// less reports every account. Failures in the query or in row writing are rethrown wrapped
        /// as "Could not run report".
        /// </summary>
        public async Task<ReportModel> GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID)
        {
            // Running sums for the totals row; forex amounts in different currencies are added
            // together as plain numbers.
            decimal taxTotal = 0;
            decimal amountTotal = 0;
            decimal forexTotal = 0;

            #region Excel Setup

            // A fresh workbook and reset cursors on each call keep a reused instance from
            // appending to the previous report.
            mExcelView = new ClosedXML("Transaction Log");
            mRow = 1;
            mCol = 1;

            // Passed to the converter as the report's description lines.
            List<string> description = new List<string>
            {
                "This report generates a list of all the transactions that were created in the user specified time period.",
                "Cancelled or reversed transaction items are displayed in red on the report, all active transactions are displayed in black."
            };

            mStart = pStartDate.Date;
            // End of the last day: the end date at 00:00:00 plus one day minus one second gives
            // 23:59:59 on the end date, which matches the inclusive <= test in the query.
            mEnd = pEndDate.Date.AddDays(1).AddSeconds(-1);

            mCol = 1;
            // Row 1 is the header. Each column's width, alignment and format are set as its header
            // is written, and mCol++ moves on through the 16 columns.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, "TransactionID");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setCellValue(mRow, mCol++, "Created");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Effective");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Bank");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Code");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Comment");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Account");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // Tax and Amount take the format from the parameterless getCurrencyFormat(). Forex
            // Amount gets no column format here because each forex cell is formatted per row.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Forex Amount");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Created By");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel By");
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel Reason");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, "Cancel LinkID");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "GL Account");
            // Data rows start on row 2.
            mRow++;

            #endregion

            mCol = 1;
            try
            {
                // The loop reads results by position: 0-3 are the id and dates, and 4-7 are the
                // product, levy, payment and expense names. 8-17 run from comment through cancel
                // link, 20 is the forex currency, 21-24 are the four type ids, and 25-28 are their
                // GL accounts in the same order.
                string SQL = "SELECT " +
                        " SdTransactions.TransactionID, " +
                        " SdTransactions.DateCreated, " +
                        " SdTransactions.DateEffective, " +
                        " SdTransactions.BankDate, " +
                        " (SELECT SdlProducts.Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, " +
                        " (SELECT SdlLevies.Name FROM SdlLevies WITH (NOLOCK) WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy, " +
                        " (SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) AS Payment, " +
                        " (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense, " +
                        " SdTransactions.Comments, " +
                        " SdTransactions.ReservationID, " +
                        " (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " +
                        SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, " +
                        " (SdTransactions.Tax1), " +
                        " SdTransactions.Amount, " +
                        " SdTransactions.ForexAmount, " +
                        " (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, " +
                        " (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, " +
                        " SdTransactions.ChangeReason, " +
                        " SdTransactions.Cancel_TransactionID, " +
                        " (SELECT Name FROM SdlPOSRevenueCentres WITH (NOLOCK) WHERE SdTransactions.POSRevenueID = SdlPOSRevenueCentres.POSRevenueID), " +
                        " SdTransactions.POSReceipt, " +
                        " ForexCurrencyID, " +
                        " SdTransactions.ProductID, " +
                        " SdTransactions.LevyID, " +
                        " SdTransactions.PaymentTypeID, " +
                        " SdTransactions.ExpenseTypeID, " +
                        " (SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.ProductID=SdTransactions.ProductID), " +
                        " (SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.LevyID=SdTransactions.LevyID), " +
                        " (SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID), " +
                        " (SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID) " +
                        " FROM SdTransactions WITH (NOLOCK) " +
                        $@" WHERE SdTransactions.DateCreated>=@Start AND SdTransactions.DateCreated<=@End";

                // The account filter is added only for a positive id; zero or a negative id leaves
                // all accounts in.
                if (pAccountID > 0)
                {
                    SQL += " AND SdTransactions.AccountID = " + DBUtils.SQLSetIdStr(pAccountID);
                }
                // Rows come oldest first by creation time.
                SQL += " ORDER BY SdTransactions.DateCreated";

                // The date bounds go in as typed DateTime parameters matching @Start and @End in
                // the WHERE clause.
                var parameters = new List<DBParam>
                {
                    new DBParam { Name = "@Start", Value =mStart, DBType = DbType.DateTime},
                    new DBParam { Name = "@End", Value = mEnd, DBType = DbType.DateTime}
                };
                var dataSet = await HelperClass.GetDataSet2(SQL, parameters);
                var dt = HelperClass.GetDataSetTable(dataSet);
                var currencies = SdlCache.Currencies;
                // Format for local amounts, applied to single cells here and to whole amount
                // columns after the loop.
                var plainNumericFormat = mExcelView.getCurrencyFormat();
                // Maps each column where an amount was written to the last row it was written on.
                // With the header layout this is a single entry, column 10.
                Dictionary<int, int> lastAmountColRows = new Dictionary<int, int>();
                // Position and currency format of every forex cell, kept so these formats can be
                // restored after column formats are applied.
                List<(int row, int col, string format)> forexCellFormats = new List<(int, int, string)>();
                foreach (DataRow r in dt.Rows)
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(r[0]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[1]).ToString("dd/MM/yyyy HH:mm:ss"));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[2]).ToString("dd/MM/yyyy"));

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[3]).ToString("dd/MM/yyyy"));
                    // The four names share the Code column; each is written, and moves the column
                    // on, only when it is non-empty.
                    if (DBUtils.SQLObjectGetString(r[4]) != "") mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[4]));
                    if (DBUtils.SQLObjectGetString(r[5]) != "") mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[5]));
                    if (DBUtils.SQLObjectGetString(r[6]) != "") mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[6]));
                    if (DBUtils.SQLObjectGetString(r[7]) != "") mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[7]));

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[8]));
                    // Folio holds the reservation id, or a blank cell when the id reads as -1.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(r[9]) != -1 ? DBUtils.SQLObjectGetId(r[9]).ToString() : "");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[10]));

                    taxTotal += DBUtils.SQLObjectGetDecimal(r[11]);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(r[11]));
                    // mCol has already moved past Tax, so this formats the Amount cell and records
                    // its column as an amount column before the amount is written.
                    mExcelView.setCellFormat(mRow, mCol, plainNumericFormat);
                    lastAmountColRows[mCol] = mRow;
                    amountTotal += DBUtils.SQLObjectGetDecimal(r[12]);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(r[12]));
                    forexTotal += DBUtils.SQLObjectGetDecimal(r[13]);
                    // The forex value is written without advancing mCol, so the same position can
                    // be formatted next.
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(r[13]) == decimal.Zero ? decimal.Zero : DBUtils.SQLObjectGetDecimal(r[13]));

                    // The currency is looked up by id in the cached list. With no match, the
                    // format is built from an empty symbol.
                    var currencyID = DBUtils.SQLObjectGetId(r[20]);
                    var currency = currencies.Find(C => C.CurrencyID == currencyID);
                    var forexFormat = mExcelView.getCurrencyFormat(currency != null ? currency.Symbol : "");
                    mExcelView.setCellFormat(mRow, mCol, forexFormat);
                    forexCellFormats.Add((mRow, mCol, forexFormat));

                    mCol++;

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[14]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[15]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[16]));
                    // Cancel link id, or a blank cell when it reads as -1.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(r[17]) != -1 ? DBUtils.SQLObjectGetId(r[17]).ToString() : "");

                    // The GL account comes from the first of product, levy, payment type and
                    // expense type whose id is positive. For example, a product id of 0 and a levy
                    // id of 7 take column 26. If none is set, no GL cell is written.
                    if (DBUtils.SQLObjectGetId(r[21]) > 0)
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[25]));
                    else if (DBUtils.SQLObjectGetId(r[22]) > 0)
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[26]));
                    else if (DBUtils.SQLObjectGetId(r[23]) > 0)
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[27]));
                    else if (DBUtils.SQLObjectGetId(r[24]) > 0)
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[28]));

                    // A positive cancel link id turns the whole row red.
                    if (DBUtils.SQLObjectGetId(r[17]) > 0)
                    {
                        mExcelView.setRowFontColor(mRow, Color.Red);
                    }
                    mRow++;
                }

                // Column formats are applied only after all rows are written. Forex cells below an
                // amount column's last recorded row then get their own currency format back.
                applyAmountColumnFormats(plainNumericFormat, lastAmountColRows, forexCellFormats);

                // Totals go on the row after the last transaction, or row 2 when there is none, in
                // fixed columns 9, 10 and 11 under the Tax, Amount and Forex Amount headers.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total");
                mExcelView.setCellValue(mRow, 9, taxTotal);
                mExcelView.setCellValue(mRow, 10, amountTotal);
                mExcelView.setCellValue(mRow, 11, forexTotal);
            }
            catch (Exception E)
            {
                throw new Exception("Could not run report", E);
            }
            // Conversion runs outside the try, so its failures are not wrapped.
            return Converter.ConvertFromExcel(mExcelView, "Transaction Log", description, mStart, mEnd);
        }

        // Forex values carry their own currency's format while other amount columns use the local
        // currency format; after a column format is applied, the forex formats are re-applied to the
        // matching cells below that column's last amount row
        private void applyAmountColumnFormats(string pCurrencyFormat, Dictionary<int, int> pLastAmountColRows, List<(int row, int col, string format)> pForexCellFormats)
        {
            // For example, amount column 10 last written on row 40 is formatted as a whole, and
            // then any forex cell recorded in column 10 on row 41 or later has its own format set
            // again.
            foreach (KeyValuePair<int, int> column in pLastAmountColRows)
            {
                mExcelView.setColFormat(column.Key, pCurrencyFormat);
                foreach (var forexCellFormat in pForexCellFormats)
                {
                    if (forexCellFormat.col == column.Key && forexCellFormat.row > column.Value)
                    {
                        mExcelView.setCellFormat(forexCellFormat.row, forexCellFormat.col, forexCellFormat.format);
                    }
                }
            }
        }

    }
}
