/*
 * Exposes invoice operations for the venue in the current session: amount lookups, counts per
 * reservation, invoice views and searches, credit notes, allocations, date changes, voiding,
 * saving and resubmission. Every action builds a new InvoicesWebServiceBuilder through
 * getWebService, which reads the session venue's first configured API URL and wraps it via the
 * injected delegate. The action then awaits the builder method with the same arguments and returns
 * its result without mapping or checks. All actions carry LordaliaAuthorize. Every action with a
 * model or data-structure parameter uses POST, and the rest use GET.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Controllers;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.Invoices
{
    [ApiController]
    [Route("invoices")]
    public class InvoicesController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Same delegate shape as in the other web service controllers: HTTP client factory, API
        /// path and venue ID in, communication wrapper out.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public InvoicesController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// A new DatabaseConfigManagerBuilder and wrapper are created on every call, so each action
        /// reads the venue's URL configuration afresh. The venue ID used for both the lookup and
        /// the wrapper is the session value, never a request parameter.
        /// </summary>
        private InvoicesWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder _dbConfigManager = new DatabaseConfigManagerBuilder(_context);
            var url = _dbConfigManager.GetUrls(Session.SessionLordaliaVenueID)[0];
            var wrapper = _restClientFactory(_httpClientFactory, url.ApiPath, Session.SessionLordaliaVenueID);
            return new InvoicesWebServiceBuilder(_mapper, wrapper);
        }

        /// <summary>
        /// The credit-note flag is forwarded alongside the invoice ID; both are simple values from
        /// the query string.
        /// </summary>
        [Route("GetInvoiceAmountStruct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<InvoiceAmount> GetInvoiceAmountStruct(int pInvID, bool pIsCreditNote)
        {
            InvoiceAmount s = await getWebService().GetInvoiceAmountStruct(pInvID, pIsCreditNote);
            return s;
        }

        /// <summary>
        /// The route name IsExported maps to the builder's IsInvoiceExported, and the boolean is
        /// returned unchanged.
        /// </summary>
        [Route("IsExported")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsExported(int pInvoiceID)
        {
            var b = await getWebService().IsInvoiceExported(pInvoiceID);
            return b;
        }

        /// <summary>
        /// Returns the builder's CountInvoicesOnReservationDataStruct, whereas the two actions
        /// below each return a plain integer for guest or account invoices.
        /// </summary>
        [Route("CountInvoicesOnReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<CountInvoicesOnReservationDataStruct> CountInvoicesOnReservation(int pResID)
        {
            CountInvoicesOnReservationDataStruct s = await getWebService().CountInvoicesOnReservation(pResID);
            return s;
        }

        [Route("CountGuestInvoicesOnReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> CountGuestInvoicesOnReservation(int pResID)
        {
            int i = await getWebService().CountGuestInvoicesOnReservation(pResID);
            return i;
        }

        [Route("CountAccountInvoicesOnReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> CountAccountInvoicesOnReservation(int pResID)
        {
            int i = await getWebService().CountAccountInvoicesOnReservation(pResID);
            return i;
        }

        /// <summary>
        /// All four arguments are simple values bound from the query string and forwarded in the
        /// same order.
        /// </summary>
        [Route("LoadInvoicesView")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<System.Collections.Generic.List<InvoiceViewStruct>> LoadInvoicesView(int pID, bool pIsAccount, bool pIsGroup, bool pShowCancel)
        {
            System.Collections.Generic.List<InvoiceViewStruct> l = await getWebService().LoadInvoicesView(pID, pIsAccount, pIsGroup, pShowCancel);
            return l;
        }

        [Route("UpdateInvoiceEsdPrinted")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdateInvoiceEsdPrinted(int pInvoiceID)
        {
            bool b = await getWebService().UpdateInvoiceEsdPrinted(pInvoiceID);
            return b;
        }

        [Route("MayCreditNoteInvoice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> MayCreditNoteInvoice(int pInvoiceID, int pActiveUserID)
        {
            bool b = await getWebService().MayCreditNoteInvoice(pInvoiceID, pActiveUserID);
            return b;
        }

        [Route("AllowInvoiceCancel")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> AllowInvoiceCancel(int pInvoiceID)
        {
            bool b = await getWebService().AllowInvoiceCancel(pInvoiceID);
            return b;
        }

        /// <summary>
        /// The credit note data comes with the request and the active user ID from the query
        /// string; the ResponseStruct from the builder is returned unchanged.
        /// </summary>
        [Route("CreateCreditNoteOnInvoice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> CreateCreditNoteOnInvoice(CreditNoteCreateStruct pData, int pActiveUserID)
        {
            ResponseStruct r = await getWebService().CreateCreditNoteOnInvoice(pData, pActiveUserID);
            return r;
        }

        /// <summary>
        /// Takes only an invoice ID, whereas RemoveAllocationViewInvoiceTrans further down sends
        /// the whole invoice model and the active user.
        /// </summary>
        [Route("RemoveAllocationOnInvoice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> RemoveAllocationOnInvoice(int pInvoiceID)
        {
            ResponseStruct r = await getWebService().RemoveAllocationOnInvoice(pInvoiceID);
            return r;
        }

        [Route("CreditNoteExistsOnInvoice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CreditNoteExistsOnInvoice(int pInvoiceID)
        {
            bool b = await getWebService().CreditNoteExistsOnInvoice(pInvoiceID);
            return b;
        }

        /// <summary>
        /// Takes no arguments; the only input is the session venue, which selects the API the date
        /// is read from.
        /// </summary>
        [Route("GetLastClosedAccountingDate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DateTime> GetLastClosedAccountingDate()
        {
            DateTime d = await getWebService().GetLastClosedAccountingDate();
            return d;
        }

        [Route("GetResOnInvoice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetResOnInvoice(int pReservationID)
        {
            bool b = await getWebService().GetResOnInvoice(pReservationID);
            return b;
        }

        /// <summary>
        /// The date is bound from the query string, so it must parse as a DateTime. A value that
        /// fails to parse makes ApiController model validation reject the request before the
        /// builder is called.
        /// </summary>
        [Route("IsValidInvoiceDate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsValidInvoiceDate(DateTime pDateTime)
        {
            bool b = await getWebService().IsValidInvoiceDate(pDateTime);
            return b;
        }

        /// <summary>
        /// Start and end dates are forwarded unchanged, and the list comes back as the builder
        /// returns it.
        /// </summary>
        [Route("GetCasualInvoices")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<System.Collections.Generic.List<SearchInvoicesStruct>> GetCasualInvoices(DateTime pStartDate, DateTime pEndDate)
        {
            System.Collections.Generic.List<SearchInvoicesStruct> l = await getWebService().GetCasualInvoices(pStartDate, pEndDate);
            return l;
        }

        [Route("GetAllocations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<System.Collections.Generic.List<AllocDetail>> GetAllocations(int pinvoiceID)
        {
            System.Collections.Generic.List<AllocDetail> l = await getWebService().GetAllocations(pinvoiceID);
            return l;
        }

        /// <summary>
        /// LoadInvoice takes no parameters, while LoadInvoice1 takes an invoice ID; each route
        /// reaches the builder method of the same name.
        /// </summary>
        [Route("LoadInvoice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhInvoiceModel> LoadInvoice()
        {
            SdhInvoiceModel s = await getWebService().LoadInvoice();
            return s;
        }

        [Route("LoadInvoice1")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhInvoiceModel> LoadInvoice1(int pInvID)
        {
            SdhInvoiceModel s = await getWebService().LoadInvoice1(pInvID);
            return s;
        }

        /// <summary>
        /// This action and GetPaymentAllocatedCount return the builder's boolean, not a number.
        /// </summary>
        [Route("GetInvoiceExportedCount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetInvoiceExportedCount(int pInvID)
        {
            bool b = await getWebService().GetInvoiceExportedCount(pInvID);
            return b;
        }

        [Route("GetPaymentAllocatedCount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetPaymentAllocatedCount(int pTransactionID, int pInvID)
        {
            bool b = await getWebService().GetPaymentAllocatedCount(pTransactionID, pInvID);
            return b;
        }

        /// <summary>
        /// The transaction ID, invoice ID and new invoice date all come from the query string and
        /// are forwarded in that order.
        /// </summary>
        [Route("UpdateInvoicePayment")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdateInvoicePayment(int pTransactionID, int pInvID, DateTime pNewInvDate)
        {
            bool b = await getWebService().UpdateInvoicePayment(pTransactionID, pInvID, pNewInvDate);
            return b;
        }

        /// <summary>
        /// Passes the authorization code as received and returns the invoice model the builder
        /// gives back after the resubmission.
        /// </summary>
        [Route("ResubmitInvoiceToMalawiESD")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhInvoiceModel> ResubmitInvoiceToMalawiESD(int pInvoiceID, string pAuthorizationCode)
        {
            SdhInvoiceModel s = await getWebService().ResubmitInvoiceToMalawiESD(pInvoiceID, pAuthorizationCode);
            return s;
        }

        /// <summary>
        /// Forwards the invoice model together with the allocation display flag and returns the
        /// builder's list of transaction details.
        /// </summary>
        [Route("LoadTransInvoicesView")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<System.Collections.Generic.List<AllocInvoiceTransDetail>> LoadTransInvoicesView(SdhInvoiceModel pInvoice, bool pCheckShowAllocations)
        {
            System.Collections.Generic.List<AllocInvoiceTransDetail> l = await getWebService().LoadTransInvoicesView(pInvoice, pCheckShowAllocations);
            return l;
        }

        /// <summary>
        /// The date change data and the active user ID are forwarded, and the builder's response
        /// structure is returned unchanged.
        /// </summary>
        [Route("InvoiceTransViewDateChange")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> InvoiceTransViewDateChange(UpdateInvoiceTransactionDate pData, int pActiveUserID)
        {
            ResponseStruct r = await getWebService().InvoiceTransViewDateChange(pData, pActiveUserID);
            return r;
        }

        [Route("RemoveAllocationViewInvoiceTrans")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> RemoveAllocationViewInvoiceTrans(SdhInvoiceModel pInvoice, int pActiveUserID)
        {
            ResponseStruct r = await getWebService().RemoveAllocationViewInvoiceTrans(pInvoice, pActiveUserID);
            return r;
        }

        /// <summary>
        /// Besides the invoice ID, reason and active user, the full invoice model and the
        /// pCancelPosTrans flag are passed through.
        /// </summary>
        [Route("VoidInvoice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> VoidInvoice(int pInvID, string pReason, int pActiveUserID, bool pCancelPosTrans, SdhInvoiceModel pInvoice)
        {
            bool b = await getWebService().VoidInvoice(pInvID, pReason, pActiveUserID, pCancelPosTrans, pInvoice);
            return b;
        }

        /// <summary>
        /// Returns the builder's InvoiceSaveResponseStruct rather than a plain boolean.
        /// </summary>
        [Route("SaveInvoice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<InvoiceSaveResponseStruct> SaveInvoice(SdhInvoiceModel pInvoice, int pActiveUserID)
        {
            InvoiceSaveResponseStruct s = await getWebService().SaveInvoice(pInvoice, pActiveUserID);
            return s;
        }

        [Route("UpdateInvoiceDate")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> UpdateInvoiceDate(UpdateInvoiceDateStruct pData, int pActiveUserID)
        {
            bool b = await getWebService().UpdateInvoiceDate(pData, pActiveUserID);
            return b;
        }

        /// <summary>
        /// Sends the invoice model and the active user, and returns the invoice model the builder
        /// hands back.
        /// </summary>
        [Route("ReAllocateTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdhInvoiceModel> ReAllocateTransactions(SdhInvoiceModel pInvoice, int pActiveUserID)
        {
            SdhInvoiceModel s = await getWebService().ReAllocateTransactions(pInvoice, pActiveUserID);
            return s;
        }

        [Route("UpdateInvoice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> UpdateInvoice(SdhInvoiceModel pInvoice)
        {
            bool b = await getWebService().UpdateInvoice(pInvoice);
            return b;
        }

        /// <summary>
        /// Returns full invoice models, while GetSearchInvoicesStruct below takes the same Criteria
        /// and returns SearchInvoicesStruct entries.
        /// </summary>
        [Route("SearchInvoices")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<System.Collections.Generic.List<SdhInvoiceModel>> SearchInvoices(Criteria pCriteria)
        {
            System.Collections.Generic.List<SdhInvoiceModel> l = await getWebService().SearchInvoices(pCriteria);
            return l;
        }

        [Route("GetSearchInvoicesStruct")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<System.Collections.Generic.List<SearchInvoicesStruct>> GetSearchInvoicesStruct(Criteria pCriteria)
        {
            System.Collections.Generic.List<SearchInvoicesStruct> l = await getWebService().GetSearchInvoicesStruct(pCriteria);
            return l;
        }
    }
}
