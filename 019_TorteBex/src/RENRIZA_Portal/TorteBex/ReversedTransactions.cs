/*
 * Builds a spreadsheet of reversed transactions for a date range and returns it as a report model.
 * GetReversedTransactionsReport writes four sections in fixed order: products, levies, payments
 * and expenses. Each section gets a bold title, a column header row, then one row per matching
 * transaction with a bold total row. The public method and both helpers share mExcelView, mRow and
 * mCol, so each write lands below the last row written and the calls must run in sequence.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;

namespace TorteBex.Transactions
{
    public class ReversedTransactions
    {
        /// <summary>
        /// Sheet under construction; created anew at the start of each report and written to by
        /// every helper.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based row cursor shared by all writers; each writer leaves it on the next empty row.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Column cursor within the current row; reset to 1 before each data row and header row.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Running sum of the Amount column for the section currently being written.
        /// </summary>
        private decimal mTotalAmount = 0;

        /// <summary>
        /// Produces the report for pStartDate through pEndDate. Each section compares mRow before
        /// and after loading its data to detect an empty result.
        /// </summary>
        public async System.Threading.Tasks.Task<Infrastructure.Common.Models.ReportModel> GetReversedTransactionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView = new ClosedXML("Reversed Transactions");

            var description = new List<string>
            {
                "This report generates a list of all reversed transactions, displayed with the user who was responsible for reversing the transaction, as well as the amount that was reversed and the reasons for reversing the transaction.",
                "Transactions are divided into the different categories: Products, Levies, Payments and Expenses for easier navigation."
            };

            // The start is cut to midnight and the end passed through ToEndOfDay; both bounds are
            // compared inclusively against DateChanged in the query.
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.ToEndOfDay();

            var whereString = "";
            var selectString = "";
            var currentRow = mRow;

            // The extra selected column becomes index 5 of each result row, read by the loader as
            // the type ID. The filter ends with ORDER BY because it is appended at the very end of
            // the query text.
            selectString = ",SdTransactions.ProductID";
            whereString = " AND SdTransactions.ProductID IS NOT NULL ORDER BY ProductID ";

            // Products Header
            mExcelView.setRowFontBold(mRow);
            // Merges columns 1 to 3 of the title row so the section label is centred across them.
            mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, 1, "Products :");

            printReversedTransactionsHeader();

            // Snapshot taken after the header row. If the loader writes no rows, mRow is unchanged
            // and a placeholder line is written instead.
            currentRow = mRow;

            await getDateChangedReversedTransDetails(pStartDate, pEndDate, selectString, whereString, TypeSelectionConsts.Product);

            if (currentRow == mRow)
            {
                mExcelView.setCellValue(mRow++, 1, "No reversed transactions found.");
            }

            // Leaves one blank row between sections.
            mRow++;

            selectString = ",SdTransactions.LevyID";
            whereString = " AND SdTransactions.LevyID IS NOT NULL ORDER BY LevyID ";

            // Levies Header
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, 1, "Levies :");

            printReversedTransactionsHeader();

            currentRow = mRow;

            await getDateChangedReversedTransDetails(pStartDate, pEndDate, selectString, whereString, TypeSelectionConsts.Levy);

            if (currentRow == mRow)
            {
                mExcelView.setCellValue(mRow++, 1, "No reversed transactions found.");
            }

            mRow++;

            selectString = ",SdTransactions.PaymentTypeID";
            whereString = " AND SdTransactions.PaymentTypeID IS NOT NULL ORDER BY PaymentTypeID ";

            // Payments Header
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, 1, "Payments :");

            printReversedTransactionsHeader();

            currentRow = mRow;

            await getDateChangedReversedTransDetails(pStartDate, pEndDate, selectString, whereString, TypeSelectionConsts.Payment);

            if (currentRow == mRow)
            {
                mExcelView.setCellValue(mRow++, 1, "No reversed transactions found.");
            }

            mRow++;

            selectString = ",SdTransactions.ExpenseTypeID";
            whereString = " AND SdTransactions.ExpenseTypeID IS NOT NULL ORDER BY ExpenseTypeID ";

            // Expenses Header
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, 1, "Expenses :");

            printReversedTransactionsHeader();

            currentRow = mRow;

            await getDateChangedReversedTransDetails(pStartDate, pEndDate, selectString, whereString, TypeSelectionConsts.Expense);

            if (currentRow == mRow)
            {
                mExcelView.setCellValue(mRow++, 1, "No reversed transactions found.");
            }

            // The normalised dates are passed on, so the end bound given here is the end-of-day
            // value.
            return Converter.ConvertFromExcel(mExcelView, "Reversed Transactions", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Runs one query for a section and writes its rows starting at mRow. A bold total row
        /// follows when at least one row came back, and mRow is left on the next empty row. No rows
        /// means nothing is written and mRow is not moved.
        /// </summary>
        private async System.Threading.Tasks.Task getDateChangedReversedTransDetails(DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, TypeSelectionConsts pTypeSelection)
        {
            int counter = 0;

            try
            {
                // A row counts as reversed when Cancel_TransactionID is set, and only the active
                // venue's rows are selected. The SELECT order fixes the indexes read below: 0 to 4
                // are reservation, account and the three dates. pSelectStr puts the type ID at 5,
                // which pushes Comments, Amount, Change_UserID and ChangeReason to 6 to 9.
                string lQuery = "SELECT  SdTransactions.ReservationID,SdTransactions.AccountID,SdTransactions.DateEffective,SdTransactions.DateCreated,SdTransactions.DateChanged"
                                    + pSelectStr
                                    + ",SdTransactions.Comments,SdTransactions.Amount,SdTransactions.Change_UserID,SdTransactions.ChangeReason FROM SdTransactions WITH (NOLOCK) WHERE     SdTransactions.DateChanged >= @StartDate AND SdTransactions.DateChanged <= @EndDate AND SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.VenueID="
                                    + SdlCache.ActiveVenue.VenueID + " " + pWhereStr + "";

                // Both date bounds go in as DateTime parameters rather than as query text.
                var lDBParamDateFrom = new List<DBParam>();
                var DateFrom = new DBParam
                {
                    Name = "@StartDate",
                    DBType = DbType.DateTime,
                    Value = pStartDate
                };
                lDBParamDateFrom.Add(DateFrom);
                var DateTo = new DBParam
                {
                    Name = "@EndDate",
                    DBType = DbType.DateTime,
                    Value = pEndDate
                };
                lDBParamDateFrom.Add(DateTo);

                var lDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lQuery, lDBParamDateFrom));

                // Per-section reset, so each total row sums only its own section.
                mTotalAmount = 0;
                counter = 0;
                mCol = 1;

                decimal transactAmount = 0;

                foreach (DataRow lRow in lDataTable.Rows)
                {
                    // When the ID is zero or less, the Folio cell stays blank but the column still
                    // advances, keeping later values under their headers.
                    if (lRow[0].SQLObjectGetId() > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol, lRow[0].SQLObjectGetId());
                        mCol = mCol + 1;
                    }
                    else
                    {
                        mCol = mCol + 1;
                    }

                    if (lRow[1].SQLObjectGetId() > 0)
                    {
                        // The account name is fetched by an awaited lookup for every row that has
                        // an account ID.
                        mExcelView.setCellValue(mRow, mCol, await GarletorAccount.GetName(lRow[1].SQLObjectGetId(), null, null));
                        mCol = mCol + 1;
                    }
                    else
                    {
                        mCol = mCol + 1;
                    }

                    // Effective, created and reversed dates are written as text produced by
                    // DateTime.ToString in the current culture.
                    mExcelView.setCellValue(mRow, mCol, lRow[2].SQLObjectGetDateTime().ToString());
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, lRow[3].SQLObjectGetDateTime().ToString());
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, lRow[4].SQLObjectGetDateTime().ToString());
                    mCol++;

                    // Column 6 gets the name or description of the cached product, levy, payment
                    // type or expense type matching the ID at index 5. Only the branch for the
                    // current section's type runs.
                    if (pTypeSelection == TypeSelectionConsts.Product)
                    {
                        mExcelView.setCellValue(mRow, mCol, (SdlCache.Products.Find(P => P.ProductID == lRow[5].SQLObjectGetId())).Name);
                        mCol++;
                    }
                    if (pTypeSelection == TypeSelectionConsts.Levy)
                    {
                        mExcelView.setCellValue(mRow, mCol, (SdlCache.Levies.Find(L => L.mLevyID == lRow[5].SQLObjectGetId()).mName));
                        mCol++;
                    }
                    else if (pTypeSelection == TypeSelectionConsts.Payment)
                    {
                        mExcelView.setCellValue(mRow, mCol, (SdlCache.PaymentTypes.Find(PT => PT.PaymentTypeID == lRow[5].SQLObjectGetId())).Description);
                        mCol++;
                    }
                    else if (pTypeSelection == TypeSelectionConsts.Expense)
                    {
                        mExcelView.setCellValue(mRow, mCol, (SdlCache.ExpenseTypes.Find(E => E.ExpenseTypeID == lRow[5].SQLObjectGetId())).Description);
                        mCol++;
                    }
                    mExcelView.setCellValue(mRow, mCol, lRow[6].SQLObjectGetString().Trim());
                    mCol++;
                    // The same amount is written to the sheet and added to the section total.
                    transactAmount = lRow[7].SQLObjectGetDecimal();
                    mExcelView.setCellValue(mRow, mCol, lRow[7].SQLObjectGetDecimal());
                    mCol++;
                    mTotalAmount = mTotalAmount + transactAmount;
                    // Change_UserID is turned into a display name for the User column.
                    mExcelView.setCellValue(mRow, mCol, SdlUser.UserDisplayName(lRow[8].SQLObjectGetId()));
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, lRow[9].SQLObjectGetString().Trim());
                    mCol++;

                    // Moves to the next row and back to column 1; counter records how many data
                    // rows were written.
                    mRow++;
                    mCol = 1;
                    counter++;
                }

                // The total row places "Total" in column 7 under Transaction Desc and the sum in
                // column 8 under Amount. For example, rows of 50.00 and -20.00 give 30.00.
                if (counter > 0)
                {
                    mCol = 7;

                    mExcelView.setCellValue(mRow, mCol, "Total");
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, mTotalAmount);
                    mCol++;

                    mExcelView.setRowFontBold(mRow);
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message, keeping the original exception as the inner
                // exception.
                throw new Exception("" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes a bold report-name row and a bold "Generated on" row in dd/MM/yyyy HH:mm:ss
        /// format, then skips a row, so mRow advances by three.
        /// </summary>
        private void printReportName(string pReportString)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pReportString);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, "Generated on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy" + "  " + "HH:mm:ss"));
            mRow++;
        }

        /// <summary>
        /// Called once per section, so it uses one row each time and reapplies the same settings to
        /// all ten columns. Width, number format and alignment are set per column before each
        /// header text is written, and mCol ends past column 10.
        /// </summary>
        private void printReversedTransactionsHeader()
        {
            // Sets font size 8 on columns 1 to 10, the same ten columns the headers below fill.
            for (int i = 1; i <= 10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }

            mCol = 1;
            mExcelView.setPageOrientation(true);
            // Registers this row as a column header row before it is filled.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 13);
            // Format "0" shows the folio as a plain integer.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Reversed");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Name");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            mExcelView.setColWidth(mCol, 16);
            // Amount uses the sheet's own currency format and is right-aligned, unlike the
            // left-aligned text columns.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 50);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Reason");

            // Moves past the header so the data rows start directly below it.
            mRow++;
        }
    }
}
