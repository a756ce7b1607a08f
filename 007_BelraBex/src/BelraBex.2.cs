/*
 * Builds a day-end trial balance for one reconciliation. It first narrows the export's
 * transactions to that reconciliation, then walks their distinct GL codes section by section:
 * sales, levies, expenses, credit notes outside GL mode, deposits and other payments. For each
 * code and tax rate it asks a selector (getProductTransactions, getLevyTransactions,
 * getExpenseTransactions or getPaymentTransactions) for the matching transactions and lets
 * getBalances reduce them to inclusive, VAT, credit and debit amounts, which become one formatted
 * row. Detail amounts roll up into section totals, then into grand totals, and three
 * caller-supplied ledger movements are added before a final grand total. Rows are appended
 * strictly in display order, so moving a block moves it in the printed report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Returns the labels, the ordered rows and the same reportdata object, whose Transactions
        /// list has been filtered in place. The three movement arguments are never read from
        /// reportdata; they feed only the Ledger Movement block at the end. pBalancing comes back
        /// true when there were no transactions on entry; otherwise it says whether total credits
        /// equal the negated total debits. Exceptions from the helper calls reach the caller.
        /// </summary>
        public static Infrastructure.Common.Structs.TrailBalanceModel TrailBalanceReport(Infrastructure.Common.Structs.AccountingExportStruct reportdata, int pReconID, Infrastructure.Common.Enums.ReportAccountingType AccountingType, decimal depMovement, decimal inhMovement, decimal debMovement, out bool pBalancing)
        {
            // The out parameter is assigned before anything can throw, and it stays false unless
            // one of the two assignments near the end is reached.
            pBalancing = false;
            List<Infrastructure.Common.Structs.TrailBalanceRow> rows = new List<Infrastructure.Common.Structs.TrailBalanceRow>();
            Infrastructure.Common.Structs.TrailBalanceRow row;
            Infrastructure.Common.Structs.TrailBalanceLabel labels = new Infrastructure.Common.Structs.TrailBalanceLabel();
            // In a .NET custom format the "/" is the current culture's date separator, so under a
            // culture that uses "-" or "." the label shows that character instead of a slash.
            labels.Date = reportdata.Balances.CloseDate.ToString("dd/MM/yyyy");
            // Only -2 is shown as 0. Every other value, including -1, is printed as it is: 15
            // gives "15" and -2 gives "0".
            labels.CloseNumber = (pReconID == -2 ? 0 : pReconID).ToString();
            try
            {
                // The whole report body depends on this check made before filtering. When the list
                // is null or empty, no row is added, so the method returns the "No data to
                // display" model with pBalancing true.
                if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                {
                    #region Initialize Variables
                    // Grand totals gather the section debit and credit totals of sales with
                    // levies, expenses with credit notes, deposits and other payments. Ledger
                    // movements are kept apart in totalDR/totalCR and are added only in the Grand
                    // Total row.
                    decimal grandTotalDR = 0;
                    decimal grandTotalCR = 0;

                    // Per-section running sums of the debit and credit columns. After each section
                    // they are folded into the grand totals and set back to zero.
                    decimal totalDR = 0;
                    decimal totalCR = 0;

                    // Distinct tax percentages in first-seen order. Every GL code is queried once
                    // per rate, so this order is also the order of a code's detail rows within a
                    // section.
                    List<double> taxRates = new List<double>();
                    // Gathers the distinct positive invoice IDs, and only when the accounting type
                    // is Gl.
                    List<int> invoices = new List<int>();

                    // Read once from the cache. It is used only to choose the debtor code on
                    // deposit rows, and null is allowed there.
                    Infrastructure.Common.Models.SdlVenueInfoModel venue = BelraBex.GarletorCache.ActiveVenue;
                    #endregion

                    #region Check Tax Exclusive Tax Rates
                    List<Infrastructure.Common.Structs.TrailBalanceRow> distinctTaxes = new List<Infrastructure.Common.Structs.TrailBalanceRow>();

                    #region Transactions
                    // This mutates the caller's list, and the same list is returned as ReportData.
                    // A transaction stays if either its ReconID or its ReverseReconID equals
                    // pReconID. With pReconID 7, a transaction with ReconID 5 and ReverseReconID 7
                    // is kept, while one with ReconID 5 and ReverseReconID 0 is removed. The list
                    // can be empty afterwards, and the method still goes on to emit headers and
                    // zero totals.
                    reportdata.Transactions.RemoveAll(T => T.ReconID != pReconID && T.ReverseReconID != pReconID);
                    // This can be false even though the entry check passed, because filtering may
                    // have removed everything.
                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            #region Tax Check
                            // Contains on a List<double> uses exact equality, so 15 and 15.0000001
                            // count as two separate rates and each gets its own query per code.
                            if (!taxRates.Contains(reportdata.Transactions[i].TaxPercentage))
                            {
                                taxRates.Add(reportdata.Transactions[i].TaxPercentage);
                            }
                            #endregion

                            #region Get Invoices
                            // Invoice IDs are gathered only for the Gl accounting type; zero and
                            // negative IDs are ignored.
                            if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.Gl)
                            {
                                if (reportdata.Transactions[i].InvoiceID > 0)
                                {
                                    if (!invoices.Contains(reportdata.Transactions[i].InvoiceID))
                                    {
                                        invoices.Add(reportdata.Transactions[i].InvoiceID);
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    #endregion

                    #region Singles
                    // taxRates can only be empty here when filtering removed every transaction; a
                    // single 0 rate keeps it from being empty.
                    if (taxRates.Count <= 0)
                    {
                        taxRates.Add(0);
                    }
                    #endregion

                    #endregion

                    #region Sales
                    // Despite its name, this list serves as a reusable buffer. The credit-note,
                    // deposit and other-payment sections are built in it first and copied into
                    // rows only when they hold detail rows beyond their header (and total), and
                    // then it is cleared for the next section.
                    List<Infrastructure.Common.Structs.TrailBalanceRow> creditNotes = new List<Infrastructure.Common.Structs.TrailBalanceRow>();
                    // Per-section list of GL codes already handled, so a code shared by many
                    // transactions is queried only once per section. It is replaced with a new
                    // list at the start of every section.
                    List<string> rowCheck;
                    // Bold blank spacer at the very top. Unlike the later spacers, it carries an
                    // empty tag.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    Infrastructure.Common.Structs.TagStruct tag = new Infrastructure.Common.Structs.TagStruct();
                    row.GLCode = string.Empty;
                    row.Tag = tag;
                    row.FontBold = true;
                    rows.Add(row);

                    // Inclusive and VAT amounts summed across sales, levies, expenses and credit
                    // notes. They feed the Total Revenue and Totals rows, and the inclusive sum
                    // also feeds Grand Total.
                    decimal revenueTotal = 0;
                    decimal revenueTotalVAT = 0;

                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    // The Sales header is always added, even when no sales rows follow it.
                    row.Debtor = "Sales";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Sales";
                    row.Tag = tag;
                    row.FontBold = true;
                    rows.Add(row);
                    rowCheck = new List<string>();

                    #region Tax
                    // The sales and levies sections share these sums and nothing resets them in
                    // between, so the Total Sales row includes levies. taxTotalExcl is used only
                    // by the payment sections.
                    decimal taxTotalAmount = 0;
                    decimal taxTotalVAT = 0;
                    decimal taxTotalExcl = 0;

                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        // The loop visits every remaining transaction. Which transactions count
                        // for a code and rate is decided by getProductTransactions, not by this
                        // loop.
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            // The first transaction carrying a code decides the GLDescription
                            // shown for every row of that code in this section.
                            if (!rowCheck.Contains(reportdata.Transactions[i].GLCode))
                            {
                                rowCheck.Add(reportdata.Transactions[i].GLCode);
                                for (int t = 0; t < taxRates.Count; t++)
                                {
                                    decimal inclAmount, vatAmount;
                                    #region Querys

                                    #region Get Transaction
                                    // The selector returns the transactions that match this code
                                    // and rate within the reconciliation, and getBalances reduces
                                    // them to the four amounts used below.
                                    getBalances(getProductTransactions(reportdata.Transactions[i].GLCode, taxRates[t], reportdata,pReconID), out inclAmount, out vatAmount, out decimal creditAmount, out decimal debitAmount);
                                    #endregion

                                    #endregion

                                    #region Totals
                                    // Combinations whose amounts are all zero produce no row. A
                                    // code and rate with a debit or credit but zero inclusive
                                    // amount still gets a row.
                                    if (inclAmount != 0 || creditAmount != 0 || debitAmount != 0)
                                    {
                                        taxTotalAmount += inclAmount;
                                        taxTotalVAT += vatAmount;
                                        row = new Infrastructure.Common.Structs.TrailBalanceRow();
                                        row.Debtor = reportdata.Balances.Debtor;
                                        // The tag records this row's GL code and tax rate and
                                        // marks it as not an expense.
                                        tag = new Infrastructure.Common.Structs.TagStruct { TaxPercentage = taxRates[t], ExcludeOthers = true,IsExpense = false,GLCode = reportdata.Transactions[i].GLCode};
                                        row.Tag = tag;
                                        row.FontBold = false;

                                        row.GLCode = reportdata.Transactions[i].GLCode;
                                        row.GLDescription = reportdata.Transactions[i].GLDescription;
                                        row.Folio = string.Empty;
                                        row.EffectiveDate = string.Empty;
                                        row.BankDate = string.Empty;
                                        row.CaptureDate = string.Empty;

                                        // The exclusive amount is derived as inclusive minus VAT,
                                        // not queried separately: inclusive 115 and VAT 15 give
                                        // 100.
                                        row.ExclTax = formatStringForDayEnd(inclAmount - vatAmount);
                                        row.Tax = formatStringForDayEnd(vatAmount);
                                        row.InclTax = formatStringForDayEnd(inclAmount);
                                        // The rate is held as a double and converted to decimal
                                        // only for formatting, so 15 shows as the formatted form
                                        // of 15m.
                                        row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(taxRates[t]));

                                        row.TrailBalanceDR = formatStringForDayEnd(debitAmount);
                                        row.TrailBalanceCR = formatStringForDayEnd(creditAmount);
                                        // The debit and credit sums include only rows that were
                                        // actually emitted.
                                        totalCR += creditAmount;
                                        totalDR += debitAmount;
                                        rows.Add(row);
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                    #endregion

                    if (distinctTaxes.Count > 2)
                    {
                        for (int i = 0; i < distinctTaxes.Count; i++)
                        {
                            rows.Add(distinctTaxes[i]);
                        }
                    }
                    distinctTaxes.Clear();
                    // The Levies header is always added, even when no levy rows follow it.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Levies";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Levies";
                    row.Tag = tag;
                    row.FontBold = true;
                    rows.Add(row);
                    // A fresh list, so every code already seen under Sales is queried again for
                    // levies.
                    rowCheck = new List<string>();

                    #region Levies
                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            if (!rowCheck.Contains(reportdata.Transactions[i].GLCode))
                            {
                                rowCheck.Add(reportdata.Transactions[i].GLCode);
                                for (int t = 0; t < taxRates.Count; t++)
                                {
                                    decimal inclAmount, vatAmount;
                                    #region Querys

                                    #region Get Transaction
                                    // Same pattern as sales, but getLevyTransactions chooses which
                                    // transactions count.
                                    getBalances(getLevyTransactions(reportdata.Transactions[i].GLCode, taxRates[t], reportdata, pReconID), out inclAmount, out vatAmount, out decimal creditAmount, out decimal debitAmount);
                                    #endregion

                                    #endregion

                                    #region Totals
                                    // Unlike sales and expenses, a levy row needs a non-zero
                                    // inclusive amount. A levy with only a debit or credit is left
                                    // out, and its debit and credit are not added to the totals
                                    // either.
                                    if (inclAmount != 0)
                                    {
                                        taxTotalAmount += inclAmount;
                                        taxTotalVAT += vatAmount;
                                        row = new Infrastructure.Common.Structs.TrailBalanceRow();
                                        row.Debtor = reportdata.Balances.Debtor;
                                        tag = new Infrastructure.Common.Structs.TagStruct { TaxPercentage = taxRates[t], GLCode = reportdata.Transactions[i].GLCode, ExcludeOthers = true,IsExpense = false };
                                        row.Tag = tag;
                                        row.FontBold = false;

                                        row.GLCode = reportdata.Transactions[i].GLCode;
                                        row.GLDescription = reportdata.Transactions[i].GLDescription;
                                        row.Folio = string.Empty;
                                        row.EffectiveDate = string.Empty;
                                        row.BankDate = string.Empty;
                                        row.CaptureDate = string.Empty;

                                        row.ExclTax = formatStringForDayEnd(inclAmount - vatAmount);
                                        row.Tax = formatStringForDayEnd(vatAmount);
                                        row.InclTax = formatStringForDayEnd(inclAmount);
                                        row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(taxRates[t]));
                                        row.TrailBalanceDR = formatStringForDayEnd(debitAmount);
                                        row.TrailBalanceCR = formatStringForDayEnd(creditAmount);
                                        totalCR += creditAmount;
                                        totalDR += debitAmount;
                                        rows.Add(row);
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                    #endregion
                    // Sales and levies together go into the revenue sums.
                    revenueTotal += taxTotalAmount;
                    revenueTotalVAT += taxTotalVAT;
                    if (distinctTaxes.Count > 1)
                    {
                        for (int i = 0; i < distinctTaxes.Count; i++)
                        {
                            rows.Add(distinctTaxes[i]);
                        }
                    }
                    distinctTaxes.Clear();

                    // The Total Sales row covers sales and levies, and it is left out only when
                    // the inclusive sum and both debit and credit sums are all zero.
                    if (taxTotalAmount != 0 || totalDR != 0 || totalCR != 0)
                    {
                        row = new Infrastructure.Common.Structs.TrailBalanceRow();
                        row.Debtor = "Total";
                        tag = new Infrastructure.Common.Structs.TagStruct();
                        tag.GLCode = "Total Sales";
                        row.Tag = tag;
                        row.FontBold = true;

                        row.GLCode = string.Empty;
                        row.GLDescription = string.Empty;
                        row.Folio = string.Empty;
                        row.EffectiveDate = string.Empty;
                        row.BankDate = string.Empty;
                        row.CaptureDate = string.Empty;

                        row.ExclTax = formatStringForDayEnd(taxTotalAmount - taxTotalVAT);
                        row.Tax = formatStringForDayEnd(taxTotalVAT);
                        row.InclTax = formatStringForDayEnd(taxTotalAmount);
                        row.TaxPercentage = string.Empty;

                        row.TrailBalanceDR = formatStringForDayEnd(totalDR);
                        row.TrailBalanceCR = formatStringForDayEnd(totalCR);
                        rows.Add(row);
                    }

                    // The sums are folded into the grand totals even when no total row was
                    // printed, in which case they are zero anyway.
                    grandTotalDR += totalDR;
                    grandTotalCR += totalCR;

                    // Both section sums are set to zero: the credit sum first, then the debit sum
                    // copies it.
                    totalCR = 0;
                    totalDR = totalCR;
                    #endregion
                    #region Expenses

                    // Bold blank spacer with no tag set.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.GLCode = string.Empty;
                    row.FontBold = true;
                    rows.Add(row);

                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    // The Expenses header is always added, even when no expense rows follow it.
                    row.Debtor = "Expenses";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Expenses";
                    row.Tag = tag;
                    row.FontBold = true;
                    rows.Add(row);
                    rowCheck = new List<string>();
                    #region Tax Exclusive
                    // Reset for the expenses section. Credit notes below add into these same sums,
                    // so Total Expenses includes them.
                    taxTotalAmount = 0;
                    taxTotalVAT = 0;

                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            if (!rowCheck.Contains(reportdata.Transactions[i].GLCode))
                            {
                                rowCheck.Add(reportdata.Transactions[i].GLCode);
                                for (int t = 0; t < taxRates.Count; t++)
                                {
                                    decimal inclAmount, vatAmount;
                                    #region Querys

                                    #region Get Transaction
                                    // getExpenseTransactions picks the transactions for this code
                                    // and rate.
                                    getBalances(getExpenseTransactions(reportdata.Transactions[i].GLCode, taxRates[t], reportdata, pReconID), out inclAmount, out vatAmount, out decimal creditAmount, out decimal debitAmount);
                                    #endregion

                                    #endregion

                                    #region Totals
                                    if (inclAmount != 0 || creditAmount != 0 || debitAmount != 0)
                                    {
                                        taxTotalAmount += inclAmount;
                                        taxTotalVAT += vatAmount;
                                        row = new Infrastructure.Common.Structs.TrailBalanceRow();
                                        row.Debtor = reportdata.Balances.Debtor;
                                        row.FontBold = false;
                                        // IsExpense is true only when the first transaction
                                        // carrying this code has an ExpenseTypeID above zero.
                                        tag = new Infrastructure.Common.Structs.TagStruct
                                        {
                                            GLCode =  reportdata.Transactions[i].GLCode,
                                            ExcludeOthers = true,
                                            IsExpense = reportdata.Transactions[i].ExpenseTypeID > 0,
                                            TaxPercentage = taxRates[t]
                                        };
                                        row.Tag = tag;

                                        row.GLCode = reportdata.Transactions[i].GLCode;
                                        row.GLDescription = reportdata.Transactions[i].GLDescription;
                                        row.Folio = string.Empty;
                                        row.EffectiveDate = string.Empty;
                                        row.BankDate = string.Empty;
                                        row.CaptureDate = string.Empty;

                                        row.ExclTax = formatStringForDayEnd(inclAmount - vatAmount);
                                        row.Tax = formatStringForDayEnd(vatAmount);
                                        row.InclTax = formatStringForDayEnd(inclAmount);
                                        row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(taxRates[t]));

                                        row.TrailBalanceDR = formatStringForDayEnd(debitAmount);
                                        row.TrailBalanceCR = formatStringForDayEnd(creditAmount);
                                        totalDR += debitAmount;
                                        totalCR += creditAmount;
                                        rows.Add(row);
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                    #region Credit Notes
                    // Credit notes are gathered only when the accounting type is not Gl.
                    if(AccountingType != Infrastructure.Common.Enums.ReportAccountingType.Gl)
                    {
                        //Credit Notes
                        row = new Infrastructure.Common.Structs.TrailBalanceRow();
                        // The header goes into the buffer, so it is shown only when at least one
                        // credit-note row follows it.
                        row.Debtor = "C/N";
                        tag = new Infrastructure.Common.Structs.TagStruct();
                        tag.GLCode = "Credit Notes";
                        row.Tag = tag;
                        row.FontBold = true;
                        creditNotes.Add(row);
                        // A fresh list, so a code already listed under expenses can appear again
                        // as a credit note.
                        rowCheck = new List<string>();

                        if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                        {
                            for (int i = 0; i < reportdata.Transactions.Count; i++)
                            {
                                // After filtering, every remaining transaction matched pReconID
                                // through ReconID or ReverseReconID. One matched only through
                                // ReverseReconID passes here only if IsReversal is true.
                                if (reportdata.Transactions[i].ReconID == pReconID || reportdata.Transactions[i].IsReversal == true)
                                {
                                    // Only transactions whose ExpenseTypeID is 24 bring a code
                                    // into this block. The duplicate check comes after both
                                    // filters, so a code whose first transaction fails them can
                                    // still be picked up by a later one.
                                    if (reportdata.Transactions[i].ExpenseTypeID == 24)
                                    {
                                        if (!rowCheck.Contains(reportdata.Transactions[i].GLCode))
                                        {
                                            rowCheck.Add(reportdata.Transactions[i].GLCode);
                                            for (int t = 0; t < taxRates.Count; t++)
                                            {
                                                decimal inclAmount, vatAmount;
                                                #region Querys

                                                #region Get Transaction
                                                // A different getBalances overload: it takes the
                                                // code, rate, data and reconciliation ID directly,
                                                // with two true flags, instead of a list from a
                                                // selector. Its outputs are used the same way as the
                                                // other sections'.
                                                getBalances(reportdata.Transactions[i].GLCode, taxRates[t], out inclAmount, out vatAmount, true, true, out decimal creditAmount, out decimal debitAmount, reportdata, pReconID);
                                                #endregion

                                                #endregion

                                                #region Totals
                                                if (inclAmount != 0 || creditAmount != 0 || debitAmount != 0)
                                                {
                                                    // The amounts go into the expense sums, so Total
                                                    // Expenses and the revenue sums include credit
                                                    // notes.
                                                    taxTotalAmount += inclAmount;
                                                    taxTotalVAT += vatAmount;
                                                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                                                    row.Debtor = reportdata.Balances.Debtor;
                                                    row.FontBold = false;
                                                    // This tag sets only the GL code and rate, leaving
                                                    // its other members at their defaults.
                                                    tag = new Infrastructure.Common.Structs.TagStruct { GLCode = reportdata.Transactions[i].GLCode, TaxPercentage = taxRates[t] };
                                                    row.Tag = tag;

                                                    row.GLCode = reportdata.Transactions[i].GLCode;
                                                    row.GLDescription = reportdata.Transactions[i].GLDescription;
                                                    row.Folio = string.Empty;
                                                    row.EffectiveDate = string.Empty;
                                                    row.BankDate = string.Empty;
                                                    row.CaptureDate = string.Empty;

                                                    row.ExclTax = formatStringForDayEnd(inclAmount - vatAmount);
                                                    row.Tax = formatStringForDayEnd(vatAmount);
                                                    row.InclTax = formatStringForDayEnd(inclAmount);
                                                    row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(taxRates[t]));

                                                    row.TrailBalanceDR = formatStringForDayEnd(debitAmount);
                                                    row.TrailBalanceCR = formatStringForDayEnd(creditAmount);
                                                    totalDR += debitAmount;
                                                    totalCR += creditAmount;
                                                    creditNotes.Add(row);
                                                }
                                                #endregion
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // A count above 1 means the header plus at least one credit-note row.
                        // Otherwise the lone header is dropped.
                        if (creditNotes.Count > 1)
                        {
                            for (int i = 0; i < creditNotes.Count; i++)
                            {
                                rows.Add(creditNotes[i]);
                            }
                        }
                        creditNotes.Clear();
                    }
                    #endregion
                    #endregion
                    if (distinctTaxes.Count > 2)
                    {
                        for (int i = 0; i < distinctTaxes.Count; i++)
                        {
                            rows.Add(distinctTaxes[i]);
                        }
                    }
                    distinctTaxes.Clear();

                    // The expense and credit-note inclusive amounts join the sales and levies
                    // amounts. Total Revenue therefore adds together the signed results of all
                    // four sections.
                    revenueTotal += taxTotalAmount;
                    revenueTotalVAT += taxTotalVAT;
                    // The Total Expenses row is left out only when the inclusive sum and both
                    // debit and credit sums are zero.
                    if (taxTotalAmount != 0 || totalDR != 0 || totalCR != 0)
                    {
                        row = new Infrastructure.Common.Structs.TrailBalanceRow();
                        row.Debtor = "Total";
                        tag = new Infrastructure.Common.Structs.TagStruct();
                        tag.GLCode = "Total Expenses";
                        row.Tag = tag;
                        row.FontBold = true;

                        row.GLCode = string.Empty;
                        row.GLDescription = string.Empty;
                        row.Folio = string.Empty;
                        row.EffectiveDate = string.Empty;
                        row.BankDate = string.Empty;
                        row.CaptureDate = string.Empty;

                        row.ExclTax = formatStringForDayEnd(taxTotalAmount - taxTotalVAT);
                        row.Tax = formatStringForDayEnd(taxTotalVAT);
                        row.InclTax = formatStringForDayEnd(taxTotalAmount);
                        row.TaxPercentage = string.Empty;

                        row.TrailBalanceDR = formatStringForDayEnd(totalDR);
                        row.TrailBalanceCR = formatStringForDayEnd(totalCR);
                        rows.Add(row);
                    }

                    // The expense and credit-note debit and credit sums are folded into the grand
                    // totals, then the section sums are set to zero.
                    grandTotalDR += totalDR;
                    grandTotalCR += totalCR;

                    totalCR = 0;
                    totalDR = totalCR;
                    #endregion

                    #region Revenues

                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.GLCode = string.Empty;
                    row.FontBold = true;
                    rows.Add(row);

                    // At this point the grand totals hold only sales with levies and expenses with
                    // credit notes, so this row's debit and credit exclude payments and ledger
                    // movements.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Total Revenue";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Total Revenue";
                    row.Tag = tag;
                    row.FontBold = true;
                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = formatStringForDayEnd(revenueTotal - revenueTotalVAT);
                    row.Tax = formatStringForDayEnd(revenueTotalVAT);
                    row.InclTax = formatStringForDayEnd(revenueTotal);
                    row.TaxPercentage = string.Empty;
                    row.TrailBalanceDR = formatStringForDayEnd(grandTotalDR);
                    row.TrailBalanceCR = formatStringForDayEnd(grandTotalCR);
                    rows.Add(row);

                    #endregion

                    // It starts from revenueTotal, gains the payment inclusive amounts later, and
                    // is shown only in the Grand Total row's inclusive column.
                    decimal totalRevenue =  0;
                    totalRevenue += revenueTotal;

                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.GLCode = string.Empty;
                    row.FontBold = true;
                    rows.Add(row);

                    // paymentTotal collects the credit totals of deposits and other payments. The
                    // Payments header is added in every case.
                    decimal paymentTotal = 0;
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.FontBold = true;
                    row.Debtor = "Payments";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Payments";
                    row.Tag = tag;
                    rows.Add(row);

                    // taxTotalPaid collects the debit totals of deposits and other payments.
                    // totalPaid sums their inclusive amounts after any sign flip.
                    decimal taxTotalPaid = 0;
                    decimal totalPaid = 0;

                    #region Deposits
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Deposits";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Deposits Received";
                    row.Tag = tag;
                    row.FontBold = true;
                    // The Deposits header goes into the buffer and is shown only with at least one
                    // deposit row.
                    creditNotes.Add(row);

                    taxTotalAmount = 0;
                    rowCheck = new List<string>();
                    // Resets the shared sums before deposits. taxTotalExcl is the one the payment
                    // sections actually accumulate.
                    taxTotalAmount = 0;
                    taxTotalVAT = 0;
                    taxTotalExcl = 0;

                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            if (!rowCheck.Contains(reportdata.Transactions[i].GLCode))
                            {
                                // The debtor column defaults to the export's debtor. It is
                                // replaced by the venue's PastelGLDepositCode when a venue is
                                // cached and that code is non-empty. It is recomputed for each
                                // code but always gives the same value.
                                string depositCode = reportdata.Balances.Debtor;
                                if (venue != null && !string.IsNullOrEmpty(venue.PastelGLDepositCode))
                                {
                                    depositCode = venue.PastelGLDepositCode;
                                }
                                rowCheck.Add(reportdata.Transactions[i].GLCode);
                                decimal inclAmount, vatAmount;
                                #region Querys

                                #region Get Transaction
                                // The flag is true here and false in Other Payments, which tells
                                // getPaymentTransactions which kind of payment to select. The (0,
                                // 0) pair is passed unchanged in both calls.
                                getBalances(getPaymentTransactions(reportdata.Transactions[i].GLCode, true, new KeyValuePair<int, double>(0, 0), reportdata, pReconID), out inclAmount, out vatAmount, out decimal creditAmount, out decimal debitAmount);
                                #endregion

                                #endregion

                                #region Totals
                                if (inclAmount != 0 || creditAmount != 0 || debitAmount != 0)
                                {
                                    // In Gl mode, an AdjustNegativeAmount flag on the code's first
                                    // transaction flips the sign of the inclusive amount: 200
                                    // becomes -200. This changes only taxTotalExcl, and through it
                                    // the Grand Total's inclusive figure. The debit and credit
                                    // columns are not affected.
                                    if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.Gl)
                                    {
                                        if (reportdata.Transactions[i].AdjustNegativeAmount == true)
                                        {
                                            inclAmount = inclAmount * -1;
                                        }
                                    }
                                    taxTotalExcl += inclAmount;
                                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                                    row.Debtor = depositCode;
                                    row.FontBold = false;
                                    tag = new Infrastructure.Common.Structs.TagStruct();
                                    tag.GLCode = reportdata.Transactions[i].GLCode;
                                    // Deposit rows are tagged both as deposit and as payment.
                                    // Other-payment rows set IsDeposit to false.
                                    tag.IsDeposit = true;
                                    tag.IsPayment = true;
                                    row.Tag = tag;

                                    row.GLCode = reportdata.Transactions[i].GLCode;
                                    row.GLDescription = reportdata.Transactions[i].GLDescription;
                                    row.Folio = string.Empty;
                                    row.EffectiveDate = string.Empty;
                                    row.BankDate = string.Empty;
                                    row.CaptureDate = string.Empty;

                                    // Payment rows leave the tax columns blank and show only debit
                                    // and credit.
                                    row.ExclTax = string.Empty;
                                    row.Tax = string.Empty;
                                    row.InclTax = string.Empty;
                                    row.TaxPercentage = string.Empty;

                                    row.TrailBalanceDR = formatStringForDayEnd(debitAmount);
                                    row.TrailBalanceCR = formatStringForDayEnd(creditAmount);
                                    totalDR += debitAmount;
                                    totalCR += creditAmount;
                                    creditNotes.Add(row);
                                }
                                #endregion
                            }
                        }
                    }
                    // Total Deposits is always put in the buffer, so the buffer holds at least the
                    // header and this total.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Total";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Total Deposits";
                    row.Tag = tag;
                    row.FontBold = true;
                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = string.Empty;
                    row.Tax = string.Empty;
                    row.InclTax = string.Empty;
                    row.TaxPercentage = string.Empty;

                    row.TrailBalanceDR = formatStringForDayEnd(totalDR);
                    row.TrailBalanceCR = formatStringForDayEnd(totalCR);
                    creditNotes.Add(row);
                    // The grand totals are updated even when the section is hidden, in which case
                    // no detail row was added and both sums are zero.
                    grandTotalDR += totalDR;
                    grandTotalCR += totalCR;

                    // The deposit debit sum counts toward paid debits and the deposit credit sum
                    // toward the payment credit total.
                    taxTotalPaid += totalDR;
                    paymentTotal += totalCR;

                    totalCR = 0;
                    totalDR = totalCR;


                    // This adds the sign-adjusted inclusive sum of deposits.
                    totalPaid += taxTotalExcl;

                    // A count above 2 means at least one detail row between the header and the
                    // total. Otherwise the whole section, total included, is dropped.
                    if (creditNotes.Count > 2)
                    {
                        for (int i = 0; i < creditNotes.Count; i++)
                        {
                            rows.Add(creditNotes[i]);
                        }
                    }
                    creditNotes.Clear();
                    #endregion

                    #region Other Payments
                    // The Other Payments header goes into the buffer, which was cleared after
                    // deposits.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Other Payments";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Other Payments Received";
                    row.Tag = tag;
                    row.FontBold = true;
                    creditNotes.Add(row);

                    rowCheck = new List<string>();
                    taxTotalAmount = 0;
                    taxTotalVAT = 0;
                    taxTotalExcl = 0;

                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            // Only transactions with a PaymentTypeID above zero can bring a code
                            // into this section, and the duplicate check comes after that filter.
                            if (reportdata.Transactions[i].PaymentTypeID > 0)
                            {
                                if (!rowCheck.Contains(reportdata.Transactions[i].GLCode))
                                {
                                    rowCheck.Add(reportdata.Transactions[i].GLCode);

                                    decimal inclAmount, vatAmount;
                                    #region Querys

                                    #region Get Transaction
                                    // The same selector as deposits, called with the flag false.
                                    getBalances(getPaymentTransactions(reportdata.Transactions[i].GLCode, false, new KeyValuePair<int, double>(0, 0), reportdata, pReconID), out inclAmount, out vatAmount, out decimal creditAmount, out decimal debitAmount);
                                    #endregion

                                    #endregion

                                    #region Totals
                                    if (inclAmount != 0 || creditAmount != 0 || debitAmount != 0)
                                    {
                                        if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.Gl)
                                        {
                                            // Same Gl sign flip as for deposits, again affecting
                                            // only the inclusive sum, not debit or credit.
                                            if (reportdata.Transactions[i].AdjustNegativeAmount == true)
                                            {
                                                inclAmount = inclAmount * -1;
                                            }
                                        }
                                        taxTotalExcl += inclAmount;
                                        row = new Infrastructure.Common.Structs.TrailBalanceRow();
                                        // Here the debtor is always the export's debtor, not the
                                        // venue deposit code.
                                        row.Debtor = reportdata.Balances.Debtor;
                                        row.FontBold = false;
                                        tag = new Infrastructure.Common.Structs.TagStruct();
                                        tag.GLCode = reportdata.Transactions[i].GLCode;
                                        tag.IsDeposit = false;
                                        tag.IsPayment = true;
                                        row.Tag = tag;

                                        row.GLCode = reportdata.Transactions[i].GLCode;
                                        row.GLDescription = reportdata.Transactions[i].GLDescription;
                                        row.Folio = string.Empty;
                                        row.EffectiveDate = string.Empty;
                                        row.BankDate = string.Empty;
                                        row.CaptureDate = string.Empty;

                                        row.ExclTax = string.Empty;
                                        row.Tax = string.Empty;
                                        row.InclTax = string.Empty;
                                        row.TaxPercentage = string.Empty;

                                        row.TrailBalanceDR = formatStringForDayEnd(debitAmount);
                                        row.TrailBalanceCR = formatStringForDayEnd(creditAmount);
                                        totalDR += debitAmount;
                                        totalCR += creditAmount;
                                        creditNotes.Add(row);
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                    // Total Other Payments is always put in the buffer, so the same more-than-two
                    // rule decides whether the section appears.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Total";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Total Other Payments";
                    row.Tag = tag;
                    row.FontBold = true;
                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = string.Empty;
                    row.Tax = string.Empty;
                    row.InclTax = string.Empty;
                    row.TaxPercentage = string.Empty;

                    row.TrailBalanceDR = formatStringForDayEnd(totalDR);
                    row.TrailBalanceCR = formatStringForDayEnd(totalCR);
                    creditNotes.Add(row);
                    // The other-payment debit and credit sums join the grand totals and the paid
                    // debit and payment credit totals whether or not the section is shown.
                    grandTotalDR += totalDR;
                    grandTotalCR += totalCR;

                    taxTotalPaid += totalDR;
                    paymentTotal += totalCR;

                    totalCR = 0;
                    totalDR = totalCR;


                    totalPaid += taxTotalExcl;

                    // The section is copied out only when it has at least one detail row between
                    // its header and total.
                    if (creditNotes.Count > 2)
                    {
                        if(distinctTaxes.Count > 1)
                        {
                            row = new Infrastructure.Common.Structs.TrailBalanceRow();
                            row.GLCode = string.Empty;
                            row.FontBold = true;
                            rows.Add(row);
                        }
                        for (int i = 0; i < creditNotes.Count; i++)
                        {
                            rows.Add(creditNotes[i]);
                        }
                    }
                    creditNotes.Clear();
                    #endregion

                    // Total Payments is always added, even when both payment sections were hidden,
                    // in which case it shows zeros.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Total Payments";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Total Payments";
                    row.Tag = tag;
                    row.FontBold = true;
                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = string.Empty;
                    row.Tax = string.Empty;
                    row.InclTax = string.Empty;
                    row.TaxPercentage = string.Empty;

                    // The debit side is the sum of the deposit and other-payment debit totals, and
                    // the credit side the sum of their credit totals.
                    row.TrailBalanceDR = formatStringForDayEnd(taxTotalPaid);
                    row.TrailBalanceCR = formatStringForDayEnd(paymentTotal);
                    rows.Add(row);
                    // totalRevenue now equals the sales, levies, expense and credit-note inclusive
                    // amounts plus the sign-adjusted payment inclusive amounts.
                    totalRevenue += totalPaid;

                    if (distinctTaxes.Count > 2)
                    {
                        for (int i = 0; i < distinctTaxes.Count; i++)
                        {
                            rows.Add(distinctTaxes[i]);
                        }
                    }
                    distinctTaxes.Clear();

                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.GLCode = string.Empty;
                    row.FontBold = true;
                    rows.Add(row);

                    // Totals repeats the revenue inclusive and VAT figures and shows the grand
                    // totals, which now also include both payment sections.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Totals";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Totals";
                    row.Tag = tag;
                    row.FontBold = true;
                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = formatStringForDayEnd(revenueTotal - revenueTotalVAT);
                    row.Tax = formatStringForDayEnd(revenueTotalVAT);
                    row.InclTax = formatStringForDayEnd(revenueTotal);
                    row.TaxPercentage = string.Empty;
                    row.TrailBalanceDR = formatStringForDayEnd(grandTotalDR);
                    row.TrailBalanceCR = formatStringForDayEnd(grandTotalCR);
                    rows.Add(row);

                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.GLCode = string.Empty;
                    row.FontBold = true;
                    rows.Add(row);

                    #region Ledger Movements
                    // The section sums are reused for the ledger movements and stay separate from
                    // the grand totals until Grand Total.
                    totalCR = 0;
                    totalDR = totalCR;
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Ledger Movement";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Ledger Movement";
                    row.Tag = tag;
                    row.FontBold = true;
                    rows.Add(row);

                    // A deposit movement of 150 shows an inclusive 150 and a debit of -150, adding
                    // -150 to totalDR. A movement of -80 shows a credit of 80, adding 80 to
                    // totalCR.
                    taxTotalAmount = depMovement;
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Deposit Ledger";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Deposit Ledger";
                    row.Tag = tag;
                    row.FontBold = true;

                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = string.Empty;
                    row.Tax = string.Empty;
                    row.InclTax = formatStringForDayEnd(taxTotalAmount);
                    row.TaxPercentage = string.Empty;

                    // Zero takes the credit branch, so a zero movement shows a blank debit and a
                    // credit of zero.
                    if (taxTotalAmount <= 0)
                    {
                        row.TrailBalanceDR = string.Empty;
                        taxTotalAmount = (-1) * taxTotalAmount;
                        totalCR += taxTotalAmount;
                        row.TrailBalanceCR = formatStringForDayEnd(taxTotalAmount);
                    }
                    else
                    {
                        // Positive movements are stored as negative debits, which matches the
                        // balancing test at the end: credits must equal the negated debits.
                        taxTotalAmount = -1 * taxTotalAmount;
                        totalDR += taxTotalAmount;
                        row.TrailBalanceDR = formatStringForDayEnd(taxTotalAmount);
                    }
                    rows.Add(row);

                    taxTotalAmount = 0;
                    taxTotalVAT = 0;

                    // The guest ledger movement follows the same sign rule as the deposit ledger.
                    taxTotalAmount = inhMovement;
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Guest Ledger";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Guest Ledger";
                    row.Tag = tag;
                    row.FontBold = true;

                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = string.Empty;
                    row.Tax = string.Empty;
                    row.InclTax = formatStringForDayEnd(taxTotalAmount);
                    row.TaxPercentage = string.Empty;
                    if(taxTotalAmount <= 0)
                    {
                        row.TrailBalanceDR = string.Empty;
                        taxTotalAmount = taxTotalAmount * -1;
                        totalCR += taxTotalAmount;
                        row.TrailBalanceCR = formatStringForDayEnd(taxTotalAmount);
                    }
                    else
                    {
                        taxTotalAmount = -1 * taxTotalAmount;
                        totalDR += taxTotalAmount;
                        row.TrailBalanceDR = formatStringForDayEnd(taxTotalAmount);
                    }
                    rows.Add(row);

                    taxTotalAmount = 0;
                    taxTotalVAT = 0;


                    // The AR ledger movement follows the same sign rule; a value of 40 gives a
                    // debit of -40.
                    taxTotalAmount = debMovement;
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "AR Ledger";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "AR Ledger";
                    row.Tag = tag;
                    row.FontBold = true;

                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = string.Empty;
                    row.Tax = string.Empty;
                    row.InclTax = formatStringForDayEnd(taxTotalAmount);
                    row.TaxPercentage = string.Empty;
                    if (taxTotalAmount <= 0)
                    {
                        row.TrailBalanceDR = string.Empty;
                        taxTotalAmount *= -1;
                        totalCR += taxTotalAmount;
                        row.TrailBalanceCR = formatStringForDayEnd(taxTotalAmount);
                    }
                    else
                    {
                        taxTotalAmount = -1 * taxTotalAmount;
                        totalDR += taxTotalAmount;
                        row.TrailBalanceDR = formatStringForDayEnd(taxTotalAmount);
                    }
                    rows.Add(row);

                    // This row totals only the three movements: credit holds the negated
                    // non-positive movements and debit the negated positive ones.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Total";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Total";
                    row.Tag = tag;
                    row.FontBold = true;

                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = string.Empty;
                    row.Tax = string.Empty;
                    row.InclTax = string.Empty;
                    row.TaxPercentage = string.Empty;
                    row.TrailBalanceDR = formatStringForDayEnd(totalDR);
                    row.TrailBalanceCR = formatStringForDayEnd(totalCR);
                    rows.Add(row);

                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.GLCode = string.Empty;
                    row.FontBold = true;
                    rows.Add(row);

                    // Grand Total combines the movement totals with the section grand totals.
                    row = new Infrastructure.Common.Structs.TrailBalanceRow();
                    row.Debtor = "Grand Total";
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Grand Total";
                    row.Tag = tag;
                    row.FontBold = true;

                    row.GLCode = string.Empty;
                    row.GLDescription = string.Empty;
                    row.Folio = string.Empty;
                    row.EffectiveDate = string.Empty;
                    row.BankDate = string.Empty;
                    row.CaptureDate = string.Empty;

                    row.ExclTax = string.Empty;
                    row.Tax = string.Empty;
                    // The inclusive column shows totalRevenue, which includes the payment
                    // inclusive amounts, unlike the Totals row.
                    row.InclTax = formatStringForDayEnd(totalRevenue);
                    row.TaxPercentage = string.Empty;
                    // The debit and credit columns are the movement sums plus the grand totals.
                    row.TrailBalanceDR = formatStringForDayEnd(totalDR + grandTotalDR);
                    row.TrailBalanceCR = formatStringForDayEnd(totalCR + grandTotalCR);

                    rows.Add(row);
                    #endregion
                    // This is an exact decimal comparison, with no rounding tolerance. With a
                    // grand credit of 1000, a grand debit of -900 and a movement debit of -100, it
                    // compares 1000 with 1000 and is true. A difference of 0.01 makes it false.
                    pBalancing = (totalCR + grandTotalCR == (-1 * (totalDR + grandTotalDR)));
                }
                else
                {
                    // When there were no transactions on entry, the report counts as balanced.
                    pBalancing = true;
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its stack trace kept, so the
                // caller never receives the model or the flag.
                throw;
            }
            // Once the body has run, rows always holds at least its header rows, so an empty list
            // means there were no transactions on entry.
            if (rows.Count > 0)
            {
                return new Infrastructure.Common.Structs.TrailBalanceModel { Labels = labels, Rows = rows, ReportData = reportdata };
            }
            else
            {
                // This model carries the empty rows, the labels and an error message for the
                // caller to display.
                return new Infrastructure.Common.Structs.TrailBalanceModel { Labels = labels, Rows = rows, ReportData = reportdata, ErrorMessage = "No data to display" };
            }
        }

    }
}
