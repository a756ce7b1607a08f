/*
 * Clears, prices and sequences products, and pushes stock changes through recipes, using the
 * shared SdlCache lists and direct SQL through SdlCache, DBUtils and IDatabase handlers.
 * ClearProductStock reverses a product's goods-received value on each order header, then deletes
 * its stock rows in dependency order. UpdateRecipeStockOnHand walks a recipe's ingredients
 * recursively and ends in UpdateStockOnHand for plain stock items. The optional IDatabase and
 * DbTransaction arguments are passed down unchanged, so every ingredient write shares the caller's
 * connection and transaction. Price and directory lookups return a default value when no row
 * matches, and wrap any database failure in a new exception.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
	public partial class SdhProduct
	{
        /// <summary>
        /// Returns false without touching the database when the ID is not positive or GetProduct
        /// finds nothing; any later failure is logged against the active venue and rethrown wrapped
        /// with the product name.
        /// </summary>
        public static async Task<bool> ClearProductStock(int pProductID, int pActiveUserID)
        {
            if (pProductID <= 0)
            {
                return false;
            }
            SdhProductModel product = GetProduct(pProductID);
            if (product == null)
            {
                return false;
            }
            try
            {
                // Each goods-received line for the product is read first, before its rows are
                // deleted below, so its value can be taken off the invoice header of the order it
                // came in on.
                DataSet ds = await SdlCache.GetDataSet("SELECT OrderNumber,NumUnitsReceived,UnitPrice,TaxPerc FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE ProductID=" + DBUtils.SQLSetIdParm(product.ProductID));
                foreach (DataRow dr in SdlCache.GetDataTable(ds).Rows)
                {
                    string orderNumber = DBUtils.SQLObjectGetString(dr[0]);
                    decimal qty = DBUtils.SQLObjectGetDecimal(dr[1]);
                    decimal unitPrice = DBUtils.SQLObjectGetDecimal(dr[2]);
                    decimal perc = DBUtils.SQLObjectGetDecimal(dr[3]);
                    // Worked example: 10 units at 5.00 with TaxPerc 15 gives deductTotal 50; the
                    // header InvoiceAmount 200 becomes 200 - (50 + 7.5) = 142.5 and InvTaxTotal 30
                    // becomes 22.5.
                    decimal deductTotal = qty * unitPrice;
                    DataSet ds_gr = await SdlCache.GetDataSet("SELECT InvoiceAmount,InvTaxTotal FROM SdlGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber = " + DBUtils.SQLString(orderNumber));
                    foreach (DataRow dr_gr in SdlCache.GetDataTable(ds_gr).Rows)
                    {
                        decimal InvoiceAmount = DBUtils.SQLObjectGetDecimal(dr_gr[0]);
                        decimal InvTaxTotal = DBUtils.SQLObjectGetDecimal(dr_gr[1]);
                        decimal newInvTotal = InvoiceAmount - (deductTotal + deductTotal * (perc / 100));
                        decimal newInvTaxTotal = InvTaxTotal - (deductTotal * (perc / 100));
                        string sql;
                        // When no other product has a detail line on this order, the whole header
                        // is deleted instead of being left with reduced totals.
                        if (!await DBUtils.Exists("SdlGoodsReceivedDetail", "WHERE ProductID <> " + product.ProductID + " AND OrderNumber=" + DBUtils.SQLString(orderNumber)))
                        {
                            sql = "DELETE FROM SdlGoodsReceivedHeader WHERE OrderNumber=" + DBUtils.SQLString(orderNumber);
                        }
                        else
                        {
                            sql = "UPDATE SdlGoodsReceivedHeader SET InvoiceAmount=" + newInvTotal + ",InvTaxTotal=" + newInvTaxTotal + " WHERE OrderNumber=" + DBUtils.SQLString(orderNumber);
                        }
                        // The statement is run through the same data-set call used for queries;
                        // the returned table is not used.
                        SdlCache.GetDataTable(await SdlCache.GetDataSet(sql));
                    }
                }
                // Deletes only stock schedules whose sole stock-take row belongs to this product;
                // it must run before the SdlStockTake rows are deleted, because both the IN list
                // and the count read that table.
                SdlCache.GetDataTable(await SdlCache.GetDataSet("DELETE FROM SdlStockSchedule WHERE ScheduleId IN (SELECT ScheduleId FROM SdlStockTake WHERE ProductId = " + product.ProductID + ") AND (SELECT COUNT(*) FROM SdlStockTake WITH (NOLOCK) WHERE SdlStockTake.ScheduleId = SdlStockSchedule.ScheduleId) = 1"));
                // The same DELETE ... WHERE ProductID clause is applied to each stock table in
                // turn.
                string partquery = "DELETE FROM ";
                string partquery2 = " WHERE ProductID = " + product.ProductID;
                SdlCache.GetDataTable(await SdlCache.GetDataSet(partquery + "SdlGoodsReceivedDetail" + partquery2));
                SdlCache.GetDataTable(await SdlCache.GetDataSet(partquery + "SdlGoodsOnHand" + partquery2));
                SdlCache.GetDataTable(await SdlCache.GetDataSet(partquery + "SdlIssuedStock" + partquery2));
                SdlCache.GetDataTable(await SdlCache.GetDataSet(partquery + "SdlStockTake" + partquery2));
                SdlCache.GetDataTable(await SdlCache.GetDataSet(partquery + "SdClosingStock" + partquery2));
                SdlCache.GetDataTable(await SdlCache.GetDataSet(partquery + "SdClosingStockOnHandData" + partquery2));
                // With every stock record gone, the product's cost price is reset to zero and the
                // clear is recorded in the activity log under the acting user.
                SdlCache.GetDataTable(await SdlCache.GetDataSet("UPDATE SdlProducts SET CostPrice = '0.00' WHERE ProductID = " + product.ProductID));
                await SdlActivityLog.AddActivity("User cleared all stock for product " + product.Name, ActivityCategory.Products, product.ProductID, pActiveUserID);
                return true;
            }
            catch (Exception excp)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", excp);
                throw new Exception("Error clearing the stock for product " + product.Name + " !", excp);
            }
        }

        /// <summary>
        /// Reads the ProductIDs text of the active venue's default rate name, if that rate is
        /// active; false when there is no such row or the ID is not found in it.
        /// </summary>
        public static async Task<bool> IsProductLinkedToRate(int pProductID)
        {
            try
            {
                string SQL = "SELECT ProductIDs FROM SdlRateNames WITH (NOLOCK) WHERE RateNameID = " + SdlCache.ActiveVenue.DefaultRateNameID + " AND IsActive = " + DatabaseHandler.SQLBoolean(true);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            string ids = await DB.SQLGetString(SQLdta, 0);
                            // This is a plain text containment test on the stored value, not a
                            // comparison of parsed IDs.
                            if (ids.Contains(pProductID.ToString()))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                throw new Exception("Could not get TEL ProductID", excp);
            }
            return false;
        }

        /// <summary>
        /// Puts the product on the default rate name, or on the first cached rate name when the
        /// default is not in the cache, saving the rate name only when the product was not already
        /// listed.
        /// </summary>
        public static async Task<bool> DoProductRates(int pProductID, decimal pPrice)
        {
            bool saved = true;
            if (SdlCache.RateNames != null)
            {
                SdhRateNameModel rn = SdlCache.RateNames.Find(delegate(SdhRateNameModel a) { return a.RateNameID == SdlCache.ActiveVenue.DefaultRateNameID; });
                if (rn == null)
                {
                    // First throws if RateNames is an empty list.
                    rn = SdlCache.RateNames.First();
                }
                if (!rn.ProductIDs.Contains(pProductID))
                {
                    rn.ProductIDs.Add(pProductID);
                    rn =  await SdhRateName.Save(rn);
                    // The returned value reflects only this rate-name save; it stays true when no
                    // save was needed or the cache is null.
                    saved = rn.Saved;
                }
            }
            
            // Month rates are added on every call, whether or not the rate name changed.
            await SdhMonthRates.AddNewProductRates(new SdhMonthRatesModel(), pProductID, -1, SdlCache.ActiveVenue.DefaultRateNameID, 12, pPrice);
            return saved;
        }

        /// <summary>
        /// Applies each entry's Index as DisplaySequence to the cached product with the same ID and
        /// saves it; entries with no cached product are ignored. Returns true if at least one save
        /// reported Saved.
        /// </summary>
        public static async Task<bool> SetProductSequence(List<MultiSelectSequenceModel> pParam)
        {
            bool saved = false;
            for (int i = 0; i < SdlCache.Products.Count; i++)
            {
                // A product listed twice is saved once per entry, so the later entry's Index is
                // the one kept.
                foreach (MultiSelectSequenceModel m in pParam)
                {
                    if (SdlCache.Products[i].ProductID == m.ProductID)
                    {
                        SdhProductModel p = SdlCache.Products[i];
                        p.DisplaySequence = m.Index;
                        if ((await Save(p)).Saved)
                        {
                            saved = true;
                        }
                    }
                }
            }
            return saved;
        }

        /// <summary>
        /// Lists active products of the active venue whose product type is ProductDetail or
        /// ProductAddBack, copying only ID, name and description; empty when the product cache is
        /// null.
        /// </summary>
        public static List<ProductDisplaySequence> GetProductDisplaySequences()
        {
            List<ProductDisplaySequence> ret = new List<ProductDisplaySequence>();
            if(SdlCache.Products != null)
            {
                foreach (var prod in SdlCache.Products)
                {
                    SdhProductTypeModel type = SdhProductType.GetProductType(prod.ProductTypeID);
                    ProductDisplaySequence item = new ProductDisplaySequence();
                    if (prod.IsActive && prod.VenueID == SdlCache.ActiveVenue.VenueID)
                    {
                        if(type.ProductTypeType == ProductTypeTypes.ProductDetail ||
                            type.ProductTypeType == ProductTypeTypes.ProductAddBack)
                        {
                            item.ProductID = prod.ProductID;
                            item.Name = prod.Name;
                            item.Description = prod.Description;
                            ret.Add(item);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The Unit column of SdMonthRates holds one comma-separated value per day of the month,
        /// for the current month and year.
        /// </summary>
        public static async Task<decimal> GetProductPrice(int productId, int rateNameId)
        {
            decimal price = 0;
            try
            {
                string SQL = "SELECT TOP 1 Unit FROM SdMonthRates WITH (NOLOCK) WHERE ProductID=" + productId + " AND MonthVal=" + Methods.GetCurrentDate().Month + " AND YearVal=" + Methods.GetCurrentDate().Year + " AND RateNameID=" + rateNameId +
                " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // The day of the month picks the entry: on day 3 the price is days[2].
                            // With no matching row the price stays 0.
                            string[] days = (await DB.SQLGetString(SQLdta, 0)).Split(Convert.ToChar(","));
                            price = Convert.ToDecimal(days[Methods.GetCurrentDate().Day - 1]);
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                throw new Exception("Could not get product price", excp);
            }
            return price;
        }

        /// <summary>
        /// Returns the POS directory configured for the active venue, or an empty string when that
        /// venue has no setup row.
        /// </summary>
        public static async Task<string> GetPOSDirectory()
        {
            string POSDirectory = "";
            try
            {
                string SQL = "SELECT Directory FROM SdPosSetup WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            POSDirectory = await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                throw new Exception("Could not get POS Directory", excp);
            }
            return POSDirectory;
        }

        /// <summary>
        /// A product may be deactivated only when it has no active reservation outside the Free_TEE
        /// status and IsPartOfRecipie also returns true.
        /// </summary>
        public async static Task<bool> MayDeactivate(int pProductID)
        {
            string whereclause = "WHERE IsActive=" + DatabaseHandler.SQLBoolean(true);
            whereclause = whereclause + " AND ProductID=" + pProductID;
            whereclause = whereclause + " AND ReservationStatusID<>" + (int)ReservationStatuses.Free_TEE;
            bool blnMayDeactivate = !await DBUtils.Exists("SdReservations", whereclause);
            if (blnMayDeactivate)
            {
                return await IsPartOfRecipie(pProductID);
            }
            return blnMayDeactivate;
        }

        public async static Task<bool> IsPartOfRecipie(int pProductID)
        {
            // Returns true when the product has no row in SdlRecipeProductsQty, that is when no
            // recipe quantity refers to it.
            return !await DBUtils.Exists("SdlRecipeProductsQty", "WHERE ProductID=" + pProductID);
        }

        /// <summary>
        /// Returns the total cost of the ingredients consumed for pQty units of the recipe,
        /// adjusting their stock in the given storage area. Stock is taken off when pIsDeductStock
        /// is set and added back otherwise.
        /// </summary>
        public async static Task<decimal> UpdateRecipeStockOnHand(int pRecipeStorageAreaID, decimal pQty, int pProductID, bool pIsDeductStock, SdhTerminalModel pTerminal, int pUserId, int pTransactionID = -1, List<int> pRecipeExclusions = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {

            int recipestoragearea = pRecipeStorageAreaID;
            List<int> recipeprodids = await Recipes.GetRecipeProductIDs(pProductID, Methods.GetCurrentDate(), DB, pDBTran);
            decimal totalCost = 0;
            foreach (int recipeprodid in recipeprodids)
            {
                // Ingredients in pRecipeExclusions are skipped, as are ingredient IDs not present
                // in the product cache.
                if (pRecipeExclusions == null || pRecipeExclusions.Count <= 0 || !pRecipeExclusions.Contains(recipeprodid))
                {
                    SdhProductModel recipeProduct = SdlCache.Products.Find(delegate (SdhProductModel a) { return a.ProductID == recipeprodid; });
                    if (recipeProduct != null)
                    {
                        decimal recipeProductUnitQty = await Recipes.GetRecipeProductQty(pProductID, recipeprodid, Methods.GetCurrentDate(), DB, pDBTran);
                        recipestoragearea = pRecipeStorageAreaID;
                        // Converts the recipe quantity into stock units: divided by SalesQuantity
                        // when that is set, otherwise for bulk products by 1000 for kilograms or
                        // 1,000,000 for litres. For example, 250 of a kilogram bulk item with no
                        // SalesQuantity becomes 0.25.
                        if (recipeProduct.SalesQuantity > 0)
                        {
                            recipeProductUnitQty = recipeProductUnitQty / recipeProduct.SalesQuantity;
                        }
                        else if (recipeProduct.IsBulkProduct)
                        {
                            if (recipeProduct.MeasurementTypeID == (int)Measurement.Kilograms)
                            {
                                recipeProductUnitQty = recipeProductUnitQty / 1000;
                            }
                            else if (recipeProduct.MeasurementTypeID == (int)Measurement.Litres)
                            {
                                recipeProductUnitQty = recipeProductUnitQty / 1000000;
                            }
                        }

                        decimal tmpCost = 0;
                        if (recipeProduct.IsRecipe)
                        {
                            // A nested recipe recurses with the quantity scaled by this
                            // ingredient's per-unit amount, so a sub-recipe's ingredients are
                            // moved in proportion to the outer sale.
                            tmpCost += await UpdateRecipeStockOnHand(pRecipeStorageAreaID, pQty * recipeProductUnitQty, recipeProduct.ProductID, pIsDeductStock, pTerminal, pUserId, pTransactionID, pRecipeExclusions, DB, pDBTran);
                        }
                        else
                        {
                            // The quantity is made negative for deduction; pQty is passed as the
                            // sales quantity and no venue transaction is created.
                            tmpCost += UpdateStockOnHand(recipeProduct.ProductID, recipestoragearea, pQty * recipeProductUnitQty * (pIsDeductStock ? -1 : 1), pQty, false, pUserId, 0, "", "", pTransactionID, DB, pDBTran);
                        }
                        // When the stock update yields no cost, the ingredient's last price is
                        // used so the sales data still carries a value.
                        if (tmpCost <= 0)
                        {
                            tmpCost = await GetProductLastPrice(recipeprodid, DB, pDBTran);
                        }
                        totalCost = totalCost + tmpCost;
                        await Recipes.SaveRecipeProductSalesData(pTransactionID, pProductID, recipeProduct.ProductID, tmpCost, recipeProductUnitQty, DB, pDBTran);
                    }
                }
            }
            // If no ingredient produced a cost, the recipe product's own CostPrice is returned
            // instead.
            if (totalCost <= 0)
            {
                totalCost = GetProduct(pProductID).CostPrice;
            }
            return totalCost;
        }

        /// <summary>
        /// Converts a quantity into the unit stored for pProd, scaling by the list product's bulk
        /// measurement unless pProd is a small product or a recipe, and rounds the result to four
        /// decimals.
        /// </summary>
        private static void getProductMeasurementQty(SdhProductModel pListProd, SdhProductModel pProd, decimal pQuantity, decimal pScalePrice, out decimal pOutQty)
        {
            if (pListProd.IsBulkProduct)
            {
                if (pListProd.MeasurementTypeID == (int)Measurement.Kilograms)
                {
                    if (!pProd.IsSmallProduct && !pProd.IsRecipe)
                    {
                        pQuantity = pQuantity * 1000;
                    }
                }
                else if (pListProd.MeasurementTypeID == (int)Measurement.Litres)
                {
                    if (!pProd.IsSmallProduct && !pProd.IsRecipe)
                    {
                        pQuantity = pQuantity * 1000000;
                    }
                }
            }
            // A MeasurementTypeID of 0 passes the quantity through, after any bulk scaling above.
            if (pProd.MeasurementTypeID == 0)
            {
                pOutQty = pQuantity;
            }
            else
            {
                if (pScalePrice <= 0)
                {
                    pOutQty = pProd.SalesQuantity > 0 ? pProd.SalesQuantity * pQuantity : pQuantity;
                }
                else
                {
                    // A scale sale derives the quantity from price instead, with its sign
                    // reversed: a scale price of 12.50 at a ScaleProductPrice of 50 gives -0.25,
                    // which becomes -250 for a kilogram product that is neither small nor a
                    // recipe.
                    pOutQty = pScalePrice * -1 / pProd.ScaleProductPrice;
                    if (pListProd.MeasurementTypeID == (int)Measurement.Kilograms)
                    {
                        if (!pProd.IsSmallProduct && !pProd.IsRecipe)
                        {
                            pOutQty = pOutQty * 1000;
                        }
                    }
                    else if (pListProd.MeasurementTypeID == (int)Measurement.Litres)
                    {
                        if (!pProd.IsSmallProduct && !pProd.IsRecipe)
                        {
                            pOutQty = pOutQty * 1000000;
                        }
                    }
                }
            }
            pOutQty = Math.Round(pOutQty, 4);
        }

        /// <summary>
        /// Returns 0 without changing stock when the product ID, quantity or storage area rules out
        /// a change, or when the product is not a small product, stock item or recipe. Otherwise it
        /// hands the loaded model to the overload that takes a product model. Its result is what
        /// UpdateRecipeStockOnHand adds up as the ingredient cost.
        /// </summary>
        public static decimal UpdateStockOnHand(int pProductID, int pStorageAreaID, decimal pQuantity, decimal pSalesQuantity, bool pCreateVenueTrans, int pActiveUserID, decimal pCostPrice, string pOrderNumber, string pBarcode = "", int pTransactionID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pProductID <= 0)
            {
                return 0;
            }
            if(pQuantity == 0)
            {
                return 0;
            }
            if (pStorageAreaID <= 0)
            {
                return 0;
            }
            SdhProductModel prod = GetProduct(pProductID);
            if (!prod.IsSmallProduct && !prod.IsStockItem && !prod.IsRecipe)
            {
                return 0;
            }
            return UpdateStockOnHand(prod, pStorageAreaID, pQuantity, pSalesQuantity, pCreateVenueTrans, pActiveUserID, pCostPrice, pOrderNumber, pBarcode, pTransactionID, DB, pDBTran);
        }

        public static decimal UpdateStockOnHand(SdhProductModel prod, int pStorageAreaID, decimal pQuantity, decimal pSalesQuantity, bool pCreateVenueTrans, int pActiveUserID, decimal pCostPrice, string pOrderNumber, string pBarcode = "", int pTransactionID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // The expiry date comes back from the overload that outputs it, and this overload
            // drops it.
            DateTime expiryDate;

            return UpdateStockOnHand(prod, pStorageAreaID, pQuantity, pSalesQuantity, pCreateVenueTrans, pActiveUserID, pCostPrice, pOrderNumber, out expiryDate, pBarcode, pTransactionID, DB, pDBTran);
        }
    }
}
