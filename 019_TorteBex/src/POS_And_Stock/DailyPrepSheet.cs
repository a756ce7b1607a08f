/*
 * Builds the Daily Prep Sheet as an Excel sheet. For every active storage area it lists the stock,
 * small and recipe products sold through POS tabs or mini-bar product types in a date range, with
 * amount, quantity sold, stock on hand, re-order level and a re-order flag. DailyPrepSheetReport
 * writes the header, loads all recipe ingredient totals with one SQL batch, then queries each
 * area's sales and passes every product to insertValues. Recipe products are followed by
 * addRecipeRows, which walks the preloaded ingredient tree by node path and groups the nested
 * rows. The mRow cursor, the ingredient dictionary and the balance cache are instance state, so
 * calls on one instance must not overlap.
 */
using System;
using ClosedXML.Excel;
using TorteBex.ReportConverter;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Data;

namespace TorteBex.POS_And_Stock
{
    public class DailyPrepSheet
    {
        /// <summary>
        /// Summed sales of one ingredient under one recipe path in one storage area, as read back
        /// from the recipe ingredient totals query.
        /// </summary>
        private class RecipeIngredientSale
        {
            public int ProductID { get; set; }
            /// <summary>
            /// Quantity in stock units: the recipe line quantity converted by toStockUnitsSql,
            /// multiplied by how many of the parent recipe were sold.
            /// </summary>
            public decimal QuantitySold { get; set; }
            /// <summary>
            /// Part of QuantitySold that comes from POS-tab sales whose StockUpdated flag is still
            /// false; sales without a POS tab add zero here.
            /// </summary>
            public decimal UnprocessedQuantity { get; set; }
        }

        /// <summary>
        /// Caps the SQL expansion loop at depth ten, and so also caps the deepest path that
        /// addRecipeRows can find; it is also passed as the width of the two stock columns.
        /// </summary>
        private const int mMaxRecipeNestingDepth = 10;
        /// <summary>
        /// Must stay equal to the '/' literal the SQL uses when it extends NodePath, or dictionary
        /// lookups for nested recipes will miss.
        /// </summary>
        private const string mRecipePathSeparator = "/";
        /// <summary>
        /// Width of the NodePath VARCHAR columns; each level adds '/' and one product ID, so ten
        /// levels of int IDs stay far below 400 characters.
        /// </summary>
        private const int mMaxNodePathLength = 400;
        private ClosedXML mExcelView;
        /// <summary>
        /// Current sheet row: the header is row 1 and the body starts at row 3. insertValues
        /// returns the next free row, and callers store it back here.
        /// </summary>
        private int mRow;
        private int mCol;
        /// <summary>
        /// Keyed by (storage area ID, node path). The path is the root recipe ID followed by '/'
        /// and each nested recipe ID, e.g. "15/42" for recipe 42 inside recipe 15. Each list keeps
        /// the query's sort order.
        /// </summary>
        private Dictionary<Tuple<int, string>, List<RecipeIngredientSale>> mRecipeIngredientSales;
        /// <summary>
        /// Balances for all products and areas, loaded on first use by getBalanceInStorageArea and
        /// kept for the life of the instance.
        /// </summary>
        private Dictionary<(int productID, int storageAreaID), decimal> mBalancesByProductAndArea;

        /// <summary>
        /// Both dates are inclusive bounds (DateEffective &gt;= start and &lt;= end) in every query
        /// this report runs.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> DailyPrepSheetReport(DateTime pStartDate, DateTime pEndDate)
        {
            //Report Description
            List<string> description = new List<string>();

            //Report Header Name
            string header = "Daily Prep Sheet";

            //Set Report Description
            description.Add("This report displays a list of all stock products sold either via the POS system or mini bar in each storage area to determine which products need to be replaced and where.");
            description.Add("Products that have reached their re-order levels will be indicated on the report.");
            description.Add("The following is displayed: Quantities sold and the remaining stock on hand in the specific storage area.");

            //ClosedXML
            mExcelView = new ClosedXML("Daily Prep Sheet");
            mRow = 1;
            mCol = 1;

            //ADD COLUMN HEADERS
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");
            mCol += 1;

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Transactions Amount");
            mCol += 1;

            mExcelView.setColWidth(mCol, 9);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Qty Sold");
            mCol += 1;

            mExcelView.setColWidth(mCol, 9);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "");
            ++mCol;

