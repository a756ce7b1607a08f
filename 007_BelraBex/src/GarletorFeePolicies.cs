/*
 * Loads fee policies directly from the GarletorFeePolicies table and sends policy lists to
 * back-office API endpoints through CommunicationWrapper. LoadAll builds a list, optionally
 * limited to one channel property. SaveVenueFeePolicies posts asynchronously, and
 * UploadVenueFeePolicies posts synchronously and also returns a message. Both return false without
 * any call when the list is null or empty. All three log failures against the active venue and
 * rethrow them wrapped.
 */
using System;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using System.Data.Common;
using Infrastructure.Common.Enums;
using System.Net.Http;
using Newtonsoft.Json;
using Wrapper;

namespace BelraBex
{
    public class GarletorFeePolicies
    {
        public static async Task<List<SdlFeePoliciesModel>> LoadAll(int pChannelPropertyID)
        {
            // An ID of zero or less loads every row. For example, 12 gives "WHERE
            // ChannelPropertyID = 12".
            string lStrWhereSQL = pChannelPropertyID > 0
                ? ("WHERE ChannelPropertyID = " + pChannelPropertyID.ToString())
                : "";

            List<SdlFeePoliciesModel> FeePolicies = new List<SdlFeePoliciesModel>();//List of FeePolicies
            try
            {
                string lStrSQLFeePolicies = "SELECT FeePolicyID,MinimumAmount,ChannelPropertyID,PerTicketFees,PerOrderFees, ActiveFrom,ActiveTo,IsPriorityPoints,isActive FROM GarletorFeePolicies with (nolock) " + lStrWhereSQL;

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lStrSQLFeePolicies);

                    // Fields are read by ordinal in the order of the SELECT list. The
                    // PerTicketFees and PerOrderFees columns fill the model's PerTicketAmount and
                    // PerOrderAmount.
                    using (System.Data.Common.DbDataReader SQLLoder = await DB.ExecuteReader())
                    {

                        while (await SQLLoder.ReadAsync())
                        {
                            SdlFeePoliciesModel lObjFeePolicies = new SdlFeePoliciesModel()
                            {
                                FeePolicyID = await DB.SQLGetId(SQLLoder, 0),
                                MinimumAmount = await DB.SQLGetDecimal(SQLLoder, 1),
                                ChannelPropertyID = await DB.SQLGetId(SQLLoder, 2),
                                PerTicketAmount = await DB.SQLGetDecimal(SQLLoder, 3),
                                PerOrderAmount = await DB.SQLGetDecimal(SQLLoder, 4),
                                ActiveFrom = await DB.SQLGetDateTime(SQLLoder, 5),
                                ActiveTo = await DB.SQLGetDateTime(SQLLoder, 6),
                                IsPriorityPoints = await DB.SQLGetBoolean(SQLLoder, 7),
                                IsActive = await DB.SQLGetBoolean(SQLLoder, 8)
                            };

                            FeePolicies.Add(lObjFeePolicies);
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", Exc);
                throw new Exception("GarletorFeePolicies : Error in FeePolicies table, could not Load FeePolicies", Exc);
            }
            return FeePolicies;
        }

        public static async Task<bool> SaveVenueFeePolicies(List<SdlFeePoliciesModel> pFeePolicies)
        {
            try
            {
                // The check short-circuits, so an empty or null list returns false with no HTTP
                // request. Otherwise the result is the boolean that the endpoint returns.
                return !GarletorCache.ListIsNullOrEmpty(pFeePolicies) && await new CommunicationWrapper(APIs.Backoffice).PostAsync<bool>("/GarletorFeePolicy/SaveVenueFeePolicies", pFeePolicies);
            }
            catch (Exception Exc)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", Exc);
                throw new Exception("GarletorFeePolicies : Error in FeePolicies table, could not SaveAll FeePolicies", Exc);
            }
        }

        public static bool UploadVenueFeePolicies(List<SdlFeePoliciesModel> pFeePolicies, int pChannelID, out string pMessage)
        {
            // Set before the try so the out value stays empty whenever the endpoint is not called.
            pMessage = string.Empty;
            try
            {
                if (!GarletorCache.ListIsNullOrEmpty(pFeePolicies))
                {
                    // The response is expected to be a two-element array, with the success flag at
                    // index 0 and the message at index 1. A response of a different shape fails
                    // the casts and ends in the catch below.
                    object[] response = new CommunicationWrapper(APIs.Backoffice).Post<object[]>("/GarletorFeePolicy/UploadVenueFeePolicies?pChannelID=" + pChannelID.ToString(), pFeePolicies);
                    pMessage = (string)response[1];
                    return (bool)response[0];
                }
                else
                {
                    // Empty or null input returns false and leaves pMessage empty.
                    return false;
                }

            }
            catch (Exception Exc)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", Exc);
                throw new Exception("GarletorFeePolicies : Error in FeePolicies table, could not SaveAll FeePolicies", Exc);
            }
        }

    }
}
