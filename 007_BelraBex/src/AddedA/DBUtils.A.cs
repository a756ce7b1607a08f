using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class DBUtils
    {
        /// <summary>
        /// Runs a statement that changes rows (UPDATE / INSERT / DELETE) and tells whether it changed any.
        /// </summary>
        public static async Task<bool> Execute(string pCommand, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = (DB == null);
            if (doDispose) DB = DatabaseHandler.GetDatabaseHandler("");
            try
            {
                DB.CreateCommand(pCommand, pDBTran);
                return await DB.ExecuteNonQuery() > 0;
            }
            finally
            {
                if (doDispose) DB.Dispose();
            }
        }
    }
}
