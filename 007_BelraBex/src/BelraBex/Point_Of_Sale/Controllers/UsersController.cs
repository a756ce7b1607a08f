using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    ///<summary> Control class for returning users
    /// </summary>
    public class UsersController
    {
        ///<summary> Method to return the users for this venue
        /// </summary>
        public async Task<List<SdlUserModel>> GetDataAsync()
        {
            List<SdlUserModel> SdlUsers = new List<SdlUserModel>();

            try
            {
                SdlUsers = await Task.Run(() => { return LoadAll(false).ToList(); });
            }
            catch(Exception E)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.System, "Could not get users data async: ", E, false);
                throw new Exception("Could not get users data async", E);
            }

            return SdlUsers;
        }

        ///<summary> Load all the users with appropriate app auth
        /// </summary>
        public static List<SdlUserModel> LoadAll(bool pActiveOnly)
        {
            List<SdlUserModel> Users = new List<SdlUserModel>();

            if (pActiveOnly)
            {
                Users = SdlCache.Users.Where(U => U.IsActive).ToList();
            }
            else
            {
                Users = SdlCache.Users;  
            }

            Users = Users.Where(U => U.IsActive && string.Compare(U.LoginPassword, "CRS") != 0 &&
                                     (U.AuthApps & AuthorisationApplications.POS) != 0).ToList();

            return Users.ToList();
        }

        ///<summary> Return a user from the in memory table
        /// </summary>
        public static SdlUserModel GetUser(int pUserID)
        {
            return SdlCache.Users.FirstOrDefault(U => U.UserID == pUserID);
        }


        ///<summary>  Return if the user is the pos admin. Superusers are also admins
        /// </summary>
        public static async Task<bool> IsPosAdmin(int pUserID)
        {
            if ((await SdlUser.Load(pUserID)).IsSuperUser) return true;                 
            if (await SdhUserSecurity.UserMayExecute(pUserID, 1000)) return true;     // Is the user a member of the pos admin group? 

            return false;
     
        }

        ///<summary> Method to update the float for a user
        /// </summary>
        public static async Task<bool> UpdateUserFloat(decimal pFloatAmount, int pUserID)
        {
            bool Updated = false;

            if (pFloatAmount <= 0 || pUserID <= 0)
            {
                return Updated;
            }

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {                   
                    string CommandString = $"UPDATE SdUsers SET FloatAmount ={pFloatAmount.ToString(CultureInfo.InvariantCulture)} " +
                                            $"WHERE UserID ={pUserID.ToString()}";                 
             
                    DB.CreateCommand(CommandString);

                    if (await DB.ExecuteNonQuery() > 0)
                    {
                        Updated = true;
                        SdlCache.Users = null; // Forces a refresh
                    }           
                }                            
            }
            catch (Exception E)
            {               
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.System, "Could not update user float: ", E, false);
                throw new Exception("Could not update user float", E);
            }


            return Updated;
        }
    }
}
