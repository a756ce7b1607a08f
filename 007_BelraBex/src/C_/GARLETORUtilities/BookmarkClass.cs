/*
 * Builds the transaction table of a debtor statement as one HTML string, as part of the partial
 * BookmarkClass. A single method walks the debtor model's invoice, payment, expense, allocation
 * and commission lists in a fixed order. It writes one-cell heading rows and five-column detail
 * rows, and keeps a running balance across invoices, unallocated payments and uninvoiced expenses.
 * Hiding and date-range rules come from mayNotShow overloads, cell markup from getTableData, and
 * foreign-currency formatting from getExchangeValue, which is chosen per row by the active venue
 * setting and the mShowLocalRates field. For statement types other than Invoice it also lists
 * invoices with their allocated payments or expenses, and paid commissions, without moving the
 * running balance.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace BelraBex
{

    public partial class BookmarkClass
    {
        #region private functions

        /// <summary>
        /// Builds the statement table for one debtor and returns it as HTML. pHTMLDocType and
        /// pTrans are not read in the body. pBalance and pUnAllocated are plain value parameters
        /// that the method resets and then adds into. When pDebtor is null, only the opening tags
        /// and header row are produced and returned; the closing tbody and table tags are written
        /// only in the non-null branch.
        /// </summary>
        private string getStatementTransactions(HTMLDocType pHTMLDocType, List<sTransDispInfo> pTrans, decimal pBalance, decimal pUnAllocated, SdhDebtorModel pDebtor, DateTime pStartDate, DateTime pEndDate, StatementType pStatementType)
        {
            // The same colour value is used for the header cell background and for the header text
            // span.
            string tmpBg = "##000000";
            // A fixed table layout makes the browser keep the header cells' percentage widths (20
            // + 14 + 34 + 16 + 16 = 100), so every later five-cell row lines up under them.
            string tStr = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed;  width:100%\">";
            tStr += "<tbody>";
            // col widths to add up to 100%
            tStr += "<tr style=\"border-bottom: 2px;\">";
            // The five columns are date, invoice number, description, amount and running balance.
            // Detail rows below emit five cells in this order, and section or invoice heading rows
            // emit one cell.
            tStr += "<th style=\"background-color:" + tmpBg + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:20%\"><span style=\"color:" + tmpBg + "\">Date</span></th>";
            tStr += "<th style=\"background-color:" + tmpBg + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\"><span style=\"color:" + tmpBg + "\">Invoice #</span></th>";
            tStr += "<th style=\"background-color:" + tmpBg + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:34%\"><span style=\"color:" + tmpBg + "\">Description</span></th>";
            tStr += "<th style=\"background-color:" + tmpBg + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\"><span style=\"color:" + tmpBg + "\">Amount</span></th>";
            tStr += "<th style=\"background-color:" + tmpBg + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\"><span style=\"color:" + tmpBg + "\">Balance</span></th>";
            tStr += "</tr>";

            // Both totals start from zero whatever the caller passed. pBalance collects invoice
            // balances plus the unallocated part of payments and expenses. pUnAllocated collects
            // only that unallocated part.
            pBalance = 0;
            pUnAllocated = 0;

            // Scratch sum of the allocations against the current payment or expense. It is reset
            // to zero before each one is examined.
            decimal pAllocated = 0;
            if (pDebtor != null)
            {
                bool tFound = false;
                // Receives each invoice ID listed under the allocated-payments section, at most
                // once per ID.
                List<int> InvoicesListed = new List<int>();

                // Running balance printed in the last column. It carries on from invoices to
                // unallocated payments to uninvoiced expenses in that order, so reordering these
                // sections changes every balance printed after the change.
                decimal tTotal = 0;

                // Show standard invoices
                if (pDebtor.DebtorInvoices != null)
                {
                    // Invoices are visited in list order, and the running balance follows that
                    // order.
                    for (int i = 0; i < pDebtor.DebtorInvoices.Count; i++)
                    {
                        DebtorInvoice tTr = pDebtor.DebtorInvoices[i];
                        // An invoice passes this first test in three cases: the debtor has no
                        // account (AccountID zero or less), the debtor is tied to a reservation,
                        // or the balance-based mayNotShow overload does not hide it for this
                        // statement type. So debtors without accounts and reservation debtors see
                        // invoices whatever their balance.
                        if (pDebtor.AccountID <= 0 || pDebtor.ReservationID > 0 || !mayNotShow(tTr.mBalance, pStatementType))
                        {
                            // Second filter: the date-range overload of mayNotShow must not hide
                            // the invoice date, and invoices with an ID of zero or less are
                            // skipped.
                            if (!mayNotShow(tTr.mDate, pStartDate, pEndDate, pStatementType) && tTr.mInvoiceID > 0)
                            {
                                // Sum of every allocation against this invoice. The allocations'
                                // own dates are not tested.
                                decimal iAmount = 0;
                                if (pDebtor.PaymentAllocations != null)
                                {
                                    // Allocations are matched to the invoice by mInvoiceID only,
                                    // so allocations from any payment or expense count.
                                    foreach (DebtorTrans tDT in pDebtor.PaymentAllocations)
                                    {
                                        if (tDT.mInvoiceID == tTr.mInvoiceID)
                                        {
                                            iAmount += tDT.mAmount;
                                        }
                                    }
                                }

                                decimal tAmount = tTr.mTotal;
                                // For account debtors without a reservation, the invoice row shows
                                // the total minus allocations, and the allocation rows below add
                                // each allocation back. The running balance therefore moves by
                                // exactly the invoice total. Example: a total of 100 with
                                // allocations of 40 and 20 prints 40 on the invoice row, then
                                // running balances of 80 and 100. For other debtors the row prints
                                // 100, and the allocations take the balance to 160.
                                if (pDebtor.AccountID > 0 && pDebtor.ReservationID <= 0)
                                {
                                    tAmount -= iAmount;
                                }
                                // The running balance is updated before the row is written, so the
                                // balance cell already includes this invoice.
                                tTotal += tAmount;

                                // A one-cell heading row naming the invoice comes before its
                                // detail row.
                                tStr += "<tr>";
                                tStr += getTableData("Invoice " + tTr.mInvoiceID.ToString(), true, "left", 1);
                                tStr += "</tr>";
                                tStr += "<tr>";
                                // A date equal to SqlDateTime.MinValue is treated as no date and
                                // printed as an empty cell. Other dates print as day, full month
                                // name and two-digit year.
                                tStr += getTableData(tTr.mDate != SqlDateTime.MinValue.Value ? tTr.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                tStr += getTableData(tTr.mInvoiceID.ToString(), true, "center", 1);
                                // When a voucher is present, it is appended in parentheses after
                                // the description.
                                tStr += getTableData(tTr.mDescription + (string.IsNullOrEmpty(tTr.mVoucher) ? "" : " (" + tTr.mVoucher + ")"), true, "left", 1);
                                // Foreign-currency formatting is used only when the venue enables
                                // foreign currency and local rates are not requested; otherwise
                                // amounts print with two decimals. Invoice rows pass true as the
                                // second argument of getExchangeValue, and all other rows pass
                                // false.
                                if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                {
                                    tStr += getTableData(getExchangeValue(tAmount, true), true, "right", 1);
                                    tStr += getTableData(getExchangeValue(tTotal, true), true, "right", 1);
                                }
                                else
                                {
                                    tStr += getTableData(tAmount.ToString("0.00"), true, "right", 1);
                                    tStr += getTableData(tTotal.ToString("0.00"), true, "right", 1);
                                }
                                tStr += "</tr>";

                                // Show the payment allocations
                                if (pDebtor.PaymentAllocations != null)
                                {
                                    // Lists each allocation to this invoice beneath it. This loop
                                    // goes over the same matches that built iAmount above.
                                    foreach (DebtorTrans tDT in pDebtor.PaymentAllocations)
                                    {
                                        if (tDT.mInvoiceID == tTr.mInvoiceID)
                                        {
                                            // Allocation amounts are added to the running balance
                                            // as they are, with no sign change.
                                            tTotal = tTotal + tDT.mAmount;
                                            tStr += "<tr>";
                                            tStr += getTableData(tDT.mDate != SqlDateTime.MinValue.Value ? tDT.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                            tStr += getTableData("", true, "center", 1);
                                            tStr += getTableData(tDT.mDescription, true, "left", 1);

                                            if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                            {
                                                tStr += getTableData(getExchangeValue(tDT.mAmount, false), true, "right", 1);
                                                tStr += getTableData(getExchangeValue(tTotal, false), true, "right", 1);
                                            }
                                            else
                                            {
                                                tStr += getTableData(tDT.mAmount.ToString("0.00"), true, "right", 1);
                                                tStr += getTableData(tTotal.ToString("0.00"), true, "right", 1);
                                            }
                                            tStr += "</tr>";
                                        }
                                    }
                                }

                                // The balance total takes the invoice's own mBalance field, not
                                // the amount printed on the row.
                                pBalance += tTr.mBalance;
                            }
                        }
                    }
                }


                // tFound makes each section heading appear once, just before that section's first
                // row. It is reset at the start of every section.
                tFound = false;
                // This whole block is skipped when the debtor has neither a payment list nor an
                // expense list.
                if (pDebtor.DebtorPayments != null || pDebtor.DebtorExpenses != null)
                {
                    // Show payments for debtor
                    if (pDebtor.DebtorPayments != null)
                    {
                        // A five-cell empty spacer row separates payments from the invoice rows,
                        // but only when an invoice list exists.
                        if (pDebtor.DebtorInvoices != null)
                        {
                            tStr += "<tr>";
                            tStr += "<td></td>";
                            tStr += "<td></td>";
                            tStr += "<td></td>";
                            tStr += "<td></td>";
                            tStr += "<td></td>";
                            tStr += "</tr>";
                        }
                        for (int i = 0; i < pDebtor.DebtorPayments.Count; i++)
                        {
                            DebtorTrans tTr = pDebtor.DebtorPayments[i];

                            // Payments flagged mCreditNotePaid are left out of this section
                            // entirely, even when unallocated.
                            if (!tTr.mCreditNotePaid)
                            {
                                pAllocated = 0;

                                if (pDebtor.PaymentAllocations != null)
                                {
                                    // Allocations are matched to the payment by mTransactionID
                                    // only, so allocations spread over several invoices all count
                                    // toward this one payment.
                                    for (int j = 0; j < pDebtor.PaymentAllocations.Count; j++)
                                    {
                                        if (pDebtor.PaymentAllocations[j].mTransactionID == tTr.mTransactionID)
                                        {
                                            pAllocated += pDebtor.PaymentAllocations[j].mAmount;
                                        }
                                    }
                                }

                                // Fully allocated payments are not listed; only the unallocated
                                // remainder appears. Example: a payment of 500 with allocations of
                                // 200 and 100 prints 200, and adds 200 to the running balance, to
                                // pBalance and to pUnAllocated.
                                if (pAllocated != tTr.mAmount)
                                {
                                    // The date-range test here uses the payment's own date.
                                    if (!mayNotShow(tTr.mDate, pStartDate, pEndDate, pStatementType))
                                    {
                                        if (!tFound)
                                        {
                                            tFound = true;
                                            tStr += "<tr>";
                                            tStr += getTableData("Unallocated Payments", true, "left", 1);
                                            tStr += "</tr>";
                                        }
                                        // Only the remainder, not the full payment amount, moves
                                        // the running balance, and the amount cell shows that same
                                        // remainder.
                                        tTotal += tTr.mAmount - pAllocated;
                                        tStr += "<tr>";
                                        tStr += getTableData(tTr.mDate != SqlDateTime.MinValue.Value ? tTr.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                        tStr += getTableData("", true, "center", 1);
                                        tStr += getTableData(tTr.mDescription, true, "left", 1);
                                        if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                        {
                                            tStr += getTableData(getExchangeValue(tTr.mAmount - pAllocated, false), true, "right", 1);
                                            tStr += getTableData(getExchangeValue(tTotal, false), true, "right", 1);
                                        }
                                        else
                                        {
                                            tStr += getTableData((tTr.mAmount - pAllocated).ToString("0.00"), true, "right", 1);
                                            tStr += getTableData(tTotal.ToString("0.00"), true, "right", 1);
                                        }
                                        tStr += "</tr>";

                                        pBalance += tTr.mAmount - pAllocated;
                                        pUnAllocated += tTr.mAmount - pAllocated;
                                    }
                                }
                            }
                        }
                    }

                    // The expense section gets its own heading, independent of whether the payment
                    // section printed one.
                    tFound = false;
                    // Show expenses for debtor
                    if (pDebtor.DebtorExpenses != null)
                    {
                        // Unlike the payment spacer, this spacer row is written whenever an
                        // expense list exists, even if there are no invoices or payments.
                        tStr += "<tr>";
                        tStr += "<td></td>";
                        tStr += "<td></td>";
                        tStr += "<td></td>";
                        tStr += "<td></td>";
                        tStr += "<td></td>";
                        tStr += "</tr>";
                        for (int i = 0; i < pDebtor.DebtorExpenses.Count; i++)
                        {
                            DebtorTrans tTr = pDebtor.DebtorExpenses[i];
                            // Uses the same remainder logic as for payments, but expenses have no
                            // mCreditNotePaid check.
                            pAllocated = 0;
                            if (pDebtor.PaymentAllocations != null)
                            {
                                for (int j = 0; j < pDebtor.PaymentAllocations.Count; j++)
                                {
                                    if (pDebtor.PaymentAllocations[j].mTransactionID == tTr.mTransactionID)
                                    {
                                        pAllocated += pDebtor.PaymentAllocations[j].mAmount;
                                    }
                                }
                            }

                            // An expense whose allocations equal its amount is omitted. Any
                            // remainder is listed and counted in the running balance, pBalance and
                            // pUnAllocated.
                            if (pAllocated != tTr.mAmount)
                            {
                                if (!mayNotShow(tTr.mDate, pStartDate, pEndDate, pStatementType))
                                {
                                    if (!tFound)
                                    {
                                        tFound = true;
                                        tStr += "<tr>";
                                        tStr += getTableData("Uninvoiced Expenses", true, "left", 1);
                                        tStr += "</tr>";
                                    }
                                    // The running balance continues from wherever the invoice and
                                    // payment sections left it.
                                    tTotal += tTr.mAmount - pAllocated;
                                    tStr += "<tr>";
                                    tStr += getTableData(tTr.mDate != SqlDateTime.MinValue.Value ? tTr.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                    tStr += getTableData("", true, "center", 1);
                                    tStr += getTableData(tTr.mDescription, true, "left", 1);
                                    if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                    {
                                        tStr += getTableData(getExchangeValue(tTr.mAmount - pAllocated, false), true, "right", 1);
                                        tStr += getTableData(getExchangeValue(tTotal, false), true, "right", 1);
                                    }
                                    else
                                    {
                                        tStr += getTableData((tTr.mAmount - pAllocated).ToString("0.00"), true, "right", 1);
                                        tStr += getTableData(tTotal.ToString("0.00"), true, "right", 1);
                                    }
                                    tStr += "</tr>";
                                    pBalance += tTr.mAmount - pAllocated;
                                    pUnAllocated += tTr.mAmount - pAllocated;
                                }
                            }
                        }
                    }
                }


                // For every statement type except Invoice, a further view lists each invoice with
                // the payments and expenses allocated to it. None of these rows change tTotal,
                // pBalance or pUnAllocated, and their balance column is left empty.
                if (pStatementType != StatementType.Invoice)
                {
                    // Show any invoices that was displayed above, which had payments allocated to it. We allocate the payments seperately above
                    tFound = false;
                    if (pDebtor.DebtorInvoices != null)
                    {
                        // tShown makes the invoice's own row appear once, just before its first
                        // matching payment or expense. It is shared by the payment and expense
                        // loops, so an invoice with both still appears only once.
                        bool tShown;
                        for (int i = 0; i < pDebtor.DebtorInvoices.Count; i++)
                        {
                            DebtorInvoice tTr = pDebtor.DebtorInvoices[i];
                            tShown = false;
                            if (pDebtor.DebtorPayments != null)
                            {
                                for (int j = 0; j < pDebtor.DebtorPayments.Count; j++)
                                {
                                    DebtorTrans tDtr = pDebtor.DebtorPayments[j];
                                    // Here allocations must match both the transaction ID and this
                                    // invoice's ID, so only the part of this payment applied to
                                    // this invoice counts.
                                    pAllocated = 0;

                                    if (pDebtor.PaymentAllocations != null)
                                    {
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                        {
                                            if (pDebtor.PaymentAllocations[k].mTransactionID == tDtr.mTransactionID && tTr.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
                                            {
                                                pAllocated += pDebtor.PaymentAllocations[k].mAmount;
                                            }
                                        }
                                    }

                                    // Payments with nothing allocated to this invoice are skipped.
                                    // The date test below is on the payment date, and the
                                    // invoice's own date and ID are not tested in this section.
                                    if (pAllocated != 0)
                                    {
                                        if (!mayNotShow(tDtr.mDate, pStartDate, pEndDate, pStatementType))
                                        {
                                            // tFound is shared by the payment and expense loops
                                            // across all invoices, so one heading covers the whole
                                            // section.
                                            if (!tFound)
                                            {
                                                tFound = true;
                                                tStr += "<tr>";
                                                tStr += getTableData("Invoices with allocated Payments or Expenses", true, "left", 1);
                                                tStr += "</tr>";
                                            }
                                            // Adds the invoice ID only if it is not already
                                            // present, so the list holds no duplicates.
                                            if (!InvoicesListed.Contains(tTr.mInvoiceID))
                                            {
                                                InvoicesListed.Add(tTr.mInvoiceID);
                                            }

                                            if (!tShown)
                                            {
                                                tShown = true;
                                                tStr += "<tr>";
                                                tStr += getTableData(tTr.mDate != SqlDateTime.MinValue.Value ? tTr.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                                tStr += getTableData(tTr.mInvoiceID.ToString(), true, "center", 1);
                                                tStr += getTableData(tTr.mDescription + (string.IsNullOrEmpty(tTr.mVoucher) ? "" : " (" + tTr.mVoucher + ")"), true, "left", 1);
                                                if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                                {
                                                    // The invoice row shows the full invoice total, not
                                                    // the total minus allocations that the first section
                                                    // can show.
                                                    tStr += getTableData(getExchangeValue(tTr.mTotal, false), true, "right", 1);
                                                }
                                                else
                                                {
                                                    tStr += getTableData(tTr.mTotal.ToString("0.00"), true, "right", 1);
                                                }
                                                // The balance cell is left blank because this
                                                // section does not carry a running balance.
                                                tStr += getTableData("", true, "right", 1);
                                                tStr += "</tr>";
                                            }

                                            // The payment row shows the full payment amount,
                                            // followed by one row for each allocation from it to
                                            // this invoice.
                                            tStr += "<tr>";
                                            tStr += getTableData(tDtr.mDate != SqlDateTime.MinValue.Value ? tDtr.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                            tStr += getTableData("", true, "center", 1);
                                            tStr += getTableData(tDtr.mDescription, true, "left", 1);
                                            if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                            {
                                                tStr += getTableData(getExchangeValue(tDtr.mAmount, false), true, "right", 1);
                                            }
                                            else
                                            {
                                                tStr += getTableData(tDtr.mAmount.ToString("0.00"), true, "right", 1);
                                            }
                                            tStr += getTableData("", true, "right", 1);
                                            tStr += "</tr>";

                                            // Show allocation
                                            if (pDebtor.PaymentAllocations != null)
                                            {
                                                // This repeats the match used to build pAllocated,
                                                // printing each allocation as its own row instead of
                                                // the sum.
                                                foreach (DebtorTrans tDT in pDebtor.PaymentAllocations)
                                                {
                                                    if (tDT.mTransactionID == tDtr.mTransactionID && tTr.mInvoiceID == tDT.mInvoiceID)
                                                    {
                                                        tStr += "<tr>";
                                                        tStr += getTableData("", true, "left", 1);
                                                        tStr += getTableData("", true, "center", 1);
                                                        tStr += getTableData("Allocated to Invoice " + tDT.mInvoiceID.ToString(), true, "left", 1);
                                                        if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                                        {
                                                            // Allocation amounts are negated for display here,
                                                            // the opposite sign to how the first section added
                                                            // them to the running balance. Example: an
                                                            // allocation of 40 prints as -40.00.
                                                            tStr += getTableData(getExchangeValue(tDT.mAmount * -1, false), true, "right", 1);
                                                        }
                                                        else
                                                        {
                                                            tStr += getTableData((tDT.mAmount * -1).ToString("0.00"), true, "right", 1);
                                                        }
                                                        tStr += getTableData("", true, "right", 1);
                                                        tStr += "</tr>";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Expenses repeat the payment logic with the same per-invoice
                            // allocation match. Because tShown is not reset between the two loops,
                            // the invoice row is not repeated.
                            if (pDebtor.DebtorExpenses != null)
                            {
                                for (int j = 0; j < pDebtor.DebtorExpenses.Count; j++)
                                {
                                    DebtorTrans tDtr = pDebtor.DebtorExpenses[j];
                                    pAllocated = 0;

                                    if (pDebtor.PaymentAllocations != null)
                                    {
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                        {
                                            if (pDebtor.PaymentAllocations[k].mTransactionID == tDtr.mTransactionID && tTr.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
                                            {
                                                pAllocated += pDebtor.PaymentAllocations[k].mAmount;
                                            }
                                        }
                                    }

                                    // Expenses with nothing allocated to this invoice are skipped.
                                    // As with payments, only the expense date is tested against
                                    // the range.
                                    if (pAllocated != 0)
                                    {
                                        if (!mayNotShow(tDtr.mDate, pStartDate, pEndDate, pStatementType))
                                        {
                                            if (!tFound)
                                            {
                                                tFound = true;
                                                tStr += "<tr>";
                                                tStr += getTableData("Invoices with allocated Payments or Expenses", true, "left", 1);
                                                tStr += "</tr>";
                                            }
                                            if (!InvoicesListed.Contains(tTr.mInvoiceID))
                                            {
                                                InvoicesListed.Add(tTr.mInvoiceID);
                                            }

                                            // This row is written only if no payment for the same
                                            // invoice already wrote it.
                                            if (!tShown)
                                            {
                                                tShown = true;
                                                tStr += "<tr>";
                                                tStr += getTableData(tTr.mDate != SqlDateTime.MinValue.Value ? tTr.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                                tStr += getTableData(tTr.mInvoiceID.ToString(), true, "center", 1);
                                                tStr += getTableData(tTr.mDescription + (string.IsNullOrEmpty(tTr.mVoucher) ? "" : " (" + tTr.mVoucher + ")"), true, "left", 1);
                                                if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                                {
                                                    tStr += getTableData(getExchangeValue(tTr.mTotal, false), true, "right", 1);
                                                }
                                                else
                                                {
                                                    tStr += getTableData(tTr.mTotal.ToString("0.00"), true, "right", 1);
                                                }
                                                tStr += getTableData("", true, "right", 1);
                                                tStr += "</tr>";
                                            }

                                            // The expense row shows the full expense amount,
                                            // followed by its allocation rows for this invoice.
                                            tStr += "<tr>";
                                            tStr += getTableData(tDtr.mDate != SqlDateTime.MinValue.Value ? tDtr.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                            tStr += getTableData("", true, "center", 1);
                                            tStr += getTableData(tDtr.mDescription, true, "left", 1);
                                            if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                            {
                                                tStr += getTableData(getExchangeValue(tDtr.mAmount, false), true, "right", 1);
                                            }
                                            else
                                            {
                                                tStr += getTableData(tDtr.mAmount.ToString("0.00"), true, "right", 1);
                                            }
                                            tStr += getTableData("", true, "right", 1);
                                            tStr += "</tr>";

                                            // Show allocation
                                            if (pDebtor.PaymentAllocations != null)
                                            {
                                                // Each matching allocation row shows its amount
                                                // negated, the same way as in the payment loop
                                                // above.
                                                foreach (DebtorTrans tDT in pDebtor.PaymentAllocations)
                                                {
                                                    if (tDT.mTransactionID == tDtr.mTransactionID && tTr.mInvoiceID == tDT.mInvoiceID)
                                                    {
                                                        tStr += "<tr>";
                                                        tStr += getTableData("", true, "left", 1);
                                                        tStr += getTableData("", true, "center", 1);
                                                        tStr += getTableData("Allocated to Invoice " + tDT.mInvoiceID.ToString(), true, "left", 1);
                                                        if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                                        {
                                                            tStr += getTableData(getExchangeValue(tDT.mAmount * -1, false), true, "right", 1);
                                                        }
                                                        else
                                                        {
                                                            tStr += getTableData((tDT.mAmount * -1).ToString("0.00"), true, "right", 1);
                                                        }
                                                        tStr += getTableData("", true, "right", 1);
                                                        tStr += "</tr>";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Commissions are listed only for statement types other than Invoice, and they
                    // never touch the running balance or the totals.
                    tFound = false;
                    if (pDebtor.DebtorCommisionsPaid != null)
                    {
                        for (int i = 0; i < pDebtor.DebtorCommisionsPaid.Count; i++)
                        {
                            DebtorCommTrans tTr = pDebtor.DebtorCommisionsPaid[i];
                            // Only commissions marked paid are listed, and the date-range test
                            // uses mDatePaid.
                            if (tTr.mIsPaid && !mayNotShow(tTr.mDatePaid, pStartDate, pEndDate, pStatementType))
                            {
                                if (!tFound)
                                {
                                    tFound = true;
                                    tStr += "<tr>";
                                    tStr += getTableData("Commission Transactions Paid", true, "left", 1);
                                    tStr += "</tr>";
                                }

                                tStr += "<tr>";
                                // The date column shows mDate, not the mDatePaid value used in the
                                // filter above.
                                tStr += getTableData(tTr.mDate != SqlDateTime.MinValue.Value ? tTr.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                tStr += getTableData("", true, "center", 1);
                                tStr += getTableData(tTr.mDescription, true, "left", 1);
                                if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                {
                                    // Commission amounts go through getExchangeValue with false,
                                    // the same as payments and expenses.
                                    tStr += getTableData(getExchangeValue(tTr.mAmount, false), true, "right", 1);
                                }
                                else
                                {
                                    tStr += getTableData(tTr.mAmount.ToString("0.00"), true, "left", 1);
                                }
                                tStr += getTableData("", true, "left", 1);
                                tStr += "</tr>";
                            }
                        }
                    }
                }
                // These closing tags are written only inside the non-null debtor branch.
                tStr += "</tbody>";
                tStr += "</table>";
            }


            // The caller receives the whole table as a single string.
            return tStr;
        }

        #endregion private functions

    }
}
