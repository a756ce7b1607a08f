/*
 * Serves the cached payment devices to the point-of-sale layer. GetDataAsync runs
 * GetAllPaymentDevices on the thread pool and logs and rethrows any failure wrapped with a
 * message. GetActivePaymentDevices is a separate static entry point that keeps only devices whose
 * IsActive is true. Each call builds a new list from GarletorCache.PaymentDevices, so adding to or
 * removing from the returned list does not change the cache's collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class PaymentDevicesController
    {
        public async Task<List<SdlPaymentDevicesModel>> GetDataAsync()
        {

            var retVal = new List<SdlPaymentDevicesModel>();
            try
            {
                retVal = await Task.Run(() => GetAllPaymentDevices().ToList());
                return retVal;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get payment devices data async: ", ex);
                throw new Exception("Could not get payment devices data async", ex);
            }
        }

        /// <summary>
        /// Gets all the payment devices methods
        /// </summary>
        /// <returns>List of GarletorPaymentDevicesModel</returns>
        public static List<SdlPaymentDevicesModel> GetAllPaymentDevices()
        {
            return GarletorCache.PaymentDevices.ToList();
        }

        /// <summary>
        /// Gets only the Active payment devices methods
        /// </summary>
        /// <returns>List of GarletorPaymentDevicesModel</returns>
        public static List<SdlPaymentDevicesModel> GetActivePaymentDevices()  
        {
            // Unlike GetAllPaymentDevices, this leaves inactive devices out. The remaining devices
            // keep their order from the cache.
            return (from P in GarletorCache.PaymentDevices where P.IsActive select P).ToList();
        }
    }
}
