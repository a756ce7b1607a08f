/*
 * Reads the SdTransactions table to find users who still have sales not yet cashed up, grouped by
 * revenue centre, and to list past cash-ups; it also builds a confirmation message and runs the
 * cash-up. Most of the queries share one filter from getNewCashupString. That filter separates
 * open transactions (no cash-up number, not reversed, not cancelled) from cancelled ones that are
 * still waiting for reversal, then narrows them by terminal and revenue centre.
 * LoadCashupUsersPerRevCentre lists the users, GetCashupMessage confirms and checks permission,
 * and PerformCashup passes each user's float to DoCashUp. Users, terminals and revenue centres are
 * read from SdlCache, not queried.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using DatabaseHandlers.DatabaseInterface;
using Logging;

namespace BelraBex
{
    public partial class Cashup
    {
        /// <summary>
        /// Returns one UsersModel per user with open transactions for each revenue centre that has
        /// at least one cached terminal, so the same user can appear once per centre. Any exception
        /// is logged and the users gathered so far are returned; the method does not throw. A
        /// pUserID of -1 or 0 lists every user.
        /// </summary>
        public static async Task<List<UsersModel>> LoadCashupUsersPerRevCentre(int pUserID = -1)
        {
            List<UsersModel> usersCashups = new List<UsersModel>();
            try
            {
                List<SdlLookupElement> lookupRevCentres = new List<SdlLookupElement>();
                // ID 0 groups terminals whose RevGroup is 0 under a synthetic "< Unspecified >"
                // centre. It goes first, so those users are listed before the real centres.
                SdlLookupElement unspecified = new SdlLookupElement() { ID = 0, name = "< Unspecified >", IsActive = true };
                lookupRevCentres.Add(unspecified);
                lookupRevCentres.AddRange(SdlCache.LuLookupPOSRevenueIDs.List);

                List<SdhTerminalModel> cacheTerms = SdlCache.Terminals.ToList();
                foreach (SdlLookupElement revCentre in lookupRevCentres)
                {
                    // Terminals are matched to a centre only by RevGroup, so a terminal whose
                    // RevGroup matches no listed centre ID is never queried.
                    List<SdhTerminalModel> cacheTerminals = cacheTerms.FindAll(delegate (SdhTerminalModel T) { return T.RevGroup == revCentre.ID; }).ToList();
                    if (cacheTerminals != null && cacheTerminals.Count > 0)
                    {
                        // Passes the terminal numbers of the centre's terminals. Each returned
                        // user keeps this list in TerminalNos, which PerformCashup later passes to
                        // DoCashUp.
                        List<UsersModel> cashupUsers = await LoadCashUpUsers(cacheTerminals.Select(T => T.TermNo).ToList(), revCentre.ID, revCentre.name, pUserID);
                        usersCashups.AddRange(cashupUsers);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error,
                    "Could not Load user per revenue centre: ", ex);
            }
            return usersCashups;
        }

        /// <summary>
        /// Returns an empty list without querying when there are no terminal numbers. Otherwise one
        /// row per user with open transactions on those terminals becomes a UsersModel stamped with
        /// the given centre and terminals. Database errors are wrapped in a new exception and
        /// rethrown.
        /// </summary>
        public static async Task<List<UsersModel>> LoadCashUpUsers(List<string> pTerminalNos, int pRevCentreID, string pRevCentreName, int pUserID)
        {
            List<UsersModel> searchResults = new List<UsersModel>();
            // uids stays empty unless pUserID is positive. With an empty list, getNewCashupString
            // falls back to every user in SdUsers.
            List<int> uids = new List<int>();
            if (pUserID > 0)
            {
                uids.Add(pUserID);
            }

            if (pTerminalNos != null && pTerminalNos.Count > 0)
            {
                try
                {
                    // The UserTotals CTE sums Amount only for rows with neither a PaymentTypeID
                    // nor an ExpenseTypeID, giving each user's sales total. It uses the
                    // open-transaction filter on the same terminals for all users, prefixed with
                    // the TT alias.
                    string query = "WITH UserTotals AS (SELECT TT.UserID, SUM(CASE WHEN TT.PaymentTypeID IS NULL AND TT.ExpenseTypeID IS NULL THEN TT.Amount ELSE 0 END) AS TotalAmount FROM SdTransactions TT WITH (NOLOCK)" + getNewCashupString("WHERE", "TT", null, pTerminalNos, -1, TranType.Active) + " GROUP BY TT.UserID)";
                    // Columns come out in a fixed order that the reader below depends on: 0
                    // UserID, 1 "Firstname Lastname" (with ISNULL turning a missing part into an
                    // empty string), 2 TotalAmount, 3 FloatControl. The LEFT JOIN keeps users
                    // without a UserTotals row, whose total is then NULL.
                    query += "SELECT SdTransactions.UserID, (SELECT ISNULL(U.Firstname, '') + ' ' + ISNULL(U.Lastname, '') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = SdTransactions.UserID) AS UserName, UT.TotalAmount, (SELECT FloatControl FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = SdTransactions.UserID) AS FloatControl FROM SdTransactions WITH (NOLOCK) LEFT JOIN UserTotals UT WITH (NOLOCK) ON SdTransactions.UserID = UT.UserID";
                    
                    if (pUserID > 0)
                    {
                        // This text lands directly after the LEFT JOIN's ON condition, so it
                        // extends the join, not a WHERE clause. The WHERE added next also limits
                        // rows to the same user. IDs are written as quoted strings, for example
                        // 'pUserID 7' becomes '7'.
                        query += " AND SdTransactions.UserID IN (" + string.Join(",", uids.Select(x => "'" + x + "'")) + ")";
                    }

                    // GROUP BY UserID and TotalAmount gives one row per user, because TotalAmount
                    // is fixed per user by the CTE.
                    query += getNewCashupString("WHERE", "SdTransactions", uids, pTerminalNos, -1, TranType.Active) + " GROUP BY SdTransactions.UserID, UT.TotalAmount ORDER BY SdTransactions.UserID;";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(query);
                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                UsersModel user = new UsersModel();
                                int tmpInt = await DB.SQLGetId(SQLdta, 0);
                                user.UserID = tmpInt;
                                // Rows with a UserID of zero or less are skipped, so only positive
                                // IDs reach the result.
                                if (user.UserID > 0)
                                {
                                    string tmpStr = await DB.SQLGetString(SQLdta, 1);
                                    // Trim removes the leading or trailing space left by the name
                                    // concatenation when one name part is empty.
                                    user.Username = tmpStr.Trim();
                                    decimal tmpDec = await DB.SQLGetDecimal(SQLdta, 2);
                                    user.Sales = tmpDec;
                                    bool tmpbln = await DB.SQLGetBoolean(SQLdta, 3);
                                    user.FloatControl = tmpbln;
                                    user.RevenueCentreID = pRevCentreID;
                                    user.RevenueCentreName = pRevCentreName;
                                    user.TerminalNos = pTerminalNos;

                                    searchResults.Add(user);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not load Users", ex);
                }
            }

            return searchResults;
        }

        /// <summary>
        /// Returns true when the user has any transaction matching the All filter. That means open
        /// transactions they own, or cancelled, cashed-up, unreversed ones where they are
        /// Change_UserID, on any terminal. Errors are wrapped and rethrown.
        /// </summary>
        public static async Task<bool> CashupButtonEnabled(int pUserID)
        {
            try
            {
                string pTablename = "SdTransactions";
                // An empty terminal list and a revenue centre of -1 add no terminal or centre
                // conditions. The empty table prefix leaves column names unqualified.
                string pWhere = getNewCashupString("WHERE", "", new List<int>() { pUserID }, new List<string>(), -1, TranType.All);
                return await DBUtils.Exists(pTablename, pWhere);
            }
            catch (Exception exception)
            {
                throw new Exception("cashupbutton", exception);
            }
        }

        /// <summary>
        /// Builds a clause such as " WHERE (...)", using pWhere as the leading keyword. Everything
        /// is wrapped in one outer pair of parentheses, so callers can append " AND ..." or GROUP
        /// BY after it. For example, table "TT", users [5] and Active give " WHERE ((TT.UserID IN
        /// ('5') AND TT.CashUpNumber IS NULL AND TT.Reversed_CashUpNumber IS NULL AND
        /// TT.Cancel_TransactionID IS NULL)" followed by the optional conditions and ")".
        /// </summary>
        private static string getNewCashupString(string pWhere, string pTableName, List<int> pUserIDs, List<string> pTerminalNos, int pRevenueCentreID, TranType pTranType = TranType.Active)
        {
            string where = " " + pWhere + " (";
            // An empty or null table name leaves columns unqualified; otherwise each column gets a
            // "Table." prefix.
            string tblName = string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".";

            // Only positive IDs are used. If the list is null, empty or has no positive entry, the
            // else branch matches any user present in SdUsers instead.
            if (pUserIDs != null && pUserIDs.Any(U => U > 0))
            {
                // Active Users
                if (pTranType == TranType.All || pTranType == TranType.Active)
                {
                    where += "(" + tblName + "UserID IN (" + string.Join(",", pUserIDs.Where(u => u > 0).Select(x => "'" + x + "'")) + ") AND " + tblName + "CashUpNumber IS NULL AND " + tblName + "Reversed_CashUpNumber IS NULL AND " + tblName + "Cancel_TransactionID IS NULL)";
                }

                // With TranType.All the active and reversal groups are joined by OR. Active or
                // Reversals alone produce a single group and no OR.
                if (pTranType == TranType.All)
                {
                    where += " OR ";
                }

                // Reversals
                if (pTranType == TranType.All || pTranType == TranType.Reversals)
                {
                    where += "(" + tblName + "Change_UserID IN (" + string.Join(",", pUserIDs.Where(u => u > 0).Select(x => "'" + x + "'")) + ") AND " + tblName + "CashUpNumber IS NOT NULL AND " + tblName + "Reversed_CashUpNumber IS NULL AND " + tblName + "Cancel_TransactionID IS NOT NULL)";
                }
            }
            else
            {
                // Active Users
                if (pTranType == TranType.All || pTranType == TranType.Active)
                {
                    where += "(" + tblName + "UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK)) AND " + tblName + "CashUpNumber IS NULL AND " + tblName + "Reversed_CashUpNumber IS NULL AND " + tblName + "Cancel_TransactionID IS NULL)";
                }

                // Same joining rule as the explicit-user branch, used when no positive user ID was
                // given.
                if (pTranType == TranType.All)
                {
                    where += " OR ";
                }

                // Reversals
                if (pTranType == TranType.All || pTranType == TranType.Reversals)
                {
                    where += "(" + tblName + "Change_UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK)) AND " + tblName + "CashUpNumber IS NOT NULL AND " + tblName + "Reversed_CashUpNumber IS NULL AND " + tblName + "Cancel_TransactionID IS NOT NULL)";
                }
            }

            // Need to cash up all Transactions made prior to POSSynced Set to True
            if (!SdlCache.ActiveVenue.IsHybridDB)
            {
                where += " AND (" + tblName + "PosSyncedDate IS NULL OR CAST(PosSyncedDate AS date) = CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date))";
            }

            // A transaction matches by POSTerminalIDs when that column is set, and by TerminalID
            // only when POSTerminalIDs is NULL. Each terminal number has its single quotes
            // doubled, and a null number becomes ''.
            if (pTerminalNos != null && pTerminalNos.Count > 0)
            {
                where += " AND ((" + tblName + "POSTerminalIDs IS NOT NULL AND " + tblName + "POSTerminalIDs IN (" + string.Join(",", pTerminalNos.Select(x => "'" + (x ?? "").Replace("'", "''") + "'")) + ")) OR (" + tblName + "POSTerminalIDs IS NULL AND " + tblName + "TerminalID IN (" + string.Join(",", pTerminalNos.Select(x => "'" + (x ?? "").Replace("'", "''") + "'")) + ")))";
            }

            // -1 means no revenue centre condition. Every caller in this class passes -1.
            if (pRevenueCentreID > -1)
            {
                where += " AND " + tblName + "RevenueCentreID=" + pRevenueCentreID;
            }

            where += ")";
            return where;
        }

        /// <summary>
        /// A positive cash-up ID gives "Cash-up 12 - &lt;short date&gt; - &lt;user name&gt;", with
        /// the date from GetCashUpDate. Zero or a negative ID gives "Cash-up &lt;user name&gt;"
        /// without touching the database.
        /// </summary>
        public static async Task<string> GetCashupLabel(int pUserID, int pCashUpID)
        {
            string label = "";
            if (pCashUpID > 0)
            {
                string cashUpFlag = pCashUpID.ToString();
                DateTime cashUpDate = await GetCashUpDate(pCashUpID);
                label = "Cash-up " + cashUpFlag + " - " + cashUpDate.ToShortDateString() + " - " + SdlUser.UserDisplayName(pUserID);
            }
            else
            {
                label = "Cash-up " + SdlUser.UserDisplayName(pUserID);
            }
            return label;
        }

        /// <summary>
        /// Returns the DateCashedUp stored for the cash-up number, or the current date if no
        /// transaction carries that number. Errors are wrapped and rethrown.
        /// </summary>
        public static async Task<DateTime> GetCashUpDate(int pCashUpID)
        {
            DateTime cashUpDate = Methods.GetCurrentDate();
            try
            {
                string query = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // DISTINCT can still return several dates if rows of one cash-up differ;
                        // the loop keeps the last one read.
                        while (await SQLdta.ReadAsync())
                        {
                            cashUpDate = await DB.SQLGetDateTime(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get cashup date", ex);
            }
            return cashUpDate;
        }

        /// <summary>
        /// Returns past cash-ups, newest number first, or an empty list at once when pIgnore is
        /// true. A positive pCashUpSearchID searches by number alone and ignores the dates and
        /// user. Otherwise it filters by the date range and, for a positive pUserIDSearch, by user.
        /// Errors are wrapped and rethrown.
        /// </summary>
        public static async Task<List<HistoryCashupModel>> LoadHistoryCashups(bool pIgnore, int pCashUpSearchID, int pUserIDSearch, DateTime pFromDate, DateTime pToDate)
        {
            List<HistoryCashupModel> historyList = new List<HistoryCashupModel>();
            if (pIgnore)
            {
                return historyList;
            }

            int cashupID = -1;
            int userID = -1;
            string dateCashedUp = "";
            string itemText = "";
            string userName = "";
            List<SdlUserModel> cacheUsers = SdlCache.Users.ToList();
            List<SdlLookupElement> cacheRevCentres = SdlCache.LuLookupPOSRevenueIDs.List.ToList();
            try
            {
                // Groups by CashUpNumber and takes the earliest DateCashedUp and the lowest UserID
                // in each group. STUFF over FOR XML PATH joins the distinct
                // MainTerminalRevenueCentreID values into a list such as ",3,7", then removes the
                // first character to leave "3,7". Rows without a revenue centre are excluded.
                dateCashedUp = "SELECT " +
                                    "CashUpNumber, MIN(DateCashedUp) AS DateCashedUp, " +
                                    "MIN(UserID) AS UserID, " +
                                    "STUFF(( " +
                                        "SELECT DISTINCT ',' + CAST(MainTerminalRevenueCentreID AS VARCHAR) " +
                                        "FROM SdTransactions t2 WITH (NOLOCK) " +
                                        "WHERE t2.CashUpNumber = t1.CashUpNumber AND t2.MainTerminalRevenueCentreID IS NOT NULL " +
                                        "FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, '' " +
                                    ") AS MainTerminalRevenueCentreIDs " +
                                    "FROM SdTransactions t1 WITH (NOLOCK) " +
                                    "WHERE CashUpNumber IS NOT NULL AND MainTerminalRevenueCentreID IS NOT NULL";

                if (pCashUpSearchID > 0)
                {
                    dateCashedUp += " AND CashUpNumber LIKE '" + DBUtils.SQLSetIdParm(pCashUpSearchID) + "'";
                }
                else
                {
                    // A pUserIDSearch of -1, as in the "< ALL >" entry from
                    // loadCashupSearchUserComboBox, adds no user condition.
                    dateCashedUp += " AND DateCashedUp>=@FromDate AND DateCashedUp<=@ToDate " + (pUserIDSearch > 0 ? " AND UserID=" + DBUtils.SQLSetIdStr(pUserIDSearch) : "");
                }
                dateCashedUp += " GROUP BY CashUpNumber ORDER BY CashUpNumber DESC";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(dateCashedUp);
                    DB.AddParameter("@FromDate", DbType.DateTime, pFromDate, ParameterDirection.Input);
                    // Moving the end to the next day minus one second includes the whole last day.
                    // A pToDate of the 5th at midnight becomes 23:59:59 on the 5th.
                    DB.AddParameter("@ToDate", DbType.DateTime, pToDate.AddDays(1).AddSeconds(-1), ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            List<int> revCentreIDs = new List<int>();
                            if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, 3)))
                            {
                                string tmpstr = await DB.SQLGetString(SQLdta, 3);
                                // Each comma-separated piece is trimmed and parsed with int.Parse,
                                // so "3,7" gives [3, 7].
                                revCentreIDs = tmpstr.Split(',').Select(id => id.Trim()).Select(int.Parse).ToList();
                            }

                            string revText = "";
                            if (revCentreIDs != null && revCentreIDs.Count > 0)
                            {
                                foreach (int ID in revCentreIDs)
                                {
                                    // Centre IDs that are not in the cached lookup are skipped
                                    // without adding text.
                                    SdlLookupElement revCentre = cacheRevCentres.Find(delegate (SdlLookupElement R) { return R.ID == ID; });
                                    if (revCentre != null)
                                    {
                                        if (string.IsNullOrEmpty(revText))
                                        {
                                            // Names are joined as "(Bar & Restaurant)": the first
                                            // opens the bracket and the rest are prefixed with " &
                                            // ".
                                            revText += "(" + revCentre.name;
                                        }
                                        else
                                        {
                                            revText += " & " + revCentre.name;
                                        }
                                    }
                                }
                                revText += ")";
                            }

                            HistoryCashupModel item = new HistoryCashupModel();
                            cashupID = await DB.SQLGetId(SQLdta, 0);
                            // The display text is the cash-up number, the date's default string
                            // form and the centre text, for example "42 - <date> (Bar)".
                            itemText = cashupID.ToString() + " - " + (await DB.SQLGetDateTime(SQLdta, 1)).ToString().Trim() + " " + revText;
                            userID = await DB.SQLGetId(SQLdta, 2);

                            userName = "";
                            // The user is found in the cached list. If no cached user matches,
                            // item.UserID keeps its default and the name stays empty.
                            foreach (SdlUserModel U in cacheUsers)
                            {
                                if (U.UserID == userID)
                                {
                                    item.UserID = U.UserID;
                                    userName = SdlUser.UserDisplayName(U);
                                    break;
                                }
                            }

                            item.CashupText = itemText;
                            item.UserName = userName.Trim();
                            // Tag holds the cash-up number so a selected entry can be mapped back
                            // to its cash-up.
                            item.Tag = cashupID;
                            historyList.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load history", ex);
            }

            return historyList;
        }

        /// <summary>
        /// Returns an "&lt; ALL &gt;" entry with ID -1 followed by every cached user as "Firstname
        /// Lastname". The -1 matches the "no user filter" case in LoadHistoryCashups.
        /// </summary>
        public static List<SearchUserComboModel> loadCashupSearchUserComboBox()
        {
            List<SearchUserComboModel> comboboxList = new List<SearchUserComboModel>();
            SearchUserComboModel item = new SearchUserComboModel();
            item.ID = -1;
            item.Description = "< ALL >";
            comboboxList.Add(item);
            foreach (SdlUserModel U in SdlCache.Users.ToList())
            {
                item = new SearchUserComboModel();
                item.ID = U.UserID;
                item.Description = U.Firstname + " " + U.Lastname;
                comboboxList.Add(item);
            }

            return comboboxList;
        }

        /// <summary>
        /// Builds the confirmation text for the users about to be cashed up, checking permission
        /// 301 for pUserID when more than one user is involved or the only user is not
        /// pActiveUserID. Result starts true and is never changed here. A refused permission
        /// returns the response with an empty MessageText.
        /// </summary>
        public static async Task<CashUpMessageResponseStruct> GetCashupMessage(List<UsersModel> pUsersSelected, bool pSingleUser, int pActiveUserID, int pUserID)
        {
            try
            {
                List<CashupMessageStruct> usersPerRev = new List<CashupMessageStruct>();
                CashUpMessageResponseStruct response = new CashUpMessageResponseStruct { ID = pUserID, UserIDs = new List<int>(), Result = true, MessageText = string.Empty, CaptionText = string.Empty };

                if (!pSingleUser)
                {
                    //More than one has been selected
                    if (pUsersSelected.Count > 0)
                    {
                        // Each selected user is kept only if the All filter finds a transaction
                        // for them on any terminal, so users with nothing to cash up are left out
                        // of the message.
                        for (int i = 0; i < pUsersSelected.Count; i++)
                        {
                            //check if cashup exist before adding them to the list of users to cashup
                            string pTablename = "SdTransactions";
                            string pWhere = "WHERE";
                            string pField = "";
                            var userIDList = new List<int>();
                            var terminalIDs = new List<string>();
                            userIDList.Add(pUsersSelected[i].UserID);
                            if (await DBUtils.Exists(pTablename, getNewCashupString(pWhere, pField, userIDList, terminalIDs, -1, TranType.All)))
                            {
                                CashupMessageStruct tmpCMS = new CashupMessageStruct()
                                {
                                    UserID = pUsersSelected[i].UserID,
                                    UserName = SdlUser.UserDisplayName(pUsersSelected[i].UserID),
                                    RevenueCentreName = pUsersSelected[i].RevenueCentreName
                                };
                                usersPerRev.Add(tmpCMS);
                            }
                        }
                    }
                }

                // Used when pSingleUser is true, or when none of the selected users had
                // transactions. It reads the centre name from pUsersSelected[0], so at least one
                // selected user is needed here.
                if (pUserID > 0 && SdlCache.ListIsNullOrEmpty(usersPerRev))
                {
                    //Only one item been selected
                    CashupMessageStruct tmpCMS = new CashupMessageStruct()
                    {
                        UserID = pUserID,
                        UserName = SdlUser.UserDisplayName(pUserID),
                        RevenueCentreName = pUsersSelected[0].RevenueCentreName
                    };
                    usersPerRev.Add(tmpCMS);
                }

                if (usersPerRev.Count > 0)
                {
                    bool othersCash = false;
                    // Cashing up several users always needs permission 301 for pUserID. Setting
                    // othersCash makes the loop below skip its check.
                    if (usersPerRev.Count > 1)
                    {
                        if (!await SdhUserSecurity.UserMayExecute(pUserID, 301))
                        {
                            return response;
                        }
                        othersCash = true;
                    }

                    for (int i = 0; i < usersPerRev.Count; i++)
                    {
                        if (!othersCash)
                        {
                            // With one entry, for example user 8 while pActiveUserID is 5,
                            // permission 301 is still needed because the cash-up is for someone
                            // else.
                            if (usersPerRev[i].UserID != pActiveUserID)
                            {
                                if (!await SdhUserSecurity.UserMayExecute(pUserID, 301))
                                {
                                    return response;
                                }
                                othersCash = true;
                            }
                        }
                    }
                    string optionsMessage = string.Empty;
                    switch (usersPerRev.Count)
                    {
                        case 1:
                            optionsMessage = "The following user will now be cashed-up:\r\n" + usersPerRev[0].UserName + " (" + usersPerRev[0].RevenueCentreName + ")";
                            break;

                        case var case1 when case1 > 1:
                            optionsMessage = "The following users will now be cashed-up:";
                            for (int i = 0; i < usersPerRev.Count; i++)
                            {
                                optionsMessage += "\r\n" + usersPerRev[i].UserName + " (" + usersPerRev[i].RevenueCentreName + ")";
                            }
                            break;

                        // The list is known to be non-empty at this point, so the default case is
                        // not reached.
                        default:
                            return response;
                    }

                    response.MessageText = optionsMessage + "\r\n\r\nNOTE: Once action is performed it cannot be reversed.";
                }

                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks whether the given users have open transactions created before the current date on
        /// the other default terminal. When the active terminal is not Terminal1, Terminal1 is
        /// checked; otherwise Terminal2 is checked. Errors are logged and rethrown.
        /// </summary>
        public static async Task<bool> CashupExistsOnDifferentTerminal(string pActiveTerminalID, List<UsersModel> pUsers)
        {
            try
            {
                string pTerminalNo = pActiveTerminalID == DefaultTerminalNo.Terminal1.ToString() ? DefaultTerminalNo.Terminal2.ToString() : DefaultTerminalNo.Terminal1.ToString();
                // The current date goes to DBUtils.Exists together with the parameter name
                // @DateCreated used in the appended condition. The empty table prefix leaves
                // column names unqualified.
                return await DBUtils.Exists("SdTransactions", Methods.GetCurrentDate(), getNewCashupString("WHERE", "", pUsers.Select(U => U.UserID).ToList(), new List<string>() { pTerminalNo }, -1, TranType.Active) + " AND DateCreated<@DateCreated", "@DateCreated");
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Cashes up each user in turn and returns one response for each user blocked by an open
        /// POS tab and one for each successful cash-up. A user whose DoCashUp reports failure gets
        /// no response. An exception is logged and rethrown, and the responses collected so far are
        /// not returned.
        /// </summary>
        public static async Task<List<CashupResponseStruct>> PerformCashup(int pActiveUserID, List<UsersModel> pUsers)
        {
            List<CashupResponseStruct> cashupResponses = new List<CashupResponseStruct>();
            try
            {
                foreach (UsersModel U in pUsers)
                {
                    CashupResponseStruct response = new CashupResponseStruct { CashupID = -1, UserID = U.UserID, Result = false, MessageText = string.Empty, CaptionText = string.Empty, UserPayments = U.UserPayments };
                    // Any SdPOSTabs row for the user with Closed false blocks their cash-up; the
                    // remaining users are still processed.
                    if (await DBUtils.Exists("SdPOSTabs", "WHERE UserID=" + DBUtils.SQLSetIdParm(U.UserID) + " AND Closed=" + DatabaseHandler.SQLBoolean(false)))
                    {
                        response.MessageText = SdlUser.UserDisplayName(U.UserID) + " has open tables in POS.\nPlease close the tables before continuing.";
                        response.CaptionText = "Please Close Open tables in pos";
                        response.Result = false;
                        cashupResponses.Add(response);
                    }
                    else
                    {
                        decimal floatPayment = 0;
                        if (U.UserPayments != null)
                        {
                            // Only payments with PaymentTypeID 0 count as the float. Payments of
                            // 100 and 50 with type 0 and 20 with type 3 give 150.
                            foreach (UserCashupPayments UP in U.UserPayments)
                            {
                                if (UP.PaymentTypeID == 0)
                                {
                                    floatPayment += UP.Amount;
                                }
                            }
                        }
                        // DoCashUp returns whether it succeeded as Key and the new cash-up number
                        // as Value. The user's TerminalNos from LoadCashUpUsers limits it to the
                        // terminals that user was listed under.
                        KeyValuePair<bool, int> cashup = await DoCashUp(U.UserID, floatPayment, U.TerminalNos);

                        bool success = cashup.Key;
                        int cashUpID = cashup.Value;
                        if (success)
                        {
                            // The activity entry names the cashed-up user and records
                            // pActiveUserID as the operator.
                            await SdlActivityLog.AddActivity("User cashed up: " + SdlUser.UserDisplayName(U.UserID), ActivityCategory.Operator, -1, pActiveUserID);
                            response.Result = true;
                            response.CashupID = cashUpID;
                            response.MessageText = "User Successfully Cashed Up";
                            cashupResponses.Add(response);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw;
            }
            return cashupResponses;
        }
    }
}
