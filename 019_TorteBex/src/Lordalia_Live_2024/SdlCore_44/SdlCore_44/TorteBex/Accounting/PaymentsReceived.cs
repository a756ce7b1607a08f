/*
 * Builds a "Payments Received" spreadsheet report of payments on patron and staff accounts whose
 * bank date falls in a chosen range. PaymentsReceivedReport stores the range and resets the row
 * and column cursors. It then runs getAccountPayments, which loads the matching transactions
 * grouped by payment type and prints one section per type through printPaymentTypeDetails. That
 * method returns each section's total so a grand total can be written last. The sheet object and
 * the row cursor are shared fields, so each section is written below the previous one in call
 * order.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Logging;
using Infrastructure.Common.Structs;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class PaymentsReceived
    {
        /// <summary>
        /// Sheet being filled; a fresh one is created on every PaymentsReceivedReport call, so the
        /// instance keeps no rows from an earlier run.
        /// </summary>
        ClosedXML mExcelView;
        int mCol;
        /// <summary>
        /// Next free row, shared by all writers; every print step leaves it pointing at the first
        /// empty row after what it wrote.
        /// </summary>
        int mRow;
        DateTime mStartDate;
        DateTime mEndDate;

		/// <summary>
		/// Entry point: the range is kept in fields because getAccountPayments takes no parameters,
		/// and the cursors are reset before any row is written.
		/// </summary>
		public async Task<ReportModel> PaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;
			
			List<string> description = new List<string>();
            string header = "Payments Received";
            description.Add("This report generates a list of all payments received on either patron or employee acounts during the user specified time period.");
            description.Add("This report generates according to Bank Date");

            mExcelView = new ClosedXML("Payments Received");

            this.mCol = 1;
            this.mRow = 1;

            // All sheet content is written here before the conversion below reads the sheet.
            await getAccountPayments();

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Prints the sections in the order of SdlCache.PaymentTypes, not in query order. Types
        /// flagged ShowAsRefund and types with no rows in the range get no section. Rows whose
        /// PaymentTypeID is not in the cache are loaded but never printed and never counted.
        /// </summary>
        private async Task getAccountPayments()
        {
			decimal grandTotalAmount = 0;
            // Without cached payment types nothing can be grouped for printing, so the sheet stays
            // empty.
            if (SdlCache.PaymentTypes == null)
            {
                return;
            }
            Dictionary<int, List<DataRow>> paymentsByType = await loadAccountPayments(mStartDate, mEndDate);
            foreach (SdlPaymentTypeModel paymentTypeInfo in SdlCache.PaymentTypes)
            {
                List<DataRow> rows;
                if (!paymentTypeInfo.ShowAsRefund && paymentsByType.TryGetValue(paymentTypeInfo.PaymentTypeID, out rows))
                {
                    grandTotalAmount += printPaymentTypeDetails(rows, paymentTypeInfo.Name);
                }
            }
            
            // The grand total row is written only when the sum is non-zero, so a range whose
            // payments cancel out to 0.00 shows sections but no grand total.
            if (grandTotalAmount != 0.00M)
            {
                mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Grand Total");                
                // Column 7 is the Amount column set up by printPaymentTypeDetails (Folio 1,
                // Effective 2, Captured 3, Bank Date 4, Company 5, Comment 6, Amount 7, User 8).
                // The two increments leave one blank row after the total.
                mExcelView.setCellValue(mRow++, 7, grandTotalAmount);
                mRow++;
            }
        }
        /// <summary>
        /// Runs one query for the active venue and buckets the rows by PaymentTypeID. Each list
        /// keeps the query's order by account name. Any failure is logged and rethrown wrapped, so
        /// the report call fails rather than returning a partial sheet.
        /// </summary>
        private async Task<Dictionary<int, List<DataRow>>> loadAccountPayments(DateTime pStartDate, DateTime pEndDate)
        {
            Dictionary<int, List<DataRow>> paymentsByType = new Dictionary<int, List<DataRow>>();
            var sdAccountsTable = SdlCache.GetSharedTableName("SdAccounts");
            try
            {
                // Cancelled transactions and rows without a payment type are excluded, and only
                // Patron and Staff account types are included. Column order matters because rows
                // are read by index: 0 ReservationID, 1 DateEffective, 2 DateCreated, 3 BankDate,
                // 4 AccountName, 5 Comments, 6 Amount, 7 UserName, 8 PaymentTypeID.
                string queryStr = "SELECT " +
                    " SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.BankDate, " +
                    sdAccountsTable + ".Name AS AccountName, SdTransactions.Comments, SdTransactions.Amount, " +
                    " (SdUsers.Lastname + ' ' + SdUsers.Firstname) AS UserName, SdTransactions.PaymentTypeID" +
                    " FROM SdTransactions WITH (NOLOCK)" +
                    " INNER JOIN " + sdAccountsTable + " WITH (NOLOCK) ON " + sdAccountsTable + ".AccountID = SdTransactions.AccountID" +
                    " LEFT OUTER JOIN SdUsers WITH (NOLOCK) ON SdUsers.UserID = SdTransactions.UserID" +
                    " WHERE SdTransactions.BankDate >= @StartDate" +
                    " AND SdTransactions.BankDate <= @EndDate" +
                    " AND SdTransactions.Cancel_TransactionID IS NULL" +
                    " AND SdTransactions.VenueID = @VenueID" +
                    " AND SdTransactions.PaymentTypeID IS NOT NULL" +
                    " AND " + sdAccountsTable + ".AccountTypeID IN (" + ((int)AccountTypeConsts.Patron).ToString() + ", " + ((int)AccountTypeConsts.Staff).ToString() + ")" +
                    " ORDER BY " + sdAccountsTable + ".Name";

                List<DBParam> pParams = new List<DBParam>()
                {
                    new DBParam()
                    {
                        Name = "@StartDate",
                        DBType = DbType.DateTime,
                        Value = pStartDate.Date
                    },

                    new DBParam()
                    {
                        Name = "@EndDate",
                        DBType = DbType.DateTime,
                        Value = (pEndDate.Date.AddDays(1)).AddSeconds(-1)
                    },

                    new DBParam()
                    {
                        Name = "@VenueID",
                        DBType = DbType.Int32,
                        Value = SdlCache.ActiveVenue.VenueID
                    }
                };

                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(queryStr, pParams));
                foreach (DataRow reader in dt.Rows)
                {
                    // Index 8 is PaymentTypeID in the select list; the first row of each type
                    // creates its list.
                    int paymentTypeId = reader[8].SQLObjectGetId();
                    List<DataRow> rows;
                    if (!paymentsByType.TryGetValue(paymentTypeId, out rows))
                    {
                        rows = new List<DataRow>();
                        paymentsByType.Add(paymentTypeId, rows);
                    }
                    rows.Add(reader);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Payment_Reports, "Could not load account payments", ex);
                throw new Exception("Could not load account payments", ex);
            }
            return paymentsByType;
        }
        /// <summary>
        /// Writes one section: a bold title row, a column header row, one row per payment, then a
        /// bold "Total" row followed by one blank row. It returns the sum of the Amount values.
        /// Column formats and widths are set on whole columns, so every section reapplies the same
        /// layout.
        /// </summary>
        private decimal printPaymentTypeDetails(List<DataRow> pRows, string pPaymentName)
        {
            decimal amount = 0;
            decimal total = 0;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setColFontSize(mCol, 12);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow++, mCol, pPaymentName);

            // The header row is registered with the sheet's column-header range.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColFontSize(mCol, 12);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Captured");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Comment");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow++, mCol++, "User");
            foreach (var item in pRows)
            {
                mCol = 1;
                // The Folio cell is filled only for a positive ReservationID; otherwise the column
                // is skipped so the later cells stay aligned.
                if (item[0].SQLObjectGetId() > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, item[0].SQLObjectGetId());
                }
                else
                {
                    mCol++;
                }
                // Effective and Bank Date are written as text from ToString(), while Captured is
                // written as a DateTime value.
                mExcelView.setCellValue(mRow, mCol++, item[1].SQLObjectGetDateTime().ToString());
                mExcelView.setCellValue(mRow, mCol++, item[2].SQLObjectGetDateTime());
                mExcelView.setCellValue(mRow, mCol++, item[3].SQLObjectGetDateTime().ToString());
                // An empty account name is shown as "Guest"; other names are trimmed.
                mExcelView.setCellValue(mRow, mCol++, item[4].SQLObjectGetString() == "" ? "Guest" : item[4].SQLObjectGetString().Trim());
                mExcelView.setCellValue(mRow, mCol++, item[5].SQLObjectGetString().Trim());
                amount = item[6].SQLObjectGetDecimal();
                total = total + amount;
                mExcelView.setCellValue(mRow, mCol++, amount);
                mExcelView.setCellValue(mRow++, mCol++, item[7].SQLObjectGetString().Trim());
            }
            mExcelView.setRowFontBold(mRow);            
            mExcelView.setCellValue(mRow, 1, "Total");

            // The section total goes in column 7, under Amount; the extra increment after it
            // produces the blank separator row.
            mExcelView.setCellValue(mRow++, 7, total);
            mRow += 1;
            return total;
        }
    }
}
