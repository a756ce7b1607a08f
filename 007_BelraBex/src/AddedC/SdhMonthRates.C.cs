using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// Deletes the month rates of a product in every rate and month (the product was made inactive or bulk, so it is no longer sold at a rate).
        /// </summary>
        public static async Task<bool> RemoveProductFromAllRates(int pProductID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pProductID <= 0)
                return false;
            return await removeFromAllRates("DELETE FROM SdMonthRates WITH (ROWLOCK) WHERE ProductID=@ID", pProductID, DB, pDBTran);
        }

        /// <summary>
        /// Deletes the month rates of a product type (its own rates and those of its products) in every rate and month (the type was made inactive).
        /// </summary>
        public static async Task<bool> RemoveProductTypeFromAllRates(int pProductTypeID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pProductTypeID <= 0)
                return false;
            return await removeFromAllRates("DELETE FROM SdMonthRates WITH (ROWLOCK) WHERE ProductTypeID=@ID" +
                " OR ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID=@ID)", pProductTypeID, DB, pDBTran);
        }

        private static async Task<bool> removeFromAllRates(string pSql, int pID, IDatabase DB, DbTransaction pDBTran)
        {
            bool doDispose = DB == null;
            if (doDispose)
                DB = DatabaseHandler.GetDatabaseHandler();
            try
            {
                DB.CreateCommand(pSql, pDBTran);
                DB.AddParameter("@ID", DbType.Int32, pID, ParameterDirection.Input);
                return await DB.ExecuteNonQuery() >= 0;
            }
            finally
            {
                if (doDispose)
                    DB.Dispose();
            }
        }
    }
}
