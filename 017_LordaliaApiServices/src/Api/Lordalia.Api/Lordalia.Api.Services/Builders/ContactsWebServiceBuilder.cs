/*
 * Acts as a client for a remote contact web API. Each public async method builds a relative
 * resource name, puts its scalar arguments into the query string or hands an object to the
 * communication wrapper with Method.Post, and returns whatever WebApiCall produces for the
 * requested type. The class holds no state beyond the two dependencies set in the constructor, so
 * its methods need no call order and do not affect one another. Most methods catch and rethrow
 * with a bare throw, which keeps the original exception and stack trace for the caller. Only
 * MarketingContactsAsExcel checks the result, and only UpdateContactRemarks URL-encodes a string
 * before putting it in the address.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Every method here sends one request through _restClient and awaits it. None of them caches,
    /// retries or combines results, so each call to a method makes one fresh round trip.
    /// </summary>
    public class ContactsWebServiceBuilder
    {
        /// <summary>
        /// Holds the mapper passed to the constructor for the life of the builder.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// The wrapper that carries out every request in this class. All the methods call its
        /// WebApiCall, either with a path and a method, or with a path, an object and a method.
        /// Replacing it, for example with a fake in a test, therefore changes the behaviour of the
        /// whole class.
        /// </summary>
        private ICommunicationWrapper _restClient;

        /// <summary>
        /// Stores both dependencies without checking them. A null restClient only shows up when a
        /// method first calls WebApiCall, and it then appears as a NullReferenceException.
        /// </summary>
        public ContactsWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// An int is written into the query as plain decimal text, so a pContactID of 42 gives
        /// GetContact?pContactID=42. The catch uses a bare throw, so the caller gets the wrapper's
        /// own exception, including its stack trace, exactly as if there were no try block.
        /// </summary>
        public async Task<SdlContactModel> GetContact(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlContactModel>($"GetContact?pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same request shape as GetContact, but the result is read as a ContactProfile rather than
        /// an SdlContactModel.
        /// </summary>
        public async Task<ContactProfile> GetContactProfile(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<ContactProfile>($"GetContactProfile?pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// The search filter goes to the wrapper as an object with Method.Post, and the query
        /// string is left empty. The result is a list of UndesirablesTable rows.
        /// </summary>
        public async Task<List<UndesirablesTable>> SearchUndesirablesTable(UndesirablesModel pParams)
        {
            try
            {
                return await _restClient.WebApiCall<List<UndesirablesTable>>($"SearchUndesirablesTable", pParams, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The method name and the resource name are spelled differently. The server only sees the
        /// string UndesirableMoreInfoLoad, so a rename must change that string and not just the
        /// method.
        /// </summary>
        public async Task<DisplayUndesirableMoreInfo> UndersirableMoreInfoLoad(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<DisplayUndesirableMoreInfo>($"UndesirableMoreInfoLoad?pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The result is read as a plain string, so whatever text WebApiCall produces for the
        /// response is what the caller receives.
        /// </summary>
        public async Task<string> GetContactEmail(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<string>($"GetContactEmail?pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the reservation list with Method.Post and gets back a list of ints, one per
        /// matching entry as the server decides. An empty input list is still sent.
        /// </summary>
        public async Task<List<int>> GetResersWithoutEmail(List<EmailDocResInfo> pReservations)
        {
            try
            {
                return await _restClient.WebApiCall<List<int>>($"GetResersWithoutEmail", pReservations, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Despite the method name, this asks for GetLookupRelationshipTypes, so callers of
        /// GetContactPostion receive the relationship-type lookup.
        /// </summary>
        public async Task<List<SdlLookupElement>> GetContactPostion()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlLookupElement>>("GetLookupRelationshipTypes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This method and the three lookup methods below take no arguments and differ only in the
        /// resource name. Each returns a list of SdlLookupElement for its own lookup.
        /// </summary>
        public async Task<List<SdlLookupElement>> GetLookupStatuses()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlLookupElement>>("GetLookupStatuses", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<SdlLookupElement>> GetLookupEthnicities()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlLookupElement>>("GetLookupEthnicities", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<SdlLookupElement>> GetLookupLanguages()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlLookupElement>>("GetLookupLanguages", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<SdlLookupElement>> GetLookupReligions()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlLookupElement>>("GetLookupReligions", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same contact-id query shape as GetContactEmail, so the result is again read as a plain
        /// string.
        /// </summary>
        public async Task<string> GetContactTitleSurname(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<string>($"GetContactTitleSurname?pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pTIN is a string placed into the query as given. A null pTIN therefore yields
        /// ValidateTaxPayer?pTIN= with an empty value.
        /// </summary>
        public async Task<SdlContactModel> ValidateTaxPayer(string pTIN)
        {
            try
            {
                return await _restClient.WebApiCall<SdlContactModel>($"ValidateTaxPayer?pTIN={pTIN}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET whose result is read as a list of SdlContactTypeModel.
        /// </summary>
        public async Task<List<SdlContactTypeModel>> LoadAllContactTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlContactTypeModel>>("LoadAllContactTypes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<CleanableContacts>> GetCleanableContacts()
        {
            try
            {
                return await _restClient.WebApiCall<List<CleanableContacts>>("GetCleanableContacts", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Both dates use the yyyy-MM-dd format, so the time of day is dropped. A start value at
        /// 23:59 sends only its calendar day, and the two parts of the string are joined with
        /// &amp;.
        /// </summary>
        public async Task<List<BirthdaysStruct>> GetBirthdays(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<BirthdaysStruct>>($"GetBirthdays?pStartDate={pStartDate:yyyy-MM-dd}" +
                                                                                          $"&pEndDate={pEndDate:yyyy-MM-dd}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Built the same way as GetBirthdays: two day-only dates in the query, with a list of
        /// AnniversariesStruct as the result.
        /// </summary>
        public async Task<List<AnniversariesStruct>> GetAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<AnniversariesStruct>>($"GetAnniversaries?pStartDate={pStartDate:yyyy-MM-dd}" +
                                                                                              $"&pEndDate={pEndDate:yyyy-MM-dd}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Both ids go into the query, joined by &amp;. The result type is the same
        /// DisplayUndesirableMoreInfo that UndersirableMoreInfoLoad returns.
        /// </summary>
        public async Task<DisplayUndesirableMoreInfo> GetOnlineContactBilkerInfo(int pContactID, int pContactVenueID)
        {
            try
            {
                return await _restClient.WebApiCall<DisplayUndesirableMoreInfo>($"GetOnlineContactBilkerInfo?pContactID={pContactID}" +
                                                                                $"&pContactVenueID={pContactVenueID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The contact goes to the wrapper as the posted object, while the user id travels in the
        /// query string. The int result is returned to the caller unchanged.
        /// </summary>
        public async Task<int> UploadContactBilkerInfo(SdlContactModel pContact, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<int>($"UploadContactBilkerInfo?pActiveUserID={pActiveUserID}", pContact, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the instance selections for one contact, with the contact id in the query.
        /// LoadInstanceValues reads the saved values back as a list of ints.
        /// </summary>
        public async Task<bool> SaveInstanceValues(int pContactID, SavedContactIntanceStruct pInstances)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveInstanceValues?pContactID={pContactID}", pInstances, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the bilker details with the row contact id in the query. The bool result is passed
        /// straight through.
        /// </summary>
        public async Task<bool> UploadSavedBilkerInfo(DisplayUndesirableMoreInfo pBilker, int pRowContactID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"UploadSavedBilkerInfo?pRowContactID={pRowContactID}", pBilker, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A single-id GET whose answer is read as a bool.
        /// </summary>
        public async Task<bool> ContactIsRedFlag(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"ContactIsRedFlag?pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The insert is requested with Method.Get, and the name is the only data, carried in the
        /// query string. The bool result is passed back as is.
        /// </summary>
        public async Task<bool> InsertClass(string pName)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"InsertClass?pName={pName}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses two query values, the name and then the class id, joined with &amp;.
        /// </summary>
        public async Task<bool> InsertInstance(string pName, int pClassID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"InsertInstance?pName={pName}&pClassID={pClassID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The class id comes first and the name second, which is the reverse of the InsertInstance
        /// order.
        /// </summary>
        public async Task<bool> Class_Rename(int pClassID, string pName)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"Class_Rename?pClassID={pClassID}&pName={pName}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the Class_Rename pattern, with an instance id in place of the class id.
        /// </summary>
        public async Task<bool> Instance_Rename(int pInstanceID, string pName)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"Instance_Rename?pInstanceID={pInstanceID}&pName={pName}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// bool.ToString() gives "True" or "False", so passing true sends pMulti=True, with a
        /// capital letter.
        /// </summary>
        public async Task<bool> Class_ChangeMulti(int pClassID, bool pMulti)
        {
            try
            {
                string lMulti = pMulti.ToString();
                return await _restClient.WebApiCall<bool>($"Class_ChangeMulti?pClassID={pClassID}&pMulti={lMulti}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A delete sent with Method.Get using only the class id.
        /// </summary>
        public async Task<bool> Class_Delete(int pClassID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"Class_Delete?pClassID={pClassID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A delete sent with Method.Get using only the instance id.
        /// </summary>
        public async Task<bool> Instance_Delete(int pInstanceID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"Instance_Delete?pInstanceID={pInstanceID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Three int values are joined into one query string. The user id is included alongside the
        /// contact and reservation ids.
        /// </summary>
        public async Task<bool> UpdatePreCheckInSentDate(int pContactID, int pReservationID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"UpdatePreCheckInSentDate?pContactID={pContactID}" +
                                                                             $"&pReservationID={pReservationID}" +
                                                                             $"&pActiveUserID={pActiveUserID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The contact is posted, with the reservation and user ids in the query. The result is
        /// read back as an SdlContactModel, so the caller gets the server's version of the contact
        /// rather than its own object.
        /// </summary>
        public async Task<SdlContactModel> SaveContact(SdlContactModel pContact, int pResID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlContactModel>($"SaveContact?pResID={pResID}&pActiveUserID={pActiveUserID}", pContact, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The date range is sent day-only (yyyy-MM-dd), the same way as in GetBirthdays.
        /// </summary>
        public async Task<List<GuestSurveyList>> GetGuestSurveysList(int pContactID, DateTime pFrom, DateTime pTo)
        {
            try
            {
                return await _restClient.WebApiCall<List<GuestSurveyList>>($"GetGuestSurveysList?pContactID={pContactID}" +
                                                                           $"&pFrom={pFrom:yyyy-MM-dd}" +
                                                                           $"&pTo={pTo:yyyy-MM-dd}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A single-id GET that returns the contact's reservation history as a list.
        /// </summary>
        public async Task<List<ContactResHistory>> GetContactReservationHistory(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ContactResHistory>>($"GetContactReservationHistory?pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Counterpart of SaveInstanceValues: returns the saved values for the contact as a list of
        /// ints.
        /// </summary>
        public async Task<List<int>> LoadInstanceValues(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<List<int>>($"LoadInstanceValues?pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET. LoadInstances then fetches the instances of one class by its id.
        /// </summary>
        public async Task<List<ProfileClass>> LoadProfileClasses()
        {
            try
            {
                return await _restClient.WebApiCall<List<ProfileClass>>($"LoadProfileClasses", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same MergableContacts row type as GetMergableContacts, so both lists can be
        /// shown with the same model.
        /// </summary>
        public async Task<List<MergableContacts>> GetDeletableContacts()
        {
            try
            {
                return await _restClient.WebApiCall<List<MergableContacts>>("GetDeletableContacts", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<MergableContacts>> GetMergableContacts()
        {
            try
            {
                return await _restClient.WebApiCall<List<MergableContacts>>("GetMergableContacts", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This method has no try block. An exception from WebApiCall still reaches the caller
        /// unchanged, exactly as it does through the catch-and-rethrow in the other methods. The id
        /// list is posted, and the main contact and user ids go in the query.
        /// </summary>
        public async Task<bool> MergeContactInfo(List<int> pContactIDs, int pMainContactID, int pActiveUserID)
        {
            return await _restClient.WebApiCall<bool>($"MergeContactInfo?pMainContactID={pMainContactID}" +
                                                      $"&pActiveUserID={pActiveUserID}", pContactIDs, Method.Post);
        }

        /// <summary>
        /// Like MergeContactInfo, this has no try block. The ids to delete are posted and the user
        /// id is sent in the query.
        /// </summary>
        public async Task<bool> DeleteDatabaseContacts(List<int> pContactIDs, int pActiveUserID)
        {
            return await _restClient.WebApiCall<bool>($"DeleteDatabaseContacts?pActiveUserID={pActiveUserID}", pContactIDs, Method.Post);
        }

        /// <summary>
        /// Returns the instances that belong to one class, selected by pClassID in the query.
        /// </summary>
        public async Task<List<ProfileInstance>> LoadInstances(int pClassID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProfileInstance>>($"LoadInstances?pClassID={pClassID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the reservation ids as the posted object and gets one PreCheckInGuestListStruct
        /// per entry, as the server returns them.
        /// </summary>
        public async Task<List<PreCheckInGuestListStruct>> GetPreCheckInContactsList(List<int> pResIDs)
        {
            try
            {
                return await _restClient.WebApiCall<List<PreCheckInGuestListStruct>>($"GetPreCheckInContactsList", pResIDs, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The old request text can hold spaces or symbols, so it is encoded before it goes into
        /// the query.
        /// </summary>
        public async Task<bool> UpdateContactRemarks(string pOldSpecReq, SdlContactModel pContact)
        {
            try
            {
                // HttpUtility.UrlEncode turns "a b&c" into "a+b%26c", so an & in the text cannot
                // split the query into extra parameters. For a null input it returns null, which
                // interpolates as empty text and sends pOldSpecReq= with no value.
                string ldOldnewReq = System.Web.HttpUtility.UrlEncode(pOldSpecReq);
                return await _restClient.WebApiCall<bool>($"UpdateContactRemarks?pOldSpecReq={ldOldnewReq}", pContact, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same single-id string query as GetContactTitleSurname, for a different resource.
        /// </summary>
        public async Task<string> GetContactNameSurname(int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<string>($"GetContactNameSurname?pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The search options are posted, and the result is a list of MarketingContact. That list
        /// can be passed on to MarketingContactsAsExcel.
        /// </summary>
        public async Task<List<MarketingContact>> MarketingContactsSearch(ContactsSearchOptions pSearchOptions)
        {
            try
            {
                return await _restClient.WebApiCall<List<MarketingContact>>($"MarketingContactsSearch", pSearchOptions, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The image is returned as a string, in whatever form WebApiCall produces for this
        /// resource.
        /// </summary>
        public async Task<string> LoadContactPhotoGraphImage(int pImageID)
        {
            try
            {
                return await _restClient.WebApiCall<string>($"LoadContactPhotoGraphImage?pImageID={pImageID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes an image by id with Method.Get and returns the server's bool answer.
        /// </summary>
        public async Task<bool> DeleteImage(int pImageID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"DeleteImage?pImageID={pImageID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the image data and returns the int that the server sends back.
        /// </summary>
        public async Task<int> SaveContactPhotographImage(VenueImageSaveStruct pSavedImage)
        {
            try
            {
                return await _restClient.WebApiCall<int>($"SaveContactPhotographImage", pSavedImage, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the survey object and passes the bool result through.
        /// </summary>
        public async Task<bool> AddSurvey(Survey pSurvey)
        {
            try 
            {
                return await _restClient.WebApiCall<bool>($"AddSurvey", pSurvey, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the contact list and expects the file contents as a byte array.
        /// </summary>
        public async Task<byte[]> MarketingContactsAsExcel(List<MarketingContact> pMarketingContacts)
        {
            try
            {
                var lFile = await _restClient.WebApiCall<byte[]>($"MarketingContactsAsExcel", pMarketingContacts, Method.Post);
                // A null or zero-length array is treated as a failure. The new Exception with the
                // message "File not found" passes through the catch below and reaches the caller,
                // so callers never receive an empty file.
                if (lFile == null || lFile.Length == 0)
                {
                    throw new Exception("File not found");
                }
                return lFile;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the calendar day of pDate is sent, because the time is dropped by the yyyy-MM-dd
        /// format.
        /// </summary>
        public async Task<List<APIInfo>> GetESPGuests(DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<APIInfo>>($"GetESPGuests?pDate={pDate:yyyy-MM-dd}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a single APIInfo as the search criteria and gets a list of the same type back.
        /// </summary>
        public async Task<List<APIInfo>> SearchESPGuests(APIInfo pAPIInfo)
        {
            try
            {
                return await _restClient.WebApiCall<List<APIInfo>>($"SearchESPGuests", pAPIInfo, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the whole list in one request and returns a single bool for all of it.
        /// </summary>
        public async Task<bool> SaveESPGuests(List<APIInfo> pInfoList)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveESPGuests", pInfoList, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Three ids are joined into the query string, the same set that LoadAttachments uses.
        /// </summary>
        public async Task<bool> AttachmentExist(int pResID, int pAccountID, int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"AttachmentExist?pResID={pResID}" +
                                                                           $"&pAccountID={pAccountID}" +
                                                                           $"&pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The wrapper is asked for a bool, but that value is discarded. Callers only learn whether
        /// the call finished or threw.
        /// </summary>
        public async Task SaveImage(SdlImageModel pImage)
        {
            try
            {
                await _restClient.WebApiCall<bool>($"SaveImage", pImage, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the search parameters and reads the answer as an SdlContactModel.
        /// </summary>
        public async Task<SdlContactModel> GuestExists(GuestExistsParams pParams)
        {
            try
            {
                return await _restClient.WebApiCall<SdlContactModel>($"GuestExists", pParams, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the same three ids as AttachmentExist, in the same order, but returns the
        /// attachment list itself.
        /// </summary>
        public async Task<List<SdlAttachmentModel>> LoadAttachments(int pResID, int pAccountID, int pContactID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlAttachmentModel>>($"LoadAttachments?pResID={pResID}" +
                                                                              $"&pAccountID={pAccountID}" +
                                                                              $"&pContactID={pContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The names go into the query as given, alongside the default contact id, and the answer
        /// is read as a bool.
        /// </summary>
        public async Task<bool> IsDefaultContact(string pFirstname, string pLastname, int pDefauiltContactID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"IsDefaultContact?pFirstname={pFirstname}" +
                                                                         $"&pLastname={pLastname}" +
                                                                         $"&pDefauiltContactID={pDefauiltContactID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The default contact id comes first, followed by the first and last search names as
        /// given. The result is a list of SearchFormResultData rows.
        /// </summary>
        public async Task<List<SearchFormResultData>> GetSearchFormResults(int pDefaultContactID, string pSearchFName, string pSearchLName)
        {
            try
            {
                return await _restClient.WebApiCall<List<SearchFormResultData>>($"GetSearchFormResults?pDefaultContactID={pDefaultContactID}" +
                                                                                $"&pSearchFName={pSearchFName}" +
                                                                                $"&pSearchLName={pSearchLName}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
