using VenueChannelInfo = Infrastructure.Common.Structs.VenueChannelInfo;
using ResponseStruct = Infrastructure.Common.Structs.ResponseStruct;
using ImageStruct = Lordalia.Domain.DTOs.ChannelManagement.ImageStruct;
using RoomTypeExpectation = Lordalia.Domain.DTOs.ChannelManagement.RoomTypeExpectation;
using RoomTypeDescription = Lordalia.Domain.DTOs.ChannelManagement.RoomTypeDescription;
using LordaliaChannelImages = Lordalia.Domain.DTOs.ChannelManagement.LordaliaChannelImages;
using ChannelDiscount = Lordalia.Domain.DTOs.ChannelManagement.ChannelDiscount;
using AirbnbCancelReason = Lordalia.Domain.DTOs.ChannelManagement.AirbnbCancelReason;
using AutoMapper;
using Infrastructure.Common.Helpers;
// using Infrastructure.Common.Helpers.Filters;
using Infrastructure.Common.Models;
using Infrastructure.Common.OnlinePortal;
using Infrastructure.Common.PMS2WEB;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
// using Infrastructure.Common.PMS2WEB.Structs.ChannelManager;
using Infrastructure.Common.Structs;
using static Infrastructure.Common.Structs.ChannelManagement;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Lordalia.Api.Attributes;
using Lordalia.Api.Controllers.WebServices;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.DTOs.ChannelManagement;
// using Lordalia.Domain.DTOs.DTOModels;
// using Lordalia.Domain.DTOs.LordaliaResourceModels;
using Lordalia.Domain.DTOs.SPMS2CRS;
// using Lordalia.Domain.Entities.BaseTables;
// using Lordalia.Domain.Entities.Enums;
using Lordalia.Domain.Interfaces;
// using Lordalia.Domain.Services;
// using Lordalia.Domain.Utils;
using System.Net.Http;

namespace Lordalia.Api.Controllers.WebServices.Channels;

[Route("channels")]
[ApiController]
public class ChannelsController : _BaseController
{
    private IMapper _mapper;
    private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IDataFactory _context;

    /// <summary>
    /// An Endpoint which handles Channels interaction
    /// </summary>
    /// <param name="mapper"></param>
    /// <param name="restClientFactory"></param>
    public ChannelsController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
    {
        _mapper = mapper;
        _restClientFactory = restClientFactory;
        _httpClientFactory = httpClientFactory;
        _context = context;
    }
    
    /// <summary>
    /// This returns an instance of our service builder to interact with chanels e.g PullBookingComHotel, GetPolicySetups, GetChannelRoomTypes
    /// </summary>
    /// <returns></returns>
    private ChannelsWebServiceBuilder getWebService()
    {
        IDatabaseConfigManagerBuilder configBuilder = new DatabaseConfigManagerBuilder(_context);
        DatabaseConfigManager thisConfig = configBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];

        ICommunicationWrapper communicationWrapper = _restClientFactory.Invoke(_httpClientFactory,
            thisConfig.ApiPath, Session.SessionLordaliaVenueID);

