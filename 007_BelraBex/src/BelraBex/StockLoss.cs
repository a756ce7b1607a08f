/*
 * Inserts one stock-loss row into GarletorStockLoss from a StockLossModel. Save assigns the model
 * a new ID from the sequence, writes the row, and returns the same model with Saved set from the
 * affected row count. A caller may pass its own handler and transaction so the insert joins a
 * larger unit of work.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using static DatabaseHandlers.DatabaseHandler;
using static Infrastructure.Common.Utilities.Methods;

namespace BelraBex
{
    public class StockLoss
    {
        public static async Task<StockLossModel> Save(StockLossModel pModel, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Saved is reset first, so a model reused after a failed save does not keep an earlier
            // true value.
            pModel.Saved = false;

            pModel.StockLossID = await SdlSequence.GetNextValue("GarletorStockLoss");

            string SQL;
            // The ID columns are written into the SQL text through SQLSetIdStr. Quantity, Reason
            // and DateCreated are bound as parameters.
            SQL = "INSERT INTO GarletorStockLoss"
                 + " (StockLossID,TransactionID,ProductID,StorageAreaID,SalesDepartmentID,PosTabID,Quantity,Reason,DateCreated)"
                 + " VALUES (" + DBUtils.SQLSetIdStr(pModel.StockLossID) + "," + DBUtils.SQLSetIdStr(pModel.TransactionID) + "," + DBUtils.SQLSetIdStr(pModel.ProductID)
                               + "," + DBUtils.SQLSetIdStr(pModel.StorageAreaID) + "," + DBUtils.SQLSetIdStr(pModel.SalesDepartmentID) + "," + DBUtils.SQLSetIdStr(pModel.PosTabID)
                               + ",@Quantity,@Reason,@DateCreated)";

            // Only a handler created here is disposed; a handler supplied by the caller, and its
            // transaction, stay open for the caller to commit and dispose.
            bool doDispose = DB == null;
            try
            {
                if (doDispose) DB = GetDatabaseHandler();
                DB.CreateCommand(SQL, pDBTran);
                DB.AddParameter("@DateCreated", DbType.DateTime, GetCurrentDate(), ParameterDirection.Input);
                DB.AddParameter("@Quantity", DbType.Decimal, pModel.Quantity, ParameterDirection.Input);
                // A null Reason is stored as an empty string.
                DB.AddParameter("@Reason", DbType.String, pModel.Reason ?? "", ParameterDirection.Input);
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not save Stock Loss Record", Ex);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }

            return pModel;
        }
    }
}
