/*
 * Builds a spreadsheet report of what a close-and-post accounting export contains, section by
 * section, and hands it to a report converter. SelectedCompanyReport fetches each category of
 * records from SdlAccountingExports and filters every record through mayShow against the selected
 * account. It writes rows into one ClosedXML sheet, moving the shared mRow and mCol cursors, and
 * keeps both a per-section total and an overall total. Sections follow a fixed order: sales
 * invoices with retained credits, deposit and other payments, refunds, gratuities, commissions,
 * allocated expenses, credit notes and supplier invoices, followed by summary totals. getPayments
 * writes the payment sections, and addDebtor folds each payment into per-debtor balances.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Newtonsoft.Json.Linq;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Accounting_Close_and_Post
{
    /// <summary>
    /// Keeps per-build state in instance fields, so a report comes from one call to
    /// SelectedCompanyReport. mayShow, getPayments and addDebtor read the account filter that call
    /// stores.
    /// </summary>
    public class SelectedCompany
    {
        /// <summary>
        /// Sheet being written. A fresh one is created at the start of each SelectedCompanyReport
        /// call and handed to the report converter at the end.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Account filter read by mayShow. A value of zero or less shows records of every account;
        /// it is overwritten from pAccount on each report build.
        /// </summary>
        private int mSelectedAccountID = -1;
        /// <summary>
        /// mCol and mRow are the 1-based write cursor inside excelView. Each section resets mCol to
        /// 1 at its start, while mRow only grows, so sections stack downward.
        /// </summary>
        private int mCol;
        private int mRow;

        /// <summary>
        /// Layout switch. Summary drops the Effective Date column and uses issue or due dates and
        /// references; the other values keep per-line dates and comments, since the checks below
        /// test only for Summary.
        /// </summary>
        private enum reportType { Detailed, Summary, Selected }
        /// <summary>
        /// Produces the report for export pExportId. With a positive pAccount, the records of
        /// exports 1 through pExportId for that account are read. Otherwise only this export is
        /// read, in Summary layout. pOpenBal plus all customer-side section totals gives the
        /// closing balance printed at the end. pCloseDate splits payments into deposit and other
        /// sections and is also both report dates. pSummarise collapses invoice lines and retained
        /// credits to one row each.
        /// </summary>
        public async Task<ReportModel> SelectedCompanyReport(int pExportId, bool pSummarise, DateTime pCloseDate, decimal pOpenBal, int pAccount)
        {
            // Always starts as Selected; the account check below is what may switch it to Summary.
            reportType mReportType = reportType.Selected;
            string header = "Accounting Exports Report";
            List<string> description = new List<string>();
            description.Add("This report shows all the data that was exported to your accounting system for the selected period that was closed off");
            // The close time of this export ends the period. For the first export there is no
            // earlier close, so the subheader reads "Up until" this time.
            DateTime closedDate = await SdlAccountingExports.GetClosedAccountingDate(pExportId, (int)Infrastructure.Common.Enums.ReportAccountingType.CloseAndPost);
            DateTime previousCloseDate = closedDate;
            // The period start comes from the previous export's close. With pExportId of 1 or
            // less, previousCloseDate stays equal to closedDate.
            if (pExportId > 1)
            {
                previousCloseDate = await SdlAccountingExports.GetClosedAccountingDate(pExportId - 1, (int)Infrastructure.Common.Enums.ReportAccountingType.CloseAndPost);
            }
            List<string> subHeader = new List<string>();
            // The period starts one second after the previous close, so the boundary instant
            // belongs only to the earlier period; a previous close at 23:59:59 gives a start of
            // 00:00:00 on the next day.
            subHeader.Add("Period Closed Off : " + (pExportId != 1 ? (previousCloseDate.AddSeconds(1)).ToString() + " to " + closedDate.ToString() : "Up until " + closedDate.ToString()));
            // Evaluated while mReportType is still Selected, before the account check below can
            // switch it to Summary.
            subHeader.Add(mReportType == reportType.Summary ? "Display As Posted" : "Display Detailed Transactions");

            // Each call gets a new sheet and a cursor at the top-left, so a second call on the
            // same instance does not append to the previous report.
            excelView = new ClosedXML(header);
            mCol = 1;
            mRow = 1;

            int exportID = pExportId;
            decimal openBal = pOpenBal;
            // start and exportID bound the range of exports that every SdlAccountingExports query
            // below reads.
            int start = 1;

            // With a positive account, queries span exports 1 through pExportId for that account.
            // With none, start moves to the current export so only it is reported, and the layout
            // becomes Summary, which omits the Effective Date column.
            if (mReportType == reportType.Selected)
            {
                mSelectedAccountID = pAccount;
                if (mSelectedAccountID <= 0)
                {
                    start = exportID;
                    mReportType = reportType.Summary;
                }
            }
            else
            {
                start = exportID;
            }

            // Row 1 holds the export ID. The two increments leave row 2 blank and start the first
            // section on row 3.
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, "Export ID : " + exportID.ToString());

            mRow++;
            mRow++;

            // Running total of the current section. It is reset per section, and each section's
            // value is folded into AccGrandTotal around its Total row.
            decimal grandTotal = 0;
            // Any failure while fetching or writing is rethrown with a generic message, keeping
            // the original as the inner exception.
            try
            {
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Invoiced Sales");

                // set the column headers, format and width of the columns
                excelView.setRowFontBold(mRow);
                excelView.setColWidth(mCol, 10);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, mReportType == reportType.Summary ? "Issue Date" : "Created Date");
                // Only non-Summary layouts have the Effective Date column. Every data row below
                // must fill or skip it the same way to stay aligned with these headers.
                if (mReportType != reportType.Summary)
                {
                    excelView.setColWidth(mCol, 10);
                    excelView.setColFontSize(mCol, 8);
                    excelView.setColFormat(mCol, "dd/MM/yyyy");
                    excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(mRow, mCol++, "Effective Date");
                }
                excelView.setColWidth(mCol, 10);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setColWidth(mCol, 11);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setColWidth(mCol, 24);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setColWidth(mCol, 20);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setColWidth(mCol, 26);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setColWidth(mCol, 26);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "Comments");
                excelView.setColWidth(mCol, 11);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, "0.00");
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                // mCol stays on the last header column (12 in the Selected layout, 11 in Summary).
                // The Total row can then step back one from it even when no data rows follow.
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                List<JObject> mObjList = new List<JObject>();
                // The second flag is true unless the layout is Summary; only the list in Item2 is
                // used.
                mObjList = (await SdlAccountingExports.TaxInvoices(false, mReportType != reportType.Summary, start, exportID, mSelectedAccountID)).Item2;

                // mReportType can only be Selected or Summary here, so this is true exactly when
                // pSummarise is set.
                bool oneLine = mReportType != reportType.Detailed && pSummarise;
                foreach (JObject mObj in mObjList)
                {
                    // mayShow drops supplier-payment postings and, when an account is selected,
                    // the records of other accounts.
                    if (mayShow(mObj))
                    {
                        int mResID = Convert.ToInt32(mObj["ResID"]);

                        // Each invoice holds its own Lines array. In one-line mode only the first
                        // pass writes, using the totals of all lines.
                        foreach (JObject mLine in mObj["Lines"])
                        {
                            mCol = 1;
                            mRow++;
                            // Collapsed mode: getOneLine sums Tax, Exclusive and Total over every
                            // line, one row is written, and the break leaves the line loop. Lines
                            // totalling 100 and 50 yield one row of 150. An invoice with no lines
                            // writes no row, because mRow only advances inside this loop.
                            if (oneLine)
                            {
                                decimal mExcl = 0;
                                decimal mTax = 0;
                                decimal mTotal = 0;
                                getOneLine(mObj["Lines"], out mTax, out mExcl, out mTotal);

                                // Lines without a Created value fall back to the invoice DueDate.
                                // In non-Summary layouts the Effective Date cell is skipped by
                                // advancing mCol, keeping later cells under their headers.
                                if (mLine["Created"] == null)
                                {
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DueDate"]).ToString("dd/MM/yyyy"));

                                    if (mReportType != reportType.Summary)
                                    {
                                        mCol++;
                                    }
                                }
                                else
                                {
                                    excelView.setCellValue(mRow, mCol++, mReportType == reportType.Summary ? Convert.ToDateTime(mObj["DueDate"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(mLine["Created"]).ToString("dd/MM/yyyy"));
                                    if (mReportType != reportType.Summary)
                                    {
                                        excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mLine["Effective"]).ToString("dd/MM/yyyy"));
                                    }
                                }
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["InvoiceID"]));
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, mResID > 0 ? mResID.ToString() : "");
                                // Text values are wrapped in literal double quotes, and getDebtor
                                // turns an empty debtor into "Casual Sale".
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(mObj["Debtor"].ToString()) + "\"");
                                // These four empty cells fill GL Code, GL Description, Comments
                                // and Quantity, which have no single value once the lines are
                                // merged.
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, mTax);
                                excelView.setCellValue(mRow, mCol++, mExcl);
                                excelView.setCellValue(mRow, mCol, mTotal);
                                grandTotal += mTotal;
                                // Ends the Lines loop after the single merged row.
                                break;
                            }
                            else
                            {
                                if (mLine["Created"] == null)
                                {
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DueDate"]).ToString("dd/MM/yyyy"));

                                    if (mReportType != reportType.Summary)
                                    {
                                        mCol++;
                                    }
                                }
                                else
                                {
                                    excelView.setCellValue(mRow, mCol++, mReportType == reportType.Summary ? Convert.ToDateTime(mObj["DueDate"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(mLine["Created"]).ToString("dd/MM/yyyy"));
                                    if (mReportType != reportType.Summary)
                                    {
                                        excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mLine["Effective"]).ToString("dd/MM/yyyy"));
                                    }
                                }
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["InvoiceID"]));
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, mResID > 0 ? mResID.ToString() : "");
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(mObj["Debtor"].ToString()) + "\"");
                                // The GL code is left blank when reporting export 1.
                                excelView.setCellValue(mRow, mCol++, exportID == 1 ? "" : "\"" + mLine["Code"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + mLine["Description"]?.ToString() + "\"");
                                // The Comments column holds the invoice Reference in Summary
                                // layout. Otherwise it holds the line comment, left blank for
                                // export 1.
                                excelView.setCellValue(mRow, mCol++, mReportType != reportType.Summary ? exportID == 1 ? "" : "\"" + mLine["Comments"]?.ToString() + "\"" : "\"" + mObj["Reference"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mLine["Quantity"]));
                                excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(mLine["Tax"]));
                                excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(mLine["Exclusive"]));
                                excelView.setCellValue(mRow, mCol, Convert.ToDecimal(mLine["Total"]));
                                // Detailed rows add each line's Total, so the section total equals
                                // the sum of the Amount (Incl.) cells.
                                grandTotal += Convert.ToDecimal(mLine["Total"]);
                            }
                        }
                    }
                }

                mObjList = new List<JObject>();
                // Retained credits are appended to the same Invoiced Sales section and add to the
                // same grandTotal.
                mObjList = (await SdlAccountingExports.RetainedCredits(false, mObjList, start, exportID, mSelectedAccountID)).Item2;

                // Debtor names already written in collapsed mode, so each name gets a single row.
                List<string> mNames = new List<string>();
                foreach (JObject mObj in mObjList)
                {
                    if (mayShow(mObj))
                    {
                        int mResID = Convert.ToInt32(mObj["ResID"]);

                        mCol = 1;
                        mRow++;
                        // Collapsed mode groups by debtor name. The first record of a name sums
                        // ReportTax and ReportTotal over every record in the list with that name,
                        // and later records of the name are skipped. Exclusive is total minus tax:
                        // totals 115 and 230 with taxes 15 and 30 give tax 45, excl 300 and total
                        // 345.
                        if (oneLine)
                        {
                            decimal mTax = 0;
                            decimal mExcl = 0;
                            decimal mTotal = 0;
                            string mName = getDebtor(mObj["Debtor"].ToString());
                            if (mNames.Contains(mName)) continue;
                            mNames.Add(mName);
                            foreach (JObject mObj1 in mObjList)
                            {
                                if (getDebtor(mObj1["Debtor"].ToString()) != mName) continue;
                                mTax += Convert.ToDecimal(mObj1["ReportTax"]);
                                mExcl += Convert.ToDecimal(mObj1["ReportTotal"]) - Convert.ToDecimal(mObj1["ReportTax"]);
                                mTotal += Convert.ToDecimal(mObj1["ReportTotal"]);
                            }

                            // Records without DateCreated use Date and leave Effective Date blank,
                            // as for invoice lines.
                            if (mObj["DateCreated"] == null)
                            {
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["Date"]).ToString("dd/MM/yyyy"));
                                if (mReportType != reportType.Summary)
                                {
                                    mCol++;
                                }
                            }
                            else
                            {
                                excelView.setCellValue(mRow, mCol++, mReportType == reportType.Summary ? Convert.ToDateTime(mObj["Date"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(mObj["DateCreated"]).ToString("dd/MM/yyyy"));
                                if (mReportType != reportType.Summary)
                                {
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DateEffective"]).ToString("dd/MM/yyyy"));
                                }
                            }
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["InvoiceID"]));
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, mResID > 0 ? mResID.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + mName + "\"");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, mTax);
                            excelView.setCellValue(mRow, mCol++, mExcl);
                            excelView.setCellValue(mRow, mCol, mTotal);
                            grandTotal += mTotal;
                            // Skips the detailed branch, since the merged row for this name is
                            // complete.
                            continue;
                        }
                        else
                        {
                            if (mObj["DateCreated"] == null)
                            {
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["Date"]).ToString("dd/MM/yyyy"));
                                if (mReportType != reportType.Summary)
                                {
                                    mCol++;
                                }
                            }
                            else
                            {
                                excelView.setCellValue(mRow, mCol++, mReportType == reportType.Summary ? Convert.ToDateTime(mObj["Date"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(mObj["DateCreated"]).ToString("dd/MM/yyyy"));
                                if (mReportType != reportType.Summary)
                                {
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DateEffective"]).ToString("dd/MM/yyyy"));
                                }
                            }
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["InvoiceID"]));
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, mResID > 0 ? mResID.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(mObj["Debtor"].ToString()) + "\"");
                            // Unlike invoices, GL code, description, comments and quantity come
                            // from the record itself rather than from a Lines array.
                            excelView.setCellValue(mRow, mCol++, exportID == 1 ? "" : "\"" + mObj["GLCode"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mObj["Description"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, mReportType != reportType.Summary ? exportID == 1 ? "" : "\"" + mObj["Comments"]?.ToString() + "\"" : "\"" + mObj["Reference"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["Qty"]));
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(mObj["ReportTax"]));
                            // Amount (Excl.) is ReportTotal minus ReportTax; 230 and 30 give 200.
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(mObj["ReportTotal"]) - Convert.ToDecimal(mObj["ReportTax"]));
                            excelView.setCellValue(mRow, mCol, Convert.ToDecimal(mObj["ReportTotal"]));
                            grandTotal += Convert.ToDecimal(mObj["ReportTotal"]);
                        }
                    }
                }


                // Sales plus retained credits seed the overall total. Every later customer section
                // adds its own total; suppliers do not.
                decimal AccGrandTotal = grandTotal;
                mRow++;
                // Steps back from the last column so "Total" sits one column left of the amount:
                // column 11 with the value in column 12 in the Selected layout.
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                mRow++;
                mRow++;
                mRow++;

                mObjList = new List<JObject>();
                // Fetched once and reused by the deposit, other payments, refunds, gratuity and
                // commission sections, each picking its own records from the list.
                mObjList = (await SdlAccountingExports.Payments(false, mObjList, start, pExportId, mSelectedAccountID, false)).Item2;

                // The deposit pass comes first, then the other-payments pass over the same list.
                // getPayments moves mRow and mCol through its ref parameters and adds each section
                // total to AccGrandTotal.
                getPayments(true, ref mRow, ref mCol, excelView, mObjList, ref AccGrandTotal, pCloseDate);
                mRow++;
                mRow++;
                mRow++;
                getPayments(false, ref mRow, ref mCol, excelView, mObjList, ref AccGrandTotal, pCloseDate);

                mRow++;
                mRow++;
                mRow++;
                // getPayments leaves mCol on its own last column, 14, so it is reset before
                // writing this 12-column section.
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

                // mExpId and mPayId are reused across the refund, gratuity and commission loops;
                // grandTotal restarts for the Refunds section.
                int mExpId = -1; int mPayId = -1;
                grandTotal = 0;

                bool refundIsSet = false;
                foreach (JObject mObj in mObjList)
                {
                    if (mayShow(mObj))
                    {
                        mPayId = Convert.ToInt32(mObj["PaymentTypeID"]);
                        // Only refund payment types appear here. A RetainedCredit record is
                        // included only with a negative Total, which is exactly the case
                        // getPayments skips. Such a record therefore lands here instead of in
                        // Payments, provided the refund check accepts its type.
                        if (SdlPaymentType.IsRefund(mPayId))
                        {
                            if (mPayId != (int)Infrastructure.Common.Enums.PaymentTypeConsts.RetainedCredit || (Decimal.MinusOne * Convert.ToDecimal(mObj["Total"]) > 0))
                            {
                                mRow++;
                                mCol = 1;
                                int mResID = Convert.ToInt32(mObj["ResID"]);

                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DateCreated"]).ToString("dd/MM/yyyy"));
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DateEffective"]).ToString("dd/MM/yyyy"));
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, mResID > 0 ? mResID.ToString() : "");
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(mObj["Debtor"].ToString()) + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + mObj["GLCode"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + mObj["GLDesc"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + mObj["Reference"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["Qty"]));
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                // Totals are sign-flipped for display and summing: a Total of -80
                                // shows and adds 80.
                                excelView.setCellValue(mRow, mCol, Convert.ToDecimal(mObj["Total"]) * -1);
                                grandTotal += Convert.ToDecimal(mObj["Total"]) * -1;
                            }
                        }
                    }
                }

                // The refund total joins the overall total before the Total row is written.
                AccGrandTotal += grandTotal;
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                mRow++;
                mRow++;
                mRow++;
                grandTotal = 0;
                // refundIsSet now tracks whether the Gratuity Paid heading has been written. It
                // starts false so the heading appears once, above the first gratuity row.
                refundIsSet = false;

                foreach (JObject mObj in mObjList)
                {
                    if (mayShow(mObj))
                    {
                        mExpId = Convert.ToInt32(mObj["ExpenseTypeID"]);

                        // Gratuity rows are expense records rather than payments: PaymentTypeID
                        // zero or less and one of the three gratuity expense types.
                        if (Convert.ToInt32(mObj["PaymentTypeID"]) <= 0 && (mExpId == (int)Infrastructure.Common.Enums.ExpenseTypeConsts.GratuityPaidCash || mExpId == (int)Infrastructure.Common.Enums.ExpenseTypeConsts.GratuityPaidCreditCard || mExpId == (int)Infrastructure.Common.Enums.ExpenseTypeConsts.GratuityPaidBankTransfer))
                        {
                            // Heading and column titles are written lazily. With no gratuity rows,
                            // the section shows only a Total row of 0, in columns 11 and 12.
                            if (!refundIsSet)
                            {
                                refundIsSet = true;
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
                            int mResID = Convert.ToInt32(mObj["ResID"]);

                            excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DateCreated"]).ToString("dd/MM/yyyy"));
                            excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DateEffective"]).ToString("dd/MM/yyyy"));
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, mResID > 0 ? mResID.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(mObj["Debtor"].ToString()) + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mObj["GLCode"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mObj["GLDesc"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mObj["Reference"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["Qty"]));
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            // Same sign flip as refunds: a Total of -20 adds 20.
                            excelView.setCellValue(mRow, mCol, Convert.ToDecimal(mObj["Total"]) * -1);
                            grandTotal += Convert.ToDecimal(mObj["Total"]) * -1;
                        }
                    }
                }
                AccGrandTotal += grandTotal;
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                mRow++;
                mRow++;
                mRow++;

                // Commission Paid always writes its heading, unlike the gratuity section.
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
                foreach (JObject mObj in mObjList)
                {
                    if (mayShow(mObj))
                    {
                        mExpId = Convert.ToInt32(mObj["ExpenseTypeID"]);


                        // Picks expense records with no payment type and the Commissions expense
                        // type.
                        if (Convert.ToInt32(mObj["PaymentTypeID"]) <= 0 && mExpId == (int)Infrastructure.Common.Enums.ExpenseTypeConsts.Commissions)
                        {
                            mRow++;
                            mCol = 1;
                            int mResID = Convert.ToInt32(mObj["ResID"]);

                            excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DateCreated"]).ToString("dd/MM/yyyy"));
                            excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["DateEffective"]).ToString("dd/MM/yyyy"));
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, mResID > 0 ? mResID.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(mObj["Debtor"].ToString()) + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mObj["GLCode"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mObj["GLDesc"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mObj["Reference"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["Qty"]));
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol, Convert.ToDecimal(mObj["Total"]) * -1);
                            grandTotal += Convert.ToDecimal(mObj["Total"]) * -1;
                        }
                    }
                }
                AccGrandTotal += grandTotal;
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                mRow++;
                mRow++;
                mRow++;
                mCol = 1;
                excelView.setRowFontBold(mRow);
                // Allocated expenses use a 7-column layout without Effective Date, Comments,
                // Quantity, Tax or Excl. amounts, so the Total row lands in columns 6 and 7.
                excelView.setCellValue(mRow++, mCol, "Allocated Expenses from previous closes");
                excelView.setRowFontBold(mRow);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Created Date");
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                mObjList = new List<JObject>();
                // A separate query for expense allocations over the same export range and account.
                mObjList = (await SdlAccountingExports.ExpenseAllocations(false, mObjList, start, pExportId, mSelectedAccountID)).Item2;

                grandTotal = 0;
                foreach (JObject mObj in mObjList)
                {
                    if (mayShow(mObj))
                    {
                        int mResID = Convert.ToInt32(mObj["ResID"]);
                        mRow++;
                        mCol = 1;
                        excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["Date"]).ToString("dd/MM/yyyy"));
                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["InvoiceID"]));
                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, mResID > 0 ? mResID.ToString() : "");
                        excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(mObj["Debtor"].ToString()) + "\"");
                        // GL code and description are blank for export 1. Amounts keep their
                        // stored sign, unlike the payment and expense sections.
                        excelView.setCellValue(mRow, mCol++, exportID == 1 ? "" : "\"" + mObj["GLCode"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol++, exportID == 1 ? "" : "\"" + mObj["GLDesc"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol, Convert.ToDecimal(mObj["Total"]));
                        grandTotal += Convert.ToDecimal(mObj["Total"]);
                    }
                }
                AccGrandTotal += grandTotal;
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                // Six row steps leave five blank rows before Credit Notes.
                mRow++;
                mRow++;
                mRow++;
                mRow++;
                mRow++;
                mRow++;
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

                mObjList = new List<JObject>();
                List<JObject> mObjListStock = new List<JObject>();
                // Credit notes are always listed line by line, whatever pSummarise says; only the
                // list in Item2 is read.
                mObjList = (await SdlAccountingExports.CreditNotes(false, mObjList, mObjListStock, mReportType != reportType.Summary, start, pExportId, mSelectedAccountID, false, true)).Item2;
                grandTotal = 0;
                foreach (JObject mObj in mObjList)
                {
                    if (mayShow(mObj))
                    {
                        foreach (JObject mLine in mObj["Lines"])
                        {
                            int mResID = Convert.ToInt32(mObj["ResID"]);

                            mCol = 1;
                            mRow++;
                            // In Summary the row takes the note's Date and writes an empty
                            // Effective Date. The column is still filled, so this section keeps 12
                            // columns in both layouts.
                            excelView.setCellValue(mRow, mCol++, mReportType == reportType.Summary ? Convert.ToDateTime(mObj["Date"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(mLine["Created"]).ToString("dd/MM/yyyy"));
                            excelView.setCellValue(mRow, mCol++, mReportType == reportType.Summary ? "" : Convert.ToDateTime(mLine["Effective"]).ToString("dd/MM/yyyy"));
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mObj["InvoiceID"]));
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, mResID > 0 ? mResID.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(mObj["Debtor"].ToString()) + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mLine["Code"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mLine["Description"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + mLine["Comments"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(mLine["Quantity"]));
                            // Tax, exclusive and total amounts are negated: a line Total of 50
                            // shows and adds -50, lowering the overall total.
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(mLine["Tax"]) * -1);
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(mLine["Exclusive"]) * -1);
                            excelView.setCellValue(mRow, mCol, Convert.ToDecimal(mLine["Total"]) * -1);
                            grandTotal += Convert.ToDecimal(mLine["Total"]) * -1;
                        }
                    }
                }
                AccGrandTotal += grandTotal;
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                mRow++;
                mRow++;
                mRow++;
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

                mObjList = new List<JObject>();
                // This query returns a tuple whose pObjList member holds the supplier invoices.
                mObjList = (await SdlAccountingExports.SupplierInvoices(false, mObjList, start, pExportId, mSelectedAccountID, true)).pObjList;
                grandTotal = 0;
                foreach (JObject mObj in mObjList)
                {
                    if (mayShow(mObj))
                    {
                        // One row per supplier invoice, with tax, exclusive and inclusive amounts
                        // summed over its Lines. An invoice with no lines writes a row of zeros.
                        mRow++;
                        mCol = 1;
                        decimal cTotalTaxInc = 0;
                        decimal cTotalTaxExclusive = 0;
                        decimal cTotalTax = 0;
                        foreach (JObject mLine in mObj["Lines"])
                        {
                            cTotalTaxInc += Convert.ToDecimal(mLine["Total"]);
                            cTotalTaxExclusive += Convert.ToDecimal(mLine["Exclusive"]);
                            cTotalTax += Convert.ToDecimal(mLine["Tax"]);
                        }
                        excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(mObj["Date"]).ToString("dd/MM/yyyy"));

                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, "\"" + mObj["OrderNumber"]?.ToString() + "\"");

                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, "");

                        excelView.setCellValue(mRow, mCol++, "\"" + mObj["SupplierName"]?.ToString() + "\"");
                        // GL code, description, comment and quantity cells are empty because the
                        // lines are merged.
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, cTotalTax);
                        excelView.setCellValue(mRow, mCol++, cTotalTaxExclusive);
                        excelView.setCellValue(mRow, mCol, cTotalTaxInc);
                        grandTotal += cTotalTaxInc;
                    }
                }
                // The supplier total is kept apart: it is never added to AccGrandTotal and appears
                // as its own figure at the end.
                decimal mSuppTotal = grandTotal;
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                // Uses mCol + 1 without moving mCol, so the Total, Grand Total, Closing Balance
                // and Suppliers Total labels share column 10, with their values in column 11.
                excelView.setCellValue(mRow, mCol, "Total");
                excelView.setCellValue(mRow, mCol + 1, grandTotal);
                mRow++;
                mRow++;
                mRow++;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Grand Total");
                excelView.setCellValue(mRow++, mCol + 1, AccGrandTotal);
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Closing Balance");
                // The closing balance is the opening balance plus every customer-side section:
                // pOpenBal 1000 and AccGrandTotal 250 give 1250.
                excelView.setCellValue(mRow++, mCol + 1, openBal + AccGrandTotal);
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Suppliers Total");
                excelView.setCellValue(mRow, mCol + 1, mSuppTotal);

                // The finished sheet, headings and description go to the converter with pCloseDate
                // as both dates; its viewer model is the method's result.
                ReportConverter.FromExcelReport reportConverter = new ReportConverter.FromExcelReport(excelView, header, subHeader, description, pCloseDate, pCloseDate, false);
                return reportConverter.GetReportViewer();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not generate report", ex);
            }
        }

        /// <summary>
        /// Record filter used by every section. Records flagged PostSupplierPayment are always
        /// hidden. With no account selected, everything else shows. With one selected, only records
        /// whose AccID equals it show; a record lacking AccID counts as -1 and is hidden.
        /// </summary>
        private bool mayShow(JObject pObj)
        {
            if (pObj["PostSupplierPayment"] != null && Convert.ToBoolean(pObj["PostSupplierPayment"]))
            {
                return false;
            }
            int mAccId = -1;
            if (pObj["AccID"] != null)
            {
                mAccId = Convert.ToInt32(pObj["AccID"]);
            }
            if (mSelectedAccountID <= 0)
            {
                return true;
            }
            if (mSelectedAccountID != mAccId)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sums Tax, Exclusive and Total across a Lines token for one merged invoice row; an empty
        /// array yields three zeros.
        /// </summary>
        private void getOneLine(JToken pLines, out decimal tax, out decimal excl, out decimal total)
        {
            tax = 0;
            excl = 0;
            total = 0;

            foreach (JToken mLine in pLines)
            {
                tax += Convert.ToDecimal(mLine["Tax"]);
                excl += Convert.ToDecimal(mLine["Exclusive"]);
                total += Convert.ToDecimal(mLine["Total"]);
            }

        }

        /// <summary>
        /// Labels a null or empty debtor as "Casual Sale"; any other text passes through unchanged.
        /// </summary>
        private string getDebtor(string pDebtor)
        {
            if (String.IsNullOrEmpty(pDebtor)) { return "Casual Sale"; }
            return pDebtor;
        }

        /// <summary>
        /// All groups account, guest and casual balances under shared names. Guests keeps only
        /// reservation debtors without an account, each listed per reservation.
        /// </summary>
        private enum debtorType {All, Guests }
        /// <summary>
        /// Overload used by the report: it starts a fresh debtor list and groups in All mode.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, ref decimal pAccGrandTotal, DateTime pCloseDate)
        {
            List<Debtor> mDebtors = new List<Debtor>();
            getPayments(pIsDeposit, ref pRow, ref pCol, pExcelView, pObjList, ref pAccGrandTotal, ref mDebtors, debtorType.All, pCloseDate);
        }

        /// <summary>
        /// Writes one payment section and adds its total to pAccGrandTotal. pIsDeposit picks
        /// deposits, meaning records with a reservation whose effective date is after pCloseDate;
        /// otherwise it picks everything else. Each record written is also merged into pDebtors
        /// through addDebtor. A null pExcelView skips all writing but still computes totals and
        /// debtors. pRow and pCol are the caller's cursor, advanced in place.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, ref decimal pAccGrandTotal, ref List<Debtor> pDebtors, debtorType pDebtorType, DateTime pCloseDate)
        {
            // A 14-column layout, wider than the other sections, adding Bank Date and Invoice
            // Date.
            if (pExcelView != null)
            {
                pCol = 1;
                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow++, pCol, (pIsDeposit ? "Deposit" : "Other") + " Payments Received");
                pExcelView.setRowFontBold(pRow);
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Created Date");
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Effective Date");
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Bank Date");
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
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
                pExcelView.setCellValue(pRow, pCol, "Amount (Incl.)");
            }
            int mInvId = -1; int mResId = -1;
            Debtor mDebtor;
            decimal mGrand = 0;
            int mPayId = -1;
            foreach (JObject mObj in pObjList)
            {
                if(mayShow(mObj))
                {
                    mPayId = Convert.ToInt32(mObj["PaymentTypeID"]);
                    // Records with no payment type are expenses, left to the gratuity and
                    // commission sections.
                    if (mPayId > 0)
                    {
                        // Refund types are excluded unless they are RetainedCredit. A
                        // RetainedCredit with a negative Total is skipped here, because the
                        // Refunds loop accepts exactly that case.
                        if (mPayId == (int)Infrastructure.Common.Enums.PaymentTypeConsts.RetainedCredit || !SdlPaymentType.IsRefund(mPayId))
                        {
                            if (mPayId == (int)Infrastructure.Common.Enums.PaymentTypeConsts.RetainedCredit && (Decimal.MinusOne * Convert.ToDecimal(mObj["Total"]) > 0))
                            {
                                continue;
                            }
                            else
                            {
                                DateTime mExEffDate = Convert.ToDateTime(mObj["DateEffective"]);
                                mResId = Convert.ToInt32(mObj["ResID"]);
                                // The deposit and other split is exclusive. With pCloseDate at the
                                // end of a day, a payment for reservation 42 effective the next
                                // day is a deposit. The same payment effective earlier is "other",
                                // and a payment with no reservation is always "other".
                                if (pIsDeposit)
                                {
                                    if (mResId <= 0) continue;
                                    if (mExEffDate <= Convert.ToDateTime(pCloseDate)) continue;
                                }
                                else
                                {
                                    if (mResId > 0 && mExEffDate > Convert.ToDateTime(pCloseDate)) continue;
                                }
                                mInvId = Convert.ToInt32(mObj["InvoiceID"]);

                                if (pExcelView != null)
                                {
                                    pRow++;
                                    pCol = 1;
                                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(mObj["DateCreated"]).ToString("dd/MM/yyyy"));
                                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(mObj["DateEffective"]).ToString("dd/MM/yyyy"));
                                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(mObj["BankDate"]).ToString("dd/MM/yyyy"));
                                    // IssueDateString is written as given, not reformatted like
                                    // the other dates.
                                    pExcelView.setCellValue(pRow, pCol++, mObj["IssueDateString"]);
                                    pExcelView.setCellFormatText(pRow, pCol);
                                    pExcelView.setCellValue(pRow, pCol++, mInvId > 0 ? mInvId.ToString() : "");
                                    pExcelView.setCellFormatText(pRow, pCol);
                                    pExcelView.setCellValue(pRow, pCol++, mResId > 0 ? mResId.ToString() : "");
                                    pExcelView.setCellValue(pRow, pCol++, "\"" + getDebtor(mObj["Debtor"].ToString()) + "\"");
                                    pExcelView.setCellValue(pRow, pCol++, "\"" + mObj["GLCode"]?.ToString() + "\"");
                                    pExcelView.setCellValue(pRow, pCol++, "\"" + mObj["GLDesc"]?.ToString() + "\"");
                                    pExcelView.setCellValue(pRow, pCol++, "\"" + mObj["Reference"]?.ToString() + "\"");
                                    pExcelView.setCellValue(pRow, pCol++, mObj["Qty"]);
                                    pExcelView.setCellValue(pRow, pCol++, "");
                                    pExcelView.setCellValue(pRow, pCol++, "");
                                    // Total is sign-flipped as in refunds: -300 shows and adds
                                    // 300.
                                    pExcelView.setCellValue(pRow, pCol, Convert.ToDecimal(mObj["Total"]) * -1);
                                }
                                mGrand += Convert.ToDecimal(mObj["Total"]) * -1;
                                // Each payment that passes the filters also becomes a debtor
                                // entry, merged by addDebtor.
                                mDebtor = new Debtor();
                                mDebtor.Balance = Convert.ToDecimal(mObj["Total"]) * -1;
                                mDebtor.Name = getDebtor(mObj["Debtor"].ToString());
                                mDebtor.ReservationID = Convert.ToInt32(mObj["ResID"]);
                                mDebtor.AccountID = Convert.ToInt32(mObj["AccID"]);
                                addDebtor(ref pDebtors, mDebtor, pDebtorType);
                            }
                        }
                    }
                }
            }
            // The section total reaches the caller's overall total whether or not a sheet was
            // given.
            pAccGrandTotal += mGrand;

            if (pExcelView != null)
            {
                pRow++;
                // After the header or the last row pCol is 14, so "Total" goes in column 13 and
                // the amount in column 14.
                pCol--;
                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, pCol++, "Total");
                pExcelView.setCellValue(pRow, pCol, mGrand);
            }
        }

        /// <summary>
        /// Merges a payment into pDebtors by debtor identity, adding its Balance to a matching
        /// entry or appending it. In Guests mode, account debtors and debtors without a reservation
        /// are dropped, and the name gets the reservation ID appended. In All mode, a debtor with
        /// neither ID is renamed "Casual Sales" and one with only a reservation becomes "Guest
        /// Control".
        /// </summary>
        private void addDebtor(ref List<Debtor> pDebtors, Debtor pDebtor, debtorType pDebtorType)
        {
            if (pDebtorType == debtorType.Guests)
            {
                if (pDebtor.AccountID > 0) { return; }
                if (pDebtor.ReservationID <= 0) { return; }
                pDebtor.Name = pDebtor.Name + " - " + pDebtor.ReservationID.ToString();
            }
            else if (pDebtorType == debtorType.All)
            {
                if (pDebtor.AccountID <= 0 && pDebtor.ReservationID <= 0)
                {
                    pDebtor.Name = "Casual Sales";
                }
                else if (pDebtor.AccountID <= 0 && pDebtor.ReservationID > 0)
                {
                    pDebtor.Name = "Guest Control";
                }
            }
            // A null list is replaced, and the new list reaches the caller through ref.
            if (pDebtors == null)
            {
                pDebtors = new List<Debtor>();
            }
            if (pDebtors.Count <= 0)
            {
                pDebtors.Add(pDebtor);
            }
            else
            {
                bool mFound = false; Debtor mDebtor;
                // An account debtor matches the same AccountID. A reservation-only debtor matches
                // the "Guest Control" entry in All mode, or the same ReservationID in Guests mode.
                // A debtor with neither ID matches the first entry that also has neither. In All
                // mode, reservations 7 and 9 paying 50 and 30 merge into one "Guest Control" entry
                // of 80.
                for (int i = 0; i < pDebtors.Count; i++)
                {
                    if (pDebtor.AccountID > 0)
                    {
                        if (pDebtors[i].AccountID != pDebtor.AccountID) continue;
                    }
                    else if (pDebtor.ReservationID > 0)
                    {
                        if (pDebtorType == debtorType.All)
                        {
                            if (pDebtors[i].Name != "Guest Control") continue;
                        }
                        else
                        {
                            if (pDebtors[i].ReservationID != pDebtor.ReservationID) continue;
                        }
                    }
                    else if (pDebtors[i].AccountID > 0 || pDebtors[i].ReservationID > 0) continue;

                    // The first match absorbs the balance, and the updated entry is stored back
                    // into its list slot before the loop ends.
                    mDebtor = pDebtors[i];
                    mFound = true;
                    mDebtor.Balance += pDebtor.Balance;
                    pDebtors[i] = mDebtor;
                    break;
                }
                if (!mFound)
                {
                    pDebtors.Add(pDebtor);
                }
            }
        }
    }
}
