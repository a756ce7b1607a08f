/*
 * Searches a remote admin service for people on an undesirables list and loads the full record of
 * one of them. SearchUndesirablesTable checks the internet connection, resolves the nationality,
 * sends one URL-encoded query and maps each returned record to a table row. It reports failures as
 * a single row that carries an error Response rather than throwing. UndesirableMoreInfoLoad makes
 * two requests with the same contact id, one for the listing record and one for the contact. It
 * merges the names and identity numbers from the contact with the aliases, offence and photos from
 * the listing, and it throws a wrapped exception on failure.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
//using Infrastructure.Common.LoyaltyAssistance.Enums;
//using Infrastructure.Common.LoyaltyAssistance.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Wrapper;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public class SearchUndesirables
    {
        /// <summary>
        /// The result is never null. It is empty when the service returns null or no matches. When
        /// offline, or when any step throws, it holds one row with only a failed Response, so
        /// callers must check a row's Response before using its fields. Rows mapped before an
        /// exception stay in the list, and the error row is appended after them.
        /// </summary>
        public static async Task<List<Infrastructure.Common.Structs.UndesirablesTable>> SearchUndesirablesTable(Infrastructure.Common.Structs.UndesirablesModel pParams)
        {
            var tableContent = new List<Infrastructure.Common.Structs.UndesirablesTable>();
            try
            {
                // The connection check runs before the nationality lookup and any request, so
                // nothing is queried while offline.
                if (Utils.IsConnectedToInternet()) //check internet connection
                {
                    // tableResponse starts as failed and turns to success when the first record is
                    // mapped. Because each row copies it afterwards, every row in a non-empty
                    // result reports Success = true with an empty ErrorMsg.
                    var tableResponse = new Infrastructure.Common.Structs.ResponseTypeModel() { Success = false };
                    //convert NationalityName to Nationality to be able to query result
                    //do a web request here
                    var mNat = SdlCountry.CountryGet(pParams.NationalityName);
                    // This overwrites the caller's NationalityName with the name from the country
                    // lookup, and the query sends that value. The change stays visible on pParams
                    // after the call returns.
                    pParams.NationalityName = mNat.Name;

                    // Each value is URL-encoded so that characters such as '&', '=' or spaces
                    // cannot split or change the query. For example, "Smith & Co" is sent as
                    // "Smith+%26+Co". A null field encodes to null and is interpolated as an empty
                    // parameter value.
                    var bilkerList = await new CommunicationWrapper(APIs.Admin2).GetAsync<Infrastructure.Common.PMS2WEB.Models.OnlineBilkerModel[]>("/GarletorBilker/SearchBilkers?" +
                        $"pFirstName={System.Web.HttpUtility.UrlEncode(pParams.Firstname)}" +
                        $"&pLastName={System.Web.HttpUtility.UrlEncode(pParams.Lastname)}" +
                        $"&pIDNumber={System.Web.HttpUtility.UrlEncode(pParams.IdentityNo)}" +
                        $"&pPassportNumber={System.Web.HttpUtility.UrlEncode(pParams.PassportNo)}" +
                        $"&pNationality={System.Web.HttpUtility.UrlEncode(pParams.NationalityName)}" +
                        $"&pOffenceDescription={System.Web.HttpUtility.UrlEncode(pParams.OffenceDescription)}" +
                        $"&pCategory={System.Web.HttpUtility.UrlEncode(pParams.OffensiveCatName)}" +
                        $"&pCaseNumber={System.Web.HttpUtility.UrlEncode(pParams.CaseNumber)}");

                    // A null response gives an empty list with no error row, the same result as a
                    // search with no matches.
                    if (bilkerList != null)
                    {
                        foreach (var undesir in bilkerList)
                        {
                            // The DateCreated value is formatted with the current culture's short
                            // date pattern. Tag carries the record's Row_ContactID, the id that
                            // UndesirableMoreInfoLoad takes.
                            var tableRow = new Infrastructure.Common.Structs.UndesirablesTable()
                            {
                                Name = undesir.FirstName,
                                Surname = undesir.LastName,
                                Alias1 = undesir.Alias1,
                                Alias2 = undesir.Alias2,
                                Alias3 = undesir.Alias3,
                                Alias4 = undesir.Alias4,
                                Alias5 = undesir.Alias5,
                                Category = undesir.Category,
                                Offence = undesir.Offence,
                                VenueReporting = undesir.VenueName,
                                DateReported = undesir.DateCreated.ToShortDateString(),
                                CaseNumber = undesir.CaseNumber,
                                Tag = undesir.Row_ContactID
                            };
                            tableResponse.Success = true;
                            tableRow.Response = new Infrastructure.Common.Structs.ResponseTypeModel { ErrorMsg = "", Success = tableResponse.Success };
                            tableContent.Add(tableRow);
                        }
                    }
                }
                else tableContent.Add(new Infrastructure.Common.Structs.UndesirablesTable()
                {
                    Response = new Infrastructure.Common.Structs.ResponseTypeModel() { Success = false, ErrorMsg = $"The server computer must be connected to the internet to use this functionality" },
                });
            }
            catch { tableContent.Add(new Infrastructure.Common.Structs.UndesirablesTable() { Response = new Infrastructure.Common.Structs.ResponseTypeModel() { Success = false, ErrorMsg = $"Error communicating to server. If the problem persists, please contact Lordalia support" } }); }
            return tableContent;
        }

        /// <summary>
        /// this function is used to load the detailed information and photos of one undesirable
        /// </summary>
        /// <param name="pContactID">the contact id of the undesirable</param>
        /// <returns>the details, or an empty model when nothing was found</returns>
        public static async Task<Infrastructure.Common.Structs.DisplayUndesirableMoreInfo> UndesirableMoreInfoLoad(int pContactID)
        {
            // Any failure, including from either request, is rethrown as a new Exception. Its
            // message holds the full text of the original, and the original is kept as the inner
            // exception.
            try
            {
                // The listing record is fetched first. If it is null, an empty model is returned
                // and the contact request is never made.
                var mBilker = await new CommunicationWrapper(APIs.Admin2).GetAsync<Infrastructure.Common.PMS2WEB.Models.OnlineBilkerModel>($"/GarletorBilker/DownloadBilkerInfo?pRow_ContactID={pContactID.ToString()}");
                if (mBilker == null) return new Infrastructure.Common.Structs.DisplayUndesirableMoreInfo();

                // The contact is loaded with the same id. Its null name, nationality and identity
                // fields become empty strings, while the fields copied from the listing record
                // below keep nulls as they are.
                var GarletorCompany = await new CommunicationWrapper(APIs.Admin2).GetAsync<Infrastructure.Common.PMS2WEB.Models.OnlineContactModel>($"/GarletorContact/LoadContact?P_Row_ContactID={pContactID.ToString()}");
                var model = new Infrastructure.Common.Structs.DisplayUndesirableMoreInfo()
                {
                    FirstName = GarletorCompany.FirstName ?? "",
                    LastName = GarletorCompany.LastName ?? "",
                    Nationality = GarletorCompany.Nationality ?? "",
                    IDNumber = GarletorCompany.IdentityNumber ?? "",
                    PassPortNumber = GarletorCompany.PassPortNumber ?? "",
                };

                if (mBilker.Photo1 != null)
                {
                    // Each photo becomes a base64 data URI with an image/bmp type so the front end
                    // can use it directly as an image source. The Changed flag is set only when
                    // that photo exists.
                    model.Photo1FrontEnd = mBilker.Photo1 == null ? "" : mBilker.Photo1.ToBase64String();
                    model.Photo1FrontEnd = string.IsNullOrEmpty(model.Photo1FrontEnd) ? "" : $"data:image/bmp;base64,{ model.Photo1FrontEnd}";
                    model.Photo1FrontEndChanged = true;
                }

                if (mBilker.Photo2 != null)
                {
                    model.Photo2FrontEnd = mBilker.Photo2 == null ? "" : mBilker.Photo2.ToBase64String();
                    model.Photo2FrontEnd = string.IsNullOrEmpty(model.Photo2FrontEnd) ? "" : $"data:image/bmp;base64,{ model.Photo2FrontEnd}";
                    model.Photo2FrontEndChanged = true;
                }

                model.Alias1 = mBilker.Alias1;
                model.Alias2 = mBilker.Alias2;
                model.Alias3 = mBilker.Alias3;
                model.Alias4 = mBilker.Alias4;
                model.Alias5 = mBilker.Alias5;
                model.CaseNumber = mBilker.CaseNumber;
                model.Category = mBilker.Category;
                model.Offence = mBilker.Offence;
                model.BilkerID = mBilker.BilkerID;

                return model;
            }
            catch (Exception e) { throw new Exception("Error communicating to server. If the problem persists, please contact Lordalia support. \r\n\r\n" + e?.ToString(), e); }
        }
    }
}
