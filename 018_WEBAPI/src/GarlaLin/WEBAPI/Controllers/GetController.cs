/*
 * These are HTTP GET endpoints that pass their query parameters to static services and
 * report-builder classes and return the result as the response body. Most actions make one awaited
 * call and return its value unchanged. The two reservation endpoints first look for a channel
 * filter: a positive channel ID makes them load the rooms linked to that channel under the active
 * venue and pass those rooms' product IDs on as room types. Report actions create a new report
 * object for each request and call its one report method, so these actions keep no state of their
 * own between requests.
 */
using ChannelManagement.OnlinePortal;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using TorteBex;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using WEBAPI.Attributes;
using SdlCache = BelraBex.SdlCache;
using ReservationInfo = Infrastructure.Common.Models.ReservationInfo; // what SdhReservation.GetReservationInfos answers

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        /// <summary>
        /// Returns checked-out reservations from pFromDate onward. Any pChannelID of zero or below
        /// returns them for every room type, for example pChannelID 0 takes the unfiltered call.
        /// </summary>
        [HttpGet("GetCheckedOutReservations")]
        public async Task<List<ReservationInfo>> GetCheckedOutReservations(DateTime pFromDate, int pChannelID)
        {
            // A positive channel ID is the only signal to filter by channel. Zero and negative
            // values both fall through to the unfiltered service call.
            if (pChannelID > 0)
            {
                // The room lookup is scoped by the venue ID held in the static cache, so the
                // linked rooms, and therefore the filter, depend on which venue is active when the
                // request runs.
                var vChannelRoom = new ChannelManagement.Rooms(BelraBex.SdlCache.ActiveVenue.VenueID, pChannelID);
                // The lookup must finish before the filter list can be built, because the product
                // IDs come from the rooms it returns.
                var vSdhChannelRooms = await vChannelRoom.GetChannelRoomsLinkedToChannel();
                // Each linked channel room contributes its ProductID, and that list is the
                // room-type filter for the reservation query. If no rooms are linked, an empty
                // list is passed as-is.
                var vRoomTypes = vSdhChannelRooms.Select(R => R.ProductID).ToList();

                // The CheckedOut enum value is cast to int because the service takes the status as
                // an integer. The room-type list from the channel lookup narrows the result.
                var vResult = await BelraBex.SdhReservation.GetReservationInfos((int)ReservationStatus.CheckedOut, pFromDate, vRoomTypes);
                return vResult;
            }
            else
            {
                // This call has the same status and date but no room-type list. It is used
                // whenever no positive channel was given.
                var vResult = await BelraBex.SdhReservation.GetReservationInfos((int)ReservationStatus.CheckedOut, pFromDate);
                return vResult;
            }
        }

        /// <summary>
        /// Returns reservations whose rooms changed from pFromDate onward. It uses the same
        /// channel-to-room-type filtering as the checked-out endpoint, but passes no reservation
        /// status.
        /// </summary>
        [HttpGet("GetChangedRooms")]
        public async Task<List<ReservationInfo>> GetChangedRooms(DateTime pFromDate, int pChannelID)
        {
            // The rule matches the checked-out endpoint: only a channel ID above zero turns on
            // room-type filtering.
            if (pChannelID > 0)
            {
                // The rooms are resolved against the cached active venue and the given channel.
                var vChannelRoom = new ChannelManagement.Rooms(BelraBex.SdlCache.ActiveVenue.VenueID, pChannelID);
                var vSdhChannelRooms = await vChannelRoom.GetChannelRoomsLinkedToChannel();
                // The product IDs of the linked rooms become the room types passed to the
                // changed-rooms query.
                var vRoomTypes = vSdhChannelRooms.Select(R => R.ProductID).ToList();

                // This overload receives the room-type list built from the channel's linked rooms.
                var vResult = await BelraBex.SdhReservation.GetChangedRoomsInfos(pFromDate, vRoomTypes);
                return vResult;
            }
            else
            {
                // The unfiltered overload takes only the start date.
                var vResult = await BelraBex.SdhReservation.GetChangedRoomsInfos(pFromDate);
                return vResult;
            }
        }

        /// <summary>
        /// Returns the bill for one reservation seen by one contact. Both IDs go to the service
        /// unchecked.
        /// </summary>
        [HttpGet("GetReservationBill")]
        public async Task<OpenAPIBillModel> GetReservationBill(int pReservationID, int pContactID)
        {
            // The bill model is returned exactly as the reservation service builds it.
            var vResult = await BelraBex.SdhReservation.GetReservationBill(pReservationID, pContactID);
            return vResult;
        }

        /// <summary>
        /// Loads one note by its ID and returns the model from the note service.
        /// </summary>
        [HttpGet("GetNote")]
        public async Task<SdlNoteModel> GetNote(int pNoteID)
        {
            var vResult = await BelraBex.SdlNote.Load(pNoteID);
            return vResult;
        }

        /// <summary>
        /// This is synchronous because the value is read straight from the cached active venue,
        /// with no service call.
        /// </summary>
        [HttpGet("GetInterfaceUserID")]
        public int GetInterfaceUserID()
        {
            return BelraBex.SdlCache.ActiveVenue.InterfaceUserID;
        }

        /// <summary>
        /// Returns the conference calendar reservations for one day. The conference type, location
        /// and view selector are all passed through.
        /// </summary>
        [HttpGet("GetConfDayCalReservations")]
        public async Task<List<ConferenceCalenderReservation>> GetConfDayCalReservations(DateTime pDate, int pConfTypeID, int pLocationID, int pView)
        {
            var vResult = await BelraBex.CalendarClass.GetConfDayCalReservations(pDate, pConfTypeID, pLocationID, pView);
            return vResult;
        }

        /// <summary>
        /// This is synchronous: the conference room types come from the calendar class without
        /// awaiting.
        /// </summary>
        [HttpGet("GetConferenceRoomTypes")]
        public List<ConferenceRoomTypeStruct> GetConferenceRoomTypes()
        {
            var vResult = BelraBex.CalendarClass.GetConferenceRoomTypes();
            return vResult;
        }
        /// <summary>
        /// Returns the selling categories for one product, as the product service gives them.
        /// </summary>
        [HttpGet("GetProductSellingCategories")]
        public async Task<List<ProductSellingCategories>> GetProductSellingCategories(int pProductID)
        {
            var vStruct = await BelraBex.SdhProduct.GetProductSellingCategories(pProductID);
            return vStruct;
        }

        /// <summary>
        /// Answers whether the open-recipes service reports any active recipes.
        /// </summary>
        [HttpGet("CheckActiveRecipes")]
        public async Task<bool> CheckActiveRecipes()
        {
            var vResult = await BelraBex.SdlOpenRecipes.CheckActiveRecipes();
            return vResult;
        }

        /// <summary>
        /// Asks the open-recipes service which user ID applies to the recipe, given the calling
        /// user. It returns that ID unchanged.
        /// </summary>
        [HttpGet("GetOpenRecipeUserID")]
        public async Task<int> GetOpenRecipeUserID(int pRecipeID, int pActiveUserID)
        {
            var vResult = await BelraBex.SdlOpenRecipes.GetUserID(pRecipeID, pActiveUserID);
            return vResult;
        }

        /// <summary>
        /// Checks whether the recipe exists for the user. pResetToActive and the active user are
        /// passed on so the service can act on them during the check.
        /// </summary>
        [HttpGet("RecipeExist")]
        public async Task<bool> RecipeExist(int pRecipeID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            var vResult = await BelraBex.SdlOpenRecipes.RecipeExist(pRecipeID, pUserID, pResetToActive, pActiveUserID);
            return vResult;
        }

        /// <summary>
        /// The answer is always true once RemoveRecipe completes. If the call throws, the exception
        /// propagates instead of producing false.
        /// </summary>
        [HttpGet("RemoveRecipe")]
        public async Task<bool> RemoveRecipe(int pRecipeID, int pUserID)
        {
            // The removal is awaited so that the constant true is sent only after the service call
            // finishes.
            await BelraBex.SdlOpenRecipes.RemoveRecipe(pRecipeID, pUserID);
            return true;
        }

        //Rate Methods
        //--------------------
        [HttpGet("GetOpenRateUserID")]
        public async Task<int> GetOpenRateUserID(int pRateID, int pActiveUserID)
        {
            // This mirrors GetOpenRecipeUserID, but works against the open-rates service for a
            // rate ID.
            var vResult = await BelraBex.SdlOpenRates.GetUserID(pRateID, pActiveUserID);
            return vResult;
        }

        [HttpGet("RateExist")]
        public async Task<bool> RateExist(int pRateID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            // This mirrors RecipeExist for rates, with the same reset flag and active-user
            // arguments.
            var vResult = await BelraBex.SdlOpenRates.RateExist(pRateID, pUserID, pResetToActive, pActiveUserID);
            return vResult;
        }

        [HttpGet("RemoveRate")]
        public async Task<bool> RemoveRate(int pRateID, int pUserID)
        {
            // As with RemoveRecipe, true is returned after the awaited removal. Nothing from the
            // service decides the answer.
            await BelraBex.SdlOpenRates.RemoveRate(pRateID, pUserID);
            return true;
        }
        /// <summary>
        /// Lists sales products for a category and sub-category. pIncludeSubCategories is handed to
        /// the product service to decide how wide the list is.
        /// </summary>
        [HttpGet("GetSalesProducts")]
        public async Task<List<SalesProductsList>> GetSalesProducts(int pSalesCategoryID, int pSubCategoryID, bool pIncludeSubCategories)
        {
            var vStruct = await BelraBex.SdhProduct.GetSalesProducts(pSalesCategoryID, pSubCategoryID, pIncludeSubCategories);
            return vStruct;
        }

        [HttpGet("DoesSalesCategoryHaveSubCategoriesLinked")]
        public async Task<bool> DoesSalesCategoryHaveSubCategoriesLinked(int pSalesCategoryID)
        {
            // The bool from the product-type service is returned as the answer to whether
            // sub-categories are linked.
            var vStruct = await BelraBex.SdhProductType.DoesSalesCategoryHaveSubCategoriesLinked(pSalesCategoryID);
            return vStruct;
        }

        [HttpGet("GetLinkProductList")]
        public async Task<List<ProductsList>> GetLinkProductList(int pSalesCategoryID, int pSubCategoryID, int pFilterCategoryID, int pFilterSubCategoryID, string pSearchString, bool pViewSmaller)
        {
            // Builds the product list used for linking. All filter IDs, the search text and the
            // smaller-view flag go through unchanged.
            var vResult = await BelraBex.SdhProduct.GetLinkProductList(pSalesCategoryID, pSubCategoryID, pFilterCategoryID, pFilterSubCategoryID, pSearchString, pViewSmaller);
            return vResult;
        }

        [HttpGet("GetLinkSubCategoryList")]
        public async Task<List<ComboStruct>> GetLinkSubCategoryList(int pSalesCategoryID)
        {
            // The sub-categories come back as combo items for the given sales category.
            var vResult = await BelraBex.SdhProduct.GetLinkSubCategoryList(pSalesCategoryID);
            return vResult;
        }

        [HttpGet("GetAllocationAccount")]
        public async Task<AllocationAccountStruct> GetAllocationAccount(int pProductID, DateTime pArrivalDate)
        {
            // Resolves the allocation account for a product as of the arrival date.
            var vResult = await BelraBex.Allocation.GetAllocationAccount(pProductID, pArrivalDate);
            return vResult;
        }

        [HttpGet("LoadStockPlannerProducts")]
        public async Task<List<StockPlannerProduct>> LoadStockPlannerProducts(string pTerminalNo)
        {
            // Loads stock-planner products for the terminal number given as a string.
            var vResult = await BelraBex.StockPlanner.LoadProducts(pTerminalNo);
            return vResult;
        }

        [HttpGet("LoadPOSRateRules")]
        public async Task<List<SdlPOSRateRulesModel>> LoadPOSRateRules()
        {
            // Loads every POS rate rule, with no parameters.
            var vResult = await BelraBex.SdlPOSRateRules.Load();
            return vResult;
        }

        [HttpGet("LoadScaleSetupStruct")]
        public List<ScaleSetupListItem> LoadScaleSetupStruct()
        {
            // This is synchronous, since the product service builds the scale setup list without
            // awaiting.
            var vResult = BelraBex.SdhProduct.LoadScaleSetupStruct();
            return vResult;
        }

        [HttpGet("LoadStockOnHandListStruct")]
        public async Task<List<StockOnHandListItem>> LoadStockOnHandListStruct(int pStorageAreaID, int pCategoryID, int pSubCategoryID, string pSearchStr, bool pShowBulkProduct)
        {
            // Lists stock on hand for a storage area, category and sub-category. The search text
            // and bulk-product flag are applied by the product service.
            var vResult = await BelraBex.SdhProduct.LoadStockOnHandListStruct(pStorageAreaID, pCategoryID, pSubCategoryID, pSearchStr, pShowBulkProduct);
            return vResult;
        }

        [HttpGet("ReAllocateTransactionToDebtor")]
        public async Task<bool> ReAllocateTransactionToDebtor(int pTransactionID, int pAccountID, int pActiveUserID)
        {
            // Moves the transaction to the given debtor account on behalf of the active user. It
            // returns whatever bool the transaction service produces.
            var vResult = await BelraBex.SdhTransaction.ReAllocateTransactionToDebtor(pTransactionID, pAccountID, pActiveUserID);
            return vResult;
        }

        [HttpGet("LoadReportProductTypes")]
        public List<TypeStruct> LoadReportProductTypes(bool pIncludeConf)
        {
            // The product types for reports come from a static helper. pIncludeConf is passed
            // through to it.
            var vResult = HelperClass.LoadReportProductTypes(pIncludeConf);
            return vResult;
        }

        [HttpGet("LoadReportFavourites")]
        public async Task<List<ReportStruct>> LoadReportFavourites(int pUserID)
        {
            // LoadAll returns a wrapper object for the user. Only its ReportFavorites list is sent
            // back to the caller.
            var vReportFavoritesAll = await BelraBex.SdlReportFavorites.LoadAll(pUserID);
            return vReportFavoritesAll.ReportFavorites;
        }

        [HttpGet("GetReportsList")]
        public List<ReportInfo> GetReportsList(ShAppTypes pAppType, bool pInclude)
        {
            // This is a two-step selection: the full report list is built with pInclude first,
            // then the reports for pAppType are filtered out of it by FilterOutReports. Swapping
            // the order would leave nothing to filter.
            var vAvailableReports = ReportsList.GetReportsList(pInclude);
            return ReportsList.FilterOutReports(pAppType, vAvailableReports);
        }

        [HttpGet("GenerateDepositsOnHandReport")]
        public async Task<ReportModel> GenerateDepositsOnHandReport(DateTime pCloseDate, int pExportId)
        {
            // A fresh deposits-on-hand report object is created for each request.
            var vResult = new TorteBex.Accounting_Close_and_Post.DepositsonHand();
            return await vResult.DepositsOnHandReport(pCloseDate, pExportId);
        }

        [HttpGet("GenerateAllDebtorsReport")]
        public async Task<ReportModel> GenerateAllDebtorsReport(bool pExcludeDeposits, int pExportID, DateTime pCloseDate)
        {
            // Debtors reports share one class. The DebtorType argument picks the population, and
            // here it is All.
            var vResult = new TorteBex.Accounting_Close_and_Post.DebtorsReports();
            return await vResult.GetReport(TorteBex.Accounting_Close_and_Post.DebtorsReports.DebtorType.All, pExcludeDeposits, pExportID, pCloseDate);
        }

        [HttpGet("GenerateGuestDebtorsReport")]
        public async Task<ReportModel> GenerateGuestDebtorsReport(bool pExcludeDeposits, int pExportID, DateTime pCloseDate)
        {
            // This is the same debtors report class as the all-debtors endpoint, but the Guests
            // debtor type limits the report to guest debtors.
            var vResult = new TorteBex.Accounting_Close_and_Post.DebtorsReports();
            return await vResult.GetReport(TorteBex.Accounting_Close_and_Post.DebtorsReports.DebtorType.Guests, pExcludeDeposits, pExportID, pCloseDate);
        }

        [HttpGet("GenerateDisplayDetailTransactionsReport")]
        public async Task<ReportModel> GenerateDisplayDetailTransactionsReport(int pExportId, bool pGuestOnly, DateTime pCloseDate, decimal pOpenBal)
        {
            // The opening balance, guest-only flag and close date are forwarded to the
            // detail-transactions report.
            var vResult = new TorteBex.Accounting_Close_and_Post.DisplayDetailTransactions();
            return await vResult.DisplayDetailTransactionsReport(pExportId, pGuestOnly, pCloseDate, pOpenBal);
        }

        [HttpGet("GenerateSelectedCompanyReport")]
        public async Task<ReportModel> GenerateSelectedCompanyReport(int pExportId, bool pSummarise, DateTime pCloseDate, decimal pOpenBal, int pAccount)
        {
            // Builds the report for one company account, optionally summarised, using the close
            // date and opening balance.
            var vResult = new TorteBex.Accounting_Close_and_Post.SelectedCompany();
            return await vResult.SelectedCompanyReport(pExportId, pSummarise, pCloseDate, pOpenBal, pAccount);
        }

        [HttpGet("GenerateDepositsRecAndAppliedReport")]
        public async Task<ReportModel> GenerateDepositsRecAndAppliedReport(int pExportId, DateTime pCloseDate, decimal pOpenBal, DateTime pPrevCloseDate)
        {
            // Both the current and the previous close dates are passed on, along with the opening
            // balance.
            var vResult = new TorteBex.Accounting_Close_and_Post.DepositsReceivedAndApplied();
            return await vResult.DepositsReceivedAndAppliedReport(pExportId, pCloseDate, pOpenBal, pPrevCloseDate);
        }

        [HttpGet("GenerateDisplayAsPostedReport")]
        public async Task<ReportModel> GenerateDisplayAsPostedReport(int pExportId, bool pSummarise, bool pGuestOnly, DateTime pCloseDate, DateTime pPrevCloseDate, decimal pOpenBal)
        {
            // The display-as-posted report receives the summarise and guest-only flags plus both
            // close dates and the opening balance.
            var vResult = new TorteBex.Accounting_Close_and_Post.DisplayAsPosted();
            return await vResult.DisplayAsPostedReport(pExportId, pSummarise, pGuestOnly, pCloseDate, pPrevCloseDate, pOpenBal);
        }

        [HttpGet("GetCommissionsOutstandingReport")]
        public async Task<ReportModel> GetCommissionsOutstandingReport()
        {
            // Commission reports take no parameters. Each request builds a new report object.
            var vResult = new TorteBex.Companies.CommissionsOutstanding();
            return await vResult.GetCommissionsOutstandingReport();
        }

        [HttpGet("GetCommissionsPaidReport")]
        public async Task<ReportModel> GetCommissionsPaidReport()
        {
            var vResult = new TorteBex.Companies.CommissionsPaid();
            return await vResult.GetCommissionsPaidReport();
        }

        [HttpGet("GetAgentRatesReport")]
        public async Task<ReportModel> GetAgentRatesReport()
        {
            // The agent rates report is also built with no parameters.
            var vResult = new TorteBex.Companies.AgentRates();
            return await vResult.GetAgentRatesReport();
        }

        [HttpGet("LoadAgentAutoCancelSettings")] 
        public async Task<AgentAutoCancelReservationsStruct> LoadAgentAutoCancelSettings(int pAutoCancelID)
        {
            // Loads the agent auto-cancel settings for the given ID through the OnlinePortal type.
            // They are returned as the struct it produces.
            var vASettings = await OnlinePortal.LoadAgentAutoCancelSettings(pAutoCancelID);
            return vASettings;

        }
        [HttpGet("GetCompaniesPaymentsReceivedReport")]
        public async Task<ReportModel> GetCompaniesPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Covers payments received from companies between the two dates.
            var vResult = new TorteBex.Companies.PaymentsReceivedFromCompanies();
            return await vResult.GetCompaniesPaymentsReceivedReport(pStartDate, pEndDate);
        }

        [HttpGet("GetCancelledCompanyInvoicesReport")]
        public async Task<ReportModel> GetCancelledCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pDateFilter)
        {
            // pDateFilter is handed to the report class, which decides which invoice date the
            // range applies to.
            var vResult = new TorteBex.Companies.CancelledCompanyInvoices();
            return await vResult.GetCancelledCompanyInvoicesReport(pStartDate, pEndDate, pDateFilter);
        }

        [HttpGet("GetActiveCompanyInvoicesReport")]
        public async Task<ReportModel> GetActiveCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            // pByEffective is passed through to choose how the date range is applied to active
            // company invoices.
            var vResult = new TorteBex.Companies.ActiveCompanyInvoices();
            return await vResult.ActiveCompanyInvoicesReport(pStartDate, pEndDate, pByEffective);
        }

        [HttpGet("GetCommissionTransactionReport")]
        public async Task<ReportModel> GetCommissionTransactionReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            // The commission transactions report takes the same range and effective-date flag as
            // the active invoices report.
            var vResult = new TorteBex.Companies.CommissionTransactions();
            return await vResult.CommissionTransactionsReport(pStartDate, pEndDate, pByEffective);
        }

        [HttpGet("GetCompanyDepositsAppliedReport")]
        public async Task<ReportModel> GetCompanyDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Reports company deposits applied within the date range.
            var vResult = new TorteBex.Companies.CompanyDepositsApplied();
            return await vResult.CompanyDepositsAppliedReport(pStartDate, pEndDate);
        }

        [HttpGet("GetCompanyDepositsReceivedReport")]
        public async Task<ReportModel> GetCompanyDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Reports company deposits received within the date range.
            var vResult = new TorteBex.Companies.CompanyDepositsReceived();
            return await vResult.CompanyDepositsReceivedReport(pStartDate, pEndDate);
        }

        [HttpGet("GetUninvoicedTransCompaniesReport")]
        public async Task<ReportModel> GetUninvoicedTransCompaniesReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            // Each of the three flags, for charges, expenses and payments, is passed separately to
            // select which uninvoiced transaction kinds appear.
            var vResult = new TorteBex.Companies.UninvoicedTransactionCompany();
            return await vResult.UninvoicedTransactionCompanyReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
        }

        [HttpGet("GetCancelledFunctionsReport")]
        public async Task<ReportModel> GetCancelledFunctionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Reports cancelled functions in the date range.
            var vResult = new TorteBex.Conference.CancelledFunctions();
            return await vResult.GetCancelledFunctionsReport(pStartDate, pEndDate);
        }

        [HttpGet("GetSalesRevInvoiceCMSReport")]
        public async Task<ReportModel> GetSalesRevInvoiceCMSReport(DateTime pStartDate, DateTime pEndDate)
        {
            // SalesRevByInvoicesCMS serves both the CMS and RES endpoints. This one calls its CMS
            // method.
            var vResult = new TorteBex.Conference.SalesRevByInvoicesCMS();
            return await vResult.SalesRevByInvoicesCMSReport(pStartDate, pEndDate);
        }

        [HttpGet("GetSalesRevInvoiceRESReport")]
        public async Task<ReportModel> GetSalesRevInvoiceRESReport(DateTime pStartDate, DateTime pEndDate)
        {
            // This is the same class as the CMS endpoint, but calls SalesRevByInvoicesRESReport.
            var vResult = new TorteBex.Conference.SalesRevByInvoicesCMS();
            return await vResult.SalesRevByInvoicesRESReport(pStartDate, pEndDate);
        }

        [HttpGet("GetSalesRevenueRESReport")]
        public async Task<ReportModel> GetSalesRevenueRESReport(DateTime pStartDate, DateTime pEndDate, bool pInclConf)
        {
            // pInclConf is forwarded so the reservation sales revenue report can include
            // conference revenue.
            var vResult = new TorteBex.Conference.SalesRevRes();
            return await vResult.SalesRevResReport(pStartDate, pEndDate, pInclConf);
        }

        /// <summary>
        /// [FromQuery] binds the options object from the query string, so each of its properties is
        /// read from a query parameter of the same name.
        /// </summary>
        [HttpGet("GetFunctionByDayReport")]
        public async Task<ReportModel> GetFunctionByDayReport([FromQuery] FunctionsByDayReportOptions pOptions)
        {
            // The whole bound options object is handed to the functions-by-day report.
            var vResult = new TorteBex.Conference.FunctionsByDay();
            return await vResult.FunctionsByDayReport(pOptions);
        }

        [HttpGet("GetWeeklyFunctionSummaryReport")]
        public async Task<ReportModel> GetWeeklyFunctionSummaryReport(DateTime pStartDate, bool pInclOutOfService)
        {
            // The weekly summary takes only a start date and the out-of-service flag.
            var vResult = new TorteBex.Conference.WeeklyFunctionSummary();
            return await vResult.WeeklyFunctionSummaryReport(pStartDate, pInclOutOfService);
        }

        [HttpGet("GetFunctionsWithCreditBalancesReport")]
        public async Task<ReportModel> GetFunctionsWithCreditBalancesReport()
        {
            // Lists functions with credit balances and takes no parameters.
            var vResult = new TorteBex.Conference.FunctionsWithCreditBalances();
            return await vResult.FunctionsWithCreditBalancesReport();
        }

        [HttpGet("GetFunctionForecastReport")]
        public async Task<ReportModel> GetFunctionForecastReport(DateTime pStartDate, DateTime pEndDate, bool pOutOfService, int pSelectedStatus)
        {
            // pSelectedStatus is an integer status selector passed unchanged to the forecast
            // report.
            var vResult = new TorteBex.Conference.FunctionForecast();
            return await vResult.FunctionForecastReport(pStartDate, pEndDate, pOutOfService, pSelectedStatus);
        }

        [HttpGet("GetFunctionByCoordinatorReport")]
        public async Task<ReportModel> GetFunctionByCoordinatorReport(DateTime pStartDate, DateTime pEndDate, bool pInclOutOfService, int pEmployee)
        {
            // pEmployee picks the coordinator whose functions are reported in the range.
            var vResult = new TorteBex.Conference.FunctionsByCoordinator();
            return await vResult.FunctionsByCoordinatorReport(pStartDate, pEndDate, pInclOutOfService, pEmployee);
        }

        [HttpGet("GetFunctionByStatusReport")]
        public async Task<ReportModel> GetFunctionByStatusReport(DateTime pStartDate, DateTime pEndDate, bool pInclOutOfService, int pStatus)
        {
            // pStatus is passed unchanged, together with the range and the out-of-service flag.
            var vResult = new TorteBex.Conference.FunctionsByStatus();
            return await vResult.FunctionsByStatusReport(pStartDate, pEndDate, pInclOutOfService, pStatus);
        }

    }
}
