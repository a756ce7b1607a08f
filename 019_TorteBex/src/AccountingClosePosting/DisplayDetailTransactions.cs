/*
 * Builds the close-and-post detail report for one accounting export as a spreadsheet, then wraps
 * it in a ReportModel through FromExcelReport. DisplayDetailTransactionsReport fetches each
 * category from SdlAccountingExports in turn: tax invoices, retained credits, payments, expense
 * allocations, credit notes and supplier invoices. It writes one block per section: a bold title
 * row, a bold header row, data rows and a bold Total row. The shared cursor fields mRow and mCol
 * carry the write position from block to block, and getPayments takes them by ref so its rows
 * continue where the caller stopped. Every row passes through mayShow first, and every block total
 * except the supplier one goes into a running grand total that, added to the opening balance,
 * gives the closing balance at the bottom.
 */
using Infrastructure.Common.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using System.Data;
using System.Threading.Tasks;
using BelraBex;
using Newtonsoft.Json;
using TorteBex.ReportConverter;

namespace TorteBex.Accounting_Close_and_Post
{
    /// <summary>
    /// Holds the spreadsheet being built and its row and column cursor while one report is
    /// produced. Both are reassigned at the start of every DisplayDetailTransactionsReport call, so
    /// one instance serves one report at a time.
    /// </summary>
    public class DisplayDetailTransactions
    {
        /// <summary>
        /// Spreadsheet wrapper the report writes into; a new one replaces it at the start of every
        /// report call, so rows from an earlier report never carry over.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// One-based column cursor. After a data or header row it rests on the last column written,
        /// and each Total row relies on that by stepping back one column for its label.
        /// </summary>
        private int mCol;
        /// <summary>
        /// One-based row cursor, advanced for each title, header, data and total row; extra
        /// increments leave blank rows between blocks.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Chooses how addDebtor groups payment debtors: All folds every reservation-only debtor
        /// into one Guest Control entry, while Guests keeps one entry per reservation and drops
        /// account debtors.
        /// </summary>
        private enum debtorType { All, Guests };

        /// <summary>
        /// pGuestOnly narrows every block to rows mayShow accepts for guests, pCloseDate splits
        /// deposit from other payments and ends the period text, and pOpenBal plus the accumulated
        /// grand total gives the closing balance. Sections must be written in this order because
        /// each one starts at the row the previous one left in mRow.
        /// </summary>
        public async Task<ReportModel> DisplayDetailTransactionsReport(int pExportId, bool pGuestOnly, DateTime pCloseDate, decimal pOpenBal)
        {
            List<string> description = new List<string>();
            string header = "Accounting Exports Report";

            description.Add("This report shows all the data that was exported to your accounting system for the selected period that was closed off");

            // Previous close date for this export and the close-and-post type; DateTime.MinValue
            // is treated below as no previous close.
            DateTime prevCloseDate = await SdlAccountingExports.GetClosedAccountingDate(pExportId, (int)Infrastructure.Common.Enums.ReportAccountingType.CloseAndPost, true);

            // Export ID 1, or no previous close, gives an open-ended period up to pCloseDate.
            // Otherwise the period starts one second after the previous close, so the previous
            // close moment itself belongs to the earlier period.
            if (pExportId == 1 || prevCloseDate == DateTime.MinValue)
            {
                description.Add("Period Closed Off :  Up until " + pCloseDate.ToString());
            }
            else
            {
                description.Add("Period Closed Off : " + prevCloseDate.AddSeconds(1).ToString() + " to " + pCloseDate.ToString());
            }

            excelView = new ClosedXML("Deposits On Hand");

            // The cursor starts at the top-left cell, where the Export ID line goes.
            mCol = 1;
            mRow = 1;

            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, "Export ID : " + pExportId.ToString());
            // Two increments leave one blank row under the Export ID line before the Invoiced
            // Sales title.
            mRow++; mRow++;

            // Running total of the Amount (Incl.) column for one block; it is reset to 0 before
            // each later block.
            decimal grandTotal = 0;

            excelView.setRowFontBold(mRow);
            // The post-increment writes the title on the current row and moves the cursor to the
            // header row.
            excelView.setCellValue(mRow++, mCol, "Invoiced Sales");
            excelView.setRowFontBold(mRow);
            // Width, font size, format and alignment are set here once for all twelve columns.
            // Later blocks write into the same columns and only reapply the date format to columns
            // one and two, so they inherit the rest.
            excelView.setColWidth(mCol, 10); excelView.setColFontSize(mCol, 8); excelView.setColFormat(mCol, "dd/MM/yyyy"); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(mRow, mCol++, "Created Date");
            excelView.setColWidth(mCol, 10); excelView.setColFontSize(mCol, 8); excelView.setColFormat(mCol, "dd/MM/yyyy"); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(mRow, mCol++, "Effective Date");
            excelView.setColWidth(mCol, 10); excelView.setColFontSize(mCol, 8); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(mRow, mCol++, "Invoice Nr");
            excelView.setColWidth(mCol, 11); excelView.setColFontSize(mCol, 8); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(mRow, mCol++, "Folio Nr");
            excelView.setColWidth(mCol, 24); excelView.setColFontSize(mCol, 8); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(mRow, mCol++, "Debtor");
            excelView.setColWidth(mCol, 20); excelView.setColFontSize(mCol, 8); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(mRow, mCol++, "GL Code");
            excelView.setColWidth(mCol, 26); excelView.setColFontSize(mCol, 8); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(mRow, mCol++, "GL Description");
            excelView.setColWidth(mCol, 26); excelView.setColFontSize(mCol, 8); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(mRow, mCol++, "Comments");
            excelView.setColWidth(mCol, 11); excelView.setColFontSize(mCol, 8); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            excelView.setCellValue(mRow, mCol++, "Quantity");
            excelView.setColWidth(mCol, 15); excelView.setColFontSize(mCol, 8); excelView.setColFormat(mCol, "0.00"); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(mRow, mCol++, "Tax");
            excelView.setColWidth(mCol, 15); excelView.setColFontSize(mCol, 8); excelView.setColFormat(mCol, excelView.getCurrencyFormat()); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
            excelView.setColWidth(mCol, 15); excelView.setColFontSize(mCol, 8); excelView.setColFormat(mCol, excelView.getCurrencyFormat()); excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The last header is written without advancing, leaving mCol on column twelve for the
            // Total row's step back when no data row follows.
            excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

