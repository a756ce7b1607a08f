/*
 * Keeps product stock and cost prices in the SdlGoodsOnHand table, and provides product helpers on
 * the SdhProduct partial class. UpdateStockOnHand is the main path. It resolves the product (or
 * its master) and the storage area, then works inside one database transaction. A negative
 * quantity draws down existing goods-on-hand rows, and a positive quantity inserts a new row. It
 * returns an average per-unit cost for the ESD. GetProductLastPrice and GetProductCurrentCostPrice
 * derive costs from received rows and fall back to the product's CostPrice. The remaining methods
 * check categories against SdlCache.Products or SxSalesCategoryProducts, allocate scale IDs, and
 * change product status on reservation check-in or check-out, reloading SdlCache.Products where
 * they change data.
 */
using Infrastructure.Common.Models;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Logging;
using BelraBex;
using Infrastructure.Common.Utilities;
using System.Data.SqlTypes;

namespace BelraBex
{
    public partial class SdhProduct
    {
        #region GETTERS

        #region GoodsOnHand

        /// <summary>
        /// Updates the goods on hand in the database
        /// <para>
        /// Updates stock on hand for given product and quantity.
        /// Process:
        /// 1 Proces goods out first where is less than 0 (Return No Variance sales cost)
        /// Loop thru goods on hand to either reduce stock or if there are no more,
        /// add new goods on hand
        ///
        /// 2 Proces goods in thereafter and add new Goods on hand entry.
        /// </para>
        /// </summary>
        /// <param name="prod">Product</param>
        /// <param name="pQuantity">The quality stock to be adjusted</param>
        /// <param name="pCreateVenueTrans">Opt to create a stock variance entry</param>
        /// <param name="pBarcode">The product barcode</param>
        /// <returns>Average cost price to report to the ESD</returns>
        public static decimal UpdateStockOnHand(Infrastructure.Common.Models.SdhProductModel prod, int pStorageAreaID, Decimal pQuantity, decimal pSalesQuantity, bool pCreateVenueTrans, int pActiveUserID, decimal pCostPrice, string pOrderNumber, out DateTime pESDDatePosted, string pBarcode = "", int pTransactionID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // The out parameter must be assigned before any early return, so it starts at
            // SqlDateTime.MinValue. Only the Fidelio cruise-line ESD device replaces it with the
            // current date further down.
            DateTime esdPostDate = SqlDateTime.MinValue.Value;
            pESDDatePosted = esdPostDate;

            //Don't change stock on hand if no products
            if (pQuantity == 0)
                return 0;

            // If no locations then return
            if (pStorageAreaID <= 0)
                return 0;

            //Only update goods on hand if Product is a small product, stock item or recipe
            if (!prod.IsSmallProduct && !prod.IsStockItem && !prod.IsRecipe)
                return 0;

            //add small product to the collection if this product is a small product with a direct relationship
            //  to its master
            List<int> ix = new List<int>();

            // True when the caller passed no handler. The method then creates one here and
            // disposes it in the finally block, so a caller-supplied handler is left open.
            bool IsDatabaseSupplied = DB == null;
            // True when the caller passed no transaction. Only then does the method begin, commit,
            // roll back and dispose its own. A caller's transaction is never committed here, so
            // the caller decides its outcome.
            bool AreWeUsingLocalDatabase = pDBTran == null;
            // Holds the ESD price from the last loop pass. It stays 0 when no cost was
            // accumulated, and the method returns its absolute value.
            decimal lESDProductPrice = 0;

            if (IsDatabaseSupplied)
                DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();

            // .Result blocks until the asynchronous BeginTransaction completes, because this
            // method is synchronous.
            if (AreWeUsingLocalDatabase)
                pDBTran = DB.BeginTransaction().Result;

            //Now do the work
            try
            {
                // Recipes bypass the goods-on-hand logic below. The absolute quantity is passed
                // along with a flag that is true for stock coming in, and the recipe helper's
                // result is returned directly.
                if (prod.IsRecipe)
                {
                    if (pTransactionID > 0)
                    {
                        //Run recipe stock on Hand Update 
                        return UpdateRecipeStockOnHand(pStorageAreaID, Math.Abs(pQuantity), prod.ProductID, (pQuantity > 0), null, pActiveUserID, pTransactionID, null, DB, pDBTran).Result;
                    }
                    else
                    {
                        // A recipe with no transaction ID changes no stock and returns 0 from
                        // inside the try, so the finally block still disposes any locally created
                        // handler and transaction.
                        return 0;
                    }
                }

                // A small product with a master keeps its stock on the master, so the master's ID
                // is queued instead. If the master exists but is not a stock item, nothing is
                // booked. If GetProduct returns null, the master ID is still used.
                if (prod.IsSmallProduct && prod.MasterProductID > 0)
                {
                    SdhProductModel tMasterDB = GetProduct(prod.MasterProductID);
                    if (tMasterDB != null)
                    {
                        if (!tMasterDB.IsStockItem) //No Stock For Products
                            return 0;
                    }
                    ix.Add(prod.MasterProductID);
                }
                else
                {
                    ix.Add(prod.ProductID);
                }

                // A product with a mini-bar storage area always books stock there, overriding the
                // caller's storage area.
                if (prod.MiniBarStorageAreaID > 0)
                    pStorageAreaID = prod.MiniBarStorageAreaID;
                // Weight decoded from a scale barcode. It stays 0 for ordinary barcodes and is
                // passed on to getProductMeasurementQty.
                decimal hW = 0;
                try
                {
                    if (!String.IsNullOrEmpty(pBarcode))
                    {
                        if (pBarcode.Length > 6)
                        {
                            if (SdlCache.ActiveVenue.ScaleEANCode > 0)
                            {
                                if (pBarcode.StartsWith(SdlCache.ActiveVenue.ScaleEANCode.ToString()))
                                {
                                    // Takes the characters from index 6 up to, but not including,
                                    // the last character, and divides by 100. For a 13-character
                                    // barcode whose digits 6 to 11 are 001250, the weight is 1250
                                    // / 100 = 12.50.
                                    hW = Convert.ToDecimal(pBarcode.Substring(6, pBarcode.Length - 7)) / 100;
                                }
                            }
                        }
                    }
                }
                catch (Exception wx)
                {
                    // A barcode that cannot be parsed, such as a 7-character one yielding an empty
                    // substring, is only logged. The stock update continues with hW at 0.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.MiscellaneousError, "", wx, false);
                }

                //Get goods stock on hand
                int i = 0;
                // Both branches above add exactly one ID to ix, so this loop body runs once. The
                // counter i indexes the same element as tProdID.
                foreach (int tProdID in ix)
                {
                    // Total units taken out or put in during this pass, after any pack conversion.
                    // Together with dTotalUnitPrice it feeds the ESD average below.
                    decimal mSQty = 0;
                    //Process products
                    //First scan Goods OUT and work out balance
                    SdhProductModel tDB = GetProduct(ix[i]);
                    // mQty is the quantity in stock units that getProductMeasurementQty derives
                    // from the product, its stock-holding record, the requested quantity and any
                    // scale weight.
                    decimal mQty;
                    getProductMeasurementQty(tDB, prod, pQuantity, hW, out mQty);
                    //First process the -ve quantities (Goods OUT)
                    bool bExists = DBUtils.Exists("SdlGoodsOnHand", "WHERE ProductID=" + DBUtils.SQLSetIdStr(tProdID) +
                                                                    " AND StorageAreaID=" + DBUtils.SQLSetIdStr(pStorageAreaID), null, DB, pDBTran).Result;
                    // ID written into any new SdlGoodsOnHand row. It is the master's ID when the
                    // loaded record is itself a small product with a master.
                    int dbProdID = tDB.IsSmallProduct && tDB.MasterProductID > 0 ? tDB.MasterProductID : tProdID;
                    // Sum of unit price times units across every row touched, so the average is
                    // this total divided by the units involved.
                    decimal dTotalUnitPrice = 0; //Quick method for calculating the average price
                    //If ESD Device type is Fidelio Cruise line, take the date of the action/post date
                    if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevices.FidelioCruiseLine)
                        pESDDatePosted = Methods.GetCurrentDate();
                    // Goods out only runs when existing rows are present. A negative quantity with
                    // no rows falls to the else branch, which inserts a single row carrying the
                    // negative quantity.
                    if (mQty < 0 && bExists)
                    {
                        //Absoute QTY value
                        mQty = Math.Abs(mQty);
                        // Consumes rows one at a time, in the order GoodsOnHand.GetFirstInGoodsID
                        // returns them, until the requested quantity is covered. If rows run out,
                        // one negative row is inserted for the rest.
                        while (mQty > 0)
                        {
                            String dStr;
                            //First get Goods On Hand Goods ID with a larger balance than is asked for.
                            //If none are found then split into smaller amounts to satisfy the request.

                            decimal dUnitPrice = 0;
                            int tGoodsID = GoodsOnHand.GetFirstInGoodsID(tProdID, pStorageAreaID, DB, pDBTran, pOrderNumber).Result;
                            // No row is left to draw from, so the outstanding quantity is booked
                            // as a new row with a negative balance. For example, when 5 are
                            // requested and rows supply 3, a row of -2 is inserted.
                            if (tGoodsID <= 0)
                            {
                                // mQty was made positive for the loop. Negating it again makes
                                // NumUnitsReceived and BalanceAvail record the shortfall as a
                                // negative amount.
                                mQty = mQty * -1;
                                // The new GoodsID comes from the SdlSequence counter rather than
                                // from the database insert.
                                int dGoodsOnHandID = SdlSequence.GetNextValue("SdlGoodsOnHand").Result;

                                //Get default tax for product type
                                List<int> taxIDs = SdhTaxes.GetTaxIDs(prod.ProductTypeID, false, DB, pDBTran).Result;
                                TaxInfo tax = new TaxInfo();
                                // The tax percentage comes from the first tax ID for the product
                                // type. When the list is null, a default TaxInfo is used.
                                if (taxIDs != null)
                                    tax = SdhTaxes.GetTaxInfo(taxIDs[0]);

                                // The OrderNumber column and parameter are added only when an
                                // order number is given, so the column list and the value list
                                // always stay in step.
                                dStr = "INSERT INTO SdlGoodsOnHand (GoodsID, ProductID, StorageAreaID, NumUnitsReceived, UnitPrice, TaxPerc, DateTimeReceived, ReceivingUserID, BalanceAvail" + (!String.IsNullOrEmpty(pOrderNumber) ? ",OrderNumber" : "") + ") VALUES (" +
                                                        dGoodsOnHandID.ToString() + ", " +
                                                        DBUtils.SQLSetIdStr(dbProdID) + ", " +
                                                        DBUtils.SQLSetIdStr(pStorageAreaID) + ", " +
                                                        mQty.ToString() + ", " +
                                                        "@UnitPrice" + ", " +
                                                        tax.mPercentage.ToString() + ", " +
                                                        "@CurrentDate, " +
                                                        pActiveUserID.ToString() + ",@BalanceAvail" +
                                                        (!String.IsNullOrEmpty(pOrderNumber) ? ",@OrderNumber" : "") + ")";
                                // A positive caller cost wins. Otherwise the last received price
                                // of the master, or of the product itself, is used.
                                dUnitPrice = pCostPrice > 0 ? pCostPrice : GetProductLastPrice(prod.IsSmallProduct && prod.MasterProductID > 0 ? prod.MasterProductID : prod.ProductID, DB, pDBTran).Result;
                                // The command is created before its parameters are bound, and it
                                // runs on the same transaction as every other statement in this
                                // method.
                                DB.CreateCommand(dStr, pDBTran);
                                DB.AddParameter(
                                    "@CurrentDate",
                                    DbType.DateTime,
                                    Methods.GetCurrentDate(),
                                    ParameterDirection.Input);
                                DB.AddParameter(
                                    "@NumUnitsReceived",
                                    DbType.Decimal,
                                    mQty, ParameterDirection.Input);
                                DB.AddParameter(
                                    "@UnitPrice",
                                    DbType.Currency,
                                    dUnitPrice,
                                    ParameterDirection.Input);
                                DB.AddParameter(
                                    "@BalanceAvail",
                                    DbType.Decimal,
                                    mQty,
                                    ParameterDirection.Input);
                                if (!String.IsNullOrEmpty(pOrderNumber))
                                    DB.AddParameter(
                                        "@OrderNumber",
                                        DbType.String,
                                        pOrderNumber,
                                        ParameterDirection.Input);

                                // .Wait() keeps this synchronous method from moving on before the
                                // insert has completed.
                                DB.ExecuteNonQuery().Wait();

                                //Need to check if there is a Tobacco Pack conversion here, as with selling tabacco the pack information needs to stored on the GoodsOnHand entry to be deducted
                                decimal dUnitsToReduce = GoodsOnHand.GetDbBalanceAsUnits(prod, Math.Abs(mQty));
                                mSQty += dUnitsToReduce;
                                dTotalUnitPrice += dUnitPrice * dUnitsToReduce;
                                // The shortfall row covers everything that remains, so the while
                                // loop ends here.
                                break;
                            }
                            else
                            {
                                // Current balance of the chosen row. It is compared with the
                                // amount still needed.
                                decimal cBal = GoodsOnHand.GetStockOnHandForGoodsID(tGoodsID, DB, pDBTran).Result;
                                //Return the difference
                                decimal mBalance = 0;
                                // Example: balance 10 and need 4 leaves the row at 6 and ends the
                                // loop. Balance 3 and need 4 empties the row and leaves 1 for the
                                // next row. Equal amounts take the else branch and empty both.
                                if (cBal > mQty)
                                {
                                    cBal -= mQty;
                                    mBalance = mQty;
                                    mQty = 0;
                                }
                                else
                                {
                                    mQty -= cBal;
                                    mBalance = cBal;
                                    cBal = 0;
                                }
                                // UnitPrice is overwritten only when the caller supplies a
                                // positive cost. The @UnitPrice parameter is always bound but only
                                // referenced in that case.
                                dStr = "UPDATE SdlGoodsOnHand SET BalanceAvail=@BalanceAvail" + (
                                           pCostPrice > 0 ? ",UnitPrice=@UnitPrice" : "") + (
                                           !String.IsNullOrEmpty(pOrderNumber) ? ",OrderNumber=@OrderNumber" : "") + " WHERE GoodsID=" + tGoodsID.ToString();
                                DB.CreateCommand(dStr, pDBTran);
                                DB.AddParameter(
                                    "@UnitPrice",
                                    DbType.Currency,
                                    pCostPrice > 0 ? pCostPrice : prod.CostPrice,
                                    ParameterDirection.Input);
                                DB.AddParameter(
                                    "@BalanceAvail",
                                    DbType.Decimal,
                                    cBal,
                                    ParameterDirection.Input);
                                if (!String.IsNullOrEmpty(pOrderNumber))
                                    DB.AddParameter(
                                        "@OrderNumber",
                                        DbType.String,
                                        pOrderNumber,
                                        ParameterDirection.Input);
                                DB.ExecuteNonQuery().Wait();

                                //obtain unit price
                                dUnitPrice = GoodsOnHand.GetCostPriceForGoodID(tGoodsID, dbProdID, pStorageAreaID, DB, pDBTran).Result;
                                // A row with no positive cost falls back to the product's
                                // CostPrice.
                                dUnitPrice = dUnitPrice > 0 ? dUnitPrice : prod.CostPrice;

                                //Need to check if there is a Tobacco Pack conversion here, as with selling tabacco the pack information needs to stored on the GoodsOnHand entry to be deducted
                                decimal dUnitsToReduce = GoodsOnHand.GetDbBalanceAsUnits(prod, Math.Abs(mBalance));
                                mSQty += dUnitsToReduce;
                                // Accumulates cost for the units taken from this row. mBalance
                                // holds the units taken, not the row's remaining balance.
                                dTotalUnitPrice += dUnitPrice * dUnitsToReduce;
                            }
                        }
                    }
                    else
                    {
                        //The quantity is positive. We'll just place the goods in
                        //Process the balance (Goods In)
                        int dGoodsOnHandID = SdlSequence.GetNextValue("SdlGoodsOnHand").Result;
                        // Tax is resolved the same way as in the goods-out shortfall insert.
                        System.Collections.Generic.List<int> taxIDs = SdhTaxes.GetTaxIDs(prod.ProductTypeID, false, DB, pDBTran).Result;
                        TaxInfo tax = new TaxInfo();
                        if (taxIDs != null)
                            tax = SdhTaxes.GetTaxInfo(taxIDs[0]);
                        string dStr = "INSERT INTO SdlGoodsOnHand (GoodsID, ProductID, StorageAreaID, NumUnitsReceived, UnitPrice, TaxPerc, DateTimeReceived, ReceivingUserID, BalanceAvail" + (!String.IsNullOrEmpty(pOrderNumber) ? ",OrderNumber" : "") + ") VALUES (" +
                                    dGoodsOnHandID.ToString() + ", " +
                                    DBUtils.SQLSetIdStr(dbProdID) + ", " +
                                    DBUtils.SQLSetIdStr(pStorageAreaID) + ", " +
                                    mQty.ToString() + ", " +
                                    "@UnitPrice" + ", " +
                                    tax.mPercentage.ToString() + ", " +
                                    "@CurrentDate, " +
                                    pActiveUserID.ToString() + ",@BalanceAvail" +
                                    (!String.IsNullOrEmpty(pOrderNumber) ? ",@OrderNumber" : "") + ")";

                        //unit cost
                        decimal dUnitCost = 0;
                        // For a small product, the cost is rescaled from the master's last
                        // received price before the row is written. This overwrites pCostPrice for
                        // the rest of the pass.
                        if (prod.MasterProductID > 0 && prod.IsSmallProduct)
                        {
                            //Small product cost is the master product cost per unit divided by the number of units in a sale
                            SdhProductModel mDB = GetProduct(prod.MasterProductID);
                            //get product last price of the master product
                            decimal dLastPrice = GetProductLastPrice(mDB.ProductID, DB, pDBTran).Result;

                            if (mDB.IsBulkProduct)
                            {
                                switch ((MeasurementTypes)mDB.MeasurementTypeID)
                                {
                                    case MeasurementTypes.Grams:
                                        // Example: SalesQuantity 250 with a master last price of
                                        // 40 gives 250 / 1000 * 40 = 10.
                                        pCostPrice = (prod.SalesQuantity / 1000) * dLastPrice;
                                        break;
                                    case MeasurementTypes.Kilogram:
                                        // Kilogram masters divide by 1,000,000. Any other
                                        // measurement type leaves pCostPrice unchanged.
                                        pCostPrice = (prod.SalesQuantity / 1000000) * dLastPrice;
                                        break;
                                }
                            }
                            else
                            {
                                // Skipping a zero master SalesQuantity avoids a division by zero.
                                // Example: 1 / 24 of a master priced 48 costs 2.
                                if (mDB.SalesQuantity > 0)
                                {
                                    pCostPrice = (prod.SalesQuantity / mDB.SalesQuantity) * dLastPrice;
                                }
                            }

                            decimal mMasterQty;
                            // mMasterQty is the same request measured against the master product.
                            // It converts the cost per sale into a cost per stock unit.
                            getProductMeasurementQty(tDB, mDB, pQuantity, hW, out mMasterQty);
                            // Example: pCostPrice 10, mQty 4 and mMasterQty 2 give 10 / 4 * 2 = 5.
                            // A non-positive cost falls back to prod.CostPrice.
                            dUnitCost = pCostPrice > 0 ? pCostPrice / mQty * mMasterQty : prod.CostPrice;
                        }
                        DB.CreateCommand(dStr, pDBTran);
                        DB.AddParameter(
                            "@CurrentDate",
                            DbType.DateTime,
                            Methods.GetCurrentDate(),
                            ParameterDirection.Input);
                        DB.AddParameter(
                            "@NumUnitsReceived",
                            DbType.Decimal,
                            mQty, ParameterDirection.Input);
                        // A small product always takes dUnitCost, which stays 0 unless the master
                        // block above ran. Other products use a positive caller cost, or else
                        // CostPrice.
                        DB.AddParameter(
                            "@UnitPrice",
                            DbType.Currency,
                            prod.IsSmallProduct ? dUnitCost : pCostPrice > 0 ? pCostPrice : prod.CostPrice,
                            ParameterDirection.Input);
                        DB.AddParameter(
                            "@BalanceAvail",
                            DbType.Decimal,
                            mQty,
                            ParameterDirection.Input);
                        if (!String.IsNullOrEmpty(pOrderNumber))
                            DB.AddParameter(
                                "@OrderNumber",
                                DbType.String,
                                pOrderNumber,
                                ParameterDirection.Input);

                        DB.ExecuteNonQuery().Wait();

                        //Need to check if there is a Tobacco Pack conversion here, as with selling tabacco the pack information needs to stored on the GoodsOnHand entry to be deducted
                        decimal dUnitsToReduce = GoodsOnHand.GetDbBalanceAsUnits(prod, Math.Abs(mQty));
                        mSQty += dUnitsToReduce;

                        // pCostPrice may already have been rescaled for a small product above, and
                        // that value is used here.
                        dTotalUnitPrice += (pCostPrice > 0 ? pCostPrice : prod.CostPrice) * dUnitsToReduce;

                        //Zero GoodsOnHand
                        ZeroGoodsOnHand(dbProdID, pStorageAreaID, DB, pDBTran).Wait();
                    }

                    // Advances the index in step with the foreach item.
                    i++;

                    // An ESD price is produced only when some positive cost and a non-zero unit
                    // count were gathered. Otherwise lESDProductPrice stays 0.
                    if (dTotalUnitPrice > 0 && Math.Abs(mSQty) > 0)
                    {
                        //Calculated avg cost to ESD for this product.                        
                        if (prod.IsSmallProduct)
                        {
                            if (prod.MasterProductID <= 0)
                            {
                                // A small product without a master reports its own CostPrice
                                // unchanged.
                                lESDProductPrice = prod.CostPrice;
                            }
                            else
                            {
                                SdhProductModel mDB = GetProduct(prod.MasterProductID);
                                if (mDB.IsBulkProduct)
                                {
                                    if (mDB.MeasurementTypeID == 1) //Gram
                                    {
                                        // Gram masters divide the total by 1000 and by the sales
                                        // quantity. Kilogram masters use 1,000,000. Other types
                                        // leave the price at 0.
                                        lESDProductPrice = dTotalUnitPrice / 1000 / pSalesQuantity;
                                    }
                                    else if (mDB.MeasurementTypeID == 2) //KG
                                    {
                                        lESDProductPrice = dTotalUnitPrice / 1000000 / pSalesQuantity;
                                    }
                                }
                                else
                                {
                                    if (mDB.SalesQuantity > 0)
                                        lESDProductPrice = dTotalUnitPrice / mDB.SalesQuantity / (mSQty / prod.SalesQuantity);
                                }
                            }
                        }
                        else
                        {
                            // Example: a total cost of 30 over a sales quantity of 3 reports 10.
                            lESDProductPrice = dTotalUnitPrice / pSalesQuantity;
                        }
                    }
                }
                //Mark as processed
                DB.CreateCommand("UPDATE SdTransactions SET StockUpdated=" + DatabaseHandler.SQLBoolean(true) +
                                 " WHERE TransactionID=" + pTransactionID.ToString(), pDBTran);
                // The transaction row is flagged in the same transaction as the stock changes, so
                // both persist together. With the default of -1, the statement targets
                // TransactionID -1.
                DB.ExecuteNonQuery().Wait();

                // Commits only a transaction this method began. A caller's transaction stays open
                // for the caller.
                if (AreWeUsingLocalDatabase)
                    pDBTran.Commit();
            }
            catch (Exception ex)
            {
                // Logs the error and rolls back only a locally owned transaction that still has a
                // connection. The error is then rethrown, so callers always see a failure.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.MiscellaneousError, "", ex, false);
                if (AreWeUsingLocalDatabase)
                    if (pDBTran != null && pDBTran.Connection != null)
                        pDBTran.Rollback();

                // The message mentions stock variances only when the caller asked for a venue
                // transaction.
                string prc = (pCreateVenueTrans ? " or Save Stock Variances" : "");
                throw new Exception("Could not update Goods on Hand" + prc + " !\n" + (ex != null ? ex.ToString() : null));
            }
            finally
            {
                // Disposal happens on every exit path, including the early recipe and master
                // returns inside the try.
                if (AreWeUsingLocalDatabase)
                    if (pDBTran != null)
                        pDBTran.Dispose();

                if (IsDatabaseSupplied && DB != null)
                    DB.Dispose();
            }

