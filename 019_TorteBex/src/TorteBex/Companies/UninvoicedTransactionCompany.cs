/*
 * Builds a spreadsheet listing SdTransactions rows that are not matched to a non-cancelled invoice
 * line, for one venue and an effective-date range, and converts it into a ReportModel. The public
 * report method stores the options in fields, then printUninvoicedTrans runs up to three sections
 * (charges, expenses, payments). Each section writes a header, runs one query through
 * uninvoicedTransactions, then writes either a totals row or a "No Values Returned" line. All
 * writers share the mRow/mCol cursor and the running totals, so these calls must happen in this
 * order and each call leaves the cursor at column 1 of the next free row.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace TorteBex.Companies
{
    /// <summary>
    /// Holds per-run state in fields, so one instance should not run two reports at the same time.
    /// </summary>
    public class UninvoicedTransactionCompany
    {
        /// <summary>
        /// The sheet being filled; it is created anew on each report call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by every method below; each writer resets mCol to 1 before it
        /// returns.
        /// </summary>
        private int mCol;
        private int mRow;
        private System.DateTime mStartDate;
        private System.DateTime mEndDate;
        private bool mCharges;
        private bool mExpenses;
        private bool mPayments;
        /// <summary>
        /// Running sums for the current section only; printUninvoicedTotals writes them and sets
        /// them back to zero.
        /// </summary>
        private decimal mTotalUnInvAmount;
        private decimal mTotalUnInvTax;

        /// <summary>
        /// Returns null without querying when all three section flags are false; otherwise the
        /// filled sheet is converted with the caller's original dates, not the widened end date
        /// used in the query.
        /// </summary>
        public async Task<ReportModel> UninvoicedTransactionCompanyReport(System.DateTime pStartDate, System.DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            mCharges = pCharges;
            mExpenses = pExpenses;
            mPayments = pPayments;

            var description = new List<string>();
            description.Add("This report lists all transactions that have not yet been invoiced and allocated to any company within a user specified time period.");
            description.Add("The effective date of the transaction must fall within the user specified period.");
            description.Add("Transactions recorded on a debtor account as well as reservation transactions are listed on this report.");
            description.Add("User has the option of displaying only charges, expenses, or payments.");

            string header = "Uninvoiced Transactions for Companies";
            // A new sheet per call means earlier runs leave no rows behind, but the totals fields
            // are not reset here.
            mExcelView = new ClosedXML("Uninvoiced Transactions for Companies");

            mCol = 1;
            mRow = 1;
            if (canContinue())
            {
                await printUninvoicedTrans();
            }
            else
            {
                return null;
            }

            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// True when at least one of charges, expenses or payments is selected.
        /// </summary>
        private bool canContinue()
        {
            bool returnValue = true;
            if (!mCharges && !mExpenses && !mPayments)
            {
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the filters shared by all sections, then runs each selected section in the fixed
        /// order charges, expenses, payments, one under another on the same sheet.
        /// </summary>
        private async Task printUninvoicedTrans()
        {
            string selectStr = "";
            string whereStr = "";
            string joinStr = "";
            string orderStr = "";
            string filterStr = "";

            // Keeps only transactions posted to an account whose type is neither Patron nor Staff.
            // An account missing from SdAccounts also drops out, because its NULL AccountTypeID
            // makes the <> tests not true.
            whereStr = " AND SdTransactions.AccountID IS NOT NULL " + 
                       " AND " +
                       BelraBex.GarletorCache.GetSharedTableName("SdAccounts") +
                       ".AccountTypeID <> " + 
                       (int)Infrastructure.Common.Enums.AccountTypeConsts.Patron + 
                       " AND " +
                       BelraBex.GarletorCache.GetSharedTableName("SdAccounts") +
                       ".AccountTypeID <> " + 
                       (int)Infrastructure.Common.Enums.AccountTypeConsts.Staff;

            // The join is needed so the where and order clauses can refer to the shared accounts
            // table by its resolved name.
            joinStr = " LEFT OUTER JOIN " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " 
                + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") 
                + ".AccountID = SdTransactions.AccountID ";
            orderStr = " ORDER BY " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + ".Name";

            // Each section sets one extra select column and one filter. The select fragment ends
            // with a comma and must yield exactly one column, or the row indexes read in
            // uninvoicedTransactions shift.
            if (mCharges)
            {
                selectStr = "(SELECT (GarletorProducts.Name + ' - ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID) AS Product, ";
                filterStr = " AND SdTransactions.ProductID IS NOT NULL ";
                printUninvoicedHeader("Charges");
                if (await uninvoicedTransactions(mStartDate, mEndDate, selectStr, whereStr + filterStr, joinStr, orderStr, false))
                {
                    printUninvoicedTotals();
                }
                else
                {
                    // An empty section still takes its row and one blank spacer row, so the next
                    // section starts at the same spacing as after a totals row.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }

            if (mExpenses)
            {
                selectStr = "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";
                filterStr = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";
                printUninvoicedHeader("Expenses");
                if (await uninvoicedTransactions(mStartDate, mEndDate, selectStr, whereStr + filterStr, joinStr, orderStr, false))
                {
                    printUninvoicedTotals();
                }
                else
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }

            if (mPayments)
            {
                selectStr = "(SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";
                // Payments leave out the Refund payment type; charges and expenses have no such
                // exclusion.
                filterStr = " AND (SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PaymentTypeID <> " 
                    + (int)Infrastructure.Common.Enums.PaymentTypeConsts.Refund 
                    + ") ";
                printUninvoicedHeader("Payments");
                if (await uninvoicedTransactions(mStartDate, mEndDate, selectStr, whereStr + filterStr, joinStr, orderStr, false))
                {
                    printUninvoicedTotals();
                }
                else
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Writes a bold section title row and a bold column header row, moving mRow down by two,
        /// and sets width, format and alignment for columns 1 to 12. These are whole-column
        /// settings, so a later section's header applies the same settings again.
        /// </summary>
        private void printUninvoicedHeader(string pString)
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pString);

            // Gives all twelve report columns small left-aligned text first; the Tax and Amount
            // columns are set to right alignment further down.
            for (int i = 1; i <= 12; i++)
            {
                mExcelView.setColFontSize(i, 8);
                mExcelView.setColAlignment(i, XLDrawingHorizontalAlignment.Left);
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Column order here must match the order in which uninvoicedTransactions writes cells,
            // and printUninvoicedTotals assumes Tax is column 10 and Amount column 11.
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Column 7 takes the section name as its heading, since it holds the product, expense
            // type or payment type name.
            mExcelView.setCellValue(mRow, mCol++, pString);

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");
            // Leaves the cursor at column 1 of the first data row.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes one sheet row per returned transaction, adds each tax and amount to the running
        /// totals, and reports whether any row was written. The IsCancelled value decides which
        /// invoice links exclude a transaction: with false, as every caller passes, a transaction
        /// linked only to cancelled invoice lines still appears.
        /// </summary>
        private async Task<bool> uninvoicedTransactions(System.DateTime pStartDate, System.DateTime pEndDate, string pSelectStr, string pWhereStr, string pJoinStr, string pOrderStr, bool pIsCancelledInv)
        {
            decimal taxAmount = 0;
            // Remembering the first row lets the method tell from the cursor alone whether the
            // query returned anything.
            int startRow = mRow;

            // Widens the end date to the last second of that day, e.g. 31 Mar 10:00 becomes 31 Mar
            // 23:59:59, so the whole end day is included by the <= test.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // The twelve selected columns, read by index below, are: effective date, capture date,
            // reservation id, arrival, departure, guest, the section column, comments, account
            // name, tax, amount and user name. Refunded, refunding and cancelled transactions are
            // left out.
            string selectStr = "SELECT " +
                " SdTransactions.DateEffective, " +
                " SdTransactions.DateCreated, " +
                " SdTransactions.ReservationID, " +

                " (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), " + 

                " (SELECT DateDepart " +
                "  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), " + 

                " (SELECT (" + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + ".Firstname   + ' ' + " + 
                BelraBex.GarletorCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " +
                BelraBex.GarletorCache.GetSharedTableName("SdContacts") + 
                " WITH (NOLOCK) WHERE " + 
                BelraBex.GarletorCache.GetSharedTableName("SdContacts") + 
                ".ContactID = (SELECT SdReservations.ContactID FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest," +

                pSelectStr + 
                " SdTransactions.Comments, " +

                " (SELECT  " + 
                BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + 
                BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + 
                " WITH (NOLOCK) WHERE " + 
                BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + 
                ".AccountID = SdTransactions.AccountID) AS AccountName, " +

                " (SdTransactions.Tax1), " +
                " SdTransactions.Amount, " +

                " (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) " +
                " AS UserName " +

                " FROM SdTransactions WITH (NOLOCK) " + 
                pJoinStr + 
                " WHERE SdTransactions.TransactionID NOT IN ( SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = " +
                DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelledInv) + " ) " +
                " AND (SdTransactions.Refund_TransactionID IS NULL AND SdTransactions.Refunded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.VenueID = @VenueID" + 
                " AND SdTransactions.Cancel_TransactionID IS NULL" +
                getDateString() + 
                pWhereStr + 
                pOrderStr;

            List<DBParam> dbParams = new List<DBParam>();
            // Start is cut to midnight, e.g. 1 Mar 08:30 becomes 1 Mar 00:00, so the start day is
            // included in full.
            dbParams.Add(new DBParam
            {
                Name = "@StartDate",
                DBType = DbType.DateTime,
                Value = pStartDate.Date,
            });
            dbParams.Add(new DBParam
            {
                Name = "@EndDate",
                DBType = DbType.DateTime,
                Value = pEndDate,
            });
            // Limits results to the venue currently active in the cache.
            dbParams.Add(new DBParam
            {
                Name = "@VenueID",
                DBType = DbType.Int32,
                Value = BelraBex.GarletorCache.ActiveVenue.VenueID,
            });
            var dataSet = await HelperClass.GetDataSet2(selectStr, dbParams);
            foreach (DataRow aRow in HelperClass.GetDataSetTable(dataSet).Rows)
            {
                // Each written cell advances mCol, so cells land in columns 1 to 12 in header
                // order.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(aRow[0]).ToString(""));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(aRow[1]).ToString(""));
                // A reservation id of 0 or less leaves the Folio cell empty.
                mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetId(aRow[2]) > 0 ? BelraBex.DBUtils.SQLObjectGetId(aRow[2]).ToString() : ""));
                // Arrival and departure come from subqueries against SdReservations; when the
                // value converts to SqlDateTime.MinValue the cell is skipped but mCol still moves
                // on, so later columns stay aligned.
                if ((SqlDateTime)BelraBex.DBUtils.SQLObjectGetDateTime(aRow[3]) != SqlDateTime.MinValue)
                {
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(aRow[3]).ToString(""));
                }
                else
                {
                    mCol++;
                }

                if ((SqlDateTime)BelraBex.DBUtils.SQLObjectGetDateTime(aRow[4]) != SqlDateTime.MinValue)
                {
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(aRow[4]).ToString(""));
                }
                else
                {
                    mCol++;
                }

                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[5]).Trim());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[6]).Trim());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[7]).Trim());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[8]).Trim());
                // Tax and amount are added to the section totals before being written, so the
                // totals row equals the sum of the rows shown.
                taxAmount = BelraBex.DBUtils.SQLObjectGetDecimal(aRow[9]);
                mTotalUnInvTax += taxAmount;
                mExcelView.setCellValue(mRow, mCol++, taxAmount);
                decimal lineAmount = BelraBex.DBUtils.SQLObjectGetDecimal(aRow[10]);
                mTotalUnInvAmount += lineAmount;
                mExcelView.setCellValue(mRow, mCol++, lineAmount);
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[11]).Trim());
                mRow++;
                mCol = 1;
            }
            // False only when no row was written.
            return ((mRow == startRow) ? false : true);
        }

        private string getDateString()
        {
            string retVal = " AND SdTransactions.DateEffective  >= @StartDate AND SdTransactions.DateEffective <= @EndDate ";
            return retVal;
        }

        /// <summary>
        /// Writes a bold "Totals" row, clears both running sums for the next section, and leaves
        /// one blank row after it.
        /// </summary>
        private void printUninvoicedTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            // Column 10 is Tax and column 11 is Amount, as set by printUninvoicedHeader.
            mCol = 10;
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);
            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;
            mCol = 1;
            mRow++;
        }
    }
}
