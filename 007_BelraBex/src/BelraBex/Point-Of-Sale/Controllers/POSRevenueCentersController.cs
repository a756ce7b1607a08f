/*
 * Supplies the point-of-sale revenue centers as a list of PosRevenueStruct taken from
 * SdhTransaction.GetRevenueCenters. The instance GetDataAsync calls the static fetch and, on
 * failure, writes an exception log for the active venue before rethrowing.
 */
namespace BelraBex.Point_Of_Sale.Controllers
{
    #region Using

    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Logging;

    using global::Infrastructure.Common.Enums;
    using global::Infrastructure.Common.Structs;

    #endregion

    public class POSRevenueCentersController
    {
        public async Task<List<PosRevenueStruct>> GetDataAsync()
        {
            try
            {
                return await GetPOSRevenueCenters();
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "Could not get pos revenue centers data async: ", ex);
                // The new exception keeps the original as its inner exception, so callers must
                // unwrap it to see the real cause.
                throw new System.Exception("Could not get pos revenue centers data async", ex);
            }
        }

        public static async Task<List<PosRevenueStruct>> GetPOSRevenueCenters() => await SdhTransaction.GetRevenueCenters();
    }
}
