/*
 * Builds a one-sheet spreadsheet of stock on hand for a single stock close and returns it either
 * as a ReportModel for viewing or as raw bytes. The constructor does all the work up front.
 * setupExcel writes a fifteen-column header row, then generateReport loads the close's product
 * lines and writes one row for each, under a "Non-Bulk Products" and a "Bulk Products" heading.
 * Both steps share the mRow/mCol cursor, so the header has to be written first. GetViewer and
 * GetBytes only read the finished sheet.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;

namespace TorteBex.POS_And_Stock
{
    public class StockClose
    {
        private readonly ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by setupExcel and generateReport. Each value goes to (mRow, mCol),
        /// and the methods advance this cursor instead of passing positions to each other.
        /// </summary>
        private int mRow, mCol;
        private readonly string mReportName;
        private readonly int mStockCloseID;

        public StockClose(int pStockCloseID)
        {
            mStockCloseID = pStockCloseID;
            // Also the title handed to Converter in GetViewer; for example, ID 12 gives "Stock
            // Close: 12".
            mReportName = "Stock Close: " + pStockCloseID.ToString();
            // The wrapper receives the name with colons turned into hyphens, for example "Stock
            // Close- 12", while mReportName keeps the colon.
            mExcelView = new ClosedXML(mReportName.Replace(':', '-'));
            mRow = 1; mCol = 1;

            setupExcel();
            // Blocks on the async load so the sheet is complete when the constructor returns. A
            // failure while loading surfaces from the constructor, wrapped in an
            // AggregateException by Task.Wait.
            generateReport().Wait();
        }

        /// <summary>
        /// Sets column-wide width, font size 8, alignment and, for the money columns, the currency
        /// format, so generateReport only has to write values. The fifteen labels are written in
        /// order into row 1.
        /// </summary>
        private void setupExcel()
        {
            //print header row
            mCol = 1; mRow = 1;

            // Only the header row is bolded here; the group headings get their own bold calls in
            // generateReport.
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product Description");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Storage Area");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Full Master Units");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellValue(mRow, mCol, "Smaller Units (Excludes Full Units)");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Total Smaller Units (Smaller + Full)");
            mCol++;

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Total Cost Value (Excl.)");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Average Cost Price (Excl.)");
            mCol++;

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Last Cost Price (Excl.)");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Selling Price (Excl.)");
            mCol++;

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Total Selling Value (Excl.)");
            mCol++;

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Gross Profit (Excl.) / Smaller Unit");
            mCol++;

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Gross Profit (Excl.)");
            mCol++;

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Gross Profit % / Smaller Unit");
            mCol++;

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Gross Profit % (Excl.)");

            // Leaves mRow at 3, so row 2 stays blank between the header and the "Non-Bulk
            // Products" heading that generateReport writes next.
            mRow++; mRow++;
        }

        /// <summary>
        /// Appends one row per loaded line, in the order Load returns them. For each line it
        /// fetches the product record, and the smaller-unit product when SmallUnitsProductID is
        /// positive, to build the text and unit columns. The cost, selling and profit figures come
        /// straight from the loaded line.
        /// </summary>
        private async System.Threading.Tasks.Task generateReport()
        {
            List<StockCloseProduct> lProducts = await BelraBex.StockCloseOnHandDetails.Load(mStockCloseID);

            mCol = 1;
            // Flips once, at the first bulk product, so the "Bulk Products" heading is written
            // only once. Every row after that sits under it, so the grouping depends on Load
            // returning non-bulk lines before bulk ones.
            bool lBulkPassed = false;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Non-Bulk Products");
            mRow++;

            foreach (StockCloseProduct lProduct in lProducts)
            {
                mCol = 1;
                SdhProductModel lProductDetails = BelraBex.SdhProduct.GetProduct(lProduct.ProductID);
                SdhProductModel lSmallUnitsProduct = null;

                // IDs of zero or below leave lSmallUnitsProduct null; the later null checks and
                // the SmallUnitsProductID < 0 tests depend on this.
                if (lProductDetails.SmallUnitsProductID > 0)
                {
                    lSmallUnitsProduct = BelraBex.SdhProduct.GetProduct(lProductDetails.SmallUnitsProductID);
                }

                if ((!lBulkPassed) && (lProductDetails.IsBulkProduct))
                {
                    lBulkPassed = true;
                    // Skips a row so a blank line separates the last non-bulk row from the bulk
                    // heading.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Bulk Products");
                    mRow++;
                }

                mExcelView.setCellValue(mRow, mCol++, lProductDetails.Name);
                mExcelView.setCellValue(mRow, mCol++, lProductDetails.Description);
                mExcelView.setCellValue(mRow, mCol++, BelraBex.StorageArea.GetStorageAreaName(lProduct.StorageAreaID));
                // Shows the master quantity with up to four decimals and no trailing zeros, for
                // example 2.5 becomes "2.5 x " followed by the product's measurement text.
                mExcelView.setCellValue(mRow, mCol++
                    , lProduct.MasterUnits.ToString("0.####") + " x " + BelraBex.SdhProduct.GetProductMeasurementString(lProductDetails)
                    );

                // The " x ..." suffix appears only when a smaller-unit product was found;
                // otherwise the column holds just the number.
                mExcelView.setCellValue(mRow, mCol++
                    , lProduct.SmallerUnits.ToString("0.####") + (lSmallUnitsProduct != null ? " x " + BelraBex.SdhProduct.GetProductMeasurementString(lSmallUnitsProduct) : "")
                    );

                string lMeasurementType;

                // Builds the unit label for the total column. Volume and weight products without a
                // smaller-unit product get a unit derived from SalesQuantity, and bulk ones get a
                // fixed one litre or one kilogram. Every other product falls to the last branch.
                if ((lProductDetails.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementTypes.Volume) && (lProductDetails.SmallUnitsProductID < 0))
                {
                    if (lProductDetails.IsBulkProduct)
                    {
                        lMeasurementType = " x 1 litre";
                    }
                    else
                    {
                        // SalesQuantity is read as millilitres: 250 gives " x 250 ml". Values of
                        // 1000 or more are divided by 1000 and labelled litre, so 2000 gives " x 2
                        // litre".
                        lMeasurementType = " x " +
                            (
                            lProductDetails.SalesQuantity < 1000
                            ?
                            lProductDetails.SalesQuantity.ToString() + " ml"
                            :
                            (lProductDetails.SalesQuantity / 1000).ToString() + " litre"
                            );
                    }
                }
                else if ((lProductDetails.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementTypes.Weight) && (lProductDetails.SmallUnitsProductID < 0))
                {
                    if (lProductDetails.IsBulkProduct)
                    {
                        lMeasurementType = " x 1 kg";
                    }
                    else
                    {
                        // SalesQuantity is read as milligrams: 500 gives " x 500 mg", 250000 gives
                        // " x 250 g" and 2000000 gives " x 2 kg".
                        lMeasurementType = " x " +
                            (
                            lProductDetails.SalesQuantity < 1000000
                            ?
                            (
                            lProductDetails.SalesQuantity > 999
                            ?
                            (lProductDetails.SalesQuantity / 1000).ToString() + " g"
                            :
                            lProductDetails.SalesQuantity.ToString() + " mg"
                            )
                            :
                            (lProductDetails.SalesQuantity / 1000000).ToString() + " kg"
                            );
                    }
                }
                else
                {
                    // Products with a smaller-unit product are labelled with that product's name.
                    // The rest use SdhProduct's measurement type text, including volume or weight
                    // products whose SmallUnitsProductID is exactly 0.
                    lMeasurementType =
                            (lSmallUnitsProduct != null
                            ?
                            " x " + lSmallUnitsProduct.Name
                            :
                            " " + BelraBex.SdhProduct.GetProductMeasurementTypeString(lProductDetails.ProductID)
                            );
                }

                mExcelView.setCellValue(mRow, mCol++
                    , lProduct.TotalMasterAndSmallerUnits.ToString("0.####") +
                    lMeasurementType
                    );

                // Money values are written as two-decimal strings, not as numbers.
                mExcelView.setCellValue(mRow, mCol++, lProduct.TotalCostPriceExcl.ToString("0.00"));
                mExcelView.setCellValue(mRow, mCol++, lProduct.AverageCostPriceExcl.ToString("0.00"));
                mExcelView.setCellValue(mRow, mCol++, lProduct.LastCostPriceExcl.ToString("0.00"));

                // A selling price of -1 marks an unset price, and both the unit and total selling
                // columns then read "Not Specified". The profit columns are still written from the
                // loaded values.
                if (lProduct.SellingPriceExcl == -1)
                {
                    mExcelView.setCellValue(mRow, mCol++, "Not Specified");
                    mExcelView.setCellValue(mRow, mCol++, "Not Specified");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, lProduct.SellingPriceExcl.ToString("0.00"));
                    mExcelView.setCellValue(mRow, mCol++, lProduct.TotalSellingPriceExcl.ToString("0.00"));
                }

                mExcelView.setCellValue(mRow, mCol++, lProduct.GrossProfitSmallerUnitExcl.ToString("0.00"));
                mExcelView.setCellValue(mRow, mCol++, lProduct.GrossProfitExcl.ToString("0.00"));
                // The percentage comes in as a plain number and "%" is appended to the text, so 35
                // becomes "35.00%".
                mExcelView.setCellValue(mRow, mCol++, lProduct.GrossProfitPercSmallerUnit.ToString("0.00") + "%");
                mExcelView.setCellValue(mRow, mCol++, lProduct.GrossProfitPerc.ToString("0.00") + "%");

                mRow++;
            }
        }

        /// <summary>
        /// This report has no subheadings; the single description line is what GetViewer passes to
        /// the converter.
        /// </summary>
        private void getHeaderAndDescription(out List<string> subHeadings, out List<string> description)
        {
            description = new List<string>();
            subHeadings = new List<string>();

            description.Add("This report produces an analysis of your stock on hand at the time the close was created.");
        }

        /// <summary>
        /// Hands the built sheet, its title and its description to Converter. Both date arguments
        /// are the current date at the time of the call, not the date of the close.
        /// </summary>
        public ReportModel GetViewer()
        {
            List<string> lSubHeading, lDescription;

            getHeaderAndDescription(out lSubHeading, out lDescription);

            return
                Converter.ConvertFromExcel(mExcelView, mReportName, lSubHeading
                , lDescription, Methods.GetCurrentDate(), Methods.GetCurrentDate()
                , true
                );
        }

        /// <summary>
        /// Returns the sheet as the constructor built it, so repeated calls give the same content.
        /// </summary>
        public Byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
         }

    }
}
