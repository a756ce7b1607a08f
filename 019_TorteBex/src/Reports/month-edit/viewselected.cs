/*
 * Builds a month-end posting report as a spreadsheet and returns it as a report model.
 * ViewSelectedReport reads the month-end date, creates an export object and a reversal filter, and
 * writes the column headings. It then calls section builders for charges, levies, returns,
 * expenses, receipts, supplier payments and reversals, as a filter value selects. Each builder
 * assembles its own SQL, writes a heading, one row per result, and a section total, and adds that
 * total to a running month-end total. The builders depend on shared instance fields for the sheet,
 * cursors, flags and filters, so they only work after ViewSelectedReport sets them, one run at a
 * time.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using DatabaseHandlers;
using BelraBex;

namespace TorteBex.Month_End
{
    /// <summary>
    /// Keeps the state of one report run in instance fields. ViewSelectedReport resets the cursors
    /// and the running total before it writes, so an instance can be reused for a later run. Two
    /// runs on one instance at the same time would share a single sheet and a single set of
    /// cursors.
    /// </summary>
    public class ViewSelected
    {
        /// <summary>
        /// Payment type ID that the payment sections compare against to split supplier payments
        /// from receipts. A row with this type counts as a supplier payment only when it has no
        /// invoice link in SxInvoiceTransaction; otherwise it is listed with the receipts.
        /// </summary>
        private const int PAYMENTTYPESUPPLIER = 20;

        /// <summary>
        /// Posting month within the financial year. It goes in the first column of every summarised
        /// row and is derived from the month-end date and the venue's year-end month before any
        /// section runs.
        /// </summary>
        private int mPeriod = 1;
        /// <summary>
        /// Running month-end total. Each section adds its own total once its last row is written.
        /// The sum is written at the foot of the sheet and passed on when closing balances are
        /// saved.
        /// </summary>
        private decimal mTotal = 0;
        /// <summary>
        /// Optional description that goes on its own row above the column headings, and only when
        /// it is not empty.
        /// </summary>
        private string mDescription = "";
        /// <summary>
        /// Export object built for each run. It supplies the base WHERE clause for each section and
        /// the ReconID that marks a transaction as reversed in this month-end.
        /// </summary>
        private SdlPastelExport mExport;
        private DateTime mMonthEndDate;
        /// <summary>
        /// Reversal clause for this month-end. It starts with the keyword WHERE, and when the
        /// month-end has no reversed transactions it ends in AND 1=0, so in that case it matches no
        /// row.
        /// </summary>
        private string mReversalsSQLWhere = "";
        /// <summary>
        /// Sheet wrapper that every section writes into. A new one is created at the start of each
        /// run, so rows from an earlier run are not carried over.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor, counted from 1. Each row writer sets it back to 1 and advances it once
        /// for every cell it writes or skips, so the order of the set calls must follow the order
        /// of the headings.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Row cursor, counted from 1. Each heading, data row, total row and blank spacer advances
        /// it by one, and every writer starts on the row after the current value.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// True for the summarised layout. Either this flag or mGroupAccounts selects the grouped
        /// SQL, the shorter column set and the summarised positions of the total cells.
        /// </summary>
        private bool mSummarised = false;
        /// <summary>
        /// True when summarised rows are also split by account. It adds an Account column, which
        /// moves Quantity and every later column one place to the right, and it moves the label and
        /// value of each total by one column.
        /// </summary>
        private bool mGroupAccounts = false;

        /// <summary>
        /// Runs the whole report. pSummarise and pGroupAccounts choose the layout. pMonthEndFilter
        /// chooses the sections: 0 all, 1 charges, 2 levies, 3 expenses, 4 receipts and supplier
        /// payments, 5 reversals, and any other value none. pSaveClosingBalance forces every
        /// section and then stores balances from the grand total. The sheet is returned converted
        /// to a report model.
        /// </summary>
        public async Task<ReportModel> ViewSelectedReport(int pMonthEndID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter, bool pSaveClosingBalance = false)
        {
            // Description lines for the report converter. Only the summarised layout adds any, so
            // the detailed layout passes an empty list.
            List<string> description = new List<string>();
            // This runs before the try block, so a failure here reaches the caller with
            // getMonthEndDate's own message rather than the report-level one. When no month-end
            // row matches, the current date is used instead.
            mMonthEndDate = await getMonthEndDate(pMonthEndID);
            mSummarised = pSummarise;
            mGroupAccounts = pGroupAccounts;
            // Title of the form "Month-end <id> - <month name> <year>". The same text is built
            // again to name the sheet when mExcelView is created.
            String header = "Month-end " + pMonthEndID.ToString() + " - " + mMonthEndDate.ToString("MMMM yyyy");
            // The cursors and the running total are reset first, so a reused instance starts on a
            // fresh sheet with a zero total. Any exception from the steps below is rethrown with
            // the report-level message.
            try
            {
                //Setup headings and columns
                mRow = 1;
                mCol = 1;
                mTotal = 0;
                // This must be created before getReversalsSQLWhere runs, because that method reads
                // its base clause from this object. The section builders also read ReconID and
                // their WHERE clauses from it.
                mExport = new SdlPastelExport(pMonthEndID, mMonthEndDate, false);
                // Takes the export's reversal clause, or a variant that matches nothing when no
                // transaction of this month-end is marked reversed. Every section that includes
                // reversals reads this field.
                mReversalsSQLWhere = await getReversalsSQLWhere(pMonthEndID);
                // A new sheet is created for each run, and it is named with the same text as the
                // title.
                mExcelView = new ClosedXML("Month-end " + pMonthEndID.ToString() + " - " + mMonthEndDate.ToString("MMMM yyyy"));

                //Get the period from the date
                if(mMonthEndDate.Month <= SdlCache.ActiveVenue.YearEnd)
                {
                    // Maps the calendar month onto a financial year that ends in month YearEnd.
                    // With YearEnd 2, a February month-end gives 2 + 12 - 2 = 12 and a January one
                    // gives 11. With YearEnd 12, December gives 12 + 12 - 12 = 12.
                    mPeriod = mMonthEndDate.Month + 12 - SdlCache.ActiveVenue.YearEnd;
                }
                else
                {
                    // Months after the year-end month count from 1. With YearEnd 2, a March
                    // month-end gives 3 - 2 = 1 and an August one gives 6.
                    mPeriod = mMonthEndDate.Month - SdlCache.ActiveVenue.YearEnd;
                }

                // Summarised headings. Both flags lead here, and pGroupAccounts only adds the
                // Account column and changes the description text.
                if (mSummarised || mGroupAccounts)
                {
                    // Row 2 is made bold and small, but this branch writes no cell on it. The
                    // headings land on row 3, or on row 4 when mDescription is set.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setRowFontSize(mRow, 8);
                    if (pGroupAccounts)
                    {
                        description.Add("Accounting system posting report - Summarised by GL code – Account Summary");
                    }
                    else
                    {
                        description.Add("Accounting system posting report - Summarised by GL code – Full Summary");
                    }
                    description.Add("Using Month-end " + pMonthEndID.ToString() + " - " + mMonthEndDate.ToString("MMMM yyyy"));
                    if (!String.IsNullOrEmpty(mDescription))
                    {
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, mDescription);
                    }
                    // Columns without accounts are 1 Posting Month, 2 GL Code, 3 GL Description, 4
                    // Quantity, 5 Amount (Excl.), 6 Tax, 7 Amount (Incl.) and 8 Tax %. With
                    // accounts, Account takes column 4 and the rest shift right by one. Every
                    // total row relies on these positions.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Posting Month");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "GL Code");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "GL Description");
                    if (pGroupAccounts)
                    {
                        mExcelView.setColWidth(mCol, 20);
                        mExcelView.setCellValue(mRow, mCol++, "Account");
                    }
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Quantity");
                    mExcelView.setColWidth(mCol, 20);
                    // Formats are set on whole columns, so every summarised amount written later
                    // in Amount (Excl.), Tax and Amount (Incl.) takes the currency format.
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Tax");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Amount (Incl.)");
                    // Tax % gets a one-decimal format but no width call, so it keeps the sheet's
                    // default width.
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Tax %");
                    // Sets the column cursor back to 1 after the headings, and each section row
                    // resets it again before writing.
                    mCol = 1;
                }
                else
                {
                    // Detailed headings. No description lines go to the converter in this layout,
                    // and the headings start on row 2 when mDescription is empty.
                    if (!String.IsNullOrEmpty(mDescription))
                    {
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, mDescription);
                    }
                    // The detailed layout has 27 columns: 1 Folio, 2 Invoice #, 3 Created, 4
                    // Effective Date, 5 Bank Date, 6 GL Code, 7 Product Code, 8 Description, 9
                    // Guest, 10 Group, 11 Account, 12 Tax, 13 Amount, 14 Created By, 15
                    // Edit/Cancel By, 16 Edit/Cancel Reason and 17 Cancel LinkID. Five pairs of
                    // Tax % and Tax Amount fill columns 18 to 27.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 8);
                    mExcelView.setCellValue(mRow, mCol++, "Folio");
                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setCellValue(mRow, mCol++, "Invoice #");
                    mExcelView.setColWidth(mCol, 20);
                    // Created, Effective Date and Bank Date get a day/month/year format. The row
                    // writers pass these values already converted to text.
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mRow, mCol++, "Created");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mRow, mCol++, "Effective Date");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mRow, mCol++, "Bank Date");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setCellValue(mRow, mCol++, "GL Code");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setCellValue(mRow, mCol++, "Product Code");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setCellValue(mRow, mCol++, "Description");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "Guest");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "Group");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "Account");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Amount");
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Created By");
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel By");
                    mExcelView.setColWidth(mCol, 18);
                    mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel Reason");
                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setCellValue(mRow, mCol++, "Cancel LinkID");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 1");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 1");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 2");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 2");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 3");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 3");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 4");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 4");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 5");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 5");
                    mCol = 1;
                }

                //Get the charges
                bool pInclReversalsInSection = true;

                // Every call below gets true, so each section also pulls in the rows reversed in
                // this month-end and shows them negated in red within the section. Filter 0 runs
                // every section, and pSaveClosingBalance forces this branch whatever the filter
                // is, so stored balances come from the full total. Each mRow++ leaves a blank
                // spacer row before the next section heading.
                if (pMonthEndFilter == 0|| pSaveClosingBalance)
                {
                    mRow++;
                    await getCharges(pInclReversalsInSection);
                    mRow++;
                    await getLevies(pInclReversalsInSection);
                    mRow++;
                    await getReturns(pInclReversalsInSection);
                    mRow++;
                    await getExpenses(pInclReversalsInSection);
                    mRow++;
                    // Receipts are written first (false) and supplier payments second (true). The
                    // two calls split payment rows by PAYMENTTYPESUPPLIER and by invoice link.
                    await getPayments(false, pInclReversalsInSection);
                    mRow++;
                    await getPayments(true, pInclReversalsInSection);
                    mRow++;
                    if (!pInclReversalsInSection) { await getReversals(); }
                }
                else if (pMonthEndFilter == 1)
                {
                    // Filter 1 shows charges only. Returns have no filter value of their own and
                    // appear only under filter 0 or when closing balances are saved.
                    mRow++;
                    await getCharges(pInclReversalsInSection);
                }
                else if (pMonthEndFilter == 2)
                {
                    // Filter 2 shows levies only, together with the reversed levy rows of this
                    // month-end.
                    mRow++;
                    await getLevies(pInclReversalsInSection);
                }
                else if (pMonthEndFilter == 3)
                {
                    // Filter 3 shows expenses only, together with the reversed expense rows of
                    // this month-end.
                    mRow++;
                    await getExpenses(pInclReversalsInSection);
                }
                else if (pMonthEndFilter == 4)
                {
                    // Filter 4 shows both payment sections, receipts before supplier payments,
                    // each with its own total.
                    mRow++;
                    await getPayments(false, pInclReversalsInSection);
                    mRow++;
                    await getPayments(true, pInclReversalsInSection);
                }
                else if (pMonthEndFilter == 5)
                {
                    // Filter 5 shows the separate reversals section, which lists every transaction
                    // the reversal clause matches with its amounts negated.
                    mRow++;
                    await getReversals();
                }

                //Total
                if (SdlCache.ActiveVenue.VenueID != 16981 && SdlCache.ActiveVenue.VenueID != 16218 && SdlCache.ActiveVenue.VenueID != 16082 && SdlCache.ActiveVenue.VenueID != 17829)
                {
                    // This runs for every venue except the four IDs in the condition above. Two
                    // blank rows separate the last section from the bold grand total. For the
                    // excluded venues mTotal is still built in full and still used for closing
                    // balances.
                    mRow++;
                    mRow++;
                    mRow++;
                    mExcelView.setRowFontBold(mRow);

                    // The grand total uses the same cells as the section totals. In the summarised
                    // layouts the label goes under Tax and the value under Amount (Incl.), in
                    // columns 7 and 8 with accounts or 6 and 7 without. In the detailed layout the
                    // label goes under Account (11) and the value under Amount (13).
                    if (mSummarised || mGroupAccounts)
                    {
                        if (pGroupAccounts)
                        {
                            mExcelView.setCellValue(mRow, 7, "Month-end Total");
                            mExcelView.setCellValue(mRow, 8, mTotal);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, 6, "Month-end Total");
                            mExcelView.setCellValue(mRow, 7, mTotal);
                        }
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 11, "Month-end Total");
                        mExcelView.setCellValue(mRow, 13, mTotal);
                    }
                }

                mExcelView.setPageOrientation(true);

                // Runs only after every selected section has added to mTotal. Because
                // pSaveClosingBalance also forced all sections, the balances are generated from
                // the complete month-end total.
                if (pSaveClosingBalance)
                { 
                    await MonthEndAnalysisClass.GenerateBalances(pMonthEndID, mTotal);
                }

                // The converter receives the sheet, the title, an empty list, the description
                // lines, and the month-end date as both range ends, and it builds the returned
                // report model from them.
                ReportConverter.FromExcelReport excelReport = new ReportConverter.FromExcelReport(mExcelView, header, new List<String>(), description, mMonthEndDate, mMonthEndDate);
                return excelReport.GetReportViewer();
            }
            catch (Exception e)
            {
                // Section failures arrive already wrapped as "Could not get transactions". This
                // wraps them again, so the caller sees one report-level message and the original
                // cause stays in the inner exceptions.
                throw new Exception("Could not run posting report", e);
            }
        }

        //Get sales (charges)
        private async Task getCharges(bool pInclReversals = false)
        {
            // Writes the Sales (Charges) section. It lists the rows of the export's charge clause
            // that are not returns and, when pInclReversals is true, the product rows the reversal
            // clause matches. The section total is added to mTotal. Depends on mExport,
            // mReversalsSQLWhere, mRow and the layout flags that ViewSelectedReport sets.
            decimal total = 0;

            try
            {
                string strSQL;
                int offset = 0;

                if (mSummarised || mGroupAccounts)
                {
                    // Result columns: 0 GL code, 1 count, 2 sum of Tax1, 3 sum of Amount, 4
                    // Tax1Perc, then the account name at 5 when grouping, then the GL description
                    // and IsReversal. COUNT gives the number of rows in the group whose Quantity
                    // is not NULL, not the sum of quantities.
                    strSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1)),SUM(SdTransactions.Amount)";
                    strSQL += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        // Account name from the shared accounts table, looked up by AccountID, or
                        // NULL when the row has no account; the writer shows NULL as Guest.
                        // AccountID is added to GROUP BY below, so this correlated subquery is
                        // valid in a grouped query.
                        strSQL = strSQL + ",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    // IsReversal is 1 when Reversed_MonthEndID equals the export's ReconID, and 0
                    // otherwise. Reversed_MonthEndID is also in GROUP BY, so reversed and ordinary
                    // rows of the same GL code come back as separate result rows.
                    strSQL = strSQL + ",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    // A transaction matches a GL code row with the same ProductID and the same
                    // POSRevenueID when both have one. When both POSRevenueIDs are NULL, it
                    // matches a row with the same ProductID. For example, a sale with POSRevenueID
                    // 3 uses the product's GL row for revenue 3, not its generic row.
                    strSQL += " FROM SdTransactions WITH (NOLOCK) FULL OUTER JOIN SdlGLCodes WITH (NOLOCK) ON ((SdTransactions.ProductID=SdlGLCodes.ProductID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR  (SdlGLCodes.ProductID=SdTransactions.ProductID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL))";

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        // Replace removes every occurrence of WHERE, not just the first, so the
                        // export clause may hold only its leading keyword. A ReturnedDate that is
                        // NULL or not later than the cast constant marks a row as not returned.
                        // getReturns uses the opposite test, so each charge row falls into exactly
                        // one of the two sections.
                        string whereClause1 = "(" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)) )";
                        // Adds the product rows the reversal clause matches, under the same
                        // not-returned test. When the month-end has no reversed rows the clause
                        // ends in AND 1=0, and this whole branch is false.
                        string whereClause2 = "(SdTransactions.ProductID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)))";
                        strSQL = strSQL + " WHERE (" + whereClause1 + " OR " + whereClause2 + ")";
                    }
                    else
                    {
                        // Without reversals the export clause is used as it is, so it must start
                        // with WHERE for the appended AND to follow correctly.
                        strSQL = strSQL + mExport.GetChargesSQLWhere() + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME))";
                    }

                    // Produces one output row per GL code, description, Tax1Perc, reversal state
                    // and, when grouping, account. For example, two 15% sales on the same GL code,
                    // one of them reversed this month-end, give two rows, and the reversed one is
                    // negated and shown in red.
                    strSQL += " GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";
                    strSQL += ",Tax1Perc";
                    strSQL += ", SdTransactions.Reversed_MonthEndID";
                    if (mGroupAccounts)
                    {
                        strSQL += ",SdTransactions.AccountID";
                    }
                    // Sorting by GL code keeps each code's rows together. Reversed and ordinary
                    // rows of the same code are adjacent, but their order relative to each other
                    // is not specified.
                    strSQL += " ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";

                }
                else
                {
                    // Result columns: 0 invoice ID, 1 DateCreated, 2 DateEffective, 3 product
                    // name, 4 Comments, 5 ReservationID, 6 guest, 7 group, 8 account, 9 Tax1, 10
                    // Amount, 11 creator, 12 editor, 13 ChangeReason, 14 Cancel_TransactionID, 15
                    // GL code, 16 Tax1Perc, 17 Tax1, 18 IsReversal. The invoice is the first
                    // linked invoice whose link is not cancelled. The loop reads by these
                    // positions.
                    strSQL = "SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID";
                    strSQL = strSQL + ", SdTransactions.DateCreated, SdTransactions.DateEffective ";
                    strSQL = strSQL + ", (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product ";
                    strSQL = strSQL + ", SdTransactions.Comments, SdTransactions.ReservationID ";
                    // ISNULL keeps a guest with only one name part visible, instead of letting the
                    // missing part turn the whole name to NULL.
                    strSQL = strSQL + ", (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest ";
                    strSQL = strSQL + ", (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp ";
                    strSQL = strSQL + ", (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account ";
                    strSQL = strSQL + ", (SdTransactions.Tax1), ";
                    strSQL = strSQL + " SdTransactions.Amount, ";
                    strSQL = strSQL + "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName";
                    strSQL = strSQL + ", (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser ";
                    strSQL = strSQL + ", SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID ";
                    // TOP 1 keeps the subquery to one value when a product has several GL rows,
                    // for example one per POS revenue ID. Which of those rows it returns is not
                    // fixed by any ordering.
                    strSQL = strSQL + ", (SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.ProductID = SdTransactions.ProductID) AS GLAccount";
                    strSQL = strSQL + ",SdTransactions.Tax1Perc,SdTransactions.Tax1";
                    strSQL = strSQL + ",(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    strSQL = strSQL + " FROM SdTransactions WITH (NOLOCK)";

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        string whereClause1 = "(" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)) )";
                        string whereClause2 = "(SdTransactions.ProductID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)) )";
                        strSQL = strSQL + " WHERE (" + whereClause1 + " OR " + whereClause2 + ")";
                    }
                    else
                    {
                        strSQL = strSQL + mExport.GetChargesSQLWhere() + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME))";
                    }

                    // Sorting by ProductID keeps the rows of one product together in the detailed
                    // list.
                    strSQL = strSQL + " ORDER BY SdTransactions.ProductID";

                }
                // The query runs without parameters. The table is read by column position below,
                // so the SELECT order and the index reads must change together.
                DataSet objData1 = await HelperClass.GetDataSet1(strSQL);
                DataTable objData = HelperClass.GetDataSetTable(objData1);

                // The section heading goes in column 1 on its own bold row, even when the query
                // returns no rows, and the total row then shows 0.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Sales (Charges)");

                // Index of the GL description column, with IsReversal right after it at offset +
                // 1. Without accounts the description is at 5 and IsReversal at 6; with accounts
                // the account name takes 5, so they move to 6 and 7.
                offset = mGroupAccounts ? 6: 5; //Offset if including group name

                foreach (DataRow dr in objData.Rows)
                {
                    mRow++;
                    mCol = 1;

                    // Summarised row. The amounts come from the grouped sums, and the cells follow
                    // the summarised heading order.
                    if (mSummarised || mGroupAccounts)
                    {
                        // Amount (Excl.) is the Amount sum minus the Tax1 sum. For example, 115
                        // and 15 give 100.
                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[2]);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[3]);
                        decimal exclAmt = amount - taxAmt;
                        //columns will be zero if they did not exist in the SQL query returned

                        if (DBUtils.SQLGetObjectBoolean(dr[offset + 1]))
                        {
                            // A reversed group is shown negated and in red. Its 115 incl., 15 tax
                            // and 100 excl. become -115, -15 and -100, and the group reduces the
                            // section total.
                            mExcelView.setRowFontColor(mRow, Color.Red);
                            taxAmt *= -1;
                            amount *= -1;
                            exclAmt *= -1;
                        }


                        // Writes the posting month, then the GL code and description, where an
                        // empty value shows as Unspecified. When grouping, the Account column
                        // shows Guest for rows with no account.
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[offset]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[offset]).Trim());
                        if (mGroupAccounts) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[5]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dr[5]).Trim());
                        // The Quantity column receives the COUNT, which SQL returns as 0 for an
                        // empty group rather than NULL.
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(dr[1]));
                        mExcelView.setCellValue(mRow, mCol++, exclAmt);
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        // The section total sums the signed Amount (Incl.), so reversed groups
                        // subtract from it.
                        total = total + amount;

                        // Charges select only Tax1Perc, so Tax % shows that rate as it is.
                        double taxPerc = DBUtils.SQLGetDouble(dr[4]);
                        mExcelView.setCellValue(mRow, mCol++, taxPerc);

                    }
                    else
                    {
                        // Detailed row. Tax comes from column 9, Amount from 10 and IsReversal
                        // from 18.
                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[9]);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[10]);
                        bool isReversal = DBUtils.SQLGetObjectBoolean(dr[18]);

                        if (isReversal)
                        {
                            // A reversed transaction is coloured red and its tax and amount are
                            // negated, so a 50 charge is written and totalled as -50.
                            mExcelView.setRowFontColor(mRow, Color.Red);
                            taxAmt *= -1;
                            amount *= -1;
                        }

                        // The Folio column receives the ReservationID, or stays empty when the
                        // read gives -1. Invoice # goes through getInvoiceNumber, which blanks IDs
                        // of zero or below.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[5]) != -1 ? DBUtils.SQLObjectGetId(dr[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(dr[0])));
                        // Created is written as the full DateCreated text, time included, and
                        // Effective Date as a short date.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[2]).ToShortDateString());
                        // Bank Date (column 5) is skipped for charges; only the payment sections
                        // fill it.
                        mCol++;
                        // The GL code from column 15 goes under GL Code, the product name under
                        // Product Code and the comments under Description.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[14]) != -1 ? DBUtils.SQLObjectGetId(dr[14]).ToString() : "");

                        // Ordinary rows also get Tax1Perc and Tax1 in columns 18 and 19. Reversed
                        // rows leave the tax breakdown empty and show only the negated Tax and
                        // Amount.
                        if (!isReversal)
                        {
                            double taxPerc1 = DBUtils.SQLGetDouble(dr[16]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc1);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[17]));
                        }

                        // A row with a Cancel_TransactionID above zero is also coloured red,
                        // whether or not it is a reversal.
                        if (DBUtils.SQLObjectGetId(dr[14]) > 0) mExcelView.setRowFontColor(mRow, Color.Red);
                        // The detailed total sums the signed Amount, just as the summarised branch
                        // does.
                        total = total + amount;
                    }


                }
                mRow++;
                mExcelView.setRowFontBold(mRow);

                // The section total follows the data rows. In the summarised layouts its label
                // goes under Tax and its value under Amount (Incl.); in the detailed layout the
                // label goes under Account (11) and the value under Amount (13). Every section and
                // the grand total use these positions.
                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Sales (Charges)");
                        mExcelView.setCellValue(mRow, 8, total);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Sales (Charges)");
                        mExcelView.setCellValue(mRow, 7, total);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Sales (Charges)");
                    mExcelView.setCellValue(mRow, 13, total);
                }
                // This runs only after every row of the section is written. An exception before it
                // leaves this section out of mTotal, and the wrapped exception then ends the
                // report.
                mTotal = mTotal + total;

            }
            catch (Exception e)
            {
                // Any failure here, including an error from the SQL text, is rethrown with this
                // message and the original as its inner exception.
                throw new Exception("Could not get transactions", e);
            }

        }

        //Get Levies Charges
        private async Task getLevies(bool pInclReversals = false)
        {
            // Writes the Levies section: the rows of the export's levy clause plus the reversed
            // rows that carry a LevyID, with up to five tax rates per row. Layouts, signs, colours
            // and totals follow getCharges, but there is no returned-date split here.
            decimal total = 0;

            try
            {
                string strSQL;
                int offset = 0;

                if (mSummarised || mGroupAccounts)
                {
                    // Result columns: 0 GL code, 1 count, 2 Tax1 sum, 3 Amount sum, 4 to 8
                    // Tax1Perc to Tax5Perc, then the account name at 9 when grouping, the GL
                    // description and IsReversal. Only Tax1 is summed, so Amount (Excl.) subtracts
                    // Tax1 alone.
                    strSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1)),SUM(SdTransactions.Amount)";
                    strSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        strSQL = strSQL + ",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    strSQL = strSQL + ",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    // Uses the same POS revenue matching rule as the charges join, keyed on LevyID
                    // instead of ProductID.
                    strSQL += " FROM SdTransactions WITH (NOLOCK) FULL OUTER JOIN SdlGLCodes WITH (NOLOCK) ON ((SdTransactions.LevyID=SdlGLCodes.LevyID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR  (SdlGLCodes.LevyID=SdTransactions.LevyID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL))";

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        // Rows of the levy clause, or reversed rows with a LevyID. If the
                        // month-end has no reversed rows, the second branch is false because of
                        // AND 1=0.
                        string whereClause1 = "(" + mExport.GetLeviesSQLWhere().Replace("WHERE", "") + ")";
                        string whereClause2 = "(SdTransactions.LevyID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + ")";

                        strSQL = strSQL + " WHERE (" + whereClause1 + " OR " + whereClause2 + ")";
                    }
                    else
                    {
                        // The clause is appended as it is, so it must begin with WHERE.
                        strSQL += mExport.GetLeviesSQLWhere();
                    }

                    strSQL += "GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";
                    // Grouping by all five rates gives a separate row for each combination of
                    // rates within a GL code.
                    strSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    strSQL += ", SdTransactions.Reversed_MonthEndID";
                    if (mGroupAccounts)
                    {
                        strSQL += ",SdTransactions.AccountID";
                    }
                    strSQL += " ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";
                }
                else
                {
                    // The detailed levy columns match the charges query up to 15, where 3 is the
                    // levy name and 15 the GL code. Columns 16 to 25 hold Tax1Perc and Tax1
                    // through Tax5Perc and Tax5, and IsReversal is at 26.
                    strSQL = "SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID";
                    strSQL = strSQL + ", SdTransactions.DateCreated, SdTransactions.DateEffective ";
                    strSQL = strSQL + ", (SELECT SdlLevies.Name FROM SdlLevies WITH (NOLOCK) WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy ";
                    strSQL = strSQL + ", SdTransactions.Comments, SdTransactions.ReservationID ";
                    strSQL = strSQL + ", (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest ";
                    strSQL = strSQL + ", (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp ";
                    strSQL = strSQL + ", (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account ";
                    strSQL = strSQL + ", (SdTransactions.Tax1), ";
                    strSQL = strSQL + " SdTransactions.Amount, ";
                    strSQL = strSQL + "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName";
                    strSQL = strSQL + ", (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser";
                    strSQL = strSQL + ", SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID ";
                    // As a scalar subquery this expects at most one GL row for each LevyID,
                    // because it has no TOP 1.
                    strSQL = strSQL + ", (SELECT SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.LevyID = SdTransactions.LevyID) AS GLAccount";
                    strSQL = strSQL + ",SdTransactions.Tax1Perc,SdTransactions.Tax1";
                    strSQL = strSQL + ",SdTransactions.Tax2Perc,SdTransactions.Tax2";
                    strSQL = strSQL + ",SdTransactions.Tax3Perc,SdTransactions.Tax3";
                    strSQL = strSQL + ",SdTransactions.Tax4Perc,SdTransactions.Tax4";
                    strSQL = strSQL + ",SdTransactions.Tax5Perc,SdTransactions.Tax5";
                    strSQL = strSQL + ",(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    strSQL = strSQL + " FROM SdTransactions WITH (NOLOCK)";

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        string whereClause1 = "(" + mExport.GetLeviesSQLWhere().Replace("WHERE", "") + ")";
                        string whereClause2 = "(SdTransactions.LevyID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + ")";

                        strSQL = strSQL + " WHERE (" + whereClause1 + " OR " + whereClause2 + ")";
                    }
                    else
                    {
                        strSQL += mExport.GetLeviesSQLWhere();
                    }

                    // Sorting by LevyID keeps the rows of each levy together.
                    strSQL = strSQL + " ORDER BY SdTransactions.LevyID";

                }
                DataSet objData1 = await HelperClass.GetDataSet1(strSQL);
                DataTable objData = HelperClass.GetDataSetTable(objData1);

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Levies");

                // The GL description is at 9, or 10 when grouping by account, and IsReversal
                // follows it.
                offset = mGroupAccounts ? 10: 9; //Offset if including group name

                foreach (DataRow dr in objData.Rows)
                {
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {
                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[2]);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[3]);
                        decimal exclAmt = amount - taxAmt;
                        //columns will be zero if they did not exist in the SQL query returned

                        if (DBUtils.SQLGetObjectBoolean(dr[offset + 1]))
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                            taxAmt *= -1;
                            amount *= -1;
                            exclAmt *= -1;
                        }

                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[offset]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[offset]).Trim());
                        if (mGroupAccounts) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[9]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dr[9]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(dr[1]));
                        mExcelView.setCellValue(mRow, mCol++, exclAmt);
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        total = total + amount;

                        // Tax % shows the first positive rate among Tax1Perc to Tax5Perc. If none
                        // is positive, Tax5Perc's value is shown. For example, rates 0, 15, 0, 0,
                        // 0 show 15.
                        double taxPerc = DBUtils.SQLGetDouble(dr[4]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[5]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[6]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[7]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[8]);
                        mExcelView.setCellValue(mRow, mCol++, taxPerc);

                    }
                    else
                    {
                        // In the levy query IsReversal is at 26, after the five rate and amount
                        // pairs.
                        bool isReversal = DBUtils.SQLGetObjectBoolean(dr[26]);

                        if (isReversal)
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                        }

                        // The sign factor is -1 for reversed rows, so a reversed levy of 10 is
                        // written and totalled as -10.
                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[9]) * (isReversal?-1:1);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[10]) * (isReversal ? -1 : 1);

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[5]) != -1 ? DBUtils.SQLObjectGetId(dr[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(dr[0])));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[2]).ToShortDateString());
                        mCol++;
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[14]) != -1 ? DBUtils.SQLObjectGetId(dr[14]).ToString() : "");

                        // Ordinary rows fill columns 18 to 27 with five rate and amount pairs.
                        // Reversed rows leave those columns empty.
                        if (!isReversal)
                        {
                            double taxPerc1 = DBUtils.SQLGetDouble(dr[16]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc1);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[17]));

                            double taxPerc2 = DBUtils.SQLGetDouble(dr[18]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc2);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[19]));

                            double taxPerc3 = DBUtils.SQLGetDouble(dr[20]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc3);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[21]));

                            double taxPerc4 = DBUtils.SQLGetDouble(dr[22]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc4);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[23]));

                            double taxPerc5 = DBUtils.SQLGetDouble(dr[24]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc5);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[25]));
                        }
                        // A link to a cancelled or cancelling transaction colours the row red, as
                        // in the charges section.
                        if (DBUtils.SQLObjectGetId(dr[14]) > 0) mExcelView.setRowFontColor(mRow, Color.Red);
                        total = total + amount;
                    }


                }
                mRow++;
                mExcelView.setRowFontBold(mRow);

                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Levies");
                        mExcelView.setCellValue(mRow, 8, total);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Levies");
                        mExcelView.setCellValue(mRow, 7, total);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Levies");
                    mExcelView.setCellValue(mRow, 13, total);
                }
                mTotal = mTotal + total;

            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }

        }

        //Get Returns
        private async Task getReturns(bool pInclReversals = false)
        {
            // Writes the Returns (Charges) section from the same charge clause as getCharges,
            // keeping only rows whose ReturnedDate is after the cast constant. Column layout,
            // reversal signs, colours and totals are the same as in getCharges.
            decimal total = 0;

            try
            {
                string strSQL;
                int offset = 0;

                if (mSummarised || mGroupAccounts)
                {
                    // The summarised columns are the same as in getCharges, so offset and every
                    // index read match that method.
                    strSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1)),SUM(SdTransactions.Amount)";
                    strSQL += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        strSQL = strSQL + ",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    strSQL = strSQL + ",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    strSQL += " FROM SdTransactions WITH (NOLOCK) FULL OUTER JOIN SdlGLCodes WITH (NOLOCK) ON ((SdTransactions.ProductID=SdlGLCodes.ProductID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR  (SdlGLCodes.ProductID=SdTransactions.ProductID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL))";

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        // This is the exact complement of the charges test. A row whose
                        // ReturnedDate is after the constant is a return, so the two sections
                        // together cover each row of the charge clause once.
                        string whereClause1 = "(" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)) )";
                        // Reversed product rows that are returns also land here, negated, and not
                        // in the charges section.
                        string whereClause2 = "( SdTransactions.ProductID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)) )";
                        strSQL = strSQL + " WHERE (" + whereClause1 + " OR " + whereClause2 + ")";
                    }
                    else
                    {
                        // Without reversals the charge clause must start with WHERE, and the
                        // returned-date test is appended with AND.
                        strSQL = strSQL + mExport.GetChargesSQLWhere() + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME))";
                    }

                    strSQL += " GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";
                    strSQL += ",Tax1Perc";
                    strSQL += ", SdTransactions.Reversed_MonthEndID";
                    if (mGroupAccounts)
                    {
                        strSQL += ",SdTransactions.AccountID";
                    }
                    strSQL += " ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";

                }
                else
                {
                    // The detailed columns are the same as in the charges query and are read at
                    // the same positions in the loop below.
                    strSQL = "SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID";
                    strSQL = strSQL + ", SdTransactions.DateCreated, SdTransactions.DateEffective ";
                    strSQL = strSQL + ", (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product ";
                    strSQL = strSQL + ", SdTransactions.Comments, SdTransactions.ReservationID ";
                    strSQL = strSQL + ", (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest ";
                    strSQL = strSQL + ", (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp ";
                    strSQL = strSQL + ", (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account ";
                    strSQL = strSQL + ", (SdTransactions.Tax1), ";
                    strSQL = strSQL + " SdTransactions.Amount, ";
                    strSQL = strSQL + "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName";
                    strSQL = strSQL + ", (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser ";
                    strSQL = strSQL + ", SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID ";
                    strSQL = strSQL + ", (SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.ProductID = SdTransactions.ProductID) AS GLAccount";
                    strSQL = strSQL + ",SdTransactions.Tax1Perc,SdTransactions.Tax1";
                    strSQL = strSQL + ",(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    strSQL = strSQL + " FROM SdTransactions WITH (NOLOCK)";

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        string whereClause1 = "(" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)) )";
                        string whereClause2 = "(SdTransactions.ProductID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)) )";
                        strSQL = strSQL + " WHERE (" + whereClause1 + " OR " + whereClause2 + ")";
                    }
                    else
                    {
                        strSQL = strSQL + mExport.GetChargesSQLWhere() + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME))";
                    }

                    strSQL = strSQL + " ORDER BY SdTransactions.ProductID";

                }

                DataSet objData1 = await HelperClass.GetDataSet1(strSQL);
                DataTable objData = HelperClass.GetDataSetTable(objData1);

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Returns (Charges)");

                // The GL description is at 5, or 6 when grouping, and IsReversal follows it.
                offset = mGroupAccounts ? 6 : 5; //Offset if including group name

                foreach (DataRow dr in objData.Rows)
                {
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {

                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[2]);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[3]);
                        decimal exclAmt = amount - taxAmt;
                        //columns will be zero if they did not exist in the SQL query returned

                        if (DBUtils.SQLGetObjectBoolean(dr[offset + 1]))
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                            taxAmt *= -1;
                            amount *= -1;
                            exclAmt *= -1;
                        }


                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[offset]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[offset]).Trim());
                        if (mGroupAccounts) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[5]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dr[5]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(dr[1]));
                        mExcelView.setCellValue(mRow, mCol++, exclAmt);
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        total = total + amount;

                        double taxPerc = DBUtils.SQLGetDouble(dr[4]);
                        mExcelView.setCellValue(mRow, mCol++, taxPerc);

                    }
                    else
                    {
                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[9]);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[10]);
                        // IsReversal is at 18, as in the detailed charges query.
                        bool isReversal = DBUtils.SQLGetObjectBoolean(dr[18]);

                        if (isReversal)
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                            taxAmt *= -1;
                            amount *= -1;
                        }

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[5]) != -1 ? DBUtils.SQLObjectGetId(dr[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(dr[0])));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[2]).ToShortDateString());
                        mCol++;
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[14]) != -1 ? DBUtils.SQLObjectGetId(dr[14]).ToString() : "");

                        // Only ordinary returns show Tax1Perc and Tax1 in columns 18 and 19.
                        if (!isReversal)
                        {
                            double taxPerc1 = DBUtils.SQLGetDouble(dr[16]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc1);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[17]));
                        }

                        if (DBUtils.SQLObjectGetId(dr[14]) > 0) mExcelView.setRowFontColor(mRow, Color.Red);
                        total = total + amount;
                    }

                }
                mRow++;
                mExcelView.setRowFontBold(mRow);

                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Returns (Charges)");
                        mExcelView.setCellValue(mRow, 8, total);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Returns (Charges)");
                        mExcelView.setCellValue(mRow, 7, total);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Returns (Charges)");
                    mExcelView.setCellValue(mRow, 13, total);
                }
                mTotal = mTotal + total;

            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }

        }

        //Get Expenses (Cost of sales)
        private async Task getExpenses(bool pInclReversals = false)
        {
            // Writes the Cost of Sales (Expenses) section from the export's expense clause, plus
            // the reversed rows that carry an ExpenseTypeID. Column positions match getLevies,
            // including the five tax rates.
            decimal total = 0;

            try
            {
                string strSQL;
                int offset = 0;

                if (mSummarised || mGroupAccounts)
                {
                    // Result columns: 0 GL code, 1 count, 2 Tax1 sum, 3 Amount sum, 4 to 8 the
                    // five rates, the account name at 9 when grouping, then the GL description and
                    // IsReversal.
                    strSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1)),SUM(SdTransactions.Amount)";
                    strSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        strSQL = strSQL + ",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    strSQL = strSQL + ",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    // Uses the same POS revenue matching rule as the charges join, keyed on
                    // ExpenseTypeID.
                    strSQL += " FROM SdTransactions WITH (NOLOCK) FULL OUTER JOIN SdlGLCodes WITH (NOLOCK) ON ((SdTransactions.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR  (SdlGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL))";

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        // Rows of the expense clause, or reversed rows with an ExpenseTypeID. The
                        // second branch is false when the month-end has no reversed rows.
                        string whereClause1 = "(" + mExport.GetExpensesSQLWhere().Replace("WHERE", "") + ")";
                        string whereClause2 = "(SdTransactions.ExpenseTypeID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + ")";

                        strSQL = strSQL + " WHERE (" + whereClause1 + " OR " + whereClause2 + ")";
                    }
                    else
                    {
                        strSQL = strSQL + mExport.GetExpensesSQLWhere();
                    }

                    strSQL += " GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";
                    strSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    strSQL += ", SdTransactions.Reversed_MonthEndID";
                    if (mGroupAccounts)
                    {
                        strSQL += ",SdTransactions.AccountID";
                    }
                    strSQL += " ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";
                }
                else
                {
                    strSQL = "SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID";
                    strSQL = strSQL + ", SdTransactions.DateCreated, SdTransactions.DateEffective ";
                    // Column 3 holds the expense type name. All other detailed positions match the
                    // levy query, with IsReversal at 26.
                    strSQL = strSQL + ", (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense ";
                    strSQL = strSQL + ", SdTransactions.Comments, SdTransactions.ReservationID ";
                    strSQL = strSQL + ", (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest ";
                    strSQL = strSQL + ", (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp ";
                    strSQL = strSQL + ", (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account ";
                    strSQL = strSQL + ", (SdTransactions.Tax1), ";
                    strSQL = strSQL + " SdTransactions.Amount, ";
                    strSQL = strSQL + "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName";
                    strSQL = strSQL + ",(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser";
                    strSQL = strSQL + ", SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID ";
                    // As a scalar subquery this expects at most one GL row for each ExpenseTypeID.
                    strSQL = strSQL + ", (SELECT SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS GLAccount";
                    strSQL = strSQL + ",SdTransactions.Tax1Perc,SdTransactions.Tax1";
                    strSQL = strSQL + ",SdTransactions.Tax2Perc,SdTransactions.Tax2";
                    strSQL = strSQL + ",SdTransactions.Tax3Perc,SdTransactions.Tax3";
                    strSQL = strSQL + ",SdTransactions.Tax4Perc,SdTransactions.Tax4";
                    strSQL = strSQL + ",SdTransactions.Tax5Perc,SdTransactions.Tax5";
                    strSQL = strSQL + ",(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    strSQL = strSQL + " FROM SdTransactions WITH (NOLOCK)";

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        string whereClause1 = "(" + mExport.GetExpensesSQLWhere().Replace("WHERE", "") + ")";
                        string whereClause2 = "(SdTransactions.ExpenseTypeID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + ")";

                        strSQL = strSQL + " WHERE (" + whereClause1 + " OR " + whereClause2 + ")";
                    }
                    else
                    {
                        strSQL = strSQL + mExport.GetExpensesSQLWhere();
                    }

                    strSQL = strSQL + " ORDER BY SdTransactions.ExpenseTypeID";

                }
                DataSet objData1 = await HelperClass.GetDataSet1(strSQL);
                DataTable objData = HelperClass.GetDataSetTable(objData1);

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Cost of Sales (Expenses)");

                // The GL description is at 9, or 10 when grouping, and IsReversal follows it.
                offset = mGroupAccounts ? 10 : 9; //Offset if including group name

                foreach (DataRow dr in objData.Rows)
                {
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {
                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[2]);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[3]);
                        decimal exclAmt = amount - taxAmt;
                        //columns will be zero if they did not exist in the SQL query returned

                        if (DBUtils.SQLGetObjectBoolean(dr[offset + 1]))
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                            taxAmt *= -1;
                            amount *= -1;
                            exclAmt *= -1;
                        }


                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[offset]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[offset]).Trim());
                        if (mGroupAccounts) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[9]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dr[9]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(dr[1]));
                        mExcelView.setCellValue(mRow, mCol++, exclAmt);
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        total = total + amount;

                        // Shows the first positive rate among the five, or Tax5Perc when none is
                        // positive, as in the levy section.
                        double taxPerc = DBUtils.SQLGetDouble(dr[4]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[5]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[6]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[7]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[8]);
                        mExcelView.setCellValue(mRow, mCol++, taxPerc);

                    }
                    else
                    {
                        // IsReversal is at 26 in the detailed expense query.
                        bool isReversal = DBUtils.SQLGetObjectBoolean(dr[26]);

                        if (isReversal)
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                        }

                        // A reversed expense of 200 is written and totalled as -200, and its row
                        // is red.
                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[9]) * (isReversal ? -1 : 1);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[10]) * (isReversal ? -1 : 1);

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[5]) != -1 ? DBUtils.SQLObjectGetId(dr[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(dr[0])));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[2]).ToShortDateString());
                        mCol++;
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[14]) != -1 ? DBUtils.SQLObjectGetId(dr[14]).ToString() : "");

                        if (!isReversal)
                        {
                            double taxPerc1 = DBUtils.SQLGetDouble(dr[16]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc1);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[17]));

                            double taxPerc2 = DBUtils.SQLGetDouble(dr[18]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc2);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[19]));

                            double taxPerc3 = DBUtils.SQLGetDouble(dr[20]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc3);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[21]));

                            double taxPerc4 = DBUtils.SQLGetDouble(dr[22]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc4);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[23]));

                            double taxPerc5 = DBUtils.SQLGetDouble(dr[24]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc5);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[25]));
                        }
                        if (DBUtils.SQLObjectGetId(dr[14]) > 0) mExcelView.setRowFontColor(mRow, Color.Red);
                        total = total + amount;
                    }

                }
                mRow++;
                mExcelView.setRowFontBold(mRow);

                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Cost of Sales (Expenses)");
                        mExcelView.setCellValue(mRow, 8, total);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Cost of Sales (Expenses)");
                        mExcelView.setCellValue(mRow, 7, total);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Cost of Sales (Expenses)");
                    mExcelView.setCellValue(mRow, 13, total);
                }
                mTotal = mTotal + total;

            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }

        }

        //Get payments or receipts
        private async Task getPayments(Boolean pIsSupplierPayment = false, bool pInclReversals = false)
        {
            // Writes one payment section: receipts when pIsSupplierPayment is false, supplier
            // payments when it is true. The export's payment clause is narrowed by a supplier
            // condition, so a payment row appears in at most one of the two calls. Detailed rows
            // here also fill the Bank Date column.
            decimal total = 0;

            try
            {

                string strSQL;
                int offset = 0;

                if (mSummarised || mGroupAccounts)
                {
                    // The summarised columns match getLevies: five rates at 4 to 8, the optional
                    // account at 9, then the description and IsReversal.
                    strSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1)),SUM(SdTransactions.Amount)";
                    strSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        strSQL = strSQL + ",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    strSQL = strSQL + ",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    // The GL code row is matched on PaymentTypeID, or on ExpenseTypeID when the
                    // transaction carries one. No POS revenue rule applies in this join.
                    strSQL += " FROM SdTransactions WITH (NOLOCK) FULL OUTER JOIN SdlGLCodes WITH (NOLOCK) ON (((SdTransactions.PaymentTypeID IS NOT NULL) AND (SdTransactions.PaymentTypeID=SdlGLCodes.PaymentTypeID)) OR ((SdTransactions.ExpenseTypeID IS NOT NULL) AND (SdTransactions.ExpenseTypeID=SdlGLCodes.ExpenseTypeID)))";

                    //Split supplier Payments from receipts
                    String pmntWhere = "";
                    String suppPmntWhere = "";

                    if (pIsSupplierPayment)
                    {
                        // A supplier payment has the PAYMENTTYPESUPPLIER type and no
                        // SxInvoiceTransaction row. For example, a payment of that type linked to
                        // an invoice is listed with the receipts, and one without a link is listed
                        // here.
                        suppPmntWhere = " AND  ((SdTransactions.PaymentTypeID = " + PAYMENTTYPESUPPLIER.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))";
                    }
                    else
                    {
                        // Receipts take every other payment type, plus rows of the supplier type
                        // that have an invoice link. Under SQL NULL comparison rules, a row whose
                        // PaymentTypeID is NULL satisfies neither this condition nor the supplier
                        // one.
                        suppPmntWhere = " AND  ((SdTransactions.PaymentTypeID <> " + PAYMENTTYPESUPPLIER.ToString() + ") OR ((SdTransactions.PaymentTypeID = " + PAYMENTTYPESUPPLIER.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))";
                    }

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        string whereClause1 = "(" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + ")";
                        string whereClause2 = "(SdTransactions.PaymentTypeID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + ")";
                        // The supplier condition is ANDed with the union of the ordinary and
                        // reversal clauses, so reversed payments are split between the two
                        // sections in the same way.
                        strSQL = strSQL + " WHERE (((" + whereClause1 + " OR " + whereClause2 + ") " + suppPmntWhere + "))";
                    }
                    else
                    {
                        // The leading WHERE is removed and written again, so that the supplier
                        // condition sits inside the same parentheses as the export clause.
                        strSQL = strSQL + " WHERE ((" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + suppPmntWhere + ")" + pmntWhere + ")";
                    }

                    strSQL += " GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";
                    strSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    strSQL += ", SdTransactions.Reversed_MonthEndID";

                    if (mGroupAccounts)
                    {
                        strSQL += ",SdTransactions.AccountID";
                    }
                    strSQL += " ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";

                }
                else
                {
                    // Columns 0 to 14 are as in the charges query, with 3 being the payment or
                    // expense type name. Then come 15 BankDate, 16 GL code, 17 to 26 the five rate
                    // and amount pairs, and 27 IsReversal.
                    strSQL = "SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID";
                    strSQL = strSQL + ", SdTransactions.DateCreated, SdTransactions.DateEffective ";
                    // The name comes from the payment type when PaymentTypeID is set, and from the
                    // expense type otherwise.
                    strSQL = strSQL + ", (SELECT CASE WHEN (SdTransactions.PaymentTypeID IS NOT NULL) THEN (SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) ELSE (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) END) AS Payment ";
                    strSQL = strSQL + ", SdTransactions.Comments, SdTransactions.ReservationID ";
                    strSQL = strSQL + ", (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest ";
                    strSQL = strSQL + ", (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp ";
                    strSQL = strSQL + ", (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account ";
                    strSQL = strSQL + ", (SdTransactions.Tax1), ";
                    strSQL = strSQL + " SdTransactions.Amount, ";
                    strSQL = strSQL + "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName";
                    strSQL = strSQL + ", (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser ";
                    strSQL = strSQL + ", SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID ";
                    strSQL = strSQL + ", SdTransactions.BankDate";
                    // The GL code is looked up by PaymentTypeID only, so a row without a payment
                    // type gets no GL code in this layout. As a scalar subquery it expects at most
                    // one GL row for each payment type.
                    strSQL = strSQL + ", (SELECT SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID = SdTransactions.PaymentTypeID) AS GLAccount";
                    strSQL = strSQL + ",SdTransactions.Tax1Perc,SdTransactions.Tax1";
                    strSQL = strSQL + ",SdTransactions.Tax2Perc,SdTransactions.Tax2";
                    strSQL = strSQL + ",SdTransactions.Tax3Perc,SdTransactions.Tax3";
                    strSQL = strSQL + ",SdTransactions.Tax4Perc,SdTransactions.Tax4";
                    strSQL = strSQL + ",SdTransactions.Tax5Perc,SdTransactions.Tax5";
                    strSQL = strSQL + ",(CASE WHEN SdTransactions.Reversed_MonthEndID=" + mExport.ReconID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal";
                    strSQL = strSQL + " FROM SdTransactions WITH (NOLOCK)";
                    //Split supplier Payments from receipts
                    String suppPmntWhere = "";

                    if (pIsSupplierPayment)
                    {
                        suppPmntWhere = " AND  ((SdTransactions.PaymentTypeID = " + PAYMENTTYPESUPPLIER.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))";
                    }
                    else
                    {
                        suppPmntWhere = " AND  ((SdTransactions.PaymentTypeID <> " + PAYMENTTYPESUPPLIER.ToString() + ") OR ((SdTransactions.PaymentTypeID = " + PAYMENTTYPESUPPLIER.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))";
                    }

                    //Filter out the extra transactions posted above
                    if (pInclReversals)
                    {
                        // Here the supplier condition goes inside each branch rather than around
                        // the OR, and both forms select the same rows.
                        string whereClause1 = "(" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + suppPmntWhere + ")";
                        string whereClause2 = "(SdTransactions.PaymentTypeID IS NOT NULL AND " + mReversalsSQLWhere.Replace("WHERE", "") + suppPmntWhere + ")";
                        strSQL = strSQL + " WHERE (" + whereClause1 + " OR " + whereClause2 + ")";
                    }
                    else
                    {
                        strSQL = strSQL + " WHERE ((" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + suppPmntWhere + "))";
                    }

                    // Rows are sorted by expense type and then by payment type, so rows of the
                    // same type sit together.
                    strSQL = strSQL + " ORDER BY SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID";


                }
                DataSet objData1 = await HelperClass.GetDataSet1(strSQL);
                DataTable objData = HelperClass.GetDataSetTable(objData1);

                mRow++;
                mExcelView.setRowFontBold(mRow);
                // The heading names which of the two payment kinds this call lists. Both calls
                // write the same total label.
                mExcelView.setCellValue(mRow, 1, (pIsSupplierPayment ? "Payments (Suppliers)" : "Payments (Receipts)"));

                // The GL description is at 9, or 10 when grouping, and IsReversal follows it.
                offset = mGroupAccounts ? 10 : 9; //Offset if including group name

                foreach (DataRow dr in objData.Rows)
                {
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {
                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[2]);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[3]);
                        decimal exclAmt = amount - taxAmt;
                        //columns will be zero if they did not exist in the SQL query returned

                        if (DBUtils.SQLGetObjectBoolean(dr[offset + 1]))
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                            taxAmt *= -1;
                            amount *= -1;
                            exclAmt *= -1;
                        }


                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[offset]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[offset]).Trim());
                        if (mGroupAccounts) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[9]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dr[9]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(dr[1]));
                        mExcelView.setCellValue(mRow, mCol++, exclAmt);
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        total = total + amount;

                        double taxPerc = DBUtils.SQLGetDouble(dr[4]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[5]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[6]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[7]);
                        if (taxPerc <= 0) taxPerc = DBUtils.SQLGetDouble(dr[8]);
                        mExcelView.setCellValue(mRow, mCol++, taxPerc);

                    }
                    else
                    {
                        // IsReversal is at 27 here, one position later than in levies and
                        // expenses, because BankDate comes before the GL code.
                        bool isReversal = DBUtils.SQLGetObjectBoolean(dr[27]);

                        if (isReversal)
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                        }

                        decimal taxAmt = DBUtils.SQLObjectGetDecimal(dr[9]) * (isReversal ? -1 : 1);
                        decimal amount = DBUtils.SQLObjectGetDecimal(dr[10]) * (isReversal ? -1 : 1);

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[5]) != -1 ? DBUtils.SQLObjectGetId(dr[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(dr[0])));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[2]).ToShortDateString());
                        // Bank Date (column 5) is filled from BankDate, and column 6 then receives
                        // the GL code from 16.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[15]).ToShortDateString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[16]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, taxAmt);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[14]) != -1 ? DBUtils.SQLObjectGetId(dr[14]).ToString() : "");

                        if (!isReversal)
                        {
                            // The five rate and amount pairs start at 17 here, one position later
                            // than in levies and expenses.
                            double taxPerc1 = DBUtils.SQLGetDouble(dr[17]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc1);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[18]));

                            double taxPerc2 = DBUtils.SQLGetDouble(dr[19]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc2);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[20]));

                            double taxPerc3 = DBUtils.SQLGetDouble(dr[21]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc3);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[22]));

                            double taxPerc4 = DBUtils.SQLGetDouble(dr[23]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc4);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[24]));

                            double taxPerc5 = DBUtils.SQLGetDouble(dr[25]);
                            mExcelView.setCellValue(mRow, mCol++, taxPerc5);
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[26]));
                        }

                        if (DBUtils.SQLObjectGetId(dr[14]) > 0) mExcelView.setRowFontColor(mRow, Color.Red);
                        total = total + amount;
                    }


                }
                mRow++;
                mExcelView.setRowFontBold(mRow);

                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        // Receipts and supplier payments both use the label "Total Payments" and
                        // each adds its own total to mTotal.
                        mExcelView.setCellValue(mRow, 7, "Total Payments");
                        mExcelView.setCellValue(mRow, 8, total);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Payments");
                        mExcelView.setCellValue(mRow, 7, total);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Payments");
                    mExcelView.setCellValue(mRow, 13, total);
                }

                mTotal = mTotal + total;

            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }

        }

        //Get Reversed Month-end transactions
        private async Task getReversals()
        {
            // Writes a separate section listing every transaction the reversal clause matches,
            // across products, levies, expense types and payment types, with amounts negated in
            // SQL. Filter 5 calls it. It adds its total to mTotal like the other sections.
            decimal total = 0;

            try
            {

                string strSQL;
                int offset = 0;

                if (mSummarised || mGroupAccounts)
                {
                    // The sums are negated in SQL, so the writer adds them as they come, and Excl.
                    // is the negated Amount minus the negated Tax1. For example, Amount 115 and
                    // Tax 15 give -115, -15 and -100.
                    strSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),(SUM(SdTransactions.Tax1) * -1),(SUM(SdTransactions.Amount) * -1)";
                    strSQL += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        strSQL = strSQL + ",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    strSQL += ",SdlGLCodes.GLAccountDescription";
                    // A transaction matches a GL code row through whichever of ProductID, LevyID,
                    // ExpenseTypeID or PaymentTypeID it shares, each under the POS revenue rule.
                    // The reversal clause is appended directly, so it must begin with WHERE.
                    strSQL += " FROM SdTransactions WITH (NOLOCK) FULL OUTER JOIN SdlGLCodes WITH (NOLOCK) ON (((SdTransactions.ProductID=SdlGLCodes.ProductID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR  (SdlGLCodes.ProductID=SdTransactions.ProductID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL)) OR ((SdTransactions.LevyID = SdlGLCodes.LevyID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR  (SdlGLCodes.LevyID=SdTransactions.LevyID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL)) OR ((SdTransactions.ExpenseTypeID = SdlGLCodes.ExpenseTypeID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR  (SdlGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL)) OR ((SdTransactions.PaymentTypeID = SdlGLCodes.PaymentTypeID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR  (SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL)))" + mReversalsSQLWhere;
                    // There is no reversal-state grouping or IsReversal column here, because every
                    // row in this section is already a reversal.
                    strSQL += " GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";
                    strSQL += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        strSQL += ",SdTransactions.AccountID";
                    }
                    strSQL += " ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription";

                }
                else
                {
                    // Result columns: 0 invoice, 1 DateCreated, 2 DateEffective, 3 product, 4
                    // levy, 5 payment type, 6 expense type, 7 Comments, 8 ReservationID, 9 guest,
                    // 10 group, 11 account, 12 negated Tax1, 13 negated Amount, 14 creator, 15
                    // editor, 16 ChangeReason, 17 Cancel_TransactionID. No GL code or tax rates
                    // are selected.
                    strSQL = "SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID";
                    strSQL = strSQL + ", SdTransactions.DateCreated, SdTransactions.DateEffective ";
                    strSQL = strSQL + ", (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product ";
                    strSQL = strSQL + ", (SELECT SdlLevies.Name FROM SdlLevies WITH (NOLOCK) WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy ";
                    strSQL = strSQL + ", (SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) AS Payment ";
                    strSQL = strSQL + ", (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense ";
                    strSQL = strSQL + ", SdTransactions.Comments, SdTransactions.ReservationID ";
                    strSQL = strSQL + ", (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest ";
                    strSQL = strSQL + ", (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp ";
                    strSQL = strSQL + ", (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account ";
                    strSQL = strSQL + ", (SdTransactions.Tax1 * -1), ";
                    strSQL = strSQL + " (SdTransactions.Amount * -1), ";
                    strSQL = strSQL + "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName";
                    strSQL = strSQL + ", (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser ";
                    strSQL = strSQL + ", SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID ";
                    // The reversal clause follows FROM directly, and the sort keeps products, then
                    // levies, payment types and expense types together.
                    strSQL = strSQL + " FROM SdTransactions WITH (NOLOCK)" + mReversalsSQLWhere;
                    strSQL = strSQL + " ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";

                }

                // This is the only query in the class that binds a parameter: @DateChanged carries
                // the month-end date to SQL text whose filter comes from mReversalsSQLWhere.
                List<DBParam> paramList1 = new List<DBParam>();
                DBParam param1;
                param1 = new DBParam();
                param1.Name = "@DateChanged";
                param1.DBType = DbType.DateTime;
                param1.Value = mMonthEndDate;
                paramList1.Add(param1);

                // GetDataSet2 is the parameterised variant of the query helper used by the other
                // sections.
                DataSet objData1 = await HelperClass.GetDataSet2(strSQL, paramList1);
                DataTable objData = HelperClass.GetDataSetTable(objData1);

                mRow++;
                mExcelView.setRowFontBold(mRow);
                // The heading is written even when no rows match, followed by a zero total.
                mExcelView.setCellValue(mRow, 1, "Corrections/Reversals for transactions recorded on previous month-end");

                // The summarised columns here are 0 to 4, the account at 5 when grouping, and the
                // description at offset. No IsReversal column follows.
                offset = mGroupAccounts ? 6 : 5; //Offset if including group name

                foreach (DataRow dr in objData.Rows)
                {
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {
                        // Summarised rows here are not sign-flipped or coloured, because the
                        // values arrive already negated from SQL.
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[offset]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(dr[offset]).Trim());

                        double taxPerc;
                        taxPerc = DBUtils.SQLGetDouble(dr[4]);
                        if (mGroupAccounts) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[5]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dr[5]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(dr[1]));
                        // Amount (Excl.) is the negated Amount minus the negated Tax1, for example
                        // -115 - (-15) = -100.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[3]) - DBUtils.SQLObjectGetDecimal(dr[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[3]));
                        mExcelView.setCellValue(mRow, mCol++, taxPerc);
                        // The total adds the negated Amount sum, so this section lowers mTotal by
                        // the reversed value.
                        total = total + DBUtils.SQLObjectGetDecimal(dr[3]);

                    }
                    else
                    {
                        // The Folio comes from ReservationID at 8. Bank Date and GL Code (columns
                        // 5 and 6) are left empty, because this query selects neither.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[8]) != -1 ? DBUtils.SQLObjectGetId(dr[8]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(dr[0])));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[2]).ToShortDateString());
                        mCol++;
                        mCol++;
                        // When every write runs, the product name, comments, guest and group fill
                        // columns 7 to 10. Account, tax, amount, creator, editor and reason then
                        // fill 11 to 16, and the cancel link goes in 17.
                        if (dr[3] != null) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]).Trim());
                        if (dr[4] != null) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]).Trim());
                        if (dr[5] != null) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[9]).Trim());
                        if (dr[6] != null) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[10]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[14]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[15]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[16]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[17]) != -1 ? DBUtils.SQLObjectGetId(dr[17]).ToString() : "");

                        // Rows that carry a Cancel_TransactionID above zero are coloured red.
                        if (DBUtils.SQLObjectGetId(dr[17]) > 0) mExcelView.setRowFontColor(mRow, Color.Red);

                        // The total adds the negated Amount from result column 13.
                        total = total + DBUtils.SQLObjectGetDecimal(dr[13]);
                    }


                }
                mRow++;
                mExcelView.setRowFontBold(mRow);

                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Corrections/Reversals");
                        mExcelView.setCellValue(mRow, 8, total);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Corrections/Reversals");
                        mExcelView.setCellValue(mRow, 7, total);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Corrections/Reversals");
                    mExcelView.setCellValue(mRow, 13, total);
                }

                // The reversal total is added to mTotal, so the grand total reflects the negated
                // values.
                mTotal = mTotal + total;

            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }

        }

        /// <summary>
        /// Returns the export's reversal clause, or the same clause with AND 1=0 appended when no
        /// transaction has Reversed_MonthEndID equal to pMonthEndID, so that any query using it
        /// gets no rows from that part. mExport must already be set. A failed check is logged under
        /// the export category and then rethrown.
        /// </summary>
        private async Task<string> getReversalsSQLWhere(int pMonthEndID)
        {
            string reversalsWhere = mExport.GetReversalsSQLWhere();
            bool reversedtransactionsFound;

            try
            {
                // TOP 1 is enough here, because only the existence of a reversed row matters.
                DataSet objData1 = await HelperClass.GetDataSet1("SELECT TOP 1 TransactionID FROM SdTransactions WITH (NOLOCK) WHERE Reversed_MonthEndID=" + pMonthEndID.ToString());
                DataTable objData = HelperClass.GetDataSetTable(objData1);

                if (objData.Rows.Count > 0)
                {
                    reversedtransactionsFound = true;
                }
                else
                {
                    reversedtransactionsFound = false;
                }

            }
            catch (Exception e)
            {
                // The error is logged with the active venue before it is rethrown, so the failure
                // is recorded even if the caller swallows the exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Could not check for Month-end reversals", e, false, LordaliaLogCategory.PastelExport);
                throw new Exception("Could not check for Month-end reversals", e);
            }

            // Found reversals leave the clause unchanged, so the section queries pick up the
            // reversed rows.
            if (reversedtransactionsFound)
            {
                return reversalsWhere;
            }
            else
            {
                // 1=0 is always false, so, for example, whereClause2 in getCharges becomes false
                // and only the ordinary clause selects rows.
                return reversalsWhere + " AND 1=0";
            }

        }

        /// <summary>
        /// Reads MonthEndDate for the given ID. When no row matches, the current date is used
        /// instead. If several rows came back, the last one read would win. Failures are rethrown
        /// as "Could not get Month-end Date".
        /// </summary>
        private async Task<DateTime> getMonthEndDate(int pMonthEndID)
        {
            // This default is kept when the month-end ID has no row, so the report still runs and
            // is titled with the current month.
            DateTime monthEndDate = Methods.GetCurrentDate();

            try
            {
                DataSet objData1 = await HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString());
                DataTable objData = HelperClass.GetDataSetTable(objData1);

                foreach (DataRow dr in objData.Rows)
                {
                    monthEndDate = DBUtils.SQLObjectGetDateTime(dr[0]);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get Month-end Date", e);
            }

            return monthEndDate;
        }

        /// <summary>
        /// Turns an invoice ID into cell text. Positive IDs become their digits, while zero and
        /// negative values, such as the -1 that other reads treat as missing, become an empty
        /// string.
        /// </summary>
        private String getInvoiceNumber(int invoiceID)
        {
            if (invoiceID > 0)
            {
                return invoiceID.ToString();
            }
            else
            {
                return "";
            }

        }


    }
}
