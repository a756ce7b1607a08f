/*
 * Builds a spreadsheet of invoices on patron and staff accounts whose issue date or creation date
 * falls in a range. It lists them invoice by invoice, with one line per linked transaction and a
 * total for each invoice. The public method stores the flags and dates, creates the Excel view and
 * resets the cursor. getInvTransactions then queries and writes everything before the view is
 * converted to a ReportModel. Grouping depends on the query being ordered by InvoiceID: a change
 * in ID closes the previous invoice with its total and opens a new heading.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class DetailedActiveInvoices
    {
        /// <summary>
        /// Each call overwrites these fields and starts the cursor at row 1, column 1;
        /// getInvTransactions reads them.
        /// </summary>
        ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;
        private bool mEffective;
        private bool mCreated;

        public async Task<ReportModel> DetailedActiveInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            mEffective = pEffective;
            mCreated = pCreated;
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            var description = new List<string>();
            var header = "Detailed Active Invoices";

            description.Add("This report generates a detailed list of all invoices created where either the effective date or the created date falls in between the user specified time period, for all patron and employee accounts only.");
       
            // Create view variables
            mExcelView = new ClosedXML("Detailed Active Invoices");

            // Init range
            mCol = 1;
            mRow = 1;

            // Get Detailed Invoices
            await getInvTransactions(mStartDate, mEndDate);

            // Convert to report model
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task getInvTransactions(DateTime pStartDate, DateTime pEndDate)
        {
            // previousInvNum starts at 0 to mark that no invoice is open yet, so no total is
            // printed before the first heading.
            decimal amount = 0;
            int invNum = 0;
            int previousInvNum = 0;
            decimal totalAmount = 0;
            String whereInvDate = "";

            string accounts = SdlCache.GetSharedTableName("SdAccounts");

            // When both flags are true the issue date test wins, because the created-date branch
            // is only reached when mEffective is false.
            if (mEffective)
            {
                whereInvDate = " SdInvoices.IssueDate >= @StartDate AND SdInvoices.IssueDate <= @EndDate ";
            }
            else if (mCreated)
            {
                whereInvDate = " SdInvoices.DateCreated >= @StartDate AND SdInvoices.DateCreated <= @EndDate ";
            }

            // Selects invoice-transaction links where neither the invoice nor the link is
            // cancelled, the account is patron or staff, and the chosen date is in range. Results
            // are read by position: 0 InvoiceID, 1 invoice comments, 2 created date, 3 user name,
            // 4 transaction comments, 5 linked amount.
            try
            {
                // Get Invoices
                string query = "SELECT SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated, " +
                    "(users.Firstname + ' ' + users.LastName) AS UserName, " +
                    "SdTransactions.Comments, SxInvoiceTransaction.Amount " +
                    "FROM SdTransactions WITH (NOLOCK) " +
                    "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) " +
                    "ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "INNER JOIN SdInvoices WITH (NOLOCK) " +
                    "ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID " +
                    "INNER JOIN " + accounts + " WITH (NOLOCK) ON " + accounts + ".AccountID = SdInvoices.AccountID " +
                    "LEFT JOIN SdUsers users WITH (NOLOCK) ON users.UserID = SdInvoices.UserID " +
                    "WHERE SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND " + whereInvDate + " AND " + accounts + ".AccountTypeID IN (" + (int)Infrastructure.Common.Enums.AccountTypeConsts.Patron + ", " +
                          (int)Infrastructure.Common.Enums.AccountTypeConsts.Staff + ") " +
                                @" AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                                @" ORDER BY SdInvoices.InvoiceID, SdTransactions.ProductID, SdTransactions.LevyID, " +
                                @"SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID";

                // Start is midnight of the start day and end is the last second of the end day, so
                // the whole end day counts.
                var parameters = new List<DBParam>
                { 
                    new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                    new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1)}
                };

                var dsNames = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, parameters));

                // Column 1 holds the headings and transaction text, column 2 the amounts.
                mExcelView.setColWidth(mCol++, 80);
                mExcelView.setColWidth(mCol++, 16);

                // Go through invoices and print
                foreach (DataRow r in dsNames.Rows)
                {
                    //check if invoices still the same else start a new one
                    invNum = DBUtils.SQLObjectGetId(r[0]);

                    // For example, rows for invoice 5 (10, 20) and then invoice 7 (4) give: row 1
                    // Invoice No. 5, row 2 comment line, rows 3 and 4 the amounts, row 5 Total 30,
                    // row 6 blank, row 7 Invoice No. 7, row 8 comment, row 9 amount 4, row 10
                    // Total 4, row 11 blank.
                    if (invNum != previousInvNum)
                    {
                        if (previousInvNum != 0)
                        {
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol, "Total");
                            mCol++;
                            // Column 2 gets right alignment and currency format here, at the first
                            // change of invoice.
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, totalAmount);
                            mCol++;
                            totalAmount = 0;
                            mRow++;
                            mRow++;
                        }

                        //First invoice print details
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFontSize(mRow, 9);
                        mExcelView.setCellValue(mRow, mCol, "Invoice No. " + invNum.ToString());
                        mRow++;
                        // The invoice comment, its creation date as dd/MM/yyyy and the user's name
                        // go on the line under the heading.
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(r[1]).Trim() + " - Generated on : " + DBUtils.SQLObjectGetDateTime(r[2]).ToString("dd/MM/yyyy") + " - By: " + DBUtils.SQLObjectGetString(r[3]).Trim());
                        mCol = 1;
                        mRow++;
                    }

                    //print transaction
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(r[4]).Trim());
                    mCol++;

                    amount = DBUtils.SQLObjectGetDecimal(r[5]);
                    mExcelView.setCellValue(mRow, mCol, amount);
                    mCol++;
                    // Running total for the open invoice; it is reset to 0 when that invoice's
                    // Total row is written.
                    totalAmount += DBUtils.SQLObjectGetDecimal(r[5]);
                    mRow++;

                    previousInvNum = invNum;
                }

                //end of all invoices if total amount from above bigger than 0
                if (previousInvNum != 0)
                {
                    // Closes the last invoice, which has no following change of ID to trigger its
                    // total; skipped when the query returned no rows.
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Total");
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, totalAmount);
                    mCol++;
                    mRow++;
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original as the inner exception;
                // nothing is logged here.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
