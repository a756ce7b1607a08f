/*
 * Finds the database scripts in SsScripts that have not yet run, runs them against the current
 * database and writes each outcome back to its row. LoadScripts returns the pending rows as
 * DBScriptInfo objects. ExecuteScripts takes that list and first drops constraints through
 * MetaDropConstraints. It then runs each script in list order on one shared connection, recording
 * Executed, ExecDate and ErrorMessage after each one. A failing script is logged and does not stop
 * the loop, and afterwards the meta stored procedures can be run. Replication-only scripts run
 * only when IsSymDSMaster judges this database to be the master.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;

namespace BelraBex
{
    public class SdlDBScripts
    {

        //metaUpdateRetval will get set to True, once the MetaScriptThread function Completes sucessfully
        private static bool mMetaUpdateRunning = false;			// True when Meta thread is still running
        private static bool mMetaUpdateRetval = false;			// result of last run
        private static Thread mMaintenanceThread = null;

        /// <summary>
        /// Only rows with Executed false are read, in ascending ScriptID order, so scripts run in
        /// that order. Any failure, including a NULL Name or Script (GetString throws on NULL), is
        /// rethrown as one wrapped exception, so the caller gets the whole list or none of it.
        /// </summary>
        public static async Task<List<DBScriptInfo>> LoadScripts()
        {
            List<DBScriptInfo> scripts = new List<DBScriptInfo>();
            try
            {
                // The NOLOCK hint reads SsScripts without taking shared locks.
                string SQL = "SELECT ScriptID,Name,ReplicationOnly,Script FROM SsScripts WITH (NOLOCK) "
                    + " WHERE Executed=" + DatabaseHandler.SQLBoolean(false)
                    + " ORDER BY ScriptID";
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {

                    DB.CreateCommand(SQL);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            scripts.Add(
                                new DBScriptInfo
                                {
                                    mScriptID = SQLdta.GetInt32(0),
                                    mName = SQLdta.GetString(1),
                                    mReplicationOnly = SQLdta.GetBoolean(2),
                                    mScript = SQLdta.GetString(3),
                                    mDateExecuted = Methods.GetCurrentDate(),
                                    mExecuted = false,
                                    mErrorMessage = "",
                                    mWritten = false
                                }
                                );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SdlDBScripts : Error in SsScripts table, could not read all DB Scripts...", ex);
            }
            return scripts;
        }

        /// <summary>
        /// Runs MetaUpdateSequences, LinkContacts and MetaReindex in that order on one connection,
        /// each with a timeout of 0. If any step throws, the later steps are skipped, and the error
        /// is logged under the venue instead of being rethrown.
        /// </summary>
        public static async Task DoMetaUpdate(int pVenueID)
        {
            try
            {
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand("MetaUpdateSequences");
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);
                    await DB.ExecuteNonQuery();

                    DB.CreateCommand("LinkContacts");
                    DB.SetCommandTimeout(0);

                    DB.SetCommandType(CommandType.StoredProcedure);
                    await DB.ExecuteNonQuery();

                    DB.CreateCommand("MetaReindex");

                    DB.SetCommandType(CommandType.StoredProcedure);
                    DB.SetCommandTimeout(0);

                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.MetaUpdateFailed, "Could not run MetaUpdateSequences and LinkContacts", ex);
            }
        }

        /// <summary>
        /// Stores the outcome in the two shared static flags; the exception argument is not kept.
        /// </summary>
        private static void finishedMetaUpdate(bool retval, Exception ex)
        {
            mMetaUpdateRetval = retval;
            mMetaUpdateRunning = false;
        }

        /// <summary>
        /// Blocks on .Result and .Wait instead of awaiting. MetaReindex runs only when
        /// MetaUpdateSequences reports more than zero affected rows, and any exception reports
        /// false through finishedMetaUpdate.
        /// </summary>
        private static void runMetaUpdate()
        {
            bool retval = true;
            try
            {
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand("MetaUpdateSequences");
                    DB.SetCommandType(CommandType.StoredProcedure);
                    DB.SetCommandTimeout(0);
                    // A reported count of 0 or a negative count such as -1 sets retval to false,
                    // so the reindex is skipped.
                    if (DB.ExecuteNonQuery().Result > 0)
                    {
                        retval = true;
                    }
                    else
                    {
                        retval = false;
                    }

                    if (retval)
                    {
                        DB.CreateCommand("MetaReindex");
                        DB.SetCommandType(CommandType.StoredProcedure);
                        DB.SetCommandTimeout(0);
                        DB.ExecuteNonQuery().Wait();
                    }
                }

                finishedMetaUpdate(retval, null);
            }
            catch (Exception ex)
            {
                finishedMetaUpdate(false, ex);
            }
        }

        //returns true if this database is the MASTER, or false if this is the STANDBY
        //if we cant find the file, use a returned value of TRUE
        private static bool IsSymDSMaster()
        {
            int x = 1;
            if (System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"..") + "\\LordaliaConfig.json"))
            {
                // The JSON config in the parent of the base directory takes precedence over the
                // XML Lordalia.config in the base directory. IDPrefix goes through
                // Convert.ToInt32, so a non-numeric prefix throws.
                x = Convert.ToInt32(JsonConvert.DeserializeObject<LordaliaConfig>(System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory+"..\\LordaliaConfig.json")).IDPrefix);
            }
            else
            {
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Lordalia.config"))
                {
                    x = Convert.ToInt32(Methods.LoadXMLConfig().IDPrefix);
                }
            }
            // A prefix of 1 or less counts as master, for example "1" gives true; "2" gives false,
            // marking a standby.
            return x <= 1;
        }

        /// <summary>
        /// A null or empty list returns true at once, with no constraint drop and no meta update.
        /// Otherwise a MetaDropConstraints failure is only logged, and the scripts still run. A
        /// failed script keeps Executed false, so LoadScripts returns it again on the next call.
        /// </summary>
        public static async Task<bool> ExecuteScripts(List<DBScriptInfo> pScripts, int venueID, bool pRunMetaUpdate)
        {
            if (pScripts == null || pScripts.Count <= 0)
            {
                return true;
            }
            bool allScriptssuccessful = true;
            try
            {
                using (DatabaseInterface.IDatabase DB1 = DatabaseHandler.GetDatabaseHandler(""))
                {
                    //drop constraints but ignore those we dont drop
                    DB1.CreateCommand("MetaDropConstraints");
                    DB1.SetCommandType(CommandType.StoredProcedure);
                    await DB1.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                //there must not be a constraint to remove - check the logs if this was unexpected
                CustomLogger.CreateLog(venueID, LordaliaLogType.ScriptLoader, "Could not run MetaDropConstraints", ex);
            }

            //create the path to the executable directory
            string executionPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            // This one connection serves every script and every status update, and the finally
            // block disposes it.
            DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
            try
            {
                for (int x = 0; x < pScripts.Count; x++)
                {
                    bool success = false;

                    DBScriptInfo script = pScripts[x];
                    try
                    {

                        // IsSymDSMaster re-reads the config file for every replication-only
                        // script. On a standby such a script is neither run nor updated, so its
                        // row stays pending.
                        if (!script.mReplicationOnly || IsSymDSMaster())
                        {
                            if (!string.IsNullOrEmpty(script.mScript))
                            {
                                //gen the param to pass to the SP that contains the string replacemens starting with venue ID
                                string qry = script.mScript.Replace("#VENUEID#", venueID.ToString())
                                    .Replace("#DATABASE#", DB.Database())
                                    .Replace("#SEMPERDIR#", "\"" + executionPath + "\"");;
                                DB.CreateCommand(qry);
                                // A timeout of 0 lets long scripts run without a time limit here.
                                DB.SetCommandTimeout(0);
                                await DB.ExecuteNonQuery();
                                success = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(venueID, LordaliaLogType.ScriptLoader, "Error running script: " + script.mScriptID, ex);
                        // The stored error joins the outer and inner messages, giving for example
                        // "outer - inner".
                        script.mErrorMessage = ex.Message;
                        if (ex.InnerException != null)
                        {
                            script.mErrorMessage = script.mErrorMessage + " - " + ex.InnerException.Message;
                        }
                    }

                    //dont try to write to Meta tables when this flag is set for replication only
                    if (!script.mReplicationOnly || IsSymDSMaster())
                    {
                        //we can only increment the field by 250 chars, so make sure its not bigger
                        if (script.mErrorMessage.Length > 250)
                        {
                            script.mErrorMessage = script.mErrorMessage.Substring(0, 250);
                        }

                        // An empty script is marked Executed even though success is false, so it
                        // is not loaded again. A failed script stays unexecuted but keeps its
                        // error text.
                        string SQL = "UPDATE SsScripts SET "
                        + "Executed = " + DatabaseHandler.SQLBoolean(success || string.IsNullOrEmpty(script.mScript)) + ","
                        + "ExecDate = @ExecDate,"
                        + "ErrorMessage = " + DBUtils.SQLString(script.mErrorMessage, true)
                        + " WHERE ScriptID = @ScriptID";

                        DB.CreateCommand(SQL);
                        DB.AddParameter("@ExecDate", System.Data.DbType.DateTime, Methods.GetCurrentDate());
                        DB.AddParameter("@ScriptID", System.Data.DbType.Int32, script.mScriptID);
                        // If this update throws, the outer catch ends the whole loop, and the
                        // later scripts in the list are neither run nor recorded.
                        await DB.ExecuteNonQuery();

                        // Only non-empty scripts that failed clear the flag. Skipped
                        // replication-only scripts and empty scripts do not count as failures.
                        if (!success)
                            if (!string.IsNullOrEmpty(script.mScript))
                            {
                                allScriptssuccessful = false;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the caller still gets a result and the
                // meta update can still run.
                CustomLogger.CreateLog(venueID, LordaliaLogType.ScriptLoader, "", ex);
                    //We don't propogate the exception because we don't want the db loader to fall over if scripts fail
            }
            finally
            {
                DB?.Dispose();
                // One summary entry is logged no matter how many scripts failed.
                if (allScriptssuccessful == false)
                {
                    CustomLogger.CreateLog(venueID, LordaliaLogType.ScriptLoader, "Some scripts failed to execute, check logs!");
                }
            }
            // The meta update runs even when some scripts failed.
            if (pRunMetaUpdate)
            {
                await DoMetaUpdate(venueID);
            }

            return true;
        }
    }
}
