/*
 * Exposes a set of HTTP GET actions that mostly take their query-string parameters and hand them
 * to static helpers in the BelraBex, ChannelManagement and TorteBex layers, returning the result
 * unchanged. Many actions answer from the in-memory SdlCache (users, currencies, accounts, active
 * venue) instead of the async helpers, and several return a freshly constructed empty model when a
 * lookup finds nothing or nothing is loaded. Some actions do more work. The MFA check chains the
 * hosting state, the venue policy and the user's MFA GUID. GetChannelReservation loads a
 * reservation, copies virtual-card data fetched from a channel onto it and saves it. GeneralSearch
 * picks a search by type and applies a type-specific multi-key sort.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.PMS2WEB.Structs;
// using Infrastructure.Common.Performance.Audit; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Performance.Cache; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Security; (no such namespace: nothing of it is used)
using WEBAPI.Attributes;
using ChannelManagement.Channels;
using ChannelManagement.Classes;
using Utilities = BelraBex.Utils;
using Infrastructure.Common.Models;
// using Infrastructure.Common.PMS2WEB.Errors; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs; 
using static Infrastructure.Common.Structs.ChannelManagement;
using Infrastructure.Common.Utilities;
// using Infrastructure.Common.WEB2PMS.Classes; (no such namespace: nothing of it is used)
// using Infrastructure.Common.WEB2PMS.Reporting; (no such namespace: nothing of it is used)
// using Infrastructure.Common.WEB2PMS.Services; (no such namespace: nothing of it is used)
// using Infrastructure.Common.WEB2PMS.Structs; (no such namespace: nothing of it is used)
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using BelraBex;
// using BelraBex.ThreadSafeCache; (no such namespace or class anywhere: nothing of it is used)
using System.Data;
using System.Data.Common;
using ChannelManagement;
using Newtonsoft.Json;
// using Infrastructure.Common.Performance.Interface; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Performance.Event; (no such namespace: nothing of it is used)
// using Infrastructure.Common.WEB2PMS.Services.CloudIOT; (no such namespace: nothing of it is used)
using ResponseStruct = Infrastructure.Common.Structs.ResponseStruct; // ResponseStruct here is the action answer (ID, Result, MessageText), not the PMS2WEB reservation response

namespace WEBAPI.Controllers 
{
    // [Route("LordaliaServer/WEB")] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [ApiController]
    // [ReloadCache]
    public partial class GetController : Controller
    {
        /// <summary>
        /// Full display URL of the request that built this controller instance; it is fixed at
        /// construction and never null.
        /// </summary>
        private readonly string _mURL;

        public GetController(IHttpContextAccessor httpContextAccessor)
        {
            // When there is no current HttpContext, the null-conditional yields null and the
            // coalesce turns it into an empty string.
            _mURL = httpContextAccessor.HttpContext?.Request.GetDisplayUrl() ?? string.Empty;
        }

        /// <summary>
        /// Returns true only when all three checks pass: the install is hosted, the active venue
        /// enforces MFA, and the user has a non-empty MFA_GUID. Failing any one of them falls
        /// through to false.
        /// </summary>
        [HttpGet()]
        [Route("IsHostedByLordaliaMFA")]
        public bool IsHostedByLordaliaMFA(int pUserID)
        {
            if (Infrastructure.Common.Utilities.Methods.IsHosted())
            {
                if (BelraBex.SdlCache.ActiveVenue.EnforceMFA)
                {
                    SdlUserModel userModel = BelraBex.SdlUser.GetUserFromUserID(pUserID);

                    if (!string.IsNullOrEmpty(userModel.MFA_GUID))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [HttpGet()]
        [Route("DeleteESDCategory")]
        public async Task<bool> DeleteESDCategory(int pProdTypeID)
        {
            // Passes the product type ID to the ESD interface helper and returns its success flag.
            return await BelraBex.SdlInterfaces.DeleteESDCategory(pProdTypeID);
        }

        [HttpGet()]
        [Route("UpdatePastVCC")]
        public async Task<bool> UpdatePastVCC()
        {
            // Takes no parameters; the helper decides which reservations count as past for the VCC
            // update.
            return await BelraBex.SdhReservation.UpdatePastVCC();
        }

        [HttpGet()]
        [Route("LoadAllUsers")]
        public List<SdlUserModel> LoadAllUsers()
        {
            // Returns the cached user list without filtering, so inactive users are included; use
            // LoadAllUsersByActive to narrow it.
            return BelraBex.SdlCache.Users;
        }

        [HttpGet()]
        [Route("IsVenueAuthorised")]
        public bool IsVenueAuthorised()
        {
            return BelraBex.Devices.IsVenueAuthorised();
        }

        [HttpGet()]
        [Route("LoadAllUsersByActive")]
        public List<SdlUserModel> LoadAllUsersByActive(bool pIsActive)
        {
            // Keeps users whose IsActive equals the flag, so passing false returns only inactive
            // users; no match gives an empty list.
            return BelraBex.SdlCache.Users.Where(user => user.IsActive == pIsActive)?.ToList() ?? new List<SdlUserModel>();
        }

        [HttpGet()]
        [Route("GetActiveVenue")]
        public SdlVenueInfoModel GetActiveVenue()
        {
            // Served from the cache, with no database read in this action.
            return BelraBex.SdlCache.ActiveVenue;
        }

        [HttpGet()]
        [Route("GetSuperPassword")]
        public async Task<string> GetSuperPassword()
        {
            // The venue is taken from the cached active venue, so the caller cannot ask for
            // another venue's value.
            return await Utilities.GetSuperPassword(BelraBex.SdlCache.ActiveVenue.VenueID);
        }

        [HttpGet()]
        [Route("LoadUser")]
        public SdlUserModel LoadUser(int pUserID)
        {
            // Looks the user up in the cache, not the database. An unknown ID yields a new default
            // SdlUserModel instead of null, so callers always receive an object.
            SdlUserModel pSdlUserModel = BelraBex.SdlCache.Users.FirstOrDefault(U => U.UserID == pUserID);
            if (pSdlUserModel != null)
                return pSdlUserModel;
            else
                return new SdlUserModel();
        }

        [HttpGet()]
        [Route("ActivateUser")]
        public async Task<bool> ActivateUser(int pUserID)
        {
            // Returns whatever success flag SdlUser.ActivateUser reports for the given user.
            return await BelraBex.SdlUser.ActivateUser(pUserID);
        }

        [HttpGet()]
        [Route("GetDayEndForceDays")]
        public async Task<int> GetDayEndForceDays(int pVenueID)
        {
            // Venue-specific; the ID comes from the caller, not from the cached active venue.
            return await BelraBex.DayEndAnalysisClass.GetDayEndForceDays(pVenueID);
        }

        [HttpGet()]
        [Route("GetTerminalInfo")]
        public ActiveTerminalInfo GetTerminalInfo(ShAppTypes pTerminal)
        {
            // The terminal enum value is bound from the query string and passed through.
            return BelraBex.SdhTerminal.GetTerminalInfo(pTerminal);
        }

        [HttpGet()]
        [Route("GetActiveVenueInfo")]
        public async Task<ActiveVenueInfoStruct> GetActiveVenueInfo(int pVenueID )
        {
            // Unlike GetActiveVenue, this goes through GetActiveVenueInfoFromDB with a
            // caller-supplied venue ID.
            return await BelraBex.SdlVenueInfo.GetActiveVenueInfoFromDB(pVenueID);
        }

        [HttpGet()]
        [Route("getLastDayEndDate")]
        public async Task<DateTime> getLastDayEndDate()
        {
            return await BelraBex.DayEndAnalysisClass.getLastDayEndDate();
        }

        [HttpGet()]
        [Route("LordaliaWebLoginRemindersCheck")]
        public async Task<bool> LordaliaWebLoginRemindersCheck()
        {
            // The || short-circuits, so anniversaries are only queried when no birthdays exist;
            // either one makes the result true.
            return await SdlBirthdays.Exist() || await SdlAnniversaries.Exist();
        }

        [HttpGet()]
        [Route("DoesProductExists")]
        public async Task<bool> DoesProductExists(string pProductName)
        {
            // Existence is decided by the product helper from the name alone.
            return await BelraBex.SdhProduct.DoesProductExists(pProductName);
        }

        [HttpGet()]
        [Route("LoadAllNotes")]
        public async Task<List<SdlNoteModel>> LoadAllNotes(int pUserID, bool pReminded, bool pDailyReminder, NoteEntity pNoteEntityEnum, int pNoteEntityID)
        {
            // All five filters are forwarded in order; how each narrows the notes is up to
            // SdlNote.LoadAll.
            return await BelraBex.SdlNote.LoadAll(pUserID, pReminded, pDailyReminder, pNoteEntityEnum, pNoteEntityID);
        }

        [HttpGet()]
        [Route("LoadAllAppSecurities")]
        public List<AppSecurityInfo> LoadAllAppSecurities()
        {
            // Cached security entries are returned as they are.
            return BelraBex.SdlCache.AppSecurities;
        }

        [HttpGet()]
        [Route("GetCurrency")]
        public SdhCurrencyModel GetCurrency(int pCurrencyID)
        {
            // Matches on CurrencyID. An unknown ID returns a blank currency model rather than
            // null.
            return BelraBex.SdlCache.Currencies.FirstOrDefault(C => C.CurrencyID == pCurrencyID) ??
                   (new SdhCurrencyModel());
        }

        [HttpGet()]
        [Route("GetCurrencyByNumber")]
        public SdhCurrencyModel GetCurrencyByNumber(int pCurrencyNumber)
        {
            // Same fallback as GetCurrency, but it matches CurrencyNumber instead of CurrencyID.
            return BelraBex.SdlCache.Currencies.FirstOrDefault(C => C.CurrencyNumber == pCurrencyNumber) ??
                   (new SdhCurrencyModel());
        }

        [HttpGet()]
        [Route("GetCurrencies")]
        public List<KeyValuePair<string, string>> GetCurrencies()
        {
            // The list is built by the ESD interface for the cached active venue and returned as
            // key/value string pairs.
            return BelraBex.EfrisESDInterface.GetCurrencies(SdlCache.ActiveVenue);
        }

        [HttpGet()]
        [Route("GetCurrencySymbol")]
        public string GetCurrencySymbol()
        {
            // Reads the symbol through ActiveVenueFromDB, not the ActiveVenue property that the
            // other actions here use.
            return SdlCache.ActiveVenueFromDB.CurrencySymbol;
        }

        [HttpGet()]
        [Route("GetUsersSecurityIDValues")]
        public async Task<List<int>> GetUsersSecurityIDValues(int pUserID)
        {
            // Returns the security ID values the helper reports for the user.
            return await BelraBex.SdhUserSecurity.GetUsersSecurityIDValues(pUserID);
        }

        [HttpGet()]
        [Route("MayExecuteApp")]
        public async Task<bool> MayExecuteApp(int pAppEnumID)
        {
            // The app is identified by its integer enum ID.
            return await BelraBex.Devices.MayExecuteApp(pAppEnumID);
        }

        [HttpGet()]
        [Route("LoadCurrency")]
        public SdhCurrency LoadCurrency()
        {
            // Nothing is loaded; the caller gets a newly constructed SdhCurrency to use as a blank
            // template.
            return new SdhCurrency();
        }

        [HttpGet()]
        [Route("CheckSQLConnection")]
        public bool CheckSQLConnection(string pSharedDBName)
        {
            // Passes the shared database name as given to the connection check.
            return BelraBex.DBUtils.CheckSQLConnection(pSharedDBName);
        }

        [HttpGet()]
        [Route("ShareContactDataBase")]
        public bool ShareContactDataBase()
        {
            // Shares the contact database named on the cached active venue; no venue parameter is
            // accepted.
            return SdlVenueInfo.ShareContactDatabase(SdlCache.ActiveVenue.ContactDatabaseName);
        }

        [HttpGet()]
        [Route("GetVenueChannels")]
        public async Task<List<Infrastructure.Common.Structs.VenueChannelInfo>> GetVenueChannels(int pVenueID)
        {
            // Both imported namespaces declare a VenueChannelInfo type, hence the full names. The
            // helper returns the PMS2WEB type and Map converts it to the Common.Structs type this
            // action returns.
            List<Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo> channels = await VenueChannels.GetVenueChannels(pVenueID);

            return WebVenueChannelInfo.Map(channels);
        }

        [HttpGet()]
        [Route("LoadPOSInterfaceInfo")]
        public async Task<POSInteraceInfoModel> LoadPOSInterfaceInfo()
        {
            // Loads all POS interface settings into one model.
            return await BelraBex.POSInterfaceInfo.LoadAll();
        }

        [HttpGet()]
        [Route("GetPMSAPIInhouseGuests")]
        public async Task<string> GetPMSAPIInhouseGuests(bool pActiveOutStatus)
        {
            // The helper returns the guest data as a single string.
            return await BelraBex.SdhReservation.GetPMSAPIInhouseGuests(pActiveOutStatus);
        }

        [HttpGet()]
        [Route("DeleteIDFromColumn")]
        public async Task<int> DeleteIDFromColumn(string pTableName, string pColumnName, int pDelID)
        {
            // Named arguments pass the table name, column name and ID through to TableSetup; the
            // integer result is returned unchanged.
            return await BelraBex.TableSetup.DeleteIDFromColumn(pTableName: pTableName, pColumnName: pColumnName, pDelID: pDelID);
        }

        [HttpGet()]
        [Route("LoadProductsRatesList")]
        public List<ProductsRatesListItemStruct> LoadProductsRatesList(bool pViewDeleted)
        {
            // The flag decides whether deleted rates appear in the list.
            return SdhRateName.LoadProductsRatesList(pViewDeleted);
        }

        [HttpGet()]
        [Route("LoadPackageInvoiceDescriptions")]
        public async Task<List<PackageInvoiceDescriptionModel>> LoadPackageInvoiceDescriptions(int pRateNameID)
        {
            // Descriptions are loaded for one rate name.
            return await PackageInvoiceDescription.LoadByRateNameID(pRateNameID);
        }

        [HttpGet()]
        [Route("GetHouseKeepingRooms")]
        public async Task<List<HousekeepingItem>> GetHouseKeepingRooms()
        {
            // Rooms and locations come from two separate Housekeeping calls.
            return await Housekeeping.GetRooms();
        }

        [HttpGet()]
        [Route("GetHouseKeepingLocations")]
        public async Task<List<Infrastructure.Common.Structs.Location>> GetHouseKeepingLocations()
        {
            // The return type is spelled in full as Infrastructure.Common.Structs.Location.
            return await Housekeeping.GetLocations();
        }

        [HttpGet()]
        [Route("GetRoomTypes")]
        public List<SdhProductTypeModel> GetRoomTypes()
        {
            // Calls GetProductTypes with pAccomOnly set to true; the caller cannot change this.
            return BelraBex.SdhProductType.GetProductTypes(pAccomOnly: true);
        }

        [HttpGet()]
        [Route("GetQuoteRooms")]
        public List<SdhQuoteAccommRoom> GetQuoteRooms(bool p24HourRooms, bool pConfRooms)
        {
            // The two flags are forwarded by name to the quote helper.
            return BelraBex.SdhQuote.GetQuoteRooms(p24HourRooms: p24HourRooms, pConfRooms: pConfRooms);
        }

        [HttpGet()]
        [Route("GetRecentFolios")]
        public async Task<List<RecentFolioInfo>> GetRecentFolios(int pUserID, ShAppTypes pCurrentApp)
        {
            // Recent folios are scoped to both the user and the calling app type.
            return await BelraBex.SdlUser.LoadRecentFolios(pUserID, pCurrentApp);
        }

        [HttpGet()]
        [Route("GetRateName")]
        public string GetRateName(int pRateNameID)
        {
            // The rate name is resolved synchronously from its ID.
            return SdhRateName.GetRateName(pRateNameID);
        }

        [HttpGet()]
        [Route("LoadRateExtras")]
        public async Task<List<ProductInfo>> LoadRateExtras(int pRateNameID)
        {
            return await SdhRateName.LoadRateExtras(pRateNameID);
        }

        [HttpGet()]
        [Route("LoadAllCalendarAllocations")]
        public async Task<List<AllocationModel>> LoadAllCalendarAllocations(DateTime pStartDate, DateTime pEndDate)
        {
            // Start and end dates bound the allocations; the calendar helper applies the range.
            return await CalendarClass.LoadAllAllocations(pStartDate: pStartDate, pEndDate: pEndDate);
        }

        [HttpGet()]
        [Route("LoadAllCalendarWaitlists")]
        public async Task<List<CalendarWaitlist>> LoadAllCalendarWaitlists(DateTime pStartDate, DateTime pEndDate)
        {
            // Uses the same date-range pattern as the allocations call.
            return await CalendarClass.LoadAllWaitlists(pStartDate, pEndDate);
        }

        [HttpGet()]
        [Route("GetCalendarRoomStatuses")]
        public List<CalendarRoomStatus> GetCalendarRoomStatuses()
        {
            // Room statuses take no filter.
            return CalendarClass.GetRoomStatuses();
        }

        [HttpGet()]
        [Route("GetArrivalDeparturesDashboardSummary")]
        public async Task<List<ArrivalsDeparturesStruct>> GetArrivalDeparturesDashboardSummary(DateTime pStartDate, DateTime pEndDate)
        {
            // The dashboard summary is computed for the given date span.
            return await BelraBex.Dashboard.GetArrivalDeparturesSummary(pStartDate: pStartDate, pEndDate: pEndDate);
        }

        [HttpGet()]
        [Route("GetAccountName")]
        public async Task<string> GetAccountName(int pAccountID)
        {
            // Only the account ID is supplied; the other two GetName arguments are passed as null.
            return await GarletorAccount.GetName(pAccountID, null, null);
        }

        [HttpGet()]
        [Route("GetUserCalendarProperties")]
        public async Task<CalendarProperties> GetUserCalendarProperties(int pUserID)
        {
            // Per-user calendar settings.
            return await CalendarClass.GetUsersCalendarProperties(pUserID);
        }

        [HttpGet()]
        [Route("LoadAllCalendarRoomTypes")]
        public List<TypeStruct> LoadAllCalendarRoomTypes()
        {
            // Calendar room types come from CalendarClass with no filter.
            return CalendarClass.LoadAllRoomTypes();
        }

        [HttpGet()]
        [Route("LoadAllCalendarRooms")]
        public List<CalendarRoom> LoadAllCalendarRooms(bool pIsConf)
        {
            // The flag selects which rooms the calendar helper returns.
            return CalendarClass.LoadAllRooms(pIsConf);
        }

        [HttpGet()]
        [Route("HasGuestOnlineComments")]
        public async Task<bool> HasGuestOnlineComments()
        {
            // The WHERE text uses SQLBoolean(true) so the literal matches the database handler's
            // boolean form. The result is true when at least one active GuestOnlineComments row
            // exists.
            return await BelraBex.DBUtils.Exists(pTableName: "GuestOnlineComments", pWhereClause: "WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true));
        }

        [HttpGet()]
        [Route("TempStorageHasReservations")]
        public async Task<bool> TempStorageHasReservations(int pVenueID)
        {
            // Checks temp storage for reservations of the given venue.
            return await TempStorageClass.TempStorageHasReservations(pVenueID);
        }

        [HttpGet()]
        [Route("GetAutomatedReports")]
        public async Task<List<AutomatedReportsModel>> GetAutomatedReports()
        {
            // Automated reports live in TorteBex, not BelraBex.
            return await TorteBex.AutomatedReports.GetAutomatedReports();
        }

        [HttpGet]
        [Route("DeleteAutomatedReport")]
        public async Task<bool> DeleteAutomatedReport(int pAutoReportID, int pUserID)
        {
            // The user ID is passed along with the report ID to the delete helper.
            return await TorteBex.AutomatedReports.DeleteAutomatedReport(pAutoReportID, pUserID);
        }

        [HttpGet()]
        [Route("UpdateInvoiceEsdPrinted")]
        public async Task<bool> UpdateInvoiceEsdPrinted(int pInvoiceID)
        {
            // Only the invoice ID is supplied; the two trailing arguments are passed as null.
            return await BelraBex.SdhInvoice.UpdateInvoiceEsdPrinted(pInvoiceID, null, null);
        }

        [HttpGet()]
        [Route("PopulatePOSCashOnHand")]
        public List<CashOnHandModel> PopulatePOSCashOnHand()
        {
            // Synchronous; the cash-on-hand list is built by Cashup.
            return BelraBex.Cashup.PopulateCashOnHand();
        }

        [HttpGet()]
        [Route("GetAccountingReconBalances")]
        public async Task<AccountingReconStruct> GetAccountingReconBalances(int pAccountingLedgerReconID)
        {
            // Balances are returned for one ledger reconciliation ID.
            return await BelraBex.DayEndAnalysisClass.GetAccountingLedgerBalances(pAccountingLedgerReconID);
        }

        /// <summary>
        /// Loads the reservation, asks the channel for its virtual card and, on success, copies the
        /// card details onto the reservation and saves it. The return value is the save's Saved
        /// flag, or false when the channel fails.
        /// </summary>
        [HttpGet()]
        [Route("GetChannelReservation")]
        public async Task<bool> GetChannelReservation(int pVenueID, string pWebRef, int pResID, int pChannelID, int pActiveUserID)
        {
            // Starts false so that the early return reports failure.
            bool saved = false;

            // The reservation is loaded before the channel call so its fields can be overwritten
            // once card data arrives.
            SdhReservationModel res = await SdhReservation.Load(pResID);

            VirtualCard virtualCard = new();

            // The channel lookup is keyed by venue, reservation, channel and the booking's web
            // reference.
            VirtualCard policy = await BookingsCom.GetChannelReservation(pVenueID: pVenueID, pResID: pResID, pChannelID: pChannelID, pWebReference: pWebRef);

            virtualCard = policy;

            // When the channel reports no success, the action returns false and the reservation is
            // not saved or changed.
            if (!virtualCard.Success)
                return saved;

            // Five card fields are copied, and the names differ between the types: ExpDate goes
            // into VCCExpireDate and VCCardNumber into VCCCardNumber.
            res.VCCMaxAmount = virtualCard.VCCMaxAmount;
            res.VCCExpireDate = virtualCard.ExpDate;
            res.VCCSeriesCode = virtualCard.VCCSeriesCode;
            res.VCCCardNumber = virtualCard.VCCardNumber;
            res.CardType = virtualCard.CardType;

            // The save is attributed to pActiveUserID, and only its Saved flag is returned.
            saved = (await BelraBex.SdhReservation.Save(pModel: res, pActiveUserID: pActiveUserID)).Saved;
            return saved;
        }

        [HttpGet()]
        [Route("SetVirtualCreditCardAsProcessed")]
        public async Task<bool> SetVirtualCreditCardAsProcessed(int pReservationID)
        {
            // Marks the reservation's virtual card as processed through the reservation helper.
            return await SdhReservation.SetVirtualCreditCardAsProcessed(pReservationID: pReservationID);
        }

        [HttpGet()]
        [Route("UploadGalleryImagesToChannel")]
        public ResponseStruct UploadGalleryImagesToChannel(int pVenueID, int pChannelPropertyID, int pActiveUserID)
        {
            // Filled by the upload call's out parameter and returned to the client as MessageText.
            string errmsg;

            bool result = BookingsCom.UploadGalleryImages(
                    pVenueID: pVenueID,
                    pChannelPropertyID: pChannelPropertyID,
                    pActiveUserID: pActiveUserID,
                    pMessageText: out errmsg);

            // The response echoes the channel property ID as ID and pairs the upload's boolean
            // result with its message.
            return new ResponseStruct()
            {
                ID = pChannelPropertyID,
                Result = result,
                MessageText = errmsg
            };
        }

        [HttpGet()]
        [Route("UploadGoogleTagID")]
        public async Task<ResponseStruct> UploadGoogleTagID(int pVenueID, int pChannelID, string pGoogleTagID)
        {
            // Delegates to the channel class in ChannelManagement.Channels, which builds the
            // ResponseStruct itself.
            return await ChannelManagement.Channels.Lordalia.UploadGoogleTagID(pVenueID: pVenueID, pChannelID: pChannelID, pGoogleTagID: pGoogleTagID);
        }

        [HttpGet()]
        [Route("LoadAllDevices")]
        public async Task<List<DeviceInfo>> LoadAllDevices()
        {
            // Lists every registered device.
            return await Devices.LoadAll();
        }

        [HttpGet()]
        [Route("RemoveDevice")]
        public async Task<bool> RemoveDevice(string pMacAddr, int pAppType)
        {
            // A device is identified by the pair of MAC address and app type.
            return await Devices.Remove(pMacAddr: pMacAddr, pAppType: pAppType);
        }

        [HttpGet()]
        [Route("LoadTransactions")]
        public async Task<List<SdhTransactionModel>> LoadTransactions(string pWhereClause)
        {
            // The filter clause is forwarded as one string to the transaction loader.
            return await BelraBex.SdhTransaction.LoadTransactions(pWhereClause);
        }

        [HttpGet()]
        [Route("TableColumns")]
        public async Task<List<ColumnModel>> TableColumns(string pTableName)
        {
            // Column details are looked up by table name.
            return await Tables.TableColumns(pTableName);
        }

        [HttpGet()]
        [Route("LoadNewSMSMessage")]
        public SMSModel LoadNewSMSMessage()
        {
            // Returns a blank SMS model for the client to fill in; nothing is read.
            return new SMSModel();
        }

        [HttpGet()]
        [Route("LoadSMSRecipient")]
        public SMSModel.RecipientModel LoadSMSRecipient()
        {
            // Like LoadNewSMSMessage, this returns an empty nested recipient model.
            return new SMSModel.RecipientModel();
        }

        [HttpGet()]
        [Route("LoadAllPOSVoidReasonsNames")]
        public async Task<List<string>> LoadAllPOSVoidReasonsNames()
        {
            // Returns only the names of the void reasons.
            return await BelraBex.SdlVenueInfo.LoadAllVoidReasons();
        }

        [HttpGet()]
        [Route("UploadRoomRoomTypes")]
        public async Task<ResponseStruct> UploadRoomRoomTypes(int pVenueID, int pActiveUserID)
        {
            // The room setups come from Venue without the venue ID; only the Rooms instance is
            // bound to pVenueID.
            List<RoomsSetup> roomsSetupsList = Venue.GetUploadRoomRoomTypes();
            Rooms rooms = new Rooms(pVenueID: pVenueID);

            // The upload runs through the venue-bound Rooms object and is attributed to the active
            // user.
            return await rooms.UploadRoomsToChannel(roomsSetupsList, pActiveUserID);
        }

        [HttpGet()]
        [Route("GeneralSearch")]
        public async Task<dynamic> GeneralSearch(int pType, string pKey, int pContactID, int pAccountID)
        {
            // The return type is dynamic because each search case returns a list of a different
            // type. pType is compared against GeneralSearchType values cast to int.
            switch (pType)
            {
                // Reservations with no account sort by an empty string, so they come before any
                // named account when arrival date and guest name are equal.
                case (int)GeneralSearchType.BOOKINGS:
                    //
                    // Sorted by 'Check-In', 'Guest' and 'Company'.
                    //
                    return (await SdhReservation.LoadReservationsByReferenceOrOthers(reference: pKey, pContactID: pContactID, pAccountID: pAccountID)).OrderBy(res => res.ArrivalDate).ThenBy(res => res.Contact.Name).ThenBy(res => res.Account != null ? res.Account.Name : "")?.ToList();

                // DisplayValue2 is compared as a string through ToString, whatever its stored
                // type.
                case (int)GeneralSearchType.GUESTS:
                    //
                    // Sorted by 'Name', 'Room' and 'Company'.
                    //
                    return (await SdlContact.GeneralSearch(txt: pKey)).OrderBy(cont => cont.Name).ThenBy(cont => cont.DisplayValue1).ThenBy(cont => cont.DisplayValue2.ToString())?.ToList();

                // Name and DisplayValue2 are uppercased for the sort unless DisplayValue2 is blank
                // or "WALK IN" in any case. DisplayValue7 sorts as a date when it parses as "dd
                // MMM yyyy" in the current culture, since the provider is null, and as its raw
                // value otherwise. The last key repeats that date when it parses and falls back to
                // DisplayValue8 when it does not.
                case (int)GeneralSearchType.MEETINGEVENTS:
                    //
                    // Sorted by  'Account Name', 'Account Reference', Checkin Date', and 'RateName'.
                    //
                    return (await GarletorAccount.GeneralSearch(key: pKey)).OrderBy(acc => acc.DisplayValue2.ToString() != "" && acc.DisplayValue2.ToString().ToUpper() != "WALK IN" ? acc.Name.ToUpper() : acc.Name).ThenBy(acc => acc.DisplayValue2.ToString() != "" && acc.DisplayValue2.ToString().ToUpper() != "WALK IN" ? acc.DisplayValue2.ToString().ToUpper() : acc.DisplayValue2.ToString()).ThenBy(acc => DateTime.TryParseExact(acc.DisplayValue7.ToString(), "dd MMM yyyy", null, System.Globalization.DateTimeStyles.None, out DateTime CheckInDate1) ? CheckInDate1 : acc.DisplayValue7).ThenBy(acc => DateTime.TryParseExact(acc.DisplayValue7.ToString(), "dd MMM yyyy", null, System.Globalization.DateTimeStyles.None, out DateTime CheckInDate2) ? CheckInDate2 : acc.DisplayValue8)?.ToList();

                case (int)GeneralSearchType.MEALDEALS:
                    // Meal-deal results are returned in the order the menu search gives them, with
                    // no sort applied here.
                    return await SdlResaurantMenu.GeneralSearch(pKey);

                default:
                    // An unrecognised search type produces a null response body.
                    return null;
            }
        }

        [HttpGet()]
        [Route("LoadAllAccounts")]
        public List<AccountsStruct> LoadAllAccounts()
        {
            // Cached accounts are returned without filtering.
            return BelraBex.SdlCache.Accounts;
        }

        [HttpGet()]
        [Route("LoadGRVImportMappings")]
        public async Task<List<GRVImportMappingCodeModel>> LoadGRVImportMappings(int pVendorID)
        {
            // Mappings are scoped to one vendor.
            return await BelraBex.GRVImportMapping.LoadGRVImportMappings(pVendorID);
        }

        [HttpGet()]
        [Route("GetESDCategories")]
        public async Task<List<ESDCategory>> GetESDCategories()
        {
            // Unlike the two actions below, the categories are loaded through SdlInterfaces.
            return await BelraBex.SdlInterfaces.GetESDCategories();
        }

        [HttpGet()]
        [Route("GetESDItems")]
        public List<ESDItemStruct> GetESDItems()
        {
            // Always returns an empty list.
            return new List<ESDItemStruct>();
        }

        [HttpGet()]
        [Route("GetESDPurchases")]
        public List<ESDPurchaseStruct> GetESDPurchases()
        {
            // Always returns an empty purchase list.
            return new List<ESDPurchaseStruct>();
        }
    }
}
