/*
 * Manages rows of SxModifierRules, each linking a rule definition from SdlModifierRules to a
 * product with an optional time range, replacement values and weekday flags. LoadByWhere joins the
 * two tables, appends a caller-built filter and fills placeholders in each rule's description with
 * that row's values; Load and the two-argument LoadAll only build that filter. Save and SaveAll
 * choose INSERT or UPDATE by ActiveRuleID (the LinkID column), take new ids from SdlSequence and
 * write an activity entry for each successful write; SaveAll runs its whole list in one
 * transaction. CheckRuleExists builds a condition for conflicting active links and passes it to
 * DBUtils.Exists.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Implements the Modifier Rules table of Lordalia's SDL business classes 
    /// </summary>
    public class SdlModifierRules
    {
        /// <summary>
        /// Load a modifier rule
        /// </summary>
        /// <param name="pActiveRuleID">Rule to load. If no value passed then blank record is returned.</param>
        /// <returns>SdlModifierRulesModel or empty SdlModifierRulesModel</returns>
        public static async Task<SdlModifierRulesModel> Load(int pActiveRuleID)
        {
            // An id of zero or less returns a blank model without a query. A positive id with no
            // matching row also returns a blank model, through the ?? on the next line.
            if (pActiveRuleID > 0)
            {
                // ActiveRuleID is filled from the LinkID column, so the id is matched against that
                // column, qualified because the query joins two tables.
                return (await LoadByWhere(@" WHERE SxModifierRules.LinkID =" + pActiveRuleID.ToString()))?.FirstOrDefault() ?? new SdlModifierRulesModel();
            }
            else
            {
                return new SdlModifierRulesModel();
            }
        }

        /// <summary>
        /// Return all modifier rules, optionally for a product.
        /// </summary>
        /// <param name="pProductID">Product to load rules for</param>
        /// <param name="pInclInActive">Return ALL Rules</param>
        /// <returns>Returns list of SdlModifierRulesModel</returns>
        public static async Task<List<SdlModifierRulesModel>> LoadAll(int pProductID, bool pInclInActive)
        {
            // Delegates unchanged to the private loadAll.
            return await loadAll(pProductID, pInclInActive);
        }

        /// <summary>
        /// Return all Modifier Rules
        /// </summary>
        /// <param name="pProductID">Product</param>
        /// <param name="pInclInActive">Return ALL Rules</param>
        /// <returns>Returns list of SdlModifierRulesModel</returns>
        private static async Task<List<SdlModifierRulesModel>> loadAll(int pProductID, bool pInclInActive)
        {
            // Runs a query so that the list only retrieves what we require
            if (pProductID > 0)
            {
                // For example, product 12 with inactive rules excluded gives " WHERE
                // SxModifierRules.ProductID =12 AND IsActive = " followed by the SQLBoolean text
                // for true.
                return await LoadByWhere(@" WHERE SxModifierRules.ProductID =" + pProductID.ToString() + ((!pInclInActive) ? " AND IsActive = " + DatabaseHandler.SQLBoolean(true) : ""));
            }
            else
            {
                // With no product, the filter is either active-only or the empty string, and the
                // empty string returns every link row.
                return await LoadByWhere((!pInclInActive) ? " WHERE IsActive = " + DatabaseHandler.SQLBoolean(true) : "");
            }
        }


        /// <summary>
        /// Return a list of Modifiers from the ModifierRules.
        /// </summary>
        ///<param name="pWhere">Where Clause to fetch records accordingly</param>
        /// <returns>Returns list of SdlModifierRulesModel</returns>
        public static async Task<List<SdlModifierRulesModel>> LoadByWhere(string pWhere)
        {
            // Create an empty list of the ModifierRules
            List<SdlModifierRulesModel> modifierRules = new List<SdlModifierRulesModel>();
            // pWhere is appended after the join exactly as given, so it must be empty or start
            // with WHERE. ModifierRuleID exists in both joined tables and needs a table prefix
            // inside a filter. Column 10 comes from a subquery over SdVenues and is the same value
            // on every row.
            try
            {
                // SQL query to retrieve records from the ModifierRules based on the requirements

                string sqlStr = "SELECT SxModifierRules.LinkID " +
                                      ",SxModifierRules.ModifierRuleID " +
                                      ",ProductID " +
                                      ",ValueFrom" +
                                      ",ValueTo" +
                                      ",ReplaceValueX" +
                                      ",ReplaceValueY" +
                                      ",WeekDays" +
                                      ",IsActive" +
                                      ",SdlModifierRules.RuleDescription" +
                                      ",(SELECT CurrencySymbol FROM SdVenues WITH (NOLOCK) WHERE VenueID > 0)" +
                                " FROM SxModifierRules WITH (NOLOCK) " +
                                " INNER JOIN SdlModifierRules WITH (NOLOCK) on SdlModifierRules.ModifierRuleID = SxModifierRules.ModifierRuleID " +
                                pWhere;

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // Creates a command and opens reader to execute queries
                    DB.CreateCommand(sqlStr);

                    // The reads below use the positions of the SELECT list, from LinkID at 0 to
                    // the currency symbol at 10.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Read all the records which is retrieved in DATA
                        while (await SQLdta.ReadAsync())
                        {
                            // Create an empty instance of SdlModifierRulesModel which holds all the required fields to fill in with the records
                            SdlModifierRulesModel modifierRule = new SdlModifierRulesModel();


                            // Set the values to the properties in SdlModifierRulesModel using the appropriate records from the reader
                            modifierRule.ActiveRuleID = await DB.SQLGetId(SQLdta, 0);
                            modifierRule.ModifierRuleID = await DB.SQLGetId(SQLdta, 1);
                            modifierRule.ProductID = await DB.SQLGetId(SQLdta, 2);
                            modifierRule.ValueFrom = await DB.SQLGetString(SQLdta, 3);
                            modifierRule.ValueTo = await DB.SQLGetString(SQLdta, 4);
                            modifierRule.ReplaceValueX = await DB.SQLGetString(SQLdta, 5);
                            // ReplaceValueY is read as a decimal and formatted with two decimals,
                            // so a stored 5 becomes "5.00" before it is used in the description.
                            modifierRule.ReplaceValueY =  (await DB.SQLGetDecimal(SQLdta, 6)).ToString("0.00");
                            modifierRule.WeekDays = await DB.SQLGetString(SQLdta, 7);
                            modifierRule.IsActive = await DB.SQLGetBoolean(SQLdta, 8);
                            modifierRule.Description = await DB.SQLGetString(SQLdta, 9);
                            string Currency = await DB.SQLGetString(SQLdta, 10);
                            // Placeholder substitution runs only when the rule has a description.
                            // Rows without one keep an empty Description.
                            if (!string.IsNullOrEmpty(modifierRule.Description))
                            {
                                // "(x)" becomes ReplaceValueX exactly as stored.
                                modifierRule.Description = modifierRule.Description.Replace("(x)", modifierRule.ReplaceValueX);
                                if (!string.IsNullOrEmpty(Currency))
                                    Currency = Currency.Trim();
                                // With a currency symbol of "$" and a Y of 5 this turns "(R y)"
                                // into "$ 5.00". An empty symbol still leaves the separating
                                // space.
                                modifierRule.Description = modifierRule.Description.Replace("(R y)", Currency + " " + modifierRule.ReplaceValueY);
                                // "(y%)" takes the same formatted value, for example "5.00%".
                                modifierRule.Description = modifierRule.Description.Replace("(y%)", modifierRule.ReplaceValueY + "%");
                                // Both bounds are needed to fill "(From)" and "(To)". Without
                                // them, only the exact phrase "between (From) and (To)" is
                                // rewritten, to "entire day".
                                if (!string.IsNullOrEmpty(modifierRule.ValueFrom) && !string.IsNullOrEmpty(modifierRule.ValueTo))
                                {
                                    modifierRule.Description = modifierRule.Description.Replace("(From)", modifierRule.ValueFrom);
                                    modifierRule.Description = modifierRule.Description.Replace("(To)", modifierRule.ValueTo);
                                }
                                else
                                {
                                    modifierRule.Description = modifierRule.Description.Replace("between (From) and (To)", "entire day");
                                }                                
                            }
                            modifierRules.Add(modifierRule);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Load failures are logged with the Normal log type, then rethrown inside a new
                // exception.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Normal, "", ex);
                throw new Exception("Could not load modifier rules", ex);
            }
            return modifierRules;
        }


        /// <summary>
        /// Saves a modifier rule to the database.
        /// </summary>
        /// <param name="pModel">Model of modifier rule save.</param>
        /// <param name="pActiveUser">Logged in user</param>
        public static async Task<SdlModifierRulesModel> Save(SdlModifierRulesModel pModel, int pActiveUser)
        {
            pModel.Saved = false;
            // isNew is taken before ActiveRuleID is replaced by a sequence value. After that the
            // id is positive and the model would look like an update when the activity entry is
            // chosen.
            bool isNew = (pModel.ActiveRuleID <= 0);

            string sqlStr;
            if (pModel.ActiveRuleID <= 0)
            {
                // The new LinkID is stored on the model before the INSERT runs and stays there
                // even if the INSERT fails.
                pModel.ActiveRuleID = await SdlSequence.GetNextValue("SxModifierRules");
                // The ids and the IsActive flag go in as parameters. The five text fields are
                // written into the SQL through DBUtils.SQLString with true as its second argument.
                sqlStr = @"INSERT INTO SxModifierRules ( LinkID ,ModifierRuleID ,ProductID ,ValueFrom,ValueTo,ReplaceValueX,ReplaceValueY,WeekDays,IsActive) " +
                         "VALUES ( @LinkID ,@ModifierRuleID ,@ProductID ," + DBUtils.SQLString(pModel.ValueFrom, true) + "," + DBUtils.SQLString(pModel.ValueTo, true) + "," + DBUtils.SQLString(pModel.ReplaceValueX, true) + "," + DBUtils.SQLString(pModel.ReplaceValueY, true) + "," + DBUtils.SQLString(pModel.WeekDays, true) + ",@IsActive)";

            }
            else
            {
                // The UPDATE is keyed on LinkID and overwrites every other column from the model.
                sqlStr = @"UPDATE SxModifierRules SET  ModifierRuleID=@ModifierRuleID ,ProductID=@ProductID,ValueFrom=" + DBUtils.SQLString(pModel.ValueFrom, true) + ",ValueTo=" + DBUtils.SQLString(pModel.ValueTo, true) + ",ReplaceValueX=" + DBUtils.SQLString(pModel.ReplaceValueX, true) + ",ReplaceValueY=" + DBUtils.SQLString(pModel.ReplaceValueY, true) + ",WeekDays=" + DBUtils.SQLString(pModel.WeekDays, true) + ",IsActive=@IsActive WHERE LinkID = @LinkID";
            }

            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            try
            {
                // Create SQL command and add in the parameters
                DB.CreateCommand(sqlStr);
                // The same four parameters serve both statements, since both the INSERT and the
                // UPDATE text use each of them.
                DB.AddParameter("@IsActive", DbType.Boolean, pModel.IsActive, ParameterDirection.Input);
                DB.AddParameter("@ModifierRuleID", DbType.Int32, pModel.ModifierRuleID, ParameterDirection.Input);
                DB.AddParameter("@ProductID", DbType.Int32, pModel.ProductID, ParameterDirection.Input);
                DB.AddParameter("@LinkID", DbType.Int32, pModel.ActiveRuleID, ParameterDirection.Input);

                // Execute the query and set the saved flag of the parameter to true if > 0 records was saved.
                pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "", ex);
                throw new Exception("Could not save modifier rule", ex);
            }
            finally
            {
                // The handler is released before the activity entry is written, so that entry is
                // not part of the rule write.
                DB?.Dispose();
            }

            // log the activity when saved
            if (pModel.Saved)
                if (isNew)
                {
                    // The entry depends only on isNew and IsActive: a new link logs "added", any
                    // saved update of an active link logs "re-instated", and an update of an
                    // inactive one logs "removed".
                    await SdlActivityLog.AddActivity("User added modifier rule (" + pModel.Description + ")", ActivityCategory.Marketing, -1, pActiveUser);
                }
                else if (pModel.IsActive)// if status is active changed to true then it is being re-instated
                {
                    await SdlActivityLog.AddActivity("User re-instated modifier rule (" + pModel.Description + ")", ActivityCategory.Marketing, -1, pActiveUser);
                }
                else
                {
                    await SdlActivityLog.AddActivity("User removed modifier rule (" + pModel.Description + ")", ActivityCategory.Marketing, -1, pActiveUser);
                }
            return pModel;
        }

        /// <summary>
        /// Save a list of modifier rules in a transaction
        /// </summary>
        /// <param name="pModifierRules">List of modifier rules</param>
        /// <param name="pActiveUser">Logged in user</param>
        /// <returns>List of saved modifier rules</returns>
        public static async Task<List<SdlModifierRulesModel>> SaveAll(List<SdlModifierRulesModel> pModifierRules, int pActiveUser)
        {
            // Set when a statement changes anything other than exactly one row.
            bool saveError = false;

            DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            // The transaction starts before the list is checked, so a null or empty list commits
            // an empty transaction and returns the input unchanged.
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                if (pModifierRules != null && pModifierRules.Count > 0)
                {
                    foreach (SdlModifierRulesModel rule in pModifierRules)
                    {
                        rule.Saved = false;
                        bool isNew = (rule.ActiveRuleID <= 0);

                        string sqlStr;
                        if (rule.ActiveRuleID <= 0)
                        {
                            // As in Save, the new id is put on the model before its statement
                            // runs, and it stays there if the transaction is later rolled back.
                            rule.ActiveRuleID = await SdlSequence.GetNextValue("SxModifierRules");
                            sqlStr = @"INSERT INTO SxModifierRules ( LinkID ,ModifierRuleID ,ProductID ,ValueFrom,ValueTo,ReplaceValueX,ReplaceValueY,WeekDays,IsActive) " +
                                     "VALUES ( @LinkID ,@ModifierRuleID ,@ProductID ," + DBUtils.SQLString(rule.ValueFrom, true) + "," + DBUtils.SQLString(rule.ValueTo, true) + "," + DBUtils.SQLString(rule.ReplaceValueX, true) + "," + DBUtils.SQLString(rule.ReplaceValueY, true) + "," + DBUtils.SQLString(rule.WeekDays, true) + ",@IsActive)";

                        }
                        else
                        {
                            sqlStr = @"UPDATE SxModifierRules SET  ModifierRuleID=@ModifierRuleID ,ProductID=@ProductID,ValueFrom=" + DBUtils.SQLString(rule.ValueFrom, true) + ",ValueTo=" + DBUtils.SQLString(rule.ValueTo, true) + ",ReplaceValueX=" + DBUtils.SQLString(rule.ReplaceValueX, true) + ",ReplaceValueY=" + DBUtils.SQLString(rule.ReplaceValueY, true) + ",WeekDays=" + DBUtils.SQLString(rule.WeekDays, true) + ",IsActive=@IsActive WHERE LinkID = @LinkID";
                        }
                        // Create SQL command and add in the parameters
                        DB.CreateCommand(sqlStr, dbTran);
                        // CreateCommand was given dbTran, so each rule's statement runs inside the
                        // shared transaction.
                        DB.AddParameter("@IsActive", DbType.Boolean, rule.IsActive, ParameterDirection.Input);
                        DB.AddParameter("@ModifierRuleID", DbType.Int32, rule.ModifierRuleID, ParameterDirection.Input);
                        DB.AddParameter("@ProductID", DbType.Int32, rule.ProductID, ParameterDirection.Input);
                        DB.AddParameter("@LinkID", DbType.Int32, rule.ActiveRuleID, ParameterDirection.Input);

                        // A count other than 1, such as 0 for an UPDATE whose LinkID has no row,
                        // stops the loop. The rules after it are not processed and the whole batch
                        // is rolled back.
                        if ((await DB.ExecuteNonQuery()) != 1)
                        {
                            saveError = true;
                            break;
                        }

                        rule.Saved = true;
                        if (isNew)
                        {
                            // The activity entry uses the same handler and transaction, so it is
                            // committed or rolled back together with the rule rows.
                            await SdlActivityLog.AddActivity("User added modifier rule (" + rule.Description + ")", ActivityCategory.Marketing, -1, pActiveUser, DB, dbTran);
                        }
                        else if (rule.IsActive)// if status is active changed to true then it is being re-instated
                        {
                            await SdlActivityLog.AddActivity("User re-instated modifier rule (" + rule.Description + ")", ActivityCategory.Marketing, -1, pActiveUser, DB, dbTran);
                        }
                        else
                        {
                            await SdlActivityLog.AddActivity("User removed modifier rule (" + rule.Description + ")", ActivityCategory.Marketing, -1, pActiveUser, DB, dbTran);
                        }
                    }
                }

                // A failed row rolls back without throwing. Rules saved before it keep Saved true
                // even though their rows are rolled back, and rules after it keep the Saved value
                // they came in with.
                if (saveError) { dbTran.Rollback(); } else { dbTran.Commit(); }
            }
            catch (Exception ex)
            {
                // A DbTransaction's Connection is null once it has been committed or rolled back,
                // so this only rolls back a transaction that is still open.
                if (dbTran?.Connection != null) { dbTran.Rollback();}
                // This path rethrows without writing a log entry.
                throw new Exception("Could not save modifier rules", ex);
            }
            finally
            {
                // The transaction is disposed before the handler that owns its connection.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            // The same list instance comes back, with new ids and Saved flags set on its items in
            // place.
            return pModifierRules;

        }

        /// <summary>
        /// Return all Modifier Rules
        /// </summary>
        /// <returns>Returns list of SdlModifierRulesModel</returns>
        public static async Task<List<SdlModifierRulesModel>> LoadAll()
        {
            // Create an empty list of Modifier Rules
            List<SdlModifierRulesModel> modifierRules = new List<SdlModifierRulesModel>();
            // Reads only the rule definitions, so the link fields of each model keep their
            // defaults and no product or time filter applies.
            try
            {
                // SQL command to get all the modifier rules 
                string sqlStr = "SELECT ModifierRuleID" +
                                      " ,RuleDescription" +
                                " FROM SdlModifierRules WITH (NOLOCK)" ;

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // Creates a command and opens reader to execute queries
                    DB.CreateCommand(sqlStr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {

                        // Read all the records which is retrieved in DATA
                        while (await SQLdta.ReadAsync())
                        {
                            // Create an empty instance of SdlModifierRulesModel which holds all the required fields to fill in with the records
                            SdlModifierRulesModel modifierRule = new SdlModifierRulesModel();

                            // Set the values to the properties in SdlModifierRulesModel using the appropriate records from the reader
                            modifierRule.ModifierRuleID = await DB.SQLGetId(SQLdta, 0);
                            // The description is returned as stored, with its placeholders not
                            // filled.
                            modifierRule.Description = await DB.SQLGetString(SQLdta, 1);

                            // Add the instance of SdlModifierRulesModel filled in with values into the list
                            modifierRules.Add(modifierRule);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged with the Normal log type, as in LoadByWhere.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Normal, "", ex);
                throw new Exception("Could not load modifier rules", ex);
            }
            return modifierRules;
        }

        /// <summary>
        /// Sets Result to true when another active link of the same rule definition shares at least
        /// one weekday with the model, overlaps its time range when both bounds are given, and, for
        /// a positive ProductID, is on the same product. Any error also sets Result to true, with
        /// an empty MessageText.
        /// </summary>
        public static async Task<ResponseStruct> CheckRuleExists(SdlModifierRulesModel pModel)
        {
            bool exists = false;
            ResponseStruct resp = new ResponseStruct { Result = exists, MessageText = string.Empty };
            try
            {
                // The condition text begins with WHERE and, at this point, matches only active
                // links of the same rule definition.
                string SQLstr = "WHERE ModifierRuleID=" + pModel.ModifierRuleID.ToString() + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

                if (pModel.ActiveRuleID > 0)
                {
                    // When the link already has an id, its own row is excluded so it does not
                    // conflict with itself.
                    SQLstr += " AND LinkID <> " + pModel.ActiveRuleID.ToString();
                }
                // The time test runs only when both bounds are given. Without it, any active link
                // of this rule on a shared weekday counts as a conflict. Existing links with a
                // missing bound always count as overlapping.
                if (!string.IsNullOrEmpty(pModel.ValueFrom) && !string.IsNullOrEmpty(pModel.ValueTo) )
                {
                    SQLstr = SQLstr + " AND ((ValueFrom IS NULL) OR (ValueTo IS NULL) OR";
                    SQLstr = SQLstr + " ((ValueFrom IS NOT NULL) AND (ValueTo IS NOT NULL)";
                    // Each time is appended to the date part of @CurrentDate so the values compare
                    // as datetimes. A conflict needs existing From earlier than the new To and
                    // existing To later than the new From. With an existing 08:00 to 12:00, a new
                    // 11:00 to 14:00 conflicts, but 12:00 to 14:00 does not, because 12:00 > 12:00
                    // is false.
                    SQLstr = SQLstr + string.Format(" AND (CONVERT(DATETIME, Convert(varchar(12), @CurrentDate,100) + ValueFrom, 100) < CONVERT(DATETIME, Convert(varchar(12), @CurrentDate,100)  + '{0}', 100)", DBUtils.SQLStringPar(pModel.ValueTo));
                    SQLstr = SQLstr + string.Format(" AND CONVERT(DATETIME, Convert(varchar(12), @CurrentDate,100) + ValueTo, 100) > CONVERT(DATETIME, Convert(varchar(12), @CurrentDate,100)  + '{0}', 100))))", DBUtils.SQLStringPar(pModel.ValueFrom));
                }
                // WeekDays holds one-character flags separated by commas, so the flag at index cnt
                // is character (cnt*2)+1 of the stored string. For "0,1,0,0,0,0,1" the flags at
                // index 1 and 6 add SUBSTRING positions 3 and 13, joined by OR.
                string[] weekDays = pModel.WeekDays.Split(',');
                bool added = false;
                SQLstr += " AND (";
                for (int cnt = 0; cnt < weekDays.Length; cnt++)
                {
                    if (weekDays[cnt] == "1")
                    {
                        if (added)
                        {
                            SQLstr += " OR ";
                        }
                        SQLstr += string.Format("(SUBSTRING(WeekDays,{0},1) = '1')", ((cnt * 2) + 1));
                        added = true;
                    }
                }

                SQLstr += ")";

                // The date is passed only when the time-range block added @CurrentDate; otherwise
                // null is passed.
                DateTime? CurrentDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
                // add the currentdate parameter only when required
                CurrentDate = SQLstr.Contains("@CurrentDate") ? CurrentDate : null;

                if (pModel.ProductID > 0)
                {
                    // The product condition is added after the weekday group. With no product,
                    // links on any product can conflict.
                    SQLstr = SQLstr + " AND ProductID =" + pModel.ProductID.ToString();
                }

                // The finished condition is checked against SxModifierRules together with the
                // optional date value.
                if (await DBUtils.Exists("SxModifierRules", SQLstr, CurrentDate))
                {
                    // With no time range the message shows empty bounds, as in "for period  to ".
                    string msg = "Rule has already been applied for period " + pModel.ValueFrom + " to " + pModel.ValueTo;
                    if(pModel.ProductID > 0)
                    {
                       msg = msg + " for " + SdhProduct.GetProductName(pModel.ProductID);
                    }
                    resp.MessageText = msg + ". The same rule cannot be applied twice with the same replacement values.";
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Normal, "", ex);
                // A failed check is treated as a conflict and blocks the caller, but it sets no
                // message text.
                exists = true;
            }
            resp.Result = exists;
            return resp;
        }
    }

}
