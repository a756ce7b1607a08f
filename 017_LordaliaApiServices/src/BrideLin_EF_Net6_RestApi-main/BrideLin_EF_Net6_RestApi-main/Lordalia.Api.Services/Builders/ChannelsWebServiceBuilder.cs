/*
 * Forwards channel-management requests to a remote web API and returns whatever that API sends
 * back, deserialised into the type each method asks for. Each public method builds a relative
 * endpoint path, mostly named after the method itself, and appends its arguments as query-string
 * pairs by plain string concatenation. It then passes the path to WebApiCall on the injected
 * ICommunicationWrapper with RestSharp's Get or Post, adding a body object for most posts. The
 * wrapper, set once by the constructor, is the only state the methods read, and no method depends
 * on another having run first. GetVenueChannel alone works on data locally, by filtering the
 * result of GetVenueChannels, and UploadGalleryImages skips the request when it has no images.
 */
using VenueChannelInfo = Infrastructure.Common.Structs.VenueChannelInfo;
using ResponseStruct = Infrastructure.Common.Structs.ResponseStruct;
using ImageStruct = Lordalia.Domain.DTOs.ChannelManagement.ImageStruct;
using RoomTypeExpectation = Lordalia.Domain.DTOs.ChannelManagement.RoomTypeExpectation;
using RoomTypeDescription = Lordalia.Domain.DTOs.ChannelManagement.RoomTypeDescription;
using LordaliaChannelImages = Lordalia.Domain.DTOs.ChannelManagement.LordaliaChannelImages;
using ChannelDiscount = Lordalia.Domain.DTOs.ChannelManagement.ChannelDiscount;
using AirbnbCancelReason = Lordalia.Domain.DTOs.ChannelManagement.AirbnbCancelReason;
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.OnlinePortal;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using static Infrastructure.Common.Structs.ChannelManagement;
using Lordalia.Api.Services.Communication;
using Lordalia.Domain.DTOs.ChannelManagement;
using Lordalia.Domain.DTOs.SPMS2CRS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Every method is a thin async pass-through: it awaits one WebApiCall, or GetVenueChannels in
    /// one case, returns the result unchanged, and lets any exception reach the caller. Any check
    /// of a returned ResponseStruct or bool is therefore left to whoever calls these methods.
    /// </summary>
    public class ChannelsWebServiceBuilder
    {
        private IMapper _mapper;
        /// <summary>
        /// Used by every request in this class, directly or, for GetVenueChannel, through
        /// GetVenueChannels. It is assigned only in the constructor, so all calls on one instance
        /// go through the same wrapper.
        /// </summary>
        private ICommunicationWrapper _restClient;

        /// <summary>
        /// This class is the service communicator between the UI and database for channel management information.
        /// 
        /// The service calls rest api service methods that checks which method of uploading or retriving information
        /// is required.
        /// 
        /// The service makes the call and returns the required objects or updates the required db table in 
        /// the rest service.
        /// </summary>
        /// 
        public ChannelsWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            // No null check is made here: a null restClient is stored as given and only shows up
            // as a NullReferenceException when the first request method runs.
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// Sends three values as query pairs in the order property ID, venue ID, hotel code. For
        /// example, 5, 12 and "ABC" give the path
        /// PullBookingComHotel?pChannelPropertyID=5&amp;pVenueID=12&amp;pHotelCode=ABC, requested
        /// with Get and no body.
        /// </summary>
        public async Task<BookingComDetails> PullBookingComHotel(int pChannelPropertyID, int pVenueID, string pHotelCode)
        {
            /// <summary>
            /// This method will pull all the booking com hotel details when the Gallery is opened.
            /// The information does not contain images.
            /// </summary>
            /// 
            try
            {
                // pHotelCode is joined as given. A null string concatenates as empty text, so the
                // pair becomes pHotelCode= with no value rather than failing here.
                return await _restClient.WebApiCall<BookingComDetails>($"PullBookingComHotel?pChannelPropertyID=" + pChannelPropertyID + "&pVenueID=" + pVenueID + "&pHotelCode=" + pHotelCode, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                // A bare throw rethrows the caught exception with its original stack trace, so a
                // failure inside WebApiCall reaches the caller exactly as raised. Every catch
                // block in this class does the same and adds no handling of its own.
                throw;
            }
        }

        public async Task<bool> GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                // Query keys run venue, channel, then property. For instance 3, 1 and 7 give
                // GetCAPIAuthorised?pVenueID=3&pChannelID=1&pChannelPropertyID=7, and the bool the
                // wrapper yields is returned as the answer.
                return await _restClient.WebApiCall<bool>($"GetCAPIAuthorised?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> GetHotelCode(int pChannelPropertyID)
        {
            try
            {
                // The property ID is the only input. The wrapper's string result is returned
                // unchanged, so whatever string, empty or null, comes back is what the caller
                // gets.
                return await _restClient.WebApiCall<string>($"GetHotelCode?pChannelPropertyID=" + pChannelPropertyID, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<AirbnbCancelReason>> GetAirbnbCancelReasons(int pVenueID, string pWebResNumber)
        {
            try
            {
                // Mixes an int key and a string key. pWebResNumber is appended as given, so venue
                // 4 with reference R-100 yields
                // GetAirbnbCancelReasons?pVenueID=4&pWebResNumber=R-100.
                return await _restClient.WebApiCall<List<AirbnbCancelReason>>($"GetAirbnbCancelReasons?pVenueID=" + pVenueID + "&pWebResNumber=" + pWebResNumber, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pPropertyName, string pOldHotelCode, string pHotelCode, int pActiveUserID)
        {
            /// <summary>
            /// This method will update the hotelcode of a property created at booking.com via the API.
            /// 
            /// This method will be used when a exisitng property is removed completely from booking.com
            /// But jas not been updated on the system yet.
            /// </summary>
            try
            {
                // All six values, both the old and the new hotel code among them, go in the query
                // string of a Get with no body; the three-line layout is only source formatting of
                // one concatenated path. The bool result is passed straight back.
                return await _restClient.WebApiCall<bool>($"UpdatePropertyHotelcode?pChannelPropertyID=" + pChannelPropertyID + "&pVenueID=" + pVenueID +
                                                                                   "&pPropertyName=" + pPropertyName + "&pOldHotelCode=" + pOldHotelCode +
                                                                                   "&pHotelCode=" + pHotelCode + "&pActiveUserID=" + pActiveUserID, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<ChannelProperty>> GetChannelProperties(int pVenueID, int pChannelID)
        {
            /// <summary>
            /// This list is used to populate the mulitple hotelcode combobox
            /// drop down.
            /// </summary>
            try
            {
                // The method is declared to return IList but asks the wrapper for a List, so the
                // object handed back is the List the wrapper produced, exposed through the
                // interface.
                return await _restClient.WebApiCall<List<ChannelProperty>>($"GetChannelProperties?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> RemoveChannelProperty(int pChannelPropertyID, int pVenueID, string pPropertyName, int pActiveUserID)
        {
            /// <summary>
            /// This method is used to remove a channel property completely. The property
            /// will be deleted here, and on external channels if they require it.
            /// 
            /// Only available if api is authorized.
            /// </summary>
            /// 
            try
            {
                // Property ID, venue ID, property name and acting user all travel as query pairs
                // on a Get. The bool result is returned without inspection, so callers have to
                // check it for a false outcome themselves.
                return await _restClient.WebApiCall<bool>($"RemoveChannelProperty?pChannelPropertyID=" + pChannelPropertyID + "&pVenueID=" + pVenueID + 
                                                          "&pPropertyName=" + pPropertyName + "&pActiveUserID=" + pActiveUserID, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<SdlAttractionsModel>> GetVenueAttractions(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                // Query order is venue, then property. The empty string appended after the last
                // value adds no characters to the path, and the List result is returned as IList.
                return await _restClient.WebApiCall<List<SdlAttractionsModel>>($"GetVenueAttractions?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID +"", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<IList<SdlFeePoliciesModel>> GetVenueFeePolicies(int pChannelPropertyID)
        {
            try
            {
                // Takes only the channel property ID, with no venue ID, unlike the neighbouring
                // venue lookups. The policies come back as a List exposed through IList.
                return await _restClient.WebApiCall<List<SdlFeePoliciesModel>>($"GetVenueFeePolicies?pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<SdlRestaurantModel> GetVenueRestaurant(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                // Returns one SdlRestaurantModel rather than a list, keyed by venue and channel
                // property. SaveVenueRestaurant posts the same model type back.
                return await _restClient.WebApiCall<SdlRestaurantModel>($"GetVenueRestaurant?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<IList<PolicySetup>> GetPolicySetups(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                // Same venue-and-property query shape as GetVenueRestaurant, but the result is a
                // list of PolicySetup items exposed as IList; UploadBookingsComPolicySetups posts
                // the same item type.
                return await _restClient.WebApiCall<List<PolicySetup>>($"GetPolicySetups?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<IList<ChannelRoomTypeDetails>> GetChannelRoomTypes(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            /// <summary>
            /// This method will get all the channel room types for an external channel.
            /// </summary>
            try
            {
                // The three IDs are split across lines only for layout; the path is one string,
                // such as GetChannelRoomTypes?pVenueID=2&pChannelID=9&pChannelPropertyID=5 for
                // venue 2, channel 9 and property 5.
                return await _restClient.WebApiCall<List<ChannelRoomTypeDetails>>($"GetChannelRoomTypes?pVenueID=" + pVenueID +
                                                                                  "&pChannelID=" + pChannelID +
                                                                                  "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<IList<ChannelRoomTypeDetails>> GetChannelRoomTypeImages(int pVenueID, int pChannelID, int pChannelPropertyID, List<int> pRoomTypes)
        {
            /// <summary>
            /// This method will get the room type image for an external channel
            /// </summary>
            try
            {
                // Unlike GetChannelRoomTypes this uses Post: the three IDs stay in the query
                // string and pRoomTypes becomes the request body. So IDs 2, 9, 5 with room types
                // 10 and 11 give the same path shape as the plain room type call, with the two
                // room type IDs sent as the body list.
                return await _restClient.WebApiCall<List<ChannelRoomTypeDetails>>($"GetChannelRoomTypeImages?pVenueID=" + pVenueID +
                                                                                  "&pChannelID=" + pChannelID +
                                                                                  "&pChannelPropertyID=" + pChannelPropertyID + "", pRoomTypes, RestSharp.Method.Post);
            }
            catch (Exception) { throw; }
        }

        public async Task<IList<Lordalia.Domain.DTOs.ChannelManagement.ImageStruct>> GetGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            /// <summary>
            /// This method will get the image and thumbnail paths for the property.
            /// </summary>
            /// 
            try
            {
                // The result type is the fully qualified ImageStruct, the same type
                // UploadGalleryImages and UploadGalleryImage post. Images fetched here are
                // therefore of the type those uploads accept.
                return await _restClient.WebApiCall<List<Lordalia.Domain.DTOs.ChannelManagement.ImageStruct>>($"GetGalleryImages?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<ResponseStruct> UploadGalleryImagesToChannel(int pVenueID, int pChannelPropertyID, int pActiveUserID)
        {
            /// <summary>
            /// This method is used to save the images to the external channel. All other operations done in Lordalia 
            /// will be saved and uploaded via the images after the save.
            /// </summary>
            /// 
            /// 
            try
            {
                // Uses Get with no body and passes 300000 as an extra third argument to
                // WebApiCall, which most calls in this class leave out. Only
                // GetLordaliaChannelImages and GetChannelRoomTypeImagesByIDs pass a similar value,
                // 600000.
                return await _restClient.WebApiCall<ResponseStruct>("UploadGalleryImagesToChannel?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "&pActiveUserID=" + pActiveUserID, RestSharp.Method.Get, 300000);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Get the rate codes from the booking com. service
        /// </summary>
        /// <param name="pRateNameIDs">A list of rate name ids</param>
        /// <returns>A list od rate codes and valid dates</returns>
        public async Task<List<RoomRateInfo>> GetRoomRateInfo(List<int> pRateNameIDs)
        {
            try
            {
                // The path has no query string at all; every rate name ID travels in the posted
                // list. An empty list is still posted, because nothing here checks the count.
                return await _restClient.WebApiCall<List<RoomRateInfo>>("GetRoomRateInfo",pRateNameIDs, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<BookingComRoomTypeMapping> GetBookingComRoomTypeMatch(List<WebRoomType> pChannelRoomTypes, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            /// <summary>
            /// This method will get the current room type data from booking.com
            /// 
            /// A list of mapped room types will be returned.
            /// </summary>
            try
            {
                // The channel room types are posted as the body while venue, channel and property
                // IDs ride in the query. One BookingComRoomTypeMapping comes back rather than a
                // list; GetWebRoomTypes returns the WebRoomType list type this call takes.
                return await _restClient.WebApiCall<BookingComRoomTypeMapping>($"GetBookingComRoomTypeMatch?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID  + "", pChannelRoomTypes, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> SaveVenueRestaurant(SdlRestaurantModel pRestaurant, int pVenueID)
        {
            try
            {
                // Only the venue ID is in the query; the restaurant model itself is the body, and
                // the bool result is returned unchanged.
                return await _restClient.WebApiCall<bool>($"SaveVenueRestaurant?pVenueID=" + pVenueID + "", pRestaurant, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> SaveVenueFeePolicies(List<SdlFeePoliciesModel> pFeePolicies)
        {
            try
            {
                // The path is the bare endpoint name and the whole list is the body, so no ID is
                // sent beside the fee policies themselves.
                return await _restClient.WebApiCall<bool>($"SaveVenueFeePolicies", pFeePolicies, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> SaveVenueAttractions(List<SdlAttractionsModel> pAttractions)
        {
            try
            {
                // Built the same way as SaveVenueFeePolicies: a bare path with the attractions
                // list as the body and a bool result.
                return await _restClient.WebApiCall<bool>($"SaveVenueAttractions", pAttractions, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadVenueFeePolicies(List<SdlFeePoliciesModel> pFeePolicies, int pChannelID)
        {
            try
            {
                // Posts the same fee-policy list type as SaveVenueFeePolicies, but names a channel
                // in the query and returns a ResponseStruct instead of a bool.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadVenueFeePolicies?pChannelID="+ pChannelID + "", pFeePolicies, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> SaveChannelPropertyInfo(ChannelProperty pChannelProperty)
        {
            try
            {
                // Body-only post of a single ChannelProperty; the ResponseStruct from the wrapper
                // is returned as it is.
                return await _restClient.WebApiCall<ResponseStruct>($"SaveChannelPropertyInfo", pChannelProperty, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadGalleryImages(List<Lordalia.Domain.DTOs.ChannelManagement.ImageStruct> pImages, int pVenueID, int pChannelPropertyID, int pActiveUserID, bool pUploadToChannel)
        {
            try
            {
                // The null-or-empty guard makes this the only method here that can return without
                // any request: with pImages null or holding zero items, nothing is sent.
                if (pImages != null && pImages.Count > 0)
                {
                    // pUploadToChannel is a bool, so concatenation writes True or False. Venue 12,
                    // property 5, user 3 and true give
                    // UploadGalleryImages?pVenueID=12&pChannelPropertyID=5&pActiveUserID=3&pUploadToChannel=True,
                    // with the image list as the body.
                    return await _restClient.WebApiCall<ResponseStruct>($"UploadGalleryImages?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "&pActiveUserID=" + pActiveUserID + "&pUploadToChannel=" + pUploadToChannel + "", pImages, RestSharp.Method.Post);
                }
                else
                {
                    // A locally built success: ID echoes the channel property ID and Result is
                    // true, so a caller that checks Result sees success. For property 5 that is ID
                    // 5 and Result true; no other ResponseStruct member is set here.
                    return new ResponseStruct() { ID = pChannelPropertyID, Result = true };
                }
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadGalleryImage(Lordalia.Domain.DTOs.ChannelManagement.ImageStruct pImage, int pVenueID, int pChannelPropertyID)
        {
            try
            {
                // Posts one ImageStruct rather than a list and, unlike UploadGalleryImages, has no
                // null guard, so a null pImage is handed on to the wrapper unchanged.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadGalleryImage?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "", pImage, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadBookingsComPolicySetups(List<PolicySetup> pPolicies, bool pToBookingCom, int pVenueID, int pChannelPropertyID)
        {
            try
            {
                // The endpoint is UploadPolicySetups, not the method's own name. pToBookingCom is
                // written as True or False, so false, 4 and 5 produce
                // UploadPolicySetups?pToBookingCom=False&pVenueID=4&pChannelPropertyID=5, with the
                // policies as body.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadPolicySetups?pToBookingCom=" + pToBookingCom + "&pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "",pPolicies, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> GetChannelReservation(int pVenueID, string pWebRef, int pResID, int pChannelID, int pActiveUserID)
        {
            /// <summary>
            /// This method will get a channel reservation.
            /// </summary>
            /// 
            try
            {
                // Five values go in the query of a Get; the string pWebRef sits between the venue
                // ID and the reservation ID. The result is only a bool, not reservation data.
                return await _restClient.WebApiCall<bool>($"GetChannelReservation?pVenueID=" + pVenueID + "&pWebRef=" + pWebRef + "&pResID=" + pResID + "&pChannelID=" + pChannelID + "&pActiveUserID=" + pActiveUserID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadChannelVenueInfo(ChannelProperty pChannelProperty, string pGeneralFirstname, string pGeneralLastname, int pActiveUserID)
        {
            try
            {
                // The first and last name strings are appended as given, ahead of the user ID, and
                // the ChannelProperty is posted as the body. A null name becomes an empty value,
                // as with any string concatenated here.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadChannelVenueInfo?pGeneralFirstname="+ pGeneralFirstname + "&pGeneralLastname="+ pGeneralLastname + "&pActiveUserID="+ pActiveUserID + "", pChannelProperty, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadChannelRoomTypeFacilities(List<ChannelRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            try
            {
                // Query keys follow property, venue, channel, a different order from the parameter
                // list, so reading the path against the signature needs care. The room type list
                // is the body.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadChannelRoomTypeFacilities?pChannelPropertyID="+ pChannelPropertyID + "&pVenueID="+ pVenueID + "&pChannelID="+ pChannelID + "", pRoomTypes, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadChannelBedSetups(List<ChannelRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            try
            {
                // Built exactly like UploadChannelRoomTypeFacilities, key order included; only the
                // endpoint name differs.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadChannelBedSetups?pChannelPropertyID=" + pChannelPropertyID + "&pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", pRoomTypes, RestSharp.Method.Post);
            }
            catch (Exception) { throw; }
        }

        public async Task<ResponseStruct> UploadChannelRoomTypes(List<ChannelRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            try
            {
                // The third method with this argument shape. All three room type uploads post the
                // same ChannelRoomTypeDetails list type, so one list can be passed to each of
                // them.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadChannelRoomTypes?pChannelPropertyID=" + pChannelPropertyID + "&pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", pRoomTypes, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadChannelRoomTypesImages(List<Lordalia.Domain.DTOs.ChannelManagement.ImageStruct> pImages, int pVenueID, int pProductTypeID, int pChannelID)
        {
            try
            {
                // Keys the upload by pProductTypeID instead of a channel property, with venue and
                // channel after it and the image list as body.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadChannelRoomTypesImages?pProductTypeID="+ pProductTypeID +"&pVenueID="+ pVenueID +"&pChannelID="+ pChannelID +"", pImages, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadChannelRoomTypeInfo(ChannelProperty pChannelProperty, int pInterfaceUserID)
        {
            try
            {
                // Takes an interface user ID rather than the pActiveUserID used elsewhere, and
                // posts the whole ChannelProperty as the body.
                return await _restClient.WebApiCall<ResponseStruct>("UploadChannelRoomTypeInfo?pInterfaceUserID="+ pInterfaceUserID +"", pChannelProperty, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadChannelRateInfo(int pChannelID, int pChannelPropertyID)
        {
            try
            {
                // A Get with two IDs and no body: only the channel and property are named here,
                // and no rate data is sent from this side.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadChannelRateInfo?pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadBDCPromotions(List<BDCPromotionModel> pBDCPromotions)
        {
            try
            {
                // Body-only post; the promotion list carries all the data, and GetBDCPromotions
                // returns the same item type.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadBDCPromotions", pBDCPromotions, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadOpportunity(BDCOpportunity pBDCOpportunity)
        {
            try
            {
                // Posts a single BDCOpportunity with no query string; GetBDCOpportunities returns
                // a list of the same type.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadOpportunity", pBDCOpportunity, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadChannelDiscounts(List<ChannelDiscount> pDiscounts, int pChannelPropertyID, int pVenueID, int pChannelID)
        {
            try
            {
                // Query order is property, venue, channel, and the discount list is the body.
                // GetChannelDiscounts returns the same ChannelDiscount type, keyed by venue,
                // channel and property.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadChannelDiscounts?pChannelPropertyID="+ pChannelPropertyID + "&pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", pDiscounts, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadRoomTypeDescriptions(List<RoomTypeDescription> pDescriptions, int pVenueID, int pProductTypeID, int pChannelID)
        {
            try
            {
                // Keyed by venue, product type and channel, with the description list as the body;
                // GetRoomTypeDescriptions reads the same type with the same three keys.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadRoomTypeDescriptions?pVenueID="+ pVenueID +"&pProductTypeID="+ pProductTypeID +"&pChannelID="+ pChannelID +"", pDescriptions, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadRoomTypeExpectations(List<RoomTypeExpectation> pExpectations, int pVenueID, int pChannelProperty, int pProductTypeID, int pChannelID)
        {
            try
            {
                // The query key here is pChannelProperty, without the ID suffix the other methods
                // use. Venue 2, property 5, product type 30 and channel 9 give
                // UploadRoomTypeExpectations?pVenueID=2&pChannelProperty=5&pProductTypeID=30&pChannelID=9.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadRoomTypeExpectations?pVenueID="+ pVenueID +"&pChannelProperty="+ pChannelProperty +"&pProductTypeID="+ pProductTypeID +"&pChannelID="+ pChannelID +"", pExpectations, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> CheckBookingComVenueStatus(int pChannelPropertyID, string pCheckType)
        {
            /// <summary>
            /// This method will check if the status of the property can be activated.
            /// </summary>
            try
            {
                // pCheckType is a free string appended as given after the property ID; the outcome
                // of the check comes back as a ResponseStruct.
                return await _restClient.WebApiCall<ResponseStruct>($"CheckBookingComVenueStatus?pChannelPropertyID=" + pChannelPropertyID + "&pCheckType=" + pCheckType + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> OpenChannelRooms(int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            try
            {
                // A Get whose three IDs form the whole request; no body is sent, and the
                // ResponseStruct is returned untouched.
                return await _restClient.WebApiCall<ResponseStruct>($"OpenChannelRooms?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "&pChannelID=" + pChannelID + "", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<List<WebRoomType>> GetWebRoomTypes(int pVenueID, int pChannelID)
        {
            /// <summary>
            /// This method will get web room types
            /// </summary>
            try
            {
                // Returns the WebRoomType list type that GetBookingComRoomTypeMatch takes as its
                // body, so this result can be passed straight to that call.
                return await _restClient.WebApiCall<List<WebRoomType>>($"GetWebRoomTypes?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<ResponseStruct> UploadVenueDetails(SdlVenueInfoModel pVenue, int pActiveUserID)
        {
            try
            {
                // The whole SdlVenueInfoModel is the body and only the acting user is in the
                // query; UploadGeneralSettings posts the same model type with a channel ID added.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadVenueDetails?pActiveUserID=" + pActiveUserID + "", pVenue, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadVenueChannels(List<UploadVenueChannelModel> pData, int pVenueID, int pActiveUserID)
        {
            try
            {
                // The channel list is the body; in the path the user ID comes before the venue ID,
                // the reverse of the parameter order.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadVenueChannels?pActiveUserID=" + pActiveUserID + "&pVenueID=" + pVenueID + "", pData, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadReservations(int pVenueID, int pActiveUserID)
        {
            try
            {
                // A Get carrying only the user and venue IDs; no reservation data is sent from
                // here.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadReservations?pActiveUserID=" + pActiveUserID + "&pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadRoomRoomTypes(int pVenueID, int pActiveUserID)
        {
            try
            {
                // Same two-ID Get shape as UploadReservations, differing only in the endpoint
                // name.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadRoomRoomTypes?pActiveUserID=" + pActiveUserID + "&pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadRateInfo(int pRateNameID, int pChannelID, bool pOwnWebsiteChannel, int pActiveUserID, string pRateChannels)
        {
            try
            {
                // Five values including a bool and a string. Rate 8, channel 2, false, user 3 and
                // rate channels "A" give
                // UploadRateInfo?pRateNameID=8&pChannelID=2&pOwnWebsiteChannel=False&pActiveUserID=3&pRateChannels=A.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadRateInfo?pRateNameID=" + pRateNameID + "&pChannelID=" + pChannelID + "&pOwnWebsiteChannel="+ pOwnWebsiteChannel + "&pActiveUserID="+ pActiveUserID + "&pRateChannels="+ pRateChannels +"", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<bool> SaveCalendarDisplayRates(List<int> pRateNameIDs, int pActiveUserID)
        {
            try
            {
                // The rate name IDs are the body and the user ID is in the query; the bool result
                // is returned unchanged.
                return await _restClient.WebApiCall<bool>($"SaveCalendarDisplayRates?pActiveUserID=" + pActiveUserID + "", pRateNameIDs, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<List<ChannelManagementRates>> GetVenueChannelsRates(int pVenueID)
        {
            try
            {
                // Venue-only lookup returning a list of ChannelManagementRates.
                return await _restClient.WebApiCall<List<ChannelManagementRates>>($"GetVenueChannelsRates?pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<string> GetChannelContractURL(int pChannelID)
        {
            try
            {
                // Returns the string the wrapper yields for the channel, unchanged.
                return await _restClient.WebApiCall<string>($"GetChannelContractURL?pChannelID="+ pChannelID +"", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<VenueChannelInfo>> GetVenueChannels(int pVenueID)
        {
            try
            {
                // Source list for GetVenueChannel; the wrapper's List is returned unchanged, so
                // every channel for the venue is included.
                return await _restClient.WebApiCall<List<VenueChannelInfo>>($"GetVenueChannels?pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<SaveCommsStruct>> GetVenueChannelsSaveComms(int pVenueID)
        {
            try
            {
                // Same venue-only query as GetVenueChannels but deserialised into SaveCommsStruct
                // items.
                return await _restClient.WebApiCall<List<SaveCommsStruct>>($"GetVenueChannelsSaveComms?pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<VenueChannelInfo> GetVenueChannel(int pVenueID, int pChannelID)
        {
            try
            {
                // Fetches every channel for the venue, then keeps the first whose
                // Channel.ChannelID equals pChannelID. With none matching, FirstOrDefault returns
                // null; with duplicates, the earliest in list order wins. A null list from
                // GetVenueChannels makes Where throw ArgumentNullException.
                return (await GetVenueChannels(pVenueID)).Where(C => C.Channel.ChannelID == pChannelID).FirstOrDefault();
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> DeleteVenueInfoFromInternet(int pVenueID, int pActiveUserID)
        {
            try
            {
                // Deletion requested via Get with user and venue IDs only; the ResponseStruct
                // carries the outcome.
                return await _restClient.WebApiCall<ResponseStruct>($"DeleteVenueInfoFromInternet?pActiveUserID=" + pActiveUserID + "&pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<RoomsSetup>> GetVenueChannelRooms(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                // A plain concatenated string, not interpolated, built the same way as the others;
                // three IDs give a list of RoomsSetup, the settings UploadRoomsToChannel posts
                // rooms against.
                return await _restClient.WebApiCall<List<RoomsSetup>>("GetVenueChannelRooms?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID="+ pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<List<PolicySetup>> GetChannelRoomRates(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                // Returns PolicySetup items, the same type as GetPolicySetups, but keyed by venue,
                // channel and property. No empty string follows the last ID here.
                return await _restClient.WebApiCall<List<PolicySetup>>($"GetChannelRoomRates?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID, RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadRoomsToChannel(List<Lordalia.Domain.DTOs.ChannelManagement.ChannelManagementRooms> pRooms, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            try
            {
                // The rooms list is posted as the body, with the user ID first in the query ahead
                // of venue, channel and property.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadRoomsToChannel?pActiveUserID=" + pActiveUserID + "&pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID + "",pRooms, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<List<RatesSetup>> GetVenueChannelRates(int pVenueID, int pChannelID)
        {
            try
            {
                // Returns the RatesSetup list that UploadVenueChannelRates posts back, keyed by
                // venue and channel only.
                return await _restClient.WebApiCall<List<RatesSetup>>($"GetVenueChannelRates?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<ComboStruct>> GetChannelRateSelection(int pVenueID, int pChannelID)
        {
            /// <summary>
            /// This method will get a list of channel rates
            /// </summary>
            /// 
            try
            {
                // Results come as ComboStruct items for the given venue and channel.
                return await _restClient.WebApiCall<List<ComboStruct>>($"GetChannelRateSelection?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadVenueChannelRates(List<RatesSetup> pRatesSetup, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            try
            {
                // Posts a RatesSetup list, the type GetVenueChannelRates returns, with four IDs in
                // the query.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadVenueChannelRates?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID + "&pActiveUserID=" + pActiveUserID + "", pRatesSetup, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> SaveContractAgreement(ContractDetailsStruct pContractDetails, int pActiveUserID)
        {
            try
            {
                // Contract details are the body; only the acting user is in the query.
                return await _restClient.WebApiCall<ResponseStruct>($"SaveContractAgreement?pActiveUserID=" + pActiveUserID + "", pContractDetails, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<List<LordaliaActiveSpecial>> GetLordaliaChannelActiveSpecials(int pVenueID, int pChannelID)
        {
            /// <summary>
            /// This method will get active specials for a venuw mapped to a lordalia channel
            /// </summary>
            /// 
            try
            {
                // Returns LordaliaActiveSpecial items, the type UploadLordaliaChannelSpecials
                // posts, keyed by venue and channel.
                return await _restClient.WebApiCall<List<LordaliaActiveSpecial>>($"GetLordaliaChannelActiveSpecials?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", RestSharp.Method.Get);
            }
            catch (Exception)
            {throw;}
        }

        public async Task<List<LordaliaSpecial>> GetAllLordaliaChannelSpecials(int pVenueID)
        {
            /// <summary>
            /// This method will get all specials from the channel (active and inactive)
            /// </summary>
            try
            {
                // Takes only a venue ID, unlike the active-specials call, which also needs a
                // channel, and returns LordaliaSpecial items.
                return await _restClient.WebApiCall<List<LordaliaSpecial>>($"GetAllLordaliaChannelSpecials?pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception){ throw; }
        }

        public async Task<LordaliaChannelImages> GetLordaliaChannelImages(int pVenueID, int pChannelID)
        {
            /// <summary>
            /// This method will get the stored images for a lordalia channel
            /// </summary>
            /// 
            try
            {
                // A Get that also passes 600000 to WebApiCall, twice the value
                // UploadGalleryImagesToChannel passes.
                return await _restClient.WebApiCall<LordaliaChannelImages>($"GetLordaliaChannelImages?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", RestSharp.Method.Get, 600000);
            }
            catch (Exception)
            {throw;}
        }

        public async Task<List<RoomTypeImageStruct>> GetChannelRoomTypeImagesByIDs(int pVenueID, int pChannelID, List<int> pRoomTypeIDs)
        {
            /// <summary>
            /// This method will get a list of images for room types based on product type ids
            /// </summary>
            /// 
            try
            {
                // A Post that also passes 600000: the room type IDs are the body, venue and
                // channel are in the query, and the result is a flat list of RoomTypeImageStruct.
                return await _restClient.WebApiCall<List<RoomTypeImageStruct>>($"GetChannelRoomTypeImagesByIDs?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", pRoomTypeIDs, RestSharp.Method.Post, 600000);
            }
            catch (Exception) { throw; }
        }

        public async Task<List<LordaliaExtraProductDetails>> GetLordaliaChannelExtraProducts(int pVenueID)
        {
            /// <summary>
            /// This method will get the extra product details for a lordalia channel
            /// </summary>
            try
            {
                // Venue-only lookup returning LordaliaExtraProductDetails, the type
                // UploadLordaliaChannelExtraProducts posts.
                return await _restClient.WebApiCall<List<LordaliaExtraProductDetails>>($"GetLordaliaChannelExtraProducts?pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<Infrastructure.Common.Structs.ChannelManagement.RoomTypeDetails>> GetLordaliaChannelRoomTypes(int pVenueID, int pChannelID, bool pIncludeImages)
        {
            /// <summary>
            /// This method will get all details for a lordalia channel for a venue
            /// </summary>
            try
            {
                // pIncludeImages is written as True or False, so venue 2, channel 9 and false end
                // the path with &pIncludeImages=False. The fully qualified RoomTypeDetails type is
                // requested.
                return await _restClient.WebApiCall<List<Infrastructure.Common.Structs.ChannelManagement.RoomTypeDetails>>($"GetLordaliaChannelRoomTypes?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pIncludeImages=" + pIncludeImages + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ChannelInternetRoomTypeDetails> GetInternetRoomTypeDetails(int pVenueID, int pProductTypeID)
        {
            /// <summary>
            /// This method will get the Internet room type details for a venue
            /// </summary>
            try
            {
                // Product type comes before venue in this query string, the reverse of the
                // parameter order.
                return await _restClient.WebApiCall<ChannelInternetRoomTypeDetails>("GetInternetRoomTypeDetails?pProductTypeID=" + pProductTypeID + "&pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<RoomTypeDescription>> GetRoomTypeDescriptions(int pVenueID, int pChannelID, int pProductTypeID)
        {
            /// <summary>
            /// This method will get description details for a particular venue
            /// </summary>
            try
            {
                // Three IDs give a list of RoomTypeDescription, the type
                // UploadRoomTypeDescriptions posts.
                return await _restClient.WebApiCall<List<RoomTypeDescription>>($"GetRoomTypeDescriptions?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pProductTypeID=" + pProductTypeID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<RoomTypeExpectation>> GetRoomTypeExpectations(int pVenueID, int pChannelID, int pChannelPropertyID, int pProductTypeID)
        {
            /// <summary>
            /// This method will get expectations set up per product type for a channel/OTA
            /// </summary>
            /// 
            try
            {
                // Four IDs, channel property included, select the expectations;
                // UploadRoomTypeExpectations sends the same type back under a pChannelProperty
                // key.
                return await _restClient.WebApiCall<List<RoomTypeExpectation>>("GetRoomTypeExpectations?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID + "&pProductTypeID=" + pProductTypeID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<Language>> GetLanguages()
        {
            try
            {
                // No parameters, so the path is the bare endpoint name on every call.
                return await _restClient.WebApiCall<List<Language>>("GetLanguages", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<IList<ChannelRoomTypeFacility>> GetAllRoomTypeFacilities()
        {
            try
            {
                // Likewise parameterless; the List result is exposed as IList.
                return await _restClient.WebApiCall<List<ChannelRoomTypeFacility>>("GetAllRoomTypeFacilities", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<List<UploadedRateRule>> GetUploadedRateRules(int pProductTypeID, int pPublicRateID, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            /// <summary>
            /// This method will get uploaded rule items on a Venue channel for a room type rate code. 
            /// </summary>
            try
            {
                // Five IDs, product type first, pick out one room type and public rate on a
                // channel property.
                return await _restClient.WebApiCall<List<UploadedRateRule>>($"GetUploadedRateRules?pProductTypeID=" + pProductTypeID + "&pPublicRateID=" + pPublicRateID + "&pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadLordaliaChannelEnforcedFieldSettings(LordaliaGuestFieldSettings pData, int pVenueID, int pActiveUserID)
        {
            /// <summary>
            /// This method will upload enforced field settings
            /// </summary>
            try
            {
                // The settings object is the body, with venue and acting user in the query.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadLordaliaChannelEnforcedFieldSettings?pVenueID=" + pVenueID + "&pActiveUserID=" + pActiveUserID + "", pData, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
            
        }

        public async Task<ResponseStruct> UploadGoogleTagID(int pVenueID, int pChannelID, string pGoogleTagID)
        {
            try
            {
                // pGoogleTagID is appended as given on a Get with no body; a null tag becomes an
                // empty value.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadGoogleTagID?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pGoogleTagID=" + pGoogleTagID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadGeneralSettings(SdlVenueInfoModel pVenue, int pActiveUserID, int pChannelID)
        {
            try
            {
                // Same model type as UploadVenueDetails, but adds the channel ID to the query.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadGeneralSettings?pActiveUserID=" + pActiveUserID + "&pChannelID=" + pChannelID + "", pVenue, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadTheme(VenueTheme pTheme, int pActiveUserID, int pChannelID)
        {
            try
            {
                // Posts a VenueTheme with user and channel in the query; LoadTheme fetches the
                // same type.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadTheme?pActiveUserID=" + pActiveUserID + "&pChannelID=" + pChannelID + "", pTheme, RestSharp.Method.Post);
            }
            catch (Exception) { throw; }
        }

        public async Task<VenueTheme> LoadTheme(int pChannelID)
        {
            try
            {
                // Keyed only by channel, with no venue ID, and returns one VenueTheme.
                return await _restClient.WebApiCall<VenueTheme>($"LoadTheme?pChannelID=" + pChannelID + "", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<ResponseStruct> UploadLordaliaChannelImages(LordaliaChannelImages pData, int pVenueID, int pActiveUserID, int pChannelID)
        {
            try
            {
                // Posts the LordaliaChannelImages type that GetLordaliaChannelImages returns, but
                // without the extra 600000 argument that call passes.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadLordaliaChannelImages?pVenueID=" + pVenueID + "&pActiveUserID=" + pActiveUserID + "&pChannelID=" + pChannelID + "", pData, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadLordaliaRoomTypeImages(List<IPMS2WEBImageStruct> pImages, int pVenueID, int pChannelID)
        {
            try
            {
                // Posts images through the IPMS2WEBImageStruct interface type rather than
                // ImageStruct.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadLordaliaRoomTypeImages?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", pImages, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadLordaliaChannelRoomTypes(List<LordaliaRoomTypeDetails> pData, int pVenueID, int pChannelID, int pActiveUserID)
        {
            try
            {
                // The room type list is the body; venue, channel and user are in the query.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadLordaliaChannelRoomTypes?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pActiveUserID=" + pActiveUserID + "", pData, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadLordaliaChannelExtraProducts(List<LordaliaExtraProductDetails> pData, int pVenueID, int pActiveUserID)
        {
            try
            {
                // The extra product list is the body; only venue and user are in the query.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadLordaliaChannelExtraProducts?pVenueID=" + pVenueID + "&pActiveUserID=" + pActiveUserID + "", pData, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadLordaliaChannelSpecials(List<LordaliaActiveSpecial> pData, int pVenueID, int pChannelID, int pActiveUserID)
        {
            /// <summary>
            /// This method will upload Online portal specials
            /// </summary>
            try
            {
                // Specials list as body, with venue, channel and user in the query.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadLordaliaChannelSpecials?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pActiveUserID=" + pActiveUserID + "", pData, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadOnlinePortalGeneralSettings(OnlinePortalGeneralSettigns pData, int pActiveUserID)
        {
            /// <summary>
            /// This method will upload Online portal general settings
            /// </summary>
            try
            {
                // Only the acting user is in the query; the settings object is the body.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadOnlinePortalGeneralSettings?pActiveUserID=" + pActiveUserID + "", pData, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> UploadRateRules(RateRules pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            /// <summary>
            /// This method will upload rate rules for all the philosopy types for one rate code
            /// </summary>
            /// 
            try
            {
                // Posts one RateRules object with four IDs in the query; the result is a bool, not
                // a ResponseStruct.
                return await _restClient.WebApiCall<bool>($"UploadRateRules?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID + "&pActiveUserID=" + pActiveUserID + "", pData, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> DeActivateRateRules(List<int> pRateRuleIDs, int pPublicRateID, int pVenueID, int pChannelID, int pActiveUserID)
        {
            /// <summary>
            /// This method will deactivate rate rules
            /// </summary>
            try
            {
                // The IDs of the rules are the body, and pPublicRateID is the last query pair with
                // no empty string after it, so user 3 and public rate 6 end the path with
                // &pActiveUserID=3&pPublicRateID=6.
                return await _restClient.WebApiCall<bool>($"DeActivateRateRules?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pActiveUserID=" + pActiveUserID + "&pPublicRateID=" + pPublicRateID, pRateRuleIDs, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<List<OnlineAgentModel>> GetLordaliaChannelAgents(int pVenueID, int pChannelID)
        {
            try
            {
                // Returns OnlineAgentModel items, the type UploadLordaliaChannelAgents posts.
                return await _restClient.WebApiCall<List<OnlineAgentModel>>($"GetLordaliaChannelAgents?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<BDCPromotionModel>> GetBDCPromotions(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                // Venue and property select the promotions; the list type matches what
                // UploadBDCPromotions posts.
                return await _restClient.WebApiCall<List<BDCPromotionModel>>($"GetBDCPromotions?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<BDCOpportunity>> GetBDCOpportunities(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                // Same venue-and-property query as GetBDCPromotions, returning BDCOpportunity
                // items.
                return await _restClient.WebApiCall<List<BDCOpportunity>>($"GetBDCOpportunities?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<ChannelDiscount>> GetChannelDiscounts(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                // Three IDs select the discounts; the result type matches what
                // UploadChannelDiscounts posts.
                return await _restClient.WebApiCall<List<ChannelDiscount>>($"GetChannelDiscounts?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<ResponseStruct> RemoveRoomsFromChannel(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            /// <summary>
            /// This method will remove a room from a channel.
            /// </summary>
            try
            {
                // Removal via Get; the three IDs are the whole request.
                return await _restClient.WebApiCall<ResponseStruct>($"RemoveRoomsFromChannel?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            /// <summary>
            /// This method will remove Booking.com images
            /// </summary>
            /// 
            try
            {
                // A Get with venue and property only, the same ID pair GetGalleryImages uses to
                // read the images.
                return await _restClient.WebApiCall<ResponseStruct>($"DeleteGalleryImages?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadLordaliaChannelAgents(int pVenueID, int pChannelID, List<OnlineAgentModel> pAgents)
        {
            try
            {
                // The agent list is the body, venue and channel are in the query; the list is the
                // last parameter, unlike most uploads here.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadLordaliaChannelAgents?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", pAgents, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadLordaliaChannelGoogleHotelSettings(LordaliaGoogleHotelSettings pData, int pActiveUserID)
        {
            try
            {
                // The settings object is the body and the acting user the only query pair.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadLordaliaChannelGoogleHotelSettings?pActiveUserID=" + pActiveUserID + "", pData, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<List<AgentAccount>> OnlinePortalGetOnlineAgentAccounts()
        {
            /// <summary>
            /// This method will get all OTA online agents
            /// </summary>
            try
            {
                // Parameterless, so the path is the bare endpoint name.
                return await _restClient.WebApiCall<List<AgentAccount>>("OnlinePortalGetOnlineAgentAccounts", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<LordaliaChannelLoadStruct> LoadLordaliaChannelData(string pIncludes, int pVenueID, int pChannelID)
        {
            try
            {
                // pIncludes is a string placed first and appended as given, so its content goes
                // into the query unchanged.
                return await _restClient.WebApiCall<LordaliaChannelLoadStruct>($"LoadLordaliaChannelData?pIncludes=" + pIncludes + "&pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<AgentVenueMapping>> OnlinePortalGetVenuesMappedAgentAccounts(int pVenueID)
        {
            /// <summary>
            /// This method will retrieve mapped Agent accounts
            /// </summary>
            try
            {
                // Venue-only lookup returning AgentVenueMapping items.
                return await _restClient.WebApiCall<List<AgentVenueMapping>>($"OnlinePortalGetVenuesMappedAgentAccounts?pVenueID="+ pVenueID +"", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<int> GetOnlinePortalRateID(int pVenueID)
        {
            try
            {
                // Returns a bare int; the wrapper's deserialised value is passed through as it is.
                return await _restClient.WebApiCall<int>($"GetOnlinePortalRateID?pVenueID=" + pVenueID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<List<OnlinePortalRate>> GetAgentVenueRates(int pVenueID, int pAgentID)
        {
            /// <summary>
            /// This method will get rates for the agent
            /// </summary>
            /// 
            try
            {
                // Venue and agent IDs select the rates; results come as OnlinePortalRate items.
                return await _restClient.WebApiCall<List<OnlinePortalRate>>($"GetAgentVenueRates?pVenueID=" + pVenueID + "&pAgentID=" + pAgentID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<AgentAutoCancelReservationsStruct> LoadAgentAutoCancelSettings(int pAutoCancelID)
        {
            /// <summary>
            /// This method will get the auto cancel settings for an agent
            /// </summary>
            /// 
            try
            {
                // Keyed only by the auto-cancel ID, with no venue ID, and returns one settings
                // struct.
                return await _restClient.WebApiCall<AgentAutoCancelReservationsStruct>($"LoadAgentAutoCancelSettings?pAutoCancelID=" + pAutoCancelID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> SaveOnlinePortalRateID(int pVenueID, int pRateNameID)
        {
            try
            {
                // Posts with a null body argument, so both values ride in the query string: venue
                // 4 and rate 8 give SaveOnlinePortalRateID?pVenueID=4&pRateNameID=8.
                return await _restClient.WebApiCall<bool>($"SaveOnlinePortalRateID?pVenueID=" + pVenueID + "&pRateNameID=" + pRateNameID + "", null, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<List<AgentAccount>> SearchAgents(OnlinePortalSearch pSearch)
        {
            /// <summary>
            /// This method will search for agents based on the search criteria
            /// </summary>
            /// 
            try
            {
                // The endpoint is OnlinePortalSearchAgents, not the method's own name; the search
                // object is the body.
                return await _restClient.WebApiCall<List<AgentAccount>>("OnlinePortalSearchAgents", pSearch, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<AgentMappingUploadResponseModel> OnlinePortalUploadAgentMapping(MappedAgentUploadModel pMappedAgent)
        {
            /// <summary>
            /// This method will save the mapped agent details.
            /// </summary>
            /// 
            try
            {
                // Body-only post of the mapped agent; a dedicated response model comes back
                // instead of a ResponseStruct.
                return await _restClient.WebApiCall<AgentMappingUploadResponseModel>("OnlinePortalUploadAgentMapping", pMappedAgent, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> UploadAgentAutoCancelSettings(List<AgentAutoCancelUploadModel> pAgentAutoCancelSettings, int pVenueID)
        {
            /// <summary>
            /// THis method will save changes for agent auto cancel settings
            /// </summary>
            /// 
            try
            {
                // The settings list is the body and the venue ID the only query pair; the result
                // is a bool.
                return await _restClient.WebApiCall<bool>($"UploadAgentAutoCancelSettings?pVenueID=" + pVenueID + "", pAgentAutoCancelSettings, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> OnlinePortalRemoveAgentMappings(List<int> pMappedAgents)
        {
            /// <summary>
            /// This method will delete agent account mappings
            /// </summary>
            /// 
            try
            {
                // The mapping IDs are posted as the body with no query string.
                return await _restClient.WebApiCall<bool>("OnlinePortalRemoveAgentMappings", pMappedAgents, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> SendAgentAuthEmail(OnlinePortalAgentAuthStruct pAuthStruct)
        {
            /// <summary>
            /// This method Sends agent auth email to authorize the agent
            /// </summary>
            /// 
            try
            {
                // The endpoint is OnlinePortalSendAgentAuthEmail, prefixed differently from the
                // method name; the auth struct is the body.
                return await _restClient.WebApiCall<bool>("OnlinePortalSendAgentAuthEmail", pAuthStruct, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<List<ICalenderRoomDtoStruct>> GetICalendarRooms()
        {
            try
            {
                // Parameterless list request over a bare path.
                return await _restClient.WebApiCall<List<ICalenderRoomDtoStruct>>("GetICalendarRooms", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<ICalenderRoomDtoStruct?> GetICalendarRoomByProductID(int pProductID)
        {
            try
            {
                // The result type carries a question mark, so callers must allow for a missing
                // room.
                return await _restClient.WebApiCall<ICalenderRoomDtoStruct?>("GetICalendarRoomByProductID?pProductID="+ pProductID + "", RestSharp.Method.Get);
            }
            catch (Exception) { throw; }
        }

        public async Task<ICalendarFeedDtoStruct> GetICalendarFeedByID(int pICalendarFeedID)
        {
            try
            {
                // Single feed lookup by ID via Get.
                return await _restClient.WebApiCall<ICalendarFeedDtoStruct>("GetICalendarFeedByID?pICalendarFeedID=" + pICalendarFeedID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ICalendarFeedDtoStruct> AddICalendarFeed(ICalendarFeedDtoStruct pICalendarFeed)
        {
            try
            {
                // Posts the whole feed and returns the feed object the wrapper yields.
                return await _restClient.WebApiCall<ICalendarFeedDtoStruct>("AddICalendarFeed", pICalendarFeed, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<ICalendarFeedDtoStruct> UpdateICalendarFeed(ICalendarFeedDtoStruct pICalendarFeed)
        {
            try
            {
                // Built like AddICalendarFeed; only the endpoint name differs.
                return await _restClient.WebApiCall<ICalendarFeedDtoStruct>("UpdateICalendarFeed", pICalendarFeed, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<bool> DeleteICalendarFeedByID(int pICalendarFeedID)
        {
            try
            {
                // Deletion by ID via Get; the bool result is returned unchanged.
                return await _restClient.WebApiCall<bool>($"DeleteICalendarFeedByID?pICalendarFeedID=" + pICalendarFeedID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ResponseStruct> UploadICalendarRooms(int pActiveUserID)
        {
            try
            {
                // A Get carrying only the acting user, with no venue or room IDs.
                return await _restClient.WebApiCall<ResponseStruct>($"UploadICalendarRooms?pActiveUserID=" + pActiveUserID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }

        public async Task<ICalenderRoomDtoStruct> UpdateRoomICalendarExportFeature(ICalendarRoomExportICalendarDto pDto)
        {
            try
            {
                // Posts the export DTO and returns the room struct the wrapper yields.
                return await _restClient.WebApiCall<ICalenderRoomDtoStruct>("UpdateRoomICalendarExportFeature", pDto, RestSharp.Method.Post);
            }
            catch (Exception){throw;}
        }

        public async Task<List<ICalendarFeedToReservationMapping>?> GetICalendarFeedsByReservationIDs(List<int> pReservationIDs)
        {
            try
            {
                // The method is declared to return a nullable list while WebApiCall is asked for a
                // List; the reservation IDs are the body.
                return await _restClient.WebApiCall<List<ICalendarFeedToReservationMapping>>("GetICalendarFeedsByReservationIDs", pReservationIDs, RestSharp.Method.Post);
            }
            catch (Exception) { throw; }
        }

        public async Task<ResponseStruct> MoveICalendarReservationFromStorageBox(int pReservationID, int pActiveUserID)
        {
            try
            {
                // A Get with the reservation and acting user as the only query pairs.
                return await _restClient.WebApiCall<ResponseStruct>($"MoveICalendarReservationFromStorageBox?pReservationID=" + pReservationID + "&pActiveUserID=" + pActiveUserID + "", RestSharp.Method.Get);
            }
            catch (Exception){throw;}
        }
    }
}
