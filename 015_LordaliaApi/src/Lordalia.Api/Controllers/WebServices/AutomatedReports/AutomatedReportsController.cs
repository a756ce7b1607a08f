/*
 * Exposes automated-report operations under the automatedreports route by passing each call to an
 * AutoReportsWebServiceBuilder bound to one venue's API. A new builder is made for every request.
 * DatabaseConfigManagerBuilder looks up the venue's URLs through the injected IDataFactory, and
 * the first entry's ApiPath goes, with the venue ID, into the injected client factory. The
 * resulting ICommunicationWrapper and the mapper back the builder. The endpoints keep no state of
 * their own: each awaits one builder call and returns its result unchanged.
 */
using AutoMapper;
using Infrastructure.Common.Models;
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

namespace Lordalia.Api.Controllers.WebServices.AutomatedReports
{
	[Route("automatedreports")]
	[ApiController]
	public class AutomatedReportsController : _BaseController
	{
		#region Fields
		private IMapper _mapper;
		/// <summary>
		/// Delegate that turns the shared IHttpClientFactory, a base ApiPath and a venue ID into a
		/// communication client; it is called once per builder, so each request gets a client aimed
		/// at its own venue.
		/// </summary>
		private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
		private readonly IHttpClientFactory _httpClientFactory;
		private IDataFactory _context;
        #endregion Fields

        public AutomatedReportsController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory
			, IHttpClientFactory httpClientFactory, IDataFactory context)
		{
			this._mapper = mapper;
			this._restClientFactory = restClientFactory;
			this._httpClientFactory = httpClientFactory;
			this._context = context;
		}

		/// <summary>
		/// Uses the venue from the current session and takes the first URL that GetUrls returns, so
		/// it needs at least one configured URL for that venue.
		/// </summary>
		private AutoReportsWebServiceBuilder getAutoReportsWebService()
		{
			IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(this._context);
			var url = dbBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
			ICommunicationWrapper client = this._restClientFactory(this._httpClientFactory, url.ApiPath, Session.SessionLordaliaVenueID);
			return new AutoReportsWebServiceBuilder(this._mapper, client);
		}

		/// <summary>
		/// Builds the same way for a venue given by the caller, but returns null instead of a
		/// builder when the venue has no URLs or the first URL has an empty ApiPath.
		/// </summary>
		private AutoReportsWebServiceBuilder getAnonWebService(int pVenueID)
		{
			IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(this._context);
			var urls = dbBuilder.GetUrls(pVenueID);
			if (urls == null || urls.Count <= 0)
			{ return null; }

			var url = urls[0];
			if (string.IsNullOrEmpty(url.ApiPath))
			{ return null; }

			ICommunicationWrapper client = this._restClientFactory(this._httpClientFactory, url.ApiPath, pVenueID);
			return new AutoReportsWebServiceBuilder(this._mapper, client);
		}

		/// <summary>
		/// Deletion is reached through an HTTP GET on DeleteAutomatedReport, which maps to
		/// DeleteAutomaticReport; the builder's boolean result is returned as is.
		/// </summary>
		[Route("DeleteAutomatedReport")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<bool> DeleteAutomaticReport(int pAutoReportID, int pUserID)
		{
			var response = await this.getAutoReportsWebService().DeleteAutomaticReport(pAutoReportID, pUserID);
			return response;
		}

		[Route("GetAutomatedReports")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<List<AutomatedReportsModel>> GetAutomaticReports()
		{
			var response = await this.getAutoReportsWebService().GetAutomaticReports();
			return response;
		}

		[Route("DoAutomatedReports")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task DoAutomatedReports(int pReconID, int pAutoReportType)
		{
			try
			{ await this.getAutoReportsWebService().DoAutomatedReports(pReconID, pAutoReportType); }
			catch
			{ throw; }
		}

		[Route("SaveAutomatedReport")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task<AutomatedReportsModel> SaveAutomaticReport(AutomatedReportsModel pAutoReport, int pUserID)
		{
			AutomatedReportsModel response = await getAutoReportsWebService().SaveAutomaticReport(pAutoReport, pUserID);
			return response;
		}
	}
}
