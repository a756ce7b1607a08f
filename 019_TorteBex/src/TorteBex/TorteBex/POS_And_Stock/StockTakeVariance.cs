/*
 * Builds a stock take variance spreadsheet for one stock schedule, either as per-product detail or
 * as cost totals per subcategory, and can turn it into a report model. GenerateExcel stores the
 * schedule and options, then packReportBody reads every stock take row for the schedule, converts
 * quantities into sales units, derives variance and costs, and groups the results by category and
 * subcategory. Once all rows are grouped it writes them in sorted order, calling addHeader to lay
 * out column headings and formats. The mRow and mCol fields are a shared write cursor that every
 * writer advances, so headers and rows must be written in sequence. GetBytes and ToReport read the
 * finished workbook, so they come after GenerateExcel.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Its fields carry state from GenerateExcel through to ToReport, and mRow is never reset, so a
    /// second GenerateExcel call on the same instance writes below the first rather than starting
    /// over.
    /// </summary>
    public class StockTakeVariance
    {
        #region Member Variabls

        /// <summary>
        /// Workbook wrapper that every writer in this class fills; the constructor creates it with
        /// a sheet title that depends on the summary flag.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Write cursor, 1-based. mRow only moves forward; mCol is reset to 1 before each header or
        /// row and advanced once per cell.
        /// </summary>
        int mRow;
        int mCol;
        string mHeader;
        int mScheduleID;
        int mStorageAreaID;
        /// <summary>
        /// When false, rows whose whole-unit and small-unit variances are both zero are left out.
        /// </summary>
        bool mInclZeroVariances;
        /// <summary>
        /// Rightmost heading column, set by addHeader: 4 in summary mode, 19 in detail mode. The
        /// summary totals row writes its variance figure into this column.
        /// </summary>
        int mLastColumnIndex;
        /// <summary>
        /// Chooses the layout: one totals row per subcategory when true, one row per product when
        /// false.
        /// </summary>
        bool mIsSummary;
        /// <summary>
        /// Description lines handed to the report converter in ToReport.
        /// </summary>
        List<string> mDescription = new List<string>();
        /// <summary>
        /// Stays empty unless a storage area was chosen; ToReport only overrides the converter's
        /// first sub-header when this is set.
        /// </summary>
        string mSubHeader = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// The summary flag fixes the sheet title, the report heading and which column layout
        /// addHeader and packReportBody use for the whole life of the instance.
        /// </summary>
        public StockTakeVariance(bool pIsSummary)
        {
            mExcelView = new ClosedXML(pIsSummary ? "Stock Take Variance Summary" : "Stock Take Variance");
            mRow = 1;
            mCol = 1;
            mHeader = pIsSummary ? "Stock Variance Summary" : "Stock Variance";
            mDescription = new List<string>();
            mIsSummary = pIsSummary;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The first parameter shares its name with the field, so the assignment below needs this.
        /// to reach the field. A storage area ID of zero or less leaves the sub-header empty. The
        /// whole build is awaited before the workbook is returned.
        /// </summary>
        public async Task<ClosedXML> GenerateExcel(int mScheduleID, int pStorageAreaID, bool pInclZeroVariances = false)
        {
            this.mScheduleID = mScheduleID;
            mStorageAreaID = pStorageAreaID;
            mInclZeroVariances = pInclZeroVariances;

            if (pStorageAreaID > 0)
            {
                mSubHeader = $"Storage Area: {StorageArea.GetStorageAreaName(pStorageAreaID)}";
            }

            // Added on every call, so repeated calls give repeated description lines.
            mDescription.Add($"This report lists all stock variances from the selected stock take date for each product.");
            await generateReport();
            return mExcelView;
        }

        /// <summary>
        /// Collects the text lines for the report's date block: the schedule ID first, then three
        /// date lines for each schedule row found. If no row matches, only the schedule ID line is
        /// returned.
        /// </summary>
        async Task<List<string>> getStockTakeDates()
        {
            List<string> stockTakeDates = new List<string>();

            string stockSelectQuery = @"SELECT StockListCreatedDateTime ,StockTakenDateTime,DateStockUpdated
            FROM GarletorStockSchedule WITH (NOLOCK)
            WHERE ScheduleID = @ScheduleID";

            stockTakeDates.Add($"Schedule ID: {mScheduleID}");

            List<DBParam> lstDBParam = new List<DBParam>()
            {
                new DBParam() {Name = "@ScheduleID", DBType = DbType.Int32, Value = mScheduleID}
            };
            foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSetWithParameters(stockSelectQuery, lstDBParam)).Rows)
            {
                string stockListCreated = DBUtils.SQLObjectGetDateTime(dr[0]).ToString("dd/MM/yyyy HH:mm");
                string stockTakeCompleted = DBUtils.SQLObjectGetDateTime(dr[1]).ToString("dd/MM/yyyy HH:mm");
                string stockTakeUpdated = DBUtils.SQLObjectGetDateTime(dr[2]).ToString("dd/MM/yyyy HH:mm");
                // Kept as a DateTime as well because the comparison below needs the value, not the
                // formatted text.
                DateTime stockTakeUpdatedDate = DBUtils.SQLObjectGetDateTime(dr[2]);

                stockTakeDates.Add($"Stock List Created: {stockListCreated}");
                stockTakeDates.Add($"Stock Take Completed: {stockTakeCompleted}");
                // The updated date is shown only when it is later than SqlDateTime.MinValue;
                // otherwise the label is followed by an empty value.
                stockTakeDates.Add($"Stock Take Updated: {(DateTime.Compare(stockTakeUpdatedDate, SqlDateTime.MinValue.Value) > 0 ? stockTakeUpdated : string.Empty)}");
            }

            return stockTakeDates;
        }

        /// <summary>
        /// Writes one heading row at mRow and sets width, font size, format and alignment for each
        /// column it passes. It starts at the current mCol, so callers reset mCol to 1 first;
        /// afterwards mLastColumnIndex holds the last column written and mRow points at the next
        /// row. It is called once per group, so the same column settings are applied again each
        /// time.
        /// </summary>
        void addHeader()
        {
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowColor(mRow, Color.LightGray);

            if (mIsSummary)
            {
                // The first summary column holds subcategory names and the Totals label, so it is
                // text with a blank heading.
                mExcelView.setColFormatText(mCol);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "");
                mCol++;

                mExcelView.setColFormat(mCol, "0.00");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "On Hand Cost (Excl.)");
                mCol++;

                mExcelView.setColFormat(mCol, "0.00");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "Recorded Cost (Excl.)");
                mCol++;

                mExcelView.setColFormat(mCol, "0.00");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "Total Variance Cost (Excl.)");
                mCol++;
            }
            else
            { 
                mExcelView.setColFormatText(mCol);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Product");
                mCol++;

                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Product Description");
                mCol++;

                // Receives the raw stock take time from the query, shown with this date format.
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Date Recorded");
                mCol++;

                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Balance");
                mCol++;

                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Measurement");
                mCol++;

                // The blank-headed columns hold the small-unit text (BalanceSmall, UnitsSmall,
                // VarianceSmall) that writeDetailRow puts after each measurement column.
                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "");
                mCol++;

                mExcelView.setColFormat(mCol, "0.00");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "On Hand Cost (Excl.)");
                mCol++;

                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Units Recorded");
                mCol++;

                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Measurement");
                mCol++;

                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "");
                mCol++;

                mExcelView.setColFormat(mCol, "0.00");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "Recorded Cost (Excl.)");
                mCol++;

                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Variance");
                mCol++;

                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Measurement");
                mCol++;

                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "");
                mCol++;

                mExcelView.setColWidth(mCol, 18);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Variance Reason");
                mCol++;

                // Selling price and last cost use a plain two-decimal format rather than the
                // currency format.
                mExcelView.setColFormat(mCol, "0.00");
                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol, "Selling Price (Incl.)");
                mCol++;

                mExcelView.setColFormat(mCol, "0.00");
                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol, "Last Cost (Excl.)");
                mCol++;

                mExcelView.setColFormat(mCol, "0.00");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "Avg. Cost Price/Full Unit (Excl.)");
                mCol++;

                mExcelView.setColFormat(mCol, "0.00");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "Total Variance Cost (Excl.)");
                mCol++;
            }
            // mCol is one past the last written column here, so subtracting 1 gives that column: 5
            // - 1 = 4 in summary mode.
            mLastColumnIndex = mCol - 1;
            mRow++;
        }

        /// <summary>
        /// Only delegates to packReportBody, which does both the grouping and the writing.
        /// </summary>
        async Task generateReport()
        {
            await packReportBody();
        }

        /// <summary>
        /// Reads every stock take row for the schedule; packReportBody reads the columns by
        /// position.
        /// </summary>
        async Task<DataTable> getProducts()
        {
            // Column order is relied on by index: 0 product, 1 stock take time, 2 balance, 3 units
            // recorded, 4 reason, 5 cost price, 6 variance cost falling back to cost price, 7
            // transaction-created flag, 8 storage area, 9 balance cost, 10 product type, 11
            // subcategory. Because of the CASE, column 6 is NULL only when both VarianceCost and
            // CostPrice are NULL.
            string query = @" SELECT ProductID,StockTakeDateTime,BalanceAvailable,UnitsRecorded 
            ,Reason,CostPrice,(CASE WHEN VarianceCost IS NULL THEN CostPrice ELSE VarianceCost END),IsTransCreated,StorageAreaID,
            BalanceAvailCost,ProductTypeID,SubCategoryID
            FROM GarletorStockTake WITH (NOLOCK) WHERE ScheduleID=@ScheduleID";

            List<DBParam> lstDBParam = new List<DBParam>()
            {
                new DBParam() {Name = "@ScheduleID", DBType = DbType.Int32, Value = DBUtils.SQLSetIdParm(mScheduleID)}
            };

            return HelperClass.GetDataSetTable(await HelperClass.GetDataSetWithParameters(query, lstDBParam));
        }

        /// <summary>
        /// Normalises a grouping key: null, empty or whitespace become UNSPECIFIED, anything else
        /// is trimmed and upper-cased, e.g. " Wine " gives "WINE".
        /// </summary>
        string clean(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return "UNSPECIFIED";
            return s.Trim().ToUpper();
        }

        /// <summary>
        /// Works in two passes: each stock take row first becomes a ProductRow added to its
        /// category and subcategory group along with running cost totals, then the groups are
        /// written in sorted order. Buffering is needed because each subcategory's rows must appear
        /// together under one header and the summary totals need every row seen first.
        /// </summary>
        async Task packReportBody()
        {
            DataTable dtStockTakeSchedule = await getProducts();
            // Outer key is the category, inner key the subcategory; both compare
            // case-insensitively.
            var grouped = new Dictionary<string, Dictionary<string, Group>>(StringComparer.OrdinalIgnoreCase);

            foreach (DataRow dr in dtStockTakeSchedule.Rows)
            {
                int subCategoryID = 0;
                var prod = SdhProduct.GetProduct(Convert.ToInt32(dr[0]));

                // Stored quantities are divided by the product's sales quantity to give sales
                // units; a sales quantity of zero or less divides by 1. Example: a balance of 24
                // with sales quantity 6 gives 4. NULL counts as 0.
                decimal Balance = dr[2] == DBNull.Value ? 0 : Convert.ToDecimal(dr[2]) / (prod.SalesQuantity > 0 ? prod.SalesQuantity : 1);
                decimal UnitsRecorded = dr[3] == DBNull.Value ? 0 : Convert.ToDecimal(dr[3]) / (prod.SalesQuantity > 0 ? prod.SalesQuantity : 1);

                int productTypeID = Convert.ToInt32(dr.ItemArray[10]);

                subCategoryID = Convert.ToInt32(dr.ItemArray[11]);

                // For bulk products with measurement type 1 or 2 the quantities are divided again
                // by 1,000 or 1,000,000; e.g. 2,500 with type 1 becomes 2.5. Other types keep the
                // value as is.
                if (prod.IsBulkProduct)
                {
                    if(prod.MeasurementTypeID == 1)
                    {
                        Balance /= 1000;
                        UnitsRecorded /= 1000;
                    }
                    else if (prod.MeasurementTypeID == 2)
                    {
                        Balance /= 1000000;
                        UnitsRecorded /= 1000000;
                    }
                }

                // Computed before the fraction-unit calls below, which take Balance and
                // UnitsRecorded by ref and may change them. Positive means more was counted than
                // the balance showed; e.g. recorded 3 against a balance of 5 gives -2.
                decimal Var = (UnitsRecorded - Balance);
                decimal SmallBalance = 0, SmallRecorded = 0, SmallVar = 0;

                // Shared by all three calls; whatever the last call leaves here labels the
                // small-unit text for balance, recorded and variance alike.
                SdhProductModel prodBalanceSmallUnit = null;

                // Each call takes a quantity and its small-unit counterpart by ref; the results
                // feed the separate whole and small-unit columns.
                SdhProduct.doStockProductFractionUnits(prod, ref Balance, ref SmallBalance, ref prodBalanceSmallUnit);

                // Kept as text and left empty when NULL, so the recorded cost below comes out
                // empty and the on-hand total skips this row.
                string balancecost = dr[9] != null && dr[9] != DBNull.Value ? dr[9].ToString() : string.Empty;

                SdhProduct.doStockProductFractionUnits(prod, ref UnitsRecorded, ref SmallRecorded, ref prodBalanceSmallUnit);
                SdhProduct.doStockProductFractionUnits(prod, ref Var, ref SmallVar, ref prodBalanceSmallUnit);

                // Checked after the split, so a row is dropped only when both the whole and the
                // small part of the variance are zero.
                if (!mInclZeroVariances && (Var == 0) && (SmallVar == 0))
                    continue;


                decimal CostPrice = 0, LastCost = 0, PriceIncl = 0;

                string Price = string.Empty;

                // Used as the cost for positive variances, as a later fallback price, and shown in
                // its own column.
                LastCost = await SdhProduct.GetProductLastPrice(prod.ProductID);

                var isVarianceCreated = BelraBex.DBUtils.SQLGetObjectBoolean(dr[7]);

                // Cost choice: the stored cost once a variance transaction exists; otherwise the
                // last purchase price for a positive variance; otherwise the stored cost, falling
                // back to the product's current cost when that is zero or less.
                if (isVarianceCreated)
                {
                    CostPrice = DBUtils.SQLObjectGetDecimal(dr[5]);
                }               
                else if(Var > 0 || SmallVar > 0)
                {
                    CostPrice = LastCost;
                }
                else
                {
                    CostPrice = DBUtils.SQLObjectGetDecimal(dr[5]);

                    if(CostPrice <= 0)
                    {
                        CostPrice = await SdhProduct.GetProductCurrentCostPrice(prod, 1);
                    }
                }

                // Price is set from the first positive of the chosen cost, the product's cost and
                // the last cost; with none positive it is "0.00" when the transaction exists, else
                // empty. Its content is replaced after GetTotalVarianceCost below, so past this
                // block only whether it is empty matters.
                if (CostPrice > 0)
                    Price = CostPrice.ToString("0.00");
                else 
                {
                    if (prod.CostPrice > 0)
                        Price = prod.CostPrice.ToString("0.00");
                    else
                        if(LastCost > 0)
                        Price = LastCost.ToString("0.00");
                    else
                        if (isVarianceCreated)
                        Price = "0.00";
                    else
                        Price = "";
                }

                // A positive value in column 6 always makes Price non-empty, whatever the
                // fallbacks above produced.
                if (DBUtils.SQLObjectGetDecimal(dr[6]) > 0)
                    Price = DBUtils.SQLObjectGetDecimal(dr[6]).ToString("0.00");

                decimal TotalVarianceCost = 0;

                // An empty Price leaves TotalVarianceCost at 0 and the displayed average cost
                // empty.
                if (!string.IsNullOrEmpty(Price))
                {
                    // Column 6 is NULL only when both cost columns are NULL; then the storage area
                    // ID is passed and no explicit price. Otherwise -1 is passed with column 6 as
                    // the price. Either way the returned PriceIncl replaces Price and is shown as
                    // the average cost.
                    if (dr[6] == DBNull.Value)
                    {
                        TotalVarianceCost = BelraBex.StockTakeVariance.GetTotalVarianceCost(Var, SmallVar, prod, DBUtils.SQLObjectGetId(dr[8]), out PriceIncl);
                        Price = PriceIncl.ToString("0.00");
                    }
                    else
                    {
                        TotalVarianceCost = BelraBex.StockTakeVariance.GetTotalVarianceCost(Var, SmallVar, prod, -1, out PriceIncl, DBUtils.SQLObjectGetDecimal(dr[6]));
                        Price = PriceIncl.ToString("0.00");
                    }
                }

                // Recorded cost is the balance cost plus the variance cost, e.g. 120.50 + (-20.25)
                // = 100.25, written with at most two decimals; it is empty when there is no
                // balance cost.
                string OnHandInclPrice = string.IsNullOrEmpty(balancecost) ? string.Empty : (Convert.ToDecimal(balancecost) + TotalVarianceCost).ToString("0.##");


                SdhProductTypeModel prodType = SdhProductType.GetProductType(productTypeID);

                // The product's own category and subcategory names are used when present;
                // otherwise they are looked up from the row's product type and subcategory IDs.
                string categoryName = prod.ProductTypeName ?? prodType.Name;
                string subCategoryName = prod.SubCategoryName ?? SdhProductType.GetSubCategories(productTypeID, true).Where(SC => SC.ID == subCategoryID).FirstOrDefault().Text ?? string.Empty;
                var cat = clean(categoryName);
                var sub = clean(subCategoryName);

                if (string.IsNullOrWhiteSpace(cat)) cat = "UNSPECIFIED";
                if (string.IsNullOrWhiteSpace(sub)) sub = "UNSPECIFIED";
                if (!grouped.ContainsKey(cat))
                    grouped[cat] = new Dictionary<string, Group>(StringComparer.OrdinalIgnoreCase);
                if (!grouped[cat].ContainsKey(sub))
                    grouped[cat][sub] = new Group();

                var groupRef = grouped[cat][sub];

                // Totals only take values that parse, so empty cost strings add nothing while the
                // variance cost is always added.
                if (decimal.TryParse(balancecost, out decimal balCost)) groupRef.Totals.OnHandCost += balCost;
                if (decimal.TryParse(OnHandInclPrice, out decimal onHandIncl)) groupRef.Totals.RecordedCost += onHandIncl;
                groupRef.Totals.VarianceCost += TotalVarianceCost;

                // Most values are pre-formatted strings; small-unit text has the form "quantity x
                // measurement" and is empty when that part is zero. The selling price is taken
                // from the active venue's default rate for the current date, not the stock take
                // date.
                var row = new ProductRow
                {
                    Product = prod.Name,
                    Description = prod.Description,
                    DateRecorded = dr[1],
                    Balance = Balance,
                    BalanceMeasurement = SdhProduct.GetProductMeasurementString(prod),
                    BalanceSmall = SmallBalance != 0 ? SmallBalance.ToString("0.####")
                                    + (prodBalanceSmallUnit != null ? " x " + SdhProduct.GetProductMeasurementString(prodBalanceSmallUnit) : "") : string.Empty,
                    OnHandCost = balancecost,
                    UnitsRecorded = UnitsRecorded.ToString("0.####"),
                    UnitsMeasurement = SdhProduct.GetProductMeasurementString(prod),
                    UnitsSmall = SmallRecorded != 0 ? SmallRecorded.ToString("0.####")
                                    + (prodBalanceSmallUnit != null ? " x " + SdhProduct.GetProductMeasurementString(prodBalanceSmallUnit) : "") : string.Empty,
                    RecordedCost = OnHandInclPrice,
                    Variance = Var.ToString("0.####"),
                    VarianceMeasurement = SdhProduct.GetProductMeasurementString(prod),
                    VarianceSmall = SmallVar != 0 ? SmallVar.ToString("0.####")
                                    + (prodBalanceSmallUnit != null ? " x " + SdhProduct.GetProductMeasurementString(prodBalanceSmallUnit) : "") : string.Empty,
                    Reason = dr[4].ToString(),
                    SellingPrice = await SdhMonthRates.GetProductPriceForDate(
                        GarletorCache.ActiveVenue.DefaultRateNameID,
                        prod.ProductID,
                        Methods.GetCurrentDate()),
                    LastCost = LastCost,
                    AvgCost = Price,
                    TotalVarianceCost = TotalVarianceCost.ToString("0.####")
                };
                groupRef.Rows.Add(row);
            }

            // Categories and, below, subcategories are written in case-insensitive sorted order;
            // products within a subcategory keep the query's order.
            var categories = new List<string>(grouped.Keys);
            categories.Sort(StringComparer.OrdinalIgnoreCase);

            foreach (var c in categories)
            {
                // Reset so the summary header, written next for this category, starts in the first
                // column.
                mCol = 1;
                var subs = grouped[c];

                mExcelView.setRowFontBold(mRow);
                // Bold category title row above its subcategories in both layouts.
                mExcelView.setCellValue(mRow, 1, c.ToUpper());
                mRow++;

                var subNames = new List<string>(subs.Keys);
                subNames.Sort(StringComparer.OrdinalIgnoreCase);

                // Summary mode writes one heading row per category, directly under the title.
                if(mIsSummary)
                    addHeader();

                foreach (var sName in subNames)
                {
                    var group = subs[sName];
                    mCol = 1;
                    
                    if (mIsSummary)
                    {
                        writeSummaryRow(group.Totals, sName);
                    }
                    else
                    {
                        // Detail mode writes a label row with the subcategory name and " *", its
                        // own heading row, the product rows, then a blank row.
                        mExcelView.setCellValue(mRow, 1, (sName + " *"));
                        mRow++;

                        addHeader();

                        foreach (var row in group.Rows)
                        {
                            writeDetailRow(row);                         
                        }
                        mRow++;
                    }

                }


                // Category totals are summed from the subcategory totals, so they match the
                // summary rows just written.
                if (mIsSummary)
                {
                    decimal catOnHand = 0, catRecorded = 0, catVariance = 0;
                    foreach (var g in subs.Values)
                    {
                        catOnHand += g.Totals.OnHandCost;
                        catRecorded += g.Totals.RecordedCost;
                        catVariance += g.Totals.VarianceCost;
                    }

                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Totals:");
                    mExcelView.setCellValue(mRow, 2, catOnHand);
                    mExcelView.setCellValue(mRow, 3, catRecorded);
                    // mLastColumnIndex is 4 here because the summary header for this category set
                    // it. The two increments leave a blank row before the next category.
                    mExcelView.setCellValue(mRow, mLastColumnIndex, catVariance);
                    mRow++; 
                    mRow++; 
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Writes four cells in the summary header's column order: subcategory name, on-hand cost,
        /// recorded cost and variance cost.
        /// </summary>
        private void writeSummaryRow(StockTakeVariance.SummaryTotals pRow, string subCategoryName)
        {
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, subCategoryName);
            mExcelView.setCellValue(mRow, mCol++, pRow.OnHandCost);
            mExcelView.setCellValue(mRow, mCol++, pRow.RecordedCost);
            mExcelView.setCellValue(mRow, mCol, pRow.VarianceCost);
            mRow++;
        }

        /// <summary>
        /// Writes 19 cells that must stay in the order of addHeader's detail branch, or values land
        /// under the wrong headings.
        /// </summary>
        private void writeDetailRow(ProductRow pRow)
        {
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, pRow.Product);
            mExcelView.setCellValue(mRow, mCol++, pRow.Description);
            mExcelView.setCellValue(mRow, mCol++, pRow.DateRecorded);
            mExcelView.setCellValue(mRow, mCol++, pRow.Balance);
            mExcelView.setCellValue(mRow, mCol++, pRow.BalanceMeasurement);
            mExcelView.setCellValue(mRow, mCol++, pRow.BalanceSmall);
            mExcelView.setCellValue(mRow, mCol++, pRow.OnHandCost);
            mExcelView.setCellValue(mRow, mCol++, pRow.UnitsRecorded);
            mExcelView.setCellValue(mRow, mCol++, pRow.UnitsMeasurement);
            mExcelView.setCellValue(mRow, mCol++, pRow.UnitsSmall);
            mExcelView.setCellValue(mRow, mCol++, pRow.RecordedCost);
            mExcelView.setCellValue(mRow, mCol++, pRow.Variance);
            mExcelView.setCellValue(mRow, mCol++, pRow.VarianceMeasurement);
            mExcelView.setCellValue(mRow, mCol++, pRow.VarianceSmall);
            mExcelView.setCellValue(mRow, mCol++, pRow.Reason);
            mExcelView.setCellValue(mRow, mCol++, pRow.SellingPrice);
            mExcelView.setCellValue(mRow, mCol++, pRow.LastCost);
            mExcelView.setCellValue(mRow, mCol++, pRow.AvgCost);
            mExcelView.setCellValue(mRow, mCol, pRow.TotalVarianceCost);
            mRow++;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns an array of bytes of the excel file.
        /// </summary>
        public byte[] GetBytes()
        {
            // Call after GenerateExcel has completed; before that the workbook holds no report
            // rows.
            return mExcelView.GetAsStreamBytes();
        }

        /// <summary>
        /// The date range passed to the converter is the current date at both ends, and the date
        /// lines are queried at this point. The description and sub-header are filled by
        /// GenerateExcel, so that must run first.
        /// </summary>
        public async Task<ReportModel> ToReport()
        {
            DateTime from = Methods.GetCurrentDate();
            DateTime toDate = Methods.GetCurrentDate();
            List<string> stockTakeDatesList = await getStockTakeDates();
            var reportToBeSent = ReportConverter.Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, from, toDate, stockTakeDatesList, false);
            if (!string.IsNullOrEmpty(mSubHeader))
            {
                // Replaces the first sub-header produced by the converter with the storage area
                // line.
                reportToBeSent.SubHeaders[0] = mSubHeader;
            }

            return reportToBeSent;
        }

        #endregion

        #region Local classes

        /// <summary>
        /// Holds one product's values, mostly as text ready to write, between grouping and writing.
        /// </summary>
        class ProductRow
        {
            public string Product { get; set; }
            public string Description { get; set; }
            public object DateRecorded { get; set; }
            public decimal Balance { get; set; }
            public string BalanceMeasurement { get; set; }
            public string BalanceSmall { get; set; }
            public string OnHandCost { get; set; }
            public string UnitsRecorded { get; set; }
            public string UnitsMeasurement { get; set; }
            public string UnitsSmall { get; set; }
            public string RecordedCost { get; set; }
            public string Variance { get; set; }
            public string VarianceMeasurement { get; set; }
            public string VarianceSmall { get; set; }
            public string Reason { get; set; }
            public decimal SellingPrice { get; set; }
            public decimal LastCost { get; set; }
            public string AvgCost { get; set; }
            public string TotalVarianceCost { get; set; }
        }

        /// <summary>
        /// One subcategory's product rows together with their running cost totals.
        /// </summary>
        class Group
        {
            public SummaryTotals Totals { get; set; } = new SummaryTotals();
            public List<ProductRow> Rows { get; set; } = new List<ProductRow>();
        }

        /// <summary>
        /// Cost sums for one subcategory, written as a summary row and added into the category
        /// totals.
        /// </summary>
        class SummaryTotals
        {
            public decimal OnHandCost { get; set; }
            public decimal RecordedCost { get; set; }
            public decimal VarianceCost { get; set; }
        }

        #endregion
    }
}
