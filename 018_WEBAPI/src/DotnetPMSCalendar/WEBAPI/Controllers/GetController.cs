using Microsoft.AspNetCore.Mvc;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WEBAPI.Attributes;
using System.Numerics;
using System.Linq;
// using Utilities; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Structs.Generics; (no such namespace: nothing of it is used)
using static Infrastructure.Common.Structs.ChannelManagement;
using DatabaseHandlers.DatabaseInterface;
using System.Data.SqlTypes;
using System.Web;

using System.Dynamic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Cors;
using Microsoft.Extensions.Primitives;
using System.Reflection.Metadata;
using BelraBex;
using System.Security.Policy;
using ChannelManagement;
using ChannelManagement.Channels;
using static ChannelManagement.Rates;
// using ChannelManagement.Agents; (no such namespace: nothing of it is used)
using static Infrastructure.Common.PMS2WEB.Models.OnlineRoomTypeModel;
using static Infrastructure.Common.PMS2WEB.Models.OnlineRoomModel;
using static ChannelManagement.Channels.Lordalia;
using ChannelManagement.OnlinePortal;
// using ChannelManagement.RateRules; (no such namespace: RateRules is ChannelManagement.Rates.RateRules)

namespace WEBAPI.Controllers
{
    // [Route("LordaliaServer/WEB")] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [ApiController] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [ReloadCache] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    public partial class GetController : Controller
    {
        [HttpGet("LoadConfSearchFormData")]
        public async Task<ConferenceSearchFormData> LoadConfSearchFormData()
        {
            ConferenceSearchFormData searchFormData = new();
            List<Task> tasks =
            [
                Task.Run(() => searchFormData.Users = SdlCache.Users),
                Task.Run(() => searchFormData.ConferenceTypes = SdlCache.ConferenceTypes),
                Task.Run(() => searchFormData.Accounts = SdlCache.Accounts),
                Task.Run(() => searchFormData.ReservationStatuses = SdlCache.ReservationStatuses)
            ];
            await Task.WhenAll(tasks);
            return searchFormData;
        }
        
        [HttpGet("LoadConferenceMenuItems")]
        public async Task<List<ComboStruct>> LoadConferenceMenuItems()
        {
            return await SdhConferenceSetup.LoadConferenceMenuItems();
        }

        [HttpGet("LoadAllConferenceSetups")]
        public async Task<List<ConferenceSetupData>> LoadAllConferenceSetups(int pConferenceID, int pProductID, int pReservationID)
        {
            return await SdhConferenceSetup.LoadAllConferenceSetups(pConferenceID, pProductID, pReservationID);
        }

        [HttpGet("LoadConferenceTransactions")]
        public async Task<List<SdhTransactionModel>> LoadConferenceTransactions(int pConfResID)
        {
            List<SdhTransactionModel> confTrans = await SdhTransaction.GetConfTrans(pConfResID);

            return SdhConferenceReservation.GetTransForConfOnly(confTrans, pConfResID);
        }

        [HttpGet("AutoChargeConference")]
        public async Task<ConferenceTransactionsResponseStruct> AutoChargeConference(int pConfResID, int pActiveUserID, string pActiveTerminalID, DateTime pOriginalDateArrival)
        {
            return await SdhConferenceReservation.AutoChargeConference(pConfResID, pActiveUserID, pActiveTerminalID, pOriginalDateArrival);
        }

        [HttpGet("GetConferenceMasterAccommodation")]
        public async Task<SdhReservationModel> GetConferenceMasterAccommodation(int pConfID)
        {
            return await SdhConferenceReservation.GetConfMasterAccom(pConfID);
        }

        [HttpGet("ConferenceIsInvoiced")]
        public async Task<bool> ConferenceIsInvoiced(int pConfReservationID)
        {
            return await SdhConferenceReservation.ConferenceIsInvoiced(pConfReservationID);
        }

        [HttpGet("LoadConferenceBookingData")]
        public async Task<List<ConferenceVenuesStruct>> LoadConferenceBookingData(int pConfReservationID, bool pIsVenue)
        {
            return await SdhConferenceReservation.LoadConferenceBookingData(pConfReservationID, pIsVenue);
            
        }

        [HttpGet("LoadConfAccomVenuesFormData")]
        public async Task<ConferenceVenuesFormData> LoadConfAccomVenuesFormData()
        {
            ConferenceVenuesFormData resFormData = new();
            var products = SdlCache.Products;
            var rates = SdlCache.RateNames;
            var productTypes = SdlCache.ProductTypes;
            var venue = SdlCache.ActiveVenue;

            List<Task> tasks =
            [
                Task.Run(async () => resFormData.ConferenceProductInfo = await SdhProduct.GetConferenceProductInfo()),
                Task.Run(() => resFormData.Rooms = [.. products.Where(P => P.IsActive && productTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Room && PT.ProductTypeID == P.ProductTypeID))]),
                Task.Run(() => resFormData.Venues = [.. products.Where(P => P.IsActive && productTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Venue && PT.ProductTypeID == P.ProductTypeID))]),
                Task.Run(async () => resFormData.ChannelManagementCommData = await SdlCache.GetChannelManagementComms())
            ];
            
