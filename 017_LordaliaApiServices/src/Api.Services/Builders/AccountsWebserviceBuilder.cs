using System;
using System.Collections.Generic;
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using System.Threading.Tasks;
using System.Web;
using RestSharp;
using System.Text;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Apps can have different ways to communicate to teh API.
    /// For webservices you need to create a builder that creates the
    /// structure and calls to the webservice
    /// ALL webservice calls should go here
    /// </summary>
    public class AccountsWebserviceBuilder
    {
        #region Fields and Properties

        private IMapper _mapper;
        private ICommunicationWrapper _restClient;

        #endregion
        #region Constructor

        public AccountsWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets an account name for the passed in ID
        /// </summary>
        /// <param name="pAccountID">The account ID to load</param>
        /// <returns></returns>
        public async Task<string> GetAccountName(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetAccountName?pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Checks to see if the supplier account name exists
        /// </summary>
        /// <param name="pAccountName"></param>
        /// <param name="pAccountID"></param>
        /// <returns>true if it exists</returns>
        public async Task<bool> CheckIfAccountNameExist(string pAccountName, int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CheckIfAccountNameExist?pAccountName=" + HttpUtility.UrlEncode(pAccountName) + "&pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Loads a supplier account from or creates a new one if the account id 0
        /// </summary>
        /// <param name="pAccountID">The account ID to load (0 to create a new one)</param>
        /// <param name="pLoadContacts">Should the contacts associated to this account be loaded as well</param>
        /// <returns></returns>
        public async Task<SdlAccountModel> LoadAccount(int pAccountID, bool pLoadContacts = false)
        {
            try
            {
                return await _restClient.WebApiCall<SdlAccountModel>("LoadAccount?pAccountID=" + pAccountID.ToString() + "&pLoadContacts=" + pLoadContacts.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Loads all supplier accounts
        /// </summary>
        /// <returns></returns>
        public async Task<List<AccountsStruct>> LoadAllAccounts()
        {
            try
            {
                return await _restClient.WebApiCall<List<AccountsStruct>>("LoadAllAccounts", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Filter the supplier accounts by account type
        /// </summary>
        /// <param name="pAccountType"></param>
        /// <returns>The subset of supplier accounts for the passed in type</returns>
        public async Task<List<AccountsStruct>> GetAccountTypes(int pAccountType)
        {
            try
            {
                return await _restClient.WebApiCall<List<AccountsStruct>>("GetAccountTypes?pAccountType=" + pAccountType.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Makes a string of all the supplier accounts taht are Venue, Website, Promotion or Agent
        /// </summary>
        /// <param name="pDoBalance">Perform a query to check if the balances have changed</param>
        /// <returns>A string of a subset of supplier accounts</returns>
        public async Task<string> GetVenueSupplierAccountsString(bool pDoBalance)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetVenueSupplierAccountsString?pDoBalance=" + pDoBalance.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets a list of all Account Types for creating a new account
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlAccountTypeModel>> GetAllAccountTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlAccountTypeModel>>("GetAllAccountTypes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets a list of all Account Sources for creating a new account
        /// </summary>
        /// <returns>The subset of account sources</returns>
        public async Task<List<CompanySource>> GetAllCompanySources()
        {
            try
            {
                return await _restClient.WebApiCall<List<CompanySource>>("GetAllCompanySources", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets a specific account type object
        /// </summary>
        /// <param name="pAccountTypeID">The account type ID to load</param>
        /// <returns></returns>
        public async Task<SdlAccountTypeModel> GetAccountType(int pAccountTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlAccountTypeModel>("GetAccountType?pAccountTypeID=" + pAccountTypeID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets the account number (code) that is used for accounting accounts
        /// </summary>
        /// <param name="pAccountID">The account ID to get th number for</param>
        /// <returns></returns>
        public async Task<string> GetAccountNumber(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetAccountNumber?pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Checks to see if a supplier account with the passed in account number
        /// exists in another account. Is used to not create duplicates
        /// </summary>
        /// <param name="pAccountID">The current account ID. Used for a check that the number has changed of an existing account</param>
        /// <param name="pAccountNumber">The number that is assigned to the account (account code)</param>
        /// <returns>true if it exists</returns>
        public async Task<bool> CheckAccountExists(int pAccountID, string pAccountNumber)
        {
            try
            {
                string pEncodedCode = HttpUtility.UrlEncode(pAccountNumber, Encoding.UTF8);
                return await _restClient.WebApiCall<bool>("CheckAccountExists?pAccountID=" + pAccountID.ToString() + "&pAccountNumber=" + pEncodedCode, Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets the contacts that are assigned to a supplier account
        /// </summary>
        /// <param name="pAccountID">The account ID to get the contacts for</param>
        /// <param name="pOnlyIsActive">Account is active flag</param>
        /// <returns></returns>
        public async Task<List<SdlContactModel>> GetAccountContacts(int pAccountID, bool pOnlyIsActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlContactModel>>("GetAccountContacts?pAccountID=" + pAccountID.ToString() + "&pOnlyIsActive=" + pOnlyIsActive.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Saves a supplier account. It will check and create a new ID if not given one
        /// </summary>
        /// <param name="pAccount">The account to create or to save changes on</param>
        /// <param name="pActiveUserID">The user ID that is creating an account or saving account</param>
        /// <returns></returns>
        public async Task<SdlAccountModel> SaveAccount(SdlAccountModel pAccount, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlAccountModel>("SaveAccount?pActiveUserID=" + pActiveUserID.ToString(), pAccount, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Removes a contact flag from the passed in supplier account
        /// </summary>
        /// <param name="pAccountID">The account ID to remove the contact flag from</param>
        /// <param name="pContactID">The contact ID to remove the flag from</param>
        /// <returns>true if removed</returns>
        public async Task<bool> RemoveAccountContact(int pAccountID, int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("RemoveAccountContact?pAccountID=" + pAccountID.ToString() + "&pContactID=" + pContactID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Adds an account contact flag to a contact
        /// </summary>
        /// <param name="pAccountID">The account ID to link the contact to</param>
        /// <param name="pContactID">The contact ID to link to the account</param>
        /// <returns>true if added</returns>
        public async Task<bool> AddAccountContact(int pAccountID, int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AddAccountContact?pAccountID=" + pAccountID.ToString() + "&pContactID=" + pContactID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        
        /// <summary>
        /// Gets the special text assigned to an account
        /// </summary>
        /// <param name="pAccountID">The account ID to get the special text for</param>
        /// <returns>The string with the special text</returns>
        public async Task<string> GetSpecialText(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetSpecialText?pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets the value that tells the application to auto show the special text when a reservation is loaded
        /// </summary>
        /// <param name="pAccountID">The account ID to get the value for</param>
        /// <returns>true if it does auto display</returns>
        public async Task<bool> GetSpecialAutoDisplay(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("GetSpecialAutoDisplay?pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Loads all the rates that are visible for an account id
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public async Task<SdhAccountRatesModel> LoadAllAccountRates(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhAccountRatesModel>("LoadAllAccountRates?pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// LLoads only the rates that are meant for own agnet website bookings
        /// </summary>
        /// <param name="pAccountID">The website accoutn that is being booked to</param>
        /// <returns>The rates for that account</returns>
        public async Task<SdhAccountRatesModel> LoadAllOwnWebsiteAgentAccountRates(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhAccountRatesModel>("LoadAllOwnWebsiteAgentAccountRates?pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets all the supplier accounts that are of the same type and can be mergable
        /// </summary>
        /// <param name="pHideInactives"></param>
        /// <returns>The list of mergable accounts</returns>
        public async Task<List<MergableAccounts>> GetMergableAccounts(bool pHideInactives)
        {
            try
            {
                return await _restClient.WebApiCall<List<MergableAccounts>>("GetMergableAccounts?pHideInactives=" + pHideInactives.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Saves the rates that are visible for theAccountID
        /// </summary>
        /// <param name="pAccountRates"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<SdhAccountRatesModel> SaveAccountRates(SdhAccountRatesModel pAccountRates, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhAccountRatesModel>("SaveAccountRates?pActiveUserID=" + pActiveUserID.ToString(), pAccountRates, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Merges a list of accounts into a new main account
        /// </summary>
        /// <param name="pAccountIDs">The list of account IDs to merge</param>
        /// <param name="pMainAccount">The new account info that everything should be merged into</param>
        /// <param name="pActiveUserID">The user ID that is doing the merge</param>
        /// <returns>true if successfull</returns>
        public async Task<bool> MergeAccountInfo(List<int> pAccountIDs, int pMainAccount, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("MergeAccountInfo?pMainAccount=" + pMainAccount.ToString() + "&pActiveUserID=" + pActiveUserID.ToString(), pAccountIDs, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Checks to see if a rate is in use on a reservation for the passed in account ID
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <param name="pRateNameID"></param>
        /// <returns></returns>
        public async Task<bool> IsRateInUseByAccOnRes(int pAccountID, int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsRateInUseByAccOnRes?pAccountID=" + pAccountID.ToString() + "&pRateNameID=" + pRateNameID.ToString(), Method.Get);
            }
            catch (Exception)
            {

                throw;
            }
        }


        /// <summary>
        /// Deletes ALL the limited rates for the passed in account ID
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public async Task<bool> DeleteAllRatesFromAccount(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("DeleteAllRatesFromAccount?pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {

                throw;
            }
        }


        /// <summary>
        /// Checks to see if the supplier has GRV's recorded on their account
        /// </summary>
        /// <param name="pAccountID">The account ID to check for</param>
        /// <returns>true if it has GRV's recorded</returns>
        public async Task<bool> SupplierHasGRVRecorded(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SupplierHasGRVRecorded?pAccountID=" + pAccountID.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets all the active Accounts (Agents) for online portal
        /// </summary>
        public async Task<List<OnlinePortalLocalAccount>> GetAgentAccounts(bool pIncludeDeactivated)
        {
            try
            {
                return await _restClient.WebApiCall<List<OnlinePortalLocalAccount>>("OnlinePortalGetLocalAccounts?pIncludeDeactivated=" + pIncludeDeactivated.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets a list of POS Venue information for Updates, Imports and exports
        /// </summary>
        /// <returns>The list of POS Venue information</returns>
        public async Task<List<POSFileAccountData>> GetPOSFileAccountData()
        {
            try
            {
                return await _restClient.WebApiCall<List<POSFileAccountData>>("GetPOSFileAccountData", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets a list of Account IDs based on the account number provided
        /// </summary>
        /// <param name="pAccountNumber"></param>
        /// <returns></returns>
        public async Task<List<int>> GetPOSTransactionsAccounts(string pAccountNumber)
        {
            try
            {
                return await _restClient.WebApiCall<List<int>>("GetPOSTransactionsAccounts?pAccountNumber=" + HttpUtility.UrlEncode(pAccountNumber), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Checks to see if an Account  exists for the passed in account ID
        /// </summary>
        /// <param name="pPosRef">The Account ID to check for</param>
        /// <returns>true if it exists</returns>
        public async Task<bool> CheckAccountExistsForAccountID(int pPosRef)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CheckAccountExistsForAccountID?pPosRef=" + pPosRef.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets a list of all the POS Venues that have the option for PMS API in some form turned on or set
        /// </summary>
        /// <returns>A SQL IN satement like ('stmt','stmt') format</returns>
        public async Task<string> GetPMSAPIAccountsString()
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetPMSAPIAccountsString", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets an Account ID based on the Account Number
        /// </summary>
        /// <param name="pAccNum">The Account Account number</param>
        /// <returns>the Account ID if found, else 0</returns>
        public async Task<int> GetAccountID(string pAccNum)
        {
            try
            {
                return await _restClient.WebApiCall<int>("GetAccountID?pAccNum=" + HttpUtility.UrlEncode(pAccNum), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Checks to see if an account number already exists
        /// </summary>
        /// <param name="pAccountID">The account ID that is being checked (This account can be excluded)</param>
        /// <param name="pAccountNumber">The Account number to check duplicate for</param>
        /// <returns>True if account already exists</returns>
        public async Task<bool> CheckAccountNumberExists(int pAccountID, string pAccountNumber)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CheckAccountNumberExists?pAccountID=" + pAccountID.ToString() + "&pAccountNumber=" + HttpUtility.UrlEncode(pAccountNumber), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets all the venue and supplier accounts linked to a POS
        /// </summary>
        /// <param name="pSearchVals">The string value to search for</param>
        /// <param name="pAccTypeFilter">The type of accounts to filter for (replaces lookup type)</param>
        /// <param name="pStaffOnly">Flag to search for staff only</param>
        public async Task<List<POSAccountsListStruct>> GetRemotePOSVenueSupplierAccounts(List<string> pSearchVals, int pAccTypeFilter, bool pStaffOnly)
        {
            try
            {
                return await _restClient.WebApiCall<List<POSAccountsListStruct>>("GetRemotePOSVenueSupplierAccounts?pAccTypeFilter=" + pAccTypeFilter.ToString() + "&pStaffOnly=" + pStaffOnly.ToString(), pSearchVals, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the real time value from the Venue Supplier details
        /// </summary>
        /// <param name="pAccountID">The Accounts ID to call</param>
        public async Task<int> GetRealTimeRateNameID(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<int>("GetRealTimeRateNameID?pAccountID=" + pAccountID.ToString(), Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
