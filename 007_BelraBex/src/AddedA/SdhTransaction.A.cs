using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// The transactions of a reservation, or (<paramref name="pIsGroup"/>) of every reservation in the group whose folio is <paramref name="pResID"/>.
        /// Cancelled transactions are in the list (callers test CancelTransactionID) unless <paramref name="pIgnoreCancelled"/> is set.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> GetResGroupTrans(int pResID, bool pIsGroup = false, bool pIgnoreCancelled = false,
            IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pResID <= 0)
                return new List<SdhTransactionModel>();

            string whereClause = pIsGroup
                ? " WHERE (SdTransactions.ReservationID=@ResID OR SdTransactions.ReservationID IN (SELECT SdReservations.ReservationID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.Group_ReservationID=@ResID))"
                : " WHERE SdTransactions.ReservationID=@ResID";
            if (pIgnoreCancelled)
                whereClause += " AND SdTransactions.Cancel_TransactionID IS NULL";

            return await GetTransactions(whereClause, SdlConstants.TRANSACTIONSSQLORDERCLAUSE, 0, resIDParam(pResID), pDBTran, DB);
        }

        /// <summary>
        /// The transactions on this one reservation only (not those of the rest of its group), cancelled ones included.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> GetSingleResTrans(int pResID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await GetResGroupTrans(pResID, false, false, DB, pDBTran);
        }

        /// <summary>
        /// The active transactions of a reservation (or group) not yet sent to the fiscal device; <paramref name="pIsForce"/> returns them all, sent or not.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> GetOutStandingESDTrans(int pResID, bool pIsGroup, bool pIsForce = false)
        {
            if (pResID <= 0)
                return new List<SdhTransactionModel>();

            string whereClause = pIsGroup
                ? " WHERE (SdTransactions.ReservationID=@ResID OR SdTransactions.ReservationID IN (SELECT SdReservations.ReservationID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.Group_ReservationID=@ResID))"
                : " WHERE SdTransactions.ReservationID=@ResID";
            whereClause += " AND SdTransactions.Cancel_TransactionID IS NULL";
            if (!pIsForce)
                whereClause += " AND (SdTransactions.ESDExported IS NULL OR SdTransactions.ESDExported=" + DatabaseHandler.SQLBoolean(false) + ")";

            return await GetTransactions(whereClause, SdlConstants.TRANSACTIONSSQLORDERCLAUSE, 0, resIDParam(pResID));
        }

        /// <summary>
        /// Loads the transactions that <paramref name="whereClause"/> selects, in the order <paramref name="orderBy"/> gives.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> LoadTransactions(string whereClause, string orderBy, int pTop = 0,
            List<DBParam> pParms = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await GetTransactions(whereClause, orderBy ?? "", pTop, pParms, pDBTran, DB);
        }

        /// <summary>
        /// One line of the activity log of edited transactions: which field of which product changed, from what to what.
        /// </summary>
        private static string SetChangedString(string pField, string pProduct, string pNewValue, string pOldValue)
        {
            return pProduct + " - " + pField + " changed from '" + pOldValue + "' to '" + pNewValue + "'";
        }

        private static List<DBParam> resIDParam(int pResID)
        {
            return new List<DBParam>
            {
                new DBParam
                {
                    Name = "@ResID",
                    DBType = DbType.Int32,
                    Value = pResID
                }
            };
        }

        /// <summary>
        /// The transactions that go on a pro forma invoice for the bill account: not cancelled, not on another invoice
        /// (those on <paramref name="pInvoiceID"/> stay), of the account (AccountID) or else of the guest (ContactID, not
        /// billed to an account); only those of <paramref name="pReservationID"/> when it is set, and only those effective
        /// up to <paramref name="pToDate"/> when it is set.
        /// </summary>
        public static List<SdhTransactionModel> GetProFormaTransactions(int pInvoiceID, SdhReservationModel pRes, List<SdhTransactionModel> pTrans,
            BillAccount pAccount, int pReservationID, DateTime pToDate)
        {
            if (pTrans == null)
                return null;

            List<SdhTransactionModel> proForma = new List<SdhTransactionModel>();
            foreach (SdhTransactionModel tran in pTrans)
            {
                if (tran == null || tran.IsCancelled)
                    continue;
                if (tran.InvoiceID > 0 && tran.InvoiceID != pInvoiceID)
                    continue;
                if (pReservationID > 0 && tran.ReservationID != pReservationID)
                    continue;
                if (pToDate > DateTime.MinValue && tran.DateEffective.Date > pToDate.Date)
                    continue;

                if (pAccount.AccountID > 0)
                {
                    if (tran.AccountID != pAccount.AccountID)
                        continue;
                }
                else if (tran.AccountID > 0 || (pAccount.ContactID > 0 && tran.ContactID != pAccount.ContactID))
                {
                    continue;
                }

                proForma.Add(tran);
            }
            return proForma;
        }

        /// <summary>
        /// The nightly card run (Server's ProcessCards at 02:00): when the venue processes virtual cards, the channel
        /// virtual cards (VCC) of reservations that have departed are settled (VCCChargedAmount set to VCCMaxAmount).
        /// Runs on its own thread (ThreadStart): it waits for the database work and logs a failure.
        /// </summary>
        private static void doProcessCards()
        {
            try
            {
                if (SdlCache.ActiveVenue == null || !SdlCache.ActiveVenue.ProcessVirtualCards)
                    return;

                SdhReservation.UpdatePastVCC().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "ProcessCards", ex);
            }
        }
    }
}
