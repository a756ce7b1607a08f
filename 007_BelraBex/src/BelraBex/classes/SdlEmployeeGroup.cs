/*
 * Reads, lists, saves and deactivates employee groups held in SdlEmployeeGroups, with membership
 * kept as SxEmployeeGroups rows that each pair a UserID with an EmployeeGroupID. Every method is
 * static and gets its own database handler, except linkEmployees, which reuses the handler and
 * transaction Save passes in so that the group write and the membership rewrite commit or roll
 * back together. Load rebuilds the member list from a comma-joined string built by its query,
 * while LoadAll and LoadGroups return groups without members. Failures are wrapped in a new
 * exception and rethrown, except in Deactivate, which logs and returns false.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;

namespace BelraBex
{
    public class SdlEmployeeGroup
    {
        public static async Task<SdlEmployeeGroupModel> Load(int pGroupID)
        {
            SdlEmployeeGroupModel employeeGroup = new SdlEmployeeGroupModel();
            // A zero or negative ID skips the database and returns a freshly constructed model
            // rather than null.
            if (pGroupID <= 0)
            {
                return employeeGroup;
            }
            try
            {
                // The subquery appends ", " after every member UserID, so a group with users 5 and
                // 9 yields the single string "5, 9, " in column 4, and a group with no members
                // yields NULL.
                string strSQL = " SELECT G.EmployeeGroupID,G.GroupName,G.RespUserID,G.IsActive,(SELECT CAST(Sx.UserID AS NVARCHAR) + \', \' as [text()] FROM SxEmployeeGroups Sx WITH (NOLOCK) WHERE Sx.EmployeeGroupID = G.EmployeeGroupID  FOR XML PATH(\'\')) FROM SdlEmployeeGroups G WITH (NOLOCK) WHERE G.EmployeeGroupID=" + pGroupID.ToString();

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            // Each row read overwrites the same model, so if several rows came
                            // back the last one would win.
                            while (await SQLdta.ReadAsync())
                            {
                                employeeGroup.EmployeeGroupID = await DB.SQLGetId(SQLdta, 0);
                                employeeGroup.EmployeeGroupName = await DB.SQLGetString(SQLdta, 1);
                                employeeGroup.ResponsibleEmployeeID = await DB.SQLGetId(SQLdta, 2);
                                // A NULL IsActive is read as false; GetBoolean is reached only
                                // when the column is not NULL.
                                employeeGroup.IsActive = !await SQLdta.IsDBNullAsync(3) && SQLdta.GetBoolean(3);
                                string retstr = await DB.SQLGetString(SQLdta, 4);
                                // When there are no members, EmployeeIDs is left as the model's
                                // constructor set it.
                                if (!string.IsNullOrEmpty(retstr))
                                {
                                    string[] str = retstr.Split(',');
                                    // Drops the last piece, which is the blank left after the
                                    // trailing ", ": "5, 9, " splits into "5", " 9", " ", and only
                                    // "5" and " 9" are kept. int.Parse accepts the leading space,
                                    // giving 5 and 9.
                                    str = str.Take(str.Count() - 1).ToArray();
                                    int[] result = Array.ConvertAll(str, s => int.Parse(s));

                                    employeeGroup.EmployeeIDs = result.ToList();
                                }
                            }
                        }
                        // Returns the model even when no row matched, so callers get an object
                        // with its default values, not null.
                        return employeeGroup;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load employees group...", ex);
            }
        }

        public static async Task<SdlEmployeeGroupModel> Save(SdlEmployeeGroupModel pModel)
        {
            pModel.Saved = false;

            string SQLStr = string.Empty;
            // Only a negative ID is treated as new; an ID of zero goes to the UPDATE branch.
            if (pModel.EmployeeGroupID < 0)
            {
                // The new key comes from the sequence before the INSERT and is written back onto
                // the caller's model.
                pModel.EmployeeGroupID = await SdlSequence.GetNextValue("SdlEmployeeGroups");
                SQLStr = "INSERT INTO SdlEmployeeGroups ( EmployeeGroupID,GroupName,RespUserID,IsActive) " +
                        "VALUES (" + DBUtils.SQLSetIdStr(pModel.EmployeeGroupID) + "," +
                        DBUtils.SQLString(pModel.EmployeeGroupName) + "," +
                        DBUtils.SQLSetIdStr(pModel.ResponsibleEmployeeID) + "," +
                        DatabaseHandler.SQLBoolean(pModel.IsActive) + ")";
            }
            else
            {
                SQLStr = "UPDATE SdlEmployeeGroups SET " +
                    " GroupName=" + DBUtils.SQLString(pModel.EmployeeGroupName) +
                    ",RespUserID=" + DBUtils.SQLSetIdStr(pModel.ResponsibleEmployeeID) +
                    ",IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive) +
                    " WHERE EmployeeGroupID=" + DBUtils.SQLSetIdStr(pModel.EmployeeGroupID);
            }
            // Not wrapped in using because the same handler must reach linkEmployees inside the
            // transaction; the finally block disposes it.
            IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                DB.CreateCommand(SQLStr, dbTran);
                // Saved is true only when exactly one row was affected, and membership is
                // rewritten only in that case.
                pModel.Saved = await DB.ExecuteNonQuery() == 1;
                if(pModel.Saved)
                {
                    await linkEmployees(pModel, DB, dbTran);
                }

                // Commit comes after both the group write and the member links, so a failure in
                // linkEmployees rolls back the group change too.
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // Rollback runs only while the transaction still has a connection.
                if (dbTran != null && dbTran.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not save employees group...", ex);
            }
            finally
            {
                if (dbTran != null) dbTran.Dispose();
                if (DB != null) DB.Dispose();
            }
            // Returns the same instance passed in, now carrying Saved and, for inserts, the new
            // ID.
            return pModel;
        }

        /// <summary>
        /// Replaces a group's membership: deletes every existing link row for the group, then
        /// inserts one row per entry in EmployeeIDs, each with its own sequence-generated LinkID.
        /// </summary>
        private static async Task<bool> linkEmployees(SdlEmployeeGroupModel pModel, IDatabase pDB, DbTransaction pDBTran)
        {
            bool retVal = false;
            if(pModel.EmployeeGroupID <= 0)
            {
                return retVal;
            }
            try
            {
                string SQLStr = "DELETE FROM SxEmployeeGroups WHERE EmployeeGroupID = " + pModel.EmployeeGroupID;
                pDB.CreateCommand(SQLStr, pDBTran);
                // The result of the DELETE is overwritten by each INSERT, so the returned flag
                // reflects only the last statement run; Save does not read it.
                retVal = await pDB.ExecuteNonQuery() == 1;
                if(pModel.EmployeeIDs.Count > 0)
                {
                    int linkID = -1;
                    foreach (int empID in pModel.EmployeeIDs)
                    {
                        linkID = await SdlSequence.GetNextValue("SxEmployeeGroups");
                        SQLStr = "INSERT INTO SxEmployeeGroups ( LinkID,UserID,EmployeeGroupID) " +
                        "VALUES (" + DBUtils.SQLSetIdStr(linkID) + "," +
                        DBUtils.SQLSetIdStr(empID) + "," +
                        DBUtils.SQLSetIdStr(pModel.EmployeeGroupID) + ")";
                        pDB.CreateCommand(SQLStr, pDBTran);
                        retVal = await pDB.ExecuteNonQuery() == 1;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not link employees to group...", ex);
            }
            return retVal;
        }

        public static async Task<List<SdlEmployeeGroupModel>> LoadGroups(bool pIsActive)
        {
            // true returns only active groups, filtered in SQL. false does not mean "all": it
            // loads every group and keeps only the inactive ones in memory.
            if (pIsActive)
            {
                return await LoadAll(true);
            }
            return (await LoadAll(false)).Where(g => !g.IsActive).ToList();
        }

        public static async Task<List<SdlEmployeeGroupModel>> LoadAll(bool pOnlyActive = false)
        {
            List<SdlEmployeeGroupModel> empGroups = new List<SdlEmployeeGroupModel>();
            try
            {
                // The WHERE clause is added only when pOnlyActive is true; otherwise every group
                // is returned.
                string strSQL = " SELECT EmployeeGroupID,GroupName,RespUserID,IsActive FROM SdlEmployeeGroups WITH (NOLOCK)" + (pOnlyActive ? " WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) : "");

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Only the four group columns are read here, so EmployeeIDs is not
                                // populated.
                                SdlEmployeeGroupModel empGroup = new SdlEmployeeGroupModel();
                                empGroup.EmployeeGroupID = await DB.SQLGetId(SQLdta, 0);
                                empGroup.EmployeeGroupName = await DB.SQLGetString(SQLdta, 1);
                                empGroup.ResponsibleEmployeeID = await DB.SQLGetId(SQLdta, 2);
                                empGroup.IsActive = !await SQLdta.IsDBNullAsync(3) && SQLdta.GetBoolean(3);
                                empGroups.Add(empGroup);
                            }
                        }
                        return empGroups;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load all employee groups...", ex);
            }
        }

        public static async Task<bool> Deactivate(int pEmployeeGroupID, int pActiveUserID)
        {
            // Both IDs must be positive, or the method returns false without touching the
            // database.
            if(pEmployeeGroupID <= 0 || pActiveUserID <= 0)
            {
                return false;
            }
            try
            {
                string strSQL = "UPDATE SdlEmployeeGroups SET IsActive=" + DatabaseHandler.SQLBoolean(false) + " WHERE EmployeeGroupID=" + pEmployeeGroupID.ToString();

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    // True when at least one row was updated; an unknown group ID gives false.
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                // The error is logged against the cached active venue and not rethrown, so the
                // caller only sees false.
                CustomLogger.CreateLog(Convert.ToInt32(SdlCache.ActiveVenue.VenueID), LordaliaLogType.LordaliaGeneralLog, "", ex);
            }
            return false;
        }
    }
}
