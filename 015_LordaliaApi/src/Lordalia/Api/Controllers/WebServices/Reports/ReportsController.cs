/*
 * Serves the reporting HTTP API under the reports route. Each action reads its arguments from the
 * query string or the JSON body, gets a new ReportsWebServiceBuilder from GetWebService, and
 * awaits the matching builder call with those arguments. GetWebService looks up the API path of
 * the session's current venue and asks the injected factory delegate for a communication wrapper
 * bound to that path and venue. It pairs that wrapper with the mapper, so a new wrapper and
 * builder are made on every request. Model actions return the builder's result unchanged, and
 * export actions wrap the returned bytes in a file download. Only ConvertReportToExcel turns
 * failures into status codes.
 */
namespace Lordalia.Api.Controllers.WebServices.Reports;

using Api.Attributes;
using Api.Services.Builders;
using Api.Services.Communication;
using AutoMapper;
using Domain.Interfaces;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
// using Infrastructure.Common.Models.SQLGeneration; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;

/// <summary>
/// ApiController binding applies to every action. Dates, numbers, flags and strings come from the
/// query string under their exact parameter names. Lists and other complex parameters are read from
/// the JSON body, so an action may have at most one such parameter. A value that cannot be parsed,
/// such as text sent for an int, makes the framework answer 400 before the action runs. The reports
/// prefix joins each action's Route, giving paths like
/// reports/GetCRMReport?pStartDate=...&amp;pEndDate=..., so renaming a parameter changes the query
/// key clients must send.
/// </summary>
[ApiController]
[Route("reports")]
public class ReportsController : _BaseController
{
    /// <summary>
    /// Passed into every ReportsWebServiceBuilder that GetWebService creates; the controller never
    /// maps anything itself.
    /// </summary>
    private IMapper _mapper;
    /// <summary>
    /// Turns the HTTP client factory, a venue's API path and that venue's ID into the communication
    /// wrapper the builder is given. GetWebService calls it once per request, so every wrapper is
    /// tied to whichever venue the session holds at that moment.
    /// </summary>
    private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
    /// <summary>
    /// Only handed on to _restClientFactory; the controller makes no HTTP calls of its own.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Used only to build the DatabaseConfigManagerBuilder that resolves the venue's API path in
    /// GetWebService.
    /// </summary>
    private IDataFactory _context;

    /// <summary>
    /// All four arguments come from the dependency container. The Func delegate type is not
    /// supplied by the container by default, so it must be registered with exactly these three
    /// parameter types, or controller activation fails. Nothing is validated or called here; the
    /// work starts in GetWebService.
    /// </summary>
    public ReportsController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
    {
        _mapper = mapper;
        _restClientFactory = restClientFactory;
        _httpClientFactory = httpClientFactory;
        _context = context;
    }

    /// <summary>
    /// Runs at the start of every action. It resolves the venue's API path, creates a communication
    /// wrapper for that venue and returns a builder holding the wrapper and the mapper. Because
    /// nothing is cached, a different venue ID in the session takes effect on the very next
    /// request.
    /// </summary>
    private ReportsWebServiceBuilder GetWebService()
    {
        var managerBuilder = new DatabaseConfigManagerBuilder(_context);
        // Only the first entry returned for the session venue ID is used; its ApiPath is what the
        // wrapper is built with.
        var managerVenueInfo = managerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
        // The same venue ID goes to the delegate as to the lookup, so the wrapper and the path it
        // was given refer to one venue.
        var restService = _restClientFactory(_httpClientFactory, managerVenueInfo.ApiPath, Session.SessionLordaliaVenueID);
        // A fresh builder per call; the controller neither caches nor disposes it or the wrapper.
        return new ReportsWebServiceBuilder(_mapper, restService);
    }

