using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using static BelraBex.SdlCache;

namespace BelraBex
{
    public partial class DBUtils
    {
        public static string GetUsername() => @"sa";

        public static string GetPassword() => @"<db-password>";

        public static string SQLPassword() => @";Password=" + GetPassword() + @";";

        public static string SQLUsernamePassword() => @";User ID=" + GetUsername() + SQLPassword();


        public static async Task<int> GetSQLServerVersion()
        {
            string vSQLStr = @"SELECT	SERVERPROPERTY('productversion')";
            int vVersion = -1;

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(@""))
                {
                    DB.CreateCommand(vSQLStr, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            string vVersionString = SQLdta.GetString(0);
                            if (vVersionString.Contains("."))
                            {
                                vVersion = Convert.ToInt32(vVersionString.Substring(0, vVersionString.IndexOf(".")));
                            }
                            else
                            {
                                vVersion = Convert.ToInt32(vVersionString);
                            }
                        }
                    }
                }
            }
            catch
            {
                vVersion = -1;
            }

            return vVersion;
        }

        public static bool CheckSQLConnection(string pSharedDBName = "")
        {
            IDatabase DB = null;
            try
			{
				if (!string.IsNullOrEmpty(pSharedDBName))
				{
					DB = DatabaseHandler.GetDatabaseHandler(pSharedDBName);
				}
				else 
				{
					DB = DatabaseHandler.GetDatabaseHandler(@"");
				}
				DB.OpenConnection().Wait();
			}
			catch (Exception)
			{
				return false;
            }
            finally
            {
                DB?.Dispose();
            }
            return true;
        }

        public static string DatabaseName()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(@""))
            {
                return DB.Database();
            }
        }

        public static string DatabaseServerName()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(@""))
            {
                return DB.DataSource();
            }
        }

        /// <summary>
        /// Check if rows exist in the table
        /// </summary>
        /// <param name="tableName">Table name to check</param>
        /// <param name="fieldName">Table field name to check which must not be NULL</param>
        /// <param name="whereClause">Where Clause by which rows are be check for existence</param>
        /// <param name="DB">The Database hander instance to use</param>
        /// <param name="pDBTran">The Database transaction to use</param>
        public static async Task<bool> RowsExist(string tableName, string fieldName, string whereClause, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = DB == null;

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler(@"");
                }

                string vSQLstr = @"SELECT TOP 1 " + fieldName + @" FROM " + tableName + @" WITH (NOLOCK) " + whereClause;
                DB.CreateCommand(vSQLstr, pDBTran);
                DB.SetCommandTimeout(0);
                object vResult = await DB.ExecuteScalar();
                if (vResult != null && vResult != DBNull.Value)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not do rowExist on " + tableName, ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Check exists returning true or false if any rows found.
        /// </summary>
        /// <param name="pTableName">The table to check in</param>
        /// <param name="pWhereClause">The where clause to sue in the SQL</param>
        /// <param name="pCurrentDate">If supplied, this parameter will be used in the SQL where clause</param>
        /// <param name="DB">Database instance to use for execution</param>
        /// <param name="pDBTran">Database transaction to use e.g. for updates</param>
        /// <returns>Result of check: true or false.</returns>
        public static async Task<bool> Exists(string pTableName, string pWhereClause, DateTime? pCurrentDate = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = DB == null;

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler(@"");
                }

                string vSQLStr = @"SELECT (CASE WHEN (EXISTS(SELECT 1 FROM " + pTableName + @" WITH (NOLOCK) " + pWhereClause + @")) THEN (SELECT 1) ELSE (SELECT 0) END)";
                DB.CreateCommand(vSQLStr, pDBTran);
                if (pCurrentDate.HasValue)
                {
                    DB.AddParameter(@"@CurrentDate", DbType.DateTime, pCurrentDate, ParameterDirection.Input);
                }
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetInt32(0) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"Could not do count(*) on " + pTableName, ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Check exists returning true or false if any rows found.
        /// </summary>
        /// <param name="pTableName">The table to check in</param>
        /// <param name="pDate">The Date to check in where clause</param>
        /// <param name="pWhereStr">The where clause to use</param>
        /// <param name="pParameterName">Name of data parameter for where clause DateTime (e.g. @CurrentDate)</param>
        /// <param name="DB">Database instance to use for execution</param>
        /// <param name="pDBTran">Database transaction to use</param>
        /// <returns>True if exists</returns>
        public static async Task<bool> Exists(string pTableName, DateTime pDate, string pWhereStr, string pParameterName, IDatabase DB = null, DbTransaction pDBTran = null)
        {

            bool doDispose = DB == null;

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler(@"");
                }

                string vSQLStr = @"SELECT (CASE WHEN (EXISTS(SELECT 1 FROM " + pTableName + @" WITH (NOLOCK) " + pWhereStr + @")) THEN (SELECT 1) ELSE (SELECT 0) END)";
                DB.CreateCommand(vSQLStr, pDBTran);
                DB.AddParameter(pParameterName, DbType.DateTime, pDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetInt32(0) > 0;
                    }
                }
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Check exists returning true or false if any rows found.
        /// </summary>
        /// <param name="pTableName">The table to check in</param>
        /// <param name="pStartDate">The Start Date to check in where clause</param>
        /// <param name="pEndDate">The End Date to check in where clause</param>
        /// <param name="pWhereStr">The where clause to use</param>
        /// <param name="pParameter1Name">Name of data parameter for where clause DateTime 1 (e.g. @StartDate)</param>
        /// <param name="pParameter2Name">Name of data parameter for where clause DateTime 2 (e.g. @EndDate)</param>
        /// <param name="DB">Database instance to use for execution</param>
        /// <param name="pDBTran">Database transaction to use</param>
        /// <returns>True if exists</returns>
        public static async Task<bool> Exists(string pTableName, DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pParameter1Name, string pParameter2Name, IDatabase DB = null, DbTransaction pDBTran = null)
        {

            bool doDispose = DB == null;

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler(@"");
                }

                string vSQLStr = @"SELECT (CASE WHEN (EXISTS(SELECT 1 FROM " + pTableName + @" WITH (NOLOCK) " + pWhereStr + @")) THEN (SELECT 1) ELSE (SELECT 0) END)";
                DB.CreateCommand(vSQLStr, pDBTran);
                DB.AddParameter(pParameter1Name, DbType.DateTime, pStartDate, ParameterDirection.Input);
                DB.AddParameter(pParameter2Name, DbType.DateTime, pEndDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetInt32(0) > 0;
                    }
                }
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Check exists returning true or false if any rows found.
        /// </summary>
        /// <param name="pTableName">The table to check in</param>
        /// <param name="pWhereStr">The where clause to use</param>
        /// <param name="pParameters">Data parameters for the where clause, by name with their type and value</param>
        /// <param name="DB">Database instance to use for execution</param>
        /// <param name="pDBTran">Database transaction to use</param>
        /// <returns>True if exists</returns>
        public static async Task<bool> ExistsWithParams(string pTableName, string pWhereStr, Dictionary<string, (DbType, object)> pParameters, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = DB == null;

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler(@"");
                }

                string vSQLStr = @"SELECT (CASE WHEN (EXISTS(SELECT 1 FROM " + pTableName + @" WITH (NOLOCK) " + pWhereStr + @")) THEN (SELECT 1) ELSE (SELECT 0) END)";
                DB.CreateCommand(vSQLStr, pDBTran);
                foreach (var vSet in pParameters)
                {
                    DB.AddParameter(vSet.Key, vSet.Value.Item1, vSet.Value.Item2, ParameterDirection.Input);
                }

                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetInt32(0) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"Could not do count(*) on " + pTableName, ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return false;
        }

        /// <param name="pTableName">
        /// A specific table name or a Join query by which to do CountRows
        /// </param>
        public static async Task<int> CountRows(string pTableName, string pWhereClause, DateTime? pCurrentDate = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = DB == null;

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler(@"");
                }

                string vSQLStr = @"SELECT COUNT(*) FROM " + pTableName + @" WITH (NOLOCK) " + pWhereClause;
                DB.CreateCommand(vSQLStr, pDBTran);
                if (pCurrentDate != null)
                {
                    DB.AddParameter(@"@CurrentDate", DbType.DateTime, pCurrentDate, ParameterDirection.Input);
                }
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetInt32(0);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"Could not do count(*) on " + pTableName, ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return 0;
        }

        /// <param name="pTableName">
        /// A specific table name or a Join query by which to do CountRows
        /// </param>
        /// <param name="pField">
        /// Distinct Field to count i.e. create a count of rows based on distinct field values
        /// </param>
        public static async Task<int> CountDistinctRows(string pTableName, string pField, string pSQLstr, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = DB == null;

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler(@"");
                }

                pSQLstr = @"SELECT COUNT(DISTINCT(" + pField + @")) FROM " + pTableName + @" WITH (NOLOCK) " + pSQLstr;
                DB.CreateCommand(pSQLstr, pDBTran);
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetInt32(0);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"Could not do count(*)", ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return 0;
        }

        /// <summary>
        /// Count Rows with two date clauses, e.g. BETWEEN @StartDate AND @EndDate.
        /// </summary>
        /// <param name="pTableName">The table or Join query to use for Row Count</param>
        public static async Task<int> CountRows(string pTableName, DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pParameter1Name, string pParameter2Name, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = DB == null;

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler(@"");
                }

                string vSQLStr = @"SELECT COUNT(*) FROM " + pTableName + (pTableName.ToUpper().Contains(@"NOLOCK") || pTableName.ToUpper().Contains(@"JOIN") ? @"" : @" WITH (NOLOCK) ") + pWhereStr;
                DB.CreateCommand(vSQLStr, pDBTran);
                DB.SetCommandTimeout(0);
                DB.AddParameter(
                    pParameter1Name,
                    DbType.DateTime,
                    pStartDate.Date,
                    ParameterDirection.Input);
                DB.AddParameter(
                    pParameter2Name,
                    DbType.DateTime,
                    pEndDate.Date,
                    ParameterDirection.Input);


                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetInt32(0);
                    }
                }
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return 0;
        }

        /// <summary>
        /// Count Rows with a single Date clause, e.g. = @CurrentDate
        /// </summary>
        /// <param name="pTableName">The table or Join query to use for Row Count</param>
        public static async Task<int> CountRows(string pTableName, DateTime pDate, string pWhereStr, string pParameterName, IDatabase DB = null, DbTransaction pDBTran = null)
        {

            bool doDispose = DB == null;

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler(@"");
                }

                string vSQLStr = @"SELECT COUNT(*) FROM " + pTableName + @" WITH (NOLOCK) " + pWhereStr;
                DB.CreateCommand(vSQLStr, pDBTran);
                DB.AddParameter(pParameterName, DbType.DateTime, pDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetInt32(0);
                    }
                }
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return 0;
        }

        public static string SQLString(string source, bool mayNull = true)
        {
            if (source == null)
            {
                if (!mayNull) return "'?'";
                return "NULL";
            }
            string temp = source.Trim();
            if (temp.Length <= 0)
            {
                if (!mayNull) return "'?'";
                return "NULL";
            }
            temp = temp.Replace("'", "’");
            temp = "'" + temp + "'";
            return temp;
        }

        public static string SQLSetIdStr(int id)
        {
            if ((id >= 0))
            {
                return id.ToString();
            }
            else
            {
                return "NULL";
            }
        }

        /// <summary>
        /// To get a DBReader field when the field still needs to be checked for the DBNull 
        /// </summary>
        /// <param name="pDBField">the double field from dbreader to set</param>
        public static double SQLGetDouble(object pDBField)
        {
            if (((pDBField != DBNull.Value) && (pDBField != null)))
            {
                return Convert.ToDouble(pDBField);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// To get a DBReader field when the field still needs to be checked for the DBNull 
        /// </summary>
        /// <param name="pDBField">the int field from dbreader to set</param>
        public static int SQLObjectGetId(object pDBField)
        {
            if (((pDBField != DBNull.Value) && (pDBField != null)))
            {
                return Convert.ToInt32(pDBField);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// To get a DBReader field when the field still needs to be checked for the DBNull 
        /// </summary>
        /// <param name="pDBField">the int field from dbreader to set</param>
        public static int SQLGetObjectZeroId(object pDBField)
        {
            if (((pDBField != DBNull.Value) && (pDBField != null)))
            {
                return Convert.ToInt32(pDBField);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// To get a DBReader field when the field still needs to be checked for the DBNull 
        /// </summary>
        /// <param name="pDBField">the decimal field from dbreader to set</param>
        public static decimal SQLObjectGetDecimal(object pDBField)
        {
            if (((pDBField != DBNull.Value) && (pDBField != null)))
            {
                return Convert.ToDecimal(pDBField);
            }
            else
            {
                return (decimal)0;
            }
        }

        /// <summary>
        /// To get a DBReader field when the field still needs to be checked for the DBNull 
        /// </summary>
        /// <param name="pDBField">the boolean field from dbreader to set</param>
        public static bool SQLGetObjectBoolean(object pDBField)
        {
            if (((pDBField != DBNull.Value) && (pDBField != null)))
            {
                return Convert.ToBoolean(pDBField);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// To get a DBReader field when the field still needs to be checked for the DBNull 
        /// </summary>
        /// <param name="pDBField">the string field from dbreader to set</param>
        public static string SQLObjectGetString(object pDBField)
        {
            if (((pDBField != DBNull.Value) && (pDBField != null)))
            {
                return Convert.ToString(pDBField);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// To get a DBReader field when the field still needs to be checked for the DBNull 
        /// </summary>
        /// <param name="pDBField">the Datetime field from dbreader to set</param>
        public static DateTime SQLObjectGetDateTime(object pDBField)
        {
            DateTime vResult;
            if (((pDBField != DBNull.Value) && (pDBField != null)))
            {
                vResult = Convert.ToDateTime(pDBField);
            }
            else
            {
                vResult = SqlDateTime.MinValue.Value;
            }
            if (vResult < SqlDateTime.MinValue.Value)
                return SqlDateTime.MinValue.Value;

            return vResult;
        }

        /// <summary>
        /// To set a DB command parameter when setting Id to null if Id is less than 0
        /// </summary>
        /// <param name="id">the old structure Id field to set</param>
        public static object SQLSetIdParm(int? id)
        {
            if (id == null || id < 0)
            {
                return DBNull.Value;
            }
            return id;
        }

        /// <summary>
        /// To set a DB command parameter when setting Id to null if Id is less than 0
        /// </summary>
        public static string SQLSetIDLongStr(long id)
        {
            if ((id >= 0))
            {
                return id.ToString();
            }
            else
            {
                return "NULL";
            }
        }

        /// <summary>
        /// To get an SQL expression that strips the time part from a date field
        /// </summary>
        public static string SQLSetDateNoTimeStr(string pDBField)
        {
            return "DATEADD(dd, DATEDIFF(dd, 0, " + pDBField + "), 0)";
        }

        public static string SQLNull()
        {
            return "NULL";
        }

        /// <summary>
        /// To set a DB command parameter when setting stringField to null if stringField is null, empty or whitespace
        /// </summary>
        public static object SQLStringPar(string pString, bool mayNull = true)
        {
            if (pString != null)
                pString = pString.Trim();

            if ((pString == null) || (pString.Length <= 0))
            {
                if (!mayNull) return "?";
                return DBNull.Value;
            }
            return pString.Trim().Replace("'", "’");

        }

        /// <summary>
        /// To set a DB command parameter when keeping Datetime within the SQL date range
        /// </summary>
        public static object SQLSetDateTimeParm(DateTime pDateTime)
        {
            if (pDateTime <= SqlDateTime.MinValue.Value)
                return SqlDateTime.MinValue.Value;
            if (pDateTime >= SqlDateTime.MaxValue.Value)
                return SqlDateTime.MaxValue.Value;
            return pDateTime;
        }

        /// <summary>
        /// To get a Dataset from pSQLstr usign pSharedDBName old method
        /// </summary>
        public async Task<DataSet> GetDataSet3(string pSQLstr, string pSharedDBName)
        {
            DataSet vDataSet = new DataSet();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(pSharedDBName))
            {
                DB.CreateCommand(pSQLstr, null);
                DB.SetCommandTimeout(0);
                (await DB.CreateAdapter()).Fill(vDataSet);
            }
            return vDataSet;
        }

        /// <summary>
        /// To call a Stored Procedure and return the number of rows affected
        /// </summary>
        /// <param name="pName">Stored Procedure name</param>
        public static async Task<int> SetDataSetStoredProcedure1(string pName)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(@""))
                {
                    DB.CreateCommand(pName, null);
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);
                    return await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.BugCheck, @"Error in DBUtils.SetDataSetStoredProcedure1: (" + pName + @")", ex);
                throw;
            }
        }

        /// <summary>
        /// To call a StoredProcedure and place result in the returned DataSet
        /// </summary>
        /// <param name="pName">Stored Procedure name</param>
        /// <param name="pParameters">Paramaters and their values to send to the StoredProcedure</param>
        public static async Task<DataSet> GetDataSetStoredProcedure2(string pName, List<DBParam> pParameters)
        {
            DataSet results = new DataSet();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(@""))
                {
                    DB.CreateCommand(pName, null);
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);
                    foreach (var item in pParameters)
                    {
                        DB.AddParameter(item.Name, item.DBType, item.Value);
                    }
                    using (DbDataAdapter adapter = await DB.CreateAdapter())
                    {
                        adapter.Fill(results);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"Error getting Stored Procedure 2: " + ex.ToString());
            }
            return results;
        }

        /// <summary>
        /// To get the first Table in a Dataset
        /// </summary>
        public static async Task<DataTable> GetDataSetTable(DataSet pDataSet)
        {
            if (pDataSet == null)
                return new DataTable();
            if (pDataSet.Tables.Count <= 0)
                return new DataTable();
            return pDataSet.Tables[0];
        }
    }
}
