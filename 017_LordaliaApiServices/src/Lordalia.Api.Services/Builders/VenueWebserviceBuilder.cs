/*
 * Wraps a remote venue web API. Each method builds a relative endpoint name, often with a query
 * string, and passes it to the injected ICommunicationWrapper. Most calls also name a RestSharp
 * HTTP method, and some pass a body; the generic argument sets the type the result is read as. The
 * class keeps no state beyond the two references set in the constructor, so the methods are
 * independent and can be called in any order. Query values are interpolated directly. Only some
 * string values go through Uri.EscapeDataString first. Each try/catch rethrows with a bare throw,
 * so callers get the original exception and stack trace.
 */
using AutoMapper;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
// using Message = Infrastructure.Common.Message; (no such namespace: nothing of it is used)

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Each method makes at most one wrapper call and awaits it. The two payment checks can return
    /// without making any call.
    /// </summary>
    public class VenueWebserviceBuilder
    {
        IMapper _mapper;
        /// <summary>
        /// Each request goes through this wrapper. The endpoint strings below are passed to it as
        /// built, without any base address added here.
        /// </summary>
        ICommunicationWrapper _restClient;
        /// <summary>
        /// Both references are stored as given, with no null check. A null wrapper therefore fails
        /// only when a method first uses it.
        /// </summary>
        public VenueWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<IList<string>> GetVenueTypes()
        {
            // The catch rethrows with a bare throw, so this try/catch does not change what the
            // caller sees. The same holds for the later try/catch blocks in this class.
            try
            {
                return await _restClient.WebApiCall<IList<string>>($"GetVenueTypes", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<SdlVenueInfoModel>> LoadAllVenues()
        {
            return await _restClient.WebApiCall<List<SdlVenueInfoModel>>($"LoadAllVenues", RestSharp.Method.Get);
        }
        public async Task<int> GetVenueID()
        {
            return await _restClient.WebApiCall<int>($"GetVenueID", RestSharp.Method.Get);
        }
        public async Task<bool> UpdateSerial(string pSerial)
        {
            // A null serial becomes an empty value, and reserved characters are percent-encoded.
            // For example, "a b&c" is sent as pSerial=a%20b%26c, so an ampersand in the value
            // cannot start a new parameter.
            return await _restClient.WebApiCall<bool>($"UpdateSerial?pSerial={Uri.EscapeDataString(pSerial ?? string.Empty)}", RestSharp.Method.Get);
        }
        public async Task<string> InstallVenue(int pVenueID, string pVenueName, object pRoomTypes)
        {
            // The ID and the escaped name go in the query string, and pRoomTypes is sent as the
            // POST body. For example, ID 7 with name "Hill Inn" gives
            // InstallVenue?pVenueID=7&pVenueName=Hill%20Inn.
            return await _restClient.WebApiCall<string>($"InstallVenue?pVenueID={pVenueID}&pVenueName={Uri.EscapeDataString(pVenueName ?? string.Empty)}", pRoomTypes, RestSharp.Method.Post);
        }
        public async Task<bool> SHDVerify(int pVenueID, string pVerifiedBy)
        {
            // This POST sends a null body, so all the data travels in the query string.
            return await _restClient.WebApiCall<bool>($"SHDVerify?pVenueID={pVenueID}&pVerifiedBy={Uri.EscapeDataString(pVerifiedBy ?? string.Empty)}", null, RestSharp.Method.Post);
        }
        public async Task<string> GetProductTellExt(int pProdID)
        {
            return await _restClient.WebApiCall<string>($"GetProductTellExt?pProdID={pProdID}", RestSharp.Method.Get);
        }
        public async Task<MessagesResponseStruct> GetUnprocessedAndErrorScripts()
        {
            return await _restClient.WebApiCall<MessagesResponseStruct>("GetUnprocessedAndErrorScripts", RestSharp.Method.Get);
        }
        public async Task<MessagesResponseStruct> DataBaseBackUp2(int pVenueID, bool pIsSymDSClient)
        {
            // A bool is interpolated in its ToString form, so pVenueID 5 with false gives
            // DataBaseBackUp2?pVenueID=5&pIsSymDSClient=False. The other bool parameters in this
            // class are formatted the same way.
            return await _restClient.WebApiCall<MessagesResponseStruct>($"DataBaseBackUp2?pVenueID={pVenueID}&pIsSymDSClient={pIsSymDSClient}", RestSharp.Method.Get);
        }
        public async Task<int> GetReplicationSYMTableRows()
        {
            return await _restClient.WebApiCall<int>("GetReplicationSYMTableRows", RestSharp.Method.Get);
        }
        public async Task<SdlVenueInfoModel> GetActiveVenue()
        {
            // The request goes to GetActiveVenueBase, not to an endpoint named after this method.
            return await _restClient.WebApiCall<SdlVenueInfoModel>($"GetActiveVenueBase", RestSharp.Method.Get);
        }
        public async Task<bool> CheckCRSActive(int pVenueID)
        {
            return await _restClient.WebApiCall<bool>($"CheckCRSActive?pVenueID={pVenueID}", RestSharp.Method.Get);
        }
        public async Task UpdateVenueInfoPMS(bool pActivateSurveyInterface, bool pActivateMajesticInterface)
        {
            try
            {
                // This uses the non-generic overload, so nothing is read back and the task just
                // completes. The catch only matches ApplicationException and rethrows it
                // unchanged; other exceptions pass straight through.
                await _restClient.WebApiCall($"UpdateVenueInfoPMS?pActivateSurveyInterface={pActivateSurveyInterface}&pActivateMajesticInterface={pActivateMajesticInterface}", RestSharp.Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }
        public async Task ResetSurveyReservations()
        {
            try
            {
                // This POST has no parameters and no body, so completion of the task is the only
                // result.
                await _restClient.WebApiCall($"ResetSurveyReservations", RestSharp.Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }
        public async Task<ChildTexts> GetChildTexts()
        {
            try
            {
                return await _restClient.WebApiCall<ChildTexts>($"GetChildTexts", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ReservationTexts> GetReservationTexts()
        {
            try
            {
                return await _restClient.WebApiCall<ReservationTexts>($"GetReservationTexts", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ContactTexts> GetContactTexts()
        {
            try
            {
                return await _restClient.WebApiCall<ContactTexts>($"GetContactTexts", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<string> GetVenueName()
        {
            try
            {
                return await _restClient.WebApiCall<string>($"GetVenueName", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<AutomateEntry>> LoadAutomateEntries()
        {
            try
            {
                return await _restClient.WebApiCall<List<AutomateEntry>>($"LoadAutomateEntries", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ActiveVenueInfoStruct> GetActiveVenueInfo(int pVenueID)
        {
            try
            {
                // The ID is an int and is written as digits with no escaping; for example, 3 gives
                // GetActiveVenueInfo?pVenueID=3.
                return await _restClient.WebApiCall<ActiveVenueInfoStruct>($"GetActiveVenueInfo?pVenueID={pVenueID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<VenueDepositDetails> GetVenueDepositDetails(int pVenueID)
        {
            try
            {
                return await _restClient.WebApiCall<VenueDepositDetails>($"GetVenueDepositDetails?pVenueID={pVenueID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<SdlVenueInfoModel> GetVenue()
        {
            try
            {
                return await _restClient.WebApiCall<SdlVenueInfoModel>($"GetVenue", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<SdlLookupElement>> GetLookupBankAccountTypes(bool pActive)
        {
            try
            {
                // The flag is written as True or False, for example
                // GetLookupBankAccountTypes?pActive=True.
                return await _restClient.WebApiCall<List<SdlLookupElement>>($"GetLookupBankAccountTypes?pActive={pActive}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<ComboStruct>> GetZapperCurrencies()
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>($"GetZapperCurrencies", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<AutoCancelReservationsModel> LoadAutoCancelReservationsData()
        {
            try
            {
                return await _restClient.WebApiCall<AutoCancelReservationsModel>($"LoadAutoCancelReservationsData", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<int> GetInterfaceUserID()
        {
            try
            {
                return await _restClient.WebApiCall<int>($"GetInterfaceUserID", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<AutoCancelReservationsModel> SaveAutoCancelReservationsData(AutoCancelReservationsModel pAutoCancelReservationData, bool pAutoCancelActivated)
        {
            try
            {
                // The activation flag goes in the query string and the model goes in the POST
                // body. The model returned is the one read from the response, not the argument
                // passed in.
                return await _restClient.WebApiCall<AutoCancelReservationsModel>($"SaveAutoCancelReservationsData?pAutoCancelActivated={pAutoCancelActivated}", pAutoCancelReservationData, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<SdlVenueInfoModel> SaveVenueInfo(SdlVenueInfoModel pVenueInfo)
        {
            try
            {
                // This posts pVenueInfo as the body and returns the model carried by the response.
                return await _restClient.WebApiCall<SdlVenueInfoModel>($"SaveVenueInfo", pVenueInfo, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> SaveVenueGOAText(VenueGOATextStruct pVenueGOAText)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveVenueGOAText", pVenueGOAText, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> SaveAutomateEntries(List<AutomateEntry> pAutomateEntries)
        {
            try
            {
                // The whole list is posted as a single body. The bool returned is whatever the
                // response deserializes to.
                return await _restClient.WebApiCall<bool>($"SaveAutomateEntries", pAutomateEntries, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<SdlVenueInfoModel> SaveVenueInfoModel(SdlVenueInfoModel pVenueInfoModel)
        {
            try
            {
                return await _restClient.WebApiCall<SdlVenueInfoModel>($"SaveVenueInfoModel", pVenueInfoModel, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> ShareContactDataBase()
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"ShareContactDataBase", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ResponseStruct> RetrieveBDCGRPropertyScores()
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>("RetrieveBDCGRPropertyScores", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> CheckSQLConnection(string pSharedDBName)
        {
            try
            {
                // The name is concatenated straight after pSharedDBName=. A null name yields an
                // empty value, because string concatenation treats null as empty.
                return await _restClient.WebApiCall<bool>("CheckSQLConnection?pSharedDBName=" + pSharedDBName, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<VenueImageStruct>> LoadOnlineVenueImages(List<int> pImgIDs)
        {
            try
            {
                // The image IDs travel as the POST body, not in the query string.
                return await _restClient.WebApiCall<List<VenueImageStruct>>($"LoadOnlineVenueImages", pImgIDs, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<int> SaveWebVenueImages(VenueImageSaveStruct pSavedImage)
        {
            try
            {
                return await _restClient.WebApiCall<int>($"SaveWebVenueImages", pSavedImage, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> IsActivatedForOnlinePayments(int pVenueID)
        {
            try
            {
                // A non-positive ID returns false without any request; for example, 0 or -1 give
                // false. An ID of 12 queries IsActivatedForOnlinePayments?pVenueID=12.
                if (pVenueID <= 0)
                    return false;
                return await _restClient.WebApiCall<bool>($"IsActivatedForOnlinePayments?pVenueID={pVenueID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> IsActivatedForMotoPayments(int pVenueID)
        {
            try
            {
                // This has the same guard as the online-payment check: an ID of zero or below
                // answers false without making a request.
                if (pVenueID <= 0)
                    return false;
                return await _restClient.WebApiCall<bool>($"IsActivatedForMotoPayments?pVenueID={pVenueID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> SaveVenueEnvironmentData(VenueEnvironmentStruct pEnvStruct)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SaveVenueEnvironmentData", pEnvStruct, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> IsLordaliaBpayClient(string pVenueID)
        {
            // Here pVenueID is a string and is inserted as given. A null value produces an empty
            // parameter, because interpolation renders null as empty.
            return await _restClient.WebApiCall<bool>($"IsLordaliaBpayClient?pVenueID={pVenueID}", RestSharp.Method.Get);
        }
        public async Task<bool> ClientHasCED()
        {
            return await _restClient.WebApiCall<bool>($"ClientHasCED", RestSharp.Method.Get);
        }
        public async Task<bool> IsDojoClient(string pVenueID)
        {
            return await _restClient.WebApiCall<bool>($"IsDojoClient?pVenueID={pVenueID}", RestSharp.Method.Get);
        }
        public async Task<int> GetVenueBankingType(string pVenueID)
        {
            return await _restClient.WebApiCall<int>($"GetVenueBankingType?pVenueID={pVenueID}", RestSharp.Method.Get);
        }
        public async Task<bool> IsSHDVerified(int pVenueID)
        {
            return await _restClient.WebApiCall<bool>($"IsSHDVerified?pVenueID={pVenueID}", RestSharp.Method.Get);
        }
        public async Task UploadBackupFileFromServer(string pSource, string pFilename)
        {
            try
            {
                // Both values go into the query string as given, and the POST body is null.
                await _restClient.WebApiCall($"UploadBackupFileFromServer?pSource={pSource}&pFilename={pFilename}", null, RestSharp.Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }
        public async Task UpdateVenueSupport(SdlVenueInfoModel pVenueInfo, string pVenueSupport)
        {
            try
            {
                // This uses the overload that takes no Method argument, so the HTTP method is
                // whatever the wrapper uses for that overload. pVenueInfo is passed as the data.
                await _restClient.WebApiCall($"UpdateVenueSupport?pVenueSupport={pVenueSupport}", pVenueInfo);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<VenueTheme> GetVenueTheme()
        {
            try
            {
                // The theme is requested with POST and no body, whereas the background-image read
                // below uses GET.
                return await _restClient.WebApiCall<VenueTheme>($"GetVenueTheme", RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<VenueThemeBackgroundImageStruct> GetVenueThemeBackgroundImage()
        {
            try
            {
                return await _restClient.WebApiCall<VenueThemeBackgroundImageStruct>("GetVenueThemeBackgroundImage", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<VenueThemeBackgroundImageStruct> SaveVenueThemeBackgroundImage(VenueThemeBackgroundImageStruct image)
        {
            try
            {
                // This posts the image struct and returns the struct read from the response.
                return await _restClient.WebApiCall<VenueThemeBackgroundImageStruct>($"SaveVenueThemeBackgroundImage", image, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
