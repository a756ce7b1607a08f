/*
 * Relays automated-correspondence operations under the route prefix auotomatedCorrespondence:
 * listing, reading, saving and deleting entries, running correspondence, and syncing auto docs.
 * Each endpoint builds an AutomatedCorrespondencegWebserviceBuilder through
 * getAutomatedCorrespondenceWebService for the session's venue, awaits one call and returns its
 * result unchanged. getAnonWebService builds the same kind of builder for an explicit venue ID and
 * returns null when no usable URL exists.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.AuotmatedCorrespondence
{
	/// <summary>
	/// The route prefix is spelled auotomatedCorrespondence, and clients must use that spelling.
	/// </summary>
	[Route("auotomatedCorrespondence")]
	[ApiController]
	public class AutomatedCorrespondenceController : _BaseController
	{
		#region Fields
		private IMapper _mapper;
		/// <summary>
		/// Written as System.Func because this file does not import System; it has the same
		/// delegate shape as in the other controllers.
		/// </summary>
		private System.Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
		private readonly IHttpClientFactory _httpClientFactory;
		private IDataFactory _context;
		#endregion Fields

		public AutomatedCorrespondenceController(IMapper mapper, System.Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory
			, IHttpClientFactory httpClientFactory, IDataFactory context)
		{
			this._mapper = mapper;
			this._restClientFactory = restClientFactory;
			this._httpClientFactory = httpClientFactory;
			this._context = context;
		}

		/// <summary>
		/// Requires the session venue to have at least one URL; the first entry's ApiPath and the
		/// session venue ID go to the client factory.
		/// </summary>
		private AutomatedCorrespondencegWebserviceBuilder getAutomatedCorrespondenceWebService()
		{
			IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(this._context);
			var url = dbBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
			ICommunicationWrapper client = this._restClientFactory(this._httpClientFactory, url.ApiPath, Session.SessionLordaliaVenueID);
			return new AutomatedCorrespondencegWebserviceBuilder(this._mapper, client);
		}

		/// <summary>
		/// Checks, in order, for a null or empty URL list and then for an empty ApiPath on the
		/// first URL; either case returns null, so a caller must test the result before using it.
		/// </summary>
		private AutomatedCorrespondencegWebserviceBuilder getAnonWebService(int pVenueID)
		{
			IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(this._context);
			var urls = dbBuilder.GetUrls(pVenueID);
			if (urls == null || urls.Count <= 0)
			{ return null; }

			var url = urls[0];
			if (string.IsNullOrEmpty(url.ApiPath))
			{ return null; }

			ICommunicationWrapper client = this._restClientFactory(this._httpClientFactory, url.ApiPath, pVenueID);
			return new AutomatedCorrespondencegWebserviceBuilder(this._mapper, client);
		}

		[Route("GetAutomatedCorrespondenceList")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<List<AutomateWebCorrespondenceModel>> GetAutomatedCorrespondenceList()
		{
			var response = await this.getAutomatedCorrespondenceWebService().GetAutomatedCorrespondenceList();
			return response;
		}

		/// <summary>
		/// An entry is deleted through an HTTP GET on this route, which returns the builder's
		/// boolean.
		/// </summary>
		[Route("DeleteAutomateCorrespondenceEntry")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<bool> DeleteAutomateCorrespondenceEntry(int pEntryID)
		{
			var response = await this.getAutomatedCorrespondenceWebService().DeleteAutomateCorrespondenceEntry(pEntryID);
			return response;
		}

		[Route("GetAutomatedEntryDetails")]
		[HttpGet]
		[LordaliaAuthorize]
		public async Task<EntryDetails> GetAutomatedEntryDetails(int pEntryID)
		{
			var response = await this.getAutomatedCorrespondenceWebService().GetAutomatedEntryDetails(pEntryID);
			return response;
		}

		[Route("SaveAutomatedCorrespondenceEntry")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task<AutomateWebCorrespondenceModel> SaveAutomatedCorrespondenceEntry(AutomateWebCorrespondenceModel pEntry)
		{
			var response = await this.getAutomatedCorrespondenceWebService().SaveAutomatedCorrespondenceEntry(pEntry);
			return response;
		}

		/// <summary>
		/// The interface-typed pData is forwarded as given to DoWebsiteAutomatedCorrespondence.
		/// </summary>
		[Route("DoWebsiteAutomatedCorrespondence")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task<bool> DoWebsiteAutomatedCorrespondence(IBackEndAutoamtedCorrespondenceStruct pData)
		{
			var response = await this.getAutomatedCorrespondenceWebService().DoWebsiteAutomatedCorrespondence(pData);
			return response;
		}

		/// <summary>
		/// Takes no input and returns no value; any exception from the builder call propagates to
		/// the caller.
		/// </summary>
		[Route("DoAutomatedCorrespondence")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task DoAutomatedCorrespondence()
		{
			await this.getAutomatedCorrespondenceWebService().DoAutomatedCorrespondence();
		}

		/// <summary>
		/// The whole list of venue IDs travels in one call, through the client aimed at the session
		/// venue's API.
		/// </summary>
		[Route("SyncAutoDocs")]
		[HttpPost]
		[LordaliaAuthorize]
		public async Task<bool> SyncAutoDocs(List<int> pVenueIDs)
		{
			var response = await this.getAutomatedCorrespondenceWebService().SyncAutoDocs(pVenueIDs);
			return response;
		}
	}
}
