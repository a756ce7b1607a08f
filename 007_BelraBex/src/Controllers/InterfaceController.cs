/*
 * Exposes interface settings held in GarletorCache to the point-of-sale layer. GetDataAsync runs
 * GetInterfaceInfo on the thread pool and returns the cached SdlInterfacesModel.
 * GetPOSRemoteResSetup reads the active venue's POSRemoteRes, and IsESDConnected forwards to
 * InspurESDInterface. Failures in the first two are logged against the active venue and rethrown,
 * wrapped with a message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;


namespace BelraBex.Point_Of_Sale.Controllers
{
    public class InterfaceController
    {
        /// <summary>
        /// Interface Deetails
        /// </summary>
        /// <returns>GarletorInterfaces</returns>
        public async Task<SdlInterfacesModel> GetDataAsync()
        {
            // On success this placeholder is replaced by the awaited result. It is never returned
            // on failure, because the catch block rethrows.
            var retVal = new SdlInterfacesModel();
            try
            {
                retVal = await Task.Run(() => GetInterfaceInfo());
                return retVal;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get interfaces data async: ", ex);
                throw new Exception("Could not get interfaces data async", ex);
            }
        }

        /// <summary>
        /// Gets the interface info from the cache
        /// </summary>
        /// <returns>GarletorInterfacesModel</returns>
        public static SdlInterfacesModel GetInterfaceInfo()
        {
            try
            {
                var retVal = GarletorCache.Interfaces;
                return retVal;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not map interface details: ", ex);
                throw new Exception("Could not map interface details", ex);
            }
        }

        /// <summary>
        /// Reads the setup straight from the active venue with no try/catch, so any exception from
        /// the cache reaches the caller unwrapped and unlogged.
        /// </summary>
        public static POSRemoteRes GetPOSRemoteResSetup()
        {
            var retVal = GarletorCache.ActiveVenue.POSRemoteRes;
            return retVal;
        }

        public static bool IsESDConnected()
        {
            return InspurESDInterface.IsESDConnected();
        }
    }
}
