/*
 * Supplies the list of countries to the POS straight from SdlCache, without a database query.
 * GetDataAsync runs the copy on a thread-pool thread for the sync process. On failure it logs and
 * throws a wrapped exception.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class CountriesController
    {
        #region + Sync 
        public async Task<List<SdlCountryModel>> GetDataAsync()
        {
            List<SdlCountryModel> countryList = new List<SdlCountryModel>();
            try
            {
                // ToList runs here and again inside GetPOSCountries, so the sync result is a
                // separate list from the one GetPOSCountries returns.
                countryList = await Task.Run(() => { return GetPOSCountries().ToList(); });
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not get app countries async: ",ex);
                throw new Exception("Could not get app countries async",  ex);
            }
            return countryList;
        }
        #endregion
        

        /// <summary>
        /// Get all countries
        /// </summary>
        /// <returns></returns>
        public static List<SdlCountryModel> GetPOSCountries()
        {
            // Each call returns a new list, so callers can add or remove items without changing
            // the cached collection; the country objects themselves are shared.
            return SdlCache.Countries.ToList();
        }
    }
}
