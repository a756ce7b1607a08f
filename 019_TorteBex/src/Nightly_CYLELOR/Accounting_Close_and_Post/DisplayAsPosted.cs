/*
 * Builds an accounting-export spreadsheet for one export ID and converts it into a report model.
 * Invoiced sales and retained credits come first, followed by deposit and other payments, refunds,
 * gratuity and commission expenses, expense allocations, credit notes and supplier invoices; each
 * block is fetched through SdlAccountingExports and written as a titled block with its own total
 * row. DisplayAsPostedReport drives the layout through a ClosedXML wrapper and moves a shared row
 * and column cursor held in the mRow and mCol fields. getPayments receives that cursor by
 * reference, so the caller carries on below whatever it wrote. Every written record first passes
 * mayShow, and getDebtor fills in blank debtor names. A running accounting total collects the
 * inclusive totals of every block except supplier invoices, and the sheet ends with a grand total
 * and a closing balance built from the opening balance passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Infrastructure.Common.Models;
using BelraBex;

namespace TorteBex.Accounting_Close_and_Post
{
    /// <summary>
    /// Holds the sheet wrapper and its write cursor as instance state. Each DisplayAsPostedReport
    /// call rebuilds both from scratch, and the private helpers read or advance that state while
    /// the sheet is laid out.
    /// </summary>
    public class DisplayAsPosted
    {
        /// <summary>
        /// Layout modes. Summary gives one date column per row and shows the invoice reference in
        /// the Comments column. Any other mode adds an Effective Date column and uses per-line
        /// created dates. The report method only ever selects Summary.
        /// </summary>
        enum reportType { Detailed, Summary, Selected };
        /// <summary>
        /// Grouping mode for addDebtor. All folds account-less reservation debtors into one "Guest
        /// Control" entry and account-less, reservation-less ones into "Casual Sales". Guests keeps
        /// one entry per reservation and drops every other debtor.
        /// </summary>
        enum debtorType { All, Guests };
        /// <summary>
        /// The worksheet being built. It is created anew for each report and handed to the report
        /// converter at the end.
        /// </summary>
        ClosedXML excelView;
        /// <summary>
        /// 1-based write cursor into excelView. getPayments receives both fields by reference, so
        /// its row and column moves carry straight back here.
        /// </summary>
        int mCol, mRow;

        /// <summary>
        /// Lays out the whole export for pExportId and returns the converted report. pSummarise
        /// collapses sales to one row per invoice and claims to one row per debtor. pGuestOnly
        /// keeps only reservation records without an account (see mayShow). pOpenBal plus the
        /// accumulated total gives the closing balance. pPrevCloseDate only feeds the description
        /// text; pCloseDate also splits deposits from other payments and goes to the converter.
        /// </summary>
        public async Task<ReportModel> DisplayAsPostedReport(int pExportId, bool pSummarise, bool pGuestOnly, DateTime pCloseDate,
            DateTime pPrevCloseDate, decimal pOpenBal)
        {
            // Fixed at Summary, so every test against Summary below takes the summary branch. That
            // means a single Issue Date column, due dates instead of line dates, and the invoice
            // or credit Reference instead of line comments.
            reportType lReportType = reportType.Summary;
            int lExportID = pExportId;

            // Create the Report Title and Description
            List<String> lDescription = new List<string>();
            String lHeader = "Accounting Exports Report";
            lDescription.Add("This report shows all the data that was exported to your accounting system for the selected period that was closed off");
            // Export 1 is described as everything up to the close. Any other export starts one
            // second after the previous close, e.g. a previous close at 23:59:59 gives a start of
            // 00:00:00 on the following day.
            lDescription.Add("Period Closed Off : " + (lExportID == 1 ? "Up until " + pCloseDate.ToString() : pPrevCloseDate.AddSeconds(1).ToString() + " to " + pCloseDate.ToString()));

            // Create the ExcelView
            excelView = new ClosedXML("Accounting Exports Report");
            // Row 1 holds only the export ID line.
            mCol = 1; mRow = 1;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, "Export ID : " + lExportID.ToString());
            // Two steps leave row 2 empty, so the "Invoiced Sales" heading lands on row 3 and the
            // column titles on row 4.
            mRow++; mRow++;
            // Running inclusive, exclusive and tax totals for the sales and claims blocks.
            // lGrandTotalIncl is later reset and reused as the per-block total of each following
            // section.
            decimal lGrandTotalIncl = 0;
            decimal lGrandTotalExcl = 0;
            decimal lGrandTotalTax = 0;

            // Any exception from fetching data or writing cells is caught below and rethrown with
            // a fixed message.
            try
            {
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Invoiced Sales");
                excelView.setRowFontBold(mRow);
                // While writing the sales titles, this header also sets width, font size,
                // alignment and number format for whole columns. These settings stay in force for
                // every later block unless another call changes them.
                excelView.setColWidth(mCol, 10);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, lReportType == reportType.Summary ? "Issue Date" : "Created Date");
                // Skipped in Summary. Invoice Nr then sits in column 2, and the header ends with
                // Amount (Incl.) in column 11.
                if (lReportType != reportType.Summary)
                {
                    excelView.setColWidth(mCol, 10);
                    excelView.setColFontSize(mCol, 8);
                    excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(mRow, mCol++, "Effective Date");
                }
                excelView.setColWidth(mCol, 10);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setColWidth(mCol, 11);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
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
                excelView.setColWidth(mCol, 20);
                excelView.setColFontSize(mCol, 8);
                // The Tax, Amount (Excl.) and Amount (Incl.) columns get the wrapper's currency
                // format, so the decimal values written below display as money.
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setColWidth(mCol, 20);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                excelView.setColWidth(mCol, 20);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                // mCol is not advanced after the last title and stays on the Amount (Incl.)
                // column. Row writes end on that same column, and the Totals block steps back from
                // it.
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");
                // Columns past the sales header (12 to 14 in Summary) are formatted as currency
                // too. The payment blocks write 14 columns and the refund and credit-note blocks
                // write 12, with their amounts in those positions.
                excelView.setColWidth(mCol + 1, 20);
                excelView.setColFontSize(mCol + 1, 8);
                excelView.setColFormat(mCol + 1, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol + 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                excelView.setColWidth(mCol + 2, 20);
                excelView.setColFontSize(mCol + 2, 8);
                excelView.setColFormat(mCol + 2, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol + 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                excelView.setColWidth(mCol + 3, 20);
                excelView.setColFontSize(mCol + 3, 8);
                excelView.setColFormat(mCol + 3, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol + 3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

                #region "Sales"

                // sales
                var lObjList = new List<JObject>();
                (bool lFromCache, List<JObject> lObjList, string lAPIPath) lInvoicesResult = await SdlAccountingExports.TaxInvoices(false, !pSummarise, pExportId, pExportId, -1, false, false);
                // Keeps only the invoice objects from the returned tuple; the cache flag and API
                // path are not read.
                lObjList = lInvoicesResult.lObjList;

                // Summary is not Detailed, so lOneLine simply mirrors pSummarise.
                bool lOneLine = (lReportType != reportType.Detailed && pSummarise == true ? true : false);

                // Each invoice carries a Lines array. An invoice whose array is empty produces no
                // row in either mode.
                foreach (JObject lInvoice in lObjList)
                {
                    if (mayShow(lInvoice, pGuestOnly))
                    {
                        // A ResID of zero or less leaves the Folio Nr cell blank on this invoice's
                        // rows.
                        int lResvID = Convert.ToInt32(lInvoice["ResID"]);
                        foreach (JToken line in lInvoice["Lines"])
                        {
                            mCol = 1; mRow++;
                            // In one-line mode the first line triggers a single row holding the
                            // invoice's summed amounts, and the break below ends the line loop, so
                            // each invoice appears once. The first line's Created value only
                            // decides which date branch runs.
                            if (lOneLine)
                            {
                                decimal lTax = 0;
                                decimal lExcl = 0;
                                decimal lTotal = 0;
                                // getOneLine totals Tax, Exclusive and Total over all lines. For
                                // example, lines of 100 + 15 tax and 50 + 7.50 tax give excl 150,
                                // tax 22.50, total 172.50.
                                getOneLine(lInvoice["Lines"], out lTax, out lExcl, out lTotal);
                                // With no Created value the due date is used. Outside Summary, the
                                // Effective Date cell is left empty by stepping past it.
                                if (line["Created"] == null)
                                {
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(lInvoice["DueDate"]).ToString("dd/MM/yyyy"));
                                    if (lReportType != reportType.Summary)
                                    {
                                        mCol++;
                                    }
                                }
                                else
                                {
                                    excelView.setCellValue(mRow, mCol++, lReportType != reportType.Summary ? Convert.ToDateTime(line["Created"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(lInvoice["DueDate"]).ToString("dd/MM/yyyy"));
                                    if (lReportType != reportType.Summary)
                                    {
                                        excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(line["Effective"]).ToString("dd/MM/yyyy"));
                                    }
                                }
                                // The text format "@" is applied to the cell before the invoice
                                // number is written. The folio cell gets the same format.
                                excelView.setCellFormat(mRow, mCol, "@");
                                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(lInvoice["InvoiceID"]));
                                excelView.setCellFormat(mRow, mCol, "@");
                                excelView.setCellValue(mRow, mCol++, lResvID > 0 ? lResvID.ToString() : "");
                                // Debtor names are wrapped in literal double quotes, as are the
                                // code, description and comment texts below. The quotes become
                                // part of the cell text.
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(lInvoice["Debtor"].ToString()) + "\"");
                                // GL Code, GL Description, Comments and Quantity stay blank on a
                                // summed row, since it stands for every line of the invoice.
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, lTax);
                                excelView.setCellValue(mRow, mCol++, lExcl);
                                excelView.setCellValue(mRow, mCol, lTotal);
                                // Summed rows feed the same three grand totals as detailed rows,
                                // so the Total row agrees with whichever layout was used.
                                lGrandTotalIncl += lTotal; lGrandTotalExcl += lExcl; lGrandTotalTax += lTax;
                                break;
                            }
                            else
                            {
                                // Detailed branch: one row per invoice line, with the same date,
                                // number and debtor handling as the one-line branch.
                                if (line["Created"] == null)
                                {
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(lInvoice["DueDate"]).ToString("dd/MM/yyyy"));
                                    if (lReportType != reportType.Summary)
                                    {
                                        mCol++;
                                    }
                                }
                                else
                                {
                                    excelView.setCellValue(mRow, mCol++, lReportType != reportType.Summary ? Convert.ToDateTime(line["Created"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(lInvoice["DueDate"]).ToString("dd/MM/yyyy"));
                                    if (lReportType != reportType.Summary)
                                    {
                                        excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(line["Effective"]).ToString("dd/MM/yyyy"));
                                    }
                                }
                                excelView.setCellFormat(mRow, mCol, "@");
                                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(lInvoice["InvoiceID"]));
                                excelView.setCellFormat(mRow, mCol, "@");
                                excelView.setCellValue(mRow, mCol++, lResvID > 0 ? lResvID.ToString() : "");
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(lInvoice["Debtor"].ToString()) + "\"");
                                // Export 1 leaves GL codes blank, and outside Summary it also
                                // blanks line comments.
                                excelView.setCellValue(mRow, mCol++, lExportID == 1 ? "" : "\"" + line["Code"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + line["Description"]?.ToString() + "\"");
                                // In Summary the Comments column shows the invoice Reference
                                // instead of the line comments.
                                excelView.setCellValue(mRow, mCol++, lReportType != reportType.Summary ? (lExportID == 1 ? "" : "\"" + line["Comments"]?.ToString() + "\"") : "\"" + lInvoice["Reference"]?.ToString() + "\"");
                                // Quantity is converted to an integer, so a fractional quantity is
                                // rounded by Convert.ToInt32.
                                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(line["Quantity"]));
                                excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(line["Tax"]));
                                excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(line["Exclusive"]));
                                excelView.setCellValue(mRow, mCol, Convert.ToDecimal(line["Total"]));

                                // The grand totals add the same raw line values that were just
                                // written, so the Total row matches the sum of the visible cells.
                                lGrandTotalIncl += Convert.ToDecimal(line["Total"]);
                                lGrandTotalTax += Convert.ToDecimal(line["Tax"]);
                                lGrandTotalExcl += Convert.ToDecimal(line["Exclusive"]);
                            }
                        }
                    }
                }

                #endregion

                #region "Claim / Sales Adjustment"

                // Claims
                lObjList = new List<JObject>();
                (bool lFromCache, List<JObject> lObjList, string lAPIPath) lCreditsResult = await SdlAccountingExports.RetainedCredits(false, lObjList, pExportId, pExportId, -1);
                // RetainedCredits is handed a fresh empty list; only the list in the returned
                // tuple is used afterwards.
                lObjList = lCreditsResult.lObjList;

                // Debtor names already written in one-line mode. The key is the name after
                // getDebtor, so every blank debtor shares the one "Casual Sale" key.
                List<string> lDebtorsDone = new List<string>();
                foreach (JObject credit in lObjList)
                {
                    if (mayShow(credit, pGuestOnly))
                    {
                        int lResvID = Convert.ToInt32(credit["ResID"]);
                        // Resolved once here because one-line mode uses it both as the grouping
                        // key and as the written name.
                        string lDebtor = getDebtor(credit["Debtor"].ToString());
                        // In one-line mode only the first credit seen for a debtor name writes a
                        // row. Later credits for that name are skipped, because the scan below
                        // already added their amounts into that row.
                        if (lOneLine)
                        {
                            // one line per debtor
                            if (lDebtorsDone.Contains(lDebtor))
                            {
                                continue;
                            }
                            lDebtorsDone.Add(lDebtor);
                        }
                        mCol = 1; mRow++;
                        if (lOneLine)
                        {
                            decimal lTax = 0;
                            decimal lExcl = 0;
                            decimal lTotal = 0;
                            // Scans the full credit list for the same debtor name and sums
                            // ReportTax and ReportTotal. Exclusive is derived as total minus tax,
                            // e.g. totals 115 and 230 with tax 15 and 30 give tax 45, excl 300,
                            // total 345.
                            foreach (JObject other in lObjList)
                            {
                                if (getDebtor(other["Debtor"].ToString()) == lDebtor)
                                {
                                    lTax += Convert.ToDecimal(other["ReportTax"]);
                                    lExcl += Convert.ToDecimal(other["ReportTotal"]) - Convert.ToDecimal(other["ReportTax"]);
                                    lTotal += Convert.ToDecimal(other["ReportTotal"]);
                                }
                            }
                            // Date, invoice number and folio number on the grouped row all come
                            // from the first credit for that debtor.
                            if (credit["DateCreated"] == null)
                            {
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(credit["Date"]).ToString("dd/MM/yyyy"));
                                if (lReportType != reportType.Summary)
                                {
                                    mCol++;
                                }
                            }
                            else
                            {
                                excelView.setCellValue(mRow, mCol++, lReportType != reportType.Summary ? Convert.ToDateTime(credit["DateCreated"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(credit["Date"]).ToString("dd/MM/yyyy"));
                                if (lReportType != reportType.Summary)
                                {
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(credit["DateEffective"]).ToString("dd/MM/yyyy"));
                                }
                            }
                            excelView.setCellFormat(mRow, mCol, "@");
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(credit["InvoiceID"]));
                            excelView.setCellFormat(mRow, mCol, "@");
                            excelView.setCellValue(mRow, mCol++, lResvID > 0 ? lResvID.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + lDebtor + "\"");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, lTax);
                            excelView.setCellValue(mRow, mCol++, lExcl);
                            excelView.setCellValue(mRow, mCol, lTotal);
                            // The grouped amounts feed the grand totals once per debtor, matching
                            // the single row written.
                            lGrandTotalIncl += lTotal; lGrandTotalExcl += lExcl; lGrandTotalTax += lTax;
                        }
                        else
                        {
                            // Detailed credit row: one per credit, with exclusive again derived as
                            // ReportTotal minus ReportTax.
                            if (credit["DateCreated"] == null)
                            {
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(credit["Date"]).ToString("dd/MM/yyyy"));
                                if (lReportType != reportType.Summary)
                                {
                                    mCol++;
                                }
                            }
                            else
                            {
                                excelView.setCellValue(mRow, mCol++, lReportType != reportType.Summary ? Convert.ToDateTime(credit["DateCreated"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(credit["Date"]).ToString("dd/MM/yyyy"));
                                if (lReportType != reportType.Summary)
                                {
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(credit["DateEffective"]).ToString("dd/MM/yyyy"));
                                }
                            }
                            excelView.setCellFormat(mRow, mCol, "@");
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(credit["InvoiceID"]));
                            excelView.setCellFormat(mRow, mCol, "@");
                            excelView.setCellValue(mRow, mCol++, lResvID > 0 ? lResvID.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(credit["Debtor"].ToString()) + "\"");
                            // Credits read GLCode and Qty where invoice lines read Code and
                            // Quantity.
                            excelView.setCellValue(mRow, mCol++, lExportID == 1 ? "" : "\"" + credit["GLCode"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + credit["Description"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, lReportType != reportType.Summary ? (lExportID == 1 ? "" : "\"" + credit["Comments"]?.ToString() + "\"") : "\"" + credit["Reference"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(credit["Qty"]));
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(credit["ReportTax"]));
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(credit["ReportTotal"]) - Convert.ToDecimal(credit["ReportTax"]));
                            excelView.setCellValue(mRow, mCol, Convert.ToDecimal(credit["ReportTotal"]));

                            // The inclusive, tax and derived exclusive values added here are the
                            // same ones written to the row.
                            lGrandTotalIncl += Convert.ToDecimal(credit["ReportTotal"]);
                            lGrandTotalTax += Convert.ToDecimal(credit["ReportTax"]);
                            lGrandTotalExcl += Convert.ToDecimal(credit["ReportTotal"]) - Convert.ToDecimal(credit["ReportTax"]);
                        }
                    }
                }

                #endregion

                #region "Totals"

                // lAccGrandTotal starts from the inclusive sales-plus-claims total. It then
                // collects each following block total except supplier invoices.
                decimal lAccGrandTotal = lGrandTotalIncl;
                mRow++;
                // mCol sits on Amount (Incl.) (column 11 in Summary) after the header or any row.
                // Stepping back three puts "Total" under Quantity and the three sums under Tax,
                // Excl. and Incl.
                mCol--; mCol--; mCol--;

                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol++, lGrandTotalTax);
                excelView.setCellValue(mRow, mCol++, lGrandTotalExcl);
                excelView.setCellValue(mRow, mCol, lGrandTotalIncl);

                // Three row steps leave two empty rows between blocks; the same spacing is
                // repeated throughout.
                mRow++; mRow++; mRow++;
                lObjList = new List<JObject>();
                (bool lFromCache, List<JObject> lObjList, string lAPIPath) lPaymentsResult = await SdlAccountingExports.Payments(false, lObjList, pExportId, pExportId, -1, false);
                // One Payments fetch feeds the deposit, other-payment, refund, gratuity and
                // commission blocks, each of which filters the same list differently.
                lObjList = lPaymentsResult.lObjList;

                #region "Deposits"

                // Deposits are reservation payments whose effective date is after pCloseDate.
                // mRow, mCol and lAccGrandTotal come back moved and increased.
                getPayments(true, ref mRow, ref mCol, excelView, lObjList, ref lAccGrandTotal, pCloseDate, pGuestOnly);

                #endregion

                mRow++; mRow++; mRow++;

                #region "Payments"

                // Other payments are everything not counted as a deposit: payments without a
                // reservation, and reservation payments effective on or before the close.
                getPayments(false, ref mRow, ref mCol, excelView, lObjList, ref lAccGrandTotal, pCloseDate, pGuestOnly);

                #endregion

                mRow++; mRow++; mRow++;

                // getPayments leaves mCol on its last column, so it is reset to 1 before the
                // refunds heading.
                mCol = 1;

                #region "Refunds"

                excelView.setRowFontBold(mRow);
                // Refund rows use a 12-column layout with both created and effective dates, unlike
                // the Summary sales header.
                excelView.setCellValue(mRow++, mCol, "Refunds");
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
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

                // Reused as the refunds block total.
                lGrandTotalIncl = 0;
                foreach (JObject refund in lObjList)
                {
                    if (mayShow(refund, pGuestOnly))
                    {
                        // Refunds are picked out with SdlPaymentType.IsRefund on the payment type;
                        // getPayments skips these same records.
                        if (SdlPaymentType.IsRefund(Convert.ToInt32(refund["PaymentTypeID"])))
                        {
                            mRow++; mCol = 1;
                            int lResvID = Convert.ToInt32(refund["ResID"]);
                            excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(refund["DateCreated"]).ToString("dd/MM/yyyy"));
                            excelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                            excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(refund["DateEffective"]).ToString("dd/MM/yyyy"));
                            excelView.setCellFormatText(mRow, mCol);
                            // Invoice Nr is always blank for refunds, and Tax and Excl. are blank
                            // a few cells further on.
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, lResvID > 0 ? lResvID.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(refund["Debtor"].ToString()) + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + refund["GLCode"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + refund["GLDesc"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + refund["Reference"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(refund["Qty"]));
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            // The stored Total is negated before it is shown and summed, e.g. a
                            // stored 200 appears as -200 and adds -200 to the block total.
                            excelView.setCellValue(mRow, mCol, Convert.ToDecimal(refund["Total"]) * -1);
                            lGrandTotalIncl += Convert.ToDecimal(refund["Total"]) * -1;
                        }
                    }
                }

                // The refunds total joins the running accounting total before the gratuity block
                // reuses lGrandTotalIncl.
                lAccGrandTotal += lGrandTotalIncl;

                mRow++;
                // mCol stays on column 12 whether or not a refund row was written. Stepping back
                // one puts the label in column 11 and the sum in column 12.
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, lGrandTotalIncl);

                #endregion

                mRow++; mRow++; mRow++;

                #region "Gratuity Paid"

                // Gratuity rows are payment-list records whose PaymentTypeID is zero or less and
                // whose ExpenseTypeID is 17, 18 or 19.
                lGrandTotalIncl = 0;
                bool haveExpenses = false;
                foreach (JObject refund in lObjList)
                {
                    if (mayShow(refund, pGuestOnly))
                    {
                        int lExpenseType = Convert.ToInt32(refund["ExpenseTypeID"]);
                        if (Convert.ToInt32(refund["PaymentTypeID"]) <= 0)
                        {
                            if (lExpenseType == 18 || lExpenseType == 19 || lExpenseType == 17)
                            {
                                // The heading is written only when the first matching record turns
                                // up. With no match there is no heading, but the Total row below
                                // is still written and shows 0.
                                if (!haveExpenses)
                                {
                                    haveExpenses = true;
                                    mCol = 1;
                                    excelView.setRowFontBold(mRow);
                                    excelView.setCellValue(mRow++, mCol, "Gratuity Paid");
                                    excelView.setRowFontBold(mRow);
                                    excelView.setCellValue(mRow, mCol++, "Created Date");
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
                                mRow++; mCol = 1;
                                int lResvID = Convert.ToInt32(refund["ResID"]);
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(refund["DateCreated"]).ToString("dd/MM/yyyy"));
                                excelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(refund["DateEffective"]).ToString("dd/MM/yyyy"));
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, lResvID > 0 ? lResvID.ToString() : "");
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(refund["Debtor"].ToString()) + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + refund["GLCode"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + refund["GLDesc"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + refund["Reference"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(refund["Qty"]));
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol, Convert.ToDecimal(refund["Total"]) * -1);
                                // Negated and summed in the same way as refunds.
                                lGrandTotalIncl += Convert.ToDecimal(refund["Total"]) * -1;
                            }
                        }
                    }
                }

                lAccGrandTotal += lGrandTotalIncl;

                mRow++;
                // With no gratuity rows, mCol is still on column 12 from the refunds total, so the
                // label again lands in column 11.
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, lGrandTotalIncl);

                #endregion

                mRow++; mRow++; mRow++;

                #region "Commission Paid"

                mCol = 1;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Commission Paid");
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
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

                // Commission rows are records with PaymentTypeID of zero or less and ExpenseTypeID
                // 6. Unlike gratuity, the heading above is written even when nothing matches.
                lGrandTotalIncl = 0;
                foreach (JObject refund in lObjList)
                {
                    if (mayShow(refund, pGuestOnly))
                    {
                        int lExpenseType = Convert.ToInt32(refund["ExpenseTypeID"]);
                        if (Convert.ToInt32(refund["PaymentTypeID"]) <= 0)
                        {
                            if (lExpenseType == 6)
                            {
                                mRow++; mCol = 1;
                                int lResvID = Convert.ToInt32(refund["ResID"]);
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(refund["DateCreated"]).ToString("dd/MM/yyyy"));
                                excelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(refund["DateEffective"]).ToString("dd/MM/yyyy"));
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, lResvID > 0 ? lResvID.ToString() : "");
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(refund["Debtor"].ToString()) + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + refund["GLCode"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + refund["GLDesc"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + refund["Reference"]?.ToString() + "\"");
                                excelView.setCellValue(mRow, mCol++, Convert.ToInt32(refund["Qty"]));
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                // Negated in the same way as refunds and gratuity.
                                excelView.setCellValue(mRow, mCol, Convert.ToDecimal(refund["Total"]) * -1);
                                lGrandTotalIncl += Convert.ToDecimal(refund["Total"]) * -1;
                            }
                        }
                    }
                }

                // The commission total joins the running accounting total.
                lAccGrandTotal += lGrandTotalIncl;

                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, lGrandTotalIncl);

                #endregion

                mRow++; mRow++; mRow++;
                mCol = 1;

                #region "Allocated Expenses from previous closes"

                excelView.setRowFontBold(mRow);
                // This block has only seven columns and no Effective Date, so its Total falls in
                // columns 6 and 7.
                excelView.setCellValue(mRow++, mCol, "Allocated Expenses from previous closes");
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                lObjList = new List<JObject>();
                (bool lFromCache, List<JObject> lObjList, string lAPIPath) lAllocationsResult = await SdlAccountingExports.ExpenseAllocations(false, lObjList, pExportId, pExportId, -1);
                // Allocations come from a separate ExpenseAllocations fetch, replacing the payment
                // list in lObjList.
                lObjList = lAllocationsResult.lObjList;

                lGrandTotalIncl = 0;
                foreach (JObject refund in lObjList)
                {
                    if (mayShow(refund, pGuestOnly))
                    {

                        mRow++; mCol = 1;
                        int lResvID = Convert.ToInt32(refund["ResID"]);
                        excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(refund["Date"]).ToString("dd/MM/yyyy"));
                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, Convert.ToInt32(refund["InvoiceID"]));
                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, lResvID > 0 ? lResvID.ToString() : "");
                        excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(refund["Debtor"].ToString()) + "\"");
                        // For export 1 both GL code and description are left blank.
                        excelView.setCellValue(mRow, mCol++, lExportID == 1 ? "" : "\"" + refund["GLCode"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol++, lExportID == 1 ? "" : "\"" + refund["GLDesc"]?.ToString() + "\"");
                        // Allocation totals are written and summed as stored, without the negation
                        // used by the payment-list blocks.
                        excelView.setCellValue(mRow, mCol, Convert.ToDecimal(refund["Total"]));
                        lGrandTotalIncl += Convert.ToDecimal(refund["Total"]);
                    }
                }

                lAccGrandTotal += lGrandTotalIncl;

                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, lGrandTotalIncl);

                mRow++; mRow++; mRow++;

                #endregion

                // Together with the three rows already advanced after the allocations total, this
                // leaves five empty rows before Credit Notes.
                mRow++; mRow++; mRow++;

                #region "Credit Notes"

                mCol = 1;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Credit Notes");
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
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

                lObjList = new List<JObject>();
                List<JObject> lPayObjList = new List<JObject>();
                (bool lFromCache, List<JObject> lObjList, List<JObject> lPayObjList, string lAPIPath) lCreditNotesResult = await SdlAccountingExports.CreditNotes(false, lObjList, lPayObjList, true, pExportId, pExportId, -1, false, true);
                // The credit-note invoices come back in lObjList; each is written one row per
                // entry in its Lines array.
                lObjList = lCreditNotesResult.lObjList;
                lPayObjList = lCreditNotesResult.lPayObjList;

                lGrandTotalIncl = 0;
                foreach (JObject invoice in lObjList)
                {
                    if (mayShow(invoice, pGuestOnly))
                    {
                        foreach (JToken line in invoice["Lines"])
                        {
                            int lResvID = Convert.ToInt32(invoice["ResID"]);
                            mCol = 1; mRow++;
                            // In Summary the date comes from the credit note's Date, and the
                            // Effective Date cell is written empty.
                            excelView.setCellValue(mRow, mCol++, lReportType != reportType.Summary ? Convert.ToDateTime(line["Created"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(invoice["Date"]).ToString("dd/MM/yyyy"));
                            excelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                            excelView.setCellValue(mRow, mCol++, lReportType != reportType.Summary ? Convert.ToDateTime(line["Effective"]).ToString("dd/MM/yyyy") : "");
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(invoice["InvoiceID"]));
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, lResvID > 0 ? lResvID.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(invoice["Debtor"].ToString()) + "\"");
                            // Code, description and comments are shown in every mode; no export-1
                            // blanking applies here.
                            excelView.setCellValue(mRow, mCol++, "\"" + line["Code"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + line["Description"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + line["Comments"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(line["Quantity"]));
                            // Tax, exclusive and inclusive amounts are all negated, but only the
                            // inclusive one feeds the block total.
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(line["Tax"]) * -1);
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(line["Exclusive"]) * -1);
                            excelView.setCellValue(mRow, mCol, Convert.ToDecimal(line["Total"]) * -1);
                            lGrandTotalIncl += Convert.ToDecimal(line["Total"]) * -1;
                        }
                    }
                }

                // The credit-note total is the last amount added to lAccGrandTotal.
                lAccGrandTotal += lGrandTotalIncl;

                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, lGrandTotalIncl);

                #endregion

                mRow++; mRow++; mRow++;

                #region "Supplier Invoices"

                mCol = 1;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Supplier Invoices");
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
                excelView.setCellValue(mRow, mCol++, "Order Number");
                // The third column is left untitled and stays empty on every supplier row, which
                // keeps Supplier Name in column 4 as Debtor is in the Summary sales layout.
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "Supplier Name");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol++, "Comments");
                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                lObjList = new List<JObject>();
                (bool lFromCache, List<JObject> lObjList, string lAPIPath) lSuppliersResult = await SdlAccountingExports.SupplierInvoices(false, lObjList, pExportId, pExportId, -1, true);
                lObjList = lSuppliersResult.lObjList;

                lGrandTotalIncl = 0;
                foreach (JObject invoice in lObjList)
                {
                    if (mayShow(invoice, pGuestOnly))
                    {
                        // One row per supplier invoice, with its lines summed first; per-line GL
                        // details aren't shown.
                        mRow++; mCol = 1;
                        decimal lTotalIncl = 0;
                        decimal lTotalExcl = 0;
                        decimal lTotalTax = 0;
                        foreach (JToken line in invoice["Lines"])
                        {
                            lTotalIncl += Convert.ToDecimal(line["Total"]);
                            lTotalExcl += Convert.ToDecimal(line["Exclusive"]);
                            lTotalTax += Convert.ToDecimal(line["Tax"]);
                        }

                        excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(invoice["Date"]).ToString("dd/MM/yyyy"));
                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, "\"" + invoice["OrderNumber"]?.ToString() + "\"");
                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "\"" + invoice["SupplierName"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, lTotalTax);
                        excelView.setCellValue(mRow, mCol++, lTotalExcl);
                        excelView.setCellValue(mRow, mCol, lTotalIncl);
                        // Only the inclusive sum feeds the block total, which is kept apart from
                        // lAccGrandTotal.
                        lGrandTotalIncl += lTotalIncl;
                    }
                }

                // Supplier invoices are reported on their own line and are not part of the grand
                // total or the closing balance.
                decimal lSuppliersTotal = lGrandTotalIncl;

                mRow++;
                // After the header or a row mCol is on column 11. The label goes in column 10 and
                // the sum in column 11, written without moving mCol, so the closing lines below
                // reuse those two columns.
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Total");
                excelView.setCellValue(mRow, mCol + 1, lGrandTotalIncl);

                #endregion

                mRow++; mRow++; mRow++;

                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Grand Total");
                // The grand total sums sales, claims, both payment blocks, refunds, gratuity,
                // commission, allocations and credit notes.
                excelView.setCellValue(mRow++, mCol + 1, lAccGrandTotal);

                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Closing Balance");
                // Closing balance is the opening balance plus the grand total, e.g. an opening
                // balance of 1000 and a grand total of -250 give 750.
                excelView.setCellValue(mRow++, mCol + 1, pOpenBal + lAccGrandTotal);

                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Suppliers Total");
                excelView.setCellValue(mRow, mCol + 1, lSuppliersTotal);

                #endregion
            }
            catch (Exception e)
            {
                // Rewraps with a fixed message; the original exception is kept as the inner
                // exception.
                throw new Exception("Could not generate report", e);
            }
            // Converts the finished sheet with the header and description built at the start, an
            // empty list in the third position, and pCloseDate in both date positions.
            ReportConverter.FromExcelReport lRepCon = new ReportConverter.FromExcelReport(excelView, lHeader, new List<String>(), lDescription,
                pCloseDate, pCloseDate, false);
            return lRepCon.GetReportViewer();
        }

        /// <summary>
        /// Decides whether a record is written. Without pGuestOnly every record passes. With it, a
        /// record passes only when ResID is positive and AccID is missing or not positive, e.g.
        /// ResID 42 with no AccID passes, while ResID 42 with AccID 7, or ResID 0, does not.
        /// </summary>
        private bool mayShow(JObject pObj, bool pGuestOnly)
        {
            int lResID = -1;
            int lAccID = -1;
            int lReportAccID = -1;
            // A missing AccID keeps -1, which counts as no account.
            if (pObj["AccID"] != null)
            {
                lReportAccID = Convert.ToInt32(pObj["AccID"]);
            }
            if (pGuestOnly)
            {
                // A missing ResID keeps -1 and so fails the guest test.
                if (pObj["ResID"] != null)
                {
                    lResID = Convert.ToInt32(pObj["ResID"]);
                }
                if ((lResID <= 0) || (lReportAccID > 0))
                {
                    return false;
                }
            }
            // lAccID is never assigned after its -1 start, so this check returns true for every
            // record that got past the guest filter.
            if (lAccID <= 0)
            {
                return true;
            }
            return (lAccID == lReportAccID);
        }

        /// <summary>
        /// Sums Tax, Exclusive and Total across all lines into the out values. They start at zero,
        /// so an empty array yields three zeros.
        /// </summary>
        private void getOneLine(JToken pLines, out decimal tax, out decimal excl, out decimal total)
        {
            tax = 0;
            excl = 0;
            total = 0;

            foreach (JToken line in pLines)
            {
                tax += Convert.ToDecimal(line["Tax"]);
                excl += Convert.ToDecimal(line["Exclusive"]);
                total += Convert.ToDecimal(line["Total"]);
            }
        }

        /// <summary>
        /// Null or empty debtor names become "Casual Sale". addDebtor's own grouping label is the
        /// separate text "Casual Sales".
        /// </summary>
        private string getDebtor(string pDebtor)
        {
            if (string.IsNullOrEmpty(pDebtor))
                return "Casual Sale";
            return pDebtor;
        }

        /// <summary>
        /// Overload used by the report: it starts an empty debtor list and groups under All. The
        /// debtor list it builds stays local to this call.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, ref decimal pAccGrandTotal, DateTime pCloseDate, bool pGuestOnly)
        {
            List<Debtor> mDebtors = new List<Debtor>();
            getPayments(pIsDeposit, ref pRow, ref pCol, pExcelView, pObjList, ref pAccGrandTotal, ref mDebtors, debtorType.All, pCloseDate, pGuestOnly);
        }

        /// <summary>
        /// Writes one payment block and adds its negated total to pAccGrandTotal. pIsDeposit
        /// selects the deposit or other subset. When pExcelView is null nothing is written, but the
        /// total and the debtor list are still built. pRow and pCol end on the block's total row
        /// and last column.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, ref decimal pAccGrandTotal, ref List<Debtor> pDebtors,
            debtorType pDebtorType, DateTime pCloseDate, bool pGuestOnly)
        {
            if (pExcelView != null)
            {
                pCol = 1;
                pExcelView.setRowFontBold(pRow);
                // The heading reads "Deposit Payments Received" or "Other Payments Received". The
                // 14 columns include Bank Date and Invoice Date, which no other block has.
                pExcelView.setCellValue(pRow++, pCol, (pIsDeposit ? "Deposit" : "Other") + " Payments Received");
                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, pCol++, "Created Date");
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
                // Widths for Amount (Excl.) and Amount (Incl.), columns 13 and 14, are set here.
                pExcelView.setColWidth(pCol, 20);
                pExcelView.setCellValue(pRow, pCol++, "Amount (Excl.)");
                pExcelView.setColWidth(pCol, 20);
                pExcelView.setCellValue(pRow, pCol, "Amount (Incl.)");
            }
            // Block total only; the caller's running total is updated once, after the loop.
            decimal lGrandTotalIncl = 0;
            foreach (JObject payment in pObjList)
            {
                if (mayShow(payment, pGuestOnly))
                {
                    // The first shown record with PaymentTypeID of zero or less ends the whole
                    // loop, not just that record, so no later record is examined. Records of that
                    // kind are where the gratuity and commission blocks look for expenses.
                    if (Convert.ToInt32(payment["PaymentTypeID"]) <= 0)
                        break;

                    // Refund payments are left to the refunds block.
                    if (!SdlPaymentType.IsRefund(Convert.ToInt32(payment["PaymentTypeID"])))
                    {
                        DateTime lEffDate = Convert.ToDateTime(payment["DateEffective"]);
                        int lResvID = Convert.ToInt32(payment["ResID"]);
                        // Deposit test: a payment is kept only when ResID is positive and its
                        // effective date is after pCloseDate. With a close at 23:59:59, a
                        // reservation payment effective the next morning is a deposit, while one
                        // effective that evening is not.
                        if (pIsDeposit)
                        {
                            if (lResvID <= 0)
                            {
                                continue;
                            }
                            else if (lEffDate <= Convert.ToDateTime(pCloseDate))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Other test: a reservation payment is dropped only when effective
                            // after the close, so payments without a reservation are always kept
                            // here.
                            if (lResvID > 0)
                            {
                                if (lEffDate > Convert.ToDateTime(pCloseDate))
                                {
                                    continue;
                                }
                            }
                        }
                        int lInvID = Convert.ToInt32(payment["InvoiceID"]);
                        if (pExcelView != null)
                        {
                            // Each payment gets the next row; pRow is a ref parameter, so the
                            // caller's row moves with it.
                            pRow = pRow + 1; pCol = 1;
                            pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(payment["DateCreated"]).ToString("dd/MM/yyyy"));
                            // In both calls from the report pRow is passed as ref mRow, so mRow
                            // here is the same row being written.
                            pExcelView.setCellFormat(mRow, pCol, "dd/MM/yyyy");
                            pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(payment["DateEffective"]).ToString("dd/MM/yyyy"));
                            pExcelView.setCellFormat(mRow, pCol, "dd/MM/yyyy");
                            pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(payment["BankDate"]).ToString("dd/MM/yyyy"));
                            // IssueDateString is written as it arrives, without date parsing.
                            pExcelView.setCellValue(pRow, pCol++, payment["IssueDateString"]);
                            pExcelView.setCellFormatText(pRow, pCol);
                            pExcelView.setCellValue(pRow, pCol++, lInvID > 0 ? lInvID.ToString() : "");
                            pExcelView.setCellFormatText(pRow, pCol);
                            pExcelView.setCellValue(pRow, pCol++, lResvID > 0 ? lResvID.ToString() : "");
                            pExcelView.setCellValue(pRow, pCol++, "\"" + getDebtor(payment["Debtor"].ToString()) + "\"");
                            pExcelView.setCellValue(pRow, pCol++, "\"" + payment["GLCode"]?.ToString() + "\"");
                            pExcelView.setCellValue(pRow, pCol++, "\"" + payment["GLDesc"]?.ToString() + "\"");
                            pExcelView.setCellValue(pRow, pCol++, "\"" + payment["Reference"]?.ToString() + "\"");
                            // Qty goes in as the raw token, not converted to an integer as in the
                            // other blocks.
                            pExcelView.setCellValue(pRow, pCol++, payment["Qty"]);
                            pExcelView.setCellValue(pRow, pCol++, "");
                            pExcelView.setCellValue(pRow, pCol++, "");
                            // Only the inclusive cell gets a currency format on each row; Tax and
                            // Excl. stay blank.
                            pExcelView.setCellFormat(pRow, pCol, pExcelView.getCurrencyFormat());
                            pExcelView.setCellValue(pRow, pCol, Convert.ToDecimal(payment["Total"]) * -1);
                        }
                        // Totals are negated as elsewhere, e.g. a stored Total of 500 adds -500 to
                        // the block and later to pAccGrandTotal.
                        lGrandTotalIncl += Convert.ToDecimal(payment["Total"]) * -1;
                        // Every payment that passed the filters is also folded into pDebtors
                        // through addDebtor, with the same negated amount, its debtor name,
                        // reservation and account.
                        Debtor lDebtor = new Debtor();
                        lDebtor.Balance = Convert.ToDecimal(payment["Total"]) * -1;
                        lDebtor.Name = getDebtor(payment["Debtor"].ToString());
                        lDebtor.ReservationID = Convert.ToInt32(payment["ResID"]);
                        lDebtor.AccountID = Convert.ToInt32(payment["AccID"]);
                        addDebtor(ref pDebtors, lDebtor, pDebtorType);
                    }
                }
            }

            // The block total reaches the caller's running total even when pExcelView is null.
            pAccGrandTotal += lGrandTotalIncl;
            if (pExcelView != null)
            {
                pRow = pRow + 1;
                // pCol is on column 14 after the header or a row, so the label goes in column 13
                // and the total in column 14.
                pCol--;
                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, pCol++, "Total");
                // The total is written as a two-decimal string rather than as a number.
                pExcelView.setCellValue(pRow, pCol, lGrandTotalIncl.ToString("0.00"));
            }
        }

        /// <summary>
        /// Adds pDebtor's balance to the matching entry in pDebtors, or appends pDebtor when
        /// nothing matches. The name is rewritten first according to pDebtorType, so matching and
        /// display use the grouped name. A null list is created before use.
        /// </summary>
        private void addDebtor(ref List<Debtor> pDebtors, Debtor pDebtor, debtorType pDebtorType)
        {
            if (pDebtorType == debtorType.Guests)
            {
                // Guests are listed per reservation
                if ((pDebtor.AccountID <= 0) && (pDebtor.ReservationID > 0))
                {
                    pDebtor.Name = pDebtor.Name + " - " + pDebtor.ReservationID.ToString();
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (pDebtorType == debtorType.All)
                {
                    // Other - Guests / Casual with no transfer to other folio
                    if ((pDebtor.AccountID <= 0) && (pDebtor.ReservationID <= 0))
                    {
                        pDebtor.Name = "Casual Sales";
                    }
                    else
                    {
                        if ((pDebtor.AccountID <= 0) && (pDebtor.ReservationID > 0))
                        {
                            pDebtor.Name = "Guest Control";
                        }
                    }
                }
            }

            if (pDebtors == null)
                pDebtors = new List<Debtor>();
            // An empty list takes the first debtor unchanged.
            if (pDebtors.Count <= 0)
            {
                pDebtors.Add(pDebtor);
            }
            else
            {
                bool lAlreadyIn = false;
                // Matching rules: account debtors match on AccountID. In All mode, reservation
                // debtors match the entry named "Guest Control"; in Guests mode they match on
                // ReservationID. Debtors with neither match an entry that also has neither. For
                // example, in All mode guest payments of -100 and -50 end up as one Guest Control
                // entry with balance -150.
                for (int i = 0; i < pDebtors.Count; i++)
                {
                    // check for the debtor if in the collection
                    if (pDebtor.AccountID > 0)
                    {
                        if (pDebtors[i].AccountID != pDebtor.AccountID)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (pDebtor.ReservationID > 0)
                        {
                            if (pDebtorType == debtorType.All)
                            {
                                // Matching on the name puts every account-less reservation payment
                                // into the one Guest Control entry, whatever its reservation.
                                if (pDebtors[i].Name == "Guest Control")
                                {
                                    // Found the guest control in the collection                           
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (pDebtors[i].ReservationID != pDebtor.ReservationID)
                                {
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            if ((pDebtors[i].AccountID > 0) || (pDebtors[i].ReservationID > 0))
                            {
                                continue;
                            }
                        }
                    }

                    // debtor in the collection - add the balance
                    Debtor lDebtor = pDebtors[i];
                    lAlreadyIn = true;
                    lDebtor.Balance += pDebtor.Balance;
                    pDebtors[i] = lDebtor;
                    break;
                }
                // Appended as a new entry only when the scan found no match.
                if (!lAlreadyIn)
                {
                    // debtor doesn't exist in the collection, add it
                    pDebtors.Add(pDebtor);
                }
            }

        }
    }
}
