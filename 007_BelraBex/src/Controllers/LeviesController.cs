/*
 * Returns the active levies from GarletorCache to the point-of-sale layer. GetDataAsync runs on
 * the thread pool, keeps the cached entries whose mIsActive flag is true and copies them into a
 * new list. Any exception is logged against the active venue and rethrown wrapped with a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class LeviesController
    {
        /// <summary>
        /// Levies Tax Data
        /// </summary>
        /// <returns>List of Levies</returns>
        public async Task<List<LevyInfo>> GetDataAsync()
        {
            try
            {
                return await Task.Run(() => GarletorCache.Levies.Where(T => T.mIsActive == true).ToList());
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get levies data async: ", ex);
                throw new Exception("Could not get levies data async", ex);
            }
        }
    }
}
