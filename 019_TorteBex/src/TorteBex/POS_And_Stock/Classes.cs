/*
 * Builds the "Goods Received" spreadsheet report, either for one order number or for a date range
 * with optional employee and variance-order filters. Each public entry point runs three queries:
 * goods-received headers, their detail lines, and per-order returned values. It then hands the
 * three tables to printReport. printReport groups the lines by order number and writes one block
 * per order into a ClosedXML sheet, tracking its position in the shared row and col fields. The
 * sheet is then converted to a ReportModel. The queries and printReport agree on column positions,
 * so reordering a SELECT list changes what lands in each cell.
 */
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Data.SqlTypes;
using System.Drawing;

namespace TorteBex.POS_And_Stock
{
    public class GoodsReceived
    {
        /// <summary>
        /// Sheet under construction plus a row/col write cursor. printReport replaces all three on
        /// every call, so calls on one instance must not overlap.
        /// </summary>
        private ClosedXML excelView;
        private int row;
        private int col;

        /// <summary>
        /// Cache entry per product ID: the loaded product and its measurement label. It is a
        /// struct, so TryGetValue hands back a copy.
        /// </summary>
        private struct ProductStruct
        {
            public SdhProductModel Product;
            public string MeasurementString;
        }

        /// <summary>
        /// Single-order variant: header, lines and returns are all filtered by the same trimmed
        /// order number. The current date is passed as both start and end date, and sub-headers are
        /// removed from the result.
        /// </summary>
        public async Task<ReportModel> SelectedGoodsReceivedReport(string pOrderNumber)
        {
            var dtHeader = await getSelectedHeaderData(pOrderNumber);
            // The variance flag is passed as null here, but the order-number branch of
            // getDetailData never reads it.
            var dtDetails = await getDetailData(null, pOrderNumber);
            var dtReturnedTotals = await getReturnedTotals(pOrderNumber);
            var now = Methods.GetCurrentDate();
            return printReport(dtHeader, dtDetails, dtReturnedTotals, now, now, true);
        }

        /// <summary>
        /// Date-range variant. The start and end dates feed all three queries and also the report's
        /// date range. pByDate only changes header ordering. pEmployee of 0 or less means all
        /// users.
        /// </summary>
        public async Task<ReportModel> GoodsReceivedReport(
            DateTime pStartDate, DateTime pEndDate, bool pByDate, bool pLordaliaVariance, int pEmployee, bool pFilterByDateCreated)
        {
            var dtHeader = await getHeaderData(pLordaliaVariance, pByDate, pStartDate, pEndDate, pFilterByDateCreated,
                pEmployee);
            // The bool flag converts to bool?, so in this path only an explicit false adds the
            // variance-order exclusion to the detail query.
            var dtDetail = await getDetailData(pLordaliaVariance, null, pStartDate, pEndDate, pFilterByDateCreated, pEmployee);
            // Returned totals are not filtered by employee or variance here. printReport only
            // reads them by the order numbers of printed headers, so rows for other orders are
            // never used.
            var dtReturnedTotals = await getReturnedTotals(null, pStartDate, pEndDate, pFilterByDateCreated);
            return printReport(dtHeader, dtDetail, dtReturnedTotals, pStartDate, pEndDate, false);
        }

