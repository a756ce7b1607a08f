/*
 * Builds a spreadsheet report of cancelled invoices over a date range.
 * GetCancelledInvoiceDetailsReport chooses which invoice date column filters the range and writes
 * a formatted 14-column header row. It then passes the SQL filter fragment to
 * getChargeExpensePaymentAmounts, which runs one batched query and appends one row per invoice
 * plus a totals row. Both methods share the workbook wrapper and the mRow/mCol cursor fields, so
 * the header must be written first and mRow must point at the next free row. The finished workbook
 * goes to ReportConverter along with the description lines and the requested dates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;

namespace TorteBex.Invoices
{
    public class CancelledInvoiceDetails
    {
        /// <summary>
        /// mCol and mRow are 1-based cell cursors shared by both methods. Every write uses mCol++
        /// to step to the next column, and mRow advances only after a complete row.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// A new wrapper is assigned on each report call. The data method writes into whatever
        /// instance is held here.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// The integer values are what callers pass as pByDate: 0 filters on IssueDate, 1 on
        /// DateCreated and 2 on CancelDate.
        /// </summary>
        private enum ByDate
        {

            EffectiveDate = 0,

            CreatedDate = 1,

            Cancelled = 2

        }

        /// <summary>
        /// pByDate is compared against the ByDate values. The start and end dates are widened to
        /// whole days later, when the query parameters are built.
        /// </summary>
        public async Task<ReportModel> GetCancelledInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate,
                                                                   int pByDate)

        {
            mExcelView = new ClosedXML("Cancelled Invoice Details");
            var description = new List<string> {

                "This report lists all the cancelled invoices for the period selected.",

                "The effective date, cancellation or created date can be used as the selection criteria.",

                "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",

                "The report displays all detail contained on an invoice including the user that cancelled the invoice and cancellation reason."

            };

            // The chosen fragment is spliced into the WHERE clause ahead of the IsCancelled test,
            // and it refers only to the @StartDate and @EndDate parameters. If pByDate matches
            // none of the three values, it stays empty.
            var dateStr = "";

            if (pByDate == (int)ByDate.EffectiveDate)

            {
                dateStr = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            }

            else if (pByDate == (int)ByDate.CreatedDate)

            {
                dateStr = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";

            }

            else if (pByDate == (int)ByDate.Cancelled)

            {
                dateStr = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";

            }
            // Each header column sets its format, font size, width and alignment, writes its
            // caption, and then moves on with mCol++. The column order here must match the order
            // in which cells are written for each data row.
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setPageOrientation(true);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Inv. No.");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created By");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account");
            // The four money columns (Charges, Expenses, Payments, Total) share the wrapper's
            // currency format and are right-aligned.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Charges");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Expenses");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Payments");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Cancelled");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Cancelled User");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Cancelled Reason");

            // Moves the cursor under the header so that invoice rows start on the next row.
            mRow++;
            // Passing true selects cancelled mode. Only invoices flagged IsCancelled are read, and
            // the cancel date, user and reason columns are written in place of arrival, departure
            // and nights.
            await getChargeExpensePaymentAmounts(pStartDate, pEndDate, dateStr, true);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Cancelled Invoice Details", description,
                                                              pStartDate, pEndDate);


        }
        /// <summary>
        /// Runs the query, writes one row per invoice starting at mRow, and accumulates running
        /// totals for a final bold totals row. pDateStr must be a valid SQL condition on
        /// SdInvoices. pIsCancelled both filters the query and decides which optional columns each
        /// row gets.
        /// </summary>
        private async Task getChargeExpensePaymentAmounts(DateTime pStartDate, DateTime pEndDate, String pDateStr,
                                                         bool pIsCancelled)

        {

            decimal expTotal;

            decimal chargeTotal;

            decimal paymentTotal;

            decimal totalInvoiced;

            // Running sums across every row read, used only by the totals row.
            decimal hotelCharges = 0;

            decimal hotelExpenses = 0;

            decimal hotelPayments = 0;
            // Despite its name, this becomes true once at least one row has been read, and that is
            // what enables the totals row.
            var mIsEmpty = false;


            // The contact and account table names are resolved at run time and concatenated into
            // the SQL text.
            string contactTableName = GarletorCache.GetSharedTableName("SdContacts");
            string accountTableName = GarletorCache.GetSharedTableName("SdAccounts");

            // The batch first copies the matching invoices into #Invoices. It then sums each
            // invoice's linked amounts into #InvoiceTotals, splitting them into charges (product
            // or levy), expenses and payments, and skipping transactions that have a
            // Cancel_TransactionID. The final select LEFT JOINs those totals, so an invoice with
            // no qualifying transactions still appears with NULL sums. SET NOCOUNT ON keeps
            // row-count messages out of the batch results.
            var mSql = "SET NOCOUNT ON; " +
                       "SELECT InvoiceID, IssueDate, DateCreated, UserID, ReservationID, " +
                       "AccountID, CancelDate, Cancel_UserID, CancelReason " +
                       "INTO #Invoices " +
                       "FROM SdInvoices WITH (NOLOCK) " +
                       "WHERE " +
                       pDateStr +
                       " AND SdInvoices.IsCancelled = @IsCancelled; " +
                       "SELECT IT.InvoiceID, " +
                       "SUM(CASE WHEN T.Cancel_TransactionID IS NULL AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL) THEN IT.Amount END) AS Charges, " +
                       "SUM(CASE WHEN T.Cancel_TransactionID IS NULL AND T.ExpenseTypeID IS NOT NULL THEN IT.Amount END) AS Expenses, " +
                       "SUM(CASE WHEN T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NOT NULL THEN IT.Amount END) AS Payments " +
                       "INTO #InvoiceTotals " +
                       "FROM #Invoices I INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK) ON " +
                       "IT.InvoiceID = I.InvoiceID AND IT.IsCancelled = @IsCancelled " +
                       "INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = IT.TransactionID " +
                       "GROUP BY IT.InvoiceID; " +
                       "SELECT I.InvoiceID, I.IssueDate, I.DateCreated, (U.Firstname + ' ' + U.Lastname) AS UserName, I.ReservationID, " +
                       "R.DateArrival, R.DateDepart, (C.Lastname + ' - '  + C.Firstname) AS Guest, " +
                       "A.Name AS Account, I.CancelDate, (CU.Firstname + ' ' + CU.Lastname) AS CancUserName, I.CancelReason, " +
                       "G.Charges, G.Expenses, G.Payments FROM #Invoices I " +
                       "LEFT JOIN #InvoiceTotals G ON G.InvoiceID = I.InvoiceID " +
                       "LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = I.UserID " +
                       "LEFT JOIN SdUsers CU WITH (NOLOCK) ON CU.UserID = I.Cancel_UserID " +
                       "LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = I.ReservationID " +
                       "LEFT JOIN " + contactTableName + " C WITH (NOLOCK) ON C.ContactID = R.ContactID " +
                       "LEFT JOIN " + accountTableName + " A WITH (NOLOCK) ON A.AccountID = I.AccountID " +
                       "ORDER BY I.InvoiceID; " +

                       "DROP TABLE #InvoiceTotals; " +
                       "DROP TABLE #Invoices;";

            // Each value travels as a typed parameter. Only the date fragment and the table names
            // are concatenated into the SQL.
            var sqlParams = new List<DBParam>();

            // Truncated to midnight, so the start day is included from 00:00:00.
            var dParam = new DBParam

            {

                Name = "@StartDate",

                DBType = DbType.DateTime,

                Value = pStartDate.Date

            };
            sqlParams.Add(dParam);
            // An end day given at 14:30 becomes 23:59:59 on that same day, so the inclusive <=
            // test covers the whole last day.
            dParam = new DBParam

            {

                Name = "@EndDate",

                DBType = DbType.DateTime,

                Value = pEndDate.Date.AddDays(1).AddSeconds(-1)

            };
            sqlParams.Add(dParam);
            dParam = new DBParam

            {

                Name = "@IsCancelled",

                DBType = DbType.Boolean,

                Value = pIsCancelled

            };
            sqlParams.Add(dParam);



            var ds = await HelperClass.GetDataSet2(mSql, sqlParams);


            // Column indexes follow the final SELECT: 0 InvoiceID, 1 IssueDate, 2 DateCreated, 3
            // creator name, 4 ReservationID, 5 arrival, 6 departure, 7 Guest, 8 Account, 9
            // CancelDate, 10 cancelling user, 11 CancelReason, 12 Charges, 13 Expenses, 14
            // Payments. Reordering the SELECT breaks these reads.
            foreach (DataRow dr in HelperClass.GetDataSetTable(ds).Rows)
            {
                mIsEmpty = true;

                chargeTotal = DBUtils.SQLObjectGetDecimal(dr[12]);

                expTotal = DBUtils.SQLObjectGetDecimal(dr[13]);

                paymentTotal = DBUtils.SQLObjectGetDecimal(dr[14]);


                // Each data row restarts at the first column.
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[0]));

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[2]).ToString());

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]));


                // When SQLObjectGetId yields -1 the Folio cell is left blank; otherwise the raw
                // reservation value is written as an integer.
                mExcelView.setCellValue(mRow, mCol++,
                                        DBUtils.SQLObjectGetId(dr[4]) != -1 ? Convert.ToInt32(dr[4]).ToString() : "");

                // In non-cancelled mode, three extra cells (arrival, departure and nights) are
                // written after Folio. Every later column shifts right by three, which is why the
                // totals row uses a different start column.
                if (!pIsCancelled)
                {
                    // Both dates must differ from SqlDateTime.MinValue; if either one does, all
                    // three cells are written blank so the columns stay aligned.
                    if (((SqlDateTime)DBUtils.SQLObjectGetDateTime(dr[5]) != SqlDateTime.MinValue) &&
                        ((SqlDateTime)DBUtils.SQLObjectGetDateTime(dr[6]) != SqlDateTime.MinValue))

                    {
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[5]).ToString());

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[6]).ToString());

                        // Nights are the whole-day difference of the two dates. An arrival on the
                        // 3rd and a departure on the 7th gives 4.
                        mExcelView.setCellValue(mRow, mCol++,
                                                (DBUtils.SQLObjectGetDateTime(dr[6]) -
                                                 DBUtils.SQLObjectGetDateTime(dr[5])).Days.ToString());
                    }

                    else
                    {

                        mExcelView.setCellValue(mRow, mCol++, "");

                        mExcelView.setCellValue(mRow, mCol++, "");

                        mExcelView.setCellValue(mRow, mCol++, "");



                    }

                }


                // A blank guest is shown as "POS" and a blank account as "Guest".
                mExcelView.setCellValue(mRow, mCol++,
                                        (DBUtils.SQLObjectGetString(dr[7]) == "" ? "POS" : DBUtils.SQLObjectGetString(dr[7])));

                mExcelView.setCellValue(mRow, mCol++,
                                        (DBUtils.SQLObjectGetString(dr[8]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dr[8])));


                mExcelView.setCellValue(mRow, mCol++, chargeTotal.ToString());

                mExcelView.setCellValue(mRow, mCol++, expTotal.ToString());

                mExcelView.setCellValue(mRow, mCol++, paymentTotal.ToString());

                hotelCharges += chargeTotal;
                hotelExpenses += expTotal;
                hotelPayments += paymentTotal;

                // The row total adds all three sums. Charges 100, expenses 20 and payments 50 give
                // 170.
                totalInvoiced = chargeTotal + expTotal + paymentTotal;

                mExcelView.setCellValue(mRow, mCol++, totalInvoiced.ToString());

                if (pIsCancelled)
                {
                    // The cancel date is written only when it differs from SqlDateTime.MinValue;
                    // otherwise the cell is blank.
                    mExcelView.setCellValue(mRow, mCol++,
                                            !((SqlDateTime)DBUtils.SQLObjectGetDateTime(dr[9]) == SqlDateTime.MinValue)
                                                ? DBUtils.SQLObjectGetDateTime(dr[9]).ToString()
                                                : "");

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[10]));

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]));

                }

                mRow++;

            }

            if (mIsEmpty)

            {
                // The grand total is built from the three running sums, the same way each row
                // total is built.
                totalInvoiced = hotelCharges + hotelExpenses + hotelPayments;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);

                mExcelView.setCellValue(mRow, mCol++, "Total");
                // The sums must land under the Charges column. In cancelled mode that is column 8
                // (five fixed columns, then Guest and Account). The three extra non-cancelled
                // columns push it to 11.
                if (pIsCancelled)
                {
                    mCol = 8;
                }
                else
                {
                    mCol = 11;
                }
                mExcelView.setCellValue(mRow, mCol++, hotelCharges.ToString());

                mExcelView.setCellValue(mRow, mCol++, hotelExpenses.ToString());

                mExcelView.setCellValue(mRow, mCol++, hotelPayments.ToString());

                mExcelView.setCellValue(mRow, mCol++, totalInvoiced.ToString());
                mRow++;
            }

            else

            {

                // With no rows read, a single message is written in the first column in place of a
                // totals row.
                mExcelView.setCellValue(mRow++, 1, "No Values were returned.");

            }



        }

    }
}
