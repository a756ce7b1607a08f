/*
 * Two static routines compute a ledger movement for one reconciliation by walking a list of
 * accounting transactions and adding each kept transaction's amount and tax into two out totals:
 * the first for the guest ledger, the second for the debtors ledger. Both can be narrowed by
 * optional account, reservation and contact filters, and both lean on the class's classification
 * predicates (debtor, deposit, refund, in-house and similar) to decide whether a transaction is
 * skipped, added, subtracted or added with a corrected amount. A final async method forwards a
 * trial balance sub-item request with default export parameters.
 */
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Ionic.Zip;
using Infrastructure.Common.Enums;
using System.Xml.Serialization;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Sums the guest-ledger movement for reconciliation pReconID. Each transaction passes the
        /// optional filters, then a chain of predicates that either skips it or picks one way to
        /// count it. An empty list, or one where every transaction is filtered out, leaves both
        /// totals at zero.
        /// </summary>
        private static void getGuestLedgermovement(List<AccountingTransStruct> pTrans, DateTime pPrevReconDate, DateTime pReconDate, int pReconID, out decimal total, out decimal totalTax, int pAccountID = -1, int pResID = -1, int pContactID = -1)
        {
            // Out parameters must be assigned before any path returns, so the totals start at zero
            // here.
            total = 0;
            totalTax = 0;
            for (var a = 0; a < pTrans.Count; a++)
            {
                // Each filter applies only when its id is positive, so the default -1, or zero,
                // disables it. Filters combine with AND.
                if (pAccountID > 0)
                {
                    if (pAccountID != pTrans[a].AccountID)
                    {
                        continue;
                    }
                }
                if (pResID > 0)
                {
                    if (pResID != pTrans[a].ReservationID)
                    {
                        continue;
                    }
                }
                if (pContactID > 0)
                {
                    if (pContactID != pTrans[a].ContactID)
                    {
                        continue;
                    }
                }
                // Transactions matched by TransIsDepositReceived are never counted in this total.
                if (!TransIsDepositReceived(pTrans[a], pReconID))
                {
                    // A transaction matched as a debtor is kept only if it is also an in-house
                    // refund to AR or is refunded to the guest ledger. Otherwise it is skipped.
                    if (TransIsDebtor(pTrans[a], true, pReconID))
                    {
                        if (!refundInHouseToAR(pTrans, pTrans[a], pReconID, pPrevReconDate, pReconDate) && !RefundedToGuestLedger(pTrans, pTrans[a], pReconID))
                        {
                            continue;
                        }
                    }
                    // Refund transactions must pass the same two-way check before they can count.
                    if (pTrans[a].RefundID > 0)
                    {
                        if (!refundInHouseToAR(pTrans, pTrans[a], pReconID, pPrevReconDate, pReconDate) && !RefundedToGuestLedger(pTrans, pTrans[a], pReconID))
                        {
                            continue;
                        }
                    }
                    
                    // Transactions from the deposits ledger are skipped unless the non-in-house
                    // debtor check also matches them.
                    if (IsFromDepositsLedger(pTrans, pTrans[a], pReconID) && !TransIsDebtor(pTrans[a], false, pReconID))
                        continue;
                    // For transfers to debtors AR, the amount is first reduced by any refunds. It
                    // is then added when the transfer is an in-house refund and subtracted
                    // otherwise. Tax is always subtracted.
                    if (transTransfToDebtorsAR(pTrans, pTrans[a], pReconID, pPrevReconDate, pReconDate))
                    {
                        decimal amount = pTrans[a].Amount;
                        if (pTrans[a].PaymentTypeID > 0)
                        {
                            // The refund correction moves the amount toward zero. Amount 100,
                            // RefundedAmount 30 and RefundedNowAmount 10 give 60; Amount -100
                            // gives -60. It only applies to payments (PaymentTypeID > 0) with a
                            // positive RefundedAmount.
                            if (pTrans[a].RefundedAmount > 0)
                            {
                                if (amount > 0)
                                {
                                    amount -= pTrans[a].RefundedAmount + pTrans[a].RefundedNowAmount;
                                }
                                else
                                {
                                    amount += pTrans[a].RefundedAmount + pTrans[a].RefundedNowAmount;
                                }
                            }
                        }
                        if (refundInHouseToAR(pTrans, pTrans[a], pReconID, pPrevReconDate, pReconDate))
                        {
                            // When the amount is larger in size than the negated original amount,
                            // for example Amount 120 with OrigTranAmount -100, or when the
                            // transaction is a levy, the negated GetRefundAmount result replaces
                            // the amount.
                            if ((pTrans[a].Amount > 0 && pTrans[a].OrigTranAmount != 0 && pTrans[a].Amount > -1 * pTrans[a].OrigTranAmount) ||
                                (pTrans[a].Amount < 0 && pTrans[a].OrigTranAmount != 0 && pTrans[a].Amount < -1 * pTrans[a].OrigTranAmount) ||
                                pTrans[a].LevySourceTranID > 0)
                                amount = -1 * GetRefundAmount(pTrans, pTrans[a]);
                            total = total + amount;
                        }
                        else
                            total = total - 1 * amount;
                        totalTax = totalTax - 1 * pTrans[a].TaxAmount;
                    }
                    else
                    {
                        // In this branch the rules are tried in order and the first match counts
                        // the transaction once, then continues. A sale that is both in house and
                        // refunded to the guest ledger is therefore added only once.
                        if (transIsSales(pTrans[a]) && TransIsInHouse(pTrans[a], pReconID))
                        {
                            total = total + pTrans[a].Amount;
                            totalTax = totalTax + pTrans[a].TaxAmount;
                            continue;
                        }
                        if (transIsSales(pTrans[a]) && RefundedToGuestLedger(pTrans, pTrans[a], pReconID))
                        {
                            total = total + pTrans[a].Amount;
                            totalTax = totalTax + pTrans[a].TaxAmount;
                            continue;
                        }
                        if (isExpenses(pTrans[a]) && TransIsInHouse(pTrans[a], pReconID))
                        {
                            total = total + pTrans[a].Amount;
                            totalTax = totalTax + pTrans[a].TaxAmount;
                            continue;
                        }
                        // Applied deposits count here only if they come neither from the deposits
                        // ledger nor from a transfer to debtors AR.
                        if (TransIsDepositApplied(pTrans, pTrans[a], pReconID) && !IsFromDepositsLedger(pTrans, pTrans[a], pReconID) && !transTransfToDebtorsAR(pTrans, pTrans[a], pReconID, pPrevReconDate, pReconDate))
                        {
                            // Reversals are excluded. Refunds are also excluded unless the payment
                            // type is InvoiceOutstanding.
                            if (pTrans[a].IsReversal == false && (pTrans[a].PaymentTypeID == (int)PaymentTypesEnum.InvoiceOutstanding || pTrans[a].IsReFund == false))
                            {
                                decimal amount = pTrans[a].Amount;
                                if (pTrans[a].PaymentTypeID > 0)
                                {
                                    if (pTrans[a].RefundedAmount > 0)
                                    {
                                        if (amount > 0)
                                        {
                                            amount -= pTrans[a].RefundedAmount + pTrans[a].RefundedNowAmount;
                                        }
                                        else
                                        {
                                            amount += pTrans[a].RefundedAmount + pTrans[a].RefundedNowAmount;
                                        }
                                    }
                                }
                                total = total + amount;
                                totalTax = totalTax + pTrans[a].TaxAmount;
                                continue;
                            }
                        }
                        if (TransIsRefund(pTrans[a], pReconID))
                        {
                            total = total + pTrans[a].Amount;
                            totalTax = totalTax + pTrans[a].TaxAmount;
                            continue;
                        }
                        // CheckPayment is the last rule, so a transaction matching none of the
                        // rules above adds nothing.
                        if (CheckPayment(pTrans, pTrans[a], false, pReconID, pReconDate, pPrevReconDate))
                        {
                            decimal tranAmount = pTrans[a].Amount;
                            decimal taxAmount = pTrans[a].TaxAmount;
                            if (pTrans[a].PaymentTypeID > 0)
                            {
                                if (pTrans[a].RefundedAmount > 0)
                                {
                                    // Here only the refunded portion not yet settled is removed.
                                    // RefundedAmount 30 and RefundedNowAmount 10 give refAmount
                                    // 20, so Amount 100 becomes 80.
                                    decimal refAmount = pTrans[a].RefundedAmount;
                                    if (pTrans[a].RefundedNowAmount > 0)
                                    {
                                        refAmount -= pTrans[a].RefundedNowAmount;
                                    }
                                    if (tranAmount > 0)
                                    {
                                        tranAmount -= refAmount;
                                    }
                                    else
                                    {
                                        tranAmount += refAmount;
                                    }
                                }
                                else if (RefundedToGuestLedger(pTrans, pTrans[a], pReconID))
                                {
                                    // A payment with no recorded refund that is refunded to the
                                    // guest ledger enters with both amount and tax sign-flipped.
                                    tranAmount = tranAmount * -1;
                                    taxAmount = taxAmount * -1;
                                }
                            }
                            else if (RefundedToGuestLedger(pTrans, pTrans[a], pReconID))
                            {
                                tranAmount = tranAmount * -1;
                                taxAmount = taxAmount * -1;
                            }
                            total = total + tranAmount;
                            totalTax = totalTax + taxAmount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums the debtors-ledger movement for reconciliation pReconID. It uses the same optional
        /// filters as the guest-ledger routine, but only transactions whose ReconID is at or before
        /// pReconID are considered.
        /// </summary>
        private static void getDebtorsLedgerMovement(List<AccountingTransStruct> pTrans, DateTime pPrevReconDate, DateTime pReconDate, int pReconID, out decimal total, out decimal totalTax, int pAccountID = -1, int pResID = -1, int pContactID = -1)
        {
            total = 0;
            totalTax = 0;
            for (var a = 0; a < pTrans.Count; a++)
            {

                if (pAccountID > 0)
                {
                    if (pAccountID != pTrans[a].AccountID)
                    {
                        continue;
                    }
                }
                if (pResID > 0)
                {
                    if (pResID != pTrans[a].ReservationID)
                    {
                        continue;
                    }
                }
                if (pContactID > 0)
                {
                    if (pContactID != pTrans[a].ContactID)
                    {
                        continue;
                    }
                }
                // Transactions reconciled after pReconID are ignored, so later reconciliations do
                // not change this total.
                if (pTrans[a].ReconID <= pReconID)
                {
                    if (pTrans[a].RefundID > 0 || pTrans[a].CancellationID > 0 || pTrans[a].LevySourceTranID > 0)
                    {
                        var tran = pTrans[a];
                        // For a levy, the checks below run against its source transaction, found
                        // by TransactionID. Additions still use the levy's own Amount and
                        // TaxAmount.
                        tran = tran.LevySourceTranID > 0 ? pTrans.Find(T => T.TransactionID == tran.LevySourceTranID) : pTrans[a];
                        if (tran.RefundID > 0 || tran.CancellationID > 0)
                        {
                            // For a refund or cancellation that is from the guest ledger, only an
                            // amount larger in size than the negated original counts. That case
                            // adds GetRefundAmount plus the transaction's own amount and tax. Any
                            // other case from the guest ledger is skipped.
                            if (IsFromGuestLedger(pTrans, tran, pReconID, pPrevReconDate, pReconDate))
                            {
                                if ((tran.Amount > 0 && tran.OrigTranAmount != 0 && tran.Amount > -1 * tran.OrigTranAmount) ||
                                    (tran.Amount < 0 && tran.OrigTranAmount != 0 && tran.Amount < -1 * tran.OrigTranAmount))
                                {
                                    decimal amount = GetRefundAmount(pTrans, pTrans[a]);
                                    total = total + amount;
                                }
                                else
                                {
                                    continue;
                                }
                                total = total + pTrans[a].Amount;
                                totalTax = totalTax + pTrans[a].TaxAmount;
                                continue;
                            }
                            // Refunds or cancellations tied to applied deposits, or reversals
                            // refunded to the deposit ledger, are left out of the debtors total.
                            if (TransIsDepositApplied(pTrans, tran, pReconID) || (tran.IsReversal && RefundedToDepositLedger(pTrans, tran, pReconID)))
                            {
                                continue;
                            }
                            // A levy is skipped when its source matches no debtor check, or
                            // matches only the non-in-house check but is also a received deposit.
                            if (pTrans[a].LevySourceTranID > 0 && !TransIsDebtor(tran, true, pReconID) && (!TransIsDebtor(tran, false, pReconID) || TransIsDepositReceived(tran, pReconID)))
                            {
                                continue;
                            }
                        }
                    }


                    // Debtor transactions (the non-in-house check) count as Amount plus
                    // RefundedAmount. For example, Amount 100 and RefundedAmount -20 add 80.
                    if (TransIsDebtor(pTrans[a], false, pReconID))
                    {
                        total = total + (pTrans[a].Amount + pTrans[a].RefundedAmount);
                        totalTax = totalTax + pTrans[a].TaxAmount;
                        continue;
                    }
                    // The empty bodies make this a gate. Only in-house debtors that are not
                    // received deposits, current-reconciliation payments with an unsettled refund,
                    // or reversal refunds not sent to the deposit ledger go on. Everything else is
                    // skipped.
                    if (TransIsDebtor(pTrans[a], true, pReconID) && !TransIsDepositReceived(pTrans[a], pReconID))
                    {
                    }
                    else if ((pTrans[a].PaymentTypeID > 0 && pTrans[a].ReconID == pReconID && pTrans[a].RefundedAmount > 0 && pTrans[a].RefundedNowAmount <= 0) || (pTrans[a].RefundID > 0 && pTrans[a].IsReversal && !RefundedToDepositLedger(pTrans, pTrans[a], pReconID)))
                    {
                    }
                    else
                    {
                        continue;
                    }
                    // Reversed refunds or cancellations whose original transaction reaches the
                    // debtors day end after this reconciliation are left out.
                    if ((pTrans[a].RefundID > 0 || pTrans[a].CancellationID > 0) && (pTrans[a].IsReversal && pTrans[a].OrigTranDebtorsDayEnd > pReconID))
                    {
                        continue;
                    }
                    // The first matching case picks the amount. Reversed refunds subtract Amount.
                    // Current payments with an unsettled refund subtract only RefundedAmount.
                    // In-house debtor payments add Amount. All others add Amount plus
                    // RefundedAmount. Tax is added in every case.
                    if (pTrans[a].IsReversal && pTrans[a].IsReFund)
                        total = total - pTrans[a].Amount;
                    else if (pTrans[a].PaymentTypeID > 0 && pTrans[a].ReconID == pReconID && pTrans[a].RefundedAmount > 0 && pTrans[a].RefundedNowAmount <= 0)
                        total = total - pTrans[a].RefundedAmount;
                    else if (pTrans[a].PaymentTypeID > 0 && TransIsDebtor(pTrans[a], true, pReconID))
                        total = total + pTrans[a].Amount;
                    else
                        total = total + (pTrans[a].Amount + pTrans[a].RefundedAmount);
                    totalTax = totalTax + pTrans[a].TaxAmount;
                }
            }
        }

        /// <summary>
        /// Calls the four-argument overload with a default AccountingExportStruct and returns only
        /// the first element of its tuple result, discarding the rest.
        /// </summary>
        public static async Task<List<TrailBalanceRow>> TrailBalancePrintReportSubItems(TrailBalanceRow pItem, int pReconID, ReportAccountingType AccountingType)
        {
            AccountingExportStruct pParameters;
            pParameters = default(AccountingExportStruct);
            return (await TrailBalancePrintReportSubItems(pItem, pReconID, AccountingType, pParameters)).Item1;
        }
    }
}