            //return ESD price
            return Math.Abs(lESDProductPrice);
        }

        /// <summary>
        /// Recalculates the stock on hand of a product in a storage area
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <param name="pStorageAreaID">Storage Area ID</param>
        /// <param name="pDB">Database Handler</param>
        /// <param name="pDBTran">Database Transaction</param>
        public static async Task ZeroGoodsOnHand(int pProductID, int pStorageAreaID, IDatabase pDB, DbTransaction pDBTran)
        {
            // Runs the RecalcStockOnHand stored procedure for one product and storage area on the
            // caller's handler and transaction. The timeout is set to 0 and the command type is
            // set before parameters are bound.
            pDB.CreateCommand("RecalcStockOnHand", pDBTran);
            pDB.SetCommandTimeout(0);
            pDB.SetCommandType(CommandType.StoredProcedure);

            pDB.AddParameter(
                "@ProductID",
                DbType.Int32,
                pProductID,
                ParameterDirection.Input);
            pDB.AddParameter(
                "@StorageAreaID",
                DbType.Int32,
                pStorageAreaID,
                ParameterDirection.Input);

            // The caller owns pDB, so it is not disposed here.
            await pDB.ExecuteNonQuery();
        }

        /// <summary>
        /// Gets the last received unit price of a product
        /// </summary>
        /// <param name="DB">Database Handler</param>
        /// <param name="pDBTran">Database Transaction</param>
        /// <returns>The product cost price if there are no goods on hand for this product</returns>
        public static async Task<decimal> GetProductLastPrice(int pProductID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // A handler is created and disposed only when the caller passed none.
            bool doDispose = DB == null;
            try
            {
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();
                // Takes the most recently received UnitPrice for the product across all storage
                // areas. NOLOCK means rows from uncommitted transactions can be read.
                DB.CreateCommand("SELECT TOP 1 GOH.UnitPrice FROM SdlGoodsOnHand GOH WITH (NOLOCK) WHERE GOH.ProductID = @ProductID ORDER BY DateTimeReceived DESC;", pDBTran);

                DB.AddParameter(
                    "@ProductID",
                    DbType.Int32,
                    pProductID,
                    ParameterDirection.Input);

                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    // With no received rows, the product's cached CostPrice is returned, or 0 when
                    // GetProduct finds nothing.
                    if (!SQLdta.HasRows)
                        return GetProduct(pProductID)?.CostPrice ?? 0;
                    if (await SQLdta.ReadAsync())
                    {
                        // A NULL price is returned as 0, not as the product cost.
                        return SQLdta[0] == DBNull.Value ? 0 : SQLdta.GetDecimal(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is wrapped with a fixed message and the original exception as its
                // inner exception.
                throw new Exception("Could not get last price for product! ", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
            // Reached only if the reader reported rows but returned none to ReadAsync.
            return 0;
        }

        /// <summary>
        /// Gets the current cost price for an item for a specified amount (Quantity Sold)
        /// </summary>
        /// <param name="pProduct"></param>
        /// <param name="pQty"></param>
        /// <param name="pStorageAreaID"></param>
        /// <param name="varianceIsPositive"></param>
        /// <param name="DB"></param>
        /// <param name="pDBTran"></param>
        /// <returns></returns>
        public static async Task<decimal> GetProductCurrentCostPrice(SdhProductModel pProduct, decimal pQty, int pStorageAreaID = -1,
            bool varianceIsPositive = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // As in GetProductLastPrice, a handler is created and disposed here only when none was
            // passed.
            bool doDispose = DB == null;
            decimal costPrice;

            try
            {  
                //Allows a product to be edited (positive quantity positive variance amount not affect cost price)
                if (varianceIsPositive || pQty <= 0)
                {
                    //return product cost price
                    return await GetProductLastPrice(pProduct.ProductID, DB, pDBTran);
                }

                costPrice = 0;

                //Set variance out qty in customer units
                decimal unitsToDeduct = pQty;
                // See which mtype this is and convert qty
                if (pProduct.MeasurementTypeID == 2)  //allow decimal places on stock receive
                {
                    //Change mass to weight
                    unitsToDeduct = pQty * 1000;  //Quantity in grams
                }

                // Reads only rows with a positive balance, in GoodsID order. The storage-area
                // filter is added only for a positive area, although the parameter is always
                // bound.
                string cStr = "SELECT UnitPrice,BalanceAvail FROM SdlGoodsOnHand WITH (NOLOCK) WHERE BalanceAvail > 0 AND ProductID=@ProductID" + (pStorageAreaID > 0 ? " AND StorageAreaID=@StorageAreaID" : "") + " ORDER BY GoodsID";
                if (doDispose)
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
                DB.CreateCommand(cStr, pDBTran);

                DB.AddParameter(
                    "@ProductID",
                    DbType.Int32,
                    pProduct.IsSmallProduct ? pProduct.MasterProductID : pProduct.ProductID,
                    ParameterDirection.Input);

                DB.AddParameter(
                        "@StorageAreaID",
                        DbType.Int32,
                        pStorageAreaID,
                        ParameterDirection.Input);

                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (SQLdta != null && SQLdta.HasRows)
                    {
                        decimal dUnitCost = 0;
                        decimal dBalanceAvail = 0;
                        decimal tUnitsToDeduct = unitsToDeduct;
                        //reader the goods on hand for the 
                        while (await SQLdta.ReadAsync())
                        {
                            dUnitCost = await DB.SQLGetDecimal(SQLdta, 0);
                            dBalanceAvail = await DB.SQLGetDecimal(SQLdta, 1);

                            if (tUnitsToDeduct > dBalanceAvail)
                            {
                                costPrice += (dUnitCost * dBalanceAvail);
                                tUnitsToDeduct -= dBalanceAvail;
                            }
                            else
                            {
                                costPrice += (dUnitCost * tUnitsToDeduct);
                                tUnitsToDeduct = 0;
                                break;
                            }
                        }

                        // When the rows run out, the remaining units keep being charged at the
                        // last row's cost and balance. The query only returns positive balances,
                        // so the loop always ends. Example: need 10 with one row of 4 at 5 gives
                        // 20 + 20 + 10 = 50.
                        if (tUnitsToDeduct > 0)
                        {
                            //Keep deducting units from the stock on hand
                            while (tUnitsToDeduct > 0)
                            {
                                if (tUnitsToDeduct > dBalanceAvail)
                                {
                                    costPrice += (dUnitCost * dBalanceAvail);
                                    tUnitsToDeduct -= dBalanceAvail;
                                }
                                else
                                {
                                    costPrice += (dUnitCost * tUnitsToDeduct);
                                    break;
                                }
                            }
                        }
                        if (costPrice > 0)
                        {
                            // Converts the total into a per-unit cost. For example, 56 / 5 = 11.2.
                            costPrice = (costPrice / unitsToDeduct);
                        }
                        else
                        {
                            //retriev cost from product, in case of products that have no purchase price against
                            costPrice = await GetProductLastPrice(pProduct.ProductID, DB, pDBTran);
                        }
                    }
                    else
                    {
                        //retriev cost from product, in case of products that have no purchase price against
                        costPrice = await GetProductLastPrice(pProduct.ProductID, DB, pDBTran);
                    }
                }

                // For a small product with a master, the per-unit cost is scaled to one sale of
                // the small product. The master's CostPrice is used when no cost was found. Other
                // master types and a zero master SalesQuantity leave the cost as it is.
                if (pProduct.IsSmallProduct && pProduct.MasterProductID > 0)
                {
                    //Small product cost is the master product cost per unit divided by the number of units in a sale
                    SdhProductModel mDB = GetProduct(pProduct.MasterProductID);
                    if (mDB.IsBulkProduct)
                    {
                        switch ((MeasurementTypes)mDB.MeasurementTypeID)
                        {
                            case MeasurementTypes.Grams:
                                costPrice = (pProduct.SalesQuantity / 1000) * (costPrice > 0 ? costPrice : mDB.CostPrice);
                                break;
                            case MeasurementTypes.Kilogram:
                                costPrice = (pProduct.SalesQuantity / 1000000) * (costPrice > 0 ? costPrice : mDB.CostPrice);
                                break;
                        }
                    }
                    else
                    {
                        if (mDB.SalesQuantity > 0)
                        {
                            costPrice = (pProduct.SalesQuantity / mDB.SalesQuantity) * (costPrice > 0 ? costPrice : mDB.CostPrice);
                        }
                    }
                }
                else
                {
                    // A product that is not small, with no positive cost, falls back to its
                    // CostPrice. A small product without a master keeps the value found.
                    if (costPrice <= 0)
                    {
                        if (!pProduct.IsSmallProduct)
                        {
                            costPrice = pProduct.CostPrice;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Error getting product current cost price", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }

            return costPrice;
        }

        #endregion

        #region PRODUCTS

        /// <summary>
        /// Calculates the average price of a product
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <returns>0 if there are no goods received for this product</returns>
        public static async Task<decimal> GetProductAveragePrice(int pProductID)
        {
            // Returns the plain mean of all positive, non-null unit prices received for the
            // product. For example, 10, 0 and 14 give (10 + 14) / 2 = 12. The ORDER BY does not
            // change the mean.
            decimal price = 0;
            int count = 0;
            string cStr = "SELECT detail.UnitPrice" +
                          " FROM SdlGoodsReceivedDetail AS detail WITH (NOLOCK)" +
                          " INNER JOIN SdlGoodsReceivedHeader AS header WITH (NOLOCK)" +
                          " ON detail.OrderNumber=header.OrderNumber" +
                          " WHERE detail.ProductID=" + DBUtils.SQLSetIdStr(pProductID) +
                          " ORDER BY DateTimeReceived DESC";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                if (SQLdta[0] != DBNull.Value)
                                {
                                    if (SQLdta.GetDecimal(0) > 0)
                                    {
                                        price += SQLdta.GetDecimal(0);
                                        count += 1;
                                    }
                                }
                            }

                            if (count > 0)
                                price = price / count;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get average price for product!", ex);
            }
            return price;
        }

        /// <summary>
        /// Gets next free scale product id for a new product
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetNextScaleProdID()
        {
            // Stays -1 when the query returns no row. Any result below 1000 yields "1000".
            int dScaleProdID = -1;
            // Looks only at products whose type has ProductTypeType = 1.
            string cStr = "SELECT MAX(Scale_ProductID) FROM SdlProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType = 1)";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            int dID = await DB.SQLGetId(SQLdta, 0);
                            dScaleProdID = dID;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Get Next Scale Product ID", ex);
            }
            // Example: a maximum of 1042 returns "1043", and a maximum of 250 returns "1000".
            if (dScaleProdID >= 1000)
                return (dScaleProdID + 1).ToString();

            return "1000";
        }

        /// <summary>
        /// Checks if Scale Product ID Exists
        /// </summary>
        /// <param name="pScaleProdID"></param>
        /// <param name="pProductID">If <0, then new product</param>
        /// <returns></returns>
        public static async Task<bool> ScaleProdIDExist(int pScaleProdID, int pProductID)
        {
            // Excludes pProductID, so a product being edited does not clash with its own scale ID.
            return await DBUtils.Exists("SdlProducts", "WHERE Scale_ProductID=" + pScaleProdID.ToString() +
                                                       " AND ProductID <> " + pProductID.ToString());
        }


        /// <summary>
        /// Update the product status
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <param name="pProductStatusID">Product Status ID</param>
        /// <returns></returns>
        public static async Task<bool> UpdateProductStatus(int pProductID, int pProductStatusID)
        {
            // Reports success only when exactly one row was updated.
            bool dOK = false;
            try
            {
                StringBuilder cBuild = new StringBuilder();
                cBuild.Append("UPDATE SdlProducts SET");
                cBuild.Append(" ProductStatusID=" + DBUtils.SQLSetIdStr(pProductStatusID));
                cBuild.Append(" WHERE ProductID=" + DBUtils.SQLSetIdStr(pProductID));
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(cBuild.ToString());
                    dOK = (await DB.ExecuteNonQuery() == 1);
                }

                // The product cache is reloaded after the update, even when no row changed, so
                // SdlCache.Products reflects the database.
                SdlCache.Products = await SdhProduct.LoadAll();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Unknown, "", ex, false);
                // The message records both IDs, and the original exception is kept as the inner
                // exception.
                throw new Exception("Could not Update Product Status, (ProductID=" + pProductID.ToString() + " ,StatusID=" + pProductStatusID.ToString() + ")", ex);
            }
            return dOK;
        }

        /// <summary>
        /// Checks if any products are attached to the category
        /// </summary>
        /// <param name="pProductTypeID">Product Type ID</param>
        public static async Task<bool> CheckProductsOnProductType(int pProductTypeID, bool pIsMainCategory)
        {
            // For a main category, the answer comes from active products in the in-memory cache,
            // and a null cache yields false. For a sales category, SxSalesCategoryProducts is
            // queried.
            switch (pIsMainCategory)
            {
                case true:
                    if (SdlCache.Products != null)
                    {
                        foreach (SdhProductModel dDB in SdlCache.Products)
                        {
                            if (dDB.ProductTypeID == pProductTypeID && dDB.IsActive)
                                return true;
                        }
                    }
                    break;
                default:
                    if (await checkProductsOnSalesCategory(pProductTypeID, -1, false))
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Checks if any products are attached to the Sub category
        /// </summary>
        /// <param name="pCategoryID">Category ID</param>
        /// <param name="pSubCategoryID">Sub Category ID</param>
        /// <param name="pIsMainSubCategory">IF product is attached to main category or sales category</param>
        public static async Task<bool> CheckProductsOnSubCategory(int pCategoryID, int pSubCategoryID, bool pIsMainSubCategory)
        {
            // Same split as the product-type check. The main branch matches SubCategoryID only and
            // does not use pCategoryID.
            switch (pIsMainSubCategory)
            {
                case true:
                    if (SdlCache.Products != null)
                    {
                        foreach (SdhProductModel dDB in SdlCache.Products)
                        {
                            if (dDB.SubCategoryID == pSubCategoryID && dDB.IsActive)
                                return true;
                        }
                    }
                    break;
                default:
                    if (await checkProductsOnSalesCategory(pCategoryID, pSubCategoryID, true))
                        return true;
                    break;
            }
            return false;
        }

        //Check Sales Category Products
        private static async Task<bool> checkProductsOnSalesCategory(int pCategoryID, int pSubCatID, bool pIsSubCat)
        {
            string cStr = "";
            // The sub-category filter adds the category condition only for a positive category ID.
            if (pIsSubCat)
            {
                cStr = "WHERE SalesSubCategoryID = " + pSubCatID.ToString() + (pCategoryID > 0 ? " AND SalesProductTypeID = " + pCategoryID.ToString() : "");
            }
            else
            {
                cStr = "WHERE SalesProductTypeID = " + pCategoryID.ToString();
            }
            return await DBUtils.Exists("SxSalesCategoryProducts", cStr);
        }

        /// <summary>
        /// This function updates the status of a product
        /// i.e. on check in set the product status
        /// i.e. on check out set the product status
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <param name="pResStatus">Reservation Status</param>
        /// <param name="pPrevResStatusID">Previous Reservation Status</param>
        /// <returns>Updated Product Status</returns>
        public static async Task<bool> DoProductStatus(int pProductID, int pResStatus, int pPrevResStatusID)
        {
            //Rovers and status pending do nothing
            if (pResStatus == 0 || pResStatus == 1 || 
                pPrevResStatusID == pResStatus)
                return false;
            // Status 0 and 1, and unchanged statuses, return false before this point, so only real
            // transitions look up the product.
            SdhProductModel dDB = GetProduct(pProductID);
            if (dDB == null)
                return false;
            int productStatusID = -1;
            // Takes the first active cached status whose flag matches the transition. If that
            // status is already the product's status, the loop stops with no change.
            foreach (SdhProductStatusModel sDB in SdlCache.ProductStatuses)
            {
                //Skip if its inactive
                if (!sDB.IsActive)
                    continue;
                if (sDB.OnCheckIn && (pResStatus == (int)ReservationStatus.CHECKED_IN))
                {
                    if(sDB.OnCheckIn)
                    {
                        if (sDB.ProductStatusID == dDB.ProductStatusID)
                            break;
                        productStatusID = sDB.ProductStatusID;
                        break;
                    }
                }
                else if (sDB.OnCheckOut && pResStatus == (int)ReservationStatus.CHECKED_OUT || pResStatus == (int)ReservationStatus.CHECKED_OUT_CASH)
                {
                    // In the branch condition above, && binds tighter than ||, so CHECKED_OUT_CASH
                    // reaches this branch for any status. This inner test then still requires
                    // OnCheckOut.
                    if (sDB.OnCheckOut)
                    {
                        if (sDB.ProductStatusID == dDB.ProductStatusID)
                            break;
                        productStatusID = sDB.ProductStatusID;
                        break;
                    }
                }
            }

            // When no status applies, the cache is reloaded and false is returned without saving.
            if (productStatusID < 0)
            {
                SdlCache.Products = await LoadAll();
                return false;
            }

            // The matched status is saved on the product, and true is returned whatever Save
            // returns.
            dDB.ProductStatusID = productStatusID;
            //Save
            dDB = await Save(dDB);
            return true;
        }

        public static async Task<bool> Reload()
        {
            // Replaces the cached product list with a fresh load and always returns true.
            SdlCache.Products = await LoadAll();
            return true;
        }

        public static async Task<int> CreateProductID(string pName, string pDesc, int pProductTypeID, int pSalesProductTypeID)
        {
            // -1 is returned for a non-positive type or when either cache is missing.
            int prodID = -1;
            if (pProductTypeID <= 0)
                return prodID;
            if (SdlCache.ProductTypes == null)
                return prodID;
            if (SdlCache.Products == null)
                return prodID;
            foreach(SdhProductModel prod in SdlCache.Products)
            {
                // Names are compared exactly, including case. The first cached product with the
                // same name is reused instead of creating a duplicate.
                if (prod.Name == pName)
                    return prod.ProductID;
            }
            SdhProductModel product = new SdhProductModel(SdlCache.ActiveVenue.VenueID);
            product.Name = pName;
            // An empty description is stored as "Unknown".
            product.Description = String.IsNullOrEmpty(pDesc) ? "Unknown" : pDesc;
            product.ProductTypeID = pProductTypeID;
            product.VenueID = SdlCache.ActiveVenue.VenueID;
            product = await SdhProduct.Save(product);
            if (product.Saved)
            {
                bool onSalesCategories = pSalesProductTypeID > 0;
                // The main sales category link is skipped if this product already has a link to
                // that category with no sub-category.
                if (onSalesCategories)
                    onSalesCategories = !await DBUtils.Exists("SxSalesCategoryProducts", " WHERE ProductID = " + product.ProductID.ToString() + " AND SalesProductTypeID = " + pSalesProductTypeID.ToString() + " AND SalesSubCategoryID IS NULL");
                if (onSalesCategories)
                {
                    SalesProductsList salesProd = new SalesProductsList()
                    {
                        ProductID = product.ProductID,
                        Name = product.Name,
                        Description = product.Description,
                        SalesCategoryID = pSalesProductTypeID,
                        SalesSubCategoryID = -1
                    };
                    //Save to Main Sales Category
                    await SdhProduct.SaveSalesCategoryProducts(new List<SalesProductsList>() { salesProd  });
                }
                // -1 is still returned when Save reports that the product was not saved.
                prodID = product.ProductID;
            }

            return prodID;
        }

        #endregion

        #endregion
    }
}
