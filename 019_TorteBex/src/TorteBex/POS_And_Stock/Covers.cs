/*
 * Builds the Covers spreadsheet report. For POS tabs created within a date range, it lists each
 * tab's table name, terminal, creation time, user, cover count and summed sales, expenses and
 * payments, with bold subtotal rows and a closing grand total. CoversReport turns the range into
 * the mStartDate/mEndDate fields, creates the worksheet, resets the mRow/mCol cursor and then
 * awaits printCovers. printCovers first calls printCoversHeader, then runs one query and writes
 * one row per tab. All three methods share that worksheet and cursor, so the header must be
 * written before any data, and the row cursor only moves forward.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorteBex;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using System.Data;
using BelraBex;

namespace TorteBex.POS_And_Stock
{
    public class Covers
    {
        /// <summary>
        /// Worksheet for the current run; CoversReport creates it and both print methods write into
        /// it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Cursor into the worksheet, 1-based; mRow is advanced past every row written, and mCol is
        /// reset to 1 at the start of each row.
        /// </summary>
        private int mRow;
        private int mCol;

        private DateTime mStartDate;
        private DateTime mEndDate;
        private decimal mTotalAmount;

        /// <summary>
        /// Covers whole days from pStartDate to pEndDate inclusive, because the time part of both
        /// arguments is dropped before querying.
        /// </summary>
        public async Task<ReportModel> CoversReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            // Moves the end to the last second of its day, so an end date at midnight becomes
            // 23:59:59 that day and tabs created later that day still pass DateCreated <=
            // @EndDate.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<string> description = new List<string>();

            string header = "Covers";

            description.Add("This report generates a list of all recorded covers of POS tables.");
            description.Add("The effective date of the sale must fall between the user specified time period. Included are the dates of the sales, ");
            description.Add("the product sold, the transaction description, amounts and the user.");

            mExcelView = new ClosedXML("Covers");
            // printCoversHeader writes the titles on row 1 and leaves mRow at 2 for the first tab.
            mRow = 1;
            mCol = 1;

            await printCovers();

            // The converter receives the caller's original dates, not the widened mEndDate.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes one row per tab, a bold subtotal row whenever the creation day changes between
        /// consecutive rows, and after the last row a grand total when more than one subtotal was
        /// written. The Subtotal variables are cleared at each subtotal row, while the Total
        /// variables accumulate over the whole result.
        /// </summary>
        private async Task printCovers()
        {
            int countDateRows = 0;
            decimal exclSubTotal = 0, inclSubTotal = 0, expenseSubTotal = 0, paymentSubTotal = 0, avePerHeadSubTotal = 0;
            int coversSubTotal = 0;

            decimal exclTotal = 0, inclTotal = 0, expenseTotal = 0, paymentTotal = 0, avePerHeadTotal = 0;
            int coversTotal = 0;

            // Must run first: it sets the column formats and moves mRow below the title row.
            printCoversHeader();
            try
            {
                // Correlated subqueries give each tab's uncancelled totals (Amount of product
                // lines, Amount - Tax1 of product lines, expense lines, payment lines), plus the
                // user's full name and the revenue centre found through the terminal's RevGroup.
                // The left join to transactions only feeds the terminal test: a tab qualifies
                // through a transaction's POSTerminalIDs, else its TerminalID, else the tab's
                // opening terminal, and that terminal must exist in SdPOSTerminals. GROUP BY
                // PosTabID folds the joined rows back to one row per tab.
                string sql = @"" +
                "SELECT P.Name,(P.Open_POSTerminalID) AS Terminal,P.DateCreated,P.Covers,(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ProductID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Amount,(SELECT SUM(Amount - Tax1) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ProductID IS NOT NULL AND Cancel_TransactionID IS NULL) AS AmountExcl,(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ExpenseTypeID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Expenses,(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.PaymentTypeID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Payments,(SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + GarletorCache.GetSharedTableName("SdUsers") + @" U WITH (NOLOCK) WHERE U.UserID=P.UserID) AS UserName,(SELECT PR.Name FROM GarletorPOSRevenueCentres PR WITH (NOLOCK) WHERE PR.POSRevenueId =  (SELECT RevGroup FROM SdPOSTerminals PTS WITH (NOLOCK) WHERE PTS.TerminalNo = P.Open_POSTerminalID)) AS RevenueCentre FROM SdPosTabs P WITH (NOLOCK) LEFT OUTER JOIN SdTransactions T WITH (NOLOCK) ON P.PosTabID = T.PosTabID WHERE (P.DateCreated >= @StartDate AND P.DateCreated <= @EndDate) AND T.Cancel_TransactionID IS NULL" +
                " AND P.IsDeleted = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                @" AND (((T.POSTerminalIDs IS NOT NULL) AND (T.POSTerminalIDs IN (SELECT TerminalNo FROM SdPOSTerminals WITH (NOLOCK)))) OR ((T.POSTerminalIDs IS NULL) AND (T.TerminalID IS NOT NULL) AND (T.TerminalID IN(SELECT TerminalNo FROM SdPOSTerminals WITH (NOLOCK)))) OR ((T.POSTerminalIDs IS NULL) AND (T.TerminalID IS NULL) AND (P.Open_POSTerminalID IN(SELECT TerminalNo FROM SdPOSTerminals WITH (NOLOCK)))))" +
                " GROUP BY P.PosTabID, P.Name, P.Open_POSTerminalID, P.UserID, P.DateCreated, P.Covers ORDER BY RevenueCentre, Terminal, UserName";

                DBParam param = new DBParam();
                List<DBParam> paramList = new List<DBParam>();

                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = mStartDate;
                paramList.Add(param);

                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = mEndDate;
                paramList.Add(param);

                // Column positions used below follow the SELECT list: 0 table name, 1 terminal, 2
                // created, 3 covers, 4 sales incl., 5 sales excl., 6 expenses, 7 payments, 8 user
                // name, 9 revenue centre, which is not written.
                System.Data.DataTable Dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, paramList));

                mTotalAmount = 0.0M;
                int currentRowIterat = 0;
                mCol = 1;
                int currentRowIteratex = 0;
                int CurrentRowIterate = 0;
                List<string> lstTerminals = new List<string>();
                // currentRowIteratex holds dr's index in Dt.Rows, so the following row can be
                // looked at to detect a change of day.
                foreach (DataRow dr in Dt.Rows)
                {
                    lstTerminals.Add(DBUtils.SQLObjectGetString(dr[0]));
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dr[0]));
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(dr[1]));
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(dr[2]).ToString());
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8]));

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(dr[3]).ToString());

                    mCol++;
                    // Covers are read as integers and added to both the day subtotal and the
                    // report total.
                    coversSubTotal += DBUtils.SQLObjectGetId(dr[3]);
                    coversTotal += DBUtils.SQLObjectGetId(dr[3]);

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(dr[4]).ToString());

                    inclSubTotal += DBUtils.SQLObjectGetDecimal(dr[4]);
                    inclTotal += DBUtils.SQLObjectGetDecimal(dr[4]);
                    // The tab's average per head is added only when both sales and covers are
                    // positive, which also avoids dividing by zero covers. The subtotal is a sum
                    // of per-tab averages: tabs with 300 over 4 covers and 80 over 2 covers give
                    // 75 + 40 = 115.
                    if (DBUtils.SQLObjectGetDecimal(dr[4]) > 0 && DBUtils.SQLObjectGetId(dr[3]) > 0)
                    {
                        avePerHeadSubTotal += DBUtils.SQLObjectGetDecimal(dr[4]) / DBUtils.SQLObjectGetId(dr[3]);
                    }
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(dr[5]).ToString());

                    exclSubTotal += DBUtils.SQLObjectGetDecimal(dr[5]);
                    exclTotal += DBUtils.SQLObjectGetDecimal(dr[5]);
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(dr[6]).ToString());

                    expenseSubTotal += DBUtils.SQLObjectGetDecimal(dr[6]);
                    expenseTotal += DBUtils.SQLObjectGetDecimal(dr[6]);
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(dr[7]).ToString());

                    paymentSubTotal += DBUtils.SQLObjectGetDecimal(dr[7]);
                    paymentTotal += DBUtils.SQLObjectGetDecimal(dr[7]);

                    mCol++;
                    // Same guard as above, so a tab with no covers or no sales shows 0.
                    if (DBUtils.SQLObjectGetDecimal(dr[4]) > 0 && DBUtils.SQLObjectGetId(dr[3]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDecimal(dr[4]) / DBUtils.SQLObjectGetId(dr[3])).ToString());
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, 0.ToString());
                    }

                    mCol = 1;

                    currentRowIterat++;

                    // Total rows start at column 4, so "Totals :" sits under User and each figure
                    // lines up under its header from Number of Covers onwards.
                    int col = 4;

                    if (Dt.Rows.Count > (currentRowIteratex + 1))
                    {
                        // Days are compared as dd/MM/yyyy text, so time of day is ignored; a
                        // subtotal is written only when the next row's day differs from this one.
                        if (DBUtils.SQLObjectGetDateTime(Dt.Rows[currentRowIteratex + 1][2].ToString()).ToString("dd/MM/yyyy") != DBUtils.SQLObjectGetDateTime(dr[2]).ToString("dd/MM/yyyy"))
                        {
                            // The subtotal goes on the row after the data row; the second
                            // increment here plus the loop's own increment leaves one blank row
                            // before the next data row.
                            mRow++;
                            mExcelView.setCellValue(mRow, col++, "Totals :");

                            mExcelView.setCellValue(mRow, col++, coversSubTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, inclSubTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, exclSubTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, expenseSubTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, paymentSubTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, avePerHeadSubTotal.ToString());
                            mExcelView.setRowFontBold(mRow);

                            mRow++;
                            inclSubTotal = 0;
                            exclSubTotal = 0;
                            expenseSubTotal = 0;
                            paymentSubTotal = 0;
                            coversSubTotal = 0;
                            countDateRows = 0;

                            // The day's per-head figure is folded into the grand figure before it
                            // is cleared.
                            avePerHeadTotal += avePerHeadSubTotal;
                            avePerHeadSubTotal = 0;

                            // Counts the subtotal rows written, which decides below whether a
                            // grand total is printed.
                            CurrentRowIterate++;
                        }
                    }
                    else
                    {
                        
                        // Last row: with no next row to compare, the current day's subtotal is
                        // closed here.
                        mRow++;
                        mExcelView.setCellValue(mRow, col++, "Totals :");
                        mExcelView.setCellValue(mRow, col++, coversSubTotal.ToString());
                        mExcelView.setCellValue(mRow, col++, inclSubTotal.ToString());
                        mExcelView.setCellValue(mRow, col++, exclSubTotal.ToString());
                        mExcelView.setCellValue(mRow, col++, expenseSubTotal.ToString());
                        mExcelView.setCellValue(mRow, col++, paymentSubTotal.ToString());
                        mExcelView.setCellValue(mRow, col++, avePerHeadSubTotal.ToString());
                        mExcelView.setRowFontBold(mRow);

                        mRow++;
                        inclSubTotal = 0;
                        exclSubTotal = 0;
                        expenseSubTotal = 0;
                        paymentSubTotal = 0;
                        coversSubTotal = 0;

                        avePerHeadTotal += avePerHeadSubTotal;
                        avePerHeadSubTotal = 0;

                        CurrentRowIterate++;
                        countDateRows = 0;

                        // A grand total appears only when at least two subtotal rows exist; with
                        // one day it would equal the subtotal. For example, tabs on two days leave
                        // CurrentRowIterate at 2, and the grand total lands three rows below the
                        // final subtotal, with two blank rows between.
                        if (CurrentRowIterate > 1)
                        {
                            col = 4;
                            mRow++;
                            mRow++;
                            mExcelView.setCellValue(mRow, col++, "Totals :");
                            mExcelView.setCellValue(mRow, col++, coversTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, inclTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, exclTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, expenseTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, paymentTotal.ToString());
                            mExcelView.setCellValue(mRow, col++, avePerHeadTotal.ToString());
                            mExcelView.setRowFontBold(mRow);
                        }
                    }

                    countDateRows++;

                    mRow++;
                    currentRowIteratex++;
                }
            }
            #region Error_Handler
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as
                // InnerException.
                throw new Exception(ex.Message, ex);
            }
            #endregion
        }

        /// <summary>
        /// Writes the bold title row at mRow and sets width, number format and alignment for the
        /// ten columns. It leaves mRow on the next row with mCol back at 1.
        /// </summary>
        private void printCoversHeader()
        {
            for (int Counter = 1; Counter <= 6; Counter++)
            {
                mExcelView.setColFontSize(Counter, 8);
            }

            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 15);
            // "@" is the text cell format, so names are kept as entered rather than read as
            // numbers or dates.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Table Name");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Terminal");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Number of Covers");

            mExcelView.setColWidth(mCol, 18);
            // The money columns take the worksheet's currency format, while printCovers writes
            // their values as decimal ToString text.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total Sales (Incl.)");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total Sales (Excl.)");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total Expenses");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total Payments");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Av. Income / Head");

            mRow++;
            mCol = 1;

        }
    }
}
