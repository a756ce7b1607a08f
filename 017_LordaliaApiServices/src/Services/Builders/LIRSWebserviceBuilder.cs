/*
 * Fetches an invoice pack for a given date string and confirms receipt with a verification code,
 * each through one call on the shared communication wrapper. Both string arguments are URL-escaped
 * and a null becomes an empty value, so spaces, colons or ampersands arrive as encoded characters
 * instead of splitting the query.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Lordalia.Api.Services.Communication;
using RestSharp;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
namespace Lordalia.Api.Services.Builders
{
    public class LIRSWebserviceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;
        public LIRSWebserviceBuilder(
            IMapper mapper,
            ICommunicationWrapper restClient
        )
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<LIRSInvoicePack> GetLIRSInvoices(string pDateTime)
        {
            return await _restClient.WebApiCall<LIRSInvoicePack>("GetLIRSInvoices" + "?pDateTime=" + Uri.EscapeDataString(pDateTime ?? string.Empty));
        }
        public async Task<bool> VerifyLIRSInvoicesReceived(string pVerificationCode)
        {
            return await _restClient.WebApiCall<bool>("VerifyLIRSInvoicesReceived" + "?pVerificationCode=" + Uri.EscapeDataString(pVerificationCode ?? string.Empty));
        }
    }
}
