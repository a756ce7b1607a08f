/*
 * Builds a two-section spreadsheet of deposit transactions for the active venue over an inclusive
 * date range: first deposits applied, filtered by effective date, then deposits received, filtered
 * by creation date. The public entry method creates a fresh view in mExcelView and resets the
 * shared mRow/mCol cursor. Each section then writes a bold title, a 14-column header row, one row
 * per transaction returned by a SQL query, and a totals row. Every writer moves the shared row
 * cursor forward and the running totals live in fields, so the sections must run one after the
 * other, and printDepositTotals must follow each detail pass to clear the totals. The finished
 * view is passed to ReportConverter together with a header and a description.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using HelperClass = TorteBex.HelperClass;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;


namespace TorteBex.Deposits
{
    /// <summary>
    /// Keeps report state in instance fields between calls: the view, the row/column cursor and the
    /// running totals. An instance therefore cannot build two reports at the same time.
    /// </summary>
    public class ReceivedAndApplied
    {
        /// <summary>
        /// Each of these two holds the Amount total that printDepositTotals returned for its
        /// section.
        /// </summary>
        private decimal mTotalReceived = 0;
        private decimal mTotalApplied = 0;
        /// <summary>
        /// The one view that every writer method in this class draws into; ReceivedAndAppliedReport
        /// replaces it on each call.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Shared write cursor. Each method writes at mRow/mCol and leaves mRow on the next free
        /// row, so the next method picks up where the last one stopped.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// Running totals that the detail writers add to and printDepositTotals writes out and
        /// resets to zero.
        /// </summary>
        private decimal mTotalDepAmount = 0;
        private decimal mTotalCanFees = 0;
        private decimal mTotalRefunds = 0;
        /// <summary>
        /// These 1-based positions must match the order of the header cells in
        /// printDepositDetailsHeader, where Amount is the 10th, Cancellation Fee the 13th and
        /// Refund Amount the 14th.
        /// </summary>
        private int mTotalDepAmountCol = 10;
        private int mTotalCanFeesCol = 13;
        private int mTotalRefundsCol = 14;

        /// <summary>
        /// Entry point. It normalises the range, writes the applied section and then the received
        /// section into a new view, and converts the result into a ReportModel.
        /// </summary>
        public async Task<ReportModel> ReceivedAndAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // The start is cut to midnight and the end moved to the end of its day, so both ends
            // count as whole days; these adjusted dates also go to the converter.
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.ToEndOfDay();

            var description = new List<string>();
            string header = "";
            header = "Deposits Applied and Received";
            description.Add("This report generates a list of all applied and received deposits between a user specified time period.");
            description.Add("Deposits are divided into applied and received sections and are listed in order of the deposits capture date.");
            description.Add("The report includes a description of each deposit as well as its amount and the entity who paid the deposit.");

            // A new view on each call, so a second call on the same instance does not write below
            // the rows of an earlier report.
            mExcelView = new ClosedXML("Deposits Applied and Received");

            // The cursor fields keep their values from an earlier call on this instance, so they
            // must be reset before the first section is written.
            mCol = 1;
            mRow = 1;
            
            // Both sections pass includeRefunds as true, which takes the getDepositDetails path
            // with its cancellation fee and refund columns. The received section starts on
            // whatever row the applied section leaves.
            await getAllDepositsApplied(true, pStartDate, pEndDate);
            await getAllDepositsReceived(true, pStartDate, pEndDate);
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(
                mExcelView, header, description,
                pStartDate, pEndDate);
        }


        /// <summary>
        /// Writes the "Deposits Applied" title, header, detail rows and totals row from the current
        /// mRow. When it returns, mRow sits one blank row past the totals.
        /// </summary>
        private async Task getAllDepositsApplied(bool includeRefunds, DateTime pStartDate, DateTime pEndDate)
        {
            String mWhereStr = "";
            // Columns 1 to 3 of the title row are merged so the title text can run across them.
            mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setRowFontBold(mRow);
            // The post-increment moves past the title row, and the next increment leaves one blank
            // row above the header.
            mExcelView.setCellValue(this.mRow++, mCol, "Deposits Applied");
            mRow++;
            printDepositDetailsHeader();
            // Every clause starts with " AND" because the string is appended after the base
            // query's own WHERE conditions. Applied means effective date inside the range, and
            // this filter drops the retained-credit payment type that the base query would
            // otherwise let through.
            mWhereStr = " AND SdTransactions.DateEffective >= @StartDate" +
                " AND SdTransactions.DateEffective <= @EndDate" +
                " AND SdTransactions.PaymentTypeID<> @PaymentTypeConstsRetainedCredit";
            if (includeRefunds)
            {
                await getDepositDetails(pStartDate, pEndDate, "", mWhereStr);
            }
            else
            {
                await getNoRefundsDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, mWhereStr);
            }
            // The section total is read before printDepositTotals clears it. The extra row gives a
            // blank line before the next section.
            mTotalApplied = printDepositTotals();
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Same layout as the applied section, but the title cells are not merged and the rows are
        /// chosen by creation date.
        /// </summary>
        private async Task getAllDepositsReceived(bool includeRefunds, DateTime pStartDate, DateTime pEndDate)
        {
            String mWhereStr = "";
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(this.mRow++, mCol, "Deposits Received");
            mRow++;
            printDepositDetailsHeader();
            // Received means created inside the range with an effective date no earlier than the
            // start. Unlike the applied filter, this one does not exclude the retained-credit
            // payment type.
            mWhereStr = " AND SdTransactions.DateCreated >= @StartDate" +
                " AND SdTransactions.DateCreated <= @EndDate" +
                " AND SdTransactions.DateEffective >= @StartDate";
            if (includeRefunds)
            {
                await getDepositDetails(pStartDate, pEndDate, "", mWhereStr);
            }
            else
            {
                await getNoRefundsDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, mWhereStr);
            }
            // The totals row is written, and the returned deposit total is kept for this section.
            mTotalReceived = printDepositTotals();
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes the header row at mRow and sets width, number format and alignment for columns 1
        /// to 14 in this order. Each cell uses mCol++, so the order of these blocks fixes every
        /// column position that the detail writers and the mTotal*Col fields rely on.
        /// </summary>
        private void printDepositDetailsHeader()
        {
            mExcelView.setPageOrientation(true);
            // The font size is set only for columns 1 through 10.
            for (int i = 1; i <= 10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }
            // The header always starts at column 1, whatever column the last writer left mCol on.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // "@" is the Excel text format, so the folio column keeps its values as text.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank");

            mExcelView.setColWidth(mCol, 10);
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

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            mExcelView.setColWidth(mCol, 16);
            // Currency columns take their format string from the view rather than a literal.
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
            // The final header cell post-increments mRow as well, so the first detail row lands
            // directly under the header.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
        }
        private async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, String QueryJoinStr, String QueryWhereStr)
        {
            await getDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, QueryJoinStr,
                QueryWhereStr, false);
        }
        /// <summary>
        /// Runs the full deposit query with the caller's extra join and where text, then writes one
        /// 14-column row per result. It adds the row amounts, cancellation fees and refunds to the
        /// running total fields and advances mRow past the last row. No rows means no output and no
        /// change to the totals.
        /// </summary>
        private async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate,
            String pQueryJoinStr, String pQueryWhereStr, bool pHasThirdDate)
        {
            DBParam mDBParam;
            List<DBParam> mDBParamList;
            decimal mTotalAmount;
            decimal mCancFeeAmount;
            decimal mRefundAmount;

            // The end is cut to its date, one day is added and one second is taken off. An end of
            // 14:30 on any day becomes 23:59:59 of that same day, which is used as the inclusive
            // @EndDate bound.
            pEndDate = pEndDate.Date;                        
            pEndDate = pEndDate.AddDays(1);
            pEndDate = pEndDate.AddSeconds(-1);
            // Only the deposit total is reset here; the cancellation fee and refund totals are
            // cleared by printDepositTotals.
            mTotalDepAmount = 0;

            // The -- N ordinals in the SELECT are the indexes the row loop reads with mDataRow[N],
            // so adding or reordering columns means updating the loop. dhAgg gives per-reservation
            // ratios (columns 13 and 14) of cancellation fee and refund sums to the sum of the
            // qualifying negative amounts. dhRf and dhCn add up the positive transactions that
            // point back to this one, and are used only when it is marked refunded. pQueryJoinStr
            // is placed before WHERE and pQueryWhereStr after the last condition.
            String mSQLQryStr = @"
SELECT  SdTransactions.ReservationID,                                                   -- 0
        SdTransactions.DateCreated,                                                     -- 1
        SdTransactions.BankDate,                                                        -- 2
        SdTransactions.DateEffective,                                                   -- 3
        dhAcc.Name AS AccountName,                                                      -- 4
        SdTransactions.Comments,                                                        -- 5
        SdTransactions.Amount,                                                          -- 6
        (dhUsr.Firstname + ' ' + dhUsr.Lastname) AS UserName,                           -- 7
        dhRes.DateArrival,                                                              -- 8
        dhRes.DateDepart,                                                               -- 9
        dhRes.ContactID,                                                                -- 10
        dhRes.IsActive,                                                                 -- 11
        dhRes.Cancel_UserID,                                                            -- 12
        (dhAgg.CancelFeeSum / dhAgg.Denominator),                            -- 13
        (dhAgg.RefundSum / dhAgg.Denominator),                               -- 14
        dhRes.ReservationStatusID,                                                      -- 15
        (CASE WHEN (SdTransactions.Refunded = @SqlFalse ) THEN 0 ELSE dhRf.Amt END),  -- 16
        (CASE WHEN (SdTransactions.Refunded = @SqlFalse ) THEN 0 ELSE dhCn.Amt END),  -- 17
        CASE WHEN dhTtl.TitleID IS NULL THEN ' ' ELSE ISNULL(dhTtl.Name, '') + ' ' + ISNULL(dhCon.LastName, '') END                  -- 18 contact title + surname
FROM    SdTransactions WITH (NOLOCK)
INNER JOIN GarletorPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID
LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + @" dhAcc WITH (NOLOCK) ON dhAcc.AccountID = SdTransactions.AccountID
LEFT JOIN SdUsers dhUsr WITH (NOLOCK) ON dhUsr.UserID = SdTransactions.UserID
LEFT JOIN SdReservations dhRes WITH (NOLOCK) ON dhRes.ReservationID = SdTransactions.ReservationID
LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + @" dhCon WITH (NOLOCK) ON dhCon.ContactID = dhRes.ContactID
LEFT JOIN " + GarletorCache.GetSharedTableName("GarletorTitles") + @" dhTtl WITH (NOLOCK) ON dhTtl.TitleID = dhCon.TitleID
OUTER APPLY (
    SELECT  SUM(CASE WHEN t.ProductID = @ProductConstsCancellationFee  THEN t.Amount END) AS CancelFeeSum,
            SUM(CASE WHEN t.ExpenseTypeID = @ExpenseTypeConstsCreditNoteSales 
                       OR (t.PaymentTypeID = @PaymentTypeConstsRetainedCredit AND t.Amount > 0)
                       OR (t.PaymentTypeID <> @PaymentTypeConstsRetainedCredit AND rp.PaymentTypeID IS NOT NULL)
                     THEN t.Amount END) AS RefundSum,
            SUM(CASE WHEN t.PaymentTypeID IS NOT NULL AND t.Amount < 0
                      AND CAST(t.DateEffective AS date) > CAST(t.DateCreated AS date)
                     THEN t.Amount END) AS Denominator
    FROM    SdTransactions t WITH (NOLOCK)
    LEFT JOIN GarletorPaymentTypes rp WITH (NOLOCK) ON rp.PaymentTypeID = t.PaymentTypeID AND rp.ShowRefund = @SqlTrue 
    WHERE   t.ReservationID = SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL
) dhAgg
OUTER APPLY (
    SELECT  SUM(T.Amount) AS Amt
    FROM    SdTransactions T WITH (NOLOCK)
    WHERE   SdTransactions.Refunded <> @SqlFalse  AND T.Amount > 0 AND T.Cancel_TransactionID IS NULL
      AND   T.Refund_TransactionID = SdTransactions.TransactionID
) dhRf
OUTER APPLY (
    SELECT  SUM(T.Amount) AS Amt
    FROM    SdTransactions T WITH (NOLOCK)
    WHERE   SdTransactions.Refunded <> @SqlFalse  AND T.Amount > 0 AND T.Cancel_TransactionID IS NULL
      AND   T.Cancellation_TransactionID = SdTransactions.TransactionID
) dhCn
" + pQueryJoinStr + @"
WHERE   ((SdTransactions.PaymentTypeID = @PaymentTypeConstsRetainedCredit ) OR (" + (BelraBex.SdhTransaction.GetIsDepositString("SdTransactions")) + @"))
  AND   SdTransactions.Cancel_TransactionID IS NULL
  AND   SdTransactions.VenueID = @ActiveVenueID 
  AND   ((GarletorPaymentTypes.ShowRefund = @SqlFalse  AND SdTransactions.ReservationID IS NOT NULL)
         OR (SdTransactions.PaymentTypeID = @PaymentTypeConstsRetainedCredit  AND SdTransactions.ReservationID IS NULL AND SdTransactions.CreditNotePaid = @SqlFalse ))
" + pQueryWhereStr;

            // Every @name used in the query needs an entry here. @StartDate and @EndDate appear
            // only in the appended where string, so that string must use those names.
            mDBParamList = new List<DBParam>();
            mDBParam = new DBParam();
            mDBParam.Name = "@StartDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pStartDate;
            mDBParamList.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@EndDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pEndDate;
            mDBParamList.Add(mDBParam);

            mDBParam = new DBParam();
            mDBParam.Name = "@ActiveVenueID";
            mDBParam.DBType = DbType.Int32;
            mDBParam.Value = GarletorCache.ActiveVenue.VenueID;
            mDBParamList.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@SqlFalse";
            mDBParam.DBType = DbType.Boolean;
            mDBParam.Value = false;
            mDBParamList.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@SqlTrue";
            mDBParam.DBType = DbType.Boolean;
            mDBParam.Value = true;
            mDBParamList.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@ProductConstsCancellationFee";
            mDBParam.DBType = DbType.Int32;
            // These literals are bound to the named constant parameters in the query.
            // getNoRefundsDetails binds the same value for @PaymentTypeConstsRetainedCredit, so
            // the two must stay in step.
            mDBParam.Value = 3;
            mDBParamList.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@PaymentTypeConstsRetainedCredit";
            mDBParam.DBType = DbType.Int32;
            mDBParam.Value = 31;
            mDBParamList.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@ExpenseTypeConstsCreditNoteSales";
            mDBParam.DBType = DbType.Int32;
            mDBParam.Value = 24;
            mDBParamList.Add(mDBParam);

            // @ThirdDate is bound only on request, so an appended filter that uses it needs
            // pHasThirdDate set.
            if (pHasThirdDate)
            {
                mDBParam = new DBParam();
                mDBParam.Name = "@ThirdDate";
                mDBParam.DBType = DbType.DateTime;
                mDBParam.Value = pThirdDate;
                mDBParamList.Add(mDBParam);
            }

            DataTable mDataSetTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(mSQLQryStr, mDBParamList));
            // Reset here because the header writer leaves mCol past column 14.
            mCol = 1;
            mTotalAmount = 0;
            mCancFeeAmount = 0;
            mRefundAmount = 0;
            foreach (DataRow mDataRow in mDataSetTable.Rows)
            {
                // A reservation id of 0 or less leaves the folio cell empty but still skips its
                // column, so the later cells stay under the right headers.
                if (DBUtils.SQLObjectGetId(mDataRow[0]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(mDataRow[0]));
                }
                else
                {
                    mCol++;
                }
                // mTotalAmount is this row's own amount, not a total; it is overwritten on every
                // row.
                mTotalAmount = DBUtils.SQLObjectGetDecimal(mDataRow[6]);
                mRefundAmount = DBUtils.SQLObjectGetDecimal(mDataRow[16]);
                // A direct refund sum from column 16 is used when it is non-zero. Otherwise the
                // refund is the row amount times the column 14 ratio. For example, a RefundSum of
                // 150 over a Denominator of -600 gives -0.25, and a row amount of -200 then yields
                // 50.
                if (mRefundAmount == 0)
                {
                    mRefundAmount = mTotalAmount * DBUtils.SQLObjectGetDecimal(mDataRow[14]);
                }
                mCancFeeAmount = DBUtils.SQLObjectGetDecimal(mDataRow[17]);
                // Same rule for the cancellation fee: column 17 first, otherwise the row amount
                // times the column 13 ratio.
                if (mCancFeeAmount == 0)
                {
                    mCancFeeAmount = mTotalAmount * DBUtils.SQLObjectGetDecimal(mDataRow[13]);
                }               
                // The Created, Bank and Effective dates are written as their ToString text.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[1]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[2]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[3]).ToString());
                // An empty account name is shown as "Guest"; otherwise the name is trimmed.
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(mDataRow[4]) == "" ? "Guest"
                    : DBUtils.SQLObjectGetString(mDataRow[4]).Trim()));
                // Rows with no reservation skip the Guest, Arrival and Departure columns. For the
                // others, column 18 already holds the title and surname from the query.
                if (DBUtils.SQLObjectGetId(mDataRow[0]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mDataRow[18]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[8]).Date.ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[9]).Date.ToString());
                }
                else
                {
                    mCol++;
                    mCol++;
                    mCol++;
                }
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mDataRow[5]).Trim());
                // This running total is what printDepositTotals writes under the Amount column.
                mTotalDepAmount += DBUtils.SQLObjectGetDecimal(mDataRow[6]);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDataRow[6]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mDataRow[7]).Trim());
                // An inactive reservation is shown as "Cancelled"; otherwise the status id from
                // column 15 is looked up for its description.
                if (!DBUtils.SQLGetObjectBoolean(mDataRow[11]))
                {
                    mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(mDataRow[15])).Description);
                }
                // The totals add up the decimal values, while the two cells below receive the same
                // values as ToString text.
                mTotalCanFees += mCancFeeAmount;
                mTotalRefunds += mRefundAmount;
                mExcelView.setCellValue(mRow, mCol++, mCancFeeAmount.ToString());
                // The last cell post-increments mRow, and mCol goes back to 1 for the next result
                // row.
                mExcelView.setCellValue(mRow++, mCol++, mRefundAmount.ToString());
                mCol = 1;
            }
        }
        /// <summary>
        /// Writes deposit rows without the cancellation fee and refund columns. It stops at the
        /// User column and leaves columns 12 to 14 empty. The query leaves out every transaction
        /// returned by the NOT IN subquery, which is cut off at the end date by default or at the
        /// start date when pUseStartDate is set. Its amounts go into mTotalDepAmount, but it never
        /// adds to the fee or refund totals.
        /// </summary>
        private async Task getNoRefundsDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate,
            String pQueryWhereStr, bool pHasThirdDate = false, bool pUseStartDate = false)
        {
            String mSQLQryStr;
            DBParam mDBParam;
            List<DBParam> mDBParamList;
            var mDataSetTable = new DataTable();

            // Same end-of-day normalisation as in getDetails.
            pEndDate = pEndDate.Date;
            pEndDate = pEndDate.AddDays(1);
            pEndDate = pEndDate.AddSeconds(-1);
            // Result columns 0 to 9 use the same ordinals as getDetails, so the row writer follows
            // the same pattern; column 10 is the reservation's contact id. The boolean conditions
            // use literals from DatabaseHandler.SQLBoolean rather than parameters.
            mSQLQryStr = "SELECT  SdTransactions.ReservationID, SdTransactions.DateCreated" +
                ", SdTransactions.BankDate, SdTransactions.DateEffective, (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name" +
                " FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID" +
                ") AS AccountName, SdTransactions.Comments, SdTransactions.Amount, (SELECT (SdUsers.Firstname" +
                " + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID" +
                " ) AS UserName, (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)" +
                ", (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)" +
                ", (SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)" +
                " FROM SdTransactions WITH (NOLOCK)" +
                " INNER JOIN GarletorPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = " +
                "GarletorPaymentTypes.PaymentTypeID " +
                " WHERE ((SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit" +
                ") OR (" + (SdhTransaction.GetIsDepositString("SdTransactions")) + "))" +
                " AND SdTransactions.Cancel_TransactionID IS NULL" +
                " AND SdTransactions.VenueID= @ActiveVenueID " +
                " AND ((GarletorPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL)" +
                " OR (SdTransactions.PaymentTypeID=@PaymentTypeConstsRetainedCredit" +
                " AND SdTransactions.ReservationID IS NULL AND SdTransactions.CreditNotePaid=" + DatabaseHandler.SQLBoolean(false) + ")) " +
                pQueryWhereStr;
            // The subquery's closing parenthesis is not added here but in each branch below, so
            // both branches must keep the ")".
            mSQLQryStr = mSQLQryStr + " AND SdTransactions.TransactionID NOT IN (SELECT TR.TransactionID FROM SdTransactions TR WITH (NOLOCK)" +
                " WHERE TR.Cancel_TransactionID IS NULL AND TR.Original_AccountID IS NULL" +
                " AND TR.AccountID=@ActiveVenueID " +
                " AND " + (SdhTransaction.GetIsDepositString("TR"));
            // Chooses the creation cutoff of the excluded set: strictly before the start date, or
            // up to and including the end of the end day.
            if (pUseStartDate)
            {
                mSQLQryStr += " AND TR.DateCreated < @DateCreatedStart)";
            }
            else
            {
                mSQLQryStr += " AND TR.DateCreated <= @DateCreatedEnd)";
            }

            mDBParamList = new List<DBParam>();
            mDBParam = new DBParam();
            mDBParam.Name = "@StartDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pStartDate;
            mDBParamList.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@EndDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pEndDate;
            mDBParamList.Add(mDBParam);

            mDBParam = new DBParam();
            mDBParam.Name = "@PaymentTypeConstsRetainedCredit";
            mDBParam.DBType = DbType.Int32;
            mDBParam.Value = 31;
            mDBParamList.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@ActiveVenueID";
            mDBParam.DBType = DbType.Int32;
            mDBParam.Value = GarletorCache.ActiveVenue.VenueID;
            mDBParamList.Add(mDBParam);
            if (pHasThirdDate)
            {
                mDBParam = new DBParam();
                mDBParam.Name = "@ThirdDate";
                mDBParam.DBType = DbType.DateTime;
                mDBParam.Value = pThirdDate;
                mDBParamList.Add(mDBParam);
            }
            // Only the parameter named in the chosen branch is bound, so the two if/else blocks
            // must stay in step.
            if (pUseStartDate)
            {
                mDBParam = new DBParam();
                mDBParam.Name = "@DateCreatedStart";
                mDBParam.DBType = DbType.DateTime;
                mDBParam.Value = pStartDate;
                mDBParamList.Add(mDBParam);
            }
            else
            {
                mDBParam = new DBParam();
                mDBParam.Name = "@DateCreatedEnd";
                mDBParam.DBType = DbType.DateTime;
                mDBParam.Value = pEndDate;
                mDBParamList.Add(mDBParam);
            }
            mCol = 1;
            mDataSetTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(mSQLQryStr, mDBParamList));
            foreach (DataRow mDataRow in mDataSetTable.Rows)
            {
                if (DBUtils.SQLObjectGetId(mDataRow[0]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(mDataRow[0]));
                }
                else
                {
                    mCol++;
                }
                // Created is passed as a DateTime value here, while the Bank and Effective cells
                // are written as text.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[1]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[2]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[3]).ToString());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(mDataRow[4]) == "" ? "Guest"
                    : DBUtils.SQLObjectGetString(mDataRow[4]).Trim()));
                if (DBUtils.SQLObjectGetId(mDataRow[0]) > 0)
                {
                    // The title and surname come from a separate awaited lookup per reservation
                    // row, using the contact id in column 10.
                    mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetTitleSurname(DBUtils.SQLObjectGetId(mDataRow[10])));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[8]).Date.ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(mDataRow[9]).Date.ToString());
                }
                else
                {
                    mCol++;
                    mCol++;
                    mCol++;
                }
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mDataRow[5]).Trim());
                // Only the deposit total grows here. The cancellation fee and refund totals keep
                // the values printDepositTotals last reset them to.
                mTotalDepAmount += DBUtils.SQLObjectGetDecimal(mDataRow[6]);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(mDataRow[6]));
                // User is the 11th column and the last one this writer fills; mRow moves to the
                // next row.
                mExcelView.setCellValue(mRow++, mCol++, DBUtils.SQLObjectGetString(mDataRow[7]).Trim());
                mCol = 1;
            }
        }

        /// <summary>
        /// Writes a bold "Total" row at mRow, moves mRow past it, clears all three running totals
        /// so the next section starts from zero, and returns the deposit total as it was before the
        /// reset.
        /// </summary>
        private decimal printDepositTotals()
        {
            // The deposit total is captured before it is reset, so the caller gets this section's
            // value.
            decimal mTotal = mTotalDepAmount;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total");
            // The totals are written as decimals at the fixed column fields, which line up with
            // the Amount, Cancellation Fee and Refund Amount headers.
            mExcelView.setCellValue(mRow, mTotalDepAmountCol, mTotalDepAmount);
            mExcelView.setCellValue(mRow, mTotalCanFeesCol, mTotalCanFees);
            mExcelView.setCellValue(mRow, mTotalRefundsCol, mTotalRefunds);

            // After the reset, a section whose writer adds no fees or refunds shows zero in those
            // total cells.
            mRow++;
            mTotalDepAmount = 0;
            mTotalCanFees = 0;
            mTotalRefunds = 0;
            return mTotal;
        }
    }
}
