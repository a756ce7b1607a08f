/*
 * Runs SQL text or stored procedures through a database handler and returns the filled DataSet,
 * filters cached product types into TypeStruct lists for report selection, and stores finished
 * report bytes as a timestamped .xlsx file followed by a reminder note. The query helpers share
 * one sequence: get a handler, create the command, set the timeout, add each DBParam in list
 * order, then fill a new DataSet through the handler's adapter. SaveToFile names files
 * "name_dd-MM-yy-HH-mm-ss.xlsx", the pattern OnlineReports.GetOnlineReports splits on underscores
 * to recover the display name and creation date.
 */
namespace TorteBex
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    using global::ClosedXML.Excel;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;
    using BelraBex;
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;

    #endregion

    public partial class HelperClass
    {
        #region Public Static Methods

        /// <summary>
        /// Never returns null: a null DataSet or one with no tables yields a new empty DataTable,
        /// otherwise only the first table is returned and any further tables are ignored.
        /// </summary>
        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            if (pDataSet == null)
                return new DataTable();
            if (pDataSet.Tables.Count <= 0)
                return new DataTable();
            return pDataSet.Tables[0];
        }

        public static async Task<DataSet> GetDataSet2(string pSQLstr, List<DBParam> pParameters)
        {
            DataSet _result = new DataSet();
            // Any exception from connecting, adding parameters or filling is swallowed here, so
            // callers get a DataSet back instead of an exception and cannot tell a failed query
            // from an empty result.
            try
            {
                using (IDatabase _PAS = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    _PAS.CreateCommand(pSQLstr);
                    _PAS.SetCommandTimeout(0);
                    foreach (DBParam _var in pParameters)
                    {
                        _PAS.AddParameter(_var.Name, _var.DBType, _var.Value);
                    }

                    using (var adapter = await _PAS.CreateAdapter())
                    {
                        using (_result = new DataSet())
                        {
                            adapter.Fill(_result);
                        }
                    }
                }
            }
            catch
            {

            }
            

            return _result;
        }

        public static async Task<DataSet> GetDataSet1(string pSQLstr, string pSharedDBName)
        {
            
            // Unlike GetDataSet2, the handler is chosen by pSharedDBName, no parameters are added
            // and exceptions reach the caller.
            using (IDatabase _PAS = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(pSharedDBName))
            {
                _PAS.CreateCommand(pSQLstr);
                _PAS.SetCommandTimeout(0);
                using (var adapter = await _PAS.CreateAdapter())
                {
                    using (DataSet _result = new DataSet())
                    {
                        adapter.Fill(_result);
                        return _result;
                    }
                }
            }
        }

        public static async Task<DataSet> GetDataSetWithParameters(string pSQLstr, List<DBParam> pParameters)
        {
            
            // Same steps as GetDataSet2, but exceptions are not caught and propagate to the
            // awaiting caller.
            using (IDatabase _PAS = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
            {
                _PAS.CreateCommand(pSQLstr);
                _PAS.SetCommandTimeout(0);
                foreach (DBParam _var in pParameters)
                {
                    _PAS.AddParameter(_var.Name, pType: _var.DBType, pValue: _var.Value);
                }

                using (var adapter = await _PAS.CreateAdapter())
                {
                    using (DataSet _result = new DataSet())
                    {
                        adapter.Fill(_result);
                        return _result;
                    }
                }
            }
        }

        public static async Task<DataSet> GetDataSetStoredProcedure2(string pName, List<DBParam> pParameters)
        {
            // pName is the procedure name, not SQL text; the command type is switched to
            // StoredProcedure before parameters are added and before the adapter is created.
            using (IDatabase _PAS = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
            {
                _PAS.CreateCommand(pName);
                _PAS.SetCommandTimeout(0);
                _PAS.SetCommandType(CommandType.StoredProcedure);
                foreach (DBParam _var in pParameters)
                {
                    _PAS.AddParameter(_var.Name, _var.DBType, _var.Value);
                }

                using (var adapter = await _PAS.CreateAdapter())
                {
                    using (DataSet _result = new DataSet())
                    {
                        adapter.Fill(_result);
                        return _result;
                    }
                }
            }
        }
        #endregion

        #region Private Static Methods

        public static List<TypeStruct> LoadReportProductTypes(bool pIncludeConf)
        {
            List<TypeStruct> _returnValue = new List<TypeStruct>();

            SdlCache.ProductTypes = null;

            if (SdlCache.ProductTypes != null)
            {
                foreach (SdhProductTypeModel _var in SdlCache.ProductTypes)
                {
                    // Active room types are always kept; conference types are kept only when
                    // pIncludeConf is true, and all other types are dropped.
                    if (_var.ProductTypeType == ProductTypeTypes.RoomType
                        || (_var.ProductTypeType == ProductTypeTypes.ConferenceType && pIncludeConf == true))
                    {
                        if (_var.IsActive == true)
                        {
                            // TypeName joins name and description with " - ", and the ghost and
                            // 24-hour flags are carried over for callers that filter further.
                            _returnValue.Add(
                                new TypeStruct
                                {
                                    TypeID = _var.ProductTypeID,
                                    TypeName = _var.Name + " - " + _var.Description,
                                    IsGhostRoom = _var.IsGhostRoom,
                                    Is24HourRoom = _var.Is24Hours
                                });
                        }
                    }
                }
            }

            return _returnValue;
        }

        public static List<TypeStruct> GetIncomeCompReportRoomTypes(bool pInclGhostRooms, bool pInclHourlyRooms)
        {
            List<TypeStruct> _returnValue = new List<TypeStruct>();

            SdlCache.ProductTypes = null;

            if (SdlCache.ProductTypes != null)
            {
                foreach (SdhProductTypeModel _var in SdlCache.ProductTypes)
                {
                    // Meal types and inactive types are excluded before the room and conference
                    // checks.
                    if (_var.IsActive == true && _var.ProductTypeType != ProductTypeTypes.MealType)
                    {
                        if (_var.ProductTypeType == ProductTypeTypes.RoomType)
                        {
                            // A room that is not 24-hour counts as hourly, so it is skipped when
                            // pInclHourlyRooms is false; for example, with pInclGhostRooms false
                            // and pInclHourlyRooms true, an active 24-hour ghost room is skipped,
                            // while a non-ghost hourly room is kept.
                            if ((!pInclGhostRooms && _var.IsGhostRoom) || (!pInclHourlyRooms && !_var.Is24Hours))
                            {
                                continue;
                            }

                            _returnValue.Add(new TypeStruct { TypeID = _var.ProductTypeID, TypeName = _var.Name + " - " + _var.Description });
                        }

                        // Conference types are added regardless of both flags, and unlike
                        // LoadReportProductTypes the ghost and 24-hour flags are not copied here.
                        if (_var.ProductTypeType == ProductTypeTypes.ConferenceType)
                        {
                            _returnValue.Add(new TypeStruct { TypeID = _var.ProductTypeID, TypeName = _var.Name + " - " + _var.Description });
                        }
                    }
                }
            }

            return _returnValue;
        }

        public static async Task<bool> SaveToFile(byte[] bytesToSave, string pReportName, int pActiveUserID)
        {
            // The folder sits next to the executing assembly, the same location OnlineReports
            // reads from, so files written here appear in its list.
            string _path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), OnlineReports.OnlineReportFolder));
            // pReportName should contain no underscore, because GetOnlineReports takes the first
            // underscore-separated part as the display name and the second as the date.
            string _res = string.Join("_", pReportName, Methods.GetCurrentDate().ToString("dd-MM-yy-HH-mm-ss"));
            _res += ".xlsx";

            using (MemoryStream _us = new MemoryStream(bytesToSave))
            {
                // The bytes are loaded as a workbook and saved again rather than written directly,
                // so they must be a valid workbook; otherwise this throws and no reminder note is
                // created.
                using (XLWorkbook _tt = new XLWorkbook(_us))
                {
                    _tt.SaveAs(_path + "/" + _res);
                }
            }

            // The note is saved only after the file is written; any failure throws instead of
            // returning false.
            await createReminderNote(_res, pActiveUserID);
            return true;
        }

        public static bool IsLastDayOfMonth(DateTime date)
        {
            // Compares the day with the month's length, so February 29 of a leap year is true and
            // February 28 of that year is false.
            return date.Day == DateTime.DaysInMonth(date.Year, date.Month);
        }

        public static string ToTransactionCondition(string pWhere)
        {
            // Expects a clause starting with WHERE after trimming and drops its first five
            // characters unchecked, then rewrites the table prefix to the alias t; " WHERE
            // SdTransactions.Amount > 0" becomes " t.Amount > 0". Input shorter than five
            // characters after trimming throws.
            return pWhere.Trim().Substring("WHERE".Length).
                Replace("SdTransactions.", "t.");
        }

        private static async Task createReminderNote(string pFilename, int pActiveUserID)
        {
            // The note is assigned to and saved by pActiveUserID, is due at the current date, and
            // has its other ID fields set to -1.
            await SdlNote.Save(new SdlNoteModel() { AccountID = -1, Complete = false, ContactID = -1, CreatedByName = null, Description = pFilename + " is completed and in the Online Reports folder.", DueDate = Methods.GetCurrentDate(), EmployeeGroupID = -1, EmployeeGroupName = null, EntityText = "", FirstEmployeeCompletes = false, FirstName = "", IsReminded = false, LastName = "", MasterNoteID = -1, NoteEntityID = -1, NoteID = -1, QuoteID = -1, ReservationID = -1, Saved = false, UserCreatedID = -1, UserID = pActiveUserID }, pActiveUserID);
        }

        #endregion
    }
}
