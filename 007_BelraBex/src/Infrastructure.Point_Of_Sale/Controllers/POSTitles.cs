/*
 * Provides the title lookup entries from SdlCache.LuLookupTitles, with GetDataAsync running the
 * copy on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class TitlesController
    {
        public async Task<List<SdlLookupElement>> GetDataAsync()
        {
            var lookupTitles = new List<SdlLookupElement>();
            try
            {
                lookupTitles = await Task.Run(() => new List<SdlLookupElement>(GetPOSLookupTitles()));
            }
            catch (Exception ex)
            {
                // Errors are logged against the active venue and rethrown inside a new exception
                // that carries the original as its inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Application_Error, "Could not get titles data async: ", ex);
                throw new Exception("Could not get titles data async", ex);
            }

            return lookupTitles;
        }

        public static List<SdlLookupElement> GetPOSLookupTitles()
		{
			// Copies the cached list so callers can add or remove entries without changing the
			// cache; the elements themselves are shared.
			return new List<SdlLookupElement> (SdlCache.LuLookupTitles.List);
		}
    }
}
