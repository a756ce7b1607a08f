/*
 * Reads active housekeeping locations and the visible, active room products from the database, and
 * records room status changes. GetLocations and GetRooms each open a database handler, run one
 * query, map each row to a struct and return what they collected; any exception is logged against
 * the active venue and the list built so far is returned. GetRooms takes each room's name,
 * description, status and colours from SdhProductStatus.LoadRoomStatus and reads only location and
 * type from its own row. UpdateProductStatus writes the new status first and, only when that
 * succeeds, looks up both statuses in SdlCache.ProductStatuses to add an activity entry.
 */
using System.Linq;

namespace BelraBex
{
    public class Housekeeping
    {
        /// <summary>
        /// Returns only locations whose IsActive is true. Errors are not rethrown, so a caller
        /// cannot tell a failed read from a venue with no locations.
        /// </summary>
        public static async System.Threading.Tasks.Task<System.Collections.Generic.List<Infrastructure.Common.Structs.Location>> GetLocations()
        {
            System.Collections.Generic.List<Infrastructure.Common.Structs.Location> locations = new System.Collections.Generic.List<Infrastructure.Common.Structs.Location>();
            try
            {
                // WITH (NOLOCK) lets the read see uncommitted changes instead of waiting on locks.
                string cmdTxt = "SELECT"
                    + "  HC.LocationID, HC.Name, HC.IsActive"
                    + " FROM SdlHousekeepingLocations AS HC WITH (NOLOCK)"
                    + " WHERE HC.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cmdTxt, null);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Values are read by ordinal, so the column order in cmdTxt must
                                // stay LocationID, Name, IsActive to match indexes 0, 1 and 2.
                                locations.Add(new Infrastructure.Common.Structs.Location
                                {
                                    LocationID = await DB.SQLGetId(SQLdta, 0),
                                    Name = await DB.SQLGetString(SQLdta, 1),
                                    IsActive = await DB.SQLGetBoolean(SQLdta, 2),
                                });
                            }
                        }
                    }
                }
            }
            catch (System.Exception er)
            {
                // The exception is logged with an empty message and swallowed, so the caller gets
                // the rows read before the failure.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
                                               Infrastructure.Common.Enums.LordaliaLogType.Error,
                                               "", er);
            }

            return locations;
        }

        /// <summary>
        /// Selects products whose type is Room, that are active and not hidden, and orders them by
        /// DispSequence. The LEFT JOIN keeps rooms whose LocationID matches no housekeeping
        /// location, so column 2 is NULL for those rooms.
        /// </summary>
        public static async System.Threading.Tasks.Task<System.Collections.Generic.List<Infrastructure.Common.Structs.HousekeepingItem>> GetRooms()
        {
            System.Collections.Generic.List<Infrastructure.Common.Structs.HousekeepingItem> rooms = new System.Collections.Generic.List<Infrastructure.Common.Structs.HousekeepingItem>();
            try
            {
                string cmdTxt = " SELECT P.ProductID, P.LocationID, H.Name, P.ProductTypeID"
                                + " FROM SdlProducts AS P WITH (NOLOCK)"
                                + " INNER JOIN SdlProductTypes AS PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID"
                                + " LEFT JOIN SdlHousekeepingLocations AS H WITH (NOLOCK) ON H.LocationID = P.LocationID"
                                + " WHERE PT.ProductTypeType=" + ((int)Infrastructure.Common.Enums.POS.ProductType.Room)
                                + " AND P.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)
                                + " AND P.IsHidden=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
                                + " ORDER BY P.DispSequence ASC";

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cmdTxt, null);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Column 0 supplies only the key for LoadRoomStatus. ProductID,
                                // name, description, status and colours all come from the returned
                                // status object, while columns 1 to 3 come from this row.
                                var status = SdhProductStatus.LoadRoomStatus(await DB.SQLGetId(SQLdta, 0));
                                rooms.Add(new Infrastructure.Common.Structs.HousekeepingItem
                                {
                                    ProductID = status.ProductID,
                                    Name = status.ProductName,
                                    Description = status.ProductDescription,
                                    ProductStatusID = status.ProductStatusID,
                                    BackgroundColor = status.ProductStatusBackColor.ToString(),
                                    ForeColor = status.ProductStatusForeColor.ToString(),
                                    LocationID = await DB.SQLGetId(SQLdta, 1),
                                    LocationName  = await DB.SQLGetString(SQLdta, 2),
                                    ProductTypeID = await DB.SQLGetId(SQLdta, 3),
                                });
                            }
                        }
                    }
                }
            }
            catch (System.Exception er)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
                                               Infrastructure.Common.Enums.LordaliaLogType.Error,
                                               "", er);
            }

            return rooms;
        }

        /// <summary>
        /// pRoom.ProductStatusID is taken as the status before the change and is used only for the
        /// activity text. pRoom itself is not changed. The result is the flag from
        /// SdhProduct.UpdateProductStatus.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> UpdateProductStatus(Infrastructure.Common.Structs.HousekeepingItem pRoom,
                                                                                  int pProductStatusID,
                                                                                  int pUserID)
        {
            bool updated = await SdhProduct.UpdateProductStatus(pRoom.ProductID, pProductStatusID);

            if (updated)
            {
                // Both statuses are looked up in the in-memory cache rather than the database.
                Infrastructure.Common.Models.SdhProductStatusModel oldStatus = SdlCache.ProductStatuses.FirstOrDefault(ps => ps.ProductStatusID == pRoom.ProductStatusID);
                Infrastructure.Common.Models.SdhProductStatusModel newStatus = SdlCache.ProductStatuses.FirstOrDefault(ps => ps.ProductStatusID == pProductStatusID);

                // When the previous ID matches no cached status, the log text says "none".
                string oldStatusName = oldStatus?.Name ?? "none";
                string newStatusName = newStatus.Name;

                // For a room named 101 going from 'Dirty' to 'Clean', this gives: User updated
                // room (101) status from 'Dirty' to 'Clean'.
                string actTxt = "User updated room ("
                              + pRoom.Name
                              + ") status from '"
                              + oldStatusName
                              + "' to '"
                              + newStatusName
                              + "'";

                // The entry is filed under the Housekeeping category against the room's product ID
                // and the acting user.
                await SdlActivityLog.AddActivity(actTxt,
                                                  Infrastructure.Common.Enums.ActivityCategory.Housekeeping,
                                                  pRoom.ProductID,
                                                  pUserID);
            }

            return updated;
        }
    }
}
