/*
 * Exposes point-of-sale tab, delivery, telephone and POS interface operations under the PosTab
 * route, each a thin relay to PosTabWebserviceBuilder. Unlike the OpenAPI controllers, the target
 * venue is not taken from the request. Instead, getWebService reads the venue ID from the current
 * Session, looks up that venue's configuration and builds a communication wrapper from the first
 * entry's ApiPath. Every action calls getWebService afresh, awaits one builder method and returns
 * its result, if any, unchanged. The controller keeps no state between requests beyond its
 * injected dependencies. Actions carry LordaliaAuthorize rather than the ServiceKeyAuthorize used
 * by the OpenAPI controllers.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
// using Lordalia.Api.CacheLayer;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.PosTab
{
    /// <summary>
    /// Routes combine the PosTab prefix with each action route, for example PosTab/GetPosTablesWeb.
    /// GET actions read simple arguments such as pShowClosedTables from the query string.
    /// </summary>
    [ApiController]
    [Route("PosTab")]
    public class PosTabController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Factory that builds the per-venue communication wrapper from the HTTP client factory, an
        /// API base path and a venue ID; getWebService calls it once for each action call.
        /// </summary>
        private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Data access passed to DatabaseConfigManagerBuilder so that the venue's configuration
        /// rows can be read on each request.
        /// </summary>
        private IDataFactory _context;

        public PosTabController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Builds the builder for the session's venue. GetUrls returns the venue's configuration
        /// rows, the first row supplies ApiPath, and the session venue ID is also passed to the
        /// wrapper. The method returns a builder whenever it returns normally, so actions use the
        /// result directly without a null test.
        /// </summary>
        private PosTabWebserviceBuilder getWebService()
        {
            Lordalia.Api.Services.Interfaces.IDatabaseConfigManagerBuilder configBuilder = new DatabaseConfigManagerBuilder(_context);
            DatabaseConfigManager configManager = configBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, configManager.ApiPath, Session.SessionLordaliaVenueID);
            return new PosTabWebserviceBuilder(_mapper, restClient);
        }



        /// <summary>
        /// Get Pos Tables
        /// </summary>
        /// <param name="pShowClosedTables"></param>
        /// <returns></returns>
        [Route("GetPosTablesWeb")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<List<SdhPosTabModel>> GetPosTablesWeb(bool pShowClosedTables)
        {
            // The flag is forwarded unchanged, and this controller applies no filtering of its
            // own.
            var result = await getWebService().GetPosTablesWeb(pShowClosedTables);
            return result;
        }


        /// <summary>
        /// Load Pos Delivery
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        [Route("LoadPosDelivery")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<PosDeliveryModel> LoadPosDelivery(int pPosTabID)
        {
            // LoadPosDelivery and LoadPosTab below both look up a single record by pPosTabID;
            // whatever the builder returns is passed back as the response.
            var result = await getWebService().LoadPosDelivery(pPosTabID);
            return result;
        }


        /// <summary>
        /// Pos Delivery Person Search
        /// </summary>
        /// <param name="pCriteria"></param>
        /// <returns></returns>
        [Route("PosDeliveryPersonSearch")]
        [HttpPost]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<List<DeliveryContact>> PosDeliveryPersonSearch(ContactSearchCriteria pCriteria)
        {
            // In an ApiController, a complex parameter such as ContactSearchCriteria is bound from
            // the request body, so callers send the criteria there rather than as query values.
            var result = await getWebService().PosDeliveryPersonSearch(pCriteria);
            return result;
        }


        /// <summary>
        /// Load Pos Deliveries
        /// </summary>
        /// <param name="pContactID"></param>
        /// <param name="pCount"></param>
        /// <returns></returns>
        [Route("LoadPosDeliveries")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<List<PosDeliveryModel>> LoadPosDeliveries(int pContactID, int pCount)
        {
            // pCount is passed through without range checks here, so zero or negative values reach
            // the builder as given.
            var result = await getWebService().LoadPosDeliveries(pContactID, pCount);
            return result;
        }


        /// <summary>
        /// Load Pos Tab
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        [Route("LoadPosTab")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<SdhPosTabModel> LoadPosTab(int pPosTabID)
        {
            var result = await getWebService().LoadPosTab(pPosTabID);
            return result;
        }


        /// <summary>
        /// Open Table name exists
        /// </summary>
        /// <param name="pActiveUserID"></param>
        /// <param name="pName"></param>
        /// <param name="pPermitDuplicates"></param>
        /// <returns></returns>
        [Route("OpenTableNameExists")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> OpenTableNameExists(int pActiveUserID, string pName, bool pPermitDuplicates)
        {
            var result = await getWebService().OpenTableNameExists(pActiveUserID, pName, pPermitDuplicates);
            return result;
        }



        /// <summary>
        /// Save Pos Tab
        /// </summary>
        /// <param name="pPosTab"></param>
        /// <returns></returns>
        [Route("SavePosTab")]
        [HttpPost]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<SdhPosTabModel> SavePosTab(SdhPosTabModel pPosTab)
        {
            // The caller receives the model returned by the builder, not the one it posted.
            var result = await getWebService().SavePosTab(pPosTab);
            return result;
        }

        /// <summary>
        /// Apply Pos Staff Amount To Table
        /// </summary>
        /// <param name="pPosTab"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        [Route("ApplyPosStaffAmountToTable")]
        [HttpPost]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> ApplyPosStaffAmountToTable(SdhPosTabModel pPosTab, int pActiveUserID)
        {
            // Binding is mixed here: the tab model comes from the body and pActiveUserID from the
            // query string, as the ApiController conventions infer for a complex type and a simple
            // type.
            var result = await getWebService().ApplyPosStaffAmountToTable(pPosTab, pActiveUserID);
            return result;
        }

        /// <summary>
        /// Update POS Transaction LPO and Tax
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        [Route("UpdatePOSTransLPOTax")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> UpdatePOSTransLPOTax(int pPosTabID, int pActiveUserID)
        {
            var result = await getWebService().UpdatePOSTransLPOTax(pPosTabID, pActiveUserID);
            return result;
        }


        /// <summary>
        /// User Has Open Tables
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        [Route("UserHasOpenTables")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> UserHasOpenTables(int pUserID)
        {
            var result = await getWebService().UserHasOpenTables(pUserID);
            return result;
        }

        /// <summary>
        /// Sync POS Tablet
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        [Route("SyncTabletPOS")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> SyncTabletPOS(int pVenueID)
        {
            // pVenueID is forwarded only as an argument. The endpoint is still chosen from the
            // session's venue inside getWebService, so the two can differ.
            var result = await getWebService().SyncTabletPOS(pVenueID);
            return result;
        }

        #region PosInterface


        /// <summary>
        /// Post Interface Reservation
        /// </summary>
        /// <param name="pIsTelephone"></param>
        /// <param name="pTag"></param>
        /// <param name="pPosTelID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        [Route("PostInterfaceReservation")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> PostInterfaceReservation(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID)
        {
            // pIsTelephone, pTag, pPosTelID and pActiveUserID are relayed in the same order as in
            // PostInterfaceAccount below, which differs only in the builder method it calls.
            var result = await getWebService().PostInterfaceReservation(pIsTelephone, pTag, pPosTelID, pActiveUserID);
            return result;
        }


        /// <summary>
        /// Post Interface Account
        /// </summary>
        /// <param name="pIsTelephone"></param>
        /// <param name="pTag"></param>
        /// <param name="pPosTelID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        [Route("PostInterfaceAccount")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> PostInterfaceAccount(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID)
        {
            var result = await getWebService().PostInterfaceAccount(pIsTelephone, pTag, pPosTelID, pActiveUserID);
            return result;
        }


        /// <summary>
        /// Get Interface Post Account List
        /// </summary>
        /// <param name="pIsTelephone"></param>
        /// <param name="pPosTelID"></param>
        /// <returns></returns>
        [Route("GetInterfacePostAccountList")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<List<InterfaceAccountsPostStruct>> GetInterfacePostAccountList(bool pIsTelephone, int pPosTelID)
        {
            // GetInterfacePostAccountList and GetInterfacePostResersList take the same two
            // arguments and differ only in the builder method and in the element type of the
            // returned list.
            var result = await getWebService().GetInterfacePostAccountList(pIsTelephone, pPosTelID);
            return result;
        }


        /// <summary>
        /// Get Interface Post Resers List
        /// </summary>
        /// <param name="pIsTelephone"></param>
        /// <param name="pPosTelID"></param>
        /// <returns></returns>
        [Route("GetInterfacePostResersList")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<List<InterfaceResersPostStruct>> GetInterfacePostResersList(bool pIsTelephone, int pPosTelID)
        {
            var result = await getWebService().GetInterfacePostResersList(pIsTelephone, pPosTelID);
            return result;
        }


        /// <summary>
        /// Get Tel Interface List
        /// </summary>
        /// <param name="pFilterDate"></param>
        /// <param name="pUnpostedChecked"></param>
        /// <returns></returns>
        [Route("GetTELInterfaceList")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<List<TELInterfaceStruct>> GetTELInterfaceList(DateTime pFilterDate, bool pUnpostedChecked)
        {
            // pFilterDate is bound from the query string as a DateTime. A value that cannot be
            // parsed makes the model state invalid, and the ApiController attribute then returns
            // an automatic 400 response before this body runs.
            var result = await getWebService().GetTELInterfaceList(pFilterDate, pUnpostedChecked);
            return result;
        }


        /// <summary>
        /// Get POS Interface List
        /// </summary>
        /// <param name="pFilterDate"></param>
        /// <param name="pPOSSocketInterface"></param>
        /// <param name="pUnpostedChecked"></param>
        /// <returns></returns>
        [Route("GetPOSInterfaceList")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<POSInterfaceStructWrapper> GetPOSInterfaceList(DateTime pFilterDate, bool pPOSSocketInterface, bool pUnpostedChecked)
        {
            var result = await getWebService().GetPOSInterfaceList(pFilterDate, pPOSSocketInterface, pUnpostedChecked);
            return result;
        }


        /// <summary>
        /// Clear POS Interface Files
        /// </summary>
        /// <returns></returns>
        [Route("ClearPOSInterfaceFiles")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> ClearPOSInterfaceFiles()
        {
            // This action takes no arguments, so the session venue chosen in getWebService is the
            // only input the controller supplies.
            var result = await getWebService().ClearPOSInterfaceFiles();
            return result;
        }


        /// <summary>
        /// Get Is Pos Socket
        /// </summary>
        /// <returns></returns>
        [Route("GetIsPosSocket")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> GetIsPosSocket()
        {
            var result = await getWebService().GetIsPosSocket();
            return result;
        }

        /// <summary>
        /// Load POS Interface Info
        /// </summary>
        /// <returns></returns>
        [Route("LoadPOSInterfaceInfo")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<POSInteraceInfoModel> LoadPOSInterfaceInfo()
        {
            // LoadPOSInterfaceInfo returns the same model type that SavePOSInterfaceInfo accepts
            // and returns, so a client can load, edit and post back the same shape.
            var result = await getWebService().LoadPOSInterfaceInfo();
            return result;
        }

        /// <summary>
        /// Get POS Directory
        /// </summary>
        /// <returns></returns>
        [Route("GetPOSDirectory")]
        [HttpGet]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<String> GetPOSDirectory()
        {
            var result = await getWebService().GetPOSDirectory();
            return result;
        }

        /// <summary>
        /// Save Pos Delivery
        /// </summary>
        /// <param name="pDelivery"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        [Route("SavePosDelivery")]
        [HttpPost]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<int> SavePosDelivery(PosDeliveryModel pDelivery, int pActiveUserID)
        {
            // The int from the builder is returned as is; this controller does not interpret it.
            var result = await getWebService().SavePosDelivery(pDelivery, pActiveUserID);
            return result;
        }




        /// <summary>
        /// Transfer Transaction To POS
        /// </summary>
        /// <param name="pTransactionIDs"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        [Route("TransferTransactionToPOS")]
        [HttpPost]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> TransferTransactionToPOS(List<int> pTransactionIDs, int pPosTabID, int pActiveUserID)
        {
            // All transaction IDs in the list are sent in one call, together with the target tab
            // and the user.
            var result = await getWebService().TransferTransactionToPOS(pTransactionIDs, pPosTabID, pActiveUserID);
            return result;
        }



        /// <summary>
        /// Update Goods On Hand For Pos Orders
        /// </summary>
        /// <param name="pVenueIDs"></param>
        /// <returns></returns>
        [Route("UpdateGoodsOnHandForPosOrders")]
        [HttpPost]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task UpdateGoodsOnHandForPosOrders(List<int> pVenueIDs)
        {
            // Nothing is returned. Because the builder call is awaited, any exception it raises
            // surfaces from this action.
            await getWebService().UpdateGoodsOnHandForPosOrders(pVenueIDs);
        }

        /// <summary>
        /// Save POS Interface Info
        /// </summary>
        /// <param name="pModel"></param>
        /// <returns></returns>
        [Route("SavePOSInterfaceInfo")]
        [HttpPost]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<POSInteraceInfoModel> SavePOSInterfaceInfo(POSInteraceInfoModel pModel)
        {
            // The posted model is forwarded and the builder's returned model is sent back, so the
            // response reflects what the builder produced rather than the request.
            var result = await getWebService().SavePOSInterfaceInfo(pModel);
            return result;
        }

        /// <summary>
        /// Save Tel Setup
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pActiveVenueID"></param>
        /// <returns></returns>
        [Route("SaveTelSetup")]
        [HttpPost]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<TelSetupFormInfo> SaveTelSetup(TelSetupFormInfo pModel, int pActiveVenueID)
        {
            // pActiveVenueID is forwarded only as an argument; the endpoint is still resolved from
            // the session venue.
            var result = await getWebService().SaveTelSetup(pModel, pActiveVenueID);
            return result;
        }


        #endregion



        /// <summary>
        /// Sync LightSpeed Tablet POS
        /// </summary>
        /// <param name="pActiveVenueID"></param>
        /// <returns></returns>
        [Route("SyncLightSpeedTabletPOS")]
        [HttpPost]
        [Lordalia.Api.Attributes.LordaliaAuthorize]
        public async Task<bool> SyncLightSpeedTabletPOS(List<int> pActiveVenueID)
        {
            // pActiveVenueID here is a List<int> and is passed whole to the builder, while the
            // endpoint still comes from the session venue.
            var result = await getWebService().SyncLightSpeedTabletPOS(pActiveVenueID);
            return result;
        }
    }
}
