/*
 * Builds the "Invoiced Transactions by GL Codes" spreadsheet: invoiced transactions for the active
 * venue within a date range, totalled per GL account in four sections for products, levies,
 * expenses and payments. GetInvoiceTransByGLCodeReport stores the period, formats the four sheet
 * columns and calls getInvByGLCode. That method runs the single SQL batch built by loadGLTotals
 * and writes each section through printGLHeader, printGLLine and printGLTotals. These printers
 * share the mRow and mCol cursors, so each one starts where the previous one stopped. The finished
 * sheet is converted into a ReportModel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using System;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using ClosedXML.Excel;
using BelraBex;

namespace TorteBex.Invoices
{
    public class InvoiceTransByGLCode
    {
        /// <summary>
        /// The sheet being built; a new one is created on each report call.
        /// </summary>
        private ClosedXML mExcelView;
        private DateTime mStartDate, mEndDate;
        private int mByDate;

        public async Task<ReportModel> GetInvoiceTransByGLCodeReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            mExcelView = new ClosedXML("Invoiced Transactions by GL Codes");
            mStartDate = pStartDate;
            // Moves the end to the last second of its day, so an end given at 15:00 still includes
            // everything up to 23:59:59 that day; the query compares both bounds inclusively.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            mByDate = pByDate;

            var tDescription = new List<string>
            {
                "This report lists all invoiced transactions for the period selected.",
                "The effective or creation date can be used as the selection criteria.",
                "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
                "Transactions are summarised as specified in the table “Map GL codes”  table with totals for Sales (Charges), Expenses (COS) and Receipts (payments) at the end of each section.",
            };

            // Column 1 is text, 30 wide; columns 2 to 4 use the currency format, 17 wide,
            // right-aligned; all four use font size 8. mCol ends at 5 here, and each printer
            // resets it to 1.
            mExcelView.setColFormat(mCol, "@"); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left); mExcelView.setColWidth(mCol++, 30);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 17);

            await getInvByGLCode();

            // The unadjusted start and end dates are passed on for the report header.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, "Invoiced Transactions by GL Codes", tDescription, pStartDate, pEndDate);
        }

        /// <summary>
        /// Only EffectiveDate is tested in loadGLTotals; CreatedDate and Cancelled both select the
        /// creation date.
        /// </summary>
        enum ByDate
        {
            EffectiveDate,
            CreatedDate,
            Cancelled
        }

        
        /// <summary>
        /// Sheet column cursor, starting at 1; each printer resets it before writing a row.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Next sheet row to write; all printers share it and only move it forward.
        /// </summary>
        private int mRow = 1;
		
		/// <summary>
		/// Array position is the Kind number used in the SQL and in the result rows, and also the
		/// section order. Column names the SdTransactions and SdlGLCodes column that links a
		/// transaction to a GL code of that kind.
		/// </summary>
		private static readonly (string Header, string Column)[] GLKinds = new (string, string)[]
        {
            ("Products", "ProductID"),
            ("Levies", "LevyID"),
            ("Expenses", "ExpenseTypeID"),
            ("Payments", "PaymentTypeID"),
        };

        private async Task getInvByGLCode()
        {
            // Table 0 holds one row per kind and GL account (Kind, Ord, GLAccount, Tax, Amount);
            // table 1 holds one row per kind with the totals of transactions that match no GL
            // code.
            DataSet tDataSet = await loadGLTotals();
            DataTable tGLLines = tDataSet.Tables[0];
            DataTable tNullTotals = tDataSet.Tables[1];

            for (int i = 0; i < GLKinds.Length; i++)
            {
                // Ord comes from ROW_NUMBER, which is a bigint, hence ToInt64; sorting by it lists
                // accounts in account order.
                var tThisGLLines = tGLLines.Rows.Cast<DataRow>().Where(R => Convert.ToInt32(R[0]) == i).OrderBy(R => Convert.ToInt64(R[1])).ToList();
                // A kind with no GL accounts configured gets no section, even if it has unmapped
                // transactions.
                if (tThisGLLines.Count != 0)
                {
                    decimal tTotalTax = 0, tTotalAmount = 0;
                    printGLHeader(GLKinds[i].Header);
                    foreach (DataRow R in tThisGLLines)
                    {
					    printGLLine(DBUtils.SQLObjectGetString(R[2]).Trim(), DBUtils.SQLObjectGetDecimal(R[3]), DBUtils.SQLObjectGetDecimal(R[4]), ref tTotalTax, ref tTotalAmount);
                    }

                    // First always finds a row, because the unmapped-total query is an aggregate
                    // without GROUP BY and returns one row per kind even when nothing matches.
                    DataRow tNullRow = tNullTotals.Rows.Cast<DataRow>().First(R => Convert.ToInt32(R[0]) == i);
                    printGLLine("Unspecified", DBUtils.SQLObjectGetDecimal(tNullRow[1]), DBUtils.SQLObjectGetDecimal(tNullRow[2]), ref tTotalTax, ref tTotalAmount);

                    printGLTotals(tTotalTax, tTotalAmount);
                }
            }


        }

        private async Task<DataSet> loadGLTotals()
        {
		    // 0 (EffectiveDate) filters on the invoice issue date, and any other value on the
		    // creation date; the chosen column is used for both bounds.
		    string tDateField = mByDate == (int)ByDate.EffectiveDate ? "SdInvoices.IssueDate" : "SdInvoices.DateCreated";

            string tRoutesSQL = "";
            string tGLLinesSQL = "";
            string tOtherTotalsSQL = "";

            for (int i = 0; i < GLKinds.Length; i++)
            {
                string tColumn = GLKinds[i].Column;

                // Distinct GL accounts configured for this kind, numbered from 1 in account order;
                // Ord later links summed lines back to their account.
                tRoutesSQL += (i > 0 ? " UNION ALL" : "") +
                    " SELECT " + i + " AS Kind, ROW_NUMBER() OVER (ORDER BY GLAccount) AS Ord, GLAccount FROM" +
                    " (SELECT DISTINCT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE " + tColumn + " IS NOT NULL AND GLAccount IS NOT NULL) D";

                // Joins each account back to its GL code rows on the trimmed account text, then to
                // the transactions carrying that code's ID. UNION rather than UNION ALL drops
                // duplicate rows, so a transaction reached through two code rows of one account
                // counts once.
                tGLLinesSQL += (i > 0 ? " UNION" : "") +
                    " SELECT N.Kind, N.Ord, T.TransactionID, T.Tax1, T.Amount" +
                    " FROM #GLAccounts N" +
                    " INNER JOIN SdlGLCodes G WITH (NOLOCK) ON G.GLAccount = LTRIM(RTRIM(N.GLAccount)) AND G." + tColumn + " IS NOT NULL" +
                    " INNER JOIN #GLTransactions T ON T." + tColumn + " = G." + tColumn +
                    " WHERE N.Kind = " + i;

                // Totals the transactions whose ID for this kind matches no GL code. For a
                // transaction with NULL in this column NOT IN yields unknown, so that transaction
                // is left out of the unspecified total.
                tOtherTotalsSQL += (i > 0 ? " UNION ALL" : "") +
                    " SELECT " + i + " AS Kind, SUM(T.Tax1) AS Tax, SUM(T.Amount) AS Amount" +
                    " FROM #GLTransactions T" +
                    " WHERE T." + tColumn + " NOT IN (SELECT G." + tColumn + " FROM SdlGLCodes G WITH (NOLOCK) WHERE G." + tColumn + " IS NOT NULL)";
            }

            // True when the invoice links cover the whole transaction amount; magnitudes are
            // compared so that negative amounts work too.
            string tEntireAmountSQL = "ABS(SUM(SxInvoiceTransaction.Amount)) >= ABS(SdTransactions.Amount)";

			// Fills #GLTransactions with one row per qualifying transaction. Full coverage keeps
			// the transaction's own amount and tax; otherwise only the linked part is used and tax
			// is prorated, so 100 with tax 15 and 40 linked gives amount 40 and tax 6. NULLIF
			// turns a zero amount into NULL instead of a division error. With NOCOUNT on, only the
			// two final SELECTs return result sets.
			string tSQL = @"SET NOCOUNT ON;

					SELECT
						SdTransactions.TransactionID, CASE WHEN " + tEntireAmountSQL + @" THEN SdTransactions.Amount ELSE SUM(SxInvoiceTransaction.Amount) END AS Amount,
						CASE WHEN " + tEntireAmountSQL + @" THEN SdTransactions.Tax1 ELSE SUM(CAST(CAST(SdTransactions.Tax1 AS decimal(19, 4)) * SxInvoiceTransaction.Amount / NULLIF(SdTransactions.Amount, 0) AS money)) END AS Tax1,
						SdTransactions.ProductID, SdTransactions.LevyID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID
					INTO #GLTransactions
					FROM SdTransactions WITH (NOLOCK)
					INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID
					INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID
					WHERE " + tDateField + @" >= @StartDate AND " + tDateField + @" <= @EndDate
						AND SdInvoices.IsCancelled = @IsCancelled AND SxInvoiceTransaction.IsCancelled = @LinkIsCancelled AND SdInvoices.VenueID = @VenueID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = @VenueID
					GROUP BY
						SdTransactions.TransactionID, SdTransactions.Amount, SdTransactions.Tax1,
						SdTransactions.ProductID, SdTransactions.LevyID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID;

					SELECT Kind, Ord, GLAccount INTO #GLAccounts FROM (" + tRoutesSQL + @") A;

					SELECT
						N.Kind, N.Ord, N.GLAccount,
						M.Tax, M.Amount
					FROM #GLAccounts N
					LEFT JOIN (SELECT Kind, Ord, SUM(Tax1) AS Tax, SUM(Amount) AS Amount FROM (" + tGLLinesSQL + @") U GROUP BY Kind, Ord) M ON M.Kind = N.Kind AND M.Ord = N.Ord;

					" + tOtherTotalsSQL + @";

					DROP TABLE #GLAccounts; DROP TABLE #GLTransactions;";

            // The start bound is cut to midnight. Both cancellation flags are false, so cancelled
            // invoices and cancelled links are excluded.
            List<DBParam> tParams = new List<DBParam>
            {
                new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date },
                new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate },
                new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = BelraBex.SdlCache.ActiveVenue.VenueID },
                new DBParam { Name = "@IsCancelled", DBType = DbType.Boolean, Value = false },
                new DBParam { Name = "@LinkIsCancelled", DBType = DbType.Boolean, Value = false }
            };

            DataSet tReturn = await HelperClass.GetDataSet2(tSQL, tParams);

		    // Fewer than the two expected result sets raises an error instead of printing an empty
		    // report.
		    if (tReturn == null || tReturn.Tables.Count < 2)
		    {
		        throw new Exception("The Invoiced Transactions by GL Codes report could not load its transactions.");
		    }
            
            return tReturn;
        }

        private void printGLLine(string pName, decimal pTax, decimal pAmount, ref decimal pTotalTax, ref decimal pTotalAmount) 
        {
            // Adds to the running totals before the zero check, so the tax on a skipped line still
            // counts.
            pTotalTax += pTax; pTotalAmount += pAmount;

            // Lines with a zero amount print nothing. Excluding tax is amount minus tax, so 115
            // with tax 15 shows 100.
            if (pAmount == 0)
            {
                return;
            }

            mCol = 1;

            mExcelView.setCellValue(mRow, mCol++, pName);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, pAmount - pTax);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, pTax);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol++, pAmount);
        }

        private void printGLTotals(decimal pTotalTax, decimal pTotalAmount)
        {
            mCol = 1;

            // The totals row is bold; the final mRow++ leaves one empty row before the next
            // section.
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Totals");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, pTotalAmount - pTotalTax);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, pTotalTax);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol++, pTotalAmount);

            mRow++;
        }

        private void printGLHeader(string pName)
        {
            // Writes the section name on its own bold row, then a bold caption row passed to
            // addRowToColumnHeadersRange; lines start on the row below it.
            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pName);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Name");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Excluding Tax"); 
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol++, "Amount");
        }
    }
}
