/*
 * Exposes a set of HTTP GET routes on the partial GetController, most of which pass their query
 * parameters straight to static methods on other controllers and handlers and return the result
 * unchanged. A few build their answer here: RoomCount rejects non-positive IDs itself,
 * GetPMSReservationStatuses maps the cached status list, and the two reservation form-data loaders
 * load one reservation and then fill the rest of their model in parallel tasks. The slip-queue and
 * cash-drawer routes log any exception against the active venue from SdlCache and then rethrow it.
 * Several routes also read SdlCache for the active venue ID or cached lists, and no route depends
 * on another being called first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Logging;
// using Logging.Interfaces; (the namespace stands nowhere and nothing of it is used here)
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using BelraBex;
// using BelraBex.DatabaseSchema; (the namespace stands nowhere and nothing of it is used here)
using WEBAPI.Controllers;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using BelraBex.Point_Of_Sale.Controllers;
using Infrastructure.Common.Utilities;
using BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers;
// using Global.BLL; (no such namespace: nothing of it is used)
using static BelraBex.SdhReservation;
// using BelraBex.Droid; (the namespace stands nowhere and nothing of it is used here)
using BelraBex.Point_Of_Sale.Controllers.Slip_Controllers;
using BelraBex.Point_Of_Sale.Models;
using Infrastructure.Common.IntegrationsAPI.Models;
using WEBAPI.Attributes;
using ChannelManagement;

namespace WEBAPI.Controllers
{
    /// <summary>
    /// Controller for handling GET HTTP requests related to WebAPI operations.
    /// </summary>
    public partial class GetController : Controller
    {
        /// <summary>
        /// Returns the delivery texts from DeliveryController for the given delivery ID, awaited
        /// and passed through as they are.
        /// </summary>
        [HttpGet("GetPreviousDeliveryTexts")]
        public async Task<List<string>> GetPreviousDeliveryTexts(int pDeliveryID)
        {
            return await DeliveryController.GetPreviousDeliveryTexts(pDeliveryID);
        }

        /// <summary>
        /// Both IDs are passed to TakeoutContactController.GetTakeOutContact, and its model is
        /// returned as it comes back.
        /// </summary>
        [HttpGet("GetPOSTakeOutContact")]
        public async Task<POSTakeoutContactModel> GetPOSTakeOutContact(int pContactID, int pOnlineOrderID)
        {
            return await TakeoutContactController.GetTakeOutContact(pContactID, pOnlineOrderID);
        }

        /// <summary>
        /// Runs synchronously, with no parameters, and returns the denomination list from
        /// CashDenominationsController.
        /// </summary>
        [HttpGet("GetAllCashDenominations")]
        public List<SdlCashDenominationsModel> GetAllCashDenominations()
        {
            return CashDenominationsController.GetAllCashDenominations();
        }

        /// <summary>
        /// The next four routes all delegate to EmployeeAccountsController, and each returns its
        /// boolean result without further checks.
        /// </summary>
        [HttpGet("AllowEmployeeAccount")]
        public async Task<bool> AllowEmployeeAccount(int pUserID)
        {
            return await EmployeeAccountsController.AllowEmployeeAccount(pUserID);
        }

        [HttpGet("IsStaffAcc")]
        public async Task<bool> IsStaffAcc(int pAccountID)
        {
            return await EmployeeAccountsController.IsStaffAcc(pAccountID);
        }

        [HttpGet("ApplyStaffAmountToTable")]
        public async Task<bool> ApplyStaffAmountToTable(int pPOSTabID, int pActiveUserID)
        {
            return await EmployeeAccountsController.ApplyStaffAmountToTable(pPOSTabID, pActiveUserID);
        }

        /// <summary>
        /// The route name and the method called differ: this calls AllocateTableToAccount, passing
        /// the tab, the account, the name and the acting user in that order.
        /// </summary>
        [HttpGet("AllocatePOSTableToEmployeeAccount")]
        public async Task<bool> AllocatePOSTableToEmployeeAccount(int pPOSTabID, int pAccountID, string pName, int pActiveUserID)
        {
            return await EmployeeAccountsController.AllocateTableToAccount(pPOSTabID, pAccountID, pName, pActiveUserID);
        }



        /// <summary>
        /// The two table routes return TablesController's answers for the given tab ID without
        /// further checks.
        /// </summary>
        [HttpGet("POSTableHasTransactions")]
        public async Task<bool> POSTableHasTransactions(int pPOSTabID)
        {
            return await TablesController.HasTransactions(pPOSTabID);
        }

        [HttpGet("POSTableMayClose")]
        public async Task<bool> POSTableMayClose(int pPosTabID)
        {
            return await TablesController.MayCloseTable(pPosTabID);
        }

        /// <summary>
        /// Synchronous and takes no filter, so the caller gets whatever
        /// ModifiersController.GetModifierOptions returns.
        /// </summary>
        [HttpGet("GetModifierOptions")]
        public List<SellingOptionsModel> GetModifierOptions()
        {
            return ModifiersController.GetModifierOptions();
        }

        /// <summary>
        /// pInclInActive is passed on as given, so whether inactive rules are included is decided
        /// by ModifiersRulesController.
        /// </summary>
        [HttpGet("GetValidModifierRules")]
        public async Task<List<SdlModifierRulesModel>> GetValidModifierRules(int pProductID, bool pInclInActive)
        {
            return await ModifiersRulesController.GetValidModifierRules(pProductID, pInclInActive);
        }

        /// <summary>
        /// Returns the exclusion structs from ProductsController for one recipe ID.
        /// </summary>
        [HttpGet("LoadRecipeExclusionsList")]
        public async Task<List<RecipeExclusionsStruct>> LoadRecipeExclusionsList(int pRecipeID)
        {
            return await ProductsController.LoadRecipeExclusionsList(pRecipeID);
        }

        /// <summary>
        /// Goes through RateRulesController, while GetAllPOSRateRules below takes the same
        /// parameters but calls SdlPOSRateRules.LoadAll directly.
        /// </summary>
        [HttpGet("LoadAllPOSRateRules")]
        public async Task<List<SdlPOSRateRulesModel>> LoadAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            return await RateRulesController.LoadAllPOSRateRules(pInclInActive, pTerminalNo);
        }

        /// <summary>
        /// Calls LoadAll with the fixed leading arguments -1 and true, followed by the caller's
        /// inactive flag and terminal number.
        /// </summary>
        [HttpGet("GetAllPOSRateRules")]
        public async Task<List<SdlPOSRateRulesModel>> GetAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            return await SdlPOSRateRules.LoadAll(-1, true, pInclInActive, pTerminalNo);
        }

        /// <summary>
        /// Returns the integer from InvoicesController.CreateDebtorInvoice for the tab, user and
        /// account given.
        /// </summary>
        [HttpGet("CreateDebtorInvoice")]
        public async Task<int> CreateDebtorInvoice(int pPosTabID, int pActiveUserID, int pAccountID)
        {
            return await InvoicesController.CreateDebtorInvoice(pPosTabID, pActiveUserID, pAccountID);
        }

        /// <summary>
        /// Takes no parameters and returns the tag-info list from ReservationsController.
        /// </summary>
        [HttpGet("LoadInHouseReservationsForPOS")]
        public async Task<List<ReserTagInfo>> LoadInHouseReservationsForPOS()
        {
            return await ReservationsController.LoadInHouseReservationsForPOS();
        }

        /// <summary>
        /// Looks up the room name by reservation ID through ReservationsController.GetRoomName.
        /// </summary>
        [HttpGet("GetPOSTableRoomName")]
        public async Task<string> GetPOSTableRoomName(int pReservationID)
        {
            return await ReservationsController.GetRoomName(pReservationID);
        }

        /// <summary>
        /// All three IDs go to ProductsController.GetReservationsUnProcessedProducts in the same
        /// order.
        /// </summary>
        [HttpGet("GetReservationsUnProcessedProducts")]
        public async Task<List<ReservationProductDetails>> GetReservationsUnProcessedProducts(int pReservationID, int pAccountID, int pContactID)
        {
            return await ProductsController.GetReservationsUnProcessedProducts(pReservationID, pAccountID, pContactID);
        }

        #region RemoteReservations

        /// <summary>
        /// The remote-reservation routes below are synchronous and read their state through
        /// RemoteReservationsWrapper, VenueController or a new controller instance.
        /// </summary>
        [HttpGet("RemoteResIsActive")]
        public bool RemoteResIsActive()
        {
            return RemoteReservationsWrapper.GetResIsActive();
        }

        [HttpGet("GetPOSRemoteReservationsSetup")]
        public POSRemoteRes GetPOSRemoteReservationsSetup()
        {
            return VenueController.GetPOSRemoteResSetup();
        }

        /// <summary>
        /// Creates a fresh LordaliaRemoteReservationsController on each request and returns its
        /// in-house guest list.
        /// </summary>
        [HttpGet("RemoteResGetLordaliaInHouseGuests")]
        public List<POSRemoteResInHouseGuests> RemoteResGetLordaliaInHouseGuests()
        {
            LordaliaRemoteReservationsController c = new();
            return c.GetInHouseGuests();
        }

        /// <summary>
        /// Works like the Lordalia route, but the guest list comes from the generic
        /// GetInHouseGuests call typed to POSNightsBridgeInHouseRoom.
        /// </summary>
        [HttpGet("RemoteResGetNightsBridgeInHouseGuests")]
        public List<POSNightsBridgeInHouseRoom> RemoteResGetNightsBridgeInHouseGuests()
        {
            NightsBridgeRemoteReservationsController c = new();
            return c.GetInHouseGuests<POSNightsBridgeInHouseRoom>();
        }

        /// <summary>
        /// Returns the enum value from RemoteReservationsWrapper without mapping it.
        /// </summary>
        [HttpGet("GetResTypeEnum")]
        public RemoteResTypeEnum GetResTypeEnum()
        {
            return RemoteReservationsWrapper.GetResTypeEnum();
        }

        #endregion

        /// <summary>
        /// The receipt string and user ID go to SdhTransaction, and its ResponseStruct is returned
        /// unchanged.
        /// </summary>
        [HttpGet("ReverseReceiptTransactions")]
        public async Task<ResponseStruct> ReverseReceiptTransactions(string pReceipt, int pUserID)
        {
            return await SdhTransaction.ReverseReceiptTransactions(pReceipt, pUserID);
        }

        /// <summary>
        /// pFloatAmount is a decimal bound from the query string and passed to UsersController with
        /// the user ID.
        /// </summary>
        [HttpGet("UpdateUserFloat")]
        public async Task<bool> UpdateUserFloat(decimal pFloatAmount, int pUserID)
        {
            return await UsersController.UpdateUserFloat(pFloatAmount, pUserID);
        }

        /// <summary>
        /// Creates a new LordaliaRemoteReservationsController each time and returns its balance for
        /// the account ID.
        /// </summary>
        [HttpGet("GetPosRemoteAccountBalance")]
        public decimal GetPosRemoteAccountBalance(int pAccID)
        {
            LordaliaRemoteReservationsController c = new();
            return c.GetRemoteAccountBalance(pAccID);
        }

        /// <summary>
        /// Both dates are bound from the query string and handed to PayoutsController.GetPayouts
        /// without range checks here.
        /// </summary>
        [HttpGet("GetPOSPayouts")]
        public async Task<List<POSPayoutModel>> GetPOSPayouts(DateTime pStartDate, DateTime pEndDate)
        {
            return await PayoutsController.GetPayouts(pStartDate, pEndDate);
        }

        /// <summary>
        /// Returns the payout reason list with no filter applied here.
        /// </summary>
        [HttpGet("GetPayoutReasons")]
        public async Task<List<SdlPayoutReasonModel>> GetPayoutReasons()
        {
            return await PayoutReasonsController.GetPayoutReasons();
        }

        /// <summary>
        /// Waits for the update to finish before replying; a failure surfaces as an exception, not
        /// as false.
        /// </summary>
        [HttpGet("UpdatePOSPrinted")]
        public async Task<bool> UpdatePOSPrinted(int pPOSTabID)
        {
            await TransactionsController.UpdatePOSPrinted(pPOSTabID);

            // Reached only after the awaited update completes, so true just means no exception was
            // thrown.
            return true;
        }

        /// <summary>
        /// Returns the slip queue items, and an exception from the queue read is logged before
        /// being rethrown.
        /// </summary>
        [HttpGet("GetPrintingQueue")]
        public async Task<List<QueueItemController>> GetPrintingQueue()
        {
            try
            {
                return await SlipQueueController.GetPrintingQueue();
            }
            catch (Exception lEx)
            {
                // Logs against the cached active venue ID with the generic web-services log type,
                // _mURL and the exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WebServicesGeneric, _mURL, lEx);
                // The bare throw keeps the original stack trace, so the caller still receives the
                // failure after it is logged.
                throw;
            }
        }

        /// <summary>
        /// Uses the same log-and-rethrow handling as GetPrintingQueue, but reads from
        /// SlipQueueDisplayController.
        /// </summary>
        [HttpGet("GetPrintingQueueDisplay")]
        public async Task<List<POSSlipQueueDisplayModel>> GetPrintingQueueDisplay()
        {
            try
            {
                return await SlipQueueDisplayController.GetPrintingQueueDisplay();
            }
            catch (Exception lEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WebServicesGeneric, _mURL, lEx);
                throw;
            }
        }

        /// <summary>
        /// Picks a cash-drawer handler from the hosting mode, and any exception from either path is
        /// logged and rethrown.
        /// </summary>
        [HttpGet("ProcessPOSCashDrawerRequest")]
        public async Task<bool> ProcessPOSCashDrawerRequest(int pUserID, int pPosTerminalID)
        {
            try
            {
                // Only when the app is neither hosted nor hosted by a client does the request go
                // to the standalone printing handler; otherwise it falls through.
                if (!Methods.IsHosted() && !Methods.IsHostedByClient())
                {
                    return await StandalonePrintingController.ProcessStandaloneCashDrawers(pUserID, pPosTerminalID);
                }
                // Reached when either hosting check returns true, so hosted setups use
                // CashDrawerController.Process.
                return await CashDrawerController.Process(pUserID, pPosTerminalID);
            }
            catch (Exception lEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WebServicesGeneric, _mURL, lEx);
                throw;
            }
        }

        /// <summary>
        /// Synchronous pass-through of the payment type list.
        /// </summary>
        [HttpGet("GetPOSPaymentTypes")]
        public List<SdlPaymentTypeModel> GetPOSPaymentTypes()
        {
            return PaymentTypesController.GetPOSPaymentTypes();
        }

        /// <summary>
        /// Synchronous pass-through of the expense type list.
        /// </summary>
        [HttpGet("GetAllPOSExpenseTypes")]
        public List<SdlExpenseTypeModel> GetAllPOSExpenseTypes()
        {
            return ExpenseTypesController.GetAllPOSExpenseTypes();
        }
       
        /// <summary>
        /// Returns the string from TableSetup.CheckDeviceDetailExists for the given ID, name and
        /// provider number.
        /// </summary>
        [HttpGet("CheckDeviceDetailExists")]
        public async Task<string> CheckDeviceDetailExists(string pID, string pName, int pProvider)
        {
            return await TableSetup.CheckDeviceDetailExists(pID, pName, pProvider);
        }
        /// <summary>
        /// Returns TableSetup's boolean for the given provider number.
        /// </summary>
        [HttpGet("DeactivateAllDevicesExceptProvider")]
        public async Task<bool> DeactivateAllDevicesExceptProvider(int pProvider)
        {
            return await TableSetup.DeactivateAllDevicesExceptProvider(pProvider);
        }

        #region Open Api actions

        /// <summary>
        /// Builds a Rooms object for the cached active venue and requested channel, then asks it
        /// for availability using the caller's pVenueID and filters.
        /// </summary>
        [HttpGet("RoomRateAvailability")]
        public async Task<List<OpenAPIRoomRateAvailability>> RoomRateAvailability(int pVenueID, DateTime pStartDate, DateTime pEndDate, int pRoomTypeID, int pAgentID, int pRateNameID, int pChannelID)
        {
            // The constructor takes the active venue from SdlCache, while pVenueID is passed
            // separately to RoomRateAvailability.
            ChannelManagement.Rooms lRoom = new ChannelManagement.Rooms(SdlCache.ActiveVenue.VenueID, pChannelID);

            return await lRoom.RoomRateAvailability(pVenueID, pStartDate, pEndDate, pRoomTypeID, pAgentID, pRateNameID);
        }

        /// <summary>
        /// Passes only the start and end dates to GetPMSAvailability; the Rooms object is built
        /// from the active venue and pChannelID.
        /// </summary>
        [HttpGet("GetPMSAvailability")]
        public async Task<List<PMSAvailability>> GetPMSAvailability(DateTime pStartDate, DateTime pEndDate, int pProductTypeID, int pChannelID)
        {
            ChannelManagement.Rooms lRoom = new ChannelManagement.Rooms(SdlCache.ActiveVenue.VenueID, pChannelID);

            return await lRoom.GetPMSAvailability(pStartDate, pEndDate);
        }

        /// <summary>
        /// Rejects non-positive room type IDs here instead of querying, and returns a marker
        /// result.
        /// </summary>
        [HttpGet("RoomCount")]
        public async Task<OpenAPIRoomsTotal> RoomCount(int pRoomTypeID)
        {
            OpenAPIRoomsTotal lRoomCount = new OpenAPIRoomsTotal();
            // For example, pRoomTypeID 0 or -3 returns TotalRooms -1 with the name "Invalid
            // RoomTypeID", and SdhProduct is never called.
            if (pRoomTypeID <= 0)
            {
                lRoomCount.RoomTypeName = "Invalid RoomTypeID";
                lRoomCount.TotalRooms = -1;
                return lRoomCount;
            }
            // Reached only when pRoomTypeID is at least 1.
            return await SdhProduct.GetRoomCount(pRoomTypeID);
        }

        /// <summary>
        /// Maps the cached reservation statuses to the open API model and keeps only the active
        /// ones.
        /// </summary>
        [HttpGet("GetPMSReservationStatuses")]
        public List<OpenAPIReservationStatusModel> GetPMSReservationStatuses()
        {
            List<OpenAPIReservationStatusModel> lLstTypes = new List<OpenAPIReservationStatusModel>();
            // Reads the list from SdlCache instead of querying, so the result reflects the current
            // cache contents.
            List<SdlReservationStatusModel> lInternalLst = SdlCache.ReservationStatuses;
            foreach (SdlReservationStatusModel lStat in lInternalLst)
            {
                if (lStat.IsActive)
                {
                    // The code is trimmed but the description is copied as it is, so a cached code
                    // "CI  " is returned as "CI".
                    lLstTypes.Add(new OpenAPIReservationStatusModel() { ReservationStatusID = lStat.ReservationStatusID, Code = lStat.Code.Trim(), Description = lStat.Description });
                }
            }
            return lLstTypes;
        }

        /// <summary>
        /// Same Rooms setup as the other open API routes, and reservations are listed between the
        /// two dates.
        /// </summary>
        [HttpGet("ListReservationsInPeriod")]
        public async Task<List<ReservationModel>> ListReservationsInPeriod(DateTime pStartDate, DateTime pEndDate, int pChannelID)
        {
            ChannelManagement.Rooms lRoom = new ChannelManagement.Rooms(SdlCache.ActiveVenue.VenueID, pChannelID);

            return await lRoom.ListReservationsInPeriod(pStartDate, pEndDate);
        }

        #endregion Open Api actions

        #region Public methods

        /// <summary>
        /// Returns GarletorCommunication's data for the sent date and category ID.
        /// </summary>
        [HttpGet("LoadCommunicationData")]
        public async Task<List<CommunicationModel>> LoadCommunicationData(DateTime pSentDate, int pCategoryID)
        {
            return await GarletorCommunication.LoadCommunicationData(pSentDate, pCategoryID);
        }

        /// <summary>
        /// Returns the LIRSInvoicePack that SdhInvoice builds for the given date and time.
        /// </summary>
        [HttpGet("GetLIRSInvoices")]
        public async Task<LIRSInvoicePack> GetLIRSInvoices(DateTime pDateTime)
        {
            return await SdhInvoice.GetLIRSInvoices(pDateTime);
        }

        /// <summary>
        /// Passes the verification code to SdhInvoice and returns its boolean.
        /// </summary>
        [HttpGet("VerifyLIRSInvoicesReceived")]
        public async Task<bool> VerifyLIRSInvoicesReceived(string pVerificationCode)
        {
            return await SdhInvoice.VerifyLIRSInvoicesReceived(pVerificationCode);
        }

        #endregion

        #region Test endpoint

        /// <summary>
        /// Returns true without reading any data, so a reply only shows that the app answers
        /// requests.
        /// </summary>
        [HttpGet("IsRunning")]
        // Need to set IsRunning as AllowAnonymous, as it is used to test IIS website configured status.
        [AllowAnonymous]
        public bool IsRunning()
        {
            return true;
        }

        #endregion Test endpoint

        #region Reports

        
        /// <summary>
        /// Passes the departure date and acting user to SdhReservation.CheckOutPastReservations and
        /// returns its model.
        /// </summary>
        [HttpGet("CheckOutPastReservations")]
        public async Task<CheckedOutPastReservationsModel> CheckOutPastReservations(DateTime pDateDepart, int pActiveUserID)
        {
            return await SdhReservation.CheckOutPastReservations(pDateDepart, pActiveUserID);
        }

        /// <summary>
        /// The flag comes first, then the product ID, as GarletorOnlineOrderingProduct expects.
        /// </summary>
        [HttpGet("DeactivateOnlineOrderingProduct")]
        public async Task<bool> DeactivateOnlineOrderingProduct(bool pDeactivate, int pOnlineOrderingProductID)
        {
            return await GarletorOnlineOrderingProduct.DeactivateOnlineOrderingProduct(pDeactivate, pOnlineOrderingProductID);
        }

        /// <summary>
        /// Loads one reservation first and then fills the rest of the summary model in parallel
        /// tasks before returning it.
        /// </summary>
        [HttpGet("LoadReservationSummaryFormData")]
        public async Task<ReservationSummaryFormData> LoadReservationSummaryFormData(int pReservationID)
        {
            ReservationSummaryFormData lResFormData = new ReservationSummaryFormData();
            // Awaited before any task is created, because every task below reads from
            // lResFormData.Reservation.
            lResFormData.Reservation = await SdhReservation.Load(pReservationID);

            // Each Task.Run starts right away on the thread pool, so the tasks run alongside each
            // other and the list only holds them for the wait below.
            List<Task> lTasks = new()
            {
                Task.Run(() => {
                    // Load all info for CurContacts
                    if (lResFormData.Reservation.Contacts != null && lResFormData.Reservation.Contacts.Count > 0)
                    {
                        // Contacts is assigned only when the reservation has at least one contact;
                        // otherwise this task leaves it untouched.
                        lResFormData.Contacts = new();
                        foreach (SdlContactModel lCurContact in lResFormData.Reservation.Contacts)
                        {
                            // Only contacts with an account get a summary entry, with the balance
                            // worked out for this reservation and that contact.
                            if (lCurContact.HaveAccount)
                            {
                                lResFormData.Contacts.Add(new ReservationContactSummary
                                {
                                    Contact = lCurContact,
                                    Balance = SdhTransaction.CalcReservationContactAccountBalance(lResFormData.Reservation.ReservationID, lCurContact.ContactID)
                                });
                            }
                        }
                        // Empties the reservation's own contact list once the summaries are built,
                        // so contacts are returned only through lResFormData.Contacts and those
                        // without an account are not returned at all.
                        lResFormData.Reservation.Contacts.Clear();
                    }
                }),

                Task.Run(() => { lResFormData.ResTexts1 = SdlCache.MarketCategories.Where(R => R.IsActive).ToList(); }),
                Task.Run(() => { lResFormData.ResTexts3 = SdlCache.ReservationText3s.Where(R => R.IsActive).ToList(); }),
                Task.Run(() => { 
                    // Loads the room status for the reservation's product ID, including when that
                    // ID is zero or negative.
                    lResFormData.RoomStatus = SdhProductStatus.LoadRoomStatus(lResFormData.Reservation.ProductID);
                    // With no product assigned, the status colours are set to a black background
                    // and white text.
                    if (lResFormData.Reservation.ProductID <= 0)
                    {
                        lResFormData.RoomStatus.ProductStatusBackColor = "rgb(0, 0, 0)";
                        lResFormData.RoomStatus.ProductStatusForeColor = "rgb(255, 255, 255)";
                    }
                }),

                Task.Run(async () => {
                    // An OtherAccID of zero or less gives the placeholder "< Guest >"; otherwise
                    // the account name is fetched.
                    lResFormData.BookedByName = lResFormData.Reservation.OtherAccID <= 0 ?
                    "< Guest >" : await GarletorAccount.GetName(lResFormData.Reservation.OtherAccID);
                    if (lResFormData.Reservation.AgentID == lResFormData.Reservation.OtherAccID)
                    {
                        lResFormData.PaymentResponsibilityName = lResFormData.BookedByName;
                    }

                }),

                Task.Run(async () => {
                    // An AgentID of zero or less gives "< Guest >" here; otherwise the agent
                    // account's name is fetched.
                    lResFormData.PaymentResponsibilityName = lResFormData.Reservation.AgentID <= 0 ?
                    "< Guest >" : await GarletorAccount.GetName(lResFormData.Reservation.AgentID);
                    if (lResFormData.Reservation.OtherAccID == lResFormData.Reservation.AgentID)
                    {
                        lResFormData.BookedByName = lResFormData.PaymentResponsibilityName;
                    }

                }),

                Task.Run(() => { lResFormData.RateName = SdhRateName.GetRateName(lResFormData.Reservation.RateNameID); }),
                Task.Run(() => { lResFormData.ReservationStatusses = SdlCache.ReservationStatuses; })
            };

            // Waits for all the tasks, and if any task throws, this await rethrows its exception
            // and the model is not returned.
            await Task.WhenAll(lTasks);
            return lResFormData;
        }

        /// <summary>
        /// Loads the transaction form model in the same pattern: one reservation load, then
        /// parallel tasks that fill the other properties.
        /// </summary>
        [HttpGet("LoadReservationTransFormData")]
        public async Task<ReservationTransFormData> LoadReservationTransFormData(int pReservationID, int pActiveUserID)
        {
            ReservationTransFormData lResFormData = new ReservationTransFormData();
            // Uses the three-argument Load overload with both extra arguments null, and it must
            // finish first since every task reads BackEndReservation.
            lResFormData.BackEndReservation = await SdhReservation.Load(pReservationID, null, null);

            List<Task> lTasks = new List<Task>()
            {
                Task.Run(() => {
                    // Same contact handling as the summary loader, but the balance uses
                    // pReservationID directly instead of the loaded reservation's ID.
                    if (lResFormData.BackEndReservation.Contacts != null && lResFormData.BackEndReservation.Contacts.Count > 0)
                    {
                        lResFormData.Contacts = new();
                        foreach (SdlContactModel lCurContact in lResFormData.BackEndReservation.Contacts)
                        {
                            if (lCurContact.HaveAccount)
                            {
                                lResFormData.Contacts.Add(new ReservationContactSummary
                                {
                                    Contact = lCurContact,
                                    Balance = SdhTransaction.CalcReservationContactAccountBalance(pReservationID, lCurContact.ContactID)
                                });
                            }
                        }
                        // Clears the contacts from BackEndReservation after the account-holding
                        // ones are copied into lResFormData.Contacts.
                        lResFormData.BackEndReservation.Contacts.Clear();
                    }
                }),

                Task.Run(async () => {
                    lResFormData.BookedByName = lResFormData.BackEndReservation.OtherAccID <= 0 ?
                    "< Guest >" : await GarletorAccount.GetName(lResFormData.BackEndReservation.OtherAccID);
                    if (lResFormData.BackEndReservation.AgentID == lResFormData.BackEndReservation.OtherAccID)
                    {
                        lResFormData.PaymentResponsibilityName = lResFormData.BookedByName;
                    }

                }),

                Task.Run(async () => {
                    lResFormData.PaymentResponsibilityName = lResFormData.BackEndReservation.AgentID <= 0 ?
                    "< Guest >" : await GarletorAccount.GetName(lResFormData.BackEndReservation.AgentID);
                    if (lResFormData.BackEndReservation.OtherAccID == lResFormData.BackEndReservation.AgentID)
                    {
                        lResFormData.BookedByName = lResFormData.PaymentResponsibilityName;
                    }

                }),

                Task.Run(() => 
                {
                    // Unlike the summary loader, this version does not replace the status colours
                    // when ProductID is zero or less.
                    lResFormData.RoomStatus = SdhProductStatus.LoadRoomStatus(lResFormData.BackEndReservation.ProductID);
                }),

                Task.Run(async () => {
                        // Queries the general-ledger total by the requested reservation ID,
                        // without waiting on the loaded reservation.
                        lResFormData.TransInGeneralLedger = await SdhReservation.GetTotalTransInGeneralLedger(pReservationID);
                }),

                Task.Run(async () => {
                    // Combines the balances of the agent and the other account taken from the
                    // loaded reservation.
                    lResFormData.CombinedResidueBalance = await SdhAccount.CalcCombinedBalance(lResFormData.BackEndReservation.AgentID, lResFormData.BackEndReservation.OtherAccID);
                })
            };

            // Returns only after all six tasks finish, and a failure in any of them is rethrown
            // here.
            await Task.WhenAll(lTasks);

            return lResFormData;
        }

        #endregion

    }
}
