/*
 * Keeps stock per product and storage area as rows in SdlGoodsOnHand, each with a received
 * quantity and an available balance held in measurement units rather than sale units. Receipts and
 * stock transfers add rows, and transfers drain the oldest positive rows of the source area first,
 * then copy the moved quantity into new rows in the target area. Read methods sum or convert these
 * balances for display, for cost prices taken in GoodsID order, and for a product's stock on a
 * given date. That date figure starts from the nearest stock take and adds the net movement that
 * getStockMovementForPeriod builds from one batched multi-result query plus a GRV query. Write
 * methods either open and own a handler and transaction or join the IDatabase and DbTransaction a
 * caller passes in.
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
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Holds only static members and no fields, so every method depends only on its arguments, the
    /// database and the shared caches it reads, such as SdlCache and SdhProduct.
    /// </summary>
    public class GoodsOnHand
    {
        /// <summary>
        /// Runs once over the whole list inside one transaction. Each stock item has its
        /// UnitsReceived rewritten in place into stored measurement units, is inserted as a new
        /// goods row, and is then followed by the RecalcStockOnHand procedure for its product and
        /// area. The returned list is the same list, so callers see the converted UnitsReceived and
        /// the Saved flag. Items whose product is not a stock item are skipped and keep their
        /// previous Saved value.
        /// </summary>
        public static async Task<List<GoodsOnHandModel>> Save(int pOldNumUnits, List<GoodsOnHandModel> pData, int pActiveUserID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // The transaction starts before the loop, so a failure on any item rolls back the
                // rows inserted for earlier items too.
                DbTransaction dbTran = await DB.BeginTransaction();
                try
                {
                    foreach (GoodsOnHandModel P in pData)
                    {
                        // The product is read from the product cache helper on each pass. Its
                        // stock flag decides whether the item is stored at all.
                        SdhProductModel product = SdhProduct.GetProduct(P.ProductID);

                        if (product.IsStockItem)
                        {
                            // A fresh GoodsID is drawn from the named sequence for each inserted
                            // row rather than from an identity column.
                            Int32 goodsID = await SdlSequence.GetNextValue("SdlGoodsOnHand");

                            if (product.IsBulkProduct)
                            {
                                // Bulk products are stored in millilitres or milligrams. For
                                // example, 2.5 received of a bulk volume product becomes 2500, and
                                // 3 received of a bulk weight product becomes 3000000.
                                if (product.MeasurementTypeID == 1)
                                {
                                    //Volume
                                    P.UnitsReceived = P.UnitsReceived * 1000; //Convert to mls
                                }
                                else if (product.MeasurementTypeID == 2)
                                {
                                    //Weight
                                    P.UnitsReceived = P.UnitsReceived * 1000000; //Convert to mg
                                }
                            }
                            else if (product.SalesQuantity > 0)
                            {
                                // Non-bulk products are scaled by their SalesQuantity only for
                                // volume or weight measurement types. For example, 4 units with
                                // SalesQuantity 750 become 3000. Other measurement types keep the
                                // plain unit count.
                                if (product.MeasurementTypeID == 1 || product.MeasurementTypeID == 2)
                                {
                                    P.UnitsReceived = P.UnitsReceived * product.SalesQuantity;
                                }
                            }

                            // The balance is stored as an absolute value while NumUnitsReceived
                            // keeps its sign. A receipt of -5 is therefore inserted with
                            // NumUnitsReceived -5 and BalanceAvail 5.
                            decimal balanceAvailable = P.UnitsReceived;

                            if (balanceAvailable < 0)
                            {
                                balanceAvailable *= -1;
                            }

                            // Numbers are appended as text, and only the received date goes in as
                            // the @Date parameter added after CreateCommand.
                            string SQLstr = "INSERT INTO SdlGoodsOnHand (GoodsID,OrderNumber,ProductID,StorageAreaID,NumUnitsReceived,UnitPrice,TaxPerc,DateTimeReceived,ReceivingUserID,BalanceAvail) " + "VALUES (" + DBUtils.SQLSetIdStr(goodsID) + ",";
                            SQLstr = SQLstr + DBUtils.SQLString(P.OrderNumber, false) + ",";
                            SQLstr = SQLstr + DBUtils.SQLSetIdStr(P.ProductID) + ",";
                            SQLstr = SQLstr + DBUtils.SQLSetIdStr(P.StorageAreaID) + ",";
                            SQLstr = SQLstr + P.UnitsReceived + ",";
                            SQLstr = SQLstr + P.UnitPrice + ",";
                            SQLstr = SQLstr + P.TaxPercentage + ",";
                            SQLstr = SQLstr + "@Date" + ",";
                            SQLstr = SQLstr + P.ReceivingUserID + ",";
                            SQLstr = SQLstr + balanceAvailable + ")";

                            // CreateCommand sets the handler's current command, so the @Date
                            // parameter must be added after it and before the execute.
                            DB.CreateCommand(SQLstr, dbTran);
                            // The receive time is the current date from Methods, not a value
                            // carried on the model.
                            DB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                            await DB.ExecuteNonQuery();

                            // The stock recalculation runs in the same transaction right after the
                            // insert, so it sees the new row before commit.
                            DB.CreateCommand("RecalcStockOnHand", dbTran);
                            DB.SetCommandTimeout(0);
                            DB.SetCommandType(CommandType.StoredProcedure);
                            DB.AddParameter("@ProductID", DbType.Int32, P.ProductID, ParameterDirection.Input);
                            DB.AddParameter("@StorageAreaID", DbType.Int32, P.StorageAreaID, ParameterDirection.Input);
                            // Saved reflects the row count the stored procedure reports, not the
                            // insert, so it depends on what the procedure returns as affected
                            // rows.
                            P.Saved = await DB.ExecuteNonQuery() > 0;
                        }
                    }
                    // Commits only after every item in the list has been inserted and
                    // recalculated.
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    // The failure is logged against the active venue from SdlCache before the
                    // rollback.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ServicesAccessError, "Could not save Goods on Hand", ex);

                    // In ADO.NET a transaction that has already completed reports a null
                    // Connection, so this check avoids calling Rollback on one that is no longer
                    // active.
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }

                    // Callers receive a wrapped exception and no list, so no partial result is
                    // returned after a rollback.
                    throw new Exception("Could not save Goods on Hand", ex);
                }
                finally
                {
                    // The transaction is disposed whether it committed or rolled back. The handler
                    // itself is released by the surrounding using block.
                    dbTran?.Dispose();
                }
            }

            // Returns the input list itself, with UnitsReceived converted to stored units for
            // stock items.
            return pData;
        }

        /// <summary>
        /// Moves pQuantity, given in sale units, from pOldStorageAreaID to pStorageAreaID inside
        /// the caller's handler and transaction, first in first out. Each pass reduces the oldest
        /// positive source row and inserts a matching destination row tagged with pStockTransferID.
        /// It returns false when the source area has no goods row for the product, and true once at
        /// least one row has been moved.
        /// </summary>
        public static async Task<bool> TransferProduct(int pProductID, int pStorageAreaID, decimal pQuantity, int pUserID, int pOldStorageAreaID, int pStockTransferID,
            IDatabase pDB, DbTransaction pDBTran)
        {
            bool saved = false;

            // Exists matches any row, even one with a zero or negative balance. If rows exist but
            // none is positive, the loop below breaks on its first pass and the method returns
            // false.
            if (!await DBUtils.Exists("SdlGoodsOnHand", "WHERE ProductID=" + DBUtils.SQLSetIdStr(pProductID) + " AND StorageAreaID=" + DBUtils.SQLSetIdStr(pOldStorageAreaID), null, pDB, pDBTran))
            {
                return false;
            }
            else
            {
                SdhProductModel product = SdhProduct.GetProduct(pProductID);

                // The requested quantity is turned into the same stored units as BalanceAvail. For
                // example, 2 units of a product with SalesQuantity 750 becomes 1500.
                if (product.SalesQuantity > 0)
                {
                    //Convert number units into balance available measurement units
                    pQuantity = pQuantity * product.SalesQuantity;
                }
                // For bulk products, volume is scaled by 1000 and weight by 1000000 so the
                // quantity matches balances stored in millilitres or milligrams.
                if (product.IsBulkProduct)
                {
                    //Convert number units into balance available measurement units
                    if (product.MeasurementTypeID == 1)
                    {
                        //Volume
                        pQuantity = pQuantity * 1000; //Convert to mls
                    }
                    else if (product.MeasurementTypeID == 2)
                    {
                        //Weight
                        pQuantity = pQuantity * 1000000; //Convert to mg
                    }
                }

                // Errors here are wrapped and rethrown without a rollback, because the transaction
                // belongs to the caller.
                try
                {
                    // Keeps drawing from source rows until the requested quantity is used up or no
                    // positive source row is left. Any quantity still unmet at that point is not
                    // moved.
                    while (pQuantity > 0)
                    {
                        //Check the first in goods balance
                        int firstInGoodsID = await BelraBex.GoodsOnHand.GetFirstInGoodsID(pProductID, pOldStorageAreaID, pDB, pDBTran);

                        // A result of -1 or less means no positive row remains, so the transfer
                        // stops with whatever was moved so far.
                        if (firstInGoodsID <= 0)
                        {
                            break;
                        }

                        // Reads the current BalanceAvail of that row in stored units.
                        decimal OldStorageAreaOnHand = await GetStockOnHandForGoodsID(firstInGoodsID, pDB, pDBTran);
                        decimal unitsTransfered;

                        // Takes the whole row when it holds less than is still needed. For
                        // example, with rows of 3000 and 5000 and a request of 4000, the first
                        // pass moves 3000 and leaves that row at 0 with 1000 still needed. The
                        // second pass moves 1000 and leaves 4000.
                        if (OldStorageAreaOnHand < pQuantity)
                        {
                            pQuantity -= OldStorageAreaOnHand;
                            unitsTransfered = OldStorageAreaOnHand;
                            OldStorageAreaOnHand = 0;
                        }
                        else
                        {
                            OldStorageAreaOnHand -= pQuantity;
                            unitsTransfered = pQuantity;
                            pQuantity = 0;
                        }

                        // Writes the reduced balance, stamps the transfer time, user and transfer
                        // id, and adds to NumUnitsTransferred cumulatively. ISNULL treats a row
                        // never transferred before as 0. StockTransferID is overwritten by the
                        // most recent transfer that drew on the row.
                        string SQLstr = "UPDATE SdlGoodsOnHand SET BalanceAvail=" + OldStorageAreaOnHand + 
                            ",TransferDateTime=@Date,TransferUserID=" + DBUtils.SQLSetIdStr(pUserID) + 
                            ",NumUnitsTransferred=(ISNULL(NumUnitsTransferred, 0) + " + unitsTransfered + ")" +
                            ",StockTransferID=" + DBUtils.SQLSetIdStr(pStockTransferID) + 
                            " WHERE GoodsID=" + DBUtils.SQLSetIdStr(firstInGoodsID);

                        pDB.CreateCommand(SQLstr, pDBTran);
                        pDB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                        await pDB.ExecuteNonQuery();

                        // Set as soon as one source row has been reduced, so a later failure in
                        // the loop still throws rather than returning this value.
                        saved = true;

                        //Add the transferred goods to the new storage area
                        Int32 newGoodsID = await SdlSequence.GetNextValue("SdlGoodsOnHand");

                        // The new destination row has NumUnitsReceived and BalanceAvail both equal
                        // to the moved quantity. Unit price and order number are copied by
                        // subselect from the source row, so cost and receipt lineage carry over.
                        // The tax percentage comes from the default tax, not from the source row.
                        SQLstr = "INSERT INTO SdlGoodsOnHand (GoodsID,ProductID,StorageAreaID,NumUnitsReceived,UnitPrice,TaxPerc,DateTimeReceived,ReceivingUserID," +
                            "BalanceAvail,StockTransferID,OrderNumber)" +
                            " SELECT " + DBUtils.SQLSetIdStr(newGoodsID) + "," + DBUtils.SQLSetIdStr(pProductID) + "," + DBUtils.SQLSetIdStr(pStorageAreaID) + "," + 
                            unitsTransfered + ",(SELECT UnitPrice FROM SdlGoodsOnHand WITH (NOLOCK) WHERE GoodsID=" + DBUtils.SQLSetIdStr(firstInGoodsID) + ")," +
                            SdhTaxes.GetTaxInfo(SdhTaxes.GetDefaultTaxID()).mPercentage + ",@Date," + DBUtils.SQLSetIdStr(pUserID) + "," +
                            unitsTransfered + "," + DBUtils.SQLSetIdStr(pStockTransferID) +
                            ",(SELECT OrderNumber FROM SdlGoodsOnHand WITH (NOLOCK) WHERE GoodsID=" + DBUtils.SQLSetIdStr(firstInGoodsID) + ")";

                        // Uses a new @Date parameter, because CreateCommand starts a fresh command
                        // for this insert.
                        pDB.CreateCommand(SQLstr, pDBTran);
                        pDB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                        await pDB.ExecuteNonQuery();

                        //Check if any of the balances are not there for the new storage area
                        await SdhProduct.ZeroGoodsOnHand(pProductID, pStorageAreaID, pDB, pDBTran);

                        saved = true;
                    }
                }
                catch (Exception ex)
                {
                    // Wraps any failure from the loop. Rollback is left to whoever began pDBTran.
                    throw new Exception("Could not update Goods on Hand", ex);
                }
            }

            return saved;
        }

        /// <summary>
        /// Combines the raw per-product balances of a storage area with filterStockProducts, which
        /// turns them into display quantities.
        /// </summary>
        public static async Task<List<TransferProductTableDisplay>> GetStockProductsInWebStorageArea(int pStorageAreaID)
        {
            try
            {
                return filterStockProducts(await GetStockProductsInStorageArea(pStorageAreaID));
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get stock transfer products in storage area for web", ex);
            }
        }

        /// <summary>
        /// Returns one output entry per input entry, in the same order. Entries that should not
        /// show are flagged with Visible false rather than dropped. Each entry gets its measured
        /// balance, a display string, a transfer tag and, when the product has a smaller-units
        /// product, the split of the balance into that smaller unit.
        /// </summary>
        private static List<TransferProductTableDisplay> filterStockProducts(List<TransferProductTableDisplay> pProds)
        {
            List<TransferProductTableDisplay> transferProds = new List<TransferProductTableDisplay>();

            try
            {
                foreach (TransferProductTableDisplay prod in pProds)
                {
                    TransferProductTableDisplay transferProd = prod;

                    int productID = transferProd.ProductID;
                    decimal balanceAvailable = transferProd.BalanceAvail;
                    decimal smallerUnitsInLargerBalance = 0;

                    // A zero or negative summed balance is hidden immediately, with no conversion.
                    if (balanceAvailable <= 0)
                    {
                        transferProd.Visible = false;
                        transferProds.Add(transferProd);
                        continue;
                    }

                    //Get the product so we can determine if the product is a master product
                    SdhProductModel product = SdhProduct.GetProduct(productID);

                    // A product missing from the cache is kept visible with its raw values
                    // untouched.
                    if (product == null)
                    {
                        transferProds.Add(transferProd);
                        continue;
                    }

                    SdhProductModel smallerUnitsProduct = null;

                    // The smaller-units product is looked up only when the product links to one,
                    // so it stays null otherwise and the smaller-unit display is skipped.
                    if (product.SmallUnitsProductID > 0)
                    {
                        smallerUnitsProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);
                    }

                    transferProd.SmallUnitsProductID = product.SmallUnitsProductID;

                    //Check the product measurement, this is so we can determine what the balance might be in measured units
                    //if the product is a bulk product or it is a master product.
                    string balanceMeasurement = "";

                    // Weight products follow three cases. Bulk balances in milligrams are shown in
                    // kilograms. A negative SalesQuantity keeps the raw balance with a milligram
                    // label. Otherwise the balance is divided by SalesQuantity once a cached
                    // weight with the same milligram amount is found.
                    if (product.MeasurementTypeID == 2)
                    {
                        //Weight Measurement
                        if (product.IsBulkProduct)
                        {
                            //Weight in milligram, we need to display the product balance in KG's
                            balanceAvailable = balanceAvailable / 1000000;
                            // For example, a bulk weight balance of 2500000 mg becomes 2.5 and
                            // displays as 2.5 x KG.
                            balanceMeasurement = "KG";
                        }
                        else if (product.SalesQuantity < 0)
                        {
                            // The balance is left in raw milligrams here and only the label
                            // changes.
                            balanceMeasurement = "Bulk Weight (mg)";
                        }
                        else
                        {
                            //Loop through and find the measurement if it was found.
                            foreach (SdlProductWeightModel weight in SdlCache.ProductWeights)
                            {
                                // Only an exact match on AmountInMG converts the balance. With no
                                // match the raw balance is kept and the label stays empty, so the
                                // display shows just the number followed by " x ".
                                if (product.SalesQuantity == weight.AmountInMG)
                                {
                                    balanceAvailable = balanceAvailable / product.SalesQuantity;
                                    balanceMeasurement = weight.Name;
                                    break;
                                }
                            }
                        }

                        //Set the units to transfer and the measured balance
                        transferProd.UnitsToTransfer = 0;
                        // The tag keeps the converted balance from before the fraction split,
                        // because the next call may change balanceAvailable through its ref
                        // argument.
                        transferProd.UnitsToTransferTag = balanceAvailable; 

                        // Passed by ref, so the balance, the smaller-units quantity and the
                        // smaller-units product read afterwards are whatever this call leaves in
                        // them.
                        SdhProduct.doStockProductFractionUnits(product, ref balanceAvailable, ref smallerUnitsInLargerBalance, ref smallerUnitsProduct);

                        // The "0.####" format shows at most four decimals and drops trailing
                        // zeros, so 2.5 displays as "2.5 x KG".
                        transferProd.MasterUnitsOnHandDisplay = balanceAvailable.ToString("0.####") + " x " + balanceMeasurement;
                        transferProd.MasterUnitsOnHand = balanceAvailable;

                        // The smaller-unit fields are filled only when a smaller-units product
                        // exists and some balance was split into it. Otherwise they keep the "0"
                        // defaults set when the row was loaded.
                        if(smallerUnitsProduct != null && smallerUnitsInLargerBalance > 0)
                        {
                            balanceMeasurement = SdhProduct.GetProductMeasurementString(smallerUnitsProduct);
                            //Set the units to transfer and the measured balance
                            transferProd.SmallUnitsAvalableDisplay = smallerUnitsInLargerBalance.ToString("0.####") + " x " + balanceMeasurement;
                            transferProd.SmallUnitsAvalable = smallerUnitsInLargerBalance;
                        }
                    }
                    else if (product.MeasurementTypeID == 1)
                    {
                        //Volume Measurement
                        if (product.IsBulkProduct)
                        {
                            //Volume in millilitres, we need to display the product balance in litres
                            balanceAvailable = balanceAvailable / 1000;
                            // Bulk volume balances in millilitres are shown in litres. For
                            // example, 1500 becomes 1.5 x Litre.
                            balanceMeasurement = "Litre";
                        }
                        else if (product.SalesQuantity < 0)
                        {
                            // As with weight, a negative SalesQuantity keeps the raw millilitre
                            // balance and changes only the label.
                            balanceMeasurement = "Bulk Volume (ml)";
                        }
                        else
                        {
                            //Loop through and find the measurement if it was found.
                            foreach (SdlProductVolumeModel volume in SdlCache.ProductVolumes)
                            {
                                // The balance is converted only when a cached volume has exactly
                                // this SalesQuantity in millilitres. Otherwise it stays raw with
                                // an empty label.
                                if (product.SalesQuantity == volume.AmountInML)
                                {
                                    balanceAvailable = balanceAvailable / product.SalesQuantity;
                                    balanceMeasurement = volume.Name;
                                    break;
                                }
                            }
                        }

                        //Set the units to transfer and the measured balance
                        transferProd.UnitsToTransfer = 0;
                        // Records the measured balance before the fraction split, mirroring the
                        // weight branch.
                        transferProd.UnitsToTransferTag = balanceAvailable;

                        SdhProduct.doStockProductFractionUnits(product, ref balanceAvailable, ref smallerUnitsInLargerBalance, ref smallerUnitsProduct);

                        transferProd.MasterUnitsOnHandDisplay = balanceAvailable.ToString("0.####") + " x " + balanceMeasurement;
                        transferProd.MasterUnitsOnHand = balanceAvailable;

                        if (smallerUnitsProduct != null && smallerUnitsInLargerBalance > 0)
                        {
                            balanceMeasurement = SdhProduct.GetProductMeasurementString(smallerUnitsProduct);
                            //Set the units to transfer and the measured balance
                            transferProd.SmallUnitsAvalableDisplay = smallerUnitsInLargerBalance.ToString("0.####") + " x " + balanceMeasurement;
                            transferProd.SmallUnitsAvalable = smallerUnitsInLargerBalance;
                        }
                    }
                    else
                    {
                        //Set the units to transfer and the measured balance
                        Int32 UnitsToTransferTag = Convert.ToInt32(balanceAvailable);
                        // Products with neither measurement type use the balance as a unit count.
                        // Their tag is rounded to a whole number by Convert.ToInt32, which rounds
                        // halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                        transferProd.UnitsToTransfer = 0;
                        transferProd.UnitsToTransferTag = UnitsToTransferTag;

                        SdhProduct.doStockProductFractionUnits(product, ref balanceAvailable, ref smallerUnitsInLargerBalance, ref smallerUnitsProduct);

                        // No measurement suffix is added, because plain unit products have no
                        // label.
                        transferProd.MasterUnitsOnHandDisplay = balanceAvailable.ToString("0.####");
                        transferProd.MasterUnitsOnHand = balanceAvailable;
                    }

                    // After the split, a row is hidden only when both the main balance and the
                    // smaller-unit balance are zero or less.
                    if (balanceAvailable <= 0 && smallerUnitsInLargerBalance <= 0)
                    {
                        transferProd.Visible = false;
                        transferProds.Add(transferProd);
                    }
                    else
                    {
                        transferProds.Add(transferProd);
                    }
                }
            }
            catch(Exception ex)
            {
                // The failure is logged before being wrapped, so the logged entry carries the
                // original exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", ex);
                throw new Exception("Could not filter stock transfer products in storage area for web", ex);
            }

            return transferProds;
        }

        /// <summary>
        /// Loads one display row per stock product in the area, ordered by product name, with the
        /// product's positive goods balances summed. Products that are not stock items, or that
        /// SdhProduct reports as accommodation or conference, are left out. Display fields other
        /// than the balance are set to defaults for filterStockProducts to fill.
        /// </summary>
        public static async Task<List<TransferProductTableDisplay>> GetStockProductsInStorageArea(int pStorageAreaID)
        {
            List<TransferProductTableDisplay> prods = new List<TransferProductTableDisplay>();

            try
            {
                //this is the select query string
                string SQLstr = string.Format(@"WITH Goods AS (
													SELECT
													P.ProductID,
													GOH.StorageAreaID,
													P.[Name],
													GOH.BalanceAvail
												FROM 
													SdlProducts P WITH (NOLOCK)
												JOIN SdlGoodsOnHand GOH WITH (NOLOCK) ON 
													GOH.ProductID = P.ProductID 
													AND GOH.StorageAreaID = {0}
												)
												SELECT DISTINCT
													G.ProductID,
													G.StorageAreaID,
													G.[Name],
													SUM(G.BalanceAvail) OVER (PARTITION BY G.ProductID) AS BalanceAvail
												FROM 
													Goods G WITH (NOLOCK)
												WHERE
													G.BalanceAvail > 0
												ORDER BY 
													G.[Name];", pStorageAreaID);

                // The summing is done in SQL. The WHERE keeps only positive rows before the
                // windowed SUM, and DISTINCT collapses the repeated per-row results to one per
                // product. For example, rows of 3, 5 and -2 give a balance of 8.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);

                    // Columns are read by position: 0 product, 1 area, 3 summed balance. The name
                    // in column 2 is taken from the product cache instead.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            TransferProductStruct stp = new TransferProductStruct();
                            stp.ProductID = DBUtils.SQLObjectGetId(SQLdta[0]);
                            stp.StorageAreaID = DBUtils.SQLObjectGetId(SQLdta[1]);
                            stp.BalanceAvail = DBUtils.SQLObjectGetDecimal(SQLdta[3]);

                            // A guard that drops any non-positive total that reaches the reader.
                            if (stp.BalanceAvail <= 0)
                            {
                                continue;
                            }

                            SdhProductModel P = SdhProduct.GetProduct(stp.ProductID);

                            // Filtering by stock flag and product kind happens in code, using the
                            // cached product, after the SQL has already summed balances.
                            if (!P.IsStockItem || SdhProduct.IsAccommodation(P.ProductID) || SdhProduct.IsConference(P.ProductID))
                            {
                                continue;
                            }

                            // SmallUnitsProductID starts at -1 and the measured display fields at
                            // zero, so a row shown without filtering carries only its raw balance.
                            prods.Add(new TransferProductTableDisplay()
                            {
                                StorageAreaID = stp.StorageAreaID,
                                BalanceAvail = stp.BalanceAvail,
                                ProductName = P.Name,
                                ProductDescription = P.Description,
                                ProductID = P.ProductID,
                                CostPricePerUnit = 0,
                                TotalCost = 0,
                                CategoryIDs = new List<string>() { P.ProductTypeID.ToString(), P.CategoryID2.ToString(), P.CategoryID3.ToString(), P.CategoryID4.ToString(), P.CategoryID5.ToString() },
                                SubCategoryIDs = new List<string>() { P.SubCategoryID.ToString(), P.SubCategoryID2.ToString(), P.SubCategoryID3.ToString(), P.SubCategoryID4.ToString(), P.SubCategoryID5.ToString() },
                                IsBulkProduct = P.IsBulkProduct,
                                SalesQty = P.SalesQuantity,
                                MeasurementTypeID = P.MeasurementTypeID.ToString(),
                                UnitsToTransfer = 0,
                                MasterUnitsOnHandDisplay = "0",//Display on grid
                                MasterUnitsOnHand = 0,
                                SmallUnitsAvalableDisplay = "0",//Display on grid
                                SmallUnitsAvalable = 0,
                                MasterUnitsToTransfer = 0, //(SmallerUnitBalance Amount)
                                SmallerUnitsToTransfer = 0,//(SmallerUnitBalance InputTextBox)
                                SmallUnitsProductID = -1,
                                Visible = true
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged against the active venue before being wrapped and
                // rethrown.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", ex);
                throw new Exception("Could not get stock transfer products in storage area", ex);
            }

            return prods;
        }

        /// <summary>
        /// Saves a batch of transfers into one destination under a single transaction that it owns.
        /// Each item goes through SaveStockTransferInfo with the shared handler and transaction, so
        /// no item commits on its own. It returns a message grouping the moved products by source
        /// area, or an empty string when no item reported success.
        /// </summary>
        public static async Task<string> SaveStockTransferInfoList(List<StockTransferInfo> pTransferInfo, Int32 pToStorageAreaID, DateTime pEffectiveDate, Int32 pActiveUserID)
        {
            StringBuilder messageBoxText = new StringBuilder();
            string toStorageArea = StorageArea.GetStorageAreaName(pToStorageAreaID);
            // Rebuilds the effective date from its parts down to milliseconds. The result is used
            // only in the activity text.
            DateTime transferDateTime = new DateTime(pEffectiveDate.Date.Year, pEffectiveDate.Date.Month, pEffectiveDate.Date.Day, pEffectiveDate.Hour, pEffectiveDate.Minute, pEffectiveDate.Second, pEffectiveDate.Millisecond);
            // One creation time is taken for the whole batch, so every history row written by this
            // call shares the same DateCreated.
            DateTime dateCreated = Methods.GetCurrentDate();

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DbTransaction dbTran = await DB.BeginTransaction();

                try
                {
                    Dictionary<int, string> transferDictionary = new Dictionary<int, string>();

                    foreach (StockTransferInfo S in pTransferInfo)
                    {
                        // Items that return false are left out of the message and the activity
                        // log. SaveStockTransferInfo reports its own failures as false instead of
                        // throwing, so the loop continues with the next item.
                        if (await SaveStockTransferInfo(S, dateCreated, DB, dbTran))
                        {
                            SdhProductModel product = SdhProduct.GetProduct(S.ProductID);
                            string str = "";
                            
                            // S.Units is shown as entered, because TransferProduct receives the
                            // quantity by value and converts only its own copy.
                            if (product.IsBulkProduct)
                            {
                                if (product.MeasurementTypeID == 1)
                                {
                                    // Bulk volume products are labelled in litres, bulk weight in
                                    // KG. A bulk product of any other measurement type gets an
                                    // empty line.
                                    str = product.Name + " (" + S.Units.ToString("0.####") + " Litre)";
                                }
                                else if (product.MeasurementTypeID == 2)
                                {
                                    str = product.Name + " (" + S.Units.ToString("0.####") + " KG)";
                                }
                            }                            
                            else
                            {
                                str = product.Name + " (" + S.Units.ToString("0.####") + " units)";
                            }

                            // Lines for the same source area are joined with newlines under one
                            // key, so each source area appears once in the message.
                            if (transferDictionary.ContainsKey(S.FromStorageAreaID))
                            {
                                transferDictionary[S.FromStorageAreaID] = transferDictionary[S.FromStorageAreaID] + "\n" + str;
                            }
                            else
                            {
                                transferDictionary.Add(S.FromStorageAreaID, str);
                            }
                        }
                    }

                    foreach (KeyValuePair<int, string> transferString in transferDictionary)
                    {
                        string fromStorageArea = StorageArea.GetStorageAreaName(transferString.Key);

                        messageBoxText.AppendLine();                        
                        messageBoxText.AppendLine(fromStorageArea + ":");
                        messageBoxText.AppendLine(transferString.Value);
                        // One activity entry is written per source area, not per product, inside
                        // the same transaction as the transfers.
                        await SdlActivityLog.AddActivity("User transferred products from " + fromStorageArea
                            + " to " + toStorageArea + " on " + transferDateTime.ToString(), ActivityCategory.Stock, -1, pActiveUserID, DB, dbTran);
                    }

                    // A commit here covers every item's history row, goods updates and the
                    // activity entries together.
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }

                    // Wraps the error after the rollback, so callers get an exception and no
                    // message.
                    throw new Exception("Could not get save stock transfer list", ex);
                }
                finally
                {
                    // Called without a null check because BeginTransaction has already returned
                    // before the try block.
                    dbTran.Dispose();
                }
            }

            string message = "";

            if (messageBoxText.Length > 0)
            {
                // The destination name is appended once at the end, after all source-area groups.
                message = "The following products have been transferred from\n" + messageBoxText.ToString() + "\n to " + toStorageArea;
            }

            return message;
        }

        /// <summary>
        /// Lists transfer batches between two dates, one row per distinct user, source area,
        /// destination area, transfer date and creation date, with user and area names joined in.
        /// Products moved in the same batch collapse into a single history row because the product
        /// and units columns are not selected.
        /// </summary>
        public static async Task<List<StockTransferHistoryInfo>> LoadStockTransferHistory(StockTransferHistorySearchParams pSearchParams)
        {
            List<StockTransferHistoryInfo> pInfo = new List<StockTransferHistoryInfo>();

            try
            {
                // By default the range is matched on TransferDate, inclusive at both ends.
                string WHERE_SEARCH = "WHERE ST.TransferDate >= @StartDate AND ST.TransferDate <= @EndDate ";

                // Searching by creation date also drops rows with no DateCreated.
                if (pSearchParams.ByCreatedDate)
                {
                    WHERE_SEARCH = "WHERE ST.DateCreated >= @StartDate AND ST.DateCreated <= @EndDate AND ST.DateCreated IS NOT NULL ";
                }

                string SQLstr = "SELECT DISTINCT ST.UserID, U.Firstname + ' ' + U.Lastname AS TransferredBy, ST.FromStorageAreaID, SA1.Name AS FromStorage, "
                + "ST.ToStorageAreaID, SA2.Name AS ToStorage, ST.TransferDate, ST.DateCreated "
                + "FROM SdlStockTransfer ST WITH (NOLOCK) "
                + "INNER JOIN SdlStorageAreas SA1 WITH (NOLOCK) ON SA1.AreaID = ST.FromStorageAreaID "
                + "INNER JOIN SdlStorageAreas SA2 WITH (NOLOCK) ON SA2.AreaID = ST.ToStorageAreaID "
                + "INNER JOIN SdUsers U WITH (NOLOCK) ON U.UserID = ST.UserID "
                + WHERE_SEARCH;

                // Each optional filter is added only when its id is positive, so zero or negative
                // ids mean no filter on that column.
                if (pSearchParams.FromStorageAreaID > 0)
                {
                    SQLstr += "AND ST.FromStorageAreaID = " + pSearchParams.FromStorageAreaID.ToString();
                }

                if (pSearchParams.ToStorageAreaID > 0)
                {
                    SQLstr += "AND ST.ToStorageAreaID = " + pSearchParams.ToStorageAreaID.ToString();
                }

                if (pSearchParams.UserID > 0)
                {
                    SQLstr += "AND ST.UserID = " + pSearchParams.UserID.ToString();
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    // The two range bounds go in as parameters, while the optional ids are
                    // appended as text.
                    DB.AddParameter("@StartDate", DbType.DateTime, pSearchParams.StartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pSearchParams.EndDate, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Columns are read by position in the order the SELECT lists them.
                            StockTransferHistoryInfo tmp = new StockTransferHistoryInfo();
                            tmp.UserID = DBUtils.SQLObjectGetId(SQLdta[0]);
                            tmp.UserName = DBUtils.SQLObjectGetString(SQLdta[1]);
                            tmp.FromStorageAreaID = DBUtils.SQLObjectGetId(SQLdta[2]);
                            tmp.FromStorageAreaName = DBUtils.SQLObjectGetString(SQLdta[3]);
                            tmp.ToStorageAreaID = DBUtils.SQLObjectGetId(SQLdta[4]);
                            tmp.ToStorageAreaName = DBUtils.SQLObjectGetString(SQLdta[5]);
                            tmp.TransferDate = DBUtils.SQLObjectGetDateTime(SQLdta[6]);
                            tmp.DateCreated = DBUtils.SQLObjectGetDateTime(SQLdta[7]);
                            pInfo.Add(tmp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a database error, is wrapped without logging.
                throw new Exception("Could not get transfer stock history", ex);
            }

            return pInfo;
        }

        /// <summary>
        /// Writes one SdlStockTransfer history row and then moves the goods through TransferProduct
        /// under the same transaction. When DB or pDBTran is null the method creates and owns that
        /// object, committing and disposing only what it created. It returns true when the history
        /// insert affected exactly one row. Any exception is caught and returned as false.
        /// </summary>
        public static async Task<bool> SaveStockTransferInfo(StockTransferInfo pStockTransferInfo, DateTime pDateCreated,
            IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // These flags record ownership up front, so the finally block releases only what this
            // call created.
            bool disposeDB = DB == null;
            bool disposeDBTran = pDBTran == null;
            bool succes = false;

            try
            {
                // The new transfer id comes from the sequence and is later stamped on every goods
                // row this transfer touches.
                int stockTransferID = await SdlSequence.GetNextValue("SdlStockTransfer");
                string SQLstr = "INSERT INTO SdlStockTransfer(StockTransferID,TransferDate,FromStorageAreaID,ToStorageAreaID,ProductID,Units,UserID,DateCreated) " + "VALUES(" + stockTransferID + ",@Date," + pStockTransferInfo.FromStorageAreaID + ",";
                SQLstr = SQLstr + pStockTransferInfo.ToStorageAreaID + ",";
                SQLstr = SQLstr + pStockTransferInfo.ProductID + ",";
                SQLstr = SQLstr + pStockTransferInfo.Units + ",";
                SQLstr = SQLstr + pStockTransferInfo.UserID + ",@DateCreated);";

                if (disposeDB)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                if (disposeDBTran)
                {
                    // When a handler is supplied without a transaction, a transaction is started
                    // on the caller's handler. It is then committed and disposed here, while the
                    // handler itself is left open.
                    pDBTran = await DB.BeginTransaction();
                }

                DB.CreateCommand(SQLstr, pDBTran);
                DB.AddParameter("@Date", DbType.DateTime, pStockTransferInfo.TransferDate, ParameterDirection.Input);
                DB.AddParameter("@DateCreated", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                // The history row must be written first, because TransferProduct tags goods rows
                // with its id.
                succes = await DB.ExecuteNonQuery() == 1;

                if (succes)
                {
                    // The bool that TransferProduct returns is not checked, so a transfer that
                    // moves nothing still counts as a success.
                    await TransferProduct(pStockTransferInfo.ProductID, pStockTransferInfo.ToStorageAreaID, pStockTransferInfo.Units,
                        pStockTransferInfo.UserID, pStockTransferInfo.FromStorageAreaID, stockTransferID, DB, pDBTran);
                }

                // Commits only a transaction this call began. A caller-supplied transaction is
                // left for the caller to commit.
                if (disposeDBTran)
                {
                    pDBTran.Commit();
                }
            }
            catch (Exception)
            {
                // Rolls back only an owned transaction. With a caller's transaction, the error
                // turns into a false return and the caller decides what happens next.
                if (disposeDBTran)
                {
                    if (pDBTran?.Connection != null)
                    {
                        pDBTran.Rollback();
                    }
                }

                succes = false;
            }
            finally
            {
                if (disposeDBTran)
                {
                    pDBTran?.Dispose();
                }
                if (disposeDB)
                {
                    DB?.Dispose();
                }
            }

            return succes;
        }

        /// <summary>
        /// Runs four steps in order: save the goods rows, refresh the order totals, remove the
        /// purchase order contents, and log the conversion. Save commits its own transaction first,
        /// so goods already saved stay saved if a later step throws.
        /// </summary>
        public static async Task<List<GoodsOnHandModel>> SaveGoodsOnHandOnGRVConvert(List<GoodsOnHandModel> pData, string pOrderNumber, int pActiveUserID)
        {
            try
            {
                // The first argument is passed as zero.
                await Save(0, pData, pActiveUserID);
                await UpdateOrderTotals(pOrderNumber);

                //Delete the contents of the order
                await PurchaseOrderDetails.RemovePurchaseOrder(pOrderNumber);

                //Activity Log
                await SdlActivityLog.AddActivity("User Converted Purchase Order '" + pOrderNumber + "' to a Goods Received.",
                    ActivityCategory.Stock, -1, pActiveUserID);
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not save goods on hand products", Ex);
            }

            return pData;
        }

        /// <summary>
        /// If the products have been added/removed from GRV's while the purchase order was
        /// being edited, then we need to update the TotalAmount and TotalTax fields in SdlPurchaseOrderHeader
        /// </summary>
        public static async Task<bool> UpdateOrderTotals(string pOrderNumber)
        {
            double orderTotal = 0.0;
            double totalTax = 0.0;

            //Get the current totals from the order header
            string SQLstr = "SELECT TotalAmount, TotalTax FROM SdlPurchaseOrderHeader WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber, false);

            // The read uses its own handler, released before the update call, so the read and the
            // update are not in one transaction.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLstr);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        orderTotal = DBUtils.SQLGetDouble(SQLdta[0]);
                        totalTax = DBUtils.SQLGetDouble(SQLdta[1]);
                    }
                }
            }

            return await GoodsReceived.GoodsReceivedHeader.UpdateOrderTotals(pOrderNumber, orderTotal, totalTax);
        }

        /// <summary>
        /// Returns a two-element array of stock on hand at pForDate and the average cost per stored
        /// unit. It anchors on the nearest stock take and adds or removes movement. Without any
        /// stock take it starts from GRVs or the current balance. Invalid product, area or date
        /// inputs return [0, 0] straight away. pIgnoreScheduleID excludes that stock take schedule
        /// from the search.
        /// </summary>
        public static async Task<decimal[]> GetStockOnHandForProductForDate(int pProductID, int pStorageAreaID, DateTime pForDate, IDatabase DB, DbTransaction pDBTran, int pIgnoreScheduleID = -1)
        {
            if (pProductID <= 0) return new decimal[2];
            if (pStorageAreaID <= 0) return new decimal[2];
            if (pForDate == DateTime.MinValue) return new decimal[2];

            decimal stockOnHandForDate = 0;
            decimal avgCostPriceForProductForDate = 0;
            decimal totalCostPriceForMovement = 0;

            decimal stockTakeBalanceAfter = 0;
            DateTime stockTakeBalanceDateAfter = DateTime.MinValue;
            decimal stockTakeBalanceBefore = 0;
            DateTime stockTakeBalanceDateBefore = DateTime.MinValue;
            decimal stockMovement = 0;
            bool useBeforeValues = true;
            // The product is only needed later, for the fallback cost price.
            SdhProductModel product = SdhProduct.GetProduct(pProductID);

            //Declared the average and unit cost price properties, these will be calculated based on
            //what the current stock balance is using GRVS and current stock movement values, if no current balance,
            //use the balancing GRV's that have come in since as the current stock balance and back calculate

            decimal currentTotalCostPrice = 0;
            decimal currentAverageCostPrice = 0;

            try
            {
                //Get balance before pForDate
                string SQLstr = "SELECT TOP 1 UnitsRecorded,StockTakeDateTime"
                    + " FROM SdlStockTake WITH (NOLOCK) "
                    + " WHERE StockTakeDateTime<=@DayEndDate AND StorageAreaID=" + pStorageAreaID + " AND ProductID=" + pProductID + (pIgnoreScheduleID > 0 ? " AND ScheduleID<>" + pIgnoreScheduleID : "") + " ORDER BY StockTakeDateTime DESC";

                // Finds the latest stock take at or before pForDate for this product and area,
                // leaving out pIgnoreScheduleID when it is positive.
                DB.CreateCommand(SQLstr, pDBTran);
                DB.AddParameter("@DayEndDate", DbType.DateTime, pForDate, ParameterDirection.Input);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        stockTakeBalanceBefore = await DB.SQLGetDecimal(SQLdta, 0);
                        stockTakeBalanceDateBefore = await DB.SQLGetDateTime(SQLdta, 1);
                    }
                }

                // The second lookup runs only when the earlier stock take is not on the same
                // calendar day. Its query sorts descending, so TOP 1 returns the latest stock take
                // at or after pForDate.
                if (stockTakeBalanceDateBefore.Date != pForDate.Date) //then get after balance
                {
                    //Get balance after pForDate
                    SQLstr = "SELECT TOP 1 UnitsRecorded,StockTakeDateTime"
                        + " FROM SdlStockTake WITH (NOLOCK) "
                        + " WHERE StockTakeDateTime>=@DayEndDate AND StorageAreaID=" + pStorageAreaID + " AND ProductID=" + pProductID + (pIgnoreScheduleID > 0 ? " AND ScheduleID<>" + pIgnoreScheduleID : "") + " ORDER BY StockTakeDateTime DESC";

                    DB.CreateCommand(SQLstr, pDBTran);
                    DB.AddParameter("@DayEndDate", DbType.DateTime, pForDate, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            stockTakeBalanceAfter = await DB.SQLGetDecimal(SQLdta, 0);
                            stockTakeBalanceDateAfter = await DB.SQLGetDateTime(SQLdta, 1);
                        }
                    }
                }

                //We didn't find any stock take balances for the product and storage area
                //Use Goods On Hand as the starting balance
                if (stockTakeBalanceDateBefore == DateTime.MinValue && stockTakeBalanceDateAfter == DateTime.MinValue)
                {
                    //Add GRV's from the date given
                    decimal currentStockOnHand;

                    // With a schedule to ignore, the start is the GRV quantity from
                    // getSumGRVforProduct up to the date, and movement up to one second before the
                    // date is taken without GRVs.
                    if (pIgnoreScheduleID > 0)
                    {
                        currentStockOnHand = await getSumGRVforProduct(pProductID, pStorageAreaID, pForDate, DB, pDBTran);
                        stockMovement = await GetStockMovementForPeriod(pProductID, pStorageAreaID, DateTime.MinValue, pForDate.AddSeconds(-1), true, DB, pDBTran);

                        // A zero GRV base uses the movement as it is. A non-zero base subtracts
                        // the movement's absolute value, so a net inflow still lowers the figure.
                        if (currentStockOnHand == 0)
                        {
                            stockOnHandForDate = currentStockOnHand + stockMovement;
                        }
                        else
                        {
                            stockOnHandForDate = currentStockOnHand - Math.Abs(stockMovement);
                        }
                    }
                    else
                    {
                        //Add current stock on hand
                        currentStockOnHand = await getGoodsOnHandForProduct(pProductID, pStorageAreaID);
                        // Otherwise it starts from today's balance and measures movement from
                        // pForDate to now, including GRVs.
                        stockMovement = await GetStockMovementForPeriod(pProductID, pStorageAreaID, pForDate, Methods.GetCurrentDate(), false, DB, pDBTran);

                        // For a past date the absolute movement is added back to today's balance.
                        // For a future date the signed movement is added.
                        if (pForDate <= Methods.GetCurrentDate())
                        {
                            stockOnHandForDate = currentStockOnHand + Math.Abs(stockMovement);
                        }
                        else
                        {
                            stockOnHandForDate = currentStockOnHand + stockMovement;
                        }
                    }
                }
                else
                {
                    // An exact match, including the time of day, uses that stock take's count
                    // directly.
                    if (stockTakeBalanceDateBefore == pForDate || stockTakeBalanceDateAfter == pForDate)
                    {
                        //We have dead on balances to use
                        stockOnHandForDate = stockTakeBalanceDateBefore == pForDate ? stockTakeBalanceBefore : stockTakeBalanceAfter;
                    }
                    else
                    {
                        if (stockTakeBalanceDateBefore != DateTime.MinValue && stockTakeBalanceDateAfter != DateTime.MinValue)
                        {
                            // The nearer stock take wins. A tie goes to the later one. For
                            // example, 2 days before against 5 days after picks the earlier count.
                            if ((pForDate - stockTakeBalanceDateBefore).TotalDays < (stockTakeBalanceDateAfter - pForDate).TotalDays)
                            {
                                useBeforeValues = true;
                            }
                            else
                            {
                                useBeforeValues = false;
                            }
                        }
                        else if (stockTakeBalanceDateBefore != DateTime.MinValue)
                        {
                            useBeforeValues = true;
                        }
                        else if (stockTakeBalanceDateAfter != DateTime.MinValue)
                        {
                            useBeforeValues = false;
                        }

                        if (useBeforeValues)
                        {
                            // Rolls forward from the earlier count: stock = earlier count +
                            // movement between it and pForDate.
                            stockMovement = await GetStockMovementForPeriod(pProductID, pStorageAreaID, stockTakeBalanceDateBefore, pForDate, false, DB, pDBTran);
                            stockOnHandForDate = stockTakeBalanceBefore + stockMovement;
                        }
                        else
                        {
                            //Work back from the balance after the date
                            stockMovement = await GetStockMovementForPeriod(pProductID, pStorageAreaID, pForDate, stockTakeBalanceDateAfter, false, DB, pDBTran);

                            // Working back from the later count is used only when movement between
                            // pForDate and the later stock take is positive. Otherwise it falls
                            // back to the earlier count, or to zero if there is none.
                            if (stockMovement <= 0)
                            {
                                if (stockTakeBalanceDateBefore != DateTime.MinValue)
                                {
                                    stockMovement = await GetStockMovementForPeriod(pProductID, pStorageAreaID, stockTakeBalanceDateBefore, pForDate, false, DB, pDBTran);
                                    stockOnHandForDate = stockTakeBalanceBefore + stockMovement;
                                }
                                else
                                {
                                    //We did not get anything in stock movement and there is no earlier stock take balance, so use zero balance
                                    stockOnHandForDate = 0;
                                }
                            }
                            else
                            {
                                // Subtracts the inflow that arrived after pForDate from the later
                                // count.
                                stockOnHandForDate = stockTakeBalanceAfter - stockMovement;
                            }
                        }
                    }
                }

                // Average cost is worked out only for a positive stock figure that SdlCache.IsZero
                // does not treat as zero. Otherwise it stays 0.
                if (stockOnHandForDate > 0 && !SdlCache.IsZero(stockOnHandForDate))
                {
                    //Get the total for the movement
                    if (stockTakeBalanceDateAfter != DateTime.MinValue)
                    {
                        // The movement cost after pForDate is tried first when a later stock take
                        // exists. The period before pForDate is tried only if that gives nothing
                        // positive.
                        totalCostPriceForMovement = await GetStockMovementTotalCostForPeriod(pProductID, pStorageAreaID, pForDate, stockTakeBalanceDateAfter, false, DB, pDBTran);
                    }
                    
                    if (totalCostPriceForMovement <= 0 && stockTakeBalanceDateBefore != DateTime.MinValue)
                    {
                        totalCostPriceForMovement = await GetStockMovementTotalCostForPeriod(pProductID, pStorageAreaID, stockTakeBalanceDateBefore, pForDate, false, DB, pDBTran);
                    }

                    //No date was found to use
                    if (totalCostPriceForMovement <= 0)
                    {
                        // With no positive movement cost, it falls back to the goods on hand
                        // pricing of the product in this area.
                        GetCostPricesForProductInStorageArea(product, pStorageAreaID, ref currentTotalCostPrice, ref currentAverageCostPrice);
                        avgCostPriceForProductForDate = currentAverageCostPrice;
                    }
                    else
                    {
                        //Now, the cost price for the product would be the average cost price for the movement
                        avgCostPriceForProductForDate = (totalCostPriceForMovement / stockOnHandForDate);
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", Ex);
                throw new Exception("Could not calculate stock on hand for date", Ex);
            }

            return new decimal[] { stockOnHandForDate, avgCostPriceForProductForDate };
        }

        /// <summary>
        /// Reads net GRV quantities, received minus returned, for the product up to pForDate,
        /// newest first, optionally limited to one area. Only the first row read is added, so the
        /// result is the net quantity of the most recent matching GRV line.
        /// </summary>
        private static async Task<decimal> getSumGRVforProduct(int pProductID, int pStorageAreaID, DateTime pForDate, IDatabase DB, DbTransaction pDBTran)
        {
            decimal sum = 0;

            //Get All the GRV's in the period
            string SQLstr = 
                "SELECT CONVERT(DECIMAL(18, 2), (D.TotUnitsReceived - D.NumUnitsReturned)), H.DateTimeReceived " +
                "FROM SdlGoodsReceivedDetail D WITH (NOLOCK) " +
                "INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON " + 
                "H.DateTimeReceived >= @FromDate AND H.DateTimeReceived <= @ToDate " +
                "AND H.OrderNumber = D.OrderNumber " +
                "AND D.ProductID = @ProductID" + 
                (pStorageAreaID > 0 ? " AND H.StorageAreaID = @StorageAreaID" : "") +
                " ORDER BY H.DateTimeReceived DESC";

            DB.CreateCommand(SQLstr, pDBTran);
            // The lower bound is the earliest SQL datetime, so the range is open below.
            DB.AddParameter("@FromDate", DbType.DateTime, System.Data.SqlTypes.SqlDateTime.MinValue, ParameterDirection.Input);
            DB.AddParameter("@ToDate", DbType.DateTime, pForDate, ParameterDirection.Input);
            DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
            
            if (pStorageAreaID > 0)
            {
                DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
            }

            using (DbDataReader SQLdta = await DB.ExecuteReader(true))
            {
                if (SQLdta.HasRows)
                {
                    if (await SQLdta.ReadAsync())
                    {
                        sum += await DB.SQLGetDecimal(SQLdta, 0);
                    }
                }
            }

            return sum;
        }

        /// <summary>
        /// The stock movement will also get products from recipes as well.
        /// Stock Movement:
        /// + Stock Taken standard products
        /// + Stock Taken standard sizes
        /// + Adjust standard product qty
        /// + Adjust standard size qty
        /// + Incoming GRV's standard product
        /// - Spillage product
        /// - Spillage size
        /// - Issue product
        /// - Issue size
        /// - Sales standard product
        /// - Sales standard size
        /// - Sales product in recipe
        /// - Sales Size in recipe
        /// </summary>
        public static async Task<decimal> GetStockMovementForPeriod(int pProductID, int pStorageAreaID, DateTime pFromDate, DateTime pToDate, bool pExcludeGRVs = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            decimal[] outData = await getStockMovementForPeriod(pProductID, pStorageAreaID, pFromDate, pToDate, pExcludeGRVs, DB, pDBTran);
            return outData[0];
        }

        /// <summary>
        /// Returns only the cost part of getStockMovementForPeriod, at the same price of a full
        /// batch run.
        /// </summary>
        public static async Task<decimal> GetStockMovementTotalCostForPeriod(int pProductID, int pStorageAreaID, DateTime pFromDate, DateTime pToDate, bool pExcludeGRVs = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            decimal[] outData = await getStockMovementForPeriod(pProductID, pStorageAreaID, pFromDate, pToDate, pExcludeGRVs, DB, pDBTran);
            return outData[1];
        }

        /// <summary>
        /// Builds net movement as [quantity, cost]: transfers in plus GRVs, minus the absolute
        /// value of sales, stock loss, issues and transfers out. One batched command returns ten
        /// result sets in a fixed order: recipe sales for the product and its smaller-unit product,
        /// recipe stock loss for both, direct sales for both, then stock loss, issued stock,
        /// transfers out and transfers in. A second query adds GRVs. The SELECT order and the
        /// reading order below must stay in step.
        /// </summary>
        private static async Task<decimal[]> getStockMovementForPeriod(int pProductID, int pStorageAreaID, DateTime pFromDate, DateTime pToDate, bool pExcludeGRVs, IDatabase DB, DbTransaction pDBTran)
        {
            decimal outMovement = 0;
            decimal outCostPrice = 0;
            // A handler is created and disposed here only when none was passed in.
            bool doDispose = DB == null;

            try
            {
                //Do Sales
                decimal salesMovement = 0;
                decimal recipeSalesMovementMeasurement = 0;
                decimal stockLossMovement = 0;
                decimal recipeStockLossMovementMeasurement = 0;
                decimal issuedStockMovement = 0;
                decimal stockTransferOutMovement = 0;
                decimal stockTransferInMovement = 0;
                decimal GRVStockMovement = 0;

                decimal salesTotalCostPrice = 0;
                decimal stockLossTotalCostPrice = 0;
                decimal issuedStockTotalCostPrice = 0;
                decimal stockTransferOutTotalCostPrice = 0;
                decimal stockTransferInTotalCostPrice = 0;
                decimal GRVStockTotalCostPrice = 0;

                SdhProductModel masterProduct = null;
                decimal masterSalesQty = 0;

                if (pProductID > 0)
                {
                    // The master product sets the factor that converts unit counts into stored
                    // measurement units.
                    masterProduct = SdhProduct.GetProduct(pProductID);

                    if (masterProduct != null && masterProduct.ProductID > 0)
                    {
                        masterSalesQty = 0;

                        if (masterProduct.IsBulkProduct)
                        {
                            if (masterProduct.MeasurementTypeID == 1)
                            {
                                // Bulk products count one unit as 1000 millilitres or 1000000
                                // milligrams. Other products use their SalesQuantity.
                                masterSalesQty = 1 * 1000; //Millilitre
                            }
                            else if (masterProduct.MeasurementTypeID == 2)
                            {
                                masterSalesQty = 1 * 1000000; //Milligram
                            }
                        }
                        else
                        {
                            masterSalesQty = masterProduct.SalesQuantity;
                        }
                    }
                }

                // Transaction rows count only when StockUpdated is true, PosTabID is set and the
                // row is not cancelled. The date window is exclusive at the start and inclusive at
                // the end. The stock-loss sets instead take cancelled transactions that have a
                // matching SdlStockLoss row.
                string SQLstr = " SELECT SdTransactions.ProductID,SdTransactions.DateCreated,ISNULL(CONVERT(DECIMAL(18, 2), SUM(SdTransactions.Quantity)), 0) AS SoldUnits,SUM(ISNULL(SdTransactions.CostPrice, 0)) AS CostPrice "
                    + " FROM SdTransactions WITH (NOLOCK) "
                    + " WHERE SdTransactions.TransactionID IN "
                    + " ( "
                    + "     (SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.StockUpdated = " + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.PosTabID IS NOT NULL AND "
                    + "     SdTransactions.DateCreated > @FromDate AND SdTransactions.DateCreated <= @ToDate AND SdTransactions.Cancel_TransactionID IS NULL "
                    + "     AND SdTransactions.ProductID IN (SELECT RP.ProductID FROM SdlProducts RP WITH (NOLOCK) WHERE RP.IsRecipe=" + DatabaseHandler.SQLBoolean(true) + (pProductID > 0 ? " AND RP.ProductID IN (SELECT RPQ.RecipeID FROM SdlRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.ProductID=@ProductID)" : "") + ")" + (pStorageAreaID > 0 ? " AND SdTransactions.StorageAreaID = @StorageAreaID" : "") + ") "
                    + " ) "
                    + " GROUP BY SdTransactions.ProductID,SdTransactions.DateCreated "
                    + " SELECT SdTransactions.ProductID,SdTransactions.DateCreated,ISNULL(CONVERT(DECIMAL(18, 2), SUM(SdTransactions.Quantity)), 0) AS SoldUnits,SUM(ISNULL(SdTransactions.CostPrice, 0)) AS CostPrice "
                    + " FROM SdTransactions WITH (NOLOCK) "
                    + " WHERE SdTransactions.TransactionID IN "
                    + " ( "
                    + "     (SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.StockUpdated = " + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.PosTabID IS NOT NULL AND "
                    + "     SdTransactions.DateCreated > @FromDate AND SdTransactions.DateCreated <= @ToDate AND SdTransactions.Cancel_TransactionID IS NULL "
                    + "     AND SdTransactions.ProductID IN (SELECT RP.ProductID FROM SdlProducts RP WITH (NOLOCK) WHERE RP.IsRecipe=" + DatabaseHandler.SQLBoolean(true) + (pProductID > 0 ? " AND RP.ProductID IN (SELECT RPQ.RecipeID FROM SdlRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.ProductID=@SmallerUnitProductID)" : "") + ")" + (pStorageAreaID > 0 ? " AND SdTransactions.StorageAreaID = @StorageAreaID" : "") + ") "
                    + " ) "
                    + " GROUP BY SdTransactions.ProductID,SdTransactions.DateCreated "
                    + " SELECT SdTransactions.ProductID,SdTransactions.DateCreated,ISNULL(CONVERT(DECIMAL(18, 2), SUM(SdTransactions.Quantity)), 0) AS SoldUnits,SUM(ISNULL(SdTransactions.CostPrice, 0)) AS CostPrice "
                    + " FROM SdTransactions WITH (NOLOCK) "
                    + " WHERE "
                    + " SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.DateCreated > @FromDate AND SdTransactions.DateCreated <= @ToDate AND "
                    + " SdTransactions.TransactionID IN (SELECT SL.TransactionID FROM SdlStockLoss SL WITH (NOLOCK) WHERE SL.StorageAreaID = SdTransactions.StorageAreaID AND SL.ProductID = SdTransactions.ProductID AND SL.DateCreated >= @FromDate AND SL.DateCreated <= @ToDate) "
                    + " AND SdTransactions.ProductID IN (SELECT RP.ProductID FROM SdlProducts RP WITH (NOLOCK) WHERE RP.IsRecipe=" + DatabaseHandler.SQLBoolean(true) + (pProductID > 0 ? " AND RP.ProductID IN (SELECT RPQ.RecipeID FROM SdlRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.ProductID=@ProductID)" : "") + ")" + (pStorageAreaID > 0 ? " AND SdTransactions.StorageAreaID = @StorageAreaID" : "") + " AND SdTransactions.PosTabID IS NOT NULL"
                    + " GROUP BY SdTransactions.ProductID,SdTransactions.DateCreated "
                    + " SELECT SdTransactions.ProductID,SdTransactions.DateCreated,ISNULL(CONVERT(DECIMAL(18, 2), SUM(SdTransactions.Quantity)), 0) AS SoldUnits,SUM(ISNULL(SdTransactions.CostPrice, 0)) AS CostPrice "
                    + " FROM SdTransactions WITH (NOLOCK) "
                    + " WHERE "
                    + " SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.DateCreated > @FromDate AND SdTransactions.DateCreated <= @ToDate AND "
                    + " SdTransactions.TransactionID IN (SELECT SL.TransactionID FROM SdlStockLoss SL WITH (NOLOCK) WHERE SL.StorageAreaID = SdTransactions.StorageAreaID AND SL.ProductID = SdTransactions.ProductID AND SL.DateCreated >= @FromDate AND SL.DateCreated <= @ToDate) "
                    + " AND SdTransactions.ProductID IN (SELECT RP.ProductID FROM SdlProducts RP WITH (NOLOCK) WHERE RP.IsRecipe=" + DatabaseHandler.SQLBoolean(true) + (pProductID > 0 ? " AND RP.ProductID IN (SELECT RPQ.RecipeID FROM SdlRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.ProductID=@SmallerUnitProductID)" : "") + ")" + (pStorageAreaID > 0 ? " AND SdTransactions.StorageAreaID = @StorageAreaID" : "") + " AND SdTransactions.PosTabID IS NOT NULL"
                    + " GROUP BY SdTransactions.ProductID,SdTransactions.DateCreated "
                    + " SELECT ISNULL(CONVERT(DECIMAL(18, 2), SUM(SdTransactions.Quantity)), 0) AS SoldUnits,SUM(ISNULL(SdTransactions.CostPrice, 0)) AS CostPrice "
                    + " FROM SdTransactions WITH (NOLOCK) "
                    + " WHERE SdTransactions.StockUpdated = " + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.DateCreated > @FromDate AND SdTransactions.DateCreated <= @ToDate AND SdTransactions.Cancel_TransactionID IS NULL" + (pProductID > 0 ? " AND SdTransactions.ProductID = @ProductID" : "") + (pStorageAreaID > 0 ? " AND SdTransactions.StorageAreaID = @StorageAreaID" : "")
                    + " SELECT ISNULL(CONVERT(DECIMAL(18, 2), SUM(SdTransactions.Quantity)), 0) AS SoldUnits,SUM(ISNULL(SdTransactions.CostPrice, 0)) AS CostPrice "
                    + " FROM SdTransactions WITH (NOLOCK) "
                    + " WHERE SdTransactions.StockUpdated = " + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.DateCreated > @FromDate AND SdTransactions.DateCreated <= @ToDate AND SdTransactions.Cancel_TransactionID IS NULL" + (pProductID > 0 ? " AND SdTransactions.ProductID = @SmallerUnitProductID" : "") + (pStorageAreaID > 0 ? " AND SdTransactions.StorageAreaID = @StorageAreaID" : "")
                    + " SELECT ISNULL(SUM(SdlStockLoss.Quantity), 0) AS StockLossUnits,(SELECT SUM(ISNULL(SdTransactions.CostPrice, 0)) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.TransactionID=SdlStockLoss.TransactionID) AS CostPrice FROM SdlStockLoss WITH (NOLOCK) WHERE SdlStockLoss.DateCreated > @FromDate AND SdlStockLoss.DateCreated <= @ToDate" + (pProductID > 0 ? " AND SdlStockLoss.ProductID = @ProductID" : "") + (pStorageAreaID > 0 ? " AND SdlStockLoss.StorageAreaID = @StorageAreaID" : "") + " GROUP BY SdlStockLoss.TransactionID"
                    + " SELECT ISNULL(CONVERT(DECIMAL(18, 2), SUM(SdlIssuedStock.Quantity)), 0) AS IssuedStockUnits,SUM(ISNULL(SdlIssuedStock.CostPrice, 0)) AS CostPrice FROM SdlIssuedStock WITH (NOLOCK) WHERE SdlIssuedStock.DateIssued > @FromDate AND SdlIssuedStock.DateIssued <= @ToDate" + (pProductID > 0 ? " AND SdlIssuedStock.ProductID = @ProductID" : "") + (pStorageAreaID > 0 ? " AND SdlIssuedStock.StorageAreaID = @StorageAreaID" : "")
                    + " SELECT ISNULL(SUM(STFrom.Units), 0) AS StockTransferFromUnits,(SELECT SUM(SdlGoodsOnHand.UnitPrice * SdlGoodsOnHand.BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE SdlGoodsOnHand.StockTransferID=STFrom.StockTransferID) AS CostPrice FROM SdlStockTransfer STFrom WITH (NOLOCK) WHERE STFrom.TransferDate > @FromDate AND STFrom.TransferDate <= @ToDate" + (pProductID > 0 ? " AND STFrom.ProductID = @ProductID" : "") + (pStorageAreaID > 0 ? " AND STFrom.FromStorageAreaID = @StorageAreaID" : "") + " GROUP BY STFrom.StockTransferID"
                    + " SELECT ISNULL(SUM(STTo.Units), 0) AS StockTransferToUnits,(SELECT SUM(SdlGoodsOnHand.UnitPrice * SdlGoodsOnHand.BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE SdlGoodsOnHand.StockTransferID=STTo.StockTransferID) AS CostPrice FROM SdlStockTransfer STTo WITH (NOLOCK) WHERE STTo.TransferDate > @FromDate AND STTo.TransferDate <= @ToDate" + (pProductID > 0 ? " AND STTo.ProductID = @ProductID" : "") + (pStorageAreaID > 0 ? " AND STTo.ToStorageAreaID = @StorageAreaID" : "") + " GROUP BY STTo.StockTransferID";

                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                
                DB.CreateCommand(SQLstr, pDBTran);
                DB.SetCommandTimeout(0);
                // DateTime.MinValue lies outside the SQL datetime range, so it is mapped to
                // SqlDateTime.MinValue to mean no lower bound.
                DB.AddParameter("@FromDate", DbType.DateTime, pFromDate == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue : (SqlDateTime)pFromDate, ParameterDirection.Input);
                DB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);

                if (pProductID > 0)
                {
                    DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);

                    if (masterProduct != null && masterProduct.ProductID > 0)
                    {
                        // The smaller-unit parameter is added only when the master product was
                        // found.
                        DB.AddParameter("@SmallerUnitProductID", DbType.Int32, masterProduct.SmallUnitsProductID, ParameterDirection.Input);
                    }
                }
                
                if (pStorageAreaID > 0)
                {
                    DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
                }

                // Result sets are read in order, and each NextResultAsync call moves past the
                // current set whether or not its rows were read.
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (SQLdta.HasRows)
                    {
                        int recipeID;
                        DateTime tranDate;
                        decimal soldRecipeQty;
                        decimal recipeCostPrice;

                        while (await SQLdta.ReadAsync())
                        {
                            recipeID = await DB.SQLGetId(SQLdta, 0);
                            tranDate = await DB.SQLGetDateTime(SQLdta, 1);
                            soldRecipeQty = await DB.SQLGetDecimal(SQLdta, 2);
                            recipeCostPrice = await DB.SQLGetDecimal(SQLdta, 3);

                            // Each recipe sale is turned into product quantity using the recipe's
                            // product amount as of the transaction date. For example, 3 sold of a
                            // recipe using 250 adds 750.
                            decimal recipeProdQty = await Recipes.GetRecipeProductQty(recipeID, pProductID, tranDate);

                            // Without a product filter and with no recipe amount, the sold recipe
                            // count is added as it is.
                            if (recipeProdQty <= 0 && pProductID <= 0)
                            {
                                recipeSalesMovementMeasurement += soldRecipeQty;
                            }
                            else
                            {
                                recipeSalesMovementMeasurement += (recipeProdQty * soldRecipeQty);
                            }

                            salesTotalCostPrice += recipeCostPrice;
                        }
                    }

                    // Moves to the smaller-unit recipe sales set. It is read only when the master
                    // product has a smaller-units product.
                    await SQLdta.NextResultAsync();

                    if (masterProduct != null && masterProduct.ProductID > 0 && masterProduct.SmallUnitsProductID > 0 && SQLdta.HasRows)
                    {
                        int recipeID;
                        DateTime tranDate;
                        decimal soldRecipeQty;
                        decimal recipeCostPrice;

                        while (await SQLdta.ReadAsync())
                        {
                            recipeID = await DB.SQLGetId(SQLdta, 0);
                            tranDate = await DB.SQLGetDateTime(SQLdta, 1);
                            recipeCostPrice = await DB.SQLGetDecimal(SQLdta, 2);
                            soldRecipeQty = await DB.SQLGetDecimal(SQLdta, 3);
                            decimal recipeSmallerProdQty = await Recipes.GetRecipeProductQty(recipeID, masterProduct.SmallUnitsProductID, tranDate);

                            recipeSalesMovementMeasurement += (recipeSmallerProdQty * recipeCostPrice);
                            salesTotalCostPrice += soldRecipeQty;
                        }
                    }

                    // Moves to the recipe stock loss set, which is handled like recipe sales.
                    await SQLdta.NextResultAsync();

                    if (SQLdta.HasRows)
                    {
                        int recipeID;
                        DateTime tranDate;
                        decimal soldRecipeQty;
                        decimal recipeCostPrice;

                        while (await SQLdta.ReadAsync())
                        {
                            recipeID = await DB.SQLGetId(SQLdta, 0);
                            tranDate = await DB.SQLGetDateTime(SQLdta, 1);
                            soldRecipeQty = await DB.SQLGetDecimal(SQLdta, 2);
                            recipeCostPrice = await DB.SQLGetDecimal(SQLdta, 3);

                            decimal recipeProdQty = await Recipes.GetRecipeProductQty(recipeID, pProductID, tranDate);

                            if (recipeProdQty <= 0 && pProductID <= 0)
                            {
                                recipeStockLossMovementMeasurement += soldRecipeQty;
                            }
                            else
                            {
                                recipeStockLossMovementMeasurement += (recipeProdQty * soldRecipeQty);
                            }

                            stockLossTotalCostPrice += recipeCostPrice;
                        }
                    }

                    // Moves to the smaller-unit recipe stock loss set.
                    await SQLdta.NextResultAsync();

                    if (masterProduct != null && masterProduct.ProductID > 0 && masterProduct.SmallUnitsProductID > 0 && SQLdta.HasRows)
                    {
                        int recipeID;
                        DateTime tranDate;
                        decimal soldRecipeQty;
                        decimal recipeCostPrice;

                        while (await SQLdta.ReadAsync())
                        {
                            recipeID = await DB.SQLGetId(SQLdta, 0);
                            tranDate = await DB.SQLGetDateTime(SQLdta, 1);
                            recipeCostPrice = await DB.SQLGetDecimal(SQLdta, 2);
                            soldRecipeQty = await DB.SQLGetDecimal(SQLdta, 3);
                            decimal recipeSmallerProdQty = await Recipes.GetRecipeProductQty(recipeID, masterProduct.SmallUnitsProductID, tranDate);

                            recipeStockLossMovementMeasurement += (recipeSmallerProdQty * recipeCostPrice);
                            stockLossTotalCostPrice += soldRecipeQty;
                        }
                    }

                    // Numbers the six result sets that remain: 0 direct sales, 1 smaller-unit
                    // sales, 2 stock loss, 3 issued, 4 transfers out, 5 transfers in.
                    int count = 0;

                    // count goes up for every set, empty ones included, so each set keeps its
                    // case.
                    while (await SQLdta.NextResultAsync())
                    {
                        if (SQLdta.HasRows)
                        {
                            decimal soldRecipeQty;

                            while (await SQLdta.ReadAsync())
                            {
                                soldRecipeQty = await DB.SQLGetDecimal(SQLdta, 0);
                                decimal curCostPrice = await DB.SQLGetDecimal(SQLdta, 1);

                                switch (count)
                                {
                                    case 0:
                                        salesMovement += soldRecipeQty;
                                        salesTotalCostPrice += curCostPrice;
                                        break;
                                    // Smaller-unit sales are counted only when a master product
                                    // with a smaller-units product exists.
                                    case 1:
                                        if (masterProduct != null && masterProduct.SmallUnitsProductID > 0)
                                        {
                                            decimal smallSoldRecipeQty = soldRecipeQty;
                                            SdhProductModel smallerProduct = SdhProduct.GetProduct(masterProduct.SmallUnitsProductID);

                                            //smallProduct may be null if the product was removed from the system
                                            if(smallerProduct != null && smallerProduct.ProductID > 0)
                                            {
                                                // Rescales smaller-unit sales into master units. For
                                                // example, with master SalesQuantity 750 and smaller
                                                // SalesQuantity 250, 6 sold becomes 2.
                                                decimal y = smallerProduct.SalesQuantity / masterSalesQty;
                                                smallSoldRecipeQty = (y * smallSoldRecipeQty);
                                            }

                                            salesMovement += smallSoldRecipeQty;
                                            salesTotalCostPrice += curCostPrice;
                                        }
                                        break;
                                    case 2:
                                        stockLossMovement += soldRecipeQty;
                                        stockLossTotalCostPrice += curCostPrice;
                                        break;
                                    case 3:
                                        issuedStockMovement += soldRecipeQty;
                                        issuedStockTotalCostPrice += curCostPrice;
                                        break;
                                    case 4:
                                        stockTransferOutMovement += soldRecipeQty;
                                        stockTransferOutTotalCostPrice += curCostPrice;
                                        break;
                                    case 5:
                                        stockTransferInMovement += soldRecipeQty;
                                        stockTransferInTotalCostPrice += curCostPrice;
                                        break;
                                }
                            }
                        }

                        count++;
                    }

                    // GRVs are skipped when pExcludeGRVs is set. Otherwise they are read by a
                    // separate command on the same handler and transaction.
                    if (!pExcludeGRVs)
                    {
                        // Net received quantity and its cost are summed per GRV line. GRVs whose
                        // order number starts with the variance prefix are left out. Unlike the
                        // batch above, this window includes its start date.
                        SQLstr = "SELECT CONVERT(DECIMAL(18, 2), (D.TotUnitsReceived - D.NumUnitsReturned)),CONVERT(DECIMAL(18, 2), SUM((D.TotUnitsReceived - D.NumUnitsReturned) * D.UnitPrice)) AS CostPrice FROM SdlGoodsReceivedDetail D WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON " +
                            "H.DateTimeReceived >= @FromDate AND H.DateTimeReceived <= @ToDate AND H.OrderNumber = D.OrderNumber" +
                            (pProductID > 0 ? " AND D.ProductID = @ProductID" : "") +
                            (pStorageAreaID > 0 ? " AND H.StorageAreaID = @StorageAreaID" : "") +
                            " AND H.OrderNumber NOT LIKE 'LORDALIA VARIANCE%' GROUP BY D.TotUnitsReceived,D.NumUnitsReturned,H.DateTimeReceived ORDER BY H.DateTimeReceived DESC";

                        DB.CreateCommand(SQLstr, pDBTran);
                        DB.SetCommandTimeout(0);
                        DB.AddParameter("@FromDate", DbType.DateTime, pFromDate, ParameterDirection.Input);
                        DB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);

                        if (pProductID > 0)
                        {
                            DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
                        }
                        if (pStorageAreaID > 0)
                        {
                            DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
                        }

                        using (DbDataReader SQLdta2 = await DB.ExecuteReader(true))
                        {
                            if (SQLdta2.HasRows)
                            {
                                while (await SQLdta2.ReadAsync())
                                {
                                    GRVStockMovement += await DB.SQLGetDecimal(SQLdta2, 0);
                                    GRVStockTotalCostPrice += await DB.SQLGetDecimal(SQLdta2, 1);
                                }
                            }
                        }
                    }

                    // Unit conversions apply only when a product is given. With no product, the
                    // raw sums are combined as they are.
                    if (pProductID > 0)
                    {
                        SdhProductModel prod = SdhProduct.GetProduct(pProductID);

                        // A small product is priced through its master product, and the method
                        // throws if no master is linked.
                        if (prod.IsSmallProduct)
                        {
                            if (prod.MasterProductID > 0)
                            {
                                prod = SdhProduct.GetProduct(prod.MasterProductID);
                            }
                            else
                            {
                                throw new Exception("Master product not linked for product - " + prod.Name + " - " + prod.Description);
                            }
                        }

                        //Sales
                        if (salesMovement > 0)
                        {
                            // Sales counts become stored units, cost included. In the earlier
                            // example the 2 master units become 2 x 750 = 1500, the same as 6 x
                            // 250.
                            salesMovement = salesMovement * (masterSalesQty > 0 ? masterSalesQty : 1);
                            salesTotalCostPrice = salesTotalCostPrice * (masterSalesQty > 0 ? masterSalesQty : 1);
                        }

                        // Recipe quantities are already in product measurement units, so they are
                        // added after the scaling.
                        salesMovement += recipeSalesMovementMeasurement;

                        //StockLoss
                        if (stockLossMovement > 0)
                        {
                            stockLossMovement = stockLossMovement * (masterSalesQty > 0 ? masterSalesQty : 1);
                        }

                        stockLossMovement += recipeStockLossMovementMeasurement;

                        //Issued Stock
                        if (issuedStockMovement > 0)
                        {
                            // Issued stock and transfers are converted through
                            // GetUnitsAsDbBalance, using the master product when there is one.
                            issuedStockMovement = GetUnitsAsDbBalance(prod, issuedStockMovement);
                        }

                        //Stock Transferring
                        if (stockTransferInMovement > 0)
                        {
                            stockTransferInMovement = GetUnitsAsDbBalance(prod, stockTransferInMovement);
                        }
                        if (stockTransferOutMovement > 0)
                        {
                            stockTransferOutMovement = GetUnitsAsDbBalance(prod, stockTransferOutMovement);
                        }
                    }

                    // Outflows are taken as absolute values, so any negative stored quantity still
                    // reduces the result. For example, GRV 5000, sales 1500, issued 500 and
                    // transfers out 1000 give a net of 2000.
                    outMovement = stockTransferInMovement + GRVStockMovement - Math.Abs(salesMovement + stockLossMovement + issuedStockMovement + stockTransferOutMovement);
                    outCostPrice = stockTransferInTotalCostPrice + GRVStockTotalCostPrice - Math.Abs(salesTotalCostPrice + stockLossTotalCostPrice + issuedStockTotalCostPrice + stockTransferOutTotalCostPrice);
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", Ex);
                throw new Exception("Could not calculate stock movement", Ex);
            }
            finally
            {
                // Disposes only a handler this call created.
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }

            return new decimal[] { outMovement, outCostPrice };
        }

        /// <summary>
        /// Note: If a product is supplied for pProductID then the stock on hand will contain
        /// both the standard product and size normalized into the standard product quantity.
        /// 
        /// Stock on hand:
        /// + Stock Taken balance
        /// + GRVs for product and size
        /// - Stock Movement for the above period with a product and size
        /// </summary>
        public static async Task<decimal> getGoodsOnHandForProduct(int pProductID, int pStorageAreaID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pStorageAreaID > 0)
            {
                return await SdhProduct.GetCurrentBalanceInStorageArea(pProductID, pStorageAreaID, DB, pDBTran);
            }
            else
            {
                return await SdhProduct.GetCurrentBalanceInAllStorageAreas(pProductID, DB, pDBTran);
            }
        }

        /// <summary>
        /// Returns the GoodsID of the oldest row with a positive balance for the product in the
        /// area, optionally limited to one order number, or -1 when there is none. The query runs
        /// on a handler of its own.
        /// </summary>
        public static async Task<int> GetFirstInGoodsID(int pProductID, Int32 pOldStorageAreaID, IDatabase pDB, DbTransaction pDBTran, string pOrderNumber = "")
        {
            try
            {
                // Sorting by GoodsID ascending is what makes this first in, first out. The order
                // number is passed as a parameter, not inlined.
                string SQLstr = "SELECT TOP 1 GoodsID FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=" + pProductID + " AND StorageAreaID=" + pOldStorageAreaID + (!string.IsNullOrEmpty(pOrderNumber) ? " AND OrderNumber=@OrderNumber" : "") + " AND BalanceAvail > 0 ORDER BY GoodsID ASC";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);

                    if (!string.IsNullOrEmpty(pOrderNumber))
                    {
                        DB.AddParameter("@OrderNumber", DbType.String, pOrderNumber, ParameterDirection.Input);
                    }

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                return await DB.SQLGetId(SQLdta, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", Ex);
                throw new Exception("Error getting First In GoodsID", Ex);
            }

            return -1;
        }

        /// <summary>
        /// Deletes every goods row for the order and product, whatever the storage area, inside the
        /// caller's transaction. Returns true if any row was removed.
        /// </summary>
        public static async Task<bool> RemoveProductFromGoodsOnHand(GoodsReturnDetailsStruct pModel, IDatabase DB, DbTransaction pDBTran)
        {
            DB.CreateCommand("DELETE FROM SdlGoodsOnHand WHERE OrderNumber = @pOrderNumber AND ProductID = @pProductID", pDBTran);
            DB.AddParameter("@pOrderNumber", DbType.String, pModel.OrderNumber, ParameterDirection.Input);
            DB.AddParameter("@pProductID", DbType.Int32, pModel.ProductID, ParameterDirection.Input);

            return await DB.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Returns true when the returned quantity, converted to stored units, equals the quantity
        /// received on the goods rows for this order and product.
        /// </summary>
        public static async Task<bool> IsAllStockReturned(GoodsReturnDetailsStruct pModel, IDatabase DB, DbTransaction pDBTran)
        {
            // Format arguments 0, 1 and 2 are measurement type ids, and the two booleans are the
            // database's true literal. Returns are used as they are for type 0, times 1000 for
            // bulk type 1, times 1000000 for bulk type 2, otherwise times SalesQuantity, and 0 if
            // none applies. Their sum is compared with MIN(NumUnitsReceived). With no matching
            // rows the SUM is NULL, so the result is 0.
            DB.CreateCommand(string.Format(@"WITH CTE AS (
									  SELECT 
									    GOH.NumUnitsReceived, 
									    CASE WHEN P.MeasurementTypeID = {0} THEN GRD.NumUnitsReturned WHEN P.IsBulkProduct = {1} 
									    AND P.MeasurementTypeID = {2} 
									    THEN GRD.NumUnitsReturned * 1000 WHEN P.IsBulkProduct = {3} 
									    AND P.MeasurementTypeID = {4}
									    THEN GRD.NumUnitsReturned * 1000000 WHEN P.SalesQuantity > 0 THEN GRD.NumUnitsReturned * P.SalesQuantity ELSE 0 END AS ReturnedAmounts 
									  FROM 
									    SdlGoodsReturnedDetail GRD  WITH (NOLOCK)
									    JOIN SdlGoodsOnHand GOH WITH (NOLOCK) ON GOH.OrderNumber = GRD.OrderNumber 
									    AND GOH.ProductID = @pProductID 
									    JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = GRD.ProductID 
									  WHERE 
									    GRD.OrderNumber LIKE @pOrderNumber 
									    AND GRD.ProductID = @pProductID
									) 
									SELECT 
									  CASE WHEN SUM(ReturnedAmounts) = MIN(NumUnitsReceived) THEN 1 ELSE 0 END AS IsAllStockReturned 
									FROM 
									  CTE;", 0, DatabaseHandler.SQLBoolean(true), 1, DatabaseHandler.SQLBoolean(true), 2), pDBTran);
            
            // The order number is matched with LIKE, so any wildcard characters in it act as a
            // pattern.
            DB.AddParameter("@pOrderNumber", DbType.String, pModel.OrderNumber, ParameterDirection.Input);
            DB.AddParameter("@pProductID", DbType.Int32, pModel.ProductID, ParameterDirection.Input);

            using (DbDataReader SQLdta = await DB.ExecuteReader(true))
            {
                if (await SQLdta.ReadAsync())
                {
                    return SQLdta.GetInt32(0) == 1;
                }
            }

            return false;
        }

        /// <summary>
        /// This will get the stock balance for a product database value and can be used along with the stock movement
        /// gettter method to compare that the stock on hand value is correct.
        /// </summary>
        public static async Task<decimal> GetStockOnHandForGoodsID(int pGoodsID, IDatabase pDB, DbTransaction pDBTran)
        {
            try
            {
                string SQLstr = "SELECT BalanceAvail FROM SdlGoodsOnHand WITH (NOLOCK) WHERE GoodsID=" + pGoodsID;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                return await DB.SQLGetDecimal(SQLdta, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", Ex);
                throw new Exception("Error getting Stock On Hand For GoodsID", Ex);
            }

            return 0;
        }

        /// <summary>
        /// Passing an empty quantity list sends every product down the goods on hand pricing path.
        /// </summary>
        public static Dictionary<int, ProductCostPrices> GetCostPricesForProducts(List<int> pProductIDs, Int32 pStorageAreaID = -1)
        {
            //Dictionary<productid, inoutput productCost total cost price>
            return GetCostPricesForProducts(pProductIDs, new List<decimal>(), pStorageAreaID);
        }

        /// <summary>
        /// Prices each id in turn, pairing it by position with pQtts. Missing quantities count as
        /// 0, and ids not in the product cache get zero prices. A repeated id makes Dictionary.Add
        /// throw an ArgumentException.
        /// </summary>
        public static Dictionary<int, ProductCostPrices> GetCostPricesForProducts(List<int> pProductIDs, List<decimal> pQtts, Int32 pStorageAreaID = -1)
        {
            Dictionary<int, ProductCostPrices> costPrices = new Dictionary<int, ProductCostPrices>();
            int i = 0;

            foreach (int productID in pProductIDs)
            {
                decimal productCost = 0;
                decimal productAvgCost = 0;
                SdhProductModel prod = SdlCache.Products.FirstOrDefault(P => P.ProductID == productID);
                decimal bulkQty = 0;

                if (pQtts != null && i < pQtts.Count)
                {
                    bulkQty = pQtts[i];
                }

                if (prod != null)
                {
                    GetCostPricesForProductInStorageArea(prod, pStorageAreaID, bulkQty, ref productCost, ref productAvgCost);
                    costPrices.Add(productID, 
                        new ProductCostPrices() { ProductID = productID, TotalCostPrice = productCost, AverageCostPrice = productAvgCost }
                    );
                }
                else
                {
                    costPrices.Add(productID,
                        new ProductCostPrices() { ProductID = productID, TotalCostPrice = 0, AverageCostPrice = 0 }
                    );
                }

                i++;
            }

            return costPrices;
        }

        /// <summary>
        /// The quantity of -1 selects goods on hand pricing rather than pricing a given quantity.
        /// </summary>
        public static void GetCostPricesForProductInStorageArea(SdhProductModel pProduct, Int32 pStorageAreaID, ref decimal outTotalCostPrice, ref decimal outAverageCostPrice)
        {
            GetCostPricesForProductInStorageArea(pProduct, pStorageAreaID, -1m, ref outTotalCostPrice, ref outAverageCostPrice);
        }

        /// <summary>
        /// A positive pQty is turned into stored units, weight is then divided by 1000, and the
        /// product's current cost price is fetched for that amount. For example, 2 of a bulk weight
        /// product gives 2000000 then 2000. Otherwise the average comes from the area's non-zero
        /// goods rows in GoodsID order, with negative balances netted against later positive rows.
        /// </summary>
        public static void GetCostPricesForProductInStorageArea(SdhProductModel pProduct, Int32 pStorageAreaID, decimal pQty, ref decimal outTotalCostPrice, ref decimal outAverageCostPrice)
        {
            if (pQty > 0)
            {
                decimal qty = pQty;

                if (pProduct.IsBulkProduct)
                {
                    if (pProduct.MeasurementTypeID == 1)
                    {
                        //Volume
                        qty = qty * 1000; //Convert to mls
                    }
                    else if (pProduct.MeasurementTypeID == 2)
                    {
                        //Weight
                        qty = qty * 1000000; //Convert to mg
                    }
                }
                else if (pProduct.SalesQuantity > 0)
                {
                    qty = qty * pProduct.SalesQuantity;
                }

                if (pProduct.MeasurementTypeID == 2)
                {
                    //have to convert later on to mg so divide by 1000 first (we are using the mg quantity in the same quantity as the bulk product multiplier)
                    qty = qty / 1000;
                }

                // The async price call is waited on with Result, blocking the calling thread. The
                // total is that average times the quantity as entered.
                outAverageCostPrice = SdhProduct.GetProductCurrentCostPrice(pProduct, qty, pStorageAreaID).Result;
                outTotalCostPrice = outAverageCostPrice * pQty;
            }
            else
            {
                outTotalCostPrice = 0;
                outAverageCostPrice = 0;

                //Use the stock balance values to fetch the correct price from GRVs (i.e. based off of First in first out principle)
                string SQLstr = string.Empty;
                DataSet ds = new DataSet();
                decimal GRVUnitPrice = 0;
                decimal curBalanceInMeasurement = 0;
                decimal totalBalance = 0;
                decimal balanceInNegativeMeasurement = 0;

                try
                {
                    // Rows are read oldest first, so the netting below consumes the earliest
                    // receipts first.
                    SQLstr = "SELECT UnitPrice, BalanceAvail FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=" + pProduct.ProductID + " AND StorageAreaID=" + pStorageAreaID + " AND BalanceAvail <> 0 ORDER BY GoodsID ASC";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);

                        using (DbDataAdapter DBda = DB.CreateAdapter().Result)
                        {
                            DBda.Fill(ds);
                        }
                    }

                    if (ds == null && ds.Tables.Count <= 0)
                    {
                        return;
                    }

                    DataTable dt = ds.Tables[0];

                    for (int dr = 0; dr < dt.Rows.Count; dr++)
                    {
                        // Each balance is converted back to units before it is priced.
                        curBalanceInMeasurement = GetDbBalanceAsUnits(pProduct, Convert.ToDecimal(dt.Rows[dr].ItemArray[1]));

                        // Negative rows are carried forward and subtracted from the next positive
                        // row rather than priced.
                        if (curBalanceInMeasurement < 0)
                        {
                            balanceInNegativeMeasurement += curBalanceInMeasurement;
                            continue;
                        }

                        // For example, rows of -2 at 10, 5 at 12 and 4 at 15 give 3 x 12 + 4 x 15
                        // = 96 over 7 units, an average of about 13.71.
                        curBalanceInMeasurement -= Math.Abs(balanceInNegativeMeasurement);
                        balanceInNegativeMeasurement = 0; //reset it to 0 so dont add it in negative form everytime if there are multiple grvs for this product

                        // If the deficit exceeds this row, the remainder carries on to the next
                        // row.
                        if (curBalanceInMeasurement < 0)
                        {
                            balanceInNegativeMeasurement = curBalanceInMeasurement;
                            continue;
                        }

                        totalBalance += curBalanceInMeasurement; //this shouldnt be equal to the pQty value because it nullifies the average costprice

                        GRVUnitPrice = Convert.ToDecimal(dt.Rows[dr].ItemArray[0]);
                        outTotalCostPrice += GRVUnitPrice * curBalanceInMeasurement;
                    }

                    //If some stock was sold and did go into negative, work out the new unitprice of the stock
                    if (balanceInNegativeMeasurement != 0M)
                    {
                        decimal lastUnitPrice = getLastGoodsOnHandUnitPrice(pProduct, pStorageAreaID).Result;

                        for (int dr = 0; dr < dt.Rows.Count; dr++)
                        {
                            curBalanceInMeasurement = GetDbBalanceAsUnits(pProduct, Convert.ToDecimal(dt.Rows[dr].ItemArray[1]));
                            totalBalance += curBalanceInMeasurement;
                            outTotalCostPrice += lastUnitPrice * curBalanceInMeasurement;
                        }

                        totalBalance = Math.Abs(totalBalance);

                        if (totalBalance > 0)
                        {
                            outAverageCostPrice = Math.Abs(outTotalCostPrice / totalBalance);
                        }

                        return;
                    }

                    // With no deficit, the average is set only when both total cost and balance
                    // are positive, so otherwise both outputs stay 0.
                    if (totalBalance > 0 && outTotalCostPrice > 0)
                    {
                        outAverageCostPrice = outTotalCostPrice / totalBalance;
                    }
                }
                catch (Exception Ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", Ex);
                    throw new Exception("Error getting Cost Prices For Product(" + pProduct.ProductID + ") In Storage Area(" + pStorageAreaID + ")", Ex);
                }
            }
        }

        /// <summary>
        /// Returns the unit price of the lowest-GoodsID row with a negative balance and a non-zero
        /// price. With none, it falls back to the product's own CostPrice.
        /// </summary>
        private static async Task<decimal> getLastGoodsOnHandUnitPrice(SdhProductModel pProduct, int pStorageAreaID)
        {
            try
            {
                string SQLstr = "SELECT TOP 1 UnitPrice FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=" + pProduct.ProductID + " AND StorageAreaID=" + pStorageAreaID + " AND BalanceAvail < 0 AND UnitPrice != 0 ORDER BY GoodsID ASC";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                return await DB.SQLGetDecimal(SQLdta, 0);
                            }
                        }
                    }
                }
            }
            catch(Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", Ex);
                throw new Exception("Error getting Last GoodsOnHand UnitPrice For Product(" + pProduct.ProductID + ") In Storage Area(" + pStorageAreaID + ")", Ex);
            }

            return pProduct.CostPrice;
        }

        /// <summary>
        /// The goods on hand rows with a positive balance for the given products
        /// </summary>
        public static async Task<List<ProductGoodsOnHand>> GetProductOnHandData(Int32 pStorageAreaID, List<Int32> pMasterProductIDs)
        {
            List<ProductGoodsOnHand> goods = new List<ProductGoodsOnHand>();

            if (pMasterProductIDs.Count == 0)
            {
                return goods;
            }

            try
            {
                //this is the select query string
                string SQLstr = "SELECT ProductID, UnitPrice, BalanceAvail FROM SdlGoodsOnHand WITH (NOLOCK) WHERE BalanceAvail > 0 AND " +
                    "ProductID in (" + string.Join(",", pMasterProductIDs) + ")" + (pStorageAreaID > 0 ? " AND StorageAreaID=@StorageAreaID" : "") + 
                    " ORDER BY ProductID, GoodsID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);

                    if (pStorageAreaID > 0)
                    {
                        DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
                    }

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                goods.Add(new ProductGoodsOnHand()
                                {
                                    ProductID = await DB.SQLGetId(SQLdta, 0),
                                    UnitPrice = await DB.SQLGetDecimal(SQLdta, 1),
                                    BalanceAvail = await DB.SQLGetDecimal(SQLdta, 2)
                                });
                            }
                        }
                    }
                }
            }
            catch(Exception Ex)
            {
                throw new Exception("Error getting product on hand data", Ex);
            }

            return goods;
        }

        /// <summary>
        /// Sums the non-negative balances, in stored units, left on goods rows for one order,
        /// product and storage area. Returns 0 when none match.
        /// </summary>
        public static async Task<decimal> GetRemainingGRVAmmount(string pOrderNumber, int pProductID, int pStorageAreaID)
        {
            decimal balanceAvailable = 0;

            string SQLstr = "SELECT BalanceAvail FROM SdlGoodsOnHand WITH (NOLOCK) WHERE "
            + "OrderNumber=" + DBUtils.SQLString(pOrderNumber, false) + " "
            + "AND BalanceAvail>=0 AND ProductID=" + pProductID.ToString() + " AND StorageAreaID=" + pStorageAreaID.ToString();

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLstr);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        balanceAvailable += await DB.SQLGetDecimal(SQLdta, 0);
                    }
                }
            }

            return balanceAvailable;
        }

        /// <summary>
        /// Converts a stored balance back to units. Bulk volume is divided by 1000 and bulk weight
        /// by 1000000. Other products with SalesQuantity are divided by it unless they are small
        /// products. For example, 2500 ml gives 2.5, and 1500 with SalesQuantity 750 gives 2.
        /// </summary>
        public static decimal GetDbBalanceAsUnits(SdhProductModel pProduct, decimal pDbBalance)
        {
            if (pProduct.IsBulkProduct)
            {
                if (pProduct.MeasurementTypeID == 1)
                {
                    //Volume
                    pDbBalance = pDbBalance / 1000; //Convert from mls
                }
                else if (pProduct.MeasurementTypeID == 2)
                {
                    //Weight
                    pDbBalance = pDbBalance / 1000000; //Convert from mg
                }
            }
            else if (pProduct.SalesQuantity > 0 && !pProduct.IsSmallProduct)
            {
                pDbBalance = pDbBalance / pProduct.SalesQuantity;
            }

            return pDbBalance;
        }

        /// <summary>
        /// Converts units to stored balance. It multiplies by SalesQuantity first, and then for
        /// bulk products recomputes from pUnits, so bulk results ignore SalesQuantity. For example,
        /// 2 units of 750 gives 1500, and 2 of a bulk volume product gives 2000. Unlike
        /// GetDbBalanceAsUnits, small products are multiplied too.
        /// </summary>
        public static decimal GetUnitsAsDbBalance(SdhProductModel pProduct, decimal pUnits)
        {
            decimal qty = pUnits;

            if (pProduct.SalesQuantity > 0)
            {
                qty = pUnits * pProduct.SalesQuantity;
            }
            if (pProduct.IsBulkProduct)
            {
                if (pProduct.MeasurementTypeID == 1)
                {
                    //Volume
                    qty = pUnits * 1000; //Convert to mls
                }
                else if (pProduct.MeasurementTypeID == 2)
                {
                    //Weight
                    qty = pUnits * 1000000; //Convert to mg
                }
            }

            return qty;
        }

        /// <summary>
        /// Reads one goods row's unit price through the caller's handler and transaction. Returns 0
        /// when the GoodsID, product and area do not match together.
        /// </summary>
        public static async Task<decimal> GetCostPriceForGoodID(int pGoodsID, int pProductID, int pStorageAreaID, IDatabase pDB, DbTransaction pDBTran)
        {
            try
            {
                string SQLstr = "SELECT UnitPrice FROM SdlGoodsOnHand WITH (NOLOCK) WHERE GoodsID=" + pGoodsID + " AND ProductID=" + pProductID + " AND StorageAreaID=" + pStorageAreaID;

                pDB.CreateCommand(SQLstr, pDBTran);

                using (DbDataReader SQLdta = await pDB.ExecuteReader(true))
                {
                    if (SQLdta != null && SQLdta.HasRows)
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await pDB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", Ex);
                throw new Exception("Error getting GoodsOnHand UnitPrice For GoodsID(" + pGoodsID + ") for Product(" + pProductID + ") In Storage Area(" + pStorageAreaID + ")", Ex);
            }

            return 0;
        }

        /// <summary>
        /// Counts the area's goods rows with a non-zero balance, negative ones included, and
        /// reports whether there is at least one.
        /// </summary>
        public static async Task<bool> StorageAreaHasStock(Int32 pStorageAreaID)
        {
            try
            {
                string SQLstr = "SELECT COUNT(GoodsID) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE StorageAreaID=" + pStorageAreaID + " AND BalanceAvail <> 0";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                // The count is read with SQLGetId, which turns the first column
                                // into an integer for the comparison.
                                return await DB.SQLGetId(SQLdta, 0) > 0;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SystemErrorWarning, "", Ex);
                throw new Exception("Error checking if sotrage area has a balance", Ex);
            }

            return false;
        }
    }
}
