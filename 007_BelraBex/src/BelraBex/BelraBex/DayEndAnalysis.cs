/*
 * Builds the detail rows shown under one trial-balance line of the day-end report. The parent
 * row's tag carries a GL code, a tax rate and payment, deposit, expense and ExcludeOthers flags.
 * The method walks the accounting export's transactions and adds a TrailBalanceRow for each
 * matching invoice, payment, expense or other transaction, or for each supplier when it takes the
 * GRV branch. The export data is fetched through GarletorMonthEnds only when the passed-in copy
 * has no transactions or belongs to another reconciliation. That data is returned with the rows,
 * so a caller that passes it back in avoids reloading. The private helpers at the end filter the
 * same transactions by the same reconciliation rule, a type ID, the GL code and the tax rate.
 */
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {

        /// <summary>
        /// Returns an empty list and the untouched export data when the parent row has no tag.
        /// Otherwise child rows are appended in the order of pReportdata.Transactions, or of
        /// GRVInvoices in the supplier branch, so the result order follows the source lists.
        /// Exceptions from loading, parsing dates or formatting propagate to the caller.
        /// </summary>
        public async static Task<(List<TrailBalanceRow> items, AccountingExportStruct reportdata)> TrailBalancePrintReportSubItems(TrailBalanceRow pItem, int pReconID, Infrastructure.Common.Enums.ReportAccountingType AccountingType, AccountingExportStruct pReportdata)
        {
            // Shared folio text, reset to empty before each payment, expense or other row and
            // filled only when the transaction has a reservation.
            var tmpFolio = string.Empty;
            List<TrailBalanceRow> items = new List<TrailBalanceRow>();
            // Reassigned for every row that is added; each added row is a new instance.
            TrailBalanceRow NewItem;
            // A row without a tag has no drill-down, so the method returns before any export data
            // is loaded.
            if (pItem.Tag == null)
            {
                return (items, pReportdata);
            }
            try
            {
              

                if (pItem.Tag == null)
                {
                    return (items, pReportdata);
                }
                // Reloads when nothing is cached or the cache is for another reconciliation. For
                // example, data with ExportID 12 passed for pReconID 15 is refetched, while data
                // with ExportID 15 and a transaction list is reused as is.
                if (pReportdata.Transactions==null || pReportdata.ExportID!=pReconID)
                 pReportdata = await GarletorMonthEnds.GetAcountingSummaryData(AccountingType, pReconID);
                // Copy of the parent's tag; every filter below reads the GL code and flags from
                // it.
                TagStruct ParentTag = pItem.Tag;
                TagStruct NewTag = new TagStruct();
                // Invoice IDs that already produced a row, so each invoice gives at most one row
                // in the whole walk.
                List<int> listInvoices = new List<int>();
                // Parent tax rate parsed from its display text; it stays 0 when the text is null,
                // empty or not a number, because the parse error is swallowed. For example, "15"
                // gives 15.0. Parsing uses the current culture's decimal separator.
                double tmpTax = 0;
                try
                {
                    if (pItem.TaxPercentage != null && !string.IsNullOrEmpty(pItem.TaxPercentage))
                    {
                        
                        tmpTax = Convert.ToDouble(pItem.TaxPercentage);
                    }
                }
                catch
                {
                   
                }
                TagStruct Tag = pItem.Tag;
                if(Tag.GLCode== ParentTag.GLCode && ParentTag.TaxPercentage==Tag.TaxPercentage)
                {

                    if(!ParentTag.IsPayment || (Tag.IsPayment && ParentTag.IsDeposit==Tag.IsDeposit))
                    { 
                        if(ParentTag.GLCode!= mSuppliersGLCode)
                        {
                            // For Pastel exports the ExcludeOthers flags of parent and tag must
                            // agree (both set or both clear); other accounting types skip this
                            // test.
                            if (AccountingType != ReportAccountingType.Pastel || ((ParentTag.ExcludeOthers && Tag.ExcludeOthers) || (!ParentTag.ExcludeOthers && !Tag.ExcludeOthers)))
                            {
                                if (ParentTag.IsExpense == Tag.IsExpense)
                                {

                                    if (ParentTag.GLCode != mSuppliersGLCode)
                                    {
                                        // Distinct invoice IDs gathered during the walk, filled
                                        // only for Pastel exports.
                                        List<int> listInvOrders = new List<int>();

                             
                                        if (pReportdata.Transactions != null && pReportdata.Transactions.Count > 0)
                                        {
                                            for (int IDXTItems = 0; IDXTItems < pReportdata.Transactions.Count; IDXTItems++)
                                            {

                                                // The invoice ID is recorded before the
                                                // reconciliation filter below. Invoices of
                                                // transactions from other reconciliations are
                                                // therefore also listed, and the current
                                                // transaction's invoice is already present when the
                                                // check further down runs.
                                                if (AccountingType == ReportAccountingType.Pastel && pReportdata.Transactions[IDXTItems].InvoiceID>0)
                                                {
                                                    if(!listInvOrders.Contains(pReportdata.Transactions[IDXTItems].InvoiceID))
                                                    listInvOrders.Add(pReportdata.Transactions[IDXTItems].InvoiceID);
                                                }

                                               


                                                // Keeps transactions of the requested
                                                // reconciliation, plus reversals from any
                                                // reconciliation; everything else is skipped.
                                                if (pReportdata.Transactions[IDXTItems].ReconID != pReconID && !pReportdata.Transactions[IDXTItems].IsReversal)
                                                {
                                                    continue;
                                                }
                                                // Only transactions posted to the parent's GL code
                                                // produce child rows.
                                                if (pReportdata.Transactions[IDXTItems].GLCode == ParentTag.GLCode)
                                                {

                                                    

                                                    // In Pastel exports, invoice-linked transactions are
                                                    // summarised once per invoice. Other transactions
                                                    // are routed by type: payment first, then expense,
                                                    // then the rest.
                                                    if (pReportdata.Transactions[IDXTItems].InvoiceID > 0 && AccountingType == ReportAccountingType.Pastel)
                                                    {
                                                        if (listInvOrders!=null && listInvOrders.Count>0 &&  listInvOrders.Contains(pReportdata.Transactions[IDXTItems].InvoiceID))
                                                        {
                                                            // Under a payment parent, a transaction whose
                                                            // deposit classification differs from the parent's
                                                            // is skipped. The classification is made against the
                                                            // balances' close date.
                                                            if (ParentTag.IsPayment && ParentTag.IsDeposit != SdlAccountingExports.IsDeposit(pReportdata.Transactions[IDXTItems], pReportdata.Balances.CloseDate))
                                                            {
                                                                continue;
                                                            }
                                                            // The first transaction seen for an invoice triggers
                                                            // the invoice total; later transactions of the same
                                                            // invoice add nothing.
                                                            if (!listInvoices.Contains(pReportdata.Transactions[IDXTItems].InvoiceID))
                                                            {
                                                                listInvoices.Add(pReportdata.Transactions[IDXTItems].InvoiceID);
                                                                decimal decIncl;
                                                                decimal decTax;
                                                                // getBalances receives the GL code, the invoice, the
                                                                // parent's payment, deposit, expense and
                                                                // ExcludeOthers flags, the parsed tax rate and the
                                                                // export data. It hands back the tax-inclusive total
                                                                // and the tax through the out parameters.
                                                                getBalances(pReportdata.Transactions[IDXTItems].GLCode, pReportdata.Transactions[IDXTItems].InvoiceID, ParentTag.IsPayment, ParentTag.IsDeposit, tmpTax, out decIncl, out decTax, ParentTag.IsExpense, ParentTag.ExcludeOthers, pReportdata);
                                                                // An invoice whose inclusive total is zero gets no
                                                                // row, but it stays in listInvoices, so it is not
                                                                // retried.
                                                                if (decIncl!=0)
                                                                {
                                                                    if(AccountingType== ReportAccountingType.Pastel)
                                                                    {
                                                                        // AdjustNegativeAmount flips the sign of both
                                                                        // figures. The debit/credit column chosen below
                                                                        // still uses the sign of the transaction's original
                                                                        // Amount.
                                                                        if(pReportdata.Transactions[IDXTItems].AdjustNegativeAmount)
                                                                        {
                                                                            decIncl *= -1;
                                                                            decTax *= -1;
                                                                        }
                                                                    }
                                                                    NewItem = new TrailBalanceRow();
                                                                    // The label is the invoice ID, " - ", and the
                                                                    // invoice date as dd/MM/yyyy. For example, invoice
                                                                    // 1043 gives "1043 - " followed by its date.
                                                                    NewItem.Debtor = pReportdata.Transactions[IDXTItems].InvoiceID + " - " + pReportdata.Transactions[IDXTItems].InvoiceDate.ToString("dd/MM/yyyy");
                                                                    // The child tag copies the parent's filters plus the
                                                                    // invoice ID, so the row can be drilled into again.
                                                                    NewTag = new TagStruct();
                                                                    NewTag.GLCode = ParentTag.GLCode;
                                                                    NewTag.InvoiceID = pReportdata.Transactions[IDXTItems].InvoiceID;
                                                                    // Invoice rows are flagged as payments only when the
                                                                    // transaction has a payment type; the deposit flag
                                                                    // then comes from the parent.
                                                                    if (pReportdata.Transactions[IDXTItems].PaymentTypeID > 0)
                                                                    {
                                                                        NewTag.IsPayment = true;
                                                                        NewTag.IsDeposit = ParentTag.IsDeposit;
                                                                    }
                                                                    NewTag.ExcludeOthers = ParentTag.ExcludeOthers;
                                                                    NewTag.IsExpense = ParentTag.IsExpense;
                                                                    // The tag stores the parsed parent rate, not the
                                                                    // transaction's own rate.
                                                                    NewTag.TaxPercentage = tmpTax;
                                                                    NewItem.Tag = NewTag;
                                                                    NewItem.GLCode = pReportdata.Transactions[IDXTItems].GLCode.ToString();
                                                                    NewItem.GLDescription = pReportdata.Transactions[IDXTItems].GLDescription.ToString();

                                                                    NewItem.Folio = string.Empty;

                                                                    NewItem.EffectiveDate = string.Empty;
                                                                    NewItem.BankDate = string.Empty;
                                                                    NewItem.CaptureDate = string.Empty;

                                                                    // Exclusive amount is derived as inclusive minus
                                                                    // tax. For example, incl 115 and tax 15 give excl
                                                                    // 100.
                                                                    NewItem.ExclTax = formatStringForDayEnd(decIncl - decTax);
                                                                    NewItem.Tax =  formatStringForDayEnd(decTax);
                                                                    NewItem.InclTax = formatStringForDayEnd(decIncl);
                                                                    NewItem.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(tmpTax));

                                                                    // The sign of this transaction's Amount picks the
                                                                    // column, not the sign of the invoice total. For
                                                                    // example, Amount 115 puts the figure in CR with DR
                                                                    // blank, and Amount -115 puts it in DR.
                                                                    if (pReportdata.Transactions[IDXTItems].Amount > 0)
                                                                    {
                                                                        NewItem.TrailBalanceDR = string.Empty;
                                                                        NewItem.TrailBalanceCR = formatStringForDayEnd(decIncl);
                                                                    }
                                                                    else
                                                                    {
                                                                        NewItem.TrailBalanceDR = formatStringForDayEnd(decIncl);
                                                                    }

                                                                    // The row type is chosen in order: a payment type
                                                                    // wins over an expense type, and a transaction with
                                                                    // neither is marked Excl.
                                                                    if (pReportdata.Transactions[IDXTItems].PaymentTypeID > 0)
                                                                        NewItem.TransTypeID = tranType.Payment;
                                                                    else if (pReportdata.Transactions[IDXTItems].ExpenseTypeID > 0)
                                                                        NewItem.TransTypeID = tranType.Expense;
                                                                    else
                                                                        NewItem.TransTypeID = tranType.Excl;

                                                                    // The drop-down name and GL code mirror the row's
                                                                    // Debtor and GLCode.
                                                                    NewItem.SubRowDropDownName = NewItem.Debtor;
                                                                    NewItem.SubRowDropDownGLCode = NewItem.GLCode;
                                                                    items.Add(NewItem);




                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (pReportdata.Transactions[IDXTItems].PaymentTypeID > 0)
                                                    {
                                                        // A payment transaction gives a row only under a
                                                        // payment parent whose deposit flag matches the
                                                        // transaction's classification at the close date;
                                                        // otherwise it is skipped silently.
                                                        if (ParentTag.IsPayment && ParentTag.IsDeposit == SdlAccountingExports.IsDeposit(pReportdata.Transactions[IDXTItems], pReportdata.Balances.CloseDate))
                                                        {

                                                            // Payments are not aggregated: each matching payment
                                                            // transaction gives its own row with its own amount.
                                                            decimal decTrx = pReportdata.Transactions[IDXTItems].Amount;
                                                            if (AccountingType == ReportAccountingType.Pastel)
                                                            {
                                                                if (pReportdata.Transactions[IDXTItems].AdjustNegativeAmount)
                                                                {
                                                                    decTrx *= -1;
                                                                }
                                                            }



                                                            tmpFolio = string.Empty;

                                                            // The folio shows the reservation ID when it is
                                                            // positive and is empty otherwise.
                                                            if (pReportdata.Transactions[IDXTItems].ReservationID > 0)
                                                            {
                                                                tmpFolio = pReportdata.Transactions[IDXTItems].ReservationID.ToString();
                                                            }



                                                            // The debtor code defaults to the export's debtor.
                                                            // Under a deposit parent it is replaced by the
                                                            // active venue's Pastel deposit code when a venue is
                                                            // active and the code is not empty.
                                                            string tmpCode = pReportdata.Balances.Debtor;
                                                            if (ParentTag.IsDeposit)
                                                            {

                                                                var ven = GarletorCache.ActiveVenue;
                                                                if (ven != null && !string.IsNullOrEmpty(ven.PastelGLDepositCode))
                                                                {
                                                                    tmpCode = ven.PastelGLDepositCode;
                                                                }
                                                            }
                                                            NewItem = new TrailBalanceRow();
                                                            NewItem.Debtor = tmpCode;
                                                            NewTag = new TagStruct();
                                                            NewTag.GLCode = ParentTag.GLCode;
                                                            NewTag.TransactionID = pReportdata.Transactions[IDXTItems].TransactionID;
                                                            NewTag.ReservationID = pReportdata.Transactions[IDXTItems].ReservationID;
                                                            NewTag.AccountID = pReportdata.Transactions[IDXTItems].AccountID;
                                                            NewTag.IsPayment = true;
                                                            // Recomputed from the transaction; after the check
                                                            // above it equals the parent's deposit flag.
                                                            NewTag.IsDeposit = SdlAccountingExports.IsDeposit(pReportdata.Transactions[IDXTItems], pReportdata.Balances.CloseDate);
                                                            NewItem.Tag = NewTag;
                                                            NewItem.GLCode = pReportdata.Transactions[IDXTItems].GLCode;
                                                            NewItem.GLDescription = pReportdata.Transactions[IDXTItems].Description;
                                                            NewItem.Folio = tmpFolio;
                                                            // Effective, bank and capture (created) dates are
                                                            // all shown as dd/MM/yyyy.
                                                            NewItem.EffectiveDate = pReportdata.Transactions[IDXTItems].EffectiveDate.ToString("dd/MM/yyyy");
                                                            NewItem.BankDate = pReportdata.Transactions[IDXTItems].BankDate.ToString("dd/MM/yyyy");
                                                            NewItem.CaptureDate = pReportdata.Transactions[IDXTItems].CreatedDate.ToString("dd/MM/yyyy");

                                                            // Payment rows leave the tax breakdown blank; only
                                                            // the DR or CR column carries the amount.
                                                            NewItem.ExclTax = string.Empty;
                                                            NewItem.Tax = string.Empty;
                                                            NewItem.InclTax = string.Empty;
                                                            NewItem.TaxPercentage = string.Empty;

                                                            if (pReportdata.Transactions[IDXTItems].Amount > 0)
                                                            {
                                                                NewItem.TrailBalanceDR = string.Empty;
                                                                NewItem.TrailBalanceCR = formatStringForDayEnd(decTrx);
                                                            }
                                                            else
                                                            {
                                                                NewItem.TrailBalanceDR = formatStringForDayEnd(decTrx);
                                                            }

                                                            NewItem.TransTypeID = tranType.Payment;
                                                            NewItem.SubRowDropDownName = NewItem.Debtor;
                                                            NewItem.SubRowDropDownGLCode = NewItem.GLCode;
                                                            items.Add(NewItem);
                                                        }
                                                    }
                                                    else if (pReportdata.Transactions[IDXTItems].ExpenseTypeID > 0)
                                                    {
                                                        // Expense transactions give rows only under an
                                                        // expense parent.
                                                        if (ParentTag.IsExpense)
                                                        {


                                                            tmpFolio = string.Empty;

                                                            if (pReportdata.Transactions[IDXTItems].ReservationID > 0)
                                                            {
                                                                tmpFolio = pReportdata.Transactions[IDXTItems].ReservationID.ToString();
                                                            }

                                                            // When the parent shows no tax rate, every expense
                                                            // transaction on this GL code gets a row. Such a row
                                                            // shows only the inclusive amount, and its tag takes
                                                            // the transaction's own rate.
                                                            if (pItem.TaxPercentage == null || string.IsNullOrEmpty(pItem.TaxPercentage))
                                                            {

                                                                var decIncl= pReportdata.Transactions[IDXTItems].Amount;
                                                                if (AccountingType == ReportAccountingType.Pastel)
                                                                {
                                                                    if (pReportdata.Transactions[IDXTItems].AdjustNegativeAmount)
                                                                    {
                                                                        decIncl *= -1;
                                                                    }
                                                                }
                                                                
                                                                NewItem = new TrailBalanceRow();
                                                                NewItem.Debtor = pReportdata.Balances.Debtor;
                                                                NewTag = new TagStruct();
                                                                NewTag.GLCode = ParentTag.GLCode;
                                                                NewTag.TransactionID = pReportdata.Transactions[IDXTItems].TransactionID;
                                                                NewTag.ReservationID = pReportdata.Transactions[IDXTItems].ReservationID;
                                                                NewTag.AccountID = pReportdata.Transactions[IDXTItems].AccountID;
                                                                NewTag.ExcludeOthers = ParentTag.ExcludeOthers;
                                                                NewTag.IsExpense = ParentTag.IsExpense;
                                                                NewTag.TaxPercentage = pReportdata.Transactions[IDXTItems].TaxPercentage;
                                                                NewItem.Tag = NewTag;
                                                                NewItem.GLCode = pReportdata.Transactions[IDXTItems].GLCode;
                                                                NewItem.GLDescription = pReportdata.Transactions[IDXTItems].Description;
                                                                NewItem.Folio = tmpFolio;
                                                                NewItem.EffectiveDate = pReportdata.Transactions[IDXTItems].EffectiveDate.ToString("dd/MM/yyyy");
                                                                NewItem.BankDate = string.Empty;
                                                                NewItem.CaptureDate = pReportdata.Transactions[IDXTItems].CreatedDate.ToString("dd/MM/yyyy");
                                                                NewItem.ExclTax = string.Empty;
                                                                NewItem.Tax = string.Empty;
                                                                NewItem.InclTax = formatStringForDayEnd(decIncl);
                                                                NewItem.TaxPercentage = string.Empty;

                                                                if (pReportdata.Transactions[IDXTItems].Amount > 0)
                                                                {
                                                                    NewItem.TrailBalanceDR = string.Empty;
                                                                    NewItem.TrailBalanceCR = formatStringForDayEnd(decIncl);
                                                                }
                                                                else
                                                                {
                                                                    NewItem.TrailBalanceDR = formatStringForDayEnd(decIncl);
                                                                }

                                                                NewItem.TransTypeID = tranType.Expense;
                                                                // Unlike the other row kinds, this row leaves the
                                                                // drop-down name and GL code fields unset.
                                                                items.Add(NewItem);

                                                            }
                                                            else if (pReportdata.Transactions[IDXTItems].TaxPercentage == Tag.TaxPercentage)
                                                            {

                                                                var decIncl = pReportdata.Transactions[IDXTItems].Amount;
                                                                var decTax = pReportdata.Transactions[IDXTItems].TaxAmount;
                                                                if (AccountingType == ReportAccountingType.Pastel)
                                                                {
                                                                    if (pReportdata.Transactions[IDXTItems].AdjustNegativeAmount)
                                                                    {
                                                                        decIncl *= -1;
                                                                        decTax *= -1;
                                                                    }
                                                                }
                                                                
                                                                NewItem = new TrailBalanceRow();
                                                                NewItem.Debtor = pReportdata.Balances.Debtor;
                                                                NewTag = new TagStruct();
                                                                NewTag.GLCode = ParentTag.GLCode;
                                                                NewTag.TransactionID = pReportdata.Transactions[IDXTItems].TransactionID;
                                                                NewTag.ReservationID = pReportdata.Transactions[IDXTItems].ReservationID;
                                                                NewTag.AccountID = pReportdata.Transactions[IDXTItems].AccountID;
                                                                NewTag.TaxPercentage = pReportdata.Transactions[IDXTItems].TaxPercentage;
                                                                NewItem.Tag = NewTag;
                                                                NewItem.GLCode = pReportdata.Transactions[IDXTItems].GLCode;
                                                                NewItem.GLDescription = pReportdata.Transactions[IDXTItems].Description;
                                                                NewItem.Folio = tmpFolio;
                                                                NewItem.EffectiveDate = pReportdata.Transactions[IDXTItems].EffectiveDate.ToString("dd/MM/yyyy");
                                                                NewItem.BankDate = string.Empty;
                                                                NewItem.CaptureDate = pReportdata.Transactions[IDXTItems].CreatedDate.ToString("dd/MM/yyyy");

                                                                // Same split as invoice rows: an Amount of 230 with
                                                                // TaxAmount 30 shows excl 200, tax 30, incl 230.
                                                                NewItem.ExclTax = formatStringForDayEnd(decIncl - decTax);
                                                                NewItem.Tax = formatStringForDayEnd(decTax);
                                                                NewItem.InclTax = formatStringForDayEnd(decIncl);
                                                                NewItem.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(pReportdata.Transactions[IDXTItems].TaxPercentage));

                                                                if (pReportdata.Transactions[IDXTItems].Amount > 0)
                                                                {
                                                                    NewItem.TrailBalanceDR = string.Empty;
                                                                    NewItem.TrailBalanceCR = formatStringForDayEnd(decIncl);
                                                                }
                                                                else
                                                                {
                                                                    NewItem.TrailBalanceDR = formatStringForDayEnd(decIncl);
                                                                }
                                                                NewItem.TransTypeID = tranType.Expense;
                                                                NewItem.SubRowDropDownName = NewItem.Debtor;
                                                                NewItem.SubRowDropDownGLCode = NewItem.GLCode;
                                                                items.Add(NewItem);


                                                            }


                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Transactions with neither a payment nor an expense
                                                        // type give rows only under a non-expense parent,
                                                        // and only when their tax rate equals the tag's
                                                        // rate.
                                                        if (!(ParentTag.IsExpense))
                                                        {
                                                            if (pReportdata.Transactions[IDXTItems].TaxPercentage == Tag.TaxPercentage)
                                                            {

                                                                tmpFolio = string.Empty;

                                                                if (pReportdata.Transactions[IDXTItems].ReservationID > 0)
                                                                {
                                                                    tmpFolio = pReportdata.Transactions[IDXTItems].ReservationID.ToString();
                                                                }



                                                                NewItem = new TrailBalanceRow();
                                                                NewItem.Debtor = pReportdata.Balances.Debtor;
                                                                NewTag = new TagStruct();
                                                                NewTag.GLCode = ParentTag.GLCode;
                                                                NewTag.TransactionID = pReportdata.Transactions[IDXTItems].TransactionID;
                                                                NewTag.ReservationID = pReportdata.Transactions[IDXTItems].ReservationID;
                                                                NewTag.AccountID = pReportdata.Transactions[IDXTItems].AccountID;
                                                                NewTag.TaxPercentage = pReportdata.Transactions[IDXTItems].TaxPercentage;
                                                                NewItem.Tag = NewTag;
                                                                NewItem.GLCode = pReportdata.Transactions[IDXTItems].GLCode;
                                                                NewItem.GLDescription = pReportdata.Transactions[IDXTItems].Description;
                                                                NewItem.Folio = tmpFolio;
                                                                NewItem.EffectiveDate = pReportdata.Transactions[IDXTItems].EffectiveDate.ToString("dd/MM/yyyy");
                                                                NewItem.BankDate = string.Empty;
                                                                NewItem.CaptureDate = pReportdata.Transactions[IDXTItems].CreatedDate.ToString("dd/MM/yyyy");
                                                                // These figures come straight from the transaction;
                                                                // no AdjustNegativeAmount sign flip is applied in
                                                                // this branch.
                                                                NewItem.ExclTax = formatStringForDayEnd(pReportdata.Transactions[IDXTItems].Amount - pReportdata.Transactions[IDXTItems].TaxAmount);
                                                                NewItem.Tax = formatStringForDayEnd(pReportdata.Transactions[IDXTItems].TaxAmount);
                                                                NewItem.InclTax = formatStringForDayEnd(pReportdata.Transactions[IDXTItems].Amount);
                                                                NewItem.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(pReportdata.Transactions[IDXTItems].TaxPercentage));

                                                                if (pReportdata.Transactions[IDXTItems].Amount > 0)
                                                                {
                                                                    NewItem.TrailBalanceDR = string.Empty;
                                                                    NewItem.TrailBalanceCR = formatStringForDayEnd(pReportdata.Transactions[IDXTItems].Amount);
                                                                }
                                                                else
                                                                {
                                                                    NewItem.TrailBalanceDR = formatStringForDayEnd(pReportdata.Transactions[IDXTItems].Amount);
                                                                }

                                                                NewItem.TransTypeID = tranType.Excl;
                                                                NewItem.SubRowDropDownName = NewItem.Debtor;
                                                                NewItem.SubRowDropDownGLCode = NewItem.GLCode;
                                                                items.Add(NewItem);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Supplier branch: one row per distinct supplier name in
                                        // GRVInvoices, in order of first appearance.
                                        List<string> supplierNamesList = new List<string>();
                                        //Suppliers
                                        if (pReportdata.GRVInvoices != null && pReportdata.GRVInvoices.Count > 0)
                                        {
                                            for (int IDXGRVInv = 0; IDXGRVInv < pReportdata.GRVInvoices.Count; IDXGRVInv++)
                                            {
                                                if (!(supplierNamesList.Contains(pReportdata.GRVInvoices[IDXGRVInv].SupplierName)))
                                                {
                                                    supplierNamesList.Add(pReportdata.GRVInvoices[IDXGRVInv].SupplierName);
                                                    decimal decExcl = new decimal();
                                                    decimal decTax = new decimal();
                                                    // The parent's Debtor text chooses which balance
                                                    // call runs. The tests run in this order and the
                                                    // first match wins. When nothing matches, both
                                                    // totals stay zero and no row is added.
                                                    if (pItem.Debtor.Contains("General Expenses"))
                                                    {

                                                        getGRVBalances(true, false, pReportdata.GRVInvoices[IDXGRVInv].SupplierName, out decExcl, out decTax, pReportdata.GRVInvoices, null);
                                                    }
                                                    else if (pItem.Debtor.Contains("C.O.S."))
                                                    {

                                                        // The EXCL test is case-insensitive because the text
                                                        // is upper-cased first, while the "C.O.S." match
                                                        // itself is case-sensitive.
                                                        getGRVBalances(false, (pItem.Debtor.ToUpper().Contains("EXCL")), pReportdata.GRVInvoices[IDXGRVInv].SupplierName, out decExcl, out decTax, pReportdata.GRVInvoices, null);
                                                    }
                                                    else if (pItem.Debtor.Contains("Delivery Fee"))
                                                    {
                                                        // Delivery-fee and discount totals use the
                                                        // getGRVBalances overload that takes the invoice
                                                        // list before the out parameters.
                                                        getGRVBalances(true, false, pReportdata.GRVInvoices[IDXGRVInv].SupplierName, pReportdata.GRVInvoices, out decExcl, out decTax);
                                                    }
                                                    else if (pItem.Debtor.Contains("Discount"))
                                                    {
                                                        getGRVBalances(false, true, pReportdata.GRVInvoices[IDXGRVInv].SupplierName, pReportdata.GRVInvoices, out decExcl, out decTax);
                                                    }
                                                    


                                                    // A supplier whose exclusive total is zero gets no
                                                    // row, even when its tax is not zero.
                                                    if (decExcl != 0)
                                                    {
                                                        NewItem = new TrailBalanceRow();
                                                        NewItem.Debtor = string.Empty;
                                                        NewTag = new TagStruct();
                                                        NewTag.GLCode = mSuppliersGLCode;
                                                        NewTag.SupplierName = pReportdata.GRVInvoices[IDXGRVInv].SupplierName;
                                                        // Parent records the parent row's Debtor text, so a
                                                        // later drill-down can repeat the same balance
                                                        // selection.
                                                        NewTag.Parent = pItem.Debtor;
                                                        NewItem.Tag = NewTag;
                                                        NewItem.GLCode = string.Empty;
                                                        NewItem.GLDescription = pReportdata.GRVInvoices[IDXGRVInv].SupplierName;
                                                        NewItem.Folio = string.Empty;
                                                        NewItem.EffectiveDate = string.Empty;
                                                        NewItem.BankDate = string.Empty;
                                                        NewItem.CaptureDate = string.Empty;
                                                        NewItem.ExclTax = string.Empty;
                                                        NewItem.Tax = string.Empty;
                                                        NewItem.InclTax = string.Empty;
                                                        NewItem.TaxPercentage = string.Empty;
                                                        // Tax is blanked above with the other breakdown
                                                        // columns and then set here, so the final Tax column
                                                        // holds decTax.
                                                        NewItem.Tax = formatStringForDayEnd(decTax);

                                                        // The sign of the exclusive total picks the column:
                                                        // positive goes to CR, zero cannot occur here, and
                                                        // negative goes to DR.
                                                        if (decExcl > 0)
                                                        {
                                                            NewItem.TrailBalanceDR = string.Empty;
                                                            NewItem.TrailBalanceCR = formatStringForDayEnd(decExcl);
                                                        }
                                                        else
                                                        {
                                                            NewItem.TrailBalanceDR = formatStringForDayEnd(decExcl);
                                                        }

                                                        // The drop-down name comes from the parent's Debtor,
                                                        // not from this row's Debtor, which stays empty.
                                                        NewItem.SubRowDropDownName = pItem.Debtor;
                                                        NewItem.SubRowDropDownGLCode = NewItem.GLCode;
                                                        items.Add(NewItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }

                        }

                    }



                }
                

            }
            catch (Exception)
            {

                // Rethrows with the original stack trace, so callers see the underlying failure.
                throw;
            }
            

            // Returns the rows together with the export data, which may have been reloaded above.
            return (items, pReportdata);
        }


        /// <summary>
        /// Returns null when the export has no transactions, and otherwise a list that may be
        /// empty. A transaction matches when it belongs to the reconciliation or is a reversal, has
        /// a positive ProductID, and its GL code and tax rate equal the arguments exactly.
        /// </summary>
        private static List<AccountingTransStruct> getProductTransactions(string pSelectedGLCode, double pTax, AccountingExportStruct reportdata, int pReconID)
        {
            if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
            {
                return reportdata.Transactions.Where(T => (T.ReconID == pReconID|| T.IsReversal) && T.ProductID > 0 && pSelectedGLCode==T.GLCode && pTax==T.TaxPercentage).ToList();
            }
            return null;
        }

        /// <summary>
        /// Same filter as the product helper but keyed on a positive LevyID; returns null when
        /// there are no transactions at all.
        /// </summary>
        private static List<AccountingTransStruct> getLevyTransactions(string pSelectedGLCode, double pTax, AccountingExportStruct reportdata, int pReconID)
        {
            if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
            {
                return reportdata.Transactions.Where(T => (T.ReconID == pReconID|| T.IsReversal) && T.LevyID > 0 && pSelectedGLCode == T.GLCode && pTax == T.TaxPercentage).ToList();
            }
            return null;
        }



        /// <summary>
        /// Same filter keyed on a positive ExpenseTypeID, with expense type 24 excluded; returns
        /// null when there are no transactions.
        /// </summary>
        private static List<AccountingTransStruct> getExpenseTransactions(string pSelectedGLCode, double pTax, AccountingExportStruct reportdata, int pReconID)
        {
            if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
            {
                return reportdata.Transactions.Where(T => (T.ReconID == pReconID|| T.IsReversal) && T.ExpenseTypeID > 0 && T.ExpenseTypeID!=24 && pSelectedGLCode == T.GLCode && pTax == T.TaxPercentage).ToList();
            }
            return null;
        }


        /// <summary>
        /// Payment filter: a positive PaymentTypeID, a matching GL code, and a deposit
        /// classification at the balances' close date equal to pIsDeposits. Only the Value of pTax
        /// is compared with the rate; its Key is not read. Returns null when there are no
        /// transactions.
        /// </summary>
        private static List<AccountingTransStruct> getPaymentTransactions(string pSelectedGLCode, bool pIsDeposits,KeyValuePair<int,double> pTax, AccountingExportStruct reportdata, int pReconID)
        {
            if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
            {
               return reportdata.Transactions.Where(T => (T.ReconID == pReconID|| T.IsReversal) && T.PaymentTypeID>0 &&  pSelectedGLCode == T.GLCode && pIsDeposits ==SdlAccountingExports.IsDeposit(T,reportdata.Balances.CloseDate) && pTax.Value == T.TaxPercentage).ToList();
            }
            return null;
        }
    }
}
