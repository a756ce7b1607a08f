using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Wrapper;
using static Infrastructure.Common.SHD.Models;
using static Infrastructure.Common.Utilities.Methods;
using static DatabaseHandlers.DatabaseHandler;

namespace BelraBex
{
    /// <summary>
    /// The support tools (018 LordaliaSupport routes). Each undoes what the forward operation writes: the day end
    /// (GarletorMonthEnds.UpdateDayEndID: an SdSalesRecon row, SalesReconID/Reversed_SalesReconID/InHouse_DayEnd/Debtors_DayEnd
    /// on SdTransactions, SalesReconID on goods received/returned), the month end (UpdateMonthEndID: an SdlMonthEnds row,
    /// MonthEndID/Reversed_MonthEndID), the stock close (StockClose.CloseStock: SdClosingStockList with its on-hand rows)
    /// and the GL recon (the GL balances of SdlMonthEnds).
    /// </summary>
    public static class LordaliaSupport
    {
        /// <summary>Reverses the day ends from pFromSalesReconID on (the last one when none is given); answers how many were removed.</summary>
        public static async Task<int> ReverseLastDayEnd(int pFromSalesReconID, int pActiveUserID)
        {
            int fromID = pFromSalesReconID > 0 ? pFromSalesReconID : await lastID("SELECT MAX(SalesReconID) FROM SdSalesRecon");
            if (fromID <= 0)
            {
                return 0;
            }

            int removed = await run(new[]
            {
                "UPDATE SdTransactions SET SalesReconID=NULL WHERE SalesReconID>=@ID",
                "UPDATE SdTransactions SET Reversed_SalesReconID=NULL WHERE Reversed_SalesReconID>=@ID",
                "UPDATE SdTransactions SET InHouse_DayEnd=0 WHERE InHouse_DayEnd>=@ID",
                "UPDATE SdTransactions SET Debtors_DayEnd=0 WHERE Debtors_DayEnd>=@ID",
                "UPDATE SdlGoodsReceivedHeader SET SalesReconID=NULL WHERE SalesReconID>=@ID",
                "UPDATE SdlGoodsReturnedDetail SET SalesReconID=NULL WHERE SalesReconID>=@ID",
                "DELETE FROM SdSalesRecon WHERE SalesReconID>=@ID",
            }, fromID);

            await SdlActivityLog.AddActivity("Support: day ends from #" + fromID + " reversed", ActivityCategory.System, fromID, pActiveUserID);
            return removed;
        }

        /// <summary>Reverses the last month end; answers its ID (0 when there is none).</summary>
        public static async Task<int> ReverseLastMonthEnd()
        {
            int monthEndID = await lastID("SELECT MAX(MonthEndID) FROM SdlMonthEnds");
            if (monthEndID <= 0)
            {
                return 0;
            }

            await run(new[]
            {
                "UPDATE SdTransactions SET MonthEndID=NULL WHERE MonthEndID=@ID",
                "UPDATE SdTransactions SET Reversed_MonthEndID=NULL WHERE Reversed_MonthEndID=@ID",
                "UPDATE SdlGoodsReceivedHeader SET MonthEndID=NULL WHERE MonthEndID=@ID",
                "UPDATE SdlGoodsReturnedDetail SET MonthEndID=NULL WHERE MonthEndID=@ID",
                "DELETE FROM SdlMonthEnds WHERE MonthEndID=@ID",
            }, monthEndID);
            return monthEndID;
        }

        /// <summary>Removes the last stock close with its on-hand rows; answers its ID (0 when there is none).</summary>
        public static async Task<int> ReverseLastStockClose()
        {
            int listID = await lastID("SELECT MAX(ClosingStockListID) FROM SdClosingStockList");
            if (listID <= 0)
            {
                return 0;
            }

            await run(new[]
            {
                "DELETE FROM SdClosingStockOnHandData WHERE ClosingStockListID=@ID",
                "DELETE FROM SdClosingStockList WHERE ClosingStockListID=@ID",
            }, listID);
            return listID;
        }

        /// <summary>Clears the GL balances of the last month end that has a GL recon; answers that month end's ID (0 when none).</summary>
        public static async Task<int> ReverseLastGLRecon()
        {
            int monthEndID = await lastID("SELECT MAX(MonthEndID) FROM SdlMonthEnds WHERE GLDateCreated IS NOT NULL");
            if (monthEndID <= 0)
            {
                return 0;
            }

            await run(new[] { "UPDATE SdlMonthEnds SET GLOpenBalance=NULL,GLCloseBalance=NULL,GLDateCreated=NULL WHERE MonthEndID=@ID" }, monthEndID);
            return monthEndID;
        }

        /// <summary>Whether the last day end has gone to the accounting system (then it may not be reversed).</summary>
        public static async Task<bool> LastCloseHasExportDate()
        {
            return await lastID("SELECT COUNT(*) FROM SdSalesRecon WHERE DateExported IS NOT NULL AND SalesReconID=(SELECT MAX(SalesReconID) FROM SdSalesRecon)") > 0;
        }

        /// <summary>Runs the commission check of every reservation that arrives in the period.</summary>
        public static async Task<bool> VerifyCommisions(DateTime pStartDate, DateTime pEndDate, int pActiveUser)
        {
            var resIDs = new System.Collections.Generic.List<int>();
            using (IDatabase DB = GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE DateArrival>=@StartDate AND DateArrival<=@EndDate");
                DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);
                using (DbDataReader reader = await DB.ExecuteReader())
                {
                    while (await reader.ReadAsync())
                    {
                        resIDs.Add(await DB.SQLGetId(reader, 0));
                    }
                }
            }

