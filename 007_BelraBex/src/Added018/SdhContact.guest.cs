/*
 * Deletes a contact only after checking that it belongs to the given venue or to no venue, then
 * leaves the deletion itself to SdlContact.DeleteDatabaseContacts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public static partial class SdhContact
    {
        /// <summary>
        /// Deletes the venue's contact (SdlContact.DeleteDatabaseContacts: the contact and every row that names it, with
        /// the activity logged); a contact of another venue (SdContacts.VenueID) is left.
        /// </summary>
        public static async Task<bool> Delete(int pContactID, int pVenueID, int pActiveUserID)
        {
            if (pContactID <= 0)
                return false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // A contact with a null VenueID passes the check for any venue; the table name
                    // is resolved through SdlCache.GetSharedTableName.
                    DB.CreateCommand("SELECT COUNT(*) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID=@ContactID AND (VenueID IS NULL OR VenueID=@VenueID)");
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID);
                    DB.AddParameter("@VenueID", DbType.Int32, pVenueID);
                    object count = await DB.ExecuteScalar();
                    // No such contact, or a contact of another venue, returns false without
                    // deleting anything.
                    if (count == null || count == DBNull.Value || Convert.ToInt32(count) <= 0)
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Only the check's errors are wrapped here: the delete call below sits outside
                // this try, so its exceptions are not wrapped.
                throw new Exception("Could not delete the contact", ex);
            }
            return await SdlContact.DeleteDatabaseContacts(new List<int>() { pContactID }, pActiveUserID);
        }
    }
}
