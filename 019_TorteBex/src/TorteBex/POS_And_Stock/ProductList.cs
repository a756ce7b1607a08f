/*
 * Builds the Product List spreadsheet: one row per food product with its own category and
 * subcategory, the selling categories and subcategories it is linked to, its measurement, and X
 * marks for its flags. ProductListReport writes the header row and loads products through
 * SdhProduct. It then calls getSellingProductList twice: first with the caller's filter, to narrow
 * the products when pMainCategory is false, then unfiltered to collect every selling link.
 * groupSellingProductsByProductID turns the second result into a lookup by product id. The row
 * loop uses that lookup to build the comma-separated category text before the worksheet goes to
 * ReportConverter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using BelraBex;

namespace TorteBex.POS_And_Stock
{
    public class ProductList
    {
        /// <summary>
        /// One row of SxSalesCategoryProducts: a product id with the names of one selling category
        /// and subcategory it is attached to; a product can have several such rows.
        /// </summary>
        struct SellingProductList
        {
            public int ProductID;
            public string Category;
            public string SubCategory;
        }
        private ClosedXML mExcelView;
        /// <summary>
        /// Cursor used while writing the header; data rows use fixed column numbers 1 to 16
        /// instead.
        /// </summary>
        private int row;
        private int col;

        private DateTime mStartDate;

        /// <summary>
        /// pMainCategory chooses where pCategoryID and pSubCategoryID filter. When true they go to
        /// the product loader; when false they restrict the selling-category links instead.
        /// pByProduct sorts rows by product name, otherwise by main category name, and pNotActive
        /// is passed on to the loader.
        /// </summary>
        public async Task<ReportModel> ProductListReport(
            bool pNotActive,
            bool pByProduct,
            int pCategoryID,
            int pSubCategoryID,
            bool pMainCategory)
        {
            List<string> description = new List<string>();
            List<string> pSubHeaders = new List<string>();
            mStartDate = Methods.GetCurrentDate();

            string header = "Product List";

            description.Add("This report generates a list of all products on the system");

            mExcelView = new ClosedXML("Product List");
            row = 1;
            col = 1;

            // Row 1 is the bold column-header row; the sixteen titles below must stay in the same
            // order as the fixed column numbers used when each product row is written.
            mExcelView.addRowToColumnHeadersRange(row);
            mExcelView.setRowFontBold(row);

            mExcelView.setColWidth(col, 20);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Name");

            col++;
            mExcelView.setColWidth(col, 20);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Description");

            col++;

            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Main Category");

            col++;

            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Main Sub Category");

            col++;

            mExcelView.setColWidth(col, 30);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Selling Category(s)");

            col++;

            mExcelView.setColWidth(col, 30);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Selling Sub Category(s)");

            col++;

            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Measurement Type");

            col++;

            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Measurement Size");

            col++;

            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Sell");

            col++;

            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Purchase");

            col++;

            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Issue");

            col++;

            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Stock");

            col++;

            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Bulk");

            col++;

            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Recipe");

            col++;

            mExcelView.setColWidth(col, 10);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Smaller Unit");

            col++;

            mExcelView.setColWidth(col, 8);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Active");

            col++;

            row++;

            // The category ids reach the loader only in main-category mode; otherwise -1 is passed
            // for both.
            var products = await SdhProduct.LoadProductsListStruct(
                pMainCategory ? pCategoryID : -1,
                pMainCategory ? pSubCategoryID : -1,
                false, "", true, pNotActive);
            // Now fix product list that they have a selling product selected
            var sellingProducts = new List<SellingProductList>();

            // get all the selling products
            sellingProducts = await getSellingProductList(
                    pCategoryID,
                    pSubCategoryID,
                    pMainCategory,
                    false);

            // We need to remove all products from that list that are not selling
            // products.
            if (!pMainCategory)
            {
                // In selling-category mode, only products linked to the chosen selling category or
                // subcategory are kept; the HashSet makes each membership test a lookup instead of
                // a list scan.
                var sellingProductIDs =
                            new HashSet<int>(sellingProducts.Select(sp => sp.ProductID));

                products = products.Where(p => sellingProductIDs.Contains(p.ProductID)).ToList();
            }

            // now find out what selling products are attached to
            // all the selling products
            sellingProducts = await getSellingProductList(
                    pCategoryID,
                    pSubCategoryID,
                    pMainCategory,
                    true);

            // This second list was read with pAll true, so the map holds every selling category a
            // kept product belongs to, not only the one used to select it.
            var companyProductMap =
                        groupSellingProductsByProductID(sellingProducts);

            // OrderBy is stable, so products with the same name or category keep the order the
            // loader returned.
            foreach (
                var product in
                    products.OrderBy(o => pByProduct ? o.Name : o.CategoryName))
            {
                var categoryNames = "";
                var subCategoryNames = "";

                // Only products whose type resolves to Food get a row; the others are skipped
                // after sorting and leave no gap in the sheet.
                if (
                    SdhProduct.GetProductTypesType(
                        SdhProduct.GetProductTypeID(product.ProductID)) != Infrastructure.Common.Enums.ProductTypeTypes.Food)
                    continue;

                // A product with no selling link leaves both name texts empty.
                if (companyProductMap.TryGetValue(product.ProductID, out var productSellingCategories))
                {
                    foreach (var sellingCategory in productSellingCategories)
                    {
                        // Each name is appended with a trailing ", " unless the text built so far
                        // already contains it.
                        if (!categoryNames.Contains(sellingCategory.Category))
                            categoryNames += sellingCategory.Category + ", ";


                        if (!subCategoryNames.Contains(sellingCategory.SubCategory))
                            subCategoryNames += sellingCategory.SubCategory + ", ";
                    }
                }


                // Strips the final ", ": "Food, Drinks, " becomes "Food, Drinks", and an empty
                // text stays empty.
                if (categoryNames.Length > 2)
                {
                    categoryNames = categoryNames.Substring(0, categoryNames.Length - 2);
                }

                if (subCategoryNames.Length > 2)
                {
                    subCategoryNames = subCategoryNames.Substring(0, subCategoryNames.Length - 2);
                }

                mExcelView.setCellValue(row, 1, product.Name);
                mExcelView.setCellValue(row, 2, product.Description);
                mExcelView.setCellValue(row, 3, product.CategoryName);
                mExcelView.setCellValue(row, 4, product.SubCategoryName);
                mExcelView.setCellValue(row, 5, categoryNames);
                mExcelView.setCellValue(row, 6, subCategoryNames);
                int productID = product.ProductID;
                int masterID = product.MasterProductID;
                // The master product is read here and used only for the stock mark below.
                var masterProduct = SdhProduct.GetProduct(masterID);
                mExcelView.setCellValue(row, 7,
                    SdhProduct.GetProductMeasurementType(productID).ToString());
                mExcelView.setCellValue(row, 8, SdhProduct.GetProductMeasurementString(productID));
                // Sell and Issue show X when the flag is false, while Purchase and the later flag
                // columns show X when it is true.
                mExcelView.setCellValue(row, 9, !product.Sell ? "X" : "");
                mExcelView.setCellValue(row, 10, product.Purchase ? "X" : "");
                mExcelView.setCellValue(row, 11, !product.Issue ? "X" : "");
                // A product with a master takes its stock mark from the master's IsStockItem and
                // is left blank otherwise; a product without one uses its own Stock flag.
                if (masterID > 0)
                {
                    if (masterProduct.IsStockItem)
                    {
                        mExcelView.setCellValue(row, 12, "X");
                    }
                }
                else
                {
                    mExcelView.setCellValue(row, 12, product.Stock ? "X" : "");
                }
                mExcelView.setCellValue(row, 13, product.Bulk ? "X" : "");
                mExcelView.setCellValue(row, 14, product.Recipe ? "X" : "");
                mExcelView.setCellValue(row, 15, product.IsSmallProduct ? "X" : "");
                mExcelView.setCellValue(row, 16, product.IsActive ? "X" : "");

                row++;
            }

            // The current date is passed as both report dates because the list covers no period;
            // pSubHeaders stays empty.
            return
                TorteBex.ReportConverter.Converter.ConvertFromExcel(
                    mExcelView, header, pSubHeaders, description,
                    Methods.GetCurrentDate(),
                    Methods.GetCurrentDate(),
                    true);
        }

        /// <summary>
        /// Maps each product id to all of its selling rows in input order, so rows (7, A, x) and
        /// (7, B, y) give map[7] holding both entries.
        /// </summary>
        private Dictionary<int, List<SellingProductList>> groupSellingProductsByProductID(
                    List<SellingProductList> pSellingProducts)
        {
            var productMap = new Dictionary<int, List<SellingProductList>>();

            foreach (var sellingProduct in pSellingProducts)
            {
                // The first time an id is seen, its list is created and stored; later rows append
                // to that same list object.
                if (!productMap.TryGetValue(
                    sellingProduct.ProductID, 
                    out var companyList))
                {
                    companyList = new List<SellingProductList>();
                    productMap[sellingProduct.ProductID] = companyList;
                }

                companyList.Add(sellingProduct);
            }
            return productMap;
        }

        /// <summary>
        /// Reads product ids with their selling category and subcategory names. A WHERE clause is
        /// added only when pMainCategory and pAll are both false and the matching id is positive;
        /// otherwise every link row is returned.
        /// </summary>
        private async Task<List<SellingProductList>> getSellingProductList(
            int pCategoryID,
            int pSubCategoryID,
            bool pMainCategory, bool pAll)
        {
            var sellingProducts = new List<SellingProductList>();
            try
            {
                // Names come from correlated TOP 1 lookups, so a link whose category record is
                // missing still returns a row, with a null name.
                string sqlQuery = @"SELECT Sx.ProductID" +
                                // add Product Type Name
                                ",(SELECT TOP 1 Name FROM GarletorSalesProductTypes SPT WITH (NOLOCK) WHERE SPT.SalesProductTypeID = Sx.SalesProductTypeID) AS ProductTypeName" +
                                ",(SELECT TOP 1 Name FROM GarletorSalesSubCategories SPT WITH (NOLOCK) WHERE SPT.SalesSubCategoryID = Sx.SalesSubCategoryID) AS SubCategoryName" +
                                " FROM SxSalesCategoryProducts Sx WITH (NOLOCK) ";


                string sWhere = "";

                var addCategory = pMainCategory == false && pAll == false && pCategoryID > 0;
                var addSubCategory = pMainCategory == false && pAll == false && pSubCategoryID > 0;

                // With pCategoryID 5 and pSubCategoryID 0, only "WHERE SalesProductTypeID =
                // @CategoryID" is used.
                if (addCategory && addSubCategory)
                {
                    sWhere = "WHERE SalesProductTypeID = @CategoryID AND SalesSubCategoryID = @SubCategoryID";
                }
                else
                {
                    if (addCategory)
                        sWhere = "WHERE SalesProductTypeID = @CategoryID";
                    else if (addSubCategory)
                        sWhere = "WHERE SalesSubCategoryID = @SubCategoryID";
                }

                // Appended after the trailing space of the FROM clause; it stays empty when no
                // filter applies.
                sqlQuery += sWhere;
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlQuery);


                    // Parameters are added under the same flags that chose the placeholders, so
                    // every placeholder has a value and no parameter is extra.
                    if (addCategory)
                        DB.AddParameter("@CategoryID", DbType.Int32,
                            pCategoryID,
                            ParameterDirection.Input);


                    if (addSubCategory)
                        DB.AddParameter("@SubCategoryID", DbType.Int32,
                            pSubCategoryID,
                            ParameterDirection.Input);


                    // The reader and the database handler are disposed by their using blocks even
                    // when reading throws.
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // With no rows the method returns an empty list.
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                var item = new SellingProductList();

                                item.ProductID = await DB.SQLGetId(SQLdta, 0);
                                item.Category = await DB.SQLGetString(SQLdta, 1);
                                item.SubCategory = await DB.SQLGetString(SQLdta, 2);

                                sellingProducts.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure surfaces with a fixed message and the original exception kept as
                // InnerException.
                throw new Exception("Could not load report data", ex);
            }
            return sellingProducts;
        }

    }
}
