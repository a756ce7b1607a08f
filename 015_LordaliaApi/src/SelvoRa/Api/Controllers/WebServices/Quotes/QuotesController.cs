/*
 * Exposes quote operations over HTTP under the "quotes" route prefix and forwards each one to a
 * remote web service for the caller's venue. Every action calls getWebService, which looks up the
 * venue's API address through DatabaseConfigManagerBuilder and turns it into an
 * ICommunicationWrapper using the injected delegate. It then wraps that in a
 * QuotesWebserviceBuilder together with the AutoMapper instance. Each action awaits a single
 * builder method and returns its result unchanged, so any shaping of data happens in the builder
 * or the remote service. No state is kept between requests beyond the injected dependencies.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Controllers.WebServices.Quotes
{
    [ApiController]
    [Route("quotes")]
    public class QuotesController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Called with the HTTP client factory, the venue's API path and the venue ID, and returns
        /// the wrapper that carries the remote calls for that venue.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;



        public QuotesController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;

        }

        /// <summary>
        /// Builds a new builder on each call, so every action re-reads the venue's URL
        /// configuration rather than reusing a cached client; a change to the stored URL therefore
        /// applies to the next request.
        /// </summary>
        private QuotesWebserviceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder dbConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            // Only the first URL entry returned for the session's venue is used; any further
            // entries are ignored.
            var apiUrl = dbConfigManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];

            // The same session venue ID that selected the URL is also passed to the wrapper
            // factory, which keeps the endpoint and the venue it is scoped to consistent.
            var communicationWrapper = this._restClientFactory.Invoke(_httpClientFactory, apiUrl.ApiPath, Session.SessionLordaliaVenueID);
            return new QuotesWebserviceBuilder(_mapper, communicationWrapper);
        }



        /// <summary>
        /// The route is the plural "DeleteQuotes" while the method is DeleteQuote, so clients must
        /// post to quotes/DeleteQuotes.
        /// </summary>
        [HttpPost]
        [LordaliaAuthorize]
        [Route("DeleteQuotes")]
        public async Task<bool> DeleteQuote(List<int> pQuoteIDs, int pActiveUserID)
        {
            bool output = (await this.getWebService().DeleteQuotes(pQuoteIDs, pActiveUserID));
            return output;
        }

        [HttpPost]
        [LordaliaAuthorize]
        [Route("DeRegisterQuotes")]
        public async Task<bool> DeRegisterQuote(int pActiveUserID, bool pIsWaitlist, bool pRegister, List<int> pQuoteIDs)
        {
            // The builder takes the quote IDs first, so the parameters are reordered here. The
            // action's own parameter order does not affect binding by name.
            bool output = (await this.getWebService().DeRegisterQuotes(pQuoteIDs, pActiveUserID, pIsWaitlist, pRegister));
            return output;
        }


        /// <summary>
        /// Served at quotes/GetQuote even though the method is named LoadQuote.
        /// </summary>
        [HttpGet]
        [LordaliaAuthorize]
        [Route("GetQuote")]
        public async Task<SdhQuoteModel> LoadQuote(int pQuoteID, ShAppTypes pCurrentApp)
        {
            SdhQuoteModel output = (await this.getWebService().LoadQuote(pQuoteID, pCurrentApp));
            return output;
        }

        [HttpGet]
        [LordaliaAuthorize]
        [Route("TransferTransToAcc")]
        public async Task<bool> TransferTransToAcc(int pAccountID, int pQuoteID)
        {
            bool output = (await this.getWebService().TransferTransToAcc(pAccountID, pQuoteID));
            return output;
        }

        [HttpGet]
        [LordaliaAuthorize]
        [Route("GetQuoteRooms")]
        public async Task<IList<SdhQuoteAccommRoom>> GetQuoteRooms(bool p24HourRooms, bool pConfRooms)
        {
            IList<SdhQuoteAccommRoom> output = (await this.getWebService().GetQuoteRooms(p24HourRooms, pConfRooms));
            return output;
        }

        [HttpGet]
        [LordaliaAuthorize]
        [Route("GetQuoteTransactions")]
        public async Task<List<SdhTransactionModel>> GetQuoteTransactions(int pQuoteID)
        {
            List<SdhTransactionModel> output = (await this.getWebService().GetQuoteTransactions(pQuoteID));
            return output;
        }


        [HttpGet]
        [LordaliaAuthorize]
        [Route("CheckIsConvertedQuote")]
        public async Task<bool> CheckIsConvertedQuote(int pQuoteID)
        {
            bool output = (await this.getWebService().CheckIsConvertedQuote(pQuoteID));
            return output;
        }

        [HttpGet]
        [LordaliaAuthorize]
        [Route("GetGuestDisplayName")]
        public async Task<string> GetGuestDisplayName(int pQuoteID)
        {
            string output = (await this.getWebService().GetGuestDisplayName(pQuoteID));
            return output;
        }

        [HttpPost]
        [LordaliaAuthorize]
        [Route("LoadQuotesList")]
        public async Task<List<SdhQuotesList>> LoadQuotesList(int pActiveUserID, QuoteSearchFields pSearchFields)
        {
            // Search criteria arrive as a QuoteSearchFields object, while the user ID is a
            // separate scalar argument.
            List<SdhQuotesList> output = (await this.getWebService().LoadQuotesList(pActiveUserID, pSearchFields));
            return output;
        }


        [HttpPost]
        [LordaliaAuthorize]
        [Route("SaveQuote")]
        public async Task<SdhQuoteModel> SaveQuote(SdhQuoteModel pQuote, int pActiveUserID)
        {
            // Returns the model that the remote service sends back rather than the posted pQuote,
            // so callers should use the returned instance after saving.
            SdhQuoteModel output = (await this.getWebService().SaveQuote(pQuote, pActiveUserID));
            return output;
        }

        [HttpPost]
        [LordaliaAuthorize]
        [Route("DeleteQuoteProductTransactions")]
        public async Task<bool> DeleteQuoteProductTransactions(List<SdhQuoteProduct> pModelList, int pQuoteID)
        {
            bool output = (await this.getWebService().DeleteQuoteProductTransactions(pModelList, pQuoteID));
            return output;
        }

        [HttpPost]
        [LordaliaAuthorize]
        [Route("ChargeQuote")]
        public async Task<IList<SdhTransactionModel>> ChargeQuote(SdhQuoteModel pQuote, int pActiveUserID, string pActiveTerminalID)
        {
            // The builder yields a List, which is returned through the wider IList signature of
            // the action.
            List<SdhTransactionModel> output = (await this.getWebService().ChargeQuote(pQuote, pActiveUserID, pActiveTerminalID));
            return output;
        }


        [HttpPost]
        [LordaliaAuthorize]
        [Route("InsertTransactionToQuote")]
        public async Task<bool> InsertTransactionToQuote(SdhTransactionModel pTran, DateTime pDateCreated, int pAccountID, int pResID, int pActiveUserID)
        {
            bool output = (await this.getWebService().InsertTransactionToQuote(pTran, pDateCreated, pAccountID, pResID, pActiveUserID));
            return output;
        }

        [HttpPost]
        [LordaliaAuthorize]
        [Route("DeleteQuoteTransaction")]
        public async Task<bool> DeleteQuoteTransaction(List<int> IDs)
        {
            // Takes only transaction IDs, unlike DeleteQuoteProductTransactions, which takes
            // product models plus the quote ID.
            bool output = (await this.getWebService().DeleteQuoteTransaction(IDs));
            return output;
        }

        [HttpPost]
        [LordaliaAuthorize]
        [Route("ReAllocateQuoteTransactionIDs")]
        public async Task<bool> ReAllocateQuoteTransactionIDs(int pQuoteID, int pOldProductID, int pNewProductID)
        {
            // Moves a quote's transactions from pOldProductID to pNewProductID through the remote
            // service; the two product IDs are passed in that order.
            bool output = (await this.getWebService().ReAllocateQuoteTransactionIDs(pQuoteID, pOldProductID, pNewProductID));
            return output;
        }

        [HttpPost]
        [LordaliaAuthorize]
        [Route("ConvertToReservation")]
        public async Task<int> ConvertToReservation(SdhQuoteModel pQuote, int pActiveUserID, string pActiveTerminalID, bool pChargeMaster)
        {
            // The integer returned by the remote conversion call is passed straight back to the
            // client. pChargeMaster is forwarded as given.
            int output = (await this.getWebService().ConvertToReservation(pQuote, pActiveUserID, pActiveTerminalID, pChargeMaster));
            return output;
        }

        [HttpPost]
        [LordaliaAuthorize]
        [Route("GetConfFunctions")]
        public async Task<List<QuoteConfFunction>> GetConfFunctions(List<int> pProductIDs, DateTime pStartDateTime, DateTime pEndDateTime)
        {
            // Exposed as a POST even though it only reads, likely because it takes a list of
            // product IDs along with the start and end of the time window.
            List<QuoteConfFunction> output = (await this.getWebService().GetConfFunctions(pProductIDs, pStartDateTime, pEndDateTime));
            return output;
        }
    }
}
