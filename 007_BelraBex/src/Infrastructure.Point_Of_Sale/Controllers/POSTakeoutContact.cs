/*
 * Reads and writes the contact details attached to a takeout point-of-sale tab. GetTakeOutContact
 * runs one query that joins the contact table to titles. It finds the contact either through an
 * online order or directly by ID, and maps the first row into a POSTakeoutContactModel.
 * SaveTakeOutContact copies the edited fields onto the stored contact and saves it, then points
 * the tab at that contact and saves the tab; tabs tied to an online order are left unchanged. Both
 * methods log any failure and rethrow it wrapped in a new exception.
 */
using System;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class TakeoutContactController
    {
        public static async Task<POSTakeoutContactModel> GetTakeOutContact(int pContactID, int pOnlineOrderID)
        {
            // This model is returned as is when no row matches, so callers get an empty model
            // rather than null.
            var takeoutContact = new POSTakeoutContactModel();
            try
            {
                var lSql = " SELECT C.ContactID,T.TitleID,C.Firstname,C.Lastname,C.TelNumberCell,C.EmailAddress,C.PersonalAuth FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) " +
                           " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) ON T.TitleID=C.TitleID WHERE C.ContactID=";
                // A positive online order ID wins over pContactID. Order 42 appends a subquery
                // that picks that order's ContactID, while order 0 with contact 15 ends the query
                // in C.ContactID=15.
                if (pOnlineOrderID > 0)
                {
                    lSql += "(SELECT OnlineOrders.ContactID FROM OnlineOrders WITH (NOLOCK) WHERE OnlineOrders.OrderID = " + pOnlineOrderID + ")";
                }
                else
                {
                    lSql = lSql + pContactID;
                }
                using (var lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand(lSql, null);
                    lDb.SetCommandTimeout(0);
                    using (var sqlDta = await lDb.ExecuteReader(true))
                    {
                        // fieldID walks the column indexes 0 to 6 in the same order as the SELECT
                        // list, so adding or reordering columns there needs matching changes
                        // below.
                        var fieldID = 0;
                        if (await sqlDta.ReadAsync())
                        {
                            takeoutContact = new POSTakeoutContactModel
                            {
                                ContactID = await lDb.SQLGetId(sqlDta, fieldID),
                                TitleID = await lDb.SQLGetId(sqlDta, ++fieldID),
                                FirstName = await lDb.SQLGetString(sqlDta, ++fieldID),
                                LastName = await lDb.SQLGetString(sqlDta, ++fieldID),
                                CellNo = await lDb.SQLGetString(sqlDta, ++fieldID),
                                Email = await lDb.SQLGetString(sqlDta, ++fieldID),
                                PersonalAuth = await lDb.SQLGetBoolean(sqlDta, ++fieldID)
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Application_Error, "Could not load POS takeout contact: ", ex);
                throw new Exception("Could not load POS takeout contact", ex);
            }
            return takeoutContact;
        }

        public static async Task<bool> SaveTakeOutContact(int pPosTabID, int pActiveUserID, POSTakeoutContactModel pContact)
        {
            var isSaved = false;
            try
            {
                var lPosTab = await SdhPosTab.Load(pPosTabID);
                // Tabs linked to an online order are not edited here; the method returns false
                // before it touches the contact.
                if (lPosTab.OnlineOrderID > 0) return false;
                var lContact = await SdlContact.Load(pContact.ContactID, null, null);
                lContact.TitleID = pContact.TitleID;
                lContact.Firstname = pContact.FirstName;
                lContact.Lastname = pContact.LastName;
                lContact.TelNumberCell = pContact.CellNo;
                lContact.EmailAddress = pContact.Email;
                // PersonalAuth and GuestConsent both receive the incoming PersonalAuth value.
                lContact.PersonalAuth = lContact.GuestConsent = pContact.PersonalAuth;
                lContact = await SdlContact.Save(lContact, pActiveUserID);
                isSaved = lContact.Saved;

                if (lPosTab.OnlineOrderID <= 0)
                {
                    lPosTab.ContactID = lContact.ContactID;
                    lPosTab = await SdhPosTab.Save(lPosTab, null, null);
                    // This overwrites the contact's save result, so the returned value reflects
                    // the tab save.
                    isSaved = lPosTab.Saved;
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Application_Error, "Could not save POS takeout contact: ", ex);
                throw new Exception("Could not save POS takeout contact", ex);
            }
            return isSaved;
        }

    }
}
