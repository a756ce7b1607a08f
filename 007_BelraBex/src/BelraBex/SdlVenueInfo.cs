using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlVenueInfo
    {
        /// <summary>
        /// This wrapper function was created in order to centralize the logic around when to or not to automate
        /// transactions. Previously we always used the method SdlCache.ActiveVenue.AutomateTransactions / SdlCache.ActiveVenue.AutomateTransactionsAtDayEnd
        /// This Function can be edited in the future to show different combined dependancies between all the factors.
        /// </summary>
        /// <param name="pRes">The reservation to check, may be null.</param>
        /// <param name="pIsCopy">True when the reservation is a copy.</param>
        public static async Task<AutomateTransConsts> AutomateTransactions(  SdhReservationModel pRes, bool pIsCopy = false)
        {


            
            // If the reservation never reached the waiting list then it definatetly never added the transactions so we should not check closed reservations.
            if (pRes != null)
            {
                // Never automate transactions for closed reservations unless it is an copy which default is false, having the previous logic cause issues for copy
                // eg no transactions accura for guest after you very first shift, transactions created on copy will be closed at night
                if (!pIsCopy)
                {
                    if (pRes.ReservationStatusID == (int)LordaliaReservationStatus.Cancelled || pRes.ReservationStatusID == (int)LordaliaReservationStatus.CheckedOut)
                        return AutomateTransConsts.NoneAutomateTransactions;
                }

                if (pRes.ChargeMaster && pRes.GroupReservationFolio > 0)
                {
                    if (await SdhTransaction.AccomChargeExist(pRes.GroupReservationFolio))
                        return AutomateTransConsts.AutomateTransactions;
                }
                else if (await SdhTransaction.AccomChargeExist(pRes.ReservationID))
                    return AutomateTransConsts.AutomateTransactions;
            }
                

            if (SdlCache.ActiveVenue.AutomateTransactionsBool)
                return AutomateTransConsts.AutomateTransactions;

            return SdlCache.ActiveVenue.AutomateTransactionsAtDayEnd ? AutomateTransConsts.AutomateTrasactionsAtShiftEnd : AutomateTransConsts.NoneAutomateTransactions;
        }

        public static async Task<string> GetClientSQLVersion()
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand("Select @@version");

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                            return SQLdta.GetString(0);
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SupportLog, "Could not run Select @@version", e);
            }
            return string.Empty;
        }

        public static bool ShareContactDatabase(string pContactDatabaseName)
        {
            return pContactDatabaseName != SdlCache.DBName && !string.IsNullOrEmpty(pContactDatabaseName);
        }
    }
}
