/*
 * Builds a one-section report for a date range that lists invoices, each with its transaction
 * lines and a total. Build calls loadLines, which runs one SQL batch filtering invoices on the
 * chosen date field, and hands the rows to addLines. addLines walks the rows in invoice order and
 * emits header, detail and total rows through addRow. addRow formats amounts with the venue
 * currency format set up in the constructor. The cancelled flag given at construction chooses
 * cancelled or live invoices and decides whether cancelled transaction links are dropped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using ExcelNumberFormat;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;

namespace TorteBex.Invoices
{
    internal sealed class InvoiceAuditTrail
    {
        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        private const string TextFormat = "General";

        /// <summary>
        /// Character widths of the text and amount columns; addRow scales each by 9, giving 360 and
        /// 153.
        /// </summary>
        private static readonly int[] ColumnWidths = { 40, 17 };

        /// <summary>
        /// Chooses whether cancelled or non-cancelled invoices are reported; when false, cancelled
        /// transaction links are also excluded in loadLines.
        /// </summary>
        private readonly bool mIsCancelled;
        private readonly string mCurrencyFormat;
        private readonly NumberFormat mCurrencyFormatter;
        private readonly ReportBuilder mBuilder = new ReportBuilder();

        public InvoiceAuditTrail(bool pIsCancelled)
        {
            mIsCancelled = pIsCancelled;
            // The same format string is used twice: its parsed form renders the amount text, and
            // the raw string is stored on each amount cell.
            mCurrencyFormat   = ClosedXML.BuildCurrencyFormat(GarletorCache.ActiveVenue.CurrencySymbol);
            mCurrencyFormatter = new NumberFormat(mCurrencyFormat);
        }

        /// <summary>
        /// The integer pByDate passed to Build is compared against these values to pick the date
        /// column and whether cancellation details are printed.
        /// </summary>
        private enum ByDate
        {
            EffectiveDate = 0,
            CreatedDate = 1,
            Cancelled = 2
        }

        public async Task<ReportModel> Build(string pHeader, List<string> pDescription, DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            ReportModel report = new ReportModel(pHeader, new List<string>(), pDescription, pStartDate, pEndDate, false);
            ReportModel.Section section = mBuilder.NewSection();

            // The rows arrive sorted by invoice, which the grouping in addLines depends on.
            DataTable lines = await loadLines(pStartDate, pEndDate, pByDate);
            addLines(section, lines, pByDate);

            report.AddSection(section);
            return report;
        }

        private void addLines(ReportModel.Section pSection, DataTable pLines, int pByDate)
        {
            // Zero means no invoice has been started yet, so no Total is written before the first
            // header.
            int currentInvoiceID = 0;
            decimal runningTotal = 0m;

            foreach (DataRow row in pLines.Rows)
            {
                int invoiceID = DBUtils.SQLObjectGetId(row[0]);

                // On a change of invoice, close the previous one off with a total and
                // start the new one with its own header.
                if (invoiceID != currentInvoiceID)
                {
                    // For example, rows for invoices 5, 5 and 7 give: header 5, two lines, Total,
                    // blank row, then header 7, and so on.
                    if (currentInvoiceID != 0)
                    {
                        addRow(pSection, "Total", runningTotal, pBold:true);
                        addRow(pSection, "", null, pBold:false);
                        runningTotal = 0m;
                    }

                    addRow(pSection, "Invoice No. " + invoiceID, null, pBold:true);
                    addRow(pSection, DBUtils.SQLObjectGetString(row[1]).Trim() + " - Generated on : " + DBUtils.SQLObjectGetDateTime(row[2]).ToString("dd/MM/yyyy") + " - By: " + DBUtils.SQLObjectGetString(row[3]).Trim(), null, pBold:false);

                    // Columns 4 to 6 carry the cancel date, the canceller's name and the reason;
                    // they are printed only when filtering by cancel date.
                    if (pByDate == (int)ByDate.Cancelled)
                    {
                        addRow(pSection, "Cancelled on : " + DBUtils.SQLObjectGetDateTime(row[4]).ToString("dd/MM/yyyy") + " - By: " + DBUtils.SQLObjectGetString(row[5]).Trim() + " - Reason: " + DBUtils.SQLObjectGetString(row[6]).Trim(), null, pBold:false);
                    }
                }

                // Column 7 is the transaction comment and column 8 the linked amount, which is
                // summed into the invoice total.
                decimal amount = DBUtils.SQLObjectGetDecimal(row[8]);
                addRow(pSection, DBUtils.SQLObjectGetString(row[7]).Trim(), amount, pBold:false);
                runningTotal += amount;

                currentInvoiceID = invoiceID;
            }

            // Close the last invoice off.
            if (currentInvoiceID != 0)
            {
                addRow(pSection, "Total", runningTotal, pBold:true);
            }
        }

        private void addRow(ReportModel.Section pSection, string pText, decimal? pAmount, bool pBold)
        {
            // A null amount gives empty text, which is used for header and spacer rows.
            string amountText = pAmount.HasValue ? mCurrencyFormatter.Format((double)pAmount.Value, CultureInfo.InvariantCulture) : "";

            // The first call on an empty section creates the two columns from its text and amount,
            // so that call's content becomes the column headings instead of a data row.
            if (pSection.Columns.Count == 0)
            {
                pSection.Columns.Add(mBuilder.NewColumn(pText, true, false, FontColor, BackColor, 0, 0, ColumnWidths[0] * 9, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, new List<int>()));
                pSection.Columns.Add(mBuilder.NewColumn(amountText, true, false, FontColor, BackColor, 0, 0, ColumnWidths[1] * 9, 1, ReportBuilder.XLDrawingHorizontalAlignment.right, new List<int>()));
            }
            else
            {
                var row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
                row.Cells.Add(mBuilder.NewCell(pText, -1, ReportModel.EntityTypeEnum.None, pBold, false, FontColor, BackColor, 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, TextFormat, "", false));
                row.Cells.Add(mBuilder.NewCell(amountText, -1, ReportModel.EntityTypeEnum.None, pBold, false, FontColor, BackColor, 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.right, mCurrencyFormat, "", false));
                pSection.Rows.Add(row);
            }
        }

        private async Task<DataTable> loadLines(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            string dateClause = "";
            // Each of the three ByDate values picks which invoice date column bounds the range.
            if (pByDate == (int)ByDate.EffectiveDate)
            {
                dateClause = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            }
            else if (pByDate == (int)ByDate.CreatedDate)
            {
                dateClause = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            }
            else if (pByDate == (int)ByDate.Cancelled)
            {
                // The temp table holds the matching invoice IDs; the second query joins back to
                // them and orders by InvoiceID first, so each invoice's lines are contiguous.
                dateClause = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";
            }

            // Pick up the invoices first (filtered on whichever date the user selected and
            // whether they are cancelled), then pull the invoice + transaction lines for
            // those invoices.
            string sp = "SET NOCOUNT ON; " +
                        "SELECT SdInvoices.InvoiceID INTO #Invoices FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.IsCancelled = @InvoiceIsCancelled AND " + dateClause + "; " +
                        "SELECT SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated, " +
                        " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, " +
                        " SdInvoices.CancelDate, " +
                        " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName, " +
                        " SdInvoices.CancelReason, " +
                        " SdTransactions.Comments, SxInvoiceTransaction.Amount " +
                        "FROM #Invoices I " +
                        "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = I.InvoiceID " +
                        "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID = I.InvoiceID " +
                        "INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.TransactionID = SxInvoiceTransaction.TransactionID" +
                        (mIsCancelled ? "" : " WHERE SxInvoiceTransaction.IsCancelled = @LinkIsCancelled") + " " +
                        "ORDER BY SdInvoices.InvoiceID,SdTransactions.ProductID,SdTransactions.LevyID, SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID,SdTransactions.TransactionID,SxInvoiceTransaction.LinkID; " +
                        "DROP TABLE #Invoices;";

            // The end bound is the last second of the end day, for example 31/03 becomes 31/03
            // 23:59:59, so the whole end day is included. @LinkIsCancelled is always sent but only
            // referenced when the link filter is added.
            List<DBParam> parms = new List<DBParam>
            {
                new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) },
                new DBParam { Name = "@InvoiceIsCancelled", DBType = DbType.Boolean, Value = mIsCancelled },
                new DBParam { Name = "@LinkIsCancelled", DBType = DbType.Boolean, Value = false }
            };

            var data = await HelperClass.GetDataSet2(sp, parms);
            // A missing data set or missing table throws; an empty first table is returned and
            // yields an empty section.
            if (data == null || data.Tables.Count < 1)
            {
                throw new Exception("The audit trail report could not load its invoice lines.");
            }

            return data.Tables[0];
        }
    }
}
