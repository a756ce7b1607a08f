/*
 * Fetches room and product selections, room statuses and accommodation product lists through the
 * injected ICommunicationWrapper. Most methods only build a GET path with a query string and
 * return the typed result. LoadRoomStatuses also rewrites each status's comma-separated colour
 * values into HTML colour strings via getHtmlColor. GetRoomStatus answers non-positive product ids
 * locally with fixed colours instead of calling the service.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class RoomsWebserviceBuilder
    {
        private IMapper _mapper;

        ICommunicationWrapper _restClient;

        public RoomsWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            this._mapper = mapper;
            this._restClient = restClient;
        }

        /// <summary>
        /// Turns a comma-separated colour list into an HTML colour. Four or more parts are read as
        /// alpha, red, green, blue, and the alpha is dropped; otherwise the first three parts are
        /// red, green, blue. For example, "255,0,128,255" gives FromArgb(0,128,255), which becomes
        /// "#0080FF". Several inputs throw: a null string, a non-numeric part (int.Parse), fewer
        /// than three parts (IndexOutOfRangeException), and a component outside 0–255 (FromArgb).
        /// </summary>
        private static string getHtmlColor(string pARGB)
        {
            int[] c = pARGB.Split(',').Select(int.Parse).ToArray();
            if (c.Length > 3)
            {
                return ColorTranslator.ToHtml(Color.FromArgb(c[1], c[2], c[3]));
            }
            return ColorTranslator.ToHtml(Color.FromArgb(c[0], c[1], c[2]));
        }

        /// <summary>
        /// Calls the GetAccommodationProductsSelection endpoint, not one named after this method.
        /// </summary>
        public async Task<List<ProductInfo>> GetRoomsSelection()
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductInfo>>($"GetAccommodationProductsSelection", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<List<ProductInfo>> GetProductsSelection(int pProductTypeID, bool pOnlyActive, bool pIsConf)
        {
            try
            {
                // Both flags are sent as True or False in the query.
                return await _restClient.WebApiCall<List<ProductInfo>>($"GetProductsSelection?pProductTypeID={pProductTypeID}&pOnlyActive={pOnlyActive}&pIsConf={pIsConf}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// For a product id of zero or less, no call is made. A fresh model is returned with a
        /// black back colour and white fore colour in rgb(...) form. For real ids, the service
        /// result comes back without the getHtmlColor conversion that LoadRoomStatuses applies.
        /// </summary>
        public async Task<RoomStatusModel> GetRoomStatus(int pProductID)
        {
            try
            {
                RoomStatusModel lRetVal = new RoomStatusModel();
                if (pProductID <= 0)
                {
                    lRetVal.ProductStatusBackColor = "rgb(0, 0, 0)";
                    lRetVal.ProductStatusForeColor = "rgb(255, 255, 255)";
                    return lRetVal;
                }
                return await _restClient.WebApiCall<RoomStatusModel>($"GetRoomStatus?pProductID={pProductID}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<List<RoomStatusModel>> LoadRoomStatuses()
        {
            try
            {
                // Each status is changed in place and the same list is returned. A null list from
                // the wrapper would make the foreach throw.
                List<RoomStatusModel> lRetVal = await _restClient.WebApiCall<List<RoomStatusModel>>($"LoadRoomStatuses", Method.Get);
                foreach (var status in lRetVal)
                {
                    status.ProductStatusBackColor = getHtmlColor(status.ProductStatusBackColor);
                    status.ProductStatusForeColor = getHtmlColor(status.ProductStatusForeColor);
                }
                return lRetVal;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Calls the GetAccommodationProducts endpoint; both dates are trimmed to yyyy-MM-dd.
        /// </summary>
        public async Task<List<int>> GetAccommodationProductIDs(int pRateNameID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<int>>($"GetAccommodationProducts?pRateNameID={pRateNameID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> HasVisibleNon24HourRooms()
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"HasVisibleNon24HourRooms", Method.Get);
            }
            catch
            {
                throw;
            }
        }
        public async Task<List<WizardRoomTypeSelect>> GetWizardAccommodationProducts(bool p24HourRooms, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // p24HourRooms renders as True or False, and the time of day on both dates is
                // dropped.
                return await _restClient.WebApiCall<List<WizardRoomTypeSelect>>($"GetWizardAccommodationProducts?p24HourRooms={p24HourRooms}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch
            {
                throw;
            }
        }
    }
}
