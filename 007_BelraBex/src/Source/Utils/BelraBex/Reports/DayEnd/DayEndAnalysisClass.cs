/*
 * Builds the rows for the deposits part of a day-end accounting summary and returns them with a
 * numeric total. It takes one of four paths, chosen by report type and then by accounting type.
 * The receipt-line path filters transactions already held in ReportData. The deposits path filters
 * recon data from GarletorMonthEnds.GetDepositLedgerReportData. The Pnl path merges current and
 * previous ledger transactions. The last path queries the transactions table with SQL built here.
 * Each path adds detail rows first, then bold subtotal rows, with blank models as spacers.
 * Exceptions are logged and not rethrown.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        #region Subs and Functions
        #region Accounting Summary Deposits

        /// <summary>
        /// Returns the display rows and the running total. The meaning of the total depends on the
        /// path: receipt-line rows sum to the deposit balance; on the deposits path it is applied
        /// plus reversals plus refunds; on the Pnl path and most of the SQL path, refunds and
        /// cancellation fees are added in after the "Total" row is written. pReconID selects the
        /// recon or export period, and pAccountingType selects which ID columns and tables are
        /// used.
        /// </summary>
        public static async Task<(List<AccountingSummaryDepositsModel> Items, decimal TotalAmount)> AccountingSummaryDeposits(AccountingExportStruct ReportData, AccountingSummaryDepositsReportType pReportType, ReportAccountingType pAccountingType, int pReconID)
        {
            // Shared by every path: items collects detail and summary rows in display order.
            // total, totalRefunds and totalCanFees start at zero, so a path that finds nothing
            // still returns an empty or summary-only list with total 0.
            List<AccountingSummaryDepositsModel> items = new List<AccountingSummaryDepositsModel>();
            string strrow;
            decimal total = 0;
            decimal totalRefunds = 0;
            decimal totalCanFees = 0;

            try
            {
                // Receipt-line rows are built only when Transactions is non-null and non-empty;
                // otherwise no rows are added, not even the balance row, and the total stays 0.
                if (pReportType == AccountingSummaryDepositsReportType.ReceiptLine)
                {
                    if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < ReportData.Transactions.Count; i++)
                        {
                            // Inside this branch only the ReceiptLine clause can match. A row
                            // qualifies when it is a payment (PaymentTypeID > 0) that was banked
                            // on or before the close date but takes effect after it. For example,
                            // with close date 31/03, bank date 30/03 and effective date 02/04, the
                            // row is included; with an effective date of 31/03 it is not.
                            if (
                                ((pReportType == AccountingSummaryDepositsReportType.ReceiptLine) && ((ReportData.Transactions[i].PaymentTypeID > 0) && ((ReportData.Transactions[i].EffectiveDate > ReportData.Balances.CloseDate) && (ReportData.Transactions[i].BankDate <= ReportData.Balances.CloseDate))))
                                ||
                                ((pReportType == AccountingSummaryDepositsReportType.Deposits) && ((ReportData.Transactions[i].PaymentTypeID > 0) && ((ReportData.Transactions[i].EffectiveDate <= ReportData.Balances.CloseDate) && (ReportData.Transactions[i].BankDate < ReportData.Transactions[i].EffectiveDate))))
                               )
                            {
                                // The raw signed amount is summed unchanged; the bold balance row
                                // below shows this sum.
                                total += ReportData.Transactions[i].Amount;

                                // strrow is reset for every row so a transaction without a
                                // reservation gets an empty folio rather than the previous row's
                                // reservation number.
                                strrow = "";
                                if (ReportData.Transactions[i].ReservationID > 0)
                                {
                                    strrow = ReportData.Transactions[i].ReservationID.ToString();
                                }

                                AccountingSummaryDepositsModel item = new AccountingSummaryDepositsModel()
                                {
                                    Folio = strrow,
                                    Tag = ReportData.Transactions[i].TransactionID.ToString(),
                                    EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy"),
                                    BankDate = ReportData.Transactions[i].BankDate.ToString("dd/MM/yyyy"),
                                    CaptureDate = ReportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy"),
                                    PaymentDescription = ReportData.Transactions[i].Description
                                };
                                // Only one of the two name columns is filled: the company name
                                // wins when present, and the guest name is used only when the
                                // company name is null or empty.
                                if (!string.IsNullOrEmpty(ReportData.Transactions[i].CompanyName))
                                {
                                    item.CompanyName = ReportData.Transactions[i].CompanyName;
                                }
                                else
                                {
                                    item.GuestName = ReportData.Transactions[i].GuestName;
                                }
                                // Amount is the formatted text for display, while AmountNumber
                                // keeps the raw decimal for any numeric use by the caller.
                                item.Amount = formatStringForDayEnd(ReportData.Transactions[i].Amount);
                                item.AmountNumber = ReportData.Transactions[i].Amount;
                                item.FontBold = false;
                                items.Add(item);
                            }
                        }
                        // A default model acts as a blank spacer line before the bold "Deposit
                        // Account Balance" row, whose amount is the sum of every included row.
                        items.Add(new AccountingSummaryDepositsModel());
                        items.Add(new AccountingSummaryDepositsModel()
                        {
                            Folio = "Deposit Account Balance",
                            Tag = "Deposit Account Balance",
                            FontBold = true,
                            EffectiveDate = string.Empty,
                            BankDate = string.Empty,
                            CaptureDate = string.Empty,
                            PaymentDescription = string.Empty,
                            CompanyName = string.Empty,
                            GuestName = string.Empty,
                            Amount = formatStringForDayEnd(total)
                        });
                    }
                }
                else if (pReportType == AccountingSummaryDepositsReportType.Deposits)
                {
                    // Three buckets are kept so rows can be printed grouped: applied rows go
                    // straight into items, while reversals and refunds are held back and appended
                    // after the "Total Applied" row.
                    decimal amount;
                    List<AccountingSummaryDepositsModel> reversals = new List<AccountingSummaryDepositsModel>();
                    List<AccountingSummaryDepositsModel> refCanc = new List<AccountingSummaryDepositsModel>();
                    decimal totalapplied = 0;
                    decimal totalReversals = 0;

                    (AccountingReconStruct reconData, LedgerMovements ledgerMovements) = await GarletorMonthEnds.GetDepositLedgerReportData(pReconID, ReportData.Balances.CloseDate, -1, ReportData.Balances.PrevCloseDate, (int)pAccountingType);

                    // reconData comes from GetDepositLedgerReportData for this recon, bounded by
                    // the close date and the previous close date; its PrevReconDate and ReconDate
                    // drive the date window checked below.
                    for (int i = 0; i < reconData.Transactions.Count; i++)
                    {
                        // Pnl accounting delegates the decision to TransIsDepositApplied. Other
                        // types need a reservation and a recon ID, and either a payment type or
                        // the cancellation product. Ordinary payments must come from an earlier
                        // recon and be effective after PrevReconDate and no later than ReconDate.
                        // Refunds and cancellations must belong to this recon, have a deposit as
                        // their original transaction, and only be effective after PrevReconDate,
                        // with no upper date bound.
                        if ((pAccountingType == ReportAccountingType.Pnl &&
                             TransIsDepositApplied(reconData.Transactions, reconData.Transactions[i], pReconID)) ||
                            ((pAccountingType != ReportAccountingType.Pnl) &&
                            (reconData.Transactions[i].PaymentTypeID > 0 || (reconData.Transactions[i].ProductID == (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION)) &&
                            (reconData.Transactions[i].ReservationID > 0) &&
                            (reconData.Transactions[i].ReconID > 0) &&
                            (!reconData.Transactions[i].IsReFund && reconData.Transactions[i].ProductID != (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION && reconData.Transactions[i].ReconID < pReconID ||
                            ((reconData.Transactions[i].IsReFund || reconData.Transactions[i].ProductID == (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION) && reconData.Transactions[i].ReconID == pReconID)) &&
                            ((!reconData.Transactions[i].IsReFund && reconData.Transactions[i].ProductID != (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION) || reconData.Transactions[i].OrigTranIsDeposit) &&
                            (reconData.Transactions[i].EffectiveDate > reconData.PrevReconDate) &&
                            ((!reconData.Transactions[i].IsReFund && reconData.Transactions[i].ProductID != (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION && reconData.Transactions[i].EffectiveDate <= reconData.ReconDate) ||
                            (reconData.Transactions[i].IsReFund || reconData.Transactions[i].ProductID == (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION)))
                           )
                        {
                            // The stored amount is negated for display. For example, a stored -500
                            // becomes 500, which is added to total and to its bucket, while
                            // AmountNumber below still records -500.
                            amount = -1 * reconData.Transactions[i].Amount;
                            // Rows tied to a refund or cancellation are adjusted by
                            // getPaymentAmounts, which looks across the same transaction list for
                            // this recon, so the shown amount is the negated value plus that
                            // result.
                            if (reconData.Transactions[i].RefundID > 0 || reconData.Transactions[i].CancellationID > 0)
                            {
                                decimal paymentAmount = getPaymentAmounts(reconData.Transactions, reconData.Transactions[i], pReconID);
                                amount = amount + paymentAmount;
                            }

                            int reservationID = reconData.Transactions[i].ReservationID;
                            AccountingSummaryDepositsModel item = new AccountingSummaryDepositsModel()
                            {
                                Folio = reservationID > 0 ? reservationID.ToString() : "",
                                Tag = reconData.Transactions[i].TransactionID.ToString(),
                                EffectiveDate = reconData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy"),
                                BankDate = reconData.Transactions[i].BankDate.ToString("dd/MM/yyyy"),
                                CaptureDate = reconData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy"),
                                PaymentDescription = reconData.Transactions[i].Description,
                                GuestName = reconData.Transactions[i].GuestName,
                                CompanyName = reconData.Transactions[i].CompanyName
                            };
                            total = total + amount;
                            item.Amount = formatStringForDayEnd(amount);

                            // AmountNumber deliberately keeps the unnegated, unadjusted stored
                            // amount, so it can differ in sign and size from the formatted Amount.
                            item.AmountNumber = reconData.Transactions[i].Amount;
                            item.FontBold = false;
                            // Grouping is by RefundID first, then IsReversal. A cancellation row
                            // (CancellationID set, no RefundID) that is not a reversal lands in
                            // the applied group, and a row with both a refund ID and the reversal
                            // flag counts only as a refund.
                            if (reconData.Transactions[i].RefundID > 0)
                            {
                                totalRefunds += amount;
                                refCanc.Add(item);
                            }
                            else if (reconData.Transactions[i].IsReversal)
                            {
                                totalReversals += amount;
                                reversals.Add(item);
                            }
                            else
                            {
                                totalapplied += amount;
                                items.Add(item);
                            }
                        }
                    }

                    // "Total Applied" is always written, even when no applied rows were found, in
                    // which case it shows the formatted zero.
                    items.Add(new AccountingSummaryDepositsModel()
                    {
                        Folio = "Total Applied",
                        Tag = "Total Applied",
                        FontBold = true,
                        EffectiveDate = string.Empty,
                        BankDate = string.Empty,
                        CaptureDate = string.Empty,
                        PaymentDescription = string.Empty,
                        CompanyName = string.Empty,
                        GuestName = string.Empty,
                        Amount = formatStringForDayEnd(totalapplied)
                    });

                    // The reversal heading, its rows and the "Total Reversals" line appear only
                    // when at least one reversal was collected.
                    if (reversals.Count > 0)
                    {
                        items.Add(new AccountingSummaryDepositsModel());
                        items.Add(new AccountingSummaryDepositsModel()
                        {
                            Folio = "Reversals",
                            Tag = "Reversals",
                            FontBold = true,
                            EffectiveDate = string.Empty,
                            BankDate = string.Empty,
                            CaptureDate = string.Empty,
                            PaymentDescription = string.Empty,
                            CompanyName = string.Empty,
                            GuestName = string.Empty
                        });
                        items.AddRange(reversals);
                        items.Add(new AccountingSummaryDepositsModel()
                        {
                            Folio = "Total Reversals",
                            Tag = "Total Reversals",
                            FontBold = true,
                            EffectiveDate = string.Empty,
                            BankDate = string.Empty,
                            CaptureDate = string.Empty,
                            PaymentDescription = string.Empty,
                            CompanyName = string.Empty,
                            GuestName = string.Empty,
                            Amount = formatStringForDayEnd(totalReversals)
                        });
                    }

                    // The refunds block mirrors the reversals block and is skipped entirely when
                    // no row had a RefundID.
                    if (refCanc.Count > 0)
                    {
                        items.Add(new AccountingSummaryDepositsModel());
                        items.Add(new AccountingSummaryDepositsModel()
                        {
                            Folio = "Refunds",
                            Tag = "Refunds",
                            FontBold = true,
                            EffectiveDate = string.Empty,
                            BankDate = string.Empty,
                            CaptureDate = string.Empty,
                            PaymentDescription = string.Empty,
                            CompanyName = string.Empty,
                            GuestName = string.Empty
                        });
                        items.AddRange(refCanc);
                        items.Add(new AccountingSummaryDepositsModel()
                        {
                            Folio = "Total Refunds",
                            Tag = "Total Refunds",
                            FontBold = true,
                            EffectiveDate = string.Empty,
                            BankDate = string.Empty,
                            CaptureDate = string.Empty,
                            PaymentDescription = string.Empty,
                            CompanyName = string.Empty,
                            GuestName = string.Empty,
                            Amount = formatStringForDayEnd(totalRefunds)
                        });
                    }

                    // The closing "Total" row uses total, which equals totalapplied +
                    // totalReversals + totalRefunds, because every included row was added to total
                    // and to exactly one bucket.
                    items.Add(new AccountingSummaryDepositsModel());
                    items.Add(new AccountingSummaryDepositsModel()
                    {
                        Folio = "Total",
                        Tag = "Total Sales",
                        FontBold = true,
                        EffectiveDate = string.Empty,
                        BankDate = string.Empty,
                        CaptureDate = string.Empty,
                        PaymentDescription = string.Empty,
                        CompanyName = string.Empty,
                        GuestName = string.Empty,
                        Amount = formatStringForDayEnd(total)
                    });
                }
                else if (pAccountingType == ReportAccountingType.Pnl)
                {
                    // Reached only for report types other than ReceiptLine and Deposits. This path
                    // rebuilds the deposit ledger from the ledger transactions of this recon and
                    // the one before it.
                    decimal amount;
                    (DateTime PrevReconDate, int PrevRecoinID, DateTime ReconDate) dayEndDates = await GarletorMonthEnds.GetDayEndDates(pReconID);
                    // The previous recon's own predecessor and date are needed to fetch the
                    // previous recon's ledger over its correct window.
                    int prevReconID = dayEndDates.PrevRecoinID;
                    DateTime ReconDate = dayEndDates.ReconDate;
                    int prevPrevReconID = -1;
                    // With no earlier recon, the previous-previous date defaults to the smallest
                    // value a SQL Server datetime accepts, so the later ledger query has no lower
                    // date limit.
                    SqlDateTime sqlminDate = SqlDateTime.MinValue;
                    DateTime prevPrevReconDate = sqlminDate.Value;
                    // The date lookup runs only for a positive previous ID; otherwise
                    // prevPrevReconID stays -1 and the minimum date above is kept.
                    if (prevReconID > 0)
                    {
                        (DateTime PrevReconDate2, int PrevRecoinID2, DateTime ReconDate2) dayEndDates2 = await GarletorMonthEnds.GetDayEndDates(prevReconID);
                        prevPrevReconID = dayEndDates2.PrevRecoinID2;
                        prevPrevReconDate = dayEndDates2.ReconDate2;
                    }

                    // prevtrans stays empty when there is no previous recon (-1), so the
                    // carry-over step below finds nothing to add.
                    List<AccountingTransStruct> prevtrans = new List<AccountingTransStruct>();
                    if (prevReconID != -1)
                    {
                        (prevtrans, _) = await GarletorMonthEnds.GetLedgerTransactions(prevReconID, LedgerType.All, prevPrevReconID, prevPrevReconDate, true, true);
                    }

                    List<AccountingTransStruct> curtrans;
                    (curtrans, _) = await GarletorMonthEnds.GetLedgerTransactions(pReconID, LedgerType.All, prevReconID, ReconDate, false, true);

                    // From the current ledger, all Dep_Reservation rows are kept, but Dep_Company
                    // rows only when they are refunds, cancellations or levy rows, that is, rows
                    // with a LevySourceTranID.
                    List<AccountingTransStruct> trans = curtrans.Where(T => ((T.Section == (uint)LedgerSection.Dep_Reservation || (T.Section == (uint)LedgerSection.Dep_Company && (T.IsReFund || T.ProductID == (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION || T.LevySourceTranID > 0))))).ToList();
                    // A previous-recon deposit payment is carried into this list only when it is a
                    // non-refund payment on Dep_Reservation, absent from the current
                    // Dep_Reservation rows, and referenced by some current row in another section
                    // through RefundID or CancellationID. This keeps an earlier payment whose
                    // refund or cancellation lands in this recon.
                    List<AccountingTransStruct> prd = prevtrans.Where(P => (P.Section == (uint)LedgerSection.Dep_Reservation) && (P.TransactionID > 0 && P.PaymentTypeID > 0 && P.IsReFund == false) && ((trans.Any(T => ((T.Section == (uint)LedgerSection.Dep_Reservation) && T.TransactionID == P.TransactionID)) == false) && (trans.Any(T => ((T.Section != (uint)LedgerSection.Dep_Reservation) && ((T.RefundID == P.TransactionID || T.CancellationID == P.TransactionID)))) == true))).ToList();
                    trans.AddRange(prd);

                    // Sorting by reservation and then transaction keeps each payment next to its
                    // related rows in the printed list.
                    trans = trans.OrderBy(T => T.ReservationID).ThenBy(T => T.TransactionID).ToList();

                    for (int i = 0; i < trans.Count; i++)
                    {
                        // Dep_Company rows must also carry ReportData.ExportID as their recon to
                        // be shown; carried-over payments are Dep_Reservation rows, so they always
                        // pass this check.
                        if ((trans[i].Section == (uint)LedgerSection.Dep_Reservation) || (trans[i].Section == (uint)LedgerSection.Dep_Company && trans[i].ReconID == ReportData.ExportID && (trans[i].IsReFund || trans[i].ProductID == (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION || trans[i].LevySourceTranID > 0)))
                        {
                            // The amount is negated here and negated back after the refund
                            // adjustment, so the adjustment is effectively subtracted from the
                            // stored amount.
                            amount = -1 * (decimal)trans[i].Amount;

                            // For a deposit payment, every Dep_Company row in the list that
                            // refunds or cancels it is folded into its amount. For example, a
                            // stored 1000 with one linked Dep_Company row of 300 gives -1000 + 300
                            // = -700, which becomes 700 after the second negation.
                            if ((trans[i].Section == (uint)LedgerSection.Dep_Reservation) && (trans[i].PaymentTypeID > 0 && trans[i].IsReFund == false))
                            {
                                List<AccountingTransStruct> refAmounts = trans.FindAll(T => ((T.RefundID == trans[i].TransactionID || T.CancellationID == trans[i].TransactionID)));
                                for (int j = 0; j < refAmounts.Count; j++)
                                {
                                    if (refAmounts[j].Section == (uint)LedgerSection.Dep_Company)
                                    {
                                        amount = amount + refAmounts[j].Amount;
                                    }
                                }
                            }
                            int reservationID = trans[i].ReservationID;
                            strrow = reservationID > 0 ? reservationID.ToString() : "";

                            AccountingSummaryDepositsModel item = new AccountingSummaryDepositsModel()
                            {
                                Folio = strrow,
                                Tag = trans[i].TransactionID.ToString(),
                                EffectiveDate = trans[i].EffectiveDate.ToString("dd/MM/yyyy"),
                                BankDate = trans[i].BankDate.ToString("dd/MM/yyyy"),
                                CaptureDate = trans[i].CreatedDate.ToString("dd/MM/yyyy"),
                                PaymentDescription = trans[i].Description,
                                GuestName = trans[i].GuestName,
                                CompanyName = trans[i].CompanyName
                            };
                            // From here the amount has the stored sign again, adjusted by any
                            // linked refund or cancellation rows.
                            amount = amount * -1;
                            // Cancellation-product rows and levy rows count as cancellation fees;
                            // other refunds go to the refund column; everything else goes to the
                            // main amount. Each row therefore fills exactly one of the three
                            // columns and one of the three totals.
                            if ((trans[i].ProductID == (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION || trans[i].LevySourceTranID > 0))
                            {
                                totalCanFees += amount;
                                item.CancellationFee = formatStringForDayEnd(amount);
                            }
                            else
                            {
                                if (trans[i].IsReFund)
                                {
                                    totalRefunds += amount;
                                    item.RefundAmount = formatStringForDayEnd(amount);
                                }
                                else
                                {
                                    item.Amount = formatStringForDayEnd(amount);
                                    total += amount;
                                }
                            }
                            // As on the other paths, AmountNumber keeps the raw stored amount
                            // rather than the adjusted one.
                            item.AmountNumber = trans[i].Amount;
                            item.FontBold = false;
                            items.Add(item);
                        }
                    }

                    // The "Total" row shows the three column totals side by side before they are
                    // combined.
                    items.Add(new AccountingSummaryDepositsModel());
                    items.Add(new AccountingSummaryDepositsModel()
                    {
                        Folio = "Total",
                        Tag = "Total Sales",
                        FontBold = true,
                        EffectiveDate = string.Empty,
                        BankDate = string.Empty,
                        CaptureDate = string.Empty,
                        PaymentDescription = string.Empty,
                        CompanyName = string.Empty,
                        GuestName = string.Empty,
                        Amount = formatStringForDayEnd(total),
                        CancellationFee = formatStringForDayEnd(totalCanFees),
                        RefundAmount = formatStringForDayEnd(totalRefunds)
                    });

                    // The balance and the returned total combine all three columns. For example,
                    // 700 applied, -200 refunds and 50 fees give a balance of 550.
                    total += totalRefunds + totalCanFees;

                    items.Add(new AccountingSummaryDepositsModel());
                    items.Add(new AccountingSummaryDepositsModel()
                    {
                        Folio = "Deposit Account Balance",
                        Tag = "Deposit Account Balance",
                        FontBold = true,
                        EffectiveDate = string.Empty,
                        BankDate = string.Empty,
                        CaptureDate = string.Empty,
                        PaymentDescription = string.Empty,
                        CompanyName = string.Empty,
                        GuestName = string.Empty,
                        Amount = formatStringForDayEnd(total)
                    });
                }
                else
                {
                    // Fallback path for report types other than ReceiptLine and Deposits when the
                    // accounting type is not Pnl. It reads transactions straight from the database
                    // with SQL assembled below.
                    decimal amount;
                    // exportIDField names the column that records which recon or export a
                    // transaction belongs to; it is substituted into the refund subquery and the
                    // export filter. For any type not listed it stays empty.
                    string exportIDField = string.Empty;
                    if (pAccountingType == ReportAccountingType.Pnl) exportIDField = "SalesReconID";
                    else if (pAccountingType == ReportAccountingType.Operations) exportIDField = "MonthEndID";
                    else if (pAccountingType == ReportAccountingType.Pastel) exportIDField = "Pastel_ExportID";

                    // Columns 0 to 8, in order: reservation, transaction ID, effective, bank and
                    // created dates, comments, account name, contact full name and amount. The
                    // reader below reads them by these positions, so the order must stay in step.
                    String sql = " SELECT T.ReservationID,T.TransactionID,T.DateEffective,T.BankDate,T.DateCreated,T.Comments,(SELECT ISNULL(A.Name,'') FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=T.AccountID),(SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=T.ContactID),T.Amount";
                    // sqlwhere matches cancellation-product rows and is reused in the WHERE clause
                    // and the related-transaction check.
                    string sqlwhere = "(T.ProductID=" + ((uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION).ToString() + ")";
                    // Outside the Deposits report type, three more columns are added: 9 is the
                    // payment type, 10 is an offsetting amount, and 11 is a refund flag. The
                    // reader uses positions 9 to 11 only on that path.
                    if (pReportType != AccountingSummaryDepositsReportType.Deposits)
                    {
                        // Column 10 is 0 unless GetIsRefundString(false, "T", "P") holds. When it
                        // holds, it sums amounts of transactions exported before pReconID (and,
                        // except for Pastel, not reversed by then) on the same reservation and the
                        // same account or contact. Those transactions must be refunds or
                        // cancellations of T, levies of a cancellation of T, or unlinked
                        // cancellation, levy or payment rows, subject to the nested COUNT
                        // conditions.
                        sql += ",T.PaymentTypeID,(CASE WHEN (" + GarletorMonthEnds.GetIsRefundString(false, "T", "P") + ") THEN (SELECT (ISNULL((SELECT SUM(T3.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T3 WITH (NOLOCK) WHERE" +
                               string.Format(" (T3.{0} IS NOT NULL AND T3.{1} < {2})", exportIDField, exportIDField, pReconID) +
                               (pAccountingType == ReportAccountingType.Pastel ? "" : string.Format(" AND (T3.Reversed_{0} IS NULL OR T3.Reversed_{1} > {2})", exportIDField, exportIDField, pReconID)) +
                                                                                    " AND T3.ReservationID =T.ReservationID AND ((T.AccountID IS NOT NULL AND T3.AccountID=T.AccountID) OR (T.ContactID IS NOT NULL AND T3.ContactID=T.ContactID)) AND ((T3.Refund_TransactionID IS NOT NULL AND T3.Refund_TransactionID=T.TransactionID) OR (T3.Cancellation_TransactionID IS NOT NULL AND T3.Cancellation_TransactionID=T.TransactionID) OR (T3.LevySource_TransactionID IS NOT NULL AND ((SELECT CF.TransactionID FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " CF WITH (NOLOCK) WHERE CF.TransactionID=T3.LevySource_TransactionID AND CF.Cancellation_TransactionID IS NOT NULL AND CF.Cancellation_TransactionID=T.TransactionID) IS NOT NULL)) OR (((T3.Refund_TransactionID IS NULL AND T3.Cancellation_TransactionID IS NULL)) AND (" +
                                                                                     string.Format("(T3.ProductID={0})", (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION) +
                                                                                     string.Format(" OR (T3.LevySource_TransactionID IS NOT NULL AND ((SELECT CF.ProductID FROM {0} CF WITH (NOLOCK) WHERE CF.TransactionID=T3.LevySource_TransactionID)={1}))", GarletorCache.GetSharedTableName("SdTransactions"), (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION) +
                                                                                     " OR (T3.PaymentTypeID IS NOT NULL AND ((T3.DateCreated<T.DateCreated) OR (" + GarletorMonthEnds.GetIsRefundString(true, "T3", "") + ")))) AND ((SELECT COUNT(*) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK)" +
                                                                                     string.Format(" WHERE (T2.{0} IS NOT NULL AND T2.{1} < {2}) AND T2.TransactionID<>T3.TransactionID AND T2.ReservationID =T3.ReservationID AND ((T3.AccountID IS NOT NULL AND T2.AccountID=T3.AccountID) OR (T3.ContactID IS NOT NULL AND T2.ContactID=T3.ContactID))", exportIDField, exportIDField, pReconID) +
                                                                                     " AND ((T2.Refund_TransactionID IS NOT NULL AND T2.Refund_TransactionID=T.TransactionID) OR (T2.Cancellation_TransactionID IS NOT NULL AND T2.Cancellation_TransactionID=T.TransactionID))) <= 0))) AND ((SELECT COUNT(*) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK)" +
                                                                                     string.Format(" WHERE (T2.{0} IS NOT NULL AND T2.{1} < {2}) AND T2.ReservationID =T3.ReservationID AND ((T3.AccountID IS NOT NULL AND T2.AccountID=T3.AccountID) OR (T3.ContactID IS NOT NULL AND T2.ContactID=T3.ContactID))", exportIDField, exportIDField, pReconID) +
                                                                                     " AND (" + string.Format("(T2.ProductID={0})", (uint)SaleProducts.PRODUCT_BOOKING_CANCELLATION) +
                                                                                                " OR (T2.LevySource_TransactionID IS NOT NULL AND ((SELECT CF.TransactionID FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " CF WITH (NOLOCK) WHERE CF.TransactionID=T2.LevySource_TransactionID AND CF.Cancellation_TransactionID IS NOT NULL AND CF.Cancellation_TransactionID=T.TransactionID) IS NOT NULL)) OR (" + GarletorMonthEnds.GetIsRefundString(true, "T2", "") + "))) > 0)),0))) ELSE (SELECT 0) END)";
                        // Column 11 is 1 when GetIsRefundString(true, "T", "P") holds for the row,
                        // and 0 otherwise; the reader uses it to route the row to the refund
                        // column.
                        sql += ",(CASE WHEN " + GarletorMonthEnds.GetIsRefundString(true, "T", "P") + " THEN (SELECT 1) ELSE (SELECT 0) END)";
                    }
                    // The transactions table name is resolved through
                    // GarletorCache.GetSharedTableName, as are the nested subqueries.
                    sql += " FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK)";
                    if (pReportType != AccountingSummaryDepositsReportType.Deposits)
                    {
                        // The join supplies the P alias referenced by the refund expressions in
                        // columns 10 and 11.
                        sql += " FULL OUTER JOIN GarletorPaymentTypes P WITH (NOLOCK) ON P.PaymentTypeID=T.PaymentTypeID";
                    }
                    // Only rows with a payment type or the cancellation product, and with a
                    // reservation, are considered.
                    sql += " WHERE ((T.PaymentTypeID IS NOT NULL) OR (" + sqlwhere + ")) AND ReservationID IS NOT NULL AND ";

                    if (pReportType == AccountingSummaryDepositsReportType.Deposits)
                    {
                        // Deposits-style date window: effective date after @StartDate when that
                        // parameter has a value, and on or before @Date. Dates are compared
                        // through SQLSetDateNoTimeStr.
                        sql += "((@StartDate IS NULL) OR ((@StartDate IS NOT NULL) AND (" + SQLSetDateNoTimeStr("T.DateEffective") + ">" + SQLSetDateNoTimeStr("@StartDate") + "))) AND " + SQLSetDateNoTimeStr("T.DateEffective") + "<=" + SQLSetDateNoTimeStr("@Date");
                    }
                    else
                    {
                        // A row qualifies when its effective date is after the close date and it
                        // matches GetIsRefundString(false, "T", ""), or when it meets the
                        // conditions added next.
                        sql += "(((" + SQLSetDateNoTimeStr("T.DateEffective") + ">" + SQLSetDateNoTimeStr("@Date") + ") AND ((" + GarletorMonthEnds.GetIsRefundString(false, "T", "") + "))) OR ";

                        // The alternative conditions: positive journal amounts on a reservation,
                        // non-journal refunds, or cancellation-product rows, combined with this
                        // export's ID and the related-transaction date check.
                        sql += "((((T.PaymentTypeID=" + ((uint)SalePaymentTypes.Journal).ToString() + ") AND T.ReservationID IS NOT NULL AND T.Amount > 0) OR ((T.PaymentTypeID<>" + ((uint)SalePaymentTypes.Journal).ToString() + ") AND " + GarletorMonthEnds.GetIsRefundString(true, "T", "") + ") OR (" + sqlwhere + ")";
                        sql += string.Format(" AND T.{0}={1}", exportIDField, pReconID);
                        // This subquery takes the latest effective date of another transaction on
                        // the same reservation that is a negative journal or a payment type with
                        // ShowRefund false, and that this row cancels or refunds. The outer
                        // comparison requires that date to be after @Date. When no such
                        // transaction exists, ISNULL yields @Date itself, which is not after
                        // @Date.
                        sql += " AND (ISNULL((SELECT TOP 1 " + SQLSetDateNoTimeStr("T2.DateEffective") + " FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK) WHERE (T2.TransactionID<>T.TransactionID) AND (T2.ReservationID=T.ReservationID)";
                        sql += string.Format(" AND ((T2.PaymentTypeID={0} AND (T2.Amount < 0)) OR ((SELECT P.ShowRefund FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID=T2.PaymentTypeID) = {1}))",
                                             ((uint)SalePaymentTypes.Journal).ToString(),
                                             DatabaseHandlers.DatabaseHandler.SQLBoolean(false));
                        sql += " AND (((" + sqlwhere + ") AND (" + GarletorMonthEnds.GetCancellationIDString("T") + "=T2.TransactionID)) OR ((" + GarletorMonthEnds.GetIsRefundString(true, "T", "") + ") AND (" + GarletorMonthEnds.GetRefundIDString("T") + "=T2.TransactionID)) ) ORDER BY " + SQLSetDateNoTimeStr("T2.DateEffective") + " DESC)," + SQLSetDateNoTimeStr("@Date") + ")>"+ SQLSetDateNoTimeStr("@Date")+")))";
                    }
                    if (pAccountingType == ReportAccountingType.Pnl)
                    {
                        // Each accounting type adds the condition from getExportIDString on its
                        // own export column. Pnl and Operations also keep rows that were never
                        // reversed or were reversed only in a later recon than pReconID.
                        sql += getExportIDString("T.SalesReconID", pReportType, pReconID);
                        sql += " AND ((T.Reversed_SalesReconID IS NULL) OR (T.Reversed_SalesReconID > " + pReconID.ToString() + "))";
                    }
                    if (pAccountingType == ReportAccountingType.Operations)
                    {
                        sql += getExportIDString("T.MonthEndID", pReportType, pReconID);
                        sql += " AND ((T.Reversed_MonthEndID IS NULL) OR (T.Reversed_MonthEndID > " + pReconID.ToString() + "))";
                    }
                    // Pastel rows get the export condition only, with no reversal filter.
                    if (pAccountingType == ReportAccountingType.Pastel)
                    {
                        sql += getExportIDString("T.Pastel_ExportID", pReportType, pReconID);
                    }

                    using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                    {
                        // When a previous close date is known, both dates are passed as
                        // parameters.
                        if (pReportType == AccountingSummaryDepositsReportType.Deposits)
                        {
                            if (ReportData.Balances.PrevCloseDate > DateTime.MinValue)
                            {
                                DB.CreateCommand(sql);
                                DB.AddParameter("@StartDate", DbType.DateTime, ReportData.Balances.PrevCloseDate.Date, ParameterDirection.Input);
                                DB.AddParameter("@Date", DbType.DateTime, ReportData.Balances.CloseDate.Date, ParameterDirection.Input);
                            }
                            else
                            {
                                // With no previous close date, the SQL is prefixed with a DECLARE
                                // that sets @StartDate to the date of the newest recon or export
                                // row whose ID is below pReconID, in the table matching the
                                // accounting type. If no such row exists, @StartDate is NULL and
                                // the date filter keeps everything up to @Date.
                                string dateTimeField = string.Empty;
                                string idTimeField = string.Empty;
                                string tableField = string.Empty;
                                if (pAccountingType == ReportAccountingType.Pnl)
                                {
                                    idTimeField = "SalesReconID";
                                    dateTimeField = "SalesReconDate";
                                    tableField = "SdSalesRecon";
                                }
                                if (pAccountingType == ReportAccountingType.Operations)
                                {
                                    idTimeField = "MonthEndID";
                                    dateTimeField = "MonthEndDate";
                                    tableField = "GarletorMonthEnds";
                                }
                                if (pAccountingType == ReportAccountingType.Pastel)
                                {
                                    idTimeField = "AccountingExportID";
                                    dateTimeField = "DateClosed";
                                    tableField = "GarletorAccountingExports";
                                }
                                sql = "DECLARE @StartDate AS DATETIME; SET @StartDate = (SELECT TOP 1(" + dateTimeField + ") FROM " + tableField + " WITH (NOLOCK) WHERE " + idTimeField + " < " + pReconID.ToString() + " ORDER BY " + idTimeField + " DESC); " + sql;
                                DB.CreateCommand(sql);
                                DB.AddParameter("@Date", DbType.DateTime, ReportData.Balances.CloseDate.Date, ParameterDirection.Input);
                            }
                        }
                        else
                        {
                            // Ordering by reservation and creation date groups each reservation's
                            // rows together in the output.
                            sql += "ORDER BY T.ReservationID,T.DateCreated";
                            DB.CreateCommand(sql);
                            DB.AddParameter("@Date", DbType.DateTime, ReportData.Balances.CloseDate.Date, ParameterDirection.Input);
                        }

                        using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                        {
                            while (SQLDta.Read())
                            {
                                // Column positions here match the SELECT list built above: 0 to 8
                                // always, and 9 to 11 only when the report type is not Deposits.
                                int reservationID = await DB.SQLGetId(SQLDta, 0);
                                AccountingSummaryDepositsModel item = new AccountingSummaryDepositsModel()
                                {
                                    Folio = reservationID > 0 ? reservationID.ToString() : "",
                                    Tag = (await DB.SQLGetId(SQLDta, 1)).ToString(),
                                    EffectiveDate = (await DB.SQLGetDateTime(SQLDta, 2)).ToString("dd/MM/yyyy"),
                                    BankDate = (await DB.SQLGetDateTime(SQLDta, 3)).ToString("dd/MM/yyyy"),
                                    CaptureDate = (await DB.SQLGetDateTime(SQLDta, 4)).ToString("dd/MM/yyyy"),
                                    PaymentDescription = await DB.SQLGetString(SQLDta, 5)
                                };
                                // The account name is preferred; the contact name is used only
                                // when the account name is null or empty.
                                if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLDta, 6)))
                                {
                                    item.CompanyName = await DB.SQLGetString(SQLDta, 6);
                                }
                                else
                                {
                                    item.GuestName = await DB.SQLGetString(SQLDta, 7);
                                }
                                amount = await DB.SQLGetDecimal(SQLDta, 8);
                                // Deposits rows go straight into total; other rows are split into
                                // refunds, payments or cancellation fees.
                                if (pReportType == AccountingSummaryDepositsReportType.Deposits)
                                {
                                    total += amount;
                                    item.Amount = formatStringForDayEnd(amount);
                                }
                                else
                                {
                                    int payID = await DB.SQLGetId(SQLDta, 9);
                                    // The refund flag from column 11 decides first, so a flagged
                                    // row never reaches the payment or fee branches.
                                    if (await DB.SQLGetId(SQLDta, 11) == 1)
                                    {
                                        totalRefunds += amount;
                                        item.RefundAmount = formatStringForDayEnd(amount);
                                    }
                                    else
                                    {
                                        // Rows with a payment type are payments and may be netted
                                        // against the offsetting sum in column 10; rows without
                                        // one came in through the cancellation-product condition
                                        // and count as fees.
                                        if (payID > 0)
                                        {
                                            decimal orgAmt = await DB.SQLGetDecimal(SQLDta, 10);
                                            // A non-positive payment with a positive offsetting
                                            // sum is netted. If the offset covers it, the row is
                                            // dropped entirely and stays out of items and totals.
                                            // For example, amount -200 with offset 500 gives 300,
                                            // which is at least 0, so the row is skipped; amount
                                            // -800 with offset 500 shows -300.
                                            if (amount <= 0 && orgAmt > 0)
                                            {
                                                if (orgAmt + amount == 0 || orgAmt + amount > 0) continue;
                                                else amount += orgAmt;
                                            }
                                            total += amount;
                                            item.Amount = formatStringForDayEnd(amount);
                                        }
                                        else
                                        {
                                            totalCanFees += amount;
                                            item.CancellationFee = formatStringForDayEnd(amount);
                                        }
                                    }
                                }
                                // Column 8 is read again so AmountNumber holds the stored amount
                                // even when the displayed amount was netted above.
                                amount = await DB.SQLGetDecimal(SQLDta, 8);
                                item.AmountNumber = amount;
                                item.FontBold = false;
                                items.Add(item);
                            }
                        }
                    }

                    // The "Total" row lists payments, cancellation fees and refunds separately
                    // before any combining.
                    items.Add(new AccountingSummaryDepositsModel());
                    items.Add(new AccountingSummaryDepositsModel()
                    {
                        Folio = "Total",
                        Tag = "Total Sales",
                        FontBold = true,
                        EffectiveDate = string.Empty,
                        BankDate = string.Empty,
                        CaptureDate = string.Empty,
                        PaymentDescription = string.Empty,
                        CompanyName = string.Empty,
                        GuestName = string.Empty,
                        Amount = formatStringForDayEnd(total),
                        CancellationFee = formatStringForDayEnd(totalCanFees),
                        RefundAmount = formatStringForDayEnd(totalRefunds)
                    });

                    // Outside the Deposits report type, the balance row and the returned total
                    // combine all three columns, as on the Pnl path.
                    if (pReportType != AccountingSummaryDepositsReportType.Deposits)
                    {
                        total += totalRefunds + totalCanFees;

                        items.Add(new AccountingSummaryDepositsModel());
                        items.Add(new AccountingSummaryDepositsModel()
                        {
                            Folio = "Deposit Account Balance",
                            Tag = "Deposit Account Balance",
                            FontBold = true,
                            EffectiveDate = string.Empty,
                            BankDate = string.Empty,
                            CaptureDate = string.Empty,
                            PaymentDescription = string.Empty,
                            CompanyName = string.Empty,
                            GuestName = string.Empty,
                            Amount = formatStringForDayEnd(total)
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged against the active venue and swallowed, so the method still
                // returns the rows and total accumulated before the exception.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.VenueErrorLog, "", ex);
            }
            return (items, total);
        }
        #endregion
        #endregion
    }

}
