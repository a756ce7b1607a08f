/*
 * Stores, loads and deletes linked rate rules in the LinkedRateRule table, and applies a rule to
 * an amount. A rule adjusts a value in a fixed order: a percentage, then a rounding option (only
 * when a percentage is set), then a signed fixed amount, with the result clamped at zero. Save and
 * Delete open and dispose their own database handler, while Load can reuse a caller's handler and
 * transaction. ApplyRule and GetRuleDisplayString use the same empty-rule test, so a rule with no
 * ID or with all three settings zero leaves values unchanged and displays as an empty string.
 */
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Data;
using DatabaseHandlers;
using System.Data.Common;
using System.Threading.Tasks;


namespace BelraBex
{
    public class LinkedRateRule
    {
        #region Database Operations

        /// <summary>
        /// Insert or Update Rate Rule Details
        /// </summary>
        /// <param name="pModel">Rate Rule Details</param>
        /// <returns>Model with Saved set to true if Database Save was as expected</returns>
        public static async Task<LinkedRateRuleModel> Save(LinkedRateRuleModel pModel)
        {
            // Reset first so the caller sees false unless a row was actually affected.
            pModel.Saved = false;
            string sql = string.Empty;

            // A RuleID of zero or below marks a new rule. The next sequence value becomes its ID
            // before the INSERT is built, so the returned model carries the new key.
            if (pModel.RuleID <= 0)
            {
                // Do an insert
                pModel.RuleID = await SdlSequence.GetNextValue("LinkedRateRule");
                // New rules are always written as active, whatever IsActive holds on the model.
                // The IDs and rounding option are inlined into the SQL, while the two money values
                // go in as parameters.
                sql = "INSERT INTO LinkedRateRule (RuleID, Percentage, RoundOption, FixedAmount, IsActive) VALUES ( " +
                      DBUtils.SQLSetIdStr(pModel.RuleID) + " ,@Percentage ," +
                      DBUtils.SQLSetIdStr(pModel.RoundOption) +  " ,@FixedAmount ," +
                      DatabaseHandler.SQLBoolean(true) + ")";
            }
            else
            {
                // Updates write IsActive from the model, so this branch is the only way to
                // deactivate a rule.
                sql = "UPDATE LinkedRateRule SET Percentage=@Percentage, RoundOption=" + DBUtils.SQLSetIdStr(pModel.RoundOption) +
                      ", FixedAmount=@FixedAmount, IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive)  +
                      " WHERE RuleID=" + pModel.RuleID.ToString();
            }

            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {

                try
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@Percentage", DbType.Currency, pModel.Percentage);
                    DB.AddParameter("@FixedAmount", DbType.Currency, pModel.FixedAmount);

                    // Saved becomes true only when at least one row was affected. An UPDATE for a
                    // RuleID with no row returns the model with Saved false rather than null.
                    pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Exception, "", ex);
                    // On any exception the error is logged and null is returned. Callers must tell
                    // null (failure) apart from Saved false (no row touched).
                    return null;
                }

            }

