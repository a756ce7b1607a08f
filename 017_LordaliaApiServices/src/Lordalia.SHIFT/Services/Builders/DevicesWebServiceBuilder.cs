/*
 * Wraps the device-management endpoints: listing devices, removing one by MAC address and app
 * type, and saving a device's details. Each call goes through the shared communication wrapper and
 * rethrows any failure unchanged.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;

namespace Lordalia.Api.Services.Builders
{
    public class DevicesWebServiceBuilder
    {
        private readonly IMapper _mapper;
        private readonly ICommunicationWrapper _restClient;

        public DevicesWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<List<DeviceInfo>> LoadAllDevices()
        {
            try
            {
                return await _restClient.WebApiCall<List<DeviceInfo>>("LoadAllDevices", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> RemoveDevice(string pMacAddr, int pAppType)
        {
            try
            {
                // The MAC address is URL-encoded so that reserved characters such as '&' or spaces
                // cannot split the query string. The app type is sent as its integer value.
                return await _restClient.WebApiCall<bool>("RemoveDevice?pMacAddr=" + HttpUtility.UrlEncode(pMacAddr) + "&pAppType=" + pAppType.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<DeviceExecuteInfo> SaveDeviceInfo(DeviceInfo pDeviceInfo)
        {
            try
            {
                // The whole DeviceInfo is posted as the body, and the reply is read as a
                // DeviceExecuteInfo instead of the saved device.
                return await _restClient.WebApiCall<DeviceExecuteInfo>("SaveDeviceInfo", pDeviceInfo, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
