/*
 * Builds a one-sheet spreadsheet of transaction totals for the active venue over a date range,
 * then hands it to Converter.ConvertFromExcel to produce a ReportModel.
 * GetSummarisedByProdTypeReport writes a column header and then these sections in order: product
 * types, levies, payment types, expenses, deposits applied, deposits received and in-house
 * reservations. Each section is a set of name rows followed by a bold total row. The section
 * writers share mRow and mCol as a write cursor, so each section starts at column 1 on the row
 * where the previous one stopped. Amounts come from SUM queries on SdTransactions built by
 * getTaxAmount (one total) or getTaxAmountsByKey (one total per id), filtered by the date column
 * that the mIsBy flags select. The product section has to run first, because it sets mHasLevies,
 * which decides whether the Levies column stays and whether later rows write or skip that cell.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Transactions {
	/// <summary>
	/// Keeps the report's state in fields rather than parameters, and the print methods read and
	/// advance that state in call order.
	/// </summary>
	public class SummarisedByProdType {
		/// <summary>
		/// A 1-based write cursor: mCol is the next column to fill and mRow is the current row.
		/// Each row writer resets mCol to 1 when it finishes a row and moves mRow down.
		/// </summary>
		private int mCol = 1;
		private int mRow = 1;
		/// <summary>
		/// The sheet wrapper all writers draw on, created anew by GetSummarisedByProdTypeReport.
		/// </summary>
		private ClosedXML mExcelView;
		/// <summary>
		/// Date-mode flags read by getTaxAmount and getDateWhere in the order effective, capture,
		/// bank, so the first true flag wins. Only getBankDateTaxAmount changes them, and it puts
		/// them back after its query.
		/// </summary>
		private bool mIsByEffectiveDate = true;
		private bool mIsByCaptureDate = false;
		private bool mIsByBankDate = false;
		/// <summary>
		/// Period bounds kept for the sections that take no date arguments, namely the deposit and
		/// in-house sections and getTaxAmountsByKey.
		/// </summary>
		private DateTime mStartDate;
		private DateTime mEndDate;
		/// <summary>
		/// Set true by printProductTypes when the product levies total is above zero. After that,
		/// every later row writes an empty Levies cell so that its Total (Incl.) value lands under
		/// the same header as the product rows.
		/// </summary>
		private bool mHasLevies = false;

		/// <summary>
		/// Writes all sections into a fresh sheet and converts it. pMainCategory picks between
		/// listing every product type, or listing accommodation product types followed by sales
		/// product types.
		/// </summary>
		public async Task<ReportModel> GetSummarisedByProdTypeReport( DateTime pStartDate, DateTime pEndDate, bool pMainCategory ) {
			mExcelView = new ClosedXML("Summarised by Categories");

			mStartDate = pStartDate;
			mEndDate = pEndDate;

			// Report text passed to the converter along with the sheet and the period.
			List<string> description = new List<string>() { "This report generates a list of all departmental income values  for products between and including the user specified time period." ,
				"The report is summarised by product types and includes Levies,Payments, Expenses and Deposits Applied and Received."};

			// Sets font size 8 on the first four columns; printTaxHeader then applies the same
			// size to columns 1 to 5.
			for ( int i = 1; i <= 4; i++ ) {
				mExcelView.setColFontSize( i, 8 );
			}

			// The header writes row 1 and leaves the cursor at row 2, column 1, where the first
			// section begins.
			printTaxHeader();

			// Must come before the other sections, because it sets mHasLevies and may delete the
			// Levies column that those sections rely on.
			await printProductTypes( "", pMainCategory );

			await printLevies( "" );

			await printPaymentTypes("");

			await printExpenses("");

			await printDepositsApplied();

			await printDepositsReceived();

			await printInhouseDebtors();

			return Converter.ConvertFromExcel( mExcelView, "Summarised by Categories", description, pStartDate, pEndDate );
		}


		/// <summary>
		/// Overload that leaves out the levy subquery, so LeviesAmount stays 0.
		/// </summary>
		private async Task<TaxAmountResult> getTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr) {
			return await getTaxAmount(pStartDate,pEndDate,pWhereStr,false);
		}

		/// <summary>
		/// Returns one set of summed amounts for all non-cancelled transactions of the active venue
		/// in the period that also match pWhereStr. The period is matched on the date column chosen
		/// by the mIsBy flags.
		/// </summary>
		private async Task<TaxAmountResult> getTaxAmount( DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pIncludeLevies ) {
			TaxAmountResult result = new TaxAmountResult();
			string sqlStr;



			// Moves the end to the last second of its day, so the whole end day is included
			// whatever time pEndDate carried.
			pEndDate = pEndDate.Date.AddDays( 1 ).AddSeconds( -1 );

			try {
				string whereStr = string.Empty;
				// If no flag is set, whereStr starts empty and the appended text begins with " AND
				// ".
				if ( mIsByEffectiveDate ) {
					whereStr = " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
				} else if ( mIsByCaptureDate ) {
					whereStr = " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
				} else if ( mIsByBankDate ) {
					whereStr = " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";
				}

				// The caller's fragment is appended as is, so it must start with " AND " or be
				// empty.
				whereStr += " AND SdTransactions.Cancel_TransactionID IS NULL "
					+ " AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID + " " + pWhereStr;

				// The full condition is reused both inside the levy subquery and in the outer
				// WHERE.
				pWhereStr = whereStr;

				sqlStr = "SELECT "
				+ "SUM(SdTransactions.Amount),"
				+ "SUM(SdTransactions.Tax1),"
				+ "SUM(SdTransactions.Tax2),"
				+ "SUM(SdTransactions.Tax3),"
				+ "SUM(SdTransactions.Tax4),"
				+ "SUM(SdTransactions.Tax5),"
				+ "SUM(SdTransactions.Quantity)";

				// Adds an eighth column with the sum of levy transactions whose source
				// transaction, joined here under the name SdTransactions, meets the same date,
				// venue and caller conditions. Because of that, the levy total follows the filter
				// applied to the charges and not the levy rows' own dates.
				if ( pIncludeLevies ) {
					sqlStr += ""
					+ ",( "
					+ "SELECT SUM(L.Amount) FROM SdTransactions L WITH(NOLOCK) "
					+ "LEFT JOIN SdTransactions WITH(NOLOCK) "
					+ "ON L.LevySource_TransactionID = SdTransactions.TransactionID "
					+ "INNER JOIN GarletorProducts WITH(NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID  "
					+ "INNER JOIN GarletorProductTypes PT WITH(NOLOCK) ON GarletorProducts.ProductTypeID = PT.ProductTypeID "
					+ "WHERE L.LevyID IS NOT NULL AND L.Cancel_TransactionID IS NULL AND " + pWhereStr + " "
					+ ")";
				}

				// The outer query joins products only so that caller fragments can refer to
				// GarletorProducts columns.
				sqlStr += " FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID WHERE " + pWhereStr + "";

				// The start is cut to midnight, while the end already holds the last second of its
				// day.
				List<Infrastructure.Common.Structs.DBParam> parms = new List<DBParam>()
				{
					new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
					new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate }
				};

				// An aggregate query with no GROUP BY yields one row, so the loop below fills
				// result once.
				DataTable p = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parms));
				foreach ( DataRow dr in p.Rows ) {

					// Column 7 exists only when the levy subquery was added, which is why it is
					// read only under pIncludeLevies.
					result.LeviesAmount = pIncludeLevies ? DBUtils.SQLObjectGetDecimal( dr[ 7 ] ) : 0;

					// Levies are folded into the inclusive total. With Amount 115, taxes 15 and
					// levies 5, AmountInc is 120.
					result.AmountInc = DBUtils.SQLObjectGetDecimal( dr[ 0 ] ) + result.LeviesAmount;
					result.Tax = DBUtils.SQLObjectGetDecimal( dr[ 1 ] );
					result.Tax += DBUtils.SQLObjectGetDecimal( dr[ 2 ] );
					result.Tax += DBUtils.SQLObjectGetDecimal( dr[ 3 ] );
					result.Tax += DBUtils.SQLObjectGetDecimal( dr[ 4 ] );
					result.Tax += DBUtils.SQLObjectGetDecimal( dr[ 5 ] );

					// Taking both tax and levies off again gives Amount minus tax: 120 - 15 - 5 =
					// 100 in the example above.
					result.AmountExcl = result.AmountInc - result.Tax - result.LeviesAmount;
					// A -1 from SQLObjectGetId, which is how the null sum of an empty match is
					// treated here, becomes 0.
					result.Quantity = DBUtils.SQLObjectGetId( dr[ 6 ] ) == -1 ? 0 : Convert.ToInt32( dr[ 6 ] );
				}
			} catch ( Exception exc ) {
				// Rethrows with the same message and keeps the original as the inner exception.
				throw new Exception( exc.Message, exc );
			}

			return result;
		}

		/// <summary>
		/// Returns summed amounts grouped by pKeyExpr, with one entry per non-null key value.
		/// pDateColumn names the date column to filter on; null or empty falls back to the mIsBy
		/// flags. Keys that have only levy rows still get an entry.
		/// </summary>
		private async Task<Dictionary<int, TaxAmountResult>> getTaxAmountsByKey(string pKeyExpr, string pDateColumn, bool pIncludeLevies){
			var results = new Dictionary<int, TaxAmountResult>();

			try{
				// getDateWhere returns text with a leading space, which the "WHERE" concatenation
				// below depends on.
				string where = getDateWhere(pDateColumn)
					+ " AND SdTransactions.Cancel_TransactionID IS NULL "
					+ " AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID + ""
					+ " AND " + pKeyExpr + " IS NOT NULL";
				// The same end-of-day rule as getTaxAmount, applied to the stored period.
				List<DBParam> parms = new List<DBParam>()
				{
					new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date },
					new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate.Date.AddDays( 1 ).AddSeconds( -1 ) },
				};

				// The key expression is selected as column 7 and used to group the rows.
				string sqlSums = "SELECT "
				+ "SUM(SdTransactions.Amount),"
				+ "SUM(SdTransactions.Tax1),"
				+ "SUM(SdTransactions.Tax2),"
				+ "SUM(SdTransactions.Tax3),"
				+ "SUM(SdTransactions.Tax4),"
				+ "SUM(SdTransactions.Tax5),"
				+ "SUM(SdTransactions.Quantity),"
				+ pKeyExpr + ""
				+ " FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID WHERE" + where + " GROUP BY " + pKeyExpr;
				DataTable sumsTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlSums, parms));

				// Rows are indexed by the key converted through SQLObjectGetId; a repeated
				// converted key keeps the last row.
				var sums = new Dictionary<int, DataRow>();
				foreach(DataRow dr in sumsTable.Rows)
					sums[ DBUtils.SQLObjectGetId( dr[ 7 ] ) ] = dr;

				var levies = new Dictionary<int, object>();

				if(pIncludeLevies){
					// Sums levy transactions grouped by the key of their source transaction, so a
					// levy on a product of type X counts towards X. The source transaction must
					// meet the same date, venue and non-null-key condition.
					string sqlLevies = "SELECT " + pKeyExpr + ", SUM(L.Amount) FROM SdTransactions L WITH(NOLOCK) "
					+ "LEFT JOIN SdTransactions WITH(NOLOCK) "
					+ "ON L.LevySource_TransactionID = SdTransactions.TransactionID "
					+ "INNER JOIN GarletorProducts WITH(NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID  "
					+ "INNER JOIN GarletorProductTypes PT WITH(NOLOCK) ON GarletorProducts.ProductTypeID = PT.ProductTypeID "
					+ "WHERE L.LevyID IS NOT NULL AND L.Cancel_TransactionID IS NULL AND " + where + " "
					+ "GROUP BY " + pKeyExpr;
					DataTable leviesTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2( sqlLevies,parms ));

					foreach ( DataRow dr in leviesTable.Rows )
						levies[ DBUtils.SQLObjectGetId( dr[ 0 ] ) ] = dr[ 1 ];
				}

				// The union covers keys found in either query, so a key with levies but no own
				// rows still gets a result.
				foreach(int key in sums.Keys.Union(levies.Keys)){
					var sums_row = sums.TryGetValue(key, out var sr) ? sr : null;

					var result = new TaxAmountResult();

					// A key missing from the levy results is passed as DBNull.Value.
					result.LeviesAmount = pIncludeLevies ? DBUtils.SQLObjectGetDecimal( levies.TryGetValue(key, out var lr) ? lr : DBNull.Value ) : 0;

					// When a key has no sums row, each column is replaced with DBNull.Value before
					// conversion.
					result.AmountInc = DBUtils.SQLObjectGetDecimal( sums_row?[ 0 ] ?? DBNull.Value ) + result.LeviesAmount;
					result.Tax = DBUtils.SQLObjectGetDecimal( sums_row?[ 1 ] ?? DBNull.Value );
					result.Tax += DBUtils.SQLObjectGetDecimal( sums_row?[ 2 ] ?? DBNull.Value );
					result.Tax += DBUtils.SQLObjectGetDecimal( sums_row?[ 3 ] ?? DBNull.Value );
					result.Tax += DBUtils.SQLObjectGetDecimal( sums_row?[ 4 ] ?? DBNull.Value );
					result.Tax += DBUtils.SQLObjectGetDecimal( sums_row?[ 5 ] ?? DBNull.Value );

					// AmountExcl works out to the summed Amount minus the five summed taxes.
					result.AmountExcl = result.AmountInc - result.Tax - result.LeviesAmount;
					result.Quantity = DBUtils.SQLObjectGetId( sums_row?[ 6 ] ?? DBNull.Value ) == -1 ? 0 : Convert.ToInt32( sums_row[ 6 ] );

					results[key] = result;
				}
			}catch(Exception exc){
				// Logs against the active venue, then rethrows with a fixed message and the
				// original as the inner exception.
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Reports, "Summarised by Categories: could not load the amounts",exc);
				throw new Exception("Summarised by Categories: could not load the amounts",exc);
			}

			return results;
		}

		private string getDateWhere(string pDateColumn){
			string dateColumn = pDateColumn;

			// With no explicit column, effective date comes first, then capture date, then bank
			// date.
			if( string.IsNullOrEmpty( dateColumn ) )
				dateColumn = mIsByEffectiveDate ? "DateEffective" : mIsByCaptureDate ? "DateCreated" : mIsByBankDate ? "BankDate" : "";

			// With no column and no flag set, the condition is empty.
			if( string.IsNullOrEmpty( dateColumn ) )
				return "";

			return " SdTransactions." + dateColumn + " >= @StartDate AND SdTransactions." + dateColumn + " <= @EndDate";
		}

		/// <summary>
		/// Summed figures for one row of the report. AmountInc includes LeviesAmount, and
		/// AmountExcl excludes both tax and levies.
		/// </summary>
		private struct TaxAmountResult {
			public int Quantity;
			public decimal AmountExcl;
			public decimal Tax;
			public decimal AmountInc;
			public decimal LeviesAmount;
		}

		/// <summary>
		/// The four in-house sums plus the variance row's inputs.
		/// </summary>
		private struct InhouseDebtorsResult {
			public decimal Charges;
			public decimal Levies;
			public decimal Payments;
			public decimal Expenses;
		}

		/// <summary>
		/// A key missing from the results gives a zeroed struct, so the callers' zero checks skip
		/// it.
		/// </summary>
		private static TaxAmountResult getTaxAmountForKey(Dictionary<int,TaxAmountResult> pResults,int pKey){
			return pResults.TryGetValue(pKey,out var result) ? result : new TaxAmountResult();
		}

		/// <summary>
		/// Writes one six-column row per product type that has quantity (name, quantity, excl, tax,
		/// levies, incl), followed by a total row. Its levies total decides mHasLevies and whether
		/// the Levies column is kept.
		/// </summary>
		private async Task printProductTypes( string pWhereStr, bool pMainCategory ) {
			int prodtTotalQuantity = 0;
			decimal prodtTotalAmountExcl = 0, prodtTotalTax = 0, prodtTotalAmountInc = 0, leviesTotalAmount = 0;
			if ( pMainCategory ) {
				if ( GarletorCache.ProductTypes != null ) {
					// Groups by the product's type id, with levies attributed to the type of their
					// source product.
					var productTypeAmounts = await getTaxAmountsByKey( "GarletorProducts.ProductTypeID", null, true );

					mCol = 1;
					foreach ( SdhProductTypeModel dr in GarletorCache.ProductTypes ) {
						var taxAmount = getTaxAmountForKey( productTypeAmounts, dr.ProductTypeID );
						// Types with no quantity in the period get no row.
						if(taxAmount.Quantity == 0)
							continue;

						// After each mCol++ the alignment call targets the cell about to be
						// written, not the one just filled.
						mExcelView.setCellValue( mRow, mCol++, dr.Name );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.Quantity );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountExcl );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.Tax );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.LeviesAmount );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountInc );

						prodtTotalAmountExcl += taxAmount.AmountExcl;
						prodtTotalTax += taxAmount.Tax;
						prodtTotalAmountInc += taxAmount.AmountInc;
						prodtTotalQuantity += taxAmount.Quantity;
						leviesTotalAmount += taxAmount.LeviesAmount;

						mCol = 1;
						mRow++;
					}

					// The total row uses the same column layout as the rows above it.
					mExcelView.setRowFontBold( mRow );
					mExcelView.setCellValue( mRow, mCol++, "Total of Products" );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

					mExcelView.setCellValue( mRow, mCol++, prodtTotalQuantity );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, prodtTotalAmountExcl );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, prodtTotalTax );

					// The Levies column is kept only when the summed levies are above zero. In
					// that case mHasLevies makes later sections write an empty cell in that
					// column.
					if (leviesTotalAmount> 0) {

						mHasLevies = true;
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, leviesTotalAmount );
					} else {
						// Deletes the whole Levies column, including values already written in the
						// rows above. mCol still points at column 5, so the inclusive total below
						// goes into the column that has just shifted left.
						mExcelView.DeleteCol( mCol );
					}

					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, prodtTotalAmountInc );
					// The second increment leaves a blank row between sections.
					mRow++;
					mRow++;
				}
			} else {
				if ( GarletorCache.SalesProductTypes != null ) {
					// Product types get levies; the sales types grouped by CategoryID do not.
					var productTypeAmounts = await getTaxAmountsByKey("GarletorProducts.ProductTypeID",null,true);
					var salesTypeAmounts = await getTaxAmountsByKey("SdTransactions.CategoryID",null,false);

					mCol = 1;
					foreach ( SdhProductTypeModel dr in GarletorCache.ProductTypes ) {
						// Only product types other than NonAccommodation are listed here. Sales
						// types follow in the next loop.
						if ( dr.ProductTypeType == ProductTypeTypes.NonAccommodation )
							continue;

						var taxAmount = getTaxAmountForKey(productTypeAmounts, dr.ProductTypeID);
						if(taxAmount.Quantity == 0)
							continue;

						mExcelView.setCellValue( mRow, mCol++, dr.Name );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.Quantity );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountExcl );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.Tax );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.LeviesAmount );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountInc );

						prodtTotalAmountExcl += taxAmount.AmountExcl;
						prodtTotalTax += taxAmount.Tax;
						prodtTotalAmountInc += taxAmount.AmountInc;
						prodtTotalQuantity += taxAmount.Quantity;
						leviesTotalAmount += taxAmount.LeviesAmount;

						mCol = 1;
						mRow++;
					}

					// Sales types are matched on SdTransactions.CategoryID.
					foreach ( SalesProductTypeModel dr in GarletorCache.SalesProductTypes ) {
						var taxAmount = getTaxAmountForKey(salesTypeAmounts, dr.SalesProductTypeID);
						if(taxAmount.Quantity == 0)
							continue;

						mExcelView.setCellValue( mRow, mCol++, dr.Name );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.Quantity );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountExcl );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.Tax );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						// Writes an empty Levies cell so the inclusive total stays in column 6
						// before any deletion.
						mExcelView.setCellValue( mRow, mCol++ );
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountInc );

						// Sales rows add nothing to leviesTotalAmount, so only product-type levies
						// decide whether the column is kept.
						prodtTotalAmountExcl += taxAmount.AmountExcl;
						prodtTotalTax += taxAmount.Tax;
						prodtTotalAmountInc += taxAmount.AmountInc;
						prodtTotalQuantity += taxAmount.Quantity;

						mCol = 1;
						mRow++;
					}

					mExcelView.setRowFontBold( mRow );
					mExcelView.setCellValue( mRow, mCol++, "Total of Products" );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

					mExcelView.setCellValue( mRow, mCol++, prodtTotalQuantity );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, prodtTotalAmountExcl );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, prodtTotalTax );

					if (leviesTotalAmount> 0) {

						mHasLevies = true;
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++, leviesTotalAmount );
					} else {
						mExcelView.DeleteCol( mCol );
					}

					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, prodtTotalAmountInc );
					mRow++;
					mRow++;
				}
			}
		}

		/// <summary>
		/// Writes one row per levy in the cache that has quantity, then a total. Levy rows are
		/// summed without levy attribution.
		/// </summary>
		private async Task printLevies( string pWhereStr ) {
			int levyTotalQuantity = 0;
			decimal levyTotalAmountExcl = 0, levyTotalTax = 0, levyTotalAmountInc = 0;
			if ( GarletorCache.Levies != null ) {
				var levyAmounts = await getTaxAmountsByKey("SdTransactions.LevyID",null,false);

				mCol = 1;
				foreach ( LevyInfo dr in GarletorCache.Levies ) {
					var taxAmount = getTaxAmountForKey(levyAmounts,dr.mLevyID);
					if(taxAmount.Quantity== 0)
						continue;

					mExcelView.setCellValue( mRow, mCol++, dr.mName );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.Quantity );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountExcl );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.Tax );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					//Always print a levies cell even if all empty for consistancy
					if (mHasLevies) {
						//Levies are not allowed to have levies
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
						mExcelView.setCellValue( mRow, mCol++ );
					}
					// Whether or not the Levies cell was written, this aligns the cell that
					// receives the inclusive total.
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountInc );

					levyTotalAmountExcl += taxAmount.AmountExcl;
					levyTotalTax += taxAmount.Tax;
					levyTotalAmountInc += taxAmount.AmountInc;
					levyTotalQuantity += taxAmount.Quantity;

					mCol = 1;
					mRow++;
				}

				// Total row for the levies section, with the same column layout.
				mExcelView.setRowFontBold( mRow );
				mExcelView.setCellValue( mRow, mCol++, "Total Levies" );
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

				mExcelView.setCellValue( mRow, mCol++, levyTotalQuantity );
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

				mExcelView.setCellValue( mRow, mCol++, levyTotalAmountExcl );
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

				mExcelView.setCellValue( mRow, mCol++, levyTotalTax );

				//Always print a levies cell even if all empty for consistancy
				if (mHasLevies) {
					//Levies are not allowed to have levies
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++ );
				}
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
				mExcelView.setCellValue( mRow, mCol++, levyTotalAmountInc );

				mRow++;
				mRow++;
			}
		}

		/// <summary>
		/// Overload that always filters payments on BankDate.
		/// </summary>
		private async Task printPaymentTypes( string pWhereStr ) {
			await printPaymentTypes(pWhereStr,false);
		}

		private async Task printPaymentTypes( string pWhereStr, bool pUseSelectedDate ) {
			int paytTotalQuantity= 0;
			decimal paytTotalAmountExcl = 0, paytTotalTax = 0, paytTotalAmountInc = 0;
			if ( GarletorCache.PaymentTypes != null ) {
				// pUseSelectedDate false forces the BankDate column; true uses the mIsBy flags
				// instead.
				var paymentTypeAmounts = await getTaxAmountsByKey("SdTransactions.PaymentTypeID", pUseSelectedDate ? null : "BankDate",false);

				mCol = 1;
				foreach ( SdlPaymentTypeModel dr in GarletorCache.PaymentTypes ) {
					var taxAmount = getTaxAmountForKey(paymentTypeAmounts,dr.PaymentTypeID);
					if(taxAmount.Quantity== 0)
						continue;

					mExcelView.setCellValue( mRow, mCol++, dr.Name );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.Quantity );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountExcl );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
					mExcelView.setCellValue( mRow, mCol++, taxAmount.Tax );

					//Always print a levies cell even if all empty for consistancy
					if (mHasLevies) {
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++ );
					}
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountInc );

					paytTotalAmountExcl += taxAmount.AmountExcl;
					paytTotalTax += taxAmount.Tax;
					paytTotalAmountInc += taxAmount.AmountInc;
					paytTotalQuantity += taxAmount.Quantity;

					mCol = 1;
					mRow++;
				}

				mExcelView.setRowFontBold( mRow );
				mExcelView.setCellValue( mRow, mCol++, "Total Payments" );
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

				mExcelView.setCellValue( mRow, mCol++, paytTotalQuantity );
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

				mExcelView.setCellValue( mRow, mCol++, paytTotalAmountExcl );
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

				mExcelView.setCellValue( mRow, mCol++, paytTotalTax );

				//Always print a levies cell even if all empty for consistancy
				if (mHasLevies) {
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++ );
				}
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
				mExcelView.setCellValue( mRow, mCol++, paytTotalAmountInc );
				mRow++;
				mRow++;
			}
		}

		/// <summary>
		/// Runs getTaxAmount filtered on BankDate by switching the flags for the duration of the
		/// call and then restoring the values saved here.
		/// </summary>
		private async Task<TaxAmountResult> getBankDateTaxAmount( DateTime pStartDate, DateTime pEndDate, string pWhereStr ) {
			bool tmpEffectiveDate = mIsByEffectiveDate;
			bool tmpCaptureDate = mIsByCaptureDate;
			bool tmpBankDate = mIsByBankDate;
			mIsByEffectiveDate = false;
			mIsByCaptureDate = false;
			mIsByBankDate = true;

			// Runs while mIsByBankDate alone is true, so getTaxAmount takes the bank-date branch.
			TaxAmountResult result = await getTaxAmount( pStartDate, pEndDate, pWhereStr );
			mIsByEffectiveDate = tmpEffectiveDate;
			mIsByCaptureDate = tmpCaptureDate;
			mIsByBankDate = tmpBankDate;
			return result;
		}

		private async Task printExpenses( string pWhereStr ) {
			await printExpenses(pWhereStr,false);
		}

		/// <summary>
		/// Writes one row per expense type, then a total. By default expenses are filtered on
		/// DateEffective, whatever the mIsBy flags say.
		/// </summary>
		private async Task printExpenses( string pWhereStr, bool pUseSelectedDate ) {
			int exptTotalQuantity = 0;
			decimal exptTotalAmountExcl = 0, exptTotalTax = 0, exptTotalAmountInc = 0;
			if ( GarletorCache.ExpenseTypes != null ) {
				var expenseTypeAmounts = await getTaxAmountsByKey("SdTransactions.ExpenseTypeID", pUseSelectedDate ? null : "DateEffective",false);

				mCol = 1;
				foreach ( SdlExpenseTypeModel dr in GarletorCache.ExpenseTypes ) {
					var taxAmount = getTaxAmountForKey(expenseTypeAmounts,dr.ExpenseTypeID);
					// Expenses are skipped on a zero inclusive amount, not on zero quantity as in
					// the other sections, so an expense with amount but no quantity still appears.
					if ( taxAmount.AmountInc == 0)
						continue;

					mExcelView.setCellValue( mRow, mCol++, dr.Name );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.Quantity );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountExcl );
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.Tax );
					//Always print a levies cell even if all empty for consistancy
					if (mHasLevies) {
						mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

						mExcelView.setCellValue( mRow, mCol++ );
					}
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++, taxAmount.AmountInc );

					exptTotalAmountExcl += taxAmount.AmountExcl;
					exptTotalTax += taxAmount.Tax;
					exptTotalAmountInc += taxAmount.AmountInc;
					exptTotalQuantity += taxAmount.Quantity;

					mCol = 1;
					mRow++;
				}

				mExcelView.setRowFontBold( mRow );
				mExcelView.setCellValue( mRow, mCol++, "Total Expenses " );
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

				mExcelView.setCellValue( mRow, mCol++, exptTotalQuantity );
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

				mExcelView.setCellValue( mRow, mCol++, exptTotalAmountExcl );
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

				mExcelView.setCellValue( mRow, mCol++, exptTotalTax );
				//Always print a levies cell even if all empty for consistancy
				if (mHasLevies) {
					mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

					mExcelView.setCellValue( mRow, mCol++ );
				}
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
				mExcelView.setCellValue( mRow, mCol++, exptTotalAmountInc );
				mRow++;
				mRow++;
			}
		}

		/// <summary>
		/// Writes a single bold row totalling deposit transactions in the period, using the current
		/// date mode.
		/// </summary>
		private async Task printDepositsApplied() {
			// The fragment starts with " AND " because getTaxAmount appends it after its own
			// conditions.
			String whereStr = " AND " + SdhTransaction.GetIsDepositString( "SdTransactions" );

			mCol = 1;

			// Uses the overload without levies, so the Levies cell written below is left empty.
			TaxAmountResult result = await getTaxAmount( mStartDate, mEndDate, whereStr );

			mExcelView.setRowFontBold( mRow );
			mExcelView.setCellValue( mRow, mCol++, "Deposits Applied" );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

			mExcelView.setCellValue( mRow, mCol++, result.Quantity );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

			mExcelView.setCellValue( mRow, mCol++, result.AmountExcl );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

			mExcelView.setCellValue( mRow, mCol++, result.Tax );

			//Always print a levies cell even if all empty for consistancy
			if (mHasLevies) {
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

				mExcelView.setCellValue( mRow, mCol++ );
			}
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellValue( mRow, mCol++, result.AmountInc );
			mRow++;
			mRow++;
		}

		/// <summary>
		/// Same deposit filter as printDepositsApplied, but matched on BankDate through
		/// getBankDateTaxAmount.
		/// </summary>
		private async Task printDepositsReceived() {
			String whereStr = " AND " + SdhTransaction.GetIsDepositString( "SdTransactions" );

			mCol = 1;

			TaxAmountResult result = await getBankDateTaxAmount( mStartDate, mEndDate, whereStr );

			mExcelView.setRowFontBold( mRow );
			mExcelView.setCellValue( mRow, mCol++, "Deposits Received" );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );

			mExcelView.setCellValue( mRow, mCol++, result.Quantity );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

			mExcelView.setCellValue( mRow, mCol++, result.AmountExcl );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

			mExcelView.setCellValue( mRow, mCol++, result.Tax );

			//Always print a levies cell even if all empty for consistancy
			if (mHasLevies) {
				mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );

				mExcelView.setCellValue( mRow, mCol++ );
			}
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellValue( mRow, mCol++, result.AmountInc );
			mRow++;
			mRow++;
		}

		/// <summary>
		/// Writes the header row at the cursor: an untitled name column, then Qty, Total (Excl.),
		/// Tax, Levies and Total (Incl.). It also sets each column's width and number format.
		/// </summary>
		private void printTaxHeader() {
			for ( int i = 1; i <= 5; i++ ) {
				mExcelView.setColFontSize( i, 8 );
			}
			// Registers this row as the column-header row of the sheet.
			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setRowFontBold( mRow );
			// Column 1 gets no header text, only its alignment and width.
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setColWidth( mCol++, 25 );

			mExcelView.setColWidth( mCol, 14 );
			// Quantities are shown as whole numbers; the columns after this one use the sheet's
			// currency format.
			mExcelView.setColFormat( mCol, "0" );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Center );
			mExcelView.setCellValue( mRow, mCol++, "Qty" );

			mExcelView.setColWidth( mCol, 16 );
			mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat() );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellValue( mRow, mCol++, "Total (Excl.)" );

			mExcelView.setColWidth( mCol, 16 );
			mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat() );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellValue( mRow, mCol++, "Tax" );

			mExcelView.setColWidth( mCol, 15 );
			mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat() );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			// The Levies header is always written. printProductTypes deletes this column when
			// there are no levies.
			mExcelView.setCellValue( mRow, mCol++, "Levies" );

			mExcelView.setColWidth( mCol, 16 );
			mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat() );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			// mCol is not advanced for the last cell because it is reset just below.
			mExcelView.setCellValue( mRow, mCol, "Total (Incl.)" );

			mRow++;
			mCol = 1;
		}

		/// <summary>
		/// Writes a title row and then label/value pairs in columns 1 and 2 for charges, levies,
		/// payments, expenses and their sum, up to mEndDate.
		/// </summary>
		private async Task printInhouseDebtors() {
			InhouseDebtorsResult inhouseDetails = await getInhouseDebtors( mEndDate );

			mCol = 1;
			// Widens column 1 from 25 to 38 for the longer labels; this applies to the whole
			// sheet.
			mExcelView.setColWidth( mCol, 38 );
			mExcelView.setRowFontBold( mRow );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Left );
			// Writes the title and moves straight to the next row.
			mExcelView.setCellValue( mRow++, mCol, "Inhouse Reservations up to and including " + mEndDate.ToString( "dd/MM/yyyy" ) );
			mExcelView.setCellValue( mRow, mCol++, "Charges" );

			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellFormat( mRow, mCol, mExcelView.getCurrencyFormat() );
			// mRow++ moves to the next line and mCol-- moves back to column 1 for the next label.
			mExcelView.setCellValue( mRow++, mCol--, inhouseDetails.Charges );

			mExcelView.setCellValue( mRow, mCol++, "Levies" );

			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellFormat( mRow, mCol, mExcelView.getCurrencyFormat() );
			mExcelView.setCellValue( mRow++, mCol--, inhouseDetails.Levies );

			mExcelView.setCellValue( mRow, mCol++, "Payments" );

			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellFormat( mRow, mCol, mExcelView.getCurrencyFormat() );
			mExcelView.setCellValue( mRow++, mCol--, inhouseDetails.Payments );

			mExcelView.setCellValue( mRow, mCol++, "Expenses" );

			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellFormat( mRow, mCol, mExcelView.getCurrencyFormat() );
			mExcelView.setCellValue( mRow++, mCol--, inhouseDetails.Expenses );

			mExcelView.setRowFontBold( mRow );

			mExcelView.setCellValue( mRow, mCol++, "Variance" );
			mExcelView.setCellAlignment( mRow, mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellFormat( mRow, mCol, mExcelView.getCurrencyFormat() );
			// The variance is a plain sum of the four figures. For example, charges 500, levies
			// 20, payments -520 and expenses 0 give 0.
			mExcelView.setCellValue( mRow++, mCol--,
				inhouseDetails.Charges + inhouseDetails.Levies + inhouseDetails.Payments + inhouseDetails.Expenses );
			// Together with the row advance above, this leaves two blank rows after the section.
			mRow++;
			mRow++;
		}

		/// <summary>
		/// Runs four sums in sequence. Each selects transactions by which id column is non-null:
		/// product, levy, payment type or expense type.
		/// </summary>
		private async Task<InhouseDebtorsResult> getInhouseDebtors( DateTime pDate ) {
			InhouseDebtorsResult result = new InhouseDebtorsResult();
			decimal amount = await getInhouseDebtorDetails( pDate, " SdTransactions.ProductID IS NOT NULL " );
			result.Charges = amount;

			amount = await getInhouseDebtorDetails( pDate, " SdTransactions.LevyID IS NOT NULL " );
			result.Levies = amount;

			amount = await getInhouseDebtorDetails( pDate, " SdTransactions.PaymentTypeID IS NOT NULL " );
			result.Payments = amount;

			amount = await getInhouseDebtorDetails( pDate, " SdTransactions.ExpenseTypeID IS NOT NULL " );
			result.Expenses = amount;
			return result;
		}

		/// <summary>
		/// Sums Amount for non-cancelled transactions of the active venue that match pWhereStr and
		/// belong to active, checked-in reservations on accommodation-type products. The effective
		/// date must not be later than pDate.
		/// </summary>
		private async Task<decimal> getInhouseDebtorDetails( DateTime pDate, String pWhereStr ) {
			decimal amount = 0;
			try {
				// Despite its name, this variable holds the whole query. Reservations are kept
				// only when their ProductID belongs to a product whose type is Accommodation.
				string whereStr = "SELECT SUM(SdTransactions.Amount)"
				                 + " FROM SdTransactions WITH (NOLOCK) WHERE " + pWhereStr
				                 + " AND SdTransactions.DateEffective <= @DateEffective"
				                 + " AND SdTransactions.Cancel_TransactionID IS NULL"
				                 + " AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString()
				                 + " AND SdTransactions.ReservationID IN " +
				                 " (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE "
				                 + " IsActive = " + DatabaseHandler.SQLBoolean( true )
				                 + " AND ReservationStatusID = " + ( ( int ) ReservationStatusTypes.CheckedIn ).ToString()
				                 + " AND ProductID IN (SELECT ProductID FROM GarletorProducts "
				                 +
				                 "                       WITH (NOLOCK) RIGHT OUTER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID "
				                 + "                       WHERE GarletorProductTypes.ProductTypeType = "
				                 + ( ( int ) ProductTypeTypes.Accommodation ).ToString()
				                 + "                       AND GarletorProducts.ProductID IS NOT NULL)) ";
				string sqlStr = whereStr;
				// The bound is pDate at midnight, with no end-of-day extension as in getTaxAmount.
				List<Infrastructure.Common.Structs.DBParam> parms = new List<DBParam>()
				{
					new DBParam() { Name = "@DateEffective", DBType = DbType.DateTime, Value = pDate.Date }
				};

				// SUM with no GROUP BY returns one row, so amount is set once.
				DataTable results = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parms));
				foreach ( DataRow dr in results.Rows ) {
					amount = DBUtils.SQLObjectGetDecimal( dr[ 0 ] );
				}
			} catch ( Exception exc ) {
				throw new Exception( exc.Message, exc );
			}

			return amount;
		}
	}
}
