/*
 * Builds a two-column report of guest name and email address for contacts that have a non-empty
 * email and are linked to at least one quote created within the chosen period. QuoteEmailsReport
 * creates a fresh sheet, resets the shared row and column cursor, awaits doQuoteEmails to write
 * the header and data rows, then hands the finished sheet to ReportConverter. doQuoteEmails
 * advances the row cursor before writing, so row 1 stays empty and the header lands on row 2.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;

namespace TorteBex.FrontDesk
{
    public class QuoteEmails
    {
        /// <summary>
        /// Sheet wrapper replaced on every QuoteEmailsReport call, so an instance holds only the
        /// most recent report.
        /// </summary>
        ClosedXML mExcelView = null;

        /// <summary>
        /// One-based write cursor shared by both methods; each helper call moves it along as cells
        /// are written.
        /// </summary>
        int mCol;
        int mRow;

        public async Task<ReportModel> QuoteEmailsReport(System.DateTime pStartDate, System.DateTime pEndDate)
        {
            List<string> description = new List<string>();
            string header = "Quote Emails";

            description.Add("Quote Emails");
            description.Add("This report shows a list of all contacts that have email addresses and are linked to quotes where the quote's created date falls in between the user selected period.");

            mExcelView = new ClosedXML("Quote Emails");

            mCol = 1;
            mRow = 1;

            await doQuoteEmails(pStartDate, pEndDate);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task doQuoteEmails(System.DateTime pStartDate, System.DateTime pEndDate)
        {
            mExcelView.setPageOrientation(false);

            mCol = 1;
            // mRow arrives as 1, so this puts the column header on row 2.
            mRow++;

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mExcelView.setColWidth(mCol, 45);
            mExcelView.setCellValue(mRow, mCol, "Email Address");
            mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            mRow++;

            // The IN subquery lists each contact once, even when they have several quotes in
            // range. Both bounds are inclusive. ISNULL on each name part keeps a missing part from
            // nulling the whole name, so a first name of "Ann" with no last name gives "Ann ".
            string sql = "select isnull(firstname, '') + ' ' + ISNULL(lastname, '') as Guest,EmailAddress from " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) where (isnull(EmailAddress, '') <> '') and ContactID in (select ContactID from SdQuotes WITH (NOLOCK) where DateCreated>=@Date1 AND DateCreated<=@Date2) order by Guest";

            List<DBParam> parameters = new List<DBParam>();
            DBParam param = new DBParam();
            param.Name = "@Date1";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate;
            parameters.Add(param);
            param = new DBParam();
            param.Name = "@Date2";
            param.DBType = DbType.DateTime;
            param.Value = pEndDate;
            parameters.Add(param);

            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters));

            // A null table leaves only the header row on the sheet.
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    mCol = 1;

                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[0]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[1]));

                    mRow++;
                }
            }
        }
    }
}
