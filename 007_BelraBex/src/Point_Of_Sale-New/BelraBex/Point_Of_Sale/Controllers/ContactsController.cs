using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class ContactsController
    {
        #region + Staff Pos Account
        /// <summary>
        /// Returns the name surname  on a given contactID
        /// </summary>
        /// <param name="pContactID"></param>
        /// <returns></returns>
        public static async Task<string> GetPOSContactNameSurname(int pContactID)
        {
            return await SdlContact.GetNameSurname(pContactID, null, null);
        }

        #endregion
    }
}
