/*
 * Builds a one-sheet spreadsheet of transaction totals for a date range and turns it into a
 * ReportModel. ManageDepartmentReport walks the cached product, expense and payment types in a
 * fixed section order: Accommodation, Conference, Other, POS, Expenses, Payments Received and
 * Payments Made. For each type it builds a SQL filter fragment and calls getTaxAmount, which runs
 * one aggregate query and returns the tax-exclusive amount, the tax and the tax-inclusive amount.
 * Nonzero exclusive amounts become rows, and every result is added into a section subtotal. Each
 * subtotal is then folded into running totals that feed Total Income, Daily Total, Grand Total and
 * the Income figure written back into row 1. Row and column cursors are locals that move as cells
 * are written, so the order of the blocks decides the sheet layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using System.Data;
using BelraBex;
using DatabaseHandlers;
using Logging;
using Infrastructure.Common.Structs;


namespace TorteBex.Revenue
{
    /// <summary>
    /// Keeps a few per-report fields, but the report method lays out the sheet with local cursors
    /// and a local sheet, and the query helper is static. Each call to ManageDepartmentReport
    /// therefore builds its layout from nothing.
    /// </summary>
    public class ManageDepartment
    {
        /// <summary>
        /// Receives the three out values of getTaxAmount. The report reuses one instance for every
        /// query. getTaxAmount sets all three to zero before it queries, so no value carries over
        /// from the previous category.
        /// </summary>
        public struct TaxAmountStruct
        {
            /// <summary>
            /// Derived as the summed Amount minus the summed tax columns. It is the only figure
            /// shown on item lines, and a zero here hides the line.
            /// </summary>
            public decimal ExclTax;
            /// <summary>
            /// The summed Amount column as stored, so stored amounts are treated as already
            /// including tax.
            /// </summary>
            public decimal InclTax;
            /// <summary>
            /// The sum of Tax1 to Tax5 over the matched rows.
            /// </summary>
            public decimal Tax;
        }

        private ClosedXML mExcelView;
        /// <summary>
        /// Both are set to 1 at the start of each report. Cell placement itself is driven by the
        /// local iRow and iCol.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Copied from pEffective at the start of each report. getTaxAmount is static and takes the
        /// flag as its own parameter of the same name, so it never reads this field.
        /// </summary>
        private bool pPayByEff;

        /// <summary>
        /// Writes every section from top to bottom and returns the converted report. pEffective
        /// chooses whether payment rows are matched on DateEffective or on BankDate (see
        /// getTaxAmount); non-payment rows always use DateEffective. Every getTaxAmount call runs
        /// its own query and waits for it, so the cost grows with the number of active categories
        /// multiplied by the number of blocks that loop over them.
        /// </summary>
        public async Task<ReportModel> ManageDepartmentReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pBank)
        {
            // These three lines become the report description that goes to the converter together
            // with header at the end. The first line repeats the title.
            List<string> description = new List<string>();

            pPayByEff = pEffective;
            string header = "Manage by Department";
            description.Add("Manage by Department");
            description.Add("This report displays all income where the effective date of the transaction falls between the user specified period, and is summarised per category and split into Accommodation, Conference and POS sections.");
            description.Add("Expenses are grouped by expense types. For payments, the option is given to generate according to Effective or Bank Dates of payments and these are grouped by payment types.");


            // Fixed at -1 here. So the opening-balance block below is skipped, openingBalance
            // stays 0, and every getTaxAmount call takes its date-range branch instead of the
            // reconciliation branch.
            int pReconID = (-1);

            mCol = 1;
            mRow = 1;

            // All cells are written into this local sheet. The cursors iRow and iCol, not mRow and
            // mCol, decide where each value lands.
            ClosedXML excelView = new ClosedXML("Manage by Department");

            int iRow = 1;
            int iCol = 1;
            string sSql;
            // The subTotal values collect one section and are reset after that section's total
            // row. The currentTotal values accumulate every section and feed Total Income, Daily
            // Total and Grand Total.
            decimal subTotalExcl = 0;
            decimal subTotalTax = 0;
            decimal subTotalIncl = 0;
            decimal currentTotalExcl = 0;
            decimal currentTotalTax = 0;
            decimal currentTotalIncl = 0;

            // One struct serves as the out target for every getTaxAmount call below. Its fields
            // are overwritten on each call.
            ManageDepartment.TaxAmountStruct taxAmount = new ManageDepartment.TaxAmountStruct();

            #region Setup Excel

            excelView.setPageOrientation(true);

            // Columns 1 to 6 all get width 20. iRow is still 1 here, so iRow + 1 to iRow + 5
            // address columns 2 to 6. Column 1 holds section names, column 2 group labels, column
            // 3 item names, and columns 4 to 6 the Excl, VAT and Incl amounts.
            excelView.setColWidth(iCol, 20);
            excelView.setColWidth(iRow + 1, 20);
            excelView.setColWidth(iRow + 2, 20);
            excelView.setColWidth(iRow + 3, 20);
            excelView.setColWidth(iRow + 4, 20);
            excelView.setColWidth(iRow + 5, 20);

            // Only columns 4 to 6 hold amounts, so only they get the currency format and right
            // alignment. Amounts are still written as strings rounded to two places by
            // ToString("0.00") in the current culture.
            string currencyFormat = excelView.getCurrencyFormat();

            excelView.setColFormat(4, currencyFormat);
            excelView.setColFormat(5, currencyFormat);
            excelView.setColFormat(6, currencyFormat);
            excelView.setColAlignment(4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColAlignment(5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColAlignment(6, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

            // Section and group label columns are bold for the whole sheet.
            excelView.setColFontBold(1);
            excelView.setColFontBold(2);

            // Row 1 is kept free for the Income summary, which is written once the income sections
            // are totalled. Row 2 stays blank, so content starts at row 3.
            iRow++;
            iRow++;

            decimal openingBalance = 0;

            // Only a positive reconciliation ID writes the Opening Balance row, at row 3, and sets
            // openingBalance, which is later added to the Grand Total.
            if (pReconID > 0)
            {
                #region Header
                iCol = 1;

                // WITH (NOLOCK) lets the read go ahead without waiting for locks held by writers,
                // so it can see uncommitted rows.
                DataTable dtTotal = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT OpeningBalance FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + pReconID.ToString(), ""));

                // If no reconciliation row comes back, the opening balance stays 0 but its row is
                // still written.
                if (dtTotal.Rows.Count > 0)
                {
                    openingBalance = DBUtils.SQLObjectGetDecimal(dtTotal.Rows[0].ItemArray[0]);
                }

                excelView.setRowFontBold(iRow);
                excelView.setCellValue(iRow, iCol++, "Opening Balance");
                // After the label iCol is 2, so the balance lands in column 2. That cell gets its
                // own currency format because only columns 4 to 6 were formatted above.
                excelView.setCellFormat(iRow, iCol, excelView.getCurrencyFormat());
                excelView.setCellValue(iRow++, iCol, openingBalance.ToString("0.00"));
                #endregion
            }

            #endregion

            // Cursors and totals are reset to their starting values, so the income sections begin
            // from zero whether or not the header block ran.
            iCol = 1;

            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;

            currentTotalExcl = 0;
            currentTotalTax = 0;
            currentTotalIncl = 0;

            /***********************************/
            /**Accommodation Section (Incoming)**/
            /***********************************/

            #region Accommodation

            iCol = 4;
            // Without the opening-balance row this is row 4. It gets a small, bold, right-aligned
            // "Total Excl" caption over column 4, the only amount column the income sections fill.
            iRow++;

            excelView.setRowFontBold(iRow);
            excelView.setRowFontSize(iRow, 8);
            excelView.setRowAlignment(iRow, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(iRow++, iCol++, "Total Excl");

            #region Accommodation Incoming
            iCol = 1;
            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;


            // The section label takes column 1 of the current row, and the first nonzero category
            // is written on that same row.
            excelView.setCellValue(iRow, iCol++, "Accommodation");

            // Accommodation categories sit at group level: name in column 2, column 3 skipped,
            // amount in column 4. iRow moves only when a line is written, so a category with a
            // zero exclusive amount leaves no row, yet its Tax and Incl still reach the subtotals.
            // Example: two nonzero categories starting at row 5 fill rows 5 and 6 and leave iRow
            // at 7. The iRow++ below then leaves row 7 blank, and the next group label goes on row
            // 8.
            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Accommodation)
                {
                    iCol = 2;

                    // A transaction joins a category through its own MainCategoryID when that is
                    // set, otherwise through its product's ProductTypeID via the LEFT JOIN in
                    // getTaxAmount. The two branches exclude each other, so a row matches at most
                    // one category. Every fragment starts with " AND" because getTaxAmount appends
                    // it directly after its own WHERE conditions.
                    sSql = " AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    // Zero exclusive amounts are hidden from the sheet. The subtotals below are
                    // still updated for every category, whether shown or not.
                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            // The blank row from this increment separates groups. After an empty group it moves
            // past the label row that was left alone.
            iRow++;
            iCol = 2;
            // The group label takes column 2 of the current row, and the first nonzero item shares
            // that row in columns 3 and 4. If every item is zero, the label row stands alone.
            excelView.setCellValue(iRow, iCol++, "Extras(excl POS) ");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // Extras here are Extra-category rows transferred from reservations that are
                    // neither conference nor conference-room, matched on
                    // TransferedFrom_ReservationID. ProductID 3 is excluded because the
                    // Cancellation Fees row counts it. Rows on a POS tab are excluded because the
                    // POS section reports them.
                    sSql = " AND SdTransactions.TransferedFrom_ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + " And   R.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " ) AND SdTransactions.ProductID<>" + 3 + " AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Swopped in POS");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // Swopped in POS takes Extra-category rows on non-conference reservations
                    // whose ConsumedIndicator is true. It matches on ReservationID rather than
                    // TransferedFrom_ReservationID and adds no PosTabID condition.
                    sSql = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true) + " AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            // Each fixed-row group below follows the same pattern: a blank row, then a label in
            // column 2.
            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Levies");
            // Levies have no item name. The extra iCol++ moves from column 3 to column 4, so the
            // single amount lands in column 4 on the label's row.
            iCol++;

            // One query covers every levy, meaning any non-null LevyID, on non-conference
            // reservations outside POS tabs.
            sSql = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.LevyID is not null";
            getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

            if (taxAmount.ExclTax != 0)
            {
                excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
            }
            subTotalExcl += taxAmount.ExclTax;
            subTotalTax += taxAmount.Tax;
            subTotalIncl += taxAmount.InclTax;

            iRow++;
            iCol = 2;
            // iCol is not advanced here because the loop sets it to 3 for the item name.
            excelView.setCellValue(iRow, iCol, "Gratuities");

            foreach (SdlExpenseTypeModel expType in GarletorCache.ExpenseTypes)
            {
                // Only the active expense type with ID 26 is listed under this heading. The
                // Expenses section later skips the same ID, so its rows are not counted there as
                // well.
                if (expType.IsActive && expType.ExpenseTypeID == 26)
                {
                    iCol = 3;

                    sSql = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.PosTabID IS NULL AND SdTransactions.ExpenseTypeID=" + expType.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, expType.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            // Cancellation Fees uses the same single-amount layout as Levies: label in column 2,
            // amount in column 4.
            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Cancellation Fees");
            iCol++;

            // ProductID 3 is the product left out of the Extras groups above. Its rows on
            // non-conference reservations are counted here instead.
            sSql = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.ProductID=" + 3;
            getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

            if (taxAmount.ExclTax != 0)
            {
                excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
            }
            subTotalExcl += taxAmount.ExclTax;
            subTotalTax += taxAmount.Tax;
            subTotalIncl += taxAmount.InclTax;

            // The section total goes on a bold row: label in column 1, then two increments skip
            // columns 2 and 3, so the amount lands in column 4.
            iRow++;
            iCol = 1;

            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total Accommodation");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, subTotalExcl.ToString("0.00"));

            iCol = 1;

            // The subtotal must be folded into the running totals before it is reset. Total Income
            // below relies on this to add up all four income sections.
            currentTotalExcl += subTotalExcl;
            currentTotalTax += subTotalTax;
            currentTotalIncl += subTotalIncl;

            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;

            #endregion

            /*******************************/
            /**Conference Section-Incoming**/
            /*******************************/
            #region Conference

            iRow++;

            // iCol was reset to 1 after Total Accommodation, so "Conference" goes in column 1.
            // This block mirrors Accommodation, with the reservation filters switched to
            // conference reservations.
            excelView.setCellValue(iRow, iCol++, "Conference");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Conference)
                {
                    iCol = 2;

                    // Uses the same category match as Accommodation, but for Conference product
                    // types. As there, no reservation condition is added.
                    sSql = " AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Extras(excl POS) ");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // A reservation qualifies here if either IsConference or IsConfRoom is true.
                    // Conference-room reservations therefore land in this group and not in the
                    // Accommodation extras, which require both flags to be false.
                    sSql = " AND SdTransactions.TransferedFrom_ReservationID in (select R.ReservationID from SdReservations R where (R.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR R.IsConfRoom=" + DatabaseHandler.SQLBoolean(true) + " )) AND SdTransactions.ProductID<>" + 3 + " AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Swopped in POS");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // Matches on ReservationID with IsConference true and ConsumedIndicator true.
                    // This is the conference counterpart of the Accommodation swop query.
                    sSql = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true) + " AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Levies");
            iCol++;

            // Conference levies, gratuities and cancellation fees filter on IsConference true
            // only, the complement of the IsConference false filters in the Accommodation block.
            sSql = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select ReservationID from SdReservations where IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.LevyID is not null";
            getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

            if (taxAmount.ExclTax != 0)
            {
                excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
            }
            subTotalExcl += taxAmount.ExclTax;
            subTotalTax += taxAmount.Tax;
            subTotalIncl += taxAmount.InclTax;

            // Same layout as the Accommodation gratuities: the label stays in column 2, and the
            // loop writes the name in column 3 and the amount in column 4.
            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Gratuities");

            foreach (SdlExpenseTypeModel expType in GarletorCache.ExpenseTypes)
            {
                if (expType.IsActive && expType.ExpenseTypeID == 26)
                {
                    iCol = 3;

                    sSql = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.PosTabID IS NULL AND SdTransactions.ExpenseTypeID=" + expType.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, expType.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Cancellation Fees");
            iCol++;

            sSql = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.ProductID=" + 3;
            getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

            if (taxAmount.ExclTax != 0)
            {
                excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
            }
            subTotalExcl += taxAmount.ExclTax;
            subTotalTax += taxAmount.Tax;
            subTotalIncl += taxAmount.InclTax;

            iRow++;
            iCol = 1;

            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total Conferences");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, subTotalExcl.ToString("0.00"));

            iCol = 1;

            currentTotalExcl += subTotalExcl;
            currentTotalTax += subTotalTax;
            currentTotalIncl += subTotalIncl;

            #endregion

            // The conference subtotal was already added to the running totals above. This reset
            // clears it for the Other section.
            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;

            #endregion Accommodation

            /******************************/
            /**Other Section-Incoming     */
            /******************************/
            #region Other

            iCol = 1;
            // One blank row separates the Conference total from the Other section.
            iRow++;

            excelView.setCellValue(iRow, iCol++, "Other");
            // The Debtors group takes Extra-category transactions that have no reservation but do
            // have an account, outside POS tabs.
            excelView.setCellValue(iRow, iCol++, "Debtors (excl POS Postings)");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    sSql = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is not null AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Casual Sales");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // Casual Sales matches Debtors except that there is no account either.
                    // Together the two groups split non-reservation, non-POS Extra rows by whether
                    // AccountID is set.
                    sSql = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is null AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Levies");
            iCol++;

            // This levy query has no AccountID condition, so it covers both debtor and casual
            // transactions that have no reservation and no POS tab.
            sSql = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null AND SdTransactions.LevyID is not null";
            getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

            if (taxAmount.ExclTax != 0)
            {
                excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
            }
            subTotalExcl += taxAmount.ExclTax;
            subTotalTax += taxAmount.Tax;
            subTotalIncl += taxAmount.InclTax;

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Gratuities");

            foreach (SdlExpenseTypeModel expType in GarletorCache.ExpenseTypes)
            {
                if (expType.IsActive && expType.ExpenseTypeID == 26)
                {
                    iCol = 3;

                    // Gratuities here take expense type 26 on rows with neither a reservation nor
                    // a POS tab, whether or not an account is set.
                    sSql = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null AND SdTransactions.ExpenseTypeID=" + expType.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, expType.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 1;

            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total Other");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, subTotalExcl.ToString("0.00"));

            iCol = 1;

            // Running totals now hold Accommodation, Conference and Other. POS is added next.
            currentTotalExcl += subTotalExcl;
            currentTotalTax += subTotalTax;
            currentTotalIncl += subTotalIncl;

            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;

            #endregion

            /***********************************/
            /**POS Section (Incoming)           */
            /***********************************/
            #region POS

            iRow++;
            iCol = 1;

            // The POS label is followed by an iCol++ with no group label. The first loop therefore
            // writes walk-in POS items in column 3, starting on the POS label's row.
            excelView.setCellValue(iRow, iCol++, "POS");
            iCol++;

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // Walk-in POS means PosTabID is set and there is neither a reservation nor an
                    // account.
                    sSql = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is null AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "POS Posting to Reservations");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // Covers POS postings to non-conference reservations, with ProductID 3
                    // excluded. ConsumedIndicator false is required only inside the MainCategoryID
                    // branch of the category match, so rows matched through the product's type
                    // have no ConsumedIndicator condition.
                    sSql = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.ReservationID is not null AND SdTransactions.ProductID<>" + 3 + " AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "POS Posting to Conference");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // Same query as the reservation group, but for reservations with IsConference
                    // true.
                    sSql = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.ReservationID is not null AND SdTransactions.ProductID<>" + 3 + " AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "POS Posting to Accounts");

            foreach (SdhProductTypeModel mycat in GarletorCache.ProductTypes)
            {
                if (mycat.IsActive && mycat.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // POS postings to accounts: a POS tab and an account, but no reservation.
                    sSql = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is not null AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.MainCategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + mycat.ProductTypeID + ")) OR ((SdTransactions.MainCategoryID IS NOT NULL) AND (SdTransactions.MainCategoryID = " + mycat.ProductTypeID + ")))";
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Levies");
            iCol++;

            // POS levies count every POS-tab row that has a levy, whatever its reservation or
            // account.
            sSql = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.LevyID is not null";
            getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

            if (taxAmount.ExclTax != 0)
            {
                excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
            }
            subTotalExcl += taxAmount.ExclTax;
            subTotalTax += taxAmount.Tax;
            subTotalIncl += taxAmount.InclTax;

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Gratuities");

            foreach (SdlExpenseTypeModel expType in GarletorCache.ExpenseTypes)
            {
                if (expType.IsActive && expType.ExpenseTypeID == 26)
                {
                    iCol = 3;

                    // POS gratuities take expense type 26 on any POS-tab row, with no reservation
                    // or account condition.
                    sSql = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ExpenseTypeID=" + expType.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, expType.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 1;

            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total POS");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, subTotalExcl.ToString("0.00"));

            iCol = 1;

            // After this, the running totals hold all four income sections and nothing else. Total
            // Income below shows exactly that.
            currentTotalExcl += subTotalExcl;
            currentTotalTax += subTotalTax;
            currentTotalIncl += subTotalIncl;

            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;

            #endregion

            /***************/
            /**TOTAL (Incoming)  */
            /***************/
            #region TOTAL INCOMING

            iCol = 4;
            // The income block closes with a caption row over columns 4 to 6. It is followed by
            // Total Income, which, unlike the section totals, shows Excl, VAT and Incl from the
            // running totals.
            iRow++;

            excelView.setRowFontBold(iRow);
            excelView.setRowFontSize(iRow, 8);
            excelView.setRowAlignment(iRow, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(iRow, iCol++, "Total Excl");
            excelView.setCellValue(iRow, iCol++, "VAT");
            excelView.setCellValue(iRow++, iCol++, "Total Incl");

            iCol = 1;

            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total Income");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow, iCol++, currentTotalExcl.ToString("0.00"));
            excelView.setCellValue(iRow, iCol++, currentTotalTax.ToString("0.00"));
            excelView.setCellValue(iRow++, iCol++, currentTotalIncl.ToString("0.00"));

            iCol = 1;

            // Row 1 was kept free at the start. Now that income is known, its inclusive total goes
            // in column 2, with a currency format of its own because column 2 has none.
            excelView.setRowFontBold(1);
            excelView.setCellValue(1, iCol++, "Income");
            excelView.setCellFormat(1, iCol, excelView.getCurrencyFormat());
            excelView.setCellValue(1, iCol, currentTotalIncl.ToString("0.00"));

            #endregion
            /******************************/
            /***Expenses Section-Outgoing ***/
            /******************************/
            #region Expenses

            iCol = 1;

            // The Expenses subtotal starts from zero, but the running totals keep their income
            // values and go on accumulating.
            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;

            // Expense
            iRow++;

            excelView.setRowFontBold(iCol);
            excelView.setCellValue(iRow, iCol++, "Expenses");

            // Every active expense type except 26 and 6 gets a line. Those two are reported under
            // Gratuities and Commission Paid, so leaving them out here keeps them from being
            // counted twice. The filter has no reservation or POS condition, so every matching
            // transaction in the period counts.
            foreach (SdlExpenseTypeModel mycat in GarletorCache.ExpenseTypes)
            {
                if (mycat.IsActive && mycat.ExpenseTypeID != 26 && mycat.ExpenseTypeID != 6)
                {
                    iCol = 3;

                    sSql = " AND SdTransactions.ExpenseTypeID=" + mycat.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, mycat.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 1;

            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total Expenses");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, subTotalExcl.ToString("0.00"));

            // Expense amounts are added to the running totals with whatever sign they are stored
            // with. Daily Total later combines income and outgoing sections on that basis.
            currentTotalExcl += subTotalExcl;
            currentTotalTax += subTotalTax;
            currentTotalIncl += subTotalIncl;

            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;

            #endregion

            /***********************************/
            /**Payments Recvd Section-Incoming**/
            /***********************************/
            #region Payments Revd

            iCol = 1;
            // Payments Received starts with its section label in column 1 and the first group
            // label in column 2 on the same row.
            iRow++;

            excelView.setCellValue(iRow, iCol++, "Payments Received");
            excelView.setCellValue(iRow, iCol++, "Deposit Accommodation");

            // Each group of Payments Received loops over the active payment types not flagged
            // ShowAsRefund, writing one line per type with a nonzero amount.
            foreach (SdlPaymentTypeModel paytype in GarletorCache.PaymentTypes)
            {
                /*Deposit*/
                if (paytype.IsActive && paytype.ShowAsRefund == false)
                {
                    iCol = 3;

                    // DATEADD(dd, 0, DATEDIFF(dd, 0, DateEffective)) strips the time from
                    // DateEffective. A payment on a non-conference reservation whose effective day
                    // is later than its BankDate counts as a deposit. Example: an effective day of
                    // D+3 at 10:00 truncates to D+3, which is after a BankDate of D. The
                    // Accommodation group below takes the <= case.
                    sSql = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) > SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + paytype.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, paytype.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Deposit Conference");

            foreach (SdlPaymentTypeModel paytype in GarletorCache.PaymentTypes)
            {
                /*Deposit*/
                if (paytype.IsActive && paytype.ShowAsRefund == false)
                {
                    iCol = 3;

                    // Conference deposits match on Conf_ReservationID rather than ReservationID,
                    // using the same truncated-date comparison.
                    sSql = " AND SdTransactions.Conf_ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) > SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + paytype.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, paytype.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Accommodation");

            foreach (SdlPaymentTypeModel paytype in GarletorCache.PaymentTypes)
            {
                if (paytype.IsActive && paytype.ShowAsRefund == false)
                {
                    iCol = 3;

                    // Non-deposit accommodation payments additionally require no POS tab, because
                    // POS payments have their own group below.
                    sSql = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) <= SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + paytype.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, paytype.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Conference");

            foreach (SdlPaymentTypeModel paytype in GarletorCache.PaymentTypes)
            {
                if (paytype.IsActive && paytype.ShowAsRefund == false)
                {
                    iCol = 3;

                    sSql = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.DateEffective <= SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + paytype.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, paytype.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Debtors");

            foreach (SdlPaymentTypeModel paytype in GarletorCache.PaymentTypes)
            {
                if (paytype.IsActive && paytype.ShowAsRefund == false)
                {
                    iCol = 3;

                    // Debtor and Casual Sales payments split non-reservation, non-POS payments by
                    // whether an AccountID is present.
                    sSql = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null and SdTransactions.AccountID is not null AND SdTransactions.PaymentTypeID = " + paytype.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, paytype.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Casual Sales");

            foreach (SdlPaymentTypeModel paytype in GarletorCache.PaymentTypes)
            {
                if (paytype.IsActive && paytype.ShowAsRefund == false)
                {
                    iCol = 3;

                    sSql = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null and SdTransactions.AccountID is null AND SdTransactions.PaymentTypeID = " + paytype.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, paytype.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "POS Payments");

            foreach (SdlPaymentTypeModel paytype in GarletorCache.PaymentTypes)
            {
                if (paytype.IsActive && paytype.ShowAsRefund == false)
                {
                    iCol = 3;

                    // POS Payments take every payment on a POS tab, whatever its reservation or
                    // account.
                    sSql = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.PaymentTypeID = " + paytype.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, paytype.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 1;

            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total Payments");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, subTotalExcl.ToString("0.00"));

            // The received-payments subtotal joins the running totals that will make up Daily
            // Total.
            currentTotalExcl += subTotalExcl;
            currentTotalTax += subTotalTax;
            currentTotalIncl += subTotalIncl;

            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;

            #endregion

            /***********************************/
            /**Payments Made Section-Outgoing  */
            /***********************************/
            #region Payments Made

            iCol = 1;
            iRow++;

            excelView.setCellValue(iRow, iCol++, "Payments Made");
            excelView.setCellValue(iRow, iCol++, "Refund");

            foreach (SdlPaymentTypeModel paytype in GarletorCache.PaymentTypes)
            {
                // Refund lines use the payment types flagged ShowAsRefund, the complement of the
                // Payments Received loops, with no further filter.
                if (paytype.IsActive && paytype.ShowAsRefund == true)
                {
                    iCol = 3;

                    sSql = " AND SdTransactions.PaymentTypeID=" + paytype.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

                    if (taxAmount.ExclTax != 0)
                    {
                        excelView.setCellValue(iRow, iCol++, paytype.Name);
                        excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
                    }
                    subTotalExcl += taxAmount.ExclTax;
                    subTotalTax += taxAmount.Tax;
                    subTotalIncl += taxAmount.InclTax;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Commission Paid");
            iCol = 3;
            // Commission Paid is a single amount for expense type 6. The iCol++ inside the if
            // moves from 3 to 4, so the amount lands in column 4 and column 3 stays empty.
            sSql = " AND SdTransactions.ExpenseTypeID=" + 6;
            getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

            if (taxAmount.ExclTax != 0)
            {
                iCol++;
                excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
            }
            subTotalExcl += taxAmount.ExclTax;
            subTotalTax += taxAmount.Tax;
            subTotalIncl += taxAmount.InclTax;

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Payouts (Suppliers)");
            iCol = 3;
            // Payouts are all transactions with PaymentTypeID 20, using the same single-amount
            // layout as Commission Paid.
            sSql = " AND SdTransactions.PaymentTypeID=20";
            getTaxAmount(pReconID, pEffective, pStartDate, pEndDate, sSql, out taxAmount.ExclTax, out taxAmount.Tax, out taxAmount.InclTax);

            if (taxAmount.ExclTax != 0)
            {
                iCol++;
                excelView.setCellValue(iRow++, iCol++, taxAmount.ExclTax.ToString("0.00"));
            }
            subTotalExcl += taxAmount.ExclTax;
            subTotalTax += taxAmount.Tax;
            subTotalIncl += taxAmount.InclTax;

            iRow++;
            iCol = 1;

            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total Payments Made");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, subTotalExcl.ToString("0.00"));

            // An extra blank row comes before the closing caption row.
            iRow++;

            currentTotalExcl += subTotalExcl;
            currentTotalTax += subTotalTax;
            currentTotalIncl += subTotalIncl;

            subTotalExcl = 0;
            subTotalTax = 0;
            subTotalIncl = 0;
            #endregion

            /***************/
            /**TOTAL     */
            /***************/
            #region TOTAL
            iCol = 4;

            // The caption row repeats the Excl, VAT and Incl headings over columns 4 to 6 for the
            // two final totals.
            excelView.setRowFontBold(iRow);
            excelView.setRowFontSize(iRow, 8);
            excelView.setRowAlignment(iRow, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(iRow, iCol++, "Total Excl");
            excelView.setCellValue(iRow, iCol++, "VAT");
            excelView.setCellValue(iRow++, iCol++, "Total Incl");

            iCol = 1;
            excelView.setRowFontBold(iRow);
            // Daily Total is the signed sum of every section, income, expenses and payments alike,
            // in all three columns.
            excelView.setCellValue(iRow, iCol++, "Daily Total");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow, iCol++, currentTotalExcl.ToString("0.00"));
            excelView.setCellValue(iRow, iCol++, currentTotalTax.ToString("0.00"));
            excelView.setCellValue(iRow++, iCol++, currentTotalIncl.ToString("0.00"));

            iRow++;
            iCol = 1;

            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Grand Total");
            iCol++;
            iCol++;
            // Grand Total adds openingBalance to Excl and Incl but not to VAT, so with pReconID at
            // -1 it equals Daily Total. Example: a Daily Total Incl of 1150.00 with an opening
            // balance of 200.00 prints 1350.00.
            excelView.setCellValue(iRow, iCol++, (currentTotalExcl + openingBalance).ToString("0.00"));
            excelView.setCellValue(iRow, iCol++, currentTotalTax.ToString("0.00"));
            excelView.setCellValue(iRow++, iCol++, (currentTotalIncl+ openingBalance).ToString("0.00"));
            #endregion

            // The converter receives the finished sheet along with the title, the description
            // lines and the date range as passed in.
            return ReportConverter.Converter.ConvertFromExcel(excelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Runs one aggregate query over SdTransactions, left-joined to GarletorProducts, and
        /// returns its results through the three out parameters. The SQL is always the base
        /// conditions followed by pWhereStr, so pWhereStr must be empty or begin with a connective
        /// such as " AND".
        /// </summary>
        private static void getTaxAmount(int pReconID, bool pPayByEff, DateTime pStartDate, DateTime pEndDate, string pWhereStr, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            string sSql;

            // The end date is moved to the last second of its day. An end of day D at 14:00
            // becomes D at 00:00, then D+1 at 00:00, then D at 23:59:59, so the <= comparisons
            // include the whole end day.
            DateTime dEndDate = pEndDate.Date;

            dEndDate = dEndDate.AddDays(1);
            pEndDate = dEndDate.AddSeconds(-1);

            // All three outputs start at zero, so a failed read never leaves values from an
            // earlier call.
            amountExcl = tax = amountInc = 0;

            try
            {
                // With a reconciliation ID, the date range and cancellation filter are not used.
                // Rows captured in the reconciliation add their Amount and taxes, and rows matched
                // only through Reversed_SalesReconID subtract them. Example: a 200.00 row in the
                // reconciliation plus a 50.00 row reversed in it sums to 150.00.
                if (pReconID > 0)
                {
                    sSql = "SELECT SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Amount ELSE (SdTransactions.Amount * -1) END)" +
                               ",SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax1 ELSE (SdTransactions.Tax1 * -1) END)" +
                               ",SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax2 ELSE (SdTransactions.Tax2 * -1) END)" +
                               ",SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax3 ELSE (SdTransactions.Tax3 * -1) END)" +
                               ",SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax4 ELSE (SdTransactions.Tax4 * -1) END)" +
                               ",SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax5 ELSE (SdTransactions.Tax5 * -1) END) " +
                            "FROM SdTransactions WITH (NOLOCK) " +
                            " LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID where (SdTransactions.SalesReconID = " + pReconID.ToString() + " OR SdTransactions.Reversed_SalesReconID = " + pReconID.ToString() + ")";
                }
                else
                {
                    // Without a reconciliation, the same six sums are taken over the date range.
                    sSql = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5) " +
                           "FROM SdTransactions WITH (NOLOCK) " +
                            " LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID where ";

                    // Effective mode filters every row on DateEffective within the range.
                    if (pPayByEff == true)
                    {
                        sSql += " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                    }
                    else
                    {
                        // Bank mode uses DateEffective for rows with no payment type and BankDate
                        // for payment rows. The BankDate upper bound is strict, so a BankDate at
                        // exactly the adjusted end of 23:59:59 falls outside.
                        sSql += " ((SdTransactions.PaymentTypeID is null and SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate)";
                        sSql += " OR (SdTransactions.PaymentTypeID is not null and BankDate >= @StartDate and BankDate < @EndDate))";
                    }

                    // Rows that carry a Cancel_TransactionID are left out of the date-range sums.
                    sSql += " AND SdTransactions.Cancel_TransactionID IS NULL";
                }

                sSql += pWhereStr;

                List<DBParam> param = new List<DBParam>();
                // @StartDate is cut to midnight of the start day, so the range runs from the start
                // of the first day to the last second of the final day.
                param.Add(new DBParam() { Name = "@StartDate", DBType= DbType.DateTime, Value = pStartDate.Date });
                param.Add(new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });

                // An aggregate query without GROUP BY returns exactly one row, so the loop body
                // runs once. .Result blocks the calling thread until the query finishes.
                foreach (DataRow dr in HelperClass.GetDataSetTable( HelperClass.GetDataSet2(sSql,param).Result).Rows)
                {
                    // The stored Amount is read as the inclusive figure, the five tax columns are
                    // summed as tax, and the exclusive amount is derived. Example: Amount 115.00
                    // with Tax1 15.00 and the others 0 gives Incl 115.00, Tax 15.00 and Excl
                    // 100.00.
                    amountInc = DBUtils.SQLObjectGetDecimal(dr[0]);
                    tax = DBUtils.SQLObjectGetDecimal(dr[1]);
                    tax += DBUtils.SQLObjectGetDecimal(dr[2]);
                    tax += DBUtils.SQLObjectGetDecimal(dr[3]);
                    tax += DBUtils.SQLObjectGetDecimal(dr[4]);
                    tax += DBUtils.SQLObjectGetDecimal(dr[5]);
                    amountExcl = amountInc - tax;
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception with the same message and the
                // original kept as InnerException, so callers see a general exception type.
                throw new Exception(ex.Message, ex);
            }

        }
    }
}