        return new ChannelsWebServiceBuilder(_mapper, communicationWrapper);
    }

    /// <summary>
    /// Returns the Booking.com details of the hotel.
    /// </summary>
    /// <param name="pChannelPropertyID">Unique identifier for the Channel Property.</param>
    /// <returns></returns>
    [Route(template:"PullBookingComHotel")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<BookingComDetails> PullBookingComHotel(int pChannelPropertyID, int pVenueID, string pHotelCode)
    {
        var booking = await getWebService().PullBookingComHotel(pChannelPropertyID, pVenueID, pHotelCode);
        return booking;
    }

    /// <summary>
    /// The returned value is a bolean response.
    ///
    /// If the response is true, the venue is authorised to communicate with Booking.com.
    /// If the response is false, the venue is not authorised to communicate with Booking.com.
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <returns></returns>
    [Route(template: "GetCAPIAuthorised")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
    {
        var isAuth = await getWebService().GetCAPIAuthorised(pVenueID, pChannelID, pChannelPropertyID);
        return isAuth;
    }

    /// <summary>
    /// Returns the hotel code of the Channel Property
    /// </summary>
    /// <param name="pChannelPropertyID">Unique identifier for the Channel Property.</param>
    /// <returns></returns>
    [Route(template: "GetHotelCode")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<string> GetHotelCode(int pChannelPropertyID)
    {
        var code = await getWebService().GetHotelCode(pChannelPropertyID);
        return code;
    }

    /// <summary>
    /// Returns the Airbnb cancel reasons for the reservation.
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pWebResNumber">The unique key which links the three WEB databases.</param>
    /// <returns></returns>
    [Route(template: "GetAirbnbCancelReasons")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<AirbnbCancelReason>> GetAirbnbCancelReasons(int pVenueID, string pWebResNumber)
    {
        var reasons = await getWebService().GetAirbnbCancelReasons(pVenueID, pWebResNumber);
        return reasons;
    }

    /// <summary>
    /// Updates the hotel code of the Channel Property.
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pChannelPropertyID">Unique identifier for the venue.</param>
    /// <param name="pPropertyName">name of the hotel.</param>
    /// <param name="pOldHotelCode">The current hotel code.</param>
    /// <param name="pHotelCode">The new hotel code.</param>
    /// <returns></returns>
    [Route(template: "UpdatePropertyHotelcode")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pPropertyName, string pOldHotelCode, string pHotelCode, int pActiveUserID)
    {
        var corrected = await getWebService().UpdatePropertyHotelcode(pChannelPropertyID, pVenueID, pPropertyName, pOldHotelCode, pHotelCode, pActiveUserID);
        return corrected;
    }

    /// <summary>
    /// Removes the Channel Property
    /// </summary>
    /// <param name="pChannelPropertyID">Unique identifier for the Channel Property.</param>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pPropertyName">Channel Property Name</param>
    /// <returns></returns>
    [Route(template: "RemoveChannelProperty")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> RemoveChannelProperty(int pChannelPropertyID, int pVenueID, string pPropertyName, int pActiveUserID)
    {
        var corrected = await getWebService().RemoveChannelProperty(pChannelPropertyID, pVenueID, pPropertyName, pActiveUserID);
        return corrected;
    }

    /// <summary>
    /// This returns the collection of setup Properties from the 2WEB
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pChannelID">Unique identifier for the Channel.</param>
    /// <returns></returns>
    [Route(template: "GetChannelProperties")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<IList<ChannelProperty>> GetChannelProperties(int pVenueID, int pChannelID)
    {
        var properties = await getWebService().GetChannelProperties(pVenueID, pChannelID);
        return properties;
    }

    /// <summary>
    /// Returns Venue Attraction
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pChannelPropertyID">Unique identifier for the Channel Property.</param>
    /// <returns></returns>
    [Route(template: "GetVenueAttractions")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<IList<SdlAttractionsModel>> GetVenueAttractions(int pVenueID, int pChannelPropertyID)
    {
        var attraction = await getWebService().GetVenueAttractions(pVenueID, pChannelPropertyID);
        return attraction;
    }

    /// <summary>
    /// Returns collection of Fee Policy
    /// </summary>
    /// <param name="pChannelPropertyID">Unique identifier for the Channel Property.</param>
    /// <returns></returns>
    [Route(template: "GetVenueFeePolicies")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<IList<SdlFeePoliciesModel>> GetVenueFeePolicies(int pChannelPropertyID)
    {
        var policies = await getWebService().GetVenueFeePolicies(pChannelPropertyID);
        return policies;
    }

    /// <summary>
    /// Returns venue restaurant details
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pChannelPropertyID">Unique identifier for the Channel Property.</param>
    /// <returns></returns>
    [Route(template: "GetVenueRestaurant")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<SdlRestaurantModel> GetVenueRestaurant(int pVenueID, int pChannelPropertyID)
    {
        var policies = await getWebService().GetVenueRestaurant(pVenueID, pChannelPropertyID);
        return policies;
    }

    /// <summary>
    /// This returns the collection of setup policies from the 2WEB
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pChannelPropertyID">Channel Property Identifier</param>
    /// <returns></returns>
    [Route(template: "GetPolicySetups")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<IList<PolicySetup>> GetPolicySetups(int pVenueID, int pChannelPropertyID)
    {
        var policies = await getWebService().GetPolicySetups(pVenueID, pChannelPropertyID);
        return policies;
    }

    /// <summary>
    /// This returns the collection of setup room types from the 2WEB
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pChannelID">Unique identifier for the Channel.</param>
    /// <param name="pChannelPropertyID">Channel Property ID</param>
    /// <returns></returns>
    [Route(template: "GetChannelRoomTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<IList<ChannelRoomTypeDetails>> GetChannelRoomTypes(int pVenueID, int pChannelID, int pChannelPropertyID)
    {
        var roomTypes = await getWebService().GetChannelRoomTypes(pVenueID, pChannelID, pChannelPropertyID);
        return roomTypes;
    }

    /// <summary>
    /// This returns the collection of Gallery Images on Lordalia 2WEB for Lordalia venue
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pChannelPropertyID">Channel Property Identifier</param>
    /// <returns></returns>
    [Route(template: "GetGalleryImages")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<IList<ImageStruct>> GetGalleryImages(int pVenueID, int pChannelPropertyID)
    {
        var images = await getWebService().GetGalleryImages(pVenueID, pChannelPropertyID);
        return images;
    }

    /// <summary>
    /// This uploads venue gallery images on Lordalia 2WEB to Channel Manager
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pChannelPropertyID">Channel Property Identifier</param>
    /// <returns></returns>
    [Route(template: "UploadGalleryImagesToChannel")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadGalleryImagesToChannel(int pVenueID, int pChannelPropertyID, int pActiveUserID)
    {
        var images = await getWebService().UploadGalleryImagesToChannel(pVenueID, pChannelPropertyID, pActiveUserID);
        return images;
    }


    /// <summary>
    ///  This returns Rate Name info from Rate Name ID
    /// </summary>
    /// <param name="pRateNameIDs">Rate Name ID's</param>
    /// <returns></returns>
    [Route(template: "GetRoomRateInfo")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IList<RoomRateInfo>> GetRoomRateInfo(List<int> pRateNameIDs)
    {
        var roomRates = await getWebService().GetRoomRateInfo(pRateNameIDs);
        return roomRates;
    }

    /// <summary>
    /// This uploads Rates from Lordalia 2wEB to Channel Manager
    /// </summary>
    /// <param name="pChannelID">Channel ID</param>
    /// <param name="pChannelPropertyID">Channel Property Identifier</param>
    /// <returns></returns>
    [Route(template: "UploadChannelRateInfo")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadChannelRateInfo(int pChannelID, int pChannelPropertyID)
    {
        var roomRates = await getWebService().UploadChannelRateInfo(pChannelID, pChannelPropertyID);
        return roomRates;
    }

    /// <summary>
    /// This checks whether Booking Com venue is still open, or has a Therminator date
    /// </summary>
    /// <param name="pChannelPropertyID">Channel Property Identifier</param>
    /// <param name="pCheckType">Type of check it is performing</param>
    /// <returns></returns>
    [Route(template: "CheckBookingComVenueStatus")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> CheckBookingComVenueStatus(int pChannelPropertyID,  string pCheckType)
    {
        var roomRates = await getWebService().CheckBookingComVenueStatus(pChannelPropertyID, pCheckType);
        return roomRates;
    }

    /// <summary>
    /// This uploads Open Room notification to Channel Manager
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pChannelID">Channel ID</param>
    /// <param name="pChannelPropertyID">Channel Property Identifier</param>
    /// <returns></returns>
    [Route(template: "OpenChannelRooms")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> OpenChannelRooms(int pVenueID, int pChannelPropertyID, int pChannelID)
    {
        var roomRates = await getWebService().OpenChannelRooms(pVenueID, pChannelPropertyID, pChannelID);
        return roomRates;
    }

    /// <summary>
    /// This gets Channel Manager Room Types
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pChannelID">Channel ID</param>
    /// <returns></returns>
    [Route(template: "GetWebRoomTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<IList<WebRoomType>> GetWebRoomTypes(int pVenueID, int pChannelID)
    {
        var roomRates = await getWebService().GetWebRoomTypes(pVenueID, pChannelID);
        return roomRates;
    }

    /// <summary>
    /// Get All the room type facilities
    /// </summary>
    /// <returns></returns>
    [Route(template: "GetAllRoomTypeFacilities")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<IList<ChannelRoomTypeFacility>> GetAllRoomTypeFacilities()
    {
        var roomRates = await getWebService().GetAllRoomTypeFacilities();
        return roomRates;
    }

    /// <summary>
    /// This gets Channel Manager Internet Room Type Details
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pProductTypeID">Product Type ID (Samper Venue Internet Room Type ID)</param>
    /// <returns></returns>
    [Route(template: "GetInternetRoomTypeDetails")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ChannelInternetRoomTypeDetails> GetInternetRoomTypeDetails(int pVenueID, int pProductTypeID)
    {
        var roomRates = await getWebService().GetInternetRoomTypeDetails(pVenueID, pProductTypeID);
        return roomRates;
    }

    /// <summary>
    /// This gets Room Type Descriptions
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pChannelID">Channel ID</param>
    /// <param name="pProductTypeID">Product Type ID (Samper Venue Internet Room Type ID)</param>
    /// <returns></returns>
    [Route(template: "GetRoomTypeDescriptions")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<RoomTypeDescription>> GetRoomTypeDescriptions(int pVenueID, int pChannelID, int pProductTypeID)
    {
        var roomRates = await getWebService().GetRoomTypeDescriptions(pVenueID, pChannelID, pProductTypeID);
        return roomRates;
    }

    /// <summary>
    /// This gets Room Type Expectations
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pChannelID">Channel Code ID</param>
    /// <param name="pChannelPropertyID">Channel Property ID</param>
    /// <param name="pProductTypeID">Product Type ID (Samper Venue Internet Room Type ID)</param>
    /// <returns></returns>
    [Route(template: "GetRoomTypeExpectations")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<RoomTypeExpectation>> GetRoomTypeExpectations(int pVenueID, int pChannelID, int pChannelPropertyID, int pProductTypeID)
    {
        var roomRates = await getWebService().GetRoomTypeExpectations(pVenueID, pChannelID, pChannelPropertyID, pProductTypeID);
        return roomRates;
    }

    /// <summary>
    /// This gets the Availiable Channel Languages 
    /// </summary>
    /// <returns></returns>
    [Route(template: "GetLanguages")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<Language>> GetLanguages()
    {
        var roomRates = await getWebService().GetLanguages();
        return roomRates;
    }

    /// <summary>
    /// This gets previously uploaded Rate Rules
    /// </summary>
    /// <param name="pProductTypeID"></param>
    /// <param name="pPublicRateID"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <returns></returns>
    [Route(template: "GetUploadedRateRules")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<UploadedRateRule>> GetUploadedRateRules(int pProductTypeID, int pPublicRateID, int pVenueID, int pChannelID, int pChannelPropertyID = -1)
    {
        var rates = await getWebService().GetUploadedRateRules(pProductTypeID, pPublicRateID, pVenueID, pChannelID, pChannelPropertyID);
        return rates;
    }

    /// <summary>
    /// Gets all available rates for channels for that particular venue.
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <returns></returns>
    [Route(template: "GetVenueChannelsRates")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ChannelManagementRates>> GetVenueChannelsRates(int pVenueID)
    {
        var rates = await getWebService().GetVenueChannelsRates(pVenueID);
        return rates;
    }

    /// <summary>
    /// Gets the channel info for that particular venue.
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <returns></returns>
    [Route(template: "GetVenueChannels")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<VenueChannelInfo>> GetVenueChannels(int pVenueID)
    {
        var rooms = await getWebService().GetVenueChannels(pVenueID);
        return rooms;
    }

    /// <summary>
    /// Gets the channel comms settings for that particular venue.
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <returns></returns>
    [Route(template: "GetVenueChannelsSaveComms")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SaveCommsStruct>> GetVenueChannelsSaveComms(int pVenueID)
    {
        var rooms = await getWebService().GetVenueChannelsSaveComms(pVenueID);
        return rooms;
    }

    /// <summary>
    /// Gets the channel info of the selected channel for that particular venue.
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pChannelID">Channel ID</param>
    /// <returns></returns>
    [Route(template: "GetVenueChannel")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<VenueChannelInfo> GetVenueChannel(int pVenueID, int pChannelID)
    {
        var channel = await getWebService().GetVenueChannel(pVenueID, pChannelID);
        return channel;
    }

    /// <summary>
    /// Uploads Rate to 2WEB.
    /// </summary>
    /// <param name="pRateNameID">Rate Name ID</param>
    /// <param name="pChannelID">Channel ID</param>
    /// <param name="pOwnWebsiteChannel"></param>
    /// <param name="pActiveUserID">Active Userr ID</param>
    /// <param name="pRateChannels">CSV of rate channels</param>
    /// <returns></returns>
    [Route(template: "UploadRateInfo")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadRateInfo(int pRateNameID, int pChannelID, bool pOwnWebsiteChannel, int pActiveUserID, string pRateChannels)
    {
        var response = await getWebService().UploadRateInfo(pRateNameID, pChannelID, pOwnWebsiteChannel, pActiveUserID, pRateChannels);
        return response;
    }

    /// <summary>
    /// /This Uploads reservations from Lordalia 2WEB to Channel Manager
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadReservations")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadReservations(int pVenueID, int pActiveUserID)
    {
        var response = await getWebService().UploadReservations(pVenueID, pActiveUserID);
        return response;
    }

    /// <summary>
    /// This Uploads rooms and room types from 2WEB to Channel Manager
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadRoomRoomTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadRoomRoomTypes(int pVenueID, int pActiveUserID)
    {
        var response = await getWebService().UploadRoomRoomTypes(pVenueID, pActiveUserID);
        return response;
    }

    /// <summary>
    /// Used to delete Venue from Internet
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pActiveUserID">Active User ID</param>
    /// <returns></returns>
    [Route(template: "DeleteVenueInfoFromInternet")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> DeleteVenueInfoFromInternet(int pVenueID, int pActiveUserID)
    {
        var response = await getWebService().DeleteVenueInfoFromInternet(pVenueID, pActiveUserID);
        return response;
    }

    /// <summary>
    /// This returns Rates the Channels require to be selected.
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pChannelID">Actvie Channel for this Venue</param>
    /// <returns></returns>
    [Route(template: "GetChannelRateSelection")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ComboStruct>> GetChannelRateSelection(int pVenueID, int pChannelID)
    {
        var rates = await getWebService().GetChannelRateSelection(pVenueID, pChannelID);
        return rates;
    }

    /// <summary>
    /// This returns Rates for a Venue to a Channel
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pChannelID">Actvie Channel for this Venue</param>
    /// <returns></returns>
    [Route(template: "GetVenueChannelRates")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<RatesSetup>> GetVenueChannelRates(int pVenueID, int pChannelID)
    {
        var rates = await getWebService().GetVenueChannelRates(pVenueID, pChannelID);
        return rates;
    }
    
    /// <summary>
    /// This returns the collection of setup room type and rooms from the 2WEB
    /// </summary>
    /// <param name="pVenueID">Unique identifier for the venue.</param>
    /// <param name="pChannelID">Unique identifier for the Channel.</param>
    /// <param name="pChannelPropertyID">Unique identifier for the Channel Propery.</param>
    /// <returns></returns>
    [Route(template: "GetVenueChannelRooms")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<RoomsSetup>> GetVenueChannelRooms(int pVenueID, int pChannelID, int pChannelPropertyID)
    {
        var venue = await getWebService().GetVenueChannelRooms(pVenueID, pChannelID, pChannelPropertyID);
        return venue;
    }

    /// <summary>
    /// This returns the Rate Rules setup on the channel.
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pChannelID">Actvie Channel for this Venue</param>
    /// <returns></returns>
    [Route(template: "GetChannelRoomRates")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<PolicySetup>> GetChannelRoomRates(int pVenueID, int pChannelID, int pChannelPropertyID)
    {
        var rates = await getWebService().GetChannelRoomRates(pVenueID, pChannelID, pChannelPropertyID);
        return rates;
    }

    /// <summary>
    /// This returns the URL to the contract Agreement
    /// </summary>
    /// <returns></returns>
    [Route(template: "GetChannelContractURL")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<string> GetChannelContractURL(int pChannelID)
    {
        var url = await getWebService().GetChannelContractURL(pChannelID);
        return url;
    }

    /// <summary>
    /// This gets all the Lordalia Specials for this venue and channel
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <param name="pChannelID">Actvie Channel for this Venue</param>
    /// <returns></returns>
    [Route(template: "GetLordaliaChannelActiveSpecials")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<LordaliaActiveSpecial>> GetLordaliaChannelActiveSpecials(int pVenueID, int pChannelID)
    {
        var specials = await getWebService().GetLordaliaChannelActiveSpecials(pVenueID, pChannelID);
        return specials;
    }

    /// <summary>
    /// Gets all specials for venue
    /// </summary>
    /// <param name="pVenueID">Venue ID</param>
    /// <returns></returns>
    [Route(template: "GetAllLordaliaChannelSpecials")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<LordaliaSpecial>> GetAllLordaliaChannelSpecials(int pVenueID)
    {
        var specials = await getWebService().GetAllLordaliaChannelSpecials(pVenueID);
        return specials;
    }

    /// <summary>
    /// This call returns images used in the Channel.
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "GetLordaliaChannelImages")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<LordaliaChannelImages> GetLordaliaChannelImages(int pVenueID, int pChannelID)
    {
        var images = await getWebService().GetLordaliaChannelImages(pVenueID, pChannelID);
        return images;
    }

    /// <summary>
    /// This call returns room type images used in the Channel for selected Product ID's
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "GetChannelRoomTypeImagesByIDs")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<List<RoomTypeImageStruct>> GetChannelRoomTypeImagesByIDs(List<int> pRoomTypeIDs, int pVenueID, int pChannelID)
    {
        var images = await getWebService().GetChannelRoomTypeImagesByIDs(pVenueID, pChannelID, pRoomTypeIDs);

        return images;
    }

    /// <summary>
    /// This call returns extra rates used in the Channel.
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <returns></returns>
    [Route(template: "GetLordaliaChannelExtraProducts")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<LordaliaExtraProductDetails>> GetLordaliaChannelExtraProducts(int pVenueID)
    {
        var products = await getWebService().GetLordaliaChannelExtraProducts(pVenueID);
        return products;
    }

    /// <summary>
    /// This call returns room types used in the Channel.
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "GetLordaliaChannelRoomTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<RoomTypeDetails>> GetLordaliaChannelRoomTypes(int pVenueID, int pChannelID, bool pIncludeImages)
    {
        var roomtypes = await getWebService().GetLordaliaChannelRoomTypes(pVenueID, pChannelID, pIncludeImages);
        return roomtypes;
    }

    /// <summary>
    /// This method uploads Images for the Room Types to Lordalia site
    /// </summary>
    /// <param name="pImages"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadLordaliaRoomTypeImages")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadLordaliaRoomTypeImages(List<IPMS2WEBImageStruct> pImages, int pVenueID, int pChannelID)
    {
        var resp = await getWebService().UploadLordaliaRoomTypeImages(pImages, pVenueID, pChannelID);
        return resp;
    }

    /// <summary>
    /// This method gets the agents used in the Channel
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "GetLordaliaChannelAgents")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<OnlineAgentModel>> GetLordaliaChannelAgents(int pVenueID, int pChannelID)
    {
        var agents = await getWebService().GetLordaliaChannelAgents(pVenueID, pChannelID);
        return agents;
    }

    /// <summary>
    /// This method gets all promotions for Booking.com from the database
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <returns></returns>
    [Route(template: "GetBDCPromotions")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<BDCPromotionModel>> GetBDCPromotions(int pVenueID, int pChannelPropertyID)
    {
        var agents = await getWebService().GetBDCPromotions(pVenueID, pChannelPropertyID);
        return agents;
    }

    /// <summary>
    /// This method gets all opportunities for Booking.com from the database
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <returns></returns>
    [Route(template: "GetBDCOpportunities")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<BDCOpportunity>> GetBDCOpportunities(int pVenueID, int pChannelPropertyID)
    {
        var opportunities = await getWebService().GetBDCOpportunities(pVenueID, pChannelPropertyID);
        return opportunities;
    }

    /// <summary>
    /// This method gets all channel promotions for selected channel to populate comboboxes in SMC
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "GetChannelDiscounts")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ChannelDiscount>> GetChannelDiscounts(int pVenueID, int pChannelPropertyID, int pChannelID)
    {
        var discounts = await getWebService().GetChannelDiscounts(pVenueID, pChannelID, pChannelPropertyID);
        return discounts;
    }

    /// <summary>
    /// This method remove all the rooms that have been setup to the selectd channel.
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <returns></returns>
    [Route(template: "RemoveRoomsFromChannel")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> RemoveRoomsFromChannel(int pVenueID, int pChannelID, int pChannelPropertyID)
    {
        var response = await getWebService().RemoveRoomsFromChannel(pVenueID, pChannelID, pChannelPropertyID);
        return response;
    }

    /// <summary>
    /// This method removes all the gallery images.
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <returns></returns>
    [Route(template: "DeleteGalleryImages")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
    {
        var response = await getWebService().DeleteGalleryImages(pVenueID, pChannelPropertyID);
        return response;
    }

    /// <summary>
    /// This gets all the online agent accounts.
    /// </summary>
    /// <returns></returns>
    [Route(template: "online-portal/GetOnlineAgentAccounts")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<AgentAccount>> OnlinePortalGetOnlineAgentAccounts()
    {
        var response = await getWebService().OnlinePortalGetOnlineAgentAccounts();
        return response;
    }

    /// <summary>
    /// This call returns all Channel data in one call
    /// </summary>
    /// <param name="pIncludes"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "LoadLordaliaChannelData")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<LordaliaChannelLoadStruct> LoadLordaliaChannelData(string pIncludes, int pVenueID, int pChannelID)
    {
        var response = await getWebService().LoadLordaliaChannelData(pIncludes, pVenueID, pChannelID);
        return response;
    }

    /// <summary>
    /// This gets all mapped agents to selected venue.
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <returns></returns>
    [Route(template: "online-portal/GetVenuesMappedAgentAccounts")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<AgentVenueMapping>> OnlinePortalGetVenuesMappedAgentAccounts(int pVenueID)
    {
        var response = await getWebService().OnlinePortalGetVenuesMappedAgentAccounts(pVenueID);
        return response;
    }

    /// <summary>
    /// This locads the selected venue rate for online portal
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <returns></returns>
    [Route(template: "online-portal/GetRateNameID")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<int> GetOnlinePortalRateID(int pVenueID)
    {
        var response = await getWebService().GetOnlinePortalRateID(pVenueID);
        return response;
    }

    /// <summary>
    /// GEt the agents rates
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pAgentID"></param>
    /// <returns></returns>
    [Route(template: "online-portal/GetAgentVenueRates")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<OnlinePortalRate>> GetAgentVenueRates(int pVenueID, int pAgentID)
    {
        var response = await getWebService().GetAgentVenueRates(pVenueID, pAgentID);
        return response;
    }

    /// <summary>
    /// This call returns all settings for Autocancel.
    /// </summary>
    /// <param name="pAutoCancelID"></param>
    /// <returns></returns>
    [Route(template: "online-portal/LoadAgentAutoCancelSettings")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<AgentAutoCancelReservationsStruct> LoadAgentAutoCancelSettings(int pAutoCancelID)
    {
        var response = await getWebService().LoadAgentAutoCancelSettings(pAutoCancelID);
        return response;
    }

    /// <summary>
    /// This updates the online portal venue rate ID
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pRateNameID"></param>
    /// <returns></returns>
    [Route(template: "online-portal/SaveRateNameID")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> SaveOnlinePortalRateID(int pVenueID, int pRateNameID)
    {
        var response = await getWebService().SaveOnlinePortalRateID(pVenueID, pRateNameID);
        return response;
    }

    /// <summary>
    /// This method gets all rooms with iCalendar Export Enabled from the database
    /// </summary>
    /// <returns></returns>
    [Route(template: "GetICalendarRooms")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ICalenderRoomDtoStruct>> GetICalendarRooms()
    {
        var rooms = await getWebService().GetICalendarRooms();
        return rooms;
    }

    /// <summary>
    /// This method gets the iCalendar room of the selected product
    /// </summary>
    /// <returns></returns>
    [Route(template: "GetICalendarRoomByProductID")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ICalenderRoomDtoStruct?> GetICalendarRoomByProductID(int pProductID)
    {
        var rooms = await getWebService().GetICalendarRoomByProductID(pProductID);
        return rooms;
    }

    /// <summary>
    /// Set's the end date on the ical feed
    /// </summary>
    /// <param name="pICalendarFeedID"></param>
    /// <returns></returns>
    [Route(template: "DeleteICalendarFeedByID")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> DeleteICalendarFeedByID(int pICalendarFeedID)
    {
        var success = await getWebService().DeleteICalendarFeedByID(pICalendarFeedID);
        return success;
    }

    /// <summary>
    /// This API method uploads iCalendar Export Room Information to Channel Desktop
    /// </summary>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadICalendarRooms")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadICalendarRooms(int pActiveUserID)
    {
        var response = await getWebService().UploadICalendarRooms(pActiveUserID);
        return response;
    }

    /// <summary>
    /// This method uploads Channel Property Details.
    /// </summary>
    /// <param name="pChannelProperty"></param>
    ///<param name="pGeneralFirstname"></param>
    ///<param name="pGeneralLastname"></param>
    /// <returns></returns>
    [Route(template: "UploadChannelVenueInfo")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadChannelVenueInfo(ChannelProperty pChannelProperty, string pGeneralFirstname, string pGeneralLastname, int pActiveUserID)
    {
        var response = await getWebService().UploadChannelVenueInfo(pChannelProperty, pGeneralFirstname, pGeneralLastname, pActiveUserID);
        return response;
    }

    /// <summary>
    /// This method Uploads policies to or from Booking.com.
    /// </summary>
    /// <param name="pPolicies"></param>
    /// <param name="pToBookingCom"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <returns></returns>
    [Route(template: "UploadBookingsComPolicySetups")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadBookingsComPolicySetups(List<PolicySetup> pPolicies, bool pToBookingCom, int pVenueID, int pChannelPropertyID)
    {
        var response = await getWebService().UploadBookingsComPolicySetups(pPolicies, pToBookingCom, pVenueID, pChannelPropertyID);
        return response;
    }

    /// <summary>
    /// this method uploads a reservation
    /// </summary>
    /// <param name="pWebRef"></param>
    /// <param name="pResID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "GetChannelReservation")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> GetChannelReservation(int pVenueID, string pWebRef, int pResID, int pChannelID, int pActiveUserID)
    {
        var response = await getWebService().GetChannelReservation(pVenueID, pWebRef, pResID, pChannelID, pActiveUserID);
        return response;
    }

    /// <summary>
    /// This method uploads Images for the Gallery to Lordalia site
    /// </summary>
    /// <param name="pImages"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pUploadToChannel"> </param>
    /// <returns></returns>
    [Route(template: "UploadGalleryImages")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadGalleryImages(List<ImageStruct> pImages, int pVenueID, int pChannelPropertyID, int pActiveUserID, bool pUploadToChannel)
    {
        var resp = await getWebService().UploadGalleryImages(pImages, pVenueID, pChannelPropertyID, pActiveUserID, pUploadToChannel);
        return resp;
    }

    /// <summary>
    /// This method uploads Images for the Gallery to Lordalia site
    /// </summary>
    /// <param name="pImage"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <returns></returns>
    [Route(template: "UploadGalleryImage")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadGalleryImage(ImageStruct pImage, int pVenueID, int pChannelPropertyID)
    {
        var resp = await getWebService().UploadGalleryImage(pImage, pVenueID, pChannelPropertyID);
        return resp;
    }

    /// <summary>
    /// This method saves Venue Attractions
    /// </summary>
    /// <param name="pAttractions"></param>
    /// <returns></returns>
    [Route(template: "SaveVenueAttractions")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> SaveVenueAttractions(List<SdlAttractionsModel> pAttractions)
    {
        var resp = await getWebService().SaveVenueAttractions(pAttractions);
        return resp;
    }

    /// <summary>
    /// This method uploads venue fee policies to ChannelManger
    /// </summary>
    /// <param name="pFeePolicies"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadVenueFeePolicies")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadVenueFeePolicies(List<SdlFeePoliciesModel> pFeePolicies, int pChannelID)
    {
        var resp = await getWebService().UploadVenueFeePolicies(pFeePolicies, pChannelID);
        return resp;
    }

    /// <summary>
    /// This method saves venue fee policies
    /// </summary>
    /// <param name="pFeePolicies"></param>
    /// <returns></returns>
    
    [Route(template: "SaveVenueFeePolicies")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> SaveVenueFeePolicies(List<SdlFeePoliciesModel> pFeePolicies)
    {
        var resp = await getWebService().SaveVenueFeePolicies(pFeePolicies);
        return resp;
    }

    /// <summary>
    /// This method saves venue restaurant
    /// </summary>
    /// <param name="pRestaurant"></param>
    /// <param name="pVenueID"></param>
    /// <returns></returns>
    [Route(template: "SaveVenueRestaurant")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> SaveVenueRestaurant(SdlRestaurantModel pRestaurant, int pVenueID)
    {
        var resp = await getWebService().SaveVenueRestaurant(pRestaurant, pVenueID);
        return resp;
    }

    /// <summary>
    /// This method gets room type matches against Booking.com statistical room codes
    /// </summary>
    /// <param name="pChannelRoomTypes"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <returns></returns>
    [Route(template: "GetBookingComRoomTypeMatch")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<BookingComRoomTypeMapping> GetBookingComRoomTypeMatch(List<WebRoomType> pChannelRoomTypes, int pVenueID, int pChannelID,
        int pChannelPropertyID)
    {
        var mappedList = await getWebService().GetBookingComRoomTypeMatch(pChannelRoomTypes, pVenueID, pChannelID, pChannelPropertyID);
        return mappedList;
    }

    /// <summary>
    /// This method saves channel property info
    /// </summary>
    /// <param name="pChannelProperty"></param>
    /// <returns></returns>
    [Route(template: "SaveChannelPropertyInfo")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> SaveChannelPropertyInfo(ChannelProperty pChannelProperty)
    {
       var resp = await getWebService().SaveChannelPropertyInfo(pChannelProperty);
       return resp;
    }
    
    /// <summary>
    /// This uploads Room Type Facilities.
    /// </summary>
    /// <param name="pRoomTypes"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadChannelRoomTypeFacilities")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadChannelRoomTypeFacilities(List<ChannelRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
    {
       var resp = await getWebService().UploadChannelRoomTypeFacilities(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
       return resp;
    }

    /// <summary>
    /// This uploads Room Type Bed Setups.
    /// </summary>
    /// <param name="pRoomTypes"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadChannelBedSetups")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadChannelBedSetups(List<ChannelRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
    {
        var resp = await getWebService().UploadChannelBedSetups(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
        return resp;
    }

    /// <summary>
    /// This method uploads roomtype info to the channel
    /// </summary>
    /// <param name="pRoomTypes"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadChannelRoomTypes")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadChannelRoomTypes(List<ChannelRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
    {
       var resp =  await getWebService().UploadChannelRoomTypes(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
       return resp;
    }

    /// <summary>
    /// This method gets channel room type images
    /// </summary>
    /// <param name="pRoomTypes"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "GetChannelRoomTypeImages")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<IList<ChannelRoomTypeDetails>> GetChannelRoomTypeImages(List<int> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
    {
        var roomImages = await getWebService().GetChannelRoomTypeImages(pVenueID, pChannelID, pChannelPropertyID, pRoomTypes);
        return roomImages;
    }
    

    /// <summary>
    /// This method uploads channel room type images
    /// </summary>
    /// <param name="pImages"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pProductTypeID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadChannelRoomTypesImages")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadChannelRoomTypesImages(List<ImageStruct> pImages, int pVenueID, int pProductTypeID, int pChannelID)
    {
       var resp =  await getWebService().UploadChannelRoomTypesImages(pImages, pVenueID, pProductTypeID, pChannelID);
       return resp;
    }

    /// <summary>
    /// This method  uploads channelinformation
    /// </summary>
    /// <param name="pChannelProperty"></param>
    /// <param name="pInterfaceUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadChannelRoomTypeInfo")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadChannelRoomTypeInfo(ChannelProperty pChannelProperty, int pInterfaceUserID)
    {
        var resp = await getWebService().UploadChannelRoomTypeInfo(pChannelProperty, pInterfaceUserID);
        return resp;
    }

    /// <summary>
    /// This method uploads BDC promotions to database
    /// </summary>
    /// <param name="pBDCPromotions"></param>
    /// <returns></returns>
    [Route(template: "UploadBDCPromotions")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadBDCPromotions(List<BDCPromotionModel> pBDCPromotions)
    {
        var resp = await getWebService().UploadBDCPromotions(pBDCPromotions);
        return resp;
    }

    /// <summary>
    /// This method submits selected promotion for preffered term of Marked as interested
    /// </summary>
    /// <param name="pBDCOpportunity"></param>
    /// <returns></returns>
    [Route(template: "UploadOpportunity")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadOpportunity(BDCOpportunity pBDCOpportunity)
    {
        var resp = await getWebService().UploadOpportunity(pBDCOpportunity);
        return resp;
    }

    /// <summary>
    /// This method  uploads channel discounts
    /// </summary>
    /// <param name="pDiscounts"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadChannelDiscounts")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadChannelDiscounts(List<ChannelDiscount> pDiscounts, int pChannelPropertyID, int pVenueID, int pChannelID)
    {
        var resp = await getWebService().UploadChannelDiscounts(pDiscounts, pChannelPropertyID, pVenueID, pChannelID);
        return resp;
    }

    /// <summary>
    /// This method uploads roomtype descriptions
    /// </summary>
    /// <param name="pDescriptions"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pProductTypeID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadRoomTypeDescriptions")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadRoomTypeDescriptions(List<RoomTypeDescription> pDescriptions, int pVenueID, int pProductTypeID, int pChannelID)
    {
        var resp = await getWebService().UploadRoomTypeDescriptions(pDescriptions, pVenueID, pProductTypeID, pChannelID);
        return resp;
    }

    /// <summary>
    /// This method uploads roomtype expectations
    /// </summary>
    /// <param name="pExpectations"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pProductTypeID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadRoomTypeExpectations")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadRoomTypeExpectations(List<RoomTypeExpectation> pExpectations, int pVenueID, int pChannelPropertyID, int pProductTypeID, int pChannelID)
    {
        var resp = await getWebService().UploadRoomTypeExpectations(pExpectations, pVenueID, pChannelPropertyID, pProductTypeID, pChannelID);
        return resp;
    }

    /// <summary>
    /// This method uploads agent information to channel
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pAgents"></param>
    /// <returns></returns>
    [Route(template: "UploadLordaliaChannelAgents")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadLordaliaChannelAgents(int pVenueID, int pChannelID, List<OnlineAgentModel> pAgents)
    {
        var resp = await getWebService().UploadLordaliaChannelAgents(pVenueID, pChannelID, pAgents);
        return resp;
    }

    /// <summary>
    /// This saves the rates displayed on the calendar
    /// </summary>
    /// <param name="pRateNameIDs"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "SaveCalendarDisplayRates")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> SaveCalendarDisplayRates(List<int> pRateNameIDs, int pActiveUserID)
    {
        var gs = await getWebService().SaveCalendarDisplayRates(pRateNameIDs, pActiveUserID);
        return gs;
    }

    /// <summary>
    /// This method uploads channel offers
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadLordaliaChannelSpecials")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadLordaliaChannelSpecials(List<LordaliaActiveSpecial> pData, int pVenueID, int pChannelID, int pActiveUserID)
    {
        var resp = await getWebService().UploadLordaliaChannelSpecials(pData, pVenueID, pChannelID, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This method Uploads online portal settings
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadOnlinePortalGeneralSettings")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadOnlinePortalGeneralSettings(OnlinePortalGeneralSettigns pData, int pActiveUserID)
    {
        var resp = await getWebService().UploadOnlinePortalGeneralSettings(pData, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This method uploads channel extra products
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadLordaliaChannelExtraProducts")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadLordaliaChannelExtraProducts(List<LordaliaExtraProductDetails> pData, int pVenueID, int pActiveUserID)
    {
        var resp = await getWebService().UploadLordaliaChannelExtraProducts(pData, pVenueID, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This method uploads channel room types
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadLordaliaChannelRoomTypes")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadLordaliaChannelRoomTypes(List<LordaliaRoomTypeDetails> pData, int pVenueID, int pChannelID, int pActiveUserID)
    {
        var resp = await getWebService().UploadLordaliaChannelRoomTypes(pData, pVenueID, pChannelID, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// this method uploads Channel Images
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pActiveUserID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadLordaliaChannelImages")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadLordaliaChannelImages(LordaliaChannelImages pData, int pVenueID, int pActiveUserID, int pChannelID)
    {
        var resp = await getWebService().UploadLordaliaChannelImages(pData, pVenueID, pActiveUserID, pChannelID);
        return resp;
    }

    /// <summary>
    /// This method uploads channel rates
    /// </summary>
    /// <param name="pRatesSetup"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadVenueChannelRates")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadVenueChannelRates(List<RatesSetup> pRatesSetup, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
    {
        var resp = await getWebService().UploadVenueChannelRates(pRatesSetup, pVenueID, pChannelID, pChannelPropertyID, pActiveUserID);
        return resp;
    }
    
    /// <summary>
    /// This method uploads Lordalia enforced field settings to channel desktop
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadEnforcedFieldSettings")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadLordaliaChannelEnforcedFieldSettings(LordaliaGuestFieldSettings pData, int pVenueID, int pActiveUserID)
    {
        var resp = await getWebService().UploadLordaliaChannelEnforcedFieldSettings(pData, pVenueID, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// this method uploads google tag ID to ChannelManager
    /// </summary>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pGoogleTagID"></param>
    /// <returns></returns>
    [Route(template: "UploadGoogleTagID")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadGoogleTagID(int pVenueID, int pChannelID, string pGoogleTagID)
    {
        var resp = await getWebService().UploadGoogleTagID(pVenueID, pChannelID, pGoogleTagID);
        return resp;
    }

    /// <summary>
    /// This method uploads venue general settings
    /// </summary>
    /// <param name="pVenue"></param>
    /// <param name="pActiveUserID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadGeneralSettings")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadGeneralSettings(SdlVenueInfoModel pVenue, int pActiveUserID, int pChannelID)
    {
        var resp = await getWebService().UploadGeneralSettings(pVenue, pActiveUserID, pChannelID);
        return resp;
    }

    /// <summary>
    /// This method uploads venue theme
    /// </summary>
    /// <param name="pTheme"></param>
    /// <param name="pActiveUserID"></param>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "UploadTheme")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadTheme(VenueTheme pTheme, int pActiveUserID, int pChannelID)
    {
        var resp = await getWebService().UploadTheme(pTheme, pActiveUserID, pChannelID);
        return resp;
    }

    /// <summary>
    /// This method loads saved theme from 2WEB
    /// </summary>
    /// <param name="pChannelID"></param>
    /// <returns></returns>
    [Route(template: "LoadTheme")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<VenueTheme> LoadTheme(int pChannelID)
    {
        var theme = await getWebService().LoadTheme(pChannelID);
        return theme;
    }
    
    /// <summary>
    /// This method uploads venue details
    /// </summary>
    /// <param name="pVenue"></param>
    /// <returns></returns>
    [Route(template: "UploadVenueDetails")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadVenueDetails(SdlVenueInfoModel pVenue, int pActiveUserID)
    {
        var resp = await getWebService().UploadVenueDetails(pVenue, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This methodd uploads venue channel settings
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadVenueChannels")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadVenueChannels(List<UploadVenueChannelModel> pData, int pVenueID, int pActiveUserID)
    {
        var resp = await getWebService().UploadVenueChannels(pData, pVenueID, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This method sets up rooms to selected channel to upload to Booking.com
    /// </summary>
    /// <param name="pRooms"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadRoomsToChannel")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadRoomsToChannel(List<ChannelManagementRooms> pRooms, int pVenueID, int pChannelID, int pChannelPropertyID,
        int pActiveUserID)
    {
        var resp = await getWebService().UploadRoomsToChannel(pRooms, pVenueID, pChannelID, pChannelPropertyID, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This method saves contract agreement to 2WEB
    /// </summary>
    /// <param name="pContractDetails"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "SaveContractAgreement")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> SaveContractAgreement(ContractDetailsStruct pContractDetails, int pActiveUserID)
    {
        var resp = await getWebService().SaveContractAgreement(pContractDetails, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This method uploads rate rules
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pChannelPropertyID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadRateRules")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> UploadRateRules(RateRules pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
    {
        var resp = await getWebService().UploadRateRules(pData, pVenueID, pChannelID, pChannelPropertyID, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This method de-actives rate rules
    /// </summary>
    /// <param name="pRateRuleIDs"></param>
    /// <param name="pPublicRateID"></param>
    /// <param name="pVenueID"></param>
    /// <param name="pChannelID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "DeActivateRateRules")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> DeActivateRateRules(List<int> pRateRuleIDs, int pPublicRateID, int pVenueID, int pChannelID, int pActiveUserID)
    {
        var resp = await getWebService().DeActivateRateRules(pRateRuleIDs, pPublicRateID, pVenueID, pChannelID, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This method uploads google hotel settings for SCD
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "UploadGoogleHotelSettings")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> UploadGoogleHotelSettings(LordaliaGoogleHotelSettings pData, int pActiveUserID)
    {
        var resp = await getWebService().UploadLordaliaChannelGoogleHotelSettings(pData, pActiveUserID);
        return resp;
    }

    /// <summary>
    /// This method searches the agent accounts
    /// </summary>
    /// <param name="pSearch"></param>
    /// <returns></returns>
    [Route(template: "online-portal/SearchAgents")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<List<AgentAccount>> SearchAgents(OnlinePortalSearch pSearch)
    {
        var agents = await getWebService().SearchAgents(pSearch);
        return agents;
    }

    /// <summary>
    /// This method uploads a new mapping/unmaps an account
    /// </summary>
    /// <param name="pMappedAgent"></param>
    /// <returns></returns>
    [Route(template: "online-portal/UploadAgentMapping")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<AgentMappingUploadResponseModel> UploadAgentMapping(MappedAgentUploadModel pMappedAgent)
    {
        var agents = await getWebService().OnlinePortalUploadAgentMapping(pMappedAgent);
        return agents;
    }

    /// <summary>
    /// This method removes agent mappings
    /// </summary>
    /// <param name="pMappedAgents"></param>
    /// <returns></returns>
    [Route(template: "online-portal/RemoveAgentMappings")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> RemoveAgentMappings(List<int> pMappedAgents)
    {
        var success = await getWebService().OnlinePortalRemoveAgentMappings(pMappedAgents);
        return success;
    }

    /// <summary>
    /// This method uploads auto cancel settings
    /// </summary>
    /// <param name="pAgentAutoCancelSettings"></param>
    /// <param name="pVenueID"></param>
    /// <returns></returns>
    [Route(template: "online-portal/UploadAgentAutoCancelSettings")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> UploadAgentAutoCancelSettings(List<AgentAutoCancelUploadModel> pAgentAutoCancelSettings, int pVenueID)
    {
        var success = await getWebService().UploadAgentAutoCancelSettings(pAgentAutoCancelSettings, pVenueID);
        return success;
    }

    /// <summary>
    /// This method sends the agent authorisation email
    /// </summary>
    /// <param name="pAuthStruct"></param>
    /// <returns></returns>
    [Route(template: "online-portal/SendAgentAuthEmail")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> SendAgentAuthEmail(OnlinePortalAgentAuthStruct pAuthStruct)
    {
        var success = await getWebService().SendAgentAuthEmail(pAuthStruct);
        return success;
    }

    /// <summary>
    /// This method Adds an Ical Feed to Lordalia
    /// </summary>
    /// <param name="pICalendarFeed"></param>
    /// <returns></returns>
    [Route(template: "AddICalendarFeed")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ICalendarFeedDtoStruct> AddICalendarFeed(ICalendarFeedDtoStruct pICalendarFeed)
    {
        var addedICalendarFeed = await getWebService().AddICalendarFeed(pICalendarFeed);
        return addedICalendarFeed;
    }

    /// <summary>
    /// This method Updates an Ical Feed in Lordalia
    /// </summary>
    /// <param name="pICalendarFeed"></param>
    /// <returns></returns>
    [Route(template: "UpdateICalendarFeed")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ICalendarFeedDtoStruct> UpdateICalendarFeed(ICalendarFeedDtoStruct pICalendarFeed)
    {
        var feed = await getWebService().UpdateICalendarFeed(pICalendarFeed);
        return feed;
    }

    /// <summary>
    /// This method adds/edit Ical Export Feed to Selected room
    /// </summary>
    /// <param name="pDto"></param>
    /// <returns></returns>
    [Route(template: "UpdateRoomICalendarExportFeature")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<ICalenderRoomDtoStruct> UpdateRoomICalendarExportFeature(ICalendarRoomExportICalendarDto pDto)
    {
        var room = await getWebService().UpdateRoomICalendarExportFeature(pDto);
        return room;
    }

    /// <summary>
    /// This method gets reservations Ical Feed's
    /// </summary>
    /// <param name="pReservationIDs"></param>
    /// <returns></returns>
    [Route(template: "GetICalendarFeedsByReservationIDs")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<List<ICalendarFeedToReservationMapping>> GetICalendarFeedsByReservationIDs(List<int> pReservationIDs)
    {
        var feedIDs = await getWebService().GetICalendarFeedsByReservationIDs(pReservationIDs);
        return feedIDs;
    }

    /// <summary>
    /// This method moves a reservation from storage box to hotel.
    /// </summary>
    /// <param name="pReservationID"></param>
    /// <param name="pActiveUserID"></param>
    /// <returns></returns>
    [Route(template: "MoveICalendarReservationFromStorageBox")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<ResponseStruct> MoveICalendarReservationFromStorageBox(int pReservationID, int pActiveUserID)
    {
        var result = await getWebService().MoveICalendarReservationFromStorageBox(pReservationID, pActiveUserID);
        return result;
    }
}
