/*
 * Builds a one-section spreadsheet of deposit transactions on company accounts for the active
 * venue and a date range, then converts it to a ReportModel. BuildReport creates a fresh workbook
 * and resets the cursor. printDeposits then writes the section heading, printDepositDetailsHeader
 * lays out fourteen columns, printDetails queries the database and hands each row to
 * printDetailRow, and printDepositTotals closes the section. mRow and mCol form a shared write
 * cursor that every step advances, so these calls must run in this order on one workbook.
 * mTotalDepAmount is zeroed by printDetails, summed per row, then written and zeroed by
 * printDepositTotals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Companies
{
    /// <summary>
    /// deposits received from companies
    /// </summary>
    internal class CompanyDepositsReport
    {
        /// <summary>
        /// Write cursor column; each print method moves it rightwards as it fills cells and sets it
        /// back to 1 before the next row.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Write cursor row, set to 1 in BuildReport; a row is finished only by the call that uses
        /// mRow++ on its last cell.
        /// </summary>
        private int mRow;
        private ClosedXML mExcelView;
        /// <summary>
        /// Selects which transaction date column the query filters on, through getDateColumn.
        /// </summary>
        private readonly CompanyDepositDateFilter mDateFilter;
        private readonly string mTitle;
        private readonly List<string> mDescription;
        private readonly string mSectionHeading;

        /// <summary>
        /// Running sum of the Amount values written by printDetailRow; printDetails zeroes it
        /// before querying and printDepositTotals prints it and then zeroes it.
        /// </summary>
        private decimal mTotalDepAmount;
        /// <summary>
        /// Position of the Amount column in the header: Folio is column 1, so Amount is the tenth.
        /// The total is printed here.
        /// </summary>
        private int mTotalDepAmountCol = 10;

        public CompanyDepositsReport(CompanyDepositDateFilter pDateFilter, string pTitle, List<string> pDescription, string pSectionHeading)
        {
            mDateFilter = pDateFilter;
            mTitle = pTitle;
            mDescription = pDescription;
            mSectionHeading = pSectionHeading;
        }

        /// <summary>
        /// Each call starts a new workbook with the cursor at row 1, column 1, so one instance can
        /// build the report again for another range. The query uses only the date parts of the
        /// bounds, while the unmodified values go to the converter.
        /// </summary>
        public async Task<ReportModel> BuildReport(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView = new ClosedXML(mTitle);
            mCol = 1;
            mRow = 1;

            await printDeposits(pStartDate.Date, pEndDate.Date);

            return Converter.ConvertFromExcel(mExcelView, mTitle, mDescription, pStartDate, pEndDate);
        }

        /// <summary>
        /// Section layout: a bold heading merged across columns 1 to 4, a blank row, the column
        /// header row, one row per deposit, the total row, then a blank row.
        /// </summary>
        private async Task printDeposits(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, mSectionHeading);
            // Leaves an empty row between the heading and the column headers.
            mRow++;

            printDepositDetailsHeader();
            await printDetails(pStartDate, pEndDate);
            printDepositTotals();
            mRow++;
            mCol = 1;
        }

        private void printDepositDetailsHeader()
        {
            mExcelView.setPageOrientation(true);

            for (int i = 1; i <= 10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Text format "@" keeps the folio number as text rather than a numeric cell format.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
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
            // Amount, Cancellation Fee and Refund Amount take the view's currency format and right
            // alignment; every other column is left-aligned.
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
            // The last header cell advances mRow, so detail rows begin directly below the header.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
        }

        private async Task printDetails(DateTime pStartDate, DateTime pEndDate)
        {
            string accountTableName = SdlCache.GetSharedTableName("SdAccounts");
            string contactsTableName = SdlCache.GetSharedTableName("SdContacts");
            string titlesTableName = SdlCache.GetSharedTableName("SdlTitles");
            // Resolved before the try block, so an unknown filter throws here without being logged
            // or wrapped.
            string dateColumn = getDateColumn(mDateFilter);

            // Makes the end bound cover the whole last day: an end at midnight of day D becomes
            // 23:59:59 on D.
            DateTime endDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Zeroed here so the running total covers only this query's rows.
            mTotalDepAmount = 0;

            // retrieve the corresponding Payment data
            try
            {
                // printDetailRow reads result columns by position: 0 ReservationID, 1 DateCreated,
                // 2 BankDate, 3 DateEffective, 4 account name, 5 Comments, 6 Amount, 7 user name,
                // 8 arrival, 9 departure, 10 ContactID, 11 IsActive, 12 Cancel_UserID, 13
                // cancellation fee ratio, 14 refund ratio, 15 ReservationStatusID, 16 title and
                // surname. Adding or reordering a select item shifts these indexes.
                string nqPaymentDetails = $@"SELECT  SdTransactions.ReservationID, SdTransactions.DateCreated, SdTransactions.BankDate, SdTransactions.DateEffective, (SELECT {
                        accountTableName}.Name FROM {accountTableName} WITH (NOLOCK) WHERE {
                        accountTableName}.AccountID = SdTransactions.AccountID) AS AccountName, SdTransactions.Comments, SdTransactions.Amount, (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID), (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID), (SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID), (SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID), (SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL), ((SELECT SUM(t.Amount) FROM SdTransactions AS t WITH (NOLOCK) WHERE t.ReservationID = SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL AND t.ProductID = " + ((int)ProductConsts.CancellationFee).ToString() + @")  / (SELECT SUM(t.Amount) FROM SdTransactions AS t WITH (NOLOCK) WHERE t.ReservationID = SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 
                                                   AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0) > DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), ((SELECT SUM(t.Amount) FROM SdTransactions AS t WITH (NOLOCK) WHERE t.ReservationID = SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL 
                                                   AND ((t.ExpenseTypeID = " + ((int)ExpenseTypeConsts.DepositBalanceDue).ToString() + @") OR (t.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund = " + DatabaseHandler.SQLBoolean(true) + @"))))  / (SELECT SUM(t.Amount) FROM SdTransactions AS t WITH (NOLOCK) WHERE t.ReservationID = SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 
                                                   AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0) > DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), (SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID), CASE WHEN titles.TitleID IS NULL THEN ' ' ELSE ISNULL(titles.Name, '') + ' ' + ISNULL(contacts.Lastname, '') END AS TitleSurname FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID LEFT OUTER JOIN {
                        accountTableName} WITH (NOLOCK) ON {
                        accountTableName}.AccountID = SdTransactions.AccountID LEFT OUTER JOIN SdReservations guestReservation WITH (NOLOCK) ON guestReservation.ReservationID = SdTransactions.ReservationID LEFT OUTER JOIN {
                        contactsTableName} contacts WITH (NOLOCK) ON contacts.ContactID = guestReservation.ContactID LEFT OUTER JOIN {
                        titlesTableName} titles WITH (NOLOCK) ON titles.TitleID = contacts.TitleID WHERE " + 
                        BelraBex.SdhTransaction.GetIsDepositString("SdTransactions") + @" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = @VenueID AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.AccountID IS NOT NULL AND " + 
                        accountTableName + ".AccountTypeID <> "  + ((int)AccountTypeConsts.Patron).ToString() + @" AND " + 
                        accountTableName + ".AccountTypeID <> " + ((int)AccountTypeConsts.Staff).ToString() + @" AND SdTransactions." + 
                        dateColumn + " >= @StartDate AND SdTransactions." + 
                        dateColumn + " <= @EndDate ORDER BY SdlPaymentTypes.Name, SdTransactions.DateCreated";

                // Rows must match the clause from SdhTransaction.GetIsDepositString and have no
                // Cancel_TransactionID. They must belong to the active venue and have both a
                // reservation and an account whose type is neither Patron nor Staff. The chosen
                // date column must lie between the two bounds. The inner join on SdlPaymentTypes
                // drops rows without a matching payment type, and rows come sorted by payment type
                // name, then capture date.
                DataSet ds = await HelperClass.GetDataSet2(nqPaymentDetails,
                        new List<DBParam>
                        {
                            new DBParam { Name = "@StartDate", DBType =  DbType.DateTime, Value = pStartDate },
                            new DBParam { Name = "@EndDate", DBType =  DbType.DateTime, Value = endDate },
                            new DBParam { Name = "@VenueID", DBType =  DbType.Int32, Value = SdlCache.ActiveVenue.VenueID }   
                        });
                DataTable paymentsDetails = HelperClass.GetDataSetTable(ds);

                // Detail rows always start at column 1.
                mCol = 1;

                // now add the Details collections 
                foreach (DataRow row in paymentsDetails.Rows)
                {
                    printDetailRow(row);
                }
            }
            catch (Exception ex)
            {
                // ReSharper disable once CA2200
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Report, "Could not load " + mTitle, ex);
                // Logs against the active venue, then rethrows with the report title in the
                // message so callers see which report failed, keeping the database error as the
                // inner exception.
                throw new Exception("Could not load " + mTitle, ex);
            }
        }

        /// <summary>
        /// Displays the SdlPayment row record
        /// </summary>
        /// <param name="pRow"></param>
        private void printDetailRow(DataRow pRow)
        {
            int reservationID = DBUtils.SQLObjectGetId(pRow[0]);
            decimal amount = DBUtils.SQLObjectGetDecimal(pRow[6]);
            // Columns 13 and 14 are ratios computed in the query. The numerator is the sum of the
            // reservation's cancellation-fee transactions, or of its deposit-balance-due and
            // refund-showing payment-type transactions. The denominator is the sum of its negative
            // payments whose effective day is later than their capture day.
            decimal cnclFee = DBUtils.SQLObjectGetDecimal(pRow[13]);
            decimal refundFee = DBUtils.SQLObjectGetDecimal(pRow[14]);

            // A reservation ID of zero or less leaves the Folio cell empty but still moves to
            // column 2, keeping every later value in its column.
            if (reservationID > 0)
            {
                mExcelView.setCellValue(mRow, mCol++, reservationID);
            }
            else
            {
                mCol++;
            }
                // Capture, bank and effective dates are written as text from DateTime.ToString, so
                // they follow the current culture's format.
                DateTime CreatedDate = DBUtils.SQLObjectGetDateTime(pRow[1]);
                mExcelView.setCellValue(mRow, mCol++, CreatedDate.ToString());
            {
                CreatedDate = DBUtils.SQLObjectGetDateTime(pRow[2]);
                mExcelView.setCellValue(mRow, mCol++, CreatedDate.ToString());
            }
            {
                CreatedDate = DBUtils.SQLObjectGetDateTime(pRow[3]);
                mExcelView.setCellValue(mRow, mCol++, CreatedDate.ToString());
            }
            // An empty account name is shown as Guest; other names are trimmed.
            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(pRow[4]) == "" ? "Guest" : DBUtils.SQLObjectGetString(pRow[4]).Trim());
                // Without a reservation the Guest, Arrival and Departure cells are skipped, so the
                // description still lands in column 9.
                if (reservationID <= 0)
                {
                    mCol++;
                    mCol++;
                    mCol++;
                }
            else
            {
                // Guest column: title and surname, or a single space when the contact has no
                // title.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(pRow[16]));

                    CreatedDate = DBUtils.SQLObjectGetDateTime(pRow[8]);
                    // Arrival and departure keep only their date part before being written as
                    // text.
                    CreatedDate = CreatedDate.Date;
                        mExcelView.setCellValue(mRow, mCol++, CreatedDate.ToString());
                {
                    CreatedDate = DBUtils.SQLObjectGetDateTime(pRow[9]);
                    CreatedDate = CreatedDate.Date;
                        mExcelView.setCellValue(mRow, mCol++, CreatedDate.ToString());
                }
            }
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(pRow[5]).Trim());

            // Every row's amount joins the section total, whatever its reservation status.
            mTotalDepAmount = mTotalDepAmount + amount;
                mExcelView.setCellValue(mRow, mCol++, amount);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(pRow[7]).Trim());
                // When IsActive is false, the row shows Cancelled plus the cancellation and refund
                // values. Otherwise the reservation status description fills column 12 and the
                // last two columns stay empty.
                if (DBUtils.SQLGetObjectBoolean(pRow[11]) == false)
                {
                    mExcelView.setCellValue(mRow, mCol++, "Cancelled");

                    // The fee is this deposit's amount scaled by the ratio. For example, fees of
                    // 100 over qualifying payments totalling -400 give -0.25, so a -200 deposit
                    // shows 50. Both values are written as text.
                    mExcelView.setCellValue(mRow, mCol++, (amount * cnclFee).ToString());
                    // On either branch the last cell's mRow++ ends the row, so each detail takes
                    // exactly one row.
                    mExcelView.setCellValue(mRow++, mCol++, (amount * refundFee).ToString());
                }
                else
                {
                    mExcelView.setCellValue(mRow++, mCol++, SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(pRow[15])).Description);
                }
            // Resets the column for the next detail row.
            mCol = 1;
        }

        /// <summary>
        /// gets the applicable DateFilter's column name for the given filter
        /// </summary>
        /// <param name="pDateFilter"></param>
        /// <returns></returns>
        private static string getDateColumn(CompanyDepositDateFilter pDateFilter)
        {
            // Only these two fixed column names can reach the SQL text, which is built by
            // concatenation.
            switch (pDateFilter)
            {
                case CompanyDepositDateFilter.Effective:
                    {
                        return "DateEffective";
                    }
                case CompanyDepositDateFilter.Created:
                    {
                        return "DateCreated";
                    }
                default:
                    throw new ArgumentOutOfRangeException("pDateFilter", pDateFilter, "Unknown deposit date filter");
            }
        }

        private void printDepositTotals()
        {
            mExcelView.setRowFontBold(mRow);
            // Total sits under Folio and the sum under Amount on one bold row; zeroing afterwards
            // stops a later section from carrying the sum over.
            mExcelView.setCellValue(mRow, 1, "Total");
            mExcelView.setCellValue(mRow++, mTotalDepAmountCol, mTotalDepAmount);
            mTotalDepAmount = 0;
        }
    }
}
