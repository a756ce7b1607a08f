/*
 * Downloads one venue's configuration from a remote API and replaces the matching local tables
 * with it. It also gathers the same kinds of data from local controllers. SyncDownLocal.SyncData
 * checks its input and connectivity and stores the API base in a static field.
 * getSyncDownDataAsync then fetches the JSON, deserializes it into the static mData and calls
 * saveSyncDownDataAsync, which starts one updateSyncData task per non-empty section. Each task
 * empties and refills its own tables inside its own transaction, and the cache is reset only when
 * every started task succeeds. SyncDownHosted.FetchStandaloneData runs thirty-six controller reads
 * concurrently and packs their results into a new SyncDownModel, or returns null on any failure.
 */
using BelraBex.Point_Of_Sale.Controllers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using System.Net.NetworkInformation;
using System.Net.Http;

namespace BelraBex.Point_Of_Sale.Controllers.Sync_Controllers
{
    /// <summary>
    /// Outer container for the two sync classes below; it holds the private writeLog helper that
    /// both nested classes call for every error they record.
    /// </summary>
    public class SyncDown
    {
        #region write log

        /// <summary>
        /// Writes log data to the database.
        /// </summary>
        /// <param name="pMessage">The log message.</param>
        /// <param name="pLogType">The <see cref="LordaliaLogType"/> to be logged.</param>
        /// <param name="pException">The exception which will be logged.</param>
        private static void writeLog(string pMessage, LordaliaLogType pLogType, Exception pException = null)
        {
            // Every entry is tagged with the active venue's ID read from SdlCache at the moment of
            // logging, so SdlCache.ActiveVenue must be set before any sync runs. Throughout this
            // file the type passed in is CashupData, whichever section failed, so the message text
            // is what tells failures apart.
            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, pLogType, pMessage, pException);
        }

        #endregion


        #region SyncDownLocal

        /// <summary>
        /// Class that handles syncing down data from the server.
        /// </summary>
        public class SyncDownLocal
        {
            /// <summary>
            /// One member per section of SyncDownModel that updateSyncData can write, thirty-five
            /// in all, each with exactly one case in its switch. The model's TipUserAccounts
            /// section, which SyncDownHosted fills, has no member here, so the local sync never
            /// writes it.
            /// </summary>
            private enum SyncDataTypes
            {
                /// <summary>
                /// Members are listed in the same order that saveSyncDownDataAsync checks the
                /// sections, but that order only decides when each task is started, not when it
                /// finishes, because all the tasks run together.
                /// </summary>
                CashDenominations, PaymentTypes, PayoutReasons, StorageAreas, Taxes, Users, PreDefinedTables, Titles,
                Reasons, RateRules, ModifierRules, Modifiers, PaymentDevices, Terminals, Countries, CategoriesSequences,
                SubCategoriesSequences, Categories, SubCategories, Products, Accounts, Rates, Venue, Deliveries,
                ExpenseTypes, TaxLevies, ProductTypeTaxes, POSRevenueCenters, Levies, RateNameLevies, Interfaces, ProductTypes,
                ProductRates, UserSecurities, ProductsSequences
            }

            /// <summary>
            /// Base address of the remote API, set by SyncData before the download.
            /// getSyncDownDataAsync appends "/POSApp/GetSyncDownData" straight after it, so a base
            /// ending in a slash yields a double slash in the request path.
            /// </summary>
            private static string mLordaliaAPI { get; set; }

            /// <summary>
            /// Holds the downloaded model between the download and the save. updateSyncData reads
            /// its section from here rather than taking it as an argument, so this must be assigned
            /// before saveSyncDownDataAsync starts and must stay the same object while its tasks
            /// run, because they all read it concurrently.
            /// </summary>
            private static SyncDownModel mData { get; set; }


            /// <summary>
            /// Syncs down local venue data from the Server into the local database. 
            /// </summary>
            /// <param name="pLordaliaAPI">The Lordalia API string.</param>
            /// <returns></returns>
            public static async Task<bool> SyncData(string pLordaliaAPI)
            {
                // A null or empty API base returns false at once, without touching mLordaliaAPI,
                // the network or the database.
                if (string.IsNullOrEmpty(pLordaliaAPI)) { return await Task.FromResult(false); }

                // No connectivity also returns false before any state is stored, so an offline
                // call leaves the previous API base and the previous model exactly as they were.
                if (!Methods.IsConnectedToInternet()) { return await Task.FromResult(false); }


                // Kept in a static property because getSyncDownDataAsync takes no parameters and
                // builds its request address from this value.
                mLordaliaAPI = pLordaliaAPI;

                // getSyncDownDataAsync converts its own exceptions into false, so this block
                // mainly sees failures that escape that method's handling.
                try
                {
                    // The result is true only when the download succeeded, the body deserialized
                    // to a model and every section task started from it committed its transaction.
                    return await getSyncDownDataAsync();
                }
                catch (Exception ex)
                {
                    // Unlike the other methods in this file, which turn errors into a false
                    // result, this handler logs the exception and then throws it on to the caller,
                    // so callers of SyncData must be ready for exceptions as well as false.
                    writeLog("Error Syncing Down Data locally: ", LordaliaLogType.CashupData, ex);
                    throw ex;
                }
            }


