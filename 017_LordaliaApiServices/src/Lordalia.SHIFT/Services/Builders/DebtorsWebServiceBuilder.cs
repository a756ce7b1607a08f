/*
 * Gives typed access to the debtor endpoints of the web API. Each method builds an endpoint string
 * from its arguments, passes it with an HTTP verb to the communication wrapper, and returns the
 * typed result, rethrowing any exception unchanged. Most calls are GETs that carry their
 * parameters in the URL. The transaction-verification and deposit calls POST a model as the body.
 * The methods keep no state of their own, so they can be called in any order.
 * LoadDepositTransactions takes an SdhDebtorModel, the same type that LoadAllDebtors returns.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class DebtorsWebServiceBuilder
    {
        private readonly IMapper _mapper;
        private readonly ICommunicationWrapper _restClient;

        public DebtorsWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<DataTable> GetReservationsDebtors(bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // These dates use DateTime.ToString() with no format, so the text includes the
                // time of day and follows the current culture's separators, unlike the yyyy-MM-dd
                // form used by GetWebResDebtorsByResStatus. bool.ToString() sends 'True' or
                // 'False'.
                return await _restClient.WebApiCall<DataTable>("GetReservationsDebtors?pVerifyZeroValueAccom=" + pVerifyZeroValueAccom.ToString() + "&pReservationStatusID=" + pReservationStatusID.ToString() + "&pAccountID=" + pAccountID.ToString() + "&pStartDate=" + pStartDate.ToString() + "&pEndDate=" + pEndDate.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<DepositsPaidModel>> GetDepositsPaid()
        {
            try
            {
                return await _restClient.WebApiCall<List<DepositsPaidModel>>("GetDepositsPaid", Method.Get); ;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<DebtorAgeing>> GetDebtorAgeingDebtors()
        {
            try
            {
                return await _restClient.WebApiCall<List<DebtorAgeing>>("GetDebtorAgeingDebtors", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdhDebtorsModel> LoadDebtorsCount(int pAccountID)
        {
            try
            {
                // Only the account ID is sent; it selects which account's debtor count comes back.
                return await _restClient.WebApiCall<SdhDebtorsModel>("LoadDebtorsCount?pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<DebtorReservationsByStatus>> GetWebResDebtorsByResStatus(bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // Both dates are sent as yyyy-MM-dd, so the time of day is dropped and the range
                // reaches the server as whole days.
                return await _restClient.WebApiCall<List<DebtorReservationsByStatus>>("GetWebResDebtorsByResStatus?pVerifyZeroValueAccom=" + pVerifyZeroValueAccom.ToString() + "&pReservationStatusID=" + pReservationStatusID.ToString() + "&pAccountID=" + pAccountID.ToString() + "&pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd"), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<SdhDebtorModel> LoadAllDebtors(int pAccountID, DateTime pDate)
        {
            try
            {
                // pDate keeps hours and minutes (yyyy-MM-dd HH:mm), so seconds are cut off. The
                // space between date and time is placed as-is in the query string.
                return await _restClient.WebApiCall<SdhDebtorModel>("LoadAllDebtors?pAccountID=" + pAccountID.ToString() + "&pDate=" + pDate.ToString("yyyy-MM-dd HH:mm"), Method.Get); ;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<AllResersTransactionsStruct>> GetAllWebReservationTransactions()

        {
            try
            {
                return await _restClient.WebApiCall<List<AllResersTransactionsStruct>>("GetAllWebReservationTransactions", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<VerifyTransactionsStruct>> GetWebVerificationTransactions(TransactionsVerifyStruct pTransVerify)
        {
            try
            {
                // The verification criteria travel in the POST body instead of the query string.
                return await _restClient.WebApiCall<List<VerifyTransactionsStruct>>("GetWebVerificationTransactions", pTransVerify, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<DebtorUninvoicedReservationsStruct> LoadDebtorUnInvoiced(int pAccountID, DateTime pStartDate, DateTime pEndDate, decimal pRunningTotal, bool pCustomChecked)
        {

            try
            {
                // The dates are day-only. pRunningTotal uses decimal.ToString() under the current
                // culture, so 12.5 may be sent as '12,5' where a comma is the decimal separator.
                return await _restClient.WebApiCall<DebtorUninvoicedReservationsStruct>("LoadDebtorUnInvoiced?pAccountID=" + pAccountID.ToString() + "&pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") + "&pRunningTotal=" + pRunningTotal.ToString() + "&pCustomChecked=" + pCustomChecked.ToString(), Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ResponseStruct> InvoiceAllDebtors(int pActiveUserID)
        {
            try
            {
                // Only the acting user's ID is passed; the outcome comes back as a ResponseStruct.
                return await _restClient.WebApiCall<ResponseStruct>("InvoiceAllDebtors?pActiveUserID=" + pActiveUserID.ToString(), Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }


        public async Task<ReservationAllocateDetails> LoadGuestDebtorDetailsWebForReservation(int pResID, int pContactID, int pAccountID)
        {
            try
            {
                // All three IDs are sent as plain integers and none is optional in the query.
                string lEndpoint = "LoadGuestDebtorDetailsWebForReservation?pResID=" + pResID.ToString() + "&pContactID=" + pContactID.ToString() + "&pAccountID=" + pAccountID.ToString();
                return await _restClient.WebApiCall<ReservationAllocateDetails>(lEndpoint, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<ResTrans>> LoadDepositTransactions(int pAccountID, SdhDebtorModel pDebtor)
        {
            try
            {
                // The account ID goes in the query string while the debtor model travels as the
                // POST body.
                return await _restClient.WebApiCall<List<ResTrans>>("LoadDepositTransactions?pAccountID=" + pAccountID.ToString(), pDebtor, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
