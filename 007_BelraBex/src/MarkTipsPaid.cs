/*
 * Flags SdTransactions rows one ID at a time over a single database handler. MarkTipsPaid sets
 * TipPaid and records an activity entry for each row it actually changed. MarkESDExported sets
 * ESDExported without activity logging. Each ID gets its own UPDATE outside any database
 * transaction, so a failure part-way leaves earlier rows already updated. Errors are logged
 * against the active venue and rethrown wrapped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
//using DatabaseHandlers.Constants;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Logging;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        public static async Task<bool> MarkTipsPaid(List<int> pTransactionIDs, int pActiveUserID)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // An empty list runs no statements and still returns true; a duplicated ID
                    // repeats the update.
                    foreach (int mID in pTransactionIDs)
                    {
                        string mSQLQuery = "UPDATE SdTransactions" + " SET TipPaid=" + DatabaseHandler.SQLBoolean(true) +
                                           " WHERE SdTransactions.TransactionID=" +
                                           DBUtils.SQLSetIdStr(mID);
                        // CreateCommand runs on each pass, so the handler executes this
                        // iteration's statement.
                        DB.CreateCommand(mSQLQuery);

                        // The activity is logged only when at least one row was affected, so an ID
                        // with no matching row is passed over without any entry.
                        if (await DB.ExecuteNonQuery() > 0)
                        {
                            await SdlActivityLog.AddActivity("User marked gratuity as paid",
                                ActivityCategory.TransUpdated, mID, pActiveUserID);
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex);
                throw new System.Exception("Could not update tip transactions", Ex);
            }

            // True comes back only when no exception occurred; failures surface as exceptions,
            // never as false.
            return true;
        }

        public static async Task<bool> MarkESDExported(List<int> pTransactionIDs)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    foreach (int mID in pTransactionIDs)
                    {
                        string mSQLQuery = "UPDATE SdTransactions" + " SET ESDExported=" + DatabaseHandler.SQLBoolean(true) +
                                           " WHERE SdTransactions.TransactionID=" +
                                           DBUtils.SQLSetIdStr(mID);

                        DB.CreateCommand(mSQLQuery);
                        // The affected-row count is ignored, so an ID with no matching row goes
                        // unreported.
                        await DB.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex);
                throw new System.Exception("Could not update ESDExported", Ex);
            }

            return true;
        }
    }
}
