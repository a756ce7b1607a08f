/*
 * Lists guest folios and accounts whose non-cancelled transactions sum to a credit, as Folio,
 * Account Name and Balance rows followed by a bold total. One SQL batch produces both groups as a
 * single table, using the current date as the departure cut-off. The rows are written in the order
 * the query returns them, and any zero amounts are skipped. Errors are rethrown with the same
 * message and the original as the inner exception.
 */
namespace TorteBex.Debtors
{
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Utilities;
    using TorteBex.ReportConverter;
    using BelraBex;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Infrastructure.Common.Structs;
    using System.Data;

    public class DebtorCreditBalance
    {
        /// <summary>
        /// Sheet being built; recreated per call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based cursors; after the header mCol is 4 and mRow is 2.
        /// </summary>
        private int mCol, mRow;
        /// <summary>
        /// Running sum of the Balance column; it starts at 0 when the instance is created and is
        /// not reset inside the method.
        /// </summary>
        decimal total = 0;

        public async Task<ReportModel> DebtorCreditBalanceReport()
        {
            List<string> description = new List<string>();
            string header = "Debtor Credit Balance Report";
            description.Add("This report generates a list of all debtors that have a credit balance.");

            mExcelView = new ClosedXML("DebtorCreditBalanceReport");
                        
            mCol = 1;
            mRow = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            // "@" is Excel's text format, so folio numbers are kept as text.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Account Name");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Balance");
            mRow++;


                  

            try
            {
                // The batch first totals non-cancelled, account-less transactions per reservation
                // and contact into #GuestBalances. It then selects departed reservations
                // (DateDepart <= @CurrentDate) whose sum is below zero, with the contact's first
                // and last name. UNION ALL adds accounts with a negative sum whose transactions
                // have no reservation or a departed one, with -1 as the folio. ORDER BY
                // ReservationID puts these account rows first, and the temp table is dropped at
                // the end.
                string sql = "SELECT ReservationID, ContactID, SUM(Amount) AS Amount INTO #GuestBalances FROM SdTransactions WITH (NOLOCK) WHERE ReservationID IS NOT NULL AND Cancel_TransactionID IS NULL AND AccountID IS NULL GROUP BY ReservationID, ContactID; SELECT g.ReservationID ,(SELECT ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '') FROM SdContacts WITH (NOLOCK) WHERE SdContacts.ContactID = rc.ContactID) ,SUM(g.Amount) FROM #GuestBalances g INNER JOIN SxReservationContacts rc WITH (NOLOCK) ON rc.ReservationID = g.ReservationID AND rc.ContactID = g.ContactID INNER JOIN SdReservations r WITH (NOLOCK) ON r.ReservationID = g.ReservationID WHERE r.DateDepart <= @CurrentDate GROUP BY g.ReservationID, rc.ContactID HAVING (SUM(g.Amount) < 0.00) UNION ALL SELECT -1 ,(SELECT Name FROM SdAccounts WITH (NOLOCK) WHERE SdAccounts.AccountID = a.AccountID) ,SUM(a.Amount) FROM (SELECT AccountID, ReservationID, SUM(Amount) AS Amount FROM SdTransactions WITH (NOLOCK) WHERE AccountID IS NOT NULL AND Cancel_TransactionID IS NULL GROUP BY AccountID, ReservationID) a LEFT JOIN SdReservations r WITH (NOLOCK) ON r.ReservationID = a.ReservationID WHERE a.ReservationID IS NULL OR r.DateDepart <= @CurrentDate GROUP BY a.AccountID HAVING (SUM(a.Amount) < 0.00) ORDER BY ReservationID; DROP TABLE #GuestBalances;";
                // @CurrentDate receives the application's current date and serves as the departure
                // cut-off in both halves of the query.
                var pl = new List<DBParam>()
                {
                    new DBParam()
                    {
                        Name = "@CurrentDate",
                        DBType = DbType.DateTime,
                        Value = Methods.GetCurrentDate()
                    }
                };

                // The table may be null; in that case no data rows are written and only the total
                // row appears.
                DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, pl));

                if (table != null)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        // The query already keeps only negative sums; this test also drops amounts
                        // that GarletorCache.IsZero treats as zero.
                        if (GarletorCache.IsZero(DBUtils.SQLObjectGetDecimal(row[2])))
                            continue;

                        var id = DBUtils.SQLObjectGetId(row[0]);
                        // Account rows carry -1 as the folio, so they show a blank Folio cell.
                        mExcelView.setCellValue(mRow, 1, (id > 0) ? id.ToString() : "");
                        mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetString(row[1]));
                        mExcelView.setCellValue(mRow, 3, DBUtils.SQLObjectGetDecimal(row[2]));
                        total += DBUtils.SQLObjectGetDecimal(row[2]);
                        mRow++;
                    }

                }
                // The total row follows the last data row, labelled in column 2 with the sum in
                // column 3.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, "Total");
                mExcelView.setCellValue(mRow, 3, total);
                return Converter.ConvertFromExcel(mExcelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
            }
            catch (Exception e)
            {
                // Wraps the error in a new Exception that keeps the message and the original as
                // its inner exception.
                throw new Exception(e.Message, e);
            }
        }
    }
}
