/*
 * Builds a nine-column quote listing for stays that fall within the chosen dates, followed by a
 * bold total of the Amount column. QuotesReport creates a fresh sheet, resets the shared row and
 * column cursor, awaits doQuotes, then converts the sheet with ReportConverter. doQuotes writes
 * the header on row 2 and builds one SQL query. The query uses correlated subqueries to fetch
 * names and the summed amount for each quote. The caller's pInactive flag chooses whether active
 * or inactive quotes are listed, and waitlisted quotes are always left out.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;

namespace TorteBex.FrontDesk
{
    public class Quotes
    {
        /// <summary>
        /// Sheet wrapper replaced on every QuotesReport call, so an instance holds only the most
        /// recent report.
        /// </summary>
        ClosedXML mExcelView = null;

        /// <summary>
        /// One-based write cursor shared by both methods. Column indexes written here must match
        /// the query's column order.
        /// </summary>
        int mCol;
        int mRow;

        public async Task<ReportModel> QuotesReport(System.DateTime pStartDate, System.DateTime pEndDate, bool pInactive)
        {
            List<string> description = new List<string>();
            string header = "Quotes";

            description.Add("Quotes");
            description.Add("This report lists all quotations added to the system for the dates specified by the user.");

            mExcelView = new ClosedXML("Quotes");

            mCol = 1;
            mRow = 1;

            await doQuotes(pStartDate, pEndDate, pInactive);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task doQuotes(System.DateTime pStartDate, System.DateTime pEndDate, bool pInactive)
        {
            mExcelView.setPageOrientation(false);

            mCol = 1;
            mRow++;

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Quote #");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Contact");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Booked by Contact");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol, "Arrival Date");
            // The date format is set on the whole column, so it covers every data row below the
            // header.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol, "Departure Date");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Created By");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mExcelView.setColWidth(mCol, 15);
            // The currency format is taken from the wrapper itself, so Amount cells follow
            // whatever format it reports.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setCellValue(mRow, mCol, "Remarks");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mRow++;

            StringBuilder sb = new StringBuilder();
            // Each subquery below returns at most one value per quote, and the reader loop maps
            // them by position to columns 1 to 9. The Booked By column is an account name looked
            // up through OtherAccID, not a contact.
            sb.Append("SELECT Q.QuoteID");
            sb.Append(",(SELECT ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE Q.ContactID = C.ContactID)");
            sb.Append(",ISNULL((SELECT A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE Q.OtherAccID = A.AccountID),'')");
            // ISNULL sits inside the subquery here, so a quote with no matching contact still
            // yields NULL for this column rather than an empty string.
            sb.Append(",(SELECT ISNULL(D.FirstName, '') + ' ' + ISNULL(D.LastName, '') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " D WITH (NOLOCK) WHERE Q.BookedByContactID = D.ContactID)");
            sb.Append(",DateArrival");
            sb.Append(",DateDeparture");
            sb.Append(",(SELECT ISNULL(U.FirstName, '') + ' ' + ISNULL(U.LastName, '') FROM SdUsers U WITH (NOLOCK) WHERE Q.UserID = U.UserId)");
            // SUM over no matching transactions gives NULL, and that NULL is passed to
            // SQLObjectGetDecimal both for the cell and for the total.
            sb.Append(",(SELECT SUM(QT.Amount) FROM SdQuoteTransactions QT WITH (NOLOCK) WHERE Q.QuoteID = QT.QuoteID)");
            sb.Append(",ISNULL(Q.Remarks, '')");
            sb.Append(" FROM SdQuotes Q WITH (NOLOCK)");
            // A quote is listed only when both its arrival and its departure fall within the
            // range, so a stay that crosses either end is left out.
            sb.Append(" WHERE Q.DateArrival >= @StartDate AND Q.DateDeparture <= @EndDate");
            sb.Append(" AND Q.IsWaitlist = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false));
            // Exactly one IsActive filter is appended, so active and inactive quotes never appear
            // together in one report.
            if (pInactive)
            {
                sb.Append(" AND Q.IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false));
            }
            else
            {
                sb.Append(" AND Q.IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true));
            }
            sb.Append(" ORDER BY Q.DateArrival ASC");

            // Accumulates the same decimal written into column 8 of each row. For example, amounts
            // of 100.00 and 250.50 give a total of 350.50.
            decimal totalAmount = 0;

            List<DBParam> parameters = new List<DBParam>();
            DBParam param = new DBParam();
            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate;
            parameters.Add(param);
            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            param.Value = pEndDate;
            parameters.Add(param);

            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sb.ToString(), parameters));

            // A null table leaves only the header. A table with no rows still gets a total row of
            // 0.
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    mCol = 1;

                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[0]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[3]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[5]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[6]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dr[7]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[8]));

                    totalAmount += BelraBex.DBUtils.SQLObjectGetDecimal(dr[7]);

                    mRow++;
                }

                // Leaves one blank row between the last quote and the total.
                mRow++;

                mExcelView.setRowFontBold(mRow);
                // Columns 7 and 8 put the label under Created By and the sum under Amount.
                mExcelView.setCellValue(mRow, 7, "Total");
                mExcelView.setCellValue(mRow, 8, totalAmount);

            }
        }
    }
}
