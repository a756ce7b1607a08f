/*
 * Uses the table list in SdlCache.Tables as a schema catalogue. With it, string values are cut to
 * column widths, and ID columns are rewritten or deleted across the whole database. Column lists
 * are loaded lazily per table through Table.ReadColumns and kept on the cached TableModel, so
 * later calls reuse them. The merge methods first repoint every matching column from each old ID
 * to the main ID, and only then delete the old row from its owning table. Every data change goes
 * through changeID or deleteID, which build a statement from names and integers and run it on a
 * fresh handler. LoadAll produces the uppercase table names that the other methods look up.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class Tables
    {
        /// <summary>
        /// Looks the table up by its uppercased name in the cache. Columns are read from the
        /// database only when the cached list is null or empty, and they are stored on the cached
        /// model so later calls skip the query. Returns null when the table is not in the cache.
        /// </summary>
        public static async Task<List<ColumnModel>> TableColumns(string pTableName)
        {
            TableModel Current = SdlCache.Tables.Find(T => (T.Name == pTableName.ToUpper()));
            if (Current != null)
            {
                if (Current.Columns == null || Current.Columns.Count <= 0)
                {
                    // ReadColumns sets Columns on the model it is given and returns that same
                    // model, so the cached entry itself gains the list.
                    Current = await BelraBex.Table.ReadColumns(Current, pTableName);
                }
                return Current.Columns;
            }
            return null;
        }

        /// <summary>
        /// Prepares a value to be bound as a command parameter. It is not quoted and its
        /// apostrophes are not doubled; see setStringPar.
        /// </summary>
        public static async Task<string> SQLStringParm(string pTableName, string pColumnName, string pString, bool pMayNull)
        {
            return await setStringPar(pTableName, pColumnName, pString, pMayNull);
        }

        /// <summary>
        /// Prepares a value for pasting into SQL text as a quoted literal; see setString.
        /// </summary>
        public static async Task<string> SQLString(string pTableName, string pColumnName, string pString, bool pMayNull)
        {
            return await setString(true, pTableName, pColumnName, pString, pMayNull);
        }

        /// <summary>
        /// Trims the value, cuts it to the column's length, doubles single quotes and optionally
        /// wraps it in quotes. Example with a 4-character column: "  O'Brien " trims to "O'Brien",
        /// cuts to "O'Br", escapes to "O''Br" and is returned as "'O''Br'". The cut counts
        /// characters before the doubling.
        /// </summary>
        private static async Task<string> setString(bool addQuotes, string pTableName, string pColumnName, string pString, bool pMayNull)
        {
            if (pString == null || pString.Length <= 0)
            {
                // Empty input gives the SQL keyword NULL when null is allowed, otherwise the
                // literal '?' so the column still receives a value.
                return pMayNull ? "NULL" : "'?'";
            }

            string RetString = pString.Trim();
            int length = await DBColumnLength(pTableName, pColumnName);
            // A length of zero or less skips truncation and keeps the whole trimmed value.
            if (length > 0)
                RetString = (RetString.Length > length ? RetString.Substring(0, length).Trim() : RetString.Trim());

            RetString = RetString.Trim().Replace("'", "''");

            if (addQuotes)
                RetString = "'" + RetString + "'";

            return RetString;
        }

        /// <summary>
        /// Trims and truncates like setString, but the result is meant to be bound as a parameter.
        /// It is never quoted, and apostrophes become the typographic ’ instead of being doubled.
        /// </summary>
        private static async Task<string> setStringPar(string pTableName, string pColumnName, string pString, bool pMayNull)
        {
            if (pString == null || pString.Length <= 0)
            {
                return pMayNull ? DBNull.Value.ToString() : "";
            }

            string RetString = pString.Trim();
            int length = await DBColumnLength(pTableName, pColumnName);
            if (length > 0)
                RetString = (RetString.Length > length ? RetString.Substring(0, length).Trim() : RetString.Trim());

            return RetString.Replace("'", "’");
        }

        /// <summary>
        /// Finds the declared length of a column in the cached column list, matching on the
        /// uppercased column name. A column that is not found gives a limit of 200.
        /// </summary>
        private static async Task<int> DBColumnLength(string pTableName, string pColumnName)
        {

            ColumnModel Current = (await TableColumns(pTableName)).Find(C => (C.Name == pColumnName.ToUpper()));
            if (Current != null)
            {
                return Current.Length;
            }
            return 200;
        }

        /// <summary>
        /// Folds each product in pProducts into pMainProductID; IDs of zero or less, or equal to
        /// the main ID, are skipped. For every other ID, each cached table not starting with SV has
        /// its PRODUCTID and _PRODUCTID columns repointed, and only then is the old SDLPRODUCTS row
        /// deleted. Always returns true; failures surface as exceptions from changeID or deleteID.
        /// </summary>
        public static async Task<bool> MergeProducts(List<MergedProducts> pProducts, int pMainProductID, bool pIsAccomodation, int pActiveUserID)
        {
            int oldID = -1;

            foreach (MergedProducts P in pProducts)
            {
                oldID = P.ProductID;
                if (oldID > 0 && oldID != pMainProductID)
                {
                    List<TableModel> TBLModels = SdlCache.Tables;
                    foreach (TableModel T in TBLModels)
                    {
                        if (T.Name.Trim().ToUpper().Substring(0, 2) != "SV")
                        {    //Not starting with SV
                            foreach (ColumnModel C in await TableColumns(T.Name))
                            {
                                // IndexOf >= 0 matches _PRODUCTID anywhere in the column name, not
                                // only at its end.
                                if (C.Name == "PRODUCTID" || (C.Name.IndexOf("_PRODUCTID") >= 0))
                                {    //ends with "_PRODUCTID"
                                    // In SDLPRODUCTS only the _PRODUCTID columns are repointed.
                                    // Rewriting its own PRODUCTID would move the old row's key
                                    // onto the main ID, and the delete by old ID at the end would
                                    // then find no row.
                                    if (T.Name != "SDLPRODUCTS")
                                    {
                                        await changeID(T.Name, C.Name, pMainProductID, oldID);
                                    }
                                    else
                                    {
                                        //Table SDLProducts - Need To Go Deeper - ALL SDL Tables ending: _ProductID Need To Be Changed - and Not Accommodation
                                        if (C.Name.IndexOf("_PRODUCTID") >= 0)
                                        {
                                            // The activity is logged only when this update changed
                                            // at least one SDLPRODUCTS row.
                                            if (await changeID(T.Name, C.Name, pMainProductID, oldID))
                                            {
                                                await SdlActivityLog.AddActivity("User merged two products: " + SdlCache.Products.Find(PP => PP.ProductID == oldID).Name + " and " + SdlCache.Products.Find(PP => PP.ProductID == oldID).Description, ActivityCategory.FIN, -1, pActiveUserID);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Deleting only after every scanned column has been repointed means the
                    // scanned tables are not left referring to the removed product.
                    await deleteID("SDLPRODUCTS", "PRODUCTID", oldID);
                }
            }
            return true;
        }

        /// <summary>
        /// Removes every row that refers to pContactID through a CONTACTID or _CONTACTID column, in
        /// two passes. Tables starting with SX are cleared first, then all others except SV tables
        /// and SDCONTACTS itself. The contact row in SDCONTACTS is left for DeleteSDContact.
        /// </summary>
        public static async Task DeleteDatabaseContacts(int pContactID)
        {
            List<TableModel> TBLModels = SdlCache.Tables;
            foreach (TableModel T in TBLModels)
            {
                if (T.Name.Trim().ToUpper().Substring(0, 2) == "SX") //Starts With SX
                {
                    foreach (ColumnModel C in await TableColumns(T.Name))
                    {
                        if (C.Name == "CONTACTID" || (C.Name.IndexOf("_CONTACTID") >= 0)) //ends with "_CONTACTID"
                        {
                            await deleteID(T.Name, C.Name, pContactID);
                        }
                    }
                }
            }
            foreach (TableModel T in TBLModels)
            {
                // The SX and SV prefixes are compared in uppercase, while SDCONTACTS is compared
                // against the name as stored, which LoadAll keeps uppercase.
                if (T.Name.Trim().ToUpper().Substring(0, 2) != "SX" && T.Name.Trim().ToUpper().Substring(0, 2) != "SV" && T.Name != "SDCONTACTS")
                {    //Not starting with SX or SV
                    List<ColumnModel> LCols = await TableColumns(T.Name);
                    foreach (ColumnModel C in LCols)
                    {
                        if (C.Name == "CONTACTID" || (C.Name.IndexOf("_CONTACTID") >= 0))
                        {    //ends with "_CONTACTID"
                            await deleteID(T.Name, C.Name, pContactID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans only SDCONTACTS. It deletes rows where CONTACTID or any _CONTACTID column equals
        /// pContactID, so rows that only point at the contact go together with the contact row.
        /// </summary>
        public static async Task DeleteSDContact(int pContactID)
        {
            List<TableModel> TBLModels = SdlCache.Tables;
            foreach (TableModel T in TBLModels)
            {
                if (T.Name == "SDCONTACTS")
                {
                    foreach (ColumnModel C in await TableColumns(T.Name))
                    {
                        if (C.Name == "CONTACTID" || (C.Name.IndexOf("_CONTACTID") >= 0))
                        {    //ends with "_CONTACTID"
                            await deleteID(T.Name, C.Name, pContactID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same repoint-then-delete scheme as MergeProducts, for contacts. Returns the
        /// result of the last SDCONTACTS delete, so it is false when no ID qualified or when that
        /// delete removed no row.
        /// </summary>
        public static async Task<bool> UpdateContactIDsAfterMerge(List<int> pContactIDs, int pMainContactID)
        //Change the contactID in columns with the name: _CONTACTID and delete the old contact
        {
            int oldID = -1;
            bool Retval = false;

            int selectedContacts = pContactIDs.Count;
            foreach (int contactID in pContactIDs)
            {
                oldID = contactID;
                if (oldID > 0 && oldID != pMainContactID)
                {
                    string oldContactName = string.Empty;
                    // The name is fetched only when exactly two IDs were passed in.
                    if (selectedContacts == 2)
                        oldContactName = await SdlContact.GetNameSurname(oldID);
                    List<TableModel> TBLModels = SdlCache.Tables;
                    foreach (TableModel T in TBLModels)
                    {
                        if (T.Name.Trim().ToUpper().Substring(0, 2) != "SV")
                        {   //Not starting with SV
                            List<ColumnModel> Cols = await TableColumns(T.Name);
                            foreach (ColumnModel C in Cols)
                            {
                                if (C.Name == "CONTACTID" || (C.Name.IndexOf("_CONTACTID") >= 0))
                                {    //ends with "_CONTACTID"
                                    // In SDCONTACTS only _CONTACTID columns change. Its own
                                    // CONTACTID key must stay on oldID so the delete below can
                                    // find the row.
                                    if (T.Name != "SDCONTACTS")
                                    {
                                        await changeID(T.Name, C.Name, pMainContactID, oldID);
                                    }
                                    else
                                    {
                                        //Table SDCONTACTS - Need To Go Deeper - ALL SDX Tables ending: _CONTACTID Need To Be Changed
                                        if (C.Name.IndexOf("_CONTACTID") >= 0)
                                        {
                                            await changeID(T.Name, C.Name, pMainContactID, oldID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Overwritten on each pass, so only the last deleted contact decides the
                    // result.
                    Retval = await deleteID("SDCONTACTS", "CONTACTID", oldID);
                }
            }
            return Retval;
        }



        /// <summary>
        /// Merges accounts the same way, but matches column names case-insensitively. SUPPLIERID
        /// and _SUPPLIERID columns are treated as account references too. Returns the outcome of
        /// the last SDLPASTELMAPPINGS delete.
        /// </summary>
        public static async Task<bool> UpdateAccountIDsAfterMerge(List<int> pAccountIDs, int pMainAccountID)
        //Change the AccountID in columns with the name: _ACCOUNTID and delete the old account
        {
            int oldID = -1;
            bool Retval = false;

            foreach (int pAccountID in pAccountIDs)
            {
                oldID = pAccountID;
                if (oldID > 0 && oldID != pMainAccountID)
                {
                    List<TableModel> TBLModels = SdlCache.Tables;
                    foreach (TableModel T in TBLModels)
                    {
                        if (T.Name.Trim().ToUpper().Substring(0, 2) != "SV")
                        {    //Not starting with SV
                            List<ColumnModel> Cols = await TableColumns(T.Name);
                            foreach (ColumnModel C in Cols)
                            {
                                if (C.Name.ToUpper() == "ACCOUNTID" || (C.Name.ToUpper().IndexOf("_ACCOUNTID") >= 0) || (C.Name.ToUpper() == "SUPPLIERID" || (C.Name.ToUpper().IndexOf("_SUPPLIERID") >= 0)))
                                {    //ends with "_ACCOUNTID"
                                    // In SDACCOUNTS only _ACCOUNTID columns change; the ACCOUNTID
                                    // key and the supplier columns there keep oldID until the row
                                    // is deleted.
                                    if (T.Name.ToUpper() != "SDACCOUNTS")
                                    {
                                        await changeID(T.Name, C.Name, pMainAccountID, oldID);
                                    }
                                    else
                                    {
                                        //Table SDACCOUNTS - Need To Go Deeper - ALL SDX Tables ending: _ACCOUNTID Need To Be Changed
                                        if (C.Name.ToUpper().IndexOf("_ACCOUNTID") >= 0)
                                        {
                                            await changeID(T.Name, C.Name, pMainAccountID, oldID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The old account is removed from SDACCOUNTS and from SDLPASTELMAPPINGS; the
                    // second result replaces the first.
                    Retval = await deleteID("SDACCOUNTS", "ACCOUNTID", oldID);
                    Retval = await deleteID("SDLPASTELMAPPINGS", "ACCOUNTID", oldID);
                }
            }
            return Retval;
        }


        /// <summary>
        /// Runs UPDATE table SET column = newID WHERE column = oldID on a new handler and reports
        /// whether any row changed. Table and column names go into the SQL text exactly as given,
        /// so callers pass names taken from the cached schema. Any failure is rethrown as "Could
        /// not change ID" with the cause as inner exception.
        /// </summary>
        private static async Task<bool> changeID(string tableName, string columnName, int newID, int oldID)
        {
            try
            {
                string LCommand = "UPDATE " + tableName + " SET " + columnName + "=" + DBUtils.SQLSetIdStr(newID) + " WHERE " + columnName + "=" + oldID.ToString();
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(LCommand);
                    DB.SetCommandTimeout(0);
                    return ((await DB.ExecuteNonQuery()) > 0);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not change ID", e);
            }
        }

        /// <summary>
        /// Runs DELETE FROM table WHERE column = delID and returns true only when at least one row
        /// was removed. Errors are wrapped as "Could not delete ID".
        /// </summary>
        private static async Task<bool> deleteID(string tableName, string columnName, int delID)
        {
            bool RetVal = false;
            string LCommand;
            int rowsAffected = 0;

            try
            {
                LCommand = "DELETE FROM " + tableName + " WHERE " + columnName + "=" + delID.ToString();
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(LCommand);
                    DB.SetCommandTimeout(0);
                    rowsAffected = await DB.ExecuteNonQuery();
                }
                RetVal = (rowsAffected > 0);
            }
            catch (Exception e)
            {
                throw new Exception("Could not delete ID", e);
            }
            return RetVal;
        }


        /// <summary>
        /// Reads the names of the current database's tables in schema dbo or public, sorted by
        /// name. It excludes dtproperties and names matching the sym_% and dba_% patterns. Names
        /// are uppercased to match the lookups in this class, and columns are left empty for
        /// TableColumns to load on demand. Errors are logged against the active venue and rethrown.
        /// </summary>
        public static async Task<List<TableModel>> LoadAll()
        {
            List<TableModel> mTables = new List<TableModel>();
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    string LCommand = "SELECT DTable.TABLE_NAME AS TableName FROM INFORMATION_SCHEMA.TABLES DTable WITH (NOLOCK) WHERE DTable.TABLE_CATALOG = " + DBUtils.SQLString(DB.Database(), true) + " AND (DTable.TABLE_SCHEMA = 'dbo' OR DTable.TABLE_SCHEMA = 'public') AND DTable.TABLE_NAME NOT LIKE 'dtproperties' AND DTable.TABLE_NAME NOT LIKE 'sym_%' AND DTable.TABLE_NAME NOT LIKE 'dba_%' ORDER BY TableName";
                    DB.CreateCommand(LCommand);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {    // For Table
                        int i = 0;
                        while (await SQLdta.ReadAsync())
                        {
                            TableModel table = new TableModel()
                            {
                                CreatedDate = Methods.GetCurrentDate(),
                                ModifiedDate = Methods.GetCurrentDate(),
                                Name = (await DB.SQLGetString(SQLdta, 0)).ToUpper()
                            };
                            mTables.Add(table);
                            i++;
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", ex, false, LordaliaLogCategory.BACKOFFICE);
                throw new Exception("Could not load tables", ex);
            }
            return mTables;
        }
    }
}
