/*
 * Builds one combined list of POS reasons from two database queries on a single handler. Active
 * void reasons come first and are tagged ReasonType.VoidReason, followed by active discount
 * reasons tagged ReasonType.DiscountReason. Each reader is disposed before the next command is
 * created on the same handler. GetDataAsync adds its own log-and-wrap layer on top of GetReasons,
 * so a failure is logged twice and wrapped twice.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class ReasonsController
    {
        public async Task<List<POSReasonModel>> GetDataAsync()
        {
            try
            {
                return await GetReasons();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not get pos reasons data async: ", ex);
                throw new Exception("Could not get pos reasons data async", ex);
            }
        }

        public static async Task<List<POSReasonModel>> GetReasons()
        {
            var reasons = new List<POSReasonModel>();
            try
            {
                // Both queries select the ID in column 0 and the name in column 1, which the read
                // loops below rely on.
                string sql = "SELECT POSVoidReasonID, POSVoidReason FROM GarletorPOSVoidReasons WITH (NOLOCK) WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
                string discountStr = "SELECT DiscountReasonID, DiscountReason FROM GarletorDiscountReasons WITH (NOLOCK) WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
                // The handler is created with an empty string argument, and the using block
                // disposes it after both queries have run.
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, null);
                    var SQLdta = await DB.ExecuteReader(true);
                    try
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                POSReasonModel reason = new POSReasonModel();
                                int id = await DB.SQLGetId(SQLdta, 0);
                                reason.ReasonID = id;
                                string reasonName = await DB.SQLGetString(SQLdta, 1);
                                reason.ReasonName = reasonName;
                                // The type tag is what tells void reasons apart from discount
                                // reasons, because their IDs come from separate tables and may
                                // overlap.
                                reason.ReasonType = ReasonType.VoidReason;
                                reasons.Add(reason);
                            }
                        }
                    }
                    finally
                    {
                        // The first reader has to be released here because the same handler is
                        // reused for the discount query.
                        if (SQLdta != null) SQLdta.Dispose();
                    }
                    // SQLdta is reassigned to the second reader, which has its own try/finally
                    // disposal.
                    DB.CreateCommand(discountStr, null);
                    SQLdta = await DB.ExecuteReader(true);
                    try
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                POSReasonModel reason = new POSReasonModel();
                                int id = await DB.SQLGetId(SQLdta, 0);
                                reason.ReasonID = id;
                                string reasonName = await DB.SQLGetString(SQLdta, 1);
                                reason.ReasonName = reasonName;
                                reason.ReasonType = ReasonType.DiscountReason;
                                reasons.Add(reason);
                            }
                        }
                    }
                    finally
                    {
                        if (SQLdta != null) SQLdta.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in either query discards any reasons already read, so callers never
                // get a partial list.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not load the reasons: ", ex);
                throw new Exception("Could not load the reasons", ex);
            }
            // If both tables have no active rows, an empty list is returned rather than null.
            return reasons;
        }
    }
}
