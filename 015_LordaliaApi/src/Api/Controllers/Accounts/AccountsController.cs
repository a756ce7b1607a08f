using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Http;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Domain;
using Lordalia.Api.Services.Interfaces;
namespace Lordalia.Api.Controllers.WebServices.Accounts
{
    [ApiController]
    [Route("accounts")]
    public class AccountsController : _BaseController
    {
        /// <summary>
        /// The mapper.
        /// </summary>
        private AutoMapper.IMapper _mapper;
        /// <summary>
        /// The rest client factory.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;

        /// <summary>
        /// The HTTP client factory
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// The context.
        /// </summary>
        private Lordalia.Domain.Interfaces.IDataFactory _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountsController" /> class.
        /// </summary>
        /// <param name="mapper">The mapper.</param>
        /// <param name="restClientFactory">The rest client factory.</param>
        /// <param name="httpClientFactory">The HTTP client factory.</param>
        /// <param name="context">The context.</param>
        public AccountsController(AutoMapper.IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, Lordalia.Domain.Interfaces.IDataFactory context)
            : base()
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Gets the web service.
        /// </summary>
        /// <returns></returns>
        private AccountsWebserviceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder databaseManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            Services.Models.Manager.DatabaseConfigManager delItem = databaseManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper restClient = this._restClientFactory(this._httpClientFactory, delItem.ApiPath, Session.SessionLordaliaVenueID);
            return new AccountsWebserviceBuilder(this._mapper, restClient);
        }

        /// <summary>
        /// Gets the anon web service.
        /// </summary>
        /// <param name="pVenueID">The venue identifier.</param>
        /// <returns></returns>
        private AccountsWebserviceBuilder getAnonWebService(int pVenueID)
        {
            IDatabaseConfigManagerBuilder databaseManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            List<Services.Models.Manager.DatabaseConfigManager> delItem = databaseManagerBuilder.GetUrls(pVenueID);
            if (delItem == null || delItem.Count <= 0)
            {
                return null;
            }
            Services.Models.Manager.DatabaseConfigManager dbConfigManager = delItem[0];
            if (string.IsNullOrEmpty(dbConfigManager.ApiPath))
            {
                return null;
            }

            ICommunicationWrapper restClient = this._restClientFactory(this._httpClientFactory, dbConfigManager.ApiPath, pVenueID);
            return new AccountsWebserviceBuilder(this._mapper, restClient);
        }

