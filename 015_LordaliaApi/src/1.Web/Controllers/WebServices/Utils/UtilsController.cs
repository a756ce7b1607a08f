/*
 * Exposes the utilities web API under the "utils" route. Most actions forward to a
 * UtilsWebserviceBuilder that is bound to one venue's API server. Authorized actions find the
 * venue from the current session through getWebService. Anonymous actions take a venue ID and use
 * getAnonWebService or build the same client inline. Both paths read the venue's first configured
 * URL through DatabaseConfigManagerBuilder and create the REST wrapper through the injected
 * factory delegate. A few actions answer locally from configuration, and the global-message,
 * promotion and signing-key actions call the SHDAPI endpoint directly with RestSharp and an
 * x-api-key header.
 */
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzurePortal;
using Infrastructure.Common.Models;
using Logging;
using Lordalia.Domain.DTOs.Other;
using Lordalia.Domain.Interfaces;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Security;
// using Lordalia.Domain.DTOs.Bookings;
using System.Text.Json;
using System.Web;
using Microsoft.AspNetCore.Rewrite;
using static Infrastructure.Common.SHD.Models;
using Lordalia.Api.Services.Utility;
using static Infrastructure.Common.Structs.PaymentStructs;

namespace Lordalia.Api.Controllers.WebServices.Utils
{
    /// <summary>
    /// ApiController makes complex parameters such as VersionStruct, Email, List&lt;int&gt; and the
    /// DTO models bind from the request body, simple ones such as pVenueID bind from the query
    /// string, and IFormFile binds from the form. Each Route below is appended to "utils", for
    /// example utils/GetServerVersion.
    /// </summary>
    [ApiController]
    [Route("utils")]
    public class UtilsController : _BaseController
    {
        /// <summary>
        /// Only handed to each UtilsWebserviceBuilder created here; this controller does no mapping
        /// itself.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// Delegate that takes the HTTP client factory, a venue's API path and the venue ID and
        /// returns the communication wrapper a builder sends its requests through. Each action
        /// invokes it at most once, so a wrapper is requested anew for every call.
        /// </summary>
        private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        /// <summary>
        /// Passed into the delegate above rather than used directly; the SHDAPI actions further
        /// down build their own RestClient instead.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Data factory given to each DatabaseConfigManagerBuilder, which reads the per-venue URL
        /// configuration and the hosted venue IDs.
        /// </summary>
        private IDataFactory _context;

        /// <summary>
        /// All four dependencies come from dependency injection and are only stored; nothing is
        /// resolved or called until an action runs.
        /// </summary>
        public UtilsController(
            IMapper mapper,
            Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            IHttpClientFactory httpClientFactory,
            IDataFactory context)
        {
            this._mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;

            _context = context;
        }

        /// <summary>
        /// Builds the forwarding client for the logged-in venue. It asks GetUrls for the session's
        /// venue and uses only the first entry's ApiPath, so a venue with several configured rows
        /// always goes to the first one. It indexes the list directly, so the session venue must
        /// have at least one entry.
        /// </summary>
        private UtilsWebserviceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder dbConfigMngrBuilder = new DatabaseConfigManagerBuilder(_context);
            Lordalia.Api.Services.Models.Manager.DatabaseConfigManager serverDb = dbConfigMngrBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            var restService = _restClientFactory.Invoke(_httpClientFactory, serverDb.ApiPath, Session.SessionLordaliaVenueID);
            return new UtilsWebserviceBuilder(_mapper, restService);
        }

        /// <summary>
        /// Builds the same client as getWebService, but for a venue ID the caller supplies, and
        /// returns null when no usable URL exists. Callers handle that null differently:
        /// UpdateLocalSerial and DoTimeOutTest return a null result, UploadBackup and
        /// IsHostedByLordaliaMFA catch the failure and return false, and the remaining callers call
        /// straight through.
        /// </summary>
        private UtilsWebserviceBuilder getAnonWebService(int pVenueID)
        {
            IDatabaseConfigManagerBuilder dbConfigMngrBuilder = new DatabaseConfigManagerBuilder(_context);
            var venueUrls = dbConfigMngrBuilder.GetUrls(pVenueID);
            // A null result and an empty list both end here before the factory is touched. For
            // example, GetUrls returning zero rows for venue 42 makes this method return null.
            if (venueUrls == null || venueUrls.Count <= 0)
            {
                return null;
            }
            var serverDb = venueUrls[0];
            // A row that exists but has an empty ApiPath is treated like no row at all, because
            // the wrapper needs a base path.
            if (string.IsNullOrEmpty(serverDb.ApiPath))
            {
                return null;
            }
            var restService = _restClientFactory.Invoke(_httpClientFactory, serverDb.ApiPath, pVenueID);
            UtilsWebserviceBuilder builder = new UtilsWebserviceBuilder(_mapper, restService);
            return builder;
        }
        

        #region "Utilities"

