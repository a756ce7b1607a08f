/*
 * Acts as a client-side proxy for a remote utility web API, with one async method per remote
 * action. Each method turns its arguments into a call on the injected ICommunicationWrapper: it
 * names the action, may append a query string built by concatenation, may pass a request body and
 * an HTTP method, and returns the response typed by the generic argument. The only instance state
 * is the two injected fields, and no method depends on another having run first. Error handling
 * differs by method: most let exceptions reach the caller, while a few probes return false,
 * GetServerDateTime falls back to the local clock and DoTimeOutTest returns a message instead.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

using AutoMapper;
using Microsoft.AspNetCore.Http;
using RestSharp;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Utility;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

#endregion

namespace Lordalia.Api.Services.Builders
{
	/// <summary>
	/// Conecta com a API de Util
	/// </summary>
	public class UtilsWebserviceBuilder
	{
		/// <summary>
		/// AutoMapper instance set by the constructor and read only by LoadAddPaymentFormData,
		/// which converts the reservation it receives into the structured model.
		/// </summary>
		private IMapper _mapper;

		/// <summary>
		/// Atributo REST Client
		/// </summary>
		private ICommunicationWrapper _restClient;

		/// <summary>
		/// MetodoConstrutor
		/// </summary>
		public UtilsWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
		{
			// Both dependencies are stored as given. Every remote method below calls through
			// _restClient, so it has to be non-null before any method runs.
			_mapper = mapper;
			_restClient = restClient;
		}

		/// <summary>
		/// Posts with no body. The bool is whatever the remote ResetCache action returns,
		/// deserialized by the wrapper.
		/// </summary>
		public async Task<bool> ResetCache()
		{
            bool result = await _restClient.WebApiCall<bool>("ResetCache", null, Method.Post);
            return result;
        }

		/// <summary>
		/// Manda um e-mail
		/// </summary>
		public async Task<bool> SendEmail(Email pEmail)
        {
            // The Email object goes as the POST body rather than in the query string, so its
            // fields need no URL encoding here.
            bool result = await _restClient.WebApiCall<bool>("SendEmail", pEmail, Method.Post);
            return result;
        }

        public async Task<VersionStruct> GetServerVersion()
        {
            // Passes no body or method, so the wrapper's default method and settings apply. The
            // response is deserialized into VersionStruct.
            VersionStruct result = await _restClient.WebApiCall<VersionStruct>("GetServerVersion");
            return result;
        }

        public async Task<string> CheckIfUpgradeNeeded(VersionStruct pVersion)
        {
            // Posts the caller's version as the body and returns the server's answer as a string
            // rather than a bool.
            string result = await _restClient.WebApiCall<string>("CheckIfUpgradeNeeded", pVersion, Method.Post);
            return result;
        }

        /// <summary>
        /// Valida se determinado usuario tem uma determinada seguranca.
        /// </summary>
        /// <param name="pActiveUserID">ID do Usuario</param>
        /// <param name="pAppSecurityID">Seguranca do Usuario</param>
        public async Task<bool> UserAppSecurityExist(int pActiveUserID, int pAppSecurityID)
        {
            // Both ids are appended as text. For example, user 7 and security 12 call
            // "UserAppSecurityExist?pActiveUserID=7&pAppSecurityID=12".
            String lParameters = "?pActiveUserID=" + pActiveUserID + "&pAppSecurityID=" + pAppSecurityID;
            bool result = await _restClient.WebApiCall<bool>("UserAppSecurityExist" + lParameters);
            return result;
        }

        public async Task<bool> IsVenueAuthorised()
        {
            bool result = await _restClient.WebApiCall<bool>("IsVenueAuthorised");
            return result;
        }

        public async Task<bool> IsLoggedOn(int pCurrentUserID, ShAppTypes pAppType)
        {
            // Concatenating the ShAppTypes enum writes its member name, not its numeric value, so
            // the remote side receives the name. LogOut differs because it takes pAppType as an
            // int and sends the number.
            string lParameters = "?pCurrentUserID=" + pCurrentUserID + "&pAppType=" + pAppType;
            bool result = await _restClient.WebApiCall<bool>("IsLoggedOn" + lParameters);
            return result;
        }

        public async Task<bool> LogIn(int pCurrentUserID, ShAppTypes pAppType)
        {
            // Uses the same query shape as IsLoggedOn, but targets the LogIn action. No method is
            // passed, so the wrapper's default method is used.
            string lParameters = "?pCurrentUserID=" + pCurrentUserID + "&pAppType=" + pAppType;
            bool result = await _restClient.WebApiCall<bool>("LogIn" + lParameters);
            return result;
        }

        public async Task<bool> IsValidIPAddress(string pAddress)
        {
            // The address is appended to the query exactly as passed in.
            string lParameters = "?pAddress=" + pAddress;
            bool result = await _restClient.WebApiCall<bool>("IsValidIPAddress" + lParameters);
            return result;
        }

        public async Task<bool> DataBaseBackup(int pVenueID)
        {
            // The venue id travels in the query. The result is the remote action's bool.
            string lParameters = "?pVenueID=" + pVenueID;
            bool result = await _restClient.WebApiCall<bool>("DataBaseBackup" + lParameters);
            return result;
        }

        public async Task<bool> SaveVenueSigningKey(string pSigningKey)
        {
            // The signing key is sent as the POST body, which keeps it out of the query string.
            bool result = await _restClient.WebApiCall<bool>("SaveVenueSigningKey", pSigningKey, Method.Post);
            return result;
        }

        public async Task<List<DownloadStruct>> GOADownloadRequestList(int pVenueID)
        {
            string lParameters = "?pVenueID=" + pVenueID;
            // Returns the deserialized list just as the wrapper yields it. This method adds no
            // empty-list handling of its own.
            var result = await _restClient.WebApiCall<List<DownloadStruct>>("GOADownloadRequestList" + lParameters);
            return result;
        }

        public async Task<bool> GOARemoveRequest(int pRequestID)
        {
            string lParameters = "?pRequestID=" + pRequestID;
            // The request id picks the single entry to remove. The bool comes straight from the
            // remote action.
            var result = await _restClient.WebApiCall<bool>("GOARemoveRequest" + lParameters);
            return result;
        }

        public async Task<bool> PostImportedFile(ImportedDocTypes pImportDocID, int pActiveUserID, IFormFile pFile)
        {
            try
            {
                // Copies the upload into a PostedFile. The buffer is allocated at the upload's
                // full Length, and ContentLength is that same length cast to int, which later
                // serves as the read count.
                PostedFile lFile = new PostedFile
                {
                    ContentLength = (int)pFile.Length,
                    ContentType = pFile.ContentType,
                    FileName = pFile.FileName,
                    Data = new byte[pFile.Length]
                };

                // The using block disposes the upload stream once the bytes are copied, so the
                // stream is already closed while the network call is awaited.
                using (Stream fs = pFile.OpenReadStream())
                {
                    // A single Read fills the buffer from offset 0, asking for ContentLength
                    // bytes.
                    fs.Read(lFile.Data, 0, lFile.ContentLength);
                }

                // pImportDocID is an enum, so its member name goes into the query, followed by the
                // numeric user id.
                string lParameters = "?pImportDocID=" + pImportDocID + "&pActiveUserID=" + pActiveUserID;
                // The whole PostedFile, raw bytes included, is the POST body. The wrapper handles
                // its serialization.
                bool result = await _restClient.WebApiCall<bool>("PostImportedFile" + lParameters, lFile, Method.Post);
                return result;
            }
            catch (Exception)
            {
                // A bare throw rethrows the caught exception with its original stack trace, so
                // callers see the failure unchanged.
                throw;
            }
        }

        public async Task<ImportedProductsStruct> ImportProducts(ImportedDocTypes pImportDocID, int pActiveUserID, IFormFile pFile)
        {
            try
            {
                // Builds the PostedFile the same way PostImportedFile does: a buffer sized from
                // Length, with ContentLength used as the read count.
                PostedFile lFile = new PostedFile
                {
                    ContentLength = (int)pFile.Length,
                    ContentType = pFile.ContentType,
                    FileName = pFile.FileName,
                    Data = new byte[pFile.Length]
                };

                // Disposes the stream after the copy and before the remote call.
                using (Stream fs = pFile.OpenReadStream())
                {
                    fs.Read(lFile.Data, 0, lFile.ContentLength);
                }

                string lParameters = "?pImportDocID=" + pImportDocID + "&pActiveUserID=" + pActiveUserID;
                // Uses the same query and body shape as PostImportedFile, but returns an
                // ImportedProductsStruct describing the import instead of a bool.
                var result = await _restClient.WebApiCall<ImportedProductsStruct>("ImportProducts" + lParameters, lFile, Method.Post);
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<SdlGLCodesWebModel> ImportGLCodes(IFormFile pFile)
        {
            try
            {
                // Performs the same copy of the upload into a PostedFile, but this action takes no
                // query parameters.
                PostedFile lFile = new PostedFile
                {
                    ContentLength = (int)pFile.Length,
                    ContentType = pFile.ContentType,
                    FileName = pFile.FileName,
                    Data = new byte[pFile.Length]
                };

                using (Stream fs = pFile.OpenReadStream())
                {
                    fs.Read(lFile.Data, 0, lFile.ContentLength);
                }

                // The file is the only input, and the response comes back as an
                // SdlGLCodesWebModel.
                var result = await _restClient.WebApiCall<SdlGLCodesWebModel>("ImportGLCodes", lFile, Method.Post);
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> SyncDatabaseInfo()
		{
            // Takes no parameters. The bool is the remote action's result.
            bool lResult = await _restClient.WebApiCall<bool>("SyncDatabaseInfo");
            return lResult;
        }

        public async Task<AppSecurityInfo> LoadAppSecurity(int pAppSecurityID)
        {
            // Fetches one AppSecurityInfo by id. LoadAllAppSecurities returns the full list of the
            // same type.
            String lParameters = "?pAppSecurityID=" + pAppSecurityID;
            var result = await _restClient.WebApiCall<AppSecurityInfo>("LoadAppSecurity" + lParameters);
            return result;
        }

        public async Task<List<AppSecurityInfo>> LoadAllAppSecurities()
        {
            var result = await _restClient.WebApiCall<List<AppSecurityInfo>>("LoadAllAppSecurities");
            return result;
        }

        public async Task<SdlInterfacesModel> LoadInterfaces()
        {
            var result = await _restClient.WebApiCall<SdlInterfacesModel>("LoadInterfaces");
            return result;
        }

        public async Task<string> GetSharedTableName(string pTable)
        {
            // The table name is appended to the query exactly as passed in.
            String lParameters = "?pTable=" + pTable;
            string result = await _restClient.WebApiCall<string>("GetSharedTableName" + lParameters);
            return result;
        }

        public async Task<List<TableModel>> LoadAllDatabaseTables()
        {
            // Returns the remote list of TableModel entries. TableColumns fetches the columns of
            // one table by name.
            var result = await _restClient.WebApiCall<List<TableModel>>("LoadAllDatabaseTables");
            return result;
        }

        public async Task<ActiveTerminalInfo> GetTerminalInfo(ShAppTypes pTerminal)
		{
            // The ShAppTypes member name goes into the query as pTerminal.
            String lParameters = "?pTerminal=" + pTerminal;
            var result = await _restClient.WebApiCall<ActiveTerminalInfo>("GetTerminalInfo" + lParameters);
            return result;
        }

        public async Task<bool> AutomateCorrespondenceActive(bool pCheckStatus)
		{
            // Concatenating a bool writes "True" or "False", so that is the text the remote action
            // receives for pCheckStatus.
            String lParameters = "?pCheckStatus=" + pCheckStatus;
            bool result = await _restClient.WebApiCall<bool>("AutomateCorrespondenceActive" + lParameters);
            return result;
        }

        public async Task<string> GetShortURL(ShortURLParams pParams)
		{
            // The parameter object is posted as the body. The response is the short URL as a
            // string.
            string result = await _restClient.WebApiCall<string>("GetShortURL", pParams, Method.Post);
            return result;
        }

        public async Task<bool> AutomateCorrespondences()
        {
            // Takes no parameters. The bool comes from the remote AutomateCorrespondences action.
            bool result = await _restClient.WebApiCall<bool>("AutomateCorrespondences");
            return result;
        }

        public async Task<bool> ActivateUser(int pUserID)
		{
            // The user id is the only input, and no method is passed, so the wrapper's default
            // applies.
            String lParameters = "?pUserID=" + pUserID;
            bool result = await _restClient.WebApiCall<bool>("ActivateUser" + lParameters);
            return result;
        }

        public async Task<string> GetSuperPassword()
		{
            // Returns whatever string the remote action sends back, with no further processing
            // here.
            string result = await _restClient.WebApiCall<string>("GetSuperPassword");
            return result;
        }

        public async Task<string> GetLordaliaPassword()
		{
            // Behaves like GetSuperPassword, but targets the GetLordaliaPassword action.
            string result = await _restClient.WebApiCall<string>("GetLordaliaPassword");
            return result;
        }

        public async Task<int> GetSuperUserPassword(string pPassword)
		{
            // UrlEncode keeps reserved characters inside the value. For example, "a&b=c" becomes
            // "a%26b%3dc", so it cannot split into extra parameters. The call is a POST with a
            // null body and returns an int.
            String lParameters = "?pPassword=" + HttpUtility.UrlEncode(pPassword);
            int result = await _restClient.WebApiCall<int>("GetSuperUserPassword" + lParameters, null, Method.Post);
            return result;
        }

        public async Task<bool> SaveVenueCode(int pClientID, string pCode, bool pIsHourly)
		{
            // Sends three values; pIsHourly is written as "True" or "False" by the bool
            // concatenation.
            String lParameters = "?pClientID=" + pClientID + "&pCode=" + pCode + "&pIsHourly=" + pIsHourly;
            bool result = await _restClient.WebApiCall<bool>("SaveVenueCode" + lParameters);
            return result;
        }

        public async Task<bool> IsConnectedToInternet()
		{
            // Takes no parameters. The answer comes from the remote action, not from a local
            // network check.
            bool result = await _restClient.WebApiCall<bool>("IsConnectedToInternet");
            return result;
        }

        public async Task<bool> MayExecuteApp(int pAppEnumID)
		{
            // The app enum id is sent as a plain int in the query.
            String lParameters = "?pAppEnumID=" + pAppEnumID;
            bool result = await _restClient.WebApiCall<bool>("MayExecuteApp" + lParameters);
            return result;
        }

		public async Task<SdlImageModel> GetImage(int pImgID)
        {
            String lParameters = "?pImgID=" + pImgID;
            // Returns an SdlImageModel for the id. GetImageAsBase64Source fetches the same kind of
            // image as a ready-made string.
            SdlImageModel result = await _restClient.WebApiCall<SdlImageModel>("GetImage" + lParameters);
            return result;
        }

        public async Task<string> GetImageAsBase64Source(int pImageID)
        {
            String lParameters = "?pImageID=" + pImageID;
            // The remote action builds the base64 string. This method only forwards the image id.
            string result = await _restClient.WebApiCall<string>("GetImageAsBase64Source" + lParameters);
            return result;
        }

        public async Task<SdlUserModel> GetUser(int pUserID)
        {
            String lParameters = "?pUserID=" + pUserID;
            // The user id travels in the query, and the response is deserialized into
            // SdlUserModel.
            var result = await _restClient.WebApiCall<SdlUserModel>("GetUser" + lParameters);
            return result;
        }

        public async Task<ResponseStruct> CheckSupportAgreement()
        {
            // Takes no parameters. The result is a ResponseStruct from the remote check.
            ResponseStruct result = await _restClient.WebApiCall<ResponseStruct>("CheckSupportAgreement");
            return result;
        }

        public async Task<bool> IsRunning()
        {
            try
            {
                // Any exception is caught and turned into false, so an unreachable server looks
                // the same to callers as a server reporting it is not running.
                bool result = await _restClient.WebApiCall<bool>("IsRunning");
                return result;
            }
            catch
            {
                return false;
            }
        }

        public async Task<int> GetSQLVersion()
        {
            try
            {
                // Only ApplicationException is caught, and it is rethrown. Other exception types
                // propagate without passing through the catch.
                int result = await _restClient.WebApiCall<int>("GetSQLVersion");
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<bool> LoadSHD2WebCache()
        {
            try
            {
                // Uses the same rethrowing pattern as GetSQLVersion. The bool is the remote
                // action's result.
                bool result = await _restClient.WebApiCall<bool>("LoadSHD2WebCache");
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }
        public async Task<bool> IsLordaliaPC()
        {
            try
            {
                // Takes no parameters. The remote side decides the answer.
                bool result = await _restClient.WebApiCall<bool>("IsLordaliaPC");
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<string> GetServerComputerName()
        {
            try
            {
                // Returns the name reported by the remote server, not the local machine's name.
                string result = await _restClient.WebApiCall<string>("GetServerComputerName");
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<string> GetDataSource()
        {
            try
            {
                // Returns the data source string exactly as the remote action gives it.
                string result = await _restClient.WebApiCall<string>("GetDataSource");
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<string> GetAppName(ShAppTypes pProd, bool pShortName)
        {
            try
            {
                // pProd goes in as its ShAppTypes member name and pShortName as "True" or "False".
                String lParameters = "?pProd=" + pProd + "&pShortName=" + pShortName;
                string result = await _restClient.WebApiCall<string>("GetAppName" + lParameters);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<bool> LogOut(int pCurrentUserID, int pAppType)
        {
            try
            {
                // pAppType is an int here, so the query carries its number, unlike the enum name
                // sent by IsLoggedOn and LogIn.
                String lParameters = "?pCurrentUserID=" + pCurrentUserID + "&pAppType=" + pAppType;
                bool result = await _restClient.WebApiCall<bool>("LogOut" + lParameters);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<MessagesResponseStruct> RestoreDatabase(string pFile, bool pFromInternet)
        {
            try
            {
                // The file name and flag are concatenated into the query; pFromInternet is written
                // as "True" or "False".
                String lParameters = "?pFile=" + pFile + "&pFromInternet=" + pFromInternet;
                // Passes an explicit value through the wrapper's named timeout argument, while
                // every other call in this class uses the wrapper's default.
                MessagesResponseStruct result = await _restClient.WebApiCall<MessagesResponseStruct>("RestoreDatabase" + lParameters, timeout: 1800000);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<string> GetWebBackups(int pVenueID)
        {
            try
            {
                String lParameters = "?pVenueID=" + pVenueID;
                // Returns the backup listing as one string. GetBackupsList returns the same kind
                // of data as typed BackupDetails entries.
                string result = await _restClient.WebApiCall<string>("GetWebBackups" + lParameters);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<bool> DownloadBackupFile(string pFilename)
        {
            try
            {
                // The file name is URL-encoded so characters such as spaces or & stay inside the
                // single pFilename value.
                String lParameters = "?pFilename=" + HttpUtility.UrlEncode(pFilename);
                bool result = await _restClient.WebApiCall<bool>("DownloadBackupFile" + lParameters);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<bool> UpdateDBScripts(int pVenueID)
        {
            try
            {
                // The venue id is the only input.
                String lParameters = "?pVenueID=" + pVenueID;
                bool result = await _restClient.WebApiCall<bool>("UpdateDBScripts" + lParameters);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<string> GetDatabaseName()
        {
            try
            {
                // Returns the remote server's database name as a string.
                string result = await _restClient.WebApiCall<string>("GetDatabaseName");
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<SMSModel> LoadSMSMessage(int pActiveUserID, string pBody, int pContactID, List<SdlContactModel> pContacts)
        {
            try
            {
                // The message body is URL-encoded into the query, and the contact list travels as
                // the POST body. Both are needed to build the SMSModel that comes back.
                String lParameters = "?pActiveUserID=" + pActiveUserID + "&pBody=" + HttpUtility.UrlEncode(pBody) + "&pContactID=" + pContactID;
                SMSModel result = await _restClient.WebApiCall<SMSModel>("LoadSMSMessage" + lParameters, pContacts, Method.Post);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<SMSModel> LoadNewSMSMessage()
        {
            try
            {
                // Takes no parameters and returns an SMSModel from the remote action.
                var result = await _restClient.WebApiCall<SMSModel>("LoadNewSMSMessage");
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<SMSModel.RecipientModel> LoadSMSRecipient()
        {
            try
            {
                // Returns one recipient entry of the nested SMSModel.RecipientModel type.
                var result = await _restClient.WebApiCall<SMSModel.RecipientModel>("LoadSMSRecipient");
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<int> GetSocketPOSProductID(string pName)
        {
            try
            {
                // The product name is appended to the query as passed. The returned int is the id
                // the server resolves for it.
                String lParameters = "?pName=" + pName;
                int result = await _restClient.WebApiCall<int>("GetSocketPOSProductID" + lParameters);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<VenueSuspendedStruct> IsVenueSuspended()
        {
            // Unlike the methods around it, this one has no try block, and any wrapper exception
            // propagates.
            var result = await _restClient.WebApiCall<VenueSuspendedStruct>("IsVenueSuspended");
            return result;
        }

        public async Task<bool> SendSMS(SMSModel pMessage, int pActiveUserID, string pName, string pNumber)
        {
            // Name and number are URL-encoded. For example, a leading "+" in a phone number
            // becomes "%2b" instead of being read back as a space. The SMSModel itself is the
            // body.
            String lParameters = "?pActiveUserID=" + pActiveUserID + "&pName=" + HttpUtility.UrlEncode(pName) + "&pNumber=" + HttpUtility.UrlEncode(pNumber);
            bool result = await _restClient.WebApiCall<bool>("SendSMS" + lParameters, pMessage, Method.Post);
            return result;
        }

        public async Task<bool> SendPreCheckInWhatsApp(WhatsAppPreCheckInVariables pVariables, int pActiveUserID)
        {
            // The template variables are the POST body. Only the user id is in the query.
            String lParameters = "?pActiveUserID=" + pActiveUserID;
            bool result = await _restClient.WebApiCall<bool>("SendPreCheckInWhatsApp" + lParameters, pVariables, Method.Post);
            return result;
        }

        public async Task<bool> SendLegacySMS(SdhReservationModel pRes, string pMessage, int pActiveUserID)
        {
            // The message text is URL-encoded into the query, and the reservation model is sent as
            // the body.
            String lParameters = "?pMessage=" + HttpUtility.UrlEncode(pMessage) + "&pActiveUserID=" + pActiveUserID;
            bool result = await _restClient.WebApiCall<bool>("SendLegacySMS" + lParameters, pRes, Method.Post);
            return result;
        }

        public async Task<List<ColumnModel>> TableColumns(string pTableName)
        {
            String lParameters = "?pTableName=" + pTableName;
            // Returns the column list for the named table, with the name appended unencoded.
            var result = await _restClient.WebApiCall<List<ColumnModel>>("TableColumns" + lParameters);
            return result;
        }

        public async Task<int> SaveUrlGetID(string pUrl)
        {
            // The URL is encoded so its own "?", "&" and "=" stay inside pUrl. The server returns
            // the int id it stores for that URL.
            String lParameters = "?pUrl=" + HttpUtility.UrlEncode(pUrl);
            int result = await _restClient.WebApiCall<int>("SaveUrlGetID" + lParameters);
            return result;
        }

        public async Task<bool> IsESDConnected()
        {
            // Takes no parameters. The remote action reports whether the device is connected.
            bool result = await _restClient.WebApiCall<bool>("IsESDConnected");
            return result;
        }

        public async Task<string> UpdateLocalSerial(string pExpiryValue)
        {
            // The expiry value is URL-encoded, and the server's string reply is returned
            // unchanged.
            String lParameters = "?pExpiryValue=" + HttpUtility.UrlEncode(pExpiryValue);
            string result = await _restClient.WebApiCall<string>("UpdateLocalSerial" + lParameters);
            return result;
        }

        public async Task<IEnumerable<BackupDetails>> GetBackupsList(int pVenueID)
        {
            String lParameters = "?pVenueID=" + pVenueID;
            // Returns the backups as IEnumerable<BackupDetails>. An entry from this list is what
            // DownloadWebBackup expects as its body.
            var result = await _restClient.WebApiCall<IEnumerable<BackupDetails>>("GetBackupsList" + lParameters);
            return result;
        }

        public async Task<byte[]> DownloadWebBackup(BackupDetails pBackup, int pVenueID)
        {
            String lParameters = "?pVenueID=" + pVenueID;
            // The BackupDetails entry goes as the body and the venue id in the query. The response
            // is deserialized as raw bytes.
            var result = await _restClient.WebApiCall<byte[]>("DownloadWebBackup" + lParameters, pBackup, Method.Post);
            return result;
        }

        public async Task<bool> IsHostedByLordaliaMFA(int pUserID)
        {
            try
            {
                string lParameters = "?pUserID=" + pUserID;
                // Any exception becomes false, so a failed call reads the same as "not hosted with
                // MFA".
                bool result = await _restClient.WebApiCall<bool>("IsHostedByLordaliaMFA" + lParameters);
                return result;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> IsHosted()
        {
            try
            {
                // Any exception becomes false, so callers cannot tell a failed call from a
                // negative answer.
                bool result = await _restClient.WebApiCall<bool>("IsHosted");
                return result;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> RunBackgroundScripts()
        {
            try
            {
                // Takes no parameters. ApplicationException is rethrown and other exceptions
                // propagate.
                bool result = await _restClient.WebApiCall<bool>("RunBackgroundScripts");
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<QRCodeMFA> GetUserQRCode(QRCodeMFA pData)
        {
            // Posts a QRCodeMFA and receives the same type back, filled in by the remote action.
            var result = await _restClient.WebApiCall<QRCodeMFA>("GetUserQRCode", pData, Method.Post);
            return result;
        }

        public async Task<bool> CheckMFA(IEnumerable<string> pDetails)
        {
            try
            {
                // Any exception yields false, so a transport failure is reported as a failed MFA
                // check rather than thrown.
                bool result = await _restClient.WebApiCall<bool>("CheckMFA", pDetails, Method.Post);
                return result;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> SaveAttachmentWeb(SdlAttachmentModel pAttachment)
        {
            // The attachment model is the POST body. The bool comes from the remote save.
            bool result = await _restClient.WebApiCall<bool>("SaveAttachmentWeb", pAttachment, Method.Post);
            return result;
        }

        public async Task<bool> UploadBackup(int pVenueID)
        {
            String lParameters = "?pVenueID=" + pVenueID;
            // The venue id is in the query, and no method is passed.
            bool result = await _restClient.WebApiCall<bool>("UploadBackup" + lParameters);
            return result;
        }

        public async Task<bool> UserAcceptedTerms(int pUserID)
        {
            try
            {
                String lParameters = "?pUserID=" + pUserID;
                // Posts with a null body. The user id is the only data and travels in the query.
                bool result = await _restClient.WebApiCall<bool>("UserAcceptedTerms" + lParameters, null, Method.Post);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<DateTime> GetServerDateTime()
		{
            DateTime lResult;

            try
            {
                // On success, returns the server's DateTime as deserialized by the wrapper.
                lResult = await _restClient.WebApiCall<DateTime>("GetServerDateTime");
            }
            catch
            {
                // Any failure falls back to the local clock, so callers always get a value but
                // cannot tell whether it came from the server.
                lResult = DateTime.Now;
            }

            return (lResult);
        }

        public async Task RemoveServerStartUpData()
        {
            try
            {
                // Uses the wrapper's overload without a result type. There is nothing to return,
                // and only exceptions report failure.
                await _restClient.WebApiCall("RemoveServerStartUpData", Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task FixAgentRates()
		{
            try
            {
                // Posts with no body or result. ApplicationException is rethrown unchanged.
                await _restClient.WebApiCall("FixAgentRates", Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task StartPayBayListeners()
        {
            try
            {
                // Follows the same no-result POST pattern as RemoveServerStartUpData.
                await _restClient.WebApiCall("StartPayBayListeners", Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task SyncDailyProductStatusReset(List<int> pVenueIDs)
		{
            try
            {
                // The venue id list is the POST body, and the call returns no result.
                await _restClient.WebApiCall("SyncDailyProductStatusReset", pVenueIDs, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<bool> SyncSRS(List<int> pVenueIDs)
        {
            try
            {
                // Posts the venue id list and returns the remote bool.
                var result = await _restClient.WebApiCall<bool>("SyncSRS", pVenueIDs, Method.Post);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<bool> CleanupReportCache(List<int> pVenueIDs)
        {
            try
            {
                // Uses the same venue-list POST shape as SyncSRS, targeting the report cache
                // cleanup action.
                var result = await _restClient.WebApiCall<bool>("CleanupReportCache", pVenueIDs, Method.Post);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<bool> SyncSurveys(List<int> pVenueIDs)
        {
            try
            {
                // Posts the venue id list and returns the remote bool.
                var result = await _restClient.WebApiCall<bool>("SyncSurveys", pVenueIDs, Method.Post);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<bool> SyncBDCReviews(List<int> pVenueIDs)
        {
            try
            {
                // Posts the venue id list and returns the remote bool.
                var result = await _restClient.WebApiCall<bool>("SyncBDCReviews", pVenueIDs, Method.Post);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<bool> MustReloadCache(DateTime pLastChecked)
        {
            try
            {
                // Formats the timestamp with invariant culture, so the digits and separators do
                // not vary with the thread's culture; no time zone or offset is written.
                // EscapeDataString then encodes the colons, turning "09:05:03.250" into
                // "09%3A05%3A03.250".
                String lParameters = "?pLastChecked=" + Uri.EscapeDataString(pLastChecked.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
                var result = await _restClient.WebApiCall<bool>("MustReloadCache" + lParameters, null, Method.Post);
                return result;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

		public async Task<int> MetaReindex()
		{
			try
			{
                // Posts with a null body and returns the remote action's int.
                int result = await _restClient.WebApiCall<int>("MetaReindex", null, Method.Post);
                return result;
            }
			catch (ApplicationException)
			{
				throw;
			}
		}

		public async Task<int> MetaUpdateSequences()
		{
			try
			{
                // Uses the same null-body POST shape as MetaReindex, returning an int.
                int result = await _restClient.WebApiCall<int>("MetaUpdateSequences", null, Method.Post);
                return result;
			}
			catch (ApplicationException)
			{
				throw;
			}
		}

		public async Task<int> DeleteReplication()
		{
			try
			{
                // Uses the same null-body POST shape, returning the remote int.
                int result = await _restClient.WebApiCall<int>("DeleteReplication", null, Method.Post);
                return result;
			}
			catch (ApplicationException)
			{
				throw;
			}
		}

        public async Task<List<DBScriptInfo>> LoadDBScripts()
        {
			try
			{
                // Returns a List<DBScriptInfo>, the same type that DoMetaUpdate accepts as its
                // body.
                var result = await _restClient.WebApiCall<List<DBScriptInfo>>("LoadDBScripts");
                return result;
			}
			catch (ApplicationException)
			{
				throw;
			}
        }

        public async Task<bool> DoMetaUpdate(List<DBScriptInfo> pDBScripts)
        {
			try
			{
                // Posts the script list and returns the remote bool.
                var result = await _restClient.WebApiCall<bool>("DoMetaUpdate", pDBScripts, Method.Post);
                return result;
			}
			catch (ApplicationException)
			{
				throw;
			}
        }

        public async Task SyncSHD(List<int> pVenueIDs)
        {
            try
            {
                // Posts the venue id list with no result expected.
                await _restClient.WebApiCall("SyncSHD", pVenueIDs, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        public async Task<AddPaymentFormData> LoadAddPaymentFormData(AddPaymentFormParams pParams) 
		{
            try
            {
                // The remote response carries the reservation in its back-end form as
                // BackEndReservation.
                var lResult = await _restClient.WebApiCall<AddPaymentFormData>("LoadAddPaymentFormData", pParams, Method.Post);
                // AutoMapper converts that back-end SdhReservationModel into the
                // StructuredReservationModel the caller uses.
                lResult.Reservation = _mapper.Map<SdhReservationModel, StructuredReservationModel>(lResult.BackEndReservation);
                // Clears the back-end copy once mapped, so the returned object exposes only the
                // structured reservation.
                lResult.BackEndReservation = null;
                return lResult;
            }
            catch (ApplicationException )
            {
                throw;
            }
        }

        public async Task<string> DoTimeOutTest(int pVenueID, int pTime, bool pAPITest)
        {
            try
            {
                // When pAPITest is true, the test runs inside this process with no remote call.
                // Otherwise the remote TimeOutTest action is asked to run it.
                if (pAPITest)
                {
                    // Integer division sets the number of 20-second steps. For example, pTime 65
                    // gives 3 steps, 60 seconds of waiting, and "60 Second API Timeout Test
                    // Completed"; any pTime below 20 gives 0 steps and returns at once.
                    int lCount = pTime / 20;
                    LoggerService.WriteLog(pVenueID, LordaliaLogType.SocketItemReceived, "Starting API Timeout Test:");
                    for (int i = 1; i <= lCount; i++)
                    {
                        // Task.Delay takes milliseconds, so each step waits 20 seconds and then
                        // logs its progress.
                        await Task.Delay(20000);
                        LoggerService.WriteLog(pVenueID, LordaliaLogType.SocketItemReceived, "API Timeout Test: Log: " + i + " of: " + lCount + ".");
                    }

                    LoggerService.WriteLog(pVenueID, LordaliaLogType.SocketItemReceived, "API Timeout Test Completed.");
                    return (lCount * 20) + " Second API Timeout Test Completed";
				}
				else
				{
                    // pTime is passed to the remote action, and its string reply is returned as
                    // is.
                    var result = await _restClient.WebApiCall<string>("TimeOutTest?pTime=" + pTime);
                    return result;
                }
            }
            catch (Exception lEx)
            {
                // Every exception from either branch is logged with the venue id, and a fixed
                // error message is returned instead of throwing.
                LoggerService.WriteLog(pVenueID, LordaliaLogType.SocketItemReceived, "API DoTimeOutTest Error", lEx);
                return "API Timeout Test Error";
            }
        }

		/// <summary>
		/// The system time zone list is built once, when the class's static fields initialize, and
		/// the same List instance is shared by every caller.
		/// </summary>
		public static readonly List<TimeZoneStruct> All = TimeZoneInfo.GetSystemTimeZones().Select(t => new TimeZoneStruct()
		{
			ID = t.Id,
			DisplayName = t.DisplayName
		}).ToList();
    }
}