            return pModel;
        }

        /// <summary>
        /// Loads the specified Rate Rule
        /// </summary>
        /// <param name="pRuleID">RuleID</param>
        /// <param name="DB">Open Database Handle - null if we don't have one yet</param>
        /// <param name="pDBTran">Database Transaction - valid if used with transaction context</param>
        /// <returns>LinkedRateRuleModel</returns>
        public static async Task<LinkedRateRuleModel> Load(int pRuleID, DatabaseInterface.IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var rule = new LinkedRateRuleModel();

            // IDs of zero or below return an empty model without touching the database. A missing
            // row and a failed read return the same kind of model, so callers cannot tell these
            // cases apart.
            if (pRuleID <= 0)
                return rule;

            // Do we need our own connection?
            bool doDispose = DB == null;

            try
            {
                // Only a handler created here is disposed in the finally block. A handler passed
                // in by the caller stays open so it can keep serving its transaction.
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler("");

                string sql = "SELECT RuleID, Percentage, RoundOption, FixedAmount, IsActive " +
                             "FROM LinkedRateRule WITH (NOLOCK) " +
                             "WHERE RuleID=" + pRuleID.ToString();

                DB.CreateCommand(sql, pDBTran);

                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        // Reader ordinals 0 to 4 follow the SELECT column order, so changing the
                        // column list means renumbering these reads.
                        rule.RuleID = await DB.SQLGetId(SQLdta, 0);
                        rule.Percentage = await DB.SQLGetDecimal(SQLdta, 1);
                        rule.RoundOption = await DB.SQLGetId(SQLdta, 2);
                        rule.FixedAmount = await DB.SQLGetDecimal(SQLdta,3);
                        rule.IsActive = await DB.SQLGetBoolean(SQLdta, 4);
                    }
                }// 'using'
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the returned model may hold whatever fields
                // were read before the failure.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemError, "", ex);
            }
            finally
            {
                // If we created our own connection, then close it now
                if (doDispose && (DB != null))
                    DB.Dispose();
            }

            return rule;
        }

        #endregion

        #region Model Helper Routines

        /// <summary>
        /// Apply the rule to the passed value
        /// </summary>
        /// <param name="pModel">Rule to apply</param>
        /// <param name="pValue">amount to apply rule to</param>
        /// <returns>New Value</returns>
        public static decimal ApplyRule(LinkedRateRuleModel pModel, decimal pValue)
        {
            if (pModel.RuleID <= 0 || pValue <= 0 ||
                pModel.Percentage == 0 && pModel.RoundOption == 0 && pModel.FixedAmount == 0)
                return pValue;  // Not a valid rule

            // First apply the percentage
            if (pValue > 0 && pModel.Percentage != 0)
            {
                // Percentage is a whole-number percent: with pValue 100 and Percentage 10 this
                // adds 10, giving 110, and a Percentage of -10 gives 90.
                var percentageValue = pValue * (pModel.Percentage / 100);
                pValue += percentageValue;
            }

            // Then apply the rounding
            if (pModel.Percentage != 0 && pModel.RoundOption != 0)
            {
                // Rounding runs only when a percentage was applied, so a rule with just a
                // RoundOption and no percentage leaves the value unrounded.
                pValue = SdlCache.RoundToNearest(pValue, (Infrastructure.Common.Enums.RoundOption)pModel.RoundOption);
            }

            // Then add the fixed amount
            if (pModel.FixedAmount != 0)
            {
                // Both branches add the signed amount: 110 with FixedAmount -5 gives 105.
                if (pModel.FixedAmount < 0)
                {
                    // Deducting
                    pValue -= Math.Abs(pModel.FixedAmount);
                }
                else
                {
                    pValue += pModel.FixedAmount;
                }
            }

            // Remove trailing zeros
            pValue = removeTrailingZeros(pValue);

            // Negative results are clamped: 3 with FixedAmount -5 gives -2, which is returned as
            // 0.
            if (pValue < 0)
                pValue = 0;
            
            return pValue;
        }

        /// <summary>
        /// Dividing by one written with many decimal places makes decimal division return the value
        /// at its smallest exact scale. So 12.500 becomes 12.5 without changing the amount.
        /// </summary>
        public static decimal removeTrailingZeros (decimal value)
        {
            return value / 1.000000000000000000000000000000000m;
        }

        /// <summary>
        /// Returns the model as a formatted display string
        /// </summary>
        /// <param name="pModel">Model to process</param>
        /// <returns>Formatted string</returns>
        /// <remarks>Format = +/-Percentage%,Rounding,+/-Currency</remarks>
        public static string GetRuleDisplayString(LinkedRateRuleModel pModel)
        {
            if (pModel.RuleID <= 0 ||
                pModel.Percentage == 0 && pModel.RoundOption == 0 && pModel.FixedAmount == 0)
                return "";

            // Example: Percentage 10, a rounding option and FixedAmount 2 give "+10% ,<option
            // name> ,+<symbol> 2".
            string ret = string.Empty;

            // Do we have a percentage
            if (pModel.Percentage != 0)
            {
                bool isPositive = pModel.Percentage > 0;
                // The "0.###" format prints at most three decimals without padding, so 12.500
                // shows as "+12.5% ". Negative percentages get their minus sign from ToString.
                ret += (isPositive ? "+" : "") + pModel.Percentage.ToString("0.###") + "% ";
            }

            // Do we have a rounding rule
            if (pModel.Percentage != 0 && pModel.RoundOption != 0)
            {
                ret += pModel.Percentage != 0 ? "," : "";
                ret += ((Infrastructure.Common.Enums.RoundOption)pModel.RoundOption).ToString() + " ";
            }

            // Do we have a fixed amount
            if (pModel.FixedAmount != 0)
            {
                // This condition reduces to Percentage != 0, so a comma precedes the fixed amount
                // only when a percentage part was written.
                ret += pModel.Percentage != 0 || 
                       pModel.Percentage != 0 && pModel.RoundOption != 0 ? "," : "";

                bool isPositive = pModel.FixedAmount > 0;
                // The venue's currency symbol becomes literal text in the custom format, and ".00"
                // is then stripped. A whole amount of 2 shows as "+<symbol> 2", while 2.5 keeps
                // "2.50", and negative amounts carry the minus sign from formatting.
                ret += (isPositive ? "+" : "") + pModel.FixedAmount.ToString(SdlCache.ActiveVenue.CurrencySymbol + " 0.00").Replace(".00", "");
            }

            return ret;
        }

        #endregion
        /// <summary>
        /// Returns false without a query for IDs of zero or below, and true once the DELETE runs,
        /// even if no row matched. Database errors are logged, then rethrown wrapped with the
        /// original as the inner exception.
        /// </summary>
        internal static async Task<bool> Delete(int pRuleID)
        {
            if (pRuleID <= 0)
                return false;

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string sql = "DELETE FROM LinkedRateRule WHERE RuleID=" + pRuleID.ToString();
                    DB.CreateCommand(sql);

                    await DB.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemError, "", ex);
                throw new Exception("Error Deleting Rate Rule. " + ex.Message, ex);
            }
        }
    }
}
