/*
 * Builds a month-end posting report: it lists one month-end's transactions by GL code in a
 * spreadsheet view, then converts that view into a ReportModel.
 * GetMonthEndSummarisedByGlCodesReport loads the month-end date and calls RunReport. RunReport
 * writes the column headers, then calls the section writers in a fixed order: charges, levies,
 * expenses, receipts, supplier payments and reversals. Each section builds a SQL query around a
 * WHERE clause taken from an SdlPastelExport, writes its rows and a bold subtotal, and adds that
 * subtotal to a running grand total. All writers share mRow, mCol, mTotal and mExcelView, so they
 * must run one after another on one instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandler = DatabaseHandlers.DatabaseHandler;
using TorteBex.ReportConverter;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using BelraBex;

namespace TorteBex.Month_End
{
    public class MonthEndSummarisedByGlCodes
    {
        /// <summary>
        /// Spreadsheet being written. It is created in GetMonthEndSummarisedByGlCodesReport, then
        /// RunReport assigns a new instance built from the month-end number and month before any
        /// cell is written. That second instance is the one passed to Converter.ConvertFromExcel.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Row cursor, 1-based. Every writer advances it before writing, so each section starts
        /// below whatever came before it. RunReport resets it to 1 on each run.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Column cursor. It moves with mCol++ after each cell and is reset to 1 at the start of
        /// each data row and after the header row.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Grand total across all sections. Each section adds its own subtotal after its rows are
        /// written, and RunReport prints this value at the end unless the active venue is one of
        /// those excluded there.
        /// </summary>
        private decimal mTotal = 0;
        /// <summary>
        /// Chooses between the summarised layout (grouped GL lines) and the detailed layout (one
        /// line per transaction), both in RunReport and in every section writer. Only its initial
        /// value is set in this class.
        /// </summary>
        private bool mSummarised = true;
        /// <summary>
        /// When true, the summarised layout gets an extra Account column and each summarised query
        /// also groups by AccountID. This shifts every column after GL Description one place right.
        /// It is set from pSummarised on each report request.
        /// </summary>
        private bool mGroupAccounts = false;
        /// <summary>
        /// Month-end being reported. It must be assigned before RunReport, which builds the export
        /// filter and sheet title from it.
        /// </summary>
        private int mMonthEndID = -1;
        private DateTime mMonthEndDate = Methods.GetCurrentDate();
        /// <summary>
        /// Venue captured from GarletorCache when the instance is created. Its YearEnd month feeds
        /// the period calculation in RunReport.
        /// </summary>
        private SdlVenueInfoModel mActiveVenue = GarletorCache.ActiveVenue;
        /// <summary>
        /// Posting period number, written in the first column of every summarised data row.
        /// RunReport computes it from the month-end month and the venue's YearEnd month.
        /// </summary>
        private int mPeriod = 1;

        /// <summary>
        /// Supplies the WHERE clause for each section's query. RunReport builds it from the current
        /// month-end ID and date, so every section filters on the same month-end.
        /// </summary>
        private SdlPastelExport mExport;

        /// <summary>
        /// Public entry point. It maps pSummarised onto mGroupAccounts, loads the month-end date,
        /// writes the sheet through RunReport and converts it into a ReportModel. The model gets
        /// the fixed title "Month-end Balance", one sub-header naming the month-end and month, and
        /// a fixed description. Failures from the date lookup or RunReport propagate wrapped in
        /// their own messages.
        /// </summary>
        public async Task<ReportModel> GetMonthEndSummarisedByGlCodesReport(int pMonthEndID, bool pSummarised)
        {
            mExcelView = new ClosedXML("Account Posting Summary");
            // pSummarised only decides whether the summarised layout includes the Account column.
            // The choice between the summarised and detailed layouts is made by mSummarised.
            if (pSummarised)
            {
                mGroupAccounts = true;
            }
            else
            {
                mGroupAccounts = false;
            }


            // The ID is stored before the date lookup and RunReport because both depend on it. The
            // date must be loaded before the sub-header text below is built.
            mMonthEndID = pMonthEndID;
            mMonthEndDate = await getMonthEndDate(mMonthEndID);

            List<string> description = new List<string> { "This report displays all transactions (Sales, Expenses, Payments, Corrections) on the selected Month-end grouped by GL Code." };
            // "MMMM yyyy" renders the full month name and four-digit year in the current culture.
            List<string> subHeaders = new List<string> { "Using Month-end " + mMonthEndID + " - " + mMonthEndDate.ToString("MMMM yyyy") };

            // The sheet must be fully written before conversion. The current date is passed for
            // both date arguments of ConvertFromExcel.
            await RunReport();
            ReportModel _report = Converter.ConvertFromExcel(mExcelView, "Month-end Balance", subHeaders, description, Methods.GetCurrentDate(), Methods.GetCurrentDate(), true);

            return _report;
        }

        /// <summary>
        /// Writes the whole sheet. It resets the cursors and the grand total, builds the export
        /// filter and a fresh sheet, and computes the posting period. It then writes the header row
        /// for the chosen layout, runs the six sections in order and appends the grand total. Any
        /// exception is rethrown as "Could not run posting report" with the original as the inner
        /// exception.
        /// </summary>
        private async Task RunReport()
        {
            try
            {
                // Resetting here lets repeated calls on one instance start at the top with a zero
                // total, rather than appending below the previous run.
                mRow = 1;
                mCol = 1;
                mTotal = 0;
                // Each section asks this object for its WHERE clause, so it must exist before any
                // section runs.
                mExport = new SdlPastelExport(mMonthEndID, mMonthEndDate, false);

                mExcelView = new ClosedXML("Month-end " + mMonthEndID.ToString() + " - " + mMonthEndDate.ToString("MMMM yyyy"));

                // Converts the calendar month into a period counted from the month after the
                // venue's YearEnd month. With YearEnd 2, March gives 3 - 2 = 1, January gives 1 +
                // 12 - 2 = 11 and February gives 12, so the year-end month itself is the last
                // period. With YearEnd 12, every month takes the first branch and the period
                // equals the calendar month.
                if (mMonthEndDate.Month <= mActiveVenue.YearEnd)
                {
                    mPeriod = mMonthEndDate.Month + 12 - mActiveVenue.YearEnd;
                }
                else
                {
                    mPeriod = mMonthEndDate.Month - mActiveVenue.YearEnd;
                }

                // Summarised header: Posting Month, GL Code, GL Description, an optional Account,
                // Quantity, three currency columns and Tax %. Amount (Incl.) lands in column 7
                // without Account and in column 8 with it. Each section total and the grand total
                // are written in that column.
                if (mSummarised)
                {
                    // The header goes on row 2 and row 1 is left unwritten. After one blank row,
                    // the first section heading lands on row 4.
                    mRow = mRow + 1;
                    mExcelView.addRowToColumnHeadersRange(mRow);
                    mExcelView.setRowFontBold(mRow);

                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    // mCol++ writes this column and moves to the next. The header order therefore
                    // fixes the column numbers that the data rows and totals depend on.
                    mExcelView.setCellValue(mRow, mCol++, "Posting Month");

                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "GL Code");

                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "GL Description");

                    // Inserting Account here moves Quantity and every later column one place
                    // right. This is why totals use columns 7 and 8 instead of 6 and 7 when
                    // accounts are grouped.
                    if (mGroupAccounts)
                    {
                        mExcelView.setColWidth(mCol, 20);
                        mExcelView.setCellValue(mRow, mCol++, "Account");
                    }

                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, "Quantity");

                    mExcelView.setColWidth(mCol, 20);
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

                    // Tax % uses a one-decimal number format and, unlike the columns before it,
                    // gets no explicit width.
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Tax %");

                    // Back to column 1 so the first data row of the first section starts at the
                    // left edge.
                    mCol = 1;
                }
                else
                {
                    // Detailed header, one column per transaction field: 13 columns up to Amount,
                    // then users, reason and cancel link, then five Tax %/Tax Amount pairs, 27
                    // columns in all. Account is column 11 and Amount is column 13. Section totals
                    // put their label and value in those two columns.
                    mRow = mRow + 1;
                    mExcelView.addRowToColumnHeadersRange(mRow);
                    mExcelView.setRowFontBold(mRow);

                    mExcelView.setColWidth(mCol, 8);
                    mExcelView.setCellValue(mRow, mCol++, "Folio");

                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setCellValue(mRow, mCol++, "Invoice #");

                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "Created");

                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setCellValue(mRow, mCol++, "Effective Date");

                    mExcelView.setColWidth(mCol, 10);
                    // Only payment rows fill Bank Date. The other sections step over this column.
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

                    // Five percentage and amount pairs follow. Charges fill only the first pair;
                    // levies, expenses and payments fill all five; reversals fill none.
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
                // One blank row goes before each section, and the section advances mRow again for
                // its bold heading. A heading therefore sits two rows below the previous total.
                // For example: header on row 2, blank row 3, Sales heading on row 4, first data
                // row on row 5.
                mRow = mRow + 1;
                await getCharges();

                mRow = mRow + 1;
                await getLevies();

                mRow = mRow + 1;
                await getExpenses();

                mRow = mRow + 1;
                // Payments run twice. The default call lists receipts and the true call lists
                // supplier payments, and their filters cannot select the same transaction.
                await getPayments();

                mRow = mRow + 1;
                await getPayments(true);

                mRow = mRow + 1;
                // Reversals run last. Their amounts are negated in SQL before being added to
                // mTotal.
                await getReversals();

                // For the four venue IDs in this condition, the grand total block is left out; the
                // sections and their subtotals are written either way. The condition reads
                // GarletorCache.ActiveVenue at this point, not mActiveVenue.
                if(GarletorCache.ActiveVenue.VenueID != 16981 && GarletorCache.ActiveVenue.VenueID != 16218 && GarletorCache.ActiveVenue.VenueID != 16082 && GarletorCache.ActiveVenue.VenueID != 17829)
                {
                    // Three advances leave two blank rows below the reversals total and put the
                    // grand total on the third row.
                    mRow = mRow + 1;
                    
                    mRow = mRow + 1;

                    mRow = mRow + 1;
                    mExcelView.setRowFontBold(mRow);
                    // Same column placement as each section total. Summarised: label in the Tax
                    // column, value under Amount (Incl.). Detailed: label under Account, value
                    // under Amount.
                    if (mSummarised)
                    {
                        if (mGroupAccounts)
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

            }
            catch (Exception ex)
            {
                // Wraps any failure from the setup, the export or a section. Section failures
                // arrive already wrapped as "Could not get transactions", so the chain is two
                // levels deep.
                throw new Exception("Could not run posting report", ex);
            }
        }
        /// <summary>
        /// Reads MonthEndDate for the given ID. The ID is an int, so the concatenated SQL holds
        /// only digits and an optional minus sign. With no matching row the current date is
        /// returned; with several rows the last one read wins. Query failures are rethrown as
        /// "Could not get Month-end Date".
        /// </summary>
        private async Task<DateTime> getMonthEndDate(int pMonthEndID)
        {
            // Fallback returned when the query yields no rows.
            DateTime lMonthEndDate = Methods.GetCurrentDate();
            try
            {
                DataSet lDataSet = await HelperClass.GetDataSet1("SELECT MonthEndDate FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString());
                DataTable lTable = HelperClass.GetDataSetTable(lDataSet);
                foreach (DataRow lDataRow in lTable.Rows)
                {
                    lMonthEndDate = DBUtils.SQLObjectGetDateTime(lDataRow[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end Date", ex);

            }
            return lMonthEndDate;
        }
        /// <summary>
        /// Formats an invoice ID for the Invoice # column. Positive IDs print as digits. Zero and
        /// negative values, including -1, which the callers treat as absent, produce an empty cell.
        /// </summary>
        private string getInvoiceNumber(int invoiceID)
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

        /// <summary>
        /// Writes the Sales (Charges) section. It builds a summarised or detailed query over
        /// SdTransactions, filtered by GetChargesSQLWhere and matched to GL codes by ProductID. It
        /// then writes a bold heading, one sheet row per result row and a bold subtotal, and
        /// finally adds that subtotal to mTotal.
        /// </summary>
        private async Task getCharges()
        {
            // Section subtotal. It is kept separate so it can be printed on the section's own
            // total row before being added into mTotal.
            decimal lTotal = 0;

            try
            {
                string lSQLTransactions = "";

                if (mSummarised)
                {
                    // Summarised result indexes: 0 GLAccount, 1 count of non-null Quantity values,
                    // 2 summed Tax1, 3 summed Amount, 4 Tax1Perc. The account name follows at 5
                    // when grouping by account, and the GL description comes last at 5 or 6. The
                    // loop below reads these by position, so adding or reordering a selected
                    // column means updating those indexes and glAccountNumberColumn.
                    lSQLTransactions = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1)),SUM(SdTransactions.Amount)";
                    lSQLTransactions += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        // The account name comes from a subquery correlated on
                        // SdTransactions.AccountID. That is valid under GROUP BY only because the
                        // same mGroupAccounts case adds AccountID to the grouping further down.
                        lSQLTransactions = lSQLTransactions + ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    lSQLTransactions += ",GarletorGLCodes.GLAccountDescription";
                    // The FULL OUTER JOIN keeps transactions whose product has no GL code row;
                    // their null GLAccount prints as Unspecified. Grouping by GL code, description
                    // and Tax1Perc means a GL code charged at two tax rates produces two lines.
                    lSQLTransactions = lSQLTransactions + " FROM GarletorGLCodes WITH (NOLOCK) FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON GarletorGLCodes.ProductID=SdTransactions.ProductID" + mExport.GetChargesSQLWhere() + " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    lSQLTransactions += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        // Needed so the correlated account-name subquery refers to a grouped
                        // column. It also splits each GL line into one line per account.
                        lSQLTransactions += ",SdTransactions.AccountID";
                    }
                    lSQLTransactions += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // Detailed result indexes: 0 InvoiceID (from one non-cancelled invoice link),
                    // 1 DateCreated, 2 DateEffective, 3 product name and description, 4 Comments,
                    // 5 ReservationID, 6 guest, 7 group, 8 account, 9 Tax1, 10 Amount, 11 creating
                    // user, 12 editing user, 13 ChangeReason, 14 Cancel_TransactionID, 15
                    // GLAccount, 16 Tax1Perc, 17 Tax1 again. The GL lookup takes TOP 1, so a
                    // product with several GL code rows still yields one value.
                    lSQLTransactions = "SELECT "
                     + " (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK)"
                      + " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID "
                      + " WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID "
                      + " , SdTransactions.DateCreated "
                      + " , SdTransactions.DateEffective "
                      + " , (SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product "
                      + " , SdTransactions.Comments "
                      + " , SdTransactions.ReservationID "
                      + " , (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest "
                      + " , (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp "
                      + " , (SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account "
                      + " , (SdTransactions.Tax1) "
                      + " , SdTransactions.Amount "
                      + " , (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName "
                      + " , (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser "
                      + " , SdTransactions.ChangeReason "
                      + " , SdTransactions.Cancel_TransactionID "
                     + " ,(SELECT TOP 1 GarletorGLCodes.GLAccount FROM GarletorGLCodes WITH (NOLOCK) WHERE GarletorGLCodes.ProductID = SdTransactions.ProductID) AS GLAccount"
                      + ",SdTransactions.Tax1Perc" 
                       + ",SdTransactions.Tax1" 
                     + " FROM SdTransactions WITH (NOLOCK)" + mExport.GetChargesSQLWhere() + " ORDER BY SdTransactions.ProductID";
                }
                DataSet lDataSet = await HelperClass.GetDataSet1(lSQLTransactions);
                DataTable lDataTable = HelperClass.GetDataSetTable(lDataSet);

                // The heading goes in column 1 in both layouts.
                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Sales (Charges)");
                // This is the index of GLAccountDescription in the summarised result: 5, or 6 when
                // the account-name column comes before it.
                int glAccountNumberColumn = (mGroupAccounts) ? 6 : 5;
                foreach (DataRow lDataRow in lDataTable.Rows)
                {
                    mRow = mRow + 1;
                    // Each result row starts a new sheet row at column 1. The mCol++ sequence
                    // below must match the header order exactly.
                    mCol = 1;

                    // Summarised row: period, GL code, GL description, optional account, count,
                    // then the three amounts and the rate. An empty GL value prints as Unspecified
                    // and a missing account name as Guest.
                    if (mSummarised)
                    {
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(lDataRow[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]) == "" ? "Unspecified": DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]).Trim());
                        if (mGroupAccounts)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[5]) == "" ? "Guest" : DBUtils.SQLObjectGetString(lDataRow[5]).Trim());
                        }
                        // COUNT returns an int and never null, giving 0 for a group whose
                        // quantities are all null, so Convert.ToInt32 can read it directly.
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(lDataRow[1]));
                        // Amount excluding tax is derived rather than queried: summed Amount minus
                        // summed Tax1. For example, Amount 115.00 and Tax1 15.00 give 100.00
                        // excluding, 15.00 tax and 115.00 including.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]) - DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]));
                        // The subtotal adds the including-tax amount at index 3, not the derived
                        // excluding figure.
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[3]);
                        double tax = DBUtils.SQLGetDouble(lDataRow[4]);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                    }
                    else
                    {
                        // Detailed row: ReservationID fills Folio and InvoiceID fills Invoice #.
                        // The cell is blank when either reads as -1 or, for the invoice, any value
                        // of zero or less.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[5]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(lDataRow[0])));
                        // Created uses DateTime.ToString(), which includes the time. Effective
                        // Date uses ToShortDateString(). Both follow the current culture.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[2]).ToShortDateString());
                        // Bank Date is skipped because the charges query does not select it.
                        mCol = mCol + 1;
                        // GLAccount sits at index 15, after the audit fields, so it is read out of
                        // order to fill the GL Code column.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[9]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[10]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[14]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[14]).ToString() : "");
                        // Only the first tax pair is written. The detailed charges query selects
                        // no Tax2 to Tax5 columns, so the remaining header pairs stay empty.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[16]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[17]));
                        
                        // Rows that point at another transaction through Cancel_TransactionID are
                        // shown in red. Values of 0 or -1 leave the row colour unchanged.
                        if (DBUtils.SQLObjectGetId(lDataRow[14]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                        }
                        // The detailed subtotal sums the raw Amount at index 10.
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[10]);
                    }
                }
                // The total row directly follows the last data row. When the query returns nothing
                // it follows the heading, and the subtotal is 0.
                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                // Summarised: label in the Tax column and value under Amount (Incl.), at columns 6
                // and 7, or 7 and 8 with the Account column. Detailed: label under Account (11)
                // and value under Amount (13), leaving Tax empty.
                if (mSummarised)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Sales (Charges)");
                        mExcelView.setCellValue(mRow, 8, lTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Sales (Charges)");
                        mExcelView.setCellValue(mRow, 7, lTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Sales (Charges)");
                    mExcelView.setCellValue(mRow, 13, lTotal);
                }

                // Added only after the whole section has been written. If an exception occurs
                // earlier, mTotal keeps its previous value.
                mTotal = mTotal + lTotal;
            }
            catch (Exception ex)
            {
                // Every section uses this same message, so only the inner exception and stack
                // trace show which section failed.
                throw new Exception("Could not get transactions", ex);
            }
        }

        /// <summary>
        /// Writes the Levies section the same way as getCharges, with three differences. It matches
        /// GL codes by LevyID, takes its filter from GetLeviesSQLWhere, and carries all five tax
        /// percentages. The summarised Tax % and the detailed tax pairs therefore cover five taxes.
        /// </summary>
        private async Task getLevies()
        {
            decimal lTotal = 0;

            try
            {
                string lSQLTransactions = "";

                if (mSummarised)
                {
                    // Summarised result indexes: 0 GLAccount, 1 count, 2 summed Tax1, 3 summed
                    // Amount, 4 to 8 Tax1Perc to Tax5Perc. The account name is at 9 when grouping,
                    // and the GL description at 9 or 10. Grouping on all five percentages gives
                    // one line per distinct combination of rates within a GL code.
                    lSQLTransactions = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1)),SUM(SdTransactions.Amount)";
                    lSQLTransactions += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc"; 
                    if (mGroupAccounts)
                    {
                        lSQLTransactions = lSQLTransactions + ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    lSQLTransactions += ",GarletorGLCodes.GLAccountDescription";
                    lSQLTransactions = lSQLTransactions + " FROM GarletorGLCodes WITH (NOLOCK) FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON GarletorGLCodes.LevyID=SdTransactions.LevyID" + mExport.GetLeviesSQLWhere() + " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    lSQLTransactions += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        lSQLTransactions += ",SdTransactions.AccountID";
                    }
                    lSQLTransactions += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // Detailed indexes 0 to 14 match getCharges, except that 3 is the levy name.
                    // Index 15 is GLAccount, then 16 to 25 alternate TaxNPerc and TaxN for taxes 1
                    // to 5. The GL lookup has no TOP 1, so each LevyID may have at most one GL
                    // code row; SQL Server rejects a scalar subquery that returns several rows.
                    lSQLTransactions = "SELECT "
                     + " (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK)"
                      + " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID "
                      + " WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID "
                      + " , SdTransactions.DateCreated "
                      + " , SdTransactions.DateEffective "
                      + " , (SELECT GarletorLevies.Name FROM GarletorLevies WITH (NOLOCK) WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy "
                      + " , SdTransactions.Comments "
                      + " , SdTransactions.ReservationID "
                      + " , (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest "
                      + " , (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp "
                      + " , (SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account "
                      + " , (SdTransactions.Tax1) "
                      + " , SdTransactions.Amount "
                      + " , (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName "
                      + " , (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser "
                      + " , SdTransactions.ChangeReason "
                      + " , SdTransactions.Cancel_TransactionID "
                     + " ,(SELECT GarletorGLCodes.GLAccount FROM GarletorGLCodes WITH (NOLOCK) WHERE GarletorGLCodes.LevyID = SdTransactions.LevyID) AS GLAccount"
                      + ",SdTransactions.Tax1Perc" 
                       + ",SdTransactions.Tax1" 
                       + ",SdTransactions.Tax2Perc" 
                       + ",SdTransactions.Tax2" 
                       + ",SdTransactions.Tax3Perc" 
                       + ",SdTransactions.Tax3" 
                       + ",SdTransactions.Tax4Perc" 
                       + ",SdTransactions.Tax4" 
                       + ",SdTransactions.Tax5Perc" 
                       + ",SdTransactions.Tax5" 
                     + " FROM SdTransactions WITH (NOLOCK)" + mExport.GetLeviesSQLWhere() + " ORDER BY SdTransactions.LevyID";
                }
                DataSet lDataSet = await HelperClass.GetDataSet1(lSQLTransactions); 
                DataTable lDataTable = HelperClass.GetDataSetTable(lDataSet);

                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Levies");

                // Index of GLAccountDescription in the summarised result: 9, or 10 when the
                // account name comes before it.
                int glAccountNumberColumn = (mGroupAccounts) ? 10 : 9;
                foreach (DataRow lDataRow in lDataTable.Rows)
                {
                    mRow = mRow + 1;
                    mCol = 1;

                    if (mSummarised)
                    {
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(lDataRow[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]).Trim());
                        if (mGroupAccounts)
                        {
                            // With grouping, the account name sits at index 9, just after the five
                            // percentages.
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[9]) == "" ? "Guest" : DBUtils.SQLObjectGetString(lDataRow[9]).Trim());
                        }
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(lDataRow[1]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]) - DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]));
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[3]);
                       
                        // Tax % shows the first positive rate from Tax1Perc to Tax5Perc. For
                        // example, rates 0, 0, 15, 0, 0 show 15. If all five are zero or negative,
                        // Tax5Perc is shown unchanged.
                        double tax = DBUtils.SQLGetDouble(lDataRow[4]);
                        // add tax
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[5]);
                        }
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[6]);
                        }
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[7]);
                        }
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[8]);
                        }
                        mExcelView.setCellValue(mRow, mCol++, tax);
               
                    }
                    else
                    {
                        // Same detailed mapping as charges: Bank Date is skipped, GL Code comes
                        // from index 15, and all five tax pairs fill the last ten columns.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[5]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(lDataRow[0])));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[2]).ToShortDateString());
                        mCol = mCol + 1;
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[9]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[10]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[14]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[14]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[16]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[17]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[18]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[19]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLGetDouble(lDataRow[20]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLObjectGetDecimal(lDataRow[21]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLGetDouble(lDataRow[22]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[23]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[24]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLObjectGetDecimal(lDataRow[25]));

                        // Red marks rows with a positive Cancel_TransactionID, as in getCharges.
                        if (DBUtils.SQLObjectGetId(lDataRow[14]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                        }
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[10]);
                    }
                }
                // The total row uses the same column placement as the charges total.
                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                if (mSummarised)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Levies");
                        mExcelView.setCellValue(mRow, 8, lTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Levies");
                        mExcelView.setCellValue(mRow, 7, lTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Levies");
                    mExcelView.setCellValue(mRow, 13, lTotal);
                }
                // The levies subtotal joins mTotal only after every row is written.
                mTotal = mTotal + lTotal;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get transactions", ex);
            }
        }

        /// <summary>
        /// Writes the Cost of Sales (Expenses) section. It has the same shape as getLevies, except
        /// that transactions are matched to GL codes by ExpenseTypeID, detail index 3 is the
        /// expense type name, and the filter comes from GetExpensesSQLWhere.
        /// </summary>
        private async Task getExpenses()
        {
            decimal lTotal = 0;

            try
            {
                string lSQLTransactions = "";

                if (mSummarised)
                {
                    // Same selected columns and order as the levies query, so the loop below reads
                    // the same indexes.
                    lSQLTransactions = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1)),SUM(SdTransactions.Amount)";
                    lSQLTransactions += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        lSQLTransactions = lSQLTransactions + ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    lSQLTransactions += ",GarletorGLCodes.GLAccountDescription";
                    // The FULL OUTER JOIN on ExpenseTypeID keeps expense transactions without a GL
                    // code row; they print as Unspecified.
                    lSQLTransactions = lSQLTransactions + " FROM GarletorGLCodes WITH (NOLOCK) FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON GarletorGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID" + mExport.GetExpensesSQLWhere() + " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    lSQLTransactions += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        lSQLTransactions += ",SdTransactions.AccountID";
                    }
                    lSQLTransactions += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // This GL lookup also has no TOP 1, so each ExpenseTypeID may have at most one
                    // GL code row. Index 3 is the expense type name and 16 to 25 hold the five tax
                    // pairs.
                    lSQLTransactions = "SELECT "
                     + " (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK)"
                      + " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID "
                      + " WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID "
                      + " , SdTransactions.DateCreated "
                      + " , SdTransactions.DateEffective "
                      + " , (SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense "
                      + " , SdTransactions.Comments "
                      + " , SdTransactions.ReservationID "
                      + " , (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest "
                      + " , (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp "
                      + " , (SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account "
                      + " , (SdTransactions.Tax1) "
                      + " , SdTransactions.Amount "
                      + " , (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName "
                      + " , (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser "
                      + " , SdTransactions.ChangeReason "
                      + " , SdTransactions.Cancel_TransactionID "
                     + " ,(SELECT GarletorGLCodes.GLAccount FROM GarletorGLCodes WITH (NOLOCK) WHERE GarletorGLCodes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS GLAccount"
                      + ",SdTransactions.Tax1Perc" 
                       + ",SdTransactions.Tax1" 
                       + ",SdTransactions.Tax2Perc" 
                       + ",SdTransactions.Tax2" 
                       + ",SdTransactions.Tax3Perc" 
                       + ",SdTransactions.Tax3" 
                       + ",SdTransactions.Tax4Perc" 
                       + ",SdTransactions.Tax4" 
                       + ",SdTransactions.Tax5Perc" 
                       + ",SdTransactions.Tax5" 
                     + " FROM SdTransactions WITH (NOLOCK)" + mExport.GetExpensesSQLWhere() + " ORDER BY SdTransactions.ExpenseTypeID";
                }
                DataSet lDataSet = await HelperClass.GetDataSet1(lSQLTransactions);
                DataTable lDataTable = HelperClass.GetDataSetTable(lDataSet);

                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Cost of Sales (Expenses)");
                // Position of the description in the summarised result: 9, or 10 with the account
                // column.
                int glAccountNumberColumn = (mGroupAccounts) ? 10 : 9;

                foreach (DataRow lDataRow in lDataTable.Rows)
                {
                    mRow = mRow + 1;
                    mCol = 1;

                    if (mSummarised)
                    {
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(lDataRow[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]).Trim());
                        if (mGroupAccounts)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[9]) == "" ? "Guest" : DBUtils.SQLObjectGetString(lDataRow[9]).Trim());
                        }
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(lDataRow[1]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]) - DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]));
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[3]);

                        // Same first-positive-rate fallback as in getLevies.
                        double tax = DBUtils.SQLGetDouble(lDataRow[4]);
                        // add tax
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[5]);
                        }
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[6]);
                        }
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[7]);
                        }
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[8]);
                        }
                        mExcelView.setCellValue(mRow, mCol++, tax);
                    }
                    else
                    {
                        // Detailed mapping identical to levies, including the skipped Bank Date
                        // column.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[5]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(lDataRow[0])));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[2]).ToShortDateString());
                        mCol = mCol + 1;
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[9]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[10]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[14]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[14]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[16]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[17]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[18]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[19]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLGetDouble(lDataRow[20]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLObjectGetDecimal(lDataRow[21]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLGetDouble(lDataRow[22]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[23]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[24]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLObjectGetDecimal(lDataRow[25]));
                        if (DBUtils.SQLObjectGetId(lDataRow[14]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                        }
                        // The expenses subtotal adds Amount as stored, with no sign change.
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[10]);
                    }
                }
                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                if (mSummarised)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Cost of Sales (Expenses)");
                        mExcelView.setCellValue(mRow, 8, lTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Cost of Sales (Expenses)");
                        mExcelView.setCellValue(mRow, 7, lTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Cost of Sales (Expenses)");
                    mExcelView.setCellValue(mRow, 13, lTotal);
                }
                mTotal = mTotal + lTotal;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get transactions", ex);
            }
        }

        /// <summary>
        /// Writes one payments section and is called twice by RunReport. With pIsSupplierPayment
        /// false it lists receipts; with true it lists supplier payments. The heading changes to
        /// match, but the total label stays "Total Payments". GL codes are matched by
        /// PaymentTypeID. Unlike the other detailed queries, this one selects BankDate, which moves
        /// the later indexes along by one.
        /// </summary>
        private async Task getPayments(bool pIsSupplierPayment = false)
        {
            decimal lTotal = 0;

            try
            {
                string lSQLTransactions = "";

                if (mSummarised)
                {
                    lSQLTransactions = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1)),SUM(SdTransactions.Amount)";
                    lSQLTransactions += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        lSQLTransactions = lSQLTransactions + ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    lSQLTransactions += ",GarletorGLCodes.GLAccountDescription";
                    // The extra condition is appended with AND, so GetPaymentsSQLWhere must return
                    // a clause that already begins the WHERE. It comes before GROUP BY, so it
                    // filters transactions, not groups.
                    lSQLTransactions = lSQLTransactions + " FROM GarletorGLCodes WITH (NOLOCK) FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON GarletorGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID" + mExport.GetPaymentsSQLWhere();
                    // Receipts keep every transaction whose PaymentTypeID is not 20, plus type 20
                    // when an SxInvoiceTransaction row links it to an invoice. The supplier call
                    // keeps only type 20 with no such link. A transaction meets at most one
                    // condition, so none appears in both sections. Rows with a null PaymentTypeID
                    // fail both comparisons and appear in neither. This link check ignores
                    // IsCancelled, unlike the InvoiceID column.
                    if (!pIsSupplierPayment)
                    {
                        lSQLTransactions += " AND  ((SdTransactions.PaymentTypeID <> 20) OR ((SdTransactions.PaymentTypeID = 20) AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))";
                    }
                    else
                    {
                        lSQLTransactions +=" AND  ((SdTransactions.PaymentTypeID = 20) AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))";
                    }
                    lSQLTransactions += " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    lSQLTransactions += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        lSQLTransactions += ",SdTransactions.AccountID";
                    }
                    lSQLTransactions += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // Detailed indexes match getLevies up to 14. Then 15 is BankDate, 16
                    // GLAccount, and 17 to 26 the five TaxNPerc/TaxN pairs. The GL lookup has no
                    // TOP 1, so each PaymentTypeID may have at most one GL code row.
                    lSQLTransactions = "SELECT "
                     + " (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK)"
                      + " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID "
                      + " WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID "
                      + " , SdTransactions.DateCreated "
                      + " , SdTransactions.DateEffective "
                      + " , (SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) AS Payment "
                      + " , SdTransactions.Comments "
                      + " , SdTransactions.ReservationID "
                      + " , (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest "
                      + " , (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp "
                      + " , (SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account "
                      + " , (SdTransactions.Tax1) "
                      + " , SdTransactions.Amount "
                      + " , (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName "
                      + " , (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser "
                      + " , SdTransactions.ChangeReason "
                      + " , SdTransactions.Cancel_TransactionID "
                      + " , SdTransactions.BankDate "
                     + " ,(SELECT GarletorGLCodes.GLAccount FROM GarletorGLCodes WITH (NOLOCK) WHERE GarletorGLCodes.PaymentTypeID = SdTransactions.PaymentTypeID) AS GLAccount"
                      + ",SdTransactions.Tax1Perc" 
                       + ",SdTransactions.Tax1" 
                       + ",SdTransactions.Tax2Perc" 
                       + ",SdTransactions.Tax2" 
                       + ",SdTransactions.Tax3Perc" 
                       + ",SdTransactions.Tax3" 
                       + ",SdTransactions.Tax4Perc" 
                       + ",SdTransactions.Tax4" 
                       + ",SdTransactions.Tax5Perc" 
                       + ",SdTransactions.Tax5" 
                     + " FROM SdTransactions WITH (NOLOCK)" + mExport.GetPaymentsSQLWhere();
                    // Same receipt/supplier split as the summarised query, placed after the WHERE
                    // clause and before ORDER BY.
                    if (!pIsSupplierPayment)
                    {
                        lSQLTransactions += " AND  ((SdTransactions.PaymentTypeID <> 20) OR ((SdTransactions.PaymentTypeID = 20) AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))";
                    }
                    else
                    {
                        lSQLTransactions += " AND  ((SdTransactions.PaymentTypeID = 20) AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))";
                    }

                    lSQLTransactions += " ORDER BY SdTransactions.PaymentTypeID";
                }
                DataSet lDataSet = await HelperClass.GetDataSet1(lSQLTransactions);
                DataTable lDataTable = HelperClass.GetDataSetTable(lDataSet);

                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, pIsSupplierPayment ? "Payments (Suppliers)" : "Payments (Receipts)");
                // Payment summarised columns follow the levies layout, so the description is at 9
                // or 10.
                int glAccountNumberColumn = (mGroupAccounts) ? 10 : 9;

                foreach (DataRow lDataRow in lDataTable.Rows)
                {
                    mRow = mRow + 1;
                    mCol = 1;

                    if (mSummarised)
                    {
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(lDataRow[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]) == "" ? "Unspecified": DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]).Trim());
                        if (mGroupAccounts)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[9]) == "" ? "Guest" : DBUtils.SQLObjectGetString(lDataRow[9]).Trim());
                        }
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(lDataRow[1]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]) - DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]));
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[3]);

                        // Same first-positive-rate fallback as in getLevies.
                        double tax = DBUtils.SQLGetDouble(lDataRow[4]);
                        // add tax
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[5]);
                        }
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[6]);
                        }
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[7]);
                        }
                        if (tax <= 0)
                        {
                            tax = DBUtils.SQLGetDouble(lDataRow[8]);
                        }
                        mExcelView.setCellValue(mRow, mCol++, tax);
                    }
                    else
                    {
                        // Payments are the only section that fills Bank Date, from index 15. GL
                        // Code therefore comes from 16 and the tax pairs from 17 to 26.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[5]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(lDataRow[0])));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[2]).ToShortDateString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[15]).ToShortDateString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[16]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[9]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[10]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[14]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[14]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[17]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[18]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[19]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[20]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLGetDouble(lDataRow[21]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLObjectGetDecimal(lDataRow[22]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLGetDouble(lDataRow[23]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[24]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLGetDouble(lDataRow[25]));
                        mExcelView.setCellValue(mRow, mCol++,  DBUtils.SQLObjectGetDecimal(lDataRow[26]));
                        if (DBUtils.SQLObjectGetId(lDataRow[14]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                        }
                        // The payment subtotal sums Amount at index 10, as in the other
                        // non-reversal sections.
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[10]);
                    }
                }

                // Receipts and supplier payments share the label "Total Payments"; only the
                // heading above tells them apart.
                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                if (mSummarised)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Payments");
                        mExcelView.setCellValue(mRow, 8, lTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Payments");
                        mExcelView.setCellValue(mRow, 7, lTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Payments");
                    mExcelView.setCellValue(mRow, 13, lTotal);
                }
                mTotal = mTotal + lTotal;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get transactions", ex);
            }

        }

        private async Task getReversals()
        {
            decimal lTotal = 0;

            try
            {
                string lSQLTransactions = "";

                if (mSummarised)
                {
                    // The sums are multiplied by -1. A reversed 115.00 charge with 15.00 tax
                    // therefore shows -100.00 excluding, -15.00 tax and -115.00 including, and
                    // lowers the grand total. Indexes: 0 GLAccount, 1 count, 2 negated tax, 3
                    // negated amount, 4 Tax1Perc; the account name is at 5 when grouping and the
                    // description at 5 or 6.
                    lSQLTransactions = "SELECT GLAccount,COUNT(SdTransactions.Quantity),(SUM(SdTransactions.Tax1) * -1),(SUM(SdTransactions.Amount) * -1)";
                    lSQLTransactions += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        lSQLTransactions = lSQLTransactions + ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    lSQLTransactions += ",GarletorGLCodes.GLAccountDescription";
                    // A GL code row and a transaction join when any one of the four keys is equal.
                    // A transaction that matches several GL code rows contributes to each of their
                    // groups.
                    lSQLTransactions = lSQLTransactions + " FROM GarletorGLCodes WITH (NOLOCK) FULL OUTER JOIN SdTransactions WITH (NOLOCK) ON GarletorGLCodes.ProductID=SdTransactions.ProductID OR " +
                        " GarletorGLCodes.LevyID=SdTransactions.LevyID OR " +
                        " GarletorGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID OR " +
                        " GarletorGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID" + mExport.GetReversalsSQLWhere() + " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    lSQLTransactions += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        lSQLTransactions += ",SdTransactions.AccountID";
                    }
                    lSQLTransactions += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // Detailed indexes: 0 InvoiceID, 1 DateCreated, 2 DateEffective, 3 to 6 the
                    // product, levy, payment type and expense type names, 7 Comments, 8
                    // ReservationID, 9 guest, 10 group, 11 account, 12 negated Tax1, 13 negated
                    // Amount, 14 creating user, 15 editing user, 16 ChangeReason, 17
                    // Cancel_TransactionID. No GL code or tax-percentage columns are selected.
                    lSQLTransactions = "SELECT "
                      + "(SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) " 
                      + "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID "
                      + "WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID "
                      + ", SdTransactions.DateCreated "
                      + ", SdTransactions.DateEffective "
                      + ", (SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product "
                      + ", (SELECT GarletorLevies.Name FROM GarletorLevies WITH (NOLOCK) WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy "
                      + ", (SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) AS Payment "
                      + ", (SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense "
                      + ", SdTransactions.Comments "
                      + ", SdTransactions.ReservationID "
                      + ", (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS con WITH (NOLOCK) WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest "
                      + ", (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp "
                      + ", (SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account "
                      + ", (SdTransactions.Tax1 * -1) "
                      + ", (SdTransactions.Amount * -1) "
                      + ", (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName "
                      + ", (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser "
                      + ", SdTransactions.ChangeReason "
                      + ", SdTransactions.Cancel_TransactionID "
                      + " FROM SdTransactions WITH (NOLOCK)" + mExport.GetReversalsSQLWhere() + " ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";
                }

                // The only parameterised query in this class. @DateChanged carries mMonthEndDate
                // as a DateTime. The SQL text built here does not name it, so it is there for the
                // clause returned by GetReversalsSQLWhere.
                List<DBParam> lParams = new List<DBParam>();
                DBParam lParam = new DBParam();
                lParam.Name = "@DateChanged";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mMonthEndDate;
                lParams.Add(lParam);

                DataSet lDataSet = await HelperClass.GetDataSet2(lSQLTransactions, lParams);
                DataTable lDataTable = HelperClass.GetDataSetTable(lDataSet);

                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Corrections/Reversals for transactions recorded on previous month-end");
                // The description is at 5 or 6, as in getCharges, because reversals also select a
                // single tax percentage.
                int glAccountNumberColumn = (mGroupAccounts) ? 6 : 5;

                foreach (DataRow lDataRow in lDataTable.Rows)
                {
                    mRow = mRow + 1;
                    mCol = 1;
                    // Reset for each row. Only the summarised branch sets it, from Tax1Perc, with
                    // no fallback to the other rates.
                    double tax = 0;
                    if (mSummarised)
                    {
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[0]) == "" ? "Unspecified" : DBUtils.SQLObjectGetString(lDataRow[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]) == "" ? "Unspecified": DBUtils.SQLObjectGetString(lDataRow[glAccountNumberColumn]).Trim());
                        tax = DBUtils.SQLGetDouble(lDataRow[4]);
                        if (mGroupAccounts)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[5]) == "" ? "Guest" : DBUtils.SQLObjectGetString(lDataRow[5]).Trim());
                        }
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(lDataRow[1]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]) - DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[3]));
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[3]);
                    }
                    else
                    {
                        // Folio comes from ReservationID at index 8, because the four type-name
                        // columns at 3 to 6 move the later fields along.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[8]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[8]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, getInvoiceNumber(DBUtils.SQLObjectGetId(lDataRow[0])));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[2]).ToShortDateString());
                        // Bank Date and GL Code are both skipped, so the next write lands in
                        // Product Code (column 7). Product Code, Description, Guest and Group come
                        // from indexes 3, 7, 9 and 10, and Account through Cancel LinkID from 11
                        // to 17. The tax pair columns stay empty.
                        mCol = mCol + 1;
                        mCol = mCol + 1;

                        if (lDataRow[3] != null)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[3]).Trim());
                        }
                        if (lDataRow[4] != null)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[7]).Trim());
                        }
                        if (lDataRow[5] != null)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[9]).Trim());
                        }
                        if (lDataRow[6] != null)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[10]).Trim());
                        }
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[14]).Trim());
                        // The editing user and the reason are written without Trim, unlike the
                        // other text fields.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[15]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDataRow[16]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDataRow[17]) != -1 ? DBUtils.SQLObjectGetId(lDataRow[17]).ToString() : "");
                        if (DBUtils.SQLObjectGetId(lDataRow[17]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                        }
                        // The detailed subtotal adds the negated Amount at index 13.
                        lTotal = lTotal + DBUtils.SQLObjectGetDecimal(lDataRow[13]);
                    }
                }
                // Same total placement as the other sections. The label reads "Total
                // Corrections/Reversals".
                mRow = mRow + 1;
                mExcelView.setRowFontBold(mRow);
                if (mSummarised)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Corrections/Reversals");
                        mExcelView.setCellValue(mRow, 8, lTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Corrections/Reversals");
                        mExcelView.setCellValue(mRow, 7, lTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Corrections/Reversals");
                    mExcelView.setCellValue(mRow, 13, lTotal);
                }
                // Added last, after both payment sections, just before RunReport prints the grand
                // total.
                mTotal = mTotal + lTotal;
            }
            catch (Exception ex)
            {
                // Wrapped with the same message as the other sections.
                throw new Exception("Could not get transactions", ex);
            }
        }
    }
}