            mExcelView.setColWidth(mCol, mMaxRecipeNestingDepth);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Stock on Hand");
            mCol += 1;

            mExcelView.setColWidth(mCol, 9);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "");
            ++mCol;

            mExcelView.setColWidth(mCol, mMaxRecipeNestingDepth);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Re-Order Level");
            mCol += 1;

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Comment");

            //ADD NEW LINE
            ++mRow;
            // Two increments leave row 2 blank, so the first storage area title lands on row 3.
            ++mRow;
            mCol = 1;

            // Load recipe ingredient sales in a single query, grouped by storage area
            mRecipeIngredientSales = await getRecipeIngredientSales(pStartDate, pEndDate);

            //REPORT BODY
            foreach (StorageAreaModel SA in GarletorCache.StorageAreas)
            {
                // Inactive areas get no title and no rows; areas are written in the order
                // GarletorCache returns them.
                if (SA.IsActive)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.LightGray);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol, SA.Name);
                    ++mRow;
                    mCol = 1;

                    // One row per product sold in this area: ProductID, total Amount, summed
                    // Quantity, and a correlated subquery that sums only the POS-tab quantities
                    // not yet stock-updated. Stock, small and recipe products count. A sale needs
                    // a POS tab or a product type marked mini bar, must not be cancelled, and must
                    // fall in the date range.
                    string pSQLText = "SELECT SdTransactions.ProductID,SUM(Amount) AS TotalAmount,"
                    + "SUM(Quantity) AS QuantitySold,"
                    + "(SELECT SUM(Quantity) FROM SdTransactions T WITH (NOLOCK) "
                    + "INNER JOIN GarletorProducts WITH (NOLOCK) ON T.ProductID=GarletorProducts.ProductID "
                    + "WHERE PosTabId IS NOT NULL AND T.StorageAreaID=@StorageAreaID AND (StockItem = " + DatabaseHandler.SQLBoolean(true) + " OR IsSmallProduct = " + DatabaseHandler.SQLBoolean(true) + " OR IsRecipe=" + DatabaseHandler.SQLBoolean(true) + ") AND T.Cancel_TransactionID IS NULL "
                    + "AND T.DateEffective>=@StartDate AND T.DateEffective<=@EndDate  AND T.ProductID=SdTransactions.ProductID "
                    + "AND T.StockUpdated=" + DatabaseHandler.SQLBoolean(false) + ") AS UnProcessesQuantity "
                    + "FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID=GarletorProducts.ProductID "
                    + "WHERE StorageAreaID=@StorageAreaID AND (StockItem = " + DatabaseHandler.SQLBoolean(true) + " OR IsSmallProduct = " + DatabaseHandler.SQLBoolean(true) + " OR IsRecipe = " + DatabaseHandler.SQLBoolean(true) + ") AND (PosTabID IS NOT NULL "
                    + "OR (SELECT IsMiniBar FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeID=SdTransactions.CategoryID) = " + DatabaseHandler.SQLBoolean(true) + ") AND Cancel_TransactionID IS NULL AND SdTransactions.DateEffective>=@StartDate "
                    + "AND SdTransactions.DateEffective<=@EndDate GROUP BY SdTransactions.ProductID OPTION (RECOMPILE)";
                    List<DBParam> pSQLParams = new List<DBParam>();

                    var DBParm = new DBParam();
                    DBParm.Name = "@StartDate";
                    DBParm.DBType = DbType.DateTime;
                    DBParm.Value = pStartDate;
                    pSQLParams.Add(DBParm);

                    DBParm = new DBParam();
                    DBParm.Name = "@EndDate";
                    DBParm.DBType = DbType.DateTime;
                    DBParm.Value = pEndDate;
                    pSQLParams.Add(DBParm);

                    pSQLParams.Add(new DBParam()
                    {
                        Name = "@StorageAreaID",
                        DBType = DbType.Int32,
                        Value = DBUtils.SQLSetIdParm(SA.AreaID)
                    });

                    var d = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(pSQLText, pSQLParams));
                    // Remembered so that insertValues sets the currency format on column 2 once
                    // per area, when the last top-level row is written; it is null when the area
                    // had no sales.
                    var lastAreaRow = d.Rows.Count > 0 ? d.Rows[d.Rows.Count - 1] : null;

                    foreach (DataRow row in d.Rows)
                    {
                        var isLastRowInArea = row == lastAreaRow;
                        var product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(row[0]));
                        SdhProductModel packProdParent = null;

                        int pProdId = product.ProductID;
                        decimal qtySoldsty = Convert.ToInt32(row[2]); // Quantity sold
                        decimal unProcessed = DBUtils.SQLObjectGetDecimal(row[3]);

                        // A small product's stock is held under its master product, so pProdId
                        // switches to the master for the balance lookup while the row still shows
                        // the small product. If the master is missing, the small product's own ID
                        // is used.
                        if (product.IsSmallProduct && product.MasterProductID > 0)
                        {
                            packProdParent = SdhProduct.GetProduct(product.MasterProductID);

                            if (packProdParent != null)
                            {
                                pProdId = packProdParent.ProductID;
                            }
                        }

                        // The recipe row is written first, so the ingredient rows that
                        // addRecipeRows writes directly beneath it can be grouped under it.
                        if (product.IsRecipe)
                        {
                            mRow = await insertValues(mRow, row, product, qtySoldsty, unProcessed, pProdId, SA.AreaID, isLastRowInArea);
                            // The root path is the recipe ID written in invariant culture,
                            // matching the SQL CAST of RootRecipeID to text.
                            await addRecipeRows(SA.AreaID, product.ProductID.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            mRow = await insertValues(mRow, row, product, qtySoldsty, unProcessed, pProdId, SA.AreaID, isLastRowInArea);
                        }
                    }

                    // A blank row separates storage areas.
                    ++mRow;
                }
            }

            // The header text and the description go to the converter together with the sheet and
            // the date range.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes the ingredient rows under the recipe at pNodePath in area pSAID, depth first.
        /// Each ingredient row is followed at once by that ingredient's own ingredients when it is
        /// a recipe, and each level's rows are wrapped in an outline group. Recursion ends where
        /// the dictionary has no entry for a path.
        /// </summary>
        private async Task addRecipeRows(int pSAID, string pNodePath)
        {
            // No entry means no ingredient lines were recorded for this recipe in this area, so
            // nothing is written and no group is made.
            if (!mRecipeIngredientSales.TryGetValue(Tuple.Create(pSAID, pNodePath), out var lChildren))
            {
                return;
            }

            var groupStart = mRow;

            foreach (var child in lChildren)
            {
                // Ingredients that SdhProduct does not return are skipped without a row.
                var recProd = SdhProduct.GetProduct(child.ProductID);

                if (recProd == null)
                {
                    continue;
                }

                int pProdId = recProd.ProductID;

                // Same master-product mapping as for top-level rows.
                if (recProd.IsSmallProduct && recProd.MasterProductID > 0)
                {
                    var packProdParent = SdhProduct.GetProduct(recProd.MasterProductID);

                    if (packProdParent != null)
                    {
                        pProdId = packProdParent.ProductID;
                    }
                }

                // A null DataRow makes insertValues indent the name by three spaces and leave the
                // amount cell empty; the quantities come from the preloaded totals.
                mRow = await insertValues(mRow, null, recProd, child.QuantitySold, child.UnprocessedQuantity, pProdId, pSAID, false);

                if (recProd.IsRecipe)
                {
                    // The path extension mirrors the SQL: parent path + '/' + ingredient ID, so
                    // "15" becomes "15/42".
                    await addRecipeRows(pSAID, pNodePath + mRecipePathSeparator + recProd.ProductID.ToString(CultureInfo.InvariantCulture));
                }
            }

            // The group spans from the first ingredient row to the last row written, nested recipe
            // rows included, so nested groups sit inside this one.
            if (mRow > groupStart)
            {
                mExcelView.group(groupStart, mRow - 1);
            }
        }

        /// <summary>
        /// Runs one SQL batch that expands every recipe sale in the date range into per-ingredient
        /// totals, and returns them keyed by storage area and node path. The three SQL parts read
        /// each other's temp tables, so they must run in this order; the temp tables are dropped at
        /// the end of the same batch.
        /// </summary>
        private async Task<Dictionary<Tuple<int, string>, List<RecipeIngredientSale>>> getRecipeIngredientSales(DateTime pStartDate, DateTime pEndDate)
        {
            var pSQLText = "SET NOCOUNT ON;"
                + getRecipeSalesSql()
                + getRecipeIngredientLinesSql()
                + getRecipeIngredientTotalsSql()
                + " DROP TABLE #IngredientLines; DROP TABLE #RecipeNodes; DROP TABLE #SaleBreakdown; DROP TABLE #RecipeSales;";

            List<DBParam> pSQLParams = new List<DBParam>
            {
                new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate },
                new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate }
            };

            // The totals SELECT is the only statement in the batch that returns rows, and SET
            // NOCOUNT ON keeps the row-count messages of the temp-table statements out of the
            // output.
            var data = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(pSQLText, pSQLParams));

            var lresult = new Dictionary<Tuple<int, string>, List<RecipeIngredientSale>>();

            foreach (DataRow row in data.Rows)
            {
                // Columns: 0 storage area, 1 node path, 2 ingredient ID, 3 quantity, 4 unprocessed
                // quantity.
                var key = Tuple.Create(DBUtils.SQLObjectGetId(row[0]), Convert.ToString(row[1], CultureInfo.InvariantCulture));

                // Rows arrive sorted by area and path. Each list keeps that order, which becomes
                // the row order under the recipe.
                if (!lresult.TryGetValue(key, out var ingredientSales))
                {
                    ingredientSales = new List<RecipeIngredientSale>();
                    lresult.Add(key, ingredientSales);
                }

                ingredientSales.Add(new RecipeIngredientSale
                {
                    ProductID = DBUtils.SQLObjectGetId(row[2]),
                    QuantitySold = DBUtils.SQLObjectGetDecimal(row[3]),
                    UnprocessedQuantity = DBUtils.SQLObjectGetDecimal(row[4])
                });
            }

            return lresult;
        }

        /// <summary>
        /// Builds #RecipeSales, with one row per recipe sale (POS tab or mini-bar type, not
        /// cancelled, in range), and #SaleBreakdown, with the recorded per-ingredient quantities of
        /// those sales.
        /// </summary>
        private string getRecipeSalesSql()
        {
            // UnprocessedQuantity equals Quantity only for POS-tab sales not yet stock-updated,
            // and is 0 otherwise. RecipeExclusions has its spaces removed and is wrapped in
            // commas, so "5, 12" becomes ",5,12,", and a LIKE on ',12,' matches whole IDs only,
            // never 112. DISTINCT drops duplicate breakdown rows, and the index serves the lookups
            // by transaction and recipe in the expansion loop.
            return " SELECT SdTransactions.TransactionID,SdTransactions.StorageAreaID,SdTransactions.ProductID AS RootRecipeID,"
            + "CAST(SdTransactions.Quantity AS DECIMAL(28,10)) AS Quantity,CAST(CASE WHEN SdTransactions.PosTabID IS NOT NULL AND SdTransactions.StockUpdated = " + DatabaseHandler.SQLBoolean(false) + " THEN SdTransactions.Quantity ELSE 0 "
            + "END AS DECIMAL(28,10)) AS UnprocessedQuantity,SdTransactions.DateCreated,',' + REPLACE(ISNULL(SdTransactions.RecipeExclusions, ''), ' ', '') + ',' AS RecipeExclusions INTO #RecipeSales FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID "
            + "WHERE GarletorProducts.IsRecipe = " + DatabaseHandler.SQLBoolean(true) + " AND (SdTransactions.PosTabID IS NOT NULL OR (SELECT IsMiniBar FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeID = SdTransactions.CategoryID) = " + DatabaseHandler.SQLBoolean(true) + ") "
            + "AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate; "
            + "SELECT DISTINCT TRP.TransactionID, TRP.RecipeID, TRP.ProductID, TRP.QuantitySold INTO #SaleBreakdown FROM SxTransactionRecipeProducts TRP WITH (NOLOCK) "
            + "INNER JOIN #RecipeSales ON #RecipeSales.TransactionID = TRP.TransactionID; CREATE INDEX IX_SaleBreakdown ON #SaleBreakdown (TransactionID, RecipeID);";

        }

        /// <summary>
        /// Expands recipe sales level by level. #RecipeNodes starts with one node per sale at depth
        /// 1, with its path set to the recipe ID. Each pass turns the nodes at the current depth
        /// into #IngredientLines, then adds every ingredient that is itself a recipe as a node one
        /// level deeper, carrying the line's quantities and the extended path. The loop stops when
        /// a depth has no nodes or after depth ten, which also ends recipes that contain each
        /// other. Exclusions are always read from the root sale.
        /// </summary>
        private string getRecipeIngredientLinesSql()
        {
            // Converts the per-unit recipe quantity to stock units, using the alias P for the
            // ingredient product that each query below joins.
            var normalizedStockQuantitySql = this.toStockUnitsSql("RPQ.Quantity", "P");

            // For each node, the recipe version is the latest AppliedDate not after the sale's
            // DateCreated; if there is none, the earliest version is used when the sale has a
            // breakdown and the latest otherwise. Breakdown lines use the recorded QuantitySold,
            // unless the converted recipe quantity rounds to it at two places, e.g. 0.3333333 for
            // a recorded 0.33, in which case the unrounded value is used. Version ingredients
            // missing from the breakdown are added with zero quantities. Without a breakdown, the
            // version's lines are used, zeroed when excluded; all quantities are multiplied by the
            // node's.
            return " CREATE TABLE #RecipeNodes (TransactionID INT, StorageAreaID INT, NodePath VARCHAR("
            + mMaxNodePathLength + "), RecipeID INT, Quantity DECIMAL(28,10), UnprocessedQuantity DECIMAL(28,10), DateCreated DATETIME, HasBreakdown BIT, VersionDate DATETIME, Depth INT); "
            + "CREATE TABLE #IngredientLines (TransactionID INT, StorageAreaID INT, NodePath VARCHAR(" + mMaxNodePathLength + "), RecipeID INT, ProductID INT, Quantity DECIMAL(28,10), UnprocessedQuantity DECIMAL(28,10), DateCreated DATETIME, Depth INT); "
            + "INSERT INTO #RecipeNodes (TransactionID, StorageAreaID, NodePath, RecipeID, Quantity, UnprocessedQuantity, DateCreated, Depth) SELECT TransactionID, StorageAreaID, CAST(RootRecipeID AS VARCHAR(" + mMaxNodePathLength + ")), RootRecipeID, Quantity, UnprocessedQuantity, DateCreated, 1 FROM #RecipeSales; "
            + "DECLARE @Depth INT = 1; WHILE @Depth <= " + mMaxRecipeNestingDepth + " AND EXISTS (SELECT 1 FROM #RecipeNodes WHERE Depth = @Depth) BEGIN "
            + "UPDATE N SET HasBreakdown = CASE WHEN EXISTS (SELECT 1 FROM #SaleBreakdown B WHERE B.TransactionID = N.TransactionID AND B.RecipeID = N.RecipeID) THEN " + DatabaseHandler.SQLBoolean(true) + " ELSE " + DatabaseHandler.SQLBoolean(false) + " END FROM #RecipeNodes N WHERE N.Depth = @Depth; "
            + "UPDATE N SET VersionDate = ISNULL( "
            + "(SELECT MAX(RPQ.AppliedDate) FROM GarletorRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.RecipeID = N.RecipeID AND RPQ.AppliedDate <= N.DateCreated), "
            + "CASE WHEN N.HasBreakdown = " + DatabaseHandler.SQLBoolean(true) + " THEN (SELECT MIN(RPQ.AppliedDate) FROM GarletorRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.RecipeID = N.RecipeID) ELSE (SELECT MAX(RPQ.AppliedDate) FROM GarletorRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.RecipeID = N.RecipeID) END) "
            + "FROM #RecipeNodes N WHERE N.Depth = @Depth; "
            + "INSERT INTO #IngredientLines (TransactionID, StorageAreaID, NodePath, RecipeID, ProductID, Quantity, UnprocessedQuantity, DateCreated, Depth) "
            + "SELECT N.TransactionID, N.StorageAreaID, N.NodePath, N.RecipeID, B.ProductID,"
            + "CASE WHEN V.UnitQuantity IS NOT NULL AND ROUND(V.UnitQuantity, 2) = B.QuantitySold THEN V.UnitQuantity ELSE B.QuantitySold END * N.Quantity,"
            + "CASE WHEN V.UnitQuantity IS NOT NULL AND ROUND(V.UnitQuantity, 2) = B.QuantitySold THEN V.UnitQuantity ELSE B.QuantitySold END * N.UnprocessedQuantity,"
            + "N.DateCreated, N.Depth "
            + "FROM #RecipeNodes N "
            + "INNER JOIN #SaleBreakdown B ON B.TransactionID = N.TransactionID AND B.RecipeID = N.RecipeID "
            + "OUTER APPLY (SELECT TOP 1 " + normalizedStockQuantitySql + " AS UnitQuantity FROM GarletorRecipeProductsQty RPQ WITH (NOLOCK) INNER JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = RPQ.ProductID WHERE RPQ.RecipeID = N.RecipeID AND RPQ.ProductID = B.ProductID AND RPQ.AppliedDate = N.VersionDate) V "
            + "WHERE N.Depth = @Depth UNION ALL SELECT N.TransactionID, N.StorageAreaID, N.NodePath, N.RecipeID, RPQ.ProductID, 0, 0, N.DateCreated, N.Depth "
            + "FROM #RecipeNodes N INNER JOIN GarletorRecipeProductsQty RPQ WITH (NOLOCK) ON RPQ.RecipeID = N.RecipeID AND RPQ.AppliedDate = N.VersionDate "
            + "WHERE N.Depth = @Depth AND N.HasBreakdown = " + DatabaseHandler.SQLBoolean(true) + " AND NOT EXISTS (SELECT 1 FROM #SaleBreakdown B WHERE B.TransactionID = N.TransactionID AND B.RecipeID = N.RecipeID AND B.ProductID = RPQ.ProductID) "
            + "UNION ALL SELECT N.TransactionID, N.StorageAreaID, N.NodePath, N.RecipeID, RPQ.ProductID,"
            + "CASE WHEN S.RecipeExclusions LIKE '%,' + CAST(RPQ.ProductID AS VARCHAR(20)) + ',%' THEN 0 ELSE " + normalizedStockQuantitySql + " END * N.Quantity,"
            + "CASE WHEN S.RecipeExclusions LIKE '%,' + CAST(RPQ.ProductID AS VARCHAR(20)) + ',%' THEN 0 ELSE " + normalizedStockQuantitySql + " END * N.UnprocessedQuantity,"
            + "N.DateCreated, N.Depth FROM #RecipeNodes N INNER JOIN #RecipeSales S ON S.TransactionID = N.TransactionID INNER JOIN GarletorRecipeProductsQty RPQ WITH (NOLOCK) ON RPQ.RecipeID = N.RecipeID AND RPQ.AppliedDate = N.VersionDate INNER JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = RPQ.ProductID WHERE N.Depth = @Depth AND N.HasBreakdown = " + DatabaseHandler.SQLBoolean(false) + "; "
            + "INSERT INTO #RecipeNodes (TransactionID, StorageAreaID, NodePath, RecipeID, Quantity, UnprocessedQuantity, DateCreated, Depth) SELECT L.TransactionID, L.StorageAreaID, L.NodePath + '/' + CAST(L.ProductID AS VARCHAR(20)), L.ProductID, L.Quantity, L.UnprocessedQuantity, L.DateCreated, @Depth + 1 FROM #IngredientLines L INNER JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = L.ProductID AND P.IsRecipe = " + DatabaseHandler.SQLBoolean(true) + " WHERE L.Depth = @Depth; "
            + "SET @Depth = @Depth + 1; END;";

        }

        /// <summary>
        /// Sums the ingredient lines per area, path and ingredient. They are ordered by area, path,
        /// then the ingredient's smallest LinkID in the recipe's latest version, then product ID;
        /// ingredients not in that latest version get int.MaxValue and sort after those that are.
        /// </summary>
        private string getRecipeIngredientTotalsSql()
        {
            return " SELECT Totals.StorageAreaID, Totals.NodePath, Totals.ProductID,"
            + "Totals.QuantitySold,Totals.UnprocessedQuantity "
            + "FROM ( SELECT StorageAreaID, NodePath, RecipeID, ProductID, SUM(Quantity) AS QuantitySold, SUM(UnprocessedQuantity) AS UnprocessedQuantity FROM #IngredientLines GROUP BY StorageAreaID, NodePath, RecipeID, ProductID) Totals "
            + "ORDER BY Totals.StorageAreaID, Totals.NodePath,"
            + "ISNULL((SELECT MIN(RPQ.LinkID) FROM GarletorRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.RecipeID = Totals.RecipeID AND RPQ.ProductID = Totals.ProductID "
            + "AND RPQ.AppliedDate = (SELECT MAX(R2.AppliedDate) FROM GarletorRecipeProductsQty R2 WITH (NOLOCK) WHERE R2.RecipeID = Totals.RecipeID)), " + int.MaxValue + "),Totals.ProductID;";
        }

        /// <summary>
        /// Returns SQL that converts a quantity to stock units for the product aliased
        /// pProductAlias. It divides by SalesQuantity when that is positive; otherwise by 1000 for
        /// bulk volume products or 1,000,000 for bulk weight products; otherwise it leaves the
        /// quantity unchanged. The result is cast to DECIMAL(28,10), so 150 with SalesQuantity 750
        /// gives 0.2.
        /// </summary>
        private string toStockUnitsSql(string pQuantityExpression, string pProductAlias)
        {
            return "CAST(CASE WHEN " + pProductAlias + ".SalesQuantity > 0 THEN " + pQuantityExpression + " / " + pProductAlias + ".SalesQuantity "
            + "WHEN " + pProductAlias + ".IsBulkProduct = " + DatabaseHandler.SQLBoolean(true) + " AND " + pProductAlias + ".MeasurementTypeID = " + (int)Infrastructure.Common.Enums.MeasurementTypes.Volume + " THEN " + pQuantityExpression + " / 1000 "
            + "WHEN " + pProductAlias + ".IsBulkProduct = " + DatabaseHandler.SQLBoolean(true) + " AND " + pProductAlias + ".MeasurementTypeID = " + (int)Infrastructure.Common.Enums.MeasurementTypes.Weight + " THEN " + pQuantityExpression + " / 1000000 "
            + "ELSE " + pQuantityExpression + " END AS DECIMAL(28,10))";
        }

        /// <summary>
        /// Writes one product row at pRow and returns pRow + 1. pD is the area query row for
        /// top-level products and null for recipe ingredients. pID is the product whose balance is
        /// looked up in area SAID, and pApplyAmountFormat decides whether column 2 gets the
        /// currency format.
        /// </summary>
        private async Task<int> insertValues(int pRow, DataRow pD, SdhProductModel pProduct, decimal pQtySold, decimal pUnprocessedSty, int pID, int SAID, bool pApplyAmountFormat)
        {
            // The raw balance is scaled by the same rules as the re-order level below, so the two
            // are compared in the same units.
            decimal pRemainBalance = await getBalanceInStorageArea(pID, SAID);

            pRemainBalance = calculateBalance(pProduct, pRemainBalance);

            decimal pRemainBalancePlusQtySold = pRemainBalance + pQtySold;

            decimal finalAmounts = 0M;
            string pBalInStockStr = "", pBalInStockStrV1 = "";
            SdhProductModel productCategoryParent = null;

            mExcelView.setCellAlignment(pRow, 3, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellAlignment(pRow, 5, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellAlignment(pRow, 7, XLDrawingHorizontalAlignment.Right);

            // Recipe rows, top-level or nested, are bold, setting them apart from plain ingredient
            // rows.
            if (pProduct.IsRecipe)
            {
                mExcelView.setRowFontBold(pRow);
            }

            mExcelView.setCellValue(pRow, 1, pD == null ? "   " + pProduct.Name : pProduct.Name);

            if (pD != null)
            {
                if (pApplyAmountFormat)
                {
                    mExcelView.setColFormat(2, mExcelView.getCurrencyFormat());
                }

                // Column 2 is the summed transaction Amount from the area query.
                mExcelView.setCellValue(pRow, 2, Convert.ToDecimal(pD[1]));
            }

            productCategoryParent = null;
            string pProdUnitType = SdhProduct.GetProductMeasurementString(pProduct);
            // The three doStockProductFractionUnits calls share finalAmounts and
            // productCategoryParent by reference; the re-order check further down reads the values
            // left by the last call, the one made on the remaining balance.
            SdhProduct.doStockProductFractionUnits(pProduct, ref pQtySold, ref finalAmounts, ref productCategoryParent);

            mExcelView.setCellValue(pRow, 3, pQtySold);
            mExcelView.setCellValue(pRow, 4, pProdUnitType);

            SdhProduct.doStockProductFractionUnits(pProduct, ref pRemainBalancePlusQtySold, ref finalAmounts, ref productCategoryParent);
            SdhProduct.doStockProductFractionUnits(pProduct, ref pRemainBalance, ref finalAmounts, ref productCategoryParent);

            pBalInStockStr = "";
            pBalInStockStrV1 = pRemainBalance.ToString();

            // For products measured in UNITS, the balance text is cut at the first '.' rather than
            // rounded, so "12.75" shows as "12". ToString uses the current culture, so the cut
            // applies only where '.' is the decimal separator.
            if (pProdUnitType.Trim().ToUpper() == "UNITS")
            {
                if (pBalInStockStrV1.Contains("."))
                {
                    pBalInStockStr = pBalInStockStrV1.Substring(0, pBalInStockStrV1.IndexOf("."));
                }
                else
                {
                    pBalInStockStr = pBalInStockStrV1;
                }
            }
            else
            {
                pBalInStockStr = pBalInStockStrV1;
            }

            // Recipes hold no stock of their own, so their stock and unit columns show n/a.
            mExcelView.setCellValue(pRow, 5, !pProduct.IsRecipe ? pBalInStockStr : "n/a");
            mExcelView.setCellValue(pRow, 6, !pProduct.IsRecipe ? pProdUnitType : "n/a");

            // The re-order level goes through calculateBalance just like the balance, keeping both
            // in the same units.
            var pReOrderLevel = calculateBalance(pProduct, pProduct.ReOrderLevel);

            // Only products that are neither recipes nor small products show a re-order level and
            // can be flagged; the others show n/a.
            mExcelView.setCellValue(pRow, 7, !pProduct.IsRecipe && !pProduct.IsSmallProduct ? pReOrderLevel.ToString() : "n/a");

            if (!pProduct.IsRecipe && !pProduct.IsSmallProduct)
            {
                decimal finalUnits = 0M;
                // When a parent product was set, finalAmounts is converted into this product's
                // units and added before the comparison. For example, finalAmounts 2, parent
                // SalesQuantity 500 and product SalesQuantity 250 give 4. Without a SalesQuantity,
                // the divisor is 1000 for type 1, 1000000 for type 2, and 1 otherwise.
                if (productCategoryParent != null)
                {
                    finalUnits += Convert.ToDecimal(finalAmounts) * productCategoryParent.SalesQuantity
                    / (pProduct.SalesQuantity > 0 ? pProduct.SalesQuantity : pProduct.MeasurementTypeID == 1 ? 1000 : pProduct.MeasurementTypeID == 2 ? 1000000 : 1);
                }

                // The test includes equality, so a balance exactly at the re-order level is also
                // marked Re-Order, in red in column 8.
                if (pRemainBalance + finalUnits <= pReOrderLevel)
                {
                    mExcelView.setCellFontColor(pRow, 8, System.Drawing.Color.Red);
                    mExcelView.setCellValue(pRow, 8, "Re-Order");
                }
            }

            pRow++;

            return pRow;
        }

        /// <summary>
        /// Returns a product's balance in one area from a dictionary of all balances.
        /// StockReportLookups loads it on the first call only, and later calls, for any area, read
        /// that same snapshot.
        /// </summary>
        private async Task<decimal> getBalanceInStorageArea(int pProductID, int pStorageAreaID)
        {
            if (mBalancesByProductAndArea == null)
            {
                mBalancesByProductAndArea = await StockReportLookups.LoadBalancesByProductAndArea();
            }

            return StockReportLookups.GetBalance(mBalancesByProductAndArea, pProductID, pStorageAreaID);
        }

        /// <summary>
        /// Scales a stored quantity by measurement type. For type 1, bulk products are divided by
        /// 1000; for type 2, by 1,000,000; otherwise the quantity is divided by SalesQuantity when
        /// that is positive. Other types, and zero SalesQuantity, return the input unchanged. For
        /// example, type 1 bulk 2500 gives 2.5, and type 2 non-bulk 30 with SalesQuantity 6 gives
        /// 5.
        /// </summary>
        private decimal calculateBalance(SdhProductModel pProduct, decimal pRemainBalance)
        {
            switch (pProduct.MeasurementTypeID)
            {
                case 1:
                    if (pProduct.IsBulkProduct)
                    {
                        pRemainBalance = pRemainBalance / 1000;
                    }
                    else if (pProduct.SalesQuantity > 0)
                    {
                        pRemainBalance = pRemainBalance / pProduct.SalesQuantity;
                    }
                    break;
                case 2:
                    if (pProduct.IsBulkProduct)
                    {
                        pRemainBalance = pRemainBalance / 1000000;
                    }
                    else if (pProduct.SalesQuantity > 0)
                    {
                        pRemainBalance = pRemainBalance / pProduct.SalesQuantity;
                    }
                    break;
            }

            return pRemainBalance;
        }
    }
}
