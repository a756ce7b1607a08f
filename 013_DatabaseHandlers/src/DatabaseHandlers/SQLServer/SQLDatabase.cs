/*
 * Implements IDatabase over System.Data.SqlClient, with one connection, one current command and
 * one last data reader per instance. The constructor builds the connection from
 * DatabaseHandler.ConnectionString, or a shared-catalog variant, without opening it. CreateCommand
 * must come before AddParameter, SetCommandTimeout and SetCommandType, because those use the
 * current command. The Execute methods, CreateAdapter and BeginTransaction open the connection if
 * it is not already open. ExecuteScalar and ExecuteNonQuery always release the command afterwards,
 * so each command runs once.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using DatabaseHandlers.DatabaseInterface;

namespace DatabaseHandlers.SQLServer
{
    public class SQLDatabase : IDatabase
    {
        /// <summary>
        /// Only a non-empty name selects the shared catalog; null and empty both use the default
        /// connection string.
        /// </summary>
        public SQLDatabase(string pSharedDBName)
        {
            if (! string.IsNullOrEmpty(pSharedDBName))
                CreateSharedContactsConnection(pSharedDBName);
            else
                CreateConnection();
        }

        public void CreateConnection()
        {
            SQLcon = new SqlConnection(DatabaseHandler.ConnectionString);
        }
        public void CreateSharedContactsConnection(string pSharedDBName)
        {
            // The default string is parsed only to read its server name. The shared string reuses
            // that server, swaps in pSharedDBName as the catalog and re-appends credentials for
            // the current VenueID, without the MARS setting.
            var dbCon = new SqlConnection(DatabaseHandler.ConnectionString);

            var sharedConnStr = "Data Source=" + dbCon.DataSource + ";Initial Catalog=" + pSharedDBName + DatabaseHandler.SQLUsernamePassword(DatabaseHandler.VenueID);
            SQLcon = new SqlConnection(sharedConnStr);
        }

        /// <summary>
        /// Current command. Each CreateCommand replaces it, and it is nulled once an Execute or
        /// GetParameters call releases it.
        /// </summary>
        private SqlCommand SQLcmd;
        /// <summary>
        /// Last reader returned by ExecuteReader, kept so CloseDataReader and Dispose can close it.
        /// </summary>
        private SqlDataReader SQLdta;
        private SqlConnection SQLcon;
        public string Database() { return SQLcon.Database; }
        public string DataSource() { return SQLcon.DataSource; }

        public void CreateCommand(string pString, DbTransaction pTran = null)
        {
            // A passed transaction is cast straight to SqlTransaction, so it must come from this
            // connection's BeginTransaction.
            SQLcmd = pTran == null ? new SqlCommand(pString, SQLcon) : new SqlCommand(pString, SQLcon, (SqlTransaction)pTran);
        }
        public async Task<DbDataAdapter> CreateAdapter()
        {
            // do automatic open here
            if (SQLcon.State != ConnectionState.Open) await OpenConnection();
            // The command is kept rather than released, so the adapter can still run it when
            // filling.
            return new SqlDataAdapter(SQLcmd);
        }
        public async Task<DbTransaction> BeginTransaction()
        {
            try
            {
                if (SQLcon.State != ConnectionState.Open) await OpenConnection();
                return SQLcon.BeginTransaction();
            }
            catch
            {
                // Any failure while opening or beginning the transaction disposes this whole
                // instance before the exception propagates.
                this.Dispose();
                throw;
            }
        }
        public void SetCommandTimeout(int pTimeOut) { SQLcmd.CommandTimeout = pTimeOut; }
        public void SetCommandType(CommandType pType) { SQLcmd.CommandType = pType; }

        public void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection = ParameterDirection.Input)
        {
            // A DbType argument binds to the (name, value) constructor, so the initializer's Value
            // and DbType are what actually set up the parameter.
            var sqlParam = new SqlParameter(pName, pType) { Value = pValue, Direction = pDirection, DbType = pType };
            if (pType == DbType.DateTime)
            {
                // DateTime parameters are kept within SQL Server's datetime range. Null becomes
                // SqlDateTime.MinValue, and a value whose text parses to an earlier moment, such
                // as DateTime.MinValue, is raised to it. Text that fails to parse passes through
                // unchanged.
                if(pValue == null) 
                    sqlParam.Value = SqlDateTime.MinValue.Value;
                else
                {
                    var tryDateTime = DateTime.MinValue;
                    if (DateTime.TryParse(pValue.ToString(), out tryDateTime) && DateTime.Compare(tryDateTime, SqlDateTime.MinValue.Value) < 0)
                        sqlParam.Value = SqlDateTime.MinValue.Value;
                }
            }
            // Output decimals get precision 18 and scale 2 so the returned value keeps two decimal
            // places.
            if (sqlParam.Direction == ParameterDirection.Output && sqlParam.DbType == DbType.Decimal)
            {
                sqlParam.Precision = 18;
                sqlParam.Scale = 2;
            }
            SQLcmd.Parameters.Add(sqlParam);
        }
        public object GetParameters(bool pCloseSQLcmd = true)
        {
            // The collection is captured before the finally block releases the command, so it
            // stays readable after SQLcmd is nulled. Output values are only reachable here after
            // ExecuteReader(false) or an adapter fill, because the other Execute methods null the
            // command.
            try { return SQLcmd.Parameters; }
            catch(Exception ex) { throw new Exception("Could not Get Parameters", ex); }
            finally
            {
                if (pCloseSQLcmd)
                {
                    SQLcmd?.Dispose();
                    SQLcmd = null;
                }
            }
        }
        public async Task<object> ExecuteScalar()
        {
            try
            {
                if (SQLcon.State != ConnectionState.Open) await OpenConnection();
                return await SQLcmd.ExecuteScalarAsync();
            }
            catch (Exception ex) { throw new Exception("Could not run ExecuteScalar", ex); }
            finally
            {
                // This runs on both success and failure, so a fresh CreateCommand is needed before
                // every execution.
                SQLcmd?.Dispose();
                SQLcmd = null;
            }
        }
        public async Task<int> ExecuteNonQuery()
        {
            try
            {
                if (SQLcon.State != ConnectionState.Open) await OpenConnection();
                return await SQLcmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex) { throw new Exception("Could not run ExecuteNonQuery", ex); }
            finally
            {
                SQLcmd?.Dispose();
                SQLcmd = null;
            }
        }
        public async Task<DbDataReader> ExecuteReader(bool pCloseSQLcmd = true)
        {
            try
            {
                if (SQLcon.State != ConnectionState.Open) await OpenConnection();
                // The reader needs the connection to stay open. It is closed later by
                // CloseDataReader or Dispose, not here.
                SQLdta = await SQLcmd.ExecuteReaderAsync();
                return SQLdta;
            }
            catch (Exception ex) { throw new Exception("Could not run ExecuteReader", ex); }
            finally
            {
                // Passing false keeps the command so GetParameters can read its output parameters
                // afterwards.
                if (pCloseSQLcmd)
                {
                    SQLcmd?.Dispose();
                    SQLcmd = null;
                }
            }
        }

        public async Task OpenConnection()
        {
            await SQLcon?.OpenAsync();
        }
        public void CloseConnection()
        {
            // Closing only an open connection makes repeat calls, and calls on a never-opened
            // connection, a no-op.
            if (SQLcon != null && SQLcon.State == ConnectionState.Open)
                SQLcon.Close();
        }
        public void CloseDataReader()
        {
            SQLdta?.Close();
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose a no-op. The reader is closed before the connection
            // it reads from.
            if (!disposed)
            {
                if (disposing)
                {
                    this.CloseDataReader();
                    this.CloseConnection();
                    SQLcon?.Dispose();
                }
                disposed = true;
            }
        }

        public async Task<bool> SQLGetBoolean(DbDataReader pReader, int pReaderIndex)
        {
            // NULL reads as false.
            return !await pReader.IsDBNullAsync(pReaderIndex) && pReader.GetBoolean(pReaderIndex);
        }
        public async Task<int> SQLGetId(DbDataReader reader, int readerIndex)
        {
            // NULL reads as -1.
            return await reader.IsDBNullAsync(readerIndex) ? -1 : reader.GetInt32(readerIndex);
        }
        public async Task<int> SQLGetZeroId(DbDataReader reader, int readerIndex)
        {
            // NULL reads as 0.
            return await reader.IsDBNullAsync(readerIndex) ? 0 : reader.GetInt32(readerIndex);
        }
        public async Task<long> SQLGetLongId(DbDataReader reader, int readerIndex)
        {
            // Convert.ToInt64 on the boxed value accepts any numeric column type, such as int or
            // bigint. NULL reads as -1.
            return await reader.IsDBNullAsync(readerIndex) ? -1 : Convert.ToInt64(reader[readerIndex]);
        }
        public async Task<Guid> SQLGetGuid(DbDataReader reader, int readerIndex)
        {
            // NULL reads as Guid.Empty.
            return await reader.IsDBNullAsync(readerIndex) ? Guid.Empty : reader.GetGuid(readerIndex);
        }
        public async Task<String> SQLGetString(DbDataReader reader, int readerIndex)
        {
            // NULL reads as an empty string, so this never returns null.
            return await reader.IsDBNullAsync(readerIndex) ? "" : reader.GetString(readerIndex);
        }
        public async Task<String> SQLGetStringMax(DbDataReader reader, int readerIndex, int maxLength)
        {
            // NULL becomes empty, then longer text is cut: 'ABCDEFG' with maxLength 4 returns
            // 'ABCD'.
            var s = await reader.IsDBNullAsync(readerIndex) ? "" : reader.GetString(readerIndex);
            return (s.Length > maxLength) ? s.Substring(0, maxLength) : s;
        }
        public async Task<string> SQLGetString(DbDataReader reader, int readerIndex, string pDefaultValue)
        {
            // NULL and whitespace-only text both return pDefaultValue. Any other text comes back
            // untrimmed, so ' ab ' stays ' ab '.
            return await reader.IsDBNullAsync(readerIndex) ? pDefaultValue : reader.GetString(readerIndex).Trim() == "" ? pDefaultValue : reader.GetString(readerIndex);
        }
        public async Task<Decimal> SQLGetDecimal(DbDataReader reader, int readerIndex)
        {
            // NULL reads as 0.
            return await reader.IsDBNullAsync(readerIndex) ? 0 : reader.GetDecimal(readerIndex);
        }
        public async Task<DateTime> SQLGetDateTime(DbDataReader reader, int readerIndex)
        {
            // NULL and any value earlier than SqlDateTime.MinValue both come back as
            // SqlDateTime.MinValue. This matches the floor AddParameter applies when writing.
            DateTime realVal = !await reader.IsDBNullAsync(readerIndex) ? reader.GetDateTime(readerIndex) : SqlDateTime.MinValue.Value;
            return (realVal < SqlDateTime.MinValue.Value) ? SqlDateTime.MinValue.Value : realVal;
        }
    }
}
