/*
 * Static helpers for point-of-sale tables (tabs). They load table lists, create, close and
 * reinstate tables, split and combine them, and update single columns such as name, covers, buyer
 * details, currency and separator indexes. Most methods either go through the SdhPosTab and
 * SdhTransaction model layer or open a short-lived database handler, run one statement and dispose
 * of it. Closing a table saves the closed state, reassigns the originator on its live
 * transactions, can create an invoice (restoring the table if that fails), logs activity and then
 * syncs remotely. The only shared state is the SdlCache statics, which are read for venue,
 * interfaces and expense types and written for predefined tables.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using static BelraBex.Point_Of_Sale.Controllers.Sync_Controllers.SyncUp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Logging;
using System.Linq;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// Has no instance state. Most methods catch any exception, log it against the active venue as
    /// a POS error and rethrow a new exception carrying a fixed message, with the original kept as
    /// the inner exception.
    /// </summary>
    public class TablesController
    {
        public const string TableAlreadyClosedMessage = "This table has already been closed.";
        /// <summary>
        /// Built by appending to the first constant, so both messages start with the same sentence.
        /// </summary>
        public const string TableClosedReversalMessage = TableAlreadyClosedMessage + " Any unprocessed charges will be reversed.";

        /// <summary>
        /// Returns the caller's tables of the given type within a window from today's midnight up
        /// to, but not including, tomorrow's midnight.
        /// </summary>
        public static async Task<List<SdhPosTabModel>> LoadAll(int pActiveUserID, PosTableType pType)
        {
            // A POS admin, or a user allowed to execute permission 1005 or 1027, passes -1 as the
            // owner filter so every user's tables are loaded; anyone else passes their own id. The
            // permission checks are short-circuited, so later checks run only when earlier ones
            // fail.
            try { return await SdhPosTab.LoadPosTabs(false, false, Methods.GetCurrentDate().Date,
                Methods.GetCurrentDate().Date.AddDays(1.0), (await UsersController.IsPosAdmin(pActiveUserID)
                || await SdhUserSecurity.UserMayExecute(pActiveUserID, 1005) || await SdhUserSecurity.UserMayExecute(pActiveUserID,
                1027)) ? -1 : pActiveUserID, pActiveUserID, pType); }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not Load Table Info: ", ex); throw new Exception("Could not Load Table Info", ex); }
        }

        /// <summary>
        /// Same one-day window as LoadAll, but passes -1 for both user arguments and always asks
        /// for the open tables list, with no permission check.
        /// </summary>
        public static async Task<List<SdhPosTabModel>> LoadOpenTablesForAllUsers()
        {
            try { return await SdhPosTab.LoadPosTabs(false, false, Methods.GetCurrentDate().Date,
                Methods.GetCurrentDate().Date.AddDays(1.0), -1, -1, PosTableType.OpenTablesList); }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not Load Table Info for all users: ", ex); throw new Exception("Could not Load Table Info for all users", ex); }
        }

        public static async Task<SdhPosTabModel> Load(int pPosTabID)
        {
            try { return await SdhPosTab.Load(pPosTabID); }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not Load Table Info: ", ex); throw new Exception("Could not Load Table Info", ex); }
        }

        /// <summary>
        /// Reads the Closed flag straight from SdPosTabs rather than loading the full model, so
        /// callers can re-check state just before acting.
        /// </summary>
        public static async Task<bool> IsTableClosed(int pPosTabID)
        {
            // Starts as true, so an id with no matching row is reported as closed, for example -1
            // or a deleted tab.
            bool closed = true;
            try
            {
                string strSQL = "SELECT Closed FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID = " + pPosTabID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first row is read, because PosTabID identifies one tab.
                        if (await SQLdta.ReadAsync())
                        { closed = await DB.SQLGetBoolean(SQLdta, 0); }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not Check if Table is closed: ", ex); throw new Exception("Could not Check if Table is closed", ex); }
            return closed;
        }

        /// <summary>
        /// Returns a struct that carries the outcome flag, a user-facing message and the table. On
        /// a name clash nothing is saved and Response is false.
        /// </summary>
        public static async Task<CreateTableStruct> CreateTable(SdhPosTabModel pTable, bool pPermitDuplicates, int pActiveUserID)
        {
            CreateTableStruct createStruct = new CreateTableStruct { Table = pTable, Response = true, ResponseMsg = "" };
            // The id is cleared to -1 before the duplicate check and save. The model returned by
            // Save then supplies the id used for the activity log.
            createStruct.Table.PosTabID = -1;
            // With pPermitDuplicates set, the name is checked only against the active user's open
            // tables. Otherwise it is checked against every open table.
            if (await TableNameExists(createStruct.Table.Name, pPermitDuplicates, pActiveUserID))
            {
                createStruct.Response = false;
                createStruct.ResponseMsg = "Tab/Table already exists! \n Please choose a different table name and try again.";
            }
            try
            {
                // Skips the save entirely when the duplicate check has already set Response to
                // false. The duplicate message is left as it is.
                if (createStruct.Response)
                {
                    pTable = await SdhPosTab.Save(pTable);
                    if (pTable.Saved)
                    {
                        createStruct.Response = true;
                        createStruct.Table = pTable;
                        // The activity is attributed to the table's own UserID, not to
                        // pActiveUserID.
                        await ActivityLogsController.AddPosActivity(" - Created", pTable.PosTabID, pTable.UserID);
                    }
                    else
                    {
                        createStruct.Response = false;
                        createStruct.ResponseMsg = "Error creating new table!";
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not Create POS Table: ", ex); throw new Exception("Could not Create POS Table", ex); }
            return createStruct;
        }

        /// <summary>
        /// Marks the table closed and saves it. It then stamps the originator user on its live
        /// transactions and, if asked, creates an invoice. A failed invoice restores the saved
        /// table from a snapshot. The remote sync runs only after a successful close.
        /// </summary>
        public static async Task<TableSaveStruct> CloseTable(SdhPosTabModel pTable, int pActiveUserID,
            string pActivityStr, string pLordaliaAPI, bool pSaveInvoice = false)
        {
            TableSaveStruct saveData = new TableSaveStruct { Saved = false, InvoiceID = -1, Message = string.Empty };
            try
            {
                // Clone taken before any field changes, so it holds the pre-close state used to
                // put the table back if invoicing fails.
                SdhPosTabModel oldTable = pTable.Clone();
                pTable.Closed_UserID = pActiveUserID;
                pTable.Closed_Date = Methods.GetCurrentDate();
                pTable.Closed = true;
                pTable.IsDeleted = false;
                // Closing also releases any hold on the table (-1 means nobody holds it).
                pTable.HeldByUserID = -1;
                pTable = await SdhPosTab.Save(pTable);
                saveData.Saved = pTable.Saved;
                if (saveData.Saved)
                {
                    // Runs only after a successful save, so a failed save leaves transaction
                    // originators untouched.
                    await updateOriginatorUser(pTable.PosTabID, pActiveUserID);
                    if (pSaveInvoice)
                    {
                        TableSaveStruct invoiceSaveData = await InvoicesController.CreateInvoice2(pTable, pActiveUserID);
                        if (invoiceSaveData.Saved)
                        {
                            saveData.InvoiceID = invoiceSaveData.InvoiceID;

                            // The ESD results from invoicing are copied onto the result only when
                            // the configured ESD device id equals 10.
                            if (SdlCache.Interfaces.ESDDeviceID == 10)
                            {
                                // Error text and the authentication-code flag are copied only when
                                // one of them is set. The no-line-items flag is copied whenever
                                // this branch runs.
                                if (!string.IsNullOrEmpty(invoiceSaveData.ESDErrorMessage) || invoiceSaveData.ESDRequireAuthenticationCode)
                                {
                                    saveData.ESDErrorMessage = invoiceSaveData.ESDErrorMessage;
                                    saveData.ESDRequireAuthenticationCode = invoiceSaveData.ESDRequireAuthenticationCode;
                                }
                                saveData.ESDHasNoLineItems = invoiceSaveData.ESDHasNoLineItems;
                            }
                        }
                        else
                        {
                            // Invoice failure: report not saved, pass on the invoice message and
                            // save the snapshot to reopen the table. Returning here skips both the
                            // activity log and the remote sync.
                            saveData.Saved = false;
                            saveData.Message = invoiceSaveData.Message;
                            pTable = await SdhPosTab.Save(oldTable);
                            return saveData;
                        }
                    }

                    // Logged only on a successful close, with the caller-supplied activity text.
                    await ActivityLogsController.AddPosActivity(pActivityStr, pTable.PosTabID, pActiveUserID);
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not Close POS Table: ", ex); throw new Exception("Could not Close POS Table", ex); }
            // Outside the try block, so a sync failure reaches the caller unwrapped and unlogged
            // here. An empty or null API address skips syncing.
            if (saveData.Saved && !string.IsNullOrEmpty(pLordaliaAPI))
            { await SyncUpLocal.SyncTableData(pLordaliaAPI, pTable.PosTabID); }
            return saveData;
        }

        /// <summary>
        /// Sets Originator_UserID to the closing user on every transaction of the tab that has not
        /// been cancelled (Cancel_TransactionID is null).
        /// </summary>
        private static async Task updateOriginatorUser(int pPosTabID, int pActiveUserID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string strSQL = "UPDATE SdTransactions SET Originator_UserID=" + pActiveUserID.ToString() +
                        " WHERE PosTabID=" + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL";
                    DB.CreateCommand(strSQL, null);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not updateOriginatorUser: ", ex); throw new Exception("Could not updateOriginatorUser", ex); }
        }

        /// <summary>
        /// Builds a display string such as "Table : 12   Covers : 4". Header and covers are
        /// optional, and the name alone is "12".
        /// </summary>
        public static async Task<string> GetTableName(bool pIncludeHeader, bool pIncludeCovers = false,
            int pPosTabID = -1, SdhPosTabModel pPosTab = null)
        {
            string retVal = "";
            try
            {
                // An id of zero or less yields an empty string even when a model is passed,
                // because the model branch is nested inside this check.
                if (pPosTabID > 0)
                {
                    // With no model supplied, name and covers are read from SdPosTabs; if no row
                    // matches, the result stays empty. A supplied model avoids the query.
                    if (pPosTab == null)
                    {
                        string strSQL = "SELECT Name, Covers FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID = " + pPosTabID.ToString();
                        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            DB.CreateCommand(strSQL, null);
                            using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                            {
                                if (await SQLdta.ReadAsync())
                                {
                                    if (pIncludeHeader)
                                    { retVal += "Table : "; }
                                    retVal += await DB.SQLGetString(SQLdta, 0);
                                    if (pIncludeCovers)
                                    { retVal += "   Covers : " + await DB.SQLGetString(SQLdta, 1); }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (pIncludeHeader)
                        { retVal += "Table : "; }
                        retVal += pPosTab.Name;
                        if (pIncludeCovers)
                        { retVal += "   Covers : " + pPosTab.Covers.ToString(); }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not get table name: ", ex); throw new Exception("Could not get table name", ex); }
            return retVal;
        }

        /// <summary>
        /// Saves the tab with its new owner, logs the change and reassigns every uncancelled
        /// transaction on the tab to the tab's UserID. Returns false only for a null tab.
        /// </summary>
        public static async Task<bool> ChangeStaff(SdhPosTabModel pPosTab, string pActivity, int pActiveUserID)
        {
            if (pPosTab == null) { return false; }
            try
            {
                // The transaction reassignment happens only after a successful save, so
                // transactions never point at an owner the tab row does not have. A failed save
                // still returns true.
                pPosTab = await SdhPosTab.Save(pPosTab);
                if (pPosTab.Saved)
                {
                    await ActivityLogsController.AddPosActivity(pActivity, pPosTab.PosTabID, pActiveUserID);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        // Uses the UserID on the saved model, so callers must set the new staff
                        // member on pPosTab before calling.
                        string strSQL = "UPDATE SdTransactions SET UserID=" + pPosTab.UserID.ToString() +
                            " WHERE PosTabID=" + pPosTab.PosTabID.ToString() +
                            " AND Cancel_TransactionID IS NULL";
                        DB.CreateCommand(strSQL, null);
                        await DB.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not Change Table Staff: ", ex); throw new Exception("Could not Change Table Staff", ex); }
            return true;
        }

        /// <summary>
        /// True when the user owns at least one tab whose Closed flag is false.
        /// </summary>
        public static async Task<bool> UserOpenTableExists(int pUserID)
        {
            // Non-positive ids return false without touching the database.
            if (pUserID <= 0) { return false; }
            try
            {
                if (await DBUtils.Exists("SdPosTabs", "WHERE UserID=" + pUserID.ToString() + " AND Closed="
                    + DatabaseHandler.SQLBoolean(false))) { return true; }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not Count user open tables: ", ex); throw new Exception("Could not Count user open tables", ex); }
            return false;
        }

        /// <summary>
        /// Writes the new cover count with no range check, and logs activity only when a row was
        /// actually updated. An unknown id returns false and logs nothing.
        /// </summary>
        public static async Task<bool> ChangeCovers(int pPosTabID, int pCovers, int pActiveUserID)
        {
            bool saved = false;
            string strSQL = string.Empty;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    strSQL = "UPDATE SdPosTabs SET Covers=" + pCovers.ToString() +
                        " WHERE PosTabID=" + pPosTabID.ToString();
                    DB.CreateCommand(strSQL, null);
                    if (await DB.ExecuteNonQuery() > 0)
                    {
                        await ActivityLogsController.AddPosActivity(" - Change Covers", pPosTabID, pActiveUserID);
                        saved = true;
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not Change Table Covers: ", ex); throw new Exception("Could not Change Table Covers", ex); }
            return saved;
        }

        /// <summary>
        /// Writes the buyer fields onto an existing tab. The result is true when at least one row
        /// changed and false for ids of zero or less.
        /// </summary>
        public static async Task<bool> SaveBuyersDetailsOnTable(POSSaveBuyerDetails pSaveDetails)
        {
            bool saved = false;
            string strSQL = string.Empty;
            if (pSaveDetails.PosTabID <= 0) { return saved; }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // TPIN source and invoice type go into the SQL text from their ToString
                    // values, while the free-text fields are bound as parameters.
                    strSQL = "UPDATE SdPosTabs SET BuyerAddress=@BuyerAddress" +
                        ",BuyerLPONumber=@BuyerLPONumber" +
                        ",BuyerType=@BuyerType" +
                        ",BuyerRegName=@BuyerRegName,BuyerTaxAccName=@BuyerTaxAccName" +
                        ",BuyerTPIN=@BuyerTPIN,BuyerTPINSource=" +
                        pSaveDetails.TPINSource.ToString() +
                        ",BuyerInvoiceType=" + pSaveDetails.InvoiceType.ToString() +
                        ",BuyerProjectName=@BuyerProjectName" +
                        ",BuyerCertificateNumber=@BuyerCertificateNumber" +
                        " WHERE PosTabID=" + pSaveDetails.PosTabID.ToString();
                    DB.CreateCommand(strSQL, null);
                    // Null strings are stored as empty strings, so the columns never receive a
                    // database null from this method.
                    DB.AddParameter("@BuyerAddress", DbType.String, pSaveDetails.Address ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@BuyerLPONumber", DbType.String, pSaveDetails.LPO ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@BuyerType", DbType.String, pSaveDetails.BuyerType.ToString(), ParameterDirection.Input);
                    DB.AddParameter("@BuyerRegName", DbType.String, pSaveDetails.RegName ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@BuyerTaxAccName", DbType.String, pSaveDetails.TaxAccName ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@BuyerTPIN", DbType.String, pSaveDetails.TPIN ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@BuyerProjectName", DbType.String, pSaveDetails.ProjectName ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@BuyerCertificateNumber", DbType.String, pSaveDetails.CertificateNumber ?? string.Empty, ParameterDirection.Input);
                    if (await DB.ExecuteNonQuery() > 0)
                    { saved = true; }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not Save POS buyers details: ", ex); throw new Exception("Could not Save POS buyers details", ex); }
            return saved;
        }

        /// <summary>
        /// Creates a new tab, then walks the transaction list to move quantities or whole
        /// transactions onto it. Returns true once the new tab exists, and false when
        /// createSplitTable rejects the name or covers.
        /// </summary>
        public static async Task<bool> SplitPosTable(SplitTableStruct pSplitStruct)
        {
            try
            {
                // Declared outside the loop, so each transfer call below receives every id
                // gathered so far, not just the current transaction's.
                List<int> transferTranIds = new List<int>();
                int newPosTabId = await createSplitTable(pSplitStruct);
                if (newPosTabId > 0)
                {
                    // FromTrans holds the quantities staying on the original tab and ToTrans the
                    // quantities or transactions going to the new one. Both are matched to each
                    // transaction by TransactionID.
                    foreach (SdhTransactionModel T in pSplitStruct.TransList)
                    {
                        SplitTableTransStruct fromTran = pSplitStruct.FromTrans.FirstOrDefault(F => F.TransactionID == T.TransactionID);
                        SplitTableTransStruct toTran = pSplitStruct.ToTrans.FirstOrDefault(F => F.TransactionID == T.TransactionID);

                        // Only top-level lines (no modifier parent) are handled. A line is
                        // processed when it has no remaining-quantity entry or it has an entry in
                        // the moving set. Modifier lines follow their parent through the child
                        // transfer below.
                        if ((T.Modifier_TransactionID <= 0) && (fromTran.TransactionID <= 0 || toTran.TransactionID > 0))
                        {
                            if (fromTran.TransactionID > 0)
                            {
                                // Quantity left on the original line; Convert.ToInt16 throws on
                                // values outside the short range.
                                short qty = Convert.ToInt16(fromTran.Quantity);
                                //We need to unit include levies for the calculation below otherwise the UIP comes all wrong
                                decimal unitInclLevies = T.AmountInclLevies > 0 ? T.AmountInclLevies / T.Quantity : 0;
                                // Example: AmountInclLevies 30 over Quantity 3 gives a unit of 10.
                                // Keeping 2 gives Amount 20, and moving 1 gives 10 on the new tab.
                                // The unit is computed from the original quantity before it is
                                // overwritten.
                                SdhTransactionModel fromModTrn = T;
                                fromModTrn.Quantity = qty;
                                // Without a levy-inclusive total, the amount from the
                                // remaining-quantity entry is used as it stands.
                                fromModTrn.Amount = unitInclLevies > 0 ? unitInclLevies * qty : Convert.ToDecimal(fromTran.Amount);
                                // Tax is recalculated from the new amount so it matches the
                                // reduced quantity.
                                fromModTrn.Tax1 = SdhTaxes.CalculateTax(fromModTrn.Amount, fromModTrn.Tax1ID);
                                fromModTrn = await SdhTransaction.EditTransaction(fromModTrn, "Split Table", pSplitStruct.ActiveUserID, false);
                                // The copy for the new tab is written only when the edit to the
                                // original line succeeded, so a failed edit leaves quantities
                                // unsplit.
                                if (fromModTrn.Saved)
                                {
                                    SdhTransactionModel toModTrn = T;
                                    short toQty = Convert.ToInt16(toTran.SplitQty);
                                    // TransactionID -1 makes this a new transaction on the new
                                    // tab, and the levy-inclusive amount is cleared.
                                    toModTrn.TransactionID = -1;
                                    toModTrn.Quantity = toQty;
                                    toModTrn.PosTabID = newPosTabId;
                                    // Falls back to the moving entry's unit price times the moved
                                    // quantity when no levy-inclusive unit is available. For
                                    // example, unit price 8 with 2 moved gives 16.
                                    toModTrn.Amount = unitInclLevies > 0 ? unitInclLevies * toQty : toTran.UnitPrice * toQty;
                                    toModTrn.AmountInclLevies = 0;
                                    toModTrn.Tax1 = SdhTaxes.CalculateTax(toModTrn.Amount, toModTrn.Tax1ID);
                                    TransactionsController.SaveNewTransaction(ref toModTrn, -1, -1, toModTrn.ProductID, -1, true, pSplitStruct.ActiveUserID);
                                }
                            }
                            // A positive id in the moving set means the whole transaction moves,
                            // rather than part of its quantity.
                            if (toTran.TransactionID > 0)
                            { transferTranIds.Add(Convert.ToInt32(toTran.TransactionID)); }
                            if (transferTranIds.Count > 0)
                            {
                                int newParentTabId = -1;
                                // The parent transfer returns a value that is passed to the child
                                // transfer as its final argument.
                                newParentTabId = await SdhTransaction.TransferPOSTrans(transferTranIds, newPosTabId, pSplitStruct.ActiveUserID, pSplitStruct.SuperVisorUserID, -1);
                                // Children are transactions whose Modifier_TransactionID points at
                                // a moved parent, so modifiers travel with their item.
                                List<int> childTransactionIds = pSplitStruct.TransList.Where(a => transferTranIds.Contains(a.Modifier_TransactionID)).Select(b => b.TransactionID).ToList();
                                if (childTransactionIds.Count > 0)
                                { await SdhTransaction.TransferPOSTrans(childTransactionIds, newPosTabId, pSplitStruct.ActiveUserID, pSplitStruct.SuperVisorUserID, newParentTabId); }
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not split pos table: ", ex); throw new Exception("Could not split pos table", ex); }
            return false;
        }

        /// <summary>
        /// Saves a new open tab owned by the active user, with no contact, account or rooms, and
        /// returns its id. Returns -1 when the name is empty or covers are not positive.
        /// </summary>
        private static async Task<int> createSplitTable(SplitTableStruct pSplitStruct)
        {
            SdhPosTabModel newTable = new SdhPosTabModel();
            try
            {
                if (string.IsNullOrEmpty(pSplitStruct.NewName) || pSplitStruct.NewCovers <= 0) { return -1; }
                newTable.Name = pSplitStruct.NewName;
                newTable.Covers = pSplitStruct.NewCovers;
                newTable.UserID = pSplitStruct.ActiveUserID;
                newTable.ContactID = -1;
                newTable.AccountID = -1;
                newTable.Rooms = new List<int>();
                newTable.OpenTerminalID = pSplitStruct.OpenTerminalID;
                newTable = await SdhPosTab.Save(newTable);
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not create split table from struct: ", ex); throw new Exception("Could not create split table from struct", ex); }
            // Returns whatever id the saved model carries.
            return newTable.PosTabID;
        }

        /// <summary>
        /// Lists open tabs other than the given one, sorted by name. They are candidates to combine
        /// with.
        /// </summary>
        public static async Task<List<CombineTableListStruct>> GetCombineTableList(int pPosTabID, int pUserID)
        {
            List<CombineTableListStruct> tables = new List<CombineTableListStruct>();
            try
            {
                string strSQL = "SELECT PosTabID, Name, UserID FROM SdPosTabs WITH (NOLOCK) WHERE Closed=" +
                    DatabaseHandler.SQLBoolean(false) + " AND PosTabID<>" + pPosTabID.ToString();
                // A positive user id limits the list to that user's tabs. Otherwise every user's
                // tabs are listed and each name is tagged with its owner.
                if (pUserID > 0)
                { strSQL += " AND UserID=" + pUserID.ToString(); }
                strSQL += " ORDER BY Name";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            CombineTableListStruct table = new CombineTableListStruct();
                            table.PosTabID = await DB.SQLGetId(SQLdta, 0);
                            table.UserID = await DB.SQLGetId(SQLdta, 2);
                            // Unfiltered lists show names like "Patio (First Last)". The owner is
                            // looked up twice, once for each part of the name.
                            table.Name = (pUserID <= 0) ? await DB.SQLGetString(SQLdta, 1) + " (" +
                                SdlUser.GetUserFromUserID(await DB.SQLGetId(SQLdta, 2)).Firstname +
                                " " + SdlUser.GetUserFromUserID(await DB.SQLGetId(SQLdta, 2)).Lastname + ")"
                                : await DB.SQLGetString(SQLdta, 1);
                            tables.Add(table);
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not get combine tables list: ", ex); throw new Exception("Could not get combine tables list", ex); }
            return tables;
        }

        /// <summary>
        /// Delegates the merge to CombinePOSTables and, on success, logs it on the destination tab,
        /// naming the source tab. Returns false when the merge reports failure.
        /// </summary>
        public static async Task<bool> CombineTables(int pOldTabID, int pNewTabID, string pTableName,
            int pActiveUserID, int pSupervisorUserID)
        {
            try
            {
                if (await SdhTransaction.CombinePOSTables(pOldTabID, pNewTabID, pActiveUserID, pSupervisorUserID))
                {
                    await ActivityLogsController.AddPosActivity("Combined Table with - Table : " +
                        pTableName, pNewTabID, pActiveUserID);
                    return true;
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not Combine Tables: ", ex); throw new Exception("Could not Combine Tables", ex); }
            return false;
        }

        /// <summary>
        /// Loads the tab and reports its closed flag. It also gives the holder's full name when the
        /// tab is held by anyone, and an empty string otherwise.
        /// </summary>
        public static async Task<TableCloseStatusStruct> GetTableCloseStatus(int pPosTabID,
            int pActiveUserID, string pTerminalNo)
        {
            SdhPosTabModel table = await SdhPosTab.Load(pPosTabID);
            TableCloseStatusStruct tableStatus = new TableCloseStatusStruct { Closed = table.Closed, HeldByUser = string.Empty };
            if (table.HeldByUserID > 0)
            { tableStatus.HeldByUser = SdlUser.GetUserFirstLastName(table.HeldByUserID); }
            return tableStatus;
        }

        /// <summary>
        /// Returns the holder's name when another user holds the tab, or when the same user holds
        /// it on another terminal. Otherwise returns an empty string.
        /// </summary>
        public static async Task<string> CheckHeldByUserID(int pPosTabID,
            int pActiveUserID, string pTerminalNo)
        {
            SdhPosTabModel pTable = await SdhPosTab.Load(pPosTabID);
            // Terminal ids are compared after trimming. For example, held by user 5 on "T1", user
            // 5 at "T2" gets the holder's name, while user 5 at "T1 " gets an empty string. An
            // empty OpenTerminalID never blocks the holder.
            return (pTable.HeldByUserID > 0 && (pTable.HeldByUserID != pActiveUserID || (pTable.HeldByUserID == pActiveUserID
                && !string.IsNullOrEmpty(pTable.OpenTerminalID) && pTable.OpenTerminalID.Trim() != pTerminalNo.Trim())))
                ? SdlUser.GetUserFirstLastName(pTable.HeldByUserID) : string.Empty;
        }

        /// <summary>
        /// Starts the hold update on a background thread at below-normal priority and returns
        /// immediately. The true result only means the ids were positive, not that the update
        /// succeeded.
        /// </summary>
        public static bool ChangeHeldByUserID(int pPosTabID, bool pTakeHold, int pActiveUserID, int pSupervisorID = -1)
        {
            // Rejects non-positive tab or user ids without starting the thread.
            if (pPosTabID <= 0 || pActiveUserID <= 0) { return false; }
            //Thread the function so that it runs on a non ui thread without having to await it
            new System.Threading.Thread(async () => await SdhPosTab.UpdateHeldByUserID(pPosTabID, pTakeHold, pActiveUserID, pSupervisorID))
            { IsBackground = true, Priority = System.Threading.ThreadPriority.BelowNormal }.Start();
            return true;
        }

        /// <summary>
        /// Same owner rule as LoadAll, but over the caller's date range and with the first flag
        /// set. ByClosed is passed negated as the second flag.
        /// </summary>
        public static async Task<List<SdhPosTabModel>> LoadAllClosed(int pActiveUserID, ClosedSearchStruct pSearchInfo)
        {
            List<SdhPosTabModel> tables = new List<SdhPosTabModel>();
            try
            {
                // Adding a day to the end date makes the range include the whole end day. For
                // example, 1 to 3 March becomes midnight 1 March up to midnight 4 March.
                tables = await SdhPosTab.LoadPosTabs(true, !pSearchInfo.ByClosed, pSearchInfo.StartDate.Date,
                pSearchInfo.EndDate.Date.AddDays(1.0), ((await UsersController.IsPosAdmin(pActiveUserID) ||
                await SdhUserSecurity.UserMayExecute(pActiveUserID, 1005) || await SdhUserSecurity.UserMayExecute(pActiveUserID,
                1027)) ? -1 : pActiveUserID), pActiveUserID, PosTableType.OpenTablesList);
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not Load Closed Table Info: ", ex); throw new Exception("Could not Load Closed Table Info", ex); }
            return tables;
        }

        /// <summary>
        /// True when an open tab already has this name. With pPermitDuplicates the check is limited
        /// to the active user's tabs, so other users may reuse the name.
        /// </summary>
        public static async Task<bool> TableNameExists(string pTableName, bool pPermitDuplicates, int pActiveUserID)
        {
            try
            {
                // Single quotes are doubled and the name trimmed before it is placed in the SQL
                // text. For example, " Bob's " becomes 'Bob''s'.
                if (await DBUtils.Exists("SdPosTabs", "WHERE Closed=" + DatabaseHandler.SQLBoolean(false) +
                    " AND Name='" + pTableName.Replace("'", "''").Trim() + "'" + (pPermitDuplicates
                    ? " AND UserID=" + pActiveUserID.ToString() : ""))) { return true; }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not check for duplicate table names: ", ex); throw new Exception("Could not check for duplicate table names", ex); }
            return false;
        }

        /// <summary>
        /// Renames the tab through a bound parameter, with no duplicate check, and logs activity
        /// only when a row changed.
        /// </summary>
        public static async Task<bool> UpdateTableName(string pTableName, int pPOSTabID, int pActiveUserID)
        {
            string strSQL = string.Empty;
            bool updated = false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    strSQL = "UPDATE SdPosTabs SET Name=@Name WHERE PosTabID=" + pPOSTabID.ToString();
                    DB.CreateCommand(strSQL, null);
                    DB.AddParameter("@Name", DbType.String, pTableName, ParameterDirection.Input);
                    if (await DB.ExecuteNonQuery() > 0)
                    {
                        await ActivityLogsController.AddPosActivity(" - Changed Table Name", pPOSTabID, pActiveUserID);
                        updated = true;
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not update POS Table Name: ", ex); throw new Exception("Could not update POS Table Name", ex); }
            return updated;
        }

        /// <summary>
        /// Sets the tab's currency once. Both branches update only while CurrencyNumber is null or
        /// 0, so a currency already set is left alone and the result is false.
        /// </summary>
        public static async Task<bool> UpdateTableForeignPaymentFields(int pPosTabID, int pCurrencyNumber,
            decimal pRate, DateTime pDate, bool pUpdateLocalCurrency)
        {
            string strSQL = string.Empty;
            bool saved = false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Local currency stores just the currency number. Foreign currency also stores
                    // the rate and the time it applied.
                    if (pUpdateLocalCurrency)
                    {
                        strSQL = "UPDATE SdPosTabs SET CurrencyNumber=@CurrencyNumber WHERE PosTabID=@PosTabID AND (CurrencyNumber IS NULL OR CurrencyNumber = 0)";
                        DB.CreateCommand(strSQL, null);
                        DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                        DB.AddParameter("@CurrencyNumber", DbType.Int32, pCurrencyNumber, ParameterDirection.Input);
                    }
                    else
                    {
                        strSQL = "UPDATE SdPosTabs SET CurrencyNumber=@CurrencyNumber, CurrencyRate=@CurrencyRate, CurrencyDateTime=@CurrencyDateTime WHERE PosTabID=@PosTabID AND (CurrencyNumber IS NULL OR CurrencyNumber = 0)";
                        DB.CreateCommand(strSQL, null);
                        DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                        DB.AddParameter("@CurrencyNumber", DbType.Int32, pCurrencyNumber, ParameterDirection.Input);
                        DB.AddParameter("@CurrencyRate", DbType.Currency, pRate, ParameterDirection.Input);
                        DB.AddParameter("@CurrencyDateTime", DbType.DateTime, pDate, ParameterDirection.Input);
                    }
                    // True only when a row met both the id and the unset-currency conditions.
                    saved = await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not update POS Table Name: ", ex); throw new Exception("Could not update POS Table Name", ex); }
            return saved;
        }

        /// <summary>
        /// Sums Amount over the tab's uncancelled transactions. Lines posted to a reservation or an
        /// account are excluded, so the sum is the amount still settled at the till.
        /// </summary>
        public static async Task<decimal> GetTabBalanceFromDatabase(int pPosTabID)
        {
            decimal balance = default(decimal);
            try
            {
                if (pPosTabID > 0)
                {
                    // Non-positive ids skip the query and return 0.
                    string strSQL = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE PosTabID=" +
                        pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL";
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(strSQL, null);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            // SUM yields one row, so the loop reads the value once.
                            while (await SQLdta.ReadAsync())
                            { balance = await DB.SQLGetDecimal(SQLdta, 0); }
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not get table balance from database: ", ex); throw new Exception("Could not get table balance from database", ex); }
            return balance;
        }

        /// <summary>
        /// Reinstatement is refused whenever the ESD interface is active. Otherwise it is refused
        /// when any uncancelled transaction has already gone into a month end, an export or a sales
        /// reconciliation.
        /// </summary>
        public static async Task<bool> MayReinstateTable(int pPosTabID)
        {
            bool mayReinstate = !SdlCache.Interfaces.ESDActive;
            if (mayReinstate)
            { mayReinstate = !await DBUtils.RowsExist("SdTransactions", "PosTabId", "WHERE PosTabId=" + pPosTabID.ToString() + " AND Cancel_TransactionId IS NULL AND (MonthEndId IS NOT NULL OR Pastel_ExportId IS NOT NULL OR SalesReconID IS NOT NULL)"); }
            return mayReinstate;
        }

        /// <summary>
        /// Reopens a closed tab. It refuses when the user already has an open tab of that name, or
        /// when the remote reservation system does not allow it. It may void the tab's invoice,
        /// save the reopened tab and convert its reservation or account postings back to cash
        /// sales.
        /// </summary>
        public static async Task<POSResponseStruct> ReinstateClosedTable(int pPosTabID, int pActiveUserID)
        {
            POSResponseStruct response = new POSResponseStruct { Result = true, ResponseMessage = "" };
            // The duplicate-name check below uses this tab's trimmed name against the active
            // user's open tabs, binding the name as a parameter.
            SdhPosTabModel posTab = await SdhPosTab.Load(pPosTabID);
            //Check if an open table with same name for same user exists
            if (await DBUtils.ExistsWithParams("SdPosTabs", "WHERE Closed=" + DatabaseHandler.SQLBoolean(false)
                + " AND UserID=" + pActiveUserID.ToString() + " AND Name=@Name",
                new Dictionary<string, (DbType, object)> { { "@Name", (DbType.String, posTab.Name.Trim()) } }))
            {
                response.ResponseMessage = "Tab/Table already exists !";
                response.Result = false;
                return response;
            }
            // These checks run before the try block, so failures here are not logged or wrapped by
            // this method.
            IRemoteReservations remReservations = RemoteReservationsWrapper.GetRemoteReservations();
            if (remReservations.IsActive())
            {
                // One remote system type rejects reinstatement outright. The other must first
                // reverse the tab's batch, and its result and message become the response.
                if (remReservations.SystemType == RemoteResTypeEnum.NightsBridge)
                {
                    response.ResponseMessage = "NightsBridge tables may not be re-instated.";
                    response.Result = false;
                    return response;
                }
                else if (remReservations.SystemType == RemoteResTypeEnum.Lordalia)
                {
                    LordaliaRemoteReservationsController semReservations = new LordaliaRemoteReservationsController();
                    ResponseStruct semBatchReverseResult = semReservations.ReverseBatch(ref posTab, pActiveUserID);
                    response.ResponseMessage = semBatchReverseResult.MessageText;
                    response.Result = semBatchReverseResult.Result;
                    if (!response.Result)
                    { return response; }
                }
            }
            try
            {
                // hasInvoice records whether the invoice query returned a row. When none did, the
                // tab is reopened in the step after the query.
                bool hasInvoice = false;
                DataTable resID = null;
                DataSet dataSet = new DataSet();
                // Collects the tab's transactions that carry a reservation. Any rows found here
                // make an invoiced tab refuse reinstatement below.
                string strSQL = "SELECT ReservationID FROM SdTransactions WITH (NOLOCK) WHERE PosTabID = " +
                    pPosTabID.ToString() + " AND ReservationID IS NOT NULL";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    DB.SetCommandTimeout(0);
                    using (DbDataAdapter dataAdapter = await DB.CreateAdapter())
                    {
                        if (dataSet.Tables.Count > 0)
                        { resID = dataSet.Tables[0]; }
                    }
                }
                // Finds an uncancelled invoice linked through uncancelled invoice-transaction
                // links to any uncancelled transaction on this tab. At most one row is returned.
                strSQL = "SELECT TOP 1 I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE I.IsCancelled=" + DatabaseHandler.SQLBoolean(false)
                    + " AND I.InvoiceID IN (SELECT X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false)
                    + " AND X.TransactionID IN (SELECT T.Transactionid FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL" +
                    " AND T.PosTabID=" + pPosTabID.ToString() + "))";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int invId = await DB.SQLGetId(SQLdta, 0);
                            // An invoice together with reservation rows refuses reinstatement with
                            // the invoice number in the message. The tab stays closed but is still
                            // saved and processed below.
                            if (invId > 0 && resID != null && resID.Rows.Count > 0)
                            {
                                response.ResponseMessage = "This table has been invoiced on invoice #" + invId.ToString() + ".Please cancel the invoice first !";
                                response.Result = false;
                                hasInvoice = true;
                            }
                            else
                            {
                                // Otherwise the invoice is voided and the tab reopened, with
                                // Closed_UserID -1 and the minimum SQL date standing for "not
                                // closed".
                                SdhInvoiceModel invoice = await SdhInvoice.Load(invId);
                                SdhInvoice.VoidInvoice(ref invoice, invId, "POS table re-instated", pActiveUserID, false);
                                hasInvoice = true;
                                posTab.Closed = false;
                                posTab.Closed_UserID = -1;
                                // SqlDateTime.MinValue is 1 January 1753, the earliest date a SQL
                                // Server datetime column accepts.
                                posTab.Closed_Date = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                                response.ResponseMessage = "POS table re-instated";
                                response.Result = true;
                            }
                        }
                    }
                }
                // No invoice found: reopen the tab the same way, without voiding anything.
                if (!hasInvoice)
                {
                    posTab.Closed = false;
                    posTab.Closed_UserID = -1;
                    posTab.Closed_Date = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                }
                // Saved whether or not the invoice check refused reinstatement. In the refused
                // case the tab keeps its closed fields.
                posTab = await SdhPosTab.Save(posTab);
                if (posTab.Saved)
                {
                    await ActivityLogsController.AddPosActivity("- re-instated", posTab.PosTabID, pActiveUserID);
                    // Loads uncancelled lines on the tab that were posted to a reservation, a
                    // confirmed reservation or an account.
                    List<SdhTransactionModel> pTransList = await SdhTransaction.LoadTransactions("WHERE PosTabID=" + posTab.PosTabID.ToString()
                        + " AND Cancel_TransactionID IS NULL AND (ReservationID IS NOT NULL OR Conf_ReservationID IS NOT NULL OR AccountID IS NOT NULL)");
                    if (pTransList != null && pTransList.Count > 0)
                    {
                        foreach (SdhTransactionModel t in pTransList)
                        {
                            // Only lines not yet invoiced, reconciled, month-ended or exported are
                            // converted. The export flag is also checked again in the database
                            // before each edit.
                            if ((t.InvoiceID <= 0) && t.SalesReconID <= 0 && t.MonthEndID <= 0
                                && t.Pastel_ExportID <= 0 && !SdhTransaction.IsInvoiced(t.TransactionID))
                            {
                                if (!await DBUtils.Exists("SdTransactions", "WHERE Pastel_ExportID IS NOT NULL AND TransactionID = " + t.TransactionID.ToString()))
                                {
                                    /* IGNORE DEPOSITS */
                                    t.ReservationID = t.AccountID = t.ContactID = t.ConfResID = -1;
                                    // The reservation, account, contact and confirmed-reservation
                                    // links are cleared and the line becomes a cash sale, so it
                                    // counts toward the tab balance again.
                                    t.IsCashSale = true;
                                    await SdhTransaction.EditTransaction(t, "POS table re-instated", pActiveUserID, true, false, -1, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR,
                "Could not re-instate table: ", ex); throw new Exception("Could not re-instate table", ex); }
            return response;
        }

        /// <summary>
        /// Reloads every predefined table and replaces the cached list before returning it, so
        /// callers always get fresh data and the cache is updated as a side effect.
        /// </summary>
        public static async Task<List<PredefinedTableModel>> GetPredefinedTables()
        {
            SdlCache.PredefinedTables = await PredefinedTable.LoadAll();
            return SdlCache.PredefinedTables;
        }

        /// <summary>
        /// True when some tab names this one as its credit-note origin through CNOrigPosTabID.
        /// </summary>
        public static async Task<bool> HasCreditNote(int pPosTabID)
        {
            return await DBUtils.Exists("SdPosTabs", "WHERE CNOrigPosTabID=" + pPosTabID.ToString());
        }

        /// <summary>
        /// Stores the separator indexes as a comma-separated string. For example, [2, 5, 9] becomes
        /// "2,5,9", and a null or empty list becomes an empty string.
        /// </summary>
        public static async Task<bool> UpdatePosSeperatorIndexes(SdhPosTabModel pTable)
        {
            string strSQL = string.Empty;
            bool updated = false;
            try
            {
                string indexes = string.Empty;
                if (pTable.SeparatorIndexes != null)
                {
                    foreach (int i in pTable.SeparatorIndexes)
                    { indexes = indexes + i.ToString() + ","; }
                    // Removes the trailing comma left by the loop; skipped when nothing was
                    // appended.
                    if (!string.IsNullOrEmpty(indexes))
                    { indexes = indexes.Remove(indexes.Length - 1); }
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Tables.SQLString formats the value for the SdPosTabs.SeparatorIndexes column
                    // before it is placed in the update text.
                    string sqlValue = await Tables.SQLString("SdPosTabs", "SeparatorIndexes", indexes);
                    strSQL = "UPDATE SdPosTabs SET SeparatorIndexes=" + sqlValue + " WHERE PosTabID=" + pTable.PosTabID.ToString();
                    DB.CreateCommand(strSQL, null);
                    if (await DB.ExecuteNonQuery() > 0)
                    { updated = true; }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not Update Pos Seperator Indexes: ", ex); throw new Exception("Could not Update Pos Seperator Indexes", ex); }
            return updated;
        }

        /// <summary>
        /// True when the tab has at least one uncancelled transaction. Non-positive ids return
        /// false without a query.
        /// </summary>
        public static async Task<bool> HasTransactions(int pPosTabID)
        {
            bool hasTransactions = false;
            try
            {
                if (pPosTabID > 0)
                {
                    string strSQL = "SELECT COUNT(TransactionID) FROM SdTransactions WITH (NOLOCK) WHERE PosTabID=" + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL";
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(strSQL, null);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                int result = await DB.SQLGetId(SQLdta, 0);
                                hasTransactions = result > 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not check table transactions exist: ", ex); throw new Exception("Could not check table transactions exist", ex); }
            return hasTransactions;
        }

        /// <summary>
        /// A tab may close only if it has no reservation link and its balance is exactly zero.
        /// Non-positive ids return false.
        /// </summary>
        public static async Task<bool> MayCloseTable(int pPosTabID)
        {
            bool mayClose = false;
            try
            {
                if (pPosTabID <= 0) { return mayClose; }
                // With remote reservations active, a tab with an ExternalReservationID cannot be
                // closed from here.
                if (RemoteReservationsWrapper.GetRemoteReservations().IsActive())
                {
                    string strSQL = "SELECT COUNT(*) FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=@PosTabID AND ExternalReservationID IS NOT NULL";
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(strSQL, null);
                        DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                int result = await DB.SQLGetId(SQLdta, 0);
                                mayClose = result <= 0;
                            }
                        }
                    }
                }
                else
                {
                    // Without remote reservations, any uncancelled line posted to a reservation
                    // blocks closing.
                    string strSQL = "SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) WHERE PosTabID = @PosTabID AND ReservationID IS NOT NULL AND Cancel_TransactionID IS NULL";
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(strSQL, null);
                        DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                int result = await DB.SQLGetId(SQLdta, 0);
                                mayClose = result <= 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS_ERROR, 
                "Could not check MayCloseTable: ", ex); throw new Exception("Could not check MayCloseTable", ex); }
            // The balance check runs only when the reservation check passed, and outside the try
            // block. For example, a balance of 0.00 allows closing and 12.50 does not.
            if (mayClose)
            { mayClose = (await GetTabBalanceFromDatabase(pPosTabID) == 0.0M); }
            return mayClose;
        }

        /// <summary>
        /// True when the tab has no uncancelled line with a positive amount that is either a
        /// product or a debit expense type. Refunds, zero lines and credit expense types do not
        /// count.
        /// </summary>
        public static async Task<bool> TableHasNoESDLineItems(int pPosTabID)
        {
            var trans = await SdhTransaction.LoadTransactions("WHERE PostabID = " + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL");
            // Expense type ids whose IsCredit flag is false, taken from the cached expense types.
            var expenseTypeIDs = SdlCache.ExpenseTypes.Where(et => !et.IsCredit).Select(et => et.ExpenseTypeID).ToList();
            return !trans.Any(t => t.Amount > 0 && (t.ProductID > 0 || expenseTypeIDs.Contains(t.ExpenseTypeID)));
        }

        /// <summary>
        /// Returns the invoice of the tab's first unprocessed transaction, or null when there is
        /// none or its id is not positive.
        /// </summary>
        public static async Task<SdhInvoiceModel> GetTableInvoice(int pPosTabID)
        {
            // Only the first transaction is checked, so the result relies on that transaction
            // carrying the tab's invoice id.
            var firstTrans = (await TransactionsController.GetPosUnprocessedTransactions(false, pPosTabID)).FirstOrDefault();
            if (firstTrans == null || firstTrans.TransactionID <= 0)
            { return null; }
            return await SdhInvoice.Load(firstTrans.InvoiceID);
        }
    }
}
