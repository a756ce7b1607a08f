/*
 * Builds a spreadsheet of cancelled invoices for company accounts within a date range, with one
 * block per invoice. The public method sets up the sheet and its description text, awaits
 * getInvTransactions to fill it, then hands the sheet to the report converter. getInvTransactions
 * reads invoice line rows sorted by invoice number. When the invoice ID changes, it closes the
 * previous block with a total row and opens a new header. The mRow and mCol fields are the shared
 * write cursor that both methods move through the sheet.
 */
using System;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data;
using System.Threading.Tasks;
using DbType = System.Data.DbType;

namespace TorteBex.Companies
{
    public class CancelledCompanyInvoices
    {

        /// <summary>
        /// Values match the int pDateFilter passed in. Each one picks which invoice date column the
        /// range applies to, and Cancelled also adds a cancellation line under each invoice header.
        /// </summary>
        private enum DateFilter
        {
            Effective = 1,
            Created = 2,
            Cancelled = 3
        }
        /// <summary>
        /// Write cursor (1-based row and column) shared by both methods; mRow only ever moves
        /// forward.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        private ClosedXML mExcelView;

        public async Task<ReportModel> GetCancelledCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pDateFilter)
        {
            mExcelView = new ClosedXML("Detailed Cancelled Invoices: " + pStartDate.Date.ToString("dd/MM/yyyy") + " to " + pEndDate.Date.ToString("dd/MM/yyyy"));

            List<string> description = new List<string>();
            description.Add("This report list all details contained on all cancelled invoices issued to all companies between a selected date range.Invoices are listed in order of invoice number.");
            description.Add("The report may be produced by effective, cancelled or creation date.");
            description.Add("Effective date is the date the invoice becomes effective and is normally the same as the capture date (i.e. the date the invoice was created), but may be changed to reflect a more accurate date.");
            description.Add("Cancelled date is the date the invoice was cancelled on.");
            description.Add("The creation date may not be changed and is the date the invoice was created (captured).");
            description.Add("The report lists the items that were on each cancelled invoice as well as the amounts of each cancelled invoice.");

            // Column 1 holds the header, comment and Total labels; column 2 holds the amounts,
            // which getInvTransactions formats as currency.
            mExcelView.setColAlignment(1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(1, 35);
            mExcelView.setColWidth(2, 18);

            // Must finish before conversion, because the converter reads whatever the sheet holds
            // at that point.
            await getInvTransactions(pStartDate, pEndDate, pDateFilter);

            return ReportConverter.Converter.ConvertFromExcel(
                mExcelView,
                "Detailed Cancelled Invoices",
                new List<string>(),
                description,
                pStartDate,
                pEndDate, false);
        }

        private async Task getInvTransactions(DateTime pStartDate, DateTime pEndDate, int pDateFilter)
        {
            // totalAmount sums the line amounts of the current invoice and is reset after each
            // Total row; a prevInvID of 0 means no invoice has been started yet.
            decimal amount = 0;
            int id = 0;
            int prevInvID = 0;
            decimal totalAmount = 0;
            string mWhereStr = "";
            string sdAccountTable = GarletorCache.GetSharedTableName("SdAccounts");

            // At most one of these matches. The chosen clause is spliced into the SQL text, while
            // the dates themselves go in as parameters.
            if (pDateFilter == (int)DateFilter.Effective) mWhereStr = " SdInvoices.IssueDate >= @StartDate AND SdInvoices.IssueDate <= @EndDate ";
            if (pDateFilter == (int)DateFilter.Created) mWhereStr = " SdInvoices.DateCreated >= @StartDate AND SdInvoices.DateCreated <= @EndDate ";
            if (pDateFilter == (int)DateFilter.Cancelled) mWhereStr = " SdInvoices.CancelDate >= @StartDate AND SdInvoices.CancelDate <= @EndDate ";

            // The end bound runs to the last second of the end day, so an end date of 5 March
            // becomes 5 March 23:59:59 and that whole day is included. Rows are sorted by invoice
            // ID first, which the grouping below depends on. Patron and staff accounts and
            // invoices without an account are left out. Columns 0 to 8 are read by position below,
            // so the SELECT list order must not change.
            var reader = await HelperClass.GetDataSet2("SELECT SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated, (SELECT (SdUsers.Firstname + \' \' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdInvoices.UserID) AS UserName, SdInvoices.CancelDate, (SELECT (SdUsers.Firstname + \' \' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdInvoices.Cancel_UserID) AS CancelUserName, SdInvoices.CancelReason, SdTransactions.Comments, SxInvoiceTransaction.Amount FROM SdTransactions WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID LEFT OUTER JOIN " + sdAccountTable + " WITH (NOLOCK) ON " + sdAccountTable + ".AccountID = SdInvoices.AccountID WHERE SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(true) + " AND " + mWhereStr + " AND SdInvoices.AccountID IS NOT NULL AND " + sdAccountTable + ".AccountTypeID <> " + ((int) AccountTypeConsts.Patron) + " AND " + sdAccountTable + ".AccountTypeID <> " + ((int) AccountTypeConsts.Staff) + " ORDER BY SdInvoices.InvoiceID, SdTransactions.ProductID, SdTransactions.LevyID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID", new List<DBParam> { new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date }, new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) } });
            foreach (DataRow dataRow in HelperClass.GetDataSetTable(reader).Rows)
            {
                id = DBUtils.SQLObjectGetId(dataRow[0]);
                if (id != prevInvID)
                {
                    // Skipped for the first invoice, when there is no earlier block to total.
                    if (prevInvID != 0)
                    {
                        this.mCol = 1;
                        mExcelView.setRowFontBold(this.mRow);
                        mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total");
                        ++this.mCol;
                        mExcelView.setColAlignment(this.mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                        mExcelView.setColFormat(this.mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(this.mRow, this.mCol, (object)totalAmount);
                        ++this.mCol;
                        totalAmount = 0M;
                        ++this.mRow;
                        ++this.mRow;
                    }

                    this.mCol = 1;
                    mExcelView.setRowFontBold(this.mRow);
                    mExcelView.setRowFontSize(this.mRow, 9);
                    mExcelView.setCellValue(this.mRow, this.mCol, (object)("Invoice No. " + id.ToString()));
                    ++this.mRow;
                    // The comment line spans columns 1 to 3, so its longer text is not confined to
                    // the label column.
                    mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, 3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);
                    mExcelView.setCellValue(this.mRow, this.mCol, (object)(DBUtils.SQLObjectGetString(dataRow[1]).Trim() + " - Generated on : " + DBUtils.SQLObjectGetDateTime(dataRow[2]).ToString("dd/MM/yyyy") + " - By: " + DBUtils.SQLObjectGetString(dataRow[3]).Trim()));
                    this.mCol = 1;
                    ++this.mRow;
                    // Cancellation date, user and reason are shown only when the report is
                    // filtered by cancel date.
                    if (pDateFilter == (int)DateFilter.Cancelled)
                    {
                        this.mCol = 1;
                        mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, 3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);
                        mExcelView.setCellValue(this.mRow, this.mCol, (object)("Cancelled on : " + DBUtils.SQLObjectGetDateTime(dataRow[4]).ToString("dd/MM/yyyy") + " - By: " + DBUtils.SQLObjectGetString(dataRow[5]).Trim() + " - Reason: " + DBUtils.SQLObjectGetString(dataRow[6]).Trim()));
                        ++this.mRow;
                    }
                }

                // Every row, including the first of an invoice, writes one line: the transaction
                // comment in column 1 and the amount in column 2. It also adds the amount to the
                // invoice total.
                this.mCol = 1;
                mExcelView.setCellValue(this.mRow, this.mCol, (object)DBUtils.SQLObjectGetString(dataRow[7]).Trim());
                ++this.mCol;
                amount = DBUtils.SQLObjectGetDecimal(dataRow[8]);
                mExcelView.setColAlignment(this.mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(this.mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(this.mRow, this.mCol, (object)amount);
                ++this.mCol;
                totalAmount += DBUtils.SQLObjectGetDecimal(dataRow[8]);
                ++this.mRow;
                prevInvID = id;
            }

            // No rows came back, so the sheet keeps only its column formatting and gets no Total
            // row.
            if (prevInvID == 0) return;
            // The loop writes a total only when a new invoice starts, so the last invoice's total
            // is written here.
            this.mCol = 1;
            mExcelView.setRowFontBold(this.mRow);
            mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total");

            ++this.mCol;
            mExcelView.setColAlignment(this.mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(this.mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(this.mRow, this.mCol, (object)totalAmount);
            ++this.mCol;
            ++this.mRow;
            ++this.mRow;
        }
    }
}
