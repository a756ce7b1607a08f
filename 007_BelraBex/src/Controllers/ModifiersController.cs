/*
 * Returns the cached selling options as the modifier list for the point-of-sale layer.
 * GetModifierOptions copies GarletorCache.SellingOptions into a new list. GetDataAsync runs it on
 * the thread pool, logs any failure against the active venue and rethrows it wrapped with a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class ModifiersController
    {
        /// <summary>
        /// Gets modifiers list
        /// </summary>
        /// <returns></returns>
        public async Task<List<SellingOptionsModel>> GetDataAsync()
        {
            var retVal = new List<SellingOptionsModel>();
            try
            {
                // ToList here copies the list that GetModifierOptions returns once more. The
                // placeholder list created above is discarded.
                retVal = await Task.Run(() => GetModifierOptions().ToList());
                return retVal;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get modifiers data async: ", ex);
                throw new Exception("Could not get modifiers data async", ex);
            }
        }

        /// <summary>
        /// Gets the modifier options
        /// </summary>
        /// <returns></returns>
        public static List<SellingOptionsModel> GetModifierOptions()
        {
            // Calling this directly bypasses the logging and wrapping in GetDataAsync, so cache
            // errors reach the caller unwrapped.
            return GarletorCache.SellingOptions.ToList();
        }
    }
}
