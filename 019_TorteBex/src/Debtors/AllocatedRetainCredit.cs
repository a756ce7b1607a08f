/*
 * Builds a spreadsheet report of uncancelled transactions with payment type 31 and CreditNotePaid
 * set, whose effective date falls within a given day range, then converts the sheet into a
 * ReportModel. AllocatedRetainCreditReport creates the sheet and resets the row and column cursor.
 * printAllocatedRetainCredit then writes a header row, runs the query, writes one row per
 * transaction and ends with a bold total row. Both methods share the sheet and cursor fields, so
 * the print step depends on the entry method having set them first.
 */
namespace TorteBex.Debtors
{
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;
    using DatabaseHandlers;
	using ReportConverter;
    using BelraBex;
    using global::ClosedXML.Excel;

    public class AllocatedRetainCredit
    {
        /// <summary>
        /// Sheet being built and its 1-based write cursor, replaced or reset on each report call.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;

		public async Task<ReportModel> AllocatedRetainCreditReport(DateTime pStartDate, DateTime pEndDate)
		{
			var description = new List<string>();
			string header = "Allocated Retain Credit";
			description.Add("Allocated Retain Credit");
			// A new sheet and a cursor at row 1, column 1 mean no output from an earlier call
			// carries over.
			mExcelView = new ClosedXML(header);          
			mRow = 1;
			mCol = 1;
		    // Awaited so the sheet is complete before it is converted.
		    await printAllocatedRetainCredit(pStartDate, pEndDate);
		    return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		private async Task printAllocatedRetainCredit(DateTime pStartDate, DateTime pEndDate)
		{
			mCol = 1;
			mExcelView.setPageOrientation(true);
			mExcelView.setRowFontBold(mRow);
			// Each of the five blocks below sets the width, format and alignment of one column,
			// writes its heading and advances mCol, filling columns 1 to 5.
			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setColWidth(mCol, 15);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Debtor");

			mExcelView.setColWidth(mCol, 18);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Capture Date");

			mExcelView.setColWidth(mCol, 18);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Effective Date");

			mExcelView.setColWidth(mCol, 12);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, mCol++, "Amount");

			mExcelView.setColWidth(mCol, 25);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Description");

			// The cursor moves to the first data row, which is row 2 on a fresh sheet.
			mRow++;
			mCol = 1;

			decimal amount = 0;

			// Moves the end to 23:59:59 on the end day, so a value with any time of day still
			// covers that whole day under the <= filter below.
			pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            // The loop reads result columns by position: 0 effective date, 1 created date, 4
            // account name, 5 amount, 6 comments. Reordering the select list breaks that mapping.
            // Cancelled transactions are excluded.
            var sql = "SELECT " +
                      " SdTransactions.DateEffective," +
                      "SdTransactions.DateCreated," +
                      "SdTransactions.ReservationID," +
                      "(SELECT NULL)," +
                      "(SELECT  " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " 
                                  + GarletorCache.GetSharedTableName("SdAccounts") 
                                  + " WITH (NOLOCK) WHERE " 
                                  + GarletorCache.GetSharedTableName("SdAccounts") 
                                  + ".AccountID = SdTransactions.AccountID) AS AccountName," +
                      "SdTransactions.Amount," +
                      "SdTransactions.Comments" +
                      " FROM SdTransactions WITH (NOLOCK) " +
                      " WHERE SdTransactions.Cancel_TransactionID IS NULL" +
                      " AND SdTransactions.DateEffective >= @StartDate" +
                      " AND SdTransactions.DateEffective <= @EndDate" +
                      " AND (PaymentTypeID=" + 31 + ")" +
                      " AND CreditNotePaid=" + DatabaseHandler.SQLBoolean(true);

            var parameters = new List<DBParam>();
            var param = new DBParam();

            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            // The start is cut to midnight, so the range begins at the start of the start day.
            param.Value = pStartDate.Date;
            parameters.Add(param);

            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            param.Value = pEndDate;
            parameters.Add(param);

            var ds = await HelperClass.GetDataSet2(sql, parameters);
            DataTable dt = HelperClass.GetDataSetTable(ds);

            decimal total = 0;

            foreach (DataRow dr in dt.Rows)
            {
                //Debtor
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[4]).Trim());

                //CaptureDate
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]).ToString(""));

                //EffDate
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[0]).ToString(""));

                //Amount
                amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                // Running sum of every row's amount, used for the closing row.
                total = total + amount;
                mExcelView.setCellValue(mRow, mCol++, amount);

                //Description
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[6]).Trim());

                mRow++;
                mCol = 1;
            }

            // The total row lands just below the last data row. With no rows it is row 2 and shows
            // 0.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total");
            // Column 4 is the Amount column, so the total sits under the amounts.
            mCol = 4;
            mExcelView.setCellValue(mRow, mCol++, total);
        }
    }
}
