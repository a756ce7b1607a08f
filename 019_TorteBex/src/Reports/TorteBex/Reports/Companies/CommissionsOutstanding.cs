/*
 * Produces the Commissions Outstanding spreadsheet: unpaid, uninvoiced commission transactions for
 * the active venue. CommissionQuery.LoadCommissionRows owns the shared SQL, its fixed filters and
 * the error logging, and takes an extra WHERE fragment and parameters from the caller.
 * CommissionsOutstanding writes the header row, then one row per transaction while adding up tax
 * and amount in fields, then a Totals row, and finally converts the sheet. The header, detail and
 * totals methods share mRow and mCol as the write cursor, so they must run in that order.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DbType = System.Data.DbType;

namespace TorteBex.Companies
{
    /// <summary>
    /// Loads commission transaction rows as a DataTable whose column order is what the report code
    /// reads by index.
    /// </summary>
    internal static class CommissionQuery
    {
        internal static async Task<DataTable> LoadCommissionRows(
            string pWhereStr,
            List<DBParam> pParameters,
            string pReportName)
        {
            string sdAccountTable = GarletorCache.GetSharedTableName("SdAccounts");
            string sdContactTable = GarletorCache.GetSharedTableName("SdContacts");

            try
            {
                // Invoice number and issue date come from the first invoice linked to the
                // transaction through a non-cancelled link, and are null when there is none.
                // Because SdReservations is left joined, transactions without a reservation still
                // pass the Conf_ReservationID IS NULL test. Rows come out grouped by account, then
                // in capture order.
                string sqlStatement = "SELECT accounts.Name, (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + "), SdTransactions.ReservationID, (SELECT TOP 1 SdInvoices.IssueDate FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + "), SdTransactions.DateEffective, SdTransactions.DateCreated, SdReservations.DateArrival, SdReservations.DateDepart, (contacts.Firstname + ' ' + contacts.Lastname), SdTransactions.Tax1, SdTransactions.Amount, (users.Firstname + ' ' + users.Lastname) AS UserName, (SELECT T.ExpenseTypeID FROM SdTransactions T WITH (NOLOCK) WHERE T.Comm_TransactionID = SdTransactions.TransactionID AND T.Cancel_TransactionID IS NULL) AS ExpenseTypeID " + "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID = SdReservations.ReservationID LEFT OUTER JOIN " + sdAccountTable + " accounts WITH (NOLOCK) ON accounts.AccountID = SdTransactions.AccountID LEFT OUTER JOIN SdUsers users WITH (NOLOCK) ON users.UserID = SdTransactions.UserID LEFT OUTER JOIN " + sdContactTable + " contacts WITH (NOLOCK) ON contacts.ContactID = SdReservations.ContactID WHERE SdTransactions.VenueID = @VenueID AND SdReservations.Conf_ReservationID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL" + pWhereStr + " ORDER BY SdTransactions.AccountID, SdTransactions.DateCreated";

                List<DBParam> parameters = new List<DBParam>
                                           {
                                               new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = GarletorCache.ActiveVenue.VenueID }
                                           };

                if (pParameters != null)
                    parameters.AddRange(pParameters);

                return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStatement, parameters));
            }
            catch (System.Exception ex)
            {
                // Any failure is logged against the active venue and rethrown with the same
                // message, keeping the original exception as the inner one.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Reports, "Could not load " + pReportName, ex);
                throw new System.Exception("Could not load " + pReportName, ex);
            }
        }
    }

    public class CommissionsOutstanding
    {
        private ClosedXML mExcelView;
        private int mRow = 1;
        private int mCol = 1;
        /// <summary>
        /// Running totals for the Tax and Amount columns, filled by getCommDetails and cleared by
        /// printCommTotals.
        /// </summary>
        private decimal mTotalUnInvAmount;
        private decimal mTotalUnInvTax;

        public async Task<ReportModel> GetCommissionsOutstandingReport()
        {
            mExcelView = new ClosedXML("Commissions Outstanding");

            List<string> description = new List<string>();
            description.Add("This report displays a list of all the outstanding commission amounts that are payable to the companies who made bookings on the current date, the " + Methods.GetCurrentDate().Date.ToString("dd/MM/yyyy") + " and have/will invoice you for their commisions.");
            description.Add("This occurs when a company makes a booking (and is entitled to a commission) and the guest pays the account.");
            description.Add("Else, when one company makes the booking (and is entitled to the commission) and another company pays the account, this will also show on the report.");

            string mWhereStr;
            List<DBParam> mParameters;

            mCol = 1;
            // Keeps commission expense rows that are not income, not yet paid and not on any
            // active invoice. ISNULL maps a missing account to -1: Other 5 against Agent 5 is
            // excluded, and no account on either side is excluded too. Other null against Agent 5
            // (-1 versus 5) is kept.
            mWhereStr = " AND SdTransactions.IsIncome = " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ExpenseTypeID = " + ((int)ExpenseTypeConsts.Commissions).ToString() + " AND SdTransactions.CommissionPaid = " + DatabaseHandler.SQLBoolean(false) + " AND ISNULL(SdReservations.Other_AccountID, -1) <> ISNULL(SdReservations.Agent_AccountID, -1) AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")";
            mParameters = new List<DBParam>();

            // The header takes row 1, so details start at row 2; if none come back, the message
            // lands on row 2 in place of the totals.
            printCommHeader();
            if (await getCommDetails(mWhereStr, mParameters))
            {
                printCommTotals();
            }
            else
            {
                mExcelView.setCellValue(mRow, 1, "No Values Returned");
            }
            // The current date is passed as both the start and the end of the report period.
            return ReportConverter.Converter.ConvertFromExcel(
                mExcelView,
                "Commissions Outstanding",
                description,
                Methods.GetCurrentDate(),
                Methods.GetCurrentDate());
        }

        /// <summary>
        /// Writes one sheet row per returned transaction in header column order. It returns whether
        /// any row was written, judged by whether mRow moved.
        /// </summary>
        private async Task<bool> getCommDetails(string pWhereStr, List<DBParam> pParameters)
        {
            decimal mAmount;
            mAmount = 0;

            var rowCount = mRow;
            var tempDT = await CommissionQuery.LoadCommissionRows(pWhereStr, pParameters, "Commissions Outstanding");
            foreach (DataRow dRow in tempDT.Rows)
            {
                // A null company name or user prints as empty and a null guest name prints as
                // Guest; an invoice ID of 0 or less prints as empty.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dRow[0]) == null ? string.Empty : DBUtils.SQLObjectGetString(dRow[0]).Trim());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dRow[1]) <= 0 ? string.Empty : System.Convert.ToString(DBUtils.SQLObjectGetId(dRow[1])));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dRow[2]));
                // Dates equal to SqlDateTime.MinValue are treated as absent and left empty; other
                // dates are written as text from ToString.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dRow[3]) == SqlDateTime.MinValue.Value ? string.Empty : DBUtils.SQLObjectGetDateTime(dRow[3]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dRow[4]) == SqlDateTime.MinValue.Value ? string.Empty : DBUtils.SQLObjectGetDateTime(dRow[4]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dRow[5]) == SqlDateTime.MinValue.Value ? string.Empty : DBUtils.SQLObjectGetDateTime(dRow[5]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dRow[6]) == SqlDateTime.MinValue.Value ? string.Empty : DBUtils.SQLObjectGetDateTime(dRow[6]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dRow[7]) == SqlDateTime.MinValue.Value ? string.Empty : DBUtils.SQLObjectGetDateTime(dRow[7]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dRow[8]) == null ? "Guest" : DBUtils.SQLObjectGetString(dRow[8]).Trim());

                // Column 10 is Tax and column 11 is Amount, and each value is also added to its
                // running total for printCommTotals.
                mAmount = DBUtils.SQLObjectGetDecimal(dRow[9]);
                mTotalUnInvTax += mAmount;
                mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, mAmount);

                mAmount = DBUtils.SQLObjectGetDecimal(dRow[10]);
                mTotalUnInvAmount += mAmount;
                mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, mAmount);

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dRow[11]) == null ? string.Empty : DBUtils.SQLObjectGetString(dRow[11]).Trim());
                mRow++;
                mCol = 1;
            }

            // mRow only advances inside the loop, so an unchanged value means the query returned
            // nothing.
            if (rowCount == mRow)
                return false;
            return true;
        }

        private void printCommTotals()
        {
            mCol = 1;
            
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");

            // Columns 10 and 11 line up with the Tax and Amount headers.
            mCol = 10;
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
            // The post-increment here plus the later mRow++ leave one blank row after the totals.
            // The totals are then zeroed, so a later call starts again from nothing.
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);
            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;
            mCol = 1;
            mRow++;
        }

        /// <summary>
        /// Writes the bold header row and sets each column's width and format. The header order
        /// here must match the write order in getCommDetails.
        /// </summary>
        private void printCommHeader()
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);

            // Font size 8 and left alignment go on columns 1 to 11; Tax and Amount are switched to
            // right alignment further down.
            for (int count = 1; count <= 11; count++)
            {
                mExcelView.setColFontSize(count, 8);
                mExcelView.setColAlignment(count, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            }
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Inv. Number");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Inv. Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 17);
            // Tax and Amount get right alignment and the sheet's currency format.
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mRow++;
            mCol = 1;
        }
    }
}
