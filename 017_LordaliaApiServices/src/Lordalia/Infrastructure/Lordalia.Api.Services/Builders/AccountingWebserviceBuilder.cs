/*
 * Turns accounting operations into calls on a shared communication wrapper. These cover month-end
 * and day-end processing, ledger reports, accounting exports, GL codes, tax and analysis mappings,
 * budgets and commissions. Every method builds a relative route string whose query string carries
 * the scalar arguments, then calls WebApiCall with a GET or with a POST that carries either a body
 * object or null. It awaits the typed result and returns it unchanged. The only state is the two
 * dependencies injected in the constructor, and no method calls another, so callers may invoke
 * them in any order. Failures are not handled here: every catch block rethrows.
 */
using AutoMapper;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using RestSharp;
using Lordalia.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using System.Resources;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Infrastructure.Common.Models;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Each public method maps to one server route, usually with the same name, and returns
    /// whatever type the wrapper deserializes for that route.
    /// </summary>
    public class AccountingWebserviceBuilder
    {
        IMapper _mapper;
        /// <summary>
        /// Every request goes through this wrapper, so routes here are relative and the base
        /// address, headers and serialization live in the wrapper.
        /// </summary>
        ICommunicationWrapper _restClient;
        /// <summary>
        /// Both dependencies are stored as given, with no null check, so a null wrapper only
        /// surfaces as an exception on the first method call.
        /// </summary>
        public AccountingWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// Fetches month-end rows for a grid; pFrom is sent as is as a paging or offset value, and
        /// the server decides what it means.
        /// </summary>
        public async Task<List<MonthEndDataTableModel>> loadMonthEnds(int pFrom)
        {
            try
            {
                // An int concatenated into a string uses its ToString, so pFrom = 50 gives
                // "loadMonthEnds?pFrom=50".
                string uri = "loadMonthEnds?pFrom=" + pFrom;
                // The two-argument overload sends no body, and the generic argument tells the
                // wrapper what to deserialize the response into.
                var xx = await _restClient.WebApiCall<List<MonthEndDataTableModel>>(uri,Method.Get);
                return xx;

            }
            catch (Exception ex)
            {
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers see exactly what WebApiCall raised; every method below uses the same
                // pattern.
                throw;
            }
        }

        /// <summary>
        /// Takes no parameters, so the route has no query string, and returns the server's full
        /// category list.
        /// </summary>
        public async Task<List<AccountingCategory>> GetAccountCategories()
        {
            try
            {
                string uri = "GetAccountCategories";
                var xx = await _restClient.WebApiCall<List<AccountingCategory>>(uri, Method.Get);
                return xx;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns a single AnalysisMappings object rather than a list, and it is the read-side
        /// counterpart of SaveAnalysisMappings.
        /// </summary>
        public async Task<AnalysisMappings> GetAnalysisMappings()
        {
            try
            {
                string uri = "GetAnalysisMappings";
                var xx = await _restClient.WebApiCall<AnalysisMappings>(uri, Method.Get);
                return xx;
            }
            catch (Exception ex)
            {

                throw;
            }
        }
        /// <summary>
        /// The mapping list travels as the POST body, while the accounting-system number rides in
        /// the query string.
        /// </summary>
        public async Task<ResponseStruct> SaveAnalysisMappings(List<AnalysisCategory> pMappings, int pAccountingSystem)
        {
            try
            {
                string uri = "SaveAnalysisMappings?pAccountingSystem=" + pAccountingSystem;
                // This is the three-argument overload: the middle argument is the request body,
                // here the list of mappings.
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, pMappings, Method.Post);
                return xx;
            }
            catch (Exception ex)
            {

                throw;
            }
        }
        /// <summary>
        /// Reads revenue-centre mappings for display; the save side is not in this class.
        /// </summary>
        public async Task<List<RevCentreMappingModel>> LoadRevCentreMapping()
        {
            try
            {
                string uri = "LoadRevCentreMapping";
                var xx = await _restClient.WebApiCall<List<RevCentreMappingModel>>(uri, Method.Get);
                return xx;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends a GET even though the route's name suggests work on the server; the bool result is
        /// passed straight back.
        /// </summary>
        public async Task<bool> GenerateBalances(int pMonthEndID)
        {
            try
            {
                string uri = "GenerateBalances?pMonthEndID=" + pMonthEndID;
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A variant of GenerateBalances that also sends a balance amount and an open/closing flag.
        /// </summary>
        public async Task<bool> GenerateBalances1(int pMonthEndID, decimal pBalance, bool pIsOpenBalance)
        {
            try
            {
                // bool.ToString gives "True" or "False", and decimal.ToString follows the current
                // culture and keeps the scale. For example, 3, 100.50m and true give
                // "GenerateBalances1?pMonthEndID=3&pBalance=100.50&pIsOpenBalance=True" under a
                // culture that uses '.' as the decimal separator.
                string uri = "GenerateBalances1?pMonthEndID=" + pMonthEndID + "&pBalance=" + pBalance + "&pIsOpenBalance=" + pIsOpenBalance;
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET whose bool result is returned unchanged; the check itself runs on
        /// the server.
        /// </summary>
        public async Task<bool> AllowMonthEndPreCheck()
        {
            try
            {
                string uri = "AllowMonthEndPreCheck";
                var xx =  await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        /// <summary>
        /// A parameterless GET returning the server's bool verdict.
        /// </summary>
        public async Task<bool> GenerateMonthEndCheck()
        {
            try
            {
                string uri = "GenerateMonthEndCheck";
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        /// <summary>
        /// Runs the month end with six query parameters. The MonthEndFilter value is rendered by
        /// enum ToString, which gives the member name, or the number if the value matches no
        /// member.
        /// </summary>
        public async Task<bool> doMonthEnd(int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
        {
            try
            {
                // Dates use the custom format "yyyy-MM-dd HH:mm:ss", which gives a 24-hour time.
                // In a custom format ':' is the culture's time separator and '-' is a literal.
                string uri = "doMonthEnd?pMonthEndID=" + pMonthEndID + "&pMonthEndDate=" + pMonthEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pDetailedRadioButton=" + pDetailedRadioButton + "&pMonthEndFilter=" + pMonthEndFilter + "&pAccountSummaryButton=" + pAccountSummaryButton + "&pActiveUserID=" + pActiveUserID;
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The "NotPreCheck" variant of the load-data call. It has the same signature and format as
        /// allowMonthEndPreCheckLoadData but hits a different route.
        /// </summary>
        public async Task<ResponseStruct> allowMonthEndNotPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            try
            {
                // The preCheck flag is sent as well as being implied by the route name, so the
                // server receives both.
                string uri = "allowMonthEndNotPreCheckLoadData?pCompareMonthDate=" + pCompareMonthDate.ToString("yyyy-MM-dd HH:mm:ss") + "&preCheck=" + preCheck;
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// The pre-check counterpart of allowMonthEndNotPreCheckLoadData. It builds the same query
        /// shape against its own route.
        /// </summary>
        public async Task<ResponseStruct> allowMonthEndPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            try
            {
                string url = "allowMonthEndPreCheckLoadData?pCompareMonthDate=" + pCompareMonthDate.ToString("yyyy-MM-dd HH:mm:ss") + "&preCheck=" + preCheck; 
                var xx = await _restClient.WebApiCall<ResponseStruct>(url, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        /// <summary>
        /// Returns only a bool, whereas the LoadData variants return a ResponseStruct.
        /// </summary>
        public async Task<bool> AllowMonthEndNotPreCheck(DateTime pCompareMonthDate)
        {
            try
            {
                // The route text here is spelled differently from the method name. Any search or
                // rename must use this exact string, or the server route will not match.
                string url = "AllowMontEndNotPreCheck?pCompareMonthDate=" + pCompareMonthDate.ToString("yyyy-MM-dd HH:mm:ss");
                var xx = await _restClient.WebApiCall<bool>(url, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET that deserializes the response into a DateTime.
        /// </summary>
        public async Task<DateTime> getCurrentMonthEndDate()
        {
            try
            {
                string uri = "getCurrentMonthEndDate";
                var xx = await _restClient.WebApiCall<DateTime>(uri,  Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends a date and gets back the month-end DateTime the server works out for it.
        /// </summary>
        public async Task<DateTime> getMonthEndDateTime(DateTime pDate)
        {
            try
            {
                // The full date and time are sent, not just the date part.
                string uri = "getMonthEndDateTime?pDate=" + pDate.ToString("yyyy-MM-dd HH:mm:ss");
                var xx = await _restClient.WebApiCall<DateTime>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A parameterless GET that returns the last month-end date as a DateTime.
        /// </summary>
        public async Task<DateTime> GetLastMonthEndDate()
        {
            try
            {
                string uri = "GetLastMonthEndDate";
                var xx = await _restClient.WebApiCall<DateTime>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns a string, not a bool or list, so callers get whatever text the server builds for
        /// the given month-end date.
        /// </summary>
        public async Task<string> UnallocatedPaymentsOrExpensesAccounts(DateTime pMonthEndDate)
        {
            try
            {
                string uri = "UnallocatedPaymentsOrExpensesAccounts?pMonthEndDate=" + pMonthEndDate.ToString("yyyy-MM-dd HH:mm:ss");
                var xx = await _restClient.WebApiCall<string>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads day-end rows using a POST with a null body, so all input is in the query string.
        /// </summary>
        public async Task<List<DayEndDataTableModel>> loadDayEnds(int pFrom, string pSpecialText)
        {
            try
            {
                // pSpecialText is concatenated as given, so the exact characters the caller passes
                // appear in the route.
                string uri = "loadDayEnds?pFrom=" + pFrom + "&pSpecialText=" + pSpecialText;
                // Passing null as the body selects the POST overload while sending no payload.
                var xx = await _restClient.WebApiCall<List<DayEndDataTableModel>>(uri, null, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET that returns the date of the last day end.
        /// </summary>
        public async Task<DateTime> getLastDayEndDate()
        {
            try
            {
                string uri = "getLastDayEndDate";
                var xx = await _restClient.WebApiCall<DateTime>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an int for the given venue id; the meaning of the number is defined by the
        /// server.
        /// </summary>
        public async Task<int> GetDayEndForceDays(int pVenueID)
        {
            try
            {
                string uri = "GetDayEndForceDays?pVenueID=" + pVenueID;
                var xx = await _restClient.WebApiCall<int>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks provisional confirmed items for a single day. The include-accommodation flag is
        /// sent as "True" or "False".
        /// </summary>
        public async Task<bool> DayEndHasProvisionalConfirmed(bool pIncludeAccom, DateTime pDate)
        {
            try
            {
                // Only the date part is sent here ("yyyy-MM-dd"), unlike most calls in this class,
                // so the time of day in pDate is dropped.
                string uri = "DayEndHasProvisionalConfirmed?pIncludeAccom=" + pIncludeAccom + "&pDate=" + pDate.ToString("yyyy-MM-dd");
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The route's casing ("DayEndhasActiveOut") differs from the method name. Only the string
        /// matters to the server.
        /// </summary>
        public async Task<bool> DayEndHasActiveOut()
        {
            try
            {
                string uri = "DayEndhasActiveOut";
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The same pattern as DayEndHasActiveOut: a parameterless GET with its own lower-case
        /// "has" route.
        /// </summary>
        public async Task<bool> DayEndHasUnprocessedSales()
        {
            try
            {
                string uri = "DayEndhasUnprocessedSales";
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Asks the server for the next int of the named sequence. The name goes into the query
        /// string as given.
        /// </summary>
        public async Task<int> GetnextValueSequence(string pSequenceName)
        {
            try
            {
                string uri = "GetnextValueSequence?pSequenceName=" + pSequenceName;
                var xx = await _restClient.WebApiCall<int>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Updates the day end with six query parameters and sends the outputModel as the POST
        /// body.
        /// </summary>
        public async Task<bool> UpdateDayEndID(int pReconID, bool pIncludeAccomm, DateTime pReconDate, int pCreatedUserID, bool pDoClosingStock, int pActiveUserID, outputModel pDEnd)
        {
            try
            {
                // Scalars go in the query and the output model goes in the body. The
                // reconciliation date keeps its time of day.
                string uri = "UpdateDayEndID?pReconID=" + pReconID + "&pIncludeAccomm=" + pIncludeAccomm + "&pReconDate=" + pReconDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pCreatedUserID=" + pCreatedUserID + "&pDoClosingStock=" + pDoClosingStock + "&pActiveUserID=" + pActiveUserID;
                // pDEnd is passed as the body object, so the wrapper serializes it.
                var xx = await _restClient.WebApiCall<bool>(uri, pDEnd, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches reconciliation balances for one ledger reconciliation id as an
        /// AccountingReconStruct.
        /// </summary>
        public async Task<AccountingReconStruct> GetAccountingReconBalances(int pAccountingLedgerReconID)
        {
            try
            {
                string uri = "GetAccountingReconBalances?pAccountingLedgerReconID=" + pAccountingLedgerReconID;
                var xx = await _restClient.WebApiCall<AccountingReconStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// A POST with a null body; the reconciliation id, opening balance and user id all travel
        /// in the query string.
        /// </summary>
        public async Task<bool> UpdateReconBalances(int pReconID, decimal pOpeningBalance, int pActiveUserID)
        {
            try
            {
                string uri = "UpdateReconBalances?pReconID=" + pReconID + "&pOpeningBalance=" + pOpeningBalance + "&pActiveUserID=" + pActiveUserID;
                // As in GenerateBalances1, the decimal pOpeningBalance is written with the current
                // culture's formatting.
                var xx = await _restClient.WebApiCall<bool>(uri, null, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the day-end date and time as a GET and returns the server's bool.
        /// </summary>
        public async Task<bool> DayEndClosePosTabs(DateTime pDate)
        {
            try
            {
                string uri = "DayEndClosePosTabs?pDate=" + pDate.ToString("yyyy-MM-dd HH:mm:ss");
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the active user id is sent, and the bool result is passed back.
        /// </summary>
        public async Task<bool> DayEndGenTransButton(int pActiveUserID)
        {
            try
            {
                string uri = "DayEndGenTransButton?pActiveUserID=" + pActiveUserID;
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the same AccountingReconStruct type as GetAccountingReconBalances, keyed by
        /// reconciliation id.
        /// </summary>
        public async Task<AccountingReconStruct> GetDepositLedgerReportData(int pReconID)
        {
            try
            {
                string uri = "GetDepositLedgerReportData?pReconID=" + pReconID;
                var xx = await _restClient.WebApiCall<AccountingReconStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The route name is spelled as shown, and pType is rendered by its enum member name.
        /// </summary>
        public async Task<AccountingExportStruct> GetAcountingSummaryData(ReportAccountingType pType, int pReconID)
        {
            try
            {
                // For example, a ReportAccountingType member named X with reconciliation id 7
                // gives "GetAcountingSummaryData?pType=X&pReconID=7".
                string uri = "GetAcountingSummaryData?pType=" + pType + "&pReconID=" + pReconID;
                var xx = await _restClient.WebApiCall<AccountingExportStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The balances object is the POST body; the reconciliation id and export date-time go in
        /// the query string.
        /// </summary>
        public async Task<AccountingExportStruct> GetAcountingExportParamReportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            try
            {
                // The export date keeps its time here, whereas GetAccountingExportData sends only
                // the date.
                string uri = "GetAcountingExportParamReportData?pReconID=" + pReconID + "&pDateExported=" + pDateExported.ToString("yyyy-MM-dd HH:mm:ss");
                var xx = await _restClient.WebApiCall<AccountingExportStruct>(uri,pBalances, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the top level of the guest ledger report for one reconciliation.
        /// </summary>
        public async Task<GuestLedgerModel> GuestLedgerPrintReport(int pReconID)
        {
            try
            {
                string uri = "GuestLedgerPrintReport?pReconID=" + pReconID;
                var xx = await _restClient.WebApiCall<GuestLedgerModel>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts one GuestLedgerRow as the body and gets back a list of rows of the same type for
        /// that reconciliation.
        /// </summary>
        public async Task<List<GuestLedgerRow>> GuestLedgerPrintReportSubItems(GuestLedgerRow pItem, int pReconID)
        {
            try
            {
                string uri = "GuestLedgerPrintReportSubItems?pReconID=" + pReconID;
                // The row is serialized as the body, so the whole row object is sent, not just an
                // id.
                var xx = await _restClient.WebApiCall<List<GuestLedgerRow>>(uri, pItem, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The top level of the debtor ledger report. The route's casing matches the method name.
        /// </summary>
        public async Task<DebtorLedgerModel> DebtorprintReport(int pReconID)
        {
            try
            {
                string uri = "DebtorprintReport?pReconID=" + pReconID;
                var xx = await _restClient.WebApiCall<DebtorLedgerModel>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The route string uses "PrintReport" with a capital P, while the method name does not.
        /// The server receives the string as written.
        /// </summary>
        public async Task<List<DebtorLedgerRow>> DebtorLedgerprintReportSubItems(DebtorLedgerRow pItem, int pReconID)
        {
            try
            {
                string uri = "DebtorLedgerPrintReportSubItems?pReconID=" + pReconID;
                var xx = await _restClient.WebApiCall<List<DebtorLedgerRow>>(uri, pItem, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The top level of the deposit ledger report for one reconciliation id.
        /// </summary>
        public async Task<DepositLedgerModel> DepositLedgerPrintReport(int pReconID)
        {
            try
            {
                string uri = "DepositLedgerPrintReport?pReconID=" + pReconID;
                var xx = await _restClient.WebApiCall<DepositLedgerModel>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts one DepositLedgerRow and returns its list of deposit rows. The route keeps the
        /// lower-case "print" of the method name.
        /// </summary>
        public async Task<List<DepositLedgerRow>> DepositLedgerprintReportSubItems(DepositLedgerRow pItem, int pReconID)
        {
            try
            {
                string uri = "DepositLedgerprintReportSubItems?pReconID=" + pReconID;
                var xx = await _restClient.WebApiCall<List<DepositLedgerRow>>(uri, pItem, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The balances go in the body. The reconciliation id, export date-time and rev-centre
        /// display flag go in the query string.
        /// </summary>
        public async Task<AccountingSummaryExportModel> GetCloseAndPostAccountingSummaryReport(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported, bool pDisplayRevCentres)
        {
            try
            {
                string uri = "GetCloseAndPostAccountingSummaryReport?pReconID=" + pReconID + "&pDateExported=" + pDateExported.ToString("yyyy-MM-dd HH:mm:ss") + "&pDisplayRevCentres=" + pDisplayRevCentres;
                var xx = await _restClient.WebApiCall<AccountingSummaryExportModel>(uri, pBalances, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Nine inputs: the row goes in the body and the other eight become query parameters.
        /// </summary>
        public async Task<List<AccountingSummaryExportRow>> GetCloseAndPostAccountingSummarySubItems(AccountingSummaryExportRow pItem, int pReconID, DateTime pCloseDate, decimal pClosingBalance, string pDebtor, decimal pOpeningBalance, DateTime pPrevCloseDate, DateTime pDateExported, bool pDisplayRevCentres)
        {
            try
            {
                // Three different dates are each formatted with the same date-time pattern.
                // pDebtor is appended as given, and both decimals follow the current culture.
                string uri = "GetCloseAndPostAccountingSummarySubItems?pReconID=" + pReconID + "&pCloseDate=" + pCloseDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pClosingBalance=" + pClosingBalance + "&pDebtor=" + pDebtor + "&pOpeningBalance=" + pOpeningBalance + "&pPrevCloseDate=" + pPrevCloseDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pDateExported=" + pDateExported.ToString("yyyy-MM-dd HH:mm:ss") + "&pDisplayRevCentres=" + pDisplayRevCentres;
                var xx = await _restClient.WebApiCall<List<AccountingSummaryExportRow>>(uri, pItem, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Two enums are sent by member name, alongside the reconciliation id and export date-time.
        /// The balances object is the body.
        /// </summary>
        public async Task<List<AccountingSummaryDepositsModel>> AccountingSummaryDeposits(AccountingSummaryDepositsReportType pReportType, ReportAccountingType AccountingType, int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            try
            {
                string uri = "AccountingSummaryDeposits?pReportType=" + pReportType + "&AccountingType=" + AccountingType + "&pReconID=" + pReconID + "&pDateExported=" + pDateExported.ToString("yyyy-MM-dd HH:mm:ss");
                var xx = await _restClient.WebApiCall<List<AccountingSummaryDepositsModel>>(uri, pBalances, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The same shape as AccountingSummaryDeposits but without the report-type enum.
        /// </summary>
        public async Task<List<AccountingManualAdjustmentsModel>> AccountingManualAdjustments(ReportAccountingType AccountingType, int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            try
            {
                string uri = "AccountingManualAdjustments?AccountingType=" + AccountingType + "&pReconID=" + pReconID + "&pDateExported=" + pDateExported.ToString("yyyy-MM-dd HH:mm:ss");
                var xx = await _restClient.WebApiCall<List<AccountingManualAdjustmentsModel>>(uri, pBalances, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the deposit report rows and expects the exported file as a byte array.
        /// </summary>
        public async Task<byte[]> AccountingSummaryDepositsExport(AccountingSummaryDepositsReportType pReportType, List<AccountingSummaryDepositsModel> pReportdata)
        {
            try
            {
                string uri = "AccountingSummaryDepositsExport?pReportType=" + pReportType;
                var xx = await _restClient.WebApiCall<byte[]>(uri, pReportdata, Method.Post);
                // A null or zero-length response counts as no file. The exception thrown here goes
                // straight to the catch below and is rethrown to the caller.
                if (xx == null || xx.Length == 0)
                {
                    throw new Exception("File not found");
                }
                else
                {
                    return xx;
                }
            }
            catch (Exception)
            {
                // This rethrows both wrapper failures and the "File not found" exception raised
                // just above.
                throw;
            }
        }

        /// <summary>
        /// Sends the accounting type, reconciliation id and a decimal total, and returns the
        /// allocated and outstanding deposit figures.
        /// </summary>
        public async Task<DepAppliedAndOutstandingStruct> GetXeroDepAllocatedAndOutstanding(ReportAccountingType pAccountingType, int pReconID, decimal pTotal)
        {
            try
            {

                // pTotal uses decimal.ToString under the current culture, so 1500.25m becomes
                // "1500.25" where '.' is the decimal separator.
                string uri = "GetXeroDepAllocatedAndOutstanding?pAccountingType=" + pAccountingType + "&pReconID=" + pReconID + "&pTotal=" + pTotal;
                var xx = await _restClient.WebApiCall<DepAppliedAndOutstandingStruct>(uri,Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Asks whether an export may proceed and returns a ResponseStruct rather than a bare bool.
        /// </summary>
        public async Task<ResponseStruct> CanExport(ReportAccountingType pReportAccountingType, int pExportID, DateTime pExportDate)
        {
            try
            {

                // Only the date part of pExportDate is sent.
                string uri = "CanExport?pReportAccountingType=" + pReportAccountingType + "&pExportID=" + pExportID + "&pExportDate=" + pExportDate.ToString("yyyy-MM-dd");
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// The report spans a start reconciliation and an end reconciliation. Note that pReconID is
        /// written before pStartReconID in the query, which does not affect the order of the
        /// parameters in the signature.
        /// </summary>
        public async Task<AccountingSummaryExportModel> AccountingSummaryExportPrintReport(int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            try
            {
                // Query parameter order does not matter to name-based binding; the names
                // themselves must match the server's.
                string uri = "AccountingSummaryExportPrintReport?pReconID=" + pReconID + "&pStartReconID=" + pStartReconID + "&AccountingType=" + AccountingType + "&pDisplayRevCentres=" + pDisplayRevCentres;
                var xx = await _restClient.WebApiCall<AccountingSummaryExportModel>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The drill-down for AccountingSummaryExportPrintReport. It uses the same query parameters
        /// and posts the row to expand as the body.
        /// </summary>
        public async Task<List<AccountingSummaryExportRow>> AccountingSummaryExportPrintReportSubItems(AccountingSummaryExportRow pItem, int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            try
            {
                string uri = "AccountingSummaryExportPrintReportSubItems?pReconID=" + pReconID + "&pStartReconID=" + pStartReconID + "&AccountingType=" + AccountingType + "&pDisplayRevCentres=" + pDisplayRevCentres;
                var xx = await _restClient.WebApiCall<List<AccountingSummaryExportRow>>(uri, pItem, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The route and method name use "TrailBalance" as spelled here. It takes a reconciliation
        /// id and an accounting type.
        /// </summary>
        public async Task<TrailBalanceModel> TrailBalanceReport(int pReconID, ReportAccountingType AccountingType)
        {
            try
            {
                string uri = "TrailBalanceReport?pReconID=" + pReconID + "&AccountingType=" + AccountingType;
                var xx = await _restClient.WebApiCall<TrailBalanceModel>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts one TrailBalanceRow and returns its child rows, in the same pattern as the ledger
        /// sub-item calls.
        /// </summary>
        public async Task<List<TrailBalanceRow>> TrailBalancePrintReportSubItems(TrailBalanceRow pItem, int pReconID, ReportAccountingType AccountingType)
        {
            try
            {
                string uri = "TrailBalancePrintReportSubItems?pReconID=" + pReconID + "&AccountingType=" + AccountingType;
                var xx = await _restClient.WebApiCall<List<TrailBalanceRow>>(uri, pItem, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET returning every budget. SaveAllBudgets is the matching write.
        /// </summary>
        public async Task<List<SdhBudgetModel>> LoadAllBudgets()
        {
            try
            {
                string uri = "LoadAllBudgets";
                var xx = await _restClient.WebApiCall<List<SdhBudgetModel>>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Works like loadMonthEnds, but for exported accounts, with pFrom sent as is.
        /// </summary>
        public async Task<List<AccountingExportData>> loadAccountsExported(int pFrom)
        {
            try
            {
                string uri = "loadAccountsExported?pFrom=" + pFrom;
                var xx = await _restClient.WebApiCall<List<AccountingExportData>>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads commission transactions for one account id.
        /// </summary>
        public async Task<SdhCommissionTransactionsModel> LoadCommissions(int pAccountID)
        {
            try
            {
                string uri = "LoadCommissions?pAccountID=" + pAccountID;
                var xx = await _restClient.WebApiCall<SdhCommissionTransactionsModel>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pBalances is accepted but never passed to the wrapper, so only the reconciliation id and
        /// the export date reach the server.
        /// </summary>
        public async Task<AccountingExportStruct> GetAccountingExportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            try
            {
                string uri = "GetAccountingExportData?pReconID=" + pReconID + "&pDateExported=" + pDateExported.ToString("yyyy-MM-dd");
                // The two-argument overload is used with Method.Post, so the request is a POST
                // with no body argument.
                var xx = await _restClient.WebApiCall<AccountingExportStruct>(uri,Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET; the bool result is returned unchanged.
        /// </summary>
        public async Task<bool> SkipAccountingExport()
        {
            try
            {
                string uri = "SkipAccountingExport";
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Only the date part of pExportDate is sent.
        /// </summary>
        public async Task<bool> NoshowReservationsExists(DateTime pExportDate)
        {
            try
            {
                string uri = "NoshowReservationsExists?pExportDate=" + pExportDate.ToString("yyyy-MM-dd");
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Uses the same date-only format as NoshowReservationsExists.
        /// </summary>
        public async Task<bool> CheckedInReservationsExists(DateTime pExportDate)
        {
            try
            {
                string uri = "CheckedInReservationsExists?pExportDate=" + pExportDate.ToString("yyyy-MM-dd");
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A parameterless GET returning the server's bool.
        /// </summary>
        public async Task<bool> CheckPastelIDsOnProducts()
        {
            try
            {
                string uri = "CheckPastelIDsOnProducts";
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A parameterless GET that returns a ResponseStruct, which can carry more than a yes or
        /// no.
        /// </summary>
        public async Task<ResponseStruct> ValidateAccountData()
        {
            try
            {
                string uri = "ValidateAccountData";
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A parameterless GET returning a bool, in the same pattern as CheckPastelIDsOnProducts.
        /// </summary>
        public async Task<bool> CheckZeroIDsOnProducts()
        {
            try
            {
                string uri = "CheckZeroIDsOnProducts";
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// pAccountingType is an int here, not the ReportAccountingType enum, so it is sent as a
        /// number.
        /// </summary>
        public async Task<ResponseStruct> ValidateGLCodes(int pExportID, int pAccountingType)
        {
            try
            {
                string uri = "ValidateGLCodes?pExportID=" + pExportID + "&pAccountingType=" + pAccountingType;
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET returning a ResponseStruct.
        /// </summary>
        public async Task<ResponseStruct> CheckDuplicateTypes()
        {
            try
            {
                string uri = "CheckDuplicateTypes";
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// All three identifiers are ints and are sent as numbers.
        /// </summary>
        public async Task<ResponseStruct> ValidateTaxMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            try
            {
                string uri = "ValidateTaxMapping?pExportID=" + pExportID + "&pAccountingSystem=" + pAccountingSystem + "&pReportAccountingType=" + pReportAccountingType;
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// The parameterless overload returns a bool from the "ValidateRevCentreMapping" route.
        /// </summary>
        public async Task<bool> ValidateRevCentreMapping()
        {
            try
            {
                string uri = "ValidateRevCentreMapping";
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        /// <summary>
        /// This overload shares the method name but calls a differently named route and returns a
        /// ResponseStruct. The argument list decides which route is hit.
        /// </summary>
        public async Task<ResponseStruct> ValidateRevCentreMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            try
            {
                // The route carries an "Acc" prefix, unlike the method name.
                string uri = "AccValidateRevCentreMapping?pExportID=" + pExportID + "&pAccountingSystem=" + pAccountingSystem + "&pReportAccountingType=" + pReportAccountingType;
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Posts the whole AccountingPostData object as the body to a route with no query string.
        /// </summary>
        public async Task<ResponseStruct> PostToSummary(AccountingPostData pData)
        {
            try
            {
                string uri = "PostToSummary";
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, pData, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A GET carrying the export id, with an explicit timeOut. It is one of the few calls that
        /// overrides the wrapper's default.
        /// </summary>
        public async Task<ResponseStruct> PostToSage(int pAccountingExportID)
        {
            try
            {
                string uri = "PostToSage?pAccountingExportID=" + pAccountingExportID;
                // The same timeOut value is used by CreateAccountingExport and
                // SaveAccountingExport, and GetAccountingData uses twice this value.
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, Method.Get, timeOut: 1800000);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A GET with the creation date-time and user id, using the same explicit timeOut as
        /// PostToSage.
        /// </summary>
        public async Task<bool> CreateAccountingExport(DateTime pCreateDate, int pActiveUserID)
        {
            try
            {
                string uri = "CreateAccountingExport?pCreateDate=" + pCreateDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pActiveUserID=" + pActiveUserID;
                var xx = await _restClient.WebApiCall<bool>(uri, Method.Get, timeOut: 1800000);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A POST with a null body and the explicit timeOut, so the named argument follows the body
        /// slot.
        /// </summary>
        public async Task<bool> SaveAccountingExport(DateTime pExportDate, int pActiveUserID)
        {
            try
            {
                string uri = "SaveAccountingExport?pExportDate=" + pExportDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pActiveUserID=" + pActiveUserID;
                // Because of the timeOut, the null must be passed explicitly; otherwise
                // Method.Post would land in the body position.
                var xx = await _restClient.WebApiCall<bool>(uri, null, Method.Post, timeOut: 1800000);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns a list of strings for the given reconciliation. pIsDayEnd is sent as "True" or
        /// "False".
        /// </summary>
        public async Task<List<string>> GetInValidPastelAccounts(int pReconID, bool pIsDayEnd)
        {
            try
            {
                string uri = "GetInValidPastelAccounts?pReconID=" + pReconID + "&pIsDayEnd=" + pIsDayEnd;
                var xx = await _restClient.WebApiCall<List<string>>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A parameterless GET returning a list of strings.
        /// </summary>
        public async Task<List<string>> GetDuplicateAccNumbers()
        {
            try
            {
                string uri = "GetDuplicateAccNumbers";
                var xx = await _restClient.WebApiCall<List<string>>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Posts the budget list with the user id in the query string and returns a list of the
        /// same model type.
        /// </summary>
        public async Task<List<SdhBudgetModel>> SaveAllBudgets(List<SdhBudgetModel> pBudgets, int pActiveUserID)
        {
            try
            {
                string uri = "SaveAllBudgets?pActiveUserID=" + pActiveUserID;
                var xx = await _restClient.WebApiCall<List<SdhBudgetModel>>(uri,pBudgets, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A parameterless GET returning the GL code list. SaveAllGLCodes is the matching write.
        /// </summary>
        public async Task<List<SdlGLCodeModel>> LoadGLCodes()
        {
            try
            {
                string uri = "LoadGLCodes";
                var xx = await _restClient.WebApiCall<List<SdlGLCodeModel>>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Posts a list of the nested XeroAccount type and returns a full SdlGLCodesWebModel.
        /// </summary>
        public async Task<SdlGLCodesWebModel> LoadGLCodesData(List<SdlGLCodesWebModel.XeroAccount> pXeroAccounts)
        {
            try
            {
                string uri = "LoadGLCodesData";
                var xx = await _restClient.WebApiCall<SdlGLCodesWebModel>(uri, pXeroAccounts, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A parameterless GET returning a single SdlGLCodeModel, not a list.
        /// </summary>
        public async Task<SdlGLCodeModel> LoadGLCode1()
        {
            try
            {
                string uri = "LoadGLCode1";
                var xx = await _restClient.WebApiCall<SdlGLCodeModel>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A parameterless GET returning a list of GL codes.
        /// </summary>
        public async Task<List<SdlGLCodeModel>> GetRevCentreGLCodes()
        {
            try
            {
                string uri = "GetRevCentreGLCodes";
                var xx = await _restClient.WebApiCall<List<SdlGLCodeModel>>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// GetTaxMappings and GetTaxes both deserialize into List&lt;TaxMapping&gt; but call
        /// different routes.
        /// </summary>
        public async Task<List<TaxMapping>> GetTaxMappings()
        {
            try
            {
                string uri = "GetTaxMappings";
                var xx = await _restClient.WebApiCall<List<TaxMapping>>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Uses the same element type as GetTaxMappings, so callers get TaxMapping objects from
        /// this route too.
        /// </summary>
        public async Task<List<TaxMapping>> GetTaxes()
        {
            try
            {
                string uri = "GetTaxes";
                var xx = await _restClient.WebApiCall<List<TaxMapping>>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Posts the GL code model and expects the file contents back as a byte array.
        /// </summary>
        public async Task<byte[]> ExportGLCodesToExcel(SdlGLCodesWebModel pData)
        {
            try
            {
                string uri = "ExportGLCodesToExcel";
                var xx = await _restClient.WebApiCall<byte[]>(uri,pData, Method.Post);
                // This applies the same empty-file rule as AccountingSummaryDepositsExport: a null
                // or empty array raises "File not found", and the catch block rethrows it.
                if (xx == null || xx.Length == 0)
                {
                    throw new Exception("File not found");
                }
                else
                {
                    return xx;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the whole GL code list and returns the list the server sends back.
        /// </summary>
        public async Task<List<SdlGLCodeModel>> SaveAllGLCodes(List<SdlGLCodeModel> pGLCodes)
        {
            try
            {
                string uri = "SaveAllGLCodes";
                var xx = await _restClient.WebApiCall<List<SdlGLCodeModel>>(uri, pGLCodes, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Tax mappings go in the body and the accounting system goes in the query string,
        /// mirroring SaveAnalysisMappings.
        /// </summary>
        public async Task<ResponseStruct> SaveTaxMappings(List<TaxMapping> pTaxMappings, int pAccountingSystem)
        {
            try
            {
                string uri = "SaveTaxMappings?pAccountingSystem=" + pAccountingSystem;
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri,pTaxMappings, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The transaction ids are the POST body; the reference text, write-off flag and user id
        /// are query parameters.
        /// </summary>
        public async Task<bool> AutoPayCommissionsList(List<int> pTransIDs, string pReferenceText, bool pIsWriteOff, int pActiveUserID)
        {
            try
            {
                // pReferenceText is appended as given, and pIsWriteOff appears as "True" or
                // "False".
                string uri = "AutoPayCommissionsList?pReferenceText=" + pReferenceText + "&pIsWriteOff=" + pIsWriteOff + "&pActiveUserID=" + pActiveUserID;
                var xx = await _restClient.WebApiCall<bool>(uri, pTransIDs, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A POST with a null body; only the user id is sent.
        /// </summary>
        public async Task<ResponseStruct> UpdateGLMapping(int pActiveUserID)
        {
            try
            {
                string uri = "UpdateGLMapping?pActiveUserID=" + pActiveUserID;
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, null, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the invoice number text for one export under the given accounting system.
        /// </summary>
        public async Task<string> GetExportedTaxInvoiceNumber(int pAccountingExportID, int pAccountingSystem)
        {
            try
            {
                string uri = "GetExportedTaxInvoiceNumber?pAccountingExportID=" + pAccountingExportID + "&pAccountingSystem=" + pAccountingSystem;
                var xx = await _restClient.WebApiCall<string>(uri,Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Posts the allocation struct with the user id in the query string and returns a
        /// ResponseStruct.
        /// </summary>
        public async Task<ResponseStruct> AllocatePaymentToInvoices(AllocatePaymentToInvoiceStruct pAllocationData, int pActiveUserID)
        {
            try
            {
                string uri = "AllocatePaymentToInvoices?pActiveUserID=" + pActiveUserID;
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, pAllocationData, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// pIsConference defaults to false, so callers that omit it send
        /// "&amp;pIsConference=False".
        /// </summary>
        public async Task<ResponseStruct> EmailAllStatements(int pActiveUserID, bool pIsConference = false)
        {
            try
            {
                //EmailAllStatements
                string uri = "EmailAllStatements?pActiveUserID=" + pActiveUserID + "&pIsConference=" + pIsConference;
                var xx = await _restClient.WebApiCall<ResponseStruct>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the raw Newtonsoft JObject without mapping it to a model, so callers must read
        /// its properties by name.
        /// </summary>
        public async Task<Newtonsoft.Json.Linq.JObject> GetGLMapping(int pUserID)
        {
            try
            {
                string uri = "GetGLMapping?pUserID=" + pUserID;
                var xx = await _restClient.WebApiCall<Newtonsoft.Json.Linq.JObject>(uri, Method.Get);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A GET with the largest timeOut in the class, which is twice the value used by
        /// PostToSage.
        /// </summary>
        public async Task<Newtonsoft.Json.Linq.JObject> GetAccountingData(int pAccountingType, int pExportID)
        {
            try
            {
                //GetAccountingData
                string uri = "GetAccountingData?pAccountingType=" + pAccountingType + "&pExportID=" + pExportID;
                // The timeOut is named, so it binds correctly after the method argument in the
                // two-argument overload.
                var xx = await _restClient.WebApiCall<Newtonsoft.Json.Linq.JObject>(uri, Method.Get, timeOut: 3600000);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// It returns the same JObject type as GetAccountingData, but sends a POST with a null body
        /// and uses the default timeout.
        /// </summary>
        public async Task<Newtonsoft.Json.Linq.JObject> GetAccountingData1(int pAccountingType, int pExportID)
        {
            try
            {
                //GetAccountingData1
                string uri = "GetAccountingData1?pAccountingType=" + pAccountingType + "&pExportID=" + pExportID;
                var xx = await _restClient.WebApiCall<Newtonsoft.Json.Linq.JObject>(uri, null, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pAccountingData is expected to produce JSON text from ToString. A null argument throws
        /// at that call, before any request is made.
        /// </summary>
        public async Task<string> UpdateAccountingData(object pAccountingData)
        {
            try
            {
                //UpdateAccountingData
                string uri = "UpdateAccountingData";
                // Newtonsoft deserializing into object produces a JToken tree. JSON text, for
                // example a JSON string argument, is parsed into a structure before being passed
                // as the body, and text that is not valid JSON throws here.
                pAccountingData = Newtonsoft.Json.JsonConvert.DeserializeObject<object>(pAccountingData.ToString());
                // The parsed token is passed as the body, and the server's reply is returned as a
                // string.
                var xx = await _restClient.WebApiCall<string>(uri, pAccountingData, Method.Post);
                return xx;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
