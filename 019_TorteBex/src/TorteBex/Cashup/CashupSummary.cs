/*
 * Builds a cash-up summary for one user as a spreadsheet and converts it to a ReportModel.
 * GetCashupSummaryReport creates the workbook in the mExcel field, then writes a fixed run of
 * sections: sales and levies, postings, expenses, payments, gratuities, employee commission and
 * altered transactions. Each section is filled from a DataTable returned by
 * getSummaryReportNewDataTable or getSummaryReportPayOuts. Those queries limit rows either to a
 * closed cash-up number or, when that number is not positive, to the user's open transactions
 * through getNewCashupString, and narrow them by origin through getTransactionFilter.
 * printEmployeeCommissions writes into the same workbook, so mExcel must exist before it runs.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;

namespace TorteBex.Cashup
{
    /// <summary>
    /// Each GetCashupSummaryReport call replaces the workbook held in mExcel, and
    /// printEmployeeCommissions reads that field. Two overlapping calls on one instance would
    /// therefore write into whichever workbook was created last.
    /// </summary>
    public class CashupSummary
    {
        /// <summary>
        /// Workbook being filled. It is assigned at the start of GetCashupSummaryReport and written
        /// by printEmployeeCommissions, so it stays null until the first report call.
        /// </summary>
        private ClosedXML mExcel;
        /// <summary>
        /// SQL fragment that leaves out the POS, reservation and conference commission expense
        /// types. It begins with a space and AND so it can follow an existing condition directly.
        /// The Expenses query and the commission CASE conditions both append it.
        /// </summary>
        private string mExcludeEmployeeCommissionStr = " AND SdTransactions.ExpenseTypeID NOT IN (" + (int)ExpenseTypeConsts.POS_Commission + "," + (int)ExpenseTypeConsts.Reservations_Commission + "," + (int)ExpenseTypeConsts.Conferences_Commission + ")";

        /// <summary>
        /// Writes rows top to bottom with one running row counter, adds up section totals as it
        /// goes, and finally converts the workbook. pExcludeChecked skips the whole sales, postings
        /// and expenses part, leaving payments, gratuities, commission and altered transactions.
        /// pUserID chooses whose transactions and name appear. pActiveUserID is used only for the
        /// permission checks on the account sections. A failure inside the sections is rethrown,
        /// wrapped, as "Could not load transactions".
        /// </summary>
        public async Task<ReportModel> GetCashupSummaryReport(int pUserID, int pCashUpID, bool pExcludeChecked, int pActiveUserID)
        {
            int row = 1;//Start at 1 as Excel rows start at 1

            // Scratch total shared by several sections. It first holds posted charge and levy
            // sums, then per-row payment amounts. Its value carries from one block to the next
            // unless a block resets it.
            decimal total = 0;
            // Sum of the payments section totals that were printed (POS, reservations, accounts,
            // conferences). It is shown as Total Receipts and reused in Total Receipts less
            // Gratuities.
            decimal totalPay = 0;
            // Payments total for one section, set back to zero at the start of each payments block
            // before its rows are added.
            decimal totalSectionPay = 0;
            // Expense grand total for the sales part. The gratuities part later reuses it as the
            // gratuity grand total.
            decimal totalExp = 0;
            // Per-section sum reused for expense, gratuity and altered-transaction sections. Some
            // blocks reset it before use and some do not, as noted where it matters.
            decimal totalSectionExp = 0;
            // Unposted charges plus levies, printed as Total Sales. Later totalPostings is added
            // to it before the net income row.
            decimal totalCharge = 0;
            // Sum of the account and reservation posting sections. When it is nonzero it also
            // takes in the posted expense totals before it is printed.
            decimal totalPostings = 0;

            var defaultCurrency = SdlCache.Currencies;

            //Excel object to be passed
            mExcel = new ClosedXML("Cash-up " + pCashUpID.ToString() + " - " + (await getCashUpDate(pCashUpID, false)).ToShortDateString() + " - " + SdlUser.UserDisplayName(pUserID));
            // The workbook title on the previous statement and this sub-header hold the same text:
            // cash-up number, date and user display name. Each getCashUpDate call runs its own
            // non-consolidated date query, so the date is read twice.
            List<string> subHeader = new List<string>() { "Cash-up " + pCashUpID.ToString() + " - " + (await getCashUpDate(pCashUpID, false)).ToShortDateString() + " - " + SdlUser.UserDisplayName(pUserID) };

            // Header row layout: column 1 is the product or type name, 2 the description, 3 the
            // amount, and 4 the foreign-currency amount where one exists.
            mExcel.setCellValue(row, 1, "Product");
            mExcel.setCellValue(row, 2, "Description");
            mExcel.setCellValue(row, 3, "Amount");
            mExcel.setCellValue(row, 4, "Forex Amount");

            mExcel.setRowFontBold(row);
            row++;
            // Alignment, widths and the column-3 currency format are set once for whole columns,
            // so every later row inherits them. Column-4 cells are formatted one at a time with
            // the currency symbol of their own row.
            mExcel.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
            mExcel.setColAlignment(4, XLDrawingHorizontalAlignment.Right);
            mExcel.setColWidth(1, 25);
            mExcel.setColWidth(2, 30);
            mExcel.setColWidth(3, 15);
            mExcel.setColWidth(4, 15);
            mExcel.setColFormat(3, mExcel.getCurrencyFormat());

            try
            {
                // dt is reassigned by each query. levyList keeps levy rows apart so that a posted
                // section can add charges and levies together before deciding whether to print.
                DataTable dt = default(DataTable);
                DataTable levyList = default(DataTable);

                //CHARGES
                if (!pExcludeChecked)
                {
                    // Unposted charges are product sales that were not moved to an account or
                    // reservation. Each result row holds id, name, description and summed amount
                    // in positions 0 to 3, and the loops read them by position.
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Charges, pUserID, pCashUpID, transFilter.ChargesNotPosted);
                    foreach (DataRow product in dt.Rows)
                    {
                        // Name and description are trimmed before writing. Amounts go to column 3
                        // as decimals, so the column's currency format applies to them.
                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                        totalCharge += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        row++;
                    }
                    // Levies use the same unposted filter and add into the same totalCharge, so
                    // Total Sales covers both. Example: charge rows of 800 and 150 plus a levy of
                    // 50 give Total Sales 1000.
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Levies, pUserID, pCashUpID, transFilter.ChargesNotPosted);
                    //LEVIES
                    foreach (DataRow product in dt.Rows)
                    {
                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                        totalCharge += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        row++;
                    }

                    //TOTAL SALES + levies
                    mExcel.setCellValue(row, 2, "Total Sales");
                    mExcel.setCellValue(row, 3, totalCharge);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Green);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Green);
                    row++;

                    // Charges and levies posted to accounts are first only summed, without writing
                    // anything. The heading, rows and total are written only when that combined
                    // sum is nonzero.
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Charges, pUserID, pCashUpID, transFilter.PostedToAccount);

                    foreach (DataRow product in dt.Rows)
                        total += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);

                    levyList = await getSummaryReportNewDataTable(summaryReportTransType.Levies, pUserID, pCashUpID, transFilter.PostedToAccount);
                    foreach (DataRow levyItem in levyList.Rows)
                        total += BelraBex.DBUtils.SQLObjectGetDecimal(levyItem[3]);

                    if (total != 0)
                    {
                        // Reset so the second pass over the same tables produces the printed
                        // section total instead of adding to the pre-check sum.
                        total = 0;
                        //POSTINGS
                        mExcel.setCellValue(row, 1, "Posted to Account");
                        mExcel.setRowFontBold(row);
                        row++;
                        // Second pass that prints the rows. dt still holds the account charges
                        // here because the levy rows were read into levyList.
                        foreach (DataRow product in dt.Rows)
                        {
                            mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                            mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                            mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                            total += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                            row++;
                        }

                        //LEVIES
                        foreach (DataRow levy in levyList.Rows)
                        {
                            mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(levy[1]).Trim());
                            mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(levy[2]).Trim());
                            mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(levy[3]));
                            total += BelraBex.DBUtils.SQLObjectGetDecimal(levy[3]);
                            row++;
                        }

                        // The section total goes into totalPostings, which feeds Total Postings
                        // and Sales + Postings + Levies.
                        totalPostings += total;

                        //TOTAL SALES
                        mExcel.setCellValue(row, 2, "Total Posted to Accounts");
                        mExcel.setCellValue(row, 3, total);
                        mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                        mExcel.setCellColor(row, 2, Color.Green);
                        mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                        mExcel.setCellColor(row, 3, Color.Green);
                        row++;
                    }

                    // Reservation postings follow the account pattern: sum charges and levies,
                    // then print only if total is nonzero. total is not reset before this
                    // pre-check, so it still holds whatever value the account block left.
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Charges, pUserID, pCashUpID, transFilter.PostedToReservation);

                    foreach (DataRow product in dt.Rows)
                        total += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);

                    levyList = await getSummaryReportNewDataTable(summaryReportTransType.Levies, pUserID, pCashUpID, transFilter.PostedToReservation);
                    foreach (DataRow levyItem in levyList.Rows)
                        total += BelraBex.DBUtils.SQLObjectGetDecimal(levyItem[3]);

                    if (total != 0)
                    {
                        // Reset before re-summing the rows that are printed.
                        total = 0;

                        //POSTINGS
                        mExcel.setCellValue(row, 1, "Posted to Reservations");
                        mExcel.setRowFontBold(row);
                        row++;

                        // dt still holds the reservation-posted charges because the levies were
                        // read into levyList.
                        foreach (DataRow product in dt.Rows)
                        {
                            mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                            mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                            mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                            total += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                            row++;
                        }

                        //LEVIES
                        dt = levyList;
                        // The levy rows are assigned to dt before the loop. The next query
                        // replaces dt anyway.
                        foreach (DataRow levy in dt.Rows)
                        {
                            mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(levy[1]).Trim());
                            mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(levy[2]).Trim());
                            mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(levy[3]));
                            total += BelraBex.DBUtils.SQLObjectGetDecimal(levy[3]);
                            row++;
                        }

                        //TOTAL SALES
                        totalPostings += total;

                        mExcel.setCellValue(row, 2, "Total Posted To Reservations");
                        mExcel.setCellValue(row, 3, total);
                        mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                        mExcel.setCellColor(row, 2, Color.Green);
                        mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                        mExcel.setCellColor(row, 3, Color.Green);
                        row++;

                    }

                    //EXPENSES
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Expenses, pUserID, pCashUpID, transFilter.PostedToAccount);

                    // Expenses posted to accounts are summed first and printed only when nonzero.
                    // These rows already exclude expense-payment types, the gratuity type and the
                    // commission types, through the Expenses query.
                    foreach (DataRow product in dt.Rows)
                        totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);

                    if (totalSectionExp != 0)
                    {

                        // Reset so the printed loop rebuilds the section total from zero.
                        totalSectionExp = 0;

                        //POSTINGS
                        mExcel.setCellValue(row, 1, "Expenses Posted to Accounts");
                        mExcel.setRowFontBold(row);
                        row++;
                        foreach (DataRow product in dt.Rows)
                        {
                            mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                            mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                            mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));

                            totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                            row++;
                        }

                        // Added into totalExp, which feeds Total Postings, Total Expenses and
                        // Total Net Income.
                        totalExp += totalSectionExp;

                        //TOTAL SALES
                        mExcel.setCellValue(row, 2, "Total Expenses Posted to Accounts");
                        mExcel.setCellValue(row, 3, totalSectionExp);
                        mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                        mExcel.setCellColor(row, 2, Color.Orange);
                        mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                        mExcel.setCellColor(row, 3, Color.Orange);
                        row++;
                    }

                    // Expenses posted to reservations use the same pattern. totalSectionExp is not
                    // reset before this pre-check, so it still holds the account-expense value
                    // from the block above.
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Expenses, pUserID, pCashUpID, transFilter.PostedToReservation);

                    foreach (DataRow product in dt.Rows)
                        totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);

                    if (totalSectionExp != 0)
                    {
                        totalSectionExp = 0;

                        //POSTINGS
                        mExcel.setCellValue(row, 1, "Expenses Posted to Reservations");
                        mExcel.setRowFontBold(row);
                        row++;

                        foreach (DataRow product in dt.Rows)
                        {
                            mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                            mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                            mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                            totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                            row++;
                        }

                        totalExp += totalSectionExp;

                        //TOTAL SALES
                        mExcel.setCellValue(row, 2, "Total Expenses Posted to Reservations");
                        mExcel.setCellValue(row, 3, totalSectionExp);
                        mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                        mExcel.setCellColor(row, 2, Color.Orange);
                        mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                        mExcel.setCellColor(row, 3, Color.Orange);
                    }
                    // This blank-row advance sits outside the if, so one row is skipped whether or
                    // not the reservation-expense section printed.
                    row++;

                    // Total Postings appears only when a charge or levy posting section added a
                    // nonzero amount. Before printing it adds totalExp, which at this point holds
                    // only the two posted-expense sections; Other Expenses is added later.
                    if (totalPostings != 0)
                    {
                        totalPostings += totalExp;
                        mExcel.setCellValue(row, 2, "Total Postings");
                        mExcel.setCellValue(row, 3, totalPostings);
                        mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                        mExcel.setCellColor(row, 2, Color.Green);
                        mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                        mExcel.setCellColor(row, 3, Color.Green);
                        row++;
                    }

                    row++;
                    // Uses totalPostings as it stands after the step above. When postings exist,
                    // this figure therefore includes the posted expenses too.
                    mExcel.setCellValue(row, 2, "Sales + Postings + Levies");
                    mExcel.setCellValue(row, 3, totalCharge + totalPostings);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Green);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Green);
                    row++;

                    //EXPENSES
                    row++;
                    // From here totalCharge holds sales plus postings, so Total Net Income below
                    // starts from the same figure as the row above.
                    totalCharge += totalPostings;
                    // Reset so Other Expenses starts from zero instead of leftover posted-expense
                    // values.
                    totalSectionExp = 0;

                    mExcel.setCellValue(row, 1, "Other Expenses");
                    mExcel.setRowFontBold(row);
                    row++;
                    // Other Expenses uses the unposted filter. It is printed even with no rows,
                    // showing a zero total.
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Expenses, pUserID, pCashUpID, transFilter.ChargesNotPosted);
                    foreach (DataRow product in dt.Rows)
                    {
                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                        totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        row++;
                    }

                    // totalExp now holds the account-posted expenses, the reservation-posted
                    // expenses and the other expenses.
                    totalExp += totalSectionExp;

                    //TOTAL SALES
                    mExcel.setCellValue(row, 2, "Total Other Expenses");
                    mExcel.setCellValue(row, 3, totalSectionExp);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Orange);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Orange);
                    row++;
                    row++;

                    mExcel.setCellValue(row, 2, "Total Expenses");
                    mExcel.setCellValue(row, 3, totalExp);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Orange);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Orange);
                    row++;

                    mExcel.setCellValue(row, 2, "Total Net Income");
                    // Net income adds totalExp to totalCharge. The result falls below totalCharge
                    // only when the expense amounts are stored as negative numbers.
                    mExcel.setCellValue(row, 3, totalCharge + totalExp);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Green);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Green);
                    row++;
                }


                //PAYMENTS
                row++;
                // The payments part runs whether or not pExcludeChecked skipped the sales part.
                mExcel.setCellValue(row, 1, "Payments Received");
                mExcel.setRowFontBold(row);
                row++;

                //POS PAYMENTS
                decimal payoutsTotal = 0;
                // cashTotal collects only the Cash payment-type rows of a section, so that the POS
                // Cash Balance row can combine them with payouts. Every section resets it, but
                // only the POS block reads it.
                decimal cashTotal = 0;
                // POS payments appear only when the device may run the POS app type.
                if (await BelraBex.Devices.MayExecuteApp((int)ShAppTypes.POS))
                {
                    mExcel.setCellValue(row, 1, "POS");
                    mExcel.setRowFontBold(row);
                    row++;

                    // Payments rows carry extra columns: 0 is the payment type id, 4 the summed
                    // forex amount and 5 the forex currency id. Cash and payout types sort first.
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Payments, pUserID, pCashUpID, transFilter.POS);

                    totalSectionPay = 0;
                    cashTotal = 0;
                    foreach (DataRow product in dt.Rows)
                    {
                        // total is reused here as the amount of one row, overwriting any earlier
                        // value. Only rows whose column-0 id is the Cash payment type feed
                        // cashTotal.
                        total = BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        if (BelraBex.DBUtils.SQLObjectGetId(product[0]) == (int)PaymentTypeConsts.Cash)
                            cashTotal += total;

                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, total);
                        // The forex column is written only when the row's forex sum is nonzero.
                        // Its cell format uses the symbol of the cached currency whose id matches
                        // column 5, or an empty symbol when none matches.
                        if (BelraBex.DBUtils.SQLObjectGetDecimal(product[4]) != 0)
                        {
                            mExcel.setCellValue(row, 4, BelraBex.DBUtils.SQLObjectGetDecimal(product[4]));
                            SdhCurrencyModel curr = SdlCache.Currencies.Find(C => C.CurrencyID == BelraBex.DBUtils.SQLObjectGetId(product[5]));
                            string symbol = curr != null ? curr.Symbol : "";
                            mExcel.setCellFormat(row, 4, mExcel.getCurrencyFormat(symbol));
                        }
                        totalSectionPay += total;
                        row++;
                    }

                    //PAYOUTS
                    dt = await getSummaryReportPayOuts(pUserID, pCashUpID);
                    // Payouts are left out of the Payments query and fetched separately so they
                    // list below the POS payments. Each payout adds to payoutsTotal and to the POS
                    // section total.
                    foreach (DataRow product in dt.Rows)
                    {
                        total = BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        payoutsTotal += total;

                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, total);
                        totalSectionPay += total;

                        row++;
                    }
                    // The Cash Balance row appears only when payouts sum above zero. Example: cash
                    // payments of 500 and payouts of 120 give 620.
                    if (payoutsTotal > 0)
                    {
                        mExcel.setCellValue(row, 2, "Cash Balance");
                        mExcel.setCellValue(row, 3, payoutsTotal + cashTotal);
                        mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                        mExcel.setCellColor(row, 2, Color.Blue);
                        mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                        mExcel.setCellColor(row, 3, Color.Blue);
                        row++;
                    }

                    // Because payouts were added into totalSectionPay, POS Total and Total
                    // Receipts include them.
                    totalPay += totalSectionPay;

                    mExcel.setCellValue(row, 2, "POS Total");
                    mExcel.setCellValue(row, 3, totalSectionPay);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Blue);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Blue);
                    row++;
                }

                //RESERVATION PAYMENTS
                bool BackOfficeOrReservations = await BelraBex.Devices.MayExecuteApp((int)ShAppTypes.BackOffice);
                // Reservation payments appear when the device may run either the BackOffice or the
                // WEB app type. WEB is checked only when BackOffice fails.
                if (!BackOfficeOrReservations)
                    BackOfficeOrReservations = await BelraBex.Devices.MayExecuteApp((int)ShAppTypes.WEB);
                if (BackOfficeOrReservations)
                {
                    // This first query only decides whether the section is shown. Its rows are
                    // summed, and the section is printed only if that sum is nonzero.
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Payments, pUserID, pCashUpID, transFilter.Reservations);

                    totalSectionPay = 0;
                    cashTotal = 0;
                    foreach (DataRow product in dt.Rows)
                    {
                        total = BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        totalSectionPay += total;
                    }

                    // Only show if there were some reservation payments
                    if (totalSectionPay != 0)
                    {
                        row++;
                        mExcel.setCellValue(row, 1, "Reservations");
                        mExcel.setRowFontBold(row);
                        row++;

                        // The same query runs again for printing, and the rows are written in the
                        // same layout as the POS payments.
                        dt = await getSummaryReportNewDataTable(summaryReportTransType.Payments, pUserID, pCashUpID, transFilter.Reservations);

                        totalSectionPay = 0;
                        cashTotal = 0;
                        foreach (DataRow product in dt.Rows)
                        {
                            total = BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                            if (BelraBex.DBUtils.SQLObjectGetId(product[0]) == (int)PaymentTypeConsts.Cash)
                                cashTotal += total;

                            mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                            mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                            mExcel.setCellValue(row, 3, total);
                            if (BelraBex.DBUtils.SQLObjectGetDecimal(product[4]) != 0)
                            {
                                mExcel.setCellValue(row, 4, BelraBex.DBUtils.SQLObjectGetDecimal(product[4]));
                                SdhCurrencyModel curr = SdlCache.Currencies.Find(C => C.CurrencyID == BelraBex.DBUtils.SQLObjectGetId(product[5]));
                                string symbol = curr != null ? curr.Symbol : "";
                                mExcel.setCellFormat(row, 4, mExcel.getCurrencyFormat(symbol));
                            }
                            totalSectionPay += total;
                            row++;
                        }

                        totalPay += totalSectionPay;

                        mExcel.setCellValue(row, 2, "Reservations Total");
                        mExcel.setCellValue(row, 3, totalSectionPay);
                        mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                        mExcel.setCellColor(row, 2, Color.Blue);
                        mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                        mExcel.setCellColor(row, 3, Color.Blue);
                        row++;
                    }
                }

                //ACCOUNTS
                dt = await getSummaryReportNewDataTable(summaryReportTransType.Payments, pUserID, pCashUpID, transFilter.Accounts);
                // Account payments are summed up front. The section needs both a nonzero sum and a
                // passing permission check on pActiveUserID.
                decimal temptotal = 0;

                foreach (DataRow product in dt.Rows)
                    temptotal += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);

                // Only show if there were some account payments
                if ((await BelraBex.SdhUserSecurity.UserMayExecute(pActiveUserID, 301 /* cash up for all users, as BelraBexCashups checks it */)) && temptotal != 0)
                {
                    mExcel.setCellValue(row, 1, "Accounts");
                    mExcel.setRowFontBold(row);
                    row++;

                    totalSectionPay = 0;
                    cashTotal = 0;
                    foreach (DataRow product in dt.Rows)
                    {
                        total = BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        if (BelraBex.DBUtils.SQLObjectGetId(product[0]) == (int)PaymentTypeConsts.Cash)
                            cashTotal += total;

                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, total);
                        if (BelraBex.DBUtils.SQLObjectGetDecimal(product[4]) != 0)
                        {
                            mExcel.setCellValue(row, 4, BelraBex.DBUtils.SQLObjectGetDecimal(product[4]));
                            SdhCurrencyModel curr = SdlCache.Currencies.Find(C => C.CurrencyID == BelraBex.DBUtils.SQLObjectGetId(product[5]));
                            string symbol = curr != null ? curr.Symbol : "";
                            mExcel.setCellFormat(row, 4, mExcel.getCurrencyFormat(symbol));
                        }
                        totalSectionPay += total;
                        row++;
                    }

                    totalPay += totalSectionPay;

                    mExcel.setCellValue(row, 2, "Accounts Total");
                    mExcel.setCellValue(row, 3, totalSectionPay);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Blue);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Blue);
                    row++;
                }

                //CONFERENCE PAYMENTS
                if (await BelraBex.Devices.MayExecuteApp((int)ShAppTypes.WEB))
                {
                    // Conference payments appear whenever the device may run the WEB app type. The
                    // heading and total print even when there are no rows.
                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Payments, pUserID, pCashUpID, transFilter.Conference);

                    mExcel.setCellValue(row, 1, "Conferences");
                    mExcel.setRowFontBold(row);
                    row++;

                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Payments, pUserID, pCashUpID, transFilter.Conference);

                    totalSectionPay = 0;
                    cashTotal = 0;
                    foreach (DataRow product in dt.Rows)
                    {
                        total = BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        if (BelraBex.DBUtils.SQLObjectGetId(product[0]) == (int)PaymentTypeConsts.Cash)
                            cashTotal += total;

                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, total);
                        if (BelraBex.DBUtils.SQLObjectGetDecimal(product[4]) != 0)
                        {
                            mExcel.setCellValue(row, 4, BelraBex.DBUtils.SQLObjectGetDecimal(product[4]));
                            SdhCurrencyModel curr = SdlCache.Currencies.Find(C => C.CurrencyID == BelraBex.DBUtils.SQLObjectGetId(product[5]));
                            string symbol = curr != null ? curr.Symbol : "";
                            mExcel.setCellFormat(row, 4, mExcel.getCurrencyFormat(symbol));
                        }
                        totalSectionPay += total;
                        row++;
                    }

                    totalPay += totalSectionPay;

                    mExcel.setCellValue(row, 2, "Conferences Total");
                    mExcel.setCellValue(row, 3, totalSectionPay);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Blue);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Blue);
                    row++;

                    // The extra blank row is written only when the conference block printed.
                    row++;
                }

                // Total Receipts always prints. It equals the sum of the payments sections that
                // printed.
                mExcel.setCellValue(row, 2, "Total Receipts");
                mExcel.setCellValue(row, 3, totalPay);
                mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                mExcel.setCellColor(row, 2, Color.Blue);
                mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                mExcel.setCellColor(row, 3, Color.Blue);
                row++;

                //Gratuities
                row++;
                // The gratuities part reuses totalExp and totalSectionExp as its accumulators.
                mExcel.setCellValue(row, 1, "Gratuities");
                mExcel.setRowFontBold(row);
                row++;

                //POS GRATUITIES
                if (await BelraBex.Devices.MayExecuteApp((int)ShAppTypes.POS))
                {
                    mExcel.setCellValue(row, 1, "POS");
                    mExcel.setRowFontBold(row);
                    row++;
                    // totalExp is set to zero only here, inside the POS block. When the POS block
                    // is skipped, the gratuity grand total starts from the value the sales part
                    // left in totalExp.
                    totalExp = 0;
                    totalSectionExp = 0;

                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Gratuities, pUserID, pCashUpID, transFilter.POS);

                    foreach (DataRow product in dt.Rows)
                    {
                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                        totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        row++;
                    }

                    totalExp += totalSectionExp;

                    mExcel.setCellValue(row, 2, "POS Total");
                    mExcel.setCellValue(row, 3, totalSectionExp);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Orange);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Orange);
                    row++;
                }
                // Blank row between POS and reservation gratuities, written whether or not the POS
                // block printed.
                row++;

                //RESERVATION GRATUITIES
                if (await BelraBex.Devices.MayExecuteApp((int)ShAppTypes.BackOffice))
                {
                    // Reservation gratuities require only the BackOffice app type, while
                    // reservation payments also accept WEB.
                    mExcel.setCellValue(row, 1, "Reservations");
                    mExcel.setRowFontBold(row);
                    row++;
                    totalSectionExp = 0;

                    dt = await getSummaryReportNewDataTable(summaryReportTransType.Gratuities, pUserID, pCashUpID, transFilter.Reservations);

                    foreach (DataRow product in dt.Rows)
                    {
                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                        totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        row++;
                    }

                    totalExp += totalSectionExp;

                    mExcel.setCellValue(row, 2, "Reservations Total");
                    mExcel.setCellValue(row, 3, totalSectionExp);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Orange);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Orange);
                    row++;
                }

                //ACCOUNT GRATUITIES
                dt = await getSummaryReportNewDataTable(summaryReportTransType.Gratuities, pUserID, pCashUpID, transFilter.Accounts);
                temptotal = 0;

                foreach (DataRow product in dt.Rows)
                    temptotal += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);

                // Account gratuities print when either the permission check on pActiveUserID
                // passes or their pre-summed total is nonzero.
                if ((await BelraBex.SdhUserSecurity.UserMayExecute(pActiveUserID, 301 /* cash up for all users, as BelraBexCashups checks it */)) || temptotal != 0)
                {
                    mExcel.setCellValue(row, 1, "Accounts");
                    mExcel.setRowFontBold(row);
                    row++;
                    totalSectionExp = 0;

                    foreach (DataRow product in dt.Rows)
                    {
                        mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                        mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                        mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                        totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                        row++;
                    }

                    totalExp += totalSectionExp;

                    mExcel.setCellValue(row, 2, "Accounts Total");
                    mExcel.setCellValue(row, 3, totalSectionExp);
                    mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                    mExcel.setCellColor(row, 2, Color.Orange);
                    mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                    mExcel.setCellColor(row, 3, Color.Orange);
                    row++;
                }

                //CONFERENCE GRATUITIES	
                mExcel.setCellValue(row, 1, "Conferences");
                // Conference gratuities print with heading and total whatever the app type or
                // amount.
                mExcel.setRowFontBold(row);
                row++;
                totalSectionExp = 0;

                dt = await getSummaryReportNewDataTable(summaryReportTransType.Gratuities, pUserID, pCashUpID, transFilter.Conference);

                foreach (DataRow product in dt.Rows)
                {
                    mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                    mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                    mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                    totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                    row++;
                }

                totalExp += totalSectionExp;

                mExcel.setCellValue(row, 2, "Conferences Total");
                mExcel.setCellValue(row, 3, totalSectionExp);
                mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                mExcel.setCellColor(row, 2, Color.Orange);
                mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                mExcel.setCellColor(row, 3, Color.Orange);
                row++;

                row++;
                // Total Gratuities is totalExp: the gratuity sections that printed, plus any
                // carry-over described at the POS block.
                mExcel.setCellValue(row, 2, "Total Gratuities");
                mExcel.setCellValue(row, 3, totalExp);
                mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                mExcel.setCellColor(row, 2, Color.Orange);
                mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                mExcel.setCellColor(row, 3, Color.Orange);
                row++;

                row++;
                mExcel.setCellValue(row, 2, "Total Receipts less Gratuities");
                // Adds the gratuity total to receipts. The result is below Total Receipts only
                // when gratuities are stored as negative amounts.
                mExcel.setCellValue(row, 3, totalPay + totalExp);
                mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                mExcel.setCellColor(row, 2, Color.Blue);
                mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                mExcel.setCellColor(row, 3, Color.Blue);
                row++;

                // Now print out any employee commission
                row = await printEmployeeCommissions(row, pUserID, pCashUpID);

                //REVERSED
                row++;
                // Altered transactions are the rows this user reversed into this cash-up. The
                // Reversed query negates their summed amounts.
                mExcel.setCellValue(row, 1, "Altered Transactions by User");
                mExcel.setRowFontBold(row);
                row++;
                totalSectionExp = 0;

                // transFilter.All adds no origin clause. The Reversed query does not use the
                // open-cash-up branch, so it always matches Reversed_CashUpNumber against
                // pCashUpID directly.
                dt = await getSummaryReportNewDataTable(summaryReportTransType.Reversed, pUserID, pCashUpID, transFilter.All);
                foreach (DataRow product in dt.Rows)
                {
                    // The red colour is set for the whole row before its cells are written.
                    mExcel.setRowFontColor(row, Color.Red);
                    mExcel.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetString(product[1]).Trim());
                    mExcel.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(product[2]).Trim());
                    mExcel.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDecimal(product[3]));
                    totalSectionExp += BelraBex.DBUtils.SQLObjectGetDecimal(product[3]);
                    row++;
                }

                // No row advance follows this last total. The converter receives the sheet as it
                // stands.
                mExcel.setCellValue(row, 2, "Total Altered Transactions by User");
                mExcel.setCellValue(row, 3, totalSectionExp);
                mExcel.setCellFontColor(row, 2, Color.FloralWhite);
                mExcel.setCellColor(row, 2, Color.Red);
                mExcel.setCellFontColor(row, 3, Color.FloralWhite);
                mExcel.setCellColor(row, 3, Color.Red);

            }
            catch (Exception E)
            {
                // The original exception is kept as InnerException. The partly built workbook is
                // not returned.
                throw new Exception("Could not load transactions", E);
            }

            // Both date arguments are the current date, not the cash-up date. The empty list and
            // false are passed to the converter as they are.
            return Converter.ConvertFromExcel(mExcel, "Cash-up Summary", subHeader, new List<string>(),Methods.GetCurrentDate(),Methods.GetCurrentDate(), false);
        }

        /// <summary>
        /// Appends up to three commission blocks (POS, reservations, conferences) below pRow and
        /// returns the next free row, so the caller can continue writing. A block is tried only
        /// when the user's matching percentage is above zero, and printed only when
        /// getEmployeeCommissions returns true. If the user cannot be loaded or has no positive id,
        /// pRow is returned unchanged.
        /// </summary>
        private async Task<int> printEmployeeCommissions(int pRow, int pUserID, int pCashUpID)
        {
            //load the current employee
            SdlUserModel mSdlEmployee = await SdlUser.Load(pUserID);
            if (mSdlEmployee == null || mSdlEmployee.UserID <= 0)
                return pRow;

            // This value only satisfies definite assignment. Each block creates a new one, and the
            // out argument replaces it again.
            EmployeeCommStruct commStruct = new EmployeeCommStruct();
            if (mSdlEmployee.CommPercOnPosSales > 0)
            {
                commStruct = new EmployeeCommStruct();
                // A printed block writes a blank row, then seven rows: heading, sales labelled
                // excl. or incl. per CommCalculateExclTaxes, expenses, commissionable amount,
                // commission with the percentage in its label, card fees, and commission due.
                // Values sit in column 2 with the default currency format.
                if (getEmployeeCommissions(pCashUpID, mSdlEmployee, ExpenseTypeConsts.POS_Commission, out commStruct))
                {
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Employee Commission - POS");
                    mExcel.setRowFontBold(pRow);
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Total Sales " + (mSdlEmployee.CommCalculateExclTaxes ? "(excl.)" : "(incl.)"));
                    mExcel.setCellValue(pRow, 2, commStruct.Sales);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Less Expenses");
                    mExcel.setCellValue(pRow, 2, commStruct.Expenses);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Total Commissionable Amount");
                    mExcel.setCellValue(pRow, 2, commStruct.Commissionable);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Commission at " + mSdlEmployee.CommPercOnPosSales.ToString() + "%");
                    mExcel.setCellValue(pRow, 2, commStruct.Commission);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Less Credit Card fees");
                    mExcel.setCellValue(pRow, 2, commStruct.CCFees);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Total Commission Due");
                    mExcel.setCellValue(pRow, 2, commStruct.CommissionDue);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                }
            }

            if (mSdlEmployee.CommPercOnAccomSales > 0)
            {
                commStruct = new EmployeeCommStruct();
                // getEmployeeCommissions returns false at once for the reservations and
                // conferences commission types, so this block and the conference block below never
                // print.
                if (getEmployeeCommissions(pCashUpID, mSdlEmployee, ExpenseTypeConsts.Reservations_Commission, out commStruct))
                {
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Employee Commission - Reservations");
                    mExcel.setRowFontBold(pRow);
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Total Sales " + (mSdlEmployee.CommCalculateExclTaxes ? "(excl.)" : "(incl.)"));
                    mExcel.setCellValue(pRow, 2, commStruct.Sales);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Less Expenses");
                    mExcel.setCellValue(pRow, 2, commStruct.Expenses);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Total Commissionable Amount");
                    mExcel.setCellValue(pRow, 2, commStruct.Commissionable);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Commission at " + mSdlEmployee.CommPercOnAccomSales.ToString() + "%");
                    mExcel.setCellValue(pRow, 2, commStruct.Commission);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Less Credit Card fees");
                    mExcel.setCellValue(pRow, 2, commStruct.CCFees);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Total Commission Due");
                    mExcel.setCellValue(pRow, 2, commStruct.CommissionDue);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                }
            }

            if (mSdlEmployee.CommPercOnConfSales > 0)
            {
                commStruct = new EmployeeCommStruct();
                if (getEmployeeCommissions(pCashUpID, mSdlEmployee, ExpenseTypeConsts.Conferences_Commission, out commStruct))
                {
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Employee Commission - Conference");
                    mExcel.setRowFontBold(pRow);
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Total Sales " + (mSdlEmployee.CommCalculateExclTaxes ? "(excl.)" : "(incl.)"));
                    mExcel.setCellValue(pRow, 2, commStruct.Sales);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Less Expenses");
                    mExcel.setCellValue(pRow, 2, commStruct.Expenses);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Total Commissionable Amount");
                    mExcel.setCellValue(pRow, 2, commStruct.Commissionable);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Commission at " + mSdlEmployee.CommPercOnConfSales.ToString() + "%");
                    mExcel.setCellValue(pRow, 2, commStruct.Commission);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Less Credit Card fees");
                    mExcel.setCellValue(pRow, 2, commStruct.CCFees);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                    mExcel.setCellValue(pRow, 1, "Total Commission Due");
                    mExcel.setCellValue(pRow, 2, commStruct.CommissionDue);
                    mExcel.setCellFormat(pRow, 2, mExcel.getCurrencyFormat());
                    pRow++;
                }
            }
            return pRow;
        }

        /// <summary>
        /// Builds and runs one grouped SQL query for the chosen section type. Except for Reversed,
        /// rows are limited to CashUpNumber = pCashUpID when that id is positive, and otherwise to
        /// the user's open transactions via getNewCashupString; the origin clause from
        /// getTransactionFilter is then appended. Columns 0 to 3 are always id, name, description
        /// and summed amount, which callers read by position. A selection not handled by the switch
        /// sends an empty query.
        /// </summary>
        private async Task<DataTable> getSummaryReportNewDataTable(summaryReportTransType pSelection, int pUserID, int pCashUpID, transFilter pTransFilter = transFilter.All, bool pSummariseChargesByCat = false)
        {
            string query = string.Empty;

            switch (pSelection)
            {
                // Charges: rows with a product id, joined to their product and grouped per
                // product.
                case summaryReportTransType.Charges:
                    query = "SELECT SdTransactions.ProductID, SdlProducts.Name, SdlProducts.Description, SUM(SdTransactions.Amount) "
                            + "FROM SdTransactions WITH (NOLOCK) "
                            + "INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdTransactions.ProductID "
                            + "WHERE SdTransactions.ProductID IS NOT NULL" + (pCashUpID > 0 ? " AND SdTransactions.CashUpNumber=" + pCashUpID.ToString() : getNewCashupString("AND", "SdTransactions", pUserID));

                    query += getTransactionFilter(pTransFilter, "SdTransactions");

                    query += " GROUP BY SdTransactions.ProductID, SdlProducts.Name,SdlProducts.Description";

                    break;
                // Levies: rows with a levy id, grouped per levy.
                case summaryReportTransType.Levies:
                    query = "SELECT SdlLevies.LevyID, SdlLevies.Name, SdlLevies.Description, SUM(SdTransactions.Amount) "
                            + "FROM SdTransactions WITH (NOLOCK) "
                            + "INNER JOIN SdlLevies WITH (NOLOCK) ON SdlLevies.LevyID=SdTransactions.LevyID "
                            + "WHERE SdTransactions.LevyID IS NOT NULL" + (pCashUpID > 0 ? " AND SdTransactions.CashUpNumber=" + pCashUpID.ToString() : getNewCashupString("AND", "SdTransactions", pUserID));

                    query += getTransactionFilter(pTransFilter, "SdTransactions");

                    query += " GROUP BY SdlLevies.LevyID, SdlLevies.Name, SdlLevies.Description";

                    break;
                // Expenses exclude three groups: the types listed by GetExpensePayments, which
                // appear under payments instead; the gratuity type, which has its own section; and
                // the three commission types. Those rows are therefore not counted here as well.
                case summaryReportTransType.Expenses:
                    query = "SELECT SdTransactions.ExpenseTypeID, SdlExpenseTypes.Name, SdlExpenseTypes.Description, SUM(SdTransactions.Amount) "
                            + "FROM SdTransactions WITH (NOLOCK) "
                            + "INNER JOIN SdlExpenseTypes WITH (NOLOCK) ON SdlExpenseTypes.ExpenseTypeID=SdTransactions.ExpenseTypeID "
                            + "WHERE SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID NOT IN " + BelraBex.SdlExpenseType.GetExpensePayments() + " AND SdTransactions.ExpenseTypeID <> " + ((int)ExpenseTypeConsts.Gratuity).ToString() + mExcludeEmployeeCommissionStr + ""
                            + (pCashUpID > 0 ? " AND SdTransactions.CashUpNumber=" + pCashUpID.ToString() : getNewCashupString("AND", "SdTransactions", pUserID));

                    query += getTransactionFilter(pTransFilter, "SdTransactions");

                    query += " GROUP BY SdTransactions.ExpenseTypeID, SdlExpenseTypes.Name, SdlExpenseTypes.Description";

                    break;
                // Gratuities: only the gratuity expense type, grouped the same way as expenses.
                case summaryReportTransType.Gratuities:
                    query = "SELECT SdTransactions.ExpenseTypeID, SdlExpenseTypes.Name, SdlExpenseTypes.Description, SUM(SdTransactions.Amount) "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "INNER JOIN SdlExpenseTypes WITH (NOLOCK) ON SdlExpenseTypes.ExpenseTypeID=SdTransactions.ExpenseTypeID "
                        + "WHERE SdTransactions.ExpenseTypeID=" + ((int)ExpenseTypeConsts.Gratuity).ToString() 
                            + (pCashUpID > 0 ? " AND SdTransactions.CashUpNumber=" + pCashUpID.ToString(): getNewCashupString("AND", "SdTransactions", pUserID));

                    query += getTransactionFilter(pTransFilter, "SdTransactions");

                    query += " GROUP BY SdTransactions.ExpenseTypeID, SdlExpenseTypes.Name, SdlExpenseTypes.Description";

                    break;
                // The outer rows are payment types other than PayOut, plus the expense types in
                // GetExpensePayments, grouped also by forex currency so each currency gets its own
                // line. Column 3 is a correlated subquery that sums every row with the same
                // payment type and the same forex currency (both null counts as a match), or with
                // the same expense type, under the same cash-up and origin limits. Column 4 sums
                // ForexAmount for that currency.
                case summaryReportTransType.Payments:
                    query = "SELECT SdTransactions.PaymentTypeID " //0
                            + ",ISNULL(SdlPaymentTypes.Name,SdlExpenseTypes.Name) " //1
                            + ",ISNULL(SdlPaymentTypes.Description,SdlExpenseTypes.Description) " //2
                            + ",(SELECT " //3
                            + "SUM(T.Amount) "
                            + "FROM SdTransactions T WITH (NOLOCK) WHERE ("
                            + "(T.PaymentTypeID IS NOT NULL "
                            + "AND T.PaymentTypeID=SdTransactions.PaymentTypeID "
                            + "AND ((T.ForexCurrencyID IS NULL AND SdTransactions.ForexCurrencyID IS NULL) OR (SdTransactions.ForexCurrencyID IS NOT NULL AND T.ForexCurrencyID=SdTransactions.ForexCurrencyID)))"
                            + "  OR (T.ExpenseTypeID IS NOT NULL AND T.ExpenseTypeID=SdTransactions.ExpenseTypeID)) "
                                + (pCashUpID > 0 ? " AND T.CashUpNumber=" + pCashUpID.ToString(): getNewCashupString("AND", "T", pUserID));

                    // The filter is appended with the alias T so it applies inside the subquery
                    // rather than to the outer rows.
                    query += getTransactionFilter(pTransFilter, "T");

                    query += " ) ,"
                            + "(SELECT "
                            + "SUM(T.ForexAmount) "
                            + "FROM SdTransactions T WITH (NOLOCK) WHERE T.ForexCurrencyID IS NOT NULL "
                            + "AND T.ForexCurrencyID=SdTransactions.ForexCurrencyID "
                                + (pCashUpID > 0 ? " AND T.CashUpNumber=" + pCashUpID.ToString() : getNewCashupString("AND", "T", pUserID));

                    query += getTransactionFilter(pTransFilter, "T");

                    query += ") "
							+ ",ForexCurrencyID "
                            + ",SdTransactions.ExpenseTypeID "
                            + "FROM SdTransactions WITH (NOLOCK) "
                            + "LEFT JOIN SdlPaymentTypes WITH (NOLOCK) ON SdlPaymentTypes.PaymentTypeID=SdTransactions.PaymentTypeID "
                            + "LEFT JOIN SdlExpenseTypes WITH (NOLOCK) ON SdlExpenseTypes.ExpenseTypeID=SdTransactions.ExpenseTypeID "
                            + "WHERE (" 
                            + "(SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PaymentTypeID<>" + ((int)PaymentTypeConsts.PayOut).ToString() + ") "
                            + "OR " //is it an expense to be paid
                            + "(SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID IN " + BelraBex.SdlExpenseType.GetExpensePayments() + "))" + (pCashUpID > 0 ? " AND SdTransactions.CashUpNumber=" + pCashUpID.ToString(): getNewCashupString("AND", "SdTransactions", pUserID));

                    query += getTransactionFilter(pTransFilter, "SdTransactions");

                    query += " GROUP BY SdTransactions.PaymentTypeID, SdlPaymentTypes.Name, SdlPaymentTypes.Description, SdTransactions.ExpenseTypeID, SdlExpenseTypes.Name,SdlExpenseTypes.Description, SdTransactions.ForexCurrencyID";

                    // Cash and PayOut types sort ahead of the rest. The order among the other rows
                    // is left to the database.
                    query += " ORDER BY " +
                        " CASE WHEN (SdTransactions.PaymentTypeID=" + ((int)PaymentTypeConsts.Cash).ToString()
                   + " OR SdTransactions.PaymentTypeID=" + ((int)PaymentTypeConsts.PayOut).ToString() + ") THEN 0 ELSE 1 END";

                    break;
                // Reversed: transactions that carry a Cancel_TransactionID, whose
                // Reversed_CashUpNumber equals pCashUpID and whose Change_UserID is pUserID.
                // Column 0 is the constant 1. Name and description fall back from product to levy
                // to expense type to payment type, and the sum is multiplied by -1 so reversals
                // show with the opposite sign.
                case summaryReportTransType.Reversed:
                    query = "SELECT "
                        + "1"
                        + ",case when SdTransactions.ProductID > 0 then P.Name else (case when SdTransactions.LevyID > 0 then L.Name else (case when SdTransactions.ExpenseTypeID > 0 then E.Name else Pay.Name end) end) end"
                        + ",case when SdTransactions.ProductID > 0 then P.Description else (case when SdTransactions.LevyID > 0 then L.Description else (case when SdTransactions.ExpenseTypeID > 0 then E.Description else Pay.Description end) end) end"
                        + ",(SUM(SdTransactions.Amount) * -1) "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = SdTransactions.ProductID "
                        + "LEFT JOIN SdlLevies L WITH (NOLOCK) ON L.LevyID = SdTransactions.LevyID "
                        + "LEFT JOIN SdlExpenseTypes E WITH (NOLOCK) ON E.ExpenseTypeID = SdTransactions.ExpenseTypeID "
                        + "LEFT JOIN SdlPaymentTypes Pay WITH (NOLOCK) ON Pay.PaymentTypeID = SdTransactions.PaymentTypeID "
                        + "WHERE SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.Reversed_CashUpNumber = " + pCashUpID.ToString() + " AND SdTransactions.Change_UserID = " + pUserID.ToString() + " "
                        + "GROUP BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID,P.Name,L.Name,E.Name,Pay.Name,P.Description,L.Description,E.Description,Pay.Description "
                        + "ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

                    break;
            }
            // The finished query string runs through HelperClass, and its table goes straight back
            // to the caller, which reads columns by position.
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(query, ""));
        }


        /// <summary>
        /// Builds a parenthesised condition for transactions not yet in a cash-up, prefixed by
        /// pWhere (AND or WHERE). Active matches rows the user created with no cash-up number, no
        /// reversal cash-up and no cancel link. Reversals matches cancelled rows changed by the
        /// user that are already in a cash-up but not yet reversed into one. All joins both with
        /// OR. A non-positive pUserID matches any user listed in SdUsers, and an empty pTableName
        /// drops the column prefix.
        /// </summary>
        private static string getNewCashupString(string pWhere, string pTableName, int pUserID, TranType pTranType = TranType.Active)
        {
            string str = " " + pWhere + " (";
            if (pUserID > 0)
            {
                if (pTranType == TranType.All || pTranType == TranType.Active)
                {
                    // Example: user 7, table SdTransactions, Active gives " AND
                    // ((SdTransactions.UserID = 7 AND SdTransactions.CashUpNumber IS NULL AND
                    // SdTransactions.Reversed_CashUpNumber IS NULL AND
                    // SdTransactions.Cancel_TransactionID IS NULL))".
                    str += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "UserID = " + pUserID.ToString() + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NULL)";
                }

                // Only All needs the joining OR. With Active or Reversals a single group stands
                // alone inside the outer parentheses.
                if (pTranType == TranType.All) str += " OR ";

                if (pTranType == TranType.All || pTranType == TranType.Reversals)
                {
                    // Reversal group: the row's cancel link is set and it already has a cash-up
                    // number, but its reversal has not yet been counted in a cash-up.
                    str += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Change_UserID = " + pUserID.ToString() + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NOT NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NOT NULL)";
                }
            }
            else
            {
                if (pTranType == TranType.All || pTranType == TranType.Active)
                {
                    str += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK))" + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NULL)";
                }

                if (pTranType == TranType.All) str += " OR ";

                if (pTranType == TranType.All || pTranType == TranType.Reversals)
                {
                    str += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Change_UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK))" + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NOT NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NOT NULL)";
                }
            }
            str += ")";
            return str;
        }

        /// <summary>
        /// Returns an SQL fragment beginning with " AND " that narrows transactions by where they
        /// came from, with columns prefixed by pAsTableName. All and any unlisted filter return an
        /// empty string. The tab subqueries look up SdPosTabs by SdTransactions.PosTabID.
        /// </summary>
        private string getTransactionFilter(transFilter pFilter, string pAsTableName = "SdTransactions")
        {
            switch (pFilter)
            {
                // Not posted: rows with no POS tab, or with a tab but no reservation id, whose tab
                // has no external reservation or account, and which have no account id.
                case transFilter.ChargesNotPosted:
                    //not posted to anything
                    return " AND (" + pAsTableName + ".PosTabID IS NULL "
                        + "OR (" + pAsTableName + ".PosTabID IS NOT NULL "
                            + "AND " + pAsTableName + ".ReservationID IS NULL "
                            + "AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) "
                            + "AND (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) "
                            + "AND " + pAsTableName + ".AccountID IS NULL)))";
                // Posted to account: rows with a POS tab whose tab has an external account, or
                // which carry an account id and no reservation id.
                case transFilter.PostedToAccount:
                    //	have a posid, with an account posid or are directly attached to an account
                    return " AND (" + pAsTableName + ".PosTabID IS NOT NULL"
                            + " AND (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL)"
                                + " OR (SdTransactions.AccountID IS NOT NULL AND " + pAsTableName + ".ReservationID IS NULL)))";
                // Posted to reservation: rows with a POS tab whose tab has an external
                // reservation, or which carry a reservation id.
                case transFilter.PostedToReservation:
                    //	have a posid, with an reservation posid or are directly attached to a reservation
                    return " AND (" + pAsTableName + ".PosTabID IS NOT NULL"
                        + " AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL)"
                            + " OR (SdTransactions.PosTabID IS NOT NULL AND " + pAsTableName + ".ReservationID IS NOT NULL)))";

                // The code checks the row's own reservation, conference reservation and account
                // columns, so a POS row must have a tab and none of those links.
                case transFilter.POS:
                    //	have a posid, and are not flagged with an attached external id
                    return " AND " + pAsTableName + ".PosTabID IS NOT NULL AND (" + pAsTableName + ".ReservationID IS NULL AND " + pAsTableName + ".Conf_ReservationID IS NULL AND " + pAsTableName + ".AccountID IS NULL)";

                // Reservations: conference rows are excluded. Kept are rows with a reservation id,
                // with or without a tab, plus rows with no tab, no reservation and no account.
                case transFilter.Reservations:
                    //	have no posid, and have a reservation id OR there is no posid and there is a reservation id (an accomm charge) OR there is no posid, no reservationid and ther is no accountid (an accomm tax charge)
                    return " AND " + pAsTableName + ".Conf_ReservationID IS NULL AND ((" + pAsTableName + ".PosTabID IS NULL AND " + pAsTableName + ".ReservationID IS NOT NULL)"
                            + " OR (" + pAsTableName + ".PosTabID IS NOT NULL AND " + pAsTableName + ".ReservationID IS NOT NULL) OR (" + pAsTableName + ".ReservationID IS NULL AND " + pAsTableName + ".PosTabID IS NULL AND " + pAsTableName + ".AccountID IS NULL))";
                // Conference: any row with a conference reservation id. The two OR branches
                // together cover rows with and without a tab.
                case transFilter.Conference:
                    //	have a conf reservation id, and are not flagged with an attached external id
                    return " AND " + pAsTableName + ".Conf_ReservationID IS NOT NULL AND ((" + pAsTableName + ".PosTabID IS NULL AND " + pAsTableName + ".Conf_ReservationID IS NOT NULL)"
                                + " OR ("+ pAsTableName + ".PosTabID IS NOT NULL AND " + pAsTableName + ".Conf_ReservationID IS NOT NULL))";

                // Accounts: rows with an account id and neither a reservation id nor a conference
                // reservation id.
                case transFilter.Accounts:
                    //	have don't have a conf or res id and have an accounts id
                    return " AND " + pAsTableName + ".AccountID IS NOT NULL AND (" + pAsTableName + ".Conf_ReservationID IS NULL AND  " + pAsTableName + ".ReservationID IS NULL)";

            }
            return "";
        }

        /// <summary>
        /// Get a structure with employee commissions ready for display at the bottom of the cashup report - if allowed.
        /// </summary>
        private bool getEmployeeCommissions(int pCashUpID, SdlUserModel pUser, ExpenseTypeConsts pExpenseType, out EmployeeCommStruct outEmpStruct)
        {
            // Set first because an out parameter must be assigned on every return path, including
            // each early false.
            outEmpStruct = new EmployeeCommStruct();

            // Cannot have actual commission expenses mixed in with the commission calculations
            if (pExpenseType == ExpenseTypeConsts.Reservations_Commission || pExpenseType == ExpenseTypeConsts.Conferences_Commission)
                return false;

            //if no user sent
            if (pUser == null)
                return false;

            // Just check we have a valid employee model.
            if (pUser.UserID <= 0)
                return false;

            // One aggregate row with four sums: sales from product or levy amounts (minus Tax1
            // when the user's commission excludes taxes), discounts, other expenses, and card
            // payments. All four are limited to the cash-up number or to the user's open
            // transactions.
            string localSql = "SELECT "
                        + "SUM(CASE WHEN(ProductID IS NOT NULL OR LevyID IS NOT NULL) THEN Amount" + (pUser.CommCalculateExclTaxes ? " - Tax1" : "") + " ELSE 0 END) as Sales "
                        + ",SUM(CASE WHEN(ExpenseTypeID IS NOT NULL AND ExpenseTypeID=" + ((int)ExpenseTypeConsts.Discount).ToString() + mExcludeEmployeeCommissionStr + ") THEN Amount ELSE 0 END) as Discount "
                        + ",SUM(CASE WHEN(ExpenseTypeID IS NOT NULL AND ExpenseTypeID<>" + ((int)ExpenseTypeConsts.Discount).ToString() + mExcludeEmployeeCommissionStr + ") THEN Amount ELSE 0 END) as Expenses "
                        + ",SUM(CASE WHEN(PaymentTypeID IS NOT NULL AND PaymentTypeID=" + ((int)PaymentTypeConsts.CardPayment).ToString() + ") THEN Amount ELSE 0 END) as CCPayments "
                        + "FROM SdTransactions WITH (NOLOCK)" + (pCashUpID > 0 ? " WHERE SdTransactions.CashUpNumber=" + pCashUpID.ToString() : getNewCashupString("WHERE", "SdTransactions", pUser.UserID));

            //must be 'owned' by the user

            switch (pExpenseType)
            {
                // POS commission counts every row that has a POS tab.
                case ExpenseTypeConsts.POS_Commission:
                    localSql += " AND PosTabID IS NOT NULL";
                    break;
                case ExpenseTypeConsts.Reservations_Commission:
                    localSql += " AND PosTabID IS NULL AND ReservationID IS NOT NULL AND Conf_ReservationID IS NULL";
                    if (!pUser.CommInclResExtras)
                    {
                        localSql += " AND SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WHERE SdlProductTypes.ProductTypeType=" + ((int)ProductTypeTypes.Room).ToString() + "))";
                    }
                    break;
                case ExpenseTypeConsts.Conferences_Commission:
                    localSql += " AND PosTabID IS NULL AND Conf_ReservationID IS NOT NULL";
                    if (!pUser.CommInclConfExtras)
                    {
                        localSql += " AND SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WHERE SdlProductTypes.ProductTypeType=" + ((int)ProductTypeTypes.Conference).ToString() + "))";
                    }
                    break;
            }

            // Waits synchronously on the query, because this method is not async; an out parameter
            // rules that out in C#.
            DataTable dtPayments = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(localSql, "").Result);
            // An aggregate query without GROUP BY yields one row, so the false return is reached
            // only if the helper hands back no rows.
            if (dtPayments.Rows.Count > 0)
            {
                decimal sales = DBUtils.SQLObjectGetDecimal(dtPayments.Rows[0].ItemArray[0]);
                decimal discount = DBUtils.SQLObjectGetDecimal(dtPayments.Rows[0].ItemArray[1]);
                decimal expenses = DBUtils.SQLObjectGetDecimal(dtPayments.Rows[0].ItemArray[2]);
                decimal ccPayments = DBUtils.SQLObjectGetDecimal(dtPayments.Rows[0].ItemArray[3]);

                // Example: sales 2000, discount -100 and other expenses -50 give totalExpenses
                // -150 and commissionable 2000 - 150 = 1850. Math.Abs makes the deduction the same
                // whatever sign the expenses carry.
                decimal totalExpenses = discount + expenses;
                decimal commissionable = sales - Math.Abs(totalExpenses);

                // At 5 percent, 1850 gives a commission of 92.5. The POS percentage is applied to
                // every expense type that reaches this line.
                decimal commission = commissionable * Convert.ToDecimal(pUser.CommPercOnPosSales) / 100;
                decimal ccFees = 0;
                // Card fees apply only when card payments sum below zero and a deduction
                // percentage is set. Example: card payments of -800 at 2 percent give ccFees -16,
                // so commissionDue is 92.5 - 16 = 76.5.
                if (ccPayments < 0 && pUser.CommDeductCCPerc > 0)
                {
                    ccFees = ccPayments * Convert.ToDecimal(pUser.CommDeductCCPerc) / 100;
                }
                decimal commissionDue = commission - Math.Abs(ccFees);

                outEmpStruct.Sales = sales;
                outEmpStruct.Expenses = totalExpenses;
                outEmpStruct.Commissionable = commissionable;
                outEmpStruct.Commission = commission;
                outEmpStruct.CCFees = ccFees;
                outEmpStruct.CommissionDue = commissionDue;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sums PayOut transactions for the cash-up or the user's open rows, one row per payout
        /// type, in the same column layout as the other section queries. No origin filter is
        /// applied.
        /// </summary>
        private async Task<DataTable> getSummaryReportPayOuts(int pUserID, int pCashUpID)
        {
            string localSql = string.Empty;
            localSql = "SELECT SdTransactions.PaymentTypeID, SdlPaymentTypes.Name, SdlPaymentTypes.Description, SUM(SdTransactions.Amount) "
                + "FROM SdTransactions WITH (NOLOCK) "
                + "INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdlPaymentTypes.PaymentTypeID=SdTransactions.PaymentTypeID "
                + "WHERE SdTransactions.PaymentTypeID = " + ((int)PaymentTypeConsts.PayOut).ToString() + (pCashUpID > 0 ? " AND SdTransactions.CashUpNumber=" + pCashUpID.ToString(): getNewCashupString("AND", "SdTransactions", pUserID)) + " "
                + "GROUP BY SdTransactions.PaymentTypeID, SdlPaymentTypes.Name, SdlPaymentTypes.Description";

            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(localSql, ""));
        }

        /// <summary>
        /// Returns the cash-up date, or the current date when no row matches. consolidated reads
        /// the consolidated cash-up table instead of the transactions. With DISTINCT, several dates
        /// can come back, and only the first row is used.
        /// </summary>
        private async Task<DateTime> getCashUpDate(int pCashUpID, bool consolidated)
        {
            DateTime cashUpDate = Methods.GetCurrentDate();
            string localSql = "";
            try
            {
                if (consolidated)
                    localSql = "SELECT DateCashedUp FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID.ToString();
                else
                    localSql = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID.ToString();

                DataTable dtDate = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(localSql, ""));

                if (dtDate.Rows.Count > 0)
                {
                    cashUpDate = DBUtils.SQLObjectGetDateTime(dtDate.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception E)
            {
                // Query or conversion failures are rethrown, wrapped, so the caller's title
                // building fails instead of falling back to the current date.
                throw new Exception("Could not get date", E);
            }
            return cashUpDate;
        }

        
    }
}
