/*
 * Serves day-end and arriving-reservation data per venue under the bookingtrust route, with the
 * venue ID supplied by the caller rather than read from a session. getAnonWebService resolves that
 * venue's first configured ApiPath into a BookingTrustWebserviceBuilder, and each endpoint turns a
 * missing builder into an empty list rather than an error. The aliases at the top fix DayEndModel
 * and DayEndTransactionModel to the Infrastructure.Common.Structs types.
 */
using DayEndModel = Infrastructure.Common.Structs.DayEndModel;
using DayEndTransactionModel = Infrastructure.Common.Structs.DayEndTransactionModel;
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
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

namespace Lordalia.Api.Controllers.WebServices.BookingTrust
{
	[ApiController]
	[Route("bookingtrust")]
	public class BookingTrustController : _BaseController
	{
		#region Fields
		private IMapper _mapper;
		private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
		private readonly IHttpClientFactory _httpClientFactory;
		private IDataFactory _context;

		#endregion Fields

		public BookingTrustController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory
			, IHttpClientFactory httpClientFactory, IDataFactory context)
		{
			this._mapper = mapper;
			this._restClientFactory = restClientFactory;
			this._httpClientFactory = httpClientFactory;
			this._context = context;
		}

		/// <summary>
		/// Returns null at the first check that fails: a venue ID of zero or below, no URLs, or an
		/// empty ApiPath on the first URL. For example, pVenueID = 0 stops before the database is
		/// queried at all.
		/// </summary>
		private BookingTrustWebserviceBuilder getAnonWebService(int pVenueID)
		{
			if (pVenueID <= 0)
			{ return null; }

			IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(this._context);
			var urls = dbBuilder.GetUrls(pVenueID);
			if (urls == null || urls.Count <= 0)
			{ return null; }

			var url = urls[0];
			if (string.IsNullOrEmpty(url.ApiPath))
			{ return null; }

			ICommunicationWrapper client = this._restClientFactory(this._httpClientFactory, url.ApiPath, pVenueID);
			return new BookingTrustWebserviceBuilder(this._mapper, client);
		}

		[Route("ListDayEnds")]
		[HttpGet]
		[ServiceKeyAuthorize]
		public async Task<List<DayEndModel>> ListDayEnds(int pVenueID)
		{
			// A null builder means the venue could not be resolved, and the caller then gets an
			// empty list, so an unknown venue looks the same as a venue with no day ends.
			var webBuilder = getAnonWebService(pVenueID);
			if (webBuilder == null)
			{ return new List<DayEndModel>(); }

			var response = await webBuilder.ListDayEnds();
			return response;
		}

		[Route("ListReservationsArriving")]
		[HttpGet]
		[ServiceKeyAuthorize]
		public async Task<List<ReservationArrivalModel>> ListReservationsArriving(int pVenueID, string pStartDate, string pEndDate)
		{
			var webBuilder = getAnonWebService(pVenueID);
			if (webBuilder == null)
			{ return new List<ReservationArrivalModel>(); }

			// The date strings are forwarded unparsed, so their format is whatever the builder
			// accepts.
			var response = await webBuilder.ListReservationsArriving(pStartDate, pEndDate);
			return response;
		}

		[Route("ListDayEndTransactions")]
		[HttpGet]
		[ServiceKeyAuthorize]
		public async Task<List<DayEndTransactionModel>> ListDayEndTransactions(int pVenueID, int pDayEndNo)
		{
			var webBuilder = getAnonWebService(pVenueID);
			if (webBuilder == null)
			{ return new List<DayEndTransactionModel>(); }

			var response = await webBuilder.ListDayEndTransactions(pDayEndNo);
			return response;
		}
	}
}
