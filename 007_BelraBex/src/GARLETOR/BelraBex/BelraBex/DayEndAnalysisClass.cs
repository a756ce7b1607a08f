/*
 * Sums amounts and tax from accounting-export transactions and goods-received (GRV) invoices for
 * day-end and weekly reports. Each getBalances overload walks a transaction list and skips any row
 * that fails its filters, such as GL code, invoice, tax rate and tax ID, reconciliation range,
 * deposit status, expense flags, levy, credit note or revenue centre. It adds the Amount and
 * TaxAmount of the rows that pass into out parameters. The GRV helpers either total invoice header
 * fields or rebuild line values from unit price, net units and tax percentage. isSales and
 * isExpense are row predicates that apply the same reconciliation-range rule. All members are
 * static and share no state; errors are logged against the active venue and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logging;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common;
using BelraBex;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        #region get balances (aggregates)

        #region Expenses main Get Balances

        /// <summary>
        /// Totals the rows whose GL code, invoice ID and tax percentage all equal the arguments.
        /// Deposit status is checked only when pIsPayment is set, and ExcludeFromOthers only when
        /// pIsExpenseType is set. No reconciliation range is applied, so every row in
        /// reportData.Transactions is a candidate whatever its ReconID.
        /// </summary>
        private static void getBalances(string pSelectedGLCode, int pInvoiceID, bool pIsPayment, bool pIsDeposit, double pTax, out decimal balance, out decimal taxBalance, bool pIsExpenseType, bool pExludeOthers, AccountingExportStruct reportData)
        {
            // The outs are zeroed before the try, so they are always assigned, and a null or empty
            // transaction list yields zero for both.
            balance = 0;
            taxBalance = 0;
            try
            {
                if (reportData.Transactions != null && reportData.Transactions.Count > 0)
                {
                    for (int q = 0; q < reportData.Transactions.Count; q++)
                    {
                        if (pIsPayment)
                        {
                            // SdlAccountingExports.IsDeposit classifies each row using the
                            // report's close date. A row is kept only when that result equals
                            // pIsDeposit, so true collects deposit rows and false collects the
                            // other payments.
                            if (pIsDeposit != SdlAccountingExports.IsDeposit(reportData.Transactions[q], reportData.Balances.CloseDate))
                                continue;
                        }

                        if (pSelectedGLCode != reportData.Transactions[q].GLCode)
                            continue;

                        if (pInvoiceID != reportData.Transactions[q].InvoiceID)
                            continue;

                        // This is exact double equality. A rate stored as 14.999 does not match
                        // 15, and such a row is left out of the total.
                        if (pTax != reportData.Transactions[q].TaxPercentage)
                            continue;

                        if (pIsExpenseType)
                        {
                            if (pExludeOthers != reportData.Transactions[q].ExcludeFromOthers)
                                continue;
                        }
                        // The running sums are written straight into the outs. If an exception
                        // stops the loop, the caller receives the partial totals that had
                        // accumulated so far.
                        balance = balance + reportData.Transactions[q].Amount;
                        taxBalance = taxBalance + reportData.Transactions[q].TaxAmount;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged against the active venue's ID and not rethrown, so
                // callers cannot tell a failure from a genuine zero.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }
        }

        /// <summary>
        /// The tag-driven overload. pTag supplies the deposit, payment, exclude-others,
        /// payment-made, sales-section, accommodation and expense flags. Tax must match on both the
        /// key (TaxID) and the value (percentage) of pTax.
        /// </summary>
        private static void getBalances
            (string pSelectedGLCode, int pInvoiceID, TagStruct pTag, KeyValuePair<int, double> pTax,
             AccountingExportStruct ReportData, ReportAccountingType AccountingType, 
             int pStartReconID, int pReconID, out decimal balance, out decimal taxBalance)
        {
            balance = 0;
            taxBalance = 0;
            try
            {
                bool pIsDeposit = pTag.IsDeposit;
                bool pIsPayment = pTag.IsPayment;
                bool pExludeOthers = pTag.ExcludeOthers;
                bool pIsPaymentMade = pTag.IsPaymentMade;

                if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                {
                    for (int q = 0; q < ReportData.Transactions.Count; q++)
                    {
                        // For every accounting type except WEEKLY, a row whose ReconID lies
                        // outside [pStartReconID, pReconID] is dropped unless it is a reversal.
                        // Example: with a range of 10 to 12, a normal row at ReconID 9 is skipped,
                        // while a reversal at ReconID 9 is still counted.
                        if (AccountingType != ReportAccountingType.WEEKLY)
                        {
                            if (ReportData.Transactions[q].ReconID < pStartReconID ||
                                ReportData.Transactions[q].ReconID > pReconID)
                            {
                                if (!ReportData.Transactions[q].IsReversal)
                                    continue;
                            } 
                        }

                        if (pSelectedGLCode != ReportData.Transactions[q].GLCode)
                            continue;

                        if (pInvoiceID != ReportData.Transactions[q].InvoiceID)
                            continue;

                        if (pTax.Value != ReportData.Transactions[q].TaxPercentage)
                            continue;
                        if (pTax.Key != ReportData.Transactions[q].TaxID)
                            continue;

                        // In sales sections, the accommodation test applies only to rows with a
                        // ProductID above zero. Rows with no product pass this filter whatever
                        // pTag.IsAccom says.
                        if (pTag.IsSalesSection)
                        {
                            if (ReportData.Transactions[q].ProductID > 0)
                            {
                                if (pTag.IsAccom != SdhProduct.IsAccommodation(ReportData.Transactions[q].ProductID))
                                    continue;
                            }
                        }

                        if (pIsPayment)
                        {
                            if (pIsDeposit != SdlAccountingExports.IsDeposit(ReportData.Transactions[q], ReportData.Balances.CloseDate))
                                continue;
                            // Only WEEKLY payment rows with payment type 20 are affected. With
                            // IsPaymentMade set, type-20 rows carrying an invoice (InvoiceID > 0)
                            // are skipped; without it, type-20 rows lacking one are skipped. Since
                            // InvoiceID must already equal pInvoiceID, a positive pInvoiceID with
                            // IsPaymentMade drops every type-20 row.
                            if (AccountingType == ReportAccountingType.WEEKLY)
                            {
                                if (pIsPaymentMade)
                                {
                                    if (ReportData.Transactions[q].PaymentTypeID == 20 && ReportData.Transactions[q].InvoiceID > 0)
                                        continue;
                                }
                                else
                                {
                                    if (ReportData.Transactions[q].PaymentTypeID == 20)
                                    {
                                        if (ReportData.Transactions[q].InvoiceID <= 0)
                                            continue;
                                    }
                                }
                            }
                        }

                        // Expense tags keep only the rows whose ExcludeFromOthers equals the tag's
                        // ExcludeOthers flag, which splits expense rows into two disjoint groups.
                        if (pTag.IsExpense)
                        {
                            if (pExludeOthers != ReportData.Transactions[q].ExcludeFromOthers)
                            {
                                continue;
                            }
                        }
                        // Amount and TaxAmount are summed separately, so the net value is balance
                        // minus taxBalance only if Amount includes tax in the source data.
                        balance = balance + ReportData.Transactions[q].Amount;
                        taxBalance = taxBalance + ReportData.Transactions[q].TaxAmount;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }
        }
        #endregion

        #region expenses day end
        /// <summary>
        /// Day-end expense totals for a single reconciliation. Rows must have exactly pReconID
        /// (reversals are exempt), no payment type, and a matching GL code and tax percentage; tax
        /// ID is not compared here. pIsExpenseType selects rows with ExpenseTypeID above zero, and
        /// false selects the rest. Positive and negative amounts are also split into pCR and pDR.
        /// </summary>
        private static void getBalances(string pSelectedGLCode, double pTax, out decimal balance, out decimal taxBalance, bool pIsExpenseType, bool pExludeOthers, out decimal pCR, out decimal pDR, AccountingExportStruct reportdata, int pReconID)
        {
            pCR = 0;
            pDR = 0;
            balance = 0;
            taxBalance = 0;
            try
            {
                if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                {
                    for (int q = 0; q < reportdata.Transactions.Count; q++)
                    {
                        // The match is on one reconciliation ID rather than a range. A reversal
                        // posted under any other ReconID is still included.
                        if (reportdata.Transactions[q].ReconID != pReconID)
                        {
                            if(!reportdata.Transactions[q].IsReversal)
                                continue;
                        }
                        // Any row with a PaymentTypeID above zero is treated as a payment and
                        // excluded, whatever its GL code.
                        if (reportdata.Transactions[q].PaymentTypeID > 0)
                            continue;
                        if (pSelectedGLCode != reportdata.Transactions[q].GLCode)
                            continue;

                        if (pTax != reportdata.Transactions[q].TaxPercentage)
                            continue;

                        // The two branches partition the rows, so a call with true and a call with
                        // false never count the same row.
                        if (pIsExpenseType)
                        {
                            if (reportdata.Transactions[q].ExpenseTypeID <= 0)
                                continue;
                        }
                        else
                        {
                            if (reportdata.Transactions[q].ExpenseTypeID > 0)
                                continue;
                        }
                        balance = balance + reportdata.Transactions[q].Amount;
                        taxBalance = taxBalance + reportdata.Transactions[q].TaxAmount;

                        // Zero amounts fall into pCR, and pDR only ever accumulates negatives, so
                        // pCR + pDR equals balance. Example: amounts 50, -20 and 0 give pCR 50,
                        // pDR -20 and balance 30.
                        if (reportdata.Transactions[q].Amount >= 0)
                            pCR = pCR + reportdata.Transactions[q].Amount;
                        else
                            pDR = pDR + reportdata.Transactions[q].Amount;

                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }
        }
        #endregion

        #region Expense Day End Main
        /// <summary>
        /// Totals a list the caller has already filtered, applying no criteria of its own. It
        /// returns zeros for a null or empty list. Unlike its siblings it has no try/catch, so any
        /// exception reaches the caller.
        /// </summary>
        private static void getBalances(List<AccountingTransStruct> pTrans, out decimal balance, out decimal taxBalance, out decimal pCR, out decimal pDR)
        {
            pCR = 0;
            pDR = 0;
            balance = 0;
            taxBalance = 0;

            if (pTrans == null || pTrans.Count <= 0)
                return;

            for (int q = 0; q < pTrans.Count; q++)
            {
                // Each row's amount is read once and reused for both the overall sum and the
                // credit/debit split.
                var transBalance = pTrans[q].Amount;
                var transTaxBalance = pTrans[q].TaxAmount;

                balance = balance + transBalance;
                taxBalance = taxBalance + transTaxBalance;

                // This uses the same sign rule as the day-end overload: zero and positive amounts
                // go to pCR, negatives to pDR, so pDR is never positive.
                if (transBalance >= 0)
                    pCR += transBalance;
                else
                    pDR += transBalance;

            }
        }
        #endregion
        #region grv invoice- new grv - various method to get balances
        /// <summary>
        /// Totals GRV invoice header fields for one supplier, or for all suppliers when
        /// pSupplierName is null or empty. pDeliveryFee takes precedence over pDiscount. When
        /// neither is set, the plain Amount is summed and no tax is added.
        /// </summary>
        private static void getGRVBalances(bool pDeliveryFee, bool pDiscount, string pSupplierName, List<AccountingGRVInvoices> pGRVInvoices, out decimal pBalance, out decimal pTaxBalance)
        {
            // The chained assignment zeroes both outs before the try, so they are always assigned
            // even when the list is null or an exception is logged.
            pTaxBalance = pBalance = 0;
            try
            {
                if (pGRVInvoices != null && pGRVInvoices.Count > 0)
                {
                    for (int i = 0; i < pGRVInvoices.Count; i++)
                    {
                        // The supplier comparison uses string inequality, which is ordinal and
                        // case-sensitive, so names differing only in case are treated as different
                        // suppliers.
                        if (!string.IsNullOrEmpty(pSupplierName))
                        {
                            if (pSupplierName != pGRVInvoices[i].SupplierName)
                                continue;
                        }
                        if (pDeliveryFee)
                        {
                            pBalance = pBalance + pGRVInvoices[i].DeliveryFee;
                            pTaxBalance = pTaxBalance + pGRVInvoices[i].DeliveryFeeTax;
                        }
                        else if (pDiscount)
                        {
                            pBalance = pBalance + pGRVInvoices[i].Discount;
                            // Discount tax is added only when the discount is flagged as
                            // tax-inclusive. It comes from SdhTaxes.CalcTax applied to the
                            // discount and the invoice's TaxPerc; otherwise the discount adds
                            // nothing to pTaxBalance.
                            if (pGRVInvoices[i].DiscountIncTax)
                                pTaxBalance = pTaxBalance+ SdhTaxes.CalcTax(pGRVInvoices[i].Discount, pGRVInvoices[i].TaxPerc);
                        }
                        else
                        {
                            pBalance = pBalance + pGRVInvoices[i].Amount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }
        }
        /// <summary>
        /// Rebuilds GRV totals from invoice lines. Net units are received minus returned plus units
        /// returned on a matching credit note. The line amount is unit price times units plus the
        /// line discount, and it is grossed up by the tax percentage. The flags pick one of three
        /// disjoint groups: general-expense lines at gross, non-general zero-rated lines at net, or
        /// non-general taxed lines at gross with their tax.
        /// </summary>
        private static void getGRVBalances(bool pGeneralExpense, bool pExclTax, string pSupplierName, out decimal pBalance, out decimal pTaxBalance,
            List<AccountingGRVInvoices> pGRVInvoices, List<AccountingGRVInvoices> pGRVCredNotes = null)
        {
            var amount = 0m;
            var amountIncTax = 0m;
            var unitsReceived = 0m;
            pBalance = 0;

            pTaxBalance = 0;
            try
            {
                if (pGRVInvoices != null && pGRVInvoices.Count > 0)
                {
                    for (int i = 0; i < pGRVInvoices.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(pSupplierName))
                        {
                            if (pSupplierName != pGRVInvoices[i].SupplierName)
                                continue;
                        }
                        // Each invoice's Details must be non-null. A null list throws, the
                        // exception is logged, and the totals accumulated up to that point are
                        // returned.
                        for (int j = 0; j < pGRVInvoices[i].Details.Count; j++)
                        {
                            // Example: 10 units received and 3 returned give 7 here. A credit note
                            // for the same order that returns 2 of the same goods then brings
                            // unitsReceived to 9.
                            unitsReceived = pGRVInvoices[i].Details[j].UnitsReceived - pGRVInvoices[i].Details[j].UnitsReturned;
                            if (pGRVCredNotes != null && pGRVCredNotes.Count > 0)
                            {
                                for (int r = 0; r < pGRVCredNotes.Count; r++)
                                {
                                    // Credit notes are linked to invoices by OrderNumber, and
                                    // lines are linked by GoodsID. Every credit-note line with
                                    // that GoodsID is added, so duplicate lines add up.
                                    if (pGRVCredNotes[r].OrderNumber == pGRVInvoices[i].OrderNumber)
                                    {
                                        for (int y = 0; y < pGRVCredNotes[r].Details.Count; y++)
                                        {
                                            if (pGRVCredNotes[r].Details[y].GoodsID == pGRVInvoices[i].Details[j].GoodsID)
                                                unitsReceived += pGRVCredNotes[r].Details[y].UnitsReturned;
                                        }

                                        // Only the first credit note carrying the invoice's order
                                        // number is consulted. Later credit notes with the same
                                        // order number are ignored.
                                        break;
                                    }
                                }
                            }
                            // Continuing the example: a unit price of 5, 9 units and a line
                            // discount of -2 give an amount of 43. A positive discount would raise
                            // the amount instead.
                            amount = ((pGRVInvoices[i].Details[j].UnitPrice * unitsReceived) + pGRVInvoices[i].Details[j].Discount);
                            // The factor (100 + rate) / 100 is computed in double and then
                            // converted to decimal. With a 15 percent rate, 43 becomes 49.45, and
                            // 6.45 is added as tax.
                            amountIncTax = amount * Convert.ToDecimal((Convert.ToDouble(100) + pGRVInvoices[i].Details[j].TaxPercentage) / 100);
                            // Here general-expense status comes from SdhProduct.IsGeneralExpense
                            // on the product ID. A line that fails both branches, for example a
                            // general-expense line when pGeneralExpense is false, contributes
                            // nothing.
                            if (pGeneralExpense && SdhProduct.IsGeneralExpense(pGRVInvoices[i].Details[j].ProductID))
                            {
                                pBalance = pBalance + amountIncTax;
                                pTaxBalance = pTaxBalance + (amountIncTax - amount);
                            }
                            else if (!pGeneralExpense && !SdhProduct.IsGeneralExpense(pGRVInvoices[i].Details[j].ProductID))
                            {
                                // pExclTax keeps only zero-rated lines, at their net amount and
                                // with no tax. The else branch keeps only taxed lines, so each
                                // non-general line is counted by exactly one of the two settings.
                                if (pExclTax)
                                {
                                    if (pGRVInvoices[i].Details[j].TaxPercentage == 0)
                                        pBalance = pBalance + amount;
                                }
                                else
                                {
                                    if (pGRVInvoices[i].Details[j].TaxPercentage != 0)
                                    {
                                        pBalance = pBalance + amountIncTax;
                                        pTaxBalance = pTaxBalance + (amountIncTax - amount);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }
        }
        #endregion
        #region Previous Unused- revenue or salesreport maybe

        /// <summary>
        /// Decides whether a row is a plain sale. It applies the reconciliation-range rule for
        /// non-WEEKLY types, then rejects payments, expenses, rows whose GL code ends with "
        /// (Credit Note)", and levy rows. GLCode must be non-null because EndsWith is called on it
        /// directly.
        /// </summary>
        private static bool isSales(AccountingTransStruct pTran, int pStartReconID, int pReconID, ReportAccountingType pAccountingType)
        {
            if (pAccountingType != ReportAccountingType.WEEKLY)
            {
                if (pTran.ReconID < pStartReconID ||
                    pTran.ReconID > pReconID)
                {
                    if (!pTran.IsReversal)
                        return false;
                }
            }

            if (pTran.PaymentTypeID > 0)
                return false;

            if (pTran.ExpenseTypeID > 0 || pTran.GLCode.EndsWith(" (Credit Note)"))
                return false;

            if (pTran.LevyID > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Totals sales rows by GL code and by tax ID and rate, optionally restricted to one
        /// revenue centre. No reconciliation range is applied. The return value is true when at
        /// least one row passed, even if the rows net to zero.
        /// </summary>
        private static bool getSalesBalances
            (string pSelectedGLCode, KeyValuePair<int, double> pTax, out decimal balance, out decimal taxBalance,
             AccountingExportStruct ReportData, bool pIsReturns, int pPosRevenueID, bool pDisplayRevCentres, bool pIsAccom)
        {
            bool accountingFound = false;
            balance = 0;
            taxBalance = 0;

            try
            {
                if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                {

                    for (int q = 0; q < ReportData.Transactions.Count; q++)
                    {
                        // A row with zero amount and zero tax is skipped before any other test. It
                        // would add nothing, but without this check it would set accountingFound.
                        if (ReportData.Transactions[q].Amount == 0)
                        {
                            if (ReportData.Transactions[q].TaxAmount == 0)
                                continue;
                        }

                        if (pDisplayRevCentres)
                        {
                            if (ReportData.Transactions[q].PosRevenueID != pPosRevenueID)
                                continue;
                        }
                        // Returns are told apart by ReturnedDate. With pIsReturns set, only rows
                        // for which isDateMinValue(ReturnedDate) is false are kept; otherwise only
                        // rows for which it is true. The two settings therefore never count the
                        // same row.
                        if (pIsReturns)
                        {
                            if (isDateMinValue(ReportData.Transactions[q].ReturnedDate))
                                continue;
                        }
                        else
                        {
                            if (!isDateMinValue(ReportData.Transactions[q].ReturnedDate))
                                continue;
                        }
                        if (pSelectedGLCode != ReportData.Transactions[q].GLCode)
                            continue;

                        if (pTax.Value != ReportData.Transactions[q].TaxPercentage)
                            continue;
                        if (pTax.Key != ReportData.Transactions[q].TaxID)
                            continue;

                        balance = balance + ReportData.Transactions[q].Amount;
                        taxBalance = taxBalance + ReportData.Transactions[q].TaxAmount;
                        accountingFound = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }
            return accountingFound;
        }

        #endregion
        #region  Sales balances -main and export
        /// <summary>
        /// BalanceStruct-driven sales/levy totals. OnlyCreditNote replaces the reconciliation range
        /// and levy tests with a single requirement that CreditNoteID be above zero. Deposit
        /// classification runs only when CheckDeposits is set, and the ExcludeFromOthers test only
        /// for WEEKLY expense queries. It returns true when any row passed.
        /// </summary>
        private static bool getBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance)
        {
            bool accountingFound = false;
            balance = 0;
            taxBalance = 0;

            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (int q = 0; q < pBalanceStruct.Transactions.Count; q++)
                    {
                        if (pBalanceStruct.Transactions[q].Amount == 0)
                        {
                            if (pBalanceStruct.Transactions[q].TaxAmount == 0)
                                continue;
                        }

                        // Credit-note queries ignore the reconciliation range entirely, so credit
                        // notes from any reconciliation are included.
                        if (!pBalanceStruct.OnlyCreditNote &&
                            pBalanceStruct.AccountingType != ReportAccountingType.WEEKLY)
                        {
                            if (pBalanceStruct.Transactions[q].ReconID < pBalanceStruct.StartReconID ||
                                pBalanceStruct.Transactions[q].ReconID > pBalanceStruct.ReconID)
                            {
                                if(!pBalanceStruct.Transactions[q].IsReversal)
                                    continue;
                            }
                        }

                        if (!pBalanceStruct.OnlyCreditNote)
                        {
                            // IsLevies must agree with whether the row has a levy. The one
                            // exception is WEEKLY rows whose GL code ends with " (Credit Note)".
                            // Example: in a weekly report, a row on "Bar (Credit Note)" with
                            // LevyID 3 passes even when IsLevies is false.
                            if (pBalanceStruct.AccountingType != ReportAccountingType.WEEKLY ||
                                !pBalanceStruct.Transactions[q].GLCode.EndsWith(" (Credit Note)"))
                            {
                                if (pBalanceStruct.IsLevies != (pBalanceStruct.Transactions[q].LevyID > 0))
                                    continue;// no SALES
                            }
                        }

                        if (pBalanceStruct.OnlyCreditNote)
                        {
                            if (pBalanceStruct.Transactions[q].CreditNoteID <= 0)
                                continue;
                        }

                        if (pBalanceStruct.CheckDeposits)
                        {
                            // IsDeposit is compared only when CheckDeposits is set. Otherwise
                            // deposit and non-deposit rows are mixed in the same total.
                            if (pBalanceStruct.IsDeposit != SdlAccountingExports.IsDeposit(pBalanceStruct.Transactions[q], pBalanceStruct.CloseDate))
                                continue;
                        }

                        if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[q].GLCode)
                            continue;

                        if (pBalanceStruct.Tax.Value != pBalanceStruct.Transactions[q].TaxPercentage)
                            continue;
                        if (pBalanceStruct.Tax.Key != pBalanceStruct.Transactions[q].TaxID)
                            continue;

                        // The ExcludeFromOthers split is applied only to weekly expense queries.
                        // For day-end types, rows on either side of that flag are counted
                        // together.
                        if (pBalanceStruct.AccountingType == ReportAccountingType.WEEKLY && pBalanceStruct.IsExpense)
                        {
                            if (pBalanceStruct.ExludeOthers != pBalanceStruct.Transactions[q].ExcludeFromOthers)
                                continue;
                        }

                        balance = balance + pBalanceStruct.Transactions[q].Amount;
                        taxBalance = taxBalance + pBalanceStruct.Transactions[q].TaxAmount;
                        accountingFound = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }

            return accountingFound;
        }

        /// <summary>
        /// The same filtering as the BalanceStruct sales overload, passed as separate parameters,
        /// but with no deposit test. It adds an optional revenue-centre filter on PosRevenueID that
        /// applies when pDisplayRevCentres is set. It returns true when any row passed.
        /// </summary>
        private static bool getBalances
            (string pSelectedGLCode, KeyValuePair<int, double> pTax, out decimal balance, out decimal taxBalance,
             bool pIsExpenseType, bool pExludeOthers, bool pIsLevies, AccountingExportStruct ReportData, ReportAccountingType AccountingType,
             int pStartReconID, int pReconID, bool pOnlyCreditNote, int pPosRevenueID, bool pDisplayRevCentres)
        {
            bool accountingFound = false;
            balance = 0;
            taxBalance = 0;

            try
            {
                if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                {
                    for (int q = 0; q < ReportData.Transactions.Count; q++)
                    {
                        if (ReportData.Transactions[q].Amount == 0)
                        {
                            if (ReportData.Transactions[q].TaxAmount == 0)
                                continue;
                        }

                        // Credit-note queries bypass the reconciliation range. All other
                        // non-WEEKLY queries drop out-of-range rows unless they are reversals.
                        if (!pOnlyCreditNote && AccountingType != ReportAccountingType.WEEKLY)
                        {
                            if (ReportData.Transactions[q].ReconID < pStartReconID ||
                                ReportData.Transactions[q].ReconID > pReconID)
                            {
                                if(!ReportData.Transactions[q].IsReversal)
                                    continue;
                            }
                        }

                        if (!pOnlyCreditNote)
                        {
                            // The levy test is skipped only for WEEKLY rows on credit-note GL
                            // codes. Every other row must have LevyID > 0 exactly when pIsLevies
                            // is true.
                            if (AccountingType != ReportAccountingType.WEEKLY ||
                                !ReportData.Transactions[q].GLCode.EndsWith(" (Credit Note)"))
                            {
                                if (pIsLevies != (ReportData.Transactions[q].LevyID > 0))
                                    continue;// no SALES
                            }
                        }

                        if (pOnlyCreditNote)
                        {
                            if (ReportData.Transactions[q].CreditNoteID <= 0)
                                continue;
                        }

                        if (pDisplayRevCentres)
                        {
                            if (pPosRevenueID != ReportData.Transactions[q].PosRevenueID)
                                continue;
                        }

                        if (pSelectedGLCode != ReportData.Transactions[q].GLCode)
                            continue;

                        if (pTax.Value != ReportData.Transactions[q].TaxPercentage)
                            continue;
                        if (pTax.Key != ReportData.Transactions[q].TaxID)
                            continue;

                        // pExludeOthers is consulted only when both the report is WEEKLY and
                        // pIsExpenseType is set. In every other case, rows are counted regardless
                        // of ExcludeFromOthers.
                        if (AccountingType == ReportAccountingType.WEEKLY)
                        {
                            if (pIsExpenseType)
                            {
                                if (pExludeOthers != ReportData.Transactions[q].ExcludeFromOthers)
                                    continue;
                            }
                        }

                        balance = balance + ReportData.Transactions[q].Amount;
                        taxBalance = taxBalance + ReportData.Transactions[q].TaxAmount;
                        accountingFound = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }

            return accountingFound;
        }

        /// <summary>
        /// Wraps the amount-only BalanceStruct overload for a GL code over ReportData's
        /// transactions, taking the close date from ReportData.Balances. Tax, levy, credit-note and
        /// revenue-centre fields keep their defaults, and DisplayRevCentres is false, so no
        /// PosRevenueID filtering happens.
        /// </summary>
        private static bool getBalances
            (string pSelectedGLCode, AccountingExportStruct ReportData, ReportAccountingType AccountingType,
             int pStartReconID, int pReconID, out decimal balance,  bool pIsPayment = false, bool pIsDeposit = false, bool pIsReversal = false)
        {
            // The call passes a BalanceStruct with a single out argument, so it resolves to the
            // amount-only overload that follows, not to the amount-and-tax one.
            return getBalances(new BalanceStruct
                {
                    Transactions = ReportData.Transactions,
                    GLCode = pSelectedGLCode,
                    AccountingType = AccountingType,
                    StartReconID = pStartReconID,
                    ReconID = pReconID,
                    IsDeposit = pIsDeposit,
                    IsPayment = pIsPayment,
                    IsReversal = pIsReversal,
                    CloseDate = ReportData.Balances.CloseDate,
                    DisplayRevCentres = false
                }, out balance);
        }

        /// <summary>
        /// Sums only Amount for rows on the BalanceStruct's GL code, with no tax matching. It
        /// applies the revenue-centre filter, the reconciliation-range rule and, for payments, the
        /// deposit test. For deposits it also requires a matching reversal flag. It returns true
        /// when any matching row was found.
        /// </summary>
        private static bool getBalances(BalanceStruct pBalanceStruct, out decimal balance)
        {
            bool accountingFound = false;
            balance = 0;

            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (int q = 0; q < pBalanceStruct.Transactions.Count; q++)
                    {
                        if (pBalanceStruct.Transactions[q].Amount == 0)
                        {
                            if (pBalanceStruct.Transactions[q].TaxAmount == 0)
                                continue;
                        }

                        if (pBalanceStruct.DisplayRevCentres)
                        {
                            if (pBalanceStruct.Transactions[q].PosRevenueID != pBalanceStruct.PosRevenueID)
                                continue;
                        }
                        if (pBalanceStruct.AccountingType != ReportAccountingType.WEEKLY)
                        {
                            if (pBalanceStruct.Transactions[q].ReconID < pBalanceStruct.StartReconID ||
                                pBalanceStruct.Transactions[q].ReconID > pBalanceStruct.ReconID)
                            {
                                if(!pBalanceStruct.Transactions[q].IsReversal)
                                    continue;
                            }
                        }

                        if (pBalanceStruct.IsPayment)
                        {
                            if (pBalanceStruct.IsDeposit != SdlAccountingExports.IsDeposit(pBalanceStruct.Transactions[q], pBalanceStruct.CloseDate))
                                continue;
                            // The reversal flag must match only when deposits are requested. A
                            // wrapper call with the default pIsReversal of false therefore keeps
                            // only non-reversal deposit rows.
                            if (pBalanceStruct.IsDeposit && pBalanceStruct.IsReversal != pBalanceStruct.Transactions[q].IsReversal)
                                continue;
                        }

                        if (pBalanceStruct.GLCode == pBalanceStruct.Transactions[q].GLCode)
                        {
                            // In WEEKLY reports, a row flagged AdjustNegativeAmount is subtracted
                            // rather than added. Example: an Amount of -40 on such a row raises
                            // the balance by 40.
                            if(pBalanceStruct.AccountingType == ReportAccountingType.WEEKLY && pBalanceStruct.Transactions[q].AdjustNegativeAmount)
                                balance = balance - pBalanceStruct.Transactions[q].Amount;
                            else
                                balance = balance + pBalanceStruct.Transactions[q].Amount;
                            accountingFound = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }

            return accountingFound;
        }
        #endregion

        #region GRV Current one.. - pDeliveryFee method.
        /// <summary>
        /// Returns a header-level GRV total: delivery fees when pDeliveryFee is set, else discounts
        /// when pDiscount is set, else invoice amounts. The total covers every GRV invoice in
        /// ReportData whose supplier matches, or all of them when pSupplierName is null or empty.
        /// No tax is summed.
        /// </summary>
        private static decimal getGRVBalances(bool pDeliveryFee, bool pDiscount, string pSupplierName, 
            AccountingExportStruct ReportData,
            ReportAccountingType AccountingType, int pStartReconID, int pReconID)
        {
            decimal balance = 0;
            try
            {
                if (ReportData.GRVInvoices != null && ReportData.GRVInvoices.Count > 0)
                {
                    for (int q = 0; q < ReportData.GRVInvoices.Count; q++)
                    {
                        if (!string.IsNullOrEmpty(pSupplierName))
                        {
                            if (pSupplierName != ReportData.GRVInvoices[q].SupplierName)
                                continue;
                        }
                        if (pDeliveryFee)
                        {
                            balance = balance + ReportData.GRVInvoices[q].DeliveryFee;
                        }
                        else if (pDiscount)
                        {
                            balance = balance + ReportData.GRVInvoices[q].Discount;
                        }
                        else
                        {
                            balance = balance + ReportData.GRVInvoices[q].Amount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }
            // If an exception is logged mid-loop, the partial sum gathered so far is returned as
            // if complete.
            return balance;
        }
        #endregion
        #endregion
        #region expenses  main
        /// <summary>
        /// Line-level GRV totals computed like the earlier list-based overload. The difference is
        /// that general-expense status comes from each detail's IsGeneralExpense flag instead of a
        /// product lookup. Credit notes add back returned units for the first credit note with the
        /// same order number, and the three flag combinations select disjoint line groups.
        /// </summary>
        private static void getGRVBalances(bool pGeneralExpense, List<AccountingGRVInvoices> pGRVInvoices, 
            ReportAccountingType AccountingType, int pStartReconID, int pReconID, bool pExclTax, 
            string pSupplierName, out decimal pBalance, out decimal pTaxBalance, List<AccountingGRVInvoices> pGRVCredNotes = null)
        {
            decimal amount = 0, amountIncTax = 0, unitsReceived = 0;
            pBalance = 0;
            pTaxBalance = 0;
            try
            {
                if (pGRVInvoices != null && pGRVInvoices.Count > 0)
                {
                    for (int q = 0; q < pGRVInvoices.Count; q++)
                    {
                        if (!string.IsNullOrEmpty(pSupplierName))
                        {
                            if (pSupplierName != pGRVInvoices[q].SupplierName)
                                continue;
                        }

                        for (int a = 0; a < pGRVInvoices[q].Details.Count; a++)
                        {
                            // Example: 12 received and 2 returned give 10. A matching credit-note
                            // line returning 1 of the same GoodsID makes it 11 before pricing.
                            unitsReceived = pGRVInvoices[q].Details[a].UnitsReceived - pGRVInvoices[q].Details[a].UnitsReturned;

                            if (pGRVCredNotes != null && pGRVCredNotes.Count > 0)
                            {
                                for (int w = 0; w < pGRVCredNotes.Count; w++)
                                {
                                    if (pGRVCredNotes[w].OrderNumber == pGRVInvoices[q].OrderNumber)
                                    {
                                        for (int e = 0; e < pGRVCredNotes[w].Details.Count; e++)
                                        {
                                            if (pGRVCredNotes[w].Details[e].GoodsID == pGRVInvoices[q].Details[a].GoodsID)
                                                unitsReceived += pGRVCredNotes[w].Details[e].UnitsReturned;
                                        }

                                        break;
                                    }
                                }
                            }

                            amount = ((pGRVInvoices[q].Details[a].UnitPrice * unitsReceived) + pGRVInvoices[q].Details[a].Discount);
                            // The gross-up factor is (100 + rate) / 100, evaluated in double. At 0
                            // percent amountIncTax equals amount, so zero-rated lines add no tax.
                            amountIncTax = amount * Convert.ToDecimal((Convert.ToDouble(100) + pGRVInvoices[q].Details[a].TaxPercentage) / 100);

                            if (pGeneralExpense && pGRVInvoices[q].Details[a].IsGeneralExpense)
                            {
                                pBalance = pBalance + amountIncTax;
                                pTaxBalance = pTaxBalance + (amountIncTax - amount);
                            }
                            else if (!pGeneralExpense && !pGRVInvoices[q].Details[a].IsGeneralExpense)
                            {
                                if (pExclTax)
                                {
                                    if (pGRVInvoices[q].Details[a].TaxPercentage == 0)
                                        pBalance = pBalance + amount;
                                }
                                else
                                {
                                        if (pGRVInvoices[q].Details[a].TaxPercentage != 0)
                                        {
                                            pBalance = pBalance + amountIncTax;
                                            pTaxBalance = pTaxBalance + (amountIncTax - amount);
                                        }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "", ex);
            }
        }

        /// <summary>
        /// The single-reconciliation form passes pReconID as both the start and the end of the
        /// range. Non-WEEKLY rows must then have exactly that ReconID unless they are reversals.
        /// </summary>
        private static bool isExpense(AccountingTransStruct pTran, ReportAccountingType AccountingType, int pReconID)
        {
            return isExpense(pTran, AccountingType, pReconID, pReconID);
        }

        /// <summary>
        /// An expense row must fall in the reconciliation range (reversals exempt, and WEEKLY skips
        /// the range test) and have an ExpenseTypeID above zero. It must also have no payment type
        /// and not be a refund. Rows of expense type 24 and rows on " (Credit Note)" GL codes are
        /// always rejected.
        /// </summary>
        private static bool isExpense(AccountingTransStruct pTran,
            ReportAccountingType AccountingType, int pStartReconID, int pReconID)
        {
            if (AccountingType != ReportAccountingType.WEEKLY)
            {
                if (pTran.ReconID < pStartReconID || 
                    pTran.ReconID > pReconID)
                {
                    if(!pTran.IsReversal)
                        return false;
                }
            }

            // Rows without a positive expense type, and any row carrying a payment type, are
            // rejected before the other tests.
            if (pTran.ExpenseTypeID <= 0 || pTran.PaymentTypeID > 0)
                return false;

            if (pTran.IsReFund)
                return false;

            if (AccountingType == ReportAccountingType.WEEKLY)
            {
                // WEEKLY reports are stricter. They require ExcludeFromOthers to be true and
                // reject expense type 6 and credit-note GL codes. Example: a weekly row of expense
                // type 3 with ExcludeFromOthers false is rejected, while the same row in a day-end
                // report can pass.
                if (pTran.GLCode.EndsWith(" (Credit Note)") || !pTran.ExcludeFromOthers || pTran.IsReFund ||
                    pTran.ExpenseTypeID == 6)
                    return false;
            }

            if (pTran.ExpenseTypeID == 24 || pTran.GLCode.EndsWith(" (Credit Note)"))
                return false;

            return true;
        }
        #endregion
    }
}
