/*
 * Works out point-of-sale pricing for staff accounts. AllowEmployeeAccount decides who may set up
 * such accounts, and IsStaffAcc tells whether an account ID belongs to a staff-type account.
 * GetStaffAmount does the pricing for an active staff account. It prices either from cost (recipe,
 * smaller-unit or last purchase price, plus default tax and an optional markup) or from the
 * current month's rate with an optional discount. It then scales by quantity and rounds.
 * ApplyStaffAmountToTable reloads a tab's open product transactions, reprices each through
 * GetStaffAmount, recomputes tax and saves each edit.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public class PosEmployeeAccount
    {
        /// <summary>
        /// Grants access if the user is a superuser, or failing that passes permission check 1000,
        /// or failing both passes check 1018; later checks run only when earlier ones fail.
        /// </summary>
        public static async Task<bool> AllowEmployeeAccount(int pUserID)
        {
            var canAddEmployeeAccount = SdlUser.getUserFromUserID(pUserID).IsSuperUser;

            if (!canAddEmployeeAccount)
            {
                canAddEmployeeAccount = await SdhUserSecurity.UserMayExecute(pUserID, 1000);
            }

            if (canAddEmployeeAccount)
            {
                return true;
            }

            return await SdhUserSecurity.UserMayExecute(pUserID, 1018);
        }

        public static async Task<bool> IsStaffAcc(int pAccID)
        {
            // Zero and negative IDs are rejected before any lookup.
            if (pAccID <= 0)
            {
                return false;
            }

            // The cached account list is searched first, and its first match decides the answer;
            // the account list is loaded only when the cache has no match.
            foreach (var acc in GarletorCache.Accounts)
            {
                if (acc.mAccountID == pAccID)
                {
                    return (acc.mAccountTypeID == (int)AccountTypeConsts.Staff);
                }
            }

            foreach (var acc in await GarletorAccount.GetAccountsStruct(""))
            {
                if (acc.mAccountID == pAccID)
                {
                    return (acc.mAccountTypeID == (int)AccountTypeConsts.Staff);
                }
            }
            
            return false;
        }

        /// <summary>
        /// Returns a line total, not a unit price, except when the account is missing or not staff,
        /// where the incoming price comes back unchanged; an inactive staff account gets price
        /// times quantity.
        /// </summary>
        public static async Task<decimal> GetStaffAmount(SdhProductModel pProduct, decimal pAmountPrice, int pQty, int pStorageAreaID, SdlAccountModel pAccount)
        {
            if (pAccount == null)
            {
                return pAmountPrice;
            }

            if (pAccount.AccountTypeID != (int)AccountTypeConsts.Staff)
            {
                return pAmountPrice;
            }

            if (!pAccount.StaffPosAccount.IsActive)
            {
                return pAmountPrice * pQty;
            }

            // Stays 0 when the account neither uses cost price nor has a rate; the result is then
            // 0.
            var pPrice = new decimal(0);

            if (pAccount.StaffPosAccount.UseCostPrice)
            {
                var tmpLProductPrice = new decimal(0);

                if (pProduct.IsRecipe)
                {
                    // A recipe's cost is the sum of its ingredients' last prices; the quantity
                    // passed here does not change that sum.
                    tmpLProductPrice = await calculateRecipeCostPrice(pProduct, pQty, pStorageAreaID);

                }
                else if (pProduct.IsSmallProduct)
                {
                    tmpLProductPrice = await getSmallerUnitLastCostPrice(pProduct);
                }
                else
                {
                    tmpLProductPrice = await SdhProduct.GetProductLastPrice(pProduct.ProductID, null);
                }

                // A zero or negative derived cost falls back to the product's stored cost price.
                pPrice = tmpLProductPrice <= 0 ? pProduct.CostPrice : tmpLProductPrice;

                var tmpTax = SdhTaxes.GetTaxInfo(SdhTaxes.GetDefaultTaxID());
                // Default tax is added as a percentage: cost 10 with 15% tax gives 10 +
                // (10/100)*15 = 11.5.
                pPrice = pPrice == 0 ? 0 : pPrice + ((pPrice / 100) * (decimal)tmpTax.mPercentage);

                // On the cost path the account percentage is a markup: 11.5 with 10% becomes
                // 12.65.
                if (pAccount.StaffPosAccount.Percentage != 0)
                {
                   pPrice = pPrice + ((pPrice / 100) * (decimal)pAccount.StaffPosAccount.Percentage);
                }
            }
            else if (pAccount.StaffPosAccount.RateNameID > 0)
            {
                // pPrice is passed as 0, so it stays 0 if the rate table has no entry for this
                // product.
                getRate(pAccount.StaffPosAccount.RateNameID, pProduct.ProductID, ref pPrice);

                // On the rate path the same percentage is a discount: rate 100 with 20% gives 100
                // - (100*20)/100 = 80.
                if (pAccount.StaffPosAccount.Percentage != 0)
                {
                    pPrice = pPrice -
                             ((pPrice * Convert.ToDecimal(pAccount.StaffPosAccount.Percentage)) / 100);
                }
            }

            // A zero or negative quantity is treated as 1, so a quantity of 0 still charges one
            // unit.
            pAmountPrice = pPrice * (pQty <= 0 ? 1 : pQty);

            return GarletorCache.RoundToNearest(pAmountPrice, (RoundOption) pAccount.StaffPosAccount.RoundOption);
        }

        /// <summary>
        /// Finds the product's rate for today's date and writes it into refPrice; if no rate set or
        /// no matching product is found, refPrice keeps its incoming value.
        /// </summary>
        private static void getRate(int pRateNameID, int pProductID, ref decimal refPrice)
        {
            // The load is awaited synchronously through Result, because this helper is not async.
            var tmpRate = SdhMonthRates.Load(pRateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year, null).Result;

            if (tmpRate != null && tmpRate.mRateVals != null)
            {
                foreach (var rates in tmpRate.mRateVals)
                {
                    if (rates.mProductID == pProductID)
                    {
                        // Adult-type rates read the per-person array and all other types read the
                        // unit array; both are indexed by day of month minus 1, so day 1 maps to
                        // index 0.
                        if (rates.mRateType == (int) SdhMonthRatesModel.kRateVals.RateType.Adult)
                        {
                            refPrice = rates.mAdultpp[Methods.GetCurrentDate().Day - 1];
                        }
                        else
                        {
                            refPrice = rates.mUnit[Methods.GetCurrentDate().Day - 1];
                        }  

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if at least one transaction was saved; an empty or null transaction list
        /// gives false.
        /// </summary>
        public static async Task<bool> ApplyStaffAmountToTable(SdhPosTabModel pPosTab, int pActiveUserID)
        {
            var applied = false;
            var allTrans =
                await SdhTransaction.LoadTransactions("WHERE PosTabID=" + pPosTab.PosTabID +
                                                      " AND Cancel_TransactionID IS NULL AND ProductID > 0");
            if (allTrans != null && allTrans.Count > 0)
            {
                foreach (var tran in allTrans)
                {
                    if (tran.ProductID > 0)
                    {
                        // Skips a transaction that is its own rate-rule transaction; transactions
                        // with no rule ID (zero or less) are still repriced.
                        if (tran.POSRateRuleTransactionID <= 0 || tran.POSRateRuleTransactionID != tran.TransactionID)
                        {
                            // Lines whose comment starts with "*" and whose amount is zero or
                            // negative are left untouched.
                            if (!(tran.Comments.Trim().StartsWith("*") && tran.Amount <= 0))
                            {
                                var tmpProduct = SdhProduct.GetProduct(tran.ProductID);

                                if (tmpProduct != null && tmpProduct.ProductID > 0)
                                {
                                    // The tab's account is reloaded for each transaction that is
                                    // repriced.
                                    var tmpAcc = await GarletorAccount.Load(pPosTab.AccountID);

                                    var tmpTran = tran;

                                    // The stored unit price and quantity feed GetStaffAmount, so
                                    // Amount becomes a line total on the staff paths.
                                    tmpTran.Amount = await GetStaffAmount(tmpProduct, tran.UnitPrice, tran.Quantity, tran.StorageAreaID, tmpAcc);
                                    tmpTran.RateNameID = tmpAcc.StaffPosAccount.RateNameID;

                                    // Tax fields are cleared and recomputed only when the new
                                    // amount is nonzero; for a zero amount they keep their earlier
                                    // values.
                                    if (tmpTran.Amount != 0)
                                    {
                                        tmpTran.Tax1ID = -1;
                                        tmpTran.Tax1 = 0;
                                        tmpTran.Tax1Perc = 0;

                                        var taxInfo = await SdhTaxes.GetTaxInfos(tmpTran.CategoryID, tmpTran.ReservationID, false);

                                        // Only the first tax entry for the category and
                                        // reservation is used, and only if it is active; otherwise
                                        // the cleared tax values (-1, 0, 0) remain.
                                        if (taxInfo != null && taxInfo.Count > 0)
                                        {
                                            if (taxInfo[0].mIsActive)
                                            {
                                                tmpTran.Tax1ID = taxInfo[0].mTaxID;

                                                var tmp_tl = tmpTran.TaxLabel;
                                                bool islongstay;

                                                tmpTran.Tax1 = SdhTransaction.CalcTax(
                                                    tmpTran.Amount,
                                                    taxInfo[0].mTaxID,
                                                    tmpTran.ProductID,
                                                    tmpTran.RateNameID,
                                                    tmpTran.DateEffective,
                                                    out islongstay,
                                                    ref tmp_tl,
                                                    tmpTran.Quantity,
                                                    null);

                                                // Long-stay transactions use the rule percentage
                                                // instead of the normal percentage.
                                                tmpTran.Tax1Perc =
                                                    islongstay
                                                        ? taxInfo[0].mRulePercentage
                                                        : taxInfo[0].mPercentage;

                                                tmpTran.IsLongStay = islongstay;

                                                tmpTran.TaxLabel = tmp_tl;
                                            }
                                        }
                                    }

                                    // The edit is saved even if no tax was recomputed.
                                    tmpTran = await SdhTransaction.EditTransaction(tmpTran, "Applied Staff Rate",
                                        pActiveUserID);

                                    if (tmpTran.Saved)
                                    {
                                        applied = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return applied;
        }

        /// <summary>
        /// Derives a smaller unit's cost from its master product's last price; a product with no
        /// master returns its own stored cost.
        /// </summary>
        private static async Task<decimal> getSmallerUnitLastCostPrice(SdhProductModel pSmallerProduct)
        {
            decimal smallerUnitCostPrice = new decimal(0);

            if (pSmallerProduct.MasterProductID <= 0)
            {
                return pSmallerProduct.CostPrice;
            }

            var masterproduct = SdhProduct.GetProduct(pSmallerProduct.MasterProductID);

            decimal latestMasterCostPrice =  await SdhProduct.GetProductLastPrice(masterproduct.ProductID, null);

            decimal unitsPerPack = pSmallerProduct.SalesQuantity;

            // When units per pack is zero or negative, or none of the cases below apply, the
            // result stays 0, and the caller then falls back to stored cost.
            if (unitsPerPack > 0)
            {
                if (masterproduct.IsBulkProduct)
                {
                    switch ((MeasurementTypes) masterproduct.MeasurementTypeID)
                    {
                        case MeasurementTypes.kgs:
                            // Bulk by weight divides by 1000: 250 units of a master priced 40
                            // gives (250/1000)*40 = 10.
                            smallerUnitCostPrice = (unitsPerPack / 1000) * latestMasterCostPrice;
                            break;
                        case MeasurementTypes.ltr:
                            // Bulk by volume divides by a million: 500 units at 40 gives 0.02;
                            // other measurement types leave 0.
                            smallerUnitCostPrice = (unitsPerPack / (1000 * 1000)) * latestMasterCostPrice;
                            break;
                    }
                }
                else
                {
                    if (masterproduct.SalesQuantity > 0)
                    {
                        // Non-bulk scales by the master's pack size: 6 of 24 at 48 gives (6/24)*48
                        // = 12.
                        smallerUnitCostPrice = (unitsPerPack / masterproduct.SalesQuantity) * latestMasterCostPrice;
                    }
                }
            }

          return smallerUnitCostPrice;
        }

        /// <summary>
        /// Loads every recipe and prices the one whose RecipeID equals the product ID.
        /// </summary>
        private static async Task<decimal> calculateRecipeCostPrice(SdhProductModel pProduct, decimal pRecipeQty, int pStorageAreaID)
        {
            decimal totalPrice = new decimal(0);

            var allRecipes = await Recipes.LoadAll(true,
                Methods.GetCurrentDate());

            foreach (var recipe in allRecipes)
            {
                if (recipe.RecipeID == pProduct.ProductID)
                {
                    // A matching recipe with no ingredients returns 0, which the caller replaces
                    // with the stored cost.
                    if (recipe.Products.Count > 0)
                    {
                        foreach (var product in recipe.Products)
                        {
                            totalPrice +=
                                await SdhProduct.GetProductLastPrice(product.ProductId, null)*
                                product.Units;
                        }
                    }

                    return totalPrice;
                }
            }

            // A product with no matching recipe falls back to its stored cost price.
            return pProduct.CostPrice;
        }
    }
}
