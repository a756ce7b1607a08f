/*
 * Serves dashboard data over HTTP under the "dashboard" route prefix, with every action gated by
 * LordaliaAuthorize. Each action except the last calls getWebService, forwards its bound
 * parameters unchanged to the matching DashboardWebserviceBuilder method, and returns the awaited
 * result as the response body. getWebService looks up the current session venue's API path in
 * database configuration and passes it to the injected factory delegate, which produces the
 * communication wrapper the builder talks through. Config builder, wrapper and service builder are
 * rebuilt on every request, so the injected dependencies are the only state shared between
 * actions. CompleteEmployeeTaskNotes repeats that construction inline rather than calling
 * getWebService.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Controllers.WebServices.Dashboard
{
    /// <summary>
    /// With ApiController, a complex-type parameter such as CompleteEmployeeTaskNotesParams is
    /// bound from the request body, and invalid model state yields an automatic 400 before the
    /// action runs.
    /// </summary>
    [ApiController]
    [Route("dashboard")]
    public class DashboardController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Takes the HTTP client factory, a base API path and a venue ID, and returns the wrapper
        /// used for outbound calls; it is invoked once per getWebService call.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Handed to DatabaseConfigManagerBuilder on each request so the venue's configured URLs
        /// can be read.
        /// </summary>
        private IDataFactory _context;

        /// <summary>
        /// Every dependency comes from dependency injection, so the delegate must be registered in
        /// the container under exactly this Func signature for the controller to be created.
        /// </summary>
        public DashboardController(IMapper mapper,
            Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Builds a fresh service builder for the venue held in the current Session; nothing is
        /// cached, so no builder or wrapper state carries over from one request to the next.
        /// </summary>
        private DashboardWebserviceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder configManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            // Only the first entry returned by GetUrls is used, so the venue needs at least one
            // URL configured. For venue 5, GetUrls(5)[0].ApiPath becomes the wrapper's base path
            // and 5 is passed to the factory as the venue ID.
            var urlWrapper = _restClientFactory(_httpClientFactory,
                configManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0].ApiPath, Session.SessionLordaliaVenueID);

            DashboardWebserviceBuilder webService = new DashboardWebserviceBuilder(_mapper, urlWrapper);
            return webService;
        }

        /// <summary>
        /// Routes are relative to the controller prefix, so this action answers GET
        /// dashboard/GetDashboardDayEnds; the route name, not the method name, decides the URL.
        /// </summary>
        [Route("GetDashboardDayEnds")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DayEndInfo>> GetDashboardDayEnds()
        {
            // Takes no parameters; the venue reaches the builder only through the session lookup
            // in getWebService.
            var data = await getWebService().GetDashboardDayEnds();
            return data;
        }

        /// <summary>
        /// Simple parameters bind from the query string by their exact names, e.g.
        /// ?pDayEndID=3&amp;pIsGeneral=true together with pStartDate and pEndDate.
        /// </summary>
        [Route("GetDashboardStats")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DashStatsModel> GetDashboardStats(int pDayEndID, DateTime pStartDate, DateTime pEndDate,
            bool pIsGeneral)
        {
            var data = await getWebService().GetDashboardStats(pDayEndID, pStartDate, pEndDate, pIsGeneral);
            return data;
        }

        /// <summary>
        /// The method name and the route differ, so clients must call
        /// dashboard/arrivalsDeparturesSummary.
        /// </summary>
        [Route("arrivalsDeparturesSummary")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<ArrivalsDeparturesStruct>> GetArrivalsDeparturesChartData(DateTime pStartDate,
            DateTime pEndDate)
        {
            var data = await getWebService().GetArrivalsDeparturesSummary(pStartDate, pEndDate);
            return data;
        }

        [Route("allReservationsSummary")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<AllReservationsStruct>> GetAllReservationsChartData(DateTime pStartDate,
            DateTime pEndDate)
        {
            var data = await getWebService().GetAllReservations(pStartDate, pEndDate);
            return data;
        }

        /// <summary>
        /// pResType is passed through untouched; how each value is interpreted is left to the
        /// builder.
        /// </summary>
        [Route("reservationsBreakDown")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<ReservationsBreakdownModel>> GetReservationsBreakdownData(int pResType,
            DateTime pStartDate, DateTime pEndDate)
        {
            var data = await getWebService().GetReservationsBreakdownData(pResType, pStartDate, pEndDate);
            return data;
        }

        /// <summary>
        /// This action and incomeAnalysisStock take the same three arguments but call different
        /// builder methods and return different models.
        /// </summary>
        [Route("incomeAnalysis")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IncomeAnalysisModel> GetIncomeAnalysisData(int pDayEndID, DateTime pStartDate,
            DateTime pEndDate)
        {
            var data = await getWebService().GetIncomeAnalysis(pDayEndID, pStartDate, pEndDate);
            return data;
        }

        [Route("incomeAnalysisStock")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DashboardIncomeAnalysisStockModel> GetIncomeAnalysisStockData(int pDayEndID,
            DateTime pStartDate, DateTime pEndDate)
        {
            var data = await getWebService().GetIncomeAnalysisStock(pDayEndID, pStartDate, pEndDate);
            return data;
        }

        /// <summary>
        /// The only POST action besides CompleteEmployeeTaskNotes; it accepts a list of product
        /// type IDs and a gross flag, unlike getRoomTypes, which takes a single ID.
        /// </summary>
        [Route("revenueData")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<DashboardRevenueModel> GetRevenueSummaryData(List<int> pProductTypeID, bool pGross,
            DateTime pStartDate, DateTime pEndDate)
        {
            var data = await getWebService().GetRevenueSummaryData(pProductTypeID, pGross, pStartDate, pEndDate);
            return data;
        }

        /// <summary>
        /// Despite its route name, this action returns a DashboardRevenueModel from
        /// GetRevenueSummary for one product type, sending pIncludeCommission in the boolean slot
        /// that revenueData fills with pGross.
        /// </summary>
        [Route("getRoomTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DashboardRevenueModel> GetRoomTypes(int pProductTypeID, bool pIncludeCommission,
            DateTime pStartDate, DateTime pEndDate)
        {
            var data = await getWebService().GetRevenueSummary(pProductTypeID, pIncludeCommission, pStartDate, pEndDate);
            return data;
        }

        [Route("depositAnalysis")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<DepositAnalysisStruct>> getDepositAnalysisChartData(int pDayEndID, DateTime pStartDate,
            DateTime pEndDate)
        {
            var data = await getWebService().GetDepositAnalysis(pDayEndID, pStartDate, pEndDate);
            return data;
        }

        /// <summary>
        /// pUserID, pTypeID and pDate are forwarded exactly as received from the query string; the
        /// action itself applies no filtering.
        /// </summary>
        [Route("EmployeeTasks")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<EmployeeTaskNotes>> getNotesTableData(int pUserID, int pTypeID, DateTime pDate)
        {
            var data = await getWebService().GetEmployeeTaskNotes(pUserID, pTypeID, pDate);
            return data;
        }

        /// <summary>
        /// Selects notes only by the pUserID argument; the date and type parameters used by
        /// EmployeeTasks are not involved here.
        /// </summary>
        [Route("OwnTaskNotes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<EmployeeTaskNotes>> getOwnTaskNotes(int pUserID)
        {
            var data = await getWebService().GetOwnTaskNotes(pUserID);
            return data;
        }

        [Route("Tasks")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<EmployeeTasksStruct>> getNotesChartData(DateTime pDate)
        {
            var data = await getWebService().GetTaskNotes(pDate);
            return data;
        }

        /// <summary>
        /// The three boolean flags are forwarded in the same order as declared, so reordering
        /// parameters here would silently swap their meaning in the builder call.
        /// </summary>
        [Route("UnInvoicedCheckedOutReservations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<UnInvoicedCheckedOutReservations>> GetUnInvoicedCheckedOutResers(DateTime pStartDate,
            bool pInclActiveOut, bool pInclInHouse, bool pInclCheckedOut)
        {
            var data = await getWebService().GetUnInvoicedCheckedOutResers(pStartDate, pInclActiveOut, pInclInHouse,
                pInclCheckedOut);
            return data;
        }

        /// <summary>
        /// pReservationStatus is an integer code handed straight to the builder.
        /// </summary>
        [Route("UnprocessedProvisionalConfirmed")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<UnprocessedConfirmedProvisional>> GetUnprocessedProvisionalConfirmed(DateTime pStartDate,
            DateTime pEndDate, int pReservationStatus)
        {
            var data =
                await getWebService().GetUnprocessedProvisionalConfirmed(pStartDate, pEndDate, pReservationStatus);
            return data;
        }

        [Route("ProductsNoCostPrice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<ProductsNoCostPrice>> GetProductsNoCostPrice(DateTime pStartDate)
        {
            var data = await getWebService().GetProductsNoCostPrice(pStartDate);
            return data;
        }

        [Route("OutOfDateNotes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<SdlNoteModel>> GetOutOfDateNotes(DateTime pStartDate)
        {
            var data = await getWebService().GetOutOfDateNotes(pStartDate);
            return data;
        }

        /// <summary>
        /// Because the action returns a plain string, ASP.NET Core's string formatter normally
        /// writes it as text/plain rather than as a JSON-quoted value.
        /// </summary>
        [Route("getCurrencySymbol")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetCurrencySymbol()
        {
            var data = await getWebService().GetCurrencySymbol();
            return data;
        }

        /// <summary>
        /// Summary and details share pDayEndID and the date range; the details action adds
        /// pPaymentTypeID to narrow the result.
        /// </summary>
        [Route("getCashFlowSummary")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<CashFlowChartData>> GetCashFlowSummary(int pDayEndID, DateTime pStartDate,
            DateTime pEndDate)
        {
            var data = await getWebService().GetCashFlowSummary(pDayEndID, pStartDate, pEndDate);
            return data;
        }

        [Route("getCashFlowDetails")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<CashFlowPayemnt>> GetCashFlowDetails(int pDayEndID, int pPaymentTypeID,
            DateTime pStartDate, DateTime pEndDate)
        {
            var data = await getWebService().GetCashFlowDetails(pDayEndID, pPaymentTypeID, pStartDate, pEndDate);
            return data;
        }

        /// <summary>
        /// Returns one ManagementAlerts object rather than a list, so the response body is a single
        /// JSON object.
        /// </summary>
        [Route("managementAlerts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ManagementAlerts> GetManagementAlerts(DateTime pStartDate, DateTime pEndDate)
        {
            var data = await getWebService().GetManagementAlerts(pStartDate, pEndDate);
            return data;
        }

        [Route("occupancyAnalysis")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<OccupancyAnalysisModel>> GetOccupancyAnalysis(DateTime pStartDate, DateTime pEndDate)
        {
            var data = await getWebService().GetOccupancyAnalysis(pStartDate, pEndDate);
            return data;
        }

        [Route("GetSuperUsers")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlUserModel>> GetSuperUsers()
        {
            var data = await getWebService().GetSuperUsers();
            return data;
        }

        [Route("GetExpiryRates")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhRateNameModel>> GetExpiryRates(DateTime pDate)
        {
            var data = await getWebService().GetExpiryRates(pDate);
            return data;
        }

        /// <summary>
        /// The route decides the URL, so the doubled letter in the method name does not appear in
        /// the endpoint path.
        /// </summary>
        [Route("GetActiveOutReservations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ActiveOutReservations>> GetActiveOutReservationss(DateTime pStartDate,
            DateTime pEndDate)
        {
            var data = await getWebService().GetActiveOutReservations(pStartDate, pEndDate);
            return data;
        }

        [Route("GetIncompleteStockTakes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<IncompleteStockTakes>> GetIncompleteStockTakes(DateTime pDate)
        {
            var data = await getWebService().GetIncompleteStockTakes(pDate);
            return data;
        }

        [Route("GetUnAllocatedPaymentsExpenses")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<UnAllocatedPayExp>> GetUnAllocatedPaymentsExpenses(DateTime pStartDate)
        {
            var data = await getWebService().GetUnAllocatedPaymentsExpenses(pStartDate);
            return data;
        }

        [Route("GetZeroAccomBalanceReservations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<zeroAccomReservations>> GetZeroAccomBalanceReservations(DateTime pStartDate,
            DateTime pEndDate)
        {
            var data = await getWebService().GetZeroAccomBalanceReservations(pStartDate, pEndDate);
            return data;
        }

        /// <summary>
        /// GetBookingAnalysis and GetReservationDetails both take a type ID; the details action
        /// also needs pID to pick a single item within that type.
        /// </summary>
        [Route("GetBookingAnalysis")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<BookingAnalysisModel>> GetBookingAnalysis(int pTypeID, DateTime pStartDate,
            DateTime pEndDate)
        {
            var data = await getWebService().GetBookingAnalysis(pTypeID, pStartDate, pEndDate);
            return data;
        }

        [Route("GetReservationDetails")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ReservationDetails>> GetReservationDetails(DateTime pStartDate, DateTime pEndDate,
            int pTypeID, int pID)
        {
            var data = await getWebService().GetReservationDetails(pStartDate, pEndDate, pTypeID, pID);
            return data;
        }

        [Route("GetBookingAnalysisCount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<BookingAnalysisCount>> GetBookingAnalysisCount(DateTime pStartDate, DateTime pEndDate)
        {
            var data = await getWebService().GetBookingAnalysisCount(pStartDate, pEndDate);
            return data;
        }

        /// <summary>
        /// Like GetDashboardDayEnds and GetSuperUsers, it takes no arguments and depends only on
        /// the session venue.
        /// </summary>
        [Route("loadAllDashboardItems")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DashboardItem>> LoadAllDashboardItems()
        {
            var data = await getWebService().LoadAllDashboardItems();
            return data;
        }

        /// <summary>
        /// pPeriodTypeID is forwarded last to match the builder method's parameter order.
        /// </summary>
        [Route("GetProjectedTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ProjectedTypesModel>> GetProjectedTypes(int pTypeID, DateTime pStartDate,
            DateTime pEndDate, int pPeriodTypeID)
        {
            var data = await getWebService().GetProjectedTypes(pTypeID, pStartDate, pEndDate, pPeriodTypeID);
            return data;
        }

        [Route("getRoomTypesSelection")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ComboStruct>> GetRoomTypesSelection()
        {
            var data = await getWebService().GetRoomTypesSelection();
            return data;
        }

        /// <summary>
        /// The request body supplies the parameters object; the boolean returned by the builder
        /// becomes the response body.
        /// </summary>
        [Route("CompleteEmployeeTaskNotes")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> CompleteEmployeeTaskNotes(CompleteEmployeeTaskNotesParams pData)
        {
            // Repeats the getWebService lookup step by step, so a change to venue URL resolution
            // has to be made in both places.
            IDatabaseConfigManagerBuilder configManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            var urlWrapper = _restClientFactory(_httpClientFactory,
                configManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0].ApiPath, Session.SessionLordaliaVenueID);

            DashboardWebserviceBuilder webService = new DashboardWebserviceBuilder(_mapper, urlWrapper);
            // The completion call runs on its own builder instance constructed over the same
            // urlWrapper.
            var data =
                await new DashboardWebserviceBuilder(_mapper, urlWrapper)
                    .CompleteEmployeeTaskNotes(pData);
            return data;
        }
    }
}
