/*
 * Exposes HTTP POST endpoints that mostly forward their arguments unchanged to static helpers or
 * to report objects and return the result as the response. Each report endpoint builds a new
 * report object per request, so no state is kept between calls. The all-invoices and
 * key-statistics endpoints can instead start the report in a background task that converts it to
 * Excel and saves it for a user, while the request returns null at once.
 * SaveOnlinePortalReservations is the only endpoint that logs its payload and catches exceptions;
 * every other method lets failures from the called code reach the caller.
 */
using Infrastructure.Common;
// using Infrastructure.Common.Collections.Json; (no such namespace: nothing of it is used)
using Infrastructure.Common.Enums;
// using Infrastructure.Common.Interfaces.Models; (no such namespace: nothing of it is used)
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Models;
// using Infrastructure.Common.Models.Generic; (no such namespace: nothing of it is used)
using static Infrastructure.Common.Models.SdlReportModels;
// using Infrastructure.Common.PlanningBoard; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Enums; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Export; (no such namespace: nothing of it is used)
using Infrastructure.Common.PMS2WEB.Structs;
// using Infrastructure.Common.Requests; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Responses; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using BelraBex;
using TorteBex.Accounting_Close_and_Post;
// using TorteBex.Accounts; (the namespace stands nowhere and nothing of it is used here)
using TorteBex.Companies;
using TorteBex.Contact_And_Accounts;
using TorteBex.Conference;
using TorteBex.FrontDesk;
// using TorteBex.Group; (the namespace stands nowhere and nothing of it is used here)
using TorteBex.Invoices;
using TorteBex.Key_Statistics;
using TorteBex.Marketing;
using TorteBex.Month_End;
// using TorteBex.ReconPrinting; (the namespace stands nowhere and nothing of it is used here)
// using TorteBex.ReservationAnalysis; (the namespace stands nowhere and nothing of it is used here)
using TorteBex.Reservations;
using System.Data;
using System.Data.Common;
using ResponseStruct = Infrastructure.Common.Structs.ResponseStruct; // ResponseStruct here is the action answer (ID, Result, MessageText), not the PMS2WEB reservation response
using Accounts = TorteBex.Contact_And_Accounts.Accounts; // the accounts report
using Contacts = TorteBex.Contact_And_Accounts.Contacts; // the contacts report

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {
        #region POSTS

        /// <summary>
        /// Returns whatever string GuestOnlineAccount.GetShortUrl produces for the parameters,
        /// without checking or changing it.
        /// </summary>
        [HttpPost("GetShortURL")]
        public async Task<string> GetShortURL(ShortURLParams pParams)
        {


            return await GuestOnlineAccount.GetShortUrl(pParams);

        }



        /// <summary>
        /// Passes the whole ID list in one call and returns the models in the form
        /// SdhReservation.GetPMSReservations gives them.
        /// </summary>
        [HttpPost("GetPMSReservations")]
        public async Task<List<OpenAPIPMSResModel>> GetPMSReservations(List<int> pReservationIDs)
        {
            return await SdhReservation.GetPMSReservations(pReservationIDs);
        }



        /// <summary>
        /// Answers true when at least one reservation sits on the product in the given arrival,
        /// departure and time window, and false otherwise. The count query decides everything.
        /// </summary>
        [HttpPost("IsTempStorage")]
        public async Task<bool> IsTempStorage(IsTempStorageParams pParams)
        {

            // A count of 0 gives false; a count of 3 gives true. The size of the count beyond zero
            // is not used.
            var found = await SdlVenueInfo.CountReservationsOnProduct(pParams.DateArrival, pParams.DateDeparture, pParams.StartTime, pParams.EndTime, pParams.ProductID);
            return found > 0;
        }


        /// <summary>
        /// Hands the refund straight to the point-of-sale TransactionsController and returns its
        /// POSResponseStruct unchanged.
        /// </summary>
        [HttpPost("AddPOSDeviceRefund")]
        public async Task<POSResponseStruct> AddPOSDeviceRefund(DevicePaymentData pRefund)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.AddPOSDeviceRefund(pRefund);
        }

        /// <summary>
        /// Returns the integer list that SdhReservation.GetResersWithoutEmail builds from the given
        /// reservation infos.
        /// </summary>
        [HttpPost("GetResersWithoutEmail")]
        public async Task<List<int>> GetResersWithoutEmail(List<EmailDocResInfo> pReservations)
        {
            return await SdhReservation.GetResersWithoutEmail(pReservations);
        }

        /// <summary>
        /// Runs synchronously and returns the file bytes that OnlineReports.ExportOnlineReport
        /// produces for the given file name.
        /// </summary>
        [HttpPost("ExportOnlineReport")]
        public byte[] ExportOnlineReport(string pFilename)
        {
            return TorteBex.OnlineReports.ExportOnlineReport(pFilename);
        }

        /// <summary>
        /// Passes the bundle documents together with the reservation, contact and account IDs to
        /// SdhHTMLDoc.CheckBundleIDs and returns its bundle data.
        /// </summary>
        [HttpPost("CheckBundleIDs")]
        public async Task<EmailBundleInvoiceData> CheckBundleIDs(List<PDFHTMLDoc> pBundleIDs, int pResID, int pContactID, int pAccountID)
        {
            return await SdhHTMLDoc.CheckBundleIDs(pBundleIDs, pResID, pContactID, pAccountID);
        }

        /// <summary>
        /// Saves online-portal reservations through a new SyncSRS instance and reduces every
        /// outcome to a bool. A caller cannot tell a save that returned false from one that threw.
        /// </summary>
        [HttpPost("SaveOnlinePortalReservations")]
        public async Task<bool> SaveOnlinePortalReservations(List<DownloadInfo> pReservations)
        {
            // The try also covers the request log and the JSON serialization, so a failure in
            // either ends in the catch and returns false before anything is saved.
            try
            {
                // Logs the request URL together with the full serialized reservation list before
                // saving, so the payload is on record even when the save fails.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CustomerRequest, _mURL + " SaveOnlinePortalReservations: " + JsonConvert.SerializeObject(pReservations));
                var sync = new BelraBex.SyncSRS();
                var success = await sync.DoLiveOnlinePortalReservationSave(pReservations);
                return success;
            }
            catch (Exception e)
            {
                // Writes the exception to the venue's log as a system problem. The active venue is
                // read again here, so a failure to read it inside the catch is not caught.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SYSTEM_PROBLEM, _mURL, e);
                return false;
            }
        }

        /// <summary>
        /// Deconstructs the (success, message) tuple from SdlAccountingExports.SaveAnalysisMappings
        /// into the action's ResponseStruct.
        /// </summary>
        [HttpPost("SaveAnalysisMappings")]
        public async Task<ResponseStruct> SaveAnalysisMappings(List<AnalysisCategory> pMappings, int pAccountingSystem)
        {
            (var succeded, var mess) = await SdlAccountingExports.SaveAnalysisMappings(pMappings, pAccountingSystem);
            // ID is always -1 and CaptionText always empty. Only Result and MessageText carry the
            // outcome.
            return new ResponseStruct { CaptionText = "", ID = -1, MessageText = mess, Result = succeded };
        }

        /// <summary>
        /// Returns the bool from SdhProduct.DelinkProductsFromSalesCategory for the given sales
        /// product list.
        /// </summary>
        [HttpPost("DelinkProductsFromSalesCategory")]
        public async Task<bool> DelinkProductsFromSalesCategory(List<SalesProductsList> pSalesProducts)
        {
            return await SdhProduct.DelinkProductsFromSalesCategory(pSalesProducts);
        }

        /// <summary>
        /// Returns the bool from SdhProduct.SaveSalesCategoryProducts for the given sales product
        /// list.
        /// </summary>
        [HttpPost("SaveSalesCategoryProducts")]
        public async Task<bool> SaveSalesCategoryProducts(List<SalesProductsList> pSalesProducts)
        {
            return await SdhProduct.SaveSalesCategoryProducts(pSalesProducts);
        }

        /// <summary>
        /// Passes all twelve filter flags and dates in declaration order to
        /// KeyStatsGraphs.GetKeyStatsGraphData, so callers must keep that order in the request.
        /// </summary>
        [HttpPost("GetKeyStatsGraphData")]
        public async Task<KeyStatsGraphReportData> GetKeyStatsGraphData(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowAmountVatIncl, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            return await KeyStatsGraphs.GetKeyStatsGraphData(pStartDate, pEndDate, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pShowAmountVatIncl, pShowGhostRooms, pProductTypes);
        }

        /// <summary>
        /// Returns the graph data that OccupancyGraph.GetOccGraphData builds from the date range
        /// and the given graph struct.
        /// </summary>
        [HttpPost("GetOccGraphData")]
        public async Task<OccGraphReportData> GetOccGraphData(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            return await OccupancyGraph.GetOccGraphData(pStartDate, pEndDate, pOccGraphStruct);
        }

        /// <summary>
        /// Returns whether SdlPOSRateRules reports that the given rule already exists.
        /// </summary>
        [HttpPost("CheckPOSRateRuleExist")]
        public async Task<bool> CheckPOSRateRuleExist(SdlPOSRateRulesModel pRule)
        {
            return await SdlPOSRateRules.CheckRuleExist(pRule);
        }

        /// <summary>
        /// Saves the rule under the active user's ID and returns the model that
        /// SdlPOSRateRules.Save gives back.
        /// </summary>
        [HttpPost("SavePOSRateRule")]
        public async Task<SdlPOSRateRulesModel> SavePOSRateRule(SdlPOSRateRulesModel pRule, int pActiveUserID)
        {
            return await SdlPOSRateRules.Save(pRule, pActiveUserID);
        }

        /// <summary>
        /// Stores the scale setup list for the given EAN code and returns the bool from
        /// ExportScaleSetup.
        /// </summary>
        [HttpPost("SaveScaleSetup")]
        public async Task<bool> SaveScaleSetup(int pEANCode, List<ScaleSetupListItem> pScaleSetupList)
        {
            return await ExportScaleSetup.SaveScaleSetup(pEANCode, pScaleSetupList);
        }

        /// <summary>
        /// The pGenerateCSV flag is passed through unchanged. The bytes returned are whatever
        /// ExportScaleSetup.GenerateScaleSetupCSV produces for it.
        /// </summary>
        [HttpPost("GenerateScaleSetupCSV")]
        public async Task<byte[]> GenerateScaleSetupCSV(int pEANCode, bool pGenerateCSV, List<ScaleSetupListItem> pScaleSetupList)
        {
            return await ExportScaleSetup.GenerateScaleSetupCSV(pEANCode, pGenerateCSV, pScaleSetupList);
        }

        /// <summary>
        /// The helper takes the cashup ID first, so the arguments are passed in the reverse order
        /// from this action's parameters.
        /// </summary>
        [HttpPost("SaveCashupPayments")]
        public async Task<bool> SaveCashupPayments(List<UserCashupPayments> pCashupUserPayments, int pCashupID)
        {
            await CashupPayments.SaveCashupPayments(pCashupID, pCashupUserPayments);

            // True is returned whenever the save finishes without throwing. An exception from the
            // save reaches the caller instead of a false.
            return true;
        }

        /// <summary>
        /// Builds the detail export for the reconciliation synchronously and returns it as a byte
        /// array.
        /// </summary>
        [HttpPost("GenerateDetailExportReport")]
        public byte[] GenerateDetailExportReport(int pReconID, AccountingSummaryExportPrintingData pDetailExportPrintingData)
        {
            // The third constructor argument is fixed at -1 for every request to this endpoint.
            var detail = new ExportDetail(pReconID, pDetailExportPrintingData, -1);
            return detail.GetBytes();
        }

        /// <summary>
        /// Each report endpoint from here on creates its own report object per request, so no
        /// report state is shared across calls.
        /// </summary>
        [HttpPost("GetTopTourOperatorReport")]
        public async Task<ReportModel> GetTopTourOperatorReport(bool pIncludeCompTypes, DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            TopTourOperators comp = new TopTourOperators();
            return await comp.GetTopTourOperatorReport(pIncludeCompTypes, pStartDate, pEndDate, pProductTypes);
        }

        /// <summary>
        /// pIsAltDisplay and the reservation-by struct are forwarded unchanged to
        /// TotalRevCMS.TotalRevCMSReport.
        /// </summary>
        [HttpPost("GetTotalRevenueCMSReport")]
        public async Task<ReportModel> GetTotalRevenueCMSReport(DateTime pStartDate, DateTime pEndDate, bool pIsAltDisplay, ReservationByStruct pReservationByStruct)
        {
            TotalRevCMS cms = new TotalRevCMS();
            return await cms.TotalRevCMSReport(pStartDate, pEndDate, pIsAltDisplay, pReservationByStruct);
        }

        /// <summary>
        /// Accounts here is the accounts report class from Contact_And_Accounts, chosen by the
        /// using alias. The venue ID comes from the request rather than from the cache.
        /// </summary>
        [HttpPost("GetAccountsReport")]
        public async Task<ReportModel> GetAccountsReport(DateTime pStartDate, DateTime pEndDate, int pActiveVenueID, AccountsReportModel pParams)
        {
            Accounts account = new Accounts();
            return await account.GetAccountsReport(pStartDate, pEndDate, pActiveVenueID, pParams);
        }

        /// <summary>
        /// Contacts is the contacts report class, chosen by the using alias.
        /// </summary>
        [HttpPost("GetContactReport")]
        public async Task<ReportModel> GetContactReport(DateTime pStartDate, DateTime pEndDate, ContactReportModel pParams)
        {
            Contacts contact = new Contacts();
            return await contact.GetContactsReport(pStartDate, pEndDate, pParams);
        }

        /// <summary>
        /// pArrival and pDeparture select the arrival and departure parts; ArrivalsAndDepartures
        /// decides how they combine.
        /// </summary>
        [HttpPost("GenerateArrivalsAndDeparturesReport")]
        public async Task<ReportModel> GenerateArrivalsAndDeparturesReport(DateTime pStartDate, DateTime pEndDate, bool pArrival, bool pDeparture, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
        {
            ArrivalsAndDepartures arrivalsAndDepartures = new ArrivalsAndDepartures();

            return await arrivalsAndDepartures.ArrivalsAndDeparturesReport(pStartDate, pEndDate, pArrival, pDeparture, pCheckResStatus, pArrivalDepartStruct);
        }

        /// <summary>
        /// Only the ArrivalDepartStruct is read from the body. Every other parameter is bound from
        /// the query string by its exact name.
        /// </summary>
        [HttpPost("GenerateRoomingListReport")]
        public async Task<ReportModel> GenerateRoomingListReport([FromQuery] DateTime pStartDate, [FromQuery] bool pArrival, [FromQuery] bool pDeparture, [FromQuery] bool pRoomingList, [FromQuery] bool pAvailableProducts, [FromQuery] bool pCheckResStatus, [FromBody] ArrivalDepartStruct pArrivalDepartStruct, [FromQuery] int pGroupFolio, [FromQuery] bool pIsGeneralReport)
        {
            RoomingList roomingList = new RoomingList();

            return await roomingList.RoomingListReport(pStartDate, pArrival, pDeparture, pRoomingList, pAvailableProducts, pCheckResStatus, pArrivalDepartStruct, pGroupFolio, pIsGeneralReport);
        }

        /// <summary>
        /// Builds the rooming list for one group folio and name, using the same ArrivalDepartStruct
        /// options as the plain rooming list.
        /// </summary>
        [HttpPost("GetGroupRoomingListReport")]
        public async Task<ReportModel> GetGroupRoomingListReport(int pGroupFolio, string pGroupName, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
        {
            RoomingListGroup roomingListGroup = new RoomingListGroup();

            return await roomingListGroup.RoomingListGroupReport(pGroupFolio, pGroupName, pCheckResStatus, pArrivalDepartStruct);
        }

        /// <summary>
        /// Takes the same parameters as the non-group arrivals and departures report but calls the
        /// group variant.
        /// </summary>
        [HttpPost("GenerateGroupArrivalsAndDeparturesReport")]
        public async Task<ReportModel> GenerateGroupArrivalsAndDeparturesReport(DateTime pStartDate, DateTime pEndDate, bool pArrival, bool pDeparture, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
        {
            GroupArrivalsAndDepartures groupArrivalsAndDepartures = new GroupArrivalsAndDepartures();

            return await groupArrivalsAndDepartures.GroupArrivalsAndDeparturesReport(pStartDate, pEndDate, pArrival, pDeparture, pCheckResStatus, pArrivalDepartStruct);
        }

        /// <summary>
        /// Only a start date is taken, with no end date, and the product types are passed as given.
        /// </summary>
        [HttpPost("GetRoomingListCustom1Report")]
        public async Task<ReportModel> GetRoomingListCustom1Report(DateTime pStartDate, List<TypeStruct> pProductTypes)
        {
            RoomingListCustom1 list = new RoomingListCustom1();
            return await list.RoomingListCustom1Report(pStartDate, pProductTypes); ;
        }

        /// <summary>
        /// Takes the same start date and product type inputs as the custom rooming list but returns
        /// the summarised variant.
        /// </summary>
        [HttpPost("GetRoomingListSummarisedReport")]
        public async Task<ReportModel> GetRoomingListSummarisedReport(DateTime pStartDate, List<TypeStruct> pProductTypes)
        {
            RoomingListSummarised roomingListGroup = new RoomingListSummarised();

            return await roomingListGroup.RoomingListSummarisedReport(pStartDate, pProductTypes);
        }

        /// <summary>
        /// With pStoreOnline true the report runs in a background task and the request returns null
        /// right away; otherwise the report is built and returned in the response.
        /// </summary>
        [HttpPost("GetAllInvoicesReport")]
        public async Task<ReportModel> GetAllInvoicesReport(DateTime pStartDate, DateTime pEndDate, AllInvoicesSelectionStruct pInvoiceInfo, int pActiveUserID, bool pStoreOnline = false)
        {
            if (pStoreOnline)
            {
                // The task is started and never awaited, so its result and any exception it throws
                // never reach this response.
                var task = Task.Run(async () =>
                {
                    AlInvoices all = new AlInvoices();
                    ReportModel report = await all.GetAllInvoicesReport(pStartDate, pEndDate, pInvoiceInfo);

                    // The Excel bytes are saved under the name "All Invoices" for the given user,
                    // which is how the stored-online report becomes available later.
                    await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(report), "All Invoices", pActiveUserID);
                });
                // A null response body means the report was queued for storage, not that it came
                // out empty.
                return null;
            }
            else
            {
                AlInvoices all = new AlInvoices();
                ReportModel report = await all.GetAllInvoicesReport(pStartDate, pEndDate, pInvoiceInfo);
                return report;
            }
        }

        /// <summary>
        /// Follows the same store-online or return-directly split as the all-invoices report, with
        /// KeyStats doing the work in both branches.
        /// </summary>
        [HttpPost("GenerateKeyStatisticsReport")]
        public async Task<ReportModel> GenerateKeyStatisticsReport(DateTime pStartDate, DateTime pEndDate, bool pShowAmountVatIncl, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowGhostRooms, List<TypeStruct> pProductTypes, int pActiveUserID, bool pStoreOnline = false)
        {
            if (pStoreOnline)
            {
                var task = Task.Run(async () =>
                {
                    KeyStats key = new KeyStats();
                    ReportModel report = await key.KeyStatsReport(pStartDate, pEndDate, pShowAmountVatIncl, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pShowGhostRooms, pProductTypes);

                    // Saves the Excel conversion under "Key Statistics" for the active user.
                    // Failures stay inside the unawaited task.
                    await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(report), "Key Statistics", pActiveUserID);
                });
                return null;
            }
            else
            {
                KeyStats key = new KeyStats();
                ReportModel report = await key.KeyStatsReport(pStartDate, pEndDate, pShowAmountVatIncl, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pShowGhostRooms, pProductTypes);

                return report;
            }
        }

        /// <summary>
        /// Synchronous. The constructor receives every filter and GetBytes renders the result, so
        /// the object is used once per request.
        /// </summary>
        [HttpPost("GenerateKeyStatisticsGraphsReport")]
        public byte[] GenerateKeyStatisticsGraphsReport(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowAmountVatIncl, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            var keystats = new KeyStatsGraphs(pStartDate, pEndDate, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pShowAmountVatIncl, pShowGhostRooms, pProductTypes);
            return keystats.GetBytes();
        }

        /// <summary>
        /// Returns the graph struct after OccupancyGraph.CalculateOccupancyGraph has worked it out
        /// for the date range.
        /// </summary>
        [HttpPost("CalculateOccupancyGraph")]
        public async Task<OccGraphStruct> CalculateOccupancyGraph(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            return await OccupancyGraph.CalculateOccupancyGraph(pStartDate, pEndDate, pOccGraphStruct);
        }

        /// <summary>
        /// The complimentary flag and product types go unchanged to
        /// ReservationAnalysis.ReservationAnalysisReport.
        /// </summary>
        [HttpPost("GenerateReservationAnalysisReport")]
        public async Task<ReportModel> GenerateReservationAnalysisReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<TypeStruct> pProductTypes)
        {
            ReservationAnalysis analysis = new ReservationAnalysis();
            return await analysis.ReservationAnalysisReport(pStartDate, pEndDate, pComplimentary, pProductTypes);
        }

        /// <summary>
        /// Takes no dates at all; the period is chosen entirely by KeyStatisticsYearly.
        /// </summary>
        [HttpPost("GetKeyStatsYearlyReport")]
        public async Task<ReportModel> GetKeyStatsYearlyReport(bool pComplimentary, bool pShowAmountVatIncl, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            KeyStatisticsYearly key = new KeyStatisticsYearly();
            return await key.KeyStatisticsYearlyReport(pComplimentary, pShowAmountVatIncl, pShowGhostRooms, pProductTypes);
        }

        /// <summary>
        /// pType is passed through untouched, along with the complimentary, ghost-room and
        /// provisional-booking flags.
        /// </summary>
        [HttpPost("GenerateOccupancyYearlyReport")]
        public async Task<ReportModel> GenerateOccupancyYearlyReport(DateTime pStartDate, int pType, bool pComplimentary, bool pGhostRoom, bool pExclProvBookings, List<TypeStruct> pProductTypes)
        {

            OccupancyYearly key = new OccupancyYearly();
            return await key.OccupancyYearlyReport(pStartDate, pType, pComplimentary, pGhostRoom, pExclProvBookings, pProductTypes);



        }


        /// <summary>
        /// Builds the yearly-by-month key statistics from a start date and the grouping flags, with
        /// no VAT or ghost-room options.
        /// </summary>
        [HttpPost("GenerateKeyStatisticsYearlyMonthReport")]
        public async Task<ReportModel> GenerateKeyStatisticsYearlyMonthReport(DateTime pStartDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, List<TypeStruct> pProductTypes)
        {
            KeyStatsYearly key = new KeyStatsYearly();
            ReportModel report = await key.KeyStatsYearlyReport(pStartDate, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pProductTypes);

            return report;
        }

        /// <summary>
        /// BookedBy serves both this report and the tour operator report, with the same parameters
        /// and different methods.
        /// </summary>
        [HttpPost("GenerateBookedByReport")]
        public async Task<ReportModel> GenerateBookedByReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed, List<TypeStruct> pProductTypes)
        {
            BookedBy bookedBy = new BookedBy();

            return await bookedBy.BookedByReport(pStartDate, pEndDate, pComplimentary, pDetailed, pProductTypes);
        }

        /// <summary>
        /// Uses a new BookedBy instance and calls TourOperatorReport instead of BookedByReport.
        /// </summary>
        [HttpPost("GetTourOperatorReport")]
        public async Task<ReportModel> GetTourOperatorReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed, List<TypeStruct> pProductTypes)
        {
            BookedBy bookedBy = new BookedBy();

            return await bookedBy.TourOperatorReport(pStartDate, pEndDate, pComplimentary, pDetailed, pProductTypes);
        }

        /// <summary>
        /// pSummarised is passed to the report, which decides whether rows are grouped by GL code.
        /// </summary>
        [HttpPost("GetMonthEndSummarisedByGlCodesReport")]
        public async Task<ReportModel> GetMonthEndSummarisedByGlCodesReport(int pMonthEndID, bool pSummarised)
        {
            var msGl = new MonthEndSummarisedByGlCodes();
            return await msGl.GetMonthEndSummarisedByGlCodesReport(pMonthEndID, pSummarised);
        }

        /// <summary>
        /// ExportSelected is built through its async factory before the synchronous export call
        /// runs.
        /// </summary>
        [HttpPost("GeneratePostingExportReport")]
        public async Task<ReportModel> GeneratePostingExportReport(int pMonthEndID)
        {
            var export = await ExportSelected.CreateAsync(pMonthEndID, ReportAccountingType.MonthEnd);
            return export.doExportMonthEnd();
        }

        /// <summary>
        /// Calls the same doExportMonthEnd method as the month-end export. Only the
        /// ReportAccountingType.DayEnd given to CreateAsync sets the two apart.
        /// </summary>
        [HttpPost("GeneratePostingExportReportDayEnd")]
        public async Task<ReportModel> GeneratePostingExportReportDayEnd(int pDayEndReconID)
        {
            var export = await ExportSelected.CreateAsync(pDayEndReconID, ReportAccountingType.DayEnd);
            return export.doExportMonthEnd();
        }

        /// <summary>
        /// Builds the income analysis for the month-end identified by pMonthEndID.
        /// </summary>
        [HttpPost("GenerateIncomeAnalysisReport")]
        public async Task<ReportModel> GenerateIncomeAnalysisReport(int pMonthEndID)
        {
            IncomeAnalysis inc = new IncomeAnalysis();
            return await inc.IncomeAnalysisReport(pMonthEndID);
        }

        /// <summary>
        /// pEffective and pCreated are forwarded as given to InvoicesForTaxReturn, which decides
        /// how they filter the invoices.
        /// </summary>
        [HttpPost("GenerateInvoicesForTaxReturnReport")]
        public async Task<ReportModel> GenerateInvoicesForTaxReturnReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            InvoicesForTaxReturn tax = new InvoicesForTaxReturn();
            return await tax.GenerateInvoicesForTaxReturnReport(pStartDate, pEndDate, pEffective, pCreated);
        }


        #endregion POSTS
    }
}
