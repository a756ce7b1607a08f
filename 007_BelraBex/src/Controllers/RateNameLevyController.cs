/*
 * Passes the rate name levy data from SdhLevies.GetRateNameLevies through GetDataAsync unchanged.
 * Any exception from that load is logged against the active venue and rethrown in a new Exception
 * whose message names the rate name levies. The original exception is kept as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System.Linq.Expressions;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class RateNameLevyController
    {
        /// <summary>
        /// rate name Levies Tax Data
        /// </summary>
        /// <returns>List of Levies Tax</returns>
        public async Task<List<RateNameLevyInfo>> GetDataAsync()
        {
            try
            {
                return await SdhLevies.GetRateNameLevies();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get ratename levies data async: ", ex);
                throw new Exception("Could not get ratename levies data async", ex);
            }
        }
    }
}
