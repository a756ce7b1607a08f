/*
 * Reads and writes rows of the PaymentDevices table for the payment device model, and each method
 * opens its own database handler inside a using block. LoadAll fills GarletorCache.PaymentDevices.
 * Save refreshes that cache after every insert or update, and Reload refreshes it on demand, while
 * Delete and the status writer leave it as it is. Most methods catch exceptions, log them against
 * the active venue and return a default value, but GetPaymentDeviceProvider and
 * GetCardMachineStatus wrap them in a new exception for the caller. The device status column has
 * its own reader and writer, apart from Save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    /// <summary>
    /// Holds no state of its own. The only shared state is GarletorCache, which supplies the active
    /// venue ID for logging and the shared table name, and which receives the device list.
    /// </summary>
    public class GarletorPaymentDevices
    {
        /// <summary>
        /// Returns a model for one device, or a new empty model if no row matches or the query
        /// fails, so the return value alone does not separate a missing device from an error. Only
        /// six columns are read, so TJPosID, IsActive, DojoTerminalID, PFDeviceID and DeviceStatus
        /// keep whatever the model constructor sets.
        /// </summary>
        public static async Task<SdlPaymentDevicesModel> Load(int pPaymentDeviceID)
        {
            SdlPaymentDevicesModel device = new SdlPaymentDevicesModel();
            try
            {
                // With an ID of zero or less no WHERE clause is added, so the whole table is
                // queried and only the first row read fills the model. For example, Load(0)
                // returns whichever row the reader yields first.
                string sql = "SELECT PaymentDeviceID,ModelID,Name,PortNumber,[Provider],WCStationID" +
                              " FROM PaymentDevices WITH (NOLOCK) " +
                             (pPaymentDeviceID > 0 ? "WHERE PaymentDeviceID=" + pPaymentDeviceID.ToString() : "");
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // These ordinals follow the order of the SELECT list above, so adding
                            // or reordering a column means shifting the indexes here to match.
                            device.PaymentDeviceID = await DB.SQLGetId(SQLdta, 0);
                            device.ModelID = await DB.SQLGetId(SQLdta, 1);
                            device.Name = await DB.SQLGetString(SQLdta, 2);
                            device.PortNumber = await DB.SQLGetId(SQLdta, 3);
                            device.Provider = await DB.SQLGetId(SQLdta, 4);
                            device.WCStationID = await DB.SQLGetString(SQLdta, 5);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, and the empty or partly filled model is still
                // returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }
            return device;
        }
        /// <summary>
        /// Returns one model per row, in the order the reader yields them. An empty list can mean
        /// an empty table or a failed query, because exceptions are logged and not rethrown. If a
        /// row fails partway through, the rows already added are kept and returned.
        /// </summary>
        public static async Task<List<SdlPaymentDevicesModel>> LoadAll()
        {
            List<SdlPaymentDevicesModel> devices = new List<SdlPaymentDevicesModel>();
            try
            {
                string sql = "SELECT PaymentDeviceID,ModelID,Name,PortNumber,[Provider],WCStationID,TJPosID,IsActive,DojoTerminalID,PFDeviceID,DeviceStatus" +
                             " FROM PaymentDevices WITH (NOLOCK) ";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlPaymentDevicesModel device = new SdlPaymentDevicesModel();
                            device.PaymentDeviceID = await DB.SQLGetId(SQLdta, 0);
                            device.ModelID = await DB.SQLGetId(SQLdta, 1);
                            device.Name = await DB.SQLGetString(SQLdta, 2);
                            device.PortNumber = await DB.SQLGetId(SQLdta, 3);
                            device.Provider = await DB.SQLGetId(SQLdta, 4);
                            device.WCStationID = await DB.SQLGetString(SQLdta, 5);
                            device.TJPosID = await DB.SQLGetString(SQLdta, 6);
                            // IsActive is read here, but neither statement in Save writes it.
                            device.IsActive = await DB.SQLGetBoolean(SQLdta, 7);
                            device.DojoTerminalID = await DB.SQLGetString(SQLdta, 8);
                            device.PFDeviceID = await DB.SQLGetString(SQLdta, 9);
                            device.DeviceStatus = await DB.SQLGetString(SQLdta, 10);
                            devices.Add(device);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }
            return devices;
        }
        /// <summary>
        /// Returns true only when at least one row was removed. IDs of zero or less are rejected
        /// without touching the database, and a missing row or a logged exception gives false. The
        /// cache is not refreshed here, so GarletorCache.PaymentDevices keeps the deleted device
        /// until LoadAll runs again, for example through Reload.
        /// </summary>
        public static async Task<bool> Delete(int pPaymentDeviceID)
        {
            if (pPaymentDeviceID <= 0) { return false; }
            try
            {
                string sql = "DELETE FROM PaymentDevices WHERE PaymentDeviceID=" + pPaymentDeviceID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    return (await DB.ExecuteNonQuery() > 0);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }
            return false;
        }
        /// <summary>
        /// Inserts when PaymentDeviceID is zero or less and otherwise updates that row. It returns
        /// the same model instance with Saved set to whether a row was affected. Saved is cleared
        /// first, so any failure below leaves it false.
        /// </summary>
        public static async Task<SdlPaymentDevicesModel> Save(SdlPaymentDevicesModel pModel)
        {
            pModel.Saved = false;
            if (pModel.PaymentDeviceID <= 0)
            {
                // add
                pModel.PaymentDeviceID = await SdlSequence.GetNextValue("PaymentDevices");
                // Neither this insert nor the update writes IsActive or DeviceStatus. DeviceStatus
                // is written only by SaveCardMachineStatus.
                string sql = "INSERT INTO PaymentDevices (PaymentDeviceID,ModelID,Name,PortNumber,[Provider],WCStationID,TJPosID,DojoTerminalID,PFDeviceID) " +
                             "VALUES (@PaymentDeviceID,@ModelID,@Name,@PortNumber,@Provider,@WCStationID,@TJPosID,@DojoTerminalID,@PFDeviceID)";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    try
                    {
                        DB.CreateCommand(sql);
                        DB.AddParameter("@PaymentDeviceID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.PaymentDeviceID), ParameterDirection.Input);
                        DB.AddParameter("@ModelID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ModelID), ParameterDirection.Input);
                        DB.AddParameter("@Name", DbType.String, DBUtils.SQLStringPar(pModel.Name, false), ParameterDirection.Input);
                        DB.AddParameter("@PortNumber", DbType.Int32, DBUtils.SQLSetIdParm(pModel.PortNumber), ParameterDirection.Input);
                        DB.AddParameter("@Provider", DbType.Int32, DBUtils.SQLSetIdParm(pModel.Provider), ParameterDirection.Input);
                        DB.AddParameter("@WCStationID", DbType.String, DBUtils.SQLStringPar(pModel.WCStationID, true), ParameterDirection.Input);
                        DB.AddParameter("@TJPosID", DbType.String, DBUtils.SQLStringPar(pModel.TJPosID, true), ParameterDirection.Input);
                        DB.AddParameter("@DojoTerminalID", DbType.String, DBUtils.SQLStringPar(pModel.DojoTerminalID, true), ParameterDirection.Input);
                        DB.AddParameter("@PFDeviceID", DbType.String, DBUtils.SQLStringPar(pModel.PFDeviceID, true), ParameterDirection.Input);
                        pModel.Saved = (await DB.ExecuteNonQuery() > 0);
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CessSMS, "", ex);
                    }
                }
            }
            else
            {
                // update
                string sql = "UPDATE PaymentDevices " +
                             "SET ModelID=@ModelID,Name=@Name,PortNumber=@PortNumber,[Provider]=@Provider,WCStationID=@WCStationID,TJPosID=@TJPosID,DojoTerminalID=@DojoTerminalID,PFDeviceID=@PFDeviceID " +
                             "WHERE PaymentDeviceID=@PaymentDeviceID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    try
                    {
                        DB.CreateCommand(sql);
                        DB.AddParameter("@PaymentDeviceID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.PaymentDeviceID), ParameterDirection.Input);
                        DB.AddParameter("@ModelID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ModelID), ParameterDirection.Input);
                        DB.AddParameter("@Name", DbType.String, DBUtils.SQLStringPar(pModel.Name, false), ParameterDirection.Input);
                        DB.AddParameter("@PortNumber", DbType.Int32, DBUtils.SQLSetIdParm(pModel.PortNumber), ParameterDirection.Input);
                        DB.AddParameter("@Provider", DbType.Int32, DBUtils.SQLSetIdParm(pModel.Provider), ParameterDirection.Input);
                        DB.AddParameter("@WCStationID", DbType.String, DBUtils.SQLStringPar(pModel.WCStationID, true), ParameterDirection.Input);
                        DB.AddParameter("@TJPosID", DbType.String, DBUtils.SQLStringPar(pModel.TJPosID, true), ParameterDirection.Input);
                        DB.AddParameter("@DojoTerminalID", DbType.String, DBUtils.SQLStringPar(pModel.DojoTerminalID, true), ParameterDirection.Input);
                        DB.AddParameter("@PFDeviceID", DbType.String, DBUtils.SQLStringPar(pModel.PFDeviceID, true), ParameterDirection.Input);
                        // An update whose PaymentDeviceID matches no row affects zero rows and
                        // leaves Saved false without raising an error.
                        pModel.Saved = (await DB.ExecuteNonQuery() > 0);
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CessSMS, "", ex);
                    }
                }
            }
            // Runs after both branches whether or not the write succeeded, replacing the cached
            // list with a fresh read of the table.
            GarletorCache.PaymentDevices = await GarletorPaymentDevices.LoadAll();
            return pModel;
        }
        /// <summary>
        /// Returns the Provider value for one device, or 0 when there is no such row or the column
        /// is NULL. Unlike the other queries, it reads from the table name given by
        /// GarletorCache.GetSharedTableName. Failures are rethrown as a new Exception whose message
        /// contains the original exception's text.
        /// </summary>
        public static async Task<int> GetPaymentDeviceProvider(int pPaymentDeviceID)
        {
            int interfaceType = 0;
            try
            {
                string sql = "SELECT [Provider] FROM " + GarletorCache.GetSharedTableName("PaymentDevices") + " WITH (NOLOCK) WHERE PaymentDeviceID =" + pPaymentDeviceID.ToString() + ";";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader dtaSQL = await DB.ExecuteReader(true))
                    {
                        if (await dtaSQL.ReadAsync())
                        {
                            // The NULL check comes first, so a NULL Provider maps to 0 without
                            // going through SQLGetId.
                            interfaceType = (await dtaSQL.IsDBNullAsync(0)) ? 0 : await DB.SQLGetId(dtaSQL, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting Payment Device Interface to use: " + ex);
            }
            return interfaceType;
        }
        /// <summary>
        /// Writes only the DeviceStatus column for one device. If no row matches, nothing is
        /// thrown; instead a CardMachineStatus log entry records the message and the device ID.
        /// Database exceptions are logged and swallowed.
        /// </summary>
        public static async Task SaveCardMachineStatus(int pDeviceID, string UIStatusMessage)
        {
            try
            {
                string sql = "UPDATE PaymentDevices " +
                             "SET DeviceStatus = @DeviceStatus " +
                             "WHERE PaymentDeviceID=@PaymentDeviceID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@PaymentDeviceID", DbType.Int32, DBUtils.SQLSetIdParm(pDeviceID), ParameterDirection.Input);
                    DB.AddParameter("@DeviceStatus", System.Data.DbType.String, DBUtils.SQLStringPar(UIStatusMessage, false), ParameterDirection.Input);
                    if (await DB.ExecuteNonQuery() <= 0)
                    {
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CardMachineStatus, "Unable to save Device Status {" + UIStatusMessage + "} for Device ID: " + pDeviceID.ToString(), null);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }
        }

        /// <summary>
        /// Returns one of three results: the stored status string, an empty string when the column
        /// is NULL, or the initial HALTMESSAGES value when no row matches the ID. Exceptions are
        /// rethrown wrapped, as in GetPaymentDeviceProvider.
        /// </summary>
        public static async Task<String> GetCardMachineStatus(int pDeviceID)
        {
            string deviceStatus = "HALTMESSAGES";

            try
            {
                string sql = "SELECT DeviceStatus from PaymentDevices WITH (NOLOCK) WHERE PaymentDeviceID = " + pDeviceID.ToString() + ";";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader dtaSQL = await DB.ExecuteReader(true))
                    {
                        if (await dtaSQL.ReadAsync())
                        {
                            // GetString is called on the reader directly rather than through the
                            // DB helpers, so the column must hold a string value for this read to
                            // succeed.
                            deviceStatus = (await dtaSQL.IsDBNullAsync(0)) ? "" : dtaSQL.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting Payment Device Status: " + ex);
            }
            return deviceStatus;
        }

        /// <summary>
        /// Replaces GarletorCache.PaymentDevices with a fresh LoadAll result. Because LoadAll
        /// swallows errors, a failed read still assigns its empty or partial list to the cache.
        /// </summary>
        public async static Task Reload()
        {
            GarletorCache.PaymentDevices = await LoadAll();
        }
    }
}