        /// <summary>
        /// Loads the header for one order. pOrderNumber must be non-null because Trim is called on
        /// it. No ORDER BY is added, unlike the range query.
        /// </summary>
        private async Task<DataTable> getSelectedHeaderData(string pOrderNumber)
        {
            var lParams = new List<DBParam>();
            var lSelect = getHeaderSelectStr();
            lSelect += " WHERE OrderNumber = @OrderNumber";
            var dbParam = new DBParam
            {
                Name = "@OrderNumber",
                DBType = DbType.String,
                Value = pOrderNumber.Trim()
            };
            lParams.Add(dbParam);
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSelect, lParams));
        }

        /// <summary>
        /// Loads headers in the date range. The WHERE text from createHeaderWhereStr already ends
        /// in ORDER BY, so it must be appended last.
        /// </summary>
        private async Task<DataTable> getHeaderData(bool pLordaliaVariance, bool pByDate, DateTime pStartDate, DateTime pEndDate, bool pFilterByDateCreated,
            int pEmployee)
        {
            var lParams = new List<DBParam>();
            var lSelect = getHeaderSelectStr();
            var lWhere = createHeaderWhereStr(pLordaliaVariance, pByDate, pStartDate, pEndDate, pFilterByDateCreated,
                pEmployee);
            lSelect += " WHERE " + lWhere;
            var dbParam = new DBParam {Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date};
            lParams.Add(dbParam);
            // Makes the end date inclusive of the whole day: an end date of day D becomes D at
            // 23:59:59, matched by the <= in the WHERE.
            dbParam = new DBParam {Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1)};
            lParams.Add(dbParam);
            // Added only when the WHERE string references @EmployeeID, which uses the same
            // pEmployee > 0 test.
            if (pEmployee > 0)
            {
                dbParam = new DBParam {Name = "@EmployeeID", DBType = DbType.Int32, Value = pEmployee};
                lParams.Add(dbParam);
            }
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSelect, lParams));
        }

        /// <summary>
        /// Returns detail lines with columns 0 OrderNumber, 1 ProductID, 2 NumUnitsReceived, 3
        /// UnitPrice, 4 TaxPerc and 5 summed NumUnitsReturned. printReport reads these by index.
        /// The order-number branch ignores the date, employee and variance arguments.
        /// </summary>
        private async Task<DataTable> getDetailData(bool? pLordaliaVariance,
            string pOrderNumber = null, DateTime? pStartDate = null, DateTime? pEndDate = null, bool pFilterByDateCreated = false,
            int pEmployee = 0)
        {
            var lParams = new List<DBParam>();
            string lSelect;
            if (pOrderNumber != null)
            {
                // Grouping includes GoodsID, so two lines for the same product stay separate rows.
                // The ISNULL sum gives 0 for lines with no returned units.
                lSelect =
                    "SELECT OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,SUM(ISNULL(NumUnitsReturned,0)) AS NumUnitsReturned FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber = @OrderNumber " +
                    "GROUP BY OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,NumUnitsReceived,GoodsID";
                lParams.Add(new DBParam
                {
                    Name = "@OrderNumber",
                    DBType = DbType.String,
                    Value = pOrderNumber.Trim()
                });
            }
            else
            {
                // The date column used here must match the one createHeaderWhereStr picks for the
                // same flag, or lines and headers would cover different orders.
                var lRef = pFilterByDateCreated ? "h.DateCreated" : "h.DateTimeReceived";
                lSelect =
                    $"SELECT d.OrderNumber,d.ProductID,d.NumUnitsReceived,d.UnitPrice,d.TaxPerc,SUM(ISNULL(d.NumUnitsReturned,0)) AS NumUnitsReturned FROM SdlGoodsReceivedDetail d WITH (NOLOCK) " +
                    $"INNER JOIN SdlGoodsReceivedHeader h WITH (NOLOCK) ON h.OrderNumber = d.OrderNumber WHERE {lRef} >= @StartDate AND {lRef} <= @EndDate";
                if (pLordaliaVariance == false)
                {
                    lSelect += " AND h.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
                }
                if (pEmployee > 0)
                {
                    lSelect += " AND h.ReceivingUserID = @EmployeeID";
                    lParams.Add(new DBParam
                    {
                        Name = "@EmployeeID",
                        DBType = DbType.Int32,
                        Value = pEmployee
                    });
                }
                // Added after every WHERE condition, since GROUP BY must follow the filters.
                lSelect += " GROUP BY d.OrderNumber,d.ProductID,d.NumUnitsReceived,d.UnitPrice,d.TaxPerc,d.GoodsID";
                // pStartDate and pEndDate are dereferenced with .Value, so this branch requires
                // both when no order number is given.
                lParams.Add(new DBParam
                {
                    Name = "@StartDate",
                    DBType = DbType.DateTime,
                    Value =
                        pStartDate.Value.Date
                });
                lParams.Add(new DBParam
                {
                    Name = "@EndDate",
                    DBType = DbType.DateTime,
                    Value =
                        pEndDate.Value.Date.AddDays(1).AddSeconds(-1)
                });
            }
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSelect, lParams));
        }

        /// <summary>
        /// Returns one row per order: order number and returned value including tax, rounded to two
        /// decimals. Example: 2 units at 50 with TaxPerc 15 gives 2*50*(115/100.0) = 115.00.
        /// </summary>
        private async Task<DataTable> getReturnedTotals(
            string pOrderNumber = null, DateTime? pStartDate = null, DateTime? pEndDate = null, bool pFilterByDateCreated = false)
        {
            var lParams = new List<DBParam>();
            string lSelect;
            if (pOrderNumber != null)
            {
                lSelect =
                    "SELECT OrderNumber,CAST(SUM((NumUnitsReturned * UnitPrice) * ((100 + TaxPerc) / 100.0)) AS DECIMAL(18,2)) AS ReturnedValue FROM SdlGoodsReturnedDetail WITH (NOLOCK) WHERE OrderNumber = @OrderNumber " +
                    "GROUP BY OrderNumber";
                lParams.Add(new DBParam
                {
                    Name = "@OrderNumber",
                    DBType = DbType.String,
                    Value = pOrderNumber.Trim()
                });
            }
            else
            {
                // Filters on the received header's dates, not on any date of the return itself, so
                // returns are attributed to the period the goods were received in.
                var lRef = pFilterByDateCreated ? "h.DateCreated" : "h.DateTimeReceived";
                lSelect =
                    $"SELECT r.OrderNumber,CAST(SUM((r.NumUnitsReturned * r.UnitPrice) * ((100 + r.TaxPerc) / 100.0)) AS DECIMAL(18,2)) AS ReturnedValue " +
                    $"FROM SdlGoodsReturnedDetail r WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader h WITH (NOLOCK) ON h.OrderNumber = r.OrderNumber " +
                    $"WHERE {lRef} >= @StartDate AND {lRef} <= @EndDate GROUP BY r.OrderNumber";
                lParams.Add(new DBParam
                {
                    Name = "@StartDate",
                    DBType = DbType.DateTime,
                    Value =
                        pStartDate.Value.Date
                });
                // Same inclusive end-of-day bound as the header and detail queries, so all three
                // tables cover the same window.
                lParams.Add(new DBParam
                {
                    Name = "@EndDate",
                    DBType = DbType.DateTime,
                    Value =
                        pEndDate.Value.Date.AddDays(1).AddSeconds(-1)
                });
            }
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSelect, lParams));
        }

        private string createHeaderWhereStr(bool pLordaliaVariance, bool pByDate, DateTime pStartDate, DateTime pEndDate, bool pFilterByDateCreated,
            int pEmployee)
        {
            var lWhere = string.Empty;
            // Fetched again here because the ORDER BY has to name the same accounts table that
            // getHeaderSelectStr joins.
            var lAccountsTable = SdlCache.GetSharedTableName("SdAccounts");
            if (pFilterByDateCreated)
            {
                lWhere += " G.DateCreated>=@StartDate AND G.DateCreated<=@EndDate";
            }
            else
            {
                lWhere += " G.DateTimeReceived>=@StartDate AND G.DateTimeReceived<=@EndDate";
            }
            if (!pLordaliaVariance)
            {
                lWhere += " AND G.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
            }
            if (pEmployee > 0)
            {
                lWhere += " AND G.ReceivingUserID=@EmployeeID";
            }
            // Ordering by date uses DateTimeReceived even when filtering by DateCreated. Otherwise
            // the order is by supplier name.
            lWhere += pByDate ? " ORDER BY G.DateTimeReceived" : " ORDER BY " + lAccountsTable + ".Name";
            return lWhere;
        }

        /// <summary>
        /// Header column order, read by index in printReport: 0 received date, 1 order number, 2
        /// invoice number, 3 discount, 4 delivery cost, 5 supplier name, 6 storage area, 7
        /// receiving user, 8 invoice amount, 9 constant 0, 10 discount-incl-tax flag, 11
        /// delivery-incl-tax flag, 12 delivery tax, 13 currency number, 14 foreign rate, 15 date
        /// created.
        /// </summary>
        private string getHeaderSelectStr()
        {
            string lAccountsTable;
            return
                "SELECT G.DateTimeReceived,G.OrderNumber,G.InvoiceNumber,G.DiscountAmount,G.DeliveryCost," +
                (lAccountsTable = SdlCache.GetSharedTableName("SdAccounts")) +
                ".Name,A.Name,ISNULL(U.FirstName,'') + ' ' + ISNULL(U.LastName,''),G.InvoiceAmount,0,G.DiscountIncTax,G.DeliveryCostInclTax,G.DeliveryCostTaxAmount,G.CurrencyNumber,G.ForeignRate,G.DateCreated FROM SdlGoodsReceivedHeader G WITH (NOLOCK) LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID=G.ReceivingUserID " +
                ("LEFT JOIN SdlStorageAreas A WITH (NOLOCK) ON A.AreaID=G.StorageAreaID " +
                 "INNER JOIN " + lAccountsTable + " WITH (NOLOCK) ON G.SupplierID=" + lAccountsTable + ".AccountID");
        }

        /// <summary>
        /// Writes the sheet from the three tables and converts it. pStartDate and pEndDate are only
        /// passed through to the converter for display.
        /// </summary>
        private ReportModel printReport(
            DataTable pDtHeader, DataTable pDtDetails, DataTable pDtReturnedTotals, DateTime pStartDate, DateTime pEndDate, bool pRemoveSubHeaders)
        {
            const string lReportTitle = "Goods Received";
            var lReportSubHeaders = new List<string>();

            // Resets the sheet and the cursor so every report starts at cell (1,1), whatever an
            // earlier call on this instance left behind.
            excelView = new ClosedXML(lReportTitle);
            row = 1;
            col = 1;
            var currencyFormat = excelView.getCurrencyFormat();
            lReportSubHeaders.Add(
                "This report displays a list of all stock received within the user specified time period.");
            lReportSubHeaders.Add(
                "The report can be sorted according to names of suppliers or receival dates. The option is given to show only goods received entries logged for a certain user or for all users.");
            // Loaded lazily the first time a header has a positive currency number, then reused
            // for the rest of the report.
            List<SdhCurrencyModel> currencies = null;
            // Dates not later than SqlDateTime.MinValue are shown as blank in the Date Created
            // column.
            var lMinDate = SqlDateTime.MinValue.Value;

            // Despite its name, this holds detail lines grouped by order number (detail column 0).
            // Ordinal comparison means keys must match the header's order number exactly, case and
            // spacing included.
            var lGroupedReturnLookup = new Dictionary<string, List<DataRow>>(StringComparer.Ordinal);
            foreach (DataRow detailRow in pDtDetails.Rows)
            {
                var key = detailRow[0].ToString();
                if (!lGroupedReturnLookup.TryGetValue(key, out var list))
                {
                    list = new List<DataRow>();
                    lGroupedReturnLookup[key] = list;
                }
                list.Add(detailRow);
            }

            // Order number to returned value. Orders without returns are absent, and TryGetValue
            // later yields 0 for them.
            var lReturnedTotals = new Dictionary<string, decimal>(StringComparer.Ordinal);
            foreach (DataRow totalRow in pDtReturnedTotals.Rows)
            {
                lReturnedTotals[totalRow[0].ToString()] =
                    DBUtils.SQLObjectGetDecimal(totalRow[1]);
            }

            // Layout for the twelve fixed columns. Column 13 is only sized and formatted when a
            // foreign-currency header is written.
            excelView.setColWidth(1, 15);
            excelView.setColWidth(2, 15);
            excelView.setColWidth(3, 14);
            excelView.setColWidth(4, 14);
            excelView.setColWidth(5, 16);
            excelView.setColWidth(6, 16);
            excelView.setColWidth(7, 16);
            excelView.setColWidth(8, 16);
            excelView.setColWidth(9, 15);
            excelView.setColWidth(10, 12);
            excelView.setColWidth(11, 15);
            excelView.setColWidth(12, 16);
            for (var i = 1; i <= 12; i++)
            {
                excelView.setColFontSize(i, 8);
            }
            // Currency columns 5, 6, 7 and 12 fit the detail rows' Tax Percentage, Tax Amount and
            // Total and the header's invoice total. In header value rows, column 6 holds
            // Inclusive/Exclusive text instead.
            excelView.setColFormat(5, currencyFormat);
            excelView.setColFormat(6, currencyFormat);
            excelView.setColFormat(7, currencyFormat);
            excelView.setColFormat(12, currencyFormat);
            excelView.setColAlignment(4, XLDrawingHorizontalAlignment.Center);

            // Product cache shared across all orders in the report, so each product, including
            // small-unit products, is loaded at most once.
            var lProducts = new Dictionary<int, ProductStruct>();
            foreach (DataRow rowHeader in pDtHeader.Rows)
            {
                var docNo = rowHeader[1].ToString();
                // Headers with no detail lines get an empty list and are skipped entirely,
                // printing nothing for that order.
                if (!lGroupedReturnLookup.TryGetValue(docNo, out var linesForDoc))
                {
                    linesForDoc = new List<DataRow>();
                }

                if (linesForDoc.Count > 0)
                {
                    lReturnedTotals.TryGetValue(docNo, out var lReturnedTotal);
                    // Net invoice total = invoice amount minus returned value. Example: 1150.00
                    // invoiced with 115.00 returned gives 1035.00.
                    var lTotalValue = DBUtils.SQLObjectGetDecimal(rowHeader[8]) - lReturnedTotal;
                    col = 1;
                    
                    //Header info
                    excelView.setRowFontBold(row);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Delivery");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Date Created");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Order Number");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Invoice Number");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, col, "Discount Amount");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, col, "Discount Tax");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, col, "Delivery Charges");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, col, "Delivery Tax");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Supplier");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Storage Area");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Receiving User");
                    col++;
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, col, "Invoice Total (Incl.)");
                    col++;
                    // A DBNull currency number becomes -1, which, like 0, means no
                    // foreign-currency column for this order.
                    var current = rowHeader[13] == DBNull.Value ? -1 : Convert.ToInt32(rowHeader[13]);
                    var currencySymbol = SdlCache.ActiveVenue.CurrencySymbol;
                    if (current > 0)
                    {
                        if (currencies == null)
                        {
                            currencies = SdlCache.Currencies;
                        }
                        if (!SdlCache.ListIsNullOrEmpty(currencies))
                        {
                            // A matching currency adds a 13th heading with its symbol and switches
                            // currencySymbol to it. With no match the heading is not added, but
                            // the value below is still written with the venue symbol.
                            for (var j = 0; j < currencies.Count; j++)
                            {
                                if (currencies[j].CurrencyNumber == current)
                                {
                                    excelView.setColWidth(col, 16);
                                    excelView.setColFontSize(col, 8);
                                    excelView.setCellColor(row, col, Color.LightGray);
                                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                                    excelView.setCellValue(row, col, "Invoice Total (Incl.)(" + ((currencies[j]).Symbol ) + ")");
                                    currencySymbol = (currencies[j]).Symbol;
                                    col++;
                                    break;
                                }
                            }
                        }
                    }
                    // Second row of the block: the header's values under the headings just
                    // written.
                    row++;
                    excelView.setCellAlignment(row, 4, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellAlignment(row, 6, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellAlignment(row, 11, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellAlignment(row, 12, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, 1, DBUtils.SQLObjectGetDateTime(rowHeader[0]).ToString());
                    excelView.setCellFormat(row, 1,"dd/MM/yyyy HH:mm");
                    var dateCreated = DBUtils.SQLObjectGetDateTime(rowHeader[15]);
                    var dateCreatedStr =
                        DateTime.Compare(dateCreated, lMinDate) > 0 ? dateCreated.ToString() : "";
                    excelView.setCellValue(row, 2, dateCreatedStr);
                    excelView.setCellFormat(row, 2,"dd/MM/yyyy HH:mm");
                    excelView.setCellFormatText(row, 3);
                    excelView.setCellValue(row, 3, DBUtils.SQLObjectGetString(rowHeader[1]));
                    excelView.setCellFormatText(row, 4);
                    // An invoice number of "?" is shown as empty.
                    excelView.setCellValue(row, 4,
                        DBUtils.SQLObjectGetString(rowHeader[2]) == "?"
                            ? ""
                            : DBUtils.SQLObjectGetString(rowHeader[2]));
                    // Discounts are always shown negative, so a stored 25 or -25 both display as
                    // -25.
                    excelView.setCellValue(row, 5, -Math.Abs(DBUtils.SQLObjectGetDecimal(rowHeader[3])));
                    // Column 6 shows whether the discount includes tax, and column 8 whether
                    // delivery does, from header columns 10 and 11. Header columns 9 and 12 are
                    // not read.
                    excelView.setCellValue(row, 6, DBUtils.SQLGetObjectBoolean(rowHeader[10]) ? "Inclusive" : "Exclusive");
                    excelView.setCellValue(row, 7, DBUtils.SQLObjectGetDecimal(rowHeader[4]));
                    excelView.setCellValue(row, 8,
                        DBUtils.SQLGetObjectBoolean(rowHeader[11]) ? "Inclusive" : "Exclusive");
                    excelView.setCellValue(row, 9, DBUtils.SQLObjectGetString(rowHeader[5]));
                    excelView.setCellValue(row, 10, DBUtils.SQLObjectGetString(rowHeader[6]));
                    excelView.setCellValue(row, 11, DBUtils.SQLObjectGetString(rowHeader[7]).Trim());
                    excelView.setCellValue(row, 12, lTotalValue);
                    // Foreign-currency value = net total times ForeignRate. Example: 1035.00 at
                    // rate 0.5 gives 517.50. setColFormat applies to all of column 13, not only
                    // this row.
                    if (current > 0)
                    {
                        excelView.setColFormat(13,excelView.getCurrencyFormat(currencySymbol));
                        excelView.setCellValue(row, 13, lTotalValue * DBUtils.SQLObjectGetDecimal(rowHeader[14]));
                    }

                    // Two increments leave one blank row before the line headings.
                    row++;
                    row++;
                    col = 1;
                    excelView.setRowFontBold(row);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Product");
                    col++;
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Units Received");
                    col++;
                    excelView.setCellValue(row, col, "");
                    col++;
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, col, "Unit Price");
                    col++;
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, col, "Tax Percentage");
                    col++;
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, col, "Tax Amount");
                    col++;
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, col, "Total (Excl.)");
                    col++;
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Units Returned/Short");
                    // Column 8 heading has no col++ after it, so col stays 8 while the lines below
                    // are written.
                    row++;
                    // One sheet row per detail line, in the order the detail query returned them.
                    foreach (var rowDetail in linesForDoc)
                    {
                        var lProductID = DBUtils.SQLObjectGetId(rowDetail[1]);
                        if (!lProducts.TryGetValue(lProductID, out var lStruct))
                        {
                            lStruct.Product = SdhProduct.GetProduct(lProductID);
                            lStruct.MeasurementString = SdhProduct.GetProductMeasurementString(lStruct.Product);
                            lProducts.Add(lProductID, lStruct);
                        }
                        var qty = DBUtils.SQLObjectGetDecimal(rowDetail[2]);
                        // Excluded total = unit price times units received. Example: 4 units at
                        // 12.50 gives 50.00.
                        var lTotalExcl = DBUtils.SQLObjectGetDecimal(rowDetail[3]) * qty;
                        excelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Center);
                        excelView.setCellAlignment(row, 6, XLDrawingHorizontalAlignment.Center);
                        excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Center);
                        excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Left);
                        // col still holds 8 from the heading row, so this text format targets the
                        // Units Returned column.
                        excelView.setCellFormatText(row, col);
                        excelView.setCellValue(row, 1, lStruct.Product.Name);
                        var qtyBigUnits = Decimal.Zero;
                        SdhProductModel lSmallProduct = null;
                        // Units received before conversion. The helper below may split this
                        // quantity between the product's own units and its small-unit product.
                        var qtySmallUnits = Convert.ToDecimal(rowDetail[2]);
                        ProductStruct lSmallStruct = default(ProductStruct);
                        // The small-unit product is fetched and cached only when the product names
                        // one and it is not cached yet. Only in that case is lSmallProduct set
                        // before the call.
                        if (lStruct.Product.SmallUnitsProductID > 0 &&
                            !lProducts.TryGetValue(lStruct.Product.SmallUnitsProductID, out lSmallStruct))
                        {
                            lSmallStruct.Product =
                                SdhProduct.GetProduct(lStruct.Product.SmallUnitsProductID);
                            lSmallStruct.MeasurementString = SdhProduct.GetProductMeasurementString(lSmallStruct.Product);
                            lSmallProduct = lSmallStruct.Product;
                            lProducts.Add(lStruct.Product.SmallUnitsProductID, lSmallStruct);
                        }

                        // Both quantities and lSmallProduct are passed by ref. Columns 2 and 3
                        // print whatever values the call leaves in them.
                        SdhProduct.doStockProductFractionUnits(lStruct.Product, ref qtySmallUnits,
                            ref qtyBigUnits, ref lSmallProduct);
                        excelView.setCellValue(row, 2,
                            qtySmallUnits + " x " + lStruct.MeasurementString);
                        // Column 3 stays blank unless qtyBigUnits is positive. The small-unit
                        // measurement label is added only when lSmallProduct is non-null after the
                        // call.
                        excelView.setCellValue(row, 3,
                            qtyBigUnits > Decimal.Zero
                                ? qtyBigUnits + (lSmallProduct != null ? " x " + lSmallStruct.MeasurementString : "")
                                : "");
                        var taxPerc = DBUtils.SQLObjectGetDecimal(rowDetail[4]);
                        excelView.setCellFormat(row, 4, currencyFormat);
                        excelView.setCellValue(row, 4, DBUtils.SQLObjectGetDecimal(rowDetail[3]));
                        excelView.setCellValue(row, 5, taxPerc + "%");
                        // Tax amount = excluded total times TaxPerc/100, or 0 when TaxPerc is not
                        // positive. Example: 50.00 at 15% gives 7.50.
                        excelView.setCellValue(row, 6,
                            lTotalExcl * (taxPerc > Decimal.Zero ? taxPerc / 100 : Decimal.Zero));
                        excelView.setCellValue(row, 7, lTotalExcl);
                        // Summed NumUnitsReturned from detail column 5, labelled with the main
                        // product's measurement string.
                        var CreditedQty = DBUtils.SQLObjectGetDecimal(rowDetail[5]);
                        excelView.setCellValue(row, 8, CreditedQty + " x " + lStruct.MeasurementString);
                        row++;
                    }
                    // Together with the last line's row++, this leaves two blank rows between
                    // order blocks.
                    row++;
                    row++;
                }
            }
            // Converts the finished sheet, with title and sub-headers, into the ReportModel that
            // is returned.
            var lDashboardData = ReportConverter.Converter.ConvertFromExcel(excelView, lReportTitle, lReportSubHeaders, pStartDate, pEndDate);
            // True only for the single-order report, whose sub-headers describe date-range and
            // sorting options that do not apply.
            if (pRemoveSubHeaders)
            {
                lDashboardData.SubHeaders.Clear();
            }
            return lDashboardData;
        }
    }
}
