/*
 * Supplies the active product types, sorted by name, from the in-memory GarletorCache rather than
 * from the database. GetDataAsync pushes the synchronous static query onto the thread pool, then
 * logs and wraps any failure. GetAllProductTypes can also be called directly by code that does not
 * need awaiting.
 */
using Infrastructure.Common.Enums;
//using Infrastructure.Common.Security.Classes;
using Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using System.Data.SqlClient;
//using Infrastructure.Common.Dependancies.Constants;
using System.Security.Cryptography;
using System.IO.Compression;
using Newtonsoft.Json;
using Wrapper;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class ProductTypesController
    {
        public async Task<List<SdhProductTypeModel>> GetDataAsync()
        {
            List<SdhProductTypeModel> productTypes = new List<SdhProductTypeModel>();
            try
            {
                // Task.Run moves the cache query off the calling thread. If it throws, the empty
                // list set above is never returned.
                productTypes = await Task.Run(() => GetAllProductTypes());
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not get product types data async: ", ex);
                throw new Exception("Could not get product types data async", ex);
            }
            return productTypes;
        }

        public static List<SdhProductTypeModel> GetAllProductTypes()
        {
            // Only entries with IsActive set are kept, then they are sorted by Name. With no
            // active types the result is an empty list.
            return GarletorCache.ProductTypes.Where(C => C.IsActive).ToList().OrderBy(A => A.Name).ToList();
        }
    }
}
