/*
 * Every save entry point here ends in saveTranQuote, either directly or through doPrivateSave and
 * doSave, and each one fixes a different set of its flags and defaults. doPrivateSave fills in the
 * original reservation from the model and hands off to doSave. doSave always saves a real
 * transaction (the quote flag is false) and can pass a database and DbTransaction through. The
 * interface paths fall back to the active venue's interface user when no user is given. The quote
 * inserts set the quote flag to true and take the product and payment type from the model itself.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhTransaction
    {

        /// <summary>
        /// Saves only when the payment device or payment type is unset (zero or below), using
        /// SaveNew with all special flags off. If both are set, the same model is returned unsaved
        /// with Saved left false. Any error is logged against the active venue and rethrown
        /// wrapped.
        /// </summary>
        public static async Task<SdhTransactionModel> SaveNewTransaction(SdhTransactionModel pTran, int pAccountID, int pResID, int pProductID, int pPaymentID, bool pIsCashSale, int pActiveUserID)
        {
            try
            {
                // Cleared first so callers can tell from the returned model whether the save
                // happened; only the object returned by SaveNew replaces pTran.
                pTran.Saved = false;
               
                if (pTran.PaymentDeviceID <= 0 || pTran.PaymentTypeID <= 0)
                {
                    // The card reference is cleared before saving because this path handles no
                    // card device or payment type.
                    pTran.CreditCardReference = string.Empty;
                    pTran = await SdhTransaction.SaveNew(pTran, pAccountID, pResID, pProductID, pPaymentID, pIsCashSale, pActiveUserID);                    
                }
                return pTran;
            }
            catch (Exception excp)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, string.Empty, excp);
                throw new Exception("Error saving transactions", excp);
            }
        }

        //CALLED BY: Reservation Transaction.  Not using transaction or manaulPriceOverride
        public static async Task<SdhTransactionModel> SaveNew(SdhTransactionModel pModel, int pAccID, int pResID, int pProdID, int pPayID, bool isCashSale, int pActiveUserID)
        {
           // The reversal, transfer and refund flags are all false; the defaults from
           // doPrivateSave apply, so the negative check is on and levies are not excluded.
           return await doPrivateSave(pModel, pAccID, pResID, pProdID, pPayID, isCashSale, false, false, false, pActiveUserID);
        }

        public static async Task<SdhTransactionModel> SaveCRSInterface(SdhTransactionModel pModel, int pOriginalReserID)
        {

            // A missing user (zero or below) is replaced by the venue's interface user and written
            // back onto the model, so the caller's model changes too.
            if (pModel.UserID <= 0)
                pModel.UserID = SdlCache.ActiveVenue.InterfaceUserID;

            // Account, reservation, product and payment type all come from the model; only the
            // original reservation is supplied separately. Following doSave's argument order, the
            // last two flags mean levies are not excluded and the negative check is off.
            return await saveTranQuote(pModel, false, Methods.GetCurrentDate(), pModel.AccountID, pModel.ReservationID, pOriginalReserID, pModel.ProductID, pModel.PaymentTypeID, false, false, false, false, pModel.UserID, false, false);

            
        }

        //CALLED BY: Interface payment
        public static async Task<SdhTransactionModel> saveInterface(SdhTransactionModel pModel, int pAccID, int pResID, int pProdID, int pPayID, bool isCashSale)
        {

            // Payment interface path: -1 is passed for both the expense type and levy IDs, and the
            // venue's interface user is always used.
            return await saveInterface(pModel, pAccID, pResID, pProdID, -1, pPayID, -1, isCashSale, SdlCache.ActiveVenue.InterfaceUserID);
        }

        //CALLED BY: Interface expenses
        public static async Task<SdhTransactionModel> saveInterface(SdhTransactionModel pModel, int pAccID, int pResID, int pProdID, int pExpID, int pPayID, int pLevyID, bool isCashSale, int pUserID)
        {

            // Any user ID of zero or below falls back to the interface user, including the -1
            // style values.
            if (pUserID <= 0)
                pUserID = SdlCache.ActiveVenue.InterfaceUserID;

            // Expense type and levy are stored on the model itself, not passed as arguments, so
            // they persist on the caller's object after the save.
            pModel.ExpenseTypeID = pExpID;
            pModel.LevyID = pLevyID;

            // pResID is passed as both the reservation and the original reservation; levies are
            // not excluded and the negative check is on.
            return await saveTranQuote(pModel, false, Methods.GetCurrentDate(), pAccID, pResID,pResID, pProdID, pPayID, isCashSale, false, false,false,pUserID, false, true); 
        }

        public static async Task<SdhTransactionModel> SaveNewRefund(SdhTransactionModel pModel, int pAccID, int pResID, int pProdID, int pPayID, bool isCashSale, int pActiveUserID)
        {
            // Identical to SaveNew except that the refund flag is set.
            return await doPrivateSave(pModel, pAccID, pResID, pProdID, pPayID, isCashSale, false, false, true, pActiveUserID);
        }

        public static async Task<SdhTransactionModel> SaveNewCreditNoteTransactions(SdhTransactionModel pModel, int pAccID, int pResID, int pProdID, int pPayID, bool isCashSale, int pActiveUserID)
        {
            // The credit note path sets the reversal flag, not the refund flag.
            return await doPrivateSave(pModel, pAccID, pResID, pProdID, pPayID, isCashSale, true, false, false, pActiveUserID);
        }

        //Wrapper for calling doSave
        private static async Task<SdhTransactionModel> doPrivateSave(SdhTransactionModel pModel, int pAccntID, int pReserID, int pProductID, int pPaymentID, bool isaCashSale, bool isaReversal, bool isaTransfer, bool isRefund, int pActiveUserID, bool pCheckNegative = true, IDatabase DB=null, DbTransaction pDBTran=null)
        {
            // The original reservation is taken from pModel.OriginalReservationID, and levies are
            // never excluded through this wrapper.
            return await doSave(pModel, Methods.GetCurrentDate(), pAccntID, pReserID, pModel.OriginalReservationID, pProductID, pPaymentID, isaCashSale, isaReversal, isaTransfer, isRefund, pActiveUserID, pCheckNegative, false,DB,pDBTran);            
        }

        /// <summary>
        /// Same as the first overload, but the caller supplies the capture date in place of the
        /// current date, and no database or transaction can be passed.
        /// </summary>
        private static async Task<SdhTransactionModel> doPrivateSave(SdhTransactionModel pModel, int pAccntID, int pReserID, int pProductID, int pPaymentID, bool isaCashSale, bool isaReversal, bool isaTransfer, bool isRefund, int pActiveUserID, DateTime pCaptureDate, bool pCheckNegative = true)
        {
            return await doSave(pModel, pCaptureDate, pAccntID, pReserID, pModel.OriginalReservationID, pProductID, pPaymentID, isaCashSale, isaReversal, isaTransfer, isRefund, pActiveUserID, pCheckNegative, false, null, null);
        }



        /// <summary>
        /// Allow user to save transaction and exclude levies automatically being added
        /// This is used by the reservation transaction control when user setting Exclude levy checkbox
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pAccntID"></param>
        /// <param name="pReserID"></param>
        /// <param name="pOriginalReserID"></param>
        /// <param name="pProductID"></param>
        /// <param name="pPaymentID"></param>
        /// <param name="isaCashSale"></param>
        /// <param name="isaReversal"></param>
        /// <param name="isaTransfer"></param>
        /// <param name="isRefund"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<SdhTransactionModel> SaveExcludeLevy(SdhTransactionModel pModel, int pAccntID, int pReserID, int pOriginalReserID, int pProductID, int pPaymentID, bool isaCashSale, bool isaReversal, bool isaTransfer, bool isRefund, int pActiveUserID)
        {
            
            // Passing true in the exclude-levies position is the only difference from a normal
            // save; the negative check stays on.
            return  await saveTranQuote(pModel, false, Methods.GetCurrentDate(), pAccntID, pReserID, pOriginalReserID, pProductID, pPaymentID, isaCashSale, isaReversal, isaTransfer, isRefund, pActiveUserID, true, true);
        }


        public static async Task<SdhTransactionModel> Create(SdhTransactionModel pModel, int pAccntID, int pReserID, int pOriginalReserID, int pProductID, int pPaymentID, bool isaCashSale, bool isaReversal, bool isaTransfer, bool isRefund, int pActiveUserID)
        {
            // Uses the current date, turns the negative check on, does not exclude levies, and
            // opens no outside database transaction.
            return await doSave(pModel, Methods.GetCurrentDate(), pAccntID, pReserID, pOriginalReserID, pProductID, pPaymentID, isaCashSale, isaReversal, isaTransfer, isRefund, pActiveUserID, true, false, null, null);
        }

        /// <summary>
        /// Called by Add New Trans Modal after editing: assures that new transaction original datecreated
        /// is set to old transaction's datecreated.
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pAccntID"></param>
        /// <param name="pReserID"></param>
        /// <param name="pOriginalReserID"></param>
        /// <param name="pProductID"></param>
        /// <param name="pPaymentID"></param>
        /// <param name="isaCashSale"></param>
        /// <param name="isaReversal"></param>
        /// <param name="isaTransfer"></param>
        /// <param name="isRefund"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<SdhTransactionModel> CreateFromEdit(SdhTransactionModel pModel, int pAccntID, int pReserID, int pOriginalReserID, int pProductID, int pPaymentID, bool isaCashSale, bool isaReversal, bool isaTransfer, bool isRefund, int pActiveUserID, bool pExcludeLevies,IDatabase DB, DbTransaction pDBTran)
        {
            // The flag is set on the model only for the length of this save; it is reset on the
            // model that doSave returns.
            pModel.SaveIsCreateFromEdit = true;
            // Passing pModel.DateCreated instead of the current date keeps the edited
            // transaction's original creation date; DB and pDBTran let the save join the caller's
            // database transaction.
            pModel = await doSave(pModel, pModel.DateCreated, pAccntID, pReserID, pOriginalReserID, pProductID, pPaymentID, isaCashSale, isaReversal, isaTransfer, isRefund, pActiveUserID, true, pExcludeLevies,DB,pDBTran);
            pModel.SaveIsCreateFromEdit = false;
            return pModel;
        }


        public static async Task<SdhTransactionModel> InsertNew(SdhTransactionModel pModel, DateTime pDateCreated, int pAccID, int pResID, int pProdID, int pPayID, bool isCashSale, int pActiveUserID)
        {

            // The reservation ID is reused as the original reservation ID, with the caller's
            // creation date.
            return await doSave(pModel, pDateCreated, pAccID, pResID, pResID,pProdID, pPayID, isCashSale, false, false, false, pActiveUserID,true, false);

        }

        public static async Task<SdhTransactionModel> InsertQuote(SdhTransactionModel pModel, DateTime pDateCreated, int pAccID, int pResID, int pActiveUserID,IDatabase DB=null,DbTransaction pDBTran=null)
        {
            // Saved as a quote. Product and payment type come from the model and the original
            // reservation from pModel.OriginalReservationID; a DB and transaction can optionally
            // be passed in.
            return await saveTranQuote(pModel, true, pDateCreated, pAccID, pResID, pModel.OriginalReservationID, pModel.ProductID, pModel.PaymentTypeID, false, false, false, false, pActiveUserID, false, true,DB,pDBTran);
        }

        public static async Task<SdhTransactionModel> InsertQuote(SdhTransactionModel pModel, DateTime pDateCreated, int pAccID, int pResID, int pOriginalReserID, int pActiveUserID)
        {
            // Same as the other InsertQuote, but the original reservation is given explicitly and
            // no external database transaction is used.
            return await saveTranQuote(pModel, true, pDateCreated, pAccID, pResID, pOriginalReserID, pModel.ProductID, pModel.PaymentTypeID, false, false, false, false, pActiveUserID, false, true);
        }

        private static async Task<SdhTransactionModel> doSave(SdhTransactionModel pModel, DateTime pDateCreated, int pAccntID, int pReserID, int pOriginalReserID, int pProductID, int pPaymentID, bool isaCashSale, bool isaReversal, bool isaTransfer, bool isRefund, int pActiveUserID, bool pCheckNegative = true, bool pExcludeLevies = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Central non-quote path: doSave's argument order puts exclude-levies before
            // check-negative, which is the order saveTranQuote receives.
            return await saveTranQuote(pModel, false, pDateCreated, pAccntID, pReserID, pOriginalReserID, pProductID, pPaymentID, isaCashSale, isaReversal, isaTransfer, isRefund, pActiveUserID, pExcludeLevies, pCheckNegative, DB, pDBTran);
        }

        public static async Task<SdhTransactionModel> SaveTipTran(SdhTransactionModel pModel, bool pIsQuote, DateTime pDateCreated, int pAccntID, int pReserID, int pOriginalReserID, int pProductID, int pPaymentID, bool isaCashSale, bool isaReversal, bool isaTransfer, bool isRefund, int pUserID)
        {
            // Unlike the other wrappers, this one lets the caller choose whether the tip is saved
            // as a quote; levies are not excluded and the negative check is on.
            return await saveTranQuote(pModel, pIsQuote, pDateCreated, pAccntID, pReserID, pOriginalReserID, pProductID, pPaymentID, isaCashSale, isaReversal, isaTransfer, isRefund, pUserID, false, true);
        }

    }
}
