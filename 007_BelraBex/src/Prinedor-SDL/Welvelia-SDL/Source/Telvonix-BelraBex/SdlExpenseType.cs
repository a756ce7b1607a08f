/*
 * Loads expense types and discount reasons from the database, saves expense types, and answers
 * lookups about them from SdlCache.ExpenseTypes. Each loader builds a SQL string, opens a database
 * handler, reads rows by column position into model objects and wraps any failure in a new
 * Exception. Save writes one row with INSERT or UPDATE, records an activity, then reloads the
 * cache through LoadAll. Because of that reload, the lookup methods and CheckExpenseTypesESDInfo
 * see the saved values straight after Save returns. The lookups scan the cached list and return
 * defaults when nothing matches.
 */
using Infrastructure.Common.Structs;
using DiscountReasons = Infrastructure.Common.Structs.DiscountReasons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;
using Logging;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using System.Data;

namespace BelraBex
{
	/// <summary>
	/// All members are static, and the only state they share is SdlCache: ActiveVenue for the
	/// accounting system and venue ID, Interfaces for the ESD start date, and ExpenseTypes as the
	/// cached list that Save replaces and the lookups read.
	/// </summary>
	public class SdlExpenseType
    {
        /// <summary>
        /// Returns discount reasons from SdlDiscountReasons, with the ID from column 0 and the
        /// trimmed reason text from column 1. With pInclInActive true no filter is added, so
        /// inactive rows come back too. With false, only rows with IsActive = 1 are returned. An
        /// empty table gives an empty list rather than null.
        /// </summary>
        public static async Task<List<DiscountReasons>> LoadDiscountReasons(bool pInclInActive)
        {
            
            List<DiscountReasons> mDiscountReasons = new List<DiscountReasons>();

            try
            {
                DiscountReasons discountreason = new DiscountReasons();


                // The filter is added only when inactive rows are to be left out. When it is
                // added, it starts with a space after the NOLOCK hint, so the two pieces join into
                // valid SQL.
                string SQLstr = "SELECT DiscountReasonID, DiscountReason FROM SdlDiscountReasons WITH (NOLOCK) " +
                    (pInclInActive ? "" : " WHERE IsActive= 1");

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            discountreason = new DiscountReasons();

                            // The ID goes through DB.SQLGetId and not straight through the reader,
                            // so it is read the same way as the expense type IDs in the other
                            // loaders.
                            discountreason.ID = await DB.SQLGetId(SQLdta, 0);
                            discountreason.Reason = SQLdta.GetString(1).Trim();

                            mDiscountReasons.Add(discountreason);
                            discountreason = new DiscountReasons();
                        }
                    }
                }//using
            }
            catch (Exception E)
            {
                // Any failure, whether in the query or while reading a row, is rethrown as a new
                // Exception with the original as its inner exception. No partial list is returned.
                throw new Exception("Could not load all the Expense Types", E);
            }
            return mDiscountReasons;

        }

        /// <summary>
        /// Returns every expense type except the Payments and Pastel types, ordered by ID and then
        /// name. Each row fills the full model, including the ESD fields. TransExist is worked out
        /// only when pCheckTransExist is true. Otherwise the query puts a constant 'FALSE' in
        /// column 10, so every model gets TransExist false and the heavier EXISTS subquery never
        /// runs. Save calls this method with no argument to refresh SdlCache.ExpenseTypes, so the
        /// cached models always carry TransExist false.
        /// </summary>
        public static async Task<List<SdlExpenseTypeModel>> LoadAll(bool pCheckTransExist = false)
        {
            List<SdlExpenseTypeModel> mExpenseTypes = new List<SdlExpenseTypeModel>();

            try
            {
                // NonPastel, NonPastelAuto and GlCodeOnly venues skip the ID range checks below.
                // For them, any transaction linked to a sales recon, month end or export counts,
                // however old it is.
                bool lNonPastel = SdlCache.ActiveVenue.AccountingSystem == (int)Accounting_Interface.NonPastel ||
                        SdlCache.ActiveVenue.AccountingSystem == (int)Accounting_Interface.NonPastelAuto ||
                        SdlCache.ActiveVenue.AccountingSystem == (int)Accounting_Interface.GlCodeOnly;
                // A transaction counts for sales recon when its SalesReconID is set and, for other
                // accounting systems, is at least one past the last exported recon. ISNULL turns
                // "no exported recon" into -2. For example, if the last exported recon is 40, IDs
                // 41 and up count. The clause also needs no exported month end and no exported
                // accounting export to exist.
                string parmExistSalesRecon  = "(SdTransactions.SalesReconID IS NOT NULL" +
                    (lNonPastel ? "" : " AND SdTransactions.SalesReconID >= ISNULL((SELECT TOP 1 D.SalesReconID FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY D.SalesReconID DESC) + 1,-2)") +
                    " AND ((SELECT COUNT(M.MonthEndID) FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0)" +
                    " AND ((SELECT COUNT(A.AccountingExportID) FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0))";
                // Same shape for month ends: the transaction's MonthEndID has to be above the last
                // exported month end, with 0 when none is exported. There must also be no exported
                // sales recon and no exported accounting export.
                string parmExistMonthEnd   = "(SdTransactions.MonthEndID IS NOT NULL" +
                    (lNonPastel ? "" : " AND SdTransactions.MonthEndID > ISNULL((SELECT TOP 1 M.MonthEndID FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY M.MonthEndID DESC),0)") +
                    " AND ((SELECT COUNT(D.SalesReconID) FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0)" +
                    " AND ((SELECT COUNT(A.AccountingExportID) FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0))";
                // Same shape for closes: Pastel_ExportID has to be above the last exported
                // AccountingExportID, with 0 when none is exported. There must also be no exported
                // sales recon and no exported month end.
                string parmExistClose = "(SdTransactions.Pastel_ExportID IS NOT NULL" +
                    (lNonPastel ? "" : " AND SdTransactions.Pastel_ExportID > ISNULL((SELECT TOP 1 A.AccountingExportID FROM SdlAccountingExports A WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY A.AccountingExportID DESC),0)") +
                    " AND ((SELECT COUNT(D.SalesReconID) FROM SdSalesRecon D WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0)" +
                    " AND ((SELECT COUNT(M.MonthEndID) FROM SdlMonthEnds M WITH (NOLOCK) WHERE DateExported IS NOT NULL) <= 0))";

                // Column order is fixed, and the reader below depends on it by index: 0 to 9 are
                // the base fields, 10 is the TransExist text, and 11 to 23 are the ESD fields.
                // Adding or moving a column means shifting every index after it. The three
                // conditions are ORed, so a transaction for this type that matches any one of them
                // makes TransExist 'TRUE'.
                string SQLstr = @"SELECT " +
                                "  SdlExpenseTypes.ExpenseTypeID" +
                                ",SdlExpenseTypes.Name" +
                                ",SdlExpenseTypes.Description" +
                                ",SdlExpenseTypes.IsCredit" +
                                ",SdlExpenseTypes.IsTaxable" +
                                ",SdlExpenseTypes.ShowRefund" +
                                ",SdlExpenseTypes.IsActive" +
                                ",SdlExpenseTypes.RepByEffDate" +
                                ",SdlExpenseTypes.DisplayForStockVariance" +
                                ",SdlExpenseTypes.TaxID" +
                                (pCheckTransExist ? ",CASE WHEN EXISTS (SELECT 1 FROM SdTransactions WITH (NOLOCK) WHERE ((" + parmExistClose + ") OR (" + parmExistSalesRecon + ") OR (" + parmExistMonthEnd + ")) AND SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID) THEN 'TRUE' ELSE 'FALSE' END AS TransExist" : ",(SELECT 'FALSE')") +
                                ",ESDGoodsCode" +
                                ",ESDIsService" +
                                ",ESDCategoryCode" +
                                ",ESDMeasureUnit" +
                                ",ESDName" +
                                ",ESDInsurance" +
                                ",ESDVATCategoryCode" +
                                ",ESDIPLCategoryCode" +
                                ",ESDTLCategoryCode" +
                                ",ESDExciseCategoryCode" +
                                ",ESDClassCode" +
                                ",ESDOrigin" +
                                ",ESDPackageUnit" +
                                " FROM SdlExpenseTypes WITH (NOLOCK)" +
                                " WHERE ExpenseTypeID NOT IN (" + (int)Expense_Types.Payments + "," + (int)Expense_Types.Pastel + ") " +
                                " ORDER BY SdlExpenseTypes.ExpenseTypeID, SdlExpenseTypes.Name";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    
                    DB.CreateCommand(SQLstr);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlExpenseTypeModel expenseType = new SdlExpenseTypeModel();

                            // Name is read without a null check, so a null Name in the table makes
                            // GetString throw. The catch below then wraps that error.
                            expenseType.ExpenseTypeID = await DB.SQLGetId(SQLdta, 0);
                            expenseType.Name = SQLdta.GetString(1).Trim();
                            // Nullable text columns become empty strings, not null, so callers can
                            // test them with string.IsNullOrEmpty. CheckExpenseTypesESDInfo relies
                            // on this.
                            expenseType.Description = (await SQLdta.IsDBNullAsync(2)) ? "" : SQLdta.GetString(2).Trim();
                            expenseType.IsCredit = SQLdta.GetBoolean(3);
                            expenseType.IsTaxable = SQLdta.GetBoolean(4);
                            expenseType.ShowAsRefund = SQLdta.GetBoolean(5);
                            expenseType.IsActive = SQLdta.GetBoolean(6);
                            expenseType.RepByEffDate = true; // we always repeat transactions using effective date
                            expenseType.DisplayForStockVariance = SQLdta.GetBoolean(8);
                            // When TaxID is NULL, the model gets the Expense_Taxes.NotSpecified
                            // value instead of a default 0.
                            expenseType.TaxID = (await SQLdta.IsDBNullAsync(9)) ? (int)Expense_Taxes.NotSpecified : SQLdta.GetInt32(9);
                            // Column 10 is the text 'TRUE' or 'FALSE' from the query, parsed by
                            // Convert.ToBoolean. It is never a SQL bit, which is why GetString is
                            // used here and not GetBoolean.
                            expenseType.TransExist = System.Convert.ToBoolean(SQLdta.GetString(10).Trim());
                            expenseType.ESDGoodsCode = (await SQLdta.IsDBNullAsync(11)) ? "" : SQLdta.GetString(11).Trim();
                            expenseType.ESDIsService = SQLdta.GetBoolean(12);
                            expenseType.ESDCategoryCode = (await SQLdta.IsDBNullAsync(13)) ? "" : SQLdta.GetString(13).Trim();
                            expenseType.ESDMeasureUnit = (await SQLdta.IsDBNullAsync(14)) ? "" : SQLdta.GetString(14).Trim();
                            expenseType.ESDName = (await SQLdta.IsDBNullAsync(15)) ? "" : SQLdta.GetString(15).Trim();
                            expenseType.ESDInsurance = SQLdta.GetBoolean(16);
                            expenseType.ESDVATCategoryCode = (await SQLdta.IsDBNullAsync(17)) ? "" : SQLdta.GetString(17).Trim();
                            expenseType.ESDIPLCategoryCode = (await SQLdta.IsDBNullAsync(18)) ? "" : SQLdta.GetString(18).Trim();
                            expenseType.ESDTLCategoryCode = (await SQLdta.IsDBNullAsync(19)) ? "" : SQLdta.GetString(19).Trim();
                            expenseType.ESDExciseCategoryCode = (await SQLdta.IsDBNullAsync(20)) ? "" : SQLdta.GetString(20).Trim();
                            expenseType.ESDClassCode = (await SQLdta.IsDBNullAsync(21)) ? "" : SQLdta.GetString(21).Trim();
                            expenseType.ESDOrigin = (await SQLdta.IsDBNullAsync(22)) ? "" : SQLdta.GetString(22).Trim();
                            expenseType.ESDPackageUnit = (await SQLdta.IsDBNullAsync(23)) ? "" : SQLdta.GetString(23).Trim();
                            mExpenseTypes.Add(expenseType);

                        }
                    }
                }//using
            }
            catch (Exception E)
            {
                // The error is logged against the active venue before it is rethrown. This means
                // SdlCache.ActiveVenue must be set even on the failure path.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", E);
                throw new Exception("Could not load all the Expense Types", E);
            }

            return mExpenseTypes;
        }
        /// <summary>
        /// Returns the expense types that ESD handling may need. These are all active types, plus
        /// inactive types that still have a transaction dated after
        /// SdlCache.Interfaces.ESDStartDate. Payments and Pastel are excluded as in LoadAll.
        /// TransExist is always false, because column 10 is a constant 'FALSE'.
        /// </summary>
        public static async Task<List<SdlExpenseTypeModel>> LoadAllForESD()
        {
            List<SdlExpenseTypeModel> mExpenseTypes = new List<SdlExpenseTypeModel>();

            try
            {
                // The column list matches LoadAll position for position, so the row-reading code
                // below uses the same indexes. The date is passed as the @Date parameter rather
                // than pasted into the text.
                string SQLstr = @"SELECT " +
                                "  SdlExpenseTypes.ExpenseTypeID" +
                                ",SdlExpenseTypes.Name" +
                                ",SdlExpenseTypes.Description" +
                                ",SdlExpenseTypes.IsCredit" +
                                ",SdlExpenseTypes.IsTaxable" +
                                ",SdlExpenseTypes.ShowRefund" +
                                ",SdlExpenseTypes.IsActive" +
                                ",SdlExpenseTypes.RepByEffDate" +
                                ",SdlExpenseTypes.DisplayForStockVariance" +
                                ",SdlExpenseTypes.TaxID" +
                                ",(SELECT 'FALSE')" +
                                ",ESDGoodsCode" +
                                ",ESDIsService" +
                                ",ESDCategoryCode" +
                                ",ESDMeasureUnit" +
                                ",ESDName" +
                                ",ESDInsurance" +
                                ",ESDVATCategoryCode" +
                                ",ESDIPLCategoryCode" +
                                ",ESDTLCategoryCode" +
                                ",ESDExciseCategoryCode" +
                                ",ESDClassCode" +
                                ",ESDOrigin" +
                                ",ESDPackageUnit" +
                                " FROM SdlExpenseTypes WITH (NOLOCK)" +
                                " WHERE ExpenseTypeID NOT IN (" + (int)Expense_Types.Payments + "," + (int)Expense_Types.Pastel + ") " +
                                " AND ((IsActive=" + DatabaseHandler.SQLBoolean(true) + ") OR (EXISTS(SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID AND SdTransactions.DateEffective>@Date)))" +
                                " ORDER BY SdlExpenseTypes.ExpenseTypeID, SdlExpenseTypes.Name";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    
                    DB.CreateCommand(SQLstr);
                    // @Date has to be added after CreateCommand and before ExecuteReader.
                    // Otherwise the query runs without a value for the placeholder it refers to.
                    DB.AddParameter("@Date", DbType.DateTime, DBUtils.SQLSetDateTimeParm(SdlCache.Interfaces.ESDStartDate), ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlExpenseTypeModel expenseType = new SdlExpenseTypeModel();

                            expenseType.ExpenseTypeID = await DB.SQLGetId(SQLdta, 0);
                            expenseType.Name = SQLdta.GetString(1).Trim();
                            expenseType.Description = (await SQLdta.IsDBNullAsync(2)) ? "" : SQLdta.GetString(2).Trim();
                            expenseType.IsCredit = SQLdta.GetBoolean(3);
                            expenseType.IsTaxable = SQLdta.GetBoolean(4);
                            expenseType.ShowAsRefund = SQLdta.GetBoolean(5);
                            expenseType.IsActive = SQLdta.GetBoolean(6);
                            expenseType.RepByEffDate = true; // we always repeat transactions using effective date
                            expenseType.DisplayForStockVariance = SQLdta.GetBoolean(8);
                            expenseType.TaxID = (await SQLdta.IsDBNullAsync(9)) ? (int)Expense_Taxes.NotSpecified : SQLdta.GetInt32(9);
                            // The constant 'FALSE' in column 10 parses to false for every row.
                            expenseType.TransExist = System.Convert.ToBoolean(SQLdta.GetString(10).Trim());
                            expenseType.ESDGoodsCode = (await SQLdta.IsDBNullAsync(11)) ? "" : SQLdta.GetString(11).Trim();
                            expenseType.ESDIsService = SQLdta.GetBoolean(12);
                            expenseType.ESDCategoryCode = (await SQLdta.IsDBNullAsync(13)) ? "" : SQLdta.GetString(13).Trim();
                            expenseType.ESDMeasureUnit = (await SQLdta.IsDBNullAsync(14)) ? "" : SQLdta.GetString(14).Trim();
                            expenseType.ESDName = (await SQLdta.IsDBNullAsync(15)) ? "" : SQLdta.GetString(15).Trim();
                            expenseType.ESDInsurance = SQLdta.GetBoolean(16);
                            expenseType.ESDVATCategoryCode = (await SQLdta.IsDBNullAsync(17)) ? "" : SQLdta.GetString(17).Trim();
                            expenseType.ESDIPLCategoryCode = (await SQLdta.IsDBNullAsync(18)) ? "" : SQLdta.GetString(18).Trim();
                            expenseType.ESDTLCategoryCode = (await SQLdta.IsDBNullAsync(19)) ? "" : SQLdta.GetString(19).Trim();
                            expenseType.ESDExciseCategoryCode = (await SQLdta.IsDBNullAsync(20)) ? "" : SQLdta.GetString(20).Trim();
                            expenseType.ESDClassCode = (await SQLdta.IsDBNullAsync(21)) ? "" : SQLdta.GetString(21).Trim();
                            expenseType.ESDOrigin = (await SQLdta.IsDBNullAsync(22)) ? "" : SQLdta.GetString(22).Trim();
                            expenseType.ESDPackageUnit = (await SQLdta.IsDBNullAsync(23)) ? "" : SQLdta.GetString(23).Trim();
                            mExpenseTypes.Add(expenseType);

                        }
                    }
                }//using
            }
            catch (Exception E)
            {
                // Failures are logged with the venue ID and wrapped, the same way LoadAll handles
                // them.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", E);
                throw new Exception("Could not load all the Expense Types", E);
            }

            return mExpenseTypes;
        }

        /// <summary>
        /// Returns the base fields of the expense types for a GL code view. It includes active
        /// types, plus inactive types that have a transaction not yet covered by the latest export.
        /// The three flags choose which posting kinds are checked, and each kind adds one CTE, one
        /// join and one ORed condition. No ESD fields are read. Column 10 is a constant 'TRUE', so
        /// every returned model has TransExist true.
        /// </summary>
        public static async Task<List<SdlExpenseTypeModel>> LoadAllForGLCodes(bool pDayEndPosted, bool pMonthEndPosted, bool pClosePosted)
        {
            List<SdlExpenseTypeModel> mExpenseTypes = new List<SdlExpenseTypeModel>();

            try
            {
                // The same set of accounting systems as in LoadAll drops the ID comparisons, so a
                // transaction counts as soon as the matching link column is set.
                bool lNonPastel = SdlCache.ActiveVenue.AccountingSystem == (int)Accounting_Interface.NonPastel ||
                        SdlCache.ActiveVenue.AccountingSystem == (int)Accounting_Interface.NonPastelAuto ||
                        SdlCache.ActiveVenue.AccountingSystem == (int)Accounting_Interface.GlCodeOnly;
                string cte = string.Empty;
                string parmExistence = string.Empty;
                string parmExistenceSelect = string.Empty;
                string parmExistNoClose = string.Empty;
                string parmExistNoMonthEnd = string.Empty;
                string parmExistNoSalesRecon = string.Empty;

                // Sales recon is checked only when neither month end nor close is posted. For
                // example, with pDayEndPosted true and the other two flags false, only this block
                // runs: one CTE named LatestSalesRecon and one condition.
                if (!pMonthEndPosted && !pClosePosted)
                {
                    // The CTE always returns exactly one row. That row is the last exported
                    // SalesReconID plus 1, or -2 when nothing is exported, because the -3 default
                    // also gets the +1. Cross joining it therefore never multiplies transaction
                    // rows.
                    cte += @"LatestSalesRecon AS (
											SELECT ISNULL((SELECT TOP 1 D.SalesReconID 
															FROM SdSalesRecon D WITH (NOLOCK) 
															WHERE DateExported IS NOT NULL 
															ORDER BY D.SalesReconID DESC), -3) + 1 AS ID
										)";
                    // The alias LSR here must match the alias in parmExistNoSalesRecon, which is
                    // joined into the EXISTS subquery.
                    parmExistence += "(ST.SalesReconID IS NOT NULL" + (lNonPastel ? "" : " AND ST.SalesReconID >= LSR.ID") + ")";
                    parmExistenceSelect += "(GRH.SalesReconID IS NOT NULL" + (lNonPastel ? "" : " AND GRH.SalesReconID >= LSR.ID") + ")";
                    parmExistNoSalesRecon = "LatestSalesRecon LSR";
                }

                // Month end is checked only when neither day end nor close is posted. The OR and
                // the comma are added only when an earlier block has already written something, so
                // the first condition and the first CTE never start with a separator.
                if (!pDayEndPosted && !pClosePosted)
                {
                    if (!string.IsNullOrEmpty(parmExistence)) parmExistence += " OR ";
                    if (!string.IsNullOrEmpty(parmExistenceSelect)) parmExistenceSelect += " OR ";
                    if (!string.IsNullOrEmpty(cte)) cte += ",";
                    // One row holding the last exported MonthEndID, or 0 when none is exported.
                    // The condition below uses a strict greater-than against it.
                    cte += @"LatestMonthEnd AS (
											SELECT ISNULL((SELECT TOP 1 M.MonthEndID 
															FROM SdlMonthEnds M WITH (NOLOCK) 
															WHERE DateExported IS NOT NULL 
															ORDER BY M.MonthEndID DESC), 0) AS ID
										)";
                    parmExistence += "(ST.MonthEndID IS NOT NULL" + (lNonPastel ? "" : " AND ST.MonthEndID > LME.ID") + ")";
                    parmExistenceSelect += "(GRH.MonthEndID IS NOT NULL" + (lNonPastel ? "" : " AND GRH.MonthEndID > LME.ID") + ")";
                    parmExistNoMonthEnd = "LatestMonthEnd LME";
                }

                // Close is checked only when neither day end nor month end is posted. With all
                // three flags false, all three blocks run, giving three CTEs and three ORed
                // conditions.
                if (!pDayEndPosted && !pMonthEndPosted)
                {
                    if (!string.IsNullOrEmpty(parmExistence)) parmExistence += " OR ";
                    if (!string.IsNullOrEmpty(parmExistenceSelect)) parmExistenceSelect += " OR ";
                    if (!string.IsNullOrEmpty(cte)) cte += ",";
                    // One row holding the last exported AccountingExportID, or 0 when none is
                    // exported. It is compared against each transaction's Pastel_ExportID.
                    cte += @"LatestClose AS (
											SELECT ISNULL((SELECT TOP 1 A.AccountingExportID 
															FROM SdlAccountingExports A WITH (NOLOCK) 
															WHERE DateExported IS NOT NULL 
															ORDER BY A.AccountingExportID DESC), 0) AS ID
										)";
                    parmExistence += "(ST.Pastel_ExportID IS NOT NULL" + (lNonPastel ? "" : " AND ST.Pastel_ExportID > LC.ID") + ")";
                    parmExistenceSelect += "(GRH.Pastel_ExportID IS NOT NULL" + (lNonPastel ? "" : " AND GRH.Pastel_ExportID > LC.ID") + ")";
                    parmExistNoClose = "LatestClose LC";
                }

                // Placeholder 0 becomes the WITH clause, or nothing when no CTE was built.
                // Placeholders 1 and 2 are the excluded Payments and Pastel IDs, and 3 is the true
                // literal for IsActive. Placeholders 4 to 6 each add ", <CTE> <alias>" to the
                // subquery's FROM, giving comma joins to the single-row CTEs. Placeholder 7 is the
                // ORed condition. Each join that is added has to match an alias used in
                // placeholder 7, and the order of the blocks above keeps them in step.
                string SQLstr = string.Format(@" 
							{0}
							SELECT 
							E.ExpenseTypeID, 
							E.Name, 
							E.Description, 
							E.IsCredit,
							E.IsTaxable, 
							E.ShowRefund, 
							E.IsActive, 
							E.RepByEffDate, 
							E.DisplayForStockVariance, 
							E.TaxID, 
							(SELECT 'TRUE')

						FROM 
							SdlExpenseTypes E WITH (NOLOCK)
						WHERE 
							ExpenseTypeID NOT IN ({1},{2})
							AND (IsActive={3}
							OR EXISTS (
									SELECT 1 
									FROM SdTransactions ST WITH (NOLOCK)
									{4}
									{5}
									{6}
									WHERE ST.ExpenseTypeID = E.ExpenseTypeID AND ({7})
								))
						ORDER BY 
							E.ExpenseTypeID, 
							E.Name;
					", string.IsNullOrEmpty(cte) ? "" : " WITH " + cte,
                    (int)Expense_Types.Payments, (int)Expense_Types.Pastel,
                    DatabaseHandler.SQLBoolean(true),
                    string.IsNullOrEmpty(parmExistNoSalesRecon) ? "" : ", " + parmExistNoSalesRecon,
                    string.IsNullOrEmpty(parmExistNoMonthEnd) ? "" : ", " + parmExistNoMonthEnd,
                    string.IsNullOrEmpty(parmExistNoClose) ? "" : ", " + parmExistNoClose,
                    parmExistence);


                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    
                    DB.CreateCommand(SQLstr);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlExpenseTypeModel expenseType = new SdlExpenseTypeModel();

                            expenseType.ExpenseTypeID = await DB.SQLGetId(SQLdta, 0);
                            expenseType.Name = SQLdta.GetString(1).Trim();
                            expenseType.Description = (await SQLdta.IsDBNullAsync(2)) ? "" : SQLdta.GetString(2).Trim();
                            expenseType.IsCredit = SQLdta.GetBoolean(3);
                            expenseType.IsTaxable = SQLdta.GetBoolean(4);
                            expenseType.ShowAsRefund = SQLdta.GetBoolean(5);
                            expenseType.IsActive = SQLdta.GetBoolean(6);
                            expenseType.RepByEffDate = true; // we always repeat transactions using effective date
                            expenseType.DisplayForStockVariance = SQLdta.GetBoolean(8);
                            expenseType.TaxID = (await SQLdta.IsDBNullAsync(9)) ? (int)Expense_Taxes.NotSpecified : SQLdta.GetInt32(9);
                            // Column 10 is the constant 'TRUE', so this sets TransExist to true
                            // for every row.
                            expenseType.TransExist = System.Convert.ToBoolean(SQLdta.GetString(10).Trim());
                            mExpenseTypes.Add(expenseType);
                        }
                    }
                }//using
            }
            catch (Exception E)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", E);
                throw new Exception("Could not load all the Expense Types", E);
            }

            return mExpenseTypes;
        }

        /// <summary>
        /// Inserts the model when ExpenseTypeID is 0 or less, and otherwise updates that row. It
        /// then logs an activity and refreshes SdlCache.ExpenseTypes from LoadAll. It returns the
        /// same model instance with Saved set, and after an insert the model also carries its new
        /// ID. Saved is true only when exactly one row is affected. A failing statement is wrapped
        /// in an exception that names the ID, and in that case neither the activity log nor the
        /// cache refresh runs.
        /// </summary>
        public static async Task<SdlExpenseTypeModel> Save(SdlExpenseTypeModel pModel, int pActiveUserID = -1)
        {
            string activity = string.Empty;
            // Saved is reset first, so a model that is saved again never keeps a true value from
            // an earlier call.
            pModel.Saved = false;
            if (pModel.Name != null)
            {
                pModel.Name = pModel.Name.Trim();
            }
            if (pModel.Description != null)
            {
                pModel.Description = pModel.Description.Trim();
            }

            string SQLstr;
            // The old active state is read from the cache before anything is written. The cache is
            // reloaded at the end of this method, so a later read would return the new value
            // instead. It stays null when the ID is new or the type is not in the cache, and the
            // update then counts as a plain change.
            bool? OldIsActive = null;

            if (pModel.ExpenseTypeID > 0)
            {
                var expenseType = GetExpenseType(pModel.ExpenseTypeID);
                if (expenseType != null)
                {
                    OldIsActive = expenseType.IsActive;
                }
            }

            // The ESD values are formatted once, before the branch, because the INSERT and UPDATE
            // texts both use them.
            string parmESDGoodsCode = DBUtils.SQLString(pModel.ESDGoodsCode, true);
            string parmESDIsService = DatabaseHandler.SQLBoolean(pModel.ESDIsService);
            string parmESDCategoryCode = DBUtils.SQLString(pModel.ESDCategoryCode, true);
            string parmESDMeasureUnit = DBUtils.SQLString(pModel.ESDMeasureUnit, true);
            string parmESDName = DBUtils.SQLString(pModel.ESDName, true);
            string parmESDInsurance = DatabaseHandler.SQLBoolean(pModel.ESDInsurance);
            string parmESDVATCategoryCode = DBUtils.SQLString(pModel.ESDVATCategoryCode, true);
            string parmESDIPLCategoryCode = DBUtils.SQLString(pModel.ESDIPLCategoryCode, true);
            string parmESDTLCategoryCode = DBUtils.SQLString(pModel.ESDTLCategoryCode, true);
            string parmESDExciseCategoryCode = DBUtils.SQLString(pModel.ESDExciseCategoryCode, true);
            string parmESDClassCode = DBUtils.SQLString(pModel.ESDClassCode, true);
            string parmESDOrigin = DBUtils.SQLString(pModel.ESDOrigin, true);
            string parmESDPackageUnit = DBUtils.SQLString(pModel.ESDPackageUnit, true);

            if (pModel.ExpenseTypeID <= 0)
            {
                // The new ID comes from SdlSequence before the insert and is written into the
                // model. Callers can read it from the returned model even if the insert fails.
                pModel.ExpenseTypeID = await SdlSequence.GetNextValue("SdlExpenseTypes");

                SQLstr = "INSERT INTO SdlExpenseTypes " +
                  "(ExpenseTypeID,Name,Description,IsCredit,IsTaxable,ShowRefund,IsActive,RepByEffDate,DisplayForStockVariance,TaxID" +
                  ",ESDGoodsCode" +
                  ",ESDIsService" +
                  ",ESDCategoryCode" +
                  ",ESDMeasureUnit" +
                  ",ESDName" +
                  ",ESDInsurance" +
                  ",ESDVATCategoryCode" +
                  ",ESDIPLCategoryCode" +
                  ",ESDTLCategoryCode" +
                  ",ESDExciseCategoryCode" +
                  ",ESDClassCode" +
                  ",ESDOrigin" +
                  ",ESDPackageUnit" +
                  ") VALUES (" +
                  pModel.ExpenseTypeID + "," +
                  DBUtils.SQLString(pModel.Name) + "," +
                  DBUtils.SQLString(pModel.Description, true) + "," +
                  DatabaseHandler.SQLBoolean(pModel.IsCredit) + "," +
                  DatabaseHandler.SQLBoolean(pModel.IsTaxable) + "," +
                  DatabaseHandler.SQLBoolean(pModel.ShowAsRefund) + "," +
                  DatabaseHandler.SQLBoolean(pModel.IsActive) + "," +
                  DatabaseHandler.SQLBoolean(pModel.RepByEffDate) + "," +
                  DatabaseHandler.SQLBoolean(pModel.DisplayForStockVariance) + "," +
                  DBUtils.SQLSetIdStr(pModel.TaxID) +
                  "," + parmESDGoodsCode +
                  "," + parmESDIsService +
                  "," + parmESDCategoryCode +
                  "," + parmESDMeasureUnit +
                  "," + parmESDName +
                  "," + parmESDInsurance +
                  "," + parmESDVATCategoryCode +
                  "," + parmESDIPLCategoryCode +
                  "," + parmESDTLCategoryCode +
                  "," + parmESDExciseCategoryCode +
                  "," + parmESDClassCode +
                  "," + parmESDOrigin +
                  "," + parmESDPackageUnit +
                  ")";

                // The activity text includes the trimmed name and description.
                activity = "User created expense type " + pModel.Name + " - " + pModel.Description + ".";
            }
            else
            {
                // The UPDATE sets every column, so any field left empty on the model overwrites
                // the stored value. The WHERE clause on ExpenseTypeID limits the change to that
                // one row.
                SQLstr = "UPDATE SdlExpenseTypes SET Name=" + DBUtils.SQLString(pModel.Name) +
                  ",Description=" + DBUtils.SQLString(pModel.Description, true) +
                  ",IsCredit=" + DatabaseHandler.SQLBoolean(pModel.IsCredit) +
                  ",IsTaxable=" + DatabaseHandler.SQLBoolean(pModel.IsTaxable) +
                  ",ShowRefund=" + DatabaseHandler.SQLBoolean(pModel.ShowAsRefund) +
                  ",IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive) +
                  ",RepByEffDate=" + DatabaseHandler.SQLBoolean(pModel.RepByEffDate) +
                  ",DisplayForStockVariance=" + DatabaseHandler.SQLBoolean(pModel.DisplayForStockVariance) +
                  ",TaxID=" + DBUtils.SQLSetIdStr(pModel.TaxID) +
                    ",ESDGoodsCode=" + parmESDGoodsCode +
                    ",ESDIsService=" + parmESDIsService +
                    ",ESDCategoryCode=" + parmESDCategoryCode +
                    ",ESDMeasureUnit=" + parmESDMeasureUnit +
                    ",ESDName=" + parmESDName +
                    ",ESDInsurance=" + parmESDInsurance +
                    ",ESDVATCategoryCode=" + parmESDVATCategoryCode +
                    ",ESDIPLCategoryCode=" + parmESDIPLCategoryCode +
                    ",ESDTLCategoryCode=" + parmESDTLCategoryCode +
                    ",ESDExciseCategoryCode=" + parmESDExciseCategoryCode +
                    ",ESDClassCode=" + parmESDClassCode +
                    ",ESDOrigin=" + parmESDOrigin +
                    ",ESDPackageUnit=" + parmESDPackageUnit +
                    " WHERE ExpenseTypeID=" + pModel.ExpenseTypeID;

                // Example: OldIsActive true and the model inactive gives "deactivated". Old false
                // and the model active gives "reactivated". Any other case, including an unknown
                // old state (null), gives "changed".
                if (OldIsActive == true && !pModel.IsActive)
                {
                    activity = "User deactivated expense type " + pModel.Name + " - " + pModel.Description + ".";
                }
                else if (OldIsActive == false && pModel.IsActive)
                {
                    activity = "User reactivated expense type " + pModel.Name + " - " + pModel.Description + ".";
                }
                else
                {
                    activity = "User changed expense type " + pModel.Name + " - " + pModel.Description + ".";
                }
            }

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    DB.CreateCommand(SQLstr);

                    // ExecuteNonQuery returns the number of affected rows. An UPDATE whose ID
                    // matches no row returns 0, which leaves Saved false without throwing.
                    pModel.Saved = await DB.ExecuteNonQuery() == 1;
                }
                catch (Exception E)
                {
                    throw new Exception("Could not save ExpenseTypeID=" + pModel.ExpenseTypeID, E);
                }
            }

            // The activity is recorded whether Saved ended up true or false. This step and the
            // cache reload only run when the statement above did not throw.
            await SdlActivityLog.AddActivity(activity, ActivityCategory.Setup, -1, pActiveUserID);

            // Update cache
            SdlCache.ExpenseTypes = await LoadAll();

            return pModel;
        }

        /// <summary>
        /// Scans the cached list and returns IsTaxable for the first type with this ID. An ID of 0
        /// or less, or one not in the cache, gives false.
        /// </summary>
        public static bool GetExpenseTypeIsTaxable(int expenseID)
        {
            if (expenseID > 0)
            {
                foreach (SdlExpenseTypeModel empty in SdlCache.ExpenseTypes)
                {
                    if (expenseID == empty.ExpenseTypeID)
                        return empty.IsTaxable;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the cached description, which LoadAll turns from NULL into an empty string. An
        /// ID that is not found, or one of 0 or less, also gives an empty string.
        /// </summary>
        public static string GetExpenseTypeDescription(int expenseID)
        {
            if (expenseID > 0)
            {
                foreach (SdlExpenseTypeModel empty in SdlCache.ExpenseTypes)
                {
                    if (expenseID == empty.ExpenseTypeID)
                        return empty.Description;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the cached model object itself, so changes made to it by a caller also change
        /// the cache. Returns null for IDs of 0 or less and for IDs not in the cache. Save uses it
        /// to read the old IsActive value.
        /// </summary>
        public static SdlExpenseTypeModel GetExpenseType(int pExpenseID)
        {
            if (pExpenseID > 0)
            {
                foreach (SdlExpenseTypeModel empty in SdlCache.ExpenseTypes)
                {
                    if (pExpenseID == empty.ExpenseTypeID)
                        return empty;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the cached name, or an empty string when the ID is 0 or less or is not found.
        /// </summary>
        public static string GetExpenseTypeName(int expenseID)
        {
            if (expenseID > 0)
            {
                foreach (SdlExpenseTypeModel empty in SdlCache.ExpenseTypes)
                {
                    if (expenseID == empty.ExpenseTypeID)
                        return empty.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the fixed text " (6) ", with a space on each side so it can be dropped straight
        /// into SQL, for example after NOT IN.
        /// </summary>
        public static string GetExpensePayments()
        {
            return " (" + 6.ToString() + ") ";
        }

        /// <summary>
        /// Returns an empty string when every listed expense type has its required ESD fields.
        /// Otherwise it returns a message naming each type and its missing fields. The required
        /// fields are goods code, ESD name, category code and class code. IDs of 0 or less and IDs
        /// not in the cache are skipped.
        /// </summary>
        public static string CheckExpenseTypesESDInfo(List<int> pExpenseTypeIDs)
        {
            // Results are keyed by expense type name, so two IDs that share a name are reported
            // under one entry.
            Dictionary<string, string> expTypeESDinfo = new Dictionary<string, string>();
            foreach (var expenseTypeID in pExpenseTypeIDs)
            {
                if (expenseTypeID > 0)
                {
                    var expense = SdlCache.ExpenseTypes.Find(et => et.ExpenseTypeID == expenseTypeID);
                    // A name already in the dictionary was already reported, so a repeated ID is
                    // not checked again. A type with no missing fields is never added, so a repeat
                    // of it is checked again and again adds nothing.
                    if (expense != null && !expTypeESDinfo.ContainsKey(expense.Name))
                    {
                        // Check Mandatory Expense Type ESD details
                        if (string.IsNullOrEmpty(expense.ESDGoodsCode))
                        {
                            // The missing goods code is reported to the user under the label
                            // "Service Code".
                            string value = "Service Code";

                            // The first missing field creates the entry and each later one is
                            // appended to it. For example, a type named Fuel that lacks both its
                            // goods code and its class code ends with the value "Service Code,
                            // Class Code".
                            if (expTypeESDinfo.ContainsKey(expense.Name))
                            {
                                expTypeESDinfo[expense.Name] = addToString(expTypeESDinfo[expense.Name], value);
                            }
                            else
                            {
                                expTypeESDinfo.Add(expense.Name, value);
                            }
                        }

                        if (string.IsNullOrEmpty(expense.ESDName))
                        {
                            string value = "Name";

                            if (expTypeESDinfo.ContainsKey(expense.Name))
                            {
                                expTypeESDinfo[expense.Name] = addToString(expTypeESDinfo[expense.Name], value);
                            }
                            else
                            {
                                expTypeESDinfo.Add(expense.Name, value);
                            }
                        }

                        if (string.IsNullOrEmpty(expense.ESDCategoryCode))
                        {
                            string value = "Category Code";

                            if (expTypeESDinfo.ContainsKey(expense.Name))
                            {
                                expTypeESDinfo[expense.Name] = addToString(expTypeESDinfo[expense.Name], value);
                            }
                            else
                            {
                                expTypeESDinfo.Add(expense.Name, value);
                            }
                        }

                        if (string.IsNullOrEmpty(expense.ESDClassCode))
                        {
                            string value = "Class Code";

                            if (expTypeESDinfo.ContainsKey(expense.Name))
                            {
                                expTypeESDinfo[expense.Name] = addToString(expTypeESDinfo[expense.Name], value);
                            }
                            else
                            {
                                expTypeESDinfo.Add(expense.Name, value);
                            }
                        }
                    }
                }
            }

            // Only types with at least one missing field are in the dictionary, so any key means
            // the invoice should be blocked.
            if (expTypeESDinfo.Keys.Count() > 0)
            {
                string infoStr = string.Empty;
                foreach (KeyValuePair<string, string> entry in expTypeESDinfo)
                {
                    // Each entry becomes a line with the name in HTML strong tags and the missing
                    // fields in brackets. For the example above, that is "<strong>Fuel:</strong>
                    // (Service Code, Class Code)" followed by a newline.
                    infoStr += "<strong>" + entry.Key + ":</strong> (" + entry.Value + ") \n";
                }

                // The list of entries is placed between a fixed header and a fixed closing
                // instruction.
                return "The following expense Type(s) are missing the required ESD field(s) setup: \n" + infoStr + "Update these expense types with the necessary ESD details before creating the invoice.";
            }

            return string.Empty;
        }

        /// <summary>
        /// Joins two labels with ", ", or returns the new label alone when the existing text is
        /// empty. This keeps a comma from leading the list.
        /// </summary>
        private static string addToString(string existingString, string newString)
        {
            string result = existingString.Length > 0 ? existingString + ", " + newString : newString;
            return result ?? "";
        }
    }
}
