/*
 * Fetches the communication records for one sent day and one category with a GET through
 * ICommunicationWrapper, and returns the list the call yields as is.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace Lordalia.Api.Services.Builders
{
    public class CommunicationWebServiceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;

        public CommunicationWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<List<CommunicationModel>> LoadCommunicationData(DateTime pSentDate, int pCategoryID)
        {
            try
            {
                // Only the date part of pSentDate goes into the query, as year-month-day, so any
                // time of day is dropped; exceptions from the call are rethrown unchanged.
                return await _restClient.WebApiCall<List<CommunicationModel>>($"LoadCommunicationData?pSentDate={pSentDate.ToString("yyyy-MM-dd")}&pCategoryID={pCategoryID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
