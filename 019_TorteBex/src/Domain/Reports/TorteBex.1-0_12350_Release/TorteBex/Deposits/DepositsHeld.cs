/*
 * Builds a "Deposits Held" spreadsheet for the active venue. One SQL query fetches deposit and
 * retained-credit transactions, each result row becomes a line on a fourteen-column sheet, and a
 * bold totals row closes the sheet. DepositsHeldReport sets the date window and a fresh sheet.
 * getAllDepositsHeld then writes the header, runs the query through getDepositDetails and
 * getDetails, and writes the totals before the sheet goes to the report converter. All methods
 * share the sheet, the mRow/mCol write cursor and the running totals held in fields, so they must
 * run in that order on one instance.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Deposits
{
    /// <summary>
    /// DepositsHeldReport recreates the sheet and the cursor on each call, but it never sets
    /// mTotalCanFees or mTotalRefunds back to zero.
    /// </summary>
    public class DepositsHeld
    {
        /// <summary>
        /// Created anew by each DepositsHeldReport call, and every cell write in this class goes
        /// through it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based write cursor. Writers post-increment mCol after each cell and mRow on the last
        /// cell of a row, so the cursor always points at the next free position.
        /// </summary>
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Receives the deposit total that printDepositTotals returns just before it zeroes
        /// mTotalDepAmount.
        /// </summary>
        private decimal mTotalApplied;
        /// <summary>
        /// Running sum of column 10. It is cleared at the start of getDetails and again after the
        /// totals row is written.
        /// </summary>
        private decimal mTotalDepAmount;
        private decimal mTotalCanFees;
        private decimal mTotalRefunds;
        /// <summary>
        /// These column numbers must match the header order in printDepositDetailsHeader: Amount is
        /// the 10th header, Cancellation Fee the 13th and Refund Amount the 14th.
        /// </summary>
        private int mTotalDepAmountCol = 10;
        private int mTotalCanFeesCol = 13;
        private int mTotalRefundsCol = 14;
        public async Task<ReportModel> DepositsHeldReport(DateTime pStartDate)
        {
            mStartDate = pStartDate;
            // The window is one calendar month less one second. A start of 1 March 00:00:00 gives
            // 31 March 23:59:59. The query compares DateCreated with a strict "<", so a row
            // created at exactly that second is left out.
            mEndDate = mStartDate.AddMonths(1).AddSeconds(-1);
            List<string> description = new List<string>();
            string header = "Deposits Held";
            description.Add("This report generates a list of all  deposits held.");
            description.Add(" This is where the deposits have already been received for current or future bookings/reservations, from and including the user specified starting date.");
            description.Add("The report includes who paid the deposit, the amount of the deposit as well as the payment type.");
            description.Add("Deposits are arranged in order of payment types & the effective dates.");
            // A fresh sheet with the cursor at the top-left cell. The header is written first on
            // row 1.
            mExcelView = new ClosedXML("Deposits Held");
            mCol = 1;
            mRow = 1;

            // ConfigureAwait(true) resumes on the captured context. Every row and the totals are
            // on the sheet before the conversion below reads it.
            await getAllDepositsHeld().ConfigureAwait(true);

            // The format includes a time part, but mStartDate.Date is always midnight, so the text
            // always shows 00:00:00.
            List<string> parameters = new List<string>
            {
                string.Format("Deposits Held starting and including {0:dd/MM/yyyy HH:mm:ss}", mStartDate.Date)
            };


            // pStartDate is passed to the converter in both date positions. The computed month end
            // is not passed.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, parameters, description, pStartDate, pStartDate, true);
        }

        private async Task getAllDepositsHeld()
        {
            string joinStr = "";
            string whereStr;
            printDepositDetailsHeader();
            // This fragment starts with AND and ends with ORDER BY, so it must be the last text
            // appended to the query. Retained-credit rows skip the effective-date test, while
            // every row must be created before @EndDate. Ordering by payment-type name, then
            // effective date, groups the rows by payment type.
            whereStr = " AND ((SdTransactions.DateEffective >= @StartDate) OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit)) AND SdTransactions.DateCreated < @EndDate ORDER BY GarletorPaymentTypes.Name, SdTransactions.DateEffective";
            // The start date goes in both date slots, and no extra JOIN text is given.
            await getDepositDetails(mStartDate, mStartDate, joinStr, whereStr).ConfigureAwait(true);
            // The totals row lands directly under the last detail row. The extra mRow++ afterwards
            // leaves one blank row.
            mTotalApplied = printDepositTotals();
            mRow++;
            mCol = 1;
        }

        private void printDepositDetailsHeader()
        {
            mExcelView.setPageOrientation(true);

            // Only columns 1 to 10 get the 8-point font. Columns 11 to 14 keep the sheet's default
            // size.
            for (var i=1; i<=10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            // Marks this row as the column-header row for the sheet.
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Each block below sets width, format and alignment for the column at the cursor, then
            // writes the title and advances mCol. Reordering the blocks shifts the column numbers
            // that getDetails and the total-column fields rely on.
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Reservation Status");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Post-incrementing mRow here makes the first data row start directly below the
            // headers.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
        }

        private async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr)
        {
            // Uses today's date as the third date but passes false, so no @ThirdDate parameter is
            // bound.
            await getDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pJoinStr, pWhereStr, false).ConfigureAwait(true);
        }

        private async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pJoinStr, string pWhereStr, bool pHasThirdDate)
        {
            // Only the deposit total is cleared here. The fee and refund totals keep adding across
            // calls.
            mTotalDepAmount = new decimal();

            string wSql;
            DBParam wParameter;
            var wSqlParameters = new List<DBParam>();

            // @EndDate is bound from mEndDate further down, not from this recomputed end-of-day
            // value.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Result columns by index: 0 ReservationID, 1 created, 2 bank, 3 effective, 4 account
            // name, 5 comments, 6 amount, 7 user name, 8 arrival, 9 departure, 10 contact id, 11
            // IsActive, 12 cancel user, 13 fee ratio, 14 refund ratio, 15 status id, 16 linked
            // refund sum, 17 linked cancellation sum. The two ratio denominators sum only negative
            // payment amounts whose effective day is after their created day, so a denominator is
            // either negative or NULL, never zero.
            wSql = "SELECT  " + "SdTransactions.ReservationID, SdTransactions.DateCreated, SdTransactions.BankDate, SdTransactions.DateEffective, (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, SdTransactions.Comments, SdTransactions.Amount, (SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName, (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL), ((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ProductID =@ProductConstsCancellationFee)/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), ((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND ((t.ExpenseTypeID=@ExpenseTypeConstsCreditNoteSales) OR ((t.PaymentTypeID=@PaymentTypeConstsRetainedCredit) AND (t.Amount > 0)) OR ((t.PaymentTypeID<>@PaymentTypeConstsRetainedCredit) AND (t.PaymentTypeID IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund= @SqlTrue)))))/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), (SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID),(CASE WHEN (SdTransactions.Refunded=@SqlFalse) THEN (SELECT 0) ELSE (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND (T.Cancel_TransactionID IS NULL) AND ((T.Refund_TransactionID IS NOT NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID))) END) ,(CASE WHEN (SdTransactions.Refunded=@SqlFalse) THEN (SELECT 0) ELSE (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND (T.Cancel_TransactionID IS NULL) AND ((T.Cancellation_TransactionID IS NOT NULL) AND (T.Cancellation_TransactionID=SdTransactions.TransactionID))) END) " + " FROM SdTransactions WITH (NOLOCK) " + "INNER JOIN GarletorPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID " + pJoinStr + " WHERE ((SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit) OR (" + SdhTransaction.GetIsDepositString("SdTransactions") + ")) AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=@ActiveVenueID  AND ((GarletorPaymentTypes.ShowRefund=@SqlFalse AND SdTransactions.ReservationID IS NOT NULL) OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit AND SdTransactions.ReservationID IS NULL AND SdTransactions.CreditNotePaid=@SqlFalse)) " + pWhereStr;

            // Parameters are bound by name, so each @name used in the query text must be added to
            // this list.
            wParameter = new DBParam();
            wParameter.Name = "@ActiveVenueID";
            wParameter.DBType = DbType.Int32;
            wParameter.Value = GarletorCache.ActiveVenue.VenueID;
            wSqlParameters.Add(wParameter);
            wParameter = new DBParam();
            wParameter.Name = "@ProductConstsCancellationFee";
            wParameter.DBType = DbType.Int32;
            wParameter.Value = 3;
            wSqlParameters.Add(wParameter);
            wParameter = new DBParam();
            wParameter.Name = "@ExpenseTypeConstsCreditNoteSales";
            wParameter.DBType = DbType.Int32;
            wParameter.Value = 24;
            wSqlParameters.Add(wParameter);
            wParameter = new DBParam();
            wParameter.Name = "@PaymentTypeConstsRetainedCredit";
            wParameter.DBType = DbType.Int32;
            wParameter.Value = 31;
            wSqlParameters.Add(wParameter);
            wParameter = new DBParam();
            wParameter.Name = "@SqlFalse";
            wParameter.DBType = DbType.Boolean;
            wParameter.Value = false;
            wSqlParameters.Add(wParameter);
            wParameter = new DBParam();
            wParameter.Name = "@SqlTrue";
            wParameter.DBType = DbType.Boolean;
            wParameter.Value = true;
            wSqlParameters.Add(wParameter);
            wParameter = new DBParam();
            wParameter.Name = "@StartDate";
            wParameter.DBType = DbType.DateTime;
            wParameter.Value = pStartDate.Date;
            wSqlParameters.Add(wParameter);
            wParameter = new DBParam();
            wParameter.Name = "@EndDate";
            wParameter.DBType = DbType.DateTime;
            wParameter.Value = mEndDate;
            wSqlParameters.Add(wParameter);
            // Only added on request, because the base query never refers to @ThirdDate. Only extra
            // join or where text could use it.
            if (pHasThirdDate)
            {
                wParameter = new DBParam();
                wParameter.Name = "@ThirdDate";
                wParameter.DBType = DbType.DateTime;
                wParameter.Value = pThirdDate;
                wSqlParameters.Add(wParameter);
            }

            var dsWorking = await HelperClass.GetDataSet2(wSql, wSqlParameters).ConfigureAwait(true);


            var dt = HelperClass.GetDataSetTable(dsWorking);
            mCol = 1;
            decimal depositAmount = new decimal();
            foreach (DataRow row in dt.Rows)
            {
                // The folio is written only for a positive reservation id. Otherwise the column is
                // skipped and left blank, which keeps the later columns aligned.
                if (BelraBex.DBUtils.SQLObjectGetId(row[0]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(row[0]));
                }
                else
                {
                    mCol++;
                }

                depositAmount = BelraBex.DBUtils.SQLObjectGetDecimal(row[6]);
                // Column 17 is 0 when the transaction is not flagged Refunded. In that case the
                // fee falls back to this deposit's pro-rata share of the reservation's
                // cancellation fees.
                decimal cancellationAmount = BelraBex.DBUtils.SQLObjectGetDecimal(row[17]);
                if (cancellationAmount == 0)
                {
                    // Example: the payments of a reservation sum to -200 and its fees to 40. The
                    // ratio is 40 / -200 = -0.2, so a row with an amount of -150 gets 30 and a row
                    // with -50 gets 10.
                    cancellationAmount = depositAmount * BelraBex.DBUtils.SQLObjectGetDecimal(row[13]);
                }
                decimal refund = BelraBex.DBUtils.SQLObjectGetDecimal(row[16]);
                // The same fallback as for the fee. When no refund is linked through
                // Refund_TransactionID, the refund-type sum ratio in column 14 is scaled by this
                // row's amount.
                if (refund == 0)
                {
                    refund = depositAmount * BelraBex.DBUtils.SQLObjectGetDecimal(row[14]);
                }
                // The three dates are written as text from DateTime.ToString rather than as date
                // values.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[1]).ToString());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[2]).ToString());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[3]).ToString());
                // Falls back to "Guest" when the account name is empty. A name that is only spaces
                // is not empty, so it is trimmed to an empty cell instead.
                mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetString(row[4]) == "") ? "Guest" : BelraBex.DBUtils.SQLObjectGetString(row[4]).Trim());

                // Rows without a reservation skip the Guest, Arrival and Departure columns. This
                // keeps Transaction Desc in column 9.
                if (BelraBex.DBUtils.SQLObjectGetId(row[0]) <= 0)
                {
                    mCol++;
                    mCol++;
                    mCol++;
                }
                else
                {
                    // The guest name is looked up one row at a time from the reservation's contact
                    // id.
                    mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetTitleSurname(BelraBex.DBUtils.SQLObjectGetId(row[10])).ConfigureAwait(true));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[8]).Date.ToString());
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[9]).Date.ToString());
                }

                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[5]).Trim());
                // The total uses the raw transaction amount, the same value shown in column 10.
                mTotalDepAmount = mTotalDepAmount + BelraBex.DBUtils.SQLObjectGetDecimal(row[6]);
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(row[6]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[7]).Trim());
                // A reservation that is not active shows "Cancelled" in place of its status
                // description.
                if (BelraBex.DBUtils.SQLGetObjectBoolean(row[11]) != true)
                {
                    mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, SdlReservationStatus.GetReservationStatus(BelraBex.DBUtils.SQLObjectGetId(row[15])).Description);
                }
                mTotalCanFees += cancellationAmount;
                mTotalRefunds += refund;
                mExcelView.setCellValue(mRow, mCol++, cancellationAmount.ToString());
                // The last cell post-increments mRow. Resetting mCol then returns the cursor to
                // column 1 of the next row.
                mExcelView.setCellValue(mRow++, mCol++, refund.ToString());
                mCol = 1;
            }
        }

        /// <summary>
        /// Writes the bold totals row at the cursor, using the fixed total-column numbers so each
        /// figure sits under its header.
        /// </summary>
        private decimal printDepositTotals()
        {
            // Kept before the reset below, so the caller gets this section's deposit total.
            decimal temp = mTotalDepAmount;
            // Totals row
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, 1, "Total");
            mExcelView.setCellValue(mRow, mTotalDepAmountCol, mTotalDepAmount);
            mExcelView.setCellValue(mRow, mTotalCanFeesCol, mTotalCanFees);
            mExcelView.setCellValue(mRow, mTotalRefundsCol, mTotalRefunds);
            mRow++;
            // Only the deposit sum is zeroed here. The fee and refund sums keep their values.
            mTotalDepAmount = new decimal(0);
            return temp;
        }
    }
}
