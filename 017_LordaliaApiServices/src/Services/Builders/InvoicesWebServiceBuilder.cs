/*
 * Forwards invoice operations to a remote web API through the injected communication wrapper, one
 * call per method. Lookups and simple updates pass no HTTP method, so they use the wrapper's
 * default, and carry their arguments in the query string. Methods that take a model or struct,
 * such as credit notes, saves, voids, date changes, searches and reallocation, send it as the body
 * with RestSharp.Method.Post and keep scalar arguments in the query. Every method wraps its call
 * in a try whose catch rethrows unchanged. The class keeps no state beyond its two injected
 * fields, so calls are independent.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Lordalia.Api.Services.Communication;
using RestSharp;
using System.Net.Http.Headers;
namespace Lordalia.Api.Services.Builders;
public class InvoicesWebServiceBuilder
{
    private IMapper _mapper;
    /// <summary>
    /// This is the single wrapper through which every method in this class reaches the remote API;
    /// it is assigned once in the constructor.
    /// </summary>
    private ICommunicationWrapper _restClient;
    public InvoicesWebServiceBuilder(
        IMapper mapper,
        ICommunicationWrapper restClient
    )
    {
        _mapper = mapper;
        _restClient = restClient;
    }

    public async Task<InvoiceAmount> GetInvoiceAmountStruct(int pInvID, bool pIsCreditNote)
    {
        try
        {
            // Booleans concatenate as "True" or "False", so invoice 12 as a credit note produces
            // GetInvoiceAmountStruct?pInvID=12&pIsCreditNote=True.
            return await _restClient.WebApiCall<InvoiceAmount>("GetInvoiceAmountStruct" + "?pInvID=" + pInvID + "&pIsCreditNote=" + pIsCreditNote);
        }
        catch (Exception)
        {

            // A bare throw rethrows the same exception with its original stack trace, so this
            // block adds no handling of its own; every method below follows the same pattern.
            throw;
        }
    }
    public async Task<bool> IsInvoiceExported(int pInvoiceID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>("IsInvoiceExported" + "?pInvoiceID=" + pInvoiceID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<CountInvoicesOnReservationDataStruct> CountInvoicesOnReservation(int pResID)
    {
        try
        {
            return await _restClient.WebApiCall<CountInvoicesOnReservationDataStruct>("CountInvoicesOnReservation" + "?pResID=" + pResID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    /// <summary>
    /// The guest-invoice count and the account-invoice count below come from separate endpoints
    /// that differ only in name and take the same reservation ID.
    /// </summary>
    public async Task<int> CountGuestInvoicesOnReservation(int pResID)
    {
        try
        {
            return await _restClient.WebApiCall<int>("CountGuestInvoicesOnReservation" + "?pResID=" + pResID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<int> CountAccountInvoicesOnReservation(int pResID)
    {
        try
        {
            return await _restClient.WebApiCall<int>("CountAccountInvoicesOnReservation" + "?pResID=" + pResID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<List<InvoiceViewStruct>> LoadInvoicesView(int pID, bool pIsAccount, bool pIsGroup, bool pShowCancel)
    {
        try
        {
            // The four arguments are appended in a fixed order, for example
            // LoadInvoicesView?pID=5&pIsAccount=True&pIsGroup=False&pShowCancel=False.
            return await _restClient.WebApiCall<List<InvoiceViewStruct>>("LoadInvoicesView" + "?pID=" + pID + "&pIsAccount=" + pIsAccount + "&pIsGroup=" + pIsGroup + "&pShowCancel=" + pShowCancel);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> UpdateInvoiceEsdPrinted(int pInvoiceID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>("UpdateInvoiceEsdPrinted" + "?pInvoiceID=" + pInvoiceID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> MayCreditNoteInvoice(int pInvoiceID, int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>("MayCreditNoteInvoice" + "?pInvoiceID=" + pInvoiceID + "&pActiveUserID=" + pActiveUserID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> AllowInvoiceCancel(int pInvoiceID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>("AllowInvoiceCancel" + "?pInvoiceID=" + pInvoiceID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<ResponseStruct> CreateCreditNoteOnInvoice(CreditNoteCreateStruct pData, int pActiveUserID)
    {
        try
        {
            // pData travels as the POST body and pActiveUserID stays in the query string; every
            // Post call in this class that takes a user ID splits its arguments the same way.
            return await _restClient.WebApiCall<ResponseStruct>("CreateCreditNoteOnInvoice" + "?pActiveUserID=" + pActiveUserID, pData, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<ResponseStruct> RemoveAllocationOnInvoice(int pInvoiceID)
    {
        try
        {
            return await _restClient.WebApiCall<ResponseStruct>("RemoveAllocationOnInvoice" + "?pInvoiceID=" + pInvoiceID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> CreditNoteExistsOnInvoice(int pInvoiceID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>("CreditNoteExistsOnInvoice" + "?pInvoiceID=" + pInvoiceID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<DateTime> GetLastClosedAccountingDate()
    {
        try
        {
            // With no arguments, the endpoint name alone forms the request, and the response is
            // deserialized directly into a DateTime.
            return await _restClient.WebApiCall<DateTime>("GetLastClosedAccountingDate");
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> GetResOnInvoice(int pReservationID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>("GetResOnInvoice" + "?pReservationID=" + pReservationID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> IsValidInvoiceDate(DateTime pDateTime)
    {
        try
        {
            // Only the date part is sent, because the yyyy-MM-dd format drops any time of day from
            // pDateTime.
            return await _restClient.WebApiCall<bool>("IsValidInvoiceDate" + "?pDateTime=" + pDateTime.ToString("yyyy-MM-dd"));
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<List<SearchInvoicesStruct>> GetCasualInvoices(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // Unlike IsValidInvoiceDate, both bounds keep their time of day because they use the
            // yyyy-MM-dd HH:mm:ss format.
            return await _restClient.WebApiCall<List<SearchInvoicesStruct>>("GetCasualInvoices" + "?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<List<AllocDetail>> GetAllocations(int pinvoiceID)
    {
        try
        {
            // The endpoint name begins with a lowercase g and the query key is pinvoiceID; both
            // differ in case from the method's own naming.
            return await _restClient.WebApiCall<List<AllocDetail>>("getAllocations" + "?pinvoiceID=" + pinvoiceID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<SdhInvoiceModel> LoadInvoice()
    {
        try
        {
            // LoadInvoice sends no identifier at all, while LoadInvoice1 below calls a different
            // endpoint and passes pInvID.
            return await _restClient.WebApiCall<SdhInvoiceModel>("LoadInvoice");
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<SdhInvoiceModel> LoadInvoice1(int pInvID)
    {
        try
        {
            return await _restClient.WebApiCall<SdhInvoiceModel>("LoadInvoice1" + "?pInvID=" + pInvID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> GetInvoiceExportedCount(int pInvID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>("GetInvoiceExportedCount" + "?pInvID=" + pInvID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> GetPaymentAllocatedCount(int pTransactionID, int pInvID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>("GetPaymentAllocatedCount" + "?pTransactionID=" + pTransactionID + "&pInvID=" + pInvID);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> UpdateInvoicePayment(int pTransactionID, int pInvID, DateTime pNewInvDate)
    {
        try
        {
            // pNewInvDate is reduced to yyyy-MM-dd, so any time portion is not sent.
            return await _restClient.WebApiCall<bool>("UpdateInvoicePayment" + "?pTransactionID=" + pTransactionID + "&pInvID=" + pInvID + "&pNewInvDate=" + pNewInvDate.ToString("yyyy-MM-dd"));
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<List<AllocInvoiceTransDetail>> LoadTransInvoicesView(SdhInvoiceModel pInvoice, bool pCheckShowAllocations)
    {
        try
        {
            // pInvoice is posted as the body, and pCheckShowAllocations is the only query
            // argument.
            return await _restClient.WebApiCall<List<AllocInvoiceTransDetail>>("LoadTransInvoicesView" + "?pCheckShowAllocations=" + pCheckShowAllocations, pInvoice, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<ResponseStruct> InvoiceTransViewDateChange(UpdateInvoiceTransactionDate pData, int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ResponseStruct>("InvoiceTransViewDateChange" + "?pActiveUserID=" + pActiveUserID, pData, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<ResponseStruct> RemoveAllocationViewInvoiceTrans(SdhInvoiceModel pInvoice, int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ResponseStruct>("RemoveAllocationViewInvoiceTrans" + "?pActiveUserID=" + pActiveUserID, pInvoice, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> VoidInvoice(int pInvID, string pReason, int pActiveUserID, bool pCancelPosTrans, SdhInvoiceModel pInvoice)
    {
        try
        {
            // pReason is URL-escaped and a null becomes an empty value, so "wrong rate & date"
            // arrives as wrong%20rate%20%26%20date and its ampersand does not start a new
            // parameter; the invoice model still goes in the POST body.
            return await _restClient.WebApiCall<bool>("VoidInvoice" + "?pInvID=" + pInvID + "&pReason=" + Uri.EscapeDataString(pReason ?? string.Empty) + "&pActiveUserID=" + pActiveUserID + "&pCancelPosTrans=" + pCancelPosTrans, pInvoice, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<InvoiceSaveResponseStruct> SaveInvoice(SdhInvoiceModel pInvoice, int pActiveUserID)
    {
        try
        {
            // This returns an InvoiceSaveResponseStruct rather than the ResponseStruct that the
            // other Post operations return.
            return await _restClient.WebApiCall<InvoiceSaveResponseStruct>("SaveInvoice" + "?pActiveUserID=" + pActiveUserID, pInvoice, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> UpdateInvoiceDate(UpdateInvoiceDateStruct pData, int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>("UpdateInvoiceDate" + "?pActiveUserID=" + pActiveUserID, pData, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<SdhInvoiceModel> ReAllocateTransactions(SdhInvoiceModel pInvoice, int pActiveUserID)
    {
        try
        {
            // This posts to the ReAllocateInvoiceTransactions endpoint, whose name differs from
            // the method's, and returns the invoice model the service sends back.
            return await _restClient.WebApiCall<SdhInvoiceModel>("ReAllocateInvoiceTransactions" + "?pActiveUserID=" + pActiveUserID, pInvoice, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<bool> UpdateInvoice(SdhInvoiceModel pInvoice)
    {
        try
        {
            // Unlike SaveInvoice, no user ID is attached here; only the model is posted.
            return await _restClient.WebApiCall<bool>("UpdateInvoice", pInvoice, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<List<SdhInvoiceModel>> SearchInvoices(Criteria pCriteria)
    {
        try
        {
            // The criteria go in the POST body; GetSearchInvoicesStruct below posts the same
            // criteria to a separate endpoint and returns SearchInvoicesStruct items instead of
            // invoice models.
            return await _restClient.WebApiCall<List<SdhInvoiceModel>>("SearchInvoices", pCriteria, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<List<SearchInvoicesStruct>> GetSearchInvoicesStruct(Criteria pCriteria)
    {
        try
        {
            return await _restClient.WebApiCall<List<SearchInvoicesStruct>>("GetSearchInvoicesStruct", pCriteria, RestSharp.Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }
    public async Task<SdhInvoiceModel> ResubmitInvoiceToMalawiESD(int pInvoiceID, string pAuthorizationCode)
    {
        try
        {
            // This URL is built with string interpolation rather than concatenation, and both
            // values go into the query string of a call that has no body.
            return await _restClient.WebApiCall<SdhInvoiceModel>($"ResubmitInvoiceToMalawiESD?pInvoiceID={pInvoiceID}&pAuthorizationCode={pAuthorizationCode}");
        }
        catch (Exception)
        {

            throw;
        }
    }
}
