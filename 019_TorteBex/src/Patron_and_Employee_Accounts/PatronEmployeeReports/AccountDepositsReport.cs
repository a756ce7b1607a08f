/*
 * Builds a spreadsheet report of deposits received on patron and staff accounts within a date
 * range and hands it to the report converter as a ReportModel. BuildReport creates a fresh Excel
 * view and resets the shared row and column cursor (mRow, mCol). getAccDeposits then writes a
 * title, the column header row, one row per deposit from a single database query, and a total row,
 * in that order. Each step starts at the row the previous one left in mRow, so the steps only line
 * up when run in this sequence. The date filter given at construction decides which transaction
 * date column the range is tested against.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Helpers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Patron_and_Employee_Accounts
{
    class AccountDepositsReport
    {
        // Filter
        private readonly AccountDepositDateFilter mDateFilter;

        // Report Settings
        private readonly string mTitle;
        private readonly string mDescription;


        // Excel Settings
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by every print method: mCol is the next column and mRow the next row
        /// to write, and each method leaves mRow on the row after its own output.
        /// </summary>
        private int mCol;
        private int mRow;

        // Arguments
        private DateTime mStartDate;
        private DateTime mEndDate;

        // Details
        private decimal mTotalDepAmount;
        /// <summary>
        /// Receives the value printDepositTotals returns at the end of each run.
        /// </summary>
        private decimal mTotalReceived;
        /// <summary>
        /// Column 10 is where Amount lands in the header order (Folio is 1, Amount the tenth
        /// heading), so the total prints under the amounts; changing the header order means moving
        /// this too.
        /// </summary>
        private int mTotalDepAmountCol = 10;

        public AccountDepositsReport(
            AccountDepositDateFilter pDateFilter,
            string pTitle,
            string pDescription)
        {
            // Filter
            mDateFilter = pDateFilter;

            // Settings
            mTitle = pTitle;
            mDescription = pDescription;
        }

        /// <summary>
        /// Each call replaces the sheet and starts the cursor at row 1, column 1, so one instance
        /// can build another range after the previous call has finished.
        /// </summary>
        public async Task<ReportModel> BuildReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Time parts are dropped here; getDetails widens the end to the last second of that
            // day, so a one-day range covers the whole day.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date;

            var description = new List<string>();
            var header = mTitle;

            // Description
            description.Add(mDescription);

            // Create view variables
            mExcelView = new ClosedXML(mTitle);

            // Init range
            mCol = 1;
            mRow = 1;

            // Get account deposits
            await getAccDeposits();

            // Convert to report model
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes one section: title row, blank row, header row, deposit rows, total row, and a
        /// spare row after it. mCol is set back to 1 for anything written after this section.
        /// </summary>
        private async Task getAccDeposits()
        {
            //add heading and set background colour
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, "Account Deposits Received");
            // Together with the mRow++ above, this leaves one empty row: starting at row 1, the
            // title sits on row 1 and the header row on row 3.
            ++mRow;

            //print column headers
            printDepositDetailsHeader();

            //Select and print deposits
            await getDetails(mStartDate, mEndDate);

            //print deposit total
            mTotalReceived = printDepositTotals();

            //linefeed for next section
            mRow++;
            mCol = 1;

            return;
        }

        /// <summary>
        /// Writes the header row at mRow and sets width, number format and alignment column by
        /// column, so the formats carry down to the data rows. The columns run from 1 Folio to 14
        /// Refund Amount, in the same order getDetails fills them.
        /// </summary>
        private void printDepositDetailsHeader()
        {
            mExcelView.setPageOrientation(true);

            for (int c = 1; c <= 10; c++)
                mExcelView.setColFontSize(c, 8);

            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure Date");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");
            mExcelView.setColWidth(mCol, 15);
            // Amount and the two fee columns get the view's currency format and right alignment;
            // the other columns are text or dd/MM/yyyy.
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
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The final mRow++ moves the cursor to the first data row.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
        }

        /// <summary>
        /// Runs one query for all qualifying deposits and writes one row per result. Result columns
        /// are read by position (0 ReservationID through 16 TitleSurname), so the SELECT list order
        /// can't change without changing the indexes below.
        /// </summary>
        private async Task getDetails(DateTime pStartDate, DateTime pEndDate)
        {
            // The account, contact and title tables are looked up by shared name and spliced into
            // the SQL text, as are the date column and the constant values; only the dates and the
            // venue go in as parameters.
            var accounts = SdlCache.GetSharedTableName("SdAccounts");
            var contacts = SdlCache.GetSharedTableName("SdContacts");
            var titles = SdlCache.GetSharedTableName("SdlTitles");

            // Called outside the try block, so an unknown filter sends ArgumentOutOfRangeException
            // straight to the caller without the SQL-error log entry.
            string dateField = getDateColumn(mDateFilter);

            //calculate the end of day time
            var endOfDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Reset before the loop so a repeated run starts the sum from zero.
            mTotalDepAmount = 0;

            try
            {
                // Selects deposit transactions (per SdhTransaction.GetIsDepositString) that are
                // not cancelled, belong to the active venue, have a reservation, use a payment
                // type without ShowRefund, are on a patron or staff account, and fall in the range
                // on the chosen date column. Rows are ordered by payment type name, then creation
                // date. The OUTER APPLY adds, for each reservation, the sum of its uncancelled
                // transactions with product ID 3 and the sum of those whose payment type has
                // ShowRefund set.
                var query = @"SELECT  
                              SdTransactions.ReservationID,SdTransactions.DateCreated, 
                              SdTransactions.BankDate,SdTransactions.DateEffective,
                              " + accounts + @".Name AS AccountName,SdTransactions.Comments, 
                              SdTransactions.Amount,
                              (SdUsers.Firstname + ' ' + SdUsers.Lastname) AS UserName,
                              SdReservations.DateArrival,
                              SdReservations.DateDepart,SdReservations.ContactID,
                              SdReservations.IsActive,
                              SdReservations.Cancel_UserID,
                              resTotals.CancellationFees,
                              resTotals.Refunds,
                              SdReservations.ReservationStatusID,
                              CASE WHEN titles.TitleID IS NULL THEN ' ' ELSE ISNULL(titles.Name, '') + ' ' + ISNULL(contacts.Lastname, '') END AS TitleSurname
                              FROM SdTransactions WITH(NOLOCK)
                              INNER JOIN SdlPaymentTypes WITH(NOLOCK) ON SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID
                              INNER JOIN " + accounts + @" WITH(NOLOCK) ON " + accounts + @".AccountID = SdTransactions.AccountID
                              LEFT OUTER JOIN SdUsers WITH(NOLOCK) ON SdUsers.UserID = SdTransactions.UserID
                              LEFT OUTER JOIN SdReservations WITH(NOLOCK) ON SdReservations.ReservationID = SdTransactions.ReservationID
                              LEFT OUTER JOIN " + contacts + @" contacts WITH(NOLOCK) ON contacts.ContactID = SdReservations.ContactID
                              LEFT OUTER JOIN " + titles + @" titles WITH(NOLOCK) ON titles.TitleID = contacts.TitleID
                              OUTER APPLY
                              (
	                              SELECT 
	                              SUM(CASE WHEN t.ProductID = 3 THEN t.Amount END) AS CancellationFees,
	                              SUM(CASE WHEN p.ShowRefund = " + DatabaseHandler.SQLBoolean(true) + @" THEN t.Amount END) AS Refunds
	                              FROM SdTransactions t WITH(NOLOCK)
	                              LEFT OUTER JOIN SdlPaymentTypes p WITH(NOLOCK) ON p.PaymentTypeID = t.PaymentTypeID
	                              WHERE t.ReservationID = SdTransactions.ReservationID
	                              AND t.Cancel_TransactionID IS NULL
                              ) resTotals
                              WHERE " + SdhTransaction.GetIsDepositString("SdTransactions")
                                  + @" AND SdTransactions.Cancel_TransactionID is NULL 
                              AND SdTransactions.VenueID = @VenueID 
                              AND SdTransactions.ReservationID IS NOT NULL
                              AND SdlPaymentTypes.ShowRefund = " + DatabaseHandler.SQLBoolean(false) + @"
                              AND " + accounts + ".AccountTypeID IN (" +
                               (int)AccountTypeConsts.Patron + @", " +
                               (int)AccountTypeConsts.Staff + ") " +
                               @"AND SdTransactions." + dateField + " >= @StartDate AND SdTransactions." + dateField + " <= @EndDate " +
                              @"ORDER BY SdlPaymentTypes.Name, SdTransactions.DateCreated";

                // @EndDate is the end date plus one day minus one second, so an end day D becomes
                // D 23:59:59 and the <= test includes the whole end day; @StartDate is already
                // midnight.
                var parameters = new List<DBParam>
                { 
                    new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate},
                    new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = endOfDate},
                    new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = SdlCache.ActiveVenue.VenueID}
                };

                // GetDataSet2 runs the query with these parameters and GetDataSetTable takes its
                // table. With no rows the loop is skipped and the total row later shows zero.
                var dsNames = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, parameters));

                mCol = 1;
                foreach (DataRow r in dsNames.Rows)
                {

                    // A missing or non-positive ReservationID leaves the Folio cell empty but
                    // still advances mCol, keeping later values under their headings.
                    if (DBUtils.SQLObjectGetId(r[0]) > 0)
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(r[0]));
                    else
                        mCol++;

                    // The dates are written as DateTime.ToString text, which includes the time of
                    // day, not as date values.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[2]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[3]).ToString());

                    // An empty account name is shown as Guest; other names are trimmed.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[4]) == "" ? "Guest" : DBUtils.SQLObjectGetString(r[4]).Trim());

                    // The guest name and stay dates come from the joined reservation and contact.
                    // Without a reservation ID the three cells are skipped so Transaction Desc
                    // still lands in column 9.
                    if (DBUtils.SQLObjectGetId(r[0]) > 0)
                    {
                        // Index 16 is TitleSurname: title plus last name, or a single space when
                        // the contact has no title row.
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[16]));

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[8]).Date.ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[9]).Date.ToString());
                    }
                    else
                    {
                        mCol++;
                        mCol++;
                        mCol++;
                    }

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[5]).Trim());

                    // Adds the same amount that is written to column 10, so the total row equals
                    // the sum of the Amount column.
                    mTotalDepAmount += DBUtils.SQLObjectGetDecimal(r[6]);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(r[6]));

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[7]).Trim());

                    // A reservation with IsActive false is shown as Cancelled, with its fee and
                    // refund sums as text. The mRow++ on the last cell of either branch moves the
                    // cursor to the next row.
                    if (!DBUtils.SQLGetObjectBoolean(r[11]))
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(r[13]).ToString());
                        mExcelView.setCellValue(mRow++, mCol++, DBUtils.SQLObjectGetDecimal(r[14]).ToString());
                    }
                    else
                    {
                        // Active reservations show the status description looked up from
                        // ReservationStatusID and leave the two fee columns empty.
                        mExcelView.setCellValue(mRow++, mCol++, SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(r[15])).Description);
                    }

                    mCol = 1;
                }
            }
            catch (Exception ex)
            {
                // Logs an SQL error against the active venue, then rethrows with the report title
                // so the caller sees which report failed.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SqlError, "Could not load " + mTitle, ex);
                throw new Exception("Could not load " + mTitle, ex);
            }
        }

        /// <summary>
        /// Maps the filter to the SdTransactions column name inserted into the WHERE clause; only
        /// these two fixed names can come out, and any other value throws.
        /// </summary>
        private static string getDateColumn(AccountDepositDateFilter pDateFilter)
        {
            switch (pDateFilter)
            {
                case AccountDepositDateFilter.Effective:
                    return "DateEffective";
                case AccountDepositDateFilter.Created:
                    return "DateCreated";
                default:
                    throw new ArgumentOutOfRangeException(nameof(pDateFilter), pDateFilter, "Unknown deposit date filter");
            }
        }

        /// <summary>
        /// Writes the bold Total row at mRow with the sum under the Amount column, zeroes the
        /// running sum, and returns the value it held; for example, deposits of 100 and 250 give
        /// 350 in column 10.
        /// </summary>
        private decimal printDepositTotals()
        {
            var temp = mTotalDepAmount;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total");
            mExcelView.setCellValue(mRow++, mTotalDepAmountCol, mTotalDepAmount);
            mTotalDepAmount = 0;

            return temp;
        }
    }
}
