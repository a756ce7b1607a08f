/*
 * Builds an "Income by Type" spreadsheet of every non-deleted POS table created in a chosen
 * period, grouped into sections by table type, and converts it into a ReportModel.
 * IncomeByTypeReport resets a shared row/column cursor and writes the header row. It then runs one
 * SQL query that totals non-cancelled transactions per tab, renders each section, and finishes
 * with a grand-totals row. Within each section, exclusive sales are rounded per row and then
 * adjusted by whole cents so the rows add up to the rounded section total. The render steps must
 * run in that order because they all move the same mRow/mCol cursor on the same worksheet.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;
using static BelraBex.DBUtils;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Keeps the worksheet and cursor in instance fields; IncomeByTypeReport resets them at the
    /// start, and every render step writes through them.
    /// </summary>
    public class IncomeByType
    {
        //One row per table, rolled up by PosTableType.
        private static readonly PosTableType[] mSectionOrder = new[]
        {
            PosTableType.CasualSale,
            PosTableType.Delivery,
            PosTableType.InHouse,
            PosTableType.SitDown,
            PosTableType.TakeOut
        };

        /// <summary>
        /// Running totals across every rendered section; renderSection adds to them and
        /// renderGrandTotals writes them. The struct is passed by ref so the additions persist.
        /// </summary>
        private struct IncomeByTypeTotals
        {
            public int Covers;
            public decimal SalesIncl;
            public decimal SalesExcl;
            public decimal Payments;
            public decimal Expenses;
        }

        /// <summary>
        /// Display values for one table row. RawExcl keeps the unrounded sales-minus-tax so the
        /// residual allocator can see how far each rounded SalesExcl sits from it.
        /// </summary>
        private struct SectionRowValues
        {
            public string TableName;
            public string Terminal;
            public DateTime DateCreated;
            public int Covers;
            public decimal SalesIncl;
            public decimal SalesExcl;
            public decimal Expenses;
            public decimal Payments;
            public decimal RawExcl;
        }

        /// <summary>
        /// mRow holds the last sheet row written; every renderer after the header increments it
        /// before writing.
        /// </summary>
        private ClosedXML excelView;
        private int mRow;
        private int mCol;

        #region Report
        /// <summary>
        /// Both the start and end days are included whole; the description lines are passed through
        /// to the converter unchanged.
        /// </summary>
        public async Task<ReportModel> IncomeByTypeReport(DateTime pStartDate, DateTime pEndDate)
        {
            string head = "Income by Type";
            List<string> description = new List<string>()
            {
                "This report displays all tables by table type e.g Sit Down / Sale / Take Out / Delivery",
                "It also displays the sales, expenses and payments on the tables by creation date of the transactions which fall within the user selected period.",
                "This report excludes deleted tables."
            };
            // The cursor starts at row 1, column 1, and the header takes row 1, so the first
            // section title lands on row 2.
            excelView = new ClosedXML("Income by Type");
            mRow = 1;
            mCol = 1;
            renderHeaders();
            DataTable data = await loadData(pStartDate, pEndDate);
            // Totals start at zero; if the query returns no rows, the sheet holds only the header
            // and a grand-totals row of zeros.
            IncomeByTypeTotals totals = new IncomeByTypeTotals();
            renderSections(data, ref totals);
            renderGrandTotals(totals);
            return Converter.ConvertFromExcel(excelView, head, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes eight column headings on row 1 with alignment, width and number format, leaving
        /// mCol at 9. This column order must match the order renderSection writes values and the
        /// columns its SUM formulas cover.
        /// </summary>
        private void renderHeaders()
        {
            excelView.setRowFontBold(mRow);
            excelView.addRowToColumnHeadersRange(mRow);

            excelView.setCellValue(mRow, mCol, "Table Name");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(mCol, "@");
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setCellValue(mRow, mCol, "Terminal");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(mCol, "@");
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setCellValue(mRow, mCol, "Date Created");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setColFormat(mCol, "@");
            excelView.setCellValue(mRow, mCol, "No. of Covers");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            excelView.setColWidth(mCol, 15);
            mCol++;
            // Columns 5 to 8 share the sheet's currency format.
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Sales(Incl.)");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Sales(Excl.)");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Expenses");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Payments");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;
        }

        /// <summary>
        /// Returns one row per tab with columns in fixed positions: 0 TableTypeID, 1 Name, 2
        /// DateCreated, 3 Covers, 4 PosTerminalIDs, 5 Sales, 6 SalesTax, 7 Expenses, 8 Payments.
        /// renderSections and buildSectionRowValues read by these indexes.
        /// </summary>
        private async Task<DataTable> loadData(DateTime pStartDate, DateTime pEndDate)
        {
            // TxAgg sums in-period, non-cancelled transactions per tab: product or levy lines give
            // Sales (Amount) and SalesTax (Tax1), expense lines give Expenses, and payment lines
            // give Payments. TabTerm takes the smallest PosTerminalIDs per tab from non-cancelled
            // transactions of any date. Both are left-joined, so a tab with no matching
            // transactions still appears with zeros. The ORDER BY sets the row order inside each
            // section: creation date, then tab id.
            string sql = "WITH TxAgg AS ( "
                + "SELECT t.PosTabID, "
                + "       SUM(CASE WHEN (t.ProductID IS NOT NULL OR t.LevyID IS NOT NULL) THEN t.Amount ELSE 0 END) AS Sales, "
                + "       SUM(CASE WHEN (t.ProductID IS NOT NULL OR t.LevyID IS NOT NULL) THEN t.Tax1   ELSE 0 END) AS SalesTax, "
                + "       SUM(CASE WHEN  t.ExpenseTypeID IS NOT NULL                      THEN t.Amount ELSE 0 END) AS Expenses, "
                + "       SUM(CASE WHEN  t.PaymentTypeID IS NOT NULL                      THEN t.Amount ELSE 0 END) AS Payments "
                + "FROM SdTransactions t WITH (NOLOCK) "
                + "WHERE t.Cancel_TransactionID IS NULL "
                + "  AND t.DateCreated >= @StartDate AND t.DateCreated <= @EndDate "
                + "GROUP BY t.PosTabID), " +
                "TabTerm AS ( " +
                "SELECT t.PosTabID, MIN(t.PosTerminalIDs) AS PosTerminalIDs " +
                "FROM SdTransactions t WITH (NOLOCK) " +
                "WHERE t.Cancel_TransactionID IS NULL " +
                "GROUP BY t.PosTabID) " +
                "SELECT p.TableTypeID, " +
                "       p.Name, " +
                "       p.DateCreated, " +
                "       p.Covers, " +
                "       term.PosTerminalIDs, " +
                "       ISNULL(tx.Sales,    0) AS Sales, " +
                "       ISNULL(tx.SalesTax, 0) AS SalesTax, " +
                "       ISNULL(tx.Expenses, 0) AS Expenses, " +
                "       ISNULL(tx.Payments, 0) AS Payments " +
                "FROM SdPosTabs p WITH (NOLOCK) " +
                "LEFT JOIN TxAgg   tx   ON tx.PosTabID   = p.PosTabID " +
                "LEFT JOIN TabTerm term ON term.PosTabID = p.PosTabID " +
                "WHERE p.TableTypeID IN (@CasualSale, @Delivery, @InHouse, @SitDown, @TakeOut) " +
                "  AND p.IsDeleted = " + SQLBoolean(false) + " " +
                "  AND p.DateCreated >= @StartDate AND p.DateCreated <= @EndDate " +
                "ORDER BY p.TableTypeID, p.DateCreated, p.PosTabID";
            // Start is midnight of the start day and end is 23:59:59 of the end day; the five type
            // ids fill the IN list.
            List<DBParam> parameters = new List<DBParam>()
            {
                new DBParam {Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam {Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) },
                new DBParam {Name = "@CasualSale", DBType = DbType.Int32, Value = (int)PosTableType.CasualSale },
                new DBParam {Name = "@Delivery", DBType = DbType.Int32, Value = (int)PosTableType.Delivery },
                new DBParam {Name = "@InHouse", DBType = DbType.Int32, Value = (int)PosTableType.InHouse },
                new DBParam {Name = "@SitDown", DBType = DbType.Int32, Value = (int)PosTableType.SitDown },
                new DBParam {Name = "@TakeOut", DBType = DbType.Int32, Value = (int)PosTableType.TakeOut }
            };
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters));
        }

        /// <summary>
        /// Buckets rows by TableTypeID, then renders the buckets in mSectionOrder, leaving one
        /// blank row between consecutive sections. Null or empty data renders nothing.
        /// </summary>
        private void renderSections(DataTable pData, ref IncomeByTypeTotals pTotals)
        {
            if (pData == null || pData.Rows == null || pData.Rows.Count == 0)
            {
                return;
            }
            Dictionary<int, List<DataRow>> sections = new Dictionary<int, List<DataRow>>();
            foreach (DataRow row in pData.Rows)
            {
                //Column 0 is TableTypeID per the SELECT above
                int typeId = SQLGetObjectZeroId(row[0]);
                if (!sections.TryGetValue(typeId, out List<DataRow> group))
                {
                    group = new List<DataRow>();
                    sections[typeId] = group;
                }
                group.Add(row);
            }
            // first suppresses the blank spacer before the first section, so its title sits
            // directly under the header.
            bool first = true;
            foreach (PosTableType type in mSectionOrder)
            {
                if (!sections.TryGetValue((int)type, out List<DataRow> group) || group.Count == 0)
                {
                    continue;
                }
                if (!first)
                {
                    mRow++;
                }
                first = false;
                renderSection(type, group, ref pTotals);
            }
        }

        /// <summary>
        /// Writes a bold title row with the type name, one row per table, then a bold "Totals:" row
        /// of SUM formulas, adding each row into pTotals. Example: a three-table section starting
        /// after row 1 uses row 2 for the title, rows 3 to 5 for data and row 6 for totals.
        /// </summary>
        private void renderSection(PosTableType pType, List<DataRow> pRows, ref IncomeByTypeTotals pTotals)
        {
            mCol = 1;
            mRow++;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, pType.ToString());
            SectionRowValues[] rowValues = buildSectionRowValues(pRows);
            // The SUM ranges start at the title row, whose columns 4 to 8 are blank, and end at
            // the last data row.
            int firstDataRow = mRow;
            foreach (SectionRowValues value in rowValues)
            {
                mCol = 1;
                mRow++;
                // Grand totals take SalesExcl after residual allocation, so they agree with the
                // per-row cells.
                pTotals.SalesIncl += value.SalesIncl;
                pTotals.SalesExcl += value.SalesExcl;
                pTotals.Expenses += value.Expenses;
                pTotals.Payments += value.Payments;
                pTotals.Covers += value.Covers;

                excelView.setCellValue(mRow, mCol++, value.TableName);
                excelView.setCellValue(mRow, mCol++, value.Terminal);
                // The date is written as dd/MM/yyyy text.
                excelView.setCellValue(mRow, mCol++, value.DateCreated.ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, value.Covers);
                excelView.setCellValue(mRow, mCol++, value.SalesIncl);
                excelView.setCellValue(mRow, mCol++, value.SalesExcl);
                excelView.setCellValue(mRow, mCol++, value.Expenses);
                excelView.setCellValue(mRow, mCol++, value.Payments);
            }
            // "Totals:" sits in column 3, so the formulas fill columns 4 to 8: covers, sales
            // incl., sales excl., expenses and payments.
            mCol = 3;
            mRow++;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Totals:");
            // Each formula sums its own column from firstDataRow to the row just above. For
            // example, title row 2 and last data row 5 give a sum over rows 2 to 5 of that column,
            // with cell names from getCellName.
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
            mCol++;
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
            mCol++;
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
            mCol++;
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
            mCol++;
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
        }

        /// <summary>
        /// Converts the section's rows, in query order, into display values. Sales, expenses and
        /// payments are rounded to 2 decimals with halves rounded away from zero, then SalesExcl is
        /// reconciled so the rows sum to the rounded section total.
        /// </summary>
        private SectionRowValues[] buildSectionRowValues(List<DataRow> pRows)
        {
            int count = pRows.Count;
            SectionRowValues[] values = new SectionRowValues[count];
            decimal rawExclTotal = 0;
            for (int i = 0; i < count; i++)
            {
                DataRow dRow = pRows[i];
                decimal sales = SQLObjectGetDecimal(dRow[5]);
                decimal salesTax = SQLObjectGetDecimal(dRow[6]);

                //Incl is the plain 2dp round
                decimal salesIncl = Math.Round(sales, 2, MidpointRounding.AwayFromZero);

                //Unrounded exclusive value so the section residual can be
                //distributed; rounding to 2dp alone left penny deltas
                decimal rawExcl = sales - salesTax;

                // Columns are read by the positions fixed in loadData's SELECT.
                values[i] = new SectionRowValues()
                {
                    TableName = SQLObjectGetString(dRow[1]),
                    Terminal = SQLObjectGetString(dRow[4]),
                    DateCreated = SQLObjectGetDateTime(dRow[2]),
                    Covers = SQLGetObjectZeroId(dRow[3]),
                    SalesIncl = salesIncl,
                    Expenses = Math.Round(SQLObjectGetDecimal(dRow[7]), 2, MidpointRounding.AwayFromZero),
                    Payments = Math.Round(SQLObjectGetDecimal(dRow[8]), 2, MidpointRounding.AwayFromZero),
                    RawExcl = rawExcl,

                    //Independent rounded exclusive value; reconciled to the
                    //section total by allocateSalesExclResidual below
                    SalesExcl = Math.Round(rawExcl, 2, MidpointRounding.AwayFromZero)
                };
                // Sum of the unrounded exclusive values; rounded to 2 decimals, it becomes the
                // allocator's target.
                rawExclTotal += rawExcl;
            }
            // Allocation happens before the values are returned, so every later use sees the
            // adjusted SalesExcl.
            allocateSalesExclResidual(values, rawExclTotal);
            return values;
        }

        /// <summary>
        /// Spreads the gap between the rounded section total and the sum of rounded rows, counted
        /// in whole cents, one cent per row. When adding, rows that lost most to rounding (largest
        /// RawExcl minus SalesExcl) go first; when subtracting, rows rounded up most go first.
        /// Example: three rows of RawExcl 1.004 each round to 1.00 (sum 3.00), while 3.012 rounds
        /// to 3.01, so the residual is 1 and row 0 becomes 1.01.
        /// </summary>
        private void allocateSalesExclResidual(SectionRowValues[] pValues, decimal pRawExclTotal)
        {
            int count = pValues.Length;
            if (count == 0)
            {
                return;
            }
            decimal target = Math.Round(pRawExclTotal, 2, MidpointRounding.AwayFromZero);
            decimal sumRounded = 0;
            for (int i = 0; i < count; i++)
            {
                sumRounded += pValues[i].SalesExcl;
            }
            // Residual in cents: a target of 3.01 minus a sum of 3.00 gives 0.01 / 0.01 = 1. It is
            // negative when the rows were over-rounded, e.g. three rows of 1.006 give -1.
            int residual = (int)Math.Round((target - sumRounded) / 0.01m, 0, MidpointRounding.AwayFromZero);
            if (residual == 0)
            {
                return;
            }
            // Sorting an index array keeps the rows themselves in display order.
            int[] order = new int[count];
            for (int i = 0; i < count; i++)
            {
                order[i] = i;
            }
            bool isAdding = residual > 0;
            Array.Sort(order, (pA, pB) =>
            {
                decimal deltaA = pValues[pA].RawExcl - pValues[pA].SalesExcl;
                decimal deltaB = pValues[pB].RawExcl - pValues[pB].SalesExcl;
                // Descending delta when adding, ascending when subtracting.
                int cmp = isAdding ? deltaB.CompareTo(deltaA) : deltaA.CompareTo(deltaB);
                if (cmp != 0)
                {
                    return cmp;
                }
                // The index tie-break makes the order deterministic for equal deltas, so earlier
                // rows win ties.
                return pA.CompareTo(pB);
            });
            decimal step = isAdding ? 0.01m : -0.01m;
            int passes = Math.Abs(residual);
            // If the residual exceeds the row count, i % count wraps around and hands out further
            // cents in the same order.
            for (int i = 0; i < passes; i++)
            {
                int target2 = order[i % count];
                pValues[target2].SalesExcl += step;
            }
        }

        /// <summary>
        /// Writes a bold "Grand Totals:" row one below the last section, or on row 2 when nothing
        /// was rendered. The totals are plain values in columns 4 to 8, not formulas.
        /// </summary>
        private void renderGrandTotals(IncomeByTypeTotals pTotals)
        {
            mCol = 3;
            mRow++;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Grand Totals:");
            excelView.setCellValue(mRow, mCol, pTotals.Covers);
            mCol++;
            excelView.setCellValue(mRow, mCol, pTotals.SalesIncl);
            mCol++;
            excelView.setCellValue(mRow, mCol, pTotals.SalesExcl);
            mCol++;
            excelView.setCellValue(mRow, mCol, pTotals.Expenses);
            mCol++;
            excelView.setCellValue(mRow, mCol, pTotals.Payments);
        }
        #endregion
    }
}
