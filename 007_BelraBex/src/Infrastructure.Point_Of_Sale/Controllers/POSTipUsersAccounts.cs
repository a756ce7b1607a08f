/*
 * Builds the choices for assigning tips from the active users and qualifying accounts in SdlCache.
 * Each is wrapped as a POSTipUserAccountsModel, where -1 in UserID or AccountID marks the side
 * that does not apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class TipUsersAccountsController
	{
		public async Task<List<POSTipUserAccountsModel>> GetDataAsync () {
			var tipUserAccountsList = new List<POSTipUserAccountsModel> ();
			
			try {
				// A "<None>" entry with both IDs set to -1 always heads the list, ahead of all
				// users and accounts.
				var noneTipUser = new POSTipUserAccountsModel () { UserID = -1, Name = "<None>", AccountID=-1};
				tipUserAccountsList.Add (noneTipUser);
				var tipUserAccounts = await Task.Run (() => new List<POSTipUserAccountsModel> (GetTipUsersAccounts ()));
					tipUserAccountsList.AddRange (tipUserAccounts);
			
			} catch (Exception ex) {
				CustomLogger.CreateLog (SdlCache.ActiveVenue.VenueID, LordaliaLogType.Application_Error, "Could not get tip user account data async: ", ex);
				throw new Exception ("Could not get tip user account data async", ex);
			}
			return tipUserAccountsList;
		}

		public static List<POSTipUserAccountsModel> GetTipUsersAccounts () {
			var tipUserAccountsList = new List<POSTipUserAccountsModel> ();
			try {
				
				// Users come first, then accounts; each user's name is resolved through
				// SdlUser.UserDisplayName.
				foreach (var user in SdlCache.Users.Where (a => a.IsActive).ToList ()) {
					var tipUserAccount = new POSTipUserAccountsModel () {
						UserID = user.UserID,
						Name = SdlUser.UserDisplayName (user.UserID),
						AccountID=-1
					};
					tipUserAccountsList.Add (tipUserAccount);
				}

				// Only active accounts of type 7 that do not exclude gratuities are offered.
				foreach (var account in SdlCache.Accounts.Where(a=>a.mIsActive && a.mAccountTypeID == 7 && a.mExcludeGratuities == false).ToList ()) {
					var tipUserAccount = new POSTipUserAccountsModel () {
						UserID = -1,
						Name = account.mName,
						AccountID = account.mAccountID
					};
					tipUserAccountsList.Add (tipUserAccount);
				}
			} catch (Exception ex) {
				// Failures are logged and rethrown wrapped, so a partial list is never returned.
				CustomLogger.CreateLog (SdlCache.ActiveVenue.VenueID, LordaliaLogType.Application_Error, "Could not get tip users and accounts: ", ex);
				throw new Exception ("Could not get tip users and accounts", ex);
			}
			return tipUserAccountsList;
		}
    }
}