            await Task.WhenAll(tasks);
            return resFormData;
        }

        [HttpGet("LoadConferenceRooms")]
        public List<SdhProductModel> LoadConferenceRooms()
        {
            return [.. SdlCache.Products.Where(P => P.IsActive && SdlCache.ProductTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Room && PT.ProductTypeID == P.ProductTypeID))];
        }

        [HttpGet("LoadConfAccommodationRooms")]
        public List<SdhProductModel> LoadConfAccommodationRooms()
        {
            List<SdhProductModel> products = [.. SdlCache.Products.Where(P => P.IsActive && SdlCache.ProductTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Accommodation && PT.ProductTypeID == P.ProductTypeID))];
            return products;
        }

        [HttpGet("GetNonAccommodationProducts")]
        public List<ProductInfo> GetNonAccommodationProducts(bool pOnlyCanBeSold)
        {
            return SdhProduct.GetNonAccommodationProducts(pOnlyCanBeSold);
        }

        [HttpGet("GetOwnWebsiteSpecialProducts")]
        public List<ProductInfo> GetOwnWebsiteSpecialProducts()
        {
            return SdhProduct.GetOwnWebsiteSpecialProducts();
        }


        [HttpGet("GetCasualSaleOptions")]
        public async Task<List<CasualSaleOption>> GetCasualSaleOptions(CasualSalesType pType)
        {
            return await CasualSales.GetCasualSalesOptions(pType);
        }

        [HttpGet("GetCalendarRoomDisplayRate")]
        public async Task<List<RoomDisplayRate>> GetCalendarRoomDisplayRate(DateTime pDate, int pProductTypeID)
        {
            return await CalendarClass.GetRoomDisplayRate(pDate, pProductTypeID);
        }

        [HttpGet("GetLordaliaChannelAgents")]
        public async Task<List<OnlineAgentModel>> GetLordaliaChannelAgents(int pVenueID, int pChannelID)
        {
            return await ChannelManagement.Channels.Lordalia.GetAgents(pVenueID, pChannelID);
        }

        [HttpGet("LoadLordaliaChannelData")]
        public async Task<LordaliaChannelLoadStruct> LoadLordaliaChannelInfo(string pIncludes, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            string[] models = pIncludes.Split(",");
            LordaliaChannelLoadStruct load = new()
            {
                OnlinePortalOnlineAgentAccounts = await OnlinePortal.GetAllOnlineAgentAccounts(),
                OnlinePortalLocalAgentAccounts = await GarletorAccount.OnlinePortalGetLocalAccounts(false)
            };

            List<Task> tasks = [];

            if (models.Contains("AllOnlinePortalLocalAgentAccounts"))
            {
                tasks.Add(Task.Run(async () => load.AllOnlinePortalLocalAgentAccounts = await GarletorAccount.OnlinePortalGetLocalAccounts(false)));
            }

            if (models.Contains("VenuesMappedAgentAccounts"))
            {
                tasks.Add(Task.Run(async () => load.VenuesMappedAgentAccounts = await SdlCache.GetAllChannelMappings()));
            }

            if (models.Contains("ApiInterfaceDetails"))
            {
                tasks.Add(Task.Run(() => load.ApiInterfaceDetails = GarletorAccount.GetOnlinePortalInterface()));
            }

            if (models.Contains("VenueChannel"))
            {
                tasks.Add(Task.Run(async () =>
                {
                    bool isLordalia = pChannelID == PMS2WEBCommon.LORDALIA_CHANNEL_ID;
                    load.ChannelInfo = new VenueChannelInfo()
                    {
                        VenueName = isLordalia ? SdlCache.ActiveVenue.Name : await OnlinePortal.GetVenueName(isLordalia, pVenueID),
                        ChannelInfo = OnlinePortal.GetChannelInfo(pChannelID)
                    };
                }));
            }

            if (models.Contains("ChannelRoomTypes"))
            {
                tasks.Add(Task.Run(async () => load.ChannelRoomTypes = await ChannelManagement.Channels.Lordalia.GetRoomTypes(pVenueID, pChannelID)));
            }

            if (models.Contains("ChannelRooms"))
            {
                tasks.Add(Task.Run(async () =>
                {
                    Rooms rms = new(pVenueID, pChannelID, pChannelPropertyID);
                    load.ChannelRooms = await rms.GetChannelRooms();
                }));
            }

            await Task.WhenAll(tasks);
            return load;
        }

        [HttpGet("GetCalendarRoomTypeAvailability")]
        public async Task<List<CalendarRoomTypeAvailability>> GetCalendarRoomTypeAvailability(DateTime pStartDate, DateTime pEndDate)
        {
            return await CalendarClass.GetAvailability(pStartDate, pEndDate);
        }

        [HttpGet("SetConfirmationDocumentSent")]
        public async Task<bool> SetConfirmationDocumentSent(int pReservationID, bool pSent)
        {
            await ReservationDocuments.SetConfirmationSent(pReservationID, pSent);
            return true;
        }

        [HttpGet("GetInHouseReservations")]
        public async Task<List<ReservationInfo>> GetInHouseReservations(int pChannelID)
        {
            if (pChannelID > 0)
            {
                Rooms rooms = new(SdlCache.ActiveVenue.VenueID, pChannelID);
                List<ChannelRooms> chRooms = await rooms.GetChannelRoomsLinkedToChannel();

                List<int> sdlIDs = [.. chRooms.Select(R => R.ProductID)];

                return await SdhReservation.GetReservationInfos((int)ReservationStatusConsts.InHouse, SqlDateTime.MinValue.Value, sdlIDs);
            }
            else
            {
                return await SdhReservation.GetReservationInfos((int)ReservationStatusConsts.InHouse);
            }
        }

        [HttpGet("GetAllAllocations")]
        public async Task<List<AllocationModel>> GetAllAllocations(int pVenueID)
        {
            return await Allocation.GetAllAllocations(pVenueID);
        }

        [HttpGet("GetAllocatableRooms")]
        public async Task<List<AllocatableRoom>> GetAllocatableRooms(DateTime pFromDate, DateTime pToDate, int pVenueID)
        {
            return await Allocation.GetAllocatableRooms(pFromDate, pToDate, pVenueID);
        }

        [HttpGet("GetTempStorageReservations")]
        public async Task<List<CalendarTempStorageReservation>> GetTempStorageReservations(int pVenueID)
        {
            return await TempStorageClass.GetTempBookings(pVenueID);
        }

        [HttpGet("GetBlockableRooms")]
        public async Task<List<BlockableRoom>> GetBlockableRooms(DateTime pStartDate, DateTime pEndDate, ShAppTypes pCurrentApp, int pVenueID)
        {
            return await BlockedRoomsClass.GetBlockableRooms(pStartDate, pEndDate, pCurrentApp, pVenueID);
        }

        [HttpGet("GetBlockedRooms")]
        public async Task<List<BlockedReservation>> GetBlockedRooms(DateTime pStartDate, DateTime pEndDate, ShAppTypes pCurrentApp, int pVenueID)
        {
            return await BlockedRoomsClass.GetBlockedRooms(pStartDate, pEndDate, pCurrentApp, pVenueID);
        }

        [HttpGet("GetAllRoomTypeFacilities")]
        public async Task<List<OnlineRoomTypeFacility>> GetAllRoomTypeFacilities()
        {
            return await Rooms.GetAllRoomTypeFacilities();
        }

