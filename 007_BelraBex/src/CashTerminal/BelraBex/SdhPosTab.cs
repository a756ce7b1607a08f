/*
 * Reads, writes and queries POS tabs (table records) in SdPosTabs, and also does the till work
 * around them: stock deduction for printed orders, posting telephone and POS interface charges to
 * reservations or accounts, credit notes through the ESD, and opening a cash drawer through the
 * Windows spooler. Every method is static. Most methods open their own handler from
 * DatabaseHandler.GetDatabaseHandler, build SQL text and read reader columns by position, so any
 * change to a SELECT list must be matched in the index reads that follow it. Save hands off to
 * GetPosTabSaveData, which picks INSERT or UPDATE from PosTabID and assigns a new sequence ID on
 * insert. The only static state is the mStockBusy flag, which lets one stock pass run at a time;
 * that pass flags rows as claimed before it processes them.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BelraBex
{

    /// <summary>
    /// Holds no instance state. Apart from mStockBusy, callers and terminals share state only
    /// through database columns such as HeldByUserID, IsLockedByPaymentProcess, PostFailed and
    /// IsStockProcessed, which the methods below read and write one statement at a time.
    /// </summary>
    public class SdhPosTab
    {
        #region -- Private Declares --

        // Define the DOCINFO structure.
        private struct DOCINFO
        {
            /// <summary>
            /// Field order and the Unicode string marshalling must match the native level-1
            /// document info layout that StartDocPrinter reads when Level is 1. Reordering these
            /// fields would hand the spooler the wrong strings.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]public string pDocName;
            [MarshalAs(UnmanagedType.LPWStr)]public string pOutputFile;
            /// <summary>
            /// OpenCashDrawer sets this to RAW so the spooler passes the bytes to the device
            /// untouched instead of rendering them through the driver. pOutputFile stays null, so
            /// output goes to the printer's own port rather than to a file.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]public string pDataType;
        }

        /// <summary>
        /// OpenCashDrawer uses these spooler entry points as one fixed sequence: open, start
        /// document, start page, write, end page, end document, close. The handle that OpenPrinter
        /// fills in by reference is the one every later call receives, and it is released by
        /// ClosePrinter.
        /// </summary>
        [DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint ="OpenPrinter")]
        private static extern long OpenPrinter([MarshalAs(UnmanagedType.LPWStr)] string pPrinterName, ref IntPtr phPrinter, int pDefault);

        [DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Unicode,CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint ="StartDocPrinter")]
        private static extern long StartDocPrinter(IntPtr hPrinter, Int32 Level, ref DOCINFO pDocInfo);

        [DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Unicode,CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint ="StartPagePrinter",ExactSpelling = true)]
        private static extern long StartPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// Two WritePrinter overloads bind the same native entry point. This one marshals a managed
        /// string as ANSI text. The IntPtr overload below sends a block of unmanaged bytes with an
        /// explicit count and reports the bytes written, and OpenCashDrawer uses that form.
        /// </summary>
        [DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Ansi,CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint ="WritePrinter",ExactSpelling = true)]
        private static extern long WritePrinter(IntPtr hPrinter, string data, Int32 buf, ref Int32 pcWritten);

        [DllImport("winspool.drv", SetLastError = true,CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint ="WritePrinter",ExactSpelling = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        [DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Unicode,CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint ="EndPagePrinter",ExactSpelling = true)]
        private static extern long EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Unicode,CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint ="EndDocPrinter",ExactSpelling = true)]
        private static extern long EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Unicode,CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "ClosePrinter", ExactSpelling = true)]
        private static extern long ClosePrinter(IntPtr hPrinter);
        #endregion----
        /// <summary>
        /// Run flag for doGOHBackgroundWork: 0 when idle, 1 while a stock pass runs. It is only
        /// read and changed through Interlocked calls, so two threads cannot both see 0 and start.
        /// A call that finds 1 returns at once rather than waiting for the running pass.
        /// </summary>
        private static int mStockBusy = 0;
        private const string mSeparatorText = "--------------------";
        private const string mCategorySeperatorStr = "__________________";

        #region -- Public Methods --

        /// <summary>
        /// Reads a row from SdPosTabs
        /// </summary>
        /// <param name="pPosTabID">Id of the record to load returned by datareader</param>
        /// <returns></returns>
        public static async Task<SdhPosTabModel> Load(int pPosTabID)
        {
            // The model is created before any check, so a non-positive ID and a query that finds
            // no row both return an object rather than null.
            SdhPosTabModel model = new SdhPosTabModel();

            // IDs of zero or below return here without touching the database, and Saved is not set
            // on this path.
            if(pPosTabID <= 0)
            {
                return model;
            }

            try
            {
                // The column order here is the contract for the position-based reads below. Index
                // 35 is the unnamed subquery that sums Amount over this tab's transactions that
                // are not cancelled and carry neither a ReservationID nor an AccountID, and
                // indexes 36 to 39 follow it. Adding a column before the end shifts every later
                // index. The ID is joined in as an int and has already been checked to be
                // positive.
                string sqlSel = "SELECT PosTabID,UserID,Name,Closed,Covers,RoomName,Closed_UserID,Closed_Date,DateCreated," 
                                 + "ContactID,AccountID,IsDeleted,SeparatorIndexes,Open_POSTerminalID,DocketPrintCount,"
                                 + "HeldByUserID,TableTypeID,ExternalReservationID,ExternalAccountID,OnlineOrderID,BuyerLPONumber,"
                                 + "BuyerTPIN,BuyerRegName,BuyerTaxAccName,BuyerAddress,CNOrigPosTabID,PostFailed,"
                                 + "ExternalResContactID,ExternalResAccountID,BuyerType,PosSyncedDate,"
                                 + "IsLockedByPaymentProcess,CurrencyNumber,CurrencyRate,CurrencyDateTime,"
                                 + "(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID = SdPosTabs.PosTabID "
                                 + "AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL),BuyerTPINSource,BuyerInvoiceType,BuyerProjectName,BuyerCertificateNumber "
                                 + "FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID="
                                 + pPosTabID;

                // The using block disposes the handler even when reading throws. The catch sits
                // outside it, so the connection is released before the exception is wrapped.
                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);

                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // Only the first row is read; the WHERE clause selects a single PosTabID.
                        if(await SQLdta.ReadAsync())
                        {
                            model.PosTabID = SQLdta.GetInt32(0);
                            model.UserID = SQLdta.GetInt32(1);

                            // A NULL name becomes an empty string, so later string work on Name,
                            // such as the EndsWith test in GetPosTabSaveData, does not receive
                            // null.
                            if(await SQLdta.IsDBNullAsync(2))
                            {
                                model.Name = "";
                            }
                            else
                            {

                                model.Name = SQLdta.GetString(2);

                            }

                            model.Closed = SQLdta.GetBoolean(3);
                            model.Covers = SQLdta.GetInt32(4);

                            //deal with rooms
                            model.Rooms = new List<int>();
                            // RoomName stores room IDs as comma-separated text. For example,
                            // '4,11,' splits into '4', '11' and an empty tail; the empty piece is
                            // skipped and Rooms becomes [4, 11]. A piece that is not a whole
                            // number makes Convert.ToInt32 throw, and that surfaces as the wrapped
                            // loading exception below.
                            if(!await SQLdta.IsDBNullAsync(5))
                            {
                                string[] rooms = SQLdta.GetString(5).Split(',');
                                if(rooms != null)
                                {
                                    foreach(string room in rooms)
                                    {
                                        if(!string.IsNullOrEmpty(room))
                                        {
                                            model.Rooms.Add(Convert.ToInt32(room));
                                        }
                                    }
                                }
                            }

                            // Closed_UserID, the two dates, ContactID and AccountID are read
                            // through the handler's SQLGet helpers instead of the raw Get methods,
                            // so a NULL in these columns is left to those helpers to map.
                            model.Closed_UserID = await DB.SQLGetId(SQLdta, 6);
                            model.Closed_Date = await DB.SQLGetDateTime(SQLdta, 7);
                            model.DateCreated = await DB.SQLGetDateTime(SQLdta, 8);
                            model.ContactID = await DB.SQLGetId(SQLdta, 9);
                            model.AccountID = await DB.SQLGetId(SQLdta, 10);
                            model.IsDeleted = SQLdta.GetBoolean(11);

                            // SeparatorIndexes uses the same comma encoding as RoomName.
                            // GetPosTabSaveData writes it back with the same delimiter, and
                            // LoadPosTabs parses it the same way.
                            model.SeparatorIndexes = new List<int>();
                            if(!await SQLdta.IsDBNullAsync(12))
                            {
                                string[] separators = SQLdta.GetString(12).Split(',');
                                foreach(string separator in separators)
                                {
                                    if(!string.IsNullOrEmpty(separator))
                                    {
                                        model.SeparatorIndexes.Add(Convert.ToInt32(separator));
                                    }
                                }
                            }

                            // A NULL terminal ID reads as an empty string and a NULL
                            // DocketPrintCount as 0. GetOpenPostabIDs picks printed tabs by
                            // DocketPrintCount being above zero.
                            model.OpenTerminalID = await SQLdta.IsDBNullAsync(13) ? "" : SQLdta.GetString(13);
                            model.DocketPrintCount = await SQLdta.IsDBNullAsync(14) ? 0 : SQLdta.GetInt32(14);

                            // A NULL holder reads as -1, so HeldByUserID > 0 means someone holds
                            // the table; UpdateHeldByUserID relies on that test. TableTypeID falls
                            // back to 0 rather than -1. ExternalAccountID and OnlineOrderID have
                            // no explicit NULL guard and leave NULL handling to SQLGetId.
                            model.HeldByUserID = await SQLdta.IsDBNullAsync(15) ? -1 : await DB.SQLGetId(SQLdta, 15);
                            model.TableTypeID = await SQLdta.IsDBNullAsync(16) ? 0 : await DB.SQLGetId(SQLdta, 16);
                            model.ExternalReservationID = await SQLdta.IsDBNullAsync(17) ? -1 : await DB.SQLGetId(SQLdta, 17);
                            model.ExternalAccountID = await DB.SQLGetId(SQLdta, 18);
                            model.OnlineOrderID = await DB.SQLGetId(SQLdta, 19);
                            model.BuyerLPONumber = await SQLdta.IsDBNullAsync(20) ? "" : SQLdta.GetString(20);
                            model.BuyerTPIN = await SQLdta.IsDBNullAsync(21) ? "" : SQLdta.GetString(21);
                            model.BuyerRegName = await SQLdta.IsDBNullAsync(22) ? "" : SQLdta.GetString(22);
                            model.BuyerTaxAccName = await SQLdta.IsDBNullAsync(23) ? "" : SQLdta.GetString(23);
                            model.BuyerAddress = await SQLdta.IsDBNullAsync(24) ? "" : SQLdta.GetString(24);
                            model.CNOrigPosTabID = await SQLdta.IsDBNullAsync(25) ? -1 : await DB.SQLGetId(SQLdta, 25);
                            model.PostFailed = await DB.SQLGetBoolean(SQLdta, 26);

                            model.ExternalResContactID = await SQLdta.IsDBNullAsync(27) ? -1 : await DB.SQLGetId(SQLdta, 27);
                            model.ExternalResAccountID = await SQLdta.IsDBNullAsync(28) ? -1 : await DB.SQLGetId(SQLdta, 28);
                            model.BuyerType = await SQLdta.IsDBNullAsync(29) ? -1 : await DB.SQLGetId(SQLdta, 29);
                            model.PosSyncedDate = await DB.SQLGetDateTime(SQLdta, 30);
                            // The payment lock counts as false when NULL, so only a stored true
                            // locks the tab. IsLockedByPaymentProcess reads the same column with
                            // the same rule.
                            model.IsLockedByPaymentProcess = !await SQLdta.IsDBNullAsync(31) && SQLdta.GetBoolean(31);
                            model.CurrencyNumber = await DB.SQLGetId(SQLdta, 32);
                            model.CurrencyRate = await DB.SQLGetDecimal(SQLdta, 33);
                            model.CurrencyDateTime = await DB.SQLGetDateTime(SQLdta, 34);
                            // Total comes from the subquery column. SUM yields NULL when no
                            // transaction qualifies, and this read goes through SQLGetDecimal like
                            // the other nullable numeric columns.
                            model.Total = await DB.SQLGetDecimal(SQLdta, 35);
                            model.BuyerTPINSource= await DB.SQLGetId(SQLdta, 36);
                            model.BuyerInvoiceType= await DB.SQLGetId(SQLdta, 37);
                            model.BuyerProjectName = await SQLdta.IsDBNullAsync(38) ? "" : SQLdta.GetString(38);
                            model.BuyerCertificateNumber = await SQLdta.IsDBNullAsync(39) ? "" : SQLdta.GetString(39);

                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Every failure, including a bad room or separator value, is rethrown with one
                // message and the original kept as InnerException.
                throw new Exception("Error loading Pos Tabs",e);
            }

            // Saved is set once the reader has closed, whether or not a row matched. A missing row
            // therefore returns a model with Saved true and every other field left at the model's
            // defaults.
            model.Saved = true;
            return model;
        }


        /// <summary>
        /// This method will determine if the user selected has Open tables
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public static async Task<bool> UserHasOpenTables(int pUserID)
        {
            // A non-positive ID returns true without querying, so an unknown user reads as having
            // open tables.
            if(pUserID <= 0)
            {
                return true;
            }

            // DBUtils.Exists receives the table name and a WHERE clause. Any tab of this user with
            // Closed false counts, whatever its deleted flag or table type. Closed is rendered by
            // DatabaseHandler.SQLBoolean, the same helper Save uses to write it, so the literal
            // forms match.
            if(await DBUtils.Exists("SdPOSTabs","WHERE UserID="+ pUserID + " AND Closed=" + DatabaseHandler.SQLBoolean(false)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks open tabs for a name clash. An empty name or a non-positive user ID returns true,
        /// so it is reported as taken. The name is trimmed and each single quote is doubled before
        /// it goes into the quoted literal, so "Bar's" is searched as 'Bar''s'. When
        /// pPermitDuplicates is true, the user's ID is added to the filter, so a name clashes only
        /// with the active user's own open tabs. When it is false, a clash with any open tab
        /// counts.
        /// </summary>
        public static async Task<bool> OpenTableNameExists(int pActiveUserID, string pName, bool pPermitDuplicates)
        {
            if(pActiveUserID <= 0)
            {
                return true;
            }

            if(string.IsNullOrEmpty(pName))
            {
                return true;
            }

            if(await DBUtils.Exists("SdPosTabs","WHERE Closed=" 
                                                + DatabaseHandler.SQLBoolean(false)
                                                + " AND Name='"
                                                + pName.Trim().Replace("'", "''") + "'" 
                                                + (pPermitDuplicates ? " AND UserID=" + pActiveUserID : "")))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Closes a tab in one UPDATE. It stamps the closing user and the current time from
        /// Methods.GetCurrentDate, sets Closed, sets IsDeleted from pIsDeleted, and writes -1 to
        /// HeldByUserID so nobody holds the table afterwards. It returns true only when exactly one
        /// row changed, so an unknown PosTabID gives false rather than an exception.
        /// </summary>
        public static async Task<bool> CloseTable(int pPosTabID, int pActiveUserID, bool pIsDeleted)
        {
            bool deleted = false;

            try
            {
                // Closed and IsDeleted are written into the text through
                // DatabaseHandler.SQLBoolean, and the IDs and date are sent as parameters. The
                // current Closed value is not checked, so closing a tab that is already closed
                // updates the row again and replaces its closing user and date.
                string sqlDel = "UPDATE SdPosTabs SET "
                                + " Closed_UserID=@Closed_UserID"
                                + ",Closed_Date=@Closed_Date"
                                + ",Closed=" + DatabaseHandler.SQLBoolean(true)
                                + ",IsDeleted=" + DatabaseHandler.SQLBoolean(pIsDeleted)
                                + ",HeldByUserID=@HeldByUserID"
                                + " WHERE PosTabID=@PosTabID";

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlDel);
                    DB.AddParameter("@Closed_UserID", DbType.Int32, pActiveUserID, ParameterDirection.Input);
                    DB.AddParameter("@Closed_Date", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    DB.AddParameter("@HeldByUserID", DbType.DateTime, -1, ParameterDirection.Input);
                    DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);

                    // The comparison is with exactly 1, so a zero count gives false.
                    deleted = await DB.ExecuteNonQuery() == 1;
                }
            }
            catch(Exception e)
            {
                throw new Exception("Error closing Pos Tabs",e);
            }

            return deleted;
        }


        /// <summary>
        /// This method will load the POS Revenue centre name
        /// </summary>
        /// <param name="pPOSRevenueID">The POS Revenue centre ID</param>
        /// <returns>Name</returns>
        public static async Task<string> GetPosRevenueCenterName(int pPOSRevenueID)
        {
            // Looks up SdlPOSRevenueCentres by ID. The empty default is returned both when no row
            // matches and when the stored name is NULL, so an empty result does not tell those two
            // cases apart. Database errors are wrapped and rethrown.
            string name = string.Empty;

            try
            {
                // The revenue ID is joined in as an int. No non-positive check is made, so every
                // value goes to the query as it is.
                string sqlSel = "SELECT [Name] FROM SdlPOSRevenueCentres WITH (NOLOCK) WHERE POSRevenueID=" + pPOSRevenueID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);

                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if(await SQLdta.ReadAsync())
                        {
                            if(!await SQLdta.IsDBNullAsync(0))
                            {
                                name = SQLdta.GetString(0);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                throw new Exception("Error Getting Revenue Centre Name",e);
            }


            return name;
        }

        /// <summary>
        /// Save A POS Tab
        /// </summary>
        /// <param name="pModel">The Model</param>
        ///<param name="DB">Database connection that may be open</param>
        ///<param name="pDBTran">Database transaction</param>
        /// <returns>The inserted model</returns>
        public static async Task<SdhPosTabModel> Save(SdhPosTabModel pModel, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Saved is cleared first, so a failure part-way leaves the model marked unsaved even
            // though the exception is rethrown.
            pModel.Saved = false;
            // Ownership rule: when the caller passes a handler, possibly with pDBTran, this method
            // neither opens nor disposes it. Only a handler created here is disposed in finally.
            bool doDispose = DB == null;

            try
            {
                if(doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }

                // A PosTabID of zero or below selects INSERT. On that path GetPosTabSaveData
                // assigns a new PosTabID to the model and may append a number to Name, so the
                // returned model carries values the caller did not set. The handler and
                // transaction are passed on because the insert path counts existing rows while
                // building the statement.
                SqlInsertData data = await GetPosTabSaveData(pModel, pModel.PosTabID <= 0, DB, pDBTran);

                // The statement text and its parameter list come back together. The parameters
                // have to be bound to this command because the text refers to @Closed_Date,
                // @DateCreated, @PosSyncedDate, @CurrencyRate and @CurrencyDateTime.
                DB.CreateCommand(data.InsertStr, pDBTran);
                // Parameters are copied in list order. Each one is bound as an input with the
                // DbType chosen in GetPosTabSaveData.
                foreach(SqlParamaterStruct paramater in data.ParamaterList)
                {
                    DB.AddParameter(paramater.Name, paramater.Type, paramater.Value, ParameterDirection.Input);
                }

                // Any positive affected-row count counts as saved. An UPDATE for a PosTabID that
                // no longer exists affects 0 rows, so Saved stays false and no exception is
                // raised.
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
                
            }
            catch(Exception e)
            {
                throw new Exception("Error saving Pos Tabs",e);
            }
            finally
            {
                if (doDispose)
                {
                    // Only a handler created above is disposed; a caller's handler and transaction
                    // are left untouched.
                    DB?.Dispose();
                }
            }

            return pModel;
        }

        /// <summary>
        /// Builds insert and update statements for savng POS Tabs
        /// </summary>
        /// <param name="pModel">Model to use</param>
        /// <param name="pInsert">Return an insert statement</param>
        /// <param name="pDB">Database connection that may already be open</param>
        ///<param name="pDBTran">Database transaction</param>
        /// <returns></returns>	
        public static async Task<SqlInsertData> GetPosTabSaveData(SdhPosTabModel pModel, bool pInsert, IDatabase pDB, DbTransaction pDBTran)
        {
            //For Sql paramaterized querys

            SqlInsertData data = new SqlInsertData
                                 {
                                     InsertStr = string.Empty
                                    ,ParamaterList = new List<SqlParamaterStruct>()
                                 };
            // Produces SQL text plus a parameter list, which Save then executes. Most column
            // values become SQL literal text through DBUtils.SQLSetIdStr,
            // DatabaseHandler.SQLBoolean and Tables.SQLString. Only the four date columns and the
            // currency rate are sent as parameters. The INSERT column list and its VALUES list
            // pair by position, and the UPDATE SET list is kept separately, so a column added to
            // one branch and not the other is written on only one path.
            try
            {

                // Rooms are flattened to comma text, the reverse of the parsing in Load. [4, 11]
                // first gives '4,11,', and removing the last character gives '4,11'. A null or
                // empty list leaves an empty string, which is still passed to Tables.SQLString.
                string roomsStr = string.Empty;

                if (pModel.Rooms != null)
                {
                    foreach (int roomID in pModel.Rooms)
                    {
                        roomsStr += roomID + ",";
                    }

                    if (!string.IsNullOrEmpty(roomsStr))
                    {
                        roomsStr = roomsStr.Remove(roomsStr.Length - 1);
                    }
                }

                // Separator indexes use the same comma encoding as rooms, so Load and LoadPosTabs
                // can split them back with Split(',').
                string separatorStr = string.Empty;

                if (pModel.SeparatorIndexes != null)
                {
                    foreach (int separatorIndex in pModel.SeparatorIndexes)
                    {
                        separatorStr += separatorIndex + ",";
                    }

                    if (!string.IsNullOrEmpty(separatorStr))
                    {
                        separatorStr = separatorStr.Remove(separatorStr.Length - 1);
                    }
                }

                // A closed tab gets the current meal category from
                // SdhTransaction.GetMealCategoryEnum on every save, insert or update. Re-saving a
                // closed tab later stamps it again with whatever category is current at that
                // moment.
                if (pModel.Closed)
                {
                    pModel.ClosedMealCategoryTimeID = SdhTransaction.GetMealCategoryEnum();
                }

                if(pInsert)
                {
                    // Insert path: the new ID comes from SdlSequence for SdPosTabs, not from the
                    // database during the INSERT. It is written to the model before the name is
                    // built because take-out names use it, and Save's caller gets it back on the
                    // model.
                    pModel.PosTabID = await SdlSequence.GetNextValue("SdPosTabs");
                    // A name ending in '(CN)' is kept unchanged. Any other name may receive a
                    // number suffix chosen by TableTypeID; types other than the three tested here
                    // get no suffix.
                    if (!pModel.Name.EndsWith("(CN)"))
                    {
                        if (pModel.TableTypeID == (int)PosTableType.TakeOut)
                        {
                            // Take-out tabs take their new ID as the suffix; for example, a name
                            // such as 'Take Out' with PosTabID 431 becomes 'Take Out 431'.
                            pModel.Name += " " + pModel.PosTabID;
                        }
                       else if (pModel.TableTypeID == (int)PosTableType.HappyCentralOrdering)
                        {
                            //Take Out 
                            int count = await DBUtils.CountRows("SdPosTabs", (Methods.GetCurrentDate().Date).AddSeconds(1), "WHERE TableTypeID=" + (int)PosTableType.HappyCentralOrdering + " AND DateCreated >= @Date", "@Date", pDB, pDBTran) + 1;
                            // The order number is a count per day. CountRows gets today's date
                            // plus one second as @Date, counts tabs of this table type created
                            // since then, and 1 is added. With three such tabs already created
                            // today the new tab gets 4. If TakeOutContactDetails is not empty, for
                            // example 'Pickup', the name becomes '<name> 4 - Pickup'. The count
                            // runs on the caller's handler and transaction.
                            string customerName = !String.IsNullOrEmpty(pModel.TakeOutContactDetails) ? " - " + pModel.TakeOutContactDetails : "";
                            pModel.Name += " " + count + customerName;
                        }
                        else if (pModel.TableTypeID == (int)PosTableType.HappyCentralDelivery)
                        {
                            //delivery
                            int count = await DBUtils.CountRows("SdPosTabs", (Methods.GetCurrentDate().Date).AddSeconds(1), "WHERE Name LIKE 'Delivery%' AND DateCreated >= @Date", "@Date", pDB, pDBTran) + 1;
                            // Delivery numbering counts by name rather than by type. Every tab
                            // created since today's date plus one second whose Name starts with
                            // 'Delivery' is counted, so two earlier deliveries today make this one
                            // number 3.
                            pModel.Name += " " + count;
                         }
                    }

                    // Each helper's return value is joined straight into the statement, so each
                    // must already be a complete SQL literal, including the form chosen for
                    // non-positive IDs and empty text.
                    string sqlPosTabID = DBUtils.SQLSetIdStr(pModel.PosTabID);
                    string sqlUserId = DBUtils.SQLSetIdStr(pModel.UserID);
                    string sqlPosTableName = await Tables.SQLString("SdPosTabs", "Name", pModel.Name, false);
                    string sqlPosTableClosed = DatabaseHandler.SQLBoolean(pModel.Closed);
                    string sqlCovers = DBUtils.SQLSetIdStr(pModel.Covers);
                    string sqlPosRoom = await Tables.SQLString("SdPosTabs", "RoomName", roomsStr, true);
                    string sqlPosTableClosedUserID = DBUtils.SQLSetIdStr(pModel.Closed_UserID);
                    string sqlPosTableContactID = DBUtils.SQLSetIdStr(pModel.ContactID);
                    string sqlPosTableAccountID = DBUtils.SQLSetIdStr(pModel.AccountID);
                    string sqlDeleted = DatabaseHandler.SQLBoolean(pModel.IsDeleted);
                    string sqlSeparators = await Tables.SQLString("SdPosTabs", "SeparatorIndexes", separatorStr, true);
                    string sqlOpenTerminalID = await Tables.SQLString("SdPosTabs", "Open_POSTerminalID", pModel.OpenTerminalID, true);
                    string sqlHeldByUserID = DBUtils.SQLSetIdStr(pModel.HeldByUserID);
                    string sqlTableTypeID = DBUtils.SQLSetIdStr(pModel.TableTypeID);
                    string sqlExternalReservationID = DBUtils.SQLSetIdStr(pModel.ExternalReservationID);
                    string sqlExternalAccountID = DBUtils.SQLSetIdStr(pModel.ExternalAccountID);
                    string sqlClosedMealCategoryTimeID = DBUtils.SQLSetIdStr(pModel.ClosedMealCategoryTimeID);
                    string sqlOnlineOrderID = DBUtils.SQLSetIdStr(pModel.OnlineOrderID);
                    string sqlBuyerLPONumber = await Tables.SQLString("SdPosTabs", "BuyerLPONumber", pModel.BuyerLPONumber, true);
                    string sqlBuyerTPIN = await Tables.SQLString("SdPosTabs", "BuyerTPIN", pModel.BuyerTPIN, true);
                    string sqlBuyerRegName = await Tables.SQLString("SdPosTabs", "BuyerRegName", pModel.BuyerRegName, true);
                    string sqlBuyerTaxAccName = await Tables.SQLString("SdPosTabs", "BuyerTaxAccName", pModel.BuyerTaxAccName, true);
                    string sqlBuyerAddress = await Tables.SQLString("SdPosTabs", "BuyerAddress", pModel.BuyerAddress, true);
                    string sqlCNOriginalPosTabID = DBUtils.SQLSetIdStr(pModel.CNOrigPosTabID);
                    // On insert only the external reservation contact and account IDs are
                    // normalised, turning zero and below into -1. ExternalReservationID and
                    // ExternalAccountID go in as they are on the model. The UPDATE branch
                    // normalises all four.
                    string sqlExternalResContactID = DBUtils.SQLSetIdStr(pModel.ExternalResContactID <= 0 ? -1 : pModel.ExternalResContactID);
                    string sqlExternalResAccountID = DBUtils.SQLSetIdStr(pModel.ExternalResAccountID <= 0 ? -1 : pModel.ExternalResAccountID);
                    string sqlBuyerType = DBUtils.SQLSetIdStr(pModel.BuyerType);
                    string sqlStandalonePosTabID = DBUtils.SQLSetIdStr(pModel.StandalonePosTabID);
                    string sqlCurrencyNumber = DBUtils.SQLSetIdStr(pModel.CurrencyNumber);
                    string sqlBuyerTPINSource = DBUtils.SQLSetIdStr(pModel.BuyerTPINSource);
                    string sqlBuyerInvoiceType = DBUtils.SQLSetIdStr(pModel.BuyerInvoiceType);

                    string sqlBuyerProjectName = await Tables.SQLString("SdPosTabs", "BuyerProjectName", pModel.BuyerProjectName, true);
                    string sqlBuyerCertNumber = await Tables.SQLString("SdPosTabs", "BuyerCertificateNumber", pModel.BuyerCertificateNumber, true);

                    // Values pair by position with these columns. The five @ placeholders are the
                    // only values not written into the text, and their parameters are added after
                    // the if/else so both statements get them. DocketPrintCount, PostFailed and
                    // IsLockedByPaymentProcess are not in this list.
                    data.InsertStr = "INSERT INTO SdPosTabs ("
                                        + "PosTabID,"
                                        + "UserID,"
                                        + "Name,"
                                        + "Closed,"
                                        + "Covers,"
                                        + "RoomName,"
                                        + "Closed_UserID,"
                                        + "Closed_Date,"
                                        + "DateCreated,"
                                        + "ContactID,"
                                        + "AccountID,"
                                        + "IsDeleted,"
                                        + "SeparatorIndexes,"
                                        + "Open_POSTerminalID,"
                                        + "HeldByUserID,"
                                        + "TableTypeID,"
                                        + "ExternalReservationID,"
                                        + "ExternalAccountID,"
                                        + "ClosedMealCategoryTimeID,"
                                        + "OnlineOrderID,"
                                        + "BuyerLPONumber,"
                                        + "BuyerTPIN,"
                                        + "BuyerRegName,"
                                        + "BuyerTaxAccName,"
                                        + "BuyerAddress,"
                                        + "CNOrigPosTabID,"
                                        + "ExternalResContactID,"
                                        + "ExternalResAccountID,"
                                        + "BuyerType,"
                                        + "PosSyncedDate,"
                                        + "StandalonePosTabID,"
                                        + "CurrencyNumber,"
                                        + "CurrencyRate,"
                                        + "CurrencyDateTime,"
                                        + "BuyerTPINSource,"
                                        + "BuyerInvoiceType,"
                                        + "BuyerProjectName,"
                                        + "BuyerCertificateNumber) VALUES ("
                                        + sqlPosTabID + ","
                                        + sqlUserId + ","
                                        + sqlPosTableName + ","
                                        + sqlPosTableClosed + ","
                                        + sqlCovers + ","
                                        + sqlPosRoom + ","
                                        + sqlPosTableClosedUserID + ","
                                        + "@Closed_Date,"
                                        + "@DateCreated,"
                                        + sqlPosTableContactID + ","
                                        + sqlPosTableAccountID + ","
                                        + sqlDeleted + ","
                                        + sqlSeparators + ","
                                        + sqlOpenTerminalID + ","
                                        + sqlHeldByUserID + ","
                                        + sqlTableTypeID + ","
                                        + sqlExternalReservationID + ","
                                        + sqlExternalAccountID + ","
                                        + sqlClosedMealCategoryTimeID + ","
                                        + sqlOnlineOrderID + ","
                                        + sqlBuyerLPONumber + ","
                                        + sqlBuyerTPIN + ","
                                        + sqlBuyerRegName + ","
                                        + sqlBuyerTaxAccName + ","
                                        + sqlBuyerAddress + ","
                                        + sqlCNOriginalPosTabID + ","
                                        + sqlExternalResContactID + ","
                                        + sqlExternalResAccountID + ","
                                        + sqlBuyerType + ","
                                        + "@PosSyncedDate,"
                                        + sqlStandalonePosTabID + ","
                                        + sqlCurrencyNumber + ","
                                        + "@CurrencyRate,"
                                        + "@CurrencyDateTime,"
                                        + sqlBuyerTPINSource + ","
                                        + sqlBuyerInvoiceType + ","
                                        + sqlBuyerProjectName + ","
                                        + sqlBuyerCertNumber
                                        + ")";
                }
                else
                {
                    // Update path: every listed column is overwritten from the model, including
                    // UserID, DateCreated and Name, so the model must be fully loaded before
                    // saving. PosTabID is not changed; it only selects the row. DocketPrintCount,
                    // PostFailed and IsLockedByPaymentProcess are not in the SET list, so Save
                    // never overwrites them, and they change only through their own updates such
                    // as UpdatePostFailed and LockForPaymentProcess.
                    string sqlPosTableUserId = DBUtils.SQLSetIdStr(pModel.UserID);
                    string sqlPosTableName = await Tables.SQLString("SdPosTabs", "Name", pModel.Name, false);
                    string sqlPosTableClosed = DatabaseHandler.SQLBoolean(pModel.Closed);
                    string sqlCovers = DBUtils.SQLSetIdStr(pModel.Covers);
                    string sqlPosRoom = await Tables.SQLString("SdPosTabs", "RoomName", roomsStr, true);
                    string sqlPosTableClosedUserID = DBUtils.SQLSetIdStr(pModel.Closed_UserID);
                    string sqlPosTableContactID = DBUtils.SQLSetIdStr(pModel.ContactID);
                    string sqlPosTableAccountID = DBUtils.SQLSetIdStr(pModel.AccountID);
                    string sqlDeleted = DatabaseHandler.SQLBoolean(pModel.IsDeleted);
                    string sqlSeparators = await Tables.SQLString("SdPosTabs", "SeparatorIndexes", separatorStr, true);
                    string sqlOpenTerminalID = await Tables.SQLString("SdPosTabs", "Open_POSTerminalID", pModel.OpenTerminalID, true);
                    string sqlHeldByUserID = DBUtils.SQLSetIdStr(pModel.HeldByUserID);
                    string sqlTableTypeID = DBUtils.SQLSetIdStr(pModel.TableTypeID);
                    string sqlClosedMealCategoryTimeID = DBUtils.SQLSetIdStr(pModel.ClosedMealCategoryTimeID);
                    string sqlOnlineOrderID = DBUtils.SQLSetIdStr(pModel.OnlineOrderID);
                    string sqlBuyerLPONumber = await Tables.SQLString("SdPosTabs", "BuyerLPONumber", pModel.BuyerLPONumber, true);
                    string sqlBuyerTPIN = await Tables.SQLString("SdPosTabs", "BuyerTPIN", pModel.BuyerTPIN, true);
                    string sqlBuyerTPINSource = DBUtils.SQLSetIdStr(pModel.BuyerTPINSource);
                    string sqlBuyerRegName = await Tables.SQLString("SdPosTabs", "BuyerRegName", pModel.BuyerRegName, true);
                    string sqlBuyerTaxAccName = await Tables.SQLString("SdPosTabs", "BuyerTaxAccName", pModel.BuyerTaxAccName, true);
                    string sqlBuyerAddress = await Tables.SQLString("SdPosTabs", "BuyerAddress", pModel.BuyerAddress, true);
                    string sqlCNOriginalPosTabID = DBUtils.SQLSetIdStr(pModel.CNOrigPosTabID);
                    // Here zero and negative external reservation, external account, reservation
                    // contact and reservation account IDs all become -1 before rendering.
                    string sqlExternalReservationID = DBUtils.SQLSetIdStr(pModel.ExternalReservationID <= 0 ? -1 : pModel.ExternalReservationID);
                    string sqlExternalAccountID = DBUtils.SQLSetIdStr(pModel.ExternalAccountID <= 0 ? -1 : pModel.ExternalAccountID);
                    string sqlExternalResContactID = DBUtils.SQLSetIdStr(pModel.ExternalResContactID <= 0 ? -1 : pModel.ExternalResContactID);
                    string sqlExternalResAccountID = DBUtils.SQLSetIdStr(pModel.ExternalResAccountID <= 0 ? -1 : pModel.ExternalResAccountID);
                    string sqlBuyerType = DBUtils.SQLSetIdStr(pModel.BuyerType);
                    string sqlStandalonePosTabID = DBUtils.SQLSetIdStr(pModel.StandalonePosTabID);
                    string sqlCurrencyNumber = DBUtils.SQLSetIdStr(pModel.CurrencyNumber);
                    string sqlBuyerInvoiceType = DBUtils.SQLSetIdStr(pModel.BuyerInvoiceType);

                    string sqlBuyerProjectName = await Tables.SQLString("SdPosTabs", "BuyerProjectName", pModel.BuyerProjectName, true);
                    string sqlBuyerCertNum = await Tables.SQLString("SdPosTabs", "BuyerCertificateNumber", pModel.BuyerCertificateNumber, true);

                    // PosTabID is joined as a plain int in the WHERE clause. Name is not rebuilt
                    // on update, so a suffix added at insert time stays as it was saved.
                    data.InsertStr = "UPDATE SdPosTabs SET"
                                        + " UserID=" + sqlPosTableUserId
                                        + ",Name=" + sqlPosTableName
                                        + ",Closed=" + sqlPosTableClosed
                                        + ",Covers=" + sqlCovers
                                        + ",RoomName=" + sqlPosRoom
                                        + ",Closed_UserID=" + sqlPosTableClosedUserID
                                        + ",Closed_Date=@Closed_Date"
                                        + ",DateCreated=@DateCreated"
                                        + ",ContactID=" + sqlPosTableContactID
                                        + ",AccountID=" + sqlPosTableAccountID
                                        + ",IsDeleted=" + sqlDeleted 
                                        + ",SeparatorIndexes=" + sqlSeparators
                                        + ",Open_POSTerminalID=" + sqlOpenTerminalID
                                        + ",HeldByUserID=" + sqlHeldByUserID
                                        + ",TableTypeID=" + sqlTableTypeID
                                        + ",ClosedMealCategoryTimeID=" + sqlClosedMealCategoryTimeID
                                        + ",OnlineOrderID=" + sqlOnlineOrderID
                                        + ",BuyerLPONumber=" + sqlBuyerLPONumber
                                        + ",BuyerTPIN=" + sqlBuyerTPIN
                                        + ",BuyerTPINSource=" + sqlBuyerTPINSource
                                        + ",BuyerRegName=" + sqlBuyerRegName
                                        + ",BuyerTaxAccName=" + sqlBuyerTaxAccName
                                        + ",BuyerAddress=" + sqlBuyerAddress
                                        + ",CNOrigPosTabID=" + sqlCNOriginalPosTabID
                                        + ",ExternalReservationID=" + sqlExternalReservationID
                                        + ",ExternalAccountID=" + sqlExternalAccountID
                                        + ",ExternalResContactID=" + sqlExternalResContactID
                                        + ",ExternalResAccountID=" + sqlExternalResAccountID
                                        + ",BuyerType=" + sqlBuyerType
                                        + ",PosSyncedDate=@PosSyncedDate"
                                        + ",StandalonePosTabID=" + sqlStandalonePosTabID
                                        + ",CurrencyNumber=" + sqlCurrencyNumber
                                        + ",CurrencyRate=@CurrencyRate"
                                        + ",CurrencyDateTime=@CurrencyDateTime"
                                        + ",BuyerInvoiceType=" + sqlBuyerInvoiceType
                                        + ",BuyerProjectName=" + sqlBuyerProjectName
                                        + ",BuyerCertificateNumber=" + sqlBuyerCertNum
                                        + " WHERE PosTabID=" + pModel.PosTabID;
                }


                // SQL datetime cannot hold values before the SqlDateTime minimum, while an unset
                // .NET DateTime is DateTime.MinValue in year 1. Clamping turns an unset closing
                // date into that minimum instead of an out-of-range error when the command runs.
                data.ParamaterList.Add(new SqlParamaterStruct
                {
                    Name = "@Closed_Date"
                   ,Type = DbType.DateTime
                   ,Value = pModel.Closed_Date < SqlDateTime.MinValue.Value
                                ? SqlDateTime.MinValue.Value
                                : pModel.Closed_Date
                });

                // DateCreated is not clamped, so the model must carry a date within the SQL
                // datetime range before it is saved.
                data.ParamaterList.Add(new SqlParamaterStruct
                {
                    Name = "@DateCreated"
                   ,Type = DbType.DateTime
                   ,Value = pModel.DateCreated
                });

                // Same clamping as @Closed_Date, so a tab that was never synced stores the
                // SqlDateTime minimum rather than failing.
                data.ParamaterList.Add(new SqlParamaterStruct
                {
                    Name = "@PosSyncedDate"
                   ,Type = DbType.DateTime
                   ,Value = pModel.PosSyncedDate < SqlDateTime.MinValue.Value
                                ? SqlDateTime.MinValue.Value
                                : pModel.PosSyncedDate
                });

                // The rate is bound as DbType.Currency, which maps to a money-typed parameter with
                // four decimal places.
                data.ParamaterList.Add(new SqlParamaterStruct
                {
                    Name = "@CurrencyRate"
                    ,Type = DbType.Currency
                    ,Value = pModel.CurrencyRate
                });

                data.ParamaterList.Add(new SqlParamaterStruct
                {
                    Name = "@CurrencyDateTime"
                    ,Type = DbType.DateTime
                    ,Value = pModel.CurrencyDateTime < SqlDateTime.MinValue.Value
                                 ? SqlDateTime.MinValue.Value
                                 : pModel.CurrencyDateTime
                });
            }
            catch (Exception e)
            {
                // Failures are logged against the active venue and rethrown wrapped. Save wraps
                // them again, so the original cause sits two InnerException levels down.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not GetPosTabSaveData", e);
                throw new Exception("Error getting save insert or update string", e);
            }

            return data;
        }

        /// <summary>
        /// Permanently delete a row from SdPosTabs
        /// </summary>
        /// <param name="pPosTabID">ID of the row to delete</param>
        /// <returns></returns>
        public static async Task<bool> DeletePosTabFromDB(int pPosTabID)
        {
            // Removes the row outright, unlike CloseTable, which only flags it. Transactions that
            // point at the tab are not touched here. Returns true when at least one row was
            // deleted and false for an unknown ID.
            bool deleted = false;

            try
            {
                string sqlDel = "DELETE FROM SdPosTabs WHERE PosTabID = " + pPosTabID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlDel);
                    deleted = await DB.ExecuteNonQuery() > 0;
                }
            }
            catch(Exception e)
            {
                throw new Exception("Error deleting Pos Tab",e);
            }

            return deleted;
        }

        /// <summary>
        /// Returns the stored Name as saved, including any number suffix added at insert. A
        /// non-positive ID, a missing row and a NULL name all give an empty string.
        /// addTakeHoldActivity uses this name in its log text.
        /// </summary>
        public static async Task<string> GetName(int pPosTabID)
        {
            string name = "";

            if(pPosTabID <= 0)
            {
                return name;
            }

            try
            {
                string sqlSel = "SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=" + pPosTabID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if(await SQLdta.ReadAsync())
                        {
                            if(!await SQLdta.IsDBNullAsync(0))
                            {
                                name = SQLdta.GetString(0);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                throw new Exception("Error loading Pos Tab",e);
            }

            return name;
        }

        /// <summary>
        /// Lists open tabs that have had at least one docket printed, highest PosTabID first. IDs
        /// that read as zero or below are dropped, so the list holds only positive IDs. Errors are
        /// logged with an empty message and rethrown with the inner message copied into the outer
        /// text.
        /// </summary>
        public static async Task<List<int>> GetOpenPostabIDs()
        {
            List<int> postabIds = new List<int>();
            try
            {
                var sqlStr = "SELECT PosTabID FROM SdPosTabs WITH (NOLOCK) WHERE Closed=" + DatabaseHandler.SQLBoolean(false) + " AND DocketPrintCount>0 ORDER BY PosTabID DESC";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);

                    using (var sqlData = await DB.ExecuteReader())
                    {
                        while (await sqlData.ReadAsync())
                        {
                            var id = await DB.SQLGetId(sqlData, 0);
                            if (id > 0)
                            {
                                postabIds.Add(id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                throw new Exception($"Error loading Pos Table Ids: {ex.Message}", ex);
            }

            return postabIds;
        }
        

        /// <summary>
        /// Returns the owning user of a tab, or -1 when the ID is non-positive, no row exists or
        /// UserID is NULL. Database errors are wrapped and rethrown.
        /// </summary>
        public static async Task<int> GetUserIDForPosTab(int pPosTabID)
        {
            int userID = -1;

            if(pPosTabID <= 0)
            {
                return userID;
            }

            try
            {
                string sqlSel = "SELECT UserID FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=" + pPosTabID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if(await SQLdta.ReadAsync())
                        {
                            if(!await SQLdta.IsDBNullAsync(0))
                            {
                                userID = await DB.SQLGetId(SQLdta, 0);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                throw new Exception("Error loading Pos Tab",e);
            }

            return userID;
        }

        /// <summary>
        /// Loads the POS Tabs
        /// </summary>
        /// <param name="pShowDeletedTables">True to load deleted tables</param>
        /// <param name="pCreatedOn">True to filter the on the Date created else false for closed date</param>
        /// <param name="pStartDate">Start date to filter on</param>
        /// <param name="pEndDate">End date to filter on</param>
        /// <param name="pUserID">Userid of the logged in user</param>
        /// <param name="pActiveUserID">Optionally show the user name on the table if a different user</param>
        /// <param name="pType">Table Type to Filter on</param>
        /// <returns></returns>
        public static async Task<List<SdhPosTabModel>> LoadPosTabs(bool pShowDeletedTables, bool pCreatedOn, DateTime pStartDate, DateTime pEndDate, int pUserID, int pActiveUserID, PosTableType pType = PosTableType.All)
        {
            // rooms is declared outside the loop but given a new list for every row, so each model
            // owns its own Rooms list. Reusing a single instance would make every loaded tab share
            // one list.
            List<SdhPosTabModel> tablesList = new List<SdhPosTabModel>();
            List<int> rooms = new List<int>();
            try
            {
                // Position map for the reads below: 0 Name, 1 PosTabID, 2 UserID, 3 Closed_UserID,
                // 4 and 5 the created and closed dates, 6 RoomName, 7 and 8 the owner and closer
                // display names, 14 SeparatorIndexes, 20 the transaction-total subquery, 21 the
                // payment lock, then terminal, buyer, currency and invoice columns up to 35.
                // Inserting a column shifts every later index.
                string sqlSel = "SELECT Name,PosTabID,UserID,Closed_UserID,DateCreated,Closed_Date,RoomName";

                // Display names are built in SQL as first name, a space and last name, with NULL
                // parts as empty strings. The C# side trims the result, so a user with no last
                // name shows only the first name.
                sqlSel += ",(SELECT ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'') FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdPosTabs.UserID) AS UserDisplayName"
                        + ",(SELECT ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'') FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdPosTabs.Closed_UserID) AS ClosedUserDisplayName"
                        + ",SdPosTabs.ExternalAccountID"
                        + ",SdPosTabs.ExternalReservationID"
                        + ",SdPosTabs.PostFailed"
                        + ",SdPosTabs.TableTypeID"
                        + ",SdPosTabs.AccountID"
                        + ",SdPosTabs.SeparatorIndexes"
                        + ",SdPosTabs.ExternalResContactID"
                        + ",SdPosTabs.ExternalResAccountID"
                        + ",SdPosTabs.DocketPrintCount"
                        + ",SdPosTabs.ContactID"
                        + ",SdPosTabs.Covers"
                        + ",(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID = SdPosTabs.PosTabID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL)"
                        + ",SdPosTabs.IsLockedByPaymentProcess "
                        + ",SdPosTabs.Open_POSTerminalID"
                        + ",SdPosTabs.BuyerLPONumber"
                        + ",SdPosTabs.BuyerTPIN"
                        + ",SdPosTabs.BuyerRegName"
                        + ",SdPosTabs.BuyerTaxAccName"
                        + ",SdPosTabs.BuyerAddress"
                        + ",SdPosTabs.BuyerType"
                        + ",SdPosTabs.CurrencyNumber"
                        + ",SdPosTabs.CurrencyRate"
                        + ",SdPosTabs.CurrencyDateTime"
                        + ",SdPosTabs.BuyerTPINSource"
                        + ",SdPosTabs.BuyerInvoiceType"
                        + ",SdPosTabs.BuyerProjectName"
                        + ",SdPosTabs.BuyerCertificateNumber"
                        + " FROM SdPosTabs WITH (NOLOCK) WHERE Closed=" + DatabaseHandler.SQLBoolean(pShowDeletedTables);

                // The Closed filter uses pShowDeletedTables directly: true lists closed tabs and
                // false lists open ones. The date window applies only when closed tabs are listed.
                // pCreatedOn chooses whether DateCreated or Closed_Date must fall inside the
                // window, and both ends are inclusive.
                if(pShowDeletedTables)
                {
                    if(pCreatedOn)
                    {
                        sqlSel += " AND (DateCreated>=@StartDate AND DateCreated<=@EndDate)";
                    }
                    else
                    {
                        sqlSel += " AND (Closed_Date>=@StartDate AND Closed_Date<=@EndDate)";
                    }
                }

                // A positive pUserID limits the list to that user's tabs; zero or below lists
                // every user's tabs.
                if(pUserID > 0)
                {
                    sqlSel += " AND UserID=" + pUserID;
                }

                // PosTableType.All turns the type filter off. Any other value is cast to its int
                // and compared with TableTypeID.
                if(pType != PosTableType.All)
                {
                    sqlSel += " AND TableTypeID=" + (int)pType;
                }

                // Sorting is by the stored name, before the owner suffix is added below.
                sqlSel += " ORDER BY Name";
                


                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    // @StartDate and @EndDate are always bound, even for open-tab queries whose
                    // text does not use them. Both dates pass through DBUtils.SQLSetDateTimeParm
                    // before binding.
                    DB.AddParameter("@StartDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pStartDate), ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pEndDate), ParameterDirection.Input);

                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while(await SQLdta.ReadAsync())
                        {
                            //deal with rooms
                            if(await SQLdta.IsDBNullAsync(6))
                            {
                                rooms = new List<int>();
                            }
                            else
                            {
                                rooms = new List<int>();
                                foreach(string room in SQLdta.GetString(6).Split(','))
                                {
                                    if(!string.IsNullOrEmpty(room))
                                    {
                                        rooms.Add(Convert.ToInt32(room));
                                    }
                                }
                            }

                            // Separator indexes are parsed into a new list for each row, skipping
                            // empty pieces in the same way as rooms.
                            List<int> SeparatorIndexes = new List<int>();
                            if(!await SQLdta.IsDBNullAsync(14))
                            {
                                foreach(string separator in SQLdta.GetString(14).Split(','))
                                {
                                    if(!string.IsNullOrEmpty(separator))
                                    {
                                        SeparatorIndexes.Add(Convert.ToInt32(separator));
                                    }
                                }
                            }

                            // PlateControlled is always false from this loader. DateCreated and
                            // Closed_Date fall back to DateTime.MinValue when NULL, BuyerType and
                            // BuyerInvoiceType fall back to -1, and text buyer fields fall back to
                            // empty strings.
                            SdhPosTabModel model = new SdhPosTabModel
                                                   {
                                                       Name = await DB.SQLGetString(SQLdta,0),
                                                       PosTabID = await DB.SQLGetId(SQLdta,1),
                                                       UserID = await DB.SQLGetId(SQLdta,2),
                                                       Closed_UserID = await DB.SQLGetId(SQLdta,3),
                                                       DateCreated = await SQLdta.IsDBNullAsync(4) ? DateTime.MinValue : SQLdta.GetDateTime(4),
                                                       Closed_Date = await SQLdta.IsDBNullAsync(5) ? DateTime.MinValue : SQLdta.GetDateTime(5),
                                                       Rooms = rooms,
                                                       UserDisplayName = (await DB.SQLGetString(SQLdta,7)).Trim(),
                                                       ClosedUserDisplayName = (await DB.SQLGetString(SQLdta,8)).Trim(),
                                                       PlateControlled = false,
                                                       ExternalAccountID = await DB.SQLGetId(SQLdta,9),
                                                       ExternalReservationID = await DB.SQLGetId(SQLdta,10),
                                                       PostFailed = await DB.SQLGetBoolean(SQLdta,11),
                                                       TableTypeID = await DB.SQLGetId(SQLdta,12),
                                                       AccountID = await DB.SQLGetId(SQLdta,13),
                                                       SeparatorIndexes = SeparatorIndexes,
                                                       ExternalResContactID = await DB.SQLGetId(SQLdta,15),
                                                       ExternalResAccountID = await DB.SQLGetId(SQLdta,16),
                                                       DocketPrintCount = await DB.SQLGetId(SQLdta,17),
                                                       ContactID = await DB.SQLGetId(SQLdta,18),
                                                       Covers =  await DB.SQLGetId(SQLdta,19),
                                                       Total = await DB.SQLGetDecimal(SQLdta,20),
                                                       IsLockedByPaymentProcess = !(await SQLdta.IsDBNullAsync(21)) && SQLdta.GetBoolean(21),
                                                       OpenTerminalID = (await DB.SQLGetString(SQLdta,22)).Trim(),
                                                       BuyerLPONumber = await SQLdta.IsDBNullAsync(23) ? "" : SQLdta.GetString(23),
                                                       BuyerTPIN = await SQLdta.IsDBNullAsync(24) ? "" : SQLdta.GetString(24),
                                                       BuyerRegName = await SQLdta.IsDBNullAsync(25) ? "" : SQLdta.GetString(25),
                                                       BuyerTaxAccName = await SQLdta.IsDBNullAsync(26) ? "" : SQLdta.GetString(26),
                                                       BuyerAddress = await SQLdta.IsDBNullAsync(27) ? "" : SQLdta.GetString(27),
                                                       BuyerType = await SQLdta.IsDBNullAsync(28) ? -1 : await DB.SQLGetId(SQLdta, 28),
                                                       CurrencyNumber = await DB.SQLGetId(SQLdta, 29),
                                                       CurrencyRate = await DB.SQLGetDecimal(SQLdta, 30),
                                                       CurrencyDateTime = await DB.SQLGetDateTime(SQLdta, 31),
                                                       BuyerTPINSource = await DB.SQLGetId(SQLdta, 32),
                                                       BuyerInvoiceType = await SQLdta.IsDBNullAsync(33) ? -1 : await DB.SQLGetId(SQLdta, 33),
                                                       BuyerProjectName = await SQLdta.IsDBNullAsync(34) ? "" : SQLdta.GetString(34),
                                                       BuyerCertificateNumber = await SQLdta.IsDBNullAsync(35) ? "" : SQLdta.GetString(35)
                                        };

                            // A tab owned by someone other than pActiveUserID gets the owner's
                            // display name appended for display; for example, 'T5' owned by 'First
                            // Last' becomes 'T5 (First Last)'. The Contains check stops the suffix
                            // being added twice when the stored name already has it. The suffix
                            // exists only on the returned model unless a caller saves it.
                            if(pActiveUserID != model.UserID)
                            {
                                if(!model.Name.Contains(" (" + model.UserDisplayName + ")"))
                                {
                                    model.Name += " (" + model.UserDisplayName + ")";
                                }
                            }

                            tablesList.Add(model);

                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and rethrown with the inner message copied into the outer
                // text.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                throw new Exception($"Error loading Pos Tables: {ex.Message}", ex);
            }

            return tablesList;
        }

        /// <summary>
        /// Returns at most 100 tabs in the given Closed state, most recently closed first. There is
        /// no date, user or type filter. Unlike LoadPosTabs it reads Closed, HeldByUserID and
        /// ClosedMealCategoryTimeID, but not separators, buyer fields or display names, and it
        /// never appends owner names.
        /// </summary>
        public static async Task<List<SdhPosTabModel>> LoadPosTables(bool pShowClosedTables)
        {
            List<SdhPosTabModel> tablesList = new List<SdhPosTabModel>();

            try
            {
                string sqlSel = "SELECT TOP 100 Name,PosTabID,UserID,Closed_UserID,DateCreated,Closed_Date,RoomName"
                                + ",ContactID,AccountID,Covers,Closed,(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE PosTabID = SdPosTabs.PosTabID "
                                + "AND Cancel_TransactionID IS NULL  AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL) AS TotalAmount"
                                + ",Open_POSTerminalID"
                                + ",HeldByUserID"
                                + ",TableTypeID"
                                + ",ExternalReservationID"
                                + ",ExternalAccountID"
                                + ",PostFailed"
                                + ",ClosedMealCategoryTimeID"
                                + ",ExternalResContactID"
                                + ",ExternalResAccountID"
                                + ",IsLockedByPaymentProcess"
                                + " FROM SdPosTabs WITH (NOLOCK) WHERE Closed=" + DatabaseHandler.SQLBoolean(pShowClosedTables) + " ORDER BY Closed_Date DESC";

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);

                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while(await SQLdta.ReadAsync())
                        {
                            //deal with rooms
                            List<int> rooms = new List<int>();
                            // A NULL RoomName leaves the empty list created just above; otherwise
                            // the comma-separated IDs are parsed with empty pieces skipped.
                            if(!await SQLdta.IsDBNullAsync(6))
                            {
                                rooms = new List<int>();
                                foreach(string room in SQLdta.GetString(6).Split(','))
                                {
                                    if(!string.IsNullOrEmpty(room))
                                    {
                                        rooms.Add(Convert.ToInt32(room));
                                    }
                                }
                            }

                            // Column 10 is read with GetBoolean directly, so Closed must not be
                            // NULL here. Column 11 is the TotalAmount subquery, and column 21
                            // treats a NULL lock as false.
                            SdhPosTabModel model = new SdhPosTabModel
                                                   {
                                                         Name = await DB.SQLGetString(SQLdta,0),
                                                         PosTabID = await DB.SQLGetId(SQLdta,1),
                                                         UserID = await DB.SQLGetId(SQLdta,2),
                                                         Closed_UserID = await DB.SQLGetId(SQLdta,3),
                                                         DateCreated = await SQLdta.IsDBNullAsync(4) ? DateTime.MinValue : SQLdta.GetDateTime(4),
                                                         Closed_Date = await SQLdta.IsDBNullAsync(5) ? DateTime.MinValue : SQLdta.GetDateTime(5),
                                                         Rooms = rooms,
                                                         ContactID = await DB.SQLGetId(SQLdta,7),
                                                         AccountID = await DB.SQLGetId(SQLdta,8),
                                                         Covers =  await DB.SQLGetId(SQLdta,9),
                                                         Closed = SQLdta.GetBoolean(10),
                                                         Total = await DB.SQLGetDecimal(SQLdta,11),
                                                         OpenTerminalID = await DB.SQLGetString(SQLdta,12),
                                                         HeldByUserID = await DB.SQLGetId(SQLdta,13),
                                                         TableTypeID = await DB.SQLGetId(SQLdta,14),
                                                         ExternalReservationID = await DB.SQLGetId(SQLdta,15),
                                                         ExternalAccountID = await DB.SQLGetId(SQLdta,16),
                                                         PostFailed = await DB.SQLGetBoolean(SQLdta,17),
                                                         ClosedMealCategoryTimeID = await DB.SQLGetId(SQLdta, 18),
                                                         ExternalResContactID = await DB.SQLGetId(SQLdta, 19),
                                                         ExternalResAccountID = await DB.SQLGetId(SQLdta, 20),
                                                         IsLockedByPaymentProcess = !(await SQLdta.IsDBNullAsync(21)) && SQLdta.GetBoolean(21)
                                        };


                            tablesList.Add(model);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                throw new Exception($"Error loading Pos Tables: {ex.Message}", ex);
            }

            return tablesList;
        }

        /// <summary>
        /// Synchronous lookup of the invoice that a return or credit tab refers back to. All three
        /// outputs start empty and keep that value when a query finds nothing or when any error
        /// occurs, because errors are only logged here. The database calls are waited on with
        /// .Result, so the calling thread is blocked until both queries finish.
        /// </summary>
        public static void GetPosReturnDetails(int pPosTabID, out string pOrigInvCode, out string pOrigInvNumber, out string pReason)
        {
            pOrigInvCode = pOrigInvNumber = pReason = string.Empty;
            
            try
            {
                // The first query resolves the original tab. If this tab's CNOrigPosTabID is set,
                // ISNULL uses it; when that column is NULL or the row is missing, it falls back to
                // pPosTabID. It then takes one invoice link that is not cancelled, on a
                // transaction of that tab that is not cancelled, and returns that invoice's ESD
                // code and number. For example, tab 900 with CNOrigPosTabID 850 reads the invoice
                // of tab 850.
                string sqlSel = $"SELECT ESDInvoiceCode" +
                                $",ESDInvoiceNumber " +
                                $"FROM SdInvoices WITH (NOLOCK) " +
                                $"WHERE InvoiceID = (SELECT TOP 1 X.InvoiceID from SdTransactions T WITH (NOLOCK) INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.TransactionID = T.TransactionID " +
                                $"WHERE T.PosTabID = ISNULL((SELECT P.CNOrigPosTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID ={pPosTabID})," +
                                $"{ pPosTabID}) " +
                                $"AND T.Cancel_TransactionID IS NULL AND X.IsCancelled = 0)";

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);

                    using(DbDataReader SQLdta = DB.ExecuteReader().Result)
                    {
                        
                        // Read is the synchronous reader call, matching the .Result waits in this
                        // method. The WHERE compares InvoiceID with a single TOP 1 value, so at
                        // most one invoice row comes back.
                        if (SQLdta.Read())
                        {
                            pOrigInvCode = DB.SQLGetString(SQLdta, 0).Result;
                            pOrigInvNumber = DB.SQLGetString(SQLdta, 1).Result; 
                        }
                    }

                    // The reason comes from a second query against this tab's own invoice, not the
                    // original's, so for a credit tab it is the comment saved on the credit
                    // invoice. The same handler is reused because the first reader has already
                    // been disposed.
                    sqlSel = $"SELECT Comments FROM SdInvoices WITH (NOLOCK) WHERE InvoiceID = (SELECT TOP 1 X.InvoiceID from SdTransactions T WITH (NOLOCK) INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.TransactionID = T.TransactionID " +
                             $"WHERE T.PosTabID = {pPosTabID} AND T.Cancel_TransactionID IS NULL AND X.IsCancelled = 0)";

                    DB.CreateCommand(sqlSel);

                    using (DbDataReader SQLdta = DB.ExecuteReader().Result)
                    {
                        
                        if (SQLdta.Read())
                        {
                            pReason = DB.SQLGetString(SQLdta, 0).Result;
                        }
                    }

                }
            }
            catch(Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
            }     
        }

        /// <summary>
        /// This method updated the POs Tab to tell us if the DB post was successful
        /// </summary>
        /// <param name="pPosTabID">POS Tab ID</param>
        /// <param name="pPosted">Posted to venue successfully</param>
        /// <returns>True or False</returns>
        public static async Task<bool> UpdatePostFailed(int pPosTabID, bool pPosted)
        {
            // PostFailed stores the inverse of pPosted: a successful post writes false and a
            // failed one writes true. A non-positive ID returns false without a query. Errors are
            // logged and reported as false rather than thrown.
            bool updated = false;

            try
            {
                if (pPosTabID > 0)
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand("UPDATE SdPosTabs SET PostFailed=" + DatabaseHandler.SQLBoolean(!pPosted) +
                                         " WHERE PosTabID=" + pPosTabID);
                        updated = await DB.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                return false;
            }

            return updated;
        }

        /// <summary>
        /// This method will sum up the levies for a Pos tab
        /// </summary>
        /// <param name="pTrans">All the Pos Tab transactions</param>
        /// <param name="summarisedLevyList">Return list</param>
        /// <returns>List object of the summarised levy</returns>
        public static List<SdhTransactionModel> SummariseLevyTrans(List<SdhTransactionModel> pTrans,
                                                                   ref List<SdhTransactionModel> summarisedLevyList)
        {
            // Groups levy transactions into one summary row per LevyID. The outer loop picks the
            // first transaction of each levy not yet in countedLevy, and the inner loop adds every
            // other transaction with the same LevyID but a different TransactionID. For example,
            // three transactions for levy 5 with Amount 2.00 and Tax1 0.30 each produce one row
            // with Quantity 3, Amount 6.00 and Tax1 0.90. Transactions with LevyID zero or below
            // are ignored.
            decimal total, tax;
            short quantity;
            int levyID = -1;

            string name = "";
            SdhTransactionModel model = null;
            // countedLevy stops a levy from being summarised again when the outer loop later
            // reaches its other transactions.
            List<int> countedLevy = new List<int>();

            try
            {
                foreach (SdhTransactionModel sdhTransaction in pTrans)
                {
                    // The totals are reset for every outer transaction; they only accumulate for a
                    // levy that starts a new summary.
                    total = 0m;
                    tax = 0m;
                    quantity = 0;

                    if ((sdhTransaction.LevyID > 0) && (!countedLevy.Contains(sdhTransaction.LevyID)))
                    {
                        levyID = sdhTransaction.LevyID;
                        total += sdhTransaction.Amount;
                        tax += sdhTransaction.Tax1;
                        // The summary name is the Comments text before its first '(' with spaces
                        // trimmed, so 'Tourism Levy (1%)' becomes 'Tourism Levy'. A comment
                        // without '(' makes IndexOf return -1 and Substring throw. The catch then
                        // logs and returns the rows summarised so far.
                        name = sdhTransaction.Comments.Substring(0, sdhTransaction.Comments.IndexOf("(")).Trim();
                        countedLevy.Add(sdhTransaction.LevyID);
                        quantity++;

                        // The inner loop scans the whole list again for each new levy, so the work
                        // grows with levies times transactions. Quantity counts transactions, not
                        // their own Quantity values.
                        foreach (SdhTransactionModel sdhTransactionTwo in pTrans)
                        {
                            if ((sdhTransaction.LevyID == sdhTransactionTwo.LevyID) && (sdhTransaction.TransactionID != sdhTransactionTwo.TransactionID))
                            {
                                total += sdhTransactionTwo.Amount;
                                tax += sdhTransactionTwo.Tax1;
                                quantity++;
                            }
                        }
                        // Each summary is a new POS transaction model for the active venue that
                        // carries only quantity, totals, name and LevyID. It is not saved here.
                        model = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.POS);
                        model.Quantity = quantity;
                        model.Amount = total;
                        model.Tax1 = tax;
                        model.Comments = name;
                        model.LevyID = levyID;

                        // Results are appended to the caller's list, which is also the return
                        // value. Rows already in it are kept, so calling twice with the same list
                        // adds the summaries twice.
                        summarisedLevyList.Add(model);
                    }
                }
            }

            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not Summarise POS levy trans", ex);
                return summarisedLevyList;
            }

            return summarisedLevyList;
        }

        /// <summary>
        /// With pAsync true, the stock pass runs on a new background thread and this call returns
        /// at once. Background threads do not keep the process alive, so a pass still running at
        /// exit is cut short. With false, it runs on the caller's thread and blocks until done.
        /// Either way, doGOHBackgroundWork returns immediately if a pass is already running.
        /// </summary>
        public static void UpdateGoodsOnHandForPosOrders(bool pAsync = true)
        {
            if (pAsync)
            {
                var t = new Thread(doGOHBackgroundWork)
                {
                    Priority = ThreadPriority.Normal,
                    IsBackground = true
                };
                t.Start();
            }
            else
            {
                doGOHBackgroundWork();
            }
        }

        /// <summary>
        /// Deducts stock for POS lines that were printed but not yet stock-processed. It claims the
        /// rows first, loads them, then for each line finds the terminal that rang it up, works out
        /// the storage area from that terminal's category mapping, updates stock on hand, and
        /// writes the cost price and storage area back onto the transaction. Every async call is
        /// waited on with .Result or Wait because this runs on a plain thread.
        /// </summary>
        private static void doGOHBackgroundWork()
        {
            // CompareExchange sets the flag to 1 only if it is 0 and returns the old value. A
            // non-zero result means another pass owns the flag, so this call does nothing. This
            // return happens before the try, so it does not reach the finally block and cannot
            // clear the other pass's flag.
            if (Interlocked.CompareExchange(ref mStockBusy, 1, 0) != 0)
            {
                return;
            }

            try
            {
                decimal costPrice = 0.00m;

                // Terminals are loaded once per pass and matched in memory. If the list cannot be
                // loaded, the pass logs and stops before claiming any transactions, so nothing is
                // flagged.
                List<SdhTerminalModel> allTerminals = SdhTerminal.LoadAll().Result;
                if (allTerminals == null)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POSPrintingError, "Could not load POS terminals");
                    return;
                }

                // Claiming happens before loading, so each transaction is flagged as processed as
                // soon as this pass selects it. A line whose processing then fails is logged but
                // stays flagged, and later passes do not claim it again.
                var claimedTransactionIDs = claimUnprocessedTransactionIDs().Result;
                // The claimed IDs are joined into an IN list. An empty claim skips the load and
                // leaves transList null, so the loop below does not run.
                var transList = claimedTransactionIDs.Count > 0 
                                    ? SdhTransaction.LoadTransactions("WHERE TransactionID IN (" + string.Join(",", claimedTransactionIDs) + ")").Result 
                                    : null;

                if (transList != null && transList.Count > 0)
                {
                    foreach (SdhTransactionModel trans in transList)
                    {
                        try
                        {
                            costPrice = 0.00m;

                            // Terminal matching trims both sides, so ' T1 ' matches 'T1'. A line
                            // whose terminal is not found is logged, gets no stock update, and
                            // still reaches the write-back below.
                            SdhTerminalModel loadedTerminal = allTerminals
                                .FirstOrDefault(p => p.TermNo.Trim() == trans.POSTerminalID.Trim());
                            
                            if (loadedTerminal != null && loadedTerminal.PosTerminalID > 0)
                            {
                                SdhProductModel product = SdlCache.Products
                                                              .Find(a => a.ProductID == trans.ProductID);

                                // Products are looked up in SdlCache. A product missing from the
                                // cache skips the line entirely, including the write-back below,
                                // although the line stays claimed.
                                if (product == null)
                                {
                                    continue;
                                }

                                // A modifier line takes its storage area from the category of the
                                // main line it modifies. That main line is searched for only
                                // within this claimed batch; if it is not there, the modifier
                                // keeps the StorageAreaID it was loaded with.
                                if (trans.Modifier_TransactionID > 0)
                                {
                                    var mainModProduct = transList.Find(m => m.TransactionID == trans.Modifier_TransactionID);

                                    if (mainModProduct != null)
                                    {
                                        var storagePrinter = loadedTerminal.CategoryStoragePrinterList
                                                                           .FirstOrDefault(a => a.CategoryID == mainModProduct.CategoryID);

                                        if (storagePrinter.StorageAreaID > 0)
                                        {
                                           trans.StorageAreaID = storagePrinter.StorageAreaID;
                                        }
                                    }
                                }
                                else
                                {
                                    // A normal line maps its own CategoryID through the terminal's
                                    // CategoryStoragePrinterList. Only a positive StorageAreaID
                                    // from the mapping replaces the loaded value.
                                    var storagePrinter = loadedTerminal.CategoryStoragePrinterList
                                                                       .FirstOrDefault(a => a.CategoryID == trans.CategoryID);

                                    if (storagePrinter.StorageAreaID > 0)
                                    {
                                        trans.StorageAreaID = storagePrinter.StorageAreaID;
                                    }
                                }

                                // Stock moves only when a storage area is known. Recipes go
                                // through UpdateRecipeStockOnHand, which receives the terminal and
                                // the line's RecipeExclusions; its result becomes the cost price
                                // with no fallback. Other products go through UpdateStockOnHand.
                                if (trans.StorageAreaID > 0)
                                {
                                    if (product.IsRecipe)
                                    {
                                        costPrice = SdhProduct.UpdateRecipeStockOnHand(trans.StorageAreaID, trans.Quantity, product.ProductID, true, loadedTerminal, trans.UserID, trans.TransactionID, trans.RecipeExclusions).Result;
                                    }
                                    else
                                    {
                                        // The sign of the quantity sets the direction. A line with
                                        // ReturnedType Resell passes its quantity as positive;
                                        // every other line passes it negated, so quantity 2
                                        // becomes -2.
                                        costPrice = SdhProduct.UpdateStockOnHand(trans.ProductID, trans.StorageAreaID, (trans.ReturnedType == ReturnedTypes.Resell ? trans.Quantity : trans.Quantity * -1), trans.Quantity, false, trans.UserID, 0.00m, "", trans.Barcode, trans.TransactionID);

                                        // Cost price fallback chain: the value returned by the
                                        // stock update, then GetProductLastPrice, then the
                                        // product's cached CostPrice. Each later step is tried
                                        // only while the result is zero or below.
                                        if (costPrice <= 0)
                                        {
                                            costPrice = SdhProduct.GetProductLastPrice(product.ProductID, null, null).Result;

                                            if (costPrice <= 0)
                                            {
                                                costPrice = product.CostPrice;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A missing terminal, or one with a non-positive PosTerminalID, is
                                // logged as a printing error with the trimmed terminal ID.
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POSPrintingError, $"Could not load POS terminal for {trans.POSTerminalID.Trim()}");
                            }

                            // IsStockProcessed=IsStockProcessed changes nothing; it gives the SET
                            // list a first item so the optional clauses can each start with a
                            // comma. With a cost of 4.50 and storage area 3, the text becomes SET
                            // IsStockProcessed=IsStockProcessed,CostPrice=@CostPrice,StorageAreaID=@StorageAreaID
                            // WHERE TransactionID=@TransactionID. With neither, the statement
                            // changes nothing.
                            string updateStr = "UPDATE SdTransactions SET IsStockProcessed=IsStockProcessed";

                            if (costPrice > 0)
                            {
                                updateStr += ",CostPrice=@CostPrice";
                            }

                            if (trans.StorageAreaID > 0)
                            {
                                updateStr += ",StorageAreaID=@StorageAreaID";
                            }

                            updateStr += " WHERE TransactionID=@TransactionID";

                            // Each line is written back on its own short-lived handler, so one
                            // line's failure does not undo the others. All three parameters are
                            // bound whichever clauses were appended.
                            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                            {
                                DB.CreateCommand(updateStr);
                                DB.AddParameter("@CostPrice", DbType.Decimal, costPrice, ParameterDirection.Input);
                                DB.AddParameter("@StorageAreaID", DbType.Int32, trans.StorageAreaID, ParameterDirection.Input);
                                DB.AddParameter("@TransactionID", DbType.Int32, trans.TransactionID, ParameterDirection.Input);
                                DB.ExecuteNonQuery().Wait();
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error on one line is logged with its TransactionID, and the loop
                            // goes on to the next line.
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POSPrintingError, $"Stock processing failed for TransactionID {trans.TransactionID}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POSPrintingError, "", ex);
            }
            finally
            {
               // The flag is always reset here, so a failed pass does not block later ones.
               Interlocked.Exchange(ref mStockBusy, 0);
            }
        }

        /// <summary>
        /// Claims work in a single UPDATE with OUTPUT INSERTED.TransactionID: matching rows are
        /// flagged IsStockProcessed and their IDs come back from the same statement, so a row is
        /// flagged in the very step that selects it. To qualify, a line must be printed, have a
        /// tab, product, category and terminal list, not yet be processed, and not have
        /// ReturnedType MissingStockTake.
        /// </summary>
        private static async Task<List<int>> claimUnprocessedTransactionIDs()
        {
            var claimedTransactionIDs = new List<int>();

            var sqlClaim = "UPDATE SdTransactions SET IsStockProcessed="
                           + DatabaseHandler.SQLBoolean(true)
                           + " OUTPUT INSERTED.TransactionID"
                           + " WHERE PosTabID IS NOT NULL"
                           + " AND ProductID IS NOT NULL"
                           + " AND CategoryID IS NOT NULL"
                           + " AND IsPOSPrinted="
                           + DatabaseHandler.SQLBoolean(true)
                           + " AND POSTerminalIDs IS NOT NULL"
                           + " AND IsStockProcessed="
                           + DatabaseHandler.SQLBoolean(false)
                           + " AND ReturnedType !="
                           + (int)ReturnedTypes.MissingStockTake;

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlClaim);

                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // Every flagged row's ID is collected; the reader must be read to the end
                        // to receive them all.
                        claimedTransactionIDs.Add(await DB.SQLGetId(SQLdta, 0));
                    }
                }
            }

            return claimedTransactionIDs;
        }

        #region -- Interface Reservation --

        /// <summary>
        /// Post transactions to an activereservation
        /// </summary>
        /// <param name="pIsTelephone">true telephone else POS</param>
        /// <param name="pTag">Id of the cust (account) or reservation the interface has been dragged to</param>
        /// <param name="pPosTelID">Id to load the transaction from</param>
        /// <param name="pActiveUserID">Id of the user posting the transaction</param>
        ///<returns>if the post was successful</returns>
        public static async Task<bool> PostInterfaceReservation(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID)
        {
            // Posts one telephone or POS interface charge onto a reservation as a new transaction,
            // then marks the source row as posted. pTag is the target reservation. Zero or below
            // means no target was chosen, and the early reservation for the charge's date is used
            // instead.
            int resID = pTag;
            int transID = -1;
            int productID = -1;

            decimal amountTotal;

            decimal costPrice = decimal.Zero;

            bool posted = false;
            string desc = "";
            var now = Methods.GetCurrentDate();

            try
            {
                string sqlSel;
                // Both source tables are read with the same five-column shape, so the
                // position-based reads below work for either one.
                if (pIsTelephone)
                {
                    sqlSel = "SELECT TelTransactionID,Description,Cost,TaxAmount,EffDate FROM SdTelTransactions WITH (NOLOCK) WHERE TelTransactionID=" + pPosTelID;
                }
                else
                {
                    sqlSel = "SELECT PosTransactionID,Description,Cost,TaxAmount,EffDate FROM SdPosTransactions WITH (NOLOCK) WHERE PosTransactionID=" + pPosTelID;
                } 


                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            transID = await DB.SQLGetId(SQLdta, 0);
                            desc = await DB.SQLGetString(SQLdta, 1);
                            amountTotal = await DB.SQLGetDecimal(SQLdta, 2);
                            costPrice = await DB.SQLGetDecimal(SQLdta, 3);

                            // The effective date falls back to now when EffDate is NULL or equals
                            // the SqlDateTime minimum; otherwise the stored EffDate is used. It
                            // may be replaced again by the reservation's arrival date further
                            // down.
                            now = await SQLdta.IsDBNullAsync(4) || Convert.ToDateTime(await DB.SQLGetDateTime(SQLdta, 4)) == SqlDateTime.MinValue.Value ? Methods.GetCurrentDate() : await DB.SQLGetDateTime(SQLdta, 4);

                            // A source row with a non-positive ID is not posted: posted stays
                            // false and the method returns false without an exception.
                            if (transID > 0)
                            {
                                //Get the Product ID
                                if (pIsTelephone)
                                {
                                    // The interface product ID is used only to find the product
                                    // type whose taxes apply. The transaction model is not given
                                    // this ProductID.
                                    productID = await SdhProduct.GetTELProductID(DB);
                                }
                                else
                                {
                                    productID = await SdhProduct.GetPOSProductID(DB);
                                }

                                var taxInfoList = await SdhTaxes.GetTaxInfos(SdhProduct.GetProductTypeID(productID));

                                // Only the first tax entry counts. Because of the i == 0 test,
                                // taxID becomes the first entry's TaxID when that entry is active,
                                // and stays -1 when it is inactive or the list is empty, whatever
                                // later entries hold.
                                var taxID = -1;
                                if (taxInfoList != null)
                                {
                                    for (var i = 0; i < taxInfoList.Count; i++)
                                    {
                                        if (taxInfoList[i].mIsActive && i == 0)
                                        {
                                            if (taxInfoList[i].mIsActive)
                                            {
                                                taxID = taxInfoList[i].mTaxID;
                                            }
                                        }
                                    }
                                }
                                SdhReservationModel resModel = null;

                                // When the early reservation is found, its ID becomes resID, which
                                // is later written to the source row. When none is found, resID
                                // keeps the non-positive pTag.
                                if (resID <= 0)
                                {
                                    //No Check in date use the default early check in date from the first reservation for today
                                    resModel = await SdhReservation.GetEarlyReservation("", now.Date, DB);
                                    if (resModel != null)
                                    {
                                        resID = resModel.ReservationID;
                                    }
                                }
                                else
                                {
                                    //Get the Early Check In Date from the Reservation
                                    resModel = await SdhReservation.Load(resID, DB);
                                }

                                // When a reservation model exists, its DateArrival replaces the
                                // effective date. Without one, the source date or now is kept.
                                now = resModel?.DateArrival ?? now;

                                // The new transaction carries quantity 1, the source Amount, the
                                // source description as Comments, and an ExpenseTypeID of the
                                // telephone or POS sub-type.
                                var model = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.POS)
                                {
                                    DateEffective = now,
                                    Quantity = 1,
                                    UserID = pActiveUserID,
                                    Comments = $@"{desc}",
                                    ExpenseTypeID = (int)(pIsTelephone ? TransactionSubType.Tel : TransactionSubType.Pos),
                                    Amount = amountTotal,
                                    CostPrice = costPrice,
                                    Tax1ID = taxID
                                };

                                // A conference reservation links the transaction through
                                // ConfResID. ReservationID is set to pTag only when the model has
                                // none yet.
                                if (resModel != null)
                                {
                                    if (resModel.IsConference)
                                    {
                                        model.ConfResID = resModel.ConfResID;
                                        model.CostPrice = -1; // mark for stock hold processing

                                        if (model.ReservationID <= 0)
                                        {
                                            model.ReservationID = pTag;
                                        }
                                    }
                                }

                                model.Saved = false;

                                // A card reference is cleared unless the model has both a payment
                                // device and a payment type.
                                if (model.PaymentDeviceID <= 0 || model.PaymentTypeID <= 0)
                                {
                                    model.CreditCardReference = string.Empty;
                                }


                                // SaveNew receives the model's own account, reservation, product
                                // and payment type. posted becomes true only if SaveNew reports
                                // Saved.
                                model = await SdhTransaction.SaveNew(model, model.AccountID, model.ReservationID, model.ProductID, model.PaymentTypeID, false, pActiveUserID);

                                if (model.Saved)
                                {
                                    posted = true;
                                }
                            }

                            // The source row is updated only after a successful save: AccountID is
                            // set to -1, ReservationID to resID, and IsPosted to true. The UPDATE
                            // is run through ExecuteReader on the same handler, and the reader is
                            // drained and ignored. A failure here is rethrown even though the
                            // transaction has already been saved.
                            if (posted)
                            {
                                try
                                {
                                    if (pIsTelephone)
                                    {
                                        sqlSel = "UPDATE SdTelTransactions SET AccountID=" + DBUtils.SQLSetIdStr(-1) + ",ReservationID=" + DBUtils.SQLSetIdStr(resID) + ",IsPosted=" + DatabaseHandler.SQLBoolean(true) + " WHERE TelTransactionID=" + transID;
                                    }
                                    else
                                    {
                                        sqlSel = "UPDATE SdPosTransactions SET AccountID=" + DBUtils.SQLSetIdStr(-1) + ",ReservationID=" + DBUtils.SQLSetIdStr(resID) + ",IsPosted=" + DatabaseHandler.SQLBoolean(true) + " WHERE PosTransactionID=" + transID;
                                    }

                                    DB.CreateCommand(sqlSel);
                                    using (DbDataReader updateReader = await DB.ExecuteReader())
                                    {
                                        if (updateReader != null && updateReader.HasRows)
                                        {
                                            while (await updateReader.ReadAsync())
                                            {
                                                // ignore
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Could not delete values", ex);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including one in the source-row update, reaches the caller as
                // this wrapped exception.
                throw new Exception("Could not find transaction", ex);
            }

            return posted;
        }
        #endregion

        #region -- Interface Account --

        /// <summary>
        /// Post transactions to an account
        /// </summary>
        /// <param name="pIsTelephone">true telephone else POS</param>
        /// <param name="pTag">Id of the cust (account) or reservation the interface has been dragged to</param>
        /// <param name="pPosTelID">Id to load the transaction from</param>
        /// <param name="pActiveUserID">Id of the user posting the transaction</param>
        ///<returns>if the post was successful</returns>
        public static async Task<bool> PostInterfaceAccount(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID)
        {
            // Account counterpart of PostInterfaceReservation. It uses the same source read,
            // effective-date fallback and first-tax rule, but saves the charge against account
            // pTag with reservation -1. It does no reservation lookup or conference handling, so
            // the date is never replaced by an arrival date.
            int transID = -1;
            int productID = -1;

            decimal amountTotal;

            decimal costPrice = decimal.Zero;

            bool posted = false;
            string desc = "";
            var now = Methods.GetCurrentDate();

            try
            {
                string sqlSel;
                if (pIsTelephone)
                {
                    sqlSel = "SELECT TelTransactionID,Description,Cost,TaxAmount,EffDate FROM SdTelTransactions WITH (NOLOCK) WHERE TelTransactionID=" + pPosTelID;
                }
                else
                {
                    sqlSel = "SELECT PosTransactionID,Description,Cost,TaxAmount,EffDate FROM SdPosTransactions WITH (NOLOCK) WHERE PosTransactionID=" + pPosTelID;
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            transID = await DB.SQLGetId(SQLdta, 0);
                            desc = await DB.SQLGetString(SQLdta, 1);
                            amountTotal = await DB.SQLGetDecimal(SQLdta, 2);
                            costPrice = await DB.SQLGetDecimal(SQLdta, 3);
                            // The same effective-date rule applies: a NULL EffDate or the
                            // SqlDateTime minimum means now.
                            now = await SQLdta.IsDBNullAsync(4) || Convert.ToDateTime(await DB.SQLGetDateTime(SQLdta, 4)) == SqlDateTime.MinValue.Value ? Methods.GetCurrentDate() : await DB.SQLGetDateTime(SQLdta, 4);

                            if (transID > 0)
                            {
                                //Get the Product ID
                                if (pIsTelephone)
                                {
                                    productID = await SdhProduct.GetTELProductID(DB);
                                }
                                else
                                {
                                    productID = await SdhProduct.GetPOSProductID(DB);
                                }

                                var taxInfoList = await SdhTaxes.GetTaxInfos(SdhProduct.GetProductTypeID(productID));

                                // As in the reservation post, only the first tax entry can set
                                // taxID, and only when it is active.
                                var taxID = -1;
                                if (taxInfoList != null)
                                {
                                    for (var i = 0; i < taxInfoList.Count; i++)
                                    {
                                        if (taxInfoList[i].mIsActive && i == 0)
                                        {
                                            if (taxInfoList[i].mIsActive)
                                            {
                                                taxID = taxInfoList[i].mTaxID;
                                            }
                                        }
                                    }
                                }

                                var model = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.POS)
                                {
                                    DateEffective = now,
                                    Quantity = 1,
                                    UserID = pActiveUserID,
                                    Comments = $@"{desc}",
                                    ExpenseTypeID = (int)(pIsTelephone ? TransactionSubType.Tel : TransactionSubType.Pos),
                                    Amount = amountTotal,
                                    CostPrice = costPrice,
                                    Tax1ID = taxID
                                };

                                model.Saved = false;

                                if (model.PaymentDeviceID <= 0 || model.PaymentTypeID <= 0)
                                {
                                    model.CreditCardReference = string.Empty;
                                }

                                // pTag is passed to SaveNew as the account and -1 as the
                                // reservation. The model's own AccountID is not set before the
                                // call.
                                model = await SdhTransaction.SaveNew(model, pTag, -1, model.ProductID, model.PaymentTypeID, false, pActiveUserID);

                                if (model.Saved)
                                {
                                    posted = true;
                                }
                            }

                            // After a successful save, the source row is pointed at account pTag,
                            // its ReservationID is set to -1 and IsPosted is set. A failure in
                            // this step is rethrown although the transaction is already saved.
                            if (posted)
                            {
                                try
                                {
                                    if (pIsTelephone)
                                    {
                                        sqlSel = "UPDATE SdTelTransactions SET AccountID=" + DBUtils.SQLSetIdStr(pTag) + ",ReservationID=" + DBUtils.SQLSetIdStr(-1) + ",IsPosted=" + DatabaseHandler.SQLBoolean(true) + " WHERE TelTransactionID=" + transID;
                                    }
                                    else
                                    {
                                        sqlSel = "UPDATE SdPosTransactions SET AccountID=" + DBUtils.SQLSetIdStr(pTag) + ",ReservationID=" + DBUtils.SQLSetIdStr(-1) + ",IsPosted=" + DatabaseHandler.SQLBoolean(true) + " WHERE PosTransactionID=" + transID;
                                    }

                                    DB.CreateCommand(sqlSel);
                                    using (DbDataReader updateReader = await DB.ExecuteReader())
                                    {
                                        if (updateReader != null && updateReader.HasRows)
                                        {
                                            while (await updateReader.ReadAsync())
                                            {
                                                // ignore
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Could not delete values", ex);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not find transaction", ex);
            }

            return posted;
        }
        #endregion

        /// <summary>
        /// Returns all reservations that can be posted to yp
        /// </summary>
        /// <param name="pIsTelephone">true if TEL else POs</param>
        /// <param name="pPosTelID">The transaction ID</param>
        /// <returns>A list of reservations that can be posted to</returns>
        public static async Task<List<InterfaceResersPostStruct>> GetInterfacePostResersList(bool pIsTelephone, int pPosTelID)
        {
            // Lists reservations that a charge can be posted to. The charge's EffDate is read
            // first, and if the source row does not exist the list comes back empty. Otherwise it
            // returns active reservations that are not conference rooms and whose stay overlaps a
            // window from seven days before to seven days after that date, ordered by last name.
            bool found = false;
            DateTime date = Methods.GetCurrentDate();
            var items = new List<InterfaceResersPostStruct>();
            try
            {
                string sqlSel;
                if(pIsTelephone)
                {
                    sqlSel= "SELECT EffDate FROM SdTelTransactions WITH (NOLOCK) WHERE TelTransactionID=" + pPosTelID;
                }
                else
                {
                    sqlSel = "SELECT EffDate FROM SdPosTransactions WITH (NOLOCK) WHERE PosTransactionID=" + pPosTelID;
                }


                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // found is set only when a row is actually read, and the date is taken
                        // from that row. If the source row is missing, the reservation query never
                        // runs.
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                found = true;
                                date = await DB.SQLGetDateTime(SQLdta, 0);
                            }
                        }
                    }

                    if (found)
                    {
                        try
                        {
                            // SdContacts is addressed through SdlCache.GetSharedTableName, so the
                            // contact table name can differ from the plain name. The FULL OUTER
                            // JOIN on SdlProducts keeps reservations that have no product.
                            sqlSel = "SELECT ReservationID,Firstname,Lastname,Name,DateArrival,DateDepart,GroupName" +
                                     " FROM SdReservations WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") +
                                     " WITH (NOLOCK) ON SdReservations.ContactID=" +
                                     SdlCache.GetSharedTableName("SdContacts") +
                                     ".ContactID FULL OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID" +
                                     " WHERE DateArrival<=@DateArrival AND DateDepart>@DateDepart" +
                                     " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                     " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                                     " ORDER BY Lastname";


                            DB.CreateCommand(sqlSel);
                            // Window example: for a charge on day D, @DateArrival is midnight of
                            // D+7 and @DateDepart is midnight of D-7. Reservations arriving on or
                            // before D+7 and departing after D-7 qualify. Both bounds are cut to
                            // midnight by .Date.
                            DB.AddParameter("@DateArrival", DbType.DateTime, date.AddDays(7).Date, ParameterDirection.Input);
                            DB.AddParameter("@DateDepart", DbType.DateTime, date.AddDays(-7).Date, ParameterDirection.Input);
                            using (DbDataReader SQLdta = await DB.ExecuteReader())
                            {
                                if (SQLdta != null && SQLdta.HasRows)
                                {
                                    while (await SQLdta.ReadAsync())
                                    {
                                        string prod = "";
                                        InterfaceResersPostStruct item = new InterfaceResersPostStruct();

                                        // The display name uses the product name and falls back to
                                        // GroupName when the product name is empty.
                                        if (await DB.SQLGetString(SQLdta, 3) == "")
                                        {
                                            prod = (await DB.SQLGetString(SQLdta, 6)).Trim();
                                        }
                                        else
                                        {
                                            prod = (await DB.SQLGetString(SQLdta, 3)).Trim();
                                        }

                                        item.ReservationID = await DB.SQLGetId(SQLdta, 0);
                                        item.Firstname = (await DB.SQLGetString(SQLdta, 1)).Trim();
                                        item.Lastname = (await DB.SQLGetString(SQLdta, 2)).Trim();
                                        item.Name = prod;
                                        item.DateArrival = await DB.SQLGetDateTime(SQLdta, 4);
                                        item.DateDepart = await DB.SQLGetDateTime(SQLdta, 5);
                                        items.Add(item);

                                        item = new InterfaceResersPostStruct();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Could not read from database", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not find transaction", ex);
            }

            return items;
        }

        /// <summary>
        /// Get All the accounts that can be posted to
        /// </summary>
        /// <param name="pIsTelephone">True if telephone else false</param>
        /// <param name="pPosTelID">The Pos or tel trans</param>
        /// <returns>A list</returns>
        public static async Task<List<InterfaceAccountsPostStruct>> GetInterfacePostAccountList(bool pIsTelephone, int pPosTelID)
        {
            // Returns the accounts a charge can be posted to: active debtor accounts not blocked
            // for POS, ordered by name. The source row is only checked for existence, and if it is
            // missing the list is empty. The accounts table name comes from
            // SdlCache.GetSharedTableName.
            bool found = false;
            var items = new List<InterfaceAccountsPostStruct>();
            try
            {
                string sqlSel;
                if(pIsTelephone)
                {
                    sqlSel = "SELECT TelTransactionID FROM SdTelTransactions WITH (NOLOCK) WHERE TelTransactionID=" + pPosTelID;
                }
                else
                {
                    sqlSel = "SELECT PosTransactionID FROM SdPosTransactions WITH (NOLOCK) WHERE PosTransactionID=" + pPosTelID;
                }


                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            found = true;
                        }
                    }

                    if (found)
                    {
                        try
                        {
                            sqlSel = "SELECT AccountNumber,Name,AccountID" +
                                     " FROM  " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE BlockPos=" + DatabaseHandler.SQLBoolean(false) +
                                     " AND IsDebtor=" + DatabaseHandler.SQLBoolean(true) +
                                     " AND IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                     " ORDER BY Name";

                            DB.CreateCommand(sqlSel);

                            using (DbDataReader SQLdta = await DB.ExecuteReader())
                            {
                                if (SQLdta != null && SQLdta.HasRows)
                                {
                                    while (await SQLdta.ReadAsync())
                                    {
                                        InterfaceAccountsPostStruct item = new InterfaceAccountsPostStruct();
                                        // Account numbers are trimmed; names are kept as stored.
                                        item.AccountNumber = (await DB.SQLGetString(SQLdta, 0)).Trim();
                                        item.Name = (await DB.SQLGetString(SQLdta, 1));
                                        item.AccountID = await DB.SQLGetId(SQLdta, 2);
                                        items.Add(item);
                                        item = new InterfaceAccountsPostStruct();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Could not read from database", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not find transaction", ex);
            }

            return items;
        }


        /// <summary>
        /// Delete a Credit Note Pos Tab row from SdPosTabs
        /// NOT UNDER TRANSACTION
        /// </summary>
        /// <param name="pPosTabID">ID of the Original Pos Tab Row</param>
        /// <returns></returns>
        public static async Task DeleteCreditNotePosTab(int pPosTabID)
        {
            // Deletes every tab whose CNOrigPosTabID points at pPosTabID, so all credit tabs
            // raised against one original are removed in one statement. The original tab itself
            // does not match. The affected-row count is ignored.
            try
            {
                string sqlDel = "DELETE FROM SdPosTabs WHERE CNOrigPosTabID = " + pPosTabID;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlDel);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error deleting Pos Tab", ex);
            }
        }

        /// <summary>
        /// Builds the telephone interface list. With pUnpostedChecked, every unposted call is
        /// listed whatever its date, plus posted calls on or after pFilterDate. Without it, only
        /// calls on or after the date are listed, posted or not.
        /// </summary>
        public static async Task<List<TELInterfaceStruct>> GetTELInterfaceList(DateTime pFilterDate, bool pUnpostedChecked)
        {
            var items = new List<TELInterfaceStruct>();
            try
            {
                string sqlSel;
                if(pUnpostedChecked)
                {
                    sqlSel = "SELECT EffDate,ReservationID,AccountID,Extention,Description,Cost,PosName,IsPosted,TelTransactionID FROM SdTelTransactions WITH (NOLOCK)";
                    sqlSel = sqlSel + " WHERE IsPosted=" + DatabaseHandler.SQLBoolean(false);
                    // AND binds tighter than OR, so this reads as IsPosted false OR (EffDate in
                    // range AND IsPosted true).
                    sqlSel = sqlSel + " OR (EffDate>=@EffDate AND IsPosted=" + DatabaseHandler.SQLBoolean(true) + ")";
                }
                else
                {
                    sqlSel = "SELECT EffDate,ReservationID,AccountID,Extention,Description,Cost,PosName,IsPosted,TelTransactionID FROM SdTelTransactions WITH (NOLOCK)";
                    sqlSel += " WHERE EffDate>=@EffDate";
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    DB.AddParameter("@EffDate", DbType.DateTime, pFilterDate, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                TELInterfaceStruct item = new TELInterfaceStruct();
                                item.DateEffective = await DB.SQLGetDateTime(SQLdta, 0);
                                item.ReservationID = await DB.SQLGetId(SQLdta, 1);
                                item.AccountID = await DB.SQLGetId(SQLdta, 2);
                                // PostedToStr shows where a call went. A positive ReservationID
                                // gives 'Folio - ' plus the ID; otherwise a positive AccountID
                                // gives the account name from GarletorAccount.GetName, one extra
                                // database call per row; otherwise it is a single space.
                                if (item.ReservationID > 0)
                                {
                                    item.PostedToStr = "Folio - " + item.ReservationID;
                                }
                                else if (item.AccountID > 0)
                                {
                                    string name = await GarletorAccount.GetName(item.AccountID);
                                    item.PostedToStr = name;
                                }
                                else
                                {
                                    item.PostedToStr = " ";
                                }

                                // The Extention column is read through SQLGetId and shown as its
                                // number in From.
                                item.From = (await DB.SQLGetId(SQLdta, 3)).ToString();
                                string desc = await DB.SQLGetString(SQLdta, 4);
                                item.Comments = desc;
                                decimal cost = await DB.SQLGetDecimal(SQLdta, 5);
                                item.Amount = cost;
                                string posName = await DB.SQLGetString(SQLdta, 6);
                                item.PosName = posName;
                                item.IsPosted = SQLdta.GetBoolean(7);
                                item.PosTransactionID = await DB.SQLGetId(SQLdta, 8);

                                // Tag holds the TelTransactionID only for unposted rows and -1 for
                                // posted ones, so only unposted rows carry an ID that
                                // PostInterfaceReservation or PostInterfaceAccount can be given.
                                if (item.IsPosted)
                                {
                                    item.Tag = -1;
                                }
                                else
                                {
                                    item.Tag = item.PosTransactionID;
                                }

                                items.Add(item);

                                item = new TELInterfaceStruct();

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not read from database", ex);
            }
            return items;
        }

        /// <summary>
        /// Returns POS interface lines in one of three shapes. When POS restaurants are configured,
        /// lines come from SdTransactions with either of two external sale ID columns set, and the
        /// unposted checkbox is hidden. Otherwise, when pPOSSocketInterface is true, SdTransactions
        /// rows for the POS product are used. Otherwise rows come from SdPosTransactions with the
        /// same posted and unposted rules as the telephone list.
        /// </summary>
        public static async Task<POSInterfaceStructWrapper> GetPOSInterfaceList(DateTime pFilterDate, Boolean pPOSSocketInterface, bool pUnpostedChecked)
        {
            var wrapper = new POSInterfaceStructWrapper();
            wrapper.DisplayUnpostedTransCheckBox = true;
            var items = new List<POSInterfaceStruct>();
            try
            {
                var sqlSel = string.Empty;

                var posRestaurantsList = await TabletPOSInterface.LoadPOSRestaurants();

                // The restaurant test comes first: with restaurants configured, the socket filter
                // is not used even when pPOSSocketInterface is true.
                if (pPOSSocketInterface || posRestaurantsList?.Count > 0)
                {
                    using (var DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        var whereClause = "";
                        //if we need to filter with unPosted trans check box
                        if (posRestaurantsList?.Count > 0)
                        {
                            wrapper.DisplayUnpostedTransCheckBox = false;
                            whereClause += " WHERE DateEffective>=@DateEffective AND (LightSpeedPaymentID IS NOT NULL OR LightSpeedSaleLineID IS NOT NULL)";
                        }
                        else if (pPOSSocketInterface)
                        {
                            // The POS product ID is looked up on the same handler and written into
                            // the WHERE text before the command is created.
                            var posProdId = await SdhProduct.GetPOSProductID(DB);
                            whereClause += " WHERE DateEffective>=@DateEffective AND ProductID=" + posProdId;
                        }

                        sqlSel = "SELECT DateEffective,ReservationID,AccountID,Comments,Amount FROM SdTransactions WITH (NOLOCK)";
                        sqlSel += whereClause;

                        DB.CreateCommand(sqlSel);
                        // pFilterDate is always bound. On both transaction-table paths only lines
                        // effective on or after it are returned, and pUnpostedChecked has no
                        // effect there.
                        DB.AddParameter("@DateEffective", DbType.DateTime, pFilterDate, ParameterDirection.Input);

                        using (var SQLdta = await DB.ExecuteReader())
                        {
                            if (SQLdta != null && SQLdta.HasRows)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    var item = new POSInterfaceStruct();
                                    item.DateEffective = await DB.SQLGetDateTime(SQLdta, 0);
                                    item.ReservationID = await DB.SQLGetId(SQLdta, 1);
                                    item.AccountID = await DB.SQLGetId(SQLdta, 2);

                                    if (item.ReservationID > 0)
                                    {
                                        item.PostedToStr = "Folio - " + item.ReservationID;
                                    }
                                    else if (item.AccountID > 0)
                                    {
                                        var name = await GarletorAccount.GetName(item.AccountID);
                                        item.PostedToStr = name;
                                    }
                                    else
                                    {
                                        item.PostedToStr = " ";
                                    }

                                    // Transaction-table rows have no source or posted state, so
                                    // From is a space and Tag is -1 for every row, which leaves
                                    // nothing in this shape for a post call.
                                    item.From = " ";
                                    var desc = await DB.SQLGetString(SQLdta, 3);
                                    item.Comments = desc;
                                    var cost = await DB.SQLGetDecimal(SQLdta, 4);
                                    item.Amount = cost;
                                    item.Tag = -1;

                                    items.Add(item);

                                    item = new POSInterfaceStruct();

                                }
                            }
                        }
                    }
                }
                else
                {
                    // Fallback path: SdPosTransactions, whose Reference column becomes From.
                    sqlSel = "SELECT EffDate,ReservationID,AccountID,Reference,Description,Cost,PosName,IsPosted,PosTransactionID FROM SdPosTransactions WITH (NOLOCK)";
                    if (pUnpostedChecked)
                    {
                        // Same precedence as the telephone list: unposted lines of any date, or
                        // posted lines from pFilterDate on.
                        sqlSel = sqlSel + " WHERE IsPosted=" + DatabaseHandler.SQLBoolean(false);
                        sqlSel = sqlSel + " OR (EffDate>=@EffDate AND IsPosted=" + DatabaseHandler.SQLBoolean(true) + ")";
                    }
                    else
                    {
                        sqlSel = sqlSel + " WHERE EffDate>=@EffDate";
                    }

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sqlSel);
                        DB.AddParameter("@EffDate", DbType.DateTime, pFilterDate, ParameterDirection.Input);

                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            if (SQLdta != null && SQLdta.HasRows)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    POSInterfaceStruct item = new POSInterfaceStruct();
                                    item.DateEffective = await DB.SQLGetDateTime(SQLdta, 0);
                                    item.ReservationID = await DB.SQLGetId(SQLdta, 1);
                                    item.AccountID = await DB.SQLGetId(SQLdta, 2);
                                    if (item.ReservationID > 0)
                                    {
                                        item.PostedToStr = "Folio - " + item.ReservationID;
                                    }
                                    else if (item.AccountID > 0)
                                    {
                                        string name = await GarletorAccount.GetName(item.AccountID);
                                        item.PostedToStr = name;
                                    }
                                    else
                                    {
                                        item.PostedToStr = " ";
                                    }

                                    string from = await DB.SQLGetString(SQLdta, 3);
                                    item.From = from;
                                    string desc = await DB.SQLGetString(SQLdta, 4);
                                    item.Comments = desc;
                                    decimal cost = await DB.SQLGetDecimal(SQLdta, 5);
                                    item.Amount = cost;
                                    string posName = await DB.SQLGetString(SQLdta, 6);
                                    item.PosName = posName;
                                    item.IsPosted = SQLdta.GetBoolean(7);
                                    item.PosTransactionID = await DB.SQLGetId(SQLdta, 8);

                                    if (item.IsPosted)
                                    {
                                        item.Tag = -1;
                                    }
                                    else
                                    {
                                        item.Tag = item.PosTransactionID;
                                    }

                                    items.Add(item);

                                    item = new POSInterfaceStruct();

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not read from database", ex);
            }

            wrapper.Trans = items;
            return wrapper;
        }

        /// <summary>
        /// Archives old interface folders under a History subfolder of the POS directory. Paths are
        /// built by joining strings, so the configured directory must end with a path separator. A
        /// folder qualifies when it is not History, was created before yesterday and holds no .txt
        /// files. Its matching .fol file and then the folder itself move into History unless an
        /// item of that name is already there. It always returns true, and IO errors propagate to
        /// the caller.
        /// </summary>
        public static async Task<bool> ClearPOSInterfaceFiles()
        {
            var POSDirectory = await SdhProduct.GetPOSDirectory();
            if (POSDirectory != null)
            {
                if (System.IO.Directory.Exists(POSDirectory))
                {
                    // History is created on first use, so the moves below have a target.
                    if (!System.IO.Directory.Exists(POSDirectory + "History"))
                    {
                        System.IO.Directory.CreateDirectory(POSDirectory + "History");
                    }

                    var dir = new System.IO.DirectoryInfo(POSDirectory);

                    foreach (var subdir in dir.GetDirectories())
                    {
                        if (subdir.Name != "History")
                        {
                            // Example: with today as day D, a folder created on D-2 or earlier
                            // qualifies and one created on D-1 does not. Times of day are ignored
                            // because both sides use .Date.
                            if (subdir.CreationTime.Date < Methods.GetCurrentDate().Date.AddDays(-1))
                            {
                                //check contents
                                var Files = subdir.GetFiles("*.txt");

                                // A folder that still contains .txt files stays in place, so only
                                // emptied folders are archived.
                                if (Files == null || Files.Length == 0)
                                {
                                    // The .fol file sits beside the folder with the folder's name
                                    // plus '.fol'. It is moved only when it exists and History has
                                    // no file of that name, so an earlier archive is not
                                    // overwritten.
                                    if (System.IO.File.Exists(POSDirectory + subdir.Name + ".fol") && !System.IO.File.Exists(POSDirectory + @"History\" + subdir.Name + ".fol"))
                                    {
                                        System.IO.File.Move(POSDirectory + subdir.Name + ".fol", POSDirectory + @"History\" + subdir.Name + ".fol");
                                    }

                                    if (!System.IO.Directory.Exists(POSDirectory + @"History\" + subdir.Name))
                                    {
                                        // The folder moves last, and only when History has no
                                        // folder of that name. Otherwise it stays and is checked
                                        // again on the next run.
                                        subdir.MoveTo(POSDirectory + @"History\" + subdir.Name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This method will check if the POS is a Socket type of POS
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> IsPosSocket()
        {
            // Reads PosFileType for the active venue. Only a stored 1 returns true; any other
            // value, or no setup row, returns false. Unlike most lookups here, errors are not
            // caught or wrapped.
            string sqlSel = "SELECT PosFileType FROM SdPosSetup WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID;

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlSel);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (SQLdta != null && SQLdta.HasRows)
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            var posType = await DB.SQLGetId(SQLdta, 0);
                            return posType == 1;
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Determines if the pos tab id is closed
        /// </summary>
        /// <param name="pPosTabID">The PosTabID</param>
        /// <returns>true if it is</returns>
        public static async Task<bool> IsClosed(int pPosTabID)
        {
            // Non-positive IDs count as not closed without a query. A missing row or a NULL Closed
            // also gives false, and the loop reads one row and breaks.
            if(pPosTabID <= 0)
            {
                return false;
            }

            bool closed = false;

            try
            {
                string sqlSel = "SELECT Closed FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=" + pPosTabID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if(SQLdta != null && SQLdta.HasRows)
                        {
                            while(await SQLdta.ReadAsync())
                            {
                                closed = !(await SQLdta.IsDBNullAsync(0)) && SQLdta.GetBoolean(0);
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", e);
                throw new Exception("Error checking if PosTabID : " + pPosTabID + ", is closed",e);
            }

            return closed;
        }

        /// <summary>
        /// Determines if the pos tab id is IsLockedByPaymentProcess
        /// </summary>
        /// <param name="pPosTabID">The PosTabID</param>
        /// <returns>true if it is</returns>
        public static async Task<bool> IsLockedByPaymentProcess(int pPosTabID)
        {
            // Same shape as IsClosed, but on IsLockedByPaymentProcess: a non-positive ID, a
            // missing row or a NULL value all read as not locked.
            if(pPosTabID <= 0)
            {
                return false;
            }

            bool closed = false;

            try
            {
                string sqlSel = "SELECT IsLockedByPaymentProcess FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=" + pPosTabID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if(SQLdta != null && SQLdta.HasRows)
                        {
                            while(await SQLdta.ReadAsync())
                            {
                                closed = !(await SQLdta.IsDBNullAsync(0)) && SQLdta.GetBoolean(0);
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", e);
                throw new Exception("Error checking if PosTabID : " + pPosTabID + ", is IsLockedByPaymentProcess",e);
            }

            return closed;
        }

        /// <summary>
        /// Sets the payment lock without checking its current value, so the result only says that
        /// exactly one row matched, whatever the previous value was.
        /// </summary>
        public static async Task<bool> LockForPaymentProcess(int pPosTabID)
        {
            bool updated = false;

            try
            {
                string sqlSel = "UPDATE SdPosTabs SET IsLockedByPaymentProcess=" + DatabaseHandler.SQLBoolean(true) + " WHERE PosTabID=" + pPosTabID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    updated = (await DB.ExecuteNonQuery() == 1);
                }
            }
            catch(Exception e)
            {
                throw new Exception("Error locking Pos Tab: " + pPosTabID,e);
            }

            return updated;
        }

        /// <summary>
        /// Clears the lock in the same way. In this class only this method clears
        /// IsLockedByPaymentProcess; Save and CloseTable do not write that column.
        /// </summary>
        public static async Task<bool> UnLockFromPaymentProcess(int pPosTabID)
        {
            bool updated = false;

            try
            {
                string sqlSel = "UPDATE SdPosTabs SET IsLockedByPaymentProcess=" + DatabaseHandler.SQLBoolean(false) + " WHERE PosTabID=" + pPosTabID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    updated = (await DB.ExecuteNonQuery() == 1);
                }
            }
            catch(Exception e)
            {
                throw new Exception("Error unlocking Pos Tab: " + pPosTabID,e);
            }

            return updated;
        }
        
        /// <summary>
        /// This method will update the Table Table in the DB with the UserID who has taken hold of this table
        /// </summary>
        /// <param name="pPosTabID">The Pos Tab ID to which the user will take ownership</param>
        /// <param name="pTakeHold">A bool which tells whether we are taking hold or releasing the table.true for taking hold of a table</param>
        /// <param name="pActiveUserID">UserID of the current logged in user.This is to take hold</param>
        /// <param name="pSupervisorID">Supervisor overriding table hold. This is required for tracking audit </param>
        /// <returns>True if table latest owner was updated in the DB</returns>
        public static async Task<bool> UpdateHeldByUserID(int pPosTabID, bool pTakeHold, int pActiveUserID, int pSupervisorID)
        {
            // Takes or releases the hold on a table. Taking hold writes pActiveUserID into
            // HeldByUserID, and releasing writes -1. The previous holder is read first so an
            // activity entry can be written when the hold changes hands or a supervisor overrides.
            // For example, if user 7 holds the table and user 9 takes hold, the change is logged;
            // user 7 taking it again without a supervisor is not logged.
            bool updated = false;
            int userID = -1;

            // This read runs before the argument checks and outside the try, so its wrapped
            // exception reaches the caller rather than becoming false. For a non-positive PosTabID
            // it returns -1 without querying.
            int tableHeldByUserID = await GetHeldByUserID(pPosTabID);

            // A non-positive active user is rejected for both taking and releasing, so a release
            // must also pass a valid user.
            if (pPosTabID <= 0 || pActiveUserID <= 0)
            {
                return false;
            }

            if (pTakeHold)
            {
                if (pActiveUserID <= 0)
                {
                    return false;
                }
                userID = pActiveUserID;
            }

            try
            {
                if (pPosTabID > 0)
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        // The new holder is written with DBUtils.SQLSetIdStr, the same literal
                        // helper Save uses for HeldByUserID, so -1 is rendered the same way by
                        // both.
                        DB.CreateCommand("UPDATE SdPosTabs SET HeldByUserID=" + DBUtils.SQLSetIdStr(userID)
                                         + " WHERE PosTabID=" + pPosTabID);
                        int result = await DB.ExecuteNonQuery();
                        updated = result > 0;

                        // The activity is logged only after a successful update that took over a
                        // table someone already held; taking a free table (-1) writes no entry.
                        // The single & is the non-short-circuit operator, but it gives the same
                        // result on bools.
                        if (updated & pTakeHold && tableHeldByUserID > 0)
                        {
                            if (tableHeldByUserID != pActiveUserID || pSupervisorID > 0)
                            {
                                await addTakeHoldActivity(pPosTabID, pActiveUserID, pSupervisorID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the UPDATE are logged and reported as false rather than thrown.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                return false;
            }

            return updated;
        }

        /// <summary>
        /// Writes the hold change to the POS activity log, keyed on the tab. The text reads like
        /// 'Table : T5 - waiter1, has taken hold of this table. Supervisor Override by super1.' Any
        /// failure is logged and not rethrown, so the hold update still counts as done.
        /// </summary>
        private static async Task addTakeHoldActivity(int pPosTabID, int pActiveUserID, int pSupervisorID)
        {
            try
            {
                var tableName = await GetName(pPosTabID);
                var desc = "Table : " + tableName + " - " + getLoginName(pActiveUserID) + ", has taken hold of this table.";
                if (pSupervisorID > 0)
                {
                    desc += " Supervisor Override by " + getLoginName(pSupervisorID) + ".";
                }
                await SdlActivityLog.AddActivity(desc, ActivityCategory.POS, pPosTabID, pActiveUserID);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not write the take hold activity for Pos Tab: " + pPosTabID, ex);
            }
        }

        /// <summary>
        /// Falls back to 'User #' plus the ID when SdlUser has no such user, so the log text can
        /// always be built.
        /// </summary>
        private static string getLoginName(int pUserID)
        {
            var user = SdlUser.GetUserFromUserID(pUserID);
            if (user == null)
            {
                return "User #" + pUserID;
            }

            return user.LoginName;
        }

        /// <summary>
        /// Returns -1 for a non-positive ID or a missing row; otherwise it returns the value from
        /// SQLGetId. Errors are logged and rethrown wrapped.
        /// </summary>
        public static async Task<int> GetHeldByUserID(int pPosTabID)
        {
            if(pPosTabID <= 0)
            {
                return -1;
            }

            int userID = -1;

            try
            {
                string sqlSel = "SELECT HeldByUserID FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=" + pPosTabID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);
                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if(SQLdta != null && SQLdta.HasRows)
                        {
                            while(await SQLdta.ReadAsync())
                            {
                                userID = await DB.SQLGetId(SQLdta, 0);
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", e);
                throw new Exception("Error getting Held By User ID", e);
            }

            return userID;
        }


        /// <summary>
        /// Resolves the tab owner's name through SdlUser.GetUserFirstLastName. It returns empty for
        /// a non-positive ID, a missing row or a NULL UserID, and wraps database errors.
        /// </summary>
        internal static async Task<string> GetTableOwnerName(int pPosTabID)
        {
            string waiterName = String.Empty;

            if(pPosTabID <= 0)
            {
                return waiterName;
            }

            try
            {
                string sqlSel = "SELECT UserID FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=" + pPosTabID;

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);

                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if(SQLdta != null && SQLdta.HasRows)
                        {
                            if(await SQLdta.ReadAsync())
                            {
                                if(!(await SQLdta.IsDBNullAsync(0)))
                                {
                                    waiterName = SdlUser.GetUserFirstLastName(SQLdta.GetInt32(0));
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                throw new Exception("Error loading PosTab Owners Name",e);
            }

            return waiterName;
        }

        /// <summary>
        /// This method will return the Plate control categories for the venue
        /// </summary>
        /// <returns>List containing ID's' of the categories setup</returns>
        public static async Task<List<int>> GetPlateControlCategories()
        {
            // Returns the IDs of active product types flagged PlateControl, dropping any
            // non-positive ID. PosTabHasPlateControlItem applies a similar category test directly
            // in SQL.
            List<int> categoryIDs = new List<int>();

            try
            {
                string sqlSel = "SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE PlateControl=" + DatabaseHandler.SQLBoolean(true) + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSel);

                    using(DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if(SQLdta != null && SQLdta.HasRows)
                        {
                            while(await SQLdta.ReadAsync())
                            {
                                // SQLGetId is called twice per row, once to test and once to add;
                                // both calls read the same column of the current row.
                                if(await DB.SQLGetId(SQLdta, 0) > 0)
                                {
                                    categoryIDs.Add(await DB.SQLGetId(SQLdta, 0));
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                throw new Exception("Could not Get Plate Control Categories", e);
            }

            return categoryIDs;
        }

        /// <summary>
        /// Checks if a POS Tab has any plate control items in it
        /// </summary>
        /// <param name="pPosTabID">ID of the POS Tab</param>
        /// <returns>True if it does otherwise false</returns>
        public static async Task<bool> PosTabHasPlateControlItem(int pPosTabID)
        {
            // Returns true when the tab has at least one printed, uncancelled product line in a
            // plate-control category that is not yet plated and whose Comments contain no '*'. TOP
            // 1 keeps the result to one row, and the first row returns at once. There is no
            // try/catch, so database errors reach the caller unwrapped.
            bool hasPlateControledItem = false;

            string sqlSel = "SELECT TOP 1 TransactionID FROM SdTransactions WITH (NOLOCK) WHERE PosTabID=" + pPosTabID + " AND CategoryID IN (SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE PlateControl=" + DatabaseHandler.SQLBoolean(true) + ") AND HasBeenPlated=" + DatabaseHandler.SQLBoolean(false) + " AND IsPOSPrinted=" + DatabaseHandler.SQLBoolean(true) + " AND Cancel_TransactionID IS NULL AND ProductID IS NOT NULL  AND Comments NOT LIKE '%*%'";

            using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlSel);

                using(DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if(SQLdta != null && SQLdta.HasRows)
                    {
                        while(await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0) > 0;
                        }
                    }
                }
            }

            return hasPlateControledItem;
        }

        /// <summary>
        /// Loads all the reservations that are In House on the venue (IE Check In) for POS use
        /// </summary>
        /// <returns>List of ReservationStruct</returns>
        public static async Task<List<ReserTagInfo>> LoadInHouseReservations()
        {
            // Builds the billable targets for in-house guests. Each is a ReserTagInfo holding a
            // reservation, a display name, an account or contact ID, and that target's unprocessed
            // swappable products. One reservation can yield several tags: its other account, agent
            // and second agent accounts, the guest contact, and for conferences its bill accounts
            // too. When a remote hosted POS is configured, the local query is skipped and guests
            // come from PosSocketAPI.
            List<ReserTagInfo> itemList = new List<ReserTagInfo>();
            // ResIDs records reservations already expanded. The join returns one row per
            // reservation contact, and only the first row of each reservation builds the account
            // tags.
            List<int> ResIDs = new List<int>();
            string sqlSel = string.Empty;

            // Position map: 0 ReservationID, 1 IsConference, 2 product Name, 3 product
            // Description, 4 and 5 arrival and departure, 6 the contact from
            // SxReservationContacts, 7 Other_AccountID, 8 Agent_AccountID, 9 Agent2_AccountID, 11
            // and 12 the contact's first and last names, 13 to 15 the POS block flags of the
            // other, agent and second agent accounts, 16 the contact's block flag. ISNULL makes a
            // missing block flag read as 0.
            sqlSel = "SELECT SdReservations.ReservationID,SdReservations.IsConference,SdlProducts.Name,SdlProducts.Description" +
                     ",SdReservations.DateArrival,SdReservations.DateDepart,SxReservationContacts.ContactID" +
                     ",SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.Agent2_AccountID,SdReservations.GroupName" +
                     ",(SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID=SxReservationContacts.ContactID)" +
                     ",(SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID=SxReservationContacts.ContactID)" +
                     ",isnull((SELECT BlockPOS FROM SdAccounts WITH (NOLOCK) WHERE AccountID = SdReservations.Other_AccountID),0) AS BlockOtherFromPOS" +
                     ",isnull((SELECT BlockPOS FROM SdAccounts WITH (NOLOCK) WHERE AccountID = SdReservations.Agent_AccountID),0) AS BlockAgentFromPOS" +
                     ",isnull((SELECT BlockPOS FROM SdAccounts WITH (NOLOCK) WHERE AccountID = SdReservations.Agent2_AccountID),0) AS BlockAgent2FromPOS" +
                     ",isnull((SELECT BlockFromPOS FROM SdContacts WITH (NOLOCK) WHERE ContactID = SdReservations.ContactID),0) AS BlockContactFromPOS" +
                     ",SdReservations.Account_ContactID" +
                     " FROM SdReservations WITH (NOLOCK) INNER JOIN SxReservationContacts WITH (NOLOCK) ON SxReservationContacts.ReservationID=SdReservations.ReservationID" +
                     " FULL OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID" +
                     " WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                     " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                     " AND SdReservations.POSBlock=" + DatabaseHandler.SQLBoolean(false) +
                     " AND SdReservations.IsTentative=" + DatabaseHandler.SQLBoolean(false) +
                     " AND (SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(true) +
                     " OR (SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND SxReservationContacts.HaveAccount=" + DatabaseHandler.SQLBoolean(true) + "))";

            // The base filters keep active reservations that are not conference rooms, not
            // POS-blocked and not tentative. Non-conference reservations also need a contact link
            // with HaveAccount set. Status must be InHouse, and LocalCheckedOut guests are
            // admitted as well when the venue's ActiveOutsInPOS is set.
            if(SdlCache.ActiveVenue.ActiveOutsInPOS)
            {
                sqlSel += " AND (SdReservations.ReservationStatusID="
                          + (int)ReservationStatuses.InHouse
                          + " OR SdReservations.ReservationStatusID="
                          + (int)ReservationStatuses.LocalCheckedOut
                          + ")";
            }
            else
            {
                sqlSel += " AND SdReservations.ReservationStatusID="
                          + (int)ReservationStatuses.InHouse;
            }

            sqlSel = sqlSel + " AND SdReservations.NoShow =" + DatabaseHandler.SQLBoolean(false);
            // No-shows are excluded. The ORDER BY gives room names a natural order: numeric names
            // are left-padded with zeros to 21 characters, so '2' sorts ahead of '10', and other
            // names are cut to their first 21 characters.
            sqlSel += "  ORDER BY Case When IsNumeric(SdlProducts.Name) = 1 then Right(Replicate('0',21) + SdlProducts.Name, 21) When IsNumeric(SdlProducts.Name) = 0 then Left(SdlProducts.Name + Replicate('',21), 21) Else SdlProducts.Name End";

            try
            {
                // The local query runs only when no remote hosted POS is configured, meaning
                // RemotePOSHostedURL is empty or RemotePOSHostedVenueID is not positive. The SQL
                // text above is built either way.
                if (string.IsNullOrEmpty(SdlCache.ActiveVenue.POSRemoteRes.RemotePOSHostedURL) ||
                    SdlCache.ActiveVenue.POSRemoteRes.RemotePOSHostedVenueID <= 0)
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sqlSel);
                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            if (SQLdta != null && SQLdta.HasRows)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    int resID = await DB.SQLGetId(SQLdta, 0);
                                    bool isConference = SQLdta.GetBoolean(1);
                                    string productName = await DB.SQLGetString(SQLdta, 2);
                                    string groupName = await DB.SQLGetString(SQLdta, 3);
                                    // The room label joins the product Name and the Description
                                    // column, which is read into groupName, for example '12 - Sea
                                    // View'.
                                    string room = productName.Trim() + " - " + groupName.Trim();
                                    DateTime arrival = await DB.SQLGetDateTime(SQLdta, 4);
                                    DateTime departure = await DB.SQLGetDateTime(SQLdta, 5);

                                    // The first row of a reservation builds its account and
                                    // contact tags. Later rows for the same reservation go to the
                                    // else branch and add one contact tag each.
                                    if (!ResIDs.Contains(resID))
                                    {
                                        ResIDs.Add(resID);
                                        int agentID = 0;
                                        if (isConference)
                                        {
                                            int contactID = await DB.SQLGetId(SQLdta, 6);
                                            int otherAccountID = await DB.SQLGetId(SQLdta, 7);
                                            agentID = await DB.SQLGetId(SQLdta, 8);

                                            // For a conference, the Agent_AccountID column is the
                                            // main account. Its tag is skipped when that account
                                            // is absent or blocked for POS; the block test reads
                                            // as not (flag present and true).
                                            if (!(!await SQLdta.IsDBNullAsync(14) && SQLdta.GetBoolean(14)) && agentID > 0)
                                            {
                                                ReserTagInfo tag = new ReserTagInfo
                                                {
                                                    ResID = resID,
                                                    IsConference = isConference,
                                                    Room = "Conference",
                                                    Arrival = arrival,
                                                    Departure = departure,
                                                    ContactID = contactID,
                                                    AccountID = agentID
                                                };
                                                // Account tags take their name from
                                                // GarletorAccount.GetName, trimmed. Every tag also
                                                // runs a GetResUnProcessedProducts query, so a
                                                // reservation with several parties costs several
                                                // product queries.
                                                tag.Name = (await GarletorAccount.GetName(tag.AccountID)).Trim();

                                                List<ReservationProductDetails> resProducts = await GetResUnProcessedProducts(tag.ResID, tag.AccountID, tag.ContactID);
                                                tag.Products = resProducts;

                                                itemList.Add(tag);
                                            }

                                            // The other account gets its own tag unless it is
                                            // blocked or equal to the agent account, so these two
                                            // columns do not tag the same account twice.
                                            if (!(!await SQLdta.IsDBNullAsync(13) && SQLdta.GetBoolean(13)) && otherAccountID > 0 && otherAccountID != agentID)
                                            {
                                                ReserTagInfo tag = new ReserTagInfo
                                                {
                                                    ResID = resID,
                                                    IsConference = isConference,
                                                    Room = "Conference",
                                                    Arrival = arrival,
                                                    Departure = departure,
                                                    ContactID = contactID,
                                                    AccountID = otherAccountID
                                                };
                                                tag.Name = (await GarletorAccount.GetName(tag.AccountID)).Trim();

                                                List<ReservationProductDetails> resProducts = await GetResUnProcessedProducts(tag.ResID, tag.AccountID, tag.ContactID);
                                                tag.Products = resProducts;

                                                itemList.Add(tag);
                                            }

                                            // The guest contact gets a tag with AccountID -1 and
                                            // the name from columns 11 and 12, unless the contact
                                            // is blocked.
                                            if (!(!await SQLdta.IsDBNullAsync(16) && SQLdta.GetBoolean(16)) && contactID > 0)
                                            {
                                                ReserTagInfo tag = new ReserTagInfo
                                                {
                                                    ResID = resID,
                                                    IsConference = isConference,
                                                    Room = "Conference",
                                                    Arrival = arrival,
                                                    Departure = departure,
                                                    ContactID = contactID,
                                                    AccountID = -1,
                                                    Name =
                                                        (await DB.SQLGetString(SQLdta, 11)).Trim() + " " +
                                                        (await DB.SQLGetString(SQLdta, 12)).Trim()
                                                };

                                                List<ReservationProductDetails> resProducts = await GetResUnProcessedProducts(tag.ResID, tag.AccountID, tag.ContactID);
                                                tag.Products = resProducts;

                                                itemList.Add(tag);
                                            }

                                            // More conference bill-to parties come from
                                            // SxReservationBillAccounts. A row is kept when either
                                            // its contact or its account is not POS-blocked. The
                                            // reservation ID is rendered by DBUtils.SQLSetIdParm.
                                            string sqlAccountContacts = "SELECT S.ContactID, S.AccountID FROM SxReservationBillAccounts S WITH (NOLOCK) WHERE S.ReservationID=" + DBUtils.SQLSetIdParm(resID)
                                                                        + " AND (S.ContactID IN (SELECT ContactID FROM SdContacts C WITH (NOLOCK) WHERE C.ContactID=S.ContactID AND BlockFromPOS=" + DatabaseHandler.SQLBoolean(false)
                                                                        + ") OR S.AccountID IN (SELECT AccountID FROM SdAccounts A WITH (NOLOCK) WHERE A.AccountID=S.AccountID AND BlockPOS=" + DatabaseHandler.SQLBoolean(false) + "))";

                                            try
                                            {
                                                DB.CreateCommand(sqlAccountContacts);
                                                using (DbDataReader SQLdta2 = await DB.ExecuteReader())
                                                {
                                                    if (SQLdta2 != null && SQLdta2.HasRows)
                                                    {
                                                        while (await SQLdta2.ReadAsync())
                                                        {
                                                            ReserTagInfo tag = new ReserTagInfo
                                                            {
                                                                ResID = resID,
                                                                IsConference = isConference,
                                                                Room = "Conference",
                                                                Arrival = arrival,
                                                                Departure = departure,
                                                                ContactID = await DB.SQLGetId(SQLdta2, 0),
                                                                AccountID = await DB.SQLGetId(SQLdta2, 1),
                                                            };

                                                            // A bill row's name comes from the account when
                                                            // AccountID is positive, otherwise from the contact
                                                            // as 'First - Last'. With neither, Name stays unset.
                                                            if (tag.AccountID > 0)
                                                            {
                                                                tag.Name = (await GarletorAccount.GetName(tag.AccountID)).Trim();
                                                            }
                                                            else if (tag.ContactID > 0)
                                                            {
                                                                SdlContactModel contact = await SdlContact.getContact(tag.ContactID);
                                                                if (contact != null)
                                                                {
                                                                    tag.Name = contact.Firstname + " - " + contact.Lastname;
                                                                }
                                                            }

                                                            List<ReservationProductDetails> prodList = await GetResUnProcessedProducts(tag.ResID, tag.AccountID, tag.ContactID);
                                                            tag.Products = prodList;

                                                            itemList.Add(tag);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                                                throw new Exception("Could not get other accounts on Conference", ex);
                                            }

                                            // Conferences are fully handled above, so the account
                                            // logic below for other reservations is skipped.
                                            continue;
                                        }

                                        // Other reservations: the other account is tagged with the
                                        // room label when it is positive and not blocked. Column
                                        // 13 is read with GetBoolean directly, and the ISNULL in
                                        // the query supplies 0 when the account row is missing.
                                        if (await DB.SQLGetId(SQLdta, 7) > 0 && !SQLdta.GetBoolean(13))
                                        {
                                            ReserTagInfo tag = new ReserTagInfo
                                            {
                                                ResID = resID,
                                                IsConference = isConference,
                                                Room = room,
                                                Arrival = arrival,
                                                Departure = departure,
                                                ContactID = -1,
                                                AccountID = await DB.SQLGetId(SQLdta, 7)
                                            };
                                            tag.Name = (await GarletorAccount.GetName(tag.AccountID)).Trim();

                                            List<ReservationProductDetails> prodList = await GetResUnProcessedProducts(tag.ResID, tag.AccountID, tag.ContactID);
                                            tag.Products = prodList;

                                            itemList.Add(tag);
                                        }

                                        // The agent account is shown only when it is positive and
                                        // differs from the other account. With Other 5 and Agent 5
                                        // there is no agent tag; with Other 5 and Agent 6 there is
                                        // one.
                                        bool showAccount = await DB.SQLGetId(SQLdta, 8) > 0;
                                        if (showAccount)
                                        {
                                            agentID = await DB.SQLGetId(SQLdta, 8);
                                            int resAgentID = await DB.SQLGetId(SQLdta, 7);
                                            showAccount = agentID != resAgentID;
                                        }

                                        if (showAccount && !SQLdta.GetBoolean(14))
                                        {
                                            ReserTagInfo tag = new ReserTagInfo
                                            {
                                                ResID = resID,
                                                IsConference = isConference,
                                                Room = room,
                                                Arrival = arrival,
                                                Departure = departure,
                                                ContactID = -1,
                                                AccountID = await DB.SQLGetId(SQLdta, 8)
                                            };
                                            tag.Name = (await GarletorAccount.GetName(tag.AccountID)).Trim();

                                            List<ReservationProductDetails> prodList = await GetResUnProcessedProducts(tag.ResID, tag.AccountID, tag.ContactID);
                                            tag.Products = prodList;

                                            itemList.Add(tag);
                                        }

                                        // The second agent must differ from both the other account
                                        // and the first agent. With Other 5, Agent 6 and Agent2 6
                                        // no extra tag is made; with Agent2 8 one is.
                                        showAccount = await DB.SQLGetId(SQLdta, 9) > 0;
                                        if (showAccount)
                                        {
                                            agentID = await DB.SQLGetId(SQLdta, 9);
                                            int resAgentID = await DB.SQLGetId(SQLdta, 7);
                                            showAccount = agentID != resAgentID;
                                        }
                                        bool showCom = showAccount;
                                        if (showCom)
                                        {
                                            agentID = await DB.SQLGetId(SQLdta, 9);
                                            int resAgentID = await DB.SQLGetId(SQLdta, 8);
                                            showCom = agentID != resAgentID;
                                        }

                                        if (showCom && !SQLdta.GetBoolean(15))
                                        {
                                            ReserTagInfo tag = new ReserTagInfo
                                            {
                                                ResID = resID,
                                                IsConference = isConference,
                                                Room = room,
                                                Arrival = arrival,
                                                Departure = departure,
                                                ContactID = -1,
                                                AccountID = await DB.SQLGetId(SQLdta, 9)
                                            };
                                            tag.Name = (await GarletorAccount.GetName(tag.AccountID)).Trim();

                                            List<ReservationProductDetails> prodList = await GetResUnProcessedProducts(tag.ResID, tag.AccountID, tag.ContactID);
                                            tag.Products = prodList;

                                            itemList.Add(tag);
                                        }

                                        // The guest contact is tagged unless its block flag is
                                        // set; its ContactID is the one this row took from
                                        // SxReservationContacts.
                                        if (!SQLdta.GetBoolean(16))
                                        {
                                            ReserTagInfo tag = new ReserTagInfo
                                            {
                                                ResID = resID,
                                                IsConference = isConference,
                                                Room = room,
                                                Arrival = arrival,
                                                Departure = departure,
                                                ContactID = await DB.SQLGetId(SQLdta, 6),
                                                AccountID = -1,
                                                Name = (await DB.SQLGetString(SQLdta, 11)).Trim() + " " + (await DB.SQLGetString(SQLdta, 12)).Trim()
                                            };

                                            List<ReservationProductDetails> prodList = await GetResUnProcessedProducts(tag.ResID, tag.AccountID, tag.ContactID);
                                            tag.Products = prodList;

                                            itemList.Add(tag);
                                        }
                                    }
                                    else
                                    {
                                        // A later row of an already-seen reservation adds only
                                        // that row's contact, labelled 'Conference' when the
                                        // reservation is a conference.
                                        ReserTagInfo tag = new ReserTagInfo
                                        {
                                            ResID = resID,
                                            IsConference = isConference,
                                            Room = room,
                                            Arrival = arrival,
                                            Departure = departure,
                                            ContactID = await DB.SQLGetId(SQLdta, 6),
                                            AccountID = -1
                                        };


                                        if (isConference)
                                        {
                                            tag.Room = "Conference";
                                        }

                                        tag.Name = (await DB.SQLGetString(SQLdta, 11)).Trim() + " " +
                                                   (await DB.SQLGetString(SQLdta, 12)).Trim();

                                        List<ReservationProductDetails> prodList = await GetResUnProcessedProducts(tag.ResID, tag.AccountID, tag.ContactID);
                                        tag.Products = prodList;

                                        itemList.Add(tag);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Remote path: guests come from PosSocketAPI when CanBeUsed is true; otherwise
                    // the list stays empty. These tags carry no account, contact or products, have
                    // ProductCount -1, and use the guest's last name as Name.
                    List<POSRemoteResInHouseGuests> resList = new List<POSRemoteResInHouseGuests>();
                    PosSocketAPI API = new PosSocketAPI();

                    if (API.CanBeUsed)
                    {
                        resList = API.GetInHouseGuests();
                    }

                    foreach (POSRemoteResInHouseGuests item in resList)
                    {
                        itemList.Add(new ReserTagInfo { ResID = item.ReservationID
                                                        , ContactID = -1
                                                        , AccountID = -1
                                                        , Name = item.LastName
                                                        , Room = item.RoomName
                                                        , IsConference = false
                                                        , Arrival = item.DateArrival
                                                        , Departure = item.DateDepart
                                                        , ProductCount = -1 });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in either path is logged and rethrown as one wrapped exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                throw new Exception("Could not find reservations", ex);
            }

            return itemList;
        }

        /// <summary>
        /// Returns swappable, not yet consumed consumable products already charged to a reservation
        /// that have not been through stock, invoicing or a POS tab. A non-positive reservation ID
        /// returns an empty list at once.
        /// </summary>
        public static async Task<List<ReservationProductDetails>> GetResUnProcessedProducts(int pResID, int pAccID, int pContactID)
        {
            List<ReservationProductDetails> resProdsList = new List<ReservationProductDetails>();

            if (pResID <= 0)
            {
                return resProdsList;
            }

            // Row filters: positive product and quantity; stock neither updated nor excluded; not
            // cancelled; no POS tab; no invoice link; a product type whose ProductTypeType is
            // ConsumepProd; and an effective date after the latest stock take in the same storage
            // area, for either this product or the product that names it as SmallUnitProductID.
            // The target filter at the end narrows by account or contact.
            string sqlSel = "SELECT ProductID,Quantity,TransactionID,UnitPrice,Amount,DateEffective " +
                            ",(SELECT Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId=SdTransactions.ProductId) " +
                            " ,(SELECT BlockPOS FROM SdlProducts P, SdlProductTypes PT WITH (NOLOCK) WHERE (P.ProductTypeID=PT.ProductTypeID AND P.ProductId=SdTransactions.ProductId)) AS BlockedPOS " +
                            " ,(SELECT PT.Name FROM SdlProducts P, SdlProductTypes PT WITH (NOLOCK) WHERE (P.ProductTypeID=PT.ProductTypeID AND P.ProductId=SdTransactions.ProductId)) AS ProductTypeName " +
                            " ,ConsumedIndicator" +
                            " ,(SELECT MaySwopInPOS FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId=SdTransactions.ProductId) AS MaySwopInPOS" +
                            " ,(SELECT (ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')) FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId = (SELECT R.ProductId FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationId=" + DBUtils.SQLSetIdStr(pResID) + ")) AS RoomName" +
                            " FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.ProductID > 0) AND (SdTransactions.Quantity > 0) AND (SdTransactions.StockUpdated=" + DatabaseHandler.SQLBoolean(false) + ")" +
                            " AND (SdTransactions.StockExcluded=" + DatabaseHandler.SQLBoolean(false) + ")" +
                            " AND (SdTransactions.DateEffective>(SELECT ISNULL(MAX(SdlStockTake.StockTakeDateTime),'2000/01/01') FROM SdlStockTake WITH (NOLOCK) WHERE ((SdlStockTake.ProductID=SdTransactions.ProductID)" +
                            " OR (SdlStockTake.ProductID=(SELECT ISNULL(ProductID,-1) FROM SdlProducts WITH (NOLOCK) WHERE SmallUnitProductID=SdTransactions.ProductID))) AND SdlStockTake.StorageAreaID=SdTransactions.StorageAreaID))" +
                            " AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SdTransactions.DateEffective<DATEADD(ms, -3, DATEDIFF(dd, 0, @CurrentDate) + 1)) AND PosTabID IS NULL" +
                            " AND (SdTransactions.ProductId IN (SELECT P.ProductId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeId IN (SELECT PT.ProductTypeId FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType=" + (int)ProductTypeTypes.ConsumepProd + ")))" +
                            " AND (SELECT Max(InvoiceID) FROM SxInvoiceTransaction WITH (NOLOCK) WHERE TransactionID=SdTransactions.TransactionID) IS NULL" +
                            " AND ReservationID=" + DBUtils.SQLSetIdStr(pResID) + (pAccID > 0 ? " AND AccountID=" + pAccID : "") + (pAccID <= 0 && pContactID > 0 ? " AND ContactID=" + pContactID : "");

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Target narrowing: a positive pAccID keeps only that account's lines.
                    // Otherwise a positive pContactID keeps that contact's lines. When both are
                    // non-positive, every qualifying line on the reservation is returned.
                    string sqlSelData = sqlSel;

                    DB.CreateCommand(sqlSelData);

                    // DATEADD(ms, -3, DATEDIFF(dd, 0, @CurrentDate) + 1) is the midnight after
                    // @CurrentDate less 3 ms, the last value SQL datetime can store on that day,
                    // so any line effective up to the end of today qualifies.
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                ReservationProductDetails resProd = new ReservationProductDetails();
                                resProd.ProductID = await DB.SQLGetId(SQLdta, 0);

                                // Lines with a ProductID below 1000 are skipped before any other
                                // column is read.
                                if (resProd.ProductID >= 1000)
                                {
                                    // Quantity is read as an object and converted, so any numeric
                                    // column type becomes an int; NULL reads as 0.
                                    object quantity = await SQLdta.IsDBNullAsync(1) ? 0 : SQLdta.GetValue(1);
                                    resProd.Quantity = Convert.ToInt32(quantity);
                                    resProd.TransactionID = await DB.SQLGetId(SQLdta, 2);
                                    resProd.UnitPrice = await DB.SQLGetDecimal(SQLdta, 3);
                                    resProd.TotalPrice = await DB.SQLGetDecimal(SQLdta, 4);
                                    resProd.EffectiveDate = await DB.SQLGetDateTime(SQLdta, 5);
                                    resProd.ProductName = await DB.SQLGetString(SQLdta, 6);
                                    resProd.BlockPOS = await DB.SQLGetBoolean(SQLdta, 7);
                                    resProd.ProductTypeName = await DB.SQLGetString(SQLdta, 8);
                                    resProd.AlreadyConsumed = await DB.SQLGetBoolean(SQLdta, 9);
                                    resProd.MaySwopInPos = await DB.SQLGetBoolean(SQLdta, 10);
                                    resProd.RoomName = await DB.SQLGetString(SQLdta, 11);
                                    // The requested reservation, account and contact IDs are
                                    // copied onto each line as passed, including -1 values.
                                    resProd.ReservationID = pResID;
                                    resProd.AccountID = pAccID;
                                    resProd.ContactID = pContactID;

                                    // Only lines that may be swapped in POS, are not yet consumed
                                    // and are not blocked are kept; the SQL selects these flags
                                    // and the filtering happens here.
                                    if (resProd.MaySwopInPos && !resProd.AlreadyConsumed && !resProd.BlockPOS)
                                    {
                                        resProdsList.Add(resProd);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                // throw; rethrows the original exception with its stack intact after logging.
                throw;
            }

            // The result is sorted by product name after filtering.
            resProdsList = resProdsList.OrderBy(a => a.ProductName).ToList();
            return resProdsList;
        }

        /// <summary>
        /// This method will do a printer call to open a POS printer drawer.
        /// </summary>
        /// <param name="pPrinterName">Designated name of the printer</param>
        /// <returns></returns>
        public static bool OpenCashDrawer(string pPrinterName)
        {
            // Sends a raw byte sequence to the named printer to open its drawer. An empty or null
            // name returns false before any spooler call.
            if(string.IsNullOrEmpty(pPrinterName))
            {
                return false;
            }

            IntPtr hPrinter = new IntPtr(0);
            try
            {
                // The default byte list is comma-separated decimal text. If postill.txt exists in
                // the application base directory, its first line replaces the default, and a
                // missing or blank first line returns false without printing.
                string singleString = "27, 112, 48, 25, 250";

                if(System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\postill.txt"))
                {
                    using(System.IO.StreamReader file = new System.IO.StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"\postill.txt"))
                    {
                        singleString = file.ReadLine();
                        if(singleString == null || singleString.Trim() == "")
                        {
                            return false;
                        }
                    }
                }
                // Each piece is parsed with byte.Parse, which accepts surrounding spaces, so '27,
                // 112' gives two bytes. A value outside 0 to 255, or non-numeric text, throws, and
                // the catch returns false.
                string[] contentArray = singleString.Split(',');
                byte[] pBytes = new byte[contentArray.Length];
                for(int indexLoop = 0; indexLoop < contentArray.Length; indexLoop++)
                {
                    pBytes[indexLoop] = byte.Parse(contentArray[indexLoop]);
                }

                if(pBytes == null || pBytes.Length == 0)
                {
                    return false;
                }

                // The bytes are copied into memory from AllocCoTaskMem because the IntPtr overload
                // of WritePrinter needs a native buffer. The block is freed after the printer has
                // been closed.
                IntPtr bytesPointer = new IntPtr(0);
                bytesPointer = Marshal.AllocCoTaskMem(contentArray.Length);
                Marshal.Copy(pBytes, 0, bytesPointer, contentArray.Length);

                Int32 dwWritten;
                SdhPosTab.DOCINFO di;
                // Only pDocName and pDataType are set, and the document name is empty.
                di = new SdhPosTab.DOCINFO();
                di.pDocName = "";
                di.pDataType = "RAW";

                // The spooler calls run in a fixed order and their return values are not checked,
                // so an unknown printer name does not by itself make the method return false; only
                // an exception does.
                SdhPosTab.OpenPrinter(pPrinterName, ref hPrinter, 0);
                SdhPosTab.StartDocPrinter(hPrinter, 1, ref di);
                SdhPosTab.StartPagePrinter(hPrinter);

                SdhPosTab.WritePrinter(hPrinter, bytesPointer, pBytes.Length, out dwWritten);

                SdhPosTab.EndPagePrinter(hPrinter);
                SdhPosTab.EndDocPrinter(hPrinter);
                SdhPosTab.ClosePrinter(hPrinter);

                Marshal.FreeCoTaskMem(bytesPointer);
            }
            catch
            {
                // ClosePrinter receives whatever handle was obtained, which is still zero if
                // OpenPrinter was never reached.
                SdhPosTab.ClosePrinter(hPrinter);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method will call the  ESD to printout a tax invoice for a given PosTab
        /// </summary>
        /// <param name="pPosTab">The POS Tab Model</param>
        /// <param name="pTransIDs">The Original Transaction ID's</param>
        /// <param name="pActiveUserID">The Logged in User ID</param>
        /// <param name="pReason">The reason for the Invoice</param>
        /// <param name="pInvoice">The invoice that will be created</param>
        /// <param name="pMessage">Any Error message</param>
        /// <returns></returns>
        public static bool GeneratePOSCreditNote(SdhPosTabModel pPosTab, List<int> pTransIDs,
                                                 int pActiveUserID, string pReason, out SdhInvoiceModel pInvoice,
                                                 out string pMessage)
        {
            // Creates a credit note for selected lines of a tab. Negated copies of the original
            // transactions are saved on the tab, an invoice is saved for them, a credit-on-account
            // transaction offsets the total and is allocated to that invoice, and printing to the
            // ESD starts on a background thread. It returns false with pMessage set when the ESD
            // is not connected or the invoice save reports a message, and false with an empty
            // message for other failures, which are logged.
            pMessage = string.Empty;
            pInvoice = null;

            try
            {
                if (!InspurESDInterface.IsESDConnected())
                {
                    pMessage = "ESD Device not connected !";
                    return false;
                }

                // The originals are loaded by ID with a blocking wait, the IDs joined into an IN
                // list.
                List<SdhTransactionModel> transList = SdhTransaction.LoadTransactions("WHERE SdTransactions.TransactionID IN (" + string.Join(",", pTransIDs.Select(x => x.ToString()).ToArray()) + ")").Result;

                decimal amountInvoiced = 0.00m;
                decimal taxInvoiced = 0.00m;

                // The invoice starts unsaved, with InvoiceID -1, is already marked ESDPrinted, and
                // carries the tab's buyer details.
                pInvoice = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                pInvoice.Transactions = new List<SdhTransactionModel>();
                pInvoice.InvoiceID = -1;
                pInvoice.ESDPrinted = true;

                pInvoice.BuyerAddress = pPosTab.BuyerAddress;
                pInvoice.BuyerLPONumber = pPosTab.BuyerLPONumber;
                pInvoice.BuyerRegName = pPosTab.BuyerRegName;
                pInvoice.BuyerTaxAccName = pPosTab.BuyerTaxAccName;
                pInvoice.BuyerTPIN = pPosTab.BuyerTPIN;
                pInvoice.BuyerType = pPosTab.BuyerType;

                int accID = pPosTab.AccountID;
                int contactID = pPosTab.ContactID;
                int resID = pPosTab.ExternalReservationID;
                string invCode, invNo, reason;
                // The ESD code and number of the original invoice found by GetPosReturnDetails are
                // copied onto the new invoice. The reason it returns is not used; pReason is used
                // instead.
                GetPosReturnDetails(pPosTab.PosTabID, out invCode, out invNo, out reason);
                pInvoice.ESDInvoiceCode = invCode;
                pInvoice.ESDInvoiceNumber = invNo;

                var taxId = -1;
                var multiTaxRate = false;
                for (int ctr = 0; ctr < transList.Count; ctr++)
                {
                    // TransactionID -1 makes SaveNew insert a new row instead of touching the
                    // original. Amount and Tax1 are negated and the copy is attached to this tab.
                    // For example, an original of 50.00 with tax 7.00 is saved as -50.00 with tax
                    // -7.00.
                    transList[ctr].TransactionID = -1;
                    transList[ctr].DateCreated = Methods.GetCurrentDate();
                    transList[ctr].Amount = -1 * transList[ctr].Amount;
                    transList[ctr].Tax1 = -1 * transList[ctr].Tax1;
                    transList[ctr].PosTabID = pPosTab.PosTabID;

                    // taxId holds the previous line's Tax1ID, and a later line whose ID differs
                    // from a positive previous one sets multiTaxRate. With Tax1IDs 3, 3 and 4, the
                    // flag is set at the third line and the credit transaction uses the default
                    // tax instead of 4.
                    if (taxId > 0 && taxId != transList[ctr].Tax1ID)
                    {
                        multiTaxRate = true;
                    }
                    taxId = transList[ctr].Tax1ID; 

                    transList[ctr] = SdhTransaction.SaveNew(transList[ctr], transList[ctr].AccountID, transList[ctr].ReservationID, transList[ctr].ProductID,
                                                                            transList[ctr].PaymentTypeID, transList[ctr].IsCashSale, pActiveUserID).Result;

                    pInvoice.Transactions.Add(transList[ctr]);

                    // The totals add up the negated amounts, so originals of 50.00 and 30.00 give
                    // amountInvoiced -80.00.
                    amountInvoiced += transList[ctr].Amount;
                    taxInvoiced += transList[ctr].Tax1;

                    // The account, contact and reservation come from the tab when positive.
                    // Otherwise each one keeps taking the next line's value until it becomes
                    // positive.
                    if (accID <= 0)
                    {
                        accID = transList[ctr].AccountID;
                    }

                    if (contactID <= 0)
                    {
                        contactID = transList[ctr].ContactID;
                    }

                    if (resID <= 0)
                    {
                        resID = transList[ctr].ReservationID;
                    }
                }

                if (multiTaxRate)
                {
                    taxId = SdhTaxes.GetDefaultTaxID(); //if multiple tax rate we use the default one
                }

                pInvoice.Comments = pReason;

                // Any message from SaveInvoice counts as failure, even though the negated lines
                // were already saved above.
                pInvoice = SdhInvoice.SaveInvoice(pInvoice, pActiveUserID, out pMessage);
                if (!string.IsNullOrEmpty(pMessage))
                {
                    return false;
                }

                //Post a trans to the currenct account of the POS Card
                var model = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.InvoicePayment);
                model.VenueID = SdlCache.ActiveVenue.VenueID;
                model.ExpenseTypeID = (int)TransactionSubType.CreditOnAccount;
                model.Comments = "Credit Note (PosTab - " + pPosTab.PosTabID + ")";
                // The credit transaction negates the totals again, so the -80.00 example becomes a
                // positive 80.00 credit on account, with the tax likewise positive. It is linked
                // to the invoice through CreditNote_InvoiceID.
                model.Amount = amountInvoiced * -1;
                model.Tax1 = taxInvoiced *  -1;
                model.Tax1ID = taxId;
                model.UserID = pActiveUserID;
                model.AccountID = accID;
                model.ContactID = contactID;
                model.DateEffective = model.DateCreated = Methods.GetCurrentDate();
                model.CreditNote_InvoiceID = pInvoice.InvoiceID;
                model.PosTabID = pPosTab.PosTabID;
                model.POSTerminalID = pPosTab.OpenTerminalID;
                model.ReservationID = resID;
                model.IsPOSPrinted = true;
                // IsCashSale is passed as true only when the credit has no account, no contact and
                // no reservation.
                model = SdhTransaction.SaveNew(model, model.AccountID, model.ReservationID, model.ProductID, model.PaymentTypeID, accID <= 0 && contactID <= 0 && !(resID > 0), pActiveUserID).Result;
                if (!model.Saved)
                {
                    return false;
                }

                // The credit is allocated against the new invoice. Only when that allocation
                // succeeds is the ESD print started and true returned.
                if (SdhAccReceivable.SavePaymentAllocation(model.TransactionID, pInvoice.InvoiceID, model.Amount, Methods.GetCurrentDate()).Result)
                {
                    //Send The CN To the ESD
                    var transID = model.TransactionID;
                    // Locals are copied for the thread lambda: pInvoice is an out parameter, which
                    // C# does not let a lambda capture, and transID fixes the ID at this point.
                    // The thread runs in the background at below-normal priority, and the method
                    // returns without waiting for the print.
                    var inv = pInvoice;
                    Thread t = new Thread((ThreadStart)(() => {
                        Thread.CurrentThread.IsBackground = true;
                        Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                        SdhInvoice.PrintToESD(inv, pActiveUserID, transID, null, pReason).Wait();
                    }));
                    t.Start();
                    return true;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
            }

            return false;
        }

        /// <summary>
        /// This method will update the relevant POS trans to have the Buyer LPO tax applied.
        /// </summary>
        /// <param name="pPosTabID">The Pos Tab ID </param>
        /// <param name="pActiveUserID">The User performing the operation</param>
        /// <returns> True or False </returns>
        public static async Task<bool> UpdatePOSTransLPOTax(int pPosTabID, int pActiveUserID)
        {
            // Applies only when the configured ESD device equals the device value checked here.
            // For any other device this is a no-op that returns true.
            if (SdlCache.Interfaces.ESDDeviceID != (int)ESDDevices.Inspur)
            {
                return true;
            }

            try
            {
                // Every line on the tab not already labelled C is switched to tax label C with
                // zero tax, and Amount becomes Amount minus Tax1; for example, 116.00 with tax
                // 16.00 becomes 100.00 with tax 0.00. Each line is saved through EditTransaction
                // with the reason 'LPO Tax changed'. Lines edited before an error stay edited, and
                // the error is logged with false returned.
                List<SdhTransactionModel> trans = await SdhTransaction.LoadPosTableTransactions(pPosTabID);

                for (int i = 0; i < trans.Count; i++)
                {
                    if (trans[i].TaxLabel != TaxLabels.C.ToString())
                    {
                        //Update Trans
                        trans[i].Amount = trans[i].Amount - trans[i].Tax1;
                        trans[i].Tax1 = 0.00m;
                        trans[i].Tax1Perc = 0.0d;
                        trans[i].TaxLabel = TaxLabels.C.ToString();
                        trans[i] = await SdhTransaction.EditTransaction(trans[i], "LPO Tax changed", pActiveUserID);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads Covers through a DataSet. A NULL value comes back as DBNull, whose ToString is
        /// empty, so -1 is returned. With no matching row, Rows[0] throws.
        /// </summary>
        public static async Task<int> GetPOSCovers(int pPosTabID)
        {
            int covers = -1;

            DataTable dt = SdlCache.GetDataTable(await SdlCache.GetDataSet("SELECT Covers FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID = " + pPosTabID));

            if (!string.IsNullOrEmpty(dt.Rows[0][0].ToString()))
            {
                covers = Convert.ToInt32(dt.Rows[0][0]);
            }
            return covers;
        }

        /// <summary>
        /// Formats a tab name for a receipt, with a newline in front. A name containing 'Take Out'
        /// or 'Sale' gets a colon after that word, so 'Take Out 431' becomes 'Take Out :  431' with
        /// two spaces. A 'Delivery' name is cut at its first comma, so 'Delivery 3,Gate' becomes
        /// 'Delivery 3'. Any other name becomes 'Sit Down : ' plus the name. Null or empty input
        /// returns an empty string without the newline.
        /// </summary>
        public static string GetPOSTableName(string pTableName)
        {
            var receiptstr = string.Empty;

            if (!string.IsNullOrEmpty(pTableName))
            {
                receiptstr = pTableName;

                if (receiptstr.IndexOf("Take Out", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    receiptstr = receiptstr.Replace("Take Out", "Take Out : ");
                }
                else if (receiptstr.IndexOf("Sale", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    receiptstr = receiptstr.Replace("Sale", "Sale : ");
                }
                else if (receiptstr.IndexOf("Delivery", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (receiptstr.Contains(","))
                    {
                        receiptstr = receiptstr.Substring(0, receiptstr.IndexOf(","));
                    }
                }
                else
                {
                    receiptstr = "Sit Down : " + receiptstr;
                }
                receiptstr = "\n" + receiptstr;
            }
            return receiptstr;
        }
        #endregion
    }
}
