/*
 * Exposes HTTP GET endpoints that pass their query parameters to channel-management, room and
 * reservation services and return those services' results. GetGeneralSearch is the only endpoint
 * with its own logic: it needs a key, a contact or an account, builds a GeneralSearch from them
 * and picks a search by type number. The other endpoints are single-call pass-throughs. Most
 * require the SecurityLevel4 policy, the owner summary needs only an authenticated user, and the
 * general search is open to anonymous callers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChannelManagement;
using ChannelManagement.ChannelManagementStructs;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using static Infrastructure.Common.PMS2WEB.Models.OnlineRoomTypeModel;
using static Infrastructure.Common.Models.SdhProductModel;
// using Storage.Enums; (no such namespace: nothing of it is used)
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BelraBex;
# pragma warning disable S4487

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        #region "get methods"

        /// <param name="pType">2- person, 1- invoice, 3 - company, 4 - reservation, 5- master reservation</param>
        [HttpGet]
        [Route("GetGeneralSearch")]
        [AllowAnonymous]
        public async Task<object> GetGeneralSearch(string pKey, int pContactID, int pAccountID, int pType)
        {
            // No search runs when the key is null or empty and both ids are zero or negative; for
            // example, pKey "" with pContactID 0 and pAccountID 0 returns null at once.
            if (!string.IsNullOrEmpty(pKey) || pContactID > 0 || pAccountID > 0)
            {
                // The key and ids are passed by ref, so the constructor may change them before
                // they are passed again to the chosen search below.
                GeneralSearch vGeneralSearch = new GeneralSearch(ref pKey, ref pContactID, ref pAccountID);
                // A pType that matches none of the five GeneralSearchType cases returns null.
                // Company is the only branch that is not awaited.
                switch (pType)
                {
                    case (int)GeneralSearchType.Invoice:
                        return await vGeneralSearch.Invoice(pKey, pContactID, pAccountID);
                    case (int)GeneralSearchType.Person:
                        return await vGeneralSearch.Person(pKey);
                    case (int)GeneralSearchType.Company:
                        return vGeneralSearch.Company(pKey);
                    case (int)GeneralSearchType.Reservation:
                        return await vGeneralSearch.Reservation(pKey, pContactID, pAccountID);
                    case (int)GeneralSearchType.MasterReservation:
                        return await vGeneralSearch.MasterReservation(pKey);
                    default:
                        return null;
                }
            }
            else
                return null;
        }

        #endregion "get methods"

        #region "react new java script"
        #region "ota - channel"

    /// <summary>
    /// Returns the room type facility list from the Rooms service, which is called with no
    /// arguments.
    /// </summary>
    [HttpGet]
    [Route("GetAllRoomTypes")]
    [Authorize(Policy = "SecurityLevel4")]
    public async Task<List<OnlineRoomTypeFacility>> GetAllRoomTypes(int pChannelPropertyID) =>
        await ChannelManagement.Rooms.GetAllRoomTypeFacilities();

    /// <summary>
    /// Clients select room type details by venue, channel and channel property.
    /// </summary>
    [HttpGet]
    [Route("GetRoomTypeData")]
    [Authorize(Policy = "SecurityLevel4")]
    public async Task<List<ChannelManagement.Channels.BookingsCom.BookingComRoomTypeDetails>> GetRoomTypeData(int pVenueID, int pChannelID, int pChannelPropertyID) =>
        await ChannelManagement.Channels.BookingsCom.GetRoomTypes(pVenueID, pChannelID, pChannelPropertyID);

    /// <summary>
    /// Gallery images are read by venue and channel property only, with no channel id.
    /// </summary>
    [HttpGet]
    [Route("GetGallery")]
    [Authorize(Policy = "SecurityLevel4")]
    public async Task<List<ImageStruct>> GetGallery(int pVenueID, int pChannelPropertyID)
        => await ChannelManagement.Channels.BookingsCom.GetGalleryImages(pVenueID, pChannelPropertyID);

    /// <summary>
    /// Policies come from the BookingsCom service, while GetComPolicies reads them from Rooms.
    /// </summary>
    [HttpGet]
    [Route("GetPolicies")]
    [Authorize(Policy = "SecurityLevel4")]
    public async Task<List<PolicySetup>> GetPolicies(int pVenueID, int pChannelPropertyID)
        => await ChannelManagement.Channels.BookingsCom.GetPolicySetups(pVenueID, pChannelPropertyID);

    /// <summary>
    /// Unlike GetPolicies, this endpoint also takes the channel id and gets its policy setups from
    /// Rooms.GetChannelRoomRates.
    /// </summary>
    [HttpGet]
    [Route("GetComPolicies")]
    [Authorize(Policy = "SecurityLevel4")]
    public async Task<List<PolicySetup>> GetComPolicies(int pVenueID, int pChannelID, int pChannelPropertyID)
        => await ChannelManagement.Rooms.GetChannelRoomRates(pVenueID, pChannelID, pChannelPropertyID);
    #endregion "ota - channel"
    #region "room types"

    [HttpGet]
    [Route("GetInternetRoomTypeDetails")]
    [Authorize(Policy = "SecurityLevel4")]
    public async Task<InternetRoomTypeDetails> GetInternetRoomTypeDetails(int pVenueID, int  pProductTypeID) =>
        await ChannelManagement.Rooms.GetInternetRoomTypeDetails(pVenueID, pProductTypeID);


    /// <summary>
    /// The route name differs from the method name, so clients call GetAvailabilityUsingDateRange.
    /// </summary>
    [HttpGet]
    [Route("GetAvailabilityUsingDateRange")]
    [Authorize(Policy = "SecurityLevel4")]
    public async Task<List<BelraBex.SdhReservation.Availability>> GetAvailability(DateTime pStartDate, DateTime pEndDate, int pProductTypeID)
        => await BelraBex.SdhReservation.GetAvailability(pStartDate, pEndDate, pProductTypeID);

    /// <summary>
    /// Any authenticated user can call this endpoint, because it is not restricted to the
    /// SecurityLevel4 policy.
    /// </summary>
    [HttpGet]
    [Route("GetOwnerRoomSummary")]
    [Authorize]
    public async Task<List<OwnerRoomListResponse>> GetOwnerRoomSummary(int pOwnerID)
        => await BelraBex.SdhProduct.GetOwnerRoomList(pOwnerID);

    /// <summary>
    /// The venue comes from SdlCache.ActiveVenue, not from a request parameter, so results follow
    /// whichever venue is active. The route keeps the spelling GetAvailablity.
    /// </summary>
    [HttpGet]
    [Route("GetAvailablity")]
    [Authorize(Policy = "SecurityLevel4")]
    public async Task<List<BelraBex.SdhReservation.PMSAvailability>> GetAvailablity(int pChannelID, DateTime pStartDate, DateTime pEndDate, int pProductTypeID)
        => await new ChannelManagement.Rooms(SdlCache.ActiveVenue.VenueID, pChannelID).GetPMSAvailability(pStartDate, pEndDate, pProductTypeID);

    #endregion "Room Types"

        #endregion "react new java script"
    }
}