#if false // declared twice; the route is kept once, in BRIRENEX/WEBAPI/Controllers/GetController.cs
        [HttpGet("GetInternetRoomTypeDetails")]
        public async Task<ChannelManagement.ChannelManagementStructs.InternetRoomTypeDetails> GetInternetRoomTypeDetails(int pVenueID, int pProductTypeID)
        {
            return await Rooms.GetInternetRoomTypeDetails(pVenueID, pProductTypeID);
        }
#endif

        [HttpGet("GetUploadedRateRules")]
        public async Task<List<UploadedRateRule>> GetUploadedRateRules(int pProductTypeID, int pPublicRateID, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            return await Rates.GetUploadedRateRules(pProductTypeID, pPublicRateID, pVenueID, pChannelID, pChannelPropertyID);
        }

        [HttpGet("GetLordaliaChannelActiveSpecials")]
        public async Task<List<LordaliaActiveSpecial>> GetLordaliaChannelActiveSpecials(int pVenueID, int pChannelID)
        {
            return await ChannelManagement.Channels.Lordalia.GetActiveSpecials(pVenueID, pChannelID);
        }

        [HttpGet("GetAllLordaliaChannelSpecials")]
        public async Task<List<LordaliaSpecial>> GetAllLordaliaChannelSpecials(int pVenueID)
        {
            return await ChannelManagement.Channels.Lordalia.GetAllSpecials(pVenueID);
        }

        [HttpGet("GetLordaliaChannelImages")]
        public async Task<LordaliaChannelImages> GetLordaliaChannelImages(int pVenueID, int pChannelID)
        {
            return await ChannelManagement.Channels.Lordalia.GetImages(pVenueID, pChannelID);
        }

        [HttpGet("GetLordaliaChannelExtraProducts")]
        public async Task<List<ExtraProductDetails>> GetLordaliaChannelExtraProducts(int pVenueID)
        {
            return await ChannelManagement.Channels.Lordalia.GetExtraProducts(pVenueID);
        }

        [HttpGet("GetLordaliaChannelRoomTypes")]
        public async Task<List<RoomTypeDetails>> GetLordaliaChannelRoomTypes(int pVenueID, int pChannelID, bool pIncludeImages)
        {
            return await ChannelManagement.Channels.Lordalia.GetRoomTypes(pVenueID, pChannelID, pIncludeImages);
        }

        [HttpGet("GetChannelContractURL")]
        public string GetChannelContractURL(int pChannelID)
        {
            return VenueChannels.GetChannelContractURL(pChannelID);
        }

        [HttpGet("GetVenueChannelRates")]
        public List<RatesSetup> GetVenueChannelRates(int pVenueID, int pChannelID)
        {
            Rates rt = new(pVenueID, pChannelID);
            return rt.GetVenueChannelRates();
        }

        [HttpGet("GetChannelRateSelection")]
        public async Task<List<ComboStruct>> GetChannelRateSelection(int pVenueID, int pChannelID)
        {
            Rates rt = new(pVenueID, pChannelID);
            return await rt.GetChannelRateSelection();
        }

        [HttpGet("GetVenueChannelRooms")]
        public async Task<List<Infrastructure.Common.Structs.ChannelManagement.RoomsSetup>> GetVenueChannelRooms(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            Rooms rms = new(pVenueID, pChannelID, pChannelPropertyID);
            return await rms.GetVenueChannelRooms();
        }

        [HttpGet("GetChannelRoomRates")]
        public async Task<List<PolicySetup>> GetChannelRoomRates(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            Rooms rms = new(pVenueID, pChannelID, pChannelPropertyID);
            return await rms.GetChannelRoomRates();
        }

        [HttpGet("DeleteVenueInfoFromInternet")]
        public async Task<ResponseStruct> DeleteVenueInfoFromInternet(int pVenueID, int pActiveUserID)
        {
            Venue venue = new(pVenueID);
            return await venue.DeleteVenueInfoFromInternet(pActiveUserID);
        }
    }
}
