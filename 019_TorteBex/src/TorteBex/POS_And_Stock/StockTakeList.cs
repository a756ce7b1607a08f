/*
 * Builds a stock-take spreadsheet for one schedule: a bold row of column titles, then one row per
 * product listed for that schedule, optionally grouped under bold category heading rows.
 * GenerateExcel stores its arguments, writes the title row through setupExcel, then fills the body
 * from a product-ID query through packReportBody. The row cursor mRow and column cursor mCol are
 * shared fields, so the title row must be written before the body, which starts on the row it
 * leaves. After generation, GetBytes returns the workbook bytes and ToReport converts the same
 * workbook to a ReportModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.POS_And_Stock
{
    public class StockTakeList
    {
        /// <summary>
        /// None and Product both sort by product name alone; only Product suppresses the category
        /// heading rows in the body, and only CategorySubCategory adds the ninth column.
        /// </summary>
        public enum OrderByType { None, Product, Category, CategorySubCategory }

        ClosedXML mExcelView;
        /// <summary>
        /// Next row to write, 1-based; it advances through setupExcel and packReportBody.
        /// </summary>
        int mRow;
        /// <summary>
        /// Column cursor used while writing title cells; the body writes fixed column numbers
        /// instead.
        /// </summary>
        int mCol;
        string mHeader;
        int mScheduleID;
        int mStorageAreaID;
        OrderByType mOrderBy;

        /// <summary>
        /// Passed to the report converter in ToReport; nothing here adds to it.
        /// </summary>
        List<string> mDescription = new List<string>();

        public StockTakeList()
        {
            mExcelView = new ClosedXML("Stock List");
            mRow = 1;
            mCol = 1;
            mHeader = "Stock Item List";
            mDescription = new List<string>();
        }

        /// <summary>
        /// The first parameter is named like the field, so the assignments below need this. to
        /// reach the field.
        /// </summary>
        public async Task<ClosedXML> GenerateExcel(int mScheduleID, int pStorageAreaID, OrderByType pOrderBy)
        {
            this.mScheduleID = mScheduleID;
            this.mStorageAreaID = pStorageAreaID;
            this.mOrderBy = pOrderBy;

            mHeader = "Stock Item List";

            // setupExcel fills row 1 and leaves mRow at 2, where the body begins.
            setupExcel();
            await generateReport();
            return mExcelView;
        }

        void setupExcel()
        {
            // Layout: 1 Product, 2 Description, 3 Measure, 4 units (left blank), 5 smaller
            // product, 6 its measure, 7 units (left blank), 8 Barcode, 9 Sub Category.
            // packReportBody writes by these fixed numbers, so moving a column here means changing
            // those numbers too.
            mExcelView.setRowFontBold(mRow);
            // Text format on the name, description and barcode columns keeps numeric-looking
            // values as text.
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");

            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product Description");

            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Measure");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Number of Units");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Smaller Product");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Measure");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Number of Units");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Barcode");


            // Column 9 exists only for this ordering, matching the body's write to column 9 under
            // the same condition.
            if (mOrderBy == OrderByType.CategorySubCategory)
            {

                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Sub Category");
            }

            mRow++;
        }

        async Task generateReport()
        {
            await packReportBody();
        }

        /// <summary>
        /// The ORDER BY clause is put together from correlated subqueries: Category sorts by
        /// product type name then product name; CategorySubCategory by type name, sub category
        /// name, product name; any other value by product name. Each fragment ends in a comma so
        /// the concatenation stays valid, and the schedule ID goes in as a parameter.
        /// </summary>
        async Task<DataTable> getProducts()
        {
            string forCatSql = "(SELECT Name FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeId=SdlStockTake.ProductTypeId),";
            string forCatSub = "(SELECT Name FROM SdlSubCategories SC WITH (NOLOCK) WHERE SC.SubCategoryId=SdlStockTake.SubCategoryId),";

            string sql = "SELECT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=@ScheduleID "
                       + "ORDER BY " + (mOrderBy == OrderByType.Category ? forCatSql : mOrderBy == OrderByType.CategorySubCategory ? forCatSql + forCatSub : "")
                                     + "(SELECT Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID=SdlStockTake.ProductID)";

            var parameters = new List<DBParam>()
            {
                new DBParam()
                {
                    Name = "@ScheduleID",
                    DBType = DbType.Int32,
                    Value = DBUtils.SQLSetIdParm(mScheduleID),
                }
            };

            // The first column of the returned table is ProductID, read back as row[0].
            DataSet ds = await HelperClass.GetDataSetWithParameters(sql, parameters);
            return HelperClass.GetDataSetTable(ds);
        }

        /// <summary>
        /// Writes the venue name in column 1 and a timestamp in column 2 on the current row, then
        /// moves mRow down two, leaving one blank row.
        /// </summary>
        void packReportHeadder()
        {
            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.Name);
            mExcelView.setCellValue(mRow, mCol++, "Generated on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy  HH:mm:ss"));
            mCol++;

            mRow++;
            mRow++;
        }

        async Task packReportBody()
        {
            DataTable dtSchedule = await getProducts();

            // lastCat starts empty, so the first product gets a heading unless its category name
            // is itself empty.
            string lastCat = "";
            string category = "";

            foreach (DataRow row in dtSchedule.Rows)
            {
                int productId = DBUtils.SQLObjectGetId(row[0]);
                // Each product is looked up by its ID; the lines below use its members without a
                // null check.
                SdhProductModel product = SdhProduct.GetProduct(productId);

                if (mOrderBy != OrderByType.Product)
                {
                    category = SdhProductType.GetName(product.ProductTypeID);
                    // On a change of category a blank row is skipped and a bold heading is
                    // written. From mRow 2 the heading lands on row 3 and the product on row 4.
                    if (lastCat != category)
                    {
                        mRow = mRow + 1;
                        mExcelView.setCellValue(mRow, 1, category);
                        mExcelView.setRowFontBold(mRow);
                        mRow = mRow + 1;
                    }
                }

                mExcelView.setCellValue(mRow, 1, product.Name);
                mExcelView.setCellValue(mRow, 2, product.Description);

                //Measure
                var measurementType = SdhProduct.GetProductMeasurementType(product.ProductID);
                // Count and any unlisted type show "Units". Volume and weight show a bulk label
                // for bulk products, else the name of the first cached size whose amount equals
                // SalesQuantity; if none matches, column 3 stays empty.
                switch (measurementType)
                {
                    case MeasurementTypes.Count:
                    default:
                        {
                            mExcelView.setCellValue(mRow, 3, "Units");
                        }
                        break;

                    case MeasurementTypes.Volume:
                        {
                            if (product.IsBulkProduct)
                            {
                                mExcelView.setCellValue(mRow, 3, "Bulk Volume (litre)");
                            }
                            else
                            {
                                foreach (var productSize in SdlCache.ProductVolumes)
                                {
                                    // For example, a SalesQuantity of 750 picks the cached volume
                                    // whose AmountInML is 750.
                                    if (product.SalesQuantity == (decimal)productSize.AmountInML)
                                    {
                                        mExcelView.setCellValue(mRow, 3, productSize.Name);
                                        break;
                                    }
                                }
                            }
                        }
                        break;

                    case MeasurementTypes.Weight:
                        {
                            if (product.IsBulkProduct)
                            {
                                mExcelView.setCellValue(mRow, 3, "Bulk Weight (kg)");
                            }
                            else
                            {
                                foreach (var productSize in SdlCache.ProductWeights)
                                {
                                    if (product.SalesQuantity == (decimal)productSize.AmountInMG)
                                    {
                                        mExcelView.setCellValue(mRow, 3, productSize.Name);
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                }

                // Only positive IDs are looked up; the smaller product's name goes to column 5 and
                // its size to column 6, and only volume and weight types get a size.
                if (product.SmallUnitsProductID>0)
                {
                    var smallUnitsProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);
                    if (smallUnitsProduct != null)
                    {
                        mExcelView.setCellValue(mRow, 5, smallUnitsProduct.Name);
                        switch (smallUnitsProduct.MeasurementTypeID)
                        {
                            case (int)MeasurementTypes.Volume:
                                {
                                    if (smallUnitsProduct.SalesQuantity > 0)
                                    {
                                        // "0.##" drops trailing zeros, so 330.50 prints as "330.5
                                        // ml".
                                        mExcelView.setCellValue(mRow, 6, (smallUnitsProduct.SalesQuantity.ToString("0.##") + " ml"));
                                    }
                                }
                                break;

                            case (int)MeasurementTypes.Weight:
                                {
                                    if (smallUnitsProduct.SalesQuantity > 0)
                                    {
                                        // SalesQuantity is divided by 1000 before the gram label,
                                        // so 500000 prints as "500 gram".
                                        mExcelView.setCellValue(mRow, 6, (smallUnitsProduct.SalesQuantity / 1000).ToString("0.##") + " gram");
                                    }
                                }
                                break;
                        }
                    }
                }

                //Barcode
                mExcelView.setCellValue(mRow, 8, "\"" + product.BarCode + "\"");

                // Written only under this ordering, which is the only one where setupExcel adds
                // column 9.
                if (mOrderBy == OrderByType.CategorySubCategory)
                {
                    //Sub Cat
                    var sc = SubCategory.GetSubCategory(product.SubCategoryID);
                    if (sc != null)
                    {
                        mExcelView.setCellValue(mRow, 9, sc.Name);
                    }
                }

                mRow++;

                // lastCat is only updated when grouping, since category is only set then.
                if (mOrderBy != OrderByType.Product) lastCat = category;
            }
        }

        /// <summary>
        /// Meaningful only after GenerateExcel has finished filling the workbook.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }

        /// <summary>
        /// Start and end are both the current time, and the header and description are passed on
        /// unchanged.
        /// </summary>
        public ReportModel ToReport()
        {
            DateTime start = Methods.GetCurrentDate();
            DateTime end = Methods.GetCurrentDate();

            return Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, start, end);
        }
    }
}
