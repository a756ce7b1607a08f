/*
 * Builds a month-end deposit report as a spreadsheet and converts it to a ReportModel, in one
 * variant with cancellation-fee and refund columns and one without. Either public entry point
 * fixes the month bounds, then MonthlyDepositDetails loads the month's refund and cancellation
 * rows once and fills four sheets in order: brought forward, received, applied and carried
 * forward. Each sheet runs one or two SQL queries whose extra WHERE text is chosen by the sheet
 * method, writes one row per transaction, closes each section with totals and closes the sheet
 * with a grand total. All methods share the instance fields as a write cursor (mRow, mCol) and as
 * running totals, so the calls must run in this order and one instance cannot build two reports at
 * once. Finally a summary of the section balances is written onto sheet index 1.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Deposits
{
    public class OnHandAtMonthEnd
    {
        /// <summary>
        /// Fixed column numbers for the totals rows. They must stay equal to the positions
        /// printDepositDetailsHeader gives Amount (10), Cancellation Fee (13) and Refund Amount
        /// (14), and the "Total" labels go one column to the left of Amount.
        /// </summary>
        private int mTotalDepAmountCol = 10;
        private int mTotalCanFeesCol = 13;
        private int mTotalRefundsCol = 14;
        /// <summary>
        /// Workbook being built; each public entry point replaces it, and it is handed to
        /// ReportConverter at the end.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Refund, cancellation-fee and retained-credit rows up to the month end, loaded once per
        /// report and scanned for every detail row by GetRefundAmount and GetCancellationFee.
        /// </summary>
        private List<AccountingTransStruct> mTrans;
        /// <summary>
        /// Write cursor shared by all methods: mRow is the next row to write on the current sheet
        /// and mCol the next column; the detail loops reset mCol to 1 after each row.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Report month bounds: mStartDate is the first day of the month at midnight and mEndDate
        /// the last second of the same month.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Per-section accumulators filled by the detail loops and zeroed by printDepositTotals
        /// after it writes them; fees and refunds only grow when the refund columns are included.
        /// </summary>
        private decimal mTotalDepAmount;
        private decimal mTotalCanFees;
        private decimal mTotalRefunds;
        /// <summary>
        /// Sheet-wide accumulators. printDepositTotals adds each section's balance into
        /// mGrandTotalDepAmount, and printDepositGrandTotals writes it and clears all three.
        /// </summary>
        private decimal mGrandTotalDepAmount;
        private decimal mGrandTotalCanFees;
        private decimal mGrandTotalRefunds;
        /// <summary>
        /// Section balances kept for the summary block, each taken from the return value of
        /// printDepositTotals for the first section of its sheet.
        /// </summary>
        private decimal mTotalReceived;
        private decimal mTotalApplied;
        private decimal mTotalCF;
        private decimal mTotalBF;
        private decimal mTotalRefunded;

        /// <summary>
        /// Entry point for the variant with refund columns. Any day of the month may be passed,
        /// because only its year and month are used. Example: a date in a 30-day month gives a
        /// start on the 1st at 00:00:00 and an end on the 30th at 23:59:59.
        /// </summary>
        public async Task<ReportModel> OnHandAtMonthEndReport(DateTime pStartDate)
        {
            List<string> description = new List<string>();
            string header = "Deposits on Hand at Month-end";

            description.Add("This report generates a breakdown of all the deposits on hand at the end of a user specified Month-end.");
            description.Add("The report gives the totals of the deposits brought forward, deposits received, deposits applied and deposits carried forward and give an indication of where money is still owed.");
            // A fresh workbook per call, so output from an earlier call on this instance is not
            // carried over.
            this.mExcelView = new ClosedXML("Monthly Deposits");
            this.mCol = 1;
            this.mRow = 1;
            this.mStartDate = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            // Adding a month and stepping back one second gives the last second of the month,
            // which the queries compare with <=, so rows created at any time on the final day
            // still count.
            this.mEndDate = this.mStartDate.AddMonths(1).AddSeconds(-1);
            // true sends the first section of every sheet through getDepositDetails, which adds
            // the Cancellation Fee and Refund Amount columns.
            await MonthlyDepositDetails(true);
            // ReportConverter receives the finished workbook together with the header, description
            // and month bounds.
            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, header, description, this.mStartDate, this.mEndDate);

        }

        /// <summary>
        /// Same flow as OnHandAtMonthEndReport, but it passes false, so no fee or refund columns
        /// are written and the first section of each sheet comes from getNoRefundsDetails.
        /// </summary>
        public async Task<ReportModel> OnHandAtMonthEndExcludingRefundsReport(DateTime pStartDate)
        {
            List<string> description = new List<string>();
            string header = "Deposits on Hand at Month-end (Excluding Refunds)";

            description.Add("The report gives the totals of the deposits brought forward, deposits received, deposits applied and deposits carried forward and gives an indication of where money is still owed.");
            description.Add("It excludes refunds.");
            this.mExcelView = new ClosedXML("Monthly Deposits No Refunds");

            this.mCol = 1;
            this.mRow = 1;
            this.mStartDate = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            this.mEndDate = this.mStartDate.AddMonths(1).AddSeconds(-1);

            // false routes the first section of every sheet through getNoRefundsDetails; the
            // unallocated retained credit sections still use getDetails, only without the fee and
            // refund columns.
            await MonthlyDepositDetails(false);

            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, header, description, this.mStartDate, this.mEndDate);

        }

        /// <summary>
        /// Runs the four sheets in a fixed order and then writes the summary. The refund list must
        /// be loaded before any sheet because getDetails reads mTrans for every row, and each sheet
        /// sets the totals fields that the summary reads afterwards.
        /// </summary>
        private async Task MonthlyDepositDetails(bool includeRefunds)
        {
            mRow = mCol = 1;

            // One query serves all four sheets; its rows are filtered in memory for each detail
            // row rather than queried again.
            this.mTrans = await GetRefundsAndCacellations(this.mStartDate, this.mEndDate);

            // mRow goes back to 1 for each new sheet, so every sheet starts its heading row on the
            // first row.
            this.mExcelView.addSheet("Deposits BF");
            this.mRow = 1;
            await getDepositsBF(includeRefunds);

            this.mExcelView.addSheet("Deposits Received");
            this.mRow = 1;
            await getAllDepositsReceived(includeRefunds);

            this.mExcelView.addSheet("Deposits Applied");
            this.mRow = 1;
            await getAllDepositsApplied(includeRefunds);

            this.mExcelView.addSheet("Deposits CF");
            this.mRow = 1;
            await getDepositsCF(includeRefunds);

            // The summary goes on sheet index 1, starting on row 2, in three columns: label, sign
            // word and amount. These width and format settings apply to columns 1 to 3 of that
            // sheet.
            this.mExcelView.setActiveSheet(1);
            this.mRow = 2;
            this.mCol = 1;

            this.mExcelView.setColWidth(1, 40);
            this.mExcelView.setColWidth(2, 8);
            this.mExcelView.setColWidth(3, 16);
            this.mExcelView.setColFormat(3, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);

            this.mCol = 1;
            // Brought forward has no sign word, so column 2 is skipped before the amount is
            // written.
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Deposits Brought Forward");
            this.mCol++;  
            this.mExcelView.setCellValue(this.mRow++, this.mCol, this.mTotalBF);
            this.mCol = 1;
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Deposits Received");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Plus");
            this.mExcelView.setCellValue(this.mRow++, this.mCol, this.mTotalReceived);
            this.mCol = 1;
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Deposits Received (Applied before " + this.mStartDate.ToString("dd/MM/yyyy") + ")");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Minus");
            this.mExcelView.setCellValue(this.mRow++, this.mCol, 0m);
            this.mCol = 1;
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Deposits Applied (Received after " + this.mEndDate.ToString("dd/MM/yyyy") + ")");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Plus");
            this.mExcelView.setCellValue(this.mRow++, this.mCol, 0m);
            this.mCol = 1;
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Deposits Applied");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Minus");
            this.mExcelView.setCellValue(this.mRow++, this.mCol, this.mTotalApplied);
            this.mCol = 1;
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Deposits Carried Forward");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Equals");
            // The carried-forward amount is worked out here from the other figures rather than
            // read from the Deposits CF sheet. Example: brought forward 1000, received 500 and
            // applied 300 give 1200.
            this.mExcelView.setCellValue(this.mRow++, this.mCol, this.mTotalBF + this.mTotalReceived - this.mTotalApplied);
        }

        /// <summary>
        /// Fills the Deposits BF sheet with deposits created before the month start that were not
        /// yet effective at that point, followed by unallocated retained credits created before the
        /// month start. Only the first section's balance becomes mTotalBF, while both sections feed
        /// the sheet's grand total.
        /// </summary>
        private async Task getDepositsBF(bool includeRefunds)
        {
            string lStr = "";

            // Clears the sheet-wide totals before the first section of this sheet.
            this.mGrandTotalCanFees = this.mGrandTotalDepAmount = this.mGrandTotalRefunds = 0;

            // Register

            printDepositDetailsHeader(includeRefunds);

            // Closed Checks b/f

            lStr = " AND ((SdTransactions.DateEffective >= @StartDate) OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit))";                                                                                                                                           // Applied on or after the month start date or retained credit (depending on the bank date to include)
            // Keeps either payments with a ShowRefund-false payment type that are tied to a
            // reservation, or negative retained-credit rows on a reservation whose effective day
            // is later than the month start day; DATEADD(dd, DATEDIFF(dd, 0, x), 0) strips the
            // time, so the comparison is by whole day.
            lStr += " AND ((SdlPaymentTypes.ShowRefund= @SqlFalse AND SdTransactions.ReservationID IS NOT NULL) OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit AND ((SdTransactions.ReservationID IS NOT NULL) AND (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0)))))";          // Valid for report
            // The strict < keeps anything created from midnight on the first day onward out of
            // this sheet, because Deposits Received starts at >= @StartDate; the two boundaries
            // must not overlap.
            lStr += " AND SdTransactions.DateCreated < @StartDate";                                                                                                                                           // Received before the month start date

            // With refunds, the rows come from getDepositDetails; without them, they come from
            // getNoRefundsStartDateDetails, whose exclusion test compares created dates with the
            // month start. The end passed is one second before the month start; getDetails binds
            // @EndDate to mEndDate instead, while getNoRefundsDetails uses the value passed.
            if (includeRefunds)
            {
                await getDepositDetails(this.mStartDate, this.mStartDate.AddSeconds(-1), "", lStr);
            }
            else
            {
                await getNoRefundsStartDateDetails(this.mStartDate, this.mStartDate.AddSeconds(-1), lStr);
            }

            // The returned balance (amount total plus fees plus refunds) becomes the summary's
            // brought-forward figure.
            this.mTotalBF = printDepositTotals(includeRefunds);

            lStr = " AND ((SdTransactions.DateEffective >= @StartDate) OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit))";                                                                                                                                           // Applied on or after the month start date or retained credit (depending on the bank date to include)
            // Selects retained credits with no reservation that have not been paid by credit note
            // and have no non-cancelled SxInvoiceTransaction row. Adding 0 to ReservationID leaves
            // the NULL test unchanged, since NULL + 0 is NULL.
            lStr += " AND (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit AND (SdTransactions.ReservationID + 0) IS NULL AND SdTransactions.CreditNotePaid=@SqlFalse)" +
                    "\tAND SdTransactions.TransactionID not in (select T.TransactionID from SxInvoiceTransaction T where T.IsCancelled = @SqlFalse and T.TransactionID = TransactionID)";                                                                                                                          // Unallocated but closed
            lStr += " AND SdTransactions.DateCreated < @StartDate";                                                                                                                                           // Received before the month start date

            // Leaves a blank row, then writes a bold title merged over columns 1 and 2, and skips
            // one more row before the next heading row. mCol is 1 here because the detail loops
            // reset it after every row and before the first.
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, this.mCol + 1, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            this.mExcelView.setCellValue(this.mRow++, this.mCol, "Unallocated Retained Credits");
            this.mRow++;

            // Unallocated Retained Credit

            printDepositDetailsHeader(includeRefunds);

            // includeRefunds is passed explicitly, so this section uses the getDetails query in
            // both report variants; only the fee and refund columns depend on the flag.
            await getDepositDetails(this.mStartDate, this.mStartDate.AddSeconds(-1), "", lStr, includeRefunds);

            // This section's balance is added to the grand total but is not kept for the summary.
            printDepositTotals(includeRefunds);

            // The grand total row covers both sections of the sheet.
            printDepositGrandTotals(includeRefunds);
            this.mRow++;
            this.mCol = 1;
        }

        /// <summary>
        /// Writes the column heading row at mRow and sets the width, number format and alignment of
        /// each column on the current sheet, leaving mRow on the first data row. The layout is 12
        /// columns, plus Cancellation Fee (13) and Refund Amount (14) when includeRefunds is true,
        /// and the detail loops must write their values in exactly this order.
        /// </summary>
        private void printDepositDetailsHeader(bool includeRefunds)
        {
            this.mExcelView.setPageOrientation(true);
            // Columns 1 to 10 get font size 8; the loop stops at 10, so later columns are not set
            // here.
            for (int i = 1; i <= 10; i++) this.mExcelView.setColFontSize(i, 8);
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.addRowToColumnHeadersRange(this.mRow);

            this.mExcelView.setColWidth(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            // "@" is the spreadsheet text format.
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Folio");
            this.mExcelView.setColWidth(this.mCol, 13);
            // The created column shows the time as well as the date, while the other date columns
            // show the date only.
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy HH:mm");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Created");
            this.mExcelView.setColWidth(this.mCol, 8);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Bank");
            this.mExcelView.setColWidth(this.mCol, 8);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Effective");

            this.mExcelView.setColWidth(this.mCol, 18);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Company");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Guest");
            this.mExcelView.setColWidth(this.mCol, 8);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Arrival");
            this.mExcelView.setColWidth(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Departure");

            this.mExcelView.setColWidth(this.mCol, 45);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Transaction Desc");
            this.mExcelView.setColWidth(this.mCol, 16);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Amount");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "User");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Reservation Status");
            // The two money columns are added only in the refund variant, and printDepositTotals
            // writes to columns 13 and 14 under the same condition.
            if (includeRefunds)
            {
                this.mExcelView.setColWidth(this.mCol, 16);
                this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Cancellation Fee");
                this.mExcelView.setColWidth(this.mCol, 16);
                this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Refund Amount");
            }
            this.mRow++;
        }

        private async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr, bool includeRefunds = true)
        {
            await getDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pJoinStr, pWhereStr, false, includeRefunds);
        }

        /// <summary>
        /// Queries deposit and retained-credit transactions for the active venue, narrowed by
        /// pWhereStr, and writes one row per transaction in the heading's column order. For each
        /// row it also works out a refund amount and a cancellation fee from mTrans; these are
        /// written and added to the section totals only when includeRefunds is true. Rows arrive
        /// ordered by reservation and then by creation time.
        /// </summary>
        private async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pJoinStr, string pWhereStr, bool pHasThirdDate, bool includeRefunds)
        {
            // Only the amount total is cleared here; fees and refunds rely on printDepositTotals
            // having zeroed them after the previous section.
            this.mTotalDepAmount = 0;

            // The shared account, contact and title table names are resolved through SdlCache and
            // spliced into the SQL.
            string lSharedAccounts = SdlCache.GetSharedTableName("SdAccounts"),
                    lSharedContacts = SdlCache.GetSharedTableName("SdContacts"),
                    lSharedTitles = SdlCache.GetSharedTableName("SdlTitles");

            // The loop below reads the columns by the index shown in the SQL comments, so the
            // SELECT order must not change. The OUTER APPLY sums earlier negative, non-cancelled
            // payments on the same reservation whose effective day is later than their created day
            // and whose created day is before this row's; for rows flagged Refunded it has no
            // inputs and gives NULL. pJoinStr and pWhereStr are inserted as raw SQL, and pWhereStr
            // must begin with AND.
            string lSQLStr = $@"
				SELECT  SdTransactions.ReservationID,                                 -- 0
								SdTransactions.DateCreated,                                   -- 1
								SdTransactions.BankDate,                                      -- 2
								SdTransactions.DateEffective,                                 -- 3
								acc.Name,                                                     -- 4
								SdTransactions.Comments,                                      -- 5
								SdTransactions.Amount,                                        -- 6
								(usr.Firstname + ' ' + usr.Lastname) AS UserName,             -- 7
								res.DateArrival,                                              -- 8
								res.DateDepart,                                               -- 9
								res.ContactID,                                                -- 10
								res.IsActive,                                                 -- 11
								res.Cancel_UserID,                                            -- 12
								res.ReservationStatusID,                                      -- 13
								SdTransactions.Refunded,                                      -- 14
								SdTransactions.AccountID,                                     -- 15
								prev.TotalPrev,                                               -- 16
								SdTransactions.TransactionID,                                 -- 17
								CASE WHEN ttl.TitleID IS NULL THEN ' ' ELSE ISNULL(ttl.Name, '') + ' ' + ISNULL(con.LastName, '') END -- 18 contact title + surname
				FROM    SdTransactions WITH (NOLOCK)
				INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID
				LEFT JOIN {lSharedAccounts} acc WITH (NOLOCK) ON acc.AccountID = SdTransactions.AccountID
				LEFT JOIN SdUsers usr WITH (NOLOCK) ON usr.UserID = SdTransactions.UserID
				LEFT JOIN SdReservations res WITH (NOLOCK) ON res.ReservationID = SdTransactions.ReservationID
				LEFT JOIN {lSharedContacts} con WITH (NOLOCK) ON con.ContactID = res.ContactID
				LEFT JOIN {lSharedTitles} ttl WITH (NOLOCK) ON ttl.TitleID = con.TitleID
				OUTER APPLY (
						SELECT  SUM(t.Amount) AS TotalPrev
						FROM    SdTransactions t WITH (NOLOCK)
						WHERE   SdTransactions.Refunded = @SqlFalse
							AND   t.ReservationID = SdTransactions.ReservationID
							AND   t.Cancel_TransactionID IS NULL
							AND   t.PaymentTypeID IS NOT NULL
							AND   t.Amount < 0
							AND   CAST(t.DateEffective AS date) > CAST(t.DateCreated AS date)
							AND   CAST(t.DateCreated AS date) < CAST(SdTransactions.DateCreated AS date)
				) prev
				{pJoinStr}
				WHERE   ((SdTransactions.PaymentTypeID = @PaymentTypeConstsRetainedCredit) OR ({SdhTransaction.GetIsDepositString("SdTransactions")}))
					AND   SdTransactions.Cancel_TransactionID IS NULL
					AND   SdTransactions.VenueID = @ActiveVenueID
					{pWhereStr}
				ORDER BY SdTransactions.ReservationID, SdTransactions.DateCreated";

            // @StartDate takes pStartDate, which the Deposits CF sheet sets to the month end, so
            // on that sheet @StartDate in the day comparisons means the last day of the month.
            List<DBParam> lParameters = new List<DBParam>();
            DBParam lParam = new DBParam();
            lParam.Name = "@StartDate";
            lParam.DBType = DbType.DateTime;
            lParam.Value = pStartDate;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@EndDate";
            lParam.DBType = DbType.DateTime;
            // @EndDate always takes mEndDate, whatever pEndDate was passed.
            lParam.Value = this.mEndDate;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@SqlFalse";
            lParam.DBType = DbType.Boolean;
            lParam.Value = false;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@PaymentTypeConstsRetainedCredit";
            lParam.DBType = DbType.Int32;
            lParam.Value = 31;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@ActiveVenueID";
            lParam.DBType = DbType.Int32;
            lParam.Value = SdlCache.ActiveVenue.VenueID;
            lParameters.Add(lParam);

            if (pHasThirdDate)
            {
                lParam = new DBParam();
                lParam.Name = "@ThirdDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = pThirdDate;
                lParameters.Add(lParam);
            }

            DataTable lDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQLStr, lParameters));

            this.mCol = 1;

            decimal lRefundAmount = 0;
            decimal lPayAmount = 0;
            decimal lCancellationFee = 0;
            decimal lTotalPrevDeposits = 0;
            foreach (DataRow lDataRow in lDataTable.Rows)
            {
                // A row without a reservation leaves the Folio cell blank but still advances the
                // column, so later values stay aligned.
                int lReservID = DBUtils.SQLObjectGetId(lDataRow[0]);
                if (lReservID > 0)
                {
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, lReservID);
                }
                else
                {
                    this.mCol++;
                }

                // Amount, account, earlier-payment sum, refunded flag, creation time and
                // transaction id feed the refund and fee calculations, which run for every row
                // even when their results are not written.
                lPayAmount = DBUtils.SQLObjectGetDecimal(lDataRow[6]);     // amount
                int lAccountID = DBUtils.SQLObjectGetId(lDataRow[15]);
                lTotalPrevDeposits = DBUtils.SQLObjectGetDecimal(lDataRow[16]);

                bool lRefunded = DBUtils.SQLGetObjectBoolean(lDataRow[14]);  // refunded flag
                DateTime lDate = DBUtils.SQLObjectGetDateTime(lDataRow[1]);  // created date
                 
                int lTranID = DBUtils.SQLObjectGetId(lDataRow[17]);

                // Both calls get the same cached rows and arguments; they differ only in which
                // cached rows add to the result and which lower the ceiling.
                lRefundAmount = GetRefundAmount(this.mTrans, lReservID, lAccountID, lRefunded, lDate, this.mEndDate, lPayAmount, lTotalPrevDeposits, lTranID);
                lCancellationFee = GetCancellationFee(this.mTrans, lReservID, lAccountID, lRefunded, lDate, this.mEndDate, lPayAmount, lTotalPrevDeposits, lTranID);

                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[1]).ToString());
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[2]).ToString());
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[3]).ToString());
                // An empty account name is shown as "Guest".
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(lDataRow[4]) == "" ? "Guest" : DBUtils.SQLObjectGetString(lDataRow[4]).Trim());
                // Without a reservation, the guest, arrival and departure cells are skipped as
                // three empty columns.
                if (DBUtils.SQLObjectGetId(lDataRow[0]) <= 0)
                {
                    this.mCol++;
                    this.mCol++;
                    this.mCol++;
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(lDataRow[18]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[8]).Date.ToString());
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[9]).Date.ToString());
                }
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(lDataRow[5]).Trim());

                // The amount is added to the section total whether or not the refund columns are
                // included.
                this.mTotalDepAmount = this.mTotalDepAmount + DBUtils.SQLObjectGetDecimal(lDataRow[6]);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[6]));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(lDataRow[7]).Trim());
                // An inactive reservation shows "Cancelled"; otherwise the description for its
                // status ID is looked up.
                if (!DBUtils.SQLGetObjectBoolean(lDataRow[11]))
                {
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Cancelled");
                }
                else
                {
                    SdlReservationStatusModel lStatus = SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(lDataRow[13]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, lStatus.Description);
                }
                if (includeRefunds)
                {
                    this.mTotalCanFees = this.mTotalCanFees + lCancellationFee;
                    this.mTotalRefunds = this.mTotalRefunds + lRefundAmount;

                    // Fee and refund are written as text through ToString, while the totals row
                    // writes them as decimals.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, lCancellationFee.ToString());
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, lRefundAmount.ToString());
                }

                this.mRow++;
                this.mCol = 1;
            }
        }

        /// <summary>
        /// Works out how much of a deposit payment counts as refunded. For a row already flagged
        /// refunded, it adds up the mTrans rows whose RefundID equals this transaction's id.
        /// Otherwise it starts from pTotalPrevDeposits and walks the matching mTrans rows in list
        /// order: rows with a ProductID lower the ceiling, other rows raise the refund, and once
        /// the refund reaches the ceiling it is clamped and the walk stops. A negative result
        /// becomes 0.
        /// </summary>
        public decimal GetRefundAmount(List<AccountingTransStruct> pTrans, int pResID, int pAccID, bool pRefunded, DateTime pDateCreated, DateTime pEndDate, decimal pPayAmount, decimal pTotalPrevDeposits, int pTranID = -1)
        {
            // A refunded row starts at 0. Otherwise the start is the earlier-payment sum, which
            // the getDetails query builds only from negative amounts, so it is 0 or below.
            decimal lRefundAmount = pRefunded ? 0 : pTotalPrevDeposits;

            // The payment amount's sign is flipped to form the ceiling; a payment of -500 gives a
            // ceiling of 500.
            pPayAmount = -1 * pPayAmount;
            // With no cached rows, the start value is returned after the floor at 0.
            if (!SdlCache.ListIsNullOrEmpty(pTrans))
            {
                if (pRefunded)
                {
                    for (int i = 0; i < pTrans.Count; i++)
                    {
                        if (pTrans[i].RefundID == pTranID)
                        {
                            // In this branch, every cached row linked through RefundID is added,
                            // with no date, reservation or ceiling check.
                            lRefundAmount = lRefundAmount + pTrans[i].Amount;
                        }
                    }
                }
                else
                { 
                    for (int i = 0; i < pTrans.Count; i++)
                    {
                        // A reservation or account filter applies only when the given id is
                        // positive, so an id of 0 matches every cached row on that field.
                        if (pResID > 0 && pTrans[i].ReservationID != pResID)
                        {
                            continue;
                        }
                        if (pAccID > 0 && pTrans[i].AccountID != pAccID)
                        {
                            continue;
                        }
                        // pRefunded is false in this branch, so only cached rows with neither a
                        // RefundID nor a CancellationID above 0 pass.
                        if (pRefunded != (pTrans[i].RefundID > 0 || pTrans[i].CancellationID > 0))
                        {
                            continue;
                        }
                        // Only rows created from this payment's creation time up to the report end
                        // are counted.
                        if (pDateCreated > pTrans[i].CreatedDate)
                        {
                            continue;
                        }
                        if (pTrans[i].CreatedDate > pEndDate)
                        {
                            continue;
                        }
                        // Worked example: with a ceiling of 500 and a start of 0, a ProductID row
                        // of 100 lowers the ceiling to 400, a row of 150 makes the refund 150, and
                        // a row of 300 makes it 450, which is at least 400, so 400 is returned.
                        if (pTrans[i].ProductID > 0)
                        {
                            pPayAmount = pPayAmount - pTrans[i].Amount;
                        }
                        else
                        {
                            lRefundAmount = lRefundAmount + pTrans[i].Amount;
                        }
                        // The check also runs after a ceiling reduction, so a ceiling that falls
                        // below the refund so far clamps it at once, and a ceiling below 0 ends as
                        // 0 through the final floor.
                        if (lRefundAmount >= pPayAmount)
                        {
                            lRefundAmount = pPayAmount;
                            break;
                        }
                    }
                }
            }
            // Floors the result at 0, which also covers a negative start value with no rows added.
            if (lRefundAmount < 0) lRefundAmount = 0;

            return lRefundAmount;
        }

        /// <summary>
        /// Mirror of GetRefundAmount with the roles swapped. Refunded rows sum the mTrans rows
        /// whose CancellationID equals this transaction's id; in the walk, rows with a ProductID
        /// add to the fee while other rows lower the ceiling. The same start value, filters, clamp
        /// and floor at 0 apply, so the two methods only stay consistent if their filters are
        /// changed together.
        /// </summary>
        public decimal GetCancellationFee(List<AccountingTransStruct> pTrans, int pResID, int pAccID, bool pRefunded, DateTime pDateCreated, DateTime pEndDate, decimal pPayAmount, decimal pTotalPrevDeposits, int pTranID = -1)
        {
            decimal lRefundAmount = pRefunded ? 0 : pTotalPrevDeposits;

            pPayAmount = -1 * pPayAmount;

            if (!SdlCache.ListIsNullOrEmpty(pTrans))
            {
                if (pRefunded)
                {
                    for (int i = 0; i < pTrans.Count; i++)
                    {
                        if (pTrans[i].CancellationID == pTranID)
                        {
                            lRefundAmount = lRefundAmount + pTrans[i].Amount;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < pTrans.Count; i++)
                    {
                        if (pResID > 0 && pTrans[i].ReservationID != pResID)
                        {
                            continue;
                        }
                        if (pAccID > 0 && pTrans[i].AccountID != pAccID)
                        {
                            continue;
                        }
                        if (pRefunded != (pTrans[i].RefundID > 0 || pTrans[i].CancellationID > 0))
                        {
                            continue;
                        }
                        if (pDateCreated > pTrans[i].CreatedDate)
                        {
                            continue;
                        }
                        if (pTrans[i].CreatedDate > pEndDate)
                        {
                            continue;
                        }
                        // Worked example: with a ceiling of 500 and a start of 0, a row without a
                        // ProductID of 200 lowers the ceiling to 300, then a ProductID row of 350
                        // makes the fee 350, which exceeds 300, so 300 is returned.
                        if (pTrans[i].ProductID > 0)
                        {
                            lRefundAmount = lRefundAmount + pTrans[i].Amount;
                        }
                        else
                        {
                            pPayAmount = pPayAmount - pTrans[i].Amount;
                        }
                        if (lRefundAmount >= pPayAmount)
                        {
                            lRefundAmount = pPayAmount;
                            break;
                        }
                    }
                }
            }
            if (lRefundAmount < 0) lRefundAmount = 0;

            return lRefundAmount;
        }

        /// <summary>
        /// Loads, for the active venue, every non-cancelled transaction created up to pEndDate that
        /// is a refundable payment type, a retained credit with a reservation and a positive
        /// amount, or a cancellation-fee product row, ordered by reservation and creation time.
        /// Each row becomes an AccountingTransStruct whose RefundID and CancellationID come from
        /// the linking transaction columns.
        /// </summary>
        public async Task<List<AccountingTransStruct>> GetRefundsAndCacellations(DateTime pStartDate, DateTime pEndDate)
        {
            this.mTotalDepAmount = 0;

            List<AccountingTransStruct> trans = new List<AccountingTransStruct>();

            string lFieldStr = @"SdTransactions.TransactionID, SdTransactions.ReservationID, SdTransactions.DateCreated, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Amount, SdTransactions.Refund_TransactionID, SdTransactions.Cancellation_TransactionID, SdTransactions.ProductID";

            // Shared filter for all three UNION branches, each of which then adds its own
            // condition. Since TransactionID is among the selected fields, UNION keeps a
            // transaction that matches more than one branch only once.
            string lWhereStr = @"SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = @ActiveVenueID AND ((SdTransactions.PaymentTypeID IS NOT NULL) AND (((SdTransactions.PaymentTypeID <> @PaymentTypeConstsRetainedCredit) AND SdlPaymentTypes.ShowRefund = @SqlTrue) OR (SdTransactions.PaymentTypeID = @PaymentTypeConstsRetainedCredit AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.Amount > 0)) OR (SdTransactions.ProductID = @ProductConstsCancellationFee)) AND SdTransactions.DateCreated <= @EndDate";

            // The outer select returns the fields at positions 0 to 7, matching the mapping loop
            // below. The first branch inner-joins payment types, so it needs a payment type; the
            // other two use a left join.
            string lSQLStr = $@"
				SELECT  x.ReservationID,                                              -- 0
								x.DateCreated,                                                -- 1
								x.DateEffective,                                              -- 2
								x.AccountID,                                                  -- 3
								x.Amount,                                                     -- 4
								x.Refund_TransactionID,                                       -- 5
								x.Cancellation_TransactionID,                                 -- 6
								x.ProductID                                                   -- 7
				FROM    (
						SELECT  {lFieldStr}
						FROM    SdlPaymentTypes WITH (NOLOCK)
						INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID
						WHERE   {lWhereStr}
							AND   SdlPaymentTypes.ShowRefund = @SqlTrue
						UNION
						SELECT  {lFieldStr}
						FROM    SdTransactions WITH (NOLOCK)
						LEFT JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID
						WHERE   {lWhereStr}
							AND   SdTransactions.PaymentTypeID = @PaymentTypeConstsRetainedCredit
						UNION
						SELECT  {lFieldStr}
						FROM    SdTransactions WITH (NOLOCK)
						LEFT JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID
						WHERE   {lWhereStr}
							AND   SdTransactions.ProductID = @ProductConstsCancellationFee
				) x
				ORDER BY x.ReservationID, x.DateCreated";

            List<DBParam> lParameters = new List<DBParam>();
            DBParam lParam = new DBParam();
            lParam.Name = "@StartDate";
            lParam.DBType = DbType.DateTime;
            lParam.Value = pStartDate;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@EndDate";
            lParam.DBType = DbType.DateTime;
            lParam.Value = pEndDate;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@ActiveVenueID";
            lParam.DBType = DbType.Int32;
            lParam.Value = SdlCache.ActiveVenue.VenueID;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@PaymentTypeConstsRetainedCredit";
            lParam.DBType = DbType.Int32;
            lParam.Value = 31;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@SqlTrue";
            lParam.DBType = DbType.Boolean;
            lParam.Value = true;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@ProductConstsCancellationFee";
            lParam.DBType = DbType.Int32;
            lParam.Value = 3;
            lParameters.Add(lParam);

            DataTable lDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQLStr, lParameters));

            AccountingTransStruct tran;
            foreach (DataRow lDataRow in lDataTable.Rows)
            {
                tran = new AccountingTransStruct();
                tran.ReservationID = DBUtils.SQLObjectGetId(lDataRow[0]);
                tran.CreatedDate = DBUtils.SQLObjectGetDateTime(lDataRow[1]);
                tran.EffectiveDate = DBUtils.SQLObjectGetDateTime(lDataRow[2]);
                tran.AccountID = DBUtils.SQLObjectGetId(lDataRow[3]);
                tran.Amount = DBUtils.SQLObjectGetDecimal(lDataRow[4]);
                tran.RefundID= DBUtils.SQLObjectGetId(lDataRow[5]);
                tran.CancellationID= DBUtils.SQLObjectGetId(lDataRow[6]);
                tran.ProductID = DBUtils.SQLObjectGetId(lDataRow[7]);
            
                trans.Add(tran);
            }

            return trans;
        }

        /// <summary>
        /// Fills the Deposits Received sheet with deposits created within the month and not
        /// effective before the month start, then with unallocated retained credits created in the
        /// month. Only the first section's balance becomes mTotalReceived. It relies on the
        /// grand-total step of the Deposits BF sheet having cleared the sheet-wide totals.
        /// </summary>
        private async Task getAllDepositsReceived(bool includeRefunds)
        {
            string lStr = "";

            // Register
            printDepositDetailsHeader(includeRefunds);

            // Closed Checks applied and effective during the active month
            lStr = " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate AND SdTransactions.DateEffective >= @StartDate";   // Applied during the report month and not effective earlier than month start
            // Same validity test as the brought-forward sheet; a deposit cannot appear on both,
            // because one requires creation before the month start and the other on or after it.
            lStr = lStr + " AND ((SdlPaymentTypes.ShowRefund= @SqlFalse AND SdTransactions.ReservationID IS NOT NULL) OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit AND ((SdTransactions.ReservationID IS NOT NULL) AND (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0)))))";

            // The month start and end are passed as the range; in the no-refunds path, the
            // exclusion test compares created dates with the month end.
            if (includeRefunds)
            {
                await getDepositDetails(this.mStartDate, this.mEndDate, "", lStr);
            }
            else
            {
                await getNoRefundsDetails(this.mStartDate, this.mEndDate, lStr);
            }

            this.mTotalReceived = printDepositTotals(includeRefunds);

            // Unallocated Retained Credits
            lStr = " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate AND SdTransactions.DateEffective >= @StartDate";   // Applied during the report month and not effective earlier than month start
            // Keeps retained credits not paid by credit note that either have no reservation or
            // are negative with an effective day after the month start day.
            lStr = lStr + " AND ((SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit AND ((SdTransactions.ReservationID IS NULL) OR (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0))) AND SdTransactions.CreditNotePaid=@SqlFalse))";

            // Same blank row, merged bold title and spacer row as the other unallocated sections.
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, this.mCol + 1, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            this.mExcelView.setCellValue(this.mRow++, this.mCol, "Unallocated Retained Credits");
            this.mRow++;

            printDepositDetailsHeader(includeRefunds);

            await getDepositDetails(this.mStartDate, this.mEndDate, "", lStr, includeRefunds);

            printDepositTotals(includeRefunds);


            printDepositGrandTotals(includeRefunds);
            this.mRow++;
            this.mCol = 1;
        }

        /// <summary>
        /// Runs the six-argument overload without a third date and with the month-end cutoff in its
        /// exclusion test.
        /// </summary>
        private async Task getNoRefundsDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            await getNoRefundsDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pWhereStr, false, false);
        }

        /// <summary>
        /// Same kind of listing as getDetails, but without refund and fee work and with an extra
        /// exclusion. A row is dropped when it has no Original_AccountID, belongs to the active
        /// venue's own account, was created before the cutoff, and is either a ShowRefund-false
        /// payment on a reservation or an unpaid retained credit without one. The cutoff is the
        /// month start when pUseStartDate is true and the month end otherwise.
        /// </summary>
        private async Task getNoRefundsDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pWhereStr, bool pHasThirdDate, bool pUseStartDate)
        {
            // Moves pEndDate to the last second of its day. Example: one second before the month
            // start is already the final second of the previous day, so it stays the same; a month
            // end at 23:59:59 is also unchanged.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            string lSharedAccounts = SdlCache.GetSharedTableName("SdAccounts"),
                    lSharedContacts = SdlCache.GetSharedTableName("SdContacts"),
                    lSharedTitles = SdlCache.GetSharedTableName("SdlTitles");

            // Picks the cutoff text for the exclusion test; the matching parameter is bound
            // further down.
            string lDateCreatedStr = pUseStartDate
                ? $"SdTransactions.DateCreated < @DateCreatedStart"
                : $"SdTransactions.DateCreated <= @DateCreatedEnd";

            // The column order differs from getDetails: title and surname are at 12 and status at
            // 13, and there is no refund, transaction or earlier-payment column. The base filter
            // uses only the deposit test, without the retained-credit alternative that getDetails
            // has. The CASE returns 1 only when every inner condition holds, so comparing it with
            // 0 keeps all other rows.
            string lSQLStr = $@"
				SELECT  SdTransactions.ReservationID,                                 -- 0
								SdTransactions.DateCreated,                                   -- 1
								SdTransactions.BankDate,                                      -- 2
								SdTransactions.DateEffective,                                 -- 3
								acc.Name AS AccountName,                                      -- 4
								SdTransactions.Comments,                                      -- 5
								SdTransactions.Amount,                                        -- 6
								(usr.Firstname + ' ' + usr.Lastname) AS UserName,             -- 7
								res.DateArrival,                                              -- 8
								res.DateDepart,                                               -- 9
								res.ContactID,                                                -- 10
								res.IsActive,                                                 -- 11
								CASE WHEN ttl.TitleID IS NULL THEN ' ' ELSE ISNULL(ttl.Name, '') + ' ' + ISNULL(con.LastName, '') END, -- 12 contact title + surname
								res.ReservationStatusID                                       -- 13
				FROM    SdTransactions WITH (NOLOCK)
				INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID
				LEFT JOIN {lSharedAccounts} acc WITH (NOLOCK) ON acc.AccountID = SdTransactions.AccountID
				LEFT JOIN SdUsers usr WITH (NOLOCK) ON usr.UserID = SdTransactions.UserID
				LEFT JOIN SdReservations res WITH (NOLOCK) ON res.ReservationID = SdTransactions.ReservationID
				LEFT JOIN {lSharedContacts} con WITH (NOLOCK) ON con.ContactID = res.ContactID
				LEFT JOIN {lSharedTitles} ttl WITH (NOLOCK) ON ttl.TitleID = con.TitleID
				WHERE   {SdhTransaction.GetIsDepositString("SdTransactions")}
					AND   SdTransactions.Cancel_TransactionID IS NULL
					AND   SdTransactions.VenueID = @ActiveVenueID
					{pWhereStr}
					AND   (CASE WHEN SdTransactions.Original_AccountID IS NULL
											 AND SdTransactions.AccountID = @ActiveVenueAccountID
											 AND {lDateCreatedStr}
											 AND ((SdlPaymentTypes.ShowRefund = @SqlFalse AND SdTransactions.ReservationID IS NOT NULL)
														OR (SdTransactions.PaymentTypeID = @PaymentTypeConstsRetainedCredit AND SdTransactions.ReservationID IS NULL AND SdTransactions.CreditNotePaid = @SqlFalse))
							THEN 1 ELSE 0 END) = 0";

            List<DBParam> lParameters = new List<DBParam>();
            DBParam lParam = new DBParam();
            lParam.Name = "@StartDate";
            lParam.DBType = DbType.DateTime;
            lParam.Value = pStartDate;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@EndDate";
            lParam.DBType = DbType.DateTime;
            lParam.Value = pEndDate;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@SqlFalse";
            lParam.DBType = DbType.Boolean;
            lParam.Value = false;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@PaymentTypeConstsRetainedCredit";
            lParam.DBType = DbType.Int32;
            lParam.Value = 31;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@ActiveVenueID";
            lParam.DBType = DbType.Int32;
            lParam.Value = SdlCache.ActiveVenue.VenueID;
            lParameters.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@ActiveVenueAccountID";
            lParam.DBType = DbType.Int32;
            lParam.Value = SdlCache.ActiveVenue.AccountID;
            lParameters.Add(lParam);

            if (pHasThirdDate)
            {
                lParam = new DBParam();
                lParam.Name = "@ThirdDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = pThirdDate;
                lParameters.Add(lParam);
            }

            // Binds only the cutoff parameter that the chosen text references; both options take
            // the instance month bounds, not pStartDate or pEndDate.
            if (pUseStartDate)
            {
                lParam = new DBParam();
                lParam.Name = "@DateCreatedStart";
                lParam.DBType = DbType.DateTime;
                lParam.Value = this.mStartDate;
                lParameters.Add(lParam);
            }
            else
            {
                lParam = new DBParam();
                lParam.Name = "@DateCreatedEnd";
                lParam.DBType = DbType.DateTime;
                lParam.Value = this.mEndDate;
                lParameters.Add(lParam);
            }

            DataTable lDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQLStr, lParameters));

            this.mCol = 1;

            foreach (DataRow lDataRow in lDataTable.Rows)
            {
                if (DBUtils.SQLObjectGetId(lDataRow[0]) > 0)
                {
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetId(lDataRow[0]));
                }
                else
                {
                    this.mCol++;
                }
                // Created is written as a DateTime here, while getDetails writes it as text.
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[1]));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[2]).ToString());
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[3]).ToString());
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(lDataRow[4]) == "" ? "Guest" : DBUtils.SQLObjectGetString(lDataRow[4]).Trim());
                if (DBUtils.SQLObjectGetId(lDataRow[0]) <= 0)
                {
                    this.mCol++;
                    this.mCol++;
                    this.mCol++;
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(lDataRow[12]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[8]).Date.ToString());
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDateTime(lDataRow[9]).Date.ToString());
                }
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(lDataRow[5]).Trim());

                // The section total is not cleared in this method; it relies on printDepositTotals
                // or GetRefundsAndCacellations having zeroed it. Fees and refunds stay 0 on this
                // path, so the balance row equals the amount total.
                this.mTotalDepAmount = this.mTotalDepAmount + DBUtils.SQLObjectGetDecimal(lDataRow[6]);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetDecimal(lDataRow[6]));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, DBUtils.SQLObjectGetString(lDataRow[7]).Trim());
                if (!DBUtils.SQLGetObjectBoolean(lDataRow[11]))
                {
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Cancelled");
                }
                else
                {
                    SdlReservationStatusModel lStatus = SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(lDataRow[13]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, lStatus.Description);
                }

                this.mRow++;
                this.mCol = 1;
            }
        }

        /// <summary>
        /// Writes the section's total row and a Deposit Account Balance row, adds the balance to
        /// mGrandTotalDepAmount, zeroes the section accumulators and returns the balance. Example:
        /// amounts of 1000, fees of 50 and refunds of 200 give a balance of 1250, both on the
        /// second row and as the return value.
        /// </summary>
        private decimal printDepositTotals(bool includeRefunds)
        {
            decimal lGrandTotal = this.mTotalDepAmount;

            this.mExcelView.setRowFontBold(this.mRow);
            // The label sits in column 9, one column to the left of Amount.
            this.mExcelView.setCellValue(this.mRow, this.mTotalDepAmountCol - 1, "Total");

            this.mExcelView.setCellValue(this.mRow, this.mTotalDepAmountCol, this.mTotalDepAmount);

            if (includeRefunds)
            {
                this.mExcelView.setCellValue(this.mRow, this.mTotalCanFeesCol, this.mTotalCanFees);
                this.mExcelView.setCellValue(this.mRow, this.mTotalRefundsCol, this.mTotalRefunds);
            }

            this.mRow++;

            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, this.mTotalDepAmountCol - 1, "Deposit Account Balance");
            // Fees and refunds are added even when their columns are not shown; in the no-refunds
            // variant they are 0 from the previous reset.
            this.mExcelView.setCellValue(this.mRow, this.mTotalDepAmountCol, this.mTotalDepAmount + this.mTotalCanFees + this.mTotalRefunds);
            this.mRow++;

            // The grand total collects the section balance, not only the amount total.
            this.mGrandTotalDepAmount = this.mGrandTotalDepAmount + this.mTotalDepAmount;
            this.mGrandTotalDepAmount = this.mGrandTotalDepAmount + this.mTotalCanFees;
            this.mGrandTotalDepAmount = this.mGrandTotalDepAmount + this.mTotalRefunds;

            decimal lRetTotal = lGrandTotal + this.mTotalCanFees + this.mTotalRefunds;

            // Clearing here lets the next section or sheet start from zero; getDetails only clears
            // the amount total.
            this.mTotalDepAmount = 0;
            this.mTotalCanFees = 0;
            this.mTotalRefunds = 0;

            return lRetTotal;
        }

        /// <summary>
        /// Writes a bold Grand Total row with mGrandTotalDepAmount under the Amount column and
        /// clears the sheet-wide totals for the next sheet.
        /// </summary>
        private decimal printDepositGrandTotals(bool includeRefunds)
        {
            decimal lGrandTotal = this.mTotalDepAmount;

            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, this.mTotalDepAmountCol - 1, "Grand Total");

            this.mExcelView.setCellValue(this.mRow, this.mTotalDepAmountCol, this.mGrandTotalDepAmount);

            this.mRow++;

            this.mGrandTotalDepAmount = 0;
            this.mGrandTotalCanFees = 0;
            this.mGrandTotalRefunds = 0;
            return lGrandTotal;
        }

        /// <summary>
        /// Runs the six-argument overload with the month-start cutoff; the brought-forward sheet
        /// uses it.
        /// </summary>
        private async Task getNoRefundsStartDateDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            await getNoRefundsDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pWhereStr, false, true);
        }

        /// <summary>
        /// Fills the Deposits Applied sheet with non-retained-credit payments on a reservation,
        /// from ShowRefund-false payment types, whose effective date falls within the month; their
        /// balance becomes mTotalApplied. A second, titled section follows with its own heading row
        /// and totals, then the sheet's grand total.
        /// </summary>
        private async Task getAllDepositsApplied(bool includeRefunds)
        {
            string lStr = "";

            // Register
            printDepositDetailsHeader(includeRefunds);

            // Closed Checks applied and effective during the active month

            lStr = " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate AND SdTransactions.PaymentTypeID<>@PaymentTypeConstsRetainedCredit";   // Applied during the report month and not effective earlier than month start. Exclude retained credits.
            lStr = lStr + " AND ((SdlPaymentTypes.ShowRefund= @SqlFalse AND SdTransactions.ReservationID IS NOT NULL))";

            if (includeRefunds)
            {
                await getDepositDetails(this.mStartDate, this.mEndDate, "", lStr);
            }
            else
            {
                await getNoRefundsDetails(this.mStartDate, this.mEndDate, lStr);
            }

            // Only this first section's balance reaches the summary as the applied figure.
            this.mTotalApplied = printDepositTotals(includeRefunds);

            // Retained Credits
            lStr = " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate AND SdTransactions.PaymentTypeID<>@PaymentTypeConstsRetainedCredit"; // Applied during the report month and not effective earlier than month start.
            lStr = lStr + " AND ((SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit AND ((SdTransactions.ReservationID IS NULL) OR (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0))) AND SdTransactions.CreditNotePaid=@SqlFalse))";

            // Title row and spacer before the second section, laid out as on the other sheets.
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, this.mCol + 1, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            this.mExcelView.setCellValue(this.mRow++, this.mCol, "Unallocated Retained Credits");
            this.mRow++;

            // Unallocated Retained Credit

            printDepositDetailsHeader(includeRefunds);

            await getDepositDetails(this.mStartDate, this.mEndDate, "", lStr, includeRefunds);

            printDepositTotals(includeRefunds);

            printDepositGrandTotals(includeRefunds);
            this.mRow++;
            this.mCol = 1;
        }

        /// <summary>
        /// Fills the Deposits CF sheet with deposits created up to the month end and effective
        /// after it, or retained credits that pass the validity test, then with unallocated
        /// retained credits created up to the month end. The balance of the first section is stored
        /// in mTotalCF.
        /// </summary>
        private async Task getDepositsCF(bool includeRefunds)
        {
            string lStr = "";

            // Clears the sheet-wide totals before the first section of this sheet.
            this.mGrandTotalCanFees = this.mGrandTotalDepAmount = this.mGrandTotalRefunds = 0;

            // Register

            printDepositDetailsHeader(includeRefunds);

            // Closed Checks Carried Fwd

            lStr = " AND ((SdTransactions.DateEffective > @EndDate) OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit))";                                                                                                                                           // Applied after the month end date or retained credit (depending on the bank date to include)
            // @StartDate is bound to the month end here, because the calls below pass mEndDate as
            // the start date, so the day comparison in this validity test is against the last day
            // of the month.
            lStr = lStr + " AND ((SdlPaymentTypes.ShowRefund= @SqlFalse AND SdTransactions.ReservationID IS NOT NULL) OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit AND ((SdTransactions.ReservationID IS NOT NULL) AND (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0)))))";          // Valid for report
            lStr = lStr + " AND SdTransactions.DateCreated <= @EndDate";                                                                                                                                           // Received up to the month end date

            if (includeRefunds)
            {
                // Both dates are the month end; getNoRefundsDetails keeps that end at the last
                // second of the day.
                await getDepositDetails(this.mEndDate, this.mEndDate, "", lStr);
            }
            else
            {
                await getNoRefundsDetails(this.mEndDate, this.mEndDate, lStr);
            }

            this.mTotalCF = printDepositTotals(includeRefunds);


            //Unallocated Carried Forward
            lStr = " AND ((SdTransactions.DateEffective > @EndDate) OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit))";                                                                                                                                           // Applied after the month end date or retained credit (depending on the bank date to include)
            // Same unallocated retained-credit test as the brought-forward sheet, with the
            // creation cutoff moved to the month end.
            lStr = lStr + " AND (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit AND (SdTransactions.ReservationID + 0) IS NULL AND SdTransactions.CreditNotePaid=@SqlFalse)" +
                            "\tAND SdTransactions.TransactionID not in (select T.TransactionID from SxInvoiceTransaction T where T.IsCancelled = @SqlFalse and T.TransactionID = TransactionID)";                                                                                                                          // Unallocated but closed
            lStr = lStr + " AND SdTransactions.DateCreated <= @EndDate";                                                                                                                                           // Received up to the month end date

            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, this.mCol + 1, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            this.mExcelView.setCellValue(this.mRow++, this.mCol, "Unallocated Retained Credits");
            this.mRow++;

            // Unallocated Retained Credit

            printDepositDetailsHeader(includeRefunds);

            // includeRefunds is passed explicitly, as in the other unallocated sections, so this
            // query is the same in both variants.
            await getDepositDetails(this.mEndDate, this.mEndDate, "", lStr, includeRefunds);

            printDepositTotals(includeRefunds);

            // The grand total row covers both sections of this sheet; the cursor then moves down
            // one row and back to column 1.
            printDepositGrandTotals(includeRefunds);
            this.mRow++;
            this.mCol = 1;
        }
    }
}
