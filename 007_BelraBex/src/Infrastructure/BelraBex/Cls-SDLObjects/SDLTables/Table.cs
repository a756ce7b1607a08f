/*
 * Loads a table's column metadata from INFORMATION_SCHEMA into a TableModel, which the Tables
 * class caches and uses for column lengths and ID-column scans. ReadColumns is the columns-only
 * entry point. ReadTable can also fill the model's dates and name from the first row.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;

namespace BelraBex
{
    public class Table
    {
        public static async Task<TableModel> ReadColumns(TableModel pModel, string pTableName)
        {
            return await ReadTable(pModel, pTableName, true);
        }

        /// <summary>
        /// Replaces pModel.Columns with a new list before querying. On failure the model is left
        /// with an empty list, so the next TableColumns call queries again. The table name goes
        /// into the query lowercased, and rows come back ordered by column position.
        /// </summary>
        public static async Task<TableModel> ReadTable(TableModel pModel, string pTableName, bool pColumnsOnly)
        {
            pModel.Columns = new List<ColumnModel>();
            string LCommand;
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // @CurrentDate is selected twice so that fields 0 and 1 carry the creation and
                    // modification dates. MaxLength is cast to INT and sits at field 6.
                    LCommand = "SELECT @CurrentDate,@CurrentDate,DTable.TABLE_NAME AS TableName,DTColumn.ordinal_position AS ColumnID,DTColumn.column_name AS ColumnName,DTColumn.DATA_TYPE AS DataType,CAST(DTColumn.character_maximum_length AS INT) AS MaxLength FROM INFORMATION_SCHEMA.TABLES DTable WITH (NOLOCK) INNER JOIN INFORMATION_SCHEMA.COLUMNS DTColumn WITH (NOLOCK) ON DTable.TABLE_NAME = DTColumn.TABLE_NAME WHERE DTable.table_name != 'dtproperties' AND DTable.TABLE_NAME = " + DBUtils.SQLString(pTableName.ToLower(), false) + " ORDER BY ColumnID";
                    DB.CreateCommand(LCommand);
                    DB.AddParameter("@CurrentDate", System.Data.DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        bool first = true;
                        while (await SQLdta.ReadAsync())
                        { // For each column
                            // Taken only when pColumnsOnly is false; ReadColumns never takes this
                            // branch.
                            if (first && !pColumnsOnly)
                            {
                                pModel.CreatedDate = await DB.SQLGetDateTime(SQLdta, 0);
                                pModel.ModifiedDate = await DB.SQLGetDateTime(SQLdta, 1);
                                pModel.Name = (string)SQLdta.GetString(2);
                            };
                            ColumnModel col = new ColumnModel()
                            {
                                ColumnID = await DB.SQLGetId(SQLdta, 3),
                                Name = (string)SQLdta.GetString(4).ToUpper(),
                                DataType = (string)SQLdta.GetString(5),
                                Length = await DB.SQLGetId(SQLdta, 6)
                            };
                            // Halves Length when the data type text equals the name of
                            // DbType.String, compared case-insensitively.
                            if (col.DataType.ToLower() == System.Data.DbType.String.ToString().ToLower() || col.DataType.ToLower() == System.Data.DbType.String.ToString().ToLower())
                            {
                                col.Length = (int)col.Length / 2;
                            }
                            // Key type and nullability are not read from the schema: every column
                            // is stored as a nullable non-key.
                            col.KeyType = KeyType.NON_KEY;
                            col.IsNullable = true;
                            pModel.Columns.Add(col);
                        };
                    }
                }
                return pModel;
            }
            catch (Exception ex)
            {
                // Logs against the active venue, then rethrows with the current date in the
                // message.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", ex, false, LordaliaLogCategory.BACKOFFICE);
                throw new Exception("Could not load tables: " + Methods.GetCurrentDate(), ex);
            }
        }
    }
}
