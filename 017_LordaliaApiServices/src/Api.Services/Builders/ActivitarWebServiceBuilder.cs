/*
 * Sends Activitar booking saves and transaction unlinks to a remote web API through the injected
 * communication wrapper, building each endpoint's query string from integer arguments. Each method
 * awaits one wrapper call and returns its typed result.
 */
using Infrastructure.Common.Models;
using System;
using AutoMapper;
using Lordalia.Api.Services.Communication;
using System.Threading.Tasks;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    public class ActivitarWebServiceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;


        #region Constructor

        public ActivitarWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Saves the Activitar booking information to the activitar table
        /// </summary>
        /// <param name="pData">The Activitar booking info</param>
        /// <param name="pActiveUserID">The User ID that is saving</param>
        /// <returns>The updated booking info after saving</returns>
        public async Task<ActivitarBookingInfoModel> SaveBookedActivity(ActivitarBookingInfoModel pData, int pActiveUserID)
        {
            try
            {
                // The booking model goes as the POST body and the user ID goes in the query, e.g.
                // user 7 gives "SaveActivitarBookedActivity?pActiveUserID=7".
                return await _restClient.WebApiCall<ActivitarBookingInfoModel>("SaveActivitarBookedActivity?pActiveUserID=" + pActiveUserID.ToString(), pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Both IDs travel in a GET query, e.g. transaction 12 and user 7 give
        /// "UnlinkActivitarTransaction?pTransactionID=12&amp;pActiveUserID=7".
        /// </summary>
        public async Task<bool> UnlinkTransaction(int pTransactionID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UnlinkActivitarTransaction?pTransactionID=" + pTransactionID.ToString() + "&pActiveUserID=" + pActiveUserID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                // A bare rethrow passes the wrapper's exception on with its stack trace intact.
                throw;
            }
        }


        #endregion
    }
}
