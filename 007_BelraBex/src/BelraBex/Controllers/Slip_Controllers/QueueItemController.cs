/*
 * Stores print requests for point-of-sale slips as rows in the SlipQueue table and reads them
 * back. Save and ClaimAndSaveOrder both get their SQL from getSaveSQL and then bind values through
 * addSaveParameters. getSaveSQL must run first, because for a new item it assigns the QueueID that
 * is bound as @QueueID. Integer lists are stored as comma-separated text and the product and
 * order-item lists as JSON; Load reverses both encodings by column position. ClaimAndSaveOrder
 * marks a tab's unprinted transactions as printed and inserts the queue row inside one database
 * transaction, so either both are kept or neither is. Static helpers delete a row or record a
 * failure reason by QueueID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Mutable mirror of one SlipQueue row, where -1 marks an unset ID and an empty string an unset
    /// text value.
    /// </summary>
    public class QueueItemController
    {
        public int QueueID { get; set; } = -1;
        public SlipTypes SlipType { get; set; } = Infrastructure.Common.Enums.SlipTypes.None;
        public int PosTabID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public int POSTerminalID { get; set; } = -1;
        /// <summary>
        /// Set to the current date when the object is constructed, not when it is saved.
        /// </summary>
        public DateTime DateQueued { get; set; } = Methods.GetCurrentDate();
        /// <summary>
        /// Persisted as comma-joined text such as "4,9,12". Load sets this to null, not an empty
        /// list, when the stored text is empty.
        /// </summary>
        public List<int> TransactionIDs { get; set; } = new List<int>();
        public int CashupID { get; set; } = -1;
        public int ReservationID { get; set; } = -1;
        public string AccountName { get; set; } = string.Empty;
        public string RoomName { get; set; } = string.Empty;
        public bool PrintRaw { get; set; } = true;
        public int SupervisorID { get; set; } = -1;
        public bool ShowDeletedTables { get; set; } = false;
        public int InvoiceID { get; set; } = -1;
        public string FailureReason { get; set; } = string.Empty;
        public List<POSProductsPerPrinter> ProductsPerPrinterList { get; set; } = new List<POSProductsPerPrinter>();
        public List<PosTransactionListViewDetails> OrderItems { get; set; } = new List<PosTransactionListViewDetails>();
        public bool IsVoid { get; set; } = false;
        
        public bool IsCashDrawer { get; set; } = false;
        public bool IsStandalone { get; set; } = false;

        //fields used in slip construction
        //Cashup printing
        public List<int> CashupIDs { get; set; } = new List<int>();
        public bool CMIsSummaryCashup { get; set; } = false; //Cashup Management 
        /// <summary>
        /// Defaults to the lowest value the SQL Server datetime type holds, which keeps the
        /// parameter in range when no start is given.
        /// </summary>
        public DateTime CMStartDate { get; set; } = SqlDateTime.MinValue.Value; //Cashup Management
        /// <summary>
        /// Defaults to the highest value the SQL Server datetime type holds, which keeps the
        /// parameter in range when no end is given.
        /// </summary>
        public DateTime CMEndDate { get; set; } = SqlDateTime.MaxValue.Value; //Cashup Management
        public List<int> CMSummaryUserIDs { get; set; } = new List<int>(); //Cashup Management
        //Cashup Management Set daily cashup
        public DateTime CMCashupDate { get; set; } = SqlDateTime.MinValue.Value; //Cashup Management
        public List<int> CMRevenueCentreIDs { get; set; } = new List<int>(); //cashup Management

        public string InvoiceFooter { get; set; } = string.Empty;

        /// <summary>
        /// The argument is passed to Load as a QueueID. For a positive ID the row is read
        /// synchronously. Load logs its own errors, so a failed or missing read leaves the
        /// properties at their defaults, as a non-positive ID does.
        /// </summary>
        public QueueItemController(int pOrderID)
        {
            if (pOrderID > 0)
            {
                // Wait blocks the calling thread until the asynchronous load has finished.
                Load(pOrderID).Wait();
            }
            else
            {
                new QueueItemController();
            }
        }

        public QueueItemController()
        {

        }

        /// <summary>
        /// Inserts or updates this item in one transaction and returns true only when exactly one
        /// row was affected. Any exception is logged and rolled back and comes back as false, so
        /// callers never see it thrown.
        /// </summary>
        public async Task<Boolean> Save()
        {
            Boolean saved = false;
            // Must precede addSaveParameters: for a new item this call takes the next sequence
            // value into QueueID, and that value is then bound as @QueueID.
            string SQLstr = await getSaveSQL();

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            using (DbTransaction dbTran = await DB.BeginTransaction())
            {
                try
                {
                    DB.CreateCommand(SQLstr, dbTran);
                    addSaveParameters(DB);

                    int rows = await DB.ExecuteNonQuery();
                    saved = (rows == 1);
                    // Commits even when the row count was not 1, in which case the method returns
                    // false.
                    dbTran.Commit();

                }
                catch (Exception e)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TrafalgarPOS, "Could not save POS slip queue item: ", e);
                    // A transaction that has already committed, or that lost its connection, has
                    // no Connection, so rollback is only tried while one is present.
                    if (dbTran?.Connection != null)
                        dbTran.Rollback();
                }
            }
            
            return (saved);
        }

        /// <summary>
        /// Claims every unprinted, non-cancelled transaction on the tab and queues one order slip
        /// for them. Returns at once for a tab ID of zero or less. Unlike Save, a failure is
        /// logged, rolled back and rethrown wrapped, so callers must handle the exception.
        /// </summary>
        public async Task ClaimAndSaveOrder()
        {
            if (PosTabID <= 0) return;

            string SQLstr = await getSaveSQL();
            // Setting IsPOSPrinted and filtering on IsPOSPrinted=false in one UPDATE means a row
            // already claimed by an earlier call is not claimed again. The OUTPUT clause returns
            // exactly the rows this statement changed.
            string claimSQLstr = "UPDATE SdTransactions SET " +
                                 " IsPOSPrinted=" + DatabaseHandler.SQLBoolean(true) +
                                 $" OUTPUT INSERTED.TransactionID, INSERTED.ProductID" +
                                 $" WHERE PosTabID=@PosTabID AND Cancel_TransactionID IS NULL AND IsPOSPrinted=" + DatabaseHandler.SQLBoolean(false);

            IDatabase DB = null;
            DbTransaction dbTran = null;
            try
            {
                DB = DatabaseHandler.GetDatabaseHandler("");
                dbTran = await DB.BeginTransaction();

                // The first element holds the TransactionID column returned by OUTPUT.
                var claimed = new List<(int TransactionLegID, int ProductID)>();

                DB.CreateCommand(claimSQLstr, dbTran);
                DB.AddParameter("@PosTabID", DbType.Int32, PosTabID, ParameterDirection.Input);
                // A reader is needed because the UPDATE with OUTPUT returns result rows rather
                // than only a row count.
                using (var SQLdta = await DB.ExecuteReader(true)) // use reader not ExecuteNonQuery to get TransactionIDs
                {
                    while (await SQLdta.ReadAsync())
                        claimed.Add((await DB.SQLGetId(SQLdta, 0),
                                     await DB.SQLGetId(SQLdta, 1)));
                }
                // Example: three claimed rows with ProductIDs 12, 0 and 15 give TransactionIDs of
                // all three and one queue row. If all three have ProductID 0, they are still
                // marked printed and committed, but no slip is queued.
                if (claimed.Any(C => C.ProductID > 0 )) // Only items with a ProductID count as something picked up by pos printer
                {
                    // Includes every claimed row, including rows whose ProductID is zero or less.
                    TransactionIDs = claimed.Select(C => C.TransactionLegID).ToList();

                    DB.CreateCommand(SQLstr, dbTran);
                    addSaveParameters(DB);
                    var rows = await DB.ExecuteNonQuery();
                    // Throwing moves control to the catch block, which rolls back the claim so the
                    // transactions remain unprinted for a later attempt.
                    if (rows != 1) throw new Exception("SlipQueue insert affected no rows");

                }
                // Also commits when nothing with a ProductID was claimed, which keeps those rows
                // flagged as printed.
                dbTran.Commit();
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TrafalgarPOS, "Could not claim and queue POS order slip for PosTabID " + PosTabID + ": ", e);
                if (dbTran?.Connection != null)
                    dbTran.Rollback();

                throw new Exception("Could not claim and queue POS order slip", e);
            }
            finally
            {
                // DB and dbTran are declared outside the try so that catch can roll back, so they
                // are disposed here by hand rather than by using blocks.
                dbTran?.Dispose();
                ((IDisposable)DB)?.Dispose();
            }
        }

        /// <summary>
        /// Chooses INSERT when QueueID is zero or less and UPDATE otherwise. For an insert, QueueID
        /// is replaced with a new sequence value, so a later call on the same object builds an
        /// UPDATE. Column names and parameter names here must match those bound in
        /// addSaveParameters.
        /// </summary>
        private async Task<string> getSaveSQL()
        {
            string SQLstr = string.Empty;

            if (QueueID <= 0)
            {
                // The sequence value is taken before any SQL runs, so it is used up even if the
                // insert later fails or rolls back.
                QueueID = await SdlSequence.GetNextValue("SlipQueue");

                SQLstr = " INSERT INTO SlipQueue ( " +
                         "QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,SupervisorID,ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer,CMIsSummaryCashup,CMStartDate,CMEndDate,CMSummaryUserIDs,CMCashupDate,IsStandalone,CashupIDs,CMRevenueCentreIDs,InvoiceFooter" +
                         " ) VALUES ( " +
                         " @QueueID,@PosTabID,@UserID,@POSTerminalID,@SlipType,@DateQueued,@TransactionIDs,@CashupID,@ReservationID,@AccountName,@RoomName,@PrintRaw,@SupervisorID,@ShowDeletedTables,@InvoiceID,@FailureReason,@ProductsPerPrinterList,@OrderItems,@IsVoid,@IsCashDrawer,@CMIsSummaryCashup,@CMStartDate,@CMEndDate,@CMSummaryUserIDs,@CMCashupDate,@IsStandalone,@CashupIDs,@CMRevenueCentreIDs,@InvoiceFooter" +
                         " )";
            }
            else
            {
                // If no row has this QueueID, the update affects zero rows and Save returns false.
                SQLstr = " UPDATE SlipQueue SET " +
                         " PosTabID=@PosTabID,UserID=@UserID,POSTerminalID=@POSTerminalID,SlipType=@SlipType,DateQueued=@DateQueued,TransactionIDs=@TransactionIDs,CashupID=@CashupID,ReservationID=@ReservationID,AccountName=@AccountName,RoomName=@RoomName,PrintRaw=@PrintRaw,SupervisorID=@SupervisorID,ShowDeletedTables=@ShowDeletedTables,InvoiceID=@InvoiceID,FailureReason=@FailureReason,ProductsPerPrinterList=@ProductsPerPrinterList,OrderItems=@OrderItems,IsVoid=@IsVoid,IsCashDrawer=@IsCashDrawer,CMIsSummaryCashup=@CMIsSummaryCashup,CMStartDate=@CMStartDate,CMEndDate=@CMEndDate,CMSummaryUserIDs=@CMSummaryUserIDs,CMCashupDate=@CMCashupDate,IsStandalone=@IsStandalone,CashupIDs=@CashupIDs,CMRevenueCentreIDs=@CMRevenueCentreIDs,InvoiceFooter=@InvoiceFooter" +
                         " WHERE QueueID=@QueueID";
            }

            return SQLstr;
        }

        /// <summary>
        /// Binds a value for every placeholder that getSaveSQL can emit. Each of the three ID lists
        /// is turned into text by appending "n," per entry and then dropping the final character.
        /// For example, [4,9,12] becomes "4,9,12", and a null or empty list becomes "".
        /// </summary>
        private void addSaveParameters(IDatabase pDB)
        {
            string strCMSummaryUserIDs = "";
            if (this.CMSummaryUserIDs != null && this.CMSummaryUserIDs.Count > 0)
            {
                foreach(var n in this.CMSummaryUserIDs)
                {
                    strCMSummaryUserIDs = strCMSummaryUserIDs + n.ToString()+",";
                }
                if (!string.IsNullOrEmpty(strCMSummaryUserIDs))
                {
                    // Removes the trailing comma, for example "3,7," becomes "3,7".
                    strCMSummaryUserIDs = strCMSummaryUserIDs.Remove(strCMSummaryUserIDs.Length - 1);
                }               
            }
            string cashupIDs = string.Empty;
            if(this.CashupIDs != null && this.CashupIDs.Count > 0)
            {
                foreach (int cashupid in this.CashupIDs)
                {
                    cashupIDs = cashupIDs + cashupid.ToString() +",";
                }
                if (!string.IsNullOrEmpty(cashupIDs))
                {
                    cashupIDs = cashupIDs.Remove(cashupIDs.Length - 1);
                }
            }
            string CMRevenueCentreIDs = "";
            if(this.CMRevenueCentreIDs !=null && this.CMRevenueCentreIDs.Count > 0)
            {
                foreach(var n in this.CMRevenueCentreIDs)
                {
                    CMRevenueCentreIDs = CMRevenueCentreIDs +n.ToString()+",";
                }
                if (!string.IsNullOrEmpty(CMRevenueCentreIDs))
                {
                    CMRevenueCentreIDs = CMRevenueCentreIDs.Remove(CMRevenueCentreIDs.Length - 1);
                }
            }
            pDB.AddParameter("@QueueID", DbType.Int16, QueueID, ParameterDirection.Input);
            pDB.AddParameter("@PosTabID", DbType.Int16, PosTabID, ParameterDirection.Input);
            pDB.AddParameter("@UserID", DbType.Int16, UserID, ParameterDirection.Input);
            pDB.AddParameter("@POSTerminalID", DbType.Int16, POSTerminalID, ParameterDirection.Input);
            pDB.AddParameter("@SlipType", DbType.Int16, SlipType, ParameterDirection.Input);
            pDB.AddParameter("@DateQueued", DbType.DateTime, DateQueued, ParameterDirection.Input);
            // Built with String.Join, which gives the same comma format without a trailing
            // separator. Load splits this text on commas.
            pDB.AddParameter("@TransactionIDs", DbType.String, String.Join(",", this.TransactionIDs.Select(n => n.ToString()).ToArray()), ParameterDirection.Input);
            pDB.AddParameter("@CashupID", DbType.Int16, CashupID, ParameterDirection.Input);
            pDB.AddParameter("@ReservationID", DbType.Int16, ReservationID, ParameterDirection.Input);
            pDB.AddParameter("@AccountName", DbType.String, AccountName, ParameterDirection.Input);
            pDB.AddParameter("@RoomName", DbType.String, RoomName, ParameterDirection.Input);
            pDB.AddParameter("@PrintRaw", DbType.Boolean, PrintRaw, ParameterDirection.Input);
            pDB.AddParameter("@SupervisorID", DbType.Int16, SupervisorID, ParameterDirection.Input);
            pDB.AddParameter("@ShowDeletedTables", DbType.Boolean, ShowDeletedTables, ParameterDirection.Input);
            pDB.AddParameter("@InvoiceID", DbType.Int16, InvoiceID, ParameterDirection.Input);
            pDB.AddParameter("@FailureReason", DbType.String, FailureReason, ParameterDirection.Input);
            // The two object lists are stored as compact JSON, and Load reads them back with
            // GetObjectFromJson.
            pDB.AddParameter("@ProductsPerPrinterList", DbType.String, ConvertJsonToString(ProductsPerPrinterList), ParameterDirection.Input);
            pDB.AddParameter("@OrderItems", DbType.String, ConvertJsonToString(OrderItems), ParameterDirection.Input);
            pDB.AddParameter("@IsVoid", DbType.Boolean, IsVoid, ParameterDirection.Input);
            pDB.AddParameter("@IsCashDrawer", DbType.Boolean, IsCashDrawer, ParameterDirection.Input);
            pDB.AddParameter("@CMIsSummaryCashup", DbType.Boolean, CMIsSummaryCashup, ParameterDirection.Input);
            pDB.AddParameter("@CMStartDate", DbType.DateTime, CMStartDate, ParameterDirection.Input);
            pDB.AddParameter("@CMEndDate", DbType.DateTime, CMEndDate, ParameterDirection.Input);
            pDB.AddParameter("@CMSummaryUserIDs", DbType.String, strCMSummaryUserIDs, ParameterDirection.Input);
            // A date below the SQL Server datetime lower bound, such as an unset
            // DateTime.MinValue, is raised to that bound so the parameter stays in range.
            pDB.AddParameter("@CMCashupDate", DbType.DateTime, CMCashupDate < SqlDateTime.MinValue.Value ? SqlDateTime.MinValue.Value : CMCashupDate, ParameterDirection.Input);
            pDB.AddParameter("@IsStandalone", DbType.Boolean, IsStandalone, ParameterDirection.Input);
            pDB.AddParameter("@CashupIDs", DbType.String, DBUtils.SQLStringPar(cashupIDs, true), ParameterDirection.Input);
            pDB.AddParameter("@CMRevenueCentreIDs", DbType.String, DBUtils.SQLStringPar(CMRevenueCentreIDs, true), ParameterDirection.Input);
            pDB.AddParameter("@InvoiceFooter", DbType.String, DBUtils.SQLStringPar(InvoiceFooter, true), ParameterDirection.Input);

        }

        /// <summary>
        /// Fills this instance from the SlipQueue row with the given ID, reading each column by its
        /// ordinal. The SELECT column order must therefore match indexes 0 to 28 below. If no row
        /// matches, nothing is changed. Exceptions are logged and not thrown, which can leave the
        /// object partly filled.
        /// </summary>
        public async Task<bool> Load(int pQueueID)
        {
            bool saved = false;
            try
            {
                // NOLOCK reads without waiting on other transactions' locks, so it can see rows
                // that have not yet been committed.
                string SQLstr = " SELECT QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,SupervisorID,ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer,CMIsSummaryCashup,CMStartDate,CMEndDate,CMSummaryUserIDs,CMCashupDate,IsStandalone,CashupIDs,CMRevenueCentreIDs,InvoiceFooter FROM SlipQueue WITH (NOLOCK) WHERE QueueID=@QueueID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@QueueID", DbType.Int16, pQueueID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            QueueID = await DB.SQLGetId(SQLdta, 0);
                            PosTabID = await DB.SQLGetId(SQLdta, 1);
                            UserID = await DB.SQLGetId(SQLdta, 2);
                            POSTerminalID = await DB.SQLGetId(SQLdta, 3);
                            SlipType = (SlipTypes)await DB.SQLGetId(SQLdta, 4);
                            DateQueued = await DB.SQLGetDateTime(SQLdta, 5);
                            string tranIDs = await DB.SQLGetString(SQLdta, 6);
                            if (string.IsNullOrEmpty(tranIDs))
                            {
                                TransactionIDs = null;
                            }
                            else
                            {
                                // int.Parse throws on any non-numeric entry. For example, "4,,9"
                                // fails on its empty middle entry, and the outer catch then logs
                                // it.
                                TransactionIDs = tranIDs.Split(',').Select(int.Parse).ToList();
                            }
                            CashupID = await DB.SQLGetId(SQLdta, 7);
                            ReservationID = await DB.SQLGetId(SQLdta, 8);
                            AccountName = await DB.SQLGetString(SQLdta, 9);
                            RoomName = await DB.SQLGetString(SQLdta, 10);
                            PrintRaw = await DB.SQLGetBoolean(SQLdta, 11);
                            SupervisorID = await DB.SQLGetId(SQLdta, 12);
                            ShowDeletedTables = await DB.SQLGetBoolean(SQLdta, 13);
                            InvoiceID = await DB.SQLGetId(SQLdta, 14);
                            FailureReason = await DB.SQLGetString(SQLdta, 15);
                            // Deserialized with Json.NET's default settings, so a null property
                            // left out when saving comes back as its default value.
                            ProductsPerPrinterList = GetObjectFromJson<List<POSProductsPerPrinter>>(await DB.SQLGetString(SQLdta, 16));
                            OrderItems = GetObjectFromJson<List<PosTransactionListViewDetails>>(await DB.SQLGetString(SQLdta, 17));
                            IsVoid = await DB.SQLGetBoolean(SQLdta, 18);
                            IsCashDrawer = await DB.SQLGetBoolean(SQLdta, 19);
                            CMIsSummaryCashup= await DB.SQLGetBoolean(SQLdta, 20);
                            this.CMStartDate = await DB.SQLGetDateTime(SQLdta, 21);
                            this.CMEndDate = await DB.SQLGetDateTime(SQLdta, 22);
                            // Splitting "" yields one empty entry, which the loop below skips, so
                            // an empty column gives no IDs. "3,7" yields 3 and 7.
                            string strUserIDs = await DB.SQLGetString(SQLdta, 23);
                            var UserIDs = strUserIDs.Split(',');
                            if(UserIDs != null)
                            {
                                foreach(var n in UserIDs)
                                {
                                    if (!string.IsNullOrEmpty(n))
                                    {
                                        // Adds to the list the object already holds, which is
                                        // empty on a freshly constructed instance.
                                        this.CMSummaryUserIDs.Add(Convert.ToInt32(n));
                                    }
                                }
                            }
                            else
                            {
                                this.CMSummaryUserIDs = new List<int>();
                            }
                            this.CMCashupDate = await DB.SQLGetDateTime(SQLdta, 24);
                            IsStandalone = await DB.SQLGetBoolean(SQLdta, 25);
                            // Parsed the same way as the summary user IDs: empty fragments are
                            // skipped and the rest are converted with Convert.ToInt32.
                            var CashupIDArr = (await DB.SQLGetString(SQLdta, 26)).Split(',');
                            if (CashupIDArr != null)
                            {
                                foreach (var id in CashupIDArr)
                                {
                                    if (!string.IsNullOrEmpty(id))
                                    {
                                        this.CashupIDs.Add(Convert.ToInt32(id));
                                    }
                                }
                            }
                            else
                            {
                                this.CashupIDs = new List<int>();
                            }
                            // Revenue centre IDs use the same comma format and parsing as the two
                            // lists above.
                            var revenueCentreIDs = (await DB.SQLGetString(SQLdta, 27)).Split(',');
                            if (revenueCentreIDs != null)
                            {
                                foreach (var id in revenueCentreIDs)
                                {
                                    if (!string.IsNullOrEmpty(id))
                                    {
                                        this.CMRevenueCentreIDs.Add(Convert.ToInt32(id));
                                    }
                                }
                            }
                            else
                            {
                                this.CMRevenueCentreIDs = new List<int>();
                            }
                            string strInvoiceFooter = await DB.SQLGetString(SQLdta, 28);
                            InvoiceFooter= strInvoiceFooter;
                        }
                    }


                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TrafalgarPOS, "Could not load POS slip queue item: ", e);
            }

            return (saved);
        }

        /// <summary>
        /// Removes the queue row with this ID. Returns true if at least one row was deleted and
        /// false if none matched or an error was logged.
        /// </summary>
        public static async Task<bool> Delete(int pQueueID)
        {
            bool deleted = false;
            try
            {
                string SQLstr = "DELETE FROM SlipQueue WHERE QueueID=@QueueID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@QueueID", DbType.Int16, pQueueID, ParameterDirection.Input);
                    int rowsAffected = await DB.ExecuteNonQuery();
                    deleted = rowsAffected > 0;
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TrafalgarPOS, "Could not Delete POS slip queue item: ", e);
            }

            return (deleted);
        }

        /// <summary>
        /// Records why a queued slip failed to print, changing only FailureReason. Returns true
        /// when a row with the ID exists, and false on no match or a logged error.
        /// </summary>
        public static async Task<bool> PrintFailure(int pQueueID, string pReason)
        {
            bool saved = false;
            try
            {
                string SQLstr = "UPDATE SlipQueue SET FailureReason=@FailureReason WHERE QueueID=@QueueID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@QueueID", DbType.Int16, pQueueID, ParameterDirection.Input);
                    DB.AddParameter("@FailureReason", DbType.String, pReason, ParameterDirection.Input);
                    int rowsAffected = await DB.ExecuteNonQuery();
                    saved = rowsAffected > 0;
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TrafalgarPOS, "Could not Update POS slip failure: ", e);
            }

            return (saved);
        }

        /// <summary>
        /// Serializes with Json.NET into single-line JSON and leaves out null-valued properties,
        /// which keeps the stored text short.
        /// </summary>
        public static string ConvertJsonToString(object pValue)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Formatting = Formatting.None;
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;
            return JsonConvert.SerializeObject(pValue, settings);
        }

        /// <summary>
        /// Uses Json.NET's default settings, so properties left out by ConvertJsonToString come
        /// back as their type's default.
        /// </summary>
        public static T GetObjectFromJson<T>(string pValue)
        {
            return JsonConvert.DeserializeObject<T>(pValue);
        }
    }
}