            List<string> invoiceList = new List<string>();
            List<JObject> invoices = new List<JObject>();
            (bool hasRecords, List<JObject> objList, string HTMLString) invoiceItem = await BelraBex.SdlAccountingExports.TaxInvoices(false,
                                                                              true,
                                                                              pExportId,
                                                                              pExportId,
                                                                              -1,
                                                                              false,
                                                                              false);
            // Only objList is read from the returned tuple; hasRecords and HTMLString are not
            // used.
            invoices = invoiceItem.objList;
            invoiceList.AddRange(invoiceList.Select(obj => obj.ToString()));

            // Fixed at true here, so every ternary on pReportType below takes its first branch.
            // That puts created and effective dates in columns one and two and line comments in
            // column eight.
            bool pReportType = true;

            // Each invoice expands to one spreadsheet row per entry in its Lines array; an invoice
            // with no lines writes nothing.
            foreach (JObject jInvoice in invoices)
            {
                int pResID = 0;
                
                // An invoice rejected by mayShow adds neither rows nor anything to the total.
                if (!mayShow(jInvoice, pGuestOnly)) continue;

                // ResID is shown as the Folio Nr only when it is positive; zero or less leaves
                // that cell empty.
                pResID = Convert.ToInt32(jInvoice["ResID"]);

                foreach (JToken jLine in jInvoice["Lines"])
                {
                    // Column resets to 1 and the row advances for every line, so the first line
                    // lands directly under the header row.
                    mCol = 1;
                    mRow++;
                    // A line without a Created value falls back to the invoice DueDate in column
                    // one and skips column two, leaving Effective Date blank.
                    if (jLine["Created"] == null)
                    {
                        excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jInvoice["DueDate"]).ToString("dd/MM/yyyy"));
                        if (pReportType) mCol++;
                    }
                    else
                    {
                        // Dates are written as dd/MM/yyyy strings rather than date values.
                        excelView.setCellValue(mRow, mCol++, (!pReportType ? Convert.ToDateTime(jInvoice["DueDate"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(jLine["Created"]).ToString("dd/MM/yyyy")));
                        if (pReportType) excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jLine["Effective"]).ToString("dd/MM/yyyy"));
                    }
                    // The invoice number and folio cells each get setCellFormatText before their
                    // values are written.
                    excelView.setCellFormatText(mRow,mCol);
                    excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jInvoice["InvoiceID"]));
                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, (pResID > 0 ? pResID.ToString() : ""));
                    // Debtor, GL and text fields are wrapped in literal double quotes. A null or
                    // empty debtor is shown as Casual Sale through getDebtor.
                    excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(jInvoice["Debtor"].ToString()) + "\"");
                    // For export ID 1 the GL code is left blank, and so is the comment in column
                    // eight below.
                    excelView.setCellValue(mRow, mCol++, (pExportId == 1 ? "" : "\"" + jLine["Code"]?.ToString() + "\""));
                    excelView.setCellValue(mRow, mCol++, "\"" + jLine["Description"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, (pReportType ? (pExportId == 1 ? "" : "\"" + jLine["Comments"]?.ToString() + "\"") : "\"" + jInvoice["Reference"]?.ToString() + "\""));
                    excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jLine["Quantity"]));
                    excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(jLine["Tax"]));
                    excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(jLine["Exclusive"]));
                    excelView.setCellValue(mRow, mCol, Convert.ToDecimal(jLine["Total"]));
                    // Only the inclusive amount is totalled; the tax and exclusive columns get no
                    // total.
                    grandTotal += Convert.ToDecimal(jLine["Total"]);
                }
            }
            
            // Retained credits go into the same block as the invoices, under the same header and
            // into the same running total.
            invoiceList = new List<string>();
            invoices = new List<JObject>();
            invoiceItem = await BelraBex.SdlAccountingExports.RetainedCredits(false,
                                                                   invoices,
                                                                   pExportId,
                                                                   pExportId,
                                                                   -1);
            invoices = invoiceItem.objList;
            invoiceList.AddRange(invoiceList.Select(obj => obj.ToString()));
            
            foreach (JObject jInvoice in invoices)
            {
                int pResID = 0;

                if (!mayShow(jInvoice, pGuestOnly)) continue;

                pResID = Convert.ToInt32(jInvoice["ResID"]);

                mCol = 1;
                mRow++;
                // Same fallback as invoice lines: without DateCreated, Date fills column one and
                // Effective Date stays blank.
                if (jInvoice["DateCreated"] == null)
                {
                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jInvoice["Date"]).ToString("dd/MM/yyyy"));
                    if (pReportType) mCol++;
                }
                else
                {
                    excelView.setCellValue(mRow, mCol++, (!pReportType ? Convert.ToDateTime(jInvoice["Date"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(jInvoice["DateCreated"]).ToString("dd/MM/yyyy")));
                    if (pReportType) excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jInvoice["DateEffective"]).ToString("dd/MM/yyyy"));
                }
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jInvoice["InvoiceID"]));
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, (pResID > 0 ? pResID.ToString() : ""));
                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(jInvoice["Debtor"].ToString()) + "\"");
                excelView.setCellValue(mRow, mCol++, (pExportId == 1 ? "" : "\"" + jInvoice["GLCode"]?.ToString() + "\""));
                excelView.setCellValue(mRow, mCol++, "\"" + jInvoice["Description"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, (pReportType ? (pExportId == 1 ? "" : "\"" + jInvoice["Comments"]?.ToString() + "\"") : "\"" + jInvoice["Reference"]?.ToString() + "\""));
                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jInvoice["Qty"]));
                excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(jInvoice["ReportTax"]));
                // The exclusive amount is derived as ReportTotal minus ReportTax, for example
                // 115.00 - 15.00 = 100.00.
                excelView.setCellValue(mRow, mCol++, (Convert.ToDecimal(jInvoice["ReportTotal"]) - Convert.ToDecimal(jInvoice["ReportTax"])));
                excelView.setCellValue(mRow, mCol, Convert.ToDecimal(jInvoice["ReportTotal"]));
                grandTotal += Convert.ToDecimal(jInvoice["ReportTotal"]);
            }
            
            // AccGrandTotal starts from the invoice and retained-credit total and then collects
            // every later block except the supplier one.
            decimal AccGrandTotal = grandTotal;
            
            mRow++;
            // Stepping back from the last amount column puts the Total label one column left of
            // its value: label in column 11, amount in column 12.
            mCol--;

            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Total");
            excelView.setCellValue(mRow, mCol, grandTotal);
            // Three increments leave two blank rows before the next block.
            mRow++; mRow++; mRow++;

            invoiceList = new List<string>();
            invoices = new List<JObject>();

            invoiceItem = await BelraBex.SdlAccountingExports.Payments(false,
                                                        invoices,
                                                        pExportId,
                                                        pExportId,
                                                        -1,
                                                        false);
            // This one payments list feeds five blocks: deposit payments, other payments, refunds,
            // gratuity and commission.
            invoices = invoiceItem.objList;
            invoiceList.AddRange(invoiceList.Select(obj => obj.ToString()));

            // Deposit payments first. mRow, mCol and AccGrandTotal go by ref, so the cursor and
            // the grand total continue from where getPayments leaves them.
            getPayments(true, ref mRow, ref mCol, excelView, invoices, ref AccGrandTotal, pGuestOnly, pCloseDate);

            mRow++; mRow++; mRow++;

            // Other payments from the same list. Among non-refund payment rows this takes exactly
            // those the deposit call skipped.
            getPayments(false, ref mRow, ref mCol, excelView, invoices, ref AccGrandTotal, pGuestOnly, pCloseDate);

            mRow++; mRow++; mRow++;

            // The Refunds header sets only the date format for columns one and two, relying on the
            // widths and fonts set for the invoice block.
            mCol = 1;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow++, mCol, "Refunds");
            excelView.setRowFontBold(mRow);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Created Date");
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Effective Date");
            excelView.setCellValue(mRow, mCol++, "Invoice Nr");
            excelView.setCellValue(mRow, mCol++, "Folio Nr");
            excelView.setCellValue(mRow, mCol++, "Debtor");
            excelView.setCellValue(mRow, mCol++, "GL Code");
            excelView.setCellValue(mRow, mCol++, "GL Description");
            excelView.setCellValue(mRow, mCol++, "Comments");
            excelView.setCellValue(mRow, mCol++, "Quantity");
            excelView.setCellValue(mRow, mCol++, "Tax");
            excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
            excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

            Int32 expenseTypeID = -1;
            grandTotal = 0;
            
            foreach (JObject jLine in invoices)
            {
                Int32 pResID = 0;

                if (!mayShow(jLine, pGuestOnly)) continue;

                // Only rows whose PaymentTypeID SdlPaymentType.IsRefund accepts appear here.
                // getPayments skips these same rows, so a refund is never also listed as a
                // payment.
                if (!BelraBex.SdlPaymentType.IsRefund(Convert.ToInt32(jLine["PaymentTypeID"]))) continue;

                mRow++;
                mCol = 1;
                pResID = Convert.ToInt32(jLine["ResID"]);
                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jLine["DateCreated"]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jLine["DateEffective"]).ToString("dd/MM/yyyy"));
                excelView.setCellFormatText(mRow, mCol);
                // Refund rows have no invoice number, tax or exclusive amount, so those cells get
                // empty strings.
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, (pResID > 0 ? pResID.ToString() : ""));
                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(jLine["Debtor"].ToString()) + "\"");
                excelView.setCellValue(mRow, mCol++, "\"" + jLine["GLCode"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, "\"" + jLine["GLDesc"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, "\"" + jLine["Reference"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jLine["Qty"]));
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "");
                // The sign is flipped as in the payment blocks: a Total of 250 shows as -250 and
                // lowers the section total by 250.
                excelView.setCellValue(mRow, mCol, (Convert.ToDecimal(jLine["Total"]) * -1));

                grandTotal += (Convert.ToDecimal(jLine["Total"]) * -1);
                
            }


            // The refund total, usually negative after the sign flip, is added to the grand total.
            AccGrandTotal += grandTotal;
            
            mRow++;
            mCol--;

            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Total");
            excelView.setCellValue(mRow, mCol, grandTotal);
            mRow++; mRow++; mRow++;

            grandTotal = 0;

            // The Gratuity Paid title and header are written only when the first matching row is
            // found. With no matches, only a Total row of 0 appears.
            bool showLabel = false;

            foreach (JObject jLine in invoices)
            {
                if (!mayShow(jLine, pGuestOnly)) continue;

                // expenseTypeID is read before the PaymentTypeID test but is only compared for
                // rows that pass it.
                expenseTypeID = Convert.ToInt32(jLine["ExpenseTypeID"]);

                // Rows with a positive PaymentTypeID are payments and are skipped; only expense
                // rows remain.
                if (Convert.ToInt32(jLine["PaymentTypeID"]) > 0) continue;

                // Expense type IDs 17, 18 and 19 are the ones reported in this block.
                if (!(expenseTypeID == 18 || expenseTypeID == 19 || expenseTypeID == 17)) continue;

                // showLabel flips on the first matching row, so the title and header are written
                // once, just above it.
                if (!showLabel)
                {
                    showLabel = true;

                    mCol = 1;
                    excelView.setRowFontBold(mRow);
                    excelView.setCellValue(mRow++, mCol, "Gratuity Paid");
                    excelView.setRowFontBold(mRow);
                    excelView.setColFormat(mCol, "dd/MM/yyyy");
                    excelView.setCellValue(mRow, mCol++, "Created Date");
                    excelView.setColFormat(mCol, "dd/MM/yyyy");
                    excelView.setCellValue(mRow, mCol++, "Effective Date");
                    excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                    excelView.setCellValue(mRow, mCol++, "Folio Nr");
                    excelView.setCellValue(mRow, mCol++, "Debtor");
                    excelView.setCellValue(mRow, mCol++, "GL Code");
                    excelView.setCellValue(mRow, mCol++, "GL Description");
                    excelView.setCellValue(mRow, mCol++, "Comments");
                    excelView.setCellValue(mRow, mCol++, "Quantity");
                    excelView.setCellValue(mRow, mCol++, "Tax");
                    excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                    excelView.setCellValue(mRow, mCol, "Amount (Incl.)");
                }

                mRow++;
                mCol = 1;
                Int32 pResID = Convert.ToInt32(jLine["ResID"]);
                // Each gratuity row uses the same twelve-column layout and sign flip as the refund
                // rows.
                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jLine["DateCreated"]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jLine["DateEffective"]).ToString("dd/MM/yyyy"));
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, (pResID > 0 ? pResID.ToString() : ""));
                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(jLine["Debtor"].ToString()) + "\"");
                excelView.setCellValue(mRow, mCol++, "\"" + jLine["GLCode"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, "\"" + jLine["GLDesc"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, "\"" + jLine["Reference"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jLine["Qty"]));
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol, (Convert.ToDecimal(jLine["Total"]) * -1));
                grandTotal += (Convert.ToDecimal(jLine["Total"]) * -1);
            }

            // The gratuity total joins the grand total even when it is 0.
            AccGrandTotal += grandTotal;

            mRow++;
            mCol--;

            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Total");
            excelView.setCellValue(mRow, mCol, grandTotal);



            mRow++; mRow++; mRow++;


            // Unlike gratuity, the Commission Paid title and header are always written, even with
            // no matching rows.
            mCol = 1;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow++, mCol, "Commission Paid");
            excelView.setRowFontBold(mRow);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Created Date");
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Effective Date");
            excelView.setCellValue(mRow, mCol++, "Invoice Nr");
            excelView.setCellValue(mRow, mCol++, "Folio Nr");
            excelView.setCellValue(mRow, mCol++, "Debtor");
            excelView.setCellValue(mRow, mCol++, "GL Code");
            excelView.setCellValue(mRow, mCol++, "GL Description");
            excelView.setCellValue(mRow, mCol++, "Comments");
            excelView.setCellValue(mRow, mCol++, "Quantity");
            excelView.setCellValue(mRow, mCol++, "Tax");
            excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
            excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

            grandTotal = 0;

            foreach (JObject jLine in invoices)
            {
                if (!mayShow(jLine, pGuestOnly)) continue;

                expenseTypeID = Convert.ToInt32(jLine["ExpenseTypeID"]);

                // As in the gratuity block, payment rows are skipped and only expense rows are
                // considered.
                if (Convert.ToInt32(jLine["PaymentTypeID"]) > 0) continue;

                // Only expense type ID 6 is reported in this block.
                if (expenseTypeID != 6) continue;

                mRow++;
                mCol = 1;
                Int32 pResID = Convert.ToInt32(jLine["ResID"]);
                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jLine["DateCreated"]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jLine["DateEffective"]).ToString("dd/MM/yyyy"));
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, (pResID > 0 ? pResID.ToString() : ""));
                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(jLine["Debtor"].ToString()) + "\"");
                excelView.setCellValue(mRow, mCol++, "\"" + jLine["GLCode"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, "\"" + jLine["GLDesc"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, "\"" + jLine["Reference"]?.ToString() + "\"");
                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jLine["Qty"]));
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "");
                // Commission amounts are sign-flipped like gratuity, so a Total of 80 shows as
                // -80.
                excelView.setCellValue(mRow, mCol, (Convert.ToDecimal(jLine["Total"]) * -1));
                grandTotal += (Convert.ToDecimal(jLine["Total"]) * -1);
            }


            // The commission total joins the grand total.
            AccGrandTotal += grandTotal;

            mRow++;
            mCol--;

            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Total");
            excelView.setCellValue(mRow, mCol, grandTotal);
            
            mRow++; mRow++; mRow++;

            // This block has seven columns: no Effective Date, Comments, Quantity, Tax or
            // exclusive amount.
            mCol = 1;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow++, mCol, "Allocated Expenses from previous closes");
            excelView.setRowFontBold(mRow);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Created Date");
            excelView.setCellValue(mRow, mCol++, "Invoice Nr");
            excelView.setCellValue(mRow, mCol++, "Folio Nr");
            excelView.setCellValue(mRow, mCol++, "Debtor");
            excelView.setCellValue(mRow, mCol++, "GL Code");
            excelView.setCellValue(mRow, mCol++, "GL Description");
            // The amount ends in column seven, so the Total row below falls in columns six and
            // seven.
            excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

            // Expense allocations come from their own query, and the result replaces the payments
            // list in invoices.
            invoiceList = new List<string>();
            invoices = new List<JObject>();

            invoiceItem = await SdlAccountingExports.ExpenseAllocations(false,
                                                             invoices,
                                                             pExportId,
                                                             pExportId,
                                                             -1);
            invoices = invoiceItem.objList;

            invoiceList.AddRange(invoiceList.Select(obj => obj.ToString()));
            
            grandTotal = 0;

            foreach (JObject jLine in invoices)
            {
                Int32 pResID = 0;

                if (!mayShow(jLine, pGuestOnly)) continue;

                pResID = Convert.ToInt32(jLine["ResID"]);
                mRow++;
                mCol = 1;
                // Allocation rows use their Date for the single date column.
                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jLine["Date"]).ToString("dd/MM/yyyy"));
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jLine["InvoiceID"]));
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, (pResID > 0 ? pResID.ToString() : ""));
                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(jLine["Debtor"].ToString()) + "\"");
                // For export ID 1 both GL code and GL description are left blank.
                excelView.setCellValue(mRow, mCol++, (pExportId == 1 ? "" : "\"" + jLine["GLCode"]?.ToString() + "\""));
                excelView.setCellValue(mRow, mCol++, (pExportId == 1 ? "" : "\"" + jLine["GLDesc"]?.ToString() + "\""));
                // Allocation amounts are added as returned, without the sign flip used for
                // payments, refunds, gratuity and commission.
                excelView.setCellValue(mRow, mCol, Convert.ToDecimal(jLine["Total"]));
                grandTotal += Convert.ToDecimal(jLine["Total"]);
            }

            // The allocation total joins the grand total.
            AccGrandTotal += grandTotal;

            mRow++;
            mCol--;

            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Total");
            excelView.setCellValue(mRow, mCol, grandTotal);

            // Six increments leave five blank rows before Credit Notes.
            mRow++; mRow++; mRow++; mRow++; mRow++; mRow++;


            mCol = 1;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow++, mCol, "Credit Notes");
            excelView.setRowFontBold(mRow);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Created Date");
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Effective Date");
            excelView.setCellValue(mRow, mCol++, "Invoice Nr");
            excelView.setCellValue(mRow, mCol++, "Folio Nr");
            excelView.setCellValue(mRow, mCol++, "Debtor");
            excelView.setCellValue(mRow, mCol++, "GL Code");
            excelView.setCellValue(mRow, mCol++, "GL Description");
            excelView.setCellValue(mRow, mCol++, "Comments");
            excelView.setCellValue(mRow, mCol++, "Quantity");
            excelView.setCellValue(mRow, mCol++, "Tax");
            excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
            excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

            invoiceList = new List<string>();
            invoices = new List<JObject>();
            // paymentTypes receives the paymentList part of the credit-note query result; only
            // objList is written to the sheet.
            List<JObject> paymentTypes = new List<JObject>();
            List<string> paymentList = new List<string>();
            (bool hasRecords, List<JObject> objList, List<JObject> paymentList, string HTMLString) creditNoteItem = await BelraBex.SdlAccountingExports.CreditNotes(false,
                                                               invoices,
                                                               paymentTypes,
                                                               true,
                                                               pExportId,
                                                               pExportId,
                                                               -1,
                                                               false,
                                                               true);
            // The credit-note query returns a four-part tuple, so it uses its own variable rather
            // than invoiceItem.
            invoices = creditNoteItem.objList;
            paymentTypes = creditNoteItem.paymentList;

            invoiceList.AddRange(invoiceList.Select(obj => obj.ToString()));
            paymentList.AddRange(paymentTypes.Select(obj => obj.ToString()));

            grandTotal = 0;

            foreach (JObject jInvoice in invoices)
            {
                Int32 pResID = 0;

                if (!mayShow(jInvoice, pGuestOnly)) continue;

                // Each line of a credit note becomes its own row; ResID comes from the parent
                // credit note, not the line.
                foreach (JToken jLine in jInvoice["Lines"])
                {
                    pResID = Convert.ToInt32(jInvoice["ResID"]);
                    mCol = 1;
                    mRow++;
                    // With pReportType true, column one gets the line's Created date and column
                    // two its Effective date. Unlike invoice lines, there is no fallback when
                    // Created is missing.
                    excelView.setCellValue(mRow, mCol++, (!pReportType ? Convert.ToDateTime(jInvoice["Date"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(jLine["Created"]).ToString("dd/MM/yyyy")));
                    excelView.setCellValue(mRow, mCol++, (!pReportType ? "" : Convert.ToDateTime(jLine["Effective"]).ToString("dd/MM/yyyy")));
                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jInvoice["InvoiceID"]));
                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, (pResID > 0 ? pResID.ToString() : ""));
                    excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(jInvoice["Debtor"].ToString()) + "\"");
                    // Unlike invoice rows, GL code and comments are shown here for every export
                    // ID, including 1.
                    excelView.setCellValue(mRow, mCol++, "\"" + jLine["Code"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, "\"" + jLine["Description"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, "\"" + jLine["Comments"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, Convert.ToInt32(jLine["Quantity"]));
                    // Tax, exclusive and inclusive amounts are all negated: a line of 15, 100 and
                    // 115 shows as -15, -100 and -115 and lowers the total by 115.
                    excelView.setCellValue(mRow, mCol++, (Convert.ToDecimal(jLine["Tax"]) * -1));
                    excelView.setCellValue(mRow, mCol++, (Convert.ToDecimal(jLine["Exclusive"]) * -1));
                    excelView.setCellValue(mRow, mCol, (Convert.ToDecimal(jLine["Total"]) * -1));
                    grandTotal += Convert.ToDecimal(jLine["Total"]) * -1;
                }
            }


            // The credit-note total, negative for positive lines, joins the grand total.
            AccGrandTotal += grandTotal;

            mRow++;
            mCol--;

            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Total");
            excelView.setCellValue(mRow, mCol, grandTotal);


            mRow++; mRow++; mRow++;

            // The supplier block has eleven columns with an empty third header, so its amounts end
            // in column eleven, one left of the twelve-column blocks.
            mCol = 1;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow++, mCol, "Supplier Invoices");
            excelView.setRowFontBold(mRow);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Created Date");
            excelView.setCellValue(mRow, mCol++, "Order Number");
            excelView.setCellValue(mRow, mCol++, "");
            excelView.setCellValue(mRow, mCol++, "Supplier Name");
            excelView.setCellValue(mRow, mCol++, "GL Code");
            excelView.setCellValue(mRow, mCol++, "GL Description");
            excelView.setCellValue(mRow, mCol++, "Comments");
            excelView.setCellValue(mRow, mCol++, "Quantity");
            excelView.setCellValue(mRow, mCol++, "Tax");
            excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
            excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

            invoiceList = new List<string>();
            invoices = new List<JObject>();
            // Supplier invoices are filtered through mayShow like every other block, so with
            // pGuestOnly set only rows with a positive ResID and no AccID remain.
            invoiceItem = await BelraBex.SdlAccountingExports.SupplierInvoices(false,
                                                                    invoices,
                                                                    pExportId,
                                                                    pExportId,
                                                                    -1,
                                                                    true);
            invoices = invoiceItem.objList;

            invoiceList.AddRange(invoiceList.Select(obj => obj.ToString()));

            grandTotal = 0;
            decimal tot = 0;
            decimal taxTot = 0;
            decimal exclTot = 0;
            // Each supplier invoice becomes one row; its Lines are summed first instead of being
            // listed.
            foreach (JObject jInvoice in invoices)
            {
                if (!mayShow(jInvoice, pGuestOnly)) continue;

                mRow++;
                mCol = 1;
                // The per-invoice sums are reset here, so each row shows only its own invoice's
                // lines.
                tot = 0;
                taxTot = 0;
                exclTot = 0;
                foreach (JToken jLine in jInvoice["Lines"])
                {
                    // For example, lines with Total 115 and 230, Exclusive 100 and 200, and Tax 15
                    // and 30 give 345, 300 and 45.
                    tot += Convert.ToDecimal(jLine["Total"]);
                    exclTot += Convert.ToDecimal(jLine["Exclusive"]);
                    taxTot += Convert.ToDecimal(jLine["Tax"]);
                }
                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(jInvoice["Date"]).ToString("dd/MM/yyyy"));
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, "\"" + jInvoice["OrderNumber"]?.ToString() + "\"");
                excelView.setCellFormatText(mRow, mCol);
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "\"" + jInvoice["SupplierName"]?.ToString() + "\"");

                // Columns five to eight, for GL code, GL description, comments and quantity, stay
                // empty for suppliers.
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, taxTot);
                excelView.setCellValue(mRow, mCol++, exclTot);
                excelView.setCellValue(mRow, mCol, tot);
                grandTotal += tot;
            }

            // The supplier total is kept apart and is not added into AccGrandTotal, so it affects
            // neither Grand Total nor Closing Balance.
            decimal supplierTotal = grandTotal;

            mRow++;
            // Stepping back from column eleven gives ten. The label goes at mCol and the amount at
            // mCol + 1 without moving mCol, so the summary rows below reuse columns ten and
            // eleven.
            mCol--;

            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, "Total");
            excelView.setCellValue(mRow, mCol + 1, grandTotal);


            mRow++; mRow++; mRow++;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, "Grand Total");
            // Grand Total is the sum of every block total except suppliers.
            excelView.setCellValue(mRow++, mCol + 1, AccGrandTotal);
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, "Closing Balance");
            // Closing Balance is the opening balance plus the grand total, for example 500.00 +
            // (-120.00) = 380.00.
            excelView.setCellValue(mRow++, mCol + 1, (pOpenBal + AccGrandTotal));
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, "Suppliers Total");
            excelView.setCellValue(mRow, mCol + 1, supplierTotal);

            // The sheet, header and description go to FromExcelReport with an empty list in the
            // third position and pCloseDate for both date arguments.
            FromExcelReport FromExcelReport = new FromExcelReport(excelView, header, new List<string>(), description, pCloseDate, pCloseDate,false);

            return FromExcelReport.GetReportViewer();
        }

        /// <summary>
        /// Decides whether a row from any query belongs in the report; every data loop and
        /// getPayments call it before writing or totalling.
        /// </summary>
        private bool mayShow(JObject pObj, bool pGuestOnly)
        {
            // pAccID is a local fixed at -1, which makes the final check below return true.
            int pAccID = -1;


            // A row with PostSupplierPayment true is excluded whether or not pGuestOnly is set; a
            // missing key does not exclude it.
            if (pObj["PostSupplierPayment"] != null && Convert.ToBoolean(pObj["PostSupplierPayment"])) return false;

            // A missing AccID or ResID key leaves the value at -1, which counts as no account or
            // no reservation.
            int accID = -1;
            int resID = -1;

            if (pObj["AccID"] != null)
                accID = Convert.ToInt32(pObj["AccID"]);

            // Guest-only mode keeps rows tied to a reservation but not to an account. For example,
            // ResID 40 with AccID 0 passes, ResID 40 with AccID 7 fails, and a missing ResID
            // fails.
            if (pGuestOnly)
            {
                if (pObj["ResID"] != null)
                    resID = Convert.ToInt32(pObj["ResID"]);

                if (resID <= 0 || accID > 0) return false;
            }

            // With pAccID at -1 this returns true, so the result rests on the checks above.
            if (pAccID <= 0) return true;

            return (pAccID == accID);

        }

        /// <summary>
        /// Maps a null or empty debtor name to Casual Sale; any other text is returned unchanged.
        /// </summary>
        private string getDebtor(string pDebtor)
        {
            if (string.IsNullOrEmpty(pDebtor))
                return "Casual Sale";
            else
                return pDebtor;

        }


        /// <summary>
        /// Overload used by the report: it passes a new, empty debtor list and debtorType.All to
        /// the full version.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, ref decimal pAccGrandTotal, bool pGuestOnly, DateTime pCloseDate)
        {
            List<Debtor> debtors = new List<Debtor>();
            getPayments(pIsDeposit, ref pRow, ref pCol, pExcelView, pObjList, ref pAccGrandTotal, ref debtors, debtorType.All, pGuestOnly, pCloseDate);
        }

        /// <summary>
        /// Writes one payments block: header, one row per qualifying payment, then a Total row.
        /// pRow, pCol and pAccGrandTotal are updated in place, and each qualifying payment also
        /// goes to addDebtor. With a null pExcelView no cells are written, but totals and debtor
        /// grouping still run.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, ref decimal pAccGrandTotal, ref List<Debtor> pDebtors, debtorType pDebtorType, bool pGuestOnly, DateTime pCloseDate)
        {

            if (pExcelView != null)
            {
                pCol = 1;
                pExcelView.setRowFontBold(pRow);
                // The same method serves both blocks; the title reads Deposit or Other depending
                // on pIsDeposit.
                pExcelView.setCellValue(pRow++, pCol, (pIsDeposit ? "Deposit" : "Other") + " Payments Received");
                pExcelView.setRowFontBold(pRow);
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Created Date");
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Effective Date");
                pExcelView.setCellValue(pRow, pCol++, "Bank Date");
                pExcelView.setCellValue(pRow, pCol++, "Invoice Date");
                pExcelView.setCellValue(pRow, pCol++, "Invoice Nr");
                pExcelView.setCellValue(pRow, pCol++, "Folio Nr");
                pExcelView.setCellValue(pRow, pCol++, "Debtor");
                pExcelView.setCellValue(pRow, pCol++, "GL Code");
                pExcelView.setCellValue(pRow, pCol++, "GL Description");
                pExcelView.setCellValue(pRow, pCol++, "Comments");
                pExcelView.setCellValue(pRow, pCol++, "Quantity");
                pExcelView.setCellValue(pRow, pCol++, "Tax");
                pExcelView.setCellValue(pRow, pCol++, "Amount (Excl.)");
                // This header has fourteen columns, two more than the other blocks, for Bank Date
                // and Invoice Date.
                pExcelView.setCellValue(pRow, pCol, "Amount (Incl.)");

            }

            Int32 pResID = 0;
            decimal grandTotal = 0;

            foreach (JObject jLine in pObjList)
            {
                // Rows rejected by mayShow are skipped but do not end the loop.
                if (!mayShow(jLine, pGuestOnly)) continue;

                // The loop stops at the first row with PaymentTypeID 0 or less. A payment row is
                // only picked up if it comes before any such row in pObjList.
                if (Convert.ToInt32(jLine["PaymentTypeID"]) <= 0) break;

                // Refunds are skipped here because the separate Refunds block reports them.
                if (BelraBex.SdlPaymentType.IsRefund(Convert.ToInt32(jLine["PaymentTypeID"]))) continue;

                DateTime EffDate = Convert.ToDateTime(jLine["DateEffective"]);
                Int32 invID = Convert.ToInt32(jLine["InvoiceID"]);
                pResID = Convert.ToInt32(jLine["ResID"]);

                // Deposits are rows with a positive ResID whose effective date is after
                // pCloseDate; the other block skips exactly those. ResID 12 effective after the
                // close is a deposit, while the same payment on or before the close, or any row
                // with ResID 0, is other.
                if (pIsDeposit)
                {
                    if (pResID <= 0 || EffDate <= Convert.ToDateTime(pCloseDate)) continue;
                }
                else
                {
                    if (pResID > 0 && EffDate > Convert.ToDateTime(pCloseDate)) continue;
                }



                if (pExcelView != null)
                {
                    pRow++;
                    pCol = 1;
                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(jLine["DateCreated"]).ToString("dd/MM/yyyy"));
                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(jLine["DateEffective"]).ToString("dd/MM/yyyy"));
                    // Bank Date and Invoice Date cells get a date format; the Invoice Date cell
                    // receives the IssueDateString token as it is.
                    pExcelView.setCellFormat(pRow, pCol, "dd/MM/yyyy");
                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(jLine["BankDate"]).ToString("dd/MM/yyyy"));
                    pExcelView.setCellFormat(pRow, pCol, "dd/MM/yyyy");
                    pExcelView.setCellValue(pRow, pCol++, jLine["IssueDateString"]);
                    pExcelView.setCellFormatText(pRow, pCol);
                    // Invoice and folio numbers are shown only when positive; zero or less leaves
                    // the cell empty.
                    pExcelView.setCellValue(pRow, pCol++, (invID > 0 ? invID.ToString() : ""));
                    pExcelView.setCellFormatText(pRow, pCol);
                    pExcelView.setCellValue(pRow, pCol++, (pResID > 0 ? pResID.ToString() : ""));
                    pExcelView.setCellValue(pRow, pCol++, "\"" + getDebtor(jLine["Debtor"].ToString()) + "\"");
                    pExcelView.setCellValue(pRow, pCol++, "\"" + jLine["GLCode"]?.ToString() + "\"");
                    pExcelView.setCellValue(pRow, pCol++, "\"" + jLine["GLDesc"]?.ToString() + "\"");
                    pExcelView.setCellValue(pRow, pCol++, "\"" + jLine["Reference"]?.ToString() + "\"");
                    // Qty is written as the raw token here, while the other blocks convert it with
                    // Convert.ToInt32.
                    pExcelView.setCellValue(pRow, pCol++, jLine["Qty"]);
                    pExcelView.setCellValue(pRow, pCol++, "");
                    pExcelView.setCellValue(pRow, pCol++, "");
                    // Payment totals are negated, so a 300 payment shows as -300 and lowers the
                    // block and grand totals.
                    pExcelView.setCellValue(pRow, pCol, (Convert.ToDecimal(jLine["Total"]) * -1));
                }
                // The total grows even when pExcelView is null, so the grand total is the same
                // whether or not cells are written.
                grandTotal += (Convert.ToDecimal(jLine["Total"]) * -1);


                // Each payment becomes a Debtor carrying the flipped amount, its display name,
                // ResID and AccID for grouping.
                Debtor dr = new Debtor();
                dr.Balance = (Convert.ToDecimal(jLine["Total"]) * -1);
                dr.Name = getDebtor(jLine["Debtor"].ToString());
                dr.ReservationID = Convert.ToInt32(jLine["ResID"]);
                dr.AccountID = Convert.ToInt32(jLine["AccID"]);
                addDebtor(ref pDebtors, dr, pDebtorType);
            }

            // The block total is added to the caller's grand total through the ref parameter.
            pAccGrandTotal = pAccGrandTotal + grandTotal;

            if (pExcelView != null)
            {
                pRow++;
                // After the header or last row pCol sits on column fourteen, so the Total label
                // goes in thirteen and the amount in fourteen.
                pCol--;

                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, pCol++, "Total");
                pExcelView.setCellValue(pRow, pCol, grandTotal);
            }

        }
        /// <summary>
        /// Merges a payment's debtor into pDebtors by adding its Balance to a matching entry, or
        /// appends it when none matches. The name is rewritten before matching, and the matching
        /// rules below depend on those names.
        /// </summary>
        private void addDebtor(ref List<Debtor> pDebtors, Debtor pDebtor, debtorType pDebtorType)
        {
            // Guests mode ignores account debtors and debtors without a reservation, then tags the
            // name with the reservation, e.g. Casual Sale - 12.
            if (pDebtorType == debtorType.Guests)
            {
                if (pDebtor.AccountID > 0 || pDebtor.ReservationID <= 0) return;
                pDebtor.Name = pDebtor.Name + " - " + pDebtor.ReservationID.ToString();
            }
            else
            {
                // All mode renames debtors with neither account nor reservation to Casual Sales,
                // and reservation-only debtors to Guest Control; account debtors keep their names.
                if (pDebtor.AccountID <= 0 && pDebtor.ReservationID <= 0)
                {
                    pDebtor.Name = "Casual Sales";
                }
                else if (pDebtor.AccountID <= 0 && pDebtor.ReservationID > 0)
                {
                    pDebtor.Name = "Guest Control";
                }
            }

            // A null list is replaced with a new one; being a ref parameter, the caller sees the
            // new list.
            if (pDebtors == null) pDebtors = new List<Debtor>();

            // The first debtor goes straight into an empty list.
            if (pDebtors.Count <= 0)
            {
                pDebtors.Add(pDebtor);
                return;
            }

            bool added = false;

            for (int i = 0; i < pDebtors.Count; i++)
            {
                // Account debtors merge only with an entry having the same AccountID.
                if (pDebtor.AccountID > 0)
                {
                    if (pDebtors[i].AccountID != pDebtor.AccountID) continue;
                }
                else if (pDebtor.ReservationID > 0)
                {
                    // In All mode every reservation-only debtor merges into the entry named Guest
                    // Control, so all guest payments share one balance.
                    if (pDebtorType == debtorType.All)
                    {
                        if (pDebtors[i].Name != "Guest Control") continue;
                    }
                    else
                    {
                        // In Guests mode a debtor merges only with an entry for the same
                        // ReservationID.
                        if (pDebtors[i].ReservationID != pDebtor.ReservationID) continue;
                    }
                }
                else
                {
                    // Debtors with neither account nor reservation merge with the first entry that
                    // also has neither.
                    if (pDebtors[i].AccountID > 0 || pDebtors[i].ReservationID > 0) continue;
                }


                // The entry is read, updated and written back, so the stored entry holds the new
                // balance whether Debtor is a class or a struct.
                Debtor dr = pDebtors[i];
                added = true;
                dr.Balance += pDebtor.Balance;
                pDebtors[i] = dr;


                // Only the first matching entry is updated.
                break;
            }

            // With no match the debtor is appended. In All mode, guest payments of -100 and -50
            // with different ResIDs end as one Guest Control entry holding -150.
            if (!added) pDebtors.Add(pDebtor);
        }

    }

}
