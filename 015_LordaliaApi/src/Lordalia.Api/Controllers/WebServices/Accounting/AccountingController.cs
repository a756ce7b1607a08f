/*
 * Exposes month-end, day-end, reconciliation, ledger-report, mapping, budget, commission and
 * export operations as HTTP endpoints under the "accounting" route, and does none of that work
 * itself. Each action creates a fresh AccountingWebserviceBuilder and awaits the builder method of
 * the same purpose. It returns that method's result directly, as serialized JSON text for two
 * anonymous actions, or as a file for the Excel exports. The builder receives the injected mapper
 * and an ICommunicationWrapper, which the injected factory creates from the API path configured
 * for a venue. Authorized actions take the venue from Session.SessionLordaliaVenueID through
 * getWebService. The anonymous actions at the end pass an explicit venue ID to
 * getAccountingWebService, and they return null when no usable configuration is found.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
// using Lordalia.Api.Attributes.WebApi;
// using Lordalia.Api.Models;
using Lordalia.Api.Services;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Lordalia.Api.Attributes;
// using Lordalia.Api.Repositories.Implementation;
using Lordalia.Api.Services.Builders;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Authorization;
using System.Net.NetworkInformation;
using System.Security.Policy;

namespace Lordalia.Api.Controllers.WebServices.Accounting;
/// <summary>
/// [ApiController] makes ASP.NET Core infer where parameters come from. Models and lists bind from
/// the JSON request body, while ints, bools, decimals, strings, dates and enums bind from the query
/// string, even on POST routes. Invalid input is rejected with an automatic 400 before the action
/// runs.
/// </summary>
[ApiController]
[Route("accounting")]
public class AccountingController : _BaseController
{
    /// <summary>
    /// The controller never uses the mapper itself; it only hands it to each
    /// AccountingWebserviceBuilder it creates.
    /// </summary>
    private IMapper _mapper;
    /// <summary>
    /// Takes the HTTP client factory, a venue's configured API path and the venue ID, and returns
    /// the wrapper the builder uses for its calls. It is invoked once per action, so no wrapper
    /// outlives a request.
    /// </summary>
    private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Passed to DatabaseConfigManagerBuilder, which reads the URL configuration for a venue from
    /// it.
    /// </summary>
    private IDataFactory _context;
    /// <summary>
    /// All four dependencies come from dependency injection and are only stored here. A missing
    /// registration therefore fails when the controller is activated, before any action runs.
    /// </summary>
    public AccountingController(IMapper mapper,Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
    {
        _mapper = mapper;
        _restClientFactory = restClientFactory;
        _httpClientFactory = httpClientFactory;
        _context = context;
    }

    /// <summary>
    /// Builds the builder for the venue held in the caller's session. It reads that venue's URL
    /// configurations, takes the API path of the first one, and creates the wrapper and the builder
    /// from it. It never returns null, so the authorized actions call straight through its result.
    /// </summary>
    private AccountingWebserviceBuilder getWebService()
    {
        IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
        // Only the first configuration returned for the venue is used; any further entries are
        // ignored here.
        Services.Models.Manager.DatabaseConfigManager databaseConfigManager = databaseConfigManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];        

        // The session venue ID goes to the factory together with the path, so the wrapper is built
        // for the same venue whose configuration was read.
        ICommunicationWrapper communicationWrapper = _restClientFactory(_httpClientFactory, databaseConfigManager.ApiPath, Session.SessionLordaliaVenueID);

        return new AccountingWebserviceBuilder(_mapper,communicationWrapper);
    }

    /// <summary>
    /// pFrom is forwarded unchanged; how it selects month ends is decided by the builder.
    /// </summary>
    [Route("loadMonthEnds")]
    [HttpGet]
    [LordaliaAuthorize()]

    public async Task<List<MonthEndDataTableModel>> loadMonthEnds(int pFrom)
    {
        return await getWebService().loadMonthEnds(pFrom);
    }

    [Route("GetAccountCategories")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<AccountingCategory>> GetAccountCategories()
    {
        return await getWebService().GetAccountCategories();
    }

    [Route("GetAnalysisMappings")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<AnalysisMappings> GetAnalysisMappings()
    {
        return await getWebService().GetAnalysisMappings();
    }

    /// <summary>
    /// POST with mixed binding. The mapping list is read from the body and pAccountingSystem from
    /// the query string. A client that put pAccountingSystem inside the JSON body would leave it at
    /// the int default of 0.
    /// </summary>
    [Route("SaveAnalysisMappings")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<ResponseStruct> SaveAnalysisMappings(List<AnalysisCategory> pMappings, int pAccountingSystem)
    {
        return await getWebService().SaveAnalysisMappings(pMappings, pAccountingSystem);
    }

    [Route("LoadRevCentreMapping")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<RevCentreMappingModel>> LoadRevCentreMapping()
    {
        return await getWebService().LoadRevCentreMapping();
    }

    /// <summary>
    /// A GET route, so pMonthEndID arrives in the query string, for example ?pMonthEndID=5.
    /// </summary>
    [Route("GenerateBalances")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> GenerateBalances(int pMonthEndID)
    {
        return await getWebService().GenerateBalances(pMonthEndID);
    }

    /// <summary>
    /// Differs from GenerateBalances by also passing an explicit balance and an opening-balance
    /// flag. The decimal is parsed from the query with the invariant culture, so
    /// ?pMonthEndID=5&amp;pBalance=100.50&amp;pIsOpenBalance=true gives a balance of 100.50.
    /// </summary>
    [Route("GenerateBalances1")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> GenerateBalances1(int pMonthEndID, decimal pBalance, bool pIsOpenBalance)
    {
        return await getWebService().GenerateBalances1(pMonthEndID, pBalance, pIsOpenBalance);
    }

    /// <summary>
    /// Takes no arguments; the check runs against whichever venue the session selects in
    /// getWebService.
    /// </summary>
    [Route("AllowMonthEndPreCheck")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> AllowMonthEndPreCheck()
    {
        return await getWebService().AllowMonthEndPreCheck();
    }

    [Route("GenerateMonthEndCheck")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> GenerateMonthEndCheck()
    {
        return await getWebService().GenerateMonthEndCheck();
    }

    /// <summary>
    /// Exposed as GET, so all six arguments come from the query string, including the month-end
    /// date (read with the invariant culture, so ISO-formatted dates are safest) and the acting
    /// user ID.
    /// </summary>
    [Route("doMonthEnd")]
    [LordaliaAuthorize()]
    [HttpGet]
    public async Task<bool> doMonthEnd(int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
    {
        return await getWebService().doMonthEnd(pMonthEndID, pMonthEndDate, pDetailedRadioButton, pMonthEndFilter, pAccountSummaryButton, pActiveUserID);
    }

    [Route("AllowMonthEndNotPreCheck")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> AllowMonthEndNotPreCheck(DateTime pCompareMonthDate)
    {
        return await getWebService().AllowMonthEndNotPreCheck(pCompareMonthDate);
    }

    /// <summary>
    /// This route and allowMonthEndNotPreCheckLoadData below take identical arguments and differ
    /// only in the builder method they call.
    /// </summary>
    [Route("allowMonthEndPreCheckLoadData")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<ResponseStruct> allowMonthEndPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
    {
        return await getWebService().allowMonthEndPreCheckLoadData(pCompareMonthDate, preCheck);
    }

    [Route("allowMonthEndNotPreCheckLoadData")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<ResponseStruct> allowMonthEndNotPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
    {
        return await getWebService().allowMonthEndNotPreCheckLoadData(pCompareMonthDate, preCheck);
    }

    [Route("getCurrentMonthEndDate")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<DateTime> getCurrentMonthEndDate()
    {
        return await getWebService().getCurrentMonthEndDate();
    }

    [Route("getMonthEndDateTime")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<DateTime> getMonthEndDateTime(DateTime pDate)
    {
        return await getWebService().getMonthEndDateTime(pDate);
    }

    [Route("GetLastMonthEndDate")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<DateTime> GetLastMonthEndDate()
    {
        return await getWebService().GetLastMonthEndDate();
    }

    /// <summary>
    /// A string result is written by the default string formatter as text/plain rather than as a
    /// JSON-quoted value. A null string becomes a 204 No Content response.
    /// </summary>
    [Route("UnallocatedPaymentsOrExpensesAccounts")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<string> UnallocatedPaymentsOrExpensesAccounts(DateTime pMonthEndDate)
    {
        return await getWebService().UnallocatedPaymentsOrExpensesAccounts(pMonthEndDate);
    }

    /// <summary>
    /// Although this is POST, both arguments are simple types and bind from the query string, so
    /// any request body is not read.
    /// </summary>
    [Route("loadDayEnds")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<DayEndDataTableModel>> loadDayEnds(int pFrom,string pSpecialText)
    {
        return await getWebService().loadDayEnds(pFrom, pSpecialText);
    }

    [Route("getLastDayEndDate")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<DateTime> getLastDayEndDate()
    {
        return await getWebService().getLastDayEndDate();
    }

    /// <summary>
    /// The venue passed in pVenueID only reaches the builder method. The builder itself is still
    /// created for the session venue, so the two IDs can name different venues.
    /// </summary>
    [Route("GetDayEndForceDays")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<int> GetDayEndForceDays(int pVenueID)
    {
        return await getWebService().GetDayEndForceDays(pVenueID);
    }

    /// <summary>
    /// Clients use the URL from the Route attribute; the lower-case h in the method name has no
    /// effect on it.
    /// </summary>
    [Route("DayEndHasProvisionalConfirmed")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> DayEndhasProvisionalConfirmed(bool pIncludeAccom, DateTime pDate)
    {
        return await getWebService().DayEndHasProvisionalConfirmed(pIncludeAccom, pDate);
    }

    [Route("DayEndHasUnprocessedSales")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> DayEndHasUnprocessedSales()
    {
        return await getWebService().DayEndHasUnprocessedSales();
    }

    /// <summary>
    /// The sequence name is forwarded unchanged, and the integer the builder returns is the
    /// response.
    /// </summary>
    [Route("GetnextValueSequence")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<int> GetnextValueSequence(string pSequenceName)
    {
        return await getWebService().GetnextValueSequence(pSequenceName);
    }

    /// <summary>
    /// pDEnd is the only complex parameter and is read from the JSON body. The other six arguments
    /// (recon ID, accommodation flag, recon date, creator, closing-stock flag and acting user) are
    /// query values.
    /// </summary>
    [Route("UpdateDayEndID")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> UpdateDayEndID(int pReconID, bool pIncludeAccomm, DateTime pReconDate, int pCreatedUserID, bool pDoClosingStock, int pActiveUserID, outputModel pDEnd)
    {
        return await getWebService().UpdateDayEndID(pReconID, pIncludeAccomm, pReconDate, pCreatedUserID, pDoClosingStock, pActiveUserID, pDEnd);
    }

    [Route("DayEndHasActiveOut")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> DayEndHasActiveOut()
    {
        return await getWebService().DayEndHasActiveOut();
    }

    [Route("dayEndClosePosTabs")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> DayEndClosePosTabs(DateTime pDate)
    {
        return await getWebService().DayEndClosePosTabs(pDate);
    }

    /// <summary>
    /// A POST whose arguments are all simple, so the recon ID, opening balance and user ID all
    /// travel in the query string.
    /// </summary>
    [Route("UpdateReconBalances")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> UpdateReconBalances(int pReconID, decimal pOpeningBalance, int pActiveUserID)
    {
        return await getWebService().UpdateReconBalances(pReconID, pOpeningBalance, pActiveUserID);
    }

    [Route("GetAccountingReconBalances")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<AccountingReconStruct> GetAccountingReconBalances(int pAccountingLedgerReconID)
    {
        return await getWebService().GetAccountingReconBalances(pAccountingLedgerReconID);
    }

    /// <summary>
    /// Clients reach DayEndGenTransButton through the route dayEndGenTrans, not through the method
    /// name.
    /// </summary>
    [Route("dayEndGenTrans")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> DayEndGenTransButton(int pActiveUserID)
    {
        return await getWebService().DayEndGenTransButton(pActiveUserID);
    }

    /// <summary>
    /// Enum parameters such as pReportAccountingType bind from the query by either member name or
    /// numeric value.
    /// </summary>
    [Route("CanExport")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<ResponseStruct> CanExport(ReportAccountingType pReportAccountingType, int pExportID, DateTime pExportDate)
    {
        return await getWebService().CanExport(pReportAccountingType, pExportID, pExportDate);
    }

    [Route("GetXeroDepAllocatedAndOutstanding")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<DepAppliedAndOutstandingStruct> GetXeroDepAllocatedAndOutstanding(ReportAccountingType pAccountingType, int pReconID, decimal pTotal)
    {
        return await getWebService().GetXeroDepAllocatedAndOutstanding(pAccountingType, pReconID, pTotal);
    }

    /// <summary>
    /// pBalances is the only body-bound parameter here. The report type, accounting type, recon ID
    /// and export date all come from the query string.
    /// </summary>
    [Route("AccountingSummaryDeposits")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<AccountingSummaryDepositsModel>> AccountingSummaryDeposits(AccountingSummaryDepositsReportType pReportType, ReportAccountingType AccountingType, int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
    {
        return await getWebService().AccountingSummaryDeposits(pReportType, AccountingType, pReconID, pBalances, pDateExported);
    }

    [Route("AccountingManualAdjustments")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<AccountingManualAdjustmentsModel>> AccountingManualAdjustments(ReportAccountingType AccountingType, int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
    {
        return await getWebService().AccountingManualAdjustments(AccountingType, pReconID, pBalances, pDateExported);
    }

    /// <summary>
    /// The report rows arrive in the body, and the builder returns the workbook as bytes. File
    /// wraps those bytes with an Excel content type and a download name, so the response is an
    /// attachment instead of JSON.
    /// </summary>
    [Route("AccountingSummaryDepositsExport")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<IActionResult> AccountingSummaryDepositsExport(AccountingSummaryDepositsReportType pReportType, List<AccountingSummaryDepositsModel> pReportdata)
    {
        byte[] output = await getWebService().AccountingSummaryDepositsExport(pReportType,pReportdata);
        return File(output, "application/vnd.ms-excel", "FileName");
    }

    [Route("AccountingSummaryExportPrintReport")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<AccountingSummaryExportModel> AccountingSummaryExportPrintReport(int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
    {
        return await getWebService().AccountingSummaryExportPrintReport(pStartReconID,pReconID,AccountingType,pDisplayRevCentres);
    }

    /// <summary>
    /// The sub-items routes are POST because the parent row pItem travels in the body. The
    /// remaining arguments repeat those of AccountingSummaryExportPrintReport.
    /// </summary>
    [Route("AccountingSummaryExportPrintReportSubItems")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<AccountingSummaryExportRow>> AccountingSummaryExportPrintReportSubItems(AccountingSummaryExportRow pItem, int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
    {
        return await getWebService().AccountingSummaryExportPrintReportSubItems(pItem,pStartReconID,pReconID,AccountingType,pDisplayRevCentres);
    }

    [Route("TrailBalanceReport")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<TrailBalanceModel> TrailBalanceReport(int pReconID, ReportAccountingType AccountingType)
    {
        return await getWebService().TrailBalanceReport(pReconID, AccountingType);
    }

    /// <summary>
    /// Same pattern as the other sub-item routes: the parent row comes from the body, and the recon
    /// ID and accounting type come from the query.
    /// </summary>
    [Route("TrailBalancePrintReportSubItems")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<TrailBalanceRow>> TrailBalancePrintReportSubItems(TrailBalanceRow pItem, int pReconID, ReportAccountingType AccountingType)
    {
        return await getWebService().TrailBalancePrintReportSubItems(pItem, pReconID, AccountingType);
    }

    [Route("GetDepositLedgerReportData")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<AccountingReconStruct> GetDepositLedgerReportData(int pReconID)
    {
        return await getWebService().GetDepositLedgerReportData(pReconID);
    }

    [Route("GetAcountingSummaryData")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<AccountingExportStruct> GetAcountingSummaryData(ReportAccountingType pType, int pReconID)
    {
        return await getWebService().GetAcountingSummaryData(pType, pReconID);
    }

    /// <summary>
    /// The guest, debtor and deposit ledger reports each take only a recon ID. Their sub-item
    /// routes further down also take the parent row from the body.
    /// </summary>
    [Route("GuestLedgerPrintReport")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<GuestLedgerModel> GuestLedgerPrintReport(int pReconID)
    {
        return await getWebService().GuestLedgerPrintReport(pReconID);
    }

    [Route("DebtorprintReport")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<DebtorLedgerModel> DebtorprintReport(int pReconID)
    {
        return await getWebService().DebtorprintReport(pReconID);
    }

    [Route("DepositLedgerPrintReport")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<DepositLedgerModel> DepositLedgerPrintReport(int pReconID)
    {
        return await getWebService().DepositLedgerPrintReport(pReconID);
    }

    [Route("LoadAllBudgets")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<SdhBudgetModel>> LoadAllBudgets()
    {
        return await getWebService().LoadAllBudgets();
    }

    /// <summary>
    /// Shares its signature with GetAcountingExportParamReportData: the recon ID and export date
    /// come from the query and the balances from the body. The two routes call different builder
    /// methods.
    /// </summary>
    [Route("GetAccountingExportData")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<AccountingExportStruct> GetAccountingExportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
    {
        return await getWebService().GetAccountingExportData(pReconID, pBalances, pDateExported);
    }

    /// <summary>
    /// From here the authorization attribute is written without parentheses. It is the same
    /// parameterless attribute as above.
    /// </summary>
    [Route("loadAccountsExported")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<AccountingExportData>> loadAccountsExported(int pFrom)
    {
        return await getWebService().loadAccountsExported(pFrom);
    }

    [Route("LoadCommissions")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<SdhCommissionTransactionsModel> LoadCommissions(int pAccountID)
    {
        return await getWebService().LoadCommissions(pAccountID);
    }

    [Route("SkipAccountingExport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> SkipAccountingExport()
    {
        return await getWebService().SkipAccountingExport();
    }

    /// <summary>
    /// This and CheckedInReservationsExists both take the export date from the query and return the
    /// builder's yes/no answer as a JSON boolean.
    /// </summary>
    [Route("NoshowReservationsExists")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> NoshowReservationsExists(DateTime pExportDate)
    {
        return await getWebService().NoshowReservationsExists(pExportDate);
    }

    [Route("CheckedInReservationsExists")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> CheckedInReservationsExists(DateTime pExportDate)
    {
        return await getWebService().CheckedInReservationsExists(pExportDate);
    }

    [Route("CheckPastelIDsOnProducts")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> CheckPastelIDsOnProducts()
    {
        return await getWebService().CheckPastelIDsOnProducts();
    }

    /// <summary>
    /// The checks that return ResponseStruct pass the builder's structured result through, while
    /// the bool checks give only true or false.
    /// </summary>
    [Route("ValidateAccountData")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> ValidateAccountData()
    {
        return await getWebService().ValidateAccountData();
    }

    [Route("CheckZeroIDsOnProducts")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> CheckZeroIDsOnProducts()
    {
        return await getWebService().CheckZeroIDsOnProducts();
    }

    [Route("ValidateGLCodes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> ValidateGLCodes(int pExportID, int pAccountingType)
    {
        return await getWebService().ValidateGLCodes(pExportID, pAccountingType);
    }

    [Route("CheckDuplicateTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> CheckDuplicateTypes()
    {
        return await getWebService().CheckDuplicateTypes();
    }

    [Route("ValidateTaxMapping")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> ValidateTaxMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
    {
        return await getWebService().ValidateTaxMapping(pExportID, pAccountingSystem, pReportAccountingType);
    }

    /// <summary>
    /// Both ValidateRevCentreMapping overloads share an action name and are told apart only by
    /// their Route attributes. GetValidateRevCentreMapping reaches this parameterless bool version;
    /// ValidateRevCentreMapping reaches the three-argument version below.
    /// </summary>
    [Route("GetValidateRevCentreMapping")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> ValidateRevCentreMapping()
    {
        return await getWebService().ValidateRevCentreMapping();
    }

    [Route("ValidateRevCentreMapping")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> ValidateRevCentreMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
    {
        return await getWebService().ValidateRevCentreMapping(pExportID, pAccountingSystem, pReportAccountingType);
    }

    /// <summary>
    /// Takes only the export ID from the query; what is posted and where is handled by the builder.
    /// </summary>
    [Route("PostToSage")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> PostToSage(int pAccountingExportID)
    {
        return await getWebService().PostToSage(pAccountingExportID);
    }

    /// <summary>
    /// pData is bound from the JSON body and forwarded whole.
    /// </summary>
    [Route("PostToSummary")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> PostToSummary(AccountingPostData pData)
    {
        return await getWebService().PostToSummary(pData);
    }

    /// <summary>
    /// Creating an export is a GET, with the date and user ID in the query. Saving an export is a
    /// POST, but its two arguments are also query values.
    /// </summary>
    [Route("CreateAccountingExport")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> CreateAccountingExport(DateTime pCreateDate, int pActiveUserID)
    {
        return await getWebService().CreateAccountingExport(pCreateDate, pActiveUserID);
    }

    [Route("SaveAccountingExport")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> SaveAccountingExport(DateTime pExportDate, int pActiveUserID)
    {
        return await getWebService().SaveAccountingExport(pExportDate, pActiveUserID);
    }

    /// <summary>
    /// Returns the builder's list of strings as a JSON array. pIsDayEnd is forwarded to the builder
    /// together with the recon ID.
    /// </summary>
    [Route("GetInValidPastelAccounts")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<string>> GetInValidPastelAccounts(int pReconID, bool pIsDayEnd)
    {
        return await getWebService().GetInValidPastelAccounts(pReconID, pIsDayEnd);
    }

    [Route("GetDuplicateAccNumbers")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<string>> GetDuplicateAccNumbers()
    {
        return await getWebService().GetDuplicateAccNumbers();
    }

    [Route("LoadGLCodes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SdlGLCodeModel>> LoadGLCodes()
    {
        return await getWebService().LoadGLCodes();
    }

    /// <summary>
    /// Unlike LoadGLCodes, which returns a list, this route returns a single model.
    /// </summary>
    [Route("LoadGLCode1")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<SdlGLCodeModel> LoadGLCode1()
    {
        return await getWebService().LoadGLCode1();
    }

    [Route("GetRevCentreGLCodes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SdlGLCodeModel>> GetRevCentreGLCodes()
    {
        return await getWebService().GetRevCentreGLCodes();
    }

    [Route("GetTaxMappings")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<TaxMapping>> GetTaxMappings()
    {
        return await getWebService().GetTaxMappings();
    }

    [Route("GetTaxes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<TaxMapping>> GetTaxes()
    {
        return await getWebService().GetTaxes();
    }

    /// <summary>
    /// The GL code model comes from the body, and the builder renders it to bytes, which are
    /// returned as an Excel attachment in the same way as the deposits export.
    /// </summary>
    [Route("ExportGLCodesToExcel")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IActionResult> ExportGLCodesToExcel(SdlGLCodesWebModel pData)
    {
        byte[] output = await getWebService().ExportGLCodesToExcel(pData);
        return File(output, "application/vnd.ms-excel", "FileName");
    }

    /// <summary>
    /// A string result again, so it goes out as text/plain, or as 204 when the builder returns
    /// null.
    /// </summary>
    [Route("GetExportedTaxInvoiceNumber")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<string> GetExportedTaxInvoiceNumber(int pAccountingExportID, int pAccountingSystem)
    {
        return await getWebService().GetExportedTaxInvoiceNumber(pAccountingExportID, pAccountingSystem);
    }

    /// <summary>
    /// pIsConference is optional; leaving it out of the query string sends false to the builder.
    /// </summary>
    [Route("EmailAllStatements")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<ResponseStruct> EmailAllStatements(int pActiveUserID,bool pIsConference=false)
    {
        return await getWebService().EmailAllStatements(pActiveUserID, pIsConference);
    }

    [Route("GetAcountingExportParamReportData")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<AccountingExportStruct> GetAcountingExportParamReportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
    {
        return await getWebService().GetAcountingExportParamReportData(pReconID, pBalances, pDateExported);
    }

    [Route("GuestLedgerPrintReportSubItems")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<GuestLedgerRow>> GuestLedgerPrintReportSubItems(GuestLedgerRow pItem, int pReconID)
    {
        return await getWebService().GuestLedgerPrintReportSubItems(pItem, pReconID);
    }

    /// <summary>
    /// Mirrors GetAccountingExportData with an extra pDisplayRevCentres flag. Only pBalances is
    /// read from the body.
    /// </summary>
    [Route("GetCloseAndPostAccountingSummaryReport")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<AccountingSummaryExportModel> GetCloseAndPostAccountingSummaryReport(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported, bool pDisplayRevCentres)
    {
        return await getWebService().GetCloseAndPostAccountingSummaryReport(pReconID, pBalances, pDateExported, pDisplayRevCentres);
    }

    [Route("DebtorLedgerprintReportSubItems")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<DebtorLedgerRow>> DebtorLedgerprintReportSubItems(DebtorLedgerRow pItem, int pReconID)
    {
        return await getWebService().DebtorLedgerprintReportSubItems(pItem, pReconID);
    }

    [Route("DepositLedgerPrintReportSubItems")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<DepositLedgerRow>> DepositLedgerprintReportSubItems(DepositLedgerRow pItem, int pReconID)
    {
        return await getWebService().DepositLedgerprintReportSubItems(pItem, pReconID);
    }

    /// <summary>
    /// The parent row is the only body value. The other eight arguments, including pDebtor and both
    /// close dates, must all be supplied in the query string.
    /// </summary>
    [Route("GetCloseAndPostAccountingSummarySubItems")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<AccountingSummaryExportRow>> GetCloseAndPostAccountingSummarySubItems(AccountingSummaryExportRow pItem, int pReconID, DateTime pCloseDate, decimal pClosingBalance, string pDebtor, decimal pOpeningBalance, DateTime pPrevCloseDate, DateTime pDateExported, bool pDisplayRevCentres)
    {
        return await getWebService().GetCloseAndPostAccountingSummarySubItems(pItem, pReconID, pCloseDate, pClosingBalance, pDebtor, pOpeningBalance, pPrevCloseDate, pDateExported, pDisplayRevCentres);
    }

    /// <summary>
    /// The budget list comes from the body and the user ID from the query. The response is whatever
    /// list the builder returns after saving.
    /// </summary>
    [Route("SaveAllBudgets")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<SdhBudgetModel>> SaveAllBudgets(List<SdhBudgetModel> pBudgets, int pActiveUserID)
    {
        return await getWebService().SaveAllBudgets(pBudgets, pActiveUserID);
    }

    [Route("SaveAllGLCodes")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<SdlGLCodeModel>> SaveAllGLCodes(List<SdlGLCodeModel> pGLCodes)
    {
        return await getWebService().SaveAllGLCodes(pGLCodes);
    }

    [Route("SaveTaxMappings")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<ResponseStruct> SaveTaxMappings(List<TaxMapping> pTaxMappings, int pAccountingSystem)
    {
        return await getWebService().SaveTaxMappings(pTaxMappings, pAccountingSystem);
    }

    /// <summary>
    /// The body is a bare JSON array of transaction IDs, such as [12, 15]. The reference text,
    /// write-off flag and user ID are query values.
    /// </summary>
    [Route("AutoPayCommissionsList")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> AutoPayCommissionsList(List<int> pTransIDs, string pReferenceText, bool pIsWriteOff, int pActiveUserID)
    {
        return await getWebService().AutoPayCommissionsList(pTransIDs, pReferenceText, pIsWriteOff, pActiveUserID);
    }

    /// <summary>
    /// The body is a JSON array of the nested XeroAccount model; the builder combines it into a
    /// single SdlGLCodesWebModel.
    /// </summary>
    [Route("LoadGLCodesData")]  
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<SdlGLCodesWebModel> LoadGLCodesData(List<SdlGLCodesWebModel.XeroAccount> pXeroAccounts)
    {
        return await getWebService().LoadGLCodesData(pXeroAccounts);
    }

    /// <summary>
    /// POST with only a query-string user ID; no body is read.
    /// </summary>
    [Route("UpdateGLMapping")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<ResponseStruct> UpdateGLMapping(int pActiveUserID)
    {
        return await getWebService().UpdateGLMapping(pActiveUserID);
    }

    /// <summary>
    /// pAllocationData is bound from the JSON body, and the acting user ID comes from the query.
    /// </summary>
    [Route("AllocatePaymentToInvoices")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> AllocatePaymentToInvoices(AllocatePaymentToInvoiceStruct pAllocationData, int pActiveUserID)
    {
        return await getWebService().AllocatePaymentToInvoices(pAllocationData, pActiveUserID);
    }

    /// <summary>
    /// Builds the same kind of builder as getWebService, but for an explicit venue and with guards.
    /// It returns null if the configuration list is null or empty, or if the first entry's ApiPath
    /// is null or empty. Later entries are never tried, so a first entry without a path still
    /// yields null.
    /// </summary>
    private AccountingWebserviceBuilder getAccountingWebService(int pVenueID)
    {
        IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
        List<Services.Models.Manager.DatabaseConfigManager> databaseConfigManager = databaseConfigManagerBuilder.GetUrls(pVenueID);

        if (databaseConfigManager == null || databaseConfigManager.Count <= 0)
            return null;
        Services.Models.Manager.DatabaseConfigManager databaseConfigManager1 = databaseConfigManager[0];
        if (string.IsNullOrEmpty(databaseConfigManager1.ApiPath))
            return null;
        ICommunicationWrapper communicationWrapper = _restClientFactory(_httpClientFactory, databaseConfigManager1.ApiPath, pVenueID);

        return new AccountingWebserviceBuilder(_mapper, communicationWrapper);
    }

    /// <summary>
    /// Marked [AllowAnonymous] and not [LordaliaAuthorize]. The venue comes from pVenueID rather
    /// than the session, which is why it uses getAccountingWebService instead of getWebService.
    /// </summary>
    [Route("GetGLMapping")]
    [HttpGet]
    [AllowAnonymous]
    public async Task<string> GetGLMapping(int pVenueID, int pUserID)
    {
        AccountingWebserviceBuilder accountingWebserviceBuilder = getAccountingWebService(pVenueID);
        // No usable configuration for the venue ends the request here; a null string result is
        // sent as 204 No Content.
        if (accountingWebserviceBuilder == null)
            return null;
        JObject result = await accountingWebserviceBuilder.GetGLMapping(pUserID);
        // JsonConvert turns the JObject into JSON text, which the string formatter then sends as
        // text/plain. A null JObject becomes the four-character text null rather than an empty
        // response.
        return JsonConvert.SerializeObject(result);
    }

    [Route("GetAccountingData")]
    [HttpGet]
    [AllowAnonymous]
    public async Task<string> GetAccountingData(int pVenueID, int pAccountingType, int pExportID)
    {
        AccountingWebserviceBuilder accountingWebserviceBuilder = getAccountingWebService(pVenueID);
        if (accountingWebserviceBuilder == null)
            return null;
        JObject result = await accountingWebserviceBuilder.GetAccountingData(pAccountingType, pExportID);
        return JsonConvert.SerializeObject(result);
    }

    /// <summary>
    /// pAccountingData is typed object, so it binds from the body as the JSON input formatter's
    /// generic representation and is forwarded untouched. The builder's result is returned without
    /// any further serialization here.
    /// </summary>
    [Route("UpdateAccountingData")]
    [HttpPost]
    [AllowAnonymous]
    public async Task<string> UpdateAccountingData(int pVenueID, Object pAccountingData)
    {
        AccountingWebserviceBuilder accountingWebserviceBuilder = getAccountingWebService(pVenueID);
        if (accountingWebserviceBuilder == null)
            return null;
        var result = await accountingWebserviceBuilder.UpdateAccountingData(pAccountingData);
        return result;
    }

    /// <summary>
    /// Same lookup and arguments as GetAccountingData, but POST, and it returns the JObject itself
    /// so the output formatter serializes it. All three arguments are still read from the query
    /// string.
    /// </summary>
    [Route("GetAccountingData1")]
    [HttpPost]
    [AllowAnonymous]
    public async Task<JObject> GetAccountingData1(int pVenueID,int pAccountingType, int pExportID)
    {
        AccountingWebserviceBuilder accountingWebserviceBuilder = getAccountingWebService(pVenueID);
        if (accountingWebserviceBuilder == null)
            return null;
        JObject result = await accountingWebserviceBuilder.GetAccountingData1(pAccountingType, pExportID);
        return result;
    }
}