		///<Summary>
		/// This method will update the database scripts
		///</Summary>
        [Route("UpdateDBScripts")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<bool> UpdateDBScripts(int pVenueID)
        {
            // The builder is chosen by the session venue, while pVenueID is only passed along as
            // an argument, so the two IDs can differ.
            var result = await getWebService().UpdateDBScripts(pVenueID);
            return result;
        }

		///<Summary>
		/// This method will get the database name
		///</Summary>
        [Route("GetDatabaseName")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<string> GetDatabaseName()
        {
            var result = await getWebService().GetDatabaseName();
            return result;
        }

		///<Summary>
		/// This method will get the data source
		///</Summary>
        [Route("GetDataSource")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<string> GetDataSource()
        {
            var result = await getWebService().GetDataSource();
            return result;
        }

		///<Summary>
		/// This method will get the current sql instance version
		///</Summary>
        [Route("GetSQLVersion")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<int> GetSQLVersion()
        {
            var result = await getWebService().GetSQLVersion();
            return result;
        }

		///<Summary>
		/// This method will get a list of all the venue IDs
		///</Summary>
        [Route("GetHostedIDs")]
        [HttpGet]
        [AllowAnonymous]
		public IEnumerable<int> GetHostedIDs()
        {
            // Answered locally from configuration data, with no venue server contacted, so this
            // action works without a session.
            DatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            return builder.GetHostedIDs();
        }

		///<Summary>
		/// This method will load the SHD2 web cache
		///</Summary>
        [Route("LoadSHD2WebCache")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<bool> LoadSHD2WebCache()
        {
            var result = await getWebService().LoadSHD2WebCache();
            return result;
        }

		///<Summary>
		/// This method will confirm if the executing computer is a Lordalia pc
		///</Summary>
        [Route("IsLordaliaPC")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<bool> IsLordaliaPC()
        {
            var result = await getWebService().IsLordaliaPC();
            return result;
        }

		///<Summary>
		/// This method will get the server computer name
		///</Summary>
        [Route("GetServerComputerName")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<string> GetServerComputerName()
        {
            var result = await getWebService().GetServerComputerName();
            return result;
        }

		///<Summary>
		/// This method will get the name of the program
		///</Summary>
        [Route("GetAppName")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<string> GetAppName(ShAppTypes pProd, bool pShortName)
        {
            var result = await getWebService().GetAppName(pProd, pShortName);
            return result;
        }

		///<Summary> 
		/// This method will set the current session to bLoggedOff
		///</Summary>
        [Route("LogOut")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<bool> LogOut(int pCurrentUserID, int pAppType)
        {
            var result = await getWebService().LogOut(pCurrentUserID, pAppType);
            return result;
        }

		///<Summary>
		/// This method will restore the database from backup file if one exists, base on the current venue ID
		///</Summary>
        [Route("RestoreDatabase")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<MessagesResponseStruct> RestoreDatabase(string pFile, bool pFromInternet)
        {
            // pFile and pFromInternet are forwarded as given. The server picked by the session
            // venue decides which backup is restored and returns its messages in the struct.
            var result = await getWebService().RestoreDatabase(pFile, pFromInternet);
            return result;
        }

		///<Summary>
		/// This method will get all the backup file names based on the current venue ID
		///</Summary>
        [Route("GetWebBackups")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<string> GetWebBackups(int pVenueID)
        {
            var result = await getWebService().GetWebBackups(pVenueID);
            return result;
        }

		///<Summary>
		/// This method will download a specific backup file based on the backup filename and current venue ID
		///</Summary>
        [Route("DownloadBackupFile")]
        [HttpGet]
        [LordaliaAuthorize]
		public async Task<bool> DownloadBackupFile(string pFilename)
        {
            var result = await getWebService().DownloadBackupFile(pFilename);
            return result;
        }

		///<Summary>
		/// This method will clear all the data in the server cache
		///</Summary>
        [Route("ResetCache")]
        [HttpPost]
        [AllowAnonymous]
		public async Task<bool> ResetCache(Object pObj, int pVenueID)
        {
            // The target server is the one configured for pVenueID rather than the session venue,
            // because this action is anonymous.
            var result = await getAnonWebService(pVenueID).ResetCache();
            return result;
        }

		///<Summary>
		/// This method will confirm whether this venue is authorised to run Lordalia
		///</Summary>
        [Route("IsVenueAuthorised")]
        [HttpGet]
        [AllowAnonymous]
		public async Task<bool> IsVenueAuthorised(int pVenueID)
        {
            var result = await getAnonWebService(pVenueID).IsVenueAuthorised();
            return result;
        }

		///<Summary>
		/// This method will send an email
		///</Summary>
        [Route("SendEmail")]
        [HttpPost]
        [LordaliaAuthorize]
		public async Task<bool> SendEmail(Email pEmail)
        {
            var result = await getWebService().SendEmail(pEmail);
            return result;
        }

		///<Summary>
		/// This method will get the server version
		///</Summary>
        [Route("GetServerVersion")]
        [HttpGet]
        [AllowAnonymous]
		public async Task<VersionStruct> GetServerVersion(int pVenueID)
        {
            // Starts from a default VersionStruct. The caller receives that default when the venue
            // has no URL rows or when its first row has no ApiPath. Only in the remaining case is
            // the remote version fetched and returned.
            VersionStruct version = new VersionStruct();

            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            var venues = builder.GetUrls(pVenueID);
            if(venues == null || venues.Count <= 0)
            {
                return version;
            }
            var selectedVenue = venues[0];

            if (!string.IsNullOrEmpty(selectedVenue.ApiPath))
            {
                var restService = _restClientFactory.Invoke(_httpClientFactory, selectedVenue.ApiPath, pVenueID);
                var utilsWebService = new UtilsWebserviceBuilder(_mapper, restService);
                var result = await utilsWebService.GetServerVersion();
                version = result;

            }
            return version;
        }

		///<Summary>
		/// This method will check the client version against the server version
		///</Summary>
        [Route("CheckIfUpgradeNeeded")]
        [HttpPost]
        [AllowAnonymous]
		public async Task<string> CheckIfUpgradeNeeded(VersionStruct pVersion, int pVenueID)
        {
            // The returned string shows which path was taken. "Unable to Get Server URL" means the
            // venue has no URL rows. "Error" means the first row has an empty ApiPath. Any other
            // value is the text the venue server returns for pVersion.
            string result = "Error";
            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            var venues = builder.GetUrls(pVenueID);
            if (venues == null || venues.Count <= 0)
            {
                return "Unable to Get Server URL";
            }
            var selectedVenue = venues[0];

            if (!string.IsNullOrEmpty(selectedVenue.ApiPath))
            {
                var restService = _restClientFactory.Invoke(_httpClientFactory, selectedVenue.ApiPath, pVenueID);
                var utilsWebService = new UtilsWebserviceBuilder(_mapper, restService);
                var venueResult = await utilsWebService.CheckIfUpgradeNeeded(pVersion);
                result = venueResult;
            }
            return result;
        }

		///<Summary>
		/// This method will check whether this venue has a valid url in the database
		///</Summary>
        [Route("HasValidUrl")]
        [HttpGet]
        [AllowAnonymous]
		public bool HasValidUrl(int pVenueID) 
        {
            // Decided by the configuration builder alone; no venue server is called.
            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            return builder.HasValidUrl(pVenueID);
        }


        #region "WebClient"

		///<Summary>
		/// This method will take the query string parameters as a TransferPayload, encrypt them and send back the result in encrypted form.
		///</Summary>
        [Route("EncryptString")]
        [HttpGet]
        [LordaliaAuthorize]
		public string EncryptString([FromQuery]TransferPayload pRequestParams)
        {
            // The query-bound payload is serialized with Newtonsoft.Json before encryption, so
            // what gets encrypted is the payload's JSON text, not the raw query string.
            return Encryption.EncryptString(JsonConvert.SerializeObject(pRequestParams));
        }
        #endregion

        #region "Shared Functions"
        /// <summary>
        /// From here on, most actions are thin forwards. Each creates the session venue's builder,
        /// awaits the matching builder method and returns its result unchanged, so an exception
        /// from the remote call reaches the client as a failed request.
        /// </summary>
        [Route("UserAppSecurityExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UserAppSecurityExist(int pActiveUserID, int pAppSecurityID)
        {
            var result = await getWebService().UserAppSecurityExist(pActiveUserID, pAppSecurityID);
            return result;
        }

        [Route("IsLoggedOn")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsLoggedOn(int pCurrentUserID, ShAppTypes pAppType)
        {
            var result = await getWebService().IsLoggedOn(pCurrentUserID, pAppType);
            return result;
        }

        [Route("LogIn")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> LogIn(int pCurrentUserID, ShAppTypes pAppType)
        {
            var result = await getWebService().LogIn(pCurrentUserID, pAppType);
            return result;
        }

        [Route("IsValidIPAddress")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsValidIPAddress(string pAddress)
        {
            var result = await getWebService().IsValidIPAddress(pAddress);
            return result;
        }

        #endregion

        #region Data
        [Route("DataBaseBackup")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DataBaseBackup(int pVenueID)
        {
            var result = await getWebService().DataBaseBackup(pVenueID);
            return result;
        }

        [Route("GOADownloadRequestList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DownloadStruct>> GOADownloadRequestList(int pVenueID)
        {
            var result = await getWebService().GOADownloadRequestList(pVenueID);
            return result;
        }

        [Route("GOARemoveRequest")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GOARemoveRequest(int pRequestID)
        {
            var result = await getWebService().GOARemoveRequest(pRequestID);
            return result;
        }
        #endregion


        /// <summary>
        /// The upload binds from the multipart form field named fileKey and is handed to the
        /// builder as an IFormFile together with the import type and user.
        /// </summary>
        [Route("PostImportedFile")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> PostImportedFile(ImportedDocTypes pImportDocID, int pActiveUserID, IFormFile fileKey)
        {
            var result = await getWebService().PostImportedFile(pImportDocID, pActiveUserID, fileKey);
            return result;
        }

        [Route("ImportProducts")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ImportedProductsStruct> ImportProducts(ImportedDocTypes pImportDocID, int pActiveUserID, IFormFile fileKey)
        {
            var result = await getWebService().ImportProducts(pImportDocID, pActiveUserID, fileKey);
            return result;
        }

        [Route("ImportGLCodes")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlGLCodesWebModel> ImportGLCodes(IFormFile fileKey)
        {
            var result = await getWebService().ImportGLCodes(fileKey);
            return result;
        }

        [Route("GetTimeZones")]
        [HttpGet]
        [LordaliaAuthorize]
        public IEnumerable<TimeZoneStruct> GetTimeZones()
        {
            // Returns the static time-zone list held by UtilsWebserviceBuilder, without creating a
            // builder or contacting any venue server.
            return UtilsWebserviceBuilder.All;
        }

        [Route("SyncDatabaseInfo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> SyncDatabaseInfo()
        {
            var result = await getWebService().SyncDatabaseInfo();
            return result;
        }

        [Route("LoadAppSecurity")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<AppSecurityInfo> LoadAppSecurity(int pAppSecurityID)
        {
            var result = await getWebService().LoadAppSecurity(pAppSecurityID);
            return result;
        }

        [Route("LoadAllAppSecurities")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<AppSecurityInfo>> LoadAllAppSecurities()
        {
            var result = await getWebService().LoadAllAppSecurities();
            return result;
        }

        
        [Route("LoadInterfaces")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlInterfacesModel> LoadInterfaces()
        {
            var result = await getWebService().LoadInterfaces();
            return result;
        }

        [Route("GetSharedTableName")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetSharedTableName(string pTable)
        {
            var result = await getWebService().GetSharedTableName(pTable);
            return result;
        }

        [Route("LoadAllDatabaseTables")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TableModel>> LoadAllDatabaseTables()
        {
            var result = await getWebService().LoadAllDatabaseTables();
            return result;
        }

        [Route("GetTerminalInfo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ActiveTerminalInfo> GetTerminalInfo(ShAppTypes pTerminal)
        {
            var result = await getWebService().GetTerminalInfo(pTerminal);
            return result;
        }

        [Route("AutomateCorrespondenceActive")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> AutomateCorrespondenceActive(bool pCheckStatus)
        {
            var result = await getWebService().AutomateCorrespondenceActive(pCheckStatus);
            return result;
        }

        [Route("GetShortURL")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<string> GetShortURL(ShortURLParams pParams)
        {
            var result = await getWebService().GetShortURL(pParams);
            return result;
        }

        [Route("AutomateCorrespondences")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> AutomateCorrespondences()
        {
            var result = await getWebService().AutomateCorrespondences();
            return result;
        }

        [Route("ActivateUser")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> ActivateUser(int pUserID)
        {
            var result = await getWebService().ActivateUser(pUserID);
            return result;
        }

        [Route("GetLordaliaPassword")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetLordaliaPassword()
        {
            var result = await getWebService().GetLordaliaPassword();
            return result;
        }

        [Route("GetSuperUserPassword")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> GetSuperUserPassword(string pPassword)
        {
            var result = await getWebService().GetSuperUserPassword(pPassword);
            return result;
        }

        [Route("IsConnectedToInternet")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsConnectedToInternet()
        {
            var result = await getWebService().IsConnectedToInternet();
            return result;
        }

        [Route("MayExecuteApp")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> MayExecuteApp(int pAppEnumID)
        {
            var result = await getWebService().MayExecuteApp(pAppEnumID);
            return result;
        }

        [Route("SaveAttachmentWeb")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveAttachmentWeb(SdlAttachmentModel pAttachment)
        {
            var result = await getWebService().SaveAttachmentWeb(pAttachment);
            return result;
        }

        [Route("GetImage")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlImageModel> GetImage(int pImgID)
        {
            var result = await getWebService().GetImage(pImgID);
            return result;
        }

        [Route("GetImageAsBase64Source")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetImageAsBase64Source(int pImageID)
        {
            var result = await getWebService().GetImageAsBase64Source(pImageID);
            return result;
        }

        [Route("GetUser")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlUserModel> GetUser(int pUserID)
        {
            var result = await getWebService().GetUser(pUserID);
            return result;
        }

        [Route("AnonGetUser")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<SdlUserModel> AnonGetUser(int pVenueID, int pUserID)
        {
            // Anonymous counterpart of GetUser. The venue comes from pVenueID instead of the
            // session, and then the same builder GetUser call is made.
            var result = await getAnonWebService(pVenueID).GetUser(pUserID);
            return result;
        }

        [Route("CheckSupportAgreement")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> CheckSupportAgreement()
        {
            var result = await getWebService().CheckSupportAgreement();
            return result;
        }

        [Route("IsRunning")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<bool> IsRunning(int pVenueID)
        {
            var result = await getAnonWebService(pVenueID).IsRunning();
            return result;
        }

        [Route("LoadSMSMessage")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SMSModel> LoadSMSMessage(int pActiveUserID, string pBody, int pContactID, List<SdlContactModel> pContacts)
        {
            // pBody is URL-encoded before forwarding, so the builder receives the encoded text.
            // For example, a space becomes '+' and '&' becomes %26.
            var result = await getWebService().LoadSMSMessage(pActiveUserID, HttpUtility.UrlEncode(pBody), pContactID, pContacts);
            return result;
        }

        [Route("LoadNewSMSMessage")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SMSModel> LoadNewSMSMessage()
        {
            var result = await getWebService().LoadNewSMSMessage();
            return result;
        }
        [Route("LoadSMSRecipient")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SMSModel.RecipientModel> LoadSMSRecipient()
        {
            var result = await getWebService().LoadSMSRecipient();
            return result;
        }

        [Route("GetSocketPOSProductID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetSocketPOSProductID(string pName)
        {
            var result = await getWebService().GetSocketPOSProductID(pName);
            return result;
        }

        [Route("SendSMS")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SendSMS(SMSModel pMessage, int pActiveUserID, string pName, string pNumber)
        {
            var result = await getWebService().SendSMS(pMessage, pActiveUserID, pName, pNumber);
            return result;
        }

        [Route("SendPreCheckInWhatsApp")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SendPreCheckInWhatsApp(WhatsAppPreCheckInVariables pVariables, int pActiveUserID)
        {
            var result = await getWebService().SendPreCheckInWhatsApp(pVariables, pActiveUserID);
            return result;
        }

        [Route("IsVenueSuspended")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<VenueSuspendedStruct> IsVenueSuspended()
        {
            var result = await getWebService().IsVenueSuspended();
            return result;
        }

        [Route("SendLegacySMS")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SendLegacySMS(SdhReservationModel pRes, string pMessage, int pActiveUserID)
        {
            var result = await getWebService().SendLegacySMS(pRes, pMessage, pActiveUserID);
            return result;
        }

        [Route("TableColumns")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ColumnModel>> TableColumns(string pTableName)
        {
            var result = await getWebService().TableColumns(pTableName);
            return result;
        }

        [Route("SaveUrlGetID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> SaveUrlGetID(string pUrl)
        {
            var result = await getWebService().SaveUrlGetID(pUrl);
            return result;
        }

        [Route("IsESDConnected")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsESDConnected()
        {
            var result = await getWebService().IsESDConnected();
            return result;
        }

        [Route("UpdateLocalSerial")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<string> UpdateLocalSerial(int pVenueID, string pExpiryValue)
        {
            // When getAnonWebService returns null, the null-conditional call yields null and the
            // coalesce substitutes a completed task. The action then returns null instead of
            // throwing, for example for a venue whose first row has an empty ApiPath.
            var result = await (getAnonWebService(pVenueID)?.UpdateLocalSerial(pExpiryValue) ?? Task.FromResult<string>(null));
            return result;
        }

        [Route("UploadBackup")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<bool> UploadBackup(int pVenueID)
        {
            try
            {
                // If getAnonWebService returns null, the awaited task is itself null and the await
                // throws. The catch turns that, like any failure of the remote upload, into false.
                var result = await getAnonWebService(pVenueID)?.UploadBackup(pVenueID);
                return result;
            }
            catch
            {
                return false;
            }
        }

        [Route("IsHostedByLordaliaMFA")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<bool> IsHostedByLordaliaMFA(int pVenueID, int pUserID)
        {
            try
            {
                // Any exception becomes false, including one caused by a missing builder for a
                // venue without a usable URL.
                var result = await getAnonWebService(pVenueID).IsHostedByLordaliaMFA(pUserID);
                return result;
            }
            catch
            {
                return false;
            }
        }


        [Route("IsHosted")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsHosted()
        {
            try
            {
                // Failures of the remote check are also reported as false, so false means either
                // not hosted or not reachable.
                var result = await getWebService().IsHosted();
                return result;
            }
            catch
            {
                return false;
            }
        }

        [Route("GetUserQRCode")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<QRCodeMFA> GetUserQRCode(QRCodeMFA pData)
        {
            var result = await getWebService().GetUserQRCode(pData);
            return result;
        }

        [Route("CheckMFA")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<bool> CheckMFA(List<string> pDetails)
        {
            // The first element of pDetails must be the venue ID as text. It is converted with
            // Convert.ToInt32 to pick the server, and the whole list, that element included, is
            // then forwarded. An empty list throws ArgumentOutOfRangeException, and non-numeric
            // text throws FormatException, before any remote call is made.
            var result = await getAnonWebService(Convert.ToInt32(pDetails[0])).CheckMFA(pDetails);
            return result;
        }

        [Route("GetBackupsList")]
        [HttpGet]
        [LordaliaAuthorize]

        public async Task<IEnumerable<BackupDetails>> GetBackupsList(int pVenueID)
        {
            var result = await getWebService().GetBackupsList(pVenueID);
            return result;

        }


        [Route("DownloadWebBackup")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<IActionResult> DownloadWebBackup(BackupDetails pBackup, int pVenueID)
        {
            try
            {
                // The returned bytes go out as a download with the generic binary content type and
                // pBackup.BackupName as the file name. A null or zero-length result becomes an
                // exception. The catch rethrows that, and any remote failure, with the original
                // stack intact.
                var result = await getWebService().DownloadWebBackup(pBackup, pVenueID);
                if (result != null && result.Length > 0)
                {
                    return File(result, "application/octet-stream", pBackup.BackupName);
                }
                else
                {
                    throw new Exception("File not found");
                }
            }
            catch
            {
                throw;
            }
        }

        [Route("RunBackgroundScripts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> RunBackgroundScripts()
        {
            var result = await getWebService().RunBackgroundScripts();
            return result;
        }

        [Route("LoadDBScripts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DBScriptInfo>> LoadDBScripts()
        {
            var result = await getWebService().LoadDBScripts();
            return result;
        }

        [Route("GetGlobalMessageLastModified")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<DateTime> GetGlobalMessageLastModified()
        {
            try
            {
                // Calls SHDAPI directly rather than a venue server, so it needs no venue ID or
                // session. Every failure path falls through to DateTime.Now: no configured URL, an
                // unsuccessful response, unparseable content or an exception.
                string url = LordaliaEndpointConfig.SHDAPI;
                if (!string.IsNullOrEmpty(url))
                {
                    // RestSharp's MaxTimeout is in milliseconds, so 1200000 lets a single call run
                    // for up to twenty minutes.
                    var options = new RestClientOptions(url)
                    {
                        MaxTimeout = 1200000
                    };
                    RestClient client = new RestClient(options);
                    RestRequest request = new RestRequest();
                    request.Resource = "GlobalMessage/GetGlobalMessageLastModified";
                    request.Method = Method.Get;
                    request.RequestFormat = DataFormat.Json;
                    request.AddHeader("Content-Type", "application/json; charset=utf-8");
                    request.AddHeader("x-api-key", Infrastructure.Common.Utilities.Keys._SHDApiKey);

                    var response = await client.GetAsync(request);

                    if (response.IsSuccessful)
                    {
                        // DateTime.TryParse uses the server's current culture, so the response
                        // body must be date text in a form that culture accepts.
                        if(DateTime.TryParse(response.Content, out var message))
                        {
                            return message;
                        }
                    }
                }
            }
            catch {}

            return DateTime.Now;
        }

        [Route("GetGlobalMessage")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<string> GetGlobalMessage()
        {
            try
            {
                // Sends the same SHDAPI request as GetGlobalMessageLastModified, but expects the
                // body to be a JSON string literal and unwraps it with JsonConvert. For example, a
                // body of "\"Maintenance tonight\"" returns Maintenance tonight without the
                // quotes.
                string url = LordaliaEndpointConfig.SHDAPI;
                if (!string.IsNullOrEmpty(url))
                {
                    var options = new RestClientOptions(url)
                    {
                        MaxTimeout = 1200000
                    };
                    RestClient client = new RestClient(options);
                    RestRequest request = new RestRequest();
                    request.Resource = "GlobalMessage/GetGlobalMessage";
                    request.Method = Method.Get;
                    request.RequestFormat = DataFormat.Json;
                    request.AddHeader("Content-Type", "application/json; charset=utf-8");
                    request.AddHeader("x-api-key", Infrastructure.Common.Utilities.Keys._SHDApiKey);

                    var response = await client.GetAsync(request);

                    if (response.IsSuccessful)
                    {
                        return JsonConvert.DeserializeObject<string>(response.Content);
                    }
                }
            }
            catch { }

            // Reached when no URL is configured, when the response is unsuccessful or when
            // anything throws. Callers therefore cannot tell these cases apart from a genuinely
            // empty message.
            return string.Empty;
        }

        [Route("UserAcceptedTerms")]
        [HttpPost]
        [LordaliaAuthorize]
        
        public async Task<bool> UserAcceptedTerms(int pUserID)
        {
            var response = await getWebService().UserAcceptedTerms(pUserID);
            return response;
        }

        #region "Server Start Ups"
        
        [Route("GetServerDateTime")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DateTime> GetServerDateTime()
        {
            // The time comes from the session venue's server, not from this process's clock.
            return await getWebService().GetServerDateTime();
        }

        [Route("RemoveServerStartUpData")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task RemoveServerStartUpData()
        {
            // The start-up actions that return a bare Task give no value back. Completing the
            // awaited builder call is the only success signal, and an exception surfaces as a
            // failed request.
            await getWebService().RemoveServerStartUpData();
        }

        [Route("FixAgentRates")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task FixAgentRates()
        {
            await getWebService().FixAgentRates();
        }

        [Route("StartPayBayListeners")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task StartPayBayListeners()
        {
            await getWebService().StartPayBayListeners();
        }

        [Route("SyncDailyProductStatusReset")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task SyncDailyProductStatusReset(List<int> pVenueIDs)
        {
            // The venue list from the body is forwarded as given to the session venue's server;
            // this controller does not compare it with GetHostedIDs.
            await getWebService().SyncDailyProductStatusReset(pVenueIDs);
        }

        [Route("SyncSRS")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SyncSRS(List<int> pVenueIDs)
        {
            return await getWebService().SyncSRS(pVenueIDs);
        }

        [Route("CleanupReportCache")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> CleanupReportCache(List<int> pVenueIDs)
        {
            return await getWebService().CleanupReportCache(pVenueIDs);
        }

        [Route("SyncSurveys")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SyncSurveys(List<int> pVenueIDs)
        {
            return await getWebService().SyncSurveys(pVenueIDs);
        }

        [Route("SyncBDCReviews")]
        [HttpPost]
        [LordaliaAuthorize]
        
        public async Task<bool> SyncBDCReviews(List<int> pVenueIDs)
        {
            return await getWebService().SyncBDCReviews(pVenueIDs);
        }

        [Route("MustReloadCache")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> MustReloadCache(DateTime pLastChecked)
        {
            // pLastChecked is passed through unchanged; the true or false answer comes entirely
            // from the builder call.
            return await getWebService().MustReloadCache(pLastChecked);
        }

        [Route("MetaReindex")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> MetaReindex()
        {
            // The integer from the server is returned unchanged, as it is for MetaUpdateSequences
            // and DeleteReplication below.
            return await getWebService().MetaReindex();
        }

        [Route("MetaUpdateSequences")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> MetaUpdateSequences()
        {
            return await getWebService().MetaUpdateSequences();
        }

        [Route("DeleteReplication")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> DeleteReplication()
        {
            return await getWebService().DeleteReplication();
        }

        [Route("DoMetaUpdate")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> DoMetaUpdate(List<DBScriptInfo> pDBScripts)
        {
            // Takes the same DBScriptInfo type that LoadDBScripts returns and forwards the list as
            // received.
            return await getWebService().DoMetaUpdate(pDBScripts);
        }

        [Route("SyncSHD")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task SyncSHD(List<int> pVenueIDs)
        {
            await getWebService().SyncSHD(pVenueIDs);
        }

        [Route("LoadAddPaymentFormData")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<AddPaymentFormData> LoadAddPaymentFormData(AddPaymentFormParams pParams)
        {
            return await getWebService().LoadAddPaymentFormData(pParams);
        }

        [Route("SyncVenueSigningKeyToCloud")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<bool> SyncVenueSigningKeyToCloud(int pVenueID)
        {
            // Publishes only from a non-hosted install. A non-positive venue ID or a hosted
            // deployment returns false before anything is resolved or sent.
            if (pVenueID <= 0 || Infrastructure.Common.Utilities.Methods.IsHosted())
            {
                return false;
            }

            // The key comes from VenueKeyResolver for this venue. A null, empty or whitespace-only
            // key ends here with false, so an empty value is never posted.
            string pFederationKey = VenueKeyResolver.Resolve(pVenueID);
            if (string.IsNullOrWhiteSpace(pFederationKey))
            {
                return false;
            }

            string cloudKeyApiBaseUrl = LordaliaEndpointConfig.SHDAPI;
            if (string.IsNullOrEmpty(cloudKeyApiBaseUrl))
            {
                return false;
            }

            // The client and request are built outside the try, so the catch below covers only the
            // network call and the response check.
            var cloudKeyClient = new RestClient(new RestClientOptions(cloudKeyApiBaseUrl) { MaxTimeout = 1200000 });
            var cloudKeyRequest = new RestRequest
            {
                Resource = "Client/UpdateVenueSigningKey?pClientID=" + pVenueID.ToString(),
                Method = Method.Post,
                RequestFormat = DataFormat.Json
            };
            cloudKeyRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
            cloudKeyRequest.AddHeader("x-api-key", Infrastructure.Common.Utilities.Keys._SHDApiKey);
            // The trimmed key is serialized as a JSON string, so the body is the key in quotes
            // with JSON escaping, which matches the declared JSON format.
            cloudKeyRequest.AddStringBody(JsonConvert.SerializeObject(pFederationKey.Trim()), DataFormat.Json);

            try
            {
                var response = await cloudKeyClient.PostAsync(cloudKeyRequest);
                // Success is judged from the response body alone: only content that equals true
                // after trimming, ignoring case, counts. For example, " TRUE " gives true, while
                // an empty body or "false" gives false.
                return !string.IsNullOrEmpty(response.Content)
                    && response.Content.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                // Exceptions are logged against the venue as a full warning and reported as false,
                // so the request itself does not fail.
                CustomLogger.CreateLog(pVenueID, Infrastructure.Common.Enums.LordaliaLogType.WarningFull,
                    "Could not publish the venue signing key to the AuthDB", ex);
                return false;
            }
        }

        /// <summary>
        /// Gets a panel promotion
        ///</Summary>
        [Route("GetPanelPromotion")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<Promotion?> GetPanelPromotion(int pId)
        {
            // Anonymous proxy to the SHDAPI promotion lookup. With no configured URL it returns
            // null, the same value a caller gets for an empty response body.
            var url = LordaliaEndpointConfig.SHDAPI;
            if (string.IsNullOrEmpty(url))
                return null;

            var clientOptions = new RestClientOptions(url) { MaxTimeout = 1200000 };
            var restClient = new RestClient(clientOptions);
            var restRequest = new RestRequest
            {
                Resource = "Promotion/Get?pId=" + pId,
                Method = Method.Get,
                RequestFormat = DataFormat.Json
            };
            restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
            restRequest.AddHeader("x-api-key", Infrastructure.Common.Utilities.Keys._SHDApiKey);

            try
            {
                var restResponse = await restClient.GetAsync(restRequest);
                // A non-empty body is deserialized with System.Text.Json, which matches property
                // names case-sensitively by default; an empty body gives null.
                return string.IsNullOrEmpty(restResponse.Content) ?
                    null : System.Text.Json.JsonSerializer.Deserialize<Promotion>(restResponse.Content);
            }
            catch (Exception ex)
            {
                // Any failure, from the request or from deserialization, is rethrown as a plain
                // Exception that carries only the original message text.
                throw new Exception("Could not retrieve panel: " + ex.Message);
            }
        }

        /// <summary>
        /// Lists active panel promotions
        ///</Summary>
        [Route("GetPanelPromotions")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<IEnumerable<Promotion>> GetPanelPromotions(bool pLoadSource = false)
        {
            try
            {
                // The missing-URL check sits inside the try and returns null rather than an empty
                // sequence. Only a deserialize that succeeds but yields null is replaced by
                // Enumerable.Empty.
                var url = LordaliaEndpointConfig.SHDAPI;
                if (string.IsNullOrEmpty(url))
                    return null;

                var clientOptions = new RestClientOptions(url) { MaxTimeout = 1200000 };
                var restClient = new RestClient(clientOptions);
                var restRequest = new RestRequest
                {
                    Resource = "Promotion/List?pLoadSource=" + pLoadSource,
                    Method = Method.Get,
                    RequestFormat = DataFormat.Json
                };
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddHeader("x-api-key", Infrastructure.Common.Utilities.Keys._SHDApiKey);

                var restResponse = await restClient.GetAsync(restRequest);
                // Content is deserialized as a Promotion array. A null or empty body makes the
                // deserializer throw, and the catch below converts that exception.
                var promotions = System.Text.Json.JsonSerializer.Deserialize<Promotion[]>(restResponse.Content);
                return promotions ?? Enumerable.Empty<Promotion>();
            }
            catch (Exception)
            {
                // Every failure becomes the same generic message with no inner exception attached.
                throw new Exception("Could not retrieve panels.");
            }
        }

        ///<Summary>
        /// Submits an enquiry form
        /// (for panel users)
        ///</Summary>
        [Route("SubmitEnquiryForm")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<IActionResult> SubmitEnquiryForm([FromBody] EnquiryForm pEnquiryForm)
        {
            // Returns a 400 with no body when SHDAPI is not configured.
            var url = LordaliaEndpointConfig.SHDAPI;
            if(string.IsNullOrEmpty(url))
                return new BadRequestResult();

            var clientOptions = new RestClientOptions(url) { MaxTimeout = 1200000 };
            var restClient = new RestClient(clientOptions);
            var restRequest = new RestRequest
            {
                Resource = "Promotion/SubmitEnquiryForm",
                Method = Method.Post,
                RequestFormat = DataFormat.Json
            };
            restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
            restRequest.AddHeader("x-api-key", Infrastructure.Common.Utilities.Keys._SHDApiKey);
            // AddBody serializes the enquiry form as the JSON request body.
            restRequest.AddBody(pEnquiryForm);

            try
            {
                // ExecuteAsync returns the response for inspection. A successful status becomes a
                // bare 200 result. Otherwise the upstream body is read as a PromotionErrorResponse
                // and returned inside a 400.
                var restResponse = await restClient.ExecuteAsync(restRequest);
                if(restResponse.IsSuccessful)
                    return new OkResult();

                var apiResponse = System.Text.Json.JsonSerializer.Deserialize<PromotionErrorResponse>(restResponse.Content);
                return new BadRequestObjectResult(apiResponse);
            }
            catch(System.Text.Json.JsonException)
            {
                // Reached when the upstream error body is not valid JSON for
                // PromotionErrorResponse, so the client still gets a 400 with a generic error. A
                // null body raises ArgumentNullException instead and falls to the next catch.
                return new BadRequestObjectResult(new PromotionErrorResponse() { Error = "Could not submit form." });
            }
            catch (Exception ex)
            {
                // Any other failure is rethrown with a fixed message, keeping the original
                // exception as the inner exception.
                throw new Exception("Could not get client information.", ex);
            }
        }

        [Route("TimeOutTest")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<string> DoTimeOutTest(int pVenueID, int pTime, bool pAPITest = false)
        {
            // Handles a null builder the same way as UpdateLocalSerial: a venue with no usable URL
            // yields a null string. pVenueID both selects the server and is forwarded along with
            // pTime and pAPITest.
            var result = await (getAnonWebService(pVenueID)?.DoTimeOutTest(pVenueID, pTime, pAPITest) ?? Task.FromResult<string>(null));
            return result;
        }
        #endregion
        #endregion
    }
}
