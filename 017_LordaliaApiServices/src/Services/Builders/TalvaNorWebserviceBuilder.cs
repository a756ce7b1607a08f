/*
 * Provides read-only calls for in-house reservations, one reservation's bill, rooms changed since
 * a date, and reservations checked out since a date, grouped into regions by area. Each method
 * builds an endpoint name with an optional query string and awaits the shared communication
 * wrapper's typed call. No state is kept between calls, so the methods can be used in any order.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Lordalia.Api.Services.Communication;
using RestSharp;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
namespace Lordalia.Api.Services.Builders
{
    public class TalvaNorWebserviceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;
        public TalvaNorWebserviceBuilder(
            IMapper mapper,
            ICommunicationWrapper restClient
        )
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        #region Reservations
        public async Task<List<TalvaNorReservationModel>> GetInHouseReservations()
        {
            return await _restClient.WebApiCall<List<TalvaNorReservationModel>>("GetInHouseReservations");
        }
        public async Task<TalvaNorBillModel> GetReservationBill(int pReservationID, int pContactID)
        {
            // Both IDs go into the query; for example, reservation 40 and contact 7 give
            // GetReservationBill?pReservationID=40&pContactID=7.
            return await _restClient.WebApiCall<TalvaNorBillModel>("GetReservationBill" + "?pReservationID=" + pReservationID + "&pContactID=" + pContactID);
        }
        #endregion
        #region RoomDiary
        public async Task<List<TalvaNorReservationModel>> GetChangedRooms(string pFromDate)
        {
            // pFromDate is appended exactly as the caller formats it, so it must already match
            // what the endpoint accepts; GetCheckedOutReservations below treats its argument the
            // same way.
            return await _restClient.WebApiCall<List<TalvaNorReservationModel>>("GetChangedRooms" + "?pFromDate=" + pFromDate);
        }
        #endregion
        #region Housekeeping
        public async Task<List<TalvaNorReservationModel>> GetCheckedOutReservations(string pFromDate)
        {
            return await _restClient.WebApiCall<List<TalvaNorReservationModel>>("GetCheckedOutReservations" + "?pFromDate=" + pFromDate);
        }
        #endregion
    }
}
