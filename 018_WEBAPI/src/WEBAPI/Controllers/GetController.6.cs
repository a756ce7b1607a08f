/*
 * Exposes a set of HTTP GET endpoints that take query-string parameters and hand them to static
 * business-layer classes, returning those classes' results to the client without changing them.
 * The only logic held here is in the province and city lookups, which search an in-memory country
 * cache and throw ArgumentException when an ID is not found. Several validation endpoints take a
 * (bool, string) tuple from the layer below and wrap it in a ResponseStruct.
 * CreateAccountingExport chains three calls in a fixed order: it creates the export, reads back
 * the last accounting ID, then runs automated reports for that ID. Two maintenance endpoints skip
 * the business layer and run stored procedures directly through a disposable database handler.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using BelraBex;

namespace WEBAPI.Controllers
{
	public partial class GetController : Controller
	{
		#region Lookups

		/// <summary>
		/// Finds the country in SdlCache.Countries, turns each of its divisions into an ID and Name
		/// pair, and sorts the pairs by name. A country with no divisions returns an empty list. An
		/// unknown country ID throws instead.
		/// </summary>
		[HttpGet("PMSProvinces")]
		public IEnumerable<DropDownStruct> PMSProvinces(int pCountryID)
		{
			ArgumentNullException.ThrowIfNull(pCountryID);

			// FirstOrDefault stops at the first match, so if the cache held two countries with the
			// same ID, only the first one's divisions would be used.
			SdlCountryModel? lCountry = SdlCache.Countries.FirstOrDefault(country => country.ID == pCountryID);

			if (lCountry != null)
			{
				// ToList runs the projection and sort once, so the caller gets a finished list and
				// not a deferred query that would read the cache again each time it is enumerated.
				IEnumerable<DropDownStruct> lProvinces = lCountry.Divisions.Select(C => new DropDownStruct
				{
					ID = C.ID,
					Name = C.Name
				}).OrderBy(item => item.Name).ToList();

				return lProvinces;
			}

			// Reached only when no cached country has the requested ID. The ID is put in the
			// message so the failing request can be identified.
			throw new ArgumentException($"Country could not be found with an id of {pCountryID}");
		}

		/// <summary>
		/// Runs a two-level lookup, first the country and then the province inside that country,
		/// and returns that province's cities sorted by name. Each level throws its own
		/// ArgumentException when nothing matches, so the message tells which ID failed.
		/// </summary>
		[HttpGet("PMSCities")]
		public IEnumerable<DropDownStruct> PMSCities(int pCountryID, int pProvinceID)
		{
			ArgumentNullException.ThrowIfNull(pCountryID);
			ArgumentNullException.ThrowIfNull(pProvinceID);

			SdlCountryModel? lCountry = SdlCache.Countries.FirstOrDefault(country => country.ID == pCountryID);

			if (lCountry == null)
			{
				throw new ArgumentException($"Country could not be found with an id of {pCountryID}");
			}
			else
			{
				// The province is searched for only within the chosen country's divisions. A
				// province ID that exists under a different country therefore throws, just like an
				// ID that exists nowhere.
				SdlDivisionModel? lProvince = lCountry.Divisions.FirstOrDefault(division => division.ID == pProvinceID);

				if (lProvince != null)
				{
					// Uses the same projection as the province list: ID and Name copied into
					// DropDownStruct, sorted by name with the default string comparer, and
					// materialised with ToList.
					IEnumerable<DropDownStruct> lCities = lProvince.Cities.Select(C => new DropDownStruct
					{
						ID = C.ID,
						Name = C.Name
					}).OrderBy(item => item.Name).ToList();

					return lCities;
				}
				else
				{
					throw new ArgumentException($"Province could not be found with an id of {pProvinceID}");
				}
			}
		}

		#endregion

		#region Recipes

		/// <summary>
		/// pOnlyActive and pForDate are passed straight to Recipes.LoadAll, so any filtering by
		/// active state or date is done there.
		/// </summary>
		[HttpGet("LoadRecipes")]
		public async Task<List<RecipeStruct>> LoadRecipes(bool pOnlyActive, DateTime pForDate)
		{
			List<RecipeStruct> lRecipes = await Recipes.LoadAll(pOnlyActive, pForDate);

			return lRecipes;
		}

		/// <summary>
		/// Returns whatever Recipes.Load gives for the recipe and date. No not-found handling is
		/// added at this level.
		/// </summary>
		[HttpGet("LoadRecipe")]
		public async Task<RecipeStruct> LoadRecipe(int pRecipeID, DateTime pForDate)
		{
			RecipeStruct lRecipe = await Recipes.Load(pRecipeID, pForDate);

			return lRecipe;
		}
		#endregion

		#region "Inv_Product"

        /// <summary>
        /// Updates an inventory product category
        /// </summary>
        /// <param name="pOriginalProductTypeID">Original product type ID</param>
        /// <param name="pProductTypeID">New product type ID</param>
        /// <param name="pSubCategoryID">Sub-category ID (If Any)</param>
        /// <param name="pSubCategoryName">Sub-category name (if sub-category id passed an -1)</param>
        /// <param name="pActiveUser">Active user ID</param>
		[HttpGet("UpdateProductCategory")]
		public async Task<bool> UpdateProductCategory(int pOriginalProductTypeID, int pProductTypeID, int pSubCategoryID, string pSubCategoryName, int pActiveUser)
		{
			// The boolean from the business layer is returned as it is, so the client has to treat
			// false as the update not being applied.
			bool lResult = await SdhProduct.UpdateProductCategory(pOriginalProductTypeID, pProductTypeID, pSubCategoryID, pSubCategoryName, pActiveUser);

			return lResult;
		}

		[HttpGet("ScaleProdIDExist")]
		public async Task<bool> ScaleProdIDExist(int pScaleProdID, int pProductID)
		{
			bool lResult = await SdhProduct.ScaleProdIDExist(pScaleProdID, pProductID);

			return lResult;
		}

		[HttpGet("HasInternetRatesOnProduct")]
		public async Task<bool> HasInternetRatesOnProduct()
		{
			bool result = await SdhProduct.HasInternetRatesOnProduct();

			return result;
		}

		[HttpGet("RemoveSmallerUnitFromProduct")]
		public async Task<bool> RemoveSmallerUnitFromProduct(bool pIsActive, int pSmallUnitProductID)
		{
			bool lResult = await SdhProduct.RemoveSmallerUnitFromProduct(pIsActive, pSmallUnitProductID);

			return lResult;
		}

		/// <summary>
		/// The next scale product ID comes back as a string, not a number, so callers get it in
		/// whatever text form SdhProduct produces.
		/// </summary>
		[HttpGet("GetNextScaleProdID")]
		public async Task<string> GetNextScaleProdID()
		{
			string lValue = await SdhProduct.GetNextScaleProdID();

			return lValue;
		}

		[HttpGet("GetSmallerUnitPrice")]
		public async Task<decimal> GetSmallerUnitPrice(int pProductID)
		{
			decimal lValue = await SdhProduct.GetSmallerUnitPrice(pProductID);

			return lValue;
		}

		/// <summary>
		/// The tax percentage is returned as text, so any numeric use of it needs parsing on the
		/// client side.
		/// </summary>
		[HttpGet("GetProductTaxPerc")]
		public async Task<string> GetProductTaxPerc(int pProductTypeID) 
		{
			string lPerc = await SdhProduct.GetProductTaxPerc(pProductTypeID);

			return lPerc;
		}

		/// <summary>
		/// Works like GetProductTaxPerc but is keyed by product ID instead of product type ID, and
		/// also returns a string.
		/// </summary>
		[HttpGet("GetProductHighestTaxPerc")]
		public async Task<string> GetProductHighestTaxPerc(int pProductID)
		{
			string lPerc = await SdhProduct.GetProductHighestTaxPerc(pProductID);

			return lPerc;
		}

		[HttpGet("IsStockPerformedOnProduct")]
		public async Task<bool> IsStockPerformedOnProduct(int pProductID)
		{
			bool lResult = await SdhProduct.IsStockPerformedOnProduct(pProductID);

			return lResult;
		}

		[HttpGet("IsProductLinkedToRate")]
		public async Task<bool> IsProductLinkedToRate(int pProductID)
		{
			bool lResult = await SdhProduct.IsProductLinkedToRate(pProductID);

			return lResult;
		}

		[HttpGet("DoProductRates")]
		public async Task<bool> DoProductRates(int pProductID, decimal pPrice)
		{
			bool lResult = await SdhProduct.DoProductRates(pProductID, pPrice);

			return lResult;
		}

		#endregion "Inv_Product"

        #region "Inv_ProductType"

		/// <summary>
		/// Runs synchronously: the list of measurements comes straight from
		/// SdhProductType.LoadMeasurements with no await.
		/// </summary>
		[HttpGet("loadMeasurements")]
		public List<Measurements> loadMeasurements(MeasurementTypes pMeasurementType, bool pIsBulk)
		{
			return SdhProductType.LoadMeasurements(pMeasurementType, pIsBulk);
		}


		#endregion "Inv_ProductType"

        #region Sdh Recipe

        [HttpGet("GetRecipeProducts")]
		public async Task<List<int>> GetRecipeProducts(int pRecipeID, DateTime pForDate)
		{
			// The two trailing arguments of GetRecipeProductIDs are always passed as null here, so
			// this endpoint can only ask for products by recipe ID and date.
			List<int> lRecipeProducts = await Recipes.GetRecipeProductIDs(pRecipeID, pForDate, null, null);

			return lRecipeProducts;
		}

		#endregion "Sdh_Recipe"

		#region "Providers"

		/// <summary>
		/// Runs synchronously and passes all five category levels through. Which values mean "no
		/// filter" is decided by SdhProductType.
		/// </summary>
		[HttpGet("GetAllMainAndSubCategories")]
		public ProductCategories GetAllMainAndSubCategories(int pProductTypeID, int pCategoryID2, int pCategoryID3, int pCategoryID4, int pCategoryID5)
		{
			return SdhProductType.GetAllMainAndSubCategories(pProductTypeID, pCategoryID2, pCategoryID3, pCategoryID4, pCategoryID5);
		}

		[HttpGet("GetProductPriceWeb")]
		public async Task<decimal> GetProductPriceWeb(int pRateNameID, int pProductID)
		{
			// The endpoint takes the rate ID first, but GetProductPrice is called with the product
			// ID first. Keep this argument order if either signature changes.
			decimal lValue = await SdhProduct.GetProductPrice(pProductID, pRateNameID);

			return lValue;
		}

		/// <summary>
		/// Gets current balance of a product on all storage areas
		/// </summary>
		/// <param name="pProductID">Product ID</param>
		/// <returns>Balance</returns>
		[HttpGet("GetProductBalanceInAllStorageAreas")]
		public async Task<decimal> GetProductBalanceInAllStorageAreas(int pProductID)
		{
			// The balance summed over all storage areas is worked out entirely in SdhProduct and
			// returned as a decimal.
			decimal lCurrentBalance = await SdhProduct.GetCurrentBalanceInAllStorageAreas(pProductID);

			return lCurrentBalance;
		}

		/// <summary>
		/// Returns the last stock purchase price of the product
		/// </summary>
		/// <param name="pProductID">Product ID</param>
		/// <returns>Last stock price</returns>
		[HttpGet("GetProductLastPrice")]
		public async Task<decimal> GetProductLastPrice(int pProductID)
		{
			decimal lLastPrice = await SdhProduct.GetProductLastPrice(pProductID);

			return lLastPrice;
		}

		/// <summary>
		/// Load deleted products list
		/// </summary>
		/// <param name="pMainCategory">If true, product main category will be populated in list</param>
		/// <param name="pProduct">If true, product will be populated in list</param>
		/// <param name="pCategory">If true, category will be populated in list</param>
		/// <param name="pSubCategory">If true, sub-category will be populated in list</param>
		/// <param name="pIsSmallerUnits">If true, smaller units will be populated in list</param>
		/// <param name="pCategoryID">If valid category ID is passed, products will be filtered using product category</param>
		/// <returns>Struct Collection</returns>
		[HttpGet("LoadDeletedProductsListStruct")]
		public List<DeletedProductsList> LoadDeletedProductsListStruct(bool pMainCategory, bool pProduct, bool pCategory, bool pSubCategory, bool pIsSmallerUnits, int pCategoryID)
		{
			// Unlike most endpoints in this region, this call is synchronous and returns the
			// business layer's list directly.
			return SdhProduct.LoadDeletedProductsListStruct(pMainCategory, pProduct, pCategory, pSubCategory, pIsSmallerUnits, pCategoryID);
		}

		[HttpGet("LoadProductsListStruct")]
		public async Task<List<ProductsList>> LoadProductsListStruct(int pCategoryID, int pSubCategoryID, bool pShowSmallerUnits, string pSearchStr, bool pIsMainCategory)
		{
			// The sixth argument to LoadProductsListStruct is fixed at false, so clients cannot
			// change that option through this endpoint.
			List<ProductsList> lList = await SdhProduct.LoadProductsListStruct(pCategoryID, pSubCategoryID, pShowSmallerUnits, pSearchStr, pIsMainCategory, false);

			return lList;
		}

		#endregion"Providers"

		#region "Sdh_AccountingExports"

		[HttpGet("CanExport")]
		public async Task<ResponseStruct> CanExport(ReportAccountingType pReportAccountingType, int pExportID, DateTime pExportDate)
		{
			// The default values of false and an empty message never reach the client on the
			// normal path, because both fields are overwritten. If the awaited call throws, the
			// exception propagates and no response object is returned.
			ResponseStruct response = new ResponseStruct()
			{
				Result = false,
				MessageText = ""
			};

			(bool lResult, string lMessage) = await GarletorMonthEnds.CanExport(pReportAccountingType, pExportID);

			// Copies the tuple from GarletorMonthEnds.CanExport into the response. Only the
			// accounting type and export ID are forwarded to it.
			response.Result = lResult;
			response.MessageText = lMessage;

			return response;
		}

		/// <summary>
		/// Loads all accounting data from the passed accounting type.
		/// </summary>
		/// <param name="pFrom">Accounting type</param>
		/// <returns>Accounting Collection</returns>
		[HttpGet("loadAccountsExported")]
		public async Task<List<AccountingExportData>> loadAccountsExported(int pFrom)
		{
			// pFrom is passed through as an int. Per the summary it selects the accounting type,
			// so its meaning is set by SdlAccountingExports.
			List<AccountingExportData> lResults = await SdlAccountingExports.loadAccountsExported(pFrom);

			return lResults;
		}

		[HttpGet("ValidateGLCodes")]
		public async Task<ResponseStruct> ValidateGLCodes(int pExportID, int pAccountingType)
		{
			// Follows the same pattern as CanExport: a default response, the validation tuple
			// awaited, then both fields copied across.
			ResponseStruct response = new ResponseStruct()
			{
				Result = false,
				MessageText = ""
			};

			(bool lResult, string lMessage) = await SdlAccountingExports.ValidateGLCodes(pExportID, pAccountingType);

			response.Result = lResult;
			response.MessageText = lMessage;

			return response;
		}

		[HttpGet("CheckDuplicateTypes")]
		public async Task<ResponseStruct> CheckDuplicateTypes()
		{
			// Wraps the duplicate-type check's result and message in a ResponseStruct. The call
			// takes no parameters.
			ResponseStruct response = new ResponseStruct()
			{
				Result = false,
				MessageText = ""
			};

			(bool lResult, string lMessage) = await SdlAccountingExports.CheckDuplicateTypes();

			response.Result = lResult;
			response.MessageText = lMessage;

			return response;
		}

		[HttpGet("SkipAccountingExport")]
		public async Task<bool> SkipAccountingExport()
		{
			bool lResult = await SdlAccountingExports.SkipAccountingExport();

			return lResult;
		}

		[HttpGet("GetAccountingExportData")]
		public async Task<AccountingExportStruct> GetAccountingExportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
		{
			AccountingExportStruct lStruct = await SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);

			return lStruct;
		}

		[HttpGet("GetTaxMappings")]
		public async Task<List<TaxMapping>> GetTaxMappings()
		{
			List<TaxMapping> lResult = await SdlAccountingExports.GetTaxMappings();

			return lResult;
		}

		[HttpGet("GetTaxes")]
		public List<TaxMapping> GetTaxes()
		{
			string lError = string.Empty;
			// GetTaxes reports errors through a ref string. That text stays in this method, and
			// the client receives only the list.
			List<TaxMapping> lResult = SdlAccountingExports.GetTaxes(ref lError);

			return lResult;
		}

		[HttpGet("NoshowReservationsExists")]
		public async Task<bool> NoshowReservationsExists(DateTime pExportDate)
		{
			bool lResult = await SdlAccountingExports.NoshowReservationsExists(pExportDate);

			return lResult;
		}

		[HttpGet("CheckZeroIDsOnProducts")]
		public async Task<bool> CheckZeroIDsOnProducts()
		{
			bool lResult = await SdlAccountingExports.CheckZeroIDsOnProducts();

			return lResult;
		}

		[HttpGet("CheckedInReservationsExists")]
		public async Task<bool> CheckedInReservationsExists(DateTime pExportDate)
		{
			bool lResult = await SdlAccountingExports.CheckedInReservationsExists(pExportDate);

			return lResult;
		}

		[HttpGet("CheckPastelIDsOnProducts")]
		public async Task<bool> CheckPastelIDsOnProducts()
		{
			bool lResult = await SdlAccountingExports.CheckPastelIDsOnProducts();

			return lResult;
		}

		[HttpGet("ValidateAccountData")]
		public async Task<ResponseStruct> ValidateAccountData()
		{
			(bool lResult, string lMessage) = await SdlAccountingExports.ValidateAccountData();

			// Builds the response straight from the tuple, with the same outcome as the
			// default-then-assign pattern used by the other validators.
			return new ResponseStruct()
			{
				Result = lResult,
				MessageText = lMessage
			};
		}

		[HttpGet("ValidateTaxMapping")]
		public async Task<ResponseStruct> ValidateTaxMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
		{
			ResponseStruct response = new ResponseStruct()
			{
				Result = false,
				MessageText = ""
			};

			(bool lResult, string lMessage) = await SdlAccountingExports.ValidateTaxMapping(pExportID, pAccountingSystem, pReportAccountingType);

			response.Result = lResult;
			response.MessageText = lMessage;

			return response;
		}

		/// <summary>
		/// Not the same check as the parameterless ValidateRevCentreMapping endpoint below. This
		/// one calls SdlAccountingExports with export and accounting-system values and also returns
		/// a message.
		/// </summary>
		[HttpGet("AccValidateRevCentreMapping")]
		public async Task<ResponseStruct> AccValidateRevCentreMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
		{
			(bool lResult, string lMessage) = await SdlAccountingExports.ValidateRevCentreMapping(pExportID, pAccountingSystem, pReportAccountingType);

			return new ResponseStruct()
			{
				Result = lResult,
				MessageText = lMessage
			};
		}

		[HttpGet("ValidateRevCentreMapping")]
		public async Task<bool> ValidateRevCentreMapping()
		{
			// Calls SdlGLCode rather than SdlAccountingExports and returns only a boolean, with no
			// message.
			bool lResult = await SdlGLCode.ValidateRevCentreMapping();

			return lResult;
		}

		[HttpGet("CreateAccountingExport")]
		public async Task<bool> CreateAccountingExport(DateTime pCreateDate, int pActiveUserID)
		{
			// The export is created first. The automated reports are started only when creation
			// reports success, so a failed create leaves the reports untouched.
			bool result = await SdlAccountingExports.Create(pCreateDate, pActiveUserID);

			if (result)
			{
				// The ID is read back after Create succeeds, so the reports are run against the
				// most recent accounting record, expected to be the export that was just created.
				int lAccountingID = await SdlAccountingExports.GetLastAccountingID();
                await TorteBex.AutomatedReports.DoAutomatedReports(lAccountingID, AutoReportType.Export);
            }

			return result;
		}

		/// <summary>
		/// Returns a list of accounting accounts that are not correctly mapped
		/// </summary>
		/// <param name="pReconID">Reconciliation ID</param>
		/// <param name="pIsDayEnd">If true, day end accounting type will be used, otherwise month end type</param>
		/// <returns>Collection of accounts</returns>
		[HttpGet("GetInValidPastelAccounts")]
		public async Task<List<string>> GetInValidPastelAccounts(int pReconID, bool pIsDayEnd)
		{
			// pIsDayEnd chooses between the day-end and month-end accounting types, as the summary
			// says. The list of account strings is returned as it is.
			List<string> lList = await GarletorAccount.GetInValidPastelAccounts(pReconID, pIsDayEnd);

			return lList;
		}

		#endregion

		#region "Sdh_Reservation"

		[HttpGet("InvoiceAllHistoryCancellationFees")]
		public async Task<bool> InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID)
		{
			// The invoice date and user ID are passed through, and the business layer's success
			// flag is returned.
			bool result = await SdhReservation.InvoiceAllHistoryCancellationFees(pInvDate, pActiveUserID);

			return result;
		}

		#endregion

		#region LordaliaSupport

		[HttpGet("VerifyCommisions")]
		public async Task<bool> VerifyCommisions(DateTime pStartDate, DateTime pEndDate, int pActiveUser)
		{
			// Commission checking over the date range is done entirely in LordaliaSupport, and its
			// boolean result is returned unchanged.
			bool lResult = await LordaliaSupport.VerifyCommisions(pStartDate, pEndDate, pActiveUser);

			return lResult;
		}

		[HttpGet("ClearHistory")]
		public async Task<bool> ClearHistory(DateTime pHistoryDate, int pActiveUserID)
		{
			bool lResult = await LordaliaSupport.ClearHistory(pHistoryDate, pActiveUserID);

			return lResult;
		}

		[HttpGet("ClearAccSystemMappings")]
		public async Task<ResponseStruct> ClearAccSystemMappings(int pActiveUserID)
		{
			ResponseStruct lResult = await LordaliaSupport.ClearAccSystemMappings(pActiveUserID);

			return lResult;
		}

		[HttpGet("ClearStockHistory")]
		public async Task<bool> ClearStockHistory(DateTime pHistoryDate, int pActiveUserID)
		{
			bool lResult = await LordaliaSupport.ClearStockHistory(pHistoryDate, pActiveUserID);

			return lResult;
		}

		[HttpGet("ReverseLastDayEnd")]
		public async Task<int> ReverseLastDayEnd(int pFromSalesReconID, int pActiveUserID)
		{
			// The reverse operations return an int from LordaliaSupport rather than a boolean. Its
			// meaning is set there, not here.
			int lResult = await LordaliaSupport.ReverseLastDayEnd(pFromSalesReconID, pActiveUserID);

			return lResult;
		}

		[HttpGet("ReverseLastMonthEnd")]
		public async Task<int> ReverseLastMonthEnd()
		{
			int lResult = await LordaliaSupport.ReverseLastMonthEnd();

			return lResult;
		}

		[HttpGet("ReverseLastStockClose")]
		public async Task<int> ReverseLastStockClose()
		{
			int lResult = await LordaliaSupport.ReverseLastStockClose();

			return lResult;
		}

		[HttpGet("ReverseLastGLRecon")]
		public async Task<int> ReverseLastGLRecon()
		{
			int lResult = await LordaliaSupport.ReverseLastGLRecon();

			return lResult;
		}

		[HttpGet("ClearProducts")]
		public async Task<int> ClearProducts()
		{
			// The using block disposes the handler when the method leaves, including through the
			// return inside the block.
			using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
			{
				// No parameters are passed, so the DeleteProducts stored procedure acts only on
				// what it selects itself.
				DB.CreateCommand("DeleteProducts", null);
				DB.SetCommandTimeout(0);
				DB.SetCommandType(System.Data.CommandType.StoredProcedure);

				// Returns the affected-record count as the handler reports it from
				// ExecuteNonQuery.
				int lrecs = await DB.ExecuteNonQuery();

				return lrecs;
			}
		}

		[HttpGet("CheckRates")]
		public async Task<int> CheckRates()
		{
            // Same sequence as ClearProducts (create command, set timeout, mark it as a stored
            // procedure, execute) but it runs the FixRates procedure.
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
            {
				DB.CreateCommand("FixRates", null);
                DB.SetCommandTimeout(0);
                DB.SetCommandType(System.Data.CommandType.StoredProcedure);

                int lrecs = await DB.ExecuteNonQuery();

                return lrecs;
            }
        }

		[HttpGet("RecalcAccountingBalances")]
		public async Task<bool> RecalcAccountingBalances()
		{
			// Balance recalculation is done in SdlAccountingExports, and its success flag is
			// passed back.
			bool lResult = await SdlAccountingExports.RecalcBalances();

			return lResult;
		}

		[HttpGet("LastCloseHasExportDate")]
		public async Task<bool> LastCloseHasExportDate()
		{
			bool lResult = await LordaliaSupport.LastCloseHasExportDate();

			return lResult;
		}

		[HttpGet("ClearStock")]
		public async Task<bool> ClearStock()
		{
			bool lResult = await LordaliaSupport.ClearStock();

			return lResult;
		}

		[HttpGet("ClearMBO")]
		public async Task<bool> ClearMBO()
		{
			// ClearMBO's result is not used. The endpoint returns true whenever the awaited call
			// completes, and any failure reaches the client only as an exception.
			await SdlAccountingExports.ClearMBO();

            return true;
        }
        #endregion LordaliaSupport

        #region "Refund"

		[HttpGet("CreateRefund")]
		public async Task<bool> CreateRefund(int pResID, int pAccountID, int pContactID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID, int pOriginalTranID)
		{
			// The transaction layer's success flag is returned unchanged to the caller.
			bool lResult = await SdhTransaction.CreateRefund(pResID, pAccountID, pAmount, pRefundTypeID, pActiveUserID, pTerminalID, pConfID, pOriginalTranID);

            return lResult;
		}

		[HttpGet("CreateCancellationFee")]
		public async Task<bool> CreateCancellationFee(int pResID, int pAccountID, decimal pAmount, int pActiveUserID, string pTerminalID, int pConfID, int pCancellationTransID)
		{
			// As with ClearMBO, true means only that CreateCancellationFee finished without
			// throwing.
			await SdhTransaction.CreateCancellationFee(pResID, pAccountID, pAmount, pActiveUserID, pTerminalID, pConfID, pCancellationTransID);
            
			return true;
		}

		[HttpGet("GetRefundReservations")]
		public async Task<List<RefundReservations>> GetRefundReservations(bool pShowProcessed)
		{
			// The last four arguments are fixed (three false flags and -1), so clients can choose
			// only whether processed records are shown.
			List<RefundReservations> results = await SdhReservation.GetRefundReservations(pShowProcessed, false, false, false, -1);

			return results;
		}

		[HttpGet("GetRefundTransactionsByResID")]
		public async Task<List<RefundTransactions>> GetRefundTransactionsByResID(int pResID)
		{
			// Passing an int selects the GetRefundTransactions overload keyed by reservation. The
			// bool overload used in GetRefundTransactions below returns the general list.
			List<RefundTransactions> results = await SdhTransaction.GetRefundTransactions(pResID);

			return results;
		}

		[HttpGet("GetRefundTransactions")]
		public async Task<List<RefundTransactions>> GetRefundTransactions(bool pIncludeProcessed)
		{
			List<RefundTransactions> results = await SdhTransaction.GetRefundTransactions(pIncludeProcessed);

			return results;
		}

		[HttpGet("GetRefundedTransactions")]
		public async Task<List<RefundTransactions>> GetRefundedTransactions(int pPaymentTranID)
		{
			// Looks up refunds by the ID of the original payment transaction, rather than by
			// reservation as GetRefundTransactionsByResID does.
			List<RefundTransactions> results = await SdhTransaction.GetRefundedTransactions(pPaymentTranID);

			return results;
		}

		[HttpGet("IsReservationFullyInvoiced")]
		public async Task<bool> IsReservationFullyInvoiced(int pResID)
		{
			// Both trailing arguments are fixed at -1, so the invoicing check runs with only the
			// reservation ID set by the client.
			bool results = await SdhInvoice.IsReservationFullyInvoiced(pResID, -1, -1);

			return results;
		}

		[HttpGet("GetRefundReservationBalance")]
		public async Task<decimal> GetRefundReservationBalance(int pResID)
		{
			// The refundable balance for the reservation is computed in SdhTransaction and
			// returned as a decimal.
			decimal lValue = await SdhTransaction.GetRefundReservationBalance(pResID);

			return lValue;
		}

		[HttpGet("CountTransactionsToFix")]
		public async Task<int> CountTransactionsToFix()
		{
			// Returns the count SdhTransaction reports. No transactions are changed by this call.
			int lValue = await SdhTransaction.CountTransactionsToFix();

			return lValue;
		}

		#endregion 
    }
}
