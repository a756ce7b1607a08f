using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The guest questionnaires (surveys) a contact was sent and answered through their link: SdSurveys' rows of the
    /// contact (Link, the results and scores).
    /// </summary>
    public partial class SdhGuestQuestionnaireLinkModel
    {
        /// <summary>
        /// Deletes the contact's questionnaires (SdSurveys).
        /// </summary>
        public static async Task<bool> DeleteByContactID(int pContactID)
        {
            if (pContactID <= 0)
                return false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("DELETE FROM SdSurveys WHERE ContactID=@ContactID");
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete the guest's questionnaires", ex);
            }
        }
    }
}
