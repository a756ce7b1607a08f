/*
 * Exposes HTTP GET endpoints that mostly pass their query values to static domain or cache helpers
 * and return the result as it comes back. They cover accounting summary and ledger reports for
 * recon IDs, cash-up checks and history, invoice and transaction queries, contacts, reservations,
 * lookup lists held in SdlCache, and HTML documents. A few actions do more than forward a call:
 * the summary export chains three stages, the cash-up history logs errors and returns an empty
 * list, AddContact1 loads, changes and saves a reservation, and several cache queries filter on
 * IsActive.
 */
using ChannelManagement.OnlinePortal;
using CurrencyCodes;
using DatabaseHandlers.DatabaseInterface;
using Google.Authenticator;
using Infrastructure.Common.Enums;
// using Infrastructure.Common.Interfaces; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using TorteBex;
using TorteBex.Accounting_Close_and_Post;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using WEBAPI.Attributes;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {

        #region Operational Endpoints

        /// <summary>
        /// The summary export runs in three stages that must stay in this order: fetch the
        /// accounting summary for the recon range, turn it into printable item rows, then render
        /// them with ExportSummary. The same from and to recon IDs go to every stage, so the
        /// printed range matches the fetched data.
        /// </summary>
        [HttpGet("GenerateSummaryExportReport")]
        public async Task<ReportModel> GenerateSummaryExportReport(int pFromReconID, int pReconID, ReportAccountingType pReportAccountingType, bool pDisplayRevCentres)
        {
            // GetAcountingSummaryData takes the accounting type first and then the from and to
            // recon IDs, while the print helper below takes the recon IDs first, so argument order
            // differs between the two calls.
            AccountingExportStruct lAccountingExportStruct = await GarletorMonthEnds.GetAcountingSummaryData(pReportAccountingType, pFromReconID, pReconID);
            // The print data object only wraps the item rows, and pDisplayRevCentres is passed
            // only to this stage.
            AccountingSummaryExportPrintingData lAccountingSummaryExportPrintData = new AccountingSummaryExportPrintingData { itemData = DayEndAnalysisClass.AccountingSummaryExportPrintReport(lAccountingExportStruct, pFromReconID, pReconID, pReportAccountingType, pDisplayRevCentres) };
            ExportSummary lExportSummaryReport = new ExportSummary();
            // Nothing is awaited here, so the ReportModel that doExportSummaryPrint builds is
            // returned once the data fetch above has finished.
            return lExportSummaryReport.doExportSummaryPrint(pFromReconID, pReconID, lAccountingSummaryExportPrintData);
        }

        /// <summary>
        /// Each ledger report follows two steps: await the ledger data for the recon ID, then
        /// format the recon struct from that call into the report model.
        /// </summary>
        [HttpGet("DebtorprintReport")]
        public async Task<DebtorLedgerModel> DebtorprintReport(int pReconID)
        {
            (AccountingReconStruct recon, DayEndAnalysisClass.LedgerMovements ledgerItems) = await GarletorMonthEnds.GetDebtorLedgerReportData(pReconID);
            return DayEndAnalysisClass.DebtorprintReport(recon, pReconID);
        }

        /// <summary>
        /// Same two-step shape as the debtor report, using the guest ledger data and printer.
        /// </summary>
        [HttpGet("GuestLedgerPrintReport")]
        public async Task<GuestLedgerModel> GuestLedgerPrintReport(int pReconID)
        {
            (AccountingReconStruct recon, DayEndAnalysisClass.LedgerMovements ledgerItems) = await GarletorMonthEnds.GetGuestLedgerReportData(pReconID);
            return DayEndAnalysisClass.GuestLedgerPrintReport(recon, pReconID);
        }

        /// <summary>
        /// Same two-step shape as the debtor report, using the deposit ledger data and printer.
        /// </summary>
        [HttpGet("DepositLedgerPrintReport")]
        public async Task<DepositLedgerModel> DepositLedgerPrintReport(int pReconID)
        {
            (AccountingReconStruct recon, DayEndAnalysisClass.LedgerMovements ledgerItems) = await GarletorMonthEnds.GetDepositLedgerReportData(pReconID);
            return DayEndAnalysisClass.DepositLedgerPrintReport(recon, pReconID);
        }

        [HttpGet("LoggingOutDoCashupCheck")]
        public async Task<ResponseStruct> LoggingOutDoCashupCheck(int pUserID)
        {
            // The ResponseStruct from Cashup is returned untouched, so any status or message it
            // carries reaches the client as is.
            ResponseStruct response = await Cashup.LoggingOutDoCashupCheck(pUserID);
            return response;
        }

        [HttpGet("loadDetailedCashUpManagement")]
        public async Task<List<CashUpManagementDetailedStruct>> loadDetailedCashUpManagement(int pcashUpID)
        {
            return await CashupManagement.loadDetailedCashUpManagement(pcashUpID);
        }

        [HttpGet("loadCashupManagementUsers")]
        public List<SearchUserComboModel> loadCashupManagementUsers()
        {
            // Synchronous, unlike most actions here, because the helper returns its list directly.
            return CashupManagement.loadCashupUsers();
        }

        [HttpGet("PopulateCashOnHand")]
        public List<CashOnHandModel> PopulateCashOnHand()
        {
            return Cashup.PopulateCashOnHand();
        }

        [HttpGet("CashupButtonEnabled")]
        public async Task<bool> CashupButtonEnabled(int pUserID)
        {
            // The endpoint adds no check of its own; the true or false value comes entirely from
            // Cashup.
            return await Cashup.CashupButtonEnabled(pUserID);
        }

        [HttpGet("LoadCashUpUsers")]
        public async Task<List<UsersModel>> LoadCashUpUsers(int pUserID)
        {
            // The route name and the helper name differ: the list comes from
            // LoadCashupUsersPerRevCentre for the given user ID.
            List<UsersModel> lResult = await Cashup.LoadCashupUsersPerRevCentre(pUserID);
            return lResult;
        }

        [HttpGet("loadCashupSearchUserComboBox")]
        public List<SearchUserComboModel> loadCashupSearchUserComboBox()
        {
            return Cashup.loadCashupSearchUserComboBox();
        }

        [HttpGet("LoadHistoryCashups")]
        public async Task<List<HistoryCashupModel>> LoadHistoryCashups(bool pIgnore, int pCashUpSearchID, int pUserIDSearch, DateTime pFromDate, DateTime pToDate)
        {
            // The list starts empty so that a failure below still yields a valid response.
            List<HistoryCashupModel> cashups = new List<HistoryCashupModel>();
            try
            {
                // All five filter values go to the helper unchanged, including the pIgnore flag
                // and the date range.
                cashups = await Cashup.LoadHistoryCashups(pIgnore, pCashUpSearchID, pUserIDSearch, pFromDate, pToDate);
            } catch (Exception ex)
            {
                // Errors are not passed to the client: the exception is logged against the active
                // venue and the empty list is returned, so an empty response can mean either no
                // matches or a failure. Logging reads SdlCache.ActiveVenue, so the cache must hold
                // an active venue when this catch runs.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionSeries, _mURL, ex);
            }
            return cashups;
        }

        [HttpGet("GetCashupLabel")]
        public async Task<string> GetCashupLabel(int pUserID, int pCashUpID)
        {
            return await Cashup.GetCashupLabel(pUserID, pCashUpID);
        }

        #endregion

        #region Guests and Reservations

        [HttpGet("AllowInvoiceCancel")]
        public async Task<bool> AllowInvoiceCancel(int pInvoiceID)
        {
            // The result is whatever SdhInvoice.AllowCancel decides for the invoice ID; no
            // cancellation happens in this action.
            return await SdhInvoice.AllowCancel(pInvoiceID);
        }

        [HttpGet("RemoveAllocationOnInvoice")]
        public async Task<ResponseStruct> RemoveAllocationOnInvoice(int pInvoiceID)
        {
            // The helper's ResponseStruct is returned untouched and carries the outcome of the
            // removal to the client.
            return await SdhInvoice.RemoveAllocationOnInvoice(pInvoiceID);
        }

        [HttpGet("GetLookupTitles")]
        public List<SdlLookupElement> GetLookupTitles()
        {
            // The lookup endpoints read lists held in SdlCache instead of querying the database,
            // so they return whatever the cache last loaded.
            return SdlCache.LuLookupTitles.List;
        }

        [HttpGet("CheckIfAccountNameExist")]
        public bool CheckIfAccountNameExist(string pAccountName, int pAccountID)
        {
            // Synchronous check; the account ID travels with the name, and the true or false value
            // comes straight from GarletorAccount.
            return GarletorAccount.CheckIfAccountNameExist(pAccountName, pAccountID);
        }

        [HttpGet("IsRedFlagAccount")]
        public async Task<bool> IsRedFlagAccount(int pAccountID)
        {
            // The red flag check works on an account ID here and on a contact ID in the next
            // action, through two different helpers.
            return await GarletorAccount.IsRedFlag(pAccountID);
        }

        [HttpGet("ContactIsRedFlag")]
        public async Task<bool> ContactIsRedFlag(int pContactID)
        {
            return await SdlContact.IsRedFlag(pContactID);
        }

        [HttpGet("TransactionInvoicedOnBillAccount")]
        public async Task<bool> TransactionInvoicedOnBillAccount(int pResID, int pAccountID, int pContactID)
        {
            // The transaction queries in this group all take a reservation ID, an account ID and a
            // contact ID and pass them through in that order.
            return await SdhTransaction.TranInvoicedOnBillAccount(pResID, pAccountID, pContactID);
        }

        [HttpGet("RetainCreditExistsOrClosedAndPostedTransaction")]
        public async Task<ResponseStruct> RetainCreditExistsOrClosedAndPostedTransaction(int pResID, int pContactID)
        {
            // The ResponseStruct is passed back as the helper builds it, with no extra handling.
            return await SdhTransaction.RetainCreditExistsOrClosedAndPostedTransaction(pResID, pContactID);
        }

        [HttpGet("GetInvoicedTransactions")]
        public async Task<int> GetInvoicedTransactions(int pResID, int pAccID, int pContactID)
        {
            // Returns an int, not a bool: the route is named GetInvoicedTransactions but it calls
            // IsAllTransInvoiced, so the value means what that helper defines.
            return await SdhTransaction.IsAllTransInvoiced(pResID, pAccID, pContactID);
        }

        [HttpGet("GetResTransactions")]
        public async Task<int> GetResTransactions(int pResID, int pAccID, int pContactID)
        {
            // GetResTransactions maps to AllTransOnBooking, and its int result passes through
            // unchanged.
            return await SdhTransaction.AllTransOnBooking(pResID, pAccID, pContactID);
        }

        [HttpGet("CheckTransactionsExist")]
        public async Task<bool> CheckTransactionsExist(int pResID, int pAccountID, int pContactID)
        {
            return await SdhTransaction.CheckTransactionsExist(pResID, pAccountID, pContactID);
        }

        [HttpGet("UndesirableMoreInfoLoad")]
        public async Task<DisplayUndesirableMoreInfo> UndesirableMoreInfoLoad(int pContactID)
        {
            return await SearchUndesirables.UndesirableMoreInfoLoad(pContactID);
        }

        [HttpGet("LoadPersonSearchDetails")]
        public async Task<ContactSearchFields> LoadPersonSearchDetails(int pContactID)
        {
            return await ContactSearch.LoadPersonSearchDetails(pContactID);
        }

        [HttpGet("GetContact")]
        public async Task<SdlContactModel> GetContact(int pContactID)
        {
            return await SdlContact.Load(pContactID);
        }

        [HttpGet("GetContactProfile")]
        public async Task<ContactProfile> GetContactProfile(int pContactID)
        {
            return await SdlContact.GetContactProfile(pContactID);
        }

        [HttpGet("GetESPGuests")]
        public async Task<List<APIInfo>> GetESPGuests(DateTime pDate)
        {
            // The date is the only filter given to GetContacts, and the resulting APIInfo list is
            // returned as is.
            return await SdlContact.GetContacts(pDate);
        }


        [HttpGet("GetContactEmail")]
        public async Task<string> GetContactEmail(int pContactID)
        {
            // The full contact model is loaded only to read one field from it.
            SdlContactModel lContact = await SdlContact.Load(pContactID);
            return lContact.EmailAddress;
        }

        [HttpGet("IsValidIPAddress")]
        public Boolean IsValidIPAddress(string pAddress)
        {
            // IPAddress.TryParse accepts both IPv4 and IPv6 text and returns false for null or
            // text it cannot parse. It also accepts short forms, so "1" counts as valid and parses
            // as 0.0.0.1.
            return IPAddress.TryParse(pAddress, out IPAddress _);
        }

        [HttpGet("GetLookupRelationshipTypes")]
        public List<SdlLookupElement> GetLookupRelationshipTypes()
        {
            return SdlCache.LuLookupRelationshipTypes.List;
        }

        [HttpGet("GetLookupStatuses")]
        public List<SdlLookupElement> GetLookupStatuses()
        {
            return SdlCache.LuLookupStatus.List;
        }

        [HttpGet("GetLookupEthnicities")]
        public List<SdlLookupElement> GetLookupEthnicities()
        {
            return SdlCache.LuLookupEthnicities.List;
        }

        [HttpGet("GetLookupReligions")]
        public List<SdlLookupElement> GetLookupReligions()
        {
            return SdlCache.LuLookupReligions.List;
        }

        [HttpGet("GetLookupLanguages")]
        public List<SdlLookupElement> GetLookupLanguages()
        {
            return SdlCache.LuLookupLanguages.List;
        }

        [HttpGet("LoadImage")]
        public async Task<SdlImageModel> LoadImage(int pImgID)
        {
            return await SdlImage.Load(pImgID);
        }

        [HttpGet("AddContact1")]
        public async Task<bool> AddContact1(int pResID, int pContactID, bool pHaveAccount, int pActiveUserID)
        {
            // Order matters: load the reservation, add the contact to that loaded model, then save
            // it with the acting user's ID.
            SdhReservationModel res = await SdhReservation.Load(pResID);
            await SdhReservation.AddContact(res, pContactID, pHaveAccount);
            // Save returns a model that replaces res, and the Saved flag on that returned model,
            // not on the loaded one, is the result.
            res = await SdhReservation.Save(res, pActiveUserID);
            return res.Saved;
        }

        [HttpGet("TransferContactTransactionsToReservation")]
        public async Task TransferContactTransactionsToReservation(int pResID, int pNewResID, int pContactID, int pActiveUserID)
        {
            // Returns no value, so the client gets an empty success response once the transfer
            // finishes, and any exception from the helper propagates to the caller.
            await SdhTransaction.TransferContactTransactionsToReservation(pResID, pNewResID, pContactID, pActiveUserID);
        }

        [HttpGet("GetActivities")]
        public async Task<List<ActivityDetails>> GetActivities(DateTime pStartDate, DateTime pEndDate, int pResID, string pTableName, bool pSearchDates)
        {
            // pSearchDates is passed alongside the date range, so the helper decides whether the
            // dates filter the results at all.
            return await SdlActivityLog.GetActivities(pStartDate, pEndDate, pResID, pTableName, pSearchDates);
        }

        [HttpGet("GetActivitiesWithCategories")]
        public async Task<List<ActivityDatatableView>> GetActivitiesWithCategories(DateTime pStartDate, DateTime pEndDate, int pResID, string pTableName, bool pSearchDates, int pCategoryID, int pUserID, bool pOnReservation)
        {
            // The category, user and pOnReservation filters go to the helper unchanged, on top of
            // the same date and table filters as GetActivities.
            return await SdlActivityLog.GetActivitiesWithCategories(pStartDate, pEndDate, pResID, pTableName, pSearchDates, pCategoryID, pUserID, pOnReservation);
        }

        [HttpGet("GetOnlinePortalRateID")]
        public async Task<int> GetOnlinePortalRateID(int pVenueID)
        {
            // The venue ID goes straight to OnlinePortal, and its int rate ID is returned.
            return await OnlinePortal.GetOnlinePortalRateID(pVenueID);
        }

        [HttpGet("GetAgentVenueRates")]
        public async Task<List<OnlinePortalRate>> GetAgentVenueRates(int pVenueID, int pAgentID)
        {
            // Returns the rates OnlinePortal finds for the venue and agent pair.
            return await OnlinePortal.GetAgentVenueRates(pVenueID, pAgentID);
        }
        [HttpGet("LoadCategories")]
        public List<Categories> LoadCategories(ShAppTypes pCurrentApp)
        {
            // Synchronous; the category list depends only on the application type passed in.
            return SdlActivityLog.LoadCategories(pCurrentApp);
        }

        [HttpGet("IsConferenceReservation")]
        public async Task<bool> IsConferenceReservation(int pResID)
        {
            return await SdhReservation.IsConferenceReservation(pResID);
        }

        [HttpGet("GetPaymentTypeName")]
        public String GetPaymentTypeName(int pPaymentTypeID)
        {
            return SdlPaymentType.GetPaymentTypeName(pPaymentTypeID);
        }

        [HttpGet("GetReservation")]
        public async Task<SdhReservationModel> GetReservation(int pReservationID)
        {
            return await SdhReservation.Load(pReservationID);
        }

        [HttpGet("GetPayGeniusReservation")]
        public async Task<SdhReservationModel> GetPayGeniusReservation(int pReservationID, int pVenueID)
        {
            // Loads the reservation by its ID, the same call GetReservation makes.
            return await SdhReservation.Load(pReservationID);
        }

        [HttpGet("GetPayGeniusProductDescription")]
        public String GetPayGeniusProductDescription(int pProductID, int pVenueID)
        {
            // Synchronous lookup of a product description by product ID.
            return SdhProduct.GetProductDescription(pProductID);
        }

        #endregion

        #region Lordalia old

        #region Market category 

        [HttpGet("GetAllMarketCategories")]
        public List<SdlMarketCategoryModel> GetAllMarketCategories(bool pIsActive)
        {
            // The flag selects rather than widens: true returns only active categories and false
            // returns only inactive ones. With categories A active and B inactive, pIsActive=false
            // yields just B; LoadAllMarketCategories returns both.
            return SdlCache.MarketCategories.Where(R => R.IsActive == pIsActive).ToList();
        }

        [HttpGet("LoadAllMarketCategories")]
        public List<SdlMarketCategoryModel> LoadAllMarketCategories()
        {
            // ToList builds a new list from the cached categories, so every market category is
            // returned whatever its IsActive value.
            return SdlCache.MarketCategories.ToList();
        }
        #endregion


        #region ReservationText3

        [HttpGet("GetAllReservationText3s")]
        public List<SdlReservationTextThreeModel> GetAllReservationText3s(bool pIsActive)
        {
            // Same IsActive filter as the market categories: false returns only the inactive
            // texts, not all of them.
            return SdlCache.ReservationText3s.Where(R => R.IsActive == pIsActive).ToList();
        }


        [HttpGet("LoadAllReservationText3s")]
        public List<SdlReservationTextThreeModel> LoadAllReservationText3s()
        {
            // ToList builds a new list holding every cached reservation text, active or not.
            return SdlCache.ReservationText3s.ToList();
        }

        #endregion

        [HttpGet("GetCountries")]
        public List<SdlCountryModel> GetCountries()
        {
            // These list endpoints return the cached list itself, with no filtering or ToList
            // call.
            return SdlCache.Countries;
        }

        [HttpGet("GetAllContactText1s")]
        public List<SdlContactText1Model> GetAllContactText1s()
        {
            return SdlCache.ContactText1s;
        }

        [HttpGet("GetAllContactText2s")]
        public List<SdlContactText2Model> GetAllContactText2s()
        {
            return SdlCache.ContactText2s;
        }

        [HttpGet("GetReservationTypes")]
        public List<SdlReservationTypeModel> GetReservationTypes()
        {
            return SdlCache.ResTypes;
        }

        [HttpGet("GetReservationTypesWithHistoryAndIsActive")]
        public async Task<List<SdlReservationTypeModel>> GetReservationTypesWithHistoryAndIsActive()
        {
            return await SdlReservationType.LoadAllWithHistoryAndIsActive();
        }

        [HttpGet("UserAppSecurityExist")]
        public async Task<bool> UserAppSecurityExist(int pActiveUserID, int pAppSecurityID)
        {
            // Builds the WHERE clause text for DBUtils.Exists from the two integer IDs; for user 5
            // and security 12 the check runs on SxUserAppSecurity with " WHERE UserID=5 AND
            // AppSecuretyID=12".
            return await DBUtils.Exists("SxUserAppSecurity", " WHERE UserID=" + pActiveUserID + " AND AppSecuretyID=" +pAppSecurityID);
        }

        [HttpGet("LoadAppSecurity")]
        public AppSecurityInfo LoadAppSecurity(int pAppSecurityID)
        {
            // FirstOrDefault yields the type's default value when no cached entry has that ID; no
            // empty model is made here.
            return SdlCache.AppSecurities.FirstOrDefault(A => A.mAppSecuretyID == pAppSecurityID);
        }

        [HttpGet("LoadReservationReason")]
        public SdlReservationReasonModel LoadReservationReason(int pReservationReasonID)
        {
            SdlReservationReasonModel lResult = SdlCache.ReservationReasons.FirstOrDefault(RR => RR.ReservationReasonID == pReservationReasonID);
            // When no reason matches the ID, a new empty model is returned instead of null, so the
            // client always gets an object.
            return lResult ?? new SdlReservationReasonModel();
        }

        [HttpGet("GetArrivalDepartureDate")]
        public ArrivalDepartureDateStruct GetArrivalDepartureDate(int pProductID, DateTime pDate, int pResID)
        {
            // The helper reports its two dates through out parameters, which an action cannot
            // return directly, so they are packed into a struct that serialises as one response.
            SdhReservation.GetArrivalDepartureDate(pProductID, pDate, pResID, out DateTime arrivalDate, out DateTime departureDate);
            ArrivalDepartureDateStruct lResult = new ArrivalDepartureDateStruct
            {
                ArrivalDate = arrivalDate,
                DepartureDate = departureDate
            };
            return lResult;
        }

        #region Reservation Reason

        [HttpGet("GetReservationReasons")]
        public List<SdlReservationReasonModel> GetReservationReasons(bool pIsActive)
        {
            // True returns only active reasons and false returns only inactive ones;
            // LoadAllReservationReasons returns them all.
            return SdlCache.ReservationReasons.Where(R => R.IsActive == pIsActive).ToList();
        }

        [HttpGet("LoadAllReservationReasons")]
        public List<SdlReservationReasonModel> LoadAllReservationReasons()
        {
            // Returns the cached list itself without a ToList copy, unlike the filtered query
            // above.
            return SdlCache.ReservationReasons;
        }

        #endregion
        #endregion

        #region Housekeeping

        [HttpGet("LoadHTMLDoc")]
        public async Task<SdhHTMLDoc> LoadHTMLDoc(int pHTMLDocID)
        {
            // Loads one HTML document by its ID; the next action finds that ID for a document
            // type.
            return await SdhHTMLDoc.Load(pHTMLDocID);
        }

        [HttpGet("GetHTMLDocID")]
        public async Task<int> GetHTMLDocID(HTMLDocType pHTMLDocType)
        {
            // Resolves the document ID for an HTMLDocType, which LoadHTMLDoc can then load.
            return await SdhHTMLDoc.GetHTMLDocID(pHTMLDocType);
        }

        #endregion
    }
}
