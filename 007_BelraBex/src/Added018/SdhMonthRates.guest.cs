/*
 * Builds the room-rate list from the cached rate names alone, with no database call, so the result
 * is wrapped in an already completed task. Items follow the cache's order, not the order of the
 * IDs asked for.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// The rate names asked for (SdlCache.RateNames), one item a room type each applies to (a rate for no room type
        /// gives one item without one).
        /// </summary>
        public static Task<List<RoomRateInfo>> GetRoomRateInfo(List<int> pRateNameIDs)
        {
            List<RoomRateInfo> info = new List<RoomRateInfo>();
            // A null ID list or an unloaded cache gives an empty list rather than an error.
            if (pRateNameIDs == null || SdlCache.RateNames == null)
                return Task.FromResult(info);

            foreach (SdhRateNameModel rate in SdlCache.RateNames)
            {
                // The cache is walked and only tested against the list, so IDs with no cached rate
                // name are dropped and an ID listed twice still yields its items once.
                if (!pRateNameIDs.Contains(rate.RateNameID))
                    continue;
                if (rate.ProductTypeIDs == null || rate.ProductTypeIDs.Count == 0)
                {
                    info.Add(new RoomRateInfo() { RateNameID = rate.RateNameID, RateName = rate.Name, ProductTypeName = "" });
                    continue;
                }
                foreach (int productTypeID in rate.ProductTypeIDs)
                {
                    info.Add(new RoomRateInfo()
                    {
                        ProductTypeID = productTypeID,
                        ProductTypeName = SdhProductType.GetName(productTypeID),
                        RateNameID = rate.RateNameID,
                        RateName = rate.Name
                    });
                }
            }
            return Task.FromResult(info);
        }
    }
}
