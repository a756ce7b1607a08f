/*
 * Builds a price-fluctuation spreadsheet for one GRV by comparing each product's price on it with
 * that product's price on an earlier GRV. GRVCompareReport stores the order number, received date,
 * supplier name and supplier filter in fields. It then calls getReportData, which queries the
 * selected GRV and earlier GRVs and fills mReportRows with one matched earlier line per product.
 * Next, GenerateReport writes a header row and one row per match into mExcelView. Finally the
 * sheet is converted into a ReportModel. The write position in mRow and mCol is shared, so the
 * header must be written before the data rows.
 */
using ClosedXML.Excel;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.SystemReports
{
    public class GRVComparison
    {
        /// <summary>
        /// One report row: a product's price on the selected GRV, paired with a differing earlier
        /// price and that earlier GRV's date, order number and supplier.
        /// </summary>
        struct ProductDetails
        {
            public int ProductID;
            public decimal UnitPriceVatExcl;
            public decimal PreviousUnitPriceVatExcl;
            public DateTime PreviousGrvDateTime;
            public string PreviousGrvOrderNumber;
            public int PreviousGrvSupplierID;
        };

        #region Class Members

        /// <summary>
        /// Replaced with a new list at the start of every getReportData call, so rows from an
        /// earlier report never carry over.
        /// </summary>
        private List<ProductDetails> mReportRows = new List<ProductDetails>();
        private ClosedXML mExcelView;

        private DateTime mGrvDate = DateTime.MinValue;
        /// <summary>
        /// Current 1-based column of the next cell; generateHeader and GenerateReport both advance
        /// it.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Current 1-based row of the next cell; the header leaves it at 2, and each data row
        /// advances it by one.
        /// </summary>
        private int mRow;

        private string mOrderNumber = string.Empty;
        private string mSupplierName = string.Empty;
        private bool mForSupplier = false;

        #endregion Class Members

        /// <summary>
        /// The fields must be assigned before getReportData runs, because its queries read
        /// mOrderNumber and mForSupplier. pDateReceived is passed as both the start and the end of
        /// the conversion's date range.
        /// </summary>
        public async Task<ReportModel> GRVCompareReport(string pOrderNumber, DateTime pDateReceived, string pSupplierName, bool pForSupplier)
        {
            List<string> description = new List<string>();
            List<string> subHeadings = new List<string>();

            mForSupplier = pForSupplier;

            mOrderNumber = pOrderNumber;
            mGrvDate = pDateReceived;
            mSupplierName = pSupplierName;

            string header = "Price fluctuation report for " + mSupplierName;
            subHeadings.Add("Ref: '" + mOrderNumber + "',  GRV Received: '" + mGrvDate.ToString("dd/MM/yyyy  HH:mm:ss") + "'");
            description.Add("This ReportModel Compares all the products on the selected GRV to the latest matching product on any past GRV.");
            description.Add("Taking the higher priced product, if there are more than one, on a past GRV.");

            // A new sheet is created on each call, so a reused instance never shows the rows of a
            // previous report.
            mExcelView = new ClosedXML("GRV Price Comparison");
            mCol = 1;
            mRow = 1;

            await getReportData();
            GenerateReport(pOrderNumber, pDateReceived, pSupplierName);
            return Converter.ConvertFromExcel(mExcelView, header, subHeadings, description, pDateReceived, pDateReceived, true);
        }

        private async Task getReportData()
        {
            mReportRows = new List<ProductDetails>();
            int supplierId = -1;

            // Lines on the selected GRV where fewer units were returned than received. The third
            // column repeats the selected GRV's supplier on every row through a subquery.
            DataTable selectedGrvDT = GarletorCache.GetDataTable(await GarletorCache.GetDataSet("SELECT ProductID ,UnitPrice ,(SELECT SupplierID FROM GarletorGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(mOrderNumber, false) + ") FROM GarletorGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(mOrderNumber, false) + " AND NumUnitsReturned < NumUnitsReceived"));

            if (selectedGrvDT.Rows.Count > 0)
            {
                supplierId = Convert.ToInt32(selectedGrvDT.Rows[0].ItemArray[2]);
            }
            else
            {
                // With no qualifying lines the supplier stays -1, and the matching block below is
                // skipped because selectedGrvDT is empty.
                supplierId = -1;
            }

            // Earlier lines come from GRVs received at or before the selected GRV's time. The
            // query excludes the selected order itself and orders starting with 'LORDALIA
            // VARIANCE', and keeps only products that are on the selected GRV.
            string sqlString = "SELECT detail.ProductID ,detail.UnitPrice ,header.DateTimeReceived ,header.OrderNumber ,header.SupplierID FROM GarletorGoodsReceivedDetail AS detail WITH (NOLOCK) INNER JOIN GarletorGoodsReceivedHeader AS header WITH (NOLOCK) ON header.OrderNumber = detail.OrderNumber WHERE header.DateTimeReceived <= (SELECT DateTimeReceived FROM GarletorGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(mOrderNumber, false) + ") AND header.OrderNumber NOT LIKE 'LORDALIA VARIANCE%' AND header.OrderNumber !=" + DBUtils.SQLString(mOrderNumber, false) + " AND detail.ProductID IN (SELECT ProductID FROM GarletorGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(mOrderNumber, false) + " AND NumUnitsReturned < NumUnitsReceived)";

            // When set, only earlier GRVs from the selected GRV's supplier are compared.
            if (mForSupplier)
            {
                sqlString += " AND header.SupplierID=" + supplierId.ToString();
            }

            // Sorting puts the newest lines first, and among lines received at the same moment the
            // higher price first. For example, if product 7 has two lines at 12.00 and 10.00 at
            // the same time, the 12.00 line comes first, so it is tried first.
            sqlString += " AND detail.NumUnitsReturned < detail.NumUnitsReceived ORDER BY header.DateTimeReceived DESC, detail.UnitPrice DESC, detail.ProductID";

            DataTable previousGrvDT = GarletorCache.GetDataTable(await GarletorCache.GetDataSet(sqlString));

            if (previousGrvDT.Rows.Count > 0 && selectedGrvDT.Rows.Count > 0)
            {
                int productId = 0;
                // Groups earlier lines by product id. Rows are appended in query order, so each
                // list stays newest-first and highest-price-first.
                Dictionary<int, List<DataRow>> grvProducts = new Dictionary<int, List<DataRow>>();
                foreach (DataRow grvRow in previousGrvDT.Rows)
                {
                    int productID = DBUtils.SQLObjectGetId(grvRow.ItemArray[0]);
                    List<DataRow> grvrows;
                    if (!grvProducts.TryGetValue(productID, out grvrows))
                    {
                        grvrows = new List<DataRow>();
                        grvProducts[productID] = grvrows;
                    }

                    grvrows.Add(grvRow);
                }

                // Each qualifying line of the selected GRV is matched separately, so a product
                // listed twice can yield two report rows.
                foreach (DataRow row in selectedGrvDT.Rows)
                {
                    productId = DBUtils.SQLObjectGetId(row.ItemArray[0]);

                    // Find latest match.
                    List<DataRow> foundRow;
                    // Ids of zero or less, and products with no earlier line, produce no row.
                    if ((productId > 0) && grvProducts.TryGetValue(productId, out foundRow))
                    {
                        foreach (DataRow row_ in foundRow)
                        {
                            // A line with the same price is skipped, so the search moves on to
                            // older lines. For example, with a current price of 10.00 and earlier
                            // prices of 10.00 and then 9.50, the 9.50 line is reported.
                            if (DBUtils.SQLObjectGetDecimal(row.ItemArray[1]) == DBUtils.SQLObjectGetDecimal(row_.ItemArray[1]))
                            {
                                continue;
                            }

                            // Earlier prices of zero or below are never used as a comparison.
                            if (DBUtils.SQLObjectGetDecimal(row_.ItemArray[1]) <= 0)
                            {
                                continue;
                            }

                            mReportRows.Add(new ProductDetails()
                            {
                                ProductID = productId,
                                UnitPriceVatExcl = DBUtils.SQLObjectGetDecimal(row.ItemArray[1]),
                                PreviousUnitPriceVatExcl = DBUtils.SQLObjectGetDecimal(row_.ItemArray[1]),
                                PreviousGrvDateTime = DBUtils.SQLObjectGetDateTime(row_.ItemArray[2]),
                                PreviousGrvOrderNumber = DBUtils.SQLObjectGetString(row_.ItemArray[3]),
                                PreviousGrvSupplierID = DBUtils.SQLObjectGetId(row_.ItemArray[4])
                            });
                            // Only the first qualifying earlier line per selected line is kept.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the header first, then one row per entry in mReportRows, starting at row 2. The
        /// product name and description come from SdhProduct, and the supplier name from
        /// GarletorAccount.
        /// </summary>
        public void GenerateReport(string pOrderNumber, DateTime pDateReceived, string pSupplierName)
        {
            generateHeader();

            // Placeholder text in column 1 of the first data row. The first product row writes its
            // name into the same cell, so the text remains only when there are no matches.
            mExcelView.setCellValue(mRow, 1, "No Matching Products!");

            foreach (ProductDetails prodDet in mReportRows)
            {
                // The column resets for each row, while mRow carries over from the previous row.
                mCol = 1;
                SdhProductModel product = SdhProduct.GetProduct(prodDet.ProductID);

                mExcelView.setCellValue(mRow, mCol++, product.Name);

                mExcelView.setCellValue(mRow, mCol++, product.Description);

                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, prodDet.UnitPriceVatExcl);

                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, prodDet.PreviousUnitPriceVatExcl);

                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, (prodDet.UnitPriceVatExcl - prodDet.PreviousUnitPriceVatExcl));

                mExcelView.setCellFormat(mRow, mCol, "0.00%");
                // The percentage is relative to the current price. For example, current 12.00 and
                // previous 10.00 give 2.00 / 12.00 = 0.1667, shown as 16.67%. When the current
                // price is not positive, the cell gets 0 if the two prices sum to zero, otherwise
                // 1, shown as 100%.
                if (prodDet.UnitPriceVatExcl > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, ((prodDet.UnitPriceVatExcl - prodDet.PreviousUnitPriceVatExcl) / prodDet.UnitPriceVatExcl));
                }
                else if (prodDet.UnitPriceVatExcl + prodDet.PreviousUnitPriceVatExcl == 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, 0);
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, 1);
                }

                mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy HH:mm:ss");
                // The date is written as text in the same pattern as the cell format.
                mExcelView.setCellValue(mRow, mCol++, prodDet.PreviousGrvDateTime.ToString("dd/MM/yyyy HH:mm:ss"));

                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, prodDet.PreviousGrvOrderNumber);

                // The supplier name is looked up by id for each row.
                mExcelView.setCellValue(mRow, mCol++, GarletorAccount.GetAccountName(prodDet.PreviousGrvSupplierID));

                mRow++;
            }
        }

        /// <summary>
        /// Resets the position to row 1, column 1 and writes nine bold, left-aligned column titles
        /// with fixed widths. Their order matches the cells written per row in GenerateReport.
        /// </summary>
        private void generateHeader()
        {
            mCol = 1;
            mRow = 1;

            //Print Headers
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Product code");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Price (Vat excl.)");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Previous Price (Vat excl.)");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Difference");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Difference %");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Previous GRV Date");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Previous GRV Ref");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            // The post-increment moves mRow to 2, so data rows start directly below the titles.
            mExcelView.setCellValue(mRow++, mCol++, "Previous GRV Supplier");
        }
    }
}
