/*
 * Builds a spreadsheet report of POS product sales within a date range, optionally limited to one
 * sales type. IncomeBySalesTypeReport resets the sheet and cursor fields, then
 * printRevenueBySalesTypeReport writes a bold header row, runs one SQL query and writes one line
 * per transaction. A totals row is added whenever the sales type changes, plus a final totals row
 * at the end. Each row's tax rate is looked up by product type through getTaxPercent, which caches
 * results in a per-instance dictionary, and removeTax uses that rate to strip tax from amounts.
 * The finished sheet is passed to Converter.ConvertFromExcel.
 */
namespace TorteBex.POS_And_Stock
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Threading.Tasks;
    using global::ClosedXML.Excel;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using ReportConverter;
    using BelraBex;

    public class IncomeBySalesType
	{
        /// <summary>
        /// Tax rate per product type id, filled on first lookup. It is never cleared, so it
        /// persists across report runs on the same instance.
        /// </summary>
        private readonly Dictionary<int, decimal> mTaxPercentCache = new Dictionary<int, decimal>();
		/// <summary>
		/// Sheet under construction; IncomeBySalesTypeReport creates a new one on each call before
		/// any writes happen.
		/// </summary>
		private ClosedXML mExcelView;
		/// <summary>
		/// One-based write cursor, shared between the header, data and totals code. mRow only moves
		/// forward; mCol is reset to 1 at the start of every row.
		/// </summary>
		private int mRow;
		private int mCol;
		/// <summary>
		/// Set from the caller's arguments, then widened to whole days by
		/// printRevenueBySalesTypeReport before they are bound as query parameters.
		/// </summary>
		private DateTime mStart;
		private DateTime mEnd;

		/// <summary>
		/// pStatusID picks the sales-type filter: 3 cash sales, 2 take outs, 1 sit downs, and any
		/// other value no filter. The fields must be set before printRevenueBySalesTypeReport runs,
		/// because it reads them all.
		/// </summary>
		public async Task<ReportModel> IncomeBySalesTypeReport(DateTime pStartDate, DateTime pEndDate, int pStatusID)
		{
			mStart = pStartDate;
			mEnd = pEndDate;
			var description = new List<string>();
			const string header = "Income by Sales Type";
			description.Add("This report displays a list of your POS income by Sales Type (Sit Downs, Take Outs or Cash Sales) which were created in between the user selected period. The report is ordered by date and then by table ID.");
			mExcelView = new ClosedXML("Income by Sales Type");
			mRow = 1;
			mCol = 1;
			await printRevenueBySalesTypeReport(pStatusID);
			return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		/// <summary>
		/// Fills mExcelView starting at mRow/mCol. Failures in the query or the row loop are
		/// rethrown wrapped as "Could not run report".
		/// </summary>
		private async Task printRevenueBySalesTypeReport(int pStatusID)
		{
			// Widens the range to whole days. A start at 14:30 becomes 00:00:00 of that day, and
			// an end at 09:00 becomes 23:59:59 of its day.
			mStart = mStart.Date;
			mEnd = mEnd.Date.AddDays(1).AddSeconds(-1);

			mExcelView.setRowFontBold(mRow);
			mExcelView.addRowToColumnHeadersRange(mRow);
			// Alignment, width and number format are set on whole columns, so the data rows
			// written later inherit them.
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColWidth(mCol, 13);
			mExcelView.setCellValue(mRow, mCol++, "Sales Type");
			mExcelView.setRowFontBold(mRow);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColWidth(mCol, 13);					 
			mExcelView.setCellValue(mRow, mCol++, "Table Name");
			mExcelView.setColWidth(mCol, 13);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Terminal Id");
			mExcelView.setColWidth(mCol, 22);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "User");
			mExcelView.setColWidth(mCol, 12);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, mCol++, "Effective Date");
			mExcelView.setColWidth(mCol, 10);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Folio");
			mExcelView.setColWidth(mCol, 20);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Category");
			mExcelView.setColWidth(mCol, 20);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Sub Category");
			mExcelView.setColWidth(mCol, 22);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Product");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
			mExcelView.setColWidth(mCol, 8);
			mExcelView.setCellValue(mRow, mCol++, "Quantity");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 18);
			mExcelView.setCellValue(mRow, mCol++, "Cost Price / Unit (Excl.)");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 12);
			mExcelView.setCellValue(mRow, mCol++, "Unit Price");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 14);
			mExcelView.setCellValue(mRow, mCol++, "Total Sales (Excl.)");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 14);
			mExcelView.setCellValue(mRow, mCol++, "Total Sales (Incl.)");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 17);
			mExcelView.setCellValue(mRow, mCol++, " Gross Profit (Excl.)");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColWidth(mCol, 18);
			// The post-increment on mRow moves the cursor to row 2, where data begins.
			mExcelView.setCellValue(mRow++, mCol++, "Gross Profit % (Excl.)");

			mCol = 1;
			try
			{
				var info = new StringBuilder();
				info.Append("SELECT");
				// Take Out is tested first, so a tab name containing both "Take Out" and "Sale" is
				// classed as Take Out. Names matching neither pattern become Sit Down.
				info.Append(" CASE WHEN tab.Name LIKE" + "'%" + "Take Out" + "%" + "'" + " THEN" + "'" + "Take Out" + "'" + " WHEN tab.Name LIKE" + "'" + "%" + "Sale" + "%" + "'" + " THEN" + " 'Cash Sale' ELSE 'Sit Down' END  AS 'Sales Type'");
				info.Append(",T.POSTerminalIds");
				info.Append(",LTRIM((SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM SdUsers U WITH (NOLOCK) WHERE U.UserId = T.UserId)) AS Staff");
				info.Append(",T.DateEffective");
				info.Append(",T.ReservationId");
				// Uses the transaction's own category if it matches a product type, and otherwise
				// falls back to the product's type.
				info.Append(",ISNULL((SELECT PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeId = T.CategoryID), (SELECT PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeId = (SELECT ProductTypeId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId=T.ProductId))) AS Category");
				info.Append(",(SELECT Name FROM SdlSubCategories SC WITH (NOLOCK) WHERE SC.SubCategoryID = (SELECT SubCategoryId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId=T.ProductId)) AS SubCategory");
				info.Append(",T.Comments");
				info.Append(",T.Quantity");
				info.Append(",T.UnitPrice");
				info.Append(",T.Amount");
				info.Append(",T.CostPrice");
				info.Append(",T.Amount - T.CostPrice");
				info.Append(",ISNULL(CAST((((T.Amount / NULLIF((T.CostPrice * T.Quantity), 0)) - 1) * 100) AS NVARCHAR) + '%', " + "'" + "No Cost Price" + "'" + ")");
				info.Append(",tab.Name");
				// Result column 15 is the same category fallback but returns the id; the loop uses
				// it to look up the tax rate.
				info.Append(",ISNULL((SELECT ProductTypeId FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeId = T.CategoryID), (SELECT ProductTypeId FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeId = (SELECT ProductTypeId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId=T.ProductId))) AS Category");
				info.Append(" FROM SdTransactions T WITH (NOLOCK)");
				info.Append(" INNER JOIN SdPosTabs tab WITH (NOLOCK) ON T.PosTabID = tab.PosTabID");
				info.Append(" WHERE T.DateEffective >= @Start AND T.DateEffective <= @End");
				info.Append(" AND T.ProductId IS NOT NULL");
				info.Append(" AND T.Cancel_TransactionId IS NULL");
				info.Append(" AND T.ProductId IN (SELECT P.ProductId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeId IN (SELECT PT.ProductTypeId FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType=" + 1 + "))");
			 
				if (pStatusID == 3)
				{
					info.Append(" AND T.PosTabID IN (SELECT tab.PosTabID FROM SdPosTabs tab WITH (NOLOCK) WHERE tab.Name LIKE" + "'" + "%" + "Sale" + "%" + "'" + ")");
				}
				else if (pStatusID == 2)
				{
					info.Append(" AND T.PosTabID IN (SELECT tab.PosTabID FROM SdPosTabs tab WITH (NOLOCK) WHERE tab.Name LIKE" + "'" + "%" + "Take Out" + "%" + "'" + ")");
				}
				else if (pStatusID == 1)
				{
					// Sit downs are defined by exclusion: every tab whose name matches neither
					// pattern used in the CASE above.
					info.Append(" AND T.PosTabID NOT IN (SELECT tab.PosTabID FROM SdPosTabs tab WITH (NOLOCK) WHERE (tab.Name LIKE" + "'" + "%" + "Sale" + "%" + "'" + " OR tab.Name LIKE" + "'" + "%" + "Take Out" + "%" + "'" + "))");
				}

				// Rows are ordered by tab creation, not by sales type. Because of this, the same
				// type can appear in several separate groups, each with its own totals row.
				info.Append(" ORDER BY tab.DateCreated ASC, tab.PosTabID");
				string tempRevName = "";
				string revenueName;
				var parameters = new List<DBParam>
				{
					new DBParam  { Name = "@Start", DBType = DbType.DateTime, Value = mStart },
					new DBParam { Name = "@End", DBType = DbType.DateTime, Value = mEnd },
				};

				var t = await HelperClass.GetDataSet2(info.ToString(), parameters);
				var dt = HelperClass.GetDataSetTable(t);
				decimal costPriceExcl = decimal.Zero;
				decimal unitPriceTotal = decimal.Zero;
				decimal grandTotal = decimal.Zero;
				decimal SalesExclTotal = decimal.Zero;
				decimal SalesInclTotal = decimal.Zero;
				decimal grossPerc = decimal.Zero;

				// One-based sheet columns for the totals row. They line up with the header: 9 is
				// Product, 11 to 16 run from Cost Price through Gross Profit %.
				int totalColTextIndex = 9;
				int totalCostPriceExclIndex = 11;
				int totalUnitPriceIndex = 12;
				int totalSalesExclIndex = 13;
				int totalSalesInclIndex = 14;
				int totalColAmountIndex = 15;
				int totalGrossPercIndex = 16;

				bool printTotals = false;


				// Row fields by index: 0 sales type, 1 terminal, 2 staff, 3 date, 4 reservation
				// id, 5 category, 6 sub category, 7 comments, 8 quantity, 9 unit price, 10 amount,
				// 11 cost price, 12 amount minus cost, 14 tab name, 15 category id.
				foreach (DataRow row in dt.Rows)
				{
					mCol = 1;
					// The comparison uses the trimmed value; an empty sales type is shown as "<
					// None >".
					revenueName = ((DBUtils.SQLObjectGetString(row[0]) == "") ? "< None >" : DBUtils.SQLObjectGetString(row[0]).Trim());
					if (revenueName != tempRevName)
					{
						// The first row only arms printTotals, so no empty totals row appears
						// before the first group. Later changes write the previous group's totals
						// on the current row, reset the sums, and advance two rows to leave one
						// blank row.
						if (printTotals)
						{
							mExcelView.setRowFontBold(mRow);
							mExcelView.setCellAlignment(mRow, totalColTextIndex, XLDrawingHorizontalAlignment.Right);
							mExcelView.setCellValue(mRow, totalColTextIndex, "Totals :");
						 
							mExcelView.setCellValue(mRow, totalCostPriceExclIndex, costPriceExcl);
							mExcelView.setCellValue(mRow, totalUnitPriceIndex, unitPriceTotal);
							mExcelView.setCellValue(mRow, totalSalesExclIndex, SalesExclTotal);
							mExcelView.setCellValue(mRow, totalSalesInclIndex, SalesInclTotal);
							mExcelView.setCellValue(mRow, totalColAmountIndex, grandTotal);
							// Percentage of total (column 15) over sales excluding tax. A sum of
							// zero or less divides by one, which avoids division by zero.
							mExcelView.setCellValue(mRow, totalGrossPercIndex, (grandTotal / ((SalesExclTotal <= decimal.Zero) ? decimal.One : SalesExclTotal) * 100m).ToString("0.00") + "%");

							costPriceExcl = decimal.Zero;
							unitPriceTotal = decimal.Zero;
							grandTotal = decimal.Zero;
							SalesExclTotal = decimal.Zero;
							SalesInclTotal = decimal.Zero;
							grossPerc = decimal.Zero;
							mRow++;
							mRow++;
						}
						else
							printTotals = true;
						tempRevName = revenueName;
					}

					int folio = BelraBex.DBUtils.SQLObjectGetId(row[4]);
					decimal total = BelraBex.DBUtils.SQLObjectGetDecimal(row[12]);
					// Awaited per row, but repeated product types are served from mTaxPercentCache
					// after the first query.
					decimal taxPercentage = await getTaxPercent(BelraBex.DBUtils.SQLObjectGetId(row[15]));
					decimal unitPriceExc = removeTax(BelraBex.DBUtils.SQLObjectGetDecimal(row[10]), taxPercentage);
					// Gross profit is the tax-exclusive amount minus cost. With amount 115, tax 15
					// and cost 60, the tax-exclusive amount is 100 and the profit is 40.
					decimal grossProfit = (removeTax(BelraBex.DBUtils.SQLObjectGetDecimal(row[10]), taxPercentage) - BelraBex.DBUtils.SQLObjectGetDecimal(row[11]));
					decimal costPriceExc = BelraBex.DBUtils.SQLObjectGetDecimal(row[11]);
					decimal unitPrice = BelraBex.DBUtils.SQLObjectGetDecimal(row[9]);
					decimal unitPriceInc = BelraBex.DBUtils.SQLObjectGetDecimal(row[10]);

					// Profit over tax-exclusive amount; in the example above, 40 / 100 * 100 gives
					// 40%. A non-positive base is replaced by one.
					decimal grossPercentage = (grossProfit / ((unitPriceExc <= decimal.Zero) ? decimal.One : unitPriceExc)) * 100m;
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[0])); 
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[14]));
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[1]));
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[2]));
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[3]).ToString());
					// A reservation id of zero or less is written as an empty cell.
					mExcelView.setCellValue(mRow, mCol++, folio > 0 ? folio.ToString() : "");			 						
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[5]));
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[6]));
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[7]));
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[8]));		
					mExcelView.setCellValue(mRow, mCol++, costPriceExc);
					mExcelView.setCellValue(mRow, mCol++, unitPrice);
					mExcelView.setCellValue(mRow, mCol++, unitPriceExc.ToString());
					mExcelView.setCellValue(mRow, mCol++, unitPriceInc);
					mExcelView.setCellValue(mRow, mCol++, grossProfit);
					mExcelView.setCellValue(mRow, mCol++, grossPercentage.ToString("0.00") + "%");

					costPriceExcl += costPriceExc;
					unitPriceTotal += unitPrice;
					SalesExclTotal += unitPriceExc;
					SalesInclTotal += unitPriceInc;
					// Column 15's total is the sum of the query's Amount minus CostPrice
					// (row[12]), not of the per-row grossProfit values written above.
					grandTotal += total;
					grossPerc += grossPercentage;
					mRow++;
				}

				// Writes the last group's totals, which the loop itself never emits. No totals row
				// is written when the query returns nothing.
				if (dt.Rows.Count > 0)
				{
					mExcelView.setRowFontBold(mRow);
					mExcelView.setCellAlignment(mRow, totalColTextIndex, XLDrawingHorizontalAlignment.Right);
					mExcelView.setCellValue(mRow, totalColTextIndex, "Totals :");

					mExcelView.setColFormat(totalCostPriceExclIndex, mExcelView.getCurrencyFormat());
					mExcelView.setCellValue(mRow, totalCostPriceExclIndex, costPriceExcl);
					mExcelView.setColFormat(totalUnitPriceIndex, mExcelView.getCurrencyFormat());
					mExcelView.setCellValue(mRow, totalUnitPriceIndex, unitPriceTotal);
					mExcelView.setColFormat(totalSalesExclIndex, mExcelView.getCurrencyFormat());
					mExcelView.setCellValue(mRow, totalSalesExclIndex, SalesExclTotal);
					mExcelView.setColFormat(totalSalesInclIndex, mExcelView.getCurrencyFormat());
					mExcelView.setCellValue(mRow, totalSalesInclIndex, SalesInclTotal);
					mExcelView.setColFormat(totalColAmountIndex, mExcelView.getCurrencyFormat());
					mExcelView.setCellValue(mRow, totalColAmountIndex, grandTotal);
					mExcelView.setCellValue(mRow, totalGrossPercIndex, (grandTotal / ((SalesExclTotal <= decimal.Zero) ? decimal.One : SalesExclTotal) * 100m).ToString("0.00") + "%");
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not run report", ex);
			}
		}

		/// <summary>
		/// Checks the cache first; on a miss it queries the database and stores the result,
		/// including zero.
		/// </summary>
		private async Task<decimal> getTaxPercent(int pProductTypeID)
		{
			if (mTaxPercentCache.TryGetValue(pProductTypeID, out decimal taxPercent))
			{
				return taxPercent;
			}

			taxPercent = await loadTaxPercent(pProductTypeID);
			mTaxPercentCache[pProductTypeID] = taxPercent;
			return taxPercent;
		}

		/// <summary>
		/// Returns zero when no tax row matches. If several rows match, the last one read wins. A
		/// NULL percentage gives an empty string from ToString and also yields zero.
		/// </summary>
		private async Task<decimal> loadTaxPercent(int pProductTypeID)
		{
			decimal taxPercent = decimal.Zero;
			string selectsQuery = "SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = @ProductTypeID AND sxt.IsMainCategory=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
			var parameters = new List<DBParam>
			{
				new DBParam { Name = "@ProductTypeID", DBType = DbType.Int32, Value = pProductTypeID },
			};

			var result = await HelperClass.GetDataSetWithParameters(selectsQuery, parameters);
			var table = HelperClass.GetDataSetTable(result);
			foreach (DataRow row in table.Rows)
			{
				taxPercent = row[0].ToString().Length > 0 ? decimal.Parse(row[0].ToString()) : decimal.Zero;
			}

			return taxPercent;
		}

		/// <summary>
		/// Treats pAmmount as tax-inclusive: 115 at 15% gives 115 / 1.15 = 100. A rate of zero
		/// returns the amount unchanged.
		/// </summary>
		private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
		{
			return (pAmmount / (decimal.One + (pTaxPercentage / 100m)));
		}
	}
}
