using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
//using Interfaces;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class DeliveryController
    {
        /// <summary>
        /// Deliveries: returns all deliveries
        /// </summary>
        /// <returns>The list of deliveries</returns>
        public async Task<List<PosDeliveryModel>> GetDataAsync()
        {
            try
            {
                return await GetDeliveriesForContact(-1, 0);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get deliveries data async: ", ex);
                throw new Exception("Could not get deliveries data async", ex);
            }
        }

        /// <summary>
        /// Gets the delivery contact from the given contact id
        /// </summary>
        /// <param name="pContactID">The contact id</param>
        /// <returns>A DeliveryContact object</returns>
        public static async Task<DeliveryContact> GetDeliveryContact(int pContactID)
        {
            return await PosDelivery.GetDeliveryContact(pContactID);
        }

        /// <summary>
        /// Gets the list of PosDelivery Models for the contact selected
        /// </summary>
        /// <param name="pContactID">The contact id</param>
        /// <param name="pCount">The limit amount</param>
        /// <returns>List of PosDelivery models</returns>
        public static async Task<List<PosDeliveryModel>> GetDeliveriesForContact(int pContactID, int pCount)
        {
            return await PosDelivery.LoadContactDeliveries(pContactID, pCount); 
        }

        /// <summary>
        /// Gets the previous delivery texts by the delivery ID passed
        /// </summary>
        /// <param name="pDeliveryID">The Delivery ID</param>
        /// <returns>List of strings of the previous delivery texts</returns>
        public static async Task<List<string>> GetPreviousDeliveryTexts(int pDeliveryID)
        {
            return await PosDelivery.GetPreviousPOSDeliveryTexts(pDeliveryID);
        }


        /// <summary>
        /// Gets a list of DeliveryContact objects from the contact selection search options that
        /// have been supplied
        /// </summary>
        /// <param name="pCriteria">ContactSearchCriteria object of filters</param>
        /// <returns>List of DeliveryContact objects</returns>
        public static async Task<List<DeliveryContact>> DeliveryPersonSearch(Infrastructure.Common.Structs.ContactSearchCriteria pCriteria)
        {
            return await PosDelivery.PosDeliverySearchContact(pCriteria); 
        }

        /// <summary>
        /// Save the delivery 
        /// </summary>
        /// <param name="pPosDelivery">The posdelivery model</param>
        /// <param name="pActiveUserID">The id of the active user</param>
        /// <returns>The delivery id or -1</returns>
        public static async Task<int> SaveDelivery(PosDeliveryModel pPosDelivery, int pActiveUserID)
        {
            try
            {
                return await PosDelivery.Save2(pPosDelivery, pActiveUserID);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not save pos delivery: ", ex);
                throw new Exception("Could not save pos delivery", ex);
            }
        }

        /// <summary>
        /// Gets the PosDelivery by the POSTabID
        /// </summary>
        /// <param name="pPosTabID"> POS tab ID</param>
        /// <returns></returns>
        public static async Task<PosDeliveryModel> GetDelivery(int pPosTabID)
        {
            return await PosDelivery.LoadByPosTabID(pPosTabID);
        }
    }
}
