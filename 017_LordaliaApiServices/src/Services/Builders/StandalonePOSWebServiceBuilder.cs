using AutoMapper;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using RestSharp;
using System.Security.Cryptography;
using System.Web;
// using Infrastructure.Common.Models.POSModels; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Structs.POSStructs; (no such namespace: nothing of it is used)
using Infrastructure.Common.Enums;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Builder class for making calls to the Standalone POS database
    /// </summary>
    public class StandalonePOSWebServiceBuilder
    {
        #region Private Variables
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;
        #endregion

        /// <summary>Constructor of the builder, which inject the interface for mapping entities and the service used for calls to the API</summary>
        /// <param name="mapper">Interface for AutoMapper object with List of Maps</param>
        /// <param name="restClient">Interface for the service class that makes the calls to the server</param>
        public StandalonePOSWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        #region User methods
        /// <summary>Loads all the Users</summary>
        /// <param name="pActiveOnly"> Flag is set to active users only</param>
        /// <returns>List of UsersModel</returns>
        public async Task<List<SdlUserModel>> GetUsers(bool pActiveOnly)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlUserModel>>("GetPOSUsers?pActiveOnly=" + pActiveOnly, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets a UsersModel</summary>
        /// <param name="pUserID"> user id</param>
        /// <returns>Model</returns>
        public async Task<SdlUserModel> GetUser(int pUserID)
        {
            return await _restClient.WebApiCall<SdlUserModel>("GetUser?pUserID=" + pUserID, Method.Get);
        }

        #endregion

        #region Product
        /// <summary>Gets the POS Categories</summary>
        /// <param name="pTerminalID"> terminal id</param>
        /// <returns>List of POSCategoryModel</returns>
        public async Task<List<POSCategoryModel>> GetPOSCategories(int pTerminalID)
        {
            try
            {
                return await _restClient.WebApiCall<List<POSCategoryModel>>("GetPOSCategories?pTerminalID=" + pTerminalID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the POS sub categories</summary>
        /// <param name="pTerminalID"> terminal id</param>
        /// <param name="pCategoryID"> Category id</param>
        /// <returns>POSSubCategoryModel</returns>
        public async Task<List<SalesSubCategoryModel>> GetPOSSubCategories(int pTerminalID, int pCategoryID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SalesSubCategoryModel>>("GetPOSSubCategories?pTerminalID=" + pTerminalID + "&pCategoryID=" + pCategoryID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the POS products</summary>
        /// <param name="pTerminalID"> terminal id</param>
        /// <param name="pRateNameID"> rate id</param>
        /// <param name="pIncludeSubCategories"> Flag to indicated if sub categories should be included</param>
        /// <returns>POSProductModel</returns>
        public async Task<List<POSProductModel>> GetPOSProducts(int pTerminalID, int pRateNameID, bool pIncludeSubCategories)
        {
            try
            {
                return await _restClient.WebApiCall<List<POSProductModel>>("GetPOSProducts?pTerminalID=" + pTerminalID + "&pRateNameID=" + pRateNameID + "&pIncludeSubCategories=" + pIncludeSubCategories, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion


        #region Table method
        /// <summary>Gets the tables</summary>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pType"> flag to indicate the type of table to load</param>
        /// <returns>PosTab Models</returns>
        public async Task<List<SdhPosTabModel>> GetTables(int pActiveUserID, PosTableType pType)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhPosTabModel>>("GetPOSTables?pActiveUserID=" + pActiveUserID + "&pType=" + pType, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Product methods
        /// <summary>Gets a product</summary>
        /// <param name="pProductID"> product id</param>
        /// <returns>Product model</returns>
        public async Task<SdhProductModel> GetPOSProduct(int pProductID)
        {

            try
            {
                return await _restClient.WebApiCall<SdhProductModel>("GetPOSProduct?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets a product from its bar code</summary>
        /// <param name="pBarCode"> bar code</param>
        /// <param name="pEANCode"> EAN code</param>
        /// <returns>Product model</returns>
        public async Task<SdhProductModel> GetProductFromBarCode(string pBarCode, int pEANCode)
        {
            try
            {
                return await _restClient.WebApiCall<SdhProductModel>("GetProductFromBarCode?pBarCode=" + pBarCode
                    + "&pEANCode=" + pEANCode, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the product id of a POS transaction
        /// </summary>
        /// <param name="pTranID">transaction id</param>
        /// <returns>product id</returns>
        public async Task<int> GetProductIDFromPOSTransaction(int pTranID)
        {
            try
            {
                return await _restClient.WebApiCall<int>("GetProductIDFromPOSTransaction?pTranID=" + pTranID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads a recipe products
        /// </summary>
        /// <param name="pRecipeID">recipe id</param>
        /// <param name="pForDate">Used to also load obsolete items that was already on the recipe. 
        /// But no longer linked</param>
        /// <returns>list of product id</returns>
        public async Task<List<int>> GetPOSRecipeProductIDs(int pRecipeID, DateTime pForDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<int>>("GetPOSRecipeProductIDs?pRecipeID=" 
                    + pRecipeID + "&pForDate=" + pForDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
              

        /// <summary>
        /// GetPOSProductDescriptionByName
        /// </summary>
        /// <param name="pRoomName">Room name is passed in and returns description</param>
        /// <returns>description</returns>
        public async Task<string> GetPOSProductDescriptionByName(string pRoomName)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetPOSProductDescriptionByName?pRoomName=" + pRoomName, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Account and Contact methods
        /// <summary>Gets a POS account number</summary>
        /// <param name="pAccountID"> account id</param>
        /// <returns>Account Number</returns>
        public async Task<string> GetPOSAccountNumber(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetPOSAccountNumber?pAccountID=" + pAccountID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets a POS account name</summary>
        /// <param name="pAccountID"> account id</param>
        /// <returns>Company Name</returns>
        public async Task<string> GetPOSAccountName(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetPOSAccountName?pAccountID=" + pAccountID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Has Credit Note
        /// </summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <returns>True if the table has a credit note</returns>
        public async Task<bool> HasCreditNote(int pPosTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("HasCreditNote?pPosTabID=" + pPosTabID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Application Activity methods
        /// <summary>Saves the POS app activity</summary>
        /// <param name="pActivityData"> Activity on POS</param>
        /// <returns>success</returns>
        public async Task<bool> AddAppActivity(ActivityDetails pActivityData)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AddAppActivity",pActivityData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Server Cashup methods
        /// <summary>Gets the users for cashup</summary>
        /// <param name="pUserID"> user id</param>
        /// <returns>List of UsersModel</returns>
        public async Task<List<UsersModel>> LoadCashUpUsers(int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<List<UsersModel>>("LoadCashUpUsers?pUserID=" + pUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets currency by currency number</summary>
        /// <param name="pCurrencyNumber"> currency number</param>
        /// <returns>SdhCurrencyModel</returns>
        public async Task<SdhCurrencyModel> GetCurrencyByNumber(int pCurrencyNumber)
        {
            try
            {
                return await _restClient.WebApiCall<SdhCurrencyModel>("GetCurrencyByNumber?pCurrencyNumber=" + pCurrencyNumber, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Saves the POST cashup</summary>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pUsers"> list of users</param>
        /// <returns>success</returns>
        public async Task<List<CashupResponseStruct>> PerformPOSCashup(int pActiveUserID, List<UsersModel> pUsers)
        {
            try
            {
                return await _restClient.WebApiCall<List<CashupResponseStruct>>("PerformPOSCashup?pActiveUserID=" + pActiveUserID, pUsers, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Saves the pos cash up payments</summary>
        /// <param name="pCashupUserPayments"> cash up users with payment information</param>
        /// <param name="pCashupID"> cashup id</param>
        /// <returns>success</returns>
        public async Task<bool> SavePOSCashupPayments(List<UserCashupPayments> pCashupUserPayments, int pCashupID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SavePOSCashupPayments?pCashupID=" + pCashupID, pCashupUserPayments, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Updates the POS float amount</summary>
        /// <param name="pFloatAmount"> Float amount</param>
        /// <param name="pUserID"> user id</param>
        /// <returns>success</returns>
        public async Task<bool> UpdatePOSFloatAmount(decimal pFloatAmount, int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdatePOSFloatAmount?pFloatAmount=" + pFloatAmount + "&pUserID=" + pUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>load the POS Turn over amount</summary>
        /// <param name="pUserID"> user id</param>
        /// <param name="pTerminalNos"> Terminal nos</param>
        /// <returns>success</returns>
        public async Task<CashUpTurnoverModel> LoadPOSTurnOverAmounts(int pUserID, List<string> pTerminalNos)
        {
            try
            {
                return await _restClient.WebApiCall<CashUpTurnoverModel>("LoadPOSTurnOverAmounts?pUserID=" + pUserID,
                    pTerminalNos, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Populate Cash on Hand</summary>
        /// <returns>list of cash on hand model</returns>
        public async Task<List<CashOnHandModel>> PopulatePOSCashOnHand()
        {
            try
            {
                return await _restClient.WebApiCall<List<CashOnHandModel>>("PopulatePOSCashOnHand", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Check of open cash up exists</summary>
        /// <param name="pUserID"> Variable for user id</param>
        /// <returns>any outstanding cashups</returns>
        public async Task<bool> AnyOutstandingPOSCashups(int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AnyOutstandingPOSCashups?pUserID=" + pUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets if employee has cash tip other than revenue passed in </summary>
        /// <param name="pRevenueID"> Variable for revenue id</param>
        /// <param name="pUserID"> Variable for user id</param>
        /// <returns>Boolean if has cash tips</returns>
        public async Task<bool> UserHasCashupForDifferentRevenue(int pRevenueID, int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UserHasCashupForDifferentRevenue?pRevenueID=" + pRevenueID + "&pUserID=" + pUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Combines and lookup methods

        /// <summary>
        /// Gets the Point of Sale countries
        /// </summary>
        /// <returns>List of countries</returns>
        public async Task<List<SdlCountryModel>> GetPOSCountries()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlCountryModel>>("GetPOSCountries", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the Point of Sale LookUp Titles
        /// </summary>
        /// <returns>List of titles</returns>
        public async Task<List<SdlLookupElement>> GetPOSLookupTitles()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlLookupElement>>("GetPOSLookupTitles", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the storage areas for a POS
        /// </summary>
        /// <returns>List of storage areas</returns>
        public async Task<List<StorageAreaModel>> GetPOSStorageAreas()
        {
            try
            {
                return await _restClient.WebApiCall<List<StorageAreaModel>>("GetPOSStorageAreas", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Product Type methods
        /// <summary>Gets the POS product type</summary>
        /// <param name="pTypeID"> type id</param>
        /// <returns>SdhProductTypeModel</returns>
        public async Task<SdhProductTypeModel> GetPOSProductType(int pTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhProductTypeModel>("GetPOSProductType?pTypeID=" + pTypeID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the POS product type IDs</summary>
        /// <returns>RemotePOSProductTypeStruct</returns>
        public async Task<RemotePOSProductTypeStruct> GetPOSProductTypeID()
        {
            try
            {
                return await _restClient.WebApiCall<RemotePOSProductTypeStruct>("GetPOSProductTypeID", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Contact Method
        /// <summary>Gets the POS contact name surname</summary>
        /// <param name="pContactID"> contact id</param>
        /// <returns>Contacts Name Surname</returns>
        public async Task<string> GetPOSContactNameSurname(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetPOSContactNameSurname?pContactID=" + pContactID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion


        #region Transaction and rate method
        /// <summary>Gets the POS rate name</summary>
        /// <param name="pRateNameID"> RateName id</param>
        /// <returns>Rate name</returns>
        public async Task<string> GetPOSRateName(int pRateNameID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetPOSRateName?pRateNameID=" + pRateNameID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets Table Transactions in passed transaction ids order
        /// </summary>
        /// <param name="pTranIDs">pTranIDs</param>
        /// <returns>List of SdhTransactionModel</returns>
        public async Task<List<SdhTransactionModel>> GetPOSTransactions(List<int> pTranIDs)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhTransactionModel>>("GetPOSTransactions", pTranIDs, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the POS transaction</summary>
        /// <param name="pTransactionID"> transaction id</param>
        /// <returns>transaction Model</returns>
        public async Task<SdhTransactionModel> LoadPOSTransaction1(int pTransactionID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhTransactionModel>("LoadPOSTransaction1?pTransactionID=" + pTransactionID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the POST perperson price</summary>
        /// <param name="pParams"> params</param>
        /// <returns>List of tran model</returns>
        public async Task<List<SdhTransactionModel>> GetPOSPerPersonPrice(PriceParamsStruct pParams)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhTransactionModel>>("GetPOSPerPersonPrice", pParams, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region security methods
        /// <summary>Checks if a POS security option exists for user</summary>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pAppSecurityID"> app id</param>
        /// <returns>success</returns>
        public async Task<bool> UserPOSAppSecurityExist(int pActiveUserID, int pAppSecurityID)
        {
            return await _restClient.WebApiCall<bool>("UserPOSAppSecurityExist?pActiveUserID=" + pActiveUserID 
                + "&pAppSecurityID=" + pAppSecurityID, Method.Get);
        }
        #endregion

        #region Open Table methods

        /// <summary>Gets all open tables for users</summary>
        /// <returns>List of open table models</returns>
        public async Task<List<SdhPosTabModel>> LoadOpenTablesForAllUsers()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhPosTabModel>>("LoadOpenTablesForAllUsers", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>Update the table name</summary>
        /// <param name="pTableName"> table name</param>
        /// <param name="pPOSTabID"> pos tab id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <returns>sucess</returns>
        public async Task<bool> UpdateTableName(string pTableName, int pPOSTabID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdateTableName?pTableName=" + HttpUtility.UrlEncode(pTableName)
                    + "&pPOSTabID=" + pPOSTabID + "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if the user has an open table</summary>
        /// <param name="pUserID"> user id</param>
        /// <returns>Open table exists</returns>
        public async Task<bool> UserOpenTableExists(int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UserOpenTableExists?pUserID=" + pUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Check for duplicate table names while creating a new table
        /// </summary>
        /// <param name="pTableName"> Variable for table name</param>
        /// <param name="pPermitDuplicates">flag if duplicates are permitted</param>
        /// <param name="pActiveUserID">Variable for active user id</param>
        /// <returns>Boolean value checking if table name exists</returns>
        public async Task<bool> TableNameExists(string pTableName, bool pPermitDuplicates, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("TableNameExists?pTableName=" + Uri.EscapeDataString(pTableName)
                    + "&pPermitDuplicates=" + pPermitDuplicates + "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Reinstate closed tab methods
        /// <summary>Gets the tab balance from the database</summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <returns>Tab total balance</returns>
        public async Task<decimal> GetTabBalanceFromDatabase(int pPosTabID)
        {
            try
            {
                return await _restClient.WebApiCall<decimal>("GetTabBalanceFromDatabase?pPosTabID=" + pPosTabID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if the table may be reinstated</summary>
        /// <param name="pPosTabID"> POSTab id</param>
        /// <returns>true or false</returns>
        public async Task<bool> MayReinstateTable(int pPosTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("MayReinstateTable?pPosTabID=" + pPosTabID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Ropt pos reinstate closed tab</summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <returns>Success and any messages</returns>
        public async Task<POSResponseStruct> ReinstateClosedTable(int pPosTabID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<POSResponseStruct>("ReinstateClosedTable?pPosTabID=" + pPosTabID + "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Edit table payments

        /// <summary>Edits the POS a payment transaction</summary>
        /// <param name="pTranID"> Transaction id</param>
        /// <param name="pPaymentTypeID"> Payment Type id</param>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pActiveUserID"> Active user id</param>
        /// <returns>True if has been edited</returns>
        public async Task<bool> EditPosPaymentTransaction(int pTranID, int pPaymentTypeID, int pPosTabID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("EditPosPaymentTransaction?pTranID=" + pTranID
                    + "&pPaymentTypeID=" + pPaymentTypeID + "&pPosTabID=" + pPosTabID + "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Transfer table to room methods

        /// <summary>Checks if reservation products exist</summary>
        /// <param name="pResID"> Reservation id</param>
        /// <param name="pAccountID"> Account id</param>
        /// <param name="pContactID"> Contact id</param>
        /// <returns>True if products exist</returns>
        public async Task<bool> CheckIfReservationProductsExist(int pResID, int pAccountID, int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CheckIfReservationProductsExist?pResID=" + pResID
                    + "&pAccountID=" + pAccountID + "&pContactID=" + pContactID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>loads the post reservations</summary>
        /// <param name="pFilterResID"> reservation id</param>
        /// <returns>List of reservations</returns>
        public async Task<List<ReserTagInfo>> LoadPOSPostReservations(int pFilterResID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ReserTagInfo>>("LoadPOSPostReservations?pFilterResID="
                    + pFilterResID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Selling options methods
        /// <summary>Gets the selling options on modifier </summary>
        /// <returns>List of SellingOptionsModel</returns>
        public async Task<List<SellingOptionsModel>> GetModifierOptions()
        {
            try
            {
                return await _restClient.WebApiCall<List<SellingOptionsModel>>("GetModifierOptions", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the valid modifier rules</summary>
        /// <returns>List of SdlModifierRulesModel</returns>
        public async Task<List<SdlModifierRulesModel>> GetValidModifierRules(int pProductID, bool pInclInActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlModifierRulesModel>>("GetValidModifierRules?pProductID="
                    + pProductID + "&pInclInActive=" + pInclInActive, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region transfer to room method

        /// <summary>Transfers the POS Transactions to a Room</summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pLordaliaAPI">indicating to posting function which api to post towards</param>
        /// <param name="pReserTag"> reservation tag to which products going first are moved</param>
        /// <returns>Success</returns>
        public async Task<bool> TransferPOSTransToRoom(int pPosTabID, int pActiveUserID, string pLordaliaAPI, ReserTagInfo pReserTag)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("TransferPOSTransToRoom?pPosTabID=" + pPosTabID
                    + "&pActiveUserID=" + pActiveUserID+ "&pLordaliaAPI=" + pLordaliaAPI, pReserTag, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Transfers the POS Transactions to a Room</summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pLordaliaAPI">indicating to posting function which api to post towards</param>
        /// <returns>Success</returns>
        public async Task<bool> TransferPOSTransDirectlyToRoom(int pPosTabID, int pActiveUserID, string pLordaliaAPI)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("TransferPOSTransDirectlyToRoom?pPosTabID=" + pPosTabID
                    + "&pActiveUserID=" + pActiveUserID + "&pLordaliaAPI=" + pLordaliaAPI, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Transfers the POS Transactions to a Room</summary>
        /// <param name="pResID"> reservation id</param>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <returns>Success</returns>
        public async Task<bool> AllocateTransDirectlyToRoom(int pResID, int pPosTabID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AllocateTransDirectlyToRoom?pResID=" + pResID
                    + "&pPosTabID=" + pPosTabID + "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Account methods
        /// <summary>Gets the POS unprocessed transactions not room service ones</summary>
        /// <param name="pOnlyUnProcessed"> flag if only unprocessed items should be returned</param>
        /// <param name="pPosTabID"> tab id</param>
        /// <returns>List of unposted product transactions</returns>
        public async Task<List<SdhTransactionModel>> GetPosUnprocessedTransactions(bool pOnlyUnProcessed, int pPosTabID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhTransactionModel>>("GetPosUnprocessedTransactions?pOnlyUnProcessed="
                    + pOnlyUnProcessed + "&pPosTabID=" + pPosTabID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>Check to see if all pos transactions are allocated</summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <returns>true or false</returns>
        public async Task<bool> AllPOSTransactionsAllocated(int pPosTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AllPOSTransactionsAllocated?pPosTabID=" + pPosTabID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Creates the debtor invoice</summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pAccountID"> account id</param>
        /// <returns>id returned by the server</returns>
        public async Task<int> CreateDebtorInvoice(int pPosTabID, int pActiveUserID, int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<int>("CreateDebtorInvoice?pPosTabID=" + pPosTabID
                    + "&pActiveUserID=" + pActiveUserID + "&pAccountID=" + pAccountID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if account can take the amout pass in</summary>
        /// <param name="pAccountID"> account id</param>
        /// <param name="pTotal"> total amount to charge</param>
        /// <returns>true if amount is within credit limit else false</returns>
        public async Task<bool> GetAccountCreditLimit(int pAccountID, decimal pTotal)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("GetAccountCreditLimit?pAccountID=" 
                    + pAccountID + "&pTotal=" + pTotal, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the account name</summary>
        /// <param name="pAccountID"> account id</param>
        /// <returns>Account Name</returns>
        public async Task<string> GetAccountName(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetAccountName?pAccountID=" + pAccountID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the daily transactions total of an account</summary>
        /// <param name="pAccountID"> Account id</param>
        /// <returns>Daily transactions total</returns>
        public async Task<decimal> GetDailyTransactionsTotal(int pAccountID)
        {
            try
            {
                return await _restClient.WebApiCall<decimal>("GetDailyTransactionsTotal?pAccountID=" + pAccountID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Rate Rule method
        /// <summary>Gets a list of POS rate rules</summary>
        /// <param name="pInclInActive"> flag to include inactive rules</param>
        /// <param name="pTerminalNo"> Terminal no</param>
        /// <returns>List of SdlPOSRateRulesModel</returns>
        public async Task<List<SdlPOSRateRulesModel>> LoadAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlPOSRateRulesModel>>("LoadAllPOSRateRules?pInclInActive="
                    + pInclInActive + "&pTerminalNo=" + pTerminalNo, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Payout methods

        /// <summary>Checks if table has reservation tentative</summary>
        /// <param name="pResIDs"> Reservation id</param>
        /// <returns>yes or tentative</returns>
        public async Task<bool> IsTableReservationsTentative(List<int> pResIDs)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsTableReservationsTentative", pResIDs, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Adds the POS payment</summary>
        /// <param name="pPayment"> payment details</param>
        /// <param name="pActiveUserID"> active user</param>
        /// <returns>success,messages and transaction ids</returns>
        public async Task<POSResponseStruct> AddPOSPayment(POSPaymentStruct pPayment, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<POSResponseStruct>("AddPOSPayment?pActiveUserID=" + pActiveUserID, pPayment, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region add discount and gratuity method

        /// <summary>Adds the POS Gratuity</summary>
        /// <param name="pTendered"> payment details</param>
        /// <param name="pPosTabID"> POS tab</param>
        /// <param name="pPosTerminalNo"> terminal no</param>
        /// <param name="pActiveUserID"> Active user</param>
        /// <returns>success</returns>
        public async Task<bool> AddPOSGratuity(POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AddPOSGratuity?pPosTabID=" + pPosTabID + "&pPosTerminalNo="
                    + pPosTerminalNo + "&pActiveUserID=" + pActiveUserID, pTendered, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Adds the POS discount</summary>
        /// <param name="pTendered"> payment details</param>
        /// <param name="pPosTabID"> POS tab</param>
        /// <param name="pPosTerminalNo"> terminal no</param>
        /// <param name="pActiveUserID"> Active user</param>
        /// <param name="pReason"> Reason for discount</param>
        /// <param name="pSuperUserID"> Supervisor id</param>
        /// <returns>success</returns>
        public async Task<bool> AddPOSDiscount(POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo
            , int pActiveUserID, string pReason, int pSuperUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AddPOSDiscount?pPosTabID=" + pPosTabID 
                    + "&pPosTerminalNo=" + pPosTerminalNo
                    + "&pActiveUserID=" + pActiveUserID +
                    "&pReason=" + pReason + "&pSuperUserID=" + pSuperUserID, pTendered, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region User float top up method

        /// <summary>Top ups the float.</summary>
        /// <param name="pFloatAmount"> The float amount top up.</param>
        /// <param name="pUserID"> Active user</param>
        /// <returns>success</returns>
        public async Task<bool> UpdateUserFloat(decimal pFloatAmount, int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdateUserFloat?pFloatAmount=" + pFloatAmount 
                    + "&pUserID=" + pUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Change Table Info method

        /// <summary>Edit POS Transactions</summary>
        /// <param name="pTendered"> POSEditTransStruct</param>
        /// <param name="pUpdateStock"> Flag to update stock</param>
        /// <param name="pActiveUserID"> Active user</param>
        /// <returns>Success</returns>
        public async Task<bool> EditPOSTransactions(POSEditTransStruct pTendered, bool pUpdateStock, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("EditPOSTransactions?pUpdateStock=" + pUpdateStock 
                    + "&pActiveUserID=" + pActiveUserID, pTendered, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the closed POS tables
        /// </summary>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pSearchInfo"> serach criteria</param>
        /// <returns>List of Closed tables</returns>
        public async Task<List<SdhPosTabModel>> GetPOSClosedTables(int pActiveUserID, POSClosedTableSearchStruct pSearchInfo)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhPosTabModel>>("GetPOSClosedTables?pActiveUserID=" + pActiveUserID
                    , pSearchInfo, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region Tip user account method
        /// <summary>
        /// Get Tip user accounts
        /// </summary>
        /// <returns>List of tip user accounts</returns>
        public async Task<List<POSTipUserAccountsModel>> GetTipUsersAccounts()
        {
            try
            {
                return await _restClient.WebApiCall<List<POSTipUserAccountsModel>>("GetTipUsersAccounts", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Combine orders method
        /// <summary>Updates a tables Non Product printed flag to true</summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <returns>True or false</returns>
        public async Task<bool> UpdateNonProductPOSPrinted(int pPosTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdateNonProductPOSPrinted?pPosTabID=" + pPosTabID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the combine table list</summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pUserID"> user id</param>
        /// <returns>List of CombineTableListStruct</returns>
        public async Task<List<CombineTableListStruct>> GetCombineTableList(int pPosTabID, int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<List<CombineTableListStruct>>("GetCombineTableList?pPosTabID=" + pPosTabID 
                    + "&pUserID=" + pUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Combines the tables</summary>
        /// <param name="pOldTabID"> old tab id</param>
        /// <param name="pNewTabID"> new tab id</param>
        /// <param name="pTableName"> Table Name</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pSupervisorUserID"> supervisor</param>
        /// <returns>success</returns>
        public async Task<bool> CombineTables(int pOldTabID, int pNewTabID, string pTableName, int pActiveUserID, int pSupervisorUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CombineTables?pOldTabID=" + pOldTabID 
                    + "&pNewTabID=" + pNewTabID + "&pTableName=" + pTableName + "&pActiveUserID=" + pActiveUserID + "&pSupervisorUserID=" 
                    + pSupervisorUserID, Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Split table

        /// <summary>Splits the table transactions into another pos table id</summary>
        /// <param name="pSplitStruct"> split table structure</param>
        /// <returns>true if split where done</returns>
        public async Task<bool> SplitPosTable(SplitTableStruct pSplitStruct)
        {
            try
            {

                return await _restClient.WebApiCall<bool>("SplitPosTable", pSplitStruct, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Save buyer details on table method
        /// <summary>Saves the buyers details on table</summary>
        /// <param name="pSaveDetails"> save buyers details</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <returns>success</returns>
        public async Task<bool> SaveBuyersDetailsOnTable(POSSaveBuyerDetails pSaveDetails, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SaveBuyersDetailsOnTable?pActiveUserID=" + pActiveUserID,
                    pSaveDetails, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Change Cover count method
        /// <summary>Changes the pos table cover</summary>
        /// <param name="pPosTabID"> QL table id</param>
        /// <param name="pCovers"> Count of people</param>
        /// <param name="pActiveUserID"> user</param>
        /// <returns>success</returns>
        public async Task<bool> ChangeTableCovers(int pPosTabID, int pCovers, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ChangePOSTableCovers?pPosTabID=" 
                    + pPosTabID + "&pCovers=" + pCovers + "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Change Waiter method

        /// <summary>Changes the table staff</summary>
        /// <param name="pPosTab">POSTab model</param>
        /// <param name="pActivity"> The activity done on the app transaction activity</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <returns>success</returns>
        public async Task<bool> ChangeTableStaff(SdhPosTabModel pPosTab, string pActivity, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ChangePOSTableStaff?pActivity=" + pActivity + 
                    "&pActiveUserID=" + pActiveUserID, pPosTab, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Terminals

        /// <summary>Gets all cash denominations</summary>
        /// <returns>List of denominations</returns>
        public async Task<List<SdlCashDenominationsModel>> GetAllCashDenominations()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlCashDenominationsModel>>("GetAllCashDenominations", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets a table model</summary>
        /// <param name="pTableID"> Variable for table id</param>
        /// <returns>POSTab Model</returns>
        public async Task<SdhPosTabModel> GetTable(int pTableID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhPosTabModel>("GetPOSTable?pPosTabID=" + pTableID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks for closed table</summary>
        /// <param name="pTableID"> Variable for table id</param>
        /// <returns>Boolean value if table is closed</returns>
        public async Task<bool> IsTableClosed(int pTableID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("GetIsPOSTableClosed?pPosTabID=" + pTableID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the pos table transactions</summary>
        /// <param name="pTableID"> table id</param>
        /// <param name="pClosedTable"> Flag for closed table</param>
        /// <param name="pSeparatorText"> separator text</param>
        /// <returns>List of transactions to display</returns>
        public async Task<List<POSTransactionDisplay>> GetTableTransactions(int pTableID, bool pClosedTable, string pSeparatorText)
        {
            try
            {
                return await _restClient.WebApiCall<List<POSTransactionDisplay>>("GetPOSTableTransactions?pPosTabID="
                    + pTableID + "&pClosedTable=" + pClosedTable + "&pSeparatorText=" + pSeparatorText, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the pos table transactions balance</summary>
        /// <param name="pTableID"> Variable for table id</param>
        /// <param name="pClosedTable"> Variable for flag for closed table</param>
        /// <param name="pSeparatorText"> Variable for separator text</param>
        /// <returns>Decimal value for table transaction balance</returns>
        public async Task<decimal> GetTableTransactionsBalance(int pTableID, bool pClosedTable, string pSeparatorText)
        {
            try
            {
                return await _restClient.WebApiCall<decimal>("GetTableTransactionsBalance?pPosTabID="
                    + pTableID + "&pClosedTable=" + pClosedTable + "&pSeparatorText=" + pSeparatorText, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Charge transaction and rate method

        /// <summary>Marks the transactions as returns</summary>
        /// <param name="pTransIDs"> transaction ids</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <returns>success</returns>
        public async Task<bool> MarkTransactionsAsReturns(List<int> pTransIDs,int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("MarkTransactionsAsReturns?pActiveUserID=" + pActiveUserID,
                        pTransIDs, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if transaction has Double</summary>
        /// <param name="pTranID"> tran id</param>
        /// <returns>success</returns>
        public async Task<bool> IsPOSDouble(int pTranID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsPOSDouble?pTranID=" + pTranID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the POS rates</summary>
        /// <returns>List of rates</returns>
        public async Task<List<SdhRateNameModel>> GetPOSRates()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhRateNameModel>>("GetPOSRates",Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>Gets the payment methods for a POS</summary>
        /// <returns>List of payment methods</returns>
        public async Task<List<SdlPaymentTypeModel>> GetPOSPaymentTypes()
        {
            try
            {
                var lItems = await _restClient.WebApiCall<List<SdlPaymentTypeModel>>("GetPOSPaymentTypes", Method.Get);
                if (lItems != null)
                {
                    lItems = lItems.Where(P => P.PosSelectable).ToList();
                }
                return lItems;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the POS expense types</summary>
        /// <returns>List of expense types</returns>
        public async Task<List<SdlExpenseTypeModel>> GetAllPOSExpenseTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlExpenseTypeModel>>("GetAllPOSExpenseTypes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the reasons</summary>
        /// <returns>List of POSReasonModel</returns>
        public async Task<List<POSReasonModel>> GetPOSReasons()
        {
            try
            {
                return await _restClient.WebApiCall<List<POSReasonModel>>("GetPOSReasons", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the pos venue info</summary>
        /// <returns>Venue info model</returns>
        public async Task<SdlVenueInfoModel> GetPOSVenueInfo()
        {
            try
            {
                return await _restClient.WebApiCall<SdlVenueInfoModel>("GetPOSVenueInfo", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets a list of POS Terminals</summary>
        /// <returns>List of SdhTerminalModel</returns>
        public async Task<List<SdhTerminalModel>> GetTerminals()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhTerminalModel>>("GetTerminals",Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the POS payment devices</summary>
        /// <returns>List of SdlPaymentDevicesModel</returns>
        public async Task<List<SdlPaymentDevicesModel>> GetPOSPaymentDevices()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlPaymentDevicesModel>>("GetPOSPaymentDevices", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Terminal activity methods
        /// <summary>Saves the terminal info</summary>
        /// <param name="pTerminal"> Terminal Model</param>
        /// <returns>Success</returns>
        public async Task<bool> SaveTerminalInfo(SdhTerminalModel pTerminal)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SaveTerminalInfo",pTerminal, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Client server synchronisation methods
        /// <summary>Updates the table separator indexes on POS client</summary>
        /// <param name="pTable"> PosTab model</param>
        /// <returns>Success</returns>
        public async Task<bool> UpdatePosSeperatorIndexes(SdhPosTabModel pTable)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdatePosSeperatorIndexes",pTable, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if the table is already held by other terminal</summary>
        /// <param name="pPosTabID"> Variable for table id</param>
        /// <param name="pActiveUserID"> Variable for user id</param>
        /// <param name="pTerminalNo">Variable for terminal id</param>
        /// <returns>Value returning to see if terminal id is empty</returns>
        public async Task<string> CheckHeldByUserID(int pPosTabID, int pActiveUserID, string pTerminalNo)
        {
            try
            {
                return await _restClient.WebApiCall<string>("CheckPOSTableHeldByUserID?pPosTabID=" + 
                    pPosTabID + "&pActiveUserID=" + pActiveUserID + "&pTerminalNo=" + pTerminalNo, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the table close status</summary>
        /// <param name="pPosTabID"> Variable for  table id</param>
        /// <param name="pActiveUserID">Variable for user id</param>
        /// <param name="pTerminalNo">Variable for terminal number id</param>
        /// <returns>POSTab Model based on its details passed in</returns>
        public async Task<TableCloseStatusStruct> GetTableCloseStatus(int pPosTabID, int pActiveUserID, string pTerminalNo)
        {
            try
            {
                return await _restClient.WebApiCall<TableCloseStatusStruct>("GetPOSTableCloseStatus?pPosTabID=" +
                    pPosTabID + "&pActiveUserID=" + pActiveUserID + "&pTerminalNo=" + pTerminalNo, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Changes the POSTab to a particular terminal ID</summary>
        /// <param name="pPosTabID">Variable tab into taking hold</param>
        /// <param name="pTakeHold">Variable to take hold on table</param>
        /// <param name="pActiveUserID">Variable to see current active user id</param> 
        /// <param name="pSupervisorID">Variable to see current super user id</param>
        /// <returns>Boolean value returning to see if it was successful</returns>
        public async Task<bool> ChangeHeldByUserID(int pPosTabID, bool pTakeHold, int pActiveUserID, int pSupervisorID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ChangePOSTableHeldByUserID?pPosTabID=" + pPosTabID
                    + "&pTakeHold=" + pTakeHold + "&pActiveUserID=" + pActiveUserID + "&pSupervisorID=" 
                    + pSupervisorID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Pre defined tables

        /// <summary>Gets the pre defined tables</summary>
        /// <returns>List of PredefinedTableModel</returns>
        public async Task<List<PredefinedTableModel>> GetPredefinedTables()
        {
            try
            {
                return await _restClient.WebApiCall<List<PredefinedTableModel>>("GetPredefinedTables", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Delivery methods

        /// <summary>Gets the delivery model</summary>
        /// <param name="pPosTabID"> the tab id</param>
        /// <returns>PosDelivery Model</returns>
        public async Task<PosDeliveryModel> GetDelivery(int pPosTabID)
        {
            try
            {
                return await _restClient.WebApiCall<PosDeliveryModel>("GetDelivery?pPosTabID=" + pPosTabID
                    , Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the pos delivery contact</summary>
        /// <param name="pContactID"> Contact id</param>
        /// <returns>Contact model</returns>
        public async Task<DeliveryContact> GetDeliveryContact(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<DeliveryContact>("GetPOSDeliveryContact?pContactID=" + pContactID
                    , Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the previous deliveries</summary>
        /// <param name="pContactID"> contact id</param>
        /// <returns>List of Delivery Models</returns>
        public async Task<List<PosDeliveryModel>> GetDeliveriesForContact(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<List<PosDeliveryModel>>("GetDeliveriesForContact?pContactID="
                    + pContactID + "&pCount=4", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the pos tabs deliveries</summary>
        /// <param name="pDeliveryID"> Delivery id</param>
        /// <returns>List of Delivery text</returns>
        public async Task<List<string>> GetPreviousDeliveryTexts(int pDeliveryID)
        {
            try
            {
                return await _restClient.WebApiCall<List<string>>("GetPreviousDeliveryTexts?pDeliveryID="
                    + pDeliveryID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Saves the delivery</summary>
        /// <param name="pDelivery"> delivery model</param>
        /// <param name="pActiveUserID">Variable for user id</param>
        /// <returns>Count for created delivery transactions</returns>
        public async Task<int> SaveDelivery(PosDeliveryModel pDelivery, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<int>("SaveDelivery?pActiveUserID=" 
                    + pActiveUserID, pDelivery, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Take out methods
        /// <summary>Gets the take out contact</summary>
        /// <param name="pContactID"> contact id</param>
        /// <param name="pOnlineOrderID"> online order id</param>
        /// <returns>contact model</returns>
        public async Task<POSTakeoutContactModel> GetTakeOutContact(int pContactID, int pOnlineOrderID)
        {
            try
            {
                return await _restClient.WebApiCall<POSTakeoutContactModel>("GetPOSTakeOutContact?pContactID="
                    + pContactID + "&pOnlineOrderID=" + pOnlineOrderID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Saves the pos take out contact</summary>
        /// <param name="pPosTabID"> PosTab Id</param>
        /// <param name="pActiveUserID"> Active User Id</param>
        /// <param name="pContact"> contact model</param>
        /// <returns>success</returns>
        public async Task<bool> SaveTakeOutContact(int pPosTabID, int pActiveUserID, POSTakeoutContactModel pContact)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SavePOSTakeOutContact?pPosTabID=" + pPosTabID +
                    "&pActiveUserID=" + pActiveUserID, pContact, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Charge table methods

        /// <summary>Checks if pos table has any transactions</summary>
        /// <param name="pPOSTabID">Variable for table id</param>
        /// <returns>Boolean value if pos table has transactions</returns>
        public async Task<bool> TableHasTransactions(int pPOSTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("POSTableHasTransactions?pPOSTabID=" 
                    + pPOSTabID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if table may be closed</summary>
        /// <param name="pPOSTabID">Variable for table id</param>
        /// <returns>Boolean value if table requestes may close</returns>
        public async Task<bool> MayCloseTable(int pPOSTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("POSTableMayClose?pPOSTabID="
                + pPOSTabID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the recipe exclusions</summary>
        /// <param name="pRecipeID"> recipe id</param>
        /// <returns>List of ingredients for the recipe</returns>
        public async Task<List<RecipeExclusionsStruct>> LoadRecipeExclusionsList(int pRecipeID)
        {
            try
            {
                return await _restClient.WebApiCall<List<RecipeExclusionsStruct>>("LoadRecipeExclusionsList?pRecipeID="
                    + pRecipeID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the list of accounts</summary>
        /// <param name="pSearchVals"> search criteria</param>
        /// <param name="pAccTypeFilter"> Account type filter</param>
        /// <param name="pStaffOnly"> staff only flag</param>
        /// <returns>list of accounts</returns>
        public async Task<List<POSAccountsListStruct>> GetAccounts(List<string> pSearchVals, int pAccTypeFilter, bool pStaffOnly)
        {
            try
            {
                return await _restClient.WebApiCall<List<POSAccountsListStruct>>("GetPOSAccounts?pAccTypeFilter=" 
                    + pAccTypeFilter + "&pStaffOnly=" + pStaffOnly, pSearchVals, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Hets the valid POS rate rules</summary>
        /// <param name="pPosRateRulesStruct"> Necessary fields to help load valid pos rate rules</param>
        /// <returns>list of  POS rules</returns>
        public async Task<List<SdlPOSRateRulesModel>> GetValidPOSRateRules(PosRateRulesStruct pPosRateRulesStruct)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlPOSRateRulesModel>>("GetValidPOSRateRules",
                    pPosRateRulesStruct, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Charge the POS rate rule</summary>
        /// <param name="pChargePosRateRulesStruct">Necessary fields to help charge the rate rules</param>
        /// <returns>Success</returns>
        public async Task<bool> ChargePosRateRules(PosRateRulesStruct pChargePosRateRulesStruct)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ChargePosRateRules",pChargePosRateRulesStruct, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if the pos rate rule is valid</summary>
        /// <param name="pPOSRateRule">Necessary fields to help check the valid pos rate rule</param>
        /// <param name="pTerminalNo"> Terminal No</param>
        /// <param name="pProductCharged"> product charge date</param>
        /// <param name="pPosTabID">pos tab id</param>
        /// <param name="pActiveUserID">active user id</param>
        /// <returns>True if it is valid</returns>
        public async Task<bool> PosRateRuleValid(SdlPOSRateRulesModel pPOSRateRule, string pTerminalNo, DateTime pProductCharged, int pPosTabID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("PosRateRuleValid?pTerminalNo=" + pTerminalNo
                    + "&pProductCharged=" + pProductCharged.ToString("yyyy-MM-dd HH:mm:ss")
                    + "&pPosTabID=" + pPosTabID + "&pActiveUserID=" + pActiveUserID, pPOSRateRule, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Voids the rate rule specially</summary>
        /// <param name="pVoidRateRule">Necessary fields to help void a rate rule</param>
        /// <param name="pQty"> qty to void</param>
        /// <param name="pUpdateStock"> update stock</param>
        /// <param name="pPosTabID"> POSTab id</param>
        /// <param name="pSuperVisorUserID"> SuperUser id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pPosTerminalID"> terminal id</param>
        /// <returns>True if it voided</returns>
        public async Task<bool> VoidRateRulesSpecial(VoidRateRuleStruct pVoidRateRule, int pQty, bool pUpdateStock, int pPosTabID, int pSuperVisorUserID, int pActiveUserID, int pPosTerminalID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("VoidRateRulesSpecial?pQty=" + pQty + "&pUpdateStock=" + pUpdateStock + "&pPosTabID=" + pPosTabID
                    + "&pSuperVisorUserID=" + pSuperVisorUserID + "&pActiveUserID=" + pActiveUserID + "&pPosTerminalID=" + pPosTerminalID, pVoidRateRule, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if a transaction has modifiers</summary>
        /// <param name="pTran"> Variable to hold transaction details</param>
        /// <returns>True if transaction has modifier</returns>
        public async Task<bool> TransactionHasModifiers(SdhTransactionModel pTran)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("TransactionHasModifiers", pTran, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary> Adds Refund to charged Amounts</summary>
        /// <param name="pRefund"> POSRefundStruct</param>
        /// <returns>Success</returns>
        public async Task<bool> AddPOSRefund(POSRefundStruct pRefund)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AddPOSRefund", pRefund, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the pos tab room list</summary>
        /// <param name="pResIDs"> Res ids</param>
        /// <returns>List of PostabRoomsTag</returns>
        public async Task<List<PostabRoomsTag>> GetPosTabRoomsList(List<int> pResIDs)
        {
            try
            {
                return await _restClient.WebApiCall<List<PostabRoomsTag>>("GetPosTabRoomsList", pResIDs, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets per Unit Price</summary>
        /// <param name="pRateNameID">Param to hold rate name Id</param>
        /// <param name="pProductID">Param to hold product Id</param>
        /// <param name="pEffectiveDate">Param to hold Effective date</param>
        /// <param name="pRepeatPrice">Param to hold repeat price</param>
        /// <returns>price</returns>
        public async Task<decimal> GetPerUnitPrice(int pRateNameID, int pProductID, DateTime pEffectiveDate, decimal pRepeatPrice)
        {
            try
            {
                return await _restClient.WebApiCall<decimal>("GetPosPerUnitPrice?pRateNameID=" + pRateNameID + "&pProductID=" + pProductID + "&pEffectiveDate=" + pEffectiveDate.ToString("yyyy-MM-dd") + "&pRepeatPrice=" + pRepeatPrice, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>Charges the transaction product from pos</summary>
        /// <param name="pProductChargeStruct">for all the fields needed for charging the products</param>
        /// <returns>success and transactions</returns>
        public async Task<POSChargeResponse> ChargePOSTransactionProduct(POSProductChargeStruct pProductChargeStruct)
        
        {
            try
            {
                return await _restClient.WebApiCall<POSChargeResponse>("ChargePOSTransactionProduct",pProductChargeStruct, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>Charges the rate rule discount</summary>
        /// <param name="pRules"> rules</param>
        /// <param name="pProductID"> product id</param>
        /// <param name="pRateNameID"> Rate name</param>
        /// <param name="pPosTabID"> POSTab iD</param>
        /// <param name="pTerminalNo"> terminal id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <returns>list of transactions</returns>
        public async Task<List<SdhTransactionModel>> ChargeRateRuleDiscount(List<SdlModifierRulesModel> pRules
            , int pProductID, int pRateNameID, int pPosTabID, string pTerminalNo, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhTransactionModel>>("ChargeRateRuleDiscount?pProductID="
                    + pProductID + "&pPosTabID=" + pPosTabID + "&pRateNameID=" + pRateNameID + 
                    "&pTerminalNo=" + pTerminalNo + "&pActiveUserID=" + pActiveUserID, pRules, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>Edits the repeat transaction</summary>
        /// <param name="pTran"> variable for transaction model</param>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pSuperUserID">super user if applicable</param>
        /// <returns>list of transactions</returns>
        public async Task<bool> EditRepeatTransaction(SdhTransactionModel pTran, int pPosTabID, int pActiveUserID, int pSuperUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("EditRepeatTransaction?pPosTabID=" + pPosTabID
                    + "&pActiveUserID=" + pActiveUserID + "&pSuperUserID=" + pSuperUserID, pTran, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>Creates the exclusion for ingredients</summary>
        /// <param name="pRecipeList"> Variable for list of exclusion structure</param>
        /// <param name="pProductID"> recipe id</param>
        /// <param name="pTranID"> Transaction id</param>
        /// <param name="pActiveUserID"> Active User</param>
        /// <param name="pTerminalNo"> Terminal ID</param>
        /// <returns>True returning if recipe was created</returns>
        public async Task<bool> CreateRecipeExclusions(List<RecipeExclusionsStruct> pRecipeList, int pProductID, int pTranID, int pActiveUserID, string pTerminalNo)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CreateRecipeExclusions?pTranID="+pTranID + "&pProductID="+ pProductID +
                    "&pActiveUserID="+pActiveUserID+"&pTerminalNo="+pTerminalNo,pRecipeList,Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }
        #endregion

        #region sync local database with server database

        /// <summary>Posts the sync up data</summary>
        /// <param name="pData"> model object</param>
        /// <returns>Sync up response</returns>
        public async Task<SyncUpResponseModel> PostSyncUpData(SyncUpModel pData)
        {
            try
            {
                return await _restClient.WebApiCall<SyncUpResponseModel>("PostSyncUpData", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>Posts the sync up cashup data</summary>
        /// <param name="pData"> model object</param>
        /// <returns>List of sync up cashup responses</returns>
        public async Task<List<SyncUpCashupResponseModel>> PostSyncUpCashupData(List<CashupSyncUpModel> pData)
        {
            try
            {
                return await _restClient.WebApiCall<List<SyncUpCashupResponseModel>>("PostSyncUpCashupData", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>Gets the sync down data</summary>
        /// <returns>Sync down data</returns>
        public async Task<SyncDownModel> GetSyncDownData()
        {
            try
            {
                return await _restClient.WebApiCall<SyncDownModel>("GetSyncDownData", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Creates a new table</summary>
        /// <param name="pTable"> POSTab model</param>
        /// <param name="pPermitDuplicates"> Permit Duplicates</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <returns>table id and pos tab model</returns>
        public async Task<CreateTableStruct> CreateTable(SdhPosTabModel pTable, bool pPermitDuplicates
            , int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<CreateTableStruct>("CreatePOSTable?pPermitDuplicates="+pPermitDuplicates
                    + "&pActiveUserID=" + pActiveUserID, pTable, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Closes the POST table</summary>
        /// <param name="pTable"> POSTab model</param>
        /// <param name="pActiveUserID"> active user</param>
        /// <param name="pActivityStr"> activity to be logged</param>
        /// <param name="pLordaliaAPI">indicating to posting function which api to post towards</param>
        /// <param name="pSaveInvoice"> indication to save the information needed for creating invoice.</param>
        /// <returns>any messages</returns>
        public async Task<TableSaveStruct> ClosePOSTable(SdhPosTabModel pTable, int pActiveUserID, string pActivityStr, string pLordaliaAPI, bool pSaveInvoice)
        {
            try
            {
                return await _restClient.WebApiCall<TableSaveStruct>("ClosePOSTable?pActiveUserID" +
                    "=" + pActiveUserID + "&pActivityStr=" + pActivityStr + "&pLordaliaAPI=" + pLordaliaAPI + "&pSaveInvoice=" + pSaveInvoice
                    , pTable, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Voids the POS Unprocessed</summary>
        /// <param name="pTrans"> variable to hold transaction model data</param>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pSuperVisorUserID"> supervisor</param>
        /// <returns>any messages</returns>
        public async Task<POSVoidResponseStruct> VoidPOSUnprocessed(List<SdhTransactionModel> pTrans, int pPosTabID
            , int pActiveUserID, int pSuperVisorUserID)
        {
            try
            {
                return await _restClient.WebApiCall<POSVoidResponseStruct>("VoidPOSUnprocessed?pPosTabID=" + pPosTabID
                + "&pActiveUserID=" + pActiveUserID + "&pSuperVisorUserID=" + pSuperVisorUserID, pTrans, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Voids the POS transactions</summary>
        /// <param name="pTransList"> variable to hold transaction model data</param>
        /// <param name="pTransLog"> Transaction log</param>
        /// <param name="pReason"> reason for void</param>
        /// <param name="pUpdateStock"> flag for updating stock</param>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pPosTabUserID"> pos tab user id</param>
        /// <param name="pPosTerminalID"> terminal id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <param name="pSuperVisorUserID"> supervisor</param>
        /// <returns>any messages</returns>
        public async Task<POSVoidResponseStruct> VoidPOSTransactions(List<SdhTransactionModel> pTransList
            , string pTransLog, string pReason, bool pUpdateStock, int pPosTabID, int pPosTabUserID
            , int pPosTerminalID, int pActiveUserID, int pSuperVisorUserID)
        {
            try
            {
                return await _restClient.WebApiCall<POSVoidResponseStruct>("VoidPOSTransactions?pTransLog="
                    + pTransLog + "&pReason=" + pReason + "&pUpdateStock=" + pUpdateStock + "&pPosTabID="
                    + pPosTabID + "&pPosTabUserID=" + pPosTabUserID + "&pPosTerminalID=" + pPosTerminalID +
                    "&pActiveUserID=" + pActiveUserID + "&pSuperVisorUserID=" + pSuperVisorUserID, pTransList, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>ReverseTransactionsAfterTableClosed</summary>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pActiveUserID"> user id</param>
        /// <returns>Reverse response</returns>
        public async Task<POSReverseLateTransResponseStruct> ReverseTransactionsAfterTableClosed(int pPosTabID
           , int pActiveUserID)
        {
            return await _restClient.WebApiCall<POSReverseLateTransResponseStruct>("ReverseTransactionsAfterTableClosed?pPosTabID=" + pPosTabID +
                "&pActiveUserID="+pActiveUserID, null, Method.Post);
        }

        /// <summary>Delivery  Search</summary>
        /// <param name="pCriteria"> search criteria</param>
        /// <returns>list of contacts</returns>
        public async Task<List<DeliveryContact>> DeliveryPersonSearch(ContactSearchCriteria pCriteria)
        {
            try
            {
                return await _restClient.WebApiCall<List<DeliveryContact>>("DeliveryPersonSearch", pCriteria, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Re Enters the products into stock</summary>
        /// <param name="pTransList"> transaction list</param>
        /// <returns>Boolean</returns>
        public async Task<bool> ReEnterIntoStock(List<SdhTransactionModel> pTransList)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ReEnterIntoStock", pTransList, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Generates POS Credit Note</summary>
        /// <param name="pTranIDs"> tran ids</param>
        /// <param name="pPosTabID"> tab id</param>
        /// <param name="pReason"> reason</param>
        /// <param name="pPOSTerminalID"> terminal id</param>
        /// <param name="pActiveUserID">User id</param>
        /// <returns>unique no and messages</returns>
        public async Task<POSResponseStruct> GeneratePOSCreditNote(List<int> pTranIDs, int pPosTabID, string pReason
            , int pPOSTerminalID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<POSResponseStruct>("GeneratePOSCreditNote?pPosTabID=" + pPosTabID
                    + "&pReason=" + pReason + "&pPOSTerminalID=" + pPOSTerminalID + "&pActiveUserID=" + pActiveUserID, pTranIDs, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Swop

        /// <summary>
        /// Loads In House Reservations
        /// </summary>
        /// <returns>list of reservations</returns>
        public async Task<List<ReserTagInfo>> LoadInHouseReservations()
        {
            try
            {
                return await _restClient.WebApiCall<List<ReserTagInfo>>("LoadInHouseReservationsForPOS", Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the Point of Sale products to add to products combo
        /// </summary>
        /// <param name="pTrans"> Transactions</param>
        /// <returns>List of POS products</returns>
        public async Task<List<PosSwopDetails>> loadPosSwopProducts(List<SdhTransactionModel> pTrans)
        {
            try
            {
                return await _restClient.WebApiCall<List<PosSwopDetails>>("loadPosSwopProducts", pTrans, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Swop pos products
        /// </summary>
        /// <param name="pPosProducts">POS products along with transaction date, Ex Vat Amount, and Ex VAT Frgn Amount</param>
        /// <param name="pResTransactionsID">Reservation transaction ID</param>
        /// <param name="pDoAutoAdjust">Automatic adjustment</param>
        /// <param name="pActiveUserID">Current logged in user</param>
        /// <returns>success</returns>
        public async Task<bool> SwopPosProducts(List<PosSwopDetails> pPosProducts, int pResTransactionsID, bool pDoAutoAdjust, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SwopPosProducts?pResTransactionsID=" + pResTransactionsID
                    + "&pDoAutoAdjust=" + pDoAutoAdjust + "&pActiveUserID=" + pActiveUserID, pPosProducts, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>Gets the pos table room name</summary>
        /// <param name="pReservationID"> Variable for reservation id</param>
        /// <returns>The room name based on the room reservation id for post to room</returns>
        public async Task<string> GetTableRoomName(int pReservationID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetPOSTableRoomName?pReservationID="+pReservationID, Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the reservation unprocessed products</summary>
        /// <param name="pReservationID">Variable for reservation id</param>
        /// <param name="pAccountID">Variable for account id</param>
        /// <param name="pContactID">Variable for contact id</param>
        /// <returns>Unprocessed products</returns>
        public async Task<List<ReservationProductDetails>> GetUnProcessedProducts(int pReservationID, int pAccountID, int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ReservationProductDetails>>("GetReservationsUnProcessedProducts?pReservationID=" +
                    pReservationID + "&pAccountID=" + pAccountID + "&pContactID=" + pContactID, Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the pos reservation products</summary>
        /// <param name="pResID"> list of reservation ids</param>
        /// <returns>Reservation products</returns>
        public async Task<List<ReservationProductDetails>> GetPOSReservationProducts(List<int> pResID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ReservationProductDetails>>("GetPOSReservationProducts", pResID, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region pay out methods

        /// <summary>Gets the pos payouts</summary>
        /// <param name="pStartDate"> Start Date</param>
        /// <param name="pEndDate"> End Date</param>
        /// <returns>list of payouts</returns>
        public async Task<List<POSPayoutModel>> GetPayouts(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<POSPayoutModel>>("GetPOSPayouts?pStartDate="+pStartDate.ToString("yyyy-MM-dd HH:mm:ss")
    + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the reasons for pay out</summary>
        /// <returns>List of payout reasons</returns>
        public async Task<List<SdlPayoutReasonModel>> GetPayoutReasons()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlPayoutReasonModel>>("GetPayoutReasons", Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Cash up methods

        /// <summary>Updates the POS printed flag</summary>
        /// <param name="pPOSTabID"> Tab id</param>
        /// <returns>True or false</returns>
        public async Task<bool> UpdatePOSPrinted(int pPOSTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdatePOSPrinted?pPOSTabID=" + pPOSTabID, Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Locks the transaction processing from table screen to payment screen</summary>
        /// <param name="pPOSTabID"> Variable for tab id</param>
        /// <returns>True or false</returns>
        public async Task<bool> LockForPaymentProcess(int pPOSTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("LockForPaymentProcess?pPOSTabID=" + pPOSTabID, Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if pos amount can be refunded</summary>
        /// <param name="pTransID">Variable for transaction id</param>
        /// <returns>Refund pre check result</returns>
        public async Task<RefundPreCheck> DoRefundCheck(int pTransID)
        {
            try
            {
                return await _restClient.WebApiCall<RefundPreCheck>("DoRefundCheck?pTransID="+pTransID, Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks POS table is locked from table</summary>
        /// <param name="pPOSTabID"> Variable for tab id</param>
        /// <returns>True or false</returns>
        public async Task<bool> IsLockedByPaymentProcess(int pPOSTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsLockedByPaymentProcess?pPOSTabID="+pPOSTabID, Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Updates the Transaction allow Rate Rule flag to false</summary>
        /// <param name="pPosTabID"> Variable for tab id</param>
        /// <param name="pChargedProductID">Variable for changed product id</param>
        /// <returns>True or false</returns>
        public async Task<bool> UpdateTransToIgnoreRateRule(int pPosTabID, int pChargedProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdateTransToIgnoreRateRule?pPosTabID="+ pPosTabID 
                    +"&pChargedProductID="+ pChargedProductID, Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Validates the Client TIN information</summary>
        /// <param name="pTIN"> Variable for TIN</param>
        /// <returns>Tax payer details</returns>
        public async Task<POSTaxPayerDetails> ValidateTaxPayerForPOS(string pTIN)
        {
            try
            {
                return await _restClient.WebApiCall<POSTaxPayerDetails>("ValidateTaxPayerForPOS?pTIN=" + pTIN, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the ESD device ID</summary>
        /// <returns>int reflecting device id</returns>
        public async Task<int> GetESDDeviceID()
        {
            try
            {
                return await _restClient.WebApiCall<int>("GetESDDeviceID", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if the user may execute the app</summary>
        /// <param name="pAppEnumID">Variable for Enumerator id of the application</param>
        /// <returns>Boolean value</returns>
        public async Task<bool> MayExecuteApp(int pAppEnumID)
        {
            return await _restClient.WebApiCall<bool>("MayExecuteApp?pAppEnumID=" + pAppEnumID, Method.Get);
        }

        /// <summary>Saves the Pay out</summary>
        /// <param name="pData"> CreatePayoutModel</param>
        /// <returns>pay out id</returns>
        public async Task<int> SavePayout(CreatePayoutModel pData)
        {
            try
            {
                return await _restClient.WebApiCall<int>("SavePOSPayout", pData, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Update pos transaction process message</summary>
        /// <param name="pProccessList"> product process messages</param>
        /// <returns>Boolean</returns>
        public async Task<bool> UpdatePOSTransProcessMessage(List<POSProccessMessageStruct> pProccessList)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdatePOSTransProcessMessage", pProccessList, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Transaction Rate Rule Applied</summary>
        /// <param name="pPosTabID">Variable for pos tab ID</param>
        /// <param name="pTransIDs">Variable for transaction ID</param>
        /// <returns>True or false</returns>
        public async Task<bool> TransactionRateRuleApplied(int pPosTabID, List<int> pTransIDs)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("TransactionRateRuleApplied?pPosTabID=" + pPosTabID
                    , pTransIDs, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>void POS Payouts</summary>
        /// <param name="pTransactionsIDs"> Variable for transaction ID's</param>
        /// <param name="pActiveUserID">Variable for user id</param>
        /// <returns>Boolean value for checking ifvoid payout was successful or not</returns>
        public async Task<bool> ReversePayouts(List<int> pTransactionsIDs, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ReversePOSPayouts?pActiveUserID=" + pActiveUserID
                    , pTransactionsIDs, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Credit card refund methods

        /// <summary> Adds Refund to charged Amounts</summary>
        /// <param name="pRefund"> DevicePaymentStruct</param>
        /// <returns>response with Tran IDs, Receipt, Msg</returns>
        public async Task<POSResponseStruct> AddPOSDeviceRefund(DevicePaymentData pRefund)
        {
            try
            {
                return await _restClient.WebApiCall<POSResponseStruct>("AddPOSDeviceRefund", pRefund, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Check if super user password is correct
        /// </summary>
        /// <param name="pRequest">POSAppSuperUserPasswordRequest</param>
        /// <returns>bool</returns>
        public async Task<bool> IsSuperUserPassword(POSAppSuperUserPasswordRequest pRequest)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsSuperUserPassword", pRequest.Password, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ESD fiscal methods

        /// <summary>Updates the pos transactions for malawi ESD tax</summary>
        /// <param name="pTransactions"> List of SdhTransactionModel</param>
        /// <param name="pIsRelief">Indicate if transactions should be Tax Exempt</param>
        /// <param name="pIsExport">Indicate if transactions should be Export</param>
        /// <param name="pActiveUserID">Current active users unique id</param>
        /// <returns>POSResponseStruct</returns>
        public async Task<POSResponseStruct> UpdatePOSTransactionsForMalawiESDTax(List<SdhTransactionModel> pTransactions, bool pIsRelief, bool pIsExport,  int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<POSResponseStruct>($"UpdatePOSTransactionsForMalawiESDTax?pIsRelief={pIsRelief}&pIsExport={pIsExport}&pActiveUserID={pActiveUserID}", pTransactions, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Tax Methods
        /// <summary>Load all taxes</summary>
        /// <returns>List of TaxInfo</returns>
        public async Task<List<TaxInfo>> LoadAllPOSTaxes()
        {
            try
            {
                return await _restClient.WebApiCall<List<TaxInfo>>("LoadAllPOSTaxes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Employee account methods

        /// <summary>Checks if user may have a staff account</summary>
        /// <param name="pUserID"> Variable for user id</param>
        /// <returns>boolean value</returns>
        public async Task<bool> AllowEmployeeAccount(int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AllowEmployeeAccount?pUserID=" + pUserID
                   , Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Determines if account passed in is a staff account</summary>
        /// <param name="pAccountID">Variable for account id</param>
        /// <returns>Boolean</returns>
        public async Task<bool> IsStaffAcc(int pAccountID)
        {
            try
            {
                if (pAccountID < 0)
                {
                    return false;
                }
                return await _restClient.WebApiCall<bool>("IsStaffAcc?pAccountID="
                   + pAccountID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Applies the amount of 
        /// 1. The revenue amount to the account of the user logged in
        /// 2. Liability amount to the turnover account</summary>
        /// <param name="pPOSTabID">Variable for POS tab id</param>
        /// <param name="pActiveUserID">Variable for active user id</param>
        /// <returns>Success</returns>
        public async Task<bool> ApplyStaffAmountToTable(int pPOSTabID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ApplyStaffAmountToTable?pPOSTabID=" 
                 + pPOSTabID + "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Allocates the POS table to an account</summary>
        /// <param name="pPOSTabID">Variable for POS tab id</param>
        /// <param name="pAccountID">Vlaribale for Account id</param>
        /// <param name="pName">Variable for Name</param>
        /// <param name="pActiveUserID">Variable for Active user id</param>
        /// <returns>Boolean value</returns>
        public async Task<bool> AllocateTableToAccount(int pPOSTabID, int pAccountID, string pName, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AllocatePOSTableToEmployeeAccount?pPOSTabID="
                 + pPOSTabID + "&pAccountID=" + pAccountID + "&pName=" + pName +
                 "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Remote reservation methods

        /// <summary>Determines if active is remote reservations set up has been done</summary>
        /// <returns>Boolean</returns>
        public async Task<bool> RemoteResIsActive()
        {
            try
            {
                return await _restClient.WebApiCall<bool>("RemoteResIsActive", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Get the pos remote reservations setup</summary>
        /// <returns>Remote reservations setup</returns>
        public async Task<POSRemoteRes> GetRemoteReservationsSetup()
        {
            try
            {
                return await _restClient.WebApiCall<POSRemoteRes>("GetPOSRemoteReservationsSetup", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Saves the remote pos posted table</summary>
        /// <param name="pData">Variable for RemotePostedData</param>
        /// <returns> Successful response generated after json response is posted on server of posting fom pos to remote reservation</returns>
        public async Task<PostedTableResponse> SaveRemotePOSPostedTable(RemotePostedData pData)
        {
            try
            {
                return await _restClient.WebApiCall<PostedTableResponse>("SaveRemotePOSPostedTable", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets Lordalia in house guests</summary>
        /// <returns>List of Rooms</returns>
        public async Task<List<POSRemoteResInHouseGuests>> RemoteResLordaliaInHouseGuests()
        {
            try
            {
                return await _restClient.WebApiCall<List<POSRemoteResInHouseGuests>>("RemoteResGetLordaliaInHouseGuests", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the Nights Bridge in house guests</summary>
        /// <returns>List of POSNightsBridgeInHouseRoom</returns>
        public async Task<List<POSNightsBridgeInHouseRoom>> RemoteResNightsBridgeInHouseGuests()
        {
            try
            {
                return await _restClient.WebApiCall<List<POSNightsBridgeInHouseRoom>>("RemoteResGetNightsBridgeInHouseGuests", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>Gets the Lordalia accounts</summary>
        /// <param name="pAccTypeFilter"> Variable for account type filter</param>
        /// <param name="pStaffOnly"> Variable for staff only</param>
        /// <param name="pSearchVals">Variable for search values</param>
        /// <returns>List of POSAccountsListStruct</returns>
        public async Task<List<POSAccountsListStruct>> RemoteResLordaliaAccounts(int pAccTypeFilter, bool pStaffOnly,
            List<string> pSearchVals)
        {
            try
            {
                return await _restClient.WebApiCall<List<POSAccountsListStruct>>("RemoteResGetLordaliaAccounts" +
                    "?pAccTypeFilter=" + pAccTypeFilter + "&pStaffOnly=" + pStaffOnly, pSearchVals, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the account balance</summary>
        /// <param name="pAccID"> Variable for account id</param>
        /// <returns>Decimal Value</returns>
        public async Task<decimal> RemoteResAccountBalance(int pAccID)
        {
            try
            {
                return await _restClient.WebApiCall<decimal>("GetPosRemoteAccountBalance?pAccID=" + pAccID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the remote reservation system</summary>
        /// <returns>how to post to supplied api type</returns>
        public async Task<RemoteResTypeEnum> RemoteResGetSystemType()
        {
            try
            {
                return await _restClient.WebApiCall<RemoteResTypeEnum>("GetResTypeEnum", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Post table to Lordalia table</summary>
        /// <param name="pPosTabID"> Variable for POClosedTable ID</param>
        /// <param name="pExternalReservationID"> Variable for external Reservation ID</param>
        /// <param name="pName"> Variable for Name</param>
        /// <param name="pReservationID"> Variable for Reservation ID</param>
        /// <param name="pAccNumber"> Variable for account Number</param>
        /// <param name="pRemoteResContID"> Variable for remote reservation contact ID</param>
        /// <param name="pRemoteResAccID">  Variable for remote reservation account ID</param>
        /// <param name="pActiveUserID"> Variable for active user ID</param>
        /// <param name="pLordaliaAPI">indicating to posting function which api to post towards</param>
        /// <param name="pDoInvoice"> flag to create invoice when posting to remote reservation</param>
        /// <param name="pSwappedTransactions">key is the transaction id in pos and Value is the transaction id that corresponds on the remote reservation</param>
        /// <returns>Successful response generated after json response is posted on remote reservation for posting from pos</returns>
        public async Task<RemotePostingResponse> RemoteResPostLordaliaTable(int pPosTabID, int pExternalReservationID,
            string pName, int pReservationID, string pAccNumber, int pRemoteResContID, int pRemoteResAccID, int pActiveUserID,
            string pLordaliaAPI, bool pDoInvoice, Dictionary<int, int> pSwappedTransactions)
        {
            try
            {
                return await _restClient.WebApiCall<RemotePostingResponse>("RemoteResPostLordaliaTable?" +
                    "pPosTabID=" + pPosTabID + "&pExternalReservationID=" + pExternalReservationID + "&pName=" + pName
                    + "&pReservationID=" + pReservationID +
                    "&pAccNumber=" + pAccNumber + "&pRemoteResContID=" + pRemoteResContID + "&pRemoteResAccID=" + pRemoteResAccID +
                    "&pActiveUserID=" + pActiveUserID + "&pLordaliaAPI=" + pLordaliaAPI + "&pDoInvoice=" + pDoInvoice
                    , pSwappedTransactions, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Function for posting charges from pos to Nights Bridge</summary>
        /// <param name="pPosTabID">POSTab ID</param>
        /// <param name="pExternalReservationID">reservation ID as it is on the integration</param>
        /// <param name="pName">name of account or guest</param>
        /// <param name="pActiveUserID"> Active user</param>
        /// <param name="pLordaliaAPI">indicating to posting function which api to post towards</param>
        /// <param name="pNightsBridgeInHouseRoom">List of POSNightsBridgeInHouseRoom where lSelected one is used for posting as that is the selected account</param>
        public async Task<POSResponseStruct> RemoteResPostNightsBridgeTable(int pPosTabID, int pExternalReservationID,
         string pName, int pActiveUserID, string pLordaliaAPI, POSNightsBridgeInHouseRoom pNightsBridgeInHouseRoom)
        {
            try
            {
                return await _restClient.WebApiCall<POSResponseStruct>("RemoteResPostNightsBridgeTable?" +
                    "pPosTabID=" + pPosTabID + "&pExternalReservationID=" + pExternalReservationID + "&pName=" + pName
                    + "&pActiveUserID=" + pActiveUserID + "&pLordaliaAPI=" + pLordaliaAPI, pNightsBridgeInHouseRoom, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Printing methods
        /// <summary>Gets the printing queue</summary>
        /// <returns>Queue Items</returns>
        public async Task<IList<POSSlipQueueDisplayModel>> GetPrintingQueueDisplay()
        {
            try
            {
                return await _restClient.WebApiCall<List<POSSlipQueueDisplayModel>>("GetPrintingQueueDisplay", Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>Processes the orders for printing</summary>
        /// <param name="pPrintDetails">POSPrintDetails</param>
        /// <returns>Success</returns>
        public async Task<bool> ProcessOrders(POSPrintDetails pPrintDetails)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ProcessPOSOrders", pPrintDetails, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Print cashups</summary>
        /// <param name="pData">Data required to print</param>
        /// <returns>Success</returns>
        public async Task<bool> ProcessCashup(CashupPrintingModel pData)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ProcessPOSCashup", pData, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Print the cashup management slip</summary>
        /// <param name="pData">Data required to print</param>
        /// <returns>Success</returns>
        public async Task<bool> ProcessPOSCashupManagementSlip(CashupSummaryPrintingModel pData)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ProcessPOSCashupManagementSlip", pData, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Process a Docket</summary>
        /// <param name="pPrintDocketInfo">Necessary fields for processing a Docket</param>
        /// <returns>Success</returns>
        public async Task<bool> ProcessDocket(DocketModel pPrintDocketInfo)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ProcessPOSDocket", pPrintDocketInfo, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Processes a cash drawer report</summary>
        /// <param name="pUserID">Variable for user ID</param>
        /// <param name="pPosTerminalID">Variable for POS terminal ID</param>
        /// <returns>Success</returns>
        public async Task<bool> ProcessCashDrawerRequest(int pUserID, int pPosTerminalID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ProcessPOSCashDrawerRequest?pUserID="
                    + pUserID + "&pPosTerminalID=" + pPosTerminalID, Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Processes the payouts</summary>
        /// <param name="pData">PayoutPrintModel</param>
        /// <returns>Success</returns>
        public async Task<bool> ProcessPayout(PayoutPrintModel pData)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ProcessPOSPayoutSlip", pData, Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the POS printing data</summary>
        /// <param name="pInstalledPrinters"> List of printers intstalled</param>
        /// <returns>Printing data</returns>
        public async Task<PrintingData> GetPOSPrintingData(List<string> pInstalledPrinters)
        {
            try
            {
                return await _restClient.WebApiCall<PrintingData>("GetPOSPrintingData", pInstalledPrinters, Method.Post);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Update the printer queue</summary>
        /// <param name="pData"> queue update data</param>
        /// <returns>Success</returns>
        public async Task<bool> UpdatePOSPrinterQueue(UpdateQueueModel pData)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdatePOSPrinterQueue", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>Gets an employee ID</summary>
        /// <param name="pWaiterName">Variable employee name</param>
        /// <returns>EmployeeID</returns>
        public async Task<int> GetEmployeeID(string pWaiterName)
        {
            try
            {
                return await _restClient.WebApiCall<int>("GetEmployeeID?pWaiterName="+pWaiterName, Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if specified receipt exists</summary>
        /// <param name="pReceipt"> receipt</param>
        /// <returns>Boolean value</returns>
        public async Task<bool> CheckReceiptExists(string pReceipt)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CheckReceiptExists?pReceipt=" + pReceipt, Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks if specified the daily receipt exists</summary>
        /// <param name="pReceipt"> receipt</param>
        /// <returns>Boolean value</returns>
        public async Task<bool> CheckDailyReceiptExists(string pReceipt)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CheckDailyReceiptExists?pReceipt=" + pReceipt, Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Reverses the Transactions with the specified receipt</summary>
        /// <param name="pReceipt">POS Receipt</param>
        /// <param name="pUserID">User ID reversing the transactions</param>
        /// <returns>Response</returns>
        public async Task<ResponseStruct> ReverseReceiptTransactions(string pReceipt, int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>("ReverseReceiptTransactions?pReceipt=" + 
                    pReceipt + "&pUserID=" + pUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        /// <summary>Checks if the table has no esd line items</summary>
        /// <param name="pPosTabID"> POS tab id</param>
        /// <returns>True if there are no esd line item</returns>
        public async Task<bool> TableHasNoESDLineItems(int pPosTabID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("TableHasNoESDLineItems?pPosTabID=" + pPosTabID, Method.Get);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Gets the invoice for the table</summary>
        /// <param name="pPosTabID"> pos tab id</param>
        /// <returns>Invoice model</returns>
        public async Task<SdhInvoiceModel> GetTableInvoice(int pPosTabID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhInvoiceModel>("GetTableInvoice?pPosTabID=" + pPosTabID, Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
