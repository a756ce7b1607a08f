/*
 * Exposes a set of HTTP POST actions on the partial PostController, most of which hand the request
 * straight to channel, venue, quote, reservation, transaction, allocation and blocked-room logic
 * in other classes. Async actions await the callee, so a callee exception surfaces in the ASP.NET
 * Core pipeline instead of being turned into a result. Synchronous actions get success as a bool
 * and a message through an out variable, then pack both into a ResponseStruct whose ID is -1, the
 * posted channel property ID, or an ID the callee returns. Several actions build a helper object
 * per request from venue or channel IDs before calling it. The controller keeps no state between
 * requests.
 */
using ChannelManagement;
using ChannelManagement.Channels;
// using ChannelManagement.ChannelManagementStructs; (ImageStruct here is Infrastructure.Common.PMS2WEB.Structs.ImageStruct; nothing else of it is used)
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.OnlinePortal;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using static Infrastructure.Common.Structs.ChannelManagement;
using Microsoft.AspNetCore.Mvc;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
// using static ChannelManagement.Channels.BookingsCom; (BookingComRoomTypeDetails here is Infrastructure.Common.PMS2WEB.Models.BookingComRoomTypeDetails)
using ResponseStruct = Infrastructure.Common.Structs.ResponseStruct; // ResponseStruct here is the action answer (ID, Result, MessageText), not the PMS2WEB reservation response

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {
        /// <summary>
        /// Forwards the room type details and the venue, channel property and channel IDs to
        /// BookingsCom.UploadChannelBedSetups in the order received, and returns its ResponseStruct
        /// untouched.
        /// </summary>
        [HttpPost("UploadChannelBedSetups")]
        public async Task<ResponseStruct> UploadChannelBedSetups(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            return await BookingsCom.UploadChannelBedSetups(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
        }

        /// <summary>
        /// Takes the same arguments as the bed setup upload but routes them to
        /// BookingsCom.UploadRoomTypes.
        /// </summary>
        [HttpPost("UploadChannelRoomTypes")]
        public async Task<ResponseStruct> UploadChannelRoomTypes(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            return await BookingsCom.UploadRoomTypes(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
        }
        /// <summary>
        /// Returns the room type details list from Rooms.GetChannelRoomTypes. The int list is
        /// passed through as the room type selection, after the venue, channel and channel property
        /// IDs.
        /// </summary>
        [HttpPost("GetChannelRoomTypeImages")]
        public async Task<List<BookingComRoomTypeDetails>> GetChannelRoomTypeImages(int pVenueID, int pChannelID, int pChannelPropertyID, List<int> pRoomTypes)
        {
            return await Rooms.GetChannelRoomTypes(pVenueID, pChannelID, pChannelPropertyID, pRoomTypes);
        }

        /// <summary>
        /// The third argument here is a product type ID, not the channel property ID the
        /// neighbouring BookingsCom uploads pass. It is forwarded in that position to
        /// UploadRoomTypeImages.
        /// </summary>
        [HttpPost("UploadChannelRoomTypesImages")]
        public async Task<ResponseStruct> UploadChannelRoomTypesImages(List<ImageStruct> pImages, int pVenueID, int pProductTypeID, int pChannelID)
        {
            return await BookingsCom.UploadRoomTypeImages(pImages, pVenueID, pProductTypeID, pChannelID);
        }

        [HttpPost("UploadGeneralSettings")]
        public async Task<ResponseStruct> UploadGeneralSettings(SdlVenueInfoModel pVenue, int pActiveUserID, int pChannelID)
        {
            return await ChannelManagement.Channels.Lordalia.UploadGeneralSettings(pVenue, pChannelID);
        }
        [HttpPost("UploadTheme")]
        public async Task<ResponseStruct> UploadTheme(VenueTheme pTheme, int pActiveUserID, int pChannelID)
        {
            return await ChannelManagement.Channels.Lordalia.UploadTheme(pTheme, pChannelID);
        }
        [HttpPost("UploadChannelVenueInfo")]
        public ResponseStruct UploadChannelVenueInfo(OnlineChannelPropertyModel pChannelProperty, string pGeneralFirstname, string pGeneralLastname, int pActiveUserID)
        {
            // pChannelProperty is passed by ref, so the callee can update it or replace the object
            // it refers to. The out message is always assigned by the call, whatever the bool
            // result.
            bool lRes = ChannelProperty.UploadChannelVenueInfo(ref pChannelProperty, pGeneralFirstname, pGeneralLastname, null, pActiveUserID, out var lMessageText);
            // CaptionText is read after the call, so it holds the HotelCode of whatever object
            // pChannelProperty refers to once the callee returns. ID is fixed at -1 rather than
            // taken from the model.
            return new ResponseStruct() { ID = -1, Result = lRes, MessageText = lMessageText, CaptionText = pChannelProperty.HotelCode };
        }
        [HttpPost("UploadPolicySetups")]
        public ResponseStruct UploadPolicySetups(List<OnlineRoomTypeModel.PolicySetup> pPolicies, bool pToBookingCom, int pVenueID, int pChannelPropertyID)
        {
            // The response echoes the posted channel property ID. For example, posting channel
            // property 17 yields ID 17 whether Result is true or false.
            bool lRes = ChannelManagement.Rooms.UploadPolicySetups(pPolicies, pToBookingCom, pVenueID, pChannelPropertyID, out var lMessageText);
            return new ResponseStruct() { ID = pChannelPropertyID, Result = lRes, MessageText = lMessageText };
        }

        [HttpPost("UploadBookingsComGalleryImages")]
        public ResponseStruct UploadBookingsComGalleryImages(List<ImageStruct> pImages, int pVenueID, int pChannelPropertyID, bool pUploadToBookingCom, int pActiveUserID)
        {
            // Argument order differs from the action signature: pActiveUserID goes before
            // pUploadToBookingCom, matching the callee. The two cannot be swapped unnoticed, since
            // one is int and the other bool.
            bool lRes = BookingsCom.UploadGalleryImages(pImages, pVenueID, pChannelPropertyID, pActiveUserID, pUploadToBookingCom, out var lMessageText);
            return new ResponseStruct() { ID = pChannelPropertyID, Result = lRes, MessageText = lMessageText };
        }
        [HttpPost("UploadGalleryImage")]
        public ResponseStruct UploadGalleryImage(ImageStruct pImage, int pVenueID, int pChannelPropertyID)
        {
            // This is the single-image counterpart of the gallery upload. It takes no active user
            // ID or upload flag, and likewise reports the channel property ID as ID.
            bool lRes = BookingsCom.UploadGalleryImage(pImage, pVenueID, pChannelPropertyID, out var lMessageText);
            return new ResponseStruct() { ID = pChannelPropertyID, Result = lRes, MessageText = lMessageText };
        }

        [HttpPost("SaveChannelPropertyInfo")]
        public ResponseStruct SaveChannelPropertyInfo(OnlineChannelPropertyModel pChannelProperty)
        {
            bool lRes = ChannelProperty.SaveChannelPropertyInfo(pChannelProperty, out var lMessageText, out var lPropID);
            // Unlike the other synchronous actions, ID comes from the callee's out value. A call
            // that returns true with lPropID 42 yields ID 42 and Result true.
            return new ResponseStruct() { ID = lPropID, Result = lRes, MessageText = lMessageText };
        }

        [HttpPost("SaveVenueAttractions")]
        public async Task<bool> SaveVenueAttractions(List<SdlAttractionsModel> pAttractions)
        {
            // Only the callee's bool is returned, so no message text reaches the client here.
            return await ChannelProperty.SaveVenueAttractions(pAttractions);
        }
        [HttpPost("SaveVenueFeePolicies")]
        public async Task<bool> SaveVenueFeePolicies(List<SdlFeePoliciesModel> pFeePolicies)
        {
            // Saving and uploading fee policies are separate actions. This one awaits the async
            // save and returns its bool, while UploadVenueFeePolicies calls the synchronous upload
            // with a channel ID and reports ID -1.
            return await GarletorFeePolicies.SaveVenueFeePolicies(pFeePolicies);
        }

        [HttpPost("UploadVenueFeePolicies")]
        public ResponseStruct UploadVenueFeePolicies(List<SdlFeePoliciesModel> pFeePolicies, int pChannelID)
        {
            bool lRes = GarletorFeePolicies.UploadVenueFeePolicies(pFeePolicies, pChannelID, out var lMessageText);
            return new ResponseStruct() { ID = -1, Result = lRes, MessageText = lMessageText };
        }

        [HttpPost("UploadChannelDiscounts")]
        public ResponseStruct UploadChannelDiscounts(List<ChannelManagement.Classes.ChannelDiscount> pDiscounts, int pChannelPropertyID, int pVenueID, int pChannelID)
        {
            bool lRes = BookingsCom.UploadChannelDiscounts(pDiscounts, pChannelPropertyID, pVenueID, pChannelID, out var lMessageText);
            // CaptionText is set to string.Empty explicitly here and in the two room type
            // description and expectation uploads. The other synchronous actions leave it unset or
            // fill it from the model.
            return new ResponseStruct() { ID = -1, Result = lRes, MessageText = lMessageText, CaptionText = string.Empty };
        }

        [HttpPost("UploadRoomTypeDescriptions")]
        public ResponseStruct UploadRoomTypeDescriptions(List<ChannelManagement.Classes.RoomTypeDescription> pDescriptions, int pVenueID, int pProductTypeID, int pChannelID)
        {
            bool lRes = BookingsCom.UploadRoomTypeDescriptions(pDescriptions, pVenueID, pProductTypeID, pChannelID, out var lMessageText);
            return new ResponseStruct() { ID = -1, Result = lRes, MessageText = lMessageText, CaptionText = string.Empty };
        }

        [HttpPost("UploadRoomTypeExpectations")]
        public ResponseStruct UploadRoomTypeExpectations(List<ChannelManagement.Classes.RoomTypeExpectation> pExpectations, int pVenueID, int pChannelProperty, int pProductTypeID, int pChannelID)
        {
            // pChannelProperty is an int ID. It sits between the venue ID and the product type ID
            // in the callee call, mirroring the action signature.
            bool lRes = BookingsCom.UploadRoomTypeExpectations(pExpectations, pVenueID, pChannelProperty, pProductTypeID, pChannelID, out var lMessageText);
            return new ResponseStruct() { ID = -1, Result = lRes, MessageText = lMessageText, CaptionText = string.Empty };
        }

        [HttpPost("SaveVenueRestaurant")]
        public async Task<bool> SaveVenueRestaurant(SdlRestaurantModel pRestaurant, int pVenueID)
        {
            return await ChannelProperty.SaveVenueRestaurant(pRestaurant, pVenueID);
        }

        [HttpPost("DeleteQuoteProductTransactions")]
        public async Task<bool> DeleteQuoteProductTransactions(List<SdhQuoteProduct> pModelList, int pQuoteID)
        {
            // Both the quote product list and the quote ID are passed on, and the callee's bool is
            // returned as is.
            return await SdhTransaction.DeleteQuoteProductTransactions(pModelList, pQuoteID);
        }
        [HttpPost("GetBookingComRoomTypeMatch")]
        public async Task<ChannelManagement.Channels.BookingsCom.BookingComRoomTypeMapping> GetBookingComRoomTypeMatch(List<OnlineRoomTypeModel> pChannelRooms, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            // The action is named for a room type match, but the callee is
            // Rooms.GetBookingComRoomMatch. Its result, the BookingComRoomTypeMapping type nested
            // in BookingsCom, is returned directly.
            return await Rooms.GetBookingComRoomMatch(pChannelRooms, pVenueID, pChannelID, pChannelPropertyID);
        }

        [HttpPost("UploadLordaliaChannelAgents")]
        public async Task<ResponseStruct> UploadLordaliaChannelAgents(int pVenueID, int pChannelID, List<OnlineAgentModel> pAgents)
        {
            // Agent uploads go through a Lordalia instance bound to the venue and channel IDs,
            // unlike the static Lordalia calls elsewhere in this controller. A new instance is
            // created for each request.
            ChannelManagement.Channels.Lordalia lLordaliaChannel = new ChannelManagement.Channels.Lordalia(pVenueID, pChannelID);
            return await lLordaliaChannel.UploadAgents(pAgents);
        }

        [HttpPost("SaveOnlineOrder")]
        public async Task<OnlineOrderModel> SaveOnlineOrder(OnlineOrderModel pOrder)
        {
            // Returns the OnlineOrderModel produced by the save rather than echoing pOrder back.
            return await SdlOnlineOrder.Save(pOrder);
        }

        [HttpPost("CreateOnlineOrderPOSTable")]
        public async Task<string> CreateOnlineOrderPOSTable(OnlineOrderModel pOrder)
        {
            // Only OrderID is read from the posted order. The order is reloaded through
            // SdlOnlineOrder.Load, so other fields in the posted body do not feed the conversion,
            // and the load completes before ConvertToPOSTable starts.
            OnlineOrderModel lOrderModel = await SdlOnlineOrder.Load(pOrder.OrderID);
            // The string from the conversion is the whole action result.
            return await SdlOnlineOrder.ConvertToPOSTable(lOrderModel);
        }

        [HttpPost("LoadOnlineReservations")]
        public async Task<List<ReservationManagementStruct>> LoadOnlineReservations(ReservationManagementFilterStruct pFilterData)
        {
            // The filter struct is passed through unchanged, and the reservation list comes back
            // exactly as SdhReservation produced it.
            return await SdhReservation.LoadOnlineReservations(pFilterData);
        }

        [HttpPost("RemoveAllocations")]
        public async Task<bool> RemoveAllocations(List<AllocationModel> pAllocations, int pActiveUserID)
        {
            // The remove and save actions share the same parameters, and both delegate to static
            // methods on BelraBex.Allocation.
            return await BelraBex.Allocation.RemoveAllocations(pAllocations, pActiveUserID);
        }
        [HttpPost("SaveAllocations")]
        public async Task<bool> SaveAllocations(List<AllocationModel> pAllocations, int pActiveUserID)
        {
            return await BelraBex.Allocation.SaveAllocations(pAllocations, pActiveUserID);
        }

        [HttpPost("RemoveBlockedRooms")]
        public async Task<bool> RemoveBlockedRooms(List<BlockedReservation> pBlockedRooms, int pActiveUserID)
        {
            return await BlockedRoomsClass.RemoveBlockedRooms(pBlockedRooms, pActiveUserID);
        }

        [HttpPost("ChangeBlockedRoomsDates")]
        public async Task<bool> ChangeBlockedRoomsDates(List<BlockedReservation> pBlockedRooms, DateTime pFromDate, DateTime pToDate, int pActiveUserID, bool pCheckTimes)
        {
            // The from and to dates and the pCheckTimes flag go unchanged to
            // BlockedRoomsClass.ChangeDates, together with the blocked room list and the user ID.
            return await BlockedRoomsClass.ChangeDates(pBlockedRooms, pFromDate, pToDate, pActiveUserID, pCheckTimes);
        }

        [HttpPost("SaveBlockedRooms")]
        public async Task<bool> SaveBlockedRooms(List<BlockedReservation> pBlockedRooms, ShAppTypes pCurrentApp, int pActiveUserID)
        {
            // Saving blocked rooms maps to BlockRooms, which also receives the caller's ShAppTypes
            // value.
            return await BlockedRoomsClass.BlockRooms(pBlockedRooms, pCurrentApp, pActiveUserID);
        }

        [HttpPost("SaveCalendarDisplayRates")]
        public async Task<bool> SaveCalendarDisplayRates(List<int> pRateNameIDs, int pActiveUserID)
        {
            return await ChannelManagement.Rates.UpdateCalendarDisplayRates(pRateNameIDs, pActiveUserID);
        }

        [HttpPost("DeActivateRateRules")]
        public async Task<bool> DeActivateRateRules(List<int> pRateRuleIDs, int pPublicRateID, int pVenueID, int pChannelID, int pActiveUserID)
        {
            return await ChannelManagement.Rates.DeActivateRateRules(pRateRuleIDs, pPublicRateID, pVenueID, pChannelID, pActiveUserID);
        }

        [HttpPost("UploadRateRules")]
        public async Task<bool> UploadRateRules(ChannelManagement.Rates.RateRules pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            // The RateRules object and all four IDs pass straight to the static
            // Rates.UploadRateRules, and its bool is returned.
            return await ChannelManagement.Rates.UploadRateRules(pData, pVenueID, pChannelID, pChannelPropertyID, pActiveUserID);
        }


        [HttpPost("UploadLordaliaChannelSpecials")]
        public async Task<ResponseStruct> UploadLordaliaChannelSpecials(List<LordaliaActiveSpecial> pSpecials, int pVenueID, int pChannelID, int pActiveUserID)
        {
            return await ChannelManagement.Channels.Lordalia.UploadSpecials(pSpecials, pVenueID, pChannelID, pActiveUserID);
        }

        [HttpPost("UploadOnlinePortalGeneralSettings")]
        public async Task<ResponseStruct> UploadOnlinePortalGeneralSettings(OnlinePortalGeneralSettigns pData, int pActiveUserID)
        {
            return await ChannelManagement.OnlinePortal.OnlinePortal.UploadGeneralSettings(pData, pActiveUserID);
        }

        [HttpPost("UploadLordaliaChannelExtraProducts")]
        public async Task<ResponseStruct> UploadLordaliaChannelExtraProducts(List<ChannelManagement.Channels.Lordalia.ExtraProductDetails> pExtraProducts, int pVenueID, int pActiveUserID)
        {
            return await ChannelManagement.Channels.Lordalia.UploadExtraProducts(pExtraProducts, pVenueID, pActiveUserID);
        }

        [HttpPost("UploadVenueChannelRates")]
        public async Task<ResponseStruct> UploadVenueChannelRates(List<RatesSetup> pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            ChannelManagement.Rates lChannelRates = new ChannelManagement.Rates(pVenueID, pChannelID, pChannelPropertyID);
            // The Rates instance already holds the venue, channel and channel property IDs, yet
            // the channel ID is passed again to UploadVenueChannelRates, with a literal -1 as the
            // last argument.
            return await lChannelRates.UploadVenueChannelRates(pData, pActiveUserID, pChannelID, -1);
        }

        [HttpPost("UploadLordaliaChannelRoomTypes")]
        public async Task<ResponseStruct> UploadLordaliaChannelRoomTypes(List<RoomTypeDetails> pData, int pVenueID, int pChannelID, int pActiveUserID)
        {
            return await ChannelManagement.Channels.Lordalia.UploadRoomTypes(pData, pVenueID, pChannelID);
        }


        [HttpPost("UploadLordaliaChannelImages")]
        public async Task<ResponseStruct> UploadLordaliaChannelImages(Infrastructure.Common.Structs.LordaliaChannelImages pData, int pVenueID, int pActiveUserID, int pChannelID)
        {
            return await ChannelManagement.Channels.Lordalia.UploadImages(pData, pVenueID, pChannelID);
        }

        [HttpPost("GetChannelRoomTypeImagesByIDs")]
        public async Task<List<RoomTypeImageStruct>> GetChannelRoomTypeImagesByIDs(List<int> pRoomTypeIDs, int pVenueID, int pChannelID)
        {
            // The callee takes the venue ID first, unlike this action's signature. -1 goes in the
            // channel property position, since this action receives no channel property ID.
            return await Rooms.GetRoomTypeImages(pVenueID, pChannelID, -1, pRoomTypeIDs);
        }

        [HttpPost("UploadLordaliaRoomTypeImages")]
        public async Task<ResponseStruct> UploadLordaliaRoomTypeImages(List<IPMS2WEBImageStruct> pImages, int pVenueID, int pChannelID)
        {
            // Despite the route name, the images go to ChannelProperty.UploadRoomTypeImages as a
            // list of IPMS2WEBImageStruct.
            return await ChannelProperty.UploadRoomTypeImages(pImages, pVenueID, pChannelID);
        }

        [HttpPost("UploadLordaliaChannelEnforcedFieldSettings")]
        public async Task<ResponseStruct> UploadLordaliaChannelEnforcedFieldSettings(ChannelManagement.Channels.Lordalia.LordaliaGuestFieldSettings pData, int pVenueID, int pActiveUserID)
        {
            return await ChannelManagement.Channels.Lordalia.UploadEnforcedFieldSettings(pData, pVenueID);
        }

        [HttpPost("SaveContractAgreement")]
        public async Task<ResponseStruct> SaveContractAgreement(ContractDetailsStruct pContractDetails, int pActiveUserID)
        {
            // The contract details and user ID go to VenueChannels.SaveContractAgreement, whose
            // ResponseStruct is returned as is.
            return await VenueChannels.SaveContractAgreement(pContractDetails, pActiveUserID);
        }

        [HttpPost("UploadRoomsToChannel")]
        public async Task<ResponseStruct> UploadRoomsToChannel(List<RoomsSetup> pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            // The variable is named lChannelRates but holds a Rooms instance built from the venue,
            // channel and channel property IDs plus a literal true. The upload call also passes a
            // literal true.
            Rooms lChannelRates = new Rooms(pVenueID, pChannelID, pChannelPropertyID, true);
            return await lChannelRates.UploadRoomsToChannel(pData, pActiveUserID, true);
        }

        [HttpPost("UploadVenueChannels")]
        public async Task<ResponseStruct> UploadVenueChannels(List<UploadVenueChannelModel> pData, int pVenueID, int pActiveUserID)
        {
            // Venue is constructed with -1 as its second argument, the same value
            // UploadVenueDetails uses.
            Venue lVenue = new Venue(pVenueID, -1);
            return await lVenue.UploadVenueChannels(pData, pActiveUserID);
        }

        [HttpPost("UploadVenueDetails")]
        public async Task<ResponseStruct> UploadVenueDetails(SdlVenueInfoModel pVenue, int pActiveUserID)
        {
            // The venue ID comes from the posted model rather than a separate parameter, so the
            // model's VenueID alone decides which venue is addressed.
            Venue lVenue = new Venue(pVenue.VenueID, -1);
            return await lVenue.UploadVenueDetails(pVenue, pActiveUserID);
        }

        /// <summary>
        /// The action returns a plain Task, so a successful call answers with an empty body, and a
        /// failing update surfaces only as an exception.
        /// </summary>
        [HttpPost("UpdateVenueSupport")]
        public async Task UpdateVenueSupport(SdlVenueInfoModel pVenueInfo, string pVenueSupport)
        {
            // The support text is copied onto the posted model before saving, replacing any
            // VenueSupport value the model already carried. UpdateVenueSupport then receives the
            // whole model.
            pVenueInfo.VenueSupport = pVenueSupport;
            await SdlVenueInfo.UpdateVenueSupport(pVenueInfo);
        }

        [HttpPost("SaveOnlinePortalRateID")]
        public async Task<bool> SaveOnlinePortalRateID(int pVenueID, int pRateNameID)
        {
            return await ChannelManagement.OnlinePortal.OnlinePortal.SaveOnlinePortalRateID(pVenueID, pRateNameID);
        }

        [HttpPost("UploadAgentAutoCancelSettings")]
        public async Task<bool> UploadAgentAutoCancelSettings(List<AgentAutoCancelUploadModel> pAgentAutoCancelSettings, int pVenueID)
        {
            // The settings list and the venue ID go to the static OnlinePortal method, and its
            // bool is returned.
            return await ChannelManagement.OnlinePortal.OnlinePortal.UploadAgentAutoCancelSettings(pAgentAutoCancelSettings, pVenueID);
        }

        [HttpPost("ChangeGroupAllocation")]
        public async Task<bool> ChangeGroupAllocation(int pGroupResID, bool pChargeMaster, int pActiveUserID)
        {
            // The callee is awaited, but no result of it is used here.
            await BelraBex.SdhTransaction.ChangeGroupAllocation(pGroupResID, pChargeMaster, pActiveUserID);
            // The action reports true whenever ChangeGroupAllocation completes without throwing,
            // so false is never returned.
            return true;
        }

        [HttpPost("SplitBillingAccountTransactions")]
        public async Task<bool> SplitBillingAccountTransactions(SplitTransData pData, int pActiveUserID)
        {
            return await SdhTransaction.SplitBillingAccountTransactions(pData, pActiveUserID);
        }

        [HttpPost("ReAllocateTransToBillingAccount")]
        public async Task<bool> ReAllocateTransToBillingAccount(ReAllocateTransData pData, int pOrigionalReservationID, int pActiveUserID)
        {
            // The callee is ReAllocateTransactionsToBillingAccount. The original reservation ID is
            // forwarded between the transfer data and the user ID.
            return await SdhTransaction.ReAllocateTransactionsToBillingAccount(pData, pOrigionalReservationID, pActiveUserID);
        }

        [HttpPost("SaveReservationDepositValues")]
        public async Task<bool> SaveReservationDepositValues(ReservationDepositValues pResDepositVals)
        {
            // Only the bool from SdhReservation.SaveDepositValues reaches the client.
            return await SdhReservation.SaveDepositValues(pResDepositVals);
        }

        [HttpPost("ConvertQuoteToReservation")]
        public async Task<int> ConvertQuoteToReservation(SdhQuoteModel pQuote, int pActiveUserID, string pActiveTerminalID, bool pChargeMaster)
        {
            // Returns the int from SdhQuote.ConvertToReservation unchanged. The terminal ID and
            // pChargeMaster pass straight through.
            return await SdhQuote.ConvertToReservation(pQuote, pActiveUserID, pActiveTerminalID, pChargeMaster);
        }

        [HttpPost("ChangeQuoteTransactionID")]
        public async Task<bool> ChangeQuoteTransactionID(int pQuoteID, int pOldProductID, int pNewProductID)
        {
            // The old and new product IDs are forwarded in that order to ChangeQuoteTransID.
            return await SdhQuote.ChangeQuoteTransID(pQuoteID, pOldProductID, pNewProductID);
        }

        [HttpPost("ChargeQuote")]
        public async Task<List<SdhTransactionModel>> ChargeQuote(SdhQuoteModel pQuote, int pActiveUserID, string pActiveTerminalID)
        {
            // The terminal ID is fixed in the SdhTransactionGenerate instance when it is
            // constructed, while the user ID is passed per call. A new generator is made for each
            // request.
            SdhTransactionGenerate lTransGenerate = new SdhTransactionGenerate(pActiveTerminalID);
            return await lTransGenerate.ChargeQuote(pQuote, pActiveUserID);
        }

        [HttpPost("SaveCustomRates")]
        public async Task<SdhCustomRateModel> SaveCustomRates(SdhCustomRateModel pCustomRate)
        {
            // Returns the SdhCustomRateModel produced by the save rather than the posted one.
            return await BelraBex.SdhCustomRate.Save(pCustomRate);
        }
    }
}
