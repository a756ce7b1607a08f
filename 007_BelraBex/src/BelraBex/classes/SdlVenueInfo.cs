/*
 * Reads and writes venue data in the database and keeps a per-venue signing key. The venue methods
 * load every venue, save its environment ids, read the SQL Server major version, run stored
 * procedures and two maintenance updates, count rows in sym_outgoing_batch, and change the expiry
 * value after checking it against the active venue's name. SdlVenueSecurity keeps one signing key
 * per venue in a table that it creates when missing, and can also read a key from the registry.
 * Each call opens its own database handler and disposes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.OnlinePortal;
using Infrastructure.Common.Structs;
using Logging;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdlVenueInfo
    {

        /// <summary>
        /// Combines four ShAppTypes bit flags with OR into a single int mask.
        /// </summary>
        public static int defaultApps = (int)ShAppTypes.Cashier | (int)ShAppTypes.InventoryReporting |
                                          (int)ShAppTypes.QuickService | (int)ShAppTypes.MobileCaptain;

        /// <summary>
        /// Static and writable, so it holds the four default flags until some code assigns another
        /// value.
        /// </summary>
        public static ShAppTypes VenueApps = (ShAppTypes)defaultApps;

        /// <summary>
        /// Reads the id of every venue and awaits Load for each one in turn while the reader is
        /// still open. The list comes back in the order the query returns rows. On any error the
        /// partial list is discarded, and the error is logged and rethrown inside a new exception.
        /// </summary>
        public static async Task<List<SdlVenueInfoModel>> LoadAll()
        {
            List<SdlVenueInfoModel> mVenues = new List<SdlVenueInfoModel>();

            try
            {
                // VenueID>0 skips zero and negative ids. This query names SdVenues directly, while
                // SaveVenueEnvironmentData gets the table name from SdlCache.GetSharedTableName.
                string SQLstr = "SELECT VenueID FROM SdVenues WITH (NOLOCK) WHERE VenueID>0";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // SQLGetId reads the id from column 0, and Load runs only after that
                            // read finishes.
                            mVenues.Add( await Load(await DB.SQLGetId(SQLdta, 0)));
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // Logs under the active venue's id, not the id of the venue that failed.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ActivityForm, "", e1);
                throw new Exception("SdlVenue : Error in Venues table, could not read all Venues' details...", e1);
            }

            return mVenues;
        }

        /// <summary>
        /// Returns true only when the UPDATE changes at least one row, so a VenueID that matches no
        /// row gives false and the NOT SAVED log entry. Database errors are logged and rethrown
        /// inside a new exception.
        /// </summary>
        public static async Task<bool> SaveVenueEnvironmentData(VenueEnvironmentStruct pEnvStruct)
        {
            bool lResult = false;

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Both ids go through DBUtils.SQLSetIdStr before they are put into the SQL
                    // text. The VenueID is added as it is.
                    string sql = "UPDATE " + SdlCache.GetSharedTableName("SdVenues") +
                                 " SET EnvRegionID = " + DBUtils.SQLSetIdStr(pEnvStruct.EnvRegionID) + ", EnvTypeID = "
                                 + DBUtils.SQLSetIdStr(pEnvStruct.EnvTypeID) + " WHERE VenueID = " +
                                 pEnvStruct.VenueID + ";";

                    DB.CreateCommand(sql);
                    lResult = await DB.ExecuteNonQuery() > 0;
                }

                if (lResult)
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ActivityForm,
                        "VENUE ENVIRONMENT FIELDS SAVED AND COMMITTED: VenueID: "
                        + pEnvStruct.VenueID +
                        " EnvRegionID: " + pEnvStruct.EnvRegionID
                        + ", EnvTypeID: " + pEnvStruct.EnvTypeID);
                else
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ActivityForm,
                        "VENUE ENVIRONMENT FIELDS NOT SAVED AND ROLLED BACK");
            }
            catch (Exception e1)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ActivityForm,
                    "VENUE ENVIRONMENT FIELDS NOT SAVED AND ROLLED BACK");
                throw new Exception("Could not save Environment Fields, actions Rolled Back", e1);
            }

            return lResult;
        }

        public static async Task<int> GetSQLVersion()
        {
            int version = -1;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The command text has a tab between SELECT and SERVERPROPERTY.
                    DB.CreateCommand("SELECT\tSERVERPROPERTY('productversion')");
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            string ver = SQLdta.GetString(0);
                            // Keeps only the part before the first dot: "15.0.2000.5" gives 15,
                            // and a version with no dot is converted whole.
                            version = ver.Contains(".") ? Convert.ToInt32(ver.Substring(0, ver.IndexOf("."))) : Convert.ToInt32(ver);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // If no row is read, or if the text does not convert to a number, the method
                // returns -1.
                version = -1;
            }

            return version;
        }
        /// <summary>
        /// Runs the named stored procedure with its parameters added in list order, and returns the
        /// row count from ExecuteNonQuery.
        /// </summary>
        public static async Task<int> SetDataSetStoredProcedure2(string pName, List<DBParam> pParameters)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(pName);
                    // The timeout is set to 0 before the command type and parameters are set.
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);
                    foreach (DBParam lParam in pParameters) DB.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
                    return await DB.ExecuteNonQuery();
                }
            }
            catch (Exception e1)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ActivityForm,
                    $"Error in SdlVenue.SetDataSetStoredProcedure2: ({pName})", e1);
                // A bare throw keeps the original exception and its stack trace after the
                // procedure name is logged.
                throw;
            }
        }


        /// <summary>
        /// Runs two updates in sequence on one handler and returns true when their combined row
        /// count is above zero.
        /// </summary>
        public static async Task<bool> RunBackgroundScripts()
        {
            try
            {
                string SQLstr;
                // For cancelled transactions that have a month end but no Reversed_MonthEndID,
                // stores the lowest month end id that is at or after their own and dated after
                // DateChanged. Example: a transaction in month end 5, changed after month end 5's
                // date but before month end 6's, gets 6. If no month end qualifies, MIN returns
                // NULL, so the row is picked up again on the next run.
                SQLstr =
                    "UPDATE SdTransactions SET Reversed_MonthEndID = (select min(M.MonthEndID) from SdlMonthEnds M (nolock) " +
                    "where M.MonthEndID >= SdTransactions.MonthEndID AND M.MonthEndDate > SdTransactions.DateChanged) " +
                    "WHERE SdTransactions.Reversed_MonthEndID IS NULL AND SdTransactions.Cancel_TransactionID IS NOT NULL AND " +
                    "SdTransactions.MonthEndID IS NOT NULL;";

                // Puts each distinct cash-up number, date and user into #TmpCashups first. It then
                // applies the same lowest-later rule as the month-end update, counting only
                // cash-ups by the user who changed the transaction. The temp table is dropped in
                // the same batch.
                string SQLstr2 =
                        "SELECT CashUpNumber, DateCashedUp, UserID into #TmpCashups " +
                        "FROM SdTransactions T WITH (NOLOCK) where CashUpNumber IS NOT NULL group by CashUpNumber,DateCashedUp,UserID order by CashUpNumber; " +
                        "UPDATE SdTransactions SET Reversed_CashUpNumber = (select min(T.CashUpNumber) from #TmpCashups T (nolock) " +
                        "where T.CashUpNumber >= SdTransactions.CashUpNumber AND T.DateCashedUp > SdTransactions.DateChanged and T.UserID = SdTransactions.Change_UserID) " +
                        "WHERE SdTransactions.Reversed_CashUpNumber IS NULL AND SdTransactions.Cancel_TransactionID IS NOT NULL AND " +
                        "SdTransactions.CashUpNumber IS NOT NULL; DROP TABLE #TmpCashups;"
                        ;

                int rows = 0;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.SetCommandTimeout(0);
                    rows = await DB.ExecuteNonQuery();
                    DB.CreateCommand(SQLstr2);
                    DB.SetCommandTimeout(0);
                    rows += await DB.ExecuteNonQuery();
                }

                return rows > 0;
            }
            catch (Exception ex)
            {
                // The whole exception text goes into the message, and the original is not kept as
                // InnerException.
                throw new Exception("Error in SdlVenue.RunBackgroundScripts: " + ex);
            }
        }

        /// <summary>
        /// Adds four counts in a fixed order: non-error batches not yet OK for node 001, then for
        /// node 002, then error batches for node 001, then for node 002. Callers read them by
        /// position. Result is always true.
        /// </summary>
        public static MessagesResponseStruct GetUnprocessedAndErrorScripts()
        {
            MessagesResponseStruct mRetVal = new MessagesResponseStruct { Result = true };

            mRetVal.Messages.Add(DBUtils.CountRows("sym_outgoing_batch", "where error_flag = 0 and status <> 'OK' and node_id = 001").ToString());
            mRetVal.Messages.Add(DBUtils.CountRows("sym_outgoing_batch", "where error_flag = 0 and status <> 'OK' and node_id = 002").ToString());
            mRetVal.Messages.Add(DBUtils.CountRows("sym_outgoing_batch", "where error_flag = 1 and node_id = 001").ToString());
            mRetVal.Messages.Add(DBUtils.CountRows("sym_outgoing_batch", "where error_flag = 1 and node_id = 002").ToString());

            return mRetVal;
        }




        /// <summary>
        /// Update the Expiry Value in the database.
        /// It is to update the date for the Expiry date.
        /// </summary>
        /// <param name="pExpiryValue">new Expiry Value</param>
        /// <returns>
        /// Returns a message describing the result of the update
        /// </returns>
        public static async Task<string> UpdateExpiryValue(string pExpiryValue)
        {
            // In hosted mode it returns an empty string without checking or updating anything.
            if (Methods.IsHosted())
            {
                return "";
            }
            else
            {
                if (validExpiryValue(pExpiryValue))
                {
                    // Keeps the old value so the activity log can record both the old and the new
                    // serial.
                    string oldSerial = SdlCache.ActiveVenue.ExpiryValue;
                    var update = await UpdateSerial(pExpiryValue);
                    if (update)
                    {
                        await SdlActivityLog.AddActivity($"Serial Updated via Lordalia WEB Login. From : ({oldSerial}) To: ({pExpiryValue})", ActivityCategory.POSSetup, -1, SdlCache.ActiveVenue.InterfaceUserID);
                        return "Serial Number Updated Successfully";
                    }
                    else
                    {
                        return "Error Updating Serial Number";
                    }
                }
                else
                {
                    return "Cannot update Serial Number, invalid Serial Number specified.";
                }
            }
        }

        /// <summary>
        /// Takes the first four characters of the active venue name in the order 1, 3, 2, 0, so
        /// "ABCD" gives "BDCA". A name shorter than four characters throws, and validExpiryValue
        /// turns that into false.
        /// </summary>
        private static string getFirstFour()
        {
            string sName = SdlCache.ActiveVenue.Name;
            return sName.Substring(1, 1) + sName.Substring(3, 1) + sName.Substring(2, 1) + sName.Substring(0, 1);
        }

        /// <summary>
        /// Check if new Expiry Value matches the venue's details
        /// </summary>
        /// <param name="pExpiryValue">new Expiry Value</param>
        /// <returns></returns>
        private static bool validExpiryValue(string pExpiryValue)
        {
            try
            {
                // Decodes the value from Base64 as UTF-8 and compares the text before the first
                // '|' with getFirstFour. For venue "ABCD", a value that decodes to "BDCA|…"
                // passes. Bad Base64 throws, which gives false.
                string decryptVal = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(pExpiryValue));
                return decryptVal.Split('|')[0] == getFirstFour();
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Keeps one signing key per venue in the SdlVenueSecurity table, which is keyed on VenueID.
    /// </summary>
    public class SdlVenueSecurity
    {
        /// <summary>
        /// Returns an empty string for a venue id of zero or less, for a missing row, and for any
        /// error. Errors are logged and not thrown.
        /// </summary>
        public static async Task<string> GetSigningKey(int pVenueID)
        {
            if (pVenueID <= 0) return string.Empty;
            try
            {
                string SQL = "SELECT SigningKey FROM SdlVenueSecurity WITH (NOLOCK) WHERE VenueID=@VenueID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.ActivityForm, "Could not read the venue signing key", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks the arguments, creates the table if it does not exist, and then inserts or
        /// updates the key. It returns the key that is now stored.
        /// </summary>
        public static async Task<string> SaveSigningKey(int pVenueID, string pSigningKey, bool pOverwrite = false)
        {
            if (pVenueID <= 0) throw new ArgumentException("A valid venue is required to store a signing key.", nameof(pVenueID));
            if (string.IsNullOrWhiteSpace(pSigningKey)) throw new ArgumentException("A signing key is required.", nameof(pSigningKey));

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Creates the table only when OBJECT_ID finds none, so the first save works on a
                // database that does not have the table yet.
                DB.CreateCommand("IF OBJECT_ID('SdlVenueSecurity', 'U') IS NULL CREATE TABLE SdlVenueSecurity (VenueID INT NOT NULL PRIMARY KEY, SigningKey NVARCHAR(128) NOT NULL, UpdatedDate DATETIME NOT NULL)");
                await DB.ExecuteNonQuery();
            }

            // GetSigningKey also returns empty when the read fails, which sends the call down the
            // INSERT branch.
            string existing = await GetSigningKey(pVenueID);
            // When a key already exists and overwriting is off, the stored key is returned and the
            // key passed in is ignored.
            if (!string.IsNullOrEmpty(existing) && !pOverwrite) return existing;

            string SQL = string.IsNullOrEmpty(existing)
                ? "INSERT INTO SdlVenueSecurity (VenueID, SigningKey, UpdatedDate) VALUES (@VenueID, @SigningKey, @UpdatedDate)"
                : "UPDATE SdlVenueSecurity SET SigningKey=@SigningKey, UpdatedDate=@UpdatedDate WHERE VenueID=@VenueID";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQL);
                DB.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);
                // The key is trimmed before it is stored, and the same trimmed text is returned.
                DB.AddParameter("@SigningKey", DbType.String, pSigningKey.Trim(), ParameterDirection.Input);
                DB.AddParameter("@UpdatedDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                await DB.ExecuteNonQuery();
            }
            return pSigningKey.Trim();
        }

        /// <summary>
        /// Looks under HKLM in a path built from the venue id, so id 7 gives a path ending in
        /// LO7\Server. It reads the 32-bit view first and reads the 64-bit view only if that result
        /// is blank.
        /// </summary>
        public static string GetSigningKeyFromRegistry(int pVenueID)
        {
            if (pVenueID <= 0) return string.Empty;
            string subKey = @"SOFTWARE\Lordalia\LO" + pVenueID + @"\Server";
            string lValue = readRegistryValue(Microsoft.Win32.RegistryView.Registry32, subKey);
            if (string.IsNullOrWhiteSpace(lValue)) lValue = readRegistryValue(Microsoft.Win32.RegistryView.Registry64, subKey);
            return lValue;
        }

        /// <summary>
        /// Opens the subkey read-only and reads the VenueSigningKey value as text. A missing key, a
        /// missing value, or any exception gives an empty string.
        /// </summary>
        private static string readRegistryValue(Microsoft.Win32.RegistryView pView, string pSubKey)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey RegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, pView))
                using (Microsoft.Win32.RegistryKey sKey = RegKey.OpenSubKey(pSubKey, false))
                {
                    if (sKey == null) return string.Empty;
                    object lValue = sKey.GetValue("VenueSigningKey");
                    return lValue == null ? string.Empty : lValue.ToString();
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies a key into the database without overwriting, so a key already stored for the
        /// venue stays. Bad arguments are ignored, and save errors are logged instead of thrown.
        /// </summary>
        public static async Task MirrorSigningKey(int pVenueID, string pSigningKey)
        {
            if (pVenueID <= 0 || string.IsNullOrWhiteSpace(pSigningKey)) return;
            try
            {
                await SaveSigningKey(pVenueID, pSigningKey, false);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.ActivityForm, "Could not mirror the venue signing key into the venue database", ex);
            }
        }

        /// <summary>
        /// Returns whatever Keys.GenerateVenueSigningKey produces, without changing it.
        /// </summary>
        public static string GenerateSigningKey()
        {
            return Keys.GenerateVenueSigningKey();
        }
    }
}
