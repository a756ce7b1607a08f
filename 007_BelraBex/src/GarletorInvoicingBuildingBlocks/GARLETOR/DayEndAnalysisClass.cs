/*
 * Builds the detail rows that sit under one summary row of the day-end accounting export. The
 * parent row's Tag decides which records belong to it. The report data is either the dataset
 * passed in or one loaded for the recon range. For any GL code other than the suppliers code, each
 * transaction is run through a chain of filters against the parent tag's flags. In manual
 * accounting, a surviving transaction becomes one row per invoice, totalled by getBalances.
 * Otherwise it becomes a payment, expense or sales row of its own. For the suppliers code, one row
 * is built per distinct supplier, first from the GRV invoices and then from the GRV credit notes,
 * with totals from the getGRVBalances overload picked by the parent's Debtor text.
 */
using System;
using Newtonsoft.Json;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        #region Variables
        /// <summary>
        /// GL code that switches the method into supplier mode. It is also written into the tags of
        /// the supplier rows built here, so those rows carry the same code as their parent.
        /// </summary>
        private const string mSuppliersGLCode = "Suppliers";
        #endregion

        #region Print Accounting Report

        /// <summary>
        /// pItem is the parent row, and its Tag and TaxPercentage drive the filtering.
        /// pStartReconID to pReconID is an inclusive recon range. The default pReportData is a bare
        /// struct with no transactions. The result is the list of sub-rows: empty when nothing
        /// matches, and holding only the rows built so far if an exception is caught.
        /// </summary>
        public static async Task<List<AccountingSummaryExportRow>> AccountingSummaryExportPrintReportSubItems(AccountingSummaryExportRow pItem, int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres, AccountingExportStruct pReportData = new AccountingExportStruct())
        {
            // Manual accounting always uses pReportData, even when it holds nothing. Other types
            // reuse the passed data when it has transactions and otherwise load it for the recon
            // range, so a caller can share one preloaded dataset across many parent rows. This
            // load sits outside the try, so a failure here reaches the caller instead of the log.
            AccountingExportStruct reportData;
            if (AccountingType == ReportAccountingType.Manual || !GarletorCache.ListIsNullOrEmpty(pReportData.Transactions))
                reportData = pReportData;
            else
                reportData = await GarletorMonthEnds.GetAcountingSummaryData(AccountingType, pStartReconID, pReconID);

            // Folio text for payment, expense and sales rows: the reservation ID, or empty. It is
            // reset before each use so one row never inherits another's value.
            string strSubLineDescription = string.Empty;
            // Collects the sub-rows. It is returned even after a caught exception, holding
            // whatever was added before the failure.
            List<AccountingSummaryExportRow> lstExportRows = new List<AccountingSummaryExportRow>();
            try
            {
                AccountingSummaryExportRow accountingSummaryExportRow;
                TagStruct tagItem = pItem.Tag;
                TagStruct tagStruct = new TagStruct();
                // Invoices that already have a row in manual mode. Many transactions can share one
                // invoice, and getBalances totals the whole invoice, so each invoice may produce
                // at most one row.
                List<int> lstAddedInvoices = new List<int>();
                // Distinct invoice IDs found in the manual dataset, filled by the baseline loop
                // before the main pass reads it.
                List<int> lstInvoiceIDs = new List<int>();
                // Only read when building deposit payment rows, to look up the venue's deposit GL
                // code.
                SdlVenueInfoModel objVenue = null;

                double dTaxPercentage = 0.00;
                try
                {
                    if (!string.IsNullOrEmpty(pItem.TaxPercentage))
                        dTaxPercentage = Convert.ToDouble(pItem.TaxPercentage);
                }
                catch { }
                #region Baseline creation for Paid Invoices
                // Baseline pass: in manual mode it records every positive invoice ID once. For
                // other accounting types the list stays empty.
                if (reportData.Transactions != null && reportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < reportData.Transactions.Count; i++)
                    {
                        if (AccountingType == ReportAccountingType.Manual)
                        {
                            if (reportData.Transactions[i].InvoiceID > 0 && !lstInvoiceIDs.Contains(reportData.Transactions[i].InvoiceID))
                                lstInvoiceIDs.Add(reportData.Transactions[i].InvoiceID);
                        }
                    }
                }

                #endregion

                // Any GL code but the suppliers code goes through the transaction filters. The
                // suppliers code is reported from the GRV invoice and credit-note lists in the
                // else branch.
                if (tagItem.GLCode != mSuppliersGLCode)
                {
                    if (reportData.Transactions != null && reportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportData.Transactions.Count; i++)
                        {
                            // The recon-range filters apply only to non-manual types, because
                            // manual data arrives already chosen. A credit-note parent keeps only
                            // transactions with a CreditNoteID. Any other parent keeps
                            // transactions whose ReconID lies in the range or that are reversals,
                            // and drops credit-note transactions. For example, with range 10–12, a
                            // transaction at recon 9 is skipped unless it is a reversal.
                            if (AccountingType != ReportAccountingType.Manual)
                            {
                                if (tagItem.IsCreditNote)
                                {
                                    if (reportData.Transactions[i].CreditNoteID <= 0)
                                        continue;
                                }
                                else if (!((reportData.Transactions[i].ReconID >= pStartReconID && reportData.Transactions[i].ReconID <= pReconID) || reportData.Transactions[i].IsReversal) || reportData.Transactions[i].CreditNoteID > 0)
                                    continue;
                            }

                            // Only transactions posted to the parent's GL code, compared as exact
                            // strings, can become its sub-rows.
                            if (reportData.Transactions[i].GLCode == tagItem.GLCode)
                            {
                                // The sales/non-sales split via isSales is skipped for credit-note
                                // parents and for returned transactions. Those can therefore land
                                // under a parent whatever its IsSalesSection flag.
                                if (!tagItem.IsCreditNote && !reportData.Transactions[i].IsReturned)
                                {
                                    if (tagItem.IsSalesSection != isSales(reportData.Transactions[i], pStartReconID, pReconID, AccountingType))
                                        continue;
                                }

                                // With revenue centres on, parents are per revenue centre, so a
                                // transaction must carry the parent's PosRevenueID.
                                if (pDisplayRevCentres && reportData.Transactions[i].PosRevenueID != tagItem.PosRevenueID)
                                    continue;

                                // Sales parents that are not "returned" parents are split into
                                // accommodation and non-accommodation. Only transactions with a
                                // ProductID take part in the split; those with none pass.
                                if (tagItem.IsSalesSection && !tagItem.IsReturned)
                                {
                                    if (reportData.Transactions[i].ProductID > 0)
                                    {
                                        if (tagItem.IsAccom != SdhProduct.IsAccommodation(reportData.Transactions[i].ProductID))
                                            continue;
                                    }
                                }

                                // In sales sections only transactions whose ReturnedDate is the
                                // minimum value pass. Non-sales sections accept any ReturnedDate.
                                if (isDateMinValue(reportData.Transactions[i].ReturnedDate) || !tagItem.IsSalesSection)
                                {
                                    // The transaction's isExpense result must equal the parent's
                                    // IsExpenseSection. Expense sections take only expenses, and
                                    // every other section takes only non-expenses.
                                    if (tagItem.IsExpenseSection == isExpense(reportData.Transactions[i], AccountingType, pStartReconID, pReconID))
                                    {
                                        // Expense sections are further split by deposit status,
                                        // judged by SdlAccountingExports.IsDeposit against the
                                        // period's CloseDate.
                                        if (tagItem.IsExpenseSection && tagItem.IsDeposit != SdlAccountingExports.IsDeposit(reportData.Transactions[i], reportData.Balances.CloseDate))
                                            continue;

                                        // In manual mode the deposit split also applies to
                                        // non-expense parents, unless the parent has ExcludeOthers
                                        // set.
                                        if (AccountingType == ReportAccountingType.Manual && !tagItem.ExcludeOthers && tagItem.IsDeposit != SdlAccountingExports.IsDeposit(reportData.Transactions[i], reportData.Balances.CloseDate))
                                            continue;

                                        // A transaction counts as a payment when it has a
                                        // PaymentTypeID or is a refund, and that must agree with
                                        // the parent's IsPayment. A refund with no PaymentTypeID
                                        // passes here but is then handled by the expense or sales
                                        // branch below.
                                        if (tagItem.IsPayment == (reportData.Transactions[i].PaymentTypeID > 0 || reportData.Transactions[i].IsReFund))
                                        {
                                            // Payment parents drop transactions the venue's
                                            // accounting system cannot post for this CloseDate.
                                            if (tagItem.IsPayment == true && !SdlAccountingExports.CanPostToAccountingSystem(GarletorCache.ActiveVenue.AccountingSystem, reportData.Transactions[i], reportData.Balances.CloseDate))
                                                continue;

                                            // Manual invoiced transactions are reported once per
                                            // invoice, never per transaction. The continue at the
                                            // end of this block keeps them out of the payment,
                                            // expense and sales branches even when no row is
                                            // added.
                                            if (reportData.Transactions[i].InvoiceID > 0 && AccountingType == ReportAccountingType.Manual)
                                            {
                                                // An invoice row is built only under parents that
                                                // are not payment-made parents, and only for an
                                                // invoice not yet reported that appears in the
                                                // baseline list.
                                                if (!tagItem.IsPaymentMade && !lstAddedInvoices.Contains(reportData.Transactions[i].InvoiceID) && !GarletorCache.ListIsNullOrEmpty(lstInvoiceIDs) && lstInvoiceIDs.Contains(reportData.Transactions[i].InvoiceID))
                                                {
                                                    // For payment parents, the transaction's deposit
                                                    // status must match the parent's. Deposit parents
                                                    // also need a matching reversal flag. A skipped
                                                    // transaction is not recorded, so a later
                                                    // transaction of the same invoice can still produce
                                                    // the row.
                                                    if (tagItem.IsPayment && (tagItem.IsDeposit != SdlAccountingExports.IsDeposit(reportData.Transactions[i], reportData.Balances.CloseDate) || (tagItem.IsDeposit && tagItem.IsReversal != reportData.Transactions[i].IsReversal)))
                                                        continue;

                                                    // The invoice is marked before its totals are
                                                    // computed. An invoice whose total comes out zero is
                                                    // therefore still blocked from further rows.
                                                    lstAddedInvoices.Add(reportData.Transactions[i].InvoiceID);
                                                    // getBalances returns the invoice's inclusive total
                                                    // and tax for this GL code. It receives the parent
                                                    // tag, the pair of the parent's TaxID and its parsed
                                                    // percentage, and the same accounting type and recon
                                                    // range.
                                                    getBalances(reportData.Transactions[i].GLCode, reportData.Transactions[i].InvoiceID, tagItem, new KeyValuePair<int, double>(tagItem.TaxID, dTaxPercentage), reportData, AccountingType, pStartReconID, pReconID, out decimal dIncl, out decimal dTax);
                                                    // Invoices totalling zero produce no row.
                                                    if (dIncl != 0)
                                                    {
                                                        // AdjustNegativeAmount flips both figures, so 115
                                                        // and 15 become -115 and -15. The excl-tax column
                                                        // then shows -100.
                                                        if (AccountingType == ReportAccountingType.Manual && reportData.Transactions[i].AdjustNegativeAmount)
                                                        {
                                                            dIncl *= (-1);
                                                            dTax *= (-1);
                                                        }

                                                        accountingSummaryExportRow = new AccountingSummaryExportRow();
                                                        // The two leading spaces indent the sub-row under
                                                        // its parent, giving text like "  1234 - " followed
                                                        // by the invoice date. In a .NET custom format the
                                                        // "/" is replaced by the current culture's date
                                                        // separator.
                                                        accountingSummaryExportRow.Debtor = "  " + reportData.Transactions[i].InvoiceID.ToString() + " - " + reportData.Transactions[i].InvoiceDate.ToString("dd/MM/yyyy");

                                                        // Each row gets a new tag, so no row's tag carries
                                                        // fields set for an earlier row.
                                                        tagStruct = new TagStruct();
                                                        tagStruct.GLCode = tagItem.GLCode;
                                                        tagStruct.InvoiceID = reportData.Transactions[i].InvoiceID;
                                                        // The payment, deposit, payment-made and invoiced
                                                        // flags are copied from the parent only when the
                                                        // transaction has a payment type. Otherwise they
                                                        // keep their default values.
                                                        if (reportData.Transactions[i].PaymentTypeID > 0)
                                                        {
                                                            tagStruct.IsPayment = true;
                                                            tagStruct.IsDeposit = tagItem.IsDeposit;
                                                            tagStruct.IsPaymentMade = tagItem.IsPaymentMade;
                                                            tagStruct.IsInvoiced = tagItem.IsInvoiced;
                                                        }

                                                        tagStruct.ExcludeOthers = tagItem.ExcludeOthers;
                                                        tagStruct.IsExpense = tagItem.IsExpense;
                                                        tagStruct.IsSalesSection = tagItem.IsSalesSection;
                                                        tagStruct.IsAccom = tagItem.IsAccom;
                                                        tagStruct.TaxPercentage = dTaxPercentage;
                                                        tagStruct.TaxID = tagItem.TaxID;
                                                        tagStruct.PosRevenueID = tagItem.PosRevenueID;

                                                        accountingSummaryExportRow.Tag = tagStruct;
                                                        accountingSummaryExportRow.GLCode = reportData.Transactions[i].GLCode.ToString();
                                                        accountingSummaryExportRow.GLDescription = reportData.Transactions[i].GLDescription.ToString();
                                                        accountingSummaryExportRow.Folio = string.Empty;
                                                        accountingSummaryExportRow.EffectiveDate = string.Empty;
                                                        accountingSummaryExportRow.BankDate = string.Empty;
                                                        accountingSummaryExportRow.CaptureDate = string.Empty;
                                                        // Exclusive amount is derived as inclusive minus
                                                        // tax: 115 incl with 15 tax gives 100.
                                                        accountingSummaryExportRow.ExclTax = formatStringForDayEnd((dIncl - dTax));
                                                        accountingSummaryExportRow.Tax = formatStringForDayEnd(dTax);
                                                        accountingSummaryExportRow.InclTax = formatStringForDayEnd(dIncl);
                                                        // Invoice rows show the parent's parsed percentage,
                                                        // not a per-transaction one, because getBalances was
                                                        // given that rate.
                                                        accountingSummaryExportRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(dTaxPercentage));
                                                        // The type is picked in order: a payment type wins
                                                        // over an expense type, and anything with neither is
                                                        // sales.
                                                        if (reportData.Transactions[i].PaymentTypeID > 0)
                                                            accountingSummaryExportRow.TransTypeID = tranType.Payment;
                                                        else if (reportData.Transactions[i].ExpenseTypeID > 0)
                                                            accountingSummaryExportRow.TransTypeID = tranType.Expense;
                                                        else
                                                            accountingSummaryExportRow.TransTypeID = tranType.Sales;

                                                        // The drop-down name is read from the tag only after
                                                        // the tag has been assigned to the row.
                                                        accountingSummaryExportRow.SubRowDropDownName = accountingSummaryExportRow.Tag.Description;
                                                        lstExportRows.Add(accountingSummaryExportRow);
                                                    }
                                                }
                                                continue;
                                            }

                                            // Outside the manual invoice path, each transaction
                                            // yields at most one row, by kind: payment, then
                                            // expense, then sales.
                                            if (reportData.Transactions[i].PaymentTypeID > 0)
                                            {
                                                // A payment row needs all of the following. The
                                                // parent is a payment parent. Its deposit flag
                                                // matches the transaction's deposit status: for
                                                // non-reversals this comes from IsDeposit, and for
                                                // reversals it means having a reservation and an
                                                // EffectiveDate after PrevCloseDate. A deposit
                                                // parent must also match the reversal flag.
                                                // Payment-made parents accept only payment type 20
                                                // without an invoice. Every other parent rejects
                                                // payment type 20 without an invoice.
                                                if (tagItem.IsPayment && (tagItem.IsDeposit == ((!reportData.Transactions[i].IsReversal) ? SdlAccountingExports.IsDeposit(reportData.Transactions[i], reportData.Balances.CloseDate) : (reportData.Transactions[i].ReservationID > 0 && reportData.Transactions[i].EffectiveDate > reportData.Balances.PrevCloseDate)) && !(tagItem.IsDeposit && tagItem.IsReversal != reportData.Transactions[i].IsReversal) && !(tagItem.IsPaymentMade && (reportData.Transactions[i].InvoiceID > 0 || reportData.Transactions[i].PaymentTypeID != 20)) && !(!tagItem.IsPaymentMade && reportData.Transactions[i].PaymentTypeID == 20 && reportData.Transactions[i].InvoiceID <= 0)))
                                                {
                                                    // The full payment amount goes into TotalCredit. No
                                                    // tax split is shown for payments.
                                                    decimal dIncl = reportData.Transactions[i].Amount;

                                                    // Only the manual AdjustNegativeAmount flag flips a
                                                    // payment's sign. Credit-note parents do not flip
                                                    // payments.
                                                    if (AccountingType == ReportAccountingType.Manual && reportData.Transactions[i].AdjustNegativeAmount)
                                                    {
                                                        dIncl *= (-1);
                                                    }

                                                    strSubLineDescription = string.Empty;
                                                    if (reportData.Transactions[i].ReservationID > 0)
                                                        strSubLineDescription = reportData.Transactions[i].ReservationID.ToString();

                                                    // The account column defaults to the period's
                                                    // Debtor. Deposit parents swap in the active venue's
                                                    // deposit GL code when the venue has one set.
                                                    string strCreditorAccountNumber = reportData.Balances.Debtor;

                                                    if (tagItem.IsDeposit)
                                                    {
                                                        objVenue = GarletorCache.ActiveVenue;
                                                        if (objVenue != null && !string.IsNullOrEmpty(objVenue.PastelGLDepositCode))
                                                            strCreditorAccountNumber = objVenue.PastelGLDepositCode;
                                                    }

                                                    accountingSummaryExportRow = new AccountingSummaryExportRow();
                                                    accountingSummaryExportRow.Debtor = "  " + strCreditorAccountNumber;

                                                    tagStruct = new TagStruct();
                                                    tagStruct.GLCode = tagItem.GLCode;
                                                    tagStruct.TransactionID = reportData.Transactions[i].TransactionID;
                                                    tagStruct.ReservationID = reportData.Transactions[i].ReservationID;
                                                    tagStruct.AccountID = reportData.Transactions[i].AccountID;
                                                    tagStruct.IsPayment = true;
                                                    // The tag's deposit flag is recomputed with
                                                    // IsDeposit for every transaction, including
                                                    // reversals that were matched above by the
                                                    // reservation-and-date test.
                                                    tagStruct.IsDeposit = SdlAccountingExports.IsDeposit(reportData.Transactions[i], reportData.Balances.CloseDate);
                                                    tagStruct.IsPaymentMade = tagItem.IsPaymentMade;
                                                    tagStruct.IsInvoiced = tagItem.IsInvoiced;

                                                    accountingSummaryExportRow.Tag = tagStruct;
                                                    accountingSummaryExportRow.GLCode = reportData.Transactions[i].GLCode;
                                                    accountingSummaryExportRow.GLDescription = reportData.Transactions[i].Description;
                                                    accountingSummaryExportRow.Folio = strSubLineDescription;
                                                    // Payment rows show all three dates: effective, bank
                                                    // and capture. Expense and sales rows leave the bank
                                                    // date empty.
                                                    accountingSummaryExportRow.EffectiveDate = reportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                    accountingSummaryExportRow.BankDate = reportData.Transactions[i].BankDate.ToString("dd/MM/yyyy");
                                                    accountingSummaryExportRow.CaptureDate = reportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                    // Tax columns stay blank for payments, and the
                                                    // amount appears only as a credit total.
                                                    accountingSummaryExportRow.ExclTax = string.Empty;
                                                    accountingSummaryExportRow.Tax = string.Empty;
                                                    accountingSummaryExportRow.InclTax = string.Empty;
                                                    accountingSummaryExportRow.TaxPercentage = string.Empty;
                                                    accountingSummaryExportRow.TotalCredit = formatStringForDayEnd(dIncl);
                                                    accountingSummaryExportRow.TransTypeID = tranType.Payment;
                                                    accountingSummaryExportRow.SubRowDropDownName = accountingSummaryExportRow.Tag.Description;
                                                    lstExportRows.Add(accountingSummaryExportRow);
                                                }
                                            }
                                            else if (reportData.Transactions[i].ExpenseTypeID > 0)
                                            {
                                                // In manual mode an expense must share the parent's
                                                // ExcludeOthers setting through its
                                                // ExcludeFromOthers flag.
                                                if (AccountingType == ReportAccountingType.Manual && tagItem.ExcludeOthers != reportData.Transactions[i].ExcludeFromOthers)
                                                    continue;

                                                strSubLineDescription = string.Empty;
                                                if (reportData.Transactions[i].ReservationID > 0)
                                                    strSubLineDescription = reportData.Transactions[i].ReservationID.ToString();

                                                // A parent with no tax percentage takes every
                                                // expense as one untaxed row, with the full amount
                                                // as credit.
                                                if (string.IsNullOrEmpty(pItem.TaxPercentage))
                                                {
                                                    decimal dExcl = reportData.Transactions[i].Amount;
                                                    // Sign rules, which are mutually exclusive by
                                                    // accounting type: manual transactions flip when
                                                    // AdjustNegativeAmount is set, and non-manual
                                                    // credit-note parents always flip. A 50.00
                                                    // credit-note expense shows as -50.00.
                                                    if (AccountingType == ReportAccountingType.Manual && reportData.Transactions[i].AdjustNegativeAmount)
                                                        dExcl *= (-1);
                                                    else if (tagItem.IsCreditNote && AccountingType != ReportAccountingType.Manual)
                                                        dExcl *= (-1);

                                                    accountingSummaryExportRow = new AccountingSummaryExportRow();
                                                    accountingSummaryExportRow.Debtor = "  " + reportData.Balances.Debtor;

                                                    tagStruct = new TagStruct();
                                                    tagStruct.GLCode = tagItem.GLCode;
                                                    tagStruct.TransactionID = reportData.Transactions[i].TransactionID;
                                                    tagStruct.ReservationID = reportData.Transactions[i].ReservationID;
                                                    tagStruct.AccountID = reportData.Transactions[i].AccountID;
                                                    tagStruct.ExcludeOthers = tagItem.ExcludeOthers;
                                                    tagStruct.IsExpense = tagItem.IsExpense;
                                                    // The tag keeps the transaction's own tax
                                                    // percentage, even though the row shows no tax
                                                    // columns.
                                                    tagStruct.TaxPercentage = reportData.Transactions[i].TaxPercentage;

                                                    accountingSummaryExportRow.Tag = tagStruct;
                                                    accountingSummaryExportRow.GLCode = reportData.Transactions[i].GLCode;
                                                    accountingSummaryExportRow.GLDescription = reportData.Transactions[i].Description;
                                                    accountingSummaryExportRow.Folio = strSubLineDescription;
                                                    accountingSummaryExportRow.EffectiveDate = reportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                    accountingSummaryExportRow.BankDate = string.Empty;
                                                    accountingSummaryExportRow.CaptureDate = reportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                    accountingSummaryExportRow.ExclTax = string.Empty;
                                                    accountingSummaryExportRow.Tax = string.Empty;
                                                    accountingSummaryExportRow.TotalCredit = formatStringForDayEnd(dExcl);
                                                    accountingSummaryExportRow.TransTypeID = tranType.Expense;
                                                    accountingSummaryExportRow.SubRowDropDownName = accountingSummaryExportRow.Tag.Description;
                                                    lstExportRows.Add(accountingSummaryExportRow);
                                                    // This continue stops the taxed block below from
                                                    // adding a second row for the same expense.
                                                    continue;
                                                }

                                                // A taxed expense is listed only under the parent
                                                // whose tax percentage and TaxID both equal the
                                                // transaction's. Expenses at other rates are left
                                                // for their own parent rows.
                                                if (reportData.Transactions[i].TaxPercentage == tagItem.TaxPercentage && reportData.Transactions[i].TaxID == tagItem.TaxID)
                                                {
                                                    // Amount is treated as tax-inclusive: 230 with 30
                                                    // tax shows 200 excl, 30 tax, 230 incl.
                                                    decimal dExcl = reportData.Transactions[i].Amount;
                                                    decimal dTaxAmount = reportData.Transactions[i].TaxAmount;

                                                    if (AccountingType == ReportAccountingType.Manual && reportData.Transactions[i].AdjustNegativeAmount)
                                                    {
                                                        dExcl *= (-1);
                                                        dTaxAmount *= (-1);
                                                    }
                                                    else if (tagItem.IsCreditNote && AccountingType != ReportAccountingType.Manual)
                                                    {
                                                        dExcl *= (-1);
                                                        dTaxAmount *= (-1);
                                                    }

                                                    accountingSummaryExportRow = new AccountingSummaryExportRow();
                                                    accountingSummaryExportRow.Debtor = "  " + reportData.Balances.Debtor;

                                                    tagStruct = new TagStruct();
                                                    tagStruct.GLCode = tagItem.GLCode;
                                                    tagStruct.TransactionID = reportData.Transactions[i].TransactionID;
                                                    tagStruct.ReservationID = reportData.Transactions[i].ReservationID;
                                                    tagStruct.AccountID = reportData.Transactions[i].AccountID;
                                                    tagStruct.TaxPercentage = reportData.Transactions[i].TaxPercentage;
                                                    tagStruct.TaxID = reportData.Transactions[i].TaxID;

                                                    accountingSummaryExportRow.Tag = tagStruct;
                                                    accountingSummaryExportRow.GLCode = reportData.Transactions[i].GLCode;
                                                    accountingSummaryExportRow.GLDescription = reportData.Transactions[i].Description;
                                                    accountingSummaryExportRow.Folio = strSubLineDescription;
                                                    accountingSummaryExportRow.EffectiveDate = reportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                    accountingSummaryExportRow.BankDate = string.Empty;
                                                    accountingSummaryExportRow.CaptureDate = reportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                    accountingSummaryExportRow.ExclTax = formatStringForDayEnd((dExcl - dTaxAmount));
                                                    accountingSummaryExportRow.Tax = formatStringForDayEnd(dTaxAmount);
                                                    accountingSummaryExportRow.InclTax = formatStringForDayEnd(dExcl);
                                                    // Expense and sales rows show the transaction's own
                                                    // rate, which equals the parent's because of the
                                                    // match above.
                                                    accountingSummaryExportRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(reportData.Transactions[i].TaxPercentage));
                                                    accountingSummaryExportRow.TransTypeID = tranType.Expense;
                                                    accountingSummaryExportRow.SubRowDropDownName = accountingSummaryExportRow.Tag.Description;
                                                    lstExportRows.Add(accountingSummaryExportRow);
                                                }
                                            }
                                            else
                                            {
                                                // Sales have no untaxed branch. A sale whose tax
                                                // percentage or TaxID differs from the parent's
                                                // produces no row under this parent.
                                                if (reportData.Transactions[i].TaxPercentage == tagItem.TaxPercentage && reportData.Transactions[i].TaxID == tagItem.TaxID)
                                                {
                                                    strSubLineDescription = string.Empty;
                                                    if (reportData.Transactions[i].ReservationID > 0)
                                                        strSubLineDescription = reportData.Transactions[i].ReservationID.ToString();

                                                    decimal dIncl = reportData.Transactions[i].Amount;
                                                    decimal dTaxAmount = reportData.Transactions[i].TaxAmount;

                                                    // Sales flip sign only for non-manual credit-note
                                                    // parents. AdjustNegativeAmount is not read here,
                                                    // since manual invoiced transactions already left
                                                    // through the invoice path.
                                                    if (tagItem.IsCreditNote && AccountingType != ReportAccountingType.Manual)
                                                    {
                                                        dIncl *= (-1);
                                                        dTaxAmount *= (-1);
                                                    }

                                                    accountingSummaryExportRow = new AccountingSummaryExportRow();
                                                    accountingSummaryExportRow.Debtor = "  " + reportData.Balances.Debtor;

                                                    tagStruct = new TagStruct();
                                                    tagStruct.GLCode = tagItem.GLCode;
                                                    tagStruct.TransactionID = reportData.Transactions[i].TransactionID;
                                                    tagStruct.ReservationID = reportData.Transactions[i].ReservationID;
                                                    tagStruct.AccountID = reportData.Transactions[i].AccountID;
                                                    tagStruct.TaxPercentage = reportData.Transactions[i].TaxPercentage;
                                                    tagStruct.TaxID = reportData.Transactions[i].TaxID;

                                                    accountingSummaryExportRow.Tag = tagStruct;
                                                    accountingSummaryExportRow.GLCode = reportData.Transactions[i].GLCode;
                                                    accountingSummaryExportRow.GLDescription = reportData.Transactions[i].Description;
                                                    accountingSummaryExportRow.Folio = strSubLineDescription;
                                                    accountingSummaryExportRow.EffectiveDate = reportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                    accountingSummaryExportRow.BankDate = string.Empty;
                                                    accountingSummaryExportRow.CaptureDate = reportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                    // Same inclusive split as expenses: 115 with 15 tax
                                                    // gives 100 excl.
                                                    accountingSummaryExportRow.ExclTax = formatStringForDayEnd((dIncl - dTaxAmount));
                                                    accountingSummaryExportRow.Tax = formatStringForDayEnd(dTaxAmount);
                                                    accountingSummaryExportRow.InclTax = formatStringForDayEnd(dIncl);
                                                    accountingSummaryExportRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(reportData.Transactions[i].TaxPercentage));
                                                    accountingSummaryExportRow.TransTypeID = tranType.Sales;
                                                    accountingSummaryExportRow.SubRowDropDownName = accountingSummaryExportRow.Tag.Description;
                                                    lstExportRows.Add(accountingSummaryExportRow);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    #region GRV Lines

                    // Suppliers already reported in the current pass. Each supplier gets at most
                    // one row per pass, because getGRVBalances totals all of that supplier's
                    // documents.
                    List<string> lstAddedSuppliers = new List<string>();

                    if (reportData.GRVInvoices != null && reportData.GRVInvoices.Count > 0)
                    {
                        for (int i = 0; i < reportData.GRVInvoices.Count; i++)
                        {
                            if (!lstAddedSuppliers.Contains(reportData.GRVInvoices[i].SupplierName))
                            {
                                lstAddedSuppliers.Add(reportData.GRVInvoices[i].SupplierName);

                                decimal dIncl = 0.00M;
                                decimal dTax = 0.00M;

                                // The parent's Debtor text picks the getGRVBalances overload and
                                // flags. The checks run in this order, so a label containing two
                                // of the phrases takes the first. A "C.O.S." label passes whether
                                // its upper-cased text contains "EXCL". The first two calls get
                                // both GRV lists here. When no phrase matches, dIncl stays 0 and
                                // no row is added.
                                if (pItem.Debtor.Contains("General Expenses"))
                                    getGRVBalances(true, false, reportData.GRVInvoices[i].SupplierName, out dIncl, out dTax, reportData.GRVInvoices, reportData.GRVCreditNotes);
                                else if (pItem.Debtor.Contains("C.O.S."))
                                    getGRVBalances(false, pItem.Debtor.ToUpper().Contains("EXCL"), reportData.GRVInvoices[i].SupplierName, out dIncl, out dTax, reportData.GRVInvoices, reportData.GRVCreditNotes);
                                else if (pItem.Debtor.Contains("Delivery Fee"))
                                    getGRVBalances(true, false, reportData.GRVInvoices[i].SupplierName, reportData.GRVInvoices, out dIncl, out dTax);
                                else if (pItem.Debtor.Contains("Discount"))
                                    getGRVBalances(false, true, reportData.GRVInvoices[i].SupplierName, reportData.GRVInvoices, out dIncl, out dTax);

                                // Suppliers whose total is zero produce no row.
                                if (dIncl != 0)
                                {
                                    accountingSummaryExportRow = new AccountingSummaryExportRow();
                                    accountingSummaryExportRow.Debtor = string.Empty;

                                    tagStruct = new TagStruct();
                                    // The supplier tag records the parent's label as Parent, along
                                    // with the supplier name under the suppliers code.
                                    tagStruct.GLCode = mSuppliersGLCode;
                                    tagStruct.SupplierName = reportData.GRVInvoices[i].SupplierName;
                                    tagStruct.Parent = pItem.Debtor;

                                    accountingSummaryExportRow.Tag = tagStruct;
                                    accountingSummaryExportRow.GLCode = string.Empty;
                                    accountingSummaryExportRow.GLDescription = reportData.GRVInvoices[i].SupplierName;
                                    accountingSummaryExportRow.Folio = string.Empty;
                                    accountingSummaryExportRow.EffectiveDate = string.Empty;
                                    accountingSummaryExportRow.BankDate = string.Empty;
                                    accountingSummaryExportRow.CaptureDate = string.Empty;
                                    accountingSummaryExportRow.ExclTax = string.Empty;
                                    // Supplier rows fill only Tax and TotalCredit. The supplier
                                    // name takes the description column and the account column
                                    // stays empty.
                                    accountingSummaryExportRow.Tax = formatStringForDayEnd(dTax);
                                    accountingSummaryExportRow.InclTax = string.Empty;
                                    accountingSummaryExportRow.TaxPercentage = string.Empty;
                                    accountingSummaryExportRow.TotalCredit = formatStringForDayEnd(dIncl);
                                    accountingSummaryExportRow.SubRowDropDownName = accountingSummaryExportRow.Tag.Description;
                                    lstExportRows.Add(accountingSummaryExportRow);
                                }
                            }
                        }
                    }

                    // The list is reset so that a supplier with both invoices and credit notes
                    // gets one row in each pass.
                    lstAddedSuppliers = new List<string>();

                    if (reportData.GRVCreditNotes != null && reportData.GRVCreditNotes.Count > 0)
                    {
                        for (int i = 0; i < reportData.GRVCreditNotes.Count; i++)
                        {
                            if (!lstAddedSuppliers.Contains(reportData.GRVCreditNotes[i].SupplierName))
                            {
                                lstAddedSuppliers.Add(reportData.GRVCreditNotes[i].SupplierName);

                                decimal dIncl = 0.00M;
                                decimal dTax = 0.00M;

                                // Same phrase order as the invoice pass, but here every overload
                                // is given only the credit-note list.
                                if (pItem.Debtor.Contains("General Expenses"))
                                    getGRVBalances(true, false, reportData.GRVCreditNotes[i].SupplierName, out dIncl, out dTax, reportData.GRVCreditNotes);
                                else if (pItem.Debtor.Contains("C.O.S."))
                                    getGRVBalances(false, pItem.Debtor.ToUpper().Contains("EXCL"), reportData.GRVCreditNotes[i].SupplierName, out dIncl, out dTax, reportData.GRVCreditNotes);
                                else if (pItem.Debtor.Contains("Delivery Fee"))
                                    getGRVBalances(true, false, reportData.GRVCreditNotes[i].SupplierName, reportData.GRVCreditNotes, out dIncl, out dTax);
                                else if (pItem.Debtor.Contains("Discount"))
                                    getGRVBalances(false, true, reportData.GRVCreditNotes[i].SupplierName, reportData.GRVCreditNotes, out dIncl, out dTax);

                                if (dIncl != 0)
                                {
                                    accountingSummaryExportRow = new AccountingSummaryExportRow();
                                    accountingSummaryExportRow.Debtor = string.Empty;

                                    tagStruct = new TagStruct();
                                    tagStruct.GLCode = mSuppliersGLCode;
                                    tagStruct.SupplierName = reportData.GRVCreditNotes[i].SupplierName;
                                    tagStruct.Parent = pItem.Debtor;

                                    accountingSummaryExportRow.Tag = tagStruct;
                                    accountingSummaryExportRow.GLCode = string.Empty;
                                    accountingSummaryExportRow.GLDescription = reportData.GRVCreditNotes[i].SupplierName;
                                    accountingSummaryExportRow.Folio = string.Empty;
                                    accountingSummaryExportRow.EffectiveDate = string.Empty;
                                    accountingSummaryExportRow.BankDate = string.Empty;
                                    accountingSummaryExportRow.CaptureDate = string.Empty;
                                    accountingSummaryExportRow.ExclTax = string.Empty;
                                    accountingSummaryExportRow.Tax = formatStringForDayEnd(dTax);
                                    accountingSummaryExportRow.InclTax = string.Empty;
                                    accountingSummaryExportRow.TaxPercentage = string.Empty;
                                    accountingSummaryExportRow.TotalCredit = formatStringForDayEnd(dIncl);
                                    accountingSummaryExportRow.SubRowDropDownName = accountingSummaryExportRow.Tag.Description;
                                    lstExportRows.Add(accountingSummaryExportRow);
                                }
                            }
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the active venue's ID, and the rows built before the
                // failure are still returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ReportingToolError, string.Empty, ex);
            }

            return (lstExportRows);
        }
        #endregion
    }
}
