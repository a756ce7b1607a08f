/*
 * Manages stock take schedules in the SdlStockSchedule table and their per-product lines in
 * SdlStockTake, through static async methods that each get a database handler from DatabaseHandler
 * unless one is passed in. A schedule is created for a storage area and a date. Products are then
 * added to or removed from its list, one line per product. A count is recorded against each line
 * together with the system balance and cost at that moment, and the schedule is marked completed.
 * Deleting a schedule only sets IsActive to false. Read methods return schedules as models or as a
 * DataTable, and also give product lists across schedule ranges, opening balances,
 * product-selection exclusions and completed stock takes in a date range. Most failures are
 * rethrown as an Exception with a message and the original as its inner exception.
 * CompleteStockTake and SaveStockTakeRecording can join a caller's handler and transaction, and
 * then leave disposal of those to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Structs.ChannelManagement;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// Handles stock take schedules, their product lists and stock take recordings
    /// </summary>
    public class StockTakeSchedule
    {
        /// <summary>
        /// Save Stock Take Schedule
        /// </summary>
        /// <returns></returns>
        public static async Task<StockTakeScheduleModel> SaveStockSchedule(StockTakeScheduleModel pModel)
        {
            // Saved starts false so that an insert affecting no rows reports false in the returned
            // model, while a failing insert throws instead.
            pModel.Saved = false;
            // The new ID is taken from the sequence before the insert and outside the try, so the
            // model carries it even when Saved ends false, and a sequence failure is not wrapped.
            pModel.ScheduleID = await SdlSequence.GetNextValue("SdlStockSchedule"); //save next schedule ID
            // Only the date is bound as a parameter; both IDs are formatted into the SQL text
            // through DBUtils.SQLSetIdStr.
            string SQLCommandText = "INSERT INTO SdlStockSchedule (ScheduleID,StorageAreaID,ScheduledDateTime) VALUES (" + DBUtils.SQLSetIdStr(pModel.ScheduleID) + "," + DBUtils.SQLSetIdStr(pModel.StorageAreaID) + ",@ScheduleDate)";
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    DB.CreateCommand(SQLCommandText);
                    DB.AddParameter("@ScheduleDate", DbType.DateTime, pModel.ScheduleDate);
                    // Saved becomes true only when the insert reports at least one affected row.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }
                catch (Exception exception)
                {
                    throw new Exception("Could not save Stock Take Schedule", exception);
                }
            }
            // The same instance passed in is returned, now holding ScheduleID and Saved.
            return pModel;
        }

        /// <summary>
        /// Save stock take list creation and user details
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pProductTypeStoreageAreasID"></param>
        /// <returns></returns>
        public static async Task<bool> SaveStockList(int pScheduleID, int pActiveUserID, int pProductTypeStoreageAreasID)
        {
            // Stamps the schedule with the list creation time and user; the time is taken from
            // Methods.GetCurrentDate when the command is built, not from the caller.
            string SQLCommandText = "UPDATE SdlStockSchedule SET StockListCreatedDateTime=@CreatedDate,StockListUserID=" + DBUtils.SQLSetIdStr(pActiveUserID) + " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCommandText);
                    DB.AddParameter("@CreatedDate", DbType.DateTime, Methods.GetCurrentDate());
                    await DB.ExecuteNonQuery();
                }
                // Returns true whenever no exception occurs, even if no schedule has this ID, so
                // the result cannot be used to detect a missing schedule.
                return true;
            }
            catch (Exception exception)
            {
                throw new Exception("Could not save Stock Take List", exception);
            }
        }

        /// <summary>
        /// Remove products from stock list
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <param name="pProductIDs"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<bool> RemoveProductsFromStockList(int pScheduleID, List<int> pProductIDs, int pActiveUserID)
        {
            // An empty list joins to an empty string, so nothing runs and true is returned; a null
            // list makes string.Join throw ArgumentNullException before any database work.
            string productIDs = string.Join(",", pProductIDs);
            if (!string.IsNullOrEmpty(productIDs))
            {
                // The handler and transaction are not in using blocks; the finally below disposes
                // both, and the delete and its activity log entries commit or roll back together.
                DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
                System.Data.Common.DbTransaction dbTran = await DB.BeginTransaction();
                try
                {
                    // The joined IDs go straight into the IN list, e.g. [4, 9] gives "ProductID IN
                    // (4,9)", matching only lines of this schedule.
                    string SQLcmd = "DELETE FROM SdlStockTake WHERE ScheduleID = " + DBUtils.SQLSetIdParm(pScheduleID) + " AND ProductID IN (" + productIDs + ")";
                    DB.CreateCommand(SQLcmd, dbTran);
                    // Log entries are written only if the delete removed at least one row; then
                    // one entry is written for every requested ID, including IDs that had no line.
                    if (await DB.ExecuteNonQuery() > 0)
                    {
                        foreach (int pProductID in pProductIDs)
                        {
                            // Passing DB and dbTran puts each log row in the same transaction, so
                            // a rollback also removes the log entries.
                            await SdlActivityLog.AddActivity("User removed " + SdhProduct.GetProductDescription(pProductID) + " from Stock Take #" + pScheduleID, ActivityCategory.Inventory, pScheduleID, pActiveUserID, DB, dbTran);
                        }
                    }
                    // The null-conditional makes the commit a no-op if no transaction object was
                    // returned.
                    dbTran?.Commit();
                }
                catch (Exception exception)
                {
                    // Rollback is attempted only while the transaction still has a connection,
                    // which avoids rolling back one that has already completed.
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                    throw new Exception("Could not remove products from Stock Take List", exception);
                }
                finally
                {
                    dbTran?.Dispose();
                    DB?.Dispose();
                }
            }
            // True is returned for both the empty-list path and the committed path; failures throw
            // instead.
            return true;
        }

        /// <summary>
        /// Deletes one product line without a transaction or activity log, and unlike the list
        /// version returns true only when a row was actually removed.
        /// </summary>
        public static async Task<bool> RemoveProductFromStockList(int pScheduleID, int pProductID)
        {
            string SQLcmd = "DELETE FROM SdlStockTake WHERE ScheduleID=" + DBUtils.SQLSetIdParm(pScheduleID) + " AND ProductID=" + DBUtils.SQLSetIdParm(pProductID);
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLcmd);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not remove product from Stock Take List", exception);
            }
        }

        /// <summary>
        /// Add Products to Stock Take List
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <param name="pProductIDs"></param>
        /// <returns></returns>
        public static async Task<bool> AddProductsToStockList(int pScheduleID, List<int> pProductIDs)
        {
            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
            // dbTran stays null until after the schedule lookup, so the catch and finally can tell
            // whether a transaction was ever started.
            System.Data.Common.DbTransaction dbTran = null;
            try
            {
                // -1 is kept only when no schedule row is read, and the method then returns false
                // before any changes.
                int storageAreaID = -1;
                DateTime scheduleDate = DateTime.MinValue;
                string SQLCommandText = "SELECT StorageAreaID,  ScheduledDateTime " +
                    " FROM SdlStockSchedule WITH (NOLOCK) " +
                    " WHERE ScheduleID = " + DBUtils.SQLSetIdStr(pScheduleID);
                DB.CreateCommand(SQLCommandText);
                // The reader is disposed before BeginTransaction because the same handler runs the
                // later commands.
                using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        storageAreaID = await DB.SQLGetId(SQLdta, 0);
                        scheduleDate = await DB.SQLGetDateTime(SQLdta, 1);
                    }
                }
                if (storageAreaID == -1)
                {
                    // Returning inside the try still runs the finally, which disposes the handler.
                    return false;
                }

                // Distinct stops the same product being inserted twice in one call; a null list
                // stays null here, and the foreach then throws, which the catch wraps.
                pProductIDs = pProductIDs?.Distinct().ToList(); //make unique

                dbTran = await DB.BeginTransaction();
                foreach (int pID in pProductIDs)
                {
                    // Any existing line for the product is deleted first, so adding a product
                    // again replaces its line, discarding any count already recorded on it,
                    // instead of duplicating it.
                    DB.CreateCommand("DELETE FROM SdlStockTake WHERE ScheduleID = @ScheduleID AND ProductID = @ProductID", dbTran); //remove lines possibly existing
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID);
                    DB.AddParameter("@ProductID", DbType.Int32, pID);
                    await DB.ExecuteNonQuery();

                    // Each line gets its own StockTakeID from the SdlStockTake sequence.
                    int newID = await SdlSequence.GetNextValue("SdlStockTake");
                    // Storage area and scheduled date are copied from the schedule, while product
                    // type and subcategory come from SdhProduct lookups made at insert time.
                    SQLCommandText = "INSERT INTO SdlStockTake (StockTakeID,ScheduleID,StorageAreaID,ScheduledDateTime,ProductTypeID,SubCategoryID,ProductID)VALUES(" + DBUtils.SQLSetIdStr(newID) + "," + DBUtils.SQLSetIdStr(pScheduleID) + "," + DBUtils.SQLSetIdStr(storageAreaID) + ",@ScheduleDate," + DBUtils.SQLSetIdStr(SdhProduct.GetProductTypeID(pID)) + "," + SdhProduct.GetProduct(pID).SubCategoryID + "," + DBUtils.SQLSetIdStr(pID) + ")";
                    DB.CreateCommand(SQLCommandText, dbTran);
                    DB.AddParameter("@ScheduleDate", DbType.DateTime, scheduleDate);
                    await DB.ExecuteNonQuery();
                }
                // All deletes and inserts commit as one unit; an exception part-way rolls back
                // every product in the call.
                dbTran.Commit();
            }
            catch (Exception exception)
            {
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not add products to Stock Take List", exception);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Stock takes to generate product list for
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <returns></returns>
        public static async Task<List<int>> GetProductsInStockTake(int pScheduleID)
        {
            // Returns an empty list when the schedule has no lines; rows are read in whatever
            // order the database returns them.
            List<int> products = new List<int>();
            try
            {
                string SQLCommandText = "SELECT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=@ScheduleID";
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCommandText);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            products.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get products in Stock Take List", exception);
            }
            return products;
        }

        /// <summary>
        /// Collects the distinct products on every schedule whose ID falls in an inclusive ID
        /// range.
        /// </summary>
        public static async Task<List<int>> GetProductsInStockTakesRange(int pScheduleID, int pScheduleOtherID)
        {
            List<int> products = new List<int>();
            // A non-positive first ID returns an empty list without querying.
            if (pScheduleID <= 0)
            {
                return products;
            }
            // A non-positive second ID collapses the range to the single first schedule.
            if (pScheduleOtherID <= 0)
            {
                pScheduleOtherID = pScheduleID;
            }
            try
            {
                // The bounds are swapped so BETWEEN gets the lower ID first, e.g. (12, 7) queries
                // schedules 7 through 12; BETWEEN with the bounds reversed would match nothing.
                if (pScheduleID > pScheduleOtherID)
                {
                    //flip big to small
                    int otherScheduleID = pScheduleID;
                    pScheduleID = pScheduleOtherID;
                    pScheduleOtherID = otherScheduleID;
                }
                // The range is by ID value only, so schedules with IsActive false inside it are
                // included; DISTINCT and ORDER BY give sorted unique IDs.
                string SQLCommandText = "SELECT DISTINCT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID BETWEEN @ScheduleID AND @ScheduleOtherID ORDER BY ProductID ASC";
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCommandText);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID);
                    DB.AddParameter("@ScheduleOtherID", DbType.Int32, pScheduleOtherID);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            products.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get products in Stock Takes", exception);
            }
            return products;
        }

        /// <summary>
        /// Mark Stock Take Schedule as completed with taken date and user
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pStockTakenDate"></param>
        /// <returns></returns>
        public static async Task<bool> CompleteStockTake(int pScheduleID, int pActiveUserID, DateTime? pStockTakenDate = null, DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            // doDispose records ownership: only a handler created here is disposed, while a
            // caller's handler and transaction stay open and uncommitted.
            bool doDispose = DB == null;
            if (doDispose)
            {
                DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
            }
            try
            {
                // Sets the taken time and user and sets IsCompleted to SQLBoolean(true); a missing
                // schedule is not detected and the method still returns true.
                string SQLCommandText = "UPDATE SdlStockSchedule SET StockTakenDateTime=@TakenDate,StockTakenUserID=" + DBUtils.SQLSetIdStr(pActiveUserID) +
                    " ,IsCompleted=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
                // pDBTran is passed through as given, and is null when the caller supplied none.
                DB.CreateCommand(SQLCommandText, pDBTran);
                // A null taken date falls back to Methods.GetCurrentDate.
                DB.AddParameter("@TakenDate", DbType.DateTime, pStockTakenDate ?? Methods.GetCurrentDate());
                await DB.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                throw new Exception("Could not save Stock Take", exception);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
        }

        /// <summary>
        /// Load Stock Take Schedules
        /// </summary>
        /// <param name="pActive"></param>
        /// <param name="pSQLWhere"></param>
        /// <returns></returns>
        public static async Task<DataTable> LoadStockTakes(bool pActive, string pSQLWhere = "", DateTime? pDate = null)
        {
            // Starts as an empty table so callers get a table with no rows when the fill produces
            // no tables.
            DataTable stockTakes = new DataTable();
            try
            {
                StringBuilder SQLCommandText = new StringBuilder();
                SQLCommandText.Append("SELECT");
                // Most columns here are unnamed subqueries, so consumers must read by position:
                // area name, scheduled, list created, list user, taken, taken user, ScheduleID,
                // IsCompleted, transaction flag, StorageAreaID, DateStockUpdated.
                SQLCommandText.Append("(SELECT SdlStorageAreas.Name FROM SdlStorageAreas WITH (NOLOCK) WHERE SdlStorageAreas.AreaID = SdlStockSchedule.StorageAreaID)");
                SQLCommandText.Append(",ScheduledDateTime");
                SQLCommandText.Append(",StockListCreatedDateTime");
                SQLCommandText.Append(",(SELECT SdUsers.Firstname + ' ' + SdUsers.Lastname FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdlStockSchedule.StockListUserID)");
                SQLCommandText.Append(",StockTakenDateTime");
                SQLCommandText.Append(",(SELECT SdUsers.Firstname + ' ' + SdUsers.Lastname FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdlStockSchedule.StockTakenUserID)");
                SQLCommandText.Append(",ScheduleID");
                SQLCommandText.Append(",IsCompleted");
                // Takes IsTransCreated from one line whose recorded units differ from the balance
                // available, with no ORDER BY to choose which; if no line differs, or there are no
                // lines, ISNULL gives true. Lines where either value is NULL never satisfy <>.
                SQLCommandText.Append(",ISNULL((SELECT TOP 1 IsTransCreated FROM SdlStockTake WITH (NOLOCK) WHERE SdlStockTake.ScheduleID=SdlStockSchedule.ScheduleID AND BalanceAvailable <> UnitsRecorded)," + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")");
                SQLCommandText.Append(",SdlStockSchedule.StorageAreaID");
                SQLCommandText.Append(",SdlStockSchedule.DateStockUpdated");
                SQLCommandText.Append(" FROM SdlStockSchedule WITH (NOLOCK)");
                // pSQLWhere is appended as-is after the IsActive filter, so it must start with its
                // own connector such as " AND "; it may use @Date, which is bound only when pDate
                // is given.
                SQLCommandText.Append(" WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pActive) + pSQLWhere);
                SQLCommandText.Append(" ORDER BY ScheduleID DESC");

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCommandText.ToString());
                    DB.SetCommandTimeout(0);
                    if (pDate != null)
                    {
                        // Convert.ToDateTime unwraps the nullable date, which is known to be
                        // non-null here.
                        DB.AddParameter("@Date", DbType.DateTime, Convert.ToDateTime(pDate));
                    }
                    using (DataSet dataSet = new DataSet())
                    {
                        using (System.Data.Common.DbDataAdapter adapter = await DB.CreateAdapter())
                        {
                            // Fill runs synchronously; only the first resulting table is kept.
                            adapter.Fill(dataSet);
                        }
                        if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
                        {
                            stockTakes = dataSet.Tables[0];
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not load Stock Take List", exception);
            }
            return stockTakes;
        }

        /// <summary>
        /// Checks if a Stock Take Schedule is Complete
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <returns></returns>
        public static async Task<bool> IsStockTakeCompleted(int pScheduleID)
        {
            string SQLCommandText = "SELECT IsCompleted FROM SdlStockSchedule WITH (NOLOCK) WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCommandText);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // The first row decides the result; a NULL IsCompleted makes
                            // Convert.ToBoolean throw, and the catch wraps it.
                            return Convert.ToBoolean(SQLdta[0]);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not find Stock List #" + pScheduleID, exception);
            }
            // An unknown schedule ID also gives false, the same as a schedule that is not
            // completed.
            return false;
        }

        /// <summary>
        /// Delete Stock Take Schedule
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <returns></returns>
        public static async Task<bool> DeleteSchedule(int pScheduleID)
        {
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // An unknown ID returns false without updating; the existence check and the
                    // update are separate statements.
                    if (!await DBUtils.Exists("SdlStockSchedule", "WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID), null, DB))
                    {
                        return false;
                    }
                    // A soft delete: the row stays with IsActive false, so loads with pActive true
                    // skip it, but ID range queries that ignore IsActive still match it.
                    string SQLCommandText = "UPDATE SdlStockSchedule SET IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
                    DB.CreateCommand(SQLCommandText);
                    // Reports success only when exactly one row was updated.
                    return await DB.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not delete Stock List", exception);
            }
        }

        /// <summary>
        /// Load Stock Take Schedule
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <returns></returns>
        public static async Task<StockTakeScheduleModel> Load(int pScheduleID)
        {
            // Asks for active schedules only, so a deleted schedule gives null; a non-positive ID
            // gives the first of all active schedules in database order.
            return (await LoadAll(true, pScheduleID)).FirstOrDefault();
        }

        /// <summary>
        /// Load all Stock Take schedules
        /// </summary>
        /// <param name="pActive"></param>
        /// <param name="pScheduleID"></param>
        /// <returns></returns>
        public static async Task<List<StockTakeScheduleModel>> LoadAll(bool pActive, int pScheduleID = -1)
        {
            List<StockTakeScheduleModel> schedules = new List<StockTakeScheduleModel>();
            // Column order must match the indexes read below; the last column is cast to BIT so
            // SQLGetBoolean reads a bit value, with the same "any differing line" rule as in
            // LoadStockTakes.
            string SQLCommandText = " SELECT " + "ScheduleID" + ",StorageAreaID" + ",ScheduledDateTime" + ",StockListCreatedDateTime" + ",StockListUserID" + ",StockTakenDateTime" + ",StockTakenUserID" + ",IsActive" + ",IsCompleted" + ",DateStockUpdated" + ",(SELECT SA.Name FROM SdlStorageAreas SA WITH (NOLOCK) WHERE SA.AreaID=" + "SdlStockSchedule" + ".Storage" + "AreaID)" + ",(SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID=" + "SdlStockSchedule" + ".Stock" + "ListUserID)" + ",(SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID=" + "SdlStockSchedule" + ".Stock" + "TakenUserID)" + ",CAST(ISNULL((SELECT TOP 1 IsTransCreated FROM SdlStockTake WITH (NOLOCK) WHERE SdlStockTake.ScheduleID=SdlStockSchedule.ScheduleID AND BalanceAvailable <> UnitsRecorded)," + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") AS BIT) FROM " + "SdlStockSchedule" + " WITH (NOLOCK)";
            SQLCommandText += " WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pActive);
            // The ID filter is added only for positive IDs, while the parameter below is bound in
            // either case.
            if (pScheduleID > 0) SQLCommandText += " AND ScheduleID=@" + "ScheduleID";
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCommandText);
                    DB.AddParameter("@" + "ScheduleID", DbType.Int32, pScheduleID);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Each field is read by column index, e.g. index 10 is the storage
                            // area name from the first subquery.
                            schedules.Add(new StockTakeScheduleModel()
                            {
                                ScheduleID = await DB.SQLGetId(SQLdta, 0),
                                StorageAreaID = await DB.SQLGetId(SQLdta, 1),
                                ScheduleDate = await DB.SQLGetDateTime(SQLdta, 2),
                                StockListCreatedDate = await DB.SQLGetDateTime(SQLdta, 3),
                                StockListUserID = await DB.SQLGetId(SQLdta, 4),
                                StockTakenDate = await DB.SQLGetDateTime(SQLdta, 5),
                                StockTakenUserID = await DB.SQLGetId(SQLdta, 6),
                                IsActive = await DB.SQLGetBoolean(SQLdta, 7),
                                IsCompleted = await DB.SQLGetBoolean(SQLdta, 8),
                                DateStockUpdated = await DB.SQLGetDateTime(SQLdta, 9),
                                StorageArea = await DB.SQLGetString(SQLdta, 10),
                                StockListEmployee = await DB.SQLGetString(SQLdta, 11),
                                StockTakeEmployee = await DB.SQLGetString(SQLdta, 12),
                                TransCreated = await DB.SQLGetBoolean(SQLdta, 13)
                            });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not load stock take schedules", exception);
            }
            return schedules;
        }

        /// <summary>
        /// Performs a Stock Take Recording
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <param name="pProduct"></param>
        /// <param name="pUserID"></param>
        /// <param name="pDate"></param>
        /// <param name="pUnitsRecorded"></param>
        /// <param name="pStorageAreaID"></param>
        /// <returns></returns>
        public static async Task<bool> SaveStockTakeRecording(int pScheduleID, SdhProductModel pProduct, int pUserID, DateTime pDate, decimal pUnitsRecorded, int pStorageAreaID, DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            // Ownership of handler and transaction is tracked separately: a caller may pass only a
            // handler, and a transaction is then begun, committed and disposed here while the
            // handler stays open.
            bool disposeDB = DB == null;
            bool disposeDBTran = pDBTran == null;
            bool saved = false;
            if (disposeDB)
            {
                DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
            }
            if (disposeDBTran)
            {
                pDBTran = await DB.BeginTransaction();
            }
            try
            {
                // The balance is read inside the same transaction at recording time, so the line
                // stores the system balance to compare with the counted units.
                decimal balanceAvail = await SdhProduct.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID, DB, pDBTran); //keep balance on hand accurate as past may change
                decimal balAvailCost = 0;
                decimal balAvailInclCost = 0;
                // The cost values are filled through ref arguments; this call receives neither DB
                // nor the transaction.
                GoodsOnHand.GetCostPricesForProductInStorageArea(pProduct, pStorageAreaID, ref balAvailCost, ref balAvailInclCost);

                // Updates an existing line only, so the product must already be on the schedule;
                // otherwise no row changes and false is returned. StorageAreaID is not part of
                // this match.
                string SQLCommandText = "UPDATE SdlStockTake SET StockTakeDateTime=@Date,UserID=@UserID,UnitsRecorded=@UnitsRecorded,BalanceAvailable=@BalanceAvailable,BalanceAvailCost=@BalanceAvailCost WHERE ScheduleID=@ScheduleID AND ProductID=@ProductID";
                // IDs are converted once and reused by both commands below.
                object userIDParm = DBUtils.SQLSetIdParm(pUserID);
                object scheduleIDParm = DBUtils.SQLSetIdParm(pScheduleID);
                object productIDParm = DBUtils.SQLSetIdParm(pProduct.ProductID);
                object storageAreaIDParm = DBUtils.SQLSetIdParm(pStorageAreaID);
                DB.CreateCommand(SQLCommandText, pDBTran);
                DB.AddParameter("@UserID", DbType.Int32, userIDParm);
                DB.AddParameter("@ScheduleID", DbType.Int32, scheduleIDParm);
                DB.AddParameter("@ProductID", DbType.Int32, productIDParm);
                DB.AddParameter("@Date", DbType.DateTime, pDate);
                DB.AddParameter("@BalanceAvailable", DbType.Decimal, balanceAvail);
                DB.AddParameter("@UnitsRecorded", DbType.Decimal, pUnitsRecorded);
                DB.AddParameter("@BalanceAvailCost", DbType.Decimal, balAvailCost);
                int rows = await DB.ExecuteNonQuery();
                // Transactions are flagged only when a stock take line was actually updated.
                saved = rows > 0;
                if (saved)
                {
                    //ORIGINAL DOCUMENTS - First our small products
                    string SQLextraWhere = " AND (SdTransactions.Quantity > 0) AND (SdTransactions.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.StockItem=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " OR SdlProducts.IsRecipe=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " OR SdlProducts.IsSmallProduct=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")) AND (SdTransactions.StockExcluded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") " +
                        " AND (((SdTransactions.StockUpdated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") AND (SdTransactions.Cancel_TransactionID IS NOT NULL) AND (SdTransactions.DateEffective<=DateChanged) AND (DateChanged<=@Date) AND (TransactionID < Cancel_TransactionID)) " +
                        " OR ((SdTransactions.StockUpdated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AND (SdTransactions.Cancel_TransactionID IS NULL) " +
                        "  AND (SdTransactions.DateEffective<=@Date)" +
                        "))";
                    // Two statements in one batch: the first flags the product's own transactions
                    // in the storage area; the second flags those of the product named in its
                    // SmallUnitProductID, where a NULL becomes -1 so the filter targets ProductID
                    // -1.
                    SQLCommandText = "UPDATE SdTransactions SET StockExcluded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " WHERE (SdTransactions.ProductID=@ProductID AND SdTransactions.StorageAreaID=@StorageAreaID)" + SQLextraWhere +

                        //Second our converted products (also called larger products) (only executed Product is converted product)
                        "; UPDATE SdTransactions SET StockExcluded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " WHERE (SdTransactions.ProductID=(SELECT ISNULL(SmallUnitProductID,-1) FROM SdlProducts WITH (NOLOCK) WHERE ProductID=@ProductID) AND SdTransactions.StorageAreaID=@StorageAreaID)" + SQLextraWhere;
                    // The command runs inside the same transaction, so the line update and the
                    // exclusion flags commit or roll back together.
                    DB.CreateCommand(SQLCommandText, pDBTran);
                    DB.AddParameter("@ProductID", DbType.Int32, productIDParm);
                    DB.AddParameter("@StorageAreaID", DbType.Int32, storageAreaIDParm);
                    DB.AddParameter("@Date", DbType.DateTime, pDate);
                    await DB.ExecuteNonQuery();
                }
                // Commits only a transaction begun here; a caller's transaction is left for the
                // caller to commit.
                if (disposeDBTran)
                {
                    pDBTran.Commit();
                }
            }
            catch (Exception exception)
            {
                // On failure the transaction is rolled back even when it was supplied by the
                // caller, so the caller's earlier work in it is undone too.
                if (pDBTran?.Connection != null)
                {
                    pDBTran.Rollback();
                }
                throw new Exception("Could not save Stock Take Recording", exception);
            }
            finally
            {
                if (disposeDBTran)
                {
                    pDBTran?.Dispose();
                }
                if (disposeDB)
                {
                    DB?.Dispose();
                }
            }
            // False means no stock take line matched the schedule and product, and no transactions
            // were flagged.
            return saved;
        }

        /// <summary>
        /// Load Stock Opening Balance for a Stock Take for products first appearance
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <param name="pEndScheduleID"></param>
        /// <param name="pStorageAreaID"></param>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        public static async Task<decimal> GetStockOpenBalanceForProductsFirstAppearance(int pScheduleID, int pEndScheduleID, int pStorageAreaID, int pProductID)
        {
            decimal balance = 0;
            try
            {
                // A non-positive end ID limits the search to the one schedule; unlike the range
                // method the bounds are not swapped, so a reversed range finds nothing.
                if (pEndScheduleID <= 0)
                {
                    pEndScheduleID = pScheduleID;
                }
                // TOP 1 with ascending StockTakeDateTime picks the earliest line in the range,
                // giving the balance the product had when it first appeared.
                string SQLCommandText = " SELECT TOP 1 dbo.GetStockBalanceAsUnits(T.ProductID, T.BalanceAvailable) AS OnHand" +
                    " FROM SdlStockTake T WITH (NOLOCK) " +
                    " WHERE T.ScheduleID BETWEEN @ScheduleID AND @OtherScheduleID" + (pStorageAreaID > 0 ? " AND T.StorageAreaID = @StorageAreaID" : "") +
                    " AND T.ProductID = @ProductID ORDER BY StockTakeDateTime ASC";

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCommandText.ToString());
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID);
                    DB.AddParameter("@OtherScheduleID", DbType.Int32, pEndScheduleID);
                    DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID);
                    DB.AddParameter("@ProductID", DbType.Int32, pProductID);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // TOP 1 returns at most one row, so the sum is either that row's value or
                        // 0 when there is no matching line.
                        while (await SQLdta.ReadAsync())
                        {
                            balance += await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not load Product Stock Take First Appearance Balance Available", exception);
            }
            return balance;
        }

        /// <summary>
        /// Load ProductIDs of products to exclude from product selection
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <param name="pStorageAreaID"></param>
        /// <returns></returns>
        public static async Task<List<int>> GetProductExclusionsForProductSelect(int pScheduleID, int pStorageAreaID)
        {
            try
            {
                List<int> excludeIDs = new List<int>();
                List<int> includeIDs = new List<int>();
                string SQLCommandText;
                // True when a category value is not among the categories linked to the storage
                // area in SxCategoryStorageArea.
                const string StorageAreaCondition = "NOT IN (SELECT CategoryID FROM SxCategoryStorageArea S WITH (NOLOCK) WHERE S.StorageAreaID=@StorageAreaID)";
                // The criteria hold only when none of ProductTypeID and CategoryID2 to CategoryID5
                // is linked to the area; NULL categories are compared as 0.
                string ProductStorageAreaCriteria = " (ProductTypeID " + StorageAreaCondition + ") AND (ISNULL(CategoryID2,0) " + StorageAreaCondition + ") AND (ISNULL(CategoryID3,0) " + StorageAreaCondition + ") AND (ISNULL(CategoryID4,0) " + StorageAreaCondition + ") AND (ISNULL(CategoryID5,0) " + StorageAreaCondition + ")";
                // First result: products already on this schedule's list, plus products with no
                // category linked to the storage area.
                SQLCommandText = "SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE (ProductID IN (SELECT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=@ScheduleID)) OR (" + ProductStorageAreaCriteria + ");";
                // Second result: unlisted, unlinked products that still have a nonzero summed
                // balance in the area; these are taken back out of the exclusions.
                SQLCommandText += "SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE (ProductID NOT IN (SELECT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=@ScheduleID)) AND (ISNULL((SELECT SUM(G.BalanceAvail) FROM SdlGoodsOnHand G WITH (NOLOCK) WHERE G.ProductID=SdlProducts.ProductID AND G.StorageAreaID=@StorageAreaID), 0) <> 0) " +
                    " AND (" + ProductStorageAreaCriteria + ");";
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCommandText);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID);
                    DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            excludeIDs.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                        // The second result set is read only if the batch returns it; otherwise
                        // nothing is taken back out of the exclusions.
                        if (await SQLdta.NextResultAsync())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                includeIDs.Add(await DB.SQLGetId(SQLdta, 0));
                            }
                        }
                    }
                }
                // Except also removes duplicates. E.g. product 5 on the list stays excluded;
                // unlinked product 8 with balance 3 is in both sets, so it stays selectable;
                // unlinked product 9 with balance 0 stays excluded.
                return excludeIDs.Except(includeIDs).ToList();
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get Product Exclusions for stock list", exception);
            }
        }

        /// <summary>
        /// Loads report stock takes for channel location
        /// </summary>
        /// <returns></returns>
        public static async Task<List<StockVarianceReportParams>> LoadReportStockTakes(DateTime pStartDate, DateTime pEndDate)
        {
            List<StockVarianceReportParams> stockTakeLocations = new List<StockVarianceReportParams>();
            // Only active, completed schedules whose taken time lies in the range are returned,
            // newest schedule ID first.
            string SQLCommandText = "SELECT StorageAreaID,StockTakenDateTime,ScheduleID FROM SdlStockSchedule WITH (NOLOCK) " +
                " WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsCompleted=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                " AND StockTakenDateTime >= @StartDate AND StockTakenDateTime <= @EndDate ORDER BY ScheduleID DESC";
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCommandText);
                    // The start is cut to midnight and the end is moved to 23:59:59 of the end
                    // day, so equal start and end dates cover that whole day apart from any time
                    // after 23:59:59.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date.AddDays(1).AddSeconds(-1));
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            StockVarianceReportParams location = new StockVarianceReportParams();
                            // Values are read with GetInt32 and GetDateTime directly, so a NULL
                            // StorageAreaID would throw; StockTakenDateTime cannot be NULL because
                            // of the range filter.
                            location.StorageAreaID = SQLdta.GetInt32(0);
                            // The area name is looked up separately for each row through
                            // StorageArea.GetStorageAreaName.
                            location.StorageAreaName = StorageArea.GetStorageAreaName(location.StorageAreaID);
                            location.StockTakenDate = SQLdta.GetDateTime(1);
                            location.ScheduleID = SQLdta.GetInt32(2);
                            stockTakeLocations.Add(location);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get stock takes", exception);
            }
            return stockTakeLocations;
        }
    }
}
