/*
 * Builds an Excel-style "Goods Received per Category" report and converts it into a ReportModel.
 * GoodsReceivedPerCatReport first builds SQL that totals received stock per category, and
 * optionally per subcategory, for each goods-received header. It then streams the result rows into
 * a GRVCategory buffer. Whenever the category or subcategory changes, printCategory writes the
 * buffered block to the shared worksheet and the buffer is reset. Foreign-currency totals are kept
 * per block through getCurrencySymbol, and discount and delivery totals are kept once per order
 * number across the whole report. The worksheet and its row cursor are class fields, so
 * printCategory must run in row order and advances the cursor it is given by ref.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class GoodsReceivedPerCat
    {
        /// <summary>
        /// Worksheet builder created afresh on each report call; printCategory receives it and the
        /// row cursor by ref so every block continues below the previous one.
        /// </summary>
        ClosedXML excelView;
        int row;
        int col;

        /// <summary>
        /// One printed block: the rows of a single category (or category/subcategory pair) plus one
        /// running total per foreign currency; Headers stays null until a foreign-currency row
        /// arrives or the buffer is reset after a block.
        /// </summary>
        private struct GRVCategory
        {
            public List<GRVCategoryRow> Rows;
            public List<GRVCategoryHeader> Headers;
        }

        /// <summary>
        /// Per-currency total for a block, accumulated as the sum of TotalIncl * ForeignRate over
        /// that block's rows in the currency.
        /// </summary>
        private struct GRVCategoryHeader
        {
            public string Symbol;
            public int CurrencyNumber;
            public decimal Total;
        }

        /// <summary>
        /// One grouped query row; UnitsReturnedTax is filled from the TotalTax column, and
        /// CurrencyNumber is -1 when the database value is null.
        /// </summary>
        private struct GRVCategoryRow
        {
            public int CurrencyNumber;
            public DateTime DateReceived;
            public DateTime DateCreated;
            public string OrderNumber;
            public string InvoiceNumber;
            public string Supplier;
            public string StorageArea;
            public string UserName;
            public decimal TotalExcl;
            public decimal UnitsReturnedTax;
            public decimal TotalIncl;
            public decimal ForeignRate;
        }

        public async Task<Infrastructure.Common.Models.ReportModel> GoodsReceivedPerCatReport(DateTime pStartDate, DateTime pEndDate, bool pInclLordaliaVariance, int pCategoryID, int pSubCategoryID, bool pFilterByDateCreated, bool pSplitBySubCategory)
        {
            List<string> description = new List<string>();
            string head = "Goods Received per Category";

            description.Add("This report displays a list of all stock received per category within the user specified time period.");

            // Each call starts a new sheet and resets the cursor to row 1, so values from a
            // previous run do not carry over.
            excelView = new ClosedXML("Goods Received per Category");
            row = 1;
            col = 1;

            string lSql;
            DBParam para;
            List<DBParam> prms = new List<DBParam>();

            string TableName = GarletorCache.GetSharedTableName("SdAccounts");

            // Totals are net of returns: for unit price 10, 5 received, 1 returned and TaxPerc 15,
            // TotalExcl = 50-10 = 40, TotalTax = 7.5-1.5 = 6 and TotalIncl = 57.5-11.5 = 46. The
            // subcategory column and join are added only when splitting, so SC.Name is index 15
            // only in that mode.
            lSql = @"SELECT 
					PT.Name, 
					GH.DateTimeReceived AS TimeReceived, 
					GH.OrderNumber, 
					GH.InvoiceNumber, 
					A.Name AS Supplier, 
					S.Name AS StorageArea, 
					GH.ReceivingUserID,
					SUM(GD.UnitPrice * GD.NumUnitsReceived) - SUM(GD.UnitPrice * GD.NumUnitsReturned) AS TotalExcl,
					SUM((GD.UnitPrice * GD.NumUnitsReceived) * (GD.TaxPerc / 100)) 
							-SUM((GD.UnitPrice * GD.NumUnitsReturned) * (GD.TaxPerc / 100)) AS TotalTax,
					SUM((GD.UnitPrice * GD.NumUnitsReceived) * ((100 + GD.TaxPerc) / 100)) 
							-SUM((GD.UnitPrice * GD.NumUnitsReturned) * ((100 + GD.TaxPerc) / 100)) AS TotalIncl,
					GH.DiscountAmount,
					GH.DeliveryCost,
					GH.CurrencyNumber,
					GH.ForeignRate,
					GH.DateCreated
					" + (pSplitBySubCategory ? ",SC.Name" : "") + @"
			FROM
					GarletorGoodsReceivedDetail GD WITH (NOLOCK)
					INNER JOIN GarletorGoodsReceivedHeader GH WITH (NOLOCK) ON GD.OrderNumber = GH.OrderNumber
					INNER JOIN GarletorProducts P WITH (NOLOCK) ON GD.ProductID = P.ProductID
					INNER JOIN GarletorProductTypes PT WITH (NOLOCK) ON P.ProductTypeID = PT.ProductTypeID
					LEFT JOIN SdAccounts A WITH (NOLOCK) ON GH.SupplierID = A.AccountID
					LEFT JOIN GarletorStorageAreas S WITH (NOLOCK) ON GH.StorageAreaID = S.AreaID
					" + (pSplitBySubCategory ? "LEFT JOIN GarletorSubCategories SC WITH (NOLOCK) ON P.SubCategoryID = SC.SubCategoryID" : "") + @"
			";

            // The date range applies either to when the header was created or to when the goods
            // were received; both cases use the same two parameters.
            if (pFilterByDateCreated)
            {
                lSql += " WHERE GH.DateCreated>=@StartDate AND GH.DateCreated<=@EndDate";
            }
            else
            {
                lSql += " WHERE GH.DateTimeReceived>=@StartDate AND GH.DateTimeReceived<=@EndDate";
            }

            // Zero or negative IDs mean no filter, so no parameter is added for them.
            if (pCategoryID > 0)
            {
                lSql += " AND PT.ProductTypeID=@CategoryID";
                prms.Add(new DBParam() { Name = "@CategoryID", DBType = DbType.Int32, Value = pCategoryID });
            }

            if (pSubCategoryID > 0)
            {
                lSql += " AND P.SubCategoryID=@SubCategoryID";
                prms.Add(new DBParam() { Name = "@SubCategoryID", DBType = DbType.Int32, Value = pSubCategoryID });
            }

            if (!pInclLordaliaVariance)
            {
                // Rows whose order number starts with this prefix are dropped unless the caller
                // asks to include them.
                lSql += " AND GD.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
            }

            // Ordering by category (then subcategory) keeps each group contiguous, which the
            // change detection in the loop below relies on; without it a category could be printed
            // as several blocks.
            lSql += " GROUP BY PT.Name,GH.DateTimeReceived,GH.OrderNumber,GH.InvoiceNumber,A.Name,S.Name,GH.ReceivingUserID,GH.DiscountAmount,GH.DeliveryCost,GH.CurrencyNumber,GH.ForeignRate,GH.DateCreated" + (pSplitBySubCategory ? ",SC.Name" : "") + @" ORDER BY PT.Name" + (pSplitBySubCategory ? ",SC.Name" : "");

            para = new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date };
            prms.Add(para);

            // Extends the end date to the last second of that day, so a range ending on a given
            // day still includes receipts made late that day.
            para = new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
            prms.Add(para);

            DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSql, prms));

            string lHoldingGroupName = "";
            string lHoldingSubGroupName = "";
            // When splitting by subcategory, this becomes true while later subcategories of the
            // same category are printed, so their blocks get no repeated category heading.
            bool isFirst = false;
            decimal discount = 0, serviceCharge = 0;
            // Order numbers already counted for discount and delivery cost; the list is shared
            // across all groups, so an order spread over several categories is counted only once.
            List<string> orderNums = new List<string>();
            List<SdhCurrencyModel> currencies = null;
            List<CurrencyCodes.CurrencyCode> codes = null;
            GRVCategory category = new GRVCategory();
            category.Rows = new List<GRVCategoryRow>();

            foreach (DataRow dataRow in table.Rows)
            {
                // Index Map
                //----------
                // 0  - PT.Name
                // 1  - GH.DateTimeReceived
                // 2  - GH.OrderNumber
                // 3  - GH.InvoiceNumber
                // 4  - A.Name
                // 5  - S.Name
                // 6  - GH.ReceivingUserID
                // 7  - TotalExcl
                // 8  - TotalTax
                // 9  - TotalIncl
                // 10 - GH.DiscountAmount
                // 11 - GH.DeliveryCost
                // 12 - GH.CurrencyNumber
                // 13 - GH.ForeignRate
                // 14 - GH.DateCreated
                // 15 - SC.Name

                // Parse query results
                string groupName = DBUtils.SQLObjectGetString(dataRow[0]);
                // Index 15 exists only when the query selected SC.Name; missing or blank
                // subcategories are shown as "None".
                string subGroupName = ((pSplitBySubCategory) ? DBUtils.SQLObjectGetString(dataRow[15]) : string.Empty);
                if (pSplitBySubCategory && string.IsNullOrWhiteSpace(subGroupName))
                {
                    subGroupName = "None";
                }
                // Null currency becomes -1, and the later "> 0" checks treat it like currency 0,
                // with no foreign-currency column.
                int currencyNumber = (dataRow[12] == DBNull.Value) ? -1 : Convert.ToInt32(dataRow[12]);

                // Check if end of group
                bool itemGroupHasChanged = groupName != lHoldingGroupName;
                bool itemSubGroupHasChanged = subGroupName != lHoldingSubGroupName;
                // The empty holding name skips printing on the first row; afterwards any category
                // or subcategory change flushes the buffered block before the current row is
                // stored.
                if (!string.IsNullOrEmpty(lHoldingGroupName) && (itemGroupHasChanged || itemSubGroupHasChanged))
                {
                    // Print Group
                    printCategory(ref excelView, ref row, category, false, (!isFirst) ? lHoldingGroupName : "", lHoldingSubGroupName);

                    // If new group, we are no longer considered the first group
                    if (pSplitBySubCategory)
                    {
                        // For example, with category A split into subcategories X and Y, printing
                        // X sets this to true because the next row is still A, so Y prints without
                        // the A heading; moving on to B sets it back to false.
                        isFirst = (!itemGroupHasChanged);
                    }

                    // Reset row 
                    category = new GRVCategory();
                    category.Rows = new List<GRVCategoryRow>();
                    // Headers is created here so later blocks start with an empty list rather than
                    // null.
                    category.Headers = new List<GRVCategoryHeader>();
                }

                // Save row
                GRVCategoryRow catRow = new GRVCategoryRow();
                catRow.CurrencyNumber = currencyNumber;
                catRow.DateReceived = DBUtils.SQLObjectGetDateTime(dataRow[1]);
                catRow.DateCreated = DBUtils.SQLObjectGetDateTime(dataRow[14]);
                catRow.OrderNumber = DBUtils.SQLObjectGetString(dataRow[2]);
                catRow.InvoiceNumber = DBUtils.SQLObjectGetString(dataRow[3]);
                catRow.Supplier = DBUtils.SQLObjectGetString(dataRow[4]);
                catRow.StorageArea = DBUtils.SQLObjectGetString(dataRow[5]);
                // The grouped query returns only the receiving user's ID; the display name is
                // looked up per row.
                catRow.UserName = SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(dataRow[6]));
                catRow.TotalExcl = DBUtils.SQLObjectGetDecimal(dataRow[7]);
                catRow.UnitsReturnedTax = DBUtils.SQLObjectGetDecimal(dataRow[8]);
                catRow.TotalIncl = DBUtils.SQLObjectGetDecimal(dataRow[9]);
                catRow.ForeignRate = DBUtils.SQLObjectGetDecimal(dataRow[13]);
                category.Rows.Add(catRow);

                // Calculate Currency totals
                if (currencyNumber > 0)
                {
                    // Get Currency symbol
                    string symbol = getCurrencySymbol(ref currencies, ref codes, currencyNumber);

                    // Check if totals header exists
                    if (GarletorCache.ListIsNullOrEmpty(category.Headers))
                    {
                        category.Headers = new List<GRVCategoryHeader>();
                    }

                    // Add or Update
                    bool headerExists = false;
                    // Updates the existing total for this currency, or appends a new header. The
                    // struct is copied out, changed and written back, because modifying a list
                    // element in place would only change a copy.
                    for (int i = 0; i < category.Headers.Count; i++)
                    {
                        if (category.Headers[i].CurrencyNumber == catRow.CurrencyNumber)
                        {
                            headerExists = true;
                            GRVCategoryHeader header = category.Headers[i];
                            // For example, TotalIncl 100 at rate 0.5 adds 50; a second row of 40
                            // in the same currency brings the total to 70.
                            header.Total += (catRow.TotalIncl * catRow.ForeignRate);
                            category.Headers[i] = header;
                            break;
                        }
                    }
                    if (!headerExists)
                    {
                        // Add
                        category.Headers.Add(new GRVCategoryHeader() { CurrencyNumber = catRow.CurrencyNumber, Symbol = symbol, Total = catRow.TotalIncl * catRow.ForeignRate });
                    }
                }

                // Calculate Discounts and Service Charge
                if (!orderNums.Contains(catRow.OrderNumber))
                {
                    // Discount and delivery come from the header, so they are repeated on every
                    // category row of the order and must be added only on its first appearance.
                    orderNums.Add(catRow.OrderNumber);
                    discount += DBUtils.SQLObjectGetDecimal(dataRow[10]);
                    serviceCharge += DBUtils.SQLObjectGetDecimal(dataRow[11]);
                }

                lHoldingGroupName = groupName;
                lHoldingSubGroupName = subGroupName;
            }

            // With no rows nothing is printed, not even the trailer lines; the sheet is still
            // converted and returned.
            if (table.Rows.Count > 0)
            {
                // Print Last Group
                printCategory(ref excelView, ref row, category, true, lHoldingGroupName, lHoldingSubGroupName);

                // Discount and service charge
                row++;
                row++;
                excelView.setCellValue(row, 1, "Total Delivery Charges");
                excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
                excelView.setCellValue(row, 2, serviceCharge);

                row++;
                excelView.setCellValue(row, 1, "Total Discount");
                excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
                // The discount is always shown as a negative figure: a stored 15 or -15 both print
                // as -15.
                excelView.setCellValue(row, 2, (-Math.Abs(discount)));
            }

            // Converts the filled sheet, title, description and requested range into the returned
            // report model.
            return Converter.ConvertFromExcel(excelView, head, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Looks the number up first in the cached currency list and then in the standard currency
        /// codes, returning the first symbol that matches or an empty string.
        /// </summary>
        private string getCurrencySymbol(ref List<SdhCurrencyModel> pCurrencies, ref List<CurrencyCodes.CurrencyCode> pCodes, int pCurrencyNumber)
        {
            if (pCurrencies == null)
            {
                // Loads the cached currency list only on the first call in a run; later calls
                // reuse the list held by the caller's variable.
                pCurrencies = GarletorCache.Currencies;
            }

            if (!GarletorCache.ListIsNullOrEmpty(pCurrencies))
            {
                for (int i = 0; i < pCurrencies.Count; i++)
                {
                    if (pCurrencies[i].CurrencyNumber == pCurrencyNumber)
                    {
                        return pCurrencies[i].Symbol;
                    }
                }
            }

            // The fallback code list is reloaded on every call that reaches this point.
            pCodes = GarletorCache.CurrencyCodes.CurrCodes;
            for (int i = 0; i < pCodes.Count; i++)
            {
                if (pCodes[i].Number == pCurrencyNumber)
                {
                    return pCodes[i].Symbol;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes one block: optional category and subcategory heading lines, a grey column-header
        /// row, one line per row, and a bold totals row. It then leaves row two lines past the
        /// totals row.
        /// </summary>
        private void printCategory(ref ClosedXML pExcelView, ref int row, GRVCategory pCategory, bool pIsLastGroup, string pCategoryName, string pSubCategoryName = "")
        {
            int column = 1;

            // With both names, a bold upper-case category line is followed by a subcategory line
            // marked with "*". With only a subcategory, that line is written on the current row,
            // which is the blank row left by the previous block.
            if (!string.IsNullOrEmpty(pCategoryName) && !string.IsNullOrEmpty(pSubCategoryName))
            {
                row++;
                pExcelView.setRowFontBold(row);
                pExcelView.setCellValue(row, column, pCategoryName.ToUpper());
                row++;
                pExcelView.setCellValue(row, column, pSubCategoryName + "*");
            }
            else if (!string.IsNullOrEmpty(pCategoryName) && string.IsNullOrEmpty(pSubCategoryName))
            {
                row++;
                pExcelView.setRowFontBold(row);
                pExcelView.setCellValue(row, column, pCategoryName.ToUpper());
            }
            else if (string.IsNullOrEmpty(pCategoryName) && !string.IsNullOrEmpty(pSubCategoryName))
            {
                pExcelView.setCellValue(row, column, pSubCategoryName + "*");
            }
            row++;
            // Registers this row as a column-header row of the sheet and makes it bold.
            pExcelView.addRowToColumnHeadersRange(row);
            pExcelView.setRowFontBold(row);

            string lCurFormat = pExcelView.getCurrencyFormat();

            // Ten fixed columns, with Delivery at 1 through Category Total (Incl.) at 10; any
            // foreign-currency columns follow from 11 in the order the currencies first appeared
            // in the block.
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Delivery", 20, XLDrawingHorizontalAlignment.Left, false, "dd/MM/yyyy HH:mm");
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Date Created", 20, XLDrawingHorizontalAlignment.Left, false, "dd/MM/yyyy HH:mm");
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Order Number", 25, XLDrawingHorizontalAlignment.Left, false);
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Invoice Number", 14, XLDrawingHorizontalAlignment.Left, false);
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Supplier", 15, XLDrawingHorizontalAlignment.Left, false);
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Storage Area", 12, XLDrawingHorizontalAlignment.Left, false);
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Receiving User", 15, XLDrawingHorizontalAlignment.Left, false);
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Category Total (Excl.)", 16, XLDrawingHorizontalAlignment.Right, true, lCurFormat);
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Tax Total", 16, XLDrawingHorizontalAlignment.Right, true, lCurFormat);
            setHeaderCell(pExcelView, pIsLastGroup, row, column++, "Category Total (Incl.)", 16, XLDrawingHorizontalAlignment.Right, true, lCurFormat);

            // Print foreign currency category totals
            if (!GarletorCache.ListIsNullOrEmpty(pCategory.Headers))
            {
                for (int i = 0; i < pCategory.Headers.Count; i++)
                {
                    pExcelView.setColWidth(column, 15);
                    pExcelView.setColFontSize(column, 8);
                    pExcelView.setCellColor(row, column, Color.LightGray);
                    pExcelView.setCellAlignment(row, column, XLDrawingHorizontalAlignment.Right);
                    pExcelView.setCellValue(row, column, "Category Total (Incl.)" + "(" + pCategory.Headers[i].Symbol + ")");
                    column++;
                }
            }

            column = 1;
            row++;

            decimal excel_TotalExcl = 0;
            decimal excel_TotalTax = 0;
            decimal excel_TotalIncl = 0;
            decimal excl = 0;
            decimal taxtotal = 0;
            decimal incl = 0;
            for (int i = 0; i < pCategory.Rows.Count; i++)
            {
                // Dates that are not later than the SQL minimum date, such as the value an empty
                // DateCreated reads as, are printed as a blank cell instead of that date.
                DateTime lSqlMinDate = new DateTime(SqlDateTime.MinValue.Value.Year, SqlDateTime.MinValue.Value.Month, SqlDateTime.MinValue.Value.Day, 0, 0, 0);
                DateTime lDateCreated = pCategory.Rows[i].DateCreated;
                string lDateCreatedString = (DateTime.Compare(lDateCreated, lSqlMinDate) > 0) ? lDateCreated.ToString() : "";

                column = 1;

                pExcelView.setCellValue(row, column++, pCategory.Rows[i].DateReceived);
                pExcelView.setCellValue(row, column++, lDateCreatedString);
                pExcelView.setCellValue(row, column++, pCategory.Rows[i].OrderNumber);
                pExcelView.setCellValue(row, column++, pCategory.Rows[i].InvoiceNumber);
                pExcelView.setCellValue(row, column++, pCategory.Rows[i].Supplier);
                pExcelView.setCellValue(row, column++, pCategory.Rows[i].StorageArea);
                pExcelView.setCellValue(row, column++, pCategory.Rows[i].UserName);
                excl = pCategory.Rows[i].TotalExcl;
                excel_TotalExcl += excl;
                pExcelView.setCellAlignment(row, column, XLDrawingHorizontalAlignment.Right);
                pExcelView.setCellFormat(row, column, pExcelView.getCurrencyFormat());
                pExcelView.setCellValue(row, column++, excl);
                taxtotal = pCategory.Rows[i].UnitsReturnedTax;
                excel_TotalTax += taxtotal;
                pExcelView.setCellAlignment(row, column, XLDrawingHorizontalAlignment.Right);
                pExcelView.setCellFormat(row, column, pExcelView.getCurrencyFormat());
                pExcelView.setCellValue(row, column++, taxtotal);
                incl = pCategory.Rows[i].TotalIncl;
                excel_TotalIncl += incl;
                pExcelView.setCellAlignment(row, column, XLDrawingHorizontalAlignment.Right);
                pExcelView.setCellFormat(row, column, pExcelView.getCurrencyFormat());
                pExcelView.setCellValue(row, column++, incl);
                // After the incl column, column points at 11, the first foreign-currency column.
                pExcelView.setCellAlignment(row, column, XLDrawingHorizontalAlignment.Right);

                // Print foreign currency amount
                if (pCategory.Rows[i].CurrencyNumber > 0)
                {
                    // Skips one column for each header that is not this row's currency, so the
                    // amount lands under its own heading. With headers [EUR, USD], a USD row skips
                    // column 11 and writes in column 12.
                    for (int j = 0; j < pCategory.Headers.Count; j++)
                    {
                        if (pCategory.Headers[j].CurrencyNumber != pCategory.Rows[i].CurrencyNumber)
                        {
                            column++;
                        }
                        else
                        {
                            pExcelView.setCellAlignment(row, column, XLDrawingHorizontalAlignment.Right);
                            pExcelView.setCellFormat(row, column, pExcelView.getCurrencyFormat(pCategory.Headers[j].Symbol));
                            // This uses the row's own rate, so the values printed in a column add
                            // up to that header's Total.
                            pExcelView.setCellValue(row, column++, incl * pCategory.Rows[i].ForeignRate);
                        }
                    }
                }

                row++;
            }

            pExcelView.setRowFontBold(row);
            // The block totals are written at fixed columns 7 to 10, matching the fixed header
            // layout above.
            pExcelView.setCellValue(row, 7, "Totals :");
            pExcelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Right);
            pExcelView.setCellValue(row, 8, excel_TotalExcl);
            pExcelView.setCellAlignment(row, 9, XLDrawingHorizontalAlignment.Right);
            pExcelView.setCellValue(row, 9, excel_TotalTax);
            pExcelView.setCellAlignment(row, 10, XLDrawingHorizontalAlignment.Right);
            pExcelView.setCellValue(row, 10, excel_TotalIncl);

            // Foreign Currency Rate Totals
            if (!GarletorCache.ListIsNullOrEmpty(pCategory.Headers))
            {
                // Per-currency totals start at column 11 in the same order as the headers, lining
                // up with the amounts printed in each row.
                column = 11;
                for (int i = 0; i < pCategory.Headers.Count; i++)
                {
                    pExcelView.setCellAlignment(row, column, XLDrawingHorizontalAlignment.Right);
                    pExcelView.setCellFormat(row, column, pExcelView.getCurrencyFormat(pCategory.Headers[i].Symbol));
                    pExcelView.setCellValue(row, column, pCategory.Headers[i].Total);
                    column++;
                }
            }

            // Two increments leave a blank row after the totals, so the next block's heading
            // starts one row further down.
            row++;
            row++;
        }

        /// <summary>
        /// Always writes grey header text in the given cell. Only when pApplyColumnStyles is true
        /// (the last block) does it also set column width, size-8 font and any number format.
        /// Right-aligned columns align only this cell, while left-aligned ones also set the
        /// column's alignment when styles apply.
        /// </summary>
        private void setHeaderCell(ClosedXML pExcelView, bool pApplyColumnStyles, int pRow, int pCol, string pText, int pWidth, XLDrawingHorizontalAlignment pAlignment, bool pAlignCellOnly, string pColFormat = null)
        {
            if (pApplyColumnStyles)
            {
                pExcelView.setColWidth(pCol, pWidth);
                pExcelView.setColFontSize(pCol, 8);
                if (!string.IsNullOrEmpty(pColFormat))
                {
                    pExcelView.setColFormat(pCol, pColFormat);
                }
            }
            pExcelView.setCellColor(pRow, pCol, Color.LightGray);
            if (pAlignCellOnly)
            {
                pExcelView.setCellAlignment(pRow, pCol, pAlignment);
            }
            else
            {
                if (pApplyColumnStyles)
                {
                    pExcelView.setColAlignment(pCol, pAlignment);
                }
            }
            pExcelView.setCellValue(pRow, pCol, pText);
        }
    }
}
