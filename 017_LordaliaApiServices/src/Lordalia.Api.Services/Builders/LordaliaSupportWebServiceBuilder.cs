/*
 * Wraps remote support operations as thin async calls through an injected ICommunicationWrapper:
 * regenerating transactions, clearing history and data, invoicing history, and reversing closes.
 * Each method builds a relative endpoint path named after itself, puts its arguments in the query
 * string, and awaits WebApiCall with the expected result type. The result comes back to the caller
 * unchanged. The class keeps no per-call state, so every call shares the mapper and wrapper given
 * to the constructor. Exceptions from the wrapper reach the caller as thrown, because every catch
 * block here rethrows with a bare throw.
 */
using AutoMapper;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class LordaliaSupportWebServiceBuilder
    {
        private IMapper _mapper;

        /// <summary>
        /// Every method passes this a relative path such as "ClearStock", so any base address is
        /// handled by the wrapper itself.
        /// </summary>
        ICommunicationWrapper _restClient;

        /// <summary>
        /// Neither argument is checked for null here; a null restClient only shows up as a
        /// NullReferenceException on the first call.
        /// </summary>
        public LordaliaSupportWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            this._mapper = mapper;
            this._restClient = restClient;
        }

        /// <summary>
        /// Sent as a POST with a null payload, so the user id travels only in the query string: 42
        /// gives "GenerateTransForAllResers?pActiveUserID=42".
        /// </summary>
        public async Task<bool> GenerateTransForAllResers(int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"GenerateTransForAllResers?pActiveUserID={pActiveUserID}", null, Method.Post);
            }
            catch
            {
                // A bare throw rethrows the same exception object and keeps its original stack
                // trace.
                throw;
            }
        }

        /// <summary>
        /// Both dates are cut to yyyy-MM-dd, which drops any time of day. The bounds are sent as
        /// given, with no check that start comes before end.
        /// </summary>
        public async Task<bool> VerifyCommisions(DateTime pStartDate, DateTime pEndDate, int pActiveUser)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"VerifyCommisions?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pActiveUser={pActiveUser}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Booleans render through bool.ToString, so true and 7 give
        /// "BackupDatabase?pSendToLordalia=True&amp;pActiveVenueID=7".
        /// </summary>
        public async Task<bool> BackupDatabase(bool pSendToLordalia, int pActiveVenueID)
        {
            return await _restClient.WebApiCall<bool>($"BackupDatabase?pSendToLordalia={pSendToLordalia}&pActiveVenueID={pActiveVenueID}", Method.Get);
        }

        /// <summary>
        /// Only the date part of pHistoryDate reaches the service. The bool result is whatever the
        /// service returns.
        /// </summary>
        public async Task<bool> ClearHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"ClearHistory?pHistoryDate={pHistoryDate.ToString("yyyy-MM-dd")}&pActiveUserID={pActiveUserID}", Method.Get);
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Same query shape as ClearHistory, but sent to the ClearStockHistory endpoint.
        /// </summary>
        public async Task<bool> ClearStockHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"ClearStockHistory?pHistoryDate={pHistoryDate.ToString("yyyy-MM-dd")}&pActiveUserID={pActiveUserID}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike most calls here, the result type is ResponseStruct rather than bool or int.
        /// </summary>
        public async Task<ResponseStruct> ClearAccSystemMappings(int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>($"ClearAccSystemMappings?pActiveUserID={pActiveUserID}", Method.Get);
            }
            catch
            {
                throw;
            }

        }
        /// <summary>
        /// POST with a null payload. pInvDate travels in the query as yyyy-MM-dd.
        /// </summary>
        public async Task<ResponseStruct> InvoiceAllHistoryTransactions(DateTime pInvDate, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>($"InvoiceAllHistoryTransactions?pInvDate={pInvDate.ToString("yyyy-MM-dd")}&pActiveUserID={pActiveUserID}", null, Method.Post);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Formats the date the same way as InvoiceAllHistoryTransactions, but is sent as a GET and
        /// typed as bool.
        /// </summary>
        public async Task<bool> InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"InvoiceAllHistoryCancellationFees?pInvDate={pInvDate.ToString("yyyy-MM-dd")}&pActiveUserID={pActiveUserID}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The int result is passed back exactly as the service returns it.
        /// </summary>
        public async Task<int> ReverseLastDayEnd(int pFromSalesReconID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<int>($"ReverseLastDayEnd?pFromSalesReconID={pFromSalesReconID}&pActiveUserID={pActiveUserID}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Takes no arguments, so the path is the bare endpoint name with no query string. The
        /// other parameterless calls below follow the same pattern.
        /// </summary>
        public async Task<int> ReverseLastMonthEnd()
        {
            try
            {
                return await _restClient.WebApiCall<int>($"ReverseLastMonthEnd", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<int> ReverseLastStockClose()
        {
            try
            {
                return await _restClient.WebApiCall<int>($"ReverseLastStockClose", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The only reversal sent as a POST, with a null payload and the user id in the query.
        /// </summary>
        public async Task<int> ReverseLastAccountingClose(int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<int>($"ReverseLastAccountingClose?pActiveUserID={pActiveUserID}", null, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> LastCloseHasExportDate()
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"LastCloseHasExportDate", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<int> ReverseLastGLRecon()
        {
            try
            {
                return await _restClient.WebApiCall<int>($"ReverseLastGLRecon", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<int> CheckRates()
        {
            try
            {
                return await _restClient.WebApiCall<int>($"CheckRates", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<int> ClearProducts()
        {
            try
            {
                return await _restClient.WebApiCall<int>($"ClearProducts", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> ClearMBO()
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"ClearMBO", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> RecalcAccountingBalances()
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"RecalcAccountingBalances", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> ClearStock()
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"ClearStock", Method.Get);
            }
            catch
            {
                throw;
            }
        }
    }
}
