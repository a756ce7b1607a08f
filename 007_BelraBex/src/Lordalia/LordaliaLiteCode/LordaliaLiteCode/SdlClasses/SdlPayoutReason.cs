/*
 * Reads the active payout reasons from the SdlPayoutReasons table into a list of
 * SdlPayoutReasonModel, one per row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public class SdlPayoutReason
    {
        /// <summary>
        /// Get a list of active payout reasons
        /// </summary>
        public static async Task<List<SdlPayoutReasonModel>> GetPayoutReasons()
        {
            List<SdlPayoutReasonModel> payoutReasons = new List<SdlPayoutReasonModel>();

            try
            {
                // Inactive reasons are filtered out in SQL, so every returned model has IsActive
                // true and an empty table gives an empty list.
                string sqlCmd = @" SELECT  PayoutID,Reason,IsActive FROM SdlPayoutReasons WITH (NOLOCK) " +
                                " WHERE IsActive=" + DatabaseHandler.SQLBoolean(true);
                // A new handler is opened for each call and disposed when the using block ends.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlCmd);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlPayoutReasonModel pr = new SdlPayoutReasonModel
                            {
                                PayoutID = await DB.SQLGetId(SQLdta, 0),
                                Reason = await DB.SQLGetString(SQLdta, 1),
                                IsActive = await DB.SQLGetBoolean(SQLdta, 2)
                            };

                            payoutReasons.Add(pr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while connecting or reading is rethrown with the original as the
                // inner exception, so callers never get a partial list.
                throw new Exception("Could not load payout reasons", ex);
            }
            return payoutReasons;
        }
    }
}
