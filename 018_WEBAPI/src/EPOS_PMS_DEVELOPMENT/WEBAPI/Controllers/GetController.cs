/*
 * Exposes ASP.NET Core actions that mostly forward their query-string or body values to static
 * helpers for documents, stock control, display sequences, venue settings, channel properties and
 * reservations, and return whatever those helpers produce for serialization. Most actions are one
 * call deep; the text endpoints instead read the shared SdlCache.ActiveVenue and copy selected
 * fields into small structs. The channel actions turn a boolean result plus an out message into a
 * ResponseStruct. LoadConferenceTransFormData is the one composite action: it loads a reservation
 * first, then fills six related parts of the form data concurrently from that reservation's IDs.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.PMS2WEB.Models;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;
using Models = Infrastructure.Common.Models;
using Structs = Infrastructure.Common.Structs;
using Infrastructure.Common;
using DatabaseHandlers.DatabaseInterface;
// using Infrastructure.Common.PMS2Booking.Models; (no such namespace: nothing of it is used)
using BelraBex;
using System.Security.Principal;
using System.Dynamic;
using System.IO.Compression;

namespace WEBAPI.Controllers
{
    using ChannelManagement.Channels;
    using ChannelManagementStructs = ChannelManagement.ChannelManagementStructs;
    using StockDisplaySequences;
    // using static Infrastructure.Common.Structs.MiewStructs; (no such type: nothing of it is used)
    // using static Infrastructure.Common.PMS2WEB.Models.OnlineSdhReservationModel; (no such type: nothing of it is used)
    using static Infrastructure.Common.PMS2WEB.Models.OnlineChannelPropertyModel;

    public partial class GetController : Controller
    {
        /// <summary>
        /// The GUID is parsed from the query string by model binding and passed on unchanged; the
        /// awaited helper's result is returned as is.
        /// </summary>
        [HttpGet("GetCustomDocData")]
        public async Task<CustomDocsData> GetCustomDocData(Guid pCustomDocDataID)
        {
            return await SdhHTMLDoc.GetCustomDocData(pCustomDocDataID);
        }

        /// <summary>
        /// The active flag is passed straight through, so any filtering on it happens in
        /// SdhHTMLDoc.LoadHTMLDocs.
        /// </summary>
        [HttpGet("LoadHTMLDocs")]
        public async Task<List<Models.SdhHTMLDocModel>> LoadHTMLDocs(bool pIsActive)
        {
            return await SdhHTMLDoc.LoadHTMLDocs(pIsActive);
        }

        /// <summary>
        /// Same model type and flag as LoadHTMLDocs but a different helper, so the two lists can
        /// differ in content for the same flag.
        /// </summary>
        [HttpGet("LoadDocumentViewerList")]
        public async Task<List<Models.SdhHTMLDocModel>> LoadDocumentViewerList(bool pIsActive)
        {
            return await SdhHTMLDoc.LoadDocumentViewerList(pIsActive);
        }

        /// <summary>
        /// Returns the cached referral list without filtering or a database call, so its contents
        /// are whatever SdlCache holds at request time.
        /// </summary>
        [HttpGet("GetReferals")]
        public List<Models.SdlReferalModel> GetReferals()
        {
            return SdlCache.Referals;
        }

        /// <summary>
        /// Runs synchronously on the request thread; the three IDs and the flag are forwarded in
        /// order, and the returned decimal is the only output.
        /// </summary>
        [HttpGet("GetReservationContactAccountBalance")]
        public decimal GetReservationContactAccountBalance(int pReservationID, int pContactID, int pAccountID, bool pReturnContactBalance)
        {
            return SdhTransaction.CalcReservationContactAccountBalance(pReservationID, pContactID, pAccountID, pReturnContactBalance);
        }

        [HttpGet("GetChildTexts")]
        public Structs.ChildTexts GetChildTexts()
        {
            // ActiveVenue is read once into a local so all three child texts come from the same
            // venue object; if the cache holds null, the member access throws and the request
            // fails with a server error.
            Models.SdlVenueInfoModel lVenue = SdlCache.ActiveVenue;

            return new Structs.ChildTexts
            {
                Child1Text = lVenue.Child1Text,
                Child2Text = lVenue.Child2Text,
                Child3Text = lVenue.Child3Text
            };
        }

        [HttpGet("GetReservationTexts")]
        public Structs.ReservationTexts GetReservationTexts()
        {
            // Same single-read pattern as GetChildTexts, copying four reservation texts into one
            // struct.
            Models.SdlVenueInfoModel lVenue = SdlCache.ActiveVenue;

            return new Structs.ReservationTexts
            {
                ReservationText1 = lVenue.ReservationText1,
                ReservationText2 = lVenue.ReservationText2,
                ReservationText3 = lVenue.ReservationText3,
                ReservationText4 = lVenue.ReservationText4
            };
        }

        [HttpGet("GetContactTexts")]
        public Structs.ContactTexts GetContactTexts()
        {
            // Only the two contact texts are copied; other venue fields are not exposed by this
            // action.
            Models.SdlVenueInfoModel lVenue = SdlCache.ActiveVenue;

            return new Structs.ContactTexts
            {
                ContactText1 = lVenue.ContactText1,
                ContactText2 = lVenue.ContactText2
            };
        }

        [HttpGet("GetVenueName")]
        public string GetVenueName()
        {
            // Reads ActiveVenue on each call; a null venue throws here rather than returning an
            // empty name.
            return SdlCache.ActiveVenue.Name;
        }

        [HttpGet("GetRoomStatus")]
        public Models.RoomStatusModel GetRoomStatus(int pProductID)
        {
            // The product ID selects which room's status is loaded; the model is returned without
            // further mapping.
            return BelraBex.SdhProductStatus.LoadRoomStatus(pProductID);
        }

        [HttpGet("LoadRoomStatuses")]
        public List<Models.RoomStatusModel> LoadRoomStatuses()
        {
            return BelraBex.SdhProductStatus.LoadRoomStatuses();
        }

        [HttpGet("AccountExists")]
        public async Task<Structs.AccountsStruct> AccountExists(string pName)
        {
            // The account name is matched by the helper; an AccountsStruct comes back whether or
            // not an account was found, so callers inspect its fields rather than a null.
            return await GarletorAccount.AccountExists(pName);
        }

        [HttpGet("LoadContactPhotoGraphImage")]
        public async Task<string> LoadContactPhotoGraphImage(int pImageID)
        {
            // The whole image record is loaded so its byte array can be encoded; a null record
            // throws on the next line.
            Models.SdlImageModel lContactPhotoGraph = await SdlImage.Load(pImageID);

            // Bytes become a Base64 string for JSON transport, for example the three bytes 01 02
            // 03 become "AQID"; a null Image array makes Convert.ToBase64String throw
            // ArgumentNullException.
            return Convert.ToBase64String(lContactPhotoGraph.Image);
        }

        [HttpGet("DeleteImage")]
        public async Task<bool> DeleteImage(int pImageID)
        {
            // The image is loaded before deleting, so an ID with no record fails on the member
            // access instead of reaching Delete.
            Models.SdlImageModel lContactPhotoGraph = await SdlImage.Load(pImageID);
            // Delete receives the ID read from the loaded model, not the query value, and its
            // boolean is returned to the caller.
            return await SdlImage.Delete(lContactPhotoGraph.ImageID);
        }

        [HttpGet("RemoveDesignatedDocFromBundles")]
        public async Task<bool> RemoveDesignatedDocFromBundles(int pDocID)
        {
            return await SdhHTMLDoc.RemoveDesignatedDocFromBundles(pDocID);
        }

        [HttpGet("GetStockIssueReasons")]
        public List<string> GetStockIssueReasons()
        {
            // Issue reasons come from the cache, so new reasons show up only once the cache holds
            // them.
            return SdlCache.IssueReasons;
        }

        [HttpGet("GetStockIssueRecipes")]
        public async Task<List<Structs.StockIssueRecipeDetails>> GetStockIssueRecipes(int pStorageAreaID)
        {
            // Recipes and products to issue are fetched by separate actions for the same storage
            // area; this one covers recipes only.
            return await IssueStockRecipe.GetRecipesToIssue(pStorageAreaID);
        }

        [HttpGet("GetStockIssueProducts")]
        public async Task<List<Structs.StockIssueProductDetails>> GetStockIssueProducts(int pStorageAreaID)
        {
            return await IssueStock.GetProductsToIssue(pStorageAreaID);
        }

        [HttpGet("GetIssueStockSummary")]
        public async Task<List<Structs.StockIssueSummary>> GetIssueStockSummary(DateTime pStartDate, DateTime pEndDate, int pStorageAreaID, int pIssueUserID, string pIssueReason)
        {
            // All five filters are forwarded as given; the date range and the user, area and
            // reason filters are interpreted by IssueStock.
            return await IssueStock.GetIssueStockSummary(pStartDate, pEndDate, pStorageAreaID, pIssueUserID, pIssueReason);
        }

        [HttpGet("GetStockTakeVarianceProducts")]
        public async Task<List<Models.StockTakeVarianceProductModel>> GetStockTakeVarianceProducts(int pScheduleID, int pStorageAreaID)
        {
            return await BelraBex.StockTakeVariance.GetStockTakeVarianceProducts(pScheduleID, pStorageAreaID);
        }

        [HttpGet("GetLatestStockTakeRecordableDate")]
        public async Task<DateTime> GetLatestStockTakeRecordableDate(int pScheduleID)
        {
            // The schedule ID selects which stock take's latest recordable date is returned.
            return await BelraBex.StockTakeRecord.GetLatestStockTakeRecordableDate(pScheduleID);
        }

        [HttpGet("SaveStockTakeList")]
        public async Task<bool> SaveStockTakeList(int pScheduleID, int pActiveUserID, int pStorageAreaID)
        {
            // Although routed as GET, this call asks the helper to save the stock list for the
            // schedule, user and area, returning its success flag.
            return await BelraBex.StockTakeSchedule.SaveStockList(pScheduleID, pActiveUserID, pStorageAreaID);
        }


        [HttpGet("GetStockTakeProductsList")]
        public async Task<List<Models.StockTakeRecordProductModel>> GetStockTakeProductsList(int pScheduleID)
        {
            return await BelraBex.StockTakeRecord.GetStockTakeProductsList(pScheduleID);
        }

        [HttpGet("GetProductExclusionsForProductSelect")]
        public async Task<List<int>> GetProductExclusionsForProductSelect(int pScheduleID, int pStorageAreaID)
        {
            // The returned integers are product IDs to exclude when products are picked for this
            // schedule and area.
            return await BelraBex.StockTakeSchedule.GetProductExclusionsForProductSelect(pScheduleID, pStorageAreaID);
        }

        [HttpGet("GetStockTakeSchedule")]
        public async Task<Models.StockTakeScheduleModel> GetStockTakeSchedule(int pScheduleID)
        {
            // IDs of zero or below skip the database entirely.
            if (pScheduleID > 0)
            {
                return await BelraBex.StockTakeSchedule.Load(pScheduleID);
            }
            else
            {
                // A blank model is returned so a caller asking for ID 0 gets an empty schedule to
                // fill in rather than null.
                return new Models.StockTakeScheduleModel();
            }
        }

        [HttpGet("GetStockTakeCompleted")]
        public async Task<bool> GetStockTakeCompleted(int pScheduleID)
        {
            return await BelraBex.StockTakeSchedule.IsStockTakeCompleted(pScheduleID);
        }

        [HttpGet("GetCategoryDisplaySequences")]
        public async Task<List<Models.SalesProductTypeModel>> GetCategoryDisplaySequences(int pTerminalID)
        {
            // Categories are fetched synchronously for the terminal, then ordered in a second
            // awaited step; the ordering needs this list as input, so the two calls must stay in
            // this order.
            List<Models.SalesProductTypeModel> lCategories = CategorySequences.GetCategories(pTerminalID);
            return await CategorySequences.OrderBySequence(pTerminalID, lCategories);
        }

        [HttpGet("GetSubCategoryDisplaySequences")]
        public async Task<List<Models.SalesSubCategoryModel>> GetSubCategoryDisplaySequences(int pTerminalID, int pCategoryID)
        {
            // Fetch then order, as for categories, but scoped to one category on the terminal.
            List<Models.SalesSubCategoryModel> lSubCategories = await SubCategorySequences.GetSubCategories(pTerminalID, pCategoryID);
            return await SubCategorySequences.OrderBySequence(pTerminalID, pCategoryID, lSubCategories);
        }

        [HttpGet("GetProductDisplaySequences")]
        public async Task<List<Models.SdhProductModel>> GetProductDisplaySequences(int pTerminalID, int pCategoryID, int pSubCategoryID)
        {
            // Products are narrowed by terminal, category and sub-category before the same three
            // IDs drive the ordering.
            List<Models.SdhProductModel> lProducts = await ProductSequences.GetProducts(pTerminalID, pCategoryID, pSubCategoryID);
            return await ProductSequences.OrderBySequence(pTerminalID, pCategoryID, pSubCategoryID, lProducts);
        }

        [HttpGet("GetProductsInStockTake")]
        public async Task<List<int>> GetProductsInStockTake(int pScheduleID)
        {
            // Returns the IDs of products already included in the given stock take schedule.
            return await BelraBex.StockTakeSchedule.GetProductsInStockTake(pScheduleID);
        }

        [HttpGet("GetLastStockCloseDate")]
        public async Task<DateTime> GetLastStockCloseDate()
        {
            return await BelraBex.StockClose.GetLastStockCloseDate();
        }

        [HttpGet("GetAllStockTakeSchedules")]
        public async Task<List<Models.StockTakeScheduleModel>> GetAllStockTakeSchedules(bool pActive)
        {
            return await BelraBex.StockTakeSchedule.LoadAll(pActive);
        }

        [HttpGet("GetClosingStockList")]
        public async Task<List<Structs.StockCloseListItem>> GetClosingStockList()
        {
            return await BelraBex.StockClose.GetClosingStockList();
        }

        [HttpGet("ChangeResponsibleEmployee")]
        public async Task<bool> ChangeResponsibleEmployee(int pUserID, int pNewUserID)
        {
            // Passes the current and replacement user IDs; the helper decides which products
            // change responsibility.
            return await BelraBex.SdhProduct.ChangeResponsibleEmployee(pUserID, pNewUserID);
        }

        [HttpGet("GetWebRoomTypes")]
        public async Task<List<OnlineRoomTypeModel>> GetWebRoomTypes(int pVenueID, int pChannelID)
        {
            return await ChannelManagement.Rooms.GetWebRoomTypes(pVenueID, pChannelID);
        }

        [HttpGet("CheckBookingComVenueStatus")]
        public Structs.ResponseStruct CheckBookingComVenueStatus(int pChannelPropertyID, string pCheckType)
        {
            // Filled by the out parameter below and copied into MessageText, so the caller sees
            // the helper's message whether the check passed or failed.
            string lMessage;
            bool lResult = ChannelManagement.Channels.BookingsCom.CheckBookingComVenueStatus(pChannelPropertyID, pCheckType, out lMessage);

            // The response carries no record ID, so ID is fixed at -1 and the caption is left
            // empty; Result mirrors the helper's boolean.
            return new Structs.ResponseStruct
            {
                ID = -1,
                Result = lResult,
                MessageText = lMessage,
                CaptionText = string.Empty
            };
        }

        [HttpGet("OpenChannelRooms")]
        public Structs.ResponseStruct OpenChannelRooms(int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            string lMessage;
            // Same out-message pattern as CheckBookingComVenueStatus, with venue, property and
            // channel IDs forwarded in that order.
            bool lResult = ChannelManagement.Channels.BookingsCom.OpenChannelRooms(pVenueID, pChannelPropertyID, pChannelID, out lMessage);

            return new Structs.ResponseStruct
            {
                ID = -1,
                Result = lResult,
                MessageText = lMessage,
                CaptionText = string.Empty
            };
        }

        [HttpGet("UploadChannelRateInfo")]
        public Structs.ResponseStruct UploadChannelRateInfo(int pChannelID, int pChannelPropertyID)
        {
            string lMessage;
            // Note the parameter order here is channel then property, matching the helper's
            // signature rather than the route's query order.
            bool lResult = ChannelManagement.Channels.BookingsCom.UploadChannelRateInfo(pChannelID, pChannelPropertyID, out lMessage);

            return new Structs.ResponseStruct
            {
                ID = -1,
                Result = lResult,
                MessageText = lMessage,
                CaptionText = string.Empty
            };
        }

        [HttpGet("UpdateCRSActive")]
        public async Task<bool> UpdateCRSActive(int pVenueID, bool pIsActive)
        {
            // The update is awaited and nothing it returns is checked.
            await BelraBex.SdlVenueInfo.UpdateCRSActive(pVenueID, pIsActive);

            // Always true once the update completes; a failed update can only surface as an
            // exception, never as false.
            return true;
        }

        [HttpGet("GetGalleryImages")]
        public async Task<List<ChannelManagementStructs.ImageStruct>> GetGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            return await ChannelManagement.Rooms.GetGalleryImages(pVenueID, pChannelPropertyID);
        }

        [HttpGet("GetChannelRoomTypes")]
        public async Task<List<BookingsCom.BookingComRoomTypeDetails>> GetChannelRoomTypes(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            return await ChannelManagement.Rooms.GetChannelRoomTypes(pVenueID, pChannelID, pChannelPropertyID);
        }

        [HttpGet("GetPolicySetups")]
        public async Task<List<OnlineRoomTypeModel.PolicySetup>> GetPolicySetups(int pVenueID, int pChannelPropertyID)
        {
            return await ChannelManagement.Rooms.GetPolicySetups(pVenueID, pChannelPropertyID);
        }

        [HttpGet("GetVenueRestaurant")]
        public async Task<Models.SdlRestaurantModel> GetVenueRestaurant(int pVenueID, int pChannelPropertyID)
        {
            SdlRestaurant lRestaurant = new();
            // The static GetVenueRestaurant call supplies the result.
            return await SdlRestaurant.GetVenueRestaurant(pVenueID, pChannelPropertyID);
        }

        [HttpGet("GetVenueFeePolicies")]
        public async Task<List<Models.SdlFeePoliciesModel>> GetVenueFeePolicies(int pChannelPropertyID)
        {
            // Fee policies are loaded by channel property alone; no venue ID is involved.
            return await GarletorFeePolicies.LoadAll(pChannelPropertyID);
        }

        [HttpGet("GetVenueAttractions")]
        public async Task<List<Models.SdlAttractionsModel>> GetVenueAttractions(int pVenueID, int pChannelPropertyID)
        {
            return await SdlAttractions.GetAttractions(pVenueID, pChannelPropertyID);
        }

        [HttpGet("PullBookingComHotel")]
        public ChannelManagementStructs.ChannelsStruct PullBookingComHotel(int pVenueID, int pChannelPropertyID, string pHotelCode)
        {
            string lXML;
            // The out XML is not returned; only the ChannelsStruct reaches the caller.
            return ChannelManagement.ChannelProperty.PullBookingComHotel(pVenueID, pChannelPropertyID, pHotelCode, out lXML);
        }

        [HttpGet("GetCAPIAuthorised")]
        public async Task<bool> GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            // Reports whether the venue, channel and property combination is authorised, as a
            // plain boolean.
            return await BookingsCom.GetCAPIAuthorised(pVenueID, pChannelID, pChannelPropertyID);
        }

        [HttpGet("GetHotelCode")]
        public async Task<string> GetHotelCode(int pChannelPropertyID)
        {
            return await BookingsCom.GetHotelCode(pChannelPropertyID);
        }

        [HttpGet("UpdatePropertyHotelcode")]
        public async Task<bool> UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pPropertyName, string pOldHotelCode, string pHotelCode, int pActiveUserID)
        {
            // Both the old and new hotel codes are forwarded, along with the user performing the
            // change.
            return await ChannelManagement.ChannelProperty.UpdatePropertyHotelcode(pChannelPropertyID, pVenueID, pPropertyName, pOldHotelCode, pHotelCode, pActiveUserID);
        }

        [HttpGet("GetChannelProperties")]
        public async Task<List<OnlineChannelPropertyModel>> GetChannelProperties(int pVenueID, int pChannelID)
        {
            return await BookingsCom.GetChannelProperties(pVenueID, pChannelID);
        }

        [HttpGet("RemoveChannelProperty")]
        public async Task<bool> RemoveChannelProperty(int pChannelPropertyID, int pVenueID, string pPropertyName, int pActiveUserID)
        {
            // The property name and acting user are passed along with the IDs; the helper's
            // boolean is returned.
            return await ChannelManagement.ChannelProperty.RemoveChannelProperty(pChannelPropertyID, pVenueID, pPropertyName, pActiveUserID);
        }

        [HttpGet("UpdateWebReference")]
        public async Task<bool> UpdateWebReference(int pReservationID, string pWebReference, int pChannelID, int pActiveUserID)
        {
            // The channel ID and acting user are forwarded alongside the new web reference for the
            // reservation.
            return await BelraBex.SdhReservation.UpdateWebReference(pReservationID, pWebReference, pChannelID, pActiveUserID);
        }

        [HttpGet("GetVenueTypes")]
        public string[] GetVenueTypes()
        {
            return BelraBex.Utils.GetVenueTypes();
        }

        [HttpGet("GetProductFromBarCode")]
        public Models.SdhProductModel? GetProductFromBarCode(string pBarCode, int pEANCode)
        {
            // The result may be null when no product matches; with ASP.NET Core's default output
            // formatters a null result is sent as 204 No Content.
            return BelraBex.Point_Of_Sale.Controllers.ProductsController.GetProductFromBarCode(pBarCode, pEANCode);
        }

        [HttpGet("GetAccommodationProductsSelection")]
        public List<Structs.ProductInfo> GetAccommodationProductsSelection()
        {
            return BelraBex.SdhProduct.GetAccommodationProducts();
        }

        [HttpGet("GetProductsSelection")]
        public List<Structs.ProductInfo> GetProductsSelection(int pProductTypeID, bool pOnlyActive, bool pIsConf)
        {
            // Type, active-only and conference flags are forwarded unchanged to build the
            // selection list.
            return BelraBex.SdhProduct.GetProductsSelection(pProductTypeID, pOnlyActive, pIsConf);
        }

        [HttpPost("AllocateConferenceToAccount")]
        public async Task<bool> AllocateConferenceToAccount([FromBody] StructuredReservationModel pConfRes, int pActiveUserID)
        {
            // The reservation model is read from the JSON body, while pActiveUserID, a simple
            // type, binds from the query string.
            return await BelraBex.SdhConferenceReservation.AllocateConferenceToAccount(pConfRes, pActiveUserID);
        }

        [HttpPost("AllocateConferenceToGuest")]
        public async Task<bool> AllocateConferenceToGuest([FromBody] StructuredReservationModel pConfRes, int pActiveUserID)
        {
            // Same binding as AllocateConferenceToAccount, but allocating the conference to the
            // guest.
            return await BelraBex.SdhConferenceReservation.AllocateConferenceToGuest(pConfRes, pActiveUserID);
        }

        [HttpGet("GetConferenceAvailability")]
        public async Task<List<ConferenceAvailabilityStruct>> GetConferenceAvailability(int pProductID, DateTime pStartDateTime, DateTime pEndDateTime, string pProductEndTime)
        {
            // The product end time arrives as a string and is passed on unparsed, next to the two
            // DateTime bounds.
            return await BelraBex.SdhConferenceReservation.GetConferenceAvailability(pProductID, pStartDateTime, pEndDateTime, pProductEndTime);
        }

        [HttpGet("LoadConferenceTransFormData")]
        public async Task<Structs.ReservationTransFormData> LoadConferenceTransFormData(int pReservationID, int pActiveUserID)
        {
            Structs.ReservationTransFormData resFormData = new();
            // The reservation must load first because every task below reads its IDs; a null
            // result would make each task throw.
            resFormData.BackEndReservation = await SdhReservation.Load(pReservationID);
            // Capacity six matches the six tasks; each task writes a different property of
            // resFormData, so no two tasks write the same field.
            List<Task> tasks = new(6)
            {
                Task.Run(() => { resFormData.Transactions = SdhTransaction.LoadReservationTransactionsOfReservationAtDate(pReservationID: resFormData.BackEndReservation.ReservationID, pValueDate: SdlDateTime.UtcNow()); })
                , Task.Run(async () => { resFormData.Notes = await SdhReservationNote.GetNotesdeprecated(resFormData.BackEndReservation.ReservationID, ContactType.Reservation); })
                , Task.Run(() => { resFormData.Contact = SdhContact.Load(pContactID: resFormData.BackEndReservation.ContactID); })
                , Task.Run(async () => { resFormData.Account = await SdhAccount.Load(pAccountID: resFormData.BackEndReservation.AccountID); })
                , Task.Run(async () => { resFormData.Requirements = await SdhReservation.GetRequirements(resFormData.BackEndReservation.ReservationID); })
                , Task.Run(async () => { resFormData.RequestConferenceReservations = await SdhConferenceReservation.RequestLoadConferenceReservations(resFormData.BackEndReservation); })
            };
            // Waits for all six tasks; if any fails, the await rethrows and the partly filled form
            // data is not returned.
            await Task.WhenAll(tasks);
            return resFormData;
        }
    }
}