            /// <summary>
            /// Gets the venue data from the STANDALONE TABLES only. This should not be called to get data from the Online database.
            /// </summary>
            /// <returns></returns>
            private static async Task<bool> getSyncDownDataAsync()
            {
                Task.FromResult(false);
                // Stays false unless a model was deserialized and saved; on that path it is
                // returned directly from inside the reading block below.
                bool saveData = false;
                // Everything from building the request to saving the data sits in one try, so any
                // failure along the way ends as a logged false.
                try
                {
                    // Builds a GET address from the stored base, the fixed path and the active
                    // venue's ID as a query value. For example, base B and venue 12 give
                    // B/POSApp/GetSyncDownData?pVenueID=12.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create($"{mLordaliaAPI}/POSApp/GetSyncDownData?pVenueID={SdlCache.ActiveVenue.VenueID}");
                    // The venue ID goes out twice, in the query string and in the x-VenueID
                    // header, as its plain decimal text.
                    request.Headers.Add("x-VenueID", SdlCache.ActiveVenue.VenueID.ToString());
                    // The service key comes from the shared Keys class and is sent with every
                    // download request built here.
                    request.Headers.Add("x-api-key", Keys.LordaliaApiServiceKey);
                    // The session token is the venue ID prefixed with "ServerToken", so venue 12
                    // sends "ServerToken12".
                    request.Headers.Add("x-session-token", "ServerToken" + SdlCache.ActiveVenue.VenueID.ToString());
                    // Fixed at "1" for every request this method builds.
                    request.Headers.Add("x-IsServer", "1");
                    // Asked for fresh on each download; VenueToken.Create receives only the venue
                    // ID.
                    string venueToken = VenueToken.Create(SdlCache.ActiveVenue.VenueID);
                    // The venue token header is optional: it is attached only when a non-empty
                    // string came back, so a missing token does not stop the request from being
                    // sent.
                    if (!string.IsNullOrEmpty(venueToken))
                    {
                        request.Headers.Add("x-venue-token", venueToken);
                    }

                    // Each sync opens its own connection rather than reusing a kept-alive one, and
                    // the request uses HTTP/1.1.
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version11;
                    // A GET with a declared length of 0; nothing is ever written to the request
                    // stream, so the JSON content type describes an empty body.
                    request.Method = "GET";
                    request.ContentType = "application/json";
                    request.ContentLength = 0;

                    // GetResponse blocks the calling thread until the reply arrives, even though
                    // this method is async. For error statuses HttpWebRequest throws a
                    // WebException instead of returning, so such replies reach the catch below and
                    // end as false.
                    WebResponse response = request.GetResponse();
                    // Only status 200 goes on to reading. Any other status that did not throw,
                    // such as 204, is logged by the else branch, and the method falls through to
                    // the final false.
                    if (((HttpWebResponse)response).StatusCode == HttpStatusCode.OK)
                    {
                        // The response stream is disposed when this block ends, whether parsing
                        // succeeds or not.
                        using (Stream stream = response.GetResponseStream())
                        {
                            // A null stream skips parsing and, like every path that does not reach
                            // the return inside, ends at the final false.
                            if (stream != null)
                            {
                                using (StreamReader rd = new StreamReader(stream))
                                {
                                    // The whole body is read into one string in memory before any
                                    // parsing starts.
                                    string res = rd.ReadToEnd();
                                    SyncDownModel sd = new SyncDownModel();

                                    // Newtonsoft returns null for an empty body or a literal JSON
                                    // null; the check below turns that into a false result without
                                    // touching mData. Malformed JSON throws instead and is caught
                                    // below.
                                    sd = JsonConvert.DeserializeObject<SyncDownModel>(res);

                                    // Only a non-null model replaces mData, so a failed parse
                                    // leaves the previously stored model in place.
                                    if (sd != null)
                                    {
                                        // Stored in the static field because saveSyncDownDataAsync
                                        // and every updateSyncData task read their input from
                                        // there; this assignment must come before the save call.
                                        mData = sd;
                                        // True only if every section task that was started
                                        // committed its transaction; sections with no data start
                                        // no task and do not count.
                                        saveData = await saveSyncDownDataAsync();

                                        if (saveData)
                                        {
                                            // The in-memory cache is cleared only after a fully
                                            // successful save, so later reads load the new tables.
                                            // After a partial save the cache is left as it was,
                                            // even though some sections may already be committed.
                                            SdlCache.ResetAll();
                                        }
                                        // Returned from inside the using blocks, so the reader and
                                        // the stream are disposed before the caller sees the
                                        // result.
                                        return saveData;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Records the status as its enum name, for example NoContent for a 204
                        // reply.
                        writeLog("HTTP request 'GetSyncDownData' was not successful. Status code: " + ((HttpWebResponse)response).StatusCode.ToString(), LordaliaLogType.CashupData);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from building, sending, reading, parsing or saving is logged
                    // and turned into false, so SyncData's own catch rarely fires for problems
                    // raised here.
                    writeLog("Error posting sync up data: ", LordaliaLogType.CashupData, ex);
                    return false;
                }

                // Reached when the status was not 200, the stream was null or the body
                // deserialized to null.
                return await Task.FromResult(false);
            }


            /// <summary>
            /// Processes the data in the Synchornization Down model and saves it to the database using Ado.Net.
            /// </summary>
            /// <returns></returns>
            private static async Task<bool> saveSyncDownDataAsync()
            {
                // Collects one task per section to write. updateSyncData starts running as soon as
                // it is called, so the sections proceed concurrently, each with its own database
                // handler and its own transaction.
                List<Task<bool>> tasks = new List<Task<bool>>();

                // Guards a call made before any model was stored; it returns false without
                // starting any task.
                if (mData == null) { return false; }

                // The checks below only decide which sections get a task; the deleting and
                // inserting happen inside updateSyncData.
                try
                {

                    // A list section is written only when it is non-null and has at least one
                    // item. An empty or missing list leaves its local table unchanged rather than
                    // clearing it, because the delete lives inside updateSyncData.
                    if (mData.CashDenominations != null && mData.CashDenominations.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.CashDenominations));
                    }
                    if (mData.PaymentTypes != null && mData.PaymentTypes.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.PaymentTypes));
                    }
                    if (mData.PayoutReasons != null && mData.PayoutReasons.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.PayoutReasons));
                    }
                    if (mData.StorageAreas != null && mData.StorageAreas.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.StorageAreas));
                    }
                    if (mData.Taxes != null && mData.Taxes.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Taxes));
                    }
                    // Users rewrites the local login table, including the passphrase-encrypted
                    // passwords; an empty user list keeps the existing local logins.
                    if (mData.Users != null && mData.Users.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Users));
                    }
                    if (mData.PreDefinedTables != null && mData.PreDefinedTables.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.PreDefinedTables));
                    }
                    if (mData.Titles != null && mData.Titles.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Titles));
                    }
                    // Reasons holds both void and discount reasons in one list, and a non-empty
                    // list clears both local tables even when it contains only one kind.
                    if (mData.Reasons != null && mData.Reasons.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Reasons));
                    }
                    if (mData.RateRules != null && mData.RateRules.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.RateRules));
                    }
                    if (mData.ModifierRules != null && mData.ModifierRules.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.ModifierRules));
                    }
                    if (mData.Modifiers != null && mData.Modifiers.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Modifiers));
                    }
                    if (mData.PaymentDevices != null && mData.PaymentDevices.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.PaymentDevices));
                    }
                    if (mData.Terminals != null && mData.Terminals.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Terminals));
                    }
                    // Countries rewrites three tables, countries, provinces and cities, from one
                    // nested list inside a single transaction.
                    if (mData.Countries != null && mData.Countries.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Countries));
                    }
                    if (mData.CategoriesSequences != null && mData.CategoriesSequences.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.CategoriesSequences));
                    }
                    if (mData.SubCategoriesSequences != null && mData.SubCategoriesSequences.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.SubCategoriesSequences));
                    }
                    if (mData.Categories != null && mData.Categories.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Categories));
                    }
                    if (mData.SubCategories != null && mData.SubCategories.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.SubCategories));
                    }
                    // Products is checked only for null, not for a count, because it is a
                    // container with two inner lists; updateSyncData decides for each inner list
                    // whether its table is rewritten.
                    if (mData.Products != null)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Products));
                    }
                    if (mData.Accounts != null && mData.Accounts.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Accounts));
                    }
                    if (mData.Rates != null && mData.Rates.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Rates));
                    }
                    // Venue is a single object, so the null check alone decides; when present, the
                    // local venue table is emptied and refilled with this one row.
                    if (mData.Venue != null)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Venue));
                    }
                    if (mData.Deliveries != null && mData.Deliveries.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Deliveries));
                    }
                    if (mData.ExpenseTypes != null && mData.ExpenseTypes.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.ExpenseTypes));
                    }
                    if (mData.TaxLevies != null && mData.TaxLevies.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.TaxLevies));
                    }
                    if (mData.ProductTypeTaxes != null && mData.ProductTypeTaxes.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.ProductTypeTaxes));
                    }
                    if (mData.POSRevenueCenters != null && mData.POSRevenueCenters.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.POSRevenueCenters));
                    }
                    if (mData.Levies != null && mData.Levies.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Levies));
                    }
                    if (mData.RateNameLevies != null && mData.RateNameLevies.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.RateNameLevies));
                    }
                    // Interfaces is also a single object; when present, its table is replaced by
                    // exactly one row.
                    if (mData.Interfaces != null)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.Interfaces));
                    }
                    if (mData.ProductTypes != null && mData.ProductTypes.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.ProductTypes));
                    }
                    if (mData.ProductRates != null && mData.ProductRates.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.ProductRates));
                    }
                    if (mData.UserSecurities != null && mData.UserSecurities.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.UserSecurities));
                    }
                    if (mData.ProductsSequences != null && mData.ProductsSequences.Count > 0)
                    {
                        tasks.Add(updateSyncData(SyncDataTypes.ProductsSequences));
                    }

                    // WhenAll waits for every started task, even after one has returned false, and
                    // the results are then reduced so that any false makes the whole save false.
                    // Results of true, false, true give false. An empty task list, when every
                    // section was empty, gives true, which still leads to a cache reset. Sections
                    // that already committed stay committed when another fails.
                    bool saveData = !(await Task.WhenAll(tasks)).Any(R => R == false);

                    return saveData;
                }
                catch (Exception ex)
                {
                    // Exceptions here come from building the task list or from awaiting the tasks;
                    // each task normally catches its own errors and returns false, so this handler
                    // is mainly a fallback.
                    writeLog("Error Saving Sync Down Data:", LordaliaLogType.CashupData, ex);
                    return false;
                }
            }


            /// <summary>
            /// updates sync data
            /// </summary>
            /// <param name="pType">the sync data type</param>
            /// <returns></returns>
            private static async Task<bool> updateSyncData(SyncDataTypes pType)
            {
                // Each case opens its own handler, starts a transaction, deletes the whole target
                // table, inserts every item of its mData section with parameterized commands, and
                // commits only if the delete and every insert succeeded. Otherwise it rolls back,
                // so the old rows survive. An exception inside a case is rolled back, logged with
                // a section-specific message and reported as false.
                try
                {
                    // All thirty-five enum members have a case and every case returns from inside
                    // it, so the final false after the switch is reached only for a value outside
                    // the enum.
                    switch (pType)
                    {
                        case SyncDataTypes.CashDenominations:
                            // Declared before the try so the catch can roll back a transaction
                            // that had already begun when the error occurred; it stays null if
                            // BeginTransaction itself throws, and then no rollback is attempted.
                            System.Data.Common.DbTransaction tran1 = null;
                            try
                            {
                                // A new handler is taken for this section alone and disposed when
                                // the using block ends, which lets the section tasks run side by
                                // side without sharing a connection.
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    // Every command in this case is created against this
                                    // transaction, so the delete and the inserts become visible
                                    // together or not at all.
                                    tran1 = await DB.BeginTransaction();

                                    // Removes every local row so that, after the inserts, the
                                    // table holds exactly the downloaded denominations and nothing
                                    // older.
                                    string sql = "DELETE FROM SdlCashDenominations;";
                                    DB.CreateCommand(sql, tran1);
                                    // A delete affects zero or more rows, so >= 0 counts clearing
                                    // an already empty table, which reports 0, as success.
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        // The flag that held the delete result is reused for each
                                        // insert, so a single variable carries the outcome of the
                                        // whole sequence.
                                        foreach (SdlCashDenominationsModel cd in mData.CashDenominations)
                                        {
                                            sql = "INSERT INTO SdlCashDenominations(CashDenominationID, Value, CashDenominationType, IsActive) VALUES (@CashDenominationID, @Value, @CashDenominationType, @IsActive);";

                                            // Stops at the first insert that affected no rows:
                                            // that insert set the flag to false, the next item
                                            // breaks out here, and the rollback below restores the
                                            // old table.
                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran1);
                                            // The server's own IDs are inserted, so local rows
                                            // keep the same keys as on the server.
                                            DB.AddParameter("@CashDenominationID", System.Data.DbType.Int32, cd.CashDenominationID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Value", System.Data.DbType.Decimal, cd.Value, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@CashDenominationType", System.Data.DbType.Int32, cd.CashDenominationType, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, cd.IsActive, System.Data.ParameterDirection.Input);

                                            // Each insert must affect one row, so > 0 is required.
                                            // Three denominations reporting 1, 1 and 1 end true
                                            // and commit; reports of 1 then 0 end false, the third
                                            // item is skipped and the table rolls back.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    // Commit or rollback follows the last value of the flag, and
                                    // that same value is what saveSyncDownDataAsync receives.
                                    if (deleted) { tran1.Commit(); } else { tran1.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Rolls back the delete and any inserts made so far before
                                // logging, then reports false so the overall save fails.
                                if (tran1 != null) { tran1.Rollback(); }
                                writeLog($"Error updating Cash Denominations:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Same delete-then-insert shape as cash denominations. Each case needs a
                        // differently named transaction variable because in C# all sections of one
                        // switch share a single scope.
                        case SyncDataTypes.PaymentTypes:
                            System.Data.Common.DbTransaction tran2 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran2 = await DB.BeginTransaction();

                                    // Empties the payment type table before nine columns per type
                                    // are written back.
                                    string sql = "DELETE FROM SdlPaymentTypes;";
                                    DB.CreateCommand(sql, tran2);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SdlPaymentTypeModel pt in mData.PaymentTypes)
                                        {
                                            // Column names follow the table; the model's
                                            // ShowAsRefund value fills the ShowRefund column.
                                            sql = "INSERT INTO SdlPaymentTypes(PaymentTypeID, Name, Description, DispSelection, PosSelectable, ShowRefund, IsActive, CurrencyNumber, IsCashPayment) VALUES (@PaymentTypeID, @Name, @Description, @DispSelection, @PosSelectable, @ShowRefund, @IsActive, @CurrencyNumber, @IsCashPayment);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran2);
                                            // PaymentTypeID and CurrencyNumber are bound as Int32;
                                            // the remaining values are bound with the DbType
                                            // written beside each one.
                                            DB.AddParameter("@PaymentTypeID", System.Data.DbType.Int32, pt.PaymentTypeID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, pt.Name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Description", System.Data.DbType.String, pt.Description, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@DispSelection", System.Data.DbType.Boolean, pt.DispSelection, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@PosSelectable", System.Data.DbType.String, pt.PosSelectable, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ShowRefund", System.Data.DbType.String, pt.ShowAsRefund, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.String, pt.IsActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@CurrencyNumber", System.Data.DbType.Int32, pt.CurrencyNumber, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsCashPayment", System.Data.DbType.String, pt.IsCashPayment, System.Data.ParameterDirection.Input);

                                            // One row per payment type; an insert that reports no
                                            // row ends the loop through the break check on the
                                            // next item.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran2.Commit(); } else { tran2.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while writing payment types leaves the previous
                                // payment types in place.
                                if (tran2 != null) { tran2.Rollback(); }
                                writeLog($"Error updating Payment Types:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Payout reasons keep three columns: the server's PayoutID, the reason
                        // text and the active flag.
                        case SyncDataTypes.PayoutReasons:
                            System.Data.Common.DbTransaction tran3 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran3 = await DB.BeginTransaction();

                                    // An empty table still passes, because the comparison that
                                    // follows is >= 0.
                                    string sql = "DELETE FROM SdlPayoutReasons;";
                                    DB.CreateCommand(sql, tran3);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SdlPayoutReasonModel p in mData.PayoutReasons)
                                        {
                                            sql = "INSERT INTO SdlPayoutReasons(PayoutID, Reason, IsActive) VALUES (@PayoutID, @Reason, @IsActive);";

                                            // As in the other list cases, the check sits after the
                                            // SQL text is set and before the command is built, so
                                            // the item that meets a false flag is never sent.
                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran3);
                                            DB.AddParameter("@PayoutID", System.Data.DbType.Int32, p.PayoutID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Reason", System.Data.DbType.String, p.Reason, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, p.IsActive, System.Data.ParameterDirection.Input);

                                            // The loop's outcome decides the commit below; one
                                            // failing reason rolls back every payout reason
                                            // written in this run.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran3.Commit(); } else { tran3.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran3 != null) { tran3.Rollback(); }
                                writeLog($"Error updating Payout Reasons:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Storage areas are written with their server AreaID, name and active
                        // flag.
                        case SyncDataTypes.StorageAreas:
                            System.Data.Common.DbTransaction tran4 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran4 = await DB.BeginTransaction();

                                    string sql = "DELETE FROM SdlStorageAreas;";
                                    DB.CreateCommand(sql, tran4);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (StorageAreaModel s in mData.StorageAreas)
                                        {
                                            // The column list starts with Name, while the
                                            // parameters are added starting with AreaID; each
                                            // value is tied to its column by its @ name.
                                            sql = "INSERT INTO SdlStorageAreas(Name, AreaID, IsActive) VALUES (@Name, @AreaID, @IsActive);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran4);
                                            DB.AddParameter("@AreaID", System.Data.DbType.Int32, s.AreaID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, s.Name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.String, s.IsActive, System.Data.ParameterDirection.Input);

                                            // Every storage area must insert one row for the set
                                            // to commit.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran4.Commit(); } else { tran4.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran4 != null) { tran4.Rollback(); }
                                writeLog($"Error updating Storage Areas:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Taxes are copied from TaxInfo, whose fields carry an m prefix and are
                        // read directly.
                        case SyncDataTypes.Taxes:
                            System.Data.Common.DbTransaction tran5 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran5 = await DB.BeginTransaction();

                                    // Clearing SdlTaxes and refilling it happen under one
                                    // transaction, so readers see either all old or all new taxes
                                    // once it ends.
                                    string sql = "DELETE FROM SdlTaxes;";
                                    DB.CreateCommand(sql, tran5);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (TaxInfo td in mData.Taxes)
                                        {
                                            // Eight columns per tax: ID, name, base percentage,
                                            // and a rule made of days, percentage, an active flag
                                            // and a packages flag, plus the tax's own active flag.
                                            sql = "INSERT INTO SdlTaxes(TaxID, Name, Percentage, RuleDays, RulePercentage, RuleActive, RuleInclPackages, IsActive) " +
                                                "VALUES (@TaxID, @Name, @Percentage, @RuleDays, @RulePercentage, @RuleActive, @RuleInclPackages, @IsActive);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran5);
                                            DB.AddParameter("@TaxID", System.Data.DbType.Int32, td.mTaxID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, td.mName, System.Data.ParameterDirection.Input);
                                            // Both percentages are bound as Double and the three
                                            // flags as Boolean.
                                            DB.AddParameter("@Percentage", System.Data.DbType.Double, td.mPercentage, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@RuleDays", System.Data.DbType.Int32, td.mRuleDays, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@RulePercentage", System.Data.DbType.Double, td.mRulePercentage, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@RuleActive", System.Data.DbType.Boolean, td.mRuleActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@RuleInclPackages", System.Data.DbType.Boolean, td.mRuleInclPackages, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, td.mIsActive, System.Data.ParameterDirection.Input);

                                            // A tax insert that reports no row stops the loop and
                                            // rolls back the whole tax table.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran5.Commit(); } else { tran5.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran5 != null) { tran5.Rollback(); }
                                writeLog($"Error updating taxes:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Rewrites the local users table. Unlike most cases, the raw count is kept
                        // in result and turned into a separate saved flag.
                        case SyncDataTypes.Users:
                            System.Data.Common.DbTransaction tran6 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran6 = await DB.BeginTransaction();

                                    // Removing every user first means a user who was deleted on
                                    // the server also disappears locally once the new list
                                    // commits.
                                    string sql = "DELETE FROM SdUsers;";
                                    DB.CreateCommand(sql, tran6);
                                    int result = await DB.ExecuteNonQuery();
                                    // An empty users table still counts as deleted, since the
                                    // check is >= 0.
                                    bool saved = result >= 0;
                                    if (saved)
                                    {
                                        foreach (SdlUserModel u in mData.Users)
                                        {
                                            // Both values are turned into SQL literals by
                                            // Tables.SQLString for the SdUsers columns and awaited
                                            // before the text is built, because they are spliced
                                            // into the statement rather than bound as parameters.
                                            var enclave = await Tables.SQLString("SdUsers", "Username", u.LoginName, false);
                                            var encLogPass = await Tables.SQLString("SdUsers", "Password", u.LoginPassword, false);
                                            // The password goes through SQL Server's
                                            // EncryptByPassPhrase, with the login-name literal as
                                            // the passphrase and the password literal, converted
                                            // to nvarchar, as the cleartext, so the Password
                                            // column holds ciphertext. The login name is also
                                            // stored as plain text through @Username.
                                            sql = "INSERT INTO SdUsers(UserID, Firstname, Lastname, Password, IsSuperUser, FloatControl, FloatAmount, Username, AuthApps) " +
                                                "VALUES (@UserID, @Firstname, @Lastname, EncryptByPassPhrase(" + enclave + ", CONVERT(nvarchar, " + encLogPass + ")), @IsSuperUser, @FloatControl, @FloatAmount, @Username, @AuthApps);";

                                            // The two literal-building calls above run before this
                                            // check, so they are made even for the item on which
                                            // the loop stops.
                                            if (!saved) { break; }

                                            DB.CreateCommand(sql, tran6);
                                            DB.AddParameter("@UserID", System.Data.DbType.Int32, u.UserID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Firstname", System.Data.DbType.String, u.Firstname, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Lastname", System.Data.DbType.String, u.Lastname, System.Data.ParameterDirection.Input);
                                            // Nine columns are filled: seven from bound
                                            // parameters, the password from the spliced
                                            // expression, and the user ID from the server.
                                            DB.AddParameter("@IsSuperUser", System.Data.DbType.Boolean, u.IsSuperUser, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@FloatControl", System.Data.DbType.Boolean, u.FloatControl, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@FloatAmount", System.Data.DbType.Decimal, u.FloatAmount, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Username", System.Data.DbType.String, u.LoginName, System.Data.ParameterDirection.Input);
                                            // AuthApps is cast to int and passed through
                                            // DBUtils.SQLSetIdStr before being bound as Int32.
                                            DB.AddParameter("@AuthApps", System.Data.DbType.Int32, DBUtils.SQLSetIdStr((int)u.AuthApps), System.Data.ParameterDirection.Input);

                                            result = await DB.ExecuteNonQuery();
                                            // Each user must insert one row; a zero count ends the
                                            // loop on the next item and rolls back every user
                                            // written so far.
                                            saved = result > 0;
                                        }
                                    }

                                    // Commit follows the final saved value, so one failed user
                                    // leaves the previous users table in place.
                                    if (saved) { tran6.Commit(); } else { tran6.Rollback(); }
                                    return saved;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran6 != null) { tran6.Rollback(); }
                                writeLog($"Error updating users:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Predefined tables keep only an ID and a name.
                        case SyncDataTypes.PreDefinedTables:
                            System.Data.Common.DbTransaction tran7 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran7 = await DB.BeginTransaction();

                                    // The table name contains hyphens and spaces, so it is
                                    // bracket-quoted in both the delete and the insert.
                                    string sql = "DELETE FROM [Pre-Defined Tables];";
                                    DB.CreateCommand(sql, tran7);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (PredefinedTableModel p in mData.PreDefinedTables)
                                        {
                                            sql = "INSERT INTO [Pre-Defined Tables](TableID, Name) " +
                                                "VALUES (@TableID, @Name);";

                                            // Stops before building the command once an earlier
                                            // table failed to insert.
                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran7);
                                            DB.AddParameter("@TableID", System.Data.DbType.Int32, p.TableID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, p.Name, System.Data.ParameterDirection.Input);

                                            // One row per predefined table; a failure rolls the
                                            // whole set back to the previous rows.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran7.Commit(); } else { tran7.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran7 != null) { tran7.Rollback(); }
                                writeLog($"Error updating PreDefinedTables:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Titles come as generic lookup elements and are written with their ID,
                        // name and active flag.
                        case SyncDataTypes.Titles:
                            System.Data.Common.DbTransaction tran8 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran8 = await DB.BeginTransaction();

                                    string sql = "DELETE FROM SdlTitles;";
                                    DB.CreateCommand(sql, tran8);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        // Each element's ID fills TitleID and its lower-case name
                                        // field fills Name.
                                        foreach (SdlLookupElement l in mData.Titles)
                                        {
                                            sql = "INSERT INTO SdlTitles(TitleID, Name, IsActive) " +
                                                "VALUES (@TitleID, @Name, @IsActive);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran8);
                                            DB.AddParameter("@TitleID", System.Data.DbType.Int32, l.ID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, l.name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, l.IsActive, System.Data.ParameterDirection.Input);

                                            // A title insert that reports no row stops the loop
                                            // and rolls back the title table.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran8.Commit(); } else { tran8.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran8 != null) { tran8.Rollback(); }
                                writeLog($"Error updating titles:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Void and discount reasons arrive in one list and are split by ReasonType
                        // into two local tables.
                        case SyncDataTypes.Reasons:
                            System.Data.Common.DbTransaction tran9 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran9 = await DB.BeginTransaction();

                                    // Both tables are cleared in one two-statement batch. The
                                    // count it reports is compared with >= 0, so empty tables
                                    // still pass.
                                    string sqlHead = "DELETE FROM SdlPOSVoidReasons;";
                                    sqlHead += "DELETE FROM SdlDiscountReasons;";

                                    DB.CreateCommand(sqlHead, tran9);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        // Void reasons are inserted first, then discount reasons,
                                        // both under the same transaction, so a failure in either
                                        // restores both tables. Items of any other ReasonType are
                                        // ignored. Two void reasons and one discount reason give
                                        // two inserts into the void table, then one into the
                                        // discount table.
                                        if (mData.Reasons.Where(R => R.ReasonType == ReasonType.VoidReason).ToList().Count > 0)
                                        {
                                            // The filter is applied again here after the count
                                            // check; both passes read the same list.
                                            foreach (POSReasonModel r in mData.Reasons.Where(R => R.ReasonType == ReasonType.VoidReason))
                                            {
                                                string sql = "INSERT INTO SdlPOSVoidReasons(POSVoidReasonID,POSVoidReason) " +
                                                    "VALUES (@POSVoidReasonID, @POSVoidReason);";

                                                if (!deleted) { break; }

                                                DB.CreateCommand(sql, tran9);
                                                // ReasonID and ReasonName fill the void table's ID
                                                // and text columns.
                                                DB.AddParameter("@POSVoidReasonID", System.Data.DbType.Int32, r.ReasonID, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@POSVoidReason", System.Data.DbType.String, r.ReasonName, System.Data.ParameterDirection.Input);

                                                deleted = await DB.ExecuteNonQuery() > 0;
                                            }
                                        }

                                        // Discount reasons are written only if every void insert
                                        // succeeded; with no void reasons, the flag still holds
                                        // the delete result.
                                        if (deleted)
                                        {
                                            // A list with no discount reasons leaves the discount
                                            // table empty after the delete above.
                                            if (mData.Reasons.Where(R => R.ReasonType == ReasonType.DiscountReason).ToList().Count > 0)
                                            {
                                                foreach (POSReasonModel r in mData.Reasons.Where(R => R.ReasonType == ReasonType.DiscountReason))
                                                {
                                                    string sql = "INSERT INTO SdlDiscountReasons(DiscountReasonID, DiscountReason) " +
                                                        "VALUES (@DiscountReasonID, @DiscountReason);";

                                                    if (!deleted) { break; }

                                                    DB.CreateCommand(sql, tran9);
                                                    DB.AddParameter("@DiscountReasonID", System.Data.DbType.Int32, r.ReasonID, System.Data.ParameterDirection.Input);
                                                    DB.AddParameter("@DiscountReason", System.Data.DbType.String, r.ReasonName, System.Data.ParameterDirection.Input);

                                                    // A discount insert that reports no row ends this
                                                    // loop and, through the flag, rolls back both
                                                    // tables.
                                                    deleted = await DB.ExecuteNonQuery() > 0;
                                                }
                                            }
                                        }
                                    }

                                    if (deleted) { tran9.Commit(); } else { tran9.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran9 != null) { tran9.Rollback(); }
                                writeLog($"Error updating reasons:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Rate rules are written to the rate-rule link table with fifteen columns
                        // per rule.
                        case SyncDataTypes.RateRules:
                            System.Data.Common.DbTransaction tran11 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran11 = await DB.BeginTransaction();

                                    // Clears every rule for all terminals, since the incoming list
                                    // replaces the full set.
                                    string sql = "DELETE FROM SxPOSRateRules;";
                                    DB.CreateCommand(sql, tran11);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SdlPOSRateRulesModel rule in mData.RateRules)
                                        {
                                            // The SQL text is rebuilt on every pass; only the
                                            // parameter values change between rules.
                                            sql = "INSERT INTO SxPOSRateRules(POSRateRuleID, LinkID, RateID, ProductID, ProductTypeID, SubCategoryID, ValueFrom, ValueTo, ReplaceValue1, " +
                                                "ReplaceValue2, ReplaceValue3, ReplaceValue4, WeekDays, IsActive, TerminalNo) " +
                                                "VALUES (@POSRateRuleID, @LinkID, @RateID, @ProductID, @ProductTypeID, @SubCategoryID, @ValueFrom, @ValueTo, @ReplaceValue1, @ReplaceValue2, " +
                                                "@ReplaceValue3, @ReplaceValue4, @WeekDays, @IsActive, @TerminalNo);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran11);
                                            DB.AddParameter("@POSRateRuleID", System.Data.DbType.Int32, rule.POSRateRuleID, System.Data.ParameterDirection.Input);
                                            // The LinkID column receives the model's ActiveRuleID,
                                            // not a locally generated number.
                                            DB.AddParameter("@LinkID", System.Data.DbType.Int32, rule.ActiveRuleID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@RateID", System.Data.DbType.Int32, rule.RateID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ProductID", System.Data.DbType.Int32, rule.ProductID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ProductTypeID", System.Data.DbType.Int32, rule.ProductTypeID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@SubCategoryID", System.Data.DbType.Int32, rule.SubCategoryID, System.Data.ParameterDirection.Input);
                                            // ValueFrom, ValueTo, ReplaceValue1, ReplaceValue2,
                                            // WeekDays and TerminalNo are bound as strings, while
                                            // ReplaceValue3 and ReplaceValue4 are bound as
                                            // Decimal.
                                            DB.AddParameter("@ValueFrom", System.Data.DbType.String, rule.ValueFrom, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ValueTo", System.Data.DbType.String, rule.ValueTo, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ReplaceValue1", System.Data.DbType.String, rule.ReplaceValue1, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ReplaceValue2", System.Data.DbType.String, rule.ReplaceValue2, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ReplaceValue3", System.Data.DbType.Decimal, rule.ReplaceValue3, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ReplaceValue4", System.Data.DbType.Decimal, rule.ReplaceValue4, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@WeekDays", System.Data.DbType.String, rule.WeekDays, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, rule.IsActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TerminalNo", System.Data.DbType.String, rule.TerminalNo, System.Data.ParameterDirection.Input);

                                            // A rule insert that reports no row rolls back the
                                            // whole rule table.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }


                                    if (deleted) { tran11.Commit(); } else { tran11.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran11 != null) { tran11.Rollback(); }
                                writeLog($"Error updating rate rules:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Modifier rules follow the rate-rule mapping on a smaller scale: nine
                        // columns per rule.
                        case SyncDataTypes.ModifierRules:
                            System.Data.Common.DbTransaction tran12 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran12 = await DB.BeginTransaction();

                                    string sql = "DELETE FROM SxModifierRules;";
                                    DB.CreateCommand(sql, tran12);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        // Each rule is written with its server ModifierRuleID, so
                                        // local IDs match the downloaded set.
                                        foreach (SdlModifierRulesModel rule in mData.ModifierRules)
                                        {
                                            sql = "INSERT INTO SxModifierRules(ModifierRuleID, LinkID, ProductID, ValueFrom, ValueTo, ReplaceValueX, ReplaceValueY, WeekDays, IsActive) " +
                                                "VALUES (@ModifierRuleID, @LinkID, @ProductID, @ValueFrom, @ValueTo, @ReplaceValueX, @ReplaceValueY, @WeekDays, @IsActive);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran12);
                                            DB.AddParameter("@ModifierRuleID", System.Data.DbType.Int32, rule.ModifierRuleID, System.Data.ParameterDirection.Input);
                                            // As with rate rules, ActiveRuleID fills the LinkID
                                            // column.
                                            DB.AddParameter("@LinkID", System.Data.DbType.Int32, rule.ActiveRuleID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ProductID", System.Data.DbType.Int32, rule.ProductID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ValueFrom", System.Data.DbType.String, rule.ValueFrom, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ValueTo", System.Data.DbType.String, rule.ValueTo, System.Data.ParameterDirection.Input);
                                            // The X and Y replacement values and WeekDays are
                                            // bound as strings, the active flag as Boolean.
                                            DB.AddParameter("@ReplaceValueX", System.Data.DbType.String, rule.ReplaceValueX, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ReplaceValueY", System.Data.DbType.String, rule.ReplaceValueY, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@WeekDays", System.Data.DbType.String, rule.WeekDays, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, rule.IsActive, System.Data.ParameterDirection.Input);

                                            // One row per modifier rule; a zero count stops the
                                            // loop and rolls back.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran12.Commit(); } else { tran12.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran12 != null) { tran12.Rollback(); }
                                writeLog($"Error updating modifier rules:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Modifiers are stored in the local POS comments table.
                        case SyncDataTypes.Modifiers:
                            System.Data.Common.DbTransaction tran13 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran13 = await DB.BeginTransaction();

                                    // Clearing the comments table removes modifiers for every
                                    // product before the new list is written.
                                    string sql = "DELETE FROM SdlPOSComments;";
                                    DB.CreateCommand(sql, tran13);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SellingOptionsModel mod in mData.Modifiers)
                                        {
                                            // Eight columns per modifier, including its group, its
                                            // product and an online description.
                                            sql = "INSERT INTO SdlPOSComments(POSCommentID, POSComment, Price, Quantity, GroupID, ProductID, OnlineModifierDescription, IsActive) " +
                                                "VALUES (@POSCommentID, @POSComment, @Price, @Quantity, @GroupID, @ProductID, @OnlineModifierDescription, @IsActive);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran13);
                                            // CommentID and Comment fill POSCommentID and
                                            // POSComment.
                                            DB.AddParameter("@POSCommentID", System.Data.DbType.Int32, mod.CommentID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@POSComment", System.Data.DbType.String, mod.Comment, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Price", System.Data.DbType.Int32, mod.Price, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Quantity", System.Data.DbType.Int32, mod.Quantity, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@GroupID", System.Data.DbType.Int32, mod.GroupID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ProductID", System.Data.DbType.Int32, mod.ProductID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@OnlineModifierDescription", System.Data.DbType.String, mod.OnlineModifierDescription, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, mod.IsActive, System.Data.ParameterDirection.Input);

                                            // A modifier insert that reports no row rolls back the
                                            // whole comments table.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran13.Commit(); } else { tran13.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran13 != null) { tran13.Rollback(); }
                                writeLog($"Error updating modifiers:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Payment devices keep four columns: ID, name, port number and model ID.
                        case SyncDataTypes.PaymentDevices:
                            System.Data.Common.DbTransaction tran14 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran14 = await DB.BeginTransaction();

                                    // The devices table is cleared in full, so devices removed on
                                    // the server vanish locally after commit.
                                    string sql = "DELETE FROM PaymentDevices;";
                                    DB.CreateCommand(sql, tran14);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SdlPaymentDevicesModel pd in mData.PaymentDevices)
                                        {
                                            sql = "INSERT INTO PaymentDevices(PaymentDeviceID, Name, PortNumber, ModelID) " +
                                                "VALUES (@PaymentDeviceID, @Name, @PortNumber, @ModelID);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran14);
                                            // All four values come straight from the model, three
                                            // as Int32 and the name as a string.
                                            DB.AddParameter("@PaymentDeviceID", System.Data.DbType.Int32, pd.PaymentDeviceID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, pd.Name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@PortNumber", System.Data.DbType.Int32, pd.PortNumber, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ModelID", System.Data.DbType.Int32, pd.ModelID, System.Data.ParameterDirection.Input);

                                            // One row per device; a failure leaves the previous
                                            // device list in place.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran14.Commit(); } else { tran14.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran14 != null) { tran14.Rollback(); }
                                writeLog($"Error updating payment devices:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Terminals need two steps: each terminal row is inserted, then that
                        // terminal's category-to-storage-area links are rewritten, all under one
                        // transaction.
                        case SyncDataTypes.Terminals:
                            System.Data.Common.DbTransaction tran15 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran15 = await DB.BeginTransaction();

                                    // Only the terminal table is cleared here; link rows are
                                    // removed per terminal further down.
                                    string sql = "DELETE FROM SdPosTerminals;";
                                    DB.CreateCommand(sql, tran15);
                                    int result = await DB.ExecuteNonQuery();
                                    // An empty terminal table still passes, since the check is >=
                                    // 0.
                                    bool saved = result >= 0;
                                    if (saved)
                                    {
                                        // For each terminal the main row is written first, and its
                                        // link rows follow within the same pass.
                                        foreach (SdhTerminalModel t in mData.Terminals)
                                        {
                                            sql = "INSERT INTO SdPosTerminals(VenueID, TerminalName, PosTerminalID, TerminalNo, RevGroup, SalesDepartments, Printer, ChequeReplacementID, ExcludeResSystem, IgnorePrintWarnings, TableQuickClose, ShowGratuityInvoice, ShowSignatureInvoice, ShowGratuityProForma, ShowSignatureProForma, FooterProForma, FooterInvoice, PrintRaw, TableTypeSelectionIDs) " +
                                                "VALUES (@VenueID, @TerminalName, @PosTerminalID, @TerminalNo, @RevGroup, @SalesDepartments, @Printer, @ChequeReplacementID, @ExcludeResSystem, @IgnorePrintWarnings, @TableQuickClose, @ShowGratuityInvoice, @ShowSignatureInvoice, @ShowGratuityProForma, @ShowSignatureProForma, @FooterProForma, @FooterInvoice, @PrintRaw, @TableTypeSelectionIDs);";

                                            if (!saved) { break; }

                                            // List fields are flattened to comma-and-space text,
                                            // so sales departments 2, 5 and 9 become "2, 5, 9" and
                                            // an empty list becomes "". Both lists are read
                                            // without a null check, so a null list throws and the
                                            // whole terminal set rolls back.
                                            var deps = String.Join(", ", t.SalesDepartments);
                                            var types = String.Join(", ", t.TableTypeSelectionIDs);
                                            DB.CreateCommand(sql, tran15);
                                            DB.AddParameter("@VenueID", System.Data.DbType.Int32, t.VenueID, System.Data.ParameterDirection.Input);
                                            // TermName and TermNo fill TerminalName and
                                            // TerminalNo; nineteen columns are written in all.
                                            DB.AddParameter("@TerminalName", System.Data.DbType.String, t.TermName, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@PosTerminalID", System.Data.DbType.Int32, t.PosTerminalID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TerminalNo", System.Data.DbType.String, t.TermNo, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@RevGroup", System.Data.DbType.Int32, t.RevGroup, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@SalesDepartments", System.Data.DbType.String, deps, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Printer", System.Data.DbType.String, t.Printer, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ChequeReplacementID", System.Data.DbType.Int32, t.ChequeReplacementID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ExcludeResSystem", System.Data.DbType.Boolean, t.ExcludeResSystem, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IgnorePrintWarnings", System.Data.DbType.Boolean, t.IgnorePrintWarnings, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TableQuickClose", System.Data.DbType.Boolean, t.TableQuickClose, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ShowGratuityInvoice", System.Data.DbType.Boolean, t.ShowGratuityInvoice, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ShowSignatureInvoice", System.Data.DbType.Boolean, t.ShowSignatureInvoice, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ShowGratuityProForma", System.Data.DbType.Boolean, t.ShowGratuityProForma, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ShowSignatureProForma", System.Data.DbType.Boolean, t.ShowSignatureProForma, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@FooterProForma", System.Data.DbType.String, t.FooterProForma, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@FooterInvoice", System.Data.DbType.String, t.FooterInvoice, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@PrintRaw", System.Data.DbType.Boolean, t.PrintRaw, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TableTypeSelectionIDs", System.Data.DbType.String, types, System.Data.ParameterDirection.Input);

                                            result = await DB.ExecuteNonQuery();
                                            // The terminal row must affect one row before its
                                            // links are touched.
                                            saved = result > 0;

                                            // Link rows are rewritten only after the terminal row
                                            // itself went in.
                                            if (saved)
                                            {
                                                try
                                                {
                                                    // A null link list leaves this terminal's existing
                                                    // link rows alone, while a non-null empty list
                                                    // deletes them and inserts none.
                                                    if (t.CategoryStoragePrinterList != null)
                                                    {
                                                        // Only this terminal's links are removed, matched on
                                                        // TerminalID; the ID is turned into text by
                                                        // DBUtils.SQLSetIdStr and spliced into the
                                                        // statement.
                                                        sql = "DELETE FROM SxCategoryStorageArea WHERE TerminalID=" + DBUtils.SQLSetIdStr(t.PosTerminalID);
                                                        DB.CreateCommand(sql, tran15);
                                                        result = await DB.ExecuteNonQuery();
                                                        // Deleting zero links still counts as success.
                                                        saved = result >= 0;

                                                        // Links are written in list order, each as a
                                                        // separate command.
                                                        for (int i = 0; i < t.CategoryStoragePrinterList.Count; i++)
                                                        {
                                                            // Each link takes its next LinkID from SdlSequence
                                                            // for the link table; the number is held in result
                                                            // and written as the first value.
                                                            result = await SdlSequence.GetNextValue("SxCategoryStorageArea");

                                                            // Built as literal SQL text in column order: the new
                                                            // LinkID, then TerminalID, CategoryID and
                                                            // StorageAreaID through DBUtils.SQLSetIdStr, the two
                                                            // printer names through DBUtils.SQLString, and the
                                                            // two flags through SQLBoolean.
                                                            sql = "INSERT INTO SxCategoryStorageArea (LinkID,TerminalID, CategoryID, StorageAreaID, Printer, Printer2, CombinedPrint, UseRecipeStorageArea) VALUES ("
                                                                    + result.ToString() + "," + DBUtils.SQLSetIdStr(t.PosTerminalID) + "," + DBUtils.SQLSetIdStr(t.CategoryStoragePrinterList[i].CategoryID) + "," + DBUtils.SQLSetIdStr(t.CategoryStoragePrinterList[i].StorageAreaID) + "," + DBUtils.SQLString(t.CategoryStoragePrinterList[i].Printer, true)
                                                                    + "," + DBUtils.SQLString(t.CategoryStoragePrinterList[i].Printer2, true) + "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(t.CategoryStoragePrinterList[i].CombinedPrint) + "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(t.CategoryStoragePrinterList[i].UseRecipeStorageArea) + ")";

                                                            DB.CreateCommand(sql, tran15);
                                                            result = await DB.ExecuteNonQuery();
                                                            // result is reused again here, now for the link
                                                            // insert's row count.
                                                            saved = result > 0;

                                                            // A link insert that affects no row stops this
                                                            // terminal's links with saved false; the outer loop
                                                            // then breaks on the next terminal and the whole
                                                            // transaction rolls back.
                                                            if (!saved)
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Errors in the link block are logged in full and
                                                    // not rethrown, so the terminal loop carries on with
                                                    // saved holding whatever it was last set to, and the
                                                    // commit decision below rests on that value.
                                                    writeLog(ex.ToString(), LordaliaLogType.CashupData, ex);
                                                }
                                            }
                                        }
                                    }

                                    // Commit or rollback covers the terminal rows and every link
                                    // row written above together.
                                    if (saved) { tran15.Commit(); } else { tran15.Rollback(); }
                                    return saved;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in the terminal rows themselves rolls back both tables
                                // and reports false.
                                if (tran15 != null) { tran15.Rollback(); }
                                writeLog($"Error updating terminals:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Countries, provinces and cities are cleared and rebuilt together under
                        // one transaction.
                        case SyncDataTypes.Countries:
                            System.Data.Common.DbTransaction tran16 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran16 = await DB.BeginTransaction();

                                    // Countries are deleted first, then provinces, then cities,
                                    // each as its own command.
                                    string sql = "DELETE FROM SlCountries;";
                                    DB.CreateCommand(sql, tran16);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;

                                    sql = "DELETE FROM SdlProvinces;";
                                    DB.CreateCommand(sql, tran16);
                                    // Each delete's result replaces the flag, so the check below
                                    // depends on the cities delete, the last of the three.
                                    deleted = await DB.ExecuteNonQuery() >= 0;

                                    sql = "DELETE FROM SdlCities;";
                                    DB.CreateCommand(sql, tran16);
                                    deleted = await DB.ExecuteNonQuery() >= 0;

                                    if (deleted)
                                    {
                                        // Countries are walked in list order, and each one's
                                        // provinces and cities are written right after it.
                                        foreach (SdlCountryModel c in mData.Countries)
                                        {
                                            sql = "INSERT INTO SlCountries(CountryID, Name, CountryCode, ProvinceDisplayName, HasDivisions) " +
                                            "VALUES (@CountryID, @Name, @CountryCode, @ProvinceDisplayName, @HasDivisions);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran16);
                                            // Five columns per country; ID fills CountryID and
                                            // Code fills CountryCode.
                                            DB.AddParameter("@CountryID", System.Data.DbType.Int32, c.ID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, c.Name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@CountryCode", System.Data.DbType.Int32, c.Code, System.Data.ParameterDirection.Input);
                                            // A null ProvStateStr is stored as an empty string.
                                            DB.AddParameter("@ProvinceDisplayName", System.Data.DbType.String, c.ProvStateStr == null ? "" : c.ProvStateStr, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@HasDivisions", System.Data.DbType.Boolean, c.HasDivisions, System.Data.ParameterDirection.Input);

                                            deleted = await DB.ExecuteNonQuery() > 0;

                                            // A country's divisions are written only after the
                                            // country row went in, each division followed by its
                                            // cities. One country with two divisions of three
                                            // cities each gives 1 + 2 + 6 = 9 inserts.
                                            if (deleted)
                                            {
                                                // Divisions and, below, Cities are iterated without
                                                // null checks; a null list throws, and the catch
                                                // turns that into a rollback of all three tables and
                                                // false.
                                                foreach (SdlDivisionModel d in c.Divisions)
                                                {
                                                    sql = "INSERT INTO SdlProvinces(ProvinceID, Name, CountryID) " +
                                                    "VALUES (@ProvinceID, @Name, @CountryID);";

                                                    if (!deleted) { break; }

                                                    DB.CreateCommand(sql, tran16);
                                                    DB.AddParameter("@ProvinceID", System.Data.DbType.Int32, d.ID, System.Data.ParameterDirection.Input);
                                                    DB.AddParameter("@Name", System.Data.DbType.String, d.Name, System.Data.ParameterDirection.Input);
                                                    // CountryID for provinces and cities comes from each
                                                    // child model, not from the parent loop variable.
                                                    DB.AddParameter("@CountryID", System.Data.DbType.Int32, d.CountryID, System.Data.ParameterDirection.Input);

                                                    deleted = await DB.ExecuteNonQuery() > 0;

                                                    // The cities loop is entered whatever the division
                                                    // insert reported, but its break check stops at once
                                                    // if that insert affected no row.
                                                    foreach (SdlCityModel ci in d.Cities)
                                                    {
                                                        sql = "INSERT INTO SdlCities(CityID, ProvinceID, CountryID, Name) " +
                                                        "VALUES (@CityID, @ProvinceID, @CountryID, @Name);";

                                                        if (!deleted) { break; }

                                                        DB.CreateCommand(sql, tran16);
                                                        DB.AddParameter("@CityID", System.Data.DbType.Int32, ci.ID, System.Data.ParameterDirection.Input);
                                                        DB.AddParameter("@ProvinceID", System.Data.DbType.Int32, ci.ProvinceID, System.Data.ParameterDirection.Input);
                                                        DB.AddParameter("@CountryID", System.Data.DbType.Int32, ci.CountryID, System.Data.ParameterDirection.Input);
                                                        DB.AddParameter("@Name", System.Data.DbType.String, ci.Name, System.Data.ParameterDirection.Input);

                                                        // One row per city; a zero count ends the city loop,
                                                        // then the division loop, then the country loop,
                                                        // through the shared flag.
                                                        deleted = await DB.ExecuteNonQuery() > 0;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // A single final decision covers every country, province and
                                    // city row written above.
                                    if (deleted) { tran16.Commit(); } else { tran16.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran16 != null) { tran16.Rollback(); }
                                writeLog($"Error updating countries:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Category display sequences store each category's display position per
                        // terminal.
                        case SyncDataTypes.CategoriesSequences:
                            System.Data.Common.DbTransaction tran17 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran17 = await DB.BeginTransaction();

                                    // The whole sequence table is replaced, covering every
                                    // terminal at once.
                                    string sql = "DELETE FROM SdlDisplaySequenceCategory;";
                                    DB.CreateCommand(sql, tran17);

                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (CategorySequenceModel cs in mData.CategoriesSequences)
                                        {
                                            // Four columns: the sequence row ID, the category, the
                                            // terminal and its display index.
                                            sql = "INSERT INTO SdlDisplaySequenceCategory(DisplaySequenceCategoryID, CategoryID, TerminalID, DisplayIndex) " +
                                            "VALUES (@DisplaySequenceCategoryID, @CategoryID, @TerminalID, @DisplayIndex);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran17);
                                            DB.AddParameter("@DisplaySequenceCategoryID", System.Data.DbType.Int32, cs.DisplaySequenceCategoryID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@CategoryID", System.Data.DbType.Int32, cs.CategoryID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TerminalID", System.Data.DbType.Int32, cs.TerminalID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@DisplayIndex", System.Data.DbType.Int32, cs.DisplayIndex, System.Data.ParameterDirection.Input);

                                            // A sequence row that reports no insert rolls back the
                                            // whole table.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran17.Commit(); } else { tran17.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran17 != null) { tran17.Rollback(); }
                                writeLog($"Error updating category sequences:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Sub-category sequences add the sub-category ID to the same per-terminal
                        // ordering.
                        case SyncDataTypes.SubCategoriesSequences:
                            System.Data.Common.DbTransaction tran18 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran18 = await DB.BeginTransaction();

                                    // Clears every sub-category position before the new set is
                                    // written.
                                    string sql = "DELETE FROM SdlDisplaySequenceSubCategory;";
                                    DB.CreateCommand(sql, tran18);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SubCategorySequenceModel s in mData.SubCategoriesSequences)
                                        {
                                            sql = "INSERT INTO SdlDisplaySequenceSubCategory(DisplaySequenceSubCategoryID, CategoryID, TerminalID, SubCategoryID, DisplayIndex) " +
                                            "VALUES (@DisplaySequenceSubCategoryID, @CategoryID, @TerminalID, @SubCategoryID, @DisplayIndex);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran18);
                                            // All five values are integers bound as Int32.
                                            DB.AddParameter("@DisplaySequenceSubCategoryID", System.Data.DbType.Int32, s.DisplaySequenceSubCategoryID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@CategoryID", System.Data.DbType.Int32, s.CategoryID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TerminalID", System.Data.DbType.Int32, s.TerminalID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@SubCategoryID", System.Data.DbType.Int32, s.SubCategoryID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@DisplayIndex", System.Data.DbType.Int32, s.DisplayIndex, System.Data.ParameterDirection.Input);

                                            // One row per sequence entry; a failure restores the
                                            // previous ordering.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran18.Commit(); } else { tran18.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran18 != null) { tran18.Rollback(); }
                                writeLog($"Error updating sub-category sequences:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Categories are stored in the sales product type table, keyed by
                        // SalesProductTypeID.
                        case SyncDataTypes.Categories:
                            System.Data.Common.DbTransaction tran19 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran19 = await DB.BeginTransaction();

                                    // Removing every row lets categories deleted on the server
                                    // disappear locally after commit.
                                    string sql = "DELETE FROM SdlSalesProductTypes;";
                                    DB.CreateCommand(sql, tran19);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SalesProductTypeModel c in mData.Categories)
                                        {
                                            // Five columns per category, including a block-on-POS
                                            // flag and the owning venue.
                                            sql = "INSERT INTO SdlSalesProductTypes(SalesProductTypeID, Name, Description, BlockPOS, VenueID) " +
                                                "VALUES (@SalesProductTypeID, @Name, @Description, @BlockPOS, @VenueID);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran19);
                                            DB.AddParameter("@SalesProductTypeID", System.Data.DbType.Int32, c.SalesProductTypeID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, c.Name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Description", System.Data.DbType.String, c.Description, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@BlockPOS", System.Data.DbType.Boolean, c.BlockPOS, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@VenueID", System.Data.DbType.Int32, c.VenueID, System.Data.ParameterDirection.Input);

                                            // A category insert that reports no row rolls back the
                                            // whole set.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran19.Commit(); } else { tran19.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran19 != null) { tran19.Rollback(); }
                                writeLog($"Error updating categories:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Sub-categories are stored with the ID of their parent category.
                        case SyncDataTypes.SubCategories:
                            System.Data.Common.DbTransaction tran20 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran20 = await DB.BeginTransaction();

                                    // The sub-category table is emptied in full before refilling.
                                    string sql = "DELETE FROM SdlSalesSubCategories;";
                                    DB.CreateCommand(sql, tran20);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SalesSubCategoryModel s in mData.SubCategories)
                                        {
                                            // Five columns per sub-category, including its
                                            // online-ordering display index.
                                            sql = "INSERT INTO SdlSalesSubCategories(SalesSubCategoryID, Name, Description, SalesProductTypeID, OnlineOrderingDisplayIndex) " +
                                                "VALUES (@SalesSubCategoryID, @Name, @Description, @SalesProductTypeID, @OnlineOrderingDisplayIndex);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran20);
                                            DB.AddParameter("@SalesSubCategoryID", System.Data.DbType.Int32, s.SalesSubCategoryID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, s.Name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Description", System.Data.DbType.String, s.Description, System.Data.ParameterDirection.Input);
                                            // SalesProductTypeID links each sub-category to its
                                            // category row.
                                            DB.AddParameter("@SalesProductTypeID", System.Data.DbType.Int32, s.SalesProductTypeID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@OnlineOrderingDisplayIndex", System.Data.DbType.Int32, s.OnlineOrderingDisplayIndex, System.Data.ParameterDirection.Input);

                                            // One row per sub-category; a zero count stops the
                                            // loop and rolls back.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran20.Commit(); } else { tran20.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran20 != null) { tran20.Rollback(); }
                                writeLog($"Error updating sub-categories:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Products carry two inner lists, written to two tables in one
                        // transaction: the product table and the sales category product table.
                        case SyncDataTypes.Products:
                            System.Data.Common.DbTransaction tran21 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran21 = await DB.BeginTransaction();

                                    // Starts true so that, when the product list is empty, the
                                    // sales-product step may still run, and a run that changes
                                    // nothing still commits.
                                    bool deleted = true;

                                    // The product table is cleared only when the incoming product
                                    // list has items; a null or empty list keeps the existing
                                    // products.
                                    if (mData.Products.Products != null && mData.Products.Products.Count > 0)
                                    {
                                        string sql = "DELETE FROM SdlProducts;";
                                        DB.CreateCommand(sql, tran21);
                                        deleted = await DB.ExecuteNonQuery() >= 0;
                                        if (deleted)
                                        {
                                            foreach (ProductSyncModel pdt in mData.Products.Products)
                                            {
                                                // Thirty-two columns per product, covering up to
                                                // five sub-categories, four extra categories, unit
                                                // and scale links, price and flags.
                                                sql = "INSERT INTO SdlProducts(ProductID, ProductTypeID, Name, Description, SubCategoryID, SubCategoryID2, SubCategoryID3, SubCategoryID4, SubCategoryID5, StockItem, NeverSold, IsSmallProduct, IsRecipe, OnlySoldSmallerUnits, MasterProductID, CategoryID2, CategoryID3, CategoryID4, CategoryID5, PortionedProductID, SoldViaScale, SmallUnitProductID, IsBulkProduct, MeasurementTypeID, SalesQuantity, Scale_ProductID, RRP, SellingOptions, CanBeSoldAsDouble, BarCode, QuickCharge, IsActive) " +
                                                "VALUES (@ProductID, @ProductTypeID, @Name, @Description, @SubCategoryID, @SubCategoryID2, @SubCategoryID3, @SubCategoryID4, @SubCategoryID5, @StockItem, @NeverSold, @IsSmallProduct, @IsRecipe, @OnlySoldSmallerUnits, @MasterProductID, @CategoryID2, @CategoryID3, @CategoryID4, @CategoryID5, @PortionedProductID, @SoldViaScale, @SmallUnitProductID, @IsBulkProduct, @MeasurementTypeID, @SalesQuantity, @Scale_ProductID, @RRP, @SellingOptions, @CanBeSoldAsDouble, @BarCode, @QuickCharge, @IsActive);";

                                                if (!deleted) { break; }

                                                // Selling options are flattened to text, so 4 and 11
                                                // become "4, 11"; null or empty gives "".
                                                string selOptions = "";
                                                if (pdt.SellingOptions != null && pdt.SellingOptions.Count > 0)
                                                {
                                                    selOptions = String.Join(", ", pdt.SellingOptions);
                                                }

                                                DB.CreateCommand(sql, tran21);
                                                DB.AddParameter("@ProductID", System.Data.DbType.Int32, pdt.ProductID, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@ProductTypeID", System.Data.DbType.Int32, pdt.ProductTypeID, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@Name", System.Data.DbType.String, pdt.Name, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@Description", System.Data.DbType.String, pdt.Description, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@SubCategoryID", System.Data.DbType.Int32, pdt.SubCategoryID, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@SubCategoryID2", System.Data.DbType.Int32, pdt.SubCategoryID2, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@SubCategoryID3", System.Data.DbType.Int32, pdt.SubCategoryID3, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@SubCategoryID4", System.Data.DbType.Int32, pdt.SubCategoryID4, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@SubCategoryID5", System.Data.DbType.Int32, pdt.SubCategoryID5, System.Data.ParameterDirection.Input);
                                                // A few model names differ from the columns:
                                                // IsStockItem fills StockItem, SmallUnitsProductID
                                                // fills SmallUnitProductID and ScaleProductID fills
                                                // Scale_ProductID.
                                                DB.AddParameter("@StockItem", System.Data.DbType.Boolean, pdt.IsStockItem, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@NeverSold", System.Data.DbType.Boolean, pdt.NeverSold, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@IsSmallProduct", System.Data.DbType.Boolean, pdt.IsSmallProduct, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@IsRecipe", System.Data.DbType.Boolean, pdt.IsRecipe, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@OnlySoldSmallerUnits", System.Data.DbType.Boolean, pdt.OnlySoldSmallerUnits, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@MasterProductID", System.Data.DbType.Int32, pdt.MasterProductID, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@CategoryID2", System.Data.DbType.Int32, pdt.CategoryID2, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@CategoryID3", System.Data.DbType.Int32, pdt.CategoryID3, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@CategoryID4", System.Data.DbType.Int32, pdt.CategoryID4, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@CategoryID5", System.Data.DbType.Int32, pdt.CategoryID5, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@PortionedProductID", System.Data.DbType.Int32, pdt.PortionedProductID, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@SoldViaScale", System.Data.DbType.Boolean, pdt.SoldViaScale, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@SmallUnitProductID", System.Data.DbType.Int32, pdt.SmallUnitsProductID, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@IsBulkProduct", System.Data.DbType.Boolean, pdt.IsBulkProduct, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@MeasurementTypeID", System.Data.DbType.Int32, pdt.MeasurementTypeID, System.Data.ParameterDirection.Input);
                                                // SalesQuantity and RRP are bound as Decimal.
                                                DB.AddParameter("@SalesQuantity", System.Data.DbType.Decimal, pdt.SalesQuantity, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@Scale_ProductID", System.Data.DbType.Int32, pdt.ScaleProductID, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@RRP", System.Data.DbType.Decimal, pdt.RRP, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@SellingOptions", System.Data.DbType.String, selOptions, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@CanBeSoldAsDouble", System.Data.DbType.Boolean, pdt.CanBeSoldAsDouble, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@BarCode", System.Data.DbType.String, pdt.BarCode, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@QuickCharge", System.Data.DbType.Boolean, pdt.QuickCharge, System.Data.ParameterDirection.Input);
                                                DB.AddParameter("@IsActive", System.Data.DbType.Boolean, pdt.IsActive, System.Data.ParameterDirection.Input);

                                                // A product insert that reports no row ends the
                                                // loop, and the flag then also blocks the
                                                // sales-product step.
                                                deleted = await DB.ExecuteNonQuery() > 0;
                                            }
                                        }
                                    }


                                    // Sales products are rewritten only when that list has items
                                    // and everything before succeeded.
                                    if (mData.Products.SalesProducts != null && mData.Products.SalesProducts.Count > 0)
                                    {
                                        if (deleted)
                                        {
                                            // This table is cleared only here, so an empty
                                            // sales-product list keeps its existing rows.
                                            string sql = "DELETE FROM SxSalesCategoryProducts;";
                                            DB.CreateCommand(sql, tran21);
                                            deleted = await DB.ExecuteNonQuery() >= 0;
                                            if (deleted)
                                            {
                                                // LinkIDs are generated locally, counting from 1 in
                                                // list order on every sync, so three sales products
                                                // get 1, 2 and 3 whatever values they had before;
                                                // reuse is possible because the table was just
                                                // emptied.
                                                int linkID = 1;
                                                foreach (ProductSyncModel pdt in mData.Products.SalesProducts)
                                                {
                                                    // Here the break check comes before the SQL text is
                                                    // set, but it works the same way as in the other
                                                    // loops.
                                                    if (!deleted) { break; }

                                                    sql = "INSERT INTO SxSalesCategoryProducts(LinkID, ProductID, Name, Description, SalesProductTypeID, SalesSubCategoryID) " +
                                                                            "VALUES (@LinkID, @ProductID, @Name, @Description, @SalesProductTypeID, @SalesSubCategoryID);";
                                                    DB.CreateCommand(sql, tran21);
                                                    DB.AddParameter("@LinkID", System.Data.DbType.Int32, linkID++, System.Data.ParameterDirection.Input);
                                                    DB.AddParameter("@ProductID", System.Data.DbType.Int32, pdt.ProductID, System.Data.ParameterDirection.Input);
                                                    DB.AddParameter("@Name", System.Data.DbType.String, pdt.Name, System.Data.ParameterDirection.Input);
                                                    DB.AddParameter("@Description", System.Data.DbType.String, pdt.Description, System.Data.ParameterDirection.Input);
                                                    // The model's ProductTypeID and SubCategoryID fill
                                                    // SalesProductTypeID and SalesSubCategoryID.
                                                    DB.AddParameter("@SalesProductTypeID", System.Data.DbType.Int32, pdt.ProductTypeID, System.Data.ParameterDirection.Input);
                                                    DB.AddParameter("@SalesSubCategoryID", System.Data.DbType.Int32, pdt.SubCategoryID, System.Data.ParameterDirection.Input);

                                                    deleted = await DB.ExecuteNonQuery() > 0;
                                                }
                                            }
                                        }
                                    }

                                    // If both inner lists are empty, nothing is deleted or
                                    // inserted, and the unused transaction is committed, returning
                                    // true.
                                    if (deleted) { tran21.Commit(); } else { tran21.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran21 != null) { tran21.Rollback(); }
                                writeLog($"Error updating products:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Accounts are written with thirteen columns, four of them from a nested
                        // staff account object.
                        case SyncDataTypes.Accounts:
                            System.Data.Common.DbTransaction tran22 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran22 = await DB.BeginTransaction();

                                    // Clearing the account table removes every local account
                                    // before the new list is written.
                                    string sql = "DELETE FROM SdAccounts;";
                                    DB.CreateCommand(sql, tran22);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        // Each account must carry a non-null StaffPosAccount;
                                        // otherwise reading its fields throws and the case rolls
                                        // back.
                                        foreach (var act in mData.Accounts)
                                        {
                                            sql = "INSERT INTO SdAccounts(AccountID, AccountTypeID, Name, Taxed, IsActive, DepositRequired, ExcludeGratuities, BlockPos, IsDebtor, PosAccIsActive, PosAccRateNameID, PosAccUseCostPrice, PosAccPercIncrement) " +
                                                "VALUES (@AccountID, @AccountTypeID, @Name, @Taxed, @IsActive, @DepositRequired, @ExcludeGratuities, @BlockPos, @IsDebtor, @PosAccIsActive, @PosAccRateNameID, @PosAccUseCostPrice, @PosAccPercIncrement);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran22);
                                            DB.AddParameter("@AccountID", System.Data.DbType.Int32, act.AccountID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@AccountTypeID", System.Data.DbType.Int32, act.AccountTypeID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, act.Name, System.Data.ParameterDirection.Input);
                                            // Taxed, IsActive and ExcludeGratuities are bound as
                                            // Int32, while BlockPos and IsDebtor are bound as
                                            // Boolean.
                                            DB.AddParameter("@Taxed", System.Data.DbType.Int32, act.Taxed, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Int32, act.IsActive, System.Data.ParameterDirection.Input);
                                            // The DepositRequired column receives the model's
                                            // DepositPercentage.
                                            DB.AddParameter("@DepositRequired", System.Data.DbType.Int32, act.DepositPercentage, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ExcludeGratuities", System.Data.DbType.Int32, act.ExcludeGratuities, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@BlockPos", System.Data.DbType.Boolean, act.BlockPos, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsDebtor", System.Data.DbType.Boolean, act.IsDebtor, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@PosAccIsActive", System.Data.DbType.Boolean, act.StaffPosAccount.IsActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@PosAccRateNameID", System.Data.DbType.Int32, act.StaffPosAccount.RateNameID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@PosAccUseCostPrice", System.Data.DbType.Boolean, act.StaffPosAccount.UseCostPrice, System.Data.ParameterDirection.Input);
                                            // The staff account percentage is bound with
                                            // DbType.Currency.
                                            DB.AddParameter("@PosAccPercIncrement", System.Data.DbType.Currency, act.StaffPosAccount.Percentage, System.Data.ParameterDirection.Input);

                                            // An account insert that reports no row rolls back the
                                            // whole account table.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran22.Commit(); } else { tran22.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran22 != null) { tran22.Rollback(); }
                                writeLog($"Error updating accounts:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Rate names are written with seventeen columns each, two of them
                        // flattened ID lists.
                        case SyncDataTypes.Rates:
                            System.Data.Common.DbTransaction tran23 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran23 = await DB.BeginTransaction();

                                    // The rate name table is cleared in full.
                                    string sql = "DELETE FROM SdlRateNames;";
                                    DB.CreateCommand(sql, tran23);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SdhRateNameModel r in mData.Rates)
                                        {
                                            sql = "INSERT INTO SdlRateNames(RateNameID, VenueID, IsActive, IsPackage, IsInternet, HasChanged, IsMonthRate, Name, Description, WebGUIDno, ConfOnlyRate, PackageDetails, LinkedRateID, LinkedWithRuleID, IsChargeMonthlyRate, ProductIDs, ProductTypeIDs) " +
                                                "VALUES (@RateNameID, @VenueID, @IsActive, @IsPackage, @IsInternet, @HasChanged, @IsMonthRate, @Name, @Description, @WebGUIDno, @ConfOnlyRate, @PackageDetails, @LinkedRateID, @LinkedWithRuleID, @IsChargeMonthlyRate, @ProductIDs, @ProductTypeIDs);";

                                            if (!deleted) { break; }

                                            // prod ids and prod type ids
                                            string pIDs = "";
                                            // ProductIDs and ProductTypeIDs become comma-and-space
                                            // text, so 101 and 102 give "101, 102" and empty lists
                                            // give "". Both lists are read without null checks, so
                                            // a null list throws and rolls back the whole rate
                                            // set.
                                            if (r.ProductIDs.Count > 0)
                                            {
                                                pIDs = String.Join(", ", r.ProductIDs);
                                            }
                                            string ptIDs = "";
                                            if (r.ProductTypeIDs.Count > 0)
                                            {
                                                ptIDs = String.Join(", ", r.ProductTypeIDs);
                                            }


                                            DB.CreateCommand(sql, tran23);
                                            DB.AddParameter("@RateNameID", System.Data.DbType.Int32, r.RateNameID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@VenueID", System.Data.DbType.Int32, r.VenueID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, r.IsActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsPackage", System.Data.DbType.Boolean, r.IsPackage, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsInternet", System.Data.DbType.Boolean, r.IsInternet, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@HasChanged", System.Data.DbType.Boolean, r.HasChanged, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsMonthRate", System.Data.DbType.Boolean, r.IsMonthRate, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, r.Name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Description", System.Data.DbType.String, r.Description, System.Data.ParameterDirection.Input);
                                            // WebGUID fills the WebGUIDno column.
                                            DB.AddParameter("@WebGUIDno", System.Data.DbType.String, r.WebGUID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ConfOnlyRate", System.Data.DbType.Boolean, r.ConfOnlyRate, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@PackageDetails", System.Data.DbType.String, r.PackageDetails, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@LinkedRateID", System.Data.DbType.Int32, r.LinkedRateID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@LinkedWithRuleID", System.Data.DbType.Int32, r.LinkedWithRuleID, System.Data.ParameterDirection.Input);
                                            // IsChargeMonthlyRate is bound as Int32 while the
                                            // other flags are bound as Boolean.
                                            DB.AddParameter("@IsChargeMonthlyRate", System.Data.DbType.Int32, r.IsChargeMonthlyRate, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ProductIDs", System.Data.DbType.String, pIDs, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ProductTypeIDs", System.Data.DbType.String, ptIDs, System.Data.ParameterDirection.Input);

                                            // One row per rate name; a failure restores the
                                            // previous rate names.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran23.Commit(); } else { tran23.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran23 != null) { tran23.Rollback(); }
                                writeLog($"Error updating rates:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // The venue is a single row, so there is no loop in this case.
                        case SyncDataTypes.Venue:
                            System.Data.Common.DbTransaction tran24 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran24 = await DB.BeginTransaction();

                                    // Every venue row is removed, so after commit the table holds
                                    // only the downloaded venue.
                                    string sql = "DELETE FROM SdVenues;";
                                    DB.CreateCommand(sql, tran24);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        // One insert with twenty-five columns.
                                        sql = "INSERT INTO SdVenues(Name, VenueID, PromptReason, AllocateSupervisorPaymentsToWaiter, CurrencySymbol, RateNameID, Child1Text, Child2Text, Child3Text, AutoInvPostedDebtorsFromPOS, Scale_EAN_Code, ExpiryValue, RemotePOSHostedURL, RemotePOSHostedVenueID, POSRemoteResPostCasualSales, NightsBridgeBBID, EnforceInHouseTablePosting, IsHybridDB, CompanyRegNo, VATRegNo, TelBusiness, EmailManager, WebSite, InvoiceHeader, ProFormaHeader) " +
                                            "VALUES (@Name, @VenueID, @PromptReason, @AllocateSupervisorPaymentsToWaiter, @CurrencySymbol, @RateNameID, @Child1Text, @Child2Text, @Child3Text, @AutoInvPostedDebtorsFromPOS, @Scale_EAN_Code, @ExpiryValue, @RemotePOSHostedURL, @RemotePOSHostedVenueID, @POSRemoteResPostCasualSales, @NightsBridgeBBID, @EnforceInHouseTablePosting, @IsHybridDB, @CompanyRegNo, @VATRegNo, @TelBusiness, @EmailManager, @WebSite, @InvoiceHeader, @ProFormaHeader);";

                                        DB.CreateCommand(sql, tran24);
                                        DB.AddParameter("@Name", System.Data.DbType.String, mData.Venue.Name, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@VenueID", System.Data.DbType.Int32, mData.Venue.VenueID, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@PromptReason", System.Data.DbType.Boolean, mData.Venue.PromptReason, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@AllocateSupervisorPaymentsToWaiter", System.Data.DbType.Boolean, mData.Venue.AllocateSupervisorPaymentsToWaiter, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@CurrencySymbol", System.Data.DbType.String, mData.Venue.CurrencySymbol, System.Data.ParameterDirection.Input);
                                        // DefaultRateNameID fills the RateNameID column.
                                        DB.AddParameter("@RateNameID", System.Data.DbType.Int32, mData.Venue.DefaultRateNameID, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@Child1Text", System.Data.DbType.String, mData.Venue.Child1Text, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@Child2Text", System.Data.DbType.String, mData.Venue.Child2Text, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@Child3Text", System.Data.DbType.String, mData.Venue.Child3Text, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@AutoInvPostedDebtorsFromPOS", System.Data.DbType.Boolean, mData.Venue.AutoInvPostedDebtorsFromPOS, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@Scale_EAN_Code", System.Data.DbType.Int32, mData.Venue.ScaleEANCode, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ExpiryValue", System.Data.DbType.String, mData.Venue.ExpiryValue, System.Data.ParameterDirection.Input);
                                        // The three remote-hosting columns come from the nested
                                        // POSRemoteRes object, which must be non-null or the case
                                        // throws and rolls back.
                                        DB.AddParameter("@RemotePOSHostedURL", System.Data.DbType.String, mData.Venue.POSRemoteRes.RemotePOSHostedURL, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@RemotePOSHostedVenueID", System.Data.DbType.Int32, mData.Venue.POSRemoteRes.RemotePOSHostedVenueID, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@POSRemoteResPostCasualSales", System.Data.DbType.Boolean, mData.Venue.POSRemoteRes.PostCasualSales, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@NightsBridgeBBID", System.Data.DbType.Boolean, mData.Venue.NightsBridgeBBID, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@EnforceInHouseTablePosting", System.Data.DbType.Boolean, mData.Venue.EnforceInHouseTablePosting, System.Data.ParameterDirection.Input);
                                        // IsHybridDB is written as true whatever the downloaded
                                        // model contains.
                                        DB.AddParameter("@IsHybridDB", System.Data.DbType.Boolean, true, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@CompanyRegNo", System.Data.DbType.String, mData.Venue.CompanyRegNo, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@VATRegNo", System.Data.DbType.String, mData.Venue.VATRegNo, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@TelBusiness", System.Data.DbType.String, mData.Venue.TelBusiness, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@EmailManager", System.Data.DbType.String, mData.Venue.EmailManager, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@WebSite", System.Data.DbType.String, mData.Venue.WebSite, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@InvoiceHeader", System.Data.DbType.String, mData.Venue.InvoiceHeader, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ProFormaHeader", System.Data.DbType.String, mData.Venue.ProFormaHeader, System.Data.ParameterDirection.Input);

                                        // The single insert must report a row for the commit;
                                        // otherwise the old venue row is restored.
                                        deleted = await DB.ExecuteNonQuery() > 0;
                                    }

                                    if (deleted) { tran24.Commit(); } else { tran24.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {

                                // A failure restores the previous venue row and reports false.
                                if (tran24 != null) { tran24.Rollback(); }
                                writeLog($"Error updating venue:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Deliveries are replaced as a whole set, five columns each.
                        case SyncDataTypes.Deliveries:
                            System.Data.Common.DbTransaction tran25 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran25 = await DB.BeginTransaction();

                                    // Clears every stored delivery before the downloaded ones are
                                    // written.
                                    string sql = "DELETE FROM SdPosDeliveries;";
                                    DB.CreateCommand(sql, tran25);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (PosDeliveryModel pd in mData.Deliveries)
                                        {
                                            sql = "INSERT INTO SdPosDeliveries(DeliveryID, PosTabID, ContactID, DateCreated, SpecialRequirements) " +
                                                "VALUES (@DeliveryID, @PosTabID, @ContactID, @DateCreated, @SpecialRequirements);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran25);
                                            DB.AddParameter("@DeliveryID", System.Data.DbType.Int32, pd.DeliveryID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@PosTabID", System.Data.DbType.Int32, pd.PosTabID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ContactID", System.Data.DbType.Int32, pd.ContactID, System.Data.ParameterDirection.Input);
                                            // DateCreated is bound as DateTime; the other four
                                            // values are integers and text.
                                            DB.AddParameter("@DateCreated", System.Data.DbType.DateTime, pd.DateCreated, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@SpecialRequirements", System.Data.DbType.String, pd.SpecialRequirements, System.Data.ParameterDirection.Input);

                                            // A delivery insert that reports no row rolls back the
                                            // whole delivery table.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran25.Commit(); } else { tran25.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran25 != null) { tran25.Rollback(); }
                                writeLog($"Error updating deliveries:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Expense types are written with thirteen columns each, including a group
                        // of ESD fields.
                        case SyncDataTypes.ExpenseTypes:
                            System.Data.Common.DbTransaction tran26 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran26 = await DB.BeginTransaction();

                                    // The expense type table is cleared in full.
                                    string sql = "DELETE FROM SdlExpenseTypes;";
                                    DB.CreateCommand(sql, tran26);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SdlExpenseTypeModel et in mData.ExpenseTypes)
                                        {
                                            sql = "INSERT INTO SdlExpenseTypes(ExpenseTypeID, Name, Description, IsTaxable, ShowRefund, IsCredit, IsActive, TaxID, ESDGoodsCode, ESDISService, ESDCategoryCode, ESDMeasureUnit, ESDName) " +
                                                "VALUES (@ExpenseTypeID, @Name, @Description, @IsTaxable, @ShowRefund, @IsCredit, @IsActive, @TaxID, @ESDGoodsCode, @ESDISService, @ESDCategoryCode, @ESDMeasureUnit, @ESDName);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran26);
                                            DB.AddParameter("@ExpenseTypeID", System.Data.DbType.Int32, et.ExpenseTypeID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, et.Name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Description", System.Data.DbType.String, et.Description, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsTaxable", System.Data.DbType.Boolean, et.IsTaxable, System.Data.ParameterDirection.Input);
                                            // The model's ShowAsRefund fills the ShowRefund
                                            // column.
                                            DB.AddParameter("@ShowRefund", System.Data.DbType.Boolean, et.ShowAsRefund, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsCredit", System.Data.DbType.Boolean, et.IsCredit, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, et.IsActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TaxID", System.Data.DbType.Int32, et.TaxID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ESDGoodsCode", System.Data.DbType.String, et.ESDGoodsCode, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ESDISService", System.Data.DbType.Boolean, et.ESDIsService, System.Data.ParameterDirection.Input);
                                            // A null or empty ESD category code is stored as "";
                                            // the other ESD fields pass through unchanged.
                                            DB.AddParameter("@ESDCategoryCode", System.Data.DbType.String, !string.IsNullOrEmpty(et.ESDCategoryCode) ? et.ESDCategoryCode : "", System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ESDMeasureUnit", System.Data.DbType.String, et.ESDMeasureUnit, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ESDName", System.Data.DbType.String, et.ESDName, System.Data.ParameterDirection.Input);

                                            // One row per expense type; a failure restores the
                                            // previous set.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran26.Commit(); } else { tran26.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran26 != null) { tran26.Rollback(); }
                                writeLog($"Error updating Expense Types:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Tax levies are link rows pairing a tax with a levy, keeping the server's
                        // LinkID.
                        case SyncDataTypes.TaxLevies:
                            System.Data.Common.DbTransaction tran27 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran27 = await DB.BeginTransaction();

                                    // The whole link table is cleared before the pairs are
                                    // written.
                                    string sql = "DELETE FROM SxLevyTax;";
                                    DB.CreateCommand(sql, tran27);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (TaxLevyInfo et in mData.TaxLevies)
                                        {
                                            sql = "INSERT INTO SxLevyTax(LinkID, TaxID, LevyID) " +
                                                "VALUES (@LinkID, @TaxID, @LevyID);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran27);
                                            DB.AddParameter("@LinkID", System.Data.DbType.Int32, et.LinkID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TaxID", System.Data.DbType.Int32, et.TaxID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@LevyID", System.Data.DbType.Int32, et.LevyID, System.Data.ParameterDirection.Input);

                                            // A link insert that reports no row rolls back every
                                            // pair.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran27.Commit(); } else { tran27.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran27 != null) { tran27.Rollback(); }
                                writeLog($"Error updating tax Levies:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Product type taxes link product types to taxes, with a main-category
                        // flag.
                        case SyncDataTypes.ProductTypeTaxes:
                            System.Data.Common.DbTransaction tran28 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran28 = await DB.BeginTransaction();

                                    // The whole link table is cleared first.
                                    string sql = "DELETE FROM SxProductTypeTax;";
                                    DB.CreateCommand(sql, tran28);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (ProductTypeTaxInfo et in mData.ProductTypeTaxes)
                                        {
                                            sql = "INSERT INTO SxProductTypeTax(LinkID, ProductTypeID, TaxID, IsMainCategory) " +
                                                "VALUES (@LinkID, @ProductTypeID, @TaxID, @IsMainCategory);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran28);
                                            DB.AddParameter("@LinkID", System.Data.DbType.Int32, et.LinkID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ProductTypeID", System.Data.DbType.Int32, et.ProductTypeID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TaxID", System.Data.DbType.Int32, et.TaxID, System.Data.ParameterDirection.Input);
                                            // IsMainCategory is bound as Boolean; LinkID,
                                            // ProductTypeID and TaxID come from the server as they
                                            // are.
                                            DB.AddParameter("@IsMainCategory", System.Data.DbType.Boolean, et.IsMainCategory, System.Data.ParameterDirection.Input);

                                            // One row per link; a failure restores the previous
                                            // links.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran28.Commit(); } else { tran28.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran28 != null) { tran28.Rollback(); }
                                writeLog($"Error updating product type taxes:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Revenue centres are read from PosRevenueStruct values and stored in
                        // SdlPOSRevenueCentres.
                        case SyncDataTypes.POSRevenueCenters:
                            System.Data.Common.DbTransaction tran29 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran29 = await DB.BeginTransaction();

                                    // Clears every revenue centre before writing.
                                    string sql = "DELETE FROM SdlPOSRevenueCentres;";
                                    DB.CreateCommand(sql, tran29);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (PosRevenueStruct et in mData.POSRevenueCenters)
                                        {
                                            sql = "INSERT INTO SdlPOSRevenueCentres(POSRevenueID, Name, IsActive, Accomodation, Conference, POS) " +
                                                "VALUES (@POSRevenueID, @Name, @IsActive, @Accomodation, @Conference, @POS);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran29);
                                            DB.AddParameter("@POSRevenueID", System.Data.DbType.Int32, et.PosRevenueID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, et.Name, System.Data.ParameterDirection.Input);
                                            // The flags IsActive, Accomodation, Conference and POS
                                            // are bound as Boolean, with the column names spelled
                                            // as in the table.
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, et.IsActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Accomodation", System.Data.DbType.Boolean, et.Accomodation, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Conference", System.Data.DbType.Boolean, et.Conference, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@POS", System.Data.DbType.Boolean, et.POS, System.Data.ParameterDirection.Input);

                                            // A revenue centre insert that reports no row rolls
                                            // back the set.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran29.Commit(); } else { tran29.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran29 != null) { tran29.Rollback(); }
                                writeLog($"Error updating product type taxes:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Levies are copied from LevyInfo, whose m-prefixed fields are read
                        // directly.
                        case SyncDataTypes.Levies:
                            System.Data.Common.DbTransaction tran30 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran30 = await DB.BeginTransaction();

                                    // Clears every levy, for every venue, before writing.
                                    string sql = "DELETE FROM SdlLevies;";
                                    DB.CreateCommand(sql, tran30);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (LevyInfo et in mData.Levies)
                                        {
                                            sql = "INSERT INTO SdlLevies(LevyID, VenueID, Name, Description, Amount, AmountType, AccomOnly, IsActive, ESDTaxCategoryCode) " +
                                                "VALUES (@LevyID, @VenueID, @Name, @Description, @Amount, @AmountType, @AccomOnly, @IsActive, @ESDTaxCategoryCode);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran30);
                                            DB.AddParameter("@LevyID", System.Data.DbType.Int32, et.mLevyID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@VenueID", System.Data.DbType.Int32, et.mVenueID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, et.mName, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Description", System.Data.DbType.String, et.mDescription, System.Data.ParameterDirection.Input);
                                            // Amount is bound as Double.
                                            DB.AddParameter("@Amount", System.Data.DbType.Double, et.mAmount, System.Data.ParameterDirection.Input);
                                            // The amount type enum is cast to int and passed
                                            // through DBUtils.SQLSetIdStr before being bound as
                                            // Int32, the same treatment that AuthApps gets for
                                            // users.
                                            DB.AddParameter("@AmountType", System.Data.DbType.Int32, DBUtils.SQLSetIdStr((int)et.mAmountType), System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@AccomOnly", System.Data.DbType.Boolean, et.mAccomOnly, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, et.mIsActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ESDTaxCategoryCode", System.Data.DbType.String, et.mESDTaxCategoryCode, System.Data.ParameterDirection.Input);

                                            // One row per levy; a failure restores the previous
                                            // levies.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran30.Commit(); } else { tran30.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran30 != null) { tran30.Rollback(); }
                                writeLog($"Error updating levies:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Rate name levies link rate names to levies, along with a levy rate type.
                        case SyncDataTypes.RateNameLevies:
                            System.Data.Common.DbTransaction tran31 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran31 = await DB.BeginTransaction();

                                    // The whole link table is cleared first.
                                    string sql = "DELETE FROM SxRateNameLevy;";
                                    DB.CreateCommand(sql, tran31);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (RateNameLevyInfo et in mData.RateNameLevies)
                                        {
                                            sql = "INSERT INTO SxRateNameLevy (LinkID, RateNameID, LevyID, LevyRateType) " +
                                                "VALUES (@LinkID, @RateNameID, @LevyID, @LevyRateType);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran31);
                                            DB.AddParameter("@LinkID", System.Data.DbType.Int32, et.LinkID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@RateNameID", System.Data.DbType.Int32, et.RateNameID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@LevyID", System.Data.DbType.Int32, et.LevyID, System.Data.ParameterDirection.Input);
                                            // LevyRateType is bound as Int32, like the three IDs.
                                            DB.AddParameter("@LevyRateType", System.Data.DbType.Int32, et.LevyRateType, System.Data.ParameterDirection.Input);

                                            // One row per link; a zero count rolls back every
                                            // link.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran31.Commit(); } else { tran31.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran31 != null) { tran31.Rollback(); }
                                writeLog($"Error updating rate name levies:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Interfaces is a single settings row, so there is no loop in this case.
                        case SyncDataTypes.Interfaces:
                            System.Data.Common.DbTransaction tran32 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran32 = await DB.BeginTransaction();

                                    string sql = "DELETE FROM SdlInterfaces;";
                                    DB.CreateCommand(sql, tran32);
                                    // The raw count is kept: the delete's count decides whether to
                                    // insert, and then the insert's count replaces it and alone
                                    // decides the commit.
                                    int result = await DB.ExecuteNonQuery();
                                    if (result >= 0)
                                    {
                                        // One row of sixteen columns covering the CRS settings,
                                        // the ESD device settings and a third-party server.
                                        sql = "INSERT INTO SdlInterfaces(VenueID, EstID, CRSSync, CRSAddress, CRSTimerSpeed, ESDActive, ESDDeviceID, ESDHostName, ESDPort, ESDPosSerialNumber, ESDPosVendor, ESDStartDate, ESDTerminalID, ESDPortName, ThirdPartyServer, ESDCurrency) " +
                                            "VALUES (@VenueID, @EstID, @CRSSync, @CRSAddress, @CRSTimerSpeed, @ESDActive, @ESDDeviceID, @ESDHostName, @ESDPort, @ESDPosSerialNumber, @ESDPosVendor, @ESDStartDate, @ESDTerminalID, @ESDPortName, @ThirdPartyServer, @ESDCurrency);";

                                        DB.CreateCommand(sql, tran32);
                                        DB.AddParameter("@VenueID", System.Data.DbType.Int32, mData.Interfaces.VenueID, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@EstID", System.Data.DbType.Int32, mData.Interfaces.EstID, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@CRSSync", System.Data.DbType.Boolean, mData.Interfaces.CRSSync, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@CRSAddress", System.Data.DbType.String, mData.Interfaces.CRSAddress, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@CRSTimerSpeed", System.Data.DbType.Int32, mData.Interfaces.CRSTimerSpeed, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ESDActive", System.Data.DbType.Boolean, mData.Interfaces.ESDActive, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ESDDeviceID", System.Data.DbType.Int32, mData.Interfaces.ESDDeviceID, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ESDHostName", System.Data.DbType.String, mData.Interfaces.ESDHostName, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ESDPort", System.Data.DbType.Int32, mData.Interfaces.ESDPort, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ESDPosSerialNumber", System.Data.DbType.String, mData.Interfaces.ESDPosSerialNumber, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ESDPosVendor", System.Data.DbType.String, mData.Interfaces.ESDPosVendor, System.Data.ParameterDirection.Input);
                                        // ESDStartDate is the only DateTime value here.
                                        DB.AddParameter("@ESDStartDate", System.Data.DbType.DateTime, mData.Interfaces.ESDStartDate, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ESDTerminalID", System.Data.DbType.String, mData.Interfaces.ESDTerminalID, System.Data.ParameterDirection.Input);
                                        // Port name and currency go through DBUtils.SQLStringPar
                                        // with true before binding; the other strings are bound
                                        // unchanged.
                                        DB.AddParameter("@ESDPortName", System.Data.DbType.String, DBUtils.SQLStringPar(mData.Interfaces.ESDPortName, true), System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ThirdPartyServer", System.Data.DbType.String, mData.Interfaces.ThirdPartyServer, System.Data.ParameterDirection.Input);
                                        DB.AddParameter("@ESDCurrency", System.Data.DbType.String, DBUtils.SQLStringPar(mData.Interfaces.ESDCurrency, true), System.Data.ParameterDirection.Input);

                                        result = await DB.ExecuteNonQuery();
                                    }

                                    // A delete that reports 0 still leads to the insert. If the
                                    // insert affects no row, result is 0 and the transaction rolls
                                    // back; a negative delete count skips the insert and also
                                    // rolls back.
                                    if (result > 0) { tran32.Commit(); } else { tran32.Rollback(); }
                                    return result > 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran32 != null) { tran32.Rollback(); }
                                writeLog($"Error updating interfaces:", LordaliaLogType.CashupData, ex);
                                return false;
                            }

                        // Product types are written with thirteen columns, two of them flattened
                        // lists.
                        case SyncDataTypes.ProductTypes:
                            System.Data.Common.DbTransaction tran33 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran33 = await DB.BeginTransaction();

                                    // Clears every product type before writing.
                                    string sql = "DELETE FROM SdlProductTypes;";
                                    DB.CreateCommand(sql, tran33);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (SdhProductTypeModel spt in mData.ProductTypes)
                                        {
                                            sql = "INSERT INTO SdlProductTypes (ProductTypeID, ProductTypeType, VenueID, IsActive, Printer, Name, Description, BlockPOS, DateCreated, SalesDepartments, StorageAreas, IsMiniBar, IsReturnedCategory) " +
                                                "VALUES (@ProductTypeID, @ProductTypeType, @VenueID, @IsActive, @Printer, @Name, @Description, @BlockPOS, @DateCreated, @SalesDepartments, @StorageAreas, @IsMiniBar, @IsReturnedCategory);";

                                            if (!deleted) { break; }

                                            string sDs = "";
                                            // Sales departments and storage areas become
                                            // comma-and-space text, so 1 and 3 give "1, 3"; both
                                            // lists are read without null checks, so a null list
                                            // throws and rolls back.
                                            if (spt.SalesDepartments.Count > 0)
                                            {
                                                sDs = String.Join(", ", spt.SalesDepartments);
                                            }
                                            string sAs = "";
                                            if (spt.StorageAreas.Count > 0)
                                            {
                                                sAs = String.Join(", ", spt.StorageAreas);
                                            }

                                            DB.CreateCommand(sql, tran33);
                                            DB.AddParameter("@ProductTypeID", System.Data.DbType.Int32, spt.ProductTypeID, System.Data.ParameterDirection.Input);
                                            // The ProductTypeType enum is cast to int and passed
                                            // through DBUtils.SQLSetIdStr before being bound as
                                            // Int32.
                                            DB.AddParameter("@ProductTypeType", System.Data.DbType.Int32, DBUtils.SQLSetIdStr((int)spt.ProductTypeType), System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@VenueID", System.Data.DbType.Int32, spt.VenueID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, spt.IsActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Printer", System.Data.DbType.String, spt.Printer, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Name", System.Data.DbType.String, spt.Name, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Description", System.Data.DbType.String, spt.Description, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@BlockPOS", System.Data.DbType.Boolean, spt.BlockPOS, System.Data.ParameterDirection.Input);
                                            // DateCreated is bound as DateTime.
                                            DB.AddParameter("@DateCreated", System.Data.DbType.DateTime, spt.DateCreated, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@SalesDepartments", System.Data.DbType.String, sDs, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@StorageAreas", System.Data.DbType.String, sAs, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsMiniBar", System.Data.DbType.Boolean, spt.IsMiniBar, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsReturnedCategory", System.Data.DbType.Boolean, spt.IsReturnedCategory, System.Data.ParameterDirection.Input);

                                            // One row per product type; a failure restores the
                                            // previous set.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran33.Commit(); } else { tran33.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran33 != null) { tran33.Rollback(); }
                                writeLog($"Error updating product types:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Product rates are stored in the month rates table.
                        case SyncDataTypes.ProductRates:
                            System.Data.Common.DbTransaction tran34 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran34 = await DB.BeginTransaction();

                                    // Clears every stored month rate before writing.
                                    string sql = "DELETE FROM SdMonthRates;";
                                    DB.CreateCommand(sql, tran34);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (POSProductRateModel pt in mData.ProductRates)
                                        {
                                            // ProductTypeID is written as a literal NULL, so only
                                            // ProductID links each rate; there are thirty columns
                                            // and twenty-nine parameters.
                                            sql = "INSERT INTO SdMonthRates (MonthRateID, ProductID, ProductTypeID, VenueID, MonthVal, YearVal, RateType, RateNameID, IsActive, IsPackage, Adult1, Adult2, Adult3, Adult4, Adult5, Adult6, Adult7, Adult8, Adult9p, Child1, Child2, Child3, Unit, Adultpp, Child1pp, Child2pp, Child3pp, Quantity, InvoiceDescription, ChargeExtrasOn) " +
                                                "VALUES (@MonthRateID, @ProductID, NULL, @VenueID, @MonthVal, @YearVal, @RateType, @RateNameID, @IsActive, @IsPackage, @Adult1, @Adult2, @Adult3, @Adult4, @Adult5, @Adult6, @Adult7, @Adult8, @Adult9p, @Child1, @Child2, @Child3, @Unit, @Adultpp, @Child1pp, @Child2pp, @Child3pp, @Quantity, @InvoiceDescription, @ChargeExtrasOn);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran34);
                                            DB.AddParameter("@MonthRateID", System.Data.DbType.Int32, pt.MonthRateID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ProductID", System.Data.DbType.Int32, pt.ProductID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@VenueID", System.Data.DbType.Int32, pt.VenueID, System.Data.ParameterDirection.Input);
                                            // MonthVal and YearVal are bound as Int32.
                                            DB.AddParameter("@MonthVal", System.Data.DbType.Int32, pt.MonthVal, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@YearVal", System.Data.DbType.Int32, pt.YearVal, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@RateType", System.Data.DbType.Int32, pt.RateType, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@RateNameID", System.Data.DbType.Int32, pt.RateNameID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsActive", System.Data.DbType.Boolean, pt.IsActive, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@IsPackage", System.Data.DbType.Int32, pt.IsPackage, System.Data.ParameterDirection.Input);
                                            // The Adult, Child, Unit, per-person and Quantity
                                            // fields are all bound as strings.
                                            DB.AddParameter("@Adult1", System.Data.DbType.String, pt.Adult1, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Adult2", System.Data.DbType.String, pt.Adult2, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Adult3", System.Data.DbType.String, pt.Adult3, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Adult4", System.Data.DbType.String, pt.Adult4, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Adult5", System.Data.DbType.String, pt.Adult5, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Adult6", System.Data.DbType.String, pt.Adult6, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Adult7", System.Data.DbType.String, pt.Adult7, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Adult8", System.Data.DbType.String, pt.Adult8, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Adult9p", System.Data.DbType.String, pt.Adult9p, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Child1", System.Data.DbType.String, pt.Child1, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Child2", System.Data.DbType.String, pt.Child2, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Child3", System.Data.DbType.String, pt.Child3, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Unit", System.Data.DbType.String, pt.Unit, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Adultpp", System.Data.DbType.String, pt.Adultpp, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Child1pp", System.Data.DbType.String, pt.Child1pp, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Child2pp", System.Data.DbType.String, pt.Child2pp, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Child3pp", System.Data.DbType.String, pt.Child3pp, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@Quantity", System.Data.DbType.String, pt.Quantity, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@InvoiceDescription", System.Data.DbType.String, pt.InvoiceDescription, System.Data.ParameterDirection.Input);
                                            // The model's ChargeOnExtra fills the ChargeExtrasOn
                                            // column.
                                            DB.AddParameter("@ChargeExtrasOn", System.Data.DbType.Int32, pt.ChargeOnExtra, System.Data.ParameterDirection.Input);

                                            // One row per product rate; a zero count rolls back
                                            // the whole rate set.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran34.Commit(); } else { tran34.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran34 != null) { tran34.Rollback(); }
                                writeLog($"Error updating rates:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // User app securities link users to app security IDs.
                        case SyncDataTypes.UserSecurities:
                            System.Data.Common.DbTransaction tran35 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran35 = await DB.BeginTransaction();

                                    // Clears every security link for all users before writing.
                                    string sql = "DELETE FROM SxUserAppSecurity;";
                                    DB.CreateCommand(sql, tran35);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (UserAppSecurityInfo app in mData.UserSecurities)
                                        {
                                            // The column is spelled AppSecuretyID in the table,
                                            // and the model's AppSecurityID fills it.
                                            sql = "INSERT INTO SxUserAppSecurity (LinkID, UserID, AppSecuretyID) " +
                                                "VALUES (@LinkID, @UserID, @AppSecuretyID);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran35);
                                            DB.AddParameter("@LinkID", System.Data.DbType.Int32, app.LinkID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@UserID", System.Data.DbType.Int32, app.UserID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@AppSecuretyID", System.Data.DbType.Int32, app.AppSecurityID, System.Data.ParameterDirection.Input);

                                            // One row per link; a failure restores the previous
                                            // links.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran35.Commit(); } else { tran35.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran35 != null) { tran35.Rollback(); }
                                writeLog($"Error updating user securities:", LordaliaLogType.CashupData, ex);
                                return false;
                            }


                        // Product display sequences store each product's position per terminal,
                        // category and sub-category.
                        case SyncDataTypes.ProductsSequences:
                            System.Data.Common.DbTransaction tran36 = null;
                            try
                            {
                                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                {
                                    tran36 = await DB.BeginTransaction();

                                    // Clears every product position before writing.
                                    string sql = "DELETE FROM SdlDisplaySequenceProduct;";
                                    DB.CreateCommand(sql, tran36);
                                    bool deleted = await DB.ExecuteNonQuery() >= 0;
                                    if (deleted)
                                    {
                                        foreach (ProductSequenceModel p in mData.ProductsSequences)
                                        {
                                            sql = "INSERT INTO SdlDisplaySequenceProduct (DisplaySequenceProductID, TerminalID, CategoryID, SubCategoryID, ProductID, DisplayIndex) " +
                                                "VALUES (@DisplaySequenceProductID, @TerminalID, @CategoryID, @SubCategoryID, @ProductID, @DisplayIndex);";

                                            if (!deleted) { break; }

                                            DB.CreateCommand(sql, tran36);
                                            // All six values are integers bound as Int32.
                                            DB.AddParameter("@DisplaySequenceProductID", System.Data.DbType.Int32, p.DisplaySequenceProductID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@TerminalID", System.Data.DbType.Int32, p.TerminalID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@CategoryID", System.Data.DbType.Int32, p.CategoryID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@SubCategoryID", System.Data.DbType.Int32, p.SubCategoryID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@ProductID", System.Data.DbType.Int32, p.ProductID, System.Data.ParameterDirection.Input);
                                            DB.AddParameter("@DisplayIndex", System.Data.DbType.Int32, p.DisplayIndex, System.Data.ParameterDirection.Input);

                                            // One row per position; a zero count rolls back the
                                            // whole ordering.
                                            deleted = await DB.ExecuteNonQuery() > 0;
                                        }
                                    }

                                    if (deleted) { tran36.Commit(); } else { tran36.Rollback(); }
                                    return deleted;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (tran36 != null) { tran36.Rollback(); }
                                writeLog($"Error updating products sequences:", LordaliaLogType.CashupData, ex);
                                return false;
                            }
                    }
                }
                catch (Exception ex)
                {
                    // Catches anything thrown outside a case's own try; since every case wraps its
                    // whole body, little reaches this handler.
                    writeLog("Error inserting sync down data:", LordaliaLogType.CashupData, ex);
                    return false;
                }

                // Reached only for a value that has no case in the switch.
                return false;
            }
        }

        #endregion

        #region SyncDownHosted - Online

        /// <summary>
        /// Class that handles syncing down data from the server. This is used for the online database during setup.
        /// </summary>
        public class SyncDownHosted
        {

            /// <summary>
            /// Gets the standalone data for pushing to online. 
            /// </summary>
            /// <returns></returns>
            public static async Task<SyncDownModel> FetchStandaloneData()
            {
                // Starts as an empty model so a successful run always returns an object; the catch
                // below replaces it with null.
                SyncDownModel data = new SyncDownModel();
                // One try covers starting, awaiting and reading every controller task, so a single
                // failure empties the whole result.
                try
                {
                    // Every controller read is started before any is awaited, so all thirty-six
                    // run concurrently; each controller is a new instance used only for this call.
                    var cashDenominationsTask = new CashDenominationsController().GetDataAsync();
                    var paymentTypesTask = new PaymentTypesController().GetDataAsync();
                    var payoutReasonsTask = new PayoutReasonsController().GetDataAsync();
                    var storageAreasTask = new StorageAreasController().GetDataAsync();
                    var taxesTask = new TaxesController().GetDataAsync();
                    var usersTask = new UsersController().GetDataAsync();
                    var preDefinedTablesTask = new PreDefinedTablesController().GetDataAsync();
                    var titlesTask = new TitlesController().GetDataAsync();
                    var reasonsTask = new ReasonsController().GetDataAsync();
                    // Tip user accounts are fetched and returned here, though SyncDownLocal has no
                    // section that writes them locally.
                    var tipUserAccountsTask = new TipUsersAccountsController().GetDataAsync();
                    var rateRulesTask = new RateRulesController().GetDataAsync();
                    var modRulesTask = new ModifiersRulesController().GetDataAsync();
                    var modifiersTask = new ModifiersController().GetDataAsync();
                    var devicesTask = new PaymentDevicesController().GetDataAsync();
                    var terminalsTask = new TerminalsController().GetDataAsync();
                    var countriesTask = new CountriesController().GetDataAsync();
                    // The three display-sequence readers are nested controller types inside
                    // DisplaySequencesController.
                    var categoriesSequenceTask = new DisplaySequencesController.CategorySequencesController().GetDataAsync();
                    var subCategoriesSequenceTask = new DisplaySequencesController.SubCategorySequencesController().GetDataAsync();
                    var categoriesTask = new CategoriesController().GetDataAsync();
                    var subCategoriesTask = new SubCategoriesController().GetDataAsync();
                    var productsTask = new ProductsController().GetDataAsync();
                    var accountTask = new AccountsController().GetDataAsync();
                    var rateTask = new RatesController().GetDataAsync();
                    var venueTask = new VenueController().GetDataAsync();
                    var deliveriesTask = new DeliveryController().GetDataAsync();
                    var expensesTask = new ExpenseTypesController().GetDataAsync();
                    var taxLeviesTask = new LevyTaxController().GetDataAsync();
                    var productTypeTaxesTask = new ProductTypeTaxController().GetDataAsync();
                    var revenueCentersTask = new POSRevenueCentersController().GetDataAsync();
                    var leviesTask = new LeviesController().GetDataAsync();
                    var rateNameLeviesTask = new RateNameLevyController().GetDataAsync();
                    var interfacesTask = new InterfaceController().GetDataAsync();
                    var productTypesTask = new ProductTypesController().GetDataAsync();
                    var prodRatesTask = new ProductRatesController().GetDataAsync();
                    var userSecuritiesTask = new AppSecuritiesController().GetDataAsync();
                    var productDisplayTask = new DisplaySequencesController.ProductSequencesController().GetDataAsync();


                    //await all tasks
                    await Task.WhenAll(cashDenominationsTask, paymentTypesTask, payoutReasonsTask, storageAreasTask, taxesTask,
                        usersTask, preDefinedTablesTask, titlesTask, reasonsTask, tipUserAccountsTask, rateRulesTask, modRulesTask,
                        modifiersTask, devicesTask, terminalsTask, countriesTask, categoriesSequenceTask, subCategoriesSequenceTask,
                        categoriesTask, subCategoriesTask, productsTask, accountTask, rateTask, venueTask, deliveriesTask, expensesTask, taxLeviesTask,
                        productTypeTaxesTask, revenueCentersTask, leviesTask, rateNameLeviesTask, interfacesTask, productTypesTask, prodRatesTask, userSecuritiesTask, productDisplayTask);

                    // Once WhenAll has completed, every task is finished and Result returns
                    // without blocking. If any read failed, WhenAll has already thrown into the
                    // catch, and none of these assignments run.
                    data.CashDenominations = cashDenominationsTask.Result;
                    data.PaymentTypes = paymentTypesTask.Result;
                    data.PayoutReasons = payoutReasonsTask.Result;
                    data.StorageAreas = storageAreasTask.Result;
                    data.Taxes = taxesTask.Result;
                    data.Users = usersTask.Result;
                    data.PreDefinedTables = preDefinedTablesTask.Result;
                    data.Titles = titlesTask.Result;
                    data.Reasons = reasonsTask.Result;
                    data.TipUserAccounts = tipUserAccountsTask.Result;
                    data.RateRules = rateRulesTask.Result;
                    data.ModifierRules = modRulesTask.Result;
                    data.Modifiers = modifiersTask.Result;
                    data.PaymentDevices = devicesTask.Result;
                    data.Terminals = terminalsTask.Result;
                    data.Countries = countriesTask.Result;
                    data.CategoriesSequences = categoriesSequenceTask.Result;
                    data.SubCategoriesSequences = subCategoriesSequenceTask.Result;
                    data.Categories = categoriesTask.Result;
                    data.SubCategories = subCategoriesTask.Result;
                    // The products result fills the container that SyncDownLocal later splits into
                    // its two inner lists.
                    data.Products = productsTask.Result;
                    data.Accounts = accountTask.Result;
                    data.Rates = rateTask.Result;
                    data.Venue = venueTask.Result;
                    data.Deliveries = deliveriesTask.Result;
                    data.ExpenseTypes = expensesTask.Result;
                    data.TaxLevies = taxLeviesTask.Result;
                    data.ProductTypeTaxes = productTypeTaxesTask.Result;
                    data.POSRevenueCenters = revenueCentersTask.Result;
                    data.Levies = leviesTask.Result;
                    data.RateNameLevies = rateNameLeviesTask.Result;
                    data.Interfaces = interfacesTask.Result;
                    data.ProductTypes = productTypesTask.Result;
                    data.ProductRates = prodRatesTask.Result;
                    data.UserSecurities = userSecuritiesTask.Result;
                    data.ProductsSequences = productDisplayTask.Result;
                }
                catch (Exception ex)
                {
                    // On any failure the caller gets null rather than a partly filled model, so
                    // callers must check for null before using the result.
                    writeLog("Error Getting Sync Down Data:", LordaliaLogType.CashupData, ex);
                    data = null;
                }

                // Returns either the fully filled model or null.
                return data;
            }
        }
        #endregion
    }
}
