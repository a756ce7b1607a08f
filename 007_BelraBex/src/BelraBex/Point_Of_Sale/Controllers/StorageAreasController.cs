/*
 * Returns the active storage areas from the shared cache, either directly through the static
 * method or on a thread-pool task through the async method. The async method logs any failure
 * against the active venue and rethrows it wrapped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Infrastructure.Common.Models;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class StorageAreasController
    {
        public async Task<List<StorageAreaModel>> GetDataAsync()
        {
            var srgAreas = new List<StorageAreaModel>();
            try
            {
                srgAreas = await Task.Run(() => GetPOSStorageAreas().ToList());
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not get storage areas data async: ", ex);
                throw new Exception("Could not get storage areas data async", ex);
            }
            return srgAreas;
        }

        public static List<StorageAreaModel> GetPOSStorageAreas()
        {
            // Areas whose IsActive is not true are dropped, and the result is a new list separate
            // from the cache's collection.
            return GarletorCache.StorageAreas.Where(S => S.IsActive == true).ToList();
        }
    }
}
