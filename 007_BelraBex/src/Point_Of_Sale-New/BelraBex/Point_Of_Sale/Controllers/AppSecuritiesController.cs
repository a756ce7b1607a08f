/*
 * Supplies user security data to the POS. The sync path returns every user's app-security values
 * from SdhUserSecurity. UserPOSAppSecurityExist answers whether one user holds one app-security
 * right. A super user found in the cached user list passes without a database query. Every other
 * user, including one missing from the cache, needs a matching row in SxUserAppSecurity.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class AppSecuritiesController
    {
        #region - Sync 
        public async Task<List<UserAppSecurityInfo>> GetDataAsync()
        {
            try
            {
                return await SdhUserSecurity.GetAllUsersSecurityValues();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not get app security data async", ex);
                throw new Exception("Could not get app security data async", ex);
            }
        }
        #endregion
        
        /// <summary>
        /// Checks if the selected user has Pos access
        /// </summary>
        /// <param name="pActiveUserID"></param>
        /// <param name="pAppSecurityID"></param>
        /// <returns></returns>
        public static async Task<bool> UserPOSAppSecurityExist(int pActiveUserID,int pAppSecurityID)
        {
            SdlUserModel user = SdlCache.Users.Find((SdlUserModel U) => U.UserID == pActiveUserID);
            if (user != null && user.IsSuperUser)
            {
                return true;
            }
            // Both IDs are integers, so the condition is built by concatenation and checked with
            // DBUtils.Exists.
            string condition = " WHERE UserID=" + pActiveUserID.ToString() + " AND AppSecuretyID=" + pAppSecurityID.ToString();
            return await DBUtils.Exists("SxUserAppSecurity", condition, null, null, null);
        }
    }
}
