/*
 * Builds a spreadsheet of credit note transactions created within a date range and passes it to
 * the report converter. The public method writes the bold header row and stores the range. It then
 * awaits getCreditNotes, which queries grouped transaction amounts and appends one row per group,
 * followed by a totals row. The row and column counters are fields shared by both methods, so the
 * header must be written first, and it leaves mRow on the first data row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Invoices
{
    public class CreditNoteDetails
    {
        #region Private Variables

        private ClosedXML mExcelView;

        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Next column and row to write, as 1-based cell positions.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        #endregion

        /// <summary>
        /// Get Credit Notes Details Report
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">End Date</param>
        /// <returns>Report Model</returns>
        public async Task<ReportModel> GetCreditNotesDetailsReport(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView = new ClosedXML("Credit Notes");

            mStartDate = pStartDate;
            mEndDate = pEndDate;

            List<string> description = new List<string>
            {
                "This report lists all the credit notes generated for the period selected.",
                "The created date is the date on which the credit note was generated."
            };

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            // Each width call after an mCol++ applies to the column about to get the next heading.
            // The widths set here therefore land on columns 1, 3, 4 and 5, and the right alignment
            // on column 5, the amount column.
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "Invoice No.");

            mExcelView.setCellValue(mRow, mCol++, "Folio No.");
            mExcelView.setColWidth(mCol, 18);

            mExcelView.setCellValue(mRow, mCol++, "Created");
            mExcelView.setColWidth(mCol, 18);

            mExcelView.setCellValue(mRow, mCol++, "Account Name");
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mRow++;

            await getCreditNotes();

            return Converter.ConvertFromExcel(mExcelView, "List of Credit Notes", description, pStartDate, pEndDate);
        }

        private async Task getCreditNotes()
        {
            decimal amount = 0;
            decimal grandTotal = 0;

            // Sums transactions of a fixed expense type per credit note invoice, reservation,
            // creation time, contact and account. The unnamed fifth column is the account's name
            // from the shared accounts table or, when that is null, the contact's first and last
            // name joined by a space. Rows with a Cancel_TransactionID are left out, and both ends
            // of the range are inclusive.
            string query = "SELECT Trans.CreditNote_InvoiceID,Trans.ReservationID,Trans.DateCreated,SUM(Trans.Amount) AS Amount,ISNULL((SELECT " +
                           GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) " +
                           "WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = Trans.AccountID), " +
                           "(SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM " +
                           GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " +
                           GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = Trans.ContactID)) FROM SdTransactions Trans WITH (NOLOCK) " +
                           "WHERE Trans.Expensetypeid = 24" +
                           " AND Trans.DateCreated >= @StartDate AND Trans.DateCreated <= @EndDate " +
                           "AND Trans.Cancel_TransactionID IS NULL " +
                           "GROUP BY Trans.CreditNote_InvoiceID,Trans.ReservationID,Trans.DateCreated,Trans.ContactID,Trans.AccountID";

            List<DBParam> parameters = new List<DBParam>();
            DBParam param = new DBParam();

            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            param.Value = mStartDate;
            parameters.Add(param);

            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            param.Value = mEndDate;
            parameters.Add(param);

            DataTable dt = HelperClass.GetDataSetTable((await HelperClass.GetDataSet2(query, parameters)));
            foreach (DataRow dr in dt.Rows)
            {
                // Each row restarts at column 1, in header order: invoice, folio, created, name,
                // amount.
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[0]));

                // The reservation id is written only when positive, so the Folio cell stays blank
                // otherwise; mCol still advances below, so later cells keep their columns.
                if (DBUtils.SQLObjectGetId(dr[1]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(dr[1]));
                }

                mCol++;
                mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy HH:mm:ss");
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[2]));

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]));

                // The summed amount is negated before printing and totalling. For example, a group
                // summing to -150.00 prints as 150.00 and adds 150.00 to grandTotal.
                grandTotal += (amount = DBUtils.SQLObjectGetDecimal(dr[3]) * -1);

                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow++, mCol, amount);
            }

            // mRow already points past the last data row, so this leaves one blank row before the
            // totals; with no rows, the totals land on row 3 and show 0.
            mRow++;

            mExcelView.setRowFontBold(mRow);
            // The label goes under Account Name (column 4) and the sum under Amount (column 5).
            mExcelView.setCellValue(mRow, 4, "Totals");
            mExcelView.setCellValue(mRow, 5, grandTotal);
            mExcelView.setCellFormat(mRow, 5, mExcelView.getCurrencyFormat());
        }
    }
}
