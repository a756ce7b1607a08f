/*
 * Builds a "Cash-up management" spreadsheet from CashUpManagementReportDataParams and converts it
 * into a ReportModel. GetCashupManagementSummaryReport walks each revenue centre in pData.Data.
 * For each printed cash-up entry it first writes a column of labels, then rewinds to write the
 * values beside them, deleting label rows whose value is zero. Per-centre sums feed an optional
 * subtotal block and the grand-total accumulators, while payments and refunds are merged per
 * payment type and centre in paymentsGT and refundsGT. Cover statistics are loaded through
 * BelraBex.CashupManagement.GetCoverData after each centre and again after the grand totals, using
 * ID lists cleaned by getSanitizedIDList. The private helpers query SdTransactions and
 * SxConsCashup for cash-up dates and payment sums.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using static Infrastructure.Common.Utilities.Methods;
using ClosedXML_Styles = ClosedXML.Excel;

namespace TorteBex.Cashup

{
    /// <summary>
    /// Keeps all counters, sums and the row cursor of the report in locals of
    /// GetCashupManagementSummaryReport, so one call does not carry state into the next; the only
    /// instance field is the SQL fragment at the end of the class.
    /// </summary>
    public class CashupManagementSummaryReport
    {
        /// <summary>
        /// Produces the whole report in one forward pass over pData.Data, addressing cells through
        /// a running row counter and column col, with labels in column 1 and values in column 2.
        /// The awaited calls are GetCoverData once per centre, once more for the grand totals when
        /// there are two or more centres, and getCashUpDate for non-summarized entries. Exceptions
        /// from those calls are not caught here and reach the caller.
        /// </summary>
        public async Task<ReportModel> GetCashupManagementSummaryReport(CashUpManagementReportDataParams pData)
        {
            // mExcelView collects every cell written below and is handed whole to
            // ReportConverter.Converter.ConvertFromExcel at the end, together with the same
            // "Cash-up management" text.
            var mExcelView = new ClosedXML("Cash-up management");

            var subHeader = new List<string>();

            // Equal FromDate and ToDate give one date in the subheader; otherwise both dates are
            // joined with " - ". ToShortDateString formats with the current culture. The test
            // compares full DateTime values, so the same day with different times takes the range
            // branch.
            if (pData.FromDate == pData.ToDate)
            {
                subHeader.Add("Cash-ups for " + pData.FromDate.ToShortDateString());
            }
            else
            {
                subHeader.Add("Cash-ups for " + pData.FromDate.ToShortDateString() + " - " + pData.ToDate.ToShortDateString());
            }

            // row and col form the cursor into the sheet, starting at the top-left cell; col stays
            // 1 except while a label/value pair is written with col++.
            int row = 1;
            int col = 1;
            // printedHeader and cashupID span the whole report, not one centre: once printedHeader
            // is set at the first printed entry it stays true for every later centre and entry.
            bool printedHeader = false;
            int cashupID = -1;
            // startValuesRow marks the first row of the current label block; the value pass
            // rewinds row to it so each value lands beside the label written for it.
            int startValuesRow = 0;
            // Columns 1 to 3 get width 20; column 1 is left-aligned for labels and column 2
            // right-aligned for amounts.
            mExcelView.setColWidth(1, 20);
            mExcelView.setColWidth(2, 20);
            mExcelView.setColWidth(3, 20);
            mExcelView.setColAlignment(1, ClosedXML_Styles.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, ClosedXML_Styles.XLDrawingHorizontalAlignment.Right);
            startValuesRow = row;
            // Per-centre accumulators, reset at the top of each centre iteration and summed from
            // every printed entry of that centre; they feed the subtotal block.
            decimal sales = 0;
            decimal expenses = 0;
            decimal returns = 0;
            decimal revenue = 0;
            decimal postings = 0;
            decimal gratuities = 0;
            decimal balance = 0;
            decimal comissionDue = 0;
            decimal totalPayment = 0;
            decimal totalRefunds = 0;
            decimal postedExpenses = 0;
            decimal postedGratuities = 0;
            decimal postedToAndFromOtherRevs = 0;
            decimal postedPayments = 0;
            decimal floatReceived = 0;
            decimal cashupTotal = 0;
            decimal ShortOver = 0;
            // OtherPayments and OtherRefunds are refilled in the subtotal block from paymentsGT
            // and refundsGT, filtered to the current centre, for the "Total - ..." lines.
            var OtherPayments = new List<OtherPayments>();
            var OtherRefunds = new List<OtherPayments>();
            // Grand totals are printed only when pData.Data has at least two revenue centres; the
            // count is of centres, not of entries. With zero or one centre nothing after the loop
            // is written and no second GetCoverData call is made.
            bool printGrandTotals = pData.Data.Count > 1;
            // Grand-total accumulators. They grow only inside the per-centre subtotal block below,
            // which runs when a centre has more than one entry in UsersCashedUp; totalBalanceGT is
            // added there as well.
            decimal salesGT = 0;
            decimal expensesGT = 0;
            decimal returnsGT = 0;
            decimal revenueGT = 0;
            decimal postingsGT = 0;
            decimal gratuitiesGT = 0;
            decimal comissionDueGT = 0;
            decimal totalPaymentGT = 0;
            decimal totalRefundGT = 0;
            decimal postedExpensesGT = 0;
            decimal postedGratuitiesGT = 0;
            decimal postedToAndFromOtherRevsGT = 0;
            decimal postedPaymentsGT = 0;
            decimal totalBalanceGT = 0;
            // Collects every centre's sanitized ID list, each prefixed with a comma, for the
            // single grand cover-data query.
            string cashUpIDsForCoverGT = "";

            // paymentsGT and refundsGT hold one OtherPayments per (PaymentID, RevenueCentreID)
            // pair across the whole report. The per-centre subtotal lines read them filtered by
            // centre, and the grand-total lines regroup them by PaymentID alone.
            var paymentsGT = new List<OtherPayments>();
            var refundsGT = new List<OtherPayments>();
            mExcelView.setColAlignment(1, ClosedXML_Styles.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, ClosedXML_Styles.XLDrawingHorizontalAlignment.Right);
            // One iteration per revenue centre: a header row, one block per printed entry,
            // optional subtotals, then cover statistics and two spacer rows.
            foreach (var RC in pData.Data)
            {
                // Resets every per-centre sum so values from the previous centre never reach this
                // centre's subtotals.
                sales = 0;
                expenses = 0;
                returns = 0;
                revenue = 0;
                postings = 0;
                gratuities = 0;
                balance = 0;
                comissionDue = 0;
                totalPayment = 0;
                totalRefunds = 0;
                postedExpenses = 0;
                postedGratuities = 0;
                postedToAndFromOtherRevs = 0;
                postedPayments = 0;
                floatReceived = 0;
                cashupTotal = 0;
                ShortOver = 0;
                // Fresh lists per centre; they are replaced again before use in the subtotal
                // block.
                OtherPayments = new List<OtherPayments>();
                OtherRefunds = new List<OtherPayments>();
                // Comma-prefixed IDs of every entry in this centre, skipped ones included, sent to
                // GetCoverData after sanitizing.
                string cashUpIDsForCover = "";
                // Centre header: the whole row bold, cells in columns 1 and 2 shaded light gray,
                // holding the "Revenue Centre" label and RC.RevenueCentre.
                mExcelView.setRowFontBold(row);
                mExcelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                mExcelView.setCellValue(row, col, "Revenue Centre");
                
				mExcelView.setCellColor(row, col+1, System.Drawing.Color.LightGray);
                mExcelView.setCellValue(row, col+1, RC.RevenueCentre);
                row++;
                // The first label block of the centre starts directly under its header row.
                startValuesRow = row;
                foreach (var UC in RC.UsersCashedUp)
                {
                    // Entries that get no block: in summarized mode every SubRow entry, otherwise
                    // every entry with CashupNumberID 0. Their CashupNumberIDs still go into the
                    // cover ID list, so their covers are counted, and they still count in
                    // RC.UsersCashedUp.Count for the subtotal test. Example: summarized with
                    // entries A (SubRow) and B gives a block for B only, but both ID strings reach
                    // GetCoverData.
                    if((UC.SubRow && pData.IsSummarizedCashUp) || (!pData.IsSummarizedCashUp && UC.CashupNumberID == 0))
                    {
                        cashUpIDsForCover += "," + UC.CashupNumberIDs;
                        continue;
                    }
                    else
                    {
                        if(!pData.IsSummarizedCashUp)
                        {
                            await getCashUpDate(cashupID,false);
                        }
                    }
                    // Runs once for the whole report, at the first printed entry of any centre.
                    if (!printedHeader)
                    {
                        printedHeader = true;
                        if(!pData.IsSummarizedCashUp)
                        {
                            cashupID = UC.CashupNumberID;
                        }
                        startValuesRow = row;
                    }
                    // Bolds the first label row, which holds "User:" and, after the value pass,
                    // the user name.
                    mExcelView.setRowFontBold(row);

                    // Label pass: every possible label is written first, one per row. The value
                    // pass below walks the same order and deletes a label row when its value is
                    // zero, so both lists must stay in the same order. "Total (Sales + Expenses)"
                    // pairs with UC.Revenue and "Total Posted Sales" with UC.Posting.
                    mExcelView.setCellValue(row++, col, "User:");
                    mExcelView.setCellValue(row++, col, "Nr:");
                    mExcelView.setCellValue(row++, col, "Sales");
                    mExcelView.setCellValue(row++, col, "Expenses");
                    mExcelView.setCellValue(row++, col, "Returns");
                    mExcelView.setCellValue(row++, col, "Total (Sales + Expenses)");
                    mExcelView.setCellValue(row++, col, "Total Posted Sales");
                    mExcelView.setCellValue(row++, col, "Posted Expenses");

                    // Non-refund payments grouped by PaymentTypeID; each group gets one label row
                    // named after its first payment's PaymentTypeName. LINQ GroupBy keeps groups
                    // in first-appearance order and the same list is reused in the value pass, so
                    // labels and amounts line up. Example: payments Cash, Card, Cash give two
                    // groups, Cash then Card.
                    var paymentGroup = UC.Payments.Where(p => !p.ShowRefund).GroupBy(p => p.PaymentTypeID).ToList();

                    foreach (var PC in paymentGroup)
                    {
                        var PID = PC.Key;
                        var pay = PC.First();
                        string pType = pay.PaymentTypeName;
                        mExcelView.setCellValue(row++, col, pType);
                    }

                    // "Total Payments" sits between the payment-type rows and the refund-type
                    // rows, matching where UC.TotalPayments is written in the value pass.
                    mExcelView.setCellValue(row++, col, "Total Payments");

                    // Same grouping for payments flagged ShowRefund; they get their own label rows
                    // after "Total Payments".
                    var refundGroup = UC.Payments.Where(r => r.ShowRefund).GroupBy(p => p.PaymentTypeID).ToList();

                    foreach (var PC in refundGroup)
                    {
                        var PID = PC.Key;
                        var pay = PC.First();
                        string pType = pay.PaymentTypeName;
                        mExcelView.setCellValue(row++, col, pType);
                    }
                    
                    // Refund-type rows end with "Total Refunds", followed by the remaining fixed
                    // labels down to "Employee Commissions".
                    mExcelView.setCellValue(row++, col, "Total Refunds");
                    mExcelView.setCellValue(row++, col, "Posted Payments");
                    mExcelView.setCellValue(row++, col, "Gratuities");
                    mExcelView.setCellValue(row++, col, "Posted Gratuities");
                    mExcelView.setCellValue(row++, col, "Total Posted to/from other revenue centres");
                    mExcelView.setCellValue(row++, col, "Balance");
                    mExcelView.setCellValue(row++, col, "Employee Commissions");

                    // The per-centre sums take every printed entry's full values, including values
                    // that are zero and therefore hidden in its block.
                    sales += Convert.ToDecimal(UC.Sales);
                    postings += Convert.ToDecimal(UC.Posting);
                    expenses += Convert.ToDecimal(UC.Expenses);
                    returns += Convert.ToDecimal(UC.Returns);
                    revenue += Convert.ToDecimal(UC.Revenue);
                    gratuities += Convert.ToDecimal(UC.Grautities);
                    balance += Convert.ToDecimal(UC.Balance);
                    comissionDue += Convert.ToDecimal(UC.EmployeeCommissions);
                    postedExpenses += Convert.ToDecimal(UC.PostedExpenses);
                    postedGratuities += Convert.ToDecimal(UC.GratuitiesPosted);
                    postedToAndFromOtherRevs += Convert.ToDecimal(UC.PostedToAndFromOtherRevs);
                    postedPayments += Convert.ToDecimal(UC.PostedPayments);
                    totalPayment += Convert.ToDecimal(UC.TotalPayments);
                    totalRefunds += Convert.ToDecimal(UC.TotalRefunds);
                    floatReceived += Convert.ToDecimal(UC.floatReceived);
                    cashupTotal += Convert.ToDecimal(UC.cashupTotal);
                    ShortOver += Convert.ToDecimal(UC.Over);

                    // Rewinds to the first label row of this block to start the value pass in
                    // column 2.
                    row = startValuesRow;
                    mExcelView.setColAlignment(1, ClosedXML_Styles.XLDrawingHorizontalAlignment.Left);
                    mExcelView.setColAlignment(2, ClosedXML_Styles.XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColWidth(2, 20);
                    // The user name always fills the "User:" row, so that row is never deleted.
                    mExcelView.setCellValue(row++, 2, UC.User);
                    
                    // Non-summarized entries show their single CashupNumberID, summarized ones the
                    // CashupNumberIDs string. The "@" format is the Excel text format, so the cell
                    // keeps the value as text and does not reformat it as a number.
                    if(!pData.IsSummarizedCashUp)
                    {
                        mExcelView.setCellFormat(row, 2, "@");
                        mExcelView.setCellValue(row++, 2, UC.CashupNumberID);
                    }
                    else
                    {
                        mExcelView.setCellFormat(row, 2, "@");
                        mExcelView.setCellValue(row++, 2, UC.CashupNumberIDs);
                        var cashUFIds = UC.CashupNumberIDs.Split(',').ToList();
                        if(cashUFIds != null && cashUFIds.Count > 0)
                        {
                            var CashupIDList = cashUFIds.Select(int.Parse).ToList();
                        }
                    }



                    // Each value is written only when GarletorCache.IsZero is false for it, and
                    // then row moves on. Otherwise DeleteRow removes the row holding its label and
                    // row stays put; the code depends on the following label rows moving up by
                    // one, so the next value lands beside its own label. Example: header at row 1,
                    // "Sales" at row 4 and "Expenses" at row 5; Sales is zero, row 4 is deleted,
                    // "Expenses" becomes row 4 and the Expenses value is written at row 4.
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.Sales)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.Sales));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.Expenses)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.Expenses));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.Returns)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.Returns));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.Revenue)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.Revenue));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.Posting)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.Posting));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.PostedExpenses)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.PostedExpenses));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }

                    // Value pass for the payment groups, in the same order as their labels. Each
                    // group's amount is summed from its payments; a zero sum deletes the label row
                    // like the fixed fields do, and a non-zero sum is written and merged into
                    // paymentsGT.
                    foreach (var PC in paymentGroup)
                    {
                        var PID = PC.Key;
                        var amt = PC.Sum(p => p.Amount);
                        if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(amt)))
                        {
                            mExcelView.setCellValue(row++, 2, Convert.ToDecimal(amt));
                            bool exists = false;
                            // Looks for an existing entry with the same payment type and centre;
                            // at most one matches, because a new entry is added only when none
                            // did. OtherPayments is a struct, so p is a copy: the changed Amount
                            // must be stored back with paymentsGT[i] = p or the update would be
                            // lost.
                            for (int i = 0; i < paymentsGT.Count; i++)
                            {
                                var p = paymentsGT[i];
                                if (p.PaymentID == PID && p.RevenueCentreID == RC.RCID)
                                {
                                    p.Amount += amt;
                                    paymentsGT[i] = p;
                                    exists = true;
                                }
                            }

                            // First time this type is seen for this centre in the whole report:
                            // start an entry whose Description is the group's PaymentTypeName.
                            if (!exists)
                            {
                                paymentsGT.Add(new OtherPayments { PaymentID = PID, RevenueCentreID = RC.RCID, Description = PC.First().PaymentTypeName, Amount = amt });
                            }
                        }
                        else
                        {
                            // A payment type whose summed amount is zero is neither shown nor
                            // added to paymentsGT.
                            mExcelView.DeleteRow(row);
                        }
                    }
                    // UC.TotalPayments is taken from the entry as given, not summed from the group
                    // rows just written.
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.TotalPayments)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.TotalPayments));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }

                    // Refund groups follow the same pattern into refundsGT, keyed by payment type
                    // and centre, again writing the struct copy back after each change.
                    foreach (var PR in refundGroup)
                    {
                        var PID = PR.Key;
                        var refund = PR.Sum(p => p.Amount);
                        if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(refund)))
                        {
							mExcelView.setCellValue(row++, 2, Convert.ToDecimal(refund));
                            bool exists = false;
                            for (int i = 0; i < refundsGT.Count; i++)
                            {
                                var p = refundsGT[i];
                                if (p.PaymentID == PID && p.RevenueCentreID == RC.RCID)
                                {
                                    p.Amount += refund;
                                    refundsGT[i] = p;
                                    exists = true;
                                }
                            }
                            if (!exists)
                            {
                                refundsGT.Add(new OtherPayments { PaymentID = PR.Key, RevenueCentreID = RC.RCID, Description = PR.First().PaymentTypeName, Amount = refund });
                            }
                        }
                        else
                        {
                            mExcelView.DeleteRow(row);
                        }
                    }

                    // UC.TotalRefunds, like TotalPayments, comes from the entry rather than from
                    // the refund rows above.
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.TotalRefunds)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.TotalRefunds));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }

                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.PostedPayments)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.PostedPayments));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.Grautities)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.Grautities));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.GratuitiesPosted)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.GratuitiesPosted));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.PostedToAndFromOtherRevs)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.PostedToAndFromOtherRevs));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }
                    // Balance has no zero test, so its label row always stays and even a zero
                    // balance is shown.
                    mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.Balance));
                    if (!BelraBex.GarletorCache.IsZero(Convert.ToDecimal(UC.EmployeeCommissions)))
                    {
                        mExcelView.setCellValue(row++, 2, Convert.ToDecimal(UC.EmployeeCommissions));
                    }
                    else
                    {
                        mExcelView.DeleteRow(row);
                    }

                    // Leaves one blank row between entry blocks and sets the start of the next
                    // label block.
                    row++;
                    startValuesRow = row;
                    // Appends this printed entry's IDs to the cover list, the same way the skipped
                    // entries were added.
                    cashUpIDsForCover += "," + UC.CashupNumberIDs;

                }
                // Trims, drops empty parts and duplicates; the leading comma from the first append
                // creates an empty first part that is dropped here.
                cashUpIDsForCover = getSanitizedIDList(cashUpIDsForCover);
                // Adds the cleaned list to the grand list with a comma; it is cleaned again before
                // the grand cover query.
                cashUpIDsForCoverGT += "," + cashUpIDsForCover;
                mExcelView.setColAlignment(1, ClosedXML_Styles.XLDrawingHorizontalAlignment.Left);
                mExcelView.setColAlignment(2, ClosedXML_Styles.XLDrawingHorizontalAlignment.Right);
                // The subtotal block runs only when the centre has more than one entry in
                // UsersCashedUp, counting skipped entries too. Each line is written only when its
                // sum is non-zero, except Total Balance, and each adds its sum to the matching
                // grand total.
                if (RC.UsersCashedUp.Count > 1)
                {
                    // Pattern for each subtotal line: label in column 1 via col++, value in column
                    // 2 with the currency format, then row moves on and the row just written (row
                    // - 1) is bolded; col is reset to 1 before the next line.
                    if (sales != 0)
                    {
                        salesGT += sales;
                        mExcelView.setCellValue(row, col++, "Total Sales");
                        mExcelView.setCellValue(row, col, sales);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row-1);
                    }
                    col = 1;
                    if (postings != 0)
                    {
                        postingsGT += postings;
                        mExcelView.setCellValue(row, col++, "Total Posting");
                        mExcelView.setCellValue(row, col, postings);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }

                    col = 1;
                    if (expenses != 0)
                    {
                        expensesGT += expenses;
                        mExcelView.setCellValue(row, col++, "Total Expenses");
                        mExcelView.setCellValue(row, col, expenses);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }

                    col = 1;
                    if (returns != 0)
                    {
                        returnsGT += returns;
                        mExcelView.setCellValue(row, col++, "Total Returns");
                        mExcelView.setCellValue(row, col, returns);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }

                    col = 1;
                    if (postedExpenses != 0)
                    {
                        postedExpensesGT += postedExpenses;
                        mExcelView.setCellValue(row, col++, "Total Posted Expenses");
                        mExcelView.setCellValue(row, col, postedExpenses);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }

                    col = 1;
                    if (revenue != 0)
                    {
                        revenueGT += revenue;
                        mExcelView.setCellValue(row, col++, "Total (Sales + Exp)");
                        mExcelView.setCellValue(row, col, revenue);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }

                    col = 1;
                    // Payment-type subtotals come from paymentsGT rather than from separate
                    // per-centre sums, since paymentsGT already merges every user of this centre
                    // per type. Entries whose Amount is zero are skipped.
                    OtherPayments = paymentsGT.Where(p => p.RevenueCentreID == RC.RCID).ToList();
                    if (OtherPayments != null && OtherPayments.Count > 0)
                    {
                        foreach (var sp in OtherPayments)
                        {
                            if (sp.Amount != 0)
                            {
                                mExcelView.setCellValue(row, col++, "Total - " + sp.Description);
                                mExcelView.setCellValue(row, col, sp.Amount);
                                mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                                mExcelView.setRowFontBold(row - 1);
                                col = 1;
                            }
                        }
                    }

                    col = 1;
                    if (totalPayment != 0)
                    {
                        totalPaymentGT += totalPayment;
                        mExcelView.setCellValue(row, col++, "Total Payments");
                        mExcelView.setCellValue(row, col, totalPayment);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }

                    col = 1;
                    // Refund-type subtotals are read the same way from refundsGT for this centre.
                    OtherRefunds = refundsGT.Where(r => r.RevenueCentreID == RC.RCID).ToList();
                    if (OtherRefunds != null && OtherRefunds.Count > 0)
                    {
                        foreach (var refund in OtherRefunds)
                        {
                            if (refund.Amount != 0)
                            {
                                mExcelView.setCellValue(row, col++, "Total - " + refund.Description);
                                mExcelView.setCellValue(row, col, refund.Amount);
                                mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                                mExcelView.setRowFontBold(row - 1);
                                col = 1;
                            }
                        }
                    }

                    col = 1;
                    if (totalRefunds != 0)
                    {
                        totalRefundGT += totalRefunds;
                        mExcelView.setCellValue(row, col++, "Total Refunds");
                        mExcelView.setCellValue(row, col, totalRefunds);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }

                    col = 1;
                    if (postedPayments != 0)
                    {
                        postedPaymentsGT += postedPayments;
                        mExcelView.setCellValue(row, col++, "Total Posted Payments");
                        mExcelView.setCellValue(row, col, postedPayments);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }

                    col = 1;
                    if (gratuities != 0)
                    {
                        gratuitiesGT += gratuities;
                        mExcelView.setCellValue(row, col++, "Total Gratuities");
                        mExcelView.setCellValue(row, col, gratuities);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }

                    col = 1;
                    if (postedGratuities != 0)
                    {
                        postedGratuitiesGT += postedGratuities;
                        mExcelView.setCellValue(row, col++, "Total Posted Gratuities");
                        mExcelView.setCellValue(row, col, postedGratuities);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }
                    col = 1;
                    if (postedToAndFromOtherRevs != 0)
                    {
                        postedToAndFromOtherRevsGT += postedToAndFromOtherRevs;
                        mExcelView.setCellValue(row, col++, "Total Posted to/from other revenue centres");
                        mExcelView.setCellValue(row, col, postedToAndFromOtherRevs);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }
                    col = 1;
                    // Total Balance is always written and always added to totalBalanceGT, even
                    // when zero.
                    totalBalanceGT += balance;
                    mExcelView.setCellValue(row, col++, "Total Balance");
                    mExcelView.setCellValue(row, col, balance);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);


                    col = 1;
                    if (comissionDue != 0)
                    {
                        comissionDueGT += comissionDue;
                        mExcelView.setCellValue(row, col++, "Total Commission Due");
                        mExcelView.setCellValue(row, col, comissionDue);
                        mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                        mExcelView.setRowFontBold(row - 1);
                    }
                    col = 1;
                }
                // Cover statistics for this centre from its cleaned ID list; they are written
                // after two blank rows, whether or not the subtotal block ran.
                var coverData = await BelraBex.CashupManagement.GetCoverData(cashUpIDsForCover, RC.RCID);
                row++;
                row++;
                // Section layout, repeated for Breakfast, Lunch and Dinner: bold meal heading,
                // bold "Sit Down" line, then covers, tables, two averages, items sold, sit-down
                // revenue, other revenue and other items sold.
                mExcelView.setCellValue(row, 1, "Total Covers and Stats");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Breakfast");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Sit Down");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Covers");
                mExcelView.setCellValue(row, 2, coverData.BreakfastCovers);
                row++;
                mExcelView.setCellValue(row, 1, "Total Tables");
                mExcelView.setCellValue(row, 2, coverData.BreakfastTables);
                row++;
                mExcelView.setCellValue(row, 1, "Average per Table");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                // The averages divide sit-down revenue by tables or by covers, falling back to a
                // divisor of 1 when the count is 0 or less, so no division by zero occurs.
                // Example: revenue 300 over 4 tables gives 75; over 0 tables the cell shows 300.
                mExcelView.setCellValue(row, 2, (coverData.BreakfastRevenue / (coverData.BreakfastTables > 0 ? coverData.BreakfastTables : 1)));
                row++;
                mExcelView.setCellValue(row, 1, "Average per Head");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, (coverData.BreakfastRevenue / (coverData.BreakfastCovers > 0 ? coverData.BreakfastCovers : 1)));
                row++;
                mExcelView.setCellValue(row, 1, "No. of Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.BreakfastProductQTY));
                row++;
                mExcelView.setCellValue(row, 1, "Total Sit Down Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.BreakfastRevenue);
                row++;
                mExcelView.setCellValue(row, 1, "Other Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.BreakfastOtherRevenue);
                row++;
                mExcelView.setCellValue(row, 1, "No. of Other Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.BreakfastOtherProductQTY));
                row++;
                // Blank row between meal sections.
                row++;
                mExcelView.setCellValue(row, 1, "Lunch");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Sit Down");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Covers");
                mExcelView.setCellValue(row, 2, coverData.LunchCovers);
                row++;
                mExcelView.setCellValue(row, 1, "Total Tables");
                mExcelView.setCellValue(row, 2, coverData.LunchTables);
                row++;
                mExcelView.setCellValue(row, 1, "Average per Table");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                // Same averaging rule for lunch: a table or cover count of 0 or less is replaced
                // by 1.
                mExcelView.setCellValue(row, 2, (coverData.LunchRevenue / (coverData.LunchTables > 0 ? coverData.LunchTables : 1)));
                row++;
                mExcelView.setCellValue(row, 1, "Average per Head");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, (coverData.LunchRevenue / (coverData.LunchCovers > 0 ? coverData.LunchCovers : 1)));
                row++;
                mExcelView.setCellValue(row, 1, "No. of Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.LunchProductQTY));
                row++;
                mExcelView.setCellValue(row, 1, "Total Sit Down Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.LunchRevenue);
                row++;
                mExcelView.setCellValue(row, 1, "Other Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.LunchOtherRevenue);
                row++;
                mExcelView.setCellValue(row, 1, "No. of Other Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.LunchOtherProductQTY));
                row++;
                row++;
                mExcelView.setCellValue(row, 1, "Dinner");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Sit Down");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Covers");
                mExcelView.setCellValue(row, 2, coverData.DinnerCovers);
                row++;
                mExcelView.setCellValue(row, 1, "Total Tables");
                mExcelView.setCellValue(row, 2, coverData.DinnerTables);
                row++;
                mExcelView.setCellValue(row, 1, "Average per Table");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                // Same averaging rule for dinner.
                mExcelView.setCellValue(row, 2, (coverData.DinnerRevenue / (coverData.DinnerTables > 0 ? coverData.DinnerTables : 1)));
                row++;
                mExcelView.setCellValue(row, 1, "Average per Head");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, (coverData.DinnerRevenue / (coverData.DinnerCovers > 0 ? coverData.DinnerCovers : 1)));
                row++;
                mExcelView.setCellValue(row, 1, "No. of Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.DinnerProductQTY));
                row++;
                mExcelView.setCellValue(row, 1, "Total Sit Down Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.DinnerRevenue);
                row++;
                mExcelView.setCellValue(row, 1, "Other Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.DinnerOtherRevenue);
                row++;
                mExcelView.setCellValue(row, 1, "No. of Other Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.DinnerOtherProductQTY));

                // Two blank rows after the centre; the cursor and startValuesRow then point where
                // the next centre's header goes.
                row++;
                row++;
                startValuesRow = row;
                col = 1;
            }

            // Grand totals after all centres, using the same label/value pattern and the same
            // non-zero tests as the subtotals.
            if (printGrandTotals)
            {
                if (salesGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Sales");
                    mExcelView.setCellValue(row, col, salesGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }
                col = 1;
                if (postingsGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Posting");
                    mExcelView.setCellValue(row, col, postingsGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }
                col = 1;
                if (expensesGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Expenses");
                    mExcelView.setCellValue(row, col, expensesGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }
                col = 1;
                if (returnsGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Returns");
                    mExcelView.setCellValue(row, col, returnsGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }
                col = 1;
                if (postedExpensesGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Posted Expenses");
                    mExcelView.setCellValue(row, col, postedExpensesGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }
                col = 1;
                if (revenueGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total (Sales + Exp)");
                    mExcelView.setCellValue(row, col, revenueGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }

                col = 1;
                if (paymentsGT != null && paymentsGT.Count > 0)
                {
                    // Grand payment lines regroup paymentsGT by PaymentID only, summing over
                    // centres; each label uses the first group member's Description. Example: Cash
                    // 100 in one centre and Cash 50 in another give one "Grand Total - Cash" line
                    // of 150.
                    var payG = paymentsGT.GroupBy(p => p.PaymentID).ToList();
                    foreach (var PC in payG)
                    {
                        var PID = PC.Key;
                        var description = PC.First().Description;
                        var amount = PC.Sum(p => p.Amount);
                        if (amount != 0)
                        {
                            mExcelView.setCellValue(row, col++, "Grand Total - " + description);
                            mExcelView.setCellValue(row, col, amount);
                            mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                            mExcelView.setRowFontBold(row - 1);
                            col = 1;
                        }
                    }
                }

                col = 1;
                if (totalPaymentGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Payments");
                    mExcelView.setCellValue(row, col, totalPaymentGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }

                col = 1;

                if (refundsGT != null && refundsGT.Count > 0)
                {
                    // Grand refund lines regroup refundsGT by PaymentID in the same way.
                    var refG = refundsGT.GroupBy(r => r.PaymentID).ToList();
                    foreach (var PR in refG)
                    {
                        var PID = PR.Key;
                        var description = PR.First().Description;
                        var amount = PR.Sum(p => p.Amount);
                        if (amount != 0)
                        {
                            mExcelView.setCellValue(row, col++, "Grand Total - " + description);
                            mExcelView.setCellValue(row, col, amount);
                            mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                            mExcelView.setRowFontBold(row - 1);
                            col = 1;
                        }
                    }
                }

                col = 1;
                if (totalRefundGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Refunds");
                    mExcelView.setCellValue(row, col, totalRefundGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }

                col = 1;
                if (postedPaymentsGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Posted Payments");
                    mExcelView.setCellValue(row, col, postedPaymentsGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }
                col = 1;
                if (gratuitiesGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Gratuities");
                    mExcelView.setCellValue(row, col, gratuitiesGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }

                col = 1;
                if (postedGratuitiesGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Posted Gratuities");
                    mExcelView.setCellValue(row, col, postedGratuitiesGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }

                col = 1;
                if (postedToAndFromOtherRevsGT != 0)
                {
                    mExcelView.setCellValue(row, col++, "Grand Total Posted to/from other revenue centres");
                    mExcelView.setCellValue(row, col, postedToAndFromOtherRevsGT);
                    mExcelView.setCellFormat(row++, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row - 1);
                }

                col = 1;
                // Grand Total Balance is always written; row is not advanced after it, so the
                // commission line increments row itself first.
                mExcelView.setCellValue(row, col++, "Grand Total Balance");
                mExcelView.setCellValue(row, col, totalBalanceGT);
                mExcelView.setCellFormat(row, col, mExcelView.getCurrencyFormat());
                mExcelView.setRowFontBold(row);

                // The commission line appears only for a non-zero grand commission.
                if (comissionDueGT != 0)
                {
                    col = 1;
                    row++;
                    mExcelView.setCellValue(row, col++, "Grand Total Commission Due");
                    mExcelView.setCellValue(row, col, comissionDueGT);
                    mExcelView.setCellFormat(row, col, mExcelView.getCurrencyFormat());
                    mExcelView.setRowFontBold(row);
                }
                // Cleans the combined list, so ",12, 13,14, 12" becomes "12, 13, 14", before one
                // cover query across all centres with the centre argument -3.
                cashUpIDsForCoverGT = getSanitizedIDList(cashUpIDsForCoverGT);
                var coverData = await BelraBex.CashupManagement.GetCoverData(cashUpIDsForCoverGT, -3);
                row++;
                row++;
                // Grand cover section: like the per-centre one but with an extra blank row after
                // the heading and every line bolded.
                mExcelView.setCellValue(row, 1, "Grand Total Covers and Stats");
                mExcelView.setRowFontBold(row++);
                row++;
                mExcelView.setCellValue(row, 1, "Grand Breakfast");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Sit Down");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Covers");
                mExcelView.setCellValue(row, 2, coverData.BreakfastCovers);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Total Tables");
                mExcelView.setCellValue(row, 2, coverData.BreakfastTables);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Average per Table");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                // Same averaging rule as in the per-centre sections, with a fallback divisor of 1.
                mExcelView.setCellValue(row, 2, (coverData.BreakfastRevenue / (coverData.BreakfastTables > 0 ? coverData.BreakfastTables : 1)));
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Average per Head");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, (coverData.BreakfastRevenue / (coverData.BreakfastCovers > 0 ? coverData.BreakfastCovers : 1)));
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand No. of Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.BreakfastProductQTY));
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Total Sit Down Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.BreakfastRevenue);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Other Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.BreakfastOtherRevenue);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand No. of Other Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.BreakfastOtherProductQTY));
                mExcelView.setRowFontBold(row++);
                row++;
                mExcelView.setCellValue(row, 1, "Grand Lunch");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Sit Down");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Covers");
                mExcelView.setCellValue(row, 2, coverData.LunchCovers);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Total Tables");
                mExcelView.setCellValue(row, 2, coverData.LunchTables);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Average per Table");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, (coverData.LunchRevenue / (coverData.LunchTables > 0 ? coverData.LunchTables : 1)));
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Average per Head");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, (coverData.LunchRevenue / (coverData.LunchCovers > 0 ? coverData.LunchCovers : 1)));
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand No. of Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.LunchProductQTY));
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Total Sit Down Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.LunchRevenue);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Other Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.LunchOtherRevenue);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand No. of Other Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.LunchOtherProductQTY));
                mExcelView.setRowFontBold(row++);
                row++;
                mExcelView.setCellValue(row, 1, "Grand Dinner");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Sit Down");
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Covers");
                mExcelView.setCellValue(row, 2, coverData.DinnerCovers);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Total Tables");
                mExcelView.setCellValue(row, 2, coverData.DinnerTables);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Average per Table");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, (coverData.DinnerRevenue / (coverData.DinnerTables > 0 ? coverData.DinnerTables : 1)));
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Average per Head");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, (coverData.DinnerRevenue / (coverData.DinnerCovers > 0 ? coverData.DinnerCovers : 1)));
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand No. of Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.DinnerProductQTY));
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Total Sit Down Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.DinnerRevenue);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand Other Revenue");
                mExcelView.setCellFormat(row, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(row, 2, coverData.DinnerOtherRevenue);
                mExcelView.setRowFontBold(row++);
                mExcelView.setCellValue(row, 1, "Grand No. of Other Items Sold");
                mExcelView.setCellValue(row, 2, (coverData.DinnerOtherProductQTY));
                mExcelView.setRowFontBold(row);
            }
            // Hands the filled sheet to the converter with the title, the subheader, an empty list
            // and the current date for both date arguments, and returns the resulting ReportModel.
            return (ReportConverter.Converter.ConvertFromExcel(mExcelView, "Cash-up management", subHeader, new List<string>(), GetCurrentDate(), GetCurrentDate()));
        }

        /// <summary>
        /// Value type holding one merged payment or refund total per payment type and revenue
        /// centre. Because it is a struct, reading it from a list yields a copy, which is why every
        /// update writes the copy back.
        /// </summary>
        private struct OtherPayments
        {
            public int PaymentID;
            public int RevenueCentreID;
            public string Description;
            public decimal Amount;
        }

        



        /// <summary>
        /// Compares user-entered with transaction-based amounts for cash and payouts over the given
        /// cash-up IDs. All four outputs start at 0 and stay 0 when LoadUserCashPayments gives
        /// null. User amounts sum the matching PaymentTypeID entries; computer amounts come from
        /// getPaymentAmount, so a positive cash sum comes back negated.
        /// </summary>
        private void getComputerUserValues(List<int> pCashUpIDs, out decimal userCashAmount, out decimal userPayoutAmount,out decimal computerCashAmount, out decimal computerPayoutAmount)
        {
            userCashAmount = 0;
            userPayoutAmount = 0;
            computerCashAmount = 0;
            computerPayoutAmount = 0;

            // .Result waits synchronously for the load, blocking the calling thread until it
            // finishes.
            var userPayments = BelraBex.CashupPayments.LoadUserCashPayments(pCashUpIDs).Result;
            if (userPayments != null)
            {
                // Entries with PaymentTypeID 0 or below add 0; the rest add their Amount only for
                // the Cash type here and the PayOut type on the next line.
                userCashAmount = userPayments.Sum(p => (p.PaymentTypeID > 0 && p.PaymentTypeID == (int)Infrastructure.Common.Enums.PaymentTypeConsts.Cash) ? p.Amount : 0);
                userPayoutAmount = userPayments.Sum(p => (p.PaymentTypeID > 0 && p.PaymentTypeID == (int)Infrastructure.Common.Enums.PaymentTypeConsts.PayOut) ? p.Amount : 0);
                computerCashAmount = getPaymentAmount((int)Infrastructure.Common.Enums.PaymentTypeConsts.Cash, pCashUpIDs).Result;
                computerPayoutAmount = getPaymentAmount((int)Infrastructure.Common.Enums.PaymentTypeConsts.PayOut, pCashUpIDs).Result;
            }
        }


        /// <summary>
        /// Returns the DateCashedUp of a cash-up: from SxConsCashup by ConsCashUpNumber when
        /// consolidated, otherwise from SdTransactions by CashUpNumber. Only the first returned row
        /// is used. With no rows the result is the current date from GetCurrentDate. Any failure is
        /// rethrown as an Exception with the message "Could not get date", wrapping the original as
        /// its inner exception.
        /// </summary>
        private static async Task<DateTime> getCashUpDate(int pCashUpID, bool consolidated)
        {
            DateTime cashUpDate = GetCurrentDate();
            var cmdText = "";
            try
            {
                if (consolidated)
                {
                    cmdText = "SELECT DateCashedUp FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID;
                }
                else
                {
                    cmdText = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID;
                }
                var qryResult = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(cmdText, ""));
                if (qryResult.Rows.Count > 0)
                {
                    // SQLObjectGetDateTime converts the raw first column of the first row.
                    cashUpDate = BelraBex.DBUtils.SQLObjectGetDateTime(qryResult.Rows[0].ItemArray[0]);
                }
                return cashUpDate;
            }
            catch (Exception e)
            {
                throw new Exception("Could not get date", e);
            }
        }

        /// <summary>
        /// Sums Amount in SdTransactions for one payment type over a list of cash-up numbers. A
        /// positive sum is negated unless the type is PayOut. Example: a Cash sum of 250 returns
        /// -250, a PayOut sum of 40 returns 40, and a negative sum is returned unchanged.
        /// </summary>
        private async Task<decimal> getPaymentAmount(int pPayTypeID, List<int> pCashupIDs)
        {
            decimal cashupAmount = 0;
            // The IN list is built with string.Join, so IDs 5 and 7 give "CashUpNumber IN (5,7)".
            var cmdText = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID=" + pPayTypeID + " AND CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x=>x.ToString())) + ")";
            var qryResult = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(cmdText, ""));
            // The SUM query returns a single row; the loop keeps the value of the last row read,
            // converted by SQLObjectGetDecimal.
            foreach (DataRow row in qryResult.Rows)
            {
                cashupAmount = BelraBex.DBUtils.SQLObjectGetDecimal(row[0]);
            }
            if (cashupAmount > 0 && pPayTypeID != (int)Infrastructure.Common.Enums.PaymentTypeConsts.PayOut)
            {
                cashupAmount = cashupAmount * -1;
            }
            return cashupAmount;
        }

        /// <summary>
        /// Normalizes a comma-separated ID string: splits on commas, trims, drops empty parts,
        /// removes duplicates keeping first-seen order and rejoins with ", ". Null or empty input
        /// gives an empty string. Example: ",12, 13,,12" gives "12, 13". Distinct compares the
        /// trimmed text, so "012" and "12" are both kept.
        /// </summary>
        public string getSanitizedIDList(string pString)
        {
            if (string.IsNullOrEmpty(pString))
            {
                return string.Empty;
            }

            var resultList = pString.Split(',')
                                     .Select(x => x.Trim())
                                     .Where(x => !string.IsNullOrEmpty(x))
                                     .Distinct()
                                     .ToList();

            return string.Join(", ", resultList);
        }
        
        /// <summary>
        /// SQL fragment built once per instance that excludes the POS, reservations and conferences
        /// commission expense types from SdTransactions rows, using their enum values joined by
        /// commas.
        /// </summary>
        string mExcludeEmployeeCommissionStr = " AND SdTransactions.ExpenseTypeID NOT IN (" + ((int)(Infrastructure.Common.Enums.ExpenseTypeConsts.POS_Commission)) 
                                                        + "," + ((int)(Infrastructure.Common.Enums.ExpenseTypeConsts.Reservations_Commission)) 
                                                        + "," + ((int)(Infrastructure.Common.Enums.ExpenseTypeConsts.Conferences_Commission)) + ")";
    }
}
