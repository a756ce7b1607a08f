/*
 * Writes activity-log entries for POS events and app events through SdlActivityLog. A POS entry is
 * prefixed with its tab's name, looked up in SdPosTabs. The caller may pass an open database
 * handler and transaction, so that the lookup and the log write share them. When no handler is
 * given, the lookup opens its own and disposes it afterwards.
 */
using Infrastructure.Common.Structs;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using System;
using System.Data.Common;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class ActivityLogsController
    {
        /// <summary>
        /// Add Pos Activity to ActivityLogs
        /// </summary>
        /// <param name="pLog"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pUserID"></param>
        /// <param name="DB"></param>
        /// <param name="pDBTran"></param>
        /// <returns></returns>
        public static async Task AddPosActivity(string pLog, int pPosTabID, int pUserID,IDatabase DB=null, DbTransaction pDBTran = null)
        {
            // Null or empty text writes nothing, and the tab lookup is skipped too.
            if (string.IsNullOrEmpty(pLog))
                return;

            string log = "";
            // Only positive tab IDs are looked up. For a tab named Bar 3, "Item voided" becomes
            // "Table : Bar 3 Item voided".
            if (pPosTabID > 0)
            {
                log += await getPosTabName(pPosTabID,DB, pDBTran);
            }

            log += pLog;
            // The tab ID is passed as the entry's tag, together with the caller's handler and
            // transaction.
            await SdlActivityLog.AddActivity(log, ActivityCategory.POS, pPosTabID, pUserID, DB, pDBTran);
        }
        /// <summary>
        /// Add App Activity to ActivityLogs
        /// </summary>
        /// <param name="pActivityData"></param>
        /// <returns></returns>
        public static async Task<bool> AddAppActivity(ActivityDetails pActivityData)
        {
            // Category is cast straight to ActivityCategory. The method returns true once
            // AddActivity completes; any exception propagates.
            await SdlActivityLog.AddActivity(pActivityData.Description, (ActivityCategory)pActivityData.Category, pActivityData.Tag, pActivityData.UserID);
            return true;
        }


        #region + other methods
        /// <summary>
        /// Gets pos tab name on pos tab id
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        private static async Task<string> getPosTabName(int pPosTabID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Stays empty when no tab has the given ID.
            string retVal = "";
            string sqlcmd = "SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID = " + pPosTabID.ToString();
            // Records ownership of the handler: one created here is disposed in finally, while a
            // handler passed in by the caller is left open for the caller's further use.
            bool connectionParmPassed = (object)DB != null;
            try
            {
                if (!connectionParmPassed)
                {
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
                }
                // The command joins pDBTran when one is supplied.
                DB.CreateCommand(sqlcmd, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        retVal += "Table : ";
                        retVal += await DB.SQLGetString(SQLdta, 0) + " ";
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not get PosTab Name", ex);
                throw;
            }
            finally
            {
                if (!connectionParmPassed && (object)DB != null)
                {
                    DB.Dispose();
                }
            }
            return retVal;
        }
        #endregion
    }
}
