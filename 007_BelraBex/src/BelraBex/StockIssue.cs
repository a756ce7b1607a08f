/*
 * Issues stock from a storage area to a user and builds the lists, display texts and logs around
 * that. GetProductsToIssue lists the issuable products of one area, with balances from
 * GetBalanceAvailable. ValidateIssueProductsList turns requested amounts into IssueStockStruct
 * lists, split by available stock, plus grouped display text. StockIssue writes one SdlIssuedStock
 * row per item and lowers stock on hand inside one transaction; CreateIssueStockActivityLog
 * records the issue and any excluded products, and GetIssueStockSummary reads issues back grouped.
 * Bulk litre and kilogram amounts are scaled up by getIssueStockDetails and scaled back down in
 * StockIssue and GetBalanceAvailable, so these conversions must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Data.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// Functions dealing with StockIssue functionality and database logging of issues
    /// </summary>
    public class IssueStock
    {
        /// <summary>
        /// Issue stock to another user, also updates the stock on hand
        /// </summary>
        /// <param name="pUserID">ID of User to issue the stock to</param>
        /// <param name="pIssueStockDetails">Array of objects describing products to issue to the user</param>
        /// <param name="pActiveUserID">ID of the user doing the issuing.</param>
        /// <param name="pReason">Reason why the stock is being issued</param>
        /// <param name="pUpdateStock">If the common stock on hand is to be updated when this issue occurs</param>
        public static async Task<ResponseStruct> StockIssue(int pUserID, List<IssueStockStruct> pIssueStockDetails, int pActiveUserID, string pReason, bool pUpdateStock = true, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Result starts false and only becomes true after an insert succeeds, so an empty
            // list, or one where every product lookup returns null, comes back with Result false
            // and no MessageText.
            ResponseStruct response = new ResponseStruct();
            response.Result = false;
            // One timestamp is taken for the whole call, so every row written here shares the same
            // DateIssued; that is what lets GetIssueStockSummary collapse them into one line per
            // storage area, reason and pair of users.
            DateTime issueDate = Methods.GetCurrentDate();
            // The method disposes only the handler and transaction it creates itself; when a
            // caller passes them in, committing and disposing stay with that caller.
            bool disposeDB = DB == null;
            bool disposeDBTran = pDBTran==null;

            if (disposeDB)
            {
                DB = DatabaseHandler.GetDatabaseHandler("");
            }

            if (disposeDBTran)
            {
                pDBTran = await DB.BeginTransaction();
            }

            try
            {
                // An item whose product cannot be found is skipped without an error, and the
                // remaining items are still processed.
                foreach (IssueStockStruct P in pIssueStockDetails)
                {
                    decimal quantityIssued = P.Quantity;
                    SdhProductModel product = SdhProduct.GetProduct(P.ProductID);

                    if (product != null)
                    {
                        //The issue quantity can be set from a multi unit product
                        if (!product.IsBulkProduct && (product.MeasurementTypeID == (int)MeasurementTypes.Litres || product.MeasurementTypeID == (int)MeasurementTypes.Kilograms || product.IsSmallProduct))
                        {
                            // Here quantityIssued only feeds the cost price lookup. For non-bulk
                            // litre, kilogram or small products, the count is turned into a base
                            // amount with SalesQuantity, using 1 when SalesQuantity is zero or
                            // less; for example 3 items with SalesQuantity 750 give 2250.
                            quantityIssued *= product.SalesQuantity > 0 ? product.SalesQuantity : 1;
                        }

                        if (product.MeasurementTypeID == (int)MeasurementTypes.Kilograms)
                        {
                            // This applies to every kilogram product, bulk or not: 2 non-bulk
                            // items with SalesQuantity 500 become 1000 and then 1, and a bulk
                            // amount of 2000 becomes 2.
                            quantityIssued = quantityIssued / 1000;
                        }

                        // The cost price lookup runs on the same handler and transaction as the
                        // insert that follows.
                        decimal costPrice = await SdhProduct.GetProductCurrentCostPrice(product, quantityIssued, P.StorageAreaID, false, DB, pDBTran);

                        // Each row gets its own IssueID from the "SdlIssuedStock" sequence, one
                        // call per item.
                        int lastIndex = await SdlSequence.GetNextValue("SdlIssuedStock");

                        // ID values are embedded through DBUtils.SQLSetIdStr, while the decimal,
                        // date and text values are bound as parameters. The stored Quantity is the
                        // raw P.Quantity, not the scaled quantityIssued used for the cost price.
                        string SQLCmd = "INSERT INTO SdlIssuedStock (IssueID,ReceivingUserID,ProductID,Quantity,DateIssued,StorageAreaID,UserIDIssued,CostPrice,ProductName,Measurement,Reason,RecipeID) VALUES (" + 
                                                                    DBUtils.SQLSetIdStr(lastIndex) + "," +
                                                                    DBUtils.SQLSetIdStr(pUserID) + "," +
                                                                    DBUtils.SQLSetIdStr(P.ProductID) + ",@Quantity,@IssueDate," +
                                                                    DBUtils.SQLSetIdStr(P.StorageAreaID) + "," +
                                                                    DBUtils.SQLSetIdStr(pActiveUserID) + ",@CostPrice," +
                                                                    "@ProductName," +
                                                                    "@Measurement," +
                                                                    "@Reason," +
                                                                    DBUtils.SQLSetIdStr(P.RecipeID) + ")";

                        // The command joins the shared transaction, so when this method owns it, a
                        // failure on a later item also undoes the rows already inserted.
                        DB.CreateCommand(SQLCmd, pDBTran);
                        DB.AddParameter("@Quantity", DbType.Decimal, P.Quantity, ParameterDirection.Input);
                        DB.AddParameter("@IssueDate", DbType.DateTime, issueDate, ParameterDirection.Input);
                        DB.AddParameter("@CostPrice", DbType.Decimal, costPrice, ParameterDirection.Input);
                        DB.AddParameter("@ProductName", DbType.String, product.Name ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Measurement", DbType.String, P.Measurement ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Reason", DbType.String, pReason ?? string.Empty, ParameterDirection.Input);

                        await DB.ExecuteNonQuery();
                        response.Result = true;
                        // MessageText carries the issue timestamp as text; each item writes the
                        // same value again.
                        response.MessageText = issueDate.ToString();

                        if (response.Result && pUpdateStock)
                        {
                            // The stock amount restarts from the raw quantity, so the cost price
                            // scaling above does not carry over. Bulk amounts arrive in the small
                            // unit set by getIssueStockDetails and are brought back: 2.5 litres
                            // issued as 2500 becomes 2.5, and 3 kg issued as 3000000 becomes 3;
                            // the result is negated for both stock arguments.
                            quantityIssued = P.Quantity;
                            if (product.IsBulkProduct)
                            {
                                if (product.MeasurementTypeID == (int)MeasurementTypes.Litres)
                                {
                                    quantityIssued = P.Quantity / 1000; //Easier to have stock using MLs rather than Litres
                                }
                                else if (product.MeasurementTypeID == (int)MeasurementTypes.Kilograms)
                                {
                                    quantityIssued = P.Quantity / 1000000; //Easier to have stock using grams rather than KGs
                                }
                            }

                            //Update stock on Hand for common group
                            SdhProduct.UpdateStockOnHand(P.ProductID, P.StorageAreaID, (decimal)(quantityIssued * decimal.MinusOne), (decimal)(quantityIssued * decimal.MinusOne), false, pActiveUserID, 0, string.Empty, "", -1, DB, pDBTran);
                        }
                    }
                }

                if (disposeDBTran)
                {
                    // The commit happens only after every item has been processed. A transaction
                    // supplied by the caller is left open here.
                    pDBTran.Commit();
                }
            }
            catch (Exception Ex)
            {
                if (disposeDBTran)
                {
                    // Rollback is attempted only when the owned transaction still has a
                    // connection. The exception is rethrown unchanged in every case.
                    if (pDBTran?.Connection != null)
                    {
                        pDBTran.Rollback();
                    }
                }
                throw;
            }
            finally
            {
                // Disposal mirrors ownership: only objects created at the top of this method are
                // disposed.
                if (disposeDBTran)
                {
                    pDBTran?.Dispose();
                }

                if (disposeDB)
                {
                    DB?.Dispose();
                }
            }

            return response;
        }
        /// <summary>
        /// Gets a list of items that can be issued by storage area. Used to seed list when a stock issue is to be made.
        /// </summary>
        /// <returns>List of product Details</returns>
        public static async Task<List<StockIssueProductDetails>> GetProductsToIssue(int pStorageAreaID)
        {
            List<StockIssueProductDetails> products = new List<StockIssueProductDetails>();
            // A storage area ID of zero or less returns an empty list without touching the
            // database.
            if (pStorageAreaID <= 0) return products;
            try
            {
                // The integer area ID is concatenated into the SQL. Only rows with BalanceAvail >
                // 0 are read, DISTINCT removes repeated product and area rows, and ordering by
                // product name carries through to the returned list. Column 3 holds the storage
                // area name.
                string SQLCmd = " SELECT DISTINCT " +
                                "  SdlGoodsOnHand.ProductID " +
                                ",StorageAreaID " +
                                ",SdlProducts.Name " +
                                ",SA.Name " +
                                " FROM SdlGoodsOnHand WITH (NOLOCK) " +
                                " INNER JOIN SdlProducts WITH (NOLOCK) " +
                                " ON SdlGoodsOnHand.ProductID = SdlProducts.ProductID " +
                                " INNER JOIN SdlStorageAreas SA WITH (NOLOCK) ON SA.AreaID=StorageAreaID " +
                                " WHERE BalanceAvail > 0 " +
                                " AND StorageAreaID =" + pStorageAreaID + 
                                " ORDER BY SdlProducts.Name";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLCmd.ToString());
                    DB.SetCommandTimeout(0);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int productID = await DB.SQLGetId(SQLdta, 0);
                            // The area is taken from the argument because the query already
                            // restricts every row to it.
                            int storageAreaID = pStorageAreaID;
                            string storageAreaName = await DB.SQLGetString(SQLdta, 3);

                            SdhProductModel product = SdhProduct.GetProduct(productID);
                            // Products that are not stock items are left out.
                            if (product.IsStockItem)
                            {
                                SdhProductModel smallerProduct = null;

                                //Get The small product details if there is one
                                if (product.SmallUnitsProductID > 0)
                                {
                                    smallerProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);
                                }

                                // A product qualifies when either it or its smaller-units product
                                // may be issued; for example a pack flagged NeverIssued still
                                // appears when its smaller product is not flagged, so that smaller
                                // units can be chosen.
                                if (!product.NeverIssued || (smallerProduct != null && !smallerProduct.NeverIssued))
                                {
                                    decimal balanceAvail = 0;
                                    decimal balanceFractionAvail = 0;
                                    // The balance is recomputed per product through
                                    // GetBalanceAvailable instead of being read from the query, so
                                    // amounts are in display units split into whole and smaller
                                    // parts. The product is kept only when one of the two is
                                    // positive.
                                    GetBalanceAvailable(product, storageAreaID, ref balanceAvail, ref balanceFractionAvail);
                                    if (balanceAvail > 0 || balanceFractionAvail > 0)
                                    {

                                        // With no smaller product the smaller fields default to ID
                                        // -1, empty measurement, sales quantity 0, measurement
                                        // type 0 and SmallerUnitNeverIssue true. Both ToIssue
                                        // amounts start at zero for the user to fill in.
                                        products.Add(new StockIssueProductDetails
                                        {
                                            ProductID = product.ProductID,
                                            ProductName = product.Name,
                                            ProductDescription = product.Description,
                                            SmallUnitsProductID = smallerProduct == null ? -1 : smallerProduct.ProductID,
                                            UnitsAvailable = balanceAvail,
                                            Measurement = SdhProduct.GetProductMeasurementString(product),
                                            UnitsToIssue = 0,
                                            SmallerUnitsAvailable = balanceFractionAvail,
                                            SmallerUnitsMeasurement = smallerProduct == null ? string.Empty : SdhProduct.GetProductMeasurementString(smallerProduct),
                                            SmallerUnitsToIssue = 0,
                                            NeverIssue = product.NeverIssued,
                                            SmallerUnitNeverIssue = smallerProduct == null ? true : smallerProduct.NeverIssued,
                                            IsBulkProduct = product.IsBulkProduct,
                                            SalesQuantity = product.SalesQuantity,
                                            MeasurementTypeID = (MeasurementTypes)product.MeasurementTypeID,
                                            SmallerSalesQuantity = smallerProduct == null ? 0 : smallerProduct.SalesQuantity,
                                            SmallerMeasurementTypeID = (MeasurementTypes)(smallerProduct == null ? 0 : smallerProduct.MeasurementTypeID),
                                            StorageAreaID = storageAreaID,
                                            StorageAreaName = storageAreaName,
                                            CategoryID=product.ProductTypeID,
                                            SubCategoryID=product.SubCategoryID
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any failure here is rethrown with this message and the original exception as the
                // inner exception.
                throw new Exception("Could not load Products for Stock Take Issue", Ex);
            }

            return products;
        }
        /// <summary>
        /// Gets summary of all stock issues based on criteria supplied 
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pStorageAreaID"></param>
        /// <param name="pIssueUserID"></param>
        /// <param name="pIssueReason"></param>
        /// <returns></returns>
        public static async Task<List<StockIssueSummary>> GetIssueStockSummary(DateTime pStartDate, DateTime pEndDate, int pStorageAreaID, int pIssueUserID, string pIssueReason)
        {
            List<StockIssueSummary> summaries = new List<StockIssueSummary>();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Rows are grouped on every selected column, so the product-level rows of one
                    // issue collapse into a single summary line; products and quantities are not
                    // returned.
                    string SQLCmd = "SELECT ISS.DateIssued, Issuer.FirstName, Issuer.LastName,ISS.UserIDIssued,Receiver.FirstName, Receiver.LastName,ISS.ReceivingUserID,ISS.Reason, SA.Name " +
                                                       "FROM SdlIssuedStock ISS WITH (NOLOCK)" +
                                                       "INNER JOIN SdUsers Receiver WITH (NOLOCK) ON Receiver.UserID = ISS.ReceivingUserID " +
                                                       "INNER JOIN SdUsers Issuer WITH (NOLOCK) ON Issuer.UserID = ISS.UserIDIssued " +
                                                       "INNER JOIN SdlStorageAreas SA WITH (NOLOCK) ON SA.AreaID = ISS.StorageAreaID ";

                    // Both ends of the range are inclusive, and the comparison is on the full date
                    // and time, so an end value at midnight leaves out issues made later that same
                    // day.
                    SQLCmd += "WHERE ISS.DateIssued >= @StartDate AND DateIssued <= @EndDate ";
                    // Each filter is added only when its argument is set: a positive storage area
                    // or issuing user ID, or a non-empty reason, which must match exactly.
                    if (pStorageAreaID > 0)
                    {
                        SQLCmd += " AND ISS.StorageAreaID = @StorageAreaID ";
                    }  
                    if (pIssueUserID > 0)
                    {
                        SQLCmd += " AND ISS.UserIDIssued = @IssueUserID ";
                    }
                    if (!string.IsNullOrEmpty(pIssueReason))
                    {
                        SQLCmd += " AND ISS.Reason = @IssueReason ";
                    }

                    SQLCmd += "GROUP BY ISS.DateIssued, ISS.Reason, SA.Name, Issuer.FirstName, Issuer.LastName,ISS.UserIDIssued,Receiver.LastName,Receiver.FirstName, ISS.ReceivingUserID;";

                    DB.CreateCommand(SQLCmd.ToString());
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    // All five parameters are bound even when their filter was not added; those
                    // the SQL does not reference have no effect.
                    DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
                    DB.AddParameter("@IssueUserID", DbType.Int32, pIssueUserID, ParameterDirection.Input);
                    DB.AddParameter("@IssueReason", DbType.String, pIssueReason ?? string.Empty, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            StockIssueSummary issueSummary = new StockIssueSummary();
                            DateTime issuedDate = await DB.SQLGetDateTime(SQLdta, 0);
                            issueSummary.IssuedDate = issuedDate;
                            string issuedByFirst = await DB.SQLGetString(SQLdta, 1);
                            string issuedByLast = await DB.SQLGetString(SQLdta, 2);
                            // Trim drops the joining space when a name part is empty, so an empty
                            // first name leaves just the last name.
                            issueSummary.IssuedBy = (issuedByFirst+" "+issuedByLast).Trim();

                            int issuedByID = await DB.SQLGetId(SQLdta, 3);
                            issueSummary.IssuedByID = issuedByID;

                            string receivedByFirst = await DB.SQLGetString(SQLdta, 4);
                            string receivedByLast = await DB.SQLGetString(SQLdta, 5);
                            issueSummary.ReceivedBy = (receivedByFirst + " " + receivedByLast).Trim();
                            int receivedByID = await DB.SQLGetId(SQLdta, 6);
                            issueSummary.ReceivedByID = receivedByID;
                            string ReasonText = await DB.SQLGetString(SQLdta, 7);
                            issueSummary.IssueReason =ReasonText;
                            string StorageAreaName= await DB.SQLGetString(SQLdta, 8);
                            issueSummary.StorageArea = StorageAreaName;
                            summaries.Add(issueSummary);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Failures are wrapped with the same message used when loading products to issue,
                // with the original as the inner exception.
                throw new Exception("Could not load Products for Stock Take Issue", Ex);
            }

            return summaries;
        }
        /// <summary>
        /// Validates Issue List. When an issue is triggered this is a the check to ensure product and quantities are all valid for a stock Issue
        /// It will separate items with and without sufficient stock
        /// </summary>
        /// <param name="pItems">List of Items to be validated</param>
        /// <returns>Structure describing the stock and no stock issue text and products</returns>
        public static StockIssueListData ValidateIssueProductsList(List<StockIssueValidate> pItems)
        {
            List<GroupIssueTextStruct> groupIssueItems = new List<GroupIssueTextStruct>();
            StringBuilder stockString = new StringBuilder();
            StringBuilder noStockString = new StringBuilder();

            List<IssueStockStruct> stockProdsToIssue = new List<IssueStockStruct>();
            List<IssueStockStruct> noStockToIssueProds = new List<IssueStockStruct>();

            foreach(StockIssueValidate I in pItems)
            {
                // Lines with nothing requested in either unit are dropped and appear in neither
                // output list nor either text.
                if (I.UnitsToIssue > 0 || I.SmallerUnitsToIssue > 0)
                {
                    decimal unitsToIssue = I.UnitsToIssue;
                    SdhProductModel product = SdhProduct.GetProduct(I.ProductID);

                    // Recipe products are skipped as well.
                    if (!product.IsRecipe)
                    {
                        SdhProductModel smallProduct = null;

                        // Smaller units are folded into the main amount only when the product has
                        // a smaller-units product, some were requested and the line is not tied to
                        // a recipe.
                        if (product.SmallUnitsProductID > 0 && I.SmallerUnitsToIssue > 0 && I.RecipeID <=0)
                        {
                            smallProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);

                            if (smallProduct != null)
                            {
                                decimal fracIssue = I.SmallerUnitsToIssue;

                                if (fracIssue > 0)
                                {
                                    // The conversion is small count × small SalesQuantity ÷ main
                                    // SalesQuantity: 6 small units of 25 against a main size of
                                    // 750 add 0.2, so 1 unit plus 6 small becomes 1.2. When the
                                    // main SalesQuantity is zero or less the divisor is 1000 for
                                    // type 1, 1000000 for type 2, and 1 otherwise.
                                    unitsToIssue += (Convert.ToDecimal(fracIssue) * smallProduct.SalesQuantity) / (product.SalesQuantity> 0? product.SalesQuantity:(product.MeasurementTypeID == 1 ? 1000 : product.MeasurementTypeID == 2 ? 1000000 : 1));
                                }
                            }
                        }

                        decimal smallUnitsIssued = 0;
                        // doStockProductFractionUnits receives a copy, so unitsToIssue keeps the
                        // combined total used for the issue lists; the adjusted doingUnits and
                        // smallProduct are stored only on the text item.
                        decimal doingUnits = unitsToIssue;
                        SdhProduct.doStockProductFractionUnits(product, ref doingUnits, ref smallUnitsIssued, ref smallProduct);
                        
                        GroupIssueTextStruct groupIssueItem = new GroupIssueTextStruct();

                        // A line goes to the no-stock list when its requested whole units exceed
                        // UnitsAvailable, and to the stock list otherwise. Both receive the
                        // combined amount converted by getIssueStockDetails, with the input
                        // RecipeID replacing its default of -1.
                        if (I.UnitsAvailable < I.UnitsToIssue)
                        {
                            IssueStockStruct issueStock = getIssueStockDetails(product, unitsToIssue, I.StorageAreaID);
                            issueStock.RecipeID = I.RecipeID;
                            noStockToIssueProds.Add(issueStock);
                            groupIssueItem.NoStock = true;
                        }
                        else
                        {
                            IssueStockStruct issueStock = getIssueStockDetails(product, unitsToIssue, I.StorageAreaID);
                            issueStock.RecipeID = I.RecipeID;
                            stockProdsToIssue.Add(issueStock);
                            groupIssueItem.NoStock = false;
                         }
                        // StockAmount is the value getGroupedIssueString adds up per product.
                        groupIssueItem.StockAmount = unitsToIssue;
                        groupIssueItem.ProductID = I.ProductID;
                        groupIssueItem.Quantity = doingUnits;
                        groupIssueItem.Product = product;
                        groupIssueItem.SmallProduct = smallProduct;
                        groupIssueItems.Add(groupIssueItem);
                    }
                }
            }

            // The text is built once all lines are known, so several lines for the same product
            // merge into one entry.
            getGroupedIssueString(groupIssueItems, ref noStockString, ref stockString);

            StockIssueListData issueList = new StockIssueListData();
            issueList.Stock = stockProdsToIssue;
            issueList.NoStock = noStockToIssueProds;
            issueList.NoStockMessage = noStockString.ToString();
            issueList.StockMessage = stockString.ToString();

            return issueList;
        }
        /// <summary>
        /// Get a display message describing the products being issued string for a Confirm Issue window
        /// </summary>
        /// <param name="pGroupIssueItems">List of items being issued</param>
        /// <param name="pNoStockIssueString">No Stock text, passed by reference</param>
        /// <param name="pIssueProductString">Stock text, passed by reference</param>
        private static void getGroupedIssueString(List<GroupIssueTextStruct> pGroupIssueItems, ref StringBuilder pNoStockIssueString, ref StringBuilder pIssueProductString)
        {
            if (pGroupIssueItems.Count > 0)
            {
                StringBuilder textString = new StringBuilder();
                // Sorting by product ID puts lines of the same product next to each other, so a
                // group ends wherever the ID changes.
                List<GroupIssueTextStruct> groupItems = pGroupIssueItems.OrderBy(G => G.ProductID).ToList();

                try
                {
                    decimal workingStockAmount = 0;

                    bool addProduct = false;
                    for (int index = 0; index < groupItems.Count; index++)
                    {
                        textString = new StringBuilder();
                        decimal groupAmount = groupItems[index].StockAmount;
                        addProduct = false;

                        // If it is the last element in the loop and either (a) it is the only product or (b) it is a different product to the previous products then append!
                        if (index == groupItems.Count - 1 && !(index == 0 && groupItems.Count == 1) && groupItems[index].ProductID != groupItems[index - 1].ProductID)
                        {
                            // The last element differs from the one before it, so it forms a group
                            // of its own and its amount is used as is.
                            workingStockAmount = groupItems[index].StockAmount;
                            addProduct = true;
                        }
                        else if (index == groupItems.Count - 1)
                        {
                            // Reached for the last element when it shares its product with the
                            // previous one or is the only item; the whole group is summed, so a
                            // single item of 2 gives 2.
                            workingStockAmount = groupItems.
                                 Where(G => G.ProductID == groupItems[index].ProductID).
                                 Sum(G => G.StockAmount);
                            addProduct = true;
                        }

                        if (addProduct)
                        {
                            textString.Append(getAppendIssueString(groupItems[index], workingStockAmount));
                        }

                        // A change of ID closes the previous group and writes its summed amount.
                        // With IDs 5, 5, 8 and amounts 1, 2, 4, indexes 0 and 1 write nothing; at
                        // index 2 the line for 8 with 4 is written first, then the line for 5 with
                        // 3.
                        if (index > 0)
                        {
                            if (groupItems[index].ProductID != groupItems[index - 1].ProductID)
                            {
                                workingStockAmount = groupItems.
                                     Where(G => G.ProductID == groupItems[index - 1].ProductID).
                                     Sum(G => G.StockAmount);
                                addProduct = true;

                                textString.Append(getAppendIssueString(groupItems[index - 1], workingStockAmount));
                            }
                        }

                        if (addProduct)
                        {
                            // referenceElement picks the item whose NoStock flag decides which
                            // text receives this step's lines: the only item, the last item at the
                            // final index, or otherwise the previous item whose group has just
                            // closed.
                            int referenceElement = 0;
                            if (index == 0 && groupItems.Count == 1)
                            {
                                referenceElement = 0;
                            }
                            else if (index == groupItems.Count - 1)
                            {
                                referenceElement = index;
                            }
                            else
                            {
                                referenceElement = index - 1;
                            }
                            string productName = groupItems[referenceElement].Product.Name;

                            if (groupItems[referenceElement].NoStock)
                            {
                                // Both builders are passed by reference and are appended to, not
                                // replaced.
                                pNoStockIssueString.Append(textString);
                            }
                            else
                            {
                                pIssueProductString.Append(textString);
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // Any failure while building the texts is rethrown with this message, keeping
                    // the original as the inner exception.
                    throw new Exception("Could not get issue stock strings", Ex);
                }
            }
        }

        private static StringBuilder getAppendIssueString(GroupIssueTextStruct pItem, decimal pGroupStockAmount)
        {
            StringBuilder issueString = new StringBuilder();

            // Each line starts with a newline, and the amount shows up to four decimals without
            // trailing zeros: 1.23456 prints "1.2346" and 2 prints "2". A bulk product with
            // another measurement type adds nothing.
            if (pItem.Product.IsBulkProduct)
            {
                if (pItem.Product.MeasurementTypeID == (int)MeasurementTypes.Litres)
                {
                    issueString.Append("\n" + pItem.Product.Name + " (" + pGroupStockAmount.ToString("0.####") + " Litre)");
                }
                else if (pItem.Product.MeasurementTypeID == (int)MeasurementTypes.Kilograms)
                {
                    issueString.Append("\n" + pItem.Product.Name + " (" + pGroupStockAmount.ToString("0.####") + " KG)");
                }
            }
            else
            {
                issueString.Append("\n" + pItem.Product.Name + " (" + pGroupStockAmount.ToString("0.####") + " units)");
            }

            return issueString;
        }

        /// <summary>
        /// Creates an object with product to be issued details
        /// </summary>
        /// <param name="product">Product to be issued</param>
        /// <param name="unitsToIssue">Amount to add the issue grid</param>
        /// <returns></returns>
        private static IssueStockStruct getIssueStockDetails(SdhProductModel product, decimal unitsToIssue, int pStorageAreaID)
        {
            IssueStockStruct issueStock = new IssueStockStruct();

            // RecipeID defaults to -1; ValidateIssueProductsList overwrites it with the input
            // line's value.
            issueStock.RecipeID = -1;
            if (product.IsBulkProduct)
            {
                // Bulk amounts are scaled into the small unit that StockIssue later divides back:
                // 2.5 litres becomes 2500 tagged "ML", and kilograms are multiplied by 1000000 and
                // tagged "KG". Bulk products of other types keep their amount and get no
                // Measurement.
                if (product.MeasurementTypeID == (int)MeasurementTypes.Litres)
                {
                    unitsToIssue *= 1000;
                    issueStock.Measurement = "ML";
                }
                else if (product.MeasurementTypeID == (int)MeasurementTypes.Kilograms)
                {
                    unitsToIssue *= 1000000;
                    issueStock.Measurement = "KG";
                }
            }
            else
            {
                bool foundMeasurement = false;
                // Non-bulk amounts keep their count, and Measurement names the pack size: the
                // first cached volume whose AmountInML equals SalesQuantity, or else
                // "<SalesQuantity> ml", for example "330 ml".
                if ((MeasurementTypes)product.MeasurementTypeID == MeasurementTypes.Litres)
                {
                    foreach (SdlProductVolumeModel volume in SdlCache.ProductVolumes)
                    {
                        if (product.SalesQuantity == volume.AmountInML)
                        {
                            issueStock.Measurement = volume.Name;
                            foundMeasurement = true;
                            break;
                        }
                    }

                    if (!foundMeasurement)
                    {
                        issueStock.Measurement = product.SalesQuantity + " ml";
                    }
                }
                else if ((MeasurementTypes)product.MeasurementTypeID == MeasurementTypes.Kilograms)
                {
                    // Weights are matched on AmountInMG; the fallback divides by 1000, so a
                    // SalesQuantity of 250000 gives "250 gram".
                    foreach (SdlProductWeightModel weight in SdlCache.ProductWeights)
                    {
                        if (product.SalesQuantity == weight.AmountInMG)
                        {
                            issueStock.Measurement = weight.Name;
                            foundMeasurement = true;
                            break;
                        }
                    }

                    if (!foundMeasurement)
                    {
                        issueStock.Measurement = (product.SalesQuantity / 1000) + " gram";
                    }
                }
                else
                {
                    // Any other measurement type is labelled "Units".
                    issueStock.Measurement = "Units";
                }
            }

            issueStock.ProductID = product.ProductID;
            issueStock.Quantity = unitsToIssue;
            issueStock.StorageAreaID = pStorageAreaID;
            return issueStock;
        }
        /// <summary>
        /// Create a log of stock issue.  Outlets Stock Issue [User and Reason Given]. The following products were excluded from the issue due to insufficient stock...[SMALLER STRING IF THERE WAS A PROBLEM]
        /// </summary>
        /// <param name="pUserID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pReason"></param>
        /// <param name="pNoStockToIssueProds"></param>
        public static async Task<bool> CreateIssueStockActivityLog(int pUserID, int pActiveUserID, string pReason, List<IssueStockStruct> pNoStockToIssueProds)
        {
            string toUser = SdlUser.GetUserFirstLastName(pUserID);
            // The message opens with the receiving user's name and the reason in quotes; a null
            // reason leaves the quotes empty.
            StringBuilder noProductsString = new StringBuilder("User issued stock to ").Append(toUser).Append(", Reason: '").Append(pReason).Append("'");

            // The exclusion list is added only for a non-null, non-empty list.
            if (pNoStockToIssueProds != null && pNoStockToIssueProds.Count > 0)
            {
                noProductsString.AppendLine().Append("The following products were excluded from the issue due to insufficient stock:").AppendLine();
                foreach (IssueStockStruct I in pNoStockToIssueProds)
                {
                    noProductsString.Append(SdhProduct.GetProductName(I.ProductID));
                    // A comma follows each name unless that entry's product ID equals the product
                    // ID of the list's last entry.
                    if (pNoStockToIssueProds[pNoStockToIssueProds.Count - 1].ProductID != I.ProductID)
                    {
                        noProductsString.Append(", ");
                    }
                }
            }
            // The entry is logged under the StockIssue category for the active user. True is
            // returned whenever AddActivity completes; its exceptions propagate.
            await SdlActivityLog.AddActivity(noProductsString.ToString(), ActivityCategory.StockIssue,-1,pActiveUserID);

            return true;
        }
        /// <summary>
        /// A centralized method to work out Balance and Fraction Available for any product that is Measurable or Bulk.
        /// </summary>
        /// <param name="pProduct">The SdhProductModel product to check</param>
        /// <param name="pStorageAreaID">The storage area ID to check the balance</param>
        /// <param name="pBalance">Pass a referenced variable in as a place to save the result Units balance</param>
        /// <param name="pSmallFractionAvail">Pass a referenced variable in as a placeto save the result Fraction balance</param>
        public static void GetBalanceAvailable(SdhProductModel pProduct, int pStorageAreaID, ref decimal pBalance, ref decimal pSmallFractionAvail)
        {
            // Outputs are reset first, so a zero or negative balance leaves both at zero.
            pBalance = 0;
            pSmallFractionAvail = 0;
            SdhProductModel smallerProduct = null;
            // .Result blocks this thread until the asynchronous balance lookup finishes.
            decimal availBalance = SdhProduct.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID).Result;
            decimal fractionAvail = 0;

            if (availBalance > 0)
            {
                // Bulk balances are held in small units and converted back: 2500 becomes 2.5
                // litres, 3000000 becomes 3 kilograms.
                if (pProduct.IsBulkProduct)
                {
                    if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Litres)
                    {
                        availBalance /= 1000;
                    }
                    else if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Kilograms)
                    {
                        availBalance /= 1000000;
                    }
                }
                else if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Kilograms || pProduct.MeasurementTypeID == (int)MeasurementTypes.Litres)
                {
                    // Measured non-bulk balances are divided by pack size, so 2250 with
                    // SalesQuantity 750 gives 3; a SalesQuantity of zero or less divides by 1.
                    availBalance /= (pProduct.SalesQuantity > 0 ? pProduct.SalesQuantity : 1);
                }
                
                // Whatever doStockProductFractionUnits leaves in availBalance and fractionAvail
                // becomes the two outputs; the smaller product it returns is not passed back.
                SdhProduct.doStockProductFractionUnits(pProduct, ref availBalance, ref fractionAvail, ref smallerProduct);

                pBalance = availBalance;
                pSmallFractionAvail = fractionAvail;
            }
        }
    }
}
