/*
 * Lists transactions on patron or employee accounts that are not linked to a non-cancelled
 * invoice, writes them to a spreadsheet and converts it into a ReportModel.
 * UninvoicedTransactionsAccountsReport stores the options and creates the sheet. It then calls
 * printUninvoicedTrans, which handles each selected kind (charges, expenses, payments) by writing
 * a header block, running one query through UninvoicedTransactions, and ending with a totals row
 * or "No Values Returned". mRow and mCol form a shared write cursor: each method leaves mRow on
 * the next free row and mCol at 1, so sections stack down the sheet in call order.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data;
using BelraBex;
using ClosedXML.Excel;
using TorteBex.ReportConverter;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class UninvoicedTransactionsAccounts
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based cursor into mExcelView; the header puts Tax in column 10 and Amount in column
        /// 11, which printUninvoicedTotals relies on.
        /// </summary>
        private int mCol, mRow;
        private DateTime mStartDate, mEndDate;
        private Boolean mCharges, mExpenses, mPayments;
        /// <summary>
        /// Running totals for the current section only: UninvoicedTransactions adds to them and
        /// printUninvoicedTotals writes and zeroes them before the next section starts.
        /// </summary>
        private decimal mTotalUnInvAmount, mTotalUnInvTax = 0;

        /// <summary>
        /// The dates and flags are stored in fields because printUninvoicedTrans and
        /// UninvoicedTransactions read them from there; with all three flags false no section is
        /// written.
        /// </summary>
        public async Task<ReportModel> UninvoicedTransactionsAccountsReport(DateTime pStartDate, DateTime pEndDate, Boolean pCharges, Boolean pExpenses, Boolean pPayments)
        {

            mStartDate = pStartDate;
            mEndDate = pEndDate;
            mCharges = pCharges;
            mExpenses = pExpenses;
            mPayments = pPayments;

            List<string> description = new List<string>();
            string header = "Uninvoiced Transactions";
            description.Add("This report generates a list of all uninvoiced Transactions that are linked to either patron or employee accounts");

            mExcelView = new ClosedXML("Uninvoiced Transactions");
            mCol = 1; mRow = 1;
            await printUninvoicedTrans();

            // The caller's dates, not the end-of-day value used in the query, go to the conversion
            // along with the title and description.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task printUninvoicedTrans()
        {
            string lSelectStr = "";
            string lWhereStr = "";
            string lJoinStr = "";
            string lOrderStr = "";
            string lOnlyItem = "";
            // Shared filter keeping only transactions whose account has one of the two type IDs;
            // because it tests a column of the outer-joined account table, rows with no matching
            // account are dropped.
            lWhereStr = " AND SdTransactions.AccountID IS NOT NULL "
                        + " AND ( "
                        + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + 2.ToString() //patron account
                        + " OR " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID =" + 7.ToString() //employee account
                        + " ) ";
            lJoinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID  = SdTransactions.AccountID "
                                + " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            lOrderStr = " ORDER BY " + SdlCache.GetSharedTableName("SdAccounts") + ".Name";

            // Each section adds its own item column, shown under the section's own heading, and a
            // NOT NULL test on its own ID. A transaction with more than one of ProductID,
            // ExpenseTypeID and PaymentTypeID set therefore appears in every matching section.
            if (mCharges)
            {
                lSelectStr = "(SELECT (SdlProducts.Name + ' - ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) AS Product, ";
                lOnlyItem = " AND SdTransactions.ProductID IS NOT NULL ";
                printUninvoicedHeader("Charges");

                // Passing false makes the query leave out transactions linked to any invoice entry
                // whose IsCancelled is false.
                if (await UninvoicedTransactions(mStartDate, mEndDate, lSelectStr, lWhereStr + lOnlyItem, lJoinStr, lOrderStr, false))
                {
                    printUninvoicedTotals();
                }
                else
                {
                    // With no rows, a placeholder goes in column 1 and one blank row follows; the
                    // totals were not touched, so nothing needs resetting.
                    mCol = 1; mExcelView.setCellValue(mRow, mCol++, "No Values Returned"); mRow++; mRow++;
                }
            }
            if (mExpenses)
            {
                lSelectStr = "(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";
                lOnlyItem = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";
                printUninvoicedHeader("Expenses");

                if (await UninvoicedTransactions(mStartDate, mEndDate, lSelectStr, lWhereStr + lOnlyItem, lJoinStr, lOrderStr, false))
                {
                    printUninvoicedTotals();
                }
                else
                { 
                    mCol = 1; mExcelView.setCellValue(mRow, mCol++, "No Values Returned"); mRow++; mRow++;
                }
            }

            if (mPayments)
            {
                lSelectStr = "(SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";
                lOnlyItem = " AND SdTransactions.PaymentTypeID IS NOT NULL ";
                printUninvoicedHeader("Payments");

                if (await UninvoicedTransactions(mStartDate, mEndDate, lSelectStr, lWhereStr + lOnlyItem, lJoinStr, lOrderStr, false))
                {
                    printUninvoicedTotals();
                }
                else
                { 
                    mCol = 1; mExcelView.setCellValue(mRow, mCol++, "No Values Returned"); mRow++; mRow++;
                }
            }
        }

        /// <summary>
        /// Writes a bold title row, then a bold column-header row, setting width, number format and
        /// alignment for each of the twelve columns; on return mRow points at the first data row.
        /// </summary>
        private void printUninvoicedHeader(string pString)
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pString);
            // Every column first gets size-8 font and left alignment; Tax and Amount are switched
            // to right alignment further down.
            for (int i = 1; i <= 12; i++)
            {
                mExcelView.setColFontSize(i, 8);
                mExcelView.setColAlignment(i, XLDrawingHorizontalAlignment.Left);
            }

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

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
            // The item column's heading reuses the section title, e.g. "Charges", matching the
            // extra column that section selects.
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

            mRow++;
            mCol = 1;
        }
        /// <summary>
        /// Runs the query and writes one sheet row per result from mRow down, adding tax and amount
        /// to the section totals. It returns true only when at least one row was written, found by
        /// comparing mRow with its value on entry.
        /// </summary>
        private async Task<Boolean> UninvoicedTransactions(DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, string pJoinStr, string pOrderStr, Boolean pIsCancelledInv)
        {
            int lRowStart = mRow;
            decimal lItemAmount = 0;
            // Moves the end to the last second of its day, e.g. a time of 15:20 becomes 23:59:59
            // on that date, so the inclusive <= test covers the whole end day.
            pEndDate = pEndDate.Date; pEndDate = pEndDate.AddDays(1); pEndDate = pEndDate.AddSeconds(-1);

            // Besides the date range and pWhereStr, the query drops transactions listed on an
            // invoice entry whose IsCancelled equals pIsCancelledInv, refund transactions,
            // refunded ones and those with a cancel link, and keeps only the active venue. Only
            // dates and venue are bound as parameters; the rest is assembled from the passed
            // strings.
            string lSqlQuery = "SELECT  SdTransactions.DateEffective, "
            + " SdTransactions.DateCreated, "
            + " SdTransactions.ReservationID, "
            + " (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), "
            + " (SELECT DateDepart  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), "
            + " (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname   + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT SdReservations.ContactID FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest,"
            + pSelectStr
            + " SdTransactions.Comments, "
            + " (SELECT  " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, "
            + " (SdTransactions.Tax1), SdTransactions.Amount, "
            + " (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName "
            + " FROM SdTransactions WITH (NOLOCK) "
            + pJoinStr
            + " WHERE SdTransactions.TransactionID NOT IN ( SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelledInv) + " ) "
            + " AND (SdTransactions.Refund_TransactionID IS NULL AND SdTransactions.Refunded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") "
            + " AND SdTransactions.VenueID = @VenueID AND SdTransactions.Cancel_TransactionID IS NULL" + getDateString()
            + pWhereStr + pOrderStr;

            List<DBParam> lParamList = new List<DBParam>();
            DBParam lDbParamT = new DBParam();
            // The start is cut to midnight of mStartDate, so the range runs from the start of the
            // first day to the adjusted end.
            lDbParamT.Name = "@StartDate"; lDbParamT.DBType = DbType.DateTime; lDbParamT.Value = mStartDate.Date; lParamList.Add(lDbParamT);
            lDbParamT = new DBParam(); lDbParamT.Name = "@EndDate"; lDbParamT.DBType = DbType.DateTime; lDbParamT.Value = pEndDate; lParamList.Add(lDbParamT);

            lDbParamT = new DBParam(); lDbParamT.Name = "@VenueID"; lDbParamT.DBType = DbType.Int32; lDbParamT.Value = SdlCache.ActiveVenue.VenueID; lParamList.Add(lDbParamT);

            try
            {
                DataTable lContactTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSqlQuery, lParamList));
                // Result columns are read by index: 0 effective, 1 created, 2 reservation ID, 3
                // arrival, 4 departure, 5 guest, 6 the section's item, 7 comments, 8 account name,
                // 9 tax, 10 amount, 11 user. pSelectStr must therefore add exactly one column,
                // with its trailing comma.
                foreach (DataRow lRow in lContactTable.Rows)
                {
                    // Dates are written as text in the default DateTime format, and the folio is
                    // the reservation ID when positive, otherwise an empty string.
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(lRow[0]).ToString(""))); mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(lRow[1]).ToString(""))); mExcelView.setCellValue(mRow, mCol++, ((DBUtils.SQLObjectGetId(lRow[2]) > 0) ? DBUtils.SQLObjectGetId(lRow[2]).ToString() : ""));
                    // A value equal to SqlDateTime.MinValue is treated as no reservation date; the
                    // cell is skipped, but mCol still advances so later values stay under their
                    // headings.
                    if (DBUtils.SQLObjectGetDateTime(lRow[3]) != System.Data.SqlTypes.SqlDateTime.MinValue)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(lRow[3]).ToString("")));
                    } 
                    else 
                    { 
                        mCol++;
                    }

                    if (DBUtils.SQLObjectGetDateTime(lRow[4]) != System.Data.SqlTypes.SqlDateTime.MinValue)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(lRow[4]).ToString("")));
                    } 
                    else 
                    { 
                        mCol++;
                    }

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lRow[5]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lRow[6]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lRow[7]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lRow[8]).Trim());
                    lItemAmount = DBUtils.SQLObjectGetDecimal(lRow[9]);
                    mTotalUnInvTax += lItemAmount;
                    mExcelView.setCellValue(mRow, mCol++, lItemAmount);
                    lItemAmount = DBUtils.SQLObjectGetDecimal(lRow[10]);
                    mTotalUnInvAmount += lItemAmount;
                    mExcelView.setCellValue(mRow, mCol++, lItemAmount);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lRow[11]).Trim());

                    mRow++;
                    mCol = 1;
                }
            }
            catch (Exception ae)
            {
                // Rethrows with the same message and the original as inner exception; rows already
                // written stay on the sheet and in the totals.
                throw new Exception(ae.Message, ae);
            }
            return lRowStart == mRow ? false : true;
        }

        private string getDateString()
        {
            return " AND SdTransactions.DateEffective  >= @StartDate AND SdTransactions.DateEffective <= @EndDate ";
        }

        /// <summary>
        /// Writes a bold "Totals" row with tax in column 10 and amount in column 11, under the Tax
        /// and Amount headings. It then zeroes both totals and leaves one blank row before the next
        /// section.
        /// </summary>
        private void printUninvoicedTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");

            mCol = 10;
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);
            mTotalUnInvAmount = mTotalUnInvTax = 0;

            mCol = 1;
            mRow++;
        }
    }
}
