/*
 * Resolves POS rate names and per-unit prices. GetDataAsync wraps LoadAll with logging. LoadAll
 * intersects the cached rate names with the IDs that SdhRateName reports for standard POS rates,
 * and falls back to the venue's default rate name. GetPerUnitPrice looks up a dated product price
 * that a non-negative repeat price can override.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class RatesController
    {
        public async Task<List<SdhRateNameModel>> GetDataAsync()
        {
            try
            {
                return (await LoadAll());
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not get app rate data async: ", ex);
                throw new Exception("Could not get app rate data async", ex);
            }
        }

        public static async Task<List<SdhRateNameModel>> LoadAll()
        {
            var rateNames = new List<SdhRateNameModel>();
            // If the rate name cache is empty, an empty list is returned and the ID lookup is
            // skipped.
            if (GarletorCache.RateNames.Count > 0)
            {
                List<int> productRates = await SdhRateName.GetRateNameIDs(-1, -1, RateConsts.Standard, false, false, ShAppTypes.POS, true);
                if (productRates != null)
                {
                    // Rate name ID 1 is always left out, even when it appears among the returned
                    // IDs.
                    rateNames = GarletorCache.RateNames.Where(R => productRates.Contains(R.RateNameID) && R.RateNameID != 1).ToList();
                }
                if (rateNames.Count <= 0)
                {
                    // When nothing matches, or the ID lookup returned null, the result is a single
                    // entry: the venue's DefaultRateNameID as found in the cache.
                    SdhRateNameModel rate = GarletorCache.RateNames.Find(R => GarletorCache.ActiveVenue.DefaultRateNameID == R.RateNameID);
                    rateNames.Add(rate);
                }
            }
            return rateNames;
        }

        public static async Task<decimal> GetPerUnitPrice(int pRateNameID, int pProductID, DateTime pEffectiveDate, decimal pRepeatPrice)
        {
            decimal productPrice = 0;
            try
            {
                productPrice = await SdhMonthRates.GetProductPriceForDate(pRateNameID, pProductID, pEffectiveDate);
                // Any repeat price of zero or more replaces the looked-up price. For example,
                // 12.50 returns 12.50, while -1 returns the dated rate price. The lookup still
                // runs first, so its failures surface even when an override is given.
                if (pRepeatPrice >= 0)
                {
                    productPrice = pRepeatPrice;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not Get App Per Unit Price: ", ex);
                // A bare throw keeps the original exception and stack trace instead of wrapping
                // them.
                throw;
            }
            return productPrice;
        }

        public static string GetPOSRateName(int pRateNameID)
        {
            return SdhRateName.GetRateName(pRateNameID);
        }
    }
}
