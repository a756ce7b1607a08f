/*
 * Builds the printable day-end accounting summary for one period: header labels, an ordered list
 * of rows and a set of running totals. The transactions are first split into subsets: sales,
 * accommodation sales, levies, expenses, credit notes and payment-like entries. Those subsets are
 * then walked once per revenue centre. For each GL code and tax pair, the balance helpers of this
 * partial class supply a figure, and headings, detail rows, subtotals and blank spacers are
 * appended in a fixed order. Grand totals follow the loop, then a supplier block built from
 * goods-received invoices and credit notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using System.Data;
using System.Data.SqlClient;
using DatabaseHandlers;
using KeyValuePair = System.Collections.Generic.KeyValuePair<int, double>;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Builds the summary model for the recon range pStartReconID to pReconID. pReportData must
        /// carry Balances; Transactions, GRVInvoices and GRVCreditNotes may be null or empty. With
        /// pDisplayRevCentres false, every section is built in one pass with no revenue-centre
        /// header. With it true, each POS revenue centre gets its own header, sections and closing
        /// total. The returned model holds the same pReportData, whose transaction list may have
        /// been changed in place for reversals.
        /// </summary>
        public static Infrastructure.Common.Structs.AccountingSummaryExportModel AccountingSummaryExportPrintReport(Infrastructure.Common.Structs.AccountingExportStruct pReportData, int pStartReconID, int pReconID, Infrastructure.Common.Enums.ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            // Rows is the ordered output. Every heading, detail line, subtotal and blank spacer is
            // appended here, so the order of the Add calls below is the printed order. Moving a
            // block moves its rows in the report.
            List<Infrastructure.Common.Structs.AccountingSummaryExportRow> Rows = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
            // Row and tag are reused scratch variables: each new row is built in them and then
            // added, so a row must be finished before the next new call replaces it.
            Infrastructure.Common.Structs.AccountingSummaryExportRow Row;
            Infrastructure.Common.Structs.AccountingSummaryExportLabel Labels;
            // Totals collects figures for the caller next to the printable rows. Some of its
            // fields are added to on every revenue-centre pass and others are assigned, so for
            // those a later pass replaces an earlier value.
            Infrastructure.Common.Structs.AccountingSummaryExportTotals Totals = new Infrastructure.Common.Structs.AccountingSummaryExportTotals();
            // VATZAmt sums only the tax of the Other section, which is built for customer-invoice
            // reports. It feeds the tax column of the Grand Total Other row, whose exclusive
            // figure is Totals.OtherTotal minus this amount.
            Decimal VATZAmt = 0;

            try
            {
                // Labels are filled before any transaction is looked at, so a period with nothing
                // to report still returns its balances, dates and recon numbers.
                Labels = new Infrastructure.Common.Structs.AccountingSummaryExportLabel();

                Labels.OpenBalanceLabel = formatStringForDayEnd(pReportData.Balances.OpeningBalance);
                Labels.CloseBalanceLabel = formatStringForDayEnd(pReportData.Balances.ClosingBalance);
                // These dates print as a two-digit day, an abbreviated month name and a four-digit
                // year. DateTime.ToString takes the month name from the current culture.
                Labels.CloseDateLabel = pReportData.Balances.CloseDate.ToString("dd MMM yyyy");
                Labels.FromDateLabel= pReportData.Balances.FromDate.ToString("dd MMM yyyy");

                // For journal-entry reports a recon ID of -2 is shown as 0 in the label only. The
                // raw pStartReconID and pReconID, not these adjusted copies, are what the filters
                // and balance helpers below receive.
                var endRecon = pReconID;
                if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.JournalEntry && endRecon == -2)
                    endRecon = 0;
                var startRecon = pStartReconID;
                if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.JournalEntry && startRecon == -2)
                    startRecon = 0;
                // The label shows a range only when the two ends differ. Example: start 5 and end
                // 9 give "5 - 9", and start 9 and end 9 give "9". A journal-entry report with
                // start -2 and end 7 gives "0 - 7".
                Labels.CloseNoLabel = (startRecon != endRecon ? startRecon.ToString() + " - " : String.Empty) + endRecon.ToString();

                // Without at least one transaction or one goods-received invoice, only the labels
                // come back, with empty Rows and default Totals. Goods-received credit notes alone
                // do not open this branch, so the supplier block at the end also needs one of the
                // other two lists.
                if ((pReportData.Transactions != null && pReportData.Transactions.Count > 0) || (pReportData.GRVInvoices != null && pReportData.GRVInvoices.Count > 0))
                {
                    // venue is read once here. Inside the deposit loops it is read again from
                    // GarletorCache only while it is still null, and it supplies the deposit GL
                    // code shown as debtor.
                    var venue = GarletorCache.ActiveVenue;

                    // TaxList holds each distinct pair of tax ID and tax percentage found on the
                    // transactions. Every sales, levy, expense and credit-note GL code is queried
                    // once per pair, so one GL code sold at two rates gives two rows.
                    List<KeyValuePair> TaxList = new List<KeyValuePair>();
                    var Invoices = new List<int>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        // One pass over all transactions collects the tax pairs and updates
                        // reversal flags. It must run before the subsets below are filtered, so
                        // they see the updated flags.
                        for (int i = 0; i < pReportData.Transactions.Count; i++)
                        {
                            // A pair is added unless an existing entry matches both its ID and its
                            // percentage. So the same tax ID at 15 and at 14 percent gives two
                            // entries, while a second 15 percent transaction with that ID adds
                            // nothing.
                            if (!TaxList.Any(K => K.Key == pReportData.Transactions[i].TaxID && K.Value == pReportData.Transactions[i].TaxPercentage))
                                TaxList.Add(new KeyValuePair(pReportData.Transactions[i].TaxID, pReportData.Transactions[i].TaxPercentage));

                            if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && pReportData.Transactions[i].InvoiceID > 0)
                                if (!Invoices.Contains(pReportData.Transactions[i].InvoiceID))
                                    Invoices.Add(pReportData.Transactions[i].InvoiceID);

                            // A reversal is marked as reversing a deposit when it belongs to a
                            // reservation (ReservationID above zero) and its effective date falls
                            // after the previous close date. Other reversals get the flag set to
                            // false.
                            if (pReportData.Transactions[i].IsReversal)
                            {
                                // The element is copied out, changed and stored back by index, so
                                // the change is kept even if the element type is a value type. The
                                // list is the caller's own object, so the caller's transactions
                                // change too.
                                var t = pReportData.Transactions[i];
                                t.OrigTranIsDeposit = t.ReservationID > 0 && t.EffectiveDate > pReportData.Balances.PrevCloseDate;
                                pReportData.Transactions[i] = t;
                            }
                        }
                    }
                    // With no transactions, for example when only goods-received invoices are
                    // present, this single zero entry makes each per-tax loop run once instead of
                    // not at all.
                    if (TaxList.Count <= 0)
                        TaxList.Add(new KeyValuePair(0,0));

                    // Revenues always starts with the Unspecified entry, ID -1. When
                    // pDisplayRevCentres is false it is the only entry, so the main loop runs once
                    // and none of its PosRevenueID checks apply. When true, the cached revenue
                    // centres follow it, and each gets its own pass.
                    List<Infrastructure.Common.Models.SdlLookupElement> Revenues = new List< Infrastructure.Common.Models.SdlLookupElement>() { new Infrastructure.Common.Models.SdlLookupElement() { ID = -1, name = "Unspecified" } };
                    if (pDisplayRevCentres)
                        Revenues.AddRange(GarletorCache.LuLookupPOSRevenueIDs.List);

                    // These per-section buffers are refilled on each revenue-centre pass. They are
                    // copied into Rows only after the pass knows which sections have content,
                    // which lets headings and totals for empty sections be left out.
                    List<Infrastructure.Common.Structs.AccountingSummaryExportRow> RowsSales = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                    List<Infrastructure.Common.Structs.AccountingSummaryExportRow> RowsSalesP = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                    List<Infrastructure.Common.Structs.AccountingSummaryExportRow> RowsSalesR = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                    List<Infrastructure.Common.Structs.AccountingSummaryExportRow> RowsSalesL = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                    List<Infrastructure.Common.Structs.AccountingSummaryExportRow> RowsExpenses = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                    List<Infrastructure.Common.Structs.AccountingSummaryExportRow> RowsCreditNotes = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                    List<Infrastructure.Common.Structs.AccountingSummaryExportRow> RowsPayments = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                    List<Infrastructure.Common.Structs.AccountingSummaryExportRow> RowsPaymentsR = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();

                    // tag is reused like Row. Each row gets a freshly created tag holding its GL
                    // code, tax pair and section flags, so those values can be read back from the
                    // row.
                    var tag = new Infrastructure.Common.Structs.TagStruct();

                    // GrandTotal and GrandTotalTax add up each pass's sales, levies, returns,
                    // expenses, credit notes and payments made, but not deposits or other
                    // payments. GrandTotalAll is the figure for the final Grand Total row and
                    // receives additions at several points below.
                    Decimal GrandTotal = 0;
                    Decimal GrandTotalTax = 0;
                    Decimal GrandTotalAll = 0;

                    // Non-accommodation sales: transactions that isSales accepts for the recon
                    // range and report type, and whose product SdhProduct.IsAccommodation rejects.
                    // It starts with an empty Details list and is handed on as Totals.SalesData.
                    Infrastructure.Common.Structs.AccountingExportStruct ReportDataSales = new Infrastructure.Common.Structs.AccountingExportStruct()
                    {
                        Balances = pReportData.Balances,
                        Details = new List<Infrastructure.Common.Structs.AccountingExportDetailsStruct>(),
                        Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ? pReportData.Transactions.Where(T => isSales(T, pStartReconID, pReconID, AccountingType) && !SdhProduct.IsAccommodation(T.ProductID)).ToList() : new List<Infrastructure.Common.Structs.AccountingTransStruct>(),
                    };
                    // Accommodation sales: the same isSales test, keeping only accommodation
                    // products, so the two sales subsets do not overlap. addDetails writes into
                    // its Details list, which is why that list is created empty here.
                    Infrastructure.Common.Structs.AccountingExportStruct ReportDataSalesP = new Infrastructure.Common.Structs.AccountingExportStruct()
                    {
                        Balances = pReportData.Balances,
                        Details = new List<Infrastructure.Common.Structs.AccountingExportDetailsStruct>(),
                        Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ? pReportData.Transactions.Where(T => isSales(T, pStartReconID, pReconID, AccountingType) && SdhProduct.IsAccommodation(T.ProductID)).ToList() : new List<Infrastructure.Common.Structs.AccountingTransStruct>(),
                    };
                    // Levy transactions, those with LevyID above zero, taken without the isSales
                    // test. The levy loop applies the recon range, return and type exclusions
                    // itself. No Details list is set because nothing is added to one.
                    Infrastructure.Common.Structs.AccountingExportStruct ReportDataSalesL = new Infrastructure.Common.Structs.AccountingExportStruct()
                    {
                        Balances = pReportData.Balances,
                        Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ? pReportData.Transactions.Where(T => T.LevyID > 0).ToList() : new List<Infrastructure.Common.Structs.AccountingTransStruct>()
                    };
                    // Expense transactions, as isExpense decides from the report type and recon
                    // range. The expense loop therefore needs no recon check of its own.
                    Infrastructure.Common.Structs.AccountingExportStruct ReportDataExpenses = new Infrastructure.Common.Structs.AccountingExportStruct()
                    {
                        Balances = pReportData.Balances,
                        Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ? pReportData.Transactions.Where(T => isExpense(T, AccountingType, pStartReconID, pReconID)).ToList() : new List<Infrastructure.Common.Structs.AccountingTransStruct>()
                    };
                    // Credit-note transactions, those with CreditNoteID above zero, with no recon
                    // or type filter here; the range and type are passed on to getBalances
                    // instead.
                    Infrastructure.Common.Structs.AccountingExportStruct ReportDataCredits = new Infrastructure.Common.Structs.AccountingExportStruct()
                    {
                        Balances = pReportData.Balances,
                        Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ? pReportData.Transactions.Where(T => T.CreditNoteID > 0).ToList() : new List<Infrastructure.Common.Structs.AccountingTransStruct>()
                    };
                    // Payment-like transactions: any with a payment type or marked as a refund.
                    // The deposit, deposit-reversal, other-payment and payments-made loops each
                    // narrow it further. Its Details list gathers the addDetails output handed on
                    // as Totals.PaymentData.
                    Infrastructure.Common.Structs.AccountingExportStruct ReportDataPayments = new Infrastructure.Common.Structs.AccountingExportStruct()
                    {
                        Balances = pReportData.Balances,
                        Details = new List<Infrastructure.Common.Structs.AccountingExportDetailsStruct>(),
                        Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ? pReportData.Transactions.Where(T => T.PaymentTypeID > 0 || T.IsReFund).ToList() : new List<Infrastructure.Common.Structs.AccountingTransStruct>(),
                    };

                    // GLCodes is the de-duplication set for whichever block is running. Every
                    // block resets it first, so a GL code is reported once per block and pass,
                    // triggered by its first qualifying transaction. The balance helpers receive
                    // the whole subset plus the GL code.
                    List<string> GLCodes = new List<string>();
                    // One pass per revenue centre. Everything from here to the end of the loop
                    // appends that centre's sections to Rows in turn, so with several centres the
                    // same section headings repeat under each centre.
                    foreach (var RevCent in Revenues)
                    {
                        // AddedNew records whether this pass printed a revenue-centre header,
                        // which decides whether the closing Total row for the centre is written at
                        // the end of the pass.
                        bool AddedNew = false;

                        // The section buffers and GLCodes start empty on every pass, so rows from
                        // a previous revenue centre are never printed twice.
                        RowsSales = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                        RowsSalesP = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                        RowsSalesR = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                        RowsSalesL = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                        RowsExpenses = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                        RowsCreditNotes = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                        GLCodes = new List<string>();

                        // Per-pass accumulators. Despite the Excl in their names, each holds the
                        // Val the helpers return, which is printed as the tax-inclusive amount;
                        // the exclusive figure is derived as Val minus tax. Plain ExclVal and
                        // TaxVal cover both sales blocks, and the suffixes L, E, CN and R belong
                        // to levies, expenses, credit notes and returns.
                        Decimal TaxVal = 0;
                        Decimal ExclVal = 0;
                        Decimal ExclValL = 0;
                        Decimal ExclValE = 0;
                        Decimal ExclValCN = 0;
                        Decimal ExclValR = 0;
                        Decimal TaxValL = 0;
                        Decimal TaxValE = 0;
                        Decimal TaxValCN = 0;
                        Decimal TaxValR = 0;

                        // Accommodation sales block. It runs before the non-accommodation block
                        // and shares its ExclVal and TaxVal, so both feed the one Sales total.
                        if (ReportDataSalesP.Transactions != null && ReportDataSalesP.Transactions.Count > 0)
                        {
                            GLCodes = new List<string>();
                            for (int r = 0; r < ReportDataSalesP.Transactions.Count; r++)
                            {
                                // With revenue centres on, a transaction belongs only to the pass
                                // whose ID equals its PosRevenueID. A transaction whose
                                // PosRevenueID matches no entry in Revenues is left out of every
                                // pass.
                                if (pDisplayRevCentres && ReportDataSalesP.Transactions[r].PosRevenueID != RevCent.ID)
                                    continue;

                                // Only transactions whose ReturnedDate passes isDateMinValue count
                                // here. The returns block later reads only the non-accommodation
                                // subset, so accommodation transactions failing this test appear
                                // in no sales section.
                                if (isDateMinValue(ReportDataSalesP.Transactions[r].ReturnedDate))
                                {
                                    // The GL code is marked before the tax loop. Even if no tax
                                    // pair yields a balance, the code is not tried again in this
                                    // block for a later transaction.
                                    if (!GLCodes.Contains(ReportDataSalesP.Transactions[r].GLCode))
                                    {
                                        GLCodes.Add(ReportDataSalesP.Transactions[r].GLCode);

                                        for (int l = 0; l < TaxList.Count; l++)
                                        {
                                            decimal Val, TVal;
                                            // getSalesBalances returns whether this GL code has a
                                            // figure for this tax pair, and a row is made only
                                            // then. The sixth argument is false here and true in
                                            // the returns block. The last argument is true only in
                                            // this accommodation block.
                                            if (getSalesBalances(ReportDataSalesP.Transactions[r].GLCode, TaxList[l], out Val, out TVal, ReportDataSalesP, false, RevCent.ID, pDisplayRevCentres, true))
                                            {
                                                // For customer-invoice reports the sign is flipped
                                                // when the triggering transaction has
                                                // AdjustNegativeAmount. That one transaction's flag
                                                // applies to the whole GL and tax total. Example:
                                                // Val 230 and TVal 30 become -230 and -30.
                                                if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && ReportDataSalesP.Transactions[r].AdjustNegativeAmount)
                                                {
                                                    Val *= -1;
                                                    TVal *= -1;
                                                }

                                                ExclVal += Val;
                                                TaxVal += TVal;

                                                // Each detail row carries its source in Tag: revenue
                                                // centre, tax pair, GL code and section flags. The
                                                // date and folio columns stay empty because a row
                                                // stands for a GL total, not one transaction.
                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = pReportData.Balances.Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.PosRevenueID = RevCent.ID;
                                                tag.TaxPercentage = TaxList[l].Value;
                                                tag.TaxID = TaxList[l].Key;
                                                tag.ExcludeOthers = true;
                                                tag.IsExpense = ReportDataSalesP.Transactions[r].ExpenseTypeID > 0;
                                                tag.GLCode = ReportDataSalesP.Transactions[r].GLCode;
                                                tag.IsSalesSection = true;
                                                tag.IsAccom = true;
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataSalesP.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataSalesP.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                // The three amount columns come from the same two
                                                // numbers. Example: Val 115 and TVal 15 fill ExclTax
                                                // from 100, Tax from 15 and InclTax from 115.
                                                Row.ExclTax = formatStringForDayEnd(Val - TVal);
                                                Row.Tax = formatStringForDayEnd(TVal);
                                                Row.InclTax = formatStringForDayEnd(Val);
                                                Row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxList[l].Value));
                                                Row.FontBold = false;
                                                // Accommodation rows with a product go to RowsSales
                                                // and those without to RowsSalesP, which the next
                                                // block also fills. Both lists print under the one
                                                // Sales heading, RowsSales first.
                                                if (ReportDataSalesP.Transactions[r].ProductID > 0)
                                                    RowsSales.Add(Row);
                                                else
                                                    RowsSalesP.Add(Row);
                                                // addDetails records the GL code, amount and tax
                                                // percentage against ReportDataSalesP. It takes the
                                                // data by ref, so any change it makes to the
                                                // variable itself is kept.
                                                addDetails(ref ReportDataSalesP, ReportDataSalesP.Transactions[r].GLCode, Val, TaxList[l].Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Non-accommodation sales that are not returned. GLCodes is reset, so a GL
                        // code already listed under accommodation gets its own row here as well.
                        if (ReportDataSales.Transactions != null && ReportDataSales.Transactions.Count > 0)
                        {
                            GLCodes = new List<string>();
                            for (int r = 0; r < ReportDataSales.Transactions.Count; r++)
                            {
                                if (pDisplayRevCentres && ReportDataSales.Transactions[r].PosRevenueID != RevCent.ID)
                                    continue;

                                if (isDateMinValue(ReportDataSales.Transactions[r].ReturnedDate))
                                {
                                    if (!GLCodes.Contains(ReportDataSales.Transactions[r].GLCode))
                                    {
                                        GLCodes.Add(ReportDataSales.Transactions[r].GLCode);

                                        for (int l = 0; l < TaxList.Count; l++)
                                        {
                                            decimal Val, TVal;
                                            // Same call as the accommodation block except for the
                                            // last argument, which is false here.
                                            if (getSalesBalances(ReportDataSales.Transactions[r].GLCode, TaxList[l], out Val, out TVal, ReportDataSales, false, RevCent.ID, pDisplayRevCentres,false))
                                            {
                                                if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && ReportDataSales.Transactions[r].AdjustNegativeAmount)
                                                {
                                                    Val *= -1;
                                                    TVal *= -1;
                                                }

                                                ExclVal += Val;
                                                TaxVal += TVal;

                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = pReportData.Balances.Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.PosRevenueID = RevCent.ID;
                                                tag.TaxPercentage = TaxList[l].Value;
                                                tag.TaxID = TaxList[l].Key;
                                                tag.ExcludeOthers = true;
                                                tag.IsExpense = ReportDataSales.Transactions[r].ExpenseTypeID > 0;
                                                tag.GLCode = ReportDataSales.Transactions[r].GLCode;
                                                tag.IsSalesSection = true;
                                                tag.IsAccom = false;
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataSales.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataSales.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                Row.ExclTax = formatStringForDayEnd(Val - TVal);
                                                Row.Tax = formatStringForDayEnd(TVal);
                                                Row.InclTax = formatStringForDayEnd(Val);
                                                Row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxList[l].Value));
                                                Row.FontBold = false;
                                                // Every row from this block lands in RowsSalesP,
                                                // whatever its ProductID. Only accommodation rows
                                                // are split by product.
                                                RowsSalesP.Add(Row);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Levy block. It fills RowsSalesL and the L accumulators, which are
                        // printed under their own heading and added into Total Sales.
                        if (ReportDataSalesL.Transactions != null && ReportDataSalesL.Transactions.Count > 0)
                        {
                            GLCodes = new List<string>();
                            for (int r = 0; r < ReportDataSalesL.Transactions.Count; r++)
                            {
                                // Outside customer-invoice reports, a levy must lie in the recon
                                // range, inclusive, unless it is a reversal, which is kept
                                // whatever its recon ID. Example: with range 5 to 9, ReconID 4 is
                                // skipped if not a reversal and kept if it is one.
                                if (AccountingType != Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && (ReportDataSalesL.Transactions[r].ReconID < pStartReconID || ReportDataSalesL.Transactions[r].ReconID > pReconID) && !ReportDataSalesL.Transactions[r].IsReversal)
                                    continue;

                                // Levies exclude returned transactions, those with a payment or
                                // expense type, and GL codes ending in the credit-note suffix.
                                // This loop has no PosRevenueID check; the revenue centre reaches
                                // getBalances only as an argument.
                                if (isDateMinValue(ReportDataSalesL.Transactions[r].ReturnedDate) && ReportDataSalesL.Transactions[r].PaymentTypeID <= 0 && ReportDataSalesL.Transactions[r].ExpenseTypeID <= 0 && !ReportDataSalesL.Transactions[r].GLCode.EndsWith(" (Credit Note)"))
                                {
                                    // LevyID above zero holds for every transaction of this subset
                                    // by construction, so the GL code test is what decides here.
                                    if (ReportDataSalesL.Transactions[r].LevyID > 0 && !GLCodes.Contains(ReportDataSalesL.Transactions[r].GLCode))
                                    {
                                        GLCodes.Add(ReportDataSalesL.Transactions[r].GLCode);
                                        for (int l = 0; l < TaxList.Count; l++)
                                        {
                                            decimal Val, TVal;
                                            // The first flag is false here, since ExpenseTypeID
                                            // was just checked to be zero or less. Compared with
                                            // the credit-note call, the third flag is true instead
                                            // of false, and the flag after the recon range is
                                            // false instead of true.
                                            if (getBalances(ReportDataSalesL.Transactions[r].GLCode, TaxList[l], out Val, out TVal, ReportDataSalesL.Transactions[r].ExpenseTypeID > 0, true, true, ReportDataSalesL, AccountingType, pStartReconID, pReconID, false, RevCent.ID, pDisplayRevCentres))
                                            {
                                                if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && ReportDataSalesL.Transactions[r].AdjustNegativeAmount)
                                                {
                                                    Val *= -1;
                                                    TVal *= -1;
                                                }

                                                // Levy amounts stay apart from sales until Net Sales
                                                // and Total Sales, which add the two together.
                                                ExclValL += Val;
                                                TaxValL += TVal;

                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = pReportData.Balances.Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.PosRevenueID = RevCent.ID;
                                                tag.TaxPercentage = TaxList[l].Value;
                                                tag.TaxID = TaxList[l].Key;
                                                tag.GLCode = ReportDataSalesL.Transactions[r].GLCode;
                                                tag.ExcludeOthers = true;
                                                tag.IsExpense = ReportDataSalesL.Transactions[r].ExpenseTypeID > 0;
                                                // Levy rows have no IsSalesSection or IsAccom flag
                                                // in their tag, unlike the two sales blocks.
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataSalesL.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataSalesL.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                Row.ExclTax = formatStringForDayEnd(Val - TVal);
                                                Row.Tax = formatStringForDayEnd(TVal);
                                                Row.InclTax = formatStringForDayEnd(Val);
                                                Row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxList[l].Value));
                                                Row.FontBold = false;
                                                RowsSalesL.Add(Row);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Returns: non-accommodation sales whose ReturnedDate fails
                        // isDateMinValue. They are queried with the sixth argument true and
                        // totalled separately. Net Sales later adds them with a plus sign, so a
                        // return's sign comes from getSalesBalances and the optional flip below.
                        if (ReportDataSales.Transactions != null && ReportDataSales.Transactions.Count > 0)
                        {
                            GLCodes = new List<string>();
                            for (int r = 0; r < ReportDataSales.Transactions.Count; r++)
                            {
                                if (pDisplayRevCentres && ReportDataSales.Transactions[r].PosRevenueID != RevCent.ID)
                                    continue;

                                if (!isDateMinValue(ReportDataSales.Transactions[r].ReturnedDate))
                                {
                                    if (!GLCodes.Contains(ReportDataSales.Transactions[r].GLCode))
                                    {
                                        GLCodes.Add(ReportDataSales.Transactions[r].GLCode);

                                        for (int l = 0; l < TaxList.Count; l++)
                                        {
                                            decimal Val, TVal;
                                            if (getSalesBalances(ReportDataSales.Transactions[r].GLCode, TaxList[l], out Val, out TVal, ReportDataSales, true, RevCent.ID, pDisplayRevCentres, false))
                                            {
                                                if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && ReportDataSales.Transactions[r].AdjustNegativeAmount)
                                                {
                                                    Val *= -1;
                                                    TVal *= -1;
                                                }

                                                ExclValR += Val;
                                                TaxValR += TVal;

                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = pReportData.Balances.Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.PosRevenueID = RevCent.ID;
                                                tag.TaxPercentage = TaxList[l].Value;
                                                tag.TaxID = TaxList[l].Key;
                                                tag.ExcludeOthers = true;
                                                tag.IsExpense = ReportDataSales.Transactions[r].ExpenseTypeID > 0;
                                                tag.GLCode = ReportDataSales.Transactions[r].GLCode;
                                                // IsReturned marks these rows in the tag. Returns
                                                // get no IsSalesSection flag even though they print
                                                // inside the sales part.
                                                tag.IsReturned = true;
                                                tag.IsAccom = false;
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataSales.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataSales.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                Row.ExclTax = formatStringForDayEnd(Val - TVal);
                                                Row.Tax = formatStringForDayEnd(TVal);
                                                Row.InclTax = formatStringForDayEnd(Val);
                                                Row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxList[l].Value));
                                                Row.FontBold = false;
                                                RowsSalesR.Add(Row);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Expenses are matched to the pass by PosRevenueID only. No recon-range
                        // check is made here, since isExpense already received the range when the
                        // subset was built.
                        if (ReportDataExpenses.Transactions != null && ReportDataExpenses.Transactions.Count > 0)
                        {
                            GLCodes = new List<string>();
                            for (int r = 0; r < ReportDataExpenses.Transactions.Count; r++)
                            {
                                if (pDisplayRevCentres && ReportDataExpenses.Transactions[r].PosRevenueID != RevCent.ID)
                                    continue;

                                if (!GLCodes.Contains(ReportDataExpenses.Transactions[r].GLCode))
                                {
                                    GLCodes.Add(ReportDataExpenses.Transactions[r].GLCode);

                                    // Each GL code is queried once for every tax pair, giving up
                                    // to one row per pair, or two when the split below applies.
                                    for (int l = 0; l < TaxList.Count; l++)
                                    {
                                        Decimal Val = 0;
                                        Decimal TVal = 0;
                                        List<Infrastructure.Common.Structs.BalanceStruct> ItmCol = new List<Infrastructure.Common.Structs.BalanceStruct>();
                                        // For payment type 31 outside customer-invoice reports,
                                        // the GL code is queried twice per tax pair: once with
                                        // IsDeposit false and once with true, both with
                                        // CheckDeposits on. All other cases ask once with
                                        // CheckDeposits off, so one GL code and tax pair can give
                                        // up to two rows.
                                        if (AccountingType != Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && ReportDataExpenses.Transactions[r].PaymentTypeID == 31)
                                        {
                                            ItmCol.Add(new Infrastructure.Common.Structs.BalanceStruct() { GLCode = ReportDataExpenses.Transactions[r].GLCode, Tax = TaxList[l], Transactions = ReportDataExpenses.Transactions, AccountingType = AccountingType, ReconID = pReconID, StartReconID = pStartReconID, IsDeposit = false, CheckDeposits = true, CloseDate = ReportDataExpenses.Balances.CloseDate, PosRevenueID = RevCent.ID });
                                            ItmCol.Add(new Infrastructure.Common.Structs.BalanceStruct() { GLCode = ReportDataExpenses.Transactions[r].GLCode, Tax = TaxList[l], Transactions = ReportDataExpenses.Transactions, AccountingType = AccountingType, StartReconID = pStartReconID, ReconID = pReconID, IsDeposit = true, CheckDeposits = true, CloseDate = ReportDataExpenses.Balances.CloseDate, PosRevenueID = RevCent.ID });
                                        }
                                        else
                                        {
                                            ItmCol.Add(new Infrastructure.Common.Structs.BalanceStruct() { GLCode = ReportDataExpenses.Transactions[r].GLCode, Tax = TaxList[l], Transactions = ReportDataExpenses.Transactions, AccountingType = AccountingType, StartReconID = pStartReconID, ReconID = pReconID, IsDeposit = false, CheckDeposits = false, CloseDate = ReportDataExpenses.Balances.CloseDate, PosRevenueID = RevCent.ID });
                                        }
                                        foreach (var Itm in ItmCol)
                                        {
                                            // getExpenseBalances reads everything it needs from
                                            // the BalanceStruct, including the revenue centre,
                                            // plus the display flag. A false return means no row
                                            // for that query.
                                            if (getExpenseBalances(Itm, out Val, out TVal, pDisplayRevCentres))
                                            {
                                                if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && ReportDataExpenses.Transactions[r].AdjustNegativeAmount)
                                                {
                                                    Val *= -1;
                                                    TVal *= -1;
                                                }

                                                ExclValE += Val;
                                                TaxValE += TVal;

                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = pReportData.Balances.Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.GLCode = ReportDataExpenses.Transactions[r].GLCode;
                                                tag.PosRevenueID = RevCent.ID;
                                                tag.ExcludeOthers = true;
                                                tag.IsExpense = ReportDataExpenses.Transactions[r].ExpenseTypeID > 0;
                                                // IsDeposit in the tag records which of the two
                                                // queries produced the row, so the two rows of a
                                                // split GL code can be told apart.
                                                tag.IsDeposit = Itm.IsDeposit;
                                                tag.IsExpenseSection = true;
                                                tag.TaxPercentage = TaxList[l].Value;
                                                tag.TaxID = TaxList[l].Key;
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataExpenses.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataExpenses.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                Row.ExclTax = formatStringForDayEnd(Val - TVal);
                                                Row.Tax = formatStringForDayEnd(TVal);
                                                Row.InclTax = formatStringForDayEnd(Val);
                                                Row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxList[l].Value));
                                                Row.FontBold = false;
                                                RowsExpenses.Add(Row);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Credit notes are not skipped by PosRevenueID in this loop; the revenue
                        // centre goes to getBalances, which decides what matches. The CreditNoteID
                        // test repeats the subset filter, so every transaction here passes it.
                        if (ReportDataCredits.Transactions != null && ReportDataCredits.Transactions.Count > 0)
                        {
                            GLCodes = new List<string>();
                            for (int r = 0; r < ReportDataCredits.Transactions.Count; r++)
                            {
                                if (ReportDataCredits.Transactions[r].CreditNoteID > 0)
                                {
                                    if (!GLCodes.Contains(ReportDataCredits.Transactions[r].GLCode))
                                    {
                                        GLCodes.Add(ReportDataCredits.Transactions[r].GLCode);
                                        for (int l = 0; l < TaxList.Count; l++)
                                        {
                                            decimal Val, TVal;
                                            // The flag after the recon range is true only in this
                                            // call, and the first flag is true where the levy call
                                            // passes false.
                                            if (getBalances(ReportDataCredits.Transactions[r].GLCode, TaxList[l], out Val, out TVal, true, true, false, ReportDataCredits, AccountingType, pStartReconID, pReconID, true, RevCent.ID, pDisplayRevCentres))
                                            {
                                                // Outside customer-invoice reports every credit-note
                                                // figure is negated. In customer-invoice reports
                                                // only those whose triggering transaction has
                                                // AdjustNegativeAmount are. Example: a journal-entry
                                                // report with Val 115 and TVal 15 records -115 and
                                                // -15.
                                                if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices  && ReportDataCredits.Transactions[r].AdjustNegativeAmount)
                                                {
                                                    Val *= -1;
                                                    TVal *= -1;
                                                }
                                                else if (AccountingType != Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices)
                                                {
                                                    Val *= -1;
                                                    TVal *= -1;
                                                }

                                                ExclValCN += Val;
                                                TaxValCN += TVal;

                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = pReportData.Balances.Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.GLCode = ReportDataCredits.Transactions[r].GLCode;
                                                tag.TaxPercentage = TaxList[l].Value;
                                                tag.TaxID = TaxList[l].Key;
                                                // Credit-note rows carry only the GL code, tax pair
                                                // and IsCreditNote in their tag, with no revenue
                                                // centre or ExcludeOthers flag.
                                                tag.IsCreditNote = true;
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataCredits.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataCredits.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                Row.ExclTax = formatStringForDayEnd(Val - TVal);
                                                Row.Tax = formatStringForDayEnd(TVal);
                                                Row.InclTax = formatStringForDayEnd(Val);
                                                Row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxList[l].Value));
                                                Row.FontBold = false;
                                                RowsCreditNotes.Add(Row);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // A revenue-centre header is written only if the pass has sales, returns,
                        // levy, expense or credit-note rows. A pass with only payments gets no
                        // header and therefore no closing Total row for the centre.
                        if (RowsSales.Count > 0 || RowsSalesP.Count > 0 || RowsSalesR.Count > 0 || RowsSalesL.Count > 0 || RowsSalesL.Count > 0 || RowsExpenses.Count > 0 || RowsCreditNotes.Count > 0)
                        {
                            // Headers need revenue centres on and a non-empty name. The blank bold
                            // row before a header separates it from the previous centre and is
                            // left out when Rows is still empty.
                            if (pDisplayRevCentres && !String.IsNullOrEmpty(RevCent.name))
                            {
                                if (Rows.Count > 0)
                                {
                                    Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                    tag = new Infrastructure.Common.Structs.TagStruct();
                                    Row.Debtor = string.Empty;
                                    tag.GLCode = string.Empty;
                                    Row.Tag = tag;
                                    Row.FontBold = true;
                                    Rows.Add(Row);
                                }

                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = RevCent.name;
                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = string.Empty;
                                Row.Tag = tag;
                                Row.FontBold = true;
                                Row.RevCentreHeader = true;
                                Rows.Add(Row);
                                AddedNew = true;
                            }
                        }

                        // The sales part prints only when one of the four sales-type lists has
                        // rows. Inside it, each sub-section has its own test, so an empty one
                        // prints nothing.
                        if (RowsSales.Count > 0 || RowsSalesP.Count > 0 || RowsSalesL.Count > 0 || RowsSalesR.Count > 0)
                        {
                            // The Sales heading covers both RowsSales and RowsSalesP and is
                            // skipped when only levies or returns exist.
                            if (RowsSales.Count > 0 || RowsSalesP.Count > 0)
                            {
                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Sales";
                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Sales";
                                Row.Tag = tag;
                                Row.FontBold = true;
                                Rows.Add(Row);
                            }

                            if (RowsSales.Count > 0)
                            {
                                // OrderBy is a stable sort, so rows with equal GL codes, such as
                                // one code under two tax rates, keep their tax-list order.
                                RowsSales = RowsSales.OrderBy(I => I.GLCode).ToList();
                                for (int l = 0; l < RowsSales.Count; l++)
                                    Rows.Add(RowsSales[l]);
                            }

                            if (RowsSalesP.Count > 0)
                            {
                                RowsSalesP = RowsSalesP.OrderBy(I => I.GLCode).ToList();
                                for (int l = 0; l < RowsSalesP.Count; l++)
                                    Rows.Add(RowsSalesP[l]);
                            }

                            if (RowsSales.Count > 0 || RowsSalesP.Count > 0)
                            {
                                // The Sales total covers both sales lists through ExclVal and
                                // TaxVal. Example: 1150 inclusive with 150 tax prints 1000
                                // exclusive.
                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Total";

                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Total";
                                Row.Tag = tag;

                                Row.FontBold = true;
                                Row.GLCode = string.Empty;
                                Row.GLDescription = string.Empty;
                                Row.Folio = string.Empty;
                                Row.EffectiveDate = string.Empty;
                                Row.BankDate = string.Empty;
                                Row.CaptureDate = string.Empty;
                                Row.ExclTax = formatStringForDayEnd(ExclVal - TaxVal);
                                Row.Tax = formatStringForDayEnd(TaxVal);
                                Row.InclTax = formatStringForDayEnd(ExclVal);
                                Row.TaxPercentage = string.Empty;
                                Row.TotalCredit = string.Empty;
                                Rows.Add(Row);
                            }

                            // Levies print with their own heading, sorted rows and a Total row
                            // built from the L accumulators.
                            if (RowsSalesL.Count > 0)
                            {
                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Levies";

                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Levies";
                                Row.Tag = tag;

                                Row.FontBold = true;
                                Rows.Add(Row);

                                RowsSalesL = RowsSalesL.OrderBy(I => I.GLCode).ToList();
                                for (int l = 0; l < RowsSalesL.Count; l++)
                                    Rows.Add(RowsSalesL[l]);

                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Total";

                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Total";
                                Row.Tag = tag;

                                Row.FontBold = true;
                                Row.GLCode = string.Empty;
                                Row.GLDescription = string.Empty;
                                Row.Folio = string.Empty;
                                Row.EffectiveDate = string.Empty;
                                Row.BankDate = string.Empty;
                                Row.CaptureDate = string.Empty;
                                Row.ExclTax = formatStringForDayEnd(ExclValL - TaxValL);
                                Row.Tax = formatStringForDayEnd(TaxValL);
                                Row.InclTax = formatStringForDayEnd(ExclValL);
                                Row.TaxPercentage = string.Empty;
                                Row.TotalCredit = string.Empty;
                                Rows.Add(Row);
                            }

                            // Returns print with their own heading, sorted rows, a Returns Total
                            // row and a spacer.
                            if (RowsSalesR.Count > 0)
                            {
                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Returns";

                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Returns";
                                Row.Tag = tag;

                                Row.FontBold = true;
                                Rows.Add(Row);

                                RowsSalesR = RowsSalesR.OrderBy(I => I.GLCode).ToList();
                                for (int l = 0; l < RowsSalesR.Count; l++)
                                    Rows.Add(RowsSalesR[l]);

                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Returns Total";

                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Returns Total";
                                Row.Tag = tag;

                                Row.FontBold = true;
                                Row.GLCode = string.Empty;
                                Row.GLDescription = string.Empty;
                                Row.Folio = string.Empty;
                                Row.EffectiveDate = string.Empty;
                                Row.BankDate = string.Empty;
                                Row.CaptureDate = string.Empty;
                                Row.ExclTax = formatStringForDayEnd(ExclValR - TaxValR);
                                Row.Tax = formatStringForDayEnd(TaxValR);
                                Row.InclTax = formatStringForDayEnd(ExclValR);
                                Row.TaxPercentage = string.Empty;
                                // This total row fills TotalCredit with a formatted zero, while
                                // the sales and levy totals leave it empty.
                                Row.TotalCredit = formatStringForDayEnd(0);
                                Rows.Add(Row);

                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = string.Empty;
                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = string.Empty;
                                Row.Tag = tag;
                                Row.FontBold = true;
                                Rows.Add(Row);
                            }

                            // Net Sales appears only when sales plus levies is non-zero and
                            // returns are non-zero. It adds all three. Example: sales 1150 (tax
                            // 150), levies 0 and returns -115 (tax -15) give 1035 inclusive, 135
                            // tax and 900 exclusive.
                            if ((ExclVal + ExclValL) != 0 && ExclValR != 0)
                            {
                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Net Sales";

                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Net Sales";
                                Row.Tag = tag;

                                Row.FontBold = true;
                                Row.GLCode = string.Empty;
                                Row.GLDescription = string.Empty;
                                Row.Folio = string.Empty;
                                Row.EffectiveDate = string.Empty;
                                Row.BankDate = string.Empty;
                                Row.CaptureDate = string.Empty;
                                Row.ExclTax = formatStringForDayEnd(ExclVal - TaxVal + (ExclValL - TaxValL) + (ExclValR - TaxValR));
                                Row.Tax = formatStringForDayEnd(TaxVal + TaxValL + TaxValR);
                                Row.InclTax = formatStringForDayEnd(ExclVal + ExclValL + ExclValR);
                                Row.TaxPercentage = string.Empty;
                                Row.TotalCredit = formatStringForDayEnd(0);
                                Rows.Add(Row);

                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = string.Empty;
                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = string.Empty;
                                Row.Tag = tag;
                                Row.FontBold = true;
                                Rows.Add(Row);
                            }
                        }

                        // Total Sales sits outside the block above and leaves returns out, so it
                        // appears whenever sales plus levies is non-zero, after Net Sales if that
                        // was printed. Example: sales 1150 with tax 150 and levies 50 with no tax
                        // give 1200 inclusive and 1050 exclusive.
                        if ((ExclVal + ExclValL) != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Total Sales";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total Sales";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = formatStringForDayEnd(ExclVal + ExclValL - (TaxVal + TaxValL));
                            Row.Tax = formatStringForDayEnd(TaxVal + TaxValL);
                            Row.InclTax = formatStringForDayEnd(ExclVal + ExclValL);
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = string.Empty;
                            Rows.Add(Row);

                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = string.Empty;
                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = string.Empty;
                            Row.Tag = tag;
                            Row.FontBold = true;
                            Rows.Add(Row);
                        }

                        // These three totals grow on every pass. SalesData is set to the same
                        // pre-loop subset each time.
                        Totals.ReturnsTotal += ExclValR;
                        Totals.LeviesTotal += ExclValL;
                        Totals.SalesTotal += ExclVal;
                        Totals.SalesData = ReportDataSales;

                        // Expenses have a heading and sorted rows but no total of their own; Total
                        // Expenses below joins them with credit notes.
                        if (RowsExpenses.Count > 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Expenses";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Expenses";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Rows.Add(Row);
                            RowsExpenses = RowsExpenses.OrderBy(I => I.GLCode).ToList();
                            for (int l = 0; l < RowsExpenses.Count; l++)
                                Rows.Add(RowsExpenses[l]);
                        }

                        // The credit-note heading reads C/N while its tag says Credit Notes. These
                        // rows are not sorted and keep the order in which their GL codes first
                        // appeared.
                        if (RowsCreditNotes.Count > 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "C/N";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Credit Notes";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Rows.Add(Row);
                            for (int l = 0; l < RowsCreditNotes.Count; l++)
                                Rows.Add(RowsCreditNotes[l]);


                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Total C/N";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total C/N";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = formatStringForDayEnd(ExclValCN - TaxValCN);
                            Row.Tax = formatStringForDayEnd(TaxValCN);
                            Row.InclTax = formatStringForDayEnd(ExclValCN);
                            Rows.Add(Row);

                        }

                        // Total Expenses joins expenses and credit notes. If they cancel to zero,
                        // the row is left out and neither ExpensesTotal nor CNTotal grows for this
                        // pass. Example: expenses 300 and credit notes -300 add nothing to either
                        // total.
                        if ((ExclValE + ExclValCN) != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Total Expenses";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total Expenses";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = formatStringForDayEnd(ExclValE + ExclValCN - (TaxValE + TaxValCN));
                            Row.Tax = formatStringForDayEnd(TaxValE + TaxValCN);
                            Row.InclTax = formatStringForDayEnd((ExclValE + ExclValCN));
                            Rows.Add(Row);

                            Totals.ExpensesTotal += ExclValE;
                            Totals.CNTotal += ExclValCN;
                        }

                        // TempPayments gathers this pass's deposits, deposit reversals and other
                        // payments. SectionPayments is the running figure of the current payment
                        // block and is reset before the other-payments loop. DepositsTotalR holds
                        // deposits and DepositsTotalT deposit reversals.
                        decimal TempPayments = 0;
                        GLCodes = new List<string>();
                        decimal PaymentsMadeTotalT = 0;
                        decimal PaymentsMadeTotalTax = 0;
                        decimal SectionPayments = 0;
                        decimal DepositsTotalT = 0;
                        decimal DepositsTotalR = 0;

                        // Deposit loop, then deposit-reversal loop, both over the payment subset.
                        // The second starts only after the first has finished filling
                        // RowsPayments.
                        if (ReportDataPayments.Transactions != null && ReportDataPayments.Transactions.Count > 0)
                        {
                            for (int r = 0; r < ReportDataPayments.Transactions.Count; r++)
                            {
                                // Same recon rule as the levy loop: outside customer-invoice
                                // reports, a non-reversal must lie in the inclusive recon range,
                                // while reversals are always kept.
                                if (AccountingType != Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && ((ReportDataPayments.Transactions[r].ReconID < pStartReconID || ReportDataPayments.Transactions[r].ReconID > pReconID) && !ReportDataPayments.Transactions[r].IsReversal))
                                    continue;

                                if (pDisplayRevCentres && ReportDataPayments.Transactions[r].PosRevenueID != RevCent.ID)
                                    continue;

                                // Every transaction of this subset already passes this test, since
                                // the subset was built with the same condition.
                                if (ReportDataPayments.Transactions[r].PaymentTypeID > 0 || ReportDataPayments.Transactions[r].IsReFund)
                                {
                                    // A deposit here is a non-reversal whose payment type is not
                                    // 20 and which SdlAccountingExports.IsDeposit accepts for the
                                    // close date. The reversal loop uses the same test with
                                    // IsReversal required instead.
                                    if (!ReportDataPayments.Transactions[r].IsReversal && ReportDataPayments.Transactions[r].PaymentTypeID != 20 && SdlAccountingExports.IsDeposit(ReportDataPayments.Transactions[r], pReportData.Balances.CloseDate))
                                    {
                                        if (!GLCodes.Contains(ReportDataPayments.Transactions[r].GLCode))
                                        {
                                            // The debtor column shows the venue's deposit GL code
                                            // when one is set, and the report's debtor otherwise.
                                            var Debtor = pReportData.Balances.Debtor;

                                            if (venue == null)
                                                venue = GarletorCache.ActiveVenue;
                                            if (venue != null && !string.IsNullOrEmpty(venue.PastelGLDepositCode))
                                                Debtor = venue.PastelGLDepositCode;

                                            // The GL code is marked before the balance call, so a
                                            // false result still stops later transactions with
                                            // that code from being tried in this loop.
                                            GLCodes.Add(ReportDataPayments.Transactions[r].GLCode);
                                            decimal Val;
                                            // This overload returns one amount and no tax, since
                                            // deposit rows fill only the credit column. The struct
                                            // carries the whole subset, the GL code, the recon
                                            // range, the close date and the revenue centre.
                                            if (getBalances(new Infrastructure.Common.Structs.BalanceStruct()
                                            {
                                                Transactions = ReportDataPayments.Transactions,
                                                GLCode = ReportDataPayments.Transactions[r].GLCode,
                                                CloseDate = pReportData.Balances.CloseDate,
                                                AccountingType = AccountingType,
                                                StartReconID = pStartReconID,
                                                ReconID = pReconID,
                                                IsPayment = true,
                                                IsDeposit = true,
                                                IsReversal = false,
                                                PosRevenueID = RevCent.ID,
                                                DisplayRevCentres = pDisplayRevCentres
                                            }
                                                , out Val))
                                            {
                                                // Each deposit adds to both the block figure used
                                                // for the Payments heading and the deposit total
                                                // printed under it.
                                                SectionPayments += Val;
                                                DepositsTotalR += Val;

                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                tag.ExcludeOthers = true;
                                                tag.IsDeposit = true;
                                                tag.IsReversal = false;
                                                tag.IsPayment = true;
                                                tag.TaxID = -1;
                                                tag.PosRevenueID = RevCent.ID;
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataPayments.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                Row.ExclTax = string.Empty;
                                                Row.Tax = string.Empty;
                                                Row.InclTax = string.Empty;
                                                Row.TaxPercentage = string.Empty;
                                                Row.TotalCredit = formatStringForDayEnd(Val);
                                                Row.FontBold = false;
                                                RowsPayments.Add(Row);

                                                // Deposits are recorded in the payment details with
                                                // a zero tax percentage.
                                                addDetails(ref ReportDataPayments, ReportDataPayments.Transactions[r].GLCode, Val, 0);
                                            }
                                        }
                                    }
                                }
                            }

                            // Reversals
                            RowsPaymentsR = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                            // Deposit reversals get their own buffer and de-duplication set, so a
                            // GL code already listed as a deposit is listed again here.
                            GLCodes = new List<string>();
                            for (int r = 0; r < ReportDataPayments.Transactions.Count; r++)
                            {
                                if (AccountingType != Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && ((ReportDataPayments.Transactions[r].ReconID < pStartReconID || ReportDataPayments.Transactions[r].ReconID > pReconID) && !ReportDataPayments.Transactions[r].IsReversal))
                                    continue;

                                if (pDisplayRevCentres && ReportDataPayments.Transactions[r].PosRevenueID != RevCent.ID)
                                    continue;

                                if (ReportDataPayments.Transactions[r].PaymentTypeID > 0 || ReportDataPayments.Transactions[r].IsReFund)
                                {
                                    if (ReportDataPayments.Transactions[r].IsReversal && ReportDataPayments.Transactions[r].PaymentTypeID != 20 && SdlAccountingExports.IsDeposit(ReportDataPayments.Transactions[r], pReportData.Balances.CloseDate))
                                    {
                                        if (!GLCodes.Contains(ReportDataPayments.Transactions[r].GLCode))
                                        {
                                            var Debtor = pReportData.Balances.Debtor;

                                            if (venue == null)
                                                venue = GarletorCache.ActiveVenue;
                                            if (venue != null && !string.IsNullOrEmpty(venue.PastelGLDepositCode))
                                                Debtor = venue.PastelGLDepositCode;

                                            GLCodes.Add(ReportDataPayments.Transactions[r].GLCode);
                                            decimal Val;
                                            // Identical to the deposit query except IsReversal is
                                            // true, so getBalances returns the reversal side of
                                            // the GL code.
                                            if (getBalances(new Infrastructure.Common.Structs.BalanceStruct()
                                            {
                                                Transactions = ReportDataPayments.Transactions,
                                                GLCode = ReportDataPayments.Transactions[r].GLCode,
                                                AccountingType = AccountingType,
                                                StartReconID = pStartReconID,
                                                ReconID = pReconID,
                                                IsPayment = true,
                                                IsDeposit = true,
                                                IsReversal = true,
                                                PosRevenueID = RevCent.ID,
                                                DisplayRevCentres = pDisplayRevCentres,
                                                CloseDate = pReportData.Balances.CloseDate
                                            },
                                                out Val))
                                            {
                                                // Reversal amounts add to the same block figure as
                                                // deposits but to their own total.
                                                SectionPayments += Val;
                                                DepositsTotalT += Val;

                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                tag.ExcludeOthers = true;
                                                tag.IsDeposit = true;
                                                tag.IsReversal = true;
                                                tag.IsPayment = true;
                                                tag.TaxID = -1;
                                                tag.PosRevenueID = RevCent.ID;
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataPayments.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                Row.ExclTax = string.Empty;
                                                Row.Tax = string.Empty;
                                                Row.InclTax = string.Empty;
                                                Row.TaxPercentage = string.Empty;
                                                Row.TotalCredit = formatStringForDayEnd(Val);
                                                Row.FontBold = false;
                                                RowsPaymentsR.Add(Row);
                                                addDetails(ref ReportDataPayments, ReportDataPayments.Transactions[r].GLCode, Val, 0);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // TempPayments now holds deposits plus reversals. The Payments heading is
                        // written here only if that sum is non-zero; otherwise the other-payments
                        // block may write it later.
                        TempPayments += SectionPayments;
                        bool AddedPayments = false;
                        if (TempPayments != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = string.Empty;
                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = string.Empty;
                            Row.FontBold = true;
                            Row.Tag = tag;
                            Rows.Add(Row);
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Payments";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Payments";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Rows.Add(Row);
                            AddedPayments = true;
                        }

                        // Deposits print under their own heading in GL-code order, closed by a
                        // total of DepositsTotalR only.
                        RowsPayments = RowsPayments.OrderBy(I => I.GLCode).ToList();
                        if (RowsPayments.Count > 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Deposits";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Deposits Received";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Rows.Add(Row);
                            for (int l = 0; l < RowsPayments.Count; l++)
                                Rows.Add(RowsPayments[l]);

                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Total Deposits";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total Deposits";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = string.Empty;
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(DepositsTotalR);
                            Rows.Add(Row);

                        }
                        // Deposit reversals print in GL-code order, closed by a total of
                        // DepositsTotalT.
                        RowsPaymentsR = RowsPaymentsR.OrderBy(I => I.GLCode).ToList();
                        if (RowsPaymentsR.Count > 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Deposit Reversals";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Deposit Reversals";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Rows.Add(Row);
                            for (int l = 0; l < RowsPaymentsR.Count; l++)
                                Rows.Add(RowsPaymentsR[l]);

                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            // The printed label of this total differs from its tag text, so
                            // anything matching on the tag sees the tag text.
                            Row.Debtor = "Total Refunds and Cancellations";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total Deposit Reversals";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = string.Empty;
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(DepositsTotalT);
                            Rows.Add(Row);
                        }

                        // The combined deposit row appears when either part is non-zero.
                        // Totals.DepositsTotal is assigned here rather than added to, so after all
                        // passes it holds the figure of the last centre that had deposits or
                        // reversals. Example: deposits 500 and reversals -100 print 400.
                        if(DepositsTotalR != 0 || DepositsTotalT != 0)
                        { 
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Total";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total Deposit Payments";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = string.Empty;
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(DepositsTotalR + DepositsTotalT);
                            Rows.Add(Row);

                            Totals.DepositsTotal = DepositsTotalR + DepositsTotalT;
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = string.Empty;
                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = string.Empty;
                            Row.Tag = tag;
                            Row.FontBold = true;
                            Rows.Add(Row);
                        }

                        // Buffers and block figure are cleared for the other-payments loop;
                        // TempPayments keeps the deposit figure.
                        RowsPayments = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                        GLCodes = new List<string>();
                        PaymentsMadeTotalT = 0;
                        PaymentsMadeTotalTax = 0;
                        SectionPayments = 0;
                        if (ReportDataPayments.Transactions != null && ReportDataPayments.Transactions.Count > 0)
                        {
                            for (int r = 0; r < ReportDataPayments.Transactions.Count; r++)
                            {
                                // Same recon rule as the deposit loops.
                                if (AccountingType != Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices && ((ReportDataPayments.Transactions[r].ReconID < pStartReconID || ReportDataPayments.Transactions[r].ReconID > pReconID) && !ReportDataPayments.Transactions[r].IsReversal))
                                    continue;

                                if (pDisplayRevCentres && ReportDataPayments.Transactions[r].PosRevenueID != RevCent.ID)
                                    continue;

                                // Payment type 20 without an invoice is left to the payments-made
                                // section further down.
                                if (ReportDataPayments.Transactions[r].PaymentTypeID == 20 && ReportDataPayments.Transactions[r].InvoiceID <= 0)
                                    continue;

                                if (ReportDataPayments.Transactions[r].PaymentTypeID > 0 || ReportDataPayments.Transactions[r].IsReFund)
                                {
                                    // Only non-deposits count as other payments, so a transaction
                                    // is never listed both here and under deposits.
                                    if (!SdlAccountingExports.IsDeposit(ReportDataPayments.Transactions[r], ReportDataPayments.Balances.CloseDate))
                                    {
                                        if (!GLCodes.Contains(ReportDataPayments.Transactions[r].GLCode))
                                        {
                                            // The GL code is marked only when
                                            // CanPostToAccountingSystem accepts the transaction
                                            // for the active venue's accounting system, so a later
                                            // transaction with the same code is tried again after
                                            // a refusal. This reads GarletorCache.ActiveVenue
                                            // directly rather than the venue variable.
                                            if (SdlAccountingExports.CanPostToAccountingSystem(GarletorCache.ActiveVenue.AccountingSystem, ReportDataPayments.Transactions[r], ReportDataPayments.Balances.CloseDate))
                                            {
                                                GLCodes.Add(ReportDataPayments.Transactions[r].GLCode);
                                                decimal ValR, TValR;
                                                // Queried with the zero tax pair, AllTaxes true and
                                                // PaymentsMade false. Only ValR is used, as a credit
                                                // amount.
                                                if (getPaymentBalances(new Infrastructure.Common.Structs.BalanceStruct()
                                                {
                                                    Transactions = ReportDataPayments.Transactions,
                                                    GLCode = ReportDataPayments.Transactions[r].GLCode,
                                                    Tax = new KeyValuePair(0, 0),
                                                    AccountingType = AccountingType,
                                                    StartReconID = pStartReconID,
                                                    ReconID = pReconID,
                                                    CloseDate = ReportDataPayments.Balances.CloseDate,
                                                    AllTaxes = true,
                                                    PaymentsMade = false,
                                                    PosRevenueID = RevCent.ID,
                                                    DisplayRevCentres = pDisplayRevCentres
                                                }
                                                    , out ValR, out TValR))
                                                {
                                                    SectionPayments += ValR;
                                                    Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                    Row.Debtor = pReportData.Balances.Debtor;
                                                    tag = new Infrastructure.Common.Structs.TagStruct();
                                                    tag.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                    tag.IsDeposit = false;
                                                    tag.IsPayment = true;
                                                    tag.IsInvoiced = true;
                                                    tag.IsPaymentMade = false;
                                                    tag.ExcludeOthers = true;
                                                    tag.TaxID = -1;
                                                    tag.PosRevenueID = RevCent.ID;
                                                    Row.Tag = tag;
                                                    Row.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                    Row.GLDescription = ReportDataPayments.Transactions[r].GLDescription;
                                                    Row.Folio = string.Empty;
                                                    Row.EffectiveDate = string.Empty;
                                                    Row.BankDate = string.Empty;
                                                    Row.CaptureDate = string.Empty;
                                                    Row.ExclTax = string.Empty;
                                                    Row.Tax = string.Empty;
                                                    Row.InclTax = string.Empty;
                                                    Row.TaxPercentage = string.Empty;
                                                    Row.TotalCredit = formatStringForDayEnd(ValR);
                                                    Row.FontBold = false;
                                                    RowsPayments.Add(Row);
                                                    addDetails(ref ReportDataPayments, ReportDataPayments.Transactions[r].GLCode, ValR, 0);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // TempPayments now also includes other payments. The Payments heading is
                        // added only if the deposit blocks did not already add one.
                        TempPayments += SectionPayments;
                        if (TempPayments != 0 && !AddedPayments)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = string.Empty;
                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = string.Empty;
                            Row.FontBold = true;
                            Row.Tag = tag;
                            Rows.Add(Row);
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Payments";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Payments";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Rows.Add(Row);
                            AddedPayments = true;
                        }

                        // Other payments print in GL-code order, with a total of this block's
                        // SectionPayments and a spacer.
                        if (RowsPayments.Count > 0)
                        {
                            RowsPayments = RowsPayments.OrderBy(I => I.GLCode).ToList();
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Other Payments";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Other Payments Received";
                            Row.Tag = tag;
                            Row.FontBold = true;
                            Rows.Add(Row);
                            for (int l = 0; l < RowsPayments.Count; l++)
                                Rows.Add(RowsPayments[l]);

                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Total";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total Other Payments";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = string.Empty;
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(SectionPayments);
                            Rows.Add(Row);

                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = string.Empty;
                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = string.Empty;
                            Row.Tag = tag;
                            Row.FontBold = true;
                            Rows.Add(Row);
                        }

                        // PaymentsTotal grows by each pass's deposits, reversals and other
                        // payments. It later feeds Grand Total Payments.
                        Totals.PaymentsTotal += TempPayments;

                        // RowsPayments is cleared so the payments-made blocks start from an empty
                        // list.
                        RowsPayments = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>(); // Remove All Payments

                        // Total Payments covers every payment block of the pass. Example: deposits
                        // 500, reversals -100 and other payments 250 print 650.
                        if (TempPayments != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Total Payments";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total Payments";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = string.Empty;
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(TempPayments);
                            Rows.Add(Row);

                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = string.Empty;
                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = string.Empty;
                            Row.Tag = tag;
                            Row.FontBold = true;
                            Rows.Add(Row);
                        }

                        // PaymentData is set on every pass to the same subset, now holding the
                        // details added by the payment loops.
                        Totals.PaymentData = ReportDataPayments;

                        // For customer-invoice reports, payments made are payment type 20 with no
                        // invoice, taken without any recon-range check.
                        if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices)
                        {
                            GLCodes = new List<string>();
                            PaymentsMadeTotalT = 0;
                            PaymentsMadeTotalTax = 0;
                            if (ReportDataPayments.Transactions != null && ReportDataPayments.Transactions.Count > 0)
                            {
                                for (int r = 0; r < ReportDataPayments.Transactions.Count; r++)
                                {
                                    if (pDisplayRevCentres && ReportDataPayments.Transactions[r].PosRevenueID != RevCent.ID)
                                        continue;

                                    if (ReportDataPayments.Transactions[r].PaymentTypeID == 20 && ReportDataPayments.Transactions[r].InvoiceID <= 0)
                                    {
                                        if (!GLCodes.Contains(ReportDataPayments.Transactions[r].GLCode))
                                        {
                                            GLCodes.Add(ReportDataPayments.Transactions[r].GLCode);
                                            decimal ValR, TValR;
                                            // Queried with the zero tax pair, AllTaxes false and
                                            // PaymentsMade true. Unlike other payments, these rows
                                            // show exclusive, tax and inclusive amounts.
                                            if (getPaymentBalances(new Infrastructure.Common.Structs.BalanceStruct()
                                            {
                                                Transactions = ReportDataPayments.Transactions,
                                                GLCode = ReportDataPayments.Transactions[r].GLCode,
                                                Tax = new KeyValuePair(0, 0),
                                                AccountingType = AccountingType,
                                                StartReconID = pStartReconID,
                                                ReconID = pReconID,
                                                CloseDate = pReportData.Balances.CloseDate,
                                                AllTaxes = false,
                                                PaymentsMade = true,
                                                PosRevenueID = RevCent.ID,
                                                DisplayRevCentres = pDisplayRevCentres

                                            }
                                                , out ValR, out TValR))
                                            {
                                                PaymentsMadeTotalT += ValR;
                                                PaymentsMadeTotalTax += TValR;

                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = pReportData.Balances.Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                tag.IsPayment = true;
                                                tag.IsInvoiced = false;
                                                tag.IsPaymentMade = true;
                                                tag.PosRevenueID =  RevCent.ID;
                                                tag.TaxID = -1;
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataPayments.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                Row.ExclTax = formatStringForDayEnd(ValR - TValR);
                                                Row.Tax = formatStringForDayEnd(TValR);
                                                Row.InclTax = formatStringForDayEnd(ValR);
                                                Row.TaxPercentage = formatStringForDayEnd(0);
                                                Row.FontBold = false;
                                                RowsPayments.Add(Row);
                                            }
                                        }
                                    }
                                }
                            }

                            // Payments made print in GL-code order, then a Total of
                            // PaymentsMadeTotalT, which is also added to GrandTotalAll here.
                            if (RowsPayments.Count > 0)
                            {
                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Payments Made";

                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Payments Made";
                                Row.Tag = tag;

                                Row.FontBold = true;
                                Rows.Add(Row);
                                RowsPayments = RowsPayments.OrderBy(I => I.GLCode).ToList();
                                for (int l = 0; l < RowsPayments.Count; l++)
                                    Rows.Add(RowsPayments[l]);

                                RowsPayments = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Total";

                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Total Payments Made";
                                Row.Tag = tag;

                                Row.FontBold = true;
                                Row.GLCode = string.Empty;
                                Row.GLDescription = string.Empty;
                                Row.Folio = string.Empty;
                                Row.EffectiveDate = string.Empty;
                                Row.BankDate = string.Empty;
                                Row.CaptureDate = string.Empty;
                                Row.ExclTax = string.Empty;
                                Row.Tax = string.Empty;
                                Row.InclTax = formatStringForDayEnd(PaymentsMadeTotalT);
                                Rows.Add(Row);

                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = string.Empty;
                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = string.Empty;
                                Row.Tag = tag;
                                Row.FontBold = true;
                                Rows.Add(Row);

                                GrandTotalAll += PaymentsMadeTotalT;

                            }
                        }
                        else
                        {
                            // Other report types apply the recon rule, keeping reversals. They
                            // print payments made without sorting and without a total row, and
                            // store the figure in Totals.PaymentsMadeTotal instead of adding it to
                            // GrandTotalAll.
                            GLCodes = new List<string>();
                            PaymentsMadeTotalT = 0;
                            PaymentsMadeTotalTax = 0;
                            if (ReportDataPayments.Transactions != null && ReportDataPayments.Transactions.Count > 0)
                            {
                                for (int r = 0; r < ReportDataPayments.Transactions.Count; r++)
                                {
                                    if ((ReportDataPayments.Transactions[r].ReconID < pStartReconID || ReportDataPayments.Transactions[r].ReconID > pReconID) && !ReportDataPayments.Transactions[r].IsReversal)
                                        continue;

                                    if (pDisplayRevCentres && ReportDataPayments.Transactions[r].PosRevenueID != RevCent.ID)
                                        continue;

                                    if (ReportDataPayments.Transactions[r].PaymentTypeID == 20 && ReportDataPayments.Transactions[r].InvoiceID <= 0)
                                    {
                                        if (!GLCodes.Contains(ReportDataPayments.Transactions[r].GLCode))
                                        {
                                            GLCodes.Add(ReportDataPayments.Transactions[r].GLCode);
                                            decimal ValR, TValR;
                                            if (getPaymentBalances(new Infrastructure.Common.Structs.BalanceStruct()
                                            {
                                                Transactions = ReportDataPayments.Transactions,
                                                GLCode = ReportDataPayments.Transactions[r].GLCode,
                                                Tax = new KeyValuePair(0, 0),
                                                AccountingType = AccountingType,
                                                StartReconID = pStartReconID,
                                                ReconID = pReconID,
                                                CloseDate = pReportData.Balances.CloseDate,
                                                AllTaxes = false,
                                                PaymentsMade = true,
                                                PosRevenueID = RevCent.ID,
                                                DisplayRevCentres = pDisplayRevCentres
                                            }
                                                , out ValR, out TValR))
                                            {
                                                PaymentsMadeTotalT += ValR;
                                                PaymentsMadeTotalTax += TValR;
                                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                Row.Debtor = pReportData.Balances.Debtor;
                                                tag = new Infrastructure.Common.Structs.TagStruct();
                                                tag.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                tag.IsPayment = true;
                                                tag.IsInvoiced = false;
                                                tag.IsPaymentMade = true;
                                                tag.PosRevenueID = RevCent.ID;
                                                tag.TaxID = -1;
                                                Row.Tag = tag;
                                                Row.GLCode = ReportDataPayments.Transactions[r].GLCode;
                                                Row.GLDescription = ReportDataPayments.Transactions[r].GLDescription;
                                                Row.Folio = string.Empty;
                                                Row.EffectiveDate = string.Empty;
                                                Row.BankDate = string.Empty;
                                                Row.CaptureDate = string.Empty;
                                                Row.ExclTax = formatStringForDayEnd(ValR - TValR);
                                                Row.Tax = formatStringForDayEnd(TValR);
                                                Row.InclTax = formatStringForDayEnd(ValR);
                                                Row.TaxPercentage = formatStringForDayEnd(0);
                                                Row.FontBold = false;
                                                RowsPayments.Add(Row);
                                            }
                                        }
                                    }
                                }
                            }
                            if (RowsPayments.Count > 0)
                            {
                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = "Payments Made";

                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = "Payments Made";
                                Row.Tag = tag;

                                Row.FontBold = true;
                                Rows.Add(Row);
                                for (int l = 0; l < RowsPayments.Count; l++)
                                    Rows.Add(RowsPayments[l]);

                                RowsPayments = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                                // Assigned rather than added, so it keeps only the latest pass
                                // that had payments made.
                                Totals.PaymentsMadeTotal = PaymentsMadeTotalT;
                                Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                Row.Debtor = string.Empty;
                                tag = new Infrastructure.Common.Structs.TagStruct();
                                tag.GLCode = string.Empty;
                                Row.Tag = tag;
                                Row.FontBold = true;
                                Rows.Add(Row);
                            }
                        }

                        // The centre subtotal adds every inclusive figure of the pass, payments
                        // included; its tax adds the section taxes and the payments-made tax.
                        // Example: sales 1150 (tax 150), expenses 230 (tax 30) and payments 400
                        // give 1780 inclusive, 180 tax and 1600 exclusive.
                        Decimal SectionSubTotal = ExclVal + ExclValL + ExclValR + ExclValE + ExclValCN + TempPayments + PaymentsMadeTotalT;
                        Decimal SectionSubTotalTax = TaxVal + TaxValL + TaxValR + TaxValE + TaxValCN + PaymentsMadeTotalTax;

                        // The single & on two bools evaluates both sides but gives the same result
                        // as &&. The row appears only for centres that printed a header.
                        if (pDisplayRevCentres & AddedNew)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Total " + RevCent.name;

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total " + RevCent.name;
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = formatStringForDayEnd(SectionSubTotal - SectionSubTotalTax);
                            Row.Tax = formatStringForDayEnd(SectionSubTotalTax);
                            Row.InclTax = formatStringForDayEnd(SectionSubTotal);
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = string.Empty;
                            Rows.Add(Row);
                        }

                        // GrandTotal leaves out TempPayments; those reach the grand total through
                        // Totals.PaymentsTotal after the loop.
                        GrandTotal += (ExclVal + ExclValL + ExclValR + ExclValE + ExclValCN + PaymentsMadeTotalT);
                        GrandTotalTax += (TaxVal + TaxValL + TaxValR + TaxValE + TaxValCN + PaymentsMadeTotalTax);
                    }

                    // A blank bold spacer separates the last revenue centre from the closing
                    // sections.
                    Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                    Row.Debtor = string.Empty;
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = string.Empty;
                    Row.FontBold = true;
                    Row.Tag = tag;
                    Rows.Add(Row);

                    bool AddedOther = false;
                    // The Other section is built once, not per revenue centre, and only for
                    // customer-invoice reports.
                    if (AccountingType == Infrastructure.Common.Enums.ReportAccountingType.CustomerInvoices)
                    {
                        // Expense-type transactions not excluded from others. The check inside the
                        // loop repeats this filter.
                        Infrastructure.Common.Structs.AccountingExportStruct ReportDataOther = new Infrastructure.Common.Structs.AccountingExportStruct()
                        {
                            Balances = pReportData.Balances,
                            Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ? pReportData.Transactions.Where(T => T.ExpenseTypeID > 0 && !T.ExcludeFromOthers).ToList() : new List<Infrastructure.Common.Structs.AccountingTransStruct>()
                        };
                        GLCodes = new List<string>();
                        Decimal OtherTotal = 0;
                        Decimal OtherTotalTax = 0;
                        if (ReportDataOther.Transactions != null && ReportDataOther.Transactions.Count > 0)
                        {
                            for (int r = 0; r < ReportDataOther.Transactions.Count; r++)
                            {
                                if (ReportDataOther.Transactions[r].ExpenseTypeID > 0 && !ReportDataOther.Transactions[r].ExcludeFromOthers)
                                {
                                    if (!GLCodes.Contains(ReportDataOther.Transactions[r].GLCode))
                                    {
                                        GLCodes.Add(ReportDataOther.Transactions[r].GLCode);

                                        for (int l = 0; l < TaxList.Count; l++)
                                        {
                                            Decimal Val = 0;
                                            Decimal TVal = 0;
                                            List<Infrastructure.Common.Structs.BalanceStruct> ItmCol = new List<Infrastructure.Common.Structs.BalanceStruct>();
                                            // Refunds, refund payment types and payment type 31
                                            // are queried twice per tax pair, as deposit and
                                            // non-deposit with CheckDeposits on; the rest once.
                                            // These structs carry no revenue centre, unlike the
                                            // expense block's.
                                            if (ReportDataOther.Transactions[r].IsReFund || SdlPaymentType.IsRefund(ReportDataOther.Transactions[r].PaymentTypeID) || ReportDataOther.Transactions[r].PaymentTypeID == 31)
                                            {
                                                ItmCol.Add(new Infrastructure.Common.Structs.BalanceStruct() { GLCode = ReportDataOther.Transactions[r].GLCode, Tax = TaxList[l], Transactions = ReportDataOther.Transactions, AccountingType = AccountingType, ReconID = pReconID, StartReconID = pStartReconID, IsDeposit = false, CheckDeposits = true, CloseDate = ReportDataOther.Balances.CloseDate, IsExpense = ReportDataOther.Transactions[r].ExpenseTypeID > 0, IsLevies = false, OnlyCreditNote = false, ExludeOthers = false });
                                                ItmCol.Add(new Infrastructure.Common.Structs.BalanceStruct() { GLCode = ReportDataOther.Transactions[r].GLCode, Tax = TaxList[l], Transactions = ReportDataOther.Transactions, AccountingType = AccountingType, StartReconID = pStartReconID, ReconID = pReconID, IsDeposit = true, CheckDeposits = true, CloseDate = ReportDataOther.Balances.CloseDate, IsExpense = ReportDataOther.Transactions[r].ExpenseTypeID > 0, IsLevies = false, OnlyCreditNote = false, ExludeOthers = false });
                                            }
                                            else
                                            {
                                                ItmCol.Add(new Infrastructure.Common.Structs.BalanceStruct() { GLCode = ReportDataOther.Transactions[r].GLCode, Tax = TaxList[l], Transactions = ReportDataOther.Transactions, AccountingType = AccountingType, StartReconID = pStartReconID, ReconID = pReconID, IsDeposit = false, CheckDeposits = false, CloseDate = ReportDataOther.Balances.CloseDate, IsExpense = ReportDataOther.Transactions[r].ExpenseTypeID > 0, IsLevies = false, OnlyCreditNote = false, ExludeOthers = false });
                                            }
                                            foreach (var Itm in ItmCol)
                                            {
                                                // This getBalances overload takes everything from
                                                // the BalanceStruct and returns both amount and tax.
                                                if (getBalances(Itm, out Val, out TVal))
                                                {
                                                    // No report-type test is needed here, since only
                                                    // customer-invoice reports reach this section.
                                                    if (ReportDataOther.Transactions[r].AdjustNegativeAmount)
                                                    {
                                                        Val *= -1;
                                                        TVal *= -1;
                                                    }

                                                    OtherTotal += Val;
                                                    OtherTotalTax += TVal;

                                                    Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                                                    Row.Debtor = pReportData.Balances.Debtor;
                                                    tag = new Infrastructure.Common.Structs.TagStruct();
                                                    tag.GLCode = ReportDataOther.Transactions[r].GLCode;
                                                    tag.ExcludeOthers = false;
                                                    tag.IsExpense = ReportDataOther.Transactions[r].ExpenseTypeID > 0;
                                                    tag.IsDeposit = Itm.IsDeposit;
                                                    tag.TaxPercentage = TaxList[l].Value;
                                                    tag.TaxID = TaxList[l].Key;
                                                    Row.Tag = tag;
                                                    Row.GLCode = ReportDataOther.Transactions[r].GLCode;
                                                    Row.GLDescription = ReportDataOther.Transactions[r].GLDescription;
                                                    Row.Folio = string.Empty;
                                                    Row.EffectiveDate = string.Empty;
                                                    Row.BankDate = string.Empty;
                                                    Row.CaptureDate = string.Empty;
                                                    Row.ExclTax = formatStringForDayEnd(Val - TVal);
                                                    Row.Tax = formatStringForDayEnd(TVal);
                                                    Row.InclTax = formatStringForDayEnd(Val);
                                                    Row.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxList[l].Value));
                                                    Row.FontBold = false;
                                                    // RowsPayments is reused as this section's buffer.
                                                    // It is empty here because every revenue-centre pass
                                                    // leaves it cleared.
                                                    RowsPayments.Add(Row);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Other rows print unsorted, then Total Other. The section total feeds
                        // Totals.OtherTotal and its tax VATZAmt, and AddedOther turns on the Grand
                        // Total Other row.
                        if (RowsPayments.Count > 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Other";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Other";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Rows.Add(Row);
                            for (int l = 0; l < RowsPayments.Count; l++)
                                Rows.Add(RowsPayments[l]);

                            RowsPayments = new List<Infrastructure.Common.Structs.AccountingSummaryExportRow>();
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Total Other";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = "Total Other";
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = formatStringForDayEnd(OtherTotal - OtherTotalTax);
                            Row.Tax = formatStringForDayEnd(OtherTotalTax);
                            Row.InclTax = formatStringForDayEnd(OtherTotal);
                            Rows.Add(Row);

                            Totals.OtherTotal += OtherTotal;
                            VATZAmt += OtherTotalTax;
                            AddedOther = true;

                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = string.Empty;
                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = string.Empty;
                            Row.Tag = tag;
                            Row.FontBold = true;
                            Rows.Add(Row);
                        }

                        // Added even when zero, which leaves GrandTotalAll unchanged in that case.
                        GrandTotalAll += OtherTotal;

                        Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                        Row.Debtor = string.Empty;
                        tag = new Infrastructure.Common.Structs.TagStruct();
                        Row.FontBold = true;
                        tag.GLCode = string.Empty;
                        Row.Tag = tag;
                        Rows.Add(Row);
                    }

                    // Grand Total Sales and Expenses shows GrandTotal inclusive with
                    // GrandTotalTax, and the exclusive figure is their difference.
                    Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                    Row.Debtor = "Grand Total Sales and Expenses";

                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Grand Total Sales and Expenses";
                    Row.Tag = tag;

                    Row.FontBold = true;
                    Row.GLCode = string.Empty;
                    Row.GLDescription = string.Empty;
                    Row.Folio = string.Empty;
                    Row.EffectiveDate = string.Empty;
                    Row.BankDate = string.Empty;
                    Row.CaptureDate = string.Empty;
                    Row.ExclTax = formatStringForDayEnd(GrandTotal - GrandTotalTax);
                    Row.Tax = formatStringForDayEnd(GrandTotalTax);
                    Row.InclTax = formatStringForDayEnd(GrandTotal);
                    Rows.Add(Row);

                    // RevenueTotal is the same GrandTotal printed above, which is also added into
                    // GrandTotalAll.
                    Totals.RevenueTotal = GrandTotal;
                    GrandTotalAll += GrandTotal;

                    // Grand Total Payments shows only an inclusive figure, taken from
                    // Totals.PaymentsTotal.
                    Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                    Row.Debtor = "Grand Total Payments";

                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Grand Total Payments";
                    Row.Tag = tag;

                    Row.FontBold = true;
                    Row.GLCode = string.Empty;
                    Row.GLDescription = string.Empty;
                    Row.Folio = string.Empty;
                    Row.EffectiveDate = string.Empty;
                    Row.BankDate = string.Empty;
                    Row.CaptureDate = string.Empty;
                    Row.ExclTax = string.Empty;
                    Row.Tax = string.Empty;
                    Row.InclTax = formatStringForDayEnd(Totals.PaymentsTotal);
                    Rows.Add(Row);

                    GrandTotalAll += Totals.PaymentsTotal;

                    // Grand Total Other appears only if the Other section printed rows.
                    if (AddedOther)
                    {
                        Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                        Row.Debtor = "Grand Total Other";

                        tag = new Infrastructure.Common.Structs.TagStruct();
                        tag.GLCode = "Grand Total Other";
                        Row.Tag = tag;

                        Row.FontBold = true;
                        Row.GLCode = string.Empty;
                        Row.GLDescription = string.Empty;
                        Row.Folio = string.Empty;
                        Row.EffectiveDate = string.Empty;
                        Row.BankDate = string.Empty;
                        Row.CaptureDate = string.Empty;
                        Row.ExclTax = formatStringForDayEnd(Totals.OtherTotal - VATZAmt);
                        Row.Tax = formatStringForDayEnd(VATZAmt);
                        Row.InclTax = formatStringForDayEnd(Totals.OtherTotal);
                        Rows.Add(Row);
                    }

                    // Grand Total shows only an inclusive figure, the sum of every addition made
                    // to GrandTotalAll above.
                    Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                    Row.Debtor = "Grand Total";

                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = "Grand Total";
                    Row.Tag = tag;

                    Row.FontBold = true;
                    Row.GLCode = string.Empty;
                    Row.GLDescription = string.Empty;
                    Row.Folio = string.Empty;
                    Row.EffectiveDate = string.Empty;
                    Row.BankDate = string.Empty;
                    Row.CaptureDate = string.Empty;
                    Row.ExclTax = string.Empty;
                    Row.Tax = string.Empty;
                    Row.InclTax = formatStringForDayEnd(GrandTotalAll);
                    Rows.Add(Row);

                    // A trailing blank bold row closes the summary before the supplier block.
                    Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                    Row.Debtor = string.Empty;
                    tag = new Infrastructure.Common.Structs.TagStruct();
                    tag.GLCode = string.Empty;
                    Row.Tag = tag;
                    Row.FontBold = true;
                    Rows.Add(Row);

                    // Supplier figures from goods-received invoices and credit notes. They are
                    // kept apart from every total above and reach neither Totals nor
                    // GrandTotalAll.
                    Decimal NewGrandTotal = 0;
                    Decimal NewGrandTotalTax = 0;
                    Decimal NewReturns = 0, NewReturnsTax = 0;
                    Decimal NewSales = 0, NewSalesTax = 0;
                    Decimal NewExpenses = 0, NewExpensesTax = 0;
                    Decimal NewCreditNotes = 0, NewCreditNotesTax = 0;
                    Decimal NewDeposits = 0, NewDepositsTax = 0;
                    Decimal NewDepositsUnAlloc = 0, NewDepositsUnAllocTax = 0;
                    Decimal NewPayments = 0, NewPaymentsTax = 0;
                    Decimal NewPaymentsAlloc = 0, NewPaymentsAllocTax = 0;
                    Decimal NewPaymentsUnAlloc = 0, NewPaymentsUnAllocTax = 0;
                    Decimal NewOther = 0, NewOtherTax = 0;

                    // && binds tighter than ||, so this reads as invoices present or credit notes
                    // present, each guarded against null.
                    if (pReportData.GRVInvoices != null && pReportData.GRVInvoices.Count > 0 || pReportData.GRVCreditNotes != null && pReportData.GRVCreditNotes.Count > 0)
                    {
                        // First overload on invoices, with credit notes passed as the last
                        // argument. The first and sixth flags choose the figure: false and false
                        // for NewSales, false and true for NewExpenses, true and false for
                        // NewOther.
                        getGRVBalances(false, pReportData.GRVInvoices, AccountingType, pStartReconID, pReconID, false, string.Empty, out NewSales, out NewSalesTax, pReportData.GRVCreditNotes);
                        getGRVBalances(false, pReportData.GRVInvoices, AccountingType, pStartReconID, pReconID, true, string.Empty, out NewExpenses, out NewExpensesTax, pReportData.GRVCreditNotes);
                        getGRVBalances(true, pReportData.GRVInvoices, AccountingType, pStartReconID, pReconID, false, string.Empty, out NewOther, out NewOtherTax, pReportData.GRVCreditNotes);

                        // Second overload on invoices: flags true and false give NewDeposits, and
                        // false and true give NewDepositsUnAlloc.
                        getGRVBalances(true, false, string.Empty, pReportData.GRVInvoices, out NewDeposits, out NewDepositsTax);
                        getGRVBalances(false, true, string.Empty, pReportData.GRVInvoices, out NewDepositsUnAlloc, out NewDepositsUnAllocTax);

                        // Invoice side of the supplier total, with the expenses figure entering
                        // net of its tax. Example: NewSales 230 and NewExpenses 115 with tax 15,
                        // others zero, give 330.
                        NewGrandTotal = NewSales + (NewExpenses - NewExpensesTax) + NewOther + NewDeposits + NewDepositsUnAlloc;

                        // The same five queries on credit notes, with null as the last argument.
                        getGRVBalances(false, pReportData.GRVCreditNotes, AccountingType, pStartReconID, pReconID, false, string.Empty, out NewReturns, out NewReturnsTax, null);
                        getGRVBalances(false, pReportData.GRVCreditNotes, AccountingType, pStartReconID, pReconID, true, string.Empty, out NewCreditNotes, out NewCreditNotesTax, null);
                        getGRVBalances(true, pReportData.GRVCreditNotes, AccountingType, pStartReconID, pReconID, false, string.Empty, out NewPayments, out NewPaymentsTax, null);
                        getGRVBalances(true, false, string.Empty, pReportData.GRVCreditNotes, out NewPaymentsAlloc, out NewPaymentsAllocTax);
                        getGRVBalances(false, true, string.Empty, pReportData.GRVCreditNotes, out NewPaymentsUnAlloc, out NewPaymentsUnAllocTax);
                        // NewGrandTotalTax holds the credit-note side total built the same way,
                        // not a tax. It is then added into NewGrandTotal.
                        NewGrandTotalTax = NewReturns + (NewCreditNotes - NewCreditNotesTax) + NewPayments + NewPaymentsAlloc + NewPaymentsUnAlloc;

                        NewGrandTotal += NewGrandTotalTax;

                        // Each invoice figure absorbs its credit-note counterpart, so every row
                        // below prints one combined amount.
                        NewSales += NewReturns;
                        NewSalesTax += NewReturnsTax;

                        NewExpenses += NewCreditNotes;
                        NewExpensesTax += NewCreditNotesTax;

                        NewOther += NewPayments;
                        NewOtherTax += NewPaymentsTax;

                        NewDeposits += NewPaymentsAlloc;
                        NewDepositsTax += NewPaymentsAllocTax;

                        NewDepositsUnAlloc += NewPaymentsUnAlloc;
                        NewDepositsUnAllocTax += NewPaymentsUnAllocTax;

                        // The bold supplier row is labelled with mSuppliersGLCode and shows the
                        // combined supplier total as a credit.
                        if (NewGrandTotal != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = mSuppliersGLCode;

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = mSuppliersGLCode;
                            tag.SupplierName = string.Empty;
                            Row.Tag = tag;

                            Row.FontBold = true;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = string.Empty;
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage =string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(NewGrandTotal);
                            Rows.Add(Row);
                        }

                        // The C.O.S. (Incl.) row shows the combined NewSales as a credit with its
                        // tax beside it.
                        if (NewSales != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "C.O.S. (Incl.)";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = mSuppliersGLCode;
                            tag.SupplierName = string.Empty;
                            Row.Tag = tag;

                            Row.FontBold = false;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = formatStringForDayEnd(NewSalesTax);
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(NewSales);
                            Rows.Add(Row);
                        }

                        // The C.O.S. (Excl.) row shows NewExpenses net of its tax, with the tax
                        // column fixed at 0.00. Example: 115 with tax 15 prints a credit of 100.
                        if (NewExpenses != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "C.O.S. (Excl.)";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = mSuppliersGLCode;
                            tag.SupplierName = string.Empty;
                            Row.Tag = tag;

                            Row.FontBold = false;
                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = "0.00";
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(NewExpenses - NewExpensesTax);
                            Rows.Add(Row);
                        }

                        // The General Expenses row takes the combined NewOther and its tax.
                        if (NewOther != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "General Expenses";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = mSuppliersGLCode;
                            tag.SupplierName = string.Empty;
                            Row.Tag = tag;

                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = formatStringForDayEnd(NewOtherTax);
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(NewOther);
                            Row.FontBold = false;
                            Rows.Add(Row);
                        }

                        // The row labelled Delivery Fee takes NewDeposits, the first
                        // second-overload figure merged with NewPaymentsAlloc.
                        if (NewDeposits != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Delivery Fee";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = mSuppliersGLCode;
                            tag.SupplierName = string.Empty;
                            Row.Tag = tag;

                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = formatStringForDayEnd(NewDepositsTax);
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(NewDeposits);
                            Row.FontBold = false;
                            Rows.Add(Row);
                        }

                        // The row labelled Discount takes NewDepositsUnAlloc, merged with
                        // NewPaymentsUnAlloc.
                        if (NewDepositsUnAlloc != 0)
                        {
                            Row = new Infrastructure.Common.Structs.AccountingSummaryExportRow();
                            Row.Debtor = "Discount";

                            tag = new Infrastructure.Common.Structs.TagStruct();
                            tag.GLCode = mSuppliersGLCode;
                            tag.SupplierName = string.Empty;
                            Row.Tag = tag;

                            Row.GLCode = string.Empty;
                            Row.GLDescription = string.Empty;
                            Row.Folio = string.Empty;
                            Row.EffectiveDate = string.Empty;
                            Row.BankDate = string.Empty;
                            Row.CaptureDate = string.Empty;
                            Row.ExclTax = string.Empty;
                            Row.Tax = formatStringForDayEnd(NewDepositsUnAllocTax);
                            Row.InclTax = string.Empty;
                            Row.TaxPercentage = string.Empty;
                            Row.TotalCredit = formatStringForDayEnd(NewDepositsUnAlloc);
                            Row.FontBold = false;
                            Rows.Add(Row);
                        }
                    }
                }

                // The model returns the labels, the ordered rows, the caller's pReportData as
                // changed above, and the totals.
                return new Infrastructure.Common.Structs.AccountingSummaryExportModel()
                {
                    Labels = Labels,
                    Rows = Rows,
                    ReportData = pReportData,
                    Totals = Totals
                };
            }
            catch (Exception)
            {
                // The exception is rethrown with its stack trace intact; nothing is logged or
                // wrapped here.
                throw;
            }

        }
    }
}
