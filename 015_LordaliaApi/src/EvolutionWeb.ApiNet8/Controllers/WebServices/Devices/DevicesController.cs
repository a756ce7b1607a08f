/*
 * Serves device listing, removal and saving under the "devices" route by passing each request to a
 * DevicesWebServiceBuilder created for the session's venue. getWebService reads the venue's API
 * path from the database configuration, builds a communication client with the injected factory,
 * and pairs that client with the mapper. Each action then awaits one builder method and returns
 * its result. A new builder and client are made for every request.
 */
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Middleware;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;

namespace Lordalia.Api.Controllers.WebServices.Devices
{
    [ApiController]
    [Route("devices")]
    public class DevicesController : _BaseController
    {
        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public DevicesController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Uses only the first configured URL entry for the session venue, so that lookup must
        /// return at least one entry.
        /// </summary>
        private DevicesWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            DatabaseConfigManager apiUrls = databaseConfigManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, apiUrls.ApiPath, Session.SessionLordaliaVenueID);
            return new DevicesWebServiceBuilder(_mapper, restClient);
        }

        [Route("LoadAllDevices")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DeviceInfo>> LoadAllDevices()
        {
            List<DeviceInfo> pDevices = await getWebService().LoadAllDevices();
            return pDevices;
        }

        /// <summary>
        /// Both pMacAddr and pAppType come from the query string, and the bool the builder returns
        /// is passed back unchanged.
        /// </summary>
        [Route("RemoveDevice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> RemoveDevice(string pMacAddr, int pAppType)
        {
            bool pSuccess = await getWebService().RemoveDevice(pMacAddr, pAppType);
            return pSuccess;
        }

        /// <summary>
        /// DeviceInfo is read from the JSON body. The route is written in lower camel case, but
        /// ASP.NET Core route matching ignores case by default.
        /// </summary>
        [Route("saveDeviceInfo")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<DeviceExecuteInfo> SaveDeviceInfo(DeviceInfo pDeviceInfo)
        {
            DeviceExecuteInfo pResult = await getWebService().SaveDeviceInfo(pDeviceInfo);
            return pResult;
        }
    }
}
