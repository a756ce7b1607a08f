/*
 * Builds the data behind a dashboard: stock takes whose differences were never posted, products
 * without a cost price, revenue split by GL code or product category, employee task note counts
 * and lists, room type choices, and cash flow totals with chart colours. Most methods build a SQL
 * string, bind date parameters through a DatabaseHandler, read rows with the handler's SQLGet
 * helpers and map each row into a model list. Venue filtering comes from SdlCache.ActiveVenue, and
 * product, type and sub-category lookups come from SdlCache lists held in memory. Failures are
 * caught and rethrown wrapped in a new Exception carrying a short context message. The task
 * summary also logs the error first.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class Dashboard
    {
        /// <summary>
        /// Returns a boxed int count when pDoCount is true and a List of IncompleteStockTakes
        /// otherwise, so callers must cast the result to match the flag they passed.
        /// </summary>
        public static async Task<Object> GetIncompleteStockTakes(bool pDoCount, DateTime pDate)
        {
            int count = 0;
            // Picks completed schedules due on or before pDate that have a stock take line where
            // BalanceAvailable differs from UnitsRecorded and IsTransCreated is not true. ISNULL
            // turns "no differing line" into true, so schedules whose counts all matched are
            // dropped. This call sits outside the try, so its exceptions are not wrapped.
            DataTable dta = await StockTakeSchedule.LoadStockTakes(true, " AND IsCompleted=" + DatabaseHandler.SQLBoolean(true) + " AND ScheduledDateTime<=@Date" + " AND ISNULL((SELECT TOP 1 IsTransCreated FROM SdlStockTake WITH (NOLOCK) WHERE SdlStockTake.ScheduleID=SdlStockSchedule.ScheduleID" + " AND BalanceAvailable <> UnitsRecorded)," + DatabaseHandler.SQLBoolean(true) + ")<>" + DatabaseHandler.SQLBoolean(true), pDate);

            List<IncompleteStockTakes> stockTakes = new List<IncompleteStockTakes>();
            try
            {
                // The count branch runs inside the row loop, so with no loaded rows the count
                // query never runs and 0 is returned even when counting.
                foreach (DataRow row in dta.Rows)
                {
                    if (pDoCount)
                    {
                        // Repeats the same filter plus IsActive and returns a database count. The
                        // value is the same on every pass, so only the final assignment matters.
                        count = await DBUtils.CountRows("SdlStockSchedule", pDate, " WHERE IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND IsCompleted=" + DatabaseHandler.SQLBoolean(true) + " AND ScheduledDateTime<=@Date" + " AND ISNULL((SELECT TOP 1 IsTransCreated FROM SdlStockTake WITH (NOLOCK) WHERE SdlStockTake.ScheduleID=SdlStockSchedule.ScheduleID" + " AND BalanceAvailable <> UnitsRecorded)," + DatabaseHandler.SQLBoolean(true) + ")<>" + DatabaseHandler.SQLBoolean(true), "@Date");
                    }
                    else
                    {
                        // Reads columns by position, so this depends on LoadStockTakes returning
                        // storage area, scheduled date, list created date, list employee, take
                        // date and take employee in that order. A DBNull in a date column fails
                        // Convert.ToDateTime and is rethrown wrapped below.
                        IncompleteStockTakes fetch = new IncompleteStockTakes
                        {
                            StorageArea = Convert.ToString(row.ItemArray[0]),
                            ScheduledDate = Convert.ToDateTime(row.ItemArray[1]),
                            StockListCreatedDate = Convert.ToDateTime(row.ItemArray[2]),
                            StockListEmployee = Convert.ToString(row.ItemArray[3]),
                            StockTakeDate = Convert.ToDateTime(row.ItemArray[4]),
                            StockTakeEmployee = Convert.ToString(row.ItemArray[5])
                        };

                        stockTakes.Add(fetch);
                    }
                }
            }
            catch(Exception Ex){ throw new Exception(typeof(Dashboard) + " : Error getting Incomplete StockTakes...", Ex); }
            if (pDoCount) return count;

            return stockTakes;
        }

        /// <summary>
        /// Like the stock take method, returns a boxed count when pDoCount is set and a List of
        /// ProductsNoCostPrice otherwise.
        /// </summary>
        public static async Task<Object> GetProductsNoCostPrice(bool pDoCount, DateTime pStartDate)
        {
            List<ProductsNoCostPrice> productNoCostPrice = new List<ProductsNoCostPrice>();
            List<int> prodIDs;
            try
            {
                // The IDs come from the database, but names and categories come from SdlCache. A
                // product ID missing from the cache is left out of the list even though it is
                // included in the count.
                prodIDs = await SdhProduct.GetProductsNoCostPrice(pDoCount);
                if (pDoCount) return prodIDs.Count;

                var products = SdlCache.Products.Where(P => prodIDs.Contains(P.ProductID)).ToList();
                foreach (SdhProductModel prod in products)
                {
                    ProductsNoCostPrice pncp = new ProductsNoCostPrice();
                    pncp.ProductName = prod.Name;
                    pncp.ProductDescription = prod.Description;

                    // A missing or inactive product type leaves Category as an empty string.
                    SdhProductTypeModel cat = SdlCache.ProductTypes.FirstOrDefault(PT => PT.IsActive && PT.ProductTypeID == prod.ProductTypeID);
                    pncp.Category = cat == null ? "" : cat.Name;

                    SubCategoryModel subCat = SdlCache.SubCategories.FirstOrDefault(PT => PT.IsActive && PT.ProductTypeID == prod.SubCategoryID);
                    // With no matching active sub-category, the label becomes "< None >".
                    pncp.SubCategory = subCat == null ? "< None >" : subCat.Name;

                    productNoCostPrice.Add(pncp);
                }

            }
            catch (Exception Ex) { throw new Exception(typeof(Dashboard) + " : Error getting Products with Not CostPrice...", Ex); }

            return productNoCostPrice;
        }

        /// <summary>
        /// The unspecified bucket is always added first. With pTypeID GlCode or Categories the
        /// matching breakdown follows it. Any other value returns only the unspecified entries.
        /// </summary>
        public static async Task<List<ProjectedTypesModel>> GetProjectedTypes(int pTypeID, DateTime pStartDate, DateTime pEndDate, int pPeriodTypeID)
        {
            List<ProjectedTypesModel> glCodes = new List<ProjectedTypesModel>();

            glCodes.AddRange(await GetGlUnspecified(pStartDate, pEndDate));

            switch (pTypeID)
            {
                case (int)ProjectedTypeTypes.GlCode:
                    glCodes.AddRange(await GetGlCodes(pStartDate, pEndDate, pPeriodTypeID));
                    break;
                case (int)ProjectedTypeTypes.Categories:
                    glCodes.AddRange(await GetGlCategorys(pStartDate, pEndDate, pPeriodTypeID));
                    break;
                default:
                    return glCodes;
            }
            return glCodes;
        }

        /// <summary>
        /// Totals transactions per GL account for the active venue, giving amount excluding tax,
        /// tax and amount including tax. Cancelled transactions are skipped.
        /// </summary>
        public static async Task<List<ProjectedTypesModel>> GetGlCodes(DateTime pStartDate, DateTime pEndDate, int pPeriodTypeID)
        {
            List<ProjectedTypesModel> GLCodes = new List<ProjectedTypesModel>();
            try
            {
                // The LEFT JOIN is narrowed by the WHERE on G.GLAccount, so only transactions
                // whose product has a GL account row are counted.
                string sql = @"SELECT  G.GLAccount,
		                               SUM(T.Amount - Tax1) AS AmountExcl,
		                               SUM(T.Tax1) AS Tax1,
		                               SUM(T.Amount) AS Amount
                                  FROM SdTransactions AS T WITH (NOLOCK)
                             LEFT JOIN SdlGLCodes AS G WITH (NOLOCK) 
                                    ON G.ProductID=T.ProductID
	                              WHERE G.GLAccount IN (SELECT DISTINCT GLAccount 
                                                          FROM SdlGLCodes WITH (NOLOCK) 
                                                         WHERE ProductID IS NOT NULL AND GLAccount IS NOT NULL)
	                                AND T.Cancel_TransactionID IS NULL
                                    AND T.VenueID=" + SdlCache.ActiveVenue.VenueID;
                // Only the normal case uses a caller-supplied end. The other two cases compute the
                // end in SQL from @StartDate, which is why @EndDate is bound only for the normal
                // case. Any other period type adds no date filter at all.
                switch (pPeriodTypeID)
                {
                    case (int)FilterSelectionTypes.AccountsNormalTransaction:
                        sql += " AND DateEffective >= @StartDate AND DateEffective <= @EndDate";
                        break;
                    case (int)FilterSelectionTypes.AccountsPeriodTwoWeeks:
                        sql += " AND DateEffective >= @StartDate AND DateEffective <= DATEADD(MONTH,6,@StartDate)";
                        break;
                    case (int)FilterSelectionTypes.AccountsPeriodOneMonth:
                        sql += " AND DateEffective >= @StartDate AND DateEffective  <=  DATEADD(YEAR,1,@StartDate)";
                        break;
                }
                sql += " GROUP BY G.GLAccount ORDER BY G.GLAccount ASC";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    // .Date drops the time, so the window starts at midnight of the start day.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    if (pPeriodTypeID == (int)FilterSelectionTypes.AccountsNormalTransaction) DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                ProjectedTypesModel GLCode = new ProjectedTypesModel();
                                GLCode.GlCode = await DB.SQLGetString(SQLdta, 0);
                                GLCode.AmountExcl = await DB.SQLGetDecimal(SQLdta, 1);
                                GLCode.Tax = await DB.SQLGetDecimal(SQLdta, 2);
                                GLCode.AmountIncl = await DB.SQLGetDecimal(SQLdta, 3);

                                // Accounts whose sums net to zero are dropped. For example, a 100
                                // charge and a -100 refund on one account give AmountIncl 0, and
                                // that account is omitted.
                                if (GLCode.AmountIncl != 0) GLCodes.Add(GLCode);
                            }
                        }
                    }
                }

            }
            catch (Exception ex) { throw new Exception("GlCodes Error", ex); }
            return GLCodes;
        }

        /// <summary>
        /// Same period handling as GetGlCodes, but totals are grouped by product type name and the
        /// venue filter uses the GL code row's VenueID.
        /// </summary>
        public static async Task<List<ProjectedTypesModel>> GetGlCategorys(DateTime pStartDate, DateTime pEndDate, int pPeriodTypeID)
        {
            List<ProjectedTypesModel> GLCategorys = new List<ProjectedTypesModel>();
            try
            {
                string sql = "SELECT PT.Name, " +
                               "SUM(T.Amount - T.Tax1) AS AmountExcl, " +
                               "SUM(T.Tax1) AS Tax, " +
                               "SUM(T.Amount) AS AmountIncl " +
                        "FROM SdTransactions AS T WITH (NOLOCK) " +
                        "LEFT JOIN SdlGLCodes AS G WITH (NOLOCK) " +
                          "ON T.ProductID=G.ProductID " +
                        "LEFT JOIN SdlProducts AS P WITH (NOLOCK) " +
                          "ON G.ProductID=P.ProductID " +
                        "LEFT JOIN SdlProductTypes AS PT WITH (NOLOCK) " +
                          "ON P.ProductTypeID=PT.ProductTypeID " +
                        "WHERE T.ProductID IS NOT NULL " +
                          "AND G.GLAccount IS NOT NULL " +
                          "AND T.Cancel_TransactionID IS NULL " +
                          "AND G.VenueID=" + SdlCache.ActiveVenue.VenueID;

                switch (pPeriodTypeID)
                {
                    case (int)FilterSelectionTypes.AccountsNormalTransaction:
                        sql += " AND DateEffective >= @StartDate AND DateEffective <= @EndDate";
                        break;
                    case (int)FilterSelectionTypes.AccountsPeriodTwoWeeks:
                        sql += " AND DateEffective >= @StartDate AND DateEffective <= DATEADD(MONTH,6,@StartDate)";
                        break;
                    case (int)FilterSelectionTypes.AccountsPeriodOneMonth:
                        sql += " AND DateEffective >= @StartDate AND DateEffective  <=  DATEADD(YEAR,1,@StartDate)";
                        break;
                }
                // Products whose type row is missing get a NULL name from the LEFT JOINs and are
                // grouped together under that NULL.
                sql +=       " GROUP BY PT.Name";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    if (pPeriodTypeID == (int)FilterSelectionTypes.AccountsNormalTransaction) DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null)
                        {
                            // Unlike GetGlCodes, groups with a zero total are kept.
                            while (await SQLdta.ReadAsync())
                            {
                                ProjectedTypesModel GLCategory = new ProjectedTypesModel();
                                GLCategory.GlCategory = await DB.SQLGetString(SQLdta, 0);
                                GLCategory.AmountExcl = await DB.SQLGetDecimal(SQLdta, 1);
                                GLCategory.Tax = await DB.SQLGetDecimal(SQLdta, 2);
                                GLCategory.AmountIncl = await DB.SQLGetDecimal(SQLdta, 3);

                                GLCategorys.Add(GLCategory);
                            }
                        }
                    }
                }

            }
            catch (Exception ex) { throw new Exception("GlCodes Error", ex); }
            return GLCategorys;
        }

        /// <summary>
        /// Totals transactions whose product has no GL code row, using the caller's date range.
        /// </summary>
        public static async Task<List<ProjectedTypesModel>> GetGlUnspecified(DateTime pStartDate, DateTime pEndDate)
        {
            List<ProjectedTypesModel> GLCategorys = new List<ProjectedTypesModel>();
            try
            {
                // An aggregate with no GROUP BY returns exactly one row, even when nothing matches
                // (the sums are then NULL). So this normally yields a single "< Unspecified >"
                // entry.
                string sql = " SELECT SUM(T.Amount - Tax1) AS Amount, " +
                                     "SUM(T.Tax1), " +
                                     " SUM(T.Amount) " +
                             "FROM SdTransactions T WITH (NOLOCK) WHERE " +
                             " T.ProductID NOT IN (SELECT SdlGLCodes.ProductID FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.ProductID is not null) " +
                             "AND DateEffective >= @StartDate AND DateEffective <= @EndDate " +
                             "AND Cancel_TransactionID IS NULL";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    // Both bounds are always bound here, whatever period type the caller chose for
                    // the other breakdowns.
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                ProjectedTypesModel GLCategory = new ProjectedTypesModel();
                                GLCategory.GlCategory = "< Unspecified >";
                                GLCategory.AmountExcl = await DB.SQLGetDecimal(SQLdta, 0);
                                GLCategory.Tax = await DB.SQLGetDecimal(SQLdta, 1);
                                GLCategory.AmountIncl = await DB.SQLGetDecimal(SQLdta, 2);

                                GLCategorys.Add(GLCategory);
                            }
                        }
                    }
                }

            }
            catch (Exception ex) { throw new Exception("GlCodes Error", ex); }
            return GLCategorys;
        }

        #region task notes
        /// <summary>
        /// Returns three fixed entries: notes due on pDate, overdue personal notes and overdue
        /// group notes, all limited to notes not yet reminded. Each entry's TypeID matches the
        /// NoteEntityStatusTypes value that EmployeeTaskNotes uses to load the matching list.
        /// </summary>
        public static async Task<List<EmployeeTasksStruct>> GetEmployeeTaskNotesSummary(DateTime pDate)
        {
            List<EmployeeTasksStruct> Tasks = new List<EmployeeTasksStruct>();
            try
            {
                // One row with three scalar subqueries. CAST AS DATE compares calendar days only,
                // so a note due later on pDate still counts as today. A group ID that is NULL or
                // at most 0 marks a personal note. The today count ignores the group.
                string sql = @"SELECT 
                                      (SELECT COUNT(NoteID) FROM SdNotes WITH (NOLOCK) 
                                        WHERE CAST(SdNotes.DueDate AS DATE) = CAST(@Date AS DATE)
                                      AND Reminded = " + DatabaseHandler.SQLBoolean(false) + ") AS NewTasksToday, " +
                                    "(SELECT COUNT(NoteID) FROM SdNotes WITH (NOLOCK) " +
                                    "WHERE CAST(SdNotes.DueDate AS DATE) < CAST(@Date AS DATE) " +
                                    "AND (EmployeeGroupID IS NULL OR EmployeeGroupID <= 0) " +
                                    "AND Reminded = " + DatabaseHandler.SQLBoolean(false) + ") AS OverdueTasks, " +
                                    "(SELECT COUNT(NoteID) FROM SdNotes WITH (NOLOCK) " +
                                    "WHERE CAST(SdNotes.DueDate AS DATE) < CAST(@Date AS DATE) " +
                                    "AND (EmployeeGroupID IS NOT NULL AND EmployeeGroupID > 0) " +
                                    "AND Reminded = " + DatabaseHandler.SQLBoolean(false) + ") AS OverdueGroupTasks";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@Date", DbType.DateTime, pDate.Date, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // If the reader returns no row, the list comes back empty instead of
                        // holding three zero entries.
                        if (await SQLdta.ReadAsync())
                        {
                            var Task = await DB.SQLGetId(SQLdta, 0);
                            // Any value of 0 or below is shown as 0.
                            Task = (Task <= 0) ? 0 : Task;
                            var newTaskCount = new EmployeeTasksStruct { Name = "New tasks today", Total = Task, TypeID = (int)NoteEntityStatusTypes.Task };
                            Tasks.Add(newTaskCount);

                            Task = await DB.SQLGetId(SQLdta, 1);
                            Task = (Task <= 0) ? 0 : Task;
                            newTaskCount = new EmployeeTasksStruct { Name = "No. of overdue tasks", Total = Task, TypeID = (int)NoteEntityStatusTypes.OverdueTask };
                            Tasks.Add(newTaskCount);

                            Task = await DB.SQLGetId(SQLdta, 2);
                            Task = (Task <= 0) ? 0 : Task;
                            newTaskCount = new EmployeeTasksStruct { Name = "No. of overdue group tasks", Total = Task, TypeID = (int)NoteEntityStatusTypes.OverdueGroupTask };
                            Tasks.Add(newTaskCount);
                        }
                    }
                }
            }
            catch (Exception ex) { Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex); throw new Exception(typeof(Dashboard) + " : Could not GetEmployeeTaskNotesSummary...", ex); }
            return Tasks;
        }

        /// <summary>
        /// Task loads all notes for the user and date. Every other type loads overdue notes, and
        /// then OverdueTask keeps notes with EmployeeGroupID at most 0 while OverdueGroupTask keeps
        /// those above 0. Any other type returns the overdue notes without filtering.
        /// </summary>
        public static async Task<List<EmployeeTaskNotes>> EmployeeTaskNotes(int pUserID, NoteEntityStatusTypes pTypeID, DateTime pDate)
        {
            List<SdlNoteModel> notes = new List<SdlNoteModel>();
            List<EmployeeTaskNotes> loadAllNotes = new List<EmployeeTaskNotes>();
            try
            {
                if (pTypeID == NoteEntityStatusTypes.Task)
                {
                    notes = await SdlNote.LoadAllNotes(pUserID,pDate);
                }
                else
                {
                   notes = await SdlNote.LoadAllOverdue(pUserID, pDate);
                }
                switch (pTypeID)
                {
                    case NoteEntityStatusTypes.OverdueTask:
                        notes = notes.Where(n => n.EmployeeGroupID <= 0).ToList();
                        break;
                    case NoteEntityStatusTypes.OverdueGroupTask:
                        notes = notes.Where(n => n.EmployeeGroupID > 0).ToList();
                        break;
                }
                foreach (var ob in notes)
                {
                    EmployeeTaskNotes sqlNote = new EmployeeTaskNotes { Description = ob.Description,
                                                                        NoteID = ob.NoteID,
                                                                        IsReminded = ob.IsReminded, 
                                                                        NoteEntityID = ob.NoteEntityID,
                                                                        NoteEntityText = ob.EntityText,
                                                                        UserID = ob.UserID, 
                                                                        UserCreatedID = ob.UserCreatedID, 
                                                                        EmployeeGroupID = ob.EmployeeGroupID,
                                                                        DueDate = ob.DueDate, 
                                                                        FirstName = ob.FirstName,
                                                                        LastName = ob.LastName, 
                                                                        CreatedByName = SdlUser.GetUserFirstLastName(ob.UserCreatedID) };

                    loadAllNotes.Add(sqlNote);
                }
                }
            catch (Exception ex) { throw new Exception(typeof(Dashboard) + " : Could not load the notes out of the database...", ex); }
            return loadAllNotes;
        }

        /// <summary>
        /// Returns whatever SdlNote.MarkCompleted reports for the given note IDs.
        /// </summary>
        public static async Task<bool> CompleteEmployeeTaskNotes(List<int> pNoteIDs, int pActiveUserID)
        {
            return await SdlNote.MarkCompleted(pNoteIDs);
        }
        #endregion task notes

        #region common

        /// <summary>
        /// Builds combo items from cached product types whose ProductTypeTypes is Room. If
        /// pOnlyActive is false, inactive room types are included too.
        /// </summary>
        public static List<ComboStruct> GetRoomTypesSelection(bool pOnlyActive)
        {
            List<ComboStruct> pRoomTypeName;
            pRoomTypeName = new List<ComboStruct>();
            foreach (var product in SdlCache.ProductTypes)
            {
                if (product.ProductTypeType == ProductTypeTypes.Room)
                {
                    if (!pOnlyActive || product.IsActive)
                    {
                        pRoomTypeName.Add(new ComboStruct { ID = product.ProductTypeID, Text = product.Name});
                    }
                }
            }
            return pRoomTypeName;
        }

        internal static string GetReservationStatusTotalSQL(ReservationStatusConsts statusType)
        {
            // Sums the venue's non-cancelled charge transactions: payments, expenses and rows with
            // Conf_ReservationID set are excluded. ISNULL makes the result 0 when nothing matches.
            return ",(SELECT ISNULL(SUM(T.Amount), 0)  FROM SdTransactions T WITH (NOLOCK) " +
                   "WHERE T.VenueID = " + SdlCache.ActiveVenue.VenueID +
                   " AND T.Cancel_TransactionID IS NULL AND T.Conf_ReservationID IS NULL AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL " +
                   "AND (T.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) " +
                   "WHERE       ReservationStatusID = " + (int)statusType +
                   "      AND IsActive = " + DatabaseHandler.SQLBoolean(true) +
                   "      AND NoShow = " + DatabaseHandler.SQLBoolean(false) +
                   "      AND TempStorage = " + DatabaseHandler.SQLBoolean(false) +
                   "      AND DateArrival <= @EndDate AND DateDepart >= @StartDate)))";
        }
        #endregion

        /// <summary>
        /// Chart colours by payment type. getPaymentTypeColor converts them to HTML strings.
        /// </summary>
        public static class Colors
        {
            public static Color Cash = Color.FromArgb(255, 206, 86);
            public static Color CreditCard = Color.FromArgb(54, 162, 235);
            public static Color BankTransfers = Color.FromArgb(38, 201, 1);
            public static Color Other = Color.FromArgb(255, 0, 13);
        }

        #region CashFlow
        public partial class CashFlow
        {
            /// <summary>
            /// The result begins with a table hint, so it must be appended straight after the table
            /// name. pPaymentTypeStr is inserted as raw SQL after "PaymentTypeID IS NOT NULL", so
            /// it must be empty or start with a conjunction such as " AND".
            /// </summary>
            private static string getPaymentWhereStr(string pPaymentTypeStr, int pDayEndID)
            {
                string whereStr = " WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID + " AND PaymentTypeID IS NOT NULL " + pPaymentTypeStr;
                // A positive day-end ID selects by SalesReconID alone, with no date window and no
                // cancel filter. Otherwise cancelled rows are excluded and DateCreated must fall
                // inside @StartDate..@EndDate.
                if (pDayEndID > 0)
                    whereStr += " AND SalesReconID=" + pDayEndID;
                else
                    whereStr += " AND Cancel_TransactionID IS NULL AND (DateCreated >= @StartDate AND DateCreated <= @EndDate)";
                return whereStr;
            }

            private static string getPaymentAmountSQL(string pPaymentTypeStr, int pDayEndID)
            {
                // One row per payment type: the ID, the summed amount (0 instead of NULL) and the
                // type name from a correlated lookup.
                return " SELECT PaymentTypeID " +
                              ",ISNULL(SUM(Amount), 0) " +
                              ",(SELECT Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID=SdTransactions.PaymentTypeID) " +
                       "FROM SdTransactions" + getPaymentWhereStr(pPaymentTypeStr, pDayEndID) +
                       " GROUP BY PaymentTypeID ";
            }

            /// <summary>
            /// Totals cash transactions only, selected either by day-end ID or by creation date
            /// range. Each result carries a label and an HTML colour for a chart.
            /// </summary>
            public static async Task<List<CashFlowChartData>> GetCashFlowSummary(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
            {
                List<CashFlowChartData> cashFlow = new List<CashFlowChartData>();
                try
                {
                    string whereStr = " WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID + " AND PaymentTypeID=" + (int)PaymentTypes.Cash;
                    // Same choice as getPaymentWhereStr: a positive pDayEndID replaces the date
                    // window with the SalesReconID match.
                    whereStr += pDayEndID > 0 ? " AND SalesReconID=" + pDayEndID : " AND Cancel_TransactionID IS NULL AND (DateCreated >= @StartDate AND DateCreated <= @EndDate)";

                    string sql =  " SELECT PaymentTypeID " +
                                         ",ISNULL(SUM(Amount), 0) " +
                                         ",(SELECT Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID=SdTransactions.PaymentTypeID) " +
                                 "FROM SdTransactions" + whereStr +
                                 " GROUP BY PaymentTypeID ";

                    using (var DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        // Both dates are always bound, even when the day-end branch does not use
                        // them. Unlike the GL queries, the times are used as passed, with no
                        // truncation.
                        DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                        DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);

                        using (var SQLdta = await DB.ExecuteReader())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                CashFlowChartData data = new CashFlowChartData
                                {
                                    PaymentTypeID = await DB.SQLGetId(SQLdta, 0),
                                    Total = await DB.SQLGetDecimal(SQLdta, 1),
                                };

                                // The label joins the type name and the total in N2 format for the
                                // current culture. For example, a total of 1234.5 on "Cash" gives
                                // "Cash: 1,234.50" under an English culture.
                                data.PaymentName = (await DB.SQLGetString(SQLdta, 2) + ": " + data.Total.ToString("N2")).Trim();

                                data.Color = getPaymentTypeColor(data.PaymentTypeID);

                                cashFlow.Add(data);
                            }
                        }
                    }

                }
                catch (Exception Ex) { throw new Exception("GetCashFlowSummary", Ex); }

                return cashFlow;
            }

            /// <summary>
            /// Payment types other than cash, credit card and account transfer all share the Other
            /// colour.
            /// </summary>
            private static string getPaymentTypeColor(int pPaymentTypeID)
            {
                switch (pPaymentTypeID)
                {
                    case (int)PaymentTypes.Cash:
                        // For a colour built with FromArgb, ToHtml returns a hex string, so Cash
                        // becomes "#FFCE56".
                        return ColorTranslator.ToHtml(Colors.Cash);

                    case (int)PaymentTypes.CreditCard:
                        return ColorTranslator.ToHtml(Colors.CreditCard);

                    case (int)PaymentTypes.AccountTransfer:
                        return ColorTranslator.ToHtml(Colors.BankTransfers);

                    default:
                        return ColorTranslator.ToHtml(Colors.Other);
                }
            }

            /// <summary>
            /// Lists individual payment transactions with contact and account names resolved
            /// through correlated subqueries. It uses the same WHERE rules as the amount query.
            /// </summary>
            private static string getPaymentDetailsSQL(string pPaymentTypeStr, int pDayEndID)
            {
                return " SELECT TransactionID " +
                              ",PaymentTypeID " +
                              ",ReservationID " +
                              ",ContactID " +
                              ",(SELECT ISNULL(Firstname, 'Unknown') + ' ' + ISNULL(Lastname, 'Unknown') FROM SdContacts WITH (NOLOCK) WHERE ContactID=SdTransactions.ContactID) AS ContactName " +
                              ",AccountID " +
                              ",(SELECT ISNULL(Name, 'Unknown') + ' ' + ISNULL(CompanyName, '') FROM SdAccounts WITH (NOLOCK) WHERE AccountID=SdTransactions.AccountID) AS AccountName " +
                              ",Amount " +
                              ",CAST((CASE WHEN DATEADD(dd, DATEDIFF(dd, 0, DateEffective), 0) > DATEADD(dd, DATEDIFF(dd, 0, BankDate), 0) THEN 1 ELSE 0 END) AS BIT) AS IsDeposit " +
                       "FROM SdTransactions" + getPaymentWhereStr(pPaymentTypeStr, pDayEndID) + " ";
            }
        }
        #endregion CashFlow
    }
}
