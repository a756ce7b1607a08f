/*
 * Starts a background recalculation of a transaction's folio commission and returns at once,
 * without waiting for it to finish.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    public partial class SdhCommission
    {
        /// <summary>
        /// Queues the commission of the transaction's folio to be worked out again (CheckCommissionForReservation), after
        /// the caller has returned.
        /// </summary>
        public static Task AddToQueue(SdhTransactionModel pTran)
        {
            int resID = pTran.ReservationID;
            // The user who last changed the transaction is used, or the one who made it when none
            // is set.
            int userID = pTran.ChangeByUserID > 0 ? pTran.ChangeByUserID : pTran.UserID;
            if (resID <= 0)
                return Task.CompletedTask;

            // The task is discarded, so its failures cannot reach the caller; they are logged in
            // the catch instead.
            _ = Task.Run(async () =>
            {
                try
                {
                    await CheckCommissionForReservation(resID, userID);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not recalculate the commission of folio " + resID, ex, false, LordaliaLogCategory.General);
                }
            });
            return Task.CompletedTask;
        }
    }
}
