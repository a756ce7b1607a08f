/*
 * Fronts the calendar web service for the session's venue under the calendar route, covering
 * rooms, room types, conference bookings, allocations, waitlists, room statuses, availability,
 * display rates, temporary storage and guest online comments. Every endpoint calls getWebService,
 * which builds a new CalendarWebserviceBuilder per call from the first URL configured for
 * Session.SessionLordaliaVenueID. Each endpoint then awaits one builder method and returns its
 * result unchanged. Several route names differ from the method names, so clients must call the
 * route strings, not the C# names.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.Calendar
{
	[ApiController]
	[Route("calendar")]
	public class CalendarController : _BaseController
	{
		#region Fields
		private IMapper _mapper;
		/// <summary>
		/// Delegate from the shared IHttpClientFactory, an API base path and a venue ID to a
		/// communication client; getWebService is its only caller in this controller.
		/// </summary>
		private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
		private readonly IHttpClientFactory _httpClientFactory;
		private IDataFactory _context;

		#endregion Fields

		public CalendarController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory
			, IHttpClientFactory httpClientFactory, IDataFactory context)
		{
			this._mapper = mapper;
			this._restClientFactory = restClientFactory;
			this._httpClientFactory = httpClientFactory;
			this._context = context;
		}

		/// <summary>
		/// Looks up URLs for the session venue on every call and uses index 0, so it requires at
		/// least one configured URL for that venue. The first URL's ApiPath becomes the client's
		/// base, and nothing is cached between calls.
		/// </summary>
		private CalendarWebserviceBuilder getWebService()
		{
			IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(this._context);
			var url = dbBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
			ICommunicationWrapper client = this._restClientFactory(this._httpClientFactory, url.ApiPath, Session.SessionLordaliaVenueID);
			return new CalendarWebserviceBuilder(this._mapper, client);
		}

		/// <summary>
		/// Route getRooms maps to LoadRooms; pIsConf is passed straight to LoadAllCalendarRooms,
		/// and the filtering it controls happens there.
		/// </summary>
		[Route("getRooms")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<IList<CalendarRoom>> LoadRooms(bool pIsConf)
		{
			var rooms = await getWebService().LoadAllCalendarRooms(pIsConf);
			return rooms;
		}

		/// <summary>
		/// All four query values go unchanged to the builder, and the date, type, location and view
		/// are not validated in this controller.
		/// </summary>
		[Route("GetConfDayCalReservations")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<IList<ConferenceCalenderReservation>> GetConfDayCalReservations(DateTime pDate, int pConfTypeID, int pLocationID, int pView)
		{
			var response = await getWebService().GetConfDayCalReservations(pDate, pConfTypeID, pLocationID, pView);
			return response;
		}

		[Route("GetConferenceRoomTypes")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<IList<ConferenceRoomTypeStruct>> GetConferenceRoomTypes()
		{
			var response = await getWebService().GetConferenceRoomTypes();
			return response;
		}

		/// <summary>
		/// Route getRoomTypes maps to LoadRoomTypes and returns the TypeStruct entries the builder
		/// produces.
		/// </summary>
		[Route("getRoomTypes")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<IList<TypeStruct>> LoadRoomTypes()
		{
			var roomTypes = await getWebService().LoadAllCalendarRoomTypes();
			return roomTypes;
		}

		/// <summary>
		/// The start and end dates reach LoadAllAllocations exactly as model binding produced them.
		/// </summary>
		[Route("getAllocations")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<IList<AllocationModel>> LoadAllocations(DateTime pStartDate, DateTime pEndDate)
		{
			var allocations = await getWebService().LoadAllAllocations(pStartDate, pEndDate);
			return allocations;
		}

		[Route("getWaitlists")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<IList<CalendarWaitlist>> LoadWaitlists(DateTime pStartDate, DateTime pEndDate)
		{
			var waitlists = await getWebService().LoadAllWaitlists(pStartDate, pEndDate);
			return waitlists;
		}

		[Route("getRoomStatuses")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<IList<CalendarRoomStatus>> LoadRoomStatuses()
		{
			var roomStatuses = await getWebService().LoadRoomStatuses();
			return roomStatuses;
		}

		[Route("getUserCalendarSettings")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<CalendarProperties> GetUserCalendarSettings(int pUserID)
		{
			var response = await getWebService().GetUserCalendarSettings(pUserID);
			return response;
		}

		/// <summary>
		/// The venue ID here comes from the caller and is forwarded to the builder; it is separate
		/// from the session venue that chose the API URL.
		/// </summary>
		[Route("TempStorageHasReservations")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<bool> TempStorageHasReservations(int pVenueID)
		{
			var response = await getWebService().TempStorageHasReservations(pVenueID);
			return response;
		}

		[Route("GetTempStorageReservations")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<List<CalendarTempStorageReservation>> GetTempStorageReservations(int pVenueID)
		{
			var response = await getWebService().GetTempStorageReservations(pVenueID);
			return response;
		}

		/// <summary>
		/// Takes no parameters, so the session venue alone decides which API answers.
		/// </summary>
		[Route("HasGuestOnlineComments")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<bool> HasGuestOnlineComments()
		{
			var response = await getWebService().HasGuestOnlineComments();
			return response;
		}

		/// <summary>
		/// pViewHistoric and the date range are passed to the builder together, and how they
		/// combine is decided there.
		/// </summary>
		[Route("GetGuestOnlineComments")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<List<GuestOnlineMessage>> GetGuestOnlineComments(bool pViewHistoric, DateTime pStartDate, DateTime pEndDate)
		{
			var response = await getWebService().GetGuestOnlineComments(pViewHistoric, pStartDate, pEndDate);
			return response;
		}

		[Route("GetAvailability")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<IList<CalendarRoomTypeAvailability>> GetAvailability(DateTime pStartDate, DateTime pEndDate)
		{
			var availabilities = await getWebService().GetAvailability(pStartDate, pEndDate);
			return availabilities;
		}

		/// <summary>
		/// Route GetRoomDisplayRate maps to GetCalendarRoomDisplayRate; pDate and pProductTypeID
		/// pass through unchanged.
		/// </summary>
		[Route("GetRoomDisplayRate")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<List<RoomDisplayRate>> GetCalendarRoomDisplayRate(DateTime pDate, int pProductTypeID)
		{
			var response = await getWebService().GetCalendarRoomDisplayRate(pDate, pProductTypeID);
			return response;
		}

		/// <summary>
		/// Gets all the Lordalia Calendar reservations (Paegination isn't supported 
		/// yet so hopefully the date range is small).
		/// </summary>
		/// <returns>A list of Lordalia Calendar reservations.</returns>
		[Route("getReservations")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task<IList<CalendarReservation>> LoadReservations(DateTime pStartDate, DateTime pEndDate, CalendarType pCalendarType, List<int> pProductIDs)
		{
			// All four arguments are forwarded unchanged, and the builder's list is returned
			// whole.
			var reservations = await getWebService().LoadAllReservations(pStartDate, pEndDate, pCalendarType, pProductIDs);
			return reservations;
		}

		/// <summary>
		/// pProductStatusID is read from the request body because of [FromBody], while pProductID
		/// is bound from elsewhere in the request; the builder's boolean result is returned as is.
		/// </summary>
		[Route("updateRoomStatus")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task<bool> UpdateRoomStatus(int pProductID, [FromBody] int pProductStatusID)
		{
			var response = await getWebService().UpdateRoomStatus(pProductID, pProductStatusID);
			return response;
		}

		/// <summary>
		/// Uses PUT, unlike the other writes in this controller; the whole CalendarProperties
		/// object is sent on to the builder.
		/// </summary>
		[Route("updateUsersCalendarSettings")]
		[HttpPut]
		[LordaliaAuthorize]
		public async Task<bool> UpdateUsersCalendarSettings(CalendarProperties pCalendarSettings)
		{
			var response = await getWebService().UpdateUsersCalendarSettings(pCalendarSettings);
			return response;
		}

		/// <summary>
		/// Passes the reservation IDs and the acting user to the builder and returns its
		/// ResponseStruct unchanged.
		/// </summary>
		[Route("MoveReservationsToTempStorage")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task<ResponseStruct> MoveReservationsToTempStorage(List<int> pReservationIDs, int pActiveUserID)
		{
			var response = await getWebService().MoveReservationsToTempStorage(pReservationIDs, pActiveUserID);
			return response;
		}

		/// <summary>
		/// The comment IDs and the acting user are forwarded together, and the boolean reply is
		/// returned as is.
		/// </summary>
		[Route("ActionRemoveGuestOnlineComments")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task<bool> ActionRemoveGuestOnlineComments(List<int> pCommentIDs, int pActiveUserID)
		{
			var response = await getWebService().ActionRemoveGuestOnlineComments(pCommentIDs, pActiveUserID);
			return response;
		}

		/// <summary>
		/// Forwards one GuestOnlineMessage and the acting user; the builder's ResponseStruct comes
		/// back unchanged.
		/// </summary>
		[Route("ConvertGuestOnlineComment")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task<ResponseStruct> ConvertGuestOnlineComment(GuestOnlineMessage pMessage, int pActiveUserID)
		{
			var response = await getWebService().ConvertGuestOnlineComment(pMessage, pActiveUserID);
			return response;
		}
	}
}
