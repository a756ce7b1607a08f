/*
 * Gives callers typed, asynchronous access to a remote web API's operations for point-of-sale
 * tabs, deliveries, interface postings and telephone setup. Each method builds a relative endpoint
 * name with its query string and passes it to the injected ICommunicationWrapper, along with an
 * HTTP method and, for most posts, a request body. It then returns whatever WebApiCall
 * deserializes into the requested type. Scalar arguments travel in the query string, while models
 * and ID lists go as POST bodies. The class keeps no state beyond its two constructor
 * dependencies, so its methods need no call order.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using RestSharp;
using AutoMapper;
// using Lordalia.Domain.Models;
using System.Collections.Generic;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Each public method maps one-to-one onto a server endpoint and does no local validation or
    /// transformation of the data it sends or receives.
    /// </summary>
    public class PosTabWebserviceBuilder
    {
        IMapper _mapper;
        /// <summary>
        /// Every request in the class goes through this wrapper, so base address, authentication
        /// and deserialization are whatever WebApiCall does with the relative endpoint names built
        /// below.
        /// </summary>
        ICommunicationWrapper _restClient;

        /// <summary>
        /// Both dependencies are stored as given; there is no null check, so a null rest client
        /// only fails when the first method runs.
        /// </summary>
        public PosTabWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<List<SdhPosTabModel>> GetPosTablesWeb(bool pShowClosedTables) {
            try {
                // Interpolating a bool writes "True" or "False", so the query reads for example
                // GetPosTablesWeb?pShowClosedTables=False.
                var tables = await _restClient.WebApiCall<List<SdhPosTabModel>>($"GetPosTablesWeb?pShowClosedTables={pShowClosedTables}", Method.Get);
                return tables;
            }
            catch (Exception) {
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the wrapper's failure exactly as if there were no try/catch; the
                // same holds for every method below.
                throw;
            }
        }

        public async Task<PosDeliveryModel> LoadPosDelivery(int pPosTabID) {
            try {
                var delivery = await _restClient.WebApiCall<PosDeliveryModel>($"LoadPosDelivery?pPosTabID={pPosTabID}", Method.Get);
                return delivery;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<List<DeliveryContact>> PosDeliveryPersonSearch(ContactSearchCriteria pCriteria) {
            try {
                // The search criteria object is sent whole as the POST body rather than flattened
                // into query values.
                var deliveries = await _restClient.WebApiCall<List<DeliveryContact>>($"PosDeliveryPersonSearch", pCriteria, Method.Post);
                return deliveries;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<List<PosDeliveryModel>> LoadPosDeliveries(int pContactID, int pCount) {
            try {
                // The contact ID and row count are sent as GET query values; the result is
                // deserialized as a list of delivery models.
                var deliveries = await _restClient.WebApiCall<List<PosDeliveryModel>>($"PosDeliveryPersonSearch?pContactID={pContactID}&pCount={pCount}", Method.Get);
                return deliveries;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<SdhPosTabModel> LoadPosTab(int pPosTabID) {
            try {
                var pos = await _restClient.WebApiCall<SdhPosTabModel>($"LoadPosTab?pPosTabID={pPosTabID}", Method.Get);
                return pos;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> OpenTableNameExists(int pActiveUserID, string pName, bool pPermitDuplicates) {
            try {
                // A null name becomes an empty string before escaping, and EscapeDataString
                // percent-encodes characters that would otherwise break the query. For example,
                // "Bar & Grill" becomes Bar%20%26%20Grill, so the ampersand is not read as the
                // start of a new parameter.
                var result = await _restClient.WebApiCall<bool>($"OpenTableNameExists?pActiveUserID={pActiveUserID}&pName={Uri.EscapeDataString(pName ?? string.Empty)}&pPermitDuplicates={pPermitDuplicates}", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<SdhPosTabModel> SavePosTab(SdhPosTabModel pPosTab) {
            try {
                // The whole tab model is posted, and the server's returned model is handed back,
                // so callers should use the returned instance to see any values the server set.
                var pos = await _restClient.WebApiCall<SdhPosTabModel>(
                    $"SavePosTab",
                    pPosTab,
                    Method.Post);

                return pos;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> ApplyPosStaffAmountToTable(SdhPosTabModel pPosTab, int pActiveUserID) {
            try {
                // The user ID goes in the query string while the tab model travels as the body, so
                // the endpoint receives both in one POST.
                var result = await _restClient.WebApiCall<bool>($"ApplyPosStaffAmountToTable?pActiveUserID={pActiveUserID}", pPosTab, Method.Post);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> UpdatePOSTransLPOTax(int pPosTabID, int pActiveUserID) {
            try {
                var result = await _restClient.WebApiCall<bool>($"UpdatePOSTransLPOTax?pPosTabID={pPosTabID}&pActiveUserID={pActiveUserID}", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> UserHasOpenTables(int pUserID) {
            try {
                var result = await _restClient.WebApiCall<bool>($"UserHasOpenTables?pUserID={pUserID}", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> SyncTabletPOS(int pVenueID) {
            try {
                // The single venue ID is wrapped in a one-element list because this endpoint takes
                // a list body; SyncLightSpeedTabletPOS below accepts the caller's list directly
                // instead.
                var result = await _restClient.WebApiCall<bool>($"SyncTabletPOS", new List<int>() { pVenueID }, Method.Post);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> PostInterfaceReservation(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID) {
            try {
                // Every argument, including the telephone flag, goes in the query string, and the
                // server's success flag comes back as a bool.
                var result = await _restClient.WebApiCall<bool>($"PostInterfaceReservation?pIsTelephone={pIsTelephone}&pTag={pTag}&pPosTelID={pPosTelID}&pActiveUserID={pActiveUserID}", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> PostInterfaceAccount(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID) {
            try {
                var result = await _restClient.WebApiCall<bool>($"PostInterfaceAccount?pIsTelephone={pIsTelephone}&pTag={pTag}&pPosTelID={pPosTelID}&pActiveUserID={pActiveUserID}", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<List<InterfaceResersPostStruct>> GetInterfacePostResersList(bool pIsTelephone, int pPosTelID) {
            try {
                // The same telephone flag and ID pair as the posting calls above selects which
                // reservation postings are listed.
                var result = await _restClient.WebApiCall<List<InterfaceResersPostStruct>>($"GetInterfacePostResersList?pIsTelephone={pIsTelephone}&pPosTelID={pPosTelID}", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<List<InterfaceAccountsPostStruct>> GetInterfacePostAccountList(bool pIsTelephone, int pPosTelID) {
            try {
                var result = await _restClient.WebApiCall<List<InterfaceAccountsPostStruct>>($"GetInterfacePostAccountList?pIsTelephone={pIsTelephone}&pPosTelID={pPosTelID}", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<List<TELInterfaceStruct>> GetTELInterfaceList(DateTime pFilterDate, bool pUnpostedChecked) {
            try {
                // The custom format keeps only the date, hours and minutes. A filter time of
                // 14:07:59 is sent as 14:07, so seconds and fractions never reach the server.
                var result = await _restClient.WebApiCall<List<TELInterfaceStruct>>($"GetTELInterfaceList?pFilterDate={pFilterDate.ToString("yyyy-MM-dd HH:mm")}&pUnpostedChecked={pUnpostedChecked}", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<POSInterfaceStructWrapper> GetPOSInterfaceList(DateTime pFilterDate, bool pPOSSocketInterface, bool pUnpostedChecked) {
            try {
                // Uses the same minute-precision date format as GetTELInterfaceList, plus the
                // socket-interface flag; the reply is a single wrapper object rather than a list.
                var result = await _restClient.WebApiCall<POSInterfaceStructWrapper>($"GetPOSInterfaceList?pFilterDate={pFilterDate.ToString("yyyy-MM-dd HH:mm")}&pPOSSocketInterface={pPOSSocketInterface}&pUnpostedChecked={pUnpostedChecked}", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> ClearPOSInterfaceFiles() {
            try {
                // This is a GET with no parameters that returns the server's bool result for the
                // clear operation.
                var result = await _restClient.WebApiCall<bool>($"ClearPOSInterfaceFiles", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> GetIsPosSocket() {
            try {
                var result = await _restClient.WebApiCall<bool>($"GetIsPosSocket", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<POSInteraceInfoModel> LoadPOSInterfaceInfo() {
            try {
                var result = await _restClient.WebApiCall<POSInteraceInfoModel>($"LoadPOSInterfaceInfo", Method.Get);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> TransferTransactionToPOS(List<int> pTransactionIDs, int pPosTabID, int pActiveUserID) {
            try {
                // The transaction IDs travel as the POST body, while the target tab and user go in
                // the query string.
                var result = await _restClient.WebApiCall<bool>($"TransferTransactionToPOS?pPosTabID={pPosTabID}&pActiveUserID={pActiveUserID}", pTransactionIDs, Method.Post);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<int> SavePosDelivery(PosDeliveryModel pDelivery, int pActiveUserID) {
            try {
                // The server's reply is deserialized as an int and returned as the delivery ID.
                var deliveryID = await _restClient.WebApiCall<int>($"SavePosDelivery?pActiveUserID={pActiveUserID}", pDelivery, Method.Post);
                return deliveryID;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task UpdateGoodsOnHandForPosOrders(List<int> pVenueIDs) {
            try {
                // Uses the non-generic WebApiCall overload, so no response body is read; the task
                // completes when the call finishes or faults.
                await _restClient.WebApiCall($"UpdateGoodsOnHandForPosOrders", pVenueIDs, Method.Post);
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<POSInteraceInfoModel> SavePOSInterfaceInfo(POSInteraceInfoModel pModel) {
            try {
                // The posted settings model is replaced by the one the server returns, which
                // callers should use from then on.
                var posinfo = await _restClient.WebApiCall<POSInteraceInfoModel>($"SavePOSInterfaceInfo", pModel, Method.Post);
                return posinfo;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<TelSetupFormInfo> SaveTelSetup(TelSetupFormInfo pModel, int pActiveVenueID) {
            try {
                // The venue ID goes in the query string beside the posted setup model, and the
                // server's version of the model is returned.
                var telForm = await _restClient.WebApiCall<TelSetupFormInfo>($"SaveTelSetup?pActiveVenueID={pActiveVenueID}", pModel, Method.Post);
                return telForm;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<string> GetPOSDirectory() {
            try {
                // Returns the server's string reply unchanged, with no check on whether it names a
                // usable path.
                var posDirectory = await _restClient.WebApiCall<string>($"GetPOSDirectory", Method.Get);
                return posDirectory;
            }
            catch (Exception) {
                throw;
            }
        }

        public async Task<bool> SyncLightSpeedTabletPOS(List<int> pActiveVenueID) {
            try {
                // The caller's venue list is posted as given; an empty list is still sent.
                var result = await _restClient.WebApiCall<bool>($"SyncLightSpeedTabletPOS", pActiveVenueID, Method.Post);
                return result;
            }
            catch (Exception) {
                throw;
            }
        }
    }
}
