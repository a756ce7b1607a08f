/*
 * Builds a one-month analysis workbook. The summary sheet shows deposits held brought forward and
 * carried forward, deposits applied and received, income grouped by payment and expense type, and
 * sales grouped by product and levy; optional detail sheets can follow. MonthlyAnalysisReport
 * creates the sheet writer and calls doMonthEnd, then converts the workbook into a ReportModel.
 * doMonthEnd fixes the month window and calls the section writers in a set order. Those writers
 * share the month bounds, the running totals and the row cursors kept in fields. Each deposit
 * section caches its query result, so a later detailed pass shows exactly the rows the summary
 * pass counted.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using System.Data;
using BelraBex;
using Infrastructure.Common.Structs;
using System.Collections.Generic;
using Infrastructure.Common;
using ClosedXML.Excel;
using TorteBex.ReportConverter;
using TorteBex.Deposits;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Every section method reads and writes the same instance fields (row cursors, month bounds,
    /// totals), so the section calls inside doMonthEnd depend on each other's order. One report at
    /// a time should be built through an instance.
    /// </summary>
    public class MonthlyAnalysis
    {
        /// <summary>
        /// Payment type ID spliced into the deposit queries as a literal number. It selects deposit
        /// payments together with whatever the GetIsDepositString test matches, and it also picks
        /// the negative-amount branch of each deposit filter.
        /// </summary>
        private const int DepositPayID = 31;

        /// <summary>
        /// Sheet writer created anew in MonthlyAnalysisReport. Every section writes cells into it,
        /// and the finished workbook is passed to Converter.ConvertFromExcel.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Refunds and cancellations for the report month, loaded once at the start of doMonthEnd.
        /// The same list is passed to every GetRefundAmount and GetCancellationFee call in the four
        /// deposit sections.
        /// </summary>
        private List<Infrastructure.Common.Structs.AccountingTransStruct> mTrans;
        /// <summary>
        /// Helper that loads mTrans and works out each deposit row's refund amount and cancellation
        /// fee. It is created in doMonthEnd before any section runs.
        /// </summary>
        private OnHandAtMonthEnd mAtMonthEnd;
        /// <summary>
        /// Cached results of the four deposit queries (b/f, c/f, received, applied), null until
        /// first fetched. The summary pass fills them and the detailed pass reuses them instead of
        /// querying again.
        /// </summary>
        private DataTable mDepBFDataTable = null;
        private DataTable mDepCFDataTable = null;
        private DataTable mDepRcDataTable = null;
        private DataTable mDepApDataTable = null;
        private int mCol;
        /// <summary>
        /// Row cursor for the section being written. doMonthEnd sets it to 1, 5 or 7 before each
        /// summary section. The detailed sheets start from whatever value it was left at.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Month window used by every query. mStart is midnight on the 1st and mEnd is 23:59:59 on
        /// the month's last day; both are set in doMonthEnd before anything is fetched.
        /// </summary>
        private DateTime mStart = DateTime.MinValue;
        private DateTime mEnd = DateTime.MinValue;
        /// <summary>
        /// First free row below the side-by-side income and sales lists on the summary sheet.
        /// income and sales each raise it to their own end row, and the totals, the carried-forward
        /// line and the footnotes are written beneath it.
        /// </summary>
        private int mLastRow = 1;
        private decimal mIhdeb = 0;
        /// <summary>
        /// Deposits applied total, filled by depap. In summary mode it is turned non-negative, and
        /// doMonthEnd then adds it into the Total Income figure.
        /// </summary>
        private decimal mDepap = 0;
        /// <summary>
        /// Income total: the absolute values of each payment and expense group from income().
        /// doMonthEnd then increases it by mIhdeb and mDepap before writing Total Income.
        /// </summary>
        private decimal mIncome = 0;
        /// <summary>
        /// Sales total: accommodation, conferencing, other products and levies summed by sales().
        /// It is shown beside Total Income in the Total Sales cell.
        /// </summary>
        private decimal mSales = 0;

        /// <summary>
        /// Entry point. It builds the explanatory text and creates the summary sheet, then lets
        /// doMonthEnd fill it before converting it. The summary is always produced; each boolean
        /// only decides whether a detail sheet for that section is added after it. doMonthEnd uses
        /// only the year and month of pStartDate, and the full date is passed as both date
        /// arguments of the converter.
        /// </summary>
        public async Task<ReportModel> MonthlyAnalysisReport(DateTime pStartDate,bool pHeldBF,bool pReceived,bool pApplied,bool pHeldCF,bool pAccomIncome)
        {
            List<string> description = new List<string>();
            string header = "Monthly Analysis";
            description.Add("This report gives an overview of total income & total sales for the month specified by the user and includes deposits applied, deposits received and deposits held c/f or b/f.");
            description.Add("Totals of all payment types, charges types and expenses types that were applied during that month reflect on this report.");
            description.Add("All charges reflect at the transactions effective date and all receipts reflect the transactions capture date.");
            description.Add("Total amounts received from just accommodation or just conferences can also be viewed on the report.");
            description.Add("User is given the option of which transactions to display on the report.");
            mExcelView = new ClosedXML("Monthly Analysis");
            // Awaited so the workbook is complete before conversion. A failure inside surfaces as
            // the wrapped "Could not run Month-end" exception, and no model is returned.
            await doMonthEnd(pStartDate,pHeldBF, pReceived, pApplied, pHeldCF, pAccomIncome);
            // The header and description lines travel with the sheet data into the ReportModel.
            var  model = Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
            return model;
        }

        /// <summary>
        /// Runs the whole report in a fixed order. It sets the month window and loads refunds, then
        /// resets cursors and totals and lays out the summary columns. The summary sections follow,
        /// then the total row and the carried-forward line, then the footnotes, and finally any
        /// detail sheets chosen by the flags. Later steps read totals and rows that earlier steps
        /// leave in fields, so reordering the calls changes what ends up in the cells.
        /// </summary>
        private async Task doMonthEnd(DateTime pStartDate, bool pHeldBF, bool pReceived, bool pApplied, bool pHeldCF, bool pAccomIncome)
        {
            try
            {
                // The start is moved to midnight on the 1st of the chosen month, so any day of
                // that month gives the same report.
                mStart = new DateTime(pStartDate.Year, pStartDate.Month, 1).Date;
                // The end is worked out in steps. Midnight on the 1st plus one day minus one
                // second gives 23:59:59 on the 1st. Adding a month gives 23:59:59 on the 1st of
                // the next month, and one day back gives 23:59:59 on the last day of the chosen
                // month. For a 30-day month that is day 30, and it covers 28- and 29-day months
                // too.
                mEnd = mStart.Date.AddDays(1).AddSeconds(-1).AddMonths(1).AddDays(-1);
                mAtMonthEnd = new OnHandAtMonthEnd();
                // Loaded before any section runs, because every deposit row's refund and fee
                // calculation looks up this list.
                mTrans = await mAtMonthEnd.GetRefundsAndCacellations(mStart, mEnd);

                // Cursors and totals are reset at the start of each run, so a repeated call on the
                // same instance does not add onto the previous figures.
                mCol = 1;
                mRow = 1;
                mLastRow = 1;
                mIhdeb = 0;
                mDepap = 0;
                mIncome = 0;
                mSales = 0;
                // Summary layout: columns 1 and 5 hold labels, columns 3 and 7 hold right-aligned
                // currency amounts, and columns 2, 4 and 6 are narrow spacers between them.
                for (int i = 1; i <= 10; i++)
                {
                    mExcelView.setColFontSize(i, 8);
                }
                mExcelView.setColWidth(1, 30);
                mExcelView.setColWidth(2, 3);
                mExcelView.setColWidth(3, 16);
                mExcelView.setColWidth(4, 5);
                mExcelView.setColWidth(5, 20);
                mExcelView.setColWidth(6, 3);
                mExcelView.setColWidth(7, 16);
                mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(3, mExcelView.getCurrencyFormat());
                mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
                // With mRow at 1, the brought-forward balance goes to row 1, columns 1 and 3.
                // sales() later fills rows 1 and 2 of columns 5 and 7 with accommodation and
                // conferencing.
                await depbf(false);

                // Row 5 holds deposits applied in columns 1 and 3 and deposits received in columns
                // 5 and 7. depap must run before the total row, because it leaves mDepap set for
                // Total Income.
                mRow = 5;
                await depap(false);
                await deprc(false);

                // income and sales both start at row 7 and run down side by side. Each one raises
                // mLastRow to its own end, so the total row clears the longer list. For example,
                // income filling rows 7 to 10 leaves mLastRow at 12, and sales filling rows 7 to 8
                // leaves it unchanged.
                mRow = 7;
                await income();
                mRow = 7;
                await sales();

                // The total row goes one below the longer list. In the example above it lands on
                // row 13.
                mLastRow++;
                mExcelView.setRowFontBold(mLastRow);
                // Deposits applied are counted as income here. In summary mode mDepap has already
                // been made non-negative.
                mIncome += mIhdeb + mDepap;
                mExcelView.setCellValue(mLastRow, 1, "Total Income");
                mExcelView.setCellValue(mLastRow, 3, mIncome);
                mExcelView.setCellValue(mLastRow, 5, "Total Sales");
                mExcelView.setCellValue(mLastRow, 7, mSales);
                // Two steps down leave a blank row. depcf(false) writes the carried-forward
                // balance at mLastRow, not at mRow.
                mLastRow++;
                mLastRow++;
                await depcf(false);

                // A blank row follows, then the two footnotes. The post-increment puts the second
                // footnote one row below the first, for example rows 17 and 18 when the
                // carried-forward line sat on row 15.
                mLastRow++;
                mLastRow++;
                mExcelView.setCellValue(mLastRow++, 1, "Charges reflected at effective date");
                mExcelView.setCellValue(mLastRow++, 1, "Receipts reflected at capture date");

                // Detail sheets are added after the summary is complete, in the order b/f,
                // received, applied, c/f, accommodation. depap(true) resets mDepap, but Total
                // Income has already been written by then. The deposit sections reuse their cached
                // rows, so detail totals match the summary lines.
                if (pHeldBF)
                {
                    await depbf(true);
                }
                if (pReceived)
                {
                    await deprc(true);
                }
                if (pApplied)
                {
                    await depap(true);
                }
                if (pHeldCF)
                {
                    await depcf(true);
                }
                if (pAccomIncome)
                {
                    await accom();
                }
            }
            catch (Exception Ex)
            {
                // Any query or sheet failure in the run is rethrown with this message, with the
                // original exception kept as InnerException.
                throw new Exception("Could not run Month-end", Ex);
            }
        }

        /// <summary>
        /// Deposits held brought forward: deposit transactions created before mStart that are still
        /// effective at or after it. Each row's balance is its amount plus its refund amount plus
        /// its cancellation fee. With detailed false, only the label and the summed balance are
        /// written at the current mRow. With detailed true, a new sheet gets one line per
        /// transaction plus total lines.
        /// </summary>
        private async Task depbf(bool detailed)
        {
            decimal depbf = 0;
            decimal totalAmount = 0;
            decimal totalRefundAmount = 0;
            decimal totalCancellationFee = 0;
            int folioNumber;
            int payId;
            decimal transAmount;
            int transactionId;
            decimal refundAmount;
            decimal cancellationFee;
            // Every call in this block, after addSheet, writes the detail sheet's header row and
            // column layout: folio, room, guest, dates formatted dd/MM/yyyy, and three
            // right-aligned currency columns.
            if (detailed)
            {
                mExcelView.addSheet("Deposits Held b/f");
                mExcelView.setRowFontBold(5);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Folio");
                mExcelView.setCellValue(mRow, 2, "Room");
                mExcelView.setCellValue(mRow, 3, "Guest");
                mExcelView.setColFormat(4, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, 4, "Arrival");
                mExcelView.setColFormat(5, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, 5, "Departure");
                mExcelView.setCellValue(mRow, 6, "Amount");
                mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 7, "Refund Amount");
                mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 8, "Cancellation Fee");
                mExcelView.setColWidth(1, 13);
                mExcelView.setColWidth(2, 20);
                mExcelView.setColWidth(3, 20);
                mExcelView.setColWidth(4, 8);
                mExcelView.setColWidth(5, 20);
                mExcelView.setColWidth(6, 16);
                mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(7, 16);
                mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(8, 16);
                mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            }
            // The query runs only on the first call. The detailed pass reuses the same rows, so
            // its totals equal the summary figure.
            if (mDepBFDataTable == null)
            {
                string ltxt;
                // Column positions read below: 0 reservation, 1 product name and description, 2
                // guest name, 3 arrival, 4 departure, 5 amount, 6 account, 7 refunded flag, 8
                // created date, 9 subquery sum, 10 transaction ID. Changing the SELECT list shifts
                // these indexes.
                ltxt = "SELECT  SdTransactions.ReservationID,"
                        + "(ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')),"
                        + "(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')),"
                        + "SdReservations.DateArrival,"
                        + "SdReservations.DateDepart,"
                        + "SdTransactions.Amount,"
                        + "SdTransactions.AccountID,"
                        + "SdTransactions.Refunded,"
                        + "SdTransactions.DateCreated,"
                        + "(CASE WHEN (SdTransactions.Refunded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) AND (DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) < DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateCreated), 0))) ELSE (SELECT NULL) END),SdTransactions.TransactionID "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "INNER JOIN GarletorPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID "
                        + "FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
                        + "FULL OUTER JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID=SdReservations.ProductID "
                        + "FULL OUTER JOIN " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID";
                // The filter keeps deposit-type, uncancelled transactions created before
                // @DateCreated (mStart). They must be effective on or after it unless their
                // payment type is DepositPayID. They must also either have a reservation with a
                // payment type whose ShowRefund is false, or be a negative DepositPayID amount on
                // a reservation whose effective day falls after the start day. The
                // DATEADD/DATEDIFF pairs cut datetimes to midnight so whole days are compared.
                ltxt = ltxt + string.Format(" WHERE ((SdTransactions.PaymentTypeID={0}) OR ({1})) " +
                    "AND ((SdTransactions.DateEffective >= @DateCreated) OR (SdTransactions.PaymentTypeID=",DepositPayID,BelraBex.SdhTransaction.GetIsDepositString("SdTransactions")) +
                    DepositPayID.ToString() + ")) " +
                    "AND ((GarletorPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " "+
                    "AND SdTransactions.ReservationID IS NOT NULL) "+
                    "OR (SdTransactions.PaymentTypeID=" + DepositPayID.ToString() + " " + 
                    "AND ((SdTransactions.ReservationID IS NOT NULL) "+
                     "AND (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>" +
                     "DATEADD(dd, DATEDIFF(dd, 0, @DateCreated), 0))))) " +
                    "AND SdTransactions.DateCreated < @DateCreated AND Cancel_TransactionID IS NULL";

                // @DateCreated carries mStart, the boundary that the creation and effective-date
                // tests in the filter compare against.
                List<DBParam> ps = new List<DBParam>();
                DBParam p;
                p = new DBParam();
                p.Name = "@DateArrival";
                p.DBType = DbType.DateTime;
                p.Value = mStart.Date;
                ps.Add(p);
                p = new DBParam();
                p.Name = "@DateCreated";
                p.DBType = DbType.DateTime;
                p.Value = mStart;
                ps.Add(p);

                mDepBFDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(ltxt, ps));
            }
            foreach (DataRow dr in mDepBFDataTable.Rows)
            {
                // Reservation ID is shown as the folio. The account column supplies the ID passed
                // to the refund and fee helpers.
                folioNumber = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                payId = BelraBex.DBUtils.SQLObjectGetId(dr[6]);
                transAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                transactionId = BelraBex.DBUtils.SQLObjectGetId(dr[10]);
                // dr[9] is the subquery sum, present only when the row is not marked refunded. It
                // adds up the negative, uncancelled payment transactions on the same reservation
                // that are effective after the day they were created and were created on an
                // earlier day than this row. The helper combines it with the row's data, the
                // month's refund list and mEnd to produce the refund amount.
                refundAmount = mAtMonthEnd.GetRefundAmount(mTrans,
                    folioNumber,
                    payId,
                    BelraBex.DBUtils.SQLGetObjectBoolean(dr[7]),
                    BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]),
                    mEnd, transAmount,
                    BelraBex.DBUtils.SQLObjectGetDecimal(dr[9]), transactionId);
                // Same inputs as the refund call, giving the cancellation fee for this
                // transaction.
                cancellationFee = mAtMonthEnd.GetCancellationFee(mTrans,
                    folioNumber,
                    payId,
                    BelraBex.DBUtils.SQLGetObjectBoolean(dr[7]),
                    BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]),
                    mEnd, transAmount,
                    BelraBex.DBUtils.SQLObjectGetDecimal(dr[9]), transactionId);
                // Refund and fee are added to the amount to give the row's balance contribution.
                // For example, an amount of 500 with a refund of -200 and a fee of 50 adds 350.
                decimal refundCancelAmount = refundAmount;
                if (detailed)
                {
                    // Each detailed line goes one row below the previous one, starting under the
                    // header row.
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, folioNumber);
                    mExcelView.setCellValue(mRow, 2, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                    mExcelView.setCellValue(mRow, 3, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                    mExcelView.setCellValue(mRow, 4, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToShortDateString());
                    mExcelView.setCellValue(mRow, 5, BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToShortDateString());
                    mExcelView.setCellValue(mRow, 6, transAmount);
                    mExcelView.setCellValue(mRow, 7, refundAmount);
                    mExcelView.setCellValue(mRow, 8, cancellationFee);
                }
                totalAmount = totalAmount + transAmount;
                totalCancellationFee = totalCancellationFee + cancellationFee;
                totalRefundAmount = totalRefundAmount + refundAmount;
                depbf = depbf + transAmount + refundCancelAmount + cancellationFee;
            }
            if (detailed)
            {
                // Two closing lines: the column totals of amount, refund and fee, then the
                // balance. The balance equals those three totals added together, for example 1000
                // + -300 + 75 = 775.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, "Total");
                mExcelView.setCellValue(mRow, 6, totalAmount);
                mExcelView.setCellValue(mRow, 7, totalRefundAmount);
                mExcelView.setCellValue(mRow, 8, totalCancellationFee);

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, "Deposit Account Balance");
                mExcelView.setCellValue(mRow, 6, depbf);
            }
            else
            {
                // Summary mode writes the label and balance on the row doMonthEnd chose, which is
                // row 1.
                mExcelView.setCellValue(mRow, 1, "Deposits Held b/f");
                mExcelView.setCellValue(mRow, 3, depbf);
            }
        }

        /// <summary>
        /// Deposits applied: deposit-type transactions whose effective date falls inside the month.
        /// This section follows the same per-row refund and fee summing as depbf. It also keeps the
        /// balance in mDepap so doMonthEnd can add it to income, and its detail sheet adds a
        /// description column from the transaction comments.
        /// </summary>
        private async Task depap(bool detailed)
        {
            decimal totalAmount = 0;
            decimal totalRefundAmount = 0;
            decimal totalCancellationFee = 0;
            if (detailed)
            {
                mExcelView.addSheet("Deposits Applied");
                mExcelView.setRowFontBold(5);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Folio");
                mExcelView.setCellValue(mRow, 2, "Room");
                mExcelView.setCellValue(mRow, 3, "Guest");
                mExcelView.setColFormat(4, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, 4, "Arrival");
                mExcelView.setColFormat(5, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, 5, "Departure");
                mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 6, "Amount");
                mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 7, "Refund Amount");
                mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 8, "Cancellation Fee");
                mExcelView.setCellValue(mRow, 9, "Description");
                mExcelView.setColWidth(1, 13);
                mExcelView.setColWidth(2, 20);
                mExcelView.setColWidth(3, 20);
                mExcelView.setColWidth(4, 8);
                mExcelView.setColWidth(5, 20);
                mExcelView.setColWidth(6, 16);
                mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(7, 16);
                mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(8, 16);
                mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(9, 30);
            }

            // Comments sits at index 6 here, so account, refunded, created date, subquery sum and
            // transaction ID sit at 7 to 11, one later than in depbf and depcf.
            string ltxt = "SELECT  SdTransactions.ReservationID,"
                        + "(ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')),"
                        + "(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')),"
                        + "SdReservations.DateArrival,"
                        + "SdReservations.DateDepart,"
                        + "SdTransactions.Amount,"
                        + "SdTransactions.Comments,"
                        + "SdTransactions.AccountID,"
                        + "SdTransactions.Refunded,"
                        + "SdTransactions.DateCreated,"
                        + "(CASE WHEN (SdTransactions.Refunded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) AND (DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) < DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateCreated), 0))) ELSE (SELECT NULL) END),SdTransactions.TransactionID "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "INNER JOIN GarletorPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID "
                        + "FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
                        + "FULL OUTER JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID=SdReservations.ProductID "
                        + "FULL OUTER JOIN " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID";
            // Rows need an effective date from @Start to @End and a payment type other than
            // DepositPayID. They must match the deposit test, have a ShowRefund-false payment type
            // on a reservation, and not be cancelled.
            ltxt = ltxt + string.Format(" WHERE ((SdTransactions.PaymentTypeID={0}) OR ({1})) AND DateEffective>=@Start "+
                "AND DateEffective<=@End ", DepositPayID, BelraBex.SdhTransaction.GetIsDepositString("SdTransactions")) +
                "AND SdTransactions.PaymentTypeID<>" + DepositPayID.ToString() + " " +
                "AND ((GarletorPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " "+
                "AND SdTransactions.ReservationID IS NOT NULL) " +
                "OR (SdTransactions.PaymentTypeID=" + DepositPayID.ToString() + " " +
                "AND ((SdTransactions.ReservationID IS NULL) " +
                "OR (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>" +
                "DATEADD(dd, DATEDIFF(dd, 0, @Start), 0))) " +
                "AND SdTransactions.CreditNotePaid=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) "+
                "AND Cancel_TransactionID IS NULL";

            // @Start is midnight on the 1st and @End is the last second of the month, so a whole
            // calendar month is covered, including the final day.
            List<DBParam> ps = new List<DBParam>();
            DBParam p;
            p = new DBParam();
            p.Name = "@Start";
            p.DBType = DbType.DateTime;
            p.Value = mStart.Date;
            ps.Add(p);
            p = new DBParam();
            p.Name = "@End";
            p.DBType = DbType.DateTime;
            p.Value = mEnd;
            ps.Add(p);
            // The SQL text and parameters are built on every call, but the database is hit only
            // when nothing is cached yet.
            if (mDepApDataTable == null)
            {
                mDepApDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(ltxt, ps));
            }
            // Reset before summing, so the detailed pass recomputes the balance instead of adding
            // onto the summary figure.
            mDepap = 0;
            int folioNumber;
            int payId;
            decimal transAmount;
            decimal refundAmount;
            decimal cancellationFee;
            int transactionId;
            foreach (DataRow dr in mDepApDataTable.Rows)
            {
                folioNumber = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                payId = BelraBex.DBUtils.SQLObjectGetId(dr[7]);
                transAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                transactionId = BelraBex.DBUtils.SQLObjectGetId(dr[11]);
                refundAmount = mAtMonthEnd.GetRefundAmount(mTrans, folioNumber,
                    payId,
                    BelraBex.DBUtils.SQLGetObjectBoolean(dr[8]),
                    BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]),
                    mEnd, transAmount,
                    BelraBex.DBUtils.SQLObjectGetDecimal(dr[10]), transactionId);
                cancellationFee = mAtMonthEnd.GetCancellationFee(mTrans, folioNumber,
                    payId,
                    BelraBex.DBUtils.SQLGetObjectBoolean(dr[8]),
                    BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]),
                    mEnd, transAmount,
                    BelraBex.DBUtils.SQLObjectGetDecimal(dr[10]), transactionId);
                decimal refundCancelAmount = refundAmount;
                if (detailed)
                {
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, folioNumber);
                    mExcelView.setCellValue(mRow, 2, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                    mExcelView.setCellValue(mRow, 3, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                    mExcelView.setCellValue(mRow, 4, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToShortDateString());
                    mExcelView.setCellValue(mRow, 5, BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToShortDateString());
                    mExcelView.setCellValue(mRow, 6, transAmount);
                    mExcelView.setCellValue(mRow, 7, refundAmount);
                    mExcelView.setCellValue(mRow, 8, cancellationFee);
                    mExcelView.setCellValue(mRow, 9, BelraBex.DBUtils.SQLObjectGetString(dr[6]));
                }
                totalAmount = totalAmount + transAmount;
                totalCancellationFee = totalCancellationFee + cancellationFee;
                totalRefundAmount = totalRefundAmount + refundAmount;
                mDepap = mDepap + transAmount + refundCancelAmount + cancellationFee;
            }
            if (detailed)
            {
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, "Total");
                mExcelView.setCellValue(mRow, 6, totalAmount);
                mExcelView.setCellValue(mRow, 7, totalRefundAmount);
                mExcelView.setCellValue(mRow, 8, totalCancellationFee);
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, "Deposit Account Balance");
                mExcelView.setCellValue(mRow, 6, mDepap);
            }
            else
            {
                mExcelView.setCellValue(mRow, 1, "Deposits Applied");
                // A negative applied balance is flipped for display and for the income total. For
                // example, -850 becomes 850, which then raises Total Income by 850.
                if (mDepap < 0)
                {
                    mDepap = mDepap * (-1);
                }
                mExcelView.setCellValue(mRow, 3, mDepap);
            }
        }

        /// <summary>
        /// Deposits received: deposit-type transactions captured within the month. Per-row refund
        /// and fee handling matches depbf. In summary mode it writes on the same row as deposits
        /// applied, but in the right-hand label and amount columns.
        /// </summary>
        private async Task deprc(bool detailed)
        {
            decimal deprc = 0;
            decimal totalAmount = 0;
            decimal totalRefundAmount = 0;
            decimal totalCancellationFee = 0;
            if (detailed)
            {
                mExcelView.addSheet("Deposits Received");
                mExcelView.setRowFontBold(5);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Folio");
                mExcelView.setCellValue(mRow, 2, "Room");
                mExcelView.setCellValue(mRow, 3, "Guest");
                mExcelView.setColFormat(4, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, 4, "Arrival");
                mExcelView.setColFormat(5, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, 5, "Departure");
                mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 6, "Amount");
                mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 7, "Refund Amount");
                mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 8, "Cancellation Fee");
                mExcelView.setCellValue(mRow, 9, "Description");
                mExcelView.setColWidth(1, 13);
                mExcelView.setColWidth(2, 20);
                mExcelView.setColWidth(3, 20);
                mExcelView.setColWidth(4, 8);
                mExcelView.setColWidth(5, 20);
                mExcelView.setColWidth(6, 16);
                mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(7, 16);
                mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(8, 16);
                mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(9, 30);
            }

            string ltxt;
            // Same column layout as depap, with Comments at index 6 and the transaction ID at 11.
            ltxt = "SELECT  SdTransactions.ReservationID,"
                        + "(ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')),"
                        + "(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')),"
                        + "SdReservations.DateArrival,"
                        + "SdReservations.DateDepart,"
                        + "SdTransactions.Amount,"
                        + "SdTransactions.Comments,"
                        + "SdTransactions.AccountID,"
                        + "SdTransactions.Refunded,"
                        + "SdTransactions.DateCreated,"
                        + "(CASE WHEN (SdTransactions.Refunded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) AND (DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) < DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateCreated), 0))) ELSE (SELECT NULL) END),SdTransactions.TransactionID "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "INNER JOIN GarletorPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID "
                        + "FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
                        + "FULL OUTER JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID=SdReservations.ProductID "
                        + "FULL OUTER JOIN " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID";
            // Capture date, not effective date, picks the month here: created from @Start to @End
            // and effective on or after @Start. The remaining tests match depap, apart from the
            // extra exclusion of the DepositPayID type.
            ltxt = ltxt + string.Format(" WHERE ((SdTransactions.PaymentTypeID={0}) OR ({1})) AND SdTransactions.DateCreated>=@Start " +
                "AND SdTransactions.DateCreated<=@End ", DepositPayID, BelraBex.SdhTransaction.GetIsDepositString("SdTransactions")) +
                "AND SdTransactions.DateEffective >= @Start "+
                "AND ((GarletorPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " "+
                "AND SdTransactions.ReservationID IS NOT NULL) OR (SdTransactions.PaymentTypeID=" + DepositPayID.ToString() + " " +
                "AND ((SdTransactions.ReservationID IS NULL) " +
                "OR (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>" +
                "DATEADD(dd, DATEDIFF(dd, 0, @Start), 0))) " +
                "AND SdTransactions.CreditNotePaid=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) " +
                "AND Cancel_TransactionID IS NULL";

            List<DBParam> ps = new List<DBParam>();
            DBParam p;
            p = new DBParam();
            p.Name = "@Start";
            p.DBType = DbType.DateTime;
            // mStart is already midnight, so passing it here equals the .Date value used in depap.
            p.Value = mStart;
            ps.Add(p);
            p = new DBParam();
            p.Name = "@End";
            p.DBType = DbType.DateTime;
            p.Value = mEnd;
            ps.Add(p);
            if (mDepRcDataTable == null)
            {
                mDepRcDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(ltxt, ps));
            }
            int folioNumber;
            int payId;
            decimal transAmount;
            decimal refundAmount;
            decimal cancellationFee;
            int transactionId;
            foreach (DataRow dr in mDepRcDataTable.Rows)
            {
                folioNumber = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                payId = BelraBex.DBUtils.SQLObjectGetId(dr[7]);
                transAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                transactionId = BelraBex.DBUtils.SQLObjectGetId(dr[11]);
                refundAmount = mAtMonthEnd.GetRefundAmount(mTrans, folioNumber,
                    payId,
                    BelraBex.DBUtils.SQLGetObjectBoolean(dr[8]),
                    BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]),
                    mEnd, transAmount,
                    BelraBex.DBUtils.SQLObjectGetDecimal(dr[10]), transactionId);
                cancellationFee = mAtMonthEnd.GetCancellationFee(mTrans, folioNumber,
                    payId,
                    BelraBex.DBUtils.SQLGetObjectBoolean(dr[8]),
                    BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]),
                    mEnd, transAmount,
                    BelraBex.DBUtils.SQLObjectGetDecimal(dr[10]), transactionId);
                decimal refundCancelAmount = refundAmount;
                if (detailed)
                {
                    mRow++;
                    // The detailed line reads the folio and amount straight from the row again;
                    // they are the same values parsed into folioNumber and transAmount above.
                    mExcelView.setCellValue(mRow, 1, BelraBex.DBUtils.SQLObjectGetId(dr[0]));
                    mExcelView.setCellValue(mRow, 2,
                        BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                    mExcelView.setCellValue(mRow, 3,
                        BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                    mExcelView.setCellValue(mRow, 4,
                        BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToShortDateString());
                    mExcelView.setCellValue(mRow, 5,
                        BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToShortDateString());
                    mExcelView.setCellValue(mRow, 6, BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]));
                    mExcelView.setCellValue(mRow, 7, refundAmount);
                    mExcelView.setCellValue(mRow, 8, cancellationFee);
                    mExcelView.setCellValue(mRow, 9, BelraBex.DBUtils.SQLObjectGetString(dr[6]));
                }
                totalAmount = totalAmount + transAmount;
                totalCancellationFee = totalCancellationFee + cancellationFee;
                totalRefundAmount = totalRefundAmount + refundAmount;
                deprc = deprc + transAmount + refundCancelAmount + cancellationFee;
            }
            if (detailed)
            {
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, "Total");
                mExcelView.setCellValue(mRow, 6, totalAmount);
                mExcelView.setCellValue(mRow, 7, totalRefundAmount);
                mExcelView.setCellValue(mRow, 8, totalCancellationFee);
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, "Deposit Account Balance");
                mExcelView.setCellValue(mRow, 6, deprc);
            }
            else
            {
                // Columns 5 and 7 put this beside deposits applied on row 5 of the summary sheet.
                mExcelView.setCellValue(mRow, 5, "Deposits Received");
                mExcelView.setCellValue(mRow, 7, deprc);
            }
        }

        /// <summary>
        /// Deposits held carried forward: the depbf calculation moved to the month's end. It keeps
        /// deposit transactions created up to mEnd that are effective after it, using the same
        /// column layout and balance sum as depbf.
        /// </summary>
        private async Task depcf(bool detailed)
        {
            decimal depcf = 0;
            decimal totalAmount = 0;
            decimal totalRefundAmount = 0;
            decimal totalCancellationFee = 0;
            if (detailed)
            {
                mExcelView.addSheet("Deposits Held c/f");
                mExcelView.setRowFontBold(5);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Folio");
                mExcelView.setCellValue(mRow, 2, "Room");
                mExcelView.setCellValue(mRow, 3, "Guest");
                mExcelView.setColFormat(4, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, 4, "Arrival");
                mExcelView.setColFormat(5, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, 5, "Departure");
                mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 6, "Amount");
                mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 7, "Refund Amount");
                mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 8, "Cancellation Fee");
                mExcelView.setColWidth(1, 13);
                mExcelView.setColWidth(2, 20);
                mExcelView.setColWidth(3, 20);
                mExcelView.setColWidth(4, 8);
                mExcelView.setColWidth(5, 20);
                mExcelView.setColWidth(6, 16);
                mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(7, 16);
                mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(8, 16);
                mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            }
            string ltxt;
            ltxt = "SELECT  SdTransactions.ReservationID,"
                        + "(ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')),"
                        + "(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')),"
                        + "SdReservations.DateArrival,"
                        + "SdReservations.DateDepart,"
                        + "SdTransactions.Amount,"
                        + "SdTransactions.AccountID,"
                        + "SdTransactions.Refunded,"
                        + "SdTransactions.DateCreated,"
                        + "(CASE WHEN (SdTransactions.Refunded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) AND (DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) < DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateCreated), 0))) ELSE (SELECT NULL) END),SdTransactions.TransactionID "
                + "FROM SdTransactions WITH (NOLOCK) "
                + "INNER JOIN GarletorPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID "
                + "FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
                + "FULL OUTER JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID=SdReservations.ProductID "
                + "FULL OUTER JOIN " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID";
            // Compared with depbf, the boundary is mEnd and the inequalities shift. Effective must
            // be strictly after mEnd, and created must be on or before mEnd.
            ltxt = ltxt + string.Format(" WHERE ((SdTransactions.PaymentTypeID={0}) OR ({1})) AND ((SdTransactions.DateEffective > @DateCreated) OR (SdTransactions.PaymentTypeID=",DepositPayID,BelraBex.SdhTransaction.GetIsDepositString("SdTransactions")) +
                 DepositPayID.ToString() + ")) " +
                 "AND ((GarletorPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " "+
                 "AND SdTransactions.ReservationID IS NOT NULL) "+ 
                 "OR (SdTransactions.PaymentTypeID=" + DepositPayID.ToString() + " " +
                 "AND ((SdTransactions.ReservationID IS NOT NULL) "+
                 "AND (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>" +
                 "DATEADD(dd, DATEDIFF(dd, 0, @DateCreated), 0))))) " +
                 "AND SdTransactions.DateCreated <= @DateCreated AND Cancel_TransactionID IS NULL";

            List<DBParam> ps = new List<DBParam>();
            DBParam p;
            p = new DBParam();
            p.Name = "@DateArrival";
            p.DBType = DbType.DateTime;
            p.Value = mEnd.Date;
            ps.Add(p);
            p = new DBParam();
            p.Name = "@DateCreated";
            p.DBType = DbType.DateTime;
            // @DateCreated here is mEnd, the last second of the month.
            p.Value = mEnd;
            ps.Add(p);
            if (mDepCFDataTable == null)
            {
                mDepCFDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(ltxt, ps));
            }
            int folioNumber;
            int payId;
            decimal transAmount;
            decimal refundAmount;
            decimal cancellationFee;
            int transactionId;
            foreach (DataRow dr in mDepCFDataTable.Rows)
            {
                folioNumber = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                payId = BelraBex.DBUtils.SQLObjectGetId(dr[6]);
                transAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                transactionId = BelraBex.DBUtils.SQLObjectGetId(dr[10]);
                refundAmount = mAtMonthEnd.GetRefundAmount(mTrans, folioNumber,
                    payId,
                    BelraBex.DBUtils.SQLGetObjectBoolean(dr[7]),
                    BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]),
                    mEnd, transAmount,
                    BelraBex.DBUtils.SQLObjectGetDecimal(dr[9]), transactionId);
                cancellationFee = mAtMonthEnd.GetCancellationFee(mTrans, folioNumber,
                    payId,
                    BelraBex.DBUtils.SQLGetObjectBoolean(dr[7]),
                    BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]),
                    mEnd, transAmount,
                    BelraBex.DBUtils.SQLObjectGetDecimal(dr[9]), transactionId);
                decimal refundCancelAmount = refundAmount;
                if (detailed)
                {
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, folioNumber);
                    mExcelView.setCellValue(mRow, 2, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                    mExcelView.setCellValue(mRow, 3, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                    mExcelView.setCellValue(mRow, 4, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToShortDateString());
                    mExcelView.setCellValue(mRow, 5, BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToShortDateString());
                    mExcelView.setCellValue(mRow, 6, transAmount);
                    mExcelView.setCellValue(mRow, 7, refundAmount);
                    mExcelView.setCellValue(mRow, 8, cancellationFee);
                }
                totalAmount = totalAmount + transAmount;
                totalCancellationFee = totalCancellationFee + cancellationFee;
                totalRefundAmount = totalRefundAmount + refundAmount;
                depcf = depcf + transAmount + refundCancelAmount + cancellationFee;
            }
            if (detailed)
            {
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, "Total");
                mExcelView.setCellValue(mRow, 6, totalAmount);
                mExcelView.setCellValue(mRow, 7, totalRefundAmount);
                mExcelView.setCellValue(mRow, 8, totalCancellationFee);
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, "Deposit Account Balance");
                mExcelView.setCellValue(mRow, 6, depcf);
            }
            else
            {
                // Summary mode writes at mLastRow, not mRow, because doMonthEnd places the
                // carried-forward line two rows below Total Income.
                mExcelView.setCellValue(mLastRow, 5, "Deposits Held c/f");
                mExcelView.setCellValue(mLastRow, 7, depcf);
            }
        }

        /// <summary>
        /// Income by capture date. It sums uncancelled transactions with a payment or expense type,
        /// grouped by the type pair. Each group is listed from the current mRow in columns 1 and 3,
        /// and its absolute value is added to mIncome.
        /// </summary>
        private async Task income()
        {
            int payId = -1;
            int expId = -1;
            decimal amount = 0;

            // Grouping on both IDs gives one row per payment type and one per expense type.
            // Transactions created between @Start and @End are counted, matching the footnote that
            // receipts reflect capture date.
            string ltxt = "SELECT  PaymentTypeID,ExpenseTypeID,SUM(SdTransactions.Amount) "
                        + "FROM SdTransactions WITH (NOLOCK) "
                        + "WHERE  SdTransactions.DateCreated>=@Start "
                        + "AND SdTransactions.DateCreated<=@End "
                        + "AND (PaymentTypeID IS NOT NULL OR ExpenseTypeID IS NOT NULL) AND Cancel_TransactionID IS NULL GROUP BY PaymentTypeID,ExpenseTypeID";

            List<DBParam> ps = new List<DBParam>();
            DBParam p;
            p = new DBParam();
            p.Name = "@Start";
            p.DBType = DbType.DateTime;
            p.Value = mStart;
            ps.Add(p);
            p = new DBParam();
            p.Name = "@End";
            p.DBType = DbType.DateTime;
            p.Value = mEnd;
            ps.Add(p);
            DataSet ds = await HelperClass.GetDataSet2(ltxt, ps);
            DataTable dt = HelperClass.GetDataSetTable(ds);
            foreach (DataRow dr in dt.Rows)
            {
                payId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                expId = BelraBex.DBUtils.SQLObjectGetId(dr[1]);
                // A payment type name is used when present, and the expense type name otherwise.
                if (payId > 0)
                {
                    mExcelView.setCellValue(mRow, 1, BelraBex.SdlPaymentType.GetPaymentTypeName(payId));
                }
                else if (expId > 0)
                {
                    mExcelView.setCellValue(mRow, 1, BelraBex.SdlExpenseType.GetExpenseTypeName(expId));
                }
                // The sheet shows the signed group sum, but the total takes its absolute value.
                // For example, a group of -1200 shows as -1200 and adds 1200 to mIncome.
                amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]);
                mExcelView.setCellValue(mRow, 3, amount);
                if (amount < 0)
                {
                    amount = amount * (-1);
                }
                mIncome = mIncome + amount;
                mRow++;
            }
            // One blank row is left after the list, and mLastRow is raised if this list reaches
            // lower than anything before it.
            mRow++;
            if (mRow > mLastRow)
            {
                mLastRow = mRow;
            }
        }

        /// <summary>
        /// Sales by effective date. The first query totals accommodation and conference products
        /// into the fixed cells on rows 1 and 2. The second query lists every other product, and
        /// each levy, down columns 5 and 7 from the current mRow. All listed amounts go into
        /// mSales.
        /// </summary>
        private async Task sales()
        {
            int prodId = -1;
            int lvyId = -1;
            decimal accTot = 0;
            decimal confTot = 0;

            // Products are summed per ID over effective dates inside the month, matching the
            // footnote that charges reflect effective date.
            string ltxt = "SELECT  ProductID,SUM(SdTransactions.Amount) "
                        + "FROM SdTransactions WITH (NOLOCK) WHERE  DateEffective>=@Start "
                        + "AND DateEffective<=@End AND "
                        + "ProductID IS NOT NULL AND Cancel_TransactionID IS NULL "
                        + "GROUP BY ProductID ORDER BY ProductID";

            List<DBParam> ps = new List<DBParam>();
            DBParam p;
            p = new DBParam();
            p.Name = "@Start";
            p.DBType = DbType.DateTime;
            p.Value = mStart.Date;
            ps.Add(p);
            p = new DBParam();
            p.Name = "@End";
            p.DBType = DbType.DateTime;
            p.Value = mEnd;
            ps.Add(p);
            DataSet ds = await HelperClass.GetDataSet2(ltxt, ps);
            DataTable dt = HelperClass.GetDataSetTable(ds);
            foreach (DataRow dr in dt.Rows)
            {
                prodId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                // Only accommodation and conference products count in this pass; other products
                // are picked up by the second query.
                if (BelraBex.SdhProduct.IsAccommodation(prodId))
                {
                    accTot = accTot + BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                    mSales = mSales + BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                }
                else if (BelraBex.SdhProduct.IsConference(prodId))
                {
                    confTot = confTot + BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                    mSales = mSales + BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                }
            }
            // These cells are at fixed rows 1 and 2, next to the brought-forward line, no matter
            // where mRow stands.
            mExcelView.setCellValue(1, 5, "Accommodation");
            mExcelView.setCellValue(1, 7, accTot);
            mExcelView.setCellValue(2, 5, "Conferencing");
            mExcelView.setCellValue(2, 7, confTot);

            // Second pass, grouped by product and levy together. A row with a product ID goes to
            // the product branch, and a row with only a levy ID goes to the levy branch.
            ltxt = "SELECT  ProductID,LevyID,SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) "
                  + "WHERE  DateEffective>=@Start "
                  + "AND DateEffective<=@End "
                  + "AND (ProductID IS NOT NULL OR LevyID IS NOT NULL) AND Cancel_TransactionID IS NULL " 
                  + "GROUP BY ProductID,LevyID ORDER BY ProductID,LevyID";

            ps = new List<DBParam>();
            p = new DBParam();
            p.Name = "@Start";
            p.DBType = DbType.DateTime;
            p.Value = mStart.Date;
            ps.Add(p);
            p = new DBParam();
            p.Name = "@End";
            p.DBType = DbType.DateTime;
            p.Value = mEnd;
            ps.Add(p);
            ds = await HelperClass.GetDataSet2(ltxt, ps);
            dt = HelperClass.GetDataSetTable(ds);
            foreach (DataRow dr in dt.Rows)
            {
                prodId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                lvyId = BelraBex.DBUtils.SQLObjectGetId(dr[1]);
                if (prodId > 0)
                {
                    // Accommodation and conference products are skipped here because the first
                    // pass already added them to mSales; counting them again would double the
                    // total.
                    if (!BelraBex.SdhProduct.IsAccommodation(prodId) && !BelraBex.SdhProduct.IsConference(prodId))
                    {
                        mExcelView.setCellValue(mRow, 5, BelraBex.SdhProduct.GetProductName(prodId));
                        mExcelView.setCellValue(mRow, 7, BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]));
                        mSales = mSales + BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]);
                        mRow++;
                    }
                }
                else if (lvyId > 0)
                {
                    // Levy groups are listed by name and added to sales like other products.
                    mExcelView.setCellValue(mRow, 5, BelraBex.SdhLevies.GetLevyName(lvyId));
                    mExcelView.setCellValue(mRow, 7, BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]));
                    mSales = mSales + BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]);
                    mRow++;
                }
            }
            // As in income, a blank row follows, and mLastRow takes whichever of the two lists
            // ends lower.
            mRow++;
            if (mRow > mLastRow)
            {
                mLastRow = mRow;
            }
        }

        /// <summary>
        /// Adds a sheet listing the month's sales for each accommodation and conference product,
        /// using the same effective-date query as sales(). Each line shows the product name and
        /// description with its amount, and a closing line gives their sum.
        /// </summary>
        private async Task accom()
        {
            int prodId = -1;
            decimal accom=0;

            mExcelView.addSheet("Accommodation Income List");
            mExcelView.setRowFontBold(5);
            // The header goes on the current mRow, carried over from the previous section, with
            // room in column 1 and a right-aligned currency income in column 2.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Room");
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 2, "Income");
            mExcelView.setColWidth(1, 35);
            mExcelView.setColWidth(2, 16);
            mExcelView.setColFormat(2, mExcelView.getCurrencyFormat());
            string ltxt = "SELECT  ProductID,SUM(SdTransactions.Amount) "
                        + "FROM SdTransactions WITH (NOLOCK) WHERE  DateEffective>=@Start "
                        + "AND DateEffective<=@End AND "
                        + "ProductID IS NOT NULL AND Cancel_TransactionID IS NULL "
                        + "GROUP BY ProductID ORDER BY ProductID";

            List<DBParam> ps = new List<DBParam>();
            DBParam p;
            p = new DBParam();
            p.Name = "@Start";
            p.DBType = DbType.DateTime;
            p.Value = mStart.Date;
            ps.Add(p);
            p = new DBParam();
            p.Name = "@End";
            p.DBType = DbType.DateTime;
            p.Value = mEnd;
            ps.Add(p);
            DataSet ds = await HelperClass.GetDataSet2(ltxt, ps);
            DataTable dt = HelperClass.GetDataSetTable(ds);
            foreach (DataRow dr in dt.Rows)
            {
                prodId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                // Both accommodation and conference products are listed here, although the sheet
                // is titled for accommodation.
                if (BelraBex.SdhProduct.IsAccommodation(prodId) || BelraBex.SdhProduct.IsConference(prodId))
                {
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, BelraBex.SdhProduct.GetProductName(prodId) + " - " + BelraBex.SdhProduct.GetProductDescription(prodId));
                    mExcelView.setCellValue(mRow, 2, BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]));
                    accom = accom + BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                }
            }
            // The total is written in column 2 on its own bold row with no label.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 2, accom);
        }
    }
}
