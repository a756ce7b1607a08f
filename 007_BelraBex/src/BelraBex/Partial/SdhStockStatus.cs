/*
 * Inserts one stock warning row through its own database handler, using an ID taken from the
 * SdlStockWarnings sequence, and reports the result in the model's Saved flag.
 */
using System;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using System.Threading.Tasks;

namespace BelraBex
{
	public partial class SdhStockStatus
	{
		public async Task<SdhStockStatusModel> Save(SdhStockStatusModel pModel)
		{


			// Cleared first so the flag stays false if any step below throws.
			pModel.Saved = false;

			// The new ID is set on the model before the insert and stays set even if the insert
			// fails.
			pModel.StockWarningID = await SdlSequence.GetNextValue("SdlStockWarnings");

			IDatabase DB = DatabaseHandler.GetDatabaseHandler();

			try
			{

				DB.CreateCommand("INSERT INTO SdlStockWarnings (StockWarningID,ProductID,ProductTypeID,WarningMessage) VALUES (@StockWarningID,@ProductID,@ProductTypeID,@WarningMessage)");

				DB.AddParameter("@StockWarningID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.StockWarningID), ParameterDirection.Input);
				DB.AddParameter("@ProductID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.StockWarningID), ParameterDirection.Input);
				DB.AddParameter("@ProductTypeID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.StockWarningID), ParameterDirection.Input);
				DB.AddParameter("@WarningMessage", DbType.String, DBUtils.SQLStringPar(pModel.WarningMessage), ParameterDirection.Input);
				

				// Saved is true only when at least one row was affected.
				pModel.Saved = await DB.ExecuteNonQuery() > 0;

			}
			catch (Exception ex)
			{
				throw new Exception("Could not save StockWarnings", ex);
			}
			finally
			{
				// The handler is created here, so it is disposed here whether the insert succeeds
				// or throws.
				DB?.Dispose();
			}

			return pModel;
		}
	}
}
