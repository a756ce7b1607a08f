/*
 * Serves the active point-of-sale payment types from GarletorCache. GetPOSPaymentTypes keeps the
 * cached types whose IsActive is true and returns them in cache order as a new list. GetDataAsync
 * runs it on the thread pool, logs any failure against the active venue and rethrows it wrapped
 * with a message.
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
    public class PaymentTypesController
    {
        /// <summary>
        /// Payment types data
        /// </summary>
        /// <returns>List of PaymentTypes</returns>
        public async Task<List<SdlPaymentTypeModel>> GetDataAsync()
        {
            var retVal = new List<SdlPaymentTypeModel>();
            try
            {
                retVal = await Task.Run(() => GetPOSPaymentTypes().ToList());
                return retVal;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get payment types data async: ", ex);
                throw new Exception("Could not get payment types data async", ex);
            }
        }

        /// <summary>
        /// Get all the active POS Payment Types
        /// </summary>
        /// <returns>List of GarletorPaymentTypeModel</returns>
        public static List<SdlPaymentTypeModel> GetPOSPaymentTypes()
        {
         
            // Because of this filter, GetDataAsync and this method return the same set, and
            // neither method in this class returns inactive payment types.
            return (from PT in GarletorCache.PaymentTypes where PT.IsActive select PT).ToList();
        }
    }
}
