/*
 * Manages product status records: saving them to the GarletorProductStatuses table, loading them
 * into GarletorCache, and using them to set and display the status of accommodation products. Save
 * writes one status row inside a transaction and then reloads the cache, and the other methods
 * read from or write to that cache. The cache must be loaded before the room-status and
 * check-in/out helpers can do anything useful. Those helpers also change product rows through
 * SdhProduct.Save and then refresh GarletorCache.Products from the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Static helpers only; all shared state lives in GarletorCache, so callers see changes only
    /// after Reload or SdhProduct.LoadAll refreshes it.
    /// </summary>
    public class SdhProductStatus
    {
        /// <summary>
        /// Inserts when ProductStatusID is -1 and updates otherwise, all in one transaction, then
        /// refreshes the cached status list. Returns the same model with Saved and, for a new row,
        /// the assigned ID filled in. Any database failure rolls back and is rethrown with the
        /// status ID in the message.
        /// </summary>
        public static async Task<SdhProductStatusModel> Save(SdhProductStatusModel pModel)
        {
            string SQLstr;

            // Reset first so a thrown exception or an unexpected row count never leaves a stale
            // true from an earlier save.
            pModel.Saved = false;

            // -1 marks a status that has not yet been stored; the ID is taken from the sequence
            // before the INSERT, so the model already holds it when the flag-clearing statements
            // below use it.
            if (pModel.ProductStatusID == -1)
            {
                pModel.ProductStatusID = await SdlSequence.GetNextValue("GarletorProductStatuses");

                string SQLid = DBUtils.SQLSetIdStr(pModel.ProductStatusID);
                string SQLNam = await BelraBex.Tables.SQLString("GarletorProducts", "Name", pModel.Name, false);
                string SQLIsA = DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive);
                string SQLDes = await BelraBex.Tables.SQLString("GarletorProducts", "Description", pModel.Description);

                // The model's Name is written to the Code column, and LoadAll reads Code back into
                // Name.
                SQLstr = "INSERT INTO GarletorProductStatuses " +
                                    "(" +
                                    "ProductStatusID," +
                                    "Code," +
                                    "IsActive," +
                                    "Description," +
                                    "ColForeR," +
                                    "ColForeG," +
                                    "ColForeB," +
                                    "ColBackR," +
                                    "ColBackG," +
                                    "ColBackB," +
                                    "OnCheckIn," +
                                    "OnCheckOut," +
                                    "ResetDaily" +
                                    ") " +

                                    "VALUES (" +
                                    SQLid + "," +
                                    SQLNam + "," +
                                    SQLIsA + "," +
                                    SQLDes + "," +
                                    pModel.ForeColorR.ToString() + "," +
                                    pModel.ForeColorG.ToString() + "," +
                                    pModel.ForeColorB.ToString() + "," +
                                    pModel.BackColorR.ToString() + "," +
                                    pModel.BackColorG.ToString() + "," +
                                    pModel.BackColorB.ToString() + "," +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.OnCheckIn) + "," +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.OnCheckOut) + "," +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ResetDaily) + ")";
            }
            else
            {
                // The UPDATE sets every column except the key, so each field of the model
                // overwrites the stored row.
                SQLstr = "UPDATE GarletorProductStatuses SET " +

                            "IsActive=" +
                            DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) +

                            ",Code=" +
                            DBUtils.SQLString(pModel.Name, false) +

                            ",Description=" +
                            DBUtils.SQLString(pModel.Description) +

                            ",ColForeR=" +
                            pModel.ForeColorR.ToString() +

                            ",ColForeG=" +
                            pModel.ForeColorG.ToString() +

                            ",ColForeB=" +
                            pModel.ForeColorB.ToString() +

                            ",ColBackR=" +
                            pModel.BackColorR.ToString() +

                            ",ColBackG=" +
                            pModel.BackColorG.ToString() +

                            ",ColBackB=" +
                            pModel.BackColorB.ToString() +

                            ",OnCheckIn=" +
                            DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.OnCheckIn) +

                            ",OnCheckOut=" +
                            DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.OnCheckOut) +

                            ",ResetDaily=" +
                            DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ResetDaily) +

                            " WHERE ProductStatusID=" + pModel.ProductStatusID;
            }

            // The handler is disposed when the using block ends, after the transaction is
            // committed or rolled back.
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DbTransaction dbTran = await DB.BeginTransaction();
                try
                {
                    DB.CreateCommand(SQLstr, dbTran);
                    // True only when exactly one row was inserted or updated.
                    pModel.Saved = await DB.ExecuteNonQuery() == 1;

                    // Only one status should carry OnCheckIn, so the flag is cleared on every
                    // other row in the same transaction. For example, saving ID 5 with OnCheckIn
                    // set clears it on IDs 1, 2 and 7. This block and the two after it each
                    // replace Saved with the row count result of their own statement.
                    if (pModel.OnCheckIn)
                    {
                        SQLstr = "UPDATE GarletorProductStatuses SET " +
                                    "OnCheckIn=" +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                                    " WHERE ProductStatusID<>" + pModel.ProductStatusID;

                        DB.CreateCommand(SQLstr, dbTran);
                        pModel.Saved = await DB.ExecuteNonQuery() == 1;
                    }

                    // Same one-holder rule for OnCheckOut, cleared on every row except this one.
                    if (pModel.OnCheckOut)
                    {
                        SQLstr = "UPDATE GarletorProductStatuses SET "
                                + "OnCheckOut=" +
                                DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                                " WHERE ProductStatusID<>" + pModel.ProductStatusID;

                        DB.CreateCommand(SQLstr, dbTran);
                        pModel.Saved = await DB.ExecuteNonQuery() == 1;
                    }

                    // Same one-holder rule for ResetDaily. DailyReset depends on this, because it
                    // picks the first cached status with the flag.
                    if (pModel.ResetDaily)
                    {
                        SQLstr = "UPDATE GarletorProductStatuses SET "
                                + "ResetDaily=" +
                                DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                                " WHERE ProductStatusID<>" + pModel.ProductStatusID;

                        DB.CreateCommand(SQLstr, dbTran);
                        pModel.Saved = await DB.ExecuteNonQuery() == 1;
                    }

                    // Commit runs only after all statements succeed, so the main write and the
                    // flag clearing take effect together or not at all.
                    dbTran.Commit();
                }
                catch (Exception Exc)
                {
                    // Rollback is attempted only while the transaction still has a connection. A
                    // transaction that has already completed has none.
                    if (dbTran?.Connection != null) dbTran.Rollback();

                    throw new Exception("Could not save Product StatusID=" + pModel.ProductStatusID, Exc);
                }
                finally
                {
                    dbTran?.Dispose();
                }
            }
            // Runs only after a successful commit, because the catch block rethrows, so the cache
            // never reflects a rolled-back save.
            await Reload();
            return pModel;
        }

        /// <summary>
        /// Returns true when no active product in GarletorProducts references the status, and false
        /// when at least one does.
        /// </summary>
        public static async Task<bool> MayDeactivate(int pProductStatusID)
        {
            string Where = "WHERE IsActive=" +
                           DatabaseHandlers.DatabaseHandler.SQLBoolean(true);

            Where = Where + " AND ProductStatusID=" + pProductStatusID.ToString();

            bool found = await DBUtils.Exists("GarletorProducts", Where);

            return !found;
        }

        /// <summary>
        /// Replaces the cached list with every status, active or not. Returns false only when the
        /// loaded list is null.
        /// </summary>
        public static async Task<bool> Reload()
        {
            GarletorCache.ProductStatuses = await LoadAll();
            return GarletorCache.ProductStatuses != null;
        }

        /// <summary>
        /// Moves the product to the status flagged OnCheckIn; see activateStatusOnProduct.
        /// </summary>
        public static async Task<bool> ActivateCheckInStatusOnProduct(int pProductID)
        {
            return await activateStatusOnProduct(pProductID, true);
        }

        /// <summary>
        /// Moves the product to the status flagged OnCheckOut; see activateStatusOnProduct.
        /// </summary>
        public static async Task<bool> ActivateCheckOutStatusOnProduct(int pProductID)
        {
            return await activateStatusOnProduct(pProductID, false);
        }

        /// <summary>
        /// Does nothing unless both caches are loaded and an active status carries ResetDaily.
        /// Every active accommodation product not already in that status is then moved to it and
        /// saved one at a time.
        /// </summary>
        public static async Task DailyReset()
        {
            if (GarletorCache.ProductStatuses == null) return;

            if (GarletorCache.Products == null) return;

            // Save keeps ResetDaily on at most one row, so the first match is the status that
            // holds it.
            SdhProductStatusModel status = GarletorCache.ProductStatuses.FirstOrDefault(ps => ps.ResetDaily);

            if (status == null) return;

            if (!status.IsActive) return;

            if (!status.ResetDaily) return;

            // Products already in the target status are left out, so they are not saved again.
            List<SdhProductModel> rooms = GarletorCache.Products.Where(P => P.IsActive &&
                                    P.ProductStatusID != status.ProductStatusID &&
                                    SdhProductType.IsTypeAccommodation(P.ProductTypeID)).ToList();

            foreach (SdhProductModel rm in rooms)
            {
                rm.ProductStatusID = status.ProductStatusID;

                await SdhProduct.Save(rm);
            }

            // Each product was saved one by one, so the product cache is reloaded once at the end
            // to pick up the stored values.
            GarletorCache.Products = await SdhProduct.LoadAll();

            // The log entry is written under the active venue's interface user. The -1 is passed
            // as the third argument as it stands.
            await SdlActivityLog.AddActivity("Automatic daily housekeeping status reset performed",
                                             ActivityCategory.SystemMaintenance,
                                             -1,
                                             GarletorCache.ActiveVenue.InterfaceUserID);
        }

        /// <summary>
        /// Builds a status view for each active accommodation product in the cache. Returns an
        /// empty list when the product cache is not loaded.
        /// </summary>
        public static List<RoomStatusModel> LoadRoomStatuses()
        {
            List<RoomStatusModel> Statuses = new List<RoomStatusModel>();

            if (GarletorCache.Products != null)
            {
                foreach (SdhProductModel prd in GarletorCache.Products)
                {
                    if (prd.IsActive && SdhProduct.IsAccommodation(prd.ProductID))
                    {
                        Statuses.Add(LoadRoomStatus(prd));
                    }
                }
            }

            return Statuses;
        }

        /// <summary>
        /// Looks up an active accommodation product by ID. When no product matches, or the cache is
        /// empty, it returns a placeholder model with a black background and white text.
        /// </summary>
        public static RoomStatusModel LoadRoomStatus(int pProductID)
        {
            if (GarletorCache.Products != null)
            {
                foreach (SdhProductModel prd in GarletorCache.Products)
                {
                    if (prd.IsActive && pProductID == prd.ProductID && SdhProduct.IsAccommodation(prd.ProductID))
                        return LoadRoomStatus(prd);
                }
            }

            return new RoomStatusModel { ProductStatusBackColor = "rgb(0, 0, 0)", ProductStatusForeColor = "rgb(255, 255, 255)" };
        }

        /// <summary>
        /// Returns an empty model when the product's type is not an accommodation type. Otherwise
        /// it copies the product fields and looks up the status and type in the cache.
        /// </summary>
        public static RoomStatusModel LoadRoomStatus(SdhProductModel pProduct)
        {
            RoomStatusModel RoomStatus = new RoomStatusModel();

            if (SdhProductType.IsTypeAccommodation(pProduct.ProductTypeID))
            {
                RoomStatus.ProductID = pProduct.ProductID;
                RoomStatus.ProductName = pProduct.Name;
                RoomStatus.ProductDescription = pProduct.Description;

                // Stays a blank model when the product has no status (ID -1 or lower) or the ID is
                // not in the cache, so the name and colours come from the model's defaults.
                SdhProductStatusModel Status = new SdhProductStatusModel();
                if (pProduct.ProductStatusID > -1)
                {
                    for (int i = 0; i < GarletorCache.ProductStatuses.Count; i++)
                    {
                        if (GarletorCache.ProductStatuses[i].ProductStatusID == pProduct.ProductStatusID)
                        {
                            Status = GarletorCache.ProductStatuses[i];
                            break;
                        }
                    }
                }
                RoomStatus.ProductStatusID = Status.ProductStatusID;
                RoomStatus.ProductStatusName = Status.Name;
                // Colours are built as CSS rgb() strings; for example, background bytes 200, 30,
                // 30 become "rgb(200, 30, 30)".
                RoomStatus.ProductStatusBackColor = "rgb("+  Status.BackColorR + ", " +
                                                             Status.BackColorG + ", " +
                                                             Status.BackColorB + ")";

                RoomStatus.ProductStatusForeColor = "rgb(" + Status.ForeColorR + ", " +
                                                             Status.ForeColorG + ", " +
                                                             Status.ForeColorB + ")";

                SdhProductTypeModel RoomType = new SdhProductTypeModel();

                // A type ID of 0 or less skips the lookup and leaves the type name and description
                // at the blank model's values.
                if (pProduct.ProductTypeID > 0)
                {
                    for (int i = 0; i < GarletorCache.ProductTypes.Count; i++)
                    {
                        if (GarletorCache.ProductTypes[i].ProductTypeID == pProduct.ProductTypeID)
                        {
                            RoomType = GarletorCache.ProductTypes[i];
                            break;
                        }
                    }
                }
                RoomStatus.ProductTypeName = RoomType.Name;
                RoomStatus.ProductTypeDescription = RoomType.Description;
            }
            return RoomStatus;
        }

        /// <summary>
        /// Finds the product in the cache by ID, then takes the first cached status, in Code order,
        /// whose flag matches the direction. Returns false if either cache is missing, the product
        /// is not found, or no status matches.
        /// </summary>
        private static async Task<bool> activateStatusOnProduct(int pProductID, bool pCheckIn)
        {
            bool saved = false;

            if (GarletorCache.ProductStatuses == null) return saved;

            if (GarletorCache.Products == null) return saved;

            for (int j = 0; j < GarletorCache.Products.Count; j++)
            {
                if (GarletorCache.Products[j].ProductID == pProductID)
                {
                    foreach (SdhProductStatusModel sttm in GarletorCache.ProductStatuses)
                    {
                        // The check-in branch saves the product and replaces the cached entry with
                        // the model that SdhProduct.Save returns, so Saved reflects that call.
                        if (pCheckIn && sttm.OnCheckIn)
                        {
                            GarletorCache.Products[j].ProductStatusID = sttm.ProductStatusID;

                            GarletorCache.Products[j] = await SdhProduct.Save(GarletorCache.Products[j]);

                            saved = GarletorCache.Products[j].Saved;
                            break;
                        }

                        // The check-out branch changes ProductStatusID in the cached entry and
                        // reads its current Saved value.
                        if (!pCheckIn && sttm.OnCheckOut)
                        {
                            GarletorCache.Products[j].ProductStatusID = sttm.ProductStatusID;
                            saved = GarletorCache.Products[j].Saved;
                            break;
                        }
                    }
                    // Product IDs are taken as unique, so the search stops at the first match.
                    break;
                }
            }

            // Runs whenever both caches were present, even if nothing was changed, so the cache
            // ends up matching the database.
            GarletorCache.Products = await SdhProduct.LoadAll();
            return saved;
        }

        /// <summary>
        /// Reads the status rows into new models; pOnlyActive adds a filter on IsActive. The column
        /// order in the SELECT fixes the ordinal indices used by the reader below.
        /// </summary>
        public static async Task<List<SdhProductStatusModel>> LoadAll(bool pOnlyActive = false)
        {
            List< SdhProductStatusModel> mProductStatuses = new List<SdhProductStatusModel>();

            // WITH (NOLOCK) is a SQL Server table hint that reads without taking shared locks, so
            // uncommitted rows can appear. ORDER BY Code sets the order that the first-match
            // searches elsewhere in this class rely on.
            string SQLstr = "SELECT ProductStatusID,IsActive,Code,Description,ColForeR,ColForeG,ColForeB,ColBackR,ColBackG,ColBackB,OnCheckIn,OnCheckOut,ResetDaily" +
                            " FROM GarletorProductStatuses WITH (NOLOCK)" +

                            ((pOnlyActive) ? " WHERE IsActive=" +
                             DatabaseHandlers.DatabaseHandler.SQLBoolean(pOnlyActive) : "") +
                            " ORDER BY Code";

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLstr);

                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        SdhProductStatusModel prodStatus = new SdhProductStatusModel();

                        prodStatus.ProductStatusID = await DB.SQLGetId(SQLdta, 0);

                        prodStatus.IsActive = SQLdta.GetBoolean(1);

                        // A NULL Code or Description becomes an empty string, and stored values
                        // are trimmed.
                        prodStatus.Name = await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2).Trim();

                        prodStatus.Description = await SQLdta.IsDBNullAsync(3) ? "" : SQLdta.GetString(3).Trim();

                        // Colour columns are read as single bytes, so each channel is in the range
                        // 0 to 255.
                        prodStatus.ForeColorR = SQLdta.GetByte(4);
                        prodStatus.ForeColorG = SQLdta.GetByte(5);
                        prodStatus.ForeColorB = SQLdta.GetByte(6);

                        prodStatus.BackColorR = SQLdta.GetByte(7);
                        prodStatus.BackColorG = SQLdta.GetByte(8);
                        prodStatus.BackColorB = SQLdta.GetByte(9);

                        prodStatus.OnCheckIn = SQLdta.GetBoolean(10);
                        prodStatus.OnCheckOut = SQLdta.GetBoolean(11);
                        prodStatus.ResetDaily = SQLdta.GetBoolean(12);

                        mProductStatuses.Add(prodStatus);
                    }
                }
            }

            return mProductStatuses;
        }
    }
}
