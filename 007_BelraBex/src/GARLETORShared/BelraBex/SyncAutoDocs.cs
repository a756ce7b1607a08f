/*
 * Sends the pre-arrival automated correspondence, then runs reservation auto-cancellation if the
 * active venue has it enabled. It returns true when both steps complete. Any exception is logged
 * as a sync-service error for the venue, and the method returns false.
 */
using System;

using System.Threading.Tasks;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public class SyncAutoDocs
    {
        public async static Task<bool> Sync()
        {
            try
            {
                await AutomateWebCorrespondence.DoAutomatedCorrespondence(Infrastructure.Common.Enums.AutomatedCorrespondenceType.PreArrival, null, null, null, false, null, null);

                // Cancellation runs only after the correspondence step finished without throwing;
                // if correspondence fails, cancellation is skipped and the method returns false.
                if (GarletorCache.ActiveVenue.AutoCancelReservations)
                {
                    await AutoCancelReservations.DoAutoCancelReservations();
                }
                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SyncService, string.Empty, ex, false, LordaliaLogCategory.Error);
            }
            return false;
        }
    }
}
