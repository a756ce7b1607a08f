/*
 * Turns each report request into one call on an injected communication wrapper: every public
 * method builds a relative endpoint path with a query string from its arguments, adds a request
 * body for some calls, and passes both with an HTTP verb to WebApiCall. The result is returned as
 * the wrapper gives it. Dates in the query mostly use the fixed patterns "yyyy-MM-dd HH:mm:ss" or
 * "yyyy-MM-dd". Booleans, enums and numbers use their default text. Methods that return byte
 * arrays add one check: a null or empty array becomes an exception with the message "File not
 * found". The methods share only the two fields set by the constructor, need no call order, and
 * rethrow whatever they catch unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;

namespace Lordalia.Api.Services.Builders;

/// <summary>
/// Every public member is an async method that awaits exactly one WebApiCall. A caller must await
/// each returned task to see failures. Nothing is cached between calls, and no method relies on
/// another having run first, so the methods can be called in any order.
/// </summary>
public class ReportsWebServiceBuilder
{
    private IMapper _mapper;
    /// <summary>
    /// Readonly, so the wrapper given at construction serves every request for the whole life of
    /// the instance. The same wrapper handles GET and POST calls, calls with and without a body,
    /// and calls that pass the extra numeric argument.
    /// </summary>
    private readonly ICommunicationWrapper _restClient;

    /// <summary>
    /// Stores both arguments as given, with no null checks. If restClient is null, the failure
    /// appears only when a report method first dereferences it. That happens inside the method's
    /// try block and comes out when its task is awaited.
    /// </summary>
    public ReportsWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
    {
        _mapper = mapper;
        _restClient = restClient;
    }

    /// <summary>
    /// Gets list of Product Types that can be used on reports
    /// </summary>
    /// <param name="pIncludeConf"> Include conference product types.</param>
    /// <returns></returns>
    public async Task<List<TypeStruct>> LoadReportProductTypes(bool pIncludeConf)
    {
        try
        {
            // Sent as a GET to LoadReportProductTypes with the flag in the query. A bool converts
            // through its default text, so true becomes pIncludeConf=True and false becomes
            // pIncludeConf=False. The typed list comes back from the wrapper with no further
            // checks.
            return await _restClient.WebApiCall<List<TypeStruct>>("LoadReportProductTypes?pIncludeConf=" + pIncludeConf,
                Method.Get);
        }
        catch (Exception ex)
        {
            // The bare throw rethrows the caught exception with its original stack trace, so
            // callers see exactly what WebApiCall raised. Every method below ends with this same
            // catch.
            throw;
        }
    }

    /// <summary>
    /// Saves List of Reports to favourites.
    /// </summary>
    /// <param name="pFavourites"> List of Reports Struct.</param>
    /// <param name="pUserID"> Employee ID of user which the values will be saved against</param>
    /// <returns></returns>
    public async Task<List<ReportStruct>> SaveFavourites(List<ReportStruct> pFavourites, int pUserID)
    {
        try
        {
            // Only the user ID travels in the query; the favourites list is sent as the POST body.
            // The method returns the wrapper's result, not the pFavourites list that was passed
            // in.
            return await _restClient.WebApiCall<List<ReportStruct>>("SaveFavouriteReports?pUserID=" + pUserID,
                pFavourites, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Gets the list of reports
    /// </summary>
    /// <param name="pAppType"></param>
    /// <param name="pInclude"></param>
    /// <returns></returns>
    public async Task<List<ReportInfo>> GetAllReportsList(ShAppTypes pAppType, bool pInclude)
    {
        try
        {
            // The endpoint, GetReportsList, has a different name from this method. pAppType is
            // appended through the enum's default ToString, which gives the member name for a
            // defined value and the underlying number otherwise. pInclude becomes True or False.
            return await _restClient.WebApiCall<List<ReportInfo>>(
                "GetReportsList?pAppType=" + pAppType + "&pInclude=" + pInclude, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #region Load Reports on activation

    /// <summary>
    /// Gets the users favourite Reports
    /// </summary>
    /// <param name="pUserID"> Employee ID of user which the values will be saved against</param>
    /// <returns></returns>
    public async Task<List<ReportStruct>> GetFavouriteReports(int pUserID)
    {
        try
        {
            // Reads favourites back with a GET keyed on pUserID, the same query field
            // SaveFavourites uses. The endpoint name, LoadReportFavourites, differs from this
            // method's name.
            return await _restClient.WebApiCall<List<ReportStruct>>("LoadReportFavourites?pUserID=" + pUserID,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Stored Report

    /// <summary>
    /// Gets the list of stored reports
    /// </summary>
    /// <returns></returns>
    public async Task<List<OnlineReportInfo>> GetOnlineReports()
    {
        try
        {
            // A GET with no parameters and no query string. The typed list is passed straight back
            // to the caller.
            return await _restClient.WebApiCall<List<OnlineReportInfo>>("GetOnlineReports",
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Deletes the selected stored report
    /// </summary>
    /// <param name="pFilename"></param>
    /// <returns></returns>
    public async Task<bool> DeleteOnlineReport(string pFilename)
    {
        try
        {
            // Deletion goes through a GET, with the filename placed directly after pFilename=. A
            // null pFilename concatenates as nothing, which gives DeleteOnlineReport?pFilename=
            // with an empty value. The bool result is returned without being inspected.
            return await _restClient.WebApiCall<bool>("DeleteOnlineReport?pFilename=" + pFilename, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Downloads the selected stored report
    /// </summary>
    /// <param name="pFilename"></param>
    /// <returns></returns>
    public async Task<byte[]> ExportOnlineReport(string pFilename)
    {
        try
        {
            // Unlike DeleteOnlineReport, this call uses POST with a null body and passes the extra
            // numeric argument 1800000, which the shorter calls leave out. The filename is the
            // only query field.
            var result = await _restClient.WebApiCall<byte[]>("ExportOnlineReport?pFilename=" + pFilename, null,
                Method.Post, 1800000);

            // The || short-circuits, so Length is read only when result is not null. A missing
            // array and a zero-length array are both treated as a missing file.
            if (result == null || result.Length == 0)
            {
                // This exception is thrown inside the try, so the catch below catches it and
                // rethrows it. Callers therefore get a plain Exception with this message, never a
                // null or empty array.
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Detailed Account Invoices

    /// <summary>
    /// Generate account invoices
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pByEffective"></param>
    /// <returns></returns>
    public async Task<bool> GenerateDetailedAccountInvoices(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
    {
        try
        {
            // Unlike most date-taking methods here, these two dates are concatenated without a
            // format string. They therefore use DateTime's default ToString for the current
            // culture. The bool result comes from a GET.
            return await _restClient.WebApiCall<bool>(
                "GenerateDetailedAccountInvoices?pStartDate=" + pStartDate + "&pEndDate=" + pEndDate + "&pByEffective=" +
                pByEffective, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region UserAdmin Reports

    /// <summary>
    /// Gets the Birthdays and Anniversaries Report
    /// </summary>
    /// <returns></returns>
    public async Task<ReportModel> GetBirthdaysAnniversariesTestReport()
    {
        try
        {
            // Uses the two-argument overload with POST, so no body argument is given. The endpoint
            // is reached by name alone, with no query string.
            return await _restClient.WebApiCall<ReportModel>(
                "GetBirthdaysAnniversariesTestReport", Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region REPORT CONVERSIONS

    /// <summary>
    /// The ReportExportRequest is posted as the body and a byte array is expected back. The guard
    /// below turns a missing or empty file into an exception instead of returning it.
    /// </summary>
    public async Task<byte[]> ConvertReportToExcel(ReportExportRequest pRequest)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>("ConvertReportToExcel", pRequest, Method.Post);

            // The same null-or-empty guard appears in every byte-array method. A successful return
            // therefore always holds at least one byte.
            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Posts the selected ReportModel to ExportMonthEnd and applies the same guard, so the returned
    /// array is never null or empty.
    /// </summary>
    public async Task<byte[]> ExportMonthEnd(ReportModel pSelected)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>("ExportMonthEnd", pSelected, Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Sends a whole ReportModel as the POST body. This is the same type most methods here return,
    /// so a model fetched by one of them can be passed on. A null or empty result raises "File not
    /// found".
    /// </summary>
    public async Task<byte[]> ConvertReportToPDF(ReportModel pReport)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>("ConvertReportToPDF", pReport, Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Posting to Pastel

    /// <summary>
    /// The export ID is the only input and travels in the query, with a null POST body. The
    /// returned bytes must be non-empty, or the method throws.
    /// </summary>
    public async Task<byte[]> PostToPastel(int pAccountingExportID)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>("PostToPastel?pAccountingExportID=" + pAccountingExportID,
                null,
                Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Like the single-ID export above, with pAccountingType appended as a plain int. For example,
    /// IDs 15 and 2 give ?pAccountingExportID=15&amp;pAccountingType=2.
    /// </summary>
    public async Task<byte[]> PostToPastelSummary(int pAccountingExportID, int pAccountingType)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>("PostToPastelSummary?pAccountingExportID=" +
                                                              pAccountingExportID +
                                                              "&pAccountingType=" + pAccountingType, null,
                Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Financial Reports

    /// <summary>
    /// pCloseDate uses yyyy-MM-dd HH:mm:ss, a 24-hour clock with seconds, so 2:05:09 PM appears as
    /// 14:05:09. pExportId follows as plain int text, and the call is a GET.
    /// </summary>
    public async Task<ReportModel> GenerateDepositsOnHandReport(DateTime pCloseDate, int pExportId)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDepositsOnHandReport?pCloseDate=" + pCloseDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pExportId=" + pExportId, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The query fields follow the signature order: the deposit flag as True/False, the export ID
    /// as an int, then the close date formatted with seconds.
    /// </summary>
    public async Task<ReportModel> GenerateAllDebtorsReport(bool pExcludeDeposits, int pExportID, DateTime pCloseDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateAllDebtorsReport?pExcludeDeposits=" + pExcludeDeposits + "&pExportID=" + pExportID +
                "&pCloseDate=" +
                pCloseDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Built exactly like GenerateAllDebtorsReport, with the same three query fields; only the
    /// endpoint name differs.
    /// </summary>
    public async Task<ReportModel> GenerateGuestDebtorsReport(bool pExcludeDeposits, int pExportID, DateTime pCloseDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateGuestDebtorsReport?pExcludeDeposits=" + pExcludeDeposits + "&pExportID=" + pExportID +
                "&pCloseDate=" + pCloseDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pOpenBal is a decimal concatenated with its default ToString, which keeps trailing zeros and
    /// follows the current culture. Where the decimal separator is a point, 1500.50m is sent as
    /// 1500.50.
    /// </summary>
    public async Task<ReportModel> GenerateDisplayDetailTransactionsReport(int pExportId, bool pGuestOnly,
        DateTime pCloseDate, decimal pOpenBal)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDisplayDetailTransactionsReport?pExportId=" + pExportId + "&pGuestOnly=" + pGuestOnly +
                "&pCloseDate=" + pCloseDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pOpenBal=" + pOpenBal, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Five query fields in signature order. pSummarise becomes True or False, pAccount is an int,
    /// and pOpenBal again uses the decimal's default text.
    /// </summary>
    public async Task<ReportModel> GenerateSelectedCompanyReport(int pExportId, bool pSummarise, DateTime pCloseDate,
        decimal pOpenBal, int pAccount)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateSelectedCompanyReport?pExportId=" + pExportId + "&pSummarise=" + pSummarise + "&pCloseDate=" +
                pCloseDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pOpenBal=" + pOpenBal + "&pAccount=" + pAccount,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Both dates use the same seconds pattern. A close date and a previous close date that fall on
    /// the same day still produce different values if their times differ.
    /// </summary>
    public async Task<ReportModel> GenerateDepositsRecAndAppliedReport(int pExportId, DateTime pCloseDate,
        decimal pOpenBal, DateTime pPrevCloseDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDepositsRecAndAppliedReport?pExportId=" + pExportId + "&pCloseDate=" +
                pCloseDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pOpenBal=" + pOpenBal + "&pPrevCloseDate=" +
                pPrevCloseDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Six query fields: the export ID, two flags, the two dates with seconds, then the opening
    /// balance in default decimal text. Everything is carried by a GET, with no body.
    /// </summary>
    public async Task<ReportModel> GenerateDisplayAsPostedReport(int pExportId, bool pSummarise, bool pGuestOnly,
        DateTime pCloseDate, DateTime pPrevCloseDate, decimal pOpenBal)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDisplayAsPostedReport?pExportId=" + pExportId + "&pSummarise=" + pSummarise +
                "&pGuestOnly=" + pGuestOnly + "&pCloseDate=" + pCloseDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pPrevCloseDate=" + pPrevCloseDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pOpenBal=" + pOpenBal,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The method name differs from the endpoint. It calls GenerateDetailExportReport with pReconID
    /// in the query and the printing data as the POST body. A null or empty byte array raises "File
    /// not found".
    /// </summary>
    public async Task<byte[]> DownloadDetailExport(int pReconID, DetailExportPrintingData pDetailExportPrintingData)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>(
                "GenerateDetailExportReport?pReconID=" + pReconID, pDetailExportPrintingData,
                Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate detail export report for day end report
    /// </summary>
    /// <param name="pStartReconID"></param>
    /// <param name="pReconID"></param>
    /// <param name="AccountingType">base, actual, etc.</param>
    /// <param name="pDisplayRevCentres"></param>
    /// <returns></returns>
    public async Task<byte[]> DownloadDetailExport(int pStartReconID, int pReconID, ReportAccountingType AccountingType,
        bool pDisplayRevCentres)
    {
        try
        {
            // This overload reaches the same GenerateDetailExportReport endpoint by GET instead,
            // with four query fields and the extra argument 1800000. AccountingType is appended by
            // enum name, and its query key keeps the parameter's capital A.
            var result = await _restClient.WebApiCall<byte[]>(
                "GenerateDetailExportReport?pStartReconID=" + pStartReconID +
                "&pReconID=" + pReconID +
                "&AccountingType=" + AccountingType +
                "&pDisplayRevCentres=" + pDisplayRevCentres, Method.Get,
                1800000);

            // Same guard as the first overload, so neither overload ever returns an empty file.
            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A GET returning a ReportModel. pReportAccountingType is appended through the enum's
    /// ToString, so a defined value appears as its member name and an undefined one as its number.
    /// </summary>
    public async Task<ReportModel> GenerateSummaryExportReport(int pFromReconID, int pReconID,
        ReportAccountingType pReportAccountingType, bool pDisplayRevCentres)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateSummaryExportReport?pFromReconID=" + pFromReconID + "&pReconID=" + pReconID +
                "&pReportAccountingType=" + pReportAccountingType + "&pDisplayRevCentres=" + pDisplayRevCentres,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Commission Reports

    /// <summary>
    /// No parameters; the endpoint name alone is requested by GET.
    /// </summary>
    public async Task<ReportModel> GetCommissionsOutstandingReport()
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCommissionsOutstandingReport",
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Also a bare GET with no query string, differing from the outstanding-commissions call only
    /// in endpoint name.
    /// </summary>
    public async Task<ReportModel> GetCommissionsPaidReport()
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCommissionsPaidReport",
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates go in the query and the product type list goes in the POST body. pIncludeCompTypes
    /// leads the query as True or False.
    /// </summary>
    public async Task<ReportModel> GetTopTourOperatorReport(bool pIncludeCompTypes, DateTime pStartDate,
        DateTime pEndDate, List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetTopTourOperatorReport?pIncludeCompTypes=" + pIncludeCompTypes + "&pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Debtor Reports

    /// <summary>
    /// Two dates with seconds in a GET. A start later than the end is passed through unchanged,
    /// because nothing here compares them.
    /// </summary>
    public async Task<ReportModel> GetCompaniesPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetCompaniesPaymentsReceivedReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pDateFilter is an int appended as its digits, so 2 gives &amp;pDateFilter=2. How it is
    /// interpreted is left to the endpoint.
    /// </summary>
    public async Task<ReportModel> GetCancelledCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate,
        int pDateFilter)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetCancelledCompanyInvoicesReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pDateFilter=" + pDateFilter, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pByEffective is sent as True or False after the two dates.
    /// </summary>
    public async Task<ReportModel> GetActiveCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate,
        bool pByEffective)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetActiveCompanyInvoicesReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByEffective=" + pByEffective,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same three query fields as GetActiveCompanyInvoicesReport, sent to a different endpoint.
    /// </summary>
    public async Task<ReportModel> GetCommissionTransactionReport(DateTime pStartDate, DateTime pEndDate,
        bool pByEffective)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetCommissionTransactionReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByEffective=" + pByEffective,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A GET with just the two dates, both with seconds.
    /// </summary>
    public async Task<ReportModel> GetCompanyDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetCompanyDepositsAppliedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Mirrors GetCompanyDepositsAppliedReport; only the endpoint name differs.
    /// </summary>
    public async Task<ReportModel> GetCompanyDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetCompanyDepositsReceivedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Three bools follow the dates as True/False. The same five-field query shape is used by
    /// GetGuestUninvoicedTransactionsReport and GetUninvoicedTransAccountsReport against their own
    /// endpoints.
    /// </summary>
    public async Task<ReportModel> GetUninvoicedTransCompaniesReport(DateTime pStartDate, DateTime pEndDate,
        bool pCharges, bool pExpenses, bool pPayments)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetUninvoicedTransCompaniesReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pCharges=" + pCharges + "&pExpenses=" +
                pExpenses + "&pPayments=" + pPayments, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// No query string. The line break before the comma does not change the call.
    /// </summary>
    public async Task<ReportModel> GetAgentRatesReport()
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetAgentRatesReport"
                , Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Sales Revenue Reports

    /// <summary>
    /// Sales Revenue CMS Invoice
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetSalesRevInvoiceCMSReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // Both dates use the seconds pattern, so a start at midnight ends in 00:00:00. The
            // result is the ReportModel from a GET.
            return await _restClient.WebApiCall<ReportModel>(
                "GetSalesRevInvoiceCMSReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Sales Revenue RES
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pInclConf"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetSalesRevenueRESReport(DateTime pStartDate, DateTime pEndDate, bool pInclConf)
    {
        try
        {
            // Adds pInclConf as True or False after the two dates.
            return await _restClient.WebApiCall<ReportModel>(
                "GetSalesRevenueRESReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pInclConf=" + pInclConf, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Sales Revenue RES Invoice
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetSalesRevInvoiceRESReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // Same date pair and verb as GetSalesRevInvoiceCMSReport; only the endpoint differs.
            return await _restClient.WebApiCall<ReportModel>(
                "GetSalesRevInvoiceRESReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Function Planner Reports

    /// <summary>
    ///  Function Planner Cancelled Function Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetCancelledFunctionsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // A GET with the start and end dates. Nothing here checks that the range is non-empty.
            return await _restClient.WebApiCall<ReportModel>(
                "GetCancelledFunctionsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Function Planner Function By Day Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pInclOutOfService"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetFunctionByDayReport(DateTime pStartDate, bool pInclOutOfService)
    {
        try
        {
            // Only one date is sent, followed by pInclOutOfService as True or False.
            return await _restClient.WebApiCall<ReportModel>(
                "GetFunctionByDayReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pInclOutOfService=" + pInclOutOfService, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Function Planner Weekly Function Summary Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pInclOutOfService"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetWeeklyFunctionSummaryReport(DateTime pStartDate, bool pInclOutOfService)
    {
        try
        {
            // Same query as GetFunctionByDayReport; only the endpoint name differs.
            return await _restClient.WebApiCall<ReportModel>(
                "GetWeeklyFunctionSummaryReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pInclOutOfService=" + pInclOutOfService, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Function Planner Functions With Credit Balances Report
    /// </summary>
    /// <returns></returns>
    public async Task<ReportModel> GetFunctionsWithCreditBalancesReport()
    {
        try
        {
            // A bare GET with no arguments.
            return await _restClient.WebApiCall<ReportModel>("GetFunctionsWithCreditBalancesReport",
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Function Planner  Forecast Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pOutOfService"></param>
    /// <param name="pSelectedStatus"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetFunctionForecastReport(DateTime pStartDate, DateTime pEndDate, bool pOutOfService,
        int pSelectedStatus)
    {
        try
        {
            // pSelectedStatus is appended as an int after the pOutOfService flag, making four
            // query fields.
            return await _restClient.WebApiCall<ReportModel>(
                "GetFunctionForecastReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pOutOfService=" + pOutOfService + "&pSelectedStatus=" +
                pSelectedStatus, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Manage Stock Reports

    /// <summary>
    /// Six query fields in signature order. pEmployee is an int, and the other three flags are sent
    /// as True or False.
    /// </summary>
    public async Task<ReportModel> GetGoodsReceivedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate,
        bool pLordaliaVariance, int pEmployee, bool pFilterByDateCreated)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetGoodsReceivedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByDate=" + pByDate +
                "&pLordaliaVariance=" + pLordaliaVariance + "&pEmployee=" + pEmployee +
                "&pFilterByDateCreated=" + pFilterByDateCreated, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The order number is a string concatenated into the query. A null value concatenates as
    /// nothing, leaving an empty pOrderNumber.
    /// </summary>
    public async Task<ReportModel> GetSelectedGoodsReceivedReport(string pOrderNumber)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetSelectedGoodsReceivedReport?pOrderNumber=" +
                                                             pOrderNumber, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Like the goods-received query, but only pByDate and pEmployee follow the dates.
    /// </summary>
    public async Task<ReportModel> GetGoodsReturnedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate,
        int pEmployee)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetGoodsReturnedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByDate=" + pByDate +
                "&pEmployee=" + pEmployee, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates plus pEmployee as an int, in a GET.
    /// </summary>
    public async Task<ReportModel> GetIssuedStockReport(DateTime pStartDate, DateTime pEndDate, int pEmployee)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetIssuedStockReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEmployee=" + pEmployee, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pIssueDate keeps its time to the second. The same day with a different time therefore
    /// produces a different query value.
    /// </summary>
    public async Task<ReportModel> GetSelectedIssuedStockReport(DateTime pIssueDate, int pIssueUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetSelectedIssuedStockReport?pIssueDate=" + pIssueDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pIssueUserID=" + pIssueUserID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// No dates. pRateID and pActiveUserID are ints and the three flags are True/False, giving five
    /// query fields.
    /// </summary>
    public async Task<ReportModel> GetPricelistReport(int pRateID, bool pStockOnHandOnly, bool pRecalculate,
        int pActiveUserID, bool pStoreOnline)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetPricelistReport?pRateID=" + pRateID + "&pStockOnHandOnly=" + pStockOnHandOnly +
                "&pRecalculate=" + pRecalculate + "&pActiveUserID=" + pActiveUserID +
                "&pStoreOnline=" + pStoreOnline, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Calls the endpoint GetPricelistReportExcel, which has a lower-case l unlike this method's
    /// name, by POST with a null body. Only the first three fields of GetPricelistReport are sent,
    /// not pActiveUserID or pStoreOnline.
    /// </summary>
    public async Task<byte[]> GetPriceListReportExcel(int pRateID, bool pStockOnHandOnly, bool pRecalculate)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>(
                "GetPricelistReportExcel?pRateID=" + pRateID + "&pStockOnHandOnly=" + pStockOnHandOnly +
                "&pRecalculate=" + pRecalculate, null,
                Method.Post);

            // A null or empty download throws "File not found", and the catch rethrows it
            // unchanged.
            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// The dates, the out-of-service flag and pEmployee as an int, in that order.
    /// </summary>
    public async Task<ReportModel> GetFunctionByCoordinatorReport(DateTime pStartDate, DateTime pEndDate,
        bool pInclOutOfService, int pEmployee)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetFunctionByCoordinatorReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pInclOutOfService=" + pInclOutOfService +
                "&pEmployee=" + pEmployee, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same shape as GetFunctionByCoordinatorReport, with pStatus in place of pEmployee.
    /// </summary>
    public async Task<ReportModel> GetFunctionByStatusReport(DateTime pStartDate, DateTime pEndDate,
        bool pInclOutOfService,
        int pStatus)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetFunctionByStatusReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pInclOutOfService=" + pInclOutOfService + "&pStatus=" +
                pStatus, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #region Sales Revenue CMS Reports

    /// <summary>
    /// Total Revenue CMS Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pIsAltDisplay"></param>
    /// <param name="pReservationByStruct"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetTotalRevenueCMSReport(DateTime pStartDate, DateTime pEndDate,
        bool pIsAltDisplay, ReservationByStruct pReservationByStruct)
    {
        try
        {
            // The dates here use yyyy-MM-dd only, so any time of day is dropped: a value at 14:30
            // sends just its day. pIsAltDisplay is in the query and the ReservationByStruct goes
            // in the POST body.
            return await _restClient.WebApiCall<ReportModel>(
                "GetTotalRevenueCMSReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") + "&pIsAltDisplay=" + pIsAltDisplay,
                pReservationByStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Sales Revenue Accounts Report

    public async Task<ReportModel> GetAccountsReport(DateTime pStartDate, DateTime pEndDate, int pActiveVenueID,
        AccountsReportModel pParams)
    {
        try
        {
            // The dates and pActiveVenueID go in the query. The AccountsReportModel is the POST
            // body.
            return await _restClient.WebApiCall<ReportModel>("GetAccountsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pActiveVenueID=" + pActiveVenueID, pParams, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region CRM Reports

    public async Task<ReportModel> GetContactReport(DateTime pStartDate, DateTime pEndDate, ContactReportModel pParams)
    {
        try
        {
            // POST with the ContactReportModel as body, plus the extra numeric argument 1800000.
            // Both dates keep seconds.
            return await _restClient.WebApiCall<ReportModel>("GetContactReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), pParams,
                Method.Post, 1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<ReportModel> GenerateBirthdayAnniversaryReport(DateTime pStartDate, DateTime pEndDate,
        bool pBirthday, bool pAnniversary, int pSelectedViewOption) 
    {
        try
        {
            // Two flags and the int pSelectedViewOption follow the dates. All five fields appear
            // in signature order.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateBirthdayAnniversaryReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pBirthday=" + pBirthday + "&pAnniversary=" + pAnniversary + "&pSelectedViewOption=" +
                pSelectedViewOption, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<ReportModel> GetCRMReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // A plain date-range GET with seconds precision.
            return await _restClient.WebApiCall<ReportModel>("GetCRMReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Debtors Reports

    /// <summary>
    /// Generate Aged Analysis Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pExcludeDeposits"></param>
    /// <param name="pInclRetainCredit"></param>
    /// <param name="pInclExpenses"></param>
    /// <param name="pAll"></param>
    /// <param name="pGuestOnly"></param>
    /// <param name="pCompaniesOnly"></param>
    /// <param name="pIncludeUnInvoicedTrans"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateAgedAnalReport(DateTime pStartDate, bool pExcludeDeposits,
        bool pInclRetainCredit, bool pInclExpenses, bool pAll, bool pGuestOnly, bool pCompaniesOnly,
        bool pIncludeUnInvoicedTrans)
    {
        try
        {
            // One date and seven flags, each sent as True or False. Even with every flag false,
            // the query still lists all eight fields.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateAgedAnalReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pExcludeDeposits=" + pExcludeDeposits + "&pInclRetainCredit=" + pInclRetainCredit +
                "&pInclExpenses=" + pInclExpenses + "&pAll=" + pAll + "&pGuestOnly=" + pGuestOnly +
                "&pCompaniesOnly=" + pCompaniesOnly + "&pIncludeUnInvoicedTrans=" + pIncludeUnInvoicedTrans,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Aged Analysis Custom Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pExcludeDeposits"></param>
    /// <param name="pInclRetainCredit"></param>
    /// <param name="pInclExpenses"></param>
    /// <param name="pAll"></param>
    /// <param name="pGuestOnly"></param>
    /// <param name="pCompaniesOnly"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetAgedAnalCustomReport(DateTime pStartDate, bool pExcludeDeposits,
        bool pInclRetainCredit, bool pInclExpenses, bool pAll, bool pGuestOnly, bool pCompaniesOnly)
    {
        try
        {
            // Same as GenerateAgedAnalReport without pIncludeUnInvoicedTrans, sent to the custom
            // endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GetAgedAnalCustomReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pExcludeDeposits=" + pExcludeDeposits + "&pInclRetainCredit=" + pInclRetainCredit +
                "&pInclExpenses=" + pInclExpenses + "&pAll=" + pAll +
                "&pGuestOnly=" + pGuestOnly + "&pCompaniesOnly=" + pCompaniesOnly, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Refunds Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pProcessed"></param>
    /// <param name="pUnprocessed"></param>
    /// <param name="pAll"></param>
    /// <param name="pAccount"></param>
    /// <param name="pCompany"></param>
    /// <param name="pGuest"></param>
    /// <param name="pBookedBy"></param>
    /// <param name="pRefunds"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetRefundsReport(DateTime pStartDate, DateTime pEndDate, bool pProcessed,
        bool pUnprocessed, bool pAll, bool pAccount, bool pCompany, bool pGuest, int pBookedBy, int pRefunds)
    {
        try
        {
            // Ten query fields: two dates, six flags as True/False, and the two ints pBookedBy and
            // pRefunds.
            return await _restClient.WebApiCall<ReportModel>(
                "GetRefundsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pProcessed=" + pProcessed + "&pUnprocessed=" + pUnprocessed + "&pAll=" + pAll +
                "&pAccount=" + pAccount + "&pCompany=" + pCompany + "&pGuest=" + pGuest + "&pBookedBy=" + pBookedBy +
                "&pRefunds=" + pRefunds, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Retained Credits Report
    /// </summary>
    /// <returns></returns>
    public async Task<ReportModel> GetRetainedCreditsReport()
    {
        try
        {
            // A bare GET.
            return await _restClient.WebApiCall<ReportModel>("GetRetainedCreditsReport",
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate In-Active On-Account Uninvoiced Transactions Report
    /// </summary>
    /// <returns></returns>
    public async Task<ReportModel> GetActiveOutUninvoicedTransReport()
    {
        try
        {
            // The endpoint called is GetAllUninvoicedTransactionsReport, whose name does not match
            // this method. No parameters are sent.
            return await _restClient.WebApiCall<ReportModel>(
                "GetAllUninvoicedTransactionsReport", Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Debtor Credit Balances Report
    /// </summary>
    /// <returns></returns>
    public async Task<ReportModel> GetDebtorsCreditBalanceReport()
    {
        try
        {
            // A bare GET returning the report.
            return await _restClient.WebApiCall<ReportModel>("GetDebtorsCreditBalanceReport",
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Patron Accounts Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetPatronAccountsReport(DateTime pStartDate)
    {
        try
        {
            // A single date with seconds precision forms the whole query.
            return await _restClient.WebApiCall<ReportModel>(
                "GetPatronAccountsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Patron Accounts Custom Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetPatronAccountsCustomReport(DateTime pStartDate)
    {
        try
        {
            // Same single-date query as GetPatronAccountsReport, sent to the custom endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GetPatronAccountsCustomReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    ///  Generate All Uninvoiced Transactions Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pCharges"></param>
    /// <param name="pExpenses"></param>
    /// <param name="pPayments"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetAllUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate,
        bool pCharges, bool pExpenses, bool pPayments)
    {
        try
        {
            // Although its name matches another endpoint, this method calls
            // GetAllUninvoicedTransactionsReportParams. It is the parameterless
            // GetActiveOutUninvoicedTransReport that calls GetAllUninvoicedTransactionsReport.
            return await _restClient.WebApiCall<ReportModel>(
                "GetAllUninvoicedTransactionsReportParams?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pCharges=" + pCharges + "&pExpenses=" +
                pExpenses + "&pPayments=" + pPayments, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Allocated Retain Credit Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetAllocatedRetainCreditReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // A date-range GET.
            return await _restClient.WebApiCall<ReportModel>(
                "GetAllocatedRetainCreditReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Aged Analysis of Invoices Report
    /// </summary>
    /// <param name="pBookedBy"></param>
    /// <param name="pAll"></param>
    /// <param name="pGuest"></param>
    /// <param name="pCompany"></param>
    /// <param name="pInclContact"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetAgedAnalysisInvoicesReport(int pBookedBy, bool pAll, bool pGuest, bool pCompany,
        bool pInclContact)
    {
        try
        {
            // No dates: pBookedBy as an int, then four flags as True/False.
            return await _restClient.WebApiCall<ReportModel>(
                "GetAgedAnalysisInvoicesReport?pBookedBy=" + pBookedBy + "&pAll=" + pAll + "&pGuest=" + pGuest +
                "&pCompany=" + pCompany + "&pInclContact=" + pInclContact, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generates Uninvoiced Transactions Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pCharges"></param>
    /// <param name="pExpenses"></param>
    /// <param name="pPayments"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetGuestUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate,
        bool pCharges, bool pExpenses, bool pPayments)
    {
        try
        {
            // The same five-field query as the company and account uninvoiced reports.
            return await _restClient.WebApiCall<ReportModel>(
                "GetGuestUninvoicedTransactionsReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pCharges=" + pCharges + "&pExpenses=" +
                pExpenses + "&pPayments=" + pPayments, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    ///  Generate Credit Balances Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateCreditBalancesReport(DateTime pStartDate)
    {
        try
        {
            // One date with seconds, GET.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateCreditBalancesReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Debtors Based Transactions Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateDebtorsBasedTransactionsReport(DateTime pStartDate)
    {
        try
        {
            // One date with seconds, GET; same shape as GenerateCreditBalancesReport.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDebtorsBasedTransactionsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Debtors Based Closing Balance Report
    /// </summary>
    /// <param name="pReconID"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateDebtorsClosingBalanceReport(int pReconID)
    {
        try
        {
            // The only field is pReconID as an int.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDebtorsClosingBalanceReport?pReconID=" + pReconID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate InHouse Based Closing Balance Report
    /// </summary>
    /// <param name="pReconID"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateInHouseClosingBalanceReport(int pReconID)
    {
        try
        {
            // Same reconciliation-ID query as GenerateDebtorsClosingBalanceReport, sent to the
            // in-house endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateInHouseClosingBalanceReport?pReconID=" + pReconID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Staff Accounts Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateStaffAccountsReport(DateTime pStartDate)
    {
        try
        {
            // One date with seconds, GET.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateStaffAccountsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Staff Accounts Custom Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetStaffAccountsCustomReport(DateTime pStartDate)
    {
        try
        {
            // Same single-date query as GenerateStaffAccountsReport, sent to the custom endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GetStaffAccountsCustomReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Deposits Received And Applied Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateDepositsReceivedAndAppliedReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // A date-range GET.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDepositsReceivedAndAppliedReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Deposits Outstanding Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pAll"></param>
    /// <param name="pOutstanding"></param>
    /// <param name="pArrivingIn"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateDepositsOutstandingReport(DateTime pStartDate, bool pAll, bool pOutstanding,
        bool pArrivingIn)
    {
        try
        {
            // One date, then three flags as True/False.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDepositsOutstandingReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pAll=" + pAll + "&pOutstanding=" + pOutstanding + "&pArrivingIn=" + pArrivingIn, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate  Deposits And Retain Credit At Month End Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateDepositsOnHandAtMonthEndReport(DateTime pStartDate)
    {
        try
        {
            // One date with seconds. The month-end logic, if any, sits behind the endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDepositsOnHandAtMonthEndReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Deposits And Retain Credit At Month End Excluding Refunds Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetDepositsOnHandAtMonthEndExclRefundsReport(DateTime pStartDate)
    {
        try
        {
            // Same single-date query as GenerateDepositsOnHandAtMonthEndReport, sent to a
            // different endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GetDepositsOnHandAtMonthEndExclRefundsReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Deposits Held Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetDepositsHeldReport(DateTime pStartDate)
    {
        try
        {
            // One date, GET.
            return await _restClient.WebApiCall<ReportModel>(
                "GetDepositsHeldReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region SMS Event Sending Reports

    /// <summary>
    /// Generate SMS Sent Report By pStartDate And pEndDate
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateSMSReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // A date-range GET with seconds on both dates.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateSMSReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Rooming List Reports

    /// <summary>
    /// Three dates with seconds plus pHighlightDiff. The highlight date uses the same pattern as
    /// the range.
    /// </summary>
    public async Task<ReportModel> GetAvailabilityByProductReport(DateTime pStartDate, DateTime pEndDate,
        DateTime pHighlightDate, bool pHighlightDiff)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetAvailabilityByProductReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pHighlightDate=" +
                pHighlightDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pHighlightDiff=" + pHighlightDiff, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<ReportModel> GetRoomingListCustom1Report(DateTime pStartDate,
        List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            // Only the start date is in the query; the product type list is the POST body.
            return await _restClient.WebApiCall<ReportModel>(
                "GetRoomingListCustom1Report?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), pProductTypes,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<ReportModel> GetRoomingListSummarisedReport(DateTime pStartDate,
        List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            // Same inputs as GetRoomingListCustom1Report, sent to the summarised endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GetRoomingListSummarisedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), pProductTypes,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<ReportModel> GetRoomingListCustom2Report(DateTime pStartDate)
    {
        try
        {
            // Start date only, by GET. Unlike Custom1, no product type list is sent.
            return await _restClient.WebApiCall<ReportModel>(
                "GetRoomingListCustom2Report?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<ReportModel> GetReservationByProductType(DateTime pStartDate, DateTime pEndDate, bool pExclude)
    {
        try
        {
            // pExclude follows the two dates as True or False.
            return await _restClient.WebApiCall<ReportModel>("GetReservationByProductType?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pExclude=" +
                                                             pExclude, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Get Availability by Product Type Status Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pHighlightDate"></param>
    /// <param name="pHighlightDiff"></param>
    /// <param name="pAvailable"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetAvailabilityByProductTypeReport(DateTime pStartDate, DateTime pEndDate,
        DateTime pHighlightDate
        , bool pHighlightDiff, bool pAvailable)
    {
        try
        {
            // Five query fields: the fields of GetAvailabilityByProductReport plus pAvailable.
            return await _restClient.WebApiCall<ReportModel>(
                "GetAvailabilityByProductTypeReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pHighlightDate=" +
                pHighlightDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pHighlightDiff=" + pHighlightDiff + "&pAvailable=" + pAvailable, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generates Pax List Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pProductTypeIDs"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetPaxListReport(DateTime pStartDate, DateTime pEndDate, List<int> pProductTypeIDs)
    {
        try
        {
            // The product type IDs are posted as a plain List<int> body, not the ProductTypeStruct
            // list other calls here use.
            return await _restClient.WebApiCall<ReportModel>("GetPaxListReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), pProductTypeIDs,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<ReportModel> GenerateGroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // A date-range GET.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateGroupPaxListReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region User Tracking Report

    /// <summary>
    /// User Tracking Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pEmployeeID"></param>
    /// <param name="pNewRes"></param>
    /// <param name="pNewTrans"></param>
    /// <param name="pCancelledRes"></param>
    /// <param name="pCancelledTrans"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateUserTrackingReport(DateTime pStartDate, DateTime pEndDate, int pEmployeeID,
        bool pNewRes, bool pNewTrans, bool pCancelledRes, bool pCancelledTrans)
    {
        try
        {
            // Seven query fields: two dates, pEmployeeID as an int, and four flags as True/False.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateUserTrackingReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEmployeeID=" + pEmployeeID + "&pNewRes=" + pNewRes +
                "&pNewTrans=" + pNewTrans + "&pCancelledRes=" + pCancelledRes + "&pCancelledTrans=" + pCancelledTrans,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// Generate Arrivals Depatures Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pArrival"></param>
    /// <param name="pDeparture"></param>
    /// <param name="pCheckResStatus"></param>
    /// <param name="pArrivalDepartStruct"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateArrivalsAndDeparturesReport(DateTime pStartDate, DateTime pEndDate,
        bool pArrival, bool pDeparture, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
    {
        try
        {
            // The dates and three flags go in the query; the ArrivalDepartStruct is the POST body.
            return await _restClient.WebApiCall<ReportModel>("GenerateArrivalsAndDeparturesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pArrival=" +
                                                             pArrival + "&pDeparture=" + pDeparture +
                                                             "&pCheckResStatus=" + pCheckResStatus,
                pArrivalDepartStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Rooming List Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pArrival"></param>
    /// <param name="pDeparture"></param>
    /// <param name="pRoomingList"></param>
    /// <param name="pAvailableProducts"></param>
    /// <param name="pCheckResStatus"></param>
    /// <param name="pArrivalDepartStruct"></param>
    /// <param name="pGroupFolio"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateRoomingListReport(DateTime pStartDate, bool pArrival, bool pDeparture,
        bool pRoomingList, bool pAvailableProducts, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct,
        int pGroupFolio)
    {
        try
        {
            // Only yyyy-MM-dd is sent for the start date. The query puts pGroupFolio second, ahead
            // of the flags, although it is the last parameter in the signature, so match fields by
            // name, not position. The key is the singular pArrival, while the housekeeping calls
            // use pArrivals.
            return await _restClient.WebApiCall<ReportModel>("GenerateRoomingListReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pGroupFolio=" +
                                                             pGroupFolio + "&pArrival=" + pArrival + "&pDeparture=" +
                                                             pDeparture + "&pRoomingList=" + pRoomingList +
                                                             "&pAvailableProducts=" + pAvailableProducts +
                                                             "&pCheckResStatus=" + pCheckResStatus, pArrivalDepartStruct,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Get Group Rooming List Report
    /// </summary>
    /// <param name="pGroupFolio"></param>
    /// <param name="pGroupName"></param>
    /// <param name="pCheckResStatus"></param>
    /// <param name="pArrivalDepartStruct"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetGroupRoomingListReport(int pGroupFolio, string pGroupName,
        bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
    {
        try
        {
            // No dates: pGroupFolio as an int, pGroupName as given and pCheckResStatus as
            // True/False, with the struct in the body. A null pGroupName concatenates as nothing.
            return await _restClient.WebApiCall<ReportModel>("GetGroupRoomingListReport?pGroupFolio=" +
                                                             pGroupFolio + "&pGroupName=" + pGroupName +
                                                             "&pCheckResStatus=" + pCheckResStatus, pArrivalDepartStruct,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Group Arrivals And Departures Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pArrival"></param>
    /// <param name="pDeparture"></param>
    /// <param name="pCheckResStatus"></param>
    /// <param name="pArrivalDepartStruct"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateGroupArrivalsAndDeparturesReport(DateTime pStartDate, DateTime pEndDate,
        bool pArrival, bool pDeparture, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
    {
        try
        {
            // Same query and body as GenerateArrivalsAndDeparturesReport, sent to the group
            // endpoint.
            return await _restClient.WebApiCall<ReportModel>("GenerateGroupArrivalsAndDeparturesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pArrival=" +
                                                             pArrival + "&pDeparture=" + pDeparture +
                                                             "&pCheckResStatus=" + pCheckResStatus,
                pArrivalDepartStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Bookings And Cancellations     
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pFilter"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateBookingsAndCancellationsReport(DateTime pStartDate, DateTime pEndDate,
        bool pFilter)
    {
        try
        {
            // pFilter follows the dates as True or False.
            return await _restClient.WebApiCall<ReportModel>("GenerateBookingsAndCancellationsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pFilter=" + pFilter, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Guest Online Comments Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateGuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // A date-range GET.
            return await _restClient.WebApiCall<ReportModel>("GenerateGuestOnlineCommentsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Meal Plan
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pDetailed"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateMealPlanReport(DateTime pStartDate, DateTime pEndDate, bool pDetailed)
    {
        try
        {
            // pDetailed follows the dates as True or False.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateMealPlanReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pDetailed=" + pDetailed, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generates Meal Plan Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pTranDate"></param>
    /// <param name="pResDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateMealPlanCustomLayout1Report(DateTime pStartDate, DateTime pEndDate,
        bool pTranDate, bool pResDate)
    {
        try
        {
            // Two flags, pTranDate and pResDate, follow the dates, each as True or False.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateMealPlanCustomLayout1Report?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pTranDate=" + pTranDate + "&pResDate=" + pResDate, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// One start date with seconds, then five flags as True/False. The keys are plural (pArrivals,
    /// pDepartures), unlike GenerateRoomingListReport.
    /// </summary>
    public async Task<ReportModel> GenerateHousekeepDetailedReport(DateTime pStartDate, bool pArrivals,
        bool pRoomingList,
        bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateHousekeepDetailedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pArrivals=" + pArrivals + "&pRoomingList=" + pRoomingList + "&pDepartures=" + pDepartures +
                "&pAvailableProducts=" + pAvailableProducts +
                "&pCheckResStatus=" + pCheckResStatus, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generates Housekeeping Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pArrivals"></param>
    /// <param name="pRoomingList"></param>
    /// <param name="pDepartures"></param>
    /// <param name="pAvailableProducts"></param>
    /// <param name="pCheckResStatus"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateHousekeepDetailedCustomReport(DateTime pStartDate, bool pArrivals,
        bool pRoomingList,
        bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
    {
        try
        {
            // Same six-field query as GenerateHousekeepDetailedReport, sent to the custom
            // endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateHousekeepDetailedCustomReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pArrivals=" + pArrivals + "&pRoomingList=" + pRoomingList + "&pDepartures=" + pDepartures +
                "&pAvailableProducts=" + pAvailableProducts +
                "&pCheckResStatus=" + pCheckResStatus, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Detailed Housekeeping Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pArrivals"></param>
    /// <param name="pRoomingList"></param>
    /// <param name="pDepartures"></param>
    /// <param name="pAvailableProducts"></param>
    /// <param name="pCheckResStatus"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateDetailedHouseKeepingRemarksReport(DateTime pStartDate, bool pArrivals,
        bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
    {
        try
        {
            // Same six-field housekeeping query, sent to the remarks endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDetailedHouseKeepingRemarksReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pArrivals=" + pArrivals + "&pRoomingList=" + pRoomingList + "&pDepartures=" + pDepartures +
                "&pAvailableProducts=" + pAvailableProducts +
                "&pCheckResStatus=" + pCheckResStatus, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generates Housekeeping Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pArrivals"></param>
    /// <param name="pRoomingList"></param>
    /// <param name="pDepartures"></param>
    /// <param name="pAvailableProducts"></param>
    /// <param name="pCheckResStatus"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateHouseKeepingSummarisedReport(DateTime pStartDate, bool pArrivals,
        bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
    {
        try
        {
            // Same six-field housekeeping query, sent to the summarised endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateHouseKeepingSummarisedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pArrivals=" + pArrivals + "&pRoomingList=" + pRoomingList + "&pDepartures=" + pDepartures +
                "&pAvailableProducts=" + pAvailableProducts +
                "&pCheckResStatus=" + pCheckResStatus, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Arrivals And Departures Custom Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pResStatus"></param>
    /// <param name="pArrivals"></param>
    /// <param name="pDepartures"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateArrivalsDeparturesCustomReport(DateTime pStartDate, DateTime pEndDate,
        bool pResStatus, bool pArrivals, bool pDepartures)
    {
        try
        {
            // pResStatus comes before the arrival and departure flags, all as True or False.
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateArrivalsDeparturesCustomReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pResStatus=" + pResStatus + "&pArrivals=" + pArrivals + "&pDepartures=" + pDepartures, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generates Catering Forecast Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateCateringForecastReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // A date-range GET.
            return await _restClient.WebApiCall<ReportModel>("GenerateCateringForecastReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Quote Mails Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateQuoteEmailsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // A date-range GET.
            return await _restClient.WebApiCall<ReportModel>("GenerateQuoteEmailsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Quotes Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pInactive"></param>
    /// <returns></returns>
    public async Task<ReportModel> GenerateQuotesReport(DateTime pStartDate, DateTime pEndDate, bool pInactive)
    {
        try
        {
            // pInactive follows the dates as True or False.
            return await _restClient.WebApiCall<ReportModel>("GenerateQuotesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pInactive=" +
                                                             pInactive, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #region Invoice Reports    

    /// <summary>
    /// The dates, pActiveUserID and pStoreOnline go in the query; the AllInvoicesSelectionStruct is
    /// the POST body.
    /// </summary>
    public async Task<ReportModel> GetAllInvoicesReport(DateTime pStartDate, DateTime pEndDate,
        AllInvoicesSelectionStruct pInvoiceInfo, int pActiveUserID, bool pStoreOnline)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetAllInvoicesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" +
                                                             pStoreOnline, pInvoiceInfo, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Five query fields: two dates, pByEffective, pActiveUserID as an int and pStoreOnline as
    /// True/False.
    /// </summary>
    public async Task<ReportModel> GetInvoicesByProdTypeReport(DateTime pStartDate, DateTime pEndDate,
        bool pByEffective, int pActiveUserID, bool pStoreOnline)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetInvoicesByProdTypeReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByEffective=" + pByEffective +
                "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" + pStoreOnline, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same query fields as GetInvoicesByProdTypeReport, sent to a different endpoint.
    /// </summary>
    public async Task<ReportModel> GetDailyInvoicesByProductReport(DateTime pStartDate, DateTime pEndDate,
        bool pByEffective, int pActiveUserID, bool pStoreOnline)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetDailyInvoicesByProductReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByEffective=" + pByEffective +
                "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" + pStoreOnline, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pByDate here is an int, not a bool, so a value such as 1 arrives as digits.
    /// </summary>
    public async Task<ReportModel> GetCancelledInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate,
        int pByDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCancelledInvoiceDetailsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByDate=" +
                                                             pByDate, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetCreditNotesDetailsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCreditNotesDetailsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pByDate is again an int, after the two dates.
    /// </summary>
    public async Task<ReportModel> GetTrailForCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate,
        int pByDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetTrailForCancelledInvoicesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByDate=" +
                                                             pByDate, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same three fields as GetTrailForCancelledInvoicesReport, sent to its own endpoint.
    /// </summary>
    public async Task<ReportModel> GetTrailForInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetTrailForInvoicesReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByDate=" + pByDate, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The int pByDate, then pActiveUserID and pStoreOnline, follow the dates.
    /// </summary>
    public async Task<ReportModel> GetInvoiceTransByGLCodeReport(DateTime pStartDate, DateTime pEndDate, int pByDate,
        int pActiveUserID, bool pStoreOnline)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetInvoiceTransByGLCodeReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByDate=" + pByDate + "&pActiveUserID=" +
                pActiveUserID
                + "&pStoreOnline=" + pStoreOnline, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pEntity and pEffective are both ints, appended as digits.
    /// </summary>
    public async Task<ReportModel> GetDepartmentalIncomeForAllReport(DateTime pStartDate, DateTime pEndDate,
        int pEntity, int pEffective)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetDepartmentalIncomeForAllReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEntity=" + pEntity + "&pEffective=" +
                pEffective, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Six query fields. pIncludeESD and pStoreOnline are True/False; pByDate and pActiveUserID are
    /// ints.
    /// </summary>
    public async Task<ReportModel> GetInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate,
        bool pIncludeESD, int pActiveUserID, bool pStoreOnline)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetInvoiceDetailsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByDate=" + pByDate + "&pIncludeESD=" + pIncludeESD
                + "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" + pStoreOnline, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Statistics Reports

    /// <summary>
    /// Both dates use yyyy-MM-dd, dropping the time. Fourteen fields go in the query. pStoreOnline
    /// defaults to false, so when omitted it is sent as False. The product types are the POST body.
    /// </summary>
    public async Task<ReportModel> GenerateKeyStatisticsReport(DateTime pStartDate, DateTime pEndDate,
        bool pShowAmountVatIncl, bool pIncludeCompTypes,
        bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality,
        bool pShowGhostRooms, List<ProductTypeStruct> pProductTypes, int pActiveUserID, bool pStoreOnline = false)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateKeyStatisticsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd") +
                "&pShowAmountVatIncl=" + pShowAmountVatIncl + "&pIncludeCompTypes=" + pIncludeCompTypes +
                "&pBookedBy=" + pBookedBy + "&pPayResp=" + pPayResp + "&pResPax=" + pResPax + "&pResText1=" +
                pResText1 + "&pResType=" + pResType + "&pBusSource=" + pBusSource + "&pNationality=" + pNationality +
                "&pShowGhostRooms=" + pShowGhostRooms
                + "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" + pStoreOnline, pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// No dates at all: three flags in the query and the product type list as the body.
    /// </summary>
    public async Task<ReportModel> GetKeyStatsYearlyReport(bool pComplimentary, bool pShowAmountVatIncl,
        bool pShowGhostRooms, List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetKeyStatsYearlyReport?pComplimentary=" +
                                                             pComplimentary + "&pShowAmountVatIncl=" +
                                                             pShowAmountVatIncl + "&pShowGhostRooms=" + pShowGhostRooms,
                pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns an OccGraphStruct rather than a ReportModel. The struct passed in is posted as the
    /// body, and the wrapper's result is returned in its place. Both dates are date-only.
    /// </summary>
    public async Task<OccGraphStruct> CalculateOccupancyGraph(DateTime pStartDate, DateTime pEndDate,
        OccGraphStruct pOccGraphStruct)
    {
        try
        {
            return await _restClient.WebApiCall<OccGraphStruct>("CalculateOccupancyGraph?pStartDate=" +
                                                                pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                                pEndDate.ToString("yyyy-MM-dd"), pOccGraphStruct,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Only a start date, date-only, then eight flags, with the product types as the body.
    /// </summary>
    public async Task<ReportModel> GenerateKeyStatisticsYearlyMonthReport(DateTime pStartDate,
        bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType,
        bool pBusSource, bool pNationality, List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateKeyStatisticsYearlyMonthReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd")
                + "&pIncludeCompTypes=" + pIncludeCompTypes + "&pBookedBy=" + pBookedBy + "&pPayResp=" + pPayResp +
                "&pResPax=" + pResPax + "&pResText1=" + pResText1 + "&pResType=" + pResType + "&pBusSource=" +
                pBusSource + "&pNationality=" + pNationality, pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same flags as GetKeyStatsGraphData, but with date-only dates and a byte-array result that is
    /// guarded against null or empty.
    /// </summary>
    public async Task<byte[]> GenerateKeyStatisticsGraphsReport(DateTime pStartDate, DateTime pEndDate,
        bool pIncludeCompTypes, bool pBookedBy, bool pPayResp,
        bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowAmountVatIncl,
        bool pShowGhostRooms, List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>(
                "GenerateKeyStatisticsGraphsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd")
                + "&pIncludeCompTypes=" + pIncludeCompTypes + "&pBookedBy=" + pBookedBy + "&pPayResp=" + pPayResp +
                "&pResPax=" + pResPax + "&pResText1=" + pResText1 + "&pResType=" + pResType + "&pBusSource=" +
                pBusSource + "&pNationality=" + pNationality + "&pShowAmountVatIncl=" + pShowAmountVatIncl +
                "&pShowGhostRooms=" + pShowGhostRooms
                , pProductTypes, Method.Post);
            // Same guard as the other downloads, so a successful return always holds at least one
            // byte.
            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Uses POST with no body argument, carrying only two dates with seconds in the query.
    /// </summary>
    public async Task<ReportModel> GenerateManagementStatisticsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateManagementStatisticsReport?&pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, then pComplimentary, with the product types in the body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationAnalysisReport(DateTime pStartDate, DateTime pEndDate,
        bool pComplimentary, List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateReservationAnalysisReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") + "&pComplimentary=" +
                pComplimentary, pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// One date with seconds, pType as an int and three flags in the query, with the product types
    /// as the body.
    /// </summary>
    public async Task<ReportModel> GenerateOccupancyYearlyReport(DateTime pStartDate, int pType, bool pComplimentary,
        bool pGhostRoom, bool pExclProvBookings, List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateOccupancyYearlyReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pType=" +
                                                             pType + "&pComplimentary=" + pComplimentary +
                                                             "&pGhostRoom=" + pGhostRoom + "&pExclProvBookings=" +
                                                             pExclProvBookings, pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Takes the same OccGraphStruct body as CalculateOccupancyGraph, but keeps seconds in both
    /// dates and expects an OccGraphReportData back.
    /// </summary>
    public async Task<OccGraphReportData> GetOccGraphData(DateTime pStartDate, DateTime pEndDate,
        OccGraphStruct pOccGraphStruct)
    {
        try
        {
            return await _restClient.WebApiCall<OccGraphReportData>("GetOccGraphData?pStartDate=" +
                                                                    pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                                    "&pEndDate=" +
                                                                    pEndDate.ToString("yyyy-MM-dd HH:mm:ss"),
                pOccGraphStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same flags and body as GenerateKeyStatisticsGraphsReport, but both dates keep seconds and
    /// the result is a typed KeyStatsGraphReportData instead of bytes.
    /// </summary>
    public async Task<KeyStatsGraphReportData> GetKeyStatsGraphData(DateTime pStartDate, DateTime pEndDate,
        bool pIncludeCompTypes,
        bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality,
        bool pShowAmountVatIncl, bool pShowGhostRooms, List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<KeyStatsGraphReportData>(
                "GetKeyStatsGraphData?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss")
                + "&pIncludeCompTypes=" + pIncludeCompTypes + "&pBookedBy=" + pBookedBy + "&pPayResp=" + pPayResp +
                "&pResPax=" + pResPax + "&pResText1=" + pResText1 + "&pResType=" + pResType + "&pBusSource=" +
                pBusSource + "&pNationality=" + pNationality + "&pShowAmountVatIncl=" + pShowAmountVatIncl +
                "&pShowGhostRooms=" + pShowGhostRooms
                , pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Date-only dates and a struct body. The byte result is guarded like the other downloads.
    /// </summary>
    public async Task<byte[]> GenerateOccupancyGraph(DateTime pStartDate, DateTime pEndDate,
        OccGraphStruct pOccGraphStruct)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>("GenerateOccupancyGraph?pStartDate=" +
                                                              pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                              pEndDate.ToString("yyyy-MM-dd"), pOccGraphStruct,
                Method.Post);
            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates with seconds and two flags in the query; the product types are the body.
    /// </summary>
    public async Task<ReportModel> GenerateBookedByReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary,
        bool pDetailed, List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateBookedByReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pComplimentary=" + pComplimentary + "&pDetailed=" +
                                                             pDetailed, pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same query shape and body as GenerateBookedByReport, sent to a different endpoint.
    /// </summary>
    public async Task<ReportModel> GetTourOperatorReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary,
        bool pDetailed, List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetTourOperatorReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pComplimentary=" + pComplimentary + "&pDetailed=" +
                                                             pDetailed, pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// One date plus pAccountID as an int, GET.
    /// </summary>
    public async Task<ReportModel> GetIncomePercentageByRateReport(DateTime pStartDate, int pAccountID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetIncomePercentageByRateReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pAccountID=" + pAccountID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Journals Reports

    /// <summary>
    /// Five query fields and a null POST body. pMonthEndFilter is an int and pIsDayEnd a flag. A
    /// null or empty result throws.
    /// </summary>
    public async Task<byte[]> ExportToPastel(int pPastelExportID, bool pSummarise, bool pGroupAccounts,
        int pMonthEndFilter, bool pIsDayEnd)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>("ExportToPastel?pPastelExportID=" + pPastelExportID +
                                                              "&pSummarise=" + pSummarise +
                                                              "&pGroupAccounts=" + pGroupAccounts +
                                                              "&pMonthEndFilter=" + pMonthEndFilter +
                                                              "&pIsDayEnd=" + pIsDayEnd, null, Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A GET with the month-end ID, two flags and the int filter. It uses the same pSummarise,
    /// pGroupAccounts and pMonthEndFilter keys as the export above, but has no pIsDayEnd.
    /// </summary>
    public async Task<ReportModel> GenerateViewSelectedMonthEndReport(int pMonthEndID, bool pSummarise,
        bool
            pGroupAccounts, int pMonthEndFilter)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateViewSelectedMonthEndReport?pMonthEndID=" +
                                                             pMonthEndID +
                                                             "&pSummarise=" + pSummarise + "&pGroupAccounts=" +
                                                             pGroupAccounts +
                                                             "&pMonthEndFilter=" + pMonthEndFilter, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// POST with a null body, keyed only on pMonthEndID.
    /// </summary>
    public async Task<ReportModel> GeneratePostingExportReport(int pMonthEndID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GeneratePostingExportReport?pMonthEndID=" + pMonthEndID, null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The day-end counterpart of GeneratePostingExportReport, keyed on pDayEndReconID.
    /// </summary>
    public async Task<ReportModel> GeneratePostingExportReportDayEnd(int pDayEndReconID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GeneratePostingExportReportDayEnd?pDayEndReconID=" + pDayEndReconID, null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pMonthEndID and pSummarised in the query, with a null POST body.
    /// </summary>
    public async Task<ReportModel> GetMonthEndSummarisedByGlCodesReport(int pMonthEndID, bool pSummarised)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetMonthEndSummarisedByGlCodesReport?pMonthEndID=" + pMonthEndID + "&pSummarised=" + pSummarised, null,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// POST with a null body, keyed on pMonthEndID.
    /// </summary>
    public async Task<ReportModel> GenerateIncomeAnalysisReport(int pMonthEndID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateIncomeAnalysisReport?pMonthEndID=" + pMonthEndID, null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Uses POST with a null body rather than GET. The two dates keep seconds, and both flags
    /// follow.
    /// </summary>
    public async Task<ReportModel> GenerateInvoicesForTaxReturnReport(DateTime pStartDate, DateTime pEndDate,
        bool pEffective, bool pCreated)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateInvoicesForTaxReturnReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pEffective=" + pEffective + "&pCreated=" + pCreated, null,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Date-only dates and a null POST body.
    /// </summary>
    public async Task<ReportModel> GetMonthEndBalanceReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetMonthEndBalanceReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd")
                , null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// POST with a null body, keyed on pMonthEndID.
    /// </summary>
    public async Task<ReportModel> GetMonthEndCashflowSummaryReport(int pMonthEndID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetMonthEndCashflowSummaryReport?pMonthEndID=" + pMonthEndID, null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same input as the summary cashflow call, sent to the detailed endpoint.
    /// </summary>
    public async Task<ReportModel> GetMonthEndCashflowDetailedReport(int pMonthEndID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetMonthEndCashflowDetailedReport?pMonthEndID=" +
                                                             pMonthEndID, null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns a List&lt;TypeStruct&gt; rather than a report. Both flags go in a GET query.
    /// </summary>
    public async Task<List<TypeStruct>> GetIncomeCompReportRoomTypes(bool pInclGhostRooms, bool pInclHourlyRooms)
    {
        try
        {
            return await _restClient.WebApiCall<List<TypeStruct>>("GetIncomeCompReportRoomTypes?pInclGhostRooms=" +
                                                                  pInclGhostRooms + "&pInclHourlyRooms=" +
                                                                  pInclHourlyRooms, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// POST with a null body, keyed on pMonthEndID.
    /// </summary>
    public async Task<ReportModel> GetMonthEndMovementReport(int pMonthEndID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetMonthEndMovementReport?pMonthEndID=" + pMonthEndID,
                null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// No query string and a null POST body.
    /// </summary>
    public async Task<ReportModel> GetMonthOutstandingAllocationsReport()
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetMonthOutstandingAllocationsReport", null,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetAccountDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetAccountDepositsAppliedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET, sent to the received counterpart of GetAccountDepositsAppliedReport.
    /// </summary>
    public async Task<ReportModel> GetAccountDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetAccountDepositsReceivedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetAccountPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetAccountPaymentsReceivedReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pEffective and pCreated follow the dates as True or False.
    /// </summary>
    public async Task<ReportModel> GetDetailedActiveInvoicesReport(DateTime pStartDate, DateTime pEndDate,
        bool pEffective,
        bool pCreated)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetDetailedActiveInvoicesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pEffective=" + pEffective + "&pCreated=" + pCreated,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Adds pCancelled to the fields of GetDetailedActiveInvoicesReport.
    /// </summary>
    public async Task<ReportModel> GetDetailedCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate,
        bool pEffective, bool pCreated, bool pCancelled)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetDetailedCancelledInvoicesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pEffective=" + pEffective + "&pCreated=" + pCreated +
                                                             "&pCancelled=" + pCancelled, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The same five-field uninvoiced query shape, sent to the accounts endpoint.
    /// </summary>
    public async Task<ReportModel> GetUninvoicedTransAccountsReport(DateTime pStartDate, DateTime pEndDate,
        bool pCharges, bool pExpenses, bool pPayments)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetUninvoicedTransAccountsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pCharges=" +
                                                             pCharges + "&pExpenses=" +
                                                             pExpenses + "&pPayments=" + pPayments, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Generate Income Analysis Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pCategoryID"></param>
    /// <param name="pSubCategoryID"></param>
    /// <param name="pGroupBy"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetIncomeAnalReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID,
        int pSubCategoryID, int pGroupBy)
    {
        try
        {
            // POST with a null body. The dates with seconds and three ints (category, subcategory,
            // grouping) form the query.
            return await _restClient.WebApiCall<ReportModel>("GetIncomeAnalReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pCategoryID=" +
                                                             pCategoryID + "&pSubCategoryID=" + pSubCategoryID +
                                                             "&pGroupBy=" + pGroupBy, null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Manage Stock Reports

    /// <summary>
    /// No dates: two ints, then pIsAllProducts as True or False.
    /// </summary>
    public async Task<ReportModel> GetStockMarginsReport(int pStorageAreaID, int pCategoryID, bool pIsAllProducts)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetStockMarginsReport?pStorageAreaID=" +
                pStorageAreaID + "&pCategoryID=" + pCategoryID + "&pIsAllProducts=" + pIsAllProducts, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Three ints, then pShowBulkProducts.
    /// </summary>
    public async Task<ReportModel> GetStockOnHandReport(int pStorageAreaID, int pCategoryID, int pSubCategoryID,
        bool pShowBulkProducts)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetStockOnHandReport?pStorageAreaID=" + pStorageAreaID + "&pCategoryID=" + pCategoryID +
                "&pSubCategoryID=" + pSubCategoryID + "&pShowBulkProducts=" + pShowBulkProducts, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Get Storage Area Variance Report
    /// </summary>
    /// <param name="pSelected"></param>
    public async Task<ReportModel> GetStorageAreaVarianceReport(StorageAreaVarianceStruct pSelected)
    {
        try
        {
            // The StorageAreaVarianceStruct is the whole POST body; there is no query string.
            return await _restClient.WebApiCall<ReportModel>(
                "GetStorageAreaVarianceReport", pSelected, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates, then pStorageAreaID as an int.
    /// </summary>
    public async Task<ReportModel> GetIssuedStockStorageAreaReport(DateTime pStartDate, DateTime pEndDate,
        int pStorageAreaID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetIssuedStockStorageAreaReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pStorageAreaID=" + pStorageAreaID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Seven query fields: two dates, two flags and two ints, ending with pSplitBySubCategory.
    /// </summary>
    public async Task<ReportModel> GetGoodsReceivedByCatReport(DateTime pStartDate, DateTime pEndDate,
        bool pInclLordaliaVariance, int pCategoryID, int pSubCategoryID,
        bool pFilterByDateCreated, bool pSplitBySubCategory)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetGoodsReceivedByCatReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pInclLordaliaVariance=" + pInclLordaliaVariance +
                "&pCategoryID=" + pCategoryID + "&pSubCategoryID=" + pSubCategoryID + "&pFilterByDateCreated=" +
                pFilterByDateCreated +
                "&pSplitBySubCategory=" + pSplitBySubCategory, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pDate keeps its time to the second, then pUserID follows as an int.
    /// </summary>
    public async Task<ReportModel> GetSelectedStockTransferReport(DateTime pDate, int pUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetSelectedStockTransferReport?pDate=" + pDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pUserID=" + pUserID,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates, then five ints in signature order.
    /// </summary>
    public async Task<ReportModel> GetStockTransferReport(DateTime pStartDate, DateTime pEndDate,
        int pFromStorageAreaID, int pToStorageAreaID, int pProductID, int pCategoryID, int pSubCategoryID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetStockTransferReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pFromStorageAreaID=" + pFromStorageAreaID +
                "&pToStorageAreaID=" + pToStorageAreaID + "&pProductID=" + pProductID
                + "&pCategoryID=" + pCategoryID + "&pSubCategoryID=" + pSubCategoryID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates, then pStatusID as an int.
    /// </summary>
    public async Task<ReportModel> GetIncomeSalesTypeReport(DateTime pStartDate, DateTime pEndDate, int pStatusID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetIncomeSalesTypeReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pStatusID=" + pStatusID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates, then pCategoryID and pProductID as ints.
    /// </summary>
    public async Task<ReportModel> GetPromotionalLossReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID,
        int pProductID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetPromotionalLossReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pCategoryID=" + pCategoryID +
                "&pProductID=" + pProductID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates, a flag, pSupplierID as an int, then the pFilterByDateCreated flag.
    /// </summary>
    public async Task<ReportModel> GetGoodsReceivedBySupplierReport(DateTime pStartDate, DateTime pEndDate,
        bool pInclLordaliaVariance,
        int pSupplierID, bool pFilterByDateCreated)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetGoodsReceivedBySupplierReport?pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pInclLordaliaVariance=" + pInclLordaliaVariance +
                "&pSupplierID=" + pSupplierID + "&pFilterByDateCreated=" + pFilterByDateCreated,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pByCreated follows the dates as True or False.
    /// </summary>
    public async Task<ReportModel> GetGrossProfitReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetGrossProfitReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByCreated=" +
                                                             pByCreated, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same three fields as GetGrossProfitReport, sent to its own endpoint.
    /// </summary>
    public async Task<ReportModel> TopTwentyProductsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("TopTwentyProductsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByCreated=" +
                                                             pByCreated, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates, pUseMainCat, then pProducts and pCategoryID as ints.
    /// </summary>
    public async Task<ReportModel> GetBottomMoversReport(DateTime pStartDate, DateTime pEndDate, bool pUseMainCat,
        int pProducts, int pCategoryID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetBottomMoversReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pUseMainCat=" + pUseMainCat
                + "&pProducts=" + pProducts + "&pCategoryID=" + pCategoryID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates, pByCreated, then pProducts as an int.
    /// </summary>
    public async Task<ReportModel> GetHighestProfitItemsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated,
        int pProducts)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetHighestProfitItemsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pByCreated=" +
                                                             pByCreated + "&pProducts=" + pProducts,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetCoversReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCoversReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET with seconds.
    /// </summary>
    public async Task<ReportModel> GetVoidedPOSTransactionsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetVoidedPOSTransactionsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetStockLossReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetStockLossReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetIssuedStockUserReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetIssuedStockUserReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The time parts are literal text in the format. Whatever time the arguments carry, the start
    /// is sent as its day plus 00:00:00 and the end as its day plus 23:59:59. pReason is appended
    /// as given.
    /// </summary>
    public async Task<ReportModel> GetIssuedStockReasonReport(DateTime pStartDate, DateTime pEndDate, string pReason)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetIssuedStockReasonReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd 00:00:00") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd 23:59:59") + "&pReason=" +
                                                             pReason,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetIncomeTypeReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetIncomeTypeReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A bare GET.
    /// </summary>
    public async Task<ReportModel> GetStockOnHandPerProductReport()
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetStockOnHandPerProductReport",
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// No dates: a flag, pActiveUserID as an int, then pStoreOnline.
    /// </summary>
    public async Task<ReportModel> GetRecipeProductReport(bool pRecalculate, int pActiveUserID, bool pStoreOnline)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetRecipeProductReport?pRecalculate=" + pRecalculate +
                                                             "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" +
                                                             pStoreOnline, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// The endpoint text differs from that of GetVoidedPOSTransactionsReport only in the case of
    /// the letters after "Voided"; the query is otherwise identical.
    /// </summary>
    public async Task<ReportModel> GetVoidedPostransactionsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetVoidedPostransactionsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #region Income Analysis Reports

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetIncomeAnalCatReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetIncomeAnalCatReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Stock Kitchen Reports

    /// <summary>
    /// Like GetIssuedStockReasonReport, the start is pinned to 00:00:00 and the end to 23:59:59 of
    /// their days, whatever time was passed.
    /// </summary>
    public async Task<ReportModel> GetDailyPrepSheetReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetDailyPrepSheetReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd 00:00:00") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd 23:59:59"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Stock Reports

    /// <summary>
    /// POST with a null body and the extra argument 1800000. Five ints and two more fields go in
    /// the query, and pStoreOnline defaults to false.
    /// </summary>
    public async Task<ReportModel> GetProductMovementAnalysisReport(int pStockCloseID, int pStockScheduleID,
        int pStockOtherID, int pProductID,
        int pStorageAreaID, int pActiveUserID, bool pStoreOnline = false)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetProductMovementAnalysisReport?pStockCloseID=" + pStockCloseID + "&pStockScheduleID=" +
                pStockScheduleID +
                "&pStockOtherID=" + pStockOtherID + "&pProductID=" + pProductID + "&pStorageAreaID=" + pStorageAreaID
                + "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" + pStoreOnline,
                null, Method.Post, 1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same five IDs as GetProductMovementAnalysisReport, without the user or store fields, and
    /// returns bytes.
    /// </summary>
    public async Task<byte[]> GetProductMovementAnalysisReportExcel(int pStockCloseID, int pStockScheduleID,
        int pStockOtherID, int pProductID,
        int pStorageAreaID)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>(
                "GetProductMovementAnalysisReportExcel?pStockCloseID=" + pStockCloseID + "&pStockScheduleID=" +
                pStockScheduleID +
                "&pStockOtherID=" + pStockOtherID + "&pProductID=" + pProductID + "&pStorageAreaID=" + pStorageAreaID,
                null,
                Method.Post, 1800000);

            // A null or empty workbook throws "File not found".
            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// Three ints in a GET.
    /// </summary>
    public async Task<ReportModel> StockTakeItemListReport(int pScheduleID, int pStorageAreaID, int pOrderBy)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("StockTakeItemListReport?pScheduleID=" +
                                                             pScheduleID +
                                                             "&pStorageAreaID=" + pStorageAreaID + "&pOrderBy=" +
                                                             pOrderBy, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Calls the endpoint GetProductListReport, whose name differs from this method. Two flags, two
    /// ints and a third flag make up the query.
    /// </summary>
    public async Task<ReportModel> ProductListReport(bool pNotActive, bool pByProduct, int pCategoryID,
        int pSubCategoryID, bool pMainCategory)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetProductListReport?&pNotActive=" +
                                                             pNotActive + "&pByProduct=" + pByProduct + "&pCategoryID=" +
                                                             pCategoryID + "&pSubCategoryID=" +
                                                             pSubCategoryID + "&pMainCategory=" + pMainCategory,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Two ints, then pIsSummary and pInclZeroVariances as True or False.
    /// </summary>
    public async Task<ReportModel> StockTakeVarianceReport(int pScheduleID, int pStorageAreaID, bool pIsSummary,
        bool pInclZeroVariances)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "StockTakeVarianceReport?pScheduleID=" + pScheduleID +
                "&pStorageAreaID=" + pStorageAreaID + "&pIsSummary=" + pIsSummary + "&pInclZeroVariances=" +
                pInclZeroVariances, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #region Stocktake Reports

    /// <summary>
    /// pStockCloseID in the query with a null POST body.
    /// </summary>
    public async Task<ReportModel> GetStockClosedReport(int pStockCloseID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetStockClosedReport?pStockCloseID=" + pStockCloseID, null,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The UnprocessedSalesCloseDetails object is the whole POST body.
    /// </summary>
    public async Task<ReportModel> GetUnProcessedSalesReport(UnprocessedSalesCloseDetails pDetails)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetUnProcessedSalesReport", pDetails, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same body as GetUnProcessedSalesReport; the byte result is guarded against null or empty.
    /// </summary>
    public async Task<byte[]> GetUnProcessedSalesReportExcel(UnprocessedSalesCloseDetails pDetails)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>("GetUnProcessedSalesReportExcel", pDetails, Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates and an int status go in the query, with a null POST body. The returned workbook
    /// must be non-empty.
    /// </summary>
    public async Task<byte[]> GetOutstandingBalancesReportExcel(DateTime pStartDate, DateTime pEndDate,
        int pReservationStatus)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>(
                "GetOutstandingBalancesReportExcel?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pReservationStatus=" + pReservationStatus,
                null, Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Only pRecalculate in the query, with a null POST body and a guarded byte result.
    /// </summary>
    public async Task<byte[]> GetRecipeProductReportExcel(bool pRecalculate)
    {
        try
        {
            var result = await _restClient.WebApiCall<byte[]>(
                "GetRecipeProductReportExcel?pRecalculate=" + pRecalculate, null,
                Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Activity Scheduler Reports

    /// <summary>
    /// The dates with seconds and the product types body.
    /// </summary>
    public async Task<ReportModel> GetActivityScheduleReport(DateTime pStartDate, DateTime pEndDate,
        List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetActivityScheduleReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), pProductTypes,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// A bare GET.
    /// </summary>
    public async Task<ReportModel> GenerateInHouseGuestBalanceReport()
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateInHouseGuestBalanceReport", Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Start date only, date-only, GET.
    /// </summary>
    public async Task<ReportModel> GetReservationMonthlyReport(DateTime pStartDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetReservationMonthlyReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only start, then two flags.
    /// </summary>
    public async Task<ReportModel> GetReservationWeeklyReport(DateTime pStartDate, bool pInclRemarks,
        bool pGroupNameAndPax)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetReservationWeeklyReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pInclRemarks=" +
                                                             pInclRemarks +
                                                             "&pGroupNameAndPax=" + pGroupNameAndPax,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, GET.
    /// </summary>
    public async Task<ReportModel> GenerateActiveReservationsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateActiveReservationsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #region Statistics Reports

    /// <summary>
    /// A date-only range, GET.
    /// </summary>
    public async Task<ReportModel> GetHospitalityReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetHospitalityReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, GET.
    /// </summary>
    public async Task<ReportModel> GetResText1PaxList(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetResText1PaxList?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, GET.
    /// </summary>
    public async Task<ReportModel> GetGroupForecastReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetGroupForecastReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Reservations Reports

    /// <summary>
    /// Only pReservationStatus as an int.
    /// </summary>
    public async Task<ReportModel> GenerateAllOutstandingBalancesReport(int pReservationStatus)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateAllOutstandingBalancesReport?pReservationStatus=" + pReservationStatus,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range in the query and the product types as the body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationRevenueReport(DateTime pStartDate, DateTime pEndDate,
        List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationRevenueReport?&pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), pProductTypes,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, GET.
    /// </summary>
    public async Task<ReportModel> GenerateCancelledReservationsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateCancelledReservationsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, GET.
    /// </summary>
    public async Task<ReportModel> GenerateCancelledPercentageReservationsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateCancelledPercentageReservationsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The query keys keep the m prefix of the parameters, so the flags are sent as mPayments and
    /// mExtras.
    /// </summary>
    public async Task<ReportModel> GenerateCRSTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool mPayments,
        bool mExtras)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateCRSTransactionsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&mPayments=" +
                                                             mPayments + "&mExtras=" + mExtras, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range and the int status in the query; the ReservationByStruct is the body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByStatusReport(DateTime pStartDate, DateTime pEndDate,
        int pReservationStatus,
        ReservationByStruct pReservationByStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateReservationByStatusReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd") + "&pReservationStatus=" + pReservationStatus, pReservationByStruct,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pVoucher is a string appended after the dates. A null value concatenates as nothing, leaving
    /// an empty pVoucher.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByVoucherReport(DateTime pStartDate, DateTime pEndDate,
        string pVoucher,
        ReservationByStruct pResVoucherStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateReservationByVoucherReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd") + "&pVoucher=" + pVoucher, pResVoucherStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The query key is mInclConfRes, matching the parameter name, after a date-only range.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByPayPercentageReport(DateTime pStartDate, DateTime pEndDate,
        bool mInclConfRes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationByPayPercentageReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&mInclConfRes=" +
                                                             mInclConfRes, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, GET.
    /// </summary>
    public async Task<ReportModel> GenerateNewlyCreatedReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateNewlyCreatedReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, GET.
    /// </summary>
    public async Task<ReportModel> GenerateNoShowsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateNoShowsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range and the int status, sent by POST with a null body.
    /// </summary>
    public async Task<ReportModel> GenerateOutstandingBalancesReport(DateTime pStartDate, DateTime pEndDate,
        int pReservationStatus)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateOutstandingBalancesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&pReservationStatus=" +
                                                             pReservationStatus, null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, GET.
    /// </summary>
    public async Task<ReportModel> GenerateReservationContactReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationContactReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, with the ReservationByStruct as the POST body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationListReport(DateTime pStartDate, DateTime pEndDate,
        ReservationByStruct pReservationByStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationListReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), pReservationByStruct,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>Reservation Export </summary>
    /// <returns></returns>
    public async Task<ReportModel> GetReservationExportReport(DateTime pStartDate, DateTime pEndDate,
        ReservationByStruct pReservationByStruct)
    {
        try
        {
            // Same query shape and body type as GenerateReservationListReport, sent to the export
            // endpoint.
            return await _restClient.WebApiCall<ReportModel>("GetReservationExportReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"), pReservationByStruct,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range plus pSelectedRate as an int; the struct is the body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByRateReport(DateTime pStartDate, DateTime pEndDate,
        int pSelectedRate,
        ReservationByStruct pReservationByStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateReservationByRateReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd") +
                "&pSelectedRate=" + pSelectedRate, pReservationByStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range plus pResReason as an int; the struct is the body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByReasonReport(DateTime pStartDate, DateTime pEndDate,
        int pResReason, ReservationByStruct pReservationByStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationByReasonReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&pResReason=" +
                                                             pResReason,
                pReservationByStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, with the struct as the body.
    /// </summary>
    public async Task<ReportModel> GenerateOwnWebsiteReport(DateTime pStartDate, DateTime pEndDate,
        ReservationByStruct pReservationByStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateOwnWebsiteReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd"),
                pReservationByStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, pEmployee, pCreatedEmployee, pActiveUserID and pStoreOnline go in the
    /// query. The struct is the body, with the extra argument 1800000.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByEmployeeReport(DateTime pStartDate, DateTime pEndDate,
        int pEmployee,
        bool pCreatedEmployee, ReservationByStruct pResEmployeeStruct, int pActiveUserID, bool pStoreOnline = false)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationByEmployeeReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&pEmployee=" +
                                                             pEmployee + "&pCreatedEmployee=" + pCreatedEmployee +
                                                             "&pActiveUserID=" + pActiveUserID +
                                                             "&pStoreOnline=" + pStoreOnline,
                pResEmployeeStruct, Method.Post, 1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Passes 1800000 like the employee variant. pNationality is an int and pUseRepServer a flag.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByNationalityReport(DateTime pStartDate, DateTime pEndDate,
        int pNationality, bool pUseRepServer,
        ReservationByStruct pResNationalityStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationByNationalityReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&pNationality=" +
                                                             pNationality + "&pUseRepServer=" + pUseRepServer,
                pResNationalityStruct, Method.Post,
                1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same shape as the nationality variant with pBusSource, but without the extra numeric
    /// argument.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByBusinessSourceReport(DateTime pStartDate, DateTime pEndDate,
        int pBusSource, bool pUseRepServer,
        ReservationByStruct pResBusSourceStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationByBusinessSourceReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&pBusSource=" +
                                                             pBusSource + "&pUseRepServer=" + pUseRepServer,
                pResBusSourceStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pRoom as an int and pUseRepServer, with the struct as the body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByRoomReport(DateTime pStartDate, DateTime pEndDate, int pRoom,
        bool pUseRepServer,
        ReservationByStruct pResRoomStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateReservationByRoomReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd") + "&pRoom=" + pRoom + "&pUseRepServer=" + pUseRepServer,
                pResRoomStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pRoomType as an int and pUseRepServer, with the struct as the body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByRoomTypeReport(DateTime pStartDate, DateTime pEndDate,
        int pRoomType, bool pUseRepServer, ReservationByStruct pResRoomTypeStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateReservationByRoomTypeReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd") +
                "&pRoomType=" + pRoomType + "&pUseRepServer=" + pUseRepServer, pResRoomTypeStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pType as an int, then two flags, with the struct as the body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByTypeReport(DateTime pStartDate, DateTime pEndDate, int pType,
        bool pUseRepServer, bool pIncCompTypes, ReservationByStruct pResTypeStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateReservationByTypeReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd") + "&pType=" + pType + "&pUseRepServer=" + pUseRepServer +
                "&pIncCompTypes=" + pIncCompTypes, pResTypeStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pCountry and pProvince as ints, then pUseRepServer.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByProvinceReport(DateTime pStartDate, DateTime pEndDate,
        int pCountry,
        int pProvince, bool pUseRepServer, ReservationByStruct pResProvinceStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateReservationByProvinceReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                pEndDate.ToString("yyyy-MM-dd") + "&pCountry=" + pCountry + "&pProvince=" + pProvince +
                "&pUseRepServer=" + pUseRepServer, pResProvinceStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<ReportModel> GenerateReservationByBookedByReport(DateTime pStartDate, DateTime pEndDate,
        int pBookedBy,
        bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, bool pGuest,
        ReservationByStruct pResBookedByStruct)
    {
        try
        {
            // The int pBookedBy, then five flags, with the struct as the body and the extra
            // argument 1800000.
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationByBookedByReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&pBookedBy=" +
                                                             pBookedBy + "&pUseRepServer=" + pUseRepServer +
                                                             "&pAll=" + pAll + "&pAccount=" + pAccount +
                                                             "&pCompany=" + pCompany + "&pGuest=" + pGuest,
                pResBookedByStruct, Method.Post,
                1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<ReportModel> GenerateReservationByPayResponsibilityReport(DateTime pStartDate, DateTime pEndDate,
        int pBookedBy,
        bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, ReservationByStruct pResPayResponsibilityStruct)
    {
        try
        {
            // The int still goes under the key pBookedBy. The flags are pAll, pAccount and
            // pCompany; unlike the booked-by variant, there is no pGuest.
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationByPayResponsibilityReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&pBookedBy=" +
                                                             pBookedBy + "&pUseRepServer=" + pUseRepServer +
                                                             "&pAll=" + pAll + "&pAccount=" + pAccount +
                                                             "&pCompany=" + pCompany, pResPayResponsibilityStruct,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pResText1 as an int and pUseRepServer, with the struct as the body.
    /// </summary>
    public async Task<ReportModel> GenerateReservationByResText1Report(DateTime pStartDate, DateTime pEndDate,
        int pResText1, bool pUseRepServer,
        ReservationByStruct pResText1Struct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateReservationByResText1Report?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd") + "&pResText1=" +
                                                             pResText1 + "&pUseRepServer=" + pUseRepServer,
                pResText1Struct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, then pByArrival and pByCancelled.
    /// </summary>
    public async Task<ReportModel> GenerateDetailedCancelledTransactionsReport(DateTime pStartDate, DateTime pEndDate,
        bool pByArrival, bool pByCancelled)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDetailedCancelledTransactionsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") + "&pByArrival=" +
                pByArrival + "&pByCancelled=" + pByCancelled, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only range, pRoomType as an int and three flags, then pActiveUserID and pStoreOnline,
    /// which defaults to false.
    /// </summary>
    public async Task<ReportModel> GenerateRoomTypeHistoryForecastReport(DateTime pStartDate, DateTime pEndDate,
        int pRoomType,
        bool pExcludeProvisional, bool pInclGhost, bool pExcludeTradeDiscounts, int pActiveUserID,
        bool pStoreOnline = false)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateRoomTypeHistoryForecastReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") + "&pRoomType=" + pRoomType + "&pExcludeProvisional=" +
                pExcludeProvisional + "&pInclGhost=" + pInclGhost + "&pExcludeTradeDiscounts=" +
                pExcludeTradeDiscounts + "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" + pStoreOnline
                , Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// No dates: the ints pMonthID and pYear around the pPackage flag.
    /// </summary>
    public async Task<ReportModel> GenerateThreeMonthForecastReport(int pMonthID, bool pPackage, int pYear)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateThreeMonthForecastReport?pMonthID=" + pMonthID +
                                                             "&pPackage=" +
                                                             pPackage + "&pYear=" + pYear, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #region Sales Revenue Reports

    /// <summary>
    /// pRevenueID as an int, then a date with seconds.
    /// </summary>
    public async Task<ReportModel> GetRevenueCompareReport(int pRevenueID, DateTime pStartDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetRevenueCompareReport?pRevenueID=" + pRevenueID + "&pStartDate=" +
                pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The DailyRevenueDetails object is the POST body; there is no query string.
    /// </summary>
    public async Task<ReportModel> GetRevenueVSBudget(DailyRevenueDetails pDailyRevenueDetails)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetRevenueVSBudget", pDailyRevenueDetails, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns a List&lt;RevenueBudgetsDayEnds&gt; from a bare GET.
    /// </summary>
    public async Task<List<RevenueBudgetsDayEnds>> GetRevenueBudgetsDayEnds()
    {
        try
        {
            return await _restClient.WebApiCall<List<RevenueBudgetsDayEnds>>("GetRevenueBudgetsDayEnds",
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// The IncomeCompProductsReportParams object is the only input, sent as the POST body.
    /// </summary>
    public async Task<ReportModel> GenerateIncomeCompProductTypeReport(IncomeCompProductsReportParams pParams)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateIncomeCompProductTypeReport", pParams, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same params body as GenerateIncomeCompProductTypeReport, sent to the monthly product
    /// endpoint.
    /// </summary>
    public async Task<ReportModel> GetIncomeCompProductMonthlyReport(IncomeCompProductsReportParams pParams)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetIncomeCompProductMonthlyReport", pParams, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same params body, sent to the product endpoint.
    /// </summary>
    public async Task<ReportModel> GetIncomeCompProductReport(IncomeCompProductsReportParams pParams)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetIncomeCompProductReport", pParams, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates with seconds in the query and the product types as the body.
    /// </summary>
    public async Task<ReportModel> GetRoomIncomeIclResReport(DateTime pStartDate, DateTime pEndDate,
        List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetRoomIncomeIclResReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), pProductTypes,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same inputs as GetRoomIncomeIclResReport, sent to the summarised-by-room endpoint.
    /// </summary>
    public async Task<ReportModel> GetRoomIncomeSummarisedByRoomReport(DateTime pStartDate, DateTime pEndDate,
        List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetRoomIncomeSummarisedByRoomReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), pProductTypes,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates with seconds and pComplimentary; the product types are the body.
    /// </summary>
    public async Task<ReportModel> GenerateRevenueForecastReport(DateTime pStartDate, DateTime pEndDate,
        bool pComplimentary,
        List<ProductTypeStruct> pProductTypes)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateRevenueForecastReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pComplimentary=" + pComplimentary,
                pProductTypes, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same params body, sent to the monthly product type endpoint.
    /// </summary>
    public async Task<ReportModel> GenerateIncomeCompProductTypeMonthlyReport(IncomeCompProductsReportParams pParams)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateIncomeCompProductTypeMonthlyReport", pParams, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates with seconds in the query and the struct as the body.
    /// </summary>
    public async Task<ReportModel> GenerateTotalRevSelectedPeriodReport(DateTime pStartDate, DateTime pEndDate,
        ReservationByStruct pReservationByStruct)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateTotalRevSelectedPeriodReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"),
                pReservationByStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// POST with a null body and the extra argument 1800000. Two flags, the user ID and
    /// pStoreOnline, which defaults to false, follow the dates.
    /// </summary>
    public async Task<ReportModel> GenerateManageByDepartmentReport(DateTime pStartDate, DateTime pEndDate,
        bool pEffective,
        bool pBank, int pActiveUserID, bool pStoreOnline = false)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateManageByDepartmentReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEffective=" + pEffective + "&pBank=" +
                pBank + "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" + pStoreOnline, null, Method.Post,
                1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A GET that still passes the extra argument 1800000, using the overload without a body. Three
    /// ints and the user fields follow the dates.
    /// </summary>
    public async Task<ReportModel> GetIncomeRevCentreReport(DateTime pStartDate, DateTime pEndDate,
        int pRevenueCentreID, int pCategoryID, int pProductID, int pActiveUserID,
        bool pStoreOnline = false)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetIncomeRevCentreReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pRevenueCentreID=" +
                                                             pRevenueCentreID + "&pCategoryID=" + pCategoryID +
                                                             "&pProductID=" +
                                                             pProductID + "&pActiveUserID=" + pActiveUserID +
                                                             "&pStoreOnline=" + pStoreOnline, Method.Get,
                1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// One date with seconds, GET.
    /// </summary>
    public async Task<ReportModel> GenerateRevenueByProductTypeReport(DateTime pStartDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateRevenueByProductTypeReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-only start and four flags.
    /// </summary>
    public async Task<ReportModel> GetIncomeAnalRoomReport(DateTime pStartDate, bool pComplimentary, bool pGhostHouse,
        bool pHourly, bool pTaxInclusive)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetIncomeAnalRoomReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd") + "&pComplimentary=" +
                                                             pComplimentary
                                                             + "&pGhostHouse=" + pGhostHouse + "&pHourly=" + pHourly +
                                                             "&pTaxInclusive=" + pTaxInclusive, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }


    #region Revenue Reports

    /// <summary>
    /// One date with seconds, GET.
    /// </summary>
    public async Task<ReportModel> GetRevByProductReport(DateTime pStartDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetRevByProductReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Total Revenue Reports

    /// <summary>
    /// Total Revenue Alt Display 1 Report
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pReservationByStruct"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetTotalRevAlternativeDisplayReport(DateTime pStartDate, DateTime pEndDate,
        ReservationByStruct pReservationByStruct)
    {
        try
        {
            // A date-only range, with the struct as the body.
            return await _restClient.WebApiCall<ReportModel>(
                "GetTotalRevAlternativeDisplayReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd"), pReservationByStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Get Total Revenue Report For Selected Period Alternative Display 2
    /// </summary>
    /// <param name="pStartDate"></param>
    /// <param name="pEndDate"></param>
    /// <param name="pReservationByStruct"></param>
    /// <returns></returns>
    public async Task<ReportModel> GetTotalRevAlternativeDisplay2Report(DateTime pStartDate, DateTime pEndDate,
        ReservationByStruct pReservationByStruct)
    {
        try
        {
            // Same inputs as GetTotalRevAlternativeDisplayReport, sent to the second alternative
            // endpoint.
            return await _restClient.WebApiCall<ReportModel>(
                "GetTotalRevAlternativeDisplay2Report?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") +
                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd"), pReservationByStruct, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Forecast Reports

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetCashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCashFlowForecastReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// One date with seconds, GET.
    /// </summary>
    public async Task<ReportModel> GenerateRevenueProjectionsReport(DateTime pStartDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateRevenueProjectionsReport?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Time And Attendance Reports

    /// <summary>
    /// Passes 1200000 rather than the 1800000 used elsewhere, with a null POST body. Omitted
    /// optional values are still sent: pSearchDates as True, and pUserID as -1, which appears as
    /// pUserID=-1.
    /// </summary>
    public async Task<ReportModel> GenerateEmployeeActivityLogReport(DateTime pStartDate, DateTime pEndDate,
        string pResID,
        int pSelectedCategory, int pActiveUserID, bool pSearchDates = true, int pUserID = -1, string pTableName = "",
        bool pStoreOnline = false)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateEmployeeActivityLogReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pResID="
                                                             + pResID + "&pSelectedCategory=" + pSelectedCategory +
                                                             "&pSearchDates=" + pSearchDates + "&pUserID=" + pUserID
                                                             + "&pTableName=" + pTableName + "&pActiveUserID=" +
                                                             pActiveUserID + "&pStoreOnline=" + pStoreOnline, null,
                Method.Post,
                1200000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A GET with the extra argument 1800000 and the dates with seconds.
    /// </summary>
    public async Task<ReportModel> GenerateTimeAndAttendanceReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateTimeAndAttendanceReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get,
                1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Manage Stock Reports

    /// <summary>
    /// Two strings and a date with seconds, then pForSupplier, sent by POST with a null body. A
    /// null string concatenates as nothing.
    /// </summary>
    public async Task<ReportModel> GenerateGRVCompareReport(string pOrderNumber, DateTime pDateReceived,
        string pSupplierName, bool pForSupplier)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateGRVCompareReport?pOrderNumber=" + pOrderNumber + "&pDateReceived=" +
                pDateReceived.ToString("yyyy-MM-dd HH:mm:ss") + "&pSupplierName=" + pSupplierName + "&pForSupplier=" +
                pForSupplier, null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// Two reconciliation IDs, pIsDayEnd, the user ID and pStoreOnline, which defaults to false.
    /// POST with a null body and 1800000.
    /// </summary>
    public async Task<ReportModel> GetManageByDepartmentReportDayEnd(int pFromReconID, int pToReconID,
        bool pIsDayEnd, int pActiveUserID, bool pStoreOnline = false)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetManageByDepartmentReportDayEnd?pFromReconID=" + pFromReconID + "&pToReconID=" + pToReconID +
                "&pIsDayEnd=" + pIsDayEnd + "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" + pStoreOnline, null,
                Method.Post, 1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pReconID is a string here, not an int, and is appended as given.
    /// </summary>
    public async Task<ReportModel> GenerateManagementBySummaryReport(string pReconID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateManagementBySummaryReport?pReconID=" + pReconID,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The string pReconID and pSummarised, sent by POST with a null body.
    /// </summary>
    public async Task<ReportModel> GenerateDayEndReport(string pReconID, bool pSummarised)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateDayEndReport?pReconID=" + pReconID + "&pSummarised=" + pSummarised, null, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #region Day End Report

    /// <summary>
    /// Day End Report
    /// </summary>
    /// <param name="pReconID"></param>
    /// <returns></returns>
    public async Task<ReportModel> DepositLedgerPrintReportClick(int pReconID)
    {
        try
        {
            // pReconID as an int, GET.
            return await _restClient.WebApiCall<ReportModel>("DepositLedgerPrintReportClick?pReconID=" + pReconID,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same reconciliation-ID query, sent to the debtor ledger endpoint.
    /// </summary>
    public async Task<ReportModel> DebtorLedgerPrintReportClick(int pReconID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("DebtorLedgerPrintReportClick?pReconID=" + pReconID,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same reconciliation-ID query, sent to the guest ledger endpoint.
    /// </summary>
    public async Task<ReportModel> GuestLedgerPrintReportClick(int pReconID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GuestLedgerPrintReportClick?pReconID=" + pReconID,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The printing data object is the whole POST body.
    /// </summary>
    public async Task<ReportModel> ExportTrailBalancePrintReportClick(
        ExportTrailBalancePrintingData pExportTrailBalancePrintingData)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("ExportTrailBalancePrintReportClick",
                pExportTrailBalancePrintingData, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// pPaidGratuities follows the dates as True or False.
    /// </summary>
    public async Task<ReportModel> GenerateGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GenerateGratuityReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pPaidGratuities=" +
                                                             pPaidGratuities, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pIncInActive follows the dates.
    /// </summary>
    public async Task<ReportModel> GetPerDayByProductReport(DateTime pStartDate, DateTime pEndDate, bool pIncInActive)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetPerDayByProductReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pIncInActive=" + pIncInActive, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pDeparture follows the dates.
    /// </summary>
    public async Task<ReportModel> GetSummarisedByResReport(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetSummarisedByResReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pDeparture=" +
                                                             pDeparture, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// One date with seconds, then five flags in signature order.
    /// </summary>
    public async Task<ReportModel> GetMontlhyAnalysisReport(DateTime pStartDate, bool pHeldBF, bool pReceived,
        bool pApplied, bool pHeldCF, bool pAccomIncome)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetMontlhyAnalysisReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pHeldBF=" +
                                                             pHeldBF + "&pReceived=" + pReceived + "&pApplied=" +
                                                             pApplied + "&pHeldCF=" + pHeldCF + "&pAccomIncome=" +
                                                             pAccomIncome, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetReversedTransactionsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetReversedTransactionsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// One date with seconds, GET.
    /// </summary>
    public async Task<ReportModel> GetInhouseReservationsReport(DateTime pStartDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetInhouseReservationsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates, pAccountID and pActiveUserID as ints, then pStoreOnline, which defaults to false.
    /// </summary>
    public async Task<ReportModel> GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID,
        int pActiveUserID, bool pStoreOnline = false)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetTransactionLogReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pAccountID=" +
                                                             pAccountID
                                                             + "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" +
                                                             pStoreOnline, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }
    #region

    /// <summary>
    /// The dates, then pUserID as an int.
    /// </summary>
    public async Task<ReportModel> GetPostedToReservationReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetPostedToReservationReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pUserID=" +
                                                             pUserID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same three fields as GetPostedToReservationReport, sent to the accounts endpoint.
    /// </summary>
    public async Task<ReportModel> GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetPostedToAccountsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pUserID=" +
                                                             pUserID, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCasualSalesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pMainCategory follows the dates.
    /// </summary>
    public async Task<ReportModel> GetSummarisedByProdTypeReport(DateTime pStartDate, DateTime pEndDate,
        bool pMainCategory)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetSummarisedByProdTypeReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pMainCategory=" + pMainCategory, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date-range GET.
    /// </summary>
    public async Task<ReportModel> GetSummarisedByProductReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetSummarisedByProductReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Two flags after the dates: pIncludeInActive, then pMainCategory.
    /// </summary>
    public async Task<ReportModel> GetPerDayProdTypeReport(DateTime pStartDate, DateTime pEndDate,
        bool pIncludeInActive, bool pMainCategory)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetPerDayProdTypeReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pIncludeInActive=" + pIncludeInActive + "&pMainCategory=" +
                                                             pMainCategory, Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The dates and user fields go in the query; the UserSelectedStruct is the body, with the
    /// extra argument 1800000.
    /// </summary>
    public async Task<ReportModel> GetUsersSelectedReport(DateTime pStartDate, DateTime pEndDate,
        UserSelectedStruct pUserInfo,
        int pActiveUserID, bool pStoreOnline)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetUsersSelectedReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pActiveUserID=" + pActiveUserID + "&pStoreOnline=" +
                                                             pStoreOnline, pUserInfo, Method.Post,
                1800000);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    #region Point of Sale Reports

    /// <summary>
    /// The dates with seconds in the query; the TransByGLCodesGenerateData object is the body.
    /// </summary>
    public async Task<ReportModel> GetTransByGLCodesReport(DateTime pStartDate, DateTime pEndDate,
        TransByGLCodesGenerateData pData)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetTransByGLCodesReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), pData, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The int pSummariseBy and three flags, sent by POST with a null body.
    /// </summary>
    public async Task<ReportModel> GeneratePosPostingsReport(DateTime pStartDate, DateTime pEndDate, int pSummariseBy,
        bool pPrintReservations,
        bool pPrintAccounts, bool pPrintCasualSales)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GeneratePosPostingsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                             "&pSummariseBy=" + pSummariseBy + "&pPrintReservations=" +
                                                             pPrintReservations + "&pPrintAccounts=" + pPrintAccounts +
                                                             "&pPrintCasualSales=" + pPrintCasualSales, null,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// A date range sent by POST with a null body.
    /// </summary>
    public async Task<ReportModel> GeneratePosReturnsReport(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GeneratePosReturnsReport?pStartDate=" +
                                                             pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" +
                                                             pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), null,
                Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    #endregion

    /// <summary>
    /// Uses the non-generic WebApiCall, so there is no result; the returned task completes once the
    /// call is done. The venue ID list is the POST body.
    /// </summary>
    public async Task DoTimeBasedAutomatedReports(List<int> pVenueIDs)
    {
        try
        {
            await _restClient.WebApiCall("DoTimeBasedAutomatedReports",
                pVenueIDs, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Export Stock Planner
    /// </summary>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    public async Task<byte[]> ExportStockPlanner(int pActiveUserID, List<StockPlannerProductList> pStockPlannerList)
    {
        try
        {
            // pActiveUserID goes in the query and the planner list in the body. The byte result is
            // guarded against null or empty.
            var result = await _restClient.WebApiCall<byte[]>("ExportStockPlanner?pActiveUserID=" + pActiveUserID,
                pStockPlannerList, Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public async Task<byte[]> DownloadNewCashupReport(CashupReportDataPosting pData)
    {
        try
        {
            // The CashupReportDataPosting object is the body. An empty result throws "File not
            // found".
            var result = await _restClient.WebApiCall<byte[]>("DownloadNewCashupReport", pData, Method.Post);

            if (result == null || result.Length == 0)
            {
                throw new Exception("File not found");
            }

            return result;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Three ints and a flag in a GET. Unlike the detailed and consolidated variants, this one also
    /// sends pActiveUserID.
    /// </summary>
    public async Task<ReportModel> GetCashupSummaryReport(int pUserID, int pCashUpID, bool pExcludeChecked,
        int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCashupSummaryReport?pUserID=" + pUserID +
                                                             "&pCashUpID=" + pCashUpID + "&pExcludeChecked=" +
                                                             pExcludeChecked + "&pActiveUserID=" + pActiveUserID,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pUserID, pCashUpID and pExcludeChecked in a GET.
    /// </summary>
    public async Task<ReportModel> GetCashupDetailedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCashupDetailedReport?pUserID=" + pUserID +
                                                             "&pCashUpID=" + pCashUpID + "&pExcludeChecked=" +
                                                             pExcludeChecked,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Same three fields as GetCashupDetailedReport, sent to the consolidated endpoint.
    /// </summary>
    public async Task<ReportModel> GetCashupConsolidatedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>("GetCashupConsolidatedReport?pUserID=" + pUserID +
                                                             "&pCashUpID=" + pCashUpID + "&pExcludeChecked=" +
                                                             pExcludeChecked,
                Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The params object is the whole POST body.
    /// </summary>
    public async Task<ReportModel> GetCashupManagementSummaryReport(CashUpManagementReportDataParams pData)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GetCashupManagementSummaryReport", pData, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// pUserID in the query; the list of ints is the POST body.
    /// </summary>
    public async Task<ReportModel> GenerateEmployeeSettingsReport(int pUserID, List<int> pSecurities)
    {
        try
        {
            return await _restClient.WebApiCall<ReportModel>(
                "GenerateEmployeeSettingsReport?pUserID=" + pUserID, pSecurities, Method.Post);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns a DataTable rather than a ReportModel, from a bare GET.
    /// </summary>
    public async Task<DataTable> GetCancelledReservationsData()
    {
        try
        {
            return await _restClient.WebApiCall<DataTable>("GetCancelledReservationsData", Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Also returns a DataTable from a bare GET, sent to a different endpoint.
    /// </summary>
    public async Task<DataTable> GetCancelledResersWithActiveTrans()
    {
        try
        {
            return await _restClient.WebApiCall<DataTable>("GetCancelledResersWithActiveTrans", Method.Get);
        }
        catch (Exception ex)
        {
            throw;
        }
    }
}
