/*
 * Gives callers typed async methods for stock, stock-take, purchase order, goods received, stock
 * issue, storage area and lookup-table operations, and each one forwards to a remote web API
 * through the injected ICommunicationWrapper. A method builds an endpoint path, appends any scalar
 * arguments as a query string, may pass one object as the request body, and names the HTTP verb.
 * The value the wrapper returns goes back to the caller as is. The class keeps no state between
 * calls beyond its two injected dependencies, so its methods can be called in any order.
 * Exceptions from the wrapper are rethrown untouched. Only GenerateScaleSetupCSV and
 * ImportStockTake do any work beyond building the request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Infrastructure.Common.Structs;
using static Infrastructure.Common.Structs.ChannelManagement;
using RestSharp;
using Infrastructure.Common.Models;
using Lordalia.Api.Services.Communication;
using Microsoft.AspNetCore.Http;

namespace Lordalia.Api.Services.Builders
{
    public class StockWebServiceBuilder
    {
        private IMapper _mapper;
        /// <summary>
        /// Every request in this class goes through this wrapper. Its WebApiCall overloads take an
        /// endpoint path that may carry a query string, an optional body object and a RestSharp
        /// Method, and the generic overloads return a value of the type named in the type argument.
        /// </summary>
        private ICommunicationWrapper _restClient;
        /// <summary>
        /// Stores both dependencies exactly as given, with no checks. The request methods below
        /// dereference only _restClient.
        /// </summary>
        public StockWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// A GET with no query string and no body. The surrounding catch ends in a bare throw,
        /// which rethrows the same exception with its original stack trace, so callers see the
        /// wrapper's failure directly. Every other method follows the same pattern.
        /// </summary>
        public async Task<List<StockCloseListItem>> GetClosingStockList()
        {
            try
            {
                var returnData = await _restClient.WebApiCall<List<StockCloseListItem>>("GetClosingStockList", Method.Get);

                return returnData;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// A plain GET with no parameters. It returns the rate-rule list exactly as the wrapper
        /// delivers it.
        /// </summary>
        public async Task<List<SdlPOSRateRulesModel>> LoadPOSRateRules()
        {
            try
            {
                var returnData = await _restClient.WebApiCall<List<SdlPOSRateRulesModel>>("LoadPOSRateRules", Method.Get);

                return returnData;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends the whole rule object as the POST body and returns the server's true or false
        /// answer. No field of pRule is read or checked on this side before sending.
        /// </summary>
        public async Task<bool> CheckPOSRateRuleExist(SdlPOSRateRulesModel pRule)
        {
            try
            {
                var returnData = await _restClient.WebApiCall<bool>("CheckPOSRateRuleExist", pRule, Method.Post);

                return returnData;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// The user ID travels in the query string and the rule travels in the body. For user 7 the
        /// path is SavePOSRateRule?pActiveUserID=7. The caller gets back the model the wrapper
        /// returns.
        /// </summary>
        public async Task<SdlPOSRateRulesModel> SavePOSRateRule(SdlPOSRateRulesModel pRule, int pActiveUserID)
        {
            try
            {
                var returnData = await _restClient.WebApiCall<SdlPOSRateRulesModel>("SavePOSRateRule?pActiveUserID=" + pActiveUserID,
                    pRule, Method.Post);

                return returnData;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Concatenating a bool into a string produces "True" or "False", so pActive = true builds
        /// GetAllStockTakeSchedules?pActive=True.
        /// </summary>
        public async Task<List<StockTakeScheduleModel>> GetAllStockTakeSchedules(bool pActive)
        {
            try
            {
                var returnData = await _restClient.WebApiCall<List<StockTakeScheduleModel>>("GetAllStockTakeSchedules?pActive=" + pActive, Method.Get);

                return returnData;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

		/// <summary>
		/// Returns a list of ints for one schedule ID passed in the query. Integers need no
		/// escaping, so the ID is appended directly.
		/// </summary>
		public async Task<List<int>> GetProductsInStockTake(int pScheduleID)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<List<int>>("GetProductsInStockTake?pScheduleID=" + pScheduleID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}
		/// <summary>
		/// Both schedule IDs go into the query in a fixed order. For (5, 9) the path is
		/// GetProductsInStockTakesRange?pScheduleID=5&amp;pScheduleOtherID=9.
		/// </summary>
		public async Task<List<int>> GetProductsInStockTakesRange(int pScheduleID,int pScheduleOtherID)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<List<int>>("GetProductsInStockTakesRange?pScheduleID=" + pScheduleID + "&pScheduleOtherID=" + pScheduleOtherID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}
		
		/// <summary>
		/// Four IDs and flags, plus one free-text search string, all go in the query of a single
		/// GET.
		/// </summary>
		public async Task<List<StockOnHandListItem>> LoadStockOnHandListStruct(int pStorageAreaID, int pCategoryID, int pSubCategoryID,
			                                                                         string pSearchStr, bool pShowBulkProduct)
		{
			try
			{
				// Only the search string is URL-encoded, because it is the one argument that can
				// hold arbitrary characters. A search for "ham & cheese" is sent as
				// pSearchStr=ham+%26+cheese, so the ampersand does not begin a new parameter.
				// HttpUtility.UrlEncode returns null for a null string, and null concatenates as
				// nothing, which leaves pSearchStr= with no value.
				var returnData = await _restClient.WebApiCall<List<StockOnHandListItem>>("LoadStockOnHandListStruct?pStorageAreaID=" + pStorageAreaID +
					                                                                         "&pCategoryID=" + pCategoryID +
					                                                                         "&pSubCategoryID=" + pSubCategoryID +
					                                                                         "&pSearchStr=" + System.Web.HttpUtility.UrlEncode(pSearchStr) +
						                                                                     "&pShowBulkProduct=" + pShowBulkProduct
					                                                                         , Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> StockIsClosedForDate(DateTime pDate)
		{
			try
			{
				// The date is formatted as four-digit year, month and day, then 24-hour time to
				// the second. Fractional seconds and any time-zone or Kind information are dropped
				// before the request is sent.
				var returnData = await _restClient.WebApiCall<bool>("StockIsClosedForDate?pDate=" + pDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// The EAN code goes in the query and the full setup list goes in the POST body. The bool
		/// result is the server's answer.
		/// </summary>
		public async Task<bool> SaveScaleSetup(int pEANCode, List<ScaleSetupListItem> pScaleSetupList)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<bool>("SaveScaleSetup?pEANCode=" + pEANCode,
				                                                          pScaleSetupList, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// A parameterless GET that returns the scale setup list.
		/// </summary>
		public async Task<List<ScaleSetupListItem>> LoadScaleSetupStruct()
		{
			try
			{
				var returnData = await _restClient.WebApiCall<List<ScaleSetupListItem>>("LoadScaleSetupStruct", Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// Posts the setup list and gets back raw bytes. Unlike the other methods, it rejects an
		/// empty answer before returning.
		/// </summary>
		public async Task<byte[]> GenerateScaleSetupCSV(int pEANCode, bool pGenerateCSV, List<ScaleSetupListItem> pScaleSetupList)
		{
			try
			{
                // Despite its name, hash is only the query-string fragment. For EAN 12 with
                // pGenerateCSV true it is "pEANCode=12&pGenerateCSV=True".
                var hash = "pEANCode=" + pEANCode + "&pGenerateCSV=" + pGenerateCSV;
				var returnData = await _restClient.WebApiCall<byte[]>("GenerateScaleSetupCSV?" + hash, pScaleSetupList, Method.Post);

				// Both a null result and a zero-length array become an Exception with the message
				// "File not found". Because this throw sits inside the try, the catch below
				// rethrows it. Callers therefore get a plain Exception and can tell this case
				// apart from wrapper failures only by its message.
				if (returnData == null || returnData.Length == 0)
				{
					throw new Exception("File not found");
				}

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// A GET that returns the bool the server gives for one schedule ID.
		/// </summary>
		public async Task<bool> GetStockTakeCompleted(int pScheduleID)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<bool>("GetStockTakeCompleted?pScheduleID=" + pScheduleID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// Posts the whole schedule model, not just its ID, and returns the server's bool result.
		/// </summary>
		public async Task<bool> DeleteStockTakeSchedule(StockTakeScheduleModel pSchedule)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<bool>("DeleteStockTakeSchedule", pSchedule, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Posts the schedule model and returns the model the wrapper sends back. Callers that need
		/// server-assigned values should use the returned object.
		/// </summary>
		public async Task<StockTakeScheduleModel> SaveStockTakeSchedule(StockTakeScheduleModel pSchedule)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<StockTakeScheduleModel>("SaveStockTakeSchedule", pSchedule, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// The only method that reshapes its input. It copies an uploaded form file into a
		/// PostedFile, which is posted as the body, while the three IDs go in the query.
		/// </summary>
		public async Task<ResponseStruct> ImportStockTake(int pStockTakeScheduleID, int pStorageAreaID, int pActiveUserID, IFormFile pFile)
		{
			try
			{
                // Length on IFormFile is a long and is cast to int here. The data buffer is
                // allocated at the full file length up front, so the whole upload sits in memory
                // before sending.
                var ff = new PostedFile()
                            {
                                ContentLength = (int)pFile.Length,
                                ContentType = pFile.ContentType,
                                FileName = pFile.FileName,
                                Data = new byte[pFile.Length]
                            };

                // The using block disposes the upload stream before the network call starts. Read
                // is called once, asking for ContentLength bytes into ff.Data starting at offset
                // 0.
                using (var reader = pFile.OpenReadStream())
                {
                    reader.Read(ff.Data, 0, ff.ContentLength);
                }


				// For schedule 3, area 2 and user 7, the path is
				// ImportStockTake?pStockTakeScheduleID=3&pStorageAreaID=2&pActiveUserID=7, and ff
				// is sent as the POST body.
				var returnData = await _restClient.WebApiCall<ResponseStruct>("ImportStockTake?" +
																	"pStockTakeScheduleID=" + pStockTakeScheduleID +
														            "&pStorageAreaID=" + pStorageAreaID +
														            "&pActiveUserID=" + pActiveUserID, ff, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// A GET for a single schedule by ID. It returns whatever model the wrapper produces.
		/// </summary>
		public async Task<StockTakeScheduleModel> GetStockTakeSchedule(int pScheduleID)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<StockTakeScheduleModel>("GetStockTakeSchedule?pScheduleID=" + pScheduleID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// The schedule ID and storage area ID both go in the query, and the result is a list of
		/// ints.
		/// </summary>
		public async Task<List<int>> GetProductExclusionsForProductSelect(int pScheduleID, int pStorageAreaID)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<List<int>>("GetProductExclusionsForProductSelect?pScheduleID=" + pScheduleID
				                                                               + "&pStorageAreaID=" + pStorageAreaID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// The wrapper is asked for a List&lt;StockTakeRecordProductModel&gt;, which is returned
		/// through the IList signature. Callers can cast it back to List if they need list-only
		/// members.
		/// </summary>
		public async Task<IList<StockTakeRecordProductModel>> GetStockTakeProductsList(int pScheduleID)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<List<StockTakeRecordProductModel>>("GetStockTakeProductsList?pScheduleID=" + pScheduleID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// The schedule and user IDs go in the query and the product ID list goes in the POST body.
		/// This pairs with RemoveProductsFromStockList below, which uses the same shape.
		/// </summary>
		public async Task<bool> AddProductsToStockList(int pScheduleID, int pActiveUserID, List<int> pProductIDs)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<bool>("AddProductsToStockList?pScheduleID=" + pScheduleID
				                                                        + "&pActiveUserID=" + pActiveUserID, 
																      pProductIDs, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Built the same way as AddProductsToStockList, except for the endpoint name. The product
		/// IDs go in the body and the two IDs go in the query.
		/// </summary>
		public async Task<bool> RemoveProductsFromStockList(int pScheduleID, int pActiveUserID, List<int> pProductIDs)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<bool>("RemoveProductsFromStockList?pScheduleID=" + pScheduleID 
				                                                        + "&pActiveUserID=" + pActiveUserID,
																      pProductIDs, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Sent as a GET with all three IDs in the query and no body. The bool result comes
		/// straight from the server.
		/// </summary>
		public async Task<bool> SaveStockTakeList(int pScheduleID, int pStorageAreaID, int pActiveUserID)
		{
			try
			{
				var returnData = await _restClient.WebApiCall<bool>("SaveStockTakeList?pScheduleID=" + pScheduleID 
				                                                        + "&pStorageAreaID=" + pStorageAreaID 
				                                                        + "&pActiveUserID=" + pActiveUserID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public async Task<DateTime> GetLatestRecordableDate(int pScheduleID)
		{
			try
			{
				// The endpoint name here is GetLatestStockTakeRecordableDate, which differs from
				// this method's own name. Search for that string when tracing the call to the
				// server.
				var returnData = await _restClient.WebApiCall<DateTime>("GetLatestStockTakeRecordableDate?pScheduleID="
				                                                            + pScheduleID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// The scalar arguments are gathered into a query string and the product rows are posted as
		/// the body.
		/// </summary>
		public async Task<bool> SaveStockTakeRecord(int pScheduleID, int pStorageAreaID, DateTime pRecordDate, 
			                                       bool pChangeRecordDate, int pActiveUserID, List<StockTakeRecordProductModel> pProducts)
		{
			try
			{
                // The record date uses the same second-precision format as elsewhere, and
                // pChangeRecordDate becomes "True" or "False". For schedule 3, area 2, flag false
                // and user 7, the fragment ends with &pChangeRecordDate=False&pActiveUserID=7.
                var hash = "pScheduleID=" + pScheduleID +
                           "&pStorageAreaID=" + pStorageAreaID +
                           "&pRecordDate=" + pRecordDate.ToString("yyyy-MM-dd HH:mm:ss") +
                           "&pChangeRecordDate=" + pChangeRecordDate +
                           "&pActiveUserID=" + pActiveUserID;
                var returnData = await _restClient.WebApiCall<bool>("SaveStockTakeRecord?" + hash, pProducts, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> SaveStockTakeVarianceReasons(int pScheduleID, List<StockTakeVarianceProductModel> pProducts)
		{
			try
			{
                // Only the schedule ID goes in the query, and the variance product list is the
                // POST body.
                var returnData = await _restClient.WebApiCall<bool>("SaveStockTakeVarianceReasons?pScheduleID=" + pScheduleID, pProducts, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> AlterStockTakeVariances(int pScheduleID, int pStorageAreaID, int pActiveUserID,
		                                                List<StockTakeVarianceProductModel> pProductsList)
		{
			try
			{
                // The query holds the schedule, storage area and user IDs in that order, and the
                // variance list goes in the body on the next line.
                var hash = "pScheduleID=" + pScheduleID +
                           "&pStorageAreaID=" + pStorageAreaID +
                           "&pActiveUserID=" + pActiveUserID;
                var returnData = await _restClient.WebApiCall<bool>("AlterStockTakeVariances?" + hash, pProductsList, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> StockTakeVarianceUpdateStock(UpdateStockVairanceData pData)
		{
			try
			{
				// The single data object is posted with no query string. Every parameter for this
				// operation therefore travels inside pData.
				var returnData = await _restClient.WebApiCall<bool>("StockTakeVarianceUpdateStock", pData, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<IList<StockTakeVarianceProductModel>> GetStockTakeVarianceProducts(int pScheduleID,
																			  int pStorageAreaID)
		{
			try
			{
				// A GET keyed by schedule and storage area that returns a List, exposed through
				// the IList return type.
				var returnData = await _restClient.WebApiCall<List<StockTakeVarianceProductModel>>("GetStockTakeVarianceProducts?" +
				                                                                                        "pScheduleID=" + pScheduleID +
																										"&pStorageAreaID=" + pStorageAreaID,
					                                                                                    Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<StockVarianceReportParams>> LoadReportStockTakes(DateTime pStartDate, DateTime pEndDate)
		{
			try
			{
				// Both bounds use the second-precision date format. A range that should cover
				// whole days must be passed with the times the caller wants, because this code
				// sends the times as given.
				var returnData = await _restClient.WebApiCall<List<StockVarianceReportParams>>("LoadReportStockTakes?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") 
													                 + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// Sends the order number, copy flag and tax percentage as query values.
		/// </summary>
		public async Task<List<PurchaseOrderTableInfo>> GetExistingPurchaseOrderTableInfo(string pOrderNumber,
			                                                                              bool pCopyOrder, decimal pTaxPerc)
		{
			try
			{
				// pTaxPerc is turned into text by decimal's default ToString, which follows the
				// current culture. For 15.5 that gives "15.5" under a culture with a point
				// separator and "15,5" under one with a comma.
				var returnData = await _restClient.WebApiCall<List<PurchaseOrderTableInfo>>("GetExistingPurchaseOrderTableInfo?" +
				 																				"pOrderNumber=" + pOrderNumber +
				 					                                                            "&pCopyOrder=" + pCopyOrder +
																								"&pTaxPerc=" + pTaxPerc, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<PurchaseOrderTableInfo>> GetGRVPurchaseOrderTableInfo(string pOrderNumber)
		{
			try
			{
				// A GET with the order number appended to the query. The result list is returned
				// as received.
				var returnData = await _restClient.WebApiCall<List<PurchaseOrderTableInfo>>("GetGRVPurchaseOrderTableInfo?pOrderNumber=" + pOrderNumber, Method.Get);

                                return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> StorageAreaHasStock(int pStorageAreaID)
		{
			try
			{
				// Asks the server whether one storage area has stock and returns its bool.
				var returnData = await _restClient.WebApiCall<bool>("StorageAreaHasStock?pStorageAreaID=" + pStorageAreaID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<StockTransferHistoryInfo>> LoadStockTransferHistory(StockTransferHistorySearchParams pSearchParams)
		{
			try
			{
				// The search criteria object is posted as the body rather than spread into the
				// query. Adding a search field therefore needs no change to this path string.
				var returnData = await _restClient.WebApiCall<List<StockTransferHistoryInfo>>("LoadStockTransferHistory", 
					                                                                                pSearchParams, Method.Post);

                return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<ProductGoodsOnHand>> GetProductOnHandData(int pStorageAreaID, List<int> pMasterProductIDs)
		{
			try
			{
				// The storage area ID goes in the query and the list of master product IDs goes in
				// the POST body, so a long list does not lengthen the URL.
				var returnData = await _restClient.WebApiCall<List<ProductGoodsOnHand>>("GetProductOnHandData?pStorageAreaID=" +pStorageAreaID,
					                                                                        pMasterProductIDs, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<decimal> GetProductBalanceInStorageArea(int pProductID, int pStorageAreaID)
		{
			try
			{
					// Returns the decimal balance for one product in one storage area from a GET
					// with both IDs in the query.
					var returnData = await _restClient.WebApiCall<decimal>("GetProductBalanceInStorageArea?pProductID=" + pProductID +
															           "&pStorageAreaID=" + pStorageAreaID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<decimal> GetCurrentBalanceInStorageAreaForSmaillerUnit(int pProductID, int pStorageAreaID)
		{
			try
			{
				// Sends exactly the same GetProductBalanceInStorageArea request as the method
				// above, with the same two parameters. For equal arguments, both methods issue an
				// identical call.
				var returnData = await _restClient.WebApiCall<decimal>("GetProductBalanceInStorageArea?pProductID=" + pProductID +
																   "&pStorageAreaID=" + pStorageAreaID, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public async Task<List<PurchaseOrderTableInfo>> GetNewPOProducts(double pTaxPercentage)
		{
			try
			{
				// pTaxPercentage is a double and is appended with its default ToString, so its
				// formatting also depends on the current culture. This catch has no variable but
				// rethrows just like the others.
				var returnData = await _restClient.WebApiCall<List<PurchaseOrderTableInfo>>("GetNewPOProducts?pTaxPercentage=" + pTaxPercentage, Method.Get);

				return returnData;
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<PurchaseOrderInfo> GetExistingPurchaseOrderInfo(string pOrderNo, bool pCopyOrder)
		{
			try
			{
				// The order number and the copy flag go in the query. With pCopyOrder true, the
				// path ends in &pCopyOrder=True.
				var returnData = await _restClient.WebApiCall<PurchaseOrderInfo>("GetExistingPurchaseOrderInfo?pOrderNo=" +
					                                                                 pOrderNo + "&pCopyOrder=" + pCopyOrder, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<PurchaseOrderInfo> GetGRVPurchaseOrderInfo(string pOrderNo)
		{
			try
			{
				// A GET for purchase order info by order number.
				var returnData = await _restClient.WebApiCall<PurchaseOrderInfo>("GetGRVPurchaseOrderInfo?pOrderNo=" + pOrderNo, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<PurchaseOrdersStruct>> GetPurchaseOrderList(int pSupplierID, bool pCancelled)
		{
			try
			{
				// The supplier ID and the cancelled flag form the query, for example
				// GetPurchaseOrderList?pSupplierID=4&pCancelled=False.
				var returnData = await _restClient.WebApiCall<List<PurchaseOrdersStruct>>("GetPurchaseOrderList?pSupplierID=" + pSupplierID +
					                                                                          "&pCancelled=" + pCancelled, Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<string> GenerateNewInternalOrderNumber()
		{
			try
			{
				// A parameterless GET whose result is the string the server returns.
				var returnData = await _restClient.WebApiCall<string>("GenerateNewInternalOrderNumber", Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> CancelPurchaseOrder(string pOrderNo, int pActiveUserID)
		{
			try
			{
				// Sent as a GET even though it changes state. The order number and the acting
				// user's ID go in the query.
				var response = await _restClient.WebApiCall<bool>("CancelPurchaseOrder?pOrderNo=" + pOrderNo +
					                                                  "&pActiveUserID=" + pActiveUserID, Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<DateTime> GetLastStockCloseDate()
		{
			try
			{
				// A parameterless GET that returns a DateTime as produced by the wrapper.
				var response = await _restClient.WebApiCall<DateTime>("GetLastStockCloseDate", Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> CountSupplierRef(string pCurrentPurchaseOrder)
		{
			try
			{
				// The order reference is URL-encoded, so characters such as spaces, slashes or
				// ampersands in a supplier reference arrive as one value.
				var response = await _restClient.WebApiCall<bool>("CountSupplierRef?pCurrentPurchaseOrder=" + System.Web.HttpUtility.UrlEncode(pCurrentPurchaseOrder), Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> UpdatePurchaseOrderSupplierRef(string pOrderNumber, string pNewOrderNumber)
		{
			try
			{
				// Both order numbers go in the query of a GET.
				var response = await _restClient.WebApiCall<bool>("UpdatePurchaseOrderSupplierRef?pOrderNumber=" + pOrderNumber + "&pNewOrderNumber=" + pNewOrderNumber, Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<DateTime> GetOrderCaptureDate(string pOrderNumber)
		{
			try
			{
				// A GET that returns the capture date for one order number.
				var response = await _restClient.WebApiCall<DateTime>("GetOrderCaptureDate?pOrderNumber=" + pOrderNumber, Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}


		public async Task<POSupplierDetails> GetPOSupplierDetails(string pOrderNumber)
		{
			try
			{
				// Returns the supplier details model for the given order number from a GET.
				var response = await _restClient.WebApiCall<POSupplierDetails>("GetPOSupplierDetails?pOrderNumber=" + pOrderNumber, Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> IsInternalRefDupplicate(string pOrderNumber)
		{
			try
			{
				// The reference is URL-encoded before it is checked. The bool answer comes from
				// the server.
				var response = await _restClient.WebApiCall<bool>("IsInternalRefDupplicate?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber), Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<ResponseStruct> SavePurchaseOrderData(PurchaseOrderData pPurchaseOrderData)
		{
			try
			{
				// The whole purchase order data object is posted. The ResponseStruct result is
				// returned for the caller to inspect.
				var returnData = await _restClient.WebApiCall<ResponseStruct>("SavePurchaseOrderData", pPurchaseOrderData, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public async Task<GoodsReceivedHeaderModel> GetGRVHeaderDetails(string pOrderNumber, bool pCopyGRV)
		{
			try
			{
				// The order number is URL-encoded and the copy flag is appended as True or False.
				var response = await _restClient.WebApiCall<GoodsReceivedHeaderModel>("GetGRVHeaderDetails?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber) + "&pCopyGRV=" + pCopyGRV, Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<decimal> GetRemainingGRVAmmount(string pOrderNumber, int pProductID, int pStorageAreaID)
		{
			try
			{
				// Three values go in the query: the encoded order number, the product ID and the
				// storage area ID. The server's decimal is returned.
				var response = await _restClient.WebApiCall<decimal>("GetRemainingGRVAmmount?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber) + "&pProductID=" + pProductID + "&pStorageAreaID=" + pStorageAreaID, Method.Get);

				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<TransferProductTableDisplay>> GetStockProductsInStorageArea(int pStorageAreaID)
		{
			try
			{
				// Returns the transferable products in one storage area.
				var response = await _restClient.WebApiCall<List<TransferProductTableDisplay>>("GetStockProductsInStorageArea?pStorageAreaID=" + pStorageAreaID, Method.Get);

				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<TransferProductTableDisplay>> GetStockProductsInWebStorageArea(int pStorageAreaID)
		{
			try
			{
				// The same shape as GetStockProductsInStorageArea, but it calls the
				// GetStockProductsInWebStorageArea endpoint.
				var response = await _restClient.WebApiCall<List<TransferProductTableDisplay>>("GetStockProductsInWebStorageArea?pStorageAreaID=" + pStorageAreaID, Method.Get);

				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<Dictionary<int,ProductCostPrices>> GetCostPricesForProductInStorageArea(List<int> pProducts, int pStorageAreaID)
		{
			try
			{
				// Product IDs go in the body and the storage area ID goes in the query. The result
				// is a dictionary with int keys, returned as built by the wrapper.
				var response = await _restClient.WebApiCall<Dictionary<int, ProductCostPrices>>("GetCostPricesForProductInStorageArea?pStorageAreaID=" + pStorageAreaID, pProducts, Method.Post);

				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// Posts a list of transfers to one destination area. The effective date and the acting
		/// user go in the query.
		/// </summary>
		public async Task<string> SaveStockTransferInfoList(List<StockTransferInfo> pTransferInfo, int pToStorageAreaID, 
			                                                   DateTime pEffectiveDate, int pActiveUserID)
		{
			try
			{
				// The effective date uses the second-precision format, and the string result is
				// returned unchanged.
				var response = await _restClient.WebApiCall<string>("SaveStockTransferInfoList?pToStorageAreaID=" + pToStorageAreaID
				                                                        + "&pEffectiveDate=" + pEffectiveDate.ToString("yyyy-MM-dd HH:mm:ss") 
				                                                    	    + "&pActiveUserID=" + pActiveUserID,
				                                                    pTransferInfo, Method.Post);
				
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> SaveStockTransferInfo(StockTransferInfo pTransferInfo)
		{
			try
			{
				// Posts a single transfer object with no query values and returns the bool result.
				var response = await _restClient.WebApiCall<bool>("SaveStockTransferInfo", pTransferInfo, Method.Post);

				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> IsDupplicateGRVRef(string pOrderNumber)
		{
			try
			{
				// The order number is URL-encoded before being checked on the server.
				var response = await _restClient.WebApiCall<bool>("IsDupplicateGRVRef?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber), Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> UpdateCopyGRVReference(string pOldOrderNumber, string pNewOrderNumber)
		{
			try
			{
				// Both references are URL-encoded separately, so each one stays a single query
				// value even if it contains & or =.
				var response = await _restClient.WebApiCall<bool>("UpdateCopyGRVReference?pOldOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOldOrderNumber) + "&pNewOrderNumber=" + System.Web.HttpUtility.UrlEncode(pNewOrderNumber), Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<GoodsReceivedListDetails>> GetGoodsReceivedList(int pSupplierID, DateTime pStartDate, 
			                                                                    DateTime pEndDate, bool pShowReturns)
		{
			try
			{
				// Unlike most dates in this class, these two are formatted as "yyyy-MM-dd" only.
				// Any time-of-day on pStartDate or pEndDate is therefore dropped before sending,
				// and the server receives just the two calendar days.
				var response = await _restClient.WebApiCall<List<GoodsReceivedListDetails>>("GetGoodsReceivedList?pSupplierID=" + pSupplierID 
				                                                                                + "&pStartDate=" + pStartDate.ToString("yyyy-MM-dd") 
				                                                                                + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") 
				                                                                                + "&pShowReturns=" + pShowReturns, 
				                                                                                    Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<GoodsTableDisplayDetails>> GetGoodsReceiveTableDetails(string pOrderNumber, 
		                                                                              bool pCopyGRV, int pCreditNoteID)
		{
			try
			{
				// The encoded order number, the copy flag and the credit note ID make up the query
				// of this GET.
				var response = await _restClient.WebApiCall<List<GoodsTableDisplayDetails>>("GetGoodsReceiveTableDetails?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber) + "&pCopyGRV=" + pCopyGRV + "&pCreditNoteID=" + pCreditNoteID, Method.Get);
                                return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<List<GoodsTableDisplayDetails>> GetNewGRVProducts(double pTaxPercentage)
		{
			try
			{
				// As in GetNewPOProducts, the double tax percentage is appended with its
				// culture-dependent default formatting.
				var response = await _restClient.WebApiCall<List<GoodsTableDisplayDetails>>("GetNewGRVProducts?pTaxPercentage=" + pTaxPercentage, Method.Get);

				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> GRVHasConsumed(string pOrderNumber)
		{
			try
			{
				// Returns the server's bool for an encoded order number.
				var response = await _restClient.WebApiCall<bool>("GRVHasConsumed?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber), Method.Get);
				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> DeleteGoodsReceived(string pOrderNumber, int pActiveUserID)
		{
			try
			{
				// A state-changing request sent as a GET, with the encoded order number and the
				// acting user ID in the query.
				var response = await _restClient.WebApiCall<bool>("DeleteGoodsReceived?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber) + "&pActiveUserID=" + pActiveUserID, Method.Get);

				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> DeleteGRVHeader(string pOrderNumber)
		{
			try
			{
				// Also a GET. It takes only the encoded order number and returns the server's
				// bool.
				var response = await _restClient.WebApiCall<bool>("DeleteGRVHeader?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber), Method.Get);

				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<bool> UpdateGRVOrderTotals(string pOrderNumber, double pOrderTotal, double pOrderTaxTotal)
		{
			try
			{
				// The two totals are doubles appended with default ToString, so 1250.5 is sent as
				// "1250.5" or "1250,5" depending on the current culture.
				var response = await _restClient.WebApiCall<bool>("UpdateGRVOrderTotals?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber) + "&pOrderTotal="
																	   + pOrderTotal + "&pOrderTaxTotal=" + pOrderTaxTotal, Method.Get);

				return response;
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		public async Task<decimal> GetGRVProductBalanceInAllStorageAreas(int pProductID, string pOrderNumber)
		{
			try
			{
				// Sends the product ID and the encoded order number, and returns a single decimal
				// balance.
				var returnData = await _restClient.WebApiCall<decimal>("GetGRVProductBalanceInAllStorageAreas?pProductID="
				                                              + pProductID + "&pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber), 
				                                                               Method.Get);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public async Task<List<UnitsInStorageAreaStruct>> GetGRVProductUnitsInAllStorageAreas(int pProductID, string pOrderNumber,
		                                                                                      decimal? pMatchUnitPrice)
		{
			try
			{
				// The nullable price is posted as the whole request body, while the product and
				// the encoded order number go in the query. With no price, the wrapper receives a
				// null body.
				var returnData = await _restClient.WebApiCall<List<UnitsInStorageAreaStruct>>("GetGRVProductUnitsInAllStorageAreas?pProductID="
				                                                                   + pProductID + "&pOrderNumber="
																				   + System.Web.HttpUtility.UrlEncode(pOrderNumber), pMatchUnitPrice, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public async Task<bool> SaveGoodsOnHandOnGRVConvert(List<GoodsOnHandModel> pData, string pOrderNumber, int pActiveUserID)
		{
            try
            {
                // The goods-on-hand rows are posted as the body, with the encoded order number and
                // the user ID in the query.
                var response = await _restClient.WebApiCall<bool>("SaveGoodsOnHandOnGRVConvert?pOrderNumber=" + System.Web.HttpUtility.UrlEncode(pOrderNumber) + "&pActiveUserID=" + pActiveUserID, pData, Method.Post);
                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<List<GoodsOnHandModel>> SaveGoodsOnHand(List<GoodsOnHandModel> pGoodsOnHand, int pOldNumUnits, int pActiveUserID)
		{
            try
            {
                // pOldNumUnits and the user ID go in the query and the rows go in the body. The
                // caller gets back the list the server returns, not the one passed in.
                var response = await _restClient.WebApiCall<List<GoodsOnHandModel>>("SaveGoodsOnHand?" +
                                                                                                    "pOldNumUnits=" + pOldNumUnits +
                                                                                                    "&pActiveUserID=" + pActiveUserID, pGoodsOnHand, Method.Post);

                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<int> SaveGoodsReturnedDetails(List<GoodsReturnDetailsStruct> pDetails, int pActiveUserID)
		{
            try
            {
                // Posts the return details and returns the int the server sends.
                var responseData = await _restClient.WebApiCall<int>("SaveGoodsReturnedDetails?pActiveUserID=" + pActiveUserID, pDetails, Method.Post);
                return responseData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<ResponseStruct> SaveGoodsReceivedOnHand(GoodsReceivedOnHandData pGoodsReceivedData)
		{
			try
			{
				// Posts the combined goods-received data and returns the ResponseStruct for the
				// caller to check.
				var returnData = await _restClient.WebApiCall<ResponseStruct>("SaveGoodsReceivedOnHand", pGoodsReceivedData, Method.Post);

				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public async Task<List<StockIssueProductDetails>> GetStockIssueProducts(int pStorageAreaID)
		{
            try
            {
                // A GET that lists issuable products for one storage area.
                var data = await _restClient.WebApiCall<List<StockIssueProductDetails>>
                              ("GetStockIssueProducts?pStorageAreaID=" + pStorageAreaID, Method.Get);
                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<List<StockIssueSummary>> GetIssueStockSummary(DateTime pStartDate, DateTime pEndDate,
                                                                                           int pStorageAreaID, int pIssueUserID, string pIssueReason)
		{
            try
            {
                // The dates use the second-precision format, and the free-text reason is
                // URL-encoded. Because HttpUtility.UrlEncode returns null for null, a null reason
                // is sent as an empty pIssueReason=.
                var response = await _restClient.WebApiCall<List<StockIssueSummary>>("GetIssueStockSummary?pStorageAreaID=" + pStorageAreaID +
                                                                                                          "&pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                                                                          "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                                                                          "&pIssueUserID=" + pIssueUserID +
                                                                                                          "&pIssueReason=" + System.Web.HttpUtility.UrlEncode(pIssueReason), Method.Get);
                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<StockIssueListData> ValidateIssueProductsList(List<StockIssueValidate> pItems)
		{
            try
            {
                // Posts the items to be checked and returns the StockIssueListData the server
                // builds. IssueStock and IssueStockRecipes below each take such an object as their
                // body.
                var responseData = await _restClient.WebApiCall<StockIssueListData>("ValidateIssueProductsList", pItems, Method.Post);

                return responseData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<ResponseStruct> IssueStock(int pUserID, int pActiveUserID, string pReason, StockIssueListData pData)
		{
			try
			{
				// The reason is escaped with Uri.EscapeDataString rather than
				// HttpUtility.UrlEncode, so a space becomes %20 instead of +; "Spoiled stock" is
				// sent as Spoiled%20stock. EscapeDataString throws ArgumentNullException for a
				// null reason, so that call fails before any request is made.
				var responseData = await _restClient.WebApiCall<ResponseStruct>("IssueStock?pUserID=" + pUserID +
															  	  "&pActiveUserID=" + pActiveUserID +
                                                                  "&pReason=" + Uri.EscapeDataString(pReason), pData, Method.Post);

				return responseData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}


		public async Task<bool> IssueStockRecipes(int pUserID, int pActiveUserID, string pReason, StockIssueListData pData)
		{
            try
            {
                // Built the same way as IssueStock, with the same null rule for pReason, but it
                // targets IssueStockRecipes and returns a bool instead of a ResponseStruct.
                var responseData = await _restClient.WebApiCall<bool>("IssueStockRecipes?pUserID=" + pUserID +
                                                              "&pActiveUserID=" + pActiveUserID +
                                                              "&pReason=" + Uri.EscapeDataString(pReason), pData, Method.Post);

                return responseData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<List<string>> GetStockIssueReasons()
		{
            try
            {
                // A parameterless GET that returns the issue reasons as strings.
                var data = await _restClient.WebApiCall<List<string>>("GetStockIssueReasons", Method.Get);
                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

		public async Task<List<StockIssueRecipeDetails>> GetStockIssueRecipes(int pStorageAreaID)
		{
            try
            {
                // Returns recipe details for one storage area.
                var data = await _restClient.WebApiCall<List<StockIssueRecipeDetails>>("GetStockIssueRecipes?pStorageAreaID=" + pStorageAreaID, Method.Get);
                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<bool> CloseStock(int pActiveUserID)
		{
            try
            {
                // A POST with an explicit null body. Only the acting user ID is sent, in the
                // query.
                var responseData = await _restClient.WebApiCall<bool>("CloseStock?pActiveUserID=" + pActiveUserID, null, Method.Post);

                return responseData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<bool> MayDeactivateStorageArea(int pStorageAreaID)
		{
            try
            {
                // Returns the server's bool for whether the given storage area may be deactivated.
                var response = await _restClient.WebApiCall<bool>("MayDeactivateStorageArea?pStorageAreaID=" + pStorageAreaID, Method.Get);

                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<StorageAreaModel> SaveStorageArea(StorageAreaModel pStorage)
		{
            try
            {
                // Posts the storage area model and returns the model the wrapper sends back.
                var responseData = await _restClient.WebApiCall<StorageAreaModel>("SaveStorageArea", pStorage, Method.Post);

                return responseData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<SellingOptionsModel> SaveSellingOption(SellingOptionsModel pSellingOption)
		{
            try
            {
                // Posts the selling option and returns the resulting model.
                var responseData = await _restClient.WebApiCall<SellingOptionsModel>("SaveSellingOption", pSellingOption, Method.Post);


                return responseData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<List<PredefinedTableModel>> LoadPreDefinedTables()
		{
            try
            {
                // A parameterless GET for the predefined tables list.
                var data = await _restClient.WebApiCall<List<PredefinedTableModel>>("LoadPreDefinedTables", Method.Get);
                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

        public async Task<List<CashDenomination>> LoadCashDenominations()
		{
            try
            {
                // A parameterless GET for the cash denominations list.
                var data = await _restClient.WebApiCall<List<CashDenomination>>("LoadCashDenominations", Method.Get);
                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<PredefinedTableModel> SavePreDefinedTables(PredefinedTableModel pPreDefinedTable)
		{
            try
            {
                // Posts one predefined table and returns the model the server sends back.
                var data = await _restClient.WebApiCall<PredefinedTableModel>("SavePreDefinedTables", pPreDefinedTable, Method.Post);
                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

        public async Task<SdlCashDenominationsModel> SaveCashDenomination(SdlCashDenominationsModel pCashDenomination, int pActiveUserID)
		{
            try
            {
                // The user ID goes in the query and the denomination model goes in the body.
                var data = await _restClient.WebApiCall<SdlCashDenominationsModel>("SaveCashDenomination?pActiveUserID=" + pActiveUserID,
                                                                                pCashDenomination, Method.Post);
                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<SdlProductVolumeModel> SaveProductVolume(SdlProductVolumeModel pProductVolume)
		{
            try
            {
                // Posts the volume model and returns the server's copy.
                var data = await _restClient.WebApiCall<SdlProductVolumeModel>("SaveProductVolume", pProductVolume, Method.Post);
                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<SdlProductWeightModel> SaveProductWeight(SdlProductWeightModel pProductWeight)
		{
            try
            {
                // Posts the weight model and returns the server's copy.
                var data = await _restClient.WebApiCall<SdlProductWeightModel>("SaveProductWeight", pProductWeight, Method.Post);

                return data;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task ResetProductVolumes()
		{
            try
            {
                // Uses the non-generic WebApiCall overload, which is awaited for completion only,
                // with no body and no typed result. Any failure surfaces as an exception.
                await _restClient.WebApiCall("ResetProductVolumes", Method.Post);
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task ResetProductWeights()
		{
            try
            {
                // The same non-generic POST pattern as ResetProductVolumes, aimed at the weights
                // endpoint.
                await _restClient.WebApiCall("ResetProductWeights", Method.Post);
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<bool> CheckIfVolumeNameExists(string pName, int pVolumeID)
		{
            try
            {
                // The name is URL-encoded and the volume ID is sent with it, so the server can
                // check the name against one specific volume record.
                var returnData = await _restClient.WebApiCall<bool>("CheckIfVolumeNameExists?" +
                                                             "pName=" + System.Web.HttpUtility.UrlEncode(pName) +
                                                             "&pVolumeID=" + pVolumeID, Method.Get);
                return returnData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<bool> CheckIfWeightNameExists(string pName, int pWeightID)
		{
            try
            {
                // Built like CheckIfVolumeNameExists: the encoded name plus the weight ID go in
                // the query of a GET.
                var returnData = await _restClient.WebApiCall<bool>("CheckIfWeightNameExists?" +
                                                              "pName=" + System.Web.HttpUtility.UrlEncode(pName) +
                                                              "&pWeightID=" + pWeightID, Method.Get);

                return returnData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<SdlCashDenominationsModel> LoadCashDenomination(int pCashDenominationID)
		{
            try
            {
                // A GET that loads one denomination by its ID.
                var returnData = await _restClient.WebApiCall<SdlCashDenominationsModel>("LoadCashDenomination?" +
                                                                      "pCashDenominationID=" + pCashDenominationID, Method.Get);

                return returnData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}

		public async Task<bool> CheckDenominationExists(int pID, string pValue, int pDenominationID)
		{
            try
            {
                // pValue is a string appended directly after "&pValue=", and the two int IDs
                // around it are appended with their default formatting. For pID 1, value "50" and
                // denomination 2, the path is
                // CheckDenominationExists?pID=1&pValue=50&pDenominationID=2.
                var returnData = await _restClient.WebApiCall<bool>("CheckDenominationExists?pID=" + pID +
                                                              "&pValue=" + pValue + "&pDenominationID=" + pDenominationID, Method.Get);

                return returnData;
            }
            catch (Exception ex)
            {
                throw;
            }
		}
	}
}
