/*
 * Brings the database's script table and related data up to date. UpdateDBScripts runs a fixed
 * sequence: it checks for user tables lacking a primary key, runs two data repairs unless the
 * configured ID prefix marks this site as a replica, migrates the SsScripts columns, and clears
 * SsScripts when its marker row is missing. It then inserts the built-in scripts, executes the
 * loaded scripts, and finishes with the meta update and agent-rate fix. The static mResponse is
 * replaced at the start of each call, and paintScripts writes into it, so both must run within
 * that same call.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;

namespace BelraBex
{
    public class DBScripts
    {
        /// <summary>
        /// Static so paintScripts can set flags on the current call's result without taking it as a
        /// parameter.
        /// </summary>
        private static Response mResponse;

        public struct Response
        {
            public bool Success;
            public bool Restart;
        }

        public static async Task<Response> UpdateDBScripts(int pVenueID)
        {
            mResponse = new Response();
            try
            {
                // Matches user tables ('u'), other than names starting sym_ or dba_ and
                // dtproperties, that have no primary-key column in KEY_COLUMN_USAGE. Any match is
                // only logged, and the update carries on.
                if (await DBUtils.Exists("sysobjects so",
                        "where so.type = 'u' and so.name not like 'sym_%' and so.name not like 'dba_%' and so.name <> 'dtproperties' and so.name not in" +
                        " (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_NAME not like 'sym_%' AND TABLE_NAME <> 'dtproperties' AND " +
                        "OBJECTPROPERTY(OBJECT_ID(CONSTRAINT_SCHEMA + '.' + QUOTENAME(CONSTRAINT_NAME)), 'IsPrimaryKey') = 1)"))
                {
                    CustomLogger.CreateLog(pVenueID, LordaliaLogType.ERROR, "Could not verify primary IDs, please contact Lordalia Support to verify.");
                }
            }
            catch (Exception error)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.ERROR, "", error);
            }

            // IsSymDSSlave sits outside any try, so a config it cannot parse throws straight to
            // the caller.
            if (!IsSymDSSlave())
            {
                try { await runBackgroundScripts(pVenueID); }
                catch (Exception error) { CustomLogger.CreateLog(pVenueID, LordaliaLogType.ERROR, "", error); }
            }

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // COL_LENGTH returns NULL only while ReplicationOnly is absent, so this
                    // migration runs once and is a no-op afterwards. The default constraints are
                    // dropped before their columns because SQL Server refuses to drop a column
                    // that still has a bound default.
                    DB.CreateCommand("IF COL_LENGTH('SsScripts','ReplicationOnly') IS NULL BEGIN EXEC SP_RENAME 'SsScripts.StopOnError', 'ReplicationOnly', 'COLUMN'; ALTER TABLE SsScripts DROP DF_SsScripts_RunMetaUpdate; ALTER TABLE SsScripts DROP DF_SsScripts_TransactionIdent; ALTER TABLE SsScripts DROP COLUMN RunMetaUpdate; ALTER TABLE SsScripts DROP COLUMN ProgramVersion; ALTER TABLE SsScripts DROP COLUMN TransactionIdent; END");
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception error)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.ERROR, "", error);
            }

            // With no ScriptID 0 row, every SsScripts row is deleted so readScripts refills the
            // whole table. The step has no try, so errors here reach the caller.
            if (!await DBUtils.Exists("SsScripts", "WHERE ScriptID=0"))
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand("DELETE FROM SsScripts");
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }
            }

            // readScripts counts every script it sends, including those skipped by IF NOT EXISTS.
            // It therefore returns true whenever Scripts.GetScripts yields at least one script.
            if (await readScripts(pVenueID))
            {
                await paintScripts(pVenueID);
            }

            await SdlDBScripts.DoMetaUpdate(pVenueID);

            await SdhAccountRates.FixAgentRates();

            mResponse.Success = true;
            return mResponse;
        }

        /// <summary>
        /// SemperConfig.json in the parent of the base directory takes precedence over
        /// Semper.config. When neither file exists, the value stays 0 and the result is false. For
        /// example, IDPrefix "3" gives 3 &gt; 1, which is true, while "1" gives false.
        /// </summary>
        private static bool IsSymDSSlave()
        {
            var venueId = 0;
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json"))
            {
                var lContent = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json");
                var lConfig = JsonConvert.DeserializeObject<LordaliaConfig>(lContent);
                venueId = Convert.ToInt32(lConfig.IDPrefix);
            }
            else if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Semper.config"))
            {
                venueId = Convert.ToInt32(Methods.LoadXMLConfig().IDPrefix);
            }
            return venueId > 1;
        }

        /// <summary>
        /// Errors are logged and not rethrown. Because each statement runs separately, the first
        /// update stays applied if the second fails.
        /// </summary>
        private static async Task runBackgroundScripts(int pVenueID)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    var lSqlStr = "UPDATE SdQuoteTransactions SET Reversed_SalesReconID = NULL WHERE Reversed_SalesReconID IS NOT NULL;";
                    DB.CreateCommand(lSqlStr);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    // For cancelled transactions that have a cash-up number but no
                    // Reversed_CashUpNumber, this takes the lowest cash-up by the changing user
                    // that is numbered at or after the transaction's own and dated after its
                    // change. For example, a transaction with cash-up 10, changed on day 3,
                    // against that user's cash-ups 10 (day 2), 11 (day 4) and 12 (day 6) gets 11.
                    // If nothing matches, the subquery yields NULL.
                    lSqlStr = "SELECT CashUpNumber, DateCashedUp, UserID into #TmpCashups FROM SdTransactions T WITH (NOLOCK) where CashUpNumber IS NOT NULL group by " +
                               "CashUpNumber,DateCashedUp,UserID order by CashUpNumber; UPDATE SdTransactions SET Reversed_CashUpNumber = " +
                               "(SELECT min(T.CashUpNumber) from #TmpCashups T WITH (NOLOCK) WHERE T.CashUpNumber >= SdTransactions.CashUpNumber AND " +
                               "T.DateCashedUp > SdTransactions.DateChanged and T.UserID = SdTransactions.Change_UserID) WHERE SdTransactions.Reversed_CashUpNumber " +
                               "IS NULL AND SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.CashUpNumber IS NOT NULL; DROP TABLE #TmpCashups;";
                    DB.CreateCommand(lSqlStr);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception error) { CustomLogger.CreateLog(pVenueID, LordaliaLogType.ERROR, "", error); }
        }

        private static async Task<bool> readScripts(int pVenueID)
        {
            var saved = 0;
            var scripts = Scripts.GetScripts();

            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    foreach (var script in scripts)
                    {
                        var name = script.mName;
                        // Keeps at most the first 50 characters of the name.
                        if (name.Length > 50) name = name.Substring(0, 50);

                        // IF NOT EXISTS keeps an existing row untouched, so text changed later for
                        // an already stored ScriptID is not written again.
                        var sqlStr = "IF NOT EXISTS (SELECT 1 FROM SsScripts WITH (NOLOCK) WHERE ScriptID=" + script.mScriptID + ") BEGIN " + "INSERT INTO SsScripts (ScriptID,Name,ReplicationOnly,Script) VALUES ('" +
                                      DBUtils.SQLSetIdStr(script.mScriptID) + "','" + name + "','" +
                                      DatabaseHandler.SQLBoolean(script.mReplicationOnly) + "','" + script.mScript + "') END";
                        DB.CreateCommand(sqlStr);
                        await DB.ExecuteNonQuery();

                        saved++;
                    }
                }
                catch (Exception error)
                {
                    // Rethrown after logging, so a failed insert aborts UpdateDBScripts before the
                    // scripts are executed.
                    CustomLogger.CreateLog(pVenueID, LordaliaLogType.ERROR, "", error);
                    throw;
                }
            }
            return saved > 0;
        }

        private static async Task paintScripts(int pVenueID)
        {
            var scripts = await SdlDBScripts.LoadScripts();

            if (scripts.Count > 0)
            {
                // If ExecuteScripts reports failure, Success is cleared and the method returns
                // without touching Restart.
                if (!await SdlDBScripts.ExecuteScripts(scripts, pVenueID, false))
                {
                    mResponse.Success = false;
                    return;
                }

                mResponse.Restart = true;
            }
            mResponse.Restart = false;
        }
    }
}
