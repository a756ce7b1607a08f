using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        // The summary totals of the accounting export (DoSummaryTotals): which transactions of the report data make up a
        // line, and their sums. A transaction counts for the day end (ReconID) it was closed on, or as a reversal; MYOB
        // takes the whole period it was given. The payment type 31 is the retained credit, 20 the payout, 24 the credit
        // note expense type, 6/17/18/19 the commissions and gratuities paid out.

        private static bool isInRecon(AccountingTransStruct pTran, ReportAccountingType pAccountingType, int pReconID)
        {
            if (pAccountingType == ReportAccountingType.MYOB)
                return true;
            return pTran.ReconID == pReconID || pTran.IsReversal;
        }

        /// <summary>A charge of the day end: neither a payment, an expense nor a levy.</summary>
        private static bool isSales(AccountingTransStruct pTran, ReportAccountingType pAccountingType, int pReconID)
        {
            if (!isInRecon(pTran, pAccountingType, pReconID))
                return false;
            if (pTran.PaymentTypeID > 0)
                return false;
            if (pTran.ExpenseTypeID > 0)
                return false;
            if (pTran.LevyID > 0)
                return false;
            return true;
        }

        /// <summary>An expense of the day end (not a payment; credit notes are listed on their own).</summary>
        private static bool isExpense(AccountingTransStruct pTran, ReportAccountingType pAccountingType, int pReconID)
        {
            if (!isInRecon(pTran, pAccountingType, pReconID))
                return false;
            if (pTran.ExpenseTypeID <= 0 || pTran.PaymentTypeID > 0)
                return false;
            if (pTran.ExpenseTypeID == (int)ExpenseTypeConsts.CreditNoteSales)
                return false;
            return true;
        }

        private static bool isRevCentre(AccountingTransStruct pTran, int pPosRevenueID)
        {
            // transactions of no revenue centre go to the "Unspecified" (-1) one
            return (pTran.PosRevenueID > 0 ? pTran.PosRevenueID : -1) == pPosRevenueID;
        }

        private static bool isTax(AccountingTransStruct pTran, KeyValuePair<int, double> pTax)
        {
            return pTran.TaxID == pTax.Key && pTran.TaxPercentage == pTax.Value;
        }

        private static bool isCreditNote(AccountingTransStruct pTran)
        {
            return pTran.ExpenseTypeID == (int)ExpenseTypeConsts.CreditNoteSales || pTran.CreditNoteID > 0
                || (pTran.GLCode != null && pTran.GLCode.EndsWith(" (Credit Note)"));
        }

        /// <summary>
        /// The sales of a GL code at a tax: charges (isSales), the returned ones when IsReturns, split by accommodation
        /// (IsAccom) for the sales and by revenue centre when the venue maps them.
        /// </summary>
        private static void getSalesBalances(BalanceStruct pBalance, out decimal pAmount, out decimal pTaxAmount)
        {
            pAmount = 0;
            pTaxAmount = 0;
            try
            {
                if (pBalance.Transactions == null)
                    return;
                foreach (AccountingTransStruct tran in pBalance.Transactions)
                {
                    if (tran.Amount == 0 && tran.TaxAmount == 0)
                        continue;
                    if (!isSales(tran, pBalance.AccountingType, pBalance.ReconID))
                        continue;
                    if (tran.GLCode != pBalance.GLCode || !isTax(tran, pBalance.Tax))
                        continue;
                    if (pBalance.IsReturns == isDateMinValue(tran.ReturnedDate))
                        continue;
                    if (!pBalance.IsReturns && pBalance.IsAccom != SdhProduct.IsAccommodation(tran.ProductID))
                        continue;
                    if (SdlCache.ActiveVenue.MapRevCentres && !isRevCentre(tran, pBalance.PosRevenueID))
                        continue;

                    pAmount += tran.Amount;
                    pTaxAmount += tran.TaxAmount;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "SdlAccountingExports.getSalesBalances", ex);
            }
        }

        /// <summary>
        /// The expenses of a GL code at a tax (isExpense); payouts (IsPayment) are not split by revenue centre.
        /// </summary>
        private static void getExpenseBalances(BalanceStruct pBalance, out decimal pAmount, out decimal pTaxAmount)
        {
            pAmount = 0;
            pTaxAmount = 0;
            try
            {
                if (pBalance.Transactions == null)
                    return;
                foreach (AccountingTransStruct tran in pBalance.Transactions)
                {
                    if (tran.Amount == 0 && tran.TaxAmount == 0)
                        continue;
                    if (!isExpense(tran, pBalance.AccountingType, pBalance.ReconID))
                        continue;
                    if (tran.GLCode != pBalance.GLCode || !isTax(tran, pBalance.Tax))
                        continue;
                    if (SdlCache.ActiveVenue.MapRevCentres && !pBalance.IsPayment && !isRevCentre(tran, pBalance.PosRevenueID))
                        continue;

                    pAmount += tran.Amount;
                    pTaxAmount += tran.TaxAmount;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "SdlAccountingExports.getExpenseBalances", ex);
            }
        }

        /// <summary>
        /// The charges, levies (IsLevies), credit notes (IsCreditNotes) or other expenses (IsExpenseType, of the
        /// ExcludeOthers kind) of a GL code at a tax, and the transactions they are made of.
        /// </summary>
        private static void getBalances(BalanceStruct pBalance, out decimal pAmount, out decimal pTaxAmount, out List<AccountingTransStruct> pTransactions, bool pDisplayRevCentres)
        {
            pAmount = 0;
            pTaxAmount = 0;
            pTransactions = new List<AccountingTransStruct>();
            try
            {
                if (pBalance.Transactions == null)
                    return;
                foreach (AccountingTransStruct tran in pBalance.Transactions)
                {
                    if (tran.Amount == 0 && tran.TaxAmount == 0)
                        continue;
                    if (!isInRecon(tran, pBalance.AccountingType, pBalance.ReconID))
                        continue;
                    if (tran.PaymentTypeID > 0)
                        continue;
                    if (tran.GLCode != pBalance.GLCode)
                        continue;
                    if (!pBalance.AllTaxes && !isTax(tran, pBalance.Tax))
                        continue;
                    if (pDisplayRevCentres && !isRevCentre(tran, pBalance.PosRevenueID))
                        continue;

                    if (pBalance.IsCreditNotes)
                    {
                        if (!isCreditNote(tran))
                            continue;
                    }
                    else if (pBalance.IsLevies)
                    {
                        if (tran.LevyID <= 0)
                            continue;
                    }
                    else
                    {
                        if (tran.LevyID > 0)
                            continue;
                        if (pBalance.IsExpenseType != (tran.ExpenseTypeID > 0))
                            continue;
                        if (pBalance.IsExpenseType && pBalance.ExcludeOthers != tran.ExcludeFromOthers)
                            continue;
                    }

                    pAmount += tran.Amount;
                    pTaxAmount += tran.TaxAmount;
                    pTransactions.Add(tran);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "SdlAccountingExports.getBalances", ex);
            }
        }

        /// <summary>
        /// The payments of a GL code that are (IsDeposit) or are not deposits at the close date, summed over every tax:
        /// payments taken, not refunds, retained credits, reversals nor payouts made outside an invoice.
        /// </summary>
        private static void getBalances(BalanceStruct pBalance, out decimal pAmount, out List<AccountingTransStruct> pTransactions)
        {
            pAmount = 0;
            pTransactions = new List<AccountingTransStruct>();
            try
            {
                if (pBalance.Transactions == null)
                    return;
                foreach (AccountingTransStruct tran in pBalance.Transactions)
                {
                    if (tran.Amount == 0)
                        continue;
                    if (!isInRecon(tran, pBalance.AccountingType, pBalance.ReconID) || tran.IsReversal)
                        continue;
                    if (tran.PaymentTypeID <= 0 || tran.IsReFund || tran.PaymentTypeID == (int)PaymentTypeConsts.RetainedCredit)
                        continue;
                    if (tran.PaymentTypeID == (int)PaymentTypeConsts.PayOut && tran.InvoiceID <= 0)
                        continue;
                    if (tran.GLCode != pBalance.GLCode)
                        continue;
                    if (IsDeposit(tran, pBalance.CloseDate) != pBalance.IsDeposit)
                        continue;

                    pAmount += tran.Amount;
                    pTransactions.Add(new AccountingTransStruct()
                    {
                        RefundID = tran.RefundID,
                        Amount = tran.Amount,
                        TransactionID = tran.TransactionID
                    });
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "SdlAccountingExports.getBalances", ex);
            }
        }

        /// <summary>
        /// The payments of a GL code: the payouts made outside an invoice (PaymentsMade), else the payments taken that are
        /// not deposits; at the tax unless AllTaxes. Pastel (sales) posts no payment reversals.
        /// </summary>
        private static void getPaymentBalances(BalanceStruct pBalance, out decimal pAmount, out decimal pTaxAmount, out List<AccountingTransStruct> pTransactions)
        {
            pAmount = 0;
            pTaxAmount = 0;
            pTransactions = new List<AccountingTransStruct>();
            try
            {
                if (pBalance.Transactions == null)
                    return;
                foreach (AccountingTransStruct tran in pBalance.Transactions)
                {
                    if (tran.Amount == 0 && tran.TaxAmount == 0)
                        continue;
                    if (!isInRecon(tran, pBalance.AccountingType, pBalance.ReconID))
                        continue;
                    if (tran.PaymentTypeID <= 0 || tran.IsReFund || tran.PaymentTypeID == (int)PaymentTypeConsts.RetainedCredit)
                        continue;
                    if (SdlCache.ActiveVenue.AccountingSystem == (int)VenueAccountingSystem.PastelSales && tran.IsReversal)
                        continue;
                    if (tran.GLCode != pBalance.GLCode)
                        continue;
                    if (!pBalance.AllTaxes && !isTax(tran, pBalance.Tax))
                        continue;

                    bool payout = tran.PaymentTypeID == (int)PaymentTypeConsts.PayOut && tran.InvoiceID <= 0;
                    if (pBalance.PaymentsMade != payout)
                        continue;
                    if (!pBalance.PaymentsMade && IsDeposit(tran, pBalance.CloseDate) != pBalance.IsDeposit)
                        continue;

                    pAmount += tran.Amount;
                    pTaxAmount += tran.TaxAmount;
                    pTransactions.Add(new AccountingTransStruct()
                    {
                        RefundID = tran.RefundID,
                        Amount = tran.Amount,
                        TransactionID = tran.TransactionID
                    });
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "SdlAccountingExports.getPaymentBalances", ex);
            }
        }

        /// <summary>The credit note transactions that make up a credit note line (its GL code and tax).</summary>
        private static List<AccountingTransStruct> getCreditNoteTransactions(BalanceStruct pBalance, AccountingLineItem pItem)
        {
            List<AccountingTransStruct> result = new List<AccountingTransStruct>();
            if (pBalance.Transactions == null)
                return result;
            foreach (AccountingTransStruct tran in pBalance.Transactions)
            {
                if (!isInRecon(tran, pBalance.AccountingType, pBalance.ReconID))
                    continue;
                if (tran.PaymentTypeID > 0 || !isCreditNote(tran))
                    continue;
                if (tran.GLCode != pItem.GLCode || tran.TaxID != pItem.TaxID || tran.TaxPercentage != pItem.TaxPerc)
                    continue;
                result.Add(tran);
            }
            return result;
        }

        /// <summary>
        /// MYOB's other expenses: payouts, refunds and credit notes take money off the account, so their line is posted
        /// with negative amounts (the other exports turn the same lines round as they build them).
        /// </summary>
        private static AccountingLineItem adjustAmountNegative(ReportAccountingType pAccountingType, AccountingLineItem pItem)
        {
            if (pAccountingType != ReportAccountingType.MYOB)
                return pItem;
            if ((pItem.IsPayment || pItem.IsRefund || pItem.IsCreditNote) && pItem.Amount > 0)
            {
                pItem.Amount = -pItem.Amount;
                pItem.AmountExl = -pItem.AmountExl;
                pItem.TaxAmount = -pItem.TaxAmount;
            }
            return pItem;
        }
    }
}
