/*
 * Builds the "Detailed Cancelled Invoices" spreadsheet: one block per invoice on a patron or staff
 * account, listing each linked transaction's comment and amount. DetailedCancelledInvoicesReport
 * stores the date range and the choice of date field, and it always asks for cancelled invoices.
 * getDetailedAccountInvoices adds the account join and the account-type filter. getInvTransactions
 * runs the query and writes the rows, detecting invoice boundaries by comparing each row's invoice
 * ID with the previous one. Row and column cursors are shared fields, advanced as each line is
 * written.
 */
using Infrastructure.Common;
using Enums = Infrastructure.Common.Enums;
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
    public class DetailedCancelledInvoices
    {
        ClosedXML mExcelView;
        int mCol;
        int mRow;
        DateTime mStartDate;
        DateTime mEndDate;
        /// <summary>
        /// The three flags pick the date column to filter on; the first set one wins, in the order
        /// effective, created, cancelled.
        /// </summary>
        bool mEffective;
        bool mCreated;
        bool mCancelled;
		
		/// <summary>
		/// Fields are set before any query is built because getInvTransactions reads the flags and
		/// range from them.
		/// </summary>
		public async Task<ReportModel> DetailedCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated, bool pCancelled)
        {
            mCancelled = pCancelled;
            mEffective = pEffective;
            mCreated = pCreated;
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            List<string> description = new List<string>();
            string header = "Detailed Cancelled Invoices";
            description.Add("This report generates a detailed list of all cancelled invoices created where either the effective date, the cancelled date or the created date falls in between the user specified time period, for all patron and employee accounts only.");

            mExcelView = new ClosedXML("Detailed Cancelled Invoices");

            this.mCol = 1;
            this.mRow = 1;

            await getDetailedAccountInvoices(true);

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
        /// <summary>
        /// Joins accounts and account types. The WHERE text then requires the account type to be
        /// Staff or Patron, so invoices without such an account drop out even though the joins are
        /// outer.
        /// </summary>
        private async Task getDetailedAccountInvoices(bool pIsCancelled)
        {
            string whereStr = "";
            string joinStr = "";

            joinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
                " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";

           
            whereStr = " AND SdInvoices.AccountID IS NOT NULL " +
                " AND ( " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + ((int)Enums.AccountTypeConsts.Staff).ToString() + " OR " + 
                SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID    = " + ((int)Enums.AccountTypeConsts.Patron).ToString() + " ) ";


           
            await getInvTransactions(mStartDate, mEndDate, whereStr, joinStr, pIsCancelled);
        }
        /// <summary>
        /// Expects rows sorted by InvoiceID so that each invoice's transactions arrive together.
        /// Each change of ID closes the previous block with a total and opens a new one. prevInvID
        /// starts at 0, meaning no block is open yet.
        /// </summary>
        private async Task getInvTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled)
        {
            decimal amount = 0;
            int InvID = 0;
            int prevInvID = 0;
            decimal totalAmount = 0;
            string invoiceDateStr = "";

            // Column 1 holds the long text lines and column 2 the amounts.
            mExcelView.setColWidth(1, 60);
            mExcelView.setColWidth(2, 20);

            if (mEffective)
            {
                invoiceDateStr = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            }
            else if (mCreated)
            {
                invoiceDateStr = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            }
            else if (mCancelled)
            {
                // A filter on IssueDate counts as "effective" and one on DateCreated as "created";
                // each bound is inclusive.
                invoiceDateStr = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";
            }
            try
            {
                // Rows are read by index: 0 InvoiceID, 1 invoice Comments, 2 DateCreated, 3
                // creator name, 4 CancelDate, 5 canceller name, 6 CancelReason, 7 transaction
                // Comments, 8 linked Amount. Link rows are filtered on their own IsCancelled flag
                // only when pIsCancelled is false.
                string queryStr = "SELECT SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated, " +
                                " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, " +
                                " SdInvoices.CancelDate, " +
                                " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName, " +
                                " SdInvoices.CancelReason, " +
                                " SdTransactions.Comments, SxInvoiceTransaction.Amount " +
                                " FROM SdTransactions WITH (NOLOCK) " +
                                " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                                " INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                                pJoinStr + 
                                " WHERE SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(pIsCancelled) + " AND " +
                                invoiceDateStr + pWhereStr +
                                (!pIsCancelled ? " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) : "") +
                                " ORDER BY SdInvoices.InvoiceID," + 
                                "SdTransactions.ProductID,SdTransactions.LevyID, SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

                List<DBParam> pParams = new List<DBParam>();
                DBParam pStartDateParam = new DBParam();
                pStartDateParam.Name = "@StartDate";
                pStartDateParam.DBType = DbType.DateTime;
                pStartDateParam.Value = pStartDate.Date;
                pParams.Add(pStartDateParam);
                DBParam pEndDateParam = new DBParam();
                pEndDateParam.Name = "@EndDate";
                pEndDateParam.DBType = DbType.DateTime;
                // Extends the end bound to 23:59:59 of the end day so that whole day is included.
                pEndDateParam.Value = (pEndDate.Date.AddDays(1)).AddSeconds(-1);
                pParams.Add(pEndDateParam);
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(queryStr, pParams));
                foreach (DataRow item in dt.Rows)
                {
                    InvID = item[0].SQLObjectGetId();

                    if (InvID != prevInvID)
                    {
                        // Closes the previous invoice's block: a bold Total row in currency
                        // format, then one blank row.
                        if (prevInvID != 0)
                        {
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol, "Total");
                            mCol += 1;
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, totalAmount);
                            mCol += 1;
                            totalAmount = 0;
                            mRow += 1;
                            mRow += 1;
                        }
                        // Opens a new block with a bold "Invoice No." line, then a line with the
                        // invoice comment, creation date and creator.
                        mCol = 1;                      
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFontSize(mRow, 9);
                        mExcelView.setCellValue(mRow, mCol, "Invoice No. " + InvID);
                        mRow += 1;
                        mExcelView.setCellValue(mRow, mCol, item[1].SQLObjectGetString().Trim() + " - Generated on : " + item[2].SQLObjectGetDateTime().ToString("dd/MM/yyyy") + " - By: " + item[3].SQLObjectGetString().Trim());
                        mCol = 1;
                        mRow += 1;

                        // The cancellation line appears only when the report is filtered by cancel
                        // date.
                        if (mCancelled)
                        {
                            mCol = 1;
                            mExcelView.setCellValue(mRow, mCol, "Cancelled on : " + item[4].SQLObjectGetDateTime().ToString("dd/MM/yyyy") + " - By: " + item[5].SQLObjectGetString().Trim() + " - Reason: " + item[6].SQLObjectGetString().Trim());
                            mRow += 1;
                        }
                    }
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, item[7].SQLObjectGetString().Trim());
                    mCol += 1;
                    amount = item[8].SQLObjectGetDecimal();
                    
                    mExcelView.setCellValue(mRow, mCol, amount);
                    mCol += 1;
                    // Each transaction line adds its amount to the running total, which is reset
                    // when a block closes.
                    totalAmount = totalAmount + item[8].SQLObjectGetDecimal();
                    mRow += 1;

                    prevInvID = InvID;
                }

                // The loop only closes a block when a new invoice starts, so the last invoice's
                // Total is written here; with no rows prevInvID stays 0 and nothing is added.
                if (prevInvID != 0)
                {
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Total");
                    mCol += 1;

                    mExcelView.setCellValue(mRow, mCol, totalAmount);
                    mCol += 1;
                    mRow += 1;
                    mRow += 1;
                    
                }
            }
            catch (Exception ex)
            {
                // Rewraps the error with the same message; no log entry is written here.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
