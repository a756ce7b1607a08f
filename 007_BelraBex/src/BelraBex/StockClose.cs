/*
 * Reads and writes stock-close records. CloseStock inserts a header row into SdClosingStockList
 * and saves its on-hand detail rows in one transaction. It then logs the activity. The read
 * methods return that list, the latest or a given close date, whether a close exists at or after a
 * date, and the units recorded in a close. Each method opens its own database handler; only
 * CloseStock uses a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using static Infrastructure.Common.Utilities.Methods;
using static DatabaseHandlers.DatabaseHandler;

namespace BelraBex
{
    public class StockClose
    {
        #region Gets

        /// <summary>
        /// Returns every close header with the highest ID first. Each creator's display name is
        /// looked up per row from the user ID in column 2.
        /// </summary>
        public static async Task<List<StockCloseListItem>> GetClosingStockList()
        {
            var list = new List<StockCloseListItem>();
            // Sorting by ID rather than CloseDate treats the sequence order as the order in which
            // closes were made.
            string SQL = " SELECT ClosingStockListID,CloseDate,CreatedUserID FROM SdClosingStockList WITH (NOLOCK) ORDER BY ClosingStockListID DESC";
            using (var DB = GetDatabaseHandler())
            {
                DB.CreateCommand(SQL);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        list.Add(new StockCloseListItem
                        {
                            ClosingStockListID = await DB.SQLGetId(SQLdta, 0),
                            CloseDate = await DB.SQLGetDateTime(SQLdta, 1),
                            CreatedUserID = await DB.SQLGetId(SQLdta, 2),
                            CreatedUser = SdlUser.GetUserFirstLastName(await DB.SQLGetId(SQLdta, 2)),
                        });
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Records a stock close dated at the current date. It returns true once the header, the
        /// details and the activity log entry have been written, and throws on any database
        /// failure.
        /// </summary>
        public static async Task<bool> CloseStock(int pActiveUserID,int pSalesReconID=-1)
        {
            DateTime closeDate = GetCurrentDate();
            // The new list ID is drawn from the sequence before the transaction opens and is
            // shared by the header row and the detail rows.
            int closingStockListID = await SdlSequence.GetNextValue("SdClosingStockList");
            const string SQLClosingStockList = "INSERT INTO SdClosingStockList ( ClosingStockListID,CloseDate,CreatedUserID,SalesReconID)"
                                            + " VALUES ( @ClosingStockListID,@CloseDate,@CreatedUserID,@SalesReconID)";

            IDatabase DB = GetDatabaseHandler();
            DbTransaction dbTran=await DB.BeginTransaction();
            try
            {
                DB.CreateCommand(SQLClosingStockList,dbTran);
                DB.AddParameter("@ClosingStockListID", DbType.Int32, closingStockListID, ParameterDirection.Input);
                DB.AddParameter("@CloseDate", DbType.DateTime, closeDate, ParameterDirection.Input);
                DB.AddParameter("@CreatedUserID", DbType.Int32, pActiveUserID, ParameterDirection.Input);
                // pSalesReconID defaults to -1 and passes through SQLSetIdParm rather than being
                // bound directly.
                DB.AddParameter("@SalesReconID", DbType.Int32, DBUtils.SQLSetIdParm(pSalesReconID), ParameterDirection.Input);
                await DB.ExecuteNonQuery();

                // The detail save gets the same handler and transaction, so its rows commit or
                // roll back together with the header.
                await StockCloseOnHandDetails.Save(closingStockListID, DB,dbTran);

                dbTran.Commit();
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,LordaliaLogType.WebRequestFailed, "",Ex);
                // The rollback runs only while the transaction still has a connection; the
                // original error is then rethrown wrapped.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not Close Stock - ", Ex);
            }
            finally
            {
                // The transaction is disposed before its handler on both the success path and the
                // failure path.
                dbTran?.Dispose();
                DB?.Dispose();
            }

            // Runs only after a successful commit, because the catch block always throws. For
            // example, a close on 5 March logs "User performed stock close for 05 March".
            await SdlActivityLog.AddActivity("User performed stock close for " + closeDate.ToString("dd MMMM"), ActivityCategory.StockManagement, -1, pActiveUserID);
            return true;
        }

        /// <summary>
        /// Returns the CloseDate of the close with the highest ID, or DateTime.MinValue when no
        /// close exists.
        /// </summary>
        public static async Task<DateTime> GetLastStockCloseDate()
        {
            try
            {
                string SQL = "SELECT TOP 1 CloseDate FROM SdClosingStockList WITH (NOLOCK) ORDER BY ClosingStockListID DESC";
                using (var DB = GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetDateTime(SQLdta,0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("BelraBex.StockClose : Error getting Last Stock Close Date...", Ex);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// IDs of zero or below return DateTime.MinValue without querying. An unknown ID also
        /// yields MinValue, so callers cannot tell the two cases apart.
        /// </summary>
        public static async Task<DateTime> GetStockCloseDate(int pClosingStockListID)
        {
            if (pClosingStockListID <= 0)
            {
                return DateTime.MinValue;
            }

            try
            {
                string SQL = "SELECT CloseDate"
                             + " FROM SdClosingStockList WITH (NOLOCK)"
                             + " WHERE ClosingStockListID=@ClosingStockListID";
                using (var DB = GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@ClosingStockListID", DbType.Int32, pClosingStockListID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetDateTime(SQLdta,0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("BelraBex.StockClose : Error getting Stock Close Date...", Ex);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// True when SdClosingStock has any row whose DateClosed is on or after pDate. A close
        /// dated later than pDate therefore also counts as covering it.
        /// </summary>
        public static async Task<bool> StockIsClosedForDate(DateTime pDate)
        {
            try
            {
                return await DBUtils.Exists("SdClosingStock", pDate, "WHERE DateClosed >=@SelectedDate", "@SelectedDate");
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not check if stock is closed for a date", Ex);
            }
        }

        /// <summary>
        /// Sums UnitsRecorded over the matching on-hand rows of one close, and returns 0 when no
        /// rows match. StorageAreaID and ProductID filter only when greater than 0. For example,
        /// with pStorageAreaID 0 and a product recorded as 3 and 5 in two areas, the result is 8.
        /// </summary>
        public static async Task<decimal> GetStockRecordedForProduct(int pClosingStockListID, int pStorageAreaID, int pProductID)
        {
            decimal balance = 0;

            // Bulk products, and products not flagged as small, use TotalMasterAndSmallerUnits as
            // stored. Every other product has that total converted by dbo.GetStockBalanceAsUnits.
            string SQL = " SELECT (CASE WHEN ((SELECT IsBulkProduct FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductID = SdClosingStockOnHandData.ProductID) = " + SQLBoolean(true)
                                        + " OR ((SELECT IsSmallProduct FROM GarletorProducts P WHERE P.ProductID = SdClosingStockOnHandData.ProductID)) = " + SQLBoolean(false)
                                        + ") THEN SdClosingStockOnHandData.TotalMasterAndSmallerUnits ELSE dbo.GetStockBalanceAsUnits(SdClosingStockOnHandData.ProductID, SdClosingStockOnHandData.TotalMasterAndSmallerUnits)  END) AS UnitsRecorded "
                       + " FROM SdClosingStockOnHandData WITH (NOLOCK) WHERE ";

            SQL += " ClosingStockListID=@ClosingStockListID";
            if (pStorageAreaID > 0) SQL += " AND StorageAreaID=@StorageAreaID";
            if (pProductID > 0) SQL += " AND ProductID=@ProductID";
            SQL += " ORDER BY ClosingStockDataID";

            using (var DB = GetDatabaseHandler())
            {
                DB.CreateCommand(SQL);

                DB.AddParameter("@ClosingStockListID", DbType.Int32, pClosingStockListID, ParameterDirection.Input);
                // All three parameters are always added, even when the matching filter was not
                // appended to the SQL.
                DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
                DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        balance += await DB.SQLGetDecimal(SQLdta, 0);
                    }
                }
            }

            return balance;
        }
        #endregion

    }
}
