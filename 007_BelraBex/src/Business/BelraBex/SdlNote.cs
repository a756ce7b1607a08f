/*
 * Stores and reads task notes in the SdNotes table; a note can be tied to a reservation, contact,
 * account, quote, user or employee group, and notes are completed by flipping the Reminded flag.
 * Save writes one model; Load, LoadAll, LoadAllOverdue and LoadAllNotes share one column list from
 * getNotesSQLStr and map rows by ordinal into SdlNoteModel. CountNotes and LoadAll share the WHERE
 * clause from getNotesLoadSQLWhere and must both bind @DueDate. MarkCompleted updates the rows
 * first and only then pushes the linked portal note IDs to the remote API. Group helpers delete or
 * test notes by EmployeeGroupID and MasterNoteID.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Infrastructure.Common.Utilities;
using Wrapper;

namespace BelraBex
{
    /// <summary>
    /// Stateless static data access for notes: each method opens its own handler from
    /// DatabaseHandler.GetDatabaseHandler and disposes it before returning, so calls never share a
    /// connection or transaction.
    /// </summary>
    public class SdlNote
    {        

        /// <summary>
        /// Inserts a new note or updates an existing one and returns the same model instance with
        /// Saved set; the insert or update choice rests only on NoteID.
        /// </summary>
        public static async Task<SdlNoteModel> Save(SdlNoteModel pModel, int pActiveUserID)
        {
            // Cleared first so a model reused from an earlier save never reports success from that
            // earlier call; the exception path leaves it false.
            pModel.Saved = false;            

            string vSQLStr;
            // NoteID zero or negative (Load maps a NULL ID to -1) means the note has not been
            // stored yet.
            if (pModel.NoteID <= 0)
            {
                // The new ID comes from the "SdNotes" sequence and is written into the model
                // before the insert runs, so the model keeps this ID even when the insert then
                // fails.
                pModel.NoteID = await SdlSequence.GetNextValue("SdNotes");
                pModel.UserCreatedID = pActiveUserID;
                vSQLStr = @"Insert Into SdNotes(Description,UserID,ReservationID,DueDate,Reminded,ContactID,AccountID,QuoteID,UserCreatedID,NoteID,EmployeeGroupID,FirstEmployeeCompletes,MasterNoteID,BDCReviewID,CreatedByOnlinePortalAgentID,WebResNumber,OnlinePortalNoteID)VALUES(@Description,@UserID,@ReservationID,@DueDate,@Reminded,@ContactID,@AccountID,@QuoteID,@UserCreatedID,@NoteID,@EmployeeGroupID,@FirstEmployeeCompletes,@MasterNoteID,@BDCReviewID, @CreatedByOnlinePortalAgentID, @WebResNumber, @OnlinePortalNoteID)";
            }
            else
            {
                // The update writes every column except NoteID, UserCreatedID included, so the
                // model must carry the creator loaded from the row or that value is overwritten.
                vSQLStr = "Update SdNotes Set Description=@Description,UserID=@UserID,ReservationID=@ReservationID,DueDate=@DueDate,Reminded=@Reminded,ContactID=@ContactID,AccountID=@AccountID,QuoteID=@QuoteID,UserCreatedID=@UserCreatedID,EmployeeGroupID=@EmployeeGroupID,FirstEmployeeCompletes=@FirstEmployeeCompletes,MasterNoteID=@MasterNoteID,BDCReviewID=@BDCReviewID,CreatedByOnlinePortalAgentID=@CreatedByOnlinePortalAgentID,WebResNumber=@WebResNumber,OnlinePortalNoteID=@OnlinePortalNoteID Where NoteID=@NoteID";
            }

            try
            {
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // Both statements use the same parameter names, so one binding list serves
                    // insert and update; a column added to one statement needs its parameter here
                    // and in the other statement.
                    DB.CreateCommand(vSQLStr);
                    DB.AddParameter("@Description", DbType.String, pModel.Description, ParameterDirection.Input);
                    DB.AddParameter("@UserID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.UserID), ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ReservationID), ParameterDirection.Input);
                    DB.AddParameter("@DueDate", DbType.DateTime, pModel.DueDate, ParameterDirection.Input);
                    DB.AddParameter("@Reminded", DbType.Boolean, pModel.IsReminded, ParameterDirection.Input);
                    DB.AddParameter("@ContactID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactID), ParameterDirection.Input);
                    DB.AddParameter("@AccountID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.AccountID), ParameterDirection.Input);
                    DB.AddParameter("@QuoteID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.QuoteID), ParameterDirection.Input);
                    DB.AddParameter("@UserCreatedID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.UserCreatedID), ParameterDirection.Input);
                    DB.AddParameter("@EmployeeGroupID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.EmployeeGroupID), ParameterDirection.Input);
                    DB.AddParameter("@FirstEmployeeCompletes", DbType.Boolean, pModel.FirstEmployeeCompletes, ParameterDirection.Input);
                    // MasterNoteID is bound as the raw integer, not through SQLSetIdParm like the
                    // other IDs, so the stored value is exactly what the model holds.
                    DB.AddParameter("@MasterNoteID", DbType.Int32, pModel.MasterNoteID, ParameterDirection.Input);
                    DB.AddParameter("@NoteID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.NoteID), ParameterDirection.Input);
                    DB.AddParameter("@BDCReviewID", DbType.String, DBUtils.SQLStringPar(pModel.BDCReviewID), ParameterDirection.Input);
                    DB.AddParameter("@CreatedByOnlinePortalAgentID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.CreatedByOnlinePortalAgentID), ParameterDirection.Input);
                    DB.AddParameter("@WebResNumber", DbType.String, DBUtils.SQLStringPar(pModel.WebResNumber), ParameterDirection.Input);
                    DB.AddParameter("@OnlinePortalNoteID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.OnlinePortalNoteID), ParameterDirection.Input);

                    // Saved is true only when the statement reports at least one affected row; an
                    // update whose NoteID matches no row returns the model with Saved false and no
                    // exception.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                    return pModel;
                }
            }
            catch (Exception vEx)
            {
                // The failure is logged as an ErrorLog entry under the active venue and then
                // rethrown wrapped, so callers must still handle the exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", vEx, false);
                throw new Exception("Could not save the note to the database...", vEx);
            }
        }

        /// <summary>
        /// Builds the shared SELECT list; the loaders read columns by the ordinals in the trailing
        /// comments, so inserting or reordering a column shifts every index that Load, LoadAll,
        /// LoadAllOverdue and LoadAllNotes read.
        /// </summary>
        private static string getNotesSQLStr()
        {
            StringBuilder vSQLStr = new StringBuilder();
            vSQLStr.Append("SELECT NoteID");//0
            vSQLStr.Append(",Description");//1
            vSQLStr.Append(",UserID");//2
            vSQLStr.Append(",ReservationID");//3
            vSQLStr.Append(",DueDate");//4
            // First and last name of the assigned user come from separate scalar subqueries, each
            // NULL when the note has no user.
            vSQLStr.Append(",(SELECT U.Firstname FROM SdUsers AS U WITH (NOLOCK) WHERE U.UserID = SdNotes.UserID)");//5
            vSQLStr.Append(",(SELECT U.Lastname FROM SdUsers AS U WITH (NOLOCK) WHERE U.UserID = SdNotes.UserID)");//6
            vSQLStr.Append(",Reminded");//7
            vSQLStr.Append(",ContactID");//8
            vSQLStr.Append(",AccountID");//9
            vSQLStr.Append(",QuoteID");//10
            vSQLStr.Append(",(CASE WHEN");
            // Column 11 describes the linked reservation: conference or conference-room
            // reservations give " - Conf " plus the group name, all others give " - Room " plus
            // the product name and the contact's full name.
            vSQLStr.Append(" ((SELECT IsConference FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdNotes.ReservationID) = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") OR ((SELECT IsConfRoom FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdNotes.ReservationID) = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")");
            vSQLStr.Append(" THEN ' - Conf ' + (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdNotes.ReservationID)");
            // The contacts table name is resolved through SdlCache.GetSharedTableName rather than
            // written literally, as it is for columns 12 to 14.
            vSQLStr.Append(" ELSE ' - Room ' + (SELECT Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = (SELECT ProductID FROM SdReservations WHERE ReservationID = SdNotes.ReservationID)) +' ' + (SELECT ISNULL(Firstname,'') + ' ' + Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WHERE ContactID = (SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdNotes.ReservationID))");
            vSQLStr.Append(" END)");//11
            vSQLStr.Append(",(SELECT ISNULL(Firstname,'') + ' ' + Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = SdNotes.ContactID)");//12
            vSQLStr.Append(",(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdNotes.AccountID)");//13
            // Column 14 prefixes " - (Quote) " to the full name of the quote's contact; the
            // loaders then put the quote ID in front of it.
            vSQLStr.Append(",' - (Quote) ' + (SELECT ISNULL(Firstname,'') + ' ' + Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = (SELECT ContactID FROM SdQuotes WITH (NOLOCK) WHERE QuoteID = SdNotes.QuoteID))");//14
            vSQLStr.Append(",UserCreatedID");//15
            vSQLStr.Append(",EmployeeGroupID");//16
            vSQLStr.Append(",(SELECT G.GroupName FROM SdlEmployeeGroups G WITH (NOLOCK) WHERE G.EmployeeGroupID=SdNotes.EmployeeGroupID)");//17
            // FOR XML PATH('') with the [text()] alias joins the group members' full names into
            // one string, each name followed by ", ".
            vSQLStr.Append(",(SELECT CAST((SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = Sx.UserID) AS NVARCHAR) + ', ' as [text()] FROM SxEmployeeGroups Sx WITH (NOLOCK) WHERE Sx.EmployeeGroupID = SdNotes.EmployeeGroupID  FOR XML PATH(''))");//18
            vSQLStr.Append(",FirstEmployeeCompletes");//19
            vSQLStr.Append(",MasterNoteID");//20
            vSQLStr.Append(",BDCReviewID");//21
            vSQLStr.Append(",CreatedByOnlinePortalAgentID");//22
            vSQLStr.Append(",WebResNumber");//23
            // No WHERE clause here; callers append their own filter, each beginning with a leading
            // space.
            vSQLStr.Append(" FROM SdNotes WITH (NOLOCK)");
            return vSQLStr.ToString();
        }

        /// <summary>
        /// Loads one note by ID; returns a fresh empty model when the ID is not positive or no row
        /// matches, and throws a wrapped exception on database errors.
        /// </summary>
        public static async Task<SdlNoteModel> Load(int pNoteID)
        {
            SdlNoteModel vNote = new SdlNoteModel();
            // Skips the query for IDs of zero or below, the same values Save treats as not yet
            // stored.
            if (pNoteID <= 0)
            {
                return vNote;
            }

            try
            {
                // The ID is an int, so the concatenated filter holds only digits and a possible
                // minus sign.
                string vSQLStr = getNotesSQLStr() + " WHERE NoteID=" + pNoteID.ToString();

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSQLStr);

                    using (DbDataReader SQLData = await DB.ExecuteReader(true))
                    {
                        // With no matching row the model keeps whatever its constructor set, and
                        // the caller gets it back unchanged.
                        if (await SQLData.ReadAsync())
                        {
                            vNote.NoteID = (SQLData.IsDBNull(0)) ? -1 : SQLData.GetInt32(0);
                            vNote.Description = (SQLData.IsDBNull(1)) ? "" : SQLData.GetString(1);
                            vNote.UserID = (SQLData.IsDBNull(2)) ? -1 : SQLData.GetInt32(2);
                            vNote.ReservationID = (SQLData.IsDBNull(3)) ? -1 : SQLData.GetInt32(3);
                            // Column 4 is read with no DBNull check, so every note row selected
                            // here must have a DueDate; a NULL would throw and surface as the
                            // wrapped "Could not load note" exception.
                            vNote.DueDate = SQLData.GetDateTime(4);
                            vNote.FirstName = (SQLData.IsDBNull(5)) ? "" : SQLData.GetString(5);
                            vNote.LastName = (SQLData.IsDBNull(6)) ? "" : SQLData.GetString(6);
                            vNote.IsReminded = (!SQLData.IsDBNull(7) && SQLData.GetBoolean(7));
                            vNote.ContactID = (SQLData.IsDBNull(8)) ? -1 : SQLData.GetInt32(8);
                            vNote.AccountID = (SQLData.IsDBNull(9)) ? -1 : SQLData.GetInt32(9);
                            vNote.QuoteID = (SQLData.IsDBNull(10)) ? -1 : SQLData.GetInt32(10);
                            vNote.EmployeeGroupID = (SQLData.IsDBNull(16)) ? -1 : SQLData.GetInt32(16);

                            // EntityText follows a fixed precedence: reservation, then contact,
                            // account, quote, then a plain "User" label. A note with ReservationID
                            // 42 and ContactID 7 becomes "42" plus the column 11 text, and the
                            // contact is ignored.
                            if (vNote.ReservationID > 0)
                            {
                                vNote.EntityText = vNote.ReservationID.ToString() + ((SQLData.IsDBNull(11)) ? "" : SQLData.GetString(11));
                            }
                            else if (vNote.ContactID > 0)
                            {
                                vNote.EntityText = ((SQLData.IsDBNull(12)) ? "" : SQLData.GetString(12));
                            }
                            else if (vNote.AccountID > 0)
                            {
                                vNote.EntityText = ((SQLData.IsDBNull(13)) ? "" : SQLData.GetString(13));
                            }
                            else if (vNote.QuoteID > 0)
                            {
                                vNote.EntityText = vNote.QuoteID.ToString() + ((SQLData.IsDBNull(14)) ? "" : SQLData.GetString(14));
                            }
                            else if (vNote.UserID > 0)
                            {
                                vNote.EntityText = "User";
                            }
                            else
                            {
                                vNote.EntityText = "";
                            }

                            // Unlike LoadAll, this sets the group name whenever a group is
                            // present, even when a user is also assigned.
                            if (vNote.EmployeeGroupID > 0)
                            {
                                vNote.EmployeeGroupName = (SQLData.IsDBNull(17)) ? "" : SQLData.GetString(17);
                            }

                            vNote.UserCreatedID = (SQLData.IsDBNull(15)) ? -1 : SQLData.GetInt32(15);

                            vNote.FirstEmployeeCompletes = (!SQLData.IsDBNull(19) && SQLData.GetBoolean(19));
                            vNote.MasterNoteID = (SQLData.IsDBNull(20)) ? -1 : SQLData.GetInt32(20);
                            vNote.BDCReviewID = (SQLData.IsDBNull(21)) ? string.Empty : SQLData.GetString(21);
                            // The creator's name comes from the in-memory user cache, not from the
                            // query, so it is empty when the creator is missing from
                            // SdlCache.Users.
                            vNote.CreatedByName = getCeratedByUserName(vNote.UserCreatedID);

                        }

                        return vNote;
                    }
                }
            }
            catch (Exception vEx)
            {
                throw new Exception("Could not load note...", vEx);
            }
        }

        /// <summary>
        /// Scans SdlCache.Users linearly and stops at the first matching UserID; an unknown ID,
        /// including the -1 used for a NULL creator, returns an empty string.
        /// </summary>
        private static string getCeratedByUserName(int pUserCreatedID)
        {
            string vName = string.Empty;
            foreach (SdlUserModel vUser in SdlCache.Users)
            {
                if (vUser.UserID == pUserCreatedID)
                {
                    // Trim removes the joining space when one name part is empty, so "Ann" with a
                    // blank last name gives "Ann" rather than "Ann ".
                    vName = (vUser.Firstname + " " + vUser.Lastname).Trim();
                    break;
                }
            }

            return vName;
        }

        /// <summary>
        /// Counts notes matching the same filter LoadAll uses, so the count and the loaded list
        /// agree for the same arguments; returns 0 when no row is read.
        /// </summary>
        public static async Task<int> CountNotes(int pUserID, bool pReminded, bool pDailyReminder, NoteEntity pNoteEntity, int pEntityID, DateTime? pActiveDate = null)
        {
            int vCount = 0;
            try
            {
                string vSQLStr = "SELECT COUNT(NoteID) FROM SdNotes WITH (NOLOCK)" + getNotesLoadSQLWhere(pUserID, pReminded, pDailyReminder, pNoteEntity, pEntityID, pActiveDate);
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSQLStr);
                    // @DueDate is always bound, even when getNotesLoadSQLWhere adds no DueDate
                    // clause; the value is pActiveDate, or midnight at the start of today from
                    // Methods.GetCurrentDate.
                    DB.AddParameter("@DueDate", DbType.DateTime, (pActiveDate.HasValue ? pActiveDate : (DateTime?)Methods.GetCurrentDate().Date), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // A NULL count is reported as -1, set apart from a real zero.
                            vCount = (await SQLdta.IsDBNullAsync(0)) ? -1 : SQLdta.GetInt32(0);
                        }
                    }
                }
            }
            catch (Exception vEx)
            {
                throw new Exception("Could not count the notes from the database...", vEx);
            }
            return vCount;
        }

        private static string getNotesLoadSQLWhere(int pUserID, bool pReminded, bool pDailyReminder, NoteEntity pNoteEntity, int pEntityID, DateTime? pActiveDate)
        {
            string vSqlStr = string.Empty;

            // With a positive user the filter admits three kinds of note: those assigned to the
            // user, those with neither a user nor a group, and group notes flagged
            // FirstEmployeeCompletes whose group lists the user in SxEmployeeGroups.
            if (pUserID > 0)
            {
                // The OR alternatives are wrapped in one outer parenthesis so the trailing AND on
                // Reminded applies to all three; dropping those parentheses would bind Reminded
                // only to the last alternative.
                vSqlStr = " WHERE " +
                            "(UserID =" + pUserID.ToString() + " OR (UserID IS NULL AND EmployeeGroupID IS NULL) OR (SdNotes.FirstEmployeeCompletes= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND " + pUserID.ToString() + " IN (SELECT SxEmployeeGroups.UserID FROM SxEmployeeGroups WITH (NOLOCK) WHERE SxEmployeeGroups.EmployeeGroupID = SdNotes.EmployeeGroupID)) ) " +
                            "AND Reminded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pReminded);
            }
            else
            {
                // Without a user, only the Reminded flag filters, so notes of every user are
                // included.
                vSqlStr = " WHERE Reminded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pReminded);
            }

            // NoEntity adds no entity filter; any enum value without a case below also falls
            // through the switch with no filter.
            if (pNoteEntity != NoteEntity.NoEntity)
            {
                switch (pNoteEntity)
                {
                    case NoteEntity.Reservation:
                        vSqlStr += " AND ReservationID = " + pEntityID.ToString();
                        break;
                    case NoteEntity.Contact:
                        vSqlStr += " AND ContactID = " + pEntityID.ToString();
                        break;
                    case NoteEntity.Account:
                        vSqlStr += " AND AccountID = " + pEntityID.ToString();
                        break;
                    case NoteEntity.Quote:
                        vSqlStr += " AND QuoteID = " + pEntityID.ToString();
                        break;
                    // The User entity matches the user directly or through a
                    // FirstEmployeeCompletes group membership, and also requires that no
                    // reservation, contact, account or quote is linked, so it selects notes about
                    // the user alone.
                    case NoteEntity.User:
                        vSqlStr += " AND (UserID = " + pEntityID.ToString() + "  OR (SdNotes.FirstEmployeeCompletes= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND " + pEntityID.ToString() + " IN (SELECT SxEmployeeGroups.UserID FROM SxEmployeeGroups WITH (NOLOCK) WHERE SxEmployeeGroups.EmployeeGroupID = SdNotes.EmployeeGroupID)) )  AND ReservationID IS NULL AND ContactID IS NULL AND AccountID IS NULL AND QuoteID IS NULL";
                        break;
                    case NoteEntity.EmployeeGroup:
                        vSqlStr += " AND EmployeeGroupID = " + pEntityID.ToString();
                        break;
                }
            }

            // Both branches add the same bound: a daily reminder uses today and an explicit date
            // uses pActiveDate. Both values are at midnight when taken from GetCurrentDate().Date,
            // so a note due at 09:00 that day is later than the bound and excluded.
            if (pDailyReminder)
            {
                vSqlStr += " AND DueDate <= @DueDate";
            }
            else if (pActiveDate.HasValue)
            {
                vSqlStr += " AND DueDate <= @DueDate";
            }
            
            return vSqlStr;
        }

        /// <summary>
        /// Loads every note matching the shared filter, mapping each row the same way Load does,
        /// except for how the group name is chosen.
        /// </summary>
        public static async Task<List<SdlNoteModel>> LoadAll(int pUserID, bool pReminded, bool pDailyReminder, NoteEntity pNoteEntity, int pEntityID, DateTime? pActiveDate = null)
        {
            string vSqlStr = "";
            List<SdlNoteModel> vNotes = new List<SdlNoteModel>();

            try
            {
                vSqlStr = getNotesLoadSQLWhere(pUserID, pReminded, pDailyReminder, pNoteEntity, pEntityID, pActiveDate);

                vSqlStr = getNotesSQLStr() + vSqlStr;

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSqlStr);
                    // The parameter mirrors CountNotes, so changing the default date here needs
                    // the same change there to keep counts and lists consistent.
                    DB.AddParameter("@DueDate", DbType.DateTime, (pActiveDate.HasValue ? pActiveDate : (DateTime?)Methods.GetCurrentDate().Date), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlNoteModel vNote = new SdlNoteModel();

                            vNote.NoteID = (await SQLdta.IsDBNullAsync(0)) ? -1 : SQLdta.GetInt32(0);
                            vNote.Description = (await SQLdta.IsDBNullAsync(1)) ? "" : SQLdta.GetString(1);
                            vNote.UserID = (await SQLdta.IsDBNullAsync(2)) ? -1 : SQLdta.GetInt32(2);
                            vNote.ReservationID = (await SQLdta.IsDBNullAsync(3)) ? -1 : SQLdta.GetInt32(3);
                            vNote.DueDate = SQLdta.GetDateTime(4);
                            vNote.FirstName = (await SQLdta.IsDBNullAsync(5)) ? "" : SQLdta.GetString(5);
                            vNote.LastName = (await SQLdta.IsDBNullAsync(6)) ? "" : SQLdta.GetString(6);
                            vNote.IsReminded = !(await SQLdta.IsDBNullAsync(7)) && SQLdta.GetBoolean(7);
                            vNote.ContactID = (await SQLdta.IsDBNullAsync(8)) ? -1 : SQLdta.GetInt32(8);
                            vNote.AccountID = (await SQLdta.IsDBNullAsync(9)) ? -1 : SQLdta.GetInt32(9);
                            vNote.QuoteID = (await SQLdta.IsDBNullAsync(10)) ? -1 : SQLdta.GetInt32(10);
                            // Column 16 is read before the EntityText chain because the group-name
                            // rule below depends on it.
                            vNote.EmployeeGroupID = (await SQLdta.IsDBNullAsync(16)) ? -1 : SQLdta.GetInt32(16);

                            if (vNote.ReservationID > 0)
                            {
                                vNote.EntityText = vNote.ReservationID.ToString() + ((await SQLdta.IsDBNullAsync(11)) ? "" : SQLdta.GetString(11));
                            }
                            else if (vNote.ContactID > 0)
                            {
                                vNote.EntityText = ((await SQLdta.IsDBNullAsync(12)) ? "" : SQLdta.GetString(12));
                            }
                            else if (vNote.AccountID > 0)
                            {
                                vNote.EntityText = ((await SQLdta.IsDBNullAsync(13)) ? "" : SQLdta.GetString(13));
                            }
                            else if (vNote.QuoteID > 0)
                            {
                                vNote.EntityText = vNote.QuoteID.ToString() + ((await SQLdta.IsDBNullAsync(14)) ? "" : SQLdta.GetString(14));
                            }
                            else if (vNote.UserID > 0)
                            {
                                vNote.EntityText = "User";
                            }
                            else
                            {
                                vNote.EntityText = "";
                            }

                            // The group name is filled only for group notes with no assigned user;
                            // a note with both keeps an unset EmployeeGroupName here, unlike Load.
                            if (vNote.EmployeeGroupID > 0 && vNote.UserID <= 0)
                            {
                                vNote.EmployeeGroupName = (await SQLdta.IsDBNullAsync(17)) ? "" : SQLdta.GetString(17);
                            }

                            vNote.UserCreatedID = (await SQLdta.IsDBNullAsync(15)) ? -1 : SQLdta.GetInt32(15);

                            vNote.FirstEmployeeCompletes = (!(await SQLdta.IsDBNullAsync(19)) && SQLdta.GetBoolean(19));
                            vNote.MasterNoteID = (await SQLdta.IsDBNullAsync(20)) ? -1 : SQLdta.GetInt32(20);
                            vNote.BDCReviewID = (await SQLdta.IsDBNullAsync(21)) ? string.Empty : SQLdta.GetString(21);
                            vNote.CreatedByName = getCeratedByUserName(vNote.UserCreatedID);
                            
                            vNotes.Add(vNote);
                        }
                    }
                }
            }
            catch (Exception vEx)
            {
                throw new Exception("Could not load the notes out of the database...", vEx);
            }
            return (vNotes.Count > 0 ? vNotes : new List<SdlNoteModel>());
        }

        /// <summary>
        /// Returns uncompleted notes whose due date falls on a calendar day before pDate; a
        /// positive pUserID limits the result to notes assigned directly to that user, with no
        /// group or unassigned notes added.
        /// </summary>
        public static async Task<List<SdlNoteModel>> LoadAllOverdue(int pUserID, DateTime pDate)
        {
            List<SdlNoteModel> vNotes = new List<SdlNoteModel>();

            try
            {
                // Both sides are cast to DATE, so the time parts are ignored: for pDate of 10
                // March at 15:00, a note due 9 March at 23:59 is included and one due 10 March at
                // 08:00 is not.
                string vSqlStr = getNotesSQLStr() + " WHERE Reminded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND CAST(DueDate AS DATE) < CAST(@DueDate AS DATE)" + ((pUserID > 0) ? " AND UserID=" + pUserID.ToString() : "");

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSqlStr);
                    DB.AddParameter("@DueDate", DbType.DateTime, pDate.Date, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlNoteModel vNote = new SdlNoteModel();

                            vNote.NoteID = (await SQLdta.IsDBNullAsync(0)) ? -1 : SQLdta.GetInt32(0);
                            vNote.Description = (await SQLdta.IsDBNullAsync(1)) ? "" : SQLdta.GetString(1);
                            vNote.UserID = (await SQLdta.IsDBNullAsync(2)) ? -1 : SQLdta.GetInt32(2);
                            vNote.ReservationID = (await SQLdta.IsDBNullAsync(3)) ? -1 : SQLdta.GetInt32(3);
                            vNote.DueDate = SQLdta.GetDateTime(4);
                            vNote.FirstName = (await SQLdta.IsDBNullAsync(5)) ? "" : SQLdta.GetString(5);
                            vNote.LastName = (await SQLdta.IsDBNullAsync(6)) ? "" : SQLdta.GetString(6);
                            vNote.IsReminded = !(await SQLdta.IsDBNullAsync(7)) && SQLdta.GetBoolean(7);
                            vNote.ContactID = (await SQLdta.IsDBNullAsync(8)) ? -1 : SQLdta.GetInt32(8);
                            vNote.AccountID = (await SQLdta.IsDBNullAsync(9)) ? -1 : SQLdta.GetInt32(9);
                            vNote.QuoteID = (await SQLdta.IsDBNullAsync(10)) ? -1 : SQLdta.GetInt32(10);
                            vNote.EmployeeGroupID = (await SQLdta.IsDBNullAsync(16)) ? -1 : SQLdta.GetInt32(16);

                            // Here the group name sits inside the EntityText chain, after quote
                            // and before user: a group note with no user and no other link gets
                            // EmployeeGroupName, and EntityText is not assigned on that branch.
                            if (vNote.ReservationID > 0)
                            {
                                vNote.EntityText = vNote.ReservationID.ToString() + ((await SQLdta.IsDBNullAsync(11)) ? "" : SQLdta.GetString(11));
                            }
                            else if (vNote.ContactID > 0)
                            {
                                vNote.EntityText = ((await SQLdta.IsDBNullAsync(12)) ? "" : SQLdta.GetString(12));
                            }
                            else if (vNote.AccountID > 0)
                            {
                                vNote.EntityText = ((await SQLdta.IsDBNullAsync(13)) ? "" : SQLdta.GetString(13));
                            }
                            else if (vNote.QuoteID > 0)
                            {
                                vNote.EntityText = vNote.QuoteID.ToString() + ((await SQLdta.IsDBNullAsync(14)) ? "" : SQLdta.GetString(14));
                            }
                            else if (vNote.EmployeeGroupID > 0 && vNote.UserID <= 0)
                            {
                                vNote.EmployeeGroupName = (await SQLdta.IsDBNullAsync(17)) ? "" : SQLdta.GetString(17);
                            }
                            else if (vNote.UserID > 0)
                            {
                                vNote.EntityText = "User";
                            }
                            else
                            {
                                vNote.EntityText = "";
                            }

                            vNote.UserCreatedID = (await SQLdta.IsDBNullAsync(15)) ? -1 : SQLdta.GetInt32(15);
                            
                            vNote.FirstEmployeeCompletes = (!(await SQLdta.IsDBNullAsync(19)) && SQLdta.GetBoolean(19));
                            vNote.MasterNoteID = (await SQLdta.IsDBNullAsync(20)) ? -1 : SQLdta.GetInt32(20);
                            vNote.CreatedByName = getCeratedByUserName(vNote.UserCreatedID);

                            vNotes.Add(vNote);
                        }
                    }
                }
            }
            catch (Exception vEx)
            {
                throw new Exception("Could not load the Overdue notes out of the database...", vEx);
            }
            return vNotes;
        }

        /// <summary>
        /// Returns uncompleted notes due on the calendar day of pDate, or on any day when pDate is
        /// DateTime.MinValue; a positive pUserID keeps only notes assigned directly to that user.
        /// </summary>
        public static async Task<List<SdlNoteModel>> LoadAllNotes(int pUserID, DateTime pDate)
        {
            List<SdlNoteModel> vNotes = new List<SdlNoteModel>();

            try
            {
                // The date clause and the @DueDate parameter below are guarded by the same
                // MinValue test, so the parameter is bound exactly when the SQL refers to it.
                string vSqlStr = getNotesSQLStr() + " WHERE Reminded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ((pDate != DateTime.MinValue) ? " AND CAST(DueDate AS DATE) = CAST(@DueDate AS DATE)" : "") + ((pUserID > 0) ? " AND UserID=" + pUserID.ToString() : "");

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSqlStr);
                    // Binding @DueDate without the matching clause, or the reverse, would break
                    // the command, so these two conditions have to change together.
                    if (pDate != DateTime.MinValue)
                    {
                        DB.AddParameter("@DueDate", DbType.DateTime, pDate.Date, ParameterDirection.Input);
                    }
                    
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlNoteModel vNote = new SdlNoteModel();

                            vNote.NoteID = (await SQLdta.IsDBNullAsync(0)) ? -1 : SQLdta.GetInt32(0);
                            vNote.Description = (await SQLdta.IsDBNullAsync(1)) ? "" : SQLdta.GetString(1);
                            vNote.UserID = (await SQLdta.IsDBNullAsync(2)) ? -1 : SQLdta.GetInt32(2);
                            vNote.ReservationID = (await SQLdta.IsDBNullAsync(3)) ? -1 : SQLdta.GetInt32(3);
                            vNote.DueDate = SQLdta.GetDateTime(4);
                            vNote.FirstName = (await SQLdta.IsDBNullAsync(5)) ? "" : SQLdta.GetString(5);
                            vNote.LastName = (await SQLdta.IsDBNullAsync(6)) ? "" : SQLdta.GetString(6);
                            vNote.IsReminded = !(await SQLdta.IsDBNullAsync(7)) && SQLdta.GetBoolean(7);
                            vNote.ContactID = (await SQLdta.IsDBNullAsync(8)) ? -1 : SQLdta.GetInt32(8);
                            vNote.AccountID = (await SQLdta.IsDBNullAsync(9)) ? -1 : SQLdta.GetInt32(9);
                            vNote.QuoteID = (await SQLdta.IsDBNullAsync(10)) ? -1 : SQLdta.GetInt32(10);
                            vNote.EmployeeGroupID = (await SQLdta.IsDBNullAsync(16)) ? -1 : SQLdta.GetInt32(16);

                            // This mapping matches LoadAllOverdue, group-name branch inside the
                            // chain included.
                            if (vNote.ReservationID > 0)
                            {
                                vNote.EntityText = vNote.ReservationID.ToString() + ((await SQLdta.IsDBNullAsync(11)) ? "" : SQLdta.GetString(11));
                            }
                            else if (vNote.ContactID > 0)
                            {
                                vNote.EntityText = ((await SQLdta.IsDBNullAsync(12)) ? "" : SQLdta.GetString(12));
                            }
                            else if (vNote.AccountID > 0)
                            {
                                vNote.EntityText = ((await SQLdta.IsDBNullAsync(13)) ? "" : SQLdta.GetString(13));
                            }
                            else if (vNote.QuoteID > 0)
                            {
                                vNote.EntityText = vNote.QuoteID.ToString() + ((await SQLdta.IsDBNullAsync(14)) ? "" : SQLdta.GetString(14));
                            }
                            else if (vNote.EmployeeGroupID > 0 && vNote.UserID <= 0)
                            {
                                vNote.EmployeeGroupName = (await SQLdta.IsDBNullAsync(17)) ? "" : SQLdta.GetString(17);
                            }
                            else if (vNote.UserID > 0)
                            {
                                vNote.EntityText = "User";
                            }
                            else
                            {
                                vNote.EntityText = "";
                            }

                            vNote.UserCreatedID = (await SQLdta.IsDBNullAsync(15)) ? -1 : SQLdta.GetInt32(15);

                            vNote.FirstEmployeeCompletes = (!(await SQLdta.IsDBNullAsync(19)) && SQLdta.GetBoolean(19));
                            vNote.MasterNoteID = (await SQLdta.IsDBNullAsync(20)) ? -1 : SQLdta.GetInt32(20);
                            vNote.CreatedByName = getCeratedByUserName(vNote.UserCreatedID);

                            vNotes.Add(vNote);
                        }
                    }
                }
            }
            catch (Exception vEx)
            {
                throw new Exception("Could not load the Overdue notes out of the database...", vEx);
            }
            return vNotes;
        }

        /// <summary>
        /// Reports whether any uncompleted note (Reminded false) is linked to the given entity,
        /// delegating the row test to DBUtils.RowsExist on SdNotes.NoteID.
        /// </summary>
        public static async Task<bool> Exist(int pEntityID, NoteEntity pNoteEntity)
        {
            string vSQLStr = "";
            vSQLStr = " WHERE Reminded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);

            if (pNoteEntity != NoteEntity.NoEntity)
            {
                switch (pNoteEntity)
                {
                    case NoteEntity.Reservation:
                        vSQLStr += " AND ReservationID = " + pEntityID.ToString();
                        break;
                    case NoteEntity.Contact:
                        vSQLStr += " AND ContactID = " + pEntityID.ToString();
                        break;
                    case NoteEntity.Account:
                        vSQLStr += " AND AccountID = " + pEntityID.ToString();
                        break;
                    case NoteEntity.Quote:
                        vSQLStr += " AND QuoteID = " + pEntityID.ToString();
                        break;
                    case NoteEntity.User:
                        // The User case here matches UserID alone, without the group-membership
                        // alternative that getNotesLoadSQLWhere uses for the same entity.
                        vSQLStr += " AND UserID = " + pEntityID.ToString() + " AND ReservationID IS NULL AND ContactID IS NULL AND AccountID IS NULL AND QuoteID IS NULL";
                        break;

                }
            }

            // An entity value without a case, EmployeeGroup included, leaves only the Reminded
            // filter, so the result is true if any uncompleted note exists at all.
            return await DBUtils.RowsExist("SdNotes", "NoteID", vSQLStr);
        }

        /// <summary>
        /// Moves every note on a quote to a reservation by setting ReservationID and clearing
        /// QuoteID in one UPDATE; returns true when at least one note moved.
        /// </summary>
        public static async Task<bool> TransferNoteFromQuoteToReservation(int pQuoteID, int pReservationID)
        {
            try
            {
                string vStrSql = "UPDATE SdNotes SET ReservationID=@ReservationID,QuoteID=@QuoteID WHERE QuoteID=@QuoteIDWhere";
                // A quote ID of zero or below skips the database and returns false.
                if (pQuoteID > 0)
                {
                    using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(vStrSql);
                        DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pReservationID), ParameterDirection.Input);
                        // QuoteID is set from -1 through SQLSetIdParm, the same helper Save uses
                        // for unset IDs, while the WHERE clause uses a separate parameter holding
                        // the real quote ID.
                        DB.AddParameter("@QuoteID", DbType.Int32, DBUtils.SQLSetIdParm(-1), ParameterDirection.Input);
                        DB.AddParameter("@QuoteIDWhere", DbType.Int32, DBUtils.SQLSetIdParm(pQuoteID), ParameterDirection.Input);

                        return await DB.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception vEx)
            {
                throw new Exception("Could not transfer note from quote to reservation...", vEx);
            }
            return false;
        }

        /// <summary>
        /// Completes notes in bulk: sets Reminded true, appends a completion date to each
        /// description, then tells the online portal; returns false for a null or empty list or
        /// when no row was updated.
        /// </summary>
        public static async Task<bool> MarkCompleted(List<int> pNoteIDs)
        {
            bool completed = false;
            // Checked before building SQL because an empty IN () list is not valid SQL.
            if (pNoteIDs == null||pNoteIDs.Count<=0)
            {                
                return false;                   
            }
            try
            {
                // CONVERT style 103 formats the date as dd/mm/yyyy, so a note completed on 5 March
                // 2024 gains " - Note completed on 05/03/2024". The text is appended every time,
                // so completing a note twice appends twice.
                string vStrSql = "UPDATE SdNotes SET Description=(Description + ' - Note completed on ' + CONVERT(VARCHAR(10), @CurrentDate, 103)), Reminded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " WHERE NoteID IN (" + string.Join<int>(",", pNoteIDs.Select(x=>x)) + ")";
                
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vStrSql);
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                    int vTransactions = await DB.ExecuteNonQuery();
                    completed = vTransactions > 0;                    
                }

                // The portal is contacted only after the update statement has run and changed at
                // least one row; an exception from the portal step reaches the caller wrapped in
                // this method's exception.
                if (completed)
                {
                    await completeNotesOnOnlinePortal(pNoteIDs);
                }
            }
            catch (Exception vEx)
            {
                throw new Exception("Could not Complete Notes...", vEx);
            }
            return completed;
        }

        /// <summary>
        /// Collects the OnlinePortalNoteID of each given note that has one and posts that list to
        /// "/OnlinePortal/CompleteNotes" through the global API wrapper.
        /// </summary>
        private static async Task<bool> completeNotesOnOnlinePortal(List<int> pNoteIDs)
        {
            bool success = false;
            // The IS NOT NULL filter keeps local-only notes out of the list sent to the portal;
            // the post still runs when the list ends up empty.
            string vStrSql = "SELECT OnlinePortalNoteID FROM SdNotes WITH (NOLOCK) WHERE NoteID in (" + string.Join<int>(",", pNoteIDs) + ") AND OnlinePortalNoteID IS NOT NULL";

            List<int> onlinePortalNoteIDs = new List<int>();
            try
            {
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vStrSql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            onlinePortalNoteIDs.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }

                // Runs after the reader and handler are disposed, so no database connection stays
                // open during the HTTP call.
                await new CommunicationWrapper(APIs.Global).PostAsync<bool>("/OnlinePortal/CompleteNotes", onlinePortalNoteIDs);
            }
            catch (Exception vEx)
            {
                throw new Exception("Could not complete notes on agent portal", vEx);
            }
            return success;
        }

        /// <summary>
        /// Reports whether the group has notes with Reminded true, by counting them.
        /// </summary>
        public static async Task<bool> ActiveNotesOnGroup(int pEmployeeGroupID)
        {
            try
            {
                // The group ID is an int, so the concatenated filter holds only a number.
                string vSqlStr = "SELECT COUNT(NoteID) FROM SdNotes WITH (NOLOCK) WHERE Reminded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND EmployeeGroupID=" + pEmployeeGroupID.ToString();

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSqlStr);
                    using (DbDataReader SQLData = await DB.ExecuteReader(true))
                    {
                        // No row, or any exception, falls through to the final return true, so a
                        // caller sees true whenever the count cannot be read.
                        if (SQLData.HasRows)
                        {
                            if (await SQLData.ReadAsync())
                            {
                                return ((await DB.SQLGetId(SQLData, 0)) > 0);
                            }
                        }
                    }
                }
            }
            catch (Exception vEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TransactionLog, "", vEx, false);
            }

            // Reached only when no count was read or an exception was logged as a TransactionLog
            // entry.
            return true;
        }

        /// <summary>
        /// Deletes, within one employee group, the master note, its child notes, the given note and
        /// that note's children; returns true if any row was deleted, false on none or on a logged
        /// error.
        /// </summary>
        public static async Task<bool> RemoveGroupNote(int pEmployeeGroupID, int pMasterNoteID, int pNoteID)
        {
            try
            {
                // With group 5, master 100 and note 103, rows in group 5 whose NoteID is 100 or
                // 103, or whose MasterNoteID is 100 or 103, are removed; rows of other groups stay
                // even when linked to those IDs.
                string vSqlStr = "DELETE FROM SdNotes WHERE EmployeeGroupID = " + pEmployeeGroupID.ToString() + " AND (NoteID = " + pMasterNoteID.ToString() + " OR MasterNoteID = " + pMasterNoteID.ToString() + " OR NoteID = " + pNoteID.ToString() + " OR MasterNoteID = " + pNoteID.ToString() + ")";

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSqlStr);

                    return (await DB.ExecuteNonQuery()) > 0;
                }
            }
            catch (Exception vEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TransactionLog, "", vEx, false);
            }

            return false;
        }

        /// <summary>
        /// Deletes one note by ID; returns false when nothing matched or when the error was logged
        /// and swallowed.
        /// </summary>
        public static async Task<bool> DeleteNoteByID(int pNoteID)
        {
            try
            {
                string vSqlStr = "DELETE FROM SdNotes WHERE NoteID = " + pNoteID.ToString();

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSqlStr);

                    return (await DB.ExecuteNonQuery()) > 0;
                }
            }
            catch (Exception vEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TransactionLog, "", vEx, false);
            }

            return false;
        }

        /// <summary>
        /// True when the group has at least one note with Reminded true; unlike ActiveNotesOnGroup
        /// this relies on DBUtils.RowsExist, so its error handling is that helper's.
        /// </summary>
        public static async Task<bool> CheckNotesExistOnGroupID(int pEmployeeGroupID)
        {
            return await DBUtils.RowsExist("SdNotes", "NoteID", "WHERE Reminded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND EmployeeGroupID = " + pEmployeeGroupID.ToString());
        }

        /// <summary>
        /// Runs the same group delete as RemoveGroupNote but returns nothing, so callers cannot
        /// tell how many rows were removed or whether it failed.
        /// </summary>
        public static async Task DeleteNoteFromGroup(int pEmployeeGroupID, int pMasterNoteID, int pNoteID)
        {
            try
            {
                // The filter matches RemoveGroupNote's, so a change to which notes count as a
                // group's family belongs in both places.
                string vSqlStr = "DELETE FROM SdNotes WHERE EmployeeGroupID = " + pEmployeeGroupID.ToString() + " AND (NoteID = " + pMasterNoteID.ToString() + " OR MasterNoteID = " + pMasterNoteID.ToString() + " OR NoteID = " + pNoteID.ToString() + " OR MasterNoteID = " + pNoteID.ToString() + ")";

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSqlStr);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception vEx)
            {
                // Errors are logged as TransactionLog entries and not rethrown, so the task always
                // completes normally.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.TransactionLog, "", vEx, false);
            }
        }
    }
}
