/*
 * Builds the day-end reconciliation report for one sales recon as a spreadsheet and returns it as
 * a ReportModel. doDayEnd first runs CheckReversals, which updates SdTransactions, then reads the
 * recon date and builds mExport, whose WHERE clauses and ReconID drive every query. It then calls
 * the section methods (charges, levies, returns, expenses, payments and optionally reversals) in a
 * fixed order. Those methods share the mRow/mCol cursor and add their totals into the day-end
 * running fields, so they only give correct output when called in that order after the fields are
 * reset. Summarised mode writes one grouped line per product, levy, expense or payment type, while
 * detailed mode lists each transaction with user, edit and cancellation columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Day_End
{
    public class DayEnd
    {

        /// <summary>
        /// Accounting period of the day-end date, counted from the month after the venue's YearEnd
        /// month. doDayEnd recomputes it on every run; nothing else in this class reads it.
        /// </summary>
        int mPeriod = 1;

        private ReportBuilder mBuilder;
        /// <summary>
        /// Initialised once when the instance is constructed, so the field keeps the venue object
        /// that GarletorCache.ActiveVenue returned at that time. doDayEnd reads its YearEnd.
        /// </summary>
        private SdlVenueInfoModel mActiveVenue = GarletorCache.ActiveVenue;
        private DateTime mReconDate;
        /// <summary>
        /// Day-end running totals (this field and the three below). doDayEnd zeroes them before any
        /// section runs, and each section method adds its own local totals on return. mTotalExcl,
        /// mTotalTax and mTotal feed the final Day-end Total row.
        /// </summary>
        private decimal mTotalQty;
        private decimal mTotalExcl;
        private decimal mTotalTax;
        private decimal mTotal;
        /// <summary>
        /// Supplies the recon-specific SQL filters (charges, levies, expenses, payments, reversals)
        /// and the ReconID compared against Reversed_SalesReconID. Every query in the section
        /// methods depends on it, so it must be built in doDayEnd before the first section runs.
        /// </summary>
        private SdlPastelExport mExport;
        /// <summary>
        /// Sheet being filled. doDayEnd replaces it on every run, so an instance reused for a
        /// second day-end starts a fresh sheet rather than appending.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Shared write cursor (column here, row below). Each section method moves mRow forward
        /// before writing a row. A section therefore starts one row below wherever the previous
        /// caller left mRow, and blank lines between sections come from extra increments by the
        /// caller.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Excel number format taken from the sheet in doDayEnd and applied to every currency cell
        /// that gets an explicit format.
        /// </summary>
        private string mCurrencyFormat = string.Empty;
        /// <summary>
        /// Cash-balance inputs for printCashAndPayoutTotal (this field and the next). Detailed
        /// getPayments adds to mPayoutsTotal only in supplier-payment calls and to mCashTotal only
        /// in the other calls. Both are reset at the top of doDayEnd.
        /// </summary>
        private decimal mPayoutsTotal = 0;
        private decimal mCashTotal = 0;

        #region Async methods

        /// <summary>
        /// Produces the report for recon pReconID. It resets state, repairs duplicate
        /// cancellations, lays out the columns for the chosen mode, and runs the sections top to
        /// bottom. It then prints cash and payout totals, writes the overall Day-end Total and
        /// converts the sheet. Any exception inside, including one from the database update in
        /// CheckReversals, reaches the caller wrapped with "Could not run Day-end" as the outer
        /// message.
        /// </summary>
        public async Task<ReportModel> doDayEnd(int pReconID, bool pSummarised)
        {
            // The cash and payout fields are cleared before anything else. Otherwise a second call
            // on the same instance would carry the previous run's balances into
            // printCashAndPayoutTotal.
            mPayoutsTotal = 0;
            mCashTotal = 0;
            try
            {
                //First do Month-end reversal check
                await CheckReversals();

                // The recon date must be known before mExport and the period are built, because
                // both use it. If the recon has no row, the current date is used instead (see
                // getDayEndDate).
                mReconDate = await getDayEndDate(pReconID);

                // Sections write from row 2 onward, because each one increments mRow before its
                // first write. In summarised mode, row 1 holds the column header line.
                mRow = 1;
                mCol = 1;
                mTotalQty = 0;
                mTotalExcl = mTotalTax = mTotal = 0;
                // A fresh export helper per run binds all section queries to this ReconID and
                // date; the reversal sign checks compare row values with mExport.ReconID.
                mExport = new SdlPastelExport(pReconID, mReconDate, true);
                // A recon ID of -2 is shown as 0 in the sheet title, and the same substitution is
                // repeated for the converted report title.
                mExcelView = new ClosedXML("Day-end No: " + (pReconID == -2 ? 0 : pReconID));
                mCurrencyFormat = mExcelView.getCurrencyFormat();

                #region Get Current Period

                // Period counts months after the year-end month. With YearEnd = 2, a March date
                // gives 3 - 2 = 1, and a January date (1 <= 2) gives 1 + 12 - 2 = 11. A date in
                // the YearEnd month itself gives 12.
                if (mReconDate.Month <= mActiveVenue.YearEnd)
                    mPeriod = mReconDate.Month + 12 - mActiveVenue.YearEnd;
                else
                    mPeriod = mReconDate.Month - mActiveVenue.YearEnd;

                #endregion

                // With this flag true, reversed rows are merged into each section's own query with
                // their amounts negated. The separate getReversals blocks guarded by
                // !pInclReversalsInSection are then skipped in both modes.
                bool pInclReversalsInSection = true;
                if (pSummarised)
                {
                    //Columns header
                    mExcelView.setColWidth(mCol, 20); mExcelView.setCellValue(mRow, mCol++, "Code");
                    // Summarised columns: Code (1), Qty (2), Amount Excl (3), Tax (4), Amount Incl
                    // (5). The numeric columns are right-aligned. The header is written on row 1,
                    // and mCol is reset after it because each header call advances it.
                    mExcelView.setColWidth(mCol, 15); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setCellValue(mRow, mCol++, "Qty");
                    mExcelView.setColWidth(mCol, 19); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setCellValue(mRow, mCol++, "Amount Excl");
                    mExcelView.setColWidth(mCol, 15); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setCellValue(mRow, mCol++, "Tax");
                    mExcelView.setColWidth(mCol, 19); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setCellValue(mRow, mCol++, "Amount Incl");
                    // Moves below the header and back to column 1. Each section method also sets
                    // mCol per row, so the reset mainly keeps the cursor consistent.
                    mCol = 1; mRow++;

                    //Sales
                    await getCharges(true, pInclReversalsInSection);
                    // Only runs when reversals are kept out of the sections; with the flag as set
                    // above it is skipped, as are the matching checks after levies, returns and
                    // expenses.
                    if (!pInclReversalsInSection)
                        await getReversals(true, ReversalTypes.Charges);
                    mRow++;

                    //Levies
                    await getLevies(true, pInclReversalsInSection);
                    if (!pInclReversalsInSection)
                        await getReversals(true, ReversalTypes.Levies);
                    mRow++;

                    //Returns
                    await getReturns(true, pInclReversalsInSection);
                    if (!pInclReversalsInSection)
                        await getReversals(true, ReversalTypes.Charges);

                    mRow++;

                    //Expenses
                    await getExpenses(true, pInclReversalsInSection);
                    if (!pInclReversalsInSection)
                        await getReversals(true, ReversalTypes.Expenses);
                    // Two blank rows separate the sales-type sections from the receipts and
                    // payments area.
                    mRow++; mRow++;

                    //Receipts & Payments Columns Header
                    mCol = 2;
                    // Column headers for the summarised payment block (Qty, Amount, Adjustment,
                    // Total) go in columns 2 to 5, where getPayments writes its amount, reversal
                    // adjustment and net figures.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");
                    mExcelView.setCellValue(mRow, mCol++, "Amount");
                    mExcelView.setCellValue(mRow, mCol++, "Adjustment");
                    // mRow is decremented after the last header cell. The mRow++ at the start of
                    // summarised getPayments then lands back on this row, so the section title in
                    // column 1 shares the row with these headers.
                    mExcelView.setCellValue(mRow--, mCol++, "Total");

                    //Receipts & Supplier Payments
                    await getPayments(true, false);
                    // After the summarised receipts block, the detailed listing for the same
                    // (non-supplier) payments follows. That detailed call is the one that feeds
                    // mCashTotal and the day-end totals.
                    mRow++; mCol = 1;

                    //Payments
                    await getPayments(false, false, true);
                    // Two blank rows, then the same header-and-title arrangement repeats for the
                    // supplier-payment pair of blocks.
                    mRow++; mRow++;

                    //Receipts & Supplier Payments Columns Header
                    mCol = 2;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");
                    mExcelView.setCellValue(mRow, mCol++, "Amount");
                    mExcelView.setCellValue(mRow, mCol++, "Adjustment");
                    // Same decrement as the first payment header, so the supplier section title
                    // lands beside these column headers.
                    mExcelView.setCellValue(mRow--, mCol++, "Total");

                    //Supplier Payments
                    await getPayments(true, true);
                    // The detailed supplier-payment call that follows adds to mPayoutsTotal and
                    // the day-end totals; the summarised one just above does not.
                    mRow++; mCol = 1;

                    //Payments
                    await getPayments(false, true, true);

                    // Prints the cash and payout totals gathered by the two detailed getPayments
                    // calls. The summarised payment blocks in this mode add nothing to them.
                    printCashAndPayoutTotal();
                }
                else
                {
                    // Detailed mode sets widths for 19 columns. That covers the widest row layout:
                    // nine descriptive columns, three amounts, then forex or user columns and the
                    // reversal columns up to column 18 or 19.
                    mExcelView.setColWidth(mCol++, 13);
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 8);
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 15);
                    mExcelView.setColWidth(mCol++, 15);
                    mExcelView.setColWidth(mCol++, 18);
                    mExcelView.setColWidth(mCol++, 14);
                    mExcelView.setColWidth(mCol++, 14);
                    mExcelView.setColWidth(mCol++, 14);
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColWidth(mCol++, 20);

                    //Sales
                    await getCharges(false, pInclReversalsInSection);
                    // One blank row between consecutive detailed sections. Each section method
                    // then adds its own increment before its title.
                    mRow++;

                    //Levies
                    await getLevies(false, pInclReversalsInSection);
                    mRow++;

                    //Returns
                    await getReturns(false, pInclReversalsInSection);
                    mRow++;

                    //Expenses
                    await getExpenses(false, pInclReversalsInSection);
                    mRow++;

                    //Receipts & Supplier Payments
                    await getPayments(false, false, pInclReversalsInSection);
                    // The second detailed payments call below handles supplier payments, so
                    // mPayoutsTotal is filled only after it returns.
                    mRow++;

                    //Payments
                    await getPayments(false, true, pInclReversalsInSection);

                    // Cash and payout totals are printed after both payment sections, so they
                    // include every user block from each.
                    printCashAndPayoutTotal();

                    //Reversals at the bottom
                    if (!pInclReversalsInSection)
                    {
                        // Only reached when reversals are kept out of the sections; it lists every
                        // reversal type in one block at the bottom.
                        mRow++;
                        await getReversals(false);
                    }
                }

                // Three blank rows before the overall total.
                mRow++;
                mRow++;
                mRow++;

                mExcelView.setRowFontBold(mRow);
                // The Day-end Total sits in columns 9 to 12, the detailed layout's label and
                // amount columns, in both modes. In summarised mode it therefore stands to the
                // right of the 3-to-5 amount columns used there. mTotalQty is accumulated but not
                // printed.
                mExcelView.setCellValue(mRow, 9, "Day-end Total");
                mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 10, mTotalExcl);
                mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 11, mTotalTax);
                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 12, mTotal);

                mExcelView.setPageOrientation(true);
                // Converts the finished sheet with an empty string list and mReconDate as both
                // start and end date. Any sheet settings must be made before this call to appear
                // in the returned ReportModel.
                return Converter.ConvertFromExcel(mExcelView, "Day-end No: " + (pReconID == -2 ? 0 : pReconID), new List<string>(), mReconDate, mReconDate);
            }
            catch (Exception e)
            {
                // Rewraps every failure, including the already wrapped "Could not get
                // transactions" errors from the sections, so callers see one outer message with
                // the cause in InnerException.
                throw new Exception("Could not run Day-end", e);
            }
        }

        /// <summary>
        /// Appends three bold rows in columns 10 (label) and 12 (amount): Cash Total, Payout Total,
        /// and a Cash Balance formula. It writes at and below mRow and leaves mRow on the row after
        /// the formula.
        /// </summary>
        private void printCashAndPayoutTotal()
        {
            int cashBalanceHeaderRow = 0;
            int cashBalanceTotalRow = 0;
            int cashBalanceCategoryCol = 10;
            int cashBalanceAmountCol = 12;

            // Two blank rows separate these totals from the last payment section.
            mRow++;
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, cashBalanceCategoryCol, "Cash Total");
            mExcelView.setCellFormat(mRow, cashBalanceAmountCol, mCurrencyFormat);
            mExcelView.setCellValue(mRow, cashBalanceAmountCol, mCashTotal);
            // The two rows are remembered so the balance formula can reference the cells rather
            // than a value computed in C#. If either cell is edited in the sheet, the balance then
            // follows.
            cashBalanceHeaderRow = mRow;
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, cashBalanceCategoryCol, "Payout Total");
            mExcelView.setCellFormat(mRow, cashBalanceAmountCol, mCurrencyFormat);
            mExcelView.setCellValue(mRow, cashBalanceAmountCol, mPayoutsTotal);
            cashBalanceTotalRow = mRow;
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, cashBalanceCategoryCol, "Cash Balance");
            mExcelView.setCellFormat(mRow, cashBalanceAmountCol, mCurrencyFormat);
            // Cash Balance is an Excel SUM over the Cash Total and Payout Total cells in column
            // 12. With 500 and -120 in those cells it shows 380. It relies on the two rows being
            // adjacent, because the range runs from the first to the second.
            mExcelView.setCellSumFormula1(mRow, cashBalanceAmountCol, "=Sum(" + mExcelView.getCellName(cashBalanceHeaderRow, cashBalanceAmountCol) + ":" + mExcelView.getCellName(cashBalanceTotalRow, cashBalanceAmountCol) + ")");
            mRow++;
        }

        /// <summary>
        /// Writes the Sales (Charges) section: product rows that are not returns. pSummarised picks
        /// a grouped query (one line per ProductID) or a per-transaction listing. pInclReversals
        /// adds rows reversed in this recon with their sign flipped. Both paths end by adding the
        /// section totals to the day-end totals.
        /// </summary>
        private async Task getCharges(bool pSummarised, bool pInclReversals)
        {
            // Section-local totals. They are printed on the section's total row and then added to
            // the day-end fields, so each call starts from zero.
            int totalQty = 0;
            decimal totalExcl = 0, totalTax = 0, total = 0;
            try
            {
                string SQLstr;
                if (pSummarised)
                {
                    // The product name comes from a correlated subquery per ProductID, with Name
                    // and Description joined by a space. Quantity is summed with ISNULL so an
                    // all-null group yields 0. Column positions 0 to 4 are read by index below.
                    SQLstr = "SELECT  (SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    if (pInclReversals)
                    {
                        // Rows whose Reversed_SalesReconID equals this recon count negatively. A
                        // row with Amount 115 and Tax1 15 adds Excl 100, Tax 15, Incl 115
                        // normally, but -100, -15 and -115 when reversed here. Reversals therefore
                        // net off against the sales they undo within the same group.
                        SQLstr += ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl" +
                                    ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax" +
                                    ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl" +
                                    " FROM SdTransactions WITH (NOLOCK)";
                        // The WHERE keyword is stripped from both mExport clauses so each can sit
                        // inside parentheses and be OR-ed. Any other "WHERE" text in those clauses
                        // would also be removed. ReturnedDate at or below 1753-01-01, the SQL
                        // Server datetime minimum, marks an unreturned sale; later dates go to
                        // getReturns.
                        SQLstr += " WHERE ((" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ProductID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))" + " AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                    }
                    else
                    {
                        // Without reversals the three sums are plain Amount minus Tax1, Tax1, and
                        // Amount, and only the charges filter applies.
                        SQLstr += ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";
                        SQLstr += mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                    }
                    // Grouping and ordering by ProductID give one line per product. A row with no
                    // ProductID would form its own group with an empty name.
                    SQLstr += " GROUP BY SdTransactions.ProductID ORDER BY SdTransactions.ProductID";

                    // The empty second argument is passed as the database name to HelperClass; the
                    // queries in this class all pass an empty string here.
                    var dataSetTemp1 = await HelperClass.GetDataSet1(SQLstr, "");
                    var dataSetTable1 = HelperClass.GetDataSetTable(dataSetTemp1);

                    // Title row for the section. Product rows follow immediately, each on the row
                    // after the previous one.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Sales (Charges)");

                    foreach (DataRow row1 in dataSetTable1.Rows)
                    {
                        string tPRDName = DBUtils.SQLObjectGetString(row1[0]).Trim();
                        // The summed quantity is read with SQLObjectGetId, so it arrives as an
                        // int.
                        int tPRDQTY = DBUtils.SQLObjectGetId(row1[1]);
                        decimal tPRDexcl = DBUtils.SQLObjectGetDecimal(row1[2]);
                        decimal tPRDTax = DBUtils.SQLObjectGetDecimal(row1[3]);
                        decimal tPRDinc = DBUtils.SQLObjectGetDecimal(row1[4]);

                        mRow++; mCol = 1;

                        mExcelView.setCellValue(mRow, mCol++, tPRDName);
                        mExcelView.setCellValue(mRow, mCol++, tPRDQTY);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tPRDexcl);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tPRDTax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tPRDinc);

                        // Local totals add up the grouped lines exactly as printed, so the section
                        // total matches the sum of the visible rows.
                        totalQty += tPRDQTY; totalExcl += tPRDexcl; totalTax += tPRDTax; total += tPRDinc;
                    }

                    // Section total row. Columns 2 to 5 match the line layout, with quantity
                    // formatted as a whole number.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Sales (Charges)");
                    mExcelView.setCellFormat(mRow, 2, "0");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellFormat(mRow, 3, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellFormat(mRow, 4, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellFormat(mRow, 5, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 5, total);

                    // The summarised path adds into the day-end totals and returns here, so the
                    // detailed query below never runs in this mode.
                    mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
                    return;
                }

                // Detailed query. Readers use positions: 0 TransactionID, 1 DateCreated, 2
                // DateEffective, 3 product, 4 Comments, 5 ReservationID, 6 guest, 7 group, 8
                // account, 9 Tax1, 10 Amount, 11 creating user, 12 editing user, 13 ChangeReason,
                // 14 Cancel_TransactionID, 15 Excl, 16 cancelled row's SalesReconID, 17
                // DateChanged, 18 Reversed_SalesReconID. Adding a column anywhere but the end
                // shifts these indexes.
                SQLstr = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated," +
                         " SdTransactions.DateEffective, ISNULL(P.Name, '') + ' ' + ISNULL(P.Description, '') AS Product, SdTransactions.Comments" +
                         ", SdTransactions.ReservationID, ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest, ISNULL(Res.GroupName, '') AS Grp" +
                         ", ISNULL(A.Name, '') AS Account, SdTransactions.Tax1, SdTransactions.Amount" +
                         ", ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName, ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID" +
                         ", (SdTransactions.Amount - SdTransactions.Tax1), CancelT.SalesReconID, SdTransactions.DateChanged, SdTransactions.Reversed_SalesReconID" +
                         " FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = SdTransactions.ProductID" +
                         " LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID" +
                         " LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID" +
                         " LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID" +
                         " LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID " +
                         " LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID " +
                         " LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID";
                // Same filter combination as the summarised path: charges for this recon OR
                // product rows reversed in it, restricted to unreturned rows.
                if (pInclReversals)
                {
                    SQLstr += " WHERE ((" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ProductID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")) AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                }
                else
                {
                    SQLstr += mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                }

                // Rows are listed in creation order, so reversed rows appear among the ordinary
                // sales rather than grouped together.
                SQLstr += " ORDER BY SdTransactions.DateCreated";

                var dataSetTemp2 = await HelperClass.GetDataSet1(SQLstr, "");
                var dataSetTable2 = HelperClass.GetDataSetTable(dataSetTemp2);

                // The title is written on one row and mRow advanced. createHeader then fills the
                // next row, and the first data row lands on the row after that.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, 1, "Sales (Charges)");

                // The reversal header columns appear only when reversals are merged in, matching
                // the extra Date Changed cell written for reversed rows below.
                createHeader(false, pInclReversals);
                foreach (DataRow row1 in dataSetTable2.Rows)
                {
                    mRow++; mCol = 1;

                    // Amounts come from the SQL's own Excl column (15), Tax1 (9) and Amount (10),
                    // then get their sign decided by the recon check.
                    decimal tPRDexcl = DBUtils.SQLObjectGetDecimal(row1[15]);
                    decimal tPRDTax = DBUtils.SQLObjectGetDecimal(row1[9]);
                    decimal tPRDinc = DBUtils.SQLObjectGetDecimal(row1[10]);
                    int cancelTransID = DBUtils.SQLObjectGetId(row1[14]);
                    int reconID = DBUtils.SQLObjectGetId(row1[18]);

                    // A row reversed in this recon is shown and totalled negatively. Its Amount
                    // 115 becomes -115, so it cancels the original sale in the section total.
                    if (reconID == mExport.ReconID)
                    {
                        tPRDexcl *= -1;
                        tPRDTax *= -1;
                        tPRDinc *= -1;
                    }

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row1[0]));
                    // Both dates are written as DateTime.ToString text, using the current
                    // culture's format.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[2]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[3]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[4]).Trim());
                    // SQLObjectGetId results of -1 are treated as no value and left blank. Here
                    // that covers rows with no reservation, and the same check is applied to the
                    // cancel link and the day-end number below.
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[5]) != -1) ? (DBUtils.SQLObjectGetId(row1[5]).ToString()) : "");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[6]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[7]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[8]).Trim());

                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDexcl);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDTax);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDinc);

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[11]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[12]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[13]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, (cancelTransID != -1) ? cancelTransID.ToString() : "");
                    // Day-end number of the transaction named by Cancel_TransactionID, from the
                    // CancelT self-join. It shows which recon the cancelled transaction belonged
                    // to.
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[16]) != -1) ? (DBUtils.SQLObjectGetId(row1[16]).ToString()) : "");
                    // Only rows reversed in this recon get the Date Changed cell, in column 18. A
                    // DateChanged equal to the SQL minimum is shown blank.
                    if (pInclReversals && reconID == mExport.ReconID)
                    {
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy hh:mm");
                        mExcelView.setCellValue(mRow, mCol++, !(DBUtils.SQLObjectGetDateTime(row1[17]) == SqlDateTime.MinValue) ? (DBUtils.SQLObjectGetDateTime(row1[17]).ToString()) : "");
                    }

                    // Any row that points at a cancelled transaction (link above 0) is coloured
                    // red across the row.
                    if (cancelTransID > 0)
                        mExcelView.setRowFontColor(mRow, Color.Red);

                    // Totals use the signed values, so reversed rows reduce the section total.
                    totalExcl += tPRDexcl; totalTax += tPRDTax; total += tPRDinc;
                }

                // Detailed total row: label in column 9, and Excl, Tax and Amount in columns 10 to
                // 12, under the matching header columns.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 9, "Total Sales (Charges)");
                mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 10, totalExcl);
                mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 11, totalTax);
                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 12, total);

                // totalQty is never increased in the detailed path, so it adds zero to mTotalQty.
                mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
            }
            catch (Exception e)
            {
                // Any query or sheet failure is wrapped; doDayEnd wraps it again.
                throw new Exception("Could not get transactions", e);
            }
        }

        /// <summary>
        /// Writes the Levies section the same way getCharges handles products, but keyed on LevyID.
        /// Levy rows are not split by ReturnedDate, and detailed rows are ordered by LevyID rather
        /// than creation date.
        /// </summary>
        private async Task getLevies(bool pSummarised, bool pInclReversals)
        {
            int totalQty = 0;
            decimal totalExcl = 0, totalTax = 0, total = 0;
            try
            {
                string SQLstr;
                if (pSummarised)
                {
                    // Levy name comes from a correlated subquery on GarletorLevies, and the
                    // grouped query returns the same five column positions as the charges summary.
                    SQLstr = "SELECT  (SELECT GarletorLevies.Name FROM GarletorLevies WITH (NOLOCK) WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    if (pInclReversals)
                    {
                        SQLstr += ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl" +
                                    ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax" +
                                    ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl" +
                                    " FROM SdTransactions WITH (NOLOCK)";
                        // Levies for this recon OR levy rows reversed in it; unlike charges, there
                        // is no ReturnedDate condition.
                        SQLstr += " WHERE ((" + mExport.GetLeviesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.LevyID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                    }
                    else
                    {
                        SQLstr += ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";
                        SQLstr += mExport.GetLeviesSQLWhere();
                    }
                    // One line per LevyID, in LevyID order.
                    SQLstr += " GROUP BY SdTransactions.LevyID ORDER BY SdTransactions.LevyID";

                    // The title is written before the query runs, so a query failure leaves the
                    // title row in the sheet when the exception propagates.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Levies");

                    var dataSetTemp1 = await HelperClass.GetDataSet1(SQLstr, "");
                    var dataSetTable1 = HelperClass.GetDataSetTable(dataSetTemp1);

                    foreach (DataRow row1 in dataSetTable1.Rows)
                    {
                        string tLVYName = DBUtils.SQLObjectGetString(row1[0]).Trim();
                        int tLVYQTY = DBUtils.SQLObjectGetId(row1[1]);
                        decimal tLVYexcl = DBUtils.SQLObjectGetDecimal(row1[2]);
                        decimal tLVYTax = DBUtils.SQLObjectGetDecimal(row1[3]);
                        decimal tLVYinc = DBUtils.SQLObjectGetDecimal(row1[4]);

                        mRow++; mCol = 1;

                        mExcelView.setCellValue(mRow, mCol++, tLVYName);
                        // Levy quantities get the whole-number format "0" on each line, not only
                        // on the total row.
                        mExcelView.setCellFormat(mRow, mCol, "0");
                        mExcelView.setCellValue(mRow, mCol++, tLVYQTY);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tLVYexcl);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tLVYTax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tLVYinc);

                        totalQty += tLVYQTY; totalExcl += tLVYexcl; totalTax += tLVYTax; total += tLVYinc;
                    }

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Levies");
                    mExcelView.setCellFormat(mRow, 2, "0");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellFormat(mRow, 3, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellFormat(mRow, 4, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellFormat(mRow, 5, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 5, total);

                    // Summarised levies add into the day-end totals and return before the detailed
                    // query.
                    mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
                    return;
                }

                // Same column positions as the detailed charges query, with the levy name at
                // position 3 and GarletorLevies joined instead of products.
                SQLstr = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated," +
                         " SdTransactions.DateEffective, ISNULL(L.Name, '') AS Levy, SdTransactions.Comments" +
                         ", SdTransactions.ReservationID, ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest, ISNULL(Res.GroupName, '') AS Grp" +
                         ", ISNULL(A.Name, '') AS Account, SdTransactions.Tax1, SdTransactions.Amount" +
                         ", ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName, ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID" +
                         ", (SdTransactions.Amount - SdTransactions.Tax1), CancelT.SalesReconID, SdTransactions.DateChanged, SdTransactions.Reversed_SalesReconID" +
                         " FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorLevies L WITH (NOLOCK) ON L.LevyID = SdTransactions.LevyID" +
                         " LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID" +
                         " LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID" +
                         " LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID" +
                         " LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID " +
                         " LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID " +
                         " LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID";
                if (pInclReversals)
                {
                    // Reversed levy rows are included only when they have a LevyID, so reversals
                    // of other kinds stay out of this section.
                    SQLstr += " WHERE ((" + mExport.GetLeviesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.LevyID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                }
                else
                {
                    SQLstr += mExport.GetLeviesSQLWhere();
                }

                // Ordering by LevyID keeps rows of the same levy together.
                SQLstr += " ORDER BY SdTransactions.LevyID";

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, 1, "Levies");

                // The header is written before the query runs, onto the row after the title.
                createHeader(false, pInclReversals);

                var dataSetTemp2 = await HelperClass.GetDataSet1(SQLstr, "");
                var dataSetTable2 = HelperClass.GetDataSetTable(dataSetTemp2);

                foreach (DataRow row1 in dataSetTable2.Rows)
                {
                    mRow++; mCol = 1;

                    decimal tPRDexcl = DBUtils.SQLObjectGetDecimal(row1[15]);
                    decimal tPRDTax = DBUtils.SQLObjectGetDecimal(row1[9]);
                    decimal tPRDIncl = DBUtils.SQLObjectGetDecimal(row1[10]);
                    int cancelTransID = DBUtils.SQLObjectGetId(row1[14]);
                    // Position 18 is Reversed_SalesReconID; matching this recon flips the signs
                    // below.
                    int reconID = DBUtils.SQLObjectGetId(row1[18]);

                    if (reconID == mExport.ReconID)
                    {
                        tPRDexcl *= -1;
                        tPRDTax *= -1;
                        tPRDIncl *= -1;
                    }

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row1[0]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[2]).ToString());
                    // The Code cell is written as an empty string here, so the levy name selected
                    // at position 3 does not appear. The column still advances, so later cells
                    // keep their positions.
                    mExcelView.setCellValue(mRow, mCol++, "");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[4]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[5]) != -1) ? (DBUtils.SQLObjectGetId(row1[5]).ToString()) : "");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[6]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[7]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[8]).Trim());

                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDexcl);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDTax);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDIncl);

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[11]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[12]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[13]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, (cancelTransID != -1) ? cancelTransID.ToString() : "");
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[16]) != -1) ? (DBUtils.SQLObjectGetId(row1[16]).ToString()) : "");
                    // Date Changed is added only for rows reversed in this recon, and shown blank
                    // when it equals the SQL minimum date.
                    if (pInclReversals && reconID == mExport.ReconID)
                    {
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy hh:mm");
                        mExcelView.setCellValue(mRow, mCol++, !(DBUtils.SQLObjectGetDateTime(row1[17]) == SqlDateTime.MinValue) ? (DBUtils.SQLObjectGetDateTime(row1[17]).ToString()) : "");
                    }

                    if (cancelTransID > 0)
                        mExcelView.setRowFontColor(mRow, Color.Red);

                    totalExcl += tPRDexcl; totalTax += tPRDTax; total += tPRDIncl;
                }

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 9, "Total Levies");
                mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 10, totalExcl);
                mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 11, totalTax);
                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 12, total);

                // totalQty stays zero in detailed mode; only the amount totals change the day-end
                // fields.
                mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }
        }

        /// <summary>
        /// Writes the Returns (Charges) section. It uses the same product filters as getCharges but
        /// keeps only rows whose ReturnedDate is after 1753-01-01, so each product row lands in
        /// either sales or returns, never both. Summarised and detailed paths and sign handling
        /// mirror getCharges.
        /// </summary>
        private async Task getReturns(bool pSummarised, bool pInclReversals)
        {
            int totalQty = 0;
            decimal totalExcl = 0, totalTax = 0, total = 0;
            try
            {
                string SQLstr;
                if (pSummarised)
                {
                    // Same product-name subquery and column positions as the sales summary.
                    SQLstr = "SELECT  (SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    if (pInclReversals)
                    {
                        SQLstr += ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl" +
                                    ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax" +
                                    ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl" +
                                    " FROM SdTransactions WITH (NOLOCK)";
                        // The ReturnedDate condition is the inverse of the one in getCharges:
                        // strictly after the SQL minimum date.
                        SQLstr += " WHERE ((" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ProductID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")) AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                    }
                    else
                    {
                        SQLstr += ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";
                        SQLstr += mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                    }
                    // One line per ProductID among returned rows.
                    SQLstr += " GROUP BY SdTransactions.ProductID ORDER BY SdTransactions.ProductID";

                    var dataSetTemp3 = await HelperClass.GetDataSet1(SQLstr, "");
                    var dataSetTable3 = HelperClass.GetDataSetTable(dataSetTemp3);

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Returns (Charges)");

                    // The summarised return lines and their total are written without the explicit
                    // currency format used in the other summaries.
                    foreach (DataRow rowTrans in dataSetTable3.Rows)
                    {
                        string tPRDName = DBUtils.SQLObjectGetString(rowTrans[0]).Trim();
                        int tPRDQTY = DBUtils.SQLObjectGetId(rowTrans[1]);
                        decimal tPRDexcl = DBUtils.SQLObjectGetDecimal(rowTrans[2]);
                        decimal tPRDTax = DBUtils.SQLObjectGetDecimal(rowTrans[3]);
                        decimal tPRDinc = DBUtils.SQLObjectGetDecimal(rowTrans[4]);

                        mRow++; mCol = 1;

                        mExcelView.setCellValue(mRow, mCol++, tPRDName);
                        mExcelView.setCellValue(mRow, mCol++, tPRDQTY);
                        mExcelView.setCellValue(mRow, mCol++, tPRDexcl);
                        mExcelView.setCellValue(mRow, mCol++, tPRDTax);
                        mExcelView.setCellValue(mRow, mCol++, tPRDinc);

                        totalQty += tPRDQTY; totalExcl += tPRDexcl; totalTax += tPRDTax; total += tPRDinc;
                    }

                    // Return totals go in columns 2 to 5, like the other summarised sections.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Returns (Charges)");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellValue(mRow, 5, total);

                    // Returns are added to the day-end totals with the sign they carry in the
                    // database; nothing here negates them.
                    mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
                    return;
                }

                // Same positional layout as the detailed charges query, so the readers below use
                // identical indexes.
                SQLstr = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated," +
                         " SdTransactions.DateEffective, ISNULL(P.Name, '') + ' ' + ISNULL(P.Description, '') AS Product, SdTransactions.Comments" +
                         ", SdTransactions.ReservationID, ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest, ISNULL(Res.GroupName, '') AS Grp" +
                         ", ISNULL(A.Name, '') AS Account, SdTransactions.Tax1, SdTransactions.Amount" +
                         ", ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName, ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID" +
                         ", (SdTransactions.Amount - SdTransactions.Tax1), CancelT.SalesReconID, SdTransactions.DateChanged, SdTransactions.Reversed_SalesReconID" +
                         " FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = SdTransactions.ProductID" +
                         " LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID" +
                         " LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID" +
                         " LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID" +
                         " LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID " +
                         " LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID " +
                         " LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID";
                if (pInclReversals)
                {
                    // Charges OR reversed product rows, both limited to returned rows by the
                    // ReturnedDate condition.
                    SQLstr += " WHERE ((" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ProductID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")) AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                }
                else
                {
                    SQLstr += mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                }
                // Creation-date order, as for sales.
                SQLstr += " ORDER BY SdTransactions.DateCreated";

                var dataSetTemp4 = await HelperClass.GetDataSet1(SQLstr, "");
                var dataSetTable4 = HelperClass.GetDataSetTable(dataSetTemp4);

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, 1, "Returns (Charges)");

                createHeader(false, pInclReversals);
                // One sheet row per returned transaction, starting on the row after the header.
                foreach (DataRow rowTrans in dataSetTable4.Rows)
                {
                    mRow++; mCol = 1;

                    decimal tPRDexcl = DBUtils.SQLObjectGetDecimal(rowTrans[15]);
                    decimal tPRDTax = DBUtils.SQLObjectGetDecimal(rowTrans[9]);
                    decimal tPRDinc = DBUtils.SQLObjectGetDecimal(rowTrans[10]);
                    int cancelTransID = DBUtils.SQLObjectGetId(rowTrans[14]);
                    int reconID = DBUtils.SQLObjectGetId(rowTrans[18]);

                    // Rows reversed in this recon are negated, as for sales.
                    if (reconID == mExport.ReconID)
                    {
                        tPRDexcl *= -1;
                        tPRDTax *= -1;
                        tPRDinc *= -1;
                    }

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(rowTrans[0]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rowTrans[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rowTrans[2]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[3]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[4]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(rowTrans[5]) != -1) ? (DBUtils.SQLObjectGetId(rowTrans[5]).ToString()) : "");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[6]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[7]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[8]).Trim());

                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDexcl);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDTax);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDinc);

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[11]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[12]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[13]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, (cancelTransID != -1) ? cancelTransID.ToString() : "");
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(rowTrans[16]) != -1) ? (DBUtils.SQLObjectGetId(rowTrans[16]).ToString()) : "");
                    // Only rows reversed in this recon get the Date Changed cell, blank when it
                    // equals the SQL minimum date.
                    if (pInclReversals && reconID == mExport.ReconID)
                    {
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy hh:mm");
                        mExcelView.setCellValue(mRow, mCol++, !(DBUtils.SQLObjectGetDateTime(rowTrans[17]) == SqlDateTime.MinValue) ? (DBUtils.SQLObjectGetDateTime(rowTrans[17]).ToString()) : "");
                    }

                    if (cancelTransID > 0)
                        mExcelView.setRowFontColor(mRow, Color.Red);

                    totalExcl += tPRDexcl; totalTax += tPRDTax; total += tPRDinc;
                }

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 9, "Total Returns (Charges)");
                mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 10, totalExcl);
                mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 11, totalTax);
                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 12, total);

                // Detailed returns add only amounts; totalQty stays zero.
                mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }
        }

        /// <summary>
        /// Writes the Cost of Sales (Expenses) section for rows with an ExpenseTypeID, using
        /// mExport's expenses filter. Apart from the key, the summarised and detailed paths match
        /// getLevies, including the absence of a ReturnedDate split.
        /// </summary>
        private async Task getExpenses(bool pSummarised, bool pInclReversals)
        {
            int totalQty = 0;
            decimal totalExcl = 0, totalTax = 0, total = 0;
            try
            {
                string SQLstr;
                if (pSummarised)
                {
                    // Expense name via a correlated subquery on GarletorExpenseTypes, followed by
                    // the same summed columns as the other summaries.
                    SQLstr = "SELECT  (SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    if (pInclReversals)
                    {
                        SQLstr += ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl" +
                                    ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax" +
                                    ", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID=" + mExport.ReconID + " THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl" +
                                    " FROM SdTransactions WITH (NOLOCK)";
                        // Expense rows for this recon OR expense rows reversed in it.
                        SQLstr += " WHERE ((" + mExport.GetExpensesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ExpenseTypeID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                    }
                    else
                    {
                        SQLstr += ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";
                        SQLstr += mExport.GetExpensesSQLWhere();
                    }
                    // One line per ExpenseTypeID.
                    SQLstr += " GROUP BY SdTransactions.ExpenseTypeID ORDER BY SdTransactions.ExpenseTypeID";

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Cost of Sales (Expenses)");

                    var dataSetTemp1 = await HelperClass.GetDataSet1(SQLstr, "");
                    var dataSetTable1 = HelperClass.GetDataSetTable(dataSetTemp1);

                    foreach (DataRow row1 in dataSetTable1.Rows)
                    {
                        string tPRDName = DBUtils.SQLObjectGetString(row1[0]).Trim();
                        int tPRDQTY = DBUtils.SQLObjectGetId(row1[1]);
                        decimal tPRDexcl = DBUtils.SQLObjectGetDecimal(row1[2]);
                        decimal tPRDTax = DBUtils.SQLObjectGetDecimal(row1[3]);
                        decimal tPRDinc = DBUtils.SQLObjectGetDecimal(row1[4]);

                        mRow++; mCol = 1;

                        // The quantity cell has no explicit format here, unlike the levy lines.
                        mExcelView.setCellValue(mRow, mCol++, tPRDName);
                        mExcelView.setCellValue(mRow, mCol++, tPRDQTY);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tPRDexcl);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tPRDTax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tPRDinc);

                        totalQty += tPRDQTY; totalExcl += tPRDexcl; totalTax += tPRDTax; total += tPRDinc;
                    }

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // Total row for the section; the amounts use the currency format and the
                    // quantity is written plain.
                    mExcelView.setCellValue(mRow, 1, "Total Cost of Sales (Expenses)");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellFormat(mRow, 3, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellFormat(mRow, 4, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellFormat(mRow, 5, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 5, total);

                    // Adds into the day-end totals and returns before the detailed query.
                    mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
                    return;
                }

                // Same positional layout as the other detailed queries, with the expense type name
                // at position 3.
                SQLstr = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated," +
                         " SdTransactions.DateEffective, ISNULL(ET.Name, '') AS Expense, SdTransactions.Comments" +
                         ", SdTransactions.ReservationID, ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest, ISNULL(Res.GroupName, '') AS Grp" +
                         ", ISNULL(A.Name, '') AS Account, SdTransactions.Tax1, SdTransactions.Amount" +
                         ", ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName, ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID" +
                         ", (SdTransactions.Amount - SdTransactions.Tax1), CancelT.SalesReconID, SdTransactions.DateChanged, SdTransactions.Reversed_SalesReconID" +
                         " FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorExpenseTypes ET WITH (NOLOCK) ON ET.ExpenseTypeID = SdTransactions.ExpenseTypeID" +
                         " LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID" +
                         " LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID" +
                         " LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID" +
                         " LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID " +
                         " LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID " +
                         " LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID";
                if (pInclReversals)
                {
                    SQLstr += " WHERE ((" + mExport.GetExpensesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ExpenseTypeID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                }
                else
                {
                    SQLstr += mExport.GetExpensesSQLWhere();
                }
                // Rows are grouped visually by ordering on ExpenseTypeID.
                SQLstr += " ORDER BY SdTransactions.ExpenseTypeID";

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, 1, "Cost of Sales (Expenses)");

                // Header row first, then the query. Data rows start on the row after the header.
                createHeader(false, pInclReversals);
                var dataSetTemp2 = await HelperClass.GetDataSet1(SQLstr, "");
                var dataSetTable2 = HelperClass.GetDataSetTable(dataSetTemp2);

                foreach (DataRow row1 in dataSetTable2.Rows)
                {
                    mRow++; mCol = 1;

                    decimal tPRDexcl = DBUtils.SQLObjectGetDecimal(row1[15]);
                    decimal tPRDTax = DBUtils.SQLObjectGetDecimal(row1[9]);
                    decimal tPRDIncl = DBUtils.SQLObjectGetDecimal(row1[10]);
                    int cancelTransID = DBUtils.SQLObjectGetId(row1[14]);
                    int reconID = DBUtils.SQLObjectGetId(row1[18]);

                    // Rows reversed in this recon are negated before being written and totalled.
                    if (reconID == mExport.ReconID)
                    {
                        tPRDexcl *= -1;
                        tPRDTax *= -1;
                        tPRDIncl *= -1;
                    }

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row1[0]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[2]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[3]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[4]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[5]) != -1) ? (DBUtils.SQLObjectGetId(row1[5]).ToString()) : "");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[6]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[7]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[8]).Trim());

                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDexcl);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDTax);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRDIncl);

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[11]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[12]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[13]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, (cancelTransID != -1) ? cancelTransID.ToString() : "");
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[16]) != -1) ? (DBUtils.SQLObjectGetId(row1[16]).ToString()) : "");
                    if (pInclReversals && reconID == mExport.ReconID)
                    {
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy hh:mm");
                        // Expenses show only the day of DateChanged, as dd/MM/yyyy text. The other
                        // sections use the full DateTime.ToString text.
                        mExcelView.setCellValue(mRow, mCol++, !(DBUtils.SQLObjectGetDateTime(row1[17]) == SqlDateTime.MinValue) ? (DBUtils.SQLObjectGetDateTime(row1[17]).ToString("dd/MM/yyyy")) : "");
                    }

                    if (cancelTransID > 0)
                        mExcelView.setRowFontColor(mRow, Color.Red);

                    totalExcl += tPRDexcl; totalTax += tPRDTax; total += tPRDIncl;
                }

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 9, "Total Cost of Sales (Expenses)");
                mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 10, totalExcl);
                mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 11, totalTax);
                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 12, total);

                // Detailed expenses contribute amounts only to the day-end totals.
                mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }
        }

        /// <summary>
        /// Writes a receipts/payments section. pIsSupplierPayment picks which rows are included:
        /// supplier-payment calls take only Supplier_Payment rows with no SxInvoiceTransaction
        /// link, and other calls take everything else. The summarised path prints one line per
        /// payment or expense type. The detailed path groups rows by user, with per-type subtotals
        /// and per-user totals, and feeds the cash, payout and day-end totals.
        /// </summary>
        private async Task getPayments(bool pSummarised, bool pIsSupplierPayment, bool pInclReversals = false)
        {
            // Locals. tPRD is reused for the net or excl amount of the current row, and
            // payoutsTotal and cashTotal hold the current user block's figures in detailed mode.
            // printedCashbalance ensures the summarised Cash Balance line is written at most once.
            string tFormatString = "";
            decimal tPRD = 0;
            int totalQty = 0;
            decimal totalExcl = 0, totalTax = 0, total = 0,
                payoutsTotal = 0, cashTotal = 0;
            bool printedCashbalance = false;

            try
            {
                string SQLstr1, SQLstr2;
                // Column the per-type totals query compares with ReconID: SalesReconID when
                // mExport.IsDayEnd is true, otherwise MonthEndID.
                string tGroup = mExport.IsDayEnd ? "SalesReconID" : "MonthEndID";

                if (pSummarised)
                {
                    // The name comes from the payment type when PaymentTypeID is set, otherwise
                    // from the expense type. Columns are: 0 name, 1 quantity, 2 amount, 3 reversal
                    // adjustment, 4 PaymentTypeID, 5 ExpenseTypeID. Ordering puts Cash and
                    // Supplier_Payment groups first (CASE 0), then the rest by expense and payment
                    // type.
                    SQLstr1 = "SELECT  (SELECT CASE WHEN (SdTransactions.PaymentTypeID IS NOT NULL) THEN (SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) ELSE (SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) END) AS Payment" +
                             ",ISNULL(SUM(SdTransactions.Quantity), 0),SUM(SdTransactions.Amount)" +
                             ",(SELECT (SUM(T.Amount) * -1) FROM SdTransactions T WITH (NOLOCK)" + mExport.GetReversalsSQLWhere().Replace("SdTransactions", "T") + " AND T.PaymentTypeID IS NOT NULL AND T.PaymentTypeID=SdTransactions.PaymentTypeID)" +
                             ",SdTransactions.PaymentTypeID ,SdTransactions.ExpenseTypeID " +
                             " FROM SdTransactions WITH (NOLOCK) WHERE (" + mExport.GetPaymentsSQLWhere().Replace("WHERE", String.Empty) +
                             (!pIsSupplierPayment ? (" AND  ((SdTransactions.PaymentTypeID <> " + ((int)PaymentTypes.Supplier_Payment) + ") OR ((SdTransactions.PaymentTypeID = " + ((int)PaymentTypes.Supplier_Payment) + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))") : (" AND  ((SdTransactions.PaymentTypeID = " + ((int)PaymentTypes.Supplier_Payment) + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))")) +
                             ") GROUP BY SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID " +
                             " ORDER BY " + " CASE WHEN (SdTransactions.PaymentTypeID=" + ((int)PaymentTypes.Cash) + " OR SdTransactions.PaymentTypeID=" + ((int)PaymentTypes.Supplier_Payment) + ") THEN 0 ELSE 1 END,SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

                    //print
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The same title text is used for both kinds of call in summarised mode,
                    // switched only by pIsSupplierPayment.
                    mExcelView.setCellValue(mRow, 1, pIsSupplierPayment ? "Receipts & Supplier Payments" : "Receipts & Payments");

                    // The title is written before the query runs; a failed query still leaves it
                    // in the sheet.
                    var dataSetTemp1 = await HelperClass.GetDataSet1(SQLstr1, "");
                    var dataSetTable1 = HelperClass.GetDataSetTable(dataSetTemp1);

                    //Fill
                    foreach (DataRow row1 in dataSetTable1.Rows)
                    {
                        // Net per group is the amount plus the adjustment. The adjustment is the
                        // negated sum of this payment type's rows matched by the reversal clause,
                        // rewritten to alias T by replacing every "SdTransactions" in it. For
                        // example, Amount 1000 and reversals of 50 give 1000 + (-50) = 950.
                        tPRD = DBUtils.SQLObjectGetDecimal(row1[2]) + DBUtils.SQLObjectGetDecimal(row1[3]); //Amount + Reversals
                        int rowPaymentTypeID = DBUtils.SQLObjectGetId(row1[4]);

                        // Cash and Supplier_Payment groups only add to their running sums. Because
                        // the ORDER BY puts them first, their sums are complete before the first
                        // other type appears.
                        if (rowPaymentTypeID == (int)PaymentTypes.Supplier_Payment)
                            payoutsTotal += tPRD;
                        else if (rowPaymentTypeID == (int)PaymentTypes.Cash)
                            cashTotal += tPRD;
                        else if (!printedCashbalance && payoutsTotal > 0)
                        {
                            // At the first group that is neither cash nor supplier payment, a bold
                            // Cash Balance line (columns 3 and 5) shows payoutsTotal plus
                            // cashTotal. It is written only once, and only if payoutsTotal is
                            // above zero.
                            printedCashbalance = true;
                            mRow++;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 3, "Cash Balance");
                            mExcelView.setCellValue(mRow, 5, (payoutsTotal + cashTotal));
                        }

                        // Each group line follows, so when a Cash Balance line is printed it sits
                        // just above the first non-cash group.
                        mRow++; mCol = 1;

                        string tDesc = DBUtils.SQLObjectGetString(row1[0]).Trim();

                        mExcelView.setCellValue(mRow, mCol++, tDesc);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row1[1]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row1[2]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row1[3]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tPRD);

                        // Quantity and net amount are totalled; the excl and tax totals stay zero
                        // in this path.
                        totalQty += DBUtils.SQLObjectGetId(row1[1]); total += tPRD;
                    }
                    // Total Receipts row with the quantity in column 2 and the net total in column
                    // 5.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Receipts");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellFormat(mRow, 5, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 5, total);
                    // The summarised block returns without touching the day-end, cash or payout
                    // totals; the detailed calls that follow in doDayEnd supply those.
                    return;
                }

                // Detailed query positions: 0 TransactionID, 1 DateCreated, 2 BankDate, 3 payment
                // or expense name, 4 PayoutReason for Supplier_Payment rows otherwise Comments, 5
                // ReservationID, 6 guest, 7 group, 8 account, 9 Tax1, 10 Amount, 11 ForexAmount,
                // 12 ForexSymbol, 13 user, 14 editor, 15 ChangeReason, 16 Cancel_TransactionID, 17
                // PaymentTypeID, 18 Reversed_SalesReconID, 19 Excl, 20 ExpenseTypeID.
                SQLstr1 = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated, SdTransactions.BankDate," +
                          " COALESCE(PT.Name, ET.Name) AS Payment,CASE WHEN (SdTransactions.PaymentTypeID=" + ((int)PaymentTypes.Supplier_Payment) + ") THEN " +
                          "SdTransactions.PayoutReason ELSE SdTransactions.Comments END,SdTransactions.ReservationID, ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest, Res.GroupName AS Grp, A.Name AS Account, SdTransactions.Tax1,SdTransactions.Amount, SdTransactions.ForexAmount, SdTransactions.ForexSymbol," +
                          " ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName, ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, SdTransactions.PaymentTypeID, SdTransactions.Reversed_SalesReconID, (SdTransactions.Amount - SdTransactions.Tax1), SdTransactions.ExpenseTypeID " +
                          " FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID = SdTransactions.PaymentTypeID LEFT JOIN GarletorExpenseTypes ET WITH (NOLOCK) ON ET.ExpenseTypeID = SdTransactions.ExpenseTypeID" +
                          " LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID" +
                          " LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID" +
                          " LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID" +
                          " LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID" +
                          " LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID";

                // Both WHERE forms leave one parenthesis open on purpose. The pIsSupplierPayment
                // filter appended next closes it, so the two pieces must be changed together or
                // the SQL will not parse.
                if (pInclReversals)
                {
                    SQLstr1 += " WHERE (((" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.PaymentTypeID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                }
                else
                {
                    SQLstr1 += " WHERE (" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "");
                }
                // The non-supplier filter keeps rows whose PaymentTypeID is not Supplier_Payment,
                // plus Supplier_Payment rows linked to an invoice. The supplier filter keeps only
                // unlinked Supplier_Payment rows. Under SQL null comparison, a row with a NULL
                // PaymentTypeID satisfies neither branch.
                SQLstr1 += (!pIsSupplierPayment ? (" AND  ((SdTransactions.PaymentTypeID <> " + ((int)PaymentTypes.Supplier_Payment) + ") OR ((SdTransactions.PaymentTypeID = " + ((int)PaymentTypes.Supplier_Payment) + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL))))") : (" AND  ((SdTransactions.PaymentTypeID = " + ((int)PaymentTypes.Supplier_Payment) + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL)))"));

                // Rows are sorted by user first, then by expense type, payment type and
                // reservation. The loop below relies on this order, starting a new block whenever
                // the user or type value changes.
                SQLstr1 += " ORDER BY SdTransactions.UserID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID, SdTransactions.ReservationID";

                // Per-type totals. A row whose tGroup column equals ReconID counts positively; any
                // other matching row, such as a reversal pulled in from another recon, counts
                // negatively. For example, 200 from this recon and a reversal of 50 recorded
                // against another give 200 - 50 = 150.
                SQLstr2 = "SELECT  COALESCE(PT2.Name, ET2.Name) AS Payment" + string.Format(",SUM(CASE WHEN (SdTransactions.{0}={1}) THEN (SdTransactions.Amount) ELSE ((-1) * SdTransactions.Amount) END)", tGroup, mExport.ReconID) +
                          " FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorPaymentTypes PT2 WITH (NOLOCK) ON PT2.PaymentTypeID = SdTransactions.PaymentTypeID LEFT JOIN GarletorExpenseTypes ET2 WITH (NOLOCK) ON ET2.ExpenseTypeID = SdTransactions.ExpenseTypeID";
                if (pInclReversals)
                {
                    SQLstr2 += " WHERE (((" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.PaymentTypeID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                }
                else
                {
                    SQLstr2 += " WHERE (" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "");
                }

                SQLstr2 += (!pIsSupplierPayment ? (" AND  ((SdTransactions.PaymentTypeID <> " + ((int)PaymentTypes.Supplier_Payment) + ") OR ((SdTransactions.PaymentTypeID = " + ((int)PaymentTypes.Supplier_Payment) + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL))))") : (" AND  ((SdTransactions.PaymentTypeID = " + ((int)PaymentTypes.Supplier_Payment) + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL)))"));
                // Grouping includes both type names so they can be selected. Ordering matches the
                // summarised path, with cash and supplier payments first.
                SQLstr2 += " GROUP BY SdTransactions.PaymentTypeID, SdTransactions.ExpenseTypeID, PT2.Name, ET2.Name " +
                           " ORDER BY " + " CASE WHEN (SdTransactions.PaymentTypeID=" + ((int)PaymentTypes.Cash) + " OR SdTransactions.PaymentTypeID=" + ((int)PaymentTypes.Supplier_Payment) + ") THEN 0 ELSE 1 END, SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

                //print
                mRow++;
                mExcelView.setRowFontBold(mRow);
                // The title takes one row and the detailed payment header the next. Payment
                // headers include Forex Amount, and the reversal columns are never shown here.
                mExcelView.setCellValue(mRow++, 1, pIsSupplierPayment ? "Receipts & Supplier Payments" : "Receipts & Payments");

                //trans header
                createHeader(true, false);

                // Break-detection state. tUser, paymentTypeID and expenseTypeID hold the current
                // block's user and type. tStartRow marks where the current outline group begins,
                // and the pay* and tUser* sums are the type subtotal and user total.
                decimal tAmount = 0, tTax = 0;
                decimal tUserPay = 0, tUserTaxTotal = 0, tUserTaxExclTotal = 0;
                string tUser = "";
                string tBy = "";
                bool first = true;
                int tStartRow = 0;
                int paymentTypeID = 0, expenseTypeID = 0;
                int tPaymentTypeID = 0, tExpenseTypeID = 0;

                decimal payTaxExclTotal = 0, payTaxTotal = 0, payTotal = 0;

                // Widens the three amount columns after the header has been written, overriding
                // the widths set in doDayEnd.
                mExcelView.setColWidth(10, 12);
                mExcelView.setColWidth(11, 12);
                mExcelView.setColWidth(12, 12);

                // Both queries run before any row is written. The per-type totals table is only
                // printed after the last user block.
                var dataSetTemp2 = await HelperClass.GetDataSet1(SQLstr1, "");
                var dataSetTable2 = HelperClass.GetDataSetTable(dataSetTemp2);

                var dataSetTemp3 = await HelperClass.GetDataSet1(SQLstr2, "");
                var dataSetTable3 = HelperClass.GetDataSetTable(dataSetTemp3);

                foreach (DataRow row1 in dataSetTable2.Rows)
                {
                    mRow++; mCol = 1;

                    // The user name text decides when a user block ends, while the sort order uses
                    // UserID.
                    tBy = DBUtils.SQLObjectGetString(row1[13]).Trim();
                    tPaymentTypeID = DBUtils.SQLObjectGetId(row1[17]);
                    tExpenseTypeID = DBUtils.SQLObjectGetId(row1[20]);
                    // The first row just seeds the block state and the outline start row; no
                    // subtotal is printed for it.
                    if (first)
                    {
                        tStartRow = mRow;
                        paymentTypeID = tPaymentTypeID;
                        expenseTypeID = tExpenseTypeID;
                        tUser = tBy;
                        first = false;
                    }
                    else if (tUser != tBy)
                    {
                        //Sub-Total
                        mExcelView.setRowFontBold(mRow);
                        // On a change of user, the row reserved by the increment at the top of the
                        // loop receives the open type subtotal. Then follow the user's Total
                        // Payments row, a cash fold or a Payout Total, the outline group, and a
                        // reset of the per-user state before the new user's first row is written.
                        mExcelView.setCellValue(mRow, 9, "Total " + (paymentTypeID > 0 ? SdlPaymentType.GetPaymentTypeName(paymentTypeID) : SdlExpenseType.GetExpenseTypeName(expenseTypeID)));
                        mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, 10, payTaxExclTotal);
                        mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, 11, payTaxTotal);
                        mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                        // Writes the subtotal amount, then advances past it, leaving a blank row
                        // before Total Payments.
                        mExcelView.setCellValue(mRow++, 12, payTotal);

                        //total
                        mRow++;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, 9, "Total Payments");
                        mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, 10, tUserTaxExclTotal);
                        mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, 11, tUserTaxTotal);
                        mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, 12, tUserPay);
                        // The user name goes in column 14, which is the Created By column in the
                        // payment header.
                        mExcelView.setCellValue(mRow, 14, tUser);

                        // Non-supplier blocks fold their cash into mCashTotal without printing
                        // anything. Supplier blocks print their own Payout Total two rows down and
                        // add it to mPayoutsTotal.
                        if (!pIsSupplierPayment)
                        {
                            mRow++;
                            mCashTotal += cashTotal;
                        }
                        else
                        {
                            //print
                            mRow++; mRow++;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 10, "Payout Total");
                            mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                            mExcelView.setCellValue(mRow++, 12, payoutsTotal);

                            mPayoutsTotal += payoutsTotal;
                        }
                        // Rows from this user's first transaction to the last total row become one
                        // collapsible outline group.
                        mExcelView.group(tStartRow, mRow - 1);
                        // tStartRow is set one beyond the current row and mRow then advances to
                        // it, so the new user's first transaction, written on this row, opens the
                        // next group.
                        tStartRow = mRow + 1;
                        mRow++;
                        tUserTaxExclTotal = 0; tUserTaxTotal = 0; tUserPay = 0;
                        cashTotal = 0; payoutsTotal = 0;
                        tUser = tBy;
                        // Only paymentTypeID is updated to the new row's type here; expenseTypeID
                        // keeps its previous value when the type check below runs.
                        paymentTypeID = tPaymentTypeID;
                        payTaxExclTotal = payTaxTotal = payTotal = 0;
                    }

                    // A change of payment or expense type within the same user closes the current
                    // type with a subtotal row and a blank row. The subtotal is labelled with the
                    // payment type name when paymentTypeID is above 0, otherwise with the expense
                    // type name.
                    if (paymentTypeID != tPaymentTypeID || expenseTypeID != tExpenseTypeID)
                    {
                        //Sub-Total
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, 9, "Total " + (paymentTypeID > 0 ? SdlPaymentType.GetPaymentTypeName(paymentTypeID) : SdlExpenseType.GetExpenseTypeName(expenseTypeID)));
                        mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, 10, payTaxExclTotal);
                        mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, 11, payTaxTotal);
                        mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                        mExcelView.setCellValue(mRow++, 12, payTotal);
                        // After the subtotal and a blank row, the current transaction is written
                        // two rows lower than the break was detected.
                        mRow++;
                        payTaxExclTotal = payTaxTotal = payTotal = 0;
                        paymentTypeID = tPaymentTypeID;
                        expenseTypeID = tExpenseTypeID;
                    }

                    // Tax (9), Amount (10) and Excl (19) for this row, before the reversal sign
                    // check.
                    tTax = DBUtils.SQLObjectGetDecimal(row1[9]); tAmount = DBUtils.SQLObjectGetDecimal(row1[10]); tPRD = DBUtils.SQLObjectGetDecimal(row1[19]);
                    int reconID = DBUtils.SQLObjectGetId(row1[18]);

                    // Rows reversed in this recon are negated in all three figures, as in the
                    // other sections.
                    if (reconID == mExport.ReconID)
                    {
                        tTax *= -1;
                        tAmount *= -1;
                        tPRD *= -1;
                    }

                    // Each row feeds three levels at once: the user block total, the current type
                    // subtotal, and, further down, the section total.
                    tUserPay = tUserPay + tAmount; tUserTaxTotal = tUserTaxTotal + tTax; tUserTaxExclTotal += tPRD;
                    payTaxExclTotal += tPRD; payTaxTotal += tTax; payTotal += tAmount;

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row1[0]));
                    // Quotes in the Excel format keep the slash and colon as literal characters,
                    // so the sheet does not swap in locale separators.
                    mExcelView.setCellFormat(mRow, mCol, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[1]).ToString());
                    mExcelView.setCellFormat(mRow, mCol, "dd\"/\"MM\"/\"yyyy");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[2]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[3]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[4]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[5]) != -1) ? (DBUtils.SQLObjectGetId(row1[5]).ToString()) : "");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[6]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[7]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[8]).Trim());

                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tPRD);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tTax);
                    mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, mCol++, tAmount);

                    tFormatString = DBUtils.SQLObjectGetString(row1[12]);
                    // The forex symbol becomes a literal prefix of a .NET numeric format. With
                    // symbol "$" and 12.5 the cell shows "$ 12.50". A symbol containing format
                    // characters such as 0, # or . would be read as part of the format.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row1[11]).ToString(tFormatString + " 0.00"));

                    mExcelView.setCellValue(mRow, mCol++, tBy);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[14]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[15]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[16]) != -1) ? (DBUtils.SQLObjectGetId(row1[16]).ToString()) : "");
                    // Rows that point at a cancelled transaction are coloured red.
                    if (DBUtils.SQLObjectGetId(row1[16]) > 0)
                        mExcelView.setRowFontColor(mRow, Color.Red);

                    // Payout and cash sums are per user block and use the signed amount; they are
                    // folded into the class fields when the block closes.
                    if (DBUtils.SQLObjectGetId(row1[17]) == (int)PaymentTypes.Supplier_Payment)
                        payoutsTotal += tAmount;
                    if (DBUtils.SQLObjectGetId(row1[17]) == (int)PaymentTypes.Cash)
                        cashTotal += tAmount;

                    // Section totals across all users, signed, used for the Total Receipts row and
                    // the day-end totals.
                    totalExcl += tPRD; totalTax += tTax; total += tAmount;
                }

                //Sub-Total
                mRow++;
                // Closes the last block exactly as a user change would. With no rows,
                // paymentTypeID is 0, so the label comes from GetExpenseTypeName(0) and all
                // amounts are 0.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 9, "Total " + (paymentTypeID > 0 ? SdlPaymentType.GetPaymentTypeName(paymentTypeID) : SdlExpenseType.GetExpenseTypeName(expenseTypeID)));
                mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 10, payTaxExclTotal);
                mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 11, payTaxTotal);
                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                mExcelView.setCellValue(mRow++, 12, payTotal);

                //total
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 9, "Total Payments");
                mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 10, tUserTaxExclTotal);
                mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 11, tUserTaxTotal);
                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 12, tUserPay);
                mExcelView.setCellValue(mRow, 14, tUser);

                // The last user's cash or payouts are folded here. Without this, the final block
                // would never reach mCashTotal or mPayoutsTotal.
                if (!pIsSupplierPayment)
                {
                    mRow++;
                    mCashTotal += cashTotal;
                }
                else
                {
                    //print
                    mRow++; mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 10, "Payout Total");
                    mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                    mExcelView.setCellValue(mRow++, 12, payoutsTotal);

                    mPayoutsTotal += payoutsTotal;
                }

                // Outlines the last user block.
                mExcelView.group(tStartRow, mRow - 1);

                // One bold total line per payment or expense type from the second query, amount in
                // column 12, below all the user blocks.
                foreach (DataRow row2 in dataSetTable3.Rows)
                {
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 9, "Total " + DBUtils.SQLObjectGetString(row2[0]).Trim());
                    mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 12, DBUtils.SQLObjectGetDecimal(row2[1]));
                }

                // Section total in columns 10 to 12. Column 9 is widened to 15 here, after the
                // earlier width settings.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(9, 15);
                mExcelView.setCellValue(mRow, 9, "Total Receipts");
                mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 10, totalExcl);
                mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 11, totalTax);
                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 12, total);

                // Only the detailed payment path adds to the day-end totals; totalQty stays zero
                // here.
                mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }
        }

        /// <summary>
        /// Lists every reversal type, with no product, levy or expense filter added.
        /// </summary>
        private async Task getReversals(bool pSummarised) => await getReversals(pSummarised, ReversalTypes.All);
        /// <summary>
        /// Writes reversals matched by mExport's reversal clause. pReversalTypes narrows the rows
        /// to product, levy or expense rows. The summarised form prints grouped lines with negated
        /// sums, and the detailed form lists each reversal with its edit and cancel details. Both
        /// add their totals to the day-end totals, so amounts here reduce the day-end figures.
        /// </summary>
        private async Task getReversals(bool pSummarised, ReversalTypes pReversalTypes)
        {
            int totalQty = 0;
            decimal totalExcl = 0, totalTax = 0, total = 0;
            try
            {
                string SQLstr;

                if (pSummarised)
                {
                    // Two blank rows before the title, which is written on the second of them.
                    mRow++;
                    mRow++;

                    // Grouped columns: 0 product name, 1 levy name, 2 expense name, 3 quantity, 4
                    // to 6 Excl, Tax and Amount, all multiplied by -1. A reversal of Amount 115
                    // and Tax1 15 therefore shows -100, -15 and -115.
                    SQLstr = "SELECT  (SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product" +
                             ",(SELECT GarletorLevies.Name FROM GarletorLevies WITH (NOLOCK) WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy" +
                             ",(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense" +
                             ",ISNULL(SUM(SdTransactions.Quantity), 0),(SUM(SdTransactions.Amount - SdTransactions.Tax1) * -1),(SUM(SdTransactions.Tax1) * -1),(SUM(SdTransactions.Amount) * -1) " +
                             "FROM SdTransactions" + mExport.GetReversalsSQLWhere();
                    // Each type adds its ID condition and its own title. For ReversalTypes.All, no
                    // condition and no title are added.
                    if (pReversalTypes == ReversalTypes.Charges)
                    {
                        SQLstr += " AND SdTransactions.ProductID IS NOT NULL";
                        mExcelView.setCellValue(mRow, 1, "Reversals - Sales (Charges)");
                    }
                    else if (pReversalTypes == ReversalTypes.Levies)
                    {
                        SQLstr += " AND SdTransactions.LevyID IS NOT NULL";
                        mExcelView.setCellValue(mRow, 1, "Reversals - Levies");
                    }
                    else if (pReversalTypes == ReversalTypes.Expenses)
                    {
                        SQLstr += " AND SdTransactions.ExpenseTypeID IS NOT NULL";
                        mExcelView.setCellValue(mRow, 1, "Reversals - Cost of Sales (Expenses)");
                    }
                    // Groups on all three keys, so one line per product, levy or expense type.
                    SQLstr += " GROUP BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID";

                    mExcelView.setRowFontBold(mRow);
                    var dataSetTemp1 = await HelperClass.GetDataSet1(SQLstr, "");
                    var dataSetTable1 = HelperClass.GetDataSetTable(dataSetTemp1);

                    foreach (DataRow rowTrans in dataSetTable1.Rows)
                    {
                        mRow++; mCol = 1;

                        // The name column is taken from the key that matches the type. For All, no
                        // name is written and the quantity lands in column 1.
                        if (pReversalTypes == ReversalTypes.Charges)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[0]).Trim());
                        else if (pReversalTypes == ReversalTypes.Levies)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[1]).Trim());
                        else if (pReversalTypes == ReversalTypes.Expenses)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rowTrans[2]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(rowTrans[3]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(rowTrans[4]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(rowTrans[5]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(rowTrans[6]));

                        totalQty += DBUtils.SQLObjectGetId(rowTrans[3]); totalExcl += DBUtils.SQLObjectGetDecimal(rowTrans[4]);
                        totalTax += DBUtils.SQLObjectGetDecimal(rowTrans[5]); total += DBUtils.SQLObjectGetDecimal(rowTrans[6]);
                    }

                    //total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The total row is written without the currency format used on the lines
                    // above.
                    mExcelView.setCellValue(mRow, 1, "Total Corrections/Reversals");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellValue(mRow, 5, total);

                    // Negated sums make these totals reduce the day-end figures.
                    mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
                }
                else
                {
                    // Amounts are negated in SQL. Positions read below: 0 ID, 1 created, 2
                    // effective, 3 product, 7 comments, 8 reservation, 9 guest, 10 group, 11
                    // account, 12 tax, 13 amount, 14 user, 15 editor, 16 reason, 17 cancel link,
                    // 18 cancelled row's recon, 19 DateChanged, 20 excl.
                    SQLstr = "SELECT  SdTransactions.TransactionID,SdTransactions.DateCreated,SdTransactions.DateEffective," +
                             "ISNULL(Prod.Name + ' ' + Prod.Description, '') AS Product,ISNULL(Lev.Name, '') AS Levy,ISNULL(Pay.Name, '') AS Payment,ISNULL(Exp.Name, '') AS Expense," +
                             "SdTransactions.Comments,SdTransactions.ReservationID,ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest,ISNULL(Res.GroupName, '') AS Grp," +
                             "ISNULL(A.Name, '') AS Account,(SdTransactions.Tax1 * -1),(SdTransactions.Amount * -1),ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName,ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser," +
                             "SdTransactions.ChangeReason,SdTransactions.Cancel_TransactionID,CancelT.SalesReconID,SdTransactions.DateChanged," +
                             "((SdTransactions.Amount - SdTransactions.Tax1) * -1) FROM SdTransactions WITH (NOLOCK) " +
                             " LEFT JOIN GarletorProducts Prod WITH (NOLOCK) ON Prod.ProductID = SdTransactions.ProductID" +
                             " LEFT JOIN GarletorLevies Lev WITH (NOLOCK) ON Lev.LevyID = SdTransactions.LevyID" +
                             " LEFT JOIN GarletorPaymentTypes Pay WITH (NOLOCK) ON Pay.PaymentTypeID = SdTransactions.PaymentTypeID" +
                             " LEFT JOIN GarletorExpenseTypes Exp WITH (NOLOCK) ON Exp.ExpenseTypeID = SdTransactions.ExpenseTypeID" +
                             " LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID" +
                             " LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID" +
                             " LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID" +
                             " LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID " +
                             " LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID " +
                             " LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID" +
                             mExport.GetReversalsSQLWhere();
                    // Same type filters as the summarised path; with All, every reversal type is
                    // kept.
                    if (pReversalTypes == ReversalTypes.Charges)
                        SQLstr += " AND SdTransactions.ProductID IS NOT NULL";
                    else if (pReversalTypes == ReversalTypes.Levies)
                        SQLstr += " AND SdTransactions.LevyID IS NOT NULL";
                    else if (pReversalTypes == ReversalTypes.Expenses)
                        SQLstr += " AND SdTransactions.ExpenseTypeID IS NOT NULL";
                    // Sorting by product, levy, payment and expense type keeps reversals of each
                    // kind together.
                    SQLstr += " ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";

                    // The day-end date is bound as @DateChanged. The text built here does not name
                    // that parameter, so it is available to whatever the reversal clause from
                    // mExport contains.
                    List<DBParam> dateParam = new List<DBParam>();
                    DBParam param = new DBParam();
                    param.Name = "@DateChanged";
                    param.DBType = DbType.DateTime;
                    param.Value = mReconDate;
                    dateParam.Add(param);

                    // GetDataSet2 takes the parameter list, unlike the other queries, which go
                    // through GetDataSet1 with no parameters.
                    var dataSetTemp1 = await HelperClass.GetDataSet2(SQLstr, dateParam);

                    var dataSetTable1 = HelperClass.GetDataSetTable(dataSetTemp1);

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // ReversalTypes.All gets the long title for the bottom-of-report block, while
                    // a single type gets just "Reversals".
                    if (pReversalTypes == ReversalTypes.All)
                        mExcelView.setCellValue(mRow++, 1, "Corrections/Reversals for transactions recorded on previous day-end - (will be exported to accounting system)");
                    else
                        mExcelView.setCellValue(mRow++, 1, "Reversals");

                    // Header with the five reversal columns, written on the row after the title.
                    createHeader(false, true);

                    foreach (DataRow row1 in dataSetTable1.Rows)
                    {
                        mRow++; mCol = 1;

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row1[0]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[1]).ToString());
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                        // The effective date is written as dd/MM/yyyy text, unlike the full
                        // DateTime text used for the created date.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row1[2]).ToString("dd/MM/yyyy"));
                        // Each text cell is written only when not null, and mCol advances only
                        // then. A null here would shift every later cell one column left of its
                        // header.
                        if (DBUtils.SQLObjectGetString(row1[3]) != null)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[3]).Trim());
                        if (DBUtils.SQLObjectGetString(row1[7]) != null)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[7]).Trim());
                        if (DBUtils.SQLObjectGetString(row1[8]) != null)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[8]).Trim());
                        if (DBUtils.SQLObjectGetString(row1[9]) != null)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[9]).Trim());
                        if (DBUtils.SQLObjectGetString(row1[10]) != null)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[10]).Trim());
                        if (DBUtils.SQLObjectGetString(row1[11]) != null)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[11]).Trim());

                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        // Excl comes from the negated SQL column 20, then tax (12) and amount
                        // (13), so these cells already carry the reversal sign.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row1[20]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row1[12]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row1[13]));

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[14]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row1[16]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[17]) != -1) ? (DBUtils.SQLObjectGetId(row1[17]).ToString()) : "");
                        // Red marks rows linked to a cancelled transaction.
                        if (DBUtils.SQLObjectGetId(row1[17]) > 0)
                            mExcelView.setRowFontColor(mRow, Color.Red);
                        // Day-end number of the cancelled transaction, blank when the lookup
                        // yields -1.
                        mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(row1[18]) != -1) ? (DBUtils.SQLObjectGetId(row1[18]).ToString()) : "");
                        mExcelView.setCellValue(mRow, mCol++, !(DBUtils.SQLObjectGetDateTime(row1[19]) == SqlDateTime.MinValue) ? (DBUtils.SQLObjectGetDateTime(row1[19]).ToString()) : "");

                        totalExcl += DBUtils.SQLObjectGetDecimal(row1[20]); totalTax += DBUtils.SQLObjectGetDecimal(row1[12]); total += DBUtils.SQLObjectGetDecimal(row1[13]);
                    }

                    // The total row is written on the next row with labels and amounts in columns
                    // 9 to 12, under the header's amount columns.
                    mExcelView.setRowFontBold(++mRow);
                    mExcelView.setCellValue(mRow, 9, "Total Corrections/Reversals");
                    mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 10, totalExcl);
                    mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 11, totalTax);
                    mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 12, total);

                    // Detailed reversals add only amounts; totalQty stays zero.
                    mTotalQty += totalQty; mTotalExcl += totalExcl; mTotalTax += totalTax; mTotal += total;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get transactions", e);
            }
        }

        /// <summary>
        /// Writes the detailed column header on the current row and leaves mRow unchanged, so
        /// callers write data from the next row. Columns 1 to 12 are fixed. Payments add Forex
        /// Amount at 13, which moves Created By to 14. Reversals add Edit/Cancel By, Reason, Cancel
        /// LinkID, Day-end No and Date Changed after Created By.
        /// </summary>
        private void createHeader(bool pIsPayments, bool pIsReversals)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "TransactionID");
            mExcelView.setCellValue(mRow, mCol++, "Created");
            mExcelView.setCellValue(mRow, mCol++, pIsPayments ? "Bank Date" : "Effective");
            mExcelView.setCellValue(mRow, mCol++, "Code");
            mExcelView.setCellValue(mRow, mCol++, "Comment");
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setCellValue(mRow, mCol++, "Group");
            mExcelView.setCellValue(mRow, mCol++, "Account");
            mExcelView.setCellValue(mRow, mCol++, "Amount Excl");
            // Whole-column currency format is set on columns 11 (Tax) and 12 (Amount). Amount Excl
            // in column 10 relies on the per-cell formats the sections apply.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            // Forex Amount is the 13th column, right-aligned and widened to 13, matching the forex
            // text getPayments writes there.
            if (pIsPayments)
            {
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellValue(mRow, mCol++, "Forex Amount");
            }
            mExcelView.setCellValue(mRow, mCol++, "Created By");
            // These five headers line up with columns 14 to 18, which the section writers fill for
            // reversed or cancelled rows.
            if (pIsReversals)
            {
                mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel By");
                mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel Reason");
                mExcelView.setCellValue(mRow, mCol++, "Cancel LinkID");
                mExcelView.setCellValue(mRow, mCol++, "Day-end No");
                mExcelView.setCellValue(mRow, mCol++, "Date Changed");
            }
            // mCol is returned to column 1 so the caller's next row starts at the left.
            mCol = 1;
        }

        /// <summary>
        /// Repairs duplicate cancellations across the whole SdTransactions table, not just this
        /// recon. Among rows sharing one Cancel_TransactionID, every row except the one the
        /// cancelled transaction points back to is zeroed. It also sets ExcludeMonthEnds on those
        /// rows. Because it updates data, it runs before any report query.
        /// </summary>
        public static async Task CheckReversals()
        {
            try
            {
                // Example: rows A and B both have Cancel_TransactionID X, and X's own
                // Cancel_TransactionID is A. B is not A, so B gets its amount and taxes zeroed,
                // while A is kept. If X's Cancel_TransactionID is NULL, the <> comparison is
                // unknown and neither row changes.
                await SetDataSet1("UPDATE SdTransactions SET Amount=0,Tax=0,Tax1=0,Tax2=0,Tax3=0,Tax4=0,Tax5=0,ExcludeMonthEnds="
                + DatabaseHandler.SQLBoolean(true) + " WHERE Cancel_TransactionID IN (SELECT x.Cancel_TransactionID FROM SdTransactions x WITH (NOLOCK) WHERE x.Cancel_TransactionID IS NOT NULL GROUP BY x.Cancel_TransactionID HAVING (count(*)>1))" +
                    " AND TransactionID <> (SELECT t.Cancel_TransactionID FROM SdTransactions t WITH (NOLOCK) WHERE t.TransactionID = SdTransactions.Cancel_TransactionID)", "");
            }
            catch (Exception e)
            {
                // The failure is wrapped; doDayEnd's handler then wraps it again.
                throw new Exception("Could not verify Month-end reversals", e);
            }
        }

        /// <summary>
        /// Reads the recon's SalesReconDate. The int ID is concatenated straight into the SQL.
        /// </summary>
        private async Task<DateTime> getDayEndDate(int pReconID)
        {
            // Default used when no recon row is found, so a missing recon reports against the
            // current date rather than failing.
            DateTime result = Methods.GetCurrentDate();
            try
            {
                var tDS = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pReconID, ""));
                // Every returned row overwrites the result, so if several rows match, the last one
                // wins.
                foreach (DataRow row in tDS.Rows)
                    result = DBUtils.SQLObjectGetDateTime(row[0]);
            }
            catch (Exception e)
            {
                // Wrapped so doDayEnd's error chain names the date lookup.
                throw new Exception("Could not get Day-end Date", e);
            }

            return result;
        }

        /// <summary>
        /// Runs a non-query statement through a DatabaseHandler. It passes the shared database name
        /// when pSharedDBName is non-empty, and an empty name otherwise. It returns the count from
        /// ExecuteNonQuery.
        /// </summary>
        public static async Task<int> SetDataSet1(string pSQLstr, string pSharedDBName)
        {
            var dbname = "";
            if (!string.IsNullOrEmpty(pSharedDBName))
                dbname = pSharedDBName;

            // The handler is disposed when the using block ends, including when the command
            // throws.
            using (var DB = DatabaseHandler.GetDatabaseHandler(dbname))
            {
                DB.CreateCommand(pSQLstr, null);
                // The command timeout is set to 0 before execution.
                DB.SetCommandTimeout(0);
                return await DB.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
