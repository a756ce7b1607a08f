/*
 * Wraps the remote quote endpoints. Each method builds a relative endpoint string from its
 * arguments and awaits ICommunicationWrapper.WebApiCall, returning the typed result. Larger
 * inputs, such as search fields, quotes, ID lists or a transaction, go as a second argument next
 * to the query; only LoadQuotesList names Method.Post explicitly. Dates are written into the query
 * with fixed format patterns, and two methods call endpoints whose names differ from their own. No
 * state is kept beyond the injected dependencies.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class QuotesWebserviceBuilder
    {
        IMapper _mapper;
        /// <summary>
        /// Every method passes its endpoint string, and any body, through this wrapper; what it
        /// does with a body given without a Method is up to the wrapper.
        /// </summary>
        ICommunicationWrapper _restClient;

        public QuotesWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// The search fields are sent as the body with Method.Post, and only the user ID goes in
        /// the query.
        /// </summary>
        public async Task<List<SdhQuotesList>> LoadQuotesList(Int32 pActiveUserID, QuoteSearchFields pSearchFields)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhQuotesList>>("LoadQuotesList?pActiveUserID=" +
                    pActiveUserID.ToString(), pSearchFields, Method.Post);
            }
            catch (Exception ex)
            {
                // A bare throw rethrows with the original stack trace, so callers see the
                // wrapper's exception unchanged; the other methods repeat this.
                throw;
            }
        }

        /// <summary>
        /// Enum ToString gives the member name, so pCurrentApp is sent by name, not by its numeric
        /// value.
        /// </summary>
        public async Task<SdhQuoteModel> LoadQuote(Int32 pQuoteID, ShAppTypes pCurrentApp)
        {
            try
            {
                return await _restClient.WebApiCall<SdhQuoteModel>("LoadQuote?pQuoteID=" + pQuoteID.ToString() +
                    "&pCurrentApp=" + pCurrentApp.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Both IDs go in the query, for example account 3 and quote 8 give
        /// "TransferTransToAcc?pAccountID=3&amp;pQuoteID=8".
        /// </summary>
        public async Task<Boolean> TransferTransToAcc(int pAccountID, int pQuoteID)
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("TransferTransToAcc?pAccountID=" + pAccountID.ToString() + "&pQuoteID=" + pQuoteID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Both flags are sent as "True" or "False", for example
        /// "GetQuoteRooms?p24HourRooms=True&amp;pConfRooms=False".
        /// </summary>
        public async Task<List<SdhQuoteAccommRoom>> GetQuoteRooms(Boolean p24HourRooms, Boolean pConfRooms)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhQuoteAccommRoom>>("GetQuoteRooms?p24HourRooms=" +
                    p24HourRooms.ToString() + "&pConfRooms=" + pConfRooms.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The list of quote IDs is passed as the body with no Method argument, so the wrapper's
        /// own choice of HTTP method applies.
        /// </summary>
        public async Task<Boolean> DeleteQuotes(List<Int32> pQuoteID, Int32 pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("DeleteQuotes?pActiveUserID=" + pActiveUserID.ToString(), pQuoteID);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The two flags and the user ID go in the query while the quote IDs travel as the body.
        /// </summary>
        public async Task<Boolean> DeRegisterQuotes(List<Int32> pQuoteIDs, Int32 pActiveUserID, Boolean pIsWaitlist, Boolean pRegister)
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("DeRegisterQuotes?pActiveUserID=" + pActiveUserID.ToString() +
                    "&pIsWaitlist=" + pIsWaitlist.ToString() + "&pRegister=" + pRegister.ToString(), pQuoteIDs);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<SdhTransactionModel>> GetQuoteTransactions(Int32 pQuoteID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhTransactionModel>>("GetQuoteTransactions?pQuoteID=" + pQuoteID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<Boolean> CheckIsConvertedQuote(int pQuoteID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CheckIsConvertedQuote?pQuoteID=" + pQuoteID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// pDateCreated is formatted as "yyyy-MM-dd", so its time part is dropped and only the date
        /// reaches the endpoint.
        /// </summary>
        public async Task<Boolean> InsertTransactionToQuote(SdhTransactionModel pTran, DateTime pDateCreated, Int32 pAccountID, Int32 pResID, Int32 pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("InsertTransactionToQuote?pDateCreated=" + pDateCreated.ToString("yyyy-MM-dd") +
                    "&pAccountID=" + pAccountID.ToString() + "&pResID=" + pResID.ToString() + "&pActiveUserID=" + pActiveUserID.ToString(), pTran);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The ID list is the only input and is passed as the body, with the bare endpoint name.
        /// </summary>
        public async Task<Boolean> DeleteQuoteTransaction(List<Int32> IDs)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("DeleteQuoteTransaction", IDs);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Calls the ChangeQuoteTransactionID endpoint, not one named after this method, and passes
        /// null explicitly as the body.
        /// </summary>
        public async Task<Boolean> ReAllocateQuoteTransactionIDs(Int32 pQuoteID, Int32 pOldProductID, Int32 pNewProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ChangeQuoteTransactionID?pQuoteID=" + pQuoteID.ToString() + "&pOldProductID=" +
                    pOldProductID.ToString() + "&pNewProductID=" + pNewProductID.ToString(), null);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Has no try/catch, but because the other methods only rethrow, exceptions reach the
        /// caller the same way here.
        /// </summary>
        public async Task<bool> DeleteQuoteProductTransactions(List<SdhQuoteProduct> pModelList, Int32 pQuoteID)
        {
            return await _restClient.WebApiCall<Boolean>("DeleteQuoteProductTransactions?pQuoteID=" + pQuoteID.ToString(), pModelList);
        }

        /// <summary>
        /// Returns the quote model read from the response rather than the pQuote instance passed
        /// in.
        /// </summary>
        public async Task<SdhQuoteModel> SaveQuote(SdhQuoteModel pQuote, Int32 pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhQuoteModel>("SaveQuote?pActiveUserID=" + pActiveUserID.ToString(), pQuote);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// pActiveTerminalID is a string and is appended as-is, with no ToString or formatting.
        /// </summary>
        public async Task<List<SdhTransactionModel>> ChargeQuote(SdhQuoteModel pQuote, Int32 pActiveUserID, String pActiveTerminalID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhTransactionModel>>("ChargeQuote?pActiveUserID=" + pActiveUserID.ToString() + "&pActiveTerminalID=" + pActiveTerminalID, pQuote);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Calls the ConvertQuoteToReservation endpoint, with pChargeMaster sent as "True" or
        /// "False", and returns the Int32 from the reply.
        /// </summary>
        public async Task<Int32> ConvertToReservation(SdhQuoteModel pQuote, Int32 pActiveUserID, String pActiveTerminalID, Boolean pChargeMaster)
        {
            try
            {
                return await _restClient.WebApiCall<Int32>("ConvertQuoteToReservation?pActiveUserID=" + pActiveUserID.ToString() +
                    "&pActiveTerminalID=" + pActiveTerminalID + "&pChargeMaster=" + pChargeMaster.ToString(), pQuote);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Both times use "yyyy-MM-dd HH:mm", so seconds are dropped; the product ID list goes as
        /// the body.
        /// </summary>
        public async Task<List<QuoteConfFunction>> GetConfFunctions(List<int> pProductIDs, DateTime pStartDateTime, DateTime pEndDateTime)
        {
            try
            {
                return await _restClient.WebApiCall<List<QuoteConfFunction>>("GetConfFunctions?pStartDateTime=" + pStartDateTime.ToString("yyyy-MM-dd HH:mm") +
                  "&pEndDateTime=" + pEndDateTime.ToString("yyyy-MM-dd HH:mm"), pProductIDs);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the quote ID is sent; the display name comes back as a plain string.
        /// </summary>
        public async Task<String> GetGuestDisplayName(Int32 pQuoteID)
        {
            try
            {
                return await _restClient.WebApiCall<String>("GetGuestDisplayName?pQuoteID=" + pQuoteID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
