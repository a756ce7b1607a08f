/*
 * Reads and validates point-of-sale revenue centres and terminals, using SQL text built by string
 * concatenation and run through a handler from DatabaseHandler.GetDatabaseHandler that is disposed
 * after each call. LoadPOSRevenues lists active revenue centres by name, and GetPOSTerminalsData
 * lists every terminal, active or not. The remaining methods check for existing rows through
 * DBUtils.Exists or mark a terminal inactive.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public class SdhPosTerminals
    {
        /// <summary>
        /// Used directly by the duplicate checks, and mapped through GetSharedTableName before
        /// SetPosTerminalInActive updates it.
        /// </summary>
        private const string mTableName = "SdPosTerminals";
        /// <summary>
        /// Returns an empty list when no revenue centre is active. Column 0 is read as the ID and
        /// column 1 as the name, matching the SELECT order.
        /// </summary>
        public static async Task<List<POSItem>> LoadPOSRevenues()
        {
            List<POSItem> PosInfo = new List<POSItem>();
            string Sql;
            Sql = "SELECT POSRevenueID, Name FROM SdlPOSRevenueCentres WITH (NOLOCK)";
            Sql += " WHERE IsActive=" + DatabaseHandler.SQLBoolean(true);
            Sql += " ORDER BY Name";
            Sql += ";";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(Sql);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        POSItem pos = new POSItem();

                        int PosId = await DB.SQLGetId(SQLdta, 0);
                        pos.ID = Convert.ToInt32(PosId);

                        string PosName = await DB.SQLGetString(SQLdta, 1);
                        pos.Name = PosName;

                        PosInfo.Add(pos);
                    } // WHILE ...
                } // using..
            }
            return PosInfo;
        }

        public static async Task<bool> CountTerminalsInDB(int pTerminalID)
        {
            // True only when the terminal row exists and its TerminalNo appears among the
            // POSTerminalIDs values of SdTransactions, meaning that terminal number has been used
            // on a transaction.
            return await DBUtils.Exists("SdPosTerminals", "WHERE POSTerminalID = " + pTerminalID.ToString() + " AND TerminalNo IN (SELECT POSTerminalIDs FROM SdTransactions WITH (NOLOCK))");
        }
        /// <summary>
        /// The response starts as Result true with ID -1. The name check runs before the number
        /// check, so when both are duplicated only the name message is returned. A positive
        /// pPosTerminalID excludes that terminal's own row, which lets an edit keep its current
        /// name and number. Zero or below checks all rows, as when adding a new terminal.
        /// </summary>
        public static async Task<ResponseStruct> CountTerminalsInfoInDB(int pPosTerminalID, string pTerminalName,string pTerminalNo)
        {
            ResponseStruct response = new ResponseStruct() { ID = -1, Result = true, CaptionText = "", MessageText = ""};
            if (await DBUtils.Exists(SdhPosTerminals.mTableName, "WHERE TerminalName=" + DBUtils.SQLString(pTerminalName) + (pPosTerminalID > 0 ? " AND PosTerminalID <> " + DBUtils.SQLSetIdStr(pPosTerminalID) : "")))
            {
                response.MessageText = "Terminal name already exists !\nPlease change terminal name first !";
                response.Result = false; 
                return response;
            }
            if (await DBUtils.Exists(SdhPosTerminals.mTableName, "WHERE TerminalNo = " + DBUtils.SQLString(pTerminalNo) + (pPosTerminalID>0?" AND PosTerminalID <> "+ DBUtils.SQLSetIdStr(pPosTerminalID):"")))
            {
                response.MessageText = "Terminal number already exists !\nPlease change terminal number first !";
                response.Result = false;
                return response;
            }
            return response;

        }
        /// <summary>
        /// Marks the row inactive in the shared table rather than deleting it. Any failure is
        /// rethrown with the original exception's text in the new message.
        /// </summary>
        public static async Task<bool> SetPosTerminalInActive(int pTerminalID)
        {
            try
            { 
                string SharedTableName = SdlCache.GetSharedTableName(mTableName);
                string Sql = "UPDATE " + SharedTableName + " SET IsActive=" + DatabaseHandler.SQLBoolean(false);
                Sql += " WHERE PosTerminalID=" + DBUtils.SQLSetIdStr(pTerminalID);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(Sql);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in SetPosTerminalInActive: " + ex);
            }
            return false;
        }

        /// <summary>
        /// Columns are read by position, so the SELECT list must keep the order used by indexes 0
        /// to 7. A NULL RevGroup becomes 0, a NULL SalesDepartments becomes an empty string, and
        /// IsActive is converted from its integer value so that any nonzero value means true.
        /// </summary>
        public static async Task<List<POSTerminalsData>> GetPOSTerminalsData()
        {
            List<POSTerminalsData> result = new List<POSTerminalsData>();
            try
            {
                string SharedTableName = SdlCache.GetSharedTableName("SdPosTerminals");
                string Sql = "SELECT PosTerminalID,VenueID,TerminalName,TerminalNo,RevGroup,SalesDepartments,IsActive,ProductTypes";
                Sql += " FROM " + SharedTableName + " WITH (NOLOCK) ORDER BY TerminalName";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(Sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            POSTerminalsData item = new POSTerminalsData();
                            int data = await DB.SQLGetId(SQLdta, 0);
                            item.PosTerminalID = data;

                            data = await DB.SQLGetId(SQLdta, 1);
                            item.VenueID = data;

                            string Text = await DB.SQLGetString(SQLdta, 2);
                            item.TerminalName = Text;

                            Text = await DB.SQLGetString(SQLdta, 3);
                            item.TerminalNo = Text;

                            data = await SQLdta.IsDBNullAsync(4) ? 0 : await DB.SQLGetId(SQLdta, 4);
                            item.RevGroup = data;

                            Text = await SQLdta.IsDBNullAsync(5) ? "" : await DB.SQLGetString(SQLdta, 5);
                            item.SalesDepartments = Text;

                            data = await DB.SQLGetId(SQLdta, 6);
                            item.IsActive = Convert.ToBoolean(data);

                            Text = await DB.SQLGetString(SQLdta, 7);
                            item.ProductTypes = Text;

                            result.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error get Pos Terminals Data: " + ex);
            }
            return result;
        }
    }
}