    /// <summary>
    /// GET with pStartDate, pEndDate and pByEffective in the query. The builder's boolean becomes a
    /// bare true or false JSON body, and exceptions from the builder are not caught here.
    /// </summary>
    [Route("GenerateDetailedAccountInvoices")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> GenerateDetailedAccountInvoices(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
    {
        var toReturn = await GetWebService().GenerateDetailedAccountInvoices(pStartDate, pEndDate, pByEffective);
        return toReturn;
    }

    /// <summary>
    /// pIncludeConf is the only query value, and the TypeStruct list comes back exactly as the
    /// builder built it.
    /// </summary>
    [Route("LoadReportProductTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<TypeStruct>> LoadReportProductTypes(bool pIncludeConf)
    {
        var toReturn = await GetWebService().LoadReportProductTypes(pIncludeConf);
        return toReturn;
    }

    /// <summary>
    /// POST whose favourites list is read from the JSON body while pUserID stays in the query
    /// string. The caller receives the list the builder returns, not the one it posted.
    /// </summary>
    [Route("SaveFavourites")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<List<ReportStruct>> SaveFavourites(List<ReportStruct> pFavourites, int pUserID)
    {
        var toReturn = await GetWebService().SaveFavourites(pFavourites, pUserID);
        return toReturn;
    }

    /// <summary>
    /// pUserID from the query is the only input; which favourites come back is decided entirely by
    /// the builder.
    /// </summary>
    [Route("GetFavouriteReports")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ReportStruct>> GetFavouriteReports(int pUserID)
    {
        var toReturn = await GetWebService().GetFavouriteReports(pUserID);
        return toReturn;
    }

    /// <summary>
    /// pAppType and pInclude are forwarded untouched, and the ReportInfo list is returned as
    /// produced.
    /// </summary>
    [Route("GetAllReportsList")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ReportInfo>> GetAllReportsList(ShAppTypes pAppType, bool pInclude)
    {
        var toReturn = await GetWebService().GetAllReportsList(pAppType, pInclude);
        return toReturn;
    }

    /// <summary>
    /// The route is testReport rather than the method name, so clients POST to reports/testReport
    /// with no arguments. Renaming the C# method leaves that URL unchanged.
    /// </summary>
    [Route("testReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetBirthdaysAnniversariesTestReport()
    {
        var toReturn = await GetWebService().GetBirthdaysAnniversariesTestReport();
        return toReturn;
    }

    /// <summary>
    /// Excel export whose ReportExportRequest comes from the JSON body. It is the only action that
    /// catches builder failures and maps them to its own status codes and messages, so the client
    /// gets a short text instead of the framework's error handling.
    /// </summary>
    [Route("ConvertReportToExcel")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> ConvertReportToExcel(ReportExportRequest pRequest)
    {
        try
        {
            var bytes = await GetWebService().ConvertReportToExcel(pRequest);
            // On success the bytes go out as an xlsx download named report.xlsx with the full
            // spreadsheet content type.
            return File(bytes, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "report.xlsx");
        }
        catch (Exception ex)
        {
            // A failure whose message is JSON carrying Code 410 is treated as an expired report:
            // the client gets status 410 and is asked to regenerate the report before exporting
            // again.
            if (IsReportExpired(ex))
            {
                return StatusCode(410, "Report expired. Please regenerate the report and export again.");
            }

            // Every other failure, including exceptions whose message is not JSON at all, becomes
            // 502 with a generic text; no exception details reach the client.
            return StatusCode(502, "Report export failed. Please try again or contact Lordalia Support.");
        }
    }

    /// <summary>
    /// Checks whether an exception message is a JSON object whose Code is 410 by parsing the whole
    /// message. Examples: a message of {"Code":410} gives true. {"Code":500}, or an object without
    /// Code, gives false. Plain text such as a timeout message cannot be parsed and also gives
    /// false.
    /// </summary>
    private static bool IsReportExpired(Exception pEx)
    {
        try
        {
            var json = Newtonsoft.Json.Linq.JObject.Parse(pEx.Message);
            // When Code is absent, Value<int?> yields null, and null compared with 410 is false. A
            // Code that cannot be read as an int raises an exception instead, which ends in the
            // catch.
            var code = json.Value<int?>("Code");
            return code == 410;
        }
        catch
        {
            // Catching every exception keeps this check from hiding the original failure: any
            // parse or conversion problem simply counts as not expired, so the caller falls
            // through to 502.
            return false;
        }
    }


    /// <summary>
    /// The ReportModel posted in the body is handed to the builder for export. The download is
    /// always named fileName.xlsx, with the application/vnd.openxmlformats content type.
    /// </summary>
    [Route("ExportMonthEnd")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> ExportMonthEnd(ReportModel pSelected)
    {
        var bytes = await GetWebService().ExportMonthEnd(pSelected);
        return File(bytes, "application/vnd.openxmlformats", "fileName.xlsx");
    }

    /// <summary>
    /// All five options arrive in the query string even though this is a POST. The bytes come back
    /// as a fixed .zip name with a generic binary content type.
    /// </summary>
    [Route("ExportToPastel")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> ExportToPastel(int pPastelExportID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter, bool pIsDayEnd)
    {
        var bytes = await GetWebService().ExportToPastel(pPastelExportID, pSummarise, pGroupAccounts, pMonthEndFilter, pIsDayEnd);
        return File(bytes, "application/octet-stream", "PastelExport.zip");
    }

    /// <summary>
    /// Despite the variable name, the awaited value is the OnlineReportInfo list, returned as JSON
    /// rather than as a file.
    /// </summary>
    [Route("GetOnlineReports")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<OnlineReportInfo>> GetOnlineReports()
    {
        var bytes = await GetWebService().GetOnlineReports();
        return bytes;
    }

    /// <summary>
    /// A GET that forwards pFilename from the query to the builder for deletion and returns its
    /// boolean. The name is not checked or altered here.
    /// </summary>
    [Route("DeleteOnlineReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> DeleteOnlineReport(string pFilename)
    {
        var bytes = await GetWebService().DeleteOnlineReport(pFilename);
        return bytes;
    }

    /// <summary>
    /// pFilename is used twice: to fetch the stored report, and as the download name, so the client
    /// saves the file under the name it requested.
    /// </summary>
    [Route("ExportOnlineReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> ExportOnlineReport(string pFilename)
    {
        var bytes = await GetWebService().ExportOnlineReport(pFilename);
        return File(bytes, "application/octet-stream", pFilename);
    }

    /// <summary>
    /// pAccountingExportID from the query is the only input; the builder's bytes come back as a zip
    /// download.
    /// </summary>
    [Route("PostToPastel")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> PostToPastel(int pAccountingExportID)
    {
        var bytes = await GetWebService().PostToPastel(pAccountingExportID);
        return File(bytes, "application/octet-stream", "AccountingPastelExport.zip");
    }

    /// <summary>
    /// Like the action above but also forwards pAccountingType. Both share the same fixed download
    /// name, so clients cannot tell the two files apart by name.
    /// </summary>
    [Route("PostToPastelSummary")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> PostToPastelSummary(int pAccountingExportID, int pAccountingType)
    {
        var bytes = await GetWebService().PostToPastelSummary(pAccountingExportID, pAccountingType);
        return File(bytes, "application/octet-stream", "AccountingPastelExport.zip");
    }

    /// <summary>
    /// The route and method say Get while the builder method is GenerateDepositsOnHandReport.
    /// pCloseDate and pExportId are forwarded in that order.
    /// </summary>
    [Route("GetDepositsOnHandReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDepositsOnHandReport(DateTime pCloseDate, int pExportId)
    {
        var toReturn = await GetWebService().GenerateDepositsOnHandReport(pCloseDate, pExportId);
        return toReturn;
    }

    /// <summary>
    /// pExcludeDeposits comes first, then pExportID and pCloseDate, the same order the builder's
    /// GenerateAllDebtorsReport receives them.
    /// </summary>
    [Route("GetAllDebtorsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAllDebtorsReport(bool pExcludeDeposits, int pExportID, DateTime pCloseDate)
    {
        var toReturn = await GetWebService().GenerateAllDebtorsReport(pExcludeDeposits, pExportID, pCloseDate);
        return toReturn;
    }

    /// <summary>
    /// Same three query inputs as the all-debtors action, routed to GenerateGuestDebtorsReport
    /// instead.
    /// </summary>
    [Route("GetGuestDebtorsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGuestDebtorsReport(bool pExcludeDeposits, int pExportID, DateTime pCloseDate)
    {
        var toReturn = await GetWebService().GenerateGuestDebtorsReport(pExcludeDeposits, pExportID, pCloseDate);
        return toReturn;
    }

    /// <summary>
    /// pOpenBal is a decimal read from the query string, where values are parsed with the invariant
    /// culture. A balance must therefore use a dot separator, e.g. 1500.75; a comma form fails
    /// binding with 400.
    /// </summary>
    [Route("GetDisplayDetailTransactionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDisplayDetailTransactionsReport(int pExportId, bool pGuestOnly, DateTime pCloseDate, decimal pOpenBal)
    {
        var toReturn = await GetWebService().GenerateDisplayDetailTransactionsReport(pExportId, pGuestOnly, pCloseDate, pOpenBal);
        return toReturn;
    }

    /// <summary>
    /// pAccount is forwarded last, after pOpenBal; the controller attaches no meaning to any of the
    /// five values.
    /// </summary>
    [Route("GetSelectedCompanyReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSelectedCompanyReport(int pExportId, bool pSummarise, DateTime pCloseDate, decimal pOpenBal, int pAccount)
    {
        var toReturn = await GetWebService().GenerateSelectedCompanyReport(pExportId, pSummarise, pCloseDate, pOpenBal, pAccount);
        return toReturn;
    }

    /// <summary>
    /// Needs two close dates, pCloseDate and pPrevCloseDate, with the opening balance between them.
    /// The controller does not check that one precedes the other.
    /// </summary>
    [Route("GetDepositsRecAndAppliedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDepositsRecAndAppliedReport(int pExportId, DateTime pCloseDate, decimal pOpenBal, DateTime pPrevCloseDate)
    {
        var toReturn = await GetWebService().GenerateDepositsRecAndAppliedReport(pExportId, pCloseDate, pOpenBal, pPrevCloseDate);
        return toReturn;
    }

    /// <summary>
    /// Six inputs. Here pPrevCloseDate precedes pOpenBal, unlike the previous action where the
    /// balance sits between the two dates, so the call sites are not interchangeable.
    /// </summary>
    [Route("GetDisplayAsPostedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDisplayAsPostedReport(int pExportId, bool pSummarise, bool pGuestOnly, DateTime pCloseDate, DateTime pPrevCloseDate, decimal pOpenBal)
    {
        var toReturn = await GetWebService().GenerateDisplayAsPostedReport(pExportId, pSummarise, pGuestOnly, pCloseDate, pPrevCloseDate, pOpenBal);
        return toReturn;
    }

    /// <summary>
    /// Shares its route with the GET overload below, and the HTTP verb selects which one runs. This
    /// POST reads pReconID from the query and the printing data from the body.
    /// </summary>
    [Route("DownloadDetailExport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> DownloadDetailExport(int pReconID, DetailExportPrintingData pDetailExportPrintingData)
    {
        var bytes = await GetWebService().DownloadDetailExport(pReconID, pDetailExportPrintingData);
        return File(bytes, "application/vnd.openxmlformats", "fileName.xlsx");
    }

    /// <summary>
    /// GET overload taking four query values, including the start and end recon IDs. Its
    /// AccountingType parameter has no p prefix, so AccountingType is the exact query key.
    /// </summary>
    [Route("DownloadDetailExport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<IActionResult> DownloadDetailExport(int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
    {
        var bytes = await GetWebService().DownloadDetailExport(pStartReconID, pReconID, AccountingType, pDisplayRevCentres);
        return File(bytes, "application/vnd.openxmlformats", "fileName.xlsx");
    }

    /// <summary>
    /// The route SummaryExport returns a ReportModel rather than a file; it comes from
    /// GenerateSummaryExportReport, given the recon range and the accounting type and
    /// revenue-centre options.
    /// </summary>
    [Route("SummaryExport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> SummaryExport(int pFromReconID, int pReconID, ReportAccountingType pReportAccountingType, bool pDisplayRevCentres)
    {
        var toReturn = await GetWebService().GenerateSummaryExportReport(pFromReconID, pReconID, pReportAccountingType, pDisplayRevCentres);
        return toReturn;
    }

    /// <summary>
    /// No inputs: the only context is the session venue picked up inside GetWebService.
    /// </summary>
    [Route("GetCommissionsOutstandingReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCommissionsOutstandingReport()
    {
        var toReturn = await GetWebService().GetCommissionsOutstandingReport();
        return toReturn;
    }

    /// <summary>
    /// Parameterless companion of the outstanding commissions action, reading paid commissions
    /// instead.
    /// </summary>
    [Route("GetCommissionsPaidReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCommissionsPaidReport()
    {
        var toReturn = await GetWebService().GetCommissionsPaidReport();
        return toReturn;
    }
    
    /// <summary>
    /// POST because the product type list is read from the body; the flag and both dates stay in
    /// the query. Arguments are forwarded in the controller's own order.
    /// </summary>
    [Route("GetTopTourOperatorReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTopTourOperatorReport(bool pIncludeCompTypes, DateTime pStartDate, DateTime pEndDate, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GetTopTourOperatorReport( pIncludeCompTypes,  pStartDate,  pEndDate, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// The date range is forwarded as is, with no check that the start precedes the end.
    /// </summary>
    [Route("GetCompaniesPaymentsReceivedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCompaniesPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetCompaniesPaymentsReceivedReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pDateFilter is an int forwarded unchanged; the controller gives its values no meaning.
    /// </summary>
    [Route("GetCancelledCompanyInvoicesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCancelledCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pDateFilter)
    {
        var toReturn = await GetWebService().GetCancelledCompanyInvoicesReport(pStartDate, pEndDate, pDateFilter);
        return toReturn;
    }

    /// <summary>
    /// pByEffective follows the date range, the same shape as GenerateDetailedAccountInvoices at
    /// the top.
    /// </summary>
    [Route("GetActiveCompanyInvoicesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetActiveCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
    {
        var toReturn = await GetWebService().GetActiveCompanyInvoicesReport(pStartDate, pEndDate, pByEffective);
        return toReturn;
    }

    /// <summary>
    /// Same query shape as the active company invoices action, routed to
    /// GetCommissionTransactionReport.
    /// </summary>
    [Route("GetCommissionTransactionReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCommissionTransactionReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
    {
        var toReturn = await GetWebService().GetCommissionTransactionReport(pStartDate, pEndDate, pByEffective);
        return toReturn;
    }

    /// <summary>
    /// A report with no inputs at all, so every request for the same venue asks the builder the
    /// same thing.
    /// </summary>
    [Route("GetAgentRatesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAgentRatesReport()
    {
        var toReturn = await GetWebService().GetAgentRatesReport();
        return toReturn;
    }

    /// <summary>
    /// The two dates go straight to the applied company deposits report.
    /// </summary>
    [Route("GetCompanyDepositsAppliedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCompanyDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetCompanyDepositsAppliedReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Received-deposits counterpart of the action above, with the same two dates.
    /// </summary>
    [Route("GetCompanyDepositsReceivedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCompanyDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetCompanyDepositsReceivedReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Three inclusion flags follow the dates, in the order pCharges, pExpenses, pPayments. The
    /// same pattern recurs in the other uninvoiced transaction actions below.
    /// </summary>
    [Route("GetUninvoicedTransCompaniesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetUninvoicedTransCompaniesReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
    {
        var toReturn = await GetWebService().GetUninvoicedTransCompaniesReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
        return toReturn;
    }

    /// <summary>
    /// Cancelled functions for the date range, with no further options.
    /// </summary>
    [Route("GetCancelledFunctionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCancelledFunctionsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetCancelledFunctionsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pOutOfService precedes pSelectedStatus, and both follow the dates.
    /// </summary>
    [Route("GetFunctionForecastReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetFunctionForecastReport(DateTime pStartDate, DateTime pEndDate, bool pOutOfService, int pSelectedStatus)
    {
        var toReturn = await GetWebService().GetFunctionForecastReport(pStartDate, pEndDate, pOutOfService, pSelectedStatus);
        return toReturn;
    }

    /// <summary>
    /// pEmployee is the fourth query value, after the out-of-service flag.
    /// </summary>
    [Route("GetFunctionByCoordinatorReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetFunctionByCoordinatorReport(DateTime pStartDate, DateTime pEndDate, bool pInclOutOfService, int pEmployee)
    {
        var toReturn = await GetWebService().GetFunctionByCoordinatorReport(pStartDate, pEndDate, pInclOutOfService, pEmployee);
        return toReturn;
    }

    /// <summary>
    /// Mirrors the coordinator action, with pStatus taking the place of pEmployee.
    /// </summary>
    [Route("GetFunctionByStatusReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetFunctionByStatusReport(DateTime pStartDate, DateTime pEndDate, bool pInclOutOfService, int pStatus)
    {
        var toReturn = await GetWebService().GetFunctionByStatusReport(pStartDate, pEndDate, pInclOutOfService, pStatus);
        return toReturn;
    }

    /// <summary>
    /// Six query values forwarded in declaration order, ending with pFilterByDateCreated.
    /// </summary>
    [Route("GetGoodsReceivedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGoodsReceivedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, bool pLordaliaVariance, int pEmployee, bool pFilterByDateCreated)
    {
        var toReturn = await GetWebService().GetGoodsReceivedReport(pStartDate, pEndDate, pByDate, pLordaliaVariance, pEmployee, pFilterByDateCreated);
        return toReturn;
    }

    /// <summary>
    /// pOrderNumber is a string from the query, passed through without trimming or checks.
    /// </summary>
    [Route("GetSelectedGoodsReceivedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSelectedGoodsReceivedReport(string pOrderNumber)
    {
        var toReturn = await GetWebService().GetSelectedGoodsReceivedReport(pOrderNumber);
        return toReturn;
    }

    /// <summary>
    /// Four query inputs: the two dates, the pByDate flag and the pEmployee int.
    /// </summary>
    [Route("GetGoodsReturnedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGoodsReturnedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, int pEmployee)
    {
        var toReturn = await GetWebService().GetGoodsReturnedReport(pStartDate, pEndDate, pByDate, pEmployee);
        return toReturn;
    }

    /// <summary>
    /// pActiveUserID and pStoreOnline have no defaults here, unlike the actions further down that
    /// declare pStoreOnline = false.
    /// </summary>
    [Route("GetPricelistReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPricelistReport(int pRateID, bool pStockOnHandOnly, bool pRecalculate, int pActiveUserID, bool pStoreOnline)
    {
        var toReturn = await GetWebService().GetPricelistReport(pRateID, pStockOnHandOnly, pRecalculate, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// The date range plus pEmployee.
    /// </summary>
    [Route("GetIssuedStockReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIssuedStockReport(DateTime pStartDate, DateTime pEndDate, int pEmployee)
    {
        var toReturn = await GetWebService().GetIssuedStockReport(pStartDate, pEndDate, pEmployee);
        return toReturn;
    }

    /// <summary>
    /// Identified by pIssueDate together with pIssueUserID, rather than by a single numeric key.
    /// </summary>
    [Route("GetSelectedIssuedStockReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSelectedIssuedStockReport(DateTime pIssueDate, int pIssueUserID)
    {
        var toReturn = await GetWebService().GetSelectedIssuedStockReport(pIssueDate, pIssueUserID);
        return toReturn;
    }

    /// <summary>
    /// Takes one start date and the out-of-service flag; any end of the period is left to the
    /// builder.
    /// </summary>
    [Route("GetFunctionByDayReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetFunctionByDayReport(DateTime pStartDate, bool pInclOutOfService)
    {
        var toReturn = await GetWebService().GetFunctionByDayReport(pStartDate, pInclOutOfService);
        return toReturn;
    }

    /// <summary>
    /// Same two inputs as the by-day action, sent to GetWeeklyFunctionSummaryReport.
    /// </summary>
    [Route("GetWeeklyFunctionSummaryReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetWeeklyFunctionSummaryReport(DateTime pStartDate, bool pInclOutOfService)
    {
        var toReturn = await GetWebService().GetWeeklyFunctionSummaryReport(pStartDate, pInclOutOfService);
        return toReturn;
    }

    /// <summary>
    /// Parameterless.
    /// </summary>
    [Route("GetFunctionsWithCreditBalancesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetFunctionsWithCreditBalancesReport()
    {
        var toReturn = await GetWebService().GetFunctionsWithCreditBalancesReport();
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetSalesRevInvoiceCMSReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSalesRevInvoiceCMSReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetSalesRevInvoiceCMSReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Adds pInclConf after the date range.
    /// </summary>
    [Route("GetSalesRevenueRESReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSalesRevenueRESReport(DateTime pStartDate, DateTime pEndDate, bool pInclConf)
    {
        var toReturn = await GetWebService().GetSalesRevenueRESReport(pStartDate, pEndDate, pInclConf);
        return toReturn;
    }

    /// <summary>
    /// Date range only, sent to GetSalesRevInvoiceRESReport.
    /// </summary>
    [Route("GetSalesRevInvoiceRESReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSalesRevInvoiceRESReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetSalesRevInvoiceRESReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// POST because the ReservationByStruct is read from the body; the dates and pIsAltDisplay come
    /// from the query.
    /// </summary>
    [Route("GetTotalRevenueCMSReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTotalRevenueCMSReport(DateTime pStartDate, DateTime pEndDate, bool pIsAltDisplay, ReservationByStruct pReservationByStruct)
    {
        var toReturn = await GetWebService().GetTotalRevenueCMSReport(pStartDate, pEndDate, pIsAltDisplay, pReservationByStruct);
        return toReturn;
    }

    /// <summary>
    /// pActiveVenueID is read from the query and passed explicitly, separately from the session
    /// venue that GetWebService uses to choose the endpoint. The AccountsReportModel comes from the
    /// body.
    /// </summary>
    [Route("GetAccountsReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAccountsReport(DateTime pStartDate, DateTime pEndDate, int pActiveVenueID, AccountsReportModel pParams)
    {
        var toReturn = await GetWebService().GetAccountsReport(pStartDate, pEndDate, pActiveVenueID, pParams);
        return toReturn;
    }

    /// <summary>
    /// Dates from the query, and ContactReportModel from the body.
    /// </summary>
    [Route("GetContactReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetContactReport(DateTime pStartDate, DateTime pEndDate, ContactReportModel pParams)
    {
        var toReturn = await GetWebService().GetContactReport(pStartDate, pEndDate, pParams);
        return toReturn;
    }

    /// <summary>
    /// pSelectedViewOption is an int forwarded last; the builder method is
    /// GenerateBirthdayAnniversaryReport.
    /// </summary>
    [Route("GetBirthdayAnniversaryReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetBirthdayAnniversaryReport(DateTime pStartDate, DateTime pEndDate, bool pBirthday, bool pAnniversary, int pSelectedViewOption)
    {
        var toReturn = await GetWebService().GenerateBirthdayAnniversaryReport(pStartDate, pEndDate, pBirthday, pAnniversary, pSelectedViewOption);
        return toReturn;
    }

    /// <summary>
    /// Only the date range is sent.
    /// </summary>
    [Route("GetCRMReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCRMReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetCRMReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Eight query values, a start date followed by seven flags, forwarded by position to
    /// GenerateAgedAnalReport. Adding or reordering a flag has to be matched on the builder side.
    /// </summary>
    [Route("GetAgedAnalReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAgedAnalReport(DateTime pStartDate, bool pExcludeDeposits, bool pInclRetainCredit, bool pInclExpenses, bool pAll, bool pGuestOnly, bool pCompaniesOnly, bool pIncludeUnInvoicedTrans)
    {
        var toReturn = await GetWebService().GenerateAgedAnalReport(pStartDate, pExcludeDeposits, pInclRetainCredit, pInclExpenses, pAll, pGuestOnly, pCompaniesOnly, pIncludeUnInvoicedTrans);
        return toReturn;
    }

    /// <summary>
    /// Custom variant taking the same inputs minus pIncludeUnInvoicedTrans, so seven values in all.
    /// </summary>
    [Route("GetAgedAnalCustomReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAgedAnalCustomReport(DateTime pStartDate, bool pExcludeDeposits, bool pInclRetainCredit, bool pInclExpenses, bool pAll, bool pGuestOnly, bool pCompaniesOnly)
    {
        var toReturn = await GetWebService().GetAgedAnalCustomReport(pStartDate, pExcludeDeposits, pInclRetainCredit, pInclExpenses, pAll, pGuestOnly, pCompaniesOnly);
        return toReturn;
    }

    /// <summary>
    /// Ten query values: two dates, six flags, then pBookedBy and pRefunds as ints.
    /// </summary>
    [Route("GetRefundsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRefundsReport(DateTime pStartDate, DateTime pEndDate, bool pProcessed, bool pUnprocessed, bool pAll, bool pAccount, bool pCompany, bool pGuest, int pBookedBy, int pRefunds)
    {
        var toReturn = await GetWebService().GetRefundsReport(pStartDate, pEndDate, pProcessed, pUnprocessed, pAll, pAccount, pCompany, pGuest, pBookedBy, pRefunds);
        return toReturn;
    }

    /// <summary>
    /// Takes no inputs.
    /// </summary>
    [Route("GetRetainedCreditsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRetainedCreditsReport()
    {
        var toReturn = await GetWebService().GetRetainedCreditsReport();
        return toReturn;
    }

    /// <summary>
    /// No parameters; the builder decides the period.
    /// </summary>
    [Route("GetActiveOutUninvoicedTransReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetActiveOutUninvoicedTransReport()
    {
        var toReturn = await GetWebService().GetActiveOutUninvoicedTransReport();
        return toReturn;
    }

    /// <summary>
    /// No inputs are read from the request.
    /// </summary>
    [Route("GetDebtorsCreditBalanceReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDebtorsCreditBalanceReport()
    {
        var toReturn = await GetWebService().GetDebtorsCreditBalanceReport();
        return toReturn;
    }

    /// <summary>
    /// Takes only pStartDate.
    /// </summary>
    [Route("GetPatronAccountsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPatronAccountsReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetPatronAccountsReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Custom counterpart of the patron accounts action, with the same single date.
    /// </summary>
    [Route("GetPatronAccountsCustomReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPatronAccountsCustomReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetPatronAccountsCustomReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Same charges, expenses and payments flags as the company uninvoiced action, applied to all
    /// transactions.
    /// </summary>
    [Route("GetAllUninvoicedTransactionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAllUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
    {
        var toReturn = await GetWebService().GetAllUninvoicedTransactionsReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
        return toReturn;
    }

    /// <summary>
    /// The date range is the only input.
    /// </summary>
    [Route("GetAllocatedRetainCreditReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAllocatedRetainCreditReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetAllocatedRetainCreditReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Guest version of the uninvoiced transactions call, with identical inputs.
    /// </summary>
    [Route("GetGuestUninvoicedTransactionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGuestUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
    {
        var toReturn = await GetWebService().GetGuestUninvoicedTransactionsReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
        return toReturn;
    }

    /// <summary>
    /// No dates: pBookedBy followed by four flags, the last being pInclContact.
    /// </summary>
    [Route("GetAgedAnalysisInvoicesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAgedAnalysisInvoicesReport(int pBookedBy, bool pAll, bool pGuest, bool pCompany, bool pInclContact)
    {
        var toReturn = await GetWebService().GetAgedAnalysisInvoicesReport(pBookedBy, pAll, pGuest, pCompany, pInclContact);
        return toReturn;
    }

    /// <summary>
    /// Single date, handed to GenerateCreditBalancesReport.
    /// </summary>
    [Route("GetCreditBalancesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCreditBalancesReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GenerateCreditBalancesReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Single date, handed to GenerateDebtorsBasedTransactionsReport.
    /// </summary>
    [Route("GetDebtorsBasedTransactionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDebtorsBasedTransactionsReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GenerateDebtorsBasedTransactionsReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// The action and builder method share the name; pReconID is the only input.
    /// </summary>
    [Route("GenerateDebtorsClosingBalanceReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateDebtorsClosingBalanceReport(int pReconID)
    {
        var toReturn = await GetWebService().GenerateDebtorsClosingBalanceReport(pReconID);
        return toReturn;
    }

    /// <summary>
    /// In-house counterpart of the debtors closing balance action, also keyed by pReconID.
    /// </summary>
    [Route("GenerateInHouseClosingBalanceReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateInHouseClosingBalanceReport(int pReconID)
    {
        var toReturn = await GetWebService().GenerateInHouseClosingBalanceReport(pReconID);
        return toReturn;
    }

    /// <summary>
    /// The route and method use Get while the builder call is GenerateStaffAccountsReport.
    /// </summary>
    [Route("GetStaffAccountsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetStaffAccountsReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GenerateStaffAccountsReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Custom staff accounts variant with the same single date.
    /// </summary>
    [Route("GetStaffAccountsCustomReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetStaffAccountsCustomReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetStaffAccountsCustomReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// The range goes to GenerateDepositsReceivedAndAppliedReport.
    /// </summary>
    [Route("GetDepositsReceivedAndAppliedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDepositsReceivedAndAppliedReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateDepositsReceivedAndAppliedReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pAll, pOutstanding and pArrivingIn are sent as given; the controller does not enforce that
    /// only one of them is set.
    /// </summary>
    [Route("GetDepositsOutstandingReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDepositsOutstandingReport(DateTime pStartDate, bool pAll, bool pOutstanding, bool pArrivingIn)
    {
        var toReturn = await GetWebService().GenerateDepositsOutstandingReport(pStartDate, pAll, pOutstanding, pArrivingIn);
        return toReturn;
    }

    /// <summary>
    /// One date selects the month-end period handed to the builder.
    /// </summary>
    [Route("GetDepositsOnHandAtMonthEndReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDepositsOnHandAtMonthEndReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GenerateDepositsOnHandAtMonthEndReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Same single date as the month-end on-hand action, sent to
    /// GetDepositsOnHandAtMonthEndExclRefundsReport.
    /// </summary>
    [Route("GetDepositsOnHandAtMonthEndExclRefundsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDepositsOnHandAtMonthEndExclRefundsReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetDepositsOnHandAtMonthEndExclRefundsReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Single date.
    /// </summary>
    [Route("GetDepositsHeldReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDepositsHeldReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetDepositsHeldReport(pStartDate);
        return toReturn;
    }
    
    /// <summary>
    /// POST with the ArrivalDepartStruct in the body; the dates and the three flags come from the
    /// query.
    /// </summary>
    [Route("GetArrivalsAndDeparturesReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetArrivalsAndDeparturesReport(DateTime pStartDate, DateTime pEndDate, bool pArrival, bool pDeparture, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
    {
        var toReturn = await GetWebService().GenerateArrivalsAndDeparturesReport(pStartDate, pEndDate, pArrival, pDeparture, pCheckResStatus, pArrivalDepartStruct);
        return toReturn;
    }
    
    /// <summary>
    /// Seven query values and one body object. pGroupFolio sits after the struct in the signature
    /// but is still an int read from the query.
    /// </summary>
    [Route("GetRoomingListReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRoomingListReport(DateTime pStartDate, bool pArrival, bool pDeparture, bool pRoomingList, bool pAvailableProducts, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct, int pGroupFolio)
    {
        var toReturn = await GetWebService().GenerateRoomingListReport(pStartDate, pArrival, pDeparture, pRoomingList, pAvailableProducts, pCheckResStatus, pArrivalDepartStruct, pGroupFolio);
        return toReturn;
    }
    
    /// <summary>
    /// Same inputs as the arrivals and departures action, sent to the group variant.
    /// </summary>
    [Route("GetGroupArrivalsAndDeparturesReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGroupArrivalsAndDeparturesReport(DateTime pStartDate, DateTime pEndDate, bool pArrival, bool pDeparture, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
    {
        var toReturn = await GetWebService().GenerateGroupArrivalsAndDeparturesReport(pStartDate, pEndDate, pArrival, pDeparture, pCheckResStatus, pArrivalDepartStruct);
        return toReturn;
    }

    /// <summary>
    /// pFilter is a single flag after the dates.
    /// </summary>
    [Route("GetBookingsAndCancellationsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetBookingsAndCancellationsReport(DateTime pStartDate, DateTime pEndDate, bool pFilter)
    {
        var toReturn = await GetWebService().GenerateBookingsAndCancellationsReport(pStartDate, pEndDate, pFilter);
        return toReturn;
    }

    /// <summary>
    /// Date range to GenerateCateringForecastReport.
    /// </summary>
    [Route("GetCateringForecastReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCateringForecastReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateCateringForecastReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Takes a third date, pHighlightDate, plus the pHighlightDiff and pAvailable flags.
    /// </summary>
    [Route("GetAvailabilityByProductTypeReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAvailabilityByProductTypeReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff, bool pAvailable)
    {
        var toReturn = await GetWebService().GetAvailabilityByProductTypeReport(pStartDate, pEndDate, pHighlightDate, pHighlightDiff, pAvailable);
        return toReturn;
    }

    /// <summary>
    /// Like the product type availability action, but without pAvailable.
    /// </summary>
    [Route("GetAvailabilityByProductReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAvailabilityByProductReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff)
    {
        var toReturn = await GetWebService().GetAvailabilityByProductReport(pStartDate, pEndDate, pHighlightDate, pHighlightDiff);
        return toReturn;
    }

    /// <summary>
    /// Dates to GenerateQuoteEmailsReport.
    /// </summary>
    [Route("GetQuoteEmailsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetQuoteEmailsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateQuoteEmailsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pExclude follows the dates.
    /// </summary>
    [Route("GetReservationByProductType")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByProductType(DateTime pStartDate, DateTime pEndDate, bool pExclude)
    {
        var toReturn = await GetWebService().GetReservationByProductType(pStartDate, pEndDate, pExclude);
        return toReturn;
    }

    /// <summary>
    /// The body carries the product type list while the start date stays in the query.
    /// </summary>
    [Route("GetRoomingListCustom1Report")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRoomingListCustom1Report(DateTime pStartDate, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GetRoomingListCustom1Report(pStartDate, pProductTypes);
        return toReturn;
    }
    
    /// <summary>
    /// Same inputs as the custom 1 rooming list, sent to the summarised variant.
    /// </summary>
    [Route("GetRoomingListSummarisedReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRoomingListSummarisedReport(DateTime pStartDate, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GetRoomingListSummarisedReport(pStartDate, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// GET with only a start date, unlike the POST custom 1 variant, which also needs product
    /// types.
    /// </summary>
    [Route("GetRoomingListCustom2Report")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRoomingListCustom2Report(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetRoomingListCustom2Report(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Range to GenerateGroupPaxListReport.
    /// </summary>
    [Route("GetGroupPaxListReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateGroupPaxListReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pInactive follows the range.
    /// </summary>
    [Route("GetQuotesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetQuotesReport(DateTime pStartDate, DateTime pEndDate, bool pInactive)
    {
        var toReturn = await GetWebService().GenerateQuotesReport(pStartDate, pEndDate, pInactive);
        return toReturn;
    }

    /// <summary>
    /// pEmployeeID, then the four flags pNewRes, pNewTrans, pCancelledRes and pCancelledTrans,
    /// forwarded in that order.
    /// </summary>
    [Route("GetUserTrackingReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetUserTrackingReport(DateTime pStartDate, DateTime pEndDate, int pEmployeeID, bool pNewRes, bool pNewTrans, bool pCancelledRes, bool pCancelledTrans)
    {
        var toReturn = await GetWebService().GenerateUserTrackingReport(pStartDate, pEndDate, pEmployeeID, pNewRes, pNewTrans, pCancelledRes, pCancelledTrans);
        return toReturn;
    }

    /// <summary>
    /// The flag order here is pResStatus, pArrivals, pDepartures, which differs from the arrivals
    /// and departures POST, where the status flag comes last.
    /// </summary>
    [Route("GetArrivalsDeparturesCustomReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetArrivalsDeparturesCustomReport(DateTime pStartDate, DateTime pEndDate, bool pResStatus, bool pArrivals, bool pDepartures)
    {
        var toReturn = await GetWebService().GenerateArrivalsDeparturesCustomReport(pStartDate, pEndDate, pResStatus, pArrivals, pDepartures);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetGuestOnlineCommentsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateGuestOnlineCommentsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Date range to GenerateSMSReport.
    /// </summary>
    [Route("GetSMSReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSMSReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateSMSReport(pStartDate, pEndDate);
        return toReturn;
    }
    
    /// <summary>
    /// The only action with explicit FromQuery. The dates would bind from the query anyway as
    /// simple types, but the attribute makes that plain beside the list of product type IDs read
    /// from the body.
    /// </summary>
    [Route("GetPaxListReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPaxListReport(List<int> pProductTypeIDs, [FromQuery] DateTime pStartDate, [FromQuery] DateTime pEndDate)
    {
        // Arguments are reordered, so the builder receives the dates before the ID list, although
        // the action declares the list first.
        var toReturn = await GetWebService().GetPaxListReport(pStartDate, pEndDate, pProductTypeIDs);
        return toReturn;
    }

    /// <summary>
    /// pDetailed follows the range.
    /// </summary>
    [Route("GetMealPlanReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetMealPlanReport(DateTime pStartDate, DateTime pEndDate, bool pDetailed)
    {
        var toReturn = await GetWebService().GenerateMealPlanReport(pStartDate, pEndDate, pDetailed);
        return toReturn;
    }

    /// <summary>
    /// pTranDate and pResDate are passed as given; nothing here requires exactly one of them to be
    /// true.
    /// </summary>
    [Route("GetMealPlanReportCustomLayout1")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetMealPlanReportCustomLayout1(DateTime pStartDate, DateTime pEndDate, bool pTranDate, bool pResDate)
    {
        var toReturn = await GetWebService().GenerateMealPlanCustomLayout1Report(pStartDate, pEndDate, pTranDate, pResDate);
        return toReturn;
    }

    /// <summary>
    /// One date and five flags. The next three housekeeping actions take identical inputs and
    /// differ only in the builder method they call.
    /// </summary>
    [Route("GetHousekeepDetailedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetHousekeepDetailedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
    {
        var toReturn = await GetWebService().GenerateHousekeepDetailedReport(pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
        return toReturn;
    }

    /// <summary>
    /// Custom housekeeping variant with the same six inputs.
    /// </summary>
    [Route("GetHousekeepDetailedCustomReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetHousekeepDetailedCustomReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
    {
        var toReturn = await GetWebService().GenerateHousekeepDetailedCustomReport(pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
        return toReturn;
    }

    /// <summary>
    /// Remarks variant; the builder method orders the words differently, as
    /// GenerateDetailedHouseKeepingRemarksReport.
    /// </summary>
    [Route("GetHousekeepDetailedRemarksReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetHousekeepDetailedRemarksReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
    {
        var toReturn = await GetWebService().GenerateDetailedHouseKeepingRemarksReport(pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
        return toReturn;
    }

    /// <summary>
    /// Summarised housekeeping variant with the same six inputs.
    /// </summary>
    [Route("GetHouseKeepingSummarisedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetHouseKeepingSummarisedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
    {
        var toReturn = await GetWebService().GenerateHouseKeepingSummarisedReport(pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
        return toReturn;
    }

    /// <summary>
    /// pStoreOnline defaults to false, so the query may omit it; the AllInvoicesSelectionStruct
    /// comes from the body.
    /// </summary>
    [Route("GetAllInvoicesReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAllInvoicesReport(DateTime pStartDate, DateTime pEndDate, AllInvoicesSelectionStruct pInvoicesInfo, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetAllInvoicesReport(pStartDate, pEndDate, pInvoicesInfo, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// GET where pStoreOnline is optional and forwarded together with pActiveUserID.
    /// </summary>
    [Route("GetInvoicesByProdTypeReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetInvoicesByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetInvoicesByProdTypeReport(pStartDate, pEndDate, pByEffective, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// Same signature as the product type invoices action, sent to the daily by-product report.
    /// </summary>
    [Route("GetDailyInvoicesByProductReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDailyInvoicesByProductReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetDailyInvoicesByProductReport(pStartDate, pEndDate, pByEffective, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// pByDate is an int here, not a flag, and is forwarded unchanged.
    /// </summary>
    [Route("GetCancelledInvoiceDetailsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCancelledInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
    {
        var toReturn = await GetWebService().GetCancelledInvoiceDetailsReport(pStartDate, pEndDate, pByDate);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetCreditNotesDetailsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCreditNotesDetailsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetCreditNotesDetailsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pIncludeESD, then the user ID and the optional storage flag.
    /// </summary>
    [Route("GetInvoiceDetailsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate, bool pIncludeESD, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetInvoiceDetailsReport(pStartDate, pEndDate, pByDate, pIncludeESD, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// pEntity and pEffective are both ints, forwarded in that order.
    /// </summary>
    [Route("GetDepartmentalIncomeForAllReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDepartmentalIncomeForAllReport(DateTime pStartDate, DateTime pEndDate, int pEntity, int pEffective)
    {
        var toReturn = await GetWebService().GetDepartmentalIncomeForAllReport(pStartDate, pEndDate, pEntity, pEffective);
        return toReturn;
    }

    /// <summary>
    /// Same inputs as the cancelled invoice details action.
    /// </summary>
    [Route("GetTrailForInvoicesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTrailForInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
    {
        var toReturn = await GetWebService().GetTrailForInvoicesReport(pStartDate, pEndDate, pByDate);
        return toReturn;
    }

    /// <summary>
    /// pByDate, pActiveUserID and the optional pStoreOnline follow the range.
    /// </summary>
    [Route("GetInvoiceTransByGLCodeReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetInvoiceTransByGLCodeReport(DateTime pStartDate, DateTime pEndDate, int pByDate, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetInvoiceTransByGLCodeReport(pStartDate, pEndDate, pByDate, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// Cancelled counterpart of the invoice trail action, with the same three inputs.
    /// </summary>
    [Route("GetTrailForCancelledInvoicesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTrailForCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
    {
        var toReturn = await GetWebService().GetTrailForCancelledInvoicesReport(pStartDate, pEndDate, pByDate);
        return toReturn;
    }

    /// <summary>
    /// The product type list is in the body, and pComplimentary and pDetailed stay in the query.
    /// </summary>
    [Route("GetBookedByReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetBookedByReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GenerateBookedByReport(pStartDate, pEndDate, pComplimentary, pDetailed, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// No dates: three flags from the query and the product type list from the body.
    /// </summary>
    [Route("GetKeyStatsYearlyReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetKeyStatsYearlyReport(bool pComplimentary, bool pShowAmountVatIncl, bool pShowGhostRooms, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GetKeyStatsYearlyReport(pComplimentary, pShowAmountVatIncl, pShowGhostRooms, pProductTypes);
        return toReturn;
    }
    
    /// <summary>
    /// Returns an OccGraphStruct rather than a report. The posted struct goes to
    /// CalculateOccupancyGraph with the date range, and the struct the builder returns is sent
    /// back.
    /// </summary>
    [Route("CalculateOccupancyGraphData")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<OccGraphStruct> CalculateOccupancyGraphData(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
    {
        var toReturn = await GetWebService().CalculateOccupancyGraph(pStartDate, pEndDate, pOccGraphStruct);
        return toReturn;
    }

    /// <summary>
    /// Fifteen parameters: two dates, ten flags, the body list, pActiveUserID and the optional
    /// pStoreOnline. All are forwarded by position, so the builder's parameter order must stay in
    /// step.
    /// </summary>
    [Route("GetKeyStatisticsReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetKeyStatisticsReport(DateTime pStartDate, DateTime pEndDate, bool pShowAmountVatIncl, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowGhostRooms, List<ProductTypeStruct> pProductTypes, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GenerateKeyStatisticsReport(pStartDate, pEndDate, pShowAmountVatIncl, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pShowGhostRooms, pProductTypes, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// Here pShowAmountVatIncl comes after pNationality instead of first and is forwarded in this
    /// order. The result is a file returned as fileName.xlsx.
    /// </summary>
    [Route("GetKeyStatisticsGraphsReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> GetKeyStatisticsGraphsReport(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowAmountVatIncl, bool pShowGhostRooms, List<ProductTypeStruct> pProductTypes)
    {
        var bytes = await GetWebService().GenerateKeyStatisticsGraphsReport(pStartDate, pEndDate, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pShowAmountVatIncl, pShowGhostRooms, pProductTypes);
        return File(bytes, "application/vnd.openxmlformats", "fileName.xlsx");
    }

    /// <summary>
    /// Builds the occupancy graph file from the posted struct and the two dates.
    /// </summary>
    [Route("GetOccupancyGraph")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> GetOccupancyGraph(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
    {
        var bytes = await GetWebService().GenerateOccupancyGraph(pStartDate, pEndDate, pOccGraphStruct);
        return File(bytes, "application/vnd.openxmlformats", "fileName.xlsx");
    }


    /// <summary>
    /// Returns OccGraphReportData for the same inputs as the occupancy graph file above.
    /// </summary>
    [Route("GetOccGraphData")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<OccGraphReportData> GetOccGraphData(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
    {
        var toReturn = await GetWebService().GetOccGraphData(pStartDate, pEndDate, pOccGraphStruct);
        return toReturn;
    }

    /// <summary>
    /// Data counterpart of the key statistics graphs file, with the same thirteen inputs in the
    /// same order.
    /// </summary>
    [Route("GetKeyStatsGraphData")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<KeyStatsGraphReportData> GetKeyStatsGraphData(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowAmountVatIncl, bool pShowGhostRooms, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GetKeyStatsGraphData(pStartDate, pEndDate, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pShowAmountVatIncl, pShowGhostRooms, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetManagementStatisticsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetManagementStatisticsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateManagementStatisticsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pComplimentary from the query and the product type list from the body.
    /// </summary>
    [Route("GetReservationAnalysisReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationAnalysisReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GenerateReservationAnalysisReport(pStartDate, pEndDate, pComplimentary, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// A start date, eight flags and the body list; there is no end date.
    /// </summary>
    [Route("GetKeyStatisticsYearlyMonthReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetKeyStatisticsYearlyMonthReport(DateTime pStartDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GenerateKeyStatisticsYearlyMonthReport(pStartDate, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// pType is an int, followed by three flags and the body list.
    /// </summary>
    [Route("GetOccupancyYearlyReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetOccupancyYearlyReport(DateTime pStartDate, int pType, bool pComplimentary, bool pGhostRoom, bool pExclProvBookings, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GenerateOccupancyYearlyReport(pStartDate, pType, pComplimentary, pGhostRoom, pExclProvBookings, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// pStartDate and pAccountID are the only inputs.
    /// </summary>
    [Route("GetIncomePercentageByRateReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomePercentageByRateReport(DateTime pStartDate, int pAccountID)
    {
        var toReturn = await GetWebService().GetIncomePercentageByRateReport(pStartDate, pAccountID);
        return toReturn;
    }

    /// <summary>
    /// Same shape as the booked-by POST: two dates, two flags and the product type list.
    /// </summary>
    [Route("GetTourOperatorReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTourOperatorReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GetTourOperatorReport(pStartDate, pEndDate, pComplimentary, pDetailed, pProductTypes);
        return toReturn;
    }
    
    /// <summary>
    /// pMonthEndFilter is an int forwarded last, after pSummarise and pGroupAccounts.
    /// </summary>
    [Route("GetViewSelectedMonthEndReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetViewSelectedMonthEndReport(int pMonthEndID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter)
    {
        var toReturn = await GetWebService().GenerateViewSelectedMonthEndReport(pMonthEndID, pSummarise, pGroupAccounts, pMonthEndFilter);
        return toReturn;
    }

    /// <summary>
    /// POST with only pMonthEndID from the query; no body is read.
    /// </summary>
    [Route("GetPostingExportReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPostingExportReport(int pMonthEndID)
    {
        var toReturn = await GetWebService().GeneratePostingExportReport(pMonthEndID);
        return toReturn;
    }

    /// <summary>
    /// The route says Get while the method says Generate. Clients use the route text, so renaming
    /// the method does not change the URL.
    /// </summary>
    [Route("GetPostingExportReportDayEnd")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GeneratePostingExportReportDayEnd(int pDayEndReconID)
    {
        var toReturn = await GetWebService().GeneratePostingExportReportDayEnd(pDayEndReconID);
        return toReturn;
    }

    /// <summary>
    /// pSummarised follows the month-end ID.
    /// </summary>
    [Route("GetMonthEndSummarisedByGlCodesReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetMonthEndSummarisedByGlCodesReport(int pMonthEndID, bool pSummarised)
    {
        var toReturn = await GetWebService().GetMonthEndSummarisedByGlCodesReport(pMonthEndID, pSummarised);
        return toReturn;
    }

    /// <summary>
    /// pMonthEndID alone selects what is analysed.
    /// </summary>
    [Route("GetIncomeAnalysisReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeAnalysisReport(int pMonthEndID)
    {
        var toReturn = await GetWebService().GenerateIncomeAnalysisReport(pMonthEndID);
        return toReturn;
    }

    /// <summary>
    /// pEffective and pCreated are passed as given after the range.
    /// </summary>
    [Route("GetInvoicesForTaxReturnReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetInvoicesForTaxReturnReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
    {
        var toReturn = await GetWebService().GenerateInvoicesForTaxReturnReport(pStartDate, pEndDate, pEffective, pCreated);
        return toReturn;
    }

    /// <summary>
    /// Month-end balance by date range rather than by month-end ID.
    /// </summary>
    [Route("GetMonthEndBalanceReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetMonthEndBalanceReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetMonthEndBalanceReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Keyed by pMonthEndID; summary variant of the cashflow report.
    /// </summary>
    [Route("GetMonthEndCashflowSummaryReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetMonthEndCashflowSummaryReport(int pMonthEndID)
    {
        var toReturn = await GetWebService().GetMonthEndCashflowSummaryReport(pMonthEndID);
        return toReturn;
    }

    /// <summary>
    /// Detailed cashflow variant with the same single ID.
    /// </summary>
    [Route("GetMonthEndCashflowDetailedReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetMonthEndCashflowDetailedReport(int pMonthEndID)
    {
        var toReturn = await GetWebService().GetMonthEndCashflowDetailedReport(pMonthEndID);
        return toReturn;
    }

    /// <summary>
    /// Movement report for one month end.
    /// </summary>
    [Route("GetMonthEndMovementReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetMonthEndMovementReport(int pMonthEndID)
    {
        var toReturn = await GetWebService().GetMonthEndMovementReport(pMonthEndID);
        return toReturn;
    }

    /// <summary>
    /// A POST that reads no inputs.
    /// </summary>
    [Route("GetMonthOutstandingAllocationsReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetMonthOutstandingAllocationsReport()
    {
        var toReturn = await GetWebService().GetMonthOutstandingAllocationsReport();
        return toReturn;
    }

    /// <summary>
    /// Date range to the applied account deposits report.
    /// </summary>
    [Route("GetAccountDepositsAppliedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAccountDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetAccountDepositsAppliedReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Received counterpart of the action above.
    /// </summary>
    [Route("GetAccountDepositsReceivedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAccountDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetAccountDepositsReceivedReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Date range to the account payments received report.
    /// </summary>
    [Route("GetAccountPaymentsReceivedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAccountPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetAccountPaymentsReceivedReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pEffective and pCreated follow the dates.
    /// </summary>
    [Route("GetDetailedActiveInvoicesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDetailedActiveInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
    {
        var toReturn = await GetWebService().GetDetailedActiveInvoicesReport(pStartDate, pEndDate, pEffective, pCreated);
        return toReturn;
    }

    /// <summary>
    /// Adds pCancelled after the two flags of the active version.
    /// </summary>
    [Route("GetDetailedCancelledInvoicesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDetailedCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated, bool pCancelled)
    {
        var toReturn = await GetWebService().GetDetailedCancelledInvoicesReport(pStartDate, pEndDate, pEffective, pCreated, pCancelled);
        return toReturn;
    }

    /// <summary>
    /// Accounts version of the charges, expenses and payments flag pattern.
    /// </summary>
    [Route("GetUninvoicedTransAccountsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetUninvoicedTransAccountsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
    {
        var toReturn = await GetWebService().GetUninvoicedTransAccountsReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
        return toReturn;
    }

    /// <summary>
    /// Three stock filters from the query: two IDs and pIsAllProducts.
    /// </summary>
    [Route("GetStockMarginsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetStockMarginsReport(int pStorageAreaID, int pCategoryID, bool pIsAllProducts)
    {
        var toReturn = await GetWebService().GetStockMarginsReport(pStorageAreaID, pCategoryID, pIsAllProducts);
        return toReturn;
    }

    /// <summary>
    /// pShowBulkProducts follows the three IDs.
    /// </summary>
    [Route("GetStockOnHandReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetStockOnHandReport(int pStorageAreaID, int pCategoryID, int pSubCategoryID, bool pShowBulkProducts)
    {
        var toReturn = await GetWebService().GetStockOnHandReport(pStorageAreaID, pCategoryID, pSubCategoryID, pShowBulkProducts);
        return toReturn;
    }

    /// <summary>
    /// The StorageAreaVarianceStruct body is the only input.
    /// </summary>
    [Route("GetStorageAreaVarianceReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetStorageAreaVarianceReport(StorageAreaVarianceStruct pSelected)
    {
        var toReturn = await GetWebService().GetStorageAreaVarianceReport(pSelected);
        return toReturn;
    }

    /// <summary>
    /// Seven query values, ending with pSplitBySubCategory.
    /// </summary>
    [Route("GetGoodsReceivedByCatReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGoodsReceivedByCatReport(DateTime pStartDate, DateTime pEndDate, bool pInclLordaliaVariance, int pCategoryID, int pSubCategoryID, bool pFilterByDateCreated, bool pSplitBySubCategory)
    {
        var toReturn = await GetWebService().GetGoodsReceivedByCatReport(pStartDate, pEndDate, pInclLordaliaVariance, pCategoryID, pSubCategoryID, pFilterByDateCreated, pSplitBySubCategory);
        return toReturn;
    }

    /// <summary>
    /// Seven query values: the two dates, then five IDs.
    /// </summary>
    [Route("GetStockTransferReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetStockTransferReport(DateTime pStartDate, DateTime pEndDate, int pFromStorageAreaID, int pToStorageAreaID, int pProductID, int pCategoryID, int pSubCategoryID)
    {
        var toReturn = await GetWebService().GetStockTransferReport(pStartDate, pEndDate, pFromStorageAreaID, pToStorageAreaID, pProductID, pCategoryID, pSubCategoryID);
        return toReturn;
    }

    /// <summary>
    /// Identified by a date and pUserID.
    /// </summary>
    [Route("GetSelectedStockTransferReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSelectedStockTransferReport(DateTime pDate, int pUserID)
    {
        var toReturn = await GetWebService().GetSelectedStockTransferReport(pDate, pUserID);
        return toReturn;
    }

    /// <summary>
    /// pStatusID follows the range.
    /// </summary>
    [Route("GetIncomeSalesTypeReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeSalesTypeReport(DateTime pStartDate, DateTime pEndDate, int pStatusID)
    {
        var toReturn = await GetWebService().GetIncomeSalesTypeReport(pStartDate, pEndDate, pStatusID);
        return toReturn;
    }

    /// <summary>
    /// pCategoryID, then pProductID.
    /// </summary>
    [Route("GetPromotionalLossReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPromotionalLossReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pProductID)
    {
        var toReturn = await GetWebService().GetPromotionalLossReport(pStartDate, pEndDate, pCategoryID, pProductID);
        return toReturn;
    }

    /// <summary>
    /// pSupplierID sits between the variance flag and the date-created flag.
    /// </summary>
    [Route("GetGoodsReceivedBySupplierReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGoodsReceivedBySupplierReport(DateTime pStartDate, DateTime pEndDate, bool pInclLordaliaVariance, int pSupplierID, bool pFilterByDateCreated)
    {
        var toReturn = await GetWebService().GetGoodsReceivedBySupplierReport(pStartDate, pEndDate, pInclLordaliaVariance, pSupplierID, pFilterByDateCreated);
        return toReturn;
    }

    /// <summary>
    /// A POST, but every input comes from the query; pGroupBy is an int.
    /// </summary>
    [Route("GetIncomeAnalReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeAnalReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pSubCategoryID, int pGroupBy)
    {
        var toReturn = await GetWebService().GetIncomeAnalReport(pStartDate, pEndDate, pCategoryID, pSubCategoryID, pGroupBy);
        return toReturn;
    }

    /// <summary>
    /// pStorageAreaID follows the range.
    /// </summary>
    [Route("GetIssuedStockStorageAreaReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIssuedStockStorageAreaReport(DateTime pStartDate, DateTime pEndDate, int pStorageAreaID)
    {
        var toReturn = await GetWebService().GetIssuedStockStorageAreaReport(pStartDate, pEndDate, pStorageAreaID);
        return toReturn;
    }

    /// <summary>
    /// The pByCreated flag follows the range.
    /// </summary>
    [Route("GetGrossProfitReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGrossProfitReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
    {
        var toReturn = await GetWebService().GetGrossProfitReport(pStartDate, pEndDate, pByCreated);
        return toReturn;
    }

    /// <summary>
    /// The route and builder name carry no Get prefix; the inputs are the same as the gross profit
    /// action's.
    /// </summary>
    [Route("TopTwentyProductsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> TopTwentyProductsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
    {
        var toReturn = await GetWebService().TopTwentyProductsReport(pStartDate, pEndDate, pByCreated);
        return toReturn;
    }

    /// <summary>
    /// pUseMainCat, then pProducts and pCategoryID as ints.
    /// </summary>
    [Route("GetBottomMoversReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetBottomMoversReport(DateTime pStartDate, DateTime pEndDate, bool pUseMainCat, int pProducts, int pCategoryID)
    {
        var toReturn = await GetWebService().GetBottomMoversReport(pStartDate, pEndDate, pUseMainCat, pProducts, pCategoryID);
        return toReturn;
    }

    /// <summary>
    /// pProducts is an int forwarded last.
    /// </summary>
    [Route("GetHighestProfitItemsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetHighestProfitItemsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated, int pProducts)
    {
        var toReturn = await GetWebService().GetHighestProfitItemsReport(pStartDate, pEndDate, pByCreated, pProducts);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetVoidedPOSTransactionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetVoidedPOSTransactionsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetVoidedPOSTransactionsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// The range is the only input.
    /// </summary>
    [Route("GetStockLossReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetStockLossReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetStockLossReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Date range to GetIssuedStockUserReport.
    /// </summary>
    [Route("GetIssuedStockUserReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIssuedStockUserReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetIssuedStockUserReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pReason is a string from the query, passed through unchecked.
    /// </summary>
    [Route("GetIssuedStockReasonReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIssuedStockReasonReport(DateTime pStartDate, DateTime pEndDate, string pReason)
    {
        var toReturn = await GetWebService().GetIssuedStockReasonReport(pStartDate, pEndDate, pReason);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetIncomeTypeReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeTypeReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetIncomeTypeReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Parameterless.
    /// </summary>
    [Route("GetStockOnHandPerProductReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetStockOnHandPerProductReport()
    {
        var toReturn = await GetWebService().GetStockOnHandPerProductReport();
        return toReturn;
    }

    /// <summary>
    /// Report form of recipe products; pActiveUserID and pStoreOnline are required in the signature
    /// here.
    /// </summary>
    [Route("GetRecipeProductReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRecipeProductReport(bool pRecalculate, int pActiveUserID, bool pStoreOnline)
    {
        var toReturn = await GetWebService().GetRecipeProductReport(pRecalculate, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetIncomeAnalCatReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeAnalCatReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetIncomeAnalCatReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Date range to GetCoversReport.
    /// </summary>
    [Route("GetCoversReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCoversReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetCoversReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// The range is forwarded unchanged.
    /// </summary>
    [Route("GetDailyPrepSheetReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDailyPrepSheetReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetDailyPrepSheetReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Five IDs, pActiveUserID and the optional pStoreOnline.
    /// </summary>
    [Route("GetProductMovementAnalysisReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetProductMovementAnalysisReport(int pStockCloseID, int pStockScheduleID, int pStockOtherID, int pProductID, int pStorageAreaID, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetProductMovementAnalysisReport(pStockCloseID, pStockScheduleID, pStockOtherID, pProductID, pStorageAreaID, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// Excel version with the five IDs only; the file is named Product Movement Analysis.xlsx but
    /// served with a generic binary content type.
    /// </summary>
    [Route("GetProductMovementAnalysisReportExcel")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> GetProductMovementAnalysisReportExcel(int pStockCloseID, int pStockScheduleID, int pStockOtherID, int pProductID, int pStorageAreaID)
    {
        var bytes = await GetWebService().GetProductMovementAnalysisReportExcel(pStockCloseID, pStockScheduleID, pStockOtherID, pProductID, pStorageAreaID);
        return File(bytes, "application/octet-stream", "Product Movement Analysis.xlsx");
    }

    
    /// <summary>
    /// pOrderBy is an int forwarded last.
    /// </summary>
    [Route("StockTakeItemListReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> StockTakeItemListReport(int pScheduleID, int pStorageAreaID, int pOrderBy)
    {
        var toReturn = await GetWebService().StockTakeItemListReport(pScheduleID, pStorageAreaID, pOrderBy);
        return toReturn;
    }

    
    /// <summary>
    /// Two flags follow the schedule and storage area IDs.
    /// </summary>
    [Route("StockTakeVarianceReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> StockTakeVarianceReport(int pScheduleID, int pStorageAreaID, bool pIsSummary, bool pInclZeroVariances)
    {
        var toReturn = await GetWebService().StockTakeVarianceReport(pScheduleID, pStorageAreaID, pIsSummary, pInclZeroVariances);
        return toReturn;
    }

    /// <summary>
    /// POST with only pStockCloseID from the query.
    /// </summary>
    [Route("GetStockClosedReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetStockClosedReport(int pStockCloseID)
    {
        var toReturn = await GetWebService().GetStockClosedReport(pStockCloseID);
        return toReturn;
    }

    /// <summary>
    /// The body carries UnprocessedSalesCloseDetails.
    /// </summary>
    [Route("GetUnProcessedSalesReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetUnProcessedSalesReport(UnprocessedSalesCloseDetails pDetails)
    {
        var toReturn = await GetWebService().GetUnProcessedSalesReport(pDetails);
        return toReturn;
    }

    /// <summary>
    /// Same body as the report action, returned as an Unprocessed Sales.xlsx download.
    /// </summary>
    [Route("GetUnProcessedSalesReportExcel")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> GetUnProcessedSalesReportExcel(UnprocessedSalesCloseDetails pDetails)
    {
        var bytes = await GetWebService().GetUnProcessedSalesReportExcel(pDetails);
        return File(bytes, "application/octet-stream", "Unprocessed Sales.xlsx");
    }

    /// <summary>
    /// File form of GetOutstandingBalancesReport further down, with the same three inputs.
    /// </summary>
    [Route("GetOutstandingBalancesReportExcel")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> GetOutstandingBalancesReportExcel(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
    {
        var bytes = await GetWebService().GetOutstandingBalancesReportExcel(pStartDate, pEndDate, pReservationStatus);
        
        return File(bytes, "application/octet-stream", "Outstanding Balances for a Selected Period.xlsx");
    }

    /// <summary>
    /// The Excel variant takes only pRecalculate, unlike the report version, which also needs the
    /// user ID and storage flag.
    /// </summary>
    [Route("GetRecipeProductReportExcel")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> GetRecipeProductReportExcel(bool pRecalculate)
    {
        var bytes = await GetWebService().GetRecipeProductReportExcel(pRecalculate);
        
        return File(bytes, "application/octet-stream", "Recipe Products.xlsx");
    }

    /// <summary>
    /// Five query values: two flags, two IDs, then pMainCategory.
    /// </summary>
    [Route("ProductListReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> ProductListReport(bool pNotActive, bool pByProduct, int pCategoryID, int pSubCategoryID, bool pMainCategory)
    {
        var toReturn = await GetWebService().ProductListReport(pNotActive, pByProduct, pCategoryID, pSubCategoryID, pMainCategory);
        return toReturn;
    }

    /// <summary>
    /// Product type list from the body, dates from the query.
    /// </summary>
    [Route("GetActivityScheduleReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetActivityScheduleReport(DateTime pStartDate, DateTime pEndDate, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GetActivityScheduleReport(pStartDate, pEndDate, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// Parameterless; the builder method is GenerateInHouseGuestBalanceReport.
    /// </summary>
    [Route("GetInHouseGuestBalanceReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetInHouseGuestBalanceReport()
    {
        var toReturn = await GetWebService().GenerateInHouseGuestBalanceReport();
        return toReturn;
    }

    /// <summary>
    /// Range to GenerateActiveReservationsReport.
    /// </summary>
    [Route("GetActiveReservationsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetActiveReservationsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateActiveReservationsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// A single start date.
    /// </summary>
    [Route("GetReservationMonthlyReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationMonthlyReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetReservationMonthlyReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Two flags follow the date.
    /// </summary>
    [Route("GetReservationWeeklyReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationWeeklyReport(DateTime pStartDate, bool pInclRemarks, bool pGroupNameAndPax)
    {
        var toReturn = await GetWebService().GetReservationWeeklyReport(pStartDate, pInclRemarks, pGroupNameAndPax);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetHospitalityReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetHospitalityReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetHospitalityReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Date range to GetGroupForecastReport.
    /// </summary>
    [Route("GetGroupForecastReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetGroupForecastReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetGroupForecastReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Range to GetResText1PaxList, returned as a ReportModel.
    /// </summary>
    [Route("GetResText1PaxList")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetResText1PaxList(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetResText1PaxList(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pReservationStatus is an int, with no dates.
    /// </summary>
    [Route("GetAllOutstandingBalancesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetAllOutstandingBalancesReport(int pReservationStatus)
    {
        var toReturn = await GetWebService().GenerateAllOutstandingBalancesReport(pReservationStatus);
        return toReturn;
    }

    /// <summary>
    /// Range to GenerateCancelledReservationsReport.
    /// </summary>
    [Route("GetCancelledReservationsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCancelledReservationsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateCancelledReservationsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Same range, sent to the percentage variant.
    /// </summary>
    [Route("GetCancelledPercentageReservationsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCancelledPercentageReservationsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateCancelledPercentageReservationsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Range to GenerateNewlyCreatedReport.
    /// </summary>
    [Route("GetNewlyCreatedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetNewlyCreatedReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateNewlyCreatedReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Range to GenerateNoShowsReport.
    /// </summary>
    [Route("GetNoShowsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetNoShowsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateNoShowsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Product type list from the body, dates from the query.
    /// </summary>
    [Route("GetReservationRevenueReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationRevenueReport(DateTime pStartDate, DateTime pEndDate, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GenerateReservationRevenueReport(pStartDate, pEndDate, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// POST with three query inputs, the same ones the Excel variant above takes.
    /// </summary>
    [Route("GetOutstandingBalancesReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetOutstandingBalancesReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
    {
        var toReturn = await GetWebService().GenerateOutstandingBalancesReport(pStartDate, pEndDate, pReservationStatus);
        return toReturn;
    }

    /// <summary>
    /// Range to GenerateReservationContactReport.
    /// </summary>
    [Route("GetReservationContactReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationContactReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateReservationContactReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// These parameters use an m prefix, so the query keys are mPayments and mExtras.
    /// </summary>
    [Route("GetCRSTransactionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCRSTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool mPayments, bool mExtras)
    {
        var toReturn = await GetWebService().GenerateCRSTransactionsReport(pStartDate, pEndDate, mPayments, mExtras);
        return toReturn;
    }

    /// <summary>
    /// pReservationStatus comes from the query and the ReservationByStruct from the body.
    /// </summary>
    [Route("GetReservationByStatusReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByStatusReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus, ReservationByStruct pResStatusStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByStatusReport(pStartDate, pEndDate, pReservationStatus, pResStatusStruct);
        return toReturn;
    }

    /// <summary>
    /// pVoucher is a string from the query.
    /// </summary>
    [Route("GetReservationByVoucherReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByVoucherReport(DateTime pStartDate, DateTime pEndDate, string pVoucher, ReservationByStruct pResVoucherStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByVoucherReport(pStartDate, pEndDate, pVoucher, pResVoucherStruct);
        return toReturn;
    }

    /// <summary>
    /// The query key for the flag is mInclConfRes.
    /// </summary>
    [Route("GetReservationByPayPercentageReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByPayPercentageReport(DateTime pStartDate, DateTime pEndDate, bool mInclConfRes)
    {
        var toReturn = await GetWebService().GenerateReservationByPayPercentageReport(pStartDate, pEndDate, mInclConfRes);
        return toReturn;
    }

    /// <summary>
    /// Dates from the query and the ReservationByStruct from the body.
    /// </summary>
    [Route("GetReservationListReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationListReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
    {
        var toReturn = await GetWebService().GenerateReservationListReport(pStartDate, pEndDate, pReservationByStruct);
        return toReturn;
    }

    /// <summary>
    /// Same inputs as the list action, sent to GetReservationExportReport; the result is still a
    /// ReportModel, not a file.
    /// </summary>
    [Route("GetReservationExportReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationExportReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
    {
        var toReturn = await GetWebService().GetReservationExportReport(pStartDate, pEndDate, pReservationByStruct);
        return toReturn;
    }

    /// <summary>
    /// The method is named Generate and the route Get; pSelectedRate is an int.
    /// </summary>
    [Route("GetReservationByRateReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateReservationByRateReport(DateTime pStartDate, DateTime pEndDate, int pSelectedRate, ReservationByStruct pReservationByStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByRateReport(pStartDate, pEndDate, pSelectedRate, pReservationByStruct);
        return toReturn;
    }

    /// <summary>
    /// pResReason is an int, placed before the body struct.
    /// </summary>
    [Route("GetReservationByReasonReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateReservationByReasonReport(DateTime pStartDate, DateTime pEndDate, int pResReason, ReservationByStruct pReservationByStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByReasonReport(pStartDate, pEndDate, pResReason, pReservationByStruct);
        return toReturn;
    }

    /// <summary>
    /// Dates and the body struct only.
    /// </summary>
    [Route("GetOwnWebsiteReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetOwnWebsiteReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
    {
        var toReturn = await GetWebService().GenerateOwnWebsiteReport(pStartDate, pEndDate, pReservationByStruct);
        return toReturn;
    }

    /// <summary>
    /// The struct sits between query parameters in the signature but is still read from the body;
    /// pStoreOnline is optional.
    /// </summary>
    [Route("GetReservationByEmployeeReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByEmployeeReport(DateTime pStartDate, DateTime pEndDate, int pEmployee, bool pCreatedEmployee, ReservationByStruct pResEmployeeStruct, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GenerateReservationByEmployeeReport(pStartDate, pEndDate, pEmployee, pCreatedEmployee, pResEmployeeStruct, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// The pUseRepServer flag is passed to the builder after the nationality ID; the controller
    /// does not act on it.
    /// </summary>
    [Route("GetReservationByNationalityReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByNationalityReport(DateTime pStartDate, DateTime pEndDate, int pNationality, bool pUseRepServer, ReservationByStruct pResNationalityStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByNationalityReport(pStartDate, pEndDate, pNationality, pUseRepServer, pResNationalityStruct);
        return toReturn;
    }

    /// <summary>
    /// Same pattern as the nationality action, with pBusSource as the ID.
    /// </summary>
    [Route("GetReservationByBusinessSourceReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByBusinessSourceReport(DateTime pStartDate, DateTime pEndDate, int pBusSource, bool pUseRepServer, ReservationByStruct pResBusSourceStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByBusinessSourceReport(pStartDate, pEndDate, pBusSource, pUseRepServer, pResBusSourceStruct);
        return toReturn;
    }

    /// <summary>
    /// Same pattern, with pResText1 as the ID.
    /// </summary>
    [Route("GetReservationByResText1Report")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByResText1Report(DateTime pStartDate, DateTime pEndDate, int pResText1, bool pUseRepServer, ReservationByStruct pResText1Struct)
    {
        var toReturn = await GetWebService().GenerateReservationByResText1Report(pStartDate, pEndDate, pResText1, pUseRepServer, pResText1Struct);
        return toReturn;
    }

    /// <summary>
    /// Same pattern, with pRoom as the ID.
    /// </summary>
    [Route("GetReservationByRoomReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByRoomReport(DateTime pStartDate, DateTime pEndDate, int pRoom, bool pUseRepServer, ReservationByStruct pResRoomStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByRoomReport(pStartDate, pEndDate, pRoom, pUseRepServer, pResRoomStruct);
        return toReturn;
    }

    /// <summary>
    /// Same pattern, with pRoomType as the ID.
    /// </summary>
    [Route("GetReservationByRoomTypeReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByRoomTypeReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pUseRepServer, ReservationByStruct pResRoomTypeStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByRoomTypeReport(pStartDate, pEndDate, pRoomType, pUseRepServer, pResRoomTypeStruct);
        return toReturn;
    }

    /// <summary>
    /// Adds pIncCompTypes after pUseRepServer.
    /// </summary>
    [Route("GetReservationByTypeReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByTypeReport(DateTime pStartDate, DateTime pEndDate, int pType, bool pUseRepServer, bool pIncCompTypes, ReservationByStruct pResTypeStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByTypeReport(pStartDate, pEndDate, pType, pUseRepServer, pIncCompTypes, pResTypeStruct);
        return toReturn;
    }

    /// <summary>
    /// Four scope flags, pAll, pAccount, pCompany and pGuest, follow pUseRepServer.
    /// </summary>
    [Route("GetReservationByBookedByReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByBookedByReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, bool pGuest, ReservationByStruct pResBookedByStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByBookedByReport(pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount, pCompany, pGuest, pResBookedByStruct);
        return toReturn;
    }

    /// <summary>
    /// The ID parameter is named pBookedBy here too, and there is no pGuest flag.
    /// </summary>
    [Route("GetReservationByPayResponsibilityReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByPayResponsibilityReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, ReservationByStruct pResPayResponsibilityStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByPayResponsibilityReport(pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount, pCompany, pResPayResponsibilityStruct);
        return toReturn;
    }

    /// <summary>
    /// Two IDs, pCountry then pProvince, precede the flag.
    /// </summary>
    [Route("GetReservationByProvinceReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReservationByProvinceReport(DateTime pStartDate, DateTime pEndDate, int pCountry, int pProvince, bool pUseRepServer, ReservationByStruct pResProvinceStruct)
    {
        var toReturn = await GetWebService().GenerateReservationByProvinceReport(pStartDate, pEndDate, pCountry, pProvince, pUseRepServer, pResProvinceStruct);
        return toReturn;
    }

    /// <summary>
    /// pByArrival and pByCancelled are passed as given.
    /// </summary>
    [Route("GetDetailedCancelledTransactionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetDetailedCancelledTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pByArrival, bool pByCancelled)
    {
        var toReturn = await GetWebService().GenerateDetailedCancelledTransactionsReport(pStartDate, pEndDate, pByArrival, pByCancelled);
        return toReturn;
    }

    /// <summary>
    /// Eight parameters, with pStoreOnline optional.
    /// </summary>
    [Route("GetRoomTypeHistoryForecastReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRoomTypeHistoryForecastReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pExcludeProvisional, bool pInclGhost, bool pExcludeTradeDiscounts, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GenerateRoomTypeHistoryForecastReport(pStartDate, pEndDate, pRoomType, pExcludeProvisional, pInclGhost, pExcludeTradeDiscounts, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// No dates: pMonthID, pPackage and pYear are passed as given, without range checks on month or
    /// year.
    /// </summary>
    [Route("GetThreeMonthForecastReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetThreeMonthForecastReport(int pMonthID, bool pPackage, int pYear)
    {
        var toReturn = await GetWebService().GenerateThreeMonthForecastReport(pMonthID, pPackage, pYear);
        return toReturn;
    }

    /// <summary>
    /// pRevenueID precedes the date.
    /// </summary>
    [Route("GetRevenueCompareReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRevenueCompareReport(int pRevenueID, DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetRevenueCompareReport(pRevenueID, pStartDate);
        return toReturn;
    }

    /// <summary>
    /// The range, three IDs, the user ID and the optional flag.
    /// </summary>
    [Route("GetIncomeRevCentreReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeRevCentreReport(DateTime pStartDate, DateTime pEndDate, int pRevenueCentreID, int pCategoryID, int pProductID, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetIncomeRevCentreReport(pStartDate, pEndDate, pRevenueCentreID, pCategoryID, pProductID, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// The DailyRevenueDetails body is the only input.
    /// </summary>
    [Route("GetRevenueVSBudget")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRevenueVSBudget(DailyRevenueDetails pDailyRevenueDetails)
    {
        var toReturn = await GetWebService().GetRevenueVSBudget(pDailyRevenueDetails);
        return toReturn;
    }

    /// <summary>
    /// Returns the RevenueBudgetsDayEnds list as the builder produced it.
    /// </summary>
    [Route("GetRevenueBudgetsDayEnds")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<RevenueBudgetsDayEnds>> GetRevenueBudgetsDayEnds()
    {
        var toReturn = await GetWebService().GetRevenueBudgetsDayEnds();
        return toReturn;
    }
    
    /// <summary>
    /// IncomeCompProductsReportParams body; the builder method is
    /// GenerateIncomeCompProductTypeReport.
    /// </summary>
    [Route("GetIncomeCompProductTypeReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeCompProductTypeReport(IncomeCompProductsReportParams pParams)
    {
        var toReturn = await GetWebService().GenerateIncomeCompProductTypeReport(pParams);
        return toReturn;
    }
    
    /// <summary>
    /// Same body type, monthly product variant.
    /// </summary>
    [Route("GetIncomeCompProductMonthlyReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeCompProductMonthlyReport(IncomeCompProductsReportParams pParams)
    {
        var toReturn = await GetWebService().GetIncomeCompProductMonthlyReport(pParams);
        return toReturn;
    }

    /// <summary>
    /// Same body type, product variant.
    /// </summary>
    [Route("GetIncomeCompProductReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeCompProductReport(IncomeCompProductsReportParams pParams)
    {
        var toReturn = await GetWebService().GetIncomeCompProductReport(pParams);
        return toReturn;
    }
    
    
    /// <summary>
    /// Returns a TypeStruct list; the two flags set which room kinds are included.
    /// </summary>
    [Route("GetIncomeCompReportRoomTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<TypeStruct>> GetIncomeCompReportRoomTypes(bool pInclGhostRooms, bool pInclHourlyRooms)
    {
        var toReturn = await GetWebService().GetIncomeCompReportRoomTypes(pInclGhostRooms, pInclHourlyRooms);
        return toReturn;
    }

    /// <summary>
    /// Dates from the query and the product type list from the body.
    /// </summary>
    [Route("GetRoomIncomeIclResReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRoomIncomeIclResReport(DateTime pStartDate, DateTime pEndDate, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GetRoomIncomeIclResReport(pStartDate, pEndDate, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// Same inputs as the action above, summarised by room.
    /// </summary>
    [Route("GetRoomIncomeSummarisedByRoomReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRoomIncomeSummarisedByRoomReport(DateTime pStartDate, DateTime pEndDate, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GetRoomIncomeSummarisedByRoomReport(pStartDate, pEndDate, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// pComplimentary and the body list.
    /// </summary>
    [Route("GetRevenueForecastReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRevenueForecastReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<ProductTypeStruct> pProductTypes)
    {
        var toReturn = await GetWebService().GenerateRevenueForecastReport(pStartDate, pEndDate, pComplimentary, pProductTypes);
        return toReturn;
    }

    /// <summary>
    /// The fourth action taking IncomeCompProductsReportParams from the body.
    /// </summary>
    [Route("GetIncomeCompProductTypeMonthlyReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeCompProductTypeMonthlyReport(IncomeCompProductsReportParams pParams)
    {
        var toReturn = await GetWebService().GenerateIncomeCompProductTypeMonthlyReport(pParams);
        return toReturn;
    }
    
    
    /// <summary>
    /// Dates and the ReservationByStruct body.
    /// </summary>
    [Route("GetTotalRevSelectedPeriodReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTotalRevSelectedPeriodReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
    {
        var toReturn = await GetWebService().GenerateTotalRevSelectedPeriodReport(pStartDate, pEndDate, pReservationByStruct);
        return toReturn;
    }

    /// <summary>
    /// pEffective, pBank, the user ID and the optional flag.
    /// </summary>
    [Route("GetManageByDepartmentReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetManageByDepartmentReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pBank, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GenerateManageByDepartmentReport(pStartDate, pEndDate, pEffective, pBank, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// A single start date.
    /// </summary>
    [Route("GetRevenueByProductTypeReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRevenueByProductTypeReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GenerateRevenueByProductTypeReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Four flags follow the date.
    /// </summary>
    [Route("GetIncomeAnalRoomReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetIncomeAnalRoomReport(DateTime pStartDate, bool pComplimentary, bool pGhostHouse, bool pHourly, bool pTaxInclusive)
    {
        var toReturn = await GetWebService().GetIncomeAnalRoomReport(pStartDate, pComplimentary, pGhostHouse, pHourly, pTaxInclusive);
        return toReturn;
    }

    /// <summary>
    /// A single date to GetRevByProductReport.
    /// </summary>
    [Route("GetRevByProductReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRevByProductReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetRevByProductReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetCashFlowForecastReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetCashFlowForecastReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Dates from the query and the ReservationByStruct from the body.
    /// </summary>
    [Route("GetTotalRevAlternativeDisplayReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTotalRevAlternativeDisplayReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
    {
        var toReturn = await GetWebService().GetTotalRevAlternativeDisplayReport(pStartDate, pEndDate, pReservationByStruct);
        return toReturn;
    }

    /// <summary>
    /// Same inputs as the alternative display action above.
    /// </summary>
    [Route("GetTotalRevAlternativeDisplay2Report")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTotalRevAlternativeDisplay2Report(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
    {
        var toReturn = await GetWebService().GetTotalRevAlternativeDisplay2Report(pStartDate, pEndDate, pReservationByStruct);
        return toReturn;
    }

    /// <summary>
    /// A single date to GenerateRevenueProjectionsReport.
    /// </summary>
    [Route("GetRevenueProjectionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetRevenueProjectionsReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GenerateRevenueProjectionsReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// Four trailing parameters are optional, and when the query omits them their declared defaults
    /// are forwarded unchanged. pResID is a string.
    /// </summary>
    [Route("GetEmployeeActivityLogReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetEmployeeActivityLogReport(DateTime pStartDate, DateTime pEndDate, string pResID, int pSelectedCategory, int pActiveUserID, bool pSearchDates = true, int pUserID = -1, string pTableName = "", bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GenerateEmployeeActivityLogReport(pStartDate, pEndDate, pResID, pSelectedCategory, pActiveUserID, pSearchDates, pUserID, pTableName, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GenerateTimeAndAttendanceReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateTimeAndAttendanceReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GenerateTimeAndAttendanceReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Two strings and a date come from the query despite the POST; pForSupplier is last.
    /// </summary>
    [Route("GenerateGRVCompareReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateGRVCompareReport(string pOrderNumber, DateTime pDateReceived, string pSupplierName, bool pForSupplier)
    {
        var toReturn = await GetWebService().GenerateGRVCompareReport(pOrderNumber, pDateReceived, pSupplierName, pForSupplier);
        return toReturn;
    }

    /// <summary>
    /// pFromReconID and pToReconID, then pIsDayEnd and the user values.
    /// </summary>
    [Route("GetManageByDepartmentReportDayEnd")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetManageByDepartmentReportDayEnd(int pFromReconID, int pToReconID, bool pIsDayEnd, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetManageByDepartmentReportDayEnd(pFromReconID, pToReconID, pIsDayEnd, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// pReconID is a string here, unlike the int recon IDs elsewhere, so any text reaches the
    /// builder.
    /// </summary>
    [Route("GenerateManagementBySummaryReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateManagementBySummaryReport(string pReconID)
    {
        var toReturn = await GetWebService().GenerateManagementBySummaryReport(pReconID);
        return toReturn;
    }

    /// <summary>
    /// A string recon ID plus pSummarised, both from the query.
    /// </summary>
    [Route("GenerateDayEndReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateDayEndReport(string pReconID, bool pSummarised)
    {
        var toReturn = await GetWebService().GenerateDayEndReport(pReconID, pSummarised);
        return toReturn;
    }

    /// <summary>
    /// Keyed by an int pReconID.
    /// </summary>
    [Route("DepositLedgerPrintReportClick")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> DepositLedgerPrintReportClick(int pReconID)
    {
        var toReturn = await GetWebService().DepositLedgerPrintReportClick(pReconID);
        return toReturn;
    }

    /// <summary>
    /// Debtor ledger version, with the same single recon ID.
    /// </summary>
    [Route("DebtorLedgerPrintReportClick")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> DebtorLedgerPrintReportClick(int pReconID)
    {
        var toReturn = await GetWebService().DebtorLedgerPrintReportClick(pReconID);
        return toReturn;
    }

    /// <summary>
    /// Guest ledger version, with the same single recon ID.
    /// </summary>
    [Route("GuestLedgerPrintReportClick")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GuestLedgerPrintReportClick(int pReconID)
    {
        var toReturn = await GetWebService().GuestLedgerPrintReportClick(pReconID);
        return toReturn;
    }

    /// <summary>
    /// The ExportTrailBalancePrintingData body is the only input.
    /// </summary>
    [Route("ExportTrailBalancePrintReportClick")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> ExportTrailBalancePrintReportClick(ExportTrailBalancePrintingData pExportTrailBalancePrintingData)
    {
        var toReturn = await GetWebService().ExportTrailBalancePrintReportClick(pExportTrailBalancePrintingData);
        return toReturn;
    }
    
    
    

    /// <summary>
    /// pPaidGratuities follows the range.
    /// </summary>
    [Route("GenerateGratuityReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
    {
        var toReturn = await GetWebService().GenerateGratuityReport(pStartDate, pEndDate, pPaidGratuities);
        return toReturn;
    }

    /// <summary>
    /// pDeparture follows the range.
    /// </summary>
    [Route("GetSummarisedByResReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSummarisedByResReport(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
    {
        var toReturn = await GetWebService().GetSummarisedByResReport(pStartDate, pEndDate, pDeparture);
        return toReturn;
    }

    /// <summary>
    /// pIncInActive follows the range.
    /// </summary>
    [Route("GetPerDayByProductReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPerDayByProductReport(DateTime pStartDate, DateTime pEndDate, bool pIncInActive)
    {
        var toReturn = await GetWebService().GetPerDayByProductReport(pStartDate, pEndDate, pIncInActive);
        return toReturn;
    }

    /// <summary>
    /// The route keeps the spelling GetMontlhyAnalysisReport, so clients must use it exactly; five
    /// flags follow the date.
    /// </summary>
    [Route("GetMontlhyAnalysisReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetMontlhyAnalysisReport(DateTime pStartDate, bool pHeldBF, bool pReceived, bool pApplied, bool pHeldCF, bool pAccomIncome)
    {
        var toReturn = await GetWebService().GetMontlhyAnalysisReport(pStartDate, pHeldBF, pReceived, pApplied, pHeldCF, pAccomIncome);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetReversedTransactionsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetReversedTransactionsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetReversedTransactionsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// A single date.
    /// </summary>
    [Route("GetInhouseReservationsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetInhouseReservationsReport(DateTime pStartDate)
    {
        var toReturn = await GetWebService().GetInhouseReservationsReport(pStartDate);
        return toReturn;
    }

    /// <summary>
    /// pAccountID, the user ID and the optional flag.
    /// </summary>
    [Route("GetTransactionLogReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetTransactionLogReport(pStartDate, pEndDate, pAccountID, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// pUserID follows the range.
    /// </summary>
    [Route("GetPostedToReservationReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPostedToReservationReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
    {
        var toReturn = await GetWebService().GetPostedToReservationReport(pStartDate, pEndDate, pUserID);
        return toReturn;
    }

    /// <summary>
    /// Accounts counterpart of the action above.
    /// </summary>
    [Route("GetPostedToAccountsReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
    {
        var toReturn = await GetWebService().GetPostedToAccountsReport(pStartDate, pEndDate, pUserID);
        return toReturn;
    }

    /// <summary>
    /// Date range only.
    /// </summary>
    [Route("GetCasualSalesReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetCasualSalesReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// pMainCategory follows the range.
    /// </summary>
    [Route("GetSummarisedByProdTypeReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSummarisedByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pMainCategory)
    {
        var toReturn = await GetWebService().GetSummarisedByProdTypeReport(pStartDate, pEndDate, pMainCategory);
        return toReturn;
    }

    /// <summary>
    /// Range to GetSummarisedByProductReport.
    /// </summary>
    [Route("GetSummarisedByProductReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetSummarisedByProductReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GetSummarisedByProductReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Two flags follow the range.
    /// </summary>
    [Route("GetPerDayProdTypeReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPerDayProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pIncludeInActive, bool pMainCategory)
    {
        var toReturn = await GetWebService().GetPerDayProdTypeReport(pStartDate, pEndDate, pIncludeInActive, pMainCategory);
        return toReturn;
    }

    /// <summary>
    /// UserSelectedStruct body, with the user ID and optional flag in the query.
    /// </summary>
    [Route("GetUsersSelectedReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetUsersSelectedReport(DateTime pStartDate, DateTime pEndDate, UserSelectedStruct pUserInfo, int pActiveUserID, bool pStoreOnline = false)
    {
        var toReturn = await GetWebService().GetUsersSelectedReport(pStartDate, pEndDate, pUserInfo, pActiveUserID, pStoreOnline);
        return toReturn;
    }

    /// <summary>
    /// TransByGLCodesGenerateData body, dates from the query.
    /// </summary>
    [Route("GetTransByGLCodesReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetTransByGLCodesReport(DateTime pStartDate, DateTime pEndDate, TransByGLCodesGenerateData pData)
    {
        var toReturn = await GetWebService().GetTransByGLCodesReport(pStartDate, pEndDate, pData);
        return toReturn;
    }

    /// <summary>
    /// pSummariseBy is an int, followed by three print flags.
    /// </summary>
    [Route("GetPosPostingsReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPosPostingsReport(DateTime pStartDate, DateTime pEndDate, int pSummariseBy, bool pPrintReservations, bool pPrintAccounts, bool pPrintCasualSales)
    {
        var toReturn = await GetWebService().GeneratePosPostingsReport(pStartDate, pEndDate, pSummariseBy, pPrintReservations, pPrintAccounts, pPrintCasualSales);
        return toReturn;
    }

    /// <summary>
    /// A POST with only the date range.
    /// </summary>
    [Route("GetPosReturnsReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetPosReturnsReport(DateTime pStartDate, DateTime pEndDate)
    {
        var toReturn = await GetWebService().GeneratePosReturnsReport(pStartDate, pEndDate);
        return toReturn;
    }

    /// <summary>
    /// Returns no value, so once the builder finishes the framework sends an empty success
    /// response. pVenueIDs comes from the body and is forwarded whole, while the builder itself is
    /// still created for the session venue.
    /// </summary>
    [Route("DoTimeBasedAutomatedReports")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task DoTimeBasedAutomatedReports(List<int> pVenueIDs)
    {
        await GetWebService().DoTimeBasedAutomatedReports(pVenueIDs);
    }

    /// <summary>
    /// pActiveUserID from the query and the list from the body; the download name Stock Planner is
    /// fixed.
    /// </summary>
    [Route("ExportStockPlanner")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> ExportStockPlanner(int pActiveUserID, List<StockPlannerProductList> pStockPlannerList)
    {
        var bytes = await GetWebService().ExportStockPlanner(pActiveUserID, pStockPlannerList);
        return File(bytes, "application/octet-stream", "Stock Planner");
    }

    /// <summary>
    /// CashupReportDataPosting body; the download name is a fixed literal.
    /// </summary>
    [Route("DownloadNewCashupReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> DownloadNewCashupReport(CashupReportDataPosting pData)
    {
        var bytes = await GetWebService().DownloadNewCashupReport(pData);
        return File(bytes, "application/octet-stream", "Cash-up ");
    }

    /// <summary>
    /// Three cash-up values plus pActiveUserID.
    /// </summary>
    [Route("GetCashupSummaryReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCashupSummaryReport(int pUserID, int pCashUpID, bool pExcludeChecked, int pActiveUserID)
    {
        var toReturn = await GetWebService().GetCashupSummaryReport(pUserID, pCashUpID, pExcludeChecked, pActiveUserID);
        return toReturn;
    }

    /// <summary>
    /// Detailed variant without the active user ID.
    /// </summary>
    [Route("GetCashupDetailedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCashupDetailedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
    {
        var toReturn = await GetWebService().GetCashupDetailedReport(pUserID, pCashUpID, pExcludeChecked);
        return toReturn;
    }

    /// <summary>
    /// Consolidated variant with the same three inputs.
    /// </summary>
    [Route("GetCashupConsolidatedReport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCashupConsolidatedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
    {
        var toReturn = await GetWebService().GetCashupConsolidatedReport(pUserID, pCashUpID, pExcludeChecked);
        return toReturn;
    }

    /// <summary>
    /// CashUpManagementReportDataParams body only.
    /// </summary>
    [Route("GetCashupManagementSummaryReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GetCashupManagementSummaryReport(CashUpManagementReportDataParams pData)
    {
        var toReturn = await GetWebService().GetCashupManagementSummaryReport(pData);
        return toReturn;
    }

    /// <summary>
    /// pUserID from the query and the list of security values from the body.
    /// </summary>
    [Route("GenerateEmployeeSettingsReport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ReportModel> GenerateEmployeeSettingsReport(int pUserID, List<int> pSecurities)
    {
        var toReturn = await GetWebService().GenerateEmployeeSettingsReport(pUserID, pSecurities);
        return toReturn;
    }
    
    /// <summary>
    /// Returns the builder's DataTable directly, leaving its shape to the output formatter.
    /// </summary>
    [Route("GetCancelledReservationsData")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<System.Data.DataTable> GetCancelledReservationsData()
    {
        var toReturn = await GetWebService().GetCancelledReservationsData();
        return toReturn;
    }

    /// <summary>
    /// Same DataTable return as the action above, with no inputs.
    /// </summary>
    [Route("GetCancelledResersWithActiveTrans")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<System.Data.DataTable> GetCancelledResersWithActiveTrans()
    {
        var toReturn = await GetWebService().GetCancelledResersWithActiveTrans();
        return toReturn;
    }
}
