/*
 * Supplies the point-of-sale payout reasons as SdlPayoutReasonModel items read through
 * SdlPayoutReason.GetPayoutReasons. GetDataAsync is the instance entry point. It awaits the static
 * fetch, and any failure is logged for the active venue and rethrown wrapped, with the original
 * exception kept as the inner one.
 */
namespace BelraBex.Point_Of_Sale.Controllers
{
    #region Using

    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Logging;

    using global::Infrastructure.Common.Enums;
    using global::Infrastructure.Common.Models;

    #endregion
    public class PayoutReasonsController
    {
        public async Task<List<SdlPayoutReasonModel>> GetDataAsync()
        {
            var payoutReasons = new List<SdlPayoutReasonModel>();
            try
            {
                return await GetPayoutReasons();
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "Could not get payout reasons data async: ", ex);
                throw new System.Exception("Could not get payout reasons data async", ex);
            }
        }

        public static async Task<List<SdlPayoutReasonModel>> GetPayoutReasons() => await SdlPayoutReason.GetPayoutReasons();
    }
}
