/*
 * Moves closed POS tabs with their transactions, signage activities and cashups from a standalone
 * POS database to a hosted server, and stores them on the server side. On the POS, SyncUpLocal
 * selects rows whose PosSyncedDate is NULL or SqlDateTime.MinValue, packs them into SyncUpModel or
 * CashupSyncUpModel lists, posts them as JSON with HttpClient, and then stamps or deletes local
 * rows according to the server's reply. On the server, SyncUpHosted inserts each tab with its
 * transactions and linked activities, or each cashup with its payments and floats, inside its own
 * database transaction, and returns the data with sync dates and success flags filled in. Each
 * public SyncUpLocal entry point stores its URL in the static mLordaliaAPI before the post helpers
 * read it, so those helpers depend on that call order. Most failures are caught, logged through
 * writeLog and turned into false flags or empty lists.
 */
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using System.Data.SqlTypes;
using Infrastructure.Common.Utilities;
using System.Text;
using Newtonsoft.Json;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using static Infrastructure.Common.Utilities.Keys;
using System.Data;
using Logging;

namespace BelraBex.Point_Of_Sale.Controllers.Sync_Controllers
{
    /// <summary>
    /// Outer container for both ends of the sync: SyncUpLocal runs on the POS, SyncUpHosted runs
    /// where the POS posts to, and MyMappingProfile feeds the mapper SyncUpHosted uses; writeLog is
    /// shared by both nested classes.
    /// </summary>
    public class SyncUp
    {
        /// <summary>
        /// Every log entry is tagged with the active venue's VenueID from SdlCache, so
        /// SdlCache.ActiveVenue must already be set wherever a sync path can fail and log.
        /// </summary>
        private static void writeLog(string pMessage, LordaliaLogType pLogType, Exception pException = null)
        {
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, pLogType, pMessage, pException);
        }

        /// <summary>
        /// POS-side half: reads unsynced rows from the local database, posts them, and applies the
        /// server's reply back to the local rows.
        /// </summary>
        public class SyncUpLocal
        {
            /// <summary>
            /// Base URL shared by both post helpers; it is set only by the three public entry
            /// points, so a post helper called before any of them would build its URL from an unset
            /// value.
            /// </summary>
            private static string mLordaliaAPI { get; set; }

            #region Sync Timer Data

            /// <summary>
            /// Sync Timer to be executed when processing orders and getting data
            /// </summary>
            /// <param name="pLordaliaAPI"></param>
            /// <returns></returns>
            public static async Task<bool> SyncTimerData(string pLordaliaAPI)
            {
                // An empty URL or no internet connection ends the run before any database work,
                // reported the same way as a failed sync.
                if (string.IsNullOrEmpty(pLordaliaAPI)) { return false; }
                if (!Methods.IsConnectedToInternet()) { return false; }

                mLordaliaAPI = pLordaliaAPI;
                try
                {
                    SyncUpModel syncData = new SyncUpModel();

                    // With the default pPosTabID of -1 this packs every closed, unsynced tab, but
                    // the linked-activity query it runs returns nothing when no positive tab ID is
                    // given, so tab-tagged activities are not part of a timer run.
                    packTableDataToSync(ref syncData);

                    // Adds the activities with no Tag, so a timer payload holds all closed
                    // unsynced tabs plus untagged activities; AddRange relies on
                    // packTableDataToSync having left Activities as a list.
                    syncData.Activities.AddRange(await getActivitiesToSync(false));

                    // Unlike SyncTableData, an empty payload is reported as false here, so callers
                    // cannot tell nothing-to-send apart from a failure.
                    if (DataIsEmpty(syncData)) { return false; }

                    SyncUpResponseModel response = await postSyncUpDataAsync(syncData);

                    // Only the activities flag decides the result; tables that synced while
                    // activities failed still yield false, although postSyncUpDataAsync has
                    // already stamped those tables locally.
                    return response.ActivitiesSucceeded;
                }
                catch (Exception ex)
                {
                    writeLog("Error Syncing up data: ", LordaliaLogType.SysError, ex);
                    return false;
                }
            }

            #endregion

            #region Sync Table Data

            /// <summary>
            /// Runs on closing of a table
            /// </summary>
            /// <param name="pLordaliaAPI">Default lordalia API URL on tabCPW</param>
            /// <param name="pPosTabID">Pos tab ID linked to Stand Alone POS table</param>
            /// <returns></returns>
            public static async Task<bool> SyncTableData(string pLordaliaAPI, int pPosTabID = -1)
            {
                // Same guards as the timer path; Task.FromResult is awaited only to produce the
                // bool for this async method.
                if (string.IsNullOrEmpty(pLordaliaAPI))
                {
                    return await Task.FromResult(false);
                }

                if (!Methods.IsConnectedToInternet())
                {
                    return await Task.FromResult(false);
                }

                mLordaliaAPI = pLordaliaAPI;
                try
                {
                    SyncUpModel syncData = new SyncUpModel();

                    // For pPosTabID 12 this packs tab 12 only if it is closed and unsynced, plus
                    // activities whose Tag is 12; untagged activities are left for the timer run.
                    packTableDataToSync(ref syncData, pPosTabID); //Linked Specific Activities loaded in here

                    // Nothing left to send for this table counts as success, since the table is
                    // then already synced or was never closed.
                    if (DataIsEmpty(syncData)) { return await Task.FromResult(true); }

                    SyncUpResponseModel response = await postSyncUpDataAsync(syncData);

                    // Success of either part is enough; for example tables true and activities
                    // false still returns true.
                    if (response.TablesSucceeded || response.ActivitiesSucceeded)
                    {
                        return await Task.FromResult(true);
                    }
                }
                catch (Exception ex)
                {
                    writeLog("Error Syncing Table data: ", LordaliaLogType.SysError, ex);
                }

                // Reached after an exception or when the server marked both parts as failed.
                return await Task.FromResult(false);
            }

            #endregion
                        
            #region Sync Cashups Timer Data

            /// <summary>
            /// Sync Timer to be executed to push cashups to server
            /// </summary>
            /// <param name="pLordaliaAPI"></param>
            /// <returns></returns>
            public static async Task SyncCashupsTimerData(string pLordaliaAPI)
            {
                // Same guards as the other entry points; this method reports nothing back, so
                // callers learn of failures only through the log.
                if (string.IsNullOrEmpty(pLordaliaAPI)) { return; }
                if (!Methods.IsConnectedToInternet()) { return; }

                mLordaliaAPI = pLordaliaAPI;

                try
                {
                    List<CashupSyncUpModel> cashupModelList = new List<CashupSyncUpModel>();

                    //get cashup sync-up data
                    cashupModelList = await getCashupSyncData();

                    //Post Cashup Sync Data
                    if (cashupModelList.Count > 0)
                    {
                        // Deletion of the local cashup data happens inside the post helper, per
                        // cashup the server reports as succeeded.
                        await postSyncUpCashupDataAsync(cashupModelList);
                    }
                    else
                    {

                        return;
                    }
                }
                catch (Exception ex)
                {
                    // An exception here leaves all local cashup rows untouched, so they are
                    // gathered and sent again on the next run.
                    writeLog("Error Syncing cashups: ", LordaliaLogType.SysError, ex);
                }
            }

            #endregion

            #region Queries

