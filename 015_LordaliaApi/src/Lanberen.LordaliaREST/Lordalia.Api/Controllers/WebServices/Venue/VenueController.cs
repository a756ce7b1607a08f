using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain;
using Lordalia.Domain.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Lordalia.Api.Controllers.WebServices.Venue
{
    [ApiController]
    [Route("venue")]
    public class VenueController : _BaseController
    {
        private IMapper _mapper;
        private System.Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public VenueController(IMapper mapper, System.Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, System.Net.Http.IHttpClientFactory httpClientFactory, IDataFactory context)
            : base()
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        private VenueWebserviceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder cManager = new DatabaseConfigManagerBuilder(_context);
            var cmPath = cManager.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper comm = _restClientFactory.Invoke(_httpClientFactory, cmPath.ApiPath, Session.SessionLordaliaVenueID);
            return new VenueWebserviceBuilder(_mapper, comm);
        }

        private VenueWebserviceBuilder getAnonWebService(int pVenueID)
        {
            IDatabaseConfigManagerBuilder cManager = new DatabaseConfigManagerBuilder(_context);
            var cmList = cManager.GetUrls(pVenueID);
            if (cmList == null || cmList.Count <= 0)
                return null;
            var cmPath = cmList[0];
            if (string.IsNullOrEmpty(cmPath.ApiPath))
                return null;
            ICommunicationWrapper comm = _restClientFactory.Invoke(_httpClientFactory, cmPath.ApiPath, pVenueID);

            return new VenueWebserviceBuilder(_mapper, comm);
        }

        /// <summary>
        /// Gets all the types of rooms in the venue
        /// </summary>
        /// <returns>List of Venue Types</returns>
        [Route("GetVenueTypes")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<IList<string>> GetVenueTypes()
        {
            var venueTypes = await getWebService().GetVenueTypes();
            return venueTypes;
        }

        /// <summary>
        /// Gets all the Childtext references
        /// </summary>
        /// <returns>Childtext ref</returns>
        [Route("getChildTexts")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<ChildTexts> GetChildTexts()
        {
            var venueTypes = await getWebService().GetChildTexts();
            return venueTypes;
        }

        /// <summary>
        /// Gets all the Reservation text references
        /// </summary>
        /// <returns>reservation text ref</returns>
        [Route("getReservationTexts")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<ReservationTexts> GetReservationTexts()
        {
            var venueTypes = await getWebService().GetReservationTexts();
            return venueTypes;
        }

        /// <summary>
        /// Gets all Contact text reference
        /// </summary>
        /// <returns>Contact Text ref</returns>
        [Route("getContactTexts")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<ContactTexts> GetContactTexts()
        {
            var venueTypes = await getWebService().GetContactTexts();
            return venueTypes;
        }

        /// <summary>
        /// Get venue name. Venue name is retreived from VenueInfo table.
        /// </summary>
        /// <returns>Return venue name in databse</returns>
        [Route("GetVenueName")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<string> GetVenueName()
        {
            var venueName = await getWebService().GetVenueName();
            return venueName;
       }

        /// <summary>
        /// Load Automate entries for the venue. These are code that fire when a reservation is processed in SHD. 
        /// </summary>
        /// <returns></returns>
        [Route("LoadAutomateEntries")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<List<AutomateEntry>> LoadAutomateEntries()
        {
            var result = await getWebService().LoadAutomateEntries();
            return result;
        }

        /// <summary>
        /// Load the venue info for the currently connected venue
        /// </summary>
        /// <returns></returns>
        [Route("GetActiveVenue")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<SdlVenueInfoModel> GetActiveVenue()
        {
            var result = await getWebService().GetActiveVenue();
            return result;
        }

        /// <summary>
        /// Upadte venue serial on the active (currently connected) venue
        /// </summary>
        /// <param name="pSerial"></param>
        /// <returns></returns>
        [Route("UpdateSerial")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> UpdateSerial(string pSerial)
        {
            var result = await getWebService().UpdateSerial(pSerial);
            return result;
        }

        /// <summary>
        /// Installs a venue with VenueID and VenueName provided and a custom roomtype setup
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pVenueName"></param>
        /// <param name="pRoomTypes"></param>
        /// <returns></returns>
        [Route("InstallVenue")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<bool> InstallVenue(int pVenueID, string pVenueName, [FromBody] object pRoomTypes)
        {
            string result = await getWebService().InstallVenue(pVenueID, pVenueName, pRoomTypes);
            if (string.IsNullOrWhiteSpace(result))
                return false;

            return (new ApiUrlBuilder(_context, _mapper).SaveSigningKey(pVenueID, result, false)).Id == 1;
        }

        /// <summary>
        /// Verify venue as SM with SHIS
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pVerifiedBy"></param>
        /// <returns></returns>
        [Route("SHDVerify")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<bool> SHDVerify(int pVenueID, string pVerifiedBy)
        {
            var result = await getWebService().SHDVerify(pVenueID, pVerifiedBy);
            return result;
        }

        /// <summary>
        /// Gets venue information for the venue provided
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns>ActiveVenueInfo</returns>
        [Route("GetActiveVenueInfo")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<ActiveVenueInfoStruct> GetActiveVenueInfo(int pVenueID)
        {
            var result = await getWebService().GetActiveVenueInfo(pVenueID);
            return result;
        }

        /// <summary>
        /// Gets if a CRS is active or not
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns>Boolean</returns>
        [Route("CheckCRSActive")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> CheckCRSActive(int pVenueID)
        {
            var result = await getWebService().CheckCRSActive(pVenueID);
            return result;
        }

        /// <summary>
        /// Get deposit FeatureSwitch and Banktype for Venue
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        [Route("GetVenueDepositDetails")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<VenueDepositDetails> GetVenueDepositDetails(int pVenueID)
        {
            var result = await getWebService().GetVenueDepositDetails(pVenueID);
            return result;
        }

        /// <summary>
        /// Gets all information about this Venue
        /// </summary>
        /// <returns>Return SIDIS Venue information</returns>
        [Route("GetVenue")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<SdlVenueInfoModel> GetVenue()
        {
            var result = await getWebService().GetVenue();
            return result;
        }

        /// <summary>
        /// Gets a list of bank types 
        /// </summary>
        /// <param name="pActive"></param>
        /// <returns>List of LookupElements</returns>
        [Route("GetLookupBankAccountTypes")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<List<SdlLookupElement>> GetLookupBankAccountTypes(bool pActive)
        {
            var results = await getWebService().GetLookupBankAccountTypes(pActive);
            return results;
        }

        /// <summary>
        /// Get Zapper Currencies
        /// </summary>
        /// <returns>Return List of acceptable ZapperCurrencies available for converting to AUD</returns>
        [Route("GetZapperCurrencies")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<List<ComboStruct>> GetZapperCurrencies()
        {
            var results = await getWebService().GetZapperCurrencies();
            return results;
        }

        /// <summary>
        /// Load Auto Cancel Reservations for this venue
        /// </summary>
        /// <returns></returns>
        [Route("LoadAutoCancelReservationsData")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<AutoCancelReservationsModel> LoadAutoCancelReservationsData()
        {
            var results = await getWebService().LoadAutoCancelReservationsData();
            return results;
        }

        /// <summary>
        /// Share the contact database for this venue
        /// </summary>
        /// <returns></returns>
        [Route("ShareContactDataBase")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> ShareContactDataBase()
        {
            var results = await getWebService().ShareContactDataBase();
            return results;
        }

        /// <summary>
        /// Retrieve BDC-GR property scores
        /// </summary>
        /// <returns></returns>
        [Route("RetrieveBDCGRPropertyScores")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<ResponseStruct> RetrieveBDCGRPropertyScores()
        {
            var results = await getWebService().RetrieveBDCGRPropertyScores();
            return results;
        }

        /// <summary>
        /// Check SQl Connection
        /// </summary>
        /// <param name="pSharedDBName"></param>
        /// <returns></returns>
        [Route("CheckSQLConnection")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> CheckSQLConnection(string pSharedDBName)
        {
            var results = await getWebService().CheckSQLConnection(pSharedDBName);
            return results;
        }

        /// <summary>
        /// Return an IDIS user ID based on IDIS Access Token
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns>Return an IDIS user ID based on IDIS Access Token</returns>
        [Route("GetInterfaceUserID")]
        [HttpGet()]
        [ServiceKeyAuthorize()]
        public async Task<int> GetInterfaceUserID(int pVenueID)
        {
            var ctrl = getAnonWebService(pVenueID);
            if (ctrl == null)
                return -1;
            var results = await ctrl.GetInterfaceUserID();
            return results;
        }

        /// <summary>
        /// Check if Online Payments are activated for this Venue
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        [Route("IsActivatedForOnlinePayments")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> IsActivatedForOnlinePayments(int pVenueID)
        {
            var results = await getWebService().IsActivatedForOnlinePayments(pVenueID);
            return results;
        }

        /// <summary>
        /// Check if MOTO Payments are activated for this venue
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        [Route("IsActivatedForMotoPayments")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> IsActivatedForMotoPayments(int pVenueID)
        {
            var results = await getWebService().IsActivatedForMotoPayments(pVenueID);
            return results;
        }

        /// <summary>
        /// Check if this venue has Lordalia BPAY Gateway active (Door bank client ONLY);
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        [Route("IsLordaliaBpayClient")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> IsLordaliaBpayClient(string pVenueID)
        {
            var results = await getWebService().IsLordaliaBpayClient(pVenueID);
            return results;
        }

        /// <summary>
        /// Check if this venue has Direct Payment
        /// </summary>
        /// <returns></returns>
        [Route("ClientHasCED")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> ClientHasCED()
        {
            var results = await getWebService().ClientHasCED();
            return results;
        }

        /// <summary>
        /// Check if this venue has DOJO Payments Integration
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        [Route("IsDojoClient")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> IsDojoClient(string pVenueID)
        {
            var results = await getWebService().IsDojoClient(pVenueID);
            return results;
        }

        /// <summary>
        /// Return the Venue banking type for this venue
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        [Route("GetVenueBankingType")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<int> GetVenueBankingType(string pVenueID)
        {
            var results = await getWebService().GetVenueBankingType(pVenueID);
            return results;
        }

        /// <summary>
        /// Check if this venue has be setup as a Serial SIHD Client with Lordalia Centralise Booking Service
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        [Route("IsSHDVerified")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<bool> IsSHDVerified(int pVenueID)
        {
            var results = await getWebService().IsSHDVerified(pVenueID);
            return results;
        }

        /// <summary>
        /// Load all Venues in SDIS 3 DB
        /// </summary>
        /// <returns></returns>
        [Route("LoadAllVenues")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<List<SdlVenueInfoModel>> LoadAllVenues()
        {
            var results = await getWebService().LoadAllVenues();
            return results;
        }

        /// <summary>
        /// Get venue ID
        /// </summary>
        /// <returns>Return venue ID from database</returns>
        [Route("GetVenueID")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<int> GetVenueID()
        {
            int venueID = await getWebService().GetVenueID();
            return venueID;
        }

        [Route("GetProductTellExt")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<string> GetProductTellExt(int pProdID)
        {
            string telExt = await getWebService().GetProductTellExt(pProdID);
            return telExt;
        }

        /// <summary>
        /// Get failed and not processed txn scripts
        /// </summary>
        /// <returns></returns>
        [Route("GetUnprocessedAndErrorScripts")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<MessagesResponseStruct> GetUnprocessedAndErrorScripts()
        {
            var results = await getWebService().GetUnprocessedAndErrorScripts();
            return results;
        }

        /// <summary>
        /// Perform a database backup for the venue
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        [Route("DataBaseBackUp2")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<MessagesResponseStruct> DataBaseBackUp2(int pVenueID, bool pIsSymDSClient)
        {
            var results = await getWebService().DataBaseBackUp2(pVenueID, pIsSymDSClient);
            return results;
        }

        /// <summary>
        /// Gets how many rows SYM DS table has
        /// </summary>
        /// <returns></returns>
        [Route("GetReplicationSYMTableRows")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<int> GetReplicationSYMTableRows()
        {
            var results = await getWebService().GetReplicationSYMTableRows();
            return results;
        }
        /// <summary>
        /// Save Auto Cancel Reservations for this venue
        /// </summary>
        /// <param name="pAutoCancelReservationData"></param>
        /// <param name="pAutoCancelActivated"></param>
        /// <returns></returns>
        [Route("SaveAutoCancelReservationsData")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<AutoCancelReservationsModel> SaveAutoCancelReservationsData(AutoCancelReservationsModel pAutoCancelReservationData, bool pAutoCancelActivated)
        {
            var results = await getWebService().SaveAutoCancelReservationsData(pAutoCancelReservationData, pAutoCancelActivated);
            return results;
        }

        /// <summary>
        /// Save this running venue info
        /// </summary>
        /// <param name="pVenueInfo"></param>
        /// <returns></returns>
        [Route("SaveVenueInfo")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<SdlVenueInfoModel> SaveVenueInfo(SdlVenueInfoModel pVenueInfo)
        {
            var result = await getWebService().SaveVenueInfo(pVenueInfo);
            return result;
        }

        /// <summary>
        /// Save GOA text file reference
        /// </summary>
        /// <param name="pVenueGOAText"></param>
        /// <returns></returns>
        [Route("SaveVenueGOAText")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<bool> SaveVenueGOAText(VenueGOATextStruct pVenueGOAText)
        {
            var results = await getWebService().SaveVenueGOAText(pVenueGOAText);
            return results;
        }

        /// <summary>
        /// Save Automate Entries
        /// </summary>
        /// <param name="pAutomateEntries"></param>
        /// <returns></returns>
        [Route("SaveAutomateEntries")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<bool> SaveAutomateEntries(List<AutomateEntry> pAutomateEntries)
        {
            var result = await getWebService().SaveAutomateEntries(pAutomateEntries);
            return result;
        }

        /// <summary>
        /// Get images from the database that can be used for marketing on the web
        /// </summary>
        /// <returns></returns>
        [Route("LoadOnlineVenueImages")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<List<VenueImageStruct>> LoadOnlineVenueImages(List<int> pImgIDs)
        {
            var results = await getWebService().LoadOnlineVenueImages(pImgIDs);
            return results;
        }

        /// <summary>
        /// Save BLOBS to file and share on marketing image table
        /// </summary>
        /// <param name="pSavedImage"></param>
        /// <returns></returns>
        [Route("SaveWebVenueImages")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<int> SaveWebVenueImages(VenueImageSaveStruct pSavedImage)
        {
            var results = await getWebService().SaveWebVenueImages(pSavedImage);
            return results;
        }

        [Route("SaveVenueEnvironmentData")]
        [HttpPost()]
        public async Task<bool> SaveVenueEnvironmentData(VenueEnvironmentStruct pEnvStruct)
        {
            bool saved = false;
            try
            {
                IDatabaseConfigManagerBuilder cManager = new DatabaseConfigManagerBuilder(_context);
                var cmList = cManager.GetUrls(pEnvStruct.VenueID);
                if (cmList == null || cmList.Count <= 0)
                    throw new System.Exception("SaveVenueEnvironmentData urls invalid !");

                var cmPath = cmList[0];
                if (string.IsNullOrEmpty(cmPath.ApiPath))
                    throw new System.Exception("SaveVenueEnvironmentData ApiPath invalid !");

                ICommunicationWrapper comm = _restClientFactory.Invoke(_httpClientFactory, cmPath.ApiPath, pEnvStruct.VenueID);
                VenueWebserviceBuilder webService = new VenueWebserviceBuilder(_mapper, comm);
                if (webService == null)
                    throw new System.Exception("SaveVenueEnvironmentData webService invalid !");

                var result = await webService.SaveVenueEnvironmentData(pEnvStruct);
                saved = result;

            }
            catch
            {
                throw;
            }

            return saved;
        }

        [Route("UpdateVenueInfoPMS")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task UpdateVenueInfoPMS(bool pActivateSurveyInterface, bool pActivateMajesticInterface)
        {
            await getWebService().UpdateVenueInfoPMS(pActivateSurveyInterface, pActivateMajesticInterface);

        }

        [Route("ResetSurveyReservations")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task ResetSurveyReservations()
        {
            await getWebService().ResetSurveyReservations();
        }

        /// <summary>
        /// Save venue Info
        /// </summary>
        /// <param name="pVenueInfoModel">SdlVenueInfoModel</param>
        /// <returns></returns>
        [Route("SaveVenueInfoModel")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<SdlVenueInfoModel> SaveVenueInfoModel(SdlVenueInfoModel pVenueInfoModel)
        {
            var result = await getWebService().SaveVenueInfoModel(pVenueInfoModel);
            return result;
        }

        /// <summary>
        /// Upload Backup file from Server to Client website files
        /// </summary>
        /// <param name="pSource"></param>
        /// <param name="pFilename"></param>
        /// <returns></returns>
        [Route("UploadBackupFileFromServer")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task UploadBackupFileFromServer(string pSource, string pFilename)
        {
            await getWebService().UploadBackupFileFromServer(pSource, pFilename);
        }

        /// <summary>
        /// Update venue support details for current venue loaded
        /// </summary>
        /// <param name="pVenueInfo"></param>
        /// <param name="pVenueSupport"></param>
        /// <returns></returns>
        [Route("UpdateVenueSupport")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task UpdateVenueSupport(SdlVenueInfoModel pVenueInfo, string pVenueSupport)
        {
            await getWebService().UpdateVenueSupport(pVenueInfo, pVenueSupport);
        }

        /// <summary>
        /// Gets this venue Online website Theme City background image
        /// </summary>
        /// <returns></returns>
        [Route("GetVenueThemeBackgroundImage")]
        [HttpGet()]
        [LordaliaAuthorize()]
        public async Task<VenueThemeBackgroundImageStruct> GetVenueThemeBackgroundImage()
        {
            var results = await getWebService().GetVenueThemeBackgroundImage();
            return results;
        }

        /// <summary>
        /// Save Venue Theme Background City Image
        /// </summary>
        /// <param name="image"><seealso cref="VenueThemeBackgroundImageStruct"/></param>
        /// <returns></returns>
        [Route("SaveVenueThemeBackgroundImage")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<VenueThemeBackgroundImageStruct> SaveVenueThemeBackgroundImage(VenueThemeBackgroundImageStruct image)
        {
            var results = await getWebService().SaveVenueThemeBackgroundImage(image);
            return results;
        }


    }
}
