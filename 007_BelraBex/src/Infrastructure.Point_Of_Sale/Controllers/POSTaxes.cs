/*
 * Supplies the point-of-sale views with the taxes currently marked active, read from the in-memory
 * SdlCache rather than the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class TaxesController
    {
        public async Task<List<TaxInfo>> GetDataAsync()
        {
            var taxInfoList = new List<TaxInfo>();
            try
            {
                // Builds a new list on a thread-pool thread, so callers can change it without
                // altering the cached collection.
                taxInfoList = await Task.Run(() => new List<TaxInfo>(SdlCache.Taxes.Where(T => T.mIsActive)));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Application_Error, "Could not get tax data async: ", ex);
                throw new Exception("Could not get tax data async", ex);
            }

            return taxInfoList;
        }
    }
}
