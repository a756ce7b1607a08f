/*
 * Provides cash denominations to the POS from GarletorCashDenominations. GetDataAsync, the sync
 * entry, runs the synchronous GetAllCashDenominations on a thread-pool thread.
 * GetAllCashDenominations logs any failure and rethrows the original exception. GetDataAsync then
 * logs it again and wraps it in a new exception, so a failure on the sync path produces two log
 * entries.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class CashDenominationsController
    {
        #region + Sync 
        public async Task<List<SdlCashDenominationsModel>> GetDataAsync()
        {
            List<SdlCashDenominationsModel> cashDenominationsList = new List<SdlCashDenominationsModel>();
            try
            {
                // The empty list created above is replaced by the loaded result. It is returned
                // as-is only if nothing is assigned here, and that cannot happen without an
                // exception.
                cashDenominationsList = await Task.Run(() => { return GetAllCashDenominations(); });
                
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not get cash denominations data async: ",ex);
                throw new Exception("Could not get cash denominations data async",  ex);
            }
            return cashDenominationsList;
        }
        #endregion


        /// <summary>
        /// Get all cash denominations
        /// </summary>
        /// <returns></returns>
        public static List<SdlCashDenominationsModel> GetAllCashDenominations()
        {
            List<SdlCashDenominationsModel> cashDenominationsList = new List<SdlCashDenominationsModel>();
            try
            {
               // The false argument is passed on unchanged. The result replaces the initial empty
               // list.
               cashDenominationsList = GarletorCashDenominations.GetAllCashDenominations(false);
                
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not get cash denominations data async: ", ex);
                throw;
            }
            return cashDenominationsList;
        }
    }
}
