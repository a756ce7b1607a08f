/*
 * Reads and writes the activity log held in the SdActivities table. The two query methods build a
 * SELECT text from whichever filters are set, bind parameters in the same branch order, and map
 * each row into a view object, looking up the user's name for each row. Every write goes through
 * the private addActivity, which the public AddActivity overloads and AddGroupActivity call. It
 * either uses a caller's database handle and transaction or opens and disposes its own.
 * LoadCategories, ActivitiesLoadWeb and activityCatToName supply the category list, the in-memory
 * filtering and the display names, and they share the convention that -1 means all categories.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using static Logging.CustomLogger;

namespace BelraBex
{
    public class SdlActivityLog
    {
        /// <summary>
        /// Returns log rows for one reservation tag, for one table's change entries, or for a date
        /// range. These can be narrowed by the optional category, user and agent filters; an
        /// optional ID of 0 or below leaves that filter off. Any exception is wrapped in a single
        /// exception with the original as its inner exception.
        /// </summary>
        public static async Task<List<ActivityDetails>> GetActivities(DateTime pStart, DateTime pEnd, Int32 pResID, String pTableName,
                                                                bool pSearchDates, Int32 pSelectedCategory = -1, Int32 pUserID = -1, Int32 pAgentID = -1, Boolean pAgentLogs = false)
        {
            List<ActivityDetails> details = new List<ActivityDetails>();
            try
            {
                //this need to be as dynamic as possible
                string cmd = "SELECT UserID, Description, ActionDate, Category, Tag, AgentID FROM SdActivities WITH (NOLOCK) ";

                // This if/else chain opens exactly one WHERE clause, so every later filter can
                // start with AND. With a reservation ID, a row must carry that ID as Tag and be in
                // category 1 or 7, both bound below. Dates apply only when pSearchDates is set.
                if (pResID > 0)
                {
                    cmd += " WHERE ((Category=@Category OR Category=@CategoryConf) AND Tag=@ResID)";
                    if (pSearchDates)
                    {
                        cmd += " AND (ActionDate >= @Start AND ActionDate <= @End)";
                    }
                }
                else if (!string.IsNullOrEmpty(pTableName))
                {
                    // Matches change entries that mention the table name. The name is bound below
                    // as two patterns so that both the "Table : X" and "Table: X" spellings match;
                    // for pTableName Rooms the patterns are %Table : Rooms% and %Table: Rooms%.
                    cmd += " WHERE (Description LIKE @TableName1 OR Description LIKE @TableName2 AND Category=@Category)";
                    if (pSearchDates)
                    {
                        cmd += " AND (ActionDate >= @Start AND ActionDate <= @End)";
                    }
                }
                else
                {
                    // When neither a reservation nor a table is given, the date range is always
                    // applied, whatever pSearchDates says.
                    cmd += " WHERE (ActionDate >= @Start AND ActionDate <= @End)";
                }
                if (pSelectedCategory > 0)
                {
                    cmd += " AND Category = " + pSelectedCategory.ToString();
                }
                if (pUserID > 0)
                {
                    cmd += " AND UserID = " + pUserID.ToString();
                }
                if (pAgentID > 0)
                {
                    cmd += " AND AgentID = " + pAgentID.ToString();
                }

                if (pAgentLogs)
                {
                    // Agent logs keep only descriptions that contain at least one of these
                    // keywords.
                    cmd += " AND (Description LIKE '%Arrival%'";
                    cmd += " OR Description LIKE '%Depart%'";
                    cmd += " OR Description LIKE '%rate%'";
                    cmd += " OR Description LIKE '%room%'";
                    cmd += " OR Description LIKE '%guest%'";
                    cmd += ")";
                }

                cmd += " ORDER BY UserID,AgentID,ActionDate,Category,Tag DESC";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(cmd, null);
                    // Parameters are added in the same branch order as the WHERE text above, so
                    // the names bound here match the placeholders that branch wrote.
                    if (pResID > 0)
                    {
                        DB.AddParameter("@Category", DbType.Int32, 1, ParameterDirection.Input);
                        DB.AddParameter("@CategoryConf", DbType.Int32, 7, ParameterDirection.Input);
                        DB.AddParameter("@ResID", DbType.Int32, pResID, ParameterDirection.Input);
                    }
                    else if (!string.IsNullOrEmpty(pTableName))
                    {
                        DB.AddParameter("@Category", DbType.Int32, 6, ParameterDirection.Input);
                        DB.AddParameter("@TableName1", DbType.String, "%Table : " + pTableName + "%", ParameterDirection.Input);
                        DB.AddParameter("@TableName2", DbType.String, "%Table: " + pTableName + "%", ParameterDirection.Input);
                    }
                    // @Start and @End are bound on every path, even when the text does not use
                    // them. The range is widened to whole days: the start is cut back to midnight,
                    // and the end becomes one millisecond before the next midnight, so an end at
                    // 14:30 becomes 23:59:59.999 of that same day.
                    DB.AddParameter("@Start", DbType.DateTime, pStart.Date, ParameterDirection.Input);
                    DB.AddParameter("@End", DbType.DateTime, pEnd.Date.AddDays(1).AddMilliseconds(-1), ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ActivityDetails log = new ActivityDetails();

                            // Column ordinals 0 to 5 follow the order of the SELECT list, so
                            // adding or reordering columns there means changing these indexes too.
                            Int32 iOut = await DB.SQLGetId(SQLdta, 0);
                            log.UserID = iOut;
                            // The user name comes from a separate lookup for every row, not from a
                            // join in the query.
                            log.UserName = SdlUser.GetUserFirstLastName(log.UserID);
                            String SQLout = await DB.SQLGetString(SQLdta, 1);
                            log.Description = SQLout;

                            DateTime dOut = await DB.SQLGetDateTime(SQLdta, 2);
                            log.ActionDate = dOut;

                            iOut = await DB.SQLGetId(SQLdta, 3);
                            log.Category = iOut;

                            iOut = await DB.SQLGetId(SQLdta, 4);
                            log.Tag = iOut;

                            iOut = await DB.SQLGetId(SQLdta, 5);
                            log.AgentID = iOut;

                            details.Add(log);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load activity details", ex);
            }
            return details;
        }

        /// <summary>
        /// Works like GetActivities, but reads from the table name that SdlCache.GetSharedTableName
        /// returns for SdActivities. It has no agent filter or agent column, and it adds a display
        /// category name to every row. pOnReservation limits results to the Reservation and
        /// AutomatedCorrespondence categories.
        /// </summary>
        public static async Task<List<ActivityDatatableView>> GetActivitiesWithCategories(DateTime pStart, DateTime pEnd, Int32 pResID, String pTableName,
                                                                                    Boolean pSearchDates, Int32 pSelectedCategory, Int32 pUserID, 
                                                                                    Boolean pOnReservation = false)
        {
         
            List<ActivityDatatableView> activitiesWithNames = new List<ActivityDatatableView>();
            try
            {               
                string cmd = "SELECT UserID, Description, ActionDate, Category, Tag FROM " + SdlCache.GetSharedTableName("SdActivities") + " WITH (NOLOCK) ";

                if (pResID > 0)
                {
                    // Here a reservation ID filters on Tag alone, with no category condition in
                    // the text.
                    cmd += " WHERE (Tag=@ResID)";
                    if (pSearchDates)
                    {
                        cmd += " AND (ActionDate >= @Start AND ActionDate <= @End)";
                    }
                }
                else if (!string.IsNullOrEmpty(pTableName))
                {
                    cmd += " WHERE (Description LIKE @TableName1 OR Description LIKE @TableName2 AND Category=@Category)";
                    if (pSearchDates)
                    {
                        cmd += " AND (ActionDate >= @Start AND ActionDate <= @End)";
                    }
                }
                else
                {
                    cmd += " WHERE (ActionDate >= @Start AND ActionDate <= @End)";
                }
                if (pSelectedCategory > 0)
                {
                    cmd += " AND Category = " + pSelectedCategory.ToString();
                }
                // When pSelectedCategory is also set, both conditions must hold, so a selected
                // category other than these two returns no rows.
                if (pOnReservation)
                {
                    cmd += " AND (Category = " + ((Int32)ActivityCategory.Reservation).ToString()
                        + " OR Category = " + ((Int32)ActivityCategory.AutomatedCorrespondence).ToString()
                        + ")";

                }
                if (pUserID > 0)
                {
                    cmd += " AND UserID = " + pUserID.ToString();
                }
                cmd += " ORDER BY UserID,ActionDate,Category,Tag DESC";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(cmd, null);
                    if (pResID > 0)
                    {
                        DB.AddParameter("@Category", DbType.Int32, 1, ParameterDirection.Input);
                        DB.AddParameter("@CategoryConf", DbType.Int32, 7, ParameterDirection.Input);
                        DB.AddParameter("@ResID", DbType.Int32, pResID, ParameterDirection.Input);
                    }
                    else if (!string.IsNullOrEmpty(pTableName))
                    {
                        DB.AddParameter("@Category", DbType.Int32, 6, ParameterDirection.Input);
                        DB.AddParameter("@TableName1", DbType.String, "%Table : " + pTableName + "%", ParameterDirection.Input);
                        DB.AddParameter("@TableName2", DbType.String, "%Table: " + pTableName + "%", ParameterDirection.Input);
                    }
                    DB.AddParameter("@Start", DbType.DateTime, pStart.Date, ParameterDirection.Input);
                    DB.AddParameter("@End", DbType.DateTime, pEnd.Date.AddDays(1).AddMilliseconds(-1), ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ActivityDatatableView activityLog = new ActivityDatatableView();

                            // Ordinals 0 to 4 follow this method's five-column SELECT list.
                            Int32 iOut = await DB.SQLGetId(SQLdta, 0);
                            activityLog.UserID = iOut;
                            activityLog.UserName = SdlUser.GetUserFirstLastName(activityLog.UserID);
                            String SQLout = await DB.SQLGetString(SQLdta, 1);
                            activityLog.Description = SQLout;

                            DateTime dOut = await DB.SQLGetDateTime(SQLdta, 2);
                            activityLog.ActionDate = dOut;

                            iOut = await DB.SQLGetId(SQLdta, 3);
                            activityLog.Category = iOut;

                            iOut = await DB.SQLGetId(SQLdta, 4);
                            activityLog.Tag = iOut;

                            // An unknown category value gives an empty CategoryName rather than an
                            // error.
                            activityLog.CategoryName = activityCatToName(activityLog.Category);

                            activitiesWithNames.Add(activityLog);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in SdlActivityLog.GetActivitiesWithCategories(...)", ex);
            }

            return activitiesWithNames;
        }

        /// <summary>
        /// Writes one log entry and lets addActivity open and dispose its own database handle.
        /// </summary>
        public static async Task AddActivity(string pDescription, ActivityCategory pCategory, Int32 pTag, Int32 pUserID)
        {
            await addActivity(pDescription, pCategory, pTag, pUserID);
        }

        /// <summary>
        /// Passes the caller's handle and optional transaction on to addActivity, which hands the
        /// transaction to CreateCommand and leaves the handle open for the caller to dispose.
        /// </summary>
        public static async Task AddActivity(string pDescription, ActivityCategory pCategory, Int32 pTag, Int32 pUserID,
                                            IDatabase DB, DbTransaction pDBTran = null)
        {
            await addActivity(pDescription, pCategory, pTag, pUserID, DB, pDBTran);
        }

        /// <summary>
        /// pTag is treated as the group identifier. One entry is written for each reservation ID
        /// returned for it, each tagged with that reservation's ID and each on its own handle. A
        /// null list writes nothing.
        /// </summary>
        public static async Task AddGroupActivity(string pDescription, ActivityCategory pCategory, Int32 pTag, Int32 pUserID)
        {
            List<int> resIDs = await SdhGroupReservation.GetGroupResIDs(pTag);
            if (resIDs != null)
            {
                foreach (Int32 resId in resIDs)
                {
                    await addActivity(pDescription, pCategory, resId, pUserID);
                }
            }
        }

        /// <summary>
        /// Builds the INSERT with the IDs, category and tag placed inline as text and the
        /// description passed through Tables.SQLString. Only the action date is bound as a
        /// parameter.
        /// </summary>
        private static async Task addActivity(string pDescription, ActivityCategory pCategory, Int32 pTag, Int32 pUserID,
                                            IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Ownership is decided first: the handle is opened and disposed here only when the
            // caller passed none.
            Boolean doDispose = DB == null;
            if (pUserID <= 0)
            {
                //system activity does nothing
                return;
            }
            // Because the user check above comes first, entries for user IDs of 0 or below never
            // request an ActivityID from SdlSequence.
            Int32 iActivityID = await SdlSequence.GetNextValue("SdActivities");
            String activityID = DBUtils.SQLSetIdStr(iActivityID);
            String userID = DBUtils.SQLSetIdStr(pUserID);
            String cmd;
            String description = await Tables.SQLString("SdActivities", "Description", pDescription, false);
            cmd = "INSERT INTO SdActivities (ActivityID,UserID,Description,ActionDate,Category,Tag) VALUES("
                    + activityID + "," + userID + "," + description + ",@ActionDate," + DBUtils.SQLSetIdStr((Int32)pCategory) + "," + DBUtils.SQLSetIdStr(pTag) + ")";

            // The command text is complete before the handle is opened, so a failure while
            // building it leaves nothing to dispose.
            if (doDispose)
            {
                DB = DatabaseHandler.GetDatabaseHandler("");
            }
            try
            {
                DB.CreateCommand(cmd, pDBTran);
                DB.SetCommandTimeout(0);
                // ActionDate is stamped from Methods.GetCurrentDate at write time, and no overload
                // lets a caller supply its own.
                DB.AddParameter("@ActionDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                await DB.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // A failure is logged against the active venue and then rethrown wrapped, so
                // callers still receive the error.
                CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw new Exception("Could not save activity details in class SdlActivityLog", ex);
            }
            finally
            {
                // Only a handle opened in this method is disposed; a caller's handle stays open.
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the category filter list. An All entry with ID -1 comes first, which
        /// ActivitiesLoadWeb and the query methods both treat as no category filter, followed by
        /// the categories in a fixed order.
        /// </summary>
        public static List<Categories> LoadCategories(ShAppTypes pCurrentApp)
        {
            List<Categories> categories = new List<Categories>();
            try
            {
                categories.Add(new Categories { CategoryID = -1, CategoryName = "All" });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.POS, CategoryName = activityCatToName((int)ActivityCategory.POS) });
                // For the Hospitality app type, the Conference and Reservation entries are left
                // out.
                if (pCurrentApp != ShAppTypes.Hospitality)
                {
                    categories.Add(new Categories { CategoryID = (int)ActivityCategory.ReservationConfirm, CategoryName = activityCatToName((int)ActivityCategory.ReservationConfirm) });
                    categories.Add(new Categories { CategoryID = (int)ActivityCategory.Reservation, CategoryName = activityCatToName((int)ActivityCategory.Reservation) });
                }
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.System, CategoryName = activityCatToName((int)ActivityCategory.System) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.Transaction, CategoryName = activityCatToName((int)ActivityCategory.Transaction) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.Contact, CategoryName = activityCatToName((int)ActivityCategory.Contact) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.Invoice, CategoryName = activityCatToName((int)ActivityCategory.Invoice) });
               categories.Add(new Categories { CategoryID = (int)ActivityCategory.StockMaster, CategoryName = activityCatToName((int)ActivityCategory.StockMaster) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.Rates, CategoryName = activityCatToName((int)ActivityCategory.Rates) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.Accounts, CategoryName = activityCatToName((int)ActivityCategory.Accounts) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.Reviews, CategoryName = activityCatToName((int)ActivityCategory.Reviews) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.Housekeeping, CategoryName = activityCatToName((int)ActivityCategory.Housekeeping) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.AutomatedCorrespondence, CategoryName = activityCatToName((int)ActivityCategory.AutomatedCorrespondence) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.SdhCustomDocs, CategoryName = activityCatToName((int)ActivityCategory.SdhCustomDocs) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.Products, CategoryName = activityCatToName((int)ActivityCategory.Products) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.AutomatedReports, CategoryName = activityCatToName((int)ActivityCategory.AutomatedReports) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.SMS, CategoryName = activityCatToName((int)ActivityCategory.SMS) });
                categories.Add(new Categories { CategoryID = (int)ActivityCategory.AutoPayments, CategoryName = activityCatToName((int)ActivityCategory.AutoPayments) });            
                
                return categories;
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not load Catagories", Ex);
            }
        }

        /// <summary>
        /// Filters an already loaded list in memory. A pUserID of 0 or below, or a pCategoryID
        /// below 0, switches off that filter. For example, pCategoryID -1 with pUserID 5 keeps
        /// every category logged by user 5, while pCategoryID 0 is a real filter that keeps only
        /// category 0 rows.
        /// </summary>
        public static List<ActivityDatatableView> ActivitiesLoadWeb(List<ActivityDetails> pActivities, int pCategoryID, int pUserID)
        {
            try
            {
                List<ActivityDatatableView> activities = new List<ActivityDatatableView>();
                foreach (var res in pActivities)
                    if (res.UserID == pUserID || pUserID <= 0)
                        if (res.Category == pCategoryID || pCategoryID < 0)
                        {
                            ActivityDatatableView item = new ActivityDatatableView();
                            item.UserName = res.UserName;
                            item.ActionDate = res.ActionDate;
                            item.Tag = res.Tag <= 0 ? "" : res.Tag.ToString();
                            item.CategoryName = activityCatToName(res.Category);
                            item.Description = res.Description;
                            item.Category = res.Category;
                            item.Tag = (int)res.Tag;
                            activities.Add(item);
                        }
                return activities;
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not load list", Ex);
            }
        }

        /// <summary>
        /// Maps a category value to its display label. ReservationConfirm shows as Conference and
        /// StockMaster as Stock, and any value without a case, including -1, returns an empty
        /// string.
        /// </summary>
        public static string activityCatToName(int activityCat)
        {
            switch (activityCat)
            {
                case (Int32)ActivityCategory.Reservation: return "Reservation";
                case (Int32)ActivityCategory.System: return "System";
                case (Int32)ActivityCategory.Transaction: return "Transaction";
                case (Int32)ActivityCategory.Contact: return "Contact";
                case (Int32)ActivityCategory.Invoice: return "Invoice";
                case (Int32)ActivityCategory.POS: return "POS";
                case (Int32)ActivityCategory.ReservationConfirm: return "Conference";
                case (Int32)ActivityCategory.StockMaster: return "Stock";
                case (Int32)ActivityCategory.Rates: return "Rates";
                case (Int32)ActivityCategory.Accounts: return "Account";
                case (Int32)ActivityCategory.Reviews: return "Reviews";
                case (Int32)ActivityCategory.Housekeeping: return "Housekeeping";
                case (Int32)ActivityCategory.AutomatedCorrespondence: return "Automated Correspondence";
                case (Int32)ActivityCategory.SdhCustomDocs: return "Custom Documents";
                case (Int32)ActivityCategory.Products: return "Products";
                case (Int32)ActivityCategory.AutomatedReports: return "Automated Reports";
                case (Int32)ActivityCategory.SMS: return "SMS";
                case (Int32)ActivityCategory.AutoPayments: return "Auto Payments";
                default: return string.Empty;
            }
        }
    }
}
