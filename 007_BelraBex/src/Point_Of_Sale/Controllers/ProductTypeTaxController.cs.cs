/*
 * Fetches the product type tax list through SdhTaxes behind an instance method that callers can
 * await. Any failure is logged against the active venue as a POS entry and rethrown wrapped in a
 * new exception, with the original exception kept as its inner exception.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Logging;
using System.Collections.Generic;
using System.Data.Common;
using System;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class ProductTypeTaxController
    {
        public async Task<List<ProductTypeTaxInfo>> GetDataAsync()
        {
            try
            {
                return await getProductTypeTaxes();
            }
            catch (Exception ex)
            {
                // Logging needs GarletorCache.ActiveVenue to be set; the rethrow keeps the
                // original error as the inner exception.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not get product type tax data async: ", ex);
                throw new Exception("Could not get product type tax data async", ex);
            }
        }

        private async Task<List<ProductTypeTaxInfo>> getProductTypeTaxes()
        {
            return await SdhTaxes.GetProductTypeTaxes();
        }
    }
}
