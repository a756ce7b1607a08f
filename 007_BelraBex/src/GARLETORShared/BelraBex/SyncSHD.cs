/*
 * Pushes the active venue's details out in two awaited steps: first the venue support update, then
 * the venue info with the GuestRevu and Majestic flags from the cached interfaces. It returns true
 * only when both steps complete; any exception is logged for the venue and gives false.
 */
using System;

using System.Threading.Tasks;
//using BelraBex.SHD;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    // This class takes care of all the communications to SHD (Lordalia Hospitality Disrupted).  
    public class SyncSHD
    {
        public async static Task<bool> Sync()
        {
            try
            {
                await SdlVenueInfo.UpdateVenueSupport(GarletorCache.ActiveVenue);
                // This runs only after the support update has completed; if that step throws, this
                // one is skipped.
                await BelraBex.SHD.PMS2SHD.UpdateVenueInfo(GarletorCache.Interfaces.GuestRevuActive, GarletorCache.Interfaces.MajesticActive);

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
