/*
 * Builds the Manage by Department day-end spreadsheet and converts it into a ReportModel.
 * ManageByDept lays the sheet out row by row through a ClosedXML wrapper. It walks the cached
 * product, expense and payment types, and for each type a section covers it calls getTaxAmount
 * with an extra SQL filter fragment. getTaxAmount sums transaction amounts and five tax columns,
 * either for one sales reconciliation (signed by whether a row was posted or reversed in it) or
 * for a date range, and returns inclusive, tax and exclusive figures. Section subtotals roll into
 * running totals that feed the Total Income, Daily Total and Grand Total rows. The Income cell on
 * row 1 is filled last because it needs the finished income total.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using BelraBex;
using TorteBex.ReportConverter;
using Infrastructure.Common.Structs;
using DatabaseHandlers;

namespace TorteBex.Day_End
{
    /// <summary>
    /// Has no fields, so every call to ManageByDept builds a fresh sheet and calls do not affect
    /// one another.
    /// </summary>
    public class ManagementByDepartment
    {

        /// <summary>
        /// A pReconID above zero selects one sales reconciliation: the heading names it, its
        /// opening balance is read, and getTaxAmount then ignores pStart, pEnd and pPayByEff. Zero
        /// or below uses the date range instead, and pPayByEff chooses effective dates for every
        /// row (true) or bank dates for payment rows (false). Labels go in columns 1 to 3 by
        /// nesting level, and every detail amount lands in column 4, under the Total Excl header.
        /// </summary>
        public async System.Threading.Tasks.Task<Infrastructure.Common.Models.ReportModel> ManageByDept(int pReconID, DateTime pStart, DateTime pEnd, bool pPayByEff)
        {
            // These lines are not written into the sheet; they are handed to the report converter
            // at the end as the report's descriptive text.
            List<string> description = new List<string>();
           
            // The heading names either the reconciliation number or the date range, matching the
            // way getTaxAmount picks its rows from the same pReconID test.
            if (pReconID > 0)
            {
                description.Add("Manage by Department ReportModel for Day-end no: " + pReconID.ToString() + " ");
            }
            else
            {
                // In a .NET custom format the "/" is replaced by the current culture's date
                // separator, so the printed separator can differ from a slash.
                description.Add("Manage by Department ReportModel for " + pStart.ToString("dd/MM/yyyy") + " to " + pEnd.ToString("dd/MM/yyyy"));
            }
            description.Add("This report displays all income where the effective date of the transaction falls between the user specified period, and is summarised per category and split into Accommodation, Conference and POS sections.");
            description.Add("Expenses are grouped by expense types. For payments, the option is given to generate according to Effective or Bank Dates of payments and these are grouped by payment types.");

            // One-based sheet cursors shared by every write below. A write that uses iRow++ or
            // iCol++ moves the cursor after placing the value, so the order of these increments
            // decides where each value lands.
            int iRow = 1;
            int iCol = 1;

            // Outputs of the latest getTaxAmount call, overwritten by each call. amount is the
            // exclusive figure, tax is the sum of the five tax columns, and amountInc is the raw
            // transaction amount.
            decimal amount = 0;
            decimal tax = 0;
            decimal amountInc = 0;

            // Per-section accumulators. They are added into the running totals and reset to zero
            // after each section's total row, so each section total counts only its own lines.
            decimal iGrandTotalExcl = 0;
            decimal iGrandTotalTax = 0;
            decimal iGrandTotalInc = 0;

            // Running totals across sections. After POS they hold total income, and after Payments
            // Made they hold the Daily Total. The Grand Total adds the opening balance to them.
            decimal iExclTotal = 0;
            decimal iTaxTotal = 0;
            decimal iInclTotal = 0;


            // Wrapper around the ClosedXML workbook; the string becomes the sheet name, and every
            // later set call writes into this one sheet.
            ClosedXML excelView = new ClosedXML("Manage by Department");
            excelView.setPageOrientation(true);
            // Both iRow and iCol are 1 here, so these six calls size columns 1 to 6, even though
            // some of them add to iRow.
            excelView.setColWidth(iCol, 20);
            excelView.setColWidth(iRow + 1, 20);
            excelView.setColWidth(iRow + 2, 20);
            excelView.setColWidth(iRow + 3, 20);
            excelView.setColWidth(iRow + 4, 20);
            excelView.setColWidth(iRow + 5, 20);

            // Columns 4 to 6 line up with the Total Excl, VAT and Total Incl headers written
            // later, so every amount gets currency format and right alignment.
            excelView.setColFormat(4, excelView.getCurrencyFormat());
            excelView.setColFormat(5, excelView.getCurrencyFormat());
            excelView.setColFormat(6, excelView.getCurrencyFormat());

            excelView.setColAlignment(4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColAlignment(5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColAlignment(6, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

            // Columns 1 and 2 hold the section headings and the group headings, so they are bold
            // throughout.
            excelView.setColFontBold(1);
            excelView.setColFontBold(2);

            // Stays zero for date-range reports; it is only added into the Grand Total row at the
            // end.
            decimal openingBalance = 0;

            // Row 1 is kept for the Income line, which can only be written once the income total
            // is known, so the layout starts at row 2.
            iRow = 2;
            if (pReconID > 0)
            {
                iCol = 1;
                // Reads the reconciliation's opening balance. pReconID is an int, so the
                // concatenated text is only digits.
                DataTable data = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT OpeningBalance" +
                        " FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + pReconID.ToString(), ""));
                // With no matching reconciliation row the opening balance stays 0 and the row
                // below still prints 0.00.
                if (data.Rows.Count > 0)
                {
                    openingBalance = DBUtils.SQLObjectGetDecimal(data.Rows[0].ItemArray[0]);
                }

                // The label goes in column 1, the iCol++ moves to column 2 for the formatted
                // value, and the iRow++ on the last write moves the cursor to row 3.
                excelView.setRowFontBold(iRow);
                excelView.setCellValue(iRow, iCol++, "Opening Balance");
                excelView.setCellFormat(iRow, iCol, excelView.getCurrencyFormat());
                excelView.setCellValue(iRow++, iCol, openingBalance.ToString("0.00"));

            }
            iCol = 1;

            // Both sets of totals are already zero here, so this reset has no effect on the
            // figures.
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;
            iExclTotal = iTaxTotal = iInclTotal = 0;

            // The iRow++ leaves one blank row before the header. With a reconciliation the header
            // lands on row 4 and row 3 stays empty; without one it lands on row 3 and row 2 stays
            // empty. Only Total Excl is written in this first header, in column 4.
            iCol = 4;
            iRow++;
            excelView.setRowFontBold(iRow);
            excelView.setRowFontSize(iRow, 8);
            excelView.setRowAlignment(iRow, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(iRow++, iCol++, "Total Excl");

            iCol = 1;
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;
            iExclTotal = iTaxTotal = iInclTotal = 0;

            // The section label shares its row with the first non-zero detail line, because detail
            // writes use the current iRow before moving down.
            excelView.setCellValue(iRow, iCol++, "Accommodation");
            // SdlCache.ProductTypes is walked in cache order; only active accommodation types are
            // queried, one getTaxAmount call each.
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Accommodation)
                {
                    iCol = 2;

                    // A transaction's own CategoryID wins when set; only when it is null does the
                    // product's type decide. For example, a row with CategoryID 7 counts for type
                    // 7 whatever its product's type is. The fragment uses SdlProducts, which is
                    // why getTaxAmount joins that table.
                    string whereStr = " AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR " +
                        "((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
                    // Sends the fragment with the caller's reconciliation, date range and
                    // date-basis choice; the three results come back through the out parameters,
                    // zeroed first by getTaxAmount.
                    getTaxAmount(pReconID,
                                                pPayByEff,
                                                pStart, pEnd,
                                                whereStr,
                                            out amount,
                                            out tax,
                                            out amountInc);
                    // A zero exclusive amount writes nothing and leaves iRow where it is, so
                    // inactive lines take no rows.
                    if (amount != decimal.Zero)
                    {
                        // The name goes in column 2, the bare iCol++ skips column 3, and the
                        // amount lands in column 4; the iRow++ then moves to the next line.
                        excelView.setCellValue(iRow, iCol++, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    // The sums are added whether or not a line was written, so a hidden line with
                    // zero exclusive amount still adds its tax and inclusive amounts.
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            // After the last written line iRow already points past it, so this step leaves a blank
            // row. For example, two lines on rows 5 and 6 leave iRow at 7, and the next heading
            // goes on row 8. If no line was written, the heading row itself is skipped.
            iRow++;

            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Extras(excl POS) ");
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;
                    // Extras are matched through TransferedFrom_ReservationID on reservations that
                    // are neither conferences nor conference rooms. Rows on a POS tab are left
                    // out, and so is product ID 3, which this method reports under Cancellation
                    // Fees.
                    string whereStr = " AND SdTransactions.TransferedFrom_ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                                                                            " And   R.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " ) AND SdTransactions.ProductID<>" + 3.ToString() +
                                                " AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        // Extras sit one level deeper than the group label in column 2, so the
                        // name goes in column 3 and the amount in column 4.
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;

            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Swopped in POS");
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;
                    // Matches consumed items (ConsumedIndicator true) on non-conference
                    // reservations through ReservationID, with no test on the POS tab, under the
                    // same category-or-product-type rule.
                    string whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + 
                                                ") AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true) +
                                                " AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + 
                                                ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;

            iCol = 2;
            // Levies use one query and no per-type loop. The two iCol steps put the amount in
            // column 4 on the label's own row, and a zero amount leaves only the label.
            excelView.setCellValue(iRow, iCol++, "Levies");
            iCol++;
            // Selects levy transactions on non-conference reservations that are not on a POS tab.
            string whereStrLevy = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.LevyID is not null";
            getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrLevy, out amount, out tax, out amountInc);
            if (amount != decimal.Zero)
            {
                excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
            }

            iGrandTotalExcl += amount;
            iGrandTotalTax += tax;
            iGrandTotalInc += amountInc;

            iRow++;
            iCol = 2;
            // The label is written without moving iCol, and the loop sets column 3 before writing
            // names anyway.
            excelView.setCellValue(iRow, iCol, "Gratuities");
            foreach (SdlExpenseTypeModel l in SdlCache.ExpenseTypes)
            {
                // Only active expense types with this one ID are queried. If none is active the
                // heading stands alone and nothing is added.
                if (l.IsActive && l.ExpenseTypeID == 26) // gratuity type
                {
                    iCol = 3;
                    // Selects transactions of that expense type on non-conference reservations
                    // that are not on a POS tab.
                    string whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                                ") AND SdTransactions.PosTabID IS NULL AND SdTransactions.ExpenseTypeID=" + l.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, l.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;

            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Cancellation Fees");
            iCol++;

            // Cancellation fees for this section are product ID 3 on non-conference reservations,
            // with no POS-tab test.
            string whereStrCancel = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                        ") AND SdTransactions.ProductID=" + 3.ToString();
            getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrCancel, out amount, out tax, out amountInc);
            if (amount != decimal.Zero)
            {
                excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
            }

            iGrandTotalExcl += amount;
            iGrandTotalTax += tax;
            iGrandTotalInc += amountInc;

            // The section total shows only the exclusive sum in column 4 (iCol moves 1, 2, 3, 4);
            // the tax and inclusive sums are kept only for the later total rows.
            iRow++;
            iCol = 1;
            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total Accommodation");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, iGrandTotalExcl.ToString("0.00"));

            iCol = 1;
            // The section's three sums move into the running totals and are reset, so the
            // Conference section starts from zero.
            iExclTotal += iGrandTotalExcl;
            iTaxTotal += iGrandTotalTax;
            iInclTotal += iGrandTotalInc;
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;

            iRow++;
            excelView.setCellValue(iRow, iCol++, "Conference");
            // Conference product types use the same category-or-product-type rule, with no
            // reservation filter.
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Conference)
                {
                    iCol = 2;
                    string whereStr = " AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);

                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol++, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;

            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Extras(excl POS) ");
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;
                    // This reservation test is the opposite of the accommodation extras one: a
                    // reservation qualifies when either conference flag is true, rather than when
                    // both are false.
                    string whereStr = " AND SdTransactions.TransferedFrom_ReservationID in (select R.ReservationID from SdReservations R where (R.IsConference=" + DatabaseHandler.SQLBoolean(true) + 
                                                                                            " OR R.IsConfRoom=" + DatabaseHandler.SQLBoolean(true) + " )) AND SdTransactions.ProductID<>" + 3.ToString() +
                                                " AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;

            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Swopped in POS");
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;
                    // Unlike the conference extras above, this test looks at IsConference alone
                    // and ignores IsConfRoom.
                    string whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) +
                                                ") AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true) +
                                                " AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() +
                                                ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;

            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Levies");
            iCol++;
            // Levies not on a POS tab, for reservations flagged as conferences.
            string whereStrConfLevy = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select ReservationID from SdReservations where IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.LevyID is not null";
            getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrConfLevy, out amount, out tax, out amountInc);
            if (amount != decimal.Zero)
            {
                excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
            }

            iGrandTotalExcl += amount;
            iGrandTotalTax += tax;
            iGrandTotalInc += amountInc;

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Gratuities");
            foreach (SdlExpenseTypeModel l in SdlCache.ExpenseTypes)
            {
                if (l.IsActive && l.ExpenseTypeID == 26) // gratuity type
                {
                    iCol = 3;
                    // The same gratuity expense type, counted for conference reservations off POS
                    // tabs.
                    string whereStrConfGratuity = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) +
                                                    ") AND SdTransactions.PosTabID IS NULL AND SdTransactions.ExpenseTypeID=" + l.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrConfGratuity, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, l.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Cancellation Fees");
            iCol++;

            // Product ID 3 on conference reservations, the counterpart of the accommodation
            // cancellation fee line.
            string whereStrConfCancelFee = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) +
                                        ") AND SdTransactions.ProductID=" + 3.ToString();
            getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrConfCancelFee, out amount, out tax, out amountInc);
            if (amount != decimal.Zero)
            {
                excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
            }

            iGrandTotalExcl += amount;
            iGrandTotalTax += tax;
            iGrandTotalInc += amountInc;

            // Same layout as Total Accommodation: the label in column 1 and the exclusive sum in
            // column 4.
            iRow++;
            iCol = 1;
            excelView.setRowFontBold(iRow);
            excelView.setCellValue(iRow, iCol++, "Total Conferences");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, iGrandTotalExcl.ToString("0.00"));

            iCol = 1;
            iExclTotal += iGrandTotalExcl;
            iTaxTotal += iGrandTotalTax;
            iInclTotal += iGrandTotalInc;
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;

            iCol = 1;
            iRow++;
            // Both the section label and the first group label go on one row, so iCol ends at 3
            // for the detail lines.
            excelView.setCellValue(iRow, iCol++, "Other");
            excelView.setCellValue(iRow, iCol++, "Debtors (excl POS Postings)");
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;
                    // Debtors are transactions with no reservation, an account, and no POS tab.
                    string whereStr = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is not null AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;

                }
            }
            iRow++;

            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Casual Sales");
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;
                    // Casual sales have no reservation, no account and no POS tab.
                    string whereStr = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is null AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;

            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Levies");
            iCol++;
            // Levies with no reservation and no POS tab.
            string whereStrOtherLevy = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null AND SdTransactions.LevyID is not null";
            getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrOtherLevy, out amount, out tax, out amountInc);
            if (amount != decimal.Zero)
            {
                excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
            }

            iGrandTotalExcl += amount;
            iGrandTotalTax += tax;
            iGrandTotalInc += amountInc;

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Gratuities");
            foreach (SdlExpenseTypeModel l in SdlCache.ExpenseTypes)
            {
                if (l.IsActive && l.ExpenseTypeID == 26) // gratuity type
                {
                    iCol = 3;
                    // Gratuities with no reservation and no POS tab; there is no account test, so
                    // both account and casual rows count.
                    string whereStrOtherGratuity = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null AND SdTransactions.ExpenseTypeID=" + l.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrOtherGratuity, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, l.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }

            iRow++;
            iCol = 1;
            excelView.setRowFontBold(iRow);
            // Closes the Other section the same way as the sections before it.
            excelView.setCellValue(iRow, iCol++, "Total Other");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, iGrandTotalExcl.ToString("0.00"));

            iCol = 1;
            iExclTotal += iGrandTotalExcl;
            iTaxTotal += iGrandTotalTax;
            iInclTotal += iGrandTotalInc;
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;

            iRow++;
            // The iCol++ after the label is overwritten by the loop. This first group has no label
            // of its own, so the first POS line sits on the POS row in column 3.
            excelView.setCellValue(iRow, iCol++, "POS");
            iCol++;

            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;
                    // POS sales tied to neither a reservation nor an account.
                    string whereStr = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is null AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "POS Posting to Reservations");
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;
                    // The parentheses make ConsumedIndicator false a condition only on rows that
                    // carry a CategoryID. Rows matched through their product's type count whatever
                    // the indicator says.
                    string whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.ReservationID is not null AND SdTransactions.ProductID<>" + 3.ToString() + 
                                " AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);

                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "POS Posting to Conference");
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;

                    // Same grouping as the reservation postings above, but for reservations
                    // flagged as conferences.
                    string whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.ReservationID is not null AND SdTransactions.ProductID<>" + 3.ToString() +
                                " AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);

                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }


            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "POS Posting to Accounts");
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.IsActive && pt.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Extra)
                {
                    iCol = 3;
                    // POS tab rows charged to an account and not to a reservation.
                    string whereStr = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is not null AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";

                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);

                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, pt.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Levies");
            iCol++;
            // Every levy on a POS tab, with no reservation or account test.
            string whereStrPOSLevy = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.LevyID is not null";
            getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrPOSLevy, out amount, out tax, out amountInc);
            if (amount != decimal.Zero)
            {
                excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
            }

            iGrandTotalExcl += amount;
            iGrandTotalTax += tax;
            iGrandTotalInc += amountInc;


            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol, "Gratuities");
            foreach (SdlExpenseTypeModel l in SdlCache.ExpenseTypes)
            {
                if (l.IsActive && l.ExpenseTypeID == 26) // gratuity type
                {
                    iCol = 3;
                    // Gratuity expense rows on a POS tab, with no reservation test.
                    string whereStrPOSGratuity = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ExpenseTypeID=" + l.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrPOSGratuity, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, l.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }


            iRow++;
            iCol = 1;
            excelView.setRowFontBold(iRow);
            // Last income section; its total closes the income part of the sheet.
            excelView.setCellValue(iRow, iCol++, "Total POS");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, iGrandTotalExcl.ToString("0.00"));

            iCol = 1;
            // After this roll-up the running totals hold exactly the income of the four income
            // sections, which the Total Income row reports.
            iExclTotal += iGrandTotalExcl;
            iTaxTotal += iGrandTotalTax;
            iInclTotal += iGrandTotalInc;
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;

            // The first full header: Total Excl, VAT and Total Incl in columns 4 to 6, matching
            // the currency columns set at the start.
            iCol = 4;
            iRow++;
            excelView.setRowFontBold(iRow);
            excelView.setRowFontSize(iRow, 8);
            excelView.setRowAlignment(iRow, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(iRow, iCol++, "Total Excl");
            excelView.setCellValue(iRow, iCol++, "VAT");
            excelView.setCellValue(iRow, iCol, "Total Incl");

            iCol = 1;
            iRow++;
            excelView.setRowFontBold(iRow);
            // Total Income shows all three running totals. VAT is the sum of Tax1 to Tax5 over
            // every income line, including lines hidden for a zero exclusive amount.
            excelView.setCellValue(iRow, iCol++, "Total Income");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow, iCol++, iExclTotal.ToString("0.00"));
            excelView.setCellValue(iRow, iCol++, iTaxTotal.ToString("0.00"));
            excelView.setCellValue(iRow++, iCol++, iInclTotal.ToString("0.00"));
            iCol = 1;
            // Row 1 is filled only now, once the inclusive income total is known. For example,
            // iInclTotal 1150 gives "Income" in column 1 and 1150.00 in column 2.
            excelView.setRowFontBold(1);
            excelView.setCellValue(1, iCol++, "Income");
            excelView.setCellFormat(1, iCol, excelView.getCurrencyFormat());
            excelView.setCellValue(1, iCol, iInclTotal.ToString("0.00"));
            iCol = 1;

            iExclTotal += iGrandTotalExcl;
            iTaxTotal += iGrandTotalTax;
            iInclTotal += iGrandTotalInc;
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;

            // The Expenses heading shares its row with the first non-zero expense line.
            iRow++;
            excelView.setRowFontBold(iCol);
            excelView.setCellValue(iRow, iCol++, "Expenses");

            foreach (SdlExpenseTypeModel exp in SdlCache.ExpenseTypes)
            {
                // Expense type 26 is reported under Gratuities and type 6 under Commission Paid,
                // so both are left out here to keep them from being counted twice.
                if (exp.IsActive && exp.ExpenseTypeID != 26 && exp.ExpenseTypeID != 6)
                {
                    iCol = 3;
                    // Expense rows are selected by type alone, with no reservation or POS filter.
                    string whereStr = " AND SdTransactions.ExpenseTypeID=" + exp.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != 0)
                    {
                        excelView.setCellValue(iRow, iCol, exp.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }

            iRow++;
            iCol = 1;
            excelView.setRowFontBold(iRow);
            // The expense total is rolled into the running totals too, so Daily Total combines
            // income, expenses and both payment sections as stored signed sums.
            excelView.setCellValue(iRow, iCol++, "Total Expenses");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, iGrandTotalExcl.ToString("0.00"));

            iExclTotal += iGrandTotalExcl;
            iTaxTotal += iGrandTotalTax;
            iInclTotal += iGrandTotalInc;
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;

            iRow++;
            iCol = 1;
            // Section and first group label share one row, the same pattern as the Other section.
            excelView.setCellValue(iRow, iCol++, "Payments Received");
            excelView.setCellValue(iRow, iCol++, "Deposit Accommodation");
            // Every active payment type is queried in each payment group, one getTaxAmount call
            // each.
            foreach (SdlPaymentTypeModel s in SdlCache.PaymentTypes)
            {
                if (s.IsActive)
                {
                    iCol = 3;
                    // The DATEADD/DATEDIFF pair truncates DateEffective to midnight. A payment is
                    // a deposit when that day is later than its BankDate; for example, an
                    // effective date at 14:00 two days after the bank date counts here.
                    string whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                    ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) > SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + s.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, s.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Deposit Conference");
            foreach (SdlPaymentTypeModel s in SdlCache.PaymentTypes)
            {
                if (s.IsActive)
                {
                    iCol = 3;
                    // Deposits for conferences match on Conf_ReservationID, not on ReservationID
                    // as the other reservation groups do.
                    string whereStr = " AND SdTransactions.Conf_ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) +
                                    ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) > SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + s.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != 0)
                    {
                        excelView.setCellValue(iRow, iCol, s.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Accommodation");
            foreach (SdlPaymentTypeModel s in SdlCache.PaymentTypes)
            {
                if (s.IsActive)
                {
                    iCol = 3;
                    // Accommodation payments have a truncated effective day on or before the bank
                    // date, no POS tab, and a non-conference reservation.
                    string whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                    ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) <= SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + s.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, s.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;

                }
            }
            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Conference");
            foreach (SdlPaymentTypeModel s in SdlCache.PaymentTypes)
            {
                if (s.IsActive)
                {
                    iCol = 3;
                    // Conference payments not on a POS tab, with DateEffective on or before the
                    // bank date.
                    string whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) +
                                    ") AND SdTransactions.DateEffective <= SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + s.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, s.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;

                }
            }
            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Debtors");
            foreach (SdlPaymentTypeModel s in SdlCache.PaymentTypes)
            {
                if (s.IsActive)
                {
                    iCol = 3;
                    // Payments with no reservation, an account, and no POS tab.
                    string whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null and SdTransactions.AccountID is not null AND SdTransactions.PaymentTypeID = " + s.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != 0)
                    {
                        excelView.setCellValue(iRow, iCol, s.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Casual Sales");
            foreach (SdlPaymentTypeModel s in SdlCache.PaymentTypes)
            {
                if (s.IsActive)
                {
                    iCol = 3;
                    // Payments with no reservation, no account and no POS tab.
                    string whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null and SdTransactions.AccountID is null AND SdTransactions.PaymentTypeID = " + s.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, s.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }

            iRow++;
            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "POS Payments");
            foreach (SdlPaymentTypeModel s in SdlCache.PaymentTypes)
            {
                if (s.IsActive)
                {
                    iCol = 3;
                    // Every payment on a POS tab of this type, with no reservation or account
                    // test.
                    string whereStr = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.PaymentTypeID = " + s.PaymentTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        excelView.setCellValue(iRow, iCol, s.Name);
                        iCol++;
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }

                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }

            iRow++;
            iCol = 1;
            excelView.setRowFontBold(iRow);
            // Closes Payments Received with its exclusive sum and rolls its three sums into the
            // running totals below.
            excelView.setCellValue(iRow, iCol++, "Total Payments");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, iGrandTotalExcl.ToString("0.00"));

            iExclTotal += iGrandTotalExcl;
            iTaxTotal += iGrandTotalTax;
            iInclTotal += iGrandTotalInc;
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;


            iRow++;
            iCol = 1;
            // The iCol++ leaves iCol at 2, so the Refund label goes in column 2 on the same row.
            excelView.setCellValue(iRow, iCol++, "Payments Made");

            excelView.setCellValue(iRow, iCol, "Refund");
            foreach (SdlExpenseTypeModel exp in SdlCache.ExpenseTypes)
            {
                // Only expense types flagged ShowAsRefund appear here; the selection is by type
                // alone.
                if (exp.IsActive && exp.ShowAsRefund)
                {
                    iCol = 3;
                    string whereStr = " AND SdTransactions.ExpenseTypeID=" + exp.ExpenseTypeID.ToString();
                    getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amount, out tax, out amountInc);
                    if (amount != decimal.Zero)
                    {
                        // The name goes in column 3 and the amount in column 4, the same cells the
                        // other groups use through a separate iCol++.
                        excelView.setCellValue(iRow, iCol++, exp.Name);
                        excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
                    }
                    iGrandTotalExcl += amount;
                    iGrandTotalTax += tax;
                    iGrandTotalInc += amountInc;
                }
            }
            iRow++;

            iCol = 2;
            // A single query for expense type 6, with no per-type loop. The amount lands in column
            // 4 on the label's row.
            excelView.setCellValue(iRow, iCol++, "Commission Paid");
            iCol = 3;
            string whereStrPaymentExpense = " AND SdTransactions.ExpenseTypeID=" + 6.ToString();
            getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrPaymentExpense, out amount, out tax, out amountInc);
            if (amount != decimal.Zero)
            {
                // Moves from column 3 to column 4, so the amount lines up under Total Excl.
                iCol++;
                excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
            }

            iGrandTotalExcl += amount;
            iGrandTotalTax += tax;
            iGrandTotalInc += amountInc;

            iRow++;

            iCol = 2;
            excelView.setCellValue(iRow, iCol++, "Payouts (Suppliers)");
            iCol = 3;
            // Selects payment type 20 alone, under the Payouts (Suppliers) label.
            string whereStrPayLevy = " AND SdTransactions.PaymentTypeID=" + 20.ToString();
            getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStrPayLevy, out amount, out tax, out amountInc);
            if (amount != decimal.Zero)
            {
                iCol++;
                excelView.setCellValue(iRow++, iCol++, amount.ToString("0.00"));
            }

            iGrandTotalExcl += amount;
            iGrandTotalTax += tax;
            iGrandTotalInc += amountInc;

            iRow++;
            iCol = 1;
            excelView.setRowFontBold(iRow);
            // Closes Payments Made; the extra iRow++ after it leaves a blank row before the final
            // header.
            excelView.setCellValue(iRow, iCol++, "Total Payments Made");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow++, iCol++, iGrandTotalExcl.ToString("0.00"));

            iRow++;
            // After this roll-up the running totals cover all eight sections and feed Daily Total
            // and Grand Total.
            iExclTotal += iGrandTotalExcl;
            iTaxTotal += iGrandTotalTax;
            iInclTotal += iGrandTotalInc;
            iGrandTotalExcl = iGrandTotalTax = iGrandTotalInc = 0;

            // The header is repeated so the closing totals have labelled columns.
            iCol = 4;
            excelView.setRowFontBold(iRow);
            excelView.setRowFontSize(iRow, 8);
            excelView.setRowAlignment(iRow, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(iRow, iCol++, "Total Excl");
            excelView.setCellValue(iRow, iCol++, "VAT");
            excelView.setCellValue(iRow++, iCol++, "Total Incl");

            iCol = 1;
            excelView.setRowFontBold(iRow);
            // Daily Total prints the three running totals unchanged, with no opening balance.
            excelView.setCellValue(iRow, iCol++, "Daily Total");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow, iCol++, iExclTotal.ToString("0.00"));
            excelView.setCellValue(iRow, iCol++, iTaxTotal.ToString("0.00"));
            excelView.setCellValue(iRow++, iCol++, iInclTotal.ToString("0.00"));

            iRow++;
            iCol = 1;
            excelView.setRowFontBold(iRow);
            // The opening balance is added to the exclusive and inclusive columns but not to VAT.
            // For example, 1000 / 150 / 1150 with an opening balance of 200 prints 1200.00 /
            // 150.00 / 1350.00.
            excelView.setCellValue(iRow, iCol++, "Grand Total");
            iCol++;
            iCol++;
            excelView.setCellValue(iRow, iCol++, (iExclTotal + openingBalance).ToString("0.00"));
            excelView.setCellValue(iRow, iCol++, iTaxTotal.ToString("0.00"));
            excelView.setCellValue(iRow++, iCol++, (iInclTotal + openingBalance).ToString("0.00"));

            // Hands the finished sheet, its title and the description lines to the converter; the
            // ReportModel it builds is what the caller receives.
            return ReportConverter.Converter.ConvertFromExcel(excelView, "Manage by Department", description, Infrastructure.Common.Utilities.Methods.GetCurrentDate(), Infrastructure.Common.Utilities.Methods.GetCurrentDate());
        }


        /// <summary>
        /// Runs one aggregate query over SdTransactions joined to SdlProducts, narrowed by the
        /// caller's fragment. It returns amountInc as the summed Amount, tax as the summed Tax1 to
        /// Tax5, and amountExcl as their difference. It is synchronous with out parameters because
        /// C# does not allow out parameters on async methods.
        /// </summary>
        private static void getTaxAmount(int pReconID, bool pPayByEff, DateTime pStartDate, DateTime pEndDate, string pWhereStr, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            string SQL;
            List<DBParam> dbParams;
            // Moves the end to the last second of the end day, so a range ending on day D covers
            // all of D up to 23:59:59.
            pEndDate = pEndDate.Date.AddDays(1);
            pEndDate = pEndDate.AddSeconds(-1);


            // Out parameters must be set before return; they stay zero if the query yields no row.
            amountExcl = tax = amountInc = 0;

            // With a reconciliation, only rows posted or reversed in it count, and the dates, the
            // date-basis choice and the cancellation filter are not applied.
            if (pReconID > 0)
            {
                // A row posted in this reconciliation adds its amount and taxes; a row reversed in
                // it subtracts them. For example, a 100 sale posted in an earlier reconciliation
                // and reversed in this one contributes -100.
                SQL = "SELECT SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Amount ELSE (SdTransactions.Amount * -1) END), " +
                                "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax1 ELSE (SdTransactions.Tax1 * -1) END), " +
                                "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax2 ELSE (SdTransactions.Tax2 * -1) END), " +
                                "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax3 ELSE (SdTransactions.Tax3 * -1) END), " +
                                "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax4 ELSE (SdTransactions.Tax4 * -1) END), " +
                                "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax5 ELSE (SdTransactions.Tax5 * -1) END) " +
                                "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID " +
                                "WHERE (SdTransactions.SalesReconID = " + pReconID.ToString() + " OR SdTransactions.Reversed_SalesReconID = " + pReconID.ToString() + ")";
            }
            else
            {
                // The date-range branch sums raw amounts; it has no reversal signs, only the date
                // window and the cancellation test.
                SQL = "SELECT SUM(SdTransactions.Amount), SUM(SdTransactions.Tax1), " +
                                "SUM(SdTransactions.Tax2), SUM(SdTransactions.Tax3), SUM(SdTransactions.Tax4), SUM(SdTransactions.Tax5) " +
                                "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID " +
                                "WHERE ";
                // With pPayByEff every row is chosen by DateEffective within the inclusive
                // start-to-end window.
                if (pPayByEff)
                {
                    SQL = SQL + " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                }
                else
                {
                    // Rows with no payment type still use DateEffective. Payment rows use
                    // BankDate, with a strict upper bound, so a midnight bank date on the end day
                    // still qualifies.
                    SQL = SQL + " ((SdTransactions.PaymentTypeID is null and SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate)";
                    SQL = SQL + " OR (SdTransactions.PaymentTypeID is not null and BankDate >= @StartDate and BankDate < @EndDate))";
                }

                // Rows carrying a Cancel_TransactionID are left out of date-range totals.
                SQL = SQL + " AND SdTransactions.Cancel_TransactionID IS NULL";
            }
            // The fragment is appended straight after the last condition, so every caller's text
            // must begin with " AND". Fragments that test SdlProducts depend on the left join
            // above, which also keeps rows without a product.
            SQL = SQL + pWhereStr;

            // The start is cut to midnight, so the window runs from 00:00:00 on the start day to
            // 23:59:59 on the end day.
            dbParams = new List<DBParam> {
                        new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date      },
                        new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate         }
                    };
            // .Result blocks the calling thread until the query finishes; each getTaxAmount call
            // in ManageByDept therefore runs one query at a time.
            DataTable pDT = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(SQL, dbParams).Result);
            // An aggregate with no GROUP BY returns a single row, so this loop body runs once and
            // sets all three outputs.
            foreach (DataRow pRow in pDT.Rows)
            {
                // Amount is taken as tax-inclusive. For example, Amount 115 with Tax1 15 and the
                // other taxes 0 gives amountInc 115, tax 15 and amountExcl 100.
                amountInc = DBUtils.SQLObjectGetDecimal(pRow[0]);
                tax = DBUtils.SQLObjectGetDecimal(pRow[1]);
                tax += DBUtils.SQLObjectGetDecimal(pRow[2]);
                tax += DBUtils.SQLObjectGetDecimal(pRow[3]);
                tax += DBUtils.SQLObjectGetDecimal(pRow[4]);
                tax += DBUtils.SQLObjectGetDecimal(pRow[5]);
                // The exclusive figure is derived rather than read, so it is exact only as far as
                // the five tax columns account for all tax in Amount.
                amountExcl = amountInc - tax;
            }
        }

        /// <summary>
        /// Groups an exclusive amount, an inclusive amount and their tax; getTaxAmount hands back
        /// the same three figures through out parameters instead.
        /// </summary>
        public struct TaxAmountStruct
        {
            public decimal ExclTax;
            public decimal InclTax;
            public decimal Tax;
        }

    }
}
