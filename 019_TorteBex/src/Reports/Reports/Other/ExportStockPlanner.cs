/*
 * Builds a stock planner sheet and returns it as a ReportModel, creating a fresh sheet on every
 * call. It writes a title naming the user, then a bold column header row, then one row per visible
 * product. Cell values are written in the same column order as the headers. The rows are coloured
 * by stock status. GetBytes reads the sheet from the most recent GenerateStockPlanner call, so it
 * must be called after GenerateStockPlanner.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Drawing;
using static TorteBex.ReportConverter.Converter;

namespace TorteBex.Other
{
    public class ExportStockPlanner
    {
        private ClosedXML mExcel;
        private int mRow = 1;
        private int mCol = 1;
        private Font mFontBold = new Font(FontFamily.GenericMonospace, 9, FontStyle.Bold);

        public ReportModel GenerateStockPlanner(int pActiveUserID, List<StockPlannerProductList> pStockPlannerList)
        {
            string _rptTitle = "Stock Planner - " + SdlUser.UserDisplayName(pActiveUserID);

            // Creating the sheet and resetting the cursors on each call lets one instance generate
            // again without leftover rows.
            mExcel = new ClosedXML("Quotes");
            mCol = 1;
            mRow = 1;

            // setHeader returns a row number, which becomes the cursor. The column headers are
            // then written on the row after it.
            mRow = mExcel.setHeader(_rptTitle);
            mExcel.setRowFontSize(mRow, 10);

            printColumns();
            printRows(pStockPlannerList);

            // ConvertFromExcel receives an empty list and the current date as both dates.
            return ConvertFromExcel(mExcel, _rptTitle, new List<string>(), Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        private void printColumns()
        {
            // Moves off the title row before writing, and registers this row as the column header
            // range.
            mRow++;
            mExcel.setRowFontSize(mRow, 10);
            mCol = 1;
            mExcel.addRowToColumnHeadersRange(mRow);
            mExcel.setRowFontBold(mRow);

            // Each of the eight columns is set left-aligned and 20 wide before its header cell is
            // written.
            mExcel.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Category");

            mExcel.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Sub Category");

            mExcel.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Product Code");

            mExcel.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Description");

            mExcel.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Storage Area(s)");

            mExcel.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "On Hand");

            mExcel.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Re-Order Level");

            mExcel.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Order Qty");

            // Leaves mRow on the first data row, which printRows writes to without advancing
            // first.
            mRow++;
        }

        private void printRows(List<StockPlannerProductList> pStockPlannerList)
        {
            // Hidden products are skipped without using a row, so the visible ones stay
            // contiguous.
            foreach (StockPlannerProductList splProd in pStockPlannerList)
                if (splProd.Visible)
                {
                    mCol = 1;
                    mExcel.setRowFontSize(mRow, 8);
                    mExcel.setCellValue(mRow, mCol++, splProd.ProductTypeName);
                    mExcel.setCellValue(mRow, mCol++, splProd.SubCategory);
                    mExcel.setCellValue(mRow, mCol++, splProd.ProductName);
                    mExcel.setCellValue(mRow, mCol++, splProd.ProductDescription);
                    mExcel.setCellValue(mRow, mCol++, splProd.StorageAreas);
                    mExcel.setCellValue(mRow, mCol++, splProd.StockOnHand);
                    mExcel.setCellValue(mRow, mCol++, splProd.ReOrderLevel);
                    mExcel.setCellValue(mRow, mCol++, splProd.OrderQty);

                    // The order sets precedence: negative stock shows red even when ReOrderedStock
                    // is also true, and orange applies only when the stock isn't negative.
                    if (splProd.NegativeStock)
                        mExcel.setRowFontColor(mRow, Color.Red);
                    else if (splProd.ReOrderedStock)
                        mExcel.setRowFontColor(mRow, Color.Orange);
                    else
                        mExcel.setRowFontColor(mRow, Color.Black);

                    // Advances only after a visible product has been written.
                    mRow++;
                }
        }

        /// <summary>
        /// mExcel is only assigned in GenerateStockPlanner, so this relies on that call having been
        /// made.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcel.GetAsStreamBytes();
        }
    }
}
