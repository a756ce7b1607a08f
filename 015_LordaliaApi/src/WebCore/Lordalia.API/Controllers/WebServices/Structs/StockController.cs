/*
 * Exposes stock, purchase order, goods received, stock take, issue, transfer and setup operations
 * over HTTP under the stock route. Each action forwards its bound arguments unchanged to a
 * StockWebServiceBuilder and returns that builder's result. The builder comes from getWebService,
 * which reads the session venue's API path, asks the injected factory for a communication wrapper
 * aimed at it, and pairs that wrapper with the mapper. The constructor stores the four injected
 * dependencies and nothing changes them later. A builder and wrapper are therefore created for
 * every action call rather than shared.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using static Infrastructure.Common.Structs.ChannelManagement;
using Lordalia.Api.Attributes;
using Lordalia.Api.Controllers.WebServices;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Lordalia.Api.Controllers.WebServices.Stock
{
    /// <summary>
    /// Because of [ApiController], simple parameters bind from the query string, complex ones from
    /// the JSON body and an IFormFile from the form. A value that cannot be converted, such as
    /// pStorageAreaID=abc, is answered with 400 before the action runs. With the class route, each
    /// path is stock/ followed by the action's own route name, for example
    /// stock/StorageAreaHasStock.
    /// </summary>
    [ApiController]
    [Route("stock")]
    public class StockController : _BaseController
    {

        /// <summary>
        /// Handed to every builder that getWebService creates.
        /// </summary>
        private AutoMapper.IMapper _mapper;
        /// <summary>
        /// Called with the HTTP client factory, the venue's API path and the venue ID, in that
        /// order. It returns the wrapper the builder sends its calls through, and getWebService
        /// calls it once per action call.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Passed to DatabaseConfigManagerBuilder so the venue's URL settings can be read.
        /// </summary>
        private IDataFactory _context;
        /// <summary>
        /// Nothing is cached in the controller, so every action call repeats the configuration
        /// lookup and builds a new wrapper and builder.
        /// </summary>
        private StockWebServiceBuilder getWebService()
        {

            IDatabaseConfigManagerBuilder _builder = new DatabaseConfigManagerBuilder(_context);

            // Only the first entry returned for the session's venue is used. If the lookup returns
            // no entries, the [0] index throws and the request fails before any remote call is
            // made.
            DatabaseConfigManager venue = _builder.GetUrls(Session.SessionLordaliaVenueID)[0];

            // The venue ID that selected the configuration entry also goes to the factory,
            // together with that entry's ApiPath.
            ICommunicationWrapper rest = _restClientFactory(_httpClientFactory, venue.ApiPath, Session.SessionLordaliaVenueID);

            // The mapper and the wrapper are the builder's only inputs.
            StockWebServiceBuilder _stockWebServiceBuilder = new(_mapper, rest);

            return _stockWebServiceBuilder;
        }

        /// <summary>
        /// The values come from dependency injection. The constructor only stores them and checks
        /// none of them for null.
        /// </summary>
        public StockController(AutoMapper.IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Every action follows the same pattern: the route attribute names the path segment, the
        /// verb attribute fixes the HTTP method, [LordaliaAuthorize] is applied, and the body
        /// awaits one builder call. Both dates here bind from the query string.
        /// </summary>
        [Route("LoadReportStockTakes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<StockVarianceReportParams>> LoadReportStockTakes(DateTime pStartDate, DateTime pEndDate)
        {
            // No action in this controller catches exceptions, so failures from the builder or the
            // lookup reach the framework's error handling unchanged.
            return await getWebService().LoadReportStockTakes(pStartDate, pEndDate);
        }

        [Route("GetExistingPurchaseOrderTableInfo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<PurchaseOrderTableInfo>> GetExistingPurchaseOrderTableInfo(string pOrderNumber, bool pCopyOrder, decimal pTaxPerc)
        {
            // pCopyOrder and pTaxPerc come from the query string next to the order number. An
            // absent bool binds as false and an absent decimal as 0 rather than rejecting the
            // request.
            return await getWebService().GetExistingPurchaseOrderTableInfo(pOrderNumber, pCopyOrder, pTaxPerc);
        }

        [Route("GetGRVPurchaseOrderTableInfo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<PurchaseOrderTableInfo>> GetGRVPurchaseOrderTableInfo(string pOrderNumber)
        {
            return await getWebService().GetGRVPurchaseOrderTableInfo(pOrderNumber);
        }

        [Route("StorageAreaHasStock")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> StorageAreaHasStock(int pStorageAreaID)
        {
            // A bool result is written as JSON true or false.
            return await getWebService().StorageAreaHasStock(pStorageAreaID);
        }

        [Route("GetProductBalanceInStorageArea")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetProductBalanceInStorageArea(int pProductID, int pStorageAreaID)
        {
            // Example: GET stock/GetProductBalanceInStorageArea?pProductID=7&pStorageAreaID=3
            // calls the builder with 7 and 3. Leaving pStorageAreaID out passes 0 instead of
            // failing the request.
            return await getWebService().GetProductBalanceInStorageArea(pProductID, pStorageAreaID);
        }

        [Route("GetCurrentBalanceInStorageAreaForSmaillerUnit")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetCurrentBalanceInStorageAreaForSmaillerUnit(int pProductID, int pStorageAreaID)
        {
            // Takes the same two arguments as the action above but forwards them to a different
            // builder method. The controller adds no conversion between the two.
            return await getWebService().GetCurrentBalanceInStorageAreaForSmaillerUnit(pProductID, pStorageAreaID);
        }

        [Route("GetNewPOProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<PurchaseOrderTableInfo>> GetNewPOProducts(double pTaxPercentage)
        {
            // The tax is a double here but a decimal in GetExistingPurchaseOrderTableInfo. Each is
            // passed through in the type its builder method takes.
            return await getWebService().GetNewPOProducts(pTaxPercentage);
        }

        [Route("GetExistingPurchaseOrderInfo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<PurchaseOrderInfo> GetExistingPurchaseOrderInfo(string pOrderNo, bool pCopyOrder)
        {
            return await getWebService().GetExistingPurchaseOrderInfo(pOrderNo, pCopyOrder);
        }

        [Route("GetGRVPurchaseOrderInfo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<PurchaseOrderInfo> GetGRVPurchaseOrderInfo(string pOrderNo)
        {
            return await getWebService().GetGRVPurchaseOrderInfo(pOrderNo);
        }

        [Route("GetPurchaseOrderList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<PurchaseOrdersStruct>> GetPurchaseOrderList(int pSupplierID, bool pCancelled)
        {
            // An omitted pCancelled reaches the builder as false and an omitted pSupplierID as 0.
            return await getWebService().GetPurchaseOrderList(pSupplierID, pCancelled);
        }

        [Route("GenerateNewInternalOrderNumber")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GenerateNewInternalOrderNumber()
        {
            // A string result goes through the framework's string formatter. A client that sends
            // no Accept header, or accepts text/plain, receives raw text rather than a JSON-quoted
            // string.
            return await getWebService().GenerateNewInternalOrderNumber();
        }

        [Route("CancelPurchaseOrder")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CancelPurchaseOrder(string pOrderNo, int pActiveUserID)
        {
            // pActiveUserID is read from the query string like the order number and passed on as
            // given.
            return await getWebService().CancelPurchaseOrder(pOrderNo, pActiveUserID);
        }

        [Route("GetLastStockCloseDate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DateTime> GetLastStockCloseDate()
        {
            // The DateTime the builder returns is serialized as JSON text and not adjusted by the
            // controller.
            return await getWebService().GetLastStockCloseDate();
        }

        [Route("GetClosingStockList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<StockCloseListItem>> GetClosingStockList()
        {
            return await getWebService().GetClosingStockList();
        }

        [Route("LoadStockOnHandListStruct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<StockOnHandListItem>> LoadStockOnHandListStruct(int pStorageAreaID, int pCategoryID, int pSubCategoryID, string pSearchStr, bool pShowBulkProduct)
        {
            // All five filters bind from the query string, and absent IDs arrive as 0. The
            // builder, not this action, decides what a 0 filter means.
            return await getWebService().LoadStockOnHandListStruct(pStorageAreaID, pCategoryID, pSubCategoryID, pSearchStr, pShowBulkProduct);
        }

        [Route("StockIsClosedForDate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> StockIsClosedForDate(DateTime pDate)
        {
            return await getWebService().StockIsClosedForDate(pDate);
        }

        [Route("LoadScaleSetupStruct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ScaleSetupListItem>> LoadScaleSetupStruct()
        {
            return await getWebService().LoadScaleSetupStruct();
        }

        [Route("CountSupplierRef")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CountSupplierRef(string pCurrentPurchaseOrder)
        {
            // The order number is forwarded and the builder's bool is returned as is.
            return await getWebService().CountSupplierRef(pCurrentPurchaseOrder);
        }

        [Route("MayDeactivateStorageArea")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> MayDeactivateStorageArea(int pStorageAreaID)
        {
            return await getWebService().MayDeactivateStorageArea(pStorageAreaID);
        }

        [Route("LoadPreDefinedTables")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<PredefinedTableModel>> LoadPreDefinedTables()
        {
            return await getWebService().LoadPreDefinedTables();
        }

        [Route("LoadCashDenominations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<CashDenomination>> LoadCashDenominations()
        {
            return await getWebService().LoadCashDenominations();
        }

        [Route("LoadCashDenomination")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlCashDenominationsModel> LoadCashDenomination(int pCashDenominationID)
        {
            // A null model from the builder is sent by the framework as an empty 204 response
            // rather than a JSON null.
            return await getWebService().LoadCashDenomination(pCashDenominationID);
        }

        [Route("UpdatePurchaseOrderSupplierRef")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdatePurchaseOrderSupplierRef(string pOrderNumber, string pNewOrderNumber)
        {
            // The current and the new order numbers are both query values, passed in that order.
            return await getWebService().UpdatePurchaseOrderSupplierRef(pOrderNumber, pNewOrderNumber);
        }

        [Route("GetOrderCaptureDate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DateTime> GetOrderCaptureDate(string pOrderNumber)
        {
            // Returns the builder's DateTime unchanged, as with GetLastStockCloseDate.
            return await getWebService().GetOrderCaptureDate(pOrderNumber);
        }

        [Route("GetPOSupplierDetails")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<POSupplierDetails> GetPOSupplierDetails(string pOrderNumber)
        {
            return await getWebService().GetPOSupplierDetails(pOrderNumber);
        }

        [Route("IsInternalRefDupplicate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsInternalRefDupplicate(string pOrderNumber)
        {
            return await getWebService().IsInternalRefDupplicate(pOrderNumber);
        }

        [Route("LoadPOSRateRules")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlPOSRateRulesModel>> LoadPOSRateRules()
        {
            return await getWebService().LoadPOSRateRules();
        }

        [Route("GetRemainingGRVAmmount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetRemainingGRVAmmount(string pOrderNumber, int pProductID, int pStorageAreaID)
        {
            // All three query values pass straight through. Because pProductID and pStorageAreaID
            // are both ints, a caller that swaps their names cannot be detected here.
            return await getWebService().GetRemainingGRVAmmount(pOrderNumber, pProductID, pStorageAreaID);
        }

        [Route("GetStockProductsInStorageArea")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TransferProductTableDisplay>> GetStockProductsInStorageArea(int pStorageAreaID)
        {
            return await getWebService().GetStockProductsInStorageArea(pStorageAreaID);
        }

        [Route("GetStockProductsInWebStorageArea")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TransferProductTableDisplay>> GetStockProductsInWebStorageArea(int pStorageAreaID)
        {
            // Differs from GetStockProductsInStorageArea only in which builder method it calls.
            return await getWebService().GetStockProductsInWebStorageArea(pStorageAreaID);
        }

        [Route("GetGRVHeaderDetails")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<GoodsReceivedHeaderModel> GetGRVHeaderDetails(string pOrderNumber, bool pCopyGRV)
        {
            // pCopyGRV is forwarded as given, and an absent value means false.
            return await getWebService().GetGRVHeaderDetails(pOrderNumber, pCopyGRV);
        }

        [Route("IsDupplicateGRVRef")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsDupplicateGRVRef(string pOrderNumber)
        {
            return await getWebService().IsDupplicateGRVRef(pOrderNumber);
        }

        [Route("UpdateCopyGRVReference")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdateCopyGRVReference(string pOldOrderNumber, string pNewOrderNumber)
        {
            return await getWebService().UpdateCopyGRVReference(pOldOrderNumber, pNewOrderNumber);
        }

        [Route("GetGoodsReceivedList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<GoodsReceivedListDetails>> GetGoodsReceivedList(int pSupplierID, DateTime pStartDate, DateTime pEndDate, bool pShowReturns)
        {
            // The controller checks neither the order nor the span of pStartDate and pEndDate
            // before forwarding them.
            return await getWebService().GetGoodsReceivedList(pSupplierID, pStartDate, pEndDate, pShowReturns);
        }

        [Route("GetGoodsReceiveTableDetails")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<GoodsTableDisplayDetails>> GetGoodsReceiveTableDetails(string pOrderNumber, bool pCopyGRV, int pCreditNoteID)
        {
            return await getWebService().GetGoodsReceiveTableDetails(pOrderNumber, pCopyGRV, pCreditNoteID);
        }

        [Route("GRVHasConsumed")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GRVHasConsumed(string pOrderNumber)
        {
            return await getWebService().GRVHasConsumed(pOrderNumber);
        }

        [Route("DeleteGoodsReceived")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeleteGoodsReceived(string pOrderNumber, int pActiveUserID)
        {
            // Nothing in the controller links this call to DeleteGRVHeader. Any order between the
            // two is left to the caller or the builder.
            return await getWebService().DeleteGoodsReceived(pOrderNumber, pActiveUserID);
        }

        [Route("DeleteGRVHeader")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeleteGRVHeader(string pOrderNumber)
        {
            return await getWebService().DeleteGRVHeader(pOrderNumber);
        }

        [Route("UpdateGRVOrderTotals")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdateGRVOrderTotals(string pOrderNumber, double pOrderTotal, double pOrderTaxTotal)
        {
            // Totals arrive as doubles from the query string, which binds with the invariant
            // culture, so a dot is the decimal separator. For example, pOrderTotal=115.5 binds as
            // 115.5.
            return await getWebService().UpdateGRVOrderTotals(pOrderNumber, pOrderTotal, pOrderTaxTotal);
        }

        [Route("GetGRVProductBalanceInAllStorageAreas")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetGRVProductBalanceInAllStorageAreas(int pProductID, string pOrderNumber)
        {
            return await getWebService().GetGRVProductBalanceInAllStorageAreas(pProductID, pOrderNumber);
        }

        [Route("GetNewGRVProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<GoodsTableDisplayDetails>> GetNewGRVProducts(double pTaxPercentage)
        {
            return await getWebService().GetNewGRVProducts(pTaxPercentage);
        }

        [Route("GetAllStockTakeSchedules")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<StockTakeScheduleModel>> GetAllStockTakeSchedules(bool pActive)
        {
            // pActive is a query flag, and an absent value passes false.
            return await getWebService().GetAllStockTakeSchedules(pActive);
        }

        [Route("GetProductsInStockTake")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>> GetProductsInStockTake(int pScheduleID)
        {
            return await getWebService().GetProductsInStockTake(pScheduleID);
        }

        [Route("GetProductsInStockTakesRange")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>> GetProductsInStockTakesRange(int pScheduleID, int pScheduleOtherID)
        {
            // Both schedule IDs are forwarded as given. The controller does not compare them or
            // check which is lower.
            return await getWebService().GetProductsInStockTakesRange(pScheduleID, pScheduleOtherID);
        }

        [Route("GetStockTakeCompleted")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetStockTakeCompleted(int pScheduleID)
        {
            return await getWebService().GetStockTakeCompleted(pScheduleID);
        }

        [Route("GetStockTakeSchedule")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<StockTakeScheduleModel> GetStockTakeSchedule(int pScheduleID)
        {
            return await getWebService().GetStockTakeSchedule(pScheduleID);
        }

        [Route("GetProductExclusionsForProductSelect")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>> GetProductExclusionsForProductSelect(int pScheduleID, int pStorageAreaID)
        {
            return await getWebService().GetProductExclusionsForProductSelect(pScheduleID, pStorageAreaID);
        }

        [Route("GetStockTakeProductsList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<StockTakeRecordProductModel>> GetStockTakeProductsList(int pScheduleID)
        {
            // Declared as IList. The builder's list is returned as is and serialized as a JSON
            // array.
            return await getWebService().GetStockTakeProductsList(pScheduleID);
        }

        [Route("GetStockTakeVarianceProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<StockTakeVarianceProductModel>> GetStockTakeVarianceProducts(int pScheduleID, int pStorageAreaID)
        {
            return await getWebService().GetStockTakeVarianceProducts(pScheduleID, pStorageAreaID);
        }

        [Route("SaveStockTakeList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> SaveStockTakeList(int pScheduleID, int pStorageAreaID, int pActiveUserID)
        {
            // Takes the schedule, storage area and user IDs from the query string and returns the
            // builder's bool.
            return await getWebService().SaveStockTakeList(pScheduleID, pStorageAreaID, pActiveUserID);
        }

        [Route("GetLatestRecordableDate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DateTime> GetLatestRecordableDate(int pScheduleID)
        {
            return await getWebService().GetLatestRecordableDate(pScheduleID);
        }

        [Route("GetStockIssueProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<StockIssueProductDetails>> GetStockIssueProducts(int pStorageAreaID)
        {
            return await getWebService().GetStockIssueProducts(pStorageAreaID);
        }

        [Route("GetIssueStockSummary")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<StockIssueSummary>> GetIssueStockSummary(DateTime pStartDate, DateTime pEndDate, int pStorageAreaID, int pIssueUserID, string pIssueReason)
        {
            // The five filters, including the free-text pIssueReason, go through unchanged.
            return await getWebService().GetIssueStockSummary(pStartDate, pEndDate, pStorageAreaID, pIssueUserID, pIssueReason);
        }

        [Route("GetStockIssueReasons")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<string>> GetStockIssueReasons()
        {
            return await getWebService().GetStockIssueReasons();
        }

        [Route("GetStockIssueRecipes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<StockIssueRecipeDetails>> GetStockIssueRecipes(int pStorageAreaID)
        {
            return await getWebService().GetStockIssueRecipes(pStorageAreaID);
        }

        [Route("CheckIfVolumeNameExists")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckIfVolumeNameExists(string pName, int pVolumeID)
        {
            // pVolumeID is forwarded with the name. The builder decides how it affects the
            // existence check.
            return await getWebService().CheckIfVolumeNameExists(pName, pVolumeID);
        }

        [Route("CheckIfWeightNameExists")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckIfWeightNameExists(string pName, int pWeightID)
        {
            return await getWebService().CheckIfWeightNameExists(pName, pWeightID);
        }

        [Route("CheckDenominationExists")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckDenominationExists(int pID, string pValue, int pDenominationID)
        {
            // The three arguments are query values; pValue stays a string and is not parsed here.
            return await getWebService().CheckDenominationExists(pID, pValue, pDenominationID);
        }

        [Route("DeleteStockTakeSchedule")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> DeleteStockTakeSchedule(StockTakeScheduleModel pSchedule)
        {
            // From here on the actions use POST. StockTakeScheduleModel is a complex type, so it
            // binds from the JSON body.
            return await getWebService().DeleteStockTakeSchedule(pSchedule);
        }

        [Route("SaveStockTakeSchedule")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<StockTakeScheduleModel> SaveStockTakeSchedule(StockTakeScheduleModel pSchedule)
        {
            // Returns the model the builder produced, not the one that was posted.
            return await getWebService().SaveStockTakeSchedule(pSchedule);
        }

        [Route("ImportStockTake")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> ImportStockTake(int pScheduleID, int pStorageAreaID, int pActiveUserID, IFormFile fileKey)
        {
            // fileKey binds from a multipart form field of that name, and the file parameter makes
            // the action expect multipart/form-data. The three IDs still come from the query
            // string.
            return await getWebService().ImportStockTake(pScheduleID, pStorageAreaID, pActiveUserID, fileKey);
        }

        [Route("AddProductsToStockList")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AddProductsToStockList(int pScheduleID, int pActiveUserID, List<int> pProductIDs)
        {
            // Example: POST stock/AddProductsToStockList?pScheduleID=5&pActiveUserID=2 with body
            // [10,11] calls the builder with 5, 2 and the list 10, 11. An empty array is forwarded
            // as an empty list.
            return await getWebService().AddProductsToStockList(pScheduleID, pActiveUserID, pProductIDs);
        }

        [Route("RemoveProductsFromStockList")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> RemoveProductsFromStockList(int pScheduleID, int pActiveUserID, List<int> pProductIDs)
        {
            return await getWebService().RemoveProductsFromStockList(pScheduleID, pActiveUserID, pProductIDs);
        }

        [Route("SaveStockTakeRecord")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveStockTakeRecord(int pScheduleID, int pStorageAreaID, DateTime pRecordDate, bool pChangeRecordDate, int pActiveUserID, List<StockTakeRecordProductModel> pProducts)
        {
            // Only pProducts is read from the body; the date, the flag and the IDs are query
            // values. The body is therefore a JSON array of product records, not one object
            // holding every argument.
            return await getWebService().SaveStockTakeRecord(pScheduleID, pStorageAreaID, pRecordDate, pChangeRecordDate, pActiveUserID, pProducts);
        }

        [Route("SaveStockTakeVarianceReasons")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveStockTakeVarianceReasons(int pScheduleID, List<StockTakeVarianceProductModel> pProducts)
        {
            return await getWebService().SaveStockTakeVarianceReasons(pScheduleID, pProducts);
        }

        [Route("AlterStockTakeVariances")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AlterStockTakeVariances(int pScheduleID, int pStorageAreaID, int pActiveUserID, List<StockTakeVarianceProductModel> pProductsList)
        {
            // pProductsList is the body array, while the schedule, storage area and user IDs come
            // from the query string.
            return await getWebService().AlterStockTakeVariances(pScheduleID, pStorageAreaID, pActiveUserID, pProductsList);
        }

        [Route("StockTakeVarianceUpdateStock")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> StockTakeVarianceUpdateStock(UpdateStockVairanceData pData)
        {
            // The whole request arrives as one body object.
            return await getWebService().StockTakeVarianceUpdateStock(pData);
        }

        [Route("ValidateIssueProductsList")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<StockIssueListData> ValidateIssueProductsList(List<StockIssueValidate> pItems)
        {
            // Returns the builder's StockIssueListData. Its result type is the same as the body
            // that IssueStock and IssueStockRecipes accept.
            return await getWebService().ValidateIssueProductsList(pItems);
        }

        [Route("IssueStock")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> IssueStock(int pUserID, int pActiveUserID, string pReason, StockIssueListData pData)
        {
            // pUserID and pActiveUserID are separate query values, passed in that order.
            // StockIssueListData is the body, and the builder's ResponseStruct is returned
            // unchanged.
            return await getWebService().IssueStock(pUserID, pActiveUserID, pReason, pData);
        }

        [Route("IssueStockRecipes")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> IssueStockRecipes(int pUserID, int pActiveUserID, string pReason, StockIssueListData pData)
        {
            // Takes the same inputs as IssueStock but calls a different builder method and returns
            // a bool.
            return await getWebService().IssueStockRecipes(pUserID, pActiveUserID, pReason, pData);
        }

        [Route("SavePurchaseOrderData")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> SavePurchaseOrderData(PurchaseOrderData pPurchaseOrderData)
        {
            return await getWebService().SavePurchaseOrderData(pPurchaseOrderData);
        }

        [Route("SavePOSRateRule")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlPOSRateRulesModel> SavePOSRateRule(SdlPOSRateRulesModel pRule, int pActiveUserID)
        {
            // The rule is the body, and pActiveUserID comes from the query string.
            return await getWebService().SavePOSRateRule(pRule, pActiveUserID);
        }

        [Route("CheckPOSRateRuleExist")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> CheckPOSRateRuleExist(SdlPOSRateRulesModel pRule)
        {
            return await getWebService().CheckPOSRateRuleExist(pRule);
        }

        [Route("GetCostPricesForProductInStorageArea")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<Dictionary<int, ProductCostPrices>> GetCostPricesForProductInStorageArea(List<int> pProducts, int pStorageAreaID)
        {
            // An int-keyed dictionary serializes as a JSON object, so the entry for product 7
            // appears under the property "7".
            return await getWebService().GetCostPricesForProductInStorageArea(pProducts, pStorageAreaID);
        }

        [Route("SaveStockTransferInfoList")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<string> SaveStockTransferInfoList(List<StockTransferInfo> pTransferInfo, int pToStorageAreaID, DateTime pEffectiveDate, int pActiveUserID)
        {
            // The string result is written the same way as in GenerateNewInternalOrderNumber.
            return await getWebService().SaveStockTransferInfoList(pTransferInfo, pToStorageAreaID, pEffectiveDate, pActiveUserID);
        }

        [Route("SaveStockTransferInfo")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveStockTransferInfo(StockTransferInfo pTransferInfo)
        {
            return await getWebService().SaveStockTransferInfo(pTransferInfo);
        }

        [Route("LoadStockTransferHistory")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<StockTransferHistoryInfo>> LoadStockTransferHistory(StockTransferHistorySearchParams pSearchParams)
        {
            return await getWebService().LoadStockTransferHistory(pSearchParams);
        }

        [Route("GetProductOnHandData")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<ProductGoodsOnHand>> GetProductOnHandData(int pStorageAreaID, List<int> pMasterProductIDs)
        {
            // The storage area ID is a query value and the master product IDs are the body array.
            return await getWebService().GetProductOnHandData(pStorageAreaID, pMasterProductIDs);
        }

        [Route("SaveGoodsOnHandOnGRVConvert")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveGoodsOnHandOnGRVConvert(List<GoodsOnHandModel> pData, string pOrderNumber, int pActiveUserID)
        {
            // The body is the goods list. pOrderNumber and pActiveUserID are query values
            // forwarded after it.
            return await getWebService().SaveGoodsOnHandOnGRVConvert(pData, pOrderNumber, pActiveUserID);
        }

        [Route("SaveGoodsOnHand")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<GoodsOnHandModel>> SaveGoodsOnHand(List<GoodsOnHandModel> pGoodsOnHand, int pOldNumUnits, int pActiveUserID)
        {
            // pOldNumUnits is a query int beside the body list. The list returned is the
            // builder's, not the one that was posted.
            return await getWebService().SaveGoodsOnHand(pGoodsOnHand, pOldNumUnits, pActiveUserID);
        }

        [Route("SaveGoodsReturnedDetails")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> SaveGoodsReturnedDetails(List<GoodsReturnDetailsStruct> pDetails, int pActiveUserID)
        {
            // The int from the builder becomes the whole response body.
            return await getWebService().SaveGoodsReturnedDetails(pDetails, pActiveUserID);
        }

        [Route("SaveGoodsReceivedOnHand")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> SaveGoodsReceivedOnHand(GoodsReceivedOnHandData pGoodsReceivedData)
        {
            return await getWebService().SaveGoodsReceivedOnHand(pGoodsReceivedData);
        }

        [Route("GetGRVProductUnitsInAllStorageAreas")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<UnitsInStorageAreaStruct>> GetGRVProductUnitsInAllStorageAreas(int pProductID, string pOrderNumber, [FromBody] decimal? pMatchUnitPrice)
        {
            // This is the only action that reads a scalar from the body: pMatchUnitPrice is the
            // entire JSON body, such as 12.5 or null. The product ID and order number stay in the
            // query string, and a null price is passed on as null.
            return await getWebService().GetGRVProductUnitsInAllStorageAreas(pProductID, pOrderNumber, pMatchUnitPrice);
        }

        [Route("SaveScaleSetup")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveScaleSetup(int pEANCode, List<ScaleSetupListItem> pScaleSetupList)
        {
            // pEANCode is a query int and the scale setup list is the body.
            return await getWebService().SaveScaleSetup(pEANCode, pScaleSetupList);
        }

        [Route("GenerateScaleSetupCSV")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<IActionResult> GenerateScaleSetupCSV(int pEANCode, bool pGenerateCSV, List<ScaleSetupListItem> pScaleSetupList)
        {
            // pGenerateCSV is forwarded to the builder and not inspected here.
            byte[] fileBytes = await getWebService().GenerateScaleSetupCSV(pEANCode, pGenerateCSV, pScaleSetupList);
            // The bytes are sent as a download with a fixed file name and the generic binary
            // content type. These headers are the same whatever pGenerateCSV is.
            return File(fileBytes, "application/octet-stream", "AccountingPastelExport.zip");
        }

        [Route("CloseStock")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> CloseStock(int pActiveUserID)
        {
            // Only the user ID is needed, and it comes from the query string even on this POST.
            return await getWebService().CloseStock(pActiveUserID);
        }

        [Route("SavePreDefinedTables")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<PredefinedTableModel> SavePreDefinedTables(PredefinedTableModel pPreDefinedTable)
        {
            return await getWebService().SavePreDefinedTables(pPreDefinedTable);
        }

        [Route("SaveCashDenomination")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlCashDenominationsModel> SaveCashDenomination(SdlCashDenominationsModel pCashDenomination, int pActiveUserID)
        {
            // The denomination model is the body and pActiveUserID is a query value.
            return await getWebService().SaveCashDenomination(pCashDenomination, pActiveUserID);
        }

        [Route("SaveProductVolume")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlProductVolumeModel> SaveProductVolume(SdlProductVolumeModel pProductVolume)
        {
            return await getWebService().SaveProductVolume(pProductVolume);
        }

        [Route("SaveProductWeight")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlProductWeightModel> SaveProductWeight(SdlProductWeightModel pProductWeight)
        {
            return await getWebService().SaveProductWeight(pProductWeight);
        }

        [Route("SaveStorageArea")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<StorageAreaModel> SaveStorageArea(StorageAreaModel pStorage)
        {
            // Returns the builder's storage area model.
            return await getWebService().SaveStorageArea(pStorage);
        }

        [Route("SaveSellingOption")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SellingOptionsModel> SaveSellingOption(SellingOptionsModel pSellingOption)
        {
            return await getWebService().SaveSellingOption(pSellingOption);
        }

        [Route("ResetProductVolumes")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task ResetProductVolumes()
        {
            // Nothing is returned, so a successful call answers with an empty 200 response.
            await getWebService().ResetProductVolumes();
        }

        [Route("ResetProductWeights")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task ResetProductWeights()
        {
            // Same shape as ResetProductVolumes, calling the weight reset instead.
            await getWebService().ResetProductWeights();
        }
    }
}