        /// <summary>
        /// Loads all accounts.
        /// </summary>
        /// <returns></returns>
        [Route("GetAllAccounts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<AccountsStruct>> LoadAllAccounts()
        {
            var data = await this.getWebService().LoadAllAccounts();

            return data;
        }

        /// <summary>
        /// Gets the account.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <param name="pLoadContacts">if set to <c>true</c> [load contacts].</param>
        /// <returns></returns>
        [Route("GetAccount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlAccountModel> GetAccount(int pAccountID, bool pLoadContacts = false)
        {
            var data = await this.getWebService().LoadAccount(pAccountID, pLoadContacts);

            return data;
        }

        /// <summary>
        /// Gets the name of the account.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("GetAccountName")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetAccountName(int pAccountID)
        {
            var data = await this.getWebService().GetAccountName(pAccountID);

            return data;
        }

        /// <summary>
        /// Checks if account name exist.
        /// </summary>
        /// <param name="pAccountName">Name of the account.</param>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("CheckIfAccountNameExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckIfAccountNameExist(string pAccountName, int pAccountID)
        {
            var data = await this.getWebService().CheckIfAccountNameExist(pAccountName, pAccountID);

            return data;
        }

        /// <summary>
        /// Gets the account types.
        /// </summary>
        /// <param name="pAccountTypeID">The account type identifier.</param>
        /// <returns></returns>
        [Route("GetAccountTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<AccountsStruct>> GetAccountTypes(int pAccountTypeID)
        {
            var data = await this.getWebService().GetAccountTypes(pAccountTypeID);

            return data;
        }

        /// <summary>
        /// Gets the venue supplier accounts string.
        /// </summary>
        /// <param name="pDoBalance">if set to <c>true</c> [p do balance].</param>
        /// <returns></returns>
        [Route("GetVenueSupplierAccountsString")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetVenueSupplierAccountsString(bool pDoBalance)
        {
            var data = await this.getWebService().GetVenueSupplierAccountsString(pDoBalance);

            return data;
        }

        /// <summary>
        /// Gets all account types.
        /// </summary>
        /// <returns></returns>
        [Route("GetAllAccountTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlAccountTypeModel>> GetAllAccountTypes()
        {
            var data = await this.getWebService().GetAllAccountTypes();

            return data;
        }

        /// <summary>
        /// Gets all company sources.
        /// </summary>
        /// <returns></returns>
        [Route("GetAllCompanySources")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<CompanySource>> GetAllCompanySources()
        {
            var data = await this.getWebService().GetAllCompanySources();

            return data;
        }

        /// <summary>
        /// Gets the type of the account.
        /// </summary>
        /// <param name="pAccountTypeID">The account type identifier.</param>
        /// <returns></returns>
        [Route("GetAccountType")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlAccountTypeModel> GetAccountType(int pAccountTypeID)
        {
            var data = await this.getWebService().GetAccountType(pAccountTypeID);

            return data;
        }

        /// <summary>
        /// Checks the account exists.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <param name="pAccountNumber">The account number.</param>
        /// <returns></returns>
        [Route("CheckAccountExists")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckAccountExists(int pAccountID, string pAccountNumber)
        {
            var data = await this.getWebService().CheckAccountExists(pAccountID, pAccountNumber);

            return data;
        }

        /// <summary>
        /// Gets the account number.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("GetAccountNumber")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetAccountNumber(int pAccountID)
        {
            var data = await this.getWebService().GetAccountNumber(pAccountID);

            return data;
        }

        /// <summary>
        /// Gets the special text.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("GetSpecialText")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetSpecialText(int pAccountID)
        {
            var data = await this.getWebService().GetSpecialText(pAccountID);

            return data;
        }

        /// <summary>
        /// Gets the special automatic display.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("GetSpecialAutoDisplay")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetSpecialAutoDisplay(int pAccountID)
        {
            var data = await this.getWebService().GetSpecialAutoDisplay(pAccountID);

            return data;
        }

        /// <summary>
        /// Loads all account rates.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("LoadAllAccountRates")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhAccountRatesModel> LoadAllAccountRates(int pAccountID)
        {
            var data = await this.getWebService().LoadAllAccountRates(pAccountID);

            return data;
        }

        /// <summary>
        /// Loads all own website agent account rates.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("LoadAllOwnWebsiteAgentAccountRates")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhAccountRatesModel> LoadAllOwnWebsiteAgentAccountRates(int pAccountID)
        {
            var data = await this.getWebService().LoadAllOwnWebsiteAgentAccountRates(pAccountID);

            return data;
        }

        /// <summary>
        /// Gets the mergable accounts.
        /// </summary>
        /// <param name="pHideInactives">if set to <c>true</c> [p hide inactives].</param>
        /// <returns></returns>
        [Route("GetMergableAccounts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<MergableAccounts>> GetMergableAccounts(bool pHideInactives)
        {
            var data = await this.getWebService().GetMergableAccounts(pHideInactives);

            return data;
        }

        /// <summary>
        /// Determines whether [is rate in use by acc on res] [the specified p account identifier].
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <param name="pRateNameID">The rate name identifier.</param>
        /// <returns></returns>
        [Route("IsRateInUseByAccOnRes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsRateInUseByAccOnRes(int pAccountID, int pRateNameID)
        {
            var data = await this.getWebService().IsRateInUseByAccOnRes(pAccountID, pRateNameID);

            return data;
        }

        /// <summary>
        /// Deletes all rates from account.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("DeleteAllRatesFromAccount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeleteAllRatesFromAccount(int pAccountID)
        {
            var data = await this.getWebService().DeleteAllRatesFromAccount(pAccountID);

            return data;
        }

        /// <summary>
        /// Suppliers the has GRV recorded.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("SupplierHasGRVRecorded")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> SupplierHasGRVRecorded(int pAccountID)
        {
            var data = await this.getWebService().SupplierHasGRVRecorded(pAccountID);

            return data;
        }

        /// <summary>
        /// Gets the POS file account data.
        /// </summary>
        /// <returns></returns>
        [Route("GetPOSFileAccountData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<POSFileAccountData>> GetPOSFileAccountData()
        {
            var data = await this.getWebService().GetPOSFileAccountData();

            return data;
        }

        /// <summary>
        /// Gets the POS transactions accounts.
        /// </summary>
        /// <param name="pAccountNumber">The account number.</param>
        /// <returns></returns>
        [Route("GetPOSTransactionsAccounts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>> GetPOSTransactionsAccounts(string pAccountNumber)
        {
            var data = await this.getWebService().GetPOSTransactionsAccounts(pAccountNumber);

            return data;
        }

        /// <summary>
        /// Checks the account exists for account identifier.
        /// </summary>
        /// <param name="pPosRef">The position reference.</param>
        /// <returns></returns>
        [Route("CheckAccountExistsForAccountID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckAccountExistsForAccountID(int pPosRef)
        {
            var data = await this.getWebService().CheckAccountExistsForAccountID(pPosRef);

            return data;
        }

        /// <summary>
        /// Checks the account number exists.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <param name="pAccountNumber">The account number.</param>
        /// <returns></returns>
        [Route("CheckAccountNumberExists")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckAccountNumberExists(int pAccountID, string pAccountNumber)
        {
            var data = await this.getWebService().CheckAccountNumberExists(pAccountID, pAccountNumber);

            return data;
        }

        /// <summary>
        /// Gets the PMS API accounts string.
        /// </summary>
        /// <returns></returns>
        [Route("GetPMSAPIAccountsString")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetPMSAPIAccountsString()
        {
            var data = await this.getWebService().GetPMSAPIAccountsString();

            return data;
        }

        /// <summary>
        /// Gets the account identifier.
        /// </summary>
        /// <param name="pAccNum">The account number.</param>
        /// <returns></returns>
        [Route("GetAccountID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetAccountID(string pAccNum)
        {
            var data = await this.getWebService().GetAccountID(pAccNum);

            return data;
        }

        /// <summary>
        /// Gets the remote POS venue supplier accounts.
        /// </summary>
        /// <param name="pSearchVals">The search vals.</param>
        /// <param name="pAccTypeFilter">The account type filter.</param>
        /// <param name="pStaffOnly">if set to <c>true</c> [p staff only].</param>
        /// <returns></returns>
        [Route("GetRemotePOSVenueSupplierAccounts")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<List<POSAccountsListStruct>> GetRemotePOSVenueSupplierAccounts(List<string> pSearchVals, int pAccTypeFilter, bool pStaffOnly)
        {

            AccountsWebserviceBuilder webService = getAnonWebService(GetHeaderVenueID());
            if (webService == null)
            {
                return null;
            }

            var data = await webService.GetRemotePOSVenueSupplierAccounts(pSearchVals, pAccTypeFilter, pStaffOnly);

            return data;
        }

        /// <summary>
        /// Gets the real time rate name identifier.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <returns></returns>
        [Route("GetRealTimeRateNameID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetRealTimeRateNameID(int pAccountID)
        {
            var data = await this.getWebService().GetRealTimeRateNameID(pAccountID);

            return data;
        }

        /// <summary>
        /// Gets the account contacts.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <param name="pOnlyIsActive">if set to <c>true</c> [p only is active].</param>
        /// <returns></returns>
        [Route("GetAccountContacts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlContactModel>> GetAccountContacts(int pAccountID, bool pOnlyIsActive)
        {
            var data = await this.getWebService().GetAccountContacts(pAccountID, pOnlyIsActive);

            return data;
        }

        /// <summary>
        /// Removes the account contact.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <param name="pContactID">The contact identifier.</param>
        /// <returns></returns>
        [Route("contact/remove")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> RemoveAccountContact(int pAccountID, int pContactID)
        {
            var data = await this.getWebService().RemoveAccountContact(pAccountID, pContactID);

            return data;
        }

        /// <summary>
        /// Adds the account contact.
        /// </summary>
        /// <param name="pAccountID">The account identifier.</param>
        /// <param name="pContactID">The contact identifier.</param>
        /// <returns></returns>
        [Route("contact/add")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> AddAccountContact(int pAccountID, int pContactID)
        {
            var data = await this.getWebService().AddAccountContact(pAccountID, pContactID);

            return data;
        }

        /// <summary>
        /// Gets the agent accounts.
        /// </summary>
        /// <param name="pIncludeDeactivated">if set to <c>true</c> [p include deactivated].</param>
        /// <returns></returns>
        [Route("GetAgentAccounts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<OnlinePortalLocalAccount>> GetAgentAccounts(bool pIncludeDeactivated)
        {
            var data = await this.getWebService().GetAgentAccounts(pIncludeDeactivated);

            return data;
        }

        /// <summary>
        /// Saves the account.
        /// </summary>
        /// <param name="pAccount">The account.</param>
        /// <param name="pActiveUserID">The active user identifier.</param>
        /// <returns></returns>
        [Route("SaveAccount")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlAccountModel> SaveAccount(SdlAccountModel pAccount, int pActiveUserID)
        {
            var data = await this.getWebService().SaveAccount(pAccount, pActiveUserID);

            return data;
        }

        /// <summary>
        /// Saves the account rates.
        /// </summary>
        /// <param name="pAccountRates">The account rates.</param>
        /// <param name="pActiveUserID">The active user identifier.</param>
        /// <returns></returns>
        [Route("SaveAccountRates")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdhAccountRatesModel> SaveAccountRates(SdhAccountRatesModel pAccountRates, int pActiveUserID)
        {
            var data = await this.getWebService().SaveAccountRates(pAccountRates, pActiveUserID);

            return data;
        }

        /// <summary>
        /// Merges the account information.
        /// </summary>
        /// <param name="pAccountIDs">The account i ds.</param>
        /// <param name="pMainAccount">The main account.</param>
        /// <param name="pActiveUserID">The active user identifier.</param>
        /// <returns></returns>
        [Route("MergeAccountInfo")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> MergeAccountInfo(List<int> pAccountIDs, int pMainAccount, int pActiveUserID)
        {
            var data = await this.getWebService().MergeAccountInfo(pAccountIDs, pMainAccount, pActiveUserID);

            return data;
        }
    }
}
