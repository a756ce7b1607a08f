/*
 * Fetches the guest reviews through SdlContact when the venue has a CRS address set, and passes
 * back that call's bool. Exceptions are logged as sync-service errors for the active venue and
 * give false.
 */
using System;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public class SyncBDCReviews
    {
        public static bool Sync()
        {
            try
            {
                // A null or empty address counts as success, so venues without one never report a
                // failure here.
                if (string.IsNullOrEmpty(GarletorCache.Interfaces.CRSAddress))
                {
                    //
                    // This venue is not using a CRS
                    //
                    return true;
                }

                string result;

                // The text returned through result is discarded; only the call's bool is passed
                // back.
                return (SdlContact.RetrieveBDCGuestReviews(out result));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SyncService, string.Empty, ex, false, LordaliaLogCategory.Error);
            }
            return false;
        }
    }
}
