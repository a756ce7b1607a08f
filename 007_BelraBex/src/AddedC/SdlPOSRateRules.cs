/*
 * Reads, checks and saves the venue's POS rate rules, and charges the specials they define onto a
 * POS tab. LoadAll builds a WHERE clause and hands it to loadByWhere, which maps each row to a
 * model. Load and CheckRuleExist read through LoadAll, and so does ChargePosRateRule when the
 * struct brings no rules. ChargePosRateRule filters rules through PosRateRuleValid, picks the
 * tab's unused matching sale lines, saves a free-product or discount transaction and links the
 * used lines to it; ResetChargedRateRuleProducts removes that link again. The private helpers
 * parse times and compare terminal lists, week-day flags and time ranges.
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
    /// The POS rate rules (specials) of the venue: table SxPOSRateRules, one row (LinkID = ActiveRuleID) per rule,
    /// POSRateRuleID = the rule's type (POSRateRuleType). Read the way SxModifierRules is read (SdlModifierRules):
    /// ValueFrom/ValueTo a time of day (both empty = the entire day), WeekDays seven "0"/"1" flags separated by commas, Sunday first.
    /// </summary>
    public class SdlPOSRateRules
    {
        /// <summary>
        /// All rules, optionally of one product, with the names of their product, category and sub category.
        /// </summary>
        /// <param name="pProductID">Product to load the rules of; -1 for all</param>
        /// <param name="pLoadNames">Fill ProductName, CategoryName and SubCategoryName</param>
        /// <param name="pInclInActive">Return inactive rules too</param>
        /// <param name="pTerminalNo">Only the rules of this terminal (rules without a terminal apply to all); empty for all</param>
        public static async Task<List<SdlPOSRateRulesModel>> LoadAll(int pProductID, bool pLoadNames, bool pInclInActive, string pTerminalNo)
        {
            // An always-true start lets each filter below be appended with AND, whichever of them
            // apply.
            string where = " WHERE 1=1";
            // Zero or any negative ID, not only -1, skips the product filter.
            if (pProductID > 0)
                where += " AND SxPOSRateRules.ProductID=" + pProductID.ToString();
            if (!pInclInActive)
                where += " AND SxPOSRateRules.IsActive=" + DatabaseHandler.SQLBoolean(true);
            // The stored list loses its spaces and both sides are wrapped in commas, so a terminal
            // matches only a whole entry: terminal '2' against TerminalNo '1, 2' tests ',1,2,'
            // LIKE '%,2,%' and passes, while TerminalNo '12' gives ',12,' and fails. Rules with a
            // NULL or empty TerminalNo always pass.
            if (!string.IsNullOrWhiteSpace(pTerminalNo))
                where += " AND (ISNULL(SxPOSRateRules.TerminalNo,'')='' OR ','+REPLACE(SxPOSRateRules.TerminalNo,' ','')+',' LIKE '%,'+" + DBUtils.SQLString(pTerminalNo.Trim(), false) + "+',%')";

            // Ordering by type and then LinkID fixes the order in which ChargePosRateRule tries
            // the rules.
            return await loadByWhere(where + " ORDER BY SxPOSRateRules.POSRateRuleID, SxPOSRateRules.LinkID", pLoadNames);
        }

        /// <summary>
        /// All rules, inactive ones too, with their names.
        /// </summary>
        public static async Task<List<SdlPOSRateRulesModel>> Load()
        {
            return await LoadAll(-1, true, true, string.Empty);
        }

        private static async Task<List<SdlPOSRateRulesModel>> loadByWhere(string pWhere, bool pLoadNames)
        {
            List<SdlPOSRateRulesModel> rules = new List<SdlPOSRateRulesModel>();
            try
            {
                // The reader below reads by column index, so the three optional name subqueries
                // must stay last, at 15 to 17, and they are selected only when pLoadNames is set.
                // CategoryName comes from the product type table.
                string sqlStr = "SELECT SxPOSRateRules.LinkID,SxPOSRateRules.POSRateRuleID,SxPOSRateRules.RateID,SxPOSRateRules.ProductID,SxPOSRateRules.ProductTypeID,SxPOSRateRules.SubCategoryID" +
                                ",SxPOSRateRules.ValueFrom,SxPOSRateRules.ValueTo,SxPOSRateRules.ReplaceValue1,SxPOSRateRules.ReplaceValue2,SxPOSRateRules.ReplaceValue3,SxPOSRateRules.ReplaceValue4" +
                                ",SxPOSRateRules.WeekDays,SxPOSRateRules.IsActive,SxPOSRateRules.TerminalNo" +
                                (pLoadNames ? ",(SELECT P.Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SxPOSRateRules.ProductID)" +
                                              ",(SELECT PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID=SxPOSRateRules.ProductTypeID)" +
                                              ",(SELECT SC.Name FROM SdlSubCategories SC WITH (NOLOCK) WHERE SC.SubCategoryID=SxPOSRateRules.SubCategoryID)" : "") +
                                " FROM SxPOSRateRules WITH (NOLOCK)" + pWhere;

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlPOSRateRulesModel rule = new SdlPOSRateRulesModel();
                            // LinkID becomes ActiveRuleID, the key Save and CheckRuleExist work
                            // with; POSRateRuleID holds the rule's type.
                            rule.ActiveRuleID = await DB.SQLGetId(SQLdta, 0);
                            rule.POSRateRuleID = await DB.SQLGetId(SQLdta, 1);
                            rule.RateID = await DB.SQLGetId(SQLdta, 2);
                            rule.ProductID = await DB.SQLGetId(SQLdta, 3);
                            rule.ProductTypeID = await DB.SQLGetId(SQLdta, 4);
                            rule.SubCategoryID = await DB.SQLGetId(SQLdta, 5);
                            rule.ValueFrom = await DB.SQLGetString(SQLdta, 6);
                            rule.ValueTo = await DB.SQLGetString(SQLdta, 7);
                            rule.ReplaceValue1 = await DB.SQLGetString(SQLdta, 8);
                            rule.ReplaceValue2 = await DB.SQLGetString(SQLdta, 9);
                            rule.ReplaceValue3 = await DB.SQLGetDecimal(SQLdta, 10);
                            rule.ReplaceValue4 = await DB.SQLGetDecimal(SQLdta, 11);
                            rule.WeekDays = await DB.SQLGetString(SQLdta, 12);
                            rule.IsActive = await DB.SQLGetBoolean(SQLdta, 13);
                            rule.TerminalNo = await DB.SQLGetString(SQLdta, 14);
                            if (pLoadNames)
                            {
                                rule.ProductName = await DB.SQLGetString(SQLdta, 15);
                                rule.CategoryName = await DB.SQLGetString(SQLdta, 16);
                                rule.SubCategoryName = await DB.SQLGetString(SQLdta, 17);
                            }
                            // A type outside POSRateRuleType gets an empty Description, and
                            // ChargePosRateRule then falls back to the type's own text.
                            rule.Description = Enum.IsDefined(typeof(POSRateRuleType), rule.POSRateRuleID) ? ((POSRateRuleType)rule.POSRateRuleID).ToString() : string.Empty;
                            rules.Add(rule);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under the active venue and rethrown wrapped, so the
                // original exception reaches callers as InnerException.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS, "", ex);
                throw new Exception("Could not load POS rate rules", ex);
            }
            return rules;
        }

        /// <summary>
        /// Whether another active rule of the same type, product, category and sub category overlaps this one in time of day and week days.
        /// </summary>
        public static async Task<bool> CheckRuleExist(SdlPOSRateRulesModel pRule)
        {
            // Only active rules are compared and no names are loaded. The rule itself is left out
            // by ActiveRuleID, so an update does not clash with its own stored row. An empty
            // terminal list on either side counts as overlapping.
            var others = (await LoadAll(-1, false, false, string.Empty)).Where(R => R.ActiveRuleID != pRule.ActiveRuleID &&
                R.POSRateRuleID == pRule.POSRateRuleID && R.ProductID == pRule.ProductID && R.ProductTypeID == pRule.ProductTypeID &&
                R.SubCategoryID == pRule.SubCategoryID && terminalsOverlap(R.TerminalNo, pRule.TerminalNo));
            foreach (var other in others)
            {
                // A clash needs both a shared week day and overlapping times; e.g. Monday to
                // Friday 10:00-12:00 against Saturday 11:00-13:00 share no day, so there is no
                // clash.
                if (weekDaysOverlap(other.WeekDays, pRule.WeekDays) && timesOverlap(other, pRule))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds (ActiveRuleID &lt;= 0) or updates a rule.
        /// </summary>
        public static async Task<SdlPOSRateRulesModel> Save(SdlPOSRateRulesModel pModel, int pActiveUserID)
        {
            // Saved is reset first, so a write that fails or changes no row leaves it false for
            // the caller.
            pModel.Saved = false;
            bool isNew = pModel.ActiveRuleID <= 0;
            string sqlStr;
            if (isNew)
            {
                // A new rule takes its LinkID from the sequence before the insert runs, so the
                // model already carries that ID when the insert is attempted.
                pModel.ActiveRuleID = await SdlSequence.GetNextValue("SxPOSRateRules");
                sqlStr = "INSERT INTO SxPOSRateRules (LinkID,POSRateRuleID,RateID,ProductID,ProductTypeID,SubCategoryID,ValueFrom,ValueTo,ReplaceValue1,ReplaceValue2,ReplaceValue3,ReplaceValue4,WeekDays,IsActive,TerminalNo) " +
                         "VALUES (@LinkID,@POSRateRuleID,@RateID,@ProductID,@ProductTypeID,@SubCategoryID,@ValueFrom,@ValueTo,@ReplaceValue1,@ReplaceValue2,@ReplaceValue3,@ReplaceValue4,@WeekDays,@IsActive,@TerminalNo)";
            }
            else
            {
                sqlStr = "UPDATE SxPOSRateRules SET POSRateRuleID=@POSRateRuleID,RateID=@RateID,ProductID=@ProductID,ProductTypeID=@ProductTypeID,SubCategoryID=@SubCategoryID,ValueFrom=@ValueFrom,ValueTo=@ValueTo," +
                         "ReplaceValue1=@ReplaceValue1,ReplaceValue2=@ReplaceValue2,ReplaceValue3=@ReplaceValue3,ReplaceValue4=@ReplaceValue4,WeekDays=@WeekDays,IsActive=@IsActive,TerminalNo=@TerminalNo WHERE LinkID=@LinkID";
            }

            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);
                    DB.AddParameter("@LinkID", DbType.Int32, pModel.ActiveRuleID, ParameterDirection.Input);
                    DB.AddParameter("@POSRateRuleID", DbType.Int32, pModel.POSRateRuleID, ParameterDirection.Input);
                    // RateID and the three scope IDs go through DBUtils.SQLSetIdParm, while LinkID
                    // and POSRateRuleID are sent as they are.
                    DB.AddParameter("@RateID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.RateID), ParameterDirection.Input);
                    DB.AddParameter("@ProductID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ProductID), ParameterDirection.Input);
                    DB.AddParameter("@ProductTypeID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ProductTypeID), ParameterDirection.Input);
                    DB.AddParameter("@SubCategoryID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.SubCategoryID), ParameterDirection.Input);
                    // Null texts are stored as empty strings, so a rule saved without times or
                    // week days reads back empty and PosRateRuleValid treats it as the whole day
                    // and every day.
                    DB.AddParameter("@ValueFrom", DbType.String, pModel.ValueFrom ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@ValueTo", DbType.String, pModel.ValueTo ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@ReplaceValue1", DbType.String, pModel.ReplaceValue1 ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@ReplaceValue2", DbType.String, pModel.ReplaceValue2 ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@ReplaceValue3", DbType.Decimal, pModel.ReplaceValue3, ParameterDirection.Input);
                    DB.AddParameter("@ReplaceValue4", DbType.Decimal, pModel.ReplaceValue4, ParameterDirection.Input);
                    DB.AddParameter("@WeekDays", DbType.String, pModel.WeekDays ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@IsActive", DbType.Boolean, pModel.IsActive, ParameterDirection.Input);
                    DB.AddParameter("@TerminalNo", DbType.String, pModel.TerminalNo ?? string.Empty, ParameterDirection.Input);
                    // Saved is true only when at least one row changed; an UPDATE of a LinkID that
                    // is not in the table gives false without an error.
                    pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "", ex);
                throw new Exception("Could not save POS rate rule", ex);
            }

            if (pModel.Saved)
            {
                // Clearing SdlCache.PosRateRules drops the cached copy of the rules once a write
                // has succeeded.
                SdlCache.PosRateRules = null;
                // An update is logged as re-instated or removed by its IsActive value alone,
                // whatever other fields changed.
                string what = isNew ? "added" : (pModel.IsActive ? "re-instated" : "removed");
                await SdlActivityLog.AddActivity("User " + what + " POS rate rule (" + pModel.Description + ")", ActivityCategory.Marketing, -1, pActiveUserID);
            }
            return pModel;
        }

        /// <summary>
        /// Whether the rule applies to a sale on the terminal at the date and time given: active, of the terminal, on the week day and within its times.
        /// </summary>
        public static Task<bool> PosRateRuleValid(SdlPOSRateRulesModel pRule, PosRateRulesStruct pPosRateRulesStruct)
        {
            // A null or inactive rule never applies.
            if (pRule == null || !pRule.IsActive)
                return Task.FromResult(false);
            // With no terminal in the struct the terminal test is skipped; otherwise
            // terminalsOverlap also lets through a rule that names no terminals.
            if (!string.IsNullOrWhiteSpace(pPosRateRulesStruct.POSTerminalID) && !terminalsOverlap(pRule.TerminalNo, pPosRateRulesStruct.POSTerminalID))
                return Task.FromResult(false);

            // An unset DateEffective (DateTime.MinValue) means the current date and time.
            DateTime when = pPosRateRulesStruct.DateEffective == DateTime.MinValue ? Methods.GetCurrentDate() : pPosRateRulesStruct.DateEffective;
            if (!string.IsNullOrWhiteSpace(pRule.WeekDays))
            {
                string[] days = pRule.WeekDays.Split(',');
                int day = (int)when.DayOfWeek; // Sunday = 0, as DATEPART(dw) - 1
                // Index 0 is Sunday, and a flag string shorter than the day index rejects that
                // day; e.g. '0,1,1,1,1,1,0' on a Saturday (6) reads '0' and the rule does not
                // apply.
                if (day >= days.Length || days[day].Trim() != "1")
                    return Task.FromResult(false);
            }

            TimeSpan from, to;
            // Times are checked only when both parse; if either is empty or unreadable the rule
            // covers the whole day.
            if (tryTime(pRule.ValueFrom, out from) && tryTime(pRule.ValueTo, out to))
            {
                TimeSpan time = when.TimeOfDay;
                // A from later than to is a range over midnight: 22:00 to 02:00 accepts 23:30 and
                // 01:00 but rejects 12:00. Both ends are inclusive.
                bool inside = from <= to ? (time >= from && time <= to) : (time >= from || time <= to);
                if (!inside)
                    return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Charges the specials of the tab's valid rules (the rules of the struct, or the terminal's rules when it holds none): the tab's products a rule
        /// covers (its product, else its sub category, else its category) that no rule has used yet are taken in groups of ReplaceValue1 (buy quantity);
        /// for each group a free product (BuyGetFree, BuyGetFreeProduct: ReplaceValue2 of the rule's product at 0.00) or a discount (ReplaceValue3: a
        /// percentage, an amount, or the group's price; BuyGetCheapestFree: the group's cheapest) is charged to the tab as the rule's transaction,
        /// and the products used are marked applied to it (POSRateRuleTransactionID), as VoidPOSUnprocessed and ResetChargedRateRuleProducts expect.
        /// </summary>
        /// <returns>Whether a special was charged</returns>
        public static async Task<bool> ChargePosRateRule(PosRateRulesStruct pPosRateRulesStruct)
        {
            bool charged = false;
            List<SdlPOSRateRulesModel> rules = pPosRateRulesStruct.PosRateRules ?? await LoadAll(-1, false, false, pPosRateRulesStruct.POSTerminalID);
            // ApplyRate rules are not charged as specials here and are skipped.
            foreach (SdlPOSRateRulesModel rule in rules.Where(R => R.POSRateRuleID != (int)POSRateRuleType.ApplyRate))
            {
                if (!await PosRateRuleValid(rule, pPosRateRulesStruct))
                    continue;
                POSRateRuleType type = (POSRateRuleType)rule.POSRateRuleID;
                // The scope chooses which tab lines a rule counts: its product, else its sub
                // category, else every product of its product type. For BuyGetFreeProduct,
                // ProductID is the product given away, so that rule counts by sub category or type
                // instead. A rule with none of the three is skipped.
                string scope = rule.ProductID > 0 && type != POSRateRuleType.BuyGetFreeProduct ? " AND ProductID=" + rule.ProductID
                    : rule.SubCategoryID > 0 ? " AND SubCategoryID=" + rule.SubCategoryID
                    : rule.ProductTypeID > 0 ? " AND ProductID IN (SELECT ProductID FROM SdlProducts WHERE ProductTypeID=" + rule.ProductTypeID + ")" : null;
                if (scope == null)
                    continue;

                // Only live, positive sale lines of this tab count that are neither rule
                // transactions themselves nor already linked to one, and are not flagged
                // IgnoreRateRule; lines marked by an earlier rule in this loop therefore drop out.
                List<SdhTransactionModel> bought = await SdhTransaction.LoadTransactions(" WHERE PosTabID=" + pPosRateRulesStruct.PosTabID + " AND Cancel_TransactionID IS NULL AND Amount > 0" +
                    " AND ISNULL(POSRateRuleID,0)<=0 AND ISNULL(POSRateRuleTransactionID,0)<=0 AND IgnoreRateRule=" + DatabaseHandler.SQLBoolean(false) + scope) ?? new List<SdhTransactionModel>();
                // a unit a line, dearest first, so that each group ends with its cheapest
                var units = bought.SelectMany(T => Enumerable.Repeat(new { T.TransactionID, Price = T.Amount / Math.Max((short)1, T.Quantity) }, Math.Max(1, (int)T.Quantity)))
                                  .OrderByDescending(U => U.Price).ToList();
                // A buy quantity that does not parse or is not positive counts as 1.
                int buyQty = int.TryParse(rule.ReplaceValue1, out int b) && b > 0 ? b : 1;
                // Only whole groups are charged; e.g. three single lines at 20, 15 and 12 with a
                // buy quantity of 2 give one group, used holds the 20 and the 15, and the 12 stays
                // free for another rule.
                int groups = units.Count / buyQty;
                if (groups == 0)
                    continue;
                var used = units.Take(groups * buyQty).ToList();

                SdhTransactionModel tran;
                if (type == POSRateRuleType.BuyGetFree || type == POSRateRuleType.BuyGetFreeProduct)
                {
                    // A free-product rule without a product has nothing to give, so nothing is
                    // charged.
                    if (rule.ProductID <= 0)
                        continue;
                    tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Income);
                    tran.ProductID = rule.ProductID;
                    // The free quantity is groups times the get quantity in ReplaceValue2 (1 if it
                    // does not parse or is not positive); e.g. two groups with ReplaceValue2 '1'
                    // give two units at 0.00.
                    tran.Quantity = (short)(groups * (int.TryParse(rule.ReplaceValue2, out int g) && g > 0 ? g : 1));
                    tran.Amount = 0;
                }
                else
                {
                    // BuyCatGetDisc gives a fixed ReplaceValue3 per group; BuyGetCheapestFree sums
                    // the last, cheapest unit of each group; BuyProdsFromCatForPrice is the used
                    // units' price less ReplaceValue3 per group; any other type takes
                    // ReplaceValue3 percent of the used units. E.g. units 20, 15, 12, 10 with a
                    // buy quantity of 2: cheapest free gives 15 + 10 = 25, a price of 30 per group
                    // gives 57 - 60 = -3, and 10 percent gives 5.70.
                    decimal discount = type == POSRateRuleType.BuyCatGetDisc ? groups * rule.ReplaceValue3
                        : type == POSRateRuleType.BuyGetCheapestFree ? Enumerable.Range(1, groups).Sum(G => used[G * buyQty - 1].Price)
                        : type == POSRateRuleType.BuyProdsFromCatForPrice ? used.Sum(U => U.Price) - groups * rule.ReplaceValue3
                        : used.Sum(U => U.Price) * rule.ReplaceValue3 / 100;
                    // Rounded to cents with halves away from zero, so 5.705 becomes 5.71; a zero
                    // or negative result, such as the -3 above, charges nothing.
                    discount = Math.Round(discount, 2, MidpointRounding.AwayFromZero);
                    if (discount <= 0)
                        continue;
                    // The discount is saved as a Discount expense line of quantity 1 with a
                    // negative amount.
                    tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Expense);
                    tran.ExpenseTypeID = (int)ExpenseTypeEnum.Discount;
                    tran.Quantity = 1;
                    tran.Amount = -discount;
                }
                tran.Comments = "*" + (string.IsNullOrEmpty(rule.Description) ? type.ToString() : rule.Description);
                // Setting POSRateRuleID on the new line keeps it out of later rule scans, which
                // count only lines whose POSRateRuleID is null or not positive.
                tran.POSRateRuleID = rule.POSRateRuleID;
                tran.POSRateRuleLinkID = rule.ActiveRuleID;
                tran.PosTabID = pPosRateRulesStruct.PosTabID;
                tran.POSTerminalID = pPosRateRulesStruct.POSTerminalID;
                tran.DateEffective = Methods.GetCurrentDate();
                tran.IsPOSPrinted = true;
                // tran goes by ref, and the user ID returned here is the one SaveNewTransaction
                // charges under.
                int chargedBy = Point_Of_Sale.Controllers.TransactionsController.SetChargedByUserID(ref tran, pPosRateRulesStruct.PosTabID, pPosRateRulesStruct.ActiveUserID);
                // If the save fails, this rule is skipped and no lines are marked, so they stay
                // open to the next rule.
                if (!Point_Of_Sale.Controllers.TransactionsController.SaveNewTransaction(ref tran, -1, -1, tran.ProductID > 0 ? tran.ProductID : -1, -1, true, chargedBy))
                    continue;

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The new line points at itself and each used line points at it with
                    // PosRateRuleApplied set, so ResetChargedRateRuleProducts can find them by
                    // that ID; Distinct folds several units of one line into one ID.
                    DB.CreateCommand("UPDATE SdTransactions SET POSRateRuleTransactionID=@TransactionID WHERE TransactionID=@TransactionID;" +
                                     "UPDATE SdTransactions SET POSRateRuleTransactionID=@TransactionID,PosRateRuleApplied=" + DatabaseHandler.SQLBoolean(true) +
                                     " WHERE TransactionID IN (" + string.Join(",", used.Select(U => U.TransactionID).Distinct()) + ")");
                    DB.AddParameter("@TransactionID", DbType.Int32, tran.TransactionID, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
                charged = true;
            }
            return charged;
        }

        /// <summary>
        /// Frees the products charged under a rule's transaction (before that transaction is cancelled), so the rule can apply to them again.
        /// </summary>
        public static async Task<bool> ResetChargedRateRuleProducts(int pPOSRateRuleTransactionID)
        {
            // A non-positive ID returns false without touching the database.
            if (pPOSRateRuleTransactionID <= 0)
                return false;
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The rule transaction's own self-link stays in place; only the lines it used
                    // are freed.
                    DB.CreateCommand("UPDATE SdTransactions SET POSRateRuleTransactionID=NULL,PosRateRuleApplied=" + DatabaseHandler.SQLBoolean(false) +
                                     " WHERE POSRateRuleTransactionID=@TransactionID AND TransactionID<>@TransactionID");
                    DB.AddParameter("@TransactionID", DbType.Int32, pPOSRateRuleTransactionID, ParameterDirection.Input);
                    // A reset that changes no rows still returns true.
                    return (await DB.ExecuteNonQuery()) >= 0;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not reset the products of rate rule transaction " + pPOSRateRuleTransactionID.ToString(), ex);
                throw new Exception("Could not reset charged rate rule products", ex);
            }
        }

        private static bool tryTime(string pValue, out TimeSpan pTime)
        {
            pTime = TimeSpan.Zero;
            if (string.IsNullOrWhiteSpace(pValue))
                return false;
            DateTime parsed;
            // The text is parsed as a time on a fixed date under the current culture, so forms
            // such as '14:30' or '2:30 PM' are accepted and only the time of day is kept.
            if (DateTime.TryParse("2000-01-01 " + pValue.Trim(), out parsed))
            {
                pTime = parsed.TimeOfDay;
                return true;
            }
            return false;
        }

        private static bool terminalsOverlap(string pTerminals1, string pTerminals2)
        {
            // An empty list on either side stands for every terminal, so it overlaps anything.
            if (string.IsNullOrWhiteSpace(pTerminals1) || string.IsNullOrWhiteSpace(pTerminals2))
                return true;
            var list1 = pTerminals1.Split(',').Select(T => T.Trim()).Where(T => T.Length > 0);
            var list2 = pTerminals2.Split(',').Select(T => T.Trim()).Where(T => T.Length > 0);
            // Entries are trimmed and compared case-insensitively; e.g. 'T1, t2' and 'T2' overlap.
            return list1.Intersect(list2, StringComparer.OrdinalIgnoreCase).Any();
        }

        private static bool weekDaysOverlap(string pDays1, string pDays2)
        {
            // An empty flag string stands for every day.
            if (string.IsNullOrWhiteSpace(pDays1) || string.IsNullOrWhiteSpace(pDays2))
                return true;
            string[] days1 = pDays1.Split(','), days2 = pDays2.Split(',');
            // Only positions both strings have are compared, so extra entries on the longer one
            // are ignored.
            for (int i = 0; i < Math.Min(days1.Length, days2.Length); i++)
            {
                if (days1[i].Trim() == "1" && days2[i].Trim() == "1")
                    return true;
            }
            return false;
        }

        private static bool timesOverlap(SdlPOSRateRulesModel pRule1, SdlPOSRateRulesModel pRule2)
        {
            TimeSpan from1, to1, from2, to2;
            if (!tryTime(pRule1.ValueFrom, out from1) || !tryTime(pRule1.ValueTo, out to1) ||
                !tryTime(pRule2.ValueFrom, out from2) || !tryTime(pRule2.ValueTo, out to2))
                return true; // a rule without times lasts the entire day
            // Ranges that only touch, such as 08:00-10:00 and 10:00-12:00, do not count as
            // overlapping.
            return from1 < to2 && to1 > from2;
        }
    }

    /// <summary>
    /// The same rules under the Garletor name the POS controllers use.
    /// </summary>
    public class GarletorPOSRateRules : SdlPOSRateRules
    {
    }
}
