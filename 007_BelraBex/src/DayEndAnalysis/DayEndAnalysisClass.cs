/*
 * Builds the detail rows listed under one debtor-ledger report heading.
 * DebtorLedgerPrintReportSubItems reloads the reconciliation data when the ReportData passed in
 * belongs to another recon. It then runs every transaction through includeDebtorLedgerRow using
 * the heading's tag, and turns each match into a DebtorLedgerRow whose signed amount goes into the
 * DR or CR column. The data it used is returned with the rows, so a caller can pass it back for
 * the next heading and skip the reload when the recon ID matches. A short overload for the
 * accounting summary export passes one recon ID for both recon arguments.
 */
using DatabaseHandlers;
using Infrastructure;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// pItem is the heading row, and its Tag decides which transactions belong under it.
        /// pReconID is the recon being reported. The returned tuple holds the new rows and the
        /// ReportData actually read, which may differ from the one passed in.
        /// </summary>
        public static async Task<ValueTuple<List<DebtorLedgerRow>, AccountingReconStruct>> DebtorLedgerPrintReportSubItems(DebtorLedgerRow pItem, int pReconID, AccountingReconStruct ReportData)
        {
            // Stays empty, and is returned empty, when there are no transactions or none pass the
            // filter.
            List<DebtorLedgerRow> items = new List<DebtorLedgerRow>();
            TagStruct tag = pItem.Tag;
            // Reloads only on a recon mismatch. Only Item1 of the loader's tuple is kept, and it
            // replaces the caller's ReportData for the rest of this call and in the return value.
            if (ReportData.ReconID != pReconID)
            {
                ReportData = (await GarletorMonthEnds.GetDebtorLedgerReportData(pReconID)).Item1;
            }

            // A null or empty transaction list yields no rows, but ReportData is still returned so
            // the caller can reuse it.
            if ((ReportData.Transactions != null && ReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < ReportData.Transactions.Count; i++)
                {
                    // Rows the heading does not accept are skipped entirely and never reach the
                    // sign logic below.
                    if (includeDebtorLedgerRow(ReportData, ReportData.Transactions[i], tag, pReconID))
                    {
                        // Starts as the stored amount. Only some branches below change its sign or
                        // replace it before it is placed in a column.
                        decimal TransamountToDisplay = ReportData.Transactions[i].Amount;
                        // The branches are tried in order: payment type, then expense type, then
                        // plain debtor. A transaction carrying both a payment type and an expense
                        // type is therefore shown as a payment.
                        if (ReportData.Transactions[i].PaymentTypeID > 0)
                        {
                            // Flips only on the "Payments" heading of a different recon, only for
                            // non-Debtor payment types, and only for refunds or cancellations. For
                            // example, a cancelled card payment stored as 100 becomes -100 and
                            // moves to the DR column.
                            if (tag.Description == "Payments" && tag.ReconID != pReconID)
                            {
                                if (ReportData.Transactions[i].PaymentTypeID != (int)Infrastructure.Common.Enums.PaymentTypes.Debtor)
                                {
                                    //never reverse if they are journal transactions, otherwise they will be negated incorrectly
                                    if (ReportData.Transactions[i].RefundID > 0 || ReportData.Transactions[i].CancellationID > 0)
                                    {
                                        TransamountToDisplay = TransamountToDisplay * decimal.MinusOne;
                                    }
                                }
                            }
                            DebtorLedgerRow item_loopVariable = new DebtorLedgerRow();
                            // The two leading spaces indent the sub-row under its heading text.
                            item_loopVariable.Header = "  " + ReportData.Transactions[i].Description;
                            item_loopVariable.Description = "  " + ReportData.Transactions[i].Description;
                            TagStruct tag_loopVariable = new TagStruct();
                            // For a heading described as "Payments" and TransactionID 123, this
                            // gives "Payments - 123", which ties the sub-row back to its
                            // transaction.
                            tag_loopVariable.Description = tag.Description + " - " + ReportData.Transactions[i].TransactionID.ToString();
                            tag_loopVariable.ReservationID = ReportData.Transactions[i].ReservationID;
                            tag_loopVariable.AccountID = ReportData.Transactions[i].AccountID;
                            // Keeps the heading's ReconID, not the transaction's, so the sub-row
                            // stays tied to the recon it was listed under.
                            tag_loopVariable.ReconID = tag.ReconID;
                            item_loopVariable.Tag = tag_loopVariable;
                            string folio = string.Empty;
                            // Folio stays blank when the transaction has no reservation (ID zero
                            // or less).
                            if (ReportData.Transactions[i].ReservationID > 0)
                            {
                                folio = ReportData.Transactions[i].ReservationID.ToString();
                            }
                            item_loopVariable.Folio = folio;
                            // In a .NET custom format, "/" is the culture's date separator, so the
                            // separator shown follows the current culture.
                            item_loopVariable.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                            // Zero and positive amounts go to CR and negative ones to DR. The
                            // column left unused is set to an empty string, never to zero.
                            if (TransamountToDisplay >= 0)
                            {
                                item_loopVariable.DR = string.Empty;
                                item_loopVariable.CR = formatStringForDayEnd(TransamountToDisplay);
                            }
                            else
                            {
                                item_loopVariable.DR = formatStringForDayEnd(TransamountToDisplay);
                                item_loopVariable.CR = string.Empty;
                            }
                            // Marks the row as a debtor payment so later handling can tell it
                            // apart from expense and plain debtor rows.
                            item_loopVariable.TransTypeID = Infrastructure.Common.Enums.tranType.DebtorPayment;
                            // Records which heading produced the row.
                            item_loopVariable.SubRowDropDownName = pItem.Tag.Description;
                            items.Add(item_loopVariable);
                        }
                        else if (ReportData.Transactions[i].ExpenseTypeID > 0)
                        {
                            // Expense rows never have their amount flipped. The stored sign
                            // decides the column directly.
                            DebtorLedgerRow item_loopVariable = new DebtorLedgerRow();
                            item_loopVariable.Header = "  " + ReportData.Transactions[i].Description;
                            item_loopVariable.Description = "  " + ReportData.Transactions[i].Description;
                            TagStruct tag_loopVariable = new TagStruct();
                            tag_loopVariable.Description = tag.Description + " - " + ReportData.Transactions[i].TransactionID.ToString();
                            tag_loopVariable.ReservationID = ReportData.Transactions[i].ReservationID;
                            tag_loopVariable.AccountID = ReportData.Transactions[i].AccountID;
                            tag_loopVariable.ReconID = tag.ReconID;
                            item_loopVariable.Tag = tag_loopVariable;
                            string folio = string.Empty;
                            if (ReportData.Transactions[i].ReservationID > 0)
                            {
                                folio = ReportData.Transactions[i].ReservationID.ToString();
                            }
                            item_loopVariable.Folio = folio;
                            item_loopVariable.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                            if (TransamountToDisplay >= 0)
                            {
                                item_loopVariable.DR = string.Empty;
                                item_loopVariable.CR = formatStringForDayEnd(TransamountToDisplay);
                            }
                            else
                            {
                                item_loopVariable.DR = formatStringForDayEnd(TransamountToDisplay);
                                item_loopVariable.CR = string.Empty;
                            }
                            // Marks the row as a debtor expense.
                            item_loopVariable.TransTypeID = Infrastructure.Common.Enums.tranType.DebtorExpense;
                            item_loopVariable.SubRowDropDownName = pItem.Tag.Description;
                            items.Add(item_loopVariable);
                        }
                        else
                        {
                            // Plain debtor rows are the only ones whose amount can be replaced by
                            // GetRefundAmount rather than just negated.
                            DebtorLedgerRow item_loopVariable = new DebtorLedgerRow();
                            //Normal Debitor transactions
                            item_loopVariable.Header = "  " + ReportData.Transactions[i].Description;
                            item_loopVariable.Description = "  " + ReportData.Transactions[i].Description;
                            TagStruct tag_loopVariable = new TagStruct();
                            tag_loopVariable.Description = tag.Description + " - " + ReportData.Transactions[i].TransactionID.ToString();
                            tag_loopVariable.ReservationID = ReportData.Transactions[i].ReservationID;
                            tag_loopVariable.AccountID = ReportData.Transactions[i].AccountID;
                            tag_loopVariable.ReconID = tag.ReconID;
                            item_loopVariable.Tag = tag_loopVariable;
                            string folio = string.Empty;
                            if (ReportData.Transactions[i].ReservationID > 0)
                            {
                                folio = ReportData.Transactions[i].ReservationID.ToString();
                            }
                            item_loopVariable.Folio = folio;
                            item_loopVariable.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                            //Here we need to check the reverese stuff

                            if (tag.ReconID < pReconID)
                            {
                                // This branch runs only for a heading from an earlier recon
                                // (tag.ReconID below pReconID). For the current recon, the stored
                                // amount is shown unchanged.
                                if (ReportData.Transactions[i].CancellationID > 0)
                                {
                                    // refundInHouseToAR sees the full transaction list and both
                                    // recon dates, so its answer depends on the transaction's
                                    // related entries, not just the transaction itself.
                                    if (refundInHouseToAR(ReportData.Transactions, ReportData.Transactions[i], pReconID, ReportData.PrevReconDate, ReportData.ReconDate))
                                    {
                                        //Here we do the adjustment consolidation for refunds when the original was deffered  
                                        if ((ReportData.Transactions[i].Amount > decimal.Zero && ((ReportData.Transactions[i].OrigTranAmount != Decimal.Zero) && (ReportData.Transactions[i].Amount > (decimal.MinusOne * ReportData.Transactions[i].OrigTranAmount)))) || ((ReportData.Transactions[i].Amount < decimal.Zero && ((ReportData.Transactions[i].OrigTranAmount != Decimal.Zero) && (ReportData.Transactions[i].Amount < (decimal.MinusOne * ReportData.Transactions[i].OrigTranAmount))))))
                                        {
                                            // Reached when OrigTranAmount is non-zero and Amount
                                            // exceeds its negation on the same side of zero. For
                                            // example, Amount 150 with OrigTranAmount -100 gives
                                            // 150 > 100, so the refund amount is recomputed.
                                            // Amount 80 with -100 fails and is negated to -80
                                            // instead.
                                            TransamountToDisplay = GetRefundAmount(ReportData.Transactions, ReportData.Transactions[i]);
                                        }
                                        else
                                        {
                                            // The refund does not exceed the original, so simple
                                            // negation is enough.
                                            TransamountToDisplay = TransamountToDisplay * decimal.MinusOne;
                                        }
                                    }
                                    else
                                    {
                                        // A cancellation that refundInHouseToAR rejects is still
                                        // reversed.
                                        TransamountToDisplay = TransamountToDisplay * decimal.MinusOne;

                                    }
                                }
                                else
                                {
                                    //Here we do the adjustment consolidation
                                    bool b = false;
                                    // Levy transactions are judged by the transaction they were
                                    // raised from, not by themselves.
                                    if (ReportData.Transactions[i].LevyID > 0)
                                    {
                                        if (ReportData.Transactions[i].LevySourceTranID > 0)
                                        {
                                            // Looks the source up by ID within this recon's own
                                            // transaction list.
                                            int lsourceid = ReportData.Transactions[i].LevySourceTranID;
                                            //Find source 
                                            AccountingTransStruct LevySourceTransaction = ReportData.Transactions.Find(T => T.TransactionID == lsourceid);

                                            // Set before any test, so a levy with a source never
                                            // reaches the fallback below. If neither branch
                                            // applies, the levy keeps its stored sign.
                                            b = true;
                                            // Runs the same over-refund test as the cancellation
                                            // path, but on the source transaction. The replacement
                                            // amount is still computed for the levy transaction
                                            // itself.
                                            if (refundInHouseToAR(ReportData.Transactions, LevySourceTransaction, pReconID, ReportData.PrevReconDate, ReportData.ReconDate) && (LevySourceTransaction.Amount > decimal.Zero && ((LevySourceTransaction.OrigTranAmount != Decimal.Zero) && (LevySourceTransaction.Amount > (decimal.MinusOne * LevySourceTransaction.OrigTranAmount))) || (LevySourceTransaction.Amount < decimal.Zero && ((LevySourceTransaction.OrigTranAmount != Decimal.Zero) && (LevySourceTransaction.Amount < (decimal.MinusOne * LevySourceTransaction.OrigTranAmount))))))
                                            {
                                                //Here we do the adjustment consolidation For Foir Those Cases when the deffered amount is oddly matched with the cash refunds
                                                TransamountToDisplay = GetRefundAmount(ReportData.Transactions, ReportData.Transactions[i]);
                                            }
                                            else if (LevySourceTransaction.TransactionID > 0 && refundInHouseToAR(ReportData.Transactions, LevySourceTransaction, pReconID, ReportData.PrevReconDate, ReportData.ReconDate))
                                            {
                                                // The source was refunded but not over-refunded, so
                                                // the levy row is simply reversed.
                                                TransamountToDisplay = TransamountToDisplay * decimal.MinusOne;
                                            }
                                        }
                                    }

                                    // Covers non-levy rows and levies without a source ID.
                                    if (!b)
                                    {
                                        // A refund judged against this transaction's own entries
                                        // reverses the displayed sign.
                                        if (refundInHouseToAR(ReportData.Transactions, ReportData.Transactions[i], pReconID, ReportData.PrevReconDate, ReportData.ReconDate))
                                        {
                                            if (tag.ReconID < pReconID)
                                            {
                                                //refunded not cancelled so reverse
                                                TransamountToDisplay = TransamountToDisplay * decimal.MinusOne;
                                            }
                                        }
                                    }
                                }
                            }

                            // Uses the same column rule as the other branches, applied after any
                            // reversal above.
                            if (TransamountToDisplay >= 0)
                            {
                                item_loopVariable.DR = string.Empty;
                                item_loopVariable.CR = formatStringForDayEnd(TransamountToDisplay);
                            }
                            else
                            {
                                item_loopVariable.DR = formatStringForDayEnd(TransamountToDisplay);
                                item_loopVariable.CR = string.Empty;
                            }
                            // Marks the row as a plain debtor transaction.
                            item_loopVariable.TransTypeID = Infrastructure.Common.Enums.tranType.Debtor;
                            item_loopVariable.SubRowDropDownName = pItem.Tag.Description;
                            items.Add(item_loopVariable);
                        }
                    }
                }
            }
            // Returns the possibly reloaded data so the next call for the same recon skips the
            // fetch.
            return new ValueTuple<List<DebtorLedgerRow>, AccountingReconStruct>(items, ReportData);
        }
        /// <summary>
        /// The heading kinds are checked in a fixed order, and the first matching kind decides the
        /// result. A heading from the current recon accepts one specific section number, while a
        /// heading from an earlier recon accepts sections 5 or 6, in some cases with an extra type
        /// test. Any unrecognised heading matches nothing.
        /// </summary>
        private static bool includeDebtorLedgerRow(AccountingReconStruct pReportData, AccountingTransStruct pTran, TagStruct tag, int pReconID)
        {

            // IsSalesSection is checked first, so it wins over every other flag or description on
            // the same tag.
            if (tag.IsSalesSection)
            {
                // The current recon takes section 3 only. An earlier recon also requires
                // transIsSales.
                if (tag.ReconID == pReconID)
                    return pTran.Section == 3;
                else
                    return transIsSales(pTran) && (pTran.Section == 5 || pTran.Section == 6);
            }
            else if (tag.IsExpenseSection)
            {
                // Same pattern as sales, with section 4 and isExpenses.
                if (tag.ReconID == pReconID)
                    return pTran.Section == 4;
                else
                    return isExpenses(pTran) && (pTran.Section == 5 || pTran.Section == 6);
            }
            else if (tag.Description == "Payments" || tag.Description == "Payments Adjustments")
            {
                //check that this is the opposite direction to what we are looking for
                if (pTran.IsReversal == (tag.Description == "Payments"))
                    return false;

                // After the direction test, "Payments" keeps only non-reversals and "Payments
                // Adjustments" keeps only reversals. For example, a reversal on "Payments"
                // compares true with true and is dropped. Refunds are left to the Refunds
                // headings.
                if (pTran.IsReFund)
                    return false;
                
                // Only transactions with a payment type count as payments.
                if (pTran.PaymentTypeID <= 0)
                    return false;
                // The current recon takes section 7 only.
                if (tag.ReconID == pReconID)
                    return pTran.Section == 7;
                else
                    return (pTran.Section == 5 || pTran.Section == 6);
            }
            else if (tag.DepositsApplied)
            {
                // Deposits applied come only from section 1 and must carry a reservation.
                if (pTran.Section != 1)
                {
                    return false;
                }
                if (pTran.ReservationID <= 0)
                {
                    return false;
                }
                // An "Adjustments" heading keeps positive amounts, and any other deposits heading
                // keeps zero or negative ones. For example, an amount of 0 shows under the plain
                // heading (false equals false) but not under the adjustments heading.
                if (tag.Description.Contains("Adjustments") != (pTran.Amount > decimal.Zero))
                {
                    return false;
                }
                return true;
            }
            else if (tag.Description == "Refunds" || tag.Description == "Refunds Adjustments")
            {
                //check that this is the opposite direction to what we are looking for
                if (pTran.IsReversal == (tag.Description == "Refunds"))
                    return false;

                // Mirrors the payments rule, with the opposite refund test, so a transaction can
                // appear under payments or refunds but never both.
                if (!pTran.IsReFund)
                    return false;

                // Refunds must also carry a payment type.
                if (pTran.PaymentTypeID <= 0)
                    return false;

                // The current recon takes section 8 only.
                if (tag.ReconID == pReconID)
                    return pTran.Section == 8;
                else
                    return (pTran.Section == 5 || pTran.Section == 6);
            }
            else
                return false;
        }
        /// <summary>
        /// Passes pReconID for both recon arguments of the wider overload, so the report covers a
        /// single recon.
        /// </summary>
        public static AccountingSummaryExportModel AccountingSummaryExportPrintReport(AccountingExportStruct ReportData, int pReconID, Enums.ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            return AccountingSummaryExportPrintReport(ReportData, pReconID, pReconID, AccountingType, pDisplayRevCentres);
        }
    }
}
