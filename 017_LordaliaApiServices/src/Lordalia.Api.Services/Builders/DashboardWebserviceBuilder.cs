/*
 * Wraps a set of dashboard data endpoints on a remote web API. Each public method builds a
 * relative endpoint path with a query string from its arguments and awaits _restClient.WebApiCall,
 * which turns the response into the requested type. Every DateTime argument is sent as yyyy-MM-dd
 * text, so any time-of-day part is dropped before it reaches the server. Most calls pass only a
 * path, while CompleteEmployeeTaskNotes and GetRevenueSummaryData also pass a body object with
 * Method.Post. The methods keep no results between calls and share only the injected fields, so
 * they can be called in any order.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using AutoMapper;
using System.Collections.Generic;
using System.Threading.Tasks;
using ComboStruct = Infrastructure.Common.Structs.ComboStruct;
using Lordalia.Api.Services.Communication;
using Infrastructure.Common.Enums;
using RestSharp;
using System;

namespace Lordalia.Api.Services.Builders
{
    public class DashboardWebserviceBuilder
    {
        private IMapper _mapper;
        /// <summary>
        /// Used by every method below; the endpoint strings carry no host, so resolving them to a
        /// full address is left to this wrapper.
        /// </summary>
        private ICommunicationWrapper _restClient;

        public DashboardWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// Both ends of the range go out as date-only text, so a start at 14:30 on some day is sent
        /// as just that day and the server sees whole days.
        /// </summary>
        public async Task<IList<ArrivalsDeparturesStruct>> GetArrivalsDeparturesSummary(DateTime pStartDate, DateTime pEndDate)
        {
            // The catch only rethrows with throw;, so any exception from WebApiCall reaches the
            // caller unchanged with its original stack trace; the same pattern repeats in every
            // method here.
            try
            {
                // The deserialised List is returned through the IList return type without being
                // copied or wrapped.
                return await _restClient.WebApiCall<List<ArrivalsDeparturesStruct>>($"GetArrivalDeparturesDashboardSummary?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only a start date is sent; this endpoint receives no end bound from this method.
        /// </summary>
        public async Task<IList<ProductsNoCostPrice>> GetProductsNoCostPrice(DateTime pStartDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductsNoCostPrice>>($"GetProductsNoCostPrice?pStartDate={pStartDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<SdlNoteModel>> GetOutOfDateNotes(DateTime pStartDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlNoteModel>>($"GetOutOfDateNotes?pStartDate={pStartDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pUserID and pTypeID are interpolated as plain integers, so user 7 with type 2 produces
        /// pUserID=7&amp;pTypeID=2 ahead of the date.
        /// </summary>
        public async Task<IList<EmployeeTaskNotes>> GetEmployeeTaskNotes(int pUserID, int pTypeID, DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<EmployeeTaskNotes>>($"GetAllEmployeeTaskNotes?pUserID={pUserID}&pTypeID={pTypeID}&pDate={pDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Calls the same GetAllEmployeeTaskNotes endpoint as GetEmployeeTaskNotes, but fixes the
        /// type to NoteEntityStatusTypes.Open and the date to DateTime.MinValue, so the caller
        /// supplies only the user.
        /// </summary>
        public async Task<IList<EmployeeTaskNotes>> GetOwnTaskNotes(int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<List<EmployeeTaskNotes>>($"GetAllEmployeeTaskNotes?pUserID={pUserID}&pTypeID={NoteEntityStatusTypes.Open}&pDate={DateTime.MinValue.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<EmployeeTasksStruct>> GetTaskNotes(DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<EmployeeTasksStruct>>($"GetEmployeeTaskNotesDashboardSummary?pDate={pDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The endpoint name has no query string; pData travels as the POST body and the bool the
        /// server returns is passed straight back.
        /// </summary>
        public async Task<bool> CompleteEmployeeTaskNotes(CompleteEmployeeTaskNotesParams pData)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CompleteEmployeeTaskNotes", pData,Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// The three bool flags are interpolated with bool.ToString, which yields True or False, so
        /// the query reads like
        /// pInclActiveOut=True&amp;pInclInHouse=False&amp;pInclCheckedOut=True.
        /// </summary>
        public async Task<IList<UnInvoicedCheckedOutReservations>> GetUnInvoicedCheckedOutResers(DateTime pStartDate, bool pInclActiveOut, bool pInclInHouse, bool pInclCheckedOut)
        {
            try
            {
                return await _restClient.WebApiCall<List<UnInvoicedCheckedOutReservations>>($"GetUnInvoicedCheckedOutResersDataTable?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pInclActiveOut={pInclActiveOut}&pInclInHouse={pInclInHouse}&pInclCheckedOut={pInclCheckedOut}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pReservationStatus is sent as its integer value after the date range.
        /// </summary>
        public async Task<IList<UnprocessedConfirmedProvisional>> GetUnprocessedProvisionalConfirmed(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            try
            {
                return await _restClient.WebApiCall<List<UnprocessedConfirmedProvisional>>($"GetUnprocessedProvisionalConfirmedDataTable?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pReservationStatus={pReservationStatus}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<AllReservationsStruct>> GetAllReservations(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<AllReservationsStruct>>($"GetAllReservationsDashboardSummary?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pResType goes first in the query, ahead of the two dates.
        /// </summary>
        public async Task<IList<ReservationsBreakdownModel>> GetReservationsBreakdownData(int pResType, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<ReservationsBreakdownModel>>($"GetReservationsBreakdownDashboardData?pResType={pResType}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Returns a single model rather than a list, and pIncludeCompTypes is always sent as true,
        /// so callers cannot switch it off through this method.
        /// </summary>
        public async Task<IncomeAnalysisModel> GetIncomeAnalysis(int pDayEndID,DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<IncomeAnalysisModel>($"GetIncomeAnalysisDashboardData?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pIncludeCompTypes=true&pDayEndID={pDayEndID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same parameters as GetIncomeAnalysis except that no pIncludeCompTypes flag is sent.
        /// </summary>
        public async Task<DashboardIncomeAnalysisStockModel> GetIncomeAnalysisStock(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<DashboardIncomeAnalysisStockModel>($"GetIncomeAnalysisStockDashboardData?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pDayEndID={pDayEndID}");
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// The pProductTypeID argument is sent under the query key pProductType, and
        /// pIncludeCommission as True or False.
        /// </summary>
        public async Task<DashboardRevenueModel> GetRevenueSummary(int pProductTypeID, bool pIncludeCommission, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<DashboardRevenueModel>($"GetRevenueReportDashboardData?pProductType={pProductTypeID}&pIncludeCommission={pIncludeCommission}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The list of product type IDs is sent as the POST body while pGross and the date range
        /// stay in the query string, so any number of IDs can go in one call without lengthening
        /// the URL.
        /// </summary>
        public async Task<DashboardRevenueModel> GetRevenueSummaryData(List<int> pProductTypeID, bool pGross, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<DashboardRevenueModel>($"GetRevenueSummaryReportDashboardData?pGross={pGross}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", pProductTypeID,Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Takes no arguments; the query always asks for active room types only through
        /// pOnlyActive=true.
        /// </summary>
        public async Task<List<ComboStruct>> GetRoomTypesSelection()
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>($"GetRoomTypesSelection?pOnlyActive=true");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<DepositAnalysisStruct>> GetDepositAnalysis(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<DepositAnalysisStruct>>($"GetDepositAnalysisDashboardSummary?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pDayEndID={pDayEndID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> GetCurrencySymbol()
        {
            try
            {
                // If WebApiCall yields null, the null-coalescing operator substitutes "R", so a
                // call that throws no exception never returns null.
                return await _restClient.WebApiCall<string>($"GetCurrencySymbol")??"R";
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the same day-end ID and date range as GetCashFlowDetails, which adds
        /// pPaymentTypeID at the end of its query.
        /// </summary>
        public async Task<List<CashFlowChartData>> GetCashFlowSummary(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<CashFlowChartData>>($"GetCashFlowSummary?pDayEndID={pDayEndID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<CashFlowPayemnt>> GetCashFlowDetails(int pDayEndID, int pPaymentTypeID,  DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<CashFlowPayemnt>>($"GetCashFlowDetails?pDayEndID={pDayEndID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pPaymentTypeID={pPaymentTypeID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// No parameters; the request is just the endpoint name.
        /// </summary>
        public async Task<List<SdlUserModel>> GetSuperUsers()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlUserModel>>($"GetSuperUsers");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A single date is sent; no range is involved.
        /// </summary>
        public async Task<List<SdhRateNameModel>> GetExpiryRates(DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhRateNameModel>>($"GetExpiryRates?pDate={pDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<ActiveOutReservations>> GetActiveOutReservations(DateTime pStartDate, DateTime pEndDate) 
        {
            try
            {
                return await _restClient.WebApiCall<List<ActiveOutReservations>>($"GetActiveOutReservations?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one ManagementAlerts object for the whole range rather than a list.
        /// </summary>
        public async Task<ManagementAlerts> GetManagementAlerts(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<ManagementAlerts>($"GetDashboardManagementAlerts?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        public async Task<List<OccupancyAnalysisModel>> GetOccupancyAnalysis(DateTime pStartDate, DateTime pEndDate)
        { 
            try
            {
                return await _restClient.WebApiCall<List<OccupancyAnalysisModel>>($"GetOccupancyAnalysisDashboardData?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<IncompleteStockTakes>> GetIncompleteStockTakes(DateTime pDate)
        {
            try
            {
                // Interpolating the literal {false} gives False, so this query always carries
                // pDoCount=False; only the date varies.
                return await _restClient.WebApiCall<List<IncompleteStockTakes>>($"GetIncompleteStockTakes?pDoCount={false}&pDate={pDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// No parameters; the endpoint name alone makes the request.
        /// </summary>
        public async Task<List<DashboardItem>> LoadAllDashboardItems()
        {
            try
            {
                return await _restClient.WebApiCall<List<DashboardItem>>($"LoadAllDashboardItems");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<UnAllocatedPayExp>> GetUnAllocatedPaymentsExpenses(DateTime pStartDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<UnAllocatedPayExp>>($"GetUnAllocatedPaymentsExpenses?pStartDate={pStartDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the date range is sent; any filtering on balances is left to the endpoint.
        /// </summary>
        public async Task<List<zeroAccomReservations>> GetZeroAccomBalanceReservations(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<zeroAccomReservations>>($"GetZeroAccomBalanceReservations?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pTypeID leads the query and the two dates follow it.
        /// </summary>
        public async Task<List<BookingAnalysisModel>> GetBookingAnalysis(int pTypeID,DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<BookingAnalysisModel>>($"GetBookingAnalysis?pTypeID={pTypeID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// pTypeID and pID are appended after the date range as plain integers.
        /// </summary>
        public async Task<List<ReservationDetails>> GetReservationDetails(DateTime pStartDate, DateTime pEndDate,int pTypeID, int pID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ReservationDetails>>($"GetReservationDetails?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pTypeID={pTypeID}&pID={pID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<BookingAnalysisCount>> GetBookingAnalysisCount(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<BookingAnalysisCount>>($"GetBookingAnalysisCount?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}");
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// No parameters; the list comes back exactly as the endpoint returns it.
        /// </summary>
        public async Task<List<DayEndInfo>> GetDashboardDayEnds()
        {
            try
            {
                return await _restClient.WebApiCall<List<DayEndInfo>>($"GetDashboardDayEnds");
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// pIsGeneral is sent as True or False after the day-end ID and dates.
        /// </summary>
        public async Task<DashStatsModel> GetDashboardStats(int pDayEndID, DateTime pStartDate, DateTime pEndDate, bool pIsGeneral)
        {
            try
            {
                return await _restClient.WebApiCall<DashStatsModel>($"GetDashboardStats?pDayEndID={pDayEndID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pIsGeneral={pIsGeneral}");
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Both type IDs go out as integers, with pPeriodTypeID last in the query.
        /// </summary>
        public async Task<List<ProjectedTypesModel>> GetProjectedTypes(int pTypeID, DateTime pStartDate, DateTime pEndDate,int pPeriodTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProjectedTypesModel>>($"GetProjectedTypes?pTypeID={pTypeID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pPeriodTypeID={pPeriodTypeID}");
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
