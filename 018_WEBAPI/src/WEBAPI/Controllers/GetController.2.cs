// using DatabaseHandlers.BasicDataAccess; (no such namespace: nothing of it is used)
// using DatabaseHandlers.Notes; (no such namespace: nothing of it is used)
// using DatabaseHandlers.Products; (no such namespace: nothing of it is used)
// using DatabaseHandlers.SdhVenue; (no such namespace: nothing of it is used)
// using DatabaseHandlers.TimeAndAttendance; (no such namespace: nothing of it is used)
using Google.Authenticator;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using BelraBex;
// using BelraBex.DatabaseLogic; (the namespace stands nowhere and nothing of it is used here)
// using BelraBex.DatabaseLogic.POS; (the namespace stands nowhere and nothing of it is used here)
// using BelraBex.SdlCache; (SdlCache is a class; nothing of it is used unqualified here, and a static import hides the InvoiceLayout class)
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WEBAPI.Attributes;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        #region ESD
        /// <summary>
        /// Sends a stock update to whichever fiscal device interface the cache names. The Uganda
        /// branch passes only the order number, so pStockType and pActiveUserID matter only on the
        /// Zambia branch. For example, device ZAMBIA with pStockType "02" runs the purchase save,
        /// while device ZAMBIA with "03" matches no inner case and the reply is Result false with
        /// an empty Message.
        /// </summary>
        [HttpGet("UpdateESDStock")]
        public ESDMessageResponseStruct UpdateESDStock(string pOrderNumber, string pStockType, int pActiveUserID)
        {
            // These defaults are what the reply carries whenever no case below assigns them, so
            // false with an empty message means no branch ran.
            bool vResult = false;
            string vMessage = string.Empty;

            // The device id is read from SdlCache on every request, so whatever value the cache
            // holds at call time picks the branch; an id matching neither constant skips straight
            // to building the reply.
            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                case ESDInterfaceConsts.FISCALISATIONASSUGANDA:

                    // The out parameter replaces the empty default message with whatever the
                    // interface reports, whatever the returned bool.
                    vResult = EfrisESDInterface.UpdateStock(pOrderNumber, out vMessage);
                    break;

                case ESDInterfaceConsts.ZAMBIA:

                    // Stock types are compared as exact strings, so "1" or " 01" matches no case
                    // and leaves the defaults in place.
                    switch (pStockType)
                    {
                        case "01": // STOC_COMPOSITEGOODSIMPORTATION

                            // The active user id is passed through with the order number for the
                            // import update.
                            vResult = ZambiaESD.UpdateImportItems(pOrderNumber, pActiveUserID, out vMessage);
                            break;

                        case "02": // STOC_COMPOSITEGOODSPURCHASE

                            // Code "02" makes the same call as the SavePurchase endpoint below, so
                            // both routes reach one purchase save for Zambia.
                            vResult = ZambiaESD.SavePurchase(pOrderNumber, pActiveUserID, out vMessage);
                            break;
                    }

                    break;
            }

            // The bool and message are copied into one struct so callers get both the outcome and
            // the device's text in a single reply.
            ESDMessageResponseStruct vReturn = new ESDMessageResponseStruct
            {
                Result = vResult,
                Message = vMessage
            };

            return vReturn;
        }

        [HttpGet("UpdateESDStockVariance")]
        public ESDMessageResponseStruct UpdateESDStockVariance(int pProductID, decimal pVariance, int pActiveUserID)
        {
            bool vResult = false;
            string vMessage = string.Empty;

            ESDMessageResponseStruct vReturn = new ESDMessageResponseStruct
            {
                Result = vResult,
                Message = vMessage
            };

            return vReturn;
        }

        /// <summary>
        /// Saves a purchase through the Zambia interface only; for any other cached device id no
        /// call is made and the reply is Result false with an empty Message.
        /// </summary>
        [HttpGet("SavePurchase")]
        public ESDMessageResponseStruct SavePurchase(string pOrderNumber, int pActiveUserID)
        {
            bool vResult = false;
            string vMessage = string.Empty;

            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                // Only ZAMBIA is handled here; there is no case for the Uganda device.
                case ESDInterfaceConsts.ZAMBIA:

                    vResult = ZambiaESD.SavePurchase(pOrderNumber, pActiveUserID, out vMessage);

                    break;
            }

            // Same reply shape as UpdateESDStock, so callers can read both endpoints the same way.
            ESDMessageResponseStruct vReturn = new ESDMessageResponseStruct
            {
                Result = vResult,
                Message = vMessage
            };

            return vReturn;
        }

        [HttpGet("GetESDBranches")]
        public List<KeyValuePair<string, string>> GetESDBranches()
        {
            return new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Calls the Zambia import lookup without checking the cached device id, unlike the
        /// endpoints around it.
        /// </summary>
        [HttpGet("GetESDImports")]
        public List<ESDPurchaseItemStruct> GetESDImports()
        {
            // The message from the lookup is read into this local and then dropped; only the
            // returned list reaches the caller.
            string vMessage;

            return ZambiaESD.GetImportItems(out vMessage);
        }

        [HttpGet("GetESDItemCodes")]
        public List<ESDCodesClassStruct> GetESDItemCodes()
        {
            return new List<ESDCodesClassStruct>();
        }

        /// <summary>
        /// Returns unit pairs only for the Uganda device, which gets them for the active venue from
        /// the cache; Zambia and any other device id fall through to an empty list, so callers can
        /// iterate the result without a null check.
        /// </summary>
        [HttpGet("GetESDMeasurementUnits")]
        public List<KeyValuePair<string, string>> GetESDMeasurementUnits()
        {
            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                case ESDInterfaceConsts.FISCALISATIONASSUGANDA:

                    return EfrisESDInterface.GetMeasurementUnits(SdlCache.ActiveVenue);

                case ESDInterfaceConsts.ZAMBIA:

                    break;
            }

            return new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Only ZAMBIA fetches codes, with an empty string as the first argument and the message
        /// discarded; every other device id gets a default-constructed ESDCodesStruct rather than
        /// null.
        /// </summary>
        [HttpGet("GetESDCodes")]
        public ESDCodesStruct GetESDCodes()
        {
            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                case ESDInterfaceConsts.ZAMBIA:

                    // Declared inside the case section; a switch section shares one scope, so the
                    // name could not be redeclared in another case of this switch.
                    string vMessage;

                    return ZambiaESD.GetCodes("", out vMessage);
            }

            return new ESDCodesStruct();
        }
        #endregion

        [HttpGet("GetExtraCustomRateProducts")]
        public async System.Threading.Tasks.Task<List<CustomRateExtraProductDisplay>> GetExtraCustomRateProducts(int pCustomRateID)
        {
            // The custom rate id is passed through unchanged and the awaited list is returned as
            // given.
            return await SdhProduct.GetExtraCustomRateProducts(pCustomRateID);
        }

        [HttpGet("GetProductsNoCostPrice")]
        public async System.Threading.Tasks.Task<List<ProductsNoCostPrice>> GetProductsNoCostPrice(DateTime pStartDate)
        {
            // The awaited result is cast to a concrete List; if the dashboard call returns another
            // collection type at run time the cast throws InvalidCastException. The same cast
            // pattern, with false as the first argument, recurs in the dashboard forwards below.
            return (List<ProductsNoCostPrice>)await Dashboard.GetProductsNoCostPrice(false, pStartDate);
        }

        [HttpGet("GetOutOfDateNotes")]
        public async System.Threading.Tasks.Task<List<SdlNoteModel>> GetOutOfDateNotes(DateTime pStartDate)
        {
            return (List<SdlNoteModel>)await Dashboard.GetOutOfDateNotes(false, pStartDate);
        }

        [HttpGet("GetAllEmployeeTaskNotes")]
        public async System.Threading.Tasks.Task<List<EmployeeTaskNotes>> GetAllEmployeeTaskNotes(int pUserID, NoteEntityStatusTypes pTypeID, DateTime pDate)
        {
            // pTypeID arrives as the NoteEntityStatusTypes enum, bound from the query string by
            // model binding, and is passed on without checks.
            return await Dashboard.EmployeeTaskNotes(pUserID, pTypeID, pDate);
        }

        [HttpGet("GetEmployeeTaskNotesDashboardSummary")]
        public async System.Threading.Tasks.Task<List<EmployeeTasksStruct>> GetEmployeeTaskNotesDashboardSummary(DateTime pDate)
        {
            return await Dashboard.GetEmployeeTaskNotesSummary(pDate);
        }

        [HttpGet("GetUnInvoicedCheckedOutResersDataTable")]
        public async System.Threading.Tasks.Task<List<UnInvoicedCheckedOutReservations>> GetUnInvoicedCheckedOutResersDataTable(DateTime pStartDate, bool pInclActiveOut, bool pInclInHouse, bool pInclCheckedOut)
        {
            // The three include flags are forwarded in the same order they arrive, after false and
            // the start date.
            return (List<UnInvoicedCheckedOutReservations>)await SdhReservation.GetUnInvoicedCheckedOutResers(false, pStartDate, pInclActiveOut, pInclInHouse, pInclCheckedOut);
        }

        [HttpGet("GetUnprocessedProvisionalConfirmedDataTable")]
        public async System.Threading.Tasks.Task<List<UnprocessedConfirmedProvisional>> GetUnprocessedProvisionalConfirmedDataTable(ReservationStatusConsts pReservationStatus, DateTime pStartDate, DateTime pEndDate)
        {
            // The status enum is converted to int and moved to the last argument, so the argument
            // order here differs from this endpoint's own parameter order.
            return (List<UnprocessedConfirmedProvisional>)await Dashboard.GetUnprocessedProvisionalConfirmed(false, pStartDate, pEndDate, (int)pReservationStatus);
        }

        [HttpGet("GetAllReservationsDashboardSummary")]
        public async System.Threading.Tasks.Task<List<AllReservationsStruct>> GetAllReservationsDashboardSummary(DateTime pStartDate, DateTime pEndDate)
        {
            return await Dashboard.GetAllReservationsSummary(pStartDate, pEndDate);
        }

        [HttpGet("GetReservationsBreakdownDashboardData")]
        public async System.Threading.Tasks.Task<List<ReservationsBreakdownModel>> GetReservationsBreakdownDashboardData(int pResType, DateTime pStartDate, DateTime pEndDate)
        {
            // The int is cast to ReservationBreakdownType without validation; in C# any int casts
            // to an enum, so an unnamed value such as 99 reaches the dashboard call as is.
            return await Dashboard.GetReservationsBreakdownData((ReservationBreakdownType)pResType, pStartDate, pEndDate);
        }

        [HttpGet("GetIncomeAnalysisDashboardData")]
        public async System.Threading.Tasks.Task<IncomeAnalysisModel> GetIncomeAnalysisDashboardData(int pDayEndID, DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes)
        {
            // pIncludeCompTypes is the only extra input compared with the stock variant below,
            // which takes the same day end id and date range.
            return await Dashboard.GetIncomeAnalysisData(pDayEndID, pStartDate, pEndDate, pIncludeCompTypes);
        }

        [HttpGet("GetIncomeAnalysisStockDashboardData")]
        public async System.Threading.Tasks.Task<DashboardIncomeAnalysisStockModel> GetIncomeAnalysisStockDashboardData(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            return await Dashboard.GetIncomeAnalysisStockData(pDayEndID, pStartDate, pEndDate);
        }

        [HttpGet("GetRoomTypesSelection")]
        public List<ComboStruct> GetRoomTypesSelection(bool pOnlyActive)
        {
            // Synchronous, unlike most endpoints here; the request thread waits for the selection
            // list.
            return Dashboard.GetRoomTypesSelection(pOnlyActive);
        }

        [HttpGet("GetDepositAnalysisDashboardSummary")]
        public async System.Threading.Tasks.Task<List<DepositAnalysisStruct>> GetDepositAnalysisDashboardSummary(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            return await Dashboard.GetDepositAnalysisSummary(pDayEndID, pStartDate, pEndDate);
        }

        [HttpGet("GetCashFlowSummary")]
        public async System.Threading.Tasks.Task<List<CashFlowChartData>> GetCashFlowSummary(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            // Summary and detail cash flow calls share the day end id and date range; the detail
            // call adds a payment type id to narrow the rows.
            return await Dashboard.CashFlow.GetCashFlowSummary(pDayEndID, pStartDate, pEndDate);
        }

        [HttpGet("GetCashFlowDetails")]
        public async System.Threading.Tasks.Task<List<CashFlowPayemnt>> GetCashFlowDetails(int pDayEndID, int pPaymentTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            return await Dashboard.CashFlow.GetCashFlowDetails(pDayEndID, pPaymentTypeID, pStartDate, pEndDate);
        }

        [HttpGet("GetSuperUsers")]
        public List<SdlUserModel> GetSuperUsers()
        {
            // Synchronous forward with the same false flag and list cast as the async dashboard
            // calls.
            return (List<SdlUserModel>)Dashboard.GetSuperUsers(false);
        }

        [HttpGet("GetExpiryRates")]
        public List<SdhRateNameModel> GetExpiryRates(DateTime pDate)
        {
            // pDate is the only filter passed to the rate lookup after the false flag.
            return (List<SdhRateNameModel>)Dashboard.GetExpiryRates(false, pDate);
        }

        [HttpGet("GetActiveOutReservations")]
        public async System.Threading.Tasks.Task<List<ActiveOutReservations>> GetActiveOutReservations(DateTime pStartDate, DateTime pEndDate)
        {
            return (List<ActiveOutReservations>)await Dashboard.GetActiveOutReservations(false, pStartDate, pEndDate);
        }

        [HttpGet("GetDashboardManagementAlerts")]
        public ManagementAlerts GetDashboardManagementAlerts(DateTime pStartDate, DateTime pEndDate)
        {
            // Returns the alerts object from the dashboard directly, with no cast or await.
            return Dashboard.GetManagementAlerts(pStartDate, pEndDate);
        }

        [HttpGet("GetClockInOutPerUser")]
        public async System.Threading.Tasks.Task<TimeAndAttendanceModel> GetClockInOutPerUser(int pUserID)
        {
            // Loads the clock in and out data for one user id.
            return await TimeAndAttendance.GetClockInOutPerUsers(pUserID);
        }

        [HttpGet("LoadAllClockedInUsers")]
        public async System.Threading.Tasks.Task<List<TimeAndAttendanceModel>> LoadAllClockedInUsers(DateTime pStartDate, DateTime pEndDate)
        {
            return await TimeAndAttendance.LoadAllClockedInUsers(pStartDate, pEndDate);
        }

        [HttpGet("LoadTimeAndAttendanceScreenData")]
        public async System.Threading.Tasks.Task<TimeAndAttendanceScreenDataResponse> LoadTimeAndAttendanceScreenData(DateTime pStartDate, DateTime pEndDate, bool? pIsActive)
        {
            // Builds the screen data from two sources: clocked-in records for the date range from
            // the loader, and employees from the cached user collection rather than a fresh query.
            return new TimeAndAttendanceScreenDataResponse
            {
                TimeAndAttendance = await TimeAndAttendance.LoadAllClockedInUsers(pStartDate, pEndDate),
                Employees = pIsActive != null ? SdlCache.Users.Where(user => user.IsActive == pIsActive).ToList() : SdlCache.Users
            };

        }

        /// <summary>
        /// Turns clocked-in records into history rows that carry a display name in place of the
        /// user id.
        /// </summary>
        [HttpGet("LoadTimeAndAttendanceAppData")]
        public async System.Threading.Tasks.Task<List<TimeAndAttendanceHistoryData>> LoadTimeAndAttendanceAppData(DateTime pStartDate, DateTime pEndDate, bool? pIsActive)
        {
            List<TimeAndAttendanceHistoryData> history = new List<TimeAndAttendanceHistoryData>();
            // Uses the same loader and date range as the screen data endpoint above.
            var timeAndAttendance = await TimeAndAttendance.LoadAllClockedInUsers(pStartDate, pEndDate);
            foreach (var item in timeAndAttendance)
            {
                // One user lookup runs per record, so a range with 50 records makes 50 lookups.
                var user = SdlUser.GetUserFromUserID(item.UserID);
                var obj = new TimeAndAttendanceHistoryData
                {
                    TimeAndAttendanceID = item.TimeAndAttendanceID,
                    UserName = user.Firstname + " " + user.Lastname,
                    DateClockIn = item.DateTimeClockin,
                    DateClockOut = item.DateTimeClockout,
                };
                history.Add(obj);
            }
            return history;
        }

        [HttpGet("CheckNotesExistOnGroupID")]
        public async System.Threading.Tasks.Task<bool> CheckNotesExistOnGroupID(int pEmployeeGroupID)
        {
            // Returns the note check result for the employee group as given.
            return await SdlNote.CheckNotesExistOnGroupID(pEmployeeGroupID);
        }

        [HttpGet("IsLoggedOn")]
        public async System.Threading.Tasks.Task<bool> IsLoggedOn(int pCurrentUserID, ShAppTypes pAppType)
        {
            // Checks login state for a user and app type pair; LogIn below takes the same pair.
            return await GarletorUserLogin.IsLoggedOn(pCurrentUserID, pAppType);
        }

        [HttpGet("LogIn")]
        public async System.Threading.Tasks.Task<bool> LogIn(int pCurrentUserID, ShAppTypes pAppType)
        {
            return await GarletorUserLogin.LogIn(pCurrentUserID, pAppType);
        }

        [HttpGet("GetOccupancyAnalysisDashboardData")]
        public async System.Threading.Tasks.Task<List<OccupancyAnalysisModel>> GetOccupancyAnalysisDashboardData(DateTime pStartDate, DateTime pEndDate)
        {
            return await Dashboard.GetOccupancyAnalysisData(pStartDate, pEndDate);
        }

        [HttpGet("GetIncompleteStockTakes")]
        public async System.Threading.Tasks.Task<List<IncompleteStockTakes>> GetIncompleteStockTakes(DateTime pDate)
        {
            return (List<IncompleteStockTakes>)await Dashboard.GetIncompleteStockTakes(false, pDate);
        }

        [HttpGet("LoadAllDashboardItems")]
        public async System.Threading.Tasks.Task<List<DashboardItem>> LoadAllDashboardItems()
        {
            return await Dashboard.LoadAllDashboardItems();
        }

        [HttpGet("GetUnAllocatedPaymentsExpenses")]
        public async System.Threading.Tasks.Task<List<UnAllocatedPayExp>> GetUnAllocatedPaymentsExpenses(DateTime pStartDate)
        {
            return (List<UnAllocatedPayExp>)await Dashboard.GetUnAllocatedPaymentsExpenses(false, pStartDate);
        }

        /// <summary>
        /// Looks up a tax payer by TIN through the Uganda interface only; for Zambia or any other
        /// device id it returns a new contact built for the active venue, so the caller gets a
        /// contact object rather than null from those branches.
        /// </summary>
        [HttpGet("ValidateTaxPayer")]
        public SdlContactModel ValidateTaxPayer(string pTIN)
        {
            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                case ESDInterfaceConsts.FISCALISATIONASSUGANDA:  // EFRIS

                    return EfrisESDInterface.ValidateTaxPayer(pTIN);

                case ESDInterfaceConsts.ZAMBIA:

                    break;
            }

            return new SdlContactModel(SdlCache.ActiveVenue.VenueID);
        }

        [HttpGet("GetESDDeviceID")]
        public int GetESDDeviceID()
        {
            return SdlCache.Interfaces.ESDDeviceID;
        }

        [HttpGet("ValidateTaxPayerForPOS")]
        public POSTaxPayerDetails ValidateTaxPayerForPos(string pTIN)
        {
            // The POS reply holds only the buyer name, address and type taken from the contact
            // model.
            POSTaxPayerDetails vKraTaxPayerDetails = new POSTaxPayerDetails();

            // This default contact stays in vReturn for every device but Uganda, and its
            // BuyerRegName then decides which branch below fills the reply.
            SdlContactModel vReturn = new SdlContactModel(SdlCache.ActiveVenue.VenueID);

            switch (SdlCache.Interfaces.ESDDeviceID)
            {
                case ESDInterfaceConsts.FISCALISATIONASSUGANDA:  // EFRIS

                    vReturn = EfrisESDInterface.ValidateTaxPayer(pTIN);
                    break;

                case ESDInterfaceConsts.ZAMBIA:

                    break;
            }

            // The null check also covers the Uganda lookup returning null, and an empty registered
            // name counts as not found even when the contact object exists.
            if (vReturn != null && !string.IsNullOrEmpty(vReturn.BuyerRegName))
            {
                vKraTaxPayerDetails.BuyerRegName = vReturn.BuyerRegName;
                vKraTaxPayerDetails.BuyerAddress = vReturn.BuyerAddress;
                vKraTaxPayerDetails.BuyerType = vReturn.BuyerType;
            }
            else
            {
                vKraTaxPayerDetails.BuyerRegName = "";
                vKraTaxPayerDetails.BuyerAddress = "";
                // A type of -1 with empty strings marks a TIN that gave no usable buyer, so POS
                // callers can test BuyerType alone.
                vKraTaxPayerDetails.BuyerType = -1;
            }

            return vKraTaxPayerDetails;
        }

        [HttpGet("LoadPosDelivery")]
        public async System.Threading.Tasks.Task<PosDeliveryModel> LoadPosDelivery(int pPosTabID)
        {
            // Loads the delivery linked to a POS tab id.
            return await PosDelivery.LoadByPosTabID(pPosTabID);
        }

        [HttpGet("LoadPosTab")]
        public async System.Threading.Tasks.Task<SdhPosTabModel> LoadPosTab(int pPosTabID)
        {
            return await SdhPosTab.Load(pPosTabID);
        }

        [HttpGet("OpenTableNameExists")]
        public async System.Threading.Tasks.Task<bool> OpenTableNameExists(int pActiveUserID, string pName, bool pPermitDuplicates)
        {
            // pPermitDuplicates is forwarded with the name and user id to the open table name
            // check.
            return await SdhPosTab.OpenTableNameExists(pActiveUserID, pName, pPermitDuplicates);
        }

        [HttpGet("IsVenueSuspended")]
        public VenueSuspendedStruct IsVenueSuspended()
        {
            string vMessage;
            VenueSuspendedStruct vRecord = new VenueSuspendedStruct();
            // The active venue from the cache is checked, and the out message is copied into the
            // reply alongside the flag so the caller can show the reason.
            vRecord.IsSuspended = SdlVenueInfo.IsVenueSuspended(SdlCache.ActiveVenue, out vMessage);
            vRecord.Message = vMessage;

            return vRecord;
        }

        [HttpGet("UpdatePOSTransLPOTax")]
        public async System.Threading.Tasks.Task<bool> UpdatePOSTransLPOTax(int pPosTabID, int pActiveUserID)
        {
            // Forwards the tab and user ids and returns the update's bool result.
            return await SdhPosTab.UpdatePOSTransLPOTax(pPosTabID, pActiveUserID);
        }

        [HttpGet("GetZeroAccomBalanceReservations")]
        public async System.Threading.Tasks.Task<List<zeroAccomReservations>> GetZeroAccomBalanceReservations(DateTime pStartDate, DateTime pEndDate)
        {
            // Same cast pattern as the other dashboard lists, with a start and end date after the
            // false flag.
            return (List<zeroAccomReservations>)await Dashboard.GetZeroAccomBalanceReservations(false, pStartDate, pEndDate);
        }

        [HttpGet("GetBookingAnalysis")]
        public async System.Threading.Tasks.Task<List<BookingAnalysisModel>> GetBookingAnalysis(int pTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            // Booking analysis, reservation details and the count all go through
            // Dashboard.BookingAnalysis; the details call also takes an id to pick the rows for
            // one entry of the chosen type.
            return await Dashboard.BookingAnalysis.GetBookingAnalysis(pTypeID, pStartDate, pEndDate);
        }

        [HttpGet("GetReservationDetails")]
        public async System.Threading.Tasks.Task<List<ReservationDetails>> GetReservationDetails(DateTime pStartDate, DateTime pEndDate, int pTypeID, int pID)
        {
            return await Dashboard.BookingAnalysis.GetReservationDetails(pStartDate, pEndDate, pTypeID, pID);
        }

        [HttpGet("GetBookingAnalysisCount")]
        public async System.Threading.Tasks.Task<List<BookingAnalysisCount>> GetBookingAnalysisCount(DateTime pStartDate, DateTime pEndDate)
        {
            return await Dashboard.BookingAnalysis.GetBookingAnalysisCount(pStartDate, pEndDate);
        }

        [HttpGet("GetDashboardDayEnds")]
        public async System.Threading.Tasks.Task<List<DayEndInfo>> GetDashboardDayEnds()
        {
            // Returns the day end list from the dashboard picker.
            return await Dashboard.DayEndPicker.GetDashboardDayEnds();
        }

        [HttpGet("GetDashboardStats")]
        public async System.Threading.Tasks.Task<DashStatsModel> GetDashboardStats(int pDayEndID, DateTime pStartDate, DateTime pEndDate, bool pIsGeneral)
        {
            // pIsGeneral is passed after the day end id and date range to the stats loader.
            return await Dashboard.DashStats.Load(pDayEndID, pStartDate, pEndDate, pIsGeneral);
        }

        [HttpGet("GetProjectedTypes")]
        public async System.Threading.Tasks.Task<List<ProjectedTypesModel>> GetProjectedTypes(int pTypeID, DateTime pStartDate, DateTime pEndDate, int pPeriodTypeID)
        {
            // The type id and period type id are passed unchanged with the date range.
            return await Dashboard.GetProjectedTypes(pTypeID, pStartDate, pEndDate, pPeriodTypeID);
        }

        [HttpGet("UpdateFloatAmount")]
        public async System.Threading.Tasks.Task<bool> UpdateFloatAmount(decimal pFloatAmount, int pUserID)
        {
            // Forwards the float amount and user id and returns the bool result of the update.
            return await SdlUser.UpdateFloatAmount(pFloatAmount, pUserID);
        }

        [HttpGet("BackupDatabase")]
        public bool BackupDatabase(bool pSendToLordalia, int pActiveVenueID)
        {
            // The returned true only means this call finished without throwing, since no result is
            // read from it.
            LordaliaSupport.BackupDatabase(pSendToLordalia, pActiveVenueID);
            return true;
        }
        [HttpGet("AddProdOrCatInvoiceSetupDoNotSummarise")]
        public List<AddDoNotSummariseProdOrCat> AddProdOrCatInvoiceSetupDoNotSummarise(bool pProduct, int pVenueID)
        {
            // Both arguments are passed unchanged; the class is named directly through the
            // BelraBex namespace.
            return InvoiceLayout.AddProdOrCatInvoiceSetupDoNotSummarise(pProduct, pVenueID);
        }
        [HttpGet("DoNotSummariseAddSave")]
        public async System.Threading.Tasks.Task<bool> DoNotSummariseAddSave(bool pProduct, int pID)
        {
            // Awaits the save and returns its bool result.
            return await InvoiceLayout.DoNotSummariseAddSave(pProduct, pID);
        }
        
    }
}
