/*
 * Declares the database access contract that DatabaseHandler.GetDatabaseHandler hands out and
 * SQLDatabase implements. A caller creates a command, adds parameters, then runs one of the
 * Execute methods, which open the connection on demand. The SQLGet methods read one reader column
 * and substitute a default for NULL. Disposing releases the reader and the connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace DatabaseHandlers.DatabaseInterface
{
    public interface IDatabase : IDisposable
    {
        void CreateConnection();
        void CreateSharedContactsConnection(string pSharedDBName);
        string Database();
        string DataSource();

        void CreateCommand(string pString, DbTransaction pTran = null);
        Task<DbDataAdapter> CreateAdapter();
        Task<DbTransaction> BeginTransaction();
        void SetCommandTimeout(int pTimeOut);
        void SetCommandType(CommandType pType);

        void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection = ParameterDirection.Input);
        /// <summary>
        /// Typed as object. pCloseSQLcmd controls whether the current command is released once the
        /// collection has been returned.
        /// </summary>
        object GetParameters(bool pCloseSQLcmd = true);

        Task<object> ExecuteScalar();
        Task<int> ExecuteNonQuery();
        Task<DbDataReader> ExecuteReader(bool pCloseSQLcmd = true);

        Task OpenConnection();
        void CloseConnection();
        void CloseDataReader();

        Task<bool> SQLGetBoolean(DbDataReader reader, int pReaderIndex);
        Task<int> SQLGetId(DbDataReader reader, int readerIndex);
        /// <summary>
        /// In SQLDatabase this differs from SQLGetId only in giving 0 rather than -1 for NULL.
        /// </summary>
        Task<int> SQLGetZeroId(DbDataReader reader, int readerIndex);
        Task<long> SQLGetLongId(DbDataReader reader, int readerIndex);
        Task<Guid> SQLGetGuid(DbDataReader reader, int readerIndex);
        Task<String> SQLGetString(DbDataReader reader, int readerIndex);
        Task<string> SQLGetStringMax(DbDataReader reader, int readerIndex, int maxLength);
        Task<string> SQLGetString(DbDataReader reader, int readerIndex, string pDefaultValue);
        Task<decimal> SQLGetDecimal(DbDataReader reader, int readerIndex);
        Task<DateTime> SQLGetDateTime(DbDataReader reader, int readerIndex);
    }
}
