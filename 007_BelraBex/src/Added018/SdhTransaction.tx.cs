using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Saves a transaction captured by hand (the admin application) to the account and folio given; its product and
        /// payment type are the transaction's own. The result's Saved (Error) says whether it was saved.
        /// </summary>
        public static async Task<SdhTransactionModel> InsertManual(SdhTransactionModel pModel, int pAccountID, int pResID, int pActiveUserID)
        {
            return await SaveNewTransaction(pModel, pAccountID, pResID, pModel.ProductID, pModel.PaymentTypeID, pModel.IsCashSale, pActiveUserID);
        }

        /// <summary>
        /// Voids (cancels) the transaction, with its levies, tips and commission, as CancelTransaction does.
        /// </summary>
        public static async Task<bool> VoidTransaction(SdhTransactionModel pTran, int pActiveUserID, string pReason, bool pUpdateStock)
        {
            return await CancelTransaction(pTran, pReason, pActiveUserID, pUpdateStock);
        }

        /// <summary>
        /// Takes a (levy) payment line off the folio: it is voided (as DeleteCRSTransactions takes lines off), by the user who
        /// changed it last, else the one who captured it.
        /// </summary>
        public static async Task<bool> DeletePayment(SdhTransactionModel pTran)
        {
            return await CancelTransaction(pTran, "Payment deleted", pTran.ChangeByUserID > 0 ? pTran.ChangeByUserID : pTran.UserID);
        }

        /// <summary>
        /// A payment captured by hand for a POS tab, folio or account that already took payments in POS (pTable): the
        /// amount is reduced by what POS already took (POS payments are saved negative), so that it stays positive.
        /// </summary>
        public static void SetManualPaymentOriginalValues(SdhTransactionModel pTran, LiveData.POS.POSPaymentTable pTable)
        {
            List<SdhTransactionModel> posPayments = pTable.Rows.FindAll(T =>
                pTran.PosTabID > 0 ? T.PosTabID == pTran.PosTabID
                : pTran.ReservationID > 0 ? T.ReservationID == pTran.ReservationID
                : pTran.AccountID > 0 && T.AccountID == pTran.AccountID);

            decimal posPaid = -posPayments.Sum(T => T.Amount);
            if (posPaid <= 0)
                return;

            double taxPerc = pTran.Tax1Perc;
            decimal amount = Math.Max(decimal.Zero, Math.Abs(pTran.Amount) - posPaid);
            pTran.Amount = pTran.Amount < 0 ? -amount : amount;
            if (pTran.Tax1 != 0)
                pTran.Tax1 = CalcTax(pTran.Amount, (decimal)taxPerc);
        }
    }
}