            /// <summary>
            /// Gets all transactions and tables yet to be synced
            /// </summary>
            /// <param name="pLinked"></param>
            /// <param name="pPosTabID"></param>
            /// <returns></returns>
            private static async Task<List<ActivitySyncUpModel>> getActivitiesToSync(bool pLinked, int pPosTabID = -1)
            {
                // Builds the list from SdActivities rows that are unsynced, meaning PosSyncedDate
                // is NULL or falls on the date of SqlDateTime.MinValue; pLinked picks tagged rows
                // for one tab or untagged rows.
                List<ActivitySyncUpModel> pActivities = new List<ActivitySyncUpModel>();
                try
                {
                    string sqlStr = string.Empty;
                    // The linked query needs a positive tab ID; pLinked true with pPosTabID 0 or
                    // -1 leaves sqlStr empty and returns an empty list below.
                    if (pLinked){
                        if (pPosTabID > 0){
                            sqlStr = "SELECT A.ActivityID, A.UserID, A.Description, A.ActionDate, A.Category, A.Tag, A.PosSyncedDate " +
                                       "FROM SdActivities A WITH (NOLOCK) WHERE (A.PosSyncedDate IS NULL OR CAST(A.PosSyncedDate AS date) = CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date)) " +
                                       "AND A.Tag IS NOT NULL AND A.Tag =" + pPosTabID.ToString();
                        }
                    }else{
                        // Untagged activities are those with no tab; the server saves them in
                        // their own transaction apart from any table.
                        sqlStr = "SELECT A.ActivityID, A.UserID, A.Description, A.ActionDate, A.Category, A.Tag, A.PosSyncedDate " +
                                       "FROM SdActivities A WITH (NOLOCK) WHERE (A.PosSyncedDate IS NULL OR CAST(A.PosSyncedDate AS date) = CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date)) " +
                                       "AND A.Tag IS NULL";
                    }

                    // Only the linked branch with a non-positive tab ID gets here with an empty
                    // string.
                    if (string.IsNullOrEmpty(sqlStr)) { return pActivities; }

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(sqlStr);

                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Rows without an ActivityID are skipped, since the POS later
                                // marks activities synced by ActivityID.
                                if (!SQLdta.IsDBNull(0))
                                {
                                    // A NULL Tag becomes -1 and a NULL PosSyncedDate becomes
                                    // SqlDateTime.MinValue, the values the server and
                                    // updateLocalActivities treat as untagged and unsynced.
                                    ActivitySyncUpModel activity = new ActivitySyncUpModel
                                    {
                                        ActivityID = SQLdta.GetInt32(0),
                                        UserID = SQLdta.GetInt32(1),
                                        Description = SQLdta.GetString(2),
                                        ActionDate = SQLdta.GetDateTime(3),
                                        Category = SQLdta.GetInt32(4),
                                        Tag = await SQLdta.IsDBNullAsync(5) ? -1 : SQLdta.GetInt32(5),
                                        PosSyncedDate = await SQLdta.IsDBNullAsync(6) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(6),
                                    };

                                    pActivities.Add(activity); //Add to list of activities
                                }
                            }

                            // Returning inside the using blocks disposes the reader and database
                            // handler before the list is handed back.
                            return pActivities;
                        }
                    }
                }
                catch (Exception ex)
                {
                    writeLog("Error loading activities to sync: ", LordaliaLogType.SysError, ex);
                }
                
                // After a logged error the caller gets whatever rows were read before the failure,
                // possibly none.
                return pActivities;
            }

            #endregion

            #region Data Packing & DataMapping

            /// <summary>
            /// Packs up tables for using local info - also extracts linked activities
            /// </summary>
            /// <param name="pData"></param>
            /// <param name="pPosTabID"></param>
            private static void packTableDataToSync(ref SyncUpModel pData, int pPosTabID = -1)
            {
                // Fills pData.Tables with each closed, unsynced tab and its unsynced transactions,
                // then replaces pData.Activities with the activities tagged to pPosTabID; any
                // error is logged and leaves pData partly filled.
                try
                {
                    pData.Tables = new List<TablesSyncUpModel>();
                    // A tab qualifies only when Closed is true and PosSyncedDate is NULL or on the
                    // SqlDateTime.MinValue date, so open tabs and tabs the server already
                    // confirmed are never resent.
                    string sqlStr = "SELECT PosTabID FROM SdPosTabs WITH (NOLOCK) WHERE (PosSyncedDate IS NULL OR CAST(PosSyncedDate AS date) = CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date)) AND Closed=" + DatabaseHandler.SQLBoolean(true);
                    if (pPosTabID > 0) { sqlStr += " AND PosTabID=" + pPosTabID.ToString();  }
                    

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(sqlStr);

                        // The async reader, tab load and transaction load are waited on with
                        // Result because this method is synchronous and takes its model by ref.
                        using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
                        {
                            while (SQLdta.Read())
                            {
                                if (!SQLdta.IsDBNull(0))
                                {
                                    int posTabID = SQLdta.GetInt32(0);
                                    // Tab IDs of zero or below are ignored without logging, as are
                                    // NULL IDs above.
                                    if (posTabID > 0)
                                    {
                                        // A tab whose full model cannot be loaded is logged and
                                        // left out rather than sent without its details.
                                        SdhPosTabModel posTab = SdhPosTab.Load(posTabID).Result;
                                        if (posTab != null && posTab.PosTabID > 0)
                                        {
                                            TablesSyncUpModel tableSyncData = new TablesSyncUpModel();
                                            tableSyncData.PosTab = posTab;
                                            // Each table carries only its transactions that are
                                            // still unsynced, sorted by TransactionID.
                                            tableSyncData.TableTransactions = getTableTransactionsToSync(posTabID).Result;

                                            //Add to list of Tables
                                            pData.Tables.Add(tableSyncData);
                                        }
                                        else
                                        {
                                            // Logs only the ID because no exception is available;
                                            // the loop carries on with the next tab.
                                            writeLog("Error loading Pos tab ID: " + posTabID.ToString(), LordaliaLogType.SysError);
                                        }
                                    }//if PosTabID > 0
                                }//if Non Null
                            }//while read
                        } //this code ensures that data reader gets closed
                    }

                    //also grab linked activities
                    pData.Activities = getActivitiesToSync(true, pPosTabID).Result;

                }
                catch (Exception ex)
                {
                    // Any failure in the query, a tab load or the activity load ends packing;
                    // tables added before the failure stay in pData.Tables.
                    writeLog("Error loading Pos Tabs to sync: ", LordaliaLogType.SysError, ex);
                }
            }

            /// <summary>
            /// Method to get transactions for a specific table
            /// </summary>
            /// <param name="pPosTabID"></param>
            /// <returns></returns>
            private static async Task<List<SdhTransactionModel>> getTableTransactionsToSync(int pPosTabID)
            {
                List<SdhTransactionModel> transList = new List<SdhTransactionModel>();
                // Non-positive IDs get an empty list without touching the database.
                if (pPosTabID <= 0) { return transList; }

                try
                {
                    // The filter is passed as a raw WHERE clause; it selects the tab's
                    // transactions whose PosSyncedDate is NULL or on the SqlDateTime.MinValue
                    // date.
                    transList = await SdhTransaction.LoadTransactions(" WHERE PosTabID=" + pPosTabID.ToString() + " AND (PosSyncedDate IS NULL OR CAST(PosSyncedDate AS date) = CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date))");
                
                }
                catch (Exception ex)
                {
                    writeLog("Error loading Pos tab transactions to sync: ", LordaliaLogType.SysError, ex);
                    // A load failure yields an empty list, so the tab is still sent, just without
                    // transactions.
                    return new List<SdhTransactionModel>();
                }

                //Order For Adding new transactions to tables correctly
                return (transList != null)? transList.OrderBy(T => T.TransactionID).ToList() : new List<SdhTransactionModel>();

            }

            #endregion

            #region Cashup Sync Up Data Packaging

            /// <summary>
            /// Method loads and constructs cashup payments and floats data for cashup sync up model
            /// </summary>
            /// <returns>List that contains all cashups and is to be packaged for sync up</returns>
            private static async Task<List<CashupSyncUpModel>> getCashupSyncData()
            {
                // For every cashup number found on local transactions, builds one
                // CashupSyncUpModel with its tabs, date, user, payments and floats; any error
                // discards the whole list.
                List<CashupSyncUpModel> cashupModelList = new List<CashupSyncUpModel>();
                try
                {
                    List<int> cashupIDs = new List<int>();

                    // Distinct cashup numbers from transactions that have both a cashup number and
                    // a tab, ascending; for example rows with numbers 7, 5, 7 give 5 then 7.
                    string sqlStr = "SELECT T.CashUpNumber FROM SdTransactions T WITH (NOLOCK) WHERE T.CashUpNumber IS NOT NULL AND T.PosTabID IS NOT NULL GROUP BY T.CashUpNumber ORDER BY T.CashUpNumber ASC;";
                    
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(sqlStr);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Each ID is collected first and the reader closed before the
                                // per-cashup queries open their own handlers.
                                cashupIDs.Add(await DB.SQLGetId(SQLdta, 0));
                            }
                        }//while read
                    } //this code ensures that data reader gets closed

                    if (cashupIDs.Count > 0)
                    {
                        foreach (int ID in cashupIDs)
                        {
                            // Grouping by tab, date and user yields one row per distinct
                            // combination, so a cashup spanning tabs 10 and 11 returns at least
                            // two rows.
                            sqlStr = "SELECT T.PosTabID, T.DateCashedUp, T.UserID FROM SdTransactions T WITH (NOLOCK) WHERE T.CashUpNumber IS NOT NULL AND T.PosTabID IS NOT NULL AND T.CashUpNumber = " + ID.ToString() + " GROUP BY T.PosTabID, T.DateCashedUp, T.UserID";
                            CashupSyncUpModel cashupData = new CashupSyncUpModel();
                            cashupData.PosTabs = new List<SdhPosTabModel>();
                            cashupData.CashupNumber = ID;

                            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                            {
                                DB.CreateCommand(sqlStr);

                                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                {
                                    while (await SQLdta.ReadAsync())
                                    {
                                        // Every returned row loads its tab; a tab that fails to
                                        // load is skipped and does not supply the date or user.
                                        int posTabID = await DB.SQLGetId(SQLdta, 0);

                                        SdhPosTabModel posTab = await SdhPosTab.Load(posTabID);

                                        if (posTab != null && posTab.PosTabID > 0)
                                        {
                                            //add tap
                                            cashupData.PosTabs.Add(posTab);

                                            //get cashup date and user
                                            cashupData.CashupDate = await DB.SQLGetDateTime(SQLdta, 1);
                                            // Date and user are overwritten for each loaded row,
                                            // so the values from the last row read are the ones
                                            // sent.
                                            cashupData.UserID = await DB.SQLGetId(SQLdta, 2);
                                        }
                                    }//while
                                } //this code ensures that data reader gets closed
                            }//database

                            //Get Cashup Payments
                            cashupData.CashupPayments = new List<UserCashupPayments>();
                            // Payments are matched by CashUpID equal to the cashup number; the
                            // server later filters them again on that same value.
                            sqlStr = "SELECT CashUpID,PaymentTypeID,Amount FROM SdCashupPayments WITH (NOLOCK) WHERE CashUpID = " + ID.ToString();

                            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                            {
                                DB.CreateCommand(sqlStr);

                                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                {
                                    while (await SQLdta.ReadAsync())
                                    {
                                        UserCashupPayments cashupPayment = new UserCashupPayments();
                                        // The columns are read without NULL checks, so any NULL
                                        // value throws and the catch below empties the whole
                                        // result.
                                        cashupPayment.CashupID = SQLdta.GetInt32(0);
                                        cashupPayment.PaymentTypeID = SQLdta.GetInt32(1);
                                        cashupPayment.Amount = SQLdta.GetDecimal(2);
                                        cashupData.CashupPayments.Add(cashupPayment);
                                    }
                                } //this code ensures that data reader gets closed
                            } //Database

                            //Get Cashup Floats
                            cashupData.CashupFloats = new List<UserCashupFloat>();
                            // Floats come from SXCashUps keyed by CashUpNumber, one model per row.
                            sqlStr = "SELECT CashUpNumber,FloatReceived,Total,UserFloatAmount,ClosedToAccAmount,ClosedToResAmount,UserCashOnHand FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber = " + ID.ToString();

                            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                            {
                                DB.CreateCommand(sqlStr);

                                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                {
                                    while (await SQLdta.ReadAsync())
                                    {
                                        UserCashupFloat cashupFloat = new UserCashupFloat();

                                        cashupFloat.CashUpNumber = SQLdta.GetInt32(0);
                                        cashupFloat.FloatReceived = SQLdta.GetDecimal(1);
                                        cashupFloat.Total = SQLdta.GetDecimal(2);
                                        cashupFloat.UserFloatAmount = SQLdta.GetDecimal(3);
                                        cashupFloat.ClosedToAccAmount = SQLdta.GetDecimal(4);
                                        cashupFloat.ClosedToResAmount = SQLdta.GetDecimal(5);
                                        cashupFloat.UserCashOnHand = SQLdta.GetDecimal(6);

                                        cashupData.CashupFloats.Add(cashupFloat);
                                    }//while
                                } //this code ensures that data reader gets closed
                            }//database

                            // A cashup is added even when no tab loaded, in which case it carries
                            // an empty PosTabs list.
                            cashupModelList.Add(cashupData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    writeLog("Error getting cashup data to sync: ", LordaliaLogType.SysError, ex);
                    // One bad cashup makes the whole list empty, so nothing is posted on this run.
                    return new List<CashupSyncUpModel>();
                }
                return cashupModelList;
            }

            #endregion

            #region API Deliver - Mapping, Sync Up & Response

            /// <summary>
            /// Make sure that data is not empty for standalone POS sync up
            /// </summary>
            /// <param name="pData"></param>
            /// <returns></returns>
            private static bool DataIsEmpty(SyncUpModel pData)
            {
                // A null model counts as empty, so callers never post it.
                if (pData == null){
                    return true;
                }
                
                // Empty means both lists are null or have no items; Tables with 0 items and
                // Activities with 3 items is not empty, Tables null and Activities with 0 items
                // is.
                if ((pData.Tables == null || pData.Tables.Count <= 0) && (pData.Activities == null || pData.Activities.Count <= 0))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Post cashup data to server (hosted)
            /// </summary>
            /// <param name="pSyncData"></param>
            /// <returns></returns>
            private static async Task postSyncUpCashupDataAsync(List<CashupSyncUpModel> pSyncData)
            {
                // Posts all cashups in one request, then for each cashup the server reports as
                // succeeded deletes its local payments, floats, tabs and synced transactions
                // inside one local transaction.
                try
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        // The server reads the venue and credentials from these headers; the
                        // session token is "ServerToken" followed by the VenueID, and x-IsServer
                        // is fixed at 1.
                        httpClient.DefaultRequestHeaders.Add("x-VenueID", SdlCache.ActiveVenue.VenueID.ToString());
                        httpClient.DefaultRequestHeaders.Add("x-api-key", Keys.LordaliaApiServiceKey);
                        httpClient.DefaultRequestHeaders.Add("x-session-token", "ServerToken" + SdlCache.ActiveVenue.VenueID.ToString());
                        httpClient.DefaultRequestHeaders.Add("x-IsServer", "1");

                        // The venue token header is sent only when VenueToken.Create returns a
                        // non-empty string.
                        string venueToken = VenueToken.Create(SdlCache.ActiveVenue.VenueID);
                        if (!string.IsNullOrEmpty(venueToken))
                        {
                            httpClient.DefaultRequestHeaders.Add("x-venue-token", venueToken);
                        }
                        HttpContent content = new StringContent(JsonConvert.SerializeObject(pSyncData), Encoding.UTF8, "application/json");

                        // The venue ID is sent both as a header and as the pVenueID query value.
                        HttpResponseMessage response = await httpClient.PostAsync(mLordaliaAPI + "/POSApp/PostSyncUpCashupData?pVenueID=" + SdlCache.ActiveVenue.VenueID.ToString(), content);

                        if (response.IsSuccessStatusCode)
                        {
                            //Response data from Online / mLordaliaAPI
                            List<SyncUpCashupResponseModel> pResponseData = JsonConvert.DeserializeObject<List<SyncUpCashupResponseModel>>(await response.Content.ReadAsStringAsync());

                            //pack it and extract tables to update
                            if (pResponseData != null && pResponseData.Count > 0)
                            {
                                foreach (SyncUpCashupResponseModel R in pResponseData)
                                {
                                    // Cashups without the success flag keep all their local data
                                    // and are gathered again on the next run.
                                    if (R.CashupSucceeded)
                                    {
                                        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                                        {
                                            DbTransaction dbTran = null;
                                            // All deletions for one cashup share this transaction,
                                            // so a cashup is either cleared completely or left as
                                            // it was.
                                            dbTran = await DB.BeginTransaction();

                                            // Payments go first, then floats, then each synced
                                            // tab; a failure at any step rolls back everything
                                            // done for this cashup and moves to the next response
                                            // item.
                                            bool pSaved = deleteCashupPayments(ref dbTran, R.CashupNumber, DB);
                                            if (!pSaved)
                                            {
                                                dbTran.Rollback();
                                                continue;
                                            }

                                            pSaved = deleteCashupFloats(ref dbTran, R.CashupNumber, DB);
                                            if (!pSaved)
                                            {
                                                dbTran.Rollback();
                                                continue;
                                            }

                                            // Stops at the first tab that cannot be cleared;
                                            // pSaved is then false and the rollback below undoes
                                            // the payment and float deletions too.
                                            foreach (int posTabID in R.SyncedPosTabIDs)
                                            {
                                                pSaved = deleteLocalCashupData(ref dbTran, posTabID, DB);
                                                if (!pSaved)
                                                {
                                                    break;
                                                }
                                            }

                                            // An empty SyncedPosTabIDs list leaves pSaved true
                                            // from the float step, so only payments and floats are
                                            // removed.
                                            if (pSaved)
                                            {
                                                //commit
                                                dbTran.Commit();
                                                continue;
                                            }
                                            else
                                            {

                                                //rollback
                                                dbTran.Rollback();
                                                continue;

                                            }
                                        }//database
                                    }
                                }//while
                            } //if response

                            return;
                        }
                        else
                        {
                            // A non-success status leaves all local cashup data in place; only the
                            // status code is logged.
                            writeLog("Standalone API Request Failed PostSyncUpCashupDataAsync. Status Code: " + response.StatusCode.ToString(), LordaliaLogType.SysError);
                            return;
                        }

                    } //using client
                }
                catch (Exception ex)
                {
                    writeLog("Error posting cashup sync up data: ", LordaliaLogType.SysError, ex);
                }
            }

            /// <summary>
            /// Method to post sync up data
            /// </summary>
            /// <param name="pSyncData">SyncUp Data to send to hosted</param>
            /// <returns></returns>
            private static async Task<SyncUpResponseModel> postSyncUpDataAsync(SyncUpModel pSyncData)
            {
                // Both flags start false so that a failed request, a bad status or an exception
                // returns a model that reports nothing as synced.
                SyncUpResponseModel pResponseData = new SyncUpResponseModel();
                pResponseData.TablesSucceeded = false;
                pResponseData.ActivitiesSucceeded = false;

                try
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        httpClient.DefaultRequestHeaders.Add("x-VenueID", SdlCache.ActiveVenue.VenueID.ToString());
                        httpClient.DefaultRequestHeaders.Add("x-api-key", Keys.LordaliaApiServiceKey);
                        httpClient.DefaultRequestHeaders.Add("x-session-token", "ServerToken" + SdlCache.ActiveVenue.VenueID.ToString());
                        httpClient.DefaultRequestHeaders.Add("x-IsServer", "1");

                        string venueToken = VenueToken.Create(SdlCache.ActiveVenue.VenueID);
                        if (!string.IsNullOrEmpty(venueToken))
                        {
                            httpClient.DefaultRequestHeaders.Add("x-venue-token", venueToken);
                        }
                        HttpContent content = new StringContent(JsonConvert.SerializeObject(pSyncData), Encoding.UTF8, "application/json");

                        HttpResponseMessage response = await httpClient.PostAsync(mLordaliaAPI + "/POSApp/PostSyncUpData?pVenueID=" + SdlCache.ActiveVenue.VenueID.ToString(), content);

                        if (response.IsSuccessStatusCode)
                        {
                            //Response data from Online / mLordaliaAPI
                            pResponseData = JsonConvert.DeserializeObject<SyncUpResponseModel>(await response.Content.ReadAsStringAsync());
                            
                            //Update Tables posted to Lordalia
                            if (pResponseData.TablesSucceeded)
                            {
                                // Stamps the tabs, their transactions and their tagged activities
                                // locally with the sync dates the server echoed back.
                                await updateLocalPostedTables(pResponseData.SyncData.Tables);
                            }

                            //Update non linked signage activities to Lordalia
                            if (pResponseData.ActivitiesSucceeded)
                            {
                                //List of linked activities is to avoid updating twice
                                List<int> excludeTags = new List<int>();

                                //Only tags are used here to update anything thus [ActivityID, Tag] are both needed
                                if (pResponseData.SyncData.Activities == null || pResponseData.SyncData.Activities.Count <= 0)
                                {
                                    // Returns early when the reply has no activities; the table
                                    // stamping above has already run by then.
                                    return pResponseData;
                                }

                                //link tab tags by checking if it's in the tables that succeeded.
                                foreach (TablesSyncUpModel T in pResponseData.SyncData.Tables)
                                {
                                    // A tab ID is excluded when at least one returned activity
                                    // carries it as Tag; for example tables 4 and 9 with an
                                    // activity tagged 9 give excludeTags [9].
                                    if (pResponseData.SyncData.Activities.FindIndex(A => A.Tag == T.PosTab.PosTabID) >= 0) //exclude linked tab activities
                                    {
                                        excludeTags.Add(T.PosTab.PosTabID);
                                    }
                                }//foreach

                                // Activities tagged to excluded tabs were stamped with their table
                                // above, so only the remaining ones are updated here.
                                await updateLocalActivities(pResponseData.SyncData.Activities, excludeTags);
                            }
                        }
                        else
                        {
                            // A non-success status returns the model with both flags still false.
                            writeLog("Standalone API Request Failed PostSyncUpDataAsync. Status Code: " + response.StatusCode.ToString(), LordaliaLogType.SysError);
                        }

                    } //using client

                    // On success this is the deserialised server reply, including its SyncData,
                    // not the model that was sent.
                    return pResponseData;
                }
                catch (Exception ex)
                {
                    writeLog("Error posting sync up data: ", LordaliaLogType.SysError, ex);
                    return pResponseData;
                }
            }

            /// <summary>
            /// Updates posted tables in local databse
            /// </summary>
            /// <param name="pTablesResponse"></param>
            /// <returns></returns>
            private static async Task updateLocalPostedTables(List<TablesSyncUpModel> pTablesResponse)
            {
                // For each returned tab, stamps SdPosTabs, SdTransactions and tagged SdActivities
                // with the server's PosSyncedDate in one transaction per tab; a failure on one tab
                // does not stop the others.
                if (pTablesResponse == null || pTablesResponse.Count <= 0)
                {
                    return;
                }

                try
                {
                    foreach (TablesSyncUpModel R in pTablesResponse)
                    {
                        DbTransaction dbTran = null;

                        try
                        {
                            // Tabs the server did not date, still at SqlDateTime.MinValue, are
                            // skipped so they stay unsynced and are sent again.
                            if (R.PosTab == null || R.PosTab.PosSyncedDate == SqlDateTime.MinValue.Value)
                            {
                                continue;
                            }

                            //update table
                            string posTabStr = "UPDATE SdPosTabs SET PosSyncedDate=@PosSyncDate WHERE (PosSyncedDate IS NULL OR CAST(PosSyncedDate AS date) = CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date)) AND PosTabID=" + R.PosTab.PosTabID.ToString();
                            // Each update touches only rows still unsynced, so rows stamped by an
                            // earlier run keep their date.
                            string transStr = "UPDATE SdTransactions SET PosSyncedDate=@PosSyncDate WHERE (PosSyncedDate IS NULL OR CAST(PosSyncedDate AS date) = CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date)) AND PosTabID=" + R.PosTab.PosTabID.ToString();
                            string activityStr = "UPDATE SdActivities SET PosSyncedDate=@PosSyncDate WHERE (PosSyncedDate IS NULL OR CAST(PosSyncedDate AS date) = CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date)) AND Tag=" + R.PosTab.PosTabID.ToString();
                            
                            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                            {
                                // The tab, transaction and activity updates share one transaction
                                // so they are kept or undone together.
                                dbTran = await DB.BeginTransaction();

                                DB.CreateCommand(posTabStr, dbTran);
                                DB.AddParameter("@PosSyncDate", DbType.DateTime, R.PosTab.PosSyncedDate, ParameterDirection.Input);
                                // Zero rows updated counts as failure; if the tab row was already
                                // stamped, nothing for this tab is changed.
                                var saved = await DB.ExecuteNonQuery() > 0;

                                // The transaction update runs only when DBUtils.Exists finds a
                                // matching SdTransactions row; otherwise saved keeps the tab
                                // update's result.
                                if (saved && await DBUtils.Exists("SdTransactions", " WHERE PosTabID=" + R.PosTab.StandalonePosTabID.ToString()))
                                {
                                    //update transactions
                                    DB.CreateCommand(transStr, dbTran);
                                    DB.AddParameter("@PosSyncDate", DbType.DateTime, R.PosTab.PosSyncedDate, ParameterDirection.Input);
                                    saved = await DB.ExecuteNonQuery() > 0;
                                }

                                // Same rule for activities: if this update changes zero rows,
                                // saved turns false and the tab and transaction updates are rolled
                                // back too.
                                if (saved && await DBUtils.Exists("SdActivities", " WHERE Tag=" + R.PosTab.StandalonePosTabID.ToString()))
                                {
                                    //update activities
                                    DB.CreateCommand(activityStr, dbTran);
                                    DB.AddParameter("@PosSyncDate", DbType.DateTime, R.PosTab.PosSyncedDate, ParameterDirection.Input);
                                    saved = await DB.ExecuteNonQuery() > 0;
                                }

                                //commit / rollback
                                if (saved)
                                {
                                    // Commit happens only when every update that ran changed at
                                    // least one row.
                                    dbTran.Commit();
                                }
                                else
                                {
                                    dbTran.Rollback();
                                }

                            }//database

                        }
                        catch (Exception innerEx)
                        {
                            // Errors for one tab are rolled back and logged, and the loop
                            // continues with the next tab.
                            dbTran.Rollback();
                            writeLog("Error updating posted sync up data tables and transactions and activities: ", LordaliaLogType.SysError, innerEx);
                        }
                    }//while
                }
                catch (Exception ex)
                {
                    //Error
                    writeLog("Error updating posted sync up data: ", LordaliaLogType.SysError, ex);
                }
            }
            
            /// <summary>
            /// Updates synced up standalone signage activities (none linked)
            /// </summary>
            /// <param name="pActivityResponse"></param>
            /// <param name="pExcludeTags"></param>
            /// <returns></returns>
            private static async Task updateLocalActivities(List<ActivitySyncUpModel> pActivityResponse, List<int> pExcludeTags)
            {
                // Stamps each returned activity by ActivityID with its server PosSyncedDate, each
                // in its own statement, and skips activities belonging to excluded tabs.
                if (pActivityResponse == null || pActivityResponse.Count <= 0)
                {
                    return;
                }


                string excludeList = "";
                try
                {
                    if (pExcludeTags.Count > 0)
                    {
                        // The exclusion list becomes a comma-separated SQL list; for [9, 12] it is
                        // "9, 12".
                        excludeList = string.Join(", ", pExcludeTags);
                    }

                    foreach (ActivitySyncUpModel A in pActivityResponse)
                    {
                        try
                        {
                            // An activity the server left at SqlDateTime.MinValue stays unsynced
                            // locally and is sent again.
                            if (A.PosSyncedDate == SqlDateTime.MinValue.Value)
                            {
                                continue;
                            }

                            string sqlStr = "UPDATE SdActivities SET PosSyncedDate=@PosSyncDate WHERE (PosSyncedDate IS NULL OR CAST(PosSyncedDate AS date) = CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date)) AND ActivityID=" + A.ActivityID.ToString();
                            if (!string.IsNullOrEmpty(excludeList))
                            {
                                // The NOT IN clause is added only when there are tags to exclude,
                                // since an empty IN list is not valid SQL.
                                sqlStr += " AND Tag NOT IN (" + excludeList + ")";
                            }

                            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                            {
                                DB.CreateCommand(sqlStr);
                                DB.AddParameter("@PosSyncDate", DbType.DateTime, A.PosSyncedDate, ParameterDirection.Input);
                                // The affected row count is not checked, so an activity that was
                                // already stamped is passed over without an error.
                                await DB.ExecuteNonQuery();

                            }//database

                        }
                        catch (Exception innerEx)
                        {
                            writeLog("Error updating posted sync up data activities: ", LordaliaLogType.SysError, innerEx);
                        }
                    }//while
                }
                catch (Exception ex)
                {
                    //Error
                    writeLog("Error updating posted sync up data: ", LordaliaLogType.SysError, ex);
                }
            }
                       

            #endregion

            #region Cashup Sync Up Data Clean up

            /// <summary>
            /// Deletes all cashup payments
            /// </summary>
            /// <param name="pDBTran"></param>
            /// <param name="pCashupID"></param>
            /// <param name="pDB"></param>
            /// <returns></returns>
            private static bool deleteCashupPayments(ref DbTransaction pDBTran, int pCashupID, IDatabase pDB)
            {
                // Success depends only on the delete not throwing; deleting zero rows still
                // returns true.
                bool deleted = true;
                try
                {
                    string sqlStr = "DELETE FROM SdCashupPayments WHERE CashUpID=" + pCashupID.ToString();

                    pDB.CreateCommand(sqlStr, pDBTran);
                    var res = pDB.ExecuteNonQuery().Result;
                }
                catch (Exception ex)
                {
                    writeLog("Error deleting cashup payments: ", LordaliaLogType.SysError, ex);
                    return false;
                }

                return deleted;

            }

            /// <summary>
            /// Deletes all cashup floats
            /// </summary>
            /// <param name="pDBTran"></param>
            /// <param name="pCashupID"></param>
            /// <param name="pDB"></param>
            /// <returns></returns>
            private static bool deleteCashupFloats(ref DbTransaction pDBTran, int pCashupID, IDatabase pDB)
            {
                // Same rule as deleteCashupPayments, applied to SXCashUps rows with this cashup
                // number.
                bool deleted = true;
                try
                {
                    string sqlStr = "DELETE FROM SXCashUps WHERE CashUpNumber=" + pCashupID.ToString();

                    pDB.CreateCommand(sqlStr, pDBTran);
                    var res = pDB.ExecuteNonQuery().Result;
                }
                catch (Exception ex)
                {
                    writeLog("Error deleting cashup payments: ", LordaliaLogType.SysError, ex);
                    return false;
                }

                return deleted;

            }

            /// <summary>
            /// Deletes all transactions and pos tab, name says all for reiteration but is lined to specified pos tab
            /// </summary>
            /// <param name="pDBTran"></param>
            /// <param name="pPosTabID"></param>
            /// <param name="pDB"></param>
            /// <returns></returns>
            private static bool deleteLocalCashupData(ref DbTransaction pDBTran, int pPosTabID, IDatabase pDB)
            {
                // Removes the local tab row and, when present, its cashed-up or already-synced
                // transactions along with their invoices and invoice links, all on the caller's
                // transaction; non-positive IDs fail at once.
                bool deleted = true;
                if (pPosTabID <= 0) { return false; }

                // Matches the tab's transactions that either have a cashup number, or have none
                // but already carry a real sync date; transactions neither cashed up nor synced
                // are kept.
                string transWhereStr = " WHERE (CashUpNumber IS NOT NULL AND PosTabID=" + pPosTabID.ToString() + ") OR (CashUpNumber IS NULL AND PosTabID=" + pPosTabID.ToString() + " AND PosSyncedDate IS NOT NULL AND CAST(PosSyncedDate AS date) != CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date))";

                try
                {
                    string deletePosTabPaymentsStr = "DELETE FROM SdPosTabs WHERE PosTabID=" + pPosTabID.ToString();
                    //Foreign Key constraint- Delete Invoices first
                    string deleteInvoicesStr = "DELETE FROM SdInvoices WHERE InvoiceID IN (SELECT InvoiceID FROM SxInvoiceTransaction WHERE TransactionID IN (SELECT TransactionID FROM SdTransactions" + transWhereStr + "))";
                    string deleteXRefStr = "DELETE FROM SxInvoiceTransaction WHERE TransactionID IN (SELECT TransactionID FROM SdTransactions" + transWhereStr + ")";
                    string deleteTransStr = "DELETE FROM SdTransactions" + transWhereStr;

                    pDB.CreateCommand(deletePosTabPaymentsStr, pDBTran);
                    // The tab row must exist; deleting zero rows returns false, which makes the
                    // caller roll back the whole cashup.
                    deleted = pDB.ExecuteNonQuery().Result > 0;

                    if (deleted)
                    {
                        // The existence check goes through DBUtils.Exists rather than the caller's
                        // handler and transaction.
                        if (DBUtils.Exists("SdTransactions", transWhereStr).Result)
                        {
                            pDB.CreateCommand(deleteInvoicesStr, pDBTran);
                            // Invoices are removed through the link table, so they must go before
                            // the SxInvoiceTransaction rows their subquery reads; zero rows is
                            // accepted.
                            deleted = pDB.ExecuteNonQuery().Result >= 0;//invoices may completely not exist
                            if (!deleted) { return false; }

                            pDB.CreateCommand(deleteXRefStr, pDBTran);
                            deleted = pDB.ExecuteNonQuery().Result >= 0;//no xrefs for cafe invoices
                            if (!deleted) { return false; }

                            pDB.CreateCommand(deleteTransStr, pDBTran);
                            deleted = pDB.ExecuteNonQuery().Result >= 0;//transactions may not exist
                            if (!deleted) { return false; }

                        }

                    }

                  
                    

                }
                catch (Exception ex)
                {
                    writeLog("Error deleting cashup data: ", LordaliaLogType.SysError, ex);
                    return false;
                }

                // True when the tab row was deleted and every later step ran, including when no
                // matching transactions existed.
                return deleted;
            }

            #endregion
        }

        /// <summary>
        /// Server-side half: receives what SyncUpLocal posts, inserts it as new server rows tied
        /// back to the POS IDs, and returns the data with sync dates set so the POS can stamp or
        /// delete its copies.
        /// </summary>
        public class SyncUpHosted
        {
            #region Public Methods

            /// <summary>
            /// Saves the data posted by the POS
            /// </summary>
            /// <param name="pData"></param>
            /// <returns></returns>
            public static async Task<SyncUpResponseModel> PostSyncUpData(SyncUpModel pData)
            {
                // Both flags start true and are cleared only through doRollBack, so any table or
                // activity failure marks the whole reply as failed.
                SyncUpResponseModel response = new SyncUpResponseModel();
                response.TablesSucceeded = true;
                response.ActivitiesSucceeded = true;
                // SyncData is the same object as pData, so the dates and IDs set on its tabs,
                // transactions and activities below are what the POS receives back.
                response.SyncData = pData;
                if (pData == null)
                {
                    response.TablesSucceeded = false;
                    response.ActivitiesSucceeded = false;
                    response.SyncData = null;
                    return response;
                }

                // The mapper is built on each call from MyMappingProfile and used to produce the
                // tab and transaction models that get inserted.
                MapperConfiguration config = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<MyMappingProfile>();
                });

                IMapper mapper = config.CreateMapper();

                try
                {
                    // One date stamps every row saved by this call, so the POS receives the same
                    // PosSyncedDate for all of them.
                    DateTime syncDate = Methods.GetCurrentDate();

                    //Tables
                    if (response.SyncData.Tables != null)
                    {
                        foreach (TablesSyncUpModel T in response.SyncData.Tables)
                        {
                            // Tabs without a model or with a non-positive ID are skipped and keep
                            // their SqlDateTime.MinValue date, so the POS leaves them unsynced.
                            if (T.PosTab == null || T.PosTab.PosTabID <= 0)
                            {
                                continue;
                            }

                            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                            {
                                //Start Transaction
                                DbTransaction DBTran = await DB.BeginTransaction();
                                var saved = false;

                                //Clone Pos Tab
                                SdhPosTabModel newPosTab = new SdhPosTabModel();
                                newPosTab = mapper.Map<SdhPosTabModel>(T.PosTab);
                                int localPosTabID = T.PosTab.PosTabID;

                                try
                                {
                                    //Only sync Closed tables and cap on closed date already synced
                                    if (await DBUtils.Exists("SdPosTabs", T.PosTab.Closed_Date, " WHERE StandalonePosTabID=" + localPosTabID.ToString() + " AND Closed_Date=@Date", "@Date"))
                                    {
                                        //Already synced, just update local info
                                        DateTime alreadySyncedDate = await getAlreadySyncedDate(localPosTabID);
                                        // A tab is treated as already synced when a server tab
                                        // with this StandalonePosTabID and the same Closed_Date
                                        // exists and has a real sync date; when no date is found
                                        // it falls through and is saved again.
                                        if (alreadySyncedDate != DateTime.MinValue)
                                        {
                                            // The earlier sync date, not today's, is echoed to the
                                            // tab, its transactions and its tagged activities, so
                                            // a POS that missed the first reply can stamp its rows
                                            // without anything being inserted twice.
                                            T.PosTab.PosSyncedDate = alreadySyncedDate;
                                            foreach (SdhTransactionModel transaction in T.TableTransactions)
                                            {
                                                transaction.PosSyncedDate = alreadySyncedDate;
                                            }

                                            //Update local signage activities
                                            if (response.SyncData.Activities != null && response.SyncData.Activities.Count > 0)
                                            {
                                                List<ActivitySyncUpModel> syncedActivities = new List<ActivitySyncUpModel>();
                                                // Only activities tagged with this tab are re-dated;
                                                // untagged ones are handled after the table loop.
                                                syncedActivities = response.SyncData.Activities.Where(A => A.Tag == newPosTab.PosTabID).ToList();

                                                if (syncedActivities.Count > 0)
                                                {
                                                    foreach (ActivitySyncUpModel actModel in syncedActivities)
                                                    {
                                                        actModel.PosSyncedDate = alreadySyncedDate;
                                                    }//for
                                                }
                                            }//if tables

                                            // Skips inserting this tab; its transaction is left
                                            // open and disposed with the handler, since nothing
                                            // was written in it.
                                            continue;
                                        }
                                    }

                                    //Save Table///////////////////////////////////////////////////
                                    newPosTab.StandalonePosTabID = localPosTabID;
                                    // The local ID is kept in StandalonePosTabID and PosTabID is
                                    // set to -1 before saving; newPosTab.PosTabID is read again
                                    // after saving as the tab ID for the transactions.
                                    newPosTab.PosTabID = -1;

                                    newPosTab.PosSyncedDate = syncDate;
                                    // Any save failure rolls back this tab, clears both flags and
                                    // returns at once, so later tabs and untagged activities are
                                    // not processed; tabs committed earlier stay saved and are
                                    // caught by the already-synced check on the next run.
                                    saved = saveOnlineTable(ref DBTran, ref newPosTab, DB);
                                    if (!saved)
                                    {
                                        doRollBack(DBTran, ref response);
                                        return response;
                                    }

                                    //Save Table Transactions///////////////////////////////////////////////////
                                    if (T.TableTransactions.Count > 0)
                                    {
                                        List<SdhTransactionModel> tableTrans = T.TableTransactions;
                                        // Each transaction is inserted under the new server tab
                                        // ID, while the local tab ID is stored as its
                                        // StandalonePosTabID.
                                        saved = saveOnlineTableTransactions(ref DBTran, ref tableTrans, syncDate, newPosTab.PosTabID, mapper, localPosTabID, DB);
                                        // The list is passed by ref, so it is written back to keep
                                        // the table's transaction list in sync with what the save
                                        // method holds.
                                        T.TableTransactions = tableTrans;

                                        if (!saved)
                                        {
                                            doRollBack(DBTran, ref response);
                                            return response;
                                        }
                                    }


                                    //Save Table Activities///////////////////////////////////////////////////
                                    List<ActivitySyncUpModel> tableActivities = response.SyncData.Activities.Where(A => A.Tag == localPosTabID).ToList();
                                    // Activities tagged with the local tab ID are saved in the
                                    // same transaction as the tab.
                                    if (tableActivities.Count > 0)
                                    {
                                        saved = saveOnlineTableActivities(ref DBTran, ref tableActivities, syncDate, DB);

                                        if (!saved)
                                        {
                                            doRollBack(DBTran, ref response);
                                            return response;
                                        }
                                    }


                                    //Check saved (Table and Transactions) => Commit / Rollback///////////////////////////////////////////
                                    if (saved)
                                    {
                                        // Commit happens before the invoice is created, so invoice
                                        // creation runs outside this tab's database transaction.
                                        DBTran.Commit();

                                        //Create Invoice
                                        bool createInvoice = true;
                                        if (newPosTab.AccountID > 0)
                                        {
                                            if (!SdlCache.ActiveVenue.AutoInvPostedDebtorsFromPOS) { createInvoice = false; }
                                        }
                                        // No invoice is made for tabs with an
                                        // ExternalReservationID; account tabs (AccountID above
                                        // zero) get one only when the venue's
                                        // AutoInvPostedDebtorsFromPOS is set; all other tabs get
                                        // one.
                                        if (newPosTab.ExternalReservationID > 0) { createInvoice = false; }

                                        if (createInvoice)
                                        {
                                            await InvoicesController.CreateInvoice(newPosTab, newPosTab.UserID);
                                        }

                                        // The echoed tab gets today's sync date and its local ID,
                                        // which updateLocalPostedTables on the POS uses to find
                                        // and stamp the row.
                                        T.PosTab.PosSyncedDate = syncDate;
                                        T.PosTab.PosTabID = localPosTabID;
                                    }
                                    else
                                    {
                                        doRollBack(DBTran, ref response);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    writeLog("Error saving sync up data per table: ", LordaliaLogType.SysError, ex);
                                    doRollBack(DBTran, ref response);
                                    return response;
                                }
                            }//using database connection
                        }//foreach
                    }//if tables != null

                    //Non linked activities
                    if (response.SyncData.Activities != null)
                    {
                        // Tags of zero or below are untagged, matching the -1 the POS sends for a
                        // NULL Tag.
                        List<ActivitySyncUpModel> tableActivities = response.SyncData.Activities.Where(A => A.Tag <= 0).ToList();
                        if (tableActivities.Count > 0)
                        {
                            bool saved = false;

                            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                            {
                                //Start Transaction
                                DbTransaction DBTran = null;
                                // All untagged activities go into one transaction; a failure rolls
                                // them all back and clears both flags.
                                DBTran = await DB.BeginTransaction();

                                //Save Table Activities///////////////////////////////////////////////////
                                saved = saveOnlineTableActivities(ref DBTran, ref tableActivities, syncDate, DB);

                                if (!saved)
                                {
                                    doRollBack(DBTran, ref response);
                                    return response;
                                }

                                //Commmit / Rollback
                                if (saved)
                                {
                                    DBTran.Commit();
                                }
                            }
                        }
                    }//if activities

                }
                catch (Exception ex)
                {
                    writeLog("Error saving sync up data: ", LordaliaLogType.SysError, ex);
                    return response;
                }
                return response;
            }

            /// <summary>
            /// Save cashups posted by the POS
            /// </summary>
            /// <param name="pData"></param>
            /// <returns></returns>
            public static async Task<List<SyncUpCashupResponseModel>> PostSyncUpCashupData(List<CashupSyncUpModel> pData)
            {
                // Processes each cashup in its own transaction and returns one item per processed
                // cashup, with CashupSucceeded and the POS tab IDs the POS should delete locally.
                List<SyncUpCashupResponseModel> response = new List<SyncUpCashupResponseModel>();
                if (pData == null || pData.Count <= 0) { return response; }
                

                try
                {
                    //CashupNumbers
                    foreach (CashupSyncUpModel C in pData)
                    {
                        // Each item starts as failed and becomes succeeded only after commit;
                        // SyncedPosTabIDs is filled even on later failure, but the POS ignores
                        // items without the success flag.
                        SyncUpCashupResponseModel responseItem = new SyncUpCashupResponseModel();
                        responseItem.CashupNumber = C.CashupNumber;
                        responseItem.CashupSucceeded = false;
                        int newCashupID = -1;
                        DateTime cashupDate = new DateTime();
                        

                        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                        {
                            //Start Transaction
                            DbTransaction dbTran = null;
                            bool pSaved = false;
                            dbTran = await DB.BeginTransaction();

                            //Get New Cashup Number on Server
                            Cashup.GetNewCashupNumber(ref newCashupID, ref cashupDate, ref dbTran, C.UserID, DB);
                            // Without a new server cashup number no item is added, so the POS
                            // keeps that cashup's local data and sends it again next run.
                            if (newCashupID <= 0) { continue; }

                            //Transactions attached
                            pSaved = updateCashupTransactions(C, newCashupID, ref dbTran, DB);
                            // Transactions are linked to the new cashup number first; payments and
                            // floats come after, and any failing step rolls back this cashup and
                            // moves on to the next.
                            if (!pSaved)
                            {
                                doCashupRollBack(dbTran, ref responseItem);
                                response.Add(responseItem);
                                continue;
                            }

                            //PosTabIDs for deleting local data
                            responseItem.SyncedPosTabIDs = C.PosTabs.Select(PT => PT.PosTabID).ToList();

                            //Cashup Payments
                            List<UserCashupPayments> payments = C.CashupPayments.Where(D => D.CashupID == C.CashupNumber).ToList();
                            // Only payments whose CashupID equals the POS cashup number are
                            // inserted, under the new server number; an empty set skips this step
                            // and leaves pSaved true.
                            if (payments.Count > 0)
                            {
                                pSaved = insertCashupPayments(payments, newCashupID, ref dbTran, DB);
                                if (!pSaved)
                                {
                                    doCashupRollBack(dbTran, ref responseItem);
                                    response.Add(responseItem);
                                    continue;
                                }
                            }

                            //Cashup Floats
                            List<UserCashupFloat> floats = C.CashupFloats.Where(D => D.CashUpNumber == C.CashupNumber).ToList();
                            // Floats are filtered the same way, by their CashUpNumber against the
                            // POS cashup number.
                            if (floats.Count > 0)
                            {
                                pSaved = insertCashupFloats(floats, newCashupID, ref dbTran, DB);
                                if (!pSaved)
                                {
                                    doCashupRollBack(dbTran, ref responseItem);
                                    response.Add(responseItem);
                                    continue;
                                }
                            }

                            //Check saved (Payments and Floats and Transactions and Pos Tabs) => Commit / Rollback///////////////////////////////////////////
                            if (pSaved)
                            {
                                // Reached only when every step above succeeded; after commit the
                                // item is marked succeeded so the POS deletes its local data for
                                // it.
                                dbTran.Commit();
                                responseItem.CashupSucceeded = true;

                                response.Add(responseItem);
                            }
                        }

                    }//for

                }
                catch (Exception ex)
                {

                    writeLog("Error saving sync up cashup data: ", LordaliaLogType.SysError, ex);
                    // An exception ends processing; items already in the list are returned and
                    // later cashups get no entry, so the POS retries them.
                    return response;
                }

                return response;
            }

            #endregion

            #region Cashup Methods

            /// <summary>
            /// SyncUp cashup transactions data
            /// </summary>
            /// <param name="pSyncDataItem"></param>
            /// <param name="pNewCashupID"></param>
            /// <param name="pDBTran"></param>
            /// <param name="pDB"></param>
            /// <returns></returns>
            private static bool updateCashupTransactions(CashupSyncUpModel pSyncDataItem, int pNewCashupID, ref DbTransaction pDBTran, IDatabase pDB)
            {
                // Sets the server cashup number and date on all non-cancelled server transactions
                // whose StandalonePosTabID is one of the POS tab IDs; a cashup with no tabs
                // returns true untouched.
                bool saved = true;
                try
                {
                    if (pSyncDataItem.PosTabs.Count > 0)
                    {
                        foreach (SdhPosTabModel T in pSyncDataItem.PosTabs)
                        {
                            // Only rows with Cancel_TransactionID NULL are assigned the cashup.
                            string sqlStr = "UPDATE SdTransactions SET CashUpNumber=@CashupNumber, DateCashedUp=@DateCashedUp WHERE StandalonePosTabID=" + T.PosTabID.ToString() + " AND Cancel_TransactionID IS NULL";

                            pDB.CreateCommand(sqlStr, pDBTran);
                            pDB.AddParameter("@CashupNumber", DbType.Int32, pNewCashupID, ParameterDirection.Input);
                            pDB.AddParameter("@DateCashedUp", DbType.DateTime, pSyncDataItem.CashupDate, ParameterDirection.Input);

                            // Zero matched rows still counts as success, so a tab whose
                            // transactions are not yet on the server does not fail the cashup.
                            saved = pDB.ExecuteNonQuery().Result >= 0;
                            if (!saved) { break; }
                        }
                    }

                }
                catch (Exception ex)
                {
                    writeLog("Error updating cashup transactions data: ", LordaliaLogType.SysError, ex);
                    return false;
                }

                return saved;
            }

            /// <summary>
            /// SyncUp cashup Payments data
            /// </summary>
            /// <param name="pPayments"></param>
            /// <param name="pNewCashupID"></param>
            /// <param name="pDBTran"></param>
            /// <param name="pDB"></param>
            /// <returns></returns>
            private static bool insertCashupPayments(List<UserCashupPayments> pPayments, int pNewCashupID, ref DbTransaction pDBTran, IDatabase pDB)
            {
                // Inserts each payment under the new cashup number and stops at the first insert
                // that adds no row; a null or empty list returns true.
                bool saved = true;

                try
                {
                    if (pPayments != null && pPayments.Count > 0)
                    {
                        foreach (UserCashupPayments payment in pPayments)
                        {
                            // CashUpPaymentID is computed in the insert as the current maximum
                            // plus one, or 1 when the table is empty; for example a maximum of 57
                            // gives 58.
                            string sqlStr = "INSERT INTO SdCashupPayments (CashUpPaymentID, CashUpID, PaymentTypeID, Amount) VALUES ((SELECT ISNULL(MAX(CP.CashUpPaymentID + 1), 1) FROM SdCashupPayments CP WITH (NOLOCK)), @CashupNumber, @PaymentTypeID, @Amount)";

                            pDB.CreateCommand(sqlStr, pDBTran);
                            pDB.AddParameter("@CashupNumber", DbType.Int32, pNewCashupID, ParameterDirection.Input);
                            pDB.AddParameter("@PaymentTypeID", DbType.Int32, payment.PaymentTypeID, ParameterDirection.Input);
                            pDB.AddParameter("@Amount", DbType.Decimal, payment.Amount, ParameterDirection.Input);

                            // Unlike the transaction update, each insert must add exactly one row
                            // to count as saved.
                            saved = pDB.ExecuteNonQuery().Result > 0;
                            if (!saved) { break; }
                        }//foreach
                    } //if float null
                }
                catch (Exception ex)
                {
                    writeLog("Error inserting cashup payments data: ", LordaliaLogType.SysError, ex);
                    return false;
                }

                return saved;
            }

            /// <summary>
            /// SyncUp cashup Floats data
            /// </summary>
            /// <param name="pFloats"></param>
            /// <param name="pNewCashupID"></param>
            /// <param name="pDBTran"></param>
            /// <param name="pDB"></param>
            /// <returns></returns>
            private static bool insertCashupFloats(List<UserCashupFloat> pFloats, int pNewCashupID, ref DbTransaction pDBTran, IDatabase pDB)
            {
                // Same pattern as insertCashupPayments, inserting SXCashUps rows under the new
                // cashup number.
                bool saved = true;

                try
                {
                    if (pFloats != null && pFloats.Count > 0)
                    {
                        foreach (UserCashupFloat pFloat in pFloats)
                        {
                            // LinkID comes from SdlSequence.GetNextValue for "SXCashUps", fetched
                            // once per float row before the insert.
                            string sqlStr = "INSERT INTO SXCashUps (LinkID, CashUpNumber, FloatReceived, Total, UserFloatAmount, ClosedToAccAmount, ClosedToResAmount, UserCashOnHand) VALUES (" + SdlSequence.GetNextValue("SXCashUps").Result.ToString() + ", @CashupNumber, @FloatReceived, @Total, @UserFloatAmount, @ClosedToAccAmount, @ClosedToResAmount, @UserCashOnHand)";

                            pDB.CreateCommand(sqlStr, pDBTran);
                            pDB.AddParameter("@CashupNumber", DbType.Int32, pNewCashupID, ParameterDirection.Input);
                            pDB.AddParameter("@FloatReceived", DbType.Decimal, pFloat.FloatReceived, ParameterDirection.Input);
                            pDB.AddParameter("@Total", DbType.Decimal, pFloat.Total, ParameterDirection.Input);
                            pDB.AddParameter("@UserFloatAmount", DbType.Decimal, pFloat.UserFloatAmount, ParameterDirection.Input);
                            pDB.AddParameter("@ClosedToAccAmount", DbType.Decimal, pFloat.ClosedToAccAmount, ParameterDirection.Input);
                            pDB.AddParameter("@ClosedToResAmount", DbType.Decimal, pFloat.ClosedToResAmount, ParameterDirection.Input);
                            pDB.AddParameter("@UserCashOnHand", DbType.Decimal, pFloat.UserCashOnHand, ParameterDirection.Input);

                            saved = pDB.ExecuteNonQuery().Result > 0;
                            if (!saved) { break; }
                        }//foreach
                    } //if float null
                }
                catch (Exception ex)
                {
                    writeLog("Error inserting cashup floats data: ", LordaliaLogType.SysError, ex);
                    return false;
                }

                return saved;
            }
            #endregion

            #region Private Methods
            

            //get the date of the first record of the table being updated
            //I use this date so that the resyncs with modifications will stick with the same sync date
            //So more syncs will not cause modifications after the sync has been done
            private static async Task<DateTime> getAlreadySyncedDate(int pStandalonePosTabID)
            {
                // Returns DateTime.MinValue when no matching tab row is found or on error;
                // PostSyncUpData treats that value as never synced.
                DateTime syncDate = DateTime.MinValue;

                try
                {
                    // Only server tabs with a real sync date, neither NULL nor on the
                    // SqlDateTime.MinValue date, are considered for this StandalonePosTabID.
                    string sqlStr = "SELECT PosSyncedDate FROM SdPosTabs WITH (NOLOCK) WHERE (PosSyncedDate IS NOT NULL AND CAST(PosSyncedDate AS date) != CAST('" + SqlDateTime.MinValue.Value.ToString() + "' AS date)) AND StandalonePosTabID=" + pStandalonePosTabID.ToString();

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(sqlStr);

                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            // Only the first row returned is read; there is no ORDER BY, so which
                            // row that is depends on the database.
                            if (await SQLdta.ReadAsync())
                            {
                                syncDate = await DB.SQLGetDateTime(SQLdta, 0);
                            }

                            return syncDate;
                        }
                    }//database
                }
                catch (Exception ex)
                {
                    writeLog("Error getting already synced date for sync data: ", LordaliaLogType.SysError, ex);
                    // Returning DateTime.MinValue here makes the caller save the tab again as new.
                    return DateTime.MinValue;
                }
            }

            //rollback function
            private static void doRollBack(DbTransaction pDBTran, ref SyncUpResponseModel pResponse)
            {
                // Rolls back and clears both response flags, which tells the POS that neither
                // tables nor activities are confirmed; rollback errors are logged, not thrown.
                try
                {
                    pDBTran.Rollback();
                    pResponse.TablesSucceeded = false;
                    pResponse.ActivitiesSucceeded = false;
                }
                catch (Exception ex)
                {
                    writeLog("Failing to rollback standalone data: ", LordaliaLogType.SysError, ex);
                }
            }

            //rollback function
            private static void doCashupRollBack(DbTransaction pDBTran, ref SyncUpCashupResponseModel pResponse)
            {
                // Cashup version of doRollBack: rolls back and leaves the item marked as failed.
                try
                {
                    pDBTran.Rollback();
                    pResponse.CashupSucceeded = false;

                }
                catch (Exception ex)
                {
                    writeLog("Failing to rollback standalone cashup data: ", LordaliaLogType.SysError, ex);
                }
            }

            #endregion

            #region Save Data To Online

            /// <summary>
            /// Method saves online table note currently does click & collect is not correctly assigned because it's not kept on POS
            /// </summary>
            /// <param name="pDBTran"></param>
            /// <param name="pPosTab"></param>
            /// <param name="pDB"></param>
            /// <returns></returns>
            private static bool saveOnlineTable(ref DbTransaction pDBTran, ref SdhPosTabModel pPosTab, IDatabase pDB)
            {
                // Inserts one tab with the insert text and parameters from
                // SdhPosTab.GetPosTabSaveData on the caller's transaction; Saved on the model
                // records whether a row was added.
                bool saved = false;

                try
                {
                    // The save-data builder receives the same handler and transaction so its work
                    // is part of the tab's transaction.
                    SqlInsertData queryData = SdhPosTab.GetPosTabSaveData(pPosTab, true, pDB, pDBTran).Result;

                    pDB.CreateCommand(queryData.InsertStr, pDBTran);
                    foreach (var pParam in queryData.ParamaterList)
                    {
                        pDB.AddParameter(pParam.Name, pParam.Type, pParam.Value, ParameterDirection.Input);
                    }

                    // Exactly what the insert reports is stored both on the model and in the
                    // return value.
                    pPosTab.Saved = saved = pDB.ExecuteNonQuery().Result > 0;
                }
                catch (Exception ex)
                {
                    saved = false;
                    writeLog("Error saving online table: ", LordaliaLogType.SysError, ex);
                }

                return saved;
            }

            /// <summary>
            /// Method saves online table transactions
            /// </summary>
            /// <param name="pDBTran"></param>
            /// <param name="pTrans"></param>
            /// <param name="pPosSyncDate"></param>
            /// <param name="pPosTabID"></param>
            /// <param name="pMapper"></param>
            /// <param name="pLocalPosTabID"></param>
            /// <param name="pDB"></param>
            /// <returns></returns>
            private static bool saveOnlineTableTransactions(ref DbTransaction pDBTran, ref List<SdhTransactionModel> pTrans, DateTime pPosSyncDate, int pPosTabID, IMapper pMapper, int pLocalPosTabID, IDatabase pDB)
            {
                // Inserts a mapped model for each POS transaction under the server tab ID,
                // stopping at the first failed insert; earlier inserts stay in the caller's
                // transaction, which the caller then rolls back.
                bool saved = false;
                try
                {
                    foreach (SdhTransactionModel T in pTrans)
                    {
                        //Transaction logic was used from TransactionsController.AddTransaction (API CALL)
                        SdhTransactionModel newTrans = pMapper.Map<SdhTransactionModel>(T);

                        // TransactionID -1 and the tab, sync date and local tab ID are set on the
                        // mapped model only; the POS model keeps its own IDs so the reply still
                        // matches local rows.
                        newTrans.TransactionID = -1;
                        newTrans.PosSyncedDate = pPosSyncDate;
                        newTrans.PosTabID = pPosTabID;
                        newTrans.StandalonePosTabID = pLocalPosTabID;
                        // The meal category is set at sync time from
                        // SdhTransaction.GetMealCategoryEnum rather than carried over from the
                        // POS.
                        newTrans.MealCategoryTimeID = SdhTransaction.GetMealCategoryEnum();

                        // Transactions on a conference reservation also get ConfResID set to the
                        // reservation ID.
                        if (newTrans.ReservationID > 0 && SdhReservation.IsConferenceReservation(newTrans.ReservationID).Result)
                        {
                            newTrans.ConfResID = newTrans.ReservationID;
                        }

                        SqlInsertData queryData = SdhTransaction.GetTransactionInsertData(newTrans, newTrans.PaymentTypeID, false).Result;
                        pDB.CreateCommand(queryData.InsertStr, pDBTran);
                        foreach (var pParam in queryData.ParamaterList)
                        {
                            pDB.AddParameter(pParam.Name, pParam.Type, pParam.Value, ParameterDirection.Input);
                        }

                        // Saved is recorded on the POS model, not the inserted copy, so the reply
                        // shows which transactions were written.
                        T.Saved = saved = pDB.ExecuteNonQuery().Result > 0;
                        if (!saved) { break; }

                        if (T.ReservationID > 0)
                        {
                            // Balances are updated on the same handler and transaction only after
                            // the insert succeeded.
                            SdhTransaction.UpdateBalances(T.ReservationID, pDB, pDBTran);
                        }
                        // The POS model gets the sync date so the POS can stamp this transaction
                        // when the reply comes back.
                        T.PosSyncedDate = pPosSyncDate;
                        //the pos tab of saved transactions will be updated
                    }

                }
                catch (Exception ex)
                {
                    saved = false;
                    writeLog("Error saving online table transactions: ", LordaliaLogType.SysError, ex);
                }

                return saved;
            }

            /// <summary>
            /// Saves Activities for Signage on Standalone POS
            /// </summary>
            /// <param name="pDBTran"></param>
            /// <param name="pActivities"></param>
            /// <param name="pPosSyncDate"></param>
            /// <param name="pDB"></param>
            /// <returns></returns>
            private static bool saveOnlineTableActivities(ref DbTransaction pDBTran, ref List<ActivitySyncUpModel> pActivities, DateTime pPosSyncDate, IDatabase pDB)
            {
                // Inserts each activity with a new sequence ID and the sync date, on the caller's
                // transaction; the Tag column is not written, so server activities carry no tab
                // link.
                bool saved = false;
                try
                {
                    // An empty list is success, so a caller's saved flag stays true when there is
                    // nothing to insert.
                    if (pActivities != null && pActivities.Count <= 0) { return true; }

                    foreach (ActivitySyncUpModel A in pActivities)
                    {
                        // Each activity gets a fresh ActivityID from SdlSequence; the POS
                        // ActivityID stays on the model so the reply can stamp the local row.
                        int newActivityID = SdlSequence.GetNextValue("SdActivities").Result;
                        A.PosSyncedDate = pPosSyncDate;

                        // Description is built by Tables.SQLString for the SdActivities
                        // Description column, while both dates are passed as parameters.
                        string sqlStr = "INSERT INTO SdActivities (ActivityID, UserID, Description, ActionDate, Category, PosSyncedDate) " +
                                        "VALUES(" + DBUtils.SQLSetIdStr(newActivityID) + "," + DBUtils.SQLSetIdStr(A.UserID) + "," +
                                        Tables.SQLString("SdActivities", "Description", A.Description).Result + ",@ActionDate,"
                                        + DBUtils.SQLSetIdStr(A.Category) + ",@PosSyncedDate)";

                        pDB.CreateCommand(sqlStr, pDBTran);
                        pDB.AddParameter("@ActionDate", DbType.DateTime, A.ActionDate, ParameterDirection.Input);
                        pDB.AddParameter("@PosSyncedDate", DbType.DateTime, A.PosSyncedDate, ParameterDirection.Input);

                        //save activity
                        saved = pDB.ExecuteNonQuery().Result > 0;
                        if (!saved) { break; }

                    }//foreach
                }
                catch (Exception ex)
                {

                    saved = false;
                    writeLog("Error saving online table activities: ", LordaliaLogType.SysError, ex);
                }

                return saved;
            }
            #endregion
        }

        /// <summary>
        /// Registers same-type maps for SdhPosTab and SdhTransaction; PostSyncUpData builds a new
        /// mapper from this profile on each call.
        /// </summary>
        public class MyMappingProfile : Profile
        {
            public MyMappingProfile()
            {
                CreateMap<SdhPosTab, SdhPosTab>();

                CreateMap<SdhTransaction, SdhTransaction>();
            }
        }
    }
}
