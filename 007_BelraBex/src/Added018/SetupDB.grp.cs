/*
 * Provisions a venue catalog in three stages, each of which can be re-run. The catalog is created
 * on the server if it is missing, and the schema script runs only when the SdVenues table is
 * absent. The venue row, its room types and its rooms are inserted in one transaction, and only
 * when no row for that VenueID exists. Their IDs come from per-table sequences, and any failure is
 * logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// Sets up a new venue's database: the venue's catalog (named by its VenueID, as DatabaseHandler names it) with the venue schema,
    /// the venue's SdVenues row, and its room types (SdlProductTypes) with their rooms (SdlProducts).
    /// The schema script (013 Database/Lordalia.sql) is read from the file the LORDALIA_DB_SCHEMA setting names
    /// (Database/Lordalia.sql beside the program when unset); it is only run on a catalog that has no venue tables yet.
    /// </summary>
    public class SetupDB
    {
        /// <summary>
        /// One room type to create, with the names of its rooms; blank names at either level are
        /// skipped during the install.
        /// </summary>
        public class RoomType
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public int MaxPax { get; set; }
            public List<string> Rooms { get; set; } = new List<string>();
        }

        /// <summary>
        /// Returns true both after a fresh install and when the venue row already exists. It
        /// returns false on bad input, a missing schema file or any exception.
        /// </summary>
        public async Task<bool> Install(int pVenueID, string pVenueName, List<RoomType> pRoomTypes)
        {
            if (pVenueID <= 0 || string.IsNullOrWhiteSpace(pVenueName))
                return false;

            // The catalog name is the digits of pVenueID, which must be positive, so the name
            // pasted into CREATE DATABASE only ever holds digits.
            string catalog = pVenueID.ToString();
            try
            {
                // The existence check and CREATE DATABASE run against master, because the venue
                // catalog may not exist yet.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("master"))
                {
                    DB.CreateCommand("SELECT DB_ID(@Name)");
                    DB.AddParameter("@Name", DbType.String, catalog, ParameterDirection.Input);
                    object dbID = await DB.ExecuteScalar();
                    if (dbID == null || dbID == DBNull.Value)
                    {
                        // The brackets are needed because a name made only of digits is not a
                        // valid bare identifier.
                        DB.CreateCommand("CREATE DATABASE [" + catalog + "]");
                        await DB.ExecuteNonQuery();
                    }
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(catalog))
                {
                    // SdVenues stands for the whole schema: if that table exists, the script is
                    // taken as already run and is skipped.
                    DB.CreateCommand("SELECT OBJECT_ID('SdVenues')");
                    object tableID = await DB.ExecuteScalar();
                    if (tableID == null || tableID == DBNull.Value)
                    {
                        // The schema runs outside the insert transaction below. If the inserts
                        // later fail, the catalog keeps its tables, and a re-run goes straight to
                        // the insert step.
                        if (!await runSchema(DB))
                            return false;
                    }

                    DB.CreateCommand("SELECT COUNT(VenueID) FROM SdVenues WITH (NOLOCK) WHERE VenueID=@VenueID");
                    DB.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);
                    // An existing venue row ends the install with success and pRoomTypes is
                    // ignored, so a re-run cannot add room types to an installed venue.
                    if (Convert.ToInt32(await DB.ExecuteScalar()) > 0)
                        return true; // installed before: the venue and its rooms stand

                    // The venue row, the room types and the rooms are written all or nothing.
                    DbTransaction DBTran = await DB.BeginTransaction();
                    try
                    {
                        DB.CreateCommand("INSERT INTO SdVenues (VenueID,Name,Child1Text,Child2Text,Child3Text,InvoiceDescAcc,InvoiceDescNonAcc,DefaultCountryID,DefaultTitleID)"
                            + " VALUES (@VenueID,@Name,'Child 1','Child 2','Child 3','Accommodation','Sundries',1,1)", DBTran);
                        DB.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);
                        DB.AddParameter("@Name", DbType.String, pVenueName.Trim(), ParameterDirection.Input);
                        await DB.ExecuteNonQuery();

                        // For example, one type "Double" with rooms "101", "102" and " " gives one
                        // SdlProductTypes row and two SdlProducts rows. A null list creates only
                        // the venue row.
                        foreach (RoomType roomType in pRoomTypes ?? new List<RoomType>())
                        {
                            if (string.IsNullOrWhiteSpace(roomType?.Name))
                                continue;

                            // The type's ID is drawn before its insert so that its rooms can
                            // reference it.
                            int productTypeID = await nextValue(DB, DBTran, "SdlProductTypes");
                            // Every type is created as an active accommodation type that is not
                            // open 24 hours, with a fresh GUID as its web number.
                            DB.CreateCommand("INSERT INTO SdlProductTypes (ProductTypeID,VenueID,ProductTypeType,Is24Hours,IsActive,Name,Description,MaxPax,WebGUIDno,DateCreated)"
                                + " VALUES (@ProductTypeID,@VenueID," + ((int)ProductTypeTypes.Accommodation).ToString() + "," + DatabaseHandler.SQLBoolean(false) + "," + DatabaseHandler.SQLBoolean(true)
                                + ",@Name,@Description,@MaxPax,@WebGUIDno,@DateCreated)", DBTran);
                            DB.AddParameter("@ProductTypeID", DbType.Int32, productTypeID, ParameterDirection.Input);
                            DB.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);
                            DB.AddParameter("@Name", DbType.String, roomType.Name.Trim(), ParameterDirection.Input);
                            DB.AddParameter("@Description", DbType.String, roomType.Description ?? string.Empty, ParameterDirection.Input);
                            DB.AddParameter("@MaxPax", DbType.Int32, roomType.MaxPax, ParameterDirection.Input);
                            DB.AddParameter("@WebGUIDno", DbType.Guid, Guid.NewGuid(), ParameterDirection.Input);
                            DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                            await DB.ExecuteNonQuery();

                            foreach (string room in roomType.Rooms ?? new List<string>())
                            {
                                if (string.IsNullOrWhiteSpace(room))
                                    continue;

                                int productID = await nextValue(DB, DBTran, "SdlProducts");
                                // Rooms are created active and taxable, neither hidden nor dummy.
                                DB.CreateCommand("INSERT INTO SdlProducts (ProductID,ProductTypeID,VenueID,Name,IsActive,IsTaxable,IsHidden,IsDummy,DateCreated)"
                                    + " VALUES (@ProductID,@ProductTypeID,@VenueID,@Name," + DatabaseHandler.SQLBoolean(true) + "," + DatabaseHandler.SQLBoolean(true)
                                    + "," + DatabaseHandler.SQLBoolean(false) + "," + DatabaseHandler.SQLBoolean(false) + ",@DateCreated)", DBTran);
                                DB.AddParameter("@ProductID", DbType.Int32, productID, ParameterDirection.Input);
                                DB.AddParameter("@ProductTypeID", DbType.Int32, productTypeID, ParameterDirection.Input);
                                DB.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);
                                DB.AddParameter("@Name", DbType.String, room.Trim(), ParameterDirection.Input);
                                DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                                await DB.ExecuteNonQuery();
                            }
                        }
                        DBTran.Commit();
                    }
                    catch
                    {
                        // Rolls back, then rethrows so that the outer catch logs the failure and
                        // returns false.
                        DBTran.Rollback();
                        throw;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(pVenueID, LordaliaLogType.lordaliaLogTypeError, "Could not install venue " + pVenueID.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the next value of the sequence named Seq_ plus the table name. SQL Server does not
        /// give back sequence values drawn inside a rolled-back transaction, so a failed install
        /// leaves gaps in the IDs.
        /// </summary>
        private static async Task<int> nextValue(IDatabase DB, DbTransaction pDBTran, string pTableName)
        {
            DB.CreateCommand("SELECT NEXT VALUE FOR [Seq_" + pTableName + "]", pDBTran);
            return Convert.ToInt32(await DB.ExecuteScalar());
        }

        /// <summary>Runs the venue schema script on the catalog, batch by batch (the script's GO lines end each batch).</summary>
        private static async Task<bool> runSchema(IDatabase DB)
        {
            string schemaFile = System.Environment.GetEnvironmentVariable("LORDALIA_DB_SCHEMA");
            if (string.IsNullOrWhiteSpace(schemaFile))
                schemaFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "Lordalia.sql");
            // A missing file makes the install fail before any table is created. Errors inside the
            // script are not caught here; they reach the catch in Install.
            if (!File.Exists(schemaFile))
                return false;

            var batch = new StringBuilder();
            foreach (string line in File.ReadAllLines(schemaFile))
            {
                // A line counts as a separator only when it is GO alone, in any case and with any
                // surrounding spaces. "GO 5", or GO followed by a comment, is kept as SQL.
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                {
                    await runBatch(DB, batch);
                    continue;
                }
                batch.AppendLine(line);
            }
            // Runs whatever follows the last GO, or the whole file when it has no GO line.
            await runBatch(DB, batch);
            return true;
        }

        private static async Task runBatch(IDatabase DB, StringBuilder pBatch)
        {
            string SQL = pBatch.ToString();
            // The builder is cleared before the emptiness check, so consecutive GO lines or a
            // trailing GO send nothing.
            pBatch.Clear();
            if (string.IsNullOrWhiteSpace(SQL))
                return;

            DB.CreateCommand(SQL);
            // In ADO.NET a command timeout of 0 means waiting without limit.
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();
        }
    }
}