            foreach (int resID in resIDs)
            {
                await SdhCommission.CheckCommissionForReservation(resID, pActiveUser);
            }
            return true;
        }

        /// <summary>Clears the logged history (activities, correspondence sent) from before pHistoryDate.</summary>
        public static async Task<bool> ClearHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            await run(new[]
            {
                "DELETE FROM SdActivities WHERE ActionDate<@Date",
                "DELETE FROM SdReservationCorrespondenceLog WHERE SentDate<@Date",
            }, 0, pHistoryDate.Date);
            await SdlActivityLog.AddActivity("Support: history before " + pHistoryDate.ToString("dd MMMM yyyy") + " cleared", ActivityCategory.System, -1, pActiveUserID);
            return true;
        }

        /// <summary>Clears the stock movements and stock closes from before pHistoryDate.</summary>
        public static async Task<bool> ClearStockHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            await run(new[]
            {
                "DELETE FROM SdlGoodsReceivedDetail WHERE GoodsID IN (SELECT GoodsID FROM SdlGoodsReceivedHeader WHERE DateTimeReceived<@Date)",
                "DELETE FROM SdlGoodsReceivedHeader WHERE DateTimeReceived<@Date",
                "DELETE FROM SdlGoodsReturnedDetail WHERE DateReturned<@Date",
                "DELETE FROM SdlIssuedStock WHERE DateIssued<@Date",
                "DELETE FROM SdlStockTransfer WHERE TransferDate<@Date",
                "DELETE FROM SdlStockTake WHERE StockTakeDateTime<@Date",
                "DELETE FROM SdClosingStockOnHandData WHERE ClosingStockListID IN (SELECT ClosingStockListID FROM SdClosingStockList WHERE CloseDate<@Date)",
                "DELETE FROM SdClosingStockList WHERE CloseDate<@Date",
            }, 0, pHistoryDate.Date);
            await SdlActivityLog.AddActivity("Support: stock history before " + pHistoryDate.ToString("dd MMMM yyyy") + " cleared", ActivityCategory.Stock, -1, pActiveUserID);
            return true;
        }

        /// <summary>Removes every mapping to the accounting system (SdlPastelMappings).</summary>
        public static async Task<ResponseStruct> ClearAccSystemMappings(int pActiveUserID)
        {
            try
            {
                int removed = await run(new[] { "DELETE FROM SdlPastelMappings" }, 0);
                await SdlActivityLog.AddActivity("Support: accounting system mappings cleared", ActivityCategory.System, -1, pActiveUserID);
                return new ResponseStruct { Result = true, CaptionText = "Accounting system", MessageText = removed + " mapping(s) cleared" };
            }
            catch (Exception ex)
            {
                return new ResponseStruct { Result = false, CaptionText = "Accounting system", MessageText = ex.Message };
            }
        }

        /// <summary>Sets all stock on hand to nothing.</summary>
        public static async Task<bool> ClearStock()
        {
            await run(new[] { "UPDATE SdlGoodsOnHand SET BalanceAvail=0" }, 0);
            return true;
        }

        /// <summary>
        /// Backs the venue's database up to the backup folder (setting LORDALIA_BACKUP_FOLDER, else the temp folder); when asked,
        /// the backup's details go to SHD.
        /// </summary>
        public static void BackupDatabase(bool pSendToLordalia, int pActiveVenueID)
        {
            string folder = System.Environment.GetEnvironmentVariable("LORDALIA_BACKUP_FOLDER");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.GetTempPath();
            }
            string dbName = DBUtils.DatabaseName();
            string fileName = Path.Combine(folder, dbName + "_" + GetCurrentDate().ToString("yyyyMMdd_HHmmss") + ".bak");

            using (IDatabase DB = GetDatabaseHandler())
            {
                DB.CreateCommand("BACKUP DATABASE [" + dbName.Replace("]", "]]") + "] TO DISK=@FileName WITH INIT");
                DB.AddParameter("@FileName", DbType.String, fileName, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                DB.ExecuteNonQuery().GetAwaiter().GetResult();
            }

            if (pSendToLordalia)
            {
                DateTime now = GetCurrentDate();
                new CommunicationWrapper(APIs.SHD).Post<bool>("/Backup/SaveBackupData?pVenueID=" + pActiveVenueID,
                    new ClientBackupDetails { FileName = Path.GetFileName(fileName), CreationDate = now, LastAccessTime = now, LastWriteTime = now });
            }
        }

        private static async Task<int> lastID(string pSQL)
        {
            using (IDatabase DB = GetDatabaseHandler())
            {
                DB.CreateCommand(pSQL);
                object value = await DB.ExecuteScalar();
                return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
            }
        }

        // runs the statements in one transaction with @ID (and @Date when given); answers the rows the last one touched
        private static async Task<int> run(string[] pStatements, int pID, DateTime? pDate = null)
        {
            IDatabase DB = GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                int rows = 0;
                foreach (string statement in pStatements)
                {
                    DB.CreateCommand(statement, dbTran);
                    DB.SetCommandTimeout(0);
                    if (statement.Contains("@ID"))
                    {
                        DB.AddParameter("@ID", DbType.Int32, pID, ParameterDirection.Input);
                    }
                    if (pDate.HasValue)
                    {
                        DB.AddParameter("@Date", DbType.DateTime, pDate.Value, ParameterDirection.Input);
                    }
                    rows = await DB.ExecuteNonQuery();
                }
                dbTran.Commit();
                return rows;
            }
            catch
            {
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw;
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
        }
    }
}
