/*
 * These are HTTP GET endpoints on the controller, and most of them await one backend helper and
 * return its result unchanged. The two reservation form endpoints load a reservation and the group
 * master reservation it points to through GroupReservationFolio. They then fill the rest of a form
 * object from several tasks that run together, and await all of those tasks before returning.
 * Other endpoints filter cached lookup lists from SdlCache, base64-encode a venue image, or
 * resubmit an invoice and reload it.
 */
using ChannelManagement.Channels;
using Google.Authenticator;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.PMS2WEB.Models.OnlineRoomModel;
using Infrastructure.Common.Structs;
using Logging;
// using TorteBex.ApiReports; (the namespace stands nowhere and nothing of it is used here)
using BelraBex;
using BelraBex.ESD;
// using BelraBex.Gladerie; (the namespace stands nowhere and nothing of it is used here)
using BelraBex.Point_Of_Sale.Controllers;
// using BelraBex.Lordalia; (no such namespace: nothing of it is used)
// using BelraBex.SvcApi; (the namespace stands nowhere and nothing of it is used here)
// using BelraBex.SvcApi.Structs; (the namespace stands nowhere and nothing of it is used here)
using WEBAPI.Attributes;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
    // [Route("LordaliaServer/WEB")] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [ApiController, ReloadCache] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    public partial class GetController : Controller
    {
        #region [Functions]
        #region [Misc]

        /// <summary>
        /// Builds the group details form. Each parallel task writes a different property of the
        /// same ResFormData object.
        /// </summary>
        [HttpGet, Route("LoadReservationGroupDetailsFormData")]
        public async Task<ReservationGroupDetailsFormData> LoadReservationGroupDetailsFormData(int pReservationID)
        {
            ReservationGroupDetailsFormData ResFormData = new();

            // The reservation is awaited before the tasks start because the first two tasks read
            // its GroupReservationFolio.
            ResFormData.BackEndReservation = await SdhReservation.Load(pReservationID);

            // Task.WhenAll below waits for all five tasks before the object is returned. An
            // exception thrown inside any task comes out of that await.
            List<Task> tasks =
            [
                Task.Run(async () =>
                {
                    ResFormData.BackEndMasterReservation = await SdhReservation.Load(ResFormData.BackEndReservation.GroupReservationFolio);
                }),
                Task.Run(async () =>
                {
                    ResFormData.Rooms = 0;
                    ResFormData.Adults = 0;
                    ResFormData.Child1 = 0;
                    ResFormData.Child2 = 0;
                    ResFormData.Child3 = 0;

                    // If GetGroupResers returns null, an empty list is used instead, so the loop
                    // is skipped and every total stays 0.
                    var resList = await SdhGroupReservation.GetGroupResers(ResFormData.BackEndReservation.GroupReservationFolio) ?? [];

                    foreach (var ResSummary in resList)
                    {
                        ResFormData.Adults += ResSummary.Adults;
                        ResFormData.Child1 += ResSummary.Child1;
                        ResFormData.Child2 += ResSummary.Child2;
                        ResFormData.Child3 += ResSummary.Child3;
                    }
                    // Rooms is the number of group reservation summaries. For example, three
                    // summaries with 2, 2 and 1 adults give Rooms 3 and Adults 5.
                    ResFormData.Rooms = resList.Count;
                }),
                Task.Run(() =>
                {
                    // Only active reasons are kept, while Referals below is assigned the cached
                    // list as it stands, with no filter.
                    ResFormData.ReservationReasons = SdlCache.ReservationReasons.Where(R => R.IsActive).ToList();
                }),
                Task.Run(() =>
                {
                    ResFormData.Referals = SdlCache.Referals;
                }),
                Task.Run(() =>
                {
                    ResFormData.IntTourOps = GetAccountTypes(AccountTypeConsts.TourAndTravelOperatorInternal);
                })
            ];

            await Task.WhenAll(tasks);

            return ResFormData;
        }

        /// <summary>
        /// Builds the rooming form. Both reservations are loaded in sequence before the tasks
        /// start, because every task reads BackEndMasterReservation.
        /// </summary>
        [HttpGet, Route("LoadReservationGroupRoomingFormData")]
        public async Task<ReservationGroupRoomingFormData> LoadReservationGroupRoomingFormData(int pReservationID, int pActiveUserID)
        {
            ReservationGroupRoomingFormData ResFormData = new();

            ResFormData.BackEndReservation = await SdhReservation.Load(pReservationID);
            // The master reservation is found by loading the group folio number as a reservation
            // ID.
            ResFormData.BackEndMasterReservation = await SdhReservation.Load(ResFormData.BackEndReservation.GroupReservationFolio);

            List<Task> tasks =
            [
                Task.Run(async () =>
                {
                    // Finds which user, if any, holds the master reservation.
                    int UserHoldingID = await SdlOpenReservations.GetUserID(ResFormData.BackEndMasterReservation.ReservationID, ResFormData.BackEndMasterReservation.GroupReservationFolio, pActiveUserID);
                    ResFormData.UserHoldingID = UserHoldingID;

                    // IsHeld is only set when no user ID above zero is returned. When a holder is
                    // found, only the holder's name is filled in and IsHeld keeps its default.
                    if (ResFormData.UserHoldingID > 0)
                    {
                        ResFormData.UserHoldingName = SdlUser.GetUserFirstLastName(ResFormData.UserHoldingID);
                    }
                    else
                    {
                        bool IsHeld = await SdlOpenReservations.ReservationExist(ResFormData.BackEndMasterReservation, ResFormData.UserHoldingID, false, pActiveUserID);

                        ResFormData.IsHeld = IsHeld;
                    }
                }),
                Task.Run(async () =>
                {
                    // Checks the lock through the master's conference reservation ID, not the ID
                    // of the reservation that was requested.
                    bool DatesLocked = await SdhReservation.IsDatesLockedFromConferences(ResFormData.BackEndMasterReservation.ConfResID);
                    ResFormData.DatesLocked = DatesLocked;
                }),
                Task.Run(() =>
                {
                    // Only active market categories are offered as ReservationText1 choices. The
                    // next task does the same for ReservationText3 entries.
                    ResFormData.ActiveReservationText1Items = SdlCache.MarketCategories.Where(R => R.IsActive).ToList();
                }),
                Task.Run(() =>
                {
                    ResFormData.ActiveReservationText3Items = SdlCache.ReservationText3s.Where(R => R.IsActive).ToList();
                }),
                Task.Run(async () =>
                {
                    // The rooming list is keyed by the group folio, so it covers the whole group.
                    List<RoomingListDataStruct> RoomingListData = await SdhGroupReservation.GetRoomingListData(ResFormData.BackEndMasterReservation.GroupReservationFolio);

                    ResFormData.RoomingListData = RoomingListData;
                })
            ];

            await Task.WhenAll(tasks);

            return ResFormData;
        }

        [HttpGet, Route("GetAllocatableResContactsInfo")]
        public async Task<List<ResInfo>> GetAllocatableResContactsInfo(int pResID, bool pIsGroup, bool pIsConf)
        {
            var ResContactsInfo = await SdhGroupReservation.GetAllocatableResContactsInfo(pResID, pIsGroup, pIsConf);

            return ResContactsInfo;
        }

        [HttpGet, Route("GetOwnerRoomList")]
        public async Task<List<SdhProductModel.OwnerRoomListResponse>> GetOwnerRoomList(int pOwnerID)
        {
            string? error;
            // The helper's list is returned unchanged, with no filtering or paging here.
            var OwnerRoomList = await SdhProduct.GetOwnerRoomList(pOwnerID);

            return OwnerRoomList;
        }

        [HttpGet, Route("GetUnownedRoomList")]
        public async Task<List<SdhProductModel.UnownedRoomListResponse>> GetUnownedRoomList()
        {
            string? error;
            var UnownedRoomList = await SdhProduct.GetUnownedRoomList();

            return UnownedRoomList;
        }

        [HttpGet, Route("GetVenueThemeBackgroundImage")]
        public async Task<VenueThemeBackgroundImageStruct> GetVenueThemeBackgroundImage()
        {
            // With no active venue, the ID falls back to -1.
            int ThemeBackgroundImageID = SdlCache.ActiveVenue?.ThemeBackgroundImageID ?? -1;

            VenueThemeBackgroundImageStruct Struct;

            // Both checks must pass. A venue whose ThemeBackgroundImageID is 0 or negative gets
            // the fallback response.
            if ((SdlCache.ActiveVenue != null) && (ThemeBackgroundImageID > 0))
            {
                Struct = new VenueThemeBackgroundImageStruct();
                Struct.ImageID = ThemeBackgroundImageID;

                // The stored image bytes are sent as base64 text. For example, the bytes 01 02 03
                // become "AQID".
                var RawImage = await SdlImage.Load(SdlCache.ActiveVenue.ThemeBackgroundImageID);
                Struct.Base64String = Convert.ToBase64String(RawImage.Image);
            }
            else
            {
                // An ImageID of -1 with a null Base64String tells the caller that there is no
                // image.
                Struct = new VenueThemeBackgroundImageStruct
                {
                    ImageID = -1,
                    Base64String = null
                };
            }

            return Struct;
        }

        [HttpGet, Route("GetGroupPreCheckInGuests")]
        public async Task<List<GroupPreCheckInGuest>> GetGroupPreCheckInGuests(int pReservationID)
        {
            // Passes the reservation ID straight to the group reservation helper and returns its
            // guest list.
            List<GroupPreCheckInGuest> guestsStruct = await BelraBex.SdhGroupReservation.GetGroupPreCheckInGuests(pReservationID);

            return guestsStruct;
        }
        #endregion

        #region [ChannelManagement]
        #region [Lordalia]
        [HttpGet, Route("LoadTheme")]
        public async Task<VenueTheme> LoadTheme(int pChannelID)
        {
            // Loads the theme for the given channel ID.
            VenueTheme Theme = await ChannelManagement.Channels.Lordalia.LoadTheme(pChannelID);

            return Theme;
        }

        #endregion

        #region [ICal]
        [HttpGet, Route("GetICalendarRooms")]
        public async Task<List<ICalenderRoomDtoStruct>> GetICalendarRooms()
        {
            // Returns every iCalendar room from the channel helper.
            List<ICalenderRoomDtoStruct> Rooms = await ChannelManagement.Channels.ICalendar.GetICalendarRooms();

            return Rooms;
        }

        [HttpGet, Route("GetICalendarRoomByProductID")]
        public async Task<ICalenderRoomDtoStruct> GetICalendarRoomByProductID(int pProductID)
        {
            // Looks up the room by product ID rather than by room ID.
            ICalenderRoomDtoStruct Room = await ChannelManagement.Channels.ICalendar.GetICalendarRoomByProductID(pProductID);

            return Room;
        }

        [HttpGet, Route("GetICalendarFeedByID")]
        public async Task<ICalendarFeedDtoStruct> GetICalendarFeedByID(int pICalendarFeedID)
        {
            ICalendarFeedDtoStruct Feed = await ChannelManagement.Channels.ICalendar.GetFeedByID(pICalendarFeedID);

            return Feed;
        }

        [HttpGet, Route("DeleteICalendarFeedByID")]
        public async Task<bool> DeleteICalendarFeedByID(int pICalendarFeedID)
        {
            // The deletion is reached through an HTTP GET route. The boolean from the helper is
            // returned as is.
            bool Deleted = await ChannelManagement.Channels.ICalendar.DeleteFeed(pICalendarFeedID);

            return Deleted;
        }

        [HttpGet, Route("UploadICalendarRooms")]
        public ResponseStruct UploadICalendarRooms(int pActiveUserID)
        {
            // Unlike its neighbours, this endpoint is synchronous and returns the helper's
            // ResponseStruct directly.
            ResponseStruct Upload = ChannelManagement.Channels.ICalendar.UploadRooms(pActiveUserID);

            return Upload;
        }

        [HttpGet, Route("MoveICalendarReservationFromStorageBox")]
        public async Task<ResponseStruct> MoveICalendarReservationFromStorageBox(int pReservationID, int pActiveUserID)
        {
            // Moves one reservation out of the storage box on behalf of the given user.
            ResponseStruct Response = await ChannelManagement.Channels.ICalendar.MoveICalendarReservationFromStorageBox(pReservationID, pActiveUserID);

            return Response;
        }
        #endregion
        #endregion

        #region [BelraBex]
        #region [Debtor]
        /// <summary>
        /// If the query string leaves out pIsConference, it is false, so statements are emailed for
        /// non-conference debtors.
        /// </summary>
        [HttpGet, Route("EmailAllStatements")]
        public async Task<ResponseStruct> EmailAllStatements(int pActiveUserID, bool pIsConference = false)
        {
            var Response = await SdhDebtors.EmailAllStatements(pActiveUserID, pIsConference);

            return Response;
        }
        #endregion

        #region [TableSetup]
        [HttpGet, Route("CheckDataTableForDuplicates")]
        public async Task<string?> CheckDataTableForDuplicates(TableType pTableType, int pSelectedOptionID, int pSecondarySelectedOptionID, int pItemID, string pValue)
        {
            // All five inputs go to the table setup check. Its nullable string result is returned
            // without change.
            var Result = await TableSetup.CheckDataTableForDuplicates(pTableType, pSelectedOptionID, pSecondarySelectedOptionID, pItemID, pValue);

            return Result;
        }
        #endregion

        #region [SdhLevies]
        [HttpGet, Route("GetRateNameLevies")]
        public async Task<List<RateNameLevyInfo>> GetRateNameLevies()
        {
            // Passes straight to the levies helper.
            var Result = await SdhLevies.GetRateNameLevies();

            return Result;
        }
        #endregion

        #region [Recipes]
        [HttpGet, Route("SaveAllRecipes")]
        public async Task<string?> SaveAllRecipes(int pActiveUserID)
        {
            // Recalculates recipe cost prices. Only Item1 of the returned tuple reaches the
            // caller, and the rest is dropped.
            var RecipeCostPrices = await Recipes.UpdateRecipesCostPrices(pActiveUserID);

            return RecipeCostPrices.Item1;
        }
        #endregion
        #endregion

        #region [ESD]
        [HttpGet, Route("ResubmitInvoiceToMalawiESD")]
        public async Task<SdhInvoiceModel?> ResubmitInvoiceToMalawiESD(int pInvoiceID, string pAuthorizationCode)
        {
            // The invoice is loaded first, so the resubmission call gets the stored invoice
            // together with the authorization code.
            var invoice = await SdhInvoice.Load(pInvoiceID);
            await BelraBex.ESD.Malawi.MalawiESD.ResubmitInvoiceWithAuthorizationCode(invoice, pAuthorizationCode);

            // The invoice is loaded again after resubmission, so the caller sees what is stored
            // now rather than the object that was passed in.
            var updateInvoice = await SdhInvoice.Load(pInvoiceID);

            return updateInvoice;
        }
        #endregion

        #region [POS Terminal]
        [HttpGet, Route("LoadAllProductTypesForTerminal")]
        public async Task<List<SalesProductTypeModel>> LoadAllProductTypesForTerminal(int pTerminalID)
        {
            var terminal = await SdhTerminal.Load(pTerminalID);
            // A category can appear in several category, storage and printer rows of the terminal.
            // Distinct collapses the repeats, so category IDs 4, 4 and 7 become 4 and 7.
            var productTypeIDs = terminal.CategoryStoragePrinterList.Select(c => c.CategoryID).Distinct().ToList();
            // The product types come from the cache in cache order, keeping those whose
            // SalesProductTypeID is in the terminal's category list.
            var productTypes = SdlCache.SalesProductTypes.Where(type => productTypeIDs.Contains(type.SalesProductTypeID)).ToList();

            return productTypes;
        }

        [HttpGet, Route("GetProductTypeTaxes")]
        public async Task<List<ProductTypeTaxInfo>> GetProductTypeTaxes()
        {
            // Returns the tax list for each product type from the taxes helper.
            var productTypeTaxes = await SdhTaxes.GetProductTypeTaxes();

            return productTypeTaxes;
        }

        [HttpGet, Route("TableHasNoESDLineItems")]
        public async Task<bool> TableHasNoESDLineItems(int pPosTabID)
        {
            // Delegates to the static check on the POS tables controller for the given tab.
            var tableHasNoESDList = await TablesController.TableHasNoESDLineItems(pPosTabID);

            return tableHasNoESDList;
        }

        [HttpGet, Route("GetTableInvoice")]
        public async Task<SdhInvoiceModel?> GetTableInvoice(int pPosTabID)
        {
            // Returns the tab's invoice from the tables controller. The result type allows null.
            var invoice = await TablesController.GetTableInvoice(pPosTabID);

            return invoice;
        }
        #endregion

        #endregion
    }
}
