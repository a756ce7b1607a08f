/*
 * Calls two experience-related web API endpoints through the shared communication wrapper and
 * returns each deserialized result; only injected dependencies are kept between calls.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class ExperienceWebserviceBuilder
    {
        private readonly IMapper _mapper;
        private readonly ICommunicationWrapper _restClient;

        public ExperienceWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<List<ExperienceBookingModel>> ListReservationsModify(string pStartDate, string pEndDate)
        {
            // Both dates go into the query string exactly as given, so the caller must pass them
            // already in the format the endpoint expects.
            return await _restClient.WebApiCall<List<ExperienceBookingModel>>("ListReservationsModify?pStartDate=" + pStartDate + "&pEndDate=" + pEndDate, Method.Get);
        }

        public async Task<List<RoomType>> GetRoomTypes()
        {
            return await _restClient.WebApiCall<List<RoomType>>("GetRoomTypes", Method.Get);
        }
    }
}
