/*
 * Exposes contact-related HTTP endpoints under the contacts route and forwards each one to a
 * ContactsWebServiceBuilder, returning whatever that builder produces. Every action first calls
 * getWebService. That helper looks up the current session venue's API path through
 * DatabaseConfigManagerBuilder and the injected data factory. It then asks the injected factory
 * delegate for a communicator bound to that path and venue, and wraps it with the mapper in a
 * fresh builder. No builder or communicator is kept between requests; the only state the actions
 * share is the injected services held in fields. Beyond URL-encoding names in the profile class
 * and instance actions and wrapping the Excel export in a file response, the actions add no logic
 * of their own.
 */
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models;
// using Lordalia.Api.Services.Models.Web_Service_Inputs;
using Infrastructure.Common.Models;
// using Infrastructure.Common.Models.Custom_Models; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Controllers.WebServices.Contacts
{
  /// <summary>
  /// With [ApiController], complex parameters such as models and lists are bound from the request
  /// body, and simple ones such as int, string, bool and DateTime from the query string. For
  /// example, SaveContact reads pContact from the body and pResID and pActiveUserID from the query.
  /// Each action's route is appended to the class route, so GetContact answers at
  /// contacts/GetContact. Every action carries [LordaliaAuthorize].
  /// </summary>
  [ApiController]
  [Route("contacts")]
  public class ContactsController : _BaseController
  {

    #region  Setup


    /// <summary>
    /// Handed to every ContactsWebServiceBuilder so the builder can map between the models it
    /// receives and returns.
    /// </summary>
    private IMapper _mapper;
    /// <summary>
    /// Delegate that builds a communicator from the HTTP client factory, a venue's API path and the
    /// venue ID. getWebService calls it once per request, so every action gets a communicator for
    /// the venue of the current session.
    /// </summary>
    private Func<IHttpClientFactory, string, int, Lordalia.Api.Services.Communication.ICommunicationWrapper> _restClientFactory;
    /// <summary>
    /// Only passed through to _restClientFactory; the controller never creates HTTP clients itself.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;


    /// <summary>
    /// Given to DatabaseConfigManagerBuilder in getWebService to read the venue's configured URLs.
    /// </summary>
    private IDataFactory _context;
    /// <summary>
    /// All four dependencies come from dependency injection and are only stored here; nothing is
    /// contacted until an action runs.
    /// </summary>
    public ContactsController(
            IMapper mapper, Func<IHttpClientFactory, string, int, Lordalia.Api.Services.Communication.ICommunicationWrapper> restClientFactory
          , IHttpClientFactory httpClientFactory, IDataFactory context
        )
    {
      _mapper = mapper;
      _restClientFactory = restClientFactory;
      _httpClientFactory = httpClientFactory;

      _context = context;
    }

    #endregion


    /// <summary>
    /// Called at the start of every action and builds a new builder each time, so nothing is cached
    /// between requests. Because the venue comes from Session.SessionLordaliaVenueID, two requests
    /// from different venues reach different API paths even though they go through the same
    /// controller code.
    /// </summary>
    private Lordalia.Api.Services.Builders.ContactsWebServiceBuilder getWebService()
    {

      // Get a web service for this database
      var DBConfigWebServiceBuilder = new DatabaseConfigManagerBuilder(_context);
      // Only the first entry returned by GetUrls is used, so the call relies on at least one URL
      // being configured for the session venue. Its ApiPath becomes the base the communicator
      // talks to.
      var DBConfig = DBConfigWebServiceBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];

      // Get a communicator
      var comm = _restClientFactory(_httpClientFactory, DBConfig.ApiPath, Session.SessionLordaliaVenueID);

      
      // The builder performs the actual remote calls; every action below delegates to one method
      // of it with its arguments unchanged, apart from the exceptions noted on those actions.
      return new ContactsWebServiceBuilder(_mapper, comm);
    }

    // Get Contacts //
    #region Get Contacts

    [Route("GetContact")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<SdlContactModel> GetContact(int pContactID)
    {
      var w = getWebService();

      // The builder's result is returned as is, and ASP.NET Core serializes it into the response
      // body. The other actions follow the same pattern.
      var result = await w.GetContact(pContactID);

      return result;


    }
    
    [Route("GetContactEmail")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<string> GetContactEmail(int pContactID)
    {
      var w = getWebService();

      var result = await w.GetContactEmail(pContactID);

      return result;

    }

    /// <summary>
    /// The route spells the name as the method does, so clients call contacts/GetResersWithoutEmail
    /// with the reservation list in the body.
    /// </summary>
    [Route("GetResersWithoutEmail")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<int>> GetResersWithoutEmail(List<EmailDocResInfo> pReservations)
    {
      var w = getWebService();

      var result = await w.GetResersWithoutEmail(pReservations);

      return result;


    }

    [Route("SearchUndesirablesTable")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<UndesirablesTable>> SearchUndesirablesTable(UndesirablesModel pParams)
    {
      var w = getWebService();

      var result = await w.SearchUndesirablesTable(pParams);

      return result;

    }

    /// <summary>
    /// Clients use the route name UndesirableMoreInfoLoad, while the method and the builder call
    /// use the spelling UndersirableMoreInfoLoad; renaming the method does not change the URL, but
    /// changing the route string does.
    /// </summary>
    [Route("UndesirableMoreInfoLoad")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<DisplayUndesirableMoreInfo> UndersirableMoreInfoLoad(int pContactID)
    {
      var w = getWebService();

      var result = await w.UndersirableMoreInfoLoad(pContactID);

      return result;

    }

    /// <summary>
    /// The route path and the method name differ: clients reach GetContactPostion through
    /// contacts/GetLookupRelationshipTypes.
    /// </summary>
    [Route("GetLookupRelationshipTypes")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<IList<SdlLookupElement>> GetContactPostion()
    {
      var w = getWebService();

      var result = await w.GetContactPostion();

      return result;

    }

    [Route("GetLookupReligions")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<IList<SdlLookupElement>> GetLookupReligions()
    {
      var w = getWebService();

      var result = await w.GetLookupReligions();

      return result;

    }

    [Route("GetLookupEthnicities")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<IList<SdlLookupElement>> GetLookupEthnicities()
    {
      var w = getWebService();

      var result = await w.GetLookupEthnicities();

      return result;

    }

    [Route("GetLookupStatuses")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<IList<SdlLookupElement>> GetLookupStatuses()
    {
      var w = getWebService();

      var result = await w.GetLookupStatuses();

      return result;

    }

    [Route("GetLookupLanguages")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<IList<SdlLookupElement>> GetLookupLanguages()
    {
      var w = getWebService();

      var result = await w.GetLookupLanguages();

      return result;

    }
    
    [Route("GetContactTitleSurname")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<string> GetContactTitleSurname(int pContactID)
    {
      var w = getWebService();

      var result = await w.GetContactTitleSurname(pContactID);

      return result;

    }

    /// <summary>
    /// The tax identifier is passed on exactly as received from the query string, without the
    /// encoding the class and instance actions apply.
    /// </summary>
    [Route("ValidateTaxPayer")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<SdlContactModel> ValidateTaxPayer(string pTIN)
    {
      var w = getWebService();

      var result = await w.ValidateTaxPayer(pTIN);

      return result;

    }
    
    [Route("LoadAllContactTypes")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<SdlContactTypeModel>> LoadAllContactTypes()
    {
      var w = getWebService();

      var result = await w.LoadAllContactTypes();

      return result;

    }

    /// <summary>
    /// Both dates are simple types and so are read from the query string; the range is forwarded
    /// without checking that pStartDate precedes pEndDate.
    /// </summary>
    [Route("GetBirthdays")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<BirthdaysStruct>> GetBirthdays(DateTime pStartDate, DateTime pEndDate)
    {
      var w = getWebService();

      var result = await w.GetBirthdays(pStartDate, pEndDate);

      return result;

    }

    [Route("GetCleanableContacts")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<CleanableContacts>> GetCleanableContacts()
    {
      var w = getWebService();

      var result = await w.GetCleanableContacts();

      return result;

    }

    [Route("GetAnniversaries")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<AnniversariesStruct>> GetAnniversaries(DateTime pStartDate, DateTime pEndDate)
    {
      var w = getWebService();

      var result = await w.GetAnniversaries(pStartDate, pEndDate);

      return result;
    }

    [Route("GetOnlineContactBilkerInfo")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<DisplayUndesirableMoreInfo> GetOnlineContactBilkerInfo(int pContactID, int pContactVenueID)
    {
      var w = getWebService();

      var result = await w.GetOnlineContactBilkerInfo(pContactID, pContactVenueID);

      return result;

    }

    /// <summary>
    /// pContact comes from the body and pActiveUserID from the query; the int returned is whatever
    /// the builder's upload call produces.
    /// </summary>
    [Route("UploadContactBilkerInfo")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<int> UploadContactBilkerInfo(SdlContactModel pContact, int pActiveUserID)
    {
      var w = getWebService();

      var result = await w.UploadContactBilkerInfo(pContact, pActiveUserID);

      return result;

    }

    /// <summary>
    /// pInstances is a struct and so is treated as complex and read from the body, while pContactID
    /// comes from the query.
    /// </summary>
    [Route("SaveInstanceValues")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> SaveInstanceValues(int pContactID, SavedContactIntanceStruct pInstances)
    {
      var w = getWebService();

      var result = await w.SaveInstanceValues(pContactID, pInstances);

      return result;
    }

    [Route("UploadSavedBilkerInfo")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> UploadSavedBilkerInfo(DisplayUndesirableMoreInfo pBilker, int pRowContactID)
    {
      var w = getWebService();

      var result = await w.UploadSavedBilkerInfo(pBilker, pRowContactID);

      return result;
    }

    [Route("UpdateContactRemarks")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> UpdateContactRemarks(SdlContactModel pContact, string pOldSpecReq)
    {
      var w = getWebService();

      // The builder takes its arguments in the opposite order to this action, old special request
      // first and contact second; keep this order if either signature changes.
      var result = await w.UpdateContactRemarks(pOldSpecReq, pContact);

      return result;

    }


    /// <summary>
    /// The reservation IDs arrive as a JSON array in the body, since List&lt;int&gt; is a complex
    /// type for binding purposes.
    /// </summary>
    [Route("GetPreCheckInContactsList")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<PreCheckInGuestListStruct>> GetPreCheckInContactsList(List<int> pResIDs)
    {
      var w = getWebService();

      var result = await w.GetPreCheckInContactsList(pResIDs);

      return result;
    }

    [Route("GetGuestSurveysList")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<GuestSurveyList>> GetGuestSurveysList(int pContactID, DateTime pFrom, DateTime pTo)
    {
      var w = getWebService();

      var result = await w.GetGuestSurveysList(pContactID, pFrom, pTo);

      return result;

    }

    [Route("GetContactReservationHistory")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<ContactResHistory>> GetContactReservationHistory(int pContactID)
    {

      var w = getWebService();

      var result = await w.GetContactReservationHistory(pContactID);

      return result;

    }

    [Route("LoadInstanceValues")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<int>> LoadInstanceValues(int pContactID)
    {
      var w = getWebService();

      var result = await w.LoadInstanceValues(pContactID);

      return result;
    }

    [Route("LoadInstances")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<ProfileInstance>> LoadInstances(int pClassID)
    {
      var w = getWebService();

      var result = await w.LoadInstances(pClassID);

      return result;

    }

    [Route("LoadProfileClasses")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<ProfileClass>> LoadProfileClasses()
    {
      var w = getWebService();

      var result = await w.LoadProfileClasses();

      return result;
      

    }

    [Route("GetDeletableContacts")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<MergableContacts>> GetDeletableContacts()
    {
      var w = getWebService();

      var result = await w.GetDeletableContacts();

      return result;

    }

    [Route("GetMergableContacts")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<MergableContacts>> GetMergableContacts()
    {

      var w = getWebService();

      var result = await w.GetMergableContacts();

      return result;

    }

    /// <summary>
    /// pContactIDs is bound from the body and pMainContactID and pActiveUserID from the query, so a
    /// caller must send the ID list as the body and the other two as query parameters.
    /// </summary>
    [Route("MergeContactInfo")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> MergeContactInfo(List<int> pContactIDs, int pMainContactID, int pActiveUserID)
    {

      var w = getWebService();

      var result = await w.MergeContactInfo(pContactIDs, pMainContactID, pActiveUserID);

      return result;

    }

    [Route("DeleteDatabaseContacts")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> DeleteDatabaseContacts(List<int> pContactIDs, int pActiveUserID)
    {
      var w = getWebService();

      var result = await w.DeleteDatabaseContacts(pContactIDs, pActiveUserID);

      return result;

    }

    /// <summary>
    /// The route is GetContactIsRedFlag while the method is ContactIsRedFlag; clients depend only
    /// on the route string.
    /// </summary>
    [Route("GetContactIsRedFlag")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> ContactIsRedFlag(int pContactID)
    {

      var w = getWebService();

      var result = await w.ContactIsRedFlag(pContactID);

      return result;

    }


    /// <summary>
    /// Declared as GET, so all three IDs arrive in the query string even though the builder call is
    /// an update.
    /// </summary>
    [Route("UpdatePreCheckInSentDate")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> UpdatePreCheckInSentDate(int pContactID, int pReservationID, int pActiveUserID)
    {
      var w = getWebService();

      var result = await w.UpdatePreCheckInSentDate(pContactID, pReservationID, pActiveUserID);

      return result;

    }

    /// <summary>
    /// InsertClass, InsertInstance, Class_Rename and Instance_Rename URL-encode the name before
    /// handing it to the builder, so the builder receives encoded text. For example, a name of Gold
    /// Tier reaches it as Gold+Tier, because HttpUtility.UrlEncode turns spaces into plus signs.
    /// </summary>
    [Route("InsertClass")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> InsertClass(string pName)
    {
      var w = getWebService();

      var result = await w.InsertClass(System.Web.HttpUtility.UrlEncode(pName));

      return result;
    }

    [Route("InsertInstance")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> InsertInstance(string pName, int pClassID)
    {
      var w = getWebService();

      // Only the name is encoded; pClassID is passed as the bound integer.
      var result = await w.InsertInstance(System.Web.HttpUtility.UrlEncode(pName), pClassID);

      return result;
    }

    [Route("Class_Rename")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> Class_Rename(int pClassID, string pName)
    {
      var w = getWebService();

      // The same encoding as InsertClass is applied to the new name, and none is applied to
      // pClassID.
      var result = await w.Class_Rename(pClassID, System.Web.HttpUtility.UrlEncode(pName));

      return result;
    }

    [Route("Instance_Rename")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> Instance_Rename(int pInstanceID, string pName)
    {
      var w = getWebService();

      var result = await w.Instance_Rename(pInstanceID, System.Web.HttpUtility.UrlEncode(pName));

      return result;
    }

    [Route("Class_ChangeMulti")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> Class_ChangeMulti(int pClassID, bool pMulti)
    {
      var w = getWebService();

      var result = await w.Class_ChangeMulti(pClassID, pMulti);

      return result;
    }

    [Route("Class_Delete")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> Class_Delete(int pClassID)
    {
      var w = getWebService();

      var result = await w.Class_Delete(pClassID);

      return result;
    }

    [Route("Instance_Delete")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> Instance_Delete(int pInstanceID)
    {
      var w = getWebService();

      var result = await w.Instance_Delete(pInstanceID);

      return result;
    }

    [Route("GetContactNameSurname")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<string> GetContactNameSurname(int pContactID)
    {
      var w = getWebService();

      var result = await w.GetContactNameSurname(pContactID);

      return result;

    }

    [Route("LoadContactPhotoGraphImage")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<string> LoadContactPhotoGraphImage(int pImageID)
    {
      var w = getWebService();

      var result = await w.LoadContactPhotoGraphImage(pImageID);

      return result;
    }

    [Route("DeleteImage")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> DeleteImage(int pImageID)
    {
      var w = getWebService();

      var result = await w.DeleteImage(pImageID);

      return result;
    }

    [Route("GetContactProfile")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<ContactProfile> GetContactProfile(int pContactID)
    {
      var w = getWebService();

      var result = await w.GetContactProfile(pContactID);

      return result;

    }

    [Route("GetESPGuests")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<APIInfo>> GetESPGuests(DateTime pDate)
    {
      var w = getWebService();

      var result = await w.GetESPGuests(pDate);

      return result;

    }

    [Route("AttachmentExist")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> AttachmentExist(int pResID, int pAccountID, int pContactID)
    {
      var w = getWebService();

      var result = await w.AttachmentExist(pResID, pAccountID, pContactID);

      return result;


    }

    /// <summary>
    /// Unlike the class and instance actions, the first and last names here are forwarded without
    /// URL-encoding.
    /// </summary>
    [Route("IsDefaultContact")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<bool> IsDefaultContact(string pFirstname, string pLastname, int pDefauiltContactID)
    {
      var w = getWebService();

      var result = await w.IsDefaultContact(pFirstname, pLastname, pDefauiltContactID);

      return result;

    }

    [Route("LoadAttachments")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<SdlAttachmentModel>> LoadAttachments(int pResID, int pAccountID, int pContactID)
    {
      var w = getWebService();

      var result = await w.LoadAttachments(pResID, pAccountID, pContactID);

      return result;

    }

    /// <summary>
    /// The search names are forwarded without encoding, together with the default contact ID the
    /// builder is given to work with.
    /// </summary>
    [Route("GetSearchFormResults")]
    [HttpGet]
    [LordaliaAuthorize()]
    public async Task<List<SearchFormResultData>> GetSearchFormResults(int pDefaultContactID, string pSearchFName, string pSearchLName)
    {

      var w = getWebService();

      var result = await w.GetSearchFormResults(pDefaultContactID, pSearchFName, pSearchLName);

      return result;
    }

    #endregion

    #region Save Contact

    /// <summary>
    /// pContact comes from the body and the reservation and user IDs from the query; the builder's
    /// returned contact model is sent back to the caller.
    /// </summary>
    [Route("saveContact")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<SdlContactModel> SaveContact(SdlContactModel pContact, int pResID, int pActiveUserID)
    {
      var w = getWebService();

      var result = await w.SaveContact(pContact,  pResID,  pActiveUserID);

      return result;
    }

    #endregion

    #region Marketing Contacts

    [Route("MarketingContactsSearch")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<MarketingContact>> MarketingContactsSearch(ContactsSearchOptions pSearchOptions)
    {
      var w = getWebService();

      var result = await w.MarketingContactsSearch(pSearchOptions);

      return result;
    }

    /// <summary>
    /// The contacts to export arrive in the body. The builder turns them into file contents and the
    /// action wraps them in a file result.
    /// </summary>
    [Route("MarketingContactsAsExcel")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<IActionResult> MarketingContactsAsExcel(List<MarketingContact> pMarketingContacts)
    {
      var w = getWebService();
      var fileContents = await w.MarketingContactsAsExcel(pMarketingContacts);

      // The response is typed as legacy Excel, and the download name is the literal text FileName,
      // with no extension, whatever the contents are.
      return File(fileContents, "application/vnd.ms-excel", "FileName");
    }

    #endregion

    #region Save Data

    [Route("SaveContactPhotographImage")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<int> SaveContactPhotographImage(VenueImageSaveStruct pSavedImage)
    {
      var w = getWebService();

      var result = await w.SaveContactPhotographImage(pSavedImage);

      return result;

    }

    [Route("SaveImage")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task SaveImage(SdlImageModel pImage)
    {
      var w = getWebService();

      // No value is returned, so a successful call produces an empty response once the builder's
      // task completes.
      await w.SaveImage(pImage);
      
    }

    [Route("AddSurvey")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> AddSurvey(Survey pSurvey)
    {
      var w = getWebService();

      var result = await w.AddSurvey(pSurvey);

      return result;

    }

    [Route("SearchESPGuests")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<List<APIInfo>> SearchESPGuests(APIInfo pAPIInfo)
    {
      var w = getWebService();

      var result = await w.SearchESPGuests(pAPIInfo);

      return result;

    }

    /// <summary>
    /// The whole list is handed to the builder in a single call, and the bool it returns is the
    /// only result the caller sees.
    /// </summary>
    [Route("SaveESPGuests")]
    [HttpPost]
    [LordaliaAuthorize()]
    public async Task<bool> SaveESPGuests(List<APIInfo> pInfoList)
    {
      var w = getWebService();

      var result = await w.SaveESPGuests(pInfoList);

      return result;
    }

    #endregion

      /// <summary>
      /// The search parameters come from the body, and the contact model the builder returns is
      /// passed straight back.
      /// </summary>
      [Route("GuestExists")]
      [HttpPost]
      [LordaliaAuthorize()]
    public async Task<SdlContactModel> GuestExists(GuestExistsParams pParams)
    {
      var w = getWebService();

      var result = await w.GuestExists(pParams);

      return result;
      }

  }
}
