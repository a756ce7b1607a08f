/*
 * Static entry points for POS rate rules: loading them, filtering them by validity, charging them,
 * checking one rule and voiding "special" transactions. Each entry point forwards to
 * GarletorPOSRateRules or the transaction, product and stock helpers. Except in
 * VoidRateRulesSpecial, each failure is logged against the active venue and rethrown wrapped.
 * Validity checks go through a PosRateRulesStruct that carries the terminal, effective date, tab
 * and user. VoidRateRulesSpecial reverses zero-amount rule transactions on a tab, then either
 * returns their stock or records it as a stock loss.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class RateRulesController
    {
        public async Task<List<SdlPOSRateRulesModel>> GetDataAsync()
        {
            try
            {
                // Uses the same LoadAll arguments as LoadAllPOSRateRules, with the inactive flag
                // fixed to false and an empty terminal number.
                return await GarletorPOSRateRules.LoadAll(-1, true, false, string.Empty);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not get rate rules data async: ", ex);
                throw new Exception("Could not get rate rules data async", ex);
            }
        }
        
        /// <summary>
        /// Unlike GetDataAsync, lets the caller choose whether inactive rules are included and
        /// which terminal number is passed through.
        /// </summary>
        public static async Task<List<SdlPOSRateRulesModel>> LoadAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            try
            {
                return await GarletorPOSRateRules.LoadAll(-1, true, pInclInActive, pTerminalNo);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not load all pos rate rules: ", ex);
                throw new Exception("Could not load all pos rate rules", ex);
            }
        }

        public static List<SdlPOSRateRulesModel> GetValidPOSRateRules(PosRateRulesStruct pPosRateRulesStruct)
        {
            try
            {
                // Waits on each asynchronous validity check in turn, using the struct's own
                // context, and always drops the rule whose POSRateRuleID is 1 even when it passes.
                return pPosRateRulesStruct.PosRateRules.Where(R => GarletorPOSRateRules.PosRateRuleValid(R, pPosRateRulesStruct).Result && !(R.POSRateRuleID == 1)).ToList();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not get valid pos rate rules: ", ex);
                throw new Exception("Could not get valid pos rate rules", ex);
            }
        }

        public static async Task<bool> ChargePosRateRules(PosRateRulesStruct pChargePosRateRulesStruct)
        {
            try
            {
                return await GarletorPOSRateRules.ChargePosRateRule(pChargePosRateRulesStruct);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not charge rate rules: ", ex);
                throw new Exception("Could not charge rate rules", ex);
            }
        }

        public static async Task<bool> PosRateRuleValid(SdlPOSRateRulesModel pPOSRateRule, string pTerminalNo, DateTime pProductCharged, int pPosTabID, int pActiveUserID)
        {
            try
            {
                // Only the terminal, date, tab and user are filled in, so the check gets this
                // context for a single rule without a rule list.
                PosRateRulesStruct tmpPosRateRulesStruct = new PosRateRulesStruct
                {
                    POSTerminalID = pTerminalNo,
                    DateEffective = pProductCharged,
                    PosTabID = pPosTabID,
                    ActiveUserID = pActiveUserID
                };
                return await GarletorPOSRateRules.PosRateRuleValid(pPOSRateRule, tmpPosRateRulesStruct);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS, "Could not get PosRateRuleValid: ", ex);
                throw new Exception("Could not get PosRateRuleValid", ex);
            }
        }

        public static async Task<bool> VoidRateRulesSpecial(VoidRateRuleStruct pVoidRateRule, int pQty, bool pUpdateStock, int pPosTabID, int pSuperVisorUserID, int pActiveUserID, int pPosTerminalID)
        {
            try
            {
                // Picks this tab's uncancelled zero-amount transactions for the rule's product and
                // rule ID, newest first, so the most recent ones are reversed first.
                List<SdhTransactionModel> tmpTrans = await SdhTransaction.LoadTransactions(" WHERE PosTabID = " + pPosTabID + " AND Amount = 0.00 AND Cancel_TransactionID IS NULL AND ProductID =" + pVoidRateRule.PosRateRule.ProductID + " AND POSRateRuleID = " + pVoidRateRule.PosRateRule.POSRateRuleID + " ORDER BY DateCreated DESC");
                SdhProductModel product = null;
                if (pUpdateStock)
                {
                    product = SdhProduct.GetProduct(pVoidRateRule.PosRateRule.ProductID);
                }
                if (tmpTrans != null && tmpTrans.Count > 0)
                {
                    for (int i = 0; i < tmpTrans.Count; i++)
                    {
                        // The supervisor ID is recorded when it is positive; otherwise the active
                        // user's ID is recorded. Modifier and expense reversals and the stock
                        // handling run only when this cancellation succeeds.
                        if (await SdhTransaction.CancelTransaction(tmpTrans[i], "Special no longer applies", pSuperVisorUserID > 0 ? pSuperVisorUserID : pActiveUserID))
                        {
                            List<SdhTransactionModel> tmpMod = new List<SdhTransactionModel>();
                            TransactionsController.VoidModifierTransactions(tmpTrans[i].TransactionID, "Special no longer applies", ref tmpMod, pActiveUserID, pSuperVisorUserID);
                            await SdhTransaction.CancelModifierExpenseTransaction(tmpTrans[i].TransactionID, "Special no longer applies", pActiveUserID);
                            // When stock is updated, recipe products go through the recipe stock
                            // routine, while other products, including the case where no product
                            // was loaded, have their own stock on hand adjusted by the transaction
                            // quantity at its cost price.
                            if (pUpdateStock)
                            {
                                if (product != null && product.IsRecipe)
                                {
                                    await TransactionsController.UpdateRecipeStockOnHand(tmpTrans[i].StorageAreaID, tmpTrans[i].Quantity, product.ProductID, false, pActiveUserID, pPosTerminalID, tmpTrans[i].TransactionID);
                                }
                                else
                                {
                                    SdhProduct.UpdateStockOnHand(tmpTrans[i].ProductID, tmpTrans[i].StorageAreaID, (decimal)tmpTrans[i].Quantity, (decimal)tmpTrans[i].Quantity, false, pActiveUserID, tmpTrans[i].CostPrice);
                                }
                            }
                            else
                            {
                                // Without a stock update, the cancelled quantity is written as a
                                // stock loss with the same reason text, tied to the transaction,
                                // storage area and sales department.
                                await StockLoss.Save(new StockLossModel
                                {
                                    TransactionID = tmpTrans[i].TransactionID,
                                    ProductID = tmpTrans[i].ProductID,
                                    StorageAreaID = tmpTrans[i].StorageAreaID,
                                    SalesDepartmentID = tmpTrans[i].SalesDepartmentID,
                                    PosTabID = tmpTrans[i].PosTabID,
                                    Quantity = (decimal)tmpTrans[i].Quantity,
                                    Reason = "Special no longer applies"
                                }, null, null);
                            }
                        }
                        // The check runs after every attempt, successful or not, so at most
                        // DiscountsApplied.Count minus pQty transactions are processed. For
                        // example, with 5 discounts applied and pQty 2, the loop stops after i =
                        // 2, which makes three transactions. If that difference is zero or less,
                        // one transaction is still processed before the break.
                        if (i + 1 >= pVoidRateRule.Details.DiscountsApplied.Count - pQty)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods here, failures are wrapped without being logged first.
                throw new Exception("Could not void rate rule specials", ex);
            }
            // Returns true whenever no exception occurs, including when no matching transactions
            // were found.
            return true;
        }
    }
}
