/*
 * Gives typed access to the currency and foreign-exchange endpoints. It reads currency codes and
 * configured currencies, saves and deletes currencies, manages the venue's forex date and
 * foreign-currency setting, checks where a currency number is referenced, and reprices
 * reservations or quotes at a new rate. Each method forwards to the communication wrapper and
 * rethrows failures unchanged. UpdateReservationExchangeRate is the only method that makes two
 * calls and uses the mapper: it merges the caller's reservation into a freshly fetched server copy
 * before posting it.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using CurrencyCodes;
using RestSharp;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.DTOs.Other;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class ForeignExchangeWebServiceBuilder
    {
        private readonly IMapper _mapper;
        private readonly ICommunicationWrapper _restClient;

        public ForeignExchangeWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<List<CurrencyCode>> GetCurrencyCodes()
        {
            try
            {
                return await _restClient.WebApiCall<List<CurrencyCode>>("GetCurrencyCodes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<CurrencyCode>> GetForexSetupCurrencyCodes(bool pIncludeVenueDefault)
        {
            try
            {
                // The flag reaches the server as 'True' or 'False' via bool.ToString().
                return await _restClient.WebApiCall<List<CurrencyCode>>("GetForexSetupCurrencyCodes?pIncludeVenueDefault=" + pIncludeVenueDefault.ToString(), Method.Get);
            }

            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<SdhCurrencyModel>> LoadAllCurrencies()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhCurrencyModel>>("LoadAllCurrencies", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<SdhCurrencyModel>> LoadPaymentTypeCurrencies()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhCurrencyModel>>("LoadPaymentTypeCurrencies", Method.Get);
            }
            catch (Exception)
            {

                throw;
            }
        }

        public async Task<SdhCurrencyModel> LoadCurrency()
        {
            try
            {
                return await _restClient.WebApiCall<SdhCurrencyModel>("LoadCurrency", Method.Get);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<bool> DeleteCurrency(SdhCurrencyModel pCurrency, int pActiveUserID)
        {
            try
            {
                // The delete is a POST that carries the whole currency model in the body, with the
                // acting user's ID in the query string.
                return await _restClient.WebApiCall<bool>("DeleteCurrency?pActiveUserID=" + pActiveUserID.ToString(), pCurrency, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<SdhCurrencyModel> SaveCurrency(SdhCurrencyModel pCurrency, int pActiveUserID)
        {
            try
            {
                // The returned SdhCurrencyModel comes from the server's reply, so it can carry
                // values the sent model did not have.
                return await _restClient.WebApiCall<SdhCurrencyModel>("SaveCurrency?pActiveUserID=" + pActiveUserID.ToString(), pCurrency, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<DateTime> GetForexDate()
        {
            try
            {
                return await _restClient.WebApiCall<DateTime>("GetForexDate", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> SetVenueForexDate(DateTime pForexDate)
        {
            try
            {
                // Unlike the date-only formats elsewhere, the full timestamp down to seconds is
                // sent, placed in the query of a GET.
                return await _restClient.WebApiCall<bool>("SetVenueForexDate?pForexDate=" + pForexDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhCurrencyModel> GetCurrency(int pCurrencyID)
        {
            try
            {
                // Looks up by currency ID, whereas the three usage checks below take a currency
                // number.
                return await _restClient.WebApiCall<SdhCurrencyModel>("GetCurrency?pCurrencyID=" + pCurrencyID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<int> VenueSaveForeignCurrency(bool pActivateForeignCurrency, int pForeignCurrencyCodeNumber)
        {
            try
            {
                // Both values travel in a GET query, and the integer result is returned as the
                // server sends it.
                return await _restClient.WebApiCall<int>("VenueSaveForeignCurrency?pActivateForeignCurrency=" + pActivateForeignCurrency.ToString() + "&pForeignCurrencyCodeNumber=" + pForeignCurrencyCodeNumber.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<UpdateResExchangeRateResponse> UpdateReservationExchangeRate(StructuredReservationModel pRes, bool pWholeGroup, decimal pExchangeRate, int pActiveUserID)
        {
            try
            {
                // The stored reservation is fetched first, so fields that the structured model
                // does not carry keep their server values after mapping.
                SdhReservationModel sdhRes = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pRes.ReservationID.ToString(), Method.Get);
                // Map(source, destination) writes pRes onto the fetched instance and overwrites
                // only the members covered by the configured mapping. The fetch therefore has to
                // happen before this step.
                sdhRes = _mapper.Map(pRes, sdhRes);
                // The merged reservation goes in the body while pWholeGroup and the rate go in the
                // query. decimal.ToString() uses the current culture, so 1.25 becomes '1,25' under
                // a comma-decimal locale.
                return await _restClient.WebApiCall<UpdateResExchangeRateResponse>("UpdateReservationExchangeRate?pActiveUserID=" + pActiveUserID.ToString() + "&pWholeGroup=" + pWholeGroup.ToString() + "&pExchangeRate=" + pExchangeRate.ToString(), sdhRes, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<UpdateResExchangeRateResponse> UpdateQuoteExchangeRate(SdhQuoteModel pQuote, decimal pExchangeRate, int pActiveUserID)
        {
            try
            {
                // Unlike the reservation variant, the quote is posted exactly as passed, without
                // first being reloaded or mapped.
                return await _restClient.WebApiCall<UpdateResExchangeRateResponse>("UpdateQuoteExchangeRate?pActiveUserID=" + pActiveUserID.ToString() + "&pExchangeRate=" + pExchangeRate.ToString(), pQuote, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> GetVenueChannelsIsCurrencyInUse(int pCurrencyNumber)
        {
            try
            {
                // Takes the currency number, not the currency ID that GetCurrency uses; the two
                // checks below take the same number.
                return await _restClient.WebApiCall<bool>("GetVenueChannelsIsCurrencyInUse?pCurrencyNumber=" + pCurrencyNumber.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> IsCurrencyLinkedToPayment(int pCurrencyNumber)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsCurrencyLinkedToPayment?pCurrencyNumber=" + pCurrencyNumber.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> IsCurrencyLinkedToAccount(int pCurrencyNumber)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsCurrencyLinkedToAccount?pCurrencyNumber=" + pCurrencyNumber.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
