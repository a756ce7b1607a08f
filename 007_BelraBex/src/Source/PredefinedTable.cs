/*
 * Writes rows of the [Pre-Defined Tables] table and reads them back into
 * SdlCache.PredefinedTables. Save chooses INSERT or UPDATE from the model's TableID and runs it on
 * a new database handler. It then calls LoadAll, so the cache is rebuilt from the table after
 * every write that does not throw. LoadAll maps each row into a PredefinedTableModel by column
 * position.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;
using DatabaseHandlers.DatabaseInterface;
using BelraBex;

namespace BelraBex
{
    public class PredefinedTable
    {
        /// <summary>
        /// A TableID of zero or less marks a new row, which gets an ID from the sequence named
        /// after the table and is inserted. A positive ID updates the row with that ID. The same
        /// model is returned with TableID and Saved filled in.
        /// </summary>
        public static async Task<PredefinedTableModel> Save(PredefinedTableModel pModel)
        {
            // Reset first, so a statement that affects no rows leaves Saved false.
            pModel.Saved = false;
            string sql;

            if (pModel.TableID <= 0)
            {
                pModel.TableID = await SdlSequence.GetNextValue("Pre-Defined Tables");

                sql = "INSERT INTO [Pre-Defined Tables] ( TableID," +
                                                          "Name," +
                                                          "IsActive) " +
                       "VALUES (" + DBUtils.SQLSetIdStr(pModel.TableID) +
                       "," + DBUtils.SQLString(pModel.Name, false) +
                       "," + SQLBoolean(pModel.IsActive) +
                       ")";
            }
            else
            {
                sql = "UPDATE [Pre-Defined Tables] " +
                       "SET TableID=" + DBUtils.SQLSetIdStr(pModel.TableID) +
                       ",Name=" + DBUtils.SQLString(pModel.Name, false) +
                       ",IsActive=" + SQLBoolean(pModel.IsActive) +
                       " WHERE TableID=" + pModel.TableID;
            }

            using (IDatabase DB = GetDatabaseHandler(""))
            {

                try
                {
                    DB.CreateCommand(sql);
                    // Saved is true when at least one row is affected.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }
                catch (Exception sqlex)
                {
                    throw new Exception("Error saving Table" + sqlex);
                }
            }

            // The cache is rebuilt even when no row was affected. A thrown save error skips the
            // reload.
            SdlCache.PredefinedTables = await LoadAll();
            return pModel;
        }
        public static async Task<List<PredefinedTableModel>> LoadAll()
        {
            List<PredefinedTableModel> predefinedTables = new List<PredefinedTableModel>();

            try
            {
                string sql = "SELECT TableID,Name,IsActive" +
                             " FROM [Pre-Defined Tables]";

                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Columns are read by position, so the order TableID, Name, IsActive
                            // in the SELECT above must stay in step with indexes 0 to 2.
                            predefinedTables.Add(new PredefinedTableModel
                            {
                                TableID = await DB.SQLGetId(SQLdta, 0),
                                Name = await DB.SQLGetString(SQLdta, 1),
                                IsActive = Convert.ToBoolean(SQLdta[2])
                            });
                        }
                    }
                }
            }
            catch (Exception sqlex)
            {
                // Any failure, including opening the handler, is wrapped with the original as the
                // inner exception, and no partial list is returned.
                throw new Exception("Could not load the Tables!", sqlex);
            }

            return predefinedTables;
        }
    }
}
