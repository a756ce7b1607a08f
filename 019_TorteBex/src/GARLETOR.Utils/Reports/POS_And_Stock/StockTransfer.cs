/*
 * Builds a stock transfer spreadsheet report from the GarletorStockTransfer table and returns it
 * as a ReportModel. Each public report first calls setupExcel to write the header row, then runs
 * the shared SELECT from setupSelectString with its own WHERE clause. It writes one sheet row per
 * transfer, resolving product, storage area and user names along the way. It prices each row
 * through getCostPrice and hands the filled sheet to Converter.ConvertFromExcel. The cursor fields
 * mRow and mCol, the sheet and the cost cache live on the instance, so one report run at a time
 * per instance is assumed.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json.Linq;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class StockTransfer
    {
        #region Fields

        /// <summary>
        /// Sheet being filled for the current report; replaced by setupExcel at the start of each
        /// report.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Column cursor, 1-based; reset to 1 at the start of every data row and advanced after
        /// each cell.
        /// </summary>
        private int mCol;

        /// <summary>
        /// Row cursor, 1-based; setupExcel leaves it at 2 so data starts under the header row.
        /// </summary>
        private int mRow;

        private string mHeader;

        /// <summary>
        /// Description lines passed to the converter; setupExcel appends to this list on each call.
        /// </summary>
        private List<string> mDescription = new List<string>();

        /// <summary>
        /// Cost prices already looked up, keyed by product, unit count and storage area; kept for
        /// the life of the instance, so repeated transfers of the same quantity into the same area
        /// cost one lookup.
        /// </summary>
        private readonly Dictionary<(int ProductId, decimal QtyDelta, int StorageAreaId), decimal> mCostPriceCache = new Dictionary<(int ProductId, decimal QtyDelta, int StorageAreaId), decimal>();

        #endregion Fields

        #region Methods

        /// <summary>
        /// Lists the transfers of one user whose TransferDate equals pDate exactly, with no day
        /// range, so a pDate carrying a time of day only matches transfers stamped at that instant.
        /// </summary>
        public async Task<ReportModel> SelectedStockTransferReport(DateTime pDate, int pUserID)
        {
            setupExcel();

            String lSQL = setupSelectString();

            lSQL += " WHERE TransferDate = @Date " +
                " AND UserID = @UserID ORDER BY (SELECT Name FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductID=GarletorStockTransfer.ProductID)";

            List<DBParam> lParams = new List<DBParam>();

            DBParam lParam;
            lParam = new DBParam { Name = "@Date", DBType = DbType.DateTime, Value = pDate };
            lParams.Add(lParam);

            lParams.Add(new DBParam { Name = "@UserID", DBType = DbType.Int32, Value = pUserID });


            var reader = await HelperClass.GetDataSet2(lSQL, lParams);
            var lDataSet = HelperClass.GetDataSetTable(reader);

            // Data rows are written from row 2 downward in the SQL order, which sorts by product
            // name through the subquery.
            foreach (DataRow lRow in lDataSet.Rows)
            {
                mCol = 1;

                // Column indexes follow the SELECT order: 0 date, 1 product, 2 units, 3 from area,
                // 4 to area, 5 user.
                SdhProductModel lProduct = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(lRow[1]));

              
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lRow[0]));
                mExcelView.setCellValue(mRow, mCol++, lProduct.Name);
                mExcelView.setCellValue(mRow, mCol++, lProduct.Description);
                decimal lUnits = DBUtils.SQLObjectGetDecimal(lRow[2]);
                // The "0.####" format drops trailing zeros and keeps up to four decimals, so
                // 2.5000 shows as "2.5" and 3 as "3", followed by the product's measurement text.
                mExcelView.setCellValue(mRow, mCol++, lUnits.ToString("0.####") + " x " + BelraBex.SdhProduct.GetProductMeasurementString(lProduct));
             
                mExcelView.setCellValue(mRow, mCol++, BelraBex.StorageArea.GetStorageAreaName(BelraBex.DBUtils.SQLObjectGetId(lRow[3])));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.StorageArea.GetStorageAreaName(BelraBex.DBUtils.SQLObjectGetId(lRow[4])));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlUser.GetUserFirstLastName(BelraBex.DBUtils.SQLObjectGetId(lRow[5])));
                //Get Cost Price
                decimal lCost = await getCostPrice(lProduct, lUnits, BelraBex.DBUtils.SQLObjectGetId(lRow[4]));
                // Row total is unit cost times units, e.g. 4.25 per unit for 2.5 units gives
                // 10.625 before currency formatting.
                var lTotal = lCost * lUnits;

                mExcelView.setCellValue(mRow, mCol, lCost);
                mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol, lTotal);
                mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

                mRow++;
            }
            // The single date is passed as both the start and end of the report period.
            return Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, pDate, pDate);
        }

        /// <summary>
        /// This method generate a report that shows the stock transfer
        /// </summary>
        /// <param name="pStartDate">pStartDate</param>
        /// <param name="pEndDate">pEndDate</param>
        /// <param name="pFromStorageAreaID">pFromStorageAreaID</param>
        /// <param name="pToStorageAreaID">pToStorageAreaID</param>
        /// <param name="pProductID">pProductID</param>
        /// <param name="pCategoryID">pCategoryID</param>
        /// <param name="pSubCategoryID">pSubCategoryID</param>
        public async Task<ReportModel> StockTransferReport(DateTime pStartDate, DateTime pEndDate,
            int pFromStorageAreaID, int pToStorageAreaID,
            int pProductID, int pCategoryID, int pSubCategoryID)
        {
            // Resets the sheet and writes the header row before any data row is added.
            setupExcel();


            String lSQL = setupSelectString();

            lSQL += " WHERE TransferDate >= @StartDate AND TransferDate <= @EndDate";

            List<DBParam> lParams = new List<DBParam>();

            // A value of 0 or less for any of these ids means no filter, so that clause and its
            // parameter are left out.
            if (pFromStorageAreaID > 0)
            {
                lSQL += " AND FromStorageAreaID = @FromStorageAreaID";
                lParams.Add(new DBParam { Name = "@FromStorageAreaID", DBType = DbType.Int32, Value = pFromStorageAreaID });
            }
            if (pToStorageAreaID > 0)
            {
                lSQL += " AND ToStorageAreaID = @ToStorageAreaID";
                lParams.Add(new DBParam { Name = "@ToStorageAreaID", DBType = DbType.Int32, Value = pToStorageAreaID });
            }
            if (pProductID > 0)
            {
                lSQL += " AND ProductID = @ProductID";
                lParams.Add(new DBParam { Name = "@ProductID", DBType = DbType.Int32, Value = pProductID });
            }

            // ORDER BY goes last, after every optional AND clause has been appended.
            lSQL += " ORDER BY (SELECT Name FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductID=GarletorStockTransfer.ProductID)";

            DBParam lParam;

            lParam = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date }; lParams.Add(lParam);
            // Start is the start of its day and end is 23:59:59 on its day, so both whole days are
            // included regardless of any time passed in.
            lParam = new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }; lParams.Add(lParam);

            var reader = await HelperClass.GetDataSet2(lSQL, lParams);
            var lDataSet = HelperClass.GetDataSetTable(reader);

            foreach (DataRow lRow in lDataSet.Rows)
            {
                mCol = 1;

                SdhProductModel lProduct = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(lRow[1]));

                // Category and subcategory are checked in memory after loading the product, not in
                // SQL; skipped rows do not advance mRow, so no blank lines appear.
                if (pCategoryID > 0 && pCategoryID != lProduct.ProductTypeID) continue;
                if (pSubCategoryID > 0 && pSubCategoryID != lProduct.SubCategoryID) continue;

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lRow[0]));
                mExcelView.setCellValue(mRow, mCol++, lProduct.Name);
                mExcelView.setCellValue(mRow, mCol++, lProduct.Description);

                decimal lUnits = DBUtils.SQLObjectGetDecimal(lRow[2]);
                mExcelView.setCellValue(mRow, mCol++, lUnits.ToString("0.####") + " x " + BelraBex.SdhProduct.GetProductMeasurementString(lProduct));

                mExcelView.setCellValue(mRow, mCol++, BelraBex.StorageArea.GetStorageAreaName(BelraBex.DBUtils.SQLObjectGetId(lRow[3])));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.StorageArea.GetStorageAreaName(BelraBex.DBUtils.SQLObjectGetId(lRow[4])));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlUser.GetUserFirstLastName(BelraBex.DBUtils.SQLObjectGetId(lRow[5])));




                //Get Cost Price
                decimal lCost = await getCostPrice(lProduct, lUnits, BelraBex.DBUtils.SQLObjectGetId(lRow[4]));
                var lTotal = lCost * lUnits;

                mExcelView.setCellValue(mRow, mCol, lCost);
                mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol, lTotal);
                mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

                // Only reached for rows that passed both filters.
                mRow++;
            }

            // The caller's original start and end dates, not the widened SQL bounds, are given to
            // the converter.
            return Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, pStartDate, pEndDate);
        }

        /// <summary>
        /// This method setup the excel sheet
        /// </summary>
        private void setupExcel()
        {
            // A new sheet each call, so data from an earlier report on this instance is not
            // carried over.
            mExcelView = new ClosedXML("Stock Transfer");

            mCol = 1;
            mRow = 1;
            mHeader = "Stock Transfer";
            mDescription.Add("This report generates a list of all stock products that were transferred from one storage area to another using the Transfer Stock function in RES.");
            mDescription.Add("Products included in this report are those, where the transfer date of the product falls between the user specified period.");

            mExcelView.setRowFontBold(mRow);
            // Row 1 is marked bold and registered as the column header range before the header
            // cells are filled.
            mExcelView.addRowToColumnHeadersRange(mRow);
            //Columns Order
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            // Only the first column gets a date-time format, since it holds TransferDate values.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transfer Date");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product Name");

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product Description");

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "No of Units");

            mExcelView.setColWidth(mCol, 18); ;
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "From Storage Area");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "To Storage Area");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            // Cost price columns
            mExcelView.setColWidth(mCol, 19);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // The two cost columns use the sheet's currency format and right alignment, matching
            // the alignment applied to each data cell.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Avg. Cost per Unit (Excl.)");

            mExcelView.setColWidth(mCol, 19);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            // The last header cell does not advance mCol, since no column follows it.
            mExcelView.setCellValue(mRow, mCol, "Total Cost (Excl.)");
            mRow++;
        }

        /// <summary>
        /// Returns the unit cost for a product moved into a storage area, using the average cost
        /// from goods on hand and falling back to the product's last price when that average is
        /// zero or negative.
        /// </summary>
        private async Task<decimal> getCostPrice(SdhProductModel pProduct, decimal pUnits, int pStorageAreaID)
        {
            // The unit count is part of the key because the average cost lookup is given the
            // quantity, so different quantities may price differently.
            var cacheKey = (ProductId: pProduct.ProductID, QtyDelta: pUnits, StorageAreaId: pStorageAreaID);
            if (mCostPriceCache.TryGetValue(cacheKey, out decimal cached))
                return cached;

            // Asks for one product and one quantity and takes that product's entry from the
            // returned result by product id.
            ProductCostPrices costDetails = GoodsOnHand
                .GetCostPricesForProducts(new List<int> { pProduct.ProductID }, new List<decimal> { pUnits }, pStorageAreaID)
                [pProduct.ProductID];
            // A non-positive average is treated as no usable cost, e.g. an average of 0 falls
            // through to the last recorded price.
            decimal result = costDetails.AverageCostPrice <= 0
                ? await SdhProduct.GetProductLastPrice(pProduct.ProductID, null, null)
                : costDetails.AverageCostPrice;
            // Fallback prices are cached too, so the last-price lookup also runs once per key.
            mCostPriceCache[cacheKey] = result;
            return result;
        }


        private string setupSelectString()
        {
            // Column order here sets the lRow indexes used by both report loops; reordering these
            // fields would shift every value written to the sheet.
            return "SELECT TransferDate,ProductID,Units,FromStorageAreaID,ToStorageAreaID,UserID" +
                    "  FROM GarletorStockTransfer WITH (NOLOCK)";
        }
        #endregion Methods
    }
}
