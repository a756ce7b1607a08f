/*
 * Builds the day-end management spreadsheet for one reconciliation ID and returns it as a report
 * model. The public method runs one grouped query over the transactions posted or reversed in that
 * reconciliation. It then walks the result table once per section, filtering each pass by a
 * different ID column, and writes rows through mExcelView using one-based row and column cursors
 * that every section advances. Section totals roll into a grand total and into summary totals.
 * Those summary totals are combined with extra queries for deposits, receipts and un-invoiced
 * reservation balances before the sheet is converted. getDayEndDate and getReceiptTotals are
 * awaited in turn along the way, and any failure surfaces as a single exception carrying the
 * original message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Day_End
{
    public class ManagementSummary
    {
        #region Totals
        private decimal mTotalExcl;
        private decimal mTotalVAT;
        private decimal mTotal;
        private decimal mGrandTotal;
        private decimal mTotalExpenses;
        private decimal mTotalReceipts;
        private decimal mTotalRefunds;
        private decimal mTotalCommission;
        private decimal mTotalGratuities;
        private decimal mTotalCreditNotes;
        private decimal mTotalSales;
        #endregion

        /// <summary>
        /// Spreadsheet being built; it is replaced with a new instance at the start of each report
        /// run, so each call starts from an empty sheet.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Day-end date used only in the report description header; it is set from getDayEndDate
        /// before the sheet is created.
        /// </summary>
        private DateTime mReconDate;

        /// <summary>
        /// Produces the whole report in one pass from top to bottom: the opening balance, then six
        /// category sections, a grand total, the closing balance, the management summary, and
        /// finally the reservation liabilities table. A non-numeric pReconID fails at
        /// Convert.ToInt32 and is wrapped by the catch at the end like any other error.
        /// </summary>
        public async Task<ReportModel> GetManagementBySummaryReport(string pReconID)
        {
            try
            {
                int aReconID = Convert.ToInt32(pReconID);
                // Positive rows are those posted in this reconciliation; rows that match only
                // through Reversed_SalesReconID are negated, so a reversal cancels out in the
                // day-end where it happens. For example, a 100.00 sale posted in day-end 5 and
                // reversed in day-end 7 shows +100.00 in report 5 and -100.00 in report 7. The
                // result columns by index are 0 Amount, 1 Tax1, 2 ExclTax (Amount minus Tax1, so
                // 115 and 15 give 100), 3 Quantity, 4 LevyID, 5 PaymentTypeID, 6 ExpenseTypeID and
                // 7 ProductTypeID. The section loops below depend on these positions.
                string aSelect = "" +
                    "SELECT " +
                        "CASE WHEN SalesReconID = " + aReconID + " THEN Amount ELSE (Amount * -1) END AS Amount, " +
                        "CASE WHEN SalesReconID = " + aReconID + " THEN Tax1 ELSE (Tax1 * -1) END AS Tax1, " +
                        "CASE WHEN SalesReconID = " + aReconID + " THEN Quantity ELSE(Quantity * -1) END AS Quantity, " +
                        "LevyID, " +
                        "PaymentTypeID, " +
                        "ExpenseTypeID, " +
                        "(SELECT products.ProductTypeID FROM GarletorProducts products WITH (NOLOCK) WHERE products.ProductID = SdTransactions.ProductID) as ProductTypeID " +
                        "INTO #TempInfo " +
                    "FROM " +
                        "SdTransactions WITH (NOLOCK) " +
                    "WHERE " +
                        "(SalesReconID = " + aReconID + " OR Reversed_SalesReconID = " + aReconID + ") " +
                    "SELECT " +
                        "SUM(Amount) as Amount, " +
                        "SUM(Tax1) as Tax1, " +
                        "(SUM(Amount) - SUM(Tax1)) as ExclTax, " +
                        "SUM(Quantity) as Quantity, " +
                        "LevyID, " +
                        "PaymentTypeID, " +
                        "ExpenseTypeID, " +
                        "ProductTypeID " +
                    "FROM " +
                    "#TempInfo " +
                    "GROUP BY PaymentTypeID,ExpenseTypeID,ProductTypeID,LevyID " +
                    "ORDER BY " +
                        " CASE WHEN (" +
                        "PaymentTypeID=" + 1 + "" +
                        " OR PaymentTypeID=" + 20 + "" +
                        ") THEN 0 ELSE 1 END " +
                    "DROP TABLE #TempInfo";
                // The same table is scanned by every section below. Each row is one distinct
                // combination of payment, expense, product type and levy, so one section may list
                // several rows with the same label.
                DataSet aDS = await HelperClass.GetDataSet(aSelect);
                DataTable aTable = HelperClass.GetDataSetTable(aDS);
                // Row and column cursors are one-based. Each written line advances iRow, and iCol
                // is reset to 1 after every line so the next line starts in the category column.
                int iRow = 1;
                int iCol = 1;
                decimal aTotal = 0;
                decimal aTotalVAT = 0;
                decimal aTotalInclusive = 0;
                // These accumulate across sections: GrandTotal gathers every section's inclusive
                // total, while the Total* values feed only the management summary lines further
                // down.
                decimal GrandTotal = 0;
                decimal TotalExpenses = 0;
                decimal TotalReceipts = 0;
                decimal TotalRefunds = 0;
                decimal TotalCommission = 0;
                decimal TotalGratuities = 0;
                decimal TotalCreditNotes = 0;
                decimal TotalSales = 0;

                List<string> aReportDescription = new List<string>();

                // The reconciliation date is fetched before the sheet exists because it is needed
                // for the description text shown above the report.
                mReconDate = await this.getDayEndDate(Convert.ToInt32(pReconID));
                aReportDescription.Add("Management Report for Day-end no: " + pReconID + " - " + mReconDate.ToString("dd/MM/yyyy  HH:mm:ss"));

                this.mExcelView = new ClosedXML("Management Report for Day-end");
                mExcelView.setPageOrientation(true);

                // Column 1 holds category and folio text, columns 2 to 5 hold amounts, and columns
                // 6 and 7 are used only by the wider liabilities table at the end.
                mExcelView.setColWidth(iCol, 30);
                mExcelView.setColWidth(iCol + 1, 15);
                mExcelView.setColWidth(iCol + 2, 15);
                mExcelView.setColWidth(iCol + 3, 15);
                mExcelView.setColWidth(iCol + 4, 15);
                mExcelView.setColWidth(iCol + 5, 20);
                mExcelView.setColWidth(iCol + 6, 20);

                // Currency format covers columns 2 to 7, which is every column that can hold an
                // amount in any section.
                var aCurFormat = mExcelView.getCurrencyFormat();
                mExcelView.setColFormat(2, aCurFormat);
                mExcelView.setColFormat(3, aCurFormat);
                mExcelView.setColFormat(4, aCurFormat);
                mExcelView.setColFormat(5, aCurFormat);
                mExcelView.setColFormat(6, aCurFormat);
                mExcelView.setColFormat(7, aCurFormat);

                // Right alignment is applied to columns 2 through 6 (iCol is 1 here, so the
                // offsets 1 to 5 map to those columns).
                mExcelView.setColContentAlignment(
                    iCol + 1,
                    ContentAlignment.MiddleRight);
                mExcelView.setColContentAlignment(
                    iCol + 2,
                    ContentAlignment.MiddleRight);
                mExcelView.setColContentAlignment(
                    iCol + 3,
                    ContentAlignment.MiddleRight);
                mExcelView.setColContentAlignment(
                    iCol + 4,
                    ContentAlignment.MiddleRight);
                mExcelView.setColContentAlignment(
                    iCol + 5,
                    ContentAlignment.MiddleRight);

                // The opening balance is read from the first row of the result. If no
                // reconciliation row exists with this ID, Rows[0] throws and the outer catch
                // reports the failure.
                string aSql = "SELECT OpeningBalance FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + aReconID;
                var aSqlB = await HelperClass.GetDataSet(aSql);
                DataTable aTableB = HelperClass.GetDataSetTable(aSqlB);
                decimal aOpeningBalance = BelraBex.DBUtils.SQLObjectGetDecimal(aTableB.Rows[0][0]);

                mExcelView.setCellValue(iRow, iCol, "Opening Balance");
                iCol++;
                // It is written as text with two decimals in column 2. The two increments that
                // follow leave a blank row before the first section.
                mExcelView.setCellValue(iRow, iCol, aOpeningBalance.ToString("0.00"));
                iRow++;
                iRow++;
                iCol = 1;

                //===========================
                // SALES
                //===========================
                aTotal = aTotalVAT = aTotalInclusive = 0;
                // Every section follows the same layout: a size 10 bold title row, a size 8 bold
                // column-heading row, one line per matching data row, a bold total line, and one
                // blank row. The post-increment inside setCellValue moves to the next row after
                // the title is written.
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Sales by Category");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Category");
                mExcelView.setCellValue(iRow, iCol++, "Amount (Excl.)");
                mExcelView.setCellValue(iRow, iCol++, "VAT");
                mExcelView.setCellValue(iRow++, iCol++, "Amount (Incl.)");
                iCol = 1;

                // First pass over the table: rows carrying a levy, labelled by levy name. Each
                // pass tests only its own ID column, so rows are selected independently by each
                // loop.
                foreach (DataRow aRow in aTable.Rows)
                {
                    // The ID check runs before the direct (int) cast of the same cell in the next
                    // line.
                    if (BelraBex.DBUtils.SQLObjectGetId(aRow[4]) > 0)
                    {
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.SdhLevies.GetLevyName((int)aRow[4]));
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[2]).ToString("0.00"));
                        aTotal += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[2]);
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[1]).ToString("0.00"));
                        aTotalVAT += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[1]);
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]).ToString("0.00"));
                        aTotalInclusive += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]);
                        iCol = 1;
                    }
                }
                // Second pass: rows carrying a product type, labelled by product type description.
                // Their amounts add to the same three running totals as the levy rows.
                foreach (DataRow aRow in aTable.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(aRow[7]) > 0)
                    {
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.SdhProductType.GetProductTypeDescription((int)aRow[7]));
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[2]).ToString("0.00"));
                        aTotal += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[2]);
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[1]).ToString("0.00"));
                        aTotalVAT += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[1]);
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]).ToString("0.00"));
                        aTotalInclusive += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]);
                        iCol = 1;
                    }
                }
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Total Sales");
                mExcelView.setCellValue(iRow, iCol++, aTotal.ToString("0.00"));
                mExcelView.setCellValue(iRow, iCol++, aTotalVAT.ToString("0.00"));
                mExcelView.setCellValue(iRow++, iCol++, aTotalInclusive.ToString("0.00"));
                iRow++;
                iCol = 1;

                // The sales section's inclusive total is the only sales figure carried forward,
                // into both the grand total and the summary's Sales Total.
                GrandTotal += aTotalInclusive;
                TotalSales += aTotalInclusive;

                //===========================
                // EXPENSES
                //===========================
                aTotal = aTotalVAT = aTotalInclusive = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Expenses by Category");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Category");
                mExcelView.setCellValue(iRow, iCol++, "Amount (Excl.)");
                mExcelView.setCellValue(iRow, iCol++, "VAT");
                mExcelView.setCellValue(iRow++, iCol++, "Amount (Incl.)");
                iCol = 1;

                // Expense rows exclude expense types 24 and 6, because those are reported in their
                // own Credit Notes and Commission sections further down. This keeps the two
                // sections from also being counted here.
                foreach (DataRow aRow in aTable.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(aRow[6]) > 0
                        && 24 != (int)aRow[6]
                        && 6 != (int)aRow[6])
                    {
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.SdlExpenseType.GetExpenseTypeName((int)aRow[6]));
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[2]).ToString("0.00"));
                        aTotal += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[2]);
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[1]).ToString("0.00"));
                        aTotalVAT += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[1]);
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]).ToString("0.00"));
                        aTotalInclusive += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]);
                        iCol = 1;
                    }
                }
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Total Expenses");
                mExcelView.setCellValue(iRow, iCol++, aTotal.ToString("0.00"));
                mExcelView.setCellValue(iRow, iCol++, aTotalVAT.ToString("0.00"));
                mExcelView.setCellValue(iRow++, iCol++, aTotalInclusive.ToString("0.00"));
                iRow++;
                iCol = 1;

                // The expenses inclusive total joins the grand total and the summary's Expenses
                // Total, using whatever sign the transactions carry.
                GrandTotal += aTotalInclusive;
                TotalExpenses += aTotalInclusive;

                //===========================
                // RECEIPTS
                //===========================
                aTotal = aTotalVAT = aTotalInclusive = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                // This section lists only the inclusive amount in column 4. Columns 2 and 3 are
                // written as empty strings to keep the layout aligned with the sections above.
                mExcelView.setCellValue(iRow++, iCol, "Receipts & Payments by Category");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Category");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow++, iCol++, "Amount");
                iCol = 1;

                // Cash-balance tracking depends on the query's ORDER BY, which puts payment types
                // 1 and 20 ahead of all other payment rows. Type 20 amounts collect in
                // aPositiveBalance and type 1 amounts in aNegativeBalance. When the first other
                // payment row arrives while aPositiveBalance is above zero, one bold Cash Balance
                // line is inserted before it. For example, 20 = 500.00 and 1 = -200.00 followed by
                // another type gives a Cash Balance line of 300.00. If there is no positive type
                // 20 amount, or no other type follows, the line is not written.
                bool aIsPositiveBalanced = false;
                decimal aPositiveBalance = 0;
                decimal aNegativeBalance = 0;
                // Every row with any payment type is listed here, including the type 1 and type 20
                // rows themselves, and all of them add to this section's total.
                foreach (DataRow aRow in aTable.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(aRow[5]) > 0)
                    {
                        if (BelraBex.DBUtils.SQLObjectGetId(aRow[5]) == 20) //VOUCHER
                        {
                            aPositiveBalance += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]);
                        }
                        else if (BelraBex.DBUtils.SQLObjectGetId(aRow[5]) == 1) //HOUSE ACCOUNT CHARGE
                        {
                            aNegativeBalance += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]);
                        }
                        else if (!aIsPositiveBalanced && aPositiveBalance > 0)
                        {
                            aIsPositiveBalanced = true;
                            mExcelView.setRowFontBold(iRow);
                            mExcelView.setCellValue(iRow, 1, "Cash Balance");
                            // The cash balance is passed as a decimal rather than a formatted
                            // string, and it is not added to the section total.
                            mExcelView.setCellValue(iRow++, 4, aPositiveBalance + aNegativeBalance);
                        }
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.SdlPaymentType.GetPaymentTypeName((int)aRow[5]));
                        mExcelView.setCellValue(iRow, iCol++, "");
                        mExcelView.setCellValue(iRow, iCol++, "");
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]).ToString("0.00"));
                        aTotalInclusive += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]);
                        iCol = 1;
                    }
                }
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Total Receipts");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow++, iCol++, aTotalInclusive.ToString("0.00"));
                iRow++;
                iCol = 1;

                // The receipts total adds only to the grand total. The summary's receipt figures
                // come from the separate queries further down.
                GrandTotal += aTotalInclusive;

                //===========================
                // REFUNDS
                //===========================
                aTotal = aTotalVAT = aTotalInclusive = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Refunds Paid by Category");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Category");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow++, iCol++, "Amount");
                iCol = 1;

                // Refunds are rows whose payment type is 27, 28 or 29. The ID is read once into
                // aPymntType and reused for both the test and the label lookup.
                foreach (DataRow aRow in aTable.Rows)
                {
                    var aPymntType = BelraBex.DBUtils.SQLObjectGetId(aRow[5]);
                    if (aPymntType > 0)
                    {
                        if (27 == aPymntType
                        || 28 == aPymntType
                        || 29 == aPymntType
                        )
                        {
                            mExcelView.setCellValue(iRow, iCol++, BelraBex.SdlPaymentType.GetPaymentTypeName(aPymntType));
                            mExcelView.setCellValue(iRow, iCol++, "");
                            mExcelView.setCellValue(iRow, iCol++, "");
                            mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]).ToString("0.00"));
                            aTotalInclusive += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]);
                            iCol = 1;
                        }
                    }
                }


                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Total Refunds Paid");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow++, iCol++, aTotalInclusive.ToString("0.00"));
                iRow++;
                iCol = 1;

                GrandTotal += aTotalInclusive;
                // The refunds inclusive total enters the grand total and the summary's Total
                // Refunds Paid line.
                TotalRefunds += aTotalInclusive;

                //===========================
                // COMMISSION
                //===========================
                aTotal = aTotalVAT = aTotalInclusive = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Commission Paid");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Category");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow++, iCol++, "Amount");
                iCol = 1;

                // Commission is expense type 6, the type left out of the Expenses section above.
                foreach (DataRow aRow in aTable.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(aRow[6]) > 0
                        && 6 == (int)aRow[6])
                    {
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.SdlExpenseType.GetExpenseTypeName((int)aRow[6]));
                        mExcelView.setCellValue(iRow, iCol++, "");
                        mExcelView.setCellValue(iRow, iCol++, "");
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]).ToString("0.00"));
                        aTotalInclusive += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]);
                        iCol = 1;
                    }
                }
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Total Commission Paid");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow++, iCol++, aTotalInclusive.ToString("0.00"));
                iRow++;
                iCol = 1;

                GrandTotal += aTotalInclusive;
                // The commission total feeds the grand total and the summary's Total Commissions
                // Paid line.
                TotalCommission += aTotalInclusive;

                //===========================
                // CREDIT NOTES
                //===========================
                aTotal = aTotalVAT = aTotalInclusive = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Credit Notes");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Category");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow++, iCol++, "Amount");
                iCol = 1;

                // Credit notes are expense type 24, the other type left out of the Expenses
                // section.
                foreach (DataRow aRow in aTable.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(aRow[6]) > 0
                        && 24 == (int)aRow[6])
                    {
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.SdlExpenseType.GetExpenseTypeName((int)aRow[6]));
                        mExcelView.setCellValue(iRow, iCol++, "");
                        mExcelView.setCellValue(iRow, iCol++, "");
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]).ToString("0.00"));
                        aTotalInclusive += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[0]);
                        iCol = 1;
                    }
                }
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Total Credit Notes");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow, iCol++, "");
                mExcelView.setCellValue(iRow++, iCol++, aTotalInclusive.ToString("0.00"));
                iRow++;
                iCol = 1;

                GrandTotal += aTotalInclusive;
                // The credit notes total is used twice in the summary: once under Revenue and once
                // inside Total Payments.
                TotalCreditNotes += aTotalInclusive;


                //===========================
                // GRAND TOTAL
                //===========================
                aTotal = aTotalVAT = aTotalInclusive = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                // The grand total sits in column 4, the amount column of the sections above. The
                // two bare increments skip columns 2 and 3.
                mExcelView.setCellValue(iRow, iCol++, "Grand Total");
                iCol++;
                iCol++;
                mExcelView.setCellValue(iRow++, iCol++, GrandTotal.ToString("0.00"));
                iRow++;
                iCol = 1;

                aTotal = aTotalVAT = aTotalInclusive = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Closing Balance");
                iCol++;
                iCol++;
                // Closing balance is the opening balance plus the grand total; for example, an
                // opening of 1000.00 and a grand total of 250.00 give 1250.00.
                mExcelView.setCellValue(iRow++, iCol++, (aOpeningBalance + GrandTotal).ToString("0.00"));
                iRow++;
                iCol = 1;

                aTotal = aTotalVAT = aTotalInclusive = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Management Summary");
                // The pre-increment leaves a blank row between the Management Summary title and
                // the Revenue heading.
                mExcelView.setRowFontSize(++iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol, "Revenue");
                iRow++;
                iCol = 1;
                // Each summary line has its label in column 1 and its amount in column 4: iCol++
                // gives 2, the bare iCol++ gives 3, and ++iCol gives 4.
                mExcelView.setCellValue(iRow, iCol++, "Sales Total");
                iCol++;
                mExcelView.setCellValue(iRow++, ++iCol, TotalSales.ToString("0.00"));
                iCol = 1;
                mExcelView.setCellValue(iRow, iCol++, "Expenses Total");
                iCol++;
                mExcelView.setCellValue(iRow++, ++iCol, TotalExpenses.ToString("0.00"));
                iCol = 1;
                mExcelView.setCellValue(iRow, iCol++, "Credit Notes");
                iCol++;
                mExcelView.setCellValue(iRow++, ++iCol, TotalCreditNotes.ToString("0.00"));
                iCol = 1;

                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Revenue Total");
                iCol++;
                // Revenue total is the sum of the sales, expenses and credit note totals, each
                // carried with the sign it had in its section.
                mExcelView.setCellValue(iRow, ++iCol, (TotalSales + TotalExpenses + TotalCreditNotes).ToString("0.00"));
                iCol = 1;
                iRow++;
                // This row does not advance at the end of the line above; the iRow++ and then
                // ++iRow together leave one blank row before the Receipts heading.
                mExcelView.setRowFontSize(++iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol, "Receipts");
                iRow++;
                iCol = 1;

                // getReceiptTotals returns its pair with deposits received in Item1 and debtor
                // receipts in Item2. Both are computed for this day-end only.
                var cat = await this.getReceiptTotals(Convert.ToInt32(pReconID));
                var debtorReceipts = cat.Item2;

                decimal aDepositsReceived = 0;

                aDepositsReceived = cat.Item1;
                TotalReceipts += aDepositsReceived;
                mExcelView.setCellValue(iRow, iCol++, "Deposits Received");
                iCol++;
                mExcelView.setCellValue(iRow++, ++iCol, aDepositsReceived.ToString("0.00"));
                iCol = 1;

                decimal aDepositsApplied = 0;

                // Deposits applied are payment transactions from earlier day-ends whose effective
                // date falls within this day-end's window. The window runs after the date of
                // reconciliation ID minus one, up to and including this reconciliation's date.
                // Payment types flagged ShowRefund are excluded. A row reversed in an earlier
                // day-end is negated, while a row with no reversal compares NULL < ID as unknown
                // and so keeps its positive amount.
                var aDepositsAppliedData = await HelperClass.GetDataSet(
                    "SELECT SUM(CASE WHEN trans.Reversed_SalesReconID < " + aReconID + " THEN (trans.Amount * -1) ELSE trans.Amount END) AS Amount " +
                    "FROM SdTransactions trans WITH (NOLOCK) " +
                    "WHERE(trans.SalesReconID < " + aReconID + " OR trans.Reversed_SalesReconID < " + aReconID + ") AND trans.PaymentTypeID IS NOT NULL " +
                    "AND trans.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ") " +
                    "AND trans.DateEffective > (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + (aReconID - 1) + ") " +
                    "AND trans.DateEffective <= (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + aReconID + ")");
                DataTable aDepositsAppliedTable = HelperClass.GetDataSetTable(aDepositsAppliedData);

                // The SUM query always returns exactly one row, so Rows[0] exists even when no
                // transactions match; in that case the value is NULL.
                aDepositsApplied = BelraBex.DBUtils.SQLObjectGetDecimal(aDepositsAppliedTable.Rows[0][0]);
                TotalReceipts += aDepositsApplied;
                mExcelView.setCellValue(iRow, iCol++, "Deposits Applied");
                iCol++;
                mExcelView.setCellValue(iRow++, ++iCol, aDepositsApplied.ToString("0.00"));
                iCol = 1;


                decimal aDebtorReceipts = 0;

                aDebtorReceipts = debtorReceipts;
                TotalReceipts += aDebtorReceipts;
                mExcelView.setCellValue(iRow, iCol++, "Debtor Receipts");

                iCol++;
                mExcelView.setCellValue(iRow++, ++iCol, aDebtorReceipts.ToString("0.00"));
                iCol = 1;
                mExcelView.setRowFontBold(iRow);
                // Total receipts accrued is deposits received plus deposits applied plus debtor
                // receipts. Each part is added to TotalReceipts as its line is written.
                mExcelView.setCellValue(iRow, iCol++, "Total Receipts Accrued");
                iCol++;
                mExcelView.setCellValue(iRow++, ++iCol, TotalReceipts.ToString("0.00"));
                iCol = 1;


                iRow++;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol, "Payments");
                iRow++;
                mExcelView.setCellValue(iRow, iCol++, "Total Refunds Paid");
                iCol++;
                mExcelView.setCellValue(iRow++, ++iCol, TotalRefunds.ToString("0.00"));
                iCol = 1;
                mExcelView.setCellValue(iRow, iCol++, "Total Commissions Paid");
                iCol++;
                mExcelView.setCellValue(iRow++, ++iCol, TotalCommission.ToString("0.00"));
                iCol = 1;
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Total Payments");
                iCol++;
                // Total payments adds the refunds, commission, gratuities and credit note totals
                // carried from the sections above.
                mExcelView.setCellValue(iRow++, ++iCol, (TotalRefunds + TotalCommission + TotalGratuities + TotalCreditNotes).ToString("0.00"));
                iCol = 1;
                mExcelView.setRowFontSize(++iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol++, "Debtors Balance");
                iCol++;
                // Debtors balance is the sum of every summary total: sales, receipts, refunds,
                // commission, gratuities, credit notes and expenses.
                mExcelView.setCellValue(iRow++, ++iCol, (TotalSales + TotalReceipts + TotalRefunds + TotalCommission + TotalGratuities + TotalCreditNotes + TotalExpenses).ToString("0.00"));
                iCol = 1;

                // The current date is kept as the fallback when no reconciliation row is found; if
                // rows are found, the last one read wins.
                DateTime aDate = Methods.GetCurrentDate();

                string aDaySql = "SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = "
                        + Convert.ToInt32(pReconID);
                var aDayEnd = await HelperClass.GetDataSet(aDaySql);
                DataTable aDayEndTable = HelperClass.GetDataSetTable(aDayEnd);

                foreach (DataRow day in aDayEndTable.Rows)
                {
                    aDate = BelraBex.DBUtils.SQLObjectGetDateTime(day[0]);
                }

                // Lists, per reservation, the net balance of transactions not yet invoiced. It
                // covers reservations in house on the day-end date (arrived on or before it,
                // departing after it) and counts transactions posted or reversed at or before this
                // day-end, leaving out cancelled transactions and those on a non-cancelled invoice
                // created by that date. Result columns are 0 reservation ID, 1 group reservation
                // ID as text, 2 contact name, 3 account name, 4 amount excluding tax, 5 tax and 6
                // amount including tax.
                StringBuilder sql = new StringBuilder();
                sql.Append("SELECT T.ReservationID,");
                // STR right-justifies the number into a fixed-width string and LTRIM removes the
                // padding. ISNULL turns a reservation without a group into an empty string.
                sql.Append(" ISNULL(LTRIM(STR(R.Group_ReservationID)),''),");
                // When the transaction is charged to an account, the name shown comes from the
                // reservation's contact; otherwise it comes from the transaction's own contact.
                sql.Append(" CASE WHEN T.AccountID IS NOT NULL");
                sql.Append(" THEN (SELECT ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = R.ContactID)");
                sql.Append(" ELSE (SELECT ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = T.ContactID)");
                sql.Append(" END,");
                // Transactions without an account are labelled Guest in the company name column.
                sql.Append(" ISNULL((SELECT Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID = T.AccountID),'Guest'),");
                // Amounts are negated when their reversal happened at or before this day-end. The
                // excluding-tax figure is the signed amount sum minus the signed tax sum; for
                // example, 230.00 and 30.00 give 200.00.
                sql.Append(" (SUM(CASE WHEN T.Reversed_SalesReconID <= @DayEndID THEN(T.Amount * -1) ELSE T.Amount END) - SUM(CASE WHEN T.Reversed_SalesReconID <= @DayEndID THEN(T.Tax1 * -1) ELSE T.Tax1 END)), SUM(CASE WHEN T.Reversed_SalesReconID <= @DayEndID THEN(T.Tax1 * -1) ELSE T.Tax1 END), SUM(CASE WHEN T.Reversed_SalesReconID <= @DayEndID THEN(T.Amount * -1) ELSE T.Amount END)");
                sql.Append(" FROM SdTransactions T WITH (NOLOCK)");
                sql.Append(" INNER JOIN SdReservations R WITH (NOLOCK)");
                sql.Append(" ON T.ReservationID = R.ReservationID");
                sql.Append(" WHERE T.Cancel_TransactionID IS NULL");
                sql.Append(" AND ((T.SalesReconID IS NOT NULL AND T.SalesReconID <= @DayEndID)");
                sql.Append(" OR (T.Reversed_SalesReconID IS NOT NULL AND T.Reversed_SalesReconID <= @DayEndID))");
                sql.Append(" AND R.DateArrival <= @DayEndDate");
                sql.Append(" AND R.DateDepart > @DayEndDate");
                sql.Append(" AND T.TransactionID NOT IN (SELECT IT.TransactionID FROM SxInvoiceTransaction IT WITH (NOLOCK) WHERE IT.IsCancelled = 0 AND IT.DateCreated <= @DayEndDate)");
                // Grouping also includes the account, contact and group columns, so one
                // reservation can produce several lines when its transactions differ in account or
                // contact.
                sql.Append(" GROUP BY T.ReservationID,T.AccountID,T.ContactID,R.Group_ReservationID,R.ContactID");
                sql.Append(" ORDER BY T.ReservationID");

                // The liabilities query is the only one in this method that passes its values as
                // parameters. Both the date and the day-end ID are bound by name to the
                // placeholders used above.
                List<DBParam> param = new List<DBParam>();
                DBParam DBParam = new DBParam();

                DBParam.Name = "@DayEndDate";
                DBParam.DBType = DbType.DateTime;
                DBParam.Value = aDate;
                param.Add(DBParam);

                DBParam = new DBParam();
                DBParam.Name = "@DayEndID";
                DBParam.DBType = DbType.Int32;
                DBParam.Value = pReconID;
                param.Add(DBParam);

                var aLiabilitiesDS = await HelperClass.GetDataSet(
                sql.ToString(),
                param);

                DataTable aLiabilityTable = HelperClass.GetDataSetTable(aLiabilitiesDS);
                aTotal = aTotalVAT = aTotalInclusive = 0;
                mExcelView.setRowFontSize(++iRow, 10);
                mExcelView.setRowFontBold(iRow);
                // The section title is merged across columns 1 to 4 so the long heading stays on
                // one visible line.
                mExcelView.mergeAndAlign(iRow, iCol, iRow, iCol + 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Bottom);
                mExcelView.setCellValue(iRow++, iCol, "In-house and active-out un-invoiced reservation accounts");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(iRow, iCol++, "Folio #");
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(iRow, iCol++, "Group Folio #");
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(iRow, iCol++, "Guest Name");
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(iRow, iCol++, "Company Name");
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol++, "Total Amount (Excl.)");
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol++, "VAT Amount");
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol++, "Total Amount (Incl.)");
                iRow++;
                iCol = 1;

                // One line per reservation group. The amounts are written as numeric values rather
                // than formatted strings, and they also accumulate into the three reused running
                // totals.
                foreach (DataRow aRow in aLiabilityTable.Rows)
                {
                    mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetId(aRow[0]).ToString());
                    mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellFormat(iRow, iCol, "0");
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[1]));
                    mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellFormat(iRow, iCol, "0");
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[2]));
                    mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellFormat(iRow, iCol, "0");
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[3]));
                    mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[4]));
                    mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[5]));
                    mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(aRow[6]));
                    aTotal += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[4]);
                    aTotalVAT += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[5]);
                    aTotalInclusive += BelraBex.DBUtils.SQLObjectGetDecimal(aRow[6]);
                    iCol = 1;
                    iRow++;
                }
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol, "Grand Total");
                // The totals line has its label in column 1 and jumps straight to column 5 so the
                // three sums line up under the amount headings.
                iCol = 5;
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol++, aTotal);
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol++, aTotalVAT);
                mExcelView.setCellAlignment(iRow, iCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol, aTotalInclusive);


                // The finished sheet is converted to the returned report model with the same
                // title, the description lines built at the start, and the current date passed for
                // both date arguments.
                return Converter.ConvertFromExcel(
                    mExcelView,
                    "Management Report for Day-end",
                    aReportDescription,
                    Methods.GetCurrentDate(),
                    Methods.GetCurrentDate());
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is rethrown with its message appended to a fixed
                // prefix; only the message text is kept, not the original exception object.
                throw new Exception("Could not generate the report.\n\nException Message:\n" + ex.Message);
            }
        }
        #region Helpers

        /// <summary>
        /// Returns the SalesReconDate for the given reconciliation. It falls back to the current
        /// date when no row matches, and when several rows match the last one read wins. Errors are
        /// rethrown with the original exception attached.
        /// </summary>
        private async Task<DateTime> getDayEndDate(int pReconID)
        {
            DateTime reconDate = Methods.GetCurrentDate();
            try
            {
                string aDaySql = "SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pReconID;
                var aDayEnd = await HelperClass.GetDataSet(aDaySql);
                DataTable aDayEndTable = HelperClass.GetDataSetTable(aDayEnd);

                foreach (DataRow d in aDayEndTable.Rows)
                {
                    reconDate = BelraBex.DBUtils.SQLObjectGetDateTime(d[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Day-end Date", ex);
            }

            return reconDate;
        }

        private async Task<(decimal,decimal)> getReceiptTotals(int pReconID)
        {
            decimal depositsReceived = 0;
            decimal debtorReceipts = 0;
            try
            {
                string aSql = "DECLARE @ReconDate DATETIME = "
                    + "(SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = @ReconID); " +
                    "SELECT SUM(CASE WHEN trans.DateEffective > @ReconDate THEN (CASE WHEN trans.SalesReconID = @ReconID THEN trans.Amount ELSE (trans.Amount * -1) END) END) AS DepositsReceived, " +
                    "SUM(CASE WHEN trans.DateEffective <= @ReconDate THEN (CASE WHEN trans.SalesReconID = @ReconID THEN trans.Amount ELSE (trans.Amount * -1) END) END) AS DebtorReceipts " +
                    "FROM SdTransactions trans WITH (NOLOCK) " +
                    "WHERE (trans.SalesReconID = @ReconID OR trans.Reversed_SalesReconID = @ReconID) AND trans.PaymentTypeID IS NOT NULL " +
                    "AND trans.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(aSql, null);
                    DB.AddParameter("@ReconID", DbType.Int32, pReconID, ParameterDirection.Input);

                    using (DbDataReader reader = await DB.ExecuteReader(true))
                    {
                        // The aggregate query returns a single row, so both values are read from
                        // its first two columns; if nothing is read, both stay at zero.
                        if (await reader.ReadAsync())
                        {
                            depositsReceived = await DB.SQLGetDecimal(reader, 0);
                            debtorReceipts = await DB.SQLGetDecimal(reader, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not get receipt totals", ex);
                throw new Exception("Could not get receipt totals", ex);
            }

            return (depositsReceived, debtorReceipts);
        }
        #endregion
    }
}
