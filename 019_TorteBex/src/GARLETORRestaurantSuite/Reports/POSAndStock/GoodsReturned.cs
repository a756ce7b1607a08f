/*
 * Builds the Goods Returned Excel report and turns it into a ReportModel. GoodsReturnedReport runs
 * two queries over the same date range. One gives a header row per returned order and date, with
 * invoice, supplier and currency data. The other gives the product lines returned, which
 * groupDetailsByOrderAndDate indexes by order number and return date so each header block can pick
 * up its own lines. The sheet is written cell by cell through the excelView, row and col fields,
 * which move down as each block is added. getSupplierName and getCurrencySymbol look up display
 * values and reuse what they have already found across the rows of one run.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;

using ValPair = System.ValueTuple<string, string>;

namespace TorteBex.POS_And_Stock
{
	/// <summary>
	/// Holds the worksheet and its write cursor between the steps of one report run; all three
	/// fields are set afresh at the start of GoodsReturnedReport.
	/// </summary>
	public class GoodsReturned
	{
		/// <summary>
		/// Worksheet being filled; a new one is created on every report call.
		/// </summary>
		ClosedXML excelView;
		/// <summary>
		/// 1-based write cursor; row only grows while the report runs, and col is reset to 1 at
		/// each heading row.
		/// </summary>
		int row, col;

		/// <summary>
		/// Returns the report for returns dated from the start of pStartDate to the end of
		/// pEndDate. pByDate picks the sort order (return date, otherwise supplier name), and a
		/// pEmployee above zero keeps only orders whose receiving user has that ID. Header rows
		/// with no positive units returned are left out.
		/// </summary>
		public async Task<ReportModel> GoodsReturnedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, int pEmployee)
		{
			string wTitle = "Goods Returned";
			List<string> wParams = new List<string>();

			wParams.Add("This report displays a list of all stock returned within the user specified time period.");
			wParams.Add("The report can be sorted according to names of suppliers or receival dates. The option is given to show only goods returned entries logged for a certain user or for all users.");

			excelView = new ClosedXML("Goods Returned");
			this.row = 1;
			this.col = 1;
			// The supplier table name comes from the cache and is spliced into the SQL text, where
			// it serves the join and qualifies Name in GROUP BY and ORDER BY.
			string wAccounts = BelraBex.GarletorCache.GetSharedTableName("SdAccounts");
			List<DBParam> wPrms = new List<DBParam>();

			// Result columns are read by index below: 0 date returned, 1 order number, 2 invoice,
			// 3 discount, 4 delivery cost, 5 supplier, 6 storage area, 7 receiving user, 8 invoice
			// amount, 9 summed units, 10 and 11 the inclusive flags for discount and delivery, 12
			// currency number, 13 foreign rate.
			string wSql = @"SELECT grd.DateReturned,grd.OrderNumber,grh.InvoiceNumber,grh.DiscountAmount,grh.DeliveryCost,grh.SupplierID,grh.StorageAreaID,grh.ReceivingUserID,grh.InvoiceAmount,SUM(grd.NumUnitsReturned) AS UnitsReturned,grh.DiscountIncTax,grh.DeliveryCostInclTax,grh.CurrencyNumber,grh.ForeignRate FROM GarletorGoodsReturnedDetail grd WITH (NOLOCK) LEFT JOIN GarletorGoodsReceivedHeader grh WITH (NOLOCK) ON grh.OrderNumber = grd.OrderNumber INNER JOIN " + wAccounts + " WITH (NOLOCK) ON grh.SupplierID=" + wAccounts + ".AccountID " +
						   "WHERE grd.DateReturned >=@StartDate AND grd.DateReturned<=@EndDate";
			if (pEmployee > 0)
			{
				wSql += " AND ReceivingUserID=@EmployeeID";
				wPrms.Add(new DBParam { Name = "@EmployeeID", DBType = DbType.Int32, Value = pEmployee });
			}

			// UnitPrice is grouped on but not selected, so one order on one return date can give
			// several rows, one per distinct price; the loop below skips a row that repeats the
			// date and order of the row before it.
			wSql += " GROUP BY grd.DateReturned,grd.OrderNumber,grd.UnitPrice,grh.InvoiceNumber,grh.DiscountAmount,grh.DeliveryCost,grh.SupplierID, grh.StorageAreaID,grh.ReceivingUserID,grh.InvoiceAmount,DiscountIncTax,DeliveryCostInclTax," + wAccounts + ".Name,grh.CurrencyNumber,grh.ForeignRate";
			if (pByDate)
			{
				wSql += " ORDER BY DateReturned";
			}
			else
			{
				wSql += " ORDER BY " + wAccounts + ".Name";
			}

			DBParam wStPrm = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date };
			wPrms.Add(wStPrm);
			// The end bound is pEndDate's midnight plus one day minus one second, so an end day D
			// keeps rows up to D 23:59:59; the start bound is cut to midnight.
			DBParam wEndPrm = new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
			wPrms.Add(wEndPrm);

			DataSet wDs = await HelperClass.GetDataSet2(wSql, wPrms);
			DataTable dt = HelperClass.GetDataSetTable(wDs);

			// Detail columns by index: 0 order number, 1 product, 2 units returned, 3 unit price,
			// 4 tax percent, 5 date returned, 6 storage area. This query reuses wPrms for the same
			// date bounds but has no employee filter; lines only appear when a header row looks
			// them up.
			wSql = "SELECT grd.OrderNumber,grd.ProductID,grd.NumUnitsReturned,grd.UnitPrice,grd.TaxPerc ,grd.DateReturned ,grd.StorageAreaID " +
							" FROM GarletorGoodsReturnedDetail grd WITH (NOLOCK)" +
							" WHERE grd.DateReturned >=@StartDate AND grd.DateReturned<=@EndDate" +
							" GROUP BY grd.DateReturned,grd.OrderNumber,grd.UnitPrice, grd.ProductID,grd.NumUnitsReturned,grd.TaxPerc, grd.StorageAreaID ORDER BY grd.DateReturned";

			DataSet wDs5 = await HelperClass.GetDataSet2(wSql, wPrms);
			DataTable dtdetails = HelperClass.GetDataSetTable(wDs5);
			// dr tracks the previous header row and count the blocks written; a count of zero
			// forces the first qualifying row to open a block, even though dr starts as the first
			// row.
			if (dt.Rows.Count > 0)
			{
				DataRow dr = dt.Rows[0];
				int count = 0;
				// Passed by ref to getCurrencySymbol so the currency list loaded on the first
				// foreign-currency row is kept for later rows.
				List<SdhCurrencyModel> currencies = null;
				List<CurrencyCodes.CurrencyCode> currCodes = null;

				Dictionary<ValPair, List<DataRow>> detailsByOrder = groupDetailsByOrderAndDate(dtdetails);
				Dictionary<int, string> supplierNames = new Dictionary<int, string>();
				foreach (DataRow r in dt.Rows)
				{
					// A null or non-positive sum of units returned drops the row without updating
					// dr.
					if (r[9] == DBNull.Value || Convert.ToDecimal(r[9]) <= 0)
						continue;
					// A new block starts when the return date or order number differs from the
					// previous row kept.
					if (count <= 0 || (r[0].ToString() != dr[0].ToString() || r[1].ToString() != dr[1].ToString()))
					{
						// Heading row for the order: eleven fixed columns, plus a twelfth naming
						// the currency symbol when the invoice is in another currency.
						this.col = 1;
						excelView.setRowFontBold(row);
						excelView.setColWidth(col, 15);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setColFormat(col, "dd/MM/yyyy HH:mm");
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
						excelView.setCellValue(row, col, "Returned");

						this.col = this.col + 1;
						excelView.setColWidth(col, 18);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
						excelView.setCellValue(row, col, "Order Number");

						this.col = this.col + 1;
						excelView.setColWidth(col, 14);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
						excelView.setCellValue(row, col, "Invoice Number");

						this.col = this.col + 1;
						excelView.setColWidth(col, 16);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, col, "Discount Amount");

						this.col = this.col + 1;
						excelView.setColWidth(col, 16);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, col, "Discount Tax");

						this.col = this.col + 1;
						excelView.setColWidth(col, 16);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, col, "Delivery Charges");

						this.col = this.col + 1;
						excelView.setColWidth(col, 16);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, col, "Delivery Tax");

						this.col = this.col + 1;
						excelView.setColWidth(col, 15);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
						excelView.setCellValue(row, col, "Supplier");

						this.col = this.col + 1;
						excelView.setColWidth(col, 12);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
						excelView.setCellValue(row, col, "Storage Area");

						this.col = this.col + 1;
						excelView.setColWidth(col, 15);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
						excelView.setCellValue(row, col, "Receiving User");

						this.col = this.col + 1;
						excelView.setColWidth(col, 16);
						excelView.setColFontSize(col, 8);
						excelView.setCellColor(row, col, Color.LightGray);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, col, "Invoice Total (Incl.)");

						this.col = this.col + 1;

						// A missing or non-positive currency number keeps the venue's own symbol,
						// and no foreign total is written.
						int wCurrencyNumber = r[12] == DBNull.Value ? -1 : Convert.ToInt32(r[12]);
						string wCurrencyCode = BelraBex.GarletorCache.ActiveVenue.CurrencySymbol;
						if (wCurrencyNumber > 0)
						{
							wCurrencyCode = getCurrencySymbol(ref currencies, ref currCodes, wCurrencyNumber);

							excelView.setColWidth(col, 16);
							excelView.setColFontSize(col, 8);
							excelView.setCellColor(row, col, Color.LightGray);
							excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
							excelView.setCellValue(row, col, "Invoice Total (Incl.)" + "(" + wCurrencyCode + ")");

							this.col = this.col + 1;
						}


						this.col = this.col + 1;

						// Values row under the heading; columns 5 and 7 show whether discount and
						// delivery cost include tax, not a tax amount.
						this.row = this.row + 1;
						excelView.setCellAlignment(row, 4, XLDrawingHorizontalAlignment.Right);
						excelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Right);
						excelView.setCellAlignment(row, 6, XLDrawingHorizontalAlignment.Right);
						excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);
						excelView.setCellAlignment(row, 11, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetDateTime(r[0]).ToString());
						excelView.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetString(r[1]));
						// An invoice number of "?" is shown as blank.
						excelView.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetString(r[2]) == "?" ? "" : BelraBex.DBUtils.SQLObjectGetString(r[2]));
						excelView.setColFormat(4, excelView.getCurrencyFormat());
						excelView.setCellValue(row, 4, BelraBex.DBUtils.SQLObjectGetDecimal(r[3]));
						excelView.setCellValue(row, 5, BelraBex.DBUtils.SQLGetObjectBoolean(r[10]) ? "Inclusive" : "Exclusive");
						excelView.setColFormat(6, excelView.getCurrencyFormat());
						excelView.setCellValue(row, 6, BelraBex.DBUtils.SQLObjectGetDecimal(r[4]));
						excelView.setCellValue(row, 7, BelraBex.DBUtils.SQLGetObjectBoolean(r[11]) ? "Inclusive" : "Exclusive");

						// The row is read into a local before the awaited supplier lookup, and the
						// name is written to that row.
						var supplierCell = excelView;
						var supplierRow = row;
						var supplierName = await getSupplierName(supplierNames, BelraBex.DBUtils.SQLObjectGetId(r[5]));
						supplierCell.setCellValue(supplierRow, 8, supplierName);

						excelView.setCellValue(row, 9, BelraBex.StorageArea.GetStorageAreaName(BelraBex.DBUtils.SQLObjectGetId(r[6])));
						excelView.setCellValue(row, 10, BelraBex.SdlUser.UserDisplayName(BelraBex.DBUtils.SQLObjectGetId(r[7])));
						excelView.setColFormat(11, excelView.getCurrencyFormat());
						excelView.setCellValue(row, 11, BelraBex.DBUtils.SQLObjectGetDecimal(r[8]));

						if (wCurrencyNumber > 0)
						{
							// Foreign total is invoice amount times ForeignRate, e.g. 100 at a
							// rate of 0.5 gives 50, formatted with the invoice currency's symbol.
							excelView.setColFormat(12, excelView.getCurrencyFormat(wCurrencyCode));
							excelView.setCellValue(row, 12, BelraBex.DBUtils.SQLObjectGetDecimal(r[8]) * BelraBex.DBUtils.SQLObjectGetDecimal(r[13]));
						}

						// Leaves one blank row before the product heading.
						this.row = this.row + 1;
						this.row = this.row + 1;
						this.col = 1;

						excelView.setRowFontBold(row);
						excelView.setColFontSize(col, 8);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
						excelView.setCellValue(row, col, "Product");

						this.col = this.col + 1;
						excelView.setColFontSize(col, 8);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
						excelView.setCellValue(row, col, "Units Returned/Short");

						// Column 3 has an empty heading; it holds the secondary unit count written
						// for each product line.
						this.col = this.col + 1;
						excelView.setColFontSize(col, 8);
						excelView.setCellValue(row, col, "");

						this.col = this.col + 1;
						excelView.setColFontSize(col, 8);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, col, "Unit Price");

						this.col = this.col + 1;
						excelView.setColFontSize(col, 8);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, col, "Tax Percentage");
						this.col = this.col + 1;
						excelView.setColFontSize(col, 8);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, col, "Tax Amount");

						this.col = this.col + 1;
						excelView.setColFontSize(col, 8);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
						excelView.setCellValue(row, col, "Total (Excl.)");

						col = col + 1;
						excelView.setColFontSize(col, 8);
						excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
						excelView.setCellValue(row, col, "Storage Area");
						row = row + 1;


						// Lines are matched on (order number, date returned) as text; both queries
						// read the same DateReturned column, so the text forms agree. An order
						// with no lines gets an empty list and only its headings.
						List<DataRow> details;
						if (!detailsByOrder.TryGetValue((r[1].ToString(), r[0].ToString()), out details))
							details = new List<DataRow>();

						foreach (DataRow orderDetail in details)
						{
							SdhProductModel product = BelraBex.SdhProduct.GetProduct(BelraBex.DBUtils.SQLObjectGetId(orderDetail[1]));
							// Line total excludes tax: unit price 2.50 times 4 units gives 10.00.
							decimal _total = BelraBex.DBUtils.SQLObjectGetDecimal(orderDetail[3]) * Convert.ToDecimal(orderDetail[2]);

							excelView.setCellAlignment(row, 4, XLDrawingHorizontalAlignment.Right);
							excelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Right);
							excelView.setCellAlignment(row, 6, XLDrawingHorizontalAlignment.Right);
							excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);

							decimal wUnits = 0;
							SdhProductModel wProduct = null;
							decimal quantityReceived = Convert.ToDecimal(orderDetail[2]);
							// The quantity is passed by ref so doStockProductFractionUnits can
							// rewrite it; a positive wUnits, with wProduct's measurement when set,
							// is shown in column 3.
							BelraBex.SdhProduct.doStockProductFractionUnits(product, ref quantityReceived, ref wUnits, ref wProduct);
							excelView.setCellValue(row, 1, product.Name);
							excelView.setCellValue(row, 2, String.Concat(quantityReceived.ToString(), " x ", BelraBex.SdhProduct.GetProductMeasurementString(product)));
							excelView.setCellValue(row, 3, wUnits > 0 ? String.Concat(wUnits.ToString(), (wProduct != null ? " x " + BelraBex.SdhProduct.GetProductMeasurementString(wProduct) : "")) : "");
							excelView.setCellValue(row, 4, BelraBex.DBUtils.SQLObjectGetDecimal(orderDetail[3]));
							decimal xx = BelraBex.DBUtils.SQLObjectGetDecimal(orderDetail[4]);
							excelView.setCellValue(row, 5, String.Concat(xx.ToString(), "%"));
							// Tax amount is the line total times TaxPerc / 100, zero when the
							// percentage is not positive: 10.00 at 15 gives 1.50.
							excelView.setCellValue(row, 6, _total * (xx > 0 ? xx / 100 : 0));
							excelView.setCellValue(row, 7, _total);
							// Storage area cell is set to text format before its value is written.
							excelView.setCellFormatText(row, 8);
							excelView.setCellValue(row, 8, BelraBex.StorageArea.GetStorageAreaName(BelraBex.DBUtils.SQLObjectGetId(orderDetail[6])));

							row = row + 1;
						}

						// Currency formats for unit price, tax amount and total are applied only
						// when at least one line was written.
						if (details.Count > 0)
						{
							string func = excelView.getCurrencyFormat();
							excelView.setColFormat(4, func);
							excelView.setColFormat(6, func);
							excelView.setColFormat(7, func);
						}

						// Two blank rows separate this order's block from the next.
						this.row = this.row + 1;
						this.row = this.row + 1;

						dr = r;
						count++;
					}
					else
					{
						// A row repeating the previous date and order writes nothing but still
						// becomes the comparison row.
						dr = r;
					}


				}
			}
			// The sheet, title, description lines and date range go to the converter, also when no
			// rows were written.
			var _x = TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, wTitle, wParams, pStartDate, pEndDate);
			return _x;
		}

		/// <summary>
		/// Groups detail rows by (order number, return date) text; each list keeps the query's row
		/// order, and any number of rows may share a key.
		/// </summary>
		Dictionary<ValPair, List<DataRow>> groupDetailsByOrderAndDate(DataTable pDtDetail)
		{
			var dictionary = new Dictionary<ValPair, List<DataRow>>();
			foreach (DataRow row in pDtDetail.Rows)
			{
				ValPair key = (row[0].ToString(), row[5].ToString());
				List<DataRow> _rows;
				if (!dictionary.TryGetValue(key, out _rows))
				{
					_rows = new List<DataRow>();
					dictionary[key] = _rows;
				}
				_rows.Add(row);
			}
			return dictionary;
		}
		/// <summary>
		/// Returns the supplier name from the per-run dictionary, awaiting the account lookup only
		/// the first time an ID is seen and storing its result for later rows of the same supplier.
		/// </summary>
		async Task<string> getSupplierName(Dictionary<int, string> pSupplierNames, int pSupplierID)
		{
			string wSupplierName;
			if (!pSupplierNames.TryGetValue(pSupplierID, out wSupplierName))
			{
				wSupplierName = await BelraBex.GarletorAccount.GetName(pSupplierID, null, null);
				pSupplierNames[pSupplierID] = wSupplierName;
			}
			return wSupplierName;
		}
		/// <summary>
		/// Looks the number up first in the cached currency list, loaded into pCurrencies on first
		/// use, then in the standard currency codes, and returns an empty string when neither has
		/// it; pCodes is reloaded from the cache each time the first search fails.
		/// </summary>
		string getCurrencySymbol(ref List<SdhCurrencyModel> pCurrencies, ref List<CurrencyCodes.CurrencyCode> pCodes, int pCurrencyNumber)
		{
			if (pCurrencies == null)
				pCurrencies = BelraBex.GarletorCache.Currencies;
			if (!BelraBex.GarletorCache.ListIsNullOrEmpty(pCurrencies))
			{
				for (int i = 0; i < pCurrencies.Count; i++)
				{
					if (pCurrencies[i].CurrencyNumber == pCurrencyNumber)
					{
						return pCurrencies[i].Symbol;
					}
				}
			}

			pCodes = BelraBex.GarletorCache.CurrencyCodes.CurrCodes;
			for (int i = 0; i < pCodes.Count; i++)
			{
				if (pCodes[i].Number == pCurrencyNumber)
				{
					return pCodes[i].Symbol;
				}
			}
			return string.Empty;
		}
	}
}
