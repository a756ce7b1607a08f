/*
 * Handles standalone POS login and the venue licensing checks. GetStandaloneLogin first matches
 * the password against the loaded employees. If none matches and the password equals the venue's
 * super password, it logs in as the support user and records an activity entry. A session is then
 * built by getSessionData. Failures inside the login are logged and produce an empty
 * POSLoginSessionModel instead of an exception. MayExecuteApp and IsVenueAuthorised wrap the
 * device checks and answer false on any error.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
//using Logic;
using Newtonsoft.Json;
using BelraBex.Point_Of_Sale.Models;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class AuthController
    {
        #region + Stand Alone Methods
        /// <summary>
        /// login the user
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pPassword"></param>
        /// <returns></returns>
        public static async Task<POSLoginSessionModel> GetStandaloneLogin(int pVenueID, string pPassword)
        {
            // Returned unchanged when no user matches or when an exception is caught.
            POSLoginSessionModel login = new POSLoginSessionModel();
            // Loading employees happens outside the try, so a failure here propagates to the
            // caller. If several employees share a password, the first match wins.
            var employees = UsersController.LoadAll(true);
            SdlUserModel user = employees.FirstOrDefault(E => E.LoginPassword == pPassword);
            try
            {
                string superPassword = "";
                if (user == null)
                {
                    // The super password is fetched only when no employee matched, so on a normal
                    // login it stays empty.
                    superPassword = await Utils.GetSuperPassword(SdlCache.ActiveVenue.VenueID);
                    if (!string.IsNullOrEmpty(superPassword) && pPassword == superPassword)
                    {
                        // If no support user is loaded, user is null, and reading user.UserID
                        // below throws; the outer catch then returns the empty session.
                        user = employees.FirstOrDefault(E => E.LoginName == "LordaliaSupport");
                        var arr = superPassword.ToCharArray();
                        // shiftBy is the sum of the digits in the super password, so digits 3, 0
                        // and 7 give 10.
                        int shiftBy = 0;
                        for (int i = 0; i < superPassword.Length; i++)
                        {
                            if (char.IsNumber(arr[i]))
                                shiftBy += int.Parse(arr[i].ToString());
                        }
                        // Passing -shiftBy makes shiftString move each letter forward by shiftBy
                        // modulo 26, because shiftString subtracts its argument.
                        var decrypted = shiftString(pPassword, -shiftBy);
                        // The second character goes into the log line, followed by the characters
                        // from index 3 up to but not including the last one. A result shorter than
                        // four characters makes Substring throw, and the outer catch handles it.
                        string intialletter = decrypted.Substring(1, 1) + ".";
                        string Accessrights = decrypted.Substring(3, decrypted.Length - 4);
                        var log = new ActivityDetails
                        {
                            Description = "Lordalia User " + intialletter + " " + Accessrights + " logged in.",
                            Category = ActivityCategory.Login.GetHashCode(),
                            Tag = -1,
                            UserID = user.UserID,
                            ActionDate = Methods.GetCurrentDate(),
                            UserName = user.LoginName,
                            CategoryName = "System",
                            AgentID = -1
                        };
                        // A failed activity write is logged and ignored, so the support login
                        // still goes ahead.
                        try
                        {
                            await ActivityLogsController.AddAppActivity(log);
                        }
                        catch (Exception ex)
                        {
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Standalone Super User Authenticate failed: ", ex);
                        }
                    }
                }
                // A session is built only for a found user with a positive ID.
                if (user != null && user.UserID > 0)
                {
                    // The matched user's stored password, not the typed one, is compared with the
                    // super password to choose the role.
                    return getSessionData(user.UserID, user.LoginPassword, pVenueID, superPassword);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Standalone Authenticate failed: ", ex);
                return login;
            }
            return login;
        }
        /// <summary>
        /// Gets the Login sessiondata
        /// </summary>
        /// <param name="pUserID"></param>
        /// <param name="pPassword"></param>
        /// <param name="pVenueID"></param>
        /// <param name="pSuperPassword"></param>
        /// <returns></returns>
        private static POSLoginSessionModel getSessionData(int pUserID, string pPassword,int pVenueID, string pSuperPassword)
        {
            // Role is SupportSuperUser when the stored password equals the super password, and
            // User otherwise. Each call issues a fresh GUID token stamped with the current time
            // and the status Successful.
            string sess_role = "User";
            sess_role = pPassword == pSuperPassword ? "SupportSuperUser" : "User"; 

            POSLoginSessionModel sData = new POSLoginSessionModel()
            {
                SessionToken = Guid.NewGuid().ToString(),
                Role = sess_role,
                SessionDateTime = Methods.GetCurrentDate(),
                SessionLordaliaUserID = pUserID,
                SessionLordaliaVenueID = pVenueID,
                SessionStatus = "Successful"
            };
            return sData;
        }
        /// <summary>
        /// checks whther the venue may us this app
        /// </summary>
        /// <param name="pAppEnumID"></param>
        /// <returns></returns>
        public static async Task<bool> MayExecuteApp(int pAppEnumID)
        {
            // Any exception is logged and treated as not permitted.
            try
            {
                return await BelraBex.Devices.MayExecuteApp(pAppEnumID);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not identify if client may use pos app: ", ex);
                return false;
            }
        }
        /// <summary>
        /// Checks if venue is an authorised venue
        /// </summary>
        /// <returns></returns>
        public static bool IsVenueAuthorised()
        {
            // Any exception is logged and treated as not authorised.
            try
            {
                return BelraBex.Devices.IsVenueAuthorised();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not check if venue is Authorised", ex);
                return false;
            }
        }
        /// <summary>
        /// shifts the passed string by shiftAmount
        /// </summary>
        /// <param name="input"></param>
        /// <param name="shiftAmount"></param>
        /// <returns></returns>
        private static string shiftString(string input, int shiftAmount)
        {
            shiftAmount = shiftAmount % 26; // Ensure the shift amount is within the range of 26 letters in the English alphabet
            var charArray = input.ToCharArray();

            for (int i = 0; i < charArray.Length; i++)
            {
                if (char.IsLetter(charArray[i]))
                {
                    char offset = char.IsUpper(charArray[i]) ? 'A' : 'a';
                    // In C# the remainder keeps the sign, so shiftAmount lies between -25 and 25,
                    // and adding 26 before the final modulo keeps the letter index non-negative.
                    // Letters wrap within their own case; other characters pass through unchanged.
                    // With shiftAmount -4, 'y' gives (24 + 4 + 26) % 26 = 2, which is 'c'.
                    charArray[i] = (char)((((charArray[i] - offset - shiftAmount) + 26) % 26) + offset);
                }
            }

            return new string(charArray);

        }
        #endregion
    }
}
