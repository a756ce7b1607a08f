/*
 * Moves undesirable-guest ("bilker") records between the local contact store and the PMS2WEB web
 * API. GetOnlineContactBilkerInfo downloads a record for a contact and venue and maps it into a
 * display model, keeping each photo both as the raw object and as a front-end string.
 * UploadSavedBilkerInfo reverses that mapping and posts the display model back.
 * UploadContactBilkerInfo first saves a contact locally as red-flagged, then flattens it into an
 * OnlineContactModel and posts it. Both uploads read the server reply as an object array whose
 * first element is a success flag and whose second is the new ID.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Wrapper;

namespace BelraBex
{
    /// <summary>
    /// Holds no state; every method is static and builds its own CommunicationWrapper for each
    /// call.
    /// </summary>
    public class SdhBilkers
    {
        /// <summary>
        /// Sends the contact ID and venue ID as query-string values on a GET request and copies the
        /// returned OnlineBilkerModel field by field into a new display model.
        /// </summary>
        public static async Task<DisplayUndesirableMoreInfo> GetOnlineContactBilkerInfo(int pContactID, int pContactVenueID)
        {
            var returnInfo = new DisplayUndesirableMoreInfo();

            CommunicationWrapper pms2WebAPI = new CommunicationWrapper(APIs.PMS2WEB);

            OnlineBilkerModel b = await pms2WebAPI.GetAsync<OnlineBilkerModel>
                ("/SdlBilker/DownloadBilkerInfo2?pContactID=" + pContactID + "&pVenueID=" + pContactVenueID);

           returnInfo.Alias1 = b.Alias1;
            returnInfo.Alias2 = b.Alias2;
            returnInfo.Alias3 = b.Alias3;
            returnInfo.Alias4 = b.Alias4;
            returnInfo.Alias5 = b.Alias5;
            returnInfo.Alias5 = b.Alias5;
            returnInfo.BilkerID = b.BilkerID;
            // The server's Row_ContactID becomes the display model's ContactID, and
            // UploadSavedBilkerInfo sends it back under the same server name.
            returnInfo.ContactID = b.Row_ContactID;
            returnInfo.VenueID = b.VenueID;
            returnInfo.CaseNumber = b.CaseNumber;
            returnInfo.Offence = b.Offence;
            returnInfo.FirstName = b.FirstName;
            returnInfo.LastName = b.LastName;
            returnInfo.IDNumber = b.IDNumber;
            returnInfo.PassPortNumber = b.PassPortNumber;
            returnInfo.VenueName = b.VenueName;
            returnInfo.DateCreated = b.DateCreated;
            returnInfo.Category = b.Category;
            returnInfo.Photo1BackEnd = b.Photo1;
            returnInfo.Photo2BackEnd = b.Photo2;
            // Photo1FrontEnd and Photo2FrontEnd are the string form that UploadSavedBilkerInfo
            // turns back into photos with Base64StringToBitmap.
            returnInfo.Photo1FrontEnd = b.Photo1.ToBase64String();
            returnInfo.Photo2FrontEnd = b.Photo2.ToBase64String();
            // The Changed flags only record whether the server sent a photo: true when the
            // back-end photo is non-null, false otherwise.
            if (returnInfo.Photo1BackEnd != null)
            {
                returnInfo.Photo1FrontEndChanged = true;
            }
            else
            {
                returnInfo.Photo1FrontEndChanged = false;
            }

            if (returnInfo.Photo2BackEnd != null)
            {
                returnInfo.Photo2FrontEndChanged = true;
            }
            else
            {
                returnInfo.Photo2FrontEndChanged = false;
            }

            return returnInfo;
        }
        /// <summary>
        /// Returns the server-assigned ID on success, or -1 when the local save does not report
        /// Saved or the server reports failure. Any exception is logged and rethrown rather than
        /// turned into -1.
        /// </summary>
        public static async Task<int> UploadContactBilkerInfo(SdlContactModel pContact, int pActiveUserID)
        {
            int returnID = -1;
            try
            {
                var contact = new OnlineContactModel();

                // The flag is set before the save, so the stored contact is marked and the same
                // value reaches IsBlackListed further down.
                pContact.RedFlag = true;

                // The model returned by Save replaces the caller's reference, and its Saved
                // property decides whether anything is uploaded at all.
                pContact = await SdlContact.Save(pContact, pActiveUserID);

                if (pContact.Saved)
                {


                    if (pContact.AnniversaryKnown)
                    {
                        // The cast only runs when the Known flag is true. Unknown dates are sent
                        // as SqlDateTime.MinValue, the earliest value a SQL Server datetime column
                        // accepts, instead of a null.
                        contact.AnniversaryDate = (DateTime)pContact.Anniversary;
                    }
                    else
                    {
                        contact.AnniversaryDate = SqlDateTime.MinValue.Value;
                    }

                    if (pContact.BirthDateKnown)
                    {
                        contact.BirthDate = (DateTime)pContact.Birthdate;
                    }
                    else
                    {
                        contact.BirthDate = SqlDateTime.MinValue.Value;
                    }

                    contact.CarReg = pContact.CarRegistration1;
                    contact.Cell = pContact.TelNumberCell;
                    contact.CompanyID = pContact.AccountID;
                    contact.ContactID = pContact.ContactID;
                    contact.Email = pContact.EmailAddress;
                    contact.FirstName = pContact.Firstname;
                    contact.LastName = pContact.Lastname;
                    contact.SpecialRequirements = pContact.Comment;
                    contact.TellHome = pContact.TelNumberHome;
                    contact.TellWork = pContact.TelNumberWork;
                    // Title and Position are sent as text looked up from the cached lookup lists
                    // by ID, not as the IDs themselves.
                    contact.Title = SdlLookupList.Search(pContact.TitleID, SdlCache.LuLookupTitles.List);
                    contact.Position = SdlLookupList.Search(pContact.RelationshipTypeID, 
                        SdlCache.LuLookupRelationshipTypes.List);
                    contact.CCardCVVCode = pContact.CCardCVVCode;
                    contact.CCardExpMonth = pContact.CCardExpMonth;
                    contact.CCardExpYear = pContact.CCardExpYear;
                    contact.CCardHolderName = pContact.CCardHolderName;
                    contact.CCardNumber = pContact.CCardNumber;

                    // Maps card type IDs 0 to 5 to names, so 2 becomes "VISA" and 5 becomes an
                    // empty string. Any other ID leaves CCardType at whatever the new
                    // OnlineContactModel holds by default.
                    if (pContact.CCardTypeID == 0)
                    {
                        contact.CCardType = "Unknown";
                    }
                    if (pContact.CCardTypeID == 1)
                    {
                        contact.CCardType = "MASTERCARD";
                    }
                    if (pContact.CCardTypeID == 2)
                    {
                        contact.CCardType = "VISA";
                    }
                    if (pContact.CCardTypeID == 3)
                    {
                        contact.CCardType = "AMERICAN EXPRESS";
                    }
                    if (pContact.CCardTypeID == 4)
                    {
                        contact.CCardType = "DINERS";
                    }
                    if (pContact.CCardTypeID == 5)
                    {
                        contact.CCardType = "";
                    }


                    contact.Address = pContact.AddressPostalAddress;
                    contact.AddressCity = pContact.AddressPostalCity;
                    contact.AddressCode = pContact.AddressPostalCode;
                    // The numeric country ID is turned into a country string, resolved to a
                    // country object, and only its Name is sent. Nationality below follows the
                    // same path using CountryID.
                    contact.AddressCountry = SdlCountry.CountryGet(SdlCountry.GetCountryString(pContact.AddressPostalCntryID)).Name;

                    contact.IdentityNumber = pContact.IDNo;
                    contact.PassPortNumber = pContact.PassportNo;
                    contact.UserText1 = SdlContactText1.GetContactText1Name(pContact.ContactText1ID);
                    contact.UserText2 = SdlContactText2.GetContactText2Name(pContact.ContactText2ID);
                    contact.Nationality = SdlCountry.CountryGet(SdlCountry.GetCountryString(pContact.CountryID)).Name;

                    contact.IsBlackListed = pContact.RedFlag;
                    contact.VenueID = pContact.VenueID;
                    contact.IsCRSContact = pContact.IsCRSContact;

                    CommunicationWrapper pms2WebAPI = new CommunicationWrapper(APIs.PMS2WEB);

                    // Expects an array whose element 0 casts to bool and whose element 1 converts
                    // to an int ID. For example, a reply of [true, 57] makes the method return 57.
                    object[] result = await pms2WebAPI.PostAsync<object[]>("/SdlContact/UploadContactInfo", contact);

                    if ((bool)result[0])
                    {
                        returnID = Convert.ToInt32(result[1]);
                        return returnID;
                    }
                    else
                    {
                        return returnID;
                    }
                }
                else
                {
                    return returnID;
                }


            }
            catch (Exception ex)
            {
                // Logs the failure against the active venue from the cache, then rethrows with the
                // original stack trace so the caller still sees the exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.FAILURE, string.Empty, ex);
                throw;

            }

        }
        /// <summary>
        /// Builds an OnlineBilkerModel from the display model. VenueID comes from the cached active
        /// venue, not from the input, and Row_ContactID comes from the separate pRowContactID
        /// argument.
        /// </summary>
        public static async Task<bool> UploadSavedBilkerInfo(DisplayUndesirableMoreInfo pUndesirableInfo, int pRowContactID)
        {
            var pBilker = new OnlineBilkerModel
            {
                BilkerID = pUndesirableInfo.BilkerID,
                CaseNumber = pUndesirableInfo.CaseNumber,
                Offence = pUndesirableInfo.Offence,
                FirstName = pUndesirableInfo.FirstName,
                LastName = pUndesirableInfo.LastName,
                IDNumber = pUndesirableInfo.IDNumber,
                PassPortNumber = pUndesirableInfo.PassPortNumber,
                VenueName = pUndesirableInfo.VenueName,
                Alias1 = pUndesirableInfo.Alias1,
                Alias2 = pUndesirableInfo.Alias2,
                Alias3 = pUndesirableInfo.Alias3,
                Alias4 = pUndesirableInfo.Alias4,
                Alias5 = pUndesirableInfo.Alias5,
                Category = pUndesirableInfo.Category,
                Row_ContactID = pRowContactID,
                VenueID = SdlCache.ActiveVenue.VenueID,
                Photo1 = pUndesirableInfo.Photo1FrontEnd.Base64StringToBitmap(),
                Photo2 = pUndesirableInfo.Photo2FrontEnd.Base64StringToBitmap()
            };
            if (pBilker != null)
            {
                // An empty front-end string means no photo, so the converted value is replaced
                // with null before the post.
                if (pUndesirableInfo.Photo1FrontEnd == "")
                {
                    pBilker.Photo1 = null;
                }

                if (pUndesirableInfo.Photo2FrontEnd == "")
                {
                    pBilker.Photo2 = null;
                }
            }

            CommunicationWrapper pms2WebAPI = new CommunicationWrapper(APIs.PMS2WEB);

            object[] result = await pms2WebAPI.PostAsync<object[]>("/SdlBilker/UploadBilkerInfo1", pBilker);

            // Uses the same reply convention as the contact upload, with element 0 as success and
            // element 1 as the ID.
            if ((bool)result[0])
            {
                // Only the local pBilker receives the new ID. pUndesirableInfo keeps its previous
                // BilkerID, and the caller learns only success or failure.
                pBilker.BilkerID = Convert.ToInt32(result[1]);

                return true;

            }
            else
            {
                return false;
            }
        }


    }
}
